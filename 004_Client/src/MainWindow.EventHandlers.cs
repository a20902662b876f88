/*
 * Handles the main window's UI events for print options, content shifting, letterhead overlay,
 * registered-mail and PZA options, the document and attachment lists, address correction and
 * collapsible option sections. Most handlers store the choice in Settings.Default or the shared
 * Arguments, apply it to the loaded documents, and then refresh prices, the document grid and the
 * current document view, in that order. The handlers share window state such as documents,
 * currentDocument, currentAttachment, currentBranding and postalOutBoxWindow.
 * CreateSessionFromDocuments writes each document, with its attachments merged in, as a numbered
 * PDF with a JSON metadata file into a new session folder. It also adds a parameter.txt, then
 * switches to the automatic workflow and starts a one-second timer.
 */
using Client.Businesslogic;
using Client.Entities;
using Client.Model;
using Client.Properties;
using Microsoft.Win32;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Forms = System.Windows.Forms;
using Patagames.Pdf.Enums;
using static Client.Entities.Argument;
using System.Windows.Interop;

namespace Client
{
	public partial class MainWindow : Window
	{
		private void buttonUpdate_Click(object sender, RoutedEventArgs e)
		{
			// Only records the user's answer in installFoundUpdate, with Yes as the default
			// button. The handler itself starts no installation.
			this.installFoundUpdate = (MessageBox.Show("Eine neue Programmversion ist verfügbar." + Environment.NewLine + "Das Update kann automatisch nach dem Schließen des lorbeVel digiBrief Clients installiert werden." + Environment.NewLine + Environment.NewLine + "Soll die neue Programmversion installiert werden?", "lorbeVel Update verfügbar", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes);
		}

		private void buttonSetup_Click(object sender, RoutedEventArgs e)
		{
			// ShowDialog is modal, so everything below runs after the settings window has closed,
			// based on the flags it left behind.
			SettingsWindow settingsWindow = new SettingsWindow(this.openApiService, this.coreSystemInfo, this.currentUserInfo, this.currentCompanyBillingInfo, this.currentBranding, this.ocrHelper != null);
			settingsWindow.ShowDialog();
			if (settingsWindow.settingsChanged)
			{
				// Settings are saved only when the dialog reports a change. Both the application
				// settings and the user settings are written.
				settingsChanged = true;
				Settings.Default.Save();
				
                SaveUserSettings();

                // When the OCR image scale changes, each document's OCR cache is reset, because
                // results cached at the old scale no longer match. Without an OCR helper this step
                // is skipped.
                if (ocrHelper != null)
                {
                    ocrHelper.SetImageScale(Client.Properties.Settings.Default.OcrDpi);
                    if (ocrHelper.ImageScaleCanged())
                    {
                        foreach (Document doc in documents)
                        {
                            doc.OcrCache.Reset();
                        }
                    }
                }

            }
            // The steps from here on run whether or not settings changed, so the list size and
            // outbox view always reflect the current state.
            AutoSizeDocumentList();
			if (this.postalOutBoxWindow != null)
			{
				this.postalOutBoxWindow.RefreshDocumentInfos(false);
			}
			// An expired password that was not replaced in the dialog ends the server session.
			if (settingsWindow.passwortExpired)
			{
				MessageBox.Show("Ihr Passwort ist abgelaufen. Da Sie kein neues Passwort festgelegt haben, werden Sie vom lorbeVel-Server abgemeldet.", "lorbeVel - Hinweis", MessageBoxButton.OK);
				LogoutFromCoreSystem();
			}
			// After a proxy change, a logged-in user is logged out first, and then the new proxy
			// is applied. The proxy is applied even when nobody is logged in.
			if (settingsWindow.proxyChanged)
			{
				if (this.coreServiceLoggedIn)
				{
					MessageBox.Show("Netzwerkeinstellungen wurden geändert. Bitte melden Sie sich neu an.", "lorbeVel: Fehler", MessageBoxButton.OK);
					LogoutFromCoreSystem();
				}
				this.SetWebProxy();
			}
			this.SetUi();
			AddressAdjustmentUpdateSenderText();
			this.EnableDisableSendButtons(null);
		}

		private void buttonPortal_Click(object sender, RoutedEventArgs e)
		{
			// Branding is loaded lazily on first use. The portal URL from the branding wins, and
			// the built-in address is used only when that URL is empty or whitespace.
			if (this.currentBranding == null)
			{
				this.currentBranding = this.LoadBranding();
			}
			if (!string.IsNullOrWhiteSpace(this.currentBranding.Portal.Url))
			{
				Process.Start(this.currentBranding.Portal.Url);
				return;
			}
			Process.Start("https://portal.example/login/");
		}

		private void buttonPostalOutBox_Click(object sender, RoutedEventArgs e)
		{
			// Branding is loaded first because the outbox window's constructor reads HidePriceText
			// from it.
			if (this.currentBranding == null)
			{
				this.currentBranding = this.LoadBranding();
			}
			// The outbox window is created once and then reused. It gets a callback for refreshing
			// payment data and the feature flags for the document cache.
			if (this.postalOutBoxWindow == null)
			{
                this.postalOutBoxWindow = new PostalOutBoxWindow(
                    new Func<bool>(this.CallBackPaymentRefresh),
                    this.currentBranding.Text.HidePriceText,
                    this.postalOutBoxMaxDays,
                    this.featureDocumentCacheGetContentAllowed,
                    this.featureDocumentCacheSaveAllAllowed);
			}
			if (this.postalOutBoxWindow != null)
			{
				// The current service client is handed over on every open, so a reused window uses
				// the client from the latest login.
				this.postalOutBoxWindow.SetCoreServiceClient(this.openApiService);
				// A minimized or hidden window is restored and shown, then brought to the front.
				if (this.postalOutBoxWindow.WindowState == WindowState.Minimized)
				{
					this.postalOutBoxWindow.WindowState = WindowState.Normal;
				}
				if (!this.postalOutBoxWindow.IsVisible)
				{
					this.postalOutBoxWindow.Show();
				}
				this.postalOutBoxWindow.Activate();
			}
		}

		private void rbFarbDruck_Checked(object sender, RoutedEventArgs e)
		{
			// Color printing renders both viewers without flags, so pages show in full color. The
			// unchecked handler switches both to grayscale.
			this.pdfViewerDocument.RenderFlags = RenderFlags.None;
			this.pdfViewerAttachment.RenderFlags = RenderFlags.None;
			// The color choice is stored in Arguments and copied to each document that has a
			// letter. Unlike duplex, it triggers no reprocessing and no repricing here.
			Arguments.SetColor(this.rBFarbDruck.IsChecked);
			foreach (Document doc in this.documents)
			{
				if (doc.Letter != null)
				{
					doc.Letter.Colored = this.rBFarbDruck.IsChecked.Value;
				}
			}
			this.changeImage(this.rBFarbDruck.IsChecked.Value, this.rBduplex.IsChecked.Value);
			this.grdDocumentList.Items.Refresh();
			this.DocumentUiRefresh(this.currentDocument, false);
		}

		private void rBFarbDruck_Unchecked(object sender, RoutedEventArgs e)
		{
			this.pdfViewerDocument.RenderFlags = RenderFlags.FPDF_GRAYSCALE;
			this.pdfViewerAttachment.RenderFlags = RenderFlags.FPDF_GRAYSCALE;
			Arguments.SetColor(this.rBFarbDruck.IsChecked);
			foreach (Document doc in this.documents)
			{
				if (doc.Letter != null)
				{
					doc.Letter.Colored = this.rBFarbDruck.IsChecked.Value;
				}
			}
			this.changeImage(this.rBFarbDruck.IsChecked.Value, this.rBduplex.IsChecked.Value);
			this.grdDocumentList.Items.Refresh();
			this.DocumentUiRefresh(this.currentDocument, false);
		}

		/// <summary>
		/// Handles both checking and unchecking duplex, taking the new state from the radio button.
		/// </summary>
		private void rBDuplex_Changed(object sender, RoutedEventArgs e)
		{
			bool value = this.rBduplex.IsChecked.Value;
			bool anyDocumentChanged = false;
			Arguments.SetDuplex(value);
			foreach (Document doc in this.documents)
			{

				// Only documents whose letter differs from the new value are reprocessed. For
				// example, with three documents of which two are already duplex, only one is
				// processed.
				if (doc.Letter != null && doc.Letter.Duplex != value)
				{
					doc.Letter.Duplex = value;
					this.DocumentProcess(doc);
					anyDocumentChanged = true;
				}
			}
			this.changeImage(this.rBFarbDruck.IsChecked.Value, this.rBduplex.IsChecked.Value);
			this.grdDocumentList.Items.Refresh();
			// Prices and the document view are refreshed only if at least one document was
			// reprocessed. The icon and the grid are refreshed in every case.
			if (anyDocumentChanged)
			{
				this.DocumentsUpdatePrices();
				this.DocumentShow(this.currentDocument);
				this.DocumentUiRefresh(this.currentDocument, false);
			}
		}

		/// <summary>
		/// Picks one of four print-mode icons from the two flags. For example, colored=true and
		/// duplex=false shows the color simplex image.
		/// </summary>
		private void changeImage(bool colored, bool duplex)
		{
			if (!colored && !duplex)
			{
				this.druckArtImage.Source = new BitmapImage(new Uri("Resources/sw_simplex_t.png", UriKind.Relative));
				return;
			}
			if (colored && !duplex)
			{
				this.druckArtImage.Source = new BitmapImage(new Uri("Resources/farbe_simplex_t.png", UriKind.Relative));
				return;
			}
			if (!colored)
			{
				if (duplex)
				{
					this.druckArtImage.Source = new BitmapImage(new Uri("Resources/sw_duplex_t.png", UriKind.Relative));
					return;
				}
			}
			if (colored)
			{
				if (duplex)
				{
					this.druckArtImage.Source = new BitmapImage(new Uri("Resources/farbe_duplex_t.png", UriKind.Relative));
				}
			}
		}

		private void checkBoxMoveContent_Changed(object sender, RoutedEventArgs e)
		{
			// Returns early when the stored value already matches the checkbox, so an event that
			// brings no new value does not update the documents again.
			if (Settings.Default.MoveContentActive == this.checkBoxMoveContent.IsChecked.Value)
			{
				return;
			}
			Settings.Default.MoveContentActive = this.checkBoxMoveContent.IsChecked.Value;
			this.MoveContentUpdateUi();
			this.MoveContentUpdateDocuments();
		}

		private void rBMoveContentMode_Changed(object sender, RoutedEventArgs e)
		{
			// The mode is stored as "firstPage" or "allPages". Documents are updated only when
			// content shifting is active, because an inactive shift has nothing to redraw.
			if (this.rBMoveContentFirst.IsChecked.Value)
			{
				if (Settings.Default.MoveContentModus == "firstPage")
				{
					return;
				}
				Settings.Default.MoveContentModus = "firstPage";
			}
			else
			{
				if (Settings.Default.MoveContentModus == "allPages")
				{
					return;
				}
				Settings.Default.MoveContentModus = "allPages";
			}
			if (Settings.Default.MoveContentActive)
			{
				this.MoveContentUpdateDocuments();
			}
		}

		private void btnMoveContentUp_Click(object sender, RoutedEventArgs e)
		{
			// A current document is required, because the step and limit come from its Options.
			if (this.currentDocument == null)
			{
				return;
			}
			// The check is made before the step is applied, so the offset can pass the limit by
			// less than one step. For example, with limit 10 and step 4, the offset goes 0, -4,
			// -8, -12 and then stops.
			if (Settings.Default.MoveContentVOffset <= -this.currentDocument.Options.MoveContentVerticalLimit)
			{
				return;
			}
			Settings.Default.MoveContentVOffset -= this.currentDocument.Options.MoveContentVerticalStep;
			this.MoveContentUpdateDocuments();
		}

		private void btnMoveContentLeft_Click(object sender, RoutedEventArgs e)
		{
			if (this.currentDocument == null)
			{
				return;
			}
			if (Settings.Default.MoveContentHOffset <= -this.currentDocument.Options.MoveContentHorizontalLimit)
			{
				return;
			}
			Settings.Default.MoveContentHOffset -= this.currentDocument.Options.MoveContentHorizontalStep;
			this.MoveContentUpdateDocuments();
		}

		private void btnMoveContentCenter_Click(object sender, RoutedEventArgs e)
		{
			// Centering needs no current document. It does nothing if both offsets are already
			// zero.
			if (Settings.Default.MoveContentHOffset == 0 && Settings.Default.MoveContentVOffset == 0)
			{
				return;
			}
			Settings.Default.MoveContentHOffset = 0;
			Settings.Default.MoveContentVOffset = 0;
			this.MoveContentUpdateDocuments();
		}

		private void btnMoveContentRight_Click(object sender, RoutedEventArgs e)
		{
			if (this.currentDocument == null)
			{
				return;
			}
			// Moving right raises the horizontal offset toward +limit, mirroring the left button.
			if (Settings.Default.MoveContentHOffset >= this.currentDocument.Options.MoveContentHorizontalLimit)
			{
				return;
			}
			Settings.Default.MoveContentHOffset += this.currentDocument.Options.MoveContentHorizontalStep;
			this.MoveContentUpdateDocuments();
		}

		private void btnMoveContentDown_Click(object sender, RoutedEventArgs e)
		{
			if (this.currentDocument == null)
			{
				return;
			}
			// Moving down raises the vertical offset toward +limit, mirroring the up button.
			if (Settings.Default.MoveContentVOffset >= this.currentDocument.Options.MoveContentVerticalLimit)
			{
				return;
			}
			Settings.Default.MoveContentVOffset += this.currentDocument.Options.MoveContentVerticalStep;
			this.MoveContentUpdateDocuments();
		}

		private void checkBoxOverlay_Changed(object sender, RoutedEventArgs e)
		{
			if (Settings.Default.OverlayActive == this.checkBoxOverlay.IsChecked.Value)
			{
				return;
			}
			Settings.Default.OverlayActive = this.checkBoxOverlay.IsChecked.Value;
			// When the overlay is switched on with no file chosen, a click on the select button is
			// raised, which opens the file dialog. The method then returns, so updating the
			// documents is left to that handler when a file is picked.
			if (Settings.Default.OverlayActive)
			{
				if (string.IsNullOrWhiteSpace(Settings.Default.OverlaySelected))
				{
					this.buttonOverlaySelect.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, this.checkBoxOverlay));
					this.OverlayUpdateUi();
					return;
				}
				// A file is already chosen but not loaded yet, so it is loaded and checked before
				// the documents are updated.
				if (this.overlayPdf == null)
				{
					this.LoadAndCheckOverlay(Settings.Default.OverlaySelected);
					this.OverlayUpdateUi();
				}
			}
			this.OverlayUpdateDocuments();
		}

