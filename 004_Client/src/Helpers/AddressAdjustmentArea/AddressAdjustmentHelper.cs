/*
 * Lets the user resize and move two coloured rectangles, a sender area and a recipient area, drawn
 * on a canvas over page 0 of a PDF viewer, and keeps them in sync with a shared
 * AddressAdjustmentDataContext that holds the areas in millimetres. A left press snapshots the
 * context values and the start point. Mouse moves with the button released pick which edge is
 * being grabbed; with the button held, the pixel offset from the start point goes to the edge
 * methods, which write new millimetre values. Every context change fires UpdateRectangles, which
 * converts millimetres to PDF points and then to canvas coordinates to redraw both rectangles. On
 * release, the values are copied into the AddressAdjustment output areas and the document's
 * address is extracted and validated again.
 */
using Client.Businesslogic;
using Client.Entities;
using Client.Helpers.Enums;

using LorbeVelSharedLib;

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Patagames.Pdf.Net.Controls.Wpf;

using Brushes=System.Windows.Media.Brushes;
using Cursors=System.Windows.Input.Cursors;
using Point=System.Windows.Point;
using Rectangle=System.Windows.Shapes.Rectangle;
using Separator=Client.Entities.Separator;

namespace Client.Helpers.AddressAdjustmentArea
{
    /// <summary>
    /// Ties one AddressAdjustmentDataContext to its canvas rectangles. It tells a sender rectangle
    /// from a recipient rectangle only by fill colour; see GetAreaType.
    /// </summary>
    class AddressAdjustmentHelper
    {
        #region Properties

        public Separator Separator { get; private set; }
        public Document CurrentDocument { get; private set; }
        public Canvas DocumentCanvas { get; private set; }
        public Canvas AttachmentCanvas { get; private set; }
        public PdfViewer PDFDocumentViewer { get; private set; }
        public AddressAdjustment AddressAdjustment { get; private set; }
        public AddressAdjustment.Type AddressAdjustmentType { get; private set; }
        /// <summary>
        /// Checked by PrepareAreaManagement against the two setting names that turn off manual
        /// editing.
        /// </summary>
        public string CurrentSettingName {get; private set;} = string.Empty;

        /// <summary>
        /// The constructor replaces this initial instance with the context it is given, so
        /// UpdateRectangles and the drag handlers all work on the caller's object.
        /// </summary>
        private readonly AddressAdjustmentDataContext addressAreaContext = new AddressAdjustmentDataContext();
        private readonly MainWindow MainWindow;

        /// <summary>
        /// Canvas position of the last left-button press; MouseMove measures every drag offset from
        /// this point.
        /// </summary>
        private Point StartPoint { get; set; } = new Point(0, 0);

        /// <summary>
        /// Edge chosen by MouseMove while the button is up; SetAreaValues ignores center, so a drag
        /// with this value changes nothing.
        /// </summary>
        private EdgeNames edge = EdgeNames.center;

        /// <summary>
        /// Snapshot of the sender and recipient values taken in MouseLeftDown. The edge methods add
        /// the total drag offset to these values, not to the live context values, so repeated move
        /// events do not add up.
        /// </summary>
        private float senderHeight;
        private float senderTop;
        private float senderWidth;
        private float senderLeft;
        private float recipientTop;
        private float recipientHeight;
        private float recipientWidth;
        private float recipientLeft;

        /// <summary>
        /// Page width in millimetres; left positions and right edges must stay below this.
        /// </summary>
        private const float pageWidth = 210;
        /// <summary>
        /// Page height in points. PDF page coordinates grow upward from the bottom, so top values
        /// are flipped by subtracting from this.
        /// </summary>
        private const float pageHeightPoints = 842;

