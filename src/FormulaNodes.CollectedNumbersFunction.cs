using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>Works on the numbers values[start] to values[start + count - 1].</summary>
	internal delegate double NumberListCompute(ref CalcEngine.EvalState state, double[] values, int start, int count);

	/// <summary>
	/// A number function whose list arguments are collected on the iteration value stack,
	/// computed on and dropped again (ComputeOverNumbers).
	/// </summary>
	internal abstract class CollectedNumbersFunction : FormulaNodes.ArrayFunctionBase
	{
		internal CollectedNumbersFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner) : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, owner)
		{
		}

		internal override void PutNumber(ref CalcEngine.EvalState state, double value)
		{
			state.Iteration.AddNumber(value);
		}

		/// <summary>
		/// Collects the numbers of the arguments from first on, hands them to compute (0 when an
		/// error is set) and drops them again, restoring the stack's owner and mode.
		/// </summary>
		internal double ComputeOverNumbers(ref CalcEngine.EvalState state, int first, NumberListCompute compute)
		{
			state.Iteration.Begin();
			FormulaNode savedOwner = state.Iteration.Owner;
			IterationState.AccumulatorMode savedMode = state.Iteration.Mode;
			int start = state.Iteration.ValueCount();
			state.Iteration.Mode = IterationState.AccumulatorMode.Numbers;
			state.Iteration.Owner = this;
			for (int i = first; i < this.ArgumentCount(); i++)
			{
				this.arguments[i].WriteBack(ref state);
			}
			double result = state.HasError() ? 0.0 : compute(ref state, state.Iteration.GetValues(), start, state.Iteration.ValueCount() - start);
			state.Iteration.Truncate(start);
			state.Iteration.Mode = savedMode;
			state.Iteration.Owner = savedOwner;
			state.Iteration.End();
			return result;
		}
	}
}
