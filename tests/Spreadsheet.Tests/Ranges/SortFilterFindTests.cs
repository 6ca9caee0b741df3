using SpreadsheetGear;
using System;
using Xunit;

namespace Spreadsheet.Tests.Ranges
{
    public class SortFilterFindTests
    {
        public SortFilterFindTests()
        {
            LicensedState.Ensure();
        }

        private static IRange Table(params object[] rows)
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            for (int i = 0; i < rows.Length; i += 2)
            {
                cells[i / 2, 0].Value = rows[i];
                cells[i / 2, 1].Value = rows[i + 1];
            }
            return cells;
        }

        private static bool[] Visible(IRange cells, int rows)
        {
            bool[] visible = new bool[rows];
            for (int row = 0; row < rows; row++)
                visible[row] = cells[row, 0].EntireRow.RowHeight > 0;
            return visible;
        }

        [Fact]
        public void SortOrdersRowsByKeysKeepingEachRowTogether()
        {
            IRange cells = Table("b", 2.0, "a", 3.0, "b", 1.0, "a", 4.0);

            cells["A1:B4"].Sort(SortOrientation.Rows, false, new SortKey(0, SortOrder.Ascending, SortDataOption.Normal), new SortKey(1, SortOrder.Descending, SortDataOption.Normal));

            Assert.Equal(new object[] { "a", 4.0, "a", 3.0, "b", 2.0, "b", 1.0 }, new[] { cells["A1"].Value, cells["B1"].Value, cells["A2"].Value, cells["B2"].Value, cells["A3"].Value, cells["B3"].Value, cells["A4"].Value, cells["B4"].Value });
            Assert.Throws<ArgumentOutOfRangeException>(() => cells["A1:B4"].Sort(SortOrientation.Rows, false, new SortKey(2, SortOrder.Ascending, SortDataOption.Normal)));
        }

        [Fact]
        public void SortPutsNumbersBeforeTextsAndLogicalsAndKeepsTheTexts()
        {
            IRange cells = Table("pear", "x", 10.0, null, true, "y", "apple", null, 2.0, "z");

            cells["A1:B5"].Sort(SortOrientation.Rows, false, new SortKey(0, SortOrder.Ascending, SortDataOption.Normal));
            cells["D1:F1"].Value = new object[,] { { "c", 1.0, "b" } };
            cells["D1:F1"].Sort(SortOrientation.Columns, false, new SortKey(0, SortOrder.Descending, SortDataOption.Normal));
            cells["A9:F9"].Value = "other";

            Assert.Equal(new object[] { 2.0, 10.0, "apple", "pear", true }, new[] { cells["A1"].Value, cells["A2"].Value, cells["A3"].Value, cells["A4"].Value, cells["A5"].Value });
            Assert.Equal(new object[] { "z", null, null, "x", "y" }, new[] { cells["B1"].Value, cells["B2"].Value, cells["B3"].Value, cells["B4"].Value, cells["B5"].Value });
            Assert.Equal(new object[] { "c", "b", 1.0 }, new[] { cells["D1"].Value, cells["E1"].Value, cells["F1"].Value });
        }

        /// <summary>Text as numbers places "10" and "2" among the numbers; Normal keeps texts after numbers.</summary>
        [Fact]
        public void SortDataOptionsDoWhatTheirNamesSay()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["A1:B4"].Formula = "'10";
            cells["A2:B2"].Value = 9.0;
            cells["A3:B3"].Formula = "'2";
            cells["A4:B4"].Value = 1.0;

            cells["A1:A4"].Sort(SortOrientation.Rows, false, new SortKey(0, SortOrder.Ascending, SortDataOption.TextAsNumbers));
            cells["B1:B4"].Sort(SortOrientation.Rows, false, new SortKey(0, SortOrder.Ascending, SortDataOption.Normal));

