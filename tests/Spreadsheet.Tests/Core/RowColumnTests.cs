/*
 * Tests row and column layout on fresh worksheets: heights, widths, hiding, AutoFit over plain and
 * rich text, merged areas, the current region, and outline grouping collapsed level by level. Each
 * test builds its own workbook and checks both the values that result and the operations that are
 * refused.
 */
using SpreadsheetGear;
using System;
using Xunit;

namespace Spreadsheet.Tests.Core
{
    public class RowColumnTests
    {
        public RowColumnTests()
        {
            LicensedState.Ensure();
        }

        [Fact]
        public void HeightsWidthsAndHiding()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            IRange cells = sheet.Cells;
            // Row 9 is never changed, so its height serves as the default row height for the other
            // checks.
            double standardHeight = cells["A9"].RowHeight;
            // "2:3" addresses whole rows 2 and 3.
            cells["2:3"].RowHeight = 30;
            cells["B:C"].ColumnWidth = 20;
            cells["A5"].EntireRow.Hidden = true;
            cells["E1"].EntireColumn.Hidden = true;

            Assert.Equal(30.0, cells["A2"].RowHeight);
            Assert.Equal(30.0, cells["3:3"].RowHeight);
            Assert.Equal(standardHeight, cells["A4"].RowHeight);
            Assert.Equal(20.0, cells["C1"].ColumnWidth);
            Assert.Equal(sheet.StandardWidth, cells["D1"].ColumnWidth);
            // Hidden rows and columns report a size of 0.
            Assert.Equal(0.0, cells["A5"].RowHeight);
            Assert.Equal(0.0, cells["E1"].ColumnWidth);
            cells["5:5"].EntireRow.Hidden = false;
            // Unhiding restores the standard height, not 0.
            Assert.Equal(standardHeight, cells["A5"].RowHeight);
            // A width of 300 is outside the allowed range.
            Assert.Throws<ArgumentOutOfRangeException>(() => cells["A1"].ColumnWidth = 300);
            // Hidden can only be set on ranges of whole rows or columns. A1:B2 is neither, so it
            // throws.
            Assert.Throws<InvalidOperationException>(() => cells["A1:B2"].Hidden = true);
        }

        [Fact]
        public void AutoFitSizesColumnsToTheirWidestText()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["A1"].Value = "a rather long piece of text";
            cells["A2"].Value = "short";
            cells["B1"].Value = "x";
            cells["C1"].Value = "Line one";
            cells["C1"].Font.Size = 36;
            // Column D is untouched, so it gives the standard width.
            double standard = cells["D1"].ColumnWidth;
            cells["A:B"].EntireColumn.AutoFit();
            // Row 1 holds the 36 pt text in C1, so after AutoFit it is taller than row 2.
            cells["1:1"].EntireRow.AutoFit();

