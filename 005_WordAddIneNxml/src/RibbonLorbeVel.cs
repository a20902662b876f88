/*
 * Adds ribbon buttons to Word that export the active document, or each mail-merge record in a
 * chosen range, to PDF and then launch an external client program found through the registry. The
 * single-document button and the layout check each write one PDF into the user's temp folder and
 * pass its quoted path on the command line. Sending a merge works differently: it creates a
 * numbered session folder under local application data, fills it with one PDF per record plus a
 * parameter file, and starts the client with only a mode argument. Dialog choices are kept in
 * instance fields, so the dialog offers them again the next time it opens. Every failure path
 * shows a message and deletes the files it produced.
 */
using Microsoft.Office.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Word = Microsoft.Office.Interop.Word;

namespace WordAddIn_eN_xml
{
    /// <summary>
    /// Office finds the public callback methods by name over COM, so the class and these methods
    /// must stay public and COM-visible.
    /// </summary>
    [ComVisible(true)]
    public class RibbonLorbeVel : IRibbonExtensibility
    {
        IRibbonUI ribbon;
        /// <summary>
        /// Root folder for merge sends; each send gets its own numbered subfolder here, see
        /// lorbeVelSession.
        /// </summary>
        string sessionFolder;
        /// <summary>
        /// These five fields are the dialog settings remembered between openings of the send
        /// dialog; sendTo -1 means "through the last record", which the dialog turns into the
        /// record count, so after the first dialog sendTo holds a real number.
        /// </summary>
        bool colored = false;
        bool duplex  = false;
        bool sendAll = true;
        int  sendFrom = 1;
        int  sendTo   = -1;

        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        public RibbonLorbeVel()
        {
            // CreateDirectory also builds missing parent folders, so the whole path exists before
            // any session subfolder is made.
            sessionFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "lorbeVel", "SessionFolder");
            if (!Directory.Exists(sessionFolder))
            {
                Directory.CreateDirectory(sessionFolder);
            }
        }

        /// <summary>
        /// Icons for RibbonUI bereitstellen.
        /// </summary>
        /// <param name="control">Objekt, bei dem ein Image anzuzeigen ist</param>
        /// <returns>Referenz auf das Bild, welches bei diesem Objekt anzuzeigen ist</returns>
        public Bitmap GetImage(IRibbonControl control)
        {
            // Manifest resource names start with the assembly name, e.g. an assembly named X gives
            // "X.Resources.eN2_Check_48x48.png".
            Assembly resources = Assembly.GetExecutingAssembly();
            string resName = resources.GetName().Name;

            // RibbonUI Icon anhand seiner ID finden.
            switch (control.Id)
            {
                case "button_eNSenden":
                    return new Bitmap(resources.GetManifestResourceStream(resName + ".Resources.eN2_SendMail_48x48.png"));
                case "button_eNSerienbriefCheck":
                    return new Bitmap(resources.GetManifestResourceStream(resName + ".Resources.eN2_Check_48x48.png"));
                case "button_eNSerienbriefSenden":
                    return new Bitmap(resources.GetManifestResourceStream(resName + ".Resources.eN2_SendSerialMail_48x48.png"));
            }
            // Any control id not listed gets no image.
            return null;
        }


        #region IRibbonExtensibility-Member

        /// <summary>
        /// Einbinden der Ribbon-UI des Plugins als eigene Tab im lorbeVel-Ribbon.
        /// </summary>
        /// <param name="ribbonID"></param>
        /// <returns></returns>
        public string GetCustomUI(string ribbonID)
        {
            // The same XML is returned for every ribbonID; GetResourceText matches the name
            // case-insensitively and yields null if no such embedded resource exists.
            return GetResourceText("WordAddIn_eN_xml.RibbonLorbeVel.xml");
        }

