using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// LOGNORMDIST(x, mean, standard deviation): the cumulative log-normal distribution.
	/// </summary>
	internal sealed partial class LogNormalInvFunction
	{
		/// <summary>
		/// The standard normal distribution at (ln x - mean) / deviation. An x or deviation that
		/// is not positive is #NUM!.
		/// </summary>
		internal static double ComputeLogNormalDistribution(ref CalcEngine.EvalState state, double x, double mean, double deviation)
		{
			if (!(x > 0.0 && deviation > 0.0))
			{
				state.set_Error(ValueError.Num);
				return 0.0;
			}
			return state.ValidateNumber(NormalMath.StandardNormalCdf((Math.Log(x) - mean) / deviation));
		}
	}
}
