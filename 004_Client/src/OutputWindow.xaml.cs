/*
 * Shows the outcome of a send run: PDFs that were sent and not sent appear in two grids, and
 * either list can be copied into a folder the user picks. The constructor splits the caller's
 * status list into the two lists, enables an export button only if its list has at least one file
 * path, and sets the checkbox from the stored VersandStatus setting. An export button fills the
 * shared copy fields, and a timer then copies one file per tick, updating that list's label until
 * all files are done. On closing, the checkbox is written back to the setting, and settingsChanged
 * records whether the value differs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Client.Entities;

namespace Client
{
    public partial class OutputWindow : Window
    {
        /// <summary>
        /// Holds the texts the caller supplies for the window and the status list to split; because
        /// it is nested here, the bare name Properties means this class inside OutputWindow, so the
        /// settings code below must use the full Client.Properties path.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
        public class Properties
        {
            public string Title { get; set; }
            public string Info0 { get; set; }
            public string Info1 { get; set; }
            public string Info2 { get; set; }
            public List<PdfStatus> pdfsList { get; set; }
        }

        /// <summary>
        /// Eigenschaften des Output Fensters
        /// </summary>
        private Properties properties;

        /// <summary>
        /// Liste der jeweiligen Sessions
        /// </summary>
        private List<string> Sessions = new List<string>();

        /// <summary>
        /// PDF's welche versandt wurden
        /// </summary>
        private List<PdfStatus> SessionPdfsSent = new List<PdfStatus>();

        /// <summary>
        /// PDF's welche nicht versandt wurden
        /// </summary>
        private List<PdfStatus> SessionPdfsNotSent = new List<PdfStatus>();

        /// <summary>
        /// Das Zielverzeichnis für den Export
        /// </summary>
        private string copyTargetFolder;

        /// <summary>
        /// Timer Kopieren der Dateien
        /// </summary>
        private DispatcherTimer copyTimer;

        /// <summary>
        /// Kopiermodus
        /// </summary>
        private string copyMode;

        /// <summary>
        /// Index of the next entry in copyFiles to copy, and also the number of entries already
        /// handled in the current export.
        /// </summary>
        private int copyCounter;

        /// <summary>
        /// Anzahl der Dateien, die nicht kopiert werden konnten
        /// </summary>
        private int copyErrors;

        /// <summary>
        /// Dateien die kopiert werden
        /// </summary>
        private PdfStatus[] copyFiles;

        /// <summary>
        /// Email des Benutzers (Absender)
        /// </summary>
        private string currentUserEmail;

        /// <summary>
        /// Geänderte Einstellungen
        /// </summary>
        public Boolean settingsChanged = false;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="properties">Eigenschaften</param>
        public OutputWindow(OutputWindow.Properties properties, string email = null)
        {
            // Must run before any named control such as textBlockInfo0 or grdSentList is used
            // below.
            InitializeComponent();

            // Properties übernehmen
            if (properties == null)
            {
                // Without properties the grids stay empty, both export labels say there is nothing
                // to export, and the export buttons are left as the XAML sets them.
                this.properties = new Properties() { Title = "Versandt-Status", Info0 = "Aufgrund von fehlenden Dokumenten konnte keine Liste übergeben werden!", Info1 = "", Info2 = "" };
            } 
            else
            {
                this.properties = properties;
                // Sessions ermitteln
                foreach (PdfStatus p in properties.pdfsList)
                {
                    // The session key joins id and name, so two entries with the same id but
                    // different names give two keys; repeated keys are skipped.
                    string s = p.SessionId + "_" + p.SessionName;
                    if (!this.Sessions.Contains(s))
                        this.Sessions.Add(s);
                }


                // Each entry goes to the sent or the not-sent list by its status value; these two
                // lists are the grid sources and the export sources.
                SessionPdfsSent.AddRange(properties.pdfsList.FindAll(p => p.Versandtstatus == true));
                SessionPdfsNotSent.AddRange(properties.pdfsList.FindAll(p => p.Versandtstatus == false));
            }

            this.currentUserEmail = email;
            
            // Fenster Titel
            Title = this.properties.Title;
            textBlockInfo0.Text = this.properties.Info0;
            textBlockInfo1.Text = this.properties.Info1;
            textBlockInfo2.Text = this.properties.Info2;
            grdSentList.ItemsSource = SessionPdfsSent;
            grdNotSentList.ItemsSource = SessionPdfsNotSent;


            // Export Button Verarbeitung
            if (SessionPdfsSent.Count > 0)
            {
                // The button is enabled only if at least one entry has a file path, since entries
                // without Fullname cannot be copied.
                labelExportSent.Content = "Nicht exportiert.";
                foreach (PdfStatus p in SessionPdfsSent)
                    if (!String.IsNullOrEmpty(p.Fullname))
                    {
                        buttonExportSent.IsEnabled = true;
                        break;
                    }
            } 
            else
                labelExportSent.Content = "Keine Dateien zu exportieren.";


            if (SessionPdfsNotSent.Count > 0)
            {
                labelExportNotSent.Content = "Nicht exportiert.";
                foreach (PdfStatus p in SessionPdfsNotSent)
                    if (!String.IsNullOrEmpty(p.Fullname))
                    {
                        buttonExportNotSent.IsEnabled = true;
                        break;
                    }
            }
            else
                labelExportNotSent.Content = "Keine Dateien zu exportieren.";


            // Einstellungen auslesen
            if (Client.Properties.Settings.Default.VersandStatus != "always")
                checkOptionShow.IsChecked = true;
            else
                checkOptionShow.IsChecked = false;


            // Kopier Timer instanzieren
            copyTimer = new DispatcherTimer();
            copyTimer.Tick += new EventHandler(CopyTimerEvent);
            // The interval is 1 millisecond, so the next file starts almost at once, but the
            // dispatcher can still redraw the label between two files.
            copyTimer.Interval = new TimeSpan(0, 0, 0, 0, 1);


            // Setting Topmost on and straight off brings the window to the front without leaving
            // it always on top.
            Activate();
            Topmost = true;
            Topmost = false;
        }


        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        private void buttonExportSent_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = "lorbeVel - Exportverzeichnis wählen";

            // The first dialog starts in the user's documents folder; later dialogs in this window
            // start in the folder chosen last.
            if (copyTargetFolder == null)
                dialog.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            else
                dialog.SelectedPath = copyTargetFolder;

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Kopiervorgang starten
                this.buttonExportSent.IsEnabled = false;
                this.buttonExportNotSent.IsEnabled = false;

                this.copyTargetFolder = dialog.SelectedPath;
                this.copyMode         = "sent";
                this.copyCounter      = 0;
                this.copyErrors       = 0;
                // The array is a snapshot, so the tick handler works over a fixed count even if
                // the list changes.
                this.copyFiles        = SessionPdfsSent.ToArray();
                

                this.copyTimer.Start();
            }
        }


        /// <summary>
        /// Same flow as buttonExportSent_Click, but it exports the not-sent list and writes
        /// progress to labelExportNotSent.
        /// </summary>
        private void buttonExportNotSent_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = "lorbeVel - Exportverzeichnis wählen";

            if (copyTargetFolder == null)
                dialog.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            else
                dialog.SelectedPath = copyTargetFolder;

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Kopiervorgang starten
                this.buttonExportSent.IsEnabled = false;
                this.buttonExportNotSent.IsEnabled = false;

                this.copyTargetFolder = dialog.SelectedPath;
                this.copyMode = "notsent";
                this.copyCounter = 0;
                this.copyErrors = 0;
                this.copyFiles = SessionPdfsNotSent.ToArray();


                this.copyTimer.Start();
            }
        }



        private void CopyTimerEvent(object sender, EventArgs e)
        {
            // Stopping first means each tick copies one file and the timer starts again only at
            // the end of this handler, once the label is set for the next file.
            copyTimer.Stop();

            switch (this.copyMode)
            {
                case "sent":
                case "notsent":
                    // Kopieren starten
                    if (this.copyCounter >= this.copyFiles.Count())
                    {
                        // Fertig, Status Label ändern
                        string done = this.copyErrors == 0 ? "Exportiert." : String.Format("{0} von {1} PDF nicht exportiert.", this.copyErrors, this.copyFiles.Count());
                        switch(this.copyMode)
                        {
                            case "sent":
                                labelExportSent.Content = done;
                                break;
                            case "notsent":
                                labelExportNotSent.Content = done;
                                break;
                        }


                        // Clearing copyMode ends the timer chain, because the check at the bottom
                        // then does not restart the timer.
                        this.copyMode = null;
                        this.copyFiles = null;
                    }
                    else
                    {
                        // Status Label ändern
                        switch(this.copyMode)
                        {
                            case "sent":
                                this.labelExportSent.Content = String.Format("Exportiere PDF {0} von {1}.", this.copyCounter + 1, this.copyFiles.Count());
                                break;
                            case "notsent":
                                this.labelExportNotSent.Content = String.Format("Exportiere PDF {0} von {1}.", this.copyCounter + 1, this.copyFiles.Count());
                                break;
                        }
                        try
                        {
                            // Entries without a path are passed over without counting as errors,
                            // but they still count toward the total and the counter.
                            if (!String.IsNullOrEmpty(this.copyFiles[this.copyCounter].Fullname))
                                System.IO.File.Copy(this.copyFiles[this.copyCounter].Fullname, System.IO.Path.Combine(this.copyTargetFolder, this.copyFiles[this.copyCounter].FileName), true);
                        }
                        catch
                        {
                            // Any exception from the copy only raises the error count, so the
                            // export goes on with the next file.
                            this.copyErrors++;
                        }

                        this.copyCounter++;
                    }


                    break;
            }

            // When the export has finished, each button is enabled again if its list is not empty.
            if (this.copyMode == null)
            {
                if (SessionPdfsSent.Count > 0)
                    this.buttonExportSent.IsEnabled = true;

                if (SessionPdfsNotSent.Count > 0)
                    this.buttonExportNotSent.IsEnabled = true;
            }
            else
                copyTimer.Start();
        }


        /// <summary>
        /// The setting is only assigned here; settingsChanged lets the code that opened the window
        /// see whether the value differs from the stored one.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (checkOptionShow.IsChecked == true)
            {
                // Option ausgewählt
                if (Client.Properties.Settings.Default.VersandStatus != "ifErrors")
                    settingsChanged = true;

                Client.Properties.Settings.Default.VersandStatus = "ifErrors";
            } 
            else
            {
                if (Client.Properties.Settings.Default.VersandStatus != "always")
                    settingsChanged = true;

                Client.Properties.Settings.Default.VersandStatus = "always";
            }
        }
    }
}
