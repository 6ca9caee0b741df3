using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// SUMIF(range, criteria, [sum range]) (function 345) and COUNTIF(range, criteria)
	/// (function 346).
	/// </summary>
	internal sealed partial class ConditionalFunction
	{
		private const int CountId = 346;

		/// <summary>
		/// Visits the cells of range that meet criteria: COUNTIF counts them, SUMIF adds their
		/// numbers, or the numbers of the cells at the same place in sum range (which takes the
		/// shape of range from its own corner, its columns clipped to the sheet). The running total of the
		/// state is kept as it was.
		/// </summary>
		private void SumOrCountMatches(ref CalcEngine.EvalState state, ResultWriter range, ResultWriter criteria, ResultWriter sumRange, ResultSink sink)
		{
			bool count = FunctionId() == CountId;
			if (count)
			{
				sumRange = null;
			}
			CalcEngine.EvalState.RunningTotal savedTotal = state.runningTotal;
			state.runningTotal.Reset();
			int columnCount = range.ColEnd - range.ColStart + 1;
			if (sumRange != null)
			{
				if (sumRange.ColStart + columnCount > SpreadsheetLimits.ColumnBoundary)
				{
					columnCount = SpreadsheetLimits.ColumnBoundary - sumRange.ColStart;
				}
			}
			CalcEngine.RangeVisitor visitor = default(CalcEngine.RangeVisitor);
			visitor.Criteria.Prepare(ref state, criteria, false, CalculationSettings.CompareMode.Wildcards);
			visitor.Init(range, sumRange, !count && sumRange == null, false);
			state.ReferenceDepth = range.FirstRow;
			state.RowEnd = range.EndRow;
			visitor.Depth = 0;
			while (visitor.Depth < columnCount)
			{
				range.GetOwner().GetColumnRuns(range.ColStart + visitor.Depth).ApplyFilterResults(ref state, ref visitor);
				visitor.Depth += 1;
			}
			if (state.IsErrorFree())
			{
				if (count)
				{
					sink.SetNumber(visitor.Visits);
				}
				else
				{
					sink.method_54(ref state, state.runningTotal.GetResult(ref state));
				}
			}
			else
			{
				sink.method_1(state.get_Error());
			}
			state.runningTotal = savedTotal;
		}
	}
}
