/*
 * Computes an F-test probability, t-test and z-test probabilities, and most-frequent values for
 * spreadsheet formulas. The three tests share a two-pass routine on the shared accumulator in
 * state.Iteration. Pass 0 counts and sums the values that PushToState feeds in, the sum is divided
 * into a mean, and pass 1 adds up squared deviations from that mean. Each routine saves the
 * accumulator fields and sets Owner to itself before feeding values, then restores the fields
 * afterwards. The mode classes instead keep distinct values and their frequencies on two parallel
 * stacks, and truncate those stacks back to their saved tops when done. BindTo, Emit, StoreError
 * and EvaluateInPlace are entry points that place the arguments in consecutive slot levels before
 * calling the computation.
 */
using SpreadsheetGear;

internal partial class FormulaNodes
{
	internal sealed partial class FTest : FormulaNodes.ArrayFunctionBase
	{
		/// <summary>
		/// The first argument is bound straight into result and the second into a freshly pushed
		/// level, so both samples stay readable during both passes. The probability is then written
		/// back through result, which replaces what the first argument bound there.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result)
		{
			// Any count other than two skips all binding and writes the engine's current error
			// into result.
			if (CheckExactCount(ref state, 2))
			{
				arguments[0].BindTo(ref state, result);
				state.PushLevel();
				FormulaNodes.ResultWriter second = state.CurrentNode2();
				arguments[1].BindTo(ref state, second);
				ComputeFStatistic(ref state, result, second);
				state.PopLevel();
				return;
			}
			result.method_1(state.get_Error());
		}

		/// <summary>
		/// Mirrors BindTo, but lets each argument emit its value instead of binding it; the same
		/// two-level slot layout is used.
		/// </summary>
		internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result)
		{
			if (CheckExactCount(ref state, 2))
			{
				arguments[0].Emit(ref state, result);
				state.PushLevel();
				FormulaNodes.ResultWriter second = state.CurrentNode2();
				arguments[1].Emit(ref state, second);
				ComputeFStatistic(ref state, result, second);
				state.PopLevel();
				return;
			}
			result.method_1(state.get_Error());
		}

		internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
		{
			// The second sample is read from the slot just above the current index, which assumes
			// PrepareArguments left the two arguments in adjacent slots.
			if (PrepareArguments(ref state, true) && CheckExactCount(ref state, 2))
			{
				ComputeFStatistic(ref state, state.CurrentNode2(), state.get_Slots()[state.get_SlotIndex() + 1]);
			}
		}

