/*
 * Names features by their stored text, which may contain spaces and mixed case. AllNames lists
 * fifteen of them for membership checks.
 */
namespace CoreServiceNamesLib
{
    public class FeatureNames
    {
        public const string ClientBranding = "Client Branding";

        public const string ClientEpostCleanUp = "Client EpostCleanUp";

        public const string ClientPabLimit = "Client PABLimit";

        public const string ClientAllowNonPdfa = "Client Allow nonPDFA";

        public const string ClientMoveContent = "Client MoveContent";

        public const string PostmodernInfopost = "Postmodern Infopost";

        public const string PriceGroup = "PriceGroup";

        /// <summary>
        /// Has the same text as BzlNames.Einschreiben, so a stored value alone does not show which
        /// class it came from.
        /// </summary>
        public const string Einschreiben = "Einschreiben";

        public const string Fax = "Fax";

        public const string DocumentCache = "DocumentCache";

        public const string Pza = "PZA";

        public const string OutputRouting = "OutputRouting";

        public const string Area = "AREA";

        public const string PremiumAdress = "PremiumAdress";

        public const string Ocr = "OCR";

        /// <summary>
        /// This value is left out of AllNames, so a Contains check against that list rejects
        /// "Replace".
        /// </summary>
        public const string AreaSettingReplace = "Replace";

        /// <summary>
        /// Comparison is case-sensitive and exact, so "Client Allow nonPDFA" must match character
        /// for character, including its spaces.
        /// </summary>
        public static System.Collections.Generic.List<string> AllNames = new System.Collections.Generic.List<string>()
        {
            ClientBranding,
            ClientEpostCleanUp,
            ClientPabLimit,
            ClientAllowNonPdfa,
            ClientMoveContent,
            PostmodernInfopost,
            PriceGroup,
            Einschreiben,
            Fax,
            DocumentCache,
            Pza,
            OutputRouting,
            Area,
            PremiumAdress,
            Ocr
        };
    }
}
