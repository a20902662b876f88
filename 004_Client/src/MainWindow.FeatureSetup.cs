/*
 * Loads and saves the window's branding settings as an XML file under the user's local application
 * data folder. It also builds the feature setups for Einschreiben, PZA and the postal out box
 * limit from the enabled features, the current output info and the user's roles. Loading starts
 * from a freshly constructed Branding and overwrites only what the file contains. Saving writes Id
 * and Version plus only the values that differ from a fresh Branding. Both directions therefore
 * rely on the Branding constructor defaults as their common baseline. Missing or incomplete
 * feature data never throws to the caller; it produces a setup object that is left inactive or not
 * valid.
 */
namespace Client
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices.ComTypes;
    using System.Runtime.Serialization.Json;
    using System.Text;
    using System.Xml;
    using System.Windows;
    using CalbeTor;
    using ClientOpenApi;
    using Client.Entities;
    
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns a Branding built from the XML configuration, or the constructor defaults when
        /// there is no file or no branding section. Each GetXmlValue* call passes the current
        /// property value as its fallback, so an element absent from the file leaves that property
        /// at its default.
        /// </summary>
        private Branding LoadBranding()
        {
            Branding branding = new Branding();

            // The same path is built in SaveBranding, so both methods read and write one file;
            // changing it here without changing it there breaks the round trip.
            string configurationPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "lorbeVel", "lorbeVelConfiguration.xml");
            if (!File.Exists(configurationPath))
            {
                return branding;
            }

            XmlDocument xmlConfiguration = new XmlDocument();
            try
            {
                xmlConfiguration.Load(configurationPath);
                // If the file has no Configuration root, SelectSingleNode returns null and the
                // chained call throws. The catch below then returns the untouched defaults.
                XmlNode xmlBranding = xmlConfiguration.SelectSingleNode("Configuration").SelectSingleNode("Branding");

                // Ensure to get a value that is not the default value.
                if ((xmlBranding == null) || (GetXmlValue(xmlBranding, "Id", "Default") == "Default"))
                {
                    return branding;
                }

                // From here on, any exception ends the loading early. The branding is still
                // returned, keeping whatever fields were assigned before the failure and defaults
                // for the rest.
                branding.Id = GetXmlValue(xmlBranding, "Id", branding.Id);
                branding.Version = GetXmlValueInt(xmlBranding, "Version", branding.Version);

                branding.Title = GetXmlValue(xmlBranding, "Title", branding.Title);
                branding.BackgroundColor = GetXmlValueColor(xmlBranding, "BackgroundColor", branding.BackgroundColor);

                // This flat ButtonSendText element is read first. ButtonSend/Text further down is
                // read later and wins when both are present, because it receives this value as its
                // fallback. SaveBranding writes only the nested form.
                branding.ButtonSend.Text = GetXmlValue(xmlBranding, "ButtonSendText", branding.ButtonSend.Text);

                // The logo is switched on only when a filename is given and that file exists on
                // disk when loading runs. A stale path leaves Logo.Use false, and none of the
                // other Logo values are read.
                string logoFilename = GetXmlValue(xmlBranding, "Logo/Filename", null);
                if ((logoFilename != null) && File.Exists(logoFilename))
                {
                    branding.Logo.Use = true;
                    branding.Logo.Filename = logoFilename;

                    // A Logo/BackgroundColor element that is merely present turns Background on;
                    // its text is converted by GetColorFromString rather than the GetXmlValueColor
                    // helper used elsewhere.
                    string logoBackgroundColor = GetXmlValue(xmlBranding, "Logo/BackgroundColor", null);
                    if (logoBackgroundColor != null)
                    {
                        branding.Logo.Background = true;
                        branding.Logo.BackgroundColor = GetColorFromString(logoBackgroundColor);
                    }

                    // Margin is read only inside the logo branch, so a margin configured for a
                    // missing logo file is ignored.
                    branding.Logo.Margin = GetXmlValueInt(xmlBranding, "Logo/Margin", branding.Logo.Margin);
                }

                branding.Text.ForgroundColor = GetXmlValueColor(xmlBranding, "Text/ForgroundColor", branding.Text.ForgroundColor);
                branding.Text.Bold = GetXmlValueBool(xmlBranding, "Text/Bold", branding.Text.Bold);
                branding.Text.ShowFeatureText = GetXmlValueBool(xmlBranding, "Text/ShowFeatureText", branding.Text.ShowFeatureText);
                branding.Text.HidePriceText = GetXmlValueBool(xmlBranding, "Text/HidePriceText", branding.Text.HidePriceText);

                branding.Portal.Text = GetXmlValue(xmlBranding, "Portal/Text", branding.Portal.Text);
                branding.Portal.Bold = GetXmlValueBool(xmlBranding, "Portal/Bold", branding.Portal.Bold);
                branding.Portal.Color = GetXmlValueColor(xmlBranding, "Portal/Color", branding.Portal.Color);
                branding.Portal.BorderColor = GetXmlValueColor(xmlBranding, "Portal/BorderColor", branding.Portal.BorderColor);
                branding.Portal.TextColor = GetXmlValueColor(xmlBranding, "Portal/TextColor", branding.Portal.TextColor);
                branding.Portal.Url = GetXmlValue(xmlBranding, "Portal/URL", branding.Portal.Url);

                branding.ButtonSend.Text = GetXmlValue(xmlBranding, "ButtonSend/Text", branding.ButtonSend.Text);
                branding.ButtonSend.Bold = GetXmlValueBool(xmlBranding, "ButtonSend/Bold", branding.ButtonSend.Bold);
                branding.ButtonSend.Color = GetXmlValueColor(xmlBranding, "ButtonSend/Color", branding.ButtonSend.Color);
                branding.ButtonSend.BorderColor = GetXmlValueColor(xmlBranding, "ButtonSend/BorderColor", branding.ButtonSend.BorderColor);
                branding.ButtonSend.TextColor = GetXmlValueColor(xmlBranding, "ButtonSend/TextColor", branding.ButtonSend.TextColor);

                branding.ButtonSendFax.Text = GetXmlValue(xmlBranding, "ButtonSendFax/Text", branding.ButtonSendFax.Text);
                branding.ButtonSendFax.Bold = GetXmlValueBool(xmlBranding, "ButtonSendFax/Bold", branding.ButtonSendFax.Bold);
                branding.ButtonSendFax.Color = GetXmlValueColor(xmlBranding, "ButtonSendFax/Color", branding.ButtonSendFax.Color);
                branding.ButtonSendFax.BorderColor = GetXmlValueColor(xmlBranding, "ButtonSendFax/BorderColor", branding.ButtonSendFax.BorderColor);
                branding.ButtonSendFax.TextColor = GetXmlValueColor(xmlBranding, "ButtonSendFax/TextColor", branding.ButtonSendFax.TextColor);

                branding.ButtonPostalOutBox.Text = GetXmlValue(xmlBranding, "ButtonPostalOutBox/Text", branding.ButtonPostalOutBox.Text);
                branding.ButtonPostalOutBox.Bold = GetXmlValueBool(xmlBranding, "ButtonPostalOutBox/Bold", branding.ButtonPostalOutBox.Bold);
                branding.ButtonPostalOutBox.Color = GetXmlValueColor(xmlBranding, "ButtonPostalOutBox/Color", branding.ButtonPostalOutBox.Color);
                branding.ButtonPostalOutBox.BorderColor = GetXmlValueColor(xmlBranding, "ButtonPostalOutBox/BorderColor", branding.ButtonPostalOutBox.BorderColor);
                branding.ButtonPostalOutBox.TextColor = GetXmlValueColor(xmlBranding, "ButtonPostalOutBox/TextColor", branding.ButtonPostalOutBox.TextColor);

                branding.ButtonUpdate.Text = GetXmlValue(xmlBranding, "ButtonUpdate/Text", branding.ButtonUpdate.Text);
                branding.ButtonUpdate.Bold = GetXmlValueBool(xmlBranding, "ButtonUpdate/Bold", branding.ButtonUpdate.Bold);
                branding.ButtonUpdate.Color = GetXmlValueColor(xmlBranding, "ButtonUpdate/Color", branding.ButtonUpdate.Color);
                branding.ButtonUpdate.BorderColor = GetXmlValueColor(xmlBranding, "ButtonUpdate/BorderColor", branding.ButtonUpdate.BorderColor);
                branding.ButtonUpdate.TextColor = GetXmlValueColor(xmlBranding, "ButtonUpdate/TextColor", branding.ButtonUpdate.TextColor);

                branding.ButtonSettings.Text = GetXmlValue(xmlBranding, "ButtonSettings/Text", branding.ButtonSettings.Text);
                branding.ButtonSettings.Bold = GetXmlValueBool(xmlBranding, "ButtonSettings/Bold", branding.ButtonSettings.Bold);
                branding.ButtonSettings.Color = GetXmlValueColor(xmlBranding, "ButtonSettings/Color", branding.ButtonSettings.Color);
                branding.ButtonSettings.BorderColor = GetXmlValueColor(xmlBranding, "ButtonSettings/BorderColor", branding.ButtonSettings.BorderColor);
                branding.ButtonSettings.TextColor = GetXmlValueColor(xmlBranding, "ButtonSettings/TextColor", branding.ButtonSettings.TextColor);

                branding.ButtonLogin.Text = GetXmlValue(xmlBranding, "ButtonLogin/Text", branding.ButtonLogin.Text);
                branding.ButtonLogin.Bold = GetXmlValueBool(xmlBranding, "ButtonLogin/Bold", branding.ButtonLogin.Bold);
                branding.ButtonLogin.Color = GetXmlValueColor(xmlBranding, "ButtonLogin/Color", branding.ButtonLogin.Color);
                branding.ButtonLogin.BorderColor = GetXmlValueColor(xmlBranding, "ButtonLogin/BorderColor", branding.ButtonLogin.BorderColor);
                branding.ButtonLogin.TextColor = GetXmlValueColor(xmlBranding, "ButtonLogin/TextColor", branding.ButtonLogin.TextColor);

                branding.Prepaid.PasswordResetUrl = GetXmlValue(xmlBranding, "Prepaid/PasswordResetURL", branding.Prepaid.PasswordResetUrl);
            }
            catch
            {
                // Ignore errors while loading branding.
            }

            // Reached both on success and after a swallowed exception, so callers always get a
            // non-null Branding.
            return branding;
        }

        /// <summary>
        /// Overwrites the configuration file with a document holding only the branding section. Any
        /// existing content of the file is replaced, and any exception is swallowed, so a failed
        /// save leaves no trace for the caller.
        /// </summary>
        private void SaveBranding(Branding branding)
        {
            string configurationPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "lorbeVel", "lorbeVelConfiguration.xml");

            try
            {
                XmlDocument xmlFile = new XmlDocument();
                XmlElement xmlRoot = xmlFile.CreateElement("Configuration");
                XmlElement xmlBranding = xmlFile.CreateElement("Branding");

                // A null branding or one whose Id is Default produces an empty Branding element.
                // LoadBranding treats that as "use defaults" because it finds no Id other than
                // Default.
                if ((branding != null) && (branding.Id != "Default"))
                {
                    // A fresh instance serves as the reference; each property is written only when
                    // it differs from this default. For example, a Title equal to the default
                    // produces no Title element, and loading then falls back to the same default.
                    Branding brandingDefault = new Branding();

                    xmlBranding.AppendChild(xmlFile.CreateElement("Id")).InnerText = branding.Id;
                    // Id and Version are written unconditionally, unlike every other value, so a
                    // saved non-default branding is always recognised by LoadBranding's Id check.
                    xmlBranding.AppendChild(xmlFile.CreateElement("Version")).InnerText = branding.Version.ToString();

                    if (branding.Title != brandingDefault.Title)
                    {
                        xmlBranding.AppendChild(xmlFile.CreateElement("Title")).InnerText = branding.Title;
                    }

                    if (branding.BackgroundColor != brandingDefault.BackgroundColor)
                    {
                        xmlBranding.AppendChild(xmlFile.CreateElement("BackgroundColor")).InnerText = branding.BackgroundColor.ToString();
                    }

                    // The Logo element is created and appended even when the logo is off; it is
                    // then just empty, and LoadBranding finds no Filename and keeps Logo.Use
                    // false.
                    XmlElement xmlLogo = xmlFile.CreateElement("Logo");
                    if (branding.Logo.Use)
                    {
                        xmlLogo.AppendChild(xmlFile.CreateElement("Filename")).InnerText = branding.Logo.Filename;

                        if (branding.Logo.Background)
                        {
                            xmlLogo.AppendChild(xmlFile.CreateElement("BackgroundColor")).InnerText = branding.Logo.BackgroundColor.ToString();
                        }

                        if (branding.Logo.Margin != brandingDefault.Logo.Margin)
                        {
                            xmlLogo.AppendChild(xmlFile.CreateElement("Margin")).InnerText = branding.Logo.Margin.ToString();
                        }
                    }

                    XmlElement xmlText = xmlFile.CreateElement("Text");
                    if (branding.Text.ForgroundColor != brandingDefault.Text.ForgroundColor)
                    {
                        xmlText.AppendChild(xmlFile.CreateElement("ForgroundColor")).InnerText = branding.Text.ForgroundColor.ToString();
                    }

                    if (branding.Text.Bold != brandingDefault.Text.Bold)
                    {
                        xmlText.AppendChild(xmlFile.CreateElement("Bold")).InnerText = branding.Text.Bold.ToString();
                    }

                    if (branding.Text.ShowFeatureText != brandingDefault.Text.ShowFeatureText)
                    {
                        xmlText.AppendChild(xmlFile.CreateElement("ShowFeatureText")).InnerText = branding.Text.ShowFeatureText.ToString();
                    }

                    if (branding.Text.HidePriceText != brandingDefault.Text.HidePriceText)
                    {
                        xmlText.AppendChild(xmlFile.CreateElement("HidePriceText")).InnerText = branding.Text.HidePriceText.ToString();
                    }

                    XmlElement xmlPortal = xmlFile.CreateElement("Portal");
                    if (branding.Portal.Text != brandingDefault.Portal.Text)
                    {
                        xmlPortal.AppendChild(xmlFile.CreateElement("Text")).InnerText = branding.Portal.Text;
                    }

                    if (branding.Portal.Bold != brandingDefault.Portal.Bold)
                    {
                        xmlPortal.AppendChild(xmlFile.CreateElement("Bold")).InnerText = branding.Portal.Bold.ToString();
                    }

                    if (branding.Portal.Color != brandingDefault.Portal.Color)
                    {
                        xmlPortal.AppendChild(xmlFile.CreateElement("Color")).InnerText = branding.Portal.Color.ToString();
                    }

                    if (branding.Portal.BorderColor != brandingDefault.Portal.BorderColor)
                    {
                        xmlPortal.AppendChild(xmlFile.CreateElement("BorderColor")).InnerText = branding.Portal.BorderColor.ToString();
                    }

                    if (branding.Portal.TextColor != brandingDefault.Portal.TextColor)
                    {
                        xmlPortal.AppendChild(xmlFile.CreateElement("TextColor")).InnerText = branding.Portal.TextColor.ToString();
                    }

                    if (branding.Portal.Url != brandingDefault.Portal.Url)
                    {
                        xmlPortal.AppendChild(xmlFile.CreateElement("URL")).InnerText = branding.Portal.Url;
                    }

                    XmlElement xmlButtonSend = this.BuildButtonXmlElement(xmlFile, brandingDefault.ButtonSend, branding.ButtonSend, "ButtonSend");
                    XmlElement xmlButtonSendFax = this.BuildButtonXmlElement(xmlFile, brandingDefault.ButtonSendFax, branding.ButtonSendFax, "ButtonSendFax");
                    XmlElement xmlButtonPostalOutBox = this.BuildButtonXmlElement(xmlFile, brandingDefault.ButtonPostalOutBox, branding.ButtonPostalOutBox, "ButtonPostalOutBox");
                    XmlElement xmlButtonUpdate = this.BuildButtonXmlElement(xmlFile, brandingDefault.ButtonUpdate, branding.ButtonUpdate, "ButtonUpdate");
                    XmlElement xmlButtonSettings = this.BuildButtonXmlElement(xmlFile, brandingDefault.ButtonSettings, branding.ButtonSettings, "ButtonSettings");
                    XmlElement xmlButtonLogin = this.BuildButtonXmlElement(xmlFile, brandingDefault.ButtonLogin, branding.ButtonLogin, "ButtonLogin");

                    // Like Logo, Text and Portal, the Prepaid element is appended even when it has
                    // no children.
                    XmlElement xmlPrepaid = xmlFile.CreateElement("Prepaid");
                    if (branding.Prepaid.PasswordResetUrl != brandingDefault.Prepaid.PasswordResetUrl)
                    {
                        xmlPrepaid.AppendChild(xmlFile.CreateElement("PasswordResetURL")).InnerText = branding.Prepaid.PasswordResetUrl;
                    }

                    // Section elements are appended in a fixed order after Id, Version, Title and
                    // BackgroundColor. LoadBranding looks values up by path, so the order only
                    // affects how the file reads.
                    xmlBranding.AppendChild(xmlLogo);
                    xmlBranding.AppendChild(xmlText);
                    xmlBranding.AppendChild(xmlPortal);
                    xmlBranding.AppendChild(xmlButtonSend);
                    xmlBranding.AppendChild(xmlButtonSendFax);
                    xmlBranding.AppendChild(xmlButtonPostalOutBox);
                    xmlBranding.AppendChild(xmlButtonUpdate);
                    xmlBranding.AppendChild(xmlButtonSettings);
                    xmlBranding.AppendChild(xmlButtonLogin);
                    xmlBranding.AppendChild(xmlPrepaid);
                }

                xmlRoot.AppendChild(xmlBranding);
                xmlFile.AppendChild(xmlRoot);

                // The declaration must be inserted before DocumentElement, which exists only after
                // the root was appended on the line above.
                xmlFile.InsertBefore(xmlFile.CreateXmlDeclaration("1.0", "UTF-8", null), xmlFile.DocumentElement);
                // The UTF8Encoding(false) writer emits UTF-8 without a byte order mark, matching
                // the encoding named in the declaration; the false argument to StreamWriter
                // truncates any existing file.
                using (var writer = new StreamWriter(configurationPath, false, new UTF8Encoding(false)))
                {
                    xmlFile.Save(writer);
                }
            }
            catch
            {
                // Ignore errors while writing branding.
            }
        }

        /// <summary>
        /// Builds one button element named buttonName and adds a child only for each of Text, Bold,
        /// Color, BorderColor and TextColor that differs from the default button. The child names
        /// match the "ButtonX/Text" style paths read in LoadBranding. A button equal to its default
        /// yields an empty element.
        /// </summary>
        private XmlElement BuildButtonXmlElement(XmlDocument xmlFile, Branding.ButtonSetup defaultButtonSetup, Branding.ButtonSetup newButtonSetup, string buttonName)
        {
            XmlElement retVal = xmlFile.CreateElement(buttonName);

            if (newButtonSetup.Text != defaultButtonSetup.Text)
            {
                retVal.AppendChild(xmlFile.CreateElement("Text")).InnerText = newButtonSetup.Text;
            }

            if (newButtonSetup.Bold != defaultButtonSetup.Bold)
            {
                retVal.AppendChild(xmlFile.CreateElement("Bold")).InnerText = newButtonSetup.Bold.ToString();
            }

            if (newButtonSetup.Color != defaultButtonSetup.Color)
            {
                retVal.AppendChild(xmlFile.CreateElement("Color")).InnerText = newButtonSetup.Color.ToString();
            }

            if (newButtonSetup.BorderColor != defaultButtonSetup.BorderColor)
            {
                retVal.AppendChild(xmlFile.CreateElement("BorderColor")).InnerText = newButtonSetup.BorderColor.ToString();
            }

            if (newButtonSetup.TextColor != defaultButtonSetup.TextColor)
            {
                retVal.AppendChild(xmlFile.CreateElement("TextColor")).InnerText = newButtonSetup.TextColor.ToString();
            }

            return retVal;
        }

        /// <summary>
        /// Returns which Einschreiben types are active for the DE and XQ channels. The result is
        /// filled only when there is a current output, the user has the CompanyBzlUser role and an
        /// enabled feature named Einschreiben exists. Otherwise a default EinschreibenSetup is
        /// returned.
        /// </summary>
        private EinschreibenSetup GetEinschreiben()
        {
            EinschreibenSetup retVal = new EinschreibenSetup();

            if (this.currentOutputInfo == null)
            {
                return retVal;
            }

            if (!this.UserHasRole(this.currentUserInfo, "CompanyBzlUser"))
            {
                return retVal;
            }

            // FirstOrDefault means that if several features share the name, only the first one in
            // enabledFeatures is considered.
            FeatureInfo einschreibenFeature = this.enabledFeatures.Where(f => f.Name == "Einschreiben").FirstOrDefault();
            if ((einschreibenFeature != null) && einschreibenFeature.Enabled)
            {
                // A type is selected only if it appears both in the output's global
                // BZL.DE.Einschreiben values and in the feature's DE settings. For example, global
                // values {A, B} and feature DE values {B, C} give DeActive true and DeSelection
                // [B]; no overlap leaves DeActive false.
                if (this.GetOutputPropertyBool(this.currentOutputInfo, "BZL.DE.Active"))
                {
                    // ToList materialises the global values once, so each feature setting is
                    // checked against a list rather than re-running the query.
                    List<string> deActiveTypes = this.currentOutputInfo.GlobalSettings.Where(s => s.Name == "BZL.DE.Einschreiben").Select(s => s.Value).ToList();
                    foreach (FeatureSetting setting in einschreibenFeature.Settings.Where(f => f.Name == "DE"))
                    {
                        if (deActiveTypes.Contains(setting.Value))
                        {
                            retVal.DeActive = true;
                            retVal.DeSelection.Add(setting.Value);
                        }
                    }
                }

                // The XQ channel follows the same intersection rule as DE, but with its own active
                // flag, global setting name and feature setting name; the two channels are
                // evaluated independently.
                if (this.GetOutputPropertyBool(this.currentOutputInfo, "BZL.XQ.Active"))
                {
                    List<string> xqActiveTypes = this.currentOutputInfo.GlobalSettings.Where(s => s.Name == "BZL.XQ.Einschreiben").Select(s => s.Value).ToList();
                    foreach (FeatureSetting setting in einschreibenFeature.Settings.Where(f => f.Name == "XQ"))
                    {
                        if (xqActiveTypes.Contains(setting.Value))
                        {
                            retVal.XqActive = true;
                            retVal.XqSelection.Add(setting.Value);
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Builds the PZA setup from the enabled PZA feature through a chain of required settings.
        /// Active is set as soon as the feature is enabled for the output, but IsValid becomes true
        /// only if every setting down the chain is present and parses. Any failure returns early,
        /// keeping fields already filled and defaults for the rest.
        /// </summary>
        private PzaSetup GetPza()
        {
            PzaSetup retVal = new PzaSetup();

            if (this.currentOutputInfo == null)
            {
                return retVal;
            }

            // Without the CompanyPzaUser role the default setup is returned, with Active false as
            // well as IsValid false.
            if (!this.UserHasRole(this.currentUserInfo, "CompanyPzaUser"))
            {
                return retVal;
            }

            FeatureInfo pzaFeature = this.enabledFeatures.Where(f => f.Name == "PZA").FirstOrDefault();
            if ((pzaFeature != null) && pzaFeature.Enabled && this.GetOutputPropertyBool(this.currentOutputInfo, "PZA.Active"))
            {
                // Set before validation, so callers may see Active true together with IsValid
                // false when a later setting is missing or malformed.
                retVal.Active = true;

                // Each out argument writes straight into a field of retVal, so even a failing call
                // leaves its reset value (empty string, 0 or false) in that field.
                if (!this.GetPzaFeatureSetting(pzaFeature, "ID", out retVal.Id))
                {
                    return retVal;
                }

                if (!this.GetPzaFeatureSettingInt(pzaFeature, "SheetLimit", out retVal.SheetLimit))
                {
                    return retVal;
                }

                if (!this.GetPzaFeatureSettingBool(pzaFeature, "Absender.Show", out retVal.SenderShow))
                {
                    return retVal;
                }

                if (!this.GetPzaFeatureSettingBool(pzaFeature, "Absender.Enabled", out retVal.SenderEnabled))
                {
                    return retVal;
                }

                // Senders maps each key listed under Absender.Entry to the value of
                // Absender.<key>; at least one sender is required to continue.
                retVal.Senders = this.GetPzaFeatureSettingDictionary(pzaFeature, "Absender", "Entry");
                if (retVal.Senders == null)
                {
                    return retVal;
                }

                if (retVal.Senders.Count < 1)
                {
                    return retVal;
                }

                // SenderOptions holds the extra Absender.<key>.<option> settings per key; senders
                // without options simply have no entry here.
                retVal.SenderOptions = this.GetPzaFeatureSettingDictionaryOptions(pzaFeature, "Absender", "Entry");
                if (retVal.SenderOptions == null)
                {
                    return retVal;
                }

                // One parsed entry is produced per sender key, carrying its display name and sort
                // order. The count comparison below requires one entry per sender.
                retVal.SenderOptionsParsed = this.ParsePzaSenderOptions(retVal.Senders, retVal.SenderOptions);
                if (retVal.SenderOptionsParsed == null)
                {
                    return retVal;
                }

                if (retVal.Senders.Count != retVal.SenderOptionsParsed.Count)
                {
                    return retVal;
                }

                // Absender.Default must name a sender key present in both Senders and the parsed
                // options, otherwise the setup stays invalid.
                if (!this.GetPzaFeatureSetting(pzaFeature, "Absender.Default", out retVal.SenderDefault))
                {
                    return retVal;
                }

                if (!retVal.Senders.ContainsKey(retVal.SenderDefault))
                {
                    return retVal;
                }

                if (!retVal.SenderOptionsParsed.ContainsKey(retVal.SenderDefault))
                {
                    return retVal;
                }

                // The last sender remembered in the user settings takes priority over the
                // configured default when it is still one of the parsed keys. After this step
                // SenderDefault holds a display name, not a key. For example, key S1 with
                // DisplayName Main makes SenderDefault "Main".
                if (retVal.SenderOptionsParsed.ContainsKey(Client.Properties.Settings.Default.PzaLastSender))
                {
                    retVal.SenderDefault = retVal.SenderOptionsParsed[Client.Properties.Settings.Default.PzaLastSender].DisplayName;
                }
                else
                {
                    retVal.SenderDefault = retVal.SenderOptionsParsed[retVal.SenderDefault].DisplayName;
                }

                // The selection starts at the default display name.
                retVal.SenderSelected = retVal.SenderDefault;

                if (!this.GetPzaFeatureSettingBool(pzaFeature, "Weitersenden.Show", out retVal.ForwardShow))
                {
                    return retVal;
                }

                if (!this.GetPzaFeatureSettingBool(pzaFeature, "Weitersenden.Enabled", out retVal.ForwardEnabled))
                {
                    return retVal;
                }

                if (!this.GetPzaFeatureSettingBool(pzaFeature, "Weitersenden.Amtsgericht", out retVal.ForwardAmtsgericht))
                {
                    return retVal;
                }

                if (!this.GetPzaFeatureSettingBool(pzaFeature, "Weitersenden.Landgericht", out retVal.ForwardLandgericht))
                {
                    return retVal;
                }

                if (!this.GetPzaFeatureSettingBool(pzaFeature, "Weitersenden.Inland", out retVal.ForwardInland))
                {
                    return retVal;
                }

                if (!this.GetPzaFeatureSettingBool(pzaFeature, "Vermerke.Show", out retVal.NotesShow))
                {
                    return retVal;
                }

                if (!this.GetPzaFeatureSettingBool(pzaFeature, "Vermerke.Enabled", out retVal.NotesEnabled))
                {
                    return retVal;
                }

                if (!this.GetPzaFeatureSettingBool(pzaFeature, "Vermerke.EzAusschluss", out retVal.NotesEzAsuschluss))
                {
                    return retVal;
                }

                if (!this.GetPzaFeatureSettingBool(pzaFeature, "Vermerke.EzNichtAn", out retVal.NotesEzNichtAn))
                {
                    return retVal;
                }

                if (!this.GetPzaFeatureSetting(pzaFeature, "Vermerke.EzNichtAnValue", out retVal.NotesEzNichtAnValue))
                {
                    return retVal;
                }

                if (!this.GetPzaFeatureSettingBool(pzaFeature, "Vermerke.NdNiederlegung", out retVal.NotesNdniederlegung))
                {
                    return retVal;
                }

                if (!this.GetPzaFeatureSettingBool(pzaFeature, "Vermerke.Uhrzeit", out retVal.NotesUhrzeit))
                {
                    return retVal;
                }

                // Reached only when every required Weitersenden and Vermerke flag, and the
                // EzNichtAn value, were read successfully.
                retVal.IsValid = true;
            }

            return retVal;
        }

        /// <summary>
        /// Combines sender keys with their optional settings into display data. The display name
        /// defaults to the sender's value and is replaced by a non-blank DisplayName option.
        /// DisplaySort defaults to 1 and is replaced only when DisplaySort parses as an integer.
        /// For example, sender S1 = "Office" with DisplaySort "3" and no DisplayName gives
        /// ("Office", 3).
        /// </summary>
        private Dictionary<string, PzaSenderOptions> ParsePzaSenderOptions(Dictionary<string, string> senders, Dictionary<string, Dictionary<string, string>> options)
        {
            Dictionary<string, PzaSenderOptions> retVal = new Dictionary<string, PzaSenderOptions>();

            foreach (string key in senders.Keys)
            {
                string displayName = senders[key];
                // A sender with no options, or an unparsable sort value, keeps sort 1, so several
                // senders can share the same sort value.
                int displaySort = 1;
                if (options.Keys.Contains(key))
                {
                    if (options[key].Keys.Contains("DisplayName") && !string.IsNullOrWhiteSpace(options[key]["DisplayName"]))
                    {
                        displayName = options[key]["DisplayName"];
                    }

                    int tempDisplaySort;
                    if (options[key].Keys.Contains("DisplaySort") && int.TryParse(options[key]["DisplaySort"], out tempDisplaySort))
                    {
                        displaySort = tempDisplaySort;
                    }
                }

                retVal.Add(key, new PzaSenderOptions() { DisplayName = displayName, DisplaySort = displaySort });
            }

            return retVal;
        }

        /// <summary>
        /// Looks up the first setting with the exact name. It returns false when the setting is
        /// missing or its value is null; an empty or whitespace value still counts as found.
        /// </summary>
        private bool GetPzaFeatureSetting(FeatureInfo feature, string settingName, out string result)
        {
            // The out value is reset first, so callers see an empty string rather than a stale
            // value when the lookup fails.
            result = string.Empty;

            FeatureSetting setting = feature.Settings.Where(s => s.Name == settingName).FirstOrDefault();

            if (setting == null)
            {
                return false;
            }

            if (setting.Value == null)
            {
                return false;
            }

            result = setting.Value;
            return true;
        }

        /// <summary>
        /// Collects the values of every setting with the given name, in settings order, skipping
        /// null, empty and whitespace-only values; duplicates are kept.
        /// </summary>
        private List<string> GetPzaFeatureSettingList(FeatureInfo feature, string settingName)
        {
            List<string> retVal = new List<string>();

            foreach (FeatureSetting setting in feature.Settings.Where(s => s.Name == settingName))
            {
                if (!string.IsNullOrWhiteSpace(setting.Value))
                {
                    retVal.Add(setting.Value);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Builds a key-to-value map from the settings: every non-blank value of
        /// settingName.subSettingName is a key, and its value is taken from the first setting named
        /// settingName.key. For example, Absender.Entry = S1 and Absender.S1 = "Office" give {S1:
        /// "Office"}.
        /// </summary>
        private Dictionary<string, string> GetPzaFeatureSettingDictionary(FeatureInfo feature, string settingName, string subSettingName)
        {
            Dictionary<string, string> retVal = new Dictionary<string, string>();

            foreach (FeatureSetting setting in feature.Settings.Where(s => s.Name == (settingName + "." + subSettingName)))
            {
                // A key listed twice under the entry name is added only once.
                if (!string.IsNullOrWhiteSpace(setting.Value) && !retVal.ContainsKey(setting.Value))
                {
                    string key = setting.Value;
                    // A listed key with no matching value setting, or with a blank value, is left
                    // out of the map entirely.
                    FeatureSetting optionsSetting = feature.Settings.Where(s => s.Name == (settingName + "." + key)).FirstOrDefault();
                    if ((optionsSetting != null) && !string.IsNullOrWhiteSpace(optionsSetting.Value))
                    {
                        retVal.Add(key, optionsSetting.Value);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// For each key listed under settingName.subSettingName, gathers every setting named
        /// settingName.key.&lt;option&gt; into a per-key option map, with values trimmed. For
        /// example, Absender.S1.DisplayName = " Main " gives {S1: {DisplayName: "Main"}}.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> GetPzaFeatureSettingDictionaryOptions(FeatureInfo feature, string settingName, string subSettingName)
        {
            Dictionary<string, Dictionary<string, string>> retVal = new Dictionary<string, Dictionary<string, string>>();

            foreach (FeatureSetting setting in feature.Settings.Where(s => s.Name == (settingName + "." + subSettingName)))
            {
                if (!string.IsNullOrWhiteSpace(setting.Value) && !retVal.ContainsKey(setting.Value))
                {
                    string key = setting.Value;

                    // The trailing dot keeps key S1 from matching settings of key S10, since
                    // "Absender.S10.X" does not start with "Absender.S1.".
                    string keyPattern = settingName + "." + key + ".";
                    foreach (FeatureSetting optionsSetting in feature.Settings.Where(s => s.Name.StartsWith(keyPattern)))
                    {
                        // The option name is whatever follows the prefix, so deeper names such as
                        // a.b stay as one option key.
                        string optionsSubKey = optionsSetting.Name.Substring(keyPattern.Length);

                        if (!string.IsNullOrWhiteSpace(optionsSubKey) && !string.IsNullOrWhiteSpace(optionsSetting.Value))
                        {
                            if (!retVal.Keys.Contains(key))
                            {
                                retVal.Add(key, new Dictionary<string, string>());
                            }

                            // The inner map for a key is created only when its first non-blank
                            // option is found, so keys without usable options get no entry at all.
                            retVal[key].Add(optionsSubKey, optionsSetting.Value.Trim());
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Looks up the first setting with the name and parses its value with bool.TryParse, which
        /// accepts True or False in any letter case. It returns false, with result false, when the
        /// setting is missing or the value does not parse.
        /// </summary>
        private bool GetPzaFeatureSettingBool(FeatureInfo feature, string settingName, out bool result)
        {
            result = false;
            FeatureSetting setting = feature.Settings.Where(s => s.Name == settingName).FirstOrDefault();
            return (setting != null) && bool.TryParse(setting.Value, out result);
        }

        /// <summary>
        /// Same lookup as the bool variant, using int.TryParse; result is 0 whenever false is
        /// returned.
        /// </summary>
        private bool GetPzaFeatureSettingInt(FeatureInfo feature, string settingName, out int result)
        {
            result = 0;
            FeatureSetting setting = feature.Settings.Where(s => s.Name == settingName).FirstOrDefault();
            return (setting != null) && int.TryParse(setting.Value, out result);
        }

        /// <summary>
        /// Returns the day count from the Days setting of the enabled "Client PABLimit" feature, or
        /// -1 when that feature is absent or disabled.
        /// </summary>
        private int GetPostalOutBoxDays()
        {
            int retVal = -1;

            FeatureInfo postalOutBoxLimitFeature = this.enabledFeatures.Where(f => f.Name == "Client PABLimit").FirstOrDefault();
            if ((postalOutBoxLimitFeature != null) && postalOutBoxLimitFeature.Enabled)
            {
                retVal = this.GetFeatureSettingValueInt(postalOutBoxLimitFeature, "Days");
                // Any value below 1 is normalised to -1, so callers only ever see a positive day
                // count or -1. For example, Days 0 gives -1 and Days 14 gives 14.
                if (retVal < 1)
                {
                    retVal = -1;
                }
            }

            return retVal;
        }
    }
}
