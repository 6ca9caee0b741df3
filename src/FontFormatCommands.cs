/*
 * Collects font settings for a chart element, a conditional format, the selected cells or the
 * selected shapes, and writes them back to an IFont. Each FontFormatTarget subclass says whether a
 * font exists and may be changed, returns that font, and builds the matching command together with
 * the FontFormatState it supplies. The cell and shape targets switch on HasSelection, which
 * reports the context's pending notifications. When it is true they use the font from the
 * context's CellEditController and a WorkbookSetCommand.FontCommand in place of the range or shape
 * font. FontFormatState records only the properties that were set, and Apply writes just those.
 */
using SpreadsheetGear;
using SpreadsheetGear.Commands;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Shapes;

internal abstract class FontFormatCommands
{
	#region Constructor and Overrides

	protected FontFormatCommands()
	{
	}

	#endregion

	#region Nested Types

	/// <summary>
	/// Base for font targets. It keeps only the context and reaches the validator, workbook colors
	/// and cell edit controller through it on each call.
	/// </summary>
	internal abstract class FontFormatTarget
	{
		#region Private Field

		private WorkbookSetContext _context;

		#endregion

		#region Constructor and Overrides

		internal FontFormatTarget(WorkbookSetContext context)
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

		internal CellEditController GetOwnerState()
		{
			return GetContext().GetNotifier();
		}

		/// <summary>
		/// Reports HasPendingNotifications on the context. Subclasses use it to choose between the
		/// CellEditController font and the selected range or shapes.
		/// </summary>
		internal bool HasSelection { get { return GetContext().HasPendingNotifications(); } }

		internal WorkbookSetContext GetContext()
		{
			return _context;
		}

		#endregion

		#region Public Properties and Methods

		internal abstract bool HasFont { get; }
		internal abstract bool CanSetFont { get; }
		/// <summary>
		/// Subclasses that cannot take style or effect changes override these to false, as
		/// ConditionalFontTarget does.
		/// </summary>
		internal virtual bool SupportsFontStyle { get { return true; } }
		internal virtual bool SupportsFontEffects { get { return true; } }

		/// <summary>
		/// Returns the basic underline set unless overridden; DefaultValueBinder offers
		/// CommonHelpers.UnderlineStyles instead.
		/// </summary>
		internal virtual UnderlineStyle[] GetUnderlineStyles()
		{
			return CommonHelpers.BasicUnderlineStyles;
		}

		internal abstract IFont GetFont();
		internal abstract void CreateFontCommand(out Command command, out FontFormatState fontState);

		#endregion

		#region Nested Types

		/// <summary>
		/// Font target for one chart element, found on the active chart through the selector.
		/// </summary>
		internal class FontFormatAdapter : FontFormatTarget
		{
			#region Private Fields

			private ChartElementSelector _chartElementSelector;

			#endregion

			#region Constructor and Overrides

			internal FontFormatAdapter(WorkbookSetContext context, ChartElementSelector chartElementSelector) : base(context)
			{
				_chartElementSelector = chartElementSelector;				
			}

			internal FontFormatAdapter(WorkbookSetContext context, ChartElementKind chartElement) : 
				this(context, ChartElementSelector.ForElement(chartElement))
			{
			}

			internal override bool HasFont { get { return HasChartFont; } }
			/// <summary>
			/// False without an active chart, because GetFont then returns null and HasFont fails.
			/// </summary>
			internal override bool CanSetFont { get { return GetValidator().CanEditChartSheet && HasFont; } }

			internal override IFont GetFont()
			{
				if (!HasTargetElement)
					return null;
				return _chartElementSelector.GetFont(ActiveChart);
			}

			internal override void CreateFontCommand(out Command command, out FontFormatState fontState)
			{
				// GetFont is called again, so the command gets the element's font on the chart
				// active at this moment.
				ChartCommand.ChartFontCommand chartFontCommand = new ChartCommand.ChartFontCommand(ActiveChart, GetFont());
				command = chartFontCommand;
				fontState = chartFontCommand.GetFontOptions();
			}

			#endregion

			#region Private Internal Helper Methods/Properties

			private IChart ActiveChart { get { return GetValidator().ActiveChart; } }
			private bool HasTargetElement { get { return GetValidator().HasActiveChart; } }
			private bool HasChartFont { get { return GetFont() != null; } }

			#endregion
		}

		/// <summary>
		/// Font target for a conditional format applied to the selected range.
		/// </summary>
		internal class ConditionalFontTarget : FontFormatTarget
		{
			#region Private Fields

			private IFormatCondition _formatCondition;

			#endregion

			#region Constructor and Overrides

			internal ConditionalFontTarget(WorkbookSetContext context, IFormatCondition formatCondition) : base(context)
			{
				_formatCondition = formatCondition;
			}

			/// <summary>
			/// A null condition makes HasFont false. GetFont and CreateFontCommand read
			/// _formatCondition directly, so they expect a non-null condition.
			/// </summary>
			internal override bool HasFont { get { return _formatCondition != null; } }
			internal override bool CanSetFont { get { return GetValidator().CanEditSelectionContents; } }
			/// <summary>
			/// Style and effect changes are not offered for conditional fonts, and the underline
			/// list stays the basic one.
			/// </summary>
			internal override bool SupportsFontStyle { get { return false; } }
			internal override bool SupportsFontEffects { get { return false; } }

