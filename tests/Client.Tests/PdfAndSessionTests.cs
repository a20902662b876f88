using System;
using System.IO;
using System.Linq;
using System.Text;
using Client.Businesslogic;
using Client.Entities;
using Client.Extensions;
using Xunit;

namespace Client.Tests
{
    /// <summary>Pdf, and the session folders (parameter.txt, status.xml) joined as MainWindow and HotFolderWindow join them.</summary>
    public class PdfAndSessionTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "PdfAndSessionTests_" + Guid.NewGuid().ToString("N"));

        public PdfAndSessionTests() { Directory.CreateDirectory(root); }

        public void Dispose() { Directory.Delete(root, true); }

        // PdfOpen, then PdfProcess: a landscape page becomes A4 portrait, turned left, or right with
        // PdfPagesRotateRight; each Process starts again from the loaded file.
        [Fact]
        public void Process_TurnsLandscapePageToPortrait()
        {
            Pdf pdf = Loaded(root, "quer.pdf", TestPdfs.Landscape("Querformat"));

            pdf.Process(true, false);
            var left = FirstPage(pdf.GetContent());
            pdf.Process(true, true);
            var right = FirstPage(pdf.GetContent());

            Assert.Equal((595, 842, "Querformat"), (left.Width, left.Height, left.Text));
            Assert.Equal((595, 842, "Querformat"), (right.Width, right.Height, right.Text));
            // The text stood top left.
            Assert.True(left.X < 297 && left.Y < 421, $"left turn: {left.X}/{left.Y}");
            Assert.True(right.X > 297 && right.Y > 421, $"right turn: {right.X}/{right.Y}");
        }

        // MainWindow refuses protected letters and, for EPost, letters without a PDF/A-1 claim.
        [Fact]
        public void Load_RecognisesProtectionAndPdfA1Claim()
        {
            byte[] letter = TestPdfs.Letter("Brief");
            Pdf locked = Loaded(root, "geschuetzt.pdf", TestPdfs.Changed(letter, d => d.SecuritySettings.OwnerPassword = "geheim"));
            Pdf pdfa = Loaded(root, "pdfa.pdf", TestPdfs.Changed(letter, d => d.SetPdfA()));

            Assert.True(locked.IsProtected());
            Assert.False(locked.ClaimsToBePDFA1());
            Assert.True(pdfa.ClaimsToBePDFA1());
            Assert.False(pdfa.IsProtected());
        }

        // Rules: a PDF/A-2 claim is no PDF/A-1 claim; a file that is no PDF is not loaded.
        [Fact]
        public void Load_Rules()
        {
            Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
            string pdfa1 = latin1.GetString(TestPdfs.Changed(TestPdfs.Letter("Brief"), d => d.SetPdfA()));
            Assert.Contains("<pdfaid:part>1<", pdfa1);
            Pdf pdfa2 = Loaded(root, "pdfa2.pdf", latin1.GetBytes(pdfa1.Replace("<pdfaid:part>1<", "<pdfaid:part>2<")));
            File.WriteAllText(Path.Combine(root, "kaputt.pdf"), "kein PDF");

            Assert.False(pdfa2.ClaimsToBePDFA1());
            Assert.False(new Pdf(2, Path.Combine(root, "kaputt.pdf")).Load(false, false));
        }

        // Word add-in serial send: ENS000001_<document>, then parameter.txt with COLOR=TRUE/DUPLEX=TRUE, the
        // rest defaults; a session too old is removed (GetBearbeitungsList).
        [Fact]
        public void AddInSession_ReadsColorDuplexAndName()
        {
            string path = Folder("ENS000001_Brief.v2", "COLOR=TRUE", "DUPLEX=TRUE");

            Parameter para = Read(path);
            var session = new AutoSession(para, path);

            Assert.Equal("Brief.v2", session.Name);
            Assert.Equal(File.GetLastWriteTime(Path.Combine(path, "parameter.txt")), para.FileDate);
            Assert.Equal((true, true, true, Parameter.Priority.normal), (para.Color, para.Duplex, para.CheckUser, para.Prio));
            Assert.All(new[] { para.User, para.BzlDe, para.BzlXq, para.PzaId, para.PzaAz, para.PzaSender, para.PzaOptions, para.Overlay, para.AddressAdjustment }, Assert.Null);
            Assert.Equal((0, 0, false, (bool?)null), (para.MoveH, para.MoveV, para.OverlayAllPages, para.CoverSheet));

            session.Remove();
            Assert.False(Directory.Exists(path));
        }

        // Client manual send (MainWindow.CreateSessionFromDocuments): a NewSession "documents" with the client's own keys; blank bzlDe is no value.
        [Fact]
        public void ClientSession_ReadsItsOwnKeys()
        {
            var created = new NewSession(root, "documents", 4711);
            File.WriteAllLines(Path.Combine(created.FullPath, "parameter.txt"), new[] { "user=meier", "checkuser=false", "prio=high", "duplex=True", "color=False",
                "bzlDe=", "bzlXq=XQ-1", "pzaId=P1", "pzaAz=AZ 2/24", "pzaSender=Amtsgericht", "pzaOptions=ersatz" });

            Parameter para = Read(created.FullPath);

            Assert.Equal("004711_documents", new AutoSession(para, created.FullPath).Name);
            Assert.Equal(("meier", false, Parameter.Priority.high, true, false), (para.User, para.CheckUser, para.Prio, para.Duplex, para.Color));
            Assert.Equal(new[] { null, "XQ-1", "P1", "AZ 2/24", "Amtsgericht", "ersatz" }, new[] { para.BzlDe, para.BzlXq, para.PzaId, para.PzaAz, para.PzaSender, para.PzaOptions });
        }

        // Hot folder (HotFolderWindow.GetParameterLines): offsets, letterhead on all pages, address
        // adjustment preset and cover sheet; its source= line is no key.
        [Fact]
        public void HotFolderSession_ReadsProcessingKeys()
        {
            string path = Folder("ENS100001_000042_hotfolder", "user=meier", "checkuser=false", "prio=normal", "duplex=False", "color=False",
                "moveH=-5", "moveV=12", @"overlay=C:\Vorlagen\Kopfbogen.pdf", "overlayPages=all", "addressAdjustment=Automatische Adresskorrektur",
                "coverSheet=True", @"source=C:\Eingang\brief.pdf");

            Parameter para = Read(path);

            Assert.Equal((-5, 12, @"C:\Vorlagen\Kopfbogen.pdf", true, "Automatische Adresskorrektur", (bool?)true),
                (para.MoveH, para.MoveV, para.Overlay, para.OverlayAllPages, para.AddressAdjustment, para.CoverSheet));
        }

        // Rules: the key starts the line, '=' follows directly, the first occurrence wins, values are
        // trimmed, unknown values give the defaults, blank texts no value.
        [Fact]
        public void Auslesen_Rules()
        {
            string path = Folder("ENS000002_Regeln", " prio=low", "Prio =low", "PRIO=urgent", "prio=low", "checkuser=no", "user=  meier  ",
                "overlay=  ", "coverSheet=yes");

            Parameter para = Read(path);

            Assert.Equal((Parameter.Priority.normal, true, "meier", (string)null, (bool?)null), (para.Prio, para.CheckUser, para.User, para.Overlay, para.CoverSheet));
        }

        // The add-in writes parameter.txt last: without it the session is skipped; earlier values stay.
        [Fact]
        public void Auslesen_WithoutParameterFile_ReturnsFalse()
        {
            var para = new Parameter();
            Assert.True(para.Auslesen(Folder("ENS000001_Brief", "COLOR=TRUE")));

            Assert.False(para.Auslesen(Folder("ENS000002_Brief", null)));
            Assert.True(para.Color);
        }

        // Client sessions: ENS1nnnnn_<pid>_<name> past taken numbers; Remove deletes folder and files.
        [Fact]
        public void NewSession_NumbersFoldersAndRemoves()
        {
            var first = new NewSession(root, "documents", 42);
            var second = new NewSession(root, "documents", 42);
            File.WriteAllText(Path.Combine(first.FullPath, "parameter.txt"), "prio=high");

            first.Remove();
            var third = new NewSession(root, "documents", 42);

            Assert.Equal(Path.Combine(root, "ENS100001_000042_documents"), first.FullPath);
            Assert.Equal(Path.Combine(root, "ENS100002_000042_documents"), second.FullPath);
            Assert.True(second.IsValid && Directory.Exists(second.FullPath));
            Assert.False(first.IsValid);
            Assert.Equal(first.FullPath, third.FullPath);
        }

        // SessionVerarbeitung logs each PDF with its reason (a refused sender line too); GetSendeFiles and
        // HotFolderWindow.CheckJobs read it back.
        [Fact]
        public void StatusXml_WrittenAndReadBack()
        {
            string path = Folder("ENS000001_Brief", "COLOR=TRUE");
            var session = new AutoSession(Read(path), path);
            Assert.True(session.Status.CreatXML());
            session.Status.SetStatus(StatusXml.Status.inArbeit);
            session.Status.SetParaUser(session.Para.User);
            session.Status.SetUsedUser("meier");

            Pdf sentPdf = Loaded(path, "Brief.000001.pdf", TestPdfs.Letter("Brief 1"));
            var sent = new Document(1, sentPdf, 1, 1);
            sent.Flags.SetIsSent();
            Pdf failedPdf = Loaded(path, "Brief.000002.pdf", TestPdfs.Letter("Brief 2"));
            var failed = new Document(2, failedPdf, 1, 1);
            failed.AddCustomErrorMessage("Adresse unvollständig.");
            Pdf senderlessPdf = Loaded(path, "Brief.000004.pdf", TestPdfs.Letter("Brief 4"));
            var senderless = new Document(4, senderlessPdf, 1, 1);
            senderless.ErrorMessages.Add(new Document.ErrorMessage(Document.ErrorSources.SenderValidation, "Das Dokument enthält keinen Absender."));
            string notLoaded = Path.Combine(path, "Brief.000003.pdf");

            foreach (var (doc, pdf) in new[] { (sent, sentPdf), (failed, failedPdf), (senderless, senderlessPdf) })
            {
                var entry = new PdfStatus(doc.Id - 1, pdf.Filename, session.Name);
                entry.SetPdfLoadStatus(doc, pdf);
                session.Status.SetPdfLog(entry);
            }
            var unloaded = new PdfStatus(2, "Brief.000003.pdf", session.Name);
            unloaded.SetPdfUnloadStatus(notLoaded, "Dokument konnte nicht erfolgreich geladen werden.");
            session.Status.SetPdfLog(unloaded);
            session.Status.SetStatus(StatusXml.Status.abgearbeitet);

            var read = new StatusXml(path, "Brief");
            read.GetStatus();

            Assert.Equal(StatusXml.Status.abgearbeitet, read.Current);
            Assert.InRange(read.LetzteAenderung, DateTime.Now.AddMinutes(-1), DateTime.Now);
            Assert.Equal(new[] { (0, sentPdf.Fullname, true, "Kein Fehler aufgetreten.", "ENS000001") },
                read.GetSentFiles().Select(p => (p.Id, p.Fullname, p.Versandtstatus, p.Fehlermeldung, p.SessionId)));
            Assert.Equal(new[] { (1, failedPdf.Fullname, false, "Adresse unvollständig."), (3, senderlessPdf.Fullname, false, "Das Dokument enthält keinen Absender."), (2, notLoaded, false, "Dokument konnte nicht erfolgreich geladen werden.") },
                read.GetNotSentFiles().Select(p => (p.Id, p.Fullname, p.Versandtstatus, p.Fehlermeldung)));
        }

        // Without status.xml nothing is logged or read; an entry without name reads back as "Fehler", so
        // GetSendeFiles skips the session.
        [Fact]
        public void StatusXml_MissingFileAndBrokenEntry()
        {
            string path = Folder("ENS000001_Brief", "COLOR=TRUE");
            var missing = new StatusXml(path, "Brief");

            Assert.False(missing.SetPdfLog(new PdfStatus(1, "Brief.000001.pdf", "Brief")));
            Assert.Empty(missing.GetAllFiles());

            File.WriteAllText(missing.FullFilename, "<status><sent><pdffile><id>1</id></pdffile></sent><notsent/></status>");
            Assert.Equal(new[] { "Fehler" }, new StatusXml(path, "Brief").GetAllFiles().Select(p => p.FileName));
        }

        // The global timer logs the workflow by its description; a value without a field of its own is written as its number.
        [Fact]
        public void WorkflowDescription_OrItsNumber()
        {
            Assert.Equal("Hotfolder Workflow", EnumExtensions<Argument.Workflow>.GetDescription(Argument.Workflow.HotFolder));
            Assert.Equal("7", EnumExtensions<Argument.Workflow>.GetDescription((Argument.Workflow)7));
        }

        // A session folder, with parameter.txt unless lines is null.
        private string Folder(string name, params string[] lines)
        {
            string path = Path.Combine(root, name);
            Directory.CreateDirectory(path);
            if (lines != null) File.WriteAllLines(Path.Combine(path, "parameter.txt"), lines);
            return path;
        }

        private static Parameter Read(string folder)
        {
            var para = new Parameter();
            Assert.True(para.Auslesen(folder));
            return para;
        }

        // Writes the file and loads it as MainWindow.PdfOpen does.
        private static Pdf Loaded(string folder, string name, byte[] content)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, content);
            var pdf = new Pdf(1, path);
            Assert.True(pdf.Load(false, false));
            return pdf;
        }

        // Page 1 read with PdfPig: size, text, mean letter position from the bottom left.
        private static (int Width, int Height, string Text, double X, double Y) FirstPage(byte[] pdf)
        {
            using (var doc = UglyToad.PdfPig.PdfDocument.Open(pdf))
            {
                var page = doc.GetPage(1);
                var letters = page.Letters.Where(l => !string.IsNullOrWhiteSpace(l.Value)).ToList();
                return ((int)Math.Round(page.Width), (int)Math.Round(page.Height), string.Concat(letters.Select(l => l.Value)),
                    letters.Average(l => l.GlyphRectangle.Centroid.X), letters.Average(l => l.GlyphRectangle.Centroid.Y));
            }
        }
    }
}
