using System;
using System.Collections.Generic;

internal partial class FormulaNodes
{
	/// <summary>
	/// The common part of the visitors that rewrite references when cells change place: each
	/// reference node is rebuilt from where its cells are after the change. In position mode a
	/// reference is taken at the cells it reaches from where the formula stood, the cells are
	/// moved by MapCell or MapArea, and a relative part is written again as an offset from where
	/// the formula stands now; cells that are gone give #REF!. Otherwise (a formula copied to
	/// another place) relative parts keep their offsets and only those that leave the sheet give
	/// #REF!. In position mode the rows of a block of formulas are taken as far as every
	/// reference moves alike (RowCount).
	/// </summary>
	internal abstract class ReferenceRewriter : NodeVisitor
	{
		private const int LastRow = 1048575;

		private const int LastColumn = 16383;

		/// <summary>Where the formula stood before the change.</summary>
		protected Worksheet2 formulaSheet;

		protected int formulaRow;

		protected int formulaColumn;

		/// <summary>Where the formula stands after the change.</summary>
		protected Worksheet2 newFormulaSheet;

		protected int newFormulaRow;

		protected int newFormulaColumn;

		private bool visitingArea;

		protected ReferenceRewriter(CalcEngine engine, Workbook2 workbook, bool alwaysCopy) : base(engine, workbook, alwaysCopy)
		{
		}

		/// <summary>True when references are taken at their cells (see the class summary).</summary>
		protected abstract bool PositionMode();

		/// <summary>Moves a cell of sheet; false when the cell is gone.</summary>
		protected abstract bool MapCell(ref Worksheet2 sheet, ref int row, ref int column);

		/// <summary>Moves an area of sheet (corners in order); false when it is gone.</summary>
		protected abstract bool MapArea(ref Worksheet2 sheet, ref int top, ref int left, ref int bottom, ref int right);

		/// <summary>
		/// How many rows from row on, in column of sheet, MapCell moves alike (at least 1).
		/// </summary>
		protected abstract int UniformRows(Worksheet2 sheet, int row, int column);

		/// <summary>
		/// For a formula in a block of cells (inArea), where it stood before the change, from
		/// where it stands now.
		/// </summary>
		protected virtual void FormulaOrigin(ref Worksheet2 sheet, ref int row, ref int column)
		{
		}

		/// <summary>
		/// In copy mode, whether the offsets of relative references change places (a transposed
		/// paste).
		/// </summary>
		protected virtual bool Transposes()
		{
			return false;
		}

		internal override FormulaNodes.FormulaNode Visit(Worksheet2 sheet, int row, int column, int rowCount, bool inArea, CalcMode2 mode, FormulaNodes.FormulaNode formula)
		{
			this.newFormulaSheet = sheet;
			this.newFormulaRow = row;
			this.newFormulaColumn = column;
			this.formulaSheet = sheet;
			this.formulaRow = row;
			this.formulaColumn = column;
			this.visitingArea = inArea;
			if (sheet != null)
			{
				this.SetWorkbook(sheet.parentWorkbook);
			}
			if (inArea)
			{
				this.FormulaOrigin(ref this.formulaSheet, ref this.formulaRow, ref this.formulaColumn);
				if (this.PositionMode())
				{
					rowCount = Math.Min(rowCount, this.UniformRows(sheet, row, column));
				}
			}
			return base.Visit(sheet, row, column, Math.Max(rowCount, 1), inArea, mode, formula);
		}

		/// <summary>
		/// Rewrites formula, copied from row and column of the sheet it stood on to targetRow and
		/// targetColumn of targetSheet; one row.
		/// </summary>
		protected FormulaNodes.FormulaNode Translate(FormulaNodes.FormulaNode formula, Worksheet2 sourceSheet, int sourceRow, int sourceColumn, Worksheet2 targetSheet, int targetRow, int targetColumn, CalcMode2 mode)
		{
			this.formulaSheet = sourceSheet;
			this.formulaRow = sourceRow;
			this.formulaColumn = sourceColumn;
			this.newFormulaSheet = targetSheet;
			this.newFormulaRow = targetRow;
			this.newFormulaColumn = targetColumn;
			this.visitingArea = false;
			this.SetWorkbook(targetSheet.parentWorkbook);
			return base.Visit(targetSheet, targetRow, targetColumn, 1, false, mode, formula);
		}

		private void LimitRows(Worksheet2 sheet, int row, int column)
		{
			if (this.visitingArea)
			{
				this.RowCount = Math.Max(1, Math.Min(this.RowCount, this.UniformRows(sheet, row, column)));
			}
		}

