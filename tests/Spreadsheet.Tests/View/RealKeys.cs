using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

namespace Spreadsheet.Tests.View
{
    /// <summary>
    /// Keys pressed for real through the X server's XTest extension on the test's display, so that
    /// the control reads Ctrl and Shift from the keyboard state (Control.ModifierKeys) as it is.
    /// </summary>
    internal static class RealKeys
    {
        [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(string name);
        [DllImport("libX11.so.6")] private static extern byte XKeysymToKeycode(IntPtr display, UIntPtr keysym);
        [DllImport("libX11.so.6")] private static extern int XSetInputFocus(IntPtr display, IntPtr window, int revertTo, IntPtr time);
        [DllImport("libX11.so.6")] private static extern int XSync(IntPtr display, bool discard);
        [DllImport("libXtst.so.6")] private static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool press, UIntPtr delay);

        private static IntPtr display;

        /// <summary>
        /// Gives the control's window the X keyboard focus, presses the modifiers and the key, lets
        /// them go, and waits until the control has had the key with the modifiers held and the
        /// modifiers' release.
        /// </summary>
        internal static void Press(Control target, Keys keyData)
        {
            if (display == IntPtr.Zero)
                display = XOpenDisplay(null);
            Assert.True(display != IntPtr.Zero, "no X display");
            Keys key = keyData & Keys.KeyCode, held = Keys.None;
            bool seen = false;
            KeyEventHandler down = (s, e) => held = e.KeyCode == key ? Control.ModifierKeys : held;
            KeyEventHandler up = (s, e) => seen |= e.KeyCode == key;
            target.Focus();
            XSetInputFocus(display, target.FindForm().Handle, 1, IntPtr.Zero);
            target.KeyDown += down;
            target.KeyUp += up;
            try
            {
                uint[] codes = { (keyData & Keys.Control) != 0 ? 0xFFE3u : 0, (keyData & Keys.Shift) != 0 ? 0xFFE1u : 0, char.ToLower((char)key) };
                foreach (uint keysym in codes)
                    if (keysym != 0)
                        XTestFakeKeyEvent(display, XKeysymToKeycode(display, (UIntPtr)keysym), true, UIntPtr.Zero);
                for (int i = codes.Length - 1; i >= 0; i--)
                    if (codes[i] != 0)
                        XTestFakeKeyEvent(display, XKeysymToKeycode(display, (UIntPtr)codes[i]), false, UIntPtr.Zero);
                XSync(display, false);
                var clock = Stopwatch.StartNew();
                while (!(seen && Control.ModifierKeys == Keys.None) && clock.ElapsedMilliseconds < 5000)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(5);
                }
                Assert.True(seen && Control.ModifierKeys == Keys.None, "key not received: " + keyData);
                Assert.Equal(keyData & Keys.Modifiers, held);
            }
            finally
            {
                target.KeyDown -= down;
                target.KeyUp -= up;
            }
        }
    }
}
