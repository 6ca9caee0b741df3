/*
 * Supplies the alignment settings shown for the current selection and builds the command that
 * changes them, with one source for each kind of selection: a chart text element, a cell range, or
 * selected shapes. A source keeps only its WorkbookSetContext and reaches the active
 * SelectionState through that context's CommandManager on every call, so its answers follow the
 * selection at the moment of the call. Each value getter is paired with a separate "Defined" test,
 * and the "Can" methods say which settings a source supports. CreateCommand returns a command
 * together with an AlignmentState, which marks each setting with a flag once it is set so that set
 * and unset settings can be told apart.
 */
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Commands;
using SpreadsheetGear.Shapes;

/// <summary>
/// Provides the sources of alignment settings for the formatting commands.
/// </summary>
internal abstract class AlignmentFormatting
{
	protected AlignmentFormatting()
	{
	}

	/// <summary>
	/// Provides alignment information for the current selection.
	/// </summary>
	internal abstract class AlignmentSource
	{
		/// <summary>
		/// The only state a source holds; every selection lookup goes through it, and it is set
		/// once in the constructor.
		/// </summary>
		private WorkbookSetContext owner;

		/// <summary>
		/// Implemented per source: the range source needs a selection range, the shape source a
		/// shape selection that carries Alignment, and the chart source an active chart whose
		/// element reports an orientation.
		/// </summary>
		internal abstract bool IsFormatted();

		internal abstract bool IsEnabled();

		internal abstract int GetOrientation();

		internal abstract bool IsOrientationDefined();

		/// <summary>
		/// Each implementation builds the command first and then takes the state from that command,
		/// so the two are returned as a pair.
		/// </summary>
		internal abstract void CreateCommand(out Command command, out AlignmentState state);

		internal AlignmentSource(WorkbookSetContext owner)
		{
			this.owner = owner;
		}

		/// <summary>
		/// Defaults to false; the range and shape sources override it to true, while the chart
		/// source keeps false.
		/// </summary>
		internal virtual bool IsApplicable()
		{
			return false;
		}

		internal SelectionState GetActiveValidator()
		{
			// Read again on every call instead of being cached, so a source stays valid as the
			// selection changes.
			return GetCommandManager().ActiveValidator;
		}

		internal CommandManager GetCommandManager()
		{
			return GetOwner().GetCommandManager();
		}

		/// <summary>
		/// Sources that cannot report horizontal alignment, such as the chart source, fall back on
		/// Center together with an IsHorizontalAlignmentDefined of false.
		/// </summary>
		internal virtual HAlign GetHorizontalAlignment()
		{
			return HAlign.Center;
		}

		internal virtual bool IsHorizontalAlignmentDefined()
		{
			return false;
		}

		internal virtual HAlign[] GetHorizontalOptions()
		{
			// The reduced list is the default; only the range source offers the full
			// HorizontalAlignments list.
			return CommonHelpers.ReducedHorizontalAlignments;
		}

		/// <summary>
		/// Merge and wrap default to false, not defined and unsupported; only the range source
		/// overrides them, so chart and shape sources report all three as false.
		/// </summary>
		internal virtual bool GetMergeCells()
		{
			return false;
		}

		internal virtual bool IsMergeCellsDefined()
		{
			return false;
		}

		internal virtual bool CanMergeCells()
		{
			return false;
		}

		/// <summary>
		/// The chart and range sources return true; the shape source keeps false even though it
		/// reports an orientation.
		/// </summary>
		internal virtual bool CanSetOrientation()
		{
			return false;
		}

		internal WorkbookSetContext GetOwner()
		{
			return owner;
		}

		internal virtual VAlign GetVerticalAlignment()
		{
			return VAlign.Center;
		}

		internal virtual bool IsVerticalAlignmentDefined()
		{
			return false;
		}

		/// <summary>
		/// Not virtual, so every source offers the same vertical options.
		/// </summary>
		internal VAlign[] GetVerticalOptions()
		{
			return CommonHelpers.VerticalAlignments;
		}

