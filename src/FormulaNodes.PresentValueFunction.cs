using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// PV(rate, nper, pmt, [fv], [type]): the present value of an annuity,
	/// -(pmt (1 + rate type) ((1+rate)^nper - 1) / rate + fv) / (1+rate)^nper, or
	/// -(pmt nper + fv) at a rate of zero. A nonzero type means payments at the start of each
	/// period.
	/// </summary>
	internal sealed class PresentValueFunction : VariadicFunction
	{
		internal PresentValueFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, arguments, 56)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(this.ReadDouble(ref state));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			sink.SetNumber(PresentValue(ref state, state.get_Slots()[index].EvaluateDouble(ref state), state.get_Slots()[index + 1].EvaluateDouble(ref state), state.get_Slots()[index + 2].EvaluateDouble(ref state), (this.ArgumentCount() > 3) ? state.get_Slots()[index + 3].EvaluateDouble(ref state) : 0.0, (this.ArgumentCount() > 4) ? state.get_Slots()[index + 4].EvaluateDouble(ref state) : 0.0));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return PresentValue(ref state, this.arguments[0].ReadDouble(ref state), this.arguments[1].ReadDouble(ref state), this.arguments[2].ReadDouble(ref state), (this.ArgumentCount() > 3) ? this.arguments[3].ReadDouble(ref state) : 0.0, (this.ArgumentCount() > 4) ? this.arguments[4].ReadDouble(ref state) : 0.0);
		}

		internal static double PresentValue(ref CalcEngine.EvalState state, double rate, double periods, double payment, double futureValue, double type)
		{
			double result;
			if (rate == 0.0)
				result = -(payment * periods + futureValue);
			else
			{
				double growth = global::MathHelper.Power(1.0 + rate, periods);
				result = -(payment * (type != 0.0 ? 1.0 + rate : 1.0) * (growth - 1.0) / rate + futureValue) / growth;
			}
			return state.ValidateNumber(result);
		}
	}

	/// <summary>
	/// FV(rate, nper, pmt, [pv], [type]): the future value of an annuity,
	/// -(pv (1+rate)^nper + pmt (1 + rate type) ((1+rate)^nper - 1) / rate), or
	/// -(pv + pmt nper) at a rate of zero. IPMT and PPMT (InterestFunction) use FutureValue too.
	/// </summary>
	internal sealed class PeriodFunction : VariadicFunction
	{
		internal PeriodFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, arguments, 57)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(this.ReadDouble(ref state));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			sink.SetNumber(FutureValue(ref state, state.get_Slots()[index].EvaluateDouble(ref state), state.get_Slots()[index + 1].EvaluateDouble(ref state), state.get_Slots()[index + 2].EvaluateDouble(ref state), (this.ArgumentCount() > 3) ? state.get_Slots()[index + 3].EvaluateDouble(ref state) : 0.0, (this.ArgumentCount() > 4) ? state.get_Slots()[index + 4].EvaluateDouble(ref state) : 0.0));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return FutureValue(ref state, this.arguments[0].ReadDouble(ref state), this.arguments[1].ReadDouble(ref state), this.arguments[2].ReadDouble(ref state), (this.ArgumentCount() > 3) ? this.arguments[3].ReadDouble(ref state) : 0.0, (this.ArgumentCount() > 4) ? this.arguments[4].ReadDouble(ref state) : 0.0);
		}

		internal static double FutureValue(ref CalcEngine.EvalState state, double rate, double periods, double payment, double presentValue, double type)
		{
			double result;
			if (rate == 0.0)
				result = -(presentValue + payment * periods);
			else
			{
				double growth = global::MathHelper.Power(1.0 + rate, periods);
				result = -(presentValue * growth + payment * (type != 0.0 ? 1.0 + rate : 1.0) * (growth - 1.0) / rate);
			}
			return state.ValidateNumber(result);
		}
	}

	/// <summary>
	/// NPER(rate, pmt, pv, [fv], [type]): the number of periods of an annuity,
	/// ln((k - fv) / (k + pv)) / ln(1 + rate) with k = pmt (1 + rate type) / rate, or
	/// -(pv + fv) / pmt at a rate of zero. A logarithm of 0 or less, or a zero payment at a zero
	/// rate, gives #NUM!.
	/// </summary>
	internal sealed class PeriodCountFunction : VariadicFunction
	{
		internal PeriodCountFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, arguments, 58)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(this.ReadDouble(ref state));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			sink.SetNumber(PeriodCount(ref state, state.get_Slots()[index].EvaluateDouble(ref state), state.get_Slots()[index + 1].EvaluateDouble(ref state), state.get_Slots()[index + 2].EvaluateDouble(ref state), (this.ArgumentCount() > 3) ? state.get_Slots()[index + 3].EvaluateDouble(ref state) : 0.0, (this.ArgumentCount() > 4) ? state.get_Slots()[index + 4].EvaluateDouble(ref state) : 0.0));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return PeriodCount(ref state, this.arguments[0].ReadDouble(ref state), this.arguments[1].ReadDouble(ref state), this.arguments[2].ReadDouble(ref state), (this.ArgumentCount() > 3) ? this.arguments[3].ReadDouble(ref state) : 0.0, (this.ArgumentCount() > 4) ? this.arguments[4].ReadDouble(ref state) : 0.0);
		}

		private static double PeriodCount(ref CalcEngine.EvalState state, double rate, double payment, double presentValue, double futureValue, double type)
		{
			if (rate == 0.0)
			{
				if (payment != 0.0)
					return state.ValidateNumber(-(presentValue + futureValue) / payment);
			}
			else if (rate > -1.0)
			{
				double k = payment * (type != 0.0 ? 1.0 + rate : 1.0) / rate;
				double ratio = (k - futureValue) / (k + presentValue);
				if (ratio > 0.0)
					return state.ValidateNumber(Math.Log(ratio) / Math.Log(1.0 + rate));
			}
			state.set_Error(ValueError.Num);
			return 0.0;
		}
	}

	/// <summary>
	/// NPV(rate, value1, ...): the sum of value_i / (1 + rate)^i over the numbers in the value
	/// arguments, i counting from 1. A rate of -1 gives #DIV/0!. Iteration.Count is the period of
	/// the next value and Iteration.SecondarySum holds 1 + rate while the values are gathered.
	/// </summary>
	internal sealed class NetPresentValueFunction : ArrayFunction
	{
		internal NetPresentValueFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments)
			: base(kind, arguments, 11)
		{
		}

		internal override void PutNumber(ref CalcEngine.EvalState state, double value)
		{
			state.Iteration.Count++;
			state.Iteration.Total += value / global::MathHelper.Power(state.Iteration.SecondarySum, state.Iteration.Count);
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(this.Evaluate(ref state, true));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return this.Evaluate(ref state, false);
		}

		/// <summary>
		/// Only the value arguments are handed to the accumulator; the rate is read on its own.
		/// </summary>
		private double Evaluate(ref CalcEngine.EvalState state, bool asArray)
		{
			double rate = this.arguments[0].ReadDouble(ref state);
			if (rate == -1.0)
			{
				state.set_Error(ValueError.Div0);
				return 0.0;
			}
			FormulaNode saveOwner = state.Iteration.Owner;
			IterationState.AccumulatorMode saveMode = state.Iteration.Mode;
			double saveTotal = state.Iteration.Total;
			double saveFactor = state.Iteration.SecondarySum;
			int saveCount = state.Iteration.Count;
			state.Iteration.Total = 0.0;
			state.Iteration.SecondarySum = 1.0 + rate;
			state.Iteration.Count = 0;
			state.Iteration.Mode = IterationState.AccumulatorMode.Numbers;
			state.Iteration.Owner = this;
			for (int i = 1; i < this.ArgumentCount(); i++)
			{
				if (asArray)
				{
					state.PushLevel();
					ResultWriter value = state.CurrentNode2();
					this.arguments[i].Emit(ref state, value);
					value.PushToState(ref state);
					state.PopLevel();
				}
				else
					this.arguments[i].WriteBack(ref state);
			}
			double result = state.ValidateNumber(state.Iteration.Total);
			state.Iteration.Total = saveTotal;
			state.Iteration.SecondarySum = saveFactor;
			state.Iteration.Count = saveCount;
			state.Iteration.Mode = saveMode;
			state.Iteration.Owner = saveOwner;
			return result;
		}
	}

	/// <summary>
	/// MIRR(values, finance_rate, reinvest_rate): the modified internal rate of return of the cash
	/// flows in values, negative flows financed at finance_rate and positive ones reinvested at
	/// reinvest_rate:
	/// (-NPV(reinvest, positives) (1+reinvest)^n / (NPV(finance, negatives) (1+finance)))^(1/(n-1)) - 1.
	/// Without both a positive and a negative flow the result is #DIV/0!.
	/// </summary>
	internal sealed class ModifiedIrrFunction : NumberListFunction
	{
		internal ModifiedIrrFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments)
			: base(kind, arguments, 61)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			this.arguments[0].BindTo(ref state, writer);
			double result = this.ComputeRate(ref state, writer, this.arguments[1].ReadDouble(ref state), this.arguments[2].ReadDouble(ref state));
			writer.SetNumber(result);
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			sink.SetNumber(this.ComputeRate(ref state, state.get_Slots()[index], state.get_Slots()[index + 1].EvaluateDouble(ref state), state.get_Slots()[index + 2].EvaluateDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			state.PushLevel();
			ResultWriter values = state.CurrentNode2();
			this.arguments[0].BindTo(ref state, values);
			double result = this.ComputeRate(ref state, values, this.arguments[1].ReadDouble(ref state), this.arguments[2].ReadDouble(ref state));
			state.PopLevel();
			return result;
		}

		/// <summary>
		/// The rates are taken cell by cell from arrays; the cash flows are one whole argument.
		/// </summary>
		internal override bool AcceptsArgumentIndex(int index)
		{
			return index > 0;
		}

		/// <summary>
		/// The cash flows are gathered on the shared value stack, in rows and then columns as IRR
		/// reads them, and dropped again at the end.
		/// </summary>
		private double ComputeRate(ref CalcEngine.EvalState state, ResultWriter values, double financeRate, double reinvestRate)
		{
			if (state.HasError())
				return 0.0;
			SavedAccumulator saved;
			int start = this.BeginNumberList(ref state, out saved);
			int rows = 1;
			int columns = 1;
			values.GetMaxDimensions(ref rows, ref columns);
			if (rows != 1 && columns != 1)
			{
				state.PushLevel();
				ResultWriter cell = state.CurrentNode2();
				for (int row = 0; row < rows; row++)
				{
					for (int column = 0; column < columns; column++)
					{
						values.VisitAt(ref state, row, column, cell);
						if (cell.GetKind() == ArgumentKind.Number2)
							state.Iteration.AddNumber(cell.NumericValue);
					}
				}
				state.PopLevel();
			}
			else
				values.PushToState(ref state);
			int count = state.Iteration.ValueCount() - start;
			double[] flows = state.Iteration.GetValues();
			double positive = 0.0;
			double negative = 0.0;
			double reinvestFactor = 1.0 + reinvestRate;
			double financeFactor = 1.0 + financeRate;
			for (int i = 0; i < count; i++)
			{
				double flow = flows[start + i];
				if (flow > 0.0)
					positive += flow / global::MathHelper.Power(reinvestFactor, i + 1);
				else if (flow < 0.0)
					negative += flow / global::MathHelper.Power(financeFactor, i + 1);
			}
			EndNumberList(ref state, start, saved);
			if (positive == 0.0 || negative == 0.0 || count < 2)
			{
				state.set_Error(ValueError.Div0);
				return 0.0;
			}
			double ratio = -positive * global::MathHelper.Power(reinvestFactor, count) / (negative * financeFactor);
			return state.ValidateNumber(global::MathHelper.Power(ratio, 1.0 / (count - 1)) - 1.0);
		}
	}

	/// <summary>
	/// DDB(cost, salvage, life, period, [factor]): double-declining (or factor-declining) balance
	/// depreciation for period, never taking the book value below salvage. The book value at the
	/// start of the period is cost (1 - factor / life)^(period - 1). A negative cost or salvage, a
	/// life, period or factor of 0 or less, or a period past the life gives #NUM!.
	/// </summary>
	internal sealed class DoubleDecliningFunction : VariadicFunction
	{
		internal DoubleDecliningFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, arguments, 144)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(this.ReadDouble(ref state));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			sink.SetNumber(Depreciation(ref state, state.get_Slots()[index].EvaluateDouble(ref state), state.get_Slots()[index + 1].EvaluateDouble(ref state), state.get_Slots()[index + 2].EvaluateDouble(ref state), state.get_Slots()[index + 3].EvaluateDouble(ref state), (this.ArgumentCount() > 4) ? state.get_Slots()[index + 4].EvaluateDouble(ref state) : 2.0));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return Depreciation(ref state, this.arguments[0].ReadDouble(ref state), this.arguments[1].ReadDouble(ref state), this.arguments[2].ReadDouble(ref state), this.arguments[3].ReadDouble(ref state), (this.ArgumentCount() > 4) ? this.arguments[4].ReadDouble(ref state) : 2.0);
		}

		private static double Depreciation(ref CalcEngine.EvalState state, double cost, double salvage, double life, double period, double factor)
		{
			if (cost < 0.0 || salvage < 0.0 || life <= 0.0 || period <= 0.0 || factor <= 0.0 || period > life)
			{
				state.set_Error(ValueError.Num);
				return 0.0;
			}
			double rate = Math.Min(factor / life, 1.0);
			double bookValue = cost * global::MathHelper.Power(1.0 - rate, period - 1.0);
			double depreciation = Math.Min(bookValue * rate, Math.Max(bookValue - salvage, 0.0));
			return state.ValidateNumber(depreciation);
		}
	}

	/// <summary>
	/// DB(cost, salvage, life, period, [month]): fixed-declining balance depreciation. The rate is
	/// 1 - (salvage / cost)^(1 / life) rounded to three places; the first period is cut to month
	/// months and, when it is, a period life + 1 takes the remaining months. The period is
	/// truncated; a negative salvage, a life or period below 1, a month outside 1 to 12 or a
	/// period past the last one gives #NUM!.
	/// </summary>
	internal sealed class DecliningBalanceFunction : VariadicFunction
	{
		internal DecliningBalanceFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, arguments, 247)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(this.ReadDouble(ref state));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			sink.SetNumber(Depreciation(ref state, state.get_Slots()[index].EvaluateDouble(ref state), state.get_Slots()[index + 1].EvaluateDouble(ref state), state.get_Slots()[index + 2].EvaluateDouble(ref state), state.get_Slots()[index + 3].EvaluateDouble(ref state), (this.ArgumentCount() > 4) ? state.get_Slots()[index + 4].EvaluateDouble(ref state) : 12.0));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return Depreciation(ref state, this.arguments[0].ReadDouble(ref state), this.arguments[1].ReadDouble(ref state), this.arguments[2].ReadDouble(ref state), this.arguments[3].ReadDouble(ref state), (this.ArgumentCount() > 4) ? this.arguments[4].ReadDouble(ref state) : 12.0);
		}

		private static double Depreciation(ref CalcEngine.EvalState state, double cost, double salvage, double life, double period, double month)
		{
			period = Math.Truncate(period);
			month = Math.Truncate(month);
			double lastPeriod = month < 12.0 ? life + 1.0 : life;
			if (salvage < 0.0 || life < 1.0 || period < 1.0 || month < 1.0 || month > 12.0 || period > lastPeriod)
			{
				state.set_Error(ValueError.Num);
				return 0.0;
			}
			if (cost == 0.0)
				return 0.0;
			double rate = 1.0 - global::MathHelper.Power(salvage / cost, 1.0 / life);
			global::MathHelper.Round(ref rate, 3, global::MathHelper.RoundMode.Nearest);
			double depreciation = cost * rate * month / 12.0;
			double total = depreciation;
			for (double current = 2.0; current <= period; current++)
			{
				if (current > life)
					depreciation = (cost - total) * rate * (12.0 - month) / 12.0;
				else
					depreciation = (cost - total) * rate;
				total += depreciation;
			}
			return state.ValidateNumber(depreciation);
		}
	}
}