			internal override IFont GetFont()
			{
				return _formatCondition.Font;
			}

			internal override void CreateFontCommand(out Command command, out FontFormatState fontState)
			{
				RangeCommands.ConditionalFontCommand conditionalFontCommand = new RangeCommands.ConditionalFontCommand(ActiveRange, _formatCondition);
				command = conditionalFontCommand;
				fontState = conditionalFontCommand.GetFontOptions();
			}

			#endregion

			#region Private Internal Helper Methods/Properties

			private IRange ActiveRange { get { return GetValidator().SelectionRange; } }

			#endregion
		}

		/// <summary>
		/// Font target for the selected cells, or for the cell edit controller's font while
		/// HasSelection is true.
		/// </summary>
		internal class DefaultValueBinder : FontFormatTarget
		{
			#region Constructor and Overrides

			internal DefaultValueBinder(WorkbookSetContext context) : base(context)
			{
			}

			internal override bool HasFont
			{
				get
				{
					// Without pending notifications the answer is whether a selection range
					// exists; with them it is CanRunSelectionTask.
					if (!HasSelection)
						return AreCellsSelected;
					return CanRunSelectionTask;
				}
			}

			internal override bool CanSetFont
			{
				get
				{
					if (!HasSelection)
						return CanEditSelectionContents;
					return CanRunSelectionTask;
				}
			}

			internal override IFont GetFont()
			{
				// CreateFontCommand makes the same HasSelection choice, so the command acts on the
				// same font object this returns.
				if (!HasSelection)
					return ActiveRange.Font;
				return GetOwnerState().EditFont();
			}

			internal override UnderlineStyle[] GetUnderlineStyles()
			{
				return CommonHelpers.UnderlineStyles;
			}

			internal override void CreateFontCommand(out Command command, out FontFormatState fontState)
			{
				// Returns early so only one of the two commands is built. Both paths hand back the
				// command's own settings object as fontState.
				if (HasSelection)
				{
					WorkbookSetCommand.FontCommand fontCommand = new WorkbookSetCommand.FontCommand(GetOwnerState().EditFont());
					command = fontCommand;
					fontState = fontCommand.Settings();
					return;
				}
				RangeCommands.CellFontCommand cellFontCommand = new RangeCommands.CellFontCommand(ActiveRange);
				command = cellFontCommand;
				fontState = cellFontCommand.GetFontOptions();
			}

			#endregion

			#region Private Internal Helper Methods/Properties

			private bool CanEditSelectionContents { get { return GetValidator().CanEditSelectionContents; } }
			private bool CanRunSelectionTask { get { return GetValidator().CanRunSelectionTask; } }
			private bool AreCellsSelected { get { return GetValidator().HasSelectionRange; } }
			private IRange ActiveRange { get { return GetValidator().SelectionRange; } }

			#endregion
		}

		/// <summary>
		/// Font target for the text of the selected shapes, or for the cell edit controller's font
		/// while HasSelection is true.
		/// </summary>
		internal class ShapeFontTarget : FontFormatTarget
		{
			#region Constructor and Overrides

			internal ShapeFontTarget(WorkbookSetContext context) : base(context)
			{
			}

			internal override bool HasFont 
			{ 
				get 
				{
					// Outside edit mode the selection must include shapes, and its kind must carry
					// Font.
					if (!HasSelection)
						return HasTextShape;
					return CanRunShapeTask;
				} 
			}

			internal override bool CanSetFont
			{
				get
				{
					// Without pending notifications this is the CanEditShapesCharts permission,
					// which does not itself check HasTextShape.
					if (!HasSelection)
						return CanEditShapes;
					return CanRunShapeTask;
				}
			}

			internal override IFont GetFont()
			{
				// Reads the font through the shape range's TextFrame.Characters.
				if (!HasSelection)
					return ShapeRange.TextFrame.Characters.Font;
				return GetOwnerState().EditFont();
			}

			internal override void CreateFontCommand(out Command command, out FontFormatState fontState)
			{
				if (HasSelection)
				{
					WorkbookSetCommand.FontCommand fontCommand = new WorkbookSetCommand.FontCommand(GetOwnerState().EditFont());
					command = fontCommand;
					fontState = fontCommand.Settings();
					return;
				}
				ShapeRangeCommand.FormatFontCommand formatFontCommand = new ShapeRangeCommand.FormatFontCommand(ShapeRange);
				command = formatFontCommand;
				fontState = formatFontCommand.FontOptions();
			}

			#endregion

			#region Private Internal Helper Methods/Properties

			private bool CanEditShapes { get { return GetValidator().CanEditShapesCharts; } }
			private bool CanRunShapeTask { get { return GetValidator().CanRunShapeTask; } }
			private bool HasTextShape { get { return GetValidator().HasShapeSelection && (GetValidator().GetSelectionKind & ShapeFlags2.Font) != 0; } }
			private IShapeRange ShapeRange { get { return GetValidator().ShapeSelection; } }

