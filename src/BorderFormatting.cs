/*
 * Supplies the border settings for the selected cells or for a conditional format, and builds the
 * command that applies them. A BorderSource keeps only its WorkbookSetContext and reads the active
 * selection through that context's CommandManager on each call. The range source also reports
 * whether the selection has inside lines, and the conditional source works on the borders of the
 * format condition it was given. BorderState collects a color, line style, weight and a set of
 * edges, flagging each style setting when it is set. ApplyToBorders then writes only the flagged
 * settings, and only to the chosen edges.
 */
using SpreadsheetGear;
using SpreadsheetGear.Commands;

/// <summary>
/// Provides the sources of border settings for the formatting commands.
/// </summary>
internal abstract class BorderFormatting
{
	protected BorderFormatting()
	{
	}

	/// <summary>
	/// Provides border information for the current selection.
	/// </summary>
	internal abstract class BorderSource
	{
		/// <summary>
		/// Set once in the constructor; every lookup of the active selection goes through it.
		/// </summary>
		private WorkbookSetContext owner;

		internal abstract bool IsApplicable();

		internal abstract IBorders GetBorders();

		internal abstract bool IsEnabled();

		internal abstract void CreateCommand(out Command command, out BorderState state);

		internal BorderSource(WorkbookSetContext owner)
		{
			this.owner = owner;
		}

		internal SelectionState GetActiveValidator()
		{
			return GetCommandManager().ActiveValidator;
		}

		internal IColors GetColors()
		{
			// Taken from the current selection state on every call, not stored.
			return GetActiveValidator().WorkbookColors;
		}

		internal CommandManager GetCommandManager()
		{
			return GetOwner().GetCommandManager();
		}

		/// <summary>
		/// Both inside tests default to false; only the range source overrides them.
		/// </summary>
		internal virtual bool HasInsideHorizontal()
		{
			return false;
		}

		internal virtual bool HasInsideVertical()
		{
			return false;
		}

		internal WorkbookSetContext GetOwner()
		{
			return owner;
		}

		/// <summary>
		/// Provides border information for a conditional format.
		/// </summary>
		internal class ConditionalBorderSource : BorderSource
		{
			/// <summary>
			/// The conditional format whose borders are formatted.
			/// </summary>
			private IFormatCondition formatCondition;

			/// <summary>
			/// The condition may be null; IsApplicable reports whether one was given.
			/// </summary>
			internal ConditionalBorderSource(WorkbookSetContext owner, IFormatCondition formatCondition)
				: base(owner)
			{
				this.formatCondition = formatCondition;
			}

			internal override IBorders GetBorders()
			{
				return formatCondition.Borders;
			}

			internal override bool IsApplicable()
			{
				return formatCondition != null;
			}

			internal override bool IsEnabled()
			{
				return GetActiveValidator().CanEditSelectionContents;
			}