        /// <summary>
        /// Lets ChangeValueNumericUpDown push the areas to the document once. Both callers reset it
        /// to false just before they call.
        /// </summary>
        private bool valueChanged;
        /// <summary>
        /// Span from sender top to recipient bottom in millimetres, computed in SetAreaValues
        /// before BottomEdge runs.
        /// </summary>
        private float currentHeight;
        private UIElement rectangle;
        /// <summary>
        /// Set in MouseLeftUp; ChangeValueNumericUpDown compares it with the current time to tell a
        /// release from an ongoing drag.
        /// </summary>
        private DateTime mouseReleaseTime;
        #endregion

        #region C-TOR
        public AddressAdjustmentHelper(MainWindow mainWindow, Document currentDocument, Canvas documentCanvas, Canvas attachmentCanvas, AddressAdjustmentDataContext addressAreaContext, PdfViewer pDFDocumentViewer, AddressAdjustment addressAdjustment, Separator _sep)
        {
            this.CurrentDocument = currentDocument;
            this.DocumentCanvas = documentCanvas;
            this.AttachmentCanvas = attachmentCanvas;
            this.addressAreaContext = addressAreaContext;
            this.PDFDocumentViewer = pDFDocumentViewer;
            this.AddressAdjustment = addressAdjustment;
            this.MainWindow = mainWindow;
            // Any context change, including the helper's own writes during a drag, redraws the
            // rectangles through UpdateRectangles.
            addressAreaContext.PropertyChanged += UpdateRectangles;
            Separator = _sep;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Copies the eight area values into the snapshot fields. Call it before a drag, because
        /// the edge methods compute from these fields.
        /// </summary>
        public void AssignAreasCurrentValue(AddressAdjustmentDataContext addressAreaContext)
        {
            senderHeight = addressAreaContext.SenderHeight;
            senderTop = addressAreaContext.SenderTopPosition;
            senderWidth = addressAreaContext.SenderWidth;
            senderLeft = addressAreaContext.SenderLeftPosition;
            recipientHeight = addressAreaContext.RecipientHeight;
            recipientTop = addressAreaContext.RecipientTopPosition;
            recipientWidth = addressAreaContext.RecipientWidth;
            recipientLeft = addressAreaContext.RecipientLeftPosition;
        }

        /// <summary>
        /// Reads Fill.Drawing.Brush.Color by reflection, so it works only for elements whose fill
        /// is a drawing-based brush with a coloured inner brush. Any other element makes a lookup
        /// return null and the chain throws; the callers catch this. Cyan or Gold marks a sender
        /// area, DarkCyan or Orange a recipient area, and every other colour gives Invalid.
        /// </summary>
        public AddressAdjustment.Type GetAreaType(Object sender)
        {
            object fill = sender.GetType().GetProperty("Fill").GetValue(sender);
            object drawing = fill.GetType().GetProperty("Drawing").GetValue(fill);
            object brush = drawing.GetType().GetProperty("Brush").GetValue(drawing);
            var value = (Color) brush.GetType().GetProperty("Color").GetValue(brush);
            // Converts the WPF colour to System.Drawing so it can be compared with the named
            // colours by ARGB value, alpha included.
            var fillColor = System.Drawing.Color.FromArgb(value.A, value.R, value.G, value.B);

            if (fillColor.ToArgb() == System.Drawing.Color.Cyan.ToArgb() || fillColor.ToArgb() == System.Drawing.Color.Gold.ToArgb())
            {
                return AddressAdjustment.Type.Sender;
            }
            if (fillColor.ToArgb() == System.Drawing.Color.DarkCyan.ToArgb() || fillColor.ToArgb() == System.Drawing.Color.Orange.ToArgb())
            {
                return AddressAdjustment.Type.Recipient;
            }
            return AddressAdjustment.Type.Invalid;
        }

        public void PrepareAreaManagement()
        {
            try
            {
                var currentSetting = MainWindow.addressAdjustmentSelected;
                // Under these two settings no drag handlers are attached. The automatic setting
                // only enables switching the adjustment setting.
                if (CurrentSettingName == "Automatische Adresskorrektur")
                {
                    this.addressAreaContext.CanChangeAdjustmentSetting = true;
                    return;
                }
                else if (CurrentSettingName == "Adresskorrektur inaktiv")
                {
                    return;
                }
                // Handlers are added, not replaced, so calling this again for the same elements
                // subscribes them once more. Any exception, such as from a child without the
                // expected fill, ends the loop silently.
                foreach (UIElement item in DocumentCanvas.Children)
                {
                    if (this.GetAreaType(item) == AddressAdjustment.Type.Sender || this.GetAreaType(item) == AddressAdjustment.Type.Recipient)
                    {
                        item.MouseLeftButtonDown += MouseLeftDown;
                        item.MouseMove += MouseMove;
                        item.PreviewMouseLeftButtonUp += MouseLeftUp;
                        item.MouseLeftButtonUp += MouseLeftUpReleas;
                    }
                }
            }
            catch
            {
                return;
            }
        }

        public void SetCurrentDocument(Document document)
        {
            CurrentDocument = document;
        }

        /// <summary>
        /// Attaches the same four drag handlers as PrepareAreaManagement, unless the main window's
        /// selected setting disables manual editing. Each call adds them again.
        /// </summary>
        public void CanvasMouseEnter(UIElement item)
        {
            var currentSetting = MainWindow.addressAdjustmentSelected;
            if (currentSetting == "Automatische Adresskorrektur" || currentSetting == "Adresskorrektur inaktiv")
            {
                return;
            }
            else
            {
                item.MouseLeftButtonDown += MouseLeftDown;
                item.MouseMove += MouseMove;
                item.PreviewMouseLeftButtonUp += MouseLeftUp;
                item.MouseLeftButtonUp += MouseLeftUpReleas;
            }
        }

        /// <summary>
        /// Runs on every context property change except ReadonlyMode. It redraws each sender and
        /// recipient rectangle from the context, then tries to push the values to the document.
        /// </summary>
        public void UpdateRectangles(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "ReadonlyMode")
            {
                return;
            }

            MainWindow.scrollViewer.ScrollToEnd();
            // Without final PDF content there is no page to map coordinates onto, so nothing is
            // redrawn.
            if (CurrentDocument == null || CurrentDocument.GetPdfContent(Document.ContentLevel.Final) == null)
            {
                return;
            }

            foreach (UIElement item in DocumentCanvas.Children)
            {
                try
                {
                    // A child that is not a Rectangle becomes null here; GetAreaType then throws
                    // and the catch moves on to the next child.
                    Rectangle rectangle = item as Rectangle;
                    var itemType = GetAreaType(rectangle);

                    if (itemType == AddressAdjustment.Type.Sender)
                    {
                        DrawSender(PDFDocumentViewer, addressAreaContext, rectangle);
                    }
                    if (itemType == AddressAdjustment.Type.Recipient)
                    {
                        DrawRecipient(PDFDocumentViewer, addressAreaContext, rectangle);
                    }

            }
                catch
            {
                    continue;
                }
            }
            // Resets the guard so ChangeValueNumericUpDown may push. During a drag its time check
            // still stops the push.
            valueChanged = false;
            ChangeValueNumericUpDown();
        }
        #endregion