		private static int Signed(int offset, int size)
		{
			return (offset > size / 2) ? offset - size - 1 : offset;
		}

		/// <summary>
		/// Rewrites a cell (row, column, with their relative flags) of sheet; false when it is
		/// gone. sheet may change.
		/// </summary>
		private bool RewriteCell(ref Worksheet2 sheet, ref int row, bool rowRelative, ref int column, bool columnRelative)
		{
			if (!this.PositionMode())
			{
				if (rowRelative && columnRelative && this.Transposes())
				{
					int rowOffset = Signed(row, LastRow);
					int columnOffset = Signed(column, LastColumn);
					row = columnOffset & LastRow;
					column = rowOffset & LastColumn;
				}
				if (rowRelative)
				{
					int target = this.newFormulaRow + Signed(row, LastRow);
					if (target < 0 || target > LastRow)
					{
						return false;
					}
				}
				if (columnRelative)
				{
					int target = this.newFormulaColumn + Signed(column, LastColumn);
					if (target < 0 || target > LastColumn)
					{
						return false;
					}
				}
				return true;
			}
			int absoluteRow = rowRelative ? ((this.formulaRow + row) & LastRow) : row;
			int absoluteColumn = columnRelative ? ((this.formulaColumn + column) & LastColumn) : column;
			if (rowRelative)
			{
				this.LimitRows(sheet, absoluteRow, absoluteColumn);
			}
			if (!this.MapCell(ref sheet, ref absoluteRow, ref absoluteColumn))
			{
				return false;
			}
			row = rowRelative ? ((absoluteRow - this.newFormulaRow) & LastRow) : absoluteRow;
			column = columnRelative ? ((absoluteColumn - this.newFormulaColumn) & LastColumn) : absoluteColumn;
			return true;
		}

		/// <summary>As RewriteCell, for an area.</summary>
		private bool RewriteArea(ref Worksheet2 sheet, ref int firstRow, bool firstRowRelative, ref int firstColumn, bool firstColumnRelative, ref int lastRow, bool lastRowRelative, ref int lastColumn, bool lastColumnRelative)
		{
			if (!this.PositionMode())
			{
				Worksheet2 same = sheet;
				return this.RewriteCell(ref same, ref firstRow, firstRowRelative, ref firstColumn, firstColumnRelative) && this.RewriteCell(ref same, ref lastRow, lastRowRelative, ref lastColumn, lastColumnRelative);
			}
			int row1 = firstRowRelative ? ((this.formulaRow + firstRow) & LastRow) : firstRow;
			int column1 = firstColumnRelative ? ((this.formulaColumn + firstColumn) & LastColumn) : firstColumn;
			int row2 = lastRowRelative ? ((this.formulaRow + lastRow) & LastRow) : lastRow;
			int column2 = lastColumnRelative ? ((this.formulaColumn + lastColumn) & LastColumn) : lastColumn;
			if (firstRowRelative)
			{
				this.LimitRows(sheet, row1, column1);
			}
			if (lastRowRelative)
			{
				this.LimitRows(sheet, row2, column2);
			}
			bool rowsSwapped = row1 > row2;
			bool columnsSwapped = column1 > column2;
			int top = Math.Min(row1, row2);
			int bottom = Math.Max(row1, row2);
			int left = Math.Min(column1, column2);
			int right = Math.Max(column1, column2);
			if (!this.MapArea(ref sheet, ref top, ref left, ref bottom, ref right))
			{
				return false;
			}
			row1 = rowsSwapped ? bottom : top;
			row2 = rowsSwapped ? top : bottom;
			column1 = columnsSwapped ? right : left;
			column2 = columnsSwapped ? left : right;
			firstRow = firstRowRelative ? ((row1 - this.newFormulaRow) & LastRow) : row1;
			firstColumn = firstColumnRelative ? ((column1 - this.newFormulaColumn) & LastColumn) : column1;
			lastRow = lastRowRelative ? ((row2 - this.newFormulaRow) & LastRow) : row2;
			lastColumn = lastColumnRelative ? ((column2 - this.newFormulaColumn) & LastColumn) : column2;
			return true;
		}

		/// <summary>The single sheet of this workbook set that block refers to, else null.</summary>
		private static Worksheet2 SingleSheet(FormulaNodes.ArrayFormulaBlock block)
		{
			ExternalLink.SelectionItem item = block.method_27();
			if (item != null && item == block.method_28())
			{
				return item.method_9();
			}
			return null;
		}

