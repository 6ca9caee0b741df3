/*
 * Answers modifier-key and Scroll Lock queries from the live keyboard state at the moment of the
 * call, using Control.ModifierKeys and Control.IsKeyLocked rather than any stored event. Scroll
 * Lock reports the toggle state, not whether the key is held.
 */
using System.Windows.Forms;

internal class ModifierKeyState : KeyHandlerBase
{
    internal ModifierKeyState(IApplicationWindow window) : base(window)
    {
    }

    internal override bool IsAltDown()
    {
        return (Control.ModifierKeys & Keys.Alt) != Keys.None;
    }

    internal override bool IsCtrlDown()
    {
        return (Control.ModifierKeys & Keys.Control) != Keys.None;
    }

    internal override bool IsScrollLockOn()
    {
        return Control.IsKeyLocked(Keys.Scroll);
    }

    internal override bool IsShiftDown()
    {
        return (Control.ModifierKeys & Keys.Shift) != Keys.None;
    }
}
