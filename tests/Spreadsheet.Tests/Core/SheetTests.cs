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
            // Workbooks are named Book1, Book2 in the order they are added, and each starts with
            // its own Sheet1.
            Assert.Equal(new[] { "Book1", "Book2" }, new[] { first.Name, second.Name });
            Assert.Equal("Sheet1", second.Worksheets[0].Name);
            Assert.Equal(1.0, first.Worksheets[0].Cells["A1"].Value);
            Assert.Equal(2.0, second.Worksheets[0].Cells["A1"].Value);
            Assert.Same(second, first.WorkbookSet.Workbooks["Book2"]);
            second.Close();
            Assert.Equal(1, first.WorkbookSet.Workbooks.Count);
            // Looking up a closed workbook by name returns null. An index past the last sheet
            // throws.
            Assert.Null(first.WorkbookSet.Workbooks["Book2"]);
            Assert.Throws<IndexOutOfRangeException>(() => first.Worksheets[1]);
        }

        [Fact]
        public void TheWorkbooksOfASetAreClosedTogether()
        {
            IWorkbooks workbooks = Factory.GetWorkbook().WorkbookSet.Workbooks;
            workbooks.Add();
            Assert.Equal(2, workbooks.Count);

            // Closing the collection closes every workbook of the set.
            workbooks.Close();
            Assert.Equal(0, workbooks.Count);
            Assert.Null(workbooks["Book1"]);
        }

        [Fact]
        public void SheetsAreAddedRenamedAndDeleted()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IWorksheet added = workbook.Worksheets.Add();
            // The new front sheet takes the next free number, Sheet3, so Data ends at index 2.
            IWorksheet front = workbook.Worksheets.AddBefore(workbook.Worksheets[0]);
            added.Cells["A1"].Formula = "=Sheet1!B1+1";
            front.Cells["A1"].Formula = "=Sheet2!B1*2";
            added.Name = "Data";

            Assert.Equal(new[] { "Sheet3", "Sheet1", "Data" }, new[] { workbook.Sheets[0].Name, workbook.Sheets[1].Name, workbook.Sheets[2].Name });
            Assert.Same(added, workbook.Sheets["Data"]);
            Assert.Equal(2, added.Index);
            // A duplicate sheet name throws. The earlier rename rewrote the Sheet2 reference to
            // Data.
            Assert.Throws<InvalidOperationException>(() => front.Name = "Data");
            Assert.Equal("=Data!B1*2", front.Cells["A1"].Formula);

            workbook.Sheets["Sheet1"].Delete();
            // Deleting a sheet turns references to it into #REF!.
            Assert.Equal("=#REF!+1", added.Cells["A1"].Formula);
            front.Delete();
            Assert.Equal(1, workbook.Worksheets.Count);
            // Indexes close up after a delete, and the last sheet cannot be deleted.
            Assert.Equal(0, added.Index);
            Assert.Throws<InvalidOperationException>(() => added.Delete());
        }

        [Fact]
        public void SheetsAreCopiedMovedAndHidden()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IWorksheet first = workbook.Worksheets[0];
            IWorksheet second = workbook.Worksheets.Add();
            first.Cells["A1"].Value = 5.0;
            first.Cells["A2"].Formula = "=A1*2";
            // The copy is named "Sheet1 (2)" and its formula refers to its own A1: 7 * 2 = 14,
            // while the original gives 5 * 2 = 10.
            IWorksheet copy = (IWorksheet)first.CopyAfter(second);
            copy.Cells["A1"].Value = 7.0;
            second.MoveBefore(first);

            Assert.Equal(new[] { "Sheet2", "Sheet1", "Sheet1 (2)" }, new[] { workbook.Sheets[0].Name, workbook.Sheets[1].Name, workbook.Sheets[2].Name });
            Assert.Equal(14.0, copy.Cells["A2"].Value);
            Assert.Equal(10.0, first.Cells["A2"].Value);
            first.Visible = SheetVisibility.Hidden;
            copy.Visible = SheetVisibility.VeryHidden;
            Assert.Equal(SheetVisibility.Hidden, workbook.Sheets["Sheet1"].Visible);
            // With Sheet1 hidden and its copy very hidden, Sheet2 is the only visible sheet.
            // Hiding it therefore throws, and it stays visible.
            Assert.Throws<InvalidOperationException>(() => second.Visible = SheetVisibility.Hidden);
            Assert.Equal(SheetVisibility.Visible, second.Visible);
        }
    }
}
