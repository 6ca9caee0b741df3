internal partial class FormulaNodes
{
	/// <summary>
	/// AVERAGEIFS(average range, criteria range 1, criteria 1, ...).
	/// </summary>
	internal partial class ChoiceNode
	{
		internal ChoiceNode(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) : base(engine, kind, args, parent)
		{
		}
	}

	/// <summary>
	/// SUMIFS(sum range, criteria range 1, criteria 1, ...).
	/// </summary>
	internal sealed class SumIfsFunction : ValueNodeBase2
	{
		internal SumIfsFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) : base(engine, kind, args, parent)
		{
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			// Three to 255 arguments are accepted; a count outside that leaves an error on the
			// state, which is written out instead.
			if (CheckCountRange(ref state, 3, 255))
			{
				EvaluateIfs(ref state, result, ValueNodeBase2.ValueMode.Sum);
			}
			else
			{
				result.method_42(ref state, state.get_Error());
			}
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, ReadDouble(ref state));
		}

		/// <summary>The criteria are the arguments at even positions from 2 on.</summary>
		internal override bool AcceptsArgumentIndex(int index)
		{
			// Index 0 is the sum range and the odd indexes are criteria ranges, so for five
			// arguments only 2 and 4 pass.
			return (index & 1) == 0 && index != 0;
		}
	}

	/// <summary>
	/// COUNTIFS(criteria range 1, criteria 1, ...).
	/// </summary>
	internal sealed class CountIfsFunction : ValueNodeBase2
	{
		internal CountIfsFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) : base(engine, kind, args, parent)
		{
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			// Two to 254 arguments are accepted here, since no sum range comes first.
			if (CheckCountRange(ref state, 2, 254))
			{
				EvaluateIfs(ref state, result, ValueNodeBase2.ValueMode.Count);
			}
			else
			{
				result.method_42(ref state, state.get_Error());
			}
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, ReadDouble(ref state));
		}

		/// <summary>The criteria are the arguments at odd positions.</summary>
		internal override bool AcceptsArgumentIndex(int index)
		{
			// For four arguments only 1 and 3 pass; the ranges at 0 and 2 do not.
			return (index & 1) == 1;
		}
	}
}
