/*
 * Reads feature switches and their settings from the enabled-feature list, parses colours and XML
 * values, and saves and restores which option panels are collapsed. It also runs the lifecycle of
 * loaded PDFs and the documents built from them. PdfOpen loads a file into pdfFiles and
 * DocumentCreate turns a whole PDF into an entry in documents. DocumentProcess runs the processing
 * steps, and DocumentSelect swaps currentDocument, reprocessing the previous document when it is
 * flagged, before refreshing the viewer and side panels. The removal methods unload PDFs and
 * documents and keep pdfMaxId and documentMaxId in step with the lists, since new ids are taken by
 * incrementing those counters.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Client.Businesslogic;
using Client.Entities;
using Client.Helpers;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.Controls.Wpf;

namespace Client
{
    public partial class MainWindow
    {
        /// <summary>
        /// Fax counts as available only when all of these hold: the mode is not Validate, the user
        /// has the CompanyFaxUser role, a feature named Fax is enabled, and the client version is
        /// at least ClientMinimalVersion if that setting parses. For example, a minimum of 2.1
        /// blocks assembly version 2.0.5.0. A missing or unparsable minimum returns null, and then
        /// the version check is skipped.
        /// </summary>
        private bool GetFaxAvailable()
        {
            // The XQ flag is cleared before any early return, so it can only be true after every
            // check has passed.
            featureFaxXqEnabled = false;
            if (Arguments.Modus == Argument.Workflow.Validate) { return false; }
            if (!UserHasRole(currentUserInfo, "CompanyFaxUser")) { return false; }
            var feature = enabledFeatures.Where(f => f.Name == "Fax").FirstOrDefault();
            if (feature == null) { return false; }
            var version = GetFeatureSettingValueVersion(feature, "ClientMinimalVersion");
            if (version != null) { if (Assembly.GetExecutingAssembly().GetName().Version < version) { return false; } }
            featureFaxXqEnabled = GetFeatureSettingValueBool(feature, "XQ");
            return true;
        }

        /// <summary>
        /// Unlike the MoveContent and PremiumAdress checks, this does not look at feature.Enabled;
        /// only presence in the list and the boolean setting count.
        /// </summary>
        private bool GetDocumentCacheGetContentAllowed()
        {
            var feature = enabledFeatures.Where(f => f.Name == "DocumentCache").FirstOrDefault();
            if (feature == null) { return false; }
            return GetFeatureSettingValueBool(feature, "GetContentAllowed");
        }

        private bool GetDocumentCacheSaveAllAllowed()
        {
            var feature = enabledFeatures.Where(f => f.Name == "DocumentCache").FirstOrDefault();
            if (feature == null) { return false; }
            return GetFeatureSettingValueBool(feature, "SaveAllAllowed");
        }

        /// <summary>
        /// Requires both that the feature is in the list and that its Enabled flag is set.
        /// </summary>
        private bool GetMoveContentEnabled()
        {
            var feature = enabledFeatures.Where(f => f.Name == "Client MoveContent").FirstOrDefault();
            if (feature == null) { return false; }
            return feature.Enabled;
        }

        private bool GetPremiumAdressEnabled()
        {
            var feature = enabledFeatures.Where(f => f.Name == "PremiumAdress").FirstOrDefault();
            if (feature == null) { return false; }
            return feature.Enabled;
        }

        /// <summary>
        /// Returns null when the OCR feature is absent, disabled or has no URL setting. Otherwise
        /// it builds a helper from the trimmed URL plus fixed constructor arguments, applies the
        /// optional Image.Type and Image.DPI settings, and finally applies the scale from the local
        /// user settings.
        /// </summary>
        private OcrHelper GetOcr()
        {
            var feature = enabledFeatures.Where(f => f.Name == "OCR").FirstOrDefault();
            if (feature == null) { return null; }
            if (!feature.Enabled) { return null; }

            ClientOpenApi.FeatureSetting featureSetting = feature.Settings.Where(s => s.Name == "URL").FirstOrDefault();
            if (featureSetting == null) { return null; }

            OcrHelper ocr = new OcrHelper(featureSetting.Value.Trim(), 300, "default", "PNG");

            featureSetting = feature.Settings.Where(s => s.Name == "Image.Type").FirstOrDefault();
            if (featureSetting != null) { ocr.SetImageType(featureSetting.Value); }

            featureSetting = feature.Settings.Where(s => s.Name == "Image.DPI").FirstOrDefault();
            if (featureSetting != null)
            {
                int dpi;
                // A DPI value that is not an integer, such as "300dpi", is ignored and the helper
                // keeps what it had.
                if (Int32.TryParse(featureSetting.Value, out dpi))
                {
                    ocr.SetImageDpi(dpi);
                }
            }

            // Applied unconditionally, after the server-side feature settings.
            ocr.SetImageScale(Client.Properties.Settings.Default.OcrDpi);

            return ocr;
        }

        /// <summary>
        /// Shared lookup behind the typed getters. It returns null for a null feature, null
        /// settings, a blank name or a missing setting. When several settings share a name, the
        /// first one wins.
        /// </summary>
        private string GetFeatureSettingValue(ClientOpenApi.FeatureInfo featureInfo, string settingName)
        {
            if (featureInfo == null) { return null; }
            if (featureInfo.Settings == null) { return null; }
            if (String.IsNullOrWhiteSpace(settingName)) { return null; }
            var featureSetting = featureInfo.Settings.Where(s => s.Name == settingName).FirstOrDefault();
            if (featureSetting != null)
            {
                return featureSetting.Value;
            }
            return null;
        }

        /// <summary>
        /// A missing setting passes null into TryParse, which yields false. Boolean.TryParse
        /// accepts "true" in any letter case but not "1", so "1" also gives false.
        /// </summary>
        private bool GetFeatureSettingValueBool(ClientOpenApi.FeatureInfo featureInfo, string settingName)
        {
            var featureSettingValue = GetFeatureSettingValue(featureInfo, settingName);
            Boolean result;
            Boolean.TryParse(featureSettingValue, out result);
            return result;
        }

        /// <summary>
        /// Gives 0 when the setting is missing or is not an integer.
        /// </summary>
        private int GetFeatureSettingValueInt(ClientOpenApi.FeatureInfo featureInfo, string settingName)
        {
            var featureSettingValue = GetFeatureSettingValue(featureInfo, settingName);
            int result;
            int.TryParse(featureSettingValue, out result);
            return result;
        }

        /// <summary>
        /// Gives null when the setting is missing or unparsable; "3.2.1" yields a Version with
        /// major 3, minor 2 and build 1.
        /// </summary>
        public Version GetFeatureSettingValueVersion(ClientOpenApi.FeatureInfo featureInfo, string settingName)
        {
            var featureSettingValue = GetFeatureSettingValue(featureInfo, settingName);
            Version result;
            Version.TryParse(featureSettingValue, out result);
            return result;
        }

        /// <summary>
        /// Opaque black is both the fallback and the result for "Black". A nine-character value
        /// starting with '#' is read as #AARRGGBB hex. The four names are matched case-sensitively,
        /// and anything else is tried as dotted decimal A.R.G.B.
        /// </summary>
        private Color GetColorFromString(string value)
        {
            Color result = Color.FromArgb(255, 0, 0, 0);
            if (String.IsNullOrWhiteSpace(value)) { return result; }
            // The length of 9 is '#' plus four two-digit pairs. A seven-character "#FF0000" fails
            // this check, falls through to the decimal parser, splits into one part and comes back
            // black.
            if (value[0] == '#' && value.Length == 9) { return GetColorFromArgbHex(value); }
            switch (value)
            {
                case "White":
                    return Color.FromArgb(255, 255, 255, 255);

                case "Red":
                    return Color.FromArgb(255, 255, 0, 0);

                case "Green":
                    return Color.FromArgb(255, 0, 255, 0);

                case "Blue":
                    return Color.FromArgb(255, 0, 0, 255);

                case "Black":
                    return result;

                default:
                    return GetColorFromArgbDez(value, result);
            }
        }
        /// <summary>
        /// Each two-character slice is parsed base 16, so "#80FF0000" gives A=128, R=255, G=0, B=0.
        /// A non-hex pair makes Convert.ToByte throw a FormatException, which reaches the caller.
        /// </summary>
        private Color GetColorFromArgbHex(string argb)
        {
            byte a = Convert.ToByte(argb.Substring(1, 2), 16);
            byte r = Convert.ToByte(argb.Substring(3, 2), 16);
            byte g = Convert.ToByte(argb.Substring(5, 2), 16);
            byte b = Convert.ToByte(argb.Substring(7, 2), 16);
            return new Color() { A = a, R = r, G = g, B = b };
        }

        private Color GetColorFromArgbDez(string argb, Color defaultColor)
        {
            var parts = argb.Split('.');
            if (parts.Count() != 4) { return defaultColor; }
            byte.TryParse(parts[0], out var a);
            byte.TryParse(parts[1], out var r);
            byte.TryParse(parts[2], out var g);
            byte.TryParse(parts[3], out var b);
            return new Color() { A = a, R = r, G = g, B = b };
        }

        /// <summary>
        /// Returns the InnerText of the first node the XPath matches. An existing but empty element
        /// gives "" rather than the default. No match, an invalid XPath or a null currentNode (the
        /// exception is caught) all give defaultValue.
        /// </summary>
        private string GetXmlValue(XmlNode currentNode, string targetXPath, string defaultValue = null)
        {
            try
            {
                XmlNode foundNode = currentNode.SelectSingleNode(targetXPath);
                if (foundNode != null)
                {
                    return foundNode.InnerText;
                }
            }
            catch { return defaultValue; }
            return defaultValue;
        }

        /// <summary>
        /// The default applies both when the node is missing and when its text is not "true" or
        /// "false".
        /// </summary>
        private bool GetXmlValueBool(XmlNode currentNode, string targetXPath, bool defaultValue = false)
        {
            Boolean result;
            return Boolean.TryParse(GetXmlValue(currentNode, targetXPath), out result) ? result : defaultValue;
        }

        private int GetXmlValueInt(XmlNode currentNode, string targetXPath, int defaultValue = 0)
        {
            int result;
            return int.TryParse(GetXmlValue(currentNode, targetXPath), out result) ? result : defaultValue;
        }

        /// <summary>
        /// Only a missing node yields defaultValue. A node whose text is not recognised, such as
        /// "purple", goes through GetColorFromString and ends up black.
        /// </summary>
        private Color GetXmlValueColor(XmlNode currentNode, string targetXPath, Color defaultValue)
        {
            var colorValue = GetXmlValue(currentNode, targetXPath);
            if (colorValue != null)
            {
                return GetColorFromString(colorValue);
            }
            return defaultValue;
        }

        /// <summary>
        /// Takes the first global setting with this name. Absence or a null value gives
        /// defaultValue, while an empty string is returned as it is.
        /// </summary>
        private string GetOutputProperty(ClientOpenApi.OutputInfo outputInfo, string propertyName, string defaultValue = null)
        {
            var outputGlobalSetting = outputInfo.GlobalSettings.Where(g => g.Name == propertyName).FirstOrDefault();
            if (outputGlobalSetting == null) { return defaultValue; }
            if (outputGlobalSetting.Value != null)
            {
                return outputGlobalSetting.Value;
            }
            return defaultValue;
        }

        /// <summary>
        /// No default can be passed; a missing or unparsable property reads as false.
        /// </summary>
        private bool GetOutputPropertyBool(ClientOpenApi.OutputInfo outputInfo, string propertyName)
        {
            Boolean result;
            Boolean.TryParse(GetOutputProperty(outputInfo, propertyName), out result);
            return result;
        }

        /// <summary>
        /// Copies the collapsed state of ten panels into the user settings, the same ten that
        /// ApplyUiCollapseStatus restores. It only assigns the properties and does not call Save
        /// itself.
        /// </summary>
        private void GetUiCollapseStatus()
        {
            Client.Properties.Settings.Default.CollapseOutputOptions = grdOptionAusgabeparameter.Visibility == Visibility.Collapsed;
            Client.Properties.Settings.Default.CollapseBzl = grdOptionEinschreiben.Visibility == Visibility.Collapsed;
            Client.Properties.Settings.Default.CollapsePza = grdOptionPza.Visibility == Visibility.Collapsed;
            Client.Properties.Settings.Default.CollapsePdfSeparator = grdSeparatorCollapse.Visibility == Visibility.Collapsed;
            Client.Properties.Settings.Default.CollapseDocumentList = grdDocumentListCollapse.Visibility == Visibility.Collapsed;
            Client.Properties.Settings.Default.CollapseAttachmentList = grdAttachmentListCollapse.Visibility == Visibility.Collapsed;
            Client.Properties.Settings.Default.CollapseOverlay = grdOptionOverlay.Visibility == Visibility.Collapsed;
            Client.Properties.Settings.Default.CollapseMoveContent = grdOptionMoveContent.Visibility == Visibility.Collapsed;
            Client.Properties.Settings.Default.CollapseAddressAdjustment = grdAddressAdjustmentCollapse.Visibility == Visibility.Collapsed;
            Client.Properties.Settings.Default.CollapseAddress = grdAddressCollapse.Visibility == Visibility.Collapsed;
        }

        private void ApplyUiCollapseStatus()
        {
            grdOptionAusgabeparameter.Visibility = Client.Properties.Settings.Default.CollapseOutputOptions ? Visibility.Collapsed : Visibility.Visible;
            grdOptionEinschreiben.Visibility = Client.Properties.Settings.Default.CollapseBzl ? Visibility.Collapsed : Visibility.Visible;
            grdOptionPza.Visibility = Client.Properties.Settings.Default.CollapsePza ? Visibility.Collapsed : Visibility.Visible;
            grdSeparatorCollapse.Visibility = Client.Properties.Settings.Default.CollapsePdfSeparator ? Visibility.Collapsed : Visibility.Visible;
            grdDocumentListCollapse.Visibility = Client.Properties.Settings.Default.CollapseDocumentList ? Visibility.Collapsed : Visibility.Visible;
            grdAttachmentListCollapse.Visibility = Client.Properties.Settings.Default.CollapseAttachmentList ? Visibility.Collapsed : Visibility.Visible;
            grdOptionMoveContent.Visibility = Client.Properties.Settings.Default.CollapseMoveContent ? Visibility.Collapsed : Visibility.Visible;
            grdOptionOverlay.Visibility = Client.Properties.Settings.Default.CollapseOverlay ? Visibility.Collapsed : Visibility.Visible;
            grdAddressAdjustmentCollapse.Visibility = Client.Properties.Settings.Default.CollapseAddressAdjustment ? Visibility.Collapsed : Visibility.Visible;
            grdAddressCollapse.Visibility = Client.Properties.Settings.Default.CollapseAddress ? Visibility.Collapsed : Visibility.Visible;

            labelOptionAusgabeparameter.Content = (Client.Properties.Settings.Default.CollapseOutputOptions ? "\u003E" : "\u02C5") + labelOptionAusgabeparameter.Content.ToString().Substring(1);
            labelOptionEinschreiben.Content = (Client.Properties.Settings.Default.CollapseBzl ? "\u003E" : "\u02C5") + labelOptionEinschreiben.Content.ToString().Substring(1);
            labelOptionPza.Content = (Client.Properties.Settings.Default.CollapsePza ? "\u003E" : "\u02C5") + labelOptionPza.Content.ToString().Substring(1);
            labelPdfSeparator.Content = (Client.Properties.Settings.Default.CollapsePdfSeparator ? "\u003E" : "\u02C5") + labelPdfSeparator.Content.ToString().Substring(1);
            labelDocuments.Content = (Client.Properties.Settings.Default.CollapseDocumentList ? "\u003E" : "\u02C5") + labelDocuments.Content.ToString().Substring(1);
            labelAttachments.Content = (Client.Properties.Settings.Default.CollapseAttachmentList ? "\u003E" : "\u02C5") + labelAttachments.Content.ToString().Substring(1);
            labelOptionMoveContent.Content = (Client.Properties.Settings.Default.CollapseMoveContent ? "\u003E" : "\u02C5") + labelOptionMoveContent.Content.ToString().Substring(1);
            labelOptionKopfbogen.Content = (Client.Properties.Settings.Default.CollapseOverlay ? "\u003E" : "\u02C5") + labelOptionKopfbogen.Content.ToString().Substring(1);
            labelAddressAdjustment.Content = (Client.Properties.Settings.Default.CollapseAddressAdjustment ? "\u003E" : "\u02C5") + labelAddressAdjustment.Content.ToString().Substring(1);
            labelAddress.Content = (Client.Properties.Settings.Default.CollapseAddress ? "\u003E" : "\u02C5") + labelAddress.Content.ToString().Substring(1);
        }

        /// <summary>
        /// Does nothing when already logged in. Otherwise it looks for a stored credential under
        /// the target "lorbeVel". If one exists and loads, it logs in silently and shows the
        /// core-service messages; if not, it falls back to the interactive login button.
        /// </summary>
        private void lorbeVelLogin()
        {
            if (!coreServiceLoggedIn)
            {
                Credentials credentials = new Credentials { Username = "", Password = "", SaveOptionValue = false };

                CredentialManagement.Credential savedCredential = new CredentialManagement.Credential { Target = "lorbeVel" };
                if (savedCredential.Exists() && savedCredential.Load())
                {
                    log.Info("Automatische Anmeldung am lorbeVel-Server mit hinterlegtem Benutzer: " + savedCredential.Username);
                    credentials.Username = savedCredential.Username;
                    credentials.Password = savedCredential.Password;
                    LoginToCoreSystem(credentials, false);
                    CoreServiceShowMessages();
                }
                else
                {
                    // RaiseEvent with ClickEvent runs the button's Click handlers exactly as a
                    // user click would.
                    buttonlorbeVelLogin.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, buttonlorbeVelLogin));
                }
            }
        }

        /// <summary>
        /// pdfMaxId is incremented before loading, so a failed load still uses up an id. For
        /// example, with pdfMaxId 2 a failed file takes 3 and the next good file gets 4. Only PDFs
        /// that load successfully enter pdfFiles, and an empty path returns null without touching
        /// the counter.
        /// </summary>
        private Pdf PdfOpen(string fullname, bool allowScale = false)
        {
            if (string.IsNullOrEmpty(fullname)) { return null; }
            pdfMaxId++;
            var pdf = new Pdf(pdfMaxId, fullname, allowScale);
            if (pdf.Load(false, false))
            {
                pdfFiles.Add(pdf);
            }
            else
            {
                log.Debug("Fehler beim Laden von PDF-Datei: " + fullname);
                pdf = null;
            }
            return pdf;
        }

        /// <summary>
        /// A null PDF is ignored. The same OptimizeAttachments setting feeds both of the last two
        /// arguments.
        /// </summary>
        private void PdfProcess(Pdf pdf)
        {
            if (pdf == null) { return; }
            pdf.Process(true, Client.Properties.Settings.Default.PdfPagesRotateRight, CleanUpActive(currentUserInfo), Client.Properties.Settings.Default.OptimizeAttachments,
                Client.Properties.Settings.Default.OptimizeAttachments);
        }

        /// <summary>
        /// Unloads and removes the document, and when Separiert is false also unloads and drops the
        /// PDF whose Id equals the document's PdfId. The remaining documents are then renumbered
        /// 1..n in list order and documentMaxId is reset to n, so the next DocumentCreate continues
        /// at n+1. With ids 1, 2, 3, removing 2 leaves ids 1 and 2 and a counter of 2.
        /// </summary>
        private void DocumentRemove(Document document)
        {
            if (document == null) { return; }

            document.Unload();
            documents.Remove(document);

            // When Separiert is true the source PDF stays loaded in pdfFiles.
            if (!Separiert)
            {
                var foundPdf = pdfFiles.Where(p => p.Id == document.PdfId).FirstOrDefault();
                if (foundPdf != null)
                {
                    foundPdf.Unload();
                    pdfFiles.Remove(foundPdf);
                    foundPdf = null;
                }
            }

            document = null;
            documentMaxId = 0;
            foreach (var d in documents)
            {
                documentMaxId++;
                d.SetId(documentMaxId);
            }

            // Removing the last document triggers the same UI reset as removing them all.
            if (documents.Count == 0)
            {
                DocumentListCleared();
            }
        }

        private void DocumentRemoveAll()
        {
            ClearDocumentList();
            DocumentListCleared();
        }

        /// <summary>
        /// Unloads every document and PDF and resets both counters to 0, so the next PdfOpen and
        /// DocumentCreate both start again at id 1. It changes no UI; DocumentRemoveAll adds that
        /// through DocumentListCleared.
        /// </summary>
        private void ClearDocumentList()
        {
            foreach (var document in documents) { document.Unload(); }
            documentMaxId = 0;
            documents.Clear();
            foreach (var pdf in pdfFiles) { pdf.Unload(); }
            pdfMaxId = 0;
            pdfFiles.Clear();
        }

        /// <summary>
        /// Clears both viewers and the current selections and returns to the document tab. The same
        /// literal "Adresskorrektur inaktiv" that DocumentProcess uses as the inactive address
        /// setting is selected in the combo.
        /// </summary>
        private void DocumentListCleared()
        {
            AttachmentClearView();
            DocumentClearView();

            currentDocument = null;
            currentAttachment = null;

            tabViewers.SelectedItem = tabItemDocument;

            // Setting ItemsSource to null before assigning the same collection again makes the
            // grid rebuild its rows instead of ignoring an unchanged reference.
            grdDocumentList.ItemsSource = null;
            grdDocumentList.ItemsSource = documents;
            grdAttachmentList.ItemsSource = null;

            comboBoxListSettingsAddressAdjustment.SelectedItem = "Adresskorrektur inaktiv";
        }

        /// <summary>
        /// Creates one document covering pages 1 to pdf.Pages of the given PDF. The colour and
        /// duplex options are taken from the start-up Arguments, and the PDF's content is stored as
        /// the Original level. A null PDF returns null without advancing documentMaxId.
        /// </summary>
        private Document DocumentCreate(Pdf pdf)
        {
            if (pdf == null) { return null; }

            documentMaxId++;
            log.Info(string.Format("Erstelle Dokument {0} aus PDF {1}, Seite 1 bis {2}.", documentMaxId, pdf.Id, pdf.Pages));

            var document = new Document(documentMaxId, pdf, 1, pdf.Pages);
            document.SetLorbeVelEnvironment(currentUserInfo, currentOutputInfo, outputAreas, coreSystemInfo.Countries.ToList(), ocrHelper);
            document.Letter.Colored = Arguments.Color;
            document.Letter.Duplex = Arguments.Duplex;
            document.SetPdfContent(pdf.GetContent(), Document.ContentLevel.Original);

            documents.Add(document);
            return document;
        }

        /// <summary>
        /// Skipped for a null document and in Validate mode. The document's chosen address
        /// optimisation, or the inactive literal, is applied first. Content and the moved/optimised
        /// flags are reset before extraction and validation, so those calls see this run's starting
        /// state.
        /// </summary>
        public void DocumentProcess(Document document)
        {
            if (document == null) { return; }
            if (Arguments.Modus == Argument.Workflow.Validate) { return; }

            if (document.Flags.AddressOptimizationActive && !string.IsNullOrWhiteSpace(document.Flags.AddressOptimizationSelected))
            {
                addressAdjustment.setGlobalAreas(document, document.Flags.AddressOptimizationSelected);
            }
            else
            {
                addressAdjustment.setGlobalAreas(document, "Adresskorrektur inaktiv");
            }

            document.ResetPdfContent();

            document.Flags.SetContentIsNotMoved();
            document.Flags.SetAddressIsNotOptimized();

            document.ExtractAddress();
            document.ValidatePdf(false);

            byte[] newAttachementResult;
            // Only a result of OkMadeChanges triggers re-extraction or re-validation, as the flags
            // require, and the clearing of predicted prices; any other result leaves the earlier
            // extraction in place.
            if (Document.ProcessStepResult.OkMadeChanges == Document.DoAllProcessSteps(document, out newAttachementResult))
            {
                if (document.Flags.RequiresAddressExtraction) { document.ExtractAddress(); }
                if (document.Flags.RequiresPdfValidation) { document.ValidatePdf(false); }

                document.ClearDocumentPredictedPrices();
            }

            // Processing is marked done whatever result the steps returned.
            document.Flags.SetProcessingDone();
        }

        /// <summary>
        /// Hides the three status notes, empties the error grid and disables both send buttons, so
        /// nothing can be sent while no document is shown.
        /// </summary>
        private void DocumentUiClean()
        {
            sep.DrawRectangle(currentDocument, currentAttachment, false);

            textBoxContentMoved.Visibility = Visibility.Collapsed;
            textBoxAddressOptimized.Visibility = Visibility.Collapsed;
            textBoxAttchmentsOptimized.Visibility = Visibility.Collapsed;

            grdDocumentErrorList.ItemsSource = null;
            buttonSendDocumentsAll.IsEnabled = false;
            buttonSendDocumentAsFax.IsEnabled = false;

            SetExtraMessage();
        }

        /// <summary>
        /// Acts only on currentDocument, so callers must set that first. Status notes appear only
        /// for valid documents. With getAddressAdjustmentFromDocument it also syncs the
        /// address-adjustment combo to the document's own choice, falling back to the inactive
        /// literal when optimisation is not possible or not selected.
        /// </summary>
        private void DocumentUiRefresh(Document document, bool getAddressAdjustmentFromDocument = false)
        {
            if (document == null) { return; }
            if (document != currentDocument) { return; }

            textBoxContentMoved.Visibility = Visibility.Collapsed;
            textBoxAddressOptimized.Visibility = Visibility.Collapsed;
            textBoxAttchmentsOptimized.Visibility = Visibility.Collapsed;

            if (document.Flags.IsValid)
            {
                if (document.Flags.AddressIsOptimized) { textBoxAddressOptimized.Visibility = Visibility.Visible; }
                if (document.Flags.AttachmentsAreOptimized) { textBoxAttchmentsOptimized.Visibility = Visibility.Visible; }
                if (document.Flags.ContentIsMoved) { textBoxContentMoved.Visibility = Visibility.Visible; }
            }

            grdDocumentErrorList.ItemsSource = null;
            grdDocumentErrorList.ItemsSource = document.ErrorMessages;

            textBoxSender.Text = document.PostalSender;
            textBoxAdresse.Text = document.PostalAddress;

            if (getAddressAdjustmentFromDocument)
            {
                //Bestimmen,welches Layout aktuell ausgewählt sein sollte
                addressAdjustment.applyOnSelect = false;
                string adjustmentToBeSelected;
                if (document.OptimizeAddressPossible() && document.Flags.AddressOptimizationActive && !string.IsNullOrWhiteSpace(document.Flags.AddressOptimizationSelected))
                {
                    adjustmentToBeSelected = document.Flags.AddressOptimizationSelected;
                }
                else
                {
                    adjustmentToBeSelected = "Adresskorrektur inaktiv";
                }

                // Assigning a SelectedItem equal to the current one raises no selection change, so
                // in that case the settings UI is refreshed directly instead.
                if (adjustmentToBeSelected == addressAdjustmentSelected)
                {
                    AddressAdjustmentUiRefreshSettings(document, false);
                }
                else
                {
                    comboBoxListSettingsAddressAdjustment.SelectedItem = adjustmentToBeSelected;
                }

                // applyOnSelect is off only while the combo is synced to the document, and is
                // switched back on here.
                addressAdjustment.applyOnSelect = true;
            }

            sep.DrawRectangle(currentDocument, currentAttachment, addressAdjustmentConfigurationActive);

            EnableDisableSendButtons(null);
            SetExtraMessage();
        }

        /// <summary>
        /// The viewer is closed first, so a null document or one without Final content leaves it
        /// empty. The colour flag sets grayscale or full rendering on both viewers. A load that
        /// throws is swallowed, leaving the viewer closed.
        /// </summary>
        private void DocumentShow(Document document)
        {
            pdfViewerDocument.CloseDocument();
            if (document == null) { return; }
            if (document.GetPdfContent(Document.ContentLevel.Final) == null) { return; }

            if (document.Letter.Colored)
            {
                pdfViewerDocument.RenderFlags = RenderFlags.None;
                pdfViewerAttachment.RenderFlags = RenderFlags.None;
            }
            else
            {
                pdfViewerDocument.RenderFlags = RenderFlags.FPDF_GRAYSCALE;
                pdfViewerAttachment.RenderFlags = RenderFlags.FPDF_GRAYSCALE;
            }

            try
            {
                pdfViewerDocument.LoadDocument(document.GetPdfContent(Document.ContentLevel.Final), null);
            }
            catch { }
        }

        /// <summary>
        /// A null document only cleans the UI and keeps currentDocument. Selecting the current
        /// document again does nothing. Otherwise the previous document loses its adjustment areas
        /// and is reprocessed if flagged, before the switch.
        /// </summary>
        private void DocumentSelect(Document document)
        {
            if (document == null)
            {
                DocumentUiClean();
                return;
            }
            if (document == currentDocument) { return; }

            addressAdjustmentConfigurationActive = false;

            //Das letzte Dokument bereinigen und ggf. neu berechnen:

            if (currentDocument != null)
            {
                RemoveAdjustmentAreasFromDocument(currentDocument);

                if (currentDocument.Flags.RequiresProcessing)
                {
                    DocumentProcess(currentDocument);
                }
            }

            // Must be set before DocumentUiRefresh below, which returns early for any document
            // other than currentDocument.
            currentDocument = document;
            addressAdjustmentHelper.SetCurrentDocument(document);

            // Rectangle drawing is suppressed during the switch and the previous setting is
            // restored afterwards. The final DocumentUiRefresh then draws once.
            bool savSkipDrawRectangle = sep.SkipDrawRectangle;
            sep.SkipDrawRectangle = true;

            DocumentShow(document);

            if (!dontChangeTab)
            {
                tabViewers.SelectedItem = tabItemDocument;
            }

            Attachment attachment = null;
            // Keeps the attachment with the same PdfId as the current one when the new document
            // has it, otherwise takes the first. A document without attachments gets null.
            if (currentAttachment != null)
            {
                attachment = document.Attachments.Where(a => a.PdfId == currentAttachment.PdfId).FirstOrDefault();
                if (attachment == null)
                {
                    attachment = document.Attachments.FirstOrDefault();
                }
            }
            else
            {
                attachment = document.Attachments.FirstOrDefault();
            }

            buttonAttachmentAdd.IsEnabled = true;

            grdPdfsAndDocuments.DataContext = document;

            grdDocumentErrorList.ItemsSource = null;
            grdDocumentErrorList.ItemsSource = document.ErrorMessages;

            grdAttachmentList.ItemsSource = null;
            grdAttachmentList.ItemsSource = document.Attachments;

            // dontChangeTab is held true only around this SelectedItem assignment; the tab switch
            // earlier in this method also honours that flag.
            dontChangeTab = true;
            grdAttachmentList.SelectedItem = attachment;
            dontChangeTab = false;

            // Pushes the separator area's position and size, together with the viewer's current
            // page index, into the separator rectangle for the new document.
            sep.setRecXLeftTop(_separatorAreaContext.LeftPosition, currentDocument);
            sep.setRecYLeftTop(_separatorAreaContext.TopPosition, currentDocument);
            sep.setRecXRightBottom(_separatorAreaContext.Width, currentDocument);
            sep.setRecYRightBottom(_separatorAreaContext.Height, currentDocument);
            sep.setRecPageNum(pdfViewerDocument.CurrentIndex);

            sep.SkipDrawRectangle = savSkipDrawRectangle;

            DocumentUiRefresh(document, true);
        }

        private void DocumentClearView()
        {
            pdfViewerDocument.CloseDocument();
            DocumentUiClean();
        }

        /// <summary>
        /// Reads the current Bzl choice from the UI first. Documents whose CountryIso2 is exactly
        /// "DE" get currentBzlDe, and all others, including an empty country, get currentBzlXq.
        /// Each one is optionally revalidated.
        /// </summary>
        private void DocumentsUpdateBzl(bool validate = false)
        {
            GetCurrentBzlFromUi();
            foreach (var document in documents)
            {
                if (document.CountryIso2 == "DE")
                {
                    document.SetBzl(currentBzlDe, true);
                }
                else
                {
                    document.SetBzl(currentBzlXq, true);
                }
                if (validate) { document.ValidatePdf(false); }
            }
        }

        /// <summary>
        /// Only the current document receives the Pza setup; with none selected this does nothing.
        /// </summary>
        private void DocumentUpdatePza()
        {
            if (currentDocument == null) { return; }
            currentDocument.SetPza(currentPzaSetup, GetCurrentPzaFromUi());
        }

        /// <summary>
        /// Every document that has any attachments runs removal by this PdfId, clears its predicted
        /// prices and revalidates, whether or not it held the attachment. Afterwards every PDF with
        /// that id is unloaded and removed from pdfFiles.
        /// </summary>
        private void AttachmentRemove(Attachment attachment)
        {
            if (attachment == null) { return; }
            foreach (var document in documents)
            {
                if (document.Attachments.Count > 0)
                {
                    document.RemoveAttachment(attachment.PdfId);
                    document.ClearDocumentPredictedPrices();
                    document.ValidatePdf(false);
                }
            }
            foreach (var foundPdf in pdfFiles.Where(p => p.Id == attachment.PdfId))
            {
                foundPdf.Unload();
            }
            pdfFiles.RemoveAll(p => p.Id == attachment.PdfId);
            AutoSizeAttachmentList();
        }
    }
}
