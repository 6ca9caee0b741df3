/*
 * Collects fill settings for a chart element or a shape selection and writes them back to an
 * IFillFormat. A FillFormatTarget subclass reads the current fill through ReadFill. Through
 * CreateCommand it builds the matching command together with the FillFormatState that command
 * supplies. Choices are recorded on that state through its Set methods, and Apply replays the last
 * recorded choice onto a given fill format. Targets reach the selection, active chart and edit
 * permissions through the context's CommandManager.ActiveValidator on each call instead of holding
 * them.
 */
using System.Collections.Generic;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Commands;
using SpreadsheetGear.Charts;

internal abstract class FillFormatCommands
{
	#region Constructor and Overrides

	protected FillFormatCommands()
	{
	}

	#endregion

	#region Nested Types

	/// <summary>
	/// Base for the objects a fill command can act on. It holds only the context and resolves the
	/// current SelectionState through it each time, so its answers follow the selection at the
	/// moment of the call.
	/// </summary>
	internal abstract class FillFormatTarget
	{
		#region Private Fields

		private WorkbookSetContext _context;

		#endregion

		#region Constructor and Overrides

		internal FillFormatTarget(WorkbookSetContext context)
		{
			_context = context;
		}

		#endregion

		#region Private Internal Helper Methods/Properties

