using SpreadsheetGear;
using System;
using Xunit;

namespace Spreadsheet.Tests.Core
{
    public class DisplayTextTests
    {
        public DisplayTextTests()
        {
            LicensedState.Ensure();
        }

        [Fact]
        public void TextShowsTheValueThroughItsNumberFormat()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["A1"].Value = 1234.5678;
            cells["A1"].NumberFormat = "0.00";
            cells["A2"].Value = 45000;
            cells["A2"].NumberFormat = "yyyy-mm-dd";

            // Text is the value shown through its format, while Value keeps full precision.
            Assert.Equal("1234.57", cells["A1"].Text);
            Assert.Equal("0.00", cells["A1"].NumberFormat);
            Assert.Equal(1234.5678, cells["A1"].Value);
            // Serial number 45000 shows as 2023-03-15.
            Assert.Equal("2023-03-15", cells["A2"].Text);
            // A format with an unclosed quote throws, and the previous format stays.
            Assert.Throws<ArgumentException>(() => cells["A1"].NumberFormat = "0.0\"");
            Assert.Equal("0.00", cells["A1"].NumberFormat);
        }

        [Fact]
        public void SectionsGroupingPercentAndGeneral()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["A1"].Value = -1234567.891;
            cells["A1"].NumberFormat = "#,##0.00;(#,##0.00)";
            cells["A2"].Value = 0.256;
            cells["A2"].NumberFormat = "0%";
            cells["A3"].Value = 1.0 / 3;
            cells["A4"].Value = 123456789012345678.0;
            cells["A5"].Value = false;
            cells["A6"].Value = ValueError.Div0;

            // The second section formats negatives, and its parentheses replace the minus sign.
            Assert.Equal("(1,234,567.89)", cells["A1"].Text);
            // 0.256 rounds to 26%.
            Assert.Equal("26%", cells["A2"].Text);
            Assert.Equal("General", cells["A3"].NumberFormat);
            // General shows 1/3 with nine decimals and shows large numbers in exponent form with
            // six significant digits.
            Assert.Equal("0.333333333", cells["A3"].Text);
            Assert.Equal("1.23457E+17", cells["A4"].Text);
            Assert.Equal("FALSE", cells["A5"].Text);
            Assert.Equal("#DIV/0!", cells["A6"].Text);
        }

        [Fact]
        public void ADateTimeIsStoredAsASerialNumberWithADateFormat()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["A1"].Value = new DateTime(2024, 2, 29);
            cells["A2"].Value = new DateTime(2024, 2, 29, 13, 30, 0);

            // A DateTime is stored as a serial number, 45351 for 2024-02-29. A date alone gets
            // m/d/yyyy, and one with a time also gets h:mm in 24-hour form.
            Assert.Equal(45351.0, cells["A1"].Value);
            Assert.Equal("2/29/2024", cells["A1"].Text);
            Assert.Equal("m/d/yyyy h:mm", cells["A2"].NumberFormat);
            Assert.Equal("2/29/2024 13:30", cells["A2"].Text);
        }
    }
}
