internal partial class FormulaNodes
{
	internal interface IDataSeriesSink
	{
		/// <summary>
		/// Takes the calculation engine and the formula node together.
		/// </summary>
		void imethod_3(CalcEngine engine, FormulaNodes.FormulaNode node);
	}
}
