/*
 * Exercises how worksheet cells store and return values: numbers, text, logicals, errors and
 * blanks set through IRange, typed text that is parsed the way keyboard entry is, a formula
 * joining text with a logical, a column of mixed kinds rewritten cell by cell, and the lower-level
 * IValues interface that the worksheet also implements. xUnit creates the class once for every
 * test, so the constructor's LicensedState.Ensure call runs before each test. Each test then
 * builds its own workbook from Factory, so no cells are shared between tests.
 */
using SpreadsheetGear;
using SpreadsheetGear.Advanced.Cells;
using System;
using System.Text;
using Xunit;

namespace Spreadsheet.Tests.Core
{
    public class ValueTests
    {
        public ValueTests()
        {
            LicensedState.Ensure();
        }

        [Fact]
        public void CellsKeepNumbersTextLogicalsErrorsAndBlanks()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["A1"].Value = 3.5;
            // An int is stored as a number, so it reads back below as the double 4.0.
            cells["A2"].Value = 4;
            // The integer indexer is zero-based, row first and then column, so [0, 1] is B1 and
            // [2, 1] is B3.
            cells[0, 1].Value = "hello";
            cells[1, 1].Value = true;
            cells[2, 1].Value = ValueError.NA;

            Assert.Equal(3.5, cells[0, 0].Value);
            Assert.Equal(4.0, cells["A2"].Value);
            Assert.Equal("hello", cells["B1"].Value);
            Assert.Equal(true, cells["B2"].Value);
            Assert.Equal(ValueError.NA, cells["B3"].Value);
            // C1 was never set, and an empty cell reads as null; assigning null clears B1 the same
            // way.
            Assert.Null(cells["C1"].Value);
            cells["B1"].Value = null;
            Assert.Null(cells["B1"].Value);
            // A1 notation has no row 0, so the indexer throws ArgumentException.
            Assert.Throws<ArgumentException>(() => cells["A0"]);
        }

        [Fact]
        public void ALogicalCellReadAsTextAfterATextCellGivesOnlyItsOwnText()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["A1"].Value = "abc";
            cells["B1"].Value = true;
            cells["C1"].Formula = "=CONCATENATE(\"x\",A1,B1)";

            // The logical in B1 joins the text as TRUE, after A1's text: x + abc + TRUE.
            Assert.Equal("xabcTRUE", cells["C1"].Value);
        }

        [Fact]
        public void TextIsEnteredAsItWouldBeTyped()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            // Text given to Value is parsed as if typed: "42" becomes a number, a leading
            // apostrophe keeps the text and drops the apostrophe, "#DIV/0!" becomes the error,
            // "TRUE" becomes the logical, and "=2*3" becomes a formula with the value 6.
            cells["A1"].Value = "42";
            cells["A2"].Value = "'42";
            cells["A3"].Value = "#DIV/0!";
            cells["A4"].Value = "TRUE";
            cells["A5"].Value = "=2*3";

            Assert.Equal(42.0, cells["A1"].Value);
            Assert.Equal("42", cells["A2"].Value);
            Assert.Equal(ValueError.Div0, cells["A3"].Value);
            Assert.Equal(true, cells["A4"].Value);
            Assert.Equal(6.0, cells["A5"].Value);
            Assert.Equal("=2*3", cells["A5"].Formula);
        }

        [Fact]
        public void ACellOfAnotherKindSplitsTheRunOfItsColumn()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            for (int row = 0; row < 6; row++)
                cells[row, 0].Value = row + 1.0;
            // A3 becomes text and A4 a logical, then A3 goes back to a number and A7 extends the
            // column; reading rows 0 to 7 must give 1, 2, 30, false, 5, 6, 7, and null for the
            // blank A8.
            cells["A3"].Value = "x";
            cells["A4"].Value = false;
            cells["A3"].Value = 30.0;
            cells["A7"].Value = 7.0;

            object[] column = new object[8];
            for (int row = 0; row < 8; row++)
                column[row] = cells[row, 0].Value;
            Assert.Equal(new object[] { 1.0, 2.0, 30.0, false, 5.0, 6.0, 7.0, null }, column);
        }

        [Fact]
        public void FastCellAccessReadsAndWritesThroughIValues()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            // The worksheet itself is cast to IValues; its indexer is row then column, and it
            // returns null for an empty cell.
            IValues values = (IValues)sheet;
            values.SetNumber(0, 0, 2.5);
            values.SetText(1, 0, new StringBuilder("text"));
            values.SetLogical(2, 0, true);
            values.SetError(3, 0, ValueError.Ref);
            // With A1 at 2.5, =A1*4 evaluates to 10.
            values.SetFormula(4, 0, "=A1*4");
            sheet.Cells["B1"].Value = 3.0;

            Assert.Equal(2.5, sheet.Cells["A1"].Value);
            Assert.Equal("text", values[1, 0].Text);
            Assert.Equal(SpreadsheetGear.Advanced.Cells.ValueType.Logical, values[2, 0].Type);
            Assert.Equal(ValueError.Ref, values[3, 0].Error);
            Assert.True(values[4, 0].HasFormula);
            Assert.Equal("=A1*4", values[4, 0].Formula);
            Assert.Equal(10.0, values[4, 0].Number);
            Assert.Equal(3.0, values[0, 1].Number);
            Assert.Null(values[5, 0]);
            // Rows 0 to 9 of columns 0 and 1 hold the numbers 2.5 in A1 and 3.0 in B1, so the sum
            // is 5.5 and the formula's 10 is not counted.
            double sum = 0;
            values.ForEachNumber(0, 0, 9, 1, number => sum += number); // constants only, not formula results
            Assert.Equal(5.5, sum);
            values.Clear(0, 0);
            Assert.Null(sheet.Cells["A1"].Value);
            // NaN is not accepted as a cell number.
            Assert.False(values.IsValidNumber(double.NaN));
            // An incomplete formula throws instead of being stored.
            Assert.Throws<ArgumentException>(() => values.SetFormula(0, 0, "=1+"));
        }
    }
}
