/*
 * Holds the letter-separation settings and the chosen keyword rectangle, draws highlight areas and
 * that rectangle over two PDF viewers, and splits a source PDF into one Document per letter. Named
 * settings are stored as JSON in the application settings and listed by name in a ComboBox.
 * Selecting, editing or saving a setting goes through the Checked* properties, which Separation
 * and the drawing code then read. Rectangle edits arrive in millimetres, either through the setRec
 * methods or through the area data context, and are converted to PDF points in RecTopLeft and
 * RecBottomRight. Separation picks the source PDF, shows a progress window on its own STA thread,
 * splits either by page count or by keyword hits inside the rectangle, and builds each letter in
 * GenerateDocs.
 */
using Client.Businesslogic;
using Client.Helpers;
using Client.Helpers.SeparatorArea;
using ClientOpenApi;
using Newtonsoft.Json;
using Patagames.Pdf;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.Controls.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using static Client.Businesslogic.Document;
using DColor = System.Drawing.Color;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace Client.Entities
{
    public class Separator
    {
        /// <summary>
        /// Chooses how Separation splits the source: keine leaves the result list empty,
        /// Seitenanzahl cuts fixed-size blocks, and the two keyword values treat a page whose
        /// rectangle holds the keyword as the first or the last page of a letter.
        /// </summary>
        public enum Separationswahl
        {
            [Description("keine Separation ausgewählt.")]
            keine = 0,

            [Description("Es wird nach einer bestimmten Anzahl von Seiten separiert.")]
            Seitenanzahl = 1,

            [Description("Das Schlüsselwort steht auf der ersten Seite.")]
            Schlüsselwort_Anfang = 2,

            [Description("Das Schlüsselwort steht auf der letzten Seite.")]
            Schlüsselwort_Ende = 3
        }

        /// <summary>
        /// With dynamisch, a keyword hit only starts or ends a letter when the text following the
        /// keyword differs from the text on the previous hit.
        /// </summary>
        public enum SeparationsArt //statisch: nach Schlüsselwort Trennen
        //dynamisch nach Schlüsselwort dynamische Zeichenfolge trennen
        {
            [Description("statisches Schlüsselwort")]
            statisch = 0,

            [Description("nach Schlüsselwort dynamische Zeichenfolge")]
            dynamisch = 1
        }

        private MainWindow MainWindow;
        private Argument Arguments;
        private string DisableSetting, NewSetting;
        /// <summary>
        /// When true, DrawRectangle returns at once and leaves both canvases as they are.
        /// </summary>
        public bool SkipDrawRectangle;

        public string CheckedName { get; private set; }

        public Separationswahl CheckedCurrent { get; private set; }

        public bool CheckedAnhangAll { get; private set; }

        /// <summary>
        /// Four millimetre values indexed as left, top, width, height, matching setRecXLeftTop,
        /// setRecYLeftTop, setRecXRightBottom and setRecYRightBottom.
        /// </summary>
        public double[] CheckedValueRec { get; private set; }

        public int CheckedCount { get; private set; }

        public SeparationsArt CheckedSepStyle { get; private set; }

        public string CheckedKeyWord { get; private set; }

        /// <summary>
        /// Every named setting, in ComboBox order; SaveSetting and DeleteSetting write the whole
        /// list back as JSON.
        /// </summary>
        private List<Settings> CheckedSaveSet { get; set; }

        public bool CheckedAttachmentAll { get; private set; }

        private PdfViewer PdfViewerDocument { get; set; }
        private PdfViewer PdfViewerAttachment { get; set; }
        private PdfDocument SourceDoc { get; set; }
        private Document CurrentDoc { get; set; }
        /// <summary>
        /// Scratch list shared between DrawRectangle and DrawPageAreasToCanvas: DrawRectangle must
        /// fill it for a page before it calls the drawer for that page.
        /// </summary>
        private List<ContentArea> areaList { get; set; }
        private Pdf PdfFile { get; set; }
        private List<Pdf> PdfList { get; set; }
        private Pdf OverlayPdf { get; set; }
        private bool OverlayAllPages { get; set; }
        private Canvas CanvasDocument { get; set; }
        private Canvas CanvasAttachment { get; set; }
        private UserInfo currentUserInfo { get; set; }
        private OutputInfo currentOutputInfo { get; set; }
        private CoreSystemInfo coreSystemInfo { get; set; }
        private Dictionary<string, List<OutputArea>> outputAreas { get; set; }
        /// <summary>
        /// Zero-based page index of the keyword rectangle; getRecPageNum and the keyword extraction
        /// add one to it for one-based page numbers.
        /// </summary>
        private int CheckedPageNumberRecDocument { get; set; }
        private int CheckedPageNumberRecAttachment { get; set; }
        private Rectangle CanvasRec { get; set; }
        /// <summary>
        /// RecTopLeft and RecBottomRight are PDF point coordinates in which y grows upward, so the
        /// bottom y is smaller than the top y.
        /// </summary>
        private Point RecTopLeft { get; set; }
        private Point RecBottomRight { get; set; }
        private Point CanvasTopLeft { get; set; }
        private Point CanvasBottomRight { get; set; }
        private Size CanvasSize { get; set; }

        private SeparatorAreaDataContext SeparatorAreaDataContext { get; set; }

        private ProBar ProgressWindow { get; set; }
        private Thread ProgressThread { get; set; }






        /// <summary>
        /// Reads the saved settings into the ComboBox before it stores the viewers and canvases,
        /// which works because LoadSettings uses neither. It then listens to the area data context,
        /// so edits to the rectangle fields update the stored rectangle.
        /// </summary>
        public Separator(MainWindow mainWindow, PdfViewer pdfViewerDocument, PdfViewer pdfViewerAttachment,
            Canvas rCanvasDocument, Canvas rCanvasAttachment,
            ComboBox cBListSettings,
            string disSet, string newSet, Argument arg,
            Dictionary<string, List<OutputArea>> outputAreas, SeparatorAreaDataContext separatorAreaDataContext)
        {
            SkipDrawRectangle = false;
            DisableSetting = disSet;
            NewSetting = newSet;
            Arguments = arg;
            CheckedAttachmentAll = false;
            this.outputAreas = outputAreas;
            LoadSettings(cBListSettings);
            this.MainWindow = mainWindow;
            PdfViewerDocument = pdfViewerDocument;
            PdfViewerAttachment = pdfViewerAttachment;
            CanvasDocument = rCanvasDocument;
            CanvasAttachment = rCanvasAttachment;
            OverlayPdf = null;
            OverlayAllPages = false;

            SeparatorAreaDataContext = separatorAreaDataContext;
            SeparatorAreaDataContext.PropertyChanged += AreaContextChanged;
        }

        public void UpdateSettings(ComboBox cBListSettings, string disSet, string newSet, Argument arg)
        {
            DisableSetting = disSet;
            NewSetting = newSet;
            Arguments = arg;
            LoadSettings(cBListSettings);
        }

        public void SetOutputAreas(Dictionary<string, List<OutputArea>> outputAreas)
        {
            this.outputAreas = outputAreas;
        }

        //Lädt Einstellungen aus der Config
        public void LoadSettings(ComboBox cBListSettings)
        {
            // Default entry for the disabled state, with an all-zero rectangle; it is added only
            // when the stored JSON has no entry of that name.
            var disable = new Settings
            {
                Name = DisableSetting,
                Current = Separationswahl.keine,
                KeyWord = "",
                Count = 0,
                PageNrRec = 0,
                SepStyle = SeparationsArt.statisch,
                ValueRec = new double[4]
            };


            // Template entry for a new setting, with each side and size set to 10 mm.
            var New = new Settings
            {
                Name = NewSetting,
                Current = Separationswahl.keine,
                KeyWord = "",
                Count = 0,
                PageNrRec = 0,
                SepStyle = SeparationsArt.statisch,
                ValueRec = new double[4] { 10, 10, 10, 10 },
            };


            RecTopLeft = new Point(0, 0);
            RecBottomRight = new Point(0, 0);

            // A fresh zeroed rectangle, so the setRec methods have four slots to write into even
            // if nothing is selected.
            CheckedValueRec = new double[4];

            try
            {
                CheckedSaveSet = new List<Settings>();

                List<Settings> tmp = null;
                try
                {
                    // Malformed JSON is swallowed and a null result becomes an empty list, so a
                    // missing or broken stored value still yields the two default entries.
                    tmp = JsonConvert.DeserializeObject<List<Settings>>(Properties.Settings.Default.SeparatorSettings);
                }
                catch (JsonException)
                {
                }

                if (tmp == null)
                {
                    tmp = new List<Settings>();
                }


                //Lade SplitList aus der Config

                //check, ob die Disable und New sich schon in der Settingliste befinden

                if (tmp.Exists(s => s.Name == DisableSetting) == false)
                {
                    // The default entries are placed ahead of the loaded ones, so they appear
                    // first in the ComboBox.
                    CheckedSaveSet.Add(disable);
                }

                if (tmp.Exists(s => s.Name == NewSetting) == false)
                {
                    CheckedSaveSet.Add(New);
                }



                CheckedSaveSet.AddRange(tmp);

                // Binds a deferred LINQ projection over CheckedSaveSet, so the names are read from
                // the list when the ComboBox enumerates it.
                cBListSettings.ItemsSource = CheckedSaveSet.Select(s => s.Name);

                Settings selected = null;

                if (selected != null)
                {
                    cBListSettings.SelectedItem = selected.Name;
                    CheckedCurrent = selected.Current;
                    CheckedKeyWord = selected.KeyWord;
                    CheckedCount = selected.Count;
                    CheckedPageNumberRecDocument = selected.PageNrRec;
                    CheckedSepStyle = selected.SepStyle;
                    CheckedValueRec = selected.ValueRec;
                }
                else
                {
                    // Resets the chosen values to "no separation"; CheckedValueRec keeps the
                    // zeroed array created above.
                    CheckedCurrent = Separationswahl.keine;
                    CheckedKeyWord = "";
                    CheckedCount = 0;
                    CheckedPageNumberRecDocument = 0;
                    CheckedSepStyle = SeparationsArt.statisch;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// JSON shape of one named setting; ValueRec uses the same left, top, width, height order
        /// as CheckedValueRec.
        /// </summary>
        private class Settings
        {
            public string Name { get; set; }
            public Separationswahl Current { get; set; }
            public double[] ValueRec { get; set; }
            public int PageNrRec { get; set; }
            public int Count { get; set; }

            public SeparationsArt SepStyle { get; set; }

            public string KeyWord { get; set; }
        }

        /// <summary>
        /// Copies the rectangle into a new array so that later edits to CheckedValueRec do not
        /// change the stored entry. An existing entry with the same name is removed and the new one
        /// is appended, so a resaved setting moves to the end of the list. Remove(null) just
        /// returns false when no entry of that name exists.
        /// </summary>
        public void SaveSetting(ComboBox cBListSettings, string name)
        {
            CheckedName = name;

            var One = new Settings
            {
                Name = CheckedName,
                Current = CheckedCurrent,
                KeyWord = CheckedKeyWord,
                Count = CheckedCount,
                SepStyle = CheckedSepStyle,
                ValueRec = new double[4] { CheckedValueRec[0], CheckedValueRec[1], CheckedValueRec[2], CheckedValueRec[3] },
                PageNrRec = CheckedPageNumberRecDocument
            };

            var oldOne = CheckedSaveSet.FirstOrDefault(n => n.Name == name);


            CheckedSaveSet.Remove(oldOne);
            CheckedSaveSet.Add(One);

            Properties.Settings.Default.SeparatorSettings = JsonConvert.SerializeObject(CheckedSaveSet, Formatting.Indented);
            Properties.Settings.Default.Save();

            // Clearing ItemsSource first makes the ComboBox rebuild its items from the changed
            // list.
            cBListSettings.ItemsSource = null;
            try
            {
                cBListSettings.ItemsSource = CheckedSaveSet.Select(s => s.Name);
                cBListSettings.SelectedItem = name;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Removes the first entry with the given name, rewrites the stored JSON and rebinds the
        /// ComboBox; all errors are swallowed.
        /// </summary>
        public void DeleteSetting(ComboBox cBListSettings, string name)
        {
            try
            {
                var x = CheckedSaveSet.FirstOrDefault(n => n.Name == name);

                CheckedSaveSet.Remove(x);

                Properties.Settings.Default.SeparatorSettings = JsonConvert.SerializeObject(CheckedSaveSet, Formatting.Indented);
                Properties.Settings.Default.Save();

                cBListSettings.ItemsSource = null;
                cBListSettings.ItemsSource = CheckedSaveSet.Select(s => s.Name);
                cBListSettings.SelectedItem = name;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Redraws both overlay canvases. It draws attachment highlights first, then document
        /// highlights, and adds the green keyword rectangle last, only when a real separation
        /// setting is active. A null document clears both canvases. hideErrors leaves out areas
        /// that have the error highlight colour.
        /// </summary>
        public void DrawRectangle(Document document, Attachment attachment = null, bool hideErrors = false)
        {
            if (SkipDrawRectangle)
            {
                return;
            }

            if (document == null)
            {
                CanvasDocument.Children.Clear();
                CanvasAttachment.Children.Clear();
                return;
            }

            CanvasAttachment.Children.Clear();

            if (attachment != null && PdfViewerAttachment.Document != null)
            {
                try
                {
                    // Starts one page before the rectangle page (clamped to 0) and draws every
                    // later attachment page, taking only areas whose Id matches the attachment.
                    for (var page = Math.Max(0, CheckedPageNumberRecAttachment - 1); page < attachment.PagesCount; page++)
                    {
                        areaList = document.GetHighlightAreas(ContentAreaType.HighlightAttachment).FindAll(a => a.Id == attachment.Id && a.Page == page);
                        DrawPageAreasToCanvas(PdfViewerAttachment, CanvasAttachment, page);
                    }
                }
                catch
                { }
            }

            // Clears the document canvas before the viewer check, so an empty viewer also ends up
            // with an empty canvas.
            CanvasDocument.Children.Clear();

            if (PdfViewerDocument.Document == null)
            {
                return;
            }

            if (document != null)
            {
                try
                {
                    for (var page = Math.Max(0, CheckedPageNumberRecDocument - 1); page < document.PagesCount; page++)
                    {
                        // Document highlights are the areas with Id 0; any other Id belongs to an
                        // attachment.
                        areaList = document.GetHighlightAreas(ContentAreaType.HighlightDocument).FindAll(a => a.Id == 0 && a.Page == page);

                        if (hideErrors)
                        {
                            areaList = areaList.Where(a => a.Color != HighlightColorError).ToList();
                        }

                        DrawPageAreasToCanvas(PdfViewerDocument, CanvasDocument, page);
                    }
                }
                catch
                { }
            }


            //deaktiviert
            if (CheckedName == "Separation inaktiv")
            {
                return;
            }

            //nichts gewählt
            if (CheckedCurrent == Separationswahl.keine)
            {
                return;
            }

            //nur default Einstellung
            if (CheckedName == DisableSetting)
            {
                return;
            }

            try
            {
                // Maps the point-space corners of the rectangle page to viewer client coordinates;
                // the width and height follow from the difference between the two corners.
                CanvasTopLeft = PdfViewerDocument.PageToClient(CheckedPageNumberRecDocument, RecTopLeft);
                CanvasBottomRight = PdfViewerDocument.PageToClient(CheckedPageNumberRecDocument, RecBottomRight);

                CanvasSize = new Size(CanvasBottomRight.X - CanvasTopLeft.X, CanvasBottomRight.Y - CanvasTopLeft.Y);


                CanvasRec = new Rectangle();
                CanvasRec.Height = CanvasSize.Height;
                CanvasRec.Width = CanvasSize.Width;




                var myDrawingBrush = new DrawingBrush();


                // The brush stretches its drawing over the shape's bounds, so the geometry numbers
                // only supply a shape to fill and do not set its position.
                var aGeometryDrawing = new GeometryDrawing(Brushes.DarkSeaGreen,
                    null,
                    new RectangleGeometry(new Rect(250, 250, 100, 100)));

                myDrawingBrush.Drawing = aGeometryDrawing;

                CanvasRec.Stroke = Brushes.DarkSeaGreen;
                CanvasRec.StrokeThickness = 4;
                CanvasRec.Fill = myDrawingBrush;



                // Inserting at index 0 puts the rectangle beneath the canvas's existing children
                // in z-order.
                CanvasDocument.Children.Insert(0, CanvasRec);

                Canvas.SetLeft(CanvasRec, CanvasTopLeft.X);
                Canvas.SetTop(CanvasRec, CanvasTopLeft.Y);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Draws one rectangle for each entry in areaList, placed in viewer client coordinates for
        /// the given page and filled and stroked with the area's ARGB colour.
        /// </summary>
        private void DrawPageAreasToCanvas(PdfViewer pdfViewer, Canvas targetCanvas, int page)
        {
            foreach (var area in areaList)
            {
                Point bottomRight = new Point(area.Right, area.Bottom);
                Point topLeft = new Point(area.Left, area.Top);

                Point canvasTopLeft = pdfViewer.PageToClient(page, topLeft);
                Point canvasBottomRight = pdfViewer.PageToClient(page, bottomRight);

                Size size = new Size(canvasBottomRight.X - canvasTopLeft.X, canvasBottomRight.Y - canvasTopLeft.Y);

                Rectangle CanvasArea = new Rectangle();
                CanvasArea.Height = size.Height;
                CanvasArea.Width = size.Width;






                var color = area.Color;
                // Copies the alpha, red, green and blue channels of the area colour into a WPF
                // Color.
                Color cl = Color.FromArgb(color.A, color.R, color.G, color.B);


                var myBrush = new SolidColorBrush(cl);

                var myDrawingBrush = new DrawingBrush();
                GeometryDrawing geometryDrawing = new GeometryDrawing(myBrush,
                    null,
                    new RectangleGeometry(new Rect(250, 250, 100, 100)));

                myDrawingBrush.Drawing = geometryDrawing;
                CanvasArea.Stroke = myBrush;
                CanvasArea.StrokeThickness = 4;
                CanvasArea.Fill = myDrawingBrush;

                targetCanvas.Children.Insert(0, CanvasArea);
                Canvas.SetLeft(CanvasArea, canvasTopLeft.X);
                Canvas.SetTop(CanvasArea, canvasTopLeft.Y);
            }
        }

        //Umrechnung für Anzeige in mm
        public double InputFitting(string modus, double zahl)
        {
            var wert = 0d;

            //gegensätzliche Umrechnung -->Eingabe = ein zu mm ;Ausgabe = aus mm
            double FittingFactor = 0.3528; //mm

            switch (modus)
            {
                case "set":
                    wert = zahl / FittingFactor;
                    wert = Math.Round(wert, 2);
                    break;
                case "get":
                    wert = zahl * FittingFactor;
                    wert = Math.Round(wert, 2);
                    break;
            }

            return wert;
        }

        //setting ablesen
        public void getSettings(string name)
        {
            var setting = CheckedSaveSet.Find(s => s.Name == name);

            CheckedName = setting.Name;
            CheckedCurrent = setting.Current;
            CheckedKeyWord = setting.KeyWord;
            CheckedCount = setting.Count;
            CheckedPageNumberRecDocument = setting.PageNrRec;
            CheckedSepStyle = setting.SepStyle;

            CheckedValueRec = new double[4] { setting.ValueRec[0],
            setting.ValueRec[1],
            setting.ValueRec[2],
            setting.ValueRec[3]};
        }

        /// <summary>
        /// Returns true only for SeparationsArt.dynamisch.
        /// </summary>
        public bool getSepStyle()
        {
            var isDynamic = false;
            if (CheckedSepStyle == SeparationsArt.dynamisch)
            {
                isDynamic = true;
            }

            return isDynamic;
        }

        public int getRecPageNum()
        {
            return CheckedPageNumberRecDocument + 1;
        }

        /// <summary>
        /// Maps the UI option text to a Separationswahl; unknown text, like "Einstellungen wählen",
        /// yields keine.
        /// </summary>
        public void setSeparationsauswahl(string auswahl)
        {
            switch (auswahl)
            {
                case "Einstellungen wählen":
                    CheckedCurrent = Separationswahl.keine;
                    break;

                case "feste Seitenanzahl pro Brief":
                    CheckedCurrent = Separationswahl.Seitenanzahl;
                    break;

                case "Schlüsselwort auf erster Seite":
                    CheckedCurrent = Separationswahl.Schlüsselwort_Anfang;
                    break;

                case "Schlüsselwort auf letzter Seite":
                    CheckedCurrent = Separationswahl.Schlüsselwort_Ende;
                    break;

                default:
                    CheckedCurrent = Separationswahl.keine;
                    break;
            }
        }

        public void setCheckedName(string name)
        {
            CheckedName = name;
        }

        /// <summary>
        /// Left edge: converts to points and moves the right edge with it, keeping the stored
        /// width. For example, left 10 mm and width 10 mm give x values of 28.34 and 56.68. The
        /// redraw is skipped while the viewer has no document.
        /// </summary>
        public void setRecXLeftTop(double xLT, Document currentDoc)
        {
            CheckedValueRec[0] = xLT;
            RecTopLeft = new Point(InputFitting("set", xLT), RecTopLeft.Y);
            RecBottomRight = new Point(RecTopLeft.X + InputFitting("set", CheckedValueRec[2]), RecBottomRight.Y);

            if (PdfViewerDocument.Document == null)
            {

                return;
            }

            DrawRectangle(currentDoc);
        }

        /// <summary>
        /// Top edge: the converted value is subtracted from 842, so a larger top entry gives a
        /// smaller y. The bottom is then placed the stored height below it: top 10 mm and height 10
        /// mm give 813.66 and 785.32.
        /// </summary>
        public void setRecYLeftTop(double yLT, Document currentDoc)
        {
            CheckedValueRec[1] = yLT;
            RecTopLeft = new Point(RecTopLeft.X, 842 - InputFitting("set", yLT));
            RecBottomRight = new Point(RecBottomRight.X, RecTopLeft.Y - InputFitting("set", CheckedValueRec[3]));

            if (PdfViewerDocument.Document == null)
            {

                return;
            }

            DrawRectangle(currentDoc);
        }

        /// <summary>
        /// Width: the right x is the current left x plus the converted width, so the left edge must
        /// already be set.
        /// </summary>
        public void setRecXRightBottom(double width, Document currentDoc)
        {
            CheckedValueRec[2] = width;
            RecBottomRight = new Point(RecTopLeft.X + InputFitting("set", width), RecBottomRight.Y);

            if (PdfViewerDocument.Document == null)
            {

                return;
            }

            DrawRectangle(currentDoc);
        }

        /// <summary>
        /// Height: the bottom y is the current top y minus the converted height, so it depends on
        /// the top being set first.
        /// </summary>
        public void setRecYRightBottom(double height, Document currentDoc)
        {
            CheckedValueRec[3] = height;
            RecBottomRight = new Point(RecBottomRight.X, RecTopLeft.Y - InputFitting("set", height));

            if (PdfViewerDocument.Document == null)
            {

                return;
            }

            DrawRectangle(currentDoc);
        }

        public void setRecPageNum(int nummer)
        {
            CheckedPageNumberRecDocument = nummer;
        }

        public void setRecPageNumAttachment(int nummer)
        {
            CheckedPageNumberRecAttachment = nummer;
        }

        public void setCountperDoc(int anzahl)
        {
            CheckedCount = anzahl;
        }

        public void setKeyWord(string wort)
        {
            CheckedKeyWord = wort;
        }

        /// <summary>
        /// true selects dynamisch and false selects statisch.
        /// </summary>
        public void setSepStyle(bool Art)
        {
            CheckedSepStyle = SeparationsArt.statisch;
            if (Art == true)
            {
                CheckedSepStyle = SeparationsArt.dynamisch;
            }
        }

        //für abschalten
        public void setAnhangAll(bool alle)
        {
            CheckedAnhangAll = alle;
        }

        public void setOutpurAreas(Dictionary<string, List<OutputArea>> outputAreas)
        {
            this.outputAreas = outputAreas;
        }

        /// <summary>
        /// Runs on the STA progress thread: it creates the progress window there, sized to
        /// CurrentDoc.PageTo, and pumps that thread's own dispatcher until the thread ends. Any
        /// exception, such as a null current document, ends the thread silently.
        /// </summary>
        private void ThreadStartingPoint()
        {
            try
            {
                ProgressWindow = new ProBar();
                ProgressWindow.setEnd(CurrentDoc.PageTo);
                ProgressWindow.Show();
                ProgressWindow.loadprogressbar(0);
                Dispatcher.Run();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the letters cut from the chosen PDF. The list is empty when CheckedCurrent is
        /// keine, and it is null when a keyword check fails and the user declines. The progress
        /// thread is started only for the two splitting branches and is aborted afterwards if it is
        /// still running.
        /// </summary>
        public List<Document> Separation(PdfDocument Doc, List<Pdf> pdfList, Document currentDoc, UserInfo userInfo, OutputInfo outputInfo, CoreSystemInfo coreSystemInfo, Pdf overlayPdf, bool overlayAllPages)
        {
            List<Document> listDoc = new List<Document>();

            SourceDoc = Doc;

            CurrentDoc = currentDoc;

            if (currentDoc == null)
            {
                // Without a current document the first PDF is used; otherwise the PDF whose Id
                // matches its PdfId. First throws when there is none.
                PdfFile = pdfList.First();
            }
            else
            {
                PdfFile = pdfList.Where(p => p.Id == currentDoc.PdfId).First();
            }

            // Splitting reads from a fresh load of the chosen PDF's content, not from Doc; that
            // copy is disposed at the end.
            if (PdfFile != null)
                SourceDoc = PdfDocument.Load(PdfFile.GetContent());

            PdfList = pdfList;
            currentUserInfo = userInfo;
            currentOutputInfo = outputInfo;
            this.coreSystemInfo = coreSystemInfo;

            OverlayPdf = overlayPdf;
            OverlayAllPages = overlayAllPages;

            ProgressThread = new Thread(ThreadStartingPoint);
            // STA is needed for the progress window's own dispatcher, and IsBackground stops this
            // thread from keeping the process alive.
            ProgressThread.SetApartmentState(ApartmentState.STA);
            ProgressThread.IsBackground = true;




            switch (CheckedCurrent)
            {
                case Separationswahl.Seitenanzahl:
                    ProgressThread.Start();
                    // The short sleep gives the progress window time to be created before pages
                    // are generated.
                    Thread.Sleep(200);
                    listDoc = SepSiteCount(listDoc);
                    break;

                case Separationswahl.Schlüsselwort_Anfang:
                case Separationswahl.Schlüsselwort_Ende:

                    // Copies the point rectangle into the library's rectangle struct; the area
                    // below turns its top back into a distance from the top through 842 minus top.
                    Patagames.Pdf.FS_RECTF recta = new Patagames.Pdf.FS_RECTF()
                    {
                        left = (float)RecTopLeft.X,
                        top = (float)RecTopLeft.Y,
                        right = (float)RecBottomRight.X,
                        bottom = (float)RecBottomRight.Y
                    };

                    // Before splitting, reads the text in the rectangle on the chosen page, given
                    // one-based, to check the keyword is there.
                    var pageContent = PdfHelper.ExtractFromArea(PdfFile.GetContent(), CheckedPageNumberRecDocument + 1, new LorbeVelSharedLib.Area()
                    {
                        PointsLeft = recta.left,
                        PointsTop = 842 - recta.top,
                        PointsWidth = recta.right - recta.left,
                        PointsHeight = recta.Height
                    }, new PdfHelper.ExtractOptions());

                    // The search ignores case. Only when the keyword is missing and the user
                    // answers No does the result become null.
                    if (pageContent.ToLower().IndexOf(CheckedKeyWord.ToLower()) < 0 &&
                        MessageBoxResult.No == MessageBox.Show($"Das Suchwort: \"{CheckedKeyWord}\" wurde auf der aktuellen Seite: {getRecPageNum()} nicht gefunden. \nTrotzdem nach dem Kriterium separieren?", "Hinweis", MessageBoxButton.YesNo, MessageBoxImage.Asterisk))
                    {
                        listDoc = null;
                    }
                    else
                    {
                        ProgressThread.Start();
                        Thread.Sleep(200);
                        listDoc = SepKeyWord(listDoc, recta);
                    }
                    break;
            }

            try
            {
                if (ProgressWindow != null)
                {
                    // Sets the bar to its end value before the progress thread is stopped; all
                    // errors here are swallowed.
                    ProgressWindow.loadprogressbar(CurrentDoc.PageTo);
                }
                Thread.Sleep(300);
                if (ProgressThread.IsAlive)
                {
                    ProgressThread.Abort();
                }
                Thread.Sleep(200);
            }
            catch
            {
            }
            // Disposes only the copy loaded above and leaves the caller's document open.
            if (SourceDoc != Doc)
            {
                SourceDoc.Dispose();
            }
            return listDoc;
        }

        /// <summary>
        /// Mirrors the setRec methods for edits made through the data context, updating the
        /// millimetre values and point corners without redrawing. Each property updates only the
        /// corners that depend on it.
        /// </summary>
        private void AreaContextChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LeftPosition")
            {
                CheckedValueRec[0] = SeparatorAreaDataContext.LeftPosition;
                RecTopLeft = new Point(InputFitting("set", SeparatorAreaDataContext.LeftPosition), RecTopLeft.Y);
                RecBottomRight = new Point(RecTopLeft.X + InputFitting("set", CheckedValueRec[2]), RecBottomRight.Y);
            }

            if (e.PropertyName == "Width")
            {
                CheckedValueRec[2] = SeparatorAreaDataContext.Width;
                RecBottomRight = new Point(RecTopLeft.X + InputFitting("set", SeparatorAreaDataContext.Width), RecBottomRight.Y);
            }

            if (e.PropertyName == "Height")
            {
                CheckedValueRec[3] = SeparatorAreaDataContext.Height;
                RecBottomRight = new Point(RecBottomRight.X, RecTopLeft.Y - InputFitting("set", SeparatorAreaDataContext.Height));
            }

            if (e.PropertyName == "TopPosition")
            {
                CheckedValueRec[1] = SeparatorAreaDataContext.TopPosition;
                RecTopLeft = new Point(RecTopLeft.X, 842 - InputFitting("set", SeparatorAreaDataContext.TopPosition));
                RecBottomRight = new Point(RecBottomRight.X, RecTopLeft.Y - InputFitting("set", CheckedValueRec[3]));
            }



        }


        /// <summary>
        /// Cuts consecutive blocks of CheckedCount pages, with a shorter last block for the
        /// remainder. For 7 pages and a count of 3, k is 2 and the remainder is 1, giving pages
        /// 1-3, 4-6 and 7-7 numbered 1, 2 and 3. A count of 0 makes the division throw.
        /// </summary>
        private List<Document> SepSiteCount(List<Document> listDoc)
        {
            var index = 1;
            int nStart = 1, nEnd = 1;

            int bDocCount = 1;
            int k = SourceDoc.Pages.Count / CheckedCount;
            bool BriefOffset = false;

            if (SourceDoc.Pages.Count % CheckedCount != 0) BriefOffset = true;

            for (int i = 1; i <= k; i++)
            {
                nStart = index;
                nEnd = index + CheckedCount - 1;
                // index is left on the block's last page and then incremented, so the next block
                // starts one page later.
                index = nEnd;
                {
                    //Briefe erstellen
                    listDoc.Add(GenerateDocs(nStart, nEnd, bDocCount));
                    index++;
                    bDocCount++;
                }
            }
            if (BriefOffset)
            {
                nStart = index;
                nEnd = SourceDoc.Pages.Count;
                //Briefe erstellen

                listDoc.Add(GenerateDocs(nStart, nEnd, bDocCount));
            }
            return listDoc;
        }

        /// <summary>
        /// Splits on pages whose rectangle text contains the keyword, ignoring case. All pages are
        /// extracted in a single call and looked up by one-based page number. Letters are numbered
        /// from 1 in the order they are created.
        /// </summary>
        private List<Document> SepKeyWord(List<Document> listDoc, Patagames.Pdf.FS_RECTF targetArea)
        {
            var index = 1;
            Dictionary<int, string> sourceStrList = null; //Extrahierte Daten
            List<int> pagenr = new List<int>();
            var ParameterText = "";
            var ParameterTextLastStr = "";
            bool first = true;
            var nStart = 1;
            var nEnd = 0;

            for (var i = 1; i <= SourceDoc.Pages.Count; i++)
            {
                pagenr.Add(i);
            }

            //Extrahieren Daten von aktuellem Dokument
            sourceStrList = PdfHelper.ExtractFromArea(PdfFile.GetContent(), pagenr, new LorbeVelSharedLib.Area()
            {
                PointsLeft = targetArea.left,
                PointsTop = 842 - targetArea.top,
                PointsWidth = targetArea.right - targetArea.left,
                PointsHeight = targetArea.Height
            }, new PdfHelper.ExtractOptions());



            for (var i = 1; i <= SourceDoc.Pages.Count; i++)
            {
                var keywordIndex = sourceStrList[i].ToLower().IndexOf(CheckedKeyWord.ToLower());

                if (keywordIndex >= 0)
                {
                    if (CheckedSepStyle == SeparationsArt.dynamisch)
                    {
                        // The dynamic value starts one character past the keyword's end. With
                        // keyword "Kunde" and texts "Kunde 123", "Kunde 123" and "Kunde 456" on
                        // pages 1-3, only pages 1 and 3 count as hits. Text that ends at the
                        // keyword gives "", which matches the initial value and is skipped.
                        if (sourceStrList[i].Length > keywordIndex + CheckedKeyWord.Length)
                            ParameterTextLastStr = sourceStrList[i].Substring(keywordIndex + CheckedKeyWord.Length + 1);
                        else ParameterTextLastStr = "";
                        if (ParameterText == ParameterTextLastStr) continue;

                        ParameterText = ParameterTextLastStr;
                    }

                    switch (CheckedCurrent)
                    {
                        // First-page mode: each hit after the first closes the letter that ended
                        // on the page before. With hits on pages 1 and 4 of 6, it makes 1-3 here
                        // and then 4-6 after the loop. Pages before the first hit belong to no
                        // letter.
                        case Separationswahl.Schlüsselwort_Anfang:
                            {
                                if (first)
                                {
                                    nStart = i;
                                    first = false;
                                }
                                else
                                {
                                    nEnd = i - 1;
                                    //Briefe erstellen
                                    listDoc.Add(GenerateDocs(nStart, nEnd, index));
                                    index++;
                                    nStart = i;
                                }
                                break;
                            }

                        // Last-page mode: each hit closes a letter ending on that page, and the
                        // first letter starts at page 1. With hits on pages 2 and 5 of 6, it makes
                        // 1-2 and 3-5; page 6 follows no hit and gets no letter.
                        case Separationswahl.Schlüsselwort_Ende:
                            {
                                if (first == false)
                                {
                                    nEnd = i;
                                    //Briefe erstellen
                                    listDoc.Add(GenerateDocs(nStart, nEnd, index));
                                    index++;
                                    nStart = i + 1;
                                }
                                else
                                {
                                    nStart = 1;
                                    nEnd = i;
                                    //Briefe erstellen
                                    listDoc.Add(GenerateDocs(nStart, nEnd, index));
                                    index++;
                                    nStart = i + 1;
                                    first = false;
                                }
                                break;
                            }
                    }
                }
            }

            // Closes the open letter up to the last page; with no hits at all, this produces one
            // letter covering the whole document.
            if (CheckedCurrent == Separationswahl.Schlüsselwort_Anfang)
            {
                nEnd = SourceDoc.Pages.Count();
                //letzten Brief erstellen
                listDoc.Add(GenerateDocs(nStart, nEnd, index));
                index++;
            }

            return listDoc;
        }

        /// <summary>
        /// Builds one letter from pages pageFrom to pageTo of SourceDoc and runs it through the
        /// main window's processing steps. Any failure marks the letter invalid with a message, and
        /// the letter is still returned so that each page range yields exactly one entry.
        /// </summary>
        private Document GenerateDocs(int pageFrom, int pageTo, int lfdNr)
        {
            //neues Schreiben
            var d = new Document(lfdNr, PdfFile, pageFrom, pageTo);

            string pageRange = null;
            // Builds the range string the import call expects; pages 1 to 3 become
            // "000001-000003".
            pageRange = pageFrom.ToString("000000") + "-" + pageTo.ToString("000000");

            //Ausgabe an die Datei vorbereiten
            try
            {
                //Neues PDF erzeugen
                using PdfDocument doc = PdfDocument.CreateNew();
                using (MemoryStream stream = new MemoryStream())
                {
                    // Imports the range at position 0 of the empty new document and saves it in
                    // full into memory, which becomes the letter's original content.
                    doc.Pages.ImportPages(SourceDoc, pageRange, 0);
                    doc.Save(stream, SaveFlags.NoIncremental, 0);
                    doc.Dispose();

                    d.SetPdfContent(stream.ToArray(), ContentLevel.Original);
                }

                d.Letter.Colored = Arguments.Color;
                d.Letter.Duplex = Arguments.Duplex;

                // When the "attach to all" flag is set, every attachment PDF of the current
                // document is added to each letter.
                if (CheckedAnhangAll)
                {
                    foreach (var att in CurrentDoc.Attachments)
                    {
                        d.AddAttachment(PdfList.Find(p => p.Id == att.PdfId));
                    }
                }

                // The environment must be set before the processing calls that follow; after that,
                // moving content, overlay, address extraction, validation, address adjustment and
                // document processing run in that order.
                d.SetLorbeVelEnvironment(currentUserInfo, currentOutputInfo, outputAreas, coreSystemInfo.Countries.ToList(), MainWindow.ocrHelper);
                MainWindow.MoveContentUpdateProcessing(d);
                MainWindow.OverlayUpdateProcessing(d);

                d.ExtractAddress();
                d.ValidatePdf(false);
                MainWindow.AddressAdjustmentCheckProcessing(d);
                MainWindow.DocumentProcess(d);

                if (ProgressWindow != null)
                {
                    // Moves the progress bar to the letter's last page.
                    ProgressWindow.loadprogressbar(pageTo);
                }
            }
            catch (Exception ex)
            {
                d.Flags.SetIsNotValid();
                d.AddCustomErrorMessage("Fehler beim Erstellen des Briefes: " + ex.Message);
            }
            return d;
        }

        public void SetCounterDoc(int number)
        {
            CheckedCount = number;
        }
    }
}
