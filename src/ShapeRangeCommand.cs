/*
 * Commands that act on a selected IShapeRange: deleting it, or setting its text alignment,
 * AutoShape type, form-control settings, fill, font, line, placement and printing, protection, or
 * size and position. The abstract base stores the range, passes its sheet's workbook to the
 * Command base, and returns the range through Shapes. Two patterns recur. Some commands own an
 * options object, created in the constructor, which the caller fills through an accessor before
 * Execute hands it the matching format of the range. The others record each Set call as a bit in a
 * private flags enum, so Execute writes only the properties that were set and leaves every other
 * property of the shapes as it was.
 */
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Commands;
using System.Drawing;
using System.Drawing.Drawing2D;

internal abstract class ShapeRangeCommand : Command
{
    /// <summary>
    /// Every subclass reads and writes through this one range, so all shapes selected when the
    /// command was built are affected together.
    /// </summary>
    private IShapeRange shapeRange;

    internal ShapeRangeCommand(IShapeRange shapes)
: base(shapes.Sheet.Workbook)
{
    this.shapeRange = shapes;
}

[System.Runtime.CompilerServices.SpecialName]
protected ShapeFlags2 GetActiveValidationState()
{
    // Reads the selection kind from CommandManager's active validator, not from the stored range.
    return CommandManager.ActiveValidator.GetSelectionKind;
}


[System.Runtime.CompilerServices.SpecialName]
protected IShapeRange Shapes()
{
    return this.shapeRange;
}

internal class ClearShapesCommand : ShapeRangeCommand
{
    internal ClearShapesCommand(IShapeRange shapes)
: base(shapes)
{
}


public override string DisplayText
{
get
{
return "Clear";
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
// The shapes are deleted only when the confirmation raised through ShowConfirmationWithEvent
// returns ShapeKind.Button. Any other result returns false and leaves the range in place.
if (ShowConfirmationWithEvent("The selected shapes will be permanently deleted.", ResolveMode.Exact) == ShapeKind.Button)
{
this.Shapes().Delete();
return true;
}
return false;
}
}

internal class DuplicateShapesCommand : ShapeRangeCommand
{
    internal DuplicateShapesCommand(IShapeRange shapes)
: base(shapes)
{
}

public override string DisplayText
{
get
{
return "Duplicate";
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
return true;
}
}

internal class FormatTextCommand : ShapeRangeCommand
{
/// <summary>
/// Created empty in the constructor. The caller fills it through TextOptions before Execute, and
/// DisplayText takes its label from the same object, so the label reflects the options chosen.
/// </summary>
private AlignmentFormatting.AlignmentState textOptions;

internal FormatTextCommand(IShapeRange shapes)
: base(shapes)
{
    this.textOptions = new AlignmentFormatting.AlignmentState();
}

public override string DisplayText
{
get
{
return this.TextOptions().GetName();
}
}

[System.Runtime.CompilerServices.SpecialName]
internal AlignmentFormatting.AlignmentState TextOptions()
{
    return this.textOptions;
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
// Each Has check gates one TextFrame property, so alignments or orientation left unset keep the
// shapes' current values.
if (this.TextOptions().HasHorizontalAlignment())
{
this.Shapes().TextFrame.HorizontalAlignment = this.TextOptions().GetHorizontalAlignment();
}
if (this.TextOptions().HasVerticalAlignment())
{
this.Shapes().TextFrame.VerticalAlignment = this.TextOptions().GetVerticalAlignment();
}
if (this.TextOptions().HasOrientation())
{
// The stored orientation passes through ShapeHelpers2.FromRotationAngle before it is assigned,
// rather than being written directly.
this.Shapes().TextFrame.Orientation = ShapeHelpers2.FromRotationAngle(this.TextOptions().GetOrientation());
}
return true;
}
}

internal class FormatAutoShapeCommand : ShapeRangeCommand
{
    private AutoShapeType autoShapeType;

    private AutoShapeChangeFlags changes;

