/*
 * Runs a timer-driven hot folder: matching files in the input folder are copied one at a time into
 * session directories, and a separately started AUTO client process sends them. Each original is
 * moved to the output or error folder once its session's status file reports it processed. The
 * queue holds files found but not yet handed over. jobs maps each session path to its original.
 * notMovable and the two report lists carry results across ticks. scanTimer checks finished
 * sessions, sends a report when nothing is open, rescans and restarts the AUTO client. sendTimer
 * spaces handovers by the send delay and stops once the queue is empty. Sessions left from an
 * earlier run are taken over at startup, and closing checks the sessions once more and waits up to
 * 30 s for the report.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Client.Entities;
using Client.Helpers;
using log4net;

namespace Client
{
    /// <summary>
    /// Hotfolder-Modus (MODUS=hotfolder). Jede Datei des Eingangsordners wird eine eigene Session
    /// (PDF + parameter.txt) im Session-Ordner, die der Client im Modus AUTO versendet; diesen startet
    /// das Fenster bei Bedarf. Meldet die status.xml einer Session "abgearbeitet", wird das Original in
    /// den Ausgangs- bzw. Fehlerordner verschoben; ist nichts mehr offen, geht ein Bericht per Mail raus.
    /// </summary>
    public partial class HotFolderWindow : Window
    {
        /// <summary>
        /// The startup loop finds earlier sessions by the pattern ens*_ plus this value, so it must
        /// stay the name passed to NewSession.
        /// </summary>
        private const string SessionName = "hotfolder";

        private readonly ILog log = LogManager.GetLogger(typeof(HotFolderWindow));
        private readonly Argument arguments = App.Arguments;
        private readonly string sessionFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "lorbeVel", "SessionFolder");
        private readonly string mailConfigFilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "lorbeVel", "HotFolderMail.xml");
        private readonly MailHelper mailHelper = new MailHelper();
        private readonly DispatcherTimer scanTimer = new DispatcherTimer();
        private readonly DispatcherTimer sendTimer = new DispatcherTimer();
        private readonly Queue<string> queue = new Queue<string>();
        /// <summary>
        /// Keys and values are compared case-insensitively. Scan searches the values to skip
        /// originals that already have a session.
        /// </summary>
        private readonly Dictionary<string, string> jobs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); // Session-Pfad -> Original
        /// <summary>
        /// Holds originals whose move failed. Scan skips them for the rest of the run, so a file
        /// left in the input folder is not sent twice.
        /// </summary>
        private readonly HashSet<string> notMovable = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Together with reportFailed, this collects one line per finished file until SendReport
        /// clears both.
        /// </summary>
        private readonly List<string> reportSent = new List<string>();
        private readonly List<string> reportFailed = new List<string>();
        private Process autoClient;
        /// <summary>
        /// Holds the last read error of the input folder, so the same error is logged once until a
        /// successful scan resets it to null.
        /// </summary>
        private string inPathError;

        public HotFolderWindow(Branding branding)
        {
            InitializeComponent();

            if (branding != null)
            {
                Title = branding.Title + " - Hotfolder";
                Background = new SolidColorBrush(branding.BackgroundColor);
            }
            textBlockSettings.Text = string.Format("Eingang: {0}\nAusgang: {1}\nFehler: {2}\nDateimaske: {3}   Prüfintervall: {4} s   Sendeabstand: {5} ms   Bericht an: {6}\nParameter: {7}",
                arguments.HotFolderInPath, arguments.HotFolderOutPath, arguments.HotFolderErrorPath, arguments.HotFolderFileMask, arguments.HotFolderScanDelay,
                arguments.HotFolderSendDelay, arguments.HotFolderReportEmail, string.Join("  ", GetParameterLines()));

            // These controls are filled from the stored mail settings. buttonMailSave_Click writes
            // the edited values back to the same file.
            mailHelper.LoadServerConfig(mailConfigFilename);
            textBoxMailHost.Text = mailHelper.GetHost();
            textBoxMailPort.Text = mailHelper.GetPort().ToString();
            checkBoxMailSsl.IsChecked = mailHelper.GetSsl();
            textBoxMailFrom.Text = mailHelper.GetFrom();
            textBoxMailUsername.Text = mailHelper.GetUsername();
            passwordBoxMail.Password = mailHelper.GetPassword() ?? "";

            // Both intervals are clamped, so zero or negative settings become 1 s and 1 ms.
            scanTimer.Interval = TimeSpan.FromSeconds(Math.Max(1, arguments.HotFolderScanDelay));
            scanTimer.Tick += ScanTimer_Tick;
            sendTimer.Interval = TimeSpan.FromMilliseconds(Math.Max(1, arguments.HotFolderSendDelay));
            sendTimer.Tick += SendTimer_Tick;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            string inPath;
            try
            {
                // Combining with a dummy name and taking its directory gives the input folder as a
                // normalized full path, for example relative "in\" becomes an absolute path
                // without a trailing separator. It can then be compared with Path.GetDirectoryName
                // of a source below. A missing path setting throws here and is caught.
                inPath = Path.GetDirectoryName(Path.GetFullPath(Path.Combine(arguments.HotFolderInPath, "x")));
                Directory.CreateDirectory(arguments.HotFolderOutPath);
                Directory.CreateDirectory(arguments.HotFolderErrorPath);
                Directory.CreateDirectory(sessionFolder);
            }
            catch (Exception ex)
            {
                AddLog("Hotfolder nicht gestartet (HFINPATH, HFOUTPATH und HFERRPATH sind nötig): " + ex.Message);
                return;
            }
            if (!string.IsNullOrWhiteSpace(arguments.HotFolderOverlayFilename) && !File.Exists(arguments.HotFolderOverlayFilename))
                AddLog("Warnung: Kopfbogen " + arguments.HotFolderOverlayFilename + " nicht gefunden.");

            // Sessions eines früheren Laufs übernehmen, deren Original noch im Eingangsordner liegt.
            foreach (string path in Directory.GetDirectories(sessionFolder, "ens*_" + SessionName))
            {
                // A session is taken over only if its recorded source still exists and lies
                // directly in the current input folder. Any other session folder is left
                // untouched.
                string source = ReadSource(path);
                if (source != null && File.Exists(source) && string.Equals(Path.GetDirectoryName(source), inPath, StringComparison.OrdinalIgnoreCase))
                    jobs[path] = source;
            }
            AddLog(string.Format("Hotfolder gestartet, {0} Datei(en) aus dem letzten Lauf im Versand.", jobs.Count));
            // The first tick runs at once instead of after one full interval.
            ScanTimer_Tick(null, null);
            scanTimer.Start();
        }

        private void ScanTimer_Tick(object sender, EventArgs e)
        {
            // Finished sessions leave jobs first, so the report check below sees the current
            // count.
            CheckJobs();
            // The report goes out only when no file is waiting or in a session and at least one
            // result exists. The returned task is not awaited here.
            if (jobs.Count == 0 && queue.Count == 0 && reportSent.Count + reportFailed.Count > 0)
                SendReport();
            // Rescanning waits until the queue is drained, so sendTimer pacing is not interrupted.
            if (queue.Count == 0)
                Scan();
            StartAutoClient();
            UpdateStatus();
        }

        private void SendTimer_Tick(object sender, EventArgs e)
        {
            HandOverNext();
            if (queue.Count == 0)
                sendTimer.Stop();
            UpdateStatus();
        }

        private void Scan()
        {
            string[] files;
            try
            {
                // Full paths are used because jobs and notMovable store full paths. Sorting hands
                // files over in path order.
                files = Directory.GetFiles(arguments.HotFolderInPath, arguments.HotFolderFileMask).Select(Path.GetFullPath).OrderBy(f => f).ToArray();
                inPathError = null;
            }
            catch (Exception ex)
            {
                if (inPathError != ex.Message)
                    AddLog("Eingangsordner nicht lesbar: " + ex.Message);
                inPathError = ex.Message;
                return;
            }

            foreach (string file in files.Where(f => !notMovable.Contains(f) && !queue.Contains(f) && !jobs.ContainsValue(f)))
                queue.Enqueue(file);
            // The first new file is handed over immediately, and sendTimer paces the rest.
            if (queue.Count > 0 && !sendTimer.IsEnabled)
            {
                AddLog(string.Format("{0} neue Datei(en) gefunden.", queue.Count));
                HandOverNext();
                if (queue.Count > 0)
                    sendTimer.Start();
            }
        }

        /// <summary>
        /// Legt die nächste Datei als Session an: erst das PDF, zuletzt parameter.txt, denn ohne
        /// parameter.txt übergeht der Versand-Client die Session.
        /// </summary>
        private void HandOverNext()
        {
            string source = queue.Count > 0 ? queue.Dequeue() : null;
            // A file that vanished after the scan is silently dropped.
            if (source == null || !File.Exists(source))
                return;
            string name = Path.GetFileName(source);
            // A non-PDF gets no session. With a null session path, Finish moves it to the error
            // folder and counts it as failed.
            if (!string.Equals(Path.GetExtension(source), ".pdf", StringComparison.OrdinalIgnoreCase))
            {
                Finish(null, source, false, "Keine PDF-Datei.");
                return;
            }
            try
            {
                // Exclusive opening throws IOException while another process still holds the file.
                // Because the file was already dequeued, the next scan queues it again.
                using (File.Open(source, FileMode.Open, FileAccess.Read, FileShare.None)) { }
            }
            catch (IOException)
            {
                AddLog(name + ": wird noch geschrieben, nächster Versuch beim nächsten Durchlauf.");
                return;
            }

            NewSession session = new NewSession(sessionFolder, SessionName, Process.GetCurrentProcess().Id);
            try
            {
                if (!session.IsValid)
                    throw new IOException("Session-Ordner nicht angelegt.");
                // The original is copied, not moved, so it stays in the input folder until Finish.
                File.Copy(source, Path.Combine(session.FullPath, "000001_" + name));
                // The source= line is what ReadSource reads back when the window starts again.
                File.WriteAllLines(Path.Combine(session.FullPath, "parameter.txt"), GetParameterLines().Concat(new[] { "source=" + source }));
            }
            catch (Exception ex)
            {
                // A half-created session is removed. The source never entered jobs, so a later
                // scan retries it.
                session.Remove();
                AddLog(name + ": Session konnte nicht angelegt werden: " + ex.Message);
                return;
            }
            jobs[session.FullPath] = source;
            AddLog(name + ": zum Versand übergeben.");
            StartAutoClient();
        }

        /// <summary>
        /// Zeilen der parameter.txt mit den Schlüsseln, die Parameter.Auslesen liest.
        /// </summary>
        private List<string> GetParameterLines()
        {
            // A configured user is inserted as the first line.
            List<string> lines = new List<string> { "checkuser=false", "prio=normal", "duplex=" + arguments.Duplex, "color=" + arguments.Color };
            if (!string.IsNullOrWhiteSpace(arguments.User))
                lines.Insert(0, "user=" + arguments.User);
            // Move offsets are written only when at least one is non-zero.
            if (arguments.HotFolderMoveH != 0 || arguments.HotFolderMoveV != 0)
                lines.AddRange(new[] { "moveH=" + arguments.HotFolderMoveH, "moveV=" + arguments.HotFolderMoveV });
            if (!string.IsNullOrWhiteSpace(arguments.HotFolderOverlayFilename))
                lines.AddRange(new[] { "overlay=" + arguments.HotFolderOverlayFilename.Trim(), "overlayPages=" + (IsValue(arguments.HotFolderOverlayPages, "all", "allpages", "alle") ? "all" : "first") });

            // Adresskorrektur: HFAASELECT (mit HFAAACTIVE=true/1 ohne Auswahl die automatische), aus bei HFAAACTIVE=false/0.
            string addressAdjustment = IsValue(arguments.HotFolderAddressAdjustmentActive, "false", "0") ? null
                : !string.IsNullOrWhiteSpace(arguments.HotFolderAddressAdjustmentSelected) ? arguments.HotFolderAddressAdjustmentSelected.Trim()
                : IsValue(arguments.HotFolderAddressAdjustmentActive, "true", "1") ? "Automatische Adresskorrektur" : null;
            // Examples: Active "0" adds nothing, Active blank with Selected "Brief A" adds "Brief
            // A", and Active "true" with no selection adds "Automatische Adresskorrektur".
            if (addressAdjustment != null)
                lines.Add("addressAdjustment=" + addressAdjustment);
            // The bool is written as True or False. Any non-blank value other than true or 1
            // yields False.
            if (addressAdjustment != null && !string.IsNullOrWhiteSpace(arguments.HotFolderAddressAdjustmentCoverSheet))
                lines.Add("coverSheet=" + IsValue(arguments.HotFolderAddressAdjustmentCoverSheet, "true", "1"));
            return lines;
        }

        private static bool IsValue(string value, params string[] values)
        {
            // Only the checked value is trimmed and lowercased, so the allowed values must be
            // passed in lowercase.
            return value != null && values.Contains(value.Trim().ToLower());
        }

        private static string ReadSource(string sessionPath)
        {
            try
            {
                // Returns the text after "source=" on the first such line. A missing or unreadable
                // file, or no such line, gives null.
                return File.ReadAllLines(Path.Combine(sessionPath, "parameter.txt")).Where(l => l.StartsWith("source=")).Select(l => l.Substring(7).Trim()).FirstOrDefault();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Startet den Client im Modus AUTO, solange Sessions offen sind und der zuletzt gestartete
        /// nicht mehr läuft (er beendet sich 3 s nach der letzten Session).
        /// </summary>
        private void StartAutoClient()
        {
            // At most one AUTO client is started per check. A new one starts only after the
            // previous process has exited and while sessions are open.
            if (jobs.Count == 0 || (autoClient != null && !autoClient.HasExited))
                return;
            try
            {
                // The same executable is started with MODUS=AUTO as its argument.
                autoClient = Process.Start(Assembly.GetEntryAssembly().Location, "MODUS=AUTO");
                log.Info("Client im Modus AUTO gestartet.");
            }
            catch (Exception ex)
            {
                AddLog("Client im Modus AUTO nicht gestartet: " + ex.Message);
            }
        }

        private void CheckJobs()
        {
            // The loop runs over a snapshot because Finish removes entries from jobs.
            foreach (KeyValuePair<string, string> job in jobs.ToList())
            {
                if (!Directory.Exists(job.Key))
                {
                    Finish(job.Key, job.Value, false, "Die Session wurde vor dem Versand entfernt.");
                    continue;
                }
                StatusXml status = new StatusXml(job.Key, Path.GetFileName(job.Key));
                // A missing status file means the session is still waiting and is checked on a
                // later tick.
                if (!File.Exists(status.FullFilename))
                    continue;
                status.GetStatus();
                if (status.Current != StatusXml.Status.abgearbeitet)
                    continue;
                List<PdfStatus> notSent = status.GetNotSentFiles();
                // Success needs no unsent file and at least one sent file, so a processed session
                // with no files counts as failed.
                bool sent = notSent.Count == 0 && status.GetSentFiles().Count > 0;
                string error = string.Join(" ", notSent.Select(p => p.Fehlermeldung));
                Finish(job.Key, job.Value, sent, sent ? "versandt." : string.IsNullOrWhiteSpace(error) ? "nicht versandt." : error);
            }
        }

        private void Finish(string sessionPath, string source, bool sent, string message)
        {
            string name = Path.GetFileName(source);
            string folder = sent ? arguments.HotFolderOutPath : arguments.HotFolderErrorPath;
            try
            {
                string target = Path.Combine(folder, name);
                // On a name clash, a _yyyyMMdd-HHmmss suffix is added before the extension. A
                // second clash in the same second throws and is handled by the catch.
                if (File.Exists(target))
                    target = Path.Combine(folder, Path.GetFileNameWithoutExtension(name) + DateTime.Now.ToString("_yyyyMMdd-HHmmss") + Path.GetExtension(name));
                // If the source is already gone, nothing is moved and no error is logged.
                if (File.Exists(source))
                    File.Move(source, target);
            }
            catch (Exception ex)
            {
                notMovable.Add(source);
                AddLog(name + ": nicht nach " + folder + " verschoben: " + ex.Message);
            }
            if (sessionPath != null)
            {
                jobs.Remove(sessionPath);
                try
                {
                    // The session folder is deleted recursively. A failure is only logged at debug
                    // level because the job has already left jobs.
                    Directory.Delete(sessionPath, true);
                }
                catch (Exception ex)
                {
                    log.Debug("Session " + sessionPath + " nicht gelöscht: " + ex.Message);
                }
            }
            (sent ? reportSent : reportFailed).Add(name + ": " + message);
            AddLog(name + ": " + message);
        }

        private Task SendReport()
        {
            string to = arguments.HotFolderReportEmail;
            // Subject and body are built and both lists cleared on the UI thread, so results
            // finishing during the send go into the next report.
            string subject = string.Format("lorbeVel Hotfolder: {0} versandt, {1} nicht versandt", reportSent.Count, reportFailed.Count);
            string body = "Versandt:\r\n" + string.Join("\r\n", reportSent) + "\r\n\r\nNicht versandt (im Ordner " + arguments.HotFolderErrorPath + "):\r\n" + string.Join("\r\n", reportFailed);
            reportSent.Clear();
            reportFailed.Clear();
            // Without a report address, the collected lines are discarded.
            if (string.IsNullOrWhiteSpace(to))
                return Task.FromResult(0);
            return Task.Run(() =>
            {
                string text;
                try
                {
                    text = mailHelper.SendMail(null, to, subject, body) ? "Bericht an " + to + " gesendet."
                        : "Bericht an " + to + " nicht gesendet: " + (string.IsNullOrEmpty(mailHelper.GetFrom()) ? "kein Absender eingestellt." : mailHelper.GetLastException()?.Message);
                }
                catch (Exception ex)
                {
                    text = "Bericht an " + to + " nicht gesendet: " + ex.Message;
                }
                // The mail is sent on a thread pool thread. The outcome is logged through the
                // Dispatcher because AddLog changes the list box.
                Dispatcher.BeginInvoke(new Action(() => AddLog(text)));
            });
        }

        private void buttonMailSave_Click(object sender, RoutedEventArgs e)
        {
            // A port that is not a number is stored as 25.
            if (!int.TryParse(textBoxMailPort.Text, out int port))
                port = 25;
            mailHelper.SetServerConfig(textBoxMailHost.Text.Trim(), port, checkBoxMailSsl.IsChecked == true, textBoxMailFrom.Text.Trim(), textBoxMailUsername.Text.Trim(), passwordBoxMail.Password);
            AddLog(mailHelper.SaveServerConfig(mailConfigFilename) ? "Mailserver-Einstellungen gespeichert." : "Mailserver-Einstellungen nicht gespeichert: " + mailHelper.GetLastException()?.Message);
        }

        private void UpdateStatus()
        {
            textBlockStatus.Text = string.Format("Wartend: {0}   Im Versand: {1}   Letzte Prüfung: {2:T}", queue.Count, jobs.Count, DateTime.Now);
        }

        private void AddLog(string text)
        {
            log.Info(text);
            listBoxLog.Items.Add(DateTime.Now.ToString("G") + "  " + text);
            // The on-screen log keeps at most 1000 entries, and the oldest is dropped first.
            if (listBoxLog.Items.Count > 1000)
                listBoxLog.Items.RemoveAt(0);
            listBoxLog.ScrollIntoView(listBoxLog.Items[listBoxLog.Items.Count - 1]);
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stopping the timers first keeps ticks from running while the last check and report
            // happen.
            scanTimer.Stop();
            sendTimer.Stop();
            CheckJobs();
            if (reportSent.Count + reportFailed.Count > 0)
                SendReport().Wait(30000);
            log.Info(string.Format("Hotfolder beendet, {0} Datei(en) noch im Versand.", jobs.Count));
        }
    }
}
