/*
 * Turns a chosen address-correction preset into highlighted areas, a process step and matching
 * panel state. Picking a preset in the combo box loads its sender and recipient areas and extra
 * options into addressAdjustment. Those values go on to outputAreas, the current document and sep,
 * and the panel is refreshed. Then the handler either raises the apply button's click or
 * re-extracts and validates the current document so its areas can be edited. Applying makes sure
 * the edited preset is saved, then stores an AddressAdjustment process step on the chosen
 * documents and reprocesses them. Resetting removes that step. The three special entry texts must
 * match the combo box items exactly.
 */
#region Using...
using Client.Entities;
using System;
using System.Net.Http;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Input;
using Client.Helpers;
using ClientOpenApi;
using Newtonsoft.Json;
using System.Runtime.Serialization.Json;
using Client.Businesslogic;
using Client.Helpers.SeparatorArea;
using Client.Helpers.AddressAdjustmentArea;
using CoreServiceNamesLib;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Client.Properties;
#endregion

namespace Client
{
    public partial class MainWindow : Window
    {
        #region Buttons und Textboxen...

        #region Checkbox angewählt...
        /// <summary>
        /// Switches the separator helper to its static style. The null check lets this event fire
        /// before sep exists without throwing.
        /// </summary>
        private void rBSepArtstat_Checked(object sender, RoutedEventArgs e)
        {
            if (sep != null)
            {
                sep.setSepStyle(false);
            }
        }

        /// <summary>
        /// Dynamic counterpart of the handler above: it passes true to setSepStyle and is also
        /// skipped while sep is null.
        /// </summary>
        private void rBSepArtdyn_Checked(object sender, RoutedEventArgs e)
        {
            if (sep != null)
            {
                sep.setSepStyle(true);
            }
        }
        #endregion
        #endregion

        #region Adresskorrektur...
        /// <summary>
        /// Draws the preset's areas on any document, but redraws the viewer and panel only when
        /// that document is the one shown. PrepareAreaManagement always runs last, after any
        /// redraw.
        /// </summary>
        public void AddAdjustmentAreasToDocumentAndShow(Document document)
        {
            if (document == null) { return; }
            AddAdjustmentAreasToDocument(document);
            if (document == this.currentDocument)
            {
                DocumentShow(document);
                DocumentUiRefresh(document, false);
            }
            this.addressAdjustmentHelper.PrepareAreaManagement();
        }

        /// <summary>
        /// Picks one of two colours per address: the adjustment colour when the validity flag is
        /// set, otherwise the warning colour. A valid sender and an invalid recipient therefore get
        /// one adjustment-coloured area and one warning-coloured area. There is no null check here,
        /// so callers must pass a document.
        /// </summary>
        private void AddAdjustmentAreasToDocument(Document document)
        {
            if (document.Flags.SenderIsValid)
            {
                document.AddOrReplaceContentAreaAsOutputArea(this.addressAdjustment.outputArea_sender, "Default.Document", Document.ContentAreaType.HighlightDocument, 0, Document.HighlightColorAddressAdjustment_Sender, true, 0);
            }
            else
            {
                document.AddOrReplaceContentAreaAsOutputArea(this.addressAdjustment.outputArea_sender, "Default.Document", Document.ContentAreaType.HighlightDocument, 0, Document.HighlightColorWarning_Sender, true, 0);
            }

            if (document.Flags.RecipientIsValid)
            {
                document.AddOrReplaceContentAreaAsOutputArea(this.addressAdjustment.outputArea_recipient, "Default.Document", Document.ContentAreaType.HighlightDocument, 0, Document.HighlightColorAddressAdjustment_Recipient, true, 0);
            }
            else
            {
                document.AddOrReplaceContentAreaAsOutputArea(this.addressAdjustment.outputArea_recipient, "Default.Document", Document.ContentAreaType.HighlightDocument, 0, Document.HighlightColorWarning_Recipient, true, 0);
            }
        }

