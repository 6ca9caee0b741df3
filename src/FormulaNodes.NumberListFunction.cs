using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// A function that gathers the numbers it is handed on the shared value stack
	/// (BeginNumberList, EndNumberList); a reported zero entry counts as the number 0.
	/// </summary>
	internal abstract class NumberListFunction : ArrayFunction
	{
		internal NumberListFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments, int functionId)
			: base(kind, arguments, functionId)
		{
		}

		internal override void PutNumber(ref CalcEngine.EvalState state, double value)
		{
			state.Iteration.AddNumber(value);
		}

		internal override void PutNumbers(ref CalcEngine.EvalState state, double[] values, int start, int count)
		{
			state.Iteration.AddNumbers(values, start, count);
		}

		internal override void PutValues(ref CalcEngine.EvalState state, Worksheet2.ResultSlot[] values, int start, int count)
		{
			state.Iteration.AddValues(values, start, count);
		}

		internal override void Begin(ref CalcEngine.EvalState state)
		{
			state.Iteration.AddZero();
		}
	}
}
