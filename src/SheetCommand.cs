/*
 * Commands that act on one sheet, such as copying, moving, renaming or deleting it, or changing
 * its visibility. The abstract base stores the sheet, passes its workbook to the Command base, and
 * returns the sheet through GetSheet. Each subclass takes its arguments in the constructor and
 * acts only in Execute. Deleting a sheet, and making it very hidden, first ask for confirmation
 * and return false without acting when the answer is not ShapeKind.Button.
 */
using SpreadsheetGear;
using SpreadsheetGear.Commands;

internal abstract class SheetCommand : Command
{
private ISheet sheet;

internal SheetCommand(ISheet sheet)
: base(sheet.Workbook)
{
    this.sheet = sheet;
}

[System.Runtime.CompilerServices.SpecialName]
protected ISheet GetSheet()
{
    return this.sheet;
}

internal class CopySheetCommand : SheetCommand
{
    private ISheet newSheet;

    private ISheet targetSheet;

    private bool before;

    internal CopySheetCommand(ISheet sheet, ISheet targetSheet, bool before)
: base(sheet)
{
    this.targetSheet = targetSheet;
    this.before = before;
}

public override string DisplayText
{
get
{
return "Copy Sheet";
}
}

public override CommandUndoSupport UndoSupport
{
get
{
return CommandUndoSupport.Ignore;
}
}

protected override bool Execute()
{
// before picks the side of targetSheet: true places the copy ahead of it via CopyBefore, false
// after it via CopyAfter. The sheet returned is stored in newSheet.
this.newSheet = (this.before ? this.GetSheet().CopyBefore(this.targetSheet) : this.GetSheet().CopyAfter(this.targetSheet));
return true;
}
}

internal class DeleteSheetCommand : SheetCommand
{
    internal DeleteSheetCommand(ISheet sheet)
: base(sheet)
{
}

public override string DisplayText
{
get
{
return "Delete Sheet";
}
}

public override CommandUndoSupport UndoSupport
{
    get
    {
        return CommandUndoSupport.None;
    }
}

protected override bool Execute()
{
// The sheet is deleted only when the confirmation returns ShapeKind.Button; otherwise Execute
// returns false and the workbook is unchanged.
if (ShowConfirmationWithEvent("This sheet will be permanently deleted from the workbook.", ResolveMode.Exact) == ShapeKind.Button)
{
this.GetSheet().Delete();
return true;
}
return false;
}
}

internal class SetTabColorCommand : SheetCommand
{
    private ColorValue2 color;

    internal SetTabColorCommand(ISheet sheet, ColorValue2 color)
: base(sheet)
{
    this.color = color;
}

public override string DisplayText
{
    get
    {
        return "Format Tab Color";
    }
}

public override CommandUndoSupport UndoSupport
{
    get
    {
        return CommandUndoSupport.Ignore;
    }
}

protected override bool Execute()
{
((ITabStyle)(object)this.GetSheet().Tab).IsEquivalentTo(this.color);
return true;
}
}

internal class MoveSheetCommand : SheetCommand
{
    private ISheet movedSheet;

    private ISheet targetSheet;

    private bool before;

    internal MoveSheetCommand(ISheet sheet, ISheet targetSheet, bool before)
: base(sheet)
{
    this.targetSheet = targetSheet;
    this.before = before;
}

public override string DisplayText
{
get
{
return "Move Sheet";
}
}

public override CommandUndoSupport UndoSupport
{
get
{
return CommandUndoSupport.None;
}
}

protected override bool Execute()
{
// Same placement rule as the copy command: true moves the sheet ahead of targetSheet, false moves
// it after. The result is kept in movedSheet.
this.movedSheet = (this.before ? this.GetSheet().MoveBefore(this.targetSheet) : this.GetSheet().MoveAfter(this.targetSheet));
return true;
}
}

internal class RenameSheetCommand : SheetCommand
{
private string newName;

internal RenameSheetCommand(ISheet sheet, string newName)
: base(sheet)
{
    this.newName = newName;
}

public override string DisplayText
{
get
{
return "Rename Sheet";
}
}

public override CommandUndoSupport UndoSupport
{
get
{
return CommandUndoSupport.Ignore;
}
}

protected override bool Execute()
{
// The new name is assigned as given when Execute runs, not when the command is built.
this.GetSheet().Name = this.newName;
return true;
}
}

internal class SetSheetVisibilityCommand : SheetCommand
{
    private SheetVisibility visibility;

    internal SetSheetVisibilityCommand(ISheet sheet, SheetVisibility visibility)
: base(sheet)
{
    this.visibility = visibility;
}

public override string DisplayText
{
get
{
// Hidden and VeryHidden each get their own label; any other visibility value reads as visible.
SheetVisibility sheetVisibility = this.visibility;
if (sheetVisibility == SheetVisibility.Hidden)
{
return "Sheet Hidden";
}
if (sheetVisibility == SheetVisibility.VeryHidden)
{
return "Sheet Very Hidden";
}
return "Sheet Visible";
}
}

public override CommandUndoSupport UndoSupport
{
get
{
return CommandUndoSupport.None;
}
}

protected override bool Execute()
{
// Only VeryHidden asks for confirmation, while Hidden and Visible are applied at once. When that
// confirmation is not ShapeKind.Button, the visibility stays as it was and false is returned.
if (this.visibility == SheetVisibility.VeryHidden && ShowConfirmationWithEvent("Making the sheet very hidden will make it inaccessible from the user interface.", ResolveMode.Exact) != ShapeKind.Button)
{
return false;
}
this.GetSheet().Visible = this.visibility;
return true;
}
}
}