        #region Private Methods

        private void AssignCurrentAddressAdjustmentType(Object sender)
        {
            AddressAdjustmentType = GetAreaType(sender);
        }

        /// <summary>
        /// Resizes from the bottom edge. For the sender, dragging up shrinks the sender and moves
        /// the recipient top up by the same amount while growing the recipient, so the recipient
        /// bottom stays put. Example: sender top 45, height 20, recipient top 66, height 30, drag
        /// of -4 mm gives sender height 16, recipient top 62, height 34, bottom still 96. Dragging
        /// down grows the sender and puts the recipient top 1 mm below the new sender bottom. For
        /// the recipient, only its height changes.
        /// </summary>
        private void BottomEdge(AddressAdjustmentDataContext addressAreaContext, float yOffset)
        {
            float yOffsetMM = ConvertionHelper.ConvertToMM(yOffset);
            if (AddressAdjustmentType == AddressAdjustment.Type.Sender)
            {
                if (yOffsetMM < 0)
                {
                    addressAreaContext.SenderHeight = senderHeight + yOffsetMM;
                    if (addressAreaContext.SenderHeight > 5 && addressAreaContext.RecipientTopPosition > 7)
                    {
                        addressAreaContext.RecipientTopPosition = recipientTop - Math.Abs(yOffsetMM);
                        // Equals the original span when the sender top is unchanged. If the span
                        // in currentHeight is smaller, the recipient height is cut so its bottom
                        // does not pass the span.
                        var sum = addressAreaContext.RecipientTopPosition - addressAreaContext.SenderTopPosition + recipientHeight + Math.Abs(yOffsetMM);
                        if (currentHeight >= sum)
                        {
                            addressAreaContext.RecipientHeight = recipientHeight + Math.Abs(yOffsetMM);
                        }
                        else
                        {
                            addressAreaContext.RecipientHeight = currentHeight - (addressAreaContext.RecipientTopPosition - addressAreaContext.SenderTopPosition);
                        }
                    }
                }
                if (yOffset > 0)
                {
                    addressAreaContext.SenderHeight = senderHeight + yOffsetMM;
                    // Example: sender top 45, height 20, recipient height 30, drag +4 mm gives
                    // sender height 24, recipient height 26 and recipient top 45 + 24 + 1 = 70. At
                    // 100 mm or more only the sender grows.
                    if (senderHeight + yOffsetMM < 100)
                    {
                        addressAreaContext.RecipientHeight = recipientHeight - Math.Abs(yOffsetMM);
                        addressAreaContext.RecipientTopPosition = addressAreaContext.SenderHeight + addressAreaContext.SenderTopPosition + 1;
                    }
                }
            }
            if (AddressAdjustmentType == AddressAdjustment.Type.Recipient)
            {
                addressAreaContext.RecipientHeight = recipientHeight + yOffsetMM;
            }
        }

