using SpreadsheetGear;
using SpreadsheetGear.Commands;
using System.Windows.Forms;
using Xunit;

namespace Spreadsheet.Tests.Dialogs
{
    /// <summary>
    /// Each test opens one dialog through DialogHost, sets its controls by name, clicks a button,
    /// then reads the workbook to see what the dialog did.
    /// </summary>
    public class SmallDialogTests
    {
        public SmallDialogTests()
        {
            // xUnit creates a new instance for every test, so this runs before each one.
            LicensedState.Ensure();
        }

        [Fact]
        public void GoToSelectsTheReferenceAndKeepsABadOneOpen()
        {
            using (DialogHost host = new DialogHost())
            {
                Form dialog = host.Open("GotoDialog");
                // This text is no cell reference, so OK must leave the dialog open; the same
                // dialog instance is then given a good reference.
                DialogHost.Find<TextBox>(dialog, "textBoxReference").Text = "no such place";
                DialogHost.Click(dialog, "buttonOK");
                Assert.True(dialog.Visible);
                DialogHost.Find<TextBox>(dialog, "textBoxReference").Text = "C5";
                DialogHost.Click(dialog, "buttonOK");
                Assert.False(dialog.Visible);
                // The address is read back absolute, so typing C5 gives "$C$5".
                Assert.Equal("$C$5", host.Locked(() => host.Sheet.WindowInfo.ActiveCell.Address));
            }
        }

        /// <summary>Column width, row height and standard width: B2 selected, a size typed.</summary>
        [Theory]
        [InlineData("ColumnWidthDialog", "20", 20.0)]
        [InlineData("RowHeightDialog", "30", 30.0)]
        [InlineData("StandardWidthDialog", "12", 12.0)]
        [InlineData("ColumnWidthDialog", "300", -1.0)]
        public void ASizeDialogSetsTheSizeOrRefusesOneOutOfRange(string key, string text, double expected)
        {
            using (DialogHost host = new DialogHost())
            {
                host.Select("B2");
                IRange b2 = host.Locked(() => host.Sheet.Cells["B2"]);
                // The getter is chosen once from the key and read both before and after, so the
                // test compares the same property each time.
                System.Func<double> size = key == "RowHeightDialog" ? (System.Func<double>)(() => b2.RowHeight)
                    : key == "StandardWidthDialog" ? (System.Func<double>)(() => host.Sheet.StandardWidth) : () => b2.ColumnWidth;
                // This is read before opening because the dialog starts with the current size in
                // textBoxValue.
                double before = host.Locked(size);
                Form dialog = host.Open(key);
                Assert.Equal(before, double.Parse(DialogHost.Find<TextBox>(dialog, "textBoxValue").Text));
                DialogHost.Find<TextBox>(dialog, "textBoxValue").Text = text;
                DialogHost.Click(dialog, "buttonOK");
                // A negative expected value marks the refused case. For ("ColumnWidthDialog",
                // "300", -1), the dialog stays visible and the width stays at before.
                Assert.Equal(expected < 0, dialog.Visible);
                // The last argument rounds both sides to one decimal place, so small rounding of
                // stored sizes is ignored.
                Assert.Equal(expected < 0 ? before : expected, host.Locked(size), 1);
            }
        }

        /// <summary>Insert and delete cells at B2 (B2 x, B3 y, C2 z), with the choice a user clicks.</summary>
        [Theory]
        [InlineData("InsertCellsDialog", "radioButtonShiftDown", "B3", "x")]
        [InlineData("InsertCellsDialog", "radioButtonShiftRight", "C2", "x")]
        [InlineData("InsertCellsDialog", "radioButtonEntireRow", "B3", "x")]
        [InlineData("DeleteCellsDialog", "radioButtonShiftUp", "B2", "y")]
        [InlineData("DeleteCellsDialog", "radioButtonEntireColumn", "B2", "z")]
        public void InsertOrDeleteCellsShiftsTheCells(string key, string choice, string cell, string expected)
        {
            using (DialogHost host = new DialogHost())
            {
                // Three different values show which way the cells moved. Shift down or an inserted
                // row puts x in B3, shift right puts x in C2, shift up brings y from B3 into B2,
                // and deleting column B brings z from C2 into B2.
                host.Locked(() => host.Sheet.Cells["B2"].Value = "x");
                host.Locked(() => host.Sheet.Cells["B3"].Value = "y");
                host.Locked(() => host.Sheet.Cells["C2"].Value = "z");
                host.Select("B2");
                Form dialog = host.Open(key);
                DialogHost.Find<RadioButton>(dialog, choice).Checked = true;
                DialogHost.Click(dialog, "buttonOK");
                Assert.False(dialog.Visible);
                Assert.Equal(expected, host.Locked(() => host.Sheet.Cells[cell].Text));
            }
        }

