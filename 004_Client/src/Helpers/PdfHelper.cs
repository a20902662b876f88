/*
 * PDF operations on whole files held as bytes. Every operation returns a new file (or the
 * unchanged input when there is nothing to do) and null when it fails. Areas are LorbeVelSharedLib
 * areas in millimetres with the origin at the top-left corner of the page; page numbers are 1-based.
 * Editing uses PDFsharp, text and rendering PDFium (Docnet), object positions PdfPig. Before pages
 * are edited they are made upright: /Rotate and the crop box are built into the content, so that
 * page coordinates and the page as shown agree.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Docnet.Core;
using Docnet.Core.Models;
using LorbeVelSharedLib;
using log4net;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Client.Helpers
{
    public static class PdfHelper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(PdfHelper));

        private const double A4Width = 595.28;
        private const double A4Height = 841.89;
        private const float SmallFontSize = 8.5f;
        private const int TextScale = 4; // pixels per point when reading character boxes

        public enum Orientation { Left, Center, Right, Top, Bottom }

        public class ExtractOptions
        {
            public bool SmallFont { get; set; }         // also take text smaller than 8.5 pt (e.g. the sender line)
            public bool RemoveEmptyLines { get; set; }
            public bool SortByXCoordinate { get; set; }  // rebuild lines from positions instead of the file's text order
        }

        public class PasteText
        {
            public int PageNumber { get; set; }
            public Area Area { get; set; }
            public List<string> Lines { get; set; }
            public string FontName { get; set; }
            public float FontSize { get; set; }
            public float LineSpacing { get; set; }
            public bool FromBottom { get; set; }     // last line on the bottom edge of the area, else first line under its top edge
        }

        #region Checks

        /// <summary>True when the XMP metadata declare PDF/A-1 (pdfaid:part 1).</summary>
        public static bool ClaimsToBePDFA1(byte[] content)
        {
            try
            {
                using (PdfDocument doc = Open(ref content, PdfDocumentOpenMode.Import))
                {
                    PdfDictionary metadata = doc.Internals.Catalog.Elements.GetDictionary("/Metadata");
                    if (metadata?.Stream == null) return false;
                    string xmp = Encoding.UTF8.GetString(metadata.Stream.UnfilteredValue);
                    return Regex.IsMatch(xmp, @"pdfaid:part\s*(=\s*[""']\s*1\s*[""']|>\s*1\s*<)");
                }
            }
            catch (Exception ex)
            {
                log.Debug("ClaimsToBePDFA1: " + ex.Message);
                return false;
            }
        }

        /// <summary>True when the file is encrypted, i.e. a password is needed to open or to change it.</summary>
        public static bool IsProtected(byte[] content)
        {
            bool passwordAsked = false;
            try
            {
                PdfReader.Open(new MemoryStream(content, false), PdfDocumentOpenMode.Modify, args =>
                {
                    passwordAsked = true;
                    args.Abort = true;
                }).Dispose();
            }
            catch (Exception ex)
            {
                log.Debug("IsProtected: " + ex.Message);
            }
            return passwordAsked;
        }

        #endregion

        #region Page geometry

        /// <summary>
        /// Turns landscape pages by 90 degrees (clockwise when rotateRight) and makes the other pages
        /// upright; returns the input itself when every page is upright portrait already.
        /// </summary>
        public static byte[] RotatePagesToPortrait(byte[] content, bool rotateRight)
        {
            try
            {
                byte[] source = content;
                using (PdfDocument doc = Open(ref content, PdfDocumentOpenMode.Modify))
                {
                    bool changed = false;
                    foreach (PdfPage page in doc.Pages)
                    {
                        PdfRectangle box = page.EffectiveCropBoxReadOnly;
                        bool turned = Math.Abs(page.Rotate / 90) % 2 == 1;
                        if ((box.Width > box.Height) != turned)
                        {
                            Upright(page, rotateRight ? 90 : 270);
                            changed = true;
                        }
                        else if (!IsUpright(page))
                        {
                            Upright(page, 0);
                            changed = true;
                        }
                    }
                    return changed ? Save(doc) : source;
                }
            }
            catch (Exception ex)
            {
                log.Error("RotatePagesToPortrait: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Scales the content of every page by scale and aligns it on the page (horizontal: Left,
        /// Center, Right; vertical: Top, Center, Bottom). resize: the pages become A4 portrait and
        /// the content is first fitted into A4.
        /// </summary>
        public static byte[] ScaleAndMovePages(byte[] content, float scale, Orientation horizontal, Orientation vertical, bool resize)
        {
            return Edit(content, (doc, _) =>
            {
                foreach (PdfPage page in doc.Pages)
                {
                    double width = page.MediaBox.Width, height = page.MediaBox.Height;
                    double pageWidth = resize ? A4Width : width, pageHeight = resize ? A4Height : height;
                    double factor = scale * (resize ? Math.Min(pageWidth / width, pageHeight / height) : 1);
                    double dx = Align(horizontal, pageWidth - width * factor, Orientation.Left, Orientation.Right);
                    double dy = Align(vertical, pageHeight - height * factor, Orientation.Bottom, Orientation.Top);
                    Wrap(page, Cm(factor, 0, 0, factor, dx, dy));
                    page.MediaBox = new PdfRectangle(new XRect(0, 0, pageWidth, pageHeight));
                }
            });
        }

        private static double Align(Orientation orientation, double space, Orientation start, Orientation end)
        {
            return orientation == start ? 0 : orientation == end ? space : space / 2;
        }

        /// <summary>Shifts the content of the pages by horizontal mm to the right and vertical mm upwards.</summary>
        public static byte[] MovePages(byte[] content, int horizontal, int vertical, List<int> pages, bool allPages)
        {
            return Edit(content, (doc, _) =>
            {
                double dx = Convertion.MmToPoints((double)horizontal), dy = Convertion.MmToPoints((double)vertical);
                for (int i = 0; i < doc.PageCount; i++)
                {
                    if (allPages || (pages != null && pages.Contains(i + 1)))
                    {
                        Wrap(doc.Pages[i], Cm(1, 0, 0, 1, dx, dy));
                    }
                }
            });
        }

        /// <summary>Puts count empty pages of the layout's size in front (e.g. a cover sheet for the addresses).</summary>
        public static byte[] InsertEmptyPages(byte[] content, Layout layout, int count)
        {
            return Edit(content, (doc, _) =>
            {
                for (int i = 0; i < count; i++)
                {
                    doc.Pages.Insert(0).MediaBox = new PdfRectangle(new XRect(0, 0, layout.Size.PointsWidth, layout.Size.PointsHeight));
                }
            });
        }

        /// <summary>Merges the files in order. duplex: a file with an odd page count gets an empty back page, so each file starts on a new sheet.</summary>
        public static byte[] MergePdfs(List<byte[]> contents, bool duplex)
        {
            try
            {
                using (var result = new PdfDocument())
                {
                    foreach (byte[] item in contents)
                    {
                        byte[] bytes = item;
                        using (PdfDocument part = Open(ref bytes, PdfDocumentOpenMode.Import))
                        {
                            if (duplex && result.PageCount % 2 == 1)
                            {
                                PdfRectangle last = result.Pages[result.PageCount - 1].MediaBox;
                                result.AddPage().MediaBox = new PdfRectangle(new XRect(0, 0, last.Width, last.Height));
                            }
                            foreach (PdfPage page in part.Pages)
                            {
                                result.AddPage(page);
                            }
                        }
                    }
                    return Save(result);
                }
            }
            catch (Exception ex)
            {
                log.Error("MergePdfs: " + ex.Message);
                return null;
            }
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Lays the overlay (letterhead) under the content: on page 1 only, or with allPages on every
        /// page, in duplex on every front side (odd pages). Page 1 of the overlay goes to the first
        /// page, its page 2 (when there is one) to the following pages.
        /// </summary>
        public static byte[] OverlayIText(byte[] content, byte[] overlay, bool allPages, bool duplex)
        {
            try
            {
                Open(ref overlay, PdfDocumentOpenMode.Modify, true).Dispose(); // the overlay made upright as well
                using (var form = XPdfForm.FromStream(new MemoryStream(overlay)))
                {
                    return Edit(content, (doc, _) =>
                    {
                        for (int i = 0; i < doc.PageCount; i++)
                        {
                            if (i > 0 && (!allPages || (duplex && i % 2 == 1))) continue;
                            form.PageNumber = i > 0 && form.PageCount > 1 ? 2 : 1;
                            using (XGraphics gfx = XGraphics.FromPdfPage(doc.Pages[i], XGraphicsPdfPageOptions.Prepend))
                            {
                                gfx.DrawImage(form, 0, 0, form.PointWidth, form.PointHeight);
                            }
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                log.Error("OverlayIText: " + ex.Message);
                return null;
            }
        }

        /// <summary>Fills the areas (null entries are skipped) on the page with the colour, above the content.</summary>
        public static byte[] DrawRectangles(byte[] content, List<Area> areas, int page, Color color)
        {
            return Edit(content, (doc, _) =>
            {
                var brush = new XSolidBrush(XColor.FromArgb(color.A, color.R, color.G, color.B));
                using (XGraphics gfx = XGraphics.FromPdfPage(doc.Pages[page - 1], XGraphicsPdfPageOptions.Append))
                {
                    foreach (Area area in areas.Where(a => a != null))
                    {
                        gfx.DrawRectangle(brush, area.PointsLeft, area.PointsTop, area.PointsWidth, area.PointsHeight);
                    }
                }
            });
        }

        /// <summary>
        /// Covers with white every object (word, line, image) that touches area and lies wholly
        /// inside limit, e.g. fold and punch marks in the left margin; page 1 only when firstPageOnly.
        /// </summary>
        public static byte[] CleanUpArea(byte[] content, Area area, Area limit, bool firstPageOnly)
        {
            return Edit(content, (doc, upright) =>
            {
                RectangleF touched = Points(area), inside = Inflate(Points(limit), 0.5f);
                using (var pig = UglyToad.PdfPig.PdfDocument.Open(upright))
                {
                    for (int i = 0; i < (firstPageOnly ? Math.Min(1, doc.PageCount) : doc.PageCount); i++)
                    {
                        var page = pig.GetPage(i + 1);
                        double height = page.Height;
                        var boxes = page.GetWords().Select(w => w.BoundingBox)
                            .Concat(page.Paths.Select(p => p.GetBoundingRectangle()).Where(r => r.HasValue).Select(r => r.Value))
                            .Concat(page.GetImages().Select(im => im.Bounds))
                            .Select(r => new RectangleF((float)r.Left, (float)(height - r.Top), (float)r.Width, (float)r.Height))
                            .Where(r => r.IntersectsWith(touched) && inside.Contains(r))
                            .ToList();
                        if (boxes.Count == 0) continue;
                        using (XGraphics gfx = XGraphics.FromPdfPage(doc.Pages[i], XGraphicsPdfPageOptions.Append))
                        {
                            foreach (RectangleF r in boxes)
                            {
                                gfx.DrawRectangle(XBrushes.White, r.X - 0.5, r.Y - 0.5, r.Width + 1, r.Height + 1);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>Writes text lines into areas, with the SDK's text objects, as Document.PasteText does on page 1.</summary>
        public static byte[] PasteTextPdfium(byte[] content, List<PasteText> pasteList)
        {
            try
            {
                using (Patagames.Pdf.Net.PdfDocument pdfDocument = Patagames.Pdf.Net.PdfDocument.Load(content))
                using (var stream = new MemoryStream())
                {
                    foreach (PasteText paste in pasteList)
                    {
                        Patagames.Pdf.Net.PdfPage page = pdfDocument.Pages[paste.PageNumber - 1];
                        Patagames.Pdf.Net.PdfFont pdfFont = Patagames.Pdf.Net.PdfFont.CreateFont(pdfDocument, paste.FontName ?? "Arial");
                        // PDF coordinates: bounds.Top is the area's lower edge, bounds.Bottom its upper edge
                        RectangleF bounds = Client.Businesslogic.Document.AreaToRectangleF(pdfDocument, paste.PageNumber, paste.Area);
                        List<string> lines = paste.Lines ?? new List<string>();
                        for (int i = 0; i < lines.Count; i++)
                        {
                            float y = paste.FromBottom
                                ? bounds.Top + (paste.FontSize + paste.LineSpacing) * i
                                : bounds.Bottom - (paste.FontSize + paste.LineSpacing) * (i + 1);
                            string text = paste.FromBottom ? lines[lines.Count - i - 1] : lines[i];
                            var textObject = Patagames.Pdf.Net.PdfTextObject.Create(text, bounds.Left, y, pdfFont, paste.FontSize);
                            textObject.FillColor = Patagames.Pdf.FS_COLOR.Black;
                            textObject.StrokeColor = Patagames.Pdf.FS_COLOR.Black;
                            page.PageObjects.Add(textObject);
                        }
                        page.GenerateContent();
                    }
                    pdfDocument.Save(stream);
                    return stream.ToArray();
                }
            }
            catch (Exception ex)
            {
                log.Error("PasteTextPdfium: " + ex.Message);
                return null;
            }
        }

        #endregion

        #region Text

        /// <summary>Text inside the area of the page (1-based); lines separated by Environment.NewLine.</summary>
        public static string ExtractFromArea(byte[] content, int page, Area area, ExtractOptions options)
        {
            return ExtractFromArea(content, new List<int> { page }, area, options)?[page];
        }

        /// <summary>Text inside the area for each of the pages (1-based), keyed by page number.</summary>
        public static Dictionary<int, string> ExtractFromArea(byte[] content, List<int> pages, Area area, ExtractOptions options)
        {
            try
            {
                options = options ?? new ExtractOptions();
                var result = new Dictionary<int, string>();
                RectangleF rect = Points(area);
                using (var reader = DocLib.Instance.GetDocReader(content, new PageDimensions((double)TextScale)))
                {
                    foreach (int page in pages.Distinct())
                    {
                        using (var pageReader = reader.GetPageReader(page - 1))
                        {
                            List<Glyph> glyphs = pageReader.GetCharacters()
                                .Where(c => c.Char >= ' ' || char.IsWhiteSpace(c.Char))
                                .Select(c => new Glyph(c))
                                .Where(g => rect.Contains(g.Center))
                                .ToList();
                            foreach (Glyph g in glyphs.Where(g => !g.IsSpace))
                            {
                                // PDFium reports the Tf size, which is 1 where the text matrix scales the text.
                                float lineHeight = glyphs.Where(o => !o.IsSpace && SameLine(g.Box, o.Box)).Select(o => o.Box.Height).DefaultIfEmpty(0f).Max();
                                g.Size = Math.Max(g.Size, lineHeight / 0.75f);
                            }
                            result[page] = Join(glyphs.Where(g => options.SmallFont || g.IsSpace || g.Size >= SmallFontSize).ToList(), options);
                        }
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                log.Error("ExtractFromArea: " + ex.Message);
                return null;
            }
        }

        /// <summary>A character as PDFium reads it, box in points from the top-left corner.</summary>
        private class Glyph
        {
            public readonly char Char;
            public readonly RectangleF Box;
            public float Size;

            public Glyph(Character c)
            {
                Char = c.Char;
                Box = RectangleF.FromLTRB(c.Box.Left / (float)TextScale, c.Box.Top / (float)TextScale, c.Box.Right / (float)TextScale, c.Box.Bottom / (float)TextScale);
                Size = (float)c.FontSize;
            }

            public bool IsSpace => char.IsWhiteSpace(Char);
            public PointF Center => new PointF(Box.Left + Box.Width / 2, Box.Top + Box.Height / 2);
        }

        /// <summary>Boxes on one line overlap vertically by at least 30 % of the lower one.</summary>
        private static bool SameLine(RectangleF a, RectangleF b)
        {
            float overlap = Math.Min(a.Bottom, b.Bottom) - Math.Max(a.Top, b.Top);
            return overlap >= 0.3f * Math.Max(Math.Min(a.Height, b.Height), 0.5f);
        }

        /// <summary>Builds lines: a new line where the text changes line (a blank one at wide jumps), a space at spaces and wide gaps.</summary>
        private static string Join(List<Glyph> glyphs, ExtractOptions options)
        {
            if (options.SortByXCoordinate)
            {
                var lines = new List<List<Glyph>>();
                RectangleF lineBox = RectangleF.Empty;
                foreach (Glyph g in glyphs.Where(g => !g.IsSpace).OrderBy(g => g.Center.Y))
                {
                    if (lines.Count == 0 || !SameLine(lineBox, g.Box))
                    {
                        lines.Add(new List<Glyph>());
                        lineBox = g.Box;
                    }
                    lines[lines.Count - 1].Add(g);
                    lineBox = RectangleF.FromLTRB(lineBox.Left, Math.Min(lineBox.Top, g.Box.Top), lineBox.Right, Math.Max(lineBox.Bottom, g.Box.Bottom));
                }
                glyphs = lines.SelectMany(l => l.OrderBy(g => g.Box.Left)).ToList();
            }

            var text = new StringBuilder();
            Glyph previous = null;
            bool space = false;
            foreach (Glyph g in glyphs)
            {
                if (g.IsSpace)
                {
                    space = previous != null;
                    continue;
                }
                if (previous != null)
                {
                    float size = Math.Max(g.Size, previous.Size);
                    if (!SameLine(previous.Box, g.Box))
                    {
                        text.Append(Environment.NewLine);
                        if (!options.RemoveEmptyLines && Math.Abs(g.Center.Y - previous.Center.Y) > 2.2f * size) text.Append(Environment.NewLine);
                    }
                    else if (space || g.Box.Left - previous.Box.Right > 0.3f * size)
                    {
                        text.Append(' ');
                    }
                }
                text.Append(g.Char);
                previous = g;
                space = false;
            }
            return text.ToString();
        }

        #endregion

        #region PDFsharp helpers

        /// <summary>Opens with PDFsharp; files that only PDFium may open without a password are decrypted first.</summary>
        private static PdfDocument Open(ref byte[] content, PdfDocumentOpenMode mode, bool upright = false)
        {
            PdfDocument doc;
            try
            {
                doc = PdfReader.Open(new MemoryStream(content, false), mode);
            }
            catch (PdfReaderException)
            {
                content = DocLib.Instance.Unlock(content, "");
                doc = PdfReader.Open(new MemoryStream(content, false), mode);
            }
            if (!upright || doc.Pages.Cast<PdfPage>().All(IsUpright)) return doc;
            foreach (PdfPage page in doc.Pages)
            {
                if (!IsUpright(page)) Upright(page, 0);
            }
            content = Save(doc);
            doc.Dispose();
            return PdfReader.Open(new MemoryStream(content, false), mode);
        }

        /// <summary>Opens upright, lets edit change the pages (it also gets the upright file) and returns the saved file, null on failure.</summary>
        private static byte[] Edit(byte[] content, Action<PdfDocument, byte[]> edit)
        {
            try
            {
                using (PdfDocument doc = Open(ref content, PdfDocumentOpenMode.Modify, true))
                {
                    edit(doc, content);
                    return Save(doc);
                }
            }
            catch (Exception ex)
            {
                log.Error("PdfHelper: " + ex.Message);
                return null;
            }
        }

        private static byte[] Save(PdfDocument doc)
        {
            using (var stream = new MemoryStream())
            {
                doc.Save(stream, false);
                return stream.ToArray();
            }
        }

        private static bool IsUpright(PdfPage page)
        {
            PdfRectangle box = page.EffectiveCropBoxReadOnly, media = page.MediaBoxReadOnly;
            return page.Rotate % 360 == 0 && box.X1 == 0 && box.Y1 == 0 && box.Width == media.Width && box.Height == media.Height;
        }

        /// <summary>
        /// Builds /Rotate plus turn (degrees clockwise) and the crop box into the content: afterwards
        /// the media box starts at 0,0, has the shown size, and the page has no /Rotate.
        /// </summary>
        private static void Upright(PdfPage page, int turn)
        {
            PdfRectangle box = page.EffectiveCropBoxReadOnly;
            double w = box.Width, h = box.Height;
            int rotate = ((page.Rotate + turn) % 360 + 360) % 360;
            string turnMatrix = rotate == 90 ? Cm(0, -1, 1, 0, 0, w)
                : rotate == 180 ? Cm(-1, 0, 0, -1, w, h)
                : rotate == 270 ? Cm(0, 1, -1, 0, h, 0)
                : "";
            Wrap(page, turnMatrix + " " + Cm(1, 0, 0, 1, -box.X1, -box.Y1));
            foreach (string key in new[] { "/Rotate", "/CropBox", "/BleedBox", "/TrimBox", "/ArtBox" })
            {
                page.Elements.Remove(key);
            }
            page.MediaBox = rotate % 180 == 0 ? new PdfRectangle(new XRect(0, 0, w, h)) : new PdfRectangle(new XRect(0, 0, h, w));
        }

        /// <summary>Puts the page content between "q operators" and "Q".</summary>
        private static void Wrap(PdfPage page, string operators)
        {
            page.Contents.PrependContent().CreateStream(Encoding.ASCII.GetBytes("q " + operators + "\n"));
            page.Contents.AppendContent().CreateStream(Encoding.ASCII.GetBytes("\nQ\n"));
        }

        private static string Cm(params double[] matrix)
        {
            return string.Join(" ", matrix.Select(v => v.ToString("0.####", CultureInfo.InvariantCulture))) + " cm";
        }

        /// <summary>The area in points, top-left origin.</summary>
        private static RectangleF Points(Area area)
        {
            return new RectangleF(area.PointsLeft, area.PointsTop, area.PointsWidth, area.PointsHeight);
        }

        private static RectangleF Inflate(RectangleF rect, float by)
        {
            rect.Inflate(by, by);
            return rect;
        }

        #endregion
    }
}
