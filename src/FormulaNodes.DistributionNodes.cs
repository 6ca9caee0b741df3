/*
 * Formula nodes for a conditional average over a range, a beta-style distribution and its inverse,
 * and several fixed-arity numeric functions, each able to write its result through several
 * evaluation entry points. BindTo and ReadDouble compute a scalar from argument nodes,
 * ReadCoordinate stores it into a worksheet result slot, and StoreError recomputes it from
 * argument values already placed in consecutive evaluation slots. Emit binds directly unless the
 * node is inline or evaluation is recursive. Otherwise it pushes one slot level per argument and,
 * when an argument yields an array, evaluates over the slots and copies the combined result. Every
 * Emit that passes its count check pops back to the slot index it recorded and restores the flag
 * it took from the evaluation state.
 */
using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	internal partial class ChoiceNode : ValueNodeBase2
	{
		/// <summary>
		/// Evaluates the node into a fresh slot level and converts the result by its kind; the
		/// level is popped after the switch, so the scratch writer is only valid inside this
		/// method.
		/// </summary>
		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			state.PushLevel();
			ResultWriter result = state.CurrentNode2();
			BindTo(ref state, result);
			// Only number, name, boolean and error kinds are carried over; every other kind
			// becomes a #VALUE! result rather than being passed through.
			switch (result.GetKind())
			{
			default:
				state.WriteResultOrError(ref slot, ValueError.Value);
				break;
			case ArgumentKind.Number2:
				slot.StoreCheckedNumber(ref state, result.method_14());
				break;
			case ArgumentKind.Name2:
				state.WriteCellResult(ref slot, ref result.struct98_0);
				break;
			case ArgumentKind.Boolean:
				state.WriteBoolResult(ref slot, result.method_12());
				break;
			case ArgumentKind.ErrorValue:
				state.WriteResultOrError(ref slot, result.method_0());
				break;
			}
			state.PopLevel();
		}

		/// <summary>
		/// Accepts 3 to 255 arguments and evaluates them through the shared IFS-style evaluator in
		/// average mode; a failed count check leaves its error in state, which is then written to
		/// the result.
		/// </summary>
		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (CheckCountRange(ref state, 3, 255))
			{
				EvaluateIfs(ref state, result, ValueNodeBase2.ValueMode.Average);
			}
			else
			{
				result.method_42(ref state, state.get_Error());
			}
		}

		/// <summary>
		/// Only even, nonzero indices qualify: index 2 and 4 return true, while 0, 1 and 3 return
		/// false.
		/// </summary>
		internal override bool AcceptsArgumentIndex(int index)
		{
			return (index & 1) == 0 && index != 0;
		}
	}

	/// <summary>
	/// Averages the cells of an optional average range whose matching cells in the first range
	/// satisfy a criterion; with two arguments, averageRange stays null and the first range
	/// supplies both the tests and the values.
	/// </summary>
	internal sealed class AverageRangeNode : ArgumentCheckedFunctionBase
	{
		internal AverageRangeNode(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent)
		{
		}

		/// <summary>
		/// Argument 0 is the tested range, argument 1 the criterion and argument 2 the optional
		/// average range; the criterion and the average range each get their own pushed slot level,
		/// which are released together at the end.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (CheckCountRange(ref state, 2, 3))
			{
				arguments[0].BindTo(ref state, result);
				result.Prepare(ref state);
				if (state.IsErrorFree())
				{
					state.PushLevel();
					ResultWriter criteria = state.CurrentNode2();
					arguments[1].BindTo(ref state, criteria);
					// A criterion that evaluates to an error is not fatal: the error is stored in
					// the criterion writer and cleared from state, so matching continues against
					// that error value.
					criteria.ApplyValueTo(ref state);
					if (state.HasError())
					{
						criteria.method_1(state.get_Error());
						state.ClearError();
					}
					// Stays null when only two arguments are given, which AverageOverRange reads
					// as averaging the tested range itself.
					ResultWriter averageRange = null;
					if (ArgumentCount() == 3)
					{
						state.PushLevel();
						averageRange = state.CurrentNode2();
						arguments[2].BindTo(ref state, averageRange);
						averageRange.Prepare(ref state);
					}
					if (state.IsErrorFree())
					{
						// The result writer is passed both as the tested range and as the sink, so
						// the range it was bound to is read before the average overwrites it.
						AverageOverRange(ref state, result, criteria, averageRange, result);
					}
					// One level was pushed for the criterion and one more for a third argument:
					// two arguments pop 1 level, three pop 2.
					state.PopLevels(ArgumentCount() - 1);
					return;
				}
			}
			else
			{
				result.method_42(ref state, state.get_Error());
			}
		}

		/// <summary>
		/// Reads the already evaluated arguments from consecutive slots: slotIndex holds the range,
		/// slotIndex + 1 the criterion and slotIndex + 2 the optional average range.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState state, int slotIndex, ResultSink sink)
		{
			if (CheckCountRange(ref state, 2, 3))
			{
				ResultWriter range = state.get_Slots()[slotIndex];
				ResultWriter criteria = state.get_Slots()[slotIndex + 1];
				range.Prepare(ref state);
				if (state.IsErrorFree())
				{
					// As in BindTo, an error from the criterion is cleared so the average still
					// runs; here the error is not copied into the criterion slot first.
					criteria.ApplyValueTo(ref state);
					if (state.HasError())
					{
						state.ClearError();
					}
					ResultWriter averageRange = null;
					if (ArgumentCount() == 3)
					{
						averageRange = state.get_Slots()[slotIndex + 2];
						averageRange.Prepare(ref state);
					}
					if (state.IsErrorFree())
					{
						AverageOverRange(ref state, range, criteria, averageRange, sink);
					}
					else
					{
						sink.method_1(state.get_Error());
					}
				}
			}
		}

		/// <summary>
		/// The inline or recursive path evaluates each argument into its own slot so that an
		/// array-valued criterion can be expanded; otherwise the scalar BindTo path is enough.
		/// </summary>
		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (!IsInline() && !state.get_IsRecursive())
			{
				BindTo(ref state, result);
				return;
			}
			if (CheckCountRange(ref state, 2, 3))
			{
				// The value taken here is written back through set_IsIterating on every path
				// below, including the early return when the range argument fails.
				bool savedFlag = state.TakeFlag();
				int startSlot = state.get_SlotIndex();
				state.PushLevel();
				ResultWriter range = state.CurrentNode2();
				arguments[0].BindTo(ref state, range);
				range.Prepare(ref state);
				if (state.HasError())
				{
					state.PopLevel();
					result.method_1(state.get_Error());
					state.set_IsIterating(savedFlag);
					return;
				}
				state.PushLevel();
				ResultWriter criteria = state.CurrentNode2();
				FormulaNode criteriaNode = arguments[1];
				// Numeric criterion nodes are emitted so they can themselves produce arrays; other
				// nodes are only bound.
				if (criteriaNode.ReturnsNumber())
				{
					criteriaNode.Emit(ref state, criteria);
				}
				else
				{
					criteriaNode.BindTo(ref state, criteria);
				}
				// Only the criterion is tested for array results, matching AcceptsArgumentIndex,
				// which accepts index 1 alone.
				bool isArray = method_58(ref state, arguments[1], criteria);
				// A criterion error is kept as a value in its slot and cleared, so it does not
				// stop the average-range argument from being evaluated.
				if (state.HasError())
				{
					criteria.method_1(state.get_Error());
					state.ClearError();
				}
				if (ArgumentCount() == 3)
				{
					state.PushLevel();
					ResultWriter averageRange = state.CurrentNode2();
					arguments[2].BindTo(ref state, averageRange);
					averageRange.Prepare(ref state);
				}
				if (state.IsErrorFree())
				{
					if (isArray)
					{
						// With an array criterion the function is applied per element over the
						// slots starting after the recorded index, and the combined result is
						// copied from the first of them.
						EvaluateRangeArgs(ref state, startSlot + 1);
						result.CopyFrom(ref state, state.get_Slots()[startSlot + 1], false);
					}
					else
					{
						BindTo(ref state, result);
					}
				}
				else
				{
					result.method_1(state.get_Error());
				}
				// Pops however many levels were pushed since startSlot, two or three depending on
				// the argument count, so the slot stack returns to where it started.
				state.PopLevels(state.get_SlotIndex() - startSlot);
				state.set_IsIterating(savedFlag);
				return;
			}
			result.method_1(state.get_Error());
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, ReadDouble(ref state));
		}

		/// <summary>
		/// Evaluates into a temporary level and returns its numeric value; any error stays in state
		/// for the caller to see.
		/// </summary>
		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			state.PushLevel();
			ResultWriter result = state.CurrentNode2();
			BindTo(ref state, result);
			state.PopLevel();
			return result.NumericValue;
		}

		/// <summary>
		/// Feeds this node's average into the shared running total; AverageOverRange restores the
		/// caller's running total before returning, so the enclosing accumulation is not disturbed
		/// by the inner scan.
		/// </summary>
		internal override void StoreNumber(ref CalcEngine.EvalState state)
		{
			state.runningTotal.method_2(ReadDouble(ref state));
		}

		/// <summary>
		/// Only the criterion argument may expand an array; the range arguments are always taken as
		/// references.
		/// </summary>
		internal override bool AcceptsArgumentIndex(int index)
		{
			return index == 1;
		}

		/// <summary>
		/// Scans the tested range column by column, lets the visitor test each cell against the
		/// criterion and accumulate matching values in state.runningTotal, then writes total
		/// divided by visit count to the sink.
		/// </summary>
		private void AverageOverRange(ref CalcEngine.EvalState state, ResultWriter range, ResultWriter criteria, ResultWriter averageRange, ResultSink sink)
		{
			// The running total is shared state, so the caller's value is saved here and restored
			// at the end of the method even when the average fails.
			CalcEngine.EvalState.RunningTotal savedTotal = state.runningTotal;
			state.runningTotal.Reset();
			// The sizes come from the tested range; the average range contributes only its
			// top-left corner and is read with these same dimensions.
			int rowCount = range.EndRow - range.FirstRow + 1;
			int columnCount = range.ColEnd - range.ColStart + 1;
			if (averageRange != null)
			{
				// Clips the size so the average range cannot run past the sheet: with FirstRow
				// three rows below RowBoundary and a 10-row tested range, rowCount becomes 3.
				if (averageRange.FirstRow + rowCount > SpreadsheetLimits.RowBoundary)
				{
					rowCount = SpreadsheetLimits.RowBoundary - averageRange.FirstRow;
				}
				if (averageRange.ColStart + columnCount > SpreadsheetLimits.ColumnBoundary)
				{
					columnCount = SpreadsheetLimits.ColumnBoundary - averageRange.ColStart;
				}
			}
			if (state.IsErrorFree())
			{
				CalcEngine.RangeVisitor visitor;
				visitor = default(CalcEngine.RangeVisitor);
				// Criteria are compiled with wildcard comparison enabled before the visitor is
				// bound to the tested and average ranges.
				visitor.Criteria.Prepare(ref state, criteria, false, CalculationSettings.CompareMode.Wildcards);
				visitor.Init(range, averageRange, false, true);
				int cellCount = range.CountRectangleCells();
				if (cellCount != 0 && !visitor.Criteria.IsCompiled)
				{
					columnCount -= cellCount;
					if (averageRange != null)
					{
						int firstColumn = averageRange.ColStart;
						int usedColumns = averageRange.ColEnd - firstColumn + 1;
						if (usedColumns > columnCount)
						{
							usedColumns = columnCount;
						}
						usedColumns -= averageRange.GetOwner().CountCells(averageRange.FirstRow, firstColumn, averageRange.EndRow, firstColumn + usedColumns - 1);
						if (usedColumns < columnCount)
						{
							columnCount = usedColumns;
						}
					}
				}
				// The row span of the tested range is stored in state for the column-run scans
				// below; visitor.Depth then acts as the column offset from ColStart.
				state.ReferenceDepth = range.FirstRow;
				state.RowEnd = range.EndRow;
				visitor.Depth = 0;
				// Each iteration hands one column's runs to the visitor, which applies the
				// criterion to the rows set above.
				while (visitor.Depth < columnCount)
				{
					range.GetOwner().GetColumnRuns(range.ColStart + visitor.Depth).ApplyFilterResults(ref state, ref visitor);
					visitor.Depth += 1;
				}
				// Example: three matching cells holding 2, 4 and 9 give a total of 15 and 3
				// visits, so the average is 5.
				if (visitor.Visits > 0.0)
				{
					sink.SetNumber(state.runningTotal.GetResult(ref state) / visitor.Visits);
				}
				else
				{
					// No matching cell means nothing to divide by, so the result is #DIV/0!
					// instead of a NaN or infinity.
					state.set_Error(ValueError.Div0);
					sink.method_1(state.get_Error());
				}
			}
			state.runningTotal = savedTotal;
		}
	}

	/// <summary>
	/// Computes a beta-based distribution value from x, alpha, beta, a cumulative flag and an
	/// optional lower and upper bound that default to 0 and 1.
	/// </summary>
	internal class DistributionNode : ArgumentCheckedFunctionBase
	{
		internal DistributionNode(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent)
		{
		}

		internal override bool ReturnsArray2()
		{
			return true;
		}

		/// <summary>
		/// Errors raised inside ReadDouble stay in state; the writer only receives the numeric
		/// value, which is 0 on failure.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			result.SetNumber(ReadDouble(ref state));
		}

		/// <summary>
		/// Slot i holds argument i; the fourth slot is read as a boolean and the optional bounds
		/// fall back to 0 and 1 when fewer arguments were given.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState state, int slotIndex, ResultSink sink)
		{
			if (CheckCountRange(ref state, 4, 6))
			{
				sink.SetNumber(ComputeDistribution(ref state, GetContextValue(ref state, state.get_Slots()[slotIndex]), GetContextValue(ref state, state.get_Slots()[slotIndex + 1]), GetContextValue(ref state, state.get_Slots()[slotIndex + 2]), HasContextValue(ref state, state.get_Slots()[slotIndex + 3]), (ArgumentCount() > 4) ? GetContextValue(ref state, state.get_Slots()[slotIndex + 4]) : 0.0, (ArgumentCount() > 5) ? GetContextValue(ref state, state.get_Slots()[slotIndex + 5]) : 1.0));
			}
		}

		/// <summary>
		/// Same slot-per-argument pattern as the other numeric nodes: any argument that yields an
		/// array switches to element-wise evaluation over the pushed slots.
		/// </summary>
		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (!IsInline() && !state.get_IsRecursive())
			{
				BindTo(ref state, result);
				return;
			}
			if (CheckCountRange(ref state, 4, 6))
			{
				bool savedFlag = state.TakeFlag();
				int startSlot = state.get_SlotIndex();
				bool hasArray = false;
				// One level is pushed per argument, so after the loop the slot index has grown by
				// ArgumentCount(), which is what PopLevels later undoes.
				for (int i = 0; i < ArgumentCount(); i++)
				{
					state.PushLevel();
					ResultWriter argumentResult = state.CurrentNode2();
					FormulaNode argument = arguments[i];
					if (argument.ReturnsNumber())
					{
						argument.Emit(ref state, argumentResult);
					}
					else
					{
						argument.BindTo(ref state, argumentResult);
					}
					// Every index is accepted here, so an array in any of the four to six
					// arguments triggers the array path.
					if (AcceptsArgumentIndex(i) && method_58(ref state, argument, argumentResult))
					{
						hasArray = true;
					}
				}
				if (state.IsErrorFree())
				{
					if (hasArray)
					{
						EvaluateRangeArgs(ref state, startSlot + 1);
						result.CopyFrom(ref state, state.get_Slots()[startSlot + 1], false);
					}
					else
					{
						BindTo(ref state, result);
					}
				}
				else
				{
					result.method_1(state.get_Error());
				}
				// Restores the slot stack and the flag on both the success and the error branch.
				state.PopLevels(state.get_SlotIndex() - startSlot);
				state.set_IsIterating(savedFlag);
				return;
			}
			result.method_42(ref state, state.get_Error());
		}

		/// <summary>
		/// Any argument position may carry an array result for this node.
		/// </summary>
		internal override bool AcceptsArgumentIndex(int index)
		{
			return true;
		}

		/// <summary>
		/// Arguments are evaluated left to right with the same defaults as StoreError; when the
		/// count check fails, the error it left in state is written to the slot.
		/// </summary>
		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (CheckCountRange(ref state, 4, 6))
			{
				slot.StoreNumberValue(ref state, ComputeDistribution(ref state, EvaluateNumber(ref state, arguments[0]), EvaluateNumber(ref state, arguments[1]), EvaluateNumber(ref state, arguments[2]), EvaluateBoolean(ref state, arguments[3]), (ArgumentCount() > 4) ? EvaluateNumber(ref state, arguments[4]) : 0.0, (ArgumentCount() > 5) ? EvaluateNumber(ref state, arguments[5]) : 1.0));
				return;
			}
			state.WriteResult(ref slot);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (CheckCountRange(ref state, 4, 6))
			{
				return ComputeDistribution(ref state, EvaluateNumber(ref state, arguments[0]), EvaluateNumber(ref state, arguments[1]), EvaluateNumber(ref state, arguments[2]), EvaluateBoolean(ref state, arguments[3]), (ArgumentCount() > 4) ? EvaluateNumber(ref state, arguments[4]) : 0.0, (ArgumentCount() > 5) ? EvaluateNumber(ref state, arguments[5]) : 1.0);
			}
			return 0.0;
		}

		/// <summary>
		/// Rejects non-positive alpha or beta and bounds where upper does not exceed lower,
		/// rescales x into the unit interval, evaluates the density or the cumulative value, and
		/// flushes tiny magnitudes to zero.
		/// </summary>
		private double ComputeDistribution(ref CalcEngine.EvalState state, double x, double alpha, double beta, bool cumulative, double lower, double upper)
		{
			// The bound check only applies when bounds were given: with four arguments the
			// defaults 0 and 1 are never compared.
			if (alpha > 0.0 && !(beta <= 0.0) && (ArgumentCount() == 4 || upper > lower))
			{
				// Rescales x onto the unit interval: x = 5 with lower 0 and upper 10 becomes 0.5;
				// with four arguments x must already lie in [0, 1].
				if (ArgumentCount() != 4)
				{
					x = (x - lower) / (upper - lower);
				}
				// Values outside the bounds after rescaling fall through to the #NUM! error below.
				if (x >= 0.0 && x <= 1.0)
				{
					double value = cumulative ? BetaDistribution.Cdf(x, alpha, beta) : BetaDistribution.Pdf(x, alpha, beta, lower, upper);
					// The density call still receives lower and upper even though x has been
					// rescaled, while the cumulative call receives only the rescaled x.
					double magnitude = Math.Abs(value);
					// Excludes infinities, and NaN too, because any comparison with NaN is false;
					// both end in #NUM!.
					if (magnitude <= double.MaxValue)
					{
						// 2.2250738585072014E-308 is the smallest normal double, so subnormal
						// results are returned as 0 rather than as tiny values.
						if (magnitude >= 2.2250738585072014E-308)
						{
							return value;
						}
						return 0.0;
					}
				}
			}
			state.set_Error(ValueError.Num);
			return 0.0;
		}
	}

	/// <summary>
	/// Inverse of the distribution above: maps a probability in [0, 1] back to a value between the
	/// optional lower and upper bounds, which default to 0 and 1.
	/// </summary>
	internal class InverseDistributionNode : ArgumentCheckedFunctionBase
	{
		internal InverseDistributionNode(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent)
		{
		}

		internal override bool ReturnsArray2()
		{
			return true;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			result.SetNumber(ReadDouble(ref state));
		}

		/// <summary>
		/// The optional bounds use GetContextValueFallback with the same defaults, so a present but
		/// unusable bound argument still falls back to 0 or 1.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState state, int slotIndex, ResultSink sink)
		{
			if (CheckCountRange(ref state, 3, 5))
			{
				sink.SetNumber(ComputeInverse(ref state, GetContextValue(ref state, state.get_Slots()[slotIndex]), GetContextValue(ref state, state.get_Slots()[slotIndex + 1]), GetContextValue(ref state, state.get_Slots()[slotIndex + 2]), (ArgumentCount() > 3) ? GetContextValueFallback(ref state, state.get_Slots()[slotIndex + 3], 0.0) : 0.0, (ArgumentCount() > 4) ? GetContextValueFallback(ref state, state.get_Slots()[slotIndex + 4], 1.0) : 1.0));
			}
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (!IsInline() && !state.get_IsRecursive())
			{
				BindTo(ref state, result);
				return;
			}
			if (CheckCountRange(ref state, 3, 5))
			{
				bool savedFlag = state.TakeFlag();
				int startSlot = state.get_SlotIndex();
				bool hasArray = false;
				for (int i = 0; i < ArgumentCount(); i++)
				{
					state.PushLevel();
					ResultWriter argumentResult = state.CurrentNode2();
					FormulaNode argument = arguments[i];
					if (argument.ReturnsNumber())
					{
						argument.Emit(ref state, argumentResult);
					}
					else
					{
						argument.BindTo(ref state, argumentResult);
					}
					if (AcceptsArgumentIndex(i) && method_58(ref state, argument, argumentResult))
					{
						hasArray = true;
					}
				}
				if (state.IsErrorFree())
				{
					if (hasArray)
					{
						EvaluateRangeArgs(ref state, startSlot + 1);
						result.CopyFrom(ref state, state.get_Slots()[startSlot + 1], false);
					}
					else
					{
						BindTo(ref state, result);
					}
				}
				else
				{
					result.method_1(state.get_Error());
				}
				state.PopLevels(state.get_SlotIndex() - startSlot);
				state.set_IsIterating(savedFlag);
				return;
			}
			result.method_42(ref state, state.get_Error());
		}

		internal override bool AcceptsArgumentIndex(int index)
		{
			return true;
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (CheckCountRange(ref state, 3, 5))
			{
				slot.StoreNumberValue(ref state, ComputeInverse(ref state, EvaluateNumber(ref state, arguments[0]), EvaluateNumber(ref state, arguments[1]), EvaluateNumber(ref state, arguments[2]), (ArgumentCount() > 3) ? EvaluateNumberWithDefault(ref state, arguments[3], 0.0) : 0.0, (ArgumentCount() > 4) ? EvaluateNumberWithDefault(ref state, arguments[4], 1.0) : 1.0));
				return;
			}
			state.WriteResult(ref slot);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (CheckCountRange(ref state, 3, 5))
			{
				return ComputeInverse(ref state, EvaluateNumber(ref state, arguments[0]), EvaluateNumber(ref state, arguments[1]), EvaluateNumber(ref state, arguments[2]), (ArgumentCount() > 3) ? EvaluateNumberWithDefault(ref state, arguments[3], 0.0) : 0.0, (ArgumentCount() > 4) ? EvaluateNumberWithDefault(ref state, arguments[4], 1.0) : 1.0);
			}
			return 0.0;
		}

		/// <summary>
		/// Validates the parameters, takes the quantile on the unit interval and scales it back
		/// into [lower, upper], applying the same overflow and subnormal handling as the forward
		/// function.
		/// </summary>
		private double ComputeInverse(ref CalcEngine.EvalState state, double probability, double alpha, double beta, double lower, double upper)
		{
			// The bound test is written as !(upper <= lower), so a NaN bound passes here; the NaN
			// result then fails the magnitude test and still ends in #NUM!.
			if (alpha > 0.0 && !(beta <= 0.0) && (ArgumentCount() == 3 || !(upper <= lower)) && probability >= 0.0 && probability <= 1.0)
			{
				// Example: a unit quantile of 0.3 with lower 2 and upper 12 gives 0.3 * 10 + 2 =
				// 5; with three arguments the value is the quantile itself.
				double value = BetaDistribution.Quantile(probability, alpha, beta) * (upper - lower) + lower;
				double magnitude = Math.Abs(value);
				if (magnitude <= double.MaxValue)
				{
					if (magnitude >= 2.2250738585072014E-308)
					{
						return value;
					}
					return 0.0;
				}
			}
			state.set_Error(ValueError.Num);
			return 0.0;
		}
	}

	/// <summary>
	/// Fixed four-argument node: the first two arguments are read as counts, the third as a number
	/// and the fourth as a boolean, then passed to FourArgumentFunction.ComputeDistribution.
	/// </summary>
	internal class FourArgumentNode : ArgumentCheckedFunctionBase
	{
		internal FourArgumentNode(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent)
		{
		}

		internal override bool ReturnsArray2()
		{
			return true;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			result.SetNumber(ReadDouble(ref state));
		}

		/// <summary>
		/// The first two slots are read through CountCells, matching EvaluateCount on the direct
		/// path, so both paths feed the same kinds of values.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState state, int slotIndex, ResultSink sink)
		{
			if (CheckExactCount(ref state, 4))
			{
				sink.SetNumber(FourArgumentFunction.ComputeDistribution(ref state, CountCells(ref state, state.get_Slots()[slotIndex]), CountCells(ref state, state.get_Slots()[slotIndex + 1]), GetContextValue(ref state, state.get_Slots()[slotIndex + 2]), HasContextValue(ref state, state.get_Slots()[slotIndex + 3])));
			}
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (!IsInline() && !state.get_IsRecursive())
			{
				BindTo(ref state, result);
				return;
			}
			if (CheckExactCount(ref state, 4))
			{
				bool savedFlag = state.TakeFlag();
				int startSlot = state.get_SlotIndex();
				bool hasArray = false;
				for (int i = 0; i < ArgumentCount(); i++)
				{
					state.PushLevel();
					ResultWriter argumentResult = state.CurrentNode2();
					FormulaNode argument = arguments[i];
					if (argument.ReturnsNumber())
					{
						argument.Emit(ref state, argumentResult);
					}
					else
					{
						argument.BindTo(ref state, argumentResult);
					}
					// Unlike the sibling classes, every argument is tested for an array result
					// without consulting AcceptsArgumentIndex.
					if (method_58(ref state, argument, argumentResult))
					{
						hasArray = true;
					}
				}
				if (state.IsErrorFree())
				{
					if (hasArray)
					{
						EvaluateRangeArgs(ref state, startSlot + 1);
						result.CopyFrom(ref state, state.get_Slots()[startSlot + 1], false);
					}
					else
					{
						BindTo(ref state, result);
					}
				}
				else
				{
					result.method_1(state.get_Error());
				}
				state.PopLevels(state.get_SlotIndex() - startSlot);
				state.set_IsIterating(savedFlag);
				return;
			}
			result.method_42(ref state, state.get_Error());
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (CheckExactCount(ref state, 4))
			{
				slot.StoreNumberValue(ref state, FourArgumentFunction.ComputeDistribution(ref state, EvaluateCount(ref state, arguments[0]), EvaluateCount(ref state, arguments[1]), EvaluateNumber(ref state, arguments[2]), EvaluateBoolean(ref state, arguments[3])));
				return;
			}
			state.WriteResult(ref slot);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (CheckExactCount(ref state, 4))
			{
				return FourArgumentFunction.ComputeDistribution(ref state, EvaluateCount(ref state, arguments[0]), EvaluateCount(ref state, arguments[1]), EvaluateNumber(ref state, arguments[2]), EvaluateBoolean(ref state, arguments[3]));
			}
			return 0.0;
		}
	}

	/// <summary>
	/// Fixed three-argument node whose first argument is read as a count and the other two as
	/// numbers, all passed to MathHelpers.ComputeChecked.
	/// </summary>
	internal class ThreeArgumentNode : ArgumentCheckedFunctionBase
	{
		internal ThreeArgumentNode(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent)
		{
		}

		internal override bool ReturnsArray2()
		{
			return true;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			result.SetNumber(ReadDouble(ref state));
		}

		/// <summary>
		/// Slot slotIndex is read as a count and the next two slots as plain values, mirroring the
		/// order used by ReadDouble.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState state, int slotIndex, ResultSink sink)
		{
			if (CheckExactCount(ref state, 3))
			{
				sink.SetNumber(MathHelpers.ComputeChecked(ref state, CountCells(ref state, state.get_Slots()[slotIndex]), GetContextValue(ref state, state.get_Slots()[slotIndex + 1]), GetContextValue(ref state, state.get_Slots()[slotIndex + 2])));
			}
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (!IsInline() && !state.get_IsRecursive())
			{
				BindTo(ref state, result);
				return;
			}
			if (CheckExactCount(ref state, 3))
			{
				bool savedFlag = state.TakeFlag();
				int startSlot = state.get_SlotIndex();
				bool hasArray = false;
				for (int i = 0; i < ArgumentCount(); i++)
				{
					state.PushLevel();
					ResultWriter argumentResult = state.CurrentNode2();
					FormulaNode argument = arguments[i];
					if (argument.ReturnsNumber())
					{
						argument.Emit(ref state, argumentResult);
					}
					else
					{
						argument.BindTo(ref state, argumentResult);
					}
					if (AcceptsArgumentIndex(i) && method_58(ref state, argument, argumentResult))
					{
						hasArray = true;
					}
				}
				if (state.IsErrorFree())
				{
					if (hasArray)
					{
						EvaluateRangeArgs(ref state, startSlot + 1);
						result.CopyFrom(ref state, state.get_Slots()[startSlot + 1], false);
					}
					else
					{
						BindTo(ref state, result);
					}
				}
				else
				{
					result.method_1(state.get_Error());
				}
				state.PopLevels(state.get_SlotIndex() - startSlot);
				state.set_IsIterating(savedFlag);
				return;
			}
			result.method_42(ref state, state.get_Error());
		}

		internal override bool AcceptsArgumentIndex(int index)
		{
			return true;
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (CheckExactCount(ref state, 3))
			{
				slot.StoreNumberValue(ref state, MathHelpers.ComputeChecked(ref state, EvaluateCount(ref state, arguments[0]), EvaluateNumber(ref state, arguments[1]), EvaluateNumber(ref state, arguments[2])));
				return;
			}
			state.WriteResult(ref slot);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (CheckExactCount(ref state, 3))
			{
				return MathHelpers.ComputeChecked(ref state, EvaluateCount(ref state, arguments[0]), EvaluateNumber(ref state, arguments[1]), EvaluateNumber(ref state, arguments[2]));
			}
			return 0.0;
		}
	}

	/// <summary>
	/// Three-argument node in which the boolean third argument chooses between PowerAlt and
	/// ChiSquareDensity, each applied to the first argument and the second converted by
	/// ToLongChecked.
	/// </summary>
	internal class FlaggedPairNode : ArgumentCheckedFunctionBase
	{
		internal FlaggedPairNode(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent)
		{
		}

		internal override bool ReturnsArray2()
		{
			return true;
		}

		/// <summary>
		/// When the count check fails nothing is written to the result; the error stays in state
		/// for the caller.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (CheckExactCount(ref state, 3))
			{
				// The boolean is evaluated first, so only the selected branch evaluates the two
				// numeric arguments.
				if (EvaluateBoolean(ref state, arguments[2]))
				{
					result.SetNumber(state.PowerAlt(EvaluateNumber(ref state, arguments[0]), state.ToLongChecked(EvaluateNumber(ref state, arguments[1]))));
					return;
				}
				result.SetNumber(state.ChiSquareDensity(EvaluateNumber(ref state, arguments[0]), state.ToLongChecked(EvaluateNumber(ref state, arguments[1]))));
			}
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (!IsInline() && !state.get_IsRecursive())
			{
				BindTo(ref state, result);
				return;
			}
			if (CheckExactCount(ref state, 3))
			{
				bool savedFlag = state.TakeFlag();
				int startSlot = state.get_SlotIndex();
				bool hasArray = false;
				for (int i = 0; i < ArgumentCount(); i++)
				{
					state.PushLevel();
					ResultWriter argumentResult = state.CurrentNode2();
					FormulaNode argument = arguments[i];
					if (argument.ReturnsNumber())
					{
						argument.Emit(ref state, argumentResult);
					}
					else
					{
						argument.BindTo(ref state, argumentResult);
					}
					if (AcceptsArgumentIndex(i) && method_58(ref state, argument, argumentResult))
					{
						hasArray = true;
					}
				}
				if (state.IsErrorFree())
				{
					if (hasArray)
					{
						EvaluateRangeArgs(ref state, startSlot + 1);
						result.CopyFrom(ref state, state.get_Slots()[startSlot + 1], false);
					}
					else
					{
						BindTo(ref state, result);
					}
				}
				else
				{
					result.method_1(state.get_Error());
				}
				state.PopLevels(state.get_SlotIndex() - startSlot);
				state.set_IsIterating(savedFlag);
				return;
			}
			result.method_42(ref state, state.get_Error());
		}

		internal override bool AcceptsArgumentIndex(int index)
		{
			return true;
		}

		/// <summary>
		/// Same choice as BindTo, made from the already evaluated slot values: slotIndex + 2 holds
		/// the flag, slotIndex and slotIndex + 1 the two numbers.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState state, int slotIndex, ResultSink sink)
		{
			if (CheckExactCount(ref state, 3))
			{
				if (HasContextValue(ref state, state.get_Slots()[slotIndex + 2]))
				{
					sink.SetNumber(state.PowerAlt(GetContextValue(ref state, state.get_Slots()[slotIndex]), state.ToLongChecked(GetContextValue(ref state, state.get_Slots()[slotIndex + 1]))));
					return;
				}
				sink.SetNumber(state.ChiSquareDensity(GetContextValue(ref state, state.get_Slots()[slotIndex]), state.ToLongChecked(GetContextValue(ref state, state.get_Slots()[slotIndex + 1]))));
			}
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (CheckExactCount(ref state, 3))
			{
				if (EvaluateBoolean(ref state, arguments[2]))
				{
					slot.StoreNumberValue(ref state, state.PowerAlt(EvaluateNumber(ref state, arguments[0]), state.ToLongChecked(EvaluateNumber(ref state, arguments[1]))));
					return;
				}
				slot.StoreNumberValue(ref state, state.ChiSquareDensity(EvaluateNumber(ref state, arguments[0]), state.ToLongChecked(EvaluateNumber(ref state, arguments[1]))));
				return;
			}
			state.WriteResult(ref slot);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (CheckExactCount(ref state, 3))
			{
				if (EvaluateBoolean(ref state, arguments[2]))
				{
					return state.PowerAlt(EvaluateNumber(ref state, arguments[0]), state.ToLongChecked(EvaluateNumber(ref state, arguments[1])));
				}
				return state.ChiSquareDensity(EvaluateNumber(ref state, arguments[0]), state.ToLongChecked(EvaluateNumber(ref state, arguments[1])));
			}
			return 0.0;
		}
	}

	internal partial class PairArgumentNode : ArgumentCheckedFunctionBase
	{
		/// <summary>
		/// Two-argument node that applies state.Power to the first argument and the second argument
		/// converted by ToLongChecked.
		/// </summary>
		internal PairArgumentNode(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent)
		{
		}

		internal override bool ReturnsArray2()
		{
			return true;
		}

		/// <summary>
		/// Nothing is written on a failed count check; the error left in state by the check is what
		/// the caller sees.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (CheckExactCount(ref state, 2))
			{
				result.SetNumber(state.Power(EvaluateNumber(ref state, arguments[0]), state.ToLongChecked(EvaluateNumber(ref state, arguments[1]))));
			}
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (!IsInline() && !state.get_IsRecursive())
			{
				BindTo(ref state, result);
				return;
			}
			if (CheckExactCount(ref state, 2))
			{
				bool savedFlag = state.TakeFlag();
				int startSlot = state.get_SlotIndex();
				bool hasArray = false;
				for (int i = 0; i < ArgumentCount(); i++)
				{
					state.PushLevel();
					ResultWriter argumentResult = state.CurrentNode2();
					FormulaNode argument = arguments[i];
					if (argument.ReturnsNumber())
					{
						argument.Emit(ref state, argumentResult);
					}
					else
					{
						argument.BindTo(ref state, argumentResult);
					}
					if (AcceptsArgumentIndex(i) && method_58(ref state, argument, argumentResult))
					{
						hasArray = true;
					}
				}
				if (state.IsErrorFree())
				{
					if (hasArray)
					{
						EvaluateRangeArgs(ref state, startSlot + 1);
						result.CopyFrom(ref state, state.get_Slots()[startSlot + 1], false);
					}
					else
					{
						BindTo(ref state, result);
					}
				}
				else
				{
					result.method_1(state.get_Error());
				}
				state.PopLevels(state.get_SlotIndex() - startSlot);
				state.set_IsIterating(savedFlag);
				return;
			}
			result.method_42(ref state, state.get_Error());
		}

		internal override bool AcceptsArgumentIndex(int index)
		{
			return true;
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int slotIndex, ResultSink sink)
		{
			if (CheckExactCount(ref state, 2))
			{
				// Recomputes from the two consecutive slots in the same argument order as BindTo,
				// so array evaluation and scalar evaluation agree per element.
				sink.SetNumber(state.Power(GetContextValue(ref state, state.get_Slots()[slotIndex]), state.ToLongChecked(GetContextValue(ref state, state.get_Slots()[slotIndex + 1]))));
			}
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (CheckExactCount(ref state, 2))
			{
				slot.StoreNumberValue(ref state, state.Power(EvaluateNumber(ref state, arguments[0]), state.ToLongChecked(EvaluateNumber(ref state, arguments[1]))));
				return;
			}
			state.WriteResult(ref slot);
		}
	}
}
