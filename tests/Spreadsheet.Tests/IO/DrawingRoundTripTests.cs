using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Shapes;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Spreadsheet.Tests.IO
{
    /// <summary>
    /// Round trips through .xlsx and .xls and reads drawings back in the order they were added.
    /// </summary>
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
            // The picture file is deleted before saving, so the saved image has to come from the
            // workbook's own copy rather than from this path.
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

            // Reopening in the same workbook set makes the read-back a second workbook beside the
            // one that was built.
            IShapes read = workbook.WorkbookSet.Workbooks.OpenFromMemory(workbook.SaveToMemory(format)).Worksheets[0].Shapes;

            Assert.Equal(4, read.Count);
            Assert.Equal(new[] { ShapeType.Chart, ShapeType.AutoShape, ShapeType.TextBox, ShapeType.Picture }, new[] { read[0].Type, read[1].Type, read[2].Type, read[3].Type });
            Assert.Equal(ChartType.LineMarkers, read[0].Chart.ChartType);
            Assert.Equal(1, read[0].Chart.SeriesCollection.Count);
            // B1 holds text, so the single series takes only B2:B4 as its values.
            Assert.Equal("=Sheet1!$B$2:$B$4", read[0].Chart.SeriesCollection[0].Values);
            Assert.Equal(AutoShapeType.Oval, read[1].AutoShapeType);
            Assert.Equal("boxed", read[2].TextFrame.Characters.Text);
        }

        [Fact]
        public void MembersOfAGroupAreReadAsShapesPlacedThroughTheGroup()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            workbook.Worksheets[0].Shapes.AddShape(AutoShapeType.Oval, 10, 20, 40, 30);
            workbook.Worksheets[0].Shapes.AddShape(AutoShapeType.Rectangle, 60, 50, 40, 30);
            var file = new MemoryStream();
            byte[] saved = workbook.SaveToMemory(FileFormat.OpenXMLWorkbook);
            file.Write(saved, 0, saved.Length);
            // Update mode lets the drawing part be rewritten in place. leaveOpen keeps the
            // MemoryStream usable, and the archive must be disposed before ToArray so the
            // rewritten zip is complete.
            using (var zip = new ZipArchive(file, ZipArchiveMode.Update, true))
            using (Stream part = zip.GetEntry("xl/drawings/drawing1.xml").Open())
            {
                // One anchor from the oval's corner to the rectangle's holds a group of both, whose
                // child space is the sheet's in EMU doubled.
                XNamespace xdr = "http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing", a = "http://schemas.openxmlformats.org/drawingml/2006/main";
                XDocument drawing = XDocument.Load(part);
                XElement[] anchors = drawing.Root.Elements().ToArray();
                XElement[] members = anchors.Select(anchor => anchor.Element(xdr + "sp")).ToArray();
                // Each member's off and ext are doubled into the group's child space. The oval's
                // left of 10 pt, for example, is 127000 EMU on the sheet and 254000 in the group.
                foreach (XAttribute value in members.SelectMany(m => m.Descendants()).Where(e => e.Name == a + "off" || e.Name == a + "ext").SelectMany(e => e.Attributes()))
                    value.Value = (long.Parse(value.Value) * 2).ToString();
                // The child space starts at the oval's corner doubled, (10, 20) pt becoming (20,
                // 40). It spans the 90 by 60 pt box from the oval to the rectangle's far corner,
                // doubled to 180 by 120. The rectangle's child offset (120, 100) then maps back to
                // (120 - 20) / 2 + 10 = 60 and (100 - 40) / 2 + 20 = 50.
                XElement transform = new XElement(a + "xfrm", new XElement(a + "chOff", new XAttribute("x", 20 * 12700), new XAttribute("y", 40 * 12700)), new XElement(a + "chExt", new XAttribute("cx", 180 * 12700), new XAttribute("cy", 120 * 12700)));
                // The members still have parents at this point, so the group receives copies. The
                // original oval goes with the replaced element, and the original rectangle goes
                // with the second anchor.
                members[0].ReplaceWith(new XElement(xdr + "grpSp", new XElement(xdr + "nvGrpSpPr"), new XElement(xdr + "grpSpPr", transform), members));
                // Taking the second anchor's end makes the one remaining anchor cover both shapes.
                anchors[0].Element(xdr + "to").ReplaceWith(anchors[1].Element(xdr + "to"));
                anchors[1].Remove();
                // The part is emptied first so that no bytes of the old text are left after the
                // new document.
                part.SetLength(0);
                drawing.Save(part);
            }

            IShapes read = workbook.WorkbookSet.Workbooks.OpenFromMemory(file.ToArray()).Worksheets[0].Shapes;

            Assert.Equal(2, read.Count);
            Assert.Equal(new[] { AutoShapeType.Oval, AutoShapeType.Rectangle }, new[] { read[0].AutoShapeType, read[1].AutoShapeType });
            // Positions are compared in whole points after the group's child space is mapped back
            // to the sheet.
            Assert.Equal(new[] { 10.0, 20.0, 40.0, 60.0, 50.0, 40.0 }, new[] { read[0].Left, read[0].Top, read[0].Width, read[1].Left, read[1].Top, read[1].Width }.Select(x => Math.Round(x)));
        }
    }
}
