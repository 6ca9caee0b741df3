using SpreadsheetGear;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Spreadsheet.Tests.View
{
    public class SplitTests
    {
        public SplitTests()
        {
            LicensedState.Ensure();
        }

        /// <summary>The split box of the view, known by its cursor.</summary>
        private static Control Box(ViewHost view, Cursor cursor) => view.Controls.Cast<Control>().Single(c => c.Visible && c.Cursor == cursor);

        /// <summary>The left button goes down in the box, the pointer moves to the client point and lets go.</summary>
        private static void Drag(Control box, Point to)
        {
            // These are the standard left-button-down, mouse-move and left-button-up messages, and
            // wParam 1 is the left button held. Points arrive in view coordinates and are shifted
            // into the box's own.
            Send(box, 0x201, 1, box.Width / 2, box.Height / 2);
            Send(box, 0x200, 1, to.X - box.Left, to.Y - box.Top);
            Send(box, 0x202, 0, to.X - box.Left, to.Y - box.Top);
            ViewHost.Pump();
        }

        private static void Send(Control box, int msg, int wParam, int x, int y)
        {
            // lParam carries y in the high word and x in the low word; masking x keeps a negative
            // x from spilling into y. For example, x 5 and y 3 give 0x00030005.
            Message m = Message.Create(box.Handle, msg, (IntPtr)wParam, (IntPtr)((y << 16) | (x & 0xFFFF)));
            box.WindowTarget.OnMessage(ref m);
        }

        private static int NotWhite(Bitmap bitmap, Rectangle r)
        {
            int n = 0;
            for (int y = r.Top; y < r.Bottom; y++)
                for (int x = r.Left; x < r.Right; x++)
                    if (bitmap.GetPixel(x, y).ToArgb() != System.Drawing.Color.White.ToArgb())
                        n++;
            return n;
        }

        [Fact]
        public void DraggingTheSplitBoxesSplitsTheSheetAndADoubleClickRemovesTheSplit()
        {
            using (var view = new ViewHost(Factory.GetWorkbook()))
            {
                Control rowBox = Box(view, Cursors.HSplit);
                // Dragged to the line between rows 4 and 5.
                Drag(rowBox, new Point(view.At("C1").X, (view.At("A4").Y + view.At("A5").Y) / 2));
                view.Settle();
                Assert.Equal(4, view.Locked(() => view.Sheet.WindowInfo.SplitRows));
                int between = view.At("A4").Y + (view.At("A4").Y - view.At("A3").Y) * 2 / 3;
                // The band is 400 by 5, so 2000 pixels, and more than 1500 of them must be drawn.
                Assert.True(NotWhite(view.Draw(), new Rectangle(100, between - 2, 400, 5)) > 1500);

                Control columnBox = Box(view, Cursors.VSplit);
                Drag(columnBox, new Point((view.At("B1").X + view.At("C1").X) / 2, columnBox.Top));
                view.Settle();
                Assert.Equal(2, view.Locked(() => view.Sheet.WindowInfo.SplitColumns));

                // A double click on the row box removes the row split only, so the column split
                // stays at 2.
                Send(rowBox, 0x203, 1, 2, 2);
                view.Settle();
                Assert.Equal(0, view.Locked(() => view.Sheet.WindowInfo.SplitRows));
                Assert.Equal(2, view.Locked(() => view.Sheet.WindowInfo.SplitColumns));
            }
        }
    }
}
