/*
 * Turns chart edits into command objects that run through the SpreadsheetGear command framework.
 * Each nested class takes its target in the constructor: the chart, or an axis, series, chart
 * group, trendline, font or format. Its Execute override then writes the stored values onto that
 * target. Many commands keep a private ChangeFlags bit set: each Set method stores a value and
 * raises one bit, and Execute writes only the properties whose bits are raised, so callers must
 * make their Set calls before the command runs. Every command reports UndoSupport as None. Every
 * Execute returns true except DeleteSeriesCommand, which returns false when its confirmation does
 * not come back as ShapeKind.Button.
 */
using System;
using SpreadsheetGear;
using SpreadsheetGear.Drawing;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Commands;
using SpreadsheetGear.Charts;


internal abstract class ChartCommand : Command
{
	/// <summary>
	/// Chart given at construction and never reassigned; nested commands reach it through GetChart,
	/// and several use it only to feed the base constructor.
	/// </summary>
	private IChart _chart;

	/// <summary>
	/// Binds the command to the workbook that owns the chart's sheet, reached through
	/// chart.Sheet.Workbook. A null chart throws NullReferenceException while this argument is
	/// evaluated, before any field is set.
	/// </summary>
	internal ChartCommand(IChart chart) : base(chart.Sheet.Workbook)
	{
		this._chart = chart;
	}

	/// <summary>
	/// Returns the stored chart; nested commands call it for each property write instead of keeping
	/// their own copy.
	/// </summary>
	protected IChart GetChart() { return _chart; }





	/////////////////////////
	// ChartCommand - AddSeriesCommand
	/////////////////////////


	internal class AddSeriesCommand : ChartCommand
	{
		/// <summary>
		/// Takes only the chart: Execute adds one series through SeriesCollection.Add with no
		/// arguments, so the new series has no source range from this command.
		/// </summary>
		internal AddSeriesCommand(IChart chart) : base(chart) { }

		/// <summary>
		/// Fixed label text; the text, font, fill, line and label commands further down take theirs
		/// from their dialog state instead.
		/// </summary>
		public override string DisplayText { get { return "Add Series"; } }

		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			// Returns None, the same value every command in this class returns.
			get { return CommandUndoSupport.None; }
		}

