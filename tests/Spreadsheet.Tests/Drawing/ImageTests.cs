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
                // A1 is a quarter of the A1:B2 image, and its red fill is allowed to be 20% off
                // that area.
                int cellPixels = (bitmap.Width / 2) * (bitmap.Height / 2);
                Assert.InRange(Count(bitmap, System.Drawing.Color.Red), cellPixels * 8 / 10, cellPixels * 12 / 10);
                // The bottom border of A1:B1 is one line across the full width, so its pixel count
                // is about the bitmap width, give or take 2.
                Assert.InRange(Count(bitmap, System.Drawing.Color.Blue), bitmap.Width - 2, bitmap.Width + 2);
                // The only black comes from the text "WWWW" in A2.
                Assert.True(Count(bitmap, System.Drawing.Color.Black) > 10);
                // This point is in B1, which has no fill and no gridlines, so it must be white.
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
                // With gridlines off, empty cells draw nothing, so every pixel is white.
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
                // At 96 pixels per inch, 60 points is 60 * 96 / 72 = 80 pixels. The range leaves
                // room for the outline.
                Assert.InRange(bitmap.Width, 78, 84);
                System.Drawing.Color centre = bitmap.GetPixel(bitmap.Width / 2, bitmap.Height / 2);
                Assert.Equal(System.Drawing.Color.FromArgb(0, 160, 0).ToArgb(), centre.ToArgb());
                // The corner of the bounding box lies outside the oval, so it must not have the
                // fill colour.
                Assert.NotEqual(centre.ToArgb(), bitmap.GetPixel(2, 2).ToArgb());
            }
        }

        [Fact]
        public void ARangeImageShowsTheShapesOverItsCells()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            IWorksheetWindowInfo info = sheet.WindowInfo;
            // Column and row indexes count from zero, so the rectangle covers C2:D5.
            IShape rect = sheet.Shapes.AddShape(AutoShapeType.Rectangle, info.ColumnToPoints(2), info.RowToPoints(1), info.ColumnToPoints(4) - info.ColumnToPoints(2), info.RowToPoints(5) - info.RowToPoints(1));
            rect.Fill.ForeColor.RGB = SpreadsheetGear.Color.FromArgb(0, 160, 0);

            using (Bitmap bitmap = new Image(sheet.Cells["A1:F8"]).GetBitmap())
            {
                // Points become pixels at 96 per inch: 72 points is 96 pixels. The image starts at
                // A1, so sheet points match image points.
                int x = (int)(info.ColumnToPoints(3) * 96 / 72), y = (int)(info.RowToPoints(3) * 96 / 72);
                Assert.Equal(System.Drawing.Color.FromArgb(0, 160, 0).ToArgb(), bitmap.GetPixel(x, y).ToArgb());
                // Row index 6 is below the rectangle and column index 5 is to its right, so
                // neither point may be green.
                Assert.NotEqual(System.Drawing.Color.FromArgb(0, 160, 0).ToArgb(), bitmap.GetPixel(x, (int)(info.RowToPoints(6) * 96 / 72)).ToArgb());
                Assert.NotEqual(System.Drawing.Color.FromArgb(0, 160, 0).ToArgb(), bitmap.GetPixel((int)(info.ColumnToPoints(5) * 96 / 72), y).ToArgb());
            }
        }

        [Fact]
        public void ZoomScalesTheImageAndItsTextAndDrawNeedsTheExactSize()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            sheet.Cells["A1"].Value = "WWW";
            int text;
            using (Bitmap bitmap = new Image(sheet.Cells["A1:C4"]).GetBitmap())
                text = Count(bitmap, System.Drawing.Color.Black);
            Size normal = new Image(sheet.Cells["A1:C4"]).GetSize();
            sheet.WindowInfo.Zoom = 200;
            Size zoomed = new Image(sheet.Cells["A1:C4"]).GetSize();
            using (Bitmap bitmap = new Image(sheet.Cells["A1:C4"]).GetBitmap())
                Assert.InRange(Count(bitmap, System.Drawing.Color.Black), text * 3, text * 8);

            // At 200% zoom both dimensions roughly double; 1.9 to 2.2 times allows for rounding.
            Assert.InRange(zoomed.Width, normal.Width * 19 / 10, normal.Width * 22 / 10);
            Assert.InRange(zoomed.Height, normal.Height * 19 / 10, normal.Height * 22 / 10);
            using (Bitmap bitmap = new Bitmap(10, 10))
            using (Graphics graphics = Graphics.FromImage(bitmap))
                Assert.Throws<System.ArgumentOutOfRangeException>(() => new Image(sheet.Cells["A1:C4"]).Draw(graphics, new Rectangle(0, 0, 10, 10)));
        }

        [Fact]
        public void GradientAndHiddenFillsAndHiddenShapes()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            IShape gradient = sheet.Shapes.AddShape(AutoShapeType.Rectangle, 0, 0, 90, 60);
            // GradientStyle names only Mixed so far: 6 is the left-to-right linear style.
            gradient.Fill.TwoColorGradient((GradientStyle)6);
            gradient.Fill.ForeColor.RGB = SpreadsheetGear.Color.FromArgb(255, 0, 0);
            gradient.Fill.BackColor.RGB = SpreadsheetGear.Color.FromArgb(0, 0, 255);
            IShape empty = sheet.Shapes.AddShape(AutoShapeType.Rectangle, 0, 100, 60, 60);
            empty.Fill.Visible = false;
            empty.Line.ForeColor.RGB = SpreadsheetGear.Color.FromArgb(0, 0, 0);

            Assert.Equal(FillType.Gradient, gradient.Fill.Type);
            using (Bitmap bitmap = new Image(gradient).GetBitmap())
            {
                // The samples are taken 6 pixels in from each end at mid height: the left sample
                // must be near the red fore colour and the right one mostly blue.
                System.Drawing.Color left = bitmap.GetPixel(6, bitmap.Height / 2), right = bitmap.GetPixel(bitmap.Width - 7, bitmap.Height / 2);
                Assert.True(left.R > 200 && left.B < 60, left.ToString());
                Assert.True(right.B > 2 * right.R && right.G < 20, right.ToString());
            }
            using (Bitmap bitmap = new Image(empty).GetBitmap())
            {
                // With its fill hidden, the middle of the shape is white, but its black line is
                // still drawn at the top edge.
                Assert.Equal(System.Drawing.Color.White.ToArgb(), bitmap.GetPixel(bitmap.Width / 2, bitmap.Height / 2).ToArgb());
                Assert.Equal(System.Drawing.Color.Black.ToArgb(), bitmap.GetPixel(bitmap.Width / 2, 1).ToArgb());
            }
            empty.Visible = false;
            gradient.Visible = false;
            // Once hidden, neither shape's colours may appear in the range image.
            using (Bitmap bitmap = new Image(sheet.Cells["A1:E12"]).GetBitmap())
                Assert.Equal(0, Count(bitmap, System.Drawing.Color.Red) + Count(bitmap, System.Drawing.Color.Black));
        }

        [Fact]
        public void TextBoxesCommentsAndLinesAreDrawn()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            IShape box = sheet.Shapes.AddTextBox(0, 0, 120, 40);
            box.TextFrame.Characters.Text = "Hello box";
            IShape note = sheet.Cells["D3"].AddComment("Comment text").Shape;
            IShape line = sheet.Shapes.AddLine(0, 0, 60, 30);
            line.Line.ForeColor.RGB = SpreadsheetGear.Color.FromArgb(255, 0, 0);
            line.Line.Weight = 2;

            using (Bitmap bitmap = new Image(box).GetBitmap())
                Assert.True(Count(bitmap, System.Drawing.Color.Black, 2, bitmap.Height / 2) > 40);
            using (Bitmap bitmap = new Image(note).GetBitmap())
                Assert.True(Count(bitmap, System.Drawing.Color.Black, 2, bitmap.Height / 2) > 40);
            using (Bitmap bitmap = new Image(line).GetBitmap())
            {
                // The line runs from (0, 0) to (60, 30), so the middle pixel lies on it and the
                // top-right corner does not.
                Assert.Equal(System.Drawing.Color.Red.ToArgb(), bitmap.GetPixel(bitmap.Width / 2, bitmap.Height / 2).ToArgb());
                Assert.Equal(System.Drawing.Color.White.ToArgb(), bitmap.GetPixel(bitmap.Width - 3, 2).ToArgb());
            }
        }

        [Fact]
        public void AShownCommentIsDrawnWhenCommentsPrintInPlace()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            sheet.WindowInfo.DisplayGridlines = false;
            sheet.Cells["B3"].AddComment("Shown note").Shape.Visible = true;
            sheet.Cells["B8"].AddComment("Hidden note");
            using (Bitmap bitmap = new Image(sheet.Cells["A1:F12"]).GetBitmap())
                Assert.Equal(bitmap.Width * bitmap.Height, Count(bitmap, System.Drawing.Color.White));
            sheet.PageSetup.PrintComments = PrintLocation.InPlace;

            using (Bitmap bitmap = new Image(sheet.Cells["A1:F12"]).GetBitmap())
            {
                // The top of row index 5 lies below B3's comment. From 20 pixels lower down, where
                // B8's hidden comment would be, no black is allowed.
                int top = (int)(sheet.WindowInfo.RowToPoints(5) * 96 / 72);
                Assert.True(Count(bitmap, System.Drawing.Color.Black, 0, top) > 100);
                Assert.Equal(0, Count(bitmap, System.Drawing.Color.Black, top + 20, bitmap.Height));
            }
        }

        // Counts dark pixels left and right of the middle of a one-cell image.
        private static int[] DarkHalves(IRange cell)
        {
            using (Bitmap bitmap = new Image(cell).GetBitmap())
                return new[] { CountDark(bitmap, 0, bitmap.Width / 2), CountDark(bitmap, bitmap.Width / 2, bitmap.Width) };
        }

        private static int CountDark(Bitmap bitmap, int left, int right)
        {
            int count = 0;
            for (int y = 0; y < bitmap.Height; y++)
                for (int x = left; x < right; x++)
                    if (bitmap.GetPixel(x, y).GetBrightness() < 0.4f)
                        count++;
            return count;
        }

        [Fact]
        public void NumbersAlignRightTextLeftAndAlignmentAndBoldChangeThat()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            sheet.WindowInfo.DisplayGridlines = false;
            IRange cells = sheet.Cells;
            cells["A1"].Value = 7;
            cells["A2"].Value = "x";
            cells["A3"].Value = "x";
            cells["A3"].HorizontalAlignment = HAlign.Right;
            cells["A4"].Value = "x";
            cells["A4"].Font.Bold = true;

            int[] number = DarkHalves(cells["A1"]), text = DarkHalves(cells["A2"]), right = DarkHalves(cells["A3"]), bold = DarkHalves(cells["A4"]);
            // Numbers sit at the right and text at the left. Right-aligned text moves to the right
            // half, and bold text draws more dark pixels than plain text.
            Assert.True(number[0] == 0 && number[1] > 5);
            Assert.True(text[0] > 5 && text[1] == 0);
            Assert.True(right[0] == 0 && right[1] > 5);
            Assert.True(bold[0] > text[0]);
        }
    }
}
