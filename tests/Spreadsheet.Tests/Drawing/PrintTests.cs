using SpreadsheetGear;
using SpreadsheetGear.Drawing.Printing;
using SpreadsheetGear.Printing;
using SpreadsheetGear.Windows.Forms;
using Spreadsheet.Tests.Dialogs;
using Spreadsheet.Tests.View;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Drawing.Printing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace Spreadsheet.Tests.Drawing
{
    /// <summary>
    /// Each test renders a sheet through the print document and checks either the page bitmaps'
    /// pixels or the PDF printer's output.
    /// </summary>
    public class PrintTests
    {
        public PrintTests()
        {
            // xUnit builds a new instance for every test, so this runs before each one.
            LicensedState.Ensure();
        }

        /// <summary>
        /// Previews the document: PrintDocument.Print through the preview controller, as the print
        /// preview window runs it, and each page's bitmap.
        /// </summary>
        private sealed class BitmapPrinter : WorkbookPrintDocument
        {
            internal BitmapPrinter(ISheet sheet, PrintWhat what) : base(sheet, what) { }

            internal BitmapPrinter(ICollection<IPrintable> printables) : base(printables) { }

            /// <summary>
            /// Returns one bitmap per printed page, in print order.
            /// </summary>
            internal List<Bitmap> PrintPages()
            {
                // The page is the whole paper (Mono's Bounds leave out these margins); the sheet's
                // page setup gives the margins.
                DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                // The preview controller keeps each page as an image and sends nothing to a
                // printer.
                PreviewPrintController controller = new PreviewPrintController();
                PrintController = controller;
                Print();
                // PreviewPageInfo.Image is typed as Image, so this cast throws if the runtime
                // hands back any other kind of image.
                return controller.GetPreviewPageInfo().Select(page => (Bitmap)page.Image).ToList();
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
            // Red comes from the fill of B2 and black from its text.
            Assert.True(ImageTests.Count(pages[0], System.Drawing.Color.Red) > 100);
            Assert.True(ImageTests.Count(pages[0], System.Drawing.Color.Black) > 10);
            // The oval is 100 by 60 points, about 1.39 by 0.83 inches, so its fill covers some
            // 9,000 pixels at 100 an inch. The bound of 5000 leaves room for scaling and the
            // oval's edge.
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

            BitmapPrinter printer = new BitmapPrinter(sheet, PrintWhat.Sheet);
            // The last PrintPage event sets this, so it reflects the settings the pages were
            // actually drawn with.
            bool landscape = false;
            // Mono's preview draws every page on a bitmap of the portrait paper.
            printer.PrintPage += (s, e) => landscape = e.PageSettings.Landscape;
            List<Bitmap> pages = printer.PrintPages();

            // The break at A10 puts rows 1 to 9 on one page and rows 10 to 20 on the next.
            Assert.Equal(2, pages.Count);
            Assert.True(landscape);
            // With the only break removed, A1:A20 fits on a single landscape page.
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
            // A1 lies outside the print area, so none of its red may reach the page.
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
            // The second page holds rows 10 to 20, so any red on it can only come from row 1
            // repeated as a title.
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

            // TopMargin is in points, and 96/72 turns it into pixels at 96 an inch; for example,
            // 54 points gives 72 pixels.
            int margin = (int)(sheet.PageSetup.TopMargin * 96 / 72);
            // Mono's preview bitmap holds the paper at 100 pixels an inch; the page is drawn at 96.
            int height = pages[0].Height * 96 / 100;
            // Without a header, the top margin band must stay blank, because the cell text lies
            // below it.
            Assert.Equal(0, ImageTests.Count(plain[0], System.Drawing.Color.Black, 0, margin));
            Assert.True(ImageTests.Count(pages[0], System.Drawing.Color.Black, 0, margin) > 20);
            // The footer is looked for in a band as tall as the top margin, at the foot of the
            // page.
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

            // Printing the workbook from its first sheet prints both sheets, one page each.
            Assert.Equal(2, new BitmapPrinter(workbook.Worksheets[0], PrintWhat.Workbook).PrintPages().Count);
            // The printables constructor prints the given sheets, one page each.
            Assert.Equal(2, new BitmapPrinter(new IPrintable[] { second, workbook.Worksheets[0] }).PrintPages().Count);
            second.Cells["D4:E5"].Select();
            List<Bitmap> pages = new BitmapPrinter(second, PrintWhat.Selection).PrintPages();
            Assert.Single(pages);
            Assert.True(ImageTests.Count(pages[0], System.Drawing.Color.Blue) > 100);
            // The selection D4:E5 leaves out A1, so its black text "2" must not appear.
            Assert.Equal(0, ImageTests.Count(pages[0], System.Drawing.Color.Black));
        }

        [Fact]
        public void GridlinesPrintWhenThePageSetupAsks()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            sheet.Cells["C5"].Value = 1;
            // Printed gridlines replace white pixels, so the change is measured as a drop in the
            // count of white pixels.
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
            // PrintObject is set through a shape range, and the next line checks that the change
            // reaches the shape itself.
            sheet.Shapes.GetShapeRange(new[] { oval }).PrintObject = false;

            Assert.False(oval.PrintObject);
            Assert.Equal(0, ImageTests.Count(new BitmapPrinter(sheet, PrintWhat.Sheet).PrintPages()[0], System.Drawing.Color.Blue));
        }

        [Fact]
        public void ALongSheetFittedToOnePagePrintsOnOne()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            sheet.Cells["A1"].Value = 1;
            sheet.Cells["A200"].Value = 200;
            // Without fitting, 200 rows would run onto several pages; fitting scales them down
            // onto one.
            sheet.PageSetup.FitToPages = true;
            sheet.PageSetup.FitToPagesWide = 1;
            sheet.PageSetup.FitToPagesTall = 1;

            Assert.Single(new BitmapPrinter(sheet, PrintWhat.Sheet).PrintPages());
        }

        /// <summary>A sheet of 150 rows and 4 columns of text, each cell reading R{row}C{column}.</summary>
        private static IWorksheet LongSheet(IWorkbook workbook)
        {
            IWorksheet sheet = workbook.Worksheets[0];
            for (int row = 0; row < 150; row++)
                for (int column = 0; column < 4; column++)
                    sheet.Cells[row, column].Value = "R" + (row + 1) + "C" + (column + 1);
            return sheet;
        }

        /// <summary>
        /// Standard output is read to the end before WaitForExit. Waiting first could hang once the
        /// pipe's buffer fills.
        /// </summary>
        private static string Run(string program, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>The ids of the PDF printer's completed jobs.</summary>
        private static string[] CompletedJobs()
        {
            // lpstat prints one line per completed job, starting "PDF-{id}", and the id is taken
            // from each line.
            return Regex.Matches(Run("lpstat", "-W completed -o PDF"), @"^PDF-(\d+)", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        /// <summary>
        /// Prints to the PDF printer and waits for the file its job leaves: cups-pdf writes
        /// ~/PDF/{title}-job_{id}.pdf before the job completes.
        /// </summary>
        private static string PrintToPdf(PrintDocument document)
        {
            // Jobs that were already completed are noted first, so the new job is the only id in
            // the difference.
            string[] before = CompletedJobs();
            document.PrinterSettings.PrinterName = "PDF";
            // The document may still hold a preview controller. Without this, Print would preview
            // again instead of sending the job.
            document.PrintController = new StandardPrintController();
            document.Print();
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            Stopwatch waited = Stopwatch.StartNew();
            // Polls every 100 ms for up to 60 seconds.
            while (waited.Elapsed < TimeSpan.FromSeconds(60))
            {
                // This is null until the job completes. SingleOrDefault throws if two new jobs
                // complete in the meantime.
                string job = CompletedJobs().Except(before).SingleOrDefault();
                // The folder may not exist until the printer writes its first file.
                string[] files = job == null || !Directory.Exists(folder) ? new string[0] : Directory.GetFiles(folder, "*-job_" + job + ".pdf");
                if (files.Length == 1)
                    return files[0];
                System.Threading.Thread.Sleep(100);
            }
            throw new TimeoutException("The PDF printer left no file in " + folder);
        }

        [Fact]
        public void PrintingToThePdfPrinterGivesThePreviewsPagesWithTheCellsText()
        {
            WorkbookPrintDocument document = new WorkbookPrintDocument(LongSheet(Factory.GetWorkbook()), PrintWhat.Sheet);
            PreviewPrintController controller = new PreviewPrintController();
            document.PrintController = controller;
            document.Print();
            int preview = controller.GetPreviewPageInfo().Length;

            string pdf = PrintToPdf(document);

            // 150 rows of four columns take four pages.
            Assert.Equal(4, preview);
            Assert.Equal(preview.ToString(), Regex.Match(Run("pdfinfo", pdf), @"Pages:\s*(\d+)").Groups[1].Value);
            // With "-", pdftotext writes to standard output. Split() with no arguments splits on
            // any whitespace.
            string[] words = Run("pdftotext", pdf + " -").Split();
            // 600 is 150 rows × 4 columns; for example, i = 5 gives "R2C2". Every cell's text must
            // appear among the PDF's words.
            Assert.Subset(new HashSet<string>(words), new HashSet<string>(Enumerable.Range(0, 600).Select(i => "R" + (i / 4 + 1) + "C" + (i % 4 + 1))));
            File.Delete(pdf);
        }

        [Fact]
        public void PrintPreviewFromTheDesignersFileMenuShowsTheSheetsPages()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            LongSheet(workbook);
            using (ViewHost view = new ViewHost(workbook))
            {
                // F3 must leave exactly one WorkbookDesigner open; otherwise Single throws.
                view.Key(Keys.F3);
                WorkbookDesigner designer = Application.OpenForms.OfType<WorkbookDesigner>().Single();
                int pages = 0;
                // The handler has to be in place before the menu click shows the window.
                DialogHost.WhenShown("PrintPreviewWindow", preview =>
                {
                    PrintPreviewControl control = ((PrintPreviewDialog)preview).PrintPreviewControl;
                    control.Refresh();
                    // The control's start page stops at the last pages it holds.
                    control.StartPage = int.MaxValue;
                    // StartPage is zero-based. With four pages in a 1×1 layout it stops at 3, and
                    // 3 + 1 gives 4.
                    pages = control.StartPage + control.Rows * control.Columns;
                    preview.Close();
                });
                // Menu texts include the & that marks the access key.
                ToolStripMenuItem file = designer.MainMenuStrip.Items.Cast<ToolStripMenuItem>().Single(i => i.Text == "&File");
                file.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "Print Pre&view").PerformClick();
                // Throws here any exception raised inside the window handler.
                DialogHost.Rethrow();
                designer.Close();

                Assert.Equal(4, pages);
            }
        }
    }
}
