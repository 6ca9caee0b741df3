using SpreadsheetGear;
using System.Drawing;
using Xunit;
using Image = SpreadsheetGear.Drawing.Image;

namespace Spreadsheet.Tests.Drawing
{
    public class CellDrawingTests
    {
        public CellDrawingTests()
        {
            LicensedState.Ensure();
        }

        [Fact]
        public void MergedTextIsCentredInItsBlock()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            // With gridlines off, only the text can produce dark pixels.
            sheet.WindowInfo.DisplayGridlines = false;
            sheet.Cells["F2:H3"].MergeCells = true;
            sheet.Cells["F2"].Value = "Merged";
            sheet.Cells["F2"].HorizontalAlignment = HAlign.Center;

            using (Bitmap bitmap = new Image(sheet.Cells["F2:H3"]).GetBitmap())
            {
                // F2:H3 spans three columns of equal default width, so centred text falls in the
                // middle third. The left third, minus 5 pixels, must stay empty.
                int third = bitmap.Width / 3;
                Assert.True(View.ViewHost.Dark(bitmap, new Rectangle(third, 0, third, bitmap.Height)) > 40);
                Assert.Equal(0, View.ViewHost.Dark(bitmap, new Rectangle(0, 0, third - 5, bitmap.Height)));
            }
        }

        [Fact]
        public void RichTextRunsAreDrawnInTheirOwnColours()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            sheet.Cells["B2"].Value = "Red Blue";
            // Characters 0 to 3 are "Red" and characters 4 to 8 are "Blue". In the text box,
            // "Green" is 0 to 5 and "Magenta" is 6 to 13.
            sheet.Cells["B2"].GetCharacters(0, 3).Font.Color = SpreadsheetGear.Color.FromArgb(255, 0, 0);
            sheet.Cells["B2"].GetCharacters(0, 3).Font.Bold = true;
            sheet.Cells["B2"].GetCharacters(4, 4).Font.Color = SpreadsheetGear.Color.FromArgb(0, 0, 255);
            sheet.Cells["B2"].GetCharacters(4, 4).Font.Italic = true;
            SpreadsheetGear.Shapes.IShape box = sheet.Shapes.AddTextBox(0, 0, 150, 40);
            box.TextFrame.Characters.Text = "Green Magenta";
            box.TextFrame.GetCharacters(0, 5).Font.Color = SpreadsheetGear.Color.FromArgb(0, 160, 0);
            box.TextFrame.GetCharacters(6, 7).Font.Color = SpreadsheetGear.Color.FromArgb(255, 0, 255);

            using (Bitmap cell = new Image(sheet.Cells["B2"]).GetBitmap())
            using (Bitmap text = new Image(box).GetBitmap())
            {
                // A threshold above 20 pixels leaves room for anti-aliased glyph edges.
                Assert.True(ImageTests.Count(cell, System.Drawing.Color.Red) > 20);
                Assert.True(ImageTests.Count(cell, System.Drawing.Color.Blue) > 20);
                Assert.True(ImageTests.Count(text, System.Drawing.Color.FromArgb(0, 160, 0)) > 20);
                Assert.True(ImageTests.Count(text, System.Drawing.Color.Magenta) > 20);
            }
        }
    }
}
