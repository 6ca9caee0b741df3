using System;

/// <summary>
/// Parts of a chart (or of a sheet pane) that need recomputing. The named members are the chart
/// parts ChartUpdateFlags tests; flag_N is the same bit under the number the notifications use.
/// </summary>
[Flags]
internal enum BorderFlag
{
	None = 0,
	Axes = 0x1,
	Data = 0x2,
	Layout = 0x4,
	Groups = 0x8,
	Title = 0x10,
	Legend = 0x20,
	LegendMove = 0x40,
	Format = 0x80,
	Rebuild = 0x100,
	PlotFormat = 0x200,
	PlotArea = 0x400,
	Content = 0x800,
	Rendering = 0x1000,
	All = 0x1FFF,
	flag_0 = None,
	flag_1 = Axes,
	flag_2 = Data,
	flag_3 = Layout,
	flag_4 = Groups,
	flag_5 = Title,
	flag_6 = Legend,
	flag_7 = LegendMove,
	flag_8 = Format,
	flag_9 = Rebuild,
	flag_10 = PlotFormat,
	flag_11 = PlotArea,
	flag_12 = Content,
	flag_13 = Rendering
}
