/*
 * Represents one PDF placed in a document list: its identity, file name, content bytes, page
 * range, a yes/no PDF/A-1 claim and a validity flag. The constructor and Reset both read the
 * content and the PDF/A claim from the wrapped Pdf. Both leave the attachment invalid, and only
 * SetValid marks it valid. A null Pdf gives an empty attachment with zero pages.
 */
namespace Client.Entities
{
    public class Attachment
    {
        public int Id { get; private set; }
        public Pdf Pdf { get; private set; }
        public int PdfId { get; private set; }
        public string PdfFilename { get; private set; }
        public byte[] PdfContent;
        public int PageFrom { get; private set; }
        public int PageTo { get; private set; }
        public int PagesCount { get; private set; }
        public string ClaimsToBePDFA { get; private set; }

        public bool IsValid { get; private set; }

        /// <summary>
        /// With a Pdf, the range covers the whole file, pages 1 to Pages. Example: 7 pages give
        /// PageFrom 1, PageTo 7 and PagesCount 7. With null, everything is zero or empty and
        /// PdfContent stays null.
        /// </summary>
        public Attachment(int id, Pdf pdf)
        {
            Id = id;

            if (pdf == null)
            {
                this.Pdf = null;
                this.PdfId = 0;
                this.PdfFilename = null;
                this.PageFrom = 0;
                this.PageTo = 0;
                this.PagesCount = 0;
                this.ClaimsToBePDFA = "";
            }
            else
            {
                this.Pdf = pdf;
                this.PdfId = pdf.Id;
                this.PdfFilename = pdf.Filename;
                this.PageFrom = 1;
                this.PageTo = pdf.Pages;
                this.PagesCount = PageTo - PageFrom + 1;
                this.PdfContent = pdf.GetContent();
                if (pdf.ClaimsToBePDFA1())
                {
                    this.ClaimsToBePDFA = "Ja";
                }
                else
                {
                    this.ClaimsToBePDFA = "Nein";
                }
            }
            IsValid = false;
        }

        public void SetId(int id)
        {
            Id = id;
        }

        public void SetValid()
        {
            IsValid = true;
        }

        public void SetInvalid()
        {
            IsValid = false;
        }

        /// <summary>
        /// Reloads the content and the PDF/A claim from the wrapped Pdf. It does not change the
        /// page range, and it always resets validity, so the attachment must be validated again.
        /// </summary>
        public void Reset()
        {
            if (this.Pdf == null)
            {
                this.PdfContent = null;
                this.ClaimsToBePDFA = "";
            }
            else
            {
                this.PdfContent = this.Pdf.GetContent();
                if (this.Pdf.ClaimsToBePDFA1())
                {
                    this.ClaimsToBePDFA = "Ja";
                }
                else
                {
                    this.ClaimsToBePDFA = "Nein";
                }
            }
            IsValid = false;
        }

        /// <summary>
        /// In duplex an odd page count is rounded up to the next even number, because the last
        /// sheet has a blank back. Example: 5 gives (5+1)/2*2 = 6, while 4 gives 5/2*2 = 4 under
        /// integer division.
        /// </summary>
        public int GetPagesCountByPlex(bool duplex)
        {
            if (duplex)
            {
                return (PagesCount + 1) / 2 * 2;
            }
            return PagesCount;
        }
    }
}