		/// <summary>The reference to one sheet, from the pool of its workbook.</summary>
		private static FormulaNodes.ArrayFormulaBlock SheetBlock(Worksheet2 sheet)
		{
			return sheet.parentWorkbook.method_52().method_23(sheet);
		}

		internal override FormulaNodes.FormulaNode VisitCellReference2(FormulaNodes.CellReference2 node)
		{
			SheetCellReference bound = node as SheetCellReference;
			Worksheet2 sheet = (bound != null) ? bound.BoundSheet() : this.formulaSheet;
			Worksheet2 original = sheet;
			int row = node.Row();
			int column = node.Column();
			ArgumentTypes.FunctionKind kind = node.GetNodeType();
			if (!this.RewriteCell(ref sheet, ref row, node.isRowRelative, ref column, node.isColumnRelative))
			{
				return this.Intern(new ErrorValueNode(kind + 6));
			}
			// A reference bound to the sheet its formula stands on is a reference to the formula's
			// own sheet: it goes with the formula to the sheet the formula stands on now.
			bool ownSheet = (bound == null || original == this.formulaSheet) && (!this.PositionMode() || sheet == this.newFormulaSheet);
			Worksheet2 boundSheet = (bound != null && ownSheet) ? this.newFormulaSheet : sheet;
			if (row == node.Row() && column == node.Column() && sheet == original && boundSheet == original && (bound != null || ownSheet) && !this.AlwaysCopy())
			{
				return node;
			}
			bool alternate = (node.GetFlags() & FunctionFlags.flag_6) != 0 && node.IsAnyRelative();
			if (ownSheet)
			{
				return this.Intern(this.method_0().CreateReference(kind, (bound != null) ? boundSheet : null, row, node.isRowRelative, column, node.isColumnRelative, alternate));
			}
			if (bound != null)
			{
				return this.Intern(this.method_0().CreateReference(kind, sheet, row, node.isRowRelative, column, node.isColumnRelative, alternate));
			}
			return this.Intern(this.method_0().CreateCellRef(kind + 0x16, SheetBlock(sheet), row, node.isRowRelative, column, node.isColumnRelative, alternate));
		}

		internal override FormulaNodes.FormulaNode VisitNamedReference(FormulaNodes.NamedReference node)
		{
			FormulaNodes.ArrayFormulaBlock block = node.NameTarget();
			Worksheet2 sheet = SingleSheet(block);
			ArgumentTypes.FunctionKind kind = node.GetNodeType();
			int row = node.Row();
			int column = node.Column();
			FormulaNodes.ArrayFormulaBlock target = block;
			if (sheet != null)
			{
				Worksheet2 mapped = sheet;
				if (!this.RewriteCell(ref mapped, ref row, node.isRowRelative, ref column, node.isColumnRelative))
				{
					return this.Intern(new SheetErrorNode(kind + 2, block));
				}
				if (mapped != sheet)
				{
					target = SheetBlock(mapped);
				}
			}
			else
			{
				target = this.MapSheet(block);
			}
			if (row == node.Row() && column == node.Column() && target == block && !this.AlwaysCopy())
			{
				return node;
			}
			bool alternate = (node.GetFlags() & FunctionFlags.flag_6) != 0 && node.IsAnyRelative();
			return this.Intern(this.method_0().CreateCellRef(kind, target, row, node.isRowRelative, column, node.isColumnRelative, alternate));
		}

