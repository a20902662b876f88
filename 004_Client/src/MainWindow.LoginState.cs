/*
 * Switches the main window between its logged-in and logged-out states and keeps the send controls
 * in line with the selected output channel and document. CoreServiceLoggedIn loads the tax factor,
 * branding, setups and feature flags, then runs SetUi and reprocesses every PDF and document
 * against the new environment. CoreServiceLoggedOut clears those fields and reprocesses the
 * documents with empty defaults. Both share fields such as currentOutputInfo, coreSystemInfo and
 * the feature flags with OutputChecks and EnableDisableSendButtons, which read them to enable or
 * disable the send buttons. SaveUserSettings packs the local application settings into name/value
 * pairs and uploads them through openApiService.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using Client.Businesslogic;
using Client.Entities;
using ClientOpenApi;
using LorbeVelSharedLib;

namespace Client
{

    public partial class MainWindow
    {

        #region User Methods

        /// <summary>
        /// Builds one name/value list from Properties.Settings.Default and uploads it
        /// synchronously. The first group is sent on every call; the second group is added only
        /// while settingsChanged is set. Values are sent as strings, so booleans arrive as "True"
        /// or "False" and numbers in their ToString form. It returns early when no user info is
        /// loaded.
        /// </summary>
        private void SaveUserSettings()
        {
            // Nur wenn der User bereits eingeloggt war.
            if (currentUserInfo == null) return;

            // Letzte Farb- und Duplexsettings speichern, falls gewünscht.
            if (Properties.Settings.Default.ColorDuplexLastValues)
            {
                // The color and duplex values given in Arguments are copied into the local
                // settings and saved on disk before the list is built, so the Client.Output
                // entries below already hold them.
                Properties.Settings.Default.Color = Arguments.Color;
                Properties.Settings.Default.Duplex = Arguments.Duplex;
                Properties.Settings.Default.Save();
            }

            // Settingsliste zusammenbauen.
            // Die Settings werden auf dem Server gespeichert und müssen zu diesem Zweck als Liste zurückgegeben werden.
            var settingList = new List<UserSetting>();
            settingList.Add(new UserSetting { Name = "Client.Output.LastValues", Value = Properties.Settings.Default.ColorDuplexLastValues.ToString() });
            settingList.Add(new UserSetting { Name = "Client.Output.Duplex", Value = Properties.Settings.Default.Duplex.ToString() });
            settingList.Add(new UserSetting { Name = "Client.Output.Colored", Value = Properties.Settings.Default.Color.ToString() });

            settingList.Add(new UserSetting { Name = "Client.Overlay.Active", Value = Properties.Settings.Default.OverlayActive.ToString() });
            settingList.Add(new UserSetting { Name = "Client.Overlay.Selected", Value = Properties.Settings.Default.OverlaySelected });
            settingList.Add(new UserSetting { Name = "Client.Overlay.Modus", Value = Properties.Settings.Default.OverlayModus });

            settingList.Add(new UserSetting { Name = "Client.MoveContent.Active", Value = Properties.Settings.Default.MoveContentActive.ToString() });
            settingList.Add(new UserSetting { Name = "Client.MoveContent.HOffset", Value = Properties.Settings.Default.MoveContentHOffset.ToString() });
            settingList.Add(new UserSetting { Name = "Client.MoveContent.VOffset", Value = Properties.Settings.Default.MoveContentVOffset.ToString() });
            settingList.Add(new UserSetting { Name = "Client.MoveContent.Modus", Value = Properties.Settings.Default.MoveContentModus });

            // Runs before any Collapse entry below is read.
            GetUiCollapseStatus();
            settingList.Add(new UserSetting { Name = "Client.Collapse.OutputOptions", Value = Properties.Settings.Default.CollapseOutputOptions.ToString() });
            settingList.Add(new UserSetting { Name = "Client.Collapse.Bzl", Value = Properties.Settings.Default.CollapseBzl.ToString() });
            settingList.Add(new UserSetting { Name = "Client.Collapse.Pza", Value = Properties.Settings.Default.CollapsePza.ToString() });
            settingList.Add(new UserSetting { Name = "Client.Collapse.PdfSeparator", Value = Properties.Settings.Default.CollapsePdfSeparator.ToString() });
            settingList.Add(new UserSetting { Name = "Client.Collapse.DocumentList", Value = Properties.Settings.Default.CollapseDocumentList.ToString() });
            settingList.Add(new UserSetting { Name = "Client.Collapse.AttachmentList", Value = Properties.Settings.Default.CollapseAttachmentList.ToString() });
            settingList.Add(new UserSetting { Name = "Client.Collapse.MoveContent", Value = Properties.Settings.Default.CollapseMoveContent.ToString() });
            settingList.Add(new UserSetting { Name = "Client.Collapse.Overlay", Value = Properties.Settings.Default.CollapseOverlay.ToString() });
            settingList.Add(new UserSetting { Name = "Client.Collapse.AddressAdjustment", Value = Properties.Settings.Default.CollapseAddressAdjustment.ToString() });

            settingList.Add(new UserSetting { Name = "Client.AddressAdjustment.Favorite", Value = Properties.Settings.Default.AddressAdjustmentFavoriteSetting.ToString() });

            settingList.Add(new UserSetting { Name = "Client.Collapse.Address", Value = Properties.Settings.Default.CollapseAddress.ToString() });

            settingList.Add(new UserSetting { Name = "Client.Pza.LastSender", Value = Properties.Settings.Default.PzaLastSender });

            // Nur Werte speichern, die im UI geändert werden können.
            if (settingsChanged)
            {
                // This group is sent only while settingsChanged is true. When the flag is false,
                // the server keeps its stored values for these names.
                settingList.Add(new UserSetting { Name = "Client.Price.Optimize", Value = Properties.Settings.Default.OptimizePrice.ToString() });
                settingList.Add(new UserSetting { Name = "Client.Price.ShowGross", Value = Properties.Settings.Default.PriceShowGross.ToString() });

                settingList.Add(new UserSetting { Name = "Client.Report.Sent", Value = Properties.Settings.Default.VersandStatus });

                settingList.Add(new UserSetting { Name = "Client.Documents.SaveSent", Value = Properties.Settings.Default.SaveSentDocuments.ToString() });
                settingList.Add(new UserSetting { Name = "Client.Documents.SaveSent.Path", Value = Properties.Settings.Default.SaveSentDocumentsPath });
                settingList.Add(new UserSetting { Name = "Client.Documents.SaveFailed", Value = Properties.Settings.Default.SaveFailedDocuments.ToString() });
                settingList.Add(new UserSetting { Name = "Client.Documents.SaveFailed.Path", Value = Properties.Settings.Default.SaveFailedDocumentsPath });

                settingList.Add(new UserSetting { Name = "Client.Pdf.PageRotateRight", Value = Properties.Settings.Default.PdfPagesRotateRight.ToString() });
                settingList.Add(new UserSetting { Name = "Client.Pdf.OptimizeAttachments", Value = Properties.Settings.Default.OptimizeAttachments.ToString() });

                settingList.Add(new UserSetting { Name = "Client.CoreSystemMessages.ShowError", Value = Properties.Settings.Default.CoreSystemMessageShowErrors.ToString() });
                settingList.Add(new UserSetting { Name = "Client.CoreSystemMessages.ShowWarnings", Value = Properties.Settings.Default.CoreSystemMessageShowWarnings.ToString() });
                settingList.Add(new UserSetting { Name = "Client.CoreSystemMessages.ShowInfos", Value = Properties.Settings.Default.CoreSystemMessageShowInfos.ToString() });

                settingList.Add(new UserSetting { Name = "Client.TestMode.Active", Value = Properties.Settings.Default.TestModeActive.ToString() });

                settingList.Add(new UserSetting { Name = "Client.NoAlertOnClose", Value = Properties.Settings.Default.NoAlertOnClose.ToString() });
                settingList.Add(new UserSetting { Name = "Client.NoAlertPdfaAttachment", Value = Properties.Settings.Default.NoAlertPdfaAttachment.ToString() });
                settingList.Add(new UserSetting { Name = "Client.NoAlertPdfaOverlay", Value = Properties.Settings.Default.NoAlertPdfaOverlay.ToString() });

                settingList.Add(new UserSetting { Name = "Client.Separator.Settings", Value = Properties.Settings.Default.SeparatorSettings });

                settingList.Add(new UserSetting { Name = "Client.AddressAdjustment.Settings", Value = Properties.Settings.Default.AddressAdjustmentSettings });
                settingList.Add(new UserSetting { Name = "Client.AddressAdjustment.MaskRestrictedArea", Value = Properties.Settings.Default.MaskRestrictedArea.ToString() });
                settingList.Add(new UserSetting { Name = "Client.AddressAdjustment.SenderPostalAddress", Value = Properties.Settings.Default.DefaultSenderAddress });

                settingList.Add(new UserSetting { Name = "Client.OCR.Modus", Value = Properties.Settings.Default.OcrModus });
                settingList.Add(new UserSetting { Name = "Client.OCR.DPI", Value = Properties.Settings.Default.OcrDpi });
            }

            // und absenden.
            try
            {
                // Wait blocks the calling thread until the upload ends. settingsChanged is cleared
                // only after a successful call, so after a failure the next call sends the second
                // group again.
                openApiService.UpdateUserSettingsAsync(settingList).Wait();
                settingsChanged = false;
            }
            catch (Exception e)
            {
                // A failed upload is only logged and not rethrown, so callers carry on as if it
                // had been saved.
                log.Error("Fehler beim Speichern der Benutzereinstellungen: " + e.Message);
            }
        }

        #endregion

        #region lorbeVel methods

        #region Core Service and Helper methods

        /// <summary>
        /// Derives currentBzlDe and currentBzlXq from the UI. Each one takes the combo box's
        /// selected value and is set to null when its checkbox is unchecked or its setup flag is
        /// off. Because IsChecked is a nullable bool, only an explicit false clears the value; an
        /// indeterminate (null) checkbox keeps the selection. For example, DeActive false with
        /// checkbox checked and "A" selected gives a null currentBzlDe.
        /// </summary>
        private void GetCurrentBzlFromUi()
        {
            currentBzlDe = (string)comboBoxEinschreibenDe.SelectedValue;
            if (checkBoxEinschreibenDe.IsChecked == false) currentBzlDe = null;
            if (currentEinschreibenSetup.DeActive == false) currentBzlDe = null;

            currentBzlXq = (string)comboBoxEinschreibenXq.SelectedValue;
            if (checkBoxEinschreibenXq.IsChecked == false) currentBzlXq = null;
            if (currentEinschreibenSetup.XqActive == false) currentBzlXq = null;
        }

        // Prüft für die UI was im Service eingestellt wurde und speichert dies ggf. um
        private bool GetCurrentPzaFromUi()
        {
            // The result reports only whether the PZA checkbox changed. All the other fields are
            // copied without affecting it.
            var settingChanged = false;

            // The comparison runs before the assignment below, because afterwards both sides would
            // always be equal.
            if (currentPzaSetup.IsChecked != checkBoxPza.IsChecked) settingChanged = true;

            // These casts need every checkbox to hold true or false; a null IsChecked would throw
            // here.
            currentPzaSetup.IsChecked = (bool)checkBoxPza.IsChecked;
            currentPzaSetup.Aktenzeichen = textBoxPzaAktenzeichen.Text;
            currentPzaSetup.SenderSelected = (string)comboBoxPzaSenderAddress.SelectedItem;
            currentPzaSetup.ForwardAmtsgericht = (bool)checkBoxPzaWeitersendenAg.IsChecked;
            currentPzaSetup.ForwardLandgericht = (bool)checkBoxPzaPzaWeitersendenLg.IsChecked;
            currentPzaSetup.ForwardInland = (bool)checkBoxPzaPzaWeitersendenInland.IsChecked;
            currentPzaSetup.NotesEzAsuschluss = (bool)checkBoxPzaVermerkeErsatzzustellungNo.IsChecked;
            currentPzaSetup.NotesEzNichtAn = (bool)checkBoxPzaVermerkeErsatzzustellungNichtAn.IsChecked;
            currentPzaSetup.NotesEzNichtAnValue = textBoxPzaVermerkeErsatzzustellungNichtAn.Text;
            currentPzaSetup.NotesNdniederlegung = (bool)checkBoxPzaVermerkeNiederlegungNo.IsChecked;
            currentPzaSetup.NotesUhrzeit = (bool)checkBoxPzaVermerkeTimestamp.IsChecked;

            return settingChanged;
        }

        /// <summary>
        /// Sets WebRequest.DefaultWebProxy, which applies to requests created after this call, from
        /// the UseProxy, ProxyAddress and UseProxyAuth settings.
        /// </summary>
        private void SetWebProxy()
        {
            // Einstellungen aus den Settings lesen
            // Den Proxy für alle anstehenden Web Requests enstsprechend der Settings einstellen

            // Default Proxy löschen
            if (!Properties.Settings.Default.UseProxy)
            {
                // With the proxy off, the default is replaced by a WebProxy with no address, and
                // the method returns before ProxyAddress is parsed.
                IWebProxy proxyWidthoutUri = new WebProxy();
                System.Net.WebRequest.DefaultWebProxy = proxyWidthoutUri;
                return;
            }

            // Sonst versuchen Proxy zu aktivieren

            try
            {
                // An empty or malformed ProxyAddress throws here and ends up in the catch below,
                // leaving the previous default proxy in place.
                var proxyUri = new Uri(Properties.Settings.Default.ProxyAddress);

                // Default Proxy mit Authentifizierung schaffen
                if (Properties.Settings.Default.UseProxyAuth)
                {
                    CredentialManagement.Credential proxyCredentials = new CredentialManagement.Credential();
                    proxyCredentials.Target = "lorbeVel.Proxy";
                    // The user name and password come from the stored credential with this target.
                    // If it does not exist or cannot be loaded, no proxy is set, the previous
                    // default stays and nothing is logged.
                    if (proxyCredentials.Exists() && proxyCredentials.Load())
                    {
                        IWebProxy proxy = new WebProxy(proxyUri);
                        proxy.Credentials = new System.Net.NetworkCredential(proxyCredentials.Username, proxyCredentials.Password);
                        System.Net.WebRequest.DefaultWebProxy = proxy;

                        log.Info("DefaultWebProxy " + Properties.Settings.Default.ProxyAddress + " mit Auth aktiviert.");
                    }
                }
                // Default Proxy ohne Authentifizierung schaffen
                else
                {
                    IWebProxy proxy = new WebProxy(proxyUri);
                    System.Net.WebRequest.DefaultWebProxy = proxy;

                    log.Info("DefaultWebProxy " + Properties.Settings.Default.ProxyAddress + " ohne Auth aktiviert.");
                }
            }
            catch
            {
                // Any failure while building the proxy is only logged, so startup continues
                // without it.
                log.Error("Fehler beim Setzen des Proxys " + Properties.Settings.Default.ProxyAddress + ".");
            }
        }

        #endregion

        #region Core Service Login and UI

        /// <summary>
        /// Applies a successful login. Order matters: the tax factor, branding, setups and feature
        /// flags are loaded first, because SetUi and the document reprocessing that follow read
        /// them. SetUiApplyBasics, for example, reads featureFaxEnabled. Every PDF and document is
        /// then processed again with the new user, output and country data, and the document list,
        /// Bzl, prices and views are refreshed before the password-expiry check.
        /// </summary>
        private void CoreServiceLoggedIn()
        {
            coreServiceLoggedIn = true;
            buttonlorbeVelLogin.Content = "Benutzer wechseln";
            textBoxlorbeVelCredentials.Text = "Angemeldet als Nutzer: " + currentlorbeVelUser;

            // Steuerfaktor mit Vorgabe, sofern das System keinen gültigen Wert liefert.
            billingTaxFactor = 1.19;
            // The 1.19 default is kept unless the server returns a value of at least 1. For
            // example, 1.07 replaces it, while 0 or 0.19 leave 1.19 in place.
            if (coreSystemInfo != null)
            {
                var taxFactor = GetCoreSystemPropertyDouble(coreSystemInfo, "Billing.TaxFactor");
                if (taxFactor >= 1d) billingTaxFactor = taxFactor;
            }

            // Einstellungen und Features des Benutzers laden.
            currentBranding = GetBranding();
            currentEinschreibenSetup = GetEinschreiben();
            currentPzaSetup = GetPza();
            postalOutBoxMaxDays = GetPostalOutBoxDays();
            featureFaxEnabled = GetFaxAvailable();
            featureDocumentCacheGetContentAllowed = GetDocumentCacheGetContentAllowed();
            featureDocumentCacheSaveAllAllowed = GetDocumentCacheSaveAllAllowed();
            featureMoveContentEnabled = GetMoveContentEnabled();
            featurePremiumAdressEnabled = GetPremiumAdressEnabled();
            ocrHelper = GetOcr();

            // These two flags are only ever set to true here; CoreServiceLoggedOut clears them.
            if (enabledFeatures.Where(f => f.Name == "Client EpostCleanUp").FirstOrDefault() != null) featureEpostCleanUpEnabled = true;
            if (enabledFeatures.Where(f => f.Name == "Client Allow nonPDFA").FirstOrDefault() != null) featureAllowNonPdfa = true;

            SetUi();

            // In Validate mode the postal outbox button is not enabled here.
            if (Arguments.Modus != Argument.Workflow.Validate)
            {
                buttonPostalOutBox.IsEnabled = true;
            }

            // Overlay and move-content state is restored only in Manual mode. An active overlay
            // with no selected name is cleared instead of loaded.
            if (Arguments.Modus == Argument.Workflow.Manual)
            {
                if (Properties.Settings.Default.OverlayActive)
                {
                    if (string.IsNullOrWhiteSpace(Properties.Settings.Default.OverlaySelected))
                    {
                        OverlayClear();
                    }
                    else
                    {
                        LoadAndCheckOverlay(Properties.Settings.Default.OverlaySelected);
                    }
                }
                MoveContentUpdateUi();
                OverlayUpdateUi();
            }

            if (sep != null)
            {
                sep.SetOutputAreas(outputAreas);
            }

            // Eine bestehende Separierung zurücksetzen.
            if (Separiert)
            {
                SeparationReset();
                grdDocumentList.Items.Refresh();
                grdDocumentList.SelectedItem = documents.FirstOrDefault();
                ButtonSeparieren.Content = "PDF separieren";
                Separiert = false;
                ButtonSeparieren.IsEnabled = true;
                buttonDocumentAdd.IsEnabled = true;
                AllowDrop = true;
            }

            foreach (var pdf in pdfFiles)
            {
                PdfProcess(pdf);
            }

            // The indexer needs outputAreas to contain the "Default.Document" key.
            addressAdjustment.setDefaultAreas(outputAreas["Default.Document"]);
            addressAdjustment.updateSettings(null);
            AddressAdjustmentCollapseSettings();

            // Alle Dokumente mit der neuen Umgebung neu verarbeiten.
            foreach (var document in documents)
            {
                document.Reset();
                document.SetLorbeVelEnvironment(currentUserInfo, currentOutputInfo, outputAreas, coreSystemInfo.Countries.ToList(), ocrHelper);
                MoveContentUpdateProcessing(document);
                OverlayUpdateProcessing(document);
                addressAdjustment.setGlobalAreas(document, "Adresskorrektur inaktiv");
                document.ExtractAddress();
                document.ValidatePdf(false);
                AddressAdjustmentCheckProcessing(document);
                DocumentProcess(document);
            }

            grdDocumentList.Items.Refresh();
            // Prices are updated after the Bzl update, and both run after every document has been
            // reprocessed.
            DocumentsUpdateBzl(false);
            DocumentsUpdatePrices();
            AttachmentShow(currentAttachment);
            DocumentShow(currentDocument);
            DocumentUiRefresh(currentDocument, true);
            CheckPasswordExpired();

            log.Info("Aktueller Loginzustand: eingeloggt");
        }

        /// <summary>
        /// Undoes a login: it clears credentials, user and billing info, feature flags and setups,
        /// closes the postal outbox window and reprocesses all documents with empty defaults.
        /// Unlike the login path, the document loop skips the move content, overlay and address
        /// adjustment steps. DocumentUiRefresh gets false where the login path passes true.
        /// </summary>
        private void CoreServiceLoggedOut()
        {
            coreServiceLoggedIn = false;
            buttonlorbeVelLogin.Content = "Anmelden";
            textBoxlorbeVelCredentials.Text = "Nicht angemeldet.";
            currentlorbeVelUser = "";
            currentlorbeVelPassword = "";
            currentUserInfo = null;
            currentCompanyBillingInfo = null;

            // Features zurücksetzen.
            enabledFeatures = new List<FeatureInfo>();
            featureEpostCleanUpEnabled = false;
            featureFaxEnabled = false;
            featureFaxXqEnabled = false;
            featureAllowNonPdfa = false;
            featureDocumentCacheGetContentAllowed = false;
            featureDocumentCacheSaveAllAllowed = false;
            featureMoveContentEnabled = false;
            featurePremiumAdressEnabled = false;
            ocrHelper = null;

            currentEinschreibenSetup = new EinschreibenSetup();
            currentPzaSetup = new PzaSetup();

            // The flag is raised around the two checkbox resets and lowered right after, so code
            // that reads it can tell these programmatic changes from user clicks.
            einschreibenIgnoreCheckBoxChange = true;
            checkBoxEinschreibenDe.IsChecked = false;
            checkBoxEinschreibenXq.IsChecked = false;
            einschreibenIgnoreCheckBoxChange = false;

            // Placeholders replace the server data instead of null. They give OutputChecks an
            // unknown channel name, and give the document loop an empty Countries list, since
            // ToList on a null collection would throw.
            currentOutputInfo = new OutputInfo { Name = "kein Ausgabekanal", Settings = new List<OutputSetting>() };
            coreSystemInfo = new CoreSystemInfo { Messages = null, Settings = null, Countries = new List<CountryInfo>() };
            coreSystemPublicKey = null;

            // The window is closed and the reference dropped, so after a later login it is created
            // again rather than reused.
            if (postalOutBoxWindow != null)
            {
                postalOutBoxWindow.SetClosingBehaviorHide(false);
                postalOutBoxWindow.Close();
                postalOutBoxWindow = null;
            }
            buttonPostalOutBox.IsEnabled = false;
            buttonUpdate.Visibility = Visibility.Collapsed;

            OverlayClear();

            // Eine bestehende Separierung zurücksetzen.
            if (Separiert)
            {
                SeparationReset();
                grdDocumentList.Items.Refresh();
                grdDocumentList.SelectedItem = documents.FirstOrDefault();
                ButtonSeparieren.Content = "PDF separieren";
                Separiert = false;
                ButtonSeparieren.IsEnabled = true;
                buttonDocumentAdd.IsEnabled = true;
                AllowDrop = true;
            }

            // Address adjustment is reset and the combo box is set back to the inactive entry,
            // which is the same text the login path passes to setGlobalAreas.
            addressAdjustment.Reset();
            comboBoxListSettingsAddressAdjustment.SelectedItem = "Adresskorrektur inaktiv";

            foreach (var pdf in pdfFiles)
            {
                pdf.Reset();
            }

            foreach (var document in documents)
            {
                document.Reset();
                document.SetLorbeVelEnvironment(currentUserInfo, currentOutputInfo, outputAreas, coreSystemInfo.Countries.ToList(), ocrHelper);
                document.ExtractAddress();
                document.ValidatePdf(false);
            }

            grdDocumentList.Items.Refresh();
            AttachmentShow(currentAttachment);
            DocumentShow(currentDocument);
            DocumentUiRefresh(currentDocument, false);

            log.Info("Aktueller Loginzustand: Nicht eingeloggt");
        }

        #endregion

        #region Core Service Messages

        /// <summary>
        /// Shows server messages in separate message boxes, one per message, in the order errors,
        /// warnings, then information. Each level has its own settings switch. Nothing is shown
        /// while logged out, which also keeps the loop away from the null Messages set by
        /// CoreServiceLoggedOut. Level matching is exact text comparison, so a message with any
        /// other level is never shown.
        /// </summary>
        private void CoreServiceShowMessages()
        {
            if (coreServiceLoggedIn)
            {
                // Coreservice Messages "Fehler".
                if (Properties.Settings.Default.CoreSystemMessageShowErrors)
                {
                    foreach (var message in coreSystemInfo.Messages.Where(m => m.Level == "Fehler"))
                    {
                        MessageBox.Show(message.Headline + Environment.NewLine + Environment.NewLine + message.Message, "lorbeVel Systemachricht: " + message.Level);
                    }
                }

                // Coreservice Messages "Warnung".
                if (Properties.Settings.Default.CoreSystemMessageShowWarnings)
                {
                    foreach (var message in coreSystemInfo.Messages.Where(m => m.Level == "Warnung"))
                    {
                        MessageBox.Show(message.Headline + Environment.NewLine + Environment.NewLine + message.Message, "lorbeVel Systemachricht: " + message.Level);
                    }
                }

                // Coreservice Messages "Information".
                if (Properties.Settings.Default.CoreSystemMessageShowInfos)
                {
                    foreach (var message in coreSystemInfo.Messages.Where(m => m.Level == "Information"))
                    {
                        MessageBox.Show(message.Headline + Environment.NewLine + Environment.NewLine + message.Message, "lorbeVel Systemachricht: " + message.Level);
                    }
                }
            }
        }

        #endregion

        #endregion lorbeVel methods

        #region SaveButton related stuff

        /// <summary>
        /// Chooses the check for the current output channel. The listed channel names need a
        /// Kundennummer setting; any other name, including the logged-out placeholder, passes
        /// unchecked. A null channel returns without touching the buttons or currentOutputIsValid.
        /// </summary>
        private void OutputChecks()
        {
            if (currentOutputInfo == null)
            {
                return;
            }
            switch (currentOutputInfo.Name)
            {
                case "CBS":
                case "LVZ":
                case "MZZ":
                case "PoMo Canon":
                case "Turbo Post":
                case "TPH":
                case "Lettershop CP PostModern":
                    OutputKundennummerCheck();
                    break;
                default:
                    OutputNoCheck();
                    break;
            }
        }

        /// <summary>
        /// Marks the channel as valid and enables both send buttons and duplex. The feature text is
        /// emptied.
        /// </summary>
        private void OutputNoCheck()
        {
            currentOutputIsValid = true;
            buttonSendDocumentsAll.IsEnabled = true;
            buttonSendDocumentAsFax.IsEnabled = true;
            rBduplex.IsEnabled = true;
            textBoxFeatureText.Text = "";
        }

        /// <summary>
        /// Find returns null when no setting is named exactly "Kundennummer". An existing setting
        /// with an empty value still passes, showing "Kundennummer: " with nothing after it.
        /// </summary>
        private void OutputKundennummerCheck()
        {
            var kundenNummerSetting = currentOutputInfo.Settings.ToList().Find(s => s.Name == "Kundennummer");
            if (kundenNummerSetting == null)
            {
                OutputKundennummerCheckFailed("Kundennummer nicht hinterlegt.");
                return;
            }
            OutputKundennummerCheckOK("Kundennummer: " + kundenNummerSetting.Value);
        }

        /// <summary>
        /// Same button state as OutputNoCheck, but it also shows the given message, for example
        /// "Kundennummer: 12345".
        /// </summary>
        private void OutputKundennummerCheckOK(string message)
        {
            currentOutputIsValid = true;
            buttonSendDocumentsAll.IsEnabled = true;
            buttonSendDocumentAsFax.IsEnabled = true;
            rBduplex.IsEnabled = true;
            textBoxFeatureText.Text = message ?? "";
        }

        /// <summary>
        /// Disables both send buttons and marks the channel invalid, but keeps duplex enabled and
        /// makes the feature text visible so the reason shows.
        /// </summary>
        private void OutputKundennummerCheckFailed(string message = null)
        {
            currentOutputIsValid = false;
            buttonSendDocumentsAll.IsEnabled = false;
            buttonSendDocumentAsFax.IsEnabled = false;
            rBduplex.IsEnabled = true;
            textBoxFeatureText.Visibility = Visibility.Visible;
            textBoxFeatureText.Text = message ?? "";
        }

        /// <summary>
        /// Recomputes the send, fax and PZA controls for one document. The passed document is
        /// revalidated first unless its target area is masked. When no document is passed,
        /// currentDocument is used without revalidation. With no document at all, every send
        /// control is disabled and the PZA input is cleared.
        /// </summary>
        public void EnableDisableSendButtons(Document document = null)
        {
            if (document != null && !document.Flags.TargetAreaIsMasked)
            {
                document.ValidatePdf(false);
            }

            if (document == null) document = currentDocument;

            if (document != null)
            {
                //============ Senden an Briefdienstleister START ============
                // Wichtig! Reihenfolge einhalten. Zuerst document.Flags.IstValid prüfen, weil nur der Client  document.Flags.IsValid jedesmal prüft!
                if (document.Flags.IsValid && currentOutputIsValid && PaymentIsValid())
                {
                    buttonSendDocumentsAll.IsEnabled = true;
                }
                else
                {
                    buttonSendDocumentsAll.IsEnabled = false;
                }

                //============ Senden an Briefdienstleister ENDE ============

                // ============ Senden an Premiumfaxdienstleister START ============
                if (document.Flags.FaxIsValid && currentOutputIsValid && PaymentIsValid() && documents.Count() == 1 && !Properties.Settings.Default.TestModeActive)
                {
                    buttonSendDocumentAsFax.IsEnabled = true;
                }
                else
                {
                    buttonSendDocumentAsFax.IsEnabled = false;
                }
                // ============ Senden an Premiumfaxdienstleister ENDE ============

                // ============ Senden an das PZA START ============
                if (CheckPzaAvailaible(document))
                {
                    grdOptionPza.IsEnabled = true;
                }
                else
                {
                    // When PZA is not available, the checkbox and Aktenzeichen are also cleared,
                    // so a previous PZA choice does not carry over to this document.
                    grdOptionPza.IsEnabled = false;
                    checkBoxPza.IsChecked = false;
                    textBoxPzaAktenzeichen.Text = "";
                }
                // ============ Senden an das PZA ENDE ============
            }
            else
            {
                // Buttons "Senden" deaktivieren
                buttonSendDocumentsAll.IsEnabled = false;
                buttonSendDocumentAsFax.IsEnabled = false;
                grdOptionPza.IsEnabled = false;
                checkBoxPza.IsChecked = false;
                textBoxPzaAktenzeichen.Text = "";
            }
        }

        /// <summary>
        /// Checks the conditions in order and returns false at the first one that fails. For
        /// example, with SheetLimit 5, a single German document with 6 sheets returns false, and
        /// one with 5 sheets returns true. The limit is inclusive, and a document with 0 sheets is
        /// always rejected.
        /// </summary>
        private bool CheckPzaAvailaible(Document document)
        {
            if (currentPzaSetup.Active == false) return false;           // Zentrales PZA deaktiviert.
            if (currentPzaSetup.IsValid == false) return false;          // Zentrales PZA hat ungültige Einstellungen.
            if (document == null) return false;                          // Null-Übergabe des aktuellen Documents vermeiden.
            if (documents.Count != 1) return false;                      // Nur für einfach Sendungen möglich.
            if (document.CountryIso2 != "DE") return false;              // Nur für Sendungen in Deutschland.
            if (document.SheetCountAll < 1) return false;                // Keine leeren Sendungen zustellen.
            if (document.SheetCountAll > currentPzaSetup.SheetLimit) return false; // Es sind maximal so viele Seiten wie beim Versender hinterlegt.
            return true;
        }

        #endregion

        #region Document, Attachment Stuff

        #region DocumentList





        #endregion

        #region AttachmentList stuff

        /// <summary>
        /// More than one document gives the taller list height; zero or one document gives the
        /// short height.
        /// </summary>
        private void AutoSizeDocumentList()
        {
            if (documents.Count() > 1)
            {
                grdDocumentList.Height = 159;
            }
            else
            {
                grdDocumentList.Height = 64;
            }
        }

        /// <summary>
        /// The short height is also used when no document is selected, so a null currentDocument is
        /// not dereferenced.
        /// </summary>
        private void AutoSizeAttachmentList()
        {
            if (currentDocument != null && currentDocument.Attachments.Count() > 1)
            {
                grdAttachmentList.Height = 159;
            }
            else
            {
                grdAttachmentList.Height = 64;
            }
        }

        #endregion

        #endregion

        #region UI Methods

        /// <summary>
        /// Applies branding and module state to the window. When no branding was loaded,
        /// LoadBranding supplies it, so the steps below always get a branding object.
        /// </summary>
        private void SetUi()
        {
            if (currentBranding == null)
            {
                currentBranding = LoadBranding();
            }

            SetUiApplyBasics();
            SetUiApplyButtons();
            SetUiApplyLogo();
            SetUiApplyText();
            SetUiApplyPortal();
            SetUiApplyModus();
            SetUiApplyEinschreiben();
            SetUiApplyPza();
            SetUiApplyMoveContent();
            SetExtraMessage();
            SetUiApplyOutputs();

            // Ausgabekanal nachträglich setzen, falls er benötigt wird (z.B. Kundennummer).
            OutputChecks();
        }

        private void SetUiApplyBasics()
        {
            // When the assembly has no version, the null-conditional leaves the title ending in
            // "Version ".
            Title = currentBranding.Title + " - Version " + Assembly.GetExecutingAssembly().GetName().Version?.ToString();
            grdHeadline.Background = new SolidColorBrush(currentBranding.BackgroundColor);

            // The portal button is hidden only when fax is enabled, the update button is not
            // collapsed and the window is at most 1349 wide. For example, with fax on, the update
            // button visible and a width of 1200, it is collapsed; at 1350 it shows.
            if (!featureFaxEnabled || buttonUpdate.Visibility == Visibility.Collapsed || ActualWidth > 1349)
            {
                buttonPortal.Visibility = Visibility.Visible;
            }
            else
            {
                buttonPortal.Visibility = Visibility.Collapsed;
            }
        }

        #endregion
    }
}
