using System.Collections.Generic;
using Client.Helpers;
using LorbeVelSharedLib;
using Xunit;

namespace Client.Tests
{
    public class PdfHelperTests
    {
        // Separation by keyword: the keyword counts only where it lies inside the chosen area.
        [Fact]
        public void ExtractFromArea_FindsKeywordOnlyInsideArea()
        {
            byte[] pdf = TestPdfs.Pages(
                new[] { new TestPdfs.Text("Rechnung 1001\nKunde Meier", 25, 50) },
                new[] { new TestPdfs.Text("Fortsetzung", 25, 50), new TestPdfs.Text("Rechnung folgt", 25, 200) },
                new[] { new TestPdfs.Text("Rechnung 1002", 25, 50) },
                new TestPdfs.Text[0]);
            var area = new Area { Left = 20, Top = 45, Width = 100, Height = 20 };

            Dictionary<int, string> texts = PdfHelper.ExtractFromArea(pdf, new List<int> { 1, 2, 3, 4 }, area, new PdfHelper.ExtractOptions());

            Assert.Equal(new[] { 1, 2, 3, 4 }, texts.Keys);
            Assert.Equal("Rechnung 1001\nKunde Meier", texts[1].Replace(System.Environment.NewLine, "\n"));
            Assert.Equal("Fortsetzung", texts[2]);
            Assert.Equal("Rechnung 1002", texts[3]);
            Assert.Equal("", texts[4]);
            Assert.Equal("Rechnung 1002", PdfHelper.ExtractFromArea(pdf, 3, area, new PdfHelper.ExtractOptions()));
        }

        // Fax with attachments: one file, the letter's pages first, then each attachment in order.
        [Fact]
        public void MergePdfs_KeepsAllPagesInOrder()
        {
            var parts = new List<byte[]>
            {
                TestPdfs.Letter("Brief Seite 1", "Brief Seite 2"),
                TestPdfs.Letter("Anhang A"),
                TestPdfs.Letter("Anhang B Seite 1", "Anhang B Seite 2")
            };

            byte[] merged = PdfHelper.MergePdfs(parts, false);

            Assert.Equal(new[] { "Brief Seite 1", "Brief Seite 2", "Anhang A", "Anhang B Seite 1", "Anhang B Seite 2" }, TestPdfs.PageTexts(merged));
        }

        // Duplex: a part with an odd page count gets an empty back page, so the next starts on a new sheet.
        [Fact]
        public void MergePdfs_Duplex_StartsEachPartOnFrontPage()
        {
            byte[] merged = PdfHelper.MergePdfs(new List<byte[]> { TestPdfs.Letter("Brief"), TestPdfs.Letter("Anhang") }, true);

            Assert.Equal(new[] { "Brief", "", "Anhang" }, TestPdfs.PageTexts(merged));
        }
    }
}
