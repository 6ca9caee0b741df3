using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Windows.Forms;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Spreadsheet.Tests.View
{
    public class ViewTests
    {
        public ViewTests()
        {
            LicensedState.Ensure();
        }

        [Fact]
        public void ShowsTheCellsOfTheSheet()
        {
            using (var view = new ViewHost(Factory.GetWorkbook()))
            {
                Point b2 = view.At("B2");
                // The box is 60 by 14 around B2's centre, inside the cell.
                var cell = new Rectangle(b2.X - 30, b2.Y - 7, 60, 14);
                int empty = ViewHost.Dark(view.Draw(), cell);
                view.Locked(() => view.Sheet.Cells["B2"].Value = "WWWW");
                int filled = ViewHost.Dark(view.Draw(), cell);
                Assert.Equal(0, empty);
                Assert.True(filled > 20, "text pixels: " + filled);

                // The headers carry their letters and numbers; a selected range is shaded.
                Point c3 = view.At("C3");
                view.Drag(view.At("B2"), c3);
                Bitmap bitmap = view.Draw();
                // These strips are the column header above C3 and the row header left of it, each
                // required to hold some dark text.
                Assert.True(ViewHost.Dark(bitmap, new Rectangle(c3.X - 10, 0, 20, view.At("A1").Y - 8)) > 5);
                Assert.True(ViewHost.Dark(bitmap, new Rectangle(0, c3.Y - 6, view.At("A1").X - 30, 12)) > 5);
                // C3 is in the selection but is not the active cell, so it is shaded rather than
                // white.
                Assert.NotEqual(System.Drawing.Color.White.ToArgb(), bitmap.GetPixel(c3.X, c3.Y).ToArgb());
            }
        }

        [Fact]
        public void AClickSelectsACellAndADragARange()
        {
            using (var view = new ViewHost(Factory.GetWorkbook()))
            {
                view.Click(view.At("C3"));
                Assert.Equal("$C$3", view.Active);
                view.Drag(view.At("B2"), view.At("D5"));
                Assert.Equal("$B$2:$D$5", view.Selection);
                // The active cell stays where the drag began.
                Assert.Equal("$B$2", view.Active);
            }
        }

        [Fact]
        public void KeysMoveTheActiveCellAndDeleteClears()
        {
            using (var view = new ViewHost(Factory.GetWorkbook()))
            {
                // From A1, Down then Right reaches B2, and Home returns to column A on the same
                // row.
                view.Key(Keys.Down);
                view.Key(Keys.Right);
                Assert.Equal("$B$2", view.Active);
                view.Key(Keys.Home);
                Assert.Equal("$A$2", view.Active);
                view.Locked(() => view.Sheet.Cells["A2"].Value = "abc");
                view.Settle();
                view.Key(Keys.F2);
                Assert.Equal("abc", view.FocusedEditor()?.Text);
                // Escape leaves the editor so that Delete goes to the sheet.
                view.EditorKey(Keys.Escape);
                view.Key(Keys.Delete);
                Assert.Null(view.Value("A2"));
            }
        }

        [Fact]
        public void TypingEditsTheCellInPlaceAndEnterCommits()
        {
            using (var view = new ViewHost(Factory.GetWorkbook()))
            {
                view.Type("=6*7");
                Assert.NotNull(view.FocusedEditor());
                view.EditorKey(Keys.Enter);
                Assert.Equal(42.0, view.Value("A1"));
                Assert.Equal("=6*7", view.Locked(() => view.Sheet.Cells["A1"].Formula));
                // Enter commits the entry and moves down one row.
                Assert.Equal("$A$2", view.Active);

                // The entry's background calculation ends before the next one starts.
                view.Settle();
                view.Type("9");
                view.EditorKey(Keys.Escape);
                // Escape drops the typed 9, leaving A2 empty and closing the editor.
                Assert.Null(view.Value("A2"));
                Assert.Null(view.FocusedEditor());
            }
        }

        [Fact]
        public void TheFormulaBarBesideTheViewEditsTheActiveCell()
        {
            var bar = new FormulaBar();
            using (var view = new ViewHost(Factory.GetWorkbook(), bar))
            {
                view.Click(view.At("B2"));
                // Looks for the text box inside the formula bar rather than the view.
                FormulaTextBox box = view.Child<FormulaTextBox>(bar);
                box.Focus();
                ViewHost.TypeInto(box, "=2+3");
                view.EditorKey(Keys.Enter, box);
                Assert.Equal(5.0, view.Value("B2"));
                // Clicking the cell again refills the box, which must show the formula rather than
                // the value 5.
                view.Click(view.At("B2"));
                Assert.Equal("=2+3", box.Text);
            }
        }

        [Fact]
        public void ClickingATabShowsItsSheet()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            workbook.Worksheets.Add();
            using (var view = new ViewHost(workbook))
            {
                Assert.Equal("Sheet2", view.Locked(() => view.Sheet.Name));
                // The tabs sit at the bottom left, after the scroll buttons.
                int y = view.ClientSize.Height - SystemInformation.HorizontalScrollBarHeight / 2;
                // Stepping 8 pixels from x 40, the clicks stop once the sheet changes; if none
                // hits a tab by 300, the assert below fails.
                for (int x = 40; x < 300 && view.Locked(() => view.Sheet.Name) == "Sheet2"; x += 8)
                    view.Click(new Point(x, y));
                Assert.Equal("Sheet1", view.Locked(() => view.Sheet.Name));
                // The tab click also makes Sheet1 the workbook's active sheet.
                Assert.Same(view.Locked(() => workbook.Worksheets[0]), view.Locked(() => workbook.ActiveWorksheet));
            }
        }

        [Fact]
        public void TheWheelScrollsTheSheet()
        {
            using (var view = new ViewHost(Factory.GetWorkbook()))
            {
                // One wheel notch down (-120) must scroll three rows; one notch up returns to the
                // top.
                view.Wheel(-120);
                Assert.Equal(3, view.Locked(() => view.Sheet.WindowInfo.ScrollRow));
                view.Wheel(120);
                Assert.Equal(0, view.Locked(() => view.Sheet.WindowInfo.ScrollRow));
            }
        }

        [Fact]
        public void TheScrollBarScrollsTheSheet()
        {
            using (var view = new ViewHost(Factory.GetWorkbook()))
            {
                VScrollBar bar = view.Child<VScrollBar>();
                Assert.True(bar.Visible);
                // A click on the bar's lower arrow steps one row down.
                ViewHost.ClickControl(bar, bar.Height - 4);
                Assert.Equal(1, view.Locked(() => view.Sheet.WindowInfo.ScrollRow));
            }
        }

        [Fact]
        public void TheContextMenuCopiesPastesAndClears()
        {
            using (var view = new ViewHost(Factory.GetWorkbook()))
            {
                view.Locked(() => view.Sheet.Cells["A1"].Value = 5.0);
                view.Menu(view.At("A1"), "copyMenuItem");
                // Selecting C3 first makes it the paste target.
                view.Click(view.At("C3"));
                view.Menu(view.At("C3"), "pasteMenuItem");
                Assert.Equal(5.0, view.Value("C3"));
                view.Menu(view.At("C3"), "clearContentsMenuItem");
                Assert.Null(view.Value("C3"));
            }
        }

        /// <summary>A selected shape is copied and pasted at a cell through the context menu, then cut and pasted at another.</summary>
        [Fact]
        public void TheContextMenuCopiesCutsAndPastesAShape()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            workbook.Worksheets[0].Shapes.AddShape(AutoShapeType.Oval, 100, 40, 60, 60);
            using (var view = new ViewHost(workbook))
            {
                Point onOval = view.OnSheet(130, 70);
                view.Click(onOval);
                view.Menu(onOval, "copyMenuItem");
                view.Click(view.At("A10"));
                view.Menu(view.At("A10"), "pasteMenuItem");
                view.Click(onOval);
                view.Menu(onOval, "cutMenuItem");
                view.Click(view.At("F1"));
                view.Menu(view.At("F1"), "pasteMenuItem");
                // The copy is pasted at A10; the cut then removes the original, and pasting it at
                // F1 adds it after the copy, so two shapes remain.
                Assert.Equal("$A$10 $F$1", view.Locked(() => view.Sheet.Shapes[0].TopLeftCell.Address + " " + view.Sheet.Shapes[1].TopLeftCell.Address));
                Assert.Equal(2, view.Locked(() => view.Sheet.Shapes.Count));
            }
        }

        [Fact]
        public void CtrlCXAndVCopyCutAndPasteAShape()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            workbook.Worksheets[0].Shapes.AddShape(AutoShapeType.Oval, 100, 40, 60, 60);
            using (var view = new ViewHost(workbook))
            {
                Point onOval = view.OnSheet(130, 70);
                view.Click(onOval);
                RealKeys.Press(view, Keys.Control | Keys.C);
                view.Click(view.At("A10"));
                RealKeys.Press(view, Keys.Control | Keys.V);
                view.Click(onOval);
                RealKeys.Press(view, Keys.Control | Keys.X);
                view.Click(view.At("F1"));
                RealKeys.Press(view, Keys.Control | Keys.V);
                Assert.Equal("$A$10 $F$1", view.Locked(() => view.Sheet.Shapes[0].TopLeftCell.Address + " " + view.Sheet.Shapes[1].TopLeftCell.Address));
                Assert.Equal(2, view.Locked(() => view.Sheet.Shapes.Count));
            }
        }

        [Fact]
        public void TheContextMenuShowsAndHidesComments()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IComment comment = workbook.Worksheets[0].Cells["B2"].AddComment("Note");
            using (var view = new ViewHost(workbook))
            {
                view.Click(view.At("B2"));
                view.Menu(view.At("B2"), "showCommentsMenuItem");
                Assert.True(view.Locked(() => comment.Shape.Visible));
                view.Menu(view.At("B2"), "hideCommentsMenuItem");
                Assert.False(view.Locked(() => comment.Shape.Visible));
            }
        }
    }
}
