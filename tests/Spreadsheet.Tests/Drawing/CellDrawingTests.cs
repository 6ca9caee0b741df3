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
            sheet.WindowInfo.DisplayGridlines = false;
            sheet.Cells["F2:H3"].MergeCells = true;
            sheet.Cells["F2"].Value = "Merged";
            sheet.Cells["F2"].HorizontalAlignment = HAlign.Center;

            using (Bitmap bitmap = new Image(sheet.Cells["F2:H3"]).GetBitmap())
            {
                int third = bitmap.Width / 3;
                Assert.True(View.ViewHost.Dark(bitmap, new Rectangle(third, 0, third, bitmap.Height)) > 40);
                Assert.Equal(0, View.ViewHost.Dark(bitmap, new Rectangle(0, 0, third - 5, bitmap.Height)));
            }
        }
    }
}
