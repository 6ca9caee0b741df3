using SpreadsheetGear;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace Spreadsheet.Tests.IO
{
    public class CellFormatFileTests
    {
        public CellFormatFileTests()
        {
            LicensedState.Ensure();
        }

        [Fact]
        public void FormatsOfLoneEmptyCellsSurviveXls()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IRange cells = workbook.Worksheets[0].Cells;
            cells["A4"].HorizontalAlignment = HAlign.Center;
            cells["B2"].Locked = false;

            IRange read = workbook.WorkbookSet.Workbooks.OpenFromMemory(workbook.SaveToMemory(FileFormat.Excel8)).Worksheets[0].Cells;

            Assert.Equal(HAlign.Center, read["A4"].HorizontalAlignment);
            Assert.False(read["B2"].Locked);
        }

        [Fact]
        public void XlsxCellColourWithAZeroAlphaByteIsReadOpaque()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            workbook.Worksheets[0].Cells["A1"].Interior.Color = Color.FromArgb(255, 204, 0);
            var file = new MemoryStream();
            byte[] saved = workbook.SaveToMemory(FileFormat.OpenXMLWorkbook);
            file.Write(saved, 0, saved.Length);
            using (var zip = new ZipArchive(file, ZipArchiveMode.Update, true))
            using (Stream part = zip.GetEntry("xl/styles.xml").Open())
            using (var writer = new StreamWriter(part))
            {
                // Other programs write the alpha byte of a file colour as 00.
                string styles = new StreamReader(part).ReadToEnd().Replace("rgb=\"FFFFCC00\"", "rgb=\"00FFCC00\"");
                part.SetLength(0);
                writer.Write(styles);
            }

            IRange read = workbook.WorkbookSet.Workbooks.OpenFromMemory(file.ToArray()).Worksheets[0].Cells;

            Assert.Equal(Color.FromArgb(255, 204, 0).ToArgb(), read["A1"].Interior.Color.ToArgb());
        }

        [Fact]
        public void XlsxBorderWithAStartEdgeIsRead()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            workbook.Worksheets[0].Cells["A1"].Borders[BordersIndex.EdgeLeft].LineStyle = LineStyle.Continuous;
            var file = new MemoryStream();
            byte[] saved = workbook.SaveToMemory(FileFormat.OpenXMLWorkbook);
            file.Write(saved, 0, saved.Length);
            using (var zip = new ZipArchive(file, ZipArchiveMode.Update, true))
            using (Stream part = zip.GetEntry("xl/styles.xml").Open())
            using (var writer = new StreamWriter(part))
            {
                // Other programs write the start edge of the schema before left.
                string styles = new StreamReader(part).ReadToEnd().Replace("<left style=\"thin\">", "<start style=\"thin\"/><left style=\"thin\">");
                part.SetLength(0);
                writer.Write(styles);
            }

            IRange read = workbook.WorkbookSet.Workbooks.OpenFromMemory(file.ToArray()).Worksheets[0].Cells;

            Assert.Equal(LineStyle.Continuous, read["A1"].Borders[BordersIndex.EdgeLeft].LineStyle);
        }
    }
}
