internal partial class FormulaNodes
{
	internal sealed partial class ConditionalNode
	{
		/// <summary>
		/// IF(condition, whenTrue[, whenFalse]); whenFalse may be null.
		/// </summary>
		internal ConditionalNode(ArgumentTypes.FunctionKind kind, FormulaNode condition, FormulaNode whenTrue, FormulaNode whenFalse)
			: base(kind, ComputeFlags(kind, whenTrue, whenFalse), condition, whenTrue, whenFalse)
		{
		}

		/// <summary>
		/// The value of the branch that the condition picks, as ReadCoordinate does; no
		/// whenFalse gives FALSE, an error in the condition is the result.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter target)
		{
			bool isTrue = this.firstArgument.ReadBool(ref state);
			if (!state.IsErrorFree())
				target.method_41(ref state);
			else if (isTrue)
				this.secondArgument.BindTo(ref state, target);
			else if (this.thirdArgument != null)
				this.thirdArgument.BindTo(ref state, target);
			else
				target.method_13(false);
		}

		/// <summary>
		/// The .xls function number of IF.
		/// </summary>
		internal override int FunctionId()
		{
			return (int)FuncNum.IF;
		}
	}
}