        /// <summary>
        /// Steuerung des Load-Events des Ribbons zur Zuweisung IRibbonUI an die Membervariable ribbon
        /// </summary>
        /// <param name="ribbonUI"></param>
        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            // Keeps the ribbon interface that Office hands over when the UI loads.
            ribbon = ribbonUI;
        }

        #endregion

        #region Event-Handler

        /// <summary>
        /// Event Handler für Button button_eNSenden
        /// </summary>
        /// <param name="control"></param>
        public void button_eNSenden_Click(IRibbonControl control)
        {
            // Guard so that the handler does nothing if it is wired to another control id.
            if (control.Id == "button_eNSenden")
            {
                Word.Document doc = Globals.ThisAddIn.Application.ActiveDocument;
                // Fixed temp name per document base name, e.g. "Angebot.docx" gives
                // "Angebot.lorbevel_temp.pdf" in the temp folder; a later export of a document
                // with the same base name overwrites it.
                string filename   = Path.Combine(Path.GetTempPath(), GetDocBaseName(doc.Name) + ".lorbevel_temp.pdf");

                // Word-Dokument als PDF im Temp-Ordner des Anwenders zwischenspeichern.
                object missingValue = System.Type.Missing;
                // Exports the whole document at print quality without opening the result; ref
                // missingValue fills the last optional COM parameter.
                doc.ExportAsFixedFormat(filename, Word.WdExportFormat.wdExportFormatPDF, false, Word.WdExportOptimizeFor.wdExportOptimizeForPrint,
                                        Word.WdExportRange.wdExportAllDocument, 1, 1, Word.WdExportItem.wdExportDocumentContent, false, true,
                                        Word.WdExportCreateBookmarks.wdExportCreateNoBookmarks, true, true, true, ref missingValue);

                // Den lorbeVel Client starten.
                Process clientProcess = new Process();
                try
                {
                    // May be null or a path that does not exist; both end in the error branch
                    // because File.Exists is false for them.
                    clientProcess.StartInfo.FileName = GetClientFilename();

                    // Existiert der Client?
                    if (File.Exists(clientProcess.StartInfo.FileName))
                    {
                        // Quoted so that a path with spaces arrives as one argument.
                        clientProcess.StartInfo.Arguments = "\"" + filename + "\"";

                        // Start returns false when no new process resource was started; that is
                        // handled like a failed launch.
                        if (!clientProcess.Start())
                        {
                            ClientStartError(filename);
                        }
                    }
                    else
                    {
                        ClientStartError(filename);
                    }
                }
                catch
                {
                    // Any exception from the lookup or the launch ends here and the temp PDF is
                    // deleted; after a successful start the PDF is left in place for the client.
                    ClientStartError(filename);
                }
                finally
                {
                    clientProcess.Dispose();
                }
            }
        }

        /// <summary>
        /// eventhandler für die Buttons der serienbriefe
        /// </summary>
        /// <param name="control"></param>
        public void button_eNSerienbrief_Click(IRibbonControl control)
        {
            // Both merge buttons share this callback and are told apart by control id; unknown ids
            // are ignored.
            switch (control.Id)
            {
                case "button_eNSerienbriefCheck":
                    VerifyLayout();
                    break;
                case "button_eNSerienbriefSenden":
                    SerienBriefSend();
                    break;
                default:
                    break;
            }
        }

        #endregion
        
        #region Private Methods

        /// <summary>
        /// Zeigt den in Temp gespeicherten Seriendruck im lorbeVel Client an, um das Layout hierzu prüfen zu können.
        /// </summary>
        private void VerifyLayout()
        {
            Word.Document doc = Globals.ThisAddIn.Application.ActiveDocument;
            // Only Word mail-merge main documents can be checked; a plain document stops here with
            // a message.
            if (!DocIsMailMerge(doc))
            {
                MessageBox.Show("Kein Seriendruck Hauptdokument vorhanden.");
                return;
            }

            // The export and launch below run only when the notice returns OK.
            if (DialogResult.OK == MessageBox.Show("Der aktuelle Datensatz wird an den lorbeVel Client übergeben." + Environment.NewLine + Environment.NewLine +
                                                   "Falls der lorbeVel Client Fehler meldet, muss der Brief entsprechend angepasst werden, bevor er " + 
                                                   "als Serienbrief versendet werden kann." + Environment.NewLine + Environment.NewLine +
                                                   "Bitte schließen Sie zum Abschluss der Layoutprüfung den lorbeVel Client.",
                                                   "lorbeVel Serienbrief: Layout prüfen", MessageBoxButtons.OK))
            {
                // Alte Feldcodes-Ansicht merken.
                int viewMailMergeFieldCodes = doc.MailMerge.ViewMailMergeFieldCodes;
                // Bei der Prüfung soll der eigentliche Inhalt angezeigt werden.
                doc.MailMerge.ViewMailMergeFieldCodes = (int)Word.WdMailMergeFieldView.wdNormalFieldView;

                // Sinnvollen Dateinamen generieren und Seriendruck als PDF im Temp-Verzeichnis des Anwenders merken.
                string filename = Path.Combine(Path.GetTempPath(), GetDocBaseName(doc.Name) + ".lorbevel_temp.pdf");
                object missingValue = System.Type.Missing;
                // Because normal field view is set just above, the PDF shows the data of the
                // currently active record instead of field codes.
                doc.ExportAsFixedFormat(filename, Word.WdExportFormat.wdExportFormatPDF, false, Word.WdExportOptimizeFor.wdExportOptimizeForPrint,
                                        Word.WdExportRange.wdExportAllDocument, 1, 1, Word.WdExportItem.wdExportDocumentContent, false, true,
                                        Word.WdExportCreateBookmarks.wdExportCreateNoBookmarks, true, true, true, ref missingValue);
                
                // Den lorbeVel Client starten.
                Process clientProcess = new Process();
                try
                {
                    clientProcess.StartInfo.FileName = GetClientFilename();

                    // Existiert der Client?
                    if (File.Exists(clientProcess.StartInfo.FileName))
                    {
                        // The mode follows the quoted path, so the client receives the file and
                        // the mode as two separate arguments.
                        clientProcess.StartInfo.Arguments = "\"" + filename + "\" MODUS=VALIDATE";
                        if (!clientProcess.Start())
                        {
                            ClientStartError(filename);
                        }
                    }
                    else
                    {
                        ClientStartError(filename);
                    }
                }
                catch
                {
                    ClientStartError(filename);
                }
                finally
                {
                    clientProcess.Dispose();
                }

                // Restores the user's field-code view right after the launch, because
                // Process.Start does not wait for the client; this line runs on both success and
                // failure, since the catch does not rethrow.
                doc.MailMerge.ViewMailMergeFieldCodes = viewMailMergeFieldCodes;
            }
        }


        /// <summary>
        /// Generiert die PDFs für den Serienbrief die vom lorbeVel Client erwartet werden und blendet auf Wunsch den Serienbrief-Dialog ein.
        /// </summary>
        private void SerienBriefSend()
        {
            Word.Document doc = Globals.ThisAddIn.Application.ActiveDocument;
            // Same check as for the layout check: without a merge main document neither the dialog
            // nor any export happens.
            if (!DocIsMailMerge(doc))
            {
                MessageBox.Show("Kein Seriendruck Hauptdokument vorhanden.");
                return;
            }

            // Serienbrief-Dialog anzeigen.
            using (SerienBriefSendDialog dlg = new SerienBriefSendDialog(colored, duplex, sendAll, sendFrom, sendTo))
            {
                // The dialog is modal; the settings below are read back no matter which button
                // closed it, so even a cancelled dialog updates the remembered values.
                dlg.ShowDialog();
                
                // Dialog beendet, gesetzte Parameter auslesen.
                colored = dlg.GetColored();
                duplex  = dlg.GetDuplex();
                sendAll = dlg.GetSendAll();
                sendFrom = dlg.GetFrom();
                // sendTo now holds a concrete record number, because the dialog replaced -1 with
                // the record count.
                sendTo   = dlg.GetTo();
                
                // Nur bei gewähltem Versand fortfahren.
                if (dlg.GetAction() == SerienBriefSendDialog.Action.Send)
                {
                    // Session-Verzeichnis anlegen.
                    lorbeVelSession newSession = new lorbeVelSession(sessionFolder, GetDocBaseName(doc.Name));
                    // The session folder could not be created, either because all candidate names
                    // were taken or because CreateDirectory failed; Remove does nothing for such
                    // an invalid session.
                    if (!newSession.IsValid)
                    {
                        ClientStartError(newSession, "Die Seriendruckdokumente konnten nicht erstellt werden.");
                        return;
                    }

                    // Alle Serienbriefe gemäß Wunsch in PDFs speichern.
                    int filesCount = CreatePdfFiles(doc, newSession);
                    // CreatePdfFiles returns -1 for a non-merge document and 0 when the jump to
                    // the first wanted record fails or nothing is in range; all of these take the
                    // else branch, which removes the session.
                    if (filesCount > 0)
                    {
                        if (MessageBox.Show(filesCount.ToString() + " Dokumente für Versand vorbereitet, jetzt versenden?",
                                            "lorbeVel Serienbriefversand", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            // die Parameter in eine Datei im Zielordner schreiben, die der lorbeVel Client einlesen kann.
                            if (WriteParams(newSession))
                            {
                                // On success the session folder with its PDFs and parameter file
                                // is kept; it is removed only on failure or when the user
                                // declines.
                                if (!StartClient())
                                {
                                    // This overload removes the session's files and folder after
                                    // the message.
                                    ClientStartError(newSession);
                                    return;
                                }
                            }
                            else
                            {
                                // Without the parameter file the client is not started, and the
                                // PDFs are removed together with the session.
                                ClientStartError(newSession, "Die Seriendruckparameter konnten nicht geschrieben werden.");
                                return;
                            }
                        }
                        else
                        {
                            // Session löschen.
                            newSession.Remove();
                        }
                    }
                    else
                    {
                        // Reached also for the -1 result, although the merge check above already
                        // excludes it.
                        MessageBox.Show("Im angegebenen Bereich wurden keine Dokumente gefunden.", "lorbeVel Serienbriefversand", MessageBoxButtons.OK);
                        // Session löschen.
                        newSession.Remove();
                    }
                }
            }
        }

        /// <summary>
        /// Prüfen ob aktives Dokument ein Seriendruck Hauptdokument ist
        /// </summary>
        /// <param name="doc">aktives Word Dokument</param>
        /// <returns>true wenn Seriendrucktyp ungleich wdNotAMergeDocument</returns>
        private static bool DocIsMailMerge(Word.Document doc)
        {
            // Every main document type other than wdNotAMergeDocument counts as a merge, for
            // example letters or labels.
            if (doc.MailMerge.MainDocumentType == Word.WdMailMergeMainDocType.wdNotAMergeDocument)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Exportiert pro Datensatz des Seriendrucks im gewünschten Bereich ein PDF in das Session-Verzeichnis.
        /// </summary>
        /// <param name="doc">das als wdMainDocument markierte Word Dokument</param>
        /// <param name="newSession">Session, in deren Verzeichnis die PDFs abgelegt werden</param>
        /// <returns>Anzahl der gefundenen auszugebenden Briefköpfe/Dokumente</returns>
        private int CreatePdfFiles(Word.Document doc, lorbeVelSession newSession)
        {
            // -1 marks a non-merge document, as distinct from 0, which means no exported records.
            if (!DocIsMailMerge(doc))
            {
                return -1;
            }
            
            // Aufruf aus Session-Dialog: Dialog-Entscheidung in Datenbankeinträge umsetzen.
            if (sendAll)
            {
                // Applies the dialog's range to the data source; FirstRecord and LastRecord then
                // drive the jump and the loop below, e.g. sendAll false with from 3 and to 5 gives
                // First 3 and Last 5.
                doc.MailMerge.DataSource.FirstRecord = 1;
                doc.MailMerge.DataSource.LastRecord  = doc.MailMerge.DataSource.RecordCount;
            }
            else
            {
                doc.MailMerge.DataSource.FirstRecord = sendFrom;
                doc.MailMerge.DataSource.LastRecord  = sendTo;
            }

            // Alte Feldcodes-Ansicht merken.
            int viewMailMergeFieldCodes = doc.MailMerge.ViewMailMergeFieldCodes;
            // Bei der Prüfung soll der eigentlich Inhalt angezeigt werden.
            doc.MailMerge.ViewMailMergeFieldCodes = (int)Word.WdMailMergeFieldView.wdNormalFieldView;

            // Alte Einstellung Datensätze
            int activeRecord = Convert.ToInt32(doc.MailMerge.DataSource.ActiveRecord.ToString());

            // Auf erste Brief setzen.
            doc.MailMerge.DataSource.ActiveRecord = Word.WdMailMergeActiveRecord.wdFirstRecord;

            // Falls nicht gewollt, bis zum ersten Brief springen.
            if (doc.MailMerge.DataSource.FirstRecord > 1)
            {
                // Needed only when the range does not start at record 1, since the line above
                // already made record 1 active.
                try
                {
                    // A record number makes that record active, e.g. FirstRecord 3 makes record 3
                    // active; if Word rejects the number, the view and the record are restored, 0
                    // is returned and the caller reports that no documents were found.
                    doc.MailMerge.DataSource.ActiveRecord = (Word.WdMailMergeActiveRecord)doc.MailMerge.DataSource.FirstRecord;
                }
                catch (Exception)
                {
                    doc.MailMerge.ViewMailMergeFieldCodes = viewMailMergeFieldCodes;
                    doc.MailMerge.DataSource.ActiveRecord = (Word.WdMailMergeActiveRecord)activeRecord;
                    return 0;
                }
            }

            // Brief-PDFs in Session-Verzeichnis erzeugen
            int currentRecord;
            // Counts the exported PDFs; this is the return value.
            int recordsCount = 0;
            // Example after a jump to record 2 with LastRecord 4: records 2, 3 and 4 are exported,
            // the while test 4 < 4 ends the loop, and the result is 3.
            do
            {
                // The record number is read through its string form, because an enum value without
                // a name formats as its digits, which Convert turns back into an int.
                currentRecord = Convert.ToInt32(doc.MailMerge.DataSource.ActiveRecord.ToString());
                // Abbrechen falls gewollte Grenze erreicht ist.
                if (currentRecord > doc.MailMerge.DataSource.LastRecord)
                {
                    // Stops before exporting any record that lies past LastRecord.
                    break;
                }
                
                // Records before FirstRecord are skipped without an export but are still stepped
                // over.
                if (currentRecord >= doc.MailMerge.DataSource.FirstRecord)
                {
                    // Dokument exportieren.
                    string filename = Path.Combine(newSession.FullPath, GetDocBaseName(doc.Name) + "." + currentRecord.ToString("000000") + ".pdf");
                    object missingValue = System.Type.Missing;
                    // The normal field view set above makes each export show the merged data of
                    // the active record.
                    doc.ExportAsFixedFormat(filename, Word.WdExportFormat.wdExportFormatPDF, false, Word.WdExportOptimizeFor.wdExportOptimizeForPrint,
                                            Word.WdExportRange.wdExportAllDocument, 1, 1, Word.WdExportItem.wdExportDocumentContent, false, true,
                                            Word.WdExportCreateBookmarks.wdExportCreateNoBookmarks, true, true, true, ref missingValue);

                    // Anzahl der Serienbriefe um den gerade erzeugten erhöhen.
                    recordsCount++;
                }

                // Stepping past the last data record throws; that also ends the loop.
                try
                {
                    doc.MailMerge.DataSource.ActiveRecord = Word.WdMailMergeActiveRecord.wdNextRecord;
                }
                catch (Exception)
                {
                    break;
                }

            } while (currentRecord < doc.MailMerge.DataSource.LastRecord);

            // Alte Einstellungen wieder setzen.
            doc.MailMerge.ViewMailMergeFieldCodes = viewMailMergeFieldCodes;
            // Serienbriefdatensätze zurücksetzen.
            doc.MailMerge.DataSource.ActiveRecord = (Word.WdMailMergeActiveRecord)activeRecord;
            // By now the field view and the record shown before the call have been restored, the
            // record by its number as in the jump; the count covers only the exported records.
            return recordsCount;
        }

        /// <summary>
        /// Schreibt eine Datei mit den gewünschten Parametern in den Session-Ordner.
        /// </summary>
        /// <param name="session">lorbeVelSession Instanz</param>
        /// <returns>success</returns>
        private bool WriteParams(lorbeVelSession session)
        {
            // Adds one line per enabled option; with both options off, the file is still written,
            // empty, so it exists in every session that reaches this step.
            List<string> paramList = new List<string>();
            if (colored)
            {
                paramList.Add("COLOR=TRUE");
            }
            if (duplex)
            {
                paramList.Add("DUPLEX=TRUE");
            }

            try
            {
                // WriteAllLines overwrites any existing file; any exception turns into false, and
                // the caller then removes the session.
                File.WriteAllLines(Path.Combine(session.FullPath, "parameter.txt"), paramList);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Startet den lorbeVel Client mit MODUS=AUTO.
        /// </summary>
        /// <returns>success</returns>
        private bool StartClient()
        {
            // Den lorbeVel Client starten.
            Process clientProcess = new Process();
            try
            {
                clientProcess.StartInfo.FileName = GetClientFilename();
                // A null path from the lookup fails here, before the existence check.
                if (string.IsNullOrEmpty(clientProcess.StartInfo.FileName))
                {
                    return false;
                }

                // Existiert der Client?
                if (File.Exists(clientProcess.StartInfo.FileName))
                {
                    // No file or folder path is passed; the only argument is the mode.
                    clientProcess.StartInfo.Arguments = "MODUS=AUTO";

                    if (!clientProcess.Start())
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                clientProcess.Dispose();
            }

            return true;
        }


        /// <summary>
        /// Version für Aufruf mit Dateinamen
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="message"></param>
        private void ClientStartError(string filename, string message = "Der Client konnte nicht gestartet werden.")
        {
            // The message is shown first, then the temp PDF is deleted; deletion errors are
            // ignored, and a null filename means only the message is shown.
            MessageBox.Show(message);
            if (filename != null)
            {
                try
                {
                    File.Delete(filename);
                }
                catch{ }
            }
        }

        /// <summary>
        /// Version für Aufruf mit Session-Instanz (es wird die Session gelöscht)
        /// </summary>
        /// <param name="session">die lorbeVelSession Instanz</param>
        private void ClientStartError(lorbeVelSession session, string message = "Der Client konnte nicht gestartet werden.")
        {
            // Remove deletes the session's files and folder, and does nothing for an invalid
            // session.
            MessageBox.Show(message);
            if (session != null)
            {
                session.Remove();
            }
        }

        /// <summary>
        /// Pfad und Dateiname des zu startenden lorbeVel Clients abholen.
        /// </summary>
        /// <returns></returns>
        private string GetClientFilename()
        {
            // Stays null if every lookup throws; callers check the result with File.Exists or
            // IsNullOrEmpty.
            string filename = null;

            try
            {
                // Registry.GetValue returns null when the key is missing, so ToString throws and
                // the outer catch swallows it; a missing value yields the default "", and
                // Path.Combine then gives just "Client.exe".
                filename = Path.Combine(Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\lorbeVel\lorbeVel E-POST Client", "ClientPath", "").ToString(), "Client.exe");
                // Lookup order is the current-user key first, then machine-wide keys under two
                // client names; each later step runs only while no existing Client.exe has been
                // found.
                if (!File.Exists(filename))
                {
                    try
                    {
                        filename = Path.Combine(Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\lorbeVel\lorbeVel digiBrief Client", "ClientPath", "").ToString(), "Client.exe");
                    }
                    catch { }
                }
            }
            catch { }

            // Also reached when the current-user lookup threw, because filename is then still null
            // and File.Exists(null) is false.
            if (!File.Exists(filename))
            {
                try
                {
                    filename = Path.Combine(Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\lorbeVel\lorbeVel E-POST Client", "ClientPath", "").ToString(), "Client.exe");
                }
                catch { }
                // Falls back to the second machine-wide key only if the first did not point to an
                // existing Client.exe.
                if (!File.Exists(filename))
                {
                    try
                    {
                        filename = Path.Combine(Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\lorbeVel\lorbeVel digiBrief Client", "ClientPath", "").ToString(), "Client.exe");
                    }
                    catch { }
                }
            }
            // May be a path that does not exist; callers check it before starting the process.
            return filename;
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Resourcen-Textdatei laden.
        /// </summary>
        /// <param name="resourceName">Name der Resource</param>
        /// <returns></returns>
        private static string GetResourceText(string resourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                // Exact comparison, ignoring case, against every embedded resource name.
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            // null when no resource name matches.
            return null;
        }


        /// <summary>
        /// Basisname ohne die letzte Extension abholen.
        /// </summary>
        /// <param name="docName">full qualified name of document</param>
        /// <returns>document name without last extension</returns>
        private string GetDocBaseName(string docName)
        {
            // A fallback name keeps temp and session file names from being empty.
            if (string.IsNullOrEmpty(docName))
            {
                return "some_word_document";
            }
            // Only the last dot counts, e.g. "Brief.v2.docx" gives "Brief.v2"; a name without a
            // dot is returned unchanged.
            int last = docName.LastIndexOf(".");
            if (last < 0)
            {
                return docName;
            }

            return docName.Substring(0, last);
        }

        #endregion

        /// <summary>
        /// Interne Session Klasse zur Kapselung der nötigen Dateioperationen bzw. Prüfung ob der zur Session zuständige Ordner noch verfügbar ist.
        /// </summary>
        private class lorbeVelSession
        {
            /// <summary>
            /// Set by the constructor to the last candidate folder it tried.
            /// </summary>
            public string FullPath { get; private set; }
            /// <summary>
            /// true only after the constructor has created the folder; Remove clears it once the
            /// folder is deleted.
            /// </summary>
            public bool IsValid   { get; private set; }


            /// <summary>
            /// The folder name is "ENS", a six-digit counter, "_" and the document base name; the
            /// counter starts at 1 and rises until a name is free, e.g. if ENS000001_Brief exists,
            /// ENS000002_Brief is used.
            /// </summary>
            public lorbeVelSession(string folder, string name)
            {
                int i = 0;
                IsValid = false;
                do
                {
                    i++;
                    // Trim on the full path removes only leading and trailing whitespace.
                    FullPath = Path.Combine(folder, "ENS" + i.ToString("000000") + "_" + name).Trim();
                }
                while (Directory.Exists(FullPath) && i < 1000000);
                // After 1,000,000 taken names the last candidate still exists, so no folder is
                // made and IsValid stays false.
                if (!Directory.Exists(FullPath))
                {
                    try
                    {
                        // A failed creation is swallowed and leaves IsValid false for the caller
                        // to report.
                        Directory.CreateDirectory(FullPath);
                        IsValid = true;
                    }
                    catch
                    {
                    }
                }
            }

            /// <summary>
            /// Deletes the files directly inside the folder, then the folder itself, ignoring each
            /// failure; Directory.Delete without recursion throws if anything remains, and IsValid
            /// then stays true.
            /// </summary>
            public void Remove()
            {
                // An invalid session never created a folder here, so there is nothing to remove.
                if (!IsValid)
                {
                    return;
                }

                if (Directory.Exists(FullPath))
                {
                    // Files im Ordner löschen
                    string[] files = Directory.GetFiles(FullPath);
                    foreach(string filename in files)
                    {
                        try
                        {
                            File.Delete(filename);
                        }
                        catch
                        { }
                    }

                    // Sessionverzeichnis löschen.
                    try
                    {
                        Directory.Delete(FullPath);
                        IsValid = false;
                    }
                    catch { }
                }
            }
        }
    }
}
