using SpreadsheetGear;
using SpreadsheetGear.Drawing.Printing;
using SpreadsheetGear.Printing;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using Xunit;

namespace Spreadsheet.Tests.Drawing
{
    public class PrintTests
    {
        public PrintTests()
        {
            LicensedState.Ensure();
        }

        /// <summary>
        /// Runs the loop of PrintDocument.Print, drawing each page into a bitmap at 96 pixels an
        /// inch. Mono's Print (and OnQueryPageSettings here) read PageSettings.PaperSize and
        /// Landscape, which throw InvalidPrinterException unless a CUPS printer is installed,
        /// before any PrintController.OnStartPage runs.
        /// </summary>
        private sealed class BitmapPrinter : WorkbookPrintDocument
        {
            internal BitmapPrinter(ISheet sheet, PrintWhat what) : base(sheet, what) { }

            internal BitmapPrinter(ICollection<IPrintable> printables) : base(printables) { }

            internal List<Bitmap> PrintPages()
            {
                List<Bitmap> pages = new List<Bitmap>();
                // The page is the whole paper (Mono's Bounds leave out these margins); the sheet's
                // page setup gives the margins.
                DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                OnBeginPrint(new PrintEventArgs());
                PrintPageEventArgs e;
                do
                {
                    PageSettings settings = (PageSettings)DefaultPageSettings.Clone();
                    Rectangle bounds = settings.Bounds;
                    Bitmap page = new Bitmap(bounds.Width * 96 / 100, bounds.Height * 96 / 100);
                    pages.Add(page);
                    using (Graphics graphics = Graphics.FromImage(page))
                    {
                        graphics.Clear(System.Drawing.Color.White);
                        e = new PrintPageEventArgs(graphics, bounds, bounds, settings);
                        OnPrintPage(e);
                    }
                }
                while (e.HasMorePages && pages.Count < 20);
                OnEndPrint(new PrintEventArgs());
                return pages;
            }
        }

        [Fact]
        public void ASheetPrintsItsCellsAndShapesOnOnePage()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            sheet.Cells["B2"].Value = "Printed";
            sheet.Cells["B2"].Interior.Color = SpreadsheetGear.Color.FromArgb(255, 0, 0);
            sheet.Shapes.AddShape(SpreadsheetGear.Shapes.AutoShapeType.Oval, 100, 100, 100, 60).Fill.ForeColor.RGB = SpreadsheetGear.Color.FromArgb(0, 0, 255);

            List<Bitmap> pages = new BitmapPrinter(sheet, PrintWhat.Sheet).PrintPages();

            Assert.Single(pages);
            Assert.True(ImageTests.Count(pages[0], System.Drawing.Color.Red) > 100);
            Assert.True(ImageTests.Count(pages[0], System.Drawing.Color.Black) > 10);
            Assert.True(ImageTests.Count(pages[0], System.Drawing.Color.Blue) > 5000);
        }

        [Fact]
        public void ManualBreaksSplitPagesAndLandscapeTurnsThem()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            sheet.Cells["A1"].Value = 1;
            sheet.Cells["A20"].Value = 20;
            sheet.HPageBreaks.Add(sheet.Cells["A10"]);
            sheet.PageSetup.Orientation = PageOrientation.Landscape;

            List<Bitmap> pages = new BitmapPrinter(sheet, PrintWhat.Sheet).PrintPages();

