/*
 * The client's user-scoped settings (what Visual Studio generates from Settings.settings). Defaults
 * are those LoadUserSettings falls back to when the server holds no value; the two document paths
 * have no default and start as null. Values are saved per user by Settings.Default.Save().
 */
using System.Configuration;

namespace Client.Properties
{
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// One process-wide instance, made once by the static initializer; Synchronized marks it so
        /// that access to its values is locked, and the cast back to Settings works because the
        /// same object comes back.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Every reader and writer in the client shares this one instance, so a value set through
        /// it is seen at once by all other code; the stored copy changes only when the values are
        /// saved.
        /// </summary>
        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Each property goes through the base class's indexer under a string key. That key has to
        /// equal the property name exactly, or the indexer finds no such setting and throws. The
        /// getter unboxes the stored object, so a bool setting must hold a bool.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AddressAdjustmentAlwaysAsk { get { return (bool)this["AddressAdjustmentAlwaysAsk"]; } set { this["AddressAdjustmentAlwaysAsk"] = value; } }

        /// <summary>
        /// An empty DefaultSettingValue gives an empty string on first read, not null, so a plain
        /// emptiness check is enough for settings like this one.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string AddressAdjustmentFavoriteSetting { get { return (string)this["AddressAdjustmentFavoriteSetting"]; } set { this["AddressAdjustmentFavoriteSetting"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string AddressAdjustmentSettings { get { return (string)this["AddressAdjustmentSettings"]; } set { this["AddressAdjustmentSettings"] = value; } }

        /// <summary>
        /// Every Collapse flag from here to CollapsePza starts as False; each is stored under its
        /// own name, so setting one never touches another.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CollapseAddress { get { return (bool)this["CollapseAddress"]; } set { this["CollapseAddress"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CollapseAddressAdjustment { get { return (bool)this["CollapseAddressAdjustment"]; } set { this["CollapseAddressAdjustment"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CollapseAttachmentList { get { return (bool)this["CollapseAttachmentList"]; } set { this["CollapseAttachmentList"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CollapseBzl { get { return (bool)this["CollapseBzl"]; } set { this["CollapseBzl"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CollapseDocumentList { get { return (bool)this["CollapseDocumentList"]; } set { this["CollapseDocumentList"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CollapseMoveContent { get { return (bool)this["CollapseMoveContent"]; } set { this["CollapseMoveContent"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CollapseOutputOptions { get { return (bool)this["CollapseOutputOptions"]; } set { this["CollapseOutputOptions"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CollapseOverlay { get { return (bool)this["CollapseOverlay"]; } set { this["CollapseOverlay"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CollapsePdfSeparator { get { return (bool)this["CollapsePdfSeparator"]; } set { this["CollapsePdfSeparator"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CollapsePza { get { return (bool)this["CollapsePza"]; } set { this["CollapsePza"] = value; } }

        /// <summary>
        /// The attribute text is converted to the property's type on first read, so "False" becomes
        /// the bool false; Color and Duplex are stored as two separate flags.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool Color { get { return (bool)this["Color"]; } set { this["Color"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ColorDuplexLastValues { get { return (bool)this["ColorDuplexLastValues"]; } set { this["ColorDuplexLastValues"] = value; } }

        /// <summary>
        /// Of the three CoreSystemMessageShow flags only this one starts as True; the warnings and
        /// infos flags start as False.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool CoreSystemMessageShowErrors { get { return (bool)this["CoreSystemMessageShowErrors"]; } set { this["CoreSystemMessageShowErrors"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CoreSystemMessageShowInfos { get { return (bool)this["CoreSystemMessageShowInfos"]; } set { this["CoreSystemMessageShowInfos"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CoreSystemMessageShowWarnings { get { return (bool)this["CoreSystemMessageShowWarnings"]; } set { this["CoreSystemMessageShowWarnings"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string DefaultSenderAddress { get { return (string)this["DefaultSenderAddress"]; } set { this["DefaultSenderAddress"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool Duplex { get { return (bool)this["Duplex"]; } set { this["Duplex"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool MaskRestrictedArea { get { return (bool)this["MaskRestrictedArea"]; } set { this["MaskRestrictedArea"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool MoveContentActive { get { return (bool)this["MoveContentActive"]; } set { this["MoveContentActive"] = value; } }

        /// <summary>
        /// The offset starts at 0, converted from the text "0". The value is kept boxed and read
        /// back by an int unboxing cast, so a value written straight through the indexer as another
        /// numeric type, such as a long, would make this getter throw.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public int MoveContentHOffset { get { return (int)this["MoveContentHOffset"]; } set { this["MoveContentHOffset"] = value; } }

