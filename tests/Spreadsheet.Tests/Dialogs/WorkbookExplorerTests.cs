using SpreadsheetGear;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Spreadsheet.Tests.Dialogs
{
    public class WorkbookExplorerTests
    {
        public WorkbookExplorerTests()
        {
            LicensedState.Ensure();
        }

        /// <summary>A check box of the workbook, sheet or outline panel, clicked once.</summary>
        [Theory]
        [InlineData("Book1", "checkBoxSheetTabs")]
        [InlineData("Sheet1", "checkBoxGridlines")]
        [InlineData("Outline", "checkBoxSummaryRow")]
        public void AnOptionBoxChangesTheWorkbook(string node, string box)
        {
            using (DialogHost host = new DialogHost())
            {
                // The cast to object gives the conditional one type, so a bool or an outline value
                // can be compared with NotEqual.
                System.Func<object> read = () =>
                    box == "checkBoxSheetTabs" ? host.Workbook.WindowInfo.DisplayWorkbookTabs
                    : box == "checkBoxGridlines" ? host.Sheet.WindowInfo.DisplayGridlines
                    : (object)host.Sheet.Outline.SummaryRow;
                object before = host.Locked(read);
                Form explorer = host.OpenNode("WorkbookExplorer", node);
                // The box is clicked once, and the test checks only that the value changed, not
                // which way.
                DialogHost.Toggle(explorer, box);
                Assert.NotEqual(before, host.Locked(read));
            }
        }

        [Fact]
        public void TheHeaderPanelSetsTheCenterHeader()
        {
            using (DialogHost host = new DialogHost())
            {
                Form explorer = host.OpenNode("WorkbookExplorer", "Header");
                TextBox center = DialogHost.Find<TextBox>(explorer, "textBoxCenter");
                center.Text = "Report";
                // Enter commits the typed text to the page setup.
                DialogHost.PressEnter(center);
                Assert.Equal("Report", host.Locked(() => host.Sheet.PageSetup.CenterHeader));
            }
        }

        [Fact]
        public void TheMarginsPanelSetsTheTopMargin()
        {
            using (DialogHost host = new DialogHost())
            {
                Form explorer = host.OpenNode("WorkbookExplorer", "Margins");
                // The control takes centimetres, and the margin is read back in points: 2.54 cm is
                // 1 inch, which is 72 points.
                DialogHost.Find<NumericUpDown>(explorer, "numericUpDownTopMargin").Value = 2.54m;
                Assert.Equal(72.0, host.Locked(() => host.Sheet.PageSetup.TopMargin), 1);
            }
        }

        /// <summary>New Defined Name on the workbook's names, then renamed in the tree; an empty name is refused.</summary>
        [Fact]
        public void ANewDefinedNameIsAddedAndRenamed()
        {
            using (DialogHost host = new DialogHost())
            {
                host.Select("B2");
                Form explorer = host.OpenNode("WorkbookExplorer", "Book1");
                TreeView tree = DialogHost.Find<TreeView>(explorer, "treeView");
                // After OpenNode the workbook node is selected, and its last child must be the
                // defined names node.
                TreeNode names = tree.SelectedNode.LastNode;
                Assert.Equal("Defined Names", names.Text);
                tree.SelectedNode = names;
                ContextMenuStrip menu = tree.ContextMenuStrip;
                menu.Items["newDefinedNameMenuItem"].PerformClick();
                // The new name refers to the selection, written absolute and qualified with its
                // sheet.
                Assert.Equal("=Sheet1!$B$2", host.Locked(() => host.Workbook.Names[0].RefersTo));
                foreach (string label in new[] { "", "Total" })
                {
                    // OnAfterLabelEdit is protected, so it is called through reflection to act as
                    // if a label edit had finished. The empty label is refused, so the name stays
                    // "BookName1"; "Total" then renames it.
                    typeof(TreeView).GetMethod("OnAfterLabelEdit", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(tree, new object[] { new NodeLabelEditEventArgs(tree.SelectedNode, label) });
                    Assert.Equal(label == "" ? "BookName1" : "Total", host.Locked(() => host.Workbook.Names[0].Name));
                }
            }
        }

        /// <summary>
        /// Protect sheet asks for a password and its confirmation (one that differs is refused),
        /// unprotect asks for it again (a wrong one is refused).
        /// </summary>
        [Fact]
        public void ProtectingTheSheetAsksForAPassword()
        {
            using (DialogHost host = new DialogHost())
            {
                Form explorer = host.OpenNode("WorkbookExplorer", "Sheet1");
                System.Collections.Generic.List<bool> refused = new System.Collections.Generic.List<bool>();
                // The handler is registered before the toggle that opens the password dialog. A
                // DialogResult still at None after OK means the dialog refused to close.
                DialogHost.WhenShown("PasswordDialog", dialog =>
                {
                    DialogHost.Find<TextBox>(dialog, "textBoxPassword").Text = "pw";
                    DialogHost.Find<TextBox>(dialog, "textBoxConfirm").Text = "px";
                    DialogHost.Click(dialog, "buttonOK");
                    refused.Add(dialog.DialogResult == DialogResult.None);
                    DialogHost.Find<TextBox>(dialog, "textBoxConfirm").Text = "pw";
                    DialogHost.Click(dialog, "buttonOK");
                });
                DialogHost.Toggle(explorer, "checkBoxProtectContents");
                DialogHost.Rethrow();
                Assert.True(host.Locked(() => host.Sheet.ProtectContents));
                DialogHost.WhenShown("PasswordDialog", dialog =>
                {
                    DialogHost.Find<TextBox>(dialog, "textBoxPassword").Text = "wrong";
                    DialogHost.Click(dialog, "buttonOK");
                    refused.Add(dialog.DialogResult == DialogResult.None);
                    DialogHost.Find<TextBox>(dialog, "textBoxPassword").Text = "pw";
                    DialogHost.Click(dialog, "buttonOK");
                });
                DialogHost.Toggle(explorer, "checkBoxProtectContents");
                DialogHost.Rethrow();
                Assert.False(host.Locked(() => host.Sheet.ProtectContents));
                // This checks that both refusals happened: the confirmation that differs and the
                // wrong password.
                Assert.Equal(new[] { true, true }, refused);
            }
        }

        /// <summary>Print Preview of the page setup panel shows the sheet's pages in the preview window.</summary>
        [Fact]
        public void PrintPreviewShowsTheSheet()
        {
            using (DialogHost host = new DialogHost())
            {
                host.Locked(() => host.Sheet.Cells["A1"].Value = "Printed");
                Form explorer = host.OpenNode("WorkbookExplorer", "Header");
                System.Drawing.Printing.PrintDocument shown = null;
                DialogHost.WhenShown("PrintPreviewWindow", preview =>
                {
                    // The document is kept for the assert, and the preview is closed so the click
                    // that opened it can return.
                    shown = ((PrintPreviewDialog)preview).Document;
                    preview.Close();
                });
                DialogHost.Click(explorer, "buttonPrintPreview");
                DialogHost.Rethrow();
                Assert.IsType<SpreadsheetGear.Drawing.Printing.WorkbookPrintDocument>(shown);
            }
        }
    }
}
