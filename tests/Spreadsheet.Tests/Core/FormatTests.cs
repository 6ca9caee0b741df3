using SpreadsheetGear;
using System;
using Xunit;

namespace Spreadsheet.Tests.Core
{
    public class FormatTests
    {
        public FormatTests()
        {
            LicensedState.Ensure();
        }

        [Fact]
        public void FontFillBorderAndAlignmentApplyToEveryCellOfTheRange()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            IRange range = cells["B2:C3"];
            range.Font.Bold = true;
            range.Font.Size = 14;
            range.Font.Name = "Arial";
            range.Interior.Color = Color.FromArgb(255, 0, 0);
            range.Borders[BordersIndex.EdgeBottom].LineStyle = LineStyle.Double;
            range.HorizontalAlignment = HAlign.Center;
            range.WrapText = true;
            cells["C3"].Font.Italic = true;

            Assert.True(cells["C2"].Font.Bold);
            Assert.Equal(14.0, cells["B3"].Font.Size);
            Assert.Equal("Arial", cells["C3"].Font.Name);
            Assert.Equal(Color.FromArgb(255, 0, 0), cells["C3"].Interior.Color);
            // Setting an interior colour also sets the pattern to Solid.
            Assert.Equal(Pattern.Solid, cells["B2"].Interior.Pattern);
            // A bottom edge border applies to the range's bottom row only: B3 has it, B2 does not.
            Assert.Equal(LineStyle.Double, cells["B3"].Borders[BordersIndex.EdgeBottom].LineStyle);
            Assert.Equal(LineStyle.None, cells["B2"].Borders[BordersIndex.EdgeBottom].LineStyle);
            Assert.Equal(HAlign.Center, cells["C2"].HorizontalAlignment);
            Assert.True(cells["B2"].WrapText);
            Assert.False(cells["A1"].Font.Bold);
            // A Defined flag is false when the cells differ. Only C3 is italic, while every cell
            // is bold.
            Assert.False(range.Font.ItalicDefined);
            Assert.True(range.Font.BoldDefined);
            // A negative font size throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => range.Font.Size = -3);
        }

        [Fact]
        public void RichTextRunsKeepTheirOwnFonts()
        {
            IRange cell = Factory.GetWorkbook().Worksheets[0].Cells["A1"];
            cell.Value = "Hello world";
            // GetCharacters takes a zero-based start and a length: (0, 5) is "Hello" and (6, 5) is
            // "world".
            cell.GetCharacters(0, 5).Font.Bold = true;
            cell.GetCharacters(6, 5).Font.Italic = true;

            Assert.Equal("Hello", cell.GetCharacters(0, 5).Text);
            Assert.True(cell.GetCharacters(1, 2).Font.Bold);
            Assert.False(cell.GetCharacters(6, 5).Font.Bold);
            Assert.True(cell.GetCharacters(7, 1).Font.Italic);
            // BoldDefined is false across runs that differ in boldness.
            Assert.False(cell.GetCharacters(0, 11).Font.BoldDefined);
            Assert.Equal("Hello world", cell.Value);

            // Replacing characters 5 to 10 with "!" keeps the bold run at the start.
            cell.GetCharacters(5, 6).Text = "!";
            Assert.Equal("Hello!", cell.Value);
            Assert.True(cell.GetCharacters(0, 1).Font.Bold);
        }

        [Fact]
        public void ANamedStyleGivesCellsItsFormatsInPlaceOfTheirOwn()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IWorksheet sheet = workbook.Worksheets[0];
            IRange cells = sheet.Cells;
            IStyle normal = cells["A1"].Style;
            IStyle percent = ((Workbook2)workbook).GetStyles().method_23(5, ItemEta.NoLevel); // built-in Percent
            cells["B1:B2"].Value = 0.25;
            cells["B1:B2"].Style = percent;
            cells["C1"].NumberFormat = "0.0";
            cells["C1"].Font.Bold = true;
            // Applying a style replaces the cell's own formats, so C1's "0.0" and bold give way to
            // General and regular.
            cells["C1"].Style = normal;

            Assert.Equal("Calibri", cells["A1"].Font.Name);
            Assert.Equal(11.0, cells["A1"].Font.Size);
            Assert.Equal("25%", cells["B2"].Text);
            Assert.Same(percent, cells["B1"].Style);
            Assert.Equal("General", cells["C1"].NumberFormat);
            Assert.False(cells["C1"].Font.Bold);
            // Protection with an empty password still blocks style changes.
            sheet.Protect("");
            Assert.Throws<InvalidOperationException>(() => cells["A1"].Style = percent);
        }
    }
}