		/// <summary>
		/// Returns the command manager's ActiveValidator, which both nested targets use for their
		/// selection, chart and permission checks.
		/// </summary>
		internal SelectionState GetValidator()
		{
			return GetCommandManager().ActiveValidator;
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

		internal virtual bool IsChart { get { return false; } }
		internal abstract bool HasFillFormat { get; }
		internal abstract bool IsEditable { get; }

		/// <summary>
		/// Builds the command for this target and hands back, through fillState, the
		/// FillFormatState obtained from that command.
		/// </summary>
		internal abstract void CreateCommand(out Command command, out FillFormatState fillState);
		/// <summary>
		/// Reports the current fill, whether it counts as automatic, and whether its fill type and
		/// visibility are defined well enough to edit.
		/// </summary>
		internal abstract void ReadFill(out IFillFormat fillFormat, out bool isAuto, out bool isEditable);

		#endregion

		#region Nested Types

		/// <summary>
		/// Target for the fill of one chart element, located on the active chart through the stored
		/// ChartElementSelector.
		/// </summary>
		internal class FillFormatAdapter : FillFormatTarget
		{
			#region Private Field

			private ChartElementSelector _chartElementSelector;

			#endregion

			#region Constructor and Overrides

			internal FillFormatAdapter(WorkbookSetContext context, ChartElementSelector chartElementSelector) : base(context)
			{
				_chartElementSelector = chartElementSelector;
			}

			/// <summary>
			/// Convenience overload that builds the selector with ChartElementSelector.ForElement.
			/// </summary>
			internal FillFormatAdapter(WorkbookSetContext context, ChartElementKind chartElement) : 
				this(context, ChartElementSelector.ForElement(chartElement))
			{
			}

			internal override bool IsChart { get { return true; } }
			internal override bool HasFillFormat { get { return HasChartFormat; } }
			/// <summary>
			/// Needs both chart sheet editing and an existing format. Without an active chart
			/// GetChartFormat returns null, so this is false.
			/// </summary>
			internal override bool IsEditable { get { return GetValidator().CanEditChartSheet && HasFillFormat; } }

			internal override void CreateCommand(out Command command, out FillFormatState fillState)
			{
				// The format is resolved again here, so it reflects the chart that is active when
				// the command is created.
				ChartCommand.SeriesFillCommand seriesFillCommand = new ChartCommand.SeriesFillCommand(ActiveChart, GetChartFormat());
				command = seriesFillCommand;
				fillState = seriesFillCommand.GetFillOptions();
			}

			internal override void ReadFill(out IFillFormat fillFormat, out bool isAuto, out bool isEditable)
			{
				IChartFormat chartFormat = GetChartFormat();
				fillFormat = chartFormat.Fill;
				bool isEditableFormat;
				// A ChartFillSettings format takes isAuto from its first entry and counts as
				// editable only when AllFillNoneEqual is true. Any other format is cast to
				// ChartFormat and its FillNone value is used directly, with no agreement check.
				ChartFormat.ChartFillSettings fillSettings = (object)chartFormat as ChartFormat.ChartFillSettings;
				if (fillSettings != null)
				{
					isAuto = fillSettings.GetFirstFillNone();
					isEditableFormat = fillSettings.AllFillNoneEqual();
				}
				else
				{
					isAuto = ((ChartFormat)(object)chartFormat).get_FillNone();
					isEditableFormat = true;
				}
				// The fill's type and visibility must also both be defined. For example,
				// AllFillNoneEqual true with VisibleDefined false gives isEditable false.
				isEditable = isEditableFormat && fillFormat.TypeDefined && fillFormat.VisibleDefined;
			}

			#endregion

			#region Private Internal Helper Methods/Properties

			/// <summary>
			/// Returns null when the validator has no active chart, which makes HasChartFormat
			/// false. Otherwise the selector picks the element's format from the active chart.
			/// </summary>
			private IChartFormat GetChartFormat()
			{
				if (!HasTargetElement)
					return null;
				return _chartElementSelector.GetFormat(ActiveChart);
			}

			private IChart ActiveChart { get { return GetValidator().ActiveChart; } }
			private bool HasChartFormat { get { return GetChartFormat() != null; } }
			private bool HasTargetElement { get { return GetValidator().HasActiveChart; } }

			#endregion
		}

		/// <summary>
		/// Target for the fill of the selected shape range.
		/// </summary>
		internal class ShapeFillTarget : FillFormatTarget
		{
			#region Constructor and Overrides

			internal ShapeFillTarget(WorkbookSetContext context) : base(context)
			{
			}

			/// <summary>
			/// The selection must include shapes, and its kind must carry the Fill flag.
			/// </summary>
			internal override bool HasFillFormat { get { return GetValidator().HasShapeSelection && (GetValidator().GetSelectionKind & ShapeFlags2.Fill) != 0; } }
			/// <summary>
			/// Depends only on the CanEditShapesCharts permission, not on HasFillFormat.
			/// </summary>
			internal override bool IsEditable { get { return GetValidator().CanEditShapesCharts; } }

			internal override void CreateCommand(out Command command, out FillFormatState fillState)
			{
				ShapeRangeCommand.FormatFillCommand formatFillCommand = new ShapeRangeCommand.FormatFillCommand(ShapeRange);
				command = formatFillCommand;
				fillState = formatFillCommand.FillOptions();
			}

			internal override void ReadFill(out IFillFormat fillFormat, out bool isAuto, out bool isEditable)
			{
				fillFormat = ShapeRange.Fill;
				// Shapes never report an automatic fill. Editability needs both the fill type and
				// visibility to be defined.
				isAuto = false;
				isEditable = fillFormat.TypeDefined && fillFormat.VisibleDefined;
			}

			#endregion

			#region Private Internal Helper Methods/Properties

			private IShapeRange ShapeRange { get { return GetValidator().ShapeSelection; } }

			#endregion
		}

		#endregion
	}

	/// <summary>
	/// Records one pending fill change. _state picks the kind of change, with Theme.Light for
	/// automatic, Theme.Dark for no fill, Theme.Classic for gradient and Theme.Modern for solid,
	/// and _flags marks which optional values Apply writes.
	/// </summary>
	internal class FillFormatState
	{
		#region Private Fields

		private Theme _state;
		private PageFlags _flags;
		private ColorValue _userColor;
		private double _transparency;
		/// <summary>
		/// Chooses which gradient operation Apply performs when _state is Theme.Classic.
		/// </summary>
		private Encoding2 _gradientAction;
		private PresetGradientType _presetGradientType;
		private FillFormat2.PathKind _gradientType;
		private FillFormat2.PresetPosition _gradientColorType;
		private List<FillFormat2.GradientStop> _gradientStops;
		private int _gradientStopIndex;
		private double _gradientStopPosition;
		private double _gradientAngle;

