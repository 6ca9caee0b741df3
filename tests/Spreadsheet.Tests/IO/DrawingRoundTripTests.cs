using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using System;
using System.IO;
using Xunit;

namespace Spreadsheet.Tests.IO
{
    public class DrawingRoundTripTests
    {
        public DrawingRoundTripTests()
        {
            LicensedState.Ensure();
        }

        [Theory]
        [InlineData(FileFormat.OpenXMLWorkbook)]
        [InlineData(FileFormat.Excel8)]
        public void ShapesTextBoxesAndPicturesSurvive(FileFormat format)
        {
            string picture = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var bitmap = new System.Drawing.Bitmap(4, 4))
                bitmap.Save(picture, System.Drawing.Imaging.ImageFormat.Png);
            IWorkbook workbook = Factory.GetWorkbook();
            IShapes shapes = workbook.Worksheets[0].Shapes;
            shapes.AddShape(AutoShapeType.Oval, 10, 200, 50, 30);
            shapes.AddTextBox(10, 100, 50, 30).TextFrame.Characters.Text = "boxed";
            shapes.AddPicture(picture, 80, 200, 20, 20);
            File.Delete(picture);

            IShapes read = workbook.WorkbookSet.Workbooks.OpenFromMemory(workbook.SaveToMemory(format)).Worksheets[0].Shapes;

            Assert.Equal(3, read.Count);
            Assert.Equal(new[] { ShapeType.AutoShape, ShapeType.TextBox, ShapeType.Picture }, new[] { read[0].Type, read[1].Type, read[2].Type });
            Assert.Equal(AutoShapeType.Oval, read[0].AutoShapeType);
            Assert.Equal("boxed", read[1].TextFrame.Characters.Text);
        }
    }
}
