/*
 * Supplies the helpers a formula evaluator calls while it runs. They invoke custom functions, pick
 * one element of an array argument by the current row and column cursors, and do numeric work that
 * turns overflow into an error code and results too small to be normal doubles into zero. Others
 * run lookup searches over ranges or column run stores, manage the level, frame and argument
 * stacks, convert text, and write cell results. Most helpers report failure by setting the shared
 * error field and returning a sentinel such as -1 or 0.0, so callers check IsErrorFree afterwards.
 * Push and pop calls must pair up: both lookup searches push one level and pop it on every return
 * path, and PushFrame saves state that PopFrame restores.
 */
using System;
using System.Runtime.CompilerServices;
using SpreadsheetGear;
using SpreadsheetGear.CustomFunctions;

internal sealed partial class CalcEngine : CalcBase
{
	internal partial struct EvalState
	{
		/// <summary>
		/// Runs a custom function with the given formula as the active one. It reuses a single
		/// cached ArgumentsAdapter, and an exception thrown by the function becomes a Name error in
		/// the result instead of propagating. After the call, the previous formula and the cached
		/// adapter are put back, and an error held in the result is copied into this state.
		/// </summary>
		internal void EvaluateFunction(FormulaNodes.EvaluatorBase formula, Function function, int firstArgument, int argumentTotal, FormulaNodes.ResultSink result)
		{
			FormulaNodes.EvaluatorBase previousFormula = activeFormula;
			activeFormula = formula;
			// Taking the cached adapter and nulling the field means a function evaluated from
			// inside this one finds no cached adapter, so it allocates its own instead of
			// overwriting this call's range.
			ArgumentsAdapter arguments = cachedContext;
			cachedContext = null;
			if (arguments == null)
			{
				arguments = new ArgumentsAdapter(Host);
			}
			arguments.SetRange(firstArgument, argumentTotal);
			try
			{
				function.Evaluate(arguments, result);
			}
			catch (Exception)
			{
				result.method_1(ValueError.Name);
			}
			// The adapter is returned to the cache only once the call has finished, so the next
			// top-level call can reuse it.
			cachedContext = arguments;
			activeFormula = previousFormula;
			if (result.method_4())
			{
				set_Error(result.method_0());
			}
		}

		/// <summary>
		/// Does nothing unless the workbook keeps link values. Scope is set only for the duration
		/// of the per-sheet pass, and each sheet receives this struct by reference.
		/// </summary>
		internal void UpdateLinks(Workbook2 workbook, Workbook2 scope)
		{
			if (workbook.SaveLinkValues)
			{
				Scope = scope;
				for (int i = 0; i < workbook.GetSheetCount(); i++)
				{
					workbook.GetSheetByIndex(i).method_55(ref this);
				}
				Scope = null;
			}
		}

		internal double ReadArrayNumber(Matrix2 matrix)
		{
			// A dimension of 1 broadcasts. For example, a 1x3 matrix read with ParseDepth 5 and
			// ColumnCursor 2 reads cell (0,2). With ColumnCursor 3 it is out of range, so the
			// method sets NA, counts an iteration and returns 0.
			int row = ((matrix.Rows != 1) ? ParseDepth : 0);
			int column = ((matrix.Columns != 1) ? ColumnCursor : 0);
			if (row < matrix.Rows && column < matrix.Columns)
			{
				return matrix.method_1(row, column);
			}
			set_Error(ValueError.NA);
			IncrementIterations();
			return 0.0;
		}

		/// <summary>
		/// Uses the same broadcast rule but returns a flat column-major index. For example, with
		/// rows 3, columns 2, ParseDepth 1 and ColumnCursor 1 it returns 1*3+1 = 4. Unlike the
		/// matrix and cell readers, going out of range here does not increment the iteration count.
		/// </summary>
		internal int ResolveIndex(int rows, int columns)
		{
			int row = ((rows != 1) ? ParseDepth : 0);
			int column = ((columns != 1) ? ColumnCursor : 0);
			if (row < rows && column < columns)
			{
				return column * rows + row;
			}
			set_Error(ValueError.NA);
			return -1;
		}

		/// <summary>
		/// Returns null, not an error cell, when the cursors fall outside the array; AssignCell
		/// relies on that null.
		/// </summary>
		internal FormulaNodes.ResultSink ResolveCell(FormulaNodes.ArrayResult array)
		{
			int row = ((array.Rows() != 1) ? ParseDepth : 0);
			int column = ((array.Columns() != 1) ? ColumnCursor : 0);
			if (row < array.Rows() && column < array.Columns())
			{
				return array.GetCell(row, column);
			}
			set_Error(ValueError.NA);
			IncrementIterations();
			return null;
		}

		/// <summary>
		/// An out-of-range position writes NA into the target instead of copying a cell.
		/// </summary>
		internal void AssignCell(FormulaNodes.ArrayResult array, FormulaNodes.ResultSink target)
		{
			FormulaNodes.ResultSink cell = ResolveCell(array);
			if (cell != null)
			{
				cell.method_33(ref this, target);
				return;
			}
			target.method_42(ref this, ValueError.NA);
		}

		/// <summary>
		/// Returns the floor unless the ceiling is nonzero and MathHelper.CompareRounded finds it
		/// equal to the input. A zero ceiling always falls through: -0.3 has ceiling -0.0, which
		/// equals 0.0, so the result is floor(-0.3) = -1.
		/// </summary>
		internal double SafeCeiling(double value)
		{
			double ceiling = System.Math.Ceiling(value);
			if (ceiling != 0.0 && MathHelper.CompareRounded(ref ceiling, ref value) == 0)
			{
				return ceiling;
			}
			return System.Math.Floor(value);
		}

		/// <summary>
		/// Math.Log gives NaN for negative input and -Infinity for zero. Neither passes the
		/// magnitude test, so both become a Num error. A result below the smallest normal double,
		/// such as log(1) = 0, is returned as 0.
		/// </summary>
		internal double SafeNaturalLog(double value)
		{
			value = System.Math.Log(value);
			double magnitude = System.Math.Abs(value);
			if (magnitude <= 1.7976931348623157E+308)
			{
				if (magnitude >= 2.2250738585072014E-308)
				{
					return value;
				}
				return 0.0;
			}
			set_Error(ValueError.Num);
			return 0.0;
		}

