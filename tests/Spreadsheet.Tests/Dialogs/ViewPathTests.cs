using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Spreadsheet.Tests.Dialogs
{
    /// <summary>The view's own ways to a dialog: its keys and its context menu.</summary>
    public class ViewPathTests
    {
        public ViewPathTests()
        {
            LicensedState.Ensure();
        }

        /// <summary>
        /// Returns the first visible open form with this name, or null. A null return makes
        /// Assert.NotNull fail instead of the test throwing.
        /// </summary>
        private static Form OpenForm(string name)
        {
            foreach (Form form in Application.OpenForms)
            {
                if (form.Name == name && form.Visible)
                    return form;
            }
            return null;
        }

        [Theory]
        [InlineData(Keys.F5, "GotoDialog")]
        [InlineData(Keys.F6, "WorkbookExplorer")]
        public void AKeyOpensItsDialog(Keys keys, string name)
        {
            using (DialogHost host = new DialogHost())
            {
                host.View.Focus();
                // OnKeyDown is protected, so it is called through reflection to give the view the
                // key without sending real input.
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(host.View, new object[] { new KeyEventArgs(keys) });
                Form dialog = OpenForm(name);
                Assert.NotNull(dialog);
                // OpenForm searches every open form, so a dialog left visible here could satisfy a
                // later test.
                dialog.Close();
            }
        }

        [Theory]
        [InlineData("gotoMenuItem", "GotoDialog")]
        [InlineData("findReplaceMenuItem", "FindReplaceDialog")]
        [InlineData("insertCellsMenuItem", "InsertCellsDialog")]
        [InlineData("deleteCellsMenuItem", "DeleteCellsDialog")]
        [InlineData("rangeExplorerMenuItem", "RangeExplorer")]
        [InlineData("workbookExplorerMenuItem", "WorkbookExplorer")]
        public void AContextMenuItemOpensItsDialog(string item, string name)
        {
            using (DialogHost host = new DialogHost())
            {
                host.Select("B2");
                ContextMenuStrip menu = host.View.ContextMenuStrip;
                menu.Show(host.View, 10, 10);
                // Passing true also searches submenus.
                ToolStripItem[] found = menu.Items.Find(item, true);
                Assert.NotEmpty(found);
                found[0].PerformClick();
                menu.Close();
                Form dialog = OpenForm(name);
                Assert.NotNull(dialog);
                dialog.Close();
            }
        }
    }
}
