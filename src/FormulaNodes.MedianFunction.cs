using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// MIN (id 6) and MINA (id 363): the smallest of the numbers in the arguments, 0 when there is
	/// none. MINA also counts text and FALSE as 0 and TRUE as 1.
	/// </summary>
	internal sealed class MinFunction : RunningTotalFunction
	{
		internal MinFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments, int functionId)
			: base(kind, arguments, functionId)
		{
		}

		internal override void PutNumber(ref CalcEngine.EvalState state, double value)
		{
			if (state.Iteration.Count == 0 || value < state.Iteration.Total)
				state.Iteration.Total = value;
			state.Iteration.Count++;
		}

		/// <summary>
		/// An entry reported through Begin is a zero value.
		/// </summary>
		internal override void Begin(ref CalcEngine.EvalState state)
		{
			this.PutNumber(ref state, 0.0);
		}

		internal override IterationState.AccumulatorMode GetAccumulatorMode()
		{
			return this.FunctionId() == 363 ? IterationState.AccumulatorMode.AllValues : IterationState.AccumulatorMode.Numbers;
		}

		internal override double GetResult(ref CalcEngine.EvalState state, double total, int count)
		{
			return total;
		}
	}

	/// <summary>
	/// MAX (id 7) and MAXA (id 362): the largest of the numbers in the arguments, 0 when there is
	/// none. MAXA also counts text and FALSE as 0 and TRUE as 1.
	/// </summary>
	internal sealed class MaxFunction : RunningTotalFunction
	{
		internal MaxFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments, int functionId)
			: base(kind, arguments, functionId)
		{
		}

		internal override void PutNumber(ref CalcEngine.EvalState state, double value)
		{
			if (state.Iteration.Count == 0 || value > state.Iteration.Total)
				state.Iteration.Total = value;
			state.Iteration.Count++;
		}

		/// <summary>
		/// An entry reported through Begin is a zero value.
		/// </summary>
		internal override void Begin(ref CalcEngine.EvalState state)
		{
			this.PutNumber(ref state, 0.0);
		}

		internal override IterationState.AccumulatorMode GetAccumulatorMode()
		{
			return this.FunctionId() == 362 ? IterationState.AccumulatorMode.AllValues : IterationState.AccumulatorMode.Numbers;
		}

		internal override double GetResult(ref CalcEngine.EvalState state, double total, int count)
		{
			return total;
		}
	}

	/// <summary>
	/// GEOMEAN (id 319): the n-th root of the product of the n numbers, computed from the mean of
	/// their logarithms. A number of 0 or less, or no number at all, gives #NUM!.
	/// </summary>
	internal sealed class GeometricMeanFunction : RunningTotalFunction
	{
		internal GeometricMeanFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments)
			: base(kind, arguments, 319)
		{
		}

		internal override void PutNumber(ref CalcEngine.EvalState state, double value)
		{
			if (value > 0.0)
				state.Iteration.Total += Math.Log(value);
			else
				state.set_Error(ValueError.Num);
			state.Iteration.Count++;
		}

		internal override void Begin(ref CalcEngine.EvalState state)
		{
			this.PutNumber(ref state, 0.0);
		}

		internal override double GetResult(ref CalcEngine.EvalState state, double total, int count)
		{
			if (count == 0)
			{
				state.set_Error(ValueError.Num);
				return 0.0;
			}
			return state.ValidateNumber(Math.Exp(total / count));
		}
	}

	/// <summary>
	/// HARMEAN (id 320): n divided by the sum of the reciprocals of the n numbers. A number of 0
	/// or less, or no number at all, gives #NUM!.
	/// </summary>
	internal sealed class HarmonicMeanFunction : RunningTotalFunction
	{
		internal HarmonicMeanFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments)
			: base(kind, arguments, 320)
		{
		}

		internal override void PutNumber(ref CalcEngine.EvalState state, double value)
		{
			if (value > 0.0)
				state.Iteration.Total += 1.0 / value;
			else
				state.set_Error(ValueError.Num);
			state.Iteration.Count++;
		}

		internal override void Begin(ref CalcEngine.EvalState state)
		{
			this.PutNumber(ref state, 0.0);
		}

		internal override double GetResult(ref CalcEngine.EvalState state, double total, int count)
		{
			if (count == 0)
			{
				state.set_Error(ValueError.Num);
				return 0.0;
			}
			return state.ValidateNumber(count / total);
		}
	}

	/// <summary>
	/// MEDIAN (id 227): the middle of the numbers in the arguments once sorted, or the mean of the
	/// two middle ones when their count is even. No number gives #NUM!.
	/// </summary>
	internal sealed class MedianFunction : NumberListFunction
	{
		internal MedianFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments)
			: base(kind, arguments, 227)
		{
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(this.EvaluateMedian(ref state, true));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return this.EvaluateMedian(ref state, false);
		}

		/// <summary>
		/// The numbers are gathered on the shared value stack above what an enclosing function
		/// has put there, sorted, read and dropped again.
		/// </summary>
		private double EvaluateMedian(ref CalcEngine.EvalState state, bool asArray)
		{
			SavedAccumulator saved;
			int start = this.BeginNumberList(ref state, out saved);
			this.PushArguments(ref state, asArray);
			int count = state.Iteration.ValueCount() - start;
			double result = 0.0;
			if (count == 0)
				state.set_Error(ValueError.Num);
			else
			{
				state.Iteration.SortFrom(start);
				double[] values = state.Iteration.GetValues();
				int middle = start + count / 2;
				result = (count & 1) != 0 ? values[middle] : (values[middle - 1] + values[middle]) / 2.0;
			}
			EndNumberList(ref state, start, saved);
			return result;
		}
	}

	/// <summary>
	/// KURT (id 322) and SKEW (id 323): the sample kurtosis and skewness of the numbers in the
	/// arguments. KURT needs 4 numbers and SKEW 3, and a standard deviation of 0 gives #DIV/0! as
	/// well.
	/// </summary>
	internal sealed class MomentFunction : NumberListFunction
	{
		internal MomentFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments, int functionId)
			: base(kind, arguments, functionId)
		{
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(this.EvaluateMoment(ref state, true));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return this.EvaluateMoment(ref state, false);
		}

		private double EvaluateMoment(ref CalcEngine.EvalState state, bool asArray)
		{
			SavedAccumulator saved;
			int start = this.BeginNumberList(ref state, out saved);
			this.PushArguments(ref state, asArray);
			double result = ComputeMoment(ref state, state.Iteration.GetValues(), start, state.Iteration.ValueCount() - start, this.FunctionId() == 322);
			EndNumberList(ref state, start, saved);
			return result;
		}

		/// <summary>
		/// Kurtosis: n(n+1)/((n-1)(n-2)(n-3)) * sum(z^4) - 3(n-1)^2/((n-2)(n-3)); skewness:
		/// n/((n-1)(n-2)) * sum(z^3), where z is the distance from the mean in sample standard
		/// deviations.
		/// </summary>
		private static double ComputeMoment(ref CalcEngine.EvalState state, double[] values, int start, int count, bool kurtosis)
		{
			if (count < (kurtosis ? 4 : 3))
			{
				state.set_Error(ValueError.Div0);
				return 0.0;
			}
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
			double deviationScale = Math.Sqrt(squares / (count - 1));
			if (deviationScale == 0.0)
			{
				state.set_Error(ValueError.Div0);
				return 0.0;
			}
			double moment = 0.0;
			for (int i = 0; i < count; i++)
			{
				double z = (values[start + i] - mean) / deviationScale;
				moment += kurtosis ? z * z * z * z : z * z * z;
			}
			double n = count;
			if (kurtosis)
				return state.ValidateNumber(n * (n + 1.0) / ((n - 1.0) * (n - 2.0) * (n - 3.0)) * moment - 3.0 * (n - 1.0) * (n - 1.0) / ((n - 2.0) * (n - 3.0)));
			return state.ValidateNumber(n / ((n - 1.0) * (n - 2.0)) * moment);
		}
	}

	/// <summary>
	/// The sums of squares: SUMSQ(number1, ...) (id 321) adds the squares of the numbers in its
	/// arguments; SUMXMY2 (303), SUMX2MY2 (304) and SUMX2PY2 (305) take two arrays of the same
	/// size (else #N/A) and add (x - y)^2, x^2 - y^2 or x^2 + y^2 over the pairs in which both
	/// values are numbers.
	/// </summary>
	internal sealed class SumOfSquaresFunction : ArrayFunction
	{
		internal SumOfSquaresFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments)
			: base(kind, arguments, 321)
		{
		}

		internal SumOfSquaresFunction(ArgumentTypes.FunctionKind kind, FormulaNode first, FormulaNode second, int functionId)
			: base(kind, new FormulaNode[] { first, second }, functionId)
		{
		}

		private bool IsPairwise()
		{
			return this.FunctionId() != 321;
		}

		internal override void PutNumber(ref CalcEngine.EvalState state, double value)
		{
			state.Iteration.Total += value * value;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			if (!this.IsPairwise())
			{
				writer.SetNumber(this.SumSquares(ref state, false, -1));
				return;
			}
			this.arguments[0].BindTo(ref state, writer);
			state.PushLevel();
			ResultWriter second = state.CurrentNode2();
			this.arguments[1].BindTo(ref state, second);
			double result = this.SumPairs(ref state, writer, second);
			state.PopLevel();
			writer.SetNumber(result);
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			if (!this.IsPairwise())
			{
				writer.SetNumber(this.SumSquares(ref state, true, -1));
				return;
			}
			base.Emit(ref state, writer);
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			if (this.IsPairwise())
				sink.SetNumber(this.SumPairs(ref state, state.get_Slots()[index], state.get_Slots()[index + 1]));
			else
				sink.SetNumber(this.SumSquares(ref state, false, index));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (!this.IsPairwise())
				return this.SumSquares(ref state, false, -1);
			state.PushLevel();
			ResultWriter first = state.CurrentNode2();
			this.arguments[0].BindTo(ref state, first);
			state.PushLevel();
			ResultWriter second = state.CurrentNode2();
			this.arguments[1].BindTo(ref state, second);
			double result = this.SumPairs(ref state, first, second);
			state.PopLevels(2);
			return result;
		}

		/// <summary>
		/// The values come from the argument nodes, or, when slotIndex is not negative, from the
		/// argument values already held in the slots from there on.
		/// </summary>
		private double SumSquares(ref CalcEngine.EvalState state, bool asArray, int slotIndex)
		{
			FormulaNode saveOwner = state.Iteration.Owner;
			IterationState.AccumulatorMode saveMode = state.Iteration.Mode;
			double saveTotal = state.Iteration.Total;
			state.Iteration.Total = 0.0;
			state.Iteration.Mode = IterationState.AccumulatorMode.Numbers;
			state.Iteration.Owner = this;
			if (slotIndex >= 0)
			{
				for (int i = 0; i < this.ArgumentCount(); i++)
					state.get_Slots()[slotIndex + i].PushToState(ref state);
			}
			else if (asArray)
				this.EvaluatePass(ref state, true, 1, false);
			else
			{
				for (int i = 0; i < this.ArgumentCount(); i++)
					this.arguments[i].WriteBack(ref state);
			}
			double result = state.ValidateNumber(state.Iteration.Total);
			state.Iteration.Total = saveTotal;
			state.Iteration.Mode = saveMode;
			state.Iteration.Owner = saveOwner;
			return result;
		}

		private double SumPairs(ref CalcEngine.EvalState state, ResultWriter first, ResultWriter second)
		{
			if (state.HasError())
				return 0.0;
			int rows = 1;
			int columns = 1;
			first.GetMaxDimensions(ref rows, ref columns);
			int secondRows = 1;
			int secondColumns = 1;
			second.GetMaxDimensions(ref secondRows, ref secondColumns);
			if (rows != secondRows || columns != secondColumns)
			{
				state.set_Error(ValueError.NA);
				return 0.0;
			}
			state.PushTwoLevels();
			ResultWriter x = state.get_Slots()[state.get_SlotIndex() - 1];
			ResultWriter y = state.CurrentNode2();
			double sum = 0.0;
			for (int column = 0; column < columns; column++)
			{
				for (int row = 0; row < rows; row++)
				{
					first.VisitAt(ref state, row, column, x);
					second.VisitAt(ref state, row, column, y);
					if (x.GetKind() != ArgumentKind.Number2 || y.GetKind() != ArgumentKind.Number2)
						continue;
					double a = x.NumericValue;
					double b = y.NumericValue;
					switch (this.FunctionId())
					{
						case 303:
							sum += (a - b) * (a - b);
							break;
						case 304:
							sum += a * a - b * b;
							break;
						default:
							sum += a * a + b * b;
							break;
					}
				}
			}
			state.PopTwoLevels();
			return state.ValidateNumber(sum);
		}
	}
}
