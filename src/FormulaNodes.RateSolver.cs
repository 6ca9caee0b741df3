using System;

internal partial class FormulaNodes
{
	/// <summary>
	/// RATE(nper, pmt, pv, [fv], [type], [guess]): the interest rate per period of an annuity.
	/// </summary>
	internal sealed partial class RateSolver
	{
		/// <summary>
		/// 60 is passed to the base as the function id.
		/// </summary>
		internal RateSolver(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, arguments, 60)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			// BindTo goes through ReadDouble, so both paths use the same argument defaults.
			result.SetNumber(this.ReadDouble(ref state));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			// An omitted fv or type is 0 and an omitted guess is 0.1. The count checks keep slots
			// beyond the supplied arguments from being read.
			sink.SetNumber(RateSolver.Solve(ref state, state.get_Slots()[index].EvaluateDouble(ref state), state.get_Slots()[index + 1].EvaluateDouble(ref state), state.get_Slots()[index + 2].EvaluateDouble(ref state), (this.ArgumentCount() > 3) ? state.get_Slots()[index + 3].EvaluateDouble(ref state) : 0.0, (this.ArgumentCount() > 4) ? state.get_Slots()[index + 4].EvaluateDouble(ref state) : 0.0, (this.ArgumentCount() > 5) ? state.get_Slots()[index + 5].EvaluateDouble(ref state) : 0.1));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, this.ReadDouble(ref state));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			// Same defaults as the slot path: fv 0, type 0, guess 0.1.
			return RateSolver.Solve(ref state, this.arguments[0].ReadDouble(ref state), this.arguments[1].ReadDouble(ref state), this.arguments[2].ReadDouble(ref state), (this.ArgumentCount() > 3) ? this.arguments[3].ReadDouble(ref state) : 0.0, (this.ArgumentCount() > 4) ? this.arguments[4].ReadDouble(ref state) : 0.0, (this.ArgumentCount() > 5) ? this.arguments[5].ReadDouble(ref state) : 0.1);
		}
	}
}
