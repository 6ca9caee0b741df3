using SpreadsheetGear;
using System;
using Xunit;

namespace Spreadsheet.Tests.Core
{
    public class NavigationTests
    {
        public NavigationTests()
        {
            LicensedState.Ensure();
        }

        [Fact]
        public void EndStopsAtTheEdgeOfABlockAndUsedRangeCoversTheData()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            IRange cells = sheet.Cells;
            // Integer indexes are zero-based, so rows 1 to 4 fill B2:B5.
            for (int row = 1; row <= 4; row++)
                cells[row, 1].Value = row;
            cells["B9"].Value = "end";
            cells["E3"].Value = 1;

            // Inside a block, EndDown stops at its last cell. From there it jumps to the next
            // filled cell, and after the last one it goes to row 1048576.
            Assert.Equal("$B$5", cells["B2"].EndDown.Address);
            Assert.Equal("$B$9", cells["B5"].EndDown.Address);
            Assert.Equal("$B$1048576", cells["B9"].EndDown.Address);
            Assert.Equal("$B$2", cells["B4"].EndUp.Address);
            Assert.Equal("$E$3", cells["B3"].EndRight.Address);
            Assert.Equal("$A$3", cells["B3"].EndLeft.Address);
            // The used range is the box around all data, empty cells inside it included.
            Assert.Equal("$B$2:$E$9", sheet.UsedRange.Address);
        }

        [Fact]
        public void OffsetUnionIntersectAndAreas()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            IRange cells = sheet.Cells;

            Assert.Equal("$C$4:$D$5", cells["A1:B2"].Offset(3, 2).Address);
            IRange union = cells["A1:B2"].Union(cells["D4"]);
            Assert.Equal("$A$1:$B$2,$D$4", union.Address);
            Assert.Equal(2, union.AreaCount);
            Assert.Equal("$D$4", union.Areas[1].Address);
            // CellCount counts every area: 4 + 1 = 5.
            Assert.Equal(5L, union.CellCount);
            Assert.Equal("$B$2:$C$3", cells["A1:C3"].Intersect(cells["B2:D4"]).Address);
            // Disjoint ranges, and ranges on different sheets, intersect to null rather than to an
            // empty range.
            Assert.Null(cells["A1"].Intersect(cells["B2"]));
            Assert.Null(cells["A1"].Intersect(sheet.Workbook.Worksheets.Add().Cells["A1"]));
            Assert.Equal("$A$1,$C$3", cells["A1,C3"].Address);
            // Offsetting column A one column to the left throws.
            Assert.Throws<InvalidOperationException>(() => cells["A1:B2"].Union(cells["C3"]).Offset(0, -1));
        }
    }
}