        /// <summary>
        /// Changes only the width of the dragged area. It is accepted when the new width is
        /// positive and left plus width stays below 210 mm. Example: left 20, width 80, +10 mm
        /// gives width 90 and right edge 110, which is kept.
        /// </summary>
        private void RightEdge(AddressAdjustmentDataContext addressAreaContext, float xOffset)
        {
            float xOffsetMM = ConvertionHelper.ConvertToMM(xOffset);
            if ((AddressAdjustmentType == AddressAdjustment.Type.Recipient ? recipientWidth : senderWidth) + xOffsetMM > 0)
            {
                if (AddressAdjustmentType == AddressAdjustment.Type.Sender && senderWidth + xOffsetMM + addressAreaContext.SenderLeftPosition < pageWidth)
                {
                    addressAreaContext.SenderWidth = senderWidth + xOffsetMM;
                }

                if (AddressAdjustmentType == AddressAdjustment.Type.Recipient && recipientWidth + xOffsetMM + addressAreaContext.RecipientLeftPosition < pageWidth)
                {
                    addressAreaContext.RecipientWidth = recipientWidth + xOffsetMM;
                }
            }
        }

        /// <summary>
        /// Shifts the area sideways by changing only its left position, so the width stays the
        /// same. The move is kept when the new left is above 0 and left plus width stays below 210
        /// mm. Example: left 20, width 80, -25 mm gives -5 and is rejected.
        /// </summary>
        private void LeftEdge(AddressAdjustmentDataContext addressAreaContext, float xOffset)
        {
            if (AddressAdjustmentType == AddressAdjustment.Type.Sender)
            {
                float sum = senderLeft + ConvertionHelper.ConvertToMM(xOffset);
                if (sum > 0 && (sum + addressAreaContext.SenderWidth) < pageWidth)
                {
                    addressAreaContext.SenderLeftPosition = sum; 
                }
            }
            if (AddressAdjustmentType == AddressAdjustment.Type.Recipient)
            {
                float sum = recipientLeft + ConvertionHelper.ConvertToMM(xOffset);
                if ((sum) > 0 && (sum + addressAreaContext.RecipientWidth) < pageWidth)
                {
                    addressAreaContext.RecipientLeftPosition = sum;
                }
            }
        }

