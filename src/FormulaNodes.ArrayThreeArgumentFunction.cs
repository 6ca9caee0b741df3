internal partial class FormulaNodes
{
	internal sealed partial class ArrayThreeArgumentFunction : FormulaNodes.ArgumentCheckedFunctionBase
	{
		/// <summary>
		/// Unless the node is inline or the state is recursive, evaluation goes straight to BindTo.
		/// Otherwise each of the three arguments is pushed onto its own slot level and checked with
		/// method_58. A true result from any of them routes the result through EvaluateRangeArgs
		/// instead of BindTo.
		/// </summary>
		internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter target)
		{
			if (!this.IsInline() && !state.get_IsRecursive())
			{
				this.BindTo(ref state, target);
				return;
			}
			if (this.CheckExactCount(ref state, 3))
			{
				// The value returned here is written back through set_IsIterating once the levels
				// are popped, so the caller's iterating state survives this call.
				bool wasIterating = state.TakeFlag();
				int baseSlot = state.get_SlotIndex();
				bool flag = false;
				// Arguments that return a number are evaluated with Emit, and all others with
				// BindTo; each one lands in the writer of the level just pushed.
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
				// With flag set, EvaluateRangeArgs starts at baseSlot + 1, one past the index
				// recorded before the first push, and the value in that slot is copied to target.
				// Without it, BindTo evaluates the arguments again from their nodes.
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
				// Pops exactly the levels pushed since baseSlot was recorded, on the error path
				// too, so the slot stack is back where it started.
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

		/// <summary>
		/// Reads argument i from slot index + i, all three as numbers through GetContextValue, and
		/// hands them to ComputeLogNormal in argument order.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
		{
			if (this.CheckExactCount(ref state, 3))
			{
				sink.SetNumber(FormulaNodes.LogNormalFunction.ComputeLogNormal(ref state, FormulaNodes.GetContextValue(ref state, state.get_Slots()[index]), FormulaNodes.GetContextValue(ref state, state.get_Slots()[index + 1]), FormulaNodes.GetContextValue(ref state, state.get_Slots()[index + 2])));
				return;
			}
			sink.method_1(state.get_Error());
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (this.CheckExactCount(ref state, 3))
			{
				slot.StoreNumberValue(ref state, FormulaNodes.LogNormalFunction.ComputeLogNormal(ref state, FormulaNodes.EvaluateNumber(ref state, this.arguments[0]), FormulaNodes.EvaluateNumber(ref state, this.arguments[1]), FormulaNodes.EvaluateNumber(ref state, this.arguments[2])));
				return;
			}
			state.WriteResult(ref slot);
		}

		/// <summary>
		/// On a wrong argument count this returns 0.0; the other paths read that failure from
		/// state.get_Error().
		/// </summary>
		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (this.CheckExactCount(ref state, 3))
			{
				return FormulaNodes.LogNormalFunction.ComputeLogNormal(ref state, FormulaNodes.EvaluateNumber(ref state, this.arguments[0]), FormulaNodes.EvaluateNumber(ref state, this.arguments[1]), FormulaNodes.EvaluateNumber(ref state, this.arguments[2]));
			}
			return 0.0;
		}
	}
}
