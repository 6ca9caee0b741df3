using SpreadsheetGear;

internal partial class FormulaNodes
{
	internal abstract partial class ArrayFunction
	{
		/// <summary>
		/// What an enclosing function had in the accumulator (owner, mode, running total and
		/// count) while this one takes its own numbers into it.
		/// </summary>
		internal struct SavedAccumulator
		{
			internal FormulaNode Owner;
			internal IterationState.AccumulatorMode Mode;
			internal double Total;
			internal int Count;
		}

		/// <summary>
		/// Makes this function the owner of the accumulator, in the given mode, and returns what
		/// the enclosing function had there; EndAccumulator gives that back.
		/// </summary>
		internal SavedAccumulator BeginAccumulator(ref CalcEngine.EvalState state, IterationState.AccumulatorMode mode)
		{
			SavedAccumulator saved;
			saved.Owner = state.Iteration.Owner;
			saved.Mode = state.Iteration.Mode;
			saved.Total = state.Iteration.Total;
			saved.Count = state.Iteration.Count;
			state.Iteration.Mode = mode;
			state.Iteration.Owner = this;
			return saved;
		}

		internal static void EndAccumulator(ref CalcEngine.EvalState state, SavedAccumulator saved)
		{
			state.Iteration.Total = saved.Total;
			state.Iteration.Count = saved.Count;
			state.Iteration.Mode = saved.Mode;
			state.Iteration.Owner = saved.Owner;
		}

		/// <summary>
		/// Starts gathering numbers on the shared value stack, above what an enclosing function
		/// has put there, and returns where they start; EndNumberList drops them again.
		/// </summary>
		internal int BeginNumberList(ref CalcEngine.EvalState state, out SavedAccumulator saved)
		{
			saved = this.BeginAccumulator(ref state, IterationState.AccumulatorMode.Numbers);
			state.Iteration.Begin();
			return state.Iteration.ValueCount();
		}

		internal static void EndNumberList(ref CalcEngine.EvalState state, int start, SavedAccumulator saved)
		{
			state.Iteration.Truncate(start);
			state.Iteration.End();
			EndAccumulator(ref state, saved);
		}

		/// <summary>
		/// Hands the values of all the arguments to the accumulator: in one array pass when
		/// asArray, else argument by argument.
		/// </summary>
		internal void PushArguments(ref CalcEngine.EvalState state, bool asArray)
		{
			if (asArray)
				this.EvaluatePass(ref state, true, 1, false);
			else
			{
				for (int i = 0; i < this.ArgumentCount(); i++)
					this.arguments[i].WriteBack(ref state);
			}
		}
	}
}
