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
        public void ReferenceToASavedWorkbookKeepsItsValueWhenClosedAndFollowsItWhenOpenedAgain()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IRange cell = workbook.Worksheets[0].Cells["A1"];
            IWorkbook source = workbook.WorkbookSet.Workbooks.Add();
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
            source.Worksheets[0].Cells["A1"].Value = 5.0;
            source.SaveAs(path, FileFormat.OpenXMLWorkbook);
            try
            {
                string name = System.IO.Path.GetFileName(path);
                cell.Formula = "=[" + name + "]Sheet1!A1*2";
                Assert.Equal(10.0, cell.Value);
                source.Close();
                Assert.Equal(10.0, cell.Value);
                Assert.Equal("='" + System.IO.Path.GetDirectoryName(path) + System.IO.Path.DirectorySeparatorChar + "[" + name + "]Sheet1'!A1*2", cell.Formula);
                workbook.WorkbookSet.Workbooks.Open(path).Worksheets[0].Cells["A1"].Value = 7.0;
                Assert.Equal(14.0, cell.Value);
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }

        [Fact]
        public void ReferencesToAClosedWorkbookKeepItsLastValuesThroughCalculate()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IRange cells = workbook.Worksheets[0].Cells;
            IWorkbook source = workbook.WorkbookSet.Workbooks.Add();
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
            source.Worksheets[0].Cells["A1:A3"].Value = new object[,] { { 1.0 }, { 2.0 }, { 3.0 } };
            source.SaveAs(path, FileFormat.OpenXMLWorkbook);
            try
            {
                string name = System.IO.Path.GetFileName(path);
                cells["A1"].Formula = "=[" + name + "]Sheet1!A1";
                cells["A2"].Formula = "=SUM([" + name + "]Sheet1!A1:A3)*2";
                source.Close();
                workbook.WorkbookSet.Calculate();
                Assert.Equal(new object[] { 1.0, 12.0 }, new[] { cells["A1"].Value, cells["A2"].Value });
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }

        [Fact]
        public void ReferenceToAWorkbookNotYetOpenGivesRefUntilItIsOpened()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IRange cell = workbook.Worksheets[0].Cells["A1"];
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
            IWorkbook source = Factory.GetWorkbook();
            source.Worksheets[0].Cells["A1"].Value = 5.0;
            source.SaveAs(path, FileFormat.OpenXMLWorkbook);
            try
            {
                string formula = "='" + System.IO.Path.GetDirectoryName(path) + System.IO.Path.DirectorySeparatorChar + "[" + System.IO.Path.GetFileName(path) + "]Sheet1'!A1*2";
                cell.Formula = formula;
                Assert.Equal(formula, cell.Formula);
                Assert.Equal(ValueError.Ref, cell.Value);
                workbook.WorkbookSet.Workbooks.Open(path);
                Assert.Equal(10.0, cell.Value);
            }
            finally
            {
                System.IO.File.Delete(path);
            }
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

        [Fact]
        public void ChainLongerThanTheRecursionLimitIsCalculated()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["A1:A1030"].Formula = "=A2+1";
            cells["A1031"].Value = 1.0;
            Assert.Equal(1031.0, cells["A1"].Value);
        }

        [Fact]
        public void CircularFormulasConvergeWhenIterationIsOn()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IRange cells = workbook.Worksheets[0].Cells;
            workbook.WorkbookSet.Iteration = true;
            workbook.WorkbookSet.MaxIterations = 100;
            workbook.WorkbookSet.MaxChange = 1e-9;
            cells["A1"].Formula = "=A1/2+1";
            cells["B1"].Formula = "=B3+1";
            cells["B2"].Formula = "=B1/2";
            cells["B3"].Formula = "=B2";
            cells["F1"].Formula = "=F2*10";
            cells["F2"].Formula = "=F2/2+1";

            Assert.Equal(2.0, (double)cells["A1"].Value, 6);
            Assert.Equal(2.0, (double)cells["B1"].Value, 6);
            // A dependent of a cycle is calculated from the cycle's final values, and reading the
            // cycle again does not iterate it again.
            Assert.Equal(20.0, (double)cells["F1"].Value, 6);
            Assert.Equal(cells["F2"].Value, cells["F2"].Value);
        }

        [Fact]
        public void VolatileFunctionsAndTheirDependentsAreCalculatedAgainByCalculate()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IRange cells = workbook.Worksheets[0].Cells;
            cells["A1"].Formula = "=RAND()";
            cells["A2"].Formula = "=A1+1";
            object first = cells["A1"].Value;

            workbook.WorkbookSet.Calculate();
            Assert.NotEqual(first, cells["A1"].Value);
            Assert.Equal((double)cells["A1"].Value + 1.0, cells["A2"].Value);
            object second = cells["A1"].Value;
            workbook.WorkbookSet.CalculateFull();
            Assert.NotEqual(second, cells["A1"].Value);
        }

        [Fact]
        public void RowAndColumnBesideACellReferenceAreThoseOfTheirOwnCell()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            for (int i = 1; i <= 12; i++)
                cells["A" + i].Value = i * 10.0;
            cells["C4"].Formula = "=A1+ROW()+COLUMN()";
            cells["C5"].Formula = "=ROW()+COLUMN()+A1";
            cells["C6"].Formula = "=COLUMN()+ROW()+A1";
            cells["C8"].Formula = "=ROW()+COLUMN()+$A$1";
            cells["C10"].Formula = "=SUM(ROW(),COLUMN(),A1)";

            Assert.Equal(new object[] { 17.0, 18.0, 19.0, 21.0, 23.0 },
                new[] { cells["C4"].Value, cells["C5"].Value, cells["C6"].Value, cells["C8"].Value, cells["C10"].Value });
        }

        [Fact]
        public void FormulaIsReadAndWrittenInR1C1Style()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IRange cells = workbook.Worksheets[0].Cells;
            cells["B2"].Formula = "=A1+$A$1+SUM(A2:A3)";

            Assert.Equal("=R[-1]C[-1]+R1C1+SUM(RC[-1]:R[1]C[-1])", cells["B2"].FormulaR1C1);
            cells["C3"].FormulaR1C1 = "=R[-1]C[-1]*2";
            Assert.Equal("=B2*2", cells["C3"].Formula);
            workbook.WorkbookSet.ReferenceStyle = ReferenceStyle.R1C1;
            Assert.Equal("=R[-1]C[-1]*2", cells["C3"].Formula);
        }

        [Fact]
        public void FormulaR1C1IsWrittenToEveryArea()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["A1,C3:C4"].FormulaR1C1 = "=ROW()";

            Assert.Equal(new object[] { 1.0, 3.0, 4.0 }, new[] { cells["A1"].Value, cells["C3"].Value, cells["C4"].Value });
        }

        [Fact]
        public void ErrorsPropagateAndTheIsFunctionsTakeThemAsValues()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["A1:A3"].Value = new object[,] { { 1.0 }, { 2.0 }, { 3.0 } };
            cells["B1"].Formula = "=1+\"x\"";
            cells["B2"].Formula = "=SQRT(-1)";
            cells["B3"].Formula = "=SUM(A1:A1 A3:A3)";
            cells["B4"].Formula = "=INDEX(A1:A3,5)";
            cells["B5"].Formula = "=SUM(A1:A3,B2)";
            cells["C1"].Formula = "=IF(ISERROR(B1),\"bad\",B1)&\"!\"";
            cells["C2"].Formula = "=ISNA(NA())";

            Assert.Equal(new object[] { ValueError.Value, ValueError.Num, ValueError.Null, ValueError.Ref, ValueError.Num },
                new[] { cells["B1"].Value, cells["B2"].Value, cells["B3"].Value, cells["B4"].Value, cells["B5"].Value });
            Assert.Equal("bad!", cells["C1"].Value);
            Assert.Equal(true, cells["C2"].Value);
            cells["C2"].Formula = "=ISNUMBER(1)";
            Assert.Equal(true, cells["C2"].Value);
        }

        [Theory]
        [InlineData("=0")]
        [InlineData("=IF(FALSE,1,0)")]
        [InlineData("=IF(TRUE,0,1)")]
        [InlineData("=IF(A1>1,0,1)")]
        [InlineData("=CHOOSE(1,0,5)")]
        [InlineData("=PRODUCT(4,0)")]
        [InlineData("=PRODUCT(0,4)")]
        [InlineData("=PRODUCT(B1,0)")]
        [InlineData("=LCM(4,0)")]
        public void LiteralZeroIsTheNumberZero(string formula)
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["A1"].Value = 3.0;
            cells["B1"].Value = 10.0;
            cells["C1"].Formula = formula;

            Assert.Equal(0.0, cells["C1"].Value);
            Assert.Equal("0", cells["C1"].Text);
        }

        [Fact]
        public void ArrayFormulasFillTheirRangeFromOneFormula()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["A1:A3"].Value = new object[,] { { 1.0 }, { 2.0 }, { 3.0 } };
            cells["B1:B3"].FormulaArray = "=A1:A3*2";
            cells["C1"].FormulaArray = "=SUM(A1:A3*A1:A3)";
            cells["D1:F1"].FormulaArray = "=TRANSPOSE(A1:A3)";
            cells["G5:G8"].FormulaArray = "=A1:A3";

            Assert.Equal("=A1:A3*2", cells["B2"].Formula);
            Assert.Equal(new object[] { 4.0, 14.0, 3.0, 2.0, ValueError.NA }, new[] { cells["B2"].Value, cells["C1"].Value, cells["F1"].Value, cells["G6"].Value, cells["G8"].Value });
            cells["A3"].Value = 10.0;
            Assert.Equal(new object[] { 20.0, 105.0, 10.0 }, new[] { cells["B3"].Value, cells["C1"].Value, cells["F1"].Value });
        }
    }
}
