using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using Client.Businesslogic;
using Client.Helpers.Enums;

using Patagames.Pdf.Net.Controls.Wpf;

using Separator = Client.Entities.Separator;

namespace Client.Helpers.SeparatorArea
{
    /// <summary>
    /// Lets the user move the separator's keyword rectangle, which Separator.DrawRectangle draws on the document
    /// canvas, with the mouse and resize it at its edges and corners; the mouse writes the data context (mm), and
    /// every change of the data context (mouse or fields) moves the rectangle on the canvas.
    /// </summary>
    class SeparatorAreaHelper
    {
        private const double EdgeGrip = 6;      // px inside the border that grab that edge
        private const float MinimumSize = 1;    // mm
        private const double PageHeight = 842;  // pt, the page height Separator works with

        private readonly Canvas documentCanvas;
        private readonly SeparatorAreaDataContext areaContext;
        private readonly PdfViewer pdfViewer;
        private readonly Separator separator;

        private EdgeNames edge = EdgeNames.center;
        private Point startPoint;
        private float startLeft, startTop, startWidth, startHeight;

        // The attachment canvas and the document are taken as the callers pass them, but not needed: Separator draws
        // its rectangle on the document canvas only, and the document passed in is null when MainWindow builds this.
        public SeparatorAreaHelper(Canvas documentCanvas, Canvas attachmentCanvas, SeparatorAreaDataContext areaContext, Document currentDocument, PdfViewer pdfViewer, Separator separator)
        {
            this.documentCanvas = documentCanvas;
            this.areaContext = areaContext;
            this.pdfViewer = pdfViewer;
            this.separator = separator;
            areaContext.PropertyChanged += (s, e) => UpdateRectangle();
        }

        /// <summary>Makes the separator rectangle now on the document canvas respond to the mouse.</summary>
        public void SeparatorPrepareAreaManagement()
        {
            foreach (UIElement item in documentCanvas.Children.Cast<UIElement>().Where(IsSeparatorArea))
            {
                CanvasMouseEnter(item);
            }
        }

        /// <summary>True for the rectangle Separator.DrawRectangle draws (the only one stroked dark sea green).</summary>
        public bool IsSeparatorArea(UIElement item)
        {
            return item is Rectangle rectangle && rectangle.Stroke is SolidColorBrush brush && brush.Color == Colors.DarkSeaGreen;
        }

        public void CanvasMouseEnter(UIElement item)
        {
            // removed first, so that entering the canvas again does not subscribe twice
            item.MouseLeftButtonDown -= MouseLeftDown;
            item.MouseMove -= MouseMove;
            item.MouseLeftButtonUp -= MouseLeftUp;
            item.MouseLeftButtonDown += MouseLeftDown;
            item.MouseMove += MouseMove;
            item.MouseLeftButtonUp += MouseLeftUp;
        }

        private void MouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            var rectangle = (Rectangle)sender;
            edge = EdgeAt(rectangle, e.GetPosition(rectangle));
            startPoint = e.GetPosition(documentCanvas);
            startLeft = areaContext.LeftPosition;
            startTop = areaContext.TopPosition;
            startWidth = areaContext.Width;
            startHeight = areaContext.Height;
            rectangle.CaptureMouse();
            e.Handled = true;
        }

        private void MouseLeftUp(object sender, MouseButtonEventArgs e)
        {
            var rectangle = (Rectangle)sender;
            if (rectangle.IsMouseCaptured)
            {
                rectangle.ReleaseMouseCapture();
                areaContext.UpdateHint();
                e.Handled = true;
            }
        }

