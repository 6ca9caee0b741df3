using SpreadsheetGear;
using System;
using Xunit;

namespace Spreadsheet.Tests.Ranges
{
    public class EditTests
    {
        public EditTests()
        {
            LicensedState.Ensure();
        }

        /// <summary>
        /// Returns the values of rows 1 to count of a column, with null for empty cells.
        /// </summary>
        private static object[] Column(IRange cells, string column, int count)
        {
            object[] values = new object[count];
            for (int row = 0; row < count; row++)
                values[row] = cells[column + (row + 1)].Value;
            return values;
        }

        [Fact]
        public void CopyPastesAllValuesOrTransposedAndMovesRelativeReferences()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["A1"].Value = 2.0;
            cells["A2"].Value = 3.0;
            cells["B1"].Formula = "=A1*10";
            cells["B2"].Formula = "=A2*10";

            // Relative references move with the paste, so B1's "=A1*10" lands in E5 as "=D5*10".
            cells["A1:B2"].Copy(cells["D5"], PasteType.All, PasteOperation.None, false, false);
            cells["B1:B2"].Copy(cells["F1"], PasteType.Values, PasteOperation.None, false, false);
            // F1:F2 holds 20 and 30 from the values paste. Adding A1:A2 gives 22 and 33 and leaves
            // no formula.
            cells["A1:A2"].Copy(cells["F1"], PasteType.Values, PasteOperation.Add, false, false);
            // With transpose, A1 goes to H1, A2 to I1, B1 to H2 and B2 to I2. B2's reference to A2
            // follows A2 to I1.
            cells["A1:B2"].Copy(cells["H1"], PasteType.All, PasteOperation.None, false, true);

            Assert.Equal("=D5*10", cells["E5"].Formula);
            Assert.Equal(30.0, cells["E6"].Value);
            Assert.Equal(new object[] { 22.0, 33.0 }, Column(cells, "F", 2));
            Assert.False(cells["F1"].HasFormula);
            Assert.Equal(new object[] { 2.0, 3.0, 20.0, 30.0 }, new[] { cells["H1"].Value, cells["I1"].Value, cells["H2"].Value, cells["I2"].Value });
            Assert.Equal("=I1*10", cells["I2"].Formula);
            // A range of more than one area cannot be copied.
            Assert.Throws<InvalidOperationException>(() => cells["A1,B3"].Copy(cells["K1"], PasteType.All, PasteOperation.None, false, false));
        }

        [Fact]
        public void FormulasPastedOnAnotherSheetReferToThatSheet()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IRange source = workbook.Worksheets[0].Cells;
            IRange target = workbook.Worksheets.Add().Cells;
            source["A1"].Value = 5.0;
            source["B1"].Formula = "=A1*2+SUM(A1:A1)";

            source["A1:B1"].Copy(target["C3"], PasteType.All, PasteOperation.None, false, false);
            target["C3"].Value = 7.0;

