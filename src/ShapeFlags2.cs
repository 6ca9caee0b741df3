using System;

/// <summary>
/// What a shape kind supports (ShapeHelpers2.GetFlagsForType): its control properties, the
/// format pages and the options the shape dialogs show. flag_N is the same bit under the number
/// the type table uses.
/// </summary>
[Flags]
internal enum ShapeFlags2
{
	None = 0,
	/// <summary>
	/// Text whose font can be formatted (buttons, comments, text boxes).
	/// </summary>
	Font = 0x1,
	CheckedValue = 0x2,
	Indeterminate = 0x4,
	DropDownLines = 0x8,
	LinkedCell = 0x10,
	ListFillRange = 0x20,
	ScrollValues = 0x40,
	ScrollLargeChange = 0x80,
	/// <summary>
	/// A caption text (buttons, check boxes, option buttons, group boxes, labels).
	/// </summary>
	Text = 0x100,
	Fill = 0x200,
	Shadow = 0x400,
	flag_12 = 0x800,
	Line = 0x1000,
	/// <summary>
	/// Every shape kind that has any flags has this one.
	/// </summary>
	Protection = 0x2000,
	/// <summary>
	/// A text frame whose alignment can be set (comments, text boxes).
	/// </summary>
	Alignment = 0x4000,
	HasLockText = 0x8000,
	flag_17 = 0x10000,
	HasPrintObject = 0x20000,
	CanMoveAndSize = 0x40000,
	AutoShape = 0x80000,
	flag_21 = 0x100000,
	/// <summary>
	/// Any form-control property.
	/// </summary>
	Control = CheckedValue | Indeterminate | DropDownLines | LinkedCell | ListFillRange | ScrollValues | ScrollLargeChange | Text
}
