/*
 * Static helpers that answer questions about SpreadsheetGear shapes: lookups in a shape collection
 * by reference, one-shape and list-based shape ranges, fill and line colors with transparency
 * folded into alpha, lock state on protected sheets, and outlines in a unit square for polygon
 * auto shapes. Capability flags come from GetFlagsForType, keyed on shape type and form-control
 * type. Range flags intersect the flags of each member, and small predicates test single bits.
 * Several helpers cast IShape to DrawingTypes.ShapeImpl to reach Obj, Comment, HasText or
 * PoppedUp, so they expect shapes of that class. No helper keeps state between calls.
 */
using SpreadsheetGear;
using SpreadsheetGear.Shapes;

internal class ShapeHelpers2 : ColorPalette
{
	internal const int DefaultCount = 5;

	/// <summary>
	/// Compares with ==, which on interface-typed references is reference identity, so only the
	/// same object is found. Count is read again on each pass.
	/// </summary>
	internal static bool ContainsShape(IShapes shapes, IShape shape)
	{
		for (int i = 0; i < shapes.Count; i++)
		{
			if (shapes[i] == shape)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Only comment shapes are changed, and any other shape type is left as is. The shape must be a
	/// DrawingTypes.ShapeImpl for the cast that reaches its Comment to succeed.
	/// </summary>
	internal static void SetCommentPoppedUp(IShape shape, DrawingTypes.ShapeImpl.PopState state)
	{
		if (shape.Type == ShapeType.Comment)
		{
			SetCommentPoppedUpState(((DrawingTypes.ShapeImpl)shape).Comment, state);
		}
	}

	/// <summary>
	/// Sets the pop state on the comment's own shape, which must also be a DrawingTypes.ShapeImpl.
	/// </summary>
	internal static void SetCommentPoppedUpState(IComment comment, DrawingTypes.ShapeImpl.PopState state)
	{
		((DrawingTypes.ShapeImpl)comment.Shape).PoppedUp = state;
	}

	/// <summary>
	/// A transparency of exactly 1.0 returns Colors.Transparent at once instead of computing alpha
	/// 0 over the RGB. Any other value goes through ApplyTransparency.
	/// </summary>
	internal static Color GetColorWithTransparency(IColorFormat colorFormat, double transparency)
	{
		if (transparency != 1.0)
		{
			return ApplyTransparency(colorFormat.RGB, transparency);
		}
		return Colors.Transparent;
	}

	/// <summary>
	/// Back and fore colors share the fill's single Transparency value.
	/// </summary>
	internal static Color GetFillBackColor(IFillFormat fill)
	{
		return GetColorWithTransparency(fill.BackColor, fill.Transparency);
	}

	internal static Color GetFillForeColor(IFillFormat fill)
	{
		return GetColorWithTransparency(fill.ForeColor, fill.Transparency);
	}

	/// <summary>
	/// A shape with no Obj reports None, so callers never need to test Obj for null themselves.
	/// </summary>
	internal static ControlEnums.DropDownStyleKind GetShapeKind(IShape shape)
	{
		ControlEnums obj = ((DrawingTypes.ShapeImpl)shape).Obj;
		if (obj == null)
		{
			return ControlEnums.DropDownStyleKind.None;
		}
		return obj.GetInternalAction();
	}

	/// <summary>
	/// With opaque set, the line's Transparency is ignored and its RGB comes back unchanged.
	/// Otherwise it takes the same path as the fill colors.
	/// </summary>
	internal static Color GetLineColor(ILineFormat line, bool opaque)
	{
		if (opaque)
		{
			return line.ForeColor.RGB;
		}
		return GetColorWithTransparency(line.ForeColor, line.Transparency);
	}

	/// <summary>
	/// Alpha is (1 - transparency) * 255, rounded by Math.Round's default to-even rule: 0.25 gives
	/// 191.25, so 191, and 0.5 gives 127.5, so 128. Zero or negative transparency returns the color
	/// with its alpha untouched.
	/// </summary>
	internal static Color ApplyTransparency(Color color, double transparency)
	{
		if (transparency > 0.0)
		{
			color = Color.FromArgb((int)System.Math.Round((1.0 - transparency) * 255.0), color);
		}
		return color;
	}

	/// <summary>
	/// Only Type and FormControlType are read, so two shapes of the same kind always get the same
	/// flags.
	/// </summary>
	internal static ShapeFlags2 GetShapeFlags(IShape shape)
	{
		return GetFlagsForType(shape.Type, shape.FormControlType);
	}

	/// <summary>
	/// The flags for a range are the intersection of each member's flags, so a feature is offered
	/// only when every selected shape supports it. A null or empty range yields None.
	/// </summary>
	internal static ShapeFlags2 GetShapeRangeFlags(IShapeRange range)
	{
		ShapeFlags2 flags = ShapeFlags2.None;
		if (range != null)
		{
			int count = range.Count;
			for (int i = 0; i < count; i++)
			{
				ShapeFlags2 itemFlags = GetShapeFlags(range[i]);
				// The first item seeds the result. Starting from None and ANDing would always
				// give None.
				if (i == 0)
				{
					flags = itemFlags;
				}
				else
				{
					flags &= itemFlags;
				}
			}
			// With more than one shape, Text, flag_12 and flag_21 are stripped even when every
			// member has them. For two text boxes the result is Font, Fill, Line, Protection,
			// Alignment, HasLockText, HasPrintObject and CanMoveAndSize. For an auto shape plus a
			// chart it is Protection, HasPrintObject and CanMoveAndSize.
			if (count > 1)
			{
				flags &= ~ShapeFlags2.Text;
				flags &= ~ShapeFlags2.flag_12;
				flags &= ~ShapeFlags2.flag_21;
			}
		}
		return flags;
	}

	/// <summary>
	/// controlType is read only when type is FormControl.
	/// </summary>
	internal static ShapeFlags2 GetFlagsForType(ShapeType type, FormControlType controlType)
	{
		switch (type)
		{
		// Callout, Canvas and any type not listed, Group among them, get None. A single such shape
		// in a range drives the intersection to None.
		case ShapeType.Callout:
		case ShapeType.Canvas:
		default:
			return ShapeFlags2.None;
		case ShapeType.FormControl:
			// Any control type not listed falls to None. CheckBox is the only control with
			// CheckedValue and Indeterminate, and ScrollBar the only one with ScrollLargeChange.
			switch (controlType)
			{
			case FormControlType.ButtonControl:
				return ShapeFlags2.Font | ShapeFlags2.Text | ShapeFlags2.flag_12 | ShapeFlags2.Protection | ShapeFlags2.HasLockText | ShapeFlags2.HasPrintObject;
			case FormControlType.CheckBox:
				return ShapeFlags2.CheckedValue | ShapeFlags2.Indeterminate | ShapeFlags2.LinkedCell | ShapeFlags2.Text | ShapeFlags2.Fill | ShapeFlags2.Protection;
			case FormControlType.OptionButton:
				return ShapeFlags2.Text | ShapeFlags2.Fill | ShapeFlags2.Protection;
			case FormControlType.DropDown:
				return ShapeFlags2.DropDownLines | ShapeFlags2.LinkedCell | ShapeFlags2.ListFillRange | ShapeFlags2.Protection;
			case FormControlType.GroupBox:
				return ShapeFlags2.Text | ShapeFlags2.Protection;
			case FormControlType.Label:
				return ShapeFlags2.Text | ShapeFlags2.Protection | ShapeFlags2.HasPrintObject;
			case FormControlType.ListBox:
				return ShapeFlags2.LinkedCell | ShapeFlags2.ListFillRange | ShapeFlags2.Protection;
			case FormControlType.ScrollBar:
				return ShapeFlags2.LinkedCell | ShapeFlags2.ScrollValues | ShapeFlags2.ScrollLargeChange | ShapeFlags2.Protection;
			case FormControlType.Spinner:
				return ShapeFlags2.LinkedCell | ShapeFlags2.ScrollValues | ShapeFlags2.Protection | ShapeFlags2.HasPrintObject;
			default:
				return ShapeFlags2.None;
			}
		// Every supported kind includes Protection, so it is shared by every shape that has any
		// flags.
		case ShapeType.AutoShape:
			return ShapeFlags2.Fill | ShapeFlags2.Shadow | ShapeFlags2.Line | ShapeFlags2.Protection | ShapeFlags2.HasPrintObject | ShapeFlags2.CanMoveAndSize | ShapeFlags2.AutoShape;
		case ShapeType.Chart:
			return ShapeFlags2.Protection | ShapeFlags2.HasPrintObject | ShapeFlags2.CanMoveAndSize;
		case ShapeType.Line:
			return ShapeFlags2.Shadow | ShapeFlags2.Line | ShapeFlags2.Protection | ShapeFlags2.HasPrintObject | ShapeFlags2.CanMoveAndSize;
		case ShapeType.Comment:
			return ShapeFlags2.Font | ShapeFlags2.Fill | ShapeFlags2.flag_12 | ShapeFlags2.Line | ShapeFlags2.Protection | ShapeFlags2.Alignment | ShapeFlags2.HasLockText | ShapeFlags2.HasPrintObject | ShapeFlags2.flag_21;
		case ShapeType.Picture:
			return ShapeFlags2.Fill | ShapeFlags2.Shadow | ShapeFlags2.Line | ShapeFlags2.Protection | ShapeFlags2.flag_17 | ShapeFlags2.HasPrintObject | ShapeFlags2.CanMoveAndSize;
		case ShapeType.TextBox:
			return ShapeFlags2.Font | ShapeFlags2.Fill | ShapeFlags2.flag_12 | ShapeFlags2.Line | ShapeFlags2.Protection | ShapeFlags2.Alignment | ShapeFlags2.HasLockText | ShapeFlags2.HasPrintObject | ShapeFlags2.CanMoveAndSize | ShapeFlags2.flag_21;
		}
	}

	/// <summary>
	/// Returns the position of the first reference-equal entry, or -1 when the shape isn't in the
	/// collection.
	/// </summary>
	internal static int IndexOfShape(IShapes shapes, IShape shape)
	{
		for (int i = 0; i < shapes.Count; i++)
		{
			if (shapes[i] == shape)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Both outputs start false. They stay false on an unprotected sheet, or for a shape whose Obj
	/// reports an internal shape. Only past those checks are the shape's own Locked and LockText
	/// read.
	/// </summary>
	internal static void GetLockState(IWorksheet worksheet, IShape shape, out bool locked, out bool lockText)
	{
		locked = false;
		lockText = false;
		if (!worksheet.ProtectContents)
		{
			return;
		}
		// On a protected sheet the shape must be a DrawingTypes.ShapeImpl, or this cast throws
		// InvalidCastException.
		DrawingTypes.ShapeImpl shapeImpl = (DrawingTypes.ShapeImpl)shape;
		if (IsLockedByObj(shape))
		{
			return;
		}
		locked = shape.Locked;
		// TextFrame is read only for shapes with text. A shape without text reports its text as
		// locked.
		if (!shapeImpl.HasText)
		{
			lockText = true;
		}
		else
		{
			lockText = shape.TextFrame.LockText;
		}
	}

	/// <summary>
	/// Vertices lie in a square from -1 to 1 on each axis and are listed in path order, with y
	/// growing downward, as the up arrow's tip at (0, -1) shows. Each call builds a new array, so a
	/// caller may change the one it gets.
	/// </summary>
	internal static FloatPoint[] GetAutoShapeOutline(AutoShapeType autoShapeType)
	{
		switch (autoShapeType)
		{
		// The callout box spans x from -1 to 0.3. A shaft of half-height 0.25 runs to x 0.6, and a
		// head of half-height 0.5 ends at x 1. The other single callouts mirror or rotate these
		// numbers.
		case AutoShapeType.RightArrowCallout:
			return new FloatPoint[11]
			{
				new FloatPoint(-1f, -1f),
				new FloatPoint(0.3f, -1f),
				new FloatPoint(0.3f, -0.25f),
				new FloatPoint(0.6f, -0.25f),
				new FloatPoint(0.6f, -0.5f),
				new FloatPoint(1f, 0f),
				new FloatPoint(0.6f, 0.5f),
				new FloatPoint(0.6f, 0.25f),
				new FloatPoint(0.3f, 0.25f),
				new FloatPoint(0.3f, 1f),
				new FloatPoint(-1f, 1f)
			};
		case AutoShapeType.LeftArrowCallout:
			return new FloatPoint[11]
			{
				new FloatPoint(1f, -1f),
				new FloatPoint(-0.3f, -1f),
				new FloatPoint(-0.3f, -0.25f),
				new FloatPoint(-0.6f, -0.25f),
				new FloatPoint(-0.6f, -0.5f),
				new FloatPoint(-1f, 0f),
				new FloatPoint(-0.6f, 0.5f),
				new FloatPoint(-0.6f, 0.25f),
				new FloatPoint(-0.3f, 0.25f),
				new FloatPoint(-0.3f, 1f),
				new FloatPoint(1f, 1f)
			};
		case AutoShapeType.UpArrowCallout:
			return new FloatPoint[11]
			{
				new FloatPoint(-1f, 1f),
				new FloatPoint(-1f, -0.3f),
				new FloatPoint(-0.25f, -0.3f),
				new FloatPoint(-0.25f, -0.6f),
				new FloatPoint(-0.5f, -0.6f),
				new FloatPoint(0f, -1f),
				new FloatPoint(0.5f, -0.6f),
				new FloatPoint(0.25f, -0.6f),
				new FloatPoint(0.25f, -0.3f),
				new FloatPoint(1f, -0.3f),
				new FloatPoint(1f, 1f)
			};
		case AutoShapeType.DownArrowCallout:
			return new FloatPoint[11]
			{
				new FloatPoint(-1f, -1f),
				new FloatPoint(-1f, 0.3f),
				new FloatPoint(-0.25f, 0.3f),
				new FloatPoint(-0.25f, 0.6f),
				new FloatPoint(-0.5f, 0.6f),
				new FloatPoint(0f, 1f),
				new FloatPoint(0.5f, 0.6f),
				new FloatPoint(0.25f, 0.6f),
				new FloatPoint(0.25f, 0.3f),
				new FloatPoint(1f, 0.3f),
				new FloatPoint(1f, -1f)
			};
		// The two-way callouts keep a central box from -0.5 to 0.5, with a shaft and a head at
		// each end, which gives 18 vertices.
		case AutoShapeType.LeftRightArrowCallout:
			return new FloatPoint[18]
			{
				new FloatPoint(-0.5f, -1f),
				new FloatPoint(0.5f, -1f),
				new FloatPoint(0.5f, -0.25f),
				new FloatPoint(0.75f, -0.25f),
				new FloatPoint(0.75f, -0.5f),
				new FloatPoint(1f, 0f),
				new FloatPoint(0.75f, 0.5f),
				new FloatPoint(0.75f, 0.25f),
				new FloatPoint(0.5f, 0.25f),
				new FloatPoint(0.5f, 1f),
				new FloatPoint(-0.5f, 1f),
				new FloatPoint(-0.5f, 0.25f),
				new FloatPoint(-0.75f, 0.25f),
				new FloatPoint(-0.75f, 0.5f),
				new FloatPoint(-1f, 0f),
				new FloatPoint(-0.75f, -0.5f),
				new FloatPoint(-0.75f, -0.25f),
				new FloatPoint(-0.5f, -0.25f)
			};
		case AutoShapeType.UpDownArrowCallout:
			return new FloatPoint[18]
			{
				new FloatPoint(-1f, -0.5f),
				new FloatPoint(-0.25f, -0.5f),
				new FloatPoint(-0.25f, -0.75f),
				new FloatPoint(-0.5f, -0.75f),
				new FloatPoint(0f, -1f),
				new FloatPoint(0.5f, -0.75f),
				new FloatPoint(0.25f, -0.75f),
				new FloatPoint(0.25f, -0.5f),
				new FloatPoint(1f, -0.5f),
				new FloatPoint(1f, 0.5f),
				new FloatPoint(0.25f, 0.5f),
				new FloatPoint(0.25f, 0.75f),
				new FloatPoint(0.5f, 0.75f),
				new FloatPoint(0f, 1f),
				new FloatPoint(-0.5f, 0.75f),
				new FloatPoint(-0.25f, 0.75f),
				new FloatPoint(-0.25f, 0.5f),
				new FloatPoint(-1f, 0.5f)
			};
		case AutoShapeType.FlowchartManualInput:
			return new FloatPoint[4]
			{
				new FloatPoint(-1f, -0.6f),
				new FloatPoint(1f, -1f),
				new FloatPoint(1f, 1f),
				new FloatPoint(-1f, 1f)
			};
		case AutoShapeType.FlowchartOffpageConnector:
			return new FloatPoint[5]
			{
				new FloatPoint(-1f, -1f),
				new FloatPoint(1f, -1f),
				new FloatPoint(1f, 0.6f),
				new FloatPoint(0f, 1f),
				new FloatPoint(-1f, 0.6f)
			};
		// The path crosses itself and returns to its first point, forming two triangles that meet
		// at the center.
		case AutoShapeType.FlowchartCollate:
			return new FloatPoint[5]
			{
				new FloatPoint(-1f, -1f),
				new FloatPoint(1f, -1f),
				new FloatPoint(-1f, 1f),
				new FloatPoint(1f, 1f),
				new FloatPoint(-1f, -1f)
			};
		// The path runs back along y = 0 between the upper and lower halves, so the diamond has a
		// horizontal line through its middle.
		case AutoShapeType.FlowchartSort:
			return new FloatPoint[6]
			{
				new FloatPoint(-1f, 0f),
				new FloatPoint(0f, -1f),
				new FloatPoint(1f, 0f),
				new FloatPoint(-1f, 0f),
				new FloatPoint(0f, 1f),
				new FloatPoint(1f, 0f)
			};
		case AutoShapeType.FlowchartMerge:
			return new FloatPoint[3]
			{
				new FloatPoint(-1f, -1f),
				new FloatPoint(1f, -1f),
				new FloatPoint(0f, 1f)
			};
		// The shaft has half-height 0.5 from x -1 to 0.5. The head takes the full height from x
		// 0.5 to the tip at x 1.
		case AutoShapeType.RightArrow:
			return new FloatPoint[7]
			{
				new FloatPoint(-1f, -0.5f),
				new FloatPoint(0.5f, -0.5f),
				new FloatPoint(0.5f, -1f),
				new FloatPoint(1f, 0f),
				new FloatPoint(0.5f, 1f),
				new FloatPoint(0.5f, 0.5f),
				new FloatPoint(-1f, 0.5f)
			};
		case AutoShapeType.LeftArrow:
			return new FloatPoint[7]
			{
				new FloatPoint(1f, -0.5f),
				new FloatPoint(-0.5f, -0.5f),
				new FloatPoint(-0.5f, -1f),
				new FloatPoint(-1f, 0f),
				new FloatPoint(-0.5f, 1f),
				new FloatPoint(-0.5f, 0.5f),
				new FloatPoint(1f, 0.5f)
			};
		case AutoShapeType.UpArrow:
			return new FloatPoint[7]
			{
				new FloatPoint(-0.5f, 1f),
				new FloatPoint(0.5f, 1f),
				new FloatPoint(0.5f, -0.5f),
				new FloatPoint(1f, -0.5f),
				new FloatPoint(0f, -1f),
				new FloatPoint(-1f, -0.5f),
				new FloatPoint(-0.5f, -0.5f)
			};
		case AutoShapeType.DownArrow:
			return new FloatPoint[7]
			{
				new FloatPoint(-0.5f, -1f),
				new FloatPoint(0.5f, -1f),
				new FloatPoint(0.5f, 0.5f),
				new FloatPoint(1f, 0.5f),
				new FloatPoint(0f, 1f),
				new FloatPoint(-1f, 0.5f),
				new FloatPoint(-0.5f, 0.5f)
			};
		// The heads end at x -1 and 1 and start at x ±0.6. The shaft between them has half-height
		// 0.5.
		case AutoShapeType.LeftRightArrow:
			return new FloatPoint[10]
			{
				new FloatPoint(-1f, 0f),
				new FloatPoint(-0.6f, -1f),
				new FloatPoint(-0.6f, -0.5f),
				new FloatPoint(0.6f, -0.5f),
				new FloatPoint(0.6f, -1f),
				new FloatPoint(1f, 0f),
				new FloatPoint(0.6f, 1f),
				new FloatPoint(0.6f, 0.5f),
				new FloatPoint(-0.6f, 0.5f),
				new FloatPoint(-0.6f, 1f)
			};
		case AutoShapeType.UpDownArrow:
			return new FloatPoint[10]
			{
				new FloatPoint(0f, -1f),
				new FloatPoint(1f, -0.6f),
				new FloatPoint(0.5f, -0.6f),
				new FloatPoint(0.5f, 0.6f),
				new FloatPoint(1f, 0.6f),
				new FloatPoint(0f, 1f),
				new FloatPoint(-1f, 0.6f),
				new FloatPoint(-0.5f, 0.6f),
				new FloatPoint(-0.5f, -0.6f),
				new FloatPoint(-1f, -0.6f)
			};
		// Types that share a polygon fall through to one case, such as Rectangle with
		// FlowchartProcess.
		case AutoShapeType.Rectangle:
		case AutoShapeType.FlowchartProcess:
			return new FloatPoint[4]
			{
				new FloatPoint(-1f, -1f),
				new FloatPoint(1f, -1f),
				new FloatPoint(1f, 1f),
				new FloatPoint(-1f, 1f)
			};
		case AutoShapeType.Parallelogram:
		case AutoShapeType.FlowchartData:
			return new FloatPoint[4]
			{
				new FloatPoint(-0.5f, -1f),
				new FloatPoint(1f, -1f),
				new FloatPoint(0.5f, 1f),
				new FloatPoint(-1f, 1f)
			};
		case AutoShapeType.Trapezoid:
		case AutoShapeType.FlowchartManualOperation:
			return new FloatPoint[4]
			{
				new FloatPoint(-1f, -1f),
				new FloatPoint(1f, -1f),
				new FloatPoint(0.5f, 1f),
				new FloatPoint(-0.5f, 1f)
			};
		case AutoShapeType.Diamond:
		case AutoShapeType.FlowchartDecision:
			return new FloatPoint[4]
			{
				new FloatPoint(0f, -1f),
				new FloatPoint(1f, 0f),
				new FloatPoint(0f, 1f),
				new FloatPoint(-1f, 0f)
			};
		case AutoShapeType.Octagon:
			return new FloatPoint[8]
			{
				new FloatPoint(-0.4f, -1f),
				new FloatPoint(0.4f, -1f),
				new FloatPoint(1f, -0.4f),
				new FloatPoint(1f, 0.4f),
				new FloatPoint(0.4f, 1f),
				new FloatPoint(-0.4f, 1f),
				new FloatPoint(-1f, 0.4f),
				new FloatPoint(-1f, -0.4f)
			};
		case AutoShapeType.IsoscelesTriangle:
		case AutoShapeType.FlowchartExtract:
			return new FloatPoint[3]
			{
				new FloatPoint(0f, -1f),
				new FloatPoint(1f, 1f),
				new FloatPoint(-1f, 1f)
			};
		case AutoShapeType.RightTriangle:
			return new FloatPoint[3]
			{
				new FloatPoint(-1f, -1f),
				new FloatPoint(1f, 1f),
				new FloatPoint(-1f, 1f)
			};
		case AutoShapeType.Hexagon:
		case AutoShapeType.FlowchartPreparation:
			return new FloatPoint[6]
			{
				new FloatPoint(-0.5f, -1f),
				new FloatPoint(0.5f, -1f),
				new FloatPoint(1f, 0f),
				new FloatPoint(0.5f, 1f),
				new FloatPoint(-0.5f, 1f),
				new FloatPoint(-1f, 0f)
			};
		case AutoShapeType.Cross:
			return new FloatPoint[12]
			{
				new FloatPoint(-0.5f, -1f),
				new FloatPoint(0.5f, -1f),
				new FloatPoint(0.5f, -0.5f),
				new FloatPoint(1f, -0.5f),
				new FloatPoint(1f, 0.5f),
				new FloatPoint(0.5f, 0.5f),
				new FloatPoint(0.5f, 1f),
				new FloatPoint(-0.5f, 1f),
				new FloatPoint(-0.5f, 0.5f),
				new FloatPoint(-1f, 0.5f),
				new FloatPoint(-1f, -0.5f),
				new FloatPoint(-0.5f, -0.5f)
			};
		case AutoShapeType.RegularPentagon:
			return new FloatPoint[5]
			{
				new FloatPoint(0f, -1f),
				new FloatPoint(1f, -0.25f),
				new FloatPoint(0.6f, 1f),
				new FloatPoint(-0.6f, 1f),
				new FloatPoint(-1f, -0.25f)
			};
		// Every other type returns null, including Oval, Arc and FlowchartConnector, which
		// IsAutoShapeSupported accepts, so null here does not mean unsupported.
		default:
			return null;
		}
	}

	internal static bool IsArc(AutoShapeType autoShapeType)
	{
		return autoShapeType == AutoShapeType.Arc;
	}

	/// <summary>
	/// An AutoShape of any type not listed makes IsShapeSupported return false.
	/// </summary>
	internal static bool IsAutoShapeSupported(AutoShapeType autoShapeType)
	{
		switch (autoShapeType)
		{
		case AutoShapeType.Rectangle:
		case AutoShapeType.Parallelogram:
		case AutoShapeType.Trapezoid:
		case AutoShapeType.Diamond:
		case AutoShapeType.Octagon:
		case AutoShapeType.IsoscelesTriangle:
		case AutoShapeType.RightTriangle:
		case AutoShapeType.Oval:
		case AutoShapeType.Hexagon:
		case AutoShapeType.Cross:
		case AutoShapeType.RegularPentagon:
		case AutoShapeType.Arc:
		case AutoShapeType.RightArrow:
		case AutoShapeType.LeftArrow:
		case AutoShapeType.UpArrow:
		case AutoShapeType.DownArrow:
		case AutoShapeType.LeftRightArrow:
		case AutoShapeType.UpDownArrow:
		case AutoShapeType.RightArrowCallout:
		case AutoShapeType.LeftArrowCallout:
		case AutoShapeType.UpArrowCallout:
		case AutoShapeType.DownArrowCallout:
		case AutoShapeType.LeftRightArrowCallout:
		case AutoShapeType.UpDownArrowCallout:
		case AutoShapeType.FlowchartProcess:
		case AutoShapeType.FlowchartDecision:
		case AutoShapeType.FlowchartData:
		case AutoShapeType.FlowchartPreparation:
		case AutoShapeType.FlowchartManualInput:
		case AutoShapeType.FlowchartManualOperation:
		case AutoShapeType.FlowchartConnector:
		case AutoShapeType.FlowchartOffpageConnector:
		case AutoShapeType.FlowchartCollate:
		case AutoShapeType.FlowchartSort:
		case AutoShapeType.FlowchartExtract:
		case AutoShapeType.FlowchartMerge:
			return true;
		default:
			return false;
		}
	}

	/// <summary>
	/// Only these seven control types count as supported. Any other one makes IsShapeSupported
	/// return false for a form control.
	/// </summary>
	internal static bool IsFormControlSupported(FormControlType controlType)
	{
		switch (controlType)
		{
		case FormControlType.ButtonControl:
		case FormControlType.CheckBox:
		case FormControlType.DropDown:
		case FormControlType.Label:
		case FormControlType.ListBox:
		case FormControlType.ScrollBar:
		case FormControlType.Spinner:
			return true;
		default:
			return false;
		}
	}

	/// <summary>
	/// Two nulls count as equal and one null as unequal. Otherwise the result is whatever
	/// first.Equals(second) decides.
	/// </summary>
	internal static bool ShapeRangesEqual(IShapeRange first, IShapeRange second)
	{
		if (first == null && second == null)
		{
			return true;
		}
		if (first != null && second != null)
		{
			return first.Equals(second);
		}
		return false;
	}

	/// <summary>
	/// A true result makes GetLockState report both the shape and its text as unlocked. A shape
	/// with no Obj gives false.
	/// </summary>
	internal static bool IsLockedByObj(IShape shape)
	{
		ControlEnums obj = ((DrawingTypes.ShapeImpl)shape).Obj;
		if (obj != null)
		{
			return obj.IsInternalShape();
		}
		return false;
	}

	/// <summary>
	/// True only for the AutoFilter and validation drop-downs. A shape with no Obj gets None, so it is never in
	/// this group.
	/// </summary>
	internal static bool IsHiddenKind(IShape shape)
	{
		ControlEnums.DropDownStyleKind kind = GetShapeKind(shape);
		if (kind != ControlEnums.DropDownStyleKind.AutoFilter)
		{
			return kind == ControlEnums.DropDownStyleKind.ValidationList;
		}
		return true;
	}

	/// <summary>
	/// Group is accepted by type alone, without checking its members. Callout, Canvas and any
	/// unlisted type give false.
	/// </summary>
	internal static bool IsShapeSupported(IShape shape)
	{
		switch (shape.Type)
		{
		case ShapeType.AutoShape:
			return IsAutoShapeSupported(shape.AutoShapeType);
		case ShapeType.FormControl:
			return IsFormControlSupported(shape.FormControlType);
		default:
			return false;
		case ShapeType.Chart:
		case ShapeType.Comment:
		case ShapeType.Group:
		case ShapeType.Line:
		case ShapeType.Picture:
		case ShapeType.TextBox:
			return true;
		}
	}

	/// <summary>
	/// Among single shapes, only Comment and TextBox have flag_21, so only they pass.
	/// </summary>
	internal static bool CanShowPopup(IShape shape)
	{
		return (GetShapeFlags(shape) & ShapeFlags2.flag_21) != 0;
	}

	/// <summary>
	/// Tests the Shadow bit, which only AutoShape, Line and Picture carry.
	/// </summary>
	internal static bool CanMove(IShape shape)
	{
		return (GetShapeFlags(shape) & ShapeFlags2.Shadow) != 0;
	}

	/// <summary>
	/// Wraps the shape at index in a one-shape range. The index goes straight to the collection's
	/// indexer, with no bounds check here.
	/// </summary>
	internal static IShapeRange GetShapeRangeAt(IShapes shapes, int index)
	{
		return GetShapeRangeOf(shapes, shapes[index]);
	}

	internal static IShapeRange GetShapeRangeOf(IShapes shapes, IShape shape)
	{
		IShape[] shapeArray = new IShape[1] { shape };
		return shapes.GetShapeRange(shapeArray);
	}

	/// <summary>
	/// An empty list returns null instead of an empty range, and GetShapeRangeFlags and
	/// ShapeRangesEqual both accept null. A null list throws on Count.
	/// </summary>
	internal static IShapeRange GetShapeRangeFromList(IShapes shapes, System.Collections.Generic.List<IShape> list)
	{
		if (list.Count > 0)
		{
			IShape[] shapeArray = list.ToArray();
			return shapes.GetShapeRange(shapeArray);
		}
		return null;
	}

	/// <summary>
	/// Upward and Downward map to 90 and -90, and both vertical kinds map to 255. Every other
	/// orientation maps to 0.
	/// </summary>
	internal static int ToRotationAngle(TextOrientation orientation)
	{
		return orientation switch
		{
			TextOrientation.Upward => 90, 
			TextOrientation.Downward => -90, 
			TextOrientation.Vertical => 255, 
			TextOrientation.VerticalFarEast => 255, 
			_ => 0, 
		};
	}

	/// <summary>
	/// 255 always comes back as Vertical, so VerticalFarEast does not round-trip. Any unlisted
	/// angle, such as 0 or 45, becomes Horizontal.
	/// </summary>
	internal static TextOrientation FromRotationAngle(int angle)
	{
		if (angle == -90)
		{
			return TextOrientation.Downward;
		}
		if (angle == 255)
		{
			return TextOrientation.Vertical;
		}
		if (angle == 90)
		{
			return TextOrientation.Upward;
		}
		return TextOrientation.Horizontal;
	}
}