		internal virtual bool GetWrapText()
		{
			return false;
		}

		internal virtual bool IsWrapTextDefined()
		{
			return false;
		}

		internal virtual bool CanWrapText()
		{
			return false;
		}

		/// <summary>
		/// Provides alignment information for a text element of the active chart.
		/// </summary>
		internal class ChartAlignmentSource : AlignmentSource
		{
			/// <summary>
			/// Chooses which text element of the active chart the orientation is read from and the
			/// command is built for.
			/// </summary>
			private ChartElementSelector elementSelector;

			internal ChartAlignmentSource(WorkbookSetContext owner, ChartElementSelector elementSelector)
				: base(owner)
			{
				this.elementSelector = elementSelector;
			}

			/// <summary>
			/// Builds the selector from an element kind and delegates to the other constructor.
			/// </summary>
			internal ChartAlignmentSource(WorkbookSetContext owner, ChartElementKind elementKind)
				: this(owner, ChartElementSelector.ForElement(elementKind))
			{
			}

			internal override bool IsFormatted()
			{
				// True only when there is an active chart and the selector reports that the
				// element has an orientation.
				return HasOrientation();
			}

			internal override bool IsEnabled()
			{
				// Needs both permission to edit the chart sheet and a formatted element.
				return GetActiveValidator().CanEditChartSheet && IsFormatted();
			}

			/// <summary>
			/// Each call reruns TryGetOrientation, so reading both the angle and
			/// IsOrientationDefined queries the chart twice; with no active chart the angle is 0.
			/// </summary>
			internal override int GetOrientation()
			{
				int orientation;
				bool defined;
				TryGetOrientation(out orientation, out defined);
				return orientation;
			}

			internal override bool IsOrientationDefined()
			{
				int orientation;
				bool defined;
				TryGetOrientation(out orientation, out defined);
				return defined;
			}

			internal override bool CanSetOrientation()
			{
				return true;
			}

			internal override void CreateCommand(out Command command, out AlignmentState state)
			{
				// The command is bound to the chart that is active when CreateCommand is called,
				// and the state is the command's own text options.
				ChartCommand.ChartTextCommand textCommand = new ChartCommand.ChartTextCommand(GetChart(), elementSelector);
				command = textCommand;
				state = textCommand.GetTextOptions();
			}

			/// <summary>
			/// Gets the active chart.
			/// </summary>
			/// <returns>The active chart.</returns>
			private IChart GetChart()
			{
				return GetActiveValidator().ActiveChart;
			}

			private bool HasChart()
			{
				return GetActiveValidator().HasActiveChart;
			}

			private bool HasOrientation()
			{
				int orientation;
				bool defined;
				return TryGetOrientation(out orientation, out defined);
			}

			/// <summary>
			/// Gets the orientation of the chart element.
			/// </summary>
			/// <param name="orientation">The orientation angle of the element.</param>
			/// <param name="defined">Whether the orientation is defined.</param>
			/// <returns>True if the element has an orientation; otherwise false.</returns>
			private bool TryGetOrientation(out int orientation, out bool defined)
			{
				// Asks the selector only when an active chart exists; otherwise it reports angle
				// 0, not defined and false, which makes IsFormatted and IsEnabled false.
				if (HasChart())
				{
					return elementSelector.TryGetOrientation(GetChart(), out orientation, out defined);
				}
				orientation = 0;
				defined = false;
				return false;
			}
		}

		/// <summary>
		/// Provides alignment information for the selected cells.
		/// </summary>
		internal class RangeAlignmentSource : AlignmentSource
		{
			internal RangeAlignmentSource(WorkbookSetContext owner)
				: base(owner)
			{
			}

			internal override bool IsApplicable()
			{
				return true;
			}

