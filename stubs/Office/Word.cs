/*
 * Stands in for Word and its interop assembly Microsoft.Office.Interop.Word, which exist only on
 * Windows with Office. Word is a host program and is not rebuilt: a document here is a name and,
 * for a mail-merge main document, a data source of records (field name -> value). Only the types,
 * members and enum values the add-in uses are present, with Word's documented values; the real
 * types are COM interfaces, plain classes do without COM. ExportAsFixedFormat writes a real
 * one-page PDF (PDFsharp) showing the document's name and the active record's fields, with their
 * values when the view shows data (ViewMailMergeFieldCodes == 0), else their names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace Microsoft.Office.Interop.Word
{
    public enum WdExportFormat { wdExportFormatPDF = 17 }
    public enum WdExportOptimizeFor { wdExportOptimizeForPrint = 0 }
    public enum WdExportRange { wdExportAllDocument = 0 }
    public enum WdExportItem { wdExportDocumentContent = 0 }
    public enum WdExportCreateBookmarks { wdExportCreateNoBookmarks = 0 }
    public enum WdMailMergeMainDocType { wdNotAMergeDocument = -1, wdFormLetters = 0 }
    public enum WdMailMergeActiveRecord { wdNextRecord = -2, wdFirstRecord = -4 }
    /// <summary>
    /// Not in Word's documentation: ViewMailMergeFieldCodes is False (0) when data is shown.
    /// </summary>
    public enum WdMailMergeFieldView { wdNormalFieldView = 0 }

    public class Application
    {
        public Document ActiveDocument { get; set; }
    }

    public class Document
    {
        static Document()
        {
            if (GlobalFontSettings.FontResolver == null)
            {
                GlobalFontSettings.FontResolver = new DejaVuFontResolver();
            }
        }

        /// <summary>
        /// A plain document, or a form-letter main document when records are given.
        /// </summary>
        public Document(string name, IEnumerable<IDictionary<string, string>> records = null)
        {
            Name = name;
            MailMerge = new MailMerge(records);
        }

        public string Name { get; }
        public MailMerge MailMerge { get; }

        public void ExportAsFixedFormat(string OutputFileName, WdExportFormat ExportFormat, bool OpenAfterExport, WdExportOptimizeFor OptimizeFor,
                                        WdExportRange Range, int From, int To, WdExportItem Item, bool IncludeDocProps, bool KeepIRM,
                                        WdExportCreateBookmarks CreateBookmarks, bool DocStructureTags, bool BitmapMissingFonts, bool UseISO19005_1,
                                        ref object FixedFormatExtClassPtr)
        {
            List<string> lines = new List<string> { Name };
            if (MailMerge.DataSource != null)
            {
                bool showData = MailMerge.ViewMailMergeFieldCodes == 0;
                lines.AddRange(MailMerge.DataSource.Active.Select(f => showData ? f.Key + ": " + f.Value : "«" + f.Key + "»"));
            }
            using (PdfDocument pdf = new PdfDocument())
            {
                PdfPage page = pdf.AddPage();
                using (XGraphics gfx = XGraphics.FromPdfPage(page))
                {
                    XFont font = new XFont("DejaVu Sans", 11);
                    for (int i = 0; i < lines.Count; i++)
                    {
                        gfx.DrawString(lines[i], font, XBrushes.Black, 72, 100 + 16 * i);
                    }
                }
                pdf.Save(OutputFileName);
            }
        }

        /// <summary>
        /// PDFsharp finds no system fonts on Linux; every face is DejaVu Sans.
        /// </summary>
        sealed class DejaVuFontResolver : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) => new FontResolverInfo("DejaVuSans");
            public byte[] GetFont(string faceName) => File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf");
        }
    }

    public class MailMerge
    {
        internal MailMerge(IEnumerable<IDictionary<string, string>> records)
        {
            if (records != null)
            {
                MainDocumentType = WdMailMergeMainDocType.wdFormLetters;
                DataSource = new MailMergeDataSource(records.ToList());
            }
            else
            {
                MainDocumentType = WdMailMergeMainDocType.wdNotAMergeDocument;
            }
        }

        public WdMailMergeMainDocType MainDocumentType { get; }
        /// <summary>
        /// True (-1) shows the field names, False (0) the active record's data.
        /// </summary>
        public int ViewMailMergeFieldCodes { get; set; } = -1;
        public MailMergeDataSource DataSource { get; }
    }

    public class MailMergeDataSource
    {
        readonly List<IDictionary<string, string>> records;
        int active = 1;

        internal MailMergeDataSource(List<IDictionary<string, string>> records)
        {
            this.records = records;
            FirstRecord = 1;
            LastRecord = records.Count;
        }

        public int FirstRecord { get; set; }
        public int LastRecord { get; set; }
        public int RecordCount => records.Count;

        /// <summary>
        /// wdFirstRecord goes to FirstRecord, wdNextRecord one further, a positive number to that
        /// record; a record that does not exist is refused.
        /// </summary>
        public WdMailMergeActiveRecord ActiveRecord
        {
            get => (WdMailMergeActiveRecord)active;
            set
            {
                int record = value == WdMailMergeActiveRecord.wdFirstRecord ? FirstRecord
                           : value == WdMailMergeActiveRecord.wdNextRecord ? active + 1
                           : (int)value;
                if (record < 1 || record > records.Count)
                {
                    throw new COMException("The requested member of the collection does not exist.");
                }
                active = record;
            }
        }

        internal IDictionary<string, string> Active => records[active - 1];
    }
}
