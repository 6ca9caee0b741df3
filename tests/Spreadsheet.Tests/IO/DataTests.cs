/*
 * Checks moving data between System.Data tables and worksheet ranges. CopyFromDataTable writes a
 * DataTable into cells, GetDataTable reads a range back, and GetDataSet reads the whole workbook.
 * Every test starts from the small table that Table builds and varies SetDataFlags and
 * GetDataFlags to cover headers, column types, formatted text and row insertion.
 */
using SpreadsheetGear;
using SpreadsheetGear.Data;
using System;
using System.Data;
using Xunit;

namespace Spreadsheet.Tests.IO
{
    public class DataTests
    {
        public DataTests()
        {
            LicensedState.Ensure();
        }

        /// <summary>
        /// Builds a new table on each call, so a test can clone or change it without affecting
        /// another test. It has string, double and bool columns and two rows.
        /// </summary>
        private static DataTable Table()
        {
            DataTable table = new DataTable("People");
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Age", typeof(double));
            table.Columns.Add("Member", typeof(bool));
            table.Rows.Add("Ann", 31.0, true);
            table.Rows.Add("Bob", 45.0, false);
            return table;
        }

        [Fact]
        public void TableCopiedIntoARangeAndReadBackKeepsHeadersTypesAndValues()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            // With no flags set, the headers land in row 2 starting at B and the data in rows 3
            // and 4, so Bob's Age is at C4 and his Member value at D4.
            sheet.Cells["B2"].CopyFromDataTable(Table(), (SetDataFlags)0);

            Assert.Equal("Name", sheet.Cells["B2"].Value);
            Assert.Equal(45.0, sheet.Cells["C4"].Value);
            Assert.Equal(false, sheet.Cells["D4"].Value);
            // B2:D4 covers the header row and both data rows. Without flags, the first row gives
            // the column names and the cells give the column types, so Age reads back as double.
            DataTable read = sheet.Cells["B2:D4"].GetDataTable(GetDataFlags.None);
            Assert.Equal(new[] { "Name", "Age", "Member" }, new[] { read.Columns[0].ColumnName, read.Columns[1].ColumnName, read.Columns[2].ColumnName });
            Assert.Equal(typeof(double), read.Columns[1].DataType);
            Assert.Equal(2, read.Rows.Count);
            Assert.Equal("Bob", read.Rows[1][0]);
            Assert.Equal(31.0, read.Rows[0][1]);
        }

        [Fact]
        public void FlagsLeaveOutHeadersAndTypesOrGiveFormattedText()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            // NoColumnHeaders puts Ann's row in row 1, and AllText writes each value as text, so
            // Age 31.0 lands in B1 as the string 31.
            sheet.Cells["A1"].CopyFromDataTable(Table(), SetDataFlags.NoColumnHeaders | SetDataFlags.AllText);
            sheet.Cells["E1"].Value = 0.5;
            sheet.Cells["E1"].NumberFormat = "0%";

            Assert.Equal("31", sheet.Cells["B1"].Value);
            // With NoColumnHeaders, E1 alone is one data row. NoColumnTypes makes its column
            // string, so 0.5 comes back as plain text, while FormattedText gives the 0% display,
            // 50%.
            DataTable untyped = sheet.Cells["E1"].GetDataTable(GetDataFlags.NoColumnHeaders | GetDataFlags.NoColumnTypes);
            Assert.Equal(typeof(string), untyped.Columns[0].DataType);
            Assert.Equal("0.5", untyped.Rows[0][0]);
            Assert.Equal("50%", sheet.Cells["E1"].GetDataTable(GetDataFlags.NoColumnHeaders | GetDataFlags.FormattedText).Rows[0][0]);
        }

        [Fact]
        public void InsertCellsNeedsATemplateOfHeaderAndTwoRows()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            // A1:C2 gives only the header and one template row, so it is refused. A1:C3 gives the
            // header and two template rows and is accepted.
            Assert.Throws<InvalidOperationException>(() => cells["A1:C2"].CopyFromDataTable(Table(), SetDataFlags.InsertCells));
            cells["A5"].Value = "below";
            cells["A1:C3"].CopyFromDataTable(Table(), SetDataFlags.InsertCells);
            // The two data rows fill the two template rows, and the test expects A5 not to move.
            Assert.Equal("Bob", cells["A3"].Value);
            Assert.Equal("below", cells["A5"].Value);
        }

        [Fact]
        public void InsertCellsWithAnEmptyTableDeletesBothTemplateRows()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["A2:A3"].Value = "template";
            cells["A4"].Value = "below";
            // Clone copies the columns but no rows, so the table is empty. Both template rows are
            // removed, the header stays in A1, and the cell from A4 moves up to A2.
            cells["A1:C3"].CopyFromDataTable(Table().Clone(), SetDataFlags.InsertCells);
            Assert.Equal("Name", cells["A1"].Value);
            Assert.Equal("below", cells["A2"].Value);
        }

        [Fact]
        public void WorkbookDataSetHasATablePerSheet()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            workbook.Worksheets[0].Cells["A1"].CopyFromDataTable(Table(), (SetDataFlags)0);
            // The second sheet needs content of its own to show up as a table with rows.
            workbook.Worksheets.Add().Cells["A1:A2"].Value = "x";

            DataSet set = workbook.GetDataSet(GetDataFlags.None);

            Assert.Equal(2, set.Tables.Count);
            Assert.Equal("Sheet1", set.Tables[0].TableName);
            Assert.Equal("Ann", set.Tables[0].Rows[0]["Name"]);
            // The second sheet's first x is taken as the header, which leaves one data row.
            Assert.Single(set.Tables[1].Rows);
        }
    }
}
