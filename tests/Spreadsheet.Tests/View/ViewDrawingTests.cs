using SpreadsheetGear;
using System.Drawing;
using Xunit;

namespace Spreadsheet.Tests.View
{
    public class ViewDrawingTests
    {
        public ViewDrawingTests()
        {
            LicensedState.Ensure();
        }

        // The length of the run of pixels of the colour at p, down (vertical) or across.
        private static int Run(Bitmap bitmap, Point p, bool vertical)
        {
            int argb = bitmap.GetPixel(p.X, p.Y).ToArgb(), n = 0;
            // Only 60 pixels either side of p are looked at, so a run never exceeds 120, and
            // matching pixels count even past a gap.
            for (int i = (vertical ? p.Y : p.X) - 60; i < (vertical ? p.Y : p.X) + 60; i++)
                if (i >= 0 && (vertical ? bitmap.GetPixel(p.X, i) : bitmap.GetPixel(i, p.Y)).ToArgb() == argb)
                    n++;
            return n;
        }

        [Fact]
        public void AZoomedSheetDrawsItsCellsAtTheZoomInEveryPane()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IWorksheet sheet = workbook.Worksheets[0];
            sheet.Cells["A2,C2"].Interior.Color = SpreadsheetGear.Color.FromArgb(255, 0, 0);
            sheet.WindowInfo.Zoom = 120;
            // With one row and one column frozen, A2 lies in the frozen column's pane and C2 in
            // the scrolling pane.
            sheet.WindowInfo.SplitColumns = 1;
            sheet.WindowInfo.SplitRows = 1;
            sheet.WindowInfo.FreezePanes = true;
            using (var view = new ViewHost(workbook))
            {
                Bitmap bitmap = view.Draw();
                Point a = view.At("A2"), c = view.At("C2");
                int height = view.At("A3").Y - a.Y, width = view.At("D2").X - c.X;
                // The red run must match the zoomed row height or column width taken from the
                // view, give or take one pixel for grid lines.
                Assert.InRange(Run(bitmap, a, true), height - 1, height + 1);
                Assert.InRange(Run(bitmap, c, true), height - 1, height + 1);
                Assert.InRange(Run(bitmap, c, false), width - 1, width + 1);
            }
        }

        [Fact]
        public void TheTabBarDrawsItsFourNavigationArrows()
        {
            using (var view = new ViewHost(Factory.GetWorkbook()))
            {
                Bitmap bitmap = view.Draw();
                // The four buttons, about 14 pixels wide each, sit left of the first tab under the sheet.
                for (int i = 0; i < 4; i++)
                    Assert.True(ViewHost.Dark(bitmap, new Rectangle(i * 14, bitmap.Height - 20, 14, 20)) > 5, "button " + i);
            }
        }
    }
}