            Assert.True(cells["A1"].ColumnWidth > standard);
            // A single "x" fits in less than the standard width, so AutoFit narrows column B as
            // well as widening column A.
            Assert.True(cells["B1"].ColumnWidth < standard);
            Assert.True(cells["A1"].RowHeight > cells["A2"].RowHeight);
        }

        [Fact]
        public void AutoFitRowFitsTheLargestRichTextRun()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["A1"].Value = "small BIG";
            // Counting from zero, start 6 with length 3 covers "BIG" in "small BIG".
            cells["A1"].GetCharacters(6, 3).Font.Size = 24;
            cells["A2"].Value = "BIG";
            cells["A2"].Font.Size = 24;
            cells["A1:A2"].Rows.AutoFit();

            // The row fits the 24 pt run: the line height of that font, without the padding a
            // cell's own font gets.
            Assert.InRange(cells["A1"].RowHeight, cells["A2"].RowHeight - 2, cells["A2"].RowHeight);
        }

        [Fact]
        public void AutoFitStackedTextFitsEachRichTextRun()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["A1"].Value = "aaWW";
            cells["A1"].GetCharacters(2, 2).Font.Size = 40;
            cells["B2"].Value = "WW";
            cells["B2"].Font.Size = 40;
            // Orientation 255 gives the stacked text that the test name refers to.
            cells["A1:B2"].Orientation = 255;
            cells["A:B"].Columns.AutoFit();
            cells["1:2"].Rows.AutoFit();

            // One character per line: as wide as the widest run, as tall as all its lines.
            Assert.Equal(cells["B2"].ColumnWidth, cells["A1"].ColumnWidth);
            // "aaWW" stacks as four lines against the two lines of "WW" in B2, so row 1 comes out
            // taller.
            Assert.True(cells["A1"].RowHeight > cells["B2"].RowHeight);
        }

        [Fact]
        public void MergedCellsFormOneArea()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["B2:C3"].MergeCells = true;
            cells["E1:F1"].MergeCells = true;

            Assert.True(cells["C3"].MergeCells);
            Assert.Equal("$B$2:$C$3", cells["C2"].MergeArea.Address);
            Assert.Equal("$E$1:$F$1", cells["F1"].MergeArea.Address);
            // EntireMergeArea widens B1:E2 to cover every merge it touches: B2:C3 and E1:F1,
            // giving B1:F3.
            Assert.Equal("$B$1:$F$3", cells["B1:E2"].EntireMergeArea.Address);
            Assert.False(cells["D2"].MergeCells);
            // C3:D4 overlaps the existing B2:C3 merge only in part, so it is refused.
            Assert.Throws<InvalidOperationException>(() => cells["C3:D4"].MergeCells = true);

            // The merge is undone through its MergeArea, which covers the whole block.
            cells["B2"].MergeArea.MergeCells = false;
            // Unmerging one cell of E1:F1 is refused; the unmerge must name the whole area.
            Assert.Throws<InvalidOperationException>(() => cells["E1"].MergeCells = false);
            Assert.False(cells["C3"].MergeCells);
            // Once unmerged, a cell's MergeArea is just the cell itself.
            Assert.Equal("$C$3", cells["C3"].MergeArea.Address);
        }

        [Fact]
        public void MergingSeveralAreasMergesEachOne()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["A1:B1"].Merge();
            // Each area is merged on its own, and A1:B2 takes in the earlier A1:B1 merge.
            cells["A1:B2,D1:E2"].Merge();

            Assert.Equal("$A$1:$B$2", cells["B2"].MergeArea.Address);
            Assert.Equal("$D$1:$E$2", cells["D1"].MergeArea.Address);
        }

        [Fact]
        public void MergeAndUnMergeCellsAndReadTheCurrentRegion()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["B2:C3"].Merge();
            Assert.Equal("$B$2:$C$3", cells["C3"].MergeArea.Address);
            cells["C2"].MergeArea.UnMerge();
            Assert.False(cells["B2"].MergeCells);

            cells["B2:C3"].Value = 1.0;
            cells["D4"].Value = 2.0;
            // D4 touches C3 only at a corner, which still joins it to the region, giving B2:D4.
            Assert.Equal("$B$2:$D$4", cells["C2"].CurrentRegion.Address);
            // An empty cell with no filled neighbours is its own current region.
            Assert.Equal("$F$6", cells["F6"].CurrentRegion.Address);
        }

        [Fact]
        public void GroupedRowsAndColumnsCollapseByOutlineLevel()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            IRange cells = sheet.Cells;
            cells["2:5"].EntireRow.Group();
            // Rows 3:4 sit inside the 2:5 group, so they are at outline level 2.
            cells["3:4"].EntireRow.Group();
            cells["B:C"].EntireColumn.Group();

            // Level 1 collapses every group: rows 2 to 5 and column B go to size 0, while row 6,
            // outside the group, stays visible.
            sheet.Outline.ShowLevels(1, 1);
            Assert.Equal(0.0, cells["A2"].RowHeight);
            Assert.Equal(0.0, cells["A4"].RowHeight);
            Assert.Equal(0.0, cells["B1"].ColumnWidth);
            Assert.NotEqual(0.0, cells["A6"].RowHeight);

            // Row level 2 shows the outer group and keeps the inner rows 3:4 collapsed. A column
            // level of 0 leaves the columns as they were, so B stays hidden.
            sheet.Outline.ShowLevels(2, 0);
            Assert.NotEqual(0.0, cells["A2"].RowHeight);
            Assert.Equal(0.0, cells["A3"].RowHeight);
            Assert.Equal(0.0, cells["B1"].ColumnWidth);

            // Ungrouping rows 3:4 leaves them only in the outer group, so level 2 now shows them.
            cells["3:4"].EntireRow.Ungroup();
            sheet.Outline.ShowLevels(2, 2);
            Assert.NotEqual(0.0, cells["A3"].RowHeight);
            Assert.NotEqual(0.0, cells["B1"].ColumnWidth);
            // Group needs whole rows or columns; a block of cells is refused.
            Assert.Throws<InvalidOperationException>(() => cells["A1:B2"].Group());
        }
    }
}
