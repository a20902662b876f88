// Stand-in for PdfPage, the page objects, PdfFont and PdfBitmap of the commercial Patagames PDF SDK
// (Pdfium.Net SDK). Rendering goes through Docnet.Core (PDFium), page objects and their bounding
// boxes are read with PdfPig, new text is written with PDFsharp.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using Docnet.Core;
using Docnet.Core.Models;
using Patagames.Pdf.Enums;
using PdfSharp.Drawing;
using UglyToad.PdfPig.Core;
using RenderFlags = Patagames.Pdf.Enums.RenderFlags;

namespace Patagames.Pdf.Net
{
    public class PdfPage
    {
        private readonly PdfDocument document;
        private PdfPageObjectCollection pageObjects;

        internal PdfPage(PdfDocument document)
        {
            this.document = document;
        }

        private int Index => document.Pages.IndexOf(this);

        private PdfSharp.Pdf.PdfPage Sharp => document.Sharp.Pages[Index];

        /// <summary>Width in points as shown (crop box, turned by /Rotate).</summary>
        public float Width => Size(true);

        /// <summary>Height in points as shown (crop box, turned by /Rotate).</summary>
        public float Height => Size(false);

        private float Size(bool width)
        {
            PdfSharp.Pdf.PdfPage page = Sharp;
            PdfSharp.Pdf.PdfRectangle box = page.EffectiveCropBoxReadOnly;
            bool turned = Math.Abs(page.Rotate / 90) % 2 == 1;
            return (float)(width != turned ? box.Width : box.Height);
        }

        /// <summary>Objects found on the page (words, paths, images) and those added since.</summary>
        public PdfPageObjectCollection PageObjects
        {
            get
            {
                if (pageObjects == null)
                {
                    pageObjects = new PdfPageObjectCollection(ReadObjects());
                }
                return pageObjects;
            }
        }

        private List<PdfPageObject> ReadObjects()
        {
            var objects = new List<PdfPageObject>();
            using (var pig = UglyToad.PdfPig.PdfDocument.Open(document.GetContent()))
            {
                UglyToad.PdfPig.Content.Page page = pig.GetPage(Index + 1);
                // Text objects come from the words PdfPig groups, not from the content stream's
                // own text objects as in the SDK, so their number and boxes can differ.
                foreach (var word in page.GetWords())
                {
                    objects.Add(new PdfTextObject(word.Text, Rect(word.BoundingBox)));
                }
                foreach (var path in page.Paths)
                {
                    PdfRectangle? bounds = path.GetBoundingRectangle();
                    if (bounds.HasValue) objects.Add(new PdfPageObject(Rect(bounds.Value)));
                }
                foreach (var image in page.GetImages())
                {
                    objects.Add(new PdfPageObject(Rect(image.Bounds)));
                }
            }
            return objects;
        }

        private static FS_RECTF Rect(PdfRectangle r)
        {
            return new FS_RECTF((float)r.Left, (float)r.Top, (float)r.Right, (float)r.Bottom);
        }

        /// <summary>
        /// Writes the text objects added to PageObjects into the page content (with PDFsharp, which
        /// places text on a page with /Rotate as the page is shown).
        /// </summary>
        public void GenerateContent()
        {
            // Only newly added text is written. Changes to objects read from the page, such as a
            // new FillColor, are dropped, while the SDK rebuilds the content from all page
            // objects.
            List<PdfTextObject> added = pageObjects?.Added.ToList();
            if (added == null || added.Count == 0) return;
            PdfSharp.Pdf.PdfPage page = Sharp;
            PdfSharp.Pdf.PdfRectangle box = page.MediaBox;
            using (XGraphics gfx = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append))
            {
                foreach (PdfTextObject text in added)
                {
                    FS_COLOR c = text.FillColor;
                    var font = new XFont(text.Font.Name, text.FontSize);
                    var brush = new XSolidBrush(XColor.FromArgb(c.A, c.R, c.G, c.B));
                    gfx.DrawString(text.Text, font, brush, text.X - box.X1, box.Y2 - text.Y, XStringFormats.BaseLineLeft);
                }
            }
            pageObjects = null;
            document.Changed();
        }