		private void buttonOverlaySelect_Click(object sender, RoutedEventArgs e)
		{
			// Remembers the loaded overlay so that picking the same file again reloads nothing.
			// The dialog also opens in that file's folder.
			string previousOverlayFilename = null;
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.CheckFileExists = true;
			openFileDialog.Multiselect = false;
			openFileDialog.Title = "lorbeVel - Kopfbogen auswählen";
			openFileDialog.FileName = "";
			openFileDialog.DefaultExt = ".pdf";
			openFileDialog.Filter = "PDF Dateien|*.pdf";
			if (this.overlayPdf != null)
			{
				openFileDialog.InitialDirectory = Path.GetDirectoryName(this.overlayPdf.Fullname);
				previousOverlayFilename = this.overlayPdf.Fullname;
			}
			// Cancelling leaves the selected overlay unchanged.
			if (openFileDialog.ShowDialog() == false)
			{
				return;
			}
			Settings.Default.OverlaySelected = openFileDialog.FileName;
			if (Settings.Default.OverlaySelected != previousOverlayFilename)
			{
				// The check flag is cleared before loading, so the new file is checked from
				// scratch.
				this.overlayPdfaChecked = false;
				this.LoadAndCheckOverlay(Settings.Default.OverlaySelected);
				this.OverlayUpdateUi();
				this.OverlayUpdateDocuments();
			}
		}

