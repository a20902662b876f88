/*
 * Builds letter PDFs from text placed in millimetres and loads them into Document objects in the
 * same steps the client's main window uses. The tests check address extraction and parsing,
 * validation against the output's areas and limits, the data sent to the server, predicted prices
 * and the processing steps. Server supplies fixed login data: the output, the areas, the countries
 * and the user. DocumentTestBase writes each PDF into a per-test folder, loads and processes it,
 * and sets up the Document; its Dispose restores the three settings the tests change. Tests call
 * ExtractAddress before ValidatePdf, or Process when steps are added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Client.Businesslogic;
using Client.Entities;
using Client.Helpers;
using ClientOpenApi;
using Xunit;
using Settings = Client.Properties.Settings;
using Text = Client.Tests.TestPdfs.Text;

namespace Client.Tests
{
    /// <summary>Tests that change Properties.Settings.Default run alone, one after the other.</summary>
    [CollectionDefinition("Document", DisableParallelization = true)]
    public class DocumentCollection
    {
    }

    /// <summary>
    /// What the server hands the client at login and DocumentCreate passes to SetLorbeVelEnvironment:
    /// the user with his output, the output areas and the countries.
    /// </summary>
    internal static class Server
    {
        /// <summary>
        /// Compared exactly with PostalSender, so this must stay a single line.
        /// </summary>
        public const string Sender = "Muster GmbH, Hauptstr. 1, 10115 Berlin";
        /// <summary>
        /// Four lines joined with \n. Lines compares it with extracted text that may use other line
        /// breaks.
        /// </summary>
        public const string Recipient = "Frau\nErika Mustermann\nHeidestraße 17\n51147 Köln";

        /// <summary>The output; extra global settings as "NAME=value".</summary>
        public static OutputInfo Output(string name = "EPost API", params string[] globalSettings)
        {
            // Every output starts with this global setting, which names the Vermerkzone area;
            // further settings are appended after it.
            var globals = new List<OutputGlobalSetting> { new OutputGlobalSetting { Name = "AREA.Optimize.Name", Value = "Vermerkzone" } };
            // Each entry is split at '=': "LIMIT.Document.Pages=2" becomes name
            // "LIMIT.Document.Pages" and value "2". Only the piece between the first and the
            // second '=' becomes the value.
            globals.AddRange(globalSettings.Select(s => s.Split('=')).Select(s => new OutputGlobalSetting { Name = s[0], Value = s[1] }));
            return new OutputInfo
            {
                Name = name,
                Settings = new List<OutputSetting> { new OutputSetting { Name = "Kundennummer", Value = "100234" } },
                GlobalSettings = globals
            };
        }

        /// <summary>
        /// Coordinates are in millimetres, from the page's left and top edges.
        /// </summary>
        public static OutputArea Area(string name, string type, float left, float top, float right, float bottom)
        {
            return new OutputArea { Name = name, Type = type, Left = left, Top = top, Right = right, Bottom = bottom };
        }

        /// <summary>
        /// DIN 5008 form B window: sender line 45-50 mm, address 50.7-90 mm from the top, 20-105 mm from the left.
        /// The provider prints its franking note at 52-62 mm and its control marks into the left margin below 90 mm.
        /// </summary>
        public static Dictionary<string, List<OutputArea>> Areas()
        {
            // Letters are checked against all four areas. Attachments are checked only against the
            // control-mark strip, 0 to 12 mm from the left and 90 to 297 mm down, which runs to
            // the foot of an A4 page.
            return new Dictionary<string, List<OutputArea>>
            {
                { "Default.Document", new List<OutputArea>
                    {
                        Area("Absender", "Extract", 20, 45, 105, 50),
                        Area("Adresse", "Extract", 20, 50.7f, 105, 90),
                        Area("Vermerkzone", "ValidateFirstPage", 20, 52, 105, 62),
                        Area("Steuerzeichen", "ValidateAllPages", 0, 90, 12, 297)
                    } },
                { "Default.Attachment", new List<OutputArea> { Area("Steuerzeichen", "ValidateAllPages", 0, 90, 12, 297) } }
            };
        }

        /// <summary>
        /// An address counts as foreign when its last line matches one of these names, as
        /// ForeignAddress shows for FRANKREICH.
        /// </summary>
        public static List<CountryInfo> Countries()
        {
            return new List<CountryInfo>
            {
                new CountryInfo { Name = "DEUTSCHLAND", Iso2 = "DE", Phone = "49" },
                new CountryInfo { Name = "FRANKREICH", Iso2 = "FR", Phone = "33" },
                new CountryInfo { Name = "ÖSTERREICH", Iso2 = "AT", Phone = "43" }
            };
        }

        public static UserInfo User(OutputInfo output)
        {
            return new UserInfo
            {
                Username = "m.muster",
                Email = "m.muster@example.com",
                Outputs = new List<OutputInfo> { output },
                Company = new CompanyInfo { Name = "Muster GmbH", ResellerName = "Musterhandel" }
            };
        }
    }

    /// <summary>Loads generated PDFs into Documents the way MainWindow does (PdfOpen, PdfProcess, DocumentCreate, DocumentProcess).</summary>
    public abstract class DocumentTestBase : IDisposable
    {
        /// <summary>
        /// A new folder for each test instance; Dispose deletes it with all the PDFs written into
        /// it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "DocumentTests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The three settings are read when the test is constructed, before the test body changes
        /// them, so Dispose can put them back.
        /// </summary>
        private readonly string ocrModus = Settings.Default.OcrModus;
        private readonly bool optimizePrice = Settings.Default.OptimizePrice;
        private readonly bool maskRestrictedArea = Settings.Default.MaskRestrictedArea;

        protected DocumentTestBase()
        {
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// Virtual, so DocumentOcrTests can stop its service first.
        /// </summary>
        public virtual void Dispose()
        {
            Settings.Default.OcrModus = ocrModus;
            Settings.Default.OptimizePrice = optimizePrice;
            Settings.Default.MaskRestrictedArea = maskRestrictedArea;
            Directory.Delete(folder, true);
        }

        /// <summary>A letter page: sender line (7 pt) and address block (11 pt) at the position in mm, body text below.</summary>
        protected static Text[] Letter(float left = 25, float senderTop = 46, float addressTop = 64, string address = Server.Recipient)
        {
            // With the defaults, the sender line at 46 mm sits inside the 45 to 50 mm sender band,
            // and the address at 64 mm sits inside the 50.7 to 90 mm address area. The body starts
            // at 105 mm, below the window.
            return new[]
            {
                new Text(Server.Sender, left, senderTop) { FontSize = 7 },
                new Text(address, left, addressTop),
                new Text("Sehr geehrte Frau Mustermann,\nanbei erhalten Sie unsere Rechnung.", 25, 105)
            };
        }

        protected Pdf OpenPdf(int id, string fileName, byte[] content, bool allowScale = false)
        {
            // The file goes to disk first because Pdf is constructed from a path, not from bytes.
            string path = Path.Combine(folder, fileName);
            File.WriteAllBytes(path, content);
            // The id tells PDFs apart: the letter uses 1 and an attachment uses 2. allowScale lets
            // attachment optimization shrink the pages.
            var pdf = new Pdf(id, path, allowScale);
            Assert.True(pdf.Load(false, false));
            pdf.Process(true, Settings.Default.PdfPagesRotateRight, false, Settings.Default.OptimizeAttachments, Settings.Default.OptimizeAttachments);
            return pdf;
        }

        protected Document Open(string fileName, byte[] content, OutputInfo output = null, OcrHelper ocr = null, bool duplex = false, bool colored = false)
        {
            Pdf pdf = OpenPdf(1, fileName, content);
            output = output ?? Server.Output();
            // One document spans the PDF's pages starting at page 1.
            var document = new Document(1, pdf, 1, pdf.Pages);
            document.SetLorbeVelEnvironment(Server.User(output), output, Server.Areas(), Server.Countries(), ocr);
            // Print options are set before the content is stored at Original level.
            document.Letter.Colored = colored;
            document.Letter.Duplex = duplex;
            document.SetPdfContent(pdf.GetContent(), Document.ContentLevel.Original);
            return document;
        }

        /// <summary>MainWindow.DocumentProcess without its window (the caller sets a preset's areas first).</summary>
        protected static void Process(Document document)
        {
            // Content and the moved and optimized flags are reset, so every call starts from the
            // original PDF.
            document.ResetPdfContent();
            document.Flags.SetContentIsNotMoved();
            document.Flags.SetAddressIsNotOptimized();
            document.ExtractAddress();
            document.ValidatePdf(false);
            byte[] result;
            // Address extraction and validation are repeated only when the steps changed the PDF,
            // and then only where the flags ask for them. Predicted prices are cleared because
            // they belonged to the old content.
            if (Document.DoAllProcessSteps(document, out result) == Document.ProcessStepResult.OkMadeChanges)
            {
                if (document.Flags.RequiresAddressExtraction) document.ExtractAddress();
                if (document.Flags.RequiresPdfValidation) document.ValidatePdf(false);
                document.ClearDocumentPredictedPrices();
            }
            // Processing is marked done last, after any second pass.
            document.Flags.SetProcessingDone();
        }

        protected static string[] Lines(string text)
        {
            // Line breaks are normalised to \n and empty lines dropped, so "a\r\n\r\nb" becomes
            // [a, b].
            return text.Replace(Environment.NewLine, "\n").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    [Collection("Document")]
    public class DocumentTests : DocumentTestBase
    {
        // The sender line and the address block come out of the output's areas, the address is parsed,
        // and the letter passes every check.
        [Fact]
        public void LoadLetter_ExtractsAndParsesAddress_AndValidates()
        {
            Document doc = Open("Rechnung.pdf", TestPdfs.Pages(Letter()));

            doc.ExtractAddress();
            doc.ValidatePdf();

            Assert.Equal(Server.Sender, doc.PostalSender);
            Assert.Equal(Lines(Server.Recipient), Lines(doc.PostalAddress));
            LetterClassic l = doc.Letter;
            // Fields the address does not fill, here title, company and address add-on, stay null.
            Assert.Equal(new[] { "Frau", null, "Erika", "Mustermann", null, "Heidestraße", "17", "51147", "Köln", null },
                new[] { l.Salutation, l.Title, l.FirstName, l.LastName, l.Company, l.StreetName, l.HouseNumber, l.ZipCode, l.City, l.AddressAddon });
            Assert.Equal("DE", doc.CountryIso2);
            Assert.Equal("DEUTSCHLAND", doc.CountryName);
            Assert.Empty(doc.ErrorMessages);
            Assert.True(doc.Flags.IsValid);
            // A letter that has no errors and was not changed gets this status.
            Assert.Equal("versandfertig", doc.StatusText);

            // A postcode-and-city line alone is no address.
            Document shortAddress = Open("Kurz.pdf", TestPdfs.Pages(Letter(address: "51147 Köln")));
            shortAddress.ExtractAddress();
            // The error is filed under address parsing, and it alone makes the letter invalid.
            Assert.Equal(new[] { "Die Adresse ist unvollständig." }, shortAddress.GetErrorMessages(Document.ErrorSources.AddressParsing));
            Assert.False(shortAddress.Flags.IsValid);
        }

        // An address block set too high runs into the franking zone: page 1 breaks the rule, the zone is
        // marked, and the letter qualifies for the address correction.
        [Fact]
        public void ValidatePdf_ContentInRestrictedArea()
        {
            // 53 mm is still inside the address area, which starts at 50.7 mm, but it is also
            // inside the franking zone from 52 to 62 mm. The address is therefore read as valid
            // while page 1 breaks the zone.
            Document doc = Open("Brief.pdf", TestPdfs.Pages(Letter(addressTop: 53)));

            doc.ExtractAddress();
            doc.ValidatePdf();

            Assert.Equal(new[] { "Dokument Seite 1: Inhalt verletzt Sperrfläche Vermerkzone." }, doc.GetErrorMessages(Document.ErrorSources.PdfValidation));
            // Highlight areas count pages from 0, while the message counts from 1.
            Assert.Contains(doc.GetHighlightAreas(Document.ContentAreaType.HighlightDocument), a => a.Name == "Vermerkzone" && a.Page == 0);
            Assert.True(doc.Flags.AddressIsValid);
            Assert.False(doc.Flags.IsValid);
            Assert.True(doc.OptimizeAddressPossible());
        }

        [Fact]
        public void ValidatePdf_PageNotA4()
        {
            byte[] pdf;
            using (var d = Patagames.Pdf.Net.PdfDocument.Load(TestPdfs.Pages(Letter())))
            using (var stream = new MemoryStream())
            {
                // The new page goes in at index 1, so it becomes page 2 of the document.
                d.Pages.InsertPageAt(1, 612, 792); // US Letter
                d.Save(stream);
                pdf = stream.ToArray();
            }
            Document doc = Open("Brief.pdf", pdf);

            doc.ExtractAddress();
            doc.ValidatePdf();

            Assert.Equal(new[] { "Dokument Seite 2 ist kein A4-Hochformat." }, doc.GetErrorMessages(Document.ErrorSources.PdfValidation));
            Assert.False(doc.Flags.PdfIsValid);
            // The wrong page size also makes the fax check fail.
            Assert.False(doc.Flags.FaxIsValid);
        }

        // The output limits pages (simplex) or sheets (duplex: two pages a sheet).
        [Theory]
        [InlineData("LIMIT.Document.Pages=2", false)]
        [InlineData("LIMIT.Document.Sheets=1", true)]
        public void ValidatePdf_MorePagesThanTheOutputAllows(string limit, bool duplex)
        {
            // Three pages: the letter plus two empty ones. In simplex, 3 pages exceed the limit of
            // 2. In duplex, 3 pages need 2 sheets, which exceed the limit of 1. Both cases report
            // the limit as 2 pages.
            Document doc = Open("Brief.pdf", TestPdfs.Pages(Letter(), new Text[0], new Text[0]), Server.Output("EPost API", limit), duplex: duplex);

            doc.ExtractAddress();
            doc.ValidatePdf();

            Assert.Equal(new[] { "Das Dokument enthält inkl. Anhänge mehr als 2 Seiten." }, doc.GetErrorMessages(Document.ErrorSources.PdfValidation));
            Assert.False(doc.Flags.PdfIsValid);
        }

        // A last line naming a country of the list makes the address foreign; the output "EPost API" refuses it.
        [Fact]
        public void ForeignAddress_RefusedOnlyByTheApiOutput()
        {
            byte[] pdf = TestPdfs.Pages(Letter(address: "Monsieur\nJean Dupont\n12 Rue de la Paix\n75002 Paris\nFRANKREICH"));
            // Each call to Open writes its own file, so the same bytes are loaded twice under two
            // names, once for each output.
            Document api = Open("Brief1.pdf", pdf);
            Document epost = Open("Brief2.pdf", pdf, Server.Output("EPost"));

            api.ExtractAddress();
            epost.ExtractAddress();

            Assert.Equal(new[] { "FR", "FRANKREICH" }, new[] { api.CountryIso2, api.CountryName });
            Assert.Equal(new[] { "Die Anschrift wurde als Auslandsadresse erkannt. Versand ins Ausland ist nicht möglich." },
                api.GetErrorMessages(Document.ErrorSources.AdressValidation));
            Assert.False(api.Flags.RecipientIsValid);
            // The second output accepts the foreign address without any error.
            Assert.Empty(epost.ErrorMessages);
            Assert.True(epost.Flags.AddressIsValid);
        }

        // What SendDocuments hands the server for a letter from a session folder.
        [Fact]
        public void GetDocumentInfo_CarriesAddressPrintOptionsFileNameBzlAndPza()
        {
            // This setting becomes the Portooptimierung option in the document info.
            Settings.Default.OptimizePrice = true;
            // The Filename option drops the "000042_" prefix, so it reads "Rechnung 4711.pdf".
            Document doc = Open("000042_Rechnung 4711.pdf", TestPdfs.Pages(Letter()), colored: true);
            doc.ExtractAddress();
            doc.SetBzl("Einschreiben Einwurf");
            // The PZA values are passed through verbatim, including the trailing spaces of the
            // options.
            doc.SetPza("PZA-0815", "AZ 12/34", "1", "TFFTFFF   ");
            doc.ValidatePdf();
            // GetDocumentInfo sends Letter.PdfContent, so it is set to the Final content first;
            // the last assertion compares the two.
            doc.Letter.PdfContent = doc.GetPdfContent(Document.ContentLevel.Final);

            DocumentInfo info = Document.GetDocumentInfo(doc, "EPost API", true);

            DocumentAddress a = info.Address;
            Assert.Equal(new[] { "EPost API", Server.Sender, "Frau", "Erika", "Mustermann", "Heidestraße", "17", "51147", "Köln", "DEUTSCHLAND", "DE" },
                new[] { info.OutputName, a.Sender, a.Salutation, a.FirstName, a.LastName, a.StreetName, a.HouseNumber, a.ZipCode, a.City, a.Country, a.CountryIso });
            Assert.Equal(Lines(Server.Recipient), Lines(a.Full));
            // The options come in this fixed order: print options, file name, postage
            // optimization, registered mail, then the PZA fields.
            Assert.Equal(new[] { "Colored=True", "Duplex=False", "Filename=Rechnung 4711.pdf", "Portooptimierung=True", "BZL=Einschreiben Einwurf",
                "PZA.ID=PZA-0815", "PZA.AZ=AZ 12/34", "PZA.Sender=1", "PZA.Options=TFFTFFF   " }, info.DocumentOptions.Select(o => o.Name + "=" + o.Value));
            Assert.Equal(TestPdfs.PageTexts(doc.GetPdfContent(Document.ContentLevel.Final)), TestPdfs.PageTexts(info.PdfContent));

            // Without registered mail and PZA the premium address is asked for.
            doc.SetBzl(null);
            doc.SetPza(null, null, null, null);
            // Only after both registered mail and PZA are cleared does the premium-address option
            // "Basis" appear.
            Assert.Contains(Document.GetDocumentInfo(doc, "EPost API", true).DocumentOptions, o => o.Name == "PremiumAdress" && o.Value == "Basis");
        }

        // The request for the price, then the price by print options, net or gross; the optimized price
        // only where it is lower.
        [Fact]
        public void PredictedPrice_NetOrGross_OptimizedOnlyWhenCheaper()
        {
            Document doc = Open("Brief.pdf", TestPdfs.Pages(Letter()), duplex: true);
            doc.ExtractAddress();
            doc.ValidatePdf();

            // The short request holds document id, output name, page count, postcode and country
            // code.
            DocumentInfoShort request = Document.GetDocumentInfoShort(doc);
            Assert.Equal("1 EPost API 1 51147 DE", string.Join(" ", request.DocumentId, request.OutputName, request.PagesCount, request.ZipCode, request.CountryIso));
            // Until SetDocumentPredictedPrices is called, prices count as missing.
            Assert.True(doc.MissingDocumentPredictedPrices());

            // Gross is net times 1.19, rounded to cents: 0.95 gives 1.1305, which rounds to 1.13.
            Func<double, DocumentPrices> price = net => new DocumentPrices { Price = net, PriceWithTax = Math.Round(net * 1.19, 2) };
            doc.SetDocumentPredictedPrices(new DocumentPredictedPricesWithTax
            {
                Default = new Dictionary<string, DocumentPrices> { { "True_False", price(0.95) }, { "True_True", price(1.45) } },
                Optimized = new Dictionary<string, DocumentPrices> { { "True_False", price(0.80) }, { "True_True", price(1.60) } }
            });

            // The first argument asks for the optimized price, the second for gross. The optimized
            // 0.80 is cheaper than 0.95, so it is used; its gross is 0.80 times 1.19 = 0.952,
            // which rounds to 0.95.
            Assert.Equal(new double?[] { 0.95, 1.13, 0.80, 0.95 }, new[] { doc.GetDocumentPredictedPrice(false, false), doc.GetDocumentPredictedPrice(false, true),
                doc.GetDocumentPredictedPrice(true, false), doc.GetDocumentPredictedPrice(true, true) });
            doc.Letter.Colored = true;
            // In colour, the optimized 1.60 is dearer than the default 1.45, so 1.45 is returned
            // even when the optimized price is asked for.
            Assert.Equal(1.45, doc.GetDocumentPredictedPrice(true, false));
        }

        // An attachment with content in the control-mark margin is invalid; DocumentsOptimizeAttachments
        // (the "Automatische Anhangkorrektur" of LoadPdfFilesAsAttachments) scales it away from the margin.
        [Fact]
        public void Attachment_BreakingTheRules_IsFound_AndOptimizeAttachmentsRepairsIt()
        {
            Document doc = Open("Brief.pdf", TestPdfs.Pages(Letter()));
            doc.ExtractAddress();
            // "Randnotiz" sits 3 mm from the left and 150 mm down, inside the control-mark strip.
            // allowScale is set so that the attachment may be shrunk.
            Pdf pdf = OpenPdf(2, "Anlage.pdf", TestPdfs.Pages(new[] { new Text("Anlage Kontoauszug", 25, 30), new Text("Randnotiz", 3, 150) }), true);
            Attachment attachment = doc.AddAttachment(pdf);

            doc.ValidatePdf();

            // Attachments and their pages are counted from 1 in the message.
            Assert.Equal(new[] { "Anhang 1 Seite 1: Inhalt verletzt Sperrfläche Steuerzeichen." }, doc.GetErrorMessages(Document.ErrorSources.PdfValidation));
            Assert.True(doc.HasInvalidAttachments());
            Assert.False(doc.Flags.IsValid);

            // Optimization changes the content, so the document is validated again.
            Document.DocumentsOptimizeAttachments(new List<Document> { doc });
            doc.ValidatePdf();

            Assert.Empty(doc.ErrorMessages);
            Assert.True(attachment.IsValid);
            Assert.True(doc.Flags.IsValid);
            // A document whose content was changed gets the status "modifiziert".
            Assert.Equal("modifiziert", doc.StatusText);
            var note = TestPdfs.Words(attachment.PdfContent, 1).Single(w => w.Text == "Randnotiz");
            Assert.InRange(note.Left, 23, 25); // 3 mm * 0.9 + 21 mm (scaled to 90 %, aligned right)
        }

        // A letter printed 5 mm too far left and 7 mm too high is moved on page 1 only; the addresses are
        // then read from the moved place and the letter is valid.
        [Fact]
        public void ProcessSteps_MoveContent_FirstPage()
        {
            // Every position is 5 mm left of and 7 mm above the defaults: 20 instead of 25, 39
            // instead of 46, 57 instead of 64. Page 2 holds text at the same shifted place.
            byte[] pdf = TestPdfs.Pages(Letter(left: 20, senderTop: 39, addressTop: 57), new[] { new Text("Seite 2", 20, 57) });
            Document doc = Open("Brief.pdf", pdf);
            // Offsets are in millimetres: positive values move right and down. Only the pages
            // listed are moved, because AllPages is false.
            doc.AddOrUpdateProcessStep(Document.ProcessStepId.MoveContent,
                new Document.MoveContentParameters { HorizontalOffset = 5, VertialOffset = 7, Pages = new List<int> { 1 }, AllPages = false });

            Process(doc);

            byte[] result = doc.GetPdfContent(Document.ContentLevel.Final);
            var before = TestPdfs.Words(pdf, 1).First(w => w.Text == "Frau");
            var after = TestPdfs.Words(result, 1).First(w => w.Text == "Frau");
            Assert.InRange(after.Left - before.Left, 4.9, 5.1);
            // Top grows downwards, so a 7 mm increase means the text moved down.
            Assert.InRange(after.Top - before.Top, 6.9, 7.1);
            // Page 2 is outside the step's page list, so its words stay exactly where they were.
            Assert.Equal(TestPdfs.Words(pdf, 2), TestPdfs.Words(result, 2));
            Assert.Equal(Server.Sender, doc.PostalSender);
            Assert.Equal(Lines(Server.Recipient), Lines(doc.PostalAddress));
            Assert.Empty(doc.ErrorMessages);
            Assert.True(doc.Flags.IsValid);
            Assert.Equal("modifiziert", doc.StatusText);
        }

        // The letterhead, checked as LoadAndCheckOverlay does, goes under page 1, every page, or in duplex every
        // front page, also after a move step that changes nothing.
        [Theory]
        [InlineData(false, false, new[] { 1 })]
        [InlineData(true, false, new[] { 1, 2, 3 })]
        [InlineData(true, true, new[] { 1, 3 })]
        public void ProcessSteps_Overlay(bool allPages, bool duplex, int[] pagesWithLetterhead)
        {
            // The letterhead puts text near the top right and near the foot, clear of the sender,
            // address and franking areas.
            byte[] letterhead = TestPdfs.Pages(new[] { new Text("Muster GmbH Kopfbogen", 120, 12), new Text("Sitz Berlin", 25, 280) });
            Document check = Open("Kopfbogen.pdf", letterhead);
            // The letterhead is validated on its own, as a document, before it is used.
            check.ValidatePdf(true);
            Assert.True(check.Flags.PdfIsValid);
            Document doc = Open("Brief.pdf", TestPdfs.Pages(Letter(), new[] { new Text("Seite 2") }, new[] { new Text("Seite 3") }), duplex: duplex);
            // A move step with no offsets on page 1 changes nothing, and the overlay must still be
            // applied after it.
            doc.AddOrUpdateProcessStep(Document.ProcessStepId.MoveContent, new Document.MoveContentParameters { Pages = new List<int> { 1 } });
            doc.AddOrUpdateProcessStep(Document.ProcessStepId.Overlay, new Document.OverlayParameters { OverlayContent = letterhead, AllPages = allPages });

            Process(doc);

            List<string> pages = TestPdfs.PageTexts(doc.GetPdfContent(Document.ContentLevel.Final));
            Assert.Equal(3, pages.Count);
            // Without AllPages, only page 1 gets the letterhead. With AllPages in simplex, pages 1
            // to 3 get it. In duplex, only the front pages 1 and 3 do.
            Assert.Equal(pagesWithLetterhead, Enumerable.Range(1, 3).Where(p => pages[p - 1].Contains("Kopfbogen")));
            // The overlay lies under the page content, so the page text is kept.
            Assert.Contains("Seite 3", pages[2]);
        }

        /// <summary>The step as AddressAdjustmentUpdateProcessing builds it for a preset, with the areas DocumentProcess sets (setGlobalAreas).</summary>
        private static void AddAddressAdjustment(Document doc, Document.AddressAdjustmentSettings preset)
        {
            // MaskTargetArea reads the setting at this call, so a test must set MaskRestrictedArea
            // before calling this. The preset's sender and recipient areas then replace the
            // content areas of the same name, so extraction reads where the preset points.
            doc.AddOrUpdateProcessStep(Document.ProcessStepId.AddressAdjustment, new Document.AddressAdjustmentParameters
            {
                Settings = preset,
                TargetArea = doc.Options.AddressAdjustmentTargetArea,
                MaskTargetArea = Settings.Default.MaskRestrictedArea,
                PrintSenderArea = doc.Options.AddressAdjustmentSenderPrintArea,
                PrintRecipientArea = doc.Options.AddressAdjustmentRecipientPrintArea
            });
            doc.Flags.SetAddressOptimizationActive();
            doc.Flags.SetAddressOptimizationSelected(preset.Name);
            doc.AddOrReplaceContentAreaAsOutputArea(preset.outputArea_sender, "Default.Document", Document.ContentAreaType.Invalid, 0, Document.AreaColorDefault);
            doc.AddOrReplaceContentAreaAsOutputArea(preset.outputArea_recipient, "Default.Document", Document.ContentAreaType.Invalid, 0, Document.AreaColorDefault);
        }

        private static void AssertPrinted(byte[] pdf, int page, string word, double left, double baseline)
        {
            // A word matches when its left edge and its baseline are each within 0.5 mm of the
            // given values.
            Assert.Contains(TestPdfs.Words(pdf, page), w => w.Text == word && Math.Abs(w.Left - left) < 0.5 && Math.Abs(w.Bottom - baseline) < 0.5);
        }

        // A letter for a window on the right has nothing in the output's address areas; a saved preset
        // reads the addresses where they are and prints them on a cover sheet (sender 7 pt on the bottom of
        // 45-50.5 mm, recipient 9 pt from 68 mm, 23 mm from the left).
        [Fact]
        public void ProcessSteps_AddressAdjustment_WithCoverSheet()
        {
            // At 120 mm from the left, the whole letter lies outside the output's areas, which run
            // from 20 to 105 mm, so extraction finds no sender.
            byte[] pdf = TestPdfs.Pages(Letter(left: 120, senderTop: 40, addressTop: 47));
            Document doc = Open("Brief.pdf", pdf);
            doc.ExtractAddress();
            doc.ValidatePdf();
            Assert.Contains("Das Dokument enthält keinen Absender.", doc.GetErrorMessages(Document.ErrorSources.SenderValidation));
            Assert.True(doc.OptimizeAddressPossible());
            // The preset's areas, from 118 to 205 mm, cover the sender at 40 mm and the address
            // from 47 mm.
            AddAddressAdjustment(doc, new Document.AddressAdjustmentSettings
            {
                Name = "Rechtes Fenster",
                CoverSheet = true,
                outputArea_sender = Server.Area("Absender", "Extract", 118, 38, 205, 44),
                outputArea_recipient = Server.Area("Adresse", "Extract", 118, 45, 205, 80)
            });

            Process(doc);

            byte[] result = doc.GetPdfContent(Document.ContentLevel.Final);
            List<string> pages = TestPdfs.PageTexts(result);
            // The cover sheet comes first and holds only the sender and the recipient; the
            // original page follows unchanged.
            Assert.Equal(new[] { Server.Sender + " " + Server.Recipient.Replace('\n', ' '), TestPdfs.PageTexts(pdf)[0] }, pages);
            AssertPrinted(result, 1, "Muster", 23, 50.5);
            // The recipient lines are 10 pt apart. The first baseline lies 10 pt, about 3.53 mm,
            // below 68 mm, which is about 71.5 mm. The fourth line, "51147", lies 40 pt, about
            // 14.11 mm, below 68 mm, which is about 82.1 mm.
            AssertPrinted(result, 1, "Frau", 23, 68 + 10 * 25.4 / 72);
            AssertPrinted(result, 1, "51147", 23, 68 + 40 * 25.4 / 72);
            Assert.True(doc.Flags.CoverSheetIsAdded);
            // The count includes the cover sheet: 1 letter page plus 1 cover.
            Assert.Equal(2, doc.PagesCount);
            Assert.Empty(doc.ErrorMessages);
            Assert.True(doc.Flags.IsValid);
            Assert.Equal("modifiziert", doc.StatusText);
        }

        // Automatic address correction: the address block in the franking zone is painted over, with the target
        // area (MaskRestrictedArea), and printed again where it belongs; the letter is then valid.
        [Fact]
        public void ProcessSteps_AddressAdjustment_MasksAndPrintsAgain()
        {
            // This is set before AddAddressAdjustment reads it into MaskTargetArea.
            Settings.Default.MaskRestrictedArea = true;
            Document doc = Open("Brief.pdf", TestPdfs.Pages(Letter(addressTop: 53)));
            doc.ExtractAddress();
            doc.ValidatePdf();
            Assert.True(doc.OptimizeAddressPossible());
            // The preset reuses the output's own sender and address areas, so the addresses are
            // read from the areas that are being corrected.
            List<OutputArea> areas = Server.Areas()["Default.Document"];
            AddAddressAdjustment(doc, new Document.AddressAdjustmentSettings
            {
                Name = "Automatische Adresskorrektur",
                outputArea_sender = areas.Single(a => a.Name == "Absender"),
                outputArea_recipient = areas.Single(a => a.Name == "Adresse")
            });

            Process(doc);

            byte[] result = doc.GetPdfContent(Document.ContentLevel.Final);
            // These are the same positions as on the cover sheet, but printed on the letter's own
            // page 1.
            AssertPrinted(result, 1, "Muster", 23, 50.5);
            AssertPrinted(result, 1, "Frau", 23, 68 + 10 * 25.4 / 72);
            Assert.True(doc.Flags.AddressIsOptimized);
            Assert.True(doc.Flags.TargetAreaIsMasked);
            // Here the address was reprinted in place, so no cover sheet was added.
            Assert.False(doc.Flags.CoverSheetIsAdded);
            Assert.Empty(doc.ErrorMessages);
            Assert.True(doc.Flags.IsValid);
        }
    }
}
