/*
 * Evaluates a four-argument function of two integer counts, a number and a flag through
 * ComputeDistribution, which range-checks them and then calls BinomialDistribution.Compute or
 * BetaDistribution.Cdf. BindTo, ReadCoordinate and ReadDouble evaluate the argument nodes, and
 * StoreError reads the same four from consecutive slots. Emit pushes a slot level per argument
 * and, when method_58 accepts any of them, produces the result through EvaluateRangeArgs instead
 * of BindTo.
 */
using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	internal sealed class ScaledFourArgumentFunction : FormulaNodes.ArgumentCheckedFunctionBase
	{
		internal ScaledFourArgumentFunction(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode source) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, source)
		{
		}

		internal override bool ReturnsArray2()
		{
			return true;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter target)
		{
			if (this.CheckExactCount(ref state, 4))
			{
				// Arguments 0 and 1 go through EvaluateCount, argument 2 through EvaluateNumber
				// and argument 3 through EvaluateBoolean, matching ComputeDistribution's int, int,
				// double, bool parameters.
				target.SetNumber(FormulaNodes.ScaledFourArgumentFunction.ComputeDistribution(ref state, FormulaNodes.EvaluateCount(ref state, this.arguments[0]), FormulaNodes.EvaluateCount(ref state, this.arguments[1]), FormulaNodes.EvaluateNumber(ref state, this.arguments[2]), FormulaNodes.EvaluateBoolean(ref state, this.arguments[3])));
				return;
			}
			target.method_1(state.get_Error());
		}

		internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter target)
		{
			if (!this.IsInline() && !state.get_IsRecursive())
			{
				this.BindTo(ref state, target);
				return;
			}
			if (this.CheckExactCount(ref state, 4))
			{
				// The levels pushed from baseSlot onward are popped, and the iterating state from
				// TakeFlag restored, after either outcome below.
				bool wasIterating = state.TakeFlag();
				int baseSlot = state.get_SlotIndex();
				bool flag = false;
				for (int index = 0; index < this.ArgumentCount(); index++)
				{
					state.PushLevel();
					FormulaNodes.ResultWriter result = state.CurrentNode2();
					FormulaNodes.FormulaNode argument = this.arguments[index];
					if (argument.ReturnsNumber())
					{
						argument.Emit(ref state, result);
					}
					else
					{
						argument.BindTo(ref state, result);
					}
					if (this.AcceptsArgumentIndex(index))
					{
						if (this.method_58(ref state, argument, result))
						{
							flag = true;
						}
					}
				}
				if (state.IsErrorFree())
				{
					if (flag)
					{
						this.EvaluateRangeArgs(ref state, baseSlot + 1);
						target.CopyFrom(ref state, state.get_Slots()[baseSlot + 1], false);
					}
					else
					{
						this.BindTo(ref state, target);
					}
				}
				else
				{
					target.method_1(state.get_Error());
				}
				state.PopLevels(state.get_SlotIndex() - baseSlot);
				state.set_IsIterating(wasIterating);
				return;
			}
			target.method_42(ref state, state.get_Error());
		}

		internal override bool AcceptsArgumentIndex(int index)
		{
			return true;
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
		{
			if (this.CheckExactCount(ref state, 4))
			{
				// Slots index and index + 1 are read as counts with CountCells, index + 2 as a
				// number and index + 3 as the flag.
				sink.SetNumber(FormulaNodes.ScaledFourArgumentFunction.ComputeDistribution(ref state, FormulaNodes.CountCells(ref state, state.get_Slots()[index]), FormulaNodes.CountCells(ref state, state.get_Slots()[index + 1]), FormulaNodes.GetContextValue(ref state, state.get_Slots()[index + 2]), FormulaNodes.HasContextValue(ref state, state.get_Slots()[index + 3])));
				return;
			}
			sink.method_1(state.get_Error());
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (this.CheckExactCount(ref state, 4))
			{
				slot.StoreNumberValue(ref state, FormulaNodes.ScaledFourArgumentFunction.ComputeDistribution(ref state, FormulaNodes.EvaluateCount(ref state, this.arguments[0]), FormulaNodes.EvaluateCount(ref state, this.arguments[1]), FormulaNodes.EvaluateNumber(ref state, this.arguments[2]), FormulaNodes.EvaluateBoolean(ref state, this.arguments[3])));
				return;
			}
			state.WriteResult(ref slot);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (this.CheckExactCount(ref state, 4))
			{
				return FormulaNodes.ScaledFourArgumentFunction.ComputeDistribution(ref state, FormulaNodes.EvaluateCount(ref state, this.arguments[0]), FormulaNodes.EvaluateCount(ref state, this.arguments[1]), FormulaNodes.EvaluateNumber(ref state, this.arguments[2]), FormulaNodes.EvaluateBoolean(ref state, this.arguments[3]));
			}
			return 0.0;
		}

		internal static double ComputeDistribution(ref CalcEngine.EvalState state, int failures, int successes, double probability, bool cumulative)
		{
			// Needs failures >= 0, successes > 0 and 0 <= probability < 1; anything else, for
			// example probability 1.0 or successes 0, sets a Num error and returns 0.0. The
			// non-cumulative result is returned as BinomialDistribution.Compute gives it, without
			// the magnitude test below.
			if (failures >= 0 && successes > 0 && probability >= 0.0 && probability < 1.0)
			{
				if (!cumulative)
				{
					return FormulaNodes.BinomialDistribution.Compute(ref state, failures, successes, probability);
				}
				// The cumulative form shifts failures by one: failures = 2, successes = 3
				// evaluates BetaDistribution.Cdf(probability, 3, 3).
				double value = BetaDistribution.Cdf(probability, successes, failures + 1);
				// Infinite or NaN results fail the double.MaxValue test and become a Num error;
				// results below the smallest normal double, zero included, return 0.0.
				double magnitude = Math.Abs(value);
				if (magnitude <= 1.7976931348623157E+308)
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
}
