namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// An axis of a chart.
	/// </summary>
	public interface IAxis
	{
		bool AxisBetweenCategories { get; set; }
		/// <summary>
		/// AxisGroup and Type are read-only, so an axis cannot be regrouped or retyped through it.
		/// </summary>
		AxisGroup AxisGroup { get; }
		IAxisTitle AxisTitle { get; }
		TimeUnit BaseUnit { get; set; }
		bool BaseUnitIsAuto { get; set; }
		CategoryType CategoryType { get; set; }
		AxisCrosses Crosses { get; set; }
		double CrossesAt { get; set; }
		IChartFormat Format { get; }
		bool HasMajorGridlines { get; set; }
		bool HasMinorGridlines { get; set; }
		bool HasTitle { get; set; }
		double LogBase { get; set; }
		IGridlines MajorGridlines { get; }
		TickMark MajorTickMark { get; set; }
		double MajorUnit { get; set; }
		bool MajorUnitIsAuto { get; set; }
		TimeUnit MajorUnitScale { get; set; }
		/// <summary>
		/// Scale and unit values each have a separate IsAuto flag alongside them.
		/// </summary>
		double MaximumScale { get; set; }
		bool MaximumScaleIsAuto { get; set; }
		double MinimumScale { get; set; }
		bool MinimumScaleIsAuto { get; set; }
		IGridlines MinorGridlines { get; }
		TickMark MinorTickMark { get; set; }
		double MinorUnit { get; set; }
		bool MinorUnitIsAuto { get; set; }
		TimeUnit MinorUnitScale { get; set; }
		bool ReversePlotOrder { get; set; }
		ScaleType ScaleType { get; set; }
		TickLabelPosition TickLabelPosition { get; set; }
		ITickLabels TickLabels { get; }
		/// <summary>
		/// TickLabelSpacing has an IsAuto flag; TickMarkSpacing has none.
		/// </summary>
		int TickLabelSpacing { get; set; }
		bool TickLabelSpacingIsAuto { get; set; }
		int TickMarkSpacing { get; set; }
		AxisType Type { get; }
	}
}
