using SpreadsheetGear;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Spreadsheet.Tests.Dialogs
{
    /// <summary>The dialogs of the AutoFilter drop-down of A1:A6 (a header, then 2 to 6).</summary>
    public class AutoFilterDialogTests
    {
        public AutoFilterDialogTests()
        {
            LicensedState.Ensure();
        }

        /// <summary>Filters A1:A6 and opens the column's drop-down with a click.</summary>
        private static AutoFilterButton OpenDropDown(DialogHost host)
        {
            host.Locked(() =>
            {
                host.Sheet.Cells["A1"].Value = "N";
                // Row indexes are zero-based: rows 1 to 5 are A2:A6 and get the values 2 to 6.
                for (int row = 1; row < 6; row++)
                    host.Sheet.Cells[row, 0].Value = row + 1;
                host.Sheet.Cells["A1:A6"].AutoFilter();
                // The returned 0 is unused; Locked is given a function that returns a value.
                return 0;
            });
            // DoEvents lets the view add the filter button before FindButton searches for it.
            Application.DoEvents();
            AutoFilterButton button = FindButton(host.View);
            // OnMouseDown is protected, so it is invoked by reflection. A left press at (5, 5)
            // inside the button opens its drop-down.
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(button, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
            return button;
        }

        /// <summary>Clicks an item of the open drop-down, which opens the dialog.</summary>
        private static Form OpenFromDropDown(DialogHost host, string item, string dialogName)
        {
            ToolStripItem found = FindItem(OpenDropDown(host).GetDropDown().Items, item);
            Assert.NotNull(found);
            found.PerformClick();
            // The dialog is found among open forms by its Name, and only once it is visible.
            foreach (Form form in Application.OpenForms)
            {
                if (form.Name == dialogName && form.Visible)
                    return form;
            }
            throw new Xunit.Sdk.XunitException(dialogName + " did not open");
        }

        private static ToolStripItem FindItem(ToolStripItemCollection items, string name)
        {
            foreach (ToolStripItem item in items)
            {
                ToolStripDropDownItem menu = item as ToolStripDropDownItem;
                // The search is depth-first through submenus, and the first item with the name
                // wins. It returns null when none matches.
                ToolStripItem found = item.Name == name ? item : menu != null ? FindItem(menu.DropDownItems, name) : null;
                if (found != null)
                    return found;
            }
            return null;
        }

        private static AutoFilterButton FindButton(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                // The search is depth-first and returns null if the view holds no filter button.
                AutoFilterButton found = child as AutoFilterButton ?? FindButton(child);
                if (found != null)
                    return found;
            }
            return null;
        }

        private static string Shown(DialogHost host)
        {
            return host.Locked(() =>
            {
                string shown = "";
                for (int row = 1; row < 6; row++)
                    shown += host.Sheet.Cells[row, 0].RowHeight == 0 ? "" : host.Sheet.Cells[row, 0].Text;
                return shown;
            });
        }

        [Fact]
        public void GreaterThanShowsTheGreaterRows()
        {
            using (DialogHost host = new DialogHost())
            {
                Form dialog = OpenFromDropDown(host, "filterGreaterThanMenuItem", "AutoFilterCustomDialog");
                // Greater than 4 keeps 5 and 6.
                DialogHost.Find<TextBox>(dialog, "textBoxValue1").Text = "4";
                DialogHost.Click(dialog, "buttonOK");
                Assert.False(dialog.Visible);
                Assert.Equal("56", Shown(host));
            }
        }

        /// <summary>200 percent is refused; the top 2 items are shown.</summary>
        [Fact]
        public void TopTenShowsTheTopItems()
        {
            using (DialogHost host = new DialogHost())
            {
                Form dialog = OpenFromDropDown(host, "filterTopItemsCustomMenuItem", "AutoFilterTop10Dialog");
                NumericUpDown count = DialogHost.Find<NumericUpDown>(dialog, "numericUpDownCount");
                // 200 percent is over 100, so OK is refused and the dialog stays open.
                DialogHost.Choose(dialog, "comboBoxItemsPercent", "Percent");
                count.Value = 200;
                DialogHost.Click(dialog, "buttonOK");
                Assert.True(dialog.Visible);
                DialogHost.Choose(dialog, "comboBoxItemsPercent", "Items");
                // The top 2 of 2 to 6 are 5 and 6.
                count.Value = 2;
                DialogHost.Click(dialog, "buttonOK");
                Assert.False(dialog.Visible);
                Assert.Equal("56", Shown(host));
            }
        }

        /// <summary>
        /// The drop-down makes no item for the date dialog, so it is opened with the call that
        /// AutoFilterMenu.ShowDateDialog makes, on the column's menu: Today keeps today's row.
        /// </summary>
        [Fact]
        public void TheDateDialogShowsTodaysRows()
        {
            using (DialogHost host = new DialogHost())
            {
                AutoFilterMenu menu = OpenDropDown(host).GetModel();
                host.Locked(() =>
                {
                    for (int row = 1; row < 6; row++)
                        host.Sheet.Cells[row, 0].Value = System.DateTime.Today.AddDays(row - 3);
                    return 0;
                });
                Form dialog = (Form)host.Context.ShowExplorerWithOptions(menu.MenuBuilder(), "AutoFilterDateDialog", DialogArgs.Create(menu, null, false, false, false, true));
                DialogHost.Choose(dialog, "comboBoxCriteria", "Today");
                DialogHost.Click(dialog, "buttonOK");
                Assert.False(dialog.Visible);
                // The first shown row must hold today as an OLE Automation date. 0.0, returned
                // when no row is shown, fails the assert.
                Assert.Equal(System.DateTime.Today.ToOADate(), host.Locked(() =>
                {
                    for (int row = 1; row < 6; row++)
                        if (host.Sheet.Cells[row, 0].RowHeight != 0)
                            return (double)host.Sheet.Cells[row, 0].Value;
                    return 0.0;
                }));
            }
        }
    }
}
