using SpreadsheetGear;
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
    }
}