        /// <summary>
        /// Runs only for the sender (see SetAreaValues). Dragging down shrinks the height and
        /// lowers the top by the same amount, so the bottom stays put. Example: top 45, height 20,
        /// +3 mm gives top 48, height 17, bottom 65. Heights of 5 mm or less are rejected.
        /// </summary>
        private void TopEdge(AddressAdjustmentDataContext addressAreaContext, float yOffset)
        {
            if (yOffset > 0)
            {
                float newHeight = senderHeight - (ConvertionHelper.ConvertToMM(yOffset));
                float newTop = senderTop + (ConvertionHelper.ConvertToMM(yOffset));

                if (newHeight < 1)
                {
                    return;
                }
                if (AddressAdjustmentType == AddressAdjustment.Type.Recipient && newHeight>100)
                {
                    return;
                }
                if (AddressAdjustmentType == AddressAdjustment.Type.Sender && newHeight <= 5)
                {
                    return;
                }

                addressAreaContext.SenderHeight = newHeight;
                addressAreaContext.SenderTopPosition = newTop;
                addressAreaContext.SenderBottom = newTop + newHeight; 
            }
            else if (yOffset < 0)
            {
                // Dragging up grows the area and raises its top. A top under 1 mm or a height
                // outside (5, 100] leaves the context unchanged.
                float height = senderHeight + (ConvertionHelper.ConvertToMM(Math.Abs(yOffset)));
                float newTop = senderTop - (ConvertionHelper.ConvertToMM(Math.Abs(yOffset)));
                if (AddressAdjustmentType == AddressAdjustment.Type.Recipient && newTop < 1)
                {
                    return;
                }
                if (AddressAdjustmentType == AddressAdjustment.Type.Sender && newTop < 1)
                {
                    return;
                }
                if (height <= 5 || height >100)
                {
                    return;
                }

                addressAreaContext.SenderHeight = height;
                addressAreaContext.SenderTopPosition = newTop;
                addressAreaContext.SenderBottom = newTop + height;
            }
        }

        /// <summary>
        /// Sends the offsets to the method for the grabbed edge. IsFromMouseActivity is set around
        /// the writes so the PropertyChanged handlers they trigger can tell that the change comes
        /// from a drag.
        /// </summary>
        private void SetAreaValues(AddressAdjustmentDataContext addressAreaContext, float yOffset, float xOffset, EdgeNames edge)
        {
            addressAreaContext.IsFromMouseActivity = true;
            if (edge == EdgeNames.bottom)
            {
                // Taken from the live context before BottomEdge writes, so it holds the
                // sender-top-to-recipient-bottom span as of the previous move.
                currentHeight = addressAreaContext.RecipientTopPosition - addressAreaContext.SenderTopPosition + addressAreaContext.RecipientHeight;
                BottomEdge(addressAreaContext, yOffset);
            }
            if (edge == EdgeNames.top && AddressAdjustmentType == AddressAdjustment.Type.Sender)
            {
                TopEdge(addressAreaContext, yOffset);
            }
            if (edge == EdgeNames.left)
            {
                LeftEdge(addressAreaContext, xOffset);
            }
            if (edge == EdgeNames.right)
            {
                RightEdge(addressAreaContext, xOffset);
            }
            addressAreaContext.IsFromMouseActivity = false;
        }

