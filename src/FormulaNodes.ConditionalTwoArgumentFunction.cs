/*
 * Evaluates a two-argument function whose second argument picks between StandardNormalCdf and
 * StandardNormalPdf of the first: true picks the Cdf, false the Pdf. BindTo, ReadCoordinate and
 * ReadDouble read the arguments from their nodes, while StoreError reads them from consecutive
 * slots of the evaluation state. Emit pushes one slot level per argument. If method_58 accepts any
 * of them, Emit produces the result through EvaluateRangeArgs; otherwise it falls back to BindTo.
 * Every path first requires exactly two arguments.
 */
using SpreadsheetGear;

internal partial class FormulaNodes
{
	internal sealed class ConditionalTwoArgumentFunction : FormulaNodes.ArgumentCheckedFunctionBase
	{
		/// <summary>
		/// The fixed flags Number and flag_15 are passed for every instance; only kind, arguments
		/// and source vary.
		/// </summary>
		internal ConditionalTwoArgumentFunction(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode source) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, source)
		{
		}

		internal override bool ReturnsArray2()
		{
			return true;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter target)
		{
			if (this.CheckExactCount(ref state, 2))
			{
				// The flag in argument 1 is evaluated before the number in argument 0. If the flag
				// leaves an error in state, argument 0 is never evaluated and target gets that
				// error through method_1.
				bool flag = FormulaNodes.EvaluateBoolean(ref state, this.arguments[1]);
				if (state.IsErrorFree())
				{
					target.method_54(ref state, flag ? FormulaNodes.StandardNormalCdf(FormulaNodes.EvaluateNumber(ref state, this.arguments[0])) : FormulaNodes.StandardNormalPdf(FormulaNodes.EvaluateNumber(ref state, this.arguments[0])));
					return;
				}
				target.method_1(state.get_Error());
				return;
			}
			else
			{
				target.method_1(state.get_Error());
			}
		}

		internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter target)
		{
			if (!this.IsInline() && !state.get_IsRecursive())
			{
				this.BindTo(ref state, target);
				return;
			}
			if (this.CheckExactCount(ref state, 2))
			{
				// TakeFlag's result is restored with set_IsIterating after the pushed levels are
				// popped.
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
				// If any argument set flag, the result comes from EvaluateRangeArgs starting at
				// baseSlot + 1 and is copied out of that slot. Otherwise BindTo evaluates both
				// argument nodes again.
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
			if (this.CheckExactCount(ref state, 2))
			{
				// Slot index + 1 holds the flag, read with HasContextValue, and slot index holds
				// the number; for example, with index 4 the flag comes from slot 5 and the value
				// from slot 4.
				bool cumulative = FormulaNodes.HasContextValue(ref state, state.get_Slots()[index + 1]);
				if (state.IsErrorFree())
				{
					sink.method_54(ref state, cumulative ? FormulaNodes.StandardNormalCdf(FormulaNodes.GetContextValue(ref state, state.get_Slots()[index])) : FormulaNodes.StandardNormalPdf(FormulaNodes.GetContextValue(ref state, state.get_Slots()[index])));
					return;
				}
				sink.method_1(state.get_Error());
				return;
			}
			else
			{
				sink.method_1(state.get_Error());
			}
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (this.CheckExactCount(ref state, 2))
			{
				bool flag = FormulaNodes.EvaluateBoolean(ref state, this.arguments[1]);
				if (state.IsErrorFree())
				{
					slot.StoreCheckedNumber(ref state, flag ? FormulaNodes.StandardNormalCdf(FormulaNodes.EvaluateNumber(ref state, this.arguments[0])) : FormulaNodes.StandardNormalPdf(FormulaNodes.EvaluateNumber(ref state, this.arguments[0])));
					return;
				}
				state.WriteResult(ref slot);
				return;
			}
			else
			{
				state.WriteResult(ref slot);
			}
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (this.CheckExactCount(ref state, 2))
			{
				bool flag = FormulaNodes.EvaluateBoolean(ref state, this.arguments[1]);
				if (state.IsErrorFree())
				{
					// The scalar result is passed through ValidateNumber before returning, where
					// ReadCoordinate stores through StoreCheckedNumber; both error paths return
					// 0.0.
					return state.ValidateNumber(flag ? FormulaNodes.StandardNormalCdf(FormulaNodes.EvaluateNumber(ref state, this.arguments[0])) : FormulaNodes.StandardNormalPdf(FormulaNodes.EvaluateNumber(ref state, this.arguments[0])));
				}
				return 0.0;
			}
			else
			{
				return 0.0;
			}
		}
	}
}
