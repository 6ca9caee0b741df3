using SpreadsheetGear;
using System;
using Xunit;

namespace Spreadsheet.Tests.Ranges
{
    public class RulesTests
    {
        public RulesTests()
        {
            LicensedState.Ensure();
        }

        [Fact]
        public void ConditionalFormatsAreAddedModifiedAndDeleted()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            IFormatConditions conditions = cells["B2:C5"].FormatConditions;

            IFormatCondition between = conditions.Add(FormatConditionType.CellValue, FormatConditionOperator.Between, "1", "=$A$1");
            IFormatCondition expression = conditions.Add(FormatConditionType.Expression, 0, "=B2>A2", null);
            expression.Font.Bold = true;
            expression.Interior.Color = Colors.Red;

            Assert.Equal(2, cells["C3"].FormatConditions.Count);
            Assert.True(cells["B2"].FormatConditionsDefined);
            Assert.Equal("=$A$1", between.Formula2);
            Assert.Equal("=C4>B4", cells["C4"].FormatConditions[1].Formula1);
            Assert.True(cells["C4"].FormatConditions[1].Font.Bold);
            Assert.Equal(Colors.Red.ToArgb(), cells["C4"].FormatConditions[1].Interior.Color.ToArgb());

            between.Modify(FormatConditionType.CellValue, FormatConditionOperator.Greater, "10", null);
            Assert.Equal(FormatConditionOperator.Greater, conditions[0].Operator);
            between.Delete();
            Assert.Equal(FormatConditionType.Expression, conditions[0].Type);
            Assert.Equal(1, conditions.Count);
            Assert.Throws<InvalidOperationException>(() => cells["A1:B2"].FormatConditions[0]);
        }

        [Fact]
        public void EditingOneCellsConditionLeavesTheCellsSharingItAlone()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IRange cells = workbook.Worksheets[0].Cells;
            cells["A1:B1"].FormatConditions.Add(FormatConditionType.Expression, 0, "=TRUE", null).Font.Color = Colors.Red;
            cells["A1:B1"].FormatConditions.Add(FormatConditionType.Expression, 0, "=FALSE", null).Font.Color = Colors.Blue;
            cells["A1"].FormatConditions[0].Modify(FormatConditionType.Expression, 0, "=1>0", null);
            cells["A1"].FormatConditions[0].Font.Color = Colors.Green;

            Assert.Equal("=TRUE", cells["B1"].FormatConditions[0].Formula1);
            Assert.Equal(Colors.Red.ToArgb(), cells["B1"].FormatConditions[0].Font.Color.ToArgb());
            IRange read = workbook.WorkbookSet.Workbooks.OpenFromMemory(workbook.SaveToMemory(FileFormat.OpenXMLWorkbook)).Worksheets[0].Cells;
            Assert.Equal(Colors.Green.ToArgb(), read["A1"].FormatConditions[0].Font.Color.ToArgb());
            Assert.Equal(Colors.Blue.ToArgb(), read["A1"].FormatConditions[1].Font.Color.ToArgb());
            Assert.Equal(Colors.Red.ToArgb(), read["B1"].FormatConditions[0].Font.Color.ToArgb());
        }

        [Fact]
        public void ValidationRulesCheckTheValuesOfTheirCells()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            IValidation whole = cells["A1:A3"].Validation;
            whole.Add(ValidationType.WholeNumber, ValidationAlertStyle.Stop, ValidationOperator.Between, "1", "10");
            whole.ErrorMessage = "1 to 10";
            cells["B1"].Validation.Add(ValidationType.List, ValidationAlertStyle.Information, ValidationOperator.Default, "red,green", null);
            cells["A1"].Value = 5.0;
            cells["A2"].Value = 7.0;
            cells["B1"].Value = "green";

            Assert.True(cells["A1:A3"].HasValidation);
            Assert.Equal(ValidationType.WholeNumber, cells["A2"].Validation.Type);
            Assert.Equal("10", cells["A3"].Validation.Formula2);
            Assert.Equal("1 to 10", cells["A3"].Validation.ErrorMessage);
            Assert.True(whole.Value);
            Assert.True(cells["B1"].Validation.Value);
            cells["A2"].Value = 11.0;
            cells["B1"].Value = "blue";
            Assert.False(whole.Value);
            Assert.False(cells["B1"].Validation.Value);
            Assert.Throws<InvalidOperationException>(() => cells["A2"].Validation.Add(ValidationType.Decimal, ValidationAlertStyle.Stop, ValidationOperator.Greater, "0", null));

            cells["A1:A2"].Validation.Delete();
            Assert.False(cells["A1"].HasValidation);
            Assert.True(cells["A3"].HasValidation);
        }
    }
}
