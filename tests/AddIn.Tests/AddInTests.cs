/*
 * Tests of the Word add-in, driven as Word drives it: a stand-in Word document, ThisAddIn started
 * on it, and the ribbon's callbacks called by name through RibbonHost. Every message box and the
 * send dialog are answered from a WinForms timer, which ticks inside their modal loops. A recorder
 * copied to ClientPath as Client.exe logs the client's arguments.
 * Mono reads HOME once at start-up, so the per-user places are moved here, before their first use:
 * LocalApplicationData through XDG_DATA_HOME (read at each call), the registry through the store
 * paths that Mono's registry keeps in KeyHandler, and the current folder to an empty one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Win32;
using UglyToad.PdfPig;
using WordAddIn_eN_xml;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AddIn.Tests
{
    public sealed class TestHome : IDisposable
    {
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "addin-tests-" + Guid.NewGuid().ToString("N"));

        public TestHome()
        {
            // The client folder must exist before any test: the AddInTests constructor deletes
            // calls.txt inside it. The recorder built beside the test assembly is copied in under
            // the name Client.exe, the file the add-in starts from ClientPath. File.Copy does not
            // overwrite, and Dir is new on every run, so the copy cannot collide with an older
            // one.
            Directory.CreateDirectory(AddInTests.ClientDir);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ClientRecorder.exe"), Path.Combine(AddInTests.ClientDir, "Client.exe"));
            // With this value, the session folders land under Dir/data, which is where
            // AddInTests.Sessions looks.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Dir, "data"));
            // These fields must be set before the first Registry call of the process. Keys written
            // afterwards, such as ClientPath in the AddInTests constructor, are then stored as
            // files under Dir/user and Dir/machine and never reach the real user's registry.
            Type store = typeof(Registry).Assembly.GetType("Microsoft.Win32.KeyHandler");
            store.GetField("user_store", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, Path.Combine(Dir, "user"));
            store.GetField("machine_store", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, Path.Combine(Dir, "machine"));
            // From here on, relative paths resolve inside Dir, so whatever lands there is removed
            // by Dispose.
            Environment.CurrentDirectory = Dir;
        }

        /// <summary>
        /// Runs once after the last test of the class.
        /// </summary>
        public void Dispose()
        {
            // The process leaves Dir before Dir is deleted, so its working directory never points
            // at a removed folder.
            Environment.CurrentDirectory = Path.GetTempPath();
            // With false, a key that no test created is no error. The recursive folder delete that
            // follows also removes the registry files, the sessions and calls.txt.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\lorbeVel", false);
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// xUnit builds a new instance for each test but shares one TestHome, so the constructor runs
    /// before every test while the redirection happens once.
    /// </summary>
    public class AddInTests : IClassFixture<TestHome>
    {
        /// <summary>
        /// Internal so that the TestHome constructor can create this folder and put the recorder in
        /// it.
        /// </summary>
        internal static readonly string ClientDir = Path.Combine(TestHome.Dir, "client");
        /// <summary>
        /// The recorder appends one line per start here, because this is the folder its exe runs
        /// from.
        /// </summary>
        static readonly string Calls = Path.Combine(ClientDir, "calls.txt");
        /// <summary>
        /// This is where the add-in creates its numbered session folders under the redirected data
        /// folder. The folders stay between tests, which is why every test makes its document names
        /// unique.
        /// </summary>
        static readonly string Sessions = Path.Combine(TestHome.Dir, "data", "lorbeVel", "SessionFolder");
        /// <summary>
        /// Registry.SetValue takes the full key path with its hive and creates missing keys along
        /// the way.
        /// </summary>
        const string ClientKey = @"HKEY_CURRENT_USER\Software\lorbeVel\lorbeVel E-POST Client";
        /// <summary>
        /// These are the ribbon control ids that RibbonHost presses by name.
        /// </summary>
        const string Send = "button_eNSenden", Check = "button_eNSerienbriefCheck", Merge = "button_eNSerienbriefSenden";
        /// <summary>
        /// Both mail-merge buttons show this single message for a document that is not a mail-merge
        /// main document.
        /// </summary>
        const string NoMerge = "Kein Seriendruck Hauptdokument vorhanden.";

        /// <summary>
        /// Clearing the log lets WaitForCalls count only this test's client starts. Resetting
        /// ClientPath undoes the SendDocument test, which points it at a folder that holds no
        /// Client.exe.
        /// </summary>
        public AddInTests(TestHome home)
        {
            File.Delete(Calls);
            Registry.SetValue(ClientKey, "ClientPath", ClientDir);
        }

        [Fact]
        public void Ribbon_OffersThreeButtonsWithTheirImages()
        {
            RibbonHost ribbon = Load(new Word.Document("Brief.docx"));
            // The order matters: the ribbon lists exactly these three ids, in this sequence.
            Assert.Equal(new[] { Send, Check, Merge }, ribbon.ButtonIds);
            foreach (string id in ribbon.ButtonIds)
            {
                // Each bitmap is disposed as soon as its size has been checked.
                using (Bitmap image = (Bitmap)ribbon.GetImage(id))
                {
                    Assert.Equal(new Size(48, 48), image.Size);
                }
            }
        }

        [Fact]
        public void SendDocument_HandsTempPdfToClient_OrRemovesItWhenNoClient()
        {
            // Only the trailing .docx is taken off the name, so the ".v2" stays in the temp name.
            // For example, "Brief.v2" becomes "Brief.v2.lorbevel_temp.pdf" in the temp folder.
            string name = Unique("Mein Brief") + ".v2";
            string pdf = TempPdf(name);
            RibbonHost ribbon = Load(new Word.Document(name + ".docx"));
            try
            {
                // A successful send shows no message box, and the recorder gets a single argument:
                // the path of the temp PDF.
                Assert.Empty(Press(ribbon, Send));
                Assert.Equal(new[] { pdf }, WaitForCalls(1)[0]);
                Assert.Contains(name + ".docx", PdfText(pdf));

                // Dir holds Client.exe only in its client subfolder, so the start fails. The
                // add-in then shows its error and removes the temp PDF itself.
                Registry.SetValue(ClientKey, "ClientPath", TestHome.Dir);
                Assert.Equal(new[] { "Der Client konnte nicht gestartet werden." }, Press(ribbon, Send));
                Assert.False(File.Exists(pdf));
            }
            finally
            {
                // This also runs after a failed assertion. File.Delete does nothing if the file is
                // already gone.
                File.Delete(pdf);
            }
        }

        [Fact]
        public void CheckLayout_StopsOnPlainDocument_ElseValidatesActiveRecordAndRestoresView()
        {
            Assert.Equal(new[] { NoMerge }, Press(Load(new Word.Document("Notiz.docx")), Check));

            string name = Unique("Serie");
            string pdf = TempPdf(name);
            // The numeric cast selects record 2 of the three.
            Word.Document doc = MergeDocument(name, 3);
            doc.MailMerge.DataSource.ActiveRecord = (Word.WdMailMergeActiveRecord)2;
            try
            {
                // Exactly one box, the notice that the current record is passed on, is shown and
                // answered OK.
                Assert.StartsWith("Der aktuelle Datensatz wird an den lorbeVel Client übergeben.", Assert.Single(Press(Load(doc), Check)));
                // In check mode, the client gets the PDF path followed by the validate-mode
                // argument.
                Assert.Equal(new[] { pdf, "MODUS=VALIDATE" }, WaitForCalls(1)[0]);
                string text = PdfText(pdf);
                Assert.Contains("Name: Person 2", text);
                // Only the active record is exported, so the text of record 1 must be absent.
                Assert.DoesNotContain("Person 1", text);
                // Word reports true as -1: after the export, the field-code view is switched back
                // on.
                Assert.Equal(-1, doc.MailMerge.ViewMailMergeFieldCodes);
            }
            finally
            {
                File.Delete(pdf);
            }
        }

        [Fact]
        public void SendMerge_WritesRangeAndParametersIntoNewSessionFolder_AndStartsClientInAutoMode()
        {
            string name = Unique("Serie");
            Assert.Equal(new[] { NoMerge }, Press(Load(new Word.Document("Notiz.docx")), Merge));
            Word.Document doc = MergeDocument(name, 5);
            RibbonHost ribbon = Load(doc);
            // The dialog handler sets colour, duplex and the range 2 to 4, then sends. Setting To
            // before From never puts From above To on the way.
            List<string> messages = Press(ribbon, Merge, dialog =>
            {
                Find<CheckBox>(dialog, "checkBoxIsColored").Checked = true;
                Find<CheckBox>(dialog, "checkBoxIsDuplex").Checked = true;
                Find<NumericUpDown>(dialog, "numericUpDownTo").Value = 4;
                Find<NumericUpDown>(dialog, "numericUpDownFrom").Value = 2;
                Find<Button>(dialog, "buttonSend").PerformClick();
            });

            // Records 2, 3 and 4 make three documents. The confirmation box is a Yes/No question,
            // so Press answers Yes and sending goes on.
            Assert.Equal(new[] { "3 Dokumente für Versand vorbereitet, jetzt versenden?" }, messages);
            // In auto mode, the client gets no path at all, only the mode argument.
            Assert.Equal(new[] { "MODUS=AUTO" }, WaitForCalls(1)[0]);
            // A session folder is named ENS plus a six-digit counter plus the document name. The
            // first merge in a fresh data folder gets 000001.
            string session = Path.Combine(Sessions, "ENS000001_" + name);
            // File names carry the record number padded to six digits, for example record 2
            // becomes ".000002.pdf". In ordinal order, the names that start with "S" come before
            // "parameter.txt".
            Assert.Equal(new[] { name + ".000002.pdf", name + ".000003.pdf", name + ".000004.pdf", "parameter.txt" },
                         Directory.GetFiles(session).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
            for (int record = 2; record <= 4; record++)
            {
                Assert.Contains("Name: Person " + record, PdfText(Path.Combine(session, name + "." + record.ToString("000000") + ".pdf")));
            }
            // The two checked boxes become exactly these two lines of parameter.txt, in this
            // order.
            Assert.Equal(new[] { "COLOR=TRUE", "DUPLEX=TRUE" }, File.ReadAllLines(Path.Combine(session, "parameter.txt")));
            Assert.Equal(-1, doc.MailMerge.ViewMailMergeFieldCodes);
            // After the merge export, the add-in leaves record 1 active.
            Assert.Equal(1, (int)doc.MailMerge.DataSource.ActiveRecord);

            // With only Send clicked, the dialog keeps the remembered range 2 to 4. The second
            // session therefore holds three PDFs plus parameter.txt, and the counter moves on to
            // 000002.
            Press(ribbon, Merge, dialog => Find<Button>(dialog, "buttonSend").PerformClick());
            Assert.Equal(2, WaitForCalls(2).Length);
            Assert.Equal(4, Directory.GetFiles(Path.Combine(Sessions, "ENS000002_" + name)).Length);
        }

        [Fact]
        public void SendDialog_KeepsStartNotAboveEnd_AndSelectsAllExactlyForWholeRange()
        {
            string name = Unique("Serie");
            bool opened = false;
            // The add-in is built by hand instead of through Load, so the test keeps the Word
            // application and can swap its active document later on.
            ThisAddIn addIn = new ThisAddIn();
            Word.Application word = new Word.Application { ActiveDocument = MergeDocument(name, 5) };
            addIn.Start(word);
            RibbonHost ribbon = new RibbonHost(addIn.RequestRibbon());
            List<string> messages = Press(ribbon, Merge, dialog =>
            {
                opened = true;
                NumericUpDown from = Find<NumericUpDown>(dialog, "numericUpDownFrom"), to = Find<NumericUpDown>(dialog, "numericUpDownTo");
                RadioButton all = Find<RadioButton>(dialog, "radioButtonSendAll"), range = Find<RadioButton>(dialog, "radioButtonSendSelected");
                // For five records, the dialog opens on 1 to 5 with "send all" selected.
                Assert.Equal(new[] { 1m, 5m }, new[] { from.Value, to.Value });
                Assert.True(all.Checked);
                to.Value = 3;
                // Narrowing the range switches the selection from "all" to "selected".
                Assert.True(range.Checked && !all.Checked);
                from.Value = 4;
                // Raising From to 4, above To at 3, pulls To up to 4 as well.
                Assert.Equal(new[] { 4m, 4m }, new[] { from.Value, to.Value });
                to.Value = 2;
                // Lowering To to 2, below From at 4, pulls From down to 2 as well.
                Assert.Equal(new[] { 2m, 2m }, new[] { from.Value, to.Value });
                from.Value = 1;
                // The range 1 to 2 is still partial, so "selected" stays on.
                Assert.True(range.Checked);
                to.Value = 5;
                // Only the exact full range, 1 to 5, switches back to "all".
                Assert.True(all.Checked && !range.Checked);
                Find<Button>(dialog, "buttonCancel").PerformClick();
            });
            Assert.True(opened);
            Assert.Empty(messages);
            // Cancelling shows no message box and creates no session folder.
            Assert.False(Directory.Exists(Path.Combine(Sessions, "ENS000001_" + name)));

            // The range remembered from five records is cut to a document with three.
            word.ActiveDocument = MergeDocument(name, 3);
            // Reset, so the next assertion proves that the dialog opened again.
            opened = false;
            Press(ribbon, Merge, dialog =>
            {
                opened = true;
                Assert.Equal(new[] { 1m, 3m }, new[] { Find<NumericUpDown>(dialog, "numericUpDownFrom").Value, Find<NumericUpDown>(dialog, "numericUpDownTo").Value });
                Find<Button>(dialog, "buttonCancel").PerformClick();
            });
            Assert.True(opened);
        }

        /// <summary>
        /// Eight hex digits of a fresh GUID keep document, temp PDF and session names apart across
        /// tests and runs.
        /// </summary>
        static string Unique(string name) => name + " " + Guid.NewGuid().ToString("N").Substring(0, 8);

        static string TempPdf(string baseName) => Path.Combine(Path.GetTempPath(), baseName + ".lorbevel_temp.pdf");

        /// <summary>
        /// Records are numbered from 1: record i has Name "Person i" and Ort "Stadt i". The cast
        /// gives the sequence the element type the document constructor expects.
        /// </summary>
        static Word.Document MergeDocument(string name, int records) =>
            new Word.Document(name + ".docx", Enumerable.Range(1, records).Select(i =>
                (IDictionary<string, string>)new Dictionary<string, string> { { "Name", "Person " + i }, { "Ort", "Stadt " + i } }));

        /// <summary>
        /// What Word does on opening a document: load the add-in into it and show its ribbon.
        /// </summary>
        static RibbonHost Load(Word.Document doc)
        {
            ThisAddIn addIn = new ThisAddIn();
            addIn.Start(new Word.Application { ActiveDocument = doc });
            return new RibbonHost(addIn.RequestRibbon());
        }

        /// <summary>
        /// Presses a button and returns the texts of the message boxes it showed; each box is
        /// answered Yes if it asks, else OK; the send dialog goes to answer (default: cancel).
        /// </summary>
        static List<string> Press(RibbonHost ribbon, string button, Action<Form> answer = null)
        {
            // The timer answers every box and dialog that ribbon.Press opens. It ticks on the UI
            // thread inside their modal loops, so Press returns only after every form has been
            // answered.
            List<string> messages = new List<string>();
            HashSet<Form> seen = new HashSet<Form>();
            Exception failure = null;
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    // Where(seen.Add) lets each form through only once, so a form still open on a
                    // later tick is not answered twice. ToList takes a snapshot, because answering
                    // a form closes it and changes OpenForms.
                    foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(seen.Add).ToList())
                    {
                        try
                        {
                            // The message box form keeps its text in this private field. A form
                            // without the field is taken to be the send dialog.
                            FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                            if (text == null)
                            {
                                (answer ?? (dialog => Find<Button>(dialog, "buttonCancel").PerformClick()))(form);
                                continue;
                            }
                            messages.Add((string)text.GetValue(form));
                            object buttons = form.GetType().GetField("msgbox_buttons", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
                            // Setting DialogResult closes the modal box: Yes for a Yes/No
                            // question, OK for everything else.
                            form.DialogResult = (MessageBoxButtons)buttons == MessageBoxButtons.YesNo ? DialogResult.Yes : DialogResult.OK;
                        }
                        catch (Exception e2)
                        {
                            // Only the first exception is kept, including a failed Assert inside
                            // answer. Closing the form ends its modal loop, so ribbon.Press can
                            // still return.
                            failure = failure ?? e2;
                            form.Close();
                        }
                    }
                };
                timer.Start();
                ribbon.Press(button);
            }
            // Once the timer has been disposed, the kept exception is rethrown with its original
            // stack, so a failing assertion in a handler fails the test.
            if (failure != null)
            {
                ExceptionDispatchInfo.Capture(failure).Throw();
            }
            return messages;
        }

        /// <summary>
        /// Nested controls are searched too. Single throws unless exactly one control has the name.
        /// </summary>
        static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        /// <summary>
        /// The recorder's calls, each as its arguments, once there are count of them (30 s at most).
        /// </summary>
        static string[][] WaitForCalls(int count)
        {
            // Polls every 100 ms until calls.txt holds count complete lines, or until 30 s have
            // passed. On timeout it returns what is there, and the caller's assertions fail.
            Stopwatch watch = Stopwatch.StartNew();
            string text = "";
            while (text.Count(c => c == '\n') < count && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(100);
                try
                {
                    // An IOException while the recorder is still writing is skipped; the next
                    // round reads the file again.
                    text = File.Exists(Calls) ? File.ReadAllText(Calls) : "";
                }
                catch (IOException)
                {
                }
            }
            // Only lines ending in a newline are returned. For example, "a\tb\nc\n" splits into
            // three pieces, and the first two become [a, b] and [c].
            return text.Split('\n').Take(text.Count(c => c == '\n')).Select(line => line.Split('\t')).ToArray();
        }

        static string PdfText(string path)
        {
            using (PdfDocument pdf = PdfDocument.Open(path))
            {
                // Every exported PDF must have exactly one page; that page's text is returned.
                Assert.Equal(1, pdf.NumberOfPages);
                return pdf.GetPage(1).Text;
            }
        }
    }
}
