/*
 * Turns dropped or chosen PDF files into letter documents or shared attachments in the main
 * window, and keeps the move-content and overlay (letterhead) processing steps in line with the
 * application settings. The loaders follow one path: PdfOpen, rejection checks, PdfProcess, then
 * DocumentCreate or AddAttachment. After that come the processing-step setup, address handling,
 * validation and DocumentProcess, and finally a refresh of prices and grids. The methods share the
 * documents list, pdfFiles, currentDocument, currentAttachment and overlayPdf, and read most
 * switches from Properties.Settings.Default. A processing step must be registered on a document
 * before DocumentProcess runs, because that call applies the steps the document holds. The file
 * also writes sent or failed letters with an XML report, imports proxy settings from a
 * machine-wide XML file, checks for an expired password and fetches predicted prices.
 */
namespace Client
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Xml;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Strips every attachment from every document, then unloads the attachment PDFs and drops
        /// them from pdfFiles. The PDF ids are gathered while the documents are emptied, so by the
        /// time a PDF is unloaded no document in the list still lists it as an attachment.
        /// </summary>
        private void AttachmentRemoveAll()
        {
            List<int> pdfIds = new List<int>();
            foreach (var d in this.documents)
            {
                // Documents without attachments are skipped, so their cached prices and validation
                // state stay untouched.
                if (d.Attachments.Count > 0)
                {
                    foreach (Entities.Attachment a in d.Attachments)
                    {
                        // The same PdfId is added once per document holding it, because
                        // LoadPdfFilesAsAttachments attaches one Pdf object to every document.
                        pdfIds.Add(a.PdfId);
                    }
                    d.RemoveAllAttachments();
                    // The cached predicted prices were computed with the old attachment set, so
                    // they are cleared and the PDF is validated again without attachments.
                    d.ClearDocumentPredictedPrices();
                    d.ValidatePdf(false);
                }
            }
            // Distinct collapses the repeated ids, so each shared PDF is unloaded only once even
            // when, for example, three documents carried it.
            foreach (int pdfId in pdfIds.Distinct())
            {
                // Each matching Pdf is unloaded before RemoveAll, because after removal the list
                // no longer holds a reference that could be unloaded.
                foreach(Entities.Pdf pdf in pdfFiles.Where(p => p.Id == pdfId))
                {
                    pdf.Unload();
                }
                pdfFiles.RemoveAll(p => p.Id == pdfId);
            }
            // The attachment list is resized after it has become empty.
            this.AutoSizeAttachmentList();
        }

        /// <summary>
        /// Shows an attachment's PDF bytes in the attachment viewer, fitted to the view and
        /// scrolled to page index 0. The viewer is closed first, so a null attachment or one
        /// without PdfContent leaves it blank instead of still showing the previous attachment.
        /// </summary>
        private void AttachmentShow(Entities.Attachment attachment)
        {
            this.pdfViewerAttachment.CloseDocument();
            if (attachment == null)
            {
                return;
            }
            if (attachment.PdfContent == null)
            {
                return;
            }

            // Any failure while loading, sizing or scrolling is swallowed. The viewer then stays
            // closed or shows whatever part of the load had succeeded.
            try
            {
                this.pdfViewerAttachment.LoadDocument(attachment.PdfContent, null);
                this.pdfViewerAttachment.SizeMode = Patagames.Pdf.Net.Controls.Wpf.SizeModes.BestFit;
                this.pdfViewerAttachment.ScrollToPage(0);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Makes an attachment current and shows it. A null attachment, or the one that is already
        /// current, returns early, so clicking the same row again does not reload the viewer.
        /// </summary>
        private void AttachmentSelect(Entities.Attachment attachment)
        {
            // Check if the selected attachment is empty.
            if (attachment == null)
            {
                return;
            }
            // Check if the selected attachment is the current selected.
            if (attachment == this.currentAttachment)
            {
                return;
            }

            // Remember the new selected attachment.
            this.currentAttachment = attachment;

            // Show  the selected attachment.
            this.AttachmentShow(attachment);

            // check if tab switching.
            if (this.dontChangeTab)
            {
                // dontChangeTab is a one-shot flag: it is consumed here, so only this selection
                // keeps the current tab, and the next selection switches to the attachment tab
                // again.
                this.dontChangeTab = false;
            }
            else
            {
                // Display the PDF tab with the selected attachment.
                this.tabViewers.SelectedItem = this.tabItemAttachment;
            }
        }

        /// <summary>
        /// Only closes the viewer. currentAttachment is left unchanged, so AttachmentSelect with
        /// that same attachment still returns early afterwards.
        /// </summary>
        private void AttachmentClearView()
        {
            this.pdfViewerAttachment.CloseDocument();
        }

        /// <summary>
        /// Copies the move-content settings into the controls; the settings are the source, and the
        /// controls only mirror them. The offsets are in millimetres and their sign picks the
        /// direction text: an HOffset of -3 yields "3mm nach links", and a VOffset of 2 yields "2mm
        /// nach unten".
        /// </summary>
        private void MoveContentUpdateUi()
        {
            // Check if the settings variable differs from the modus checkbox
            if (Client.Properties.Settings.Default.MoveContentActive != this.checkBoxMoveContent.IsChecked.Value)
            {
                // Replace the modus checkbox with the current value from the settings
                this.checkBoxMoveContent.IsChecked = Client.Properties.Settings.Default.MoveContentActive;
            }

            if (Client.Properties.Settings.Default.MoveContentHOffset > 0)
            {
                this.labelOptionMoveContentHorizontal.Content = string.Format("{0}mm nach rechts", Client.Properties.Settings.Default.MoveContentHOffset);
            }
            else if (Client.Properties.Settings.Default.MoveContentHOffset < 0)
            {
                // A negative offset is multiplied by -1, so the label shows the magnitude together
                // with the direction word.
                this.labelOptionMoveContentHorizontal.Content = string.Format("{0}mm nach links", Client.Properties.Settings.Default.MoveContentHOffset * -1);
            }
            else
            {
                this.labelOptionMoveContentHorizontal.Content = "0mm horizontal";
            }

            if (Client.Properties.Settings.Default.MoveContentVOffset > 0)
            {
                this.labelOptionMoveContentVertikal.Content = string.Format("{0}mm nach unten", Client.Properties.Settings.Default.MoveContentVOffset);
            }
            else if (Client.Properties.Settings.Default.MoveContentVOffset < 0)
            {
                this.labelOptionMoveContentVertikal.Content = string.Format("{0}mm nach oben", Client.Properties.Settings.Default.MoveContentVOffset * -1);
            }
            else
            {
                this.labelOptionMoveContentVertikal.Content = "0mm vertikal";
            }
            //Check if the modus is active and enable the move buttons
            if (Client.Properties.Settings.Default.MoveContentActive)
            {
                this.grdOptionMoveContentButtons.IsEnabled = true;
            }
            else
            {
                this.grdOptionMoveContentButtons.IsEnabled = false;
            }

            // Only the exact strings "firstPage" and "allPages" select a radio button; any other
            // value leaves both buttons as they were.
            if (Client.Properties.Settings.Default.MoveContentModus == "firstPage")
            {
                this.rBMoveContentFirst.IsChecked = true;
            }

            if (Client.Properties.Settings.Default.MoveContentModus == "allPages")
            {
                this.rBdMoveContentAll.IsChecked = true;
            }
        }

        /// <summary>
        /// Reapplies the move-content settings to every document, then refreshes everything that
        /// depends on the processed content. The documents are processed first, so the prices, the
        /// grid, the current document view and the address settings all see the new step; the
        /// controls are synced last.
        /// </summary>
        private void MoveContentUpdateDocuments()
        {
            // A null documents list makes the whole refresh a no-op, including the UI sync at the
            // end.
            if (this.documents == null)
            {
                return;
            }

            foreach (var d in this.documents)
            {
                this.MoveContentUpdateDocument(d);
            }

            this.DocumentsUpdatePrices();
            this.grdDocumentList.Items.Refresh();
            this.DocumentShow(this.currentDocument);
            this.DocumentUiRefresh(this.currentDocument);
            this.AddressAdjustmentUiRefreshSettings(this.currentDocument, false);
            this.MoveContentUpdateUi();
        }

        /// <summary>
        /// Re-registers or removes the move step on one document and reprocesses it. The step has
        /// to be set before DocumentProcess, because processing applies the steps the document
        /// holds; show redisplays the document afterwards.
        /// </summary>
        private void MoveContentUpdateDocument(Businesslogic.Document document, bool show = false)
        {
            // Überprüfung ob das angeklickte Objekt leer ist
            if (document == null)
            {
                return;
            }
            // Verschiebungsschritt entsprechend den Einstellungen setzen oder entfernen
            this.MoveContentUpdateProcessing(document);
            // Prozessschritte auf das Dokument anwenden
            this.DocumentProcess(document);
            // Überprüfung ob das Dokument angezeigt werden soll
            if (show)
            {
                this.DocumentShow(document);
            }
        }

        /// <summary>
        /// Registers the move-content step only when the mode is active and at least one offset is
        /// non-zero; in every other case it removes the step. An active mode with offsets 0/0
        /// therefore behaves like an inactive one. For example, active with H=0, V=5 and mode
        /// "firstPage" yields offsets 0 and 5, Pages {1} and AllPages false.
        /// </summary>
        public void MoveContentUpdateProcessing(Businesslogic.Document document)
        {
            // Überprüfung ob die Verschiebung aktiv ist
            if (Client.Properties.Settings.Default.MoveContentActive)
            {
                // Nur bei einem Versatz ungleich 0 wird verschoben
                if (Client.Properties.Settings.Default.MoveContentHOffset != 0 || Client.Properties.Settings.Default.MoveContentVOffset != 0)
                {
                    // Parameter für die Verschiebung
                    var mcp = new Businesslogic.Document.MoveContentParameters
                    {
                        // Horizontaler Versatz
                        HorizontalOffset = Client.Properties.Settings.Default.MoveContentHOffset,
                        // Vertikaler Versatz
                        VertialOffset = Client.Properties.Settings.Default.MoveContentVOffset,
                        // Standardmäßig nur die erste Seite
                        Pages = new List<int> { 1 },
                        AllPages = false
                    };
                    // Überprüfung ob alle Seiten verschoben werden sollen
                    if (Client.Properties.Settings.Default.MoveContentModus == "allPages")
                    {
                        mcp.AllPages = true;
                    }
                    // Verschiebungsschritt hinzufügen oder aktualisieren
                    document.AddOrUpdateProcessStep(Businesslogic.Document.ProcessStepId.MoveContent, mcp);
                    // Returning here skips the removal below, which runs for every case that did
                    // not register the step.
                    return;
                }
            }

            // Verschiebungsschritt entfernen
            document.RemoveProcessStep(Businesslogic.Document.ProcessStepId.MoveContent);
        }

        /// <summary>
        /// Replaces overlayPdf with a freshly loaded Pdf and returns true only when Load succeeds.
        /// A missing file or an exception unloads the overlay and returns false. A Load that simply
        /// returns false also returns false, without calling OverlayUnload.
        /// </summary>
        private bool OverlayLoad(string filename)
        {
            if (File.Exists(filename))
            {
                try
                {
                    this.overlayPdf = new Entities.Pdf(1, filename, false);
                    if (this.overlayPdf.Load(false, false))
                    {
                        return true;
                    }
                }
                catch
                {
                    this.OverlayUnload();
                }
            }
            else
            {
                this.OverlayUnload();
            }

            return false;
        }

        /// <summary>
        /// Unloads and clears the overlay. Because of the null check, repeated calls are harmless.
        /// </summary>
        private void OverlayUnload()
        {
            if (this.overlayPdf != null)
            {
                this.overlayPdf.Unload();
                this.overlayPdf = null;
            }
        }

        /// <summary>
        /// Checks whether the loaded overlay would pass document validation on its own. It wraps
        /// overlayPdf in a temporary document with the same user, output, area, country and OCR
        /// environment, and the same colour and duplex arguments, as real letters. Without a loaded
        /// overlay it returns false.
        /// </summary>
        private bool OverlayValidate()
        {
            if (this.overlayPdf == null)
            {
                return false;
            }

            Businesslogic.Document document = new Businesslogic.Document(1, this.overlayPdf, 1, this.overlayPdf.Pages);
            document.SetLorbeVelEnvironment(this.currentUserInfo, this.currentOutputInfo, this.outputAreas, this.coreSystemInfo.Countries.ToList(), this.ocrHelper);
            document.Letter.Colored = this.Arguments.Color;
            document.Letter.Duplex = this.Arguments.Duplex;
            document.SetPdfContent(this.overlayPdf.GetContent(), Businesslogic.Document.ContentLevel.Original);
            // This call passes true, unlike the ValidatePdf(false) calls elsewhere in this class,
            // and the result is read from Flags.PdfIsValid.
            document.ValidatePdf(true);
            bool ret = document.Flags.PdfIsValid;
            // The temporary document is unloaded once its flag has been read, so only the bool
            // outlives it.
            document.Unload();
            return ret;
        }

        /// <summary>
        /// Mirrors the overlay settings in the controls. A blank OverlaySelected forces
        /// OverlayActive to false in the settings object, so an overlay can only show as active
        /// when a file is chosen; the settings are not saved here.
        /// </summary>
        private void OverlayUpdateUi()
        {
            if (string.IsNullOrWhiteSpace(Client.Properties.Settings.Default.OverlaySelected))
            {
               Client.Properties.Settings.Default.OverlayActive = false;
            }

            this.checkBoxOverlay.IsChecked = Client.Properties.Settings.Default.OverlayActive;
            // Only the file name without its extension is shown, not the full path held in the
            // setting.
            this.textBoxOverlaySelected.Text = Path.GetFileNameWithoutExtension(Client.Properties.Settings.Default.OverlaySelected);
            if (Client.Properties.Settings.Default.OverlayModus == "firstPage") this.rBOverlayFirst.IsChecked = true;
            if (Client.Properties.Settings.Default.OverlayModus == "allPages") this.rBdOverlayAll.IsChecked = true;
        }

        /// <summary>
        /// Turns the overlay off in the settings and releases the loaded PDF. The controls are not
        /// refreshed here, so callers use OverlayUpdateUi when the display must follow.
        /// </summary>
        private void OverlayClear()
        {
            Client.Properties.Settings.Default.OverlayActive = false;
            Client.Properties.Settings.Default.OverlaySelected = "";
            this.OverlayUnload();
        }

        /// <summary>
        /// Reapplies the overlay step to every document and redisplays the current one. Unlike
        /// MoveContentUpdateDocuments, it does not refresh prices, the grid or the address
        /// settings.
        /// </summary>
        private void OverlayUpdateDocuments()
        {
            if (this.documents == null)
            {
                return;
            }

            foreach (var d in this.documents)
            {
                this.OverlayUpdateDocument(d);
            }

            this.DocumentShow(this.currentDocument);
        }

        /// <summary>
        /// Same order as MoveContentUpdateDocument: the step is set first, then DocumentProcess
        /// applies it, and show redisplays the result.
        /// </summary>
        private void OverlayUpdateDocument(Businesslogic.Document document, bool show = false)
        {
            if (document == null)
            {
                return;
            }

            this.OverlayUpdateProcessing(document);
            this.DocumentProcess(document);

            if (show)
            {
                this.DocumentShow(document);
            }
        }

        /// <summary>
        /// Registers the overlay step with the overlay's PDF bytes while the overlay is active and
        /// loaded, and removes it while inactive. When the overlay is active but overlayPdf is
        /// null, neither branch runs and any existing step stays as it was.
        /// </summary>
        public void OverlayUpdateProcessing(Businesslogic.Document document)
        {
            if (Client.Properties.Settings.Default.OverlayActive)
            {
                if (this.overlayPdf != null)
                {
                    var op = new Businesslogic.Document.OverlayParameters
                    {
                        OverlayContent = this.overlayPdf.GetContent(),
                        AllPages = false
                    };
                    // AllPages starts false and only the "allPages" mode sets it, so "firstPage"
                    // or any other value applies the overlay to the first page only.
                    if (Client.Properties.Settings.Default.OverlayModus == "allPages") op.AllPages = true;
                    document.AddOrUpdateProcessStep(Businesslogic.Document.ProcessStepId.Overlay, op);
                }
            }
            else
            {
                document.RemoveProcessStep(Businesslogic.Document.ProcessStepId.Overlay);
            }
        }

        /// <summary>
        /// Collapses the document list back to one document built from the current document's main
        /// PDF, keeping its attachments. The main and attachment Pdf objects are looked up before
        /// the documents are unloaded and cleared, because afterwards the current document can no
        /// longer supply their ids. The Pdf entries themselves stay in pdfFiles.
        /// </summary>
        private void SeparationReset()
        {
            if (this.currentDocument == null)
            {
                return;
            }

            // Keep main PDF and attachments
            Entities.Pdf mainPdf = this.pdfFiles.Where(p => p.Id == this.currentDocument.PdfId).FirstOrDefault();
            // FirstOrDefault skips attachments whose PDF is no longer in pdfFiles, instead of
            // failing on them.
            List<Entities.Pdf> attachmentPdfs = new List<Entities.Pdf>();
            if (this.currentDocument.Attachments != null)
            {
                foreach (var attachment in this.currentDocument.Attachments)
                {
                    var attachmentPdf = this.pdfFiles.Where(p => p.Id == attachment.PdfId).FirstOrDefault();
                    if (attachmentPdf != null)
                    {
                        attachmentPdfs.Add(attachmentPdf);
                    }
                }
            }

            // Unload all documents.
            foreach (var d in this.documents)
            {
                d.Unload();
            }

            // The id counter is reset together with clearing the list, so the rebuilt document
            // starts the numbering afresh.
            this.documentMaxId = 0;
            this.documents.Clear();

            // Create new document based on the main pdf.
            if (mainPdf != null)
            {
                Businesslogic.Document document = this.DocumentCreate(mainPdf);
                if (document != null)
                {
                    foreach (Entities.Pdf attachmentPdf in attachmentPdfs)
                    {
                        document.AddAttachment(attachmentPdf);
                    }
                    // Same order as in LoadPdfFilesAsDocuments: processing steps, address areas
                    // set to the inactive default, address extraction, validation, the address
                    // adjustment check, and finally DocumentProcess to apply all of it.
                    this.MoveContentUpdateProcessing(document);
                    this.OverlayUpdateProcessing(document);
                    this.addressAdjustment.setGlobalAreas(document, "Adresskorrektur inaktiv"); // No Address Adjustment
                    document.ExtractAddress();
                    document.ValidatePdf(false);
                    this.AddressAdjustmentCheckProcessing(document);
                    this.DocumentProcess(document);
                }
            }
        }

        /// <summary>
        /// Turns each existing .pdf file into its own document. Without append, all current
        /// documents are removed first. With append, the attachments of the current document are
        /// copied onto each new document, so added letters carry the same attachments. Rejected
        /// files are unloaded and removed from pdfFiles, each with an error box. Afterwards the
        /// list, prices and buttons are refreshed, and the first new document is selected.
        /// </summary>
        private void LoadPdfFilesAsDocuments(List<string> filenames, bool append = false)
        {
            // Drop empty drags.
            if (filenames == null)
            {
                return;
            }
            // Drop empty drags
            if (filenames.Count == 0)
            {
                return;
            }

            if (!append)
            {
                this.DocumentRemoveAll();
            }

            Businesslogic.Document firstDocument = null;
            List<Entities.Pdf> attachmentPdfs = new List<Entities.Pdf>();
            // The attachment PDFs are collected before the loop, while currentDocument still
            // points at the document that was current before the load.
            if (append)
            {
                firstDocument = this.currentDocument;
                if (firstDocument != null)
                {
                    foreach (var attachment in this.currentDocument.Attachments)
                    {
                        var attachmentPdf = this.pdfFiles.Where(p => p.Id == attachment.PdfId).FirstOrDefault();
                        if (attachmentPdf != null)
                        {
                            attachmentPdfs.Add(attachmentPdf);
                        }
                    }
                }
            }

            // Resetting firstDocument here means that, even when appending, the document selected
            // at the end is the first one created by this call.
            firstDocument = null;
            // Iterate through the files.
            foreach (string filename in filenames)
            {
                // it's a PDF file name?
                if (!(Path.GetExtension(filename).ToLower() != ".pdf") && File.Exists(filename))
                {
                    try
                    {
                        // Open file and check  content.
                        Entities.Pdf pdfFile = this.PdfOpen(filename);
                        if (pdfFile != null)
                        {
                            // For these two output names, only PDF/A-1 files are accepted unless
                            // featureAllowNonPdfa is set. The password check is an else branch, so
                            // for these outputs protected files are not rejected here.
                            if (this.currentOutputInfo.Name == "EPost OutputPLUS" || this.currentOutputInfo.Name == "EPost")
                            {
                                if (!pdfFile.ClaimsToBePDFA1() && !this.featureAllowNonPdfa)
                                {
                                    MessageBox.Show("Das Dokument\n\n" + Path.GetFileName(filename) + "\n\nist kein PDF/A-1. Es können nur Dokumente vom Typ PDF/A-1 versendet werden. Das Dokument wird nicht hinzugefügt.", "lorbeVel: Fehler PDF/A-1", MessageBoxButton.OK, MessageBoxImage.Error);
                                    pdfFile.Unload();
                                    this.pdfFiles.Remove(pdfFile);
                                    continue;
                                }
                            }
                            else if (pdfFile.IsProtected())
                            {
                                MessageBox.Show("Das Dokument\n\n" + Path.GetFileName(filename) + "\n\nist durch ein Kennwort geschützt. Durch Kennwort geschützte Dokumente können nicht versendet werden. Das Dokument wird nicht hinzugefügt.", "lorbeVel: Fehler Kennwortschutz", MessageBoxButton.OK, MessageBoxImage.Error);
                                pdfFile.Unload();
                                this.pdfFiles.Remove(pdfFile);
                                continue;
                            }

                            // Preprocess and create the new document.
                            this.PdfProcess(pdfFile);
                            Businesslogic.Document newPdfAsDoc = this.DocumentCreate(pdfFile);
                            if (newPdfAsDoc != null)
                            {
                                // Only the first document created successfully is remembered;
                                // files that fail or are rejected do not change it.
                                if (firstDocument == null)
                                {
                                    firstDocument = newPdfAsDoc;
                                }

                                if (append)
                                {
                                    foreach (Entities.Pdf attachmentPdf in attachmentPdfs)
                                    {
                                        newPdfAsDoc.AddAttachment(attachmentPdf);
                                    }
                                }

                                this.MoveContentUpdateProcessing(newPdfAsDoc);
                                this.OverlayUpdateProcessing(newPdfAsDoc);
                                this.addressAdjustment.setGlobalAreas(newPdfAsDoc, "Adresskorrektur inaktiv"); // No Address Adjustment
                                newPdfAsDoc.ExtractAddress();
                                newPdfAsDoc.ValidatePdf(false);
                                this.AddressAdjustmentCheckProcessing(newPdfAsDoc);
                                this.DocumentProcess(newPdfAsDoc);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure is logged and the loop continues with the next file, so one
                        // bad file does not stop the whole drop.
                        this.log.Error("Datei " + filename + " konnte nicht als Dokument geöffnet werden: " + ex.Message);
                    }

                    // In the Validate workflow the loop stops after the first existing .pdf file,
                    // whether it loaded, was rejected or threw; entries before it that are not
                    // PDFs do not count.
                    if (this.Arguments.Modus == Entities.Argument.Workflow.Validate)
                    {
                        break;
                    }
                }
            }

            this.AutoSizeDocumentList();
            this.DocumentsUpdateBzl(false);
            this.DocumentsUpdatePrices();
            this.grdDocumentList.Items.Refresh();
            // Selecting firstDocument in the grid makes it current; when no file produced a
            // document, the selection is set to null.
            this.grdDocumentList.SelectedItem = firstDocument;
            this.ButtonSeparieren.Content = "PDF separieren";
            this.Separiert = false;
            // Separation is reset to the unseparated state, and more than one document disables
            // it.
            if (this.documents.Count > 1)
            {
                this.ButtonSeparieren.IsEnabled = false;
            }
            if (this.currentDocument != null)
            {
                this.buttonDocumentRemove.IsEnabled = true;
            }
            if (this.documents.Count > 0)
            {
                this.buttonDocumentsRemoveAll.IsEnabled = true;
            }

            this.SetUiApplyEinschreiben();
        }

        /// <summary>
        /// Attaches each accepted PDF to every document, sharing one Pdf object among all of them.
        /// PdfOpen is called with allowScale set. Protected files are rejected only for outputs
        /// other than the two named ones, and a PDF/A-1 warning lets the user decline unless
        /// NoAlertPdfaAttachment is set. With no documents, the file is still opened and
        /// preprocessed but attached to nothing.
        /// </summary>
        private void LoadPdfFilesAsAttachments(List<string> filenames)
        {
            if (filenames == null)
            {
                return;
            }
            if (filenames.Count == 0)
            {
                return;
            }

            // alertInvalidAttachments limits the question about invalid attachments to one prompt
            // per call; doOptimizeAttachments keeps the user's answer for after the loop.
            bool alertInvalidAttachments = false;
            bool doOptimizeAttachments = false;
            Entities.Attachment firstAttachment = null;
            // Iterate through the chosen files.
            foreach (string filename in filenames)
            {
                // it's a PDF file name?
                if (!(Path.GetExtension(filename).ToLower() != ".pdf") && File.Exists(filename))
                {
                    try
                    {
                        // Open the PDF file and check  content.
                        Entities.Pdf pdf = this.PdfOpen(filename, true/* allowScale */);
                        if (pdf != null)
                        {
                            // Check protected attachments.
                            if (this.currentOutputInfo.Name != "EPost OutputPLUS" && this.currentOutputInfo.Name != "EPost" && pdf.IsProtected())
                            {
                                MessageBox.Show("Der ausgewählte Anhang\n\n" + Path.GetFileName(filename) + "\n\nist durch ein Kennwort geschützt. Durch Kennwort geschützte Anhänge können nicht versendet werden. Der Anhang wird nicht hinzugefügt.", "lorbeVel: Fehler Kennwortschutz", MessageBoxButton.OK, MessageBoxImage.Error);
                                pdf.Unload();
                                this.pdfFiles.Remove(pdf);
                                continue;
                            }

                            // Check if PDF/A-1.
                            if (!pdf.ClaimsToBePDFA1() && !Client.Properties.Settings.Default.NoAlertPdfaAttachment)
                            {
                                // Anything other than Yes, including closing the box, counts as a
                                // refusal, and the PDF is unloaded and removed.
                                if (MessageBoxResult.Yes != MessageBox.Show("Der ausgewählte Anhang\n\n" + Path.GetFileName(filename) + "\n\nist kein PDF/A-1. Dies kann beim Ausdruck zu Abweichungen gegenüber der Darstellung am Bildschirm führen. Es wird empfohlen PDF/A-1 als Anhang zu verwenden.\n\nSoll der Anhang trotzdem angefügt werden?", "lorbeVel: Hinweis PDF/A-1", MessageBoxButton.YesNo, MessageBoxImage.Warning))
                                {
                                    this.log.Info("PDF-Datei kein PDF/A-1. Benutzer hat Anhang anfügen abgebrochen.");
                                    pdf.Unload();
                                    this.pdfFiles.Remove(pdf);
                                    continue;
                                }
                            }

                            // Preprocess the Attachment.
                            this.PdfProcess(pdf);

                            // Add attachment to existing documents.
                            foreach (Businesslogic.Document document in this.documents)
                            {
                                Entities.Attachment newAttachment = document.AddAttachment(pdf);
                                // Only an attachment of the current document becomes
                                // firstAttachment, so the later selection matches the attachment
                                // grid. Without a current document nothing gets selected.
                                if (firstAttachment == null && document == this.currentDocument)
                                {
                                    firstAttachment = newAttachment;
                                }
                                // Adding an attachment invalidates the cached prices and the
                                // validation result, so both are reset right away for each
                                // document.
                                document.ClearDocumentPredictedPrices();
                                document.ValidatePdf(false);

                                if (!alertInvalidAttachments && document.HasInvalidAttachments())
                                {
                                    alertInvalidAttachments = true;
                                    // Only the exact button text "Ja" turns optimisation on;
                                    // "Nein" or closing the dialog leaves it off, and the prompt
                                    // is not shown again in this call.
                                    MessageBoxWindow messageBox = new MessageBoxWindow("lorbeVel", "Es wurden fehlerhafte Anhänge erkannt. Soll lorbeVel versuchen, alle fehlerhaften Anhänge automatisch zu korrigieren?", "Automatische Anhangkorrektur (BETA)", new string[] { "Nein", "Ja" }, "Ja");
                                    messageBox.ShowDialog();
                                    if (messageBox.SelectedButton == "Ja") doOptimizeAttachments = true;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.log.Error("Datei " + filename + " konnte nicht als Anhang geöffnet werden: " + ex.Message);
                    }
                }
            }

            // Optimize the attachments.
            if (doOptimizeAttachments)
            {
                // Optimisation runs once over all documents after every file is attached, then
                // each document is validated again so its flags reflect the corrected attachments.
                Businesslogic.Document.DocumentsOptimizeAttachments(this.documents);

                // Validate the documents again
                foreach (Businesslogic.Document d in this.documents)
                {
                    d.ValidatePdf(false);
                }
            }

            this.AutoSizeAttachmentList();
            this.DocumentsUpdatePrices();
            this.grdDocumentList.Items.Refresh();
            this.DocumentUiRefresh(this.currentDocument);
            this.grdAttachmentList.Items.Refresh();
            this.grdAttachmentList.SelectedItem = firstAttachment;
            // The remove-all button is only enabled here and never disabled, so it stays as it was
            // when the current document has no attachments.
            if (this.currentDocument != null && this.currentDocument.Attachments.Count > 0)
            {
                this.buttonAttachmentsRemoveAll.IsEnabled = true;
            }
        }

        /// <summary>
        /// Loads the overlay from the OverlaySelected setting and accepts it only if it has exactly
        /// one page and OverlayValidate passes; otherwise the user is told the requirements and the
        /// overlay is cleared. A file that fails to load shows a separate error and is also
        /// cleared.
        /// </summary>
        private void LoadAndCheckOverlay(string filename)
        {
            if (this.OverlayLoad(Client.Properties.Settings.Default.OverlaySelected))
            {
                // The page count is checked first, so OverlayValidate runs only for one-page
                // files.
                if (this.overlayPdf.Pages != 1 || this.OverlayValidate() == false)
                {
                    MessageBox.Show("Die PDF Datei kann nicht als Kopfbogen verwendet werden." + Environment.NewLine + Environment.NewLine + "Bitte prüfen Sie ob die PDF Datei den Vorgaben entspricht:" + Environment.NewLine + Environment.NewLine + " - PDF Datei enthält genau 1 Seite" + Environment.NewLine + " - Seitenlayout ist A4 Hochformat" + Environment.NewLine + " - Sperrflächen werden nicht verletzt", "lorbeVel - Fehler", MessageBoxButton.OK);
                    this.OverlayClear();
                    return;
                }

                // The PDF/A-1 warning is asked at most once while overlayPdfaChecked is false. It
                // is skipped for PDF/A-1 files and when NoAlertPdfaOverlay is set.
                if (!this.overlayPdfaChecked)
                {
                    if (!this.overlayPdf.ClaimsToBePDFA1() && !Client.Properties.Settings.Default.NoAlertPdfaOverlay)
                    {
                        if (MessageBoxResult.Yes != MessageBox.Show("Die PDF Datei ist kein PDF/A-1. Dies kann beim Ausdruck zu Abweichungen gegenüber der Darstellung am Bildschirm führen. Soll die PDF Datei trotzdem als Kopfbogen verwendet werden?", "lorbeVel: Hinweis PDF/A-1", MessageBoxButton.YesNo, MessageBoxImage.Warning))
                        {
                            this.OverlayClear();
                        }
                    }
                    // The flag is set whatever the user answered, so later loads do not warn again
                    // even after a refusal cleared the overlay.
                    this.overlayPdfaChecked = true;
                }
            }
            else
            {
                MessageBox.Show("Beim Öffnen der PDF Datei für den Kopfbogen ist ein Fehler aufgetreten.", "lorbeVel - Fehler", MessageBoxButton.OK);
                this.OverlayClear();
            }
        }

        /// <summary>
        /// Decides whether cleanup applies to the given user. A null user gives false, and the
        /// feature flag alone gives true. Otherwise the result is true only for certain fixed
        /// reseller names, or fixed reseller and company pairs. When Reseller is set, only its name
        /// is checked and Company is ignored; when both are null the result is false.
        /// </summary>
        private bool CleanUpActive(ClientOpenApi.UserInfo userInfo)
        {
            if (userInfo == null)
            {
                return false;
            }

            if (this.featureEpostCleanUpEnabled)
            {
                return true;
            }

            if (userInfo.Reseller != null)
            {
                if (userInfo.Reseller.Name == "Beispielhandel GmbH Nordstadt" || userInfo.Reseller.Name == "Beispielhandel Nordstadt GmbH")
                {
                    return true;
                }
            }
            else if (userInfo.Company != null)
            {
                if (userInfo.Company.ResellerName == "Beispielhandel GmbH Nordstadt" || userInfo.Company.ResellerName == "Beispielhandel Nordstadt GmbH")
                {
                    return true;
                }

                if (userInfo.Company.ResellerName == "Musterpost" && userInfo.Company.Name == "Musteramt Beispielkreis")
                {
                    return true;
                }

                if (userInfo.Company.ResellerName == "Muster Technik AG" && userInfo.Company.Name == "Beispiel Medien")
                {
                    return true;
                }

                if (userInfo.Company.ResellerName == "Muster Technik AG" && userInfo.Company.Name == "Musterwerke AG")
                {
                    return true;
                }
            }
            else
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Copies a letter's final PDF and an XML report into the sent folder or the failed folder,
        /// depending on Flags.IsSent. Each branch needs its own setting to be on, a non-blank path
        /// and an existing directory; otherwise it returns early, logging only when the directory
        /// is missing. The report and the PDF are written in separate try blocks, so one failed
        /// write does not prevent the other.
        /// </summary>
        private void SaveDocumentAfterSend(Businesslogic.Document d, long documentId = 0)
        {
            DateTime dtNow = DateTime.Now;
            XmlDocument xml = new XmlDocument();
            XmlNode nodeError;
            // The prefix has six fractional-second digits and ends in "_", and another "_" is
            // appended, so two underscores separate the timestamp from the original name.
            string pdfFilename = dtNow.ToString("yyyy-MM-dd_HH-mm-ss-ffffff_") + "_" + d.PdfFilename;
            if (documentId > 0)
            {
                // A positive id is inserted before the extension as ten zero-padded digits, so id
                // 42 yields "_ID0000000042.pdf".
                pdfFilename = Path.GetFileNameWithoutExtension(pdfFilename) + "_ID" + documentId.ToString("0000000000") + Path.GetExtension(pdfFilename);
            }

            string pdfFilenameSave;
            string reportFilenameSave;
            if (d.Flags.IsSent)
            {
                if (!Client.Properties.Settings.Default.SaveSentDocuments)
                {
                    return;
                }
                if (string.IsNullOrWhiteSpace(Client.Properties.Settings.Default.SaveSentDocumentsPath))
                {
                    return;
                }
                if (!Directory.Exists(Client.Properties.Settings.Default.SaveSentDocumentsPath))
                {
                    this.log.Error("Verzeichnis zum Speichern der versendeten Dokumente existiert nicht!");
                    return;
                }

                pdfFilenameSave = Path.Combine(Client.Properties.Settings.Default.SaveSentDocumentsPath, pdfFilename);
                // The report shares the PDF's base name with ".Report.xml" appended, so both files
                // sort next to each other in the folder.
                reportFilenameSave = Path.Combine(Client.Properties.Settings.Default.SaveSentDocumentsPath, Path.GetFileNameWithoutExtension(pdfFilename) + ".Report.xml");
                // Names are passed through SecurityElement.Escape because the report is built by
                // string concatenation, and characters such as & or < would otherwise break
                // LoadXml.
                xml.LoadXml("<Report>" +
                    @"<File><Filename>" + System.Security.SecurityElement.Escape(d.PdfFilename) + "</Filename><FilenameSaved>" + System.Security.SecurityElement.Escape(pdfFilename) + "</FilenameSaved></File>" +
                    "<Sent><Message>Dokument erfolgreich versendet.</Message><Id>" + documentId.ToString("0000000000") + "</Id><Time>" + dtNow.ToString("yyyy-MM-dd_HH-mm-ss") + "</Time>" +
                        String.Format("<Duplex>{0}</Duplex>", d.Letter.Duplex) +
                        String.Format("<Colored>{0}</Colored>", d.Letter.Colored) +
                    "</Sent></Report>");
            }
            else
            {
                if (!Client.Properties.Settings.Default.SaveFailedDocuments)
                {
                    return;
                }
                if (string.IsNullOrWhiteSpace(Client.Properties.Settings.Default.SaveFailedDocumentsPath))
                {
                    return;
                }
                if (!Directory.Exists(Client.Properties.Settings.Default.SaveFailedDocumentsPath))
                {
                    this.log.Error("Verzeichnis zum Speichern der Dokumente mit Fehlern existiert nicht!");
                    return;
                }

                pdfFilenameSave = Path.Combine(Client.Properties.Settings.Default.SaveFailedDocumentsPath, pdfFilename);
                reportFilenameSave = Path.Combine(Client.Properties.Settings.Default.SaveFailedDocumentsPath, Path.GetFileNameWithoutExtension(pdfFilename) + ".Report.xml");
                xml.LoadXml("<Report>" +
                    @"<File><Filename>" + System.Security.SecurityElement.Escape(d.PdfFilename) + "</Filename><FilenameSaved>" + System.Security.SecurityElement.Escape(pdfFilename) + "</FilenameSaved></File>" +
                    "<Error><Message>Das Dokument konnte nicht versendet werden.</Message></Error></Report>");
                // One Detail element per error message is appended under Error, in the order of
                // d.ErrorMessages.
                nodeError = xml.SelectSingleNode("Report/Error");
                foreach (Businesslogic.Document.ErrorMessage em in d.ErrorMessages)
                {
                    nodeError.AppendChild(xml.CreateElement("Detail")).InnerText = em.Message;
                }
            }

            try
            {
                xml.Save(reportFilenameSave);
            }
            catch
            {
                this.log.Error("Report " + reportFilenameSave + " konnte nicht geschrieben werden!");
            }

            try
            {
                // The saved bytes are Letter.PdfContent, meaning the letter content and not the
                // originally loaded file.
                File.WriteAllBytes(pdfFilenameSave, d.Letter.PdfContent);
            }
            catch
            {
                this.log.Error("Datei " + pdfFilenameSave + " konnte nicht gespeichert werden!");
            }
        }
        
        /// <summary>
        /// Imports proxy settings from a machine-wide XML file under the common application data
        /// folder, if it exists. The Active values are applied only when they parse as bool;
        /// bool.TryParse ignores case, so "True" and "false" both work. The settings are changed in
        /// memory but not saved here. Any exception logs a short warning, and values assigned
        /// before the failure stay in effect.
        /// </summary>
        private void TryLoadNetworkConfiguration()
        {
            string proxyAuthUsername = null;
            string proxyAuthPassword = null;
            string configFilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "lorbeVel", "lorbeVelConfiguration.xml");
            if (File.Exists(configFilename))
            {
                XmlDocument document = new XmlDocument();
                try
                {
                    // Parse the configuration file
                    document.Load(configFilename);
                    XmlNode config = document.SelectSingleNode("Configuration");
                    XmlNode proxyConfig = config.SelectSingleNode("Network/Proxy");
                    if (proxyConfig != null)
                    {
                        XmlNode proxyUseNode = proxyConfig.SelectSingleNode("Active");
                        if (proxyUseNode != null)
                        {
                            bool proxyUse;
                            if (bool.TryParse(proxyUseNode.InnerText, out proxyUse))
                            {
                                Client.Properties.Settings.Default.UseProxy = proxyUse;
                            }
                        }
                        XmlNode proxyUrlNode = proxyConfig.SelectSingleNode("URL");
                        if (proxyUrlNode != null)
                        {
                            Client.Properties.Settings.Default.ProxyAddress = proxyUrlNode.InnerText;
                        }
                    }
                    // The Auth node is looked up from the root again, so the auth section is read
                    // even when the Proxy node has no Active or URL child.
                    proxyConfig = config.SelectSingleNode("Network/Proxy/Auth");
                    if (proxyConfig != null)
                    {
                        XmlNode proxyAuthNode = proxyConfig.SelectSingleNode("Active");
                        if (proxyAuthNode != null)
                        {
                            bool proxyAuth;
                            if (bool.TryParse(proxyAuthNode.InnerText, out proxyAuth))
                            {
                                Client.Properties.Settings.Default.UseProxyAuth = proxyAuth;
                            }
                        }
                        XmlNode proxyAuthUsernameNode = proxyConfig.SelectSingleNode("Username");
                        if (proxyAuthUsernameNode != null)
                        {
                            proxyAuthUsername = proxyAuthUsernameNode.InnerText;
                        }
                        XmlNode proxyAuthPasswordNode = proxyConfig.SelectSingleNode("Password");
                        if (proxyAuthPasswordNode != null)
                        {
                            proxyAuthPassword = proxyAuthPasswordNode.InnerText;
                        }
                    }
                    // UseProxyAuth may come from this file or from the existing setting. Both the
                    // username and the password must be non-blank, or no credential is stored.
                    if (Client.Properties.Settings.Default.UseProxyAuth && !string.IsNullOrWhiteSpace(proxyAuthUsername) && !string.IsNullOrWhiteSpace(proxyAuthPassword))
                    {
                        // The credential goes to the Windows credential store under a fixed target
                        // name, with enterprise persistence; the proxy code can then read it back
                        // by that target.
                        CredentialManagement.Credential newCredential = new CredentialManagement.Credential();
                        newCredential.Target = "lorbeVel.Proxy";
                        newCredential.PersistanceType = CredentialManagement.PersistanceType.Enterprise;
                        newCredential.Username = proxyAuthUsername;
                        newCredential.Password = proxyAuthPassword;
                        newCredential.Save();
                    }
                }
                catch
                {
                    this.log.Warn("Error loading network configuration:");
                }
            }
        }

        /// <summary>
        /// Only in the manual workflow, when logged in and with a known user, checks the user
        /// setting "Password.Expired", passing false as the last argument. When it is true, a Click
        /// event is raised on the setup button with the login button as its source, running the
        /// same handler as a real click.
        /// </summary>
        private void CheckPasswordExpired()
        {
            if (this.Arguments.Modus != Entities.Argument.Workflow.Manual)
            {
                return;
            }

            if (!this.coreServiceLoggedIn)
            { 
                return; 
            }

            if (this.currentUserInfo == null)
            {
                return;
            }

            if (this.GetUserSettingBool(this.currentUserInfo, "Password.Expired", false))
            {
                this.buttonSetup.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, this.buttonlorbeVelLogin));
            }
        }

        /// <summary>
        /// Fetches predicted prices, in one service call, for every document that is missing them;
        /// nothing happens while not logged in. The call blocks on .Result, and any failure is
        /// swallowed, so those documents simply stay without prices. Results are matched by the
        /// document Id as a string: with ids 3 and 5 where only 5 is missing, the request holds one
        /// entry, and a returned key "5" updates document 5.
        /// </summary>
        private void DocumentsUpdatePrices()
        {
            if (!this.coreServiceLoggedIn)
            { 
                return; 
            }

            List<ClientOpenApi.DocumentInfoShort> docs = new List<ClientOpenApi.DocumentInfoShort>();
            foreach (var d in this.documents)
            {
                if (d.MissingDocumentPredictedPrices())
                {
                    docs.Add(Client.Businesslogic.Document.GetDocumentInfoShort(d, null));
                }
            }

            // An empty request is never sent; when every document already has prices, the service
            // is not contacted.
            if (docs.Count > 0)
            {
                try
                {
                    IDictionary<string, ClientOpenApi.DocumentPredictedPricesWithTax> predictedPrices = this.openApiService.GetDocumentPredictedPricesWithTaxAsync(docs).Result;
                    // The update loop walks all documents, not just the requested ones, so any
                    // document whose id appears in the response is updated.
                    foreach (Client.Businesslogic.Document d in this.documents)
                    {
                        if (predictedPrices.ContainsKey(d.Id.ToString()))
                        {
                            d.SetDocumentPredictedPrices(predictedPrices[d.Id.ToString()]);
                        }
                    }
                }
                catch { }
            }
        }
    }
}
