using SpreadsheetGear;
using SpreadsheetGear.Windows.Forms;
using Spreadsheet.Tests.View;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Spreadsheet.Tests.Designer
{
    /// <summary>
    /// Each test opens a designer from a ViewHost. Dispose closes every designer still open, then
    /// the view.
    /// </summary>
    public class DesignerTests : IDisposable
    {
        private ViewHost view;

        public DesignerTests()
        {
            LicensedState.Ensure();
        }

        public void Dispose()
        {
            // ToArray copies the list first, because closing a form removes it from OpenForms.
            foreach (Form form in Application.OpenForms.OfType<WorkbookDesigner>().ToArray())
                form.Close();
            // Every test here calls OpenFromView, which sets view.
            view.Dispose();
        }

        private WorkbookDesigner OpenFromView(IWorkbook workbook)
        {
            view = new ViewHost(workbook);
            view.Key(Keys.F3);
            // Single fails if a designer left open by another test is still there. Dispose closes
            // them all.
            return Application.OpenForms.OfType<WorkbookDesigner>().Single();
        }

        /// <summary>
        /// Types into the formula bar's text box, as keys reach it, and ends with Enter.
        /// </summary>
        private void TypeInFormulaBar(WorkbookDesigner designer, string text)
        {
            TextBox box = view.Child<TextBox>(designer.Controls.OfType<FormulaBar>().Single());
            box.Focus();
            ViewHost.TypeInto(box, text);
            // Enter commits the typed text to the active cell.
            view.EditorKey(Keys.Enter, box);
        }

        private static void Click(WorkbookDesigner designer, string menu, string item)
        {
            ToolStripMenuItem top = designer.MainMenuStrip.Items.Cast<ToolStripMenuItem>().Single(i => i.Text == menu);
            top.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == item).PerformClick();
            // DoEvents runs the messages the click posted, such as forms shown or windows
            // activated, before the test checks.
            Application.DoEvents();
        }

        [Fact]
        public void F3InTheViewOpensTheDesignerWithAWindowOnTheWorkbook()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            WorkbookDesigner designer = OpenFromView(workbook);

            WorkbookWindow window = designer.MdiChildren.OfType<WorkbookWindow>().Single();
            Assert.Same(workbook, ((IWorkbookView)window).ExposeActiveWorkbook());
        }

        [Fact]
        public void NewAddsAWorkbookInItsOwnWindowAndTheWindowsSwitch()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            WorkbookDesigner designer = OpenFromView(workbook);
            Click(designer, "&File", "&New");

            // Workbooks of the set the view shows are read through view.Locked.
            Assert.Equal(2, view.Locked(() => workbook.WorkbookSet.Workbooks.Count));
            WorkbookWindow[] windows = designer.MdiChildren.OfType<WorkbookWindow>().ToArray();
            Assert.Equal(2, windows.Length);
            // The added workbook is the second in the set.
            IWorkbook added = view.Locked(() => workbook.WorkbookSet.Workbooks[1]);
            // Activating each window in turn must make it the ActiveMdiChild, showing its own
            // workbook.
            windows.Single(w => ((IWorkbookView)w).ExposeActiveWorkbook() == workbook).Activate();
            Application.DoEvents();
            Assert.Same(workbook, ((IWorkbookView)designer.ActiveMdiChild).ExposeActiveWorkbook());
            windows.Single(w => ((IWorkbookView)w).ExposeActiveWorkbook() == added).Activate();
            Application.DoEvents();
            Assert.Same(added, ((IWorkbookView)designer.ActiveMdiChild).ExposeActiveWorkbook());
        }

        [Fact]
        public void SaveWritesTheFileAndARecentFileOpensItAgain()
        {
            // A unique temp name keeps runs apart.
            string path = Path.Combine(Path.GetTempPath(), "designer-" + Guid.NewGuid().ToString("N") + ".xlsx");
            IWorkbook workbook = Factory.GetWorkbook();
            // Saving first gives the workbook the path that File > Save writes to and the
            // recent-file item reopens.
            workbook.SaveAs(path, FileFormat.OpenXMLWorkbook);
            WorkbookDesigner designer = OpenFromView(workbook);
            // The text goes into A1, the active cell of a new workbook, which the assert below
            // reads.
            TypeInFormulaBar(designer, "42");
            Click(designer, "&File", "&Save");

            // This workbook is opened in a new workbook set, not the view's, so it is read without
            // view.Locked.
            IWorkbook reopened = Factory.GetWorkbookSet().Workbooks.Open(path);
            Assert.Equal(42.0, reopened.Worksheets[0].Cells["A1"].Value);

            // The workbook is closed so the recent-file item opens it anew. Afterwards the only
            // window with a workbook is the reopened one.
            view.Locked(() => workbook.Close());
            Application.DoEvents();
            ToolStripMenuItem file = designer.MainMenuStrip.Items.Cast<ToolStripMenuItem>().Single(i => i.Text == "&File");
            // The recent-file item is found by its Tag being equal to the saved path.
            file.DropDownItems.OfType<ToolStripMenuItem>().First(i => path.Equals(i.Tag)).PerformClick();
            Application.DoEvents();
            IWorkbook opened = designer.MdiChildren.OfType<WorkbookWindow>().Select(w => ((IWorkbookView)w).ExposeActiveWorkbook()).Single(b => b != null);
            Assert.Equal(42.0, view.Locked(() => opened.Worksheets[0].Cells["A1"].Value));
            File.Delete(path);
        }

        /// <summary>File > Page Setup opens the sheet's page setup, whose change the sheet then reads.</summary>
        [Fact]
        public void PageSetupInTheFileMenuSetsTheSheetsPageSetup()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            WorkbookDesigner designer = OpenFromView(workbook);
            // This is a snapshot of open forms, so Except finds the form the click opens.
            Form[] before = Application.OpenForms.Cast<Form>().ToArray();
            Click(designer, "&File", "Page Set&up...");

            // The form is matched by its type name.
            Form explorer = Application.OpenForms.Cast<Form>().Except(before).Single(f => f.GetType().Name == "WorkbookExplorer");
            // Checking the radio button applies the change at once, with no OK.
            explorer.Controls.Find("radioButtonLandscape", true).OfType<RadioButton>().Single().Checked = true;
            Assert.Equal(PageOrientation.Landscape, view.Locked(() => workbook.Worksheets[0].PageSetup.Orientation));
            explorer.Close();
        }

        [Fact]
        public void EachDialogAndExplorerOpensFromItsMenuItem()
        {
            WorkbookDesigner designer = OpenFromView(Factory.GetWorkbook());
            // Each row holds the menu, the item and the type name of the form it opens. The texts,
            // including the & mnemonic marks, must match the menu exactly.
            string[,] items =
            {
                { "&Edit", "Paste &Special...", "PasteSpecialDialog" }, { "&Edit", "&Insert...", "InsertCellsDialog" },
                { "&Edit", "&Delete...", "DeleteCellsDialog" }, { "&Edit", "F&ill Series...", "DataSeriesDialog" },
                { "&Edit", "&Find and Replace...", "FindReplaceDialog" }, { "&Edit", "&Go To...", "GotoDialog" },
                { "&Insert", "&AutoShape...", "AutoShapeDialog" }, { "F&ormat", "Row &Height...", "RowHeightDialog" },
                { "F&ormat", "Column &Width...", "ColumnWidthDialog" }, { "F&ormat", "&Standard Width...", "StandardWidthDialog" },
                { "F&ormat", "&Group...", "GroupDialog" }, { "F&ormat", "&Ungroup...", "UngroupDialog" },
                { "&Data", "&Sort...", "SortExplorer" }, { "&Data", "&Goal Seek...", "GoalSeekDialog" },
                { "&Tools", "&Workbook Explorer...", "WorkbookExplorer" }, { "&Tools", "&Range Explorer...", "RangeExplorer" },
                { "&Tools", "S&hape Explorer...", "ShapeExplorer" }, { "&Tools", "&Options...", "OptionsDialog" },
                { "&Help", "&About...", "AboutDialog" },
            };
            for (int i = 0; i < items.GetLength(0); i++)
            {
                Form[] before = Application.OpenForms.Cast<Form>().ToArray();
                Click(designer, items[i, 0], items[i, 1]);
                // SingleOrDefault lets a missing form fail the assert below with the item's name
                // instead of throwing.
                Form opened = Application.OpenForms.Cast<Form>().Except(before).SingleOrDefault(f => f.GetType().Name == items[i, 2]);
                Assert.True(opened != null, items[i, 1] + " opened no " + items[i, 2]);
                // Each form is closed before the next click, so the next snapshot holds only the
                // forms that were open before.
                opened.Close();
                Application.DoEvents();
            }
        }
    }
}
