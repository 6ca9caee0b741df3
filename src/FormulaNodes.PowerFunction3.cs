/*
 * Builds the node with the fixed Number and flag_15 flags and marks it as array-capable through
 * ReturnsArray2. BindTo needs exactly two arguments, a number and a count, and writes
 * ComputePower's result to target; on any other count it writes the state's error instead.
 */
using SpreadsheetGear;

internal partial class FormulaNodes
{
	internal sealed partial class PowerFunction3 : FormulaNodes.ArgumentCheckedFunctionBase
	{
		internal PowerFunction3(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode source) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, source)
		{
		}

		internal override bool ReturnsArray2()
		{
			return true;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter target)
		{
			if (this.CheckExactCount(ref state, 2))
			{
				target.SetNumber(FormulaNodes.PowerFunction3.ComputePower(ref state, FormulaNodes.EvaluateNumber(ref state, this.arguments[0]), FormulaNodes.EvaluateCount(ref state, this.arguments[1])));
				return;
			}
			target.method_1(state.get_Error());
		}
	}
}
