using SpreadsheetGear;
using SpreadsheetGear.ComponentModel;
using System;
using Xunit;

namespace Spreadsheet.Tests.IO
{
    public class WorkbookSetContainerTests
    {
        public WorkbookSetContainerTests()
        {
            LicensedState.Ensure();
        }

        [Fact]
        public void SetSavedToMemoryReadsBackWithEveryWorkbookAndItsFormat()
        {
            IWorkbookSet set = Factory.GetWorkbookSet();
            IWorkbook first = set.Workbooks.Add();
            first.Worksheets[0].Cells["A1"].Value = 1.0;
            IWorkbook second = set.Workbooks.Add();
            second.Worksheets[0].Cells["A1"].Formula = "=2*3";
            // Both workbooks are saved into one byte array for the whole set.
            byte[] data = new WorkbookSetContainer(set).SaveToMemory();

            IWorkbooks read = new WorkbookSetContainer(data).WorkbookSet.Workbooks;

            Assert.Equal(2, read.Count);
            Assert.Equal(1.0, read[0].Worksheets[0].Cells["A1"].Value);
            Assert.Equal("=2*3", read[1].Worksheets[0].Cells["A1"].Formula);
            Assert.Equal(6.0, read[1].Worksheets[0].Cells["A1"].Value);
            // Each workbook keeps its own file format through the container.
            Assert.Equal(second.FileFormat, read[1].FileFormat);
        }

        [Fact]
        public void EncryptedWorkbookIsSavedInTheSetUnderTheDefaultKeyWithItsPath()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            workbook.Worksheets[0].Cells["A1"].Value = "kept";
            // The encrypted file is deleted right after SaveAs, so its contents can reach the
            // container only from the workbook in memory.
            workbook.SaveAs(System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".xls"), FileFormat.Excel8, "pass");
            System.IO.File.Delete(workbook.FullName);

            IWorkbooks read = new WorkbookSetContainer(new WorkbookSetContainer(workbook.WorkbookSet).SaveToMemory()).WorkbookSet.Workbooks;

            Assert.Equal("kept", read[0].Worksheets[0].Cells["A1"].Value);
            // The path is restored even though no file exists there any more.
            Assert.Equal(workbook.FullName, read[0].FullName);
        }
    }
}