            Assert.Equal(new object[] { 1.0, "2", 9.0, "10" }, new[] { cells["A1"].Value, cells["A2"].Value, cells["A3"].Value, cells["A4"].Value });
            Assert.Equal(new object[] { 1.0, 9.0, "10", "2" }, new[] { cells["B1"].Value, cells["B2"].Value, cells["B3"].Value, cells["B4"].Value });
        }

        [Fact]
        public void SortedFormulasShowTheirOwnValues()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["E1"].Value = 5.0;
            cells["F1"].Formula = "=E1";
            cells["A1:A3"].Value = new object[,] { { 1.0 }, { 2.0 }, { 3.0 } };
            cells["B1:B3"].Value = new object[,] { { "=$F$1*1" }, { "=$F$1*2" }, { "=$E$1*3" } };

            cells["A1:B3"].Sort(SortOrientation.Rows, false, new SortKey(0, SortOrder.Descending, SortDataOption.Normal));
            Assert.Equal(new object[] { 15.0, 10.0, 5.0 }, new[] { cells["B1"].Value, cells["B2"].Value, cells["B3"].Value });
        }

        [Fact]
        public void AutoFilterHidesRowsThatFailTheCriteriaUntilShowAllData()
        {
            IRange cells = Table("Name", "Score", "x", 10.0, "y", 30.0, "z", 20.0, "y", 5.0);
            IWorksheet sheet = cells.Worksheet;

            cells["A1:B5"].AutoFilter(1, ">=20", AutoFilterOperator.And, null, true);
            cells["A1:B5"].AutoFilter(0, new[] { "y" }, AutoFilterOperator.Values, null, true);

            Assert.True(sheet.AutoFilter.Filters[1].On);
            Assert.Equal(">=20", sheet.AutoFilter.Filters[1].Criteria1);
            Assert.Equal(new[] { true, false, true, false, false }, Visible(cells, 5));
            Assert.Throws<ArgumentOutOfRangeException>(() => cells["A1:B5"].AutoFilter(2, "x", AutoFilterOperator.Values, null, true));

            sheet.AutoFilter.ShowAllData();
            Assert.False(sheet.AutoFilter.Filters[0].On);
            Assert.Equal(new[] { true, true, true, true, true }, Visible(cells, 5));
        }

        [Fact]
        public void FindLocatesMatchesInOrderAndReplaceCountsChanges()
        {
            IRange cells = Table("apple pie", "Apple", "pear", "=\"app\"&\"le\"");

            IRange first = cells.Find("apple", null, FindLookIn.Values, LookAt.Whole, SearchOrder.ByRows, SearchDirection.Next, false);
            IRange next = cells.Find("apple", first, FindLookIn.Values, LookAt.Whole, SearchOrder.ByRows, SearchDirection.Next, false);
            IRange inFormula = cells.Find("app\"", null, FindLookIn.Formulas, LookAt.Part, SearchOrder.ByColumns, SearchDirection.Next, true);

            Assert.Equal("$B$1", first.Address);
            Assert.Equal("$B$2", next.Address);
            Assert.Equal("$B$2", inFormula.Address);
            Assert.Null(cells.Find("PIE", null, FindLookIn.Values, LookAt.Part, SearchOrder.ByRows, SearchDirection.Next, true));
            Assert.Throws<ArgumentException>(() => cells["A1:A2"].Find("pear", cells["B1"], FindLookIn.Values, LookAt.Whole, SearchOrder.ByRows, SearchDirection.Next, false));

            Assert.Equal(4, cells["A1:A2"].Replace("p", "b", LookAt.Part, SearchOrder.ByRows, true));
            Assert.Equal(new object[] { "abble bie", "Apple", "bear" }, new[] { cells["A1"].Value, cells["B1"].Value, cells["A2"].Value });
        }

        /// <summary>A search that ends before it starts leaves the calc engine's result levels as they were.</summary>
        [Fact]
        public void FindAndReplaceThatSearchNothingReleaseTheirResultWriters()
        {
            IRange cells = Table("h", 1.0, "x", 2.0, "x", 3.0);
            cells["A1:A3"].AutoFilter(0, "y", AutoFilterOperator.Or, null, true);
            CalcEngine.EvalContext context = ((Worksheet2)cells.Worksheet).workbookSet.calcEngine.Context;
            int levels = context.State.SlotIndex;

            Assert.Null(cells.Find("", null, FindLookIn.Values, LookAt.Part, SearchOrder.ByRows, SearchDirection.Next, false));
            Assert.Equal(0, cells.Replace(null, "b", LookAt.Part, SearchOrder.ByRows, false));
            Assert.Null(cells["A2:A3"].Find("x", null, FindLookIn.Values, LookAt.Part, SearchOrder.ByRows, SearchDirection.Previous, false));

            Assert.Equal(levels, context.State.SlotIndex);
        }
    }
}
