using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// A function of the running total and count of the numbers in all its arguments, which its
	/// PutNumber overrides keep in the accumulator; Emit takes the arguments in one array pass.
	/// </summary>
	internal abstract class RunningTotalFunction : ArrayFunction
	{
		internal RunningTotalFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments, int functionId)
			: base(kind, arguments, functionId)
		{
		}

		/// <summary>
		/// The total before the first number.
		/// </summary>
		internal virtual double InitialTotal()
		{
			return 0.0;
		}

		internal virtual IterationState.AccumulatorMode GetAccumulatorMode()
		{
			return IterationState.AccumulatorMode.Numbers;
		}

		internal abstract double GetResult(ref CalcEngine.EvalState state, double total, int count);

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(this.EvaluateTotal(ref state, true));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return this.EvaluateTotal(ref state, false);
		}

		private double EvaluateTotal(ref CalcEngine.EvalState state, bool asArray)
		{
			SavedAccumulator saved = this.BeginAccumulator(ref state, this.GetAccumulatorMode());
			state.Iteration.Total = this.InitialTotal();
			state.Iteration.Count = 0;
			this.PushArguments(ref state, asArray);
			double result = this.GetResult(ref state, state.Iteration.Total, state.Iteration.Count);
			EndAccumulator(ref state, saved);
			return result;
		}
	}
}
