using SpreadsheetGear;
using System;
using Xunit;

namespace Spreadsheet.Tests.Calc
{
    public class OperatorTests
    {
        public OperatorTests()
        {
            LicensedState.Ensure();
        }

        [Fact]
        public void NowInAProductIsCalculatedAgainByCalculate()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IRange cell = workbook.Worksheets[0].Cells["A1"];
            // Scaled to seconds so the 20 ms sleep moves the value by about 0.02; NOW must stay
            // volatile inside a product.
            cell.Formula = "=NOW()*86400";
            double first = (double)cell.Value;
            System.Threading.Thread.Sleep(20);
            workbook.WorkbookSet.Calculate();
            Assert.True((double)cell.Value > first);
        }

        [Fact]
        public void ProductTermsCountInSumsOfCellsSetOneAtATime()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["B2"].Value = 4.0;
            cells["C3"].Value = 5.0;
            // With C3 = 5: D1 = 4+25-1 = 28, D2 = 0+25-1 = 24 (A9 is empty), and D3 = 4+25-9 = 20,
            // since B3 and C2 are empty.
            cells["D1"].Formula = "=B2+C3*C3-1";
            cells["D2"].Formula = "=A9+C3*C3-1";
            cells["D3"].Formula = "=B2+$C$3*C$3-SUM($B2:C3)";

            Assert.Equal(new object[] { 28.0, 24.0, 20.0 }, new[] { cells["D1"].Value, cells["D2"].Value, cells["D3"].Value });
            // The new C3 must reach every product term: 39, 35 and 4+36-10 = 30.
            cells["C3"].Value = 6.0;
            Assert.Equal(new object[] { 39.0, 35.0, 30.0 }, new[] { cells["D1"].Value, cells["D2"].Value, cells["D3"].Value });
        }

        [Fact]
        public void VolatileDatesInComparisonsAndDifferencesAreSet()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["A1"].Formula = "=NOW()<TODAY()+1";
            cells["A2"].Formula = "=EDATE(TODAY(),12)-TODAY()";

            Assert.Equal(true, cells["A1"].Value);
            // Twelve months on is 365 or 366 days, depending on whether a leap day falls between.
            Assert.Contains(cells["A2"].Value, new object[] { 365.0, 366.0 });
        }

        [Fact]
        public void ConcatenationIsAValueForIndirectAndEvaluateValue()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            sheet.Cells["A4"].Value = 9.0;
            sheet.Cells["B1"].Value = "ab";
            sheet.Cells["B2"].Value = "xyz";
            sheet.Cells["C1"].Formula = "=INDIRECT(\"A\"&4)";

            // INDIRECT reads A4 = 9, and LEN of "xyz" joins as 3.
            Assert.Equal(new object[] { 9.0, "abq", "AB3" }, new[] { sheet.Cells["C1"].Value, sheet.EvaluateValue("B1&\"q\""), sheet.EvaluateValue("UPPER(B1)&LEN(B2)") });
        }

        [Fact]
        public void ConcatenationJoinsEachCellOfARangeInAnArrayFormula()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["B1:B2"].Value = new object[,] { { 10.0 }, { 20.0 } };
            cells["F1:F2"].FormulaArray = "=B1:B2&\"q\"";

            // F1 is read by Value and F2 by Text; both show the number joined without decimals.
            Assert.Equal(new object[] { "10q", "20q" }, new[] { cells["F1"].Value, cells["F2"].Text });
        }
    }
}
