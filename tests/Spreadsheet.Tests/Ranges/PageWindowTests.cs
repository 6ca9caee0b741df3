using SpreadsheetGear;
using System;
using Xunit;

namespace Spreadsheet.Tests.Ranges
{
    public class PageWindowTests
    {
        public PageWindowTests()
        {
            LicensedState.Ensure();
        }

        [Fact]
        public void PageSetupKeepsLayoutHeadersAndPrintArea()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            IPageSetup setup = sheet.PageSetup;
            setup.Orientation = PageOrientation.Landscape;
            setup.PaperSize = PaperSize.A4;
            setup.TopMargin = 54.0;
            setup.CenterHeader = "Page &P";
            setup.PrintArea = "A1:D20";
            setup.PrintTitleRows = "$1:$2";
            setup.PrintTitleColumns = "A:B";

            Assert.Equal(PageOrientation.Landscape, sheet.PageSetup.Orientation);
            Assert.Equal(PaperSize.A4, setup.PaperSize);
            Assert.Equal(54.0, setup.TopMargin, 6);
            Assert.Equal("Page &P", setup.CenterHeader);
            // The print area reads back in absolute form.
            Assert.Equal("$A$1:$D$20", setup.PrintArea);
            // "A:B" is normalised to "$A:$B", while rows given already absolute stay as they are.
            Assert.Equal(new[] { "$1:$2", "$A:$B" }, new[] { setup.PrintTitleRows, setup.PrintTitleColumns });
            // Text that does not parse as a range throws instead of being stored.
            Assert.Throws<ArgumentException>(() => setup.PrintArea = "not a range");

            // An empty string and null both clear a setting, and both read back as "". Clearing
            // rows leaves the title columns in place.
            setup.PrintArea = "";
            setup.PrintTitleRows = null;
            Assert.Equal(new[] { "", "", "$A:$B" }, new[] { setup.PrintArea, setup.PrintTitleRows, setup.PrintTitleColumns });
        }

        [Fact]
        public void PageBreaksAreAddedAtRowsAndColumnsAndDeleted()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            sheet.HPageBreaks.Add(sheet.Cells["B20"]);
            IHPageBreak first = sheet.HPageBreaks.Add(sheet.Cells["A10"]);
            sheet.VPageBreaks.Add(sheet.Cells["E3"]);

            Assert.Equal(2, sheet.HPageBreaks.Count);
            // Breaks are kept sorted by row whatever order they were added in. Rows count from
            // zero, so A10 gives 9 and B20 gives 19. The column of the cell plays no part.
            Assert.Equal(new[] { 9, 19 }, new[] { sheet.HPageBreaks[0].Location.Row, sheet.HPageBreaks[1].Location.Row });
            // E3 gives zero-based column 4.
            Assert.Equal(4, sheet.VPageBreaks[0].Location.Column);
            Assert.Throws<IndexOutOfRangeException>(() => sheet.VPageBreaks[1]);

            first.Delete();
            Assert.Equal(1, sheet.HPageBreaks.Count);
            Assert.Equal(19, sheet.HPageBreaks[0].Location.Row);
        }

        [Fact]
        public void WindowInfoFreezesSplitsScrollsAndZooms()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            IWorksheetWindowInfo info = sheet.WindowInfo;
            info.SetSelection(sheet.Cells["C4"], sheet.Cells["C4"], 0);

            info.FreezePanes = true;
            Assert.True(info.FreezePanes);
            // Freezing at active cell C4 fixes the 3 rows above it and the 2 columns to its left,
            // which makes 4 panes.
            Assert.Equal(new[] { 3, 2, 4 }, new[] { info.SplitRows, info.SplitColumns, info.Panes.Count });

            info.FreezePanes = false;
            Assert.Equal(1, info.Panes.Count);
            // Setting SplitRows alone gives a movable split, not a freeze: 2 panes and no column
            // split.
            info.SplitRows = 5;
            Assert.False(info.FreezePanes);
            Assert.Equal(new[] { 5, 0, 2 }, new[] { info.SplitRows, info.SplitColumns, info.Panes.Count });

            info.ScrollColumn = 3;
            info.Zoom = 150;
            Assert.Equal(3, info.ScrollColumn);
            Assert.Equal(150, info.Zoom);
            Assert.Equal("$C$4", info.ActiveCell.Address);
            // Zoom outside the allowed range throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => info.Zoom = 5);
            // The active cell has to lie inside the selection; C4 is outside A1:B2.
            Assert.Throws<ArgumentOutOfRangeException>(() => info.SetSelection(sheet.Cells["A1:B2"], sheet.Cells["C4"], 0));
        }
    }
}