            // Pasted formulas refer to cells on the target sheet: 7 * 2 + 7 = 21, while the source
            // still gives 5 * 2 + 5 = 15.
            Assert.Equal("=C3*2+SUM(C3:C3)", target["D3"].Formula);
            Assert.Equal(21.0, target["D3"].Value);
            Assert.Equal(15.0, source["B1"].Value);
        }

        [Fact]
        public void AutoFillContinuesASeriesAndFillDownCopies()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["A1"].Value = 1.0;
            cells["A2"].Value = 3.0;
            cells["B1"].Value = "Item 1";
            cells["C1"].Value = 7.0;

            // The step comes from the two given values: 1, 3, then 5, 7, 9.
            cells["A1:A2"].AutoFill(cells["A1:A5"], AutoFillType.FillDefault);
            // A trailing number in text is counted up.
            cells["B1"].AutoFill(cells["B1:B4"], AutoFillType.FillDefault);
            cells["D1"].Value = 7.0;
            // One number with FillSeries steps by 1, while FillDown just copies.
            cells["D1"].AutoFill(cells["D1:D3"], AutoFillType.FillSeries);
            cells["C1:C3"].FillDown();

            Assert.Equal(new object[] { 1.0, 3.0, 5.0, 7.0, 9.0 }, Column(cells, "A", 5));
            Assert.Equal("Item 4", cells["B4"].Value);
            Assert.Equal(new object[] { 7.0, 8.0, 9.0 }, Column(cells, "D", 3));
            Assert.Equal(new object[] { 7.0, 7.0, 7.0 }, Column(cells, "C", 3));
            // A destination that does not contain the source is refused.
            Assert.Throws<ArgumentException>(() => cells["A1:A2"].AutoFill(cells["B5:B9"], AutoFillType.FillSeries));
        }

        [Fact]
        public void DataSeriesStepsUpToTheStopValue()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["A1"].Value = 2.0;
            cells["B1"].Value = 1.0;

            // The series goes 2, 5, 8 in steps of 3. The next value, 11, is past the stop of 10,
            // so A4:A6 stay empty.
            cells["A1:A6"].DataSeries(true, DataSeriesType.DataSeriesLinear, DataSeriesDate.Day, 3.0, 10.0, false);
            cells["B1:B4"].DataSeries(true, DataSeriesType.Growth, DataSeriesDate.Day, 2.0, 100.0, false);

            Assert.Equal(new object[] { 2.0, 5.0, 8.0, null, null, null }, Column(cells, "A", 6));
            Assert.Equal(new object[] { 1.0, 2.0, 4.0, 8.0 }, Column(cells, "B", 4));
            cells["C1"].Value = 45000.0;
            // A step of one month adds 31 days and then 30 from this start.
            cells["C1:C3"].DataSeries(true, DataSeriesType.Chronological, DataSeriesDate.Month, 1.0, 1e9, false);
            Assert.Equal(new object[] { 45000.0, 45031.0, 45061.0 }, Column(cells, "C", 3));
            // A range of more than one area is refused.
            Assert.Throws<InvalidOperationException>(() => cells["A1,C1"].DataSeries(true, DataSeriesType.DataSeriesLinear, DataSeriesDate.Day, 1.0, 5.0, false));
        }

        [Fact]
        public void DataSeriesAlongRowsSkipsAFullRowAndFillsTheNext()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["A1:C1"].Value = new object[,] { { 1.0, 2.0, 3.0 } };
            cells["A2:B2"].Value = new object[,] { { 2.0, 4.0 } };

            // C2 becomes 6, not 5, so with trend on the step comes from the row's values 2 and 4
            // rather than the 1.0 that is passed.
            cells["A1:C2"].DataSeries(false, DataSeriesType.DataSeriesLinear, DataSeriesDate.Day, 1.0, 100.0, true);

            Assert.Equal(6.0, cells["C2"].Value);
        }

        [Fact]
        public void InsertAndDeleteShiftCellsAndTheirReferences()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            for (int row = 0; row < 4; row++)
                cells[row, 0].Value = row + 1.0;
            cells["C1"].Formula = "=SUM(A1:A4)";

            // Inserting the row gives 1, null, 2, 3, 4. Shifting A1:A2 down then adds two more
            // empty cells above.
            cells["A2"].EntireRow.Insert();
            cells["A1:A2"].Insert(InsertShiftDirection.Down);
            Assert.Equal(new object[] { null, null, 1.0, null, 2.0, 3.0, 4.0 }, Column(cells, "A", 7));
            // The sum's range grows with both inserts, from A1:A4 to A3:A7.
            Assert.Equal("=SUM(A3:A7)", cells["C1"].Formula);

            // Deleting the two empty cells and then the empty row brings the column back to 1, 2,
            // 3, 4, and the sum's range shrinks to match.
            cells["A1:A2"].Delete(DeleteShiftDirection.Up);
            cells["2:2"].Delete();
            Assert.Equal(new object[] { 1.0, 2.0, 3.0, 4.0, null }, Column(cells, "A", 5));
            Assert.Equal("=SUM(A1:A4)", cells["C1"].Formula);
            // A block with no shift direction given cannot be inserted.
            Assert.Throws<InvalidOperationException>(() => cells["A1:B2"].Insert());
        }

        [Fact]
        public void ShiftingPartOfARowMovesTextsAndAreaReferences()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["A1"].Value = "t";
            cells["B1"].Value = 2.0;
            cells["C1"].Value = "u";
            cells["A2"].Formula = "=SUM(A1:C1)";

            cells["A1:B1"].Insert(InsertShiftDirection.Right);
            cells["A5:C5"].Value = "new";
            Assert.Equal(new object[] { null, null, "t", 2.0, "u" }, new[] { cells["A1"].Value, cells["B1"].Value, cells["C1"].Value, cells["D1"].Value, cells["E1"].Value });
            // The reference moves with the shifted cells. Text is ignored by SUM, so the result is
            // 2.
            Assert.Equal("=SUM(C1:E1)", cells["A2"].Formula);
            Assert.Equal(2.0, cells["A2"].Value);

            // C1, where "t" now sits, is deleted, so the summed range shrinks to the shifted
            // D1:E1, which becomes A1:B1.
            cells["A1:C1"].Delete(DeleteShiftDirection.Left);
            cells["A6:C6"].Value = "newer";
            Assert.Equal(new object[] { 2.0, "u", null }, new[] { cells["A1"].Value, cells["B1"].Value, cells["C1"].Value });
            Assert.Equal("=SUM(A1:B1)", cells["A2"].Formula);
        }

        [Fact]
        public void ClearRemovesContentsFormatsOrBoth()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["A1:C1"].Value = 5.0;
            cells["A1:C1"].NumberFormat = "0.00";

            cells["A1"].ClearContents();
            cells["B1"].ClearFormats();
            cells["C1"].Clear();

            Assert.Null(cells["A1"].Value);
            Assert.Equal("0.00", cells["A1"].NumberFormat);
            Assert.Equal(5.0, cells["B1"].Value);
            Assert.Equal("General", cells["B1"].NumberFormat);
            Assert.Null(cells["C1"].Value);
            Assert.Equal("General", cells["C1"].NumberFormat);
            // Protecting with a null password still locks the sheet's cells.
            cells.Worksheet.Protect(null);
            Assert.Throws<InvalidOperationException>(() => cells["B1"].ClearContents());
            // The refused clear must leave the value unchanged.
            Assert.Equal(5.0, cells["B1"].Value);
        }
    }
}