    internal FormatAutoShapeCommand(IShapeRange shapes)
: base(shapes)
{
    // Nothing is pending at first. Executing without SetAutoShapeType changes no shape but still
    // returns true.
    this.changes = AutoShapeChangeFlags.None;
}

public override string DisplayText
{
get
{
return "Format AutoShape";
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
if (this.HasAutoShapeType())
{
this.Shapes().AutoShapeType = this.autoShapeType;
}
return true;
}

[System.Runtime.CompilerServices.SpecialName]
internal void SetAutoShapeType(AutoShapeType shapeType)
{
this.autoShapeType = shapeType;
// Setting the bit is what makes Execute apply the type; a value in autoShapeType without the bit
// would be ignored.
this.changes |= AutoShapeChangeFlags.AutoShapeType;
}

[System.Runtime.CompilerServices.SpecialName]
private bool HasAutoShapeType()
{
return (this.changes & AutoShapeChangeFlags.AutoShapeType) != 0;
}

/// <summary>
/// Bit flags combined with |= and tested with &amp;. None must stay zero so that a new command
/// starts with no change pending.
/// </summary>
private enum AutoShapeChangeFlags
{
None,
AutoShapeType = 1,
All = 255
}
}

internal class FormatControlCommand : ShapeRangeCommand
{
    private string linkedCell;

    private string listFillRange;

    private int dropDownLines;

    private double min;

    private double max;

    private double smallChange;

    private double largeChange;

    private double controlValue;

    /// <summary>
    /// Holds one bit per optional setting. Each Set method turns its bit on and no method turns a
    /// bit off, so a setting once made stays pending.
    /// </summary>
    private ControlChangeFlags changes;

