using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// FREQUENCY(data_array, bins_array): a vertical array with one count per bin and one more:
	/// element i counts the numbers of data_array above the next lower bin and at most bin i, and
	/// the last element counts the numbers above the highest bin. The bins keep their order;
	/// of equal bins the first one takes the count.
	/// </summary>
	internal sealed class FrequencyFunction : NumberListFunction
	{
		internal FrequencyFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments)
			: base(kind, arguments, 252)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			this.Evaluate(ref state, writer, false);
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			this.Evaluate(ref state, writer, true);
		}

		private void Evaluate(ref CalcEngine.EvalState state, ResultWriter writer, bool asArray)
		{
			state.PushTwoLevels();
			ResultWriter data = state.get_Slots()[state.get_SlotIndex() - 1];
			ResultWriter bins = state.CurrentNode2();
			if (asArray)
			{
				this.arguments[0].Emit(ref state, data);
				this.arguments[1].Emit(ref state, bins);
			}
			else
			{
				this.arguments[0].BindTo(ref state, data);
				this.arguments[1].BindTo(ref state, bins);
			}
			this.Count(ref state, data, bins, writer);
			state.PopTwoLevels();
		}

		/// <summary>
		/// The data and the bins are gathered on the shared value stack, one after the other, and
		/// dropped again once counted.
		/// </summary>
		private void Count(ref CalcEngine.EvalState state, ResultWriter data, ResultWriter bins, ResultWriter target)
		{
			if (state.HasError())
				return;
			SavedAccumulator saved;
			int start = this.BeginNumberList(ref state, out saved);
			data.PushToState(ref state);
			int binStart = state.Iteration.ValueCount();
			bins.PushToState(ref state);
			int binCount = state.Iteration.ValueCount() - binStart;
			double[] values = state.Iteration.GetValues();
			double[] sortedBins = new double[binCount];
			int[] order = new int[binCount];
			for (int i = 0; i < binCount; i++)
			{
				sortedBins[i] = values[binStart + i];
				order[i] = i;
			}
			Array.Sort(order, delegate(int first, int second)
			{
				int compare = sortedBins[first].CompareTo(sortedBins[second]);
				return compare != 0 ? compare : first.CompareTo(second);
			});
			for (int i = 0; i < binCount; i++)
				sortedBins[i] = values[binStart + order[i]];
			double[] counts = new double[binCount + 1];
			for (int i = start; i < binStart; i++)
			{
				double value = values[i];
				// The first sorted bin that is not below the value.
				int low = 0;
				int high = binCount;
				while (low < high)
				{
					int middle = (low + high) / 2;
					if (sortedBins[middle] < value)
						low = middle + 1;
					else
						high = middle;
				}
				counts[low == binCount ? binCount : order[low]]++;
			}
			EndNumberList(ref state, start, saved);
			if (state.HasError())
				return;
			Matrix2 grid = target.EnsureNumberGrid(binCount + 1, 1);
			for (int i = 0; i <= binCount; i++)
				grid[i, 0] = counts[i];
		}
	}

	/// <summary>
	/// FTEST(array1, array2) (id 310): the two-tailed probability that the variances of the
	/// numbers in the two arrays do not differ, from the F distribution of the larger sample
	/// variance over the smaller. Fewer than two numbers in an array, or a variance of 0, gives
	/// #DIV/0!. F.TEST is FTest.
	/// </summary>
	internal sealed class FTestFunction : NumberListFunction
	{
		internal FTestFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments)
			: base(kind, arguments, 310)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(this.Evaluate(ref state, false));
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
			state.PushTwoLevels();
			ResultWriter first = state.get_Slots()[state.get_SlotIndex() - 1];
			ResultWriter second = state.CurrentNode2();
			if (asArray)
			{
				this.arguments[0].Emit(ref state, first);
				this.arguments[1].Emit(ref state, second);
			}
			else
			{
				this.arguments[0].BindTo(ref state, first);
				this.arguments[1].BindTo(ref state, second);
			}
			double result = this.ComputeProbability(ref state, first, second);
			state.PopTwoLevels();
			return result;
		}

		private double ComputeProbability(ref CalcEngine.EvalState state, ResultWriter first, ResultWriter second)
		{
			if (state.HasError())
				return 0.0;
			SavedAccumulator saved;
			int start = this.BeginNumberList(ref state, out saved);
			first.PushToState(ref state);
			int middle = state.Iteration.ValueCount();
			second.PushToState(ref state);
			int end = state.Iteration.ValueCount();
			double[] values = state.Iteration.GetValues();
			int firstCount = middle - start;
			int secondCount = end - middle;
			double firstVariance = SampleVariance(values, start, firstCount);
			double secondVariance = SampleVariance(values, middle, secondCount);
			EndNumberList(ref state, start, saved);
			if (state.HasError())
				return 0.0;
			if (firstCount < 2 || secondCount < 2 || !(firstVariance > 0.0) || !(secondVariance > 0.0))
			{
				state.set_Error(ValueError.Div0);
				return 0.0;
			}
			if (firstVariance > secondVariance)
				return state.ValidateNumber(2.0 * BetaDistribution.FCdf(firstVariance / secondVariance, firstCount - 1, secondCount - 1));
			return state.ValidateNumber(2.0 * BetaDistribution.FCdf(secondVariance / firstVariance, secondCount - 1, firstCount - 1));
		}

		private static double SampleVariance(double[] values, int start, int count)
		{
			if (count < 2)
				return 0.0;
			double sum = 0.0;
			for (int i = 0; i < count; i++)
				sum += values[start + i];
			double mean = sum / count;
			double squares = 0.0;
			for (int i = 0; i < count; i++)
			{
				double deviation = values[start + i] - mean;
				squares += deviation * deviation;
			}
			return squares / (count - 1);
		}
	}

	/// <summary>
	/// PROB(x_range, prob_range, lower_limit, [upper_limit]): the sum of the probabilities whose x
	/// lies from lower_limit to upper_limit (equal to lower_limit when upper_limit is left out).
	/// The ranges must hold as many cells (else #N/A); a probability outside 0 to 1, or
	/// probabilities that do not add up to 1, give #NUM!.
	/// </summary>
	internal sealed class ProbabilityFunction : ArrayFunction
	{
		internal ProbabilityFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments)
			: base(kind, arguments, 317)
		{
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			double lower = state.get_Slots()[index + 2].EvaluateDouble(ref state);
			double upper = this.ArgumentCount() > 3 ? state.get_Slots()[index + 3].EvaluateDouble(ref state) : lower;
			sink.SetNumber(Probability(ref state, state.get_Slots()[index], state.get_Slots()[index + 1], lower, upper));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			state.PushTwoLevels();
			ResultWriter xs = state.get_Slots()[state.get_SlotIndex() - 1];
			ResultWriter probabilities = state.CurrentNode2();
			this.arguments[0].BindTo(ref state, xs);
			this.arguments[1].BindTo(ref state, probabilities);
			double lower = this.arguments[2].ReadDouble(ref state);
			double upper = this.ArgumentCount() > 3 ? this.arguments[3].ReadDouble(ref state) : lower;
			double result = Probability(ref state, xs, probabilities, lower, upper);
			state.PopTwoLevels();
			return result;
		}

		/// <summary>
		/// The limits are taken cell by cell from arrays; the two ranges are whole arguments.
		/// </summary>
		internal override bool AcceptsArgumentIndex(int index)
		{
			return index > 1;
		}

		private static double Probability(ref CalcEngine.EvalState state, ResultWriter xs, ResultWriter probabilities, double lower, double upper)
		{
			if (state.HasError())
				return 0.0;
			int rows = 1;
			int columns = 1;
			xs.GetMaxDimensions(ref rows, ref columns);
			int probabilityRows = 1;
			int probabilityColumns = 1;
			probabilities.GetMaxDimensions(ref probabilityRows, ref probabilityColumns);
			if (rows * columns != probabilityRows * probabilityColumns)
			{
				state.set_Error(ValueError.NA);
				return 0.0;
			}
			state.PushTwoLevels();
			ResultWriter x = state.get_Slots()[state.get_SlotIndex() - 1];
			ResultWriter p = state.CurrentNode2();
			double total = 0.0;
			double result = 0.0;
			bool valid = true;
			for (int column = 0; column < columns && valid; column++)
			{
				for (int row = 0; row < rows; row++)
				{
					int position = column * rows + row;
					xs.VisitAt(ref state, row, column, x);
					probabilities.VisitAt(ref state, position % probabilityRows, position / probabilityRows, p);
					if (p.GetKind() != ArgumentKind.Number2)
						continue;
					double probability = p.NumericValue;
					if (probability < 0.0 || probability > 1.0)
					{
						valid = false;
						break;
					}
					total += probability;
					if (x.GetKind() == ArgumentKind.Number2 && x.NumericValue >= lower && x.NumericValue <= upper)
						result += probability;
				}
			}
			state.PopTwoLevels();
			if (!valid || Math.Abs(total - 1.0) > 1e-7)
			{
				state.set_Error(ValueError.Num);
				return 0.0;
			}
			return result;
		}
	}

	/// <summary>
	/// SUMPRODUCT(array1, ...): the sum of the products of the matching elements of the arrays,
	/// which must all have the same size (else #VALUE!). An element that is not a number counts
	/// as 0; an error element gives its error.
	/// </summary>
	internal sealed class SumProductFunction : ArrayFunction
	{
		internal SumProductFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments)
			: base(kind, arguments, 228)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(this.Evaluate(ref state, true));
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(this.Evaluate(ref state, true));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return this.Evaluate(ref state, true);
		}

		/// <summary>
		/// Each argument is evaluated into a level of its own above the current one. The arguments
		/// are arrays (their kind in the function table), so they are evaluated as arrays also
		/// where the result is a single value.
		/// </summary>
		private double Evaluate(ref CalcEngine.EvalState state, bool asArray)
		{
			int first = state.get_SlotIndex() + 1;
			int count = this.ArgumentCount();
			// As the array functions of FormulaNodes.DistributionFunctions.cs do, references are taken element by
			// element while the arguments are evaluated.
			bool wasIterating = state.TakeFlag();
			for (int i = 0; i < count; i++)
			{
				state.PushLevel();
				ResultWriter argument = state.CurrentNode2();
				if (asArray)
					this.arguments[i].Emit(ref state, argument);
				else
					this.arguments[i].BindTo(ref state, argument);
			}
			state.set_IsIterating(wasIterating);
			double result = Sum(ref state, first, count);
			state.PopLevels(count);
			return result;
		}

		private static double Sum(ref CalcEngine.EvalState state, int first, int count)
		{
			if (state.HasError())
				return 0.0;
			int rows = 1;
			int columns = 1;
			state.get_Slots()[first].GetMaxDimensions(ref rows, ref columns);
			for (int i = 1; i < count; i++)
			{
				int argumentRows = 1;
				int argumentColumns = 1;
				state.get_Slots()[first + i].GetMaxDimensions(ref argumentRows, ref argumentColumns);
				if (argumentRows != rows || argumentColumns != columns)
				{
					state.set_Error(ValueError.Value);
					return 0.0;
				}
			}
			state.PushLevel();
			ResultWriter cell = state.CurrentNode2();
			double sum = 0.0;
			for (int column = 0; column < columns && state.IsErrorFree(); column++)
			{
				for (int row = 0; row < rows; row++)
				{
					double product = 1.0;
					for (int i = 0; i < count; i++)
					{
						state.get_Slots()[first + i].VisitAt(ref state, row, column, cell);
						ArgumentKind kind = cell.GetKind();
						if (kind == ArgumentKind.Number2)
							product *= cell.NumericValue;
						else
						{
							if (kind == ArgumentKind.ErrorValue)
								state.set_Error(cell.method_0());
							product = 0.0;
						}
					}
					sum += product;
				}
			}
			state.PopLevel();
			return state.ValidateNumber(sum);
		}
	}
}