		internal override FormulaNodes.FormulaNode VisitRefNode(FormulaNodes.RefNode node)
		{
			Area3DReference area3D = node as Area3DReference;
			SheetAreaReference bound = node as SheetAreaReference;
			FormulaNodes.ArrayFormulaBlock block = (area3D != null) ? area3D.Sheets() : null;
			Worksheet2 sheet = (area3D != null) ? SingleSheet(block) : ((bound != null) ? bound.BoundSheet() : this.formulaSheet);
			Worksheet2 original = sheet;
			ArgumentTypes.FunctionKind kind = node.GetNodeType();
			int firstRow = node.FirstRow();
			int firstColumn = node.FirstColumn();
			int lastRow = node.LastRow();
			int lastColumn = node.LastColumn();
			FormulaNodes.ArrayFormulaBlock target = block;
			if (area3D == null || sheet != null)
			{
				if (!this.RewriteArea(ref sheet, ref firstRow, node.isFirstRowRelative, ref firstColumn, node.isFirstColumnRelative, ref lastRow, node.isLastRowRelative, ref lastColumn, node.isLastColumnRelative))
				{
					return (area3D != null) ? this.Intern(new SheetErrorNode(kind + 2, block)) : this.Intern(new ErrorValueNode(kind + 6));
				}
				if (area3D != null && sheet != original)
				{
					target = SheetBlock(sheet);
				}
			}
			else
			{
				target = this.MapSheet(block);
			}
			bool ownSheet = area3D == null && (bound == null || original == this.formulaSheet) && (!this.PositionMode() || sheet == this.newFormulaSheet);
			Worksheet2 boundSheet = (bound != null && ownSheet) ? this.newFormulaSheet : sheet;
			if (firstRow == node.FirstRow() && firstColumn == node.FirstColumn() && lastRow == node.LastRow() && lastColumn == node.LastColumn() && sheet == original && boundSheet == original && target == block && (area3D != null || bound != null || ownSheet) && !this.AlwaysCopy())
			{
				return node;
			}
			CalcMode2 mode = this.Mode();
			if (area3D != null)
			{
				return this.Intern(this.method_0().MakeNameNode(kind, target, firstRow, node.isFirstRowRelative, firstColumn, node.isFirstColumnRelative, lastRow, node.isLastRowRelative, lastColumn, node.isLastColumnRelative, mode));
			}
			if (ownSheet || bound != null)
			{
				return this.Intern(this.method_0().MakeReferenceNode(kind, ownSheet ? ((bound != null) ? boundSheet : null) : sheet, firstRow, node.isFirstRowRelative, firstColumn, node.isFirstColumnRelative, lastRow, node.isLastRowRelative, lastColumn, node.isLastColumnRelative, mode));
			}
			return this.Intern(this.method_0().MakeNameNode(kind + 0x16, SheetBlock(sheet), firstRow, node.isFirstRowRelative, firstColumn, node.isFirstColumnRelative, lastRow, node.isLastRowRelative, lastColumn, node.isLastColumnRelative, mode));
		}

		/// <summary>
		/// A defined name is kept; when the formula goes to another workbook the name of the
		/// same text there is used (an undefined one when there is none).
		/// </summary>
		internal override FormulaNodes.FormulaNode VisitCellReference(FormulaNodes.CellReference node)
		{
			FormulaNodes.CellReference3 name = node.Reference();
			if (name.Manager() == this.Workbook())
			{
				if (!this.AlwaysCopy())
				{
					return node;
				}
				return this.Intern(new FormulaNodes.CellReference(node.GetNodeType(), name, node.Sheet()));
			}
			FormulaNodes.CellReference3.CellRecordInfo names = this.Workbook().GetDefinedNamesState();
			FormulaNodes.CellReference3 target = names.method_29(name.NameText(), null, false) ?? names.Create(name.NameText(), null, true);
			return this.Intern(new FormulaNodes.CellReference(node.GetNodeType(), target, this.newFormulaSheet));
		}

		/// <summary>A name of another workbook, or of a sheet reference, stays as it is.</summary>
		internal override FormulaNodes.FormulaNode VisitAreaReference(FormulaNodes.AreaReferenceNode node)
		{
			return node;
		}

		internal override bool MoveRange(Worksheet2 sheet, ref CellRange range)
		{
			if (!this.PositionMode())
			{
				int rowShift = this.newFormulaRow - this.formulaRow;
				int columnShift = this.newFormulaColumn - this.formulaColumn;
				if (rowShift == 0 && columnShift == 0)
				{
					return false;
				}
				range = new CellRange(range.Top() + rowShift, range.FirstColumn() + columnShift, range.Bottom() + rowShift, range.LastColumn() + columnShift);
				return true;
			}
			int top = range.Top();
			int left = range.FirstColumn();
			int bottom = range.Bottom();
			int right = range.LastColumn();
			Worksheet2 mapped = sheet;
			if (!this.MapArea(ref mapped, ref top, ref left, ref bottom, ref right) || mapped != sheet)
			{
				return false;
			}
			if (top == range.Top() && left == range.FirstColumn() && bottom == range.Bottom() && right == range.LastColumn())
			{
				return false;
			}
			range = new CellRange(top, left, bottom, right);
			return true;
		}

		internal override FormulaNodes.ArrayFormulaBlock MapSheet(FormulaNodes.ArrayFormulaBlock sheet)
		{
			return sheet;
		}

		/// <summary>Chart formulas are rewritten as any other; nothing to prepare.</summary>
		internal override void method_11()
		{
		}

