// Stand-in for the value types and enums of the commercial Patagames PDF SDK (Pdfium.Net SDK):
// only the members that the client calls, with PDFium's meaning (points, bottom-left origin).
using System;

namespace Patagames.Pdf
{
    /// <summary>Rectangle in PDF points, PDF orientation (top &gt; bottom).</summary>
    public struct FS_RECTF
    {
        public float left;
        public float top;
        public float right;
        public float bottom;

        public FS_RECTF(float left, float top, float right, float bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }

        public float Height => Math.Abs(top - bottom);
    }

    /// <summary>Size in PDF points; the client reads only the height.</summary>
    public struct FS_SIZEF
    {
        public float Height;
    }

    /// <summary>ARGB colour.</summary>
    public struct FS_COLOR
    {
        public int A;
        public int R;
        public int G;
        public int B;

        public FS_COLOR(int a, int r, int g, int b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        public static FS_COLOR Black => new FS_COLOR(255, 0, 0, 0);
    }
}

namespace Patagames.Pdf.Enums
{
    /// <summary>How a document is written; this stand-in always writes the whole file.</summary>
    public enum SaveFlags
    {
        NoIncremental = 2
    }

    /// <summary>Extra rotation when rendering a page.</summary>
    public enum PageRotate
    {
        Normal = 0
    }

    /// <summary>Render options; the values are PDFium's FPDF_* flags.</summary>
    [Flags]
    public enum RenderFlags
    {
        None = 0,
        FPDF_GRAYSCALE = 0x08,
        FPDF_PRINTING = 0x800
    }
}
