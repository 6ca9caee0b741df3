using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// PMT(rate, nper, pv, [fv], [type]): the payment per period of an annuity.
	/// </summary>
	internal sealed class CashFlowEvaluator : FormulaNodes.VariadicFunction
	{
		internal CashFlowEvaluator(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, arguments, 59)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			result.SetNumber(CashFlowEvaluator.Payment(ref state, this.arguments[0].ReadDouble(ref state), this.arguments[1].ReadDouble(ref state), this.arguments[2].ReadDouble(ref state), (this.ArgumentCount() > 3) ? this.arguments[3].ReadDouble(ref state) : 0.0, (this.ArgumentCount() > 4) ? this.arguments[4].ReadDouble(ref state) : 0.0));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			sink.SetNumber(CashFlowEvaluator.Payment(ref state, state.get_Slots()[index].EvaluateDouble(ref state), state.get_Slots()[index + 1].EvaluateDouble(ref state), state.get_Slots()[index + 2].EvaluateDouble(ref state), (this.ArgumentCount() > 3) ? state.get_Slots()[index + 3].EvaluateDouble(ref state) : 0.0, (this.ArgumentCount() > 4) ? state.get_Slots()[index + 4].EvaluateDouble(ref state) : 0.0));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, CashFlowEvaluator.Payment(ref state, this.arguments[0].ReadDouble(ref state), this.arguments[1].ReadDouble(ref state), this.arguments[2].ReadDouble(ref state), (this.ArgumentCount() > 3) ? this.arguments[3].ReadDouble(ref state) : 0.0, (this.ArgumentCount() > 4) ? this.arguments[4].ReadDouble(ref state) : 0.0));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return CashFlowEvaluator.Payment(ref state, this.arguments[0].ReadDouble(ref state), this.arguments[1].ReadDouble(ref state), this.arguments[2].ReadDouble(ref state), (this.ArgumentCount() > 3) ? this.arguments[3].ReadDouble(ref state) : 0.0, (this.ArgumentCount() > 4) ? this.arguments[4].ReadDouble(ref state) : 0.0);
		}

		/// <summary>
		/// The payment that, together with the present value and paid over periods periods at
		/// rate, leaves futureValue: -(pv (1+r)^n + fv) r / ((1 + r type) ((1+r)^n - 1)), or
		/// -(pv + fv) / n at a rate of zero. A nonzero type means payments at the start of each
		/// period. Zero periods, or a result that is not finite, is #NUM!.
		/// </summary>
		internal static double Payment(ref CalcEngine.EvalState state, double rate, double periods, double presentValue, double futureValue, double type)
		{
			if (periods != 0.0)
			{
				double result;
				if (rate == 0.0)
				{
					result = -(presentValue + futureValue) / periods;
				}
				else
				{
					double growth = global::MathHelper.Power(1.0 + rate, periods);
					result = -(presentValue * growth + futureValue) * rate / ((type != 0.0 ? 1.0 + rate : 1.0) * (growth - 1.0));
				}
				double magnitude = Math.Abs(result);
				if (magnitude <= double.MaxValue)
				{
					return magnitude >= 2.2250738585072014E-308 ? result : 0.0;
				}
			}
			state.set_Error(ValueError.Num);
			return 0.0;
		}
	}
}
