/*
 * Loads the user's shipments from an OpenApiService on a background task, shows them newest first
 * with a count and an optional price sum, and lets the user open or save their PDFs.
 * SetCoreServiceClient must be called first; until then loading and fetching return without doing
 * anything. Background work never touches controls and hands its result back through
 * Dispatcher.BeginInvoke. The loading and reloadPending flags fold reload requests made during a
 * running load into one follow-up load. Closing only hides the window while closingBehaviorHide is
 * true.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using Client.Entities;
using ClientOpenApi;
using log4net;

namespace Client
{
    /// <summary>
    /// Postausgangsbuch: die Sendungen des Benutzers der letzten maxDays Tage (kleiner 1: ohne Limit)
    /// vom lorbeVel-Server. Schließen versteckt es nur, bis SetClosingBehaviorHide(false) gerufen wurde.
    /// </summary>
    public partial class PostalOutBoxWindow : Window
    {
        private readonly ILog log = LogManager.GetLogger(typeof(PostalOutBoxWindow));
        /// <summary>
        /// Called after each successful load; its bool result is ignored and any exception it
        /// throws is only logged.
        /// </summary>
        private readonly Func<bool> paymentRefresh;
        private readonly bool hidePriceText;
        private readonly int maxDays;
        private OpenApiService openApiService;
        private List<PostalOutBoxDocument> documents = new List<PostalOutBoxDocument>();
        private bool closingBehaviorHide = true;
        /// <summary>
        /// True from the start of a load until ShowDocuments runs on the UI thread.
        /// </summary>
        private bool loading;
        /// <summary>
        /// Records that a reload was requested while a load was running.
        /// </summary>
        private bool reloadPending;

        public PostalOutBoxWindow(Func<bool> paymentRefresh, bool hidePriceText, int maxDays, bool documentCacheGetContentAllowed, bool documentCacheSaveAllAllowed)
        {
            InitializeComponent();
            // Lets bound dates and numbers in the grid use the current culture rather than the WPF
            // default language.
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);

            this.paymentRefresh = paymentRefresh;
            this.hidePriceText = hidePriceText;
            this.maxDays = maxDays;
            columnPrice.Visibility = hidePriceText ? Visibility.Collapsed : Visibility.Visible;
            columnSelect.Visibility = documentCacheSaveAllAllowed ? Visibility.Visible : Visibility.Collapsed;
            // Saving several shipments needs the checkbox column, and Save is offered exactly when
            // Open is.
            buttonSaveSelected.Visibility = columnSelect.Visibility;
            buttonOpen.Visibility = documentCacheGetContentAllowed ? Visibility.Visible : Visibility.Collapsed;
            buttonSave.Visibility = buttonOpen.Visibility;
        }

        public void SetCoreServiceClient(OpenApiService openApiService)
        {
            this.openApiService = openApiService;
        }

        public void SetClosingBehaviorHide(bool hide)
        {
            closingBehaviorHide = hide;
        }

        /// <summary>
        /// Lädt die Liste neu; ohne force nur, wenn das Fenster sichtbar ist (sonst beim nächsten Anzeigen).
        /// </summary>
        public void RefreshDocumentInfos(bool force)
        {
            if (force || IsVisible)
            {
                LoadDocumentInfos();
            }
        }

        private void LoadDocumentInfos()
        {
            // Without a service nothing loads and the grid keeps its current content.
            if (openApiService == null)
            {
                return;
            }
            if (loading)
            {
                // The request is served once the current load has finished.
                reloadPending = true;
                return;
            }
            loading = true;
            // The task uses the service captured here, even if SetCoreServiceClient replaces it
            // meanwhile.
            OpenApiService service = openApiService;
            grdDocuments.ItemsSource = new List<LoadingRow> { new LoadingRow { Message = "Die Sendungen werden geladen ..." } };
            textBlockInfo.Text = "";

            Task.Run(() =>
            {
                List<PostalOutBoxDocument> result = null;
                string error = null;
                try
                {
                    // Result blocks only the background thread; a null answer counts as an empty
                    // list.
                    result = (service.GetDocumentInfosAsync(maxDays).Result ?? new List<DocumentInfo>()).Select(ToRow).OrderByDescending(d => d.CreatedDate).ToList();
                }
                catch (Exception ex)
                {
                    // Result wraps failures in an AggregateException, so the inner message is the
                    // one shown.
                    error = (ex.InnerException ?? ex).Message;
                    log.Error("Postausgangsbuch konnte nicht geladen werden.", ex);
                }
                Dispatcher.BeginInvoke(new Action(() => ShowDocuments(result, error)));
            });
        }

        private void ShowDocuments(List<PostalOutBoxDocument> result, string error)
        {
            loading = false;
            if (reloadPending)
            {
                reloadPending = false;
                LoadDocumentInfos();
                return;
            }
            if (result == null)
            {
                grdDocuments.ItemsSource = new List<LoadingRow> { new LoadingRow { Message = "Die Sendungen konnten nicht geladen werden: " + error } };
                return;
            }

            documents = result;
            // The cast gives both branches a common type; an empty result shows one placeholder
            // row instead.
            grdDocuments.ItemsSource = documents.Count > 0 ? (System.Collections.IEnumerable)documents : new List<LoadingRow> { new LoadingRow { Message = "Keine Sendungen in diesem Zeitraum." } };
            // For maxDays 30 and prices 1.00, 2.50 and null this gives "3 Sendung(en) der letzten
            // 30 Tage, Summe 3.50 €" with the separator of the current culture; a missing price
            // counts as 0.
            textBlockInfo.Text = string.Format("{0} Sendung(en)", documents.Count) + (maxDays > 0 ? string.Format(" der letzten {0} Tage", maxDays) : "")
                + (hidePriceText ? "" : string.Format(", Summe {0:N2} €", documents.Sum(d => d.Price ?? 0)));
            try
            {
                // Failing to refresh the payment data must not undo the list that is already
                // shown.
                paymentRefresh?.Invoke();
            }
            catch (Exception ex)
            {
                log.Error("Zahlungsdaten konnten nicht aktualisiert werden.", ex);
            }
        }

        private static PostalOutBoxDocument ToRow(DocumentInfo info)
        {
            // Looks up the first document option with the given name; null if there is none or no
            // option list.
            Func<string, string> option = name => info.DocumentOptions?.FirstOrDefault(o => o.Name == name)?.Value;
            // A missing or unparsable value leaves the flag false.
            bool.TryParse(option("Colored"), out bool colored);
            bool.TryParse(option("Duplex"), out bool duplex);
            DocumentAddress a = info.Address;
            // A full address has its line breaks turned into ", "; otherwise the non-empty parts
            // are joined, so a name of two empty strings trims to "" and is dropped.
            string address = a == null ? null : !string.IsNullOrWhiteSpace(a.Full) ? a.Full.Replace("\r\n", ", ").Replace("\n", ", ")
                : string.Join(", ", new[] { a.Company, (a.FirstName + " " + a.LastName).Trim(), (a.StreetName + " " + a.HouseNumber).Trim(), (a.ZipCode + " " + a.City).Trim() }.Where(p => !string.IsNullOrWhiteSpace(p)));
            return new PostalOutBoxDocument
            {
                DocumentId = info.DocumentId,
                CreatedDate = info.CreatedDate,
                SentDate = info.SentDate,
                Username = info.Username,
                Address = address,
                CountryIso = a?.CountryIso,
                Colored = colored,
                Duplex = duplex,
                Bzl = option("BZL"),
                Pages = info.Pages,
                Sheets = info.Sheets,
                Price = info.Price,
                DocumentStatus = info.Status,
                Status = info.DocumentLogs?.LastOrDefault()?.Message ?? info.Status,
                Filename = option("Filename")
            };
        }

        private static string PdfName(PostalOutBoxDocument document)
        {
            // GetFileName strips any directory, so a stored "C:\x\Rechnung" with id 42 becomes
            // "42_Rechnung.pdf".
            string name = string.IsNullOrWhiteSpace(document.Filename) ? "Brief.pdf" : Path.GetFileName(document.Filename);
            return document.DocumentId + "_" + (name.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ? name : name + ".pdf");
        }

        private void buttonRefresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshDocumentInfos(true);
        }

        private void buttonOpen_Click(object sender, RoutedEventArgs e)
        {
            if (grdDocuments.SelectedItem is PostalOutBoxDocument document)
            {
                // Opens from the temp folder; an earlier file with the same name is overwritten.
                FetchPdfs(new List<PostalOutBoxDocument> { document }, d => Path.Combine(Path.GetTempPath(), PdfName(d)), true);
            }
        }

        private void grdDocuments_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click acts only while Open is shown and no fetch is running.
            if (buttonOpen.Visibility == Visibility.Visible && buttonOpen.IsEnabled)
            {
                buttonOpen_Click(sender, e);
            }
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            if (!(grdDocuments.SelectedItem is PostalOutBoxDocument document))
            {
                return;
            }
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog { FileName = PdfName(document), Filter = "PDF-Dateien (*.pdf)|*.pdf" };
            if (dialog.ShowDialog(this) == true)
            {
                string filename = dialog.FileName;
                // Exactly one document goes into the list, so the fixed path is used once.
                FetchPdfs(new List<PostalOutBoxDocument> { document }, d => filename, false);
            }
        }

        private void buttonSaveSelected_Click(object sender, RoutedEventArgs e)
        {
            // Only shipments from the last successful load can be selected.
            List<PostalOutBoxDocument> selected = documents.Where(d => d.IsSelected).ToList();
            if (selected.Count == 0)
            {
                textBlockAction.Text = "Bitte markieren Sie die zu speichernden Sendungen.";
                return;
            }
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog { Description = "lorbeVel - Verzeichnis für die PDF-Dateien wählen" };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string folder = dialog.SelectedPath;
                // Each PDF goes into the chosen folder under its PdfName, so ids keep the names
                // unique.
                FetchPdfs(selected, d => Path.Combine(folder, PdfName(d)), false);
            }
        }

        /// <summary>
        /// Holt die PDFs aus dem Dokumentenspeicher des Servers (im Hintergrund), schreibt sie nach
        /// pathFor und öffnet sie auf Wunsch.
        /// </summary>
        private void FetchPdfs(List<PostalOutBoxDocument> list, Func<PostalOutBoxDocument, string> pathFor, bool open)
        {
            OpenApiService service = openApiService;
            if (service == null)
            {
                return;
            }
            // Disabled until the dispatcher callback below runs, so fetches cannot overlap.
            buttonOpen.IsEnabled = buttonSave.IsEnabled = buttonSaveSelected.IsEnabled = false;
            textBlockAction.Text = "PDF wird vom Server geladen ...";

            Task.Run(() =>
            {
                int done = 0;
                string error = null;
                foreach (PostalOutBoxDocument document in list)
                {
                    try
                    {
                        byte[] content = service.GetDocumentContentAsync(document.DocumentId).Result;
                        // An empty answer is treated like a failure and reported for this
                        // document.
                        if (content == null || content.Length == 0)
                        {
                            throw new InvalidOperationException("Das Dokument liegt nicht mehr im Dokumentenspeicher.");
                        }
                        string path = pathFor(document);
                        File.WriteAllBytes(path, content);
                        if (open)
                        {
                            Process.Start(path);
                        }
                        done++;
                    }
                    catch (Exception ex)
                    {
                        // Only the last error is kept; the loop goes on with the next document.
                        error = (ex.InnerException ?? ex).Message;
                        log.Error("PDF der Sendung " + document.DocumentId + " nicht geladen.", ex);
                    }
                }
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Opening without errors clears the status text; saving reports how many files
                    // were written.
                    textBlockAction.Text = error != null ? string.Format("{0} von {1} PDF-Datei(en) geladen. Fehler: {2}", done, list.Count, error)
                        : open ? "" : string.Format("{0} PDF-Datei(en) gespeichert.", done);
                    buttonOpen.IsEnabled = buttonSave.IsEnabled = buttonSaveSelected.IsEnabled = true;
                }));
            });
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // Every time the window is shown the list reloads, which also serves
                // RefreshDocumentInfos calls skipped while it was hidden.
                LoadDocumentInfos();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (closingBehaviorHide)
            {
                // Cancelling the close and hiding keeps this instance and its loaded list for the
                // next showing.
                e.Cancel = true;
                Hide();
            }
        }
    }
}
