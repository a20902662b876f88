// Stand-in for PdfCommon, PdfDocument and the page collection of the commercial Patagames PDF SDK
// (Pdfium.Net SDK). The document lives as PDFsharp document plus the bytes of its last saved state;
// rendering and text (Docnet/PDFium) and page objects (PdfPig) read those bytes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Docnet.Core;
using Patagames.Pdf.Enums;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf.IO;

namespace Patagames.Pdf.Net
{
    public static class PdfCommon
    {
        /// <summary>
        /// The SDK takes its licence key here. This stand-in has no licensing: the key is neither
        /// checked nor needed; it only prepares the fonts for text that the client adds to pages.
        /// </summary>
        public static void Initialize(string licenseKey)
        {
            Fonts.Register();
        }
    }

    public class PdfDocument : IDisposable
    {
        private PdfSharp.Pdf.PdfDocument sharp;
        private byte[] content; // null while the PDFsharp document holds changes not saved yet

        public PdfPageCollection Pages { get; private set; }

        private PdfDocument(PdfSharp.Pdf.PdfDocument sharp, byte[] content)
        {
            this.sharp = sharp;
            this.content = content;
            Pages = new PdfPageCollection(this);
        }

        internal PdfSharp.Pdf.PdfDocument Sharp
        {
            get
            {
                if (sharp == null) throw new ObjectDisposedException(nameof(PdfDocument));
                return sharp;
            }
        }

        public static PdfDocument Load(byte[] content)
        {
            return Load(content, null, null);
        }

        /// <summary>Forms are not filled in by this stand-in; a password opens an encrypted file.</summary>
        public static PdfDocument Load(byte[] content, object forms, string password)
        {
            if (content == null) throw new ArgumentNullException(nameof(content));
            if (password != null) content = DocLib.Instance.Unlock(content, password);
            PdfSharp.Pdf.PdfDocument sharp = Open(ref content, PdfDocumentOpenMode.Modify);
            return new PdfDocument(sharp, content);
        }

        public static PdfDocument CreateNew()
        {
            return new PdfDocument(new PdfSharp.Pdf.PdfDocument(), null);
        }

        /// <summary>
        /// PDFsharp edits encrypted files only with the owner password, PDFium opens those without
        /// a user password: such files are decrypted by PDFium first.
        /// </summary>
        internal static PdfSharp.Pdf.PdfDocument Open(ref byte[] content, PdfDocumentOpenMode mode)
        {
            try
            {
                return PdfReader.Open(new MemoryStream(content, false), mode);
            }
            catch (PdfReaderException)
            {
                content = DocLib.Instance.Unlock(content, "");
                return PdfReader.Open(new MemoryStream(content, false), mode);
            }
        }

        public FS_SIZEF GetPageSizeByIndex(int index)
        {
            return new FS_SIZEF { Height = Pages[index].Height };
        }

        public void Save(Stream stream, SaveFlags flags = SaveFlags.NoIncremental, int version = 0)
        {
            byte[] bytes = GetContent();
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Save(string path, SaveFlags flags, int version = 0)
        {
            File.WriteAllBytes(path, GetContent());
        }

        /// <summary>The file as it is now. PDFsharp writes a document once, so the written bytes are read in again.</summary>
        internal byte[] GetContent()
        {
            if (content == null)
            {
                using (var stream = new MemoryStream())
                {
                    Sharp.Save(stream, false);
                    content = stream.ToArray();
                }
                sharp = Open(ref content, PdfDocumentOpenMode.Modify);
            }
            return content;
        }

        internal void Changed()
        {
            content = null;
        }

        public void Dispose()
        {
            sharp?.Dispose();
            sharp = null;
            content = null;
        }
    }

    public class PdfPageCollection : IEnumerable<PdfPage>
    {
        private readonly PdfDocument document;
        private readonly List<PdfPage> pages = new List<PdfPage>();

        internal PdfPageCollection(PdfDocument document)
        {
            this.document = document;
            for (int i = 0; i < document.Sharp.PageCount; i++)
            {
                pages.Add(new PdfPage(document));
            }
        }

        public int Count => pages.Count;

        public PdfPage this[int index] => pages[index];

        internal int IndexOf(PdfPage page)
        {
            return pages.IndexOf(page);
        }

        public void InsertPageAt(int index, float width, float height)
        {
            PdfSharp.Pdf.PdfPage page = document.Sharp.Pages.Insert(index);
            page.MediaBox = new PdfSharp.Pdf.PdfRectangle(new XRect(0, 0, width, height));
            pages.Insert(index, new PdfPage(document));
            document.Changed();
        }

        /// <summary>
        /// Copies pages of source before insertIndex. pageRange: null for all pages, else 1-based
        /// numbers and ranges such as "000001-000003" or "1,3,5-7".
        /// </summary>
        public void ImportPages(PdfDocument source, string pageRange, int insertIndex)
        {
            byte[] bytes = source.GetContent();
            using (PdfSharp.Pdf.PdfDocument import = PdfDocument.Open(ref bytes, PdfDocumentOpenMode.Import))
            {
                foreach (int number in ParseRange(pageRange, import.PageCount))
                {
                    document.Sharp.Pages.Insert(insertIndex, import.Pages[number - 1]);
                    pages.Insert(insertIndex++, new PdfPage(document));
                }
            }
            document.Changed();
        }

        private static IEnumerable<int> ParseRange(string pageRange, int pageCount)
        {
            if (string.IsNullOrWhiteSpace(pageRange))
            {
                return Enumerable.Range(1, pageCount);
            }
            var numbers = new List<int>();
            foreach (string part in pageRange.Split(','))
            {
                string[] ends = part.Split('-');
                int first = int.Parse(ends[0].Trim());
                int last = ends.Length > 1 ? int.Parse(ends[1].Trim()) : first;
                if (first < 1 || last > pageCount || first > last)
                {
                    throw new ArgumentOutOfRangeException(nameof(pageRange), pageRange);
                }
                numbers.AddRange(Enumerable.Range(first, last - first + 1));
            }
            return numbers;
        }

        public IEnumerator<PdfPage> GetEnumerator()
        {
            return pages.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// PDFsharp has no fonts of its own: under Windows it uses the Windows fonts, elsewhere every
    /// family is served by DejaVu Sans (Debian package fonts-dejavu-core).
    /// </summary>
    internal class Fonts : IFontResolver
    {
        private const string Folder = "/usr/share/fonts/truetype/dejavu/";
        private static readonly object Sync = new object();

        public static void Register()
        {
            lock (Sync)
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    GlobalFontSettings.UseWindowsFontsUnderWindows = true;
                }
                else if (GlobalFontSettings.FontResolver == null)
                {
                    GlobalFontSettings.FontResolver = new Fonts();
                }
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return new FontResolverInfo(isBold ? "DejaVuSans-Bold" : "DejaVuSans", false, isItalic);
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(Folder + faceName + ".ttf");
        }
    }
}