		/// <summary>
		/// A NaN or infinite result becomes Div0 when the base is 1 and Num otherwise. A zero or
		/// subnormal result is returned as 0 only for a nonzero base; with base 0 it falls through
		/// to the error.
		/// </summary>
		internal double SafeLogWithBase(double value, double newBase)
		{
			value = System.Math.Log(value, newBase);
			double magnitude = System.Math.Abs(value);
			if (magnitude <= 1.7976931348623157E+308)
			{
				if (magnitude >= 2.2250738585072014E-308)
				{
					return value;
				}
				if (newBase != 0.0)
				{
					return 0.0;
				}
			}
			set_Error((newBase == 1.0) ? ValueError.Div0 : ValueError.Num);
			return 0.0;
		}

		/// <summary>
		/// Follows the same pattern as SafeNaturalLog: zero and negative input end in a Num error,
		/// and subnormal results are flushed to 0.
		/// </summary>
		internal double SafeLog10(double value)
		{
			value = System.Math.Log10(value);
			double magnitude = System.Math.Abs(value);
			if (magnitude <= 1.7976931348623157E+308)
			{
				if (magnitude >= 2.2250738585072014E-308)
				{
					return value;
				}
				return 0.0;
			}
			set_Error(ValueError.Num);
			return 0.0;
		}

		/// <summary>
		/// Binary search for an approximate match along one axis of a reference range. The order
		/// argument multiplies every comparison, so a negative order searches a descending range
		/// with the same code. Only elements of the lookup value's kind take part; others are
		/// stepped over through SearchNeighbor. Returns the matched offset, or -1 with NA.
		/// </summary>
		private int LookupApproximate(FormulaNodes.ResultWriter lookupValue, FormulaNodes.ResultWriter range, bool byRows, int order)
		{
			int rows = 1;
			int columns = 1;
			// Both dimensions start at 1 so that a range reporting nothing still yields a
			// one-element search.
			range.GetMaxDimensions(ref rows, ref columns);
			int rowStep = 0;
			int columnStep = 0;
			int low = 0;
			int high;
			// The step that stays 0 pins the other coordinate, so middle*step addresses only the
			// chosen axis.
			if (byRows)
			{
				high = rows - 1;
				rowStep = 1;
			}
			else
			{
				high = columns - 1;
				columnStep = 1;
			}
			int middle = (low + high) / 2;
			// Reserves the value slot used by probe; every exit below pops it.
			PushLevel();
			FormulaNodes.ResultWriter probe = CurrentNode2();
			while (true)
			{
				range.VisitAt(ref this, middle * rowStep, middle * columnStep, probe);
				int comparison = probe.CompareWithTolerance(ref this, lookupValue) * order;
				bool sameKind = probe.GetKind() == lookupValue.GetKind();
				// An equal comparison counts only between values of the same kind. When
				// probe.method_3() holds, the hit is rejected with NA instead of ending the
				// search.
				if (comparison == 0 && sameKind)
				{
					if (probe.method_3())
					{
						error = ValueError.NA;
						PopLevel();
						return -1;
					}
					break;
				}
				if (!probe.method_3() && sameKind)
				{
					// The probe sorts below the lookup value, so the answer lies at or after
					// middle. Once middle reaches high, middle is the last element not above the
					// lookup and is returned.
					if (comparison < 0)
					{
						if (middle >= high)
						{
							error = ValueError.None;
							PopLevel();
							return middle;
						}
						low = middle;
						middle = (low + high) / 2;
						// Bumping middle guarantees progress. For example, low 4 and high 5 give
						// middle 4, which would probe 4 forever, so middle becomes 5.
						if (middle == low)
						{
							middle++;
						}
					}
					else
					{
						// The probe sorts above the lookup value with nothing smaller left to try,
						// so there is no approximate match.
						if (middle <= low)
						{
							error = ValueError.NA;
							PopLevel();
							return -1;
						}
						high = middle - 1;
						middle = (low + high) / 2;
					}
				}
				else if (!SearchNeighbor(ref middle, low, ref high, range, lookupValue.GetKind(), probe, byRows))
				{
					// Reached when the probe's kind differs or probe.method_3() holds.
					// SearchNeighbor moves middle to the nearest same-kind element, and if none
					// exists the lookup fails.
					error = ValueError.NA;
					PopLevel();
					return -1;
				}
			}
			// After an exact hit this loop walks through equal neighbours of the same kind. Order
			// 1 moves forward to the last equal element. Otherwise high is pinned at middle so
			// that SearchNeighbor can only move backward, which reaches the first equal element.
			while (true)
			{
				int candidate = middle;
				if (order == 1)
				{
					if (middle >= high || !SearchNeighbor(ref candidate, middle, ref high, range, lookupValue.GetKind(), probe, byRows) || probe.CompareWithTolerance(ref this, lookupValue) != 0)
					{
						break;
					}
				}
				else
				{
					if (middle <= low)
					{
						break;
					}
					high = middle;
					if (!SearchNeighbor(ref candidate, low, ref high, range, lookupValue.GetKind(), probe, byRows) || probe.CompareWithTolerance(ref this, lookupValue) != 0)
					{
						break;
					}
				}
				middle = candidate;
			}
			error = ValueError.None;
			PopLevel();
			return middle;
		}

