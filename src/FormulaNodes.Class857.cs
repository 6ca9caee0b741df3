using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// SERIESSUM(x, n, m, coefficients): the power series a1 x^n + a2 x^(n+m) + a3 x^(n+2m) + ...
	/// </summary>
	internal sealed class Class857 : FormulaNodes.ArrayFunctionBase
	{
		internal Class857(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner) : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, owner)
		{
		}

		internal override void PutNumber(ref CalcEngine.EvalState state, double value)
		{
			state.Iteration.AddNumber(value);
		}

		/// <summary>
		/// x, n and m are read as numbers; the coefficients are collected on the iteration value
		/// stack and dropped again afterwards.
		/// </summary>
		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (!this.CheckExactCount(ref state, 4))
			{
				return 0.0;
			}
			double x = this.EvaluateValue(ref state, this.arguments[0]);
			double power = this.EvaluateValue(ref state, this.arguments[1]);
			double step = this.EvaluateValue(ref state, this.arguments[2]);
			state.Iteration.Begin();
			FormulaNode savedOwner = state.Iteration.Owner;
			IterationState.AccumulatorMode savedMode = state.Iteration.Mode;
			int start = state.Iteration.ValueCount();
			state.Iteration.Mode = IterationState.AccumulatorMode.Numbers;
			state.Iteration.Owner = this;
			this.arguments[3].WriteBack(ref state);
			double result = 0.0;
			if (!state.HasError())
			{
				double[] coefficients = state.Iteration.GetValues();
				for (int i = start; i < state.Iteration.ValueCount(); i++)
				{
					result += coefficients[i] * global::MathHelper.Power(x, power);
					power += step;
				}
				result = state.ValidateNumber(result);
			}
			state.Iteration.Truncate(start);
			state.Iteration.Mode = savedMode;
			state.Iteration.Owner = savedOwner;
			state.Iteration.End();
			return result;
		}
	}
}