        /// <summary>
        /// Mode settings like this one are plain strings, not enums: nothing here checks the text,
        /// so any value can be stored, and the default is spelled "firstPage".
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("firstPage")]
        public string MoveContentModus { get { return (string)this["MoveContentModus"]; } set { this["MoveContentModus"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int MoveContentVOffset { get { return (int)this["MoveContentVOffset"]; } set { this["MoveContentVOffset"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool NoAlertOnClose { get { return (bool)this["NoAlertOnClose"]; } set { this["NoAlertOnClose"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool NoAlertPdfaAttachment { get { return (bool)this["NoAlertPdfaAttachment"]; } set { this["NoAlertPdfaAttachment"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool NoAlertPdfaOverlay { get { return (bool)this["NoAlertPdfaOverlay"]; } set { this["NoAlertPdfaOverlay"] = value; } }

        /// <summary>
        /// OcrHelper.SetImageScale takes this kind of value. "default" does not parse as a number,
        /// so GetImageDpiScaled falls back to the service's resolution. "300" gives 300 dpi, while
        /// "0" or "-5" fail the greater-than-zero test and also fall back.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("default")]
        public string OcrDpi { get { return (string)this["OcrDpi"]; } set { this["OcrDpi"] = value; } }

        [UserScopedSetting, DefaultSettingValue("off")]
        public string OcrModus { get { return (string)this["OcrModus"]; } set { this["OcrModus"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool OptimizeAttachments { get { return (bool)this["OptimizeAttachments"]; } set { this["OptimizeAttachments"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool OptimizePrice { get { return (bool)this["OptimizePrice"]; } set { this["OptimizePrice"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool OverlayActive { get { return (bool)this["OverlayActive"]; } set { this["OverlayActive"] = value; } }

        [UserScopedSetting, DefaultSettingValue("firstPage")]
        public string OverlayModus { get { return (string)this["OverlayModus"]; } set { this["OverlayModus"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string OverlaySelected { get { return (string)this["OverlaySelected"]; } set { this["OverlaySelected"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool PdfPagesRotateRight { get { return (bool)this["PdfPagesRotateRight"]; } set { this["PdfPagesRotateRight"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool PriceShowGross { get { return (bool)this["PriceShowGross"]; } set { this["PriceShowGross"] = value; } }

        /// <summary>
        /// The address, UseProxy and UseProxyAuth are stored independently, so an address can stay
        /// saved while both flags are False.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string ProxyAddress { get { return (string)this["ProxyAddress"]; } set { this["ProxyAddress"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string PzaLastSender { get { return (string)this["PzaLastSender"]; } set { this["PzaLastSender"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool SaveFailedDocuments { get { return (bool)this["SaveFailedDocuments"]; } set { this["SaveFailedDocuments"] = value; } }

        /// <summary>
        /// Without a DefaultSettingValue this path reads as null until a value is set. Code using
        /// it has to test for null, not only for an empty string.
        /// </summary>
        [UserScopedSetting]
        public string SaveFailedDocumentsPath { get { return (string)this["SaveFailedDocumentsPath"]; } set { this["SaveFailedDocumentsPath"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool SaveSentDocuments { get { return (bool)this["SaveSentDocuments"]; } set { this["SaveSentDocuments"] = value; } }

        /// <summary>
        /// Like SaveFailedDocumentsPath, this path has no default. The SaveSentDocuments flag is
        /// stored apart from it, so the flag can be True while this path is still null.
        /// </summary>
        [UserScopedSetting]
        public string SaveSentDocumentsPath { get { return (string)this["SaveSentDocumentsPath"]; } set { this["SaveSentDocumentsPath"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SeparatorSettings { get { return (string)this["SeparatorSettings"]; } set { this["SeparatorSettings"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool TestModeActive { get { return (bool)this["TestModeActive"]; } set { this["TestModeActive"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool UseProxy { get { return (bool)this["UseProxy"]; } set { this["UseProxy"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool UseProxyAuth { get { return (bool)this["UseProxyAuth"]; } set { this["UseProxyAuth"] = value; } }

        /// <summary>
        /// Like the other mode strings, this one accepts any text; it starts as "always".
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("always")]
        public string VersandStatus { get { return (string)this["VersandStatus"]; } set { this["VersandStatus"] = value; } }
    }
}