    internal FormatControlCommand(IShapeRange shapes)
: base(shapes)
{
    this.changes = ControlChangeFlags.None;
}

public override string DisplayText
{
get
{
return "Format Control";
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
// Unlike the range-wide assignments in the other commands, these settings go through each shape's
// own ControlFormat. The same flagged values are therefore written to every control in the range
// in turn; an empty range writes nothing.
for (int i = 0; i < this.Shapes().Count; i++)
{
IControlFormat controlFormat = this.Shapes()[i].ControlFormat;
if (this.HasLinkedCell())
{
controlFormat.LinkedCell = this.linkedCell;
}
if (this.HasListFillRange())
{
controlFormat.ListFillRange = this.listFillRange;
}
if (this.HasDropDownLines())
{
controlFormat.DropDownLines = this.dropDownLines;
}
// Min and Max are written as separate assignments in that order, before SmallChange, LargeChange
// and Value, for each shape.
if (this.HasMin())
{
controlFormat.Min = this.min;
}
if (this.HasMax())
{
controlFormat.Max = this.max;
}
if (this.HasSmallChange())
{
controlFormat.SmallChange = this.smallChange;
}
if (this.HasLargeChange())
{
controlFormat.LargeChange = this.largeChange;
}
// controlValue holds the Value setting, which is written last for each shape, after any new Min
// and Max.
if (this.HasValue())
{
controlFormat.Value = this.controlValue;
}
}
return true;
}

/// <summary>
/// Calling a setter twice keeps only the last value; the flag bit is simply set again.
/// </summary>
[System.Runtime.CompilerServices.SpecialName]
internal void SetDropDownLines(int lines)
{
    this.dropDownLines = lines;
    this.changes |= ControlChangeFlags.DropDownLines;
}

[System.Runtime.CompilerServices.SpecialName]
internal void SetLinkedCell(string cell)
{
    this.linkedCell = cell;
    this.changes |= ControlChangeFlags.LinkedCell;
}

[System.Runtime.CompilerServices.SpecialName]
internal void SetListFillRange(string range)
{
    this.listFillRange = range;
    this.changes |= ControlChangeFlags.ListFillRange;
}

[System.Runtime.CompilerServices.SpecialName]
internal void SetMin(double value)
{
    this.min = value;
    this.changes |= ControlChangeFlags.Min;
}

[System.Runtime.CompilerServices.SpecialName]
internal void SetMax(double value)
{
    this.max = value;
    this.changes |= ControlChangeFlags.Max;
}

[System.Runtime.CompilerServices.SpecialName]
internal void SetSmallChange(double value)
{
    this.smallChange = value;
    this.changes |= ControlChangeFlags.SmallChange;
}

[System.Runtime.CompilerServices.SpecialName]
internal void SetLargeChange(double value)
{
    this.largeChange = value;
    this.changes |= ControlChangeFlags.LargeChange;
}

[System.Runtime.CompilerServices.SpecialName]
internal void SetValue(double value)
{
    this.controlValue = value;
    this.changes |= ControlChangeFlags.Value;
}

[System.Runtime.CompilerServices.SpecialName]
private bool HasDropDownLines()
{
    return (this.changes & ControlChangeFlags.DropDownLines) != 0;
}

[System.Runtime.CompilerServices.SpecialName]
private bool HasLinkedCell()
{
    return (this.changes & ControlChangeFlags.LinkedCell) != 0;
}

[System.Runtime.CompilerServices.SpecialName]
private bool HasListFillRange()
{
    return (this.changes & ControlChangeFlags.ListFillRange) != 0;
}

[System.Runtime.CompilerServices.SpecialName]
private bool HasMin()
{
    return (this.changes & ControlChangeFlags.Min) != 0;
}

[System.Runtime.CompilerServices.SpecialName]
private bool HasMax()
{
    return (this.changes & ControlChangeFlags.Max) != 0;
}

[System.Runtime.CompilerServices.SpecialName]
private bool HasSmallChange()
{
    return (this.changes & ControlChangeFlags.SmallChange) != 0;
}

[System.Runtime.CompilerServices.SpecialName]
private bool HasLargeChange()
{
    return (this.changes & ControlChangeFlags.LargeChange) != 0;
}

[System.Runtime.CompilerServices.SpecialName]
private bool HasValue()
{
    return (this.changes & ControlChangeFlags.Value) != 0;
}

/// <summary>
/// Each setting has its own power of two. SetLinkedCell followed by SetMax leaves changes = 1 | 16
/// = 17, so Execute writes only LinkedCell and Max.
/// </summary>
private enum ControlChangeFlags
{
    None,
    LinkedCell = 1,
    ListFillRange = 2,
    DropDownLines = 4,
    Min = 8,
    Max = 16,
    SmallChange = 32,
    LargeChange = 64,
    Value = 128,
    All = 255
}
}

internal class FormatFillCommand : ShapeRangeCommand
{
/// <summary>
/// Created in the constructor and filled by the caller through FillOptions. The same object also
/// supplies DisplayText.
/// </summary>
private FillFormatCommands.FillFormatState fillOptions;

internal FormatFillCommand(IShapeRange shapes)
: base(shapes)
{
    this.fillOptions = new FillFormatCommands.FillFormatState();
}

public override string DisplayText
{
get
{
return this.FillOptions().GetName();
}
}

[System.Runtime.CompilerServices.SpecialName]
internal FillFormatCommands.FillFormatState FillOptions()
{
    return this.fillOptions;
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
// Apply receives the Fill format of the whole range rather than of individual shapes, and the
// options object decides which parts of it change.
this.FillOptions().Apply(this.Shapes().Fill);
return true;
}
}

internal class FormatFontCommand : ShapeRangeCommand
{
private FontFormatCommands.FontFormatState fontOptions;

internal FormatFontCommand(IShapeRange shapes)
: base(shapes)
{
    this.fontOptions = new FontFormatCommands.FontFormatState();
}

public override string DisplayText
{
get
{
return this.FontOptions().GetName();
}
}

[System.Runtime.CompilerServices.SpecialName]
internal FontFormatCommands.FontFormatState FontOptions()
{
    return this.fontOptions;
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
// The font is reached through the range's TextFrame.Characters, and the options object decides
// which attributes change.
this.FontOptions().Apply(this.Shapes().TextFrame.Characters.Font);
return true;
}
}

internal class FormatLineCommand : ShapeRangeCommand
{
private LineFormatting.LineFormatSettings lineOptions;

internal FormatLineCommand(IShapeRange shapes)
: base(shapes)
{
    this.lineOptions = new LineFormatting.LineFormatSettings();
}

public override string DisplayText
{
get
{
// The label comes from the settings object's GetTitle, so it changes with the line options chosen.
return this.LineOptions().GetTitle();
}
}

[System.Runtime.CompilerServices.SpecialName]
internal LineFormatting.LineFormatSettings LineOptions()
{
    return this.lineOptions;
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
// ApplyTo receives the range's Line format; which line properties change is decided by the
// settings object.
this.LineOptions().ApplyTo(this.Shapes().Line);
return true;
}
}

internal class FormatShapeCommand : ShapeRangeCommand
{
    private Placement placement;

