using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// XIRR(values, dates, [guess]): the rate at which the payments, discounted by
	/// (1 + rate) ^ ((date - first date) / 365), add up to zero.
	/// </summary>
	internal partial class YearFrac
	{
		private const int MaxIterations = 100;

		private const double Accuracy = 1e-8;

		internal override void PutNumber(ref CalcEngine.EvalState state, double value)
		{
			state.Iteration.AddNumber(value);
		}

		/// <summary>
		/// Collects the payments and then the dates on the iteration value stack and solves for the
		/// rate with Newton's method, starting at guess. Lists of different lengths, a list
		/// without both a positive and a negative payment, a date before the first date or outside
		/// the valid range, or no convergence within 100 steps is #NUM!.
		/// </summary>
		private double ComputeInternalRate(ref CalcEngine.EvalState state, ResultWriter values, ResultWriter dates, double guess)
		{
			if (state.HasError())
			{
				return 0.0;
			}
			state.Iteration.Begin();
			FormulaNode savedOwner = state.Iteration.Owner;
			IterationState.AccumulatorMode savedMode = state.Iteration.Mode;
			int start = state.Iteration.ValueCount();
			state.Iteration.Mode = IterationState.AccumulatorMode.Numbers;
			state.Iteration.Owner = this;
			values.PushToState(ref state);
			int dateStart = state.Iteration.ValueCount();
			dates.PushToState(ref state);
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
					result = Solve(ref state, state.Iteration.GetValues(), start, dateStart, count, guess);
				}
			}
			state.Iteration.Truncate(start);
			state.Iteration.Mode = savedMode;
			state.Iteration.Owner = savedOwner;
			state.Iteration.End();
			return result;
		}

		private double Solve(ref CalcEngine.EvalState state, double[] stack, int start, int dateStart, int count, double guess)
		{
			double first = Math.Floor(stack[dateStart]);
			bool positive = false;
			bool negative = false;
			double[] years = new double[count];
			for (int i = 0; i < count; i++)
			{
				double date = Math.Floor(stack[dateStart + i]);
				if (date < first || !DateHelper.IsValidSerial(date, this.Is1904System()))
				{
					state.set_Error(ValueError.Num);
					return 0.0;
				}
				years[i] = (date - first) / 365.0;
				positive |= stack[start + i] > 0.0;
				negative |= stack[start + i] < 0.0;
			}
			if (!positive || !negative)
			{
				state.set_Error(ValueError.Num);
				return 0.0;
			}
			double rate = guess;
			for (int step = 0; step < MaxIterations; step++)
			{
				if (rate <= -1.0)
				{
					break;
				}
				double value = 0.0;
				double slope = 0.0;
				for (int i = 0; i < count; i++)
				{
					double factor = Math.Pow(1.0 + rate, years[i]);
					value += stack[start + i] / factor;
					slope -= years[i] * stack[start + i] / (factor * (1.0 + rate));
				}
				if (slope == 0.0 || double.IsNaN(value) || double.IsInfinity(value))
				{
					break;
				}
				double next = rate - value / slope;
				if (Math.Abs(next - rate) < Accuracy)
				{
					return state.ValidateNumber(next);
				}
				rate = next;
			}
			state.set_Error(ValueError.Num);
			return 0.0;
		}
	}
}
