internal partial class FormulaNodes
{
	/// <summary>
	/// Rewrites formula trees (for instance when cells move or formulas go to another workbook).
	/// Each node's CloneWith hands itself to the visitor: inner nodes rebuild themselves from
	/// their visited children only when something changed or the visitor copies every node, and
	/// the reference nodes are handled by the subclass. Rebuilt nodes are interned in the
	/// visitor's engine.
	/// </summary>
	internal abstract class NodeVisitor
	{
		private readonly CalcEngine engine;

		private Workbook2 workbook;

		private readonly bool alwaysCopy;

		private CalcMode2 mode;

		/// <summary>
		/// Rows from the visited cell down that the last rewritten formula holds for; the caller
		/// sets the most it wants and moves on by what is left here.
		/// </summary>
		internal int RowCount;

		protected NodeVisitor(CalcEngine engine, Workbook2 workbook, bool alwaysCopy)
		{
			this.engine = engine;
			this.workbook = workbook;
			this.alwaysCopy = alwaysCopy;
		}

		/// <summary>The engine that rewritten nodes belong to.</summary>
		internal CalcEngine method_0()
		{
			return this.engine;
		}

		/// <summary>The workbook that rewritten nodes belong to.</summary>
		internal Workbook2 Workbook()
		{
			return this.workbook;
		}

		/// <summary>Sets the workbook that rewritten nodes belong to (that of the formula visited).</summary>
		protected void SetWorkbook(Workbook2 workbook)
		{
			this.workbook = workbook;
		}

		/// <summary>True when every node is rebuilt, changed or not.</summary>
		internal bool AlwaysCopy()
		{
			return this.alwaysCopy;
		}

		/// <summary>The calculation mode of the formula being visited.</summary>
		internal CalcMode2 Mode()
		{
			return this.mode;
		}

		internal FormulaNodes.FormulaNode Intern(FormulaNodes.FormulaNode node)
		{
			return this.engine.Intern(node);
		}

		/// <summary>
		/// Rewrites formula, which stands at row and column of sheet (over RowCount rows from
		/// there when inArea is set).
		/// </summary>
		internal virtual FormulaNodes.FormulaNode Visit(Worksheet2 sheet, int row, int column, int rowCount, bool inArea, CalcMode2 mode, FormulaNodes.FormulaNode formula)
		{
			this.mode = mode;
			this.RowCount = rowCount;
			return formula.CloneWith(this);
		}

		/// <summary>
		/// Visits both operands in place. True when the node that holds them must be rebuilt:
		/// an operand changed, or every node is copied.
		/// </summary>
		internal bool VisitOperands(ref FormulaNodes.FormulaNode first, ref FormulaNodes.FormulaNode second)
		{
			FormulaNodes.FormulaNode newFirst = first.CloneWith(this);
			FormulaNodes.FormulaNode newSecond = second.CloneWith(this);
			bool rebuild = this.alwaysCopy || !object.ReferenceEquals(newFirst, first) || !object.ReferenceEquals(newSecond, second);
			first = newFirst;
			second = newSecond;
			return rebuild;
		}

		/// <summary>
		/// Visits each argument. The same array comes back when nothing changed and nodes are not
		/// copied; otherwise a new array with the visited arguments.
		/// </summary>
		internal FormulaNodes.FormulaNode[] VisitArguments(FormulaNodes.FormulaNode[] arguments)
		{
			FormulaNodes.FormulaNode[] result = this.alwaysCopy ? new FormulaNodes.FormulaNode[arguments.Length] : null;
			for (int i = 0; i < arguments.Length; i++)
			{
				FormulaNodes.FormulaNode visited = arguments[i].CloneWith(this);
				if (result == null && !object.ReferenceEquals(visited, arguments[i]))
				{
					result = new FormulaNodes.FormulaNode[arguments.Length];
					System.Array.Copy(arguments, result, i);
				}
				if (result != null)
				{
					result[i] = visited;
				}
			}
			return result ?? arguments;
		}

		/// <summary>Visits the cell under cursor and moves the cursor on.</summary>
		internal abstract void VisitCell(ref RunStore.RangeCursor cursor);

		internal abstract FormulaNodes.FormulaNode VisitCellReference(FormulaNodes.CellReference node);

		internal abstract FormulaNodes.FormulaNode VisitAreaReference(FormulaNodes.AreaReferenceNode node);

		internal abstract FormulaNodes.FormulaNode VisitCellReference2(FormulaNodes.CellReference2 node);

		internal abstract FormulaNodes.FormulaNode VisitRefNode(FormulaNodes.RefNode node);

		internal abstract FormulaNodes.FormulaNode VisitNamedReference(FormulaNodes.NamedReference node);

		internal abstract FormulaNodes.FormulaNode VisitCellRange(FormulaNodes.CellRangeNode node);

		/// <summary>Moves range of sheet; true when it moved.</summary>
		internal abstract bool MoveRange(Worksheet2 sheet, ref CellRange range);

		/// <summary>The sheet that a reference to sheet points to after the rewrite.</summary>
		internal abstract FormulaNodes.ArrayFormulaBlock MapSheet(FormulaNodes.ArrayFormulaBlock sheet);

		/// <summary>Called before the formulas of a chart are visited.</summary>
		internal abstract void method_11();

		/// <summary>Called after the formulas of a chart are visited.</summary>
		internal abstract void method_12();
	}
}
