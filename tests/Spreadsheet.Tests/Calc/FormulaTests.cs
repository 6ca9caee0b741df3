using SpreadsheetGear;
using System;
using Xunit;

namespace Spreadsheet.Tests.Calc
{
    public class FormulaTests
    {
        public FormulaTests()
        {
            LicensedState.Ensure();
        }

        [Fact]
        public void FormulaIsKeptShownAndCalculatedAgainWhenItsCellsChange()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["A1"].Value = 3.0;
            cells["B1"].Value = 1.0;
            cells["B2"].Value = 2.0;
            cells["C1"].Formula = "=A1*2+SUM(B1:B3)";

            Assert.Equal("=A1*2+SUM(B1:B3)", cells["C1"].Formula);
            Assert.Equal(9.0, cells["C1"].Value);
            cells["A1"].Value = 10.0;
            cells["B3"].Value = 4.0;
            Assert.Equal(27.0, cells["C1"].Value);
            Assert.Equal("27", cells["C1"].Text);
        }

        [Fact]
        public void FormulaOnAnotherSheetFollowsThatSheet()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IRange cells = workbook.Worksheets[0].Cells;
            IWorksheet data = workbook.Worksheets.Add();
            data.Name = "Data";
            data.Cells["A1"].Value = 7.0;
            cells["A1"].Formula = "=Data!A1+1";

            Assert.Equal(8.0, cells["A1"].Value);
            data.Cells["A1"].Value = 70.0;
            Assert.Equal(71.0, cells["A1"].Value);
            data.Name = "Input";
            Assert.Equal("=Input!A1+1", cells["A1"].Formula);
            data.Delete();
            Assert.Equal("=#REF!+1", cells["A1"].Formula);
            Assert.Equal(ValueError.Ref, cells["A1"].Value);
        }

        [Fact]
        public void FormulaOnAnotherWorkbookOfTheSetFollowsThatWorkbook()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IWorkbook other = workbook.WorkbookSet.Workbooks.Add();
            other.Worksheets[0].Cells["A1"].Value = 100.0;
            IRange cell = workbook.Worksheets[0].Cells["A1"];
            cell.Formula = "=[Book2]Sheet1!A1+1";

            Assert.Equal(101.0, cell.Value);
            other.Worksheets[0].Cells["A1"].Value = 200.0;
            Assert.Equal(201.0, cell.Value);
        }

        [Fact]
        public void ErrorsInFormulaTextAndInResultsAreReported()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["A1"].Value = ValueError.NA;
            cells["B1"].Formula = "=1/0";
            cells["B2"].Formula = "=NOSUCH(1)";
            cells["B3"].Formula = "=A1+1";

            Assert.Equal("Invalid formula.", Assert.Throws<ArgumentException>(() => cells["B4"].Formula = "=SUM(A1").Message);
            Assert.Null(cells["B4"].Value);
            Assert.Equal(ValueError.Div0, cells["B1"].Value);
            Assert.Equal(ValueError.Name, cells["B2"].Value);
            Assert.Equal(ValueError.NA, cells["B3"].Value);
        }

        [Fact]
        public void ChainsAreCalculatedInOrderAndManualModeWaitsForCalculate()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IRange cells = workbook.Worksheets[0].Cells;
            cells["A4"].Formula = "=SUM(A1:A3)";
            cells["A3"].Formula = "=A2+1";
            cells["A2"].Formula = "=A1+1";
            cells["A1"].Value = 1.0;
            Assert.Equal(6.0, cells["A4"].Value);

            workbook.WorkbookSet.Calculation = Calculation.Manual;
            cells["A1"].Value = 10.0;
            Assert.Equal(6.0, cells["A4"].Value);
            workbook.WorkbookSet.Calculate();
            Assert.Equal(33.0, cells["A4"].Value);
        }
    }
}
