using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using Xunit;

namespace Spreadsheet.Tests.Drawing
{
    public class ShapePlacementTests
    {
        public ShapePlacementTests()
        {
            LicensedState.Ensure();
        }

        [Fact]
        public void ShapesFollowRowHeightsAndHiddenColumnsByTheirPlacement()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            IWorksheetWindowInfo info = sheet.WindowInfo;
            IShape[] shapes = new IShape[3];
            for (int i = 0; i < 3; i++)
                shapes[i] = sheet.Shapes.AddShape(AutoShapeType.Rectangle, info.ColumnToPoints(2 * i + 1), info.RowToPoints(2), 40, info.RowToPoints(4) - info.RowToPoints(2));
            sheet.Shapes.GetShapeRange(new[] { shapes[0] }).Placement = Placement.MoveAndSize;
            sheet.Shapes.GetShapeRange(new[] { shapes[1] }).Placement = Placement.Move;
            sheet.Shapes.GetShapeRange(new[] { shapes[2] }).Placement = Placement.FreeFloating;
            double top = shapes[0].Top, height = shapes[0].Height, left = shapes[2].Left;

            // Rows 1 to 4 grow to 30 points, and hiding column A shifts every later column left.
            sheet.Cells["A1:A4"].RowHeight = 30;
            sheet.Cells["A1"].EntireColumn.Hidden = true;

            Assert.Equal(info.RowToPoints(2), shapes[0].Top, 6);
            // A MoveAndSize shape spans its two rows, 2 × 30 = 60 points.
            Assert.Equal(60, shapes[0].Height, 6);
            // A Move shape follows its row's new top but keeps its height.
            Assert.Equal(info.RowToPoints(2), shapes[1].Top, 6);
            Assert.Equal(height, shapes[1].Height, 6);
            // A FreeFloating shape keeps its position and size.
            Assert.Equal(top, shapes[2].Top, 6);
            Assert.Equal(height, shapes[2].Height, 6);
            Assert.Equal(left, shapes[2].Left, 6);
            Assert.Equal(40, shapes[2].Width, 6);
        }
    }
}