		protected override bool Execute()
		{
			this.GetChart().SeriesCollection.Add();
			return true;
		}
	}





	/////////////////////////
	// ChartCommand - AddTrendlineCommand
	/////////////////////////


	internal class AddTrendlineCommand : ChartCommand
	{
		/// <summary>
		/// Series that gets the new trendline; the chart passed beside it only feeds the base
		/// constructor.
		/// </summary>
		private ISeries _iseries;

		internal AddTrendlineCommand(IChart chart, ISeries iseries) : base(chart) 
		{
			this._iseries = iseries;
		}

		public override string DisplayText { get { return "Add Trendline"; } }

		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			get { return CommandUndoSupport.None; }
		}

		protected override bool Execute()
		{
			// The type is fixed at Linear, and no other type can be asked for through this
			// command.
			this._iseries.Trendlines.Add(TrendlineType.Linear);
			return true;
		}
	}






	/////////////////////////
	// ChartCommand - AxisOptionsCommand
	/////////////////////////


	internal class AxisOptionsCommand : ChartCommand
	{
		/// <summary>
		/// Axis type and axis group together form the key for both the chart's HasAxis and Axes
		/// indexers, so the command can address an axis that does not exist yet.
		/// </summary>
		private AxisGroup _axisGroup;
		private AxisType _axisType;
		private bool _hasAxis;
		private bool _hasMajorGridlines;
		private bool _hasMinorGridlines;

		/// <summary>
		/// All five values are fixed here and Execute writes every one of them; this command has no
		/// flag set and no partial update.
		/// </summary>
		internal AxisOptionsCommand(IChart chart, AxisGroup axisGroup, AxisType axisType, bool hasAxis, bool hasMajorGridlines, bool hasMinorGridlines) : base(chart) 
		{
			this._axisGroup = axisGroup;
			this._axisType = axisType;
			this._hasAxis = hasAxis;
			this._hasMajorGridlines = hasMajorGridlines;
			this._hasMinorGridlines = hasMinorGridlines;
		}

		public override string DisplayText { get { return "Axis Options"; } }

		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			get { return CommandUndoSupport.None; }
		}

		protected override bool Execute()
		{
			// always assert true hasaxis because we need to manipulate the axis even if it doesn't exist.
			this.GetChart().HasAxis[this._axisType, this._axisGroup] = true;

			// Axes is read only after the HasAxis write above has forced the axis on for this type
			// and group.
			var axis = this.GetChart().Axes[this._axisType, this._axisGroup];
			// Example: built with hasAxis false, major true and minor false, Execute forces the
			// axis on, turns major gridlines on and minor off, then sets HasAxis false in the last
			// step.
			axis.HasMajorGridlines = this._hasMajorGridlines;
			axis.HasMinorGridlines = this._hasMinorGridlines;

			// toggle the axis last in case we need to remove it.
			this.GetChart().HasAxis[this._axisType, this._axisGroup] = this._hasAxis;

			return true;
		}
	}




	/////////////////////////
	// ChartCommand - AxisCategoryScaleCommand
	/////////////////////////


	internal class AxisCategoryScaleCommand : ChartCommand
	{
		/// <summary>
		/// The axis is passed in directly rather than looked up by type and group; Execute never
		/// reads the chart.
		/// </summary>
		private IAxis _axis;
		private int _tickMarkSpacing;
		private int _tickLabelSpacing;
		/// <summary>
		/// When true, Execute turns TickLabelSpacingIsAuto on and never writes _tickLabelSpacing.
		/// </summary>
		private bool _setTickLabelIsAuto;

		/// <summary>
		/// One bit per optional change; Execute tests each bit on its own. Calling only
		/// SetTickLabelSpacing leaves the flags at 0x02, so TickMarkSpacing is never written.
		/// </summary>
		[Flags]
		private enum ChangeFlags
		{
			None = 0x00,
			TickMarkSpacing = 0x01,
			TickLabelSpacing = 0x02,
			All = 0xFF
		}
		private ChangeFlags _flags;

		internal AxisCategoryScaleCommand(IChart chart, IAxis axis) : base(chart) 
		{
			this._axis = axis;
			// Starts with no bits raised, so running the command without any Set call writes
			// nothing and still returns true.
			this._flags = ChangeFlags.None;
		}

		public override string DisplayText { get { return "Axis Category Scale"; } }

		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			get { return CommandUndoSupport.None; }
		}

		protected override bool Execute()
		{
			// Example: SetTickMarkSpacing(2) raises bit 0x01, and this branch then assigns
			// TickMarkSpacing = 2.
			if (this._TickMarkSpacing)
				this.GetAxis().TickMarkSpacing = this._tickMarkSpacing;

			if (this._TickLabelSpacing)
			{
				// Auto wins over the number: after SetTickLabelSpacing(5, true),
				// TickLabelSpacingIsAuto is turned on and the 5 is never written.
				if (this._setTickLabelIsAuto)
					this.GetAxis().TickLabelSpacingIsAuto = true;
				else
					this.GetAxis().TickLabelSpacing = this._tickLabelSpacing;
			}

			return true;
		}

		internal IAxis GetAxis()
		{ 
			return this._axis;
		}

		/// <summary>
		/// A second call overwrites the stored spacing; once raised, the bit stays raised for the
		/// life of the command.
		/// </summary>
		internal void SetTickMarkSpacing(int tickMarkSpacing)
		{
			this._tickMarkSpacing = tickMarkSpacing;
			this._flags |= ChangeFlags.TickMarkSpacing;
		}

		internal void SetTickLabelSpacing(int tickLabelSpacing, bool setTickLabelIsAuto)
		{
			this._tickLabelSpacing = tickLabelSpacing;
			this._setTickLabelIsAuto = setTickLabelIsAuto;
			this._flags |= ChangeFlags.TickLabelSpacing;
		}

		/// <summary>
		/// True once SetTickMarkSpacing has run. The AND isolates one bit, e.g. flags 0x03 &amp;
		/// 0x01 = 0x01, which is nonzero.
		/// </summary>
		private bool _TickMarkSpacing
		{
			get { return (this._flags & ChangeFlags.TickMarkSpacing) != 0; }
		}

		private bool _TickLabelSpacing
		{
			get { return (this._flags & ChangeFlags.TickLabelSpacing) != 0; }
		}
	}






	/////////////////////////
	// ChartCommand - AxisTypeCommand
	/////////////////////////


	internal class AxisTypeCommand : ChartCommand
	{
		/// <summary>
		/// Type and group pick the axis through the chart's HasAxis and Axes indexers; neither is
		/// checked against the chart's kind before use.
		/// </summary>
		private SpreadsheetGear.Charts.AxisGroup _axisGroup;
		private SpreadsheetGear.Charts.AxisType _axisType;
		private CategoryType _categoryType;

		internal AxisTypeCommand(IChart chart, SpreadsheetGear.Charts.AxisGroup axisGroup, SpreadsheetGear.Charts.AxisType axisType, CategoryType categoryType) : base(chart) 
		{
			this._axisGroup = axisGroup;
			this._axisType = axisType;
			this._categoryType = categoryType;
		}

		public override string DisplayText { get { return "Axis Type"; } }

		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			get { return CommandUndoSupport.None; }
		}

		protected override bool Execute()
		{
			// make sure we have an axis first even if we are just going to remove it.
			bool hasAxis;
			// The assignment inside the condition records in hasAxis whether the axis existed, and
			// the axis is created only when it was absent.
			if (!(hasAxis = this.GetChart().HasAxis[this._axisType, this._axisGroup]))
				this.GetChart().HasAxis[this._axisType, this._axisGroup] = true;

			// CategoryType is written whether or not the axis existed before this call.
			this.GetChart().Axes[this._axisType, this._axisGroup].CategoryType = this._categoryType;
			
			// Puts presence back as it was, writing false because hasAxis is false here. Example:
			// with no such axis, Execute sets HasAxis true, writes CategoryType, then sets HasAxis
			// false. An axis that already existed stays in place.
			if (!hasAxis)
				this.GetChart().HasAxis[this._axisType, this._axisGroup] = hasAxis;

			return true;
		}
	}




	/////////////////////////
	// ChartCommand - AxisCrossesCommand
	/////////////////////////


	internal class AxisCrossesCommand : ChartCommand
	{
		private IAxis _axis;
		private SpreadsheetGear.Charts.AxisCrosses _crosses;
		private double _crossesAt;
		private bool _between;

		[Flags]
		private enum ChangeFlags
		{
			None = 0x00,
			CrossesChanged = 0x01,
			CrossesAtChanged = 0x02,
			AxisBetweenCategories = 0x04,
			All = 0xFF
		}
		private ChangeFlags _flags;

		/// <summary>
		/// Crosses and crossesAt are fixed at construction; only the between-categories value is
		/// optional and comes later through SetAxisBetweenCategories.
		/// </summary>
		internal AxisCrossesCommand(IChart chart, IAxis axis, SpreadsheetGear.Charts.AxisCrosses crosses, double crossesAt)  : base(chart)
		{
			this._axis = axis;
			this._crosses = crosses;
			this._crossesAt = crossesAt;
			this._flags = ChangeFlags.CrossesChanged | ChangeFlags.CrossesAtChanged;
		}

		public override string DisplayText { get { return "Axis Crosses"; } }

		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			get { return CommandUndoSupport.None; }
		}

		protected override bool Execute()
		{
			// Crosses is written on every run. CrossesAt follows only for the Custom mode, so with
			// any other mode a stored crossesAt such as 10.5 is ignored.
			this._axis.Crosses = this._crosses;
			if (this._crosses == SpreadsheetGear.Charts.AxisCrosses.Custom)
				this._axis.CrossesAt = this._crossesAt;

			// Written only after SetAxisBetweenCategories has run; otherwise the axis keeps its
			// current between-categories setting.
			if (this._Between)
				this._axis.AxisBetweenCategories = this._between;

			return true;
		}

		internal void SetAxisBetweenCategories(bool between)
		{
			this._between = between;
			this._flags |= ChangeFlags.AxisBetweenCategories;
		}

		private bool _Between
		{
			get { return (this._flags & ChangeFlags.AxisBetweenCategories) != 0; }
		}
	}



	/////////////////////////
	// ChartCommand - AxisDateScaleCommand
	/////////////////////////


	internal class AxisDateScaleCommand : ChartCommand
	{
		/// <summary>
		/// Date axis being edited, given directly. Five settings (minimum, maximum, major unit,
		/// minor unit, base unit) each pair a value with an auto switch.
		/// </summary>
		private IAxis _axis;
		private double _minimumScale;
		private double _maximumScale;
		private double _majorUnit;
		private double _minorUnit;
		/// <summary>
		/// For each of the five settings, a true auto switch makes Execute turn that IsAuto
		/// property on and skip the stored number or unit.
		/// </summary>
		private bool _setMinimumScaleIsAuto;
		private bool _setMaximumScaleIsAuto;
		private bool _setMajorUnitIsAuto;
		private bool _setMinorUnitIsAuto;
		private bool _setBaseUnitIsAuto;
		/// <summary>
		/// Time units for the major and minor steps; each is written just before its amount and
		/// shares that amount's bit.
		/// </summary>
		private TimeUnit _majorUnitScale;
		private TimeUnit _minorUnitScale;
		private TimeUnit _baseUnit;

		/// <summary>
		/// Five bits from 0x01 to 0x10, one per setting; for example, SetMinimumScale followed by
		/// SetBaseUnit gives flags 0x11.
		/// </summary>
		[Flags]
		private enum ChangeFlags
		{
			None = 0x00,
			MinimumScale = 0x01,
			MaximumScale = 0x02,
			MajorUnit = 0x04,
			MinorUnit = 0x08,
			BaseUnit = 0x10,
			All = 0xFF
		}
		private ChangeFlags _flags;

		internal AxisDateScaleCommand(IChart chart, IAxis axis) : base(chart) 
		{
			this._axis = axis;
			this._flags = ChangeFlags.None;
		}

		public override string DisplayText { get { return "Axis Date Scale"; } }

		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			get { return CommandUndoSupport.None; }
		}

		protected override bool Execute()
		{
			// Settings are applied in this fixed order (minimum, maximum, major, minor, base unit)
			// whatever order the Set calls came in.
			if (this._MinimumScale)
			{
				if (this._setMinimumScaleIsAuto)
					this.GetAxis().MinimumScaleIsAuto = true;
				else
					this.GetAxis().MinimumScale = this._minimumScale;
			}

			if (this._MaximumScale)
			{					
				if (this._setMaximumScaleIsAuto)
					this.GetAxis().MaximumScaleIsAuto = true;
				else
					this.GetAxis().MaximumScale = this._maximumScale;
			}
			
			if (this._MajorUnit) 
			{					
				if (this._setMajorUnitIsAuto)
					this.GetAxis().MajorUnitIsAuto = true;
				else 					
				{
					// The time unit is written before the amount, so SetMajorUnit(u, 7, false)
					// first makes MajorUnitScale u and then sets MajorUnit to 7.
					this.GetAxis().MajorUnitScale = this._majorUnitScale;				
					this.GetAxis().MajorUnit = this._majorUnit;
				}
			}

			if (this._MinorUnit) 
			{					
				if (this._setMinorUnitIsAuto)
					this.GetAxis().MinorUnitIsAuto = true;
				else 					
				{
					// Same order as the major unit: MinorUnitScale first, then MinorUnit.
					this.GetAxis().MinorUnitScale = this._minorUnitScale;
					this.GetAxis().MinorUnit = this._minorUnit;
				}
			}

			if (this._BaseUnit)
			{						
				// With the auto switch on, BaseUnitIsAuto becomes true and the stored TimeUnit is
				// not written.
				if (this._setBaseUnitIsAuto)
					this.GetAxis().BaseUnitIsAuto = true;
				else
					this.GetAxis().BaseUnit = this._baseUnit;
			}

			return true;
		}

		internal IAxis GetAxis()
		{ 
			return this._axis;
		}

		/// <summary>
		/// Each Set method here stores its arguments and raises its bit; calling one twice keeps
		/// only the last values.
		/// </summary>
		internal void SetBaseUnit(TimeUnit baseUnit, bool setBaseUnitIsAuto)
		{
			this._baseUnit = baseUnit;
			this._setBaseUnitIsAuto = setBaseUnitIsAuto;
			this._flags |= ChangeFlags.BaseUnit;
		}

		internal void SetMinimumScale(double minimumScale, bool setMinimumScaleIsAuto)
		{
			this._minimumScale = minimumScale;
			this._setMinimumScaleIsAuto = setMinimumScaleIsAuto;
			this._flags |= ChangeFlags.MinimumScale;
		}

		internal void SetMaximumScale(double maximumScale, bool setMaximumScaleIsAuto)
		{
			this._maximumScale = maximumScale;
			this._setMaximumScaleIsAuto = setMaximumScaleIsAuto;
			this._flags |= ChangeFlags.MaximumScale;
		}

		/// <summary>
		/// The time unit, amount and auto switch share one bit, so they are always applied together
		/// or not at all.
		/// </summary>
		internal void SetMajorUnit(TimeUnit majorUnitScale, double majorUnit, bool setMajorUnitIsAuto)
		{
			this._majorUnitScale = majorUnitScale;
			this._majorUnit = majorUnit;
			this._setMajorUnitIsAuto = setMajorUnitIsAuto;
			this._flags |= ChangeFlags.MajorUnit;
		}

		internal void SetMinorUnit(TimeUnit minorUnitScale, double minorUnit, bool setMinorUnitIsAuto)
		{
			this._minorUnitScale = minorUnitScale;
			this._minorUnit = minorUnit;
			this._setMinorUnitIsAuto = setMinorUnitIsAuto;
			this._flags |= ChangeFlags.MinorUnit;
		}

		
		private bool _BaseUnit
		{
			get { return (this._flags & ChangeFlags.BaseUnit) != 0; }
		}

		private bool _MinimumScale
		{ 
			get { return (this._flags & ChangeFlags.MinimumScale) != 0; }
		}

		private bool _MaximumScale
		{
			get { return (this._flags & ChangeFlags.MaximumScale) != 0; }
		}

		private bool _MajorUnit
		{
			get { return (this._flags & ChangeFlags.MajorUnit) != 0; }
		}

		private bool _MinorUnit
		{
			get { return (this._flags & ChangeFlags.MinorUnit) != 0; }
		}
	}





	/////////////////////////
	// ChartCommand - AxisGroupCommand
	/////////////////////////


	internal class AxisGroupCommand : ChartCommand
	{
		/// <summary>
		/// Series whose axis group changes; the chart only feeds the base constructor.
		/// </summary>
		private ISeries _iseries;
		private SpreadsheetGear.Charts.AxisGroup _axisGroup;

		internal AxisGroupCommand(IChart chart, ISeries series, SpreadsheetGear.Charts.AxisGroup axisGroup) : base(chart)
		{
			this._iseries = series;
			this._axisGroup = axisGroup;
		}

		public override string DisplayText { get { return "Axis Group"; } }

		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			get { return CommandUndoSupport.None; }
		}

		protected override bool Execute()
		{
			// A single write with no flag check, so the group is applied on every run.
			this._iseries.AxisGroup = this._axisGroup;
			return true;
		}
	}




	/////////////////////////
	// ChartCommand - AxisElementOptionsCommand
	/////////////////////////


	internal class AxisElementOptionsCommand : ChartCommand
	{
		/// <summary>
		/// The axis is given directly; the chart is used only for the presence toggle, which goes
		/// through its HasAxis indexer.
		/// </summary>
		private IAxis _axis;
		private bool _hasAxis;
		private bool _hasMajorGridlines;
		private bool _hasMinorGridlines;
		private bool _reversePlotOrder;
		private SpreadsheetGear.Charts.TickMark _majorTickMark;
		private SpreadsheetGear.Charts.TickMark _minorTickMark;
		private TickLabelPosition _tickLabelPosition;

		/// <summary>
		/// Seven bits from 0x01 to 0x40, one per option; Execute writes only the options whose bits
		/// are raised.
		/// </summary>
		[Flags]
		private enum ChangeFlags
		{
			None = 0x00,
			HasAxis = 0x01,
			MajorGridlines = 0x02,
			MinorGridlines = 0x04,
			ReversePlotOrder = 0x08,
			MajorTickMark = 0x10,
			MinorTickMark = 0x20,
			TickLabelPosition = 0x40,
			All = 0xFF
		}
		private ChangeFlags _flags;

		internal AxisElementOptionsCommand(IChart chart, IAxis axis) : base(chart) 
		{
			this._axis = axis;
			this._flags = ChangeFlags.None;
		}

		public override string DisplayText { get { return "Axis Options"; } }

		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			get { return CommandUndoSupport.None; }
		}

		protected override bool Execute()
		{
			// Presence is changed first, through the chart's HasAxis indexer keyed by the axis's
			// own Type and AxisGroup. The later writes go straight to the stored axis object.
			if (this._HasAxis)
				this.GetChart().HasAxis[this.GetAxis().Type, this.GetAxis().AxisGroup] = this._hasAxis;

			// Each remaining option writes directly to the axis only if its Set method ran.
			// Calling only SetReversePlotOrder(true) gives flags 0x08, and ReversePlotOrder is the
			// only write.
			if (this._HasMajorGridlines)
				this.GetAxis().HasMajorGridlines = this._hasMajorGridlines;

			if (this._HasMinorGridlines)
				this.GetAxis().HasMinorGridlines = this._hasMinorGridlines;

			if (this._MajorTickMark)
				this.GetAxis().MajorTickMark = this._majorTickMark;

			if (this._MinorTickMark)
				this.GetAxis().MinorTickMark = this._minorTickMark;

			if (this._ReversePlotOrder)
				this.GetAxis().ReversePlotOrder = this._reversePlotOrder;

			if (this._TickLabelPosition)
				this.GetAxis().TickLabelPosition = this._tickLabelPosition;

			return true;
		}

		internal IAxis GetAxis()
		{
			return this._axis;
		}

		/// <summary>
		/// Casts the stored axis to AxisAdapter; an IAxis of any other class makes this throw
		/// InvalidCastException.
		/// </summary>
		internal AxisAdapter GetAxisInternal()
		{ 
			return (AxisAdapter)this._axis;
		}

		/// <summary>
		/// Raises HasAxis so Execute will write _hasAxis through the chart; without this call the
		/// axis's presence is left alone.
		/// </summary>
		internal void SetHasAxis(bool hasAxis)
		{
			this._hasAxis = hasAxis;
			this._flags |= ChangeFlags.HasAxis;
		}

		internal void SetMajorGridlines(bool hasMajorGridlines)
		{
			this._hasMajorGridlines = hasMajorGridlines;
			this._flags |= ChangeFlags.MajorGridlines;
		}

		internal void SetMinorGridlines(bool hasMinorGridlines)
		{
			this._hasMinorGridlines = hasMinorGridlines;
			this._flags |= ChangeFlags.MinorGridlines;
		}

		internal void SetMajorTickMark(SpreadsheetGear.Charts.TickMark majorTickMark)
		{
			this._majorTickMark = majorTickMark;
			this._flags |= ChangeFlags.MajorTickMark;
		}

		internal void SetMinorTickMark(SpreadsheetGear.Charts.TickMark minorTickMark)
		{
			this._minorTickMark = minorTickMark;
			this._flags |= ChangeFlags.MinorTickMark;
		}

		internal void SetReversePlotOrder(bool reversePlotOrder)
		{
			this._reversePlotOrder = reversePlotOrder;
			this._flags |= ChangeFlags.ReversePlotOrder;
		}

		internal void SetTickLabelPosition(TickLabelPosition tickLabelPosition)
		{
			this._tickLabelPosition = tickLabelPosition;
			this._flags |= ChangeFlags.TickLabelPosition;
		}

		
		private bool _HasAxis
		{
			get { return (this._flags & ChangeFlags.HasAxis) != 0; }
		}

		private bool _HasMajorGridlines
		{
			get { return (this._flags & ChangeFlags.MajorGridlines) != 0; }
		}

		private bool _HasMinorGridlines
		{
			get { return (this._flags & ChangeFlags.MinorGridlines) != 0; }
		}

		private bool _MajorTickMark
		{
			get { return (this._flags & ChangeFlags.MajorTickMark) != 0; }
		}

		private bool _MinorTickMark
		{
			get { return (this._flags & ChangeFlags.MinorTickMark) != 0; }
		}

		private bool _ReversePlotOrder
		{
			get { return (this._flags & ChangeFlags.ReversePlotOrder) != 0; }
		}

		private bool _TickLabelPosition
		{
			get { return (this._flags & ChangeFlags.TickLabelPosition) != 0; }
		}
	}





	/////////////////////////
	// ChartCommand - AxisTitleCommand
	/////////////////////////


	internal class AxisTitleCommand : ChartCommand
	{
		/// <summary>
		/// Axis whose title is set or removed; the chart only feeds the base constructor.
		/// </summary>
		private IAxis _axis;
		private string _title;

		internal AxisTitleCommand(IChart chart, IAxis axis, string title) : base(chart) 
		{
			this._axis = axis;
			this._title = title;
		}

		public override string DisplayText { get { return "Axis Title"; } }

		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			get { return CommandUndoSupport.None; }
		}

		protected override bool Execute()
		{
			// Null and the empty string both turn the title off; any other text, even a single
			// space, turns it on.
			if (this._title != null && this._title.Length > 0)
			{
				// HasTitle is set true before AxisTitle is read. The text goes in through a cast
				// to AxisAdapter.AxisTitleWrapper and its SetText method, so a title of another
				// class makes the cast throw InvalidCastException.
				this._axis.HasTitle = true;
				((AxisAdapter.AxisTitleWrapper)this._axis.AxisTitle).SetText(this._title);
			}
			else
				this._axis.HasTitle = false;

			return true;
		}
	}




	/////////////////////////
	// ChartCommand - AxisTitleLayoutCommand
	/////////////////////////


	internal class AxisTitleLayoutCommand : ChartCommand
	{
		private IAxis _axis;
		private bool _includeInLayout;

		internal AxisTitleLayoutCommand(IChart chart, IAxis axis, bool includeInLayout) : base(chart) 
		{
			this._axis = axis;
			this._includeInLayout = includeInLayout;
		}

		public override string DisplayText { get { return "Axis Title Layout"; } }

		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			get { return CommandUndoSupport.None; }
		}

		protected override bool Execute()
		{
			// Writes IncludeInLayout on the axis's current title and leaves HasTitle unchanged.
			this._axis.AxisTitle.IncludeInLayout = this._includeInLayout;
			return true;
		}
	}





	/////////////////////////
	// ChartCommand - AxisValueScaleCommand
	/////////////////////////


	internal class AxisValueScaleCommand : ChartCommand
	{
		/// <summary>
		/// Value axis being edited, given directly. The fields mirror the date-scale command, with
		/// a scale type and log base in place of the time units.
		/// </summary>
		private IAxis _axis;
		private ScaleType _scaleType;
		private double _minimumScale;
		private double _maximumScale;
		private double _majorUnit;
		private double _minorUnit;
		/// <summary>
		/// Log base stored with the scale type; it is written only when that type is Logarithmic.
		/// </summary>
		private double _logBase; 
		private bool _setMinimumScaleIsAuto;
		private bool _setMaximumScaleIsAuto;
		private bool _setMajorUnitIsAuto;
		private bool _setMinorUnitIsAuto;

		/// <summary>
		/// Five bits from 0x01 to 0x10, with ScaleType in the place the date-scale command uses for
		/// BaseUnit.
		/// </summary>
		[Flags]
		private enum ChangeFlags
		{
			None = 0x00,
			MinimumScale = 0x01,
			MaximumScale = 0x02,
			MajorUnit = 0x04,
			MinorUnit = 0x08,
			ScaleType = 0x10,
			All = 0xFF
		}
		private ChangeFlags _flags;

		internal AxisValueScaleCommand(IChart chart, IAxis axis) : base(chart) 
		{
			this._axis = axis;
			this._flags = ChangeFlags.None;
		}

		public override string DisplayText { get { return "Axis Value Scale"; } }

		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			get { return CommandUndoSupport.None; }
		}

		protected override bool Execute()
		{
			// Applied in a fixed order (minimum, maximum, major, minor, scale type); an auto
			// switch always wins over its stored number.
			if (this._MinimumScale)
			{
				if (this._setMinimumScaleIsAuto)
					this.GetAxis().MinimumScaleIsAuto = true;
				else
					this.GetAxis().MinimumScale = this._minimumScale;
			}

			if (this._MaximumScale)
			{
				if (this._setMaximumScaleIsAuto)
					this.GetAxis().MaximumScaleIsAuto = true;
				else
					this.GetAxis().MaximumScale = this._maximumScale;
			}

			if (this._MajorUnit)
			{
				if (this._setMajorUnitIsAuto)
					this.GetAxis().MajorUnitIsAuto = true;
				else
					this.GetAxis().MajorUnit = this._majorUnit;
			}

			if (this._MinorUnit)
			{
				if (this._setMinorUnitIsAuto)
					this.GetAxis().MinorUnitIsAuto = true;
				else
					this.GetAxis().MinorUnit = this._minorUnit;
			}

			// ScaleType is written before LogBase. SetScaleType(ScaleType.Logarithmic, 10) writes
			// the type and then LogBase = 10; any other type leaves the stored base unused.
			if (this._ScaleType)
			{
				this.GetAxis().ScaleType = this._scaleType;
				if (this._scaleType == ScaleType.Logarithmic)
					this.GetAxis().LogBase = this._logBase;
			}

			return true;
		}

		internal IAxis GetAxis()
		{ 
			return this._axis;
		}
		
		internal void SetMinimumScale(double minimumScale, bool setMinimumScaleIsAuto)
		{
			this._minimumScale = minimumScale;
			this._setMinimumScaleIsAuto = setMinimumScaleIsAuto;
			this._flags |= ChangeFlags.MinimumScale;
		}

		internal void SetMaximumScale(double maximumScale, bool setMaximumScaleIsAuto)
		{
			this._maximumScale = maximumScale;
			this._setMaximumScaleIsAuto = setMaximumScaleIsAuto;
			this._flags |= ChangeFlags.MaximumScale;
		}

		internal void SetMajorUnit(double majorUnit, bool setMajorUnitIsAuto)
		{
			this._majorUnit = majorUnit;
			this._setMajorUnitIsAuto = setMajorUnitIsAuto;
			this._flags |= ChangeFlags.MajorUnit;
		}

		internal void SetMinorUnit(double minorUnit, bool setMinorUnitIsAuto)
		{
			this._minorUnit = minorUnit;
			this._setMinorUnitIsAuto = setMinorUnitIsAuto;
			this._flags |= ChangeFlags.MinorUnit;
		}

		/// <summary>
		/// Scale type and log base share one bit, so one call decides both.
		/// </summary>
		internal void SetScaleType(ScaleType scaleType, double logBase)
		{
			this._scaleType = scaleType;
			this._logBase = logBase;
			this._flags |= ChangeFlags.ScaleType;
		}

		
		private bool _MinimumScale
		{ 
			get { return (this._flags & ChangeFlags.MinimumScale) != 0; }
		}

		private bool _MaximumScale
		{
			get { return (this._flags & ChangeFlags.MaximumScale) != 0; }
		}

		private bool _MajorUnit
		{
			get { return (this._flags & ChangeFlags.MajorUnit) != 0; }
		}

		private bool _MinorUnit
		{
			get { return (this._flags & ChangeFlags.MinorUnit) != 0; }
		}

		private bool _ScaleType
		{
			get { return (this._flags & ChangeFlags.ScaleType) != 0; }
		}
	}







	/////////////////////////
	// ChartCommand - ChartGroupOptionsCommand
	/////////////////////////


	internal class ChartGroupOptionsCommand : ChartCommand
	{
		/// <summary>
		/// Chart group being edited, together with its thirteen optional values; the owning chart
		/// is taken from the group itself.
		/// </summary>
		private IChartGroup _ichartGroup;
		private double _bubbleScale;
		private double _doughnutHoleSize;
		private double _firstSliceAngle;
		private double _gapDepth;
		private double _gapWidth;
		private bool _hasDropLines;
		private bool _hasHiLoLines;
		private bool _hasUpDownBars;
		private bool _hasRadarAxisLabels;
		private double _overlap;
		private bool _showNegativeBubbles;
		private SizeRepresents _sizeRepresents;
		private bool _varyByCategories;

		/// <summary>
		/// Thirteen bits from 0x01 to 0x1000, more than fit in one byte; the enum's default int
		/// base holds them all.
		/// </summary>
		[Flags]
		private enum ChangeFlags
		{
			None = 0x00,
			Overlap = 0x01,
			GapWidth = 0x02,
			GapDepth = 0x04,
			FirstSliceAngle = 0x08,
			DoughnutHoleSize = 0x10,
			BubbleScale = 0x20,
			SizeRepresents = 0x40,
			ShowNegativeBubbles = 0x80,
			HasDropLines = 0x100, 
			HasHiLoLines = 0x200, 
			HasUpDownBars = 0x400, 
			HasRadarAxisLabels = 0x0800, 
			VaryByCategories = 0x1000,
			All = 0xFFFF
		}
		private ChangeFlags _flags;

		/// <summary>
		/// The base receives ichartGroup.Chart, so a null group throws NullReferenceException
		/// before any field is set.
		/// </summary>
		internal ChartGroupOptionsCommand(IChartGroup ichartGroup) : base(ichartGroup.Chart)
		{
			this._ichartGroup = ichartGroup;
			this._flags = ChangeFlags.None;
		}

		public override string DisplayText { get { return "ChartGroup Options"; } }
    
		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			get { return CommandUndoSupport.None; }
		}

		protected override bool Execute()
		{
			// Each option is written only if its Set method ran, in the order of this method
			// rather than the order of the calls or of the bit values.
			if (this._BubbleScale)
				this.GetChartGroup().BubbleScale = this._bubbleScale;

			if (this._DoughnutHoleSize)
				this.GetChartGroup().DoughnutHoleSize = this._doughnutHoleSize;

			if (this._FirstSliceAngle)
				this.GetChartGroup().FirstSliceAngle = this._firstSliceAngle;

			// GapDepth is the only option here written to the chart through GetChart rather than
			// to the chart group.
			if (this._GapDepth)
				this.GetChart().GapDepth = this._gapDepth;
			
			if (this._GapWidth)
				this.GetChartGroup().GapWidth = this._gapWidth;

			if (this._HasDropLines)
				this.GetChartGroup().HasDropLines = this._hasDropLines;

			if (this._HasHiLoLines)
				this.GetChartGroup().HasHiLoLines = this._hasHiLoLines;

			if (this._HasUpDownBars)
				this.GetChartGroup().HasUpDownBars = this._hasUpDownBars;

			if (this._HasRadarAxisLabels)
				this.GetChartGroup().HasRadarAxisLabels = this._hasRadarAxisLabels;

			// Example: SetOverlap(-20) and then SetGapWidth(150) give flags 0x03. GapWidth 150 is
			// still written before Overlap -20, because this method's order decides.
			if (this._Overlap)
				this.GetChartGroup().Overlap = this._overlap;
			
			if (this._ShowNegativeBubbles)
				this.GetChartGroup().ShowNegativeBubbles = this._showNegativeBubbles;
			
			if (this._SizeRepresents)
				this.GetChartGroup().SizeRepresents = this._sizeRepresents;

			if (this._VaryByCategories)
				this.GetChartGroup().VaryByCategories = this._varyByCategories;

			return true;
		}

		internal IChartGroup GetChartGroup()
		{
			return this._ichartGroup;
		}

		/// <summary>
		/// Each Set method stores one value and raises its bit; a repeated call replaces the value
		/// and leaves the bit set.
		/// </summary>
		internal void SetBubbleScale(double bubbleScale)
		{
			this._bubbleScale = bubbleScale;
			this._flags |= ChangeFlags.BubbleScale;
		}

		internal void SetDoughnutHoleSize(double doughnutHoleSize)
		{
			this._doughnutHoleSize = doughnutHoleSize;
			this._flags |= ChangeFlags.DoughnutHoleSize;
		}

		internal void SetFirstSliceAngle(double firstSliceAngle)
		{
			this._firstSliceAngle = firstSliceAngle;
			this._flags |= ChangeFlags.FirstSliceAngle;
		}

		internal void SetGapDepth(double gapDepth)
		{
			this._gapDepth = gapDepth;
			this._flags |= ChangeFlags.GapDepth;
		}

		internal void SetGapWidth(double gapWidth)
		{
			this._gapWidth = gapWidth;
			this._flags |= ChangeFlags.GapWidth;
		}

		internal void SetHasDropLines(bool hasDropLines)
		{
			this._hasDropLines = hasDropLines;
			this._flags |= ChangeFlags.HasDropLines;
		}

		internal void SetHasHiLoLines (bool hasHiLoLines)
		{
			this._hasHiLoLines = hasHiLoLines;
			this._flags |= ChangeFlags.HasHiLoLines;
		}

		internal void SetHasUpDownBars(bool hasUpDownBars)
		{
			this._hasUpDownBars = hasUpDownBars;
			this._flags |= ChangeFlags.HasUpDownBars;
		}

		internal void SetHasRadarAxisLabels (bool hasRadarAxisLabels)
		{
			this._hasRadarAxisLabels = hasRadarAxisLabels;
			this._flags |= ChangeFlags.HasRadarAxisLabels;
		}

		internal void SetOverlap(double overlap)
		{
			this._overlap = overlap;
			this._flags |= ChangeFlags.Overlap;
		}

		internal void SetShowNegativeBubbles(bool showNegativeBubbles)
		{
			this._showNegativeBubbles = showNegativeBubbles;
			this._flags |= ChangeFlags.ShowNegativeBubbles;
		}

		internal void SetSizeRepresents(SizeRepresents sizeRepresents)
		{
			this._sizeRepresents = sizeRepresents;
			this._flags |= ChangeFlags.SizeRepresents;
		}

		internal void SetVaryByCategories(bool varyByCategories)
		{
			this._varyByCategories = varyByCategories;
			this._flags |= ChangeFlags.VaryByCategories;
		}

		
		private bool _BubbleScale
		{ 
			get { return (this._flags & ChangeFlags.BubbleScale) != 0; }
		}

		private bool _DoughnutHoleSize
		{ 
			get { return (this._flags & ChangeFlags.DoughnutHoleSize) != 0; }
		}

		private bool _FirstSliceAngle
		{ 
			get { return (this._flags & ChangeFlags.FirstSliceAngle) != 0; }
		}

		private bool _GapDepth
		{
			get { return (this._flags & ChangeFlags.GapDepth) != 0; }
		}

		private bool _GapWidth
		{
			get { return (this._flags & ChangeFlags.GapWidth) != 0; }
		}

		private bool _HasDropLines
		{ 
			get { return (this._flags & ChangeFlags.HasDropLines) != 0; }
		}

		private bool _HasHiLoLines
		{ 
			get { return (this._flags & ChangeFlags.HasHiLoLines) != 0; }
		}

		private bool _HasUpDownBars
		{ 
			get { return (this._flags & ChangeFlags.HasUpDownBars) != 0; }
		}

		private bool _HasRadarAxisLabels
		{
			get { return (this._flags & ChangeFlags.HasRadarAxisLabels) != 0; }
		}

		private bool _Overlap
		{
			get { return (this._flags & ChangeFlags.Overlap) != 0; }
		}

		private bool _ShowNegativeBubbles
		{
			get { return (this._flags & ChangeFlags.ShowNegativeBubbles) != 0; }
		}

		private bool _SizeRepresents
		{ 
			get { return (this._flags & ChangeFlags.SizeRepresents) != 0; }
		}

		private bool _VaryByCategories
		{
			get { return (this._flags & ChangeFlags.VaryByCategories) != 0; }
		}
	}





	/////////////////////////
	// ChartCommand - ChartTitleCommand
	/////////////////////////


	internal class ChartTitleCommand : ChartCommand
	{
		/// <summary>
		/// Title text; null or empty removes the title when Execute runs.
		/// </summary>
		private string _title;

		internal ChartTitleCommand(IChart chart, string title) : base(chart) 
		{
			this._title = title;
		}

		public override string DisplayText { get { return "Chart Title"; } }

		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			get { return CommandUndoSupport.None; }
		}

		protected override bool Execute()
		{
			// Same rule as the axis title: null or the empty string sets HasTitle false, and any
			// other text turns it on.
			if (this._title != null && this._title.Length > 0)
			{
				// HasTitle goes true before ChartTitle is read. The text is set through a cast to
				// ChartAdapter.ChartTitleAdapter and SetTitleText, which throws
				// InvalidCastException for a title of any other class.
				this.GetChart().HasTitle = true;
				((ChartAdapter.ChartTitleAdapter)this.GetChart().ChartTitle).SetTitleText(this._title);
			}
			else
				this.GetChart().HasTitle = false;

			return true;
		}

	}




	/////////////////////////
	// ChartCommand - ChartTitleLayoutCommand
	/////////////////////////


	internal class ChartTitleLayoutCommand : ChartCommand
	{
		private bool _includeInLayout;

		internal ChartTitleLayoutCommand (IChart chart, bool includeInLayout) : base(chart)
		{
			this._includeInLayout = includeInLayout;
		}

		public override string DisplayText { get { return "Chart Title Layout"; } }

		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			get { return CommandUndoSupport.None; }
		}

		protected override bool Execute()
		{
			// Writes IncludeInLayout on the chart's current title and leaves HasTitle unchanged.
			this.GetChart().ChartTitle.IncludeInLayout = this._includeInLayout;
			return true;
		}
	}




	/////////////////////////
	// ChartCommand - ChartTypeCommand
	/////////////////////////


	internal class ChartTypeCommand : ChartCommand
	{
		/// <summary>
		/// Optional series, null until SetSeries runs; it decides whether one series or the whole
		/// chart changes type.
		/// </summary>
		private ISeries _iseries;
		private SpreadsheetGear.Charts.ChartType _chartType;

		internal ChartTypeCommand(IChart chart, SpreadsheetGear.Charts.ChartType chartType) : base(chart) 
		{
			this._chartType = chartType;
		}

		public override string DisplayText { get { return "Chart Type"; } }

		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			get { return CommandUndoSupport.None; }
		}

		/// <summary>
		/// True only after SetSeries has been given a non-null series.
		/// </summary>
		internal bool HasSeries()
		{ 
			return this._iseries != null;
		}

		internal void SetSeries(ISeries iseries)
		{
			this._iseries = iseries;
		}

		private ChartRecords _Series
		{
			// Casts the stored series to ChartRecords; a series of another class makes this throw
			// InvalidCastException.
			get { return (ChartRecords)this._iseries; }
		}

		protected override bool Execute()
		{
			// With a series set, only that series changes, through ChangeChartType(type, false);
			// without one, the chart's ChartType property is set as a whole.
			if (this.HasSeries())
				this._Series.ChangeChartType(this._chartType, false);
			else
				this.GetChart().ChartType = this._chartType;

			return true;
		}
	}






	/////////////////////////
	// ChartCommand - ChartDataSourceCommand
	/////////////////////////


	internal class ChartDataSourceCommand : ChartCommand
	{
		private IRange _irange;
		private RowCol _rowCol;

		internal ChartDataSourceCommand(IChart chart, IRange irange, RowCol rowCol) : base(chart) 
		{
			this._irange = irange;
			this._rowCol = rowCol;
		}

		public override string DisplayText { get { return "Chart Data Source"; } }

		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			get { return CommandUndoSupport.None; }
		}

		protected override bool Execute()
		{
			// Passes the range and the RowCol value unchanged to SetSourceData in one call.
			this.GetChart().SetSourceData(this._irange, this._rowCol);
			return true;
		}
	}




	/////////////////////////
	// ChartCommand - ChartDataOptionsCommand
	/////////////////////////


	internal class ChartDataOptionsCommand : ChartCommand
	{
		private DisplayBlanksAs _displayBlanksAs;
		private bool _plotVisibleOnly;

		internal ChartDataOptionsCommand(IChart chart, DisplayBlanksAs displayBlanksAs, bool plotVisibleOnly) : base(chart) 
		{
			this._displayBlanksAs = displayBlanksAs;
			this._plotVisibleOnly = plotVisibleOnly;
		}

		public override string DisplayText { get { return "Chart Data Options"; } }

		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			get { return CommandUndoSupport.None; }
		}

		protected override bool Execute()
		{
			// Both values are written on every run; neither has a flag.
			this.GetChart().DisplayBlanksAs = this._displayBlanksAs;
			this.GetChart().PlotVisibleOnly = this._plotVisibleOnly;
			return true;
		}
	}




	/////////////////////////
	// ChartCommand - DeleteSeriesCommand
	/////////////////////////


	internal class DeleteSeriesCommand : ChartCommand
	{
		private ISeries _iseries;

		internal DeleteSeriesCommand(IChart chart, ISeries iseries) : base(chart) 
		{
			this._iseries = iseries;
		}

		public override string DisplayText { get { return "Delete Series"; } }

		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			get { return CommandUndoSupport.None; }
		}

		protected override bool Execute()
		{
			// Asks for confirmation with a fixed message and ResolveMode.Exact. Only a
			// ShapeKind.Button result deletes the series and returns true; any other result leaves
			// it in place and returns false.
			if (this.ShowConfirmationWithEvent("This series will be permanently deleted from the chart.", ResolveMode.Exact) == ShapeKind.Button)
			{
				this._iseries.Delete();
				return true;
			}
			return false;
		}
	}




	/////////////////////////
	// ChartCommand - DeleteTrendlineCommand
	/////////////////////////


	internal class DeleteTrendlineCommand : ChartCommand
	{
		private ITrendline _itrendline;

		internal DeleteTrendlineCommand(IChart chart, ITrendline itrendline) : base(chart) 
		{
			this._itrendline = itrendline;
		}

		public override string DisplayText { get { return "Delete Trendline"; } }

		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			get { return CommandUndoSupport.None; }
		}

		protected override bool Execute()
		{
			// Deletes at once, with no confirmation step, and always returns true.
			this._itrendline.Delete();
			return true;
		}
	}





	/////////////////////////
	// ChartCommand - FormatErrorBarsCommand
	/////////////////////////


	internal class FormatErrorBarsCommand : ChartCommand
	{
		/// <summary>
		/// Series that gets the error bars. Amount is used by every type but Custom, while
		/// customStart and customEnd are used only by Custom.
		/// </summary>
		private ISeries _iseries;
		private ErrorBarDirection _direction;
		private ErrorBarInclude _include;
		private ErrorBarType _type;
		private EndStyleCap _endStyle;
		private double _amount;
		private string _customStart;
		private string _customEnd;

		internal FormatErrorBarsCommand(IChart chart, ISeries iseries, ErrorBarDirection direction, ErrorBarInclude include,
							ErrorBarType type, EndStyleCap endStyle, double amount, string customStart, string customEnd) : base(chart)
		{
			this._iseries = iseries;
			this._direction = direction;
			this._include = include;
			this._type = type;
			this._endStyle = endStyle;
			this._amount = amount;
			this._customStart = customStart;
			this._customEnd = customEnd;
		}

		public override string DisplayText { get { return "Format Error Bars"; } }

		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			get { return CommandUndoSupport.None; }
		}

		protected override bool Execute()
		{
			IErrorBars iErrorbars = null;
			// Custom goes to the ErrorBar overload that takes start and end strings. Any other
			// type goes to the overload with the amount; for example, amount 5 becomes
			// ErrorBar(direction, include, type, 5) and the custom strings are ignored.
			switch (this._type)
			{
				case ErrorBarType.Custom:
					iErrorbars = this._iseries.ErrorBar(this._direction, this._include, this._type, this._customStart, this._customEnd);
					break;

				default:
					iErrorbars = this._iseries.ErrorBar(this._direction, this._include, this._type, this._amount);
					break;
			}

			// EndStyle is set only when ErrorBar returned an object; a null result skips it and
			// the method still returns true.
			if (iErrorbars != null)
				iErrorbars.EndStyle = this._endStyle;
			
			return true;
		}
	}





	/////////////////////////
	// ChartCommand - ChartTextCommand
	/////////////////////////


	internal class ChartTextCommand : ChartCommand
	{
		private ChartElementSelector _ichartLabel;
		private AlignmentFormatting.AlignmentState _dialogState;

		internal ChartTextCommand (IChart chart, ChartElementSelector ichartLabel) : base(chart) 
		{
			this._ichartLabel = ichartLabel;
			// Each command gets its own empty AlignmentState; callers fill it through
			// GetTextOptions before the command runs.
			this._dialogState = new AlignmentFormatting.AlignmentState();
		}

		/// <summary>
		/// The label comes from the state's GetName, so it depends on what the caller put into the
		/// state.
		/// </summary>
		public override string DisplayText { get { return this.GetTextOptions().GetName(); } }

		internal AlignmentFormatting.AlignmentState GetTextOptions()
		{
			return this._dialogState;
		}

		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			get { return CommandUndoSupport.None; }
		}

		protected override bool Execute()
		{
			// Of the alignment state, only orientation is applied, through the element selector
			// with this chart; if HasOrientation is false, Execute changes nothing.
			if (this._dialogState.HasOrientation())
				this._ichartLabel.SetOrientation(this.GetChart(), this._dialogState.GetOrientation());

			return true;
		}
	}





	/////////////////////////
	// ChartCommand - SeriesFillCommand
	/////////////////////////


	internal class SeriesFillCommand : ChartCommand
	{
		private IChartFormat _ichartFormat;
		private FillFormatCommands.FillFormatState _dialogState;

		internal SeriesFillCommand (IChart chart, IChartFormat ichartFormat) : base(chart) 
		{
			this._ichartFormat = ichartFormat;
			// A fresh fill state per command, filled by callers through GetFillOptions before
			// execution.
			this._dialogState = new FillFormatCommands.FillFormatState();
		}

		public override string DisplayText { get { return this.GetFillOptions().GetName(); } }

		internal FillFormatCommands.FillFormatState GetFillOptions()
		{
			return this._dialogState;
		}

		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			get { return CommandUndoSupport.None; }
		}

		protected override bool Execute()
		{
			// Automatic fill turns fills off instead of applying the state; otherwise the state is
			// applied to the format's Fill.
			if (this.GetFillOptions().IsAutomatic)
			{
				// ChartFillSettings is tested before ChartFormat, so an object that matches both
				// takes the SetAllFillNone path, and one that matches neither is left unchanged.
				if (this._ichartFormat is ChartFormat.ChartFillSettings)
					((ChartFormat.ChartFillSettings)this._ichartFormat).SetAllFillNone(true);
				else if (this._ichartFormat is ChartFormat)
					((ChartFormat)this._ichartFormat).set_FillNone(true);
			}
			else
				this.GetFillOptions().Apply(this._ichartFormat.Fill);

			return true;
		}
	}





	/////////////////////////
	// ChartCommand - ChartFontCommand
	/////////////////////////


	internal class ChartFontCommand : ChartCommand
	{
		private SpreadsheetGear.IFont _ifont;
		private FontFormatCommands.FontFormatState _dialogState;

		internal ChartFontCommand (IChart chart, SpreadsheetGear.IFont ifont) : base(chart) 
		{
			this._ifont = ifont;
			// A fresh font state per command; callers fill it through GetFontOptions, and Execute
			// applies it to the stored font.
			this._dialogState = new FontFormatCommands.FontFormatState();
		}

		public override string DisplayText 
		{ 
			get { return this.GetFontOptions().GetName(); }
		}

		internal FontFormatCommands.FontFormatState GetFontOptions()
		{
			return this._dialogState;
		}

		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			get { return CommandUndoSupport.None; }
		}

		protected override bool Execute()
		{
			this.GetFontOptions().Apply(this._ifont);
			return true;
		}
	}




	/////////////////////////
	// ChartCommand - SeriesLineCommand
	/////////////////////////


	internal class SeriesLineCommand : ChartCommand
	{
		private IChartFormat _ichartFormat;
		private LineFormatting.LineFormatSettings _dialogState;

		internal SeriesLineCommand (IChart chart, IChartFormat ichartFormat) : base(chart) 
		{
			this._ichartFormat = ichartFormat;
			// A fresh line state per command, filled through GetLineOptions before the command
			// runs.
			this._dialogState = new LineFormatting.LineFormatSettings();
		}

		public override string DisplayText { get { return this.GetLineOptions().GetTitle(); } }

		internal LineFormatting.LineFormatSettings GetLineOptions()
		{
			return this._dialogState;
		}

		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			get { return CommandUndoSupport.None; }
		}

		protected override bool Execute()
		{
			// When IsUnchanged reports true, lines are turned off instead of the settings being
			// applied; the type checks below follow the same order as in SeriesFillCommand.
			if (this.GetLineOptions().IsUnchanged())
			{
				if (this._ichartFormat is ChartFormat.ChartFillSettings)
					((ChartFormat.ChartFillSettings)this._ichartFormat).SetAllLineNone(true);
				else if (this._ichartFormat is ChartFormat)
					((ChartFormat)this._ichartFormat).set_LineNone(true);
			}
			else
				this.GetLineOptions().ApplyTo(this._ichartFormat.Line);

			return true;
		}
	}






	/////////////////////////
	// ChartCommand - DataLabelsCommand
	/////////////////////////


	internal class DataLabelsCommand : ChartCommand
	{
		private ChartElementSelector _ichartLabel;
		private NumberFormatting.NumberFormatSettings _dialogState;

		internal DataLabelsCommand (IChart chart, ChartElementSelector ichartLabel) : base(chart) 
		{
			this._ichartLabel = ichartLabel;
			// A fresh number-format state per command, filled through GetLabelOptions before the
			// command runs.
			this._dialogState = new NumberFormatting.NumberFormatSettings();
		}

		public override string DisplayText { get { return this.GetLabelOptions().GetTitle(); } }

		internal NumberFormatting.NumberFormatSettings GetLabelOptions()
		{
			return this._dialogState;
		}

		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			get { return CommandUndoSupport.None; }
		}

		protected override bool Execute()
		{
			// With no format text the format passes as null, and with no source-link setting the
			// link passes as false. Example: text "0.0%" with the link unset calls
			// SetNumberFormat(chart, "0.0%", false).
			string userFormat = this.GetLabelOptions().HasFormatText() ? this.GetLabelOptions().GetFormatText() : null;
			bool linkToSource = this.GetLabelOptions().HasSourceLinked() ? this.GetLabelOptions().IsSourceLinked() : false;
			this._ichartLabel.SetNumberFormat(this.GetChart(), userFormat, linkToSource);
			return true;
		}
	}





	/////////////////////////
	// ChartCommand - LegendLayoutCommand
	/////////////////////////


	internal class LegendLayoutCommand : ChartCommand
	{
		private bool _automaticLayout;

		internal LegendLayoutCommand(IChart chart, bool automaticLayout) : base(chart) 
		{
			this._automaticLayout = automaticLayout;
		}

		public override string DisplayText { get { return "Legend Layout"; } }

		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			get { return CommandUndoSupport.None; }
		}

		protected override bool Execute()
		{
			// The value stored as _automaticLayout is written to the legend's IncludeInLayout.
			this.GetChart().Legend.IncludeInLayout = this._automaticLayout;
			
			return true;
		}
	}




	/////////////////////////
	// ChartCommand - LegendPositionCommand
	/////////////////////////


	internal class LegendPositionCommand : ChartCommand
	{
		private LegendPosition _position;
		private bool _visible;

		internal LegendPositionCommand(IChart chart, LegendPosition position, bool visible) : base(chart) 
		{
			this._position = position;
			this._visible = visible;
		}

		public override string DisplayText 
		{ 
			get { return "Legend Position"; }
		}

		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			get { return CommandUndoSupport.None; }
		}

		protected override bool Execute()
		{
			// A hidden legend ignores the stored position; only HasLegend = false is written.
			if (this._visible)
			{
				this.GetChart().HasLegend = true;
				this.GetChart().Legend.Position = this._position;
			}
			else
				this.GetChart().HasLegend = false;

			return true;
		}
	}





	/////////////////////////
	// ChartCommand - SeriesDataCommand
	/////////////////////////


	internal class SeriesDataCommand : ChartCommand
	{
		/// <summary>
		/// Series whose formulas change; each of the four strings is applied only if its Set method
		/// ran.
		/// </summary>
		private ISeries _iseries;
		private string _name;
		private string _categories;
		private string _values;
		private string _bubbleSizes;

		[Flags]
		private enum ChangeFlags
		{
			None = 0x00,
			Name = 0x01,
			Categories = 0x02,
			Values = 0x04,
			BubbleSizes = 0x08,
			All = 0xFF
		}
		private ChangeFlags _flags;

		internal SeriesDataCommand(IChart chart, ISeries iseries) : base(chart) 
		{
			this._iseries = iseries;
			this._flags = ChangeFlags.None;
		}

		public override string DisplayText { get { return "Series Data"; } }

		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			get { return CommandUndoSupport.None; }
		}

		protected override bool Execute()
		{
			// Formulas are applied in a fixed order (name, categories, values, bubble sizes), each
			// through the ChartRecords cast.
			if (this._Name)
				this._Series.SetNameFormula(this._name);
			
            if (this._Categories)
				this._Series.SetCategoriesFormula(this._categories);
			
            if (this._Values)
				this._Series.SetValuesFormula(this._values);

			if (this._BubbleSizes)
				this._Series.SetBubbleSizesFormula(this._bubbleSizes);

			return true;
		}

		/// <summary>
		/// Stores the string as given, null included, and raises the Name bit; Execute passes it
		/// unchanged to SetNameFormula.
		/// </summary>
		internal void SetName(string name)
		{
			this._name = name;
			this._flags |= ChangeFlags.Name;
		}

		internal void SetCategories (string categories)
		{
			this._categories = categories;
			this._flags |= ChangeFlags.Categories;
		}

		internal void SetValues (string values)
		{
			this._values = values;
			this._flags |= ChangeFlags.Values;
		}

		internal void SetBubbleSizes (string bubbleSizes)
		{
			this._bubbleSizes = bubbleSizes;
			this._flags |= ChangeFlags.BubbleSizes;
		}
		
		private bool _Name
		{
			get { return (this._flags & ChangeFlags.Name) != 0; }
		}

		private bool _Categories
		{
			get { return (this._flags & ChangeFlags.Categories) != 0; }
		}

		private bool _Values
		{
			get { return (this._flags & ChangeFlags.Values) != 0; }
		}

		private bool _BubbleSizes
		{
			get { return (this._flags & ChangeFlags.BubbleSizes) != 0; }
		}

		private ChartRecords _Series
		{
			// Casts the stored series to ChartRecords; a series of another class makes this throw
			// InvalidCastException.
			get { return (ChartRecords)this._iseries; }
		}
	}




	/////////////////////////
	// ChartCommand - SeriesOptionsCommand
	/////////////////////////


	internal class SeriesOptionsCommand : ChartCommand
	{
		private ISeries _iseries;
		private double _explosion;
		private bool _smooth;

		[Flags]
		private enum ChangeFlags
		{
			None = 0x00,
			Explosion = 0x01, 
			Smooth = 0x02,
			All = 0xFF
		}
		private ChangeFlags _flags;

		internal SeriesOptionsCommand(IChart chart, ISeries iseries) : base(chart) 
		{
			this._iseries = iseries;
			this._flags = ChangeFlags.None;
		}

		public override string DisplayText { get { return "Series Options"; } }

		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			get { return CommandUndoSupport.None; }
		}
	
		protected override bool Execute()
		{
			// Explosion and Smooth are independent; each is written only if its Set method ran,
			// and explosion comes first.
			if (this._Explosion)
				this.GetSeries().Explosion = this._explosion;
			
            if (this._Smooth)
				this.GetSeries().Smooth = this._smooth;

			return true;
		}

		internal ISeries GetSeries()
		{ 
			return this._iseries;
		}

		internal void SetExplosion(double explosion)
		{
			this._explosion = explosion;
			this._flags |= ChangeFlags.Explosion;
		}

		internal void SetSmooth(bool smooth)
		{
			this._smooth = smooth;
			this._flags |= ChangeFlags.Smooth;
		}

		private bool _Explosion
		{
			get { return (this._flags & ChangeFlags.Explosion) != 0; }
		}

		private bool _Smooth
		{
			get { return (this._flags & ChangeFlags.Smooth) != 0; }
		}
	}





	/////////////////////////
	// ChartCommand - TrendlineOptionsCommand
	/////////////////////////


	internal class TrendlineOptionsCommand : ChartCommand
	{
		/// <summary>
		/// Trendline being edited and its nine optional values; both the name and the intercept
		/// pair a value with an auto switch.
		/// </summary>
		private ITrendline _itrendline;
		private TrendlineType _type;
		private int _order;
		private int _period;
		private double _forward;
		private double _backward;
		private double _intercept;
		private bool _setInterceptIsAuto;
		private string _name;
		private bool _setNameIsAuto;
		private bool _displayEquation;
		private bool _displayRSquared;

		/// <summary>
		/// Nine bits from 0x01 to 0x100. Bit 0x100 lies above one byte, which the enum's default
		/// int base holds.
		/// </summary>
		[Flags]
		private enum ChangeFlags
		{
			None = 0x00,
			TrendlineType = 0x01,
			Order = 0x02,
			Period = 0x04,
			Forward = 0x08,
			Backward = 0x10,
			Intercept = 0x20,
			Name = 0x40,
			DisplayEquation = 0x80,
			DisplayRSquared = 0x100,
			All = 0xFFFF
		}
		private ChangeFlags _flags;

		internal TrendlineOptionsCommand(IChart chart, ITrendline itrendline) : base(chart) 
		{
			this._itrendline = itrendline;
			this._flags = ChangeFlags.None;
		}

		public override string DisplayText { get { return "Trendline Options"; } }

		/// <summary>
		/// UndoSupport for this Chart Command.  Can be None or Touched.
		/// </summary>
		public override CommandUndoSupport UndoSupport
		{
			get { return CommandUndoSupport.None; }
		}

		protected override bool Execute()
		{
			// Type is applied first, through a cast to ChartRecords.ITrendlineLimits and
			// SetTrendlineType(type, false), so the Order and Period writes after it land on the
			// trendline once its type has changed.
			if (this._Type)
				this.GetTrendlineInternal().SetTrendlineType(this._type, false);

			if (this._Order)
				this.GetTrendline().Order = this._order;

			if (this._Period)
				this.GetTrendline().Period = this._period;

			if (this._Forward)
				this.GetTrendline().Forward = this._forward;

			if (this._Backward)
				this.GetTrendline().Backward = this._backward;

			if (this._Name)
			{
				// On this path the auto switch is true, so NameIsAuto is set true and the stored
				// name is not written.
				if (this._setNameIsAuto)
					this.GetTrendline().NameIsAuto = this._setNameIsAuto;
				else
					this.GetTrendline().Name = this._name;
			}
			
			if (this._Intercept)
			{
				// As with the name, a true auto switch sets InterceptIsAuto true and skips the
				// stored intercept.
				if (this._setInterceptIsAuto)
					this.GetTrendline().InterceptIsAuto = this._setInterceptIsAuto;
				else
					this.GetTrendline().Intercept = this._intercept;
			}

			if (this._DisplayEquation)
				this.GetTrendline().DisplayEquation = this._displayEquation;
			
			if (this._DisplayRSquared)
				this.GetTrendline().DisplayRSquared = this._displayRSquared;

			return true;
		}
			
		internal ITrendline GetTrendline()
		{ 
			return this._itrendline;
		}

		internal ChartRecords.ITrendlineLimits GetTrendlineInternal()
		{
			// Casts the trendline to ChartRecords.ITrendlineLimits; a trendline of another class
			// makes this throw InvalidCastException.
			return (ChartRecords.ITrendlineLimits)this.GetTrendline();
		}

		internal void SetTrendlineType(TrendlineType type)
		{
			this._type = type;
			this._flags |= ChangeFlags.TrendlineType;
		}

		internal void SetOrder(int order)
		{
			this._order = order;
			this._flags |= ChangeFlags.Order;
		}

		internal void SetPeriod(int period)
		{
			this._period = period;
			this._flags |= ChangeFlags.Period;
		}

		internal void SetForward(double forward)
		{
			this._forward = forward;
			this._flags |= ChangeFlags.Forward;
		}

		internal void SetBackward(double backward)
		{
			this._backward = backward;
			this._flags |= ChangeFlags.Backward;
		}

		/// <summary>
		/// Intercept and its auto switch share one bit, so SetIntercept(0, true) applies auto and
		/// ignores the 0.
		/// </summary>
		internal void SetIntercept(double intercept, bool setInterceptIsAuto)
		{
			this._intercept = intercept;
			this._setInterceptIsAuto = setInterceptIsAuto;
			this._flags |= ChangeFlags.Intercept;
		}

		internal void SetName(string name, bool setNameIsAuto)
		{
			this._name = name;
			this._setNameIsAuto = setNameIsAuto;
			this._flags |= ChangeFlags.Name;
		}

		internal void SetDisplayEquation(bool displayEquation)
		{
			this._displayEquation = displayEquation;
			this._flags |= ChangeFlags.DisplayEquation;
		}

		internal void SetDisplayRSquared(bool displayRSquared)
		{
			this._displayRSquared = displayRSquared;
			this._flags |= ChangeFlags.DisplayRSquared;
		}

		private bool _Type 
		{ 
			get { return (this._flags & ChangeFlags.TrendlineType) != 0; }
		}

		private bool _Order
		{ 
			get { return (this._flags & ChangeFlags.Order) != 0; }
		}

		private bool _Period
		{ 
			get { return (this._flags & ChangeFlags.Period) != 0; }
		}

		private bool _Forward
		{ 
			get { return (this._flags & ChangeFlags.Forward) != 0; }
		}

		private bool _Backward
		{ 
			get { return (this._flags & ChangeFlags.Backward) != 0; }
		}

		private bool _Intercept
		{
			get { return (this._flags & ChangeFlags.Intercept) != 0; }
		}

		private bool _Name
		{
			get { return (this._flags & ChangeFlags.Name) != 0; }
		}

		private bool _DisplayEquation
		{ 
			get { return (this._flags & ChangeFlags.DisplayEquation) != 0; }
		}

		private bool _DisplayRSquared
		{ 
			get { return (this._flags & ChangeFlags.DisplayRSquared) != 0; }
		}
	}
}