		internal override void method_12()
		{
		}

		/// <summary>
		/// Rewrites the formula of the cells of the entry under cursor (a run of rows of one
		/// column that share a formula) and moves the cursor to the entry that follows.
		/// </summary>
		internal override void VisitCell(ref RunStore.RangeCursor cursor)
		{
			RunStore.RunBounds[] table = cursor.method_15();
			int entry = cursor.method_13();
			int next = table[entry].method_26();
			this.VisitEntry(entry);
			cursor = (next > 0) ? this.method_0().Context2.GetStyleTables()[next].method_4() : RunStore.RangeCursor.smethod_0();
		}

		/// <summary>
		/// Rewrites the formula of every row of an entry; rows whose references move otherwise
		/// get a formula of their own.
		/// </summary>
		protected void VisitEntry(int entry)
		{
			WorkbookContext context = this.method_0().Context2;
			RunStore.RunBounds[] table = context.GetStyleTables();
			RunStore store = table[entry].rowBlocks;
			Worksheet2 sheet = store.calculator;
			FormulaNodes.FormulaNode formula = table[entry].method_37();
			if (sheet == null || formula == null)
			{
				return;
			}
			int column = store.version;
			int first = table[entry].firstRow;
			int last = table[entry].lastRow;
			bool shared;
			CalcMode2 mode = Worksheet2.ResultSlot.ClassifyKind(formula, out shared);
			int row = first;
			while (row <= last)
			{
				FormulaNodes.FormulaNode rewritten = this.Visit(sheet, row, column, last - row + 1, true, mode, formula);
				int count = Math.Max(1, Math.Min(this.RowCount, last - row + 1));
				if (!object.ReferenceEquals(rewritten, formula))
				{
					// A command recording its changes keeps the formula as it read, at the place
					// it stood before the change, for its undo to put back.
					context.NotifyCellChanged(this.formulaSheet, this.formulaRow, this.formulaColumn, count, formula);
					this.Replace(context, store, row, count, rewritten);
				}
				row += count;
			}
		}

		private void Replace(WorkbookContext context, RunStore store, int row, int count, FormulaNodes.FormulaNode node)
		{
			int slot = store.GetIndex(row);
			int index = store.resultSlotStore.items[slot].GetNodeIndex();
			RunStore.RunBounds[] table = context.GetStyleTables();
			if (table[index].firstRow == row && table[index].method_49() == count)
			{
				FormulaNodes.FormulaNode old = table[index].method_37();
				table[index].method_38(node);
				old.vmethod_49(this.method_0());
				table[index].QueueRecalc(index);
				return;
			}
			store.resultSlotStore.items[slot].ReplaceRange(context, row, count, node);
			index = store.resultSlotStore.items[slot].GetNodeIndex();
			context.GetStyleTables()[index].QueueRecalc(index);
		}

		/// <summary>
		/// Rewrites every formula of the workbook set: the cells (each entry once), then the
		/// names, conditional formats, validations and shapes of every workbook; then the engine
		/// builds its chains again.
		/// </summary>
		protected void RewriteAll()
		{
			CalcEngine engine = this.method_0();
			List<int> entries = new List<int>();
			Action<int> collect = index => entries.Add(index);
			engine.DirtyCells.ForEachIndex(collect);
			engine.CurrentCell.ForEachIndex(collect);
			Collect(engine, collect);
			entries.Sort();
			int previous = 0;
			foreach (int entry in entries)
			{
				if (entry != previous)
				{
					this.VisitEntry(entry);
					previous = entry;
				}
			}
			engine.Context2.NotifyWorkbooks(this);
			engine.MarkVolatile();
			engine.MarkDeepCalc();
			engine.ReleaseCallStack();
		}

		private static void Collect(CalcBase owner, Action<int> collect)
		{
			CalcBase[] children = owner.Children();
			if (children != null)
			{
				for (int i = 0; i < owner.Count(); i++)
				{
					if (children[i] != null)
					{
						Collect(children[i], collect);
					}
				}
			}
			else if (owner.Nodes() != null)
			{
				BlockNode[] nodes = owner.Nodes();
				for (int i = 0; i < owner.Count(); i++)
				{
					if (nodes[i] != null)
					{
						nodes[i].ForEachIndex(collect);
					}
				}
			}
			owner.chain1.ForEachIndex(collect);
			owner.chain2.ForEachIndex(collect);
			owner.chain3.ForEachIndex(collect);
		}
	}
}
