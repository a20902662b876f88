/*
 * Implements the window's send session setup, document sending, login, logout and user-settings
 * loading. CreateSessionFromFiles copies the given PDFs into a new numbered session folder and
 * writes a parameter file. It then locks the folder and, unless the process is closing, switches
 * to the automatic workflow and starts a one-second timer. SendDocuments walks this.documents,
 * merges attachments into each unsent valid document, encrypts it with the server's public key,
 * sends it through openApiService, and hands every document to SaveDocumentAfterSend.
 * LoginToCoreSystem fills openApiService, coreSystemPublicKey, currentUserInfo and
 * currentOutputInfo, which sending relies on, and then applies the user's server-side settings
 * through LoadUserSettings.
 */
using Client.Businesslogic;
using Client.Entities;
using ClientOpenApi;
using CalbeTor;
using log4net;
using Patagames.Pdf.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace Client
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Builds a send session from a list of PDF paths. A null or empty list only logs an error
        /// and returns before any session exists, so the user sees no message in that case.
        /// </summary>
        private void CreateSessionFromFiles(List<String> filenames)
        {
            if (filenames == null)
            {
                this.log.Error("Die Liste der PDF-Dateien ist NULL. Es erfolgt kein Versand.");
                return;
            }

            if (filenames.Count == 0)
            {
                this.log.Error("Die Liste der PDF-Dateien ist leer. Es erfolgt kein Versand.");
                return;
            }

            // The session is created with the session root, the kind "files" and the current
            // process id; only a session reporting IsValid is used, otherwise the user is told and
            // no file is copied.
            NewSession newSession = new NewSession(this.sessionFolder, "files", this.currentProcessId);
            if (!newSession.IsValid)
            {
                this.log.Error("Session konne nicht erstellt werden.");
                MessageBox.Show("Es trat ein Fehler bei der Hintergrundverarbeitung auf, die Dokumente konnten nicht versendet werden. Bitte wiederholen Sie den Vorgang.", "lorbeVel - Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // fileNumber counts only non-empty names, so skipped entries leave no gap: for
            // ["a.pdf", "", "b.pdf"] the targets are 000001_a.pdf and 000002_b.pdf. isCorrupted
            // collects copy failures so every file is tried before the session is judged.
            int fileNumber = 0;
            bool isCorrupted = false;
            // Jede Datei einzeln in Session-Ordner kopieren:
            foreach (string filename in filenames)
            {
                if (string.IsNullOrEmpty(filename))
                {
                    this.log.Error("Der PDF-Dateiname ist ungültig (leer oder null). 'Datei' wird ignoriert.");
                    continue;
                }

                fileNumber++;
                // The six-digit zero-padded prefix makes name order match list order and keeps two
                // inputs with the same file name from different folders apart, e.g.
                // 000003_invoice.pdf.
                string targetFilename = Path.Combine(newSession.FullPath, fileNumber.ToString("000000") + "_" + Path.GetFileName(filename));
                try
                {
                    // File.Copy without the overwrite flag throws if the target already exists;
                    // any exception marks the session as corrupted instead of ending the loop.
                    File.Copy(filename, targetFilename);
                    this.log.Info("Datei " + filename + " in Session gespeichert.");
                }
                catch (Exception e)
                {
                    isCorrupted = true;
                    this.log.Error("Datei " + filename + " konnte nicht in Session gespeichert werden: " + e.Message);
                }
            }

            // A single failed copy removes the whole session, so a partial set of documents is not
            // passed on.
            if (isCorrupted)
            {
                newSession.Remove();
                this.log.Error("Session konne nicht erstellt werden.");
                MessageBox.Show("Es trat ein Fehler bei der Hintergrundverarbeitung auf, die Dokumente konnten nicht versendet werden." + Environment.NewLine + "Bitte wiederholen Sie den Vorgang. Falls der Fehler erneut auftritt kontatkieren Sie bitte den Support!", "lorbeVel - Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            this.log.Info("Session von PDF-Datei-Liste erfolgreich erstellt.");

            // - Parameterdatei erstellen:
            try
            {
                // The parameter file is written only after all copies succeeded; duplex and color
                // come from the start arguments as bool.ToString(), i.e. "True" or "False".
                List<string> linesParameterdatei = new List<string>();
                linesParameterdatei.Add("checkuser=false");
                linesParameterdatei.Add("prio=high");
                linesParameterdatei.Add("duplex=" + this.Arguments.Duplex.ToString());
                linesParameterdatei.Add("color=" + this.Arguments.Color.ToString());
                File.WriteAllLines(Path.Combine(newSession.FullPath, "parameter.txt"), linesParameterdatei);

                // Session sperren sobald sie fertig angelegt wurde
                CleanUpAndTryToLockSessionFolder(Argument.Workflow.Auto);

                // When the process is closing, the session stays written and locked, but neither
                // the workflow switch nor the timer happens.
                if(!this.processIsClosing)
                {
                    Arguments.SetModus(Argument.Workflow.Auto);

                    // The shared autoLeaveTime field is set three seconds ahead before the timer
                    // starts, so it is already in place when the first tick arrives one second
                    // later.
                    this.autoLeaveTime = DateTime.Now.AddSeconds(3);

                    // A new DispatcherTimer is created on each call and assigned to the shared
                    // globalTimer field; it ticks on the UI dispatcher every second.
                    this.globalTimer = new DispatcherTimer();
                    this.globalTimer.Tick += new EventHandler(GlobalTimeEventHandler);
                    this.globalTimer.Interval = new TimeSpan(0, 0, 1);
                    this.log.Info("Der SessionTimer wurde gestartet.");
                    this.globalTimer.Start();
                }
            }
            catch (Exception e)
            {
                // Any failure while writing the parameter file, locking or starting the timer
                // removes the session again and informs the user.
                newSession.Remove();
                this.log.Error("Session konne nicht gestartet werden: " + e.Message);
                MessageBox.Show("Es trat ein Fehler bei der Hintergrundverarbeitung auf, die Dokumente konnten nicht versendet werden." + Environment.NewLine + "Bitte wiederholen Sie den Vorgang. Falls der Fehler erneut auftritt kontatkieren Sie bitte den Support!", "lorbeVel - Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Attempts to send every document that is valid and not yet sent. Each document, sent or
        /// not, passes exactly once through SaveDocumentAfterSend, with the server document id on
        /// success and 0 otherwise.
        /// </summary>
        private void SendDocuments()
        {
            // One fixed temp path serves every merge; a leftover file is deleted before the loop,
            // and the file is deleted again after each merge in the finally block.
            string tempPdfPath = Path.Combine(Path.GetTempPath(), "lorbeVel_temp.pdf");

            if((File.Exists(tempPdfPath)))
            {
                File.Delete(tempPdfPath);
            }

            foreach (Document doc in this.documents)
            {
                // documentId stays 0 unless the server answers with status "cached".
                long documentId = 0;
                if ((!doc.Flags.IsSent) && (doc.Flags.IsValid))
                {
                    // versuchSent is incremented once per document attempted, erfolgSent further
                    // down once per successful send.
                    versuchSent++;

                    // Vorhandene Soft-Fehlermeldungen von Vorversuchen löschen:
                    doc.RemoveCustomErrorMessages();


                    // Without attachments the final-level content is used directly; with
                    // attachments the letter and all attachments are merged into one PDF first.
                    if (doc.Attachments.Count == 0)
                    {
                        doc.Letter.PdfContent = doc.GetPdfContent(Document.ContentLevel.Final);
                    }
                    else
                    {
                        try
                        {
                            using Patagames.Pdf.Net.PdfDocument pdf = Patagames.Pdf.Net.PdfDocument.Load(doc.GetPdfContent(Document.ContentLevel.Final));
                            this.log.Info($"Dokument {doc.Id}: Füge Anhäng an.");
                            foreach (Attachment attachment in doc.Attachments)
                            {
                                using Patagames.Pdf.Net.PdfDocument anhangPdf = Patagames.Pdf.Net.PdfDocument.Load(attachment.PdfContent);
                                // Duplex example: a 3-page letter gets a blank page 4 sized like
                                // page 1, so the attachment starts on a new sheet; a 4-page letter
                                // gets none. The check runs before each attachment on the running
                                // total. Count > 0 guards the access to Pages[0].
                                if (pdf.Pages.Count > 0 && this.Arguments.Duplex && pdf.Pages.Count % 2 != 0)
                                {
                                    // Das letzte Blatt des Briefes ist nicht die letzte Seite, demzufolge muss eine Leerseite in der Mitte eingefügt werden.
                                    pdf.Pages.InsertPageAt(pdf.Pages.Count, pdf.Pages[0].Width, pdf.Pages[0].Height);
                                }
                                // Appends the attachment's pages at the current end index, so
                                // attachments follow in list order.
                                pdf.Pages.ImportPages(anhangPdf, null, pdf.Pages.Count);
                                anhangPdf.Dispose();
                            }
                            // The merged document is saved to the temp file as a full,
                            // non-incremental save and read back; those bytes become the letter's
                            // PDF content.
                            pdf.Save(tempPdfPath, SaveFlags.NoIncremental);
                            pdf.Dispose();
                            doc.Letter.PdfContent = File.ReadAllBytes(tempPdfPath);
                        }
                        catch (Exception)
                        {
                            // Any merge error leaves the document unsent: it gets a soft error
                            // message, is saved with id 0 and the loop moves on, while finally
                            // still deletes the temp file.
                            this.log.Error($"Dokument {doc.Id}: Anhang konnte nicht angefügt werden.");
                            doc.AddCustomErrorMessage("Fehler beim Zusammenfügen von Dokument und Anhang.");
                            SaveDocumentAfterSend(doc, 0);
                            continue;
                        }
                        finally
                        {
                            if ((File.Exists(tempPdfPath)))
                            {
                                File.Delete(tempPdfPath);
                            }
                        }
                    }

                    // GetDocumentInfo builds the API payload from the document, the current output
                    // channel name and the premium-address flag; its PdfContent is what gets
                    // hashed and encrypted below.
                    ClientOpenApi.DocumentInfo documentInfo = Document.GetDocumentInfo(doc, this.currentOutputInfo.Name, this.featurePremiumAdressEnabled);
                    DocumentEncryptionInfo documentEncryptionInfo = new DocumentEncryptionInfo();
                    // The public key is fetched at login; without it the document is never sent,
                    // but gets an error message and is saved with id 0.
                    if (coreSystemPublicKey != null)
                    {
                        // encryptionHardError gathers a missing checksum, result, key or data, so
                        // all checks run and a single decision follows.
                        bool encryptionHardError = false;

                        documentEncryptionInfo.ContainerName = this.coreSystemPublicKey.ContainerName;
                        // Checksum and Length are taken from the plain PDF before PdfContent is
                        // replaced by the encrypted data; in the other order they would describe
                        // the ciphertext.
                        documentEncryptionInfo.Checksum = CalbeTor.ShaTools.GetHash(documentInfo.PdfContent, CalbeTor.ShaTools.Algorithm.Sha256);
                        if (documentEncryptionInfo.Checksum == null)
                        {
                            encryptionHardError = true;
                        }
                        documentEncryptionInfo.Length = documentInfo.PdfContent.Length;
                        CalbeTor.CryptographyTools.Encrypted encrypted = CalbeTor.CryptographyTools.EncryptAes(documentInfo.PdfContent, coreSystemPublicKey.PublicKey);
                        if (encrypted == null)
                        {
                            encryptionHardError = true;
                        }
                        if (encrypted?.Key == null)
                        {
                            encryptionHardError = true;
                        }
                        if (encrypted?.Data == null)
                        {
                            encryptionHardError = true;
                        }
                        // The null-conditional access leaves Parameters and PdfContent null
                        // instead of throwing when encryption returned nothing; the hard-error
                        // check then stops the send.
                        documentEncryptionInfo.Parameters = encrypted?.Key;
                        documentInfo.PdfContent = encrypted?.Data;

                        if (encryptionHardError)
                        {
                            this.log.Error($"Dokument {doc.Id}: Fehler beim Verschlüsseln des Dokuments.");
                            doc.AddCustomErrorMessage("Fehler beim Verschlüsseln des Dokuments.");
                            SaveDocumentAfterSend(doc, 0);
                            continue;
                        }
                        else
                        {
                            this.log.Info($"Dokument {doc.Id}: Erfolgreich verschlüsselt.");
                        }
                    }
                    else
                    {
                        this.log.Error($"Dokument {doc.Id}: Dokument konnte nicht verschlüsselt werden: Öffentlischer Schlüssel konnte nicht vom lorbeVel-Server abgerufen werden.");
                        doc.AddCustomErrorMessage("Dokument konnte nicht verschlüsselt werden: Öffentlischer Schlüssel konnte nicht vom lorbeVel-Server abgerufen werden.");
                        SaveDocumentAfterSend(doc, 0);
                        continue;
                    }

                    try
                    {
                        // .Result blocks until the request completes; a failing request throws
                        // here, wrapped in an AggregateException, and lands in the catch below.
                        ClientOpenApi.DocumentInfo sendResult = this.openApiService.SendDocumentEncryptedAsync(new ClientOpenApi.SendDocumentEncryptedModel { DocumentInfo = documentInfo, EncryptionInfo = documentEncryptionInfo }).Result;

                        // Only the status "cached" counts as success. Any other status uses the
                        // message of the first document log, or a generic text when the response
                        // has no logs.
                        if (sendResult.Status == "cached")
                        {
                            documentId = sendResult.DocumentId;
                            doc.Flags.SetIsSent();
                            // The grid is refreshed so the new sent flag shows at once.
                            this.grdDocumentList.Items.Refresh();
                            this.erfolgSent++;
                            this.log.Info($"Dokument {doc.Id}: Erfolgreich versandt.");
                        }
                        else
                        {
                            string failureMessage = "Unbekannter Fehler";
                            ClientOpenApi.DocumentLog documentLog = sendResult.DocumentLogs?.FirstOrDefault();
                            if (documentLog != null)
                            {
                                failureMessage = documentLog.Message;
                            }
                            this.log.Error($"Dokument {doc.Id}: Versand fehlgeschlagen: {failureMessage}");
                            doc.AddCustomErrorMessage("Versand fehlgeschlagen: " + failureMessage);
                        }
                    }
                    catch (Exception)
                    {
                        // After a send exception, a user-info request probes the connection. If it
                        // succeeds, only this document gets an error; if it fails too, a logout is
                        // tried with errors ignored and the client is switched to logged-out,
                        // while the loop goes on.
                        try
                        {
                            _ = this.openApiService.GetUserInfoAsync(new UserInfoRequest { UserName = this.currentUserInfo.Username}).Result;
                            this.log.Error($"Dokument {doc.Id} konnte nicht erfolgreich versendet werden.");
                            doc.AddCustomErrorMessage("Unbekannter Fehler beim Versand.");
                        }
                        catch
                        {
                            this.log.Error("Verbindung zum lorbeVel-Server fehlgeschlagen: Netzwerkfehler");
                            try
                            {
                                _ = this.openApiService.LogoutAsync().Result;
                            }
                            catch { }

                            CoreServiceLoggedOut();
                        }
                    }
                    finally
                    {
                        // finally saves every attempted document, whatever the outcome, with the
                        // server id or 0.
                        SaveDocumentAfterSend(doc, documentId);
                    }
                }
                else
                {
                    // Documents already sent or not valid are not sent again, but still get their
                    // final content and are saved with id 0.
                    doc.Letter.PdfContent = doc.GetPdfContent(Document.ContentLevel.Final);
                    SaveDocumentAfterSend(doc, 0);
                }
            }
        }

        /// <summary>
        /// Logs in and loads all per-user state. Null credentials only log and return, without
        /// calling CoreServiceLoggedOut. Any exception during the sequence logs, shows a message
        /// unless silent is set, and calls CoreServiceLoggedOut.
        /// </summary>
        private void LoginToCoreSystem(Credentials credentials, bool silent = false)
        {
            // Andere Exceptions müssen von aufrufenden Funktionen behandelt werden:
            if (credentials == null)
            {
                log.Error("Keine Zugangsdaten bei Loginversuch.");
                return;
            }

            log.Info("Versuche Login.");
            try
            {
                // The login carries the client name and the executing assembly's version.
                LoginResponse loginResponse = openApiService.LoginAsync(new ClientOpenApi.LoginModel
                {
                    UserName = credentials.Username,
                    Password = credentials.Password,
                    ClientInfo = new ClientOpenApi.ClientInfo { Name = "lorbeVelClient", Version = $"{Assembly.GetExecutingAssembly().GetName().Version}" }
                }).Result;

                // Removing before adding leaves exactly one Authorization header with the new
                // bearer token. The service is then recreated on the same httpClient, so every
                // later request carries the token.
                this.httpClient.DefaultRequestHeaders.Remove("Authorization");
                this.httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + loginResponse.Access_token);
                this.openApiService = new ClientOpenApi.OpenApiService(this.settingOpenApiPath, this.httpClient);

                // Only countries, settings and messages are copied from the login response into
                // this window's CoreSystemInfo.
                this.coreSystemInfo = new CoreSystemInfo { Countries = loginResponse.CoreSystemInfo.Countries, Settings = loginResponse.CoreSystemInfo.Settings, Messages = loginResponse.CoreSystemInfo.Messages };
                // SendDocuments needs this key; without it no document can be encrypted or sent.
                this.coreSystemPublicKey = openApiService.GetCoreSystemPublicKeyAsync().Result;
                this.currentUserInfo = openApiService.GetUserInfoAsync(new ClientOpenApi.UserInfoRequest { UserName = credentials.Username }).Result;
                // The password is kept on the user info as well as in the window fields below.
                this.currentUserInfo.Password = credentials.Password;
                // The user's first output becomes the current channel. Without any, a placeholder
                // with empty settings is used, so later code such as GetDocumentInfo still gets a
                // name.
                this.currentOutputInfo = this.currentUserInfo.Outputs.FirstOrDefault();
                if (this.currentOutputInfo == null)
                {
                    this.currentOutputInfo = new OutputInfo { Name = "kein Ausgabekanal", Settings = new List<OutputSetting>() };
                }
                this.currentlorbeVelUser = credentials.Username;
                this.currentlorbeVelPassword = credentials.Password;

                // LoadUserSettings reads currentUserInfo, so it must run after the user-info
                // request above.
                LoadUserSettings();

                this.currentCompanyBillingInfo = openApiService.GetCompanyBillingInfoAsync().Result;
                // The direct cast needs the returned collection to be a List<FeatureInfo>;
                // anything else throws and the login ends in the catch block.
                this.enabledFeatures = (List<FeatureInfo>)this.openApiService.GetFeatureInfosAsync().Result;

                // The output areas are rebuilt on every login; if a key comes more than once, only
                // its first entry is kept.
                this.outputAreas = new Dictionary<string, List<OutputArea>>();
                var outputAreasResult = this.openApiService.GetOutputAreasAsync().Result;
                foreach (var area in outputAreasResult)
                {
                    if (!this.outputAreas.Keys.Contains(area.Key))
                    {
                        this.outputAreas.Add(area.Key, area.Value.ToList());
                    }
                }

                // CoreServiceLoggedIn runs only after every request above has succeeded.
                CoreServiceLoggedIn();
                log.Info("Login erfolgreich für Nutzer " + credentials.Username + ".");
            }
            catch (Exception)
            {
                log.Error("Login fehlgeschlagen für Nutzer " + credentials.Username);
                if (!silent)
                {
                    MessageBox.Show("Login fehlgeschlagen.", "lorbeVel: Fehler", MessageBoxButton.OK);
                }
                CoreServiceLoggedOut();
            }
        }

        /// <summary>
        /// User settings are saved only while logged in. A failed logout request is only logged,
        /// and CoreServiceLoggedOut runs in every case.
        /// </summary>
        private void LogoutFromCoreSystem()
        {
            if (this.coreServiceLoggedIn)
                SaveUserSettings();
            try
            {
                log.Info("Logout.");
                _ = openApiService.LogoutAsync().Result;
            }
            catch
            {
                log.Error("Fehler beim Logout.");
            }
            finally
            {
                CoreServiceLoggedOut();
            }
        }

        /// <summary>
        /// Copies the user's server-side settings into the local application settings, using the
        /// given default when a setting is missing or has no value. It then syncs the start
        /// arguments and the UI. Without user info nothing changes; otherwise settingsChanged is
        /// reset to false.
        /// </summary>
        private void LoadUserSettings()
        {
            if (this.currentUserInfo == null)
            {
                return;
            }
            this.settingsChanged = false;

            // Einstellungen der Zentrale bei Client verwenden (falls gesetzt):
            Properties.Settings.Default.ColorDuplexLastValues = GetUserSettingBool(this.currentUserInfo, "Client.Output.LastValues", false);
            Properties.Settings.Default.Duplex = GetUserSettingBool(this.currentUserInfo, "Client.Output.Duplex", false);
            Properties.Settings.Default.Color = GetUserSettingBool(this.currentUserInfo, "Client.Output.Colored", false);
            Properties.Settings.Default.OptimizePrice = GetUserSettingBool(this.currentUserInfo, "Client.Price.Optimize", false);
            Properties.Settings.Default.PriceShowGross = GetUserSettingBool(this.currentUserInfo, "Client.Price.ShowGross", false);
            Properties.Settings.Default.VersandStatus = GetUserSetting(this.currentUserInfo, "Client.Report.Sent", "always");
            Properties.Settings.Default.SaveSentDocuments = GetUserSettingBool(this.currentUserInfo, "Client.Documents.SaveSent", false);
            Properties.Settings.Default.SaveSentDocumentsPath = GetUserSetting(this.currentUserInfo, "Client.Documents.SaveSent.Path", null);
            Properties.Settings.Default.SaveFailedDocuments = GetUserSettingBool(this.currentUserInfo, "Client.Documents.SaveFailed", false);
            Properties.Settings.Default.SaveFailedDocumentsPath = GetUserSetting(this.currentUserInfo, "Client.Documents.SaveFailed.Path", null);
            Properties.Settings.Default.PdfPagesRotateRight = GetUserSettingBool(this.currentUserInfo, "Client.Pdf.PageRotateRight", false);
            Properties.Settings.Default.OptimizeAttachments = GetUserSettingBool(this.currentUserInfo, "Client.Pdf.OptimizeAttachments", false);
            Properties.Settings.Default.CoreSystemMessageShowErrors = GetUserSettingBool(this.currentUserInfo, "Client.CoreSystemMessages.ShowError", true);
            Properties.Settings.Default.CoreSystemMessageShowWarnings = GetUserSettingBool(this.currentUserInfo, "Client.CoreSystemMessages.ShowWarnings", false);
            Properties.Settings.Default.CoreSystemMessageShowInfos = GetUserSettingBool(this.currentUserInfo, "Client.CoreSystemMessages.ShowInfos", false);
            Properties.Settings.Default.TestModeActive = GetUserSettingBool(this.currentUserInfo, "Client.TestMode.Active", false);
            Properties.Settings.Default.NoAlertOnClose = GetUserSettingBool(this.currentUserInfo, "Client.NoAlertOnClose", false);
            Properties.Settings.Default.NoAlertPdfaAttachment = GetUserSettingBool(this.currentUserInfo, "Client.NoAlertPdfaAttachment", false);
            Properties.Settings.Default.NoAlertPdfaOverlay = GetUserSettingBool(this.currentUserInfo, "Client.NoAlertPdfaOverlay", false);
            Properties.Settings.Default.SeparatorSettings = GetUserSetting(this.currentUserInfo, "Client.Separator.Settings", "");
            // This value is always set to false and not read from the server.
            Properties.Settings.Default.AddressAdjustmentAlwaysAsk = false;
            Properties.Settings.Default.AddressAdjustmentSettings = GetUserSetting(this.currentUserInfo, "Client.AddressAdjustment.Settings", "");
            Properties.Settings.Default.AddressAdjustmentFavoriteSetting = GetUserSetting(this.currentUserInfo, "Client.AddressAdjustment.Favorite", "");
            Properties.Settings.Default.MaskRestrictedArea = GetUserSettingBool(this.currentUserInfo, "Client.AddressAdjustment.MaskRestrictedArea", false);
            Properties.Settings.Default.DefaultSenderAddress = GetUserSetting(this.currentUserInfo, "Client.AddressAdjustment.SenderPostalAddress", "");
            Properties.Settings.Default.CollapseOutputOptions = GetUserSettingBool(this.currentUserInfo, "Client.Collapse.OutputOptions", false);
            Properties.Settings.Default.CollapseBzl = GetUserSettingBool(this.currentUserInfo, "Client.Collapse.Bzl", false);
            Properties.Settings.Default.CollapsePza = GetUserSettingBool(this.currentUserInfo, "Client.Collapse.Pza", false);
            Properties.Settings.Default.CollapsePdfSeparator = GetUserSettingBool(this.currentUserInfo, "Client.Collapse.PdfSeparator", false);
            Properties.Settings.Default.CollapseDocumentList = GetUserSettingBool(this.currentUserInfo, "Client.Collapse.DocumentList", false);
            Properties.Settings.Default.CollapseAttachmentList = GetUserSettingBool(this.currentUserInfo, "Client.Collapse.AttachmentList", false);
            Properties.Settings.Default.CollapseMoveContent = GetUserSettingBool(this.currentUserInfo, "Client.Collapse.MoveContent", false);
            Properties.Settings.Default.CollapseOverlay = GetUserSettingBool(this.currentUserInfo, "Client.Collapse.Overlay", false);
            Properties.Settings.Default.CollapseAddressAdjustment = GetUserSettingBool(this.currentUserInfo, "Client.Collapse.AddressAdjustment", false);
            Properties.Settings.Default.CollapseAddress = GetUserSettingBool(this.currentUserInfo, "Client.Collapse.Address", false);
            Properties.Settings.Default.OverlayActive = GetUserSettingBool(this.currentUserInfo, "Client.Overlay.Active", false);
            Properties.Settings.Default.OverlaySelected = GetUserSetting(this.currentUserInfo, "Client.Overlay.Selected", "");
            Properties.Settings.Default.OverlayModus = GetUserSetting(this.currentUserInfo, "Client.Overlay.Modus", "firstPage");
            Properties.Settings.Default.MoveContentActive = GetUserSettingBool(this.currentUserInfo, "Client.MoveContent.Active", false);
            Properties.Settings.Default.MoveContentHOffset = GetUserSettingInt(this.currentUserInfo, "Client.MoveContent.HOffset", 0);
            Properties.Settings.Default.MoveContentVOffset = GetUserSettingInt(this.currentUserInfo, "Client.MoveContent.VOffset", 0);
            Properties.Settings.Default.MoveContentModus = GetUserSetting(this.currentUserInfo, "Client.MoveContent.Modus", "firstPage");
            Properties.Settings.Default.PzaLastSender = GetUserSetting(this.currentUserInfo, "Client.Pza.LastSender", "");
            Properties.Settings.Default.OcrModus = GetUserSetting(this.currentUserInfo, "Client.OCR.Modus", "off");
            Properties.Settings.Default.OcrDpi = GetUserSetting(this.currentUserInfo, "Client.OCR.DPI", "default");

            // Lokale Einstellungen durch esyNovaStart-Parameter (falls vorhanden) überschreiben:
            if (!this.Arguments.DuplexArgumentLocked)
            {
                // Color and duplex from the start arguments win when locked; otherwise the server
                // values just loaded are applied.
                this.Arguments.SetDuplex(Properties.Settings.Default.Duplex);
            }
            if (!this.Arguments.ColorArgumentLocked)
            {
                this.Arguments.SetColor(Properties.Settings.Default.Color);
            }

            // The lock states are read before the radio buttons change and are applied again
            // afterwards through LockColor and LockDuplex.
            bool lockColor = this.Arguments.ColorArgumentLocked;
            bool lockDuplex = this.Arguments.DuplexArgumentLocked;

            // Each radio-button pair is set together, so exactly one button of a pair is checked.
            if (Arguments.Color)
            {
                this.rBFarbDruck.IsChecked = true;
                this.rBschwarzWeissDruck.IsChecked = false;
            }
            else
            {
                this.rBFarbDruck.IsChecked = false;
                this.rBschwarzWeissDruck.IsChecked = true;
            }

            if (Arguments.Duplex)
            {
                this.rBduplex.IsChecked = true;
                this.rBsimplex.IsChecked = false;
            }
            else
            {
                this.rBduplex.IsChecked = false;
                this.rBsimplex.IsChecked = true;
            }

            if (lockColor)
            {
                this.Arguments.LockColor();
            }

            if (lockDuplex)
            {
                this.Arguments.LockDuplex();
            }


            // The dependent panels are refreshed after all settings values are in place.
            this.MoveContentUpdateUi();
            this.OverlayUpdateUi();
            this.ApplyUiCollapseStatus();

            // The separator list is rebuilt from the new settings; afterwards both combo boxes are
            // reset to their neutral entries.
            sep.UpdateSettings(this.comboBoxListeSettings, disableSetting, newSetting, Arguments); // Um individuelle Trennblätter anzuzeigen
            this.AutoSizeDocumentList();

            this.comboBoxListeSettings.SelectedItem = disableSetting;
            this.comboBoxPdfSeparatorAuswahl.SelectedItem = "Einstellungen wählen";
        }

        /// <summary>
        /// Returns the value of the first setting whose name matches exactly, case-sensitively. A
        /// missing setting or a null value gives defaultValue; an empty string is returned as it
        /// is.
        /// </summary>
        private string GetUserSetting(ClientOpenApi.UserInfo userInfo, String settingName, string defaultValue = null)
        {
            ClientOpenApi.UserSetting userSetting = userInfo.Settings.Where(g => g.Name == settingName).FirstOrDefault();
            if (userSetting == null)
            {
                return defaultValue;
            }

            if (userSetting.Value != null)
            {
                return userSetting.Value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Example: "true" or "True" gives true; a missing setting falls back to
        /// defaultValue.ToString(), which parses back to the default. A stored value such as "yes"
        /// gives false whatever the default, because TryParse then leaves ret false.
        /// </summary>
        private bool GetUserSettingBool(ClientOpenApi.UserInfo userInfo, string settingName, bool defaultValue = false)
        {
            bool.TryParse(GetUserSetting(userInfo, settingName, defaultValue.ToString()), out bool ret);
            return ret;
        }

        /// <summary>
        /// Example: "12" gives 12; a missing setting gives defaultValue; a value such as "abc"
        /// gives 0 whatever the default, because TryParse then leaves ret 0.
        /// </summary>
        private int GetUserSettingInt(ClientOpenApi.UserInfo userInfo, string settingName, int defaultValue = 0)
        {
            int.TryParse(GetUserSetting(userInfo, settingName, defaultValue.ToString()), out int ret);
            return ret;
        }
    }
}
