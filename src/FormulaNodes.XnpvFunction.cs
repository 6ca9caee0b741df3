using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// XNPV(rate, values, dates): the net present value of payments made on the given dates,
	/// each discounted by (1 + rate) ^ ((date - first date) / 365).
	/// </summary>
	internal sealed class XnpvFunction : FormulaNodes.BondFunctionBase
	{
		internal XnpvFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner, bool use1904) : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, owner, use1904)
		{
		}

		internal override void PutNumber(ref CalcEngine.EvalState state, double value)
		{
			state.Iteration.AddNumber(value);
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			result.SetNumber(this.ReadDouble(ref state));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, this.ReadDouble(ref state));
		}

		/// <summary>
		/// The payments and then the dates are collected on the iteration value stack and dropped
		/// again afterwards. Lists of different lengths, an empty list, a date before the first
		/// date or a date outside the valid range is #NUM!.
		/// </summary>
		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (!this.CheckExactCount(ref state, 3))
			{
				return 0.0;
			}
			double rate = this.EvaluateValue(ref state, this.arguments[0]);
			state.Iteration.Begin();
			FormulaNode savedOwner = state.Iteration.Owner;
			IterationState.AccumulatorMode savedMode = state.Iteration.Mode;
			int start = state.Iteration.ValueCount();
			state.Iteration.Mode = IterationState.AccumulatorMode.Numbers;
			state.Iteration.Owner = this;
			this.arguments[1].WriteBack(ref state);
			int dateStart = state.Iteration.ValueCount();
			this.arguments[2].WriteBack(ref state);
			int count = dateStart - start;
			double result = 0.0;
			if (!state.HasError())
			{
				if (count == 0 || state.Iteration.ValueCount() - dateStart != count)
				{
					state.set_Error(ValueError.Num);
				}
				else
				{
					double[] values = state.Iteration.GetValues();
					double first = Math.Floor(values[dateStart]);
					for (int i = 0; i < count; i++)
					{
						double date = Math.Floor(values[dateStart + i]);
						if (date < first || !DateHelper.IsValidSerial(date, this.Is1904System()))
						{
							state.set_Error(ValueError.Num);
							result = 0.0;
							break;
						}
						result += values[start + i] / global::MathHelper.Power(1.0 + rate, (date - first) / 365.0);
					}
					if (!state.HasError())
					{
						result = state.ValidateNumber(result);
					}
				}
			}
			state.Iteration.Truncate(start);
			state.Iteration.Mode = savedMode;
			state.Iteration.Owner = savedOwner;
			state.Iteration.End();
			return result;
		}
	}
}
