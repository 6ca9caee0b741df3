internal partial class FormulaNodes
{
	/// <summary>
	/// Holds one formula for its owner (a conditional format or a validation) and keeps its use
	/// count: the formula stored is counted, the one it replaces is released to the engine.
	/// </summary>
	internal class FormulaSlot
	{
		private FormulaNodes.FormulaNode node;

		internal FormulaNodes.FormulaNode GetNode()
		{
			return this.node;
		}

		internal void Assign(CalcEngine engine, FormulaNodes.FormulaNode value)
		{
			if (this.node != value)
			{
				if (value != null)
				{
					value.AddRef();
				}
				if (this.node != null)
				{
					this.node.vmethod_49(engine);
				}
				this.node = value;
			}
		}
	}
}
