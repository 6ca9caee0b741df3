/*
 * Drives the Find and Replace dialog and the Sort explorer of a shown WorkbookView through
 * DialogHost, the way a user does: typing into boxes, clicking buttons, choosing list items and
 * opening tree nodes. Reads and writes of the workbook go through host.Locked, because the shown
 * view needs the workbook set's lock. Tests that change values in the shared Settings.Default save
 * them or write them back in finally, so later tests start from known dialog options and position.
 * Find All searches on a worker, so WaitFor pumps messages until the button text or the list
 * changes.
 */
using SpreadsheetGear;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Spreadsheet.Tests.Dialogs
{
    public class FindSortTests
    {
        public FindSortTests()
        {
            LicensedState.Ensure();
        }

        /// <summary>Find Next of a missing text shows an error; Replace All changes every match.</summary>
        [Fact]
        public void FindAndReplaceReplacesEveryMatch()
        {
            using (DialogHost host = new DialogHost())
            {
                // The lambda returns 0 only because Locked takes a Func; A1 and A3 contain apple
                // and A2 does not.
                host.Locked(() => { host.Sheet.Cells["A1"].Value = "apple"; host.Sheet.Cells["A2"].Value = "pear"; host.Sheet.Cells["A3"].Value = "apple pie"; return 0; });
                // The cast to the dialog base type gives the test access to its _errorProvider
                // field.
                RENNOTIA.Windows.Forms.DialogFormBase dialog = (RENNOTIA.Windows.Forms.DialogFormBase)host.Open("FindReplaceDialog");
                ComboBox find = DialogHost.Find<ComboBox>(dialog, "comboBoxFind");
                find.Text = "plum";
                DialogHost.Click(dialog, "buttonFindNext");
                // A search for plum finds nothing, and the dialog reports this as the error text
                // of the Find box.
                Assert.Equal("No match was found.", dialog._errorProvider.GetError(find));
                find.Text = "apple";
                DialogHost.Find<ComboBox>(dialog, "comboBoxReplace").Text = "fig";
                // Replace All replaces only the matched part of each cell: apple in A1 becomes
                // fig, apple pie in A3 becomes fig pie, and pear in A2 is left alone.
                DialogHost.Click(dialog, "buttonReplaceAll");
                Assert.Equal("fig", host.Locked(() => host.Sheet.Cells["A1"].Text));
                Assert.Equal("pear", host.Locked(() => host.Sheet.Cells["A2"].Text));
                Assert.Equal("fig pie", host.Locked(() => host.Sheet.Cells["A3"].Text));
            }
        }

        /// <summary>
        /// Find Next with the dialog over the right of the view, leaving a strip on the left: the
        /// view scrolls the match into that strip, not under the dialog.
        /// </summary>
        [Fact]
        public void FindNextShowsTheMatchBesideTheDialog()
        {
            SpreadsheetGear.Windows.Forms.Properties.Settings settings = SpreadsheetGear.Windows.Forms.Properties.Settings.Default;
            // The saved dialog position is kept here and written back in finally, so the shared
            // setting is restored after the dialog is moved, even when an assertion fails.
            Point location = settings.FindReplaceDialogLocation;
            try
            {
                using (DialogHost host = new DialogHost())
                {
                    host.Locked(() => { host.Sheet.Cells["F5"].Value = "needle"; return 0; });
                    Form dialog = host.Open("FindReplaceDialog");
                    Rectangle view = host.View.RectangleToScreen(host.View.ClientRectangle);
                    // Puts the dialog 221 pixels in from the left edge of the view and 22 pixels
                    // down, leaving a strip at the left of the view where the match can be shown.
                    dialog.Location = new Point(view.X + 221, view.Y + 22);
                    DialogHost.Find<ComboBox>(dialog, "comboBoxFind").Text = "needle";
                    DialogHost.Click(dialog, "buttonFindNext");
                    // Lets the view scroll and repaint before the position of the cell is read.
                    Application.DoEvents();
                    double x0, y0, x1, y1;
                    ((IApplicationWindow)host.View).RangeToLocation(4, 5, out x0, out y0);
                    ((IApplicationWindow)host.View).RangeToLocation(5, 6, out x1, out y1);
                    Rectangle cell = host.View.RectangleToScreen(new Rectangle((int)x0, (int)y0, (int)(x1 - x0), (int)(y1 - y0)));
                    // The match must lie wholly inside the view and must not overlap the dialog's
                    // bounds.
                    Assert.True(view.Contains(cell) && !cell.IntersectsWith(dialog.Bounds), cell + " under " + dialog.Bounds);
                    DialogHost.Click(dialog, "buttonClose");
                }
            }
            finally
            {
                settings.FindReplaceDialogLocation = location;
            }
        }

        /// <summary>
        /// Find All searches on its worker: while the workbook set is held elsewhere the dialog
        /// offers Stop Find, and Stop ends the search; a new Find All then lists every match.
        /// </summary>
        [Fact]
        public void FindAllCanBeStopped()
        {
            using (DialogHost host = new DialogHost())
            {
                // Assigning one value to A1:A3 fills all three cells, so a complete Find All lists
                // 3 matches.
                host.Locked(() => { host.Sheet.Cells["A1:A3"].Value = "apple"; return 0; });
                Form dialog = host.Open("FindReplaceDialog");
                DialogHost.Find<ComboBox>(dialog, "comboBoxFind").Text = "apple";
                Button findAll = DialogHost.Find<Button>(dialog, "buttonFindAll");
                ListView list = DialogHost.Find<ListView>(dialog, "listViewRanges");
                // While the test thread holds the lock, the search cannot read the workbook, so it
                // keeps running long enough to be stopped.
                host.Workbook.WorkbookSet.GetLock();
                try
                {
                    findAll.PerformClick();
                    // During the search the Find All button reads Stop Find, and clicking it again
                    // stops the search.
                    WaitFor(() => findAll.Text == "Stop Find");
                    findAll.PerformClick();
                }
                finally
                {
                    // Released in finally so that a failed wait cannot leave the test thread
                    // holding the lock.
                    host.Workbook.WorkbookSet.ReleaseLock();
                }
                WaitFor(() => findAll.Text == "Find All");
                // The stopped search listed no matches.
                Assert.Equal(0, list.VirtualListSize);
                findAll.PerformClick();
                // With the lock free, a new Find All completes and lists all three cells.
                WaitFor(() => list.VirtualListSize == 3);
            }
        }

        private static void WaitFor(System.Func<bool> done)
        {
            System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
            while (!done() && clock.ElapsedMilliseconds < 5000)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(5);
            }
            Assert.True(done());
        }

        /// <summary>Find and Replace closed with Within set to Workbook and Match case ticked opens again with them.</summary>
        [Fact]
        public void FindAndReplaceOpensAgainWithTheOptionsLastUsed()
        {
            SpreadsheetGear.Windows.Forms.Properties.Settings settings = SpreadsheetGear.Windows.Forms.Properties.Settings.Default;
            try
            {
                using (DialogHost host = new DialogHost())
                {
                    Form dialog = host.Open("FindReplaceDialog");
                    // Within is set to Workbook and Match case is ticked; the dialog is then
                    // closed and opened again to check that both were kept.
                    DialogHost.Choose(dialog, "comboBoxWithin", "Workbook");
                    DialogHost.Toggle(dialog, "checkBoxCaseSensitive");
                    DialogHost.Click(dialog, "buttonClose");
                    dialog = host.Open("FindReplaceDialog");
                    Assert.Equal("Workbook True", DialogHost.Find<ComboBox>(dialog, "comboBoxWithin").Text + " " + DialogHost.Find<CheckBox>(dialog, "checkBoxCaseSensitive").Checked);
                    DialogHost.Click(dialog, "buttonClose");
                }
            }
            finally
            {
                // Writes back Within 0 and an unticked Match case, so later tests start from these
                // values whatever this test left behind.
                settings.FindWithin = 0;
                settings.FindCaseSensitive = false;
            }
        }

        /// <summary>Sort with the first key ascending, then with the key's order set to descending.</summary>
        [Fact]
        public void TheSortExplorerSortsTheSelection()
        {
            using (DialogHost host = new DialogHost())
            {
                // A1:A3 start as 3, 1, 2.
                host.Locked(() => { host.Sheet.Cells["A1"].Value = 3; host.Sheet.Cells["A2"].Value = 1; host.Sheet.Cells["A3"].Value = 2; return 0; });
                host.Select("A1:A3");
                Form explorer = host.Open("SortExplorer");
                // Sorting the selection at once, with no key changed, orders it ascending: 1 2 3.
                DialogHost.Click(explorer, "buttonSort");
                Assert.Equal("1 2 3", host.Locked(() => host.Sheet.Cells["A1"].Text + " " + host.Sheet.Cells["A2"].Text + " " + host.Sheet.Cells["A3"].Text));
                // Opening the explorer at Key 1 shows that key's panel, where descending order is
                // chosen; the second sort gives 3 2 1.
                explorer = host.OpenNode("SortExplorer", "Key 1");
                DialogHost.Find<RadioButton>(explorer, "radioButtonOrderDescending").Checked = true;
                DialogHost.Click(explorer, "buttonSort");
                Assert.Equal("3 2 1", host.Locked(() => host.Sheet.Cells["A1"].Text + " " + host.Sheet.Cells["A2"].Text + " " + host.Sheet.Cells["A3"].Text));
            }
        }

        /// <summary>A top-to-bottom sort offers the columns as keys and sorts the rows by the one picked.</summary>
        [Fact]
        public void TheSortExplorerOffersTheColumnsAsKeys()
        {
            using (DialogHost host = new DialogHost())
            {
                // Column A holds 1, 2, 3 and column B holds 3, 1, 2.
                host.Locked(() => { host.Sheet.Cells["A1:B3"].Value = new object[,] { { 1, 3 }, { 2, 1 }, { 3, 2 } }; return 0; });
                host.Select("A1:B3");
                Form explorer = host.OpenNode("SortExplorer", "Key 1");
                // Sorting the rows by column B ascending puts B's values in the order 1, 2, 3 and
                // carries A's values along as 2, 3, 1, which is what A1:A3 read afterwards.
                DialogHost.Choose(explorer, "listBoxKey", "Column B");
                DialogHost.Click(explorer, "buttonSort");
                Assert.Equal("2 3 1", host.Locked(() => host.Sheet.Cells["A1"].Text + " " + host.Sheet.Cells["A2"].Text + " " + host.Sheet.Cells["A3"].Text));
            }
        }
    }
}
