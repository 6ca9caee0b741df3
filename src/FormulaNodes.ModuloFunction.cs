using System;

internal partial class FormulaNodes
{
	/// <summary>
	/// POWER(number, power): number raised to power, by the same rules as the ^ operator (0^0 and overflow give #NUM!, 0 to a negative power #DIV/0!).
	/// </summary>
	internal sealed class RaiseToPowerFunction : BinaryFunction
	{
		internal RaiseToPowerFunction(ArgumentTypes.FunctionKind kind, FormulaNode first, FormulaNode second)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, first, second)
		{
		}

		internal override int FunctionId()
		{
			return 337;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(state.SafePower(this.First.ReadDouble(ref state), this.Second.ReadDouble(ref state)));
		}

		internal override void ApplyPair(ref CalcEngine.EvalState state, ResultWriter first, ResultWriter second, ResultSink sink)
		{
			sink.SetNumber(state.SafePower(first.EvaluateDouble(ref state), second.EvaluateDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.SafePower(this.First.ReadDouble(ref state), this.Second.ReadDouble(ref state));
		}
	}

	/// <summary>
	/// MOD(number, divisor): the remainder after division, with the sign of the divisor; a divisor of 0 gives #DIV/0!.
	/// </summary>
	internal sealed class ModuloFunction : BinaryFunction
	{
		internal ModuloFunction(ArgumentTypes.FunctionKind kind, FormulaNode first, FormulaNode second)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, first, second)
		{
		}

		internal override int FunctionId()
		{
			return 39;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(state.SafeModulo(this.First.ReadDouble(ref state), this.Second.ReadDouble(ref state)));
		}

		internal override void ApplyPair(ref CalcEngine.EvalState state, ResultWriter first, ResultWriter second, ResultSink sink)
		{
			sink.SetNumber(state.SafeModulo(first.EvaluateDouble(ref state), second.EvaluateDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.SafeModulo(this.First.ReadDouble(ref state), this.Second.ReadDouble(ref state));
		}
	}

	/// <summary>
	/// PERMUT(number, number_chosen): the number of ordered selections n!/(n-k)!; both arguments are truncated, and k &gt; n or a negative argument gives #NUM!.
	/// </summary>
	internal sealed class PermutationFunction : BinaryFunction
	{
		internal PermutationFunction(ArgumentTypes.FunctionKind kind, FormulaNode first, FormulaNode second)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, first, second)
		{
		}

		internal override int FunctionId()
		{
			return 299;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(state.SafeCombination(this.First.ReadDouble(ref state), this.Second.ReadDouble(ref state)));
		}

		internal override void ApplyPair(ref CalcEngine.EvalState state, ResultWriter first, ResultWriter second, ResultSink sink)
		{
			sink.SetNumber(state.SafeCombination(first.EvaluateDouble(ref state), second.EvaluateDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.SafeCombination(this.First.ReadDouble(ref state), this.Second.ReadDouble(ref state));
		}
	}

	/// <summary>
	/// TINV(probability, degrees_freedom): the t value whose two-tailed Student's t probability is the given one; the degrees of freedom are truncated.
	/// </summary>
	internal sealed class StudentTInverseFunction : BinaryFunction
	{
		internal StudentTInverseFunction(ArgumentTypes.FunctionKind kind, FormulaNode first, FormulaNode second)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, first, second)
		{
		}

		internal override int FunctionId()
		{
			return 332;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(state.ComputeFDistributionInverse(this.First.ReadDouble(ref state), state.ToIntChecked(this.Second.ReadDouble(ref state))));
		}

		internal override void ApplyPair(ref CalcEngine.EvalState state, ResultWriter first, ResultWriter second, ResultSink sink)
		{
			sink.SetNumber(state.ComputeFDistributionInverse(first.EvaluateDouble(ref state), state.ToIntChecked(second.EvaluateDouble(ref state))));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.ComputeFDistributionInverse(this.First.ReadDouble(ref state), state.ToIntChecked(this.Second.ReadDouble(ref state)));
		}
	}
}