        /// <summary>Group then ungroup the rows, or the columns, of B2:C4; level 1 hides them only while grouped.</summary>
        [Theory]
        [InlineData("radioButtonRows")]
        [InlineData("radioButtonColumns")]
        public void GroupAndUngroupChangeTheOutline(string choice)
        {
            using (DialogHost host = new DialogHost())
            {
                host.Select("B2:C4");
                IRange b3 = host.Locked(() => host.Sheet.Cells["B3"]);
                // Group and then Ungroup run on the same selection, so the second pass checks that
                // the grouping made by the first is removed.
                foreach (string key in new[] { "GroupDialog", "UngroupDialog" })
                {
                    Form dialog = host.Open(key);
                    DialogHost.Find<RadioButton>(dialog, choice).Checked = true;
                    DialogHost.Click(dialog, "buttonOK");
                    Assert.False(dialog.Visible);
                    bool hidden = host.Locked(() =>
                    {
                        // This collapses the outline to level 1 for rows and columns, which hides
                        // B3 only while it is grouped. Level 2 is shown again before returning so
                        // the next dialog starts with everything visible.
                        host.Sheet.Outline.ShowLevels(1, 1);
                        // A hidden row has height 0 and a hidden column has width 0.
                        bool result = (choice == "radioButtonRows" ? b3.RowHeight : b3.ColumnWidth) == 0;
                        host.Sheet.Outline.ShowLevels(2, 2);
                        return result;
                    });
                    Assert.Equal(key == "GroupDialog", hidden);
                }
            }
        }

        /// <summary>A1:A5 from 1 in steps of 2; a step that is no number keeps the dialog open.</summary>
        [Fact]
        public void DataSeriesFillsTheSelection()
        {
            using (DialogHost host = new DialogHost())
            {
                host.Locked(() => host.Sheet.Cells["A1"].Value = 1);
                host.Select("A1:A5");
                Form dialog = host.Open("DataSeriesDialog");
                Assert.True(DialogHost.Find<RadioButton>(dialog, "radioButtonSeriesIn1").Checked);
                // "two" is no number, so OK must keep the dialog open.
                DialogHost.Find<TextBox>(dialog, "textBoxStep").Text = "two";
                DialogHost.Click(dialog, "buttonOK");
                Assert.True(dialog.Visible);
                DialogHost.Find<TextBox>(dialog, "textBoxStep").Text = "2";
                DialogHost.Click(dialog, "buttonOK");
                Assert.False(dialog.Visible);
                // Starting at 1 with a step of 2 fills A1:A5 with 1, 3, 5, 7, 9, so A5 ends at 9.
                Assert.Equal(9.0, host.Locked(() => host.Sheet.Cells["A5"].Value));
            }
        }

