using SpreadsheetGear;
using System;
using Xunit;

namespace Spreadsheet.Tests.Core
{
    public class SheetTests
    {
        public SheetTests()
        {
            LicensedState.Ensure();
        }

        [Fact]
        public void WorkbookSetHoldsWorkbooksEachWithItsOwnSheets()
        {
            IWorkbook first = Factory.GetWorkbook();
            IWorkbook second = first.WorkbookSet.Workbooks.Add();
            first.Worksheets[0].Cells["A1"].Value = 1.0;
            second.Worksheets[0].Cells["A1"].Value = 2.0;

            Assert.Equal(2, first.WorkbookSet.Workbooks.Count);
            Assert.Equal(new[] { "Book1", "Book2" }, new[] { first.Name, second.Name });
            Assert.Equal("Sheet1", second.Worksheets[0].Name);
            Assert.Equal(1.0, first.Worksheets[0].Cells["A1"].Value);
            Assert.Equal(2.0, second.Worksheets[0].Cells["A1"].Value);
        }

        [Fact]
        public void SheetsAreAddedRenamedAndDeleted()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IWorksheet added = workbook.Worksheets.Add();
            IWorksheet front = workbook.Worksheets.AddBefore(workbook.Worksheets[0]);
            added.Name = "Data";

            Assert.Equal(new[] { "Sheet3", "Sheet1", "Data" }, new[] { workbook.Sheets[0].Name, workbook.Sheets[1].Name, workbook.Sheets[2].Name });
            Assert.Same(added, workbook.Sheets["Data"]);
            Assert.Equal(2, added.Index);
            Assert.Throws<InvalidOperationException>(() => front.Name = "Data");

            workbook.Sheets["Sheet1"].Delete();
            front.Delete();
            Assert.Equal(1, workbook.Worksheets.Count);
            Assert.Equal(0, added.Index);
            Assert.Throws<InvalidOperationException>(() => added.Delete());
        }
    }
}
