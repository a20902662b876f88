using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorbeVelSharedLib;
using Patagames.Pdf.Net;

namespace Client.Tests
{
    /// <summary>
    /// Builds small A4 PDFs for tests (written with the PDF stand-in, so with real fonts) and reads
    /// their text back with PdfPig, independently of the code under test.
    /// </summary>
    public static class TestPdfs
    {
        public const float A4Width = 595f;
        public const float A4Height = 842f;

        /// <summary>A text block; Left/Top in mm from the top-left corner of the page, lines split at '\n'.</summary>
        public class Text
        {
            public float Left = 25f;
            public float Top = 50f;
            public float FontSize = 11f;
            public string Value;

            public Text(string value, float left = 25f, float top = 50f)
            {
                Value = value;
                Left = left;
                Top = top;
            }
        }

        /// <summary>One page per text, each at 25 mm from the left and 50 mm from the top.</summary>
        public static byte[] Letter(params string[] pageTexts)
        {
            return Pages(pageTexts.Select(t => new[] { new Text(t) }).ToArray());
        }

        /// <summary>One page per array of text blocks (an empty array gives an empty page).</summary>
        public static byte[] Pages(params Text[][] pages)
        {
            return Pages(A4Width, A4Height, pages);
        }

        /// <summary>One A4 landscape page with the text.</summary>
        public static byte[] Landscape(string text)
        {
            return Pages(A4Height, A4Width, new[] { new[] { new Text(text) } });
        }

        /// <summary>The PDF changed by PDFsharp and saved again (e.g. security settings, SetPdfA).</summary>
        public static byte[] Changed(byte[] pdf, System.Action<PdfSharp.Pdf.PdfDocument> change)
        {
            using (var doc = PdfSharp.Pdf.IO.PdfReader.Open(new MemoryStream(pdf), PdfSharp.Pdf.IO.PdfDocumentOpenMode.Modify))
            using (var stream = new MemoryStream())
            {
                change(doc);
                doc.Save(stream, false);
                return stream.ToArray();
            }
        }

        private static byte[] Pages(float width, float height, Text[][] pages)
        {
            using (PdfDocument doc = PdfDocument.CreateNew())
            using (var stream = new MemoryStream())
            {
                PdfFont font = PdfFont.CreateFont(doc, "Arial");
                for (int p = 0; p < pages.Length; p++)
                {
                    doc.Pages.InsertPageAt(p, width, height);
                    PdfPage page = doc.Pages[p];
                    foreach (Text text in pages[p])
                    {
                        string[] lines = (text.Value ?? "").Split('\n');
                        for (int i = 0; i < lines.Length; i++)
                        {
                            float baseline = height - Convertion.MmToPoints(text.Top) - text.FontSize * (1.2f * i + 1f);
                            page.PageObjects.Add(PdfTextObject.Create(lines[i], Convertion.MmToPoints(text.Left), baseline, font, text.FontSize));
                        }
                    }
                    page.GenerateContent();
                }
                doc.Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>The text of each page (PdfPig, words joined by spaces).</summary>
        public static List<string> PageTexts(byte[] pdf)
        {
            using (var doc = UglyToad.PdfPig.PdfDocument.Open(pdf))
            {
                return doc.GetPages().Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))).ToList();
            }
        }

        /// <summary>The words of a page (1-based) with their box in mm from the top-left corner (PdfPig).</summary>
        public static List<(string Text, double Left, double Top, double Bottom)> Words(byte[] pdf, int page)
        {
            using (var doc = UglyToad.PdfPig.PdfDocument.Open(pdf))
            {
                UglyToad.PdfPig.Content.Page p = doc.GetPage(page);
                return p.GetWords().Select(w => (w.Text, Convertion.PointsToMm(w.BoundingBox.Left),
                    Convertion.PointsToMm(p.Height - w.BoundingBox.Top), Convertion.PointsToMm(p.Height - w.BoundingBox.Bottom))).ToList();
            }
        }
    }
}
