/*
 * Decides whether the loaded documents may be sent under the company's billing rules, coordinates
 * client processes through lock files in the session folder, and drives the UI for splitting a
 * loaded PDF into several documents with saved separation settings. The billing check adds up the
 * predicted document prices and compares the total with a limit or balance, less the running
 * revenue. Session locking first deletes lock files whose process is gone. In auto mode it then
 * creates its own lock file and polls until the live client with the highest process id is the one
 * that carries on. The separation handlers copy values between the settings controls and the sep
 * object, redraw its rectangle on every scroll, zoom or page change, and replace the document list
 * with sep's output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Client
{
    public partial class MainWindow
    {
        /// <summary>
        /// Liefert zurück ob für den angemeldeten User der Versand zulässig ist.
        /// </summary>
        private bool PaymentIsValid()
        {
            // Test mode skips every billing rule, so sending is allowed even when no billing info
            // has been loaded.
            if (Client.Properties.Settings.Default.TestModeActive)
            {
                return true;
            }

            // Without billing info no payment method is known, so sending is refused.
            if (this.currentCompanyBillingInfo == null)
            {
                return false;
            }

            double paymentAvailable = 0;   // Zwischenspeicher Umsatzgrenze bzw. Guthaben - laufender Umsatz
            double documentPriceSum = 0;  // Zwischenspeicher für Umsatz aller Dokumente

            // Set when any document has no predicted price or is flagged invalid, or when the
            // current output is invalid; a single such document makes the whole batch unsendable.
            bool error = false;

            // Method strings are compared exactly and case-sensitively; any value other than the
            // three handled ones falls to the default and refuses sending.
            switch (currentCompanyBillingInfo.PaymentMethod)
            {
                case "Invoice":
                    {
                        // Plain invoice has no ceiling, so no prices are checked at all.
                        return true;
                    }

                case "InvoiceWithLimit":
                    {
                        // Paymentlimit (Umsatzgrenze) ermitteln
                        if (this.currentCompanyBillingInfo.PaymentLimit != null)
                        {
                            // A missing limit leaves the available amount at 0, so only an empty
                            // or zero-priced batch can pass.
                            paymentAvailable = (double)this.currentCompanyBillingInfo.PaymentLimit;
                        }

                        // restlichen Umsatz aktuelles Abrechnungsmonat ermitteln
                        if (this.currentCompanyBillingInfo.PaymentRunning != null)
                        {
                            paymentAvailable = paymentAvailable - (double)this.currentCompanyBillingInfo.PaymentRunning;
                        }

                        // keine negativen Beträge
                        if (paymentAvailable < 0)
                        {
                            paymentAvailable = 0;
                        }

                        foreach (Businesslogic.Document document in this.documents)
                        {
                            // The second argument is false here and true in the Prepaid branch, so
                            // the two branches price the same documents differently.
                            double? documentPrice = document.GetDocumentPredictedPrice(Client.Properties.Settings.Default.OptimizePrice, false);

                            // currentOutputIsValid is the same for every document, so when it is
                            // false any non-empty list fails.
                            if (documentPrice != null && document.Flags.IsValid && this.currentOutputIsValid)
                            {
                                documentPriceSum += (double)documentPrice;
                            }
                            else
                            {
                                error = true;
                            }
                        }

                        if (error)
                        {
                            return false;
                        }

                        // Example: limit 500 and running 420 give 80 available; documents priced
                        // 30 and 40 sum to 70, which passes. Equality also passes, and with no
                        // documents the sum stays 0 and always passes.
                        if (documentPriceSum <= paymentAvailable)
                        {
                            return true;
                        }

                        return false;
                    }

                case "Prepaid":
                    {
                        // Guthaben ermitteln
                        if (this.currentCompanyBillingInfo.PaymentBalance != null)
                        {
                            // A missing balance counts as 0.
                            paymentAvailable = (double)this.currentCompanyBillingInfo.PaymentBalance;
                        }

                        // abzüglich des Preises für noch nicht abgerechnete Sendungen
                        if (this.currentCompanyBillingInfo.PaymentRunning != null)
                        {
                            paymentAvailable = paymentAvailable - (double)this.currentCompanyBillingInfo.PaymentRunning;
                        }

                        // keine negativen Beträge
                        if (paymentAvailable < 0)
                        {
                            paymentAvailable = 0;
                        }

                        // Only the prepaid amount is scaled, and only after clamping; e.g. balance
                        // 100 and running 20 give 80, which with a billingTaxFactor of 1.5 would
                        // allow documents totalling up to 120.
                        paymentAvailable = paymentAvailable * billingTaxFactor;

                        foreach (Businesslogic.Document document in this.documents)
                        {
                            double? documentPrice = document.GetDocumentPredictedPrice(Client.Properties.Settings.Default.OptimizePrice, true);

                            if (documentPrice != null && document.Flags.IsValid && this.currentOutputIsValid)
                            {
                                documentPriceSum += (double)documentPrice;
                            }
                            else
                            {
                                error = true;
                            }
                        }

                        if (error)
                        {
                            return false;
                        }

                        if (documentPriceSum <= paymentAvailable)
                        {
                            return true;
                        }

                        return false;
                    }

                default:
                    return false;
            }
        }

        /// <summary>
        /// Blocks on the asynchronous billing request through Result, replaces the cached billing
        /// info, and only then re-evaluates the send buttons and the extra message, so both work on
        /// the new data. It returns true on every path that completes; an exception from the
        /// request reaches the caller.
        /// </summary>
        private bool CallBackPaymentRefresh()
        {
            this.currentCompanyBillingInfo = this.openApiService.GetCompanyBillingInfoAsync().Result;

            EnableDisableSendButtons(null);

            this.SetExtraMessage();

            return true;
        }

        /// <summary>
        /// A role matches only if both its name (exact and case-sensitive) and its Active flag fit,
        /// so an inactive role with the right name does not count. A null user, null roles or an
        /// empty name give false.
        /// </summary>
        private bool UserHasRole(ClientOpenApi.UserInfo userInfo, string rolename)
        {
            if (userInfo == null)
            {
                return false;
            }

            if (userInfo.Roles == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(rolename))
            {
                return false;
            }

            return userInfo.Roles.Any(r => r.Name == rolename && r.Active);
        }

        /// <summary>
        /// Returns true as soon as any listed name matches an active role; an empty list gives
        /// false, as does a null user, role list or name list.
        /// </summary>
        private bool UserHasRole(ClientOpenApi.UserInfo userInfo, List<string> rolenames)
        {
            if (userInfo == null)
            {
                return false;
            }

            if (userInfo.Roles == null)
            {
                return false;
            }

            if (rolenames == null)
            {
                return false;
            }

            foreach (string rolename in rolenames)
            {
                if (userInfo.Roles.Any(r => r.Name == rolename && r.Active))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// ekennt Settings Propertynamen aus coresystem und liefert Value zurück. 
        /// </summary>
        /// <param name="coreSystemInfo">Objekt mit allen Daten des CoreSystems.</param>
        /// <param name="propertyName">Name des CoreSystem Settings</param>
        /// <param name="defaultValue">Defaultwert</param>
        /// <returns></returns>
        private string GetCoreSystemPropertyValue(ClientOpenApi.CoreSystemInfo coreSystemInfo, string propertyName, string defaultValue = null)
        {
            // Every missing level (info, settings list, matching entry or its value) falls back to
            // defaultValue, which is null unless the caller passes one.
            if (coreSystemInfo == null)
            {
                return defaultValue;
            }

            if (coreSystemInfo.Settings == null)
            {
                return defaultValue;
            }

            // If several settings share the name, the first one wins.
            ClientOpenApi.CoreSystemSetting coreSystemSetting = coreSystemInfo.Settings.Where(g => g.Name == propertyName).FirstOrDefault();

            if (coreSystemSetting == null)
            {
                return defaultValue;
            }
            else
            {
                // A setting that exists but has a null value is treated like a missing one; an
                // empty string, by contrast, is returned as it is.
                if (coreSystemSetting.Value != null)
                {
                    return coreSystemSetting.Value;
                }
                else
                {
                    return defaultValue;
                }
            }
        }

        private bool GetCoreSystemPropertyBool(ClientOpenApi.CoreSystemInfo coreSystemInfo, string propertyName)
        {
            // bool.TryParse accepts "true" and "false" in any letter case; a missing setting or
            // any other text leaves value false.
            bool.TryParse(GetCoreSystemPropertyValue(coreSystemInfo, propertyName, null), out bool value);

            return value;
        }

        private int GetCoreSystemPropertyInt(ClientOpenApi.CoreSystemInfo coreSystemInfo, string propertyName)
        {
            // Missing or non-numeric values, and numbers outside the Int32 range, yield 0, so
            // callers cannot tell a stored 0 from an absent setting.
            Int32.TryParse(GetCoreSystemPropertyValue(coreSystemInfo, propertyName, null), out int value);

            return value;
        }

        private double GetCoreSystemPropertyDouble(ClientOpenApi.CoreSystemInfo coreSystemInfo, string propertyName)
        {
            // Parsing uses the invariant culture whatever the machine's locale, so "1.5" yields
            // 1.5 while "1,5" fails and yields 0.
            double.TryParse(GetCoreSystemPropertyValue(coreSystemInfo, propertyName, null), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double value);

            return value;
        }

        /// <summary>
        /// Bereinigt ggf. sessionFolder (workingProcess_-Dateien zu nicht mehr aktiven Prozessen) 
        /// und sperrt im Auto-Modus (legt Sperrdatei an)
        /// - falls nötig setzt den ProcessIsClosingFlag 
        /// </summary>
        /// <param name="modus">Ausführungsmodus (Manuell/Auto) aus Aufrufparametern</param>
        private void CleanUpAndTryToLockSessionFolder(Entities.Argument.Workflow modus)
        {
            // Reset first, so a repeated call does not carry over a closing decision from an
            // earlier run.
            processIsClosing = false;

            // Cleanup runs in every mode and before the lock check, so stale lock files cannot
            // make a live process believe another client is running.
            CleanUpSessionFolder();

            // bei Batch Modus Session "sperren", falls alle Arbeitsprozesse fertig sind beenden 
            if (modus == Entities.Argument.Workflow.Auto)
            {
                // -1 means no other live client holds a lock file; any positive id means one does,
                // and this process gives up at once without creating its own lock file.
                int lockingProcessId = GetHighestLockingProcessId();

                if (lockingProcessId > 0)
                {
                    log.Debug($"Aktiver Hintergrundprozess mit Id {lockingProcessId} gefunden.");

                    log.Info("Beende Anwendung automatisch.");
                    // Setting the flag is the only effect here; the actual closing is left to
                    // whoever reads processIsClosing.
                    this.processIsClosing = true;

                    return;
                }

                // Reached only when no other live client had a lock file; the file is created
                // first, and the loop below then catches clients that started at the same time.
                TryLockSessionFolder();

                Thread.Sleep(100);
                // The highest process id wins. If another live lock holder has a higher id, this
                // process removes its own lock and closes. If only lower ids remain, it keeps
                // polling every 100 ms until their lock files are gone. Example: processes 300 and
                // 500 both lock; 300 sees 500 and quits, while 500 waits until the file for 300
                // disappears and then proceeds.
                do
                {
                    Thread.Sleep(100);

                    lockingProcessId = GetHighestLockingProcessId();

                    if (lockingProcessId > currentProcessId)
                    {
                        // Lösche Lock-Datei, sonst bleibt der Prozess der ältere ist, ewig
                        RemoveLockFromSessionFolder();

                        this.processIsClosing = true;
                        break;
                    }
                }
                while (lockingProcessId > 0);

                // processIsClosing is still false only when the loop ended because no other lock
                // holder was left.
                if (!this.processIsClosing)
                {
                    log.Info($"Ausführen Modus {modus}.");
                }
            }
        }

        /// <summary>
        /// Löscht im Session-Ordner verwaiste Lock-Dateien nicht mehr aktiver Client-Prozesse
        /// </summary>
        private void CleanUpSessionFolder()
        {
            // Aufräumen Session-Ordner von nicht aktiven Client-Prozessen
            List<string> filenames = GetSessionFolderFiles();
            // Keys are the files of live client processes other than this one. Every other file is
            // deleted next, including leftovers of this process and names whose suffix is not a
            // number.
            Dictionary<string, int> processes = GetProcessesToFilenames(filenames);

            RemoveOrphanedLockFiles(filenames, processes.Keys.ToList());
        }

        /// <summary>
        /// Ermittelt alle clientseitigen Dateien im Session-Ordner
        /// </summary>
        /// <returns></returns>
        private List<string> GetSessionFolderFiles()
        {
            List<string> filenames = new List<string>();

            // An exception from Directory.GetFiles, such as for a missing session folder, reaches
            // the caller.
            foreach (string filepath in Directory.GetFiles(this.sessionFolder))
            {
                string filename = Path.GetFileName(filepath);

                // IndexOf == 0 keeps only names that begin with the mask; names that contain it
                // further in are ignored.
                if (filename.IndexOf(this.processLockFilemask) == 0)
                {
                    filenames.Add(filename);
                }
            }

            return filenames;
        }

        /// <summary>
        /// Tauscht Dateinamen gegen Prozesse aus
        /// - dabei nicht aktive Prozesse aussortieren
        /// </summary>
        /// <param name="filenames"></param>
        /// <returns></returns>
        private Dictionary<string, int> GetProcessesToFilenames(List<string> filenames)
        {
            Dictionary<string, int> processes = new Dictionary<string, int>();

            if (filenames == null)
            {
                return processes;
            }

            // One snapshot of all processes is taken per call and used for every file.
            Process[] processList = Process.GetProcesses();

            foreach (string filename in filenames)
            {
                int processId = -1;
                // The text after the mask is parsed as the process id; the zero prefix added by
                // TryLockSessionFolder still parses, e.g. mask + "00" + "4711" leaves "004711" and
                // gives id 4711.
                if (Int32.TryParse(filename.Substring(this.processLockFilemask.Length), out processId))
                {
                    // prüfen, ob Prozesszähler selbst dabei ist ... 
                    // ... mögliche Ursache ist Abbruch im Developmodus
                    // ... hier ist Session-Ordner nicht gesperrt
                    if (processId != currentProcessId)
                    {
                        Process process = processList.Where(p => p.Id == processId).FirstOrDefault();
                        if (process != null)
                        {
                            // A live process with that id counts only if its name starts with
                            // clientProcessMask, so an id reused by another program leaves the
                            // file treated as orphaned.
                            if (process.ProcessName.StartsWith(this.clientProcessMask))
                            {
                                // Keyed by file name, so two files pointing to the same live
                                // process are both kept.
                                processes.Add(filename, process.Id);
                            }
                        }
                    }
                }
            }

            return processes;
        }

        /// <summary>
        /// Löschen von Clientsperrdateien alter Clients
        /// </summary>
        /// <param name="filenames"></param>
        /// <param name="notOrphanedFilenames"></param>
        private void RemoveOrphanedLockFiles(List<string> filenames, List<string> notOrphanedFilenames)
        {
            foreach (string filename in filenames)
            {
                // Failed deletions are only logged; the file stays and any later cleanup tries
                // again.
                if (!notOrphanedFilenames.Contains(filename))
                {
                    try
                    {
                        File.Delete(Path.Combine(this.sessionFolder, filename));
                    }
                    catch
                    {
                        log.Debug($"Verwaiste Lock-Datei {filename} konnte nicht gelöscht werden.");
                    }
                }
            }
        }

        /// <summary>
        /// Liefert die höchste Prozess-Id zurück die noch ein Lock hat
        /// - ohne den aktuellen Prozess
        /// </summary>
        /// <returns></returns>
        private int GetHighestLockingProcessId()
        {
            // Uses the same filtering as GetProcessesToFilenames but keeps only the maximum id;
            // the result is -1 when no other live client has a lock file.
            int ret = -1;

            List<string> filenames = GetSessionFolderFiles();

            Process[] processList = Process.GetProcesses();
            foreach (string filename in filenames)
            {
                int processId = -1;
                if (Int32.TryParse(filename.Substring(this.processLockFilemask.Length), out processId))
                {
                    if (processId != currentProcessId)
                    {
                        Process process = processList.Where(p => p.Id == processId).FirstOrDefault();
                        if (process != null)
                        {
                            if (process.ProcessName.StartsWith(this.clientProcessMask))
                            {
                                if (processId > ret)
                                {
                                    ret = processId;
                                }
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Sperre aktuellen Client im Session-Ordner
        /// 
        /// Hinweis: 
        /// a) Es kann vorkommen, das eine Datei mehrfach mit dem gleichen Namen angelegt
        /// wird. Obwohl keine Überschreibrechte vorliegen, wird eine Exception bei File.Create
        /// nicht ausgelöst. Dies Verhalten tritt natürlich nur von selbst erstellten Batches auf.
        /// Batch-Codestellen: 
        ///   "start Client.exe ...", "ping -n 3 127.0.0.1 >nul", "cd.."
        ///   "start Client.exe ...", "ping -n 3 127.0.0.1 >nul", "Client.exe ..."
        /// 
        /// b) Falls diese fehlerhafte Datei neu angelegt wird, existiert bei erneutem 
        /// anlegen und Schreibschutz eine Win32-Exception. Das tritt dann auch bei File.Create auf.
        /// Diese Exception wird dann ignoriert um zu versuchen eine anderen Dateinamen zu wählen.
        /// </summary>
        private void TryLockSessionFolder()
        {
            string processIdText = this.currentProcessId.ToString().Trim();
            string version = "";
            // Tries up to four names, with no prefix and then with "0", "00" and "000" before the
            // process id. If all four fail, processLockFilename stays null and the process goes on
            // without a lock file. If a lock file is already set, nothing is created.
            while (this.processLockFilename == null)
            {
                string filepath = Path.Combine(this.sessionFolder, this.processLockFilemask + version + processIdText);

                try
                {
                    // The file is created and closed at once; its existence, not its content, is
                    // the lock.
                    using (FileStream fs = File.Create(filepath))
                    { }

                    this.processLockFilename = filepath;
                }
                catch
                {
                    // Any failure, not only an existing file, moves on to the next name.
                    version = version + "0";
                }

                // versuchen, bis 3-stelliger Zähler als Dateiversion fehlgeschalgen ist
                if (version.Length > 3)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Sperrdatei des aktuellen Prozesses löschen
        /// </summary>
        private void RemoveLockFromSessionFolder()
        {
            if (this.processLockFilename != null)
            {
                try
                {
                    File.Delete(this.processLockFilename);
                }
                catch (Exception)
                {
                    log.Debug($"Lock-Datei {this.processLockFilename} konnte nicht gelöscht werden.");
                }
                finally
                {
                    // Cleared even when deletion fails, so the process no longer counts as locked
                    // and a later TryLockSessionFolder would create a new file.
                    processLockFilename = null;
                }
            }
        }

        /// <summary>
        /// Runs when a saved separation setting is picked. For a real setting it loads the setting
        /// into sep and mirrors its name, rectangle, page count, keyword, style and separation kind
        /// into the controls; for the disable entry it hides everything instead. The zoom values
        /// are stored before the null check, so they are updated even when the selection is
        /// cleared.
        /// </summary>
        private void comboBoxListeSettings_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            //wird benötigt, damit bei Einstellungsänderung nichts verrutscht
            pdfViewerDocument.SizeMode = Patagames.Pdf.Net.Controls.Wpf.SizeModes.ActualSize;
            // Zoom is kept as a percentage: a viewer zoom of 1.25 is stored as 125, while
            // FitPageZoom keeps the raw factor.
            Helpers.ConvertionHelper.Zoom = pdfViewerDocument.Zoom * 100;
            Helpers.ConvertionHelper.FitPageZoom = pdfViewerDocument.Zoom;

            //falls noch nichts ausgewählt wurde, dann wird beendet
            if (comboBoxListeSettings.SelectedItem == null)
            {
                return;
            }

            // sep's checked name follows the selection for the disable entry as well as for real
            // settings.
            sep.setCheckedName(comboBoxListeSettings.SelectedItem.ToString());

            if (comboBoxListeSettings.SelectedItem.ToString() == this.disableSetting)
            {
                //Einstellungsdokumentation wird ausgeblendet
                grdPdfSeparatorGrundEinstellungen.Visibility = Visibility.Hidden;
                grdPdfSeparatorDefintionEinstellungen.Visibility = Visibility.Hidden;
                grdPdfSeparatorOptionfesteSeitenzahl.Visibility = Visibility.Hidden;
                grdPdfSeparatorOptionRechteck.Visibility = Visibility.Hidden;
                grdPdfSeparatorOptionSchluesselwort.Visibility = Visibility.Hidden;
                this.ButtonSeparieren.Visibility = Visibility.Hidden;

                ButtonAnzeigeSettings.Content = "Details einblenden";
                SeparationAnzeigen = false;

                ButtonAnzeigeSettings.Opacity = 100;
                ButtonAnzeigeSettings.Background = System.Windows.Media.Brushes.WhiteSmoke;

                namenEingabe.Text = comboBoxListeSettings.SelectedItem.ToString();
            }
            else
            {
                //Einstellungsdokumentation wird eingeblendet
                grdPdfSeparatorGrundEinstellungen.Visibility = Visibility.Visible;
                this.ButtonSeparieren.Visibility = Visibility.Visible;

                //Einstellung an das separator Objekt übergeben und die angedruckt
                string ausgewählt = comboBoxListeSettings.SelectedItem.ToString();
                // Must run before the controls are filled, because every value read below comes
                // from the setting loaded here.
                sep.getSettings(ausgewählt);

                //Namen und Anzeigemodus einstellen
                if (ausgewählt != this.newSetting)
                {
                    namenEingabe.Text = ausgewählt;
                }
                else
                {
                    namenEingabe.Text = "";
                    // Forced to false so that the toggle call that follows always opens the
                    // details panel for a new setting, whatever its state before.
                    SeparationAnzeigen = false;
                    ButtonAnzeigeSettings_Click(null, null);

                }
                //Eckpunkte Werte auslesen
                _separatorAreaContext.LeftPosition = (float)sep.CheckedValueRec[0];
                _separatorAreaContext.TopPosition = (float)sep.CheckedValueRec[1];
                _separatorAreaContext.Width = (float)sep.CheckedValueRec[2];
                _separatorAreaContext.Height = (float)sep.CheckedValueRec[3];

                //Seitenzahl des gewählten Dokumentes einlesen
                seitenzahlEingabe.Value = sep.CheckedCount;

                //Schlüsselwort auslesen
                schluesselWortEingabe.Text = sep.CheckedKeyWord;

                //Separationsart auslesen
                if (sep.getSepStyle())
                {
                    rBSepArtdyn.IsChecked = true;
                }
                else
                {
                    rBSepArtstat.IsChecked = true;
                }
                this.ButtonSeparieren.IsEnabled = true;

                // The combo items must be in the same order as these cases: index 0 for none, 1
                // for page count, 2 for keyword at start, 3 for keyword at end. An unknown kind
                // also selects index 0, but only the none case disables the separate button.
                switch (sep.CheckedCurrent)
                {
                    case Entities.Separator.Separationswahl.keine:
                        comboBoxPdfSeparatorAuswahl.SelectedItem = cBSeparationswahl.ElementAt(0);
                        this.ButtonSeparieren.IsEnabled = false;
                        break;
                    case Entities.Separator.Separationswahl.Seitenanzahl:
                        comboBoxPdfSeparatorAuswahl.SelectedItem = cBSeparationswahl.ElementAt(1);
                        break;
                    case Entities.Separator.Separationswahl.Schlüsselwort_Anfang:
                        comboBoxPdfSeparatorAuswahl.SelectedItem = cBSeparationswahl.ElementAt(2);
                        break;
                    case Entities.Separator.Separationswahl.Schlüsselwort_Ende:
                        comboBoxPdfSeparatorAuswahl.SelectedItem = cBSeparationswahl.ElementAt(3);
                        break;
                    default:
                        comboBoxPdfSeparatorAuswahl.SelectedItem = cBSeparationswahl.ElementAt(0);
                        break;
                }
                LabelAnzeigeAuswahl.Content = comboBoxPdfSeparatorAuswahl.SelectedItem.ToString();

            }
            //visuelle Einstellungsmöglichkeiten änder
            this.hintChange();
            //Rechteck auf gesetzte Seite andrucken
            sep.DrawRectangle(this.currentDocument, this.currentAttachment, false);

            // The helper may not exist yet, so area management is refreshed only when it does.
            if (_separatorAreaHelper != null)
            {
                _separatorAreaHelper.SeparatorPrepareAreaManagement();
            }

            EnableDisableSendButtons(null);
        }

        /// <summary>
        /// Copies the current control values into sep and reads back what sep stored. Only while
        /// the details are shown does it also apply the chosen separation kind and show the
        /// matching option panels.
        /// </summary>
        private void comboBoxSeparationswahl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            
            if (sep == null)
            {
                return;
            }

            // Without a loaded PDF the rectangle and control values are not synchronised; only the
            // kind and panels below are handled.
            if (pdfViewerDocument.Document != null)
            {
                // Wenn das Rechteckt nicht existiert (also 0,0) dann wird die Standardgröße genommen
                _separatorAreaContext.Width = _separatorAreaContext.Width > 0 ? _separatorAreaContext.Width : 10;
                _separatorAreaContext.Height = _separatorAreaContext.Height > 0 ? _separatorAreaContext.Height : 10;

                sep.setCheckedName(namenEingabe.Text);
                sep.setRecXLeftTop(_separatorAreaContext.LeftPosition, currentDocument);
                sep.setRecYLeftTop(_separatorAreaContext.TopPosition, currentDocument);
                sep.setRecXRightBottom(_separatorAreaContext.Width, currentDocument);
                sep.setRecYRightBottom(_separatorAreaContext.Height, currentDocument);
                sep.setKeyWord(schluesselWortEingabe.Text);
                sep.SetCounterDoc((int)seitenzahlEingabe.Value);

                // Stores the viewer's current page index as the rectangle's page.
                sep.setRecPageNum(pdfViewerDocument.CurrentIndex);

                // Values are read back from sep instead of being kept from the controls, so the
                // controls show whatever sep made of them; e.g. an entered width of 0 becomes 10
                // before it is even passed on.
                namenEingabe.Text = sep.CheckedName;

                _separatorAreaContext.LeftPosition = (float)sep.CheckedValueRec[0];
                _separatorAreaContext.TopPosition = (float)sep.CheckedValueRec[1];
                _separatorAreaContext.Width = (float)sep.CheckedValueRec[2];
                _separatorAreaContext.Height = (float)sep.CheckedValueRec[3];

              
                schluesselWortEingabe.Text = sep.CheckedKeyWord;

                if (sep.getSepStyle())
                {
                    rBSepArtdyn.IsChecked = true;
                }
                else
                {
                    rBSepArtstat.IsChecked = true;
                }
            }

            // While the details are hidden, the choice is neither applied to sep nor reflected in
            // the panels.
            if (SeparationAnzeigen)
            {
                sep.setSeparationsauswahl(comboBoxPdfSeparatorAuswahl.SelectedItem.ToString());
                LabelAnzeigeAuswahl.Content = comboBoxPdfSeparatorAuswahl.SelectedItem.ToString();
                this.ButtonSeparieren.IsEnabled = true;
              
                // Cases compare the visible item text, so these strings must stay identical to the
                // combo entries. Unknown text leaves the panel visibility unchanged and the
                // separate button enabled.
                switch (comboBoxPdfSeparatorAuswahl.SelectedItem.ToString())
                {
                    case "Einstellungen wählen":
                        grdPdfSeparatorOptionfesteSeitenzahl.Visibility = Visibility.Hidden;
                        grdPdfSeparatorOptionRechteck.Visibility = Visibility.Hidden;
                        grdPdfSeparatorOptionSchluesselwort.Visibility = Visibility.Hidden;

                        // Nothing has been chosen yet, so separating is blocked.
                        this.ButtonSeparieren.IsEnabled = false;
                        break;
                    case "feste Seitenanzahl pro Brief":
                        grdPdfSeparatorOptionfesteSeitenzahl.Visibility = Visibility.Visible;
                        grdPdfSeparatorOptionRechteck.Visibility = Visibility.Hidden;
                        grdPdfSeparatorOptionSchluesselwort.Visibility = Visibility.Hidden;
                        seitenzahlEingabe.Value = sep.CheckedCount;

                        break;
                    case "Schlüsselwort auf erster Seite":
                    case "Schlüsselwort auf letzter Seite":
                        grdPdfSeparatorOptionfesteSeitenzahl.Visibility = Visibility.Hidden;
                        grdPdfSeparatorOptionRechteck.Visibility = Visibility.Visible;
                        grdPdfSeparatorOptionSchluesselwort.Visibility = Visibility.Visible;
                        // The keyword kinds use the rectangle, so area handling is prepared as
                        // soon as its panel appears; it runs once more below in any case.
                        _separatorAreaHelper?.SeparatorPrepareAreaManagement();
                        break;
                    default:

                        break;
                }
            }
            //Rechteck auf gesetzte Seite andrucken
            sep.DrawRectangle(this.currentDocument, this.currentAttachment, false);

            if (_separatorAreaHelper != null)
            { 
                _separatorAreaHelper.SeparatorPrepareAreaManagement();
            }

            EnableDisableSendButtons(null);
        }

        private void hintChange()
        {
            try
            {  
                // Any exception from UpdateHint is swallowed, so a hint update never aborts the
                // selection handler that calls this.
                _separatorAreaContext.UpdateHint();
            }
            catch
            {
            }
            return;
        }

        /// <summary>
        /// Toggles between separating the loaded PDF and undoing a separation, with Separiert as
        /// the state. The button is disabled at the start and re-enabled before every return, so
        /// while this run's message boxes are open a click cannot start another run.
        /// </summary>
        private void ButtonSeparieren_Click(object sender, RoutedEventArgs e)
        {
            this.ButtonSeparieren.IsEnabled = false;

            if (this.Separiert)
            {
                // The reset path re-prices the documents and reselects the first one, just as a
                // successful separation does.
                SeparationReset();
                DocumentsUpdateBzl(false);
                DocumentsUpdatePrices();

                this.grdDocumentList.Items.Refresh();
                this.grdDocumentList.SelectedItem = this.documents.FirstOrDefault();

                this.ButtonSeparieren.Content = "PDF separieren";
                this.Separiert = false;
                this.ButtonSeparieren.IsEnabled = true;
                // Adding documents and drag-and-drop are allowed again only after the reset.
                this.buttonDocumentAdd.IsEnabled = true;
                this.AllowDrop = true;
                SetUiApplyEinschreiben();
                AutoSizeDocumentList();

                return;
            }

            if (this.pdfFiles.Count == 0)
            {
                MessageBox.Show("Kein Dokument geladen.", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.ButtonSeparieren.IsEnabled = true;
                return;
            }

            //Anhang bei jeden Dokument Anfügen Prüfen
            if (this.currentDocument.Attachments.Count > 0)
            {
                //fragt ob die Anhänge an alle Doumente geheftet werden sollen
                if (MessageBoxResult.Yes == MessageBox.Show("Sollen die Anhänge an jedes Dokument angefügt werden?", "Hinweis", MessageBoxButton.YesNo, MessageBoxImage.Question))
                {
                    // The question is asked, and setAnhangAll called, only when the current
                    // document has attachments; otherwise sep keeps its earlier choice.
                    sep.setAnhangAll(true);
                }
                else
                {
                    sep.setAnhangAll(false);
                }
            }

            // Korrekturangaben Ende
            switch (sep.CheckedCurrent)
            {
                // IEEERemainder returns 0 only when the page count divides evenly: 12 pages by 4
                // gives 0 and proceeds silently, while 10 by 3 gives 1 and asks. Any answer other
                // than No continues; No re-enables the button and stops.
                case Entities.Separator.Separationswahl.Seitenanzahl:
                    //prüft ob, wenn eine "Seitenanzahl" gewählt wurde, dieses auch gerade sind oder ob dadurch Seiten im PDF nicht weiterverarbeitet werden.
                    if (Math.IEEERemainder(this.pdfViewerDocument.Document.Pages.Count, sep.CheckedCount) == 0 ||
                        MessageBoxResult.No != MessageBox.Show("Die Separation durch die angegebene Zahl enthält ein Rest.\nDas letzte Dokument wird weniger Seiten enthalten. \nSeparation trotzdem durchführen?", "Achtung!", MessageBoxButton.YesNo, MessageBoxImage.Exclamation))
                    {
                        break;
                    }
                    else
                    {
                        this.ButtonSeparieren.IsEnabled = true;
                        return;
                    }

                // Only empty text is rejected. Kinds without a case here, including none, go on to
                // separation without any check.
                case Entities.Separator.Separationswahl.Schlüsselwort_Anfang:
                case Entities.Separator.Separationswahl.Schlüsselwort_Ende:
                    //prüft ob bei "Schlüsselwort auf der ersten Seite" oder "Schlüsselwort auf der letzen Seite" das Feld leer gelassen wurde.
                    if (schluesselWortEingabe.Text == "")
                    {
                        MessageBox.Show("Zu suchendes Schlüsselwort wurde nicht angegeben.", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        this.ButtonSeparieren.IsEnabled = true;
                        return;
                    }
                    else
                    {
                        break;
                    }
            }

            Entities.Pdf overlay = null;
            bool overlayAllPages = false;

            // An overlay is passed only when overlays are active, and overlayAllPages is true only
            // for the exact mode value "allPages".
            if (Client.Properties.Settings.Default.OverlayActive)
            {
                overlay = this.overlayPdf;
                if (Client.Properties.Settings.Default.OverlayModus == "allPages")
                {
                    overlayAllPages = true;
                }
            }

            //separiert das PDF
            List<Businesslogic.Document> docs = sep.Separation(
                                            this.pdfViewerDocument.Document, 
                                            this.pdfFiles, 
                                            this.currentDocument,
                                            this.currentUserInfo,
                                            this.currentOutputInfo,
                                            this.coreSystemInfo,
                                            overlay, 
                                            overlayAllPages);

            // A null result leaves the current documents untouched; the button is still re-enabled
            // and the layout refreshed below.
            if (docs != null)
            {
                this.AttachmentClearView();
                this.DocumentClearView();

                // Each old document is unloaded before the list is cleared and replaced by sep's
                // output.
                foreach (Businesslogic.Document d in this.documents)
                {
                    d.Unload();
                }

                this.documentMaxId = 0;
                this.documents.Clear();

                this.grdDocumentList.ItemsSource = null;
                this.grdAttachmentList.ItemsSource = null;

                this.currentDocument = null;
                this.currentAttachment = null;

                this.documents = docs;

                // documentMaxId restarts from the number of new documents, e.g. 5 after splitting
                // into 5 letters.
                this.documentMaxId = this.documents.Count;

                this.grdDocumentList.ItemsSource = this.documents;

                // Drawings on the document canvas belong to the old view and are removed.
                rCanvasDocument.Children.Clear();

                DocumentsUpdateBzl(false);
                DocumentsUpdatePrices();

                this.grdDocumentList.Items.Refresh();
                // With an empty result list FirstOrDefault gives null and nothing is selected.
                this.grdDocumentList.SelectedItem = this.documents.FirstOrDefault();

                this.ButtonSeparieren.Content = "Separation zurücksetzen";
                this.Separiert = true;
                // While separated, adding documents and drag-and-drop are blocked, so the list
                // stays this separation's output until it is reset.
                this.buttonDocumentAdd.IsEnabled = false;
                this.AllowDrop = false;
            }

            this.ButtonSeparieren.IsEnabled = true;
            SetUiApplyEinschreiben();
            AutoSizeDocumentList();
        }

        private void ButtonSaveSettings_Click(object sender, RoutedEventArgs e)
        {
            // Saves the current state of sep under the typed name; empty names and the two
            // reserved entry names are rejected.
            string namen = namenEingabe.Text;

            if (namen == "")
            {
                MessageBox.Show("Bitte geben Sie einen eindeutigen Namen ein.");

                return;
            }
            
            if ((namen == this.disableSetting) || (namen == this.newSetting))
            {
                MessageBox.Show("Dieser Name ist vom System vergeben.\nBitte wählen Sie einen anderen Namen.", "Achtung!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // A name found at index 1 or later counts as existing and is overwritten only after
            // confirmation; a match at index 0, or no match, saves without asking. settingsChanged
            // is set only when a save actually happens.
            if (comboBoxListeSettings.Items.IndexOf(namen) >= 1)
            {
                //fragt ob ein Überschreiben erwünscht ist
                if (MessageBoxResult.Yes == MessageBox.Show("Wollen Sie die Separationseinstellung in \"" + namen + "\" überschreiben?",
                    "Hinweis", MessageBoxButton.YesNo, MessageBoxImage.Exclamation))
                {
                    sep.SaveSetting(comboBoxListeSettings, namen);
                    this.settingsChanged = true;
                }
                else
                {
                    return;
                }
            }
            else
            {
                sep.SaveSetting(comboBoxListeSettings, namen);
                this.settingsChanged = true;
            }
        }

        private void ButtonDeleteSettings_Click(object sender, RoutedEventArgs e)
        {
            // Deletes the selected saved setting after confirmation; the reserved entries are
            // refused and a null selection does nothing.
            if (comboBoxListeSettings.SelectedItem == null)
            {
                return;
            }

            string name = comboBoxListeSettings.SelectedItem.ToString();

            if ((name == this.disableSetting) || (name == this.newSetting))
            {
                MessageBox.Show("Diese Auswahl kann nicht gelöscht werden.\nBitte wählen Sie eine selbsterstellte Einstellung aus.", "Hinweis!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            //fragt, ob die gespeicherten Werte wirklich gelöscht werden sollen
            if (MessageBoxResult.Yes == MessageBox.Show("Wollen Sie die gespeicherten Werte von: \" " + name + " \" wirklich löschen.",
                "Achtung!", MessageBoxButton.YesNo, MessageBoxImage.Exclamation))
            {
                sep.DeleteSetting(comboBoxListeSettings, name);
                this.settingsChanged = true;
            }
        }

        private void ButtonAnzeigeSettings_Click(object sender, RoutedEventArgs e)
        {
            // prüft, ob die Einstellungsmöglichkeit angezeigt werden (true) oder ausgeblendet (false) werden soll.
            if (!SeparationAnzeigen)
            {
                ButtonAnzeigeSettings.Content = "Details ausblenden";
                ButtonAnzeigeSettings.Background = System.Windows.Media.Brushes.LightGray;
                ButtonAnzeigeSettings.Opacity = 0.5;
                SeparationAnzeigen = true;

                grdPdfSeparatorDefintionEinstellungen.Visibility = Visibility.Visible;
                switch (sep.CheckedCurrent)
                {
                    case Entities.Separator.Separationswahl.keine:
                        grdPdfSeparatorOptionfesteSeitenzahl.Visibility = Visibility.Hidden;
                        grdPdfSeparatorOptionRechteck.Visibility = Visibility.Hidden;
                        grdPdfSeparatorOptionSchluesselwort.Visibility = Visibility.Hidden;

                        rCanvasDocument.Children.Clear();
                        break;
                    case Entities.Separator.Separationswahl.Seitenanzahl:
                        grdPdfSeparatorOptionfesteSeitenzahl.Visibility = Visibility.Visible;
                        grdPdfSeparatorOptionRechteck.Visibility = Visibility.Hidden;
                        grdPdfSeparatorOptionSchluesselwort.Visibility = Visibility.Hidden;
                        seitenzahlEingabe.Value = sep.CheckedCount;

                        rCanvasDocument.Children.Clear();
                        break;
                    case Entities.Separator.Separationswahl.Schlüsselwort_Anfang:
                    case Entities.Separator.Separationswahl.Schlüsselwort_Ende:
                        grdPdfSeparatorOptionfesteSeitenzahl.Visibility = Visibility.Hidden;
                        grdPdfSeparatorOptionRechteck.Visibility = Visibility.Visible;
                        grdPdfSeparatorOptionSchluesselwort.Visibility = Visibility.Visible;

                        sep.DrawRectangle(this.currentDocument, this.currentAttachment, false);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                ButtonAnzeigeSettings.Content = "Details einblenden";
                SeparationAnzeigen = false;
                ButtonAnzeigeSettings.Opacity = 100;
                ButtonAnzeigeSettings.Background = System.Windows.Media.Brushes.WhiteSmoke;

                grdPdfSeparatorOptionfesteSeitenzahl.Visibility = Visibility.Hidden;
                grdPdfSeparatorOptionRechteck.Visibility = Visibility.Hidden;
                grdPdfSeparatorOptionSchluesselwort.Visibility = Visibility.Hidden;

                grdPdfSeparatorDefintionEinstellungen.Visibility = Visibility.Hidden;
            }
        }

        private void seitenzahlEingabe_ValueChanged(object sender, ControlLib.ValueChangedEventArgs e)
        {
            if (sep == null)
            {
                return;
            }
            // Every change is pushed into sep at once, so a separation started afterwards uses it
            // without a separate save.
            sep.SetCounterDoc((int)seitenzahlEingabe.Value);
        }

        private void SchlüsselwortEingabe_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sep == null)
            {
                return;
            }
            // Likewise, every text change updates sep's keyword straight away.
            sep.setKeyWord(schluesselWortEingabe.Text);
        }

        private void ScrollViewerDocument_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Marked handled so the scroll event does not bubble on to enclosing elements.
            e.Handled = true;

            if (sep == null)
            {
                return;
            }

            // For the document view, address adjustment areas are re-added before the rectangle is
            // redrawn; the attachment handlers below skip this step.
            ResetCorrectionAreaInScrollEvents();

            sep.DrawRectangle(this.currentDocument, this.currentAttachment, this.addressAdjustmentConfigurationActive);
        }

        private void ResetCorrectionAreaInScrollEvents()
        {
            // Acts only when a document is loaded and address adjustment configuration is active.
            if (this.currentDocument != null && this.addressAdjustmentConfigurationActive)
            {
                this.AddAdjustmentAreasToDocument(this.currentDocument);
            }
        }

        private void pdfToolBarZoomExDocument_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sep == null)
            {
                return;
            }

            // A size change of the document zoom toolbar is handled exactly like a document
            // scroll.
            ResetCorrectionAreaInScrollEvents();

            sep.DrawRectangle(this.currentDocument, this.currentAttachment, this.addressAdjustmentConfigurationActive);
        }

        private void pdfViewerDocument_CurrentPageChanged(object sender, EventArgs e)
        {
            if (sep == null)
            {
                return;
            }

            // The rectangle's page is set to the page now shown before redrawing.
            sep.setRecPageNum(pdfViewerDocument.CurrentIndex);

            sep.DrawRectangle(this.currentDocument, this.currentAttachment, this.addressAdjustmentConfigurationActive);
        }

        private void ScrollViewerAttachment_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (sep == null)
            {
                return;
            }

            // Attachment scrolling, zoom and page changes redraw the same way and pass the address
            // adjustment flag, but they do not re-add adjustment areas.
            sep.DrawRectangle(this.currentDocument, this.currentAttachment, this.addressAdjustmentConfigurationActive);
        }

        private void pdfToolBarZoomExAttachment_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sep == null)
            {
                return;
            }

            sep.DrawRectangle(this.currentDocument, this.currentAttachment, this.addressAdjustmentConfigurationActive);
        }

        private void pdfViewerAttachment_CurrentPageChanged(object sender, EventArgs e)
        {
            if (sep == null)
            {
                return;
            }

            // Attachment pages are tracked apart from document pages through
            // setRecPageNumAttachment.
            sep.setRecPageNumAttachment(pdfViewerAttachment.CurrentIndex);

            sep.DrawRectangle(this.currentDocument, this.currentAttachment, this.addressAdjustmentConfigurationActive);
        }
    }
}
