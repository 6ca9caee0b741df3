/*
 * Debug-only validation and tracing hooks. Each method carries Conditional("DEBUG"), so calls to
 * it are dropped from callers compiled without the DEBUG symbol, and their argument expressions
 * are not evaluated there either. Most bodies are empty. ValidateShapeRange walks a shape range,
 * and TraceDebugMessage writes to ConsoleWriter.
 */
using System.Diagnostics;

using SpreadsheetGear;

internal static class DebugChecks
{
	[Conditional("DEBUG")]
	internal static void AssertCondition(bool condition)
	{
	}

	[Conditional("DEBUG")]
	internal static void AssertMessage(bool condition, string message)
	{
	}

	[Conditional("DEBUG")]
	internal static void ValidateChart(SpreadsheetGear.Charts.IChart chart)
	{
	}

	[Conditional("DEBUG")]
	internal static void ValidateChartSheet(IChartSheet chartSheet)
	{
	}

	[Conditional("DEBUG")]
	internal static void ValidateRange(IRange range)
	{
	}

	[Conditional("DEBUG")]
	internal static void ValidateShape(SpreadsheetGear.Shapes.IShape shape)
	{
	}

	[Conditional("DEBUG")]
	internal static void ValidateShapeRange(SpreadsheetGear.Shapes.IShapeRange shapes)
	{
		// A null range is accepted and does nothing; otherwise items are visited by index from 0
		// to Count - 1.
		if (shapes != null)
		{
			for (int i = 0; i < shapes.Count; i++)
			{
				DebugChecks.ValidateShape(shapes[i]);
			}
		}
	}

	[Conditional("DEBUG")]
	internal static void ValidateSheet(ISheet sheet)
	{
	}

	[Conditional("DEBUG")]
	internal static void ValidateWorkbook(IWorkbook workbook)
	{
	}

	[Conditional("DEBUG")]
	internal static void ValidateWorkbookWindow(IWorkbookWindowInfo windowInfo)
	{
	}

	[Conditional("DEBUG")]
	internal static void ValidateWorksheet(IWorksheet worksheet)
	{
	}

	[Conditional("DEBUG")]
	internal static void ValidateWorksheetWindow(IWorksheetWindowInfo windowInfo)
	{
	}

	[Conditional("DEBUG")]
	internal static void ValidateWorkbookSet(IWorkbookSet workbookSet)
	{
	}

	[Conditional("DEBUG")]
	internal static void TraceDebugMessage(string message)
	{
		// Reached only from callers built with DEBUG defined.
		ConsoleWriter.WriteLine(message);
	}
}