			internal override bool IsFormatted()
			{
				// Depends only on whether a selection range exists; IsEnabled checks edit
				// permission separately and does not test for a range.
				return GetActiveValidator().HasSelectionRange;
			}

			internal override bool IsEnabled()
			{
				return GetActiveValidator().CanEditSelectionContents;
			}

			internal override HAlign GetHorizontalAlignment()
			{
				// Each getter reads the selection range again, so its values describe the cells
				// selected at the time of the call.
				return GetRange().HorizontalAlignment;
			}

			internal override bool IsHorizontalAlignmentDefined()
			{
				return GetRange().HorizontalAlignmentDefined;
			}

			internal override HAlign[] GetHorizontalOptions()
			{
				return CommonHelpers.HorizontalAlignments;
			}

			internal override bool GetMergeCells()
			{
				return GetRange().MergeCells;
			}

			internal override bool IsMergeCellsDefined()
			{
				return GetRange().MergeCellsDefined;
			}

			internal override bool CanMergeCells()
			{
				return true;
			}

			internal override int GetOrientation()
			{
				return GetRange().Orientation;
			}

			internal override bool IsOrientationDefined()
			{
				return GetRange().OrientationDefined;
			}

			internal override bool CanSetOrientation()
			{
				return true;
			}

			internal override VAlign GetVerticalAlignment()
			{
				return GetRange().VerticalAlignment;
			}

			internal override bool IsVerticalAlignmentDefined()
			{
				return GetRange().VerticalAlignmentDefined;
			}

			internal override bool GetWrapText()
			{
				return GetRange().WrapText;
			}

			internal override bool IsWrapTextDefined()
			{
				return GetRange().WrapTextDefined;
			}

			internal override bool CanWrapText()
			{
				return true;
			}

			internal override void CreateCommand(out Command command, out AlignmentState state)
			{
				// The command captures the selection range at creation time, and the state comes
				// from its alignment options.
				RangeCommands.RangeAlignmentCommand alignmentCommand = new RangeCommands.RangeAlignmentCommand(GetRange());
				command = alignmentCommand;
				state = alignmentCommand.GetAlignmentOptions();
			}

			/// <summary>
			/// Gets the range for the current selection.
			/// </summary>
			/// <returns>The range for the current selection.</returns>
			private IRange GetRange()
			{
				return GetActiveValidator().SelectionRange;
			}
		}

		/// <summary>
		/// Provides alignment information for the text of the selected shapes.
		/// </summary>
		internal class ShapeAlignmentSource : AlignmentSource
		{
			internal ShapeAlignmentSource(WorkbookSetContext owner)
				: base(owner)
			{
			}

			internal override bool IsApplicable()
			{
				return true;
			}

			/// <summary>
			/// Needs both a shape selection and a selection kind carrying Alignment; shapes
			/// without text frames cannot be aligned.
			/// </summary>
			internal override bool IsFormatted()
			{
				return GetActiveValidator().HasShapeSelection && (GetActiveValidator().GetSelectionKind & ShapeFlags2.Alignment) != 0;
			}

			internal override bool IsEnabled()
			{
				return GetActiveValidator().CanEditShapesCharts;
			}

			internal override HAlign GetHorizontalAlignment()
			{
				// Values are read through the TextFrame of the whole selected shape range.
				return GetShapes().TextFrame.HorizontalAlignment;
			}

			internal override bool IsHorizontalAlignmentDefined()
			{
				return GetShapes().TextFrame.HorizontalAlignmentDefined;
			}

			internal override int GetOrientation()
			{
				// The text frame orientation passes through ShapeHelpers2.ToRotationAngle before
				// it is returned, unlike the range source, which returns the range value
				// unchanged.
				return ShapeHelpers2.ToRotationAngle(GetShapes().TextFrame.Orientation);
			}

			internal override bool IsOrientationDefined()
			{
				return GetShapes().TextFrame.OrientationDefined;
			}

			internal override VAlign GetVerticalAlignment()
			{
				return GetShapes().TextFrame.VerticalAlignment;
			}