        /// <summary>
        /// Mirrors AddAdjustmentAreasToDocumentAndShow: it changes the document, redraws only if it
        /// is the current one, and then re-prepares area management.
        /// </summary>
        public void RemoveAdjustmentAreasFromDocument(Document document)
        {
            if (document == null) { return; }
            // Each predicate matches type, preset area name and the adjustment colour together. An
            // area drawn in a warning colour is therefore not matched by these two calls.
            document.RemoveContentArea(a => a.Type == Document.ContentAreaType.HighlightDocument && a.Name == this.addressAdjustment.outputArea_sender.Name && a.Color == Document.HighlightColorAddressAdjustment_Sender);
            document.RemoveContentArea(a => a.Type == Document.ContentAreaType.HighlightDocument && a.Name == this.addressAdjustment.outputArea_recipient.Name && a.Color == Document.HighlightColorAddressAdjustment_Recipient);
            if (document == this.currentDocument)
            {
                DocumentShow(document);
                DocumentUiRefresh(document, false);
            }
            this.addressAdjustmentHelper.PrepareAreaManagement();
        }
        #endregion

        #region Buttons und Textboxen...
        #region Adresskorrektur
        private void comboBoxListSettingsAddressAdjustment_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The value is read before the selection is handled. AddressAdjustmentCheckProcessing
            // sets applyOnSelect to false while it changes the selection in code, so a selection
            // made that way never raises the apply click below.
            bool fastProcessing = this.addressAdjustment?.applyOnSelect ?? false;
            // A cleared selection returns before addressAdjustmentSelected is overwritten, so the
            // field keeps the last real selection.
            if (this.comboBoxListSettingsAddressAdjustment.SelectedItem == null) { return; }
            this.addressAdjustmentSelected = comboBoxListSettingsAddressAdjustment.SelectedItem.ToString();
            if (this.addressAdjustment == null || this.outputAreas == null) { return; }
            // The preset must be loaded first so that the areas passed to outputAreas, the current
            // document and the separator helper are the new ones.
            this.addressAdjustment.setAreasAndExtraOptions(this.addressAdjustmentSelected);
            this.addressAdjustment.setGlobalAreas(this.outputAreas);
            this.addressAdjustment.setGlobalAreas(this.currentDocument);
            this.sep.SetOutputAreas(this.outputAreas);

            // Passing true makes the refresh copy the new area values and extra options into the
            // panel.
            this.AddressAdjustmentUiRefreshSettings(this.currentDocument, true);

