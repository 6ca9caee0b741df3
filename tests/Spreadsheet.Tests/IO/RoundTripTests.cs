/*
 * Round-trips one workbook that holds many kinds of content through .xlsx and .xls and checks that
 * all of it survives, then checks filters by colour. Build makes the workbook and Check holds the
 * matching asserts, so a feature added to one must be added to the other. ColourFiltered builds a
 * one-column sheet with a colour filter for the last two tests.
 */
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Spreadsheet.Tests.IO
{
    public class RoundTripTests
    {
        public RoundTripTests()
        {
            LicensedState.Ensure();
        }

        private static IWorkbook Build()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IWorksheet sheet = workbook.Worksheets[0];
            IRange cells = sheet.Cells;
            cells["A1"].Value = "Item";
            cells["B1"].Value = "Amount";
            cells["A2"].Value = "pear";
            cells["B2"].Value = 2.5;
            cells["A3"].Value = "pear";
            cells["B3"].Value = 4;
            cells["A4"].Value = true;
            // B4 is (2.5 + 4) * 2 = 13, the value Check expects.
            cells["B4"].Formula = "=SUM(B2:B3)*2";
            cells["A5"].Value = ValueError.Div0;
            cells["B2"].NumberFormat = "0.00";
            cells["B1"].Font.Bold = true;
            cells["A1"].Interior.Color = Color.FromArgb(255, 0, 0);
            cells["D1:E2"].MergeCells = true;
            workbook.Names.Add("Amounts", "=Sheet1!$B$2:$B$3");
            // Amounts names B2:B3, so C2 sums to 2.5 + 4 = 6.5.
            cells["C2"].Formula = "=SUM(Amounts)";
            cells["A2"].AddComment("first row");
            // After the anchor come the address, no subaddress, the screen tip and the display
            // text. Check reads back the address and the display text.
            cells["A7"].Hyperlinks.Add(cells["A7"], "http://example.com/", null, "tip", "site");
            cells["B2:B3"].FormatConditions.Add(FormatConditionType.CellValue, FormatConditionOperator.Greater, "3", null);
            cells["F1"].Validation.Add(ValidationType.WholeNumber, ValidationAlertStyle.Stop, ValidationOperator.Between, "1", "10");
            // The filter over A1:B3 spans two columns, which gives the two filters Check counts.
            cells["A1:B3"].AutoFilter();
            workbook.Worksheets.Add().Name = "Second";
            // Sheet1!B3 holds 4, so this cell is 5.
            workbook.Worksheets[1].Cells["A1"].Formula = "=Sheet1!B3+1";
            return workbook;
        }

        private static void Check(IWorkbook workbook)
        {
            IWorksheet sheet = workbook.Worksheets[0];
            IRange cells = sheet.Cells;
            Assert.Equal(2, workbook.Worksheets.Count);
            Assert.Equal("Sheet1", sheet.Name);
            Assert.Equal("pear", cells["A3"].Value);
            Assert.Equal(2.5, cells["B2"].Value);
            Assert.Equal(true, cells["A4"].Value);
            Assert.Equal(ValueError.Div0, cells["A5"].Value);
            Assert.Equal("=SUM(B2:B3)*2", cells["B4"].Formula);
            Assert.Equal(13.0, cells["B4"].Value);
            Assert.Equal("0.00", cells["B2"].NumberFormat);
            Assert.True(cells["B1"].Font.Bold);
            Assert.Equal(Color.FromArgb(255, 0, 0), cells["A1"].Interior.Color);
            // Asking from E2, a cell inside the merge, must still report the whole D1:E2 area.
            Assert.Equal("$D$1:$E$2", cells["E2"].MergeArea.Address);
            Assert.Equal("=Sheet1!$B$2:$B$3", workbook.Names["Amounts"].RefersTo);
            Assert.Equal(6.5, cells["C2"].Value);
            Assert.Equal("first row", cells["A2"].Comment.Shape.TextFrame.Characters.Text);
            Assert.Equal("http://example.com/", cells["A7"].Hyperlinks[0].Address);
            Assert.Equal("site", cells["A7"].Hyperlinks[0].TextToDisplay);
            IFormatCondition condition = cells["B3"].FormatConditions[0];
            Assert.Equal(FormatConditionOperator.Greater, condition.Operator);
            // The condition was given as 3 and reads back as the formula =3.
            Assert.Equal("=3", condition.Formula1);
            Assert.Equal(ValidationType.WholeNumber, cells["F1"].Validation.Type);
            Assert.Equal("10", cells["F1"].Validation.Formula2);
            Assert.Equal(2, sheet.AutoFilter.Filters.Count);
            Assert.Equal(5.0, workbook.Worksheets[1].Cells["A1"].Value);
        }

        [Fact]
        public void XlsxSavedToAFileOpensWithEverythingItHeld()
        {
            // A unique file name keeps parallel runs apart, and the finally block deletes the file
            // even when Check fails.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            IWorkbook workbook = Build();
            try
            {
                workbook.SaveAs(path, FileFormat.OpenXMLWorkbook);
                Check(workbook.WorkbookSet.Workbooks.Open(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void XlsSavedToAStreamOpensWithEverythingItHeld()
        {
            IWorkbook workbook = Build();
            MemoryStream stream = new MemoryStream();
            workbook.SaveToStream(stream, FileFormat.Excel8);
            // Writing moved the position forward, so the stream is rewound before opening.
            stream.Position = 0;
            IWorkbook read = workbook.WorkbookSet.Workbooks.OpenFromStream(stream);
            Check(read);
            // The opened workbook also reports the format it was read from.
            Assert.Equal(FileFormat.Excel8, read.FileFormat);
        }

        private static IWorkbook ColourFiltered(AutoFilterOperator filterOperator)
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IRange cells = workbook.Worksheets[0].Cells;
            cells["A1:A3"].Value = new object[,] { { "Item" }, { 1.0 }, { 2.0 } };
            // Filters column 0 by red using the colour operator the caller passes in.
            cells["A1:A3"].AutoFilter(0, Color.FromArgb(255, 0, 0), filterOperator, null, true);
            return workbook;
        }

        [Fact]
        public void AFontColourFilterWhoseFormatHasNoFillFiltersItsRowsAfterSavingAsXls()
        {
            IWorkbook workbook = ColourFiltered(AutoFilterOperator.FontColor);
            // The regex replaces the span from <dxf><fill> to </fill></dxf> with a dxf that holds
            // only a red font colour, so the format the filter uses has no fill.
            byte[] file = ReaderRuleTests.SavedXlsxWithPartEdited(workbook, "xl/styles.xml", styles => Regex.Replace(styles, "<dxf><fill>.*</fill></dxf>", "<dxf><font><color rgb=\"FFFF0000\" /></font></dxf>"));
            // Opened from the edited .xlsx, then saved as .xls and opened again, so the filter
            // passes through both writers.
            byte[] saved = workbook.WorkbookSet.Workbooks.OpenFromMemory(file).SaveToMemory(FileFormat.Excel8);
            IAutoFilter filter = workbook.WorkbookSet.Workbooks.OpenFromMemory(saved).Worksheets[0].AutoFilter;

            // ApplyFilter must run on the fill-less format, and the filter must keep its font
            // colour operator and a Color criterion.
            filter.ApplyFilter();
            Assert.Equal(AutoFilterOperator.FontColor, filter.Filters[0].Operator);
            Assert.IsType<Color>(filter.Filters[0].Criteria1);
        }

        [Theory]
        [InlineData(FileFormat.OpenXMLWorkbook)]
        [InlineData(FileFormat.Excel8)]
        public void ACellColourFilterReopensWithItsOperatorAndColour(FileFormat format)
        {
            IWorkbook workbook = ColourFiltered(AutoFilterOperator.CellColor);
            // Saved in the theory's format and reopened. The criterion must come back equal to
            // red, not merely as some Color.
            IFilter filter = workbook.WorkbookSet.Workbooks.OpenFromMemory(workbook.SaveToMemory(format)).Worksheets[0].AutoFilter.Filters[0];

            Assert.Equal(AutoFilterOperator.CellColor, filter.Operator);
            Assert.Equal(Color.FromArgb(255, 0, 0), filter.Criteria1);
        }
    }
}
