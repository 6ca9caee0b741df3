using SpreadsheetGear;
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
            workbook.Protect("book", true, false);

            IWorkbook read = workbook.WorkbookSet.Workbooks.OpenFromMemory(workbook.SaveToMemory(format));

            Assert.True(read.ProtectStructure);
            Assert.True(read.Worksheets[0].ProtectContents);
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
            Assert.Equal("The password is not correct.", Assert.Throws<InvalidOperationException>(() => workbooks.OpenFromMemory(data)).Message);
            Assert.Equal("The password is not correct.", Assert.Throws<InvalidOperationException>(() => workbooks.OpenFromMemory(data, "wrong")).Message);
            Assert.Equal(2, workbooks.Count);
        }
    }
}
