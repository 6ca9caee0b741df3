using SpreadsheetGear;
using System;
using Xunit;

namespace Spreadsheet.Tests.Calc
{
    public class OperatorTests
    {
        public OperatorTests()
        {
            LicensedState.Ensure();
        }

        [Fact]
        public void NowInAProductIsCalculatedAgainByCalculate()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IRange cell = workbook.Worksheets[0].Cells["A1"];
            cell.Formula = "=NOW()*86400";
            double first = (double)cell.Value;
            System.Threading.Thread.Sleep(20);
            workbook.WorkbookSet.Calculate();
            Assert.True((double)cell.Value > first);
        }
    }
}
