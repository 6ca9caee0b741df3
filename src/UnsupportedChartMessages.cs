/*
 * Groups constants: angle values 0, 45 and 90, a 100 percent ceiling, a limit of 500, and messages
 * naming chart kinds whose rendering is not supported.
 */
using System.Drawing.Drawing2D;
using SpreadsheetGear;
using SpreadsheetGear.Advanced.Cells;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Drawing;
using SpreadsheetGear.Drawing.Charts;
using SpreadsheetGear.Shapes;

/// <summary>
/// Adds only constants to ColorPalette; the public parameterless constructor implicitly calls
/// ColorPalette's parameterless constructor.
/// </summary>
internal class UnsupportedChartMessages : ColorPalette
{
	internal const int ZeroAngle = 0;

	internal const int DiagonalAngle = 45;

	internal const int RightAngle = 90;

	internal const int MaxPercent = 100;

	internal const int MaxLimit = 500;

	/// <summary>
	/// Being const, each message is copied into calling code at compile time, so changing the text
	/// needs callers rebuilt.
	/// </summary>
	internal const string Area3DNotSupported = "3D Area Chart Rendering Not Supported";

	internal const string Bar3DNotSupported = "3D Bar Chart Rendering Not Supported";

	internal const string Column3DNotSupported = "3D Column Chart Rendering Not Supported";

	internal const string Line3DNotSupported = "3D Line Chart Rendering Not Supported";

	internal const string Pie3DNotSupported = "3D Pie Chart Rendering Not Supported";

	internal const string Surface3DNotSupported = "3D Surface Chart Rendering Not Supported";

	internal const string BarOfPieNotSupported = "Bar of Pie Chart Rendering Not Supported";

	internal const string PieOfPieNotSupported = "Pie of Pie Chart Rendering Not Supported";

	internal const string DoughnutNotSupported = "Doughnut Chart Rendering Not Supported";

	public UnsupportedChartMessages()
	{
	}
}
