/*
 * Collects cell interior settings for either a conditional format or the selected range and writes
 * them back to an IInterior. An InteriorFormatTarget subclass reports whether an interior exists
 * and may be changed, and returns that interior. It also builds the matching command along with
 * the InteriorFormatState that command supplies. The state records which of fore color, back color
 * and pattern were set, and Apply writes only those, through the IInteriorStyle color methods and
 * the Pattern property.
 */
using SpreadsheetGear;
using SpreadsheetGear.Commands;

internal abstract class InteriorFormatCommands
{
	#region Constructor and Overrides

	protected InteriorFormatCommands()
	{
	}

	#endregion

	#region Nested Types

	/// <summary>
	/// Base for interior targets. It stores only the context and reaches the validator and workbook
	/// colors through it on each call.
	/// </summary>
	internal abstract class InteriorFormatTarget
	{
		#region Private Fields

		private WorkbookSetContext _context;

		#endregion

		#region Constructor and Overrides

		internal InteriorFormatTarget(WorkbookSetContext context)
		{
			_context = context;
		}

		#endregion

		#region Private Internal Helper Methods/Properties
		
		internal SelectionState GetValidator()
		{
			return GetCommandManager().ActiveValidator;
		}

		internal IColors GetColors()
		{
			return GetValidator().WorkbookColors;
		}

		internal CommandManager GetCommandManager()
		{
			return GetContext().GetCommandManager();
		}

		internal WorkbookSetContext GetContext()
		{
			return _context;
		}

		#endregion

		#region Public Properties and Methods

		internal abstract bool HasInterior { get; }
		internal abstract bool CanSetInterior { get; }

		internal abstract IInterior GetInterior();
		internal abstract void CreateInteriorCommand(out Command command, out InteriorFormatState interiorState);

		#endregion

		#region Nested Types

		/// <summary>
		/// Interior target for a conditional format applied to the selected range.
		/// </summary>
		internal class ConditionalInteriorTarget : InteriorFormatTarget
		{
			#region Private Field

			private IFormatCondition _formatCondition;

			#endregion

			#region Constructor and Overrides

			internal ConditionalInteriorTarget(WorkbookSetContext context, IFormatCondition formatCondition) : base(context)
			{
				_formatCondition = formatCondition;
			}

			/// <summary>
			/// A null condition makes HasInterior false. GetInterior and CreateInteriorCommand read
			/// _formatCondition directly, so they expect it to be non-null.
			/// </summary>
			internal override bool HasInterior { get { return _formatCondition != null; } }
			internal override bool CanSetInterior { get { return GetValidator().CanEditSelectionContents; } }

			internal override IInterior GetInterior()
			{
				return _formatCondition.Interior;
			}

			internal override void CreateInteriorCommand(out Command command, out InteriorFormatState interiorState)
			{
				RangeCommands.ConditionalInteriorCommand conditionalInteriorCommand = 
					new RangeCommands.ConditionalInteriorCommand(GetRange(), _formatCondition);
				command = conditionalInteriorCommand;
				interiorState = conditionalInteriorCommand.GetInteriorOptions();
			}

			#endregion

			#region Private Internal Helper Methods/Properties

			private IRange GetRange()
			{
				return GetValidator().SelectionRange;
			}

			#endregion
		}

		/// <summary>
		/// Interior target for the cells of the current selection range.
		/// </summary>
		internal class DefaultPresenterBinder : InteriorFormatTarget
		{
			#region Constructor and Overrides

			internal DefaultPresenterBinder(WorkbookSetContext context) : base(context)
			{
			}

			internal override bool HasInterior { get { return GetValidator().HasSelectionRange; } }
			/// <summary>
			/// Depends on CanEditSelectionContents alone, separate from whether a selection range
			/// exists.
			/// </summary>
			internal override bool CanSetInterior { get { return GetValidator().CanEditSelectionContents; } }

			internal override IInterior GetInterior()
			{
				return GetRange().Interior;
			}

			internal override void CreateInteriorCommand(out Command command, out InteriorFormatState interiorState)
			{
				RangeCommands.CellInteriorCommand cellInteriorCommand = new RangeCommands.CellInteriorCommand(GetRange());
				command = cellInteriorCommand;
				interiorState = cellInteriorCommand.GetInteriorOptions();
			}

			#endregion

			#region Private Internal Helper Methods/Properties

			private IRange GetRange()
			{
				return GetValidator().SelectionRange;
			}

			#endregion
		}

		#endregion
	}

	/// <summary>
	/// Holds pending interior changes as values plus bits in _info. Bits are only ever added, so
	/// each property once set is written by every later Apply.
	/// </summary>
	internal class InteriorFormatState
	{
		#region Private Fields

		private ColorValue2 _colorInfo;
		private ColorValue2 _patternInfo;
		private Pattern _pattern;
		private InteriorProperties _info;

		#endregion

		#region Constructor and Overrides

		internal InteriorFormatState()
		{
			_info = InteriorProperties.None;
		}

		#endregion

		#region Public Methods

		internal string GetName()
		{
			return "Format Interior";
		}

		/// <summary>
		/// Example: SetPattern(p) then SetBackColor(b) gives _info 0x0006, so Apply writes the
		/// pattern color spec and then the pattern, and leaves the fore color alone. The
		/// IInteriorStyle casts run only for flagged colors.
		/// </summary>
		internal void Apply(IInterior interior)
		{
			if (HasColorInfo)
				((IInteriorStyle)interior).ColorSpec(_colorInfo);
			if (HasPatternInfo)
				((IInteriorStyle)interior).PatternColorSpec(_patternInfo);
			if (HasPattern)
				interior.Pattern = _pattern;
		}

		internal void SetForeColor(ColorValue2 colorInfo)
		{
			_colorInfo = colorInfo;
			_info |= InteriorProperties.ForeColor;
		}

		/// <summary>
		/// Stored in _patternInfo and written through PatternColorSpec.
		/// </summary>
		internal void SetBackColor(ColorValue2 patternInfo)
		{
			_patternInfo = patternInfo;
			_info |= InteriorProperties.BackColor;
		}

		internal void SetPattern(Pattern pattern)
		{
			_pattern = pattern;
			_info |= InteriorProperties.Pattern;
		}

		#endregion

		#region Private Properties and Methods

		private bool HasColorInfo
		{
			get { return (_info & InteriorProperties.ForeColor) != 0; }
		}

		private bool HasPatternInfo
		{
			get { return (_info & InteriorProperties.BackColor) != 0; }
		}

		private bool HasPattern
		{
			get { return (_info & InteriorProperties.Pattern) != 0; }
		}

		#endregion

		#region Nested Enums

		/// <summary>
		/// Bit values for _info, one per property.
		/// </summary>
		private enum InteriorProperties
		{
			None = 0,
			ForeColor = 0x0001,
			BackColor = 0x0002,
			Pattern = 0x0004,
			All = 0x00FF,
		}

		#endregion
	}

	#endregion
}
