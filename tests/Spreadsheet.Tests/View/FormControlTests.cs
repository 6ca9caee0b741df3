using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using System.Windows.Forms;
using Xunit;

namespace Spreadsheet.Tests.View
{
    public class FormControlTests
    {
        public FormControlTests()
        {
            LicensedState.Ensure();
        }

        [Fact]
        public void AListValidationShowsItsArrowAndAPickSetsTheCell()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            workbook.Worksheets[0].Cells["B2"].Validation.Add(ValidationType.List, ValidationAlertStyle.Stop, ValidationOperator.Default, "a,b,c", null);
            using (var view = new ViewHost(workbook))
            {
                view.Click(view.At("B2"));
                ListDropDownControl arrow = view.Child<ListDropDownControl>();
                // The null check sits inside the assert so that a missing arrow fails the test
                // instead of throwing.
                Assert.True(arrow != null && arrow.Visible);
                ViewHost.ClickControl(arrow);
                ListBox list = arrow.GetListBox();
                // The list lies in its drop-down and shows every item.
                Assert.True(arrow.GetDropDown().ClientRectangle.Contains(list.Bounds), list.Bounds.ToString());
                // Index 2 is "c", the last item.
                Assert.True(list.ClientRectangle.Contains(list.GetItemRectangle(2)), list.ClientRectangle.ToString());
                // A click on the second item picks it and closes the list.
                ViewHost.ClickItem(list, 1);
                Assert.Equal("b", view.Value("B2"));
                // Mono's tool strips fail in their finalizer when left undisposed.
                arrow.GetDropDown().Dispose();
            }
        }

        [Fact]
        public void RetryOnAStopValidationReturnsToTheEditorWithTheText()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            workbook.Worksheets[0].Cells["A1"].Validation.Add(ValidationType.WholeNumber, ValidationAlertStyle.Stop, ValidationOperator.Between, "1", "10");
            int prompts = 0;
            // The first prompt is answered Retry, any further one Cancel, which ends the edit.
            var timer = new Timer { Interval = 50 };
            // A Windows Forms timer ticks on the UI thread, and the modal prompt keeps pumping
            // messages while it is open, so the tick can click its buttons. Forms that are not
            // visible are skipped, and each tick clicks at most one button.
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                    foreach (Control c in form.Controls)
                        if (form.Visible && c is Button b && b.Text == (prompts == 0 ? "Retry" : "Cancel"))
                        {
                            prompts++;
                            b.PerformClick();
                            return;
                        }
            };
            using (var view = new ViewHost(workbook))
            {
                timer.Start();
                view.Type("99");
                view.EditorKey(Keys.Enter);
                view.Settle();
                // The timer is disposed before the asserts so that no later tick can click another
                // prompt.
                timer.Dispose();
                Assert.Equal(1, prompts);
                // Retry reopens the editor with the rejected text still in it, and the cell keeps
                // no value.
                Assert.Equal("99", view.FocusedEditor()?.Text);
                Assert.Null(view.Value("A1"));
                // Escape closes the editor before the view is disposed.
                view.EditorKey(Keys.Escape);
            }
        }

        [Fact]
        public void AButtonWithoutCaptionIsDrawn()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            workbook.Worksheets[0].Shapes.AddFormControl(FormControlType.ButtonControl, 100, 60, 80, 20);
            using (var view = new ViewHost(workbook))
            {
                // A paint that throws shows a red X in place of the whole view.
                view.Draw();
                Assert.NotNull(view.Child<Button>());
            }
        }

        [Fact]
        public void LinkedControlsFollowTheirCells()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IShapes shapes = workbook.Worksheets[0].Shapes;
            shapes.AddFormControl(FormControlType.CheckBox, 100, 60, 80, 20).ControlFormat.LinkedCell = "A1";
            workbook.Worksheets[0].Cells["C1:C2"].Value = "x";
            shapes.AddFormControl(FormControlType.ListBox, 100, 100, 80, 60).ControlFormat.ListFillRange = "C1:C2";
            using (var view = new ViewHost(workbook))
            {
                // Typed into A1, the checkbox's linked cell. The new value checks the box.
                view.Type("TRUE");
                view.EditorKey(Keys.Enter);
                view.Settle();
                view.Click(view.At("C1"));
                view.Type("z");
                view.EditorKey(Keys.Enter);
                view.Settle();
                Assert.True(view.Child<CheckBox>().Checked);
                // Editing C1 refreshes the list box's first item.
                Assert.Equal("z", view.Child<ListBox>().Items[0]);
            }
        }

        [Fact]
        public void ListIndexCountsFromOneAsTheLinkedCellDoes()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            workbook.Worksheets[0].Cells["C1:C3"].Value = "x";
            IControlFormat list = workbook.Worksheets[0].Shapes.AddFormControl(FormControlType.ListBox, 100, 100, 80, 60).ControlFormat;
            list.ListFillRange = "C1:C3";
            list.LinkedCell = "A1";
            using (var view = new ViewHost(workbook))
            {
                ListBox box = view.Child<ListBox>();
                // A click on zero-based item 1 writes 2 to the linked cell, because ListIndex
                // counts from one.
                ViewHost.ClickItem(box, 1);
                Assert.Equal(2.0, view.Value("A1"));
                Assert.Equal(2, view.Locked(() => list.ListIndex));
                view.Type("3");
                view.EditorKey(Keys.Enter);
                view.Settle();
                Assert.Equal(3, view.Locked(() => list.ListIndex));
                // ListIndex 3 selects zero-based item 2 in the box.
                Assert.Equal(2, box.SelectedIndex);
                // Setting ListIndex writes back to the linked cell.
                view.Locked(() => list.ListIndex = 1);
                Assert.Equal(1.0, view.Value("A1"));
            }
        }
    }
}