        /// <summary>
        /// Converts the recipient area from millimetres to page points, flipping y from the page
        /// height, then maps both corners through PageToClient on page 0. Example of the flip: a
        /// top of 100 points becomes 842 - 100 = 742.
        /// </summary>
        private void DrawRecipient(PdfViewer pdfViewerDocument, AddressAdjustmentDataContext addressAreaContext, Rectangle rectangle)
        {
            var leftPoints = Convertion.MmToPoints(addressAreaContext.RecipientLeftPosition, 72);
            var topPoints = pageHeightPoints - Convertion.MmToPoints(addressAreaContext.RecipientTopPosition, 72);
            var rightPoints = Convertion.MmToPoints(addressAreaContext.RecipientLeftPosition, 72) + Convertion.MmToPoints(addressAreaContext.RecipientWidth, 72);
            var bottomPoints = pageHeightPoints - (Convertion.MmToPoints(addressAreaContext.RecipientTopPosition, 72) + Convertion.MmToPoints(addressAreaContext.RecipientHeight, 72));

            Point maxpoint = new Point(rightPoints, bottomPoints);
            Point minpoint = new Point(leftPoints, topPoints);

            Point minXYinCanvas = pdfViewerDocument.PageToClient(0, minpoint);
            Point maxXYinCanvas = pdfViewerDocument.PageToClient(0, maxpoint);

            // Only a positive canvas size is applied. Width and left change only while the area
            // lies within the page width; otherwise the rectangle keeps its old horizontal
            // placement.
            if (maxXYinCanvas.Y - minXYinCanvas.Y > 0 && maxXYinCanvas.X - minXYinCanvas.X > 0)
            {
                Size size = new Size(maxXYinCanvas.X - minXYinCanvas.X, maxXYinCanvas.Y - minXYinCanvas.Y);
                rectangle.Height = size.Height;
                if (addressAreaContext.RecipientWidth>1 && addressAreaContext.RecipientLeftPosition + addressAreaContext.RecipientWidth < pageWidth)
                {
                    rectangle.Width = size.Width;
                }
                Canvas.SetTop(rectangle, minXYinCanvas.Y);
                if (addressAreaContext.RecipientLeftPosition > 1 && addressAreaContext.RecipientLeftPosition + addressAreaContext.RecipientWidth < pageWidth)
                {
                    Canvas.SetLeft(rectangle, minXYinCanvas.X); 
                }
            }
        }

        /// <summary>
        /// Draws the sender the same way as DrawRecipient, but sets size and position whenever the
        /// lower corner maps below the canvas origin.
        /// </summary>
        private void DrawSender(PdfViewer pdfViewerDocument, AddressAdjustmentDataContext addressAreaContext, Rectangle rectangle)
        {
            var leftPoints = Convertion.MmToPoints(addressAreaContext.SenderLeftPosition, 72);
            var topPoints = pageHeightPoints - Convertion.MmToPoints(addressAreaContext.SenderTopPosition, 72);

            var rightPoints = Convertion.MmToPoints(addressAreaContext.SenderLeftPosition, 72) + Convertion.MmToPoints(addressAreaContext.SenderWidth, 72);
            var bottomPoints = pageHeightPoints - Convertion.MmToPoints(addressAreaContext.SenderTopPosition + addressAreaContext.SenderHeight, 72);

            Point maxpoint = new Point(rightPoints, bottomPoints);
            Point minpoint = new Point(leftPoints, topPoints);

            Point minXYinCanvas = pdfViewerDocument.PageToClient(0, minpoint);
            Point maxXYinCanvas = pdfViewerDocument.PageToClient(0, maxpoint);

            if (maxXYinCanvas.Y > 0)
            {
                try
                {
                    // A WPF Size with a negative side throws ArgumentException. The empty catch
                    // then leaves the rectangle as it was.
                    Size size = new Size(maxXYinCanvas.X - minXYinCanvas.X, maxXYinCanvas.Y - minXYinCanvas.Y);
                    rectangle.Height = size.Height;
                    rectangle.Width = size.Width;
                    Canvas.SetLeft(rectangle, minXYinCanvas.X);
                    Canvas.SetTop(rectangle, minXYinCanvas.Y); 
                }
                catch { }
            }
        }

