using SpreadsheetGear;
using SpreadsheetGear.Charts;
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
        public void ChartsShapesTextBoxesAndPicturesSurvive(FileFormat format)
        {
            string picture = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var bitmap = new System.Drawing.Bitmap(4, 4))
                bitmap.Save(picture, System.Drawing.Imaging.ImageFormat.Png);
            IWorkbook workbook = Factory.GetWorkbook();
            IWorksheet sheet = workbook.Worksheets[0];
            sheet.Cells["B1"].Value = "sales";
            sheet.Cells["B2:B4"].Value = 2;
            IShapes shapes = sheet.Shapes;
            IChart chart = shapes.AddChart(100, 10, 200, 150).Chart;
            chart.SetSourceData(sheet.Cells["B1:B4"], RowCol.Columns);
            chart.ChartType = ChartType.LineMarkers;
            shapes.AddShape(AutoShapeType.Oval, 10, 200, 50, 30);
            shapes.AddTextBox(10, 100, 50, 30).TextFrame.Characters.Text = "boxed";
            shapes.AddPicture(picture, 80, 200, 20, 20);
            File.Delete(picture);

            IShapes read = workbook.WorkbookSet.Workbooks.OpenFromMemory(workbook.SaveToMemory(format)).Worksheets[0].Shapes;

            Assert.Equal(4, read.Count);
            Assert.Equal(new[] { ShapeType.Chart, ShapeType.AutoShape, ShapeType.TextBox, ShapeType.Picture }, new[] { read[0].Type, read[1].Type, read[2].Type, read[3].Type });
            Assert.Equal(ChartType.LineMarkers, read[0].Chart.ChartType);
            Assert.Equal(1, read[0].Chart.SeriesCollection.Count);
            Assert.Equal("=Sheet1!$B$2:$B$4", read[0].Chart.SeriesCollection[0].Values);
            Assert.Equal(AutoShapeType.Oval, read[1].AutoShapeType);
            Assert.Equal("boxed", read[2].TextFrame.Characters.Text);
        }
    }
}