        /// <summary>Draws the page stretched into (x, y, width, height) of the bitmap.</summary>
        public void Render(PdfBitmap bitmap, int x, int y, int width, int height, PageRotate rotate, RenderFlags flags)
        {
            // The rotate argument is ignored here, while the SDK turns the rendered page by it.
            double scale = Math.Max(width / (double)Width, height / (double)Height);
            using (var reader = DocLib.Instance.GetDocReader(document.GetContent(), new PageDimensions(scale)))
            using (var pageReader = reader.GetPageReader(Index))
            {
                int w = pageReader.GetPageWidth();
                int h = pageReader.GetPageHeight();
                byte[] bgra = pageReader.GetImage((Docnet.Core.Models.RenderFlags)(int)flags);
                using (var image = new Bitmap(w, h, PixelFormat.Format32bppArgb))
                {
                    BitmapData data = image.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                    Marshal.Copy(bgra, 0, data.Scan0, Math.Min(bgra.Length, data.Stride * h));
                    image.UnlockBits(data);
                    using (Graphics g = Graphics.FromImage(bitmap.Image))
                    {
                        g.DrawImage(image, new Rectangle(x, y, width, height));
                    }
                }
            }
        }
    }

    public class PdfPageObjectCollection : IEnumerable<PdfPageObject>
    {
        private readonly List<PdfPageObject> objects;

        internal PdfPageObjectCollection(List<PdfPageObject> objects)
        {
            this.objects = objects;
        }

        internal IEnumerable<PdfTextObject> Added => objects.OfType<PdfTextObject>().Where(t => t.Font != null);

        /// <summary>Only text objects made with PdfTextObject.Create can be added.</summary>
        public void Add(PdfPageObject pageObject)
        {
            var text = pageObject as PdfTextObject;
            // The SDK also adds new path, image and other page objects; here any of those throws.
            if (text?.Font == null) throw new NotSupportedException("Only new text objects can be added.");
            objects.Add(pageObject);
        }

        public IEnumerator<PdfPageObject> GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class PdfPageObject
    {
        internal PdfPageObject(FS_RECTF boundingBox)
        {
            BoundingBox = boundingBox;
        }

        /// <summary>Bounds in PDF points, bottom-left origin.</summary>
        public FS_RECTF BoundingBox { get; protected set; }
    }

    public class PdfTextObject : PdfPageObject
    {
        internal PdfTextObject(string text, FS_RECTF boundingBox) : base(boundingBox)
        {
            Text = text;
        }

        internal string Text { get; private set; }
        internal PdfFont Font { get; private set; }
        internal float FontSize { get; private set; }
        internal float X { get; private set; }
        internal float Y { get; private set; }

        public FS_COLOR FillColor { get; set; } = FS_COLOR.Black;
        public FS_COLOR StrokeColor { get; set; } = FS_COLOR.Black;

        /// <summary>New text whose baseline starts at (x, y), in points from the bottom-left corner.</summary>
        public static PdfTextObject Create(string text, float x, float y, PdfFont font, float fontSize)
        {
            double width = XGraphics.CreateMeasureContext(new XSize(1000, 1000), XGraphicsUnit.Point, XPageDirection.Downwards)
                .MeasureString(text, new XFont(font.Name, fontSize)).Width;
            var box = new FS_RECTF(x, y + 0.8f * fontSize, x + (float)width, y - 0.2f * fontSize);
            return new PdfTextObject(text, box) { Font = font, FontSize = fontSize, X = x, Y = y };
        }
    }

    public class PdfFont
    {
        private PdfFont(string name)
        {
            Name = name;
        }

        internal string Name { get; private set; }

        public static PdfFont CreateFont(PdfDocument document, string fontName)
        {
            // The document argument is ignored, while the SDK creates the font inside that
            // document.
            Fonts.Register();
            return new PdfFont(fontName);
        }
    }

    public class PdfBitmap : IDisposable
    {
        public PdfBitmap(int width, int height, bool useAlpha)
        {
            Image = new Bitmap(width, height, useAlpha ? PixelFormat.Format32bppArgb : PixelFormat.Format32bppRgb);
            if (!useAlpha)
            {
                using (Graphics g = Graphics.FromImage(Image)) g.Clear(Color.White);
            }
        }

        public Image Image { get; private set; }

        public void Dispose()
        {
            Image?.Dispose();
            Image = null;
        }
    }
}
