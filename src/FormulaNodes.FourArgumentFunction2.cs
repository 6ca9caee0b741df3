/*
 * Evaluates a four-argument function by handing three numbers and a flag, in argument order, to
 * FourArgumentMath.Compute, and every path requires exactly four arguments. BindTo, ReadCoordinate
 * and ReadDouble evaluate the argument nodes directly, and StoreError reads them from slots index
 * through index + 3. Emit pushes a slot level per argument and uses method_58 to choose between
 * the EvaluateRangeArgs route and BindTo.
 */
using SpreadsheetGear;

internal partial class FormulaNodes
{
	internal sealed class FourArgumentFunction2 : FormulaNodes.ArgumentCheckedFunctionBase
	{
		internal FourArgumentFunction2(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode source) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, source)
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
				// Arguments 0 to 2 are read with EvaluateNumber and argument 3 with
				// EvaluateBoolean.
				target.SetNumber(FormulaNodes.FourArgumentMath.Compute(ref state, FormulaNodes.EvaluateNumber(ref state, this.arguments[0]), FormulaNodes.EvaluateNumber(ref state, this.arguments[1]), FormulaNodes.EvaluateNumber(ref state, this.arguments[2]), FormulaNodes.EvaluateBoolean(ref state, this.arguments[3])));
				return;
			}
			target.method_1(state.get_Error());
		}

		internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter target)
		{
			// A node that is neither inline nor under recursive evaluation skips slot pushing
			// altogether and is evaluated once by BindTo.
			if (!this.IsInline() && !state.get_IsRecursive())
			{
				this.BindTo(ref state, target);
				return;
			}
			if (this.CheckExactCount(ref state, 4))
			{
				// Saved so the iterating state can be restored at the end; slots above baseSlot
				// belong to this call.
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
				// If method_58 returned true for any argument, EvaluateRangeArgs runs from
				// baseSlot + 1 and the value left in that slot is copied into target; otherwise
				// BindTo evaluates all four nodes again. An error from any argument goes to target
				// through method_1 instead.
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
			// A wrong argument count is reported through method_42, not through method_1 as in the
			// other paths.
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
				// Slot index + 3 is the flag, read with HasContextValue; the first three slots are
				// numbers read through GetContextValue.
				sink.SetNumber(FormulaNodes.FourArgumentMath.Compute(ref state, FormulaNodes.GetContextValue(ref state, state.get_Slots()[index]), FormulaNodes.GetContextValue(ref state, state.get_Slots()[index + 1]), FormulaNodes.GetContextValue(ref state, state.get_Slots()[index + 2]), FormulaNodes.HasContextValue(ref state, state.get_Slots()[index + 3])));
				return;
			}
			sink.method_1(state.get_Error());
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (this.CheckExactCount(ref state, 4))
			{
				slot.StoreNumberValue(ref state, FormulaNodes.FourArgumentMath.Compute(ref state, FormulaNodes.EvaluateNumber(ref state, this.arguments[0]), FormulaNodes.EvaluateNumber(ref state, this.arguments[1]), FormulaNodes.EvaluateNumber(ref state, this.arguments[2]), FormulaNodes.EvaluateBoolean(ref state, this.arguments[3])));
				return;
			}
			state.WriteResult(ref slot);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (this.CheckExactCount(ref state, 4))
			{
				return FormulaNodes.FourArgumentMath.Compute(ref state, FormulaNodes.EvaluateNumber(ref state, this.arguments[0]), FormulaNodes.EvaluateNumber(ref state, this.arguments[1]), FormulaNodes.EvaluateNumber(ref state, this.arguments[2]), FormulaNodes.EvaluateBoolean(ref state, this.arguments[3]));
			}
			return 0.0;
		}
	}
}
