/*
 * Evaluates a three-argument function of a number, an integer count and a flag through
 * ComputePowerDistribution, which picks BetaDistribution.StudentCdf or StudentPdf by the flag.
 * BindTo, ReadCoordinate and ReadDouble evaluate the argument nodes with EvaluateNumber,
 * EvaluateCount and EvaluateBoolean. StoreError reads the same three from consecutive slots with
 * GetContextValue, CountCells and HasContextValue. Emit pushes one slot level per argument and
 * uses EvaluateRangeArgs when method_58 accepts any argument, else BindTo.
 */
using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	internal sealed class CumulativeThreeArgumentFunction : FormulaNodes.ArgumentCheckedFunctionBase
	{
		internal CumulativeThreeArgumentFunction(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode source) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, source)
		{
		}

		internal override bool ReturnsArray2()
		{
			return true;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter target)
		{
			if (this.CheckExactCount(ref state, 3))
			{
				target.SetNumber(FormulaNodes.CumulativeThreeArgumentFunction.ComputePowerDistribution(ref state, FormulaNodes.EvaluateNumber(ref state, this.arguments[0]), FormulaNodes.EvaluateCount(ref state, this.arguments[1]), FormulaNodes.EvaluateBoolean(ref state, this.arguments[2])));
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
			if (this.CheckExactCount(ref state, 3))
			{
				bool wasIterating = state.TakeFlag();
				int baseSlot = state.get_SlotIndex();
				bool flag = false;
				// Each argument is evaluated into its own pushed level, through Emit when it
				// returns a number and through BindTo otherwise, and is then offered to method_58.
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
				// The range route reads its result from slot baseSlot + 1. The other route leaves
				// the pushed values unused and lets BindTo evaluate the nodes again.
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
				// Popping by SlotIndex minus baseSlot undoes all pushes from the loop; then the
				// iterating flag taken by TakeFlag is put back.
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
			if (this.CheckExactCount(ref state, 3))
			{
				sink.SetNumber(FormulaNodes.CumulativeThreeArgumentFunction.ComputePowerDistribution(ref state, FormulaNodes.GetContextValue(ref state, state.get_Slots()[index]), FormulaNodes.CountCells(ref state, state.get_Slots()[index + 1]), FormulaNodes.HasContextValue(ref state, state.get_Slots()[index + 2])));
				return;
			}
			sink.method_1(state.get_Error());
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (this.CheckExactCount(ref state, 3))
			{
				slot.StoreNumberValue(ref state, FormulaNodes.CumulativeThreeArgumentFunction.ComputePowerDistribution(ref state, FormulaNodes.EvaluateNumber(ref state, this.arguments[0]), FormulaNodes.EvaluateCount(ref state, this.arguments[1]), FormulaNodes.EvaluateBoolean(ref state, this.arguments[2])));
				return;
			}
			state.WriteResult(ref slot);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (this.CheckExactCount(ref state, 3))
			{
				return FormulaNodes.CumulativeThreeArgumentFunction.ComputePowerDistribution(ref state, FormulaNodes.EvaluateNumber(ref state, this.arguments[0]), FormulaNodes.EvaluateCount(ref state, this.arguments[1]), FormulaNodes.EvaluateBoolean(ref state, this.arguments[2]));
			}
			return 0.0;
		}

		/// <summary>
		/// Requires degrees of at least 1; otherwise it sets a Num error and returns 0.0. The
		/// distribution is evaluated at |x|. For the cumulative form a negative x takes the
		/// complement, so x = -2 gives 1 - StudentCdf(2, degrees), while the density form uses |x|
		/// as is.
		/// </summary>
		internal static double ComputePowerDistribution(ref CalcEngine.EvalState state, double x, int degrees, bool cumulative)
		{
			if (degrees > 0)
			{
				double absolute = Math.Abs(x);
				double probability = cumulative ? BetaDistribution.StudentCdf(absolute, degrees) : BetaDistribution.StudentPdf(absolute, degrees);
				if (cumulative && x < 0.0)
				{
					probability = 1.0 - probability;
				}
				// 1.7976931348623157E+308 is double.MaxValue and 2.2250738585072014E-308 the
				// smallest normal double. Infinity and NaN fail the first test and become a Num
				// error, while subnormal magnitudes and zero return 0.0.
				double magnitude = Math.Abs(probability);
				if (magnitude <= 1.7976931348623157E+308)
				{
					if (magnitude >= 2.2250738585072014E-308)
					{
						return probability;
					}
					return 0.0;
				}
			}
			state.set_Error(ValueError.Num);
			return 0.0;
		}
	}
}