		/// <summary>
		/// Two-pass sample variance using the shared accumulator. The first pass (Pass = 0) counts
		/// and sums the values. The sum is then turned into the mean, and the second pass (Pass =
		/// 1) adds up squared deviations from that mean. The caller's accumulator fields are saved
		/// first and restored at the end, so a nested statistical call cannot corrupt an enclosing
		/// one.
		/// </summary>
		private void ComputeFStatistic(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter first, FormulaNodes.ResultWriter second)
		{
			// Six accumulator fields are saved here and all six are restored at the end of the
			// method, including on the error path.
			FormulaNodes.FormulaNode savedNode = state.Iteration.Owner;
			FormulaNodes.IterationState.AccumulatorMode savedMode = state.Iteration.Mode;
			double savedSum = state.Iteration.Total;
			double savedSquares = state.Iteration.SecondarySum;
			int savedCount = state.Iteration.Count;
			int savedPass = state.Iteration.Pass;
			state.Iteration.Mode = FormulaNodes.IterationState.AccumulatorMode.Numbers;
			state.Iteration.Owner = this;
			state.Iteration.Total = (state.Iteration.SecondarySum = 0.0);
			state.Iteration.Count = 0;
			state.Iteration.Pass = 0;
			first.PushToState(ref state);
			int firstCount = state.Iteration.Count;
			bool computed = false;
			// A sample needs at least two values because its variance divides by count minus one;
			// with fewer, neither the second pass nor the second sample is run.
			if (firstCount >= 2)
			{
				// The sum becomes the mean before the second pass, because that pass reads
				// Total as the centre for each deviation.
				state.Iteration.Total /= firstCount;
				state.Iteration.Pass = 1;
				first.PushToState(ref state);
				// The result is the sample variance. Example: {1,2,3} gives sum 6, mean 2, squared
				// deviations 1+0+1=2, and variance 2/(3-1)=1.
				double firstVariance = state.Iteration.SecondarySum / (firstCount - 1);
				// The accumulator is cleared again so the second sample starts its own count, sum
				// and pass from nothing.
				state.Iteration.Total = (state.Iteration.SecondarySum = 0.0);
				state.Iteration.Count = 0;
				state.Iteration.Pass = 0;
				second.PushToState(ref state);
				int secondCount = state.Iteration.Count;
				if (secondCount >= 2)
				{
					state.Iteration.Total /= secondCount;
					state.Iteration.Pass = 1;
					second.PushToState(ref state);
					double secondVariance = state.Iteration.SecondarySum / (secondCount - 1);
					// A zero variance in either sample would give a zero or infinite ratio, so
					// that case falls through to the #DIV/0! error.
					if (firstVariance > 0.0 && secondVariance > 0.0)
					{
						// The larger variance always goes on top, with its own degrees of freedom
						// listed first, so the ratio is at least 1. Example: variances 1 and 4
						// from three values each call FCdf(4, 2, 2), and the result is twice that
						// value.
						if (firstVariance > secondVariance)
						{
							first.method_54(ref state, 2.0 * BetaDistribution.FCdf(firstVariance / secondVariance, firstCount - 1, secondCount - 1));
						}
						else
						{
							first.method_54(ref state, 2.0 * BetaDistribution.FCdf(secondVariance / firstVariance, secondCount - 1, firstCount - 1));
						}
						computed = true;
					}
				}
			}
			// An error is recorded for a short sample or a zero variance, but nothing is written
			// through first in that case.
			if (!computed)
			{
				state.set_Error(ValueError.Div0);
			}
			state.Iteration.Total = savedSum;
			state.Iteration.SecondarySum = savedSquares;
			state.Iteration.Count = savedCount;
			state.Iteration.Pass = savedPass;
			state.Iteration.Mode = savedMode;
			state.Iteration.Owner = savedNode;
		}
	}

	/// <summary>
	/// Computes a t-test probability from two samples, a tails count and a test type. It feeds
	/// values through its own accumulator hooks below during ComputeTTestByType's two passes.
	/// </summary>
	internal sealed class TTest : FormulaNodes.ArrayFunctionBase
	{
		internal TTest(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode parent) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, parent)
		{
		}

		internal override bool ReturnsArray2()
		{
			return true;
		}

		/// <summary>
		/// The pass flag picks the behaviour. Pass 0 adds to the count and the sum. Pass 1 adds
		/// squared deviations from the mean that ComputeTTestByType already stored in Total. The
		/// mean is read once into a local, because nothing in the loop changes it.
		/// </summary>
		internal override void PutNumbers(ref CalcEngine.EvalState state, double[] values, int offset, int count)
		{
			double accumulator = state.Iteration.Total;
			int i;
			if (state.Iteration.Pass == 0)
			{
				state.Iteration.Count += count;
				for (i = 0; i < count; i++)
				{
					accumulator += values[offset + i];
				}
				state.Iteration.Total = accumulator;
				return;
			}
			double squares = state.Iteration.SecondarySum;
			for (int j = 0; j < count; j++)
			{
				double deviation = values[offset + j] - accumulator;
				squares += deviation * deviation;
			}
			state.Iteration.SecondarySum = squares;
		}

		/// <summary>
		/// Behaves like PutNumbers but reads each value from a result slot through NumberValue.
		/// </summary>
		internal override void PutValues(ref CalcEngine.EvalState state, Worksheet2.ResultSlot[] values, int offset, int count)
		{
			double accumulator = state.Iteration.Total;
			int i;
			if (state.Iteration.Pass == 0)
			{
				state.Iteration.Count += count;
				for (i = 0; i < count; i++)
				{
					accumulator += values[offset + i].NumberValue();
				}
				state.Iteration.Total = accumulator;
				return;
			}
			double squares = state.Iteration.SecondarySum;
			for (int j = 0; j < count; j++)
			{
				double deviation = values[offset + j].NumberValue() - accumulator;
				squares += deviation * deviation;
			}
			state.Iteration.SecondarySum = squares;
		}

		/// <summary>
		/// Handles one value at a time with the same pass rules as PutNumbers.
		/// </summary>
		internal override void PutNumber(ref CalcEngine.EvalState state, double value)
		{
			if (state.Iteration.Pass == 0)
			{
				state.Iteration.Count++;
				state.Iteration.Total += value;
				return;
			}
			double deviation = value - state.Iteration.Total;
			state.Iteration.SecondarySum += deviation * deviation;
		}

		/// <summary>
		/// Begin adds to the count in pass 0 and adds the square of Total in pass 1, both
		/// without a value argument.
		/// </summary>
		internal override void Begin(ref CalcEngine.EvalState state)
		{
			// This works exactly as if a value of zero had arrived. In pass 0 it adds one to the
			// count and nothing to the sum; in pass 1, (0 - mean) squared is Total squared.
			if (state.Iteration.Pass == 0)
			{
				state.Iteration.Count++;
				return;
			}
			state.Iteration.SecondarySum += state.Iteration.Total * state.Iteration.Total;
		}

		/// <summary>
		/// The layout is arguments 0 and 1 as sample slots, while arguments 2 and 3 are read at
		/// once as integers for tails and test type.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result)
		{
			if (CheckExactCount(ref state, 4))
			{
				arguments[0].BindTo(ref state, result);
				state.PushLevel();
				FormulaNodes.ResultWriter second = state.CurrentNode2();
				arguments[1].BindTo(ref state, second);
				ComputeTTest(ref state, result, second, arguments[2].ReadIndex(ref state), arguments[3].ReadIndex(ref state), result);
				state.PopLevel();
				return;
			}
			result.method_1(state.get_Error());
		}

		/// <summary>
		/// The four arguments are taken from consecutive slots starting at slot, in the order
		/// sample, sample, tails, type.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState state, int slot, FormulaNodes.ResultSink sink)
		{
			if (CheckExactCount(ref state, 4))
			{
				ComputeTTest(ref state, state.get_Slots()[slot], state.get_Slots()[slot + 1], state.get_Slots()[slot + 2].method_25(ref state), state.get_Slots()[slot + 3].method_25(ref state), sink);
				return;
			}
			sink.method_1(state.get_Error());
		}

		internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result)
		{
			// Outside inline or recursive evaluation, plain binding is enough.
			if (!IsInline() && !state.get_IsRecursive())
			{
				BindTo(ref state, result);
				return;
			}
			if (CheckExactCount(ref state, 4))
			{
				// TakeFlag returns the previous flag, which is put back through set_IsIterating on
				// the way out.
				bool previousFlag = state.TakeFlag();
				int baseIndex = state.get_SlotIndex();
				bool hasArray = false;
				for (int index = 0; index < ArgumentCount(); index++)
				{
					state.PushLevel();
					FormulaNodes.ResultWriter slot = state.CurrentNode2();
					FormulaNodes.FormulaNode argument = arguments[index];
					// Each argument gets its own level. Arguments that return a number are emitted
					// and the rest are bound.
					if (argument.ReturnsNumber())
					{
						argument.Emit(ref state, slot);
					}
					else
					{
						argument.BindTo(ref state, slot);
					}
					// AcceptsArgumentIndex passes only indexes 2 and 3, so only an array tails or
					// type argument can turn on element-wise evaluation; the sample arguments are
					// always whole ranges.
					if (AcceptsArgumentIndex(index) && method_58(ref state, argument, slot))
					{
						hasArray = true;
					}
				}
				if (state.IsErrorFree())
				{
					if (hasArray)
					{
						// With an array tails or type, the function runs over the argument slots
						// starting at baseIndex + 1, and that slot holds the result to copy out.
						EvaluateRangeArgs(ref state, baseIndex + 1);
						result.CopyFrom(ref state, state.get_Slots()[baseIndex + 1], false);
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
				// Every level pushed since baseIndex is popped, whatever the argument count and
				// whichever branch ran.
				state.PopLevels(state.get_SlotIndex() - baseIndex);
				state.set_IsIterating(previousFlag);
				return;
			}
			result.method_42(ref state, state.get_Error());
		}

		internal override bool AcceptsArgumentIndex(int index)
		{
			return index > 1;
		}

		private void ComputeTTest(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter first, FormulaNodes.ResultWriter second, int tails, int testType, FormulaNodes.ResultSink sink)
		{
			// Tails must be 1 or 2 and the type 1 to 3; anything else, such as tails 3, sets
			// #NUM!. Type 1 is paired, and types 2 and 3 share one two-pass routine.
			if (tails >= 1 && tails <= 2 && testType >= 1 && testType <= 3)
			{
				if (testType == 1)
				{
					FormulaNodes.TTest.ComputePairedTTest(ref state, first, second, tails, sink);
					return;
				}
				ComputeTTestByType(ref state, first, second, tails, testType, sink);
				return;
			}
			state.set_Error(ValueError.Num);
		}

		private static void ComputePairedTTest(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter first, FormulaNodes.ResultWriter second, int tails, FormulaNodes.ResultSink sink)
		{
			// The dimensions start at 1×1, so a single-cell argument reports one cell. A
			// single-cell first argument skips the whole test and ends in #DIV/0!.
			int firstRows = 1;
			int firstColumns = 1;
			first.GetMaxDimensions(ref firstRows, ref firstColumns);
			int secondRows = 1;
			int secondColumns = 1;
			second.GetMaxDimensions(ref secondRows, ref secondColumns);
			if (firstRows > 1 || firstColumns > 1)
			{
				// Shapes may differ as long as the cell counts match. A mismatch gives #N/A.
				if (firstRows * firstColumns != secondRows * secondColumns)
				{
					sink.method_42(ref state, ValueError.NA);
					return;
				}
				state.PushTwoLevels();
				// PushTwoLevels provides two scratch slots: the one below the top receives each
				// cell of the first range and the top one receives each cell of the second.
				FormulaNodes.ResultWriter firstCell = state.get_Slots()[state.get_SlotIndex() - 1];
				FormulaNodes.ResultWriter secondCell = state.CurrentNode2();
				bool sameShape = firstRows == secondRows && firstColumns == secondColumns;
				int pairCount = 0;
				double firstSum = 0.0;
				double secondSum = 0.0;
				double squaredDifferences = 0.0;
				for (int column = 0; column < firstColumns; column++)
				{
					for (int row = 0; row < firstRows; row++)
					{
						first.VisitAt(ref state, row, column, firstCell);
						if (sameShape)
						{
							second.VisitAt(ref state, row, column, secondCell);
						}
						else
						{
							// Cells whose shapes differ are paired by row-major position. Example:
							// with first 2×3 and second 3×2, cell (1,2) is position 1*3+2=5, which
							// maps to second's (5/2, 5%2) = (2,1).
							int position = row * firstColumns + column;
							second.VisitAt(ref state, position / secondColumns, position % secondColumns, secondCell);
						}
						// A pair is counted only when both cells pass method_5, so a failing cell
						// on either side drops the whole pair.
						if (firstCell.method_5() && secondCell.method_5())
						{
							double firstValue = firstCell.method_14();
							double secondValue = secondCell.method_14();
							firstSum += firstValue;
							secondSum += secondValue;
							firstValue -= secondValue;
							squaredDifferences += firstValue * firstValue;
							pairCount++;
						}
					}
				}
				state.PopTwoLevels();
				// Since the sum of differences is firstSum - secondSum, this equals n·Σd² - (Σd)²,
				// which is n(n-1) times the variance of the differences. It is zero when every
				// difference is the same.
				double denominator = pairCount * squaredDifferences - (firstSum - secondSum) * (firstSum - secondSum);
				if (pairCount > 1 && denominator > 0.0)
				{
					// t = sqrt(n-1)·|Σd| / sqrt(denominator). Example: x={1,2,3}, y={1,1,1} give
					// d={0,1,2}, Σd=3, Σd²=5, and denominator 15-9=6. Then t = sqrt(2)·3/sqrt(6) ≈
					// 1.732 with 2 degrees of freedom.
					sink.method_54(ref state, BetaDistribution.StudentTailCdf(System.Math.Sqrt(pairCount - 1) * System.Math.Abs(firstSum - secondSum) / System.Math.Sqrt(denominator), pairCount - 1, tails));
					return;
				}
			}
			sink.method_42(ref state, ValueError.Div0);
		}

		/// <summary>
		/// Unlike the F-test, this keeps raw sums of squared deviations rather than variances, and
		/// copies each mean into a local before the accumulator is cleared for the next sample.
		/// </summary>
		private void ComputeTTestByType(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter first, FormulaNodes.ResultWriter second, int tails, int testType, FormulaNodes.ResultSink sink)
		{
			FormulaNodes.FormulaNode savedNode = state.Iteration.Owner;
			FormulaNodes.IterationState.AccumulatorMode savedMode = state.Iteration.Mode;
			double savedSum = state.Iteration.Total;
			double savedSquares = state.Iteration.SecondarySum;
			int savedCount = state.Iteration.Count;
			int savedPass = state.Iteration.Pass;
			state.Iteration.Mode = FormulaNodes.IterationState.AccumulatorMode.Numbers;
			state.Iteration.Owner = this;
			state.Iteration.Total = (state.Iteration.SecondarySum = 0.0);
			state.Iteration.Count = 0;
			state.Iteration.Pass = 0;
			first.PushToState(ref state);
			int firstCount = state.Iteration.Count;
			bool computed = false;
			if (firstCount >= 2)
			{
				state.Iteration.Total /= firstCount;
				double firstMean = state.Iteration.Total;
				state.Iteration.Pass = 1;
				first.PushToState(ref state);
				double firstSquares = state.Iteration.SecondarySum;
				state.Iteration.Total = (state.Iteration.SecondarySum = 0.0);
				state.Iteration.Count = 0;
				state.Iteration.Pass = 0;
				second.PushToState(ref state);
				int secondCount = state.Iteration.Count;
				if (secondCount >= 2)
				{
					state.Iteration.Total /= secondCount;
					double secondMean = state.Iteration.Total;
					state.Iteration.Pass = 1;
					second.PushToState(ref state);
					double secondSquares = state.Iteration.SecondarySum;
					// The test needs at least one sample with spread; when both sums of squares
					// are zero, the method sets #DIV/0!.
					if (firstSquares > 0.0 || secondSquares > 0.0)
					{
						computed = true;
						bool defined = true;
						double degrees = 0.0;
						double statistic = 0.0;
						if (testType == 2)
						{
							degrees = firstCount + secondCount - 2;
							// This is the pooled-variance form with n1+n2-2 degrees of freedom.
							// Example: {1,2,3} (mean 2, squares 2) and {2,4,6} (mean 4, squares 8)
							// give df 4 and t = 2/sqrt(10)·sqrt(3·3·4/6) ≈ 1.549.
							statistic = System.Math.Abs(firstMean - secondMean) / System.Math.Sqrt(firstSquares + secondSquares) * System.Math.Sqrt(firstCount * (double) secondCount * degrees / (firstCount + secondCount));
						}
						else
						{
							// Each term is the squared standard error of a mean, computed as
							// squares/(n-1)/n. For the same example this gives 2/2/3 ≈ 0.333 and
							// 8/2/3 ≈ 1.333.
							double firstError = firstSquares / (firstCount - 1) / firstCount;
							double secondError = secondSquares / (secondCount - 1) / secondCount;
							if (firstError + secondError == 0.0)
							{
								// This path writes #DIV/0! through the sink directly. It leaves
								// computed true, so the state error below is not set as well.
								sink.method_42(ref state, ValueError.Div0);
								defined = false;
							}
							else
							{
								statistic = System.Math.Abs(firstMean - secondMean) / System.Math.Sqrt(firstError + secondError);
								double weight = firstError / (firstError + secondError);
								// The degrees of freedom come from the first sample's share of the
								// combined error. Example: weight 0.333/1.667 = 0.2 gives df =
								// 1/(0.04/2 + 0.64/2) ≈ 2.94, with t = 2/sqrt(1.667) ≈ 1.549.
								degrees = 1.0 / (weight * weight / (firstCount - 1) + (1.0 - weight) * (1.0 - weight) / (secondCount - 1));
							}
						}
						if (defined)
						{
							sink.method_54(ref state, BetaDistribution.StudentTailCdf(statistic, degrees, tails));
						}
					}
				}
			}
			if (!computed)
			{
				state.set_Error(ValueError.Div0);
			}
			state.Iteration.Total = savedSum;
			state.Iteration.SecondarySum = savedSquares;
			state.Iteration.Count = savedCount;
			state.Iteration.Pass = savedPass;
			state.Iteration.Mode = savedMode;
			state.Iteration.Owner = savedNode;
		}
	}

	/// <summary>
	/// Computes a z-test probability from a sample, a test value and an optional sigma, using the
	/// same pass-0 and pass-1 accumulator hooks as TTest.
	/// </summary>
	internal sealed class ZTest : FormulaNodes.ArrayFunctionBase
	{
		internal ZTest(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode parent) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, parent)
		{
		}

		internal override bool ReturnsArray2()
		{
			return true;
		}

		internal override void PutNumbers(ref CalcEngine.EvalState state, double[] values, int offset, int count)
		{
			double accumulator = state.Iteration.Total;
			int i;
			if (state.Iteration.Pass == 0)
			{
				state.Iteration.Count += count;
				for (i = 0; i < count; i++)
				{
					accumulator += values[offset + i];
				}
				state.Iteration.Total = accumulator;
				return;
			}
			double squares = state.Iteration.SecondarySum;
			for (int j = 0; j < count; j++)
			{
				double deviation = values[offset + j] - accumulator;
				squares += deviation * deviation;
			}
			state.Iteration.SecondarySum = squares;
		}

		internal override void PutNumber(ref CalcEngine.EvalState state, double value)
		{
			if (state.Iteration.Pass == 0)
			{
				state.Iteration.Count++;
				state.Iteration.Total += value;
				return;
			}
			double deviation = value - state.Iteration.Total;
			state.Iteration.SecondarySum += deviation * deviation;
		}

		internal override void Begin(ref CalcEngine.EvalState state)
		{
			if (state.Iteration.Pass == 0)
			{
				state.Iteration.Count++;
				return;
			}
			// As in TTest, Begin acts as a zero value: it adds to the count in pass 0 and adds
			// mean squared in pass 1.
			state.Iteration.SecondarySum += state.Iteration.Total * state.Iteration.Total;
		}

		/// <summary>
		/// The sample is bound into result, and the test value and optional sigma each get a pushed
		/// level. PopLevels(ArgumentCount() - 1) then removes exactly those one or two levels.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result)
		{
			if (CheckCountRange(ref state, 2, 3))
			{
				arguments[0].BindTo(ref state, result);
				state.PushLevel();
				FormulaNodes.ResultWriter testValue = state.CurrentNode2();
				arguments[1].BindTo(ref state, testValue);
				FormulaNodes.ResultWriter sigma = null;
				if (ArgumentCount() == 3)
				{
					state.PushLevel();
					sigma = state.CurrentNode2();
					arguments[2].BindTo(ref state, sigma);
				}
				ComputeZTest(ref state, result, testValue, sigma, result);
				state.PopLevels(ArgumentCount() - 1);
				return;
			}
			result.method_1(state.get_Error());
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int slot, FormulaNodes.ResultSink sink)
		{
			if (CheckCountRange(ref state, 2, 3))
			{
				// With two arguments, sigma is passed as null, which makes ComputeZTest estimate
				// the deviation from the sample.
				ComputeZTest(ref state, state.get_Slots()[slot], state.get_Slots()[slot + 1], (ArgumentCount() == 3) ? state.get_Slots()[slot + 2] : null, sink);
				return;
			}
			sink.method_1(state.get_Error());
		}

		internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result)
		{
			if (!IsInline() && !state.get_IsRecursive())
			{
				BindTo(ref state, result);
				return;
			}
			if (CheckCountRange(ref state, 2, 3))
			{
				bool previousFlag = state.TakeFlag();
				int baseIndex = state.get_SlotIndex();
				state.PushLevel();
				FormulaNodes.ResultWriter sample = state.CurrentNode2();
				// The sample is always bound, never emitted, and an error there stops the call
				// before the other arguments are touched.
				arguments[0].BindTo(ref state, sample);
				if (state.HasError())
				{
					state.PopLevel();
					result.method_1(state.get_Error());
					state.set_IsIterating(previousFlag);
					return;
				}
				state.PushLevel();
				FormulaNodes.ResultWriter testValue = state.CurrentNode2();
				FormulaNodes.FormulaNode argument = arguments[1];
				if (argument.ReturnsNumber())
				{
					argument.Emit(ref state, testValue);
				}
				else
				{
					argument.BindTo(ref state, testValue);
				}
				// Only arguments 1 and 2 can trigger element-wise evaluation, which matches
				// AcceptsArgumentIndex excluding index 0.
				bool hasArray = method_58(ref state, arguments[1], testValue);
				if (ArgumentCount() == 3)
				{
					state.PushLevel();
					FormulaNodes.ResultWriter sigma = state.CurrentNode2();
					argument = arguments[2];
					if (argument.ReturnsNumber())
					{
						argument.Emit(ref state, sigma);
					}
					else
					{
						argument.BindTo(ref state, sigma);
					}
					if (method_58(ref state, arguments[2], sigma))
					{
						hasArray = true;
					}
				}
				if (state.IsErrorFree())
				{
					if (hasArray)
					{
						EvaluateRangeArgs(ref state, baseIndex + 1);
						result.CopyFrom(ref state, state.get_Slots()[baseIndex + 1], false);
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
				state.PopLevels(state.get_SlotIndex() - baseIndex);
				state.set_IsIterating(previousFlag);
				return;
			}
			result.method_1(state.get_Error());
		}

		internal override bool AcceptsArgumentIndex(int index)
		{
			return index != 0;
		}

		private void ComputeZTest(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter sample, FormulaNodes.ResultWriter testValue, FormulaNodes.ResultWriter sigma, FormulaNodes.ResultSink sink)
		{
			FormulaNodes.FormulaNode savedNode = state.Iteration.Owner;
			FormulaNodes.IterationState.AccumulatorMode savedMode = state.Iteration.Mode;
			double savedSum = state.Iteration.Total;
			double savedSquares = state.Iteration.SecondarySum;
			int savedCount = state.Iteration.Count;
			int savedPass = state.Iteration.Pass;
			state.Iteration.Mode = FormulaNodes.IterationState.AccumulatorMode.Numbers;
			state.Iteration.Owner = this;
			state.Iteration.Total = (state.Iteration.SecondarySum = 0.0);
			state.Iteration.Count = 0;
			state.Iteration.Pass = 0;
			sample.PushToState(ref state);
			int count = state.Iteration.Count;
			bool computed = false;
			if (count >= 2)
			{
				state.Iteration.Total /= count;
				// The test value is read after pass 0, once the mean is known. Without sigma, the
				// second pass supplies the sample deviation.
				double value = testValue.EvaluateDouble(ref state);
				if (sigma == null)
				{
					state.Iteration.Pass = 1;
					sample.PushToState(ref state);
					// The range check accepts only sums of squares from the smallest normal double
					// up to the largest double. Zero, infinity and NaN all fail it and end in
					// #DIV/0!.
					if (state.Iteration.SecondarySum >= 2.2250738585072014E-308 && state.Iteration.SecondarySum <= 1.7976931348623157E+308)
					{
						// z = sqrt(n)·(value - mean)/s, where s is the sample deviation. Example:
						// sample {1,2,3} and value 4 give mean 2, squares 2, s = 1, and z =
						// sqrt(3)·2 ≈ 3.464, so the result is StandardNormalCdf(3.464).
						sink.method_54(ref state, FormulaNodes.StandardNormalCdf(System.Math.Sqrt(count) * (value - state.Iteration.Total) / System.Math.Sqrt(state.Iteration.SecondarySum / (count - 1))));
						computed = true;
					}
				}
				else
				{
					// A supplied sigma replaces the sample deviation and skips the second pass
					// entirely.
					sink.method_54(ref state, FormulaNodes.StandardNormalCdf(System.Math.Sqrt(count) * (value - state.Iteration.Total) / sigma.EvaluateDouble(ref state)));
					computed = true;
				}
			}
			if (!computed)
			{
				// An empty sample gives #N/A, while a single value or an out-of-range spread gives
				// #DIV/0!.
				state.set_Error((count == 0) ? ValueError.NA : ValueError.Div0);
			}
			state.Iteration.Total = savedSum;
			state.Iteration.SecondarySum = savedSquares;
			state.Iteration.Count = savedCount;
			state.Iteration.Pass = savedPass;
			state.Iteration.Mode = savedMode;
			state.Iteration.Owner = savedNode;
		}
	}

	/// <summary>
	/// Returns the most frequent number among its arguments, using parallel value and frequency
	/// stacks in the iteration state.
	/// </summary>
	internal sealed class Mode : FormulaNodes.ArrayFunctionBase
	{
		internal Mode(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode parent) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, parent)
		{
		}

		internal override bool ReturnsArray2()
		{
			return true;
		}

		internal override void PutNumber(ref CalcEngine.EvalState state, double value)
		{
			// This call's distinct values sit in the top Count entries of the value stack, and
			// only those are searched, so values from an enclosing call are never matched.
			double[] values = state.Iteration.GetValues();
			int end = state.Iteration.ValueCount();
			int index = end - state.Iteration.Count;
			while (index < end && value != values[index])
			{
				index++;
			}
			if (index >= end)
			{
				state.Iteration.AddNumber(value);
				state.Iteration.AddCount(1);
				state.Iteration.Count++;
				return;
			}
			// Frequencies sit at the same distance from the top of their own stack. Example: a
			// match one below the value top (end - index = 1) increments counts[CountsLength() -
			// 1].
			state.Iteration.GetCounts()[state.Iteration.CountsLength() - (end - index)]++;
		}

		internal override void Begin(ref CalcEngine.EvalState state)
		{
			// An empty entry is counted as the value zero.
			PutNumber(ref state, 0.0);
		}

		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result)
		{
			if (CheckCountRange(ref state, 1, 254))
			{
				ComputeMode(ref state, false);
				// ComputeMode leaves its answer in state.DateSerial, which is then read out here.
				result.SetNumber(state.DateSerial);
				return;
			}
			result.method_1(state.get_Error());
		}

		internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result)
		{
			if (CheckCountRange(ref state, 1, 254))
			{
				ComputeMode(ref state, true);
				result.SetNumber(state.DateSerial);
				return;
			}
			result.method_1(state.get_Error());
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (CheckCountRange(ref state, 1, 254))
			{
				ComputeMode(ref state, false);
				slot.SetNumber(ref state);
				return;
			}
			state.WriteResult(ref slot);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (CheckCountRange(ref state, 1, 254))
			{
				ComputeMode(ref state, false);
				return state.DateSerial;
			}
			// A bad argument count returns 0.0.
			return 0.0;
		}

		internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
		{
			if (PrepareArguments(ref state, true))
			{
				if (CheckCountRange(ref state, 1, 254))
				{
					// Begin and End bracket this call. The stack tops saved here are
					// restored after the result is written, which drops this call's entries.
					state.Iteration.Begin();
					FormulaNodes.FormulaNode savedNode = state.Iteration.Owner;
					FormulaNodes.IterationState.AccumulatorMode savedMode = state.Iteration.Mode;
					int savedFrequencyEnd = state.Iteration.CountsLength();
					int savedValueEnd = state.Iteration.ValueCount();
					int savedDistinct = state.Iteration.Count;
					state.Iteration.Mode = FormulaNodes.IterationState.AccumulatorMode.Numbers;
					state.Iteration.Owner = this;
					state.Iteration.Count = 0;
					PushArguments(ref state, 1);
					state.CurrentNode2().SetNumber(FindMostFrequent(ref state, savedValueEnd));
					state.Iteration.Count = savedDistinct;
					state.Iteration.TruncateCounts(savedFrequencyEnd);
					state.Iteration.Truncate(savedValueEnd);
					state.Iteration.Mode = savedMode;
					state.Iteration.Owner = savedNode;
				}
				state.Iteration.End();
			}
		}

		private void ComputeMode(ref CalcEngine.EvalState state, bool emit)
		{
			// Begin and End bracket the call. The stack tops and distinct count saved here are
			// restored before End, which discards whatever this call pushed.
			state.Iteration.Begin();
			FormulaNodes.FormulaNode savedNode = state.Iteration.Owner;
			FormulaNodes.IterationState.AccumulatorMode savedMode = state.Iteration.Mode;
			int savedFrequencyEnd = state.Iteration.CountsLength();
			int savedValueEnd = state.Iteration.ValueCount();
			int savedDistinct = state.Iteration.Count;
			state.Iteration.Mode = FormulaNodes.IterationState.AccumulatorMode.Numbers;
			state.Iteration.Owner = this;
			state.Iteration.Count = 0;
			if (emit)
			{
				// Arguments are either emitted together or written back one at a time. Either way,
				// values arrive through PutNumber and Begin.
				EvaluateArguments(ref state, true, 1, false);
			}
			else
			{
				for (int i = 0; i < ArgumentCount(); i++)
				{
					arguments[i].WriteBack(ref state);
				}
			}
			state.DateSerial = FindMostFrequent(ref state, savedValueEnd);
			state.Iteration.Count = savedDistinct;
			state.Iteration.TruncateCounts(savedFrequencyEnd);
			state.Iteration.Truncate(savedValueEnd);
			state.Iteration.Mode = savedMode;
			state.Iteration.Owner = savedNode;
			state.Iteration.End();
		}

		private double FindMostFrequent(ref CalcEngine.EvalState state, int valueEnd)
		{
			int distinctCount = state.Iteration.Count;
			int bestIndex = -1;
			// Starting at 1 with a strict comparison means only values seen at least twice
			// qualify, and ties go to the earliest first-seen value. Example: 1,2,2,3,3 gives
			// frequencies [1,2,2], so the result is 2.
			int bestFrequency = 1;
			int[] frequencies = state.Iteration.GetCounts();
			int start = state.Iteration.CountsLength() - distinctCount;
			for (int i = 0; i < distinctCount; i++)
			{
				int frequency = frequencies[start + i];
				if (frequency > bestFrequency)
				{
					bestFrequency = frequency;
					bestIndex = i;
				}
			}
			if (bestIndex >= 0)
			{
				return state.Iteration.GetValues()[state.Iteration.ValueCount() - distinctCount + bestIndex];
			}
			// When no value repeats, the method sets #N/A and returns 0.0.
			state.set_Error(ValueError.NA);
			return 0.0;
		}
	}

	internal sealed partial class ModeFunction : FormulaNodes.ArrayFunctionBase
	{
		/// <summary>
		/// Unlike Mode, this passes only flag_15 to the base constructor. It collects values and
		/// frequencies the same way, then hands them to ComputeMode with a result writer.
		/// </summary>
		internal ModeFunction(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode parent) : base(engine, kind, FormulaNodes.FunctionFlags.flag_15, args, parent)
		{
		}

		internal override bool ReturnsArray2()
		{
			return true;
		}

		/// <summary>
		/// This uses the same top-of-stack search and frequency update as Mode.PutNumber.
		/// </summary>
		internal override void PutNumber(ref CalcEngine.EvalState state, double value)
		{
			double[] values = state.Iteration.GetValues();
			int end = state.Iteration.ValueCount();
			int index = end - state.Iteration.Count;
			while (index < end && value != values[index])
			{
				index++;
			}
			if (index >= end)
			{
				state.Iteration.AddNumber(value);
				state.Iteration.AddCount(1);
				state.Iteration.Count++;
				return;
			}
			state.Iteration.GetCounts()[state.Iteration.CountsLength() - (end - index)]++;
		}

		internal override void Begin(ref CalcEngine.EvalState state)
		{
			PutNumber(ref state, 0.0);
		}

		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result)
		{
			if (CheckCountRange(ref state, 1, 254))
			{
				ComputeModeMult(ref state, false, result);
				return;
			}
			result.method_1(state.get_Error());
		}

		internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result)
		{
			if (CheckCountRange(ref state, 1, 254))
			{
				ComputeModeMult(ref state, true, result);
				return;
			}
			result.method_1(state.get_Error());
		}

		internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
		{
			if (PrepareArguments(ref state, true))
			{
				if (CheckCountRange(ref state, 1, 254))
				{
					state.Iteration.Begin();
					FormulaNodes.FormulaNode savedNode = state.Iteration.Owner;
					FormulaNodes.IterationState.AccumulatorMode savedMode = state.Iteration.Mode;
					int savedFrequencyEnd = state.Iteration.CountsLength();
					int savedValueEnd = state.Iteration.ValueCount();
					int savedDistinct = state.Iteration.Count;
					state.Iteration.Mode = FormulaNodes.IterationState.AccumulatorMode.Numbers;
					state.Iteration.Owner = this;
					state.Iteration.Count = 0;
					PushArguments(ref state, 1);
					FormulaNodes.ResultWriter target = state.CurrentNode2();
					// savedValueEnd marks where this call's values begin on the value stack, and
					// target receives the result.
					ComputeMode(ref state, savedValueEnd, target);
					state.Iteration.Count = savedDistinct;
					state.Iteration.TruncateCounts(savedFrequencyEnd);
					state.Iteration.Truncate(savedValueEnd);
					state.Iteration.Mode = savedMode;
					state.Iteration.Owner = savedNode;
				}
				state.Iteration.End();
			}
		}

		/// <summary>
		/// The save, Begin and End bracketing and the truncation match Mode.ComputeMode. The
		/// difference is that the collected stacks are handed to ComputeMode, which writes into
		/// result, before they are discarded.
		/// </summary>
		private void ComputeModeMult(ref CalcEngine.EvalState state, bool emit, FormulaNodes.ResultWriter result)
		{
			state.Iteration.Begin();
			FormulaNodes.FormulaNode savedNode = state.Iteration.Owner;
			FormulaNodes.IterationState.AccumulatorMode savedMode = state.Iteration.Mode;
			int savedFrequencyEnd = state.Iteration.CountsLength();
			int savedValueEnd = state.Iteration.ValueCount();
			int savedDistinct = state.Iteration.Count;
			state.Iteration.Mode = FormulaNodes.IterationState.AccumulatorMode.Numbers;
			state.Iteration.Owner = this;
			state.Iteration.Count = 0;
			if (emit)
			{
				EvaluateArguments(ref state, true, 1, false);
			}
			else
			{
				for (int i = 0; i < ArgumentCount(); i++)
				{
					arguments[i].WriteBack(ref state);
				}
			}
			ComputeMode(ref state, savedValueEnd, result);
			state.Iteration.Count = savedDistinct;
			state.Iteration.TruncateCounts(savedFrequencyEnd);
			state.Iteration.Truncate(savedValueEnd);
			state.Iteration.Mode = savedMode;
			state.Iteration.Owner = savedNode;
			state.Iteration.End();
		}
	}
}
