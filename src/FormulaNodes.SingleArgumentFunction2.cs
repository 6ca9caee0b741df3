/*
 * Evaluates a one-argument function that returns StandardNormalQuantile of its number. BindTo
 * writes through method_54, ReadCoordinate writes through StoreCheckedNumber, and StoreError reads
 * the number from slot index with GetContextValue. Emit pushes a slot level for the single
 * argument; if method_58 accepts it, Emit takes the result from EvaluateRangeArgs, and otherwise
 * it calls BindTo.
 */
using SpreadsheetGear;

internal partial class FormulaNodes
{
	internal sealed class SingleArgumentFunction2 : FormulaNodes.ArgumentCheckedFunctionBase
	{
		internal SingleArgumentFunction2(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode source) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, source)
		{
		}

		internal override bool ReturnsArray2()
		{
			return true;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter target)
		{
			// Any count other than one writes the state's error to target through method_1.
			if (this.CheckExactCount(ref state, 1))
			{
				target.method_54(ref state, FormulaNodes.StandardNormalQuantile(FormulaNodes.EvaluateNumber(ref state, this.arguments[0])));
				return;
			}
			target.method_1(state.get_Error());
		}

		internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter target)
		{
			// When the node is not inline and the state is not recursive, this is one direct
			// BindTo, without pushing slot levels.
			if (!this.IsInline() && !state.get_IsRecursive())
			{
				this.BindTo(ref state, target);
				return;
			}
			if (this.CheckExactCount(ref state, 1))
			{
				// On the counted path, wasIterating returns to the state through set_IsIterating
				// and the pushed level is popped before Emit returns.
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
					// flag is set only when method_58 returns true for the one argument;
					// EvaluateRangeArgs then starts at baseSlot + 1 and that slot is copied into
					// target. Otherwise BindTo evaluates the argument node again.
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
			// A wrong count goes to target through method_42.
			target.method_42(ref state, state.get_Error());
		}

		internal override bool AcceptsArgumentIndex(int index)
		{
			return true;
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
		{
			if (this.CheckExactCount(ref state, 1))
			{
				sink.method_54(ref state, FormulaNodes.StandardNormalQuantile(FormulaNodes.GetContextValue(ref state, state.get_Slots()[index])));
				return;
			}
			sink.method_1(state.get_Error());
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (this.CheckExactCount(ref state, 1))
			{
				slot.StoreCheckedNumber(ref state, FormulaNodes.StandardNormalQuantile(FormulaNodes.EvaluateNumber(ref state, this.arguments[0])));
				return;
			}
			state.WriteResult(ref slot);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (this.CheckExactCount(ref state, 1))
			{
				// The scalar path validates the quantile through ValidateNumber, as the array
				// paths do through method_54 and StoreCheckedNumber.
				return state.ValidateNumber(FormulaNodes.StandardNormalQuantile(FormulaNodes.EvaluateNumber(ref state, this.arguments[0])));
			}
			// On a wrong count the scalar result is 0.0.
			return 0.0;
		}
	}
}
