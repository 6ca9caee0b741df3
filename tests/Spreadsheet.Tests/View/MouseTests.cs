using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Spreadsheet.Tests.View
{
    public class MouseTests
    {
        public MouseTests()
        {
            LicensedState.Ensure();
        }

        [Fact]
        public void ADoubleClickEditsTheCell()
        {
            using (var view = new ViewHost(Factory.GetWorkbook()))
            {
                view.Locked(() => view.Sheet.Cells["B2"].Value = "abc");
                view.Settle();
                view.Click(view.At("B2"), MouseButtons.Left, 2);
                Assert.Equal("abc", view.FocusedEditor()?.Text);
            }
        }

        [Fact]
        public void DraggingAShapeMovesIt()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            // Left 100 and top 40 with size 60 put the oval's centre at 130, 70, the point clicked
            // and dragged below.
            IShape oval = workbook.Worksheets[0].Shapes.AddShape(AutoShapeType.Oval, 100, 40, 60, 60);
            using (var view = new ViewHost(workbook))
            {
                Point centre = view.OnSheet(130, 70);
                // The first click selects the shape, so the drag that follows moves it rather than
                // selecting cells.
                view.Click(centre);
                view.Drag(centre, new Point(centre.X + 60, centre.Y + 30));
                // The 60 by 30 pixel drag may come out as a different number of points, so the
                // ranges accept a move of 30 to 60 across and 10 to 40 down.
                Assert.InRange(view.Locked(() => oval.Left), 100 + 30, 100 + 60);
                Assert.InRange(view.Locked(() => oval.Top), 40 + 10, 40 + 40);
            }
        }

        [Fact]
        public void TheFillHandleExtendsASeries()
        {
            using (var view = new ViewHost(Factory.GetWorkbook()))
            {
                view.Locked(() => { view.Sheet.Cells["A1"].Value = 1.0; view.Sheet.Cells["A2"].Value = 2.0; });
                // Both cells must be selected for the fill to see a step of 1; then dragging A2's
                // corner to A5 gives 3, 4, 5.
                view.Drag(view.At("A1"), view.At("A2"));
                view.Drag(view.Corner("A2"), view.At("A5"));
                Assert.Equal(5.0, view.Value("A5"));
            }
        }

        [Fact]
        public void DraggingAColumnHeaderEdgeResizesTheColumn()
        {
            using (var view = new ViewHost(Factory.GetWorkbook()))
            {
                double before = view.Locked(() => view.Sheet.Cells["A1"].ColumnWidth);
                Point corner = view.Corner("A1");
                // One row height above A1 lands in the column headers, on the right edge of column
                // A.
                int headerY = view.At("A1").Y - (view.At("A2").Y - view.At("A1").Y);
                view.Drag(new Point(corner.X, headerY), new Point(corner.X + 40, headerY));
                // The 40 pixel drag must widen the column by more than 3.
                Assert.True(view.Locked(() => view.Sheet.Cells["A1"].ColumnWidth) > before + 3);
            }
        }

        [Fact]
        public void ClickingAHyperlinkFollowsIt()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            // Adding a worksheet makes Sheet2 the shown sheet, so Sheet1 is selected again before
            // the view opens.
            workbook.Worksheets.Add();
            workbook.Worksheets[0].Select();
            workbook.Worksheets[0].Cells.Hyperlinks.Add(workbook.Worksheets[0].Cells["B2"], null, "Sheet2!C5", null, "go");
            using (var view = new ViewHost(workbook))
            {
                view.Click(view.At("B2"));
                Assert.Equal("Sheet2", view.Locked(() => view.Sheet.Name));
                Assert.Equal("$C$5", view.Active);
            }
        }

        [Fact]
        public void ACheckBoxOnTheSheetSetsItsLinkedCell()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IShape box = workbook.Worksheets[0].Shapes.AddFormControl(FormControlType.CheckBox, 100, 60, 80, 20);
            box.ControlFormat.LinkedCell = "A1";
            using (var view = new ViewHost(workbook))
            {
                CheckBox check = view.Child<CheckBox>();
                Assert.NotNull(check);
                // Linked and shown, the box leaves its cell alone until it is clicked.
                Assert.Null(view.Value("A1"));
                // Clicking checks the box, and A1 then holds true.
                ViewHost.ClickControl(check);
                Assert.Equal(true, view.Value("A1"));
            }
        }

        [Fact]
        public void TheAutoFilterDropDownSortsTheColumn()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IRange cells = workbook.Worksheets[0].Cells;
            cells["A1"].Value = "Name";
            cells["A2"].Value = "x";
            cells["A3"].Value = "y";
            cells["A1:A3"].AutoFilter();
            using (var view = new ViewHost(workbook))
            {
                AutoFilterButton button = view.Child<AutoFilterButton>();
                ViewHost.ClickControl(button);
                ToolStripDropDown menu = button.GetDropDown();
                Assert.True(menu.Visible);
                // Sorting descending puts y above x under the header row.
                menu.Items["sortDescendingMenuItem"].PerformClick();
                // Lets the view handle the messages the click queued before the cells are read.
                ViewHost.Pump();
                Assert.Equal("y", view.Value("A2"));
                Assert.Equal("x", view.Value("A3"));
                // Mono's tool strips fail in their finalizer when left undisposed.
                menu.Dispose();

                // A filter turned off and on while the sheet is shown gets its button again.
                view.Locked(() => { cells["A1:A3"].AutoFilter(); cells["A1:A3"].AutoFilter(); });
                view.Settle();
                Assert.NotNull(view.Child<AutoFilterButton>());
            }
        }
    }
}