            // Choosing the inactive entry ends configuration mode and strips the
            // adjustment-coloured areas. Any other entry only re-prepares area management.
            if (this.addressAdjustmentSelected == "Adresskorrektur inaktiv")
            {
                this.addressAdjustmentConfigurationActive = false;
                RemoveAdjustmentAreasFromDocument(this.currentDocument);
            }
            else
            {
                this.addressAdjustmentHelper.PrepareAreaManagement();
            }
            // Apply-on-select is cancelled when it is disallowed, while configuration mode is on,
            // without a current document, or for the entry that creates a new preset.
            if (!this.allowAddressAdjustmentApplyOnSelect || addressAdjustmentConfigurationActive || this.currentDocument == null
                || this.addressAdjustmentSelected == "Neue Adresskorrektur erstellen") { fastProcessing = false; }
            if (fastProcessing)
            {
                // Raising ClickEvent runs the apply button's Click handlers as if the user had
                // clicked it, with the combo box as the source.
                this.buttonApplyCorrection.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent, this.comboBoxListSettingsAddressAdjustment));
            }
            else
            {
                // The document is prepared for editing only when its address is not yet optimized
                // or a new preset is being created. An already optimized document keeps its result
                // for a named preset.
                if (this.currentDocument != null && this.addressAdjustmentSelected != "Adresskorrektur inaktiv")
                {
                    if (this.currentDocument.Flags.AddressIsOptimized == false || this.addressAdjustmentSelected == "Neue Adresskorrektur erstellen")
                    {
                        // Order matters. Configuration mode and the flags are set, and the PDF
                        // content is reset, before extraction and validation run. The areas are
                        // drawn last, and their colours come from the validity flags as they stand
                        // at that point.
                        this.addressAdjustmentConfigurationActive = true;
                        this.currentDocument.Flags.SetAddressIsNotOptimized();
                        this.currentDocument.ResetPdfContent();
                        this.currentDocument.Flags.SetRequiresProcessing();
                        // The viewer is reloaded only when final content exists after the reset.
                        // Otherwise it keeps showing what it had.
                        if (this.currentDocument.GetPdfContent(Document.ContentLevel.Final) != null)
                        {
                            this.pdfViewerDocument.LoadDocument(this.currentDocument.GetPdfContent(Document.ContentLevel.Final), null);
                        }
                        this.currentDocument.ExtractAddress();
                        this.currentDocument.ValidatePdf();
                        AddAdjustmentAreasToDocumentAndShow(this.currentDocument);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the preset's rectangles into addressAreaContext as position and size, with
        /// IsFromMouseActivity set to true only while copying. Widths are Right minus Left: Left 20
        /// and Right 90 give 70. Any exception is swallowed, which can leave the context partly
        /// updated.
        /// </summary>
        private void AssignAreaValueToAddressAdjustment()
        {
            try
            {
                this.addressAreaContext.IsFromMouseActivity = true;
                this.addressAreaContext.SenderTopPosition = this.addressAdjustment.outputArea_sender.Top;
                // Sender height uses absolute values. Top -50 and Bottom -120 give 120 - 50 = 70.
                this.addressAreaContext.SenderHeight = Math.Abs(this.addressAdjustment.outputArea_sender.Bottom) - Math.Abs(this.addressAreaContext.SenderTopPosition);
                this.addressAreaContext.SenderLeftPosition = this.addressAdjustment.outputArea_sender.Left;
                this.addressAreaContext.SenderWidth = this.addressAdjustment.outputArea_sender.Right - this.addressAdjustment.outputArea_sender.Left;

                this.addressAreaContext.RecipientTopPosition = this.addressAdjustment.outputArea_recipient.Top;
                // Recipient height is a plain difference. Top 100 and Bottom 160 give 60.
                this.addressAreaContext.RecipientHeight = this.addressAdjustment.outputArea_recipient.Bottom - this.addressAdjustment.outputArea_recipient.Top;
                this.addressAreaContext.RecipientLeftPosition = this.addressAdjustment.outputArea_recipient.Left;
                this.addressAreaContext.RecipientWidth = this.addressAdjustment.outputArea_recipient.Right - this.addressAdjustment.outputArea_recipient.Left;

                this.addressAreaContext.IsFromMouseActivity = false;

                // workaround for llamma binding problem
                this.addressAreaContext.RecipientWidth++;
                // Together with the increment above, this leaves RecipientWidth at its original
                // value, and both writes happen after IsFromMouseActivity is back to false.
                this.addressAreaContext.RecipientWidth--;
            }
            catch
            {
                // nothing do to here
            }
        }

        /// <summary>
        /// Fills the extra-option controls from the loaded preset. Without a default sender address
        /// in the app settings, the overwrite option is first forced off in the preset. The
        /// checkbox can then never show overwrite as enabled with no sender text to show.
        /// </summary>
        private void AssignExtraOptionsToAddressAdjustment()
        {
            this.checkBoxAddressAdjustmentCoverSheet.IsChecked = this.addressAdjustment.CoverSheet;
            if (string.IsNullOrWhiteSpace(Properties.Settings.Default.DefaultSenderAddress))
            {
                this.addressAdjustment.SetExtraOptionOverwriteSender(false);
            }
            this.checkBoxAddressAdjustmentOverwriteSender.IsChecked = this.addressAdjustment.OverwriteSender;
            AddressAdjustmentUpdateSenderText();
        }

        /// <summary>
        /// The three special entries cannot become favourites. Pressing the button again on the
        /// current favourite clears the setting to an empty string, and the label changes to match
        /// each time.
        /// </summary>
        private void ButtonFavoriteSettingsAddressAdjustment_Click(object sender, RoutedEventArgs e)
        {
            if (this.addressAdjustmentSelected == "Adresskorrektur inaktiv" ||
                this.addressAdjustmentSelected == "Automatische Adresskorrektur" ||
                this.addressAdjustmentSelected == "Neue Adresskorrektur erstellen") return;
            if (Properties.Settings.Default.AddressAdjustmentFavoriteSetting != this.addressAdjustmentSelected)
            {
                Properties.Settings.Default.AddressAdjustmentFavoriteSetting = this.addressAdjustmentSelected;
                this.ButtonFavoriteSettingsAddressAdjustment.Content = "Favorit löschen";
            }
            else
            {
                Properties.Settings.Default.AddressAdjustmentFavoriteSetting = "";
                this.ButtonFavoriteSettingsAddressAdjustment.Content = "Als Favorit festlegen";
            }
            settingsChanged = true;
        }

        /// <summary>
        /// An empty name does nothing. On success, the saved areas are pushed to the current
        /// document, outputAreas and the separator helper. Then the saved name is selected in the
        /// combo box, which raises SelectionChanged when the selection actually changes.
        /// </summary>
        private void ButtonSaveSettingsAddressAdjustment_Click(object sender, RoutedEventArgs e)
        {
            if (this.addressAdjustment == null) { return; }
            if (string.IsNullOrWhiteSpace(this.textBoxAddressAdjustmentName.Text)) { return; }
            if (this.addressAdjustment.saveSetting(this.textBoxAddressAdjustmentName.Text, true))
            {
                settingsChanged = true;
                this.addressAdjustment.setGlobalAreas(this.currentDocument);
                this.addressAdjustment.setGlobalAreas(this.outputAreas);
                this.sep.SetOutputAreas(this.outputAreas);
                this.comboBoxListSettingsAddressAdjustment.SelectedItem = this.textBoxAddressAdjustmentName.Text;
            }
        }

        private void ButtonDeleteSettingsAddressAdjustment_Click(object sender, RoutedEventArgs e)
        {
            if (this.addressAdjustment == null) { return; }
            // Deletes the preset named in the text box, not necessarily the selected one. The
            // combo box selection is not changed here.
            if (this.addressAdjustment.deleteSetting(this.textBoxAddressAdjustmentName.Text))
            {
                settingsChanged = true;
            }
        }
        
        /// <summary>
        /// Runs on every text change and writes the whole sender text into the preset's extra
        /// option. Each keystroke therefore sets settingsChanged.
        /// </summary>
        private void checkBoxAddressAdjustmentExtraText_Changed(object sender, TextChangedEventArgs e)
        {
            if (this.addressAdjustment == null) { return; }
            this.addressAdjustment.SetExtraOptionSender(this.textBoxAddressAdjustmentSender.Text);
            settingsChanged = true;
        }

        /// <summary>
        /// Stores the checkbox state straight into the preset on every change.
        /// </summary>
        private void checkBoxAddressAdjustmentCoverSheet_Changed(object sender, RoutedEventArgs e)
        {
            if (this.addressAdjustment == null) { return; }
            this.addressAdjustment.SetExtraOptionCoverSheet(this.checkBoxAddressAdjustmentCoverSheet.IsChecked.Value);
            settingsChanged = true;
        }

        /// <summary>
        /// Overwriting the sender needs a default sender in the profile settings. If none is set,
        /// the user is told and the checkbox is unchecked again before its value is stored.
        /// </summary>
        private void checkBoxAddressAdjustmentOverwriteSender_Changed(object sender, RoutedEventArgs e)
        {
            if (this.addressAdjustment == null) { return; }
            if (this.checkBoxAddressAdjustmentOverwriteSender.IsChecked == true && string.IsNullOrWhiteSpace(Properties.Settings.Default.DefaultSenderAddress))
            {
                MessageBox.Show("Bitte geben Sie zuerst einen Standardabsender in den Einstellungen, Bereich Profil, ein.", "lorbeVel");
                this.checkBoxAddressAdjustmentOverwriteSender.IsChecked = false;
            }
            // The sender text is updated before the option is stored, so the text box already
            // shows the default sender or nothing.
            AddressAdjustmentUpdateSenderText();
            this.addressAdjustment.SetExtraOptionOverwriteSender(this.checkBoxAddressAdjustmentOverwriteSender.IsChecked.Value);
            settingsChanged = true;
        }
        /// <summary>
        /// Gives every child of the canvas its mouse-enter behaviour. Separator areas go to their
        /// helper. Sender and recipient areas become editable, or show a No cursor in read-only
        /// mode. One catch surrounds the whole loop, so a failure on one child skips the children
        /// after it.
        /// </summary>
        private void rCanvasDocument_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                foreach (UIElement area in rCanvasDocument.Children)
                {
                    if (this._separatorAreaHelper.IsSeparatorArea(area))
                    {
                        this._separatorAreaHelper.CanvasMouseEnter(area);
                    }
                    if (this.addressAdjustmentHelper.GetAreaType(area) == AddressAdjustment.Type.Sender || this.addressAdjustmentHelper.GetAreaType(area) == AddressAdjustment.Type.Recipient)
                    {
                        if (!this.addressAreaContext.ReadonlyMode)
                        {
                            this.addressAdjustmentHelper.CanvasMouseEnter(area);
                        }
                        else
                        {
                            (area as Rectangle).Cursor = Cursors.No;
                        }
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// With overwrite checked, the text box shows the default sender from the settings. If that
        /// default is blank, the checkbox is unchecked and the text box is still set to the blank
        /// value. Unchecked always empties the text box.
        /// </summary>
        public void AddressAdjustmentUpdateSenderText()
        {
            if (this.checkBoxAddressAdjustmentOverwriteSender.IsChecked.Value)
            {
                if (string.IsNullOrWhiteSpace(Properties.Settings.Default.DefaultSenderAddress))
                {
                    this.checkBoxAddressAdjustmentOverwriteSender.IsChecked = false;
                }
                this.textBoxAddressAdjustmentSender.Text = Properties.Settings.Default.DefaultSenderAddress;
            }
            else
            {
                this.textBoxAddressAdjustmentSender.Text = "";
            }
        }

        /// <summary>
        /// Rebuilds the panel for the current selection and document. It starts from editable,
        /// unnamed defaults and sets the favourite label. The base layout follows whether the
        /// address is already optimized. The special selections then override parts of that layout.
        /// </summary>
        public void AddressAdjustmentUiRefreshSettings(Document document, bool selectionChanged = false)
        {
            this.textBoxAddressAdjustmentName.Text = "";
            this.addressAreaContext.ReadonlyMode = false;
            this.addressAreaContext.CanChangeAdjustmentSetting = true;

            if (this.addressAdjustmentSelected == Properties.Settings.Default.AddressAdjustmentFavoriteSetting)
            {
                this.ButtonFavoriteSettingsAddressAdjustment.Content = "Favorit löschen";
            }
            else
            {
                this.ButtonFavoriteSettingsAddressAdjustment.Content = "Als Favorit festlegen";
            }
            // An optimized document shows collapsed settings, the edit label and the dependent
            // output options. Otherwise the settings are shown, the button reads apply, and those
            // options are locked until a correction is applied.
            if (document != null && document.Flags.AddressIsOptimized)
            {
                AddressAdjustmentCollapseSettings();
                this.AddressAdjustmentSetButtonEditText();
                AddressAdjustmentEnableDependigSettings();
            }
            else
            {
                AddressAdjustmentShowSettings();
                this.AddressAdjustmentSetButtonApplyText();
                AddressAdjustmentDisableDependigSettings();
            }
            this.comboBoxListSettingsAddressAdjustment.IsEnabled = true;
            // The inactive entry hides the apply button and re-enables the dependent options. The
            // combo box is locked when there is no document or its address cannot be optimized, so
            // the user cannot leave inactive in that case.
            if (this.addressAdjustmentSelected == "Adresskorrektur inaktiv")
            {
                AddressAdjustmentCollapseSettings();
                this.grdAddressAdjustmentButtonApply.Visibility = Visibility.Collapsed;
                if (document == null || document.OptimizeAddressPossible() == false)
                {
                    this.comboBoxListSettingsAddressAdjustment.IsEnabled = false;
                }
                AddressAdjustmentEnableDependigSettings();
            }
            else
            {
                this.grdAddressAdjustmentButtonApply.Visibility = Visibility.Visible;
                // Only on a real selection change is the apply label forced when the document
                // stores a different preset name, and the area values and extra options are
                // copied.
                if (selectionChanged)
                {
                    if (document != null && this.addressAdjustmentSelected != document.Flags.AddressOptimizationSelected)
                    {
                        this.AddressAdjustmentSetButtonApplyText();
                    }
                    this.AssignAreaValueToAddressAdjustment();
                    this.AssignExtraOptionsToAddressAdjustment();
                }
                // Automatic correction is shown read-only with collapsed settings and no favourite
                // button. Its apply button stays visible only in configuration mode.
                if (this.addressAdjustmentSelected == "Automatische Adresskorrektur")
                {
                    if (this.addressAdjustmentConfigurationActive == false)
                    {
                        this.grdAddressAdjustmentButtonApply.Visibility = Visibility.Collapsed;
                    }
                    this.ButtonFavoriteSettingsAddressAdjustment.Visibility = Visibility.Collapsed;
                    this.addressAreaContext.ReadonlyMode = true;
                    AddressAdjustmentCollapseSettings();
                }
                else
                if (this.addressAdjustmentSelected == "Neue Adresskorrektur erstellen")
                {
                    AddressAdjustmentShowSettings();
                    this.ButtonFavoriteSettingsAddressAdjustment.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // A named preset pre-fills the name box with its own name.
                    // AddressAdjustmentHandleChanges relies on this to detect a rename.
                    this.ButtonFavoriteSettingsAddressAdjustment.Visibility = Visibility.Visible;
                    this.textBoxAddressAdjustmentName.Text = this.addressAdjustmentSelected;
                }
            }
        }

        public void AddressAdjustmentCollapseSettings()
        {
            this.grdAddressAdjustmentSetupDetails.Visibility = Visibility.Collapsed;
            this.grdAddressAdjustmentSetupSender.Visibility = Visibility.Collapsed;
            this.grdAddressAdjustmentSetupRecipient.Visibility = Visibility.Collapsed;
            this.grdAddressAdjustmentOptionExtra.Visibility = Visibility.Collapsed;
        }

        public void AddressAdjustmentShowSettings()
        {
            this.grdAddressAdjustmentSetupDetails.Visibility = Visibility.Visible;
            this.grdAddressAdjustmentSetupSender.Visibility = Visibility.Visible;
            this.grdAddressAdjustmentSetupRecipient.Visibility = Visibility.Visible;
            this.grdAddressAdjustmentOptionExtra.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Output parameters, content moving and overlay are enabled only when the address is
        /// optimized or correction is inactive.
        /// </summary>
        public void AddressAdjustmentEnableDependigSettings()
        {
            this.grdOptionAusgabeparameter.IsEnabled = true;
            this.grdOptionMoveContent.IsEnabled = true;
            this.grdOptionOverlay.IsEnabled = true;
        }

        public void AddressAdjustmentDisableDependigSettings()
        {
            this.grdOptionAusgabeparameter.IsEnabled = false;
            this.grdOptionMoveContent.IsEnabled = false;
            this.grdOptionOverlay.IsEnabled = false;
        }

        /// <summary>
        /// Applies the selected preset to the current document or to all documents. The selection
        /// is saved first because AddressAdjustmentHandleChanges may switch it to the newly saved
        /// name. The loop then uses that name, and the field gets back its value from entry before
        /// returning. Returns true only if at least one document was reprocessed.
        /// </summary>
        private bool AddressAdjustmentApply()
        {
            string addressAdjustmentSelectedSave = this.addressAdjustmentSelected;
            if (AddressAdjustmentHandleChanges() == false)
            {
                return false;
            }
            // Nothing is applied, not even to other documents, when the current document itself
            // cannot be optimized.
            if (this.currentDocument.OptimizeAddressPossible() == false)
            {
                this.addressAdjustmentSelected = addressAdjustmentSelectedSave;
                return false;
            }
            // The choice between current and all documents is asked only when more than one
            // document is loaded.
            List<Document> documentList = AddressAdjustmentGetDocumentsList(this.currentDocument, (this.documents.Count > 1));
            bool atLeastOneAdjustmentIsApplied = false;
            foreach (Document doc in documentList)
            {
                if (doc.OptimizeAddressPossible())
                {
                    // A document is skipped when it already has this preset active and optimized.
                    // Any other state gets a new process step.
                    if (doc.Flags.AddressOptimizationActive == false || this.addressAdjustmentSelected != doc.Flags.AddressOptimizationSelected ||
                        doc.Flags.AddressIsOptimized == false)
                    {
                        this.AddressAdjustmentUpdateProcessing(doc);
                        // UpdateProcessing does not set the flag for the inactive selection, so
                        // DocumentProcess runs only for documents that now carry the step.
                        if (doc.Flags.AddressOptimizationActive)
                        {
                            this.DocumentProcess(doc);
                            atLeastOneAdjustmentIsApplied = true;
                        }
                    }
                }
            }
            this.addressAdjustmentSelected = addressAdjustmentSelectedSave;
            return atLeastOneAdjustmentIsApplied;
        }
                
        /// <summary>
        /// Returns whether applying may go on. Inactive and automatic need no saved preset. Invalid
        /// names are rejected with a dialog. A new, renamed or changed preset must be saved after a
        /// Ja/Nein question that defaults to Nein. Declining, or a failed save, returns false.
        /// </summary>
        private bool AddressAdjustmentHandleChanges()
        {
            string message = "";
            string messageOverride = "";
            if (this.addressAdjustmentSelected == "Adresskorrektur inaktiv" || this.addressAdjustmentSelected == "Automatische Adresskorrektur")
            {
                return true;
            }
            if (this.addressAdjustment.SettingNameIsNotAllowed(this.textBoxAddressAdjustmentName.Text))
            {
                string messageText = "Bitte geben Sie einen gültigen Namen für die Adresskorrektur an!" + Environment.NewLine + Environment.NewLine;

                if (String.IsNullOrWhiteSpace(this.textBoxAddressAdjustmentName.Text))
                {
                    messageText += "Der Name darf nicht leer sein.";
                }
                else
                {
                    messageText += "Der Name '" + this.textBoxAddressAdjustmentName.Text + "' kann nicht für das Speichern verwendet werden.";
                }
                MessageBoxWindow msgBox = new MessageBoxWindow("lorbeVel", messageText, "Adresskorrektur", new string[] { "OK" }, "OK");
                msgBox.ShowDialog();
                return false;
            }
            // The overwrite warning is only added to a message. For example, an unchanged "Brief
            // A" whose name matches the selection produces no message and returns true, even
            // though the setting exists.
            if (this.addressAdjustment.SettingExists(this.textBoxAddressAdjustmentName.Text))
            {
                messageOverride = Environment.NewLine + Environment.NewLine + "ACHTUNG: Die vorhandene Adresskorrektur \"" + this.textBoxAddressAdjustmentName.Text + "\" wird dabei überschrieben." + Environment.NewLine + "Trotzdem speichern?";
            }
            if (this.addressAdjustmentSelected == "Neue Adresskorrektur erstellen")
            {
                message = "Soll die neue Adresskorrektur jetzt unter dem Namen \"" + this.textBoxAddressAdjustmentName.Text + "\" gespeichert werden?";
            }
            else if (this.addressAdjustmentSelected != this.textBoxAddressAdjustmentName.Text)
            {
                message = "Der Name der Adresskorrektur wurde geändert. Soll die Adresskorrektur jetzt unter dem neuen Namen \"" + this.textBoxAddressAdjustmentName.Text + "\" gespeichert werden?";
            }
            else if (this.addressAdjustment.SettingIsChanged(this.addressAdjustmentSelected))
            {
                message = "Die Einstellungen der Adresskorrektur wurden geändert. Soll die Adresskorrektur \"" + this.textBoxAddressAdjustmentName.Text + "\" jetzt gespeichert werden?";
            }

            if (!string.IsNullOrWhiteSpace(message))
            {
                string messageText = "Die Adresskorrektur muss gespeichert werden, bevor sie angewendet werden kann." + Environment.NewLine + Environment.NewLine + message + messageOverride;
                MessageBoxWindow msgBox = new MessageBoxWindow("lorbeVel", messageText, "Adresskorrektur", new string[] { "Nein", "Ja" }, "Nein");
                msgBox.ShowDialog();
                if (msgBox.SelectedButton == "Ja")
                {
                    if (this.addressAdjustment.saveSetting(this.textBoxAddressAdjustmentName.Text, false))
                    {
                        settingsChanged = true;
                        this.addressAdjustment.setGlobalAreas(this.currentDocument);
                        this.addressAdjustment.setGlobalAreas(this.outputAreas);
                        this.sep.SetOutputAreas(this.outputAreas);
                        // After saving, the selection becomes the typed name so that the
                        // processing step records the saved preset.
                        this.addressAdjustmentSelected = this.textBoxAddressAdjustmentName.Text;
                        return true;
                    }
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes the correction from the current document or from all documents that have it
        /// active, and reprocesses each one. It does not check OptimizeAddressPossible. Returns
        /// true if at least one document was reset.
        /// </summary>
        private bool AddressAdjustmentReset()
        {
            List<Document> documentList = AddressAdjustmentGetDocumentsList(this.currentDocument, (this.documents.Count > 1), true);
            bool atLeastOneAdjustmentIsRemoved = false;
            foreach (Document doc in documentList)
            {
                if (doc.Flags.AddressOptimizationActive)
                {
                    doc.RemoveProcessStep(Document.ProcessStepId.AddressAdjustment);
                    doc.Flags.SetAddressOptimizationInactive();
                    doc.Flags.ClearAddressOptimizationSelected();
                    this.DocumentProcess(doc);
                    atLeastOneAdjustmentIsRemoved = true;
                }
            }
            return atLeastOneAdjustmentIsRemoved;
        }

        /// <summary>
        /// Returns a new list holding only the given document unless there are several documents.
        /// In that case the user is asked, and any answer other than "Aktuelles Dokument" returns
        /// the this.documents list itself. The wording differs for reset and apply.
        /// </summary>
        private List<Document> AddressAdjustmentGetDocumentsList(Document document, bool isMultiDocument, bool isReset = false)
        {
            List<Document> documentList = new List<Document>() {document};
            if (isMultiDocument)
            {
                string messageMultiDocument;
                string[] selectList;
                if (isReset)
                {
                    messageMultiDocument = "Soll die Adresskorrektur für alle korrigierten Dokument zurückgesetzt werden oder nur für das aktuelle Dokument?";
                    selectList = new string[] { "Aktuelles Dokument", "Alle korrigierten Dokumente" };
                }
                else
                {
                    messageMultiDocument = "Soll die Adresskorrektur \"" + this.addressAdjustmentSelected + "\" auf alle fehlerhaften Dokument angewendet werden oder nur auf das aktuelle Dokument?";
                    selectList = new string[] { "Aktuelles Dokument", "Alle fehlerhaften Dokumente" };
                }
                MessageBoxWindow msgBoxMultiDocument = new MessageBoxWindow("lorbeVel", messageMultiDocument, "Adresskorrektur", selectList, "Aktuelles Dokument");
                msgBoxMultiDocument.ShowDialog();
                if (msgBoxMultiDocument.SelectedButton != "Aktuelles Dokument")
                {
                    documentList = this.documents;
                }
            }
            return documentList;
        }

        /// <summary>
        /// For a document whose address can be optimized, an inactive selection is first switched
        /// to the favourite, or to automatic correction if there is no favourite. applyOnSelect is
        /// off during that switch, so the selection handler does not click apply. The step is then
        /// updated with the new selection.
        /// </summary>
        public void AddressAdjustmentCheckProcessing(Document document)
        {
            if (document.OptimizeAddressPossible())
            {
                if (this.addressAdjustmentSelected == "Adresskorrektur inaktiv")
                {
                    this.addressAdjustment.applyOnSelect = false;
                    if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.AddressAdjustmentFavoriteSetting))
                    {
                        this.comboBoxListSettingsAddressAdjustment.SelectedItem = Properties.Settings.Default.AddressAdjustmentFavoriteSetting;
                    }
                    else
                    {
                        this.comboBoxListSettingsAddressAdjustment.SelectedItem = "Automatische Adresskorrektur";
                    }
                    this.addressAdjustment.applyOnSelect = true;
                }
                AddressAdjustmentUpdateProcessing(document);
            }
        }

        /// <summary>
        /// Keeps the document's process step in line with the current selection. If optimizing is
        /// impossible or the selection is inactive, the step and its flags are removed. Otherwise
        /// the step is added or updated, and the selected name is stored on the document for the
        /// skip check in AddressAdjustmentApply.
        /// </summary>
        private void AddressAdjustmentUpdateProcessing(Document document)
        {
            if (this.addressAdjustment == null) { return; }
            if (document == null) { return; }
            if (document.OptimizeAddressPossible() == false || this.addressAdjustmentSelected == "Adresskorrektur inaktiv")
            {
                document.RemoveProcessStep(Document.ProcessStepId.AddressAdjustment);
                document.Flags.SetAddressOptimizationInactive();
                document.Flags.ClearAddressOptimizationSelected();
            }
            else
            {
                // Areas and extra options come from the loaded preset, but the sender text is
                // always the default sender from the app settings, not the text box.
                Document.AddressAdjustmentSettings settings = new Document.AddressAdjustmentSettings
                {
                    Name = this.addressAdjustmentSelected,
                    outputArea_sender = this.addressAdjustment.outputArea_sender,
                    outputArea_recipient = this.addressAdjustment.outputArea_recipient,
                    CoverSheet = this.addressAdjustment.CoverSheet,
                    OverwriteSender = this.addressAdjustment.OverwriteSender,
                    Sender = Properties.Settings.Default.DefaultSenderAddress
                };
                // Both force flags are off. Target and print areas come from the document's own
                // options, and masking comes from the app settings.
                Document.AddressAdjustmentParameters parameters = new Document.AddressAdjustmentParameters
                {
                    Settings = settings,
                    ForceAddressAdjustment = false,
                    ForceCoverSheet = false,
                    TargetArea = document.Options.AddressAdjustmentTargetArea,
                    MaskTargetArea = Properties.Settings.Default.MaskRestrictedArea,
                    PrintSenderArea = document.Options.AddressAdjustmentSenderPrintArea,
                    PrintRecipientArea = document.Options.AddressAdjustmentRecipientPrintArea
                };
                document.AddOrUpdateProcessStep(Document.ProcessStepId.AddressAdjustment, parameters);
                document.Flags.SetAddressOptimizationActive();
                document.Flags.SetAddressOptimizationSelected(this.addressAdjustmentSelected);
            }
        }
        #endregion

        #endregion
    }
}
