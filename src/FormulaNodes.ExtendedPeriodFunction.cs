using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// AMORDEGRC: the depreciation of one accounting period on the French declining-balance
	/// method. The rate is raised by a coefficient that depends on the life of the asset (1 / rate)
	/// and every amount is rounded to a whole number.
	/// </summary>
	internal partial class ExtendedPeriodFunction
	{
		internal override double ReadDouble(ref CalcEngine.EvalState data)
		{
			if (CheckCountRange(ref data, 6, 7))
				return ComputeDepreciation(ref data, EvaluateValue(ref data, arguments[0]), CountValues(ref data, arguments[1]), CountValues(ref data, arguments[2]), EvaluateValue(ref data, arguments[3]), CountValues(ref data, arguments[4]), EvaluateValue(ref data, arguments[5]), ArgumentCount() == 7 ? CountValues(ref data, arguments[6]) : 0);
			return 0d;
		}

		/// <summary>
		/// The first period takes the part of a year from purchase to the end of the first
		/// period; each later one takes rate times the value left. When the amount of a period
		/// would pass the salvage value, that period takes half of the value left (when it is the
		/// last but one or last period asked for) and later periods nothing.
		/// </summary>
		private double ComputeDepreciation(ref CalcEngine.EvalState data, double cost, int purchased, int firstPeriod, double salvage, int period, double rate, int basis)
		{
			if (data.HasError())
				return 0d;
			if (!AmortizationFunction.CheckArguments(ref data, cost, purchased, firstPeriod, salvage, period, rate, basis))
				return 0d;
			double life = 1d / rate;
			double coefficient;
			if (life < 3d)
				coefficient = 1d;
			else if (life < 5d)
				coefficient = 1.5;
			else if (life <= 6d)
				coefficient = 2d;
			else
				coefficient = 2.5;
			rate *= coefficient;
			double amount = Math.Round(DaySpanAmount.ComputeYearFraction(ref data, purchased, firstPeriod, basis, Is1904System()) * rate * cost, MidpointRounding.AwayFromZero);
			cost -= amount;
			double rest = cost - salvage;
			for (int n = 0; n < period; n++)
			{
				amount = Math.Round(rate * cost, MidpointRounding.AwayFromZero);
				rest -= amount;
				if (rest < 0d)
				{
					if (period - n <= 1)
						return Math.Round(cost * 0.5, MidpointRounding.AwayFromZero);
					return 0d;
				}
				cost -= amount;
			}
			return data.ValidateNumber(amount);
		}
	}

	/// <summary>
	/// AMORLINC: the depreciation of one accounting period on the French linear method. The first
	/// period takes the part of a year from purchase to the end of the first period, the full
	/// periods rate times cost, and the period after them what is left above the salvage value.
	/// </summary>
	internal sealed class AmortizationFunction : BondFunctionBase
	{
		/// <summary>
		/// Accepts six or seven arguments. The seventh is basis and defaults to 0.
		/// </summary>
		internal AmortizationFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent, bool option)
			: base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent, option)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState data, ResultWriter writer)
		{
			writer.SetNumber(ReadDouble(ref data));
		}

		internal override void StoreError(ref CalcEngine.EvalState data, int argumentNumber, ResultSink sink)
		{
			if (CheckCountRange(ref data, 6, 7) && !data.HasError())
				sink.SetNumber(ComputeDepreciation(ref data, EvaluateNumber(ref data, data.Slots[argumentNumber]), CountCellsValue(ref data, data.Slots[argumentNumber + 1]), CountCellsValue(ref data, data.Slots[argumentNumber + 2]), EvaluateNumber(ref data, data.Slots[argumentNumber + 3]), CountCellsValue(ref data, data.Slots[argumentNumber + 4]), EvaluateNumber(ref data, data.Slots[argumentNumber + 5]), ArgumentCount() == 7 ? CountCellsValue(ref data, data.Slots[argumentNumber + 6]) : 0));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState data, ref Worksheet2.ResultSlot returnData)
		{
			if (CheckCountRange(ref data, 6, 7))
			{
				double value = ReadDouble(ref data);
				if (!data.HasError())
				{
					returnData.StoreNumberValue(ref data, value);
					return;
				}
			}
			data.WriteResult(ref returnData);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState data)
		{
			if (CheckCountRange(ref data, 6, 7))
				return ComputeDepreciation(ref data, EvaluateValue(ref data, arguments[0]), CountValues(ref data, arguments[1]), CountValues(ref data, arguments[2]), EvaluateValue(ref data, arguments[3]), CountValues(ref data, arguments[4]), EvaluateValue(ref data, arguments[5]), ArgumentCount() == 7 ? CountValues(ref data, arguments[6]) : 0);
			return 0d;
		}

		private double ComputeDepreciation(ref CalcEngine.EvalState data, double cost, int purchased, int firstPeriod, double salvage, int period, double rate, int basis)
		{
			if (data.HasError())
				return 0d;
			if (!CheckArguments(ref data, cost, purchased, firstPeriod, salvage, period, rate, basis))
				return 0d;
			double fullAmount = cost * rate;
			double firstAmount = DaySpanAmount.ComputeYearFraction(ref data, purchased, firstPeriod, basis, Is1904System()) * rate * cost;
			if (data.HasError())
				return 0d;
			int fullPeriods = (int)((cost - salvage - firstAmount) / fullAmount);
			if (period == 0)
				return data.ValidateNumber(firstAmount);
			if (period <= fullPeriods)
				return data.ValidateNumber(fullAmount);
			if (period == fullPeriods + 1)
				return data.ValidateNumber(cost - salvage - fullAmount * fullPeriods - firstAmount);
			return 0d;
		}

		/// <summary>
		/// The checks both French methods make: #NUM! for a negative cost, salvage or period, a
		/// salvage above cost, a rate of 0 or less, a first period before the purchase, or a
		/// basis other than 0, 1, 3 and 4.
		/// </summary>
		internal static bool CheckArguments(ref CalcEngine.EvalState data, double cost, int purchased, int firstPeriod, double salvage, int period, double rate, int basis)
		{
			if (cost < 0d || salvage < 0d || salvage > cost || period < 0 || rate <= 0d || purchased > firstPeriod || basis < 0 || basis > 4 || basis == 2)
			{
				data.set_Error(ValueError.Num);
				return false;
			}
			return true;
		}
	}
}