            Assert.Equal(2, pages.Count);
            Assert.True(pages[0].Width > pages[0].Height);
            sheet.HPageBreaks[0].Delete();
            Assert.Single(new BitmapPrinter(sheet, PrintWhat.Sheet).PrintPages());
        }

        [Fact]
        public void ThePrintAreaAloneIsPrinted()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            sheet.Cells["A1"].Interior.Color = SpreadsheetGear.Color.FromArgb(255, 0, 0);
            sheet.Cells["C3"].Interior.Color = SpreadsheetGear.Color.FromArgb(0, 0, 255);
            sheet.PageSetup.PrintArea = "$C$3:$D$4";

            List<Bitmap> pages = new BitmapPrinter(sheet, PrintWhat.Sheet).PrintPages();

            Assert.Single(pages);
            Assert.Equal(0, ImageTests.Count(pages[0], System.Drawing.Color.Red));
            Assert.True(ImageTests.Count(pages[0], System.Drawing.Color.Blue) > 100);
        }

        [Fact]
        public void TitleRowsRepeatOnEveryPage()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            sheet.Cells["A1"].Interior.Color = SpreadsheetGear.Color.FromArgb(255, 0, 0);
            sheet.Cells["A20"].Value = 20;
            sheet.HPageBreaks.Add(sheet.Cells["A10"]);
            sheet.PageSetup.PrintTitleRows = "$1:$1";

            List<Bitmap> pages = new BitmapPrinter(sheet, PrintWhat.Sheet).PrintPages();

            Assert.Equal(2, pages.Count);
            Assert.True(ImageTests.Count(pages[1], System.Drawing.Color.Red) > 100);
        }

        [Fact]
        public void HeadersAndFootersPrintInTheirMargins()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            sheet.Cells["A1"].Value = 1;
            List<Bitmap> plain = new BitmapPrinter(sheet, PrintWhat.Sheet).PrintPages();
            sheet.PageSetup.CenterHeader = "Page &P of &N";
            sheet.PageSetup.RightFooter = "&D";

            List<Bitmap> pages = new BitmapPrinter(sheet, PrintWhat.Sheet).PrintPages();

            int margin = (int)(sheet.PageSetup.TopMargin * 96 / 72);
            int height = pages[0].Height;
            Assert.Equal(0, ImageTests.Count(plain[0], System.Drawing.Color.Black, 0, margin));
            Assert.True(ImageTests.Count(pages[0], System.Drawing.Color.Black, 0, margin) > 20);
            Assert.True(ImageTests.Count(pages[0], System.Drawing.Color.Black, height - margin, height) > 20);
        }

        [Fact]
        public void TheWorkbookPrintsEverySheetAndTheSelectionPrintsAlone()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IWorksheet second = workbook.Worksheets.Add();
            workbook.Worksheets[0].Cells["A1"].Value = 1;
            second.Cells["A1"].Value = 2;
            second.Cells["E5"].Interior.Color = SpreadsheetGear.Color.FromArgb(0, 0, 255);

            Assert.Equal(2, new BitmapPrinter(workbook.Worksheets[0], PrintWhat.Workbook).PrintPages().Count);
            Assert.Equal(2, new BitmapPrinter(new IPrintable[] { second, workbook.Worksheets[0] }).PrintPages().Count);
            second.Cells["D4:E5"].Select();
            List<Bitmap> pages = new BitmapPrinter(second, PrintWhat.Selection).PrintPages();
            Assert.Single(pages);
            Assert.True(ImageTests.Count(pages[0], System.Drawing.Color.Blue) > 100);
            Assert.Equal(0, ImageTests.Count(pages[0], System.Drawing.Color.Black));
        }

        [Fact]
        public void GridlinesPrintWhenThePageSetupAsks()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            sheet.Cells["C5"].Value = 1;
            int plain = ImageTests.Count(new BitmapPrinter(sheet, PrintWhat.Sheet).PrintPages()[0], System.Drawing.Color.White);
            sheet.PageSetup.PrintGridlines = true;

            int gridded = ImageTests.Count(new BitmapPrinter(sheet, PrintWhat.Sheet).PrintPages()[0], System.Drawing.Color.White);

            Assert.True(plain - gridded > 300);
        }

        [Fact]
        public void ShapesSetNotToPrintAreLeftOff()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            sheet.Cells["A1"].Value = 1;
            SpreadsheetGear.Shapes.IShape oval = sheet.Shapes.AddShape(SpreadsheetGear.Shapes.AutoShapeType.Oval, 100, 100, 100, 60);
            oval.Fill.ForeColor.RGB = SpreadsheetGear.Color.FromArgb(0, 0, 255);
            sheet.Shapes.GetShapeRange(new[] { oval }).PrintObject = false;

            Assert.False(oval.PrintObject);
            Assert.Equal(0, ImageTests.Count(new BitmapPrinter(sheet, PrintWhat.Sheet).PrintPages()[0], System.Drawing.Color.Blue));
        }

        [Fact]
        public void LongSheetsRunOnToMorePagesUnlessFittedToOne()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            sheet.Cells["A1"].Value = 1;
            sheet.Cells["A200"].Value = 200;
            int pages = new BitmapPrinter(sheet, PrintWhat.Sheet).PrintPages().Count;
            sheet.PageSetup.FitToPages = true;
            sheet.PageSetup.FitToPagesWide = 1;
            sheet.PageSetup.FitToPagesTall = 1;

            Assert.InRange(pages, 3, 6);
            Assert.Single(new BitmapPrinter(sheet, PrintWhat.Sheet).PrintPages());
        }
    }
}
