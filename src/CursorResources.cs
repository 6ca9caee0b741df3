/*
 * Loads eight cursors once, in the static constructor, and exposes them as shared read-only
 * fields. Each cursor comes from a manifest resource that is looked up relative to the
 * WorkbookView type.
 */
using System;
using System.Windows.Forms;

internal class CursorResources
{
    internal static readonly Cursor AutoFillCursor;

    internal static readonly Cursor CrossHairCursor;

    internal static readonly Cursor DownArrowCursor;

    internal static readonly Cursor RightArrowCursor;

    internal static readonly Cursor ResizeWECursor;

    internal static readonly Cursor ResizeNSCursor;

    internal static readonly Cursor UnhideWECursor;

    internal static readonly Cursor UnhideNSCursor;

    static CursorResources()
    {
        // The Cursor(Type, string) constructor resolves each resource name against this type's
        // assembly and namespace, so the names give only the Cursors folder prefix and the file
        // name.
        Type type = typeof(SpreadsheetGear.Windows.Forms.WorkbookView);
        AutoFillCursor = new Cursor(type, "Cursors.AutoFill.cur");
        CrossHairCursor = new Cursor(type, "Cursors.CrossHair.cur");
        DownArrowCursor = new Cursor(type, "Cursors.DownArrow.cur");
        RightArrowCursor = new Cursor(type, "Cursors.RightArrow.cur");
        ResizeWECursor = new Cursor(type, "Cursors.ResizeWE.cur");
        ResizeNSCursor = new Cursor(type, "Cursors.ResizeNS.cur");
        UnhideWECursor = new Cursor(type, "Cursors.UnhideWE.cur");
        UnhideNSCursor = new Cursor(type, "Cursors.UnhideNS.cur");
    }
}