		#endregion

		#region Constructor and Overrides
		
		/// <summary>
		/// Starts in Theme.Custom with no flags. Apply has no case for that state, so a fresh state
		/// makes no writes to the fill.
		/// </summary>
		internal FillFormatState()
		{
			_state = Theme.Custom;
			_flags = PageFlags.NonePage;
		}

		#endregion

		#region Public Methods

		internal string GetName()
		{
			return "Format Fill";
		}

		internal bool IsAutomatic
		{
			get { return _state == Theme.Light; }
		}

		/// <summary>
		/// Only the latest Set call decides the branch, since each one overwrites _state and
		/// _flags. Earlier stored values such as _userColor stay in place. Theme.Light has no case
		/// here, so an automatic state writes nothing.
		/// </summary>
		internal void Apply(IFillFormat fillFormat)
		{
			// The cast runs before the switch, so every state, even no fill, needs a fillFormat
			// that implements IShapeFillFormat.
			IShapeFillFormat shapeFillFormat = (IShapeFillFormat)fillFormat;
			switch (_state)
			{
				case Theme.Dark:
					fillFormat.Visible = false;
					break;
				case Theme.Classic:
				{
					switch (_gradientAction)
					{
						// Adjusts the existing gradient, writing only the angle, shade type and
						// orientation whose flags are set. With no flags it changes nothing.
						case Encoding2.Default:
							if (HasGradientAngle())
								shapeFillFormat.SetDegree(_gradientAngle);
							if (HasGradientColorType())
								shapeFillFormat.SetShadeType(_gradientColorType);
							if (HasGradientType())
								shapeFillFormat.SetOrientation(_gradientType);
							break;
						case Encoding2.Ascii:
							shapeFillFormat.ResetGradient();
							break;
						case Encoding2.Utf8:
							// Replaces the gradient using the type, color type, angle and stop
							// list stored by SetGradientStopList.
							shapeFillFormat.ApplyGradientStops(_gradientType, _gradientColorType, _gradientAngle, _gradientStops);
							break;
						case Encoding2.Utf16:
							shapeFillFormat.ApplyPreset(_presetGradientType);
							break;
						case Encoding2.Binary:
							// Removes the stop at _gradientStopIndex; no other stored value is
							// read.
							fillFormat.GradientStops.Delete(_gradientStopIndex);
							break;
						case Encoding2.Latin:
						case Encoding2.Other:
						{
							IGradientStops gradientStops = fillFormat.GradientStops;
							// Latin first inserts a stop at the index with SystemColors.Window and
							// the stored position, then both actions edit the stop at that index.
							// Example: SetGradientStop(Encoding2.Latin, PageFlags.Portrait, 1,
							// 0.4, c, 0) inserts at 1 with position 0.4f, then sets stop 1's color
							// to c. Transparency is not written because Footer is absent.
							if (_gradientAction == Encoding2.Latin)
								gradientStops.InsertAt(_gradientStopIndex, SystemColors.Window, (float)_gradientStopPosition);
							IGradientStop gradientStop = gradientStops[_gradientStopIndex];
							// Position and transparency are kept as double and narrowed to float
							// for the stop.
							if (HasGradientStopPosition())
								gradientStop.Position = (float)_gradientStopPosition;
							if (HasFillForeColor())
								((IShapeColor)gradientStop.Color).SetSource(_userColor);
							if (HasFillTransparency())
								gradientStop.Transparency = (float)_transparency;
							break;
						}
					}
					break;
				}
				case Theme.Modern:
					// Switches to a solid fill first, then writes color and transparency only if
					// flagged. Example: SetSolid(PageFlags.Portrait, c, 0.5) sets the fore color
					// to c and leaves transparency alone because Footer is not in the flags.
					fillFormat.Solid();
					if (HasFillForeColor())
						((IShapeColor)fillFormat.ForeColor).SetSource(_userColor);
					if (HasFillTransparency())
						fillFormat.Transparency = _transparency;
					break;
			}
		}