        /// <summary>B1 = A1 * 3 reaches 12 by changing A1; a constant as the set cell is refused.</summary>
        [Fact]
        public void GoalSeekChangesTheCell()
        {
            using (DialogHost host = new DialogHost())
            {
                // The block returns 0 only so it has a value, like the single assignments used
                // elsewhere with Locked.
                host.Locked(() => { host.Sheet.Cells["A1"].Value = 1; host.Sheet.Cells["B1"].Formula = "=A1*3"; return 0; });
                host.Select("A1");
                Form dialog = host.Open("GoalSeekDialog");
                // The set cell starts out as the selected cell.
                Assert.Equal("A1", DialogHost.Find<TextBox>(dialog, "textBoxSetCell").Text);
                DialogHost.Find<TextBox>(dialog, "textBoxToValue").Text = "12";
                DialogHost.Find<TextBox>(dialog, "textBoxChangingCell").Text = "A1";
                DialogHost.Click(dialog, "buttonOK");
                // A1 holds a constant, so it is refused as the set cell and the dialog stays open.
                Assert.True(dialog.Visible);
                DialogHost.Find<TextBox>(dialog, "textBoxSetCell").Text = "B1";
                DialogHost.Click(dialog, "buttonOK");
                Assert.False(dialog.Visible);
                // B1 = A1 * 3 = 12 gives A1 = 4. Goal seek reaches this by iterating, so the
                // comparison is rounded to six decimal places.
                Assert.Equal(4.0, (double)host.Locked(() => host.Sheet.Cells["A1"].Value), 6);
            }
        }

        /// <summary>Manual calculation, and a maximum of iterations applied with Enter; 0 is out of range.</summary>
        [Fact]
        public void OptionsSetTheWorkbookSetsCalculation()
        {
            using (DialogHost host = new DialogHost())
            {
                Form dialog = host.Open("OptionsDialog");
                // Checking the radio button changes the workbook set at once, with no OK click.
                DialogHost.Find<RadioButton>(dialog, "radioButtonCalcManual").Checked = true;
                Assert.Equal(Calculation.Manual, host.Locked(() => host.Workbook.WorkbookSet.Calculation));
                TextBox iterations = DialogHost.Find<TextBox>(dialog, "textBoxMaxIterations");
                // "0" is out of range and leaves the value unchanged; "50" is then applied.
                foreach (string text in new[] { "0", "50" })
                {
                    iterations.Text = text;
                    DialogHost.PressEnter(iterations);
                }
                Assert.Equal(50, host.Locked(() => host.Workbook.WorkbookSet.MaxIterations));
                // A second out-of-range value must still leave the earlier 50 in place.
                iterations.Text = "0";
                DialogHost.PressEnter(iterations);
                Assert.Equal(50, host.Locked(() => host.Workbook.WorkbookSet.MaxIterations));
                // This dialog closes with buttonClose rather than OK.
                DialogHost.Click(dialog, "buttonClose");
                Assert.False(dialog.Visible);
            }
        }

        [Fact]
        public void AboutShowsTheProductAndCloses()
        {
            using (DialogHost host = new DialogHost())
            {
                Form dialog = host.Open("AboutDialog");
                Assert.NotEqual("", DialogHost.Find<Label>(dialog, "labelProductInfo").Text);
                DialogHost.Click(dialog, "buttonOK");
                Assert.False(dialog.Visible);
            }
        }

        /// <summary>A1 (2) copied, pasted on B1 (3) as values with Add.</summary>
        [Fact]
        public void PasteSpecialAddsTheCopiedValues()
        {
            using (DialogHost host = new DialogHost())
            {
                host.Locked(() => { host.Sheet.Cells["A1"].Value = 2; host.Sheet.Cells["B1"].Value = 3; return 0; });
                // The copy runs as a command on A1, so the paste special dialog has a copied range
                // to paste from.
                CommandManager manager = host.Workbook.WorkbookSet.CommandManager;
                host.Locked(() => manager.Execute(manager.CreateCommandCopy(host.Sheet.Cells["A1"])));
                host.Select("B1");
                Form dialog = host.Open("PasteSpecialDialog");
                DialogHost.Find<RadioButton>(dialog, "radioButtonPaste2").Checked = true;
                DialogHost.Find<RadioButton>(dialog, "radioButtonOperation1").Checked = true;
                DialogHost.Click(dialog, "buttonOK");
                Assert.False(dialog.Visible);
                // B1 becomes 3 + 2 = 5.
                Assert.Equal(5.0, host.Locked(() => host.Sheet.Cells["B1"].Value));
            }
        }
    }
}
