/*
 * Lets the user type comma-separated fax numbers, normalises and checks each one, and sends the
 * document with its attachments as one encrypted PDF for every number that passed. Each typed
 * number becomes a FaxNumberStatus row in the grid: an empty Status marks it as sendable, while
 * any text is either the reason it was rejected or, after sending, the outcome. The send handler
 * merges the PDFs, builds a DocumentInfo, encrypts its content in place, waits on the service call
 * and writes per-number results back into the same rows. Progress goes to textBlockReport through
 * SetReportText, which forces a repaint while the UI thread is busy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ClientOpenApi;
using Client.Businesslogic;
using Client.Entities;
using log4net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Threading;
using System.Security.Cryptography;
using CalbeTor;
using DocumentInfo = ClientOpenApi.DocumentInfo;

namespace Client
{
    /// <summary>
    /// Lógica de interacción para FaxWindow.xaml
    /// </summary>
    public partial class FaxWindow : Window
    {
        private OpenApiService openApiService;
        private CoreSystemInfo coreSystemInfo;
        private CoreSystemPublicKey coreSystemPublicKey;
        private OutputInfo outputInfo;
        private ILog log;
        private Document document;
        private bool allowXq;
        /// <summary>
        /// Set only after a fully successful send in "ifErrors" mode, so the automatic close pauses
        /// for a second and the result can still be read.
        /// </summary>
        private bool waitBeforeClose;
        
        /// <summary>
        /// Status holds the German message shown in the grid, and an empty string means the number
        /// may be sent. The class raises no change notifications, so the grid has to be rebound or
        /// refreshed after edits.
        /// </summary>
        private class FaxNumberStatus
        {
            public string FaxNumber { get; set; }
            public string Status { get; set; }
        }

        private List<FaxNumberStatus> FaxNumbers = new List<FaxNumberStatus>();
        private List<char> NumberCharacters = new List<char>() { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
        /// <summary>
        /// Matches a plus followed by 7 to 17 digits, with single spaces allowed between them.
        /// Normalised numbers contain no spaces, so a valid one has 8 to 18 characters, which are
        /// the limits GetVerificationStatus checks.
        /// </summary>
        private Regex FaxNumberRegex = new Regex(@"^\+(?:[0-9] ?){6,16}[0-9]$");

        /// <summary>
        /// Queued on the dispatcher only to let pending rendering run; it does nothing itself.
        /// </summary>
        private Action EmptyDelegate = delegate () { };

        public FaxWindow(OpenApiService coreService, CoreSystemInfo coreSystemInfo, CoreSystemPublicKey coreSystemPublicKey, OutputInfo outputInfo, Document document, bool allowXq)
        {
            InitializeComponent();

            log = log4net.LogManager.GetLogger(typeof(SettingsWindow));
            openApiService = coreService;
            this.coreSystemInfo = coreSystemInfo;
            this.coreSystemPublicKey = coreSystemPublicKey;
            this.outputInfo = outputInfo;
            this.document = document;
            this.allowXq = allowXq;
            grdFaxNumbers.ItemsSource = FaxNumbers;
            buttonSend.IsEnabled = false;

            // In "ifErrors" mode a fully successful send closes the window on its own, and this
            // label tells the user so in advance.
            if (Client.Properties.Settings.Default.VersandStatus == "ifErrors")
            {
                labelAutoClose.Visibility = Visibility.Visible;
            }

            textBoxFaxNumbers.Focus();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {

        }

        private void textBoxFaxNumbers_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The list is rebuilt on every keystroke, and resetting ItemsSource to null first
            // makes the grid pick up the new instance.
            grdFaxNumbers.ItemsSource = null;
            FaxNumbers = new List<FaxNumberStatus>();
            if (string.IsNullOrWhiteSpace(textBoxFaxNumbers.Text))
            {
                grdFaxNumbers.ItemsSource = FaxNumbers;
                return;
            }
            string[] faxNumbers = textBoxFaxNumbers.Text.Split(',');
            foreach (string fn in faxNumbers)
            {
                string optimizedFaxNumber = GetOptimizedFaxNumber(fn);
                if(!string.IsNullOrWhiteSpace(optimizedFaxNumber))
                {
                    FaxNumbers.Add(new FaxNumberStatus() { FaxNumber = optimizedFaxNumber, Status = GetVerificationStatus(optimizedFaxNumber) });
                }
               
            }
            grdFaxNumbers.ItemsSource = FaxNumbers;
            // Sending is possible as soon as at least one number passed all checks; rejected
            // numbers are simply skipped.
            if (FaxNumbers.Where(f => f.Status == "").Count() > 0)
            {
                buttonSend.IsEnabled = true;
            }
            else
            {
                buttonSend.IsEnabled = false;
            }
        }

        /// <summary>
        /// Keeps only a leading plus and the digits, then turns national and 00 prefixes into
        /// +-form, assuming Germany for a single leading 0. For example "0049 30/123" becomes
        /// "+4930123", "030-12 34" becomes "+493012 34" without the space, i.e. "+49301234", and
        /// "+1 (555) 12" becomes "+155512". Input with no digits and no plus returns "", which the
        /// caller drops.
        /// </summary>
        private string GetOptimizedFaxNumber(string faxNumber)
        {
            if (string.IsNullOrEmpty(faxNumber))
            {
                return null;
            }

            string resultNumber = "";

            string number = faxNumber.Trim();

            int startindex = 0;
            if (number.StartsWith("+"))
            {
                resultNumber = "+";
                startindex = 1;
            }
            for (int i = startindex; i < number.Length; i++)
            {
                char c = number[i];
                if (NumberCharacters.Contains(c))
                {
                    resultNumber += c;
                }
            }

            string optimizedNumber = "";

            // A number that already starts with "+" matches neither branch and is kept as it is.
            if (resultNumber.StartsWith("00"))
            {
                optimizedNumber = "+" + resultNumber.Substring(2);
            }
            else if (resultNumber.StartsWith("0"))
            {
                optimizedNumber = "+49" + resultNumber.Substring(1);
            }
            else
            {
                optimizedNumber = resultNumber;
            }


            return optimizedNumber;
        }


        /// <summary>
        /// Returns "" for a sendable number, otherwise the first failing reason. Checks run in a
        /// fixed order: format and length, then country code, then mobile prefix.
        /// </summary>
        private string GetVerificationStatus(string faxNumber)
        {
            if (!FaxNumberRegex.IsMatch(faxNumber))
            {
                // These length bounds mirror the regex, so they only pick a more specific message
                // for a number that has already failed it.
                if (faxNumber.Length < 8)
                {
                    return "Versand an diese Faxnummer nicht möglich: ungültige Faxnummer (zu kurz).";
                }
                else if (faxNumber.Length > 18)
                {
                    return "Versand an diese Faxnummer nicht möglich: ungültige Faxnummer (zu lang).";
                }
                return "Versand an diese Faxnummer nicht möglich: ungültige Faxnummer.";
            }

            string isoCode = GetFaxNumberCounryIso2(faxNumber);

            // check country code
            if (allowXq)
            {
                // With allowXq any country known to coreSystemInfo is accepted; without it only
                // numbers resolving to "DE" pass.
                if (isoCode == null)
                {
                    return "Versand an diese Faxnummer nicht möglich: Unbekannte Landvorwahl.";
                }
            }
            else
            {
                if(isoCode != "DE")
                {
                    return "Versand an diese Faxnummer nicht möglich: Auslandsversand wird nicht unterstützt.";
                }
            }

            // German numbers in the +491 range are rejected as mobile numbers, even when foreign
            // numbers are allowed.
            if (faxNumber.StartsWith("+491"))
            {
                return "Versand an diese Faxnummer nicht möglich: Fax an Mobilrufnummern nicht möglich.";
            }

            return "";
        }

        /// <summary>
        /// Returns the Iso2 of the first country in coreSystemInfo.Countries whose phone prefix
        /// starts the number, so the list order decides between overlapping prefixes, or null if
        /// none matches.
        /// </summary>
        private string GetFaxNumberCounryIso2(string faxNumber)
        {
            foreach(CountryInfo country in coreSystemInfo.Countries)
            {
                if(country.Phone != null && faxNumber.StartsWith("+" + country.Phone))
                {
                    return country.Iso2;
                }
            }

            return null;
        }

        private void buttonSend_Click(object sender, RoutedEventArgs e)
        {
            buttonSend.IsEnabled = false;
            textBoxFaxNumbers.IsEnabled = false;
            SetReportText("Übertrage Daten an lorbeVel System... ", false);
            // The merged PDF is stored on the letter first because GetFaxDocumentInfo reads it
            // from there.
            document.Letter.PdfContent = GetCombinedPdfContent();

            if(document.Letter.PdfContent == null)
            {
                log.Error("Fehler beim Zusammenfügen von Dokument und Anhängen,");
                SetReportText(Environment.NewLine + Environment.NewLine + "FEHLER: Dokument und Anhänge konnte nicht zusammengeführt werden.", true);
                return;
            }
            DocumentInfo docInfo = GetFaxDocumentInfo();
            // EncryptDocument replaces docInfo.PdfContent with the encrypted bytes, so docInfo
            // sent below carries ciphertext plus the key data in docEncryptInfo.
            DocumentEncryptionInfo docEncryptInfo = EncryptDocument(docInfo);
            if(docEncryptInfo == null)
            {
                log.Error("Fehler beim Verschlüsseln des Dokuments.");
                SetReportText(Environment.NewLine + Environment.NewLine + "FEHLER: Dokument konnte nicht für die Übertragung verschlüsselt werden.", true);

                return;
            }

            try
            {
                // Only rows with an empty Status are sent; the call blocks the UI thread until the
                // service answers. The response is keyed by fax number, or by "any" for a
                // request-wide failure.
                Dictionary<string, DocumentInfo> response = openApiService.SendFaxEncryptedAsync(new SendFaxEncryptedRequest()
                {
                    DocumentInfo = docInfo,
                    EncryptionInfo = docEncryptInfo,
                    FaxNumbers = FaxNumbers.Where(f => String.IsNullOrEmpty(f.Status)).Select(f => f.FaxNumber).ToList()

                }).Result;

                SetReportText("abgeschlossen.", true);
                bool error = ProcessResult(response);
                // Needed because ProcessResult changes Status on existing rows, which the grid is
                // not notified about.
                grdFaxNumbers.Items.Refresh();
                // Raising the Close button's click reuses its handler, including the one-second
                // pause set just before.
                if (!error && Client.Properties.Settings.Default.VersandStatus == "ifErrors")
                {
                    waitBeforeClose = true;
                    buttonClose.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, buttonSend));
                }
            }
            catch(Exception)
            {
                log.Error("Fehler bei der Fax-Übertragung an das lorbeVel System.");
                SetReportText(Environment.NewLine + Environment.NewLine + "FEHLER: Übertragung an das lorbeVel System fehlgeschlagen Bitte prüfen Sie das Postausgangsbuch.", true);
            }

        }
        /// <summary>
        /// Returns the final document PDF alone, or that PDF followed by each attachment's PDF
        /// merged in order; null if there is no document or the merge yields null.
        /// </summary>
        private byte[] GetCombinedPdfContent()
        {
            if (document == null)
            {
                return null;
            }

            if (document.Attachments.Count == 0)
            {
                return document.GetPdfContent(Document.ContentLevel.Final);
            }

            else
            {
                List<byte[]> pdfDocumentContents = new List<byte[]>();
                pdfDocumentContents.Add(document.GetPdfContent(Document.ContentLevel.Final));
                foreach (Attachment attachment in document.Attachments)
                {
                    pdfDocumentContents.Add(attachment.PdfContent);
                }
                return Client.Helpers.PdfHelper.MergePdfs(pdfDocumentContents,false);
            }

        }
        private DocumentInfo GetFaxDocumentInfo()
        {
            return new DocumentInfo()
            {
                OutputName = outputInfo.Name,
                Address = new DocumentAddress(),
                PdfContent = document.Letter.PdfContent,
                DocumentOptions = new List<DocumentOption>()
            };
        }
        /// <summary>
        /// Returns null if the public key is missing or any step fails. The checksum and length
        /// describe the plain PDF, so they must be taken before its content is swapped for the
        /// encrypted data.
        /// </summary>
        private DocumentEncryptionInfo EncryptDocument(DocumentInfo documentInfo)
        {
            if(coreSystemPublicKey == null)
            {
                return null;
            }
            DocumentEncryptionInfo result = new DocumentEncryptionInfo();
            bool error = false;

            result.ContainerName = coreSystemPublicKey.ContainerName;

            result.Checksum = ShaTools.GetHash(documentInfo.PdfContent);
            if (result.Checksum == null)
            {
                error = true;
            }
            result.Length = documentInfo.PdfContent.Length;

            CryptographyTools.Encrypted encrypted = CryptographyTools.EncryptAes(documentInfo.PdfContent, coreSystemPublicKey.PublicKey);
            if(encrypted == null)
            {
                error = true;
            }
            if (encrypted?.Key == null)
            {
                error = true;
            }
            if (encrypted?.Data == null)
            {
                error = true;
            }

            result.Parameters = encrypted?.Key;
            // The content is replaced even when an error was flagged, so after a null return
            // docInfo no longer holds the plain PDF.
            documentInfo.PdfContent = encrypted?.Data;

            if (error)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Writes the outcome into every row that was sent and returns true if any of them failed.
        /// Only rows with an empty Status are touched, which are exactly the numbers that were
        /// sent.
        /// </summary>
        private bool ProcessResult(Dictionary<string, DocumentInfo> result)
        {
            bool error = false;
            // An "any" entry means the whole request failed, so every sent number gets that
            // entry's log text and the per-number pass is skipped.
            if (result.Keys.Contains("any"))
            {
                foreach (FaxNumberStatus fns in FaxNumbers.Where(f => String.IsNullOrEmpty(f.Status)))
                {
                    fns.Status = "Fehler: " + GetLogMessage(result["any"]);
                }
                SetReportText(Environment.NewLine + Environment.NewLine + "FEHLER: Die Übertragung an das lorbeVelsystem war nicht erfolgreich.", true);
                return true;
            }   

            foreach(FaxNumberStatus fns in FaxNumbers.Where(f => String.IsNullOrEmpty(f.Status)))
            {
                if (!result.Keys.Contains(fns.FaxNumber))
                {
                    fns.Status = "Fehler: lorbeVel System hat kein Ergebnis geliefert.";
                    error = true;
                    continue;
                }
                // Only the status "fax_sent" counts as success; any other status is reported with
                // the log messages the service returned.
                if (result[fns.FaxNumber].Status== "fax_sent")
                {
                    fns.Status = "Erfolgreich an lorbeVel System übertragen.";
                    continue;
                }
                else
                {
                    error = true;
                    fns.Status = "Fehler: " + GetLogMessage(result[fns.FaxNumber]);
                    continue;
                }
            }

            if (error)
            {
                SetReportText(Environment.NewLine + Environment.NewLine + "Achtung: Die Übertragung an das lorbeVel System war nicht für alle Faxnummern erfolgreich.", true);
            }
            else
            {
                SetReportText(Environment.NewLine + Environment.NewLine + "Die Übertragung an das lorbeVel System war erfolgreich.", true);
            }

            SetReportText(" Die Fax-Zustellung erfolgt umgehend. Sie können den Status der Zustellung im Postausgangsbuch prüfen.", true);

            return error;
        }

        /// <summary>
        /// Joins all log messages with single spaces, or returns "" when there are none.
        /// </summary>
        private string GetLogMessage(DocumentInfo documentInfo)
        {
            if (documentInfo.DocumentLogs == null)
            {
                return "";
            }
            if (documentInfo.DocumentLogs.Count == 0)
            {
                return "";
            }

            return string.Join(" ", documentInfo.DocumentLogs.Select(l => l.Message).ToList());
        }

        /// <summary>
        /// The pause applies only to the automatic close after a successful send; a manual click
        /// closes at once.
        /// </summary>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            if (waitBeforeClose)
            {
                System.Threading.Thread.Sleep(1000);
            }
            Close();
        }

        /// <summary>
        /// Replaces the report text, or appends to it when append is true, then makes the change
        /// visible straight away.
        /// </summary>
        private void SetReportText(string message, bool append = true)
        {
            if (append)
            {
                textBlockReport.Text += message;
            }
            else
            {
                textBlockReport.Text = message;
            }
            // Waiting on an empty delegate at Background priority lets the queued render work run
            // first, so the text appears even though the calling handler is still holding the UI
            // thread.
            textBlockReport.Dispatcher.Invoke(EmptyDelegate, DispatcherPriority.Background);
            System.Threading.Thread.Sleep(100);
        }
    }
}