		private void rBOverlayMode_Changed(object sender, RoutedEventArgs e)
		{
			// Same pattern as the content-shift mode: store "firstPage" or "allPages", and update
			// documents only while the overlay is active.
			if (this.rBOverlayFirst.IsChecked.Value)
			{
				if (Settings.Default.OverlayModus == "firstPage")
				{
					return;
				}
				Settings.Default.OverlayModus = "firstPage";
			}
			else
			{
				if (Settings.Default.OverlayModus == "allPages")
				{
					return;
				}
				Settings.Default.OverlayModus = "allPages";
			}
			if (Settings.Default.OverlayActive)
			{
				this.OverlayUpdateDocuments();
			}
		}

		private void checkBoxEinschreibenDe_Changed(object sender, RoutedEventArgs e)
		{
			// While einschreibenIgnoreCheckBoxChange is set, checkbox changes are ignored
			// entirely, including the repricing.
			if (this.einschreibenIgnoreCheckBoxChange)
			{
				return;
			}
			// The type combo box is usable only while its checkbox is checked.
			if (this.checkBoxEinschreibenDe.IsChecked == true)
			{
				this.comboBoxEinschreibenDe.IsEnabled = true;
			}
			else
			{
				this.comboBoxEinschreibenDe.IsEnabled = false;
			}
			// Checkbox changes call DocumentsUpdateBzl with true, while combo selection changes
			// call it with false. Prices are recomputed only after the Bzl update.
			this.DocumentsUpdateBzl(true);
			this.DocumentsUpdatePrices();
			this.DocumentUiRefresh(this.currentDocument, false);
			this.grdDocumentList.Items.Refresh();
		}

