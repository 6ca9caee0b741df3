using SpreadsheetGear;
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
                var cell = new Rectangle(b2.X - 30, b2.Y - 7, 60, 14);
                int empty = ViewHost.Dark(view.Draw(), cell);
                view.Locked(() => view.Sheet.Cells["B2"].Value = "WWWW");
                int filled = ViewHost.Dark(view.Draw(), cell);
                Assert.Equal(0, empty);
                Assert.True(filled > 20, "text pixels: " + filled);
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
                Assert.Equal("$B$2", view.Active);
            }
        }

        [Fact]
        public void KeysMoveTheActiveCellAndDeleteClears()
        {
            using (var view = new ViewHost(Factory.GetWorkbook()))
            {
                view.Key(Keys.Down);
                view.Key(Keys.Right);
                Assert.Equal("$B$2", view.Active);
                view.Key(Keys.Home);
                Assert.Equal("$A$2", view.Active);
                view.Locked(() => view.Sheet.Cells["A2"].Value = 5.0);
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
                Assert.Equal("$A$2", view.Active);

                view.Type("9");
                view.EditorKey(Keys.Escape);
                Assert.Null(view.Value("A2"));
                Assert.Null(view.FocusedEditor());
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
                for (int x = 40; x < 300 && view.Locked(() => view.Sheet.Name) == "Sheet2"; x += 8)
                    view.Click(new Point(x, y));
                Assert.Equal("Sheet1", view.Locked(() => view.Sheet.Name));
                Assert.Same(view.Locked(() => workbook.Worksheets[0]), view.Locked(() => workbook.ActiveWorksheet));
            }
        }

        [Fact]
        public void TheWheelScrollsTheSheet()
        {
            using (var view = new ViewHost(Factory.GetWorkbook()))
            {
                view.Wheel(-120);
                Assert.Equal(3, view.Locked(() => view.Sheet.WindowInfo.ScrollRow));
                view.Wheel(120);
                Assert.Equal(0, view.Locked(() => view.Sheet.WindowInfo.ScrollRow));
            }
        }

        [Fact]
        public void TheContextMenuCopiesPastesAndClears()
        {
            using (var view = new ViewHost(Factory.GetWorkbook()))
            {
                view.Locked(() => view.Sheet.Cells["A1"].Value = 5.0);
                view.Menu(view.At("A1"), "copyMenuItem");
                view.Click(view.At("C3"));
                view.Menu(view.At("C3"), "pasteMenuItem");
                Assert.Equal(5.0, view.Value("C3"));
                view.Menu(view.At("C3"), "clearContentsMenuItem");
                Assert.Null(view.Value("C3"));
            }
        }
    }
}