		/// <summary>
		/// Scans forward from index+1 to upperBound for an element of the given kind, then backward
		/// down to lowerBound. A backward hit also lowers upperBound to that position, because
		/// every element above it was just seen to be of another kind. On success probe holds the
		/// found element, since each visit overwrites it.
		/// </summary>
		private bool SearchNeighbor(ref int index, int lowerBound, ref int upperBound, FormulaNodes.ResultWriter range, FormulaNodes.ArgumentKind kind, FormulaNodes.ResultSink probe, bool byRows)
		{
			for (int i = index + 1; i <= upperBound; i++)
			{
				int row = (byRows ? i : 0);
				int column = ((!byRows) ? i : 0);
				range.VisitAt(ref this, row, column, probe);
				if (probe.GetKind() == kind)
				{
					index = i;
					return true;
				}
			}
			for (int j = index - 1; j >= lowerBound; j--)
			{
				int row = (byRows ? j : 0);
				int column = ((!byRows) ? j : 0);
				range.VisitAt(ref this, row, column, probe);
				if (probe.GetKind() == kind)
				{
					upperBound = j;
					index = j;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Runs the same two-phase search as LookupApproximate, but over a column's run store
		/// between ReferenceDepth and RowEnd, with FindNextSegment standing in for SearchNeighbor.
		/// The result is relative to the first row: a match at 14 with start 10 returns 4.
		/// </summary>
		private int BinarySearchSorted(FormulaNodes.ResultWriter lookupValue, RunStore store, int order)
		{
			int low = ReferenceDepth;
			int start = low;
			int high = RowEnd;
			int middle = (low + high) / 2;
			while (true)
			{
				// The error is cleared on each probe so that a failed comparison in an earlier
				// step cannot leak into a later one.
				error = ValueError.None;
				bool comparable;
				int comparison = Cursor.WithPosition(store, middle).ComputeDelta(ref this, lookupValue, out comparable) * order;
				// A zero delta counts as a match only when ComputeDelta also reports the values
				// comparable; otherwise it is NA.
				if (comparison == 0)
				{
					if (comparable)
					{
						break;
					}
					error = ValueError.NA;
					return -1;
				}
				if (comparable && store.GetValueType(ref this) == lookupValue.GetKind())
				{
					if (comparison < 0)
					{
						if (middle >= high)
						{
							return middle - start;
						}
						low = middle;
						middle = (low + high) / 2;
						if (middle == low)
						{
							middle++;
						}
					}
					else
					{
						if (middle <= low)
						{
							error = ValueError.NA;
							return -1;
						}
						high = middle - 1;
						middle = (low + high) / 2;
					}
				}
				else if (!store.FindNextSegment(ref this, ref middle, low, ref high, lookupValue.GetKind()))
				{
					error = ValueError.NA;
					return -1;
				}
			}
			// Moves across equal neighbours exactly as LookupApproximate's second loop does, with
			// method_74 as the equality test.
			while (true)
			{
				int candidate = middle;
				if (order == 1)
				{
					if (middle >= high || !store.FindNextSegment(ref this, ref candidate, middle, ref high, lookupValue.GetKind()) || Cursor.WithPosition(store, candidate).method_74(ref this, lookupValue) != 0)
					{
						break;
					}
				}
				else
				{
					if (middle <= low)
					{
						break;
					}
					high = middle;
					if (!store.FindNextSegment(ref this, ref candidate, low, ref high, lookupValue.GetKind()) || Cursor.WithPosition(store, candidate).method_74(ref this, lookupValue) != 0)
					{
						break;
					}
				}
				middle = candidate;
			}
			error = ValueError.None;
			return middle - start;
		}

		/// <summary>
		/// Linear exact-match scan that returns the first matching offset along the chosen axis.
		/// When both the probe and the lookup value satisfy method_9, the workbook calculator's
		/// Matches decides, using a mode that AnalyzePattern computes once before the scan.
		/// Otherwise CompareWithTolerance must report equality and the probe must not satisfy
		/// method_3.
		/// </summary>
		private int LookupLinear(FormulaNodes.ResultWriter lookupValue, FormulaNodes.ResultWriter range, bool byRows)
		{
			int rows = 1;
			int columns = 1;
			range.GetMaxDimensions(ref rows, ref columns);
			PushLevel();
			CalculationSettings.CompareMode mode = default(CalculationSettings.CompareMode);
			if (lookupValue.method_9())
			{
				CalculationSettings.AnalyzePattern(ref lookupValue.struct98_0, ref mode);
			}
			FormulaNodes.ResultWriter probe = CurrentNode2();
			if (byRows)
			{
				for (int i = 0; i < rows; i++)
				{
					range.VisitAt(ref this, i, 0, probe);
					if (probe.method_9() && lookupValue.method_9())
					{
						if (GetWorkbookCalculator().Matches(ref lookupValue.struct98_0, ref probe.struct98_0, mode))
						{
							error = ValueError.None;
							PopLevel();
							return i;
						}
					}
					else if (probe.CompareWithTolerance(ref this, lookupValue) == 0 && !probe.method_3())
					{
						error = ValueError.None;
						PopLevel();
						return i;
					}
				}
				error = ValueError.NA;
				PopLevel();
				return -1;
			}
			// For a SheetArea scanned along columns, the column count shrinks by CountRowCells(0)
			// - 1 when that is positive. For example, 10 columns with CountRowCells(0) = 3 scan
			// only 8.
			if (range.GetKind() == FormulaNodes.ArgumentKind.SheetArea)
			{
				int excess = range.CountRowCells(0) - 1;
				if (excess > 0)
				{
					columns -= excess;
				}
			}
			for (int i = 0; i < columns; i++)
			{
				range.VisitAt(ref this, 0, i, probe);
				if (probe.method_9() && lookupValue.method_9())
				{
					if (GetWorkbookCalculator().Matches(ref lookupValue.struct98_0, ref probe.struct98_0, mode))
					{
						error = ValueError.None;
						PopLevel();
						return i;
					}
				}
				else if (probe.CompareWithTolerance(ref this, lookupValue) == 0 && !probe.method_3())
				{
					error = ValueError.None;
					PopLevel();
					return i;
				}
			}
			error = ValueError.NA;
			PopLevel();
			return -1;
		}

		/// <summary>
		/// Chooses one of three store searches. FindFirstMatch is used when the lookup satisfies
		/// method_9, FindFirstEqualNumber when it satisfies method_5, and FindFirstMismatch
		/// otherwise. The hit is returned relative to ReferenceDepth, so index 12 with depth 10
		/// gives 2.
		/// </summary>
		private int LookupExactMatch(FormulaNodes.ResultWriter lookupValue, RunStore store)
		{
			int index = ((!lookupValue.method_9()) ? ((!lookupValue.method_5()) ? store.FindFirstMismatch(ref this, lookupValue) : store.FindFirstEqualNumber(ref this, lookupValue.NumericValue)) : store.FindFirstMatch(ref this, ref lookupValue.struct98_0));
			if (index >= 0)
			{
				error = ValueError.None;
				return index - ReferenceDepth;
			}
			error = ValueError.NA;
			return -1;
		}

		/// <summary>
		/// Dispatches a lookup by the range's kind. An error already in the lookup value, or any
		/// error pending in the state, ends the call with -1. A nonzero order selects the binary
		/// searches and order 0 selects the exact scans.
		/// </summary>
		internal int EvaluateLookup(FormulaNodes.ResultWriter lookupValue, FormulaNodes.ResultWriter range, bool byRows, int order, int functionId)
		{
			lookupValue.ApplyValueTo(ref this);
			if (lookupValue.method_4())
			{
				set_Error(lookupValue.method_0());
			}
			else if (IsErrorFree())
			{
				if (lookupValue.method_3())
				{
					lookupValue.method_56();
				}
				switch (range.GetKind())
				{
				case FormulaNodes.ArgumentKind.SheetArea:
					// Only row-wise SheetArea lookups use the column run store; a column-wise
					// SheetArea jumps to the reference cases below.
					if (byRows)
					{
						WorksheetBase sheet;
						range.TryGetSheet(ref this, out sheet);
						RunStore store = sheet.GetColumnRuns(ArgumentCount);
						// Clamps RowEnd to the stored rows. For example, RowEnd 1000 with a store
						// of length 50 becomes 49, and if ReferenceDepth were 60 the range would
						// be empty, giving NA.
						if (RowEnd >= store.Length())
						{
							RowEnd = store.Length() - 1;
							if (RowEnd < ReferenceDepth)
							{
								set_Error(ValueError.NA);
								return -1;
							}
						}
						if (order != 0)
						{
							return BinarySearchSorted(lookupValue, store, order);
						}
						return LookupExactMatch(lookupValue, store);
					}
					goto case FormulaNodes.ArgumentKind.SheetCell;
				default:
					// Non-reference ranges do not search. With functionId 28, a range equal to the
					// lookup value returns offset 0; everything else becomes Value when the lookup
					// satisfies method_9 and NA otherwise.
					if (functionId == 28 && lookupValue.CompareWith(ref this, range) == 0)
					{
						return 0;
					}
					set_Error(lookupValue.method_9() ? ValueError.Value : ValueError.NA);
					break;
				case FormulaNodes.ArgumentKind.SheetCell:
				case FormulaNodes.ArgumentKind.CellRef:
				case FormulaNodes.ArgumentKind.CellRangeRef:
				case FormulaNodes.ArgumentKind.NameRef:
				case FormulaNodes.ArgumentKind.NameRangeRef:
					if (order != 0)
					{
						return LookupApproximate(lookupValue, range, byRows, order);
					}
					return LookupLinear(lookupValue, range, byRows);
				}
			}
			return -1;
		}

		/// <summary>
		/// Floored modulo, so a nonzero remainder takes the divisor's sign. For example, -7 mod 3
		/// has quotient -2.33 and floor -3, giving -7 - (-9) = 2. A zero divisor makes the quotient
		/// infinite or NaN and reports Div0; a quotient at or above MaxFiniteTrigArg reports Num.
		/// </summary>
		internal double SafeModulo(double dividend, double divisor)
		{
			double quotient = dividend / divisor;
			double remainder = dividend - System.Math.Floor(quotient) * divisor;
			double magnitude = System.Math.Abs(remainder);
			if (System.Math.Abs(quotient) < MaxFiniteTrigArg && magnitude <= 1.7976931348623157E+308)
			{
				if (magnitude >= 2.2250738585072014E-308)
				{
					return remainder;
				}
				return 0.0;
			}
			set_Error((divisor == 0.0) ? ValueError.Div0 : ValueError.Num);
			return 0.0;
		}

		/// <summary>
		/// Rounds away from zero to an odd integer. 2.2 gives ceiling(0.6)*2+1 = 3, and 3 stays 3.
		/// -2.2 gives ceiling(1.6)*-2+1 = -3. Anything in [0, 1] becomes 1.
		/// </summary>
		internal double RoundToOdd(double value)
		{
			if (value > 1.0)
			{
				value = System.Math.Ceiling((value - 1.0) * 0.5) * 2.0 + 1.0;
			}
			else if (value < 0.0)
			{
				value = System.Math.Ceiling((value - 1.0) * -0.5) * -2.0 + 1.0;
			}
			else
			{
				value = 1.0;
			}
			return value;
		}

		/// <summary>
		/// Returns total!/(total-picked)!, the count of ordered selections. For example, with total
		/// 5 and picked 2, the product starts at 5 and the loop multiplies by 4, giving 20. Both
		/// arguments are floored and must fit an int. picked above 171, above total, or negative
		/// gives Num; picked 0 gives 1.
		/// </summary>
		internal double SafeCombination(double count, double chosen)
		{
			double value = System.Math.Floor(count);
			int total = (int)value;
			if (total == value)
			{
				value = System.Math.Floor(chosen);
				int picked = (int)value;
				if (picked == value && picked <= 171 && total >= picked)
				{
					if (picked > 0)
					{
						// For total below 171 with more than 12 picks, the result comes from two
						// MathHelper.Factorial values instead of the multiplication loop.
						if (total < 171 && picked > 12)
						{
							return MathHelper.Factorial(total) / MathHelper.Factorial(total - picked);
						}
						double product = total;
						while ((picked = picked - 1) != 0)
						{
							product *= total - picked;
						}
						// An infinite product fails this test and reports Num.
						if (product <= 1.7976931348623157E+308)
						{
							return product;
						}
					}
					else if (picked == 0)
					{
						return 1.0;
					}
				}
			}
			set_Error(ValueError.Num);
			return 0.0;
		}

		internal void PopTwoLevels()
		{
			PopLevels(2);
		}

		/// <summary>
		/// Decrements first so the top saved frame is restored. It must pair with an earlier
		/// PushFrame.
		/// </summary>
		internal void PopFrame()
		{
			callFrames[--frameCount].RestoreTo(ref this);
		}

		internal void PopArgument()
		{
			argCount--;
		}

		internal void PopLevel()
		{
			SlotIndex--;
		}

		internal void PopLevels(int count)
		{
			SlotIndex -= count;
		}

		/// <summary>
		/// Raises to |power| with MathHelper.Power, then inverts for negative powers. 0^0 gives
		/// Num, any other base to the power 0 gives 1, and a negative power of a base whose
		/// positive power is 0 gives Div0. If the positive power is not finite, Math.Pow on the
		/// original arguments is used instead of inverting.
		/// </summary>
		internal double SafePower(double number, double power)
		{
			double result = MathHelper.Power(number, System.Math.Abs(power));
			if (power <= 0.0)
			{
				if (power == 0.0)
				{
					if (number != 0.0)
					{
						return 1.0;
					}
					set_Error(ValueError.Num);
					return 0.0;
				}
				if (result == 0.0)
				{
					set_Error(ValueError.Div0);
					return 0.0;
				}
				result = ((!(System.Math.Abs(result) < 1.7976931348623157E+308)) ? System.Math.Pow(number, power) : (1.0 / result));
			}
			double magnitude = System.Math.Abs(result);
			if (magnitude <= 1.7976931348623157E+308)
			{
				if (magnitude >= 2.2250738585072014E-308)
				{
					return result;
				}
				return 0.0;
			}
			set_Error(ValueError.Num);
			return 0.0;
		}

		internal void PushTwoLevels()
		{
			PushLevels(2);
		}

		/// <summary>
		/// The frame array doubles when full, with a minimum of 64 (0 becomes 64, 64 becomes 128).
		/// After saving the current state, the cursors and flags are reset so the new frame starts
		/// from row and column 0 with clear flags.
		/// </summary>
		internal void PushFrame()
		{
			if (frameCount == frameCapacity)
			{
				CallFrame[] frames = new CallFrame[System.Math.Max(frameCapacity * 2, 64)];
				if (frameCount > 0)
				{
					ArrayUtil.CopyElements(callFrames, frames, frameCount);
				}
				callFrames = frames;
				frameCapacity = frames.Length;
			}
			callFrames[frameCount++].SaveFrom(ref this);
			ParseDepth = 0;
			ColumnCursor = 0;
			IsFinal = false;
			hasPendingFlag = false;
			ignoreCase = false;
			errorSet = false;
		}

		/// <summary>
		/// Grows like PushFrame but with a minimum capacity of 256, copying only the live entries.
		/// </summary>
		internal void PushArgument(FormulaNodes.FormulaNode argument)
		{
			if (argCount == argCapacity)
			{
				FormulaNodes.FormulaNode[] arguments = new FormulaNodes.FormulaNode[System.Math.Max(argCapacity * 2, 256)];
				if (argCount > 0)
				{
					ArrayUtil.CopyElements(Writers, arguments, argCount);
				}
				Writers = arguments;
				argCapacity = arguments.Length;
			}
			Writers[argCount++] = argument;
		}

		/// <summary>
		/// The top argument must be a BooleanNode, or the cast throws; it is replaced by whatever
		/// Select returns.
		/// </summary>
		internal void CloneTopArgument()
		{
			Writers[argCount - 1] = ((FormulaNodes.BooleanNode)Writers[argCount - 1]).Select();
		}

		/// <summary>
		/// Growth is requested as soon as SlotIndex reaches depthLimit, asking for one more than
		/// the current limit.
		/// </summary>
		internal void PushLevel()
		{
			if (++SlotIndex == depthLimit)
			{
				EnsureValueCapacity(depthLimit + 1);
			}
		}

		/// <summary>
		/// Uses &gt;= rather than == because a multi-level jump can skip past the limit.
		/// </summary>
		internal void PushLevels(int count)
		{
			if ((SlotIndex += count) >= depthLimit)
			{
				EnsureValueCapacity(SlotIndex + 1);
			}
		}

		/// <summary>
		/// Multiplies by pi/180 and flushes subnormal results to 0.
		/// </summary>
		internal double DegreesToRadians(double degrees)
		{
			degrees *= 0.017453292519943295;
			if (System.Math.Abs(degrees) >= 2.2250738585072014E-308)
			{
				return degrees;
			}
			return 0.0;
		}

		/// <summary>
		/// Empty text returns unchanged with no error, whatever the count. times must lie in (-1,
		/// 32768) and is truncated, so 2.9 repeats twice and -0.5 clears the text. A count of 1
		/// leaves the text as is. Counts above MaxDimension, or a total length over it, give a
		/// Value error.
		/// </summary>
		internal void RepeatText(ref CharBuffer text, double times)
		{
			int length = text.Length();
			if (length == 0)
			{
				return;
			}
			if (times > -1.0 && times < 32768.0)
			{
				int count = (int)times;
				if (count >= 2 && count <= MaxDimension)
				{
					if (length * count <= MaxDimension)
					{
						if (length == 1)
						{
							text.Append(text.CharAt(0), count - 1);
							return;
						}
						// Reserves the final length once, then appends the first length characters
						// count-1 times: "ab" with count 3 becomes "ababab".
						text.EnsureCapacity(length * count);
						while (--count > 0)
						{
							text.Append(ref text, 0, length);
						}
						return;
					}
				}
				else
				{
					if (count == 1)
					{
						return;
					}
					if (count == 0)
					{
						text.SetLength(0);
						return;
					}
				}
			}
			set_Error(ValueError.Value);
		}

		/// <summary>
		/// Builds a Roman numeral by walking the parallel romanValues and romanSymbols tables from
		/// index 0, always clearing the text first. For each unit it appends as many symbols as the
		/// remaining number allows and subtracts them. Counts of 4 and 9 become subtractive pairs,
		/// and form controls how far the smaller symbol of a pair may move down the table.
		/// </summary>
		internal void AppendRoman(ref CharBuffer text, int number, int form)
		{
			text.SetLength(0);
			for (int i = 0; i < romanValues.Length; i++)
			{
				short unit = romanValues[i];
				char symbol = romanSymbols[i];
				int count = number / unit;
				switch (count)
				{
				case 0:
					continue;
				case 1:
					// At odd indexes a single symbol is skipped when number is at least nine of
					// the next unit, so the subtractive case at the next index can handle it.
					if ((i & 1) != 0 && number >= romanValues[i + 1] * 9)
					{
						continue;
					}
					text.Append(symbol);
					number -= unit;
					continue;
				case 2:
					text.Append(symbol, 2);
					number -= unit + unit;
					continue;
				case 3:
					text.Append(symbol, 3);
					number -= unit * 3;
					continue;
				}
				// Counts of 5 to 8 are written as the symbol one entry earlier followed by count-5
				// copies of this symbol.
				if (count != 4 && count != 9)
				{
					text.Append(romanSymbols[i - 1]);
					text.Append(symbol, count - 5);
					number -= unit * count;
					continue;
				}
				// The larger symbol of the pair comes one entry back for a count of 4 and two
				// entries back for a count of 9.
				int higher = i - 1;
				if (count == 9)
				{
					higher--;
				}
				int steps = 0;
				// Each step, up to form of them, moves the smaller symbol one table entry further
				// down while the pair's value still fits in number. Because i itself advances, the
				// outer loop resumes after the chosen symbol.
				while (steps < form && i + 1 < romanValues.Length && romanValues[higher] - romanValues[i + 1] <= number)
				{
					steps++;
					i++;
				}
				text.Append(romanSymbols[i]);
				text.Append(romanSymbols[higher]);
				number = number + romanValues[i] - romanValues[higher];
			}
		}

		/// <summary>
		/// Rounds value to RoundToInt(exponent) decimal places, to nearest. Exponents at or above
		/// 325 pass the value through MathHelper.Overflow, and exponents at or below -309 return 0.
		/// </summary>
		internal double ScaleByPowerOfTen(double value, double exponent)
		{
			if (exponent > -309.0)
			{
				if (exponent < 325.0)
				{
					int power = RoundToInt(exponent);
					MathHelper.Round(ref value, power, MathHelper.RoundMode.Nearest);
				}
				else
				{
					MathHelper.Overflow(ref value);
				}
				return value;
			}
			return 0.0;
		}

		internal double RoundToDecimals(double value, double digits, MathHelper.RoundMode mode)
		{
			if (digits > -309.0)
			{
				if (digits < 325.0)
				{
					// The cast truncates toward zero, so 2.7 digits round to 2 places.
					MathHelper.Round(ref value, (int)digits, mode);
				}
				return value;
			}
			// Digits below -309 round everything to 0. Only Up mode with a nonzero value
			// reports this as the Num error.
			if (mode == MathHelper.RoundMode.Up && value != 0.0)
			{
				set_Error(ValueError.Num);
			}
			return 0.0;
		}

		internal double Sign(double value)
		{
			if (value > 0.0)
			{
				return 1.0;
			}
			if (value < 0.0)
			{
				return -1.0;
			}
			return 0.0;
		}

		/// <summary>
		/// Outputs the current ignoreCase and stored frame so the caller can restore them. When the
		/// stored frame differs from frameCount, it records frameCount, sets ignoreCase and returns
		/// true.
		/// </summary>
		internal bool CheckFrameChanged(object owner, ref int frame, out bool previousFlag, out int previousFrame)
		{
			previousFlag = ignoreCase;
			previousFrame = frame;
			if (previousFrame != frameCount)
			{
				frame = frameCount;
				ignoreCase = true;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Test-and-set: the first call after errorSet is cleared returns false, and every later
		/// call returns true until errorSet is cleared again.
		/// </summary>
		internal bool TakeFlag()
		{
			bool result = errorSet;
			errorSet = true;
			return result;
		}

		/// <summary>
		/// Text matching neither boolean word sets Value and returns false, so callers must check
		/// the error to tell it from a real false.
		/// </summary>
		internal bool TryGetBool(ref CharBuffer text)
		{
			if (GetWorkbookCalculator().IsTrueText(ref text))
			{
				return true;
			}
			if (GetWorkbookCalculator().IsFalseText(ref text))
			{
				return false;
			}
			set_Error(ValueError.Value);
			return false;
		}

		internal bool TryGetBoolValue(ref InlineString text)
		{
			bool value;
			if (GetWorkbookCalculator().TryParseBoolean(ref text, out value))
			{
				return value;
			}
			set_Error(ValueError.Value);
			return false;
		}

		/// <summary>
		/// The whole text, with surrounding spaces allowed, must parse as a date/time under the
		/// workbook's 1904 setting. Only the whole part is kept, so 45000.75 gives 45000.
		/// </summary>
		internal bool TryGetFloor(ref CharBuffer text, ref double value)
		{
			int format = 0;
			FormulaCursor cursor = new FormulaCursor(GetWorkbookCalculator(), text);
			cursor.SkipSpaces();
			if (cursor.TryParseDateTime(ref value, ref format, Uses1904Dates(), GetEngineColumn()) && cursor.IsAtEndAfterSpaces())
			{
				value = System.Math.Floor(value);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Tries a plain number first, then a date/time, leaving the result in DateSerial.
		/// IsArrayMode is set at entry and cleared only when both parses fail, which also sets
		/// Value.
		/// </summary>
		internal double GetNumericValue(ref CharBuffer text)
		{
			FormulaCursor cursor = new FormulaCursor(GetWorkbookCalculator(), text);
			IsArrayMode = true;
			cursor.SkipSpaces();
			if (cursor.ParseNumberFlags(ref DateSerial, false, false) != FormulaCursor.NumberParseFlags.Invalid)
			{
				return DateSerial;
			}
			int format = 0;
			if (cursor.TryParseDateTime(ref DateSerial, ref format, Uses1904Dates(), GetEngineColumn()) && cursor.IsAtEndAfterSpaces())
			{
				return DateSerial;
			}
			IsArrayMode = false;
			set_Error(ValueError.Value);
			return 0.0;
		}

		/// <summary>
		/// Parses like TryGetFloor but keeps only the fractional part, so 45000.75 gives 0.75.
		/// </summary>
		internal bool TryGetFraction(ref CharBuffer text, ref double value)
		{
			int format = 0;
			FormulaCursor cursor = new FormulaCursor(GetWorkbookCalculator(), text);
			cursor.SkipSpaces();
			if (cursor.TryParseDateTime(ref value, ref format, Uses1904Dates(), GetEngineColumn()) && cursor.IsAtEndAfterSpaces())
			{
				value -= System.Math.Floor(value);
				return true;
			}
			return false;
		}

		internal double NextRandom()
		{
			return identityTable.NextDouble();
		}

		internal void ResetFlags()
		{
			hasPendingFlag = (errorSet = false);
		}

		internal void ClearErrorFlag()
		{
			errorSet = false;
		}

		internal bool HasPendingFlags()
		{
			// True only while both flags are set, which SetFlags does together.
			return errorSet & hasPendingFlag;
		}

		internal void SetFlags()
		{
			hasPendingFlag = (errorSet = true);
		}

		internal void SetError(ValueError value)
		{
			error = value;
		}

		/// <summary>
		/// Writing the pending error into the slot also clears it, so the next result starts
		/// error-free.
		/// </summary>
		internal void WriteResult(ref Worksheet2.ResultSlot slot)
		{
			slot.SetError(Book, error);
			error = ValueError.None;
		}

		internal void WriteResultOrError(ref Worksheet2.ResultSlot slot, ValueError value)
		{
			// The pending error, if any, takes precedence over the supplied value.
			slot.SetError(Book, IsErrorFree() ? value : error);
			error = ValueError.None;
		}

		internal void WriteBoolResult(ref Worksheet2.ResultSlot slot, bool value)
		{
			if (IsErrorFree())
			{
				slot.SetLogical(Book, value);
			}
			else
			{
				WriteResult(ref slot);
			}
		}

		internal void WriteCellResult(ref Worksheet2.ResultSlot slot, ref CharBuffer text)
		{
			if (IsErrorFree())
			{
				slot.SetTextRef(Book, ref text);
			}
			else
			{
				WriteResult(ref slot);
			}
		}

		internal void MarkErrorSet()
		{
			errorSet = true;
		}

		/// <summary>
		/// Returns value unless it is negligible beside other. A finite value is zeroed when it is
		/// subnormal, or when its GetExponent is more than 49 below other's, except when other is 0
		/// or exactly -value. Infinite or NaN values pass through without an error.
		/// </summary>
		internal double SafeAdd(double value, double other)
		{
			double magnitude = System.Math.Abs(value);
			if (magnitude <= 1.7976931348623157E+308)
			{
				if (magnitude >= 2.2250738585072014E-308)
				{
					int otherExponent = MathHelper.GetExponent(ref other);
					if (MathHelper.GetExponent(ref value) - otherExponent >= -49 || other == 0.0 || other == -value)
					{
						return value;
					}
				}
				return 0.0;
			}
			return value;
		}

		internal double SafeSin(double angle)
		{
			if (System.Math.Abs(angle) < MaxFiniteTrigArg)
			{
				angle = System.Math.Sin(angle);
				if (System.Math.Abs(angle) >= 2.2250738585072014E-308)
				{
					return angle;
				}
				return 0.0;
			}
			set_Error(ValueError.Num);
			return 0.0;
		}

		internal double SafeSinh(double value)
		{
			value = System.Math.Sinh(value);
			double magnitude = System.Math.Abs(value);
			if (magnitude <= 1.7976931348623157E+308)
			{
				if (magnitude >= 2.2250738585072014E-308)
				{
					return value;
				}
				return 0.0;
			}
			set_Error(ValueError.Num);
			return 0.0;
		}

		/// <summary>
		/// A finite difference whose exponent falls more than 49 below the minuend's is treated as
		/// cancellation residue and returned as 0, unless either operand is 0. An overflowing
		/// difference sets Num.
		/// </summary>
		internal double SafeSubtract(double minuend, double subtrahend)
		{
			double difference = minuend - subtrahend;
			double magnitude = System.Math.Abs(difference);
			if (magnitude <= 1.7976931348623157E+308)
			{
				if (magnitude >= 2.2250738585072014E-308)
				{
					int minuendExponent = MathHelper.GetExponent(ref minuend);
					if (MathHelper.GetExponent(ref difference) - minuendExponent >= -49 || minuend == 0.0 || subtrahend == 0.0)
					{
						return difference;
					}
				}
			}
			else
			{
				set_Error(ValueError.Num);
			}
			return 0.0;
		}

		/// <summary>
		/// Behaves like SafeSubtract but is static and cannot set an error, so an overflowing or
		/// NaN difference returns NaN for the caller to test.
		/// </summary>
		internal static double SubtractWithTolerance(double minuend, double subtrahend)
		{
			double difference = minuend - subtrahend;
			double magnitude = System.Math.Abs(difference);
			if (magnitude <= 1.7976931348623157E+308)
			{
				if (magnitude >= 2.2250738585072014E-308)
				{
					int minuendExponent = MathHelper.GetExponent(ref minuend);
					if (MathHelper.GetExponent(ref difference) - minuendExponent >= -49 || minuend == 0.0 || subtrahend == 0.0)
					{
						return difference;
					}
				}
				return 0.0;
			}
			return double.NaN;
		}

		internal void FillValues(double[] values, int count)
		{
			// Adds the first count values to runningTotal, starting at index 0.
			runningTotal.AddValues(values, 0, count);
		}

		internal void FillValuesRange(double[] values, int start, int count)
		{
			runningTotal.AddValues(values, start, count);
		}

		internal double SafeTan(double angle)
		{
			// A NaN angle fails the < test as well, so it also reports Num.
			if (System.Math.Abs(angle) < MaxFiniteTrigArg)
			{
				angle = System.Math.Tan(angle);
				if (System.Math.Abs(angle) >= 2.2250738585072014E-308)
				{
					return angle;
				}
				return 0.0;
			}
			set_Error(ValueError.Num);
			return 0.0;
		}

		internal double SafeTanh(double value)
		{
			value = System.Math.Tanh(value);
			double magnitude = System.Math.Abs(value);
			// Tanh of any number lies within [-1, 1], so only a NaN input reaches the error.
			if (magnitude <= 1.0)
			{
				if (magnitude >= 2.2250738585072014E-308)
				{
					return value;
				}
				return 0.0;
			}
			set_Error(ValueError.Num);
			return 0.0;
		}

		/// <summary>
		/// Takes the beta quantile with parameters degrees/2 and 1/2, then returns
		/// sqrt(degrees*(1-x)/x). For example, x = 0.5 with degrees 2 gives sqrt(1)/sqrt(0.5) ≈
		/// 1.414. A non-finite result is reported as 0 only when probability is exactly 1; other
		/// failures report Num.
		/// </summary>
		internal double ComputeFDistributionInverse(double probability, int degrees)
		{
			if (probability >= 0.0 && probability <= 1.0 && degrees > 0)
			{
				double result = BetaDistribution.Quantile(probability, degrees * 0.5, 0.5);
				result = System.Math.Sqrt(degrees - degrees * result) / System.Math.Sqrt(result);
				if (result <= 1.7976931348623157E+308)
				{
					if (result >= 2.2250738585072014E-308)
					{
						return result;
					}
					return 0.0;
				}
				if (probability == 1.0)
				{
					return 0.0;
				}
			}
			set_Error(ValueError.Num);
			return 0.0;
		}

		/// <summary>
		/// Same range handling as RoundToDecimals but rounding Down, and digits at or below -309
		/// return 0 without an error.
		/// </summary>
		internal double RoundToDigits(double value, double digits)
		{
			if (digits > -309.0)
			{
				if (digits < 325.0)
				{
					MathHelper.Round(ref value, (int)digits, MathHelper.RoundMode.Down);
				}
				return value;
			}
			return 0.0;
		}

		/// <summary>
		/// Calls PopFrame, so a frame must already have been pushed.
		/// </summary>
		internal void ResetState()
		{
			evalCursor.method_2();
			PopFrame();
		}

		internal double ClampTinyToZero(double value)
		{
			// Written as a negated < so NaN, which fails every comparison, is returned unchanged
			// instead of being zeroed.
			if (!(System.Math.Abs(value) < 2.2250738585072014E-308))
			{
				return value;
			}
			return 0.0;
		}

		[SpecialName]
		internal bool IsLocked()
		{
			return IsSuspended;
		}

		internal void EmitPrologue()
		{
			// Writes the kind token followed by four zero bytes.
			TokenWriter.WriteKind(FormulaNodes.ArgumentTypes.FunctionKind.ReferenceError);
			TokenWriter.WriteZeros(4);
		}

		internal void EmitConstant(FormulaNodes.ArrayFormulaBlock block)
		{
			// Places the block between the kind token and the four trailing zeros.
			TokenWriter.WriteKind(FormulaNodes.ArgumentTypes.FunctionKind.ReferenceError3D);
			TokenWriter.method_4(block);
			TokenWriter.WriteZeros(4);
		}

		internal bool FitsSmallRange()
		{
			// Both limits must hold, so RowEnd 70000 gives false whatever ColumnEnd is.
			if (RowEnd <= 65535)
			{
				return ColumnEnd <= 255;
			}
			return false;
		}

		/// <summary>
		/// Evaluates consecutive result slots until the workbook becomes dirty, then returns true.
		/// Each pass evaluates one slot, advances along its run in the bounds table, and switches
		/// to nextRunCursor when the run ends or stops being contiguous. It returns false when no
		/// following run can be taken.
		/// </summary>
		private bool RunCursorLoop()
		{
			RunStore.RunBounds[] bounds = GetStyleTable();
			int index = evalCursor.method_13();
			while (!IsWorkbookDirty())
			{
				Worksheet2.ResultSlot[] slots = evalCursor.method_50();
				int slot = evalCursor.method_53();
				// The slot carries its dirty flag only while ReadCoordinate runs.
				slots[slot].SetDirtyFlag();
				bounds[index].method_37().ReadCoordinate(ref this, ref slots[slot]);
				slots[slot].ClearDirtyFlag();
				index = slots[slot].GetNodeIndex();
				// The table is fetched again after the evaluation, so later indexing uses the
				// array GetStyleTable returns now rather than the one read earlier.
				bounds = GetStyleTable();
				bounds[index].method_21(RowBase());
				if (!nextRunCursor.method_45())
				{
					nextRunCursor.method_57();
				}
				// Continuing in place needs the current run to have rows left and nextRunCursor to
				// sit on the very next row in the same row block; otherwise the chained bounds
				// entry from method_26 is tried.
				if (RowBase() >= bounds[index].lastRow || RowBase() + 1 != nextRunCursor.method_55() || evalCursor.method_54() != nextRunCursor.method_54())
				{
					int next = bounds[index].method_26();
					index = next;
					// The chained entry is adopted only when it starts exactly at nextRunCursor's
					// row and block; otherwise control jumps to nextRunCursor's own run, unless
					// method_45 ends the loop.
					if (next != 0 && bounds[index].firstRow == nextRunCursor.method_55() && bounds[index].rowBlocks == nextRunCursor.method_54())
					{
						evalCursor = nextRunCursor;
						currentRow = (ColumnSeed = evalCursor.method_58());
						activeSheet = evalCursor.method_76();
					}
					else
					{
						if (nextRunCursor.method_45())
						{
							return false;
						}
						evalCursor = nextRunCursor;
						currentRow = (ColumnSeed = evalCursor.method_58());
						activeSheet = evalCursor.method_76();
						index = evalCursor.method_13();
						currentReference = bounds[index].method_35();
					}
				}
				else
				{
					evalCursor.method_80();
				}
				lastRowIndex = (RowSeed = evalCursor.method_55());
				nextRunCursor.method_21(nextRunCursor.method_13());
			}
			return true;
		}
	}
}
