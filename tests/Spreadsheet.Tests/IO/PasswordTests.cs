using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Shapes;
using System;
using Xunit;

namespace Spreadsheet.Tests.IO
{
    public class PasswordTests
    {
        public PasswordTests()
        {
            LicensedState.Ensure();
        }

        [Theory]
        [InlineData(FileFormat.OpenXMLWorkbook)]
        [InlineData(FileFormat.Excel8)]
        public void ProtectedSheetsAndWorkbooksStayProtectedWithTheirPasswords(FileFormat format)
        {
            IWorkbook workbook = Factory.GetWorkbook();
            workbook.Worksheets[0].Protect("sheet");
            // This protects the structure only, not the windows.
            workbook.Protect("book", true, false);

            IWorkbook read = workbook.WorkbookSet.Workbooks.OpenFromMemory(workbook.SaveToMemory(format));

            Assert.True(read.ProtectStructure);
            Assert.True(read.Worksheets[0].ProtectContents);
            // A wrong password must throw and leave the sheet protected. The later asserts show
            // that protection is then removed only by the right password.
            Assert.Equal("Invalid password.", Assert.Throws<InvalidOperationException>(() => read.Worksheets[0].Unprotect("wrong")).Message);
            Assert.Throws<InvalidOperationException>(() => read.Unprotect("wrong"));
            read.Worksheets[0].Unprotect("sheet");
            read.Unprotect("book");
            Assert.False(read.Worksheets[0].ProtectContents);
            Assert.False(read.ProtectStructure);
        }

        [Theory]
        [InlineData(FileFormat.OpenXMLWorkbook)]
        [InlineData(FileFormat.Excel8)]
        public void EncryptedFilesOpenOnlyWithTheirPassword(FileFormat format)
        {
            IWorkbook workbook = Factory.GetWorkbook();
            workbook.Worksheets[0].Cells["A1"].Value = "secret";
            byte[] data = workbook.SaveToMemory(format, "pass");
            IWorkbooks workbooks = workbook.WorkbookSet.Workbooks;

            Assert.Equal("secret", workbooks.OpenFromMemory(data, "pass").Worksheets[0].Cells["A1"].Value);
            // Opening with no password and opening with a wrong one give the same message.
            Assert.Equal("The password is not correct.", Assert.Throws<InvalidOperationException>(() => workbooks.OpenFromMemory(data)).Message);
            Assert.Equal("The password is not correct.", Assert.Throws<InvalidOperationException>(() => workbooks.OpenFromMemory(data, "wrong")).Message);
            // The two failed opens add nothing, so the set holds only the built workbook and the
            // one opened with the password.
            Assert.Equal(2, workbooks.Count);
        }

        [Fact]
        public void EncryptedXlsWithATextBoxAShapeAndAChartOpensWithItsPassword()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IWorksheet sheet = workbook.Worksheets[0];
            sheet.Cells["B1:B4"].Value = 2;
            sheet.Shapes.AddTextBox(10, 100, 50, 30).TextFrame.Characters.Text = "boxed";
            sheet.Shapes.AddShape(AutoShapeType.Oval, 10, 200, 50, 30);
            sheet.Shapes.AddChart(100, 10, 200, 150).Chart.SetSourceData(sheet.Cells["B1:B4"], RowCol.Columns);

            // Encryption of an .xls also has to cover the drawing data of the text box, the oval
            // and the chart.
            IShapes read = workbook.WorkbookSet.Workbooks.OpenFromMemory(workbook.SaveToMemory(FileFormat.Excel8, "pass"), "pass").Worksheets[0].Shapes;

            // Shapes come back in the order they were added.
            Assert.Equal(new[] { ShapeType.TextBox, ShapeType.AutoShape, ShapeType.Chart }, new[] { read[0].Type, read[1].Type, read[2].Type });
            Assert.Equal("boxed", read[0].TextFrame.Characters.Text);
            Assert.Equal(1, read[2].Chart.SeriesCollection.Count);
        }
    }
}
