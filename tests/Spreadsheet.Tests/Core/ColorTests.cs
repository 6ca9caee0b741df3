/*
 * Tests how cell, font and tab colours resolve through the workbook's 56-entry palette and its
 * theme. An index reads its colour from the palette, and a changed palette entry changes both the
 * stored colour and the rendered pixels. An RGB value reports a palette index, and theme colours
 * follow the workbook's default theme, with a tint applied.
 */
using SpreadsheetGear;
using SpreadsheetGear.Themes;
using System;
using Xunit;

namespace Spreadsheet.Tests.Core
{
    public class ColorTests
    {
        public ColorTests()
        {
            LicensedState.Ensure();
        }

        [Fact]
        public void ColorIndexesReadTheWorkbookPalette()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IRange cells = workbook.Worksheets[0].Cells;
            // Index 2 is the red entry, as the asserts below show.
            cells["A1"].Font.ColorIndex = 2;
            cells["A2"].Interior.ColorIndex = 4;
            // This RGB is not in the palette. It still reports index 2, the red entry.
            cells["A3"].Font.Color = Color.FromArgb(250, 5, 5);

            Assert.Equal(56, workbook.Colors.Count);
            Assert.Equal(Color.FromArgb(0, 0, 0), workbook.Colors[0]);
            Assert.Equal(workbook.Colors[2], cells["A1"].Font.Color);
            Assert.Equal(Color.FromArgb(255, 0, 0), cells["A1"].Font.Color);
            Assert.Equal(workbook.Colors[4], cells["A2"].Interior.Color);
            Assert.Equal(2, cells["A3"].Font.ColorIndex);
            // Valid indexes run from 0 to 55, and 56 throws.
            Assert.Throws<IndexOutOfRangeException>(() => workbook.Colors[56]);
        }

        [Fact]
        public void AChangedPaletteEntryColoursTheCellsThatUseIt()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IRange cell = workbook.Worksheets[0].Cells["A1"];
            // The cell keeps the palette index, not a fixed RGB value.
            cell.Interior.ColorIndex = 4;

            workbook.Colors[4] = Color.FromArgb(10, 20, 30);
            Assert.Equal(Color.FromArgb(10, 20, 30), workbook.Colors[4]);
            Assert.Equal(Color.FromArgb(10, 20, 30), cell.Interior.Color);
            Assert.Equal(4, cell.Interior.ColorIndex);
            // The cell is drawn to a bitmap, and the bitmap is disposed after the centre pixel is
            // read. The centre pixel shows the new palette colour in the rendered output.
            using (System.Drawing.Bitmap bitmap = new SpreadsheetGear.Drawing.Image(cell).GetBitmap())
                Assert.Equal(System.Drawing.Color.FromArgb(10, 20, 30), bitmap.GetPixel(bitmap.Width / 2, bitmap.Height / 2));
        }

        [Fact]
        public void AnInteriorColourFillsACellWhoseEmptyFillFromAFileAlreadyNamesIt()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            workbook.Worksheets[0].Cells["A1"].Value = 1.0;
            // Another program wrote the empty fill with a colour, and the cell format applies it.
            byte[] data = IO.ReaderRuleTests.SavedXlsxWithPartEdited(workbook, "xl/styles.xml", text => text
                .Replace("<patternFill patternType=\"none\" />", "<patternFill patternType=\"none\"><fgColor rgb=\"FFFF0000\" /></patternFill>")
                .Replace("xfId=\"0\" />", "xfId=\"0\" applyFill=\"1\" />"));
            // The edited file is reopened in the same workbook set, so A1 starts with a "none"
            // pattern that already carries red.
            IRange cell = workbook.WorkbookSet.Workbooks.OpenFromMemory(data).Worksheets[0].Cells["A1"];

            // Setting the same red that the empty fill already names must still switch the pattern
            // to Solid, not leave the fill empty.
            cell.Interior.Color = Color.FromArgb(255, 0, 0);

            Assert.Equal(Pattern.Solid, cell.Interior.Pattern);
            Assert.Equal(Color.FromArgb(255, 0, 0), cell.Interior.Color);
        }

        [Fact]
        public void ThemeColorsFollowTheWorkbookTheme()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IRange cells = workbook.Worksheets[0].Cells;
            cells["A1"].Font.ThemeColor = ColorSchemeIndex.Accent1;
            cells["A2"].Interior.ThemeColor = ColorSchemeIndex.Accent2;
            cells["A3"].Interior.ThemeColor = ColorSchemeIndex.Accent2;
            cells["A3"].Interior.TintAndShade = 0.5;
            workbook.Worksheets[0].Tab.ThemeColor = ColorSchemeIndex.Accent3;

            Assert.Equal(ColorSchemeIndex.Accent1, cells["A1"].Font.ThemeColor);
            // These are the default theme's Accent1, Accent2 and Accent3 colours.
            Assert.Equal(Color.FromArgb(0x4F, 0x81, 0xBD), cells["A1"].Font.Color);
            Assert.Equal(Color.FromArgb(0xC0, 0x50, 0x4D), cells["A2"].Interior.Color);
            Assert.Equal(Color.FromArgb(0x9B, 0xBB, 0x59), workbook.Worksheets[0].Tab.Color);
            // The tint is read back within four decimal places, and it makes A3 lighter than the
            // untinted A2.
            Assert.Equal(0.5, cells["A3"].Interior.TintAndShade, 4);
            Assert.NotEqual(cells["A2"].Interior.Color, cells["A3"].Interior.Color);
            Assert.Equal(ColorSchemeIndex.None, cells["A4"].Interior.ThemeColor);
            // A value outside the Pattern enum is refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => cells["A4"].Interior.Pattern = (Pattern)200);
        }
    }
}