		private void checkBoxEinschreibenXq_Changed(object sender, RoutedEventArgs e)
		{
			if (this.einschreibenIgnoreCheckBoxChange)
			{
				return;
			}
			if (this.checkBoxEinschreibenXq.IsChecked == true)
			{
				this.comboBoxEinschreibenXq.IsEnabled = true;
			}
			else
			{
				this.comboBoxEinschreibenXq.IsEnabled = false;
			}
			this.DocumentsUpdateBzl(true);
			this.DocumentsUpdatePrices();
			this.DocumentUiRefresh(this.currentDocument, false);
			this.grdDocumentList.Items.Refresh();
		}

		private void comboBoxEinschreibenDe_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// A new registered-mail type changes the Bzl values and prices, but the grid is not
			// refreshed here.
			this.DocumentsUpdateBzl(false);
			this.DocumentsUpdatePrices();
			this.DocumentUiRefresh(this.currentDocument, false);
		}

		private void comboBoxEinschreibenXq_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.DocumentsUpdateBzl(false);
			this.DocumentsUpdatePrices();
			this.DocumentUiRefresh(this.currentDocument, false);
		}

		private void checkBoxPza_Checked(object sender, RoutedEventArgs e)
		{
			// Turning PZA on disables the registered-mail options and clears both checkboxes.
			this.grdOptionEinschreiben.IsEnabled = false;
			this.DocumentUpdatePza();
			bool einschreibenUnchecked = false;
			if (this.checkBoxEinschreibenDe.IsChecked == true)
			{
				this.checkBoxEinschreibenDe.IsChecked = false;
				einschreibenUnchecked = true;
			}
			if (this.checkBoxEinschreibenXq.IsChecked == true)
			{
				this.checkBoxEinschreibenXq.IsChecked = false;
				einschreibenUnchecked = true;
			}
			// The refresh runs here only when neither registered-mail box had to be cleared.
			// Clearing a box is left to that box's change handling.
			if (!einschreibenUnchecked)
			{
				this.DocumentsUpdatePrices();
				this.DocumentUiRefresh(this.currentDocument, false);
			}
		}

		private void checkBoxPza_Unchecked(object sender, RoutedEventArgs e)
		{
			// Turning PZA off enables the registered-mail options again and reprices.
			this.grdOptionEinschreiben.IsEnabled = true;
			this.DocumentUpdatePza();
			this.DocumentsUpdatePrices();
			this.DocumentUiRefresh(this.currentDocument, false);
		}

		private void comboBoxPzaSenderAddress_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.DocumentUpdatePza();
			this.textBoxPzaSenderAddress.Text = "";
			// Finds the sender key whose parsed display name equals the selected entry and that
			// also has an address in Senders. If several keys match, the last one wins. The
			// address is shown with ", " turned into line breaks, so "Street 1, 12345 Town"
			// becomes two lines.
			foreach (string senderKey in this.currentPzaSetup.SenderOptionsParsed.Keys)
			{
				if (this.currentPzaSetup.SenderSelected == this.currentPzaSetup.SenderOptionsParsed[senderKey].DisplayName && this.currentPzaSetup.Senders.Keys.Contains(senderKey))
				{
					// The matching key is saved as the last used sender.
					Settings.Default.PzaLastSender = senderKey;
					this.textBoxPzaSenderAddress.Text = this.currentPzaSetup.Senders[senderKey].Replace(", ", Environment.NewLine);
				}
			}
		}

		private void textBoxPza_TextChanged(object sender, TextChangedEventArgs e)
		{
			this.DocumentUpdatePza();
			// The Aktenzeichen is read after DocumentUpdatePza has run. Without one, PZA cannot be
			// chosen and is switched off.
			if (string.IsNullOrWhiteSpace(this.currentPzaSetup.Aktenzeichen))
			{
				this.checkBoxPza.IsEnabled = false;
				this.checkBoxPza.IsChecked = false;
				return;
			}
			this.checkBoxPza.IsEnabled = true;
		}

		private void checkBoxPza_Changed(object sender, RoutedEventArgs e)
		{
			this.DocumentUpdatePza();
		}

		private void grdDocumentList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				// Exceptions while selecting or drawing are logged and not rethrown, so a broken
				// document does not end the handler with an error.
				Document document = (Document)this.grdDocumentList.SelectedItem;
				if (document == null)
				{
					// An empty selection only disables the remove button, and the viewer keeps its
					// content.
					this.buttonDocumentRemove.IsEnabled = false;
				}
				else
				{
					this.DocumentSelect(document);
					// The viewer's current page index is passed on before the address rectangle is
					// drawn for the selected document and attachment.
					this.sep.setRecPageNum(this.pdfViewerDocument.CurrentIndex);
					this.sep.DrawRectangle(this.currentDocument, this.currentAttachment, addressAdjustmentConfigurationActive);
					this.EnableDisableSendButtons(null);
					this.buttonDocumentRemove.IsEnabled = true;
				}
			}
			catch (Exception ex)
			{
				this.log.Error("Dokument konnte nicht angezeigt werden: " + ex.Message);
			}
		}

		private void grdDocumentList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			this.tabViewers.SelectedItem = this.tabItemDocument;
		}

		private void buttonDocumentAdd_Click(object sender, RoutedEventArgs e)
		{
			// Several PDFs can be picked at once, and they are loaded in the order the dialog
			// returns.
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.CheckFileExists = true;
			openFileDialog.Multiselect = true;
			openFileDialog.Title = "lorbeVel - PDFs auswählen";
			openFileDialog.FileName = "";
			openFileDialog.DefaultExt = ".pdf";
			openFileDialog.Filter = "PDF Dateien|*.pdf";
			if (openFileDialog.ShowDialog() == false)
			{
				return;
			}
			this.LoadPdfFilesAsDocuments(openFileDialog.FileNames.ToList<string>(), true);
		}

		private void buttonDocumentRemove_Click(object sender, RoutedEventArgs e)
		{
			// currentDocument is cleared after removal, so handlers that run next see no current
			// document until one is selected again.
			this.DocumentRemove(this.currentDocument);
			this.currentDocument = null;
			this.buttonDocumentRemove.IsEnabled = false;
			this.AutoSizeDocumentList();
			this.textBoxSender.Text = "";
			this.textBoxAdresse.Text = "";
			// Setting ItemsSource to null and back makes the grid rebind to the changed list. The
			// first remaining document is then selected, or nothing if the list is empty.
			this.grdDocumentList.ItemsSource = null;
			this.grdDocumentList.ItemsSource = this.documents;
			this.grdDocumentList.SelectedItem = this.documents.FirstOrDefault();
			// Separation is offered again when exactly one document remains.
			if (this.documents.Count == 1)
			{
				this.ButtonSeparieren.IsEnabled = true;
			}
			// With no documents left, the address rectangle is cleared.
			if (this.documents.Count == 0)
			{
				this.sep.DrawRectangle(null, null, false);
			}
			this.SetUiApplyEinschreiben();
			this.EnableDisableSendButtons(null);
		}

		private void buttonDocumentsRemoveAll_Click(object sender, RoutedEventArgs e)
		{
			this.DocumentRemoveAll();
			this.AutoSizeDocumentList();
			this.textBoxSender.Text = "";
			this.textBoxAdresse.Text = "";
			// Removing all documents also resets the separation state and allows adding files and
			// drag-and-drop again.
			this.ButtonSeparieren.Content = "PDF separieren";
			this.ButtonSeparieren.IsEnabled = true;
			this.Separiert = false;
			this.buttonDocumentAdd.IsEnabled = true;
			AllowDrop = true;
			this.sep.DrawRectangle(null, null, false);
			this.SetUiApplyEinschreiben();
			this.EnableDisableSendButtons(null);
		}

		private void grdAttachmentList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				Attachment attachment = (Attachment)this.grdAttachmentList.SelectedItem;
				// An empty selection closes the attachment viewer as well as disabling removal.
				if (attachment == null)
				{
					this.buttonAttachmentRemove.IsEnabled = false;
					this.pdfViewerAttachment.CloseDocument();
				}
				else
				{
					this.AttachmentSelect(attachment);
					this.sep.setRecPageNumAttachment(this.pdfViewerAttachment.CurrentIndex);
					// For attachments the rectangle is always drawn without the address-adjustment
					// configuration mode.
					this.sep.DrawRectangle(this.currentDocument, this.currentAttachment, false);
					this.EnableDisableSendButtons(null);
					this.buttonAttachmentRemove.IsEnabled = true;
				}
			}
			catch (Exception ex)
			{
				this.log.Error("Anhang konnte nicht angezeigt werden: " + ex.Message);
			}
		}

		private void grdAttachmentList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			this.tabViewers.SelectedItem = this.tabItemAttachment;
		}

		private void buttonAttachmentAdd_Click(object sender, RoutedEventArgs e)
		{
			// Attachments are PDFs, and several can be added in one go.
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.CheckFileExists = true;
			openFileDialog.Multiselect = true;
			openFileDialog.Title = "lorbeVel - Anhang auswählen";
			openFileDialog.FileName = "";
			openFileDialog.DefaultExt = ".pdf";
			openFileDialog.Filter = "PDF Dateien|*.pdf";
			if (openFileDialog.ShowDialog() == false)
			{
				return;
			}
			this.LoadPdfFilesAsAttachments(openFileDialog.FileNames.ToList<string>());
		}

		private void buttonAttachmentRemove_Click(object sender, RoutedEventArgs e)
		{
			this.AttachmentRemove(this.currentAttachment);
			// Prices are recomputed because the attachments are part of the priced letter.
			this.DocumentsUpdatePrices();
			this.grdDocumentList.Items.Refresh();
			this.DocumentUiRefresh(this.currentDocument, false);
			this.grdAttachmentList.Items.Refresh();
			// dontChangeTab is set just before the first remaining attachment is reselected, so
			// the selection change that follows can see it.
			this.dontChangeTab = true;
			this.grdAttachmentList.SelectedItem = this.currentDocument.Attachments.FirstOrDefault();
		}

		private void buttonAttachmentsRemoveAll_Click(object sender, RoutedEventArgs e)
		{
			// The attachment view is cleared and the grid is rebound to the current document's
			// now-empty list.
			this.AttachmentRemoveAll();
			this.DocumentsUpdatePrices();
			this.grdDocumentList.Items.Refresh();
			this.DocumentUiRefresh(this.currentDocument, false);
			this.AttachmentClearView();
			this.currentAttachment = null;
			this.grdAttachmentList.ItemsSource = null;
			this.grdAttachmentList.ItemsSource = this.currentDocument.Attachments;
			this.dontChangeTab = true;
			this.grdAttachmentList.SelectedItem = this.currentDocument.Attachments.FirstOrDefault();
			// If no attachment ends up selected, the document tab is shown instead.
			if (this.currentAttachment == null)
			{
				this.tabViewers.SelectedItem = this.tabItemDocument;
			}
		}

		

		private void ButtonApplyCorrection_Click(object sender, RoutedEventArgs e)
		{
			if (this.currentDocument == null)
			{
				return;
			}
			// refreshNeeded collects whether any step changed what the documents display, so the
			// costly refresh runs at most once.
			bool refreshNeeded = false;
			string adjustmentToReselect = null;
			// The button's text decides the mode. In apply mode, a successful apply switches to
			// edit mode and makes the address area read-only.
			if (this.AddressAdjustmentButtonIsApply())
			{
				if (this.AddressAdjustmentApply())
				{
					this.addressAdjustmentConfigurationActive = false;
					this.AddressAdjustmentSetButtonEditText();
					this.addressAreaContext.ReadonlyMode = true;
					this.addressAreaContext.CanChangeAdjustmentSetting = false;
					refreshNeeded = true;
				}
				// Choosing "Adresskorrektur inaktiv" forces a refresh even when the apply call
				// returned false.
				if (this.addressAdjustmentSelected == "Adresskorrektur inaktiv")
				{
					refreshNeeded = true;
				}
			}
			else
			{
				// In edit mode, a successful reset switches back to apply mode, makes the area
				// editable again, and remembers the selected correction so it can be reselected.
				if (this.AddressAdjustmentButtonIsEdit())
				{
					this.addressAdjustmentConfigurationActive = false;
					if (this.AddressAdjustmentReset())
					{
						adjustmentToReselect = this.addressAdjustmentSelected;
						this.AddressAdjustmentSetButtonApplyText();
						this.addressAreaContext.ReadonlyMode = false;
						this.addressAreaContext.CanChangeAdjustmentSetting = true;
						refreshNeeded = true;
					}
				}
			}
			if (refreshNeeded)
			{
				this.DocumentsUpdatePrices();
				this.grdDocumentList.Items.Refresh();
				this.DocumentShow(this.currentDocument);
				this.DocumentUiRefresh(this.currentDocument, true);
				// The remembered correction is reselected with apply-on-select switched off, so
				// the selection does not apply it again. The automatic correction is not
				// reselected.
				if (adjustmentToReselect != null && adjustmentToReselect != "Automatische Adresskorrektur")
				{
					this.allowAddressAdjustmentApplyOnSelect = false;
					this.comboBoxListSettingsAddressAdjustment.SelectedItem = adjustmentToReselect;
					this.allowAddressAdjustmentApplyOnSelect = true;
				}
			}
		}

		private void AddressAdjustmentSetButtonApplyText()
		{
			this.buttonApplyCorrection.Content = addressAdjustmentButtonApplyText;
			this.buttonApplyCorrection.Background = new SolidColorBrush(Colors.MediumSeaGreen);
		}

		private void AddressAdjustmentSetButtonEditText()
		{
			this.buttonApplyCorrection.Content = addressAdjustmentButtonEditText;
			this.buttonApplyCorrection.Background = new SolidColorBrush(Colors.WhiteSmoke);
		}

		private bool AddressAdjustmentButtonIsApply()
		{
			// The button's mode is stored only in its Content text, so the mode checks depend on
			// these exact text values.
			return (string)this.buttonApplyCorrection.Content == addressAdjustmentButtonApplyText;
		}

		private bool AddressAdjustmentButtonIsEdit()
		{
			return (string)this.buttonApplyCorrection.Content == addressAdjustmentButtonEditText;
		}

		private void LabelOption_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Only labels registered in UiCollapseSetup with a non-null target toggle anything.
			// Clicks from any other sender are ignored.
			if (this.UiCollapseSetup == null)
			{
				return;
			}
			if (sender.GetType().FullName != "System.Windows.Controls.Label")
			{
				return;
			}
			Label label = (Label)sender;
			if (!this.UiCollapseSetup.ContainsKey(label.Name))
			{
				return;
			}
			if (this.UiCollapseSetup[label.Name] == null)
			{
				return;
			}
			if (this.UiCollapseSetup[label.Name].Visibility == Visibility.Visible)
			{
				// The first character of the label is taken as the marker and replaced, so "˅
				// Optionen" becomes "> Optionen" when collapsed, and the reverse when expanded.
				label.Content = ">" + label.Content.ToString().Substring(1);
				this.UiCollapseSetup[label.Name].Visibility = Visibility.Collapsed;
				return;
			}
			label.Content = "˅" + label.Content.ToString().Substring(1);
			this.UiCollapseSetup[label.Name].Visibility = Visibility.Visible;
		}

		private void CreateSessionFromDocuments()
		{
			// With no documents, no session is created, and the window is only shown.
			if (this.documents.Count == 0)
			{
				this.Show();
				return;
			}
			string sessionName = "documents";
			NewSession newSession = new NewSession(this.sessionFolder, sessionName, this.currentProcessId);
			if (newSession.IsValid)
			{
				// fileNumber gives each file a six-digit prefix, so the first document becomes
				// "000001_name.pdf" and the order is kept in the file names.
				int fileNumber = 0;
                string pzaId = null;
				string pzaAz = null;
				string pzaSender = null;
				string pzaOptions = null;
				try
				{
					foreach (Document document in this.documents)
					{
						fileNumber++;
						// Each document is saved from its final content level, with its
						// attachments appended.
						string path = System.IO.Path.Combine(newSession.FullPath, fileNumber.ToString("000000") + "_" + document.PdfFilename);
						using Patagames.Pdf.Net.PdfDocument pdfDocument = Patagames.Pdf.Net.PdfDocument.Load(document.GetPdfContent(Document.ContentLevel.Final), null, null);
						if (document.Attachments.Count > 0)
						{
							this.log.Info(string.Format("Dokument {0}: Füge Anhäng an.", document.Id));
							foreach (Attachment attachment in document.Attachments)
							{
								using Patagames.Pdf.Net.PdfDocument attachmentPdf = Patagames.Pdf.Net.PdfDocument.Load(attachment.PdfContent, null, null);
								// In duplex mode an odd page count gets a blank page the size of
								// page one before each attachment, so the attachment starts on a
								// new sheet. For example, a three-page letter becomes four pages,
								// and the attachment starts on page five.
								if (pdfDocument.Pages.Count > 0 && Arguments.Duplex && pdfDocument.Pages.Count % 2 != 0)
								{
									pdfDocument.Pages.InsertPageAt(pdfDocument.Pages.Count, pdfDocument.Pages[0].Width, pdfDocument.Pages[0].Height);
								}
								pdfDocument.Pages.ImportPages(attachmentPdf, null, pdfDocument.Pages.Count);
								attachmentPdf.Dispose();
							}
						}
						pdfDocument.Save(path, Patagames.Pdf.Enums.SaveFlags.NoIncremental, 0);
						pdfDocument.Dispose();
                        this.AddMetadataFile(document, path);
						
						// PZA data is copied into the parameters only when exactly one document is
						// in the session.
						if (this.documents.Count == 1)
						{
							pzaId = document.PzaId;
							pzaAz = document.PzaAz;
							pzaSender = document.PzaSender;
							pzaOptions = document.PzaOptions;
						}
					}
					// parameter.txt holds one key=value pair per line. The print mode comes from
					// Arguments and the Bzl values from the window.
					List<string> contents = new List<string>
					{
						"user=" + this.currentlorbeVelUser,
						"checkuser=false",
						"prio=high",
						"duplex=" + Arguments.Duplex.ToString(),
						"color=" + Arguments.Color.ToString(),
						"bzlDe=" + this.currentBzlDe,
						"bzlXq=" + this.currentBzlXq
					};
					if (!string.IsNullOrWhiteSpace(pzaId))
					{
						contents.Add("pzaId=" + pzaId);
						contents.Add("pzaAz=" + pzaAz);
						contents.Add("pzaSender=" + pzaSender);
						contents.Add("pzaOptions=" + pzaOptions);
					}
					File.WriteAllLines(Path.Combine(newSession.FullPath, "parameter.txt"), contents);
					this.log.Info(string.Format("Session {0} aus {1} Dokumenten erfolgreich erstellt.", sessionName, this.documents.Count));
					// After the session is written, the workflow switches to automatic mode and
					// the session folder is cleaned up and locked.
					Arguments.SetModus(Client.Entities.Argument.Workflow.Auto);
					this.CleanUpAndTryToLockSessionFolder(Client.Entities.Argument.Workflow.Auto);
					if (!this.processIsClosing)
					{
						// Unless the process is closing, a one-second timer is started with
						// autoLeaveTime set three seconds ahead.
						this.autoLeaveTime = DateTime.Now.AddSeconds(3.0);
						this.globalTimer = new DispatcherTimer();
						this.globalTimer.Tick += new EventHandler(this.GlobalTimeEventHandler);
						this.globalTimer.Interval = new TimeSpan(0, 0, 1);
						this.log.Info("Der SessionTimer wurde gestartet.");
						this.globalTimer.Start();
						return;
					}
				}
				catch (Exception ex)
				{
					this.log.Error("Dokumente konnten nicht in Session gespeichert werden: " + ex.Message);
					// On any failure the partly written session folder is removed and the user is
					// told to contact support.
					newSession.Remove();
					MessageBox.Show("Ein unerwarteter Fehler ist aufgetreten. Bitte wenden Sie sich an den Support.", "lorbeVel Fehler");
					return;
				}
			}
			else
			{
				this.log.Error("Session konnte nicht initialisiert werden.");
				MessageBox.Show("Session konnte nicht initialisiert werden.");
			}
		}


        private void AddMetadataFile(Document document, string pdfFullFilename)
       
        {
            {
                DocumentMetaData document_metadata = new DocumentMetaData();

                // Error messages are copied only when the document's flags are invalid or the
                // payment check fails. Otherwise the metadata carries only the addresses.
                if ((document.Flags.IsValid == false) || (!PaymentIsValid()))
                    document_metadata.ErrorMessages = document.ErrorMessages;

                document_metadata.PostalAddress = document.PostalAddress;
				document_metadata.PostalSender = document.PostalSender;

				// The metadata is written next to the PDF with ".json" appended, for example
				// "000001_a.pdf.json".
				File.WriteAllText(pdfFullFilename + ".json", JsonConvert.SerializeObject(document_metadata));
            }
        }
    }
}
