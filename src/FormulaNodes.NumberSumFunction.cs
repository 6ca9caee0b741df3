using System;
using System.Collections.Generic;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// SUM(number1, ...) (id 4): the sum of the numbers in the arguments. SumFunction is IMSUM.
	/// </summary>
	internal sealed class NumberSumFunction : RunningTotalFunction
	{
		internal NumberSumFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments)
			: base(kind, arguments, 4)
		{
		}

		internal override void PutNumber(ref CalcEngine.EvalState state, double value)
		{
			state.Iteration.Total += value;
		}

		internal override void PutNumbers(ref CalcEngine.EvalState state, double[] values, int start, int count)
		{
			double total = state.Iteration.Total;
			for (int i = 0; i < count; i++)
				total += values[start + i];
			state.Iteration.Total = total;
		}

		internal override void PutValues(ref CalcEngine.EvalState state, Worksheet2.ResultSlot[] values, int start, int count)
		{
			double total = state.Iteration.Total;
			for (int i = 0; i < count; i++)
				total += values[start + i].GetNumberValue();
			state.Iteration.Total = total;
		}

		internal override double GetResult(ref CalcEngine.EvalState state, double total, int count)
		{
			return state.ValidateNumber(total);
		}
	}

	/// <summary>
	/// PRODUCT(number1, ...) (id 183): the product of the numbers in the arguments, 0 when there
	/// is none. ProductFunction is the complex-number product.
	/// </summary>
	internal sealed class NumberProductFunction : RunningTotalFunction
	{
		internal NumberProductFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments)
			: base(kind, arguments, 183)
		{
		}

		internal override void PutNumber(ref CalcEngine.EvalState state, double value)
		{
			state.Iteration.Total *= value;
			state.Iteration.Count++;
		}

		internal override double InitialTotal()
		{
			return 1.0;
		}

		internal override double GetResult(ref CalcEngine.EvalState state, double total, int count)
		{
			return count == 0 ? 0.0 : state.ValidateNumber(total);
		}
	}

	/// <summary>
	/// RANK(number, ref, [order]) (id 216): 1 plus the count of the numbers in ref that are
	/// greater than number (smaller, when order is not 0). A number not in ref gives #N/A.
	/// RankFunction is RANK.EQ and RANK.AVG.
	/// </summary>
	internal sealed class NumberRankFunction : NumberListFunction
	{
		internal NumberRankFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments)
			: base(kind, arguments, 216)
		{
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			double number = state.get_Slots()[index].EvaluateDouble(ref state);
			double order = this.ArgumentCount() > 2 ? state.get_Slots()[index + 2].EvaluateDouble(ref state) : 0.0;
			sink.SetNumber(this.Rank(ref state, number, state.get_Slots()[index + 1], order));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			double number = this.arguments[0].ReadDouble(ref state);
			state.PushLevel();
			ResultWriter reference = state.CurrentNode2();
			this.arguments[1].BindTo(ref state, reference);
			double order = this.ArgumentCount() > 2 ? this.arguments[2].ReadDouble(ref state) : 0.0;
			double result = this.Rank(ref state, number, reference, order);
			state.PopLevel();
			return result;
		}

		/// <summary>
		/// The number and the order are taken cell by cell from arrays; ref is one whole argument.
		/// </summary>
		internal override bool AcceptsArgumentIndex(int index)
		{
			return index != 1;
		}

		private double Rank(ref CalcEngine.EvalState state, double number, ResultWriter reference, double order)
		{
			if (state.HasError())
				return 0.0;
			SavedAccumulator saved;
			int start = this.BeginNumberList(ref state, out saved);
			reference.PushToState(ref state);
			double[] values = state.Iteration.GetValues();
			bool found = false;
			int before = 0;
			for (int i = start; i < state.Iteration.ValueCount(); i++)
			{
				double value = values[i];
				if (value == number)
					found = true;
				else if (order == 0.0 ? value > number : value < number)
					before++;
			}
			EndNumberList(ref state, start, saved);
			if (!found)
			{
				state.set_Error(ValueError.NA);
				return 0.0;
			}
			return before + 1;
		}
	}

	/// <summary>
	/// PERCENTRANK(array, x, [significance]) (id 329): the share of the numbers in array that are
	/// below x, (count below) / (n - 1), interpolated between the numbers around an x that is not
	/// in the array, and truncated to significance digits (3 when left out). An x outside the
	/// numbers gives #N/A, a significance below 1 #NUM!. PercentRankFunction is PERCENTRANK.INC
	/// and PERCENTRANK.EXC.
	/// </summary>
	internal sealed class NumberPercentRankFunction : NumberListFunction
	{
		internal NumberPercentRankFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments)
			: base(kind, arguments, 329)
		{
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			double x = state.get_Slots()[index + 1].EvaluateDouble(ref state);
			double significance = this.ArgumentCount() > 2 ? state.get_Slots()[index + 2].EvaluateDouble(ref state) : 3.0;
			sink.SetNumber(this.PercentRank(ref state, state.get_Slots()[index], x, significance));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			state.PushLevel();
			ResultWriter array = state.CurrentNode2();
			this.arguments[0].BindTo(ref state, array);
			double x = this.arguments[1].ReadDouble(ref state);
			double significance = this.ArgumentCount() > 2 ? this.arguments[2].ReadDouble(ref state) : 3.0;
			double result = this.PercentRank(ref state, array, x, significance);
			state.PopLevel();
			return result;
		}

		/// <summary>
		/// x and the significance are taken cell by cell from arrays; the array is one whole
		/// argument.
		/// </summary>
		internal override bool AcceptsArgumentIndex(int index)
		{
			return index != 0;
		}

		private double PercentRank(ref CalcEngine.EvalState state, ResultWriter array, double x, double significance)
		{
			if (state.HasError())
				return 0.0;
			significance = Math.Truncate(significance);
			if (significance < 1.0)
			{
				state.set_Error(ValueError.Num);
				return 0.0;
			}
			SavedAccumulator saved;
			int start = this.BeginNumberList(ref state, out saved);
			array.PushToState(ref state);
			int count = state.Iteration.ValueCount() - start;
			state.Iteration.SortFrom(start);
			double[] values = state.Iteration.GetValues();
			double rank = double.NaN;
			if (count > 0 && x >= values[start] && x <= values[start + count - 1])
			{
				if (count == 1)
					rank = 1.0;
				else
				{
					int below = 0;
					while (values[start + below] < x)
						below++;
					if (values[start + below] == x)
						rank = (double)below / (count - 1);
					else
					{
						// x lies between the number below it, whose rank counts from its first
						// occurrence, and the next number up.
						double lower = values[start + below - 1];
						double upper = values[start + below];
						int lowerIndex = below - 1;
						while (lowerIndex > 0 && values[start + lowerIndex - 1] == lower)
							lowerIndex--;
						rank = (lowerIndex + (x - lower) / (upper - lower) * (below - lowerIndex)) / (count - 1);
					}
				}
			}
			EndNumberList(ref state, start, saved);
			if (double.IsNaN(rank))
			{
				state.set_Error(ValueError.NA);
				return 0.0;
			}
			global::MathHelper.Round(ref rank, (int)Math.Min(significance, 15.0), global::MathHelper.RoundMode.Down);
			return rank;
		}
	}

	/// <summary>
	/// MODE(number1, ...) (id 330): the number that occurs most often in the arguments; of equally
	/// frequent numbers the one met first. No number that occurs twice gives #N/A. ModeFunction is
	/// MODE.SNGL and MODE.MULT.
	/// </summary>
	internal sealed class NumberModeFunction : NumberListFunction
	{
		internal NumberModeFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments)
			: base(kind, arguments, 330)
		{
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(this.Evaluate(ref state, true));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return this.Evaluate(ref state, false);
		}

		private double Evaluate(ref CalcEngine.EvalState state, bool asArray)
		{
			SavedAccumulator saved;
			int start = this.BeginNumberList(ref state, out saved);
			this.PushArguments(ref state, asArray);
			int count = state.Iteration.ValueCount() - start;
			double[] values = state.Iteration.GetValues();
			Dictionary<double, int> occurrences = new Dictionary<double, int>();
			double result = 0.0;
			int best = 1;
			for (int i = 0; i < count; i++)
			{
				double value = values[start + i];
				int seen;
				occurrences.TryGetValue(value, out seen);
				occurrences[value] = ++seen;
			}
			// Scanning in the order met keeps the first of equally frequent numbers.
			for (int i = 0; i < count; i++)
			{
				int seen = occurrences[values[start + i]];
				if (seen > best)
				{
					best = seen;
					result = values[start + i];
				}
			}
			EndNumberList(ref state, start, saved);
			if (best < 2)
			{
				state.set_Error(ValueError.NA);
				return 0.0;
			}
			return result;
		}
	}
}
