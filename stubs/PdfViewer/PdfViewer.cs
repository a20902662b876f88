// Stand-in for the WPF control PdfViewer of the commercial Patagames PDF SDK (Pdfium.Net SDK):
// a scroll viewer that shows the current page as an image rendered by the PDF stand-in. Only the
// members the client calls. 1 point of the page is 1 device-independent pixel at zoom 1.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Patagames.Pdf.Enums;

namespace Patagames.Pdf.Net.Controls.Wpf
{
    public enum SizeModes
    {
        ActualSize,
        BestFit
    }

    public class PdfViewer : ScrollViewer
    {
        private readonly Image image = new Image { Stretch = Stretch.Fill, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Top };
        private SizeModes sizeMode = SizeModes.BestFit;
        private RenderFlags renderFlags = RenderFlags.None;

        public PdfViewer()
        {
            Content = image;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            SizeChanged += (sender, e) => ShowPage();
        }

        /// <summary>The loaded document, null when none is loaded.</summary>
        public PdfDocument Document { get; private set; }

        public int CurrentIndex { get; private set; }

        public float Zoom { get; private set; } = 1f;

        public SizeModes SizeMode
        {
            get { return sizeMode; }
            set { sizeMode = value; ShowPage(); }
        }

        public RenderFlags RenderFlags
        {
            get { return renderFlags; }
            set { renderFlags = value; ShowPage(); }
        }

        public event EventHandler CurrentPageChanged;

        public void LoadDocument(byte[] content, string password)
        {
            CloseDocument();
            Document = PdfDocument.Load(content, null, password);
            ScrollToPage(0);
        }

        public void CloseDocument()
        {
            Document?.Dispose();
            Document = null;
            CurrentIndex = 0;
            image.Source = null;
        }

        public void ScrollToPage(int index)
        {
            if (Document == null || index < 0 || index >= Document.Pages.Count) return;
            CurrentIndex = index;
            ShowPage();
            ScrollToTop();
            CurrentPageChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>A point of the page (points, bottom-left origin) in this control's coordinates.</summary>
        public Point PageToClient(int pageIndex, Point pagePoint)
        {
            Point origin = image.TranslatePoint(new Point(0, 0), this);
            return new Point(origin.X + pagePoint.X * Zoom, origin.Y + (Document.Pages[pageIndex].Height - pagePoint.Y) * Zoom);
        }

        private void ShowPage()
        {
            if (Document == null) return;
            PdfPage page = Document.Pages[CurrentIndex];
            Zoom = sizeMode == SizeModes.ActualSize || ActualWidth <= 0 || ActualHeight <= 0
                ? 1f
                : (float)Math.Min(ActualWidth / page.Width, ActualHeight / page.Height);
            image.Width = page.Width * Zoom;
            image.Height = page.Height * Zoom;

            int width = Math.Max(1, (int)image.Width), height = Math.Max(1, (int)image.Height);
            using (var bitmap = new PdfBitmap(width, height, false))
            using (var stream = new MemoryStream())
            {
                page.Render(bitmap, 0, 0, width, height, PageRotate.Normal, renderFlags);
                bitmap.Image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;
                var source = new BitmapImage();
                source.BeginInit();
                source.CacheOption = BitmapCacheOption.OnLoad;
                source.StreamSource = stream;
                source.EndInit();
                source.Freeze();
                image.Source = source;
            }
        }
    }
}