			internal override bool IsVerticalAlignmentDefined()
			{
				return GetShapes().TextFrame.VerticalAlignmentDefined;
			}

			internal override void CreateCommand(out Command command, out AlignmentState state)
			{
				ShapeRangeCommand.FormatTextCommand textCommand = new ShapeRangeCommand.FormatTextCommand(GetShapes());
				command = textCommand;
				// The state is taken from the shape text command's own options, as the other
				// sources do.
				state = textCommand.TextOptions();
			}

			/// <summary>
			/// Gets the selected shapes.
			/// </summary>
			/// <returns>The selected shapes.</returns>
			private IShapeRange GetShapes()
			{
				return GetActiveValidator().ShapeSelection;
			}
		}
	}

	/// <summary>
	/// Holds the alignment settings to apply.
	/// </summary>
	internal class AlignmentState
	{
		/// <summary>
		/// Each value field is paired with a bit in flags; a value counts only once its bit is set,
		/// because an unset field still holds its default.
		/// </summary>
		private HAlign horizontalAlignment;

		private VAlign verticalAlignment;

		private bool wrapText;

		private bool mergeCells;

		private int orientation;

		/// <summary>
		/// Starts as None, so a new state reports every Has method as false.
		/// </summary>
		private AlignmentFlags flags;

		internal AlignmentState()
		{
			flags = AlignmentFlags.None;
		}

		internal string GetName()
		{
			return "Format Alignment";
		}

		internal HAlign GetHorizontalAlignment()
		{
			return horizontalAlignment;
		}

		internal void SetHorizontalAlignment(HAlign value)
		{
			// Setting a value always sets its bit, even if the value equals the default, and no
			// method clears a bit. For example, SetVerticalAlignment followed by SetWrapText
			// leaves flags at 2 | 4 = 6, so HasVerticalAlignment and HasWrapText are true and
			// HasHorizontalAlignment is false.
			horizontalAlignment = value;
			flags |= AlignmentFlags.HorizontalSet;
		}

		internal bool HasHorizontalAlignment()
		{
			return (flags & AlignmentFlags.HorizontalSet) != 0;
		}

		internal VAlign GetVerticalAlignment()
		{
			return verticalAlignment;
		}

		internal void SetVerticalAlignment(VAlign value)
		{
			verticalAlignment = value;
			flags |= AlignmentFlags.VerticalSet;
		}

		internal bool HasVerticalAlignment()
		{
			return (flags & AlignmentFlags.VerticalSet) != 0;
		}

		internal bool GetMergeCells()
		{
			return mergeCells;
		}

		internal void SetMergeCells(bool value)
		{
			mergeCells = value;
			flags |= AlignmentFlags.MergeCellsSet;
		}

		internal bool HasMergeCells()
		{
			return (flags & AlignmentFlags.MergeCellsSet) != 0;
		}

		internal int GetOrientation()
		{
			return orientation;
		}

		internal void SetOrientation(int value)
		{
			orientation = value;
			flags |= AlignmentFlags.OrientationSet;
		}

		internal bool HasOrientation()
		{
			return (flags & AlignmentFlags.OrientationSet) != 0;
		}

		internal bool GetWrapText()
		{
			return wrapText;
		}

		internal void SetWrapText(bool value)
		{
			wrapText = value;
			flags |= AlignmentFlags.WrapTextSet;
		}

		internal bool HasWrapText()
		{
			return (flags & AlignmentFlags.WrapTextSet) != 0;
		}

		/// <summary>
		/// Values are distinct powers of two so that they combine in one field and each Has test
		/// masks a single bit.
		/// </summary>
		private enum AlignmentFlags
		{
			None = 0,
			HorizontalSet = 1,
			VerticalSet = 2,
			WrapTextSet = 4,
			MergeCellsSet = 8,
			OrientationSet = 16,
			All = 65535
		}
	}
}