    private bool printObject;

    private ShapeChangeFlags changes;

    internal FormatShapeCommand(IShapeRange shapes)
: base(shapes)
{
    this.changes = ShapeChangeFlags.None;
}

public override string DisplayText
{
get
{
return "Format Shape";
}
}

public override CommandUndoSupport UndoSupport
{
get
{
return CommandUndoSupport.None;
}
}

/// <summary>
/// Placement and PrintObject are independent; each is written to the range only when its Set method
/// was called.
/// </summary>
protected override bool Execute()
{
if (this.HasPlacement())
{
this.Shapes().Placement = this.placement;
}
if (this.HasPrintObject())
{
this.Shapes().PrintObject = this.printObject;
}
return true;
}

[System.Runtime.CompilerServices.SpecialName]
internal void SetPlacement(Placement value)
{
this.placement = value;
this.changes |= ShapeChangeFlags.Placement;
}

[System.Runtime.CompilerServices.SpecialName]
internal void SetPrintObject(bool value)
{
this.printObject = value;
this.changes |= ShapeChangeFlags.PrintObject;
}

[System.Runtime.CompilerServices.SpecialName]
private bool HasPlacement()
{
return (this.changes & ShapeChangeFlags.Placement) != 0;
}

[System.Runtime.CompilerServices.SpecialName]
private bool HasPrintObject()
{
return (this.changes & ShapeChangeFlags.PrintObject) != 0;
}

/// <summary>
/// Placement is 1 and PrintObject is 2. After calling both setters, changes is 3 and Execute writes
/// both properties.
/// </summary>
private enum ShapeChangeFlags
{
None,
Placement = 1,
PrintObject = 2,
All = 255
}
}

internal class FormatProtectionCommand : ShapeRangeCommand
{
    private bool locked;

    private bool lockText;

    private ProtectionChangeFlags changes;

    internal FormatProtectionCommand(IShapeRange shapes)
: base(shapes)
{
    this.changes = ProtectionChangeFlags.None;
}

public override string DisplayText
{
get
{
return "Format Protection";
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
// Locked is set on the range itself, while LockText lives on the range's TextFrame; each is gated
// by its own flag.
if (this.HasLocked())
{
this.Shapes().Locked = this.locked;
}
if (this.HasLockText())
{
this.Shapes().TextFrame.LockText = this.lockText;
}
return true;
}

[System.Runtime.CompilerServices.SpecialName]
internal void SetLocked(bool value)
{
this.locked = value;
this.changes |= ProtectionChangeFlags.Locked;
}

[System.Runtime.CompilerServices.SpecialName]
internal void SetLockText(bool value)
{
this.lockText = value;
this.changes |= ProtectionChangeFlags.LockText;
}

[System.Runtime.CompilerServices.SpecialName]
private bool HasLocked()
{
return (this.changes & ProtectionChangeFlags.Locked) != 0;
}

[System.Runtime.CompilerServices.SpecialName]
private bool HasLockText()
{
return (this.changes & ProtectionChangeFlags.LockText) != 0;
}

private enum ProtectionChangeFlags
{
None,
Locked = 1,
LockText = 2,
All = 255
}
}

internal class FormatSizeCommand : ShapeRangeCommand
{
    private double left;

    private double top;

    private double width;

    private double height;

    private bool horizontalFlip;

    private bool verticalFlip;

    private bool lockAspectRatio;

    private SizeChangeFlags changes;

