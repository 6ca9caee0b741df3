using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// IFERROR(value, value if error): value, or the second argument when value is an error.
	/// </summary>
	internal sealed class IfErrorFunction : ArgumentCheckedFunctionBase
	{
		internal IfErrorFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) : base(engine, kind, FunctionFlags.ResultTypeMask | FunctionFlags.flag_15, args, parent)
		{
		}

		/// <summary>
		/// The first argument is read as a value; when that is an error (or evaluating it raised
		/// one), the error is dropped and the second argument is read instead.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (!CheckExactCount(ref state, 2))
			{
				result.method_42(ref state, state.get_Error());
				return;
			}
			arguments[0].BindTo(ref state, result);
			result.ApplyValueTo(ref state);
			if (state.HasError() || result.GetKind() == ArgumentKind.ErrorValue)
			{
				state.ClearError();
				arguments[1].BindTo(ref state, result);
				result.ApplyValueTo(ref state);
			}
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			BindTo(ref state, result);
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			state.PushLevel();
			ResultWriter result = state.CurrentNode2();
			BindTo(ref state, result);
			switch (result.GetKind())
			{
			case ArgumentKind.Number2:
				slot.StoreNumberValue(ref state, result.method_14());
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
			default:
				slot.StoreNumberValue(ref state, 0.0);
				break;
			}
			state.PopLevel();
		}
	}
}
