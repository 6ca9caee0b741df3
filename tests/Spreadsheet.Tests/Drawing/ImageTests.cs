using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using System.Drawing;
using Xunit;
using Image = SpreadsheetGear.Drawing.Image;

namespace Spreadsheet.Tests.Drawing
{
    public class ImageTests
    {
        public ImageTests()
        {
            LicensedState.Ensure();
        }

        // Counts the pixels of a bitmap, or of rows top to bottom, near the given colour.
        internal static int Count(Bitmap bitmap, System.Drawing.Color color, int top = 0, int bottom = int.MaxValue)
        {
            int count = 0;
            for (int y = top; y < System.Math.Min(bottom, bitmap.Height); y++)
                for (int x = 0; x < bitmap.Width; x++)
                {
                    System.Drawing.Color p = bitmap.GetPixel(x, y);
                    if (System.Math.Abs(p.R - color.R) < 40 && System.Math.Abs(p.G - color.G) < 40 && System.Math.Abs(p.B - color.B) < 40)
                        count++;
                }
            return count;
        }

        [Fact]
        public void ARangeIsDrawnWithItsFillBordersAndValues()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            IRange cells = sheet.Cells;
            cells["A1"].Interior.Color = SpreadsheetGear.Color.FromArgb(255, 0, 0);
            cells["A1:B1"].Borders[BordersIndex.EdgeBottom].LineStyle = LineStyle.Continuous;
            cells["A1:B1"].Borders[BordersIndex.EdgeBottom].Color = SpreadsheetGear.Color.FromArgb(0, 0, 255);
            cells["A2"].Value = "WWWW";
            sheet.WindowInfo.DisplayGridlines = false;

            using (Bitmap bitmap = new Image(cells["A1:B2"]).GetBitmap())
            {
                Size size = new Image(cells["A1:B2"]).GetSize();
                Assert.Equal(size, bitmap.Size);
                int cellPixels = (bitmap.Width / 2) * (bitmap.Height / 2);
                Assert.InRange(Count(bitmap, System.Drawing.Color.Red), cellPixels * 8 / 10, cellPixels * 12 / 10);
                Assert.InRange(Count(bitmap, System.Drawing.Color.Blue), bitmap.Width - 2, bitmap.Width + 2);
                Assert.True(Count(bitmap, System.Drawing.Color.Black) > 10);
                Assert.Equal(System.Drawing.Color.White.ToArgb(), bitmap.GetPixel(bitmap.Width * 3 / 4, 1).ToArgb());
            }
        }

        [Fact]
        public void GridlinesAreDrawnOnlyWhenTheSheetShowsThem()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            int withGrid, without;
            using (Bitmap bitmap = new Image(sheet.Cells["A1:C3"]).GetBitmap())
                withGrid = Count(bitmap, System.Drawing.Color.White);
            sheet.WindowInfo.DisplayGridlines = false;
            using (Bitmap bitmap = new Image(sheet.Cells["A1:C3"]).GetBitmap())
            {
                without = Count(bitmap, System.Drawing.Color.White);
                Assert.Equal(bitmap.Width * bitmap.Height, without);
            }
            Assert.True(withGrid < without);
        }

        [Fact]
        public void AShapeIsDrawnWithItsFill()
        {
            IShape oval = Factory.GetWorkbook().Worksheets[0].Shapes.AddShape(AutoShapeType.Oval, 10, 10, 60, 60);
            oval.Fill.ForeColor.RGB = SpreadsheetGear.Color.FromArgb(0, 160, 0);

            using (Bitmap bitmap = new Image(oval).GetBitmap())
            {
                Assert.InRange(bitmap.Width, 78, 84);
                System.Drawing.Color centre = bitmap.GetPixel(bitmap.Width / 2, bitmap.Height / 2);
                Assert.Equal(System.Drawing.Color.FromArgb(0, 160, 0).ToArgb(), centre.ToArgb());
                Assert.NotEqual(centre.ToArgb(), bitmap.GetPixel(2, 2).ToArgb());
            }
        }
    }
}