        private void MouseMove(object sender, MouseEventArgs e)
        {
            var rectangle = (Rectangle)sender;
            if (!rectangle.IsMouseCaptured)
            {
                rectangle.Cursor = CursorFor(EdgeAt(rectangle, e.GetPosition(rectangle)));
                return;
            }
            if (!PixelsPerMm(out double xScale, out double yScale))
            {
                return;
            }

            Point point = e.GetPosition(documentCanvas);
            float dx = (float)((point.X - startPoint.X) / xScale);
            float dy = (float)((point.Y - startPoint.Y) / yScale);
            bool left = edge == EdgeNames.left || edge == EdgeNames.topLeft || edge == EdgeNames.bottomLeft;
            bool right = edge == EdgeNames.right || edge == EdgeNames.topRight || edge == EdgeNames.bottomRight;
            bool top = edge == EdgeNames.top || edge == EdgeNames.topLeft || edge == EdgeNames.topRight;
            bool bottom = edge == EdgeNames.bottom || edge == EdgeNames.bottomLeft || edge == EdgeNames.bottomRight;

            if (edge == EdgeNames.center)
            {
                areaContext.LeftPosition = Math.Max(0, startLeft + dx);
                areaContext.TopPosition = Math.Max(0, startTop + dy);
                return;
            }
            // a dragged left or top edge moves that edge only: the opposite edge stays where it was
            if (left)
            {
                float newLeft = Math.Min(Math.Max(0, startLeft + dx), startLeft + startWidth - MinimumSize);
                areaContext.LeftPosition = newLeft;
                areaContext.Width = startLeft + startWidth - newLeft;
            }
            if (right)
            {
                areaContext.Width = Math.Max(MinimumSize, startWidth + dx);
            }
            if (top)
            {
                float newTop = Math.Min(Math.Max(0, startTop + dy), startTop + startHeight - MinimumSize);
                areaContext.TopPosition = newTop;
                areaContext.Height = startTop + startHeight - newTop;
            }
            if (bottom)
            {
                areaContext.Height = Math.Max(MinimumSize, startHeight + dy);
            }
        }

        /// <summary>Puts the separator rectangle where the data context says, on the page the separator uses.</summary>
        private void UpdateRectangle()
        {
            if (pdfViewer.Document == null)
            {
                return;
            }
            foreach (Rectangle rectangle in documentCanvas.Children.OfType<Rectangle>().Where(IsSeparatorArea))
            {
                try
                {
                    double left = separator.InputFitting("set", areaContext.LeftPosition);
                    double top = PageHeight - separator.InputFitting("set", areaContext.TopPosition);
                    Point topLeft = pdfViewer.PageToClient(Page, new Point(left, top));
                    Point bottomRight = pdfViewer.PageToClient(Page, new Point(left + separator.InputFitting("set", areaContext.Width), top - separator.InputFitting("set", areaContext.Height)));

                    rectangle.Width = Math.Max(0, bottomRight.X - topLeft.X);
                    rectangle.Height = Math.Max(0, bottomRight.Y - topLeft.Y);
                    Canvas.SetLeft(rectangle, topLeft.X);
                    Canvas.SetTop(rectangle, topLeft.Y);
                }
                catch
                {
                    // the viewer may be between documents; Separator draws the rectangle anew with the next page
                }
            }
        }

        private int Page => separator.getRecPageNum() - 1;

        /// <summary>Screen pixels per mm of the page as the viewer shows it now (false while nothing is shown).</summary>
        private bool PixelsPerMm(out double x, out double y)
        {
            x = y = 0;
            if (pdfViewer.Document == null)
            {
                return false;
            }
            // 100 mm measured through the viewer's own page-to-screen mapping, so any zoom is taken into account
            double hundredMm = separator.InputFitting("set", 100);
            Point origin = pdfViewer.PageToClient(Page, new Point(0, PageHeight));
            Point corner = pdfViewer.PageToClient(Page, new Point(hundredMm, PageHeight - hundredMm));
            x = (corner.X - origin.X) / 100;
            y = (corner.Y - origin.Y) / 100;
            return x > 0 && y > 0;
        }

        private static EdgeNames EdgeAt(Rectangle rectangle, Point point)
        {
            bool left = point.X <= EdgeGrip;
            bool right = point.X >= rectangle.ActualWidth - EdgeGrip;
            bool top = point.Y <= EdgeGrip;
            bool bottom = point.Y >= rectangle.ActualHeight - EdgeGrip;

            if (top) { return left ? EdgeNames.topLeft : right ? EdgeNames.topRight : EdgeNames.top; }
            if (bottom) { return left ? EdgeNames.bottomLeft : right ? EdgeNames.bottomRight : EdgeNames.bottom; }
            return left ? EdgeNames.left : right ? EdgeNames.right : EdgeNames.center;
        }

        private static Cursor CursorFor(EdgeNames edge)
        {
            switch (edge)
            {
                case EdgeNames.left:
                case EdgeNames.right: return Cursors.SizeWE;
                case EdgeNames.top:
                case EdgeNames.bottom: return Cursors.SizeNS;
                case EdgeNames.topLeft:
                case EdgeNames.bottomRight: return Cursors.SizeNWSE;
                case EdgeNames.topRight:
                case EdgeNames.bottomLeft: return Cursors.SizeNESW;
                default: return Cursors.SizeAll;
            }
        }
    }
}