		internal void SetAutomatic()
		{
			_state = Theme.Light;
			_flags = PageFlags.NonePage;
		}

		/// <summary>
		/// Clears the flags; Apply then only sets Visible to false.
		/// </summary>
		internal void SetNoFill()
		{
			_state = Theme.Dark;
			_flags = PageFlags.NonePage;
		}

		/// <summary>
		/// Every gradient setter goes through here, which clears _flags, so setters that need flags
		/// assign them afterwards.
		/// </summary>
		internal void SetGradient(Encoding2 gradientAction)
		{
			_state = Theme.Classic;
			_flags = PageFlags.NonePage;
			_gradientAction = gradientAction;
		}

		/// <summary>
		/// Only the Encoding2.Utf16 branch of Apply reads _presetGradientType.
		/// </summary>
		internal void SetPresetGradient(Encoding2 gradientAction, PresetGradientType presetGradientType)
		{
			SetGradient(gradientAction);
			_presetGradientType = presetGradientType;
		}

		/// <summary>
		/// The flags pick which of the stored gradient type, color type and angle the
		/// Encoding2.Default branch writes.
		/// </summary>
		internal void SetGradientColors(Encoding2 gradientAction, PageFlags flags, FillFormat2.PathKind gradientType, FillFormat2.PresetPosition gradientColorType, double gradientAngle)
		{
			SetGradient(gradientAction);
			_flags = flags;
			_gradientType = gradientType;
			_gradientColorType = gradientColorType;
			_gradientAngle = gradientAngle;
		}

		internal void SetGradientStopList(Encoding2 gradientAction, FillFormat2.PathKind gradientType, FillFormat2.PresetPosition gradientColorType, double gradientAngle, 
			List<FillFormat2.GradientStop> gradientStops)
		{
			// Passes PageFlags.NonePage because the Encoding2.Utf8 branch reads no flags. The list
			// reference itself is stored, so later changes to that list are seen by Apply.
			SetGradientColors(gradientAction, PageFlags.NonePage, gradientType, gradientColorType, gradientAngle);
			_gradientStops = gradientStops;	
		}

		/// <summary>
		/// Stores index, position, color and transparency for the Latin, Other and Binary branches.
		/// The flags choose which of position, color and transparency are written.
		/// </summary>
		internal void SetGradientStop(Encoding2 gradientAction, PageFlags flags, int gradientStopIndex, double gradientStopPosition, 
			ColorValue userColor, double transparency)
		{
			SetGradient(gradientAction);
			_flags = flags;
			_gradientStopIndex = gradientStopIndex;
			_gradientStopPosition = gradientStopPosition;
			_userColor = userColor;
			_transparency = transparency;
		}

		internal void SetSolid(PageFlags flags, ColorValue userColor, double transparency)
		{
			_state = Theme.Modern;
			_flags = flags;
			_userColor = userColor;
			_transparency = transparency;
		}

		#endregion

		#region Private Properties and Methods

		/// <summary>
		/// Each Has method tests one PageFlags bit: Portrait for fore color, Fit for angle, Center
		/// for color type, Margins for stop position, Header for gradient type and Footer for
		/// transparency.
		/// </summary>
		private bool HasFillForeColor()
		{
			return (_flags & PageFlags.Portrait) != 0;
		}

		private bool HasGradientAngle()
		{
			return (_flags & PageFlags.Fit) != 0;
		}

		private bool HasGradientColorType()
		{
			return (_flags & PageFlags.Center) != 0;
		}

		private bool HasGradientStopPosition()
		{
			return (_flags & PageFlags.Margins) != 0;
		}

		private bool HasGradientType()
		{
			return (_flags & PageFlags.Header) != 0;
		}

		private bool HasFillTransparency()
		{
			return (_flags & PageFlags.Footer) != 0;
		}

		#endregion
	}

	#endregion
}
