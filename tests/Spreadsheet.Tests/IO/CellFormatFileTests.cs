/*
 * Checks that cell formats written to .xls or .xlsx come back when the same workbook set reopens
 * the saved bytes, including files edited to look as other programs write them. Each test builds a
 * workbook in memory, saves it, and sometimes patches the raw bytes or the styles part through
 * ReaderRuleTests.SavedXlsxWithPartEdited. It then opens the result with OpenFromMemory and
 * asserts on the cells read back, never on the workbook it started from.
 */
using SpreadsheetGear;
using Xunit;

namespace Spreadsheet.Tests.IO
{
    public class CellFormatFileTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test in the class.
        /// </summary>
        public CellFormatFileTests()
        {
            LicensedState.Ensure();
        }

        [Fact]
        public void FormatsOfLoneEmptyCellsSurviveXls()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IRange cells = workbook.Worksheets[0].Cells;
            // A4 and B2 get a format but no value, so the file must carry formats for cells that
            // hold nothing else.
            cells["A4"].HorizontalAlignment = HAlign.Center;
            cells["B2"].Locked = false;

            // The asserts read the reopened copy, not the original workbook, so they test what the
            // file held.
            IRange read = workbook.WorkbookSet.Workbooks.OpenFromMemory(workbook.SaveToMemory(FileFormat.Excel8)).Worksheets[0].Cells;

            Assert.Equal(HAlign.Center, read["A4"].HorizontalAlignment);
            Assert.False(read["B2"].Locked);
        }

        [Fact]
        public void AFormatCanBeAddedToAnXlsWhoseFormatIdsHaveAGap()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            workbook.Worksheets[0].Cells["A1"].NumberFormat = "0.000";
            byte[] file = workbook.SaveToMemory(FileFormat.Excel8);
            // Other programs keep the ids of deleted formats free: renumber format 164 (its FORMAT and XF records) to 170.
            for (int i = 0; i + 8 < file.Length; i++)
            {
                // The bound i + 8 < file.Length keeps every index read here, up to i + 7, inside
                // the array. Each match turns a byte 164 that is followed by 0 into 170.
                if (file[i] == 0x1E && file[i + 1] == 0x04 && file[i + 4] == 164 && file[i + 5] == 0)
                    file[i + 4] = 170;
                if (file[i] == 0xE0 && file[i + 1] == 0 && file[i + 2] == 20 && file[i + 3] == 0 && file[i + 6] == 164 && file[i + 7] == 0)
                    file[i + 6] = 170;
            }
            // A1's format now carries id 170 with 164 to 169 unused, so the format added next must
            // get an id that does not clash with it.
            IRange read = workbook.WorkbookSet.Workbooks.OpenFromMemory(file).Worksheets[0].Cells;

            read["B1"].NumberFormat = "0.0000";

            // Each cell keeping its own text shows that the two formats did not land on the same
            // id.
            Assert.Equal("0.000", read["A1"].NumberFormat);
            Assert.Equal("0.0000", read["B1"].NumberFormat);
        }

        [Fact]
        public void AMonthInitialFormatSurvivesXlsx()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IRange cells = workbook.Worksheets[0].Cells;
            cells["A1"].Value = new System.DateTime(2024, 3, 5);
            // mmmmm shows only the month's initial and yy the last two digits of the year, which
            // gives the expected text M 24.
            cells["A1"].NumberFormat = "mmmmm yy";

            IRange read = workbook.WorkbookSet.Workbooks.OpenFromMemory(workbook.SaveToMemory(FileFormat.OpenXMLWorkbook)).Worksheets[0].Cells;

            Assert.Equal("mmmmm yy", read["A1"].NumberFormat);
            Assert.Equal("M 24", read["A1"].Text);
        }

        [Fact]
        public void XlsxCellColourWithAZeroAlphaByteIsReadOpaque()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            workbook.Worksheets[0].Cells["A1"].Interior.Color = Color.FromArgb(255, 204, 0);
            // Other programs write the alpha byte of a file colour as 00.
            byte[] file = ReaderRuleTests.SavedXlsxWithPartEdited(workbook, "xl/styles.xml", styles => styles.Replace("rgb=\"FFFFCC00\"", "rgb=\"00FFCC00\""));

            IRange read = workbook.WorkbookSet.Workbooks.OpenFromMemory(file).Worksheets[0].Cells;

            // ToArgb includes alpha, so a colour read back as transparent would fail this compare.
            Assert.Equal(Color.FromArgb(255, 204, 0).ToArgb(), read["A1"].Interior.Color.ToArgb());
        }

        [Fact]
        public void XlsxBorderWithAStartEdgeIsRead()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            workbook.Worksheets[0].Cells["A1"].Borders[BordersIndex.EdgeLeft].LineStyle = LineStyle.Continuous;
            // Other programs write the start edge of the schema before left.
            byte[] file = ReaderRuleTests.SavedXlsxWithPartEdited(workbook, "xl/styles.xml", styles => styles.Replace("<left style=\"thin\">", "<start style=\"thin\"/><left style=\"thin\">"));

            IRange read = workbook.WorkbookSet.Workbooks.OpenFromMemory(file).Worksheets[0].Cells;

            Assert.Equal(LineStyle.Continuous, read["A1"].Borders[BordersIndex.EdgeLeft].LineStyle);
        }
    }
}