        /// <summary>
        /// Releases mouse capture on the sender and on every canvas child, so no rectangle keeps
        /// receiving mouse input.
        /// </summary>
        private void MouseLeftUpReleas(object sender, MouseEventArgs e)
        {
            var item = sender as UIElement;
            item.ReleaseMouseCapture();
            foreach (var child in DocumentCanvas.Children)
            {
                UIElement uIElement = child as UIElement;
                uIElement.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Tunnelling handler for the release. It frees capture, stamps mouseReleaseTime so the
        /// time check in ChangeValueNumericUpDown lets the push through, and marks the event
        /// handled.
        /// </summary>
        private void MouseLeftUp(object sender, MouseEventArgs e)
        {

            var item = sender as UIElement;
            item.ReleaseMouseCapture();
            foreach (var child in DocumentCanvas.Children)
            {
                UIElement uIElement = child as UIElement;
                uIElement.ReleaseMouseCapture();
            }
            if (CurrentDocument != null)
            {
                valueChanged = false;
                mouseReleaseTime = DateTime.Now;
                ChangeValueNumericUpDown();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Stores the viewer zoom as a percentage in ConvertionHelper before any offset is
        /// converted to millimetres. It snapshots the context values and captures the mouse, so
        /// move events keep coming when the pointer leaves the rectangle.
        /// </summary>
        private void MouseLeftDown(object sender, MouseEventArgs e)
        {
            ConvertionHelper.Zoom = PDFDocumentViewer.Zoom * 100;
            AssignAreasCurrentValue(addressAreaContext);
            rectangle = sender as UIElement;

            if (rectangle != null)
            {
                StartPoint = e.GetPosition(DocumentCanvas);
                rectangle.CaptureMouse();
            }
        }

        /// <summary>
        /// Does nothing but show a No cursor when the combo box selects one of the two non-editable
        /// settings or the context is read-only. Otherwise it sets the resize cursor and, while the
        /// button is held, applies the drag.
        /// </summary>
        private void MouseMove(object sender, MouseEventArgs e)
        {
            var item = sender as Rectangle;
            var currentSetting = (string)MainWindow.comboBoxListSettingsAddressAdjustment.SelectedItem;
            if (currentSetting == "Automatische Adresskorrektur" || currentSetting == "Adresskorrektur inaktiv" || addressAreaContext.ReadonlyMode)
            {
                item.Cursor = Cursors.No;
                return;
            }
            AssignCurrentAddressAdjustmentType(sender);
            Point pointMouse = e.GetPosition(item);
            // Hot zones are a 10 px band at the top and bottom, leaving out 30 px at each end, and
            // a 15 px band at the left and right. Example: at X=5, Y=3 the point is left, not top.
            bool isTop = pointMouse.Y <= 10 && pointMouse.X > 30 && pointMouse.X < (item.Width - 30);
            bool isBottom = pointMouse.Y >= item.Height - 10 && pointMouse.X > 30 && pointMouse.X < (item.Width - 30);
            bool isLeft = pointMouse.X <= 15;
            bool isRight = pointMouse.X >= item.Width - 15;

            item.Cursor = ((isTop && AddressAdjustmentType == AddressAdjustment.Type.Sender) || isBottom) ? (Cursors.SizeNS) : ((isLeft || isRight) ? (Cursors.SizeWE) : (Cursors.Arrow));

            // The edge changes only while the button is released, so it stays fixed for the whole
            // drag. When several zones match, the later check wins; when none matches, edge keeps
            // its last value.
            if (isTop)
            {
                if (Mouse.LeftButton.ToString() == "Released")
                {
                    edge = EdgeNames.top;
                }
            }
            if (isBottom)
            {
                if (Mouse.LeftButton.ToString() == "Released")
                {
                    edge = EdgeNames.bottom;
                }
            }
            if (isLeft)
            {
                if (Mouse.LeftButton.ToString() == "Released")
                {
                    edge = EdgeNames.left;
                }
            }
            if (isRight)
            {
                if (Mouse.LeftButton.ToString() == "Released")
                {
                    edge = EdgeNames.right;
                }
            }
            if (Mouse.LeftButton.ToString() != "Released")
            {

                Point mousePos = e.GetPosition(DocumentCanvas);
                TranslateTransform translateTransform = item.RenderTransform as TranslateTransform ?? new TranslateTransform();
                translateTransform.X += mousePos.X - StartPoint.X;
                translateTransform.Y += mousePos.Y - StartPoint.Y;

                // Total offset in canvas pixels from the press point, e.g. StartPoint Y 200 and
                // mouse Y 230 give 30. The edge methods convert it to millimetres.
                float yOffset = (float)(mousePos.Y - StartPoint.Y);
                float xOffset = (float)(mousePos.X - StartPoint.X);

                SetAreaValues(addressAreaContext, yOffset, xOffset, edge);
            }
        }

        /// <summary>
        /// Copies the context values into the AddressAdjustment output areas, stored as left, top,
        /// right and bottom, then applies them with SetArea. When IsFromMouseActivity is set and
        /// more than 50 ms have passed since the last release, it returns early, so drag moves only
        /// redraw.
        /// </summary>
        private void ChangeValueNumericUpDown()
        {
            if (DateTime.Now > mouseReleaseTime.AddMilliseconds(50) && addressAreaContext.IsFromMouseActivity)
            {
                return;
            }
            if (!valueChanged)
            {
                // Right and bottom are derived, e.g. left 20 and width 80 give right 100.
                AddressAdjustment.outputArea_sender.Right = addressAreaContext.SenderLeftPosition + addressAreaContext.SenderWidth;
                AddressAdjustment.outputArea_sender.Left = addressAreaContext.SenderLeftPosition;
                AddressAdjustment.outputArea_sender.Top = addressAreaContext.SenderTopPosition;
                AddressAdjustment.outputArea_sender.Bottom = addressAreaContext.SenderTopPosition + addressAreaContext.SenderHeight;

                AddressAdjustment.outputArea_recipient.Right = addressAreaContext.RecipientLeftPosition + addressAreaContext.RecipientWidth;
                AddressAdjustment.outputArea_recipient.Left = addressAreaContext.RecipientLeftPosition;
                AddressAdjustment.outputArea_recipient.Top = addressAreaContext.RecipientTopPosition;
                AddressAdjustment.outputArea_recipient.Bottom = addressAreaContext.RecipientTopPosition + addressAreaContext.RecipientHeight;

                SetArea();
                this.valueChanged = true;
            }
        }
        /// <summary>
        /// Calls setGlobalAreas, extracts the address and validates the PDF, then calls
        /// setGlobalAreas again with the selected setting. It re-adds and shows the areas only when
        /// the address is not flagged as optimized. Any exception is logged, not rethrown.
        /// </summary>
        private void SetArea()
        {
            try
            {
                AddressAdjustment.setGlobalAreas(CurrentDocument);
                CurrentDocument.ExtractAddress();
                CurrentDocument.ValidatePdf(false);
                AddressAdjustment.setGlobalAreas(CurrentDocument, MainWindow.addressAdjustmentSelected);
                if (!CurrentDocument.Flags.AddressIsOptimized)
                {
                    MainWindow.AddAdjustmentAreasToDocumentAndShow(CurrentDocument);
                }
                // Hands the updated document back to the main window.
                MainWindow.currentDocument = CurrentDocument;
            }
            catch (Exception ex)
            {
                log4net.LogManager.GetLogger(typeof(AddressAdjustmentHelper)).Error("Adressbereich konnte nicht übernommen werden: " + ex.Message);
            }
        }
        #endregion
    }
}