			#endregion
		}

		#endregion
	}

	/// <summary>
	/// Holds pending font changes. Each setter stores a value and sets its bit in _paramsFlags, and
	/// Apply writes only flagged properties.
	/// </summary>
	internal class FontFormatState
	{
		#region Private Fields

		private string _fontName;
		private double _fontSize;
		private bool _bold;
		private bool _italic;
		private bool _strikethrough;
		private bool _superscript;
		private bool _subscript;
		private ColorValue2 _userColor;
		private UnderlineStyle _underline;

		/// <summary>
		/// Starts at None and setters only add bits, so a property once set stays set for the life
		/// of the state.
		/// </summary>
		private FontProperties _paramsFlags;

		#endregion

		#region Constructor and Overrides

		internal FontFormatState()
		{
			_paramsFlags = FontProperties.None;
		}

		#endregion

		#region Internal Properties and Methods

		internal string GetName()
		{
			return "Format Font";
		}

		/// <summary>
		/// Example: SetFontSize(12) then SetBold(true) gives flags 0x0006, so Apply writes Size and
		/// Bold and leaves the name, italic, color and the rest as they are. Properties are written
		/// in a fixed order, so when both Superscript and Subscript are flagged, Subscript is
		/// written last.
		/// </summary>
		internal void Apply(IFont font)
		{
			if (HasFontName)
				font.Name = _fontName;
			if (HasFontSize)
				font.Size = _fontSize;
			if (HasBold)
				font.Bold = _bold;
			if (HasItalic)
				font.Italic = _italic;
			if (HasStrikethrough)
				font.Strikethrough = _strikethrough;
			if (HasSuperscript)
				font.Superscript = _superscript;
			if (HasSubscript)
				font.Subscript = _subscript;
			// The cast to IFontWithStyle happens only when a color was set, so other properties
			// never need the font to implement that interface.
			if (HasColor)
				((IFontWithStyle)font).SetColorValue(_userColor);
			if (HasUnderLine)
				font.Underline = _underline;
		}

		internal void SetFontName(string fontName)
		{
			_fontName = fontName;
			_paramsFlags |= FontProperties.Name;
		}

		internal void SetFontSize(double fontSize)
		{
			_fontSize = fontSize;
			_paramsFlags |= FontProperties.Size;
		}

		internal void SetBold(bool bold)
		{
			_bold = bold;
			_paramsFlags |= FontProperties.Bold;
		}

		internal void SetItalic(bool italic)
		{
			_italic = italic;
			_paramsFlags |= FontProperties.Italic;
		}

		internal void SetStrikethrough(bool strikethrough)
		{
			_strikethrough = strikethrough;
			_paramsFlags |= FontProperties.Strikethrough;
		}

		internal void SetSuperscript(bool superscript)
		{
			_superscript = superscript;
			_paramsFlags |= FontProperties.Superscript;
		}

		internal void SetSubscript(bool subscript)
		{
			_subscript = subscript;
			_paramsFlags |= FontProperties.Subscript;
		}

		internal void SetColor(ColorValue2 color)
		{
			_userColor = color;
			_paramsFlags |= FontProperties.Color;
		}

		internal void SetUnderline(UnderlineStyle underline)
		{
			_underline = underline;
			_paramsFlags |= FontProperties.Underline;
		}

		#endregion

		#region Private Properties and Methods

		private bool HasFontName
		{
			get { return (_paramsFlags & FontProperties.Name) != 0; }
		}

		private bool HasFontSize
		{
			get { return (_paramsFlags & FontProperties.Size) != 0; }
		}

		private bool HasBold
		{
			get { return (_paramsFlags & FontProperties.Bold) != 0; }
		}

		private bool HasItalic
		{
			get { return (_paramsFlags & FontProperties.Italic) != 0; }
		}

		private bool HasStrikethrough
		{
			get { return (_paramsFlags & FontProperties.Strikethrough) != 0; }
		}

		private bool HasSuperscript
		{
			get { return (_paramsFlags & FontProperties.Superscript) != 0; }
		}

		private bool HasSubscript
		{
			get { return (_paramsFlags & FontProperties.Subscript) != 0; }
		}

		private bool HasColor
		{
			get { return (_paramsFlags & FontProperties.Color) != 0; }
		}

		private bool HasUnderLine
		{
			get { return (_paramsFlags & FontProperties.Underline) != 0; }
		}

		#endregion

		#region Nested Enums

		/// <summary>
		/// Bit values for _paramsFlags, one per property.
		/// </summary>
		private enum FontProperties
		{
			None = 0,
			Name = 0x0001,
			Size = 0x0002,
			Bold = 0x0004,
			Italic = 0x0008,
			Strikethrough = 0x0010,
			Superscript = 0x0020,
			Subscript = 0x0040,
			Color = 0x0080,
			Underline = 0x0100,
			All = 0xFFFF,
		}

		#endregion
	}

	#endregion
}
