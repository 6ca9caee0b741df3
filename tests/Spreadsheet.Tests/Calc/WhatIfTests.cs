using SpreadsheetGear;
using SpreadsheetGear.CustomFunctions;
using Xunit;

namespace Spreadsheet.Tests.Calc
{
    public class WhatIfTests
    {
        public WhatIfTests()
        {
            LicensedState.Ensure();
        }

        private sealed class Twice : Function
        {
            internal Twice() : base("twice", (Volatility)0, SpreadsheetGear.CustomFunctions.ValueType.Number) { }

            public override void Evaluate(IArguments arguments, IValue result)
            {
                // Gives twice the first argument plus the argument count, as a 1×1 array:
                // TWICE(4)+1 = 8+1+1 = 10, TWICE(5)+1 = 12 and TWICE(5,2) = 10+2 = 12.
                result.SetArray(new double[,] { { arguments.GetNumber(0) * 2 + arguments.Count } });
            }
        }

        [Fact]
        public void FormulaTextIsEvaluatedAgainstTheSheet()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            sheet.Cells["A1"].Value = 2.0;
            sheet.Cells["A2"].Value = 5.0;

            Assert.Equal(14.0, sheet.EvaluateValue("SUM(A1:A2)*2"));
            // The evaluated range reports an absolute address.
            Assert.Equal("$A$1:$A$2", sheet.EvaluateRange("A1:A2").Address);
            // Text that does not parse gives null rather than throwing.
            Assert.Null(sheet.EvaluateRange("1+"));
        }

        [Fact]
        public void CustomFunctionIsCalledByFormulasUntilRemoved()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IRange cells = workbook.Worksheets[0].Cells;
            Twice twice = new Twice();
            workbook.WorkbookSet.Add(twice);
            cells["A1"].Value = 4.0;
            cells["B1"].Formula = "=TWICE(A1)+1";
            cells["C1"].Formula = "=TWICE(A1,2)";

            Assert.Equal(10.0, cells["B1"].Value);
            cells["A1"].Value = 5.0;
            Assert.Equal(12.0, cells["B1"].Value);
            Assert.Equal(12.0, cells["C1"].Value);
            workbook.WorkbookSet.Remove(twice);
            // Once removed, the name no longer resolves, so both dependent formulas give #NAME?.
            Assert.Equal(ValueError.Name, cells["C1"].Value);
            Assert.Equal(ValueError.Name, cells["B1"].Value);
        }

        [Fact]
        public void GoalSeekFindsTheInputThatGivesTheGoal()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["A1"].Value = 1.0;
            cells["B1"].Formula = "=A1*A1+3";

            // Starting from 1, A1*A1+3 = 28 is met at A1 = 5. The search is iterative, so both
            // values are compared to 3 decimals.
            Assert.True(cells["B1"].GoalSeek(28.0, cells["A1"]));
            Assert.Equal(5.0, (double)cells["A1"].Value, 3);
            Assert.Equal(28.0, (double)cells["B1"].Value, 3);
        }

        [Fact]
        public void DataTableCalculatesTheFormulaForEachInput()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["A1"].Value = 1.0;
            cells["B1"].Value = 1.0;
            cells["D1"].Formula = "=A1*10+B1";
            cells["C2"].Value = 2.0;
            cells["C3"].Value = 3.0;
            cells["E1"].Formula = "=A1*100";
            // C2:C3 are inputs for A1 and D1:E1 hold the formulas, so D2 = 2*10+1 = 21 and E3 =
            // 3*100 = 300. D1 keeps A1 = 1 and stays 11, and a changed input recalculates to
            // 4*10+1 = 41.
            cells["C1:E3"].Table(null, cells["A1"]);

            Assert.Equal(21.0, cells["D2"].Value);
            Assert.Equal(300.0, cells["E3"].Value);
            Assert.Equal(11.0, cells["D1"].Value);
            cells["C2"].Value = 4.0;
            Assert.Equal(41.0, cells["D2"].Value);
        }
    }
}
