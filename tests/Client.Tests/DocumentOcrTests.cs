/*
 * Checks that a letter with no text layer still gets its sender and recipient, through an OCR
 * service reached over HTTP on localhost. Each test instance starts its own service process from a
 * field initializer and waits until the port accepts connections. Scan renders page 1 of a
 * generated letter to PNG and wraps the image as the only content of a new A4 PDF. The test forces
 * OCR on, hands an OcrHelper pointing at the service into Open, and runs ExtractAddress before
 * ValidatePdf. Dispose stops the service before the base class restores settings and deletes the
 * temp folder.
 */
using System;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Client.Businesslogic;
using Client.Helpers;
using Patagames.Pdf.Enums;
using PdfSharp.Drawing;
using Xunit;
using Settings = Client.Properties.Settings;

namespace Client.Tests
{
    /// <summary>The OCR stand-in (stubs/OcrService) as a child process on a free localhost port.</summary>
    public sealed class OcrServiceProcess : IDisposable
    {
        private readonly Process process;

        public string Url { get; }

        public OcrServiceProcess()
        {
            // Port 0 lets the operating system pick a free port. The listener is stopped again, so
            // the child process can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://localhost:" + port + "/ocr/";

            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OcrService.exe");
            // Under Mono, the exe runs through the mono command, with its path quoted in case it
            // contains spaces. Elsewhere it is started directly.
            bool mono = Type.GetType("Mono.Runtime") != null;
            process = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + Url)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // Output is redirected and read asynchronously, so the child never blocks on a full
            // pipe.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // The loop makes 150 tries 100 ms apart, about 15 seconds in all; the first connection
            // that succeeds shows the service is listening.
            for (int i = 0; i < 150; i++)
            {
                try
                {
                    using (var client = new TcpClient()) client.Connect(IPAddress.Loopback, port);
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            // The child is killed before the constructor throws, because no caller will ever
            // dispose an object whose construction failed.
            Dispose();
            throw new InvalidOperationException("The OCR service did not start at " + Url);
        }

        public void Dispose()
        {
            // The service is killed only if it is still running, then given up to 5 s to exit.
            if (!process.HasExited)
            {
                process.Kill();
                process.WaitForExit(5000);
            }
            process.Dispose();
        }
    }

    [Collection("Document")]
    public class DocumentOcrTests : DocumentTestBase
    {
        /// <summary>
        /// Each test gets its own instance, and with it its own service on a new port.
        /// </summary>
        private readonly OcrServiceProcess service = new OcrServiceProcess();

        public override void Dispose()
        {
            // The service is stopped first, then the base class restores the settings and removes
            // the folder.
            service.Dispose();
            base.Dispose();
        }

        /// <summary>Page 1 as a scan: rendered at dpi with the PDF stand-in, then the only content of a new PDF (PDFsharp).</summary>
        private static byte[] Scan(byte[] pdf, int dpi)
        {
            // A4 is 210 by 297 mm. At 200 dpi, the bitmap is (int)1653.5 = 1653 pixels wide and
            // (int)2338.6 = 2338 pixels high.
            int width = (int)(210 / 25.4 * dpi), height = (int)(297 / 25.4 * dpi);
            using (var png = new MemoryStream())
            {
                using (var document = Patagames.Pdf.Net.PdfDocument.Load(pdf))
                using (var bitmap = new Patagames.Pdf.Net.PdfBitmap(width, height, false))
                {
                    document.Pages[0].Render(bitmap, 0, 0, width, height, PageRotate.Normal, RenderFlags.FPDF_PRINTING);
                    bitmap.Image.Save(png, ImageFormat.Png);
                }
                // The stream is rewound so that XImage reads the PNG from its start.
                png.Position = 0;
                using (var scan = new PdfSharp.Pdf.PdfDocument())
                using (XImage image = XImage.FromStream(png))
                using (var result = new MemoryStream())
                {
                    PdfSharp.Pdf.PdfPage page = scan.AddPage();
                    // The image is stretched over a whole A4 page, so every line keeps its
                    // position in millimetres and lies in the same areas as in the text letter.
                    page.MediaBox = new PdfSharp.Pdf.PdfRectangle(new XRect(0, 0, TestPdfs.A4Width, TestPdfs.A4Height));
                    using (XGraphics gfx = XGraphics.FromPdfPage(page))
                    {
                        gfx.DrawImage(image, 0, 0, TestPdfs.A4Width, TestPdfs.A4Height);
                    }
                    // The false argument keeps the MemoryStream open, so ToArray can be called on
                    // it.
                    scan.Save(result, false);
                    return result.ToArray();
                }
            }
        }

        // With OCR "always": a scanned letter has no text; its addresses come from the OCR service
        // (feature "OCR", setting URL, as MainWindow.GetOcr sets up the helper) and are parsed as usual.
        [Fact]
        public void ImageOnlyLetter_AddressesComeFromOcr()
        {
            byte[] scan = Scan(TestPdfs.Pages(Letter()), 200);
            // The scan is one page with empty text, so without OCR there is nothing to extract.
            Assert.Equal(new[] { "" }, TestPdfs.PageTexts(scan));
            // The base class Dispose restores this setting after the test.
            Settings.Default.OcrModus = "always";
            var ocr = new OcrHelper(service.Url, 300, "default", "PNG");
            ocr.SetImageScale(Settings.Default.OcrDpi);
            Document doc = Open("Scan.pdf", scan, ocr: ocr);

            doc.ExtractAddress();
            doc.ValidatePdf();

            Assert.Equal(Server.Sender, doc.PostalSender);
            Assert.Equal(Lines(Server.Recipient), Lines(doc.PostalAddress));
            Assert.Equal(new[] { "Mustermann", "Heidestraße", "17", "51147", "Köln" },
                new[] { doc.Letter.LastName, doc.Letter.StreetName, doc.Letter.HouseNumber, doc.Letter.ZipCode, doc.Letter.City });
            Assert.Empty(doc.ErrorMessages);
            Assert.True(doc.Flags.IsValid);
        }
    }
}
