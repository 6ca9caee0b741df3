/*
 * Evaluates a three-argument function of an integer count, a number and a flag through
 * ThreeArgumentLookup.Compute. BindTo, ReadCoordinate and ReadDouble read the argument nodes with
 * EvaluateCount, EvaluateNumber and EvaluateBoolean. StoreError reads the same values from slots
 * index to index + 2 with CountCells, GetContextValue and HasContextValue. Emit pushes a slot
 * level per argument and uses EvaluateRangeArgs when method_58 accepts any of them, BindTo
 * otherwise.
 */
using SpreadsheetGear;

internal partial class FormulaNodes
{
	internal sealed class ThreeArgumentLookupFunction : FormulaNodes.ArgumentCheckedFunctionBase
	{
		internal ThreeArgumentLookupFunction(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode source) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, source)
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
				target.SetNumber(FormulaNodes.ThreeArgumentLookup.Compute(ref state, FormulaNodes.EvaluateCount(ref state, this.arguments[0]), FormulaNodes.EvaluateNumber(ref state, this.arguments[1]), FormulaNodes.EvaluateBoolean(ref state, this.arguments[2])));
				return;
			}
			target.method_1(state.get_Error());
		}

		internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter target)
		{
			// Only inline nodes or recursive evaluation take the slot-pushing path; everything
			// else is evaluated once by BindTo.
			if (!this.IsInline() && !state.get_IsRecursive())
			{
				this.BindTo(ref state, target);
				return;
			}
			if (this.CheckExactCount(ref state, 3))
			{
				// The flag returned by TakeFlag is written back with set_IsIterating after the
				// levels pushed from baseSlot are popped.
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
					// AcceptsArgumentIndex is true for every index, so method_58 sees all three
					// arguments, and one true result is enough to set flag.
					if (this.AcceptsArgumentIndex(index))
					{
						if (this.method_58(ref state, argument, result))
						{
							flag = true;
						}
					}
				}
				// With flag set, EvaluateRangeArgs starts at baseSlot + 1 and that slot's value is
				// copied into target; with flag clear, BindTo evaluates all three nodes again.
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
			if (this.CheckExactCount(ref state, 3))
			{
				// Slot index holds the count, index + 1 the number and index + 2 the flag; with
				// index 7 they are slots 7, 8 and 9.
				sink.SetNumber(FormulaNodes.ThreeArgumentLookup.Compute(ref state, FormulaNodes.CountCells(ref state, state.get_Slots()[index]), FormulaNodes.GetContextValue(ref state, state.get_Slots()[index + 1]), FormulaNodes.HasContextValue(ref state, state.get_Slots()[index + 2])));
				return;
			}
			sink.method_1(state.get_Error());
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (this.CheckExactCount(ref state, 3))
			{
				slot.StoreNumberValue(ref state, FormulaNodes.ThreeArgumentLookup.Compute(ref state, FormulaNodes.EvaluateCount(ref state, this.arguments[0]), FormulaNodes.EvaluateNumber(ref state, this.arguments[1]), FormulaNodes.EvaluateBoolean(ref state, this.arguments[2])));
				return;
			}
			state.WriteResult(ref slot);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (this.CheckExactCount(ref state, 3))
			{
				return FormulaNodes.ThreeArgumentLookup.Compute(ref state, FormulaNodes.EvaluateCount(ref state, this.arguments[0]), FormulaNodes.EvaluateNumber(ref state, this.arguments[1]), FormulaNodes.EvaluateBoolean(ref state, this.arguments[2]));
			}
			// A wrong count yields 0.0 on the scalar path.
			return 0.0;
		}
	}
}