    internal FormatSizeCommand(IShapeRange shapes)
: base(shapes)
{
    this.changes = SizeChangeFlags.None;
}

public override string DisplayText
{
get
{
return "Format Size";
}
}

public override CommandUndoSupport UndoSupport
{
get
{
return CommandUndoSupport.None;
}
}

/// <summary>
/// Flips are applied shape by shape, while the lock, position and size go to the range as a whole.
/// The order is flips, aspect lock, left, top, width, height.
/// </summary>
protected override bool Execute()
{
if (this.HasHorizontalFlip())
{
for (int i = 0; i < this.Shapes().Count; i++)
{
this.Shapes()[i].HorizontalFlip = this.horizontalFlip;
}
}
if (this.HasVerticalFlip())
{
for (int j = 0; j < this.Shapes().Count; j++)
{
this.Shapes()[j].VerticalFlip = this.verticalFlip;
}
}
// LockAspectRatio is written before Width and Height, so when both are flagged, the size changes
// happen with the new lock setting already in place.
if (this.HasLockAspectRatio())
{
this.Shapes().LockAspectRatio = this.lockAspectRatio;
}
if (this.HasLeft())
{
this.Shapes().Left = this.left;
}
if (this.HasTop())
{
this.Shapes().Top = this.top;
}
if (this.HasWidth())
{
this.Shapes().Width = this.width;
}
if (this.HasHeight())
{
this.Shapes().Height = this.height;
}
return true;
}

[System.Runtime.CompilerServices.SpecialName]
internal void SetHorizontalFlip(bool value)
{
this.horizontalFlip = value;
this.changes |= SizeChangeFlags.HorizontalFlip;
}

[System.Runtime.CompilerServices.SpecialName]
internal void SetVerticalFlip(bool value)
{
this.verticalFlip = value;
this.changes |= SizeChangeFlags.VerticalFlip;
}

[System.Runtime.CompilerServices.SpecialName]
internal void SetHeight(double value)
{
this.height = value;
this.changes |= SizeChangeFlags.Height;
}

[System.Runtime.CompilerServices.SpecialName]
internal void SetLeft(double value)
{
this.left = value;
this.changes |= SizeChangeFlags.Left;
}

[System.Runtime.CompilerServices.SpecialName]
internal void SetLockAspectRatio(bool value)
{
    this.lockAspectRatio = value;
    this.changes |= SizeChangeFlags.LockAspectRatio;
}

[System.Runtime.CompilerServices.SpecialName]
internal void SetTop(double value)
{
    this.top = value;
    this.changes |= SizeChangeFlags.Top;
}

[System.Runtime.CompilerServices.SpecialName]
internal void SetWidth(double value)
{
    this.width = value;
    this.changes |= SizeChangeFlags.Width;
}

[System.Runtime.CompilerServices.SpecialName]
private bool HasHorizontalFlip()
{
    return (this.changes & SizeChangeFlags.HorizontalFlip) != 0;
}

[System.Runtime.CompilerServices.SpecialName]
private bool HasVerticalFlip()
{
    return (this.changes & SizeChangeFlags.VerticalFlip) != 0;
}

[System.Runtime.CompilerServices.SpecialName]
private bool HasHeight()
{
    return (this.changes & SizeChangeFlags.Height) != 0;
}

[System.Runtime.CompilerServices.SpecialName]
private bool HasLeft()
{
    return (this.changes & SizeChangeFlags.Left) != 0;
}

[System.Runtime.CompilerServices.SpecialName]
private bool HasLockAspectRatio()
{
    return (this.changes & SizeChangeFlags.LockAspectRatio) != 0;
}

[System.Runtime.CompilerServices.SpecialName]
private bool HasTop()
{
    return (this.changes & SizeChangeFlags.Top) != 0;
}

[System.Runtime.CompilerServices.SpecialName]
private bool HasWidth()
{
    return (this.changes & SizeChangeFlags.Width) != 0;
}

/// <summary>
/// With SetWidth(100) and SetHeight(50), changes is 32 | 64 = 96. Left and Top stay unflagged, so
/// the shapes keep their position while being resized.
/// </summary>
private enum SizeChangeFlags
{
None,
HorizontalFlip = 1,
VerticalFlip = 2,
LockAspectRatio = 4,
Left = 8,
Top = 16,
Width = 32,
Height = 64,
All = 255
}
}
}