			internal override void CreateCommand(out Command command, out BorderState state)
			{
				// The command receives both the current selection range and the condition, and the
				// state comes from the command's border options.
				RangeCommands.RangeBorderCommand borderCommand = new RangeCommands.RangeBorderCommand(GetRange(), formatCondition);
				command = borderCommand;
				state = borderCommand.GetBorderOptions();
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
		/// Provides border information for the selected cells.
		/// </summary>
		internal class RangeBorderSource : BorderSource
		{
			internal RangeBorderSource(WorkbookSetContext owner)
				: base(owner)
			{
			}

			internal override bool IsApplicable()
			{
				return HasRange();
			}

			internal override IBorders GetBorders()
			{
				return GetRange().Borders;
			}

			internal override bool IsEnabled()
			{
				return GetActiveValidator().CanEditSelectionContents;
			}

			internal override bool HasInsideHorizontal()
			{
				// Inside horizontal lines exist only when more than one row is selected. For A1:C1
				// there is one row, so this returns false, while its three columns make
				// HasInsideVertical true.
				return HasRange() && GetRange().RowCount > 1;
			}

			internal override bool HasInsideVertical()
			{
				return HasRange() && GetRange().ColumnCount > 1;
			}

			internal override void CreateCommand(out Command command, out BorderState state)
			{
				// The command captures the selection range at creation time.
				RangeCommands.RangeInsideBordersCommand borderCommand = new RangeCommands.RangeInsideBordersCommand(GetRange());
				command = borderCommand;
				state = borderCommand.GetBorderOptions();
			}

			private bool HasRange()
			{
				return GetActiveValidator().HasSelectionRange;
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
	}

	/// <summary>
	/// Holds the border settings to apply.
	/// </summary>
	internal class BorderState
	{
		private ColorValue2 color;

		private LineStyle lineStyle;

		private BorderWeight weight;

		/// <summary>
		/// Unlike the other settings, edges has no flag; it starts at its enum default and is
		/// always used as stored.
		/// </summary>
		private BorderEdges edges;

		private BorderFlags flags;

		internal BorderState()
		{
			flags = BorderFlags.None;
		}

		/// <summary>
		/// Gets the border settings description.
		/// </summary>
		/// <returns>The border settings description.</returns>
		internal string GetName()
		{
			return "Format Borders";
		}

		internal void ApplyToBorders(IBorders borders)
		{
			// Each edge bit is tested on its own, so any combination of edges is allowed; when no
			// bit is set, no border is touched.
			if ((edges & BorderEdges.Left) != 0)
			{
				ApplyToBorder(borders[BordersIndex.EdgeLeft]);
			}
			if ((edges & BorderEdges.Top) != 0)
			{
				ApplyToBorder(borders[BordersIndex.EdgeTop]);
			}
			if ((edges & BorderEdges.Bottom) != 0)
			{
				ApplyToBorder(borders[BordersIndex.EdgeBottom]);
			}
			if ((edges & BorderEdges.Right) != 0)
			{
				ApplyToBorder(borders[BordersIndex.EdgeRight]);
			}
			if ((edges & BorderEdges.InsideVertical) != 0)
			{
				ApplyToBorder(borders[BordersIndex.InsideVertical]);
			}
			if ((edges & BorderEdges.InsideHorizontal) != 0)
			{
				ApplyToBorder(borders[BordersIndex.InsideHorizontal]);
			}
		}

		internal void ApplyToBorder(IBorder border)
		{
			ApplyToTarget((IBorderStyle)(object)border);
		}

		internal void ApplyToTarget(IBorderStyle target)
		{
			// A line style of None is written and then ends the method, so weight and color are
			// not written. If no line style was set, any weight and color that were set are still
			// applied.
			if (HasLineStyle())
			{
				target.LineStyle = lineStyle;
				if (lineStyle == LineStyle.None)
				{
					return;
				}
			}
			if (HasWeight())
			{
				target.Weight = weight;
			}
			if (HasColor())
			{
				target.SetColor(color);
			}
		}

		internal void SetColor(ColorValue2 value)
		{
			// Each setter marks its flag, so only settings that were explicitly given are written
			// by ApplyToTarget.
			color = value;
			flags |= BorderFlags.ColorSet;
		}

		internal void SetLineStyle(LineStyle value)
		{
			lineStyle = value;
			flags |= BorderFlags.LineStyleSet;
		}

		internal void SetWeight(BorderWeight value)
		{
			weight = value;
			flags |= BorderFlags.WeightSet;
		}

		internal BorderEdges GetEdges()
		{
			return edges;
		}

		internal void SetEdges(BorderEdges value)
		{
			// Replaces the whole edge set and leaves the flags unchanged.
			edges = value;
		}

		private bool HasColor()
		{
			return (flags & BorderFlags.ColorSet) != 0;
		}

		private bool HasLineStyle()
		{
			return (flags & BorderFlags.LineStyleSet) != 0;
		}

		private bool HasWeight()
		{
			return (flags & BorderFlags.WeightSet) != 0;
		}

		/// <summary>
		/// Distinct powers of two, so that the set flags combine in one field.
		/// </summary>
		private enum BorderFlags
		{
			None = 0,
			ColorSet = 1,
			LineStyleSet = 2,
			WeightSet = 4,
			All = 255
		}
	}
}
