using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// SERIESSUM(x, n, m, coefficients): the power series a1 x^n + a2 x^(n+m) + a3 x^(n+2m) + ...
	/// </summary>
	internal sealed class SeriesSumFunction : FormulaNodes.CollectedNumbersFunction
	{
		internal SeriesSumFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner) : base(engine, kind, args, owner)
		{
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
			return this.ComputeOverNumbers(ref state, 3, delegate(ref CalcEngine.EvalState list, double[] coefficients, int start, int count)
			{
				double result = 0.0;
				for (int i = start; i < start + count; i++)
				{
					result += coefficients[i] * global::MathHelper.Power(x, power);
					power += step;
				}
				return list.ValidateNumber(result);
			});
		}
	}
}
