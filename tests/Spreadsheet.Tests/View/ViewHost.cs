using SpreadsheetGear;
using SpreadsheetGear.Windows.Forms;
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Spreadsheet.Tests.View
{
    /// <summary>
    /// A WorkbookView on a shown Form, driven through the control's own input handlers.
    /// </summary>
    internal sealed class ViewHost : WorkbookView, IDisposable
    {
        private readonly Form form;

        internal ViewHost(IWorkbook workbook, Control beside = null) : base(workbook)
        {
            form = new Form { Width = 640, Height = 420 };
            Dock = DockStyle.Fill;
            form.Controls.Add(this);
            if (beside != null)
            {
                beside.Dock = DockStyle.Top;
                form.Controls.Add(beside);
            }
            form.Show();
            Pump();
        }

        internal IWorksheet Sheet => (IWorksheet)((IApplicationWindow)this).ActiveSheet;

        /// <summary>Reads or writes the workbook set under its lock, as the view holds it.</summary>
        internal T Locked<T>(Func<T> read)
        {
            IWorkbookSet set = ((IApplicationWindow)this).ActiveWorkbookSet;
            set.GetLock();
            try { return read(); }
            finally { set.ReleaseLock(); }
        }

        internal void Locked(Action write) => Locked(() => { write(); return 0; });

        internal string Selection => Locked(() => Sheet.WindowInfo.RangeSelection.Address);

        internal string Active => Locked(() => Sheet.WindowInfo.ActiveCell.Address);

        internal object Value(string address) => Locked(() => Sheet.Cells[address].Value);

        internal static void Pump()
        {
            for (int i = 0; i < 3; i++)
                Application.DoEvents();
        }

        /// <summary>Waits for the set's background calculation, then lets the view take its events.</summary>
        internal void Settle()
        {
            var set = (WorkbookContext)((IApplicationWindow)this).ActiveWorkbookSet;
            for (int i = 0; i < 100; i++)
            {
                Locked(() => 0);
                System.Threading.Thread.Sleep(5);
                if (set.IsIdle())
                    break;
            }
            Pump();
        }

        /// <summary>The client point in the middle of a cell of the shown sheet.</summary>
        internal Point At(string address)
        {
            IRange cell = Locked(() => Sheet.Cells[address]);
            int row = Locked(() => cell.Row), column = Locked(() => cell.Column);
            double x0, y0, x1, y1;
            ((IApplicationWindow)this).RangeToLocation(row, column, out x0, out y0);
            ((IApplicationWindow)this).RangeToLocation(row + 1, column + 1, out x1, out y1);
            return new Point((int)((x0 + x1) / 2), (int)((y0 + y1) / 2));
        }

        /// <summary>The bottom right corner of a cell, less a pixel: where the fill handle is.</summary>
        internal Point Corner(string address)
        {
            IRange cell = Locked(() => Sheet.Cells[address]);
            int row = Locked(() => cell.Row), column = Locked(() => cell.Column);
            double x, y;
            ((IApplicationWindow)this).RangeToLocation(row + 1, column + 1, out x, out y);
            return new Point((int)x - 1, (int)y - 1);
        }

        /// <summary>A point on the sheet, given in points from the top left of A1, in client pixels.</summary>
        internal Point OnSheet(double left, double top)
        {
            double x, y;
            ((IApplicationWindow)this).RangeToLocation(0, 0, out x, out y);
            using (Graphics g = CreateGraphics())
                return new Point((int)(x + left * g.DpiX / 72), (int)(y + top * g.DpiY / 72));
        }

        internal void Click(Point p, MouseButtons button = MouseButtons.Left, int clicks = 1)
        {
            if (clicks == 2)
                Click(p, button);
            OnMouseDown(new MouseEventArgs(button, clicks, p.X, p.Y, 0));
            OnMouseUp(new MouseEventArgs(button, clicks, p.X, p.Y, 0));
            if (clicks == 1)
                OnMouseClick(new MouseEventArgs(button, 1, p.X, p.Y, 0));
            else
                OnMouseDoubleClick(new MouseEventArgs(button, clicks, p.X, p.Y, 0));
            Pump();
        }

        /// <summary>Opens the context menu at the point and clicks the named item.</summary>
        internal void Menu(Point p, string item)
        {
            ContextMenuStrip.Show(this, p);
            Pump();
            ToolStripItem found = ContextMenuStrip.Items[item];
            Assert.True(found != null && found.Visible && found.Enabled, item);
            found.PerformClick();
            ContextMenuStrip.Close();
            Pump();
        }

        /// <summary>The pointer comes over the start point, presses, moves and lets go.</summary>
        internal void Drag(Point from, Point to)
        {
            OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, from.X, from.Y, 0));
            OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0));
            OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, (from.X + to.X) / 2, (from.Y + to.Y) / 2, 0));
            OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, to.X, to.Y, 0));
            OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, to.X, to.Y, 0));
            Pump();
        }

        internal void Wheel(int delta, Keys modifiers = Keys.None)
        {
            OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 50, 50, delta));
            Pump();
        }

        /// <summary>Characters typed into a text box, as the keyboard sends them.</summary>
        internal static void TypeInto(Control box, string text)
        {
            foreach (char c in text)
                Send(box, 0x102, c);
            Pump();
        }

        /// <summary>A key to the in-place editor, which has the focus while a cell is edited.</summary>
        internal void EditorKey(Keys key, Control editor = null)
        {
            editor = editor ?? FocusedEditor();
            Send(editor, 0x100, (int)key);
            if (!editor.IsDisposed)
                Send(editor, 0x101, (int)key);
            Pump();
        }

        /// <summary>The first child control of the type, at any depth.</summary>
        internal T Child<T>(Control parent = null) where T : Control
        {
            foreach (Control c in (parent ?? this).Controls)
            {
                T found = c as T ?? Child<T>(c);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>A left click on a child control, as the mouse sends it.</summary>
        internal static void ClickControl(Control control, int y = -1)
        {
            int xy = ((y < 0 ? control.Height / 2 : y) << 16) | 4;
            Message down = Message.Create(control.Handle, 0x201, (IntPtr)1, (IntPtr)xy);
            control.WindowTarget.OnMessage(ref down);
            Message up = Message.Create(control.Handle, 0x202, IntPtr.Zero, (IntPtr)xy);
            control.WindowTarget.OnMessage(ref up);
            Pump();
        }

        /// <summary>A left click on the middle of a list's item.</summary>
        internal static void ClickItem(ListBox list, int index)
        {
            Rectangle item = list.GetItemRectangle(index);
            ClickControl(list, item.Y + item.Height / 2);
        }

        /// <summary>A window message through the control's public window target.</summary>
        private static void Send(Control target, int msg, int wParam)
        {
            Message m = Message.Create(target.Handle, msg, (IntPtr)wParam, IntPtr.Zero);
            target.WindowTarget.OnMessage(ref m);
        }

        internal void Key(Keys keyData)
        {
            OnKeyDown(new KeyEventArgs(keyData));
            OnKeyUp(new KeyEventArgs(keyData));
            Pump();
        }

        internal void Type(string text)
        {
            foreach (char c in text)
            {
                if (FocusedEditor() == null)
                    OnKeyPress(new KeyPressEventArgs(c));
                else
                    Send(FocusedEditor(), 0x102, c);
                Pump();
            }
        }

        /// <summary>The in-place editor the view shows while a cell is edited, or null.</summary>
        internal Control FocusedEditor()
        {
            return Find(this);
        }

        private static Control Find(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                if (c is TextBoxBase && c.Visible)
                    return c;
                Control inner = Find(c);
                if (inner != null)
                    return inner;
            }
            return null;
        }

        internal Bitmap Draw()
        {
            Pump();
            var bitmap = new Bitmap(Width, Height);
            DrawToBitmap(bitmap, new Rectangle(0, 0, Width, Height));
            return bitmap;
        }

        /// <summary>Pixels darker than mid grey within the rectangle.</summary>
        internal static int Dark(Bitmap bitmap, Rectangle r)
        {
            int n = 0;
            for (int y = Math.Max(0, r.Top); y < Math.Min(bitmap.Height, r.Bottom); y++)
                for (int x = Math.Max(0, r.Left); x < Math.Min(bitmap.Width, r.Right); x++)
                    if (bitmap.GetPixel(x, y).GetBrightness() < 0.4f)
                        n++;
            return n;
        }

        public new void Dispose()
        {
            form.Close();
            form.Dispose();
        }
    }
}
