using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using System.Drawing;
using Xunit;

namespace Spreadsheet.Tests.View
{
    public class DisplayTests
    {
        public DisplayTests()
        {
            LicensedState.Ensure();
        }

        /// <summary>
        /// A 60 by 14 box centred on a cell point, big enough to hold its text.
        /// </summary>
        private static Rectangle Around(Point p) => new Rectangle(p.X - 30, p.Y - 7, 60, 14);

        [Fact]
        public void FrozenRowsStayWhileTheSheetScrolls()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IWorksheet sheet = workbook.Worksheets[0];
            // Wide dark text gives dark pixels that show where a row is drawn.
            sheet.Cells["A1:A2"].Value = "WWWW";
            sheet.WindowInfo.SplitRows = 1;
            sheet.WindowInfo.FreezePanes = true;
            using (var view = new ViewHost(workbook))
            {
                Rectangle a1 = Around(view.At("A1")), a2 = Around(view.At("A2"));
                // One wheel notch down scrolls the lower pane. The frozen row 1 keeps its text,
                // and row 2 scrolls out of sight.
                view.Wheel(-120);
                Bitmap scrolled = view.Draw();
                Assert.True(ViewHost.Dark(scrolled, a1) > 20);
                Assert.Equal(0, ViewHost.Dark(scrolled, a2));
                Assert.Equal(4, view.Locked(() => view.Sheet.WindowInfo.Panes[1].ScrollRow));
            }
        }

        [Fact]
        public void ASplitSheetShowsTheSplitBarBetweenItsPanes()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            workbook.Worksheets[0].WindowInfo.SplitRows = 3;
            using (var view = new ViewHost(workbook))
            {
                Bitmap bitmap = view.Draw();
                // The bar lies right below row 3, where row 4 would start without a split.
                int between = view.At("A3").Y + (view.At("A3").Y - view.At("A2").Y) * 2 / 3, inside = view.At("A2").Y + 4;
                // The bar is a band across the sheet where a row would show white cells between gridlines.
                Assert.True(NotWhite(bitmap, new Rectangle(100, between - 2, 400, 5)) > 1500);
                // A line inside row 2 shows almost nothing but white.
                Assert.True(NotWhite(bitmap, new Rectangle(100, inside, 400, 1)) < 20);
            }
        }

        [Fact]
        public void AZoomedSheetShowsLargerCells()
        {
            using (var view = new ViewHost(Factory.GetWorkbook()))
            {
                // The width of column A in pixels at the default zoom.
                int width = view.At("B1").X - view.At("A1").X;
                view.Locked(() => view.Sheet.WindowInfo.Zoom = 200);
                view.Settle();
                // Widths follow the zoomed font, so they grow about, not exactly, twofold.
                Assert.InRange(view.At("B1").X - view.At("A1").X, width * 9 / 5, width * 11 / 5);
            }
        }

        [Fact]
        public void GroupedRowsShowTheOutlineBar()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            using (var view = new ViewHost(workbook))
            {
                int left = view.At("A1").X;
                view.Locked(() => view.Sheet.Cells["A2:A4"].EntireRow.Group());
                view.Settle();
                // The outline bar takes space on the left and pushes column A right.
                Assert.True(view.At("A1").X > left + 8);
                Bitmap bitmap = view.Draw();
                // The group bracket draws dark pixels in the left 12-pixel strip beside rows 2 to
                // 4.
                Assert.True(ViewHost.Dark(bitmap, new Rectangle(0, view.At("A2").Y, 12, view.At("A5").Y - view.At("A2").Y)) > 5);
                // The collapse button sits beside the summary row below the group; hidden rows take no height.
                view.Click(new Point(9, view.At("A5").Y));
                Assert.Equal(view.At("A2").Y, view.At("A4").Y);
            }
        }

        [Fact]
        public void ShapesAndChartsAreDrawnOnTheSheet()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IWorksheet sheet = workbook.Worksheets[0];
            IShape oval = sheet.Shapes.AddShape(AutoShapeType.Oval, 10, 10, 60, 60);
            oval.Fill.ForeColor.RGB = SpreadsheetGear.Color.FromArgb(0, 160, 0);
            sheet.Cells["A10:B12"].Value = 3.0;
            sheet.Shapes.AddChart(100, 10, 200, 150).Chart.SetSourceData(sheet.Cells["A10:B12"], SpreadsheetGear.Charts.RowCol.Columns);
            using (var view = new ViewHost(workbook))
            {
                Bitmap bitmap = view.Draw();
                // The oval is about 80 pixels across; the chart's columns take a good part of it.
                Assert.InRange(Count(bitmap, System.Drawing.Color.FromArgb(0, 160, 0)), 3000, 6000);
                // This is the colour of the chart's first series; more than 500 such pixels means
                // its columns were drawn.
                Assert.True(Count(bitmap, System.Drawing.Color.FromArgb(0x4F, 0x81, 0xBD)) > 500);
            }
        }

        /// <summary>
        /// Colours are compared by ARGB because System.Drawing.Color equality also compares
        /// named-colour state. Each call reads pixel by pixel with GetPixel.
        /// </summary>
        private static int NotWhite(Bitmap bitmap, Rectangle r)
        {
            int n = 0;
            for (int y = r.Top; y < r.Bottom; y++)
                for (int x = r.Left; x < r.Right; x++)
                    if (bitmap.GetPixel(x, y).ToArgb() != System.Drawing.Color.White.ToArgb())
                        n++;
            return n;
        }

        private static int Count(Bitmap bitmap, System.Drawing.Color color)
        {
            int n = 0;
            for (int y = 0; y < bitmap.Height; y++)
                for (int x = 0; x < bitmap.Width; x++)
                    if (bitmap.GetPixel(x, y).ToArgb() == color.ToArgb())
                        n++;
            return n;
        }
    }
}
