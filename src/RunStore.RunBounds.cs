using System;

internal partial class RunStore
{
	/// <summary>
	/// One entry of the calculation chain: the rows firstRow .. lastRow of one column store that hold
	/// the same formula node. Entries live in the workbook set's table (StyleStore) and are named
	/// by their index there; index 0 is never used, so a link of 0 ends a chain. An entry sits in
	/// one BlockNode, either in its main chain or in a bucket slot chain, whose ends carry the
	/// marker -slot instead of a link. lastCalculatedRow is the last row calculated since the entry was last
	/// made dirty. A method that can allocate an entry takes the entry's own index, because the
	/// table may be replaced by the allocation.
	/// </summary>
	internal struct RunBounds
	{
		/// <summary>
		/// The column store whose cells the entry covers.
		/// </summary>
		internal RunStore rowBlocks;

		internal int firstRow;

		internal int lastRow;

		internal int lastCalculatedRow;

		/// <summary>
		/// How often the recalculation chain tried the entry in the current pass.
		/// </summary>
		internal byte byte_0;

		/// <summary>
		/// The bucket of the owning block the entry belongs to, 255 at most.
		/// </summary>
		internal byte byte_1;

		internal bool bool_0;

		internal bool handledInPass;

		private FormulaNodes.FormulaNode formula;

		private BlockNode block;

		private int next;

		private int previous;

		private bool hasStoredKinds;

		private bool inBucket;

		/// <summary>
		/// Sets the entry up for rows first .. last of store with node; rows after calculated are
		/// the ones still to calculate (pass -1 for all). The caller adds the node's reference.
		/// </summary>
		internal void method_0(RunStore store, int first, int last, int calculated, FormulaNodes.FormulaNode node)
		{
			this.rowBlocks = store;
			this.firstRow = first;
			this.lastRow = last;
			this.lastCalculatedRow = Math.Max(calculated, first - 1);
			this.formula = node;
			this.block = null;
			this.next = 0;
			this.previous = 0;
			this.byte_0 = 0;
			this.byte_1 = 0;
			this.bool_0 = false;
			this.handledInPass = false;
			this.hasStoredKinds = false;
			this.inBucket = false;
		}

		/// <summary>
		/// Sets this entry (at index) up as the part first .. last split off source, and points
		/// the cells of those rows at it. The entry is not linked into a block yet.
		/// </summary>
		internal void method_1(ref RunStore.RunBounds source, int index, int first, int last)
		{
			this.method_0(source.rowBlocks, first, last, Math.Min(source.lastCalculatedRow, last), source.formula);
			this.byte_0 = source.byte_0;
			this.byte_1 = source.byte_1;
			this.bool_0 = source.bool_0;
			this.handledInPass = source.handledInPass;
			this.hasStoredKinds = source.hasStoredKinds;
			this.formula.AddRef();
			RunStore store = this.rowBlocks;
			RunStore.RunBounds[] table = store.Lookups();
			for (int row = first; row <= last; row++)
			{
				store.resultSlotStore.items[store.GetIndex(row)].SetNodeIndex(table, index);
			}
		}

		internal RunStore.RangeCursor method_4()
		{
			return new RunStore.RangeCursor(this.rowBlocks, this.firstRow);
		}

		/// <summary>
		/// True when the cell under the state's cursor still has to be calculated, or when it sits
		/// in an iterated chain above the formula being calculated (a cycle found in this pass moved
		/// it there): the formula is then linked behind it (ResolveDependency) and calculated again
		/// from the cycle's final values.
		/// </summary>
		internal bool method_5(ref CalcEngine.EvalState state)
		{
			return this.method_6(state.Cursor.Position) || (this.block != null && this.block.IsQueued() && state.FormulaSource() != null && !state.FormulaSource().IsRoot() && state.FormulaSource().Kind() < this.block.Kind());
		}

		/// <summary>
		/// True when the row belongs to the entry and is not calculated yet.
		/// </summary>
		internal bool method_6(int row)
		{
			return row > this.lastCalculatedRow && row <= this.lastRow && row >= this.firstRow;
		}

		internal RunStore.RangeCursor method_7()
		{
			return new RunStore.RangeCursor(this.rowBlocks, this.lastRow);
		}

		/// <summary>
		/// Lets the recalculation chain try the entry again.
		/// </summary>
		internal void method_8()
		{
			this.byte_0 = 0;
		}

		/// <summary>
		/// Marks every row of the entry calculated.
		/// </summary>
		internal void method_11()
		{
			this.lastCalculatedRow = this.lastRow;
		}

		/// <summary>
		/// The row no longer belongs to the entry (its cell was carved off or cleared).
		/// </summary>
		internal void method_12(int index, int row)
		{
			this.method_13(index, row, row);
		}

		/// <summary>
		/// The rows first .. last no longer belong to the entry. An entry left without rows is
		/// unlinked and freed; rows taken from the middle leave the rows after them in a new entry
		/// linked after this one.
		/// </summary>
		internal void method_13(int index, int first, int last)
		{
			if (first <= this.firstRow && last >= this.lastRow)
			{
				WorkbookContext context = this.rowBlocks.Tables();
				if (this.block != null)
				{
					this.block.Unlink(index);
				}
				context.styleStore.Free(index);
				return;
			}
			if (first <= this.firstRow)
			{
				this.firstRow = last + 1;
				return;
			}
			if (last >= this.lastRow)
			{
				this.method_64(first - 1);
				return;
			}
			WorkbookContext owner = this.rowBlocks.Tables();
			int tail = owner.styleStore.method_0();
			RunStore.RunBounds[] table = owner.GetStyleTables();
			table[tail].method_1(ref table[index], tail, last + 1, table[index].lastRow);
			table[index].method_64(first - 1);
			if (table[index].block != null)
			{
				table[index].block.InsertNodeAfter(tail, index, false, false);
			}
		}

		/// <summary>
		/// The rows first .. last are about to take another formula: they count as not calculated.
		/// </summary>
		internal void method_14(int index, int first, int last)
		{
			if (this.lastCalculatedRow >= first && first <= this.lastRow)
			{
				this.lastCalculatedRow = Math.Max(first, this.firstRow) - 1;
			}
		}

		/// <summary>
		/// Records the row as calculated.
		/// </summary>
		internal void method_21(int row)
		{
			if (row > this.lastCalculatedRow)
			{
				this.lastCalculatedRow = row;
			}
		}

		/// <summary>
		/// Marks every row of the entry as still to calculate.
		/// </summary>
		internal void method_22()
		{
			this.lastCalculatedRow = this.firstRow - 1;
			this.byte_0 = 0;
		}

		/// <summary>
		/// Marks the entry as still to calculate and returns its next link.
		/// </summary>
		internal int method_24()
		{
			this.method_22();
			return this.next;
		}

		/// <summary>
		/// The entry's rows moved: it is calculated again.
		/// </summary>
		internal void method_25()
		{
			this.method_22();
			if (this.block != null)
			{
				this.block.MarkDirty();
			}
		}

		internal int method_26()
		{
			return this.next;
		}

		internal void method_27(int value)
		{
			this.next = value;
		}

		internal int method_28()
		{
			return this.previous;
		}

		internal void method_29(int value)
		{
			this.previous = value;
		}

		/// <summary>
		/// The entry was appended to node's main chain; with notify it is calculated again.
		/// </summary>
		internal void method_30(BlockNode node, int index, bool notify)
		{
			this.block = node;
			this.byte_1 = 0;
			this.inBucket = false;
			if (notify)
			{
				this.method_22();
			}
		}

		/// <summary>
		/// The entry's chain was handed over to node.
		/// </summary>
		internal void method_31(BlockNode node)
		{
			this.block = node;
		}

		/// <summary>
		/// The entry was linked beside another entry of node's bucket; it belongs to a bucket
		/// slot chain when its neighbours do.
		/// </summary>
		internal void method_32(BlockNode node, bool notify, int bucket)
		{
			this.block = node;
			this.byte_1 = (byte)bucket;
			RunStore.RunBounds[] table = this.rowBlocks.Lookups();
			this.inBucket = this.next < 0 || this.previous < 0 || (this.previous > 0 && table[this.previous].inBucket) || (this.next > 0 && table[this.next].inBucket);
			if (notify)
			{
				this.method_22();
			}
		}

		/// <summary>
		/// The entry was put into a slot chain of node's bucket.
		/// </summary>
		internal void method_33(BlockNode node, int bucket)
		{
			this.block = node;
			this.byte_1 = (byte)bucket;
			this.inBucket = true;
		}

		/// <summary>
		/// The entry was unlinked from its block.
		/// </summary>
		internal void method_34()
		{
			this.next = 0;
			this.previous = 0;
			this.block = null;
			this.inBucket = false;
		}

		internal BlockNode method_35()
		{
			return this.block;
		}

		internal FormulaNodes.FormulaNode method_37()
		{
			return this.formula;
		}

		/// <summary>
		/// Puts node in place of the entry's formula, taking a reference on it.
		/// </summary>
		internal void method_38(FormulaNodes.FormulaNode node)
		{
			node.AddRef();
			this.formula = node;
		}

		internal bool method_39(int row)
		{
			return this.firstRow == row;
		}

		/// <summary>
		/// The entry's one cell was moved to row: the entry follows it and is calculated again.
		/// </summary>
		internal void method_41(int row)
		{
			this.firstRow = row;
			this.lastRow = row;
			this.method_25();
		}

		/// <summary>
		/// True when the entry covers a single row.
		/// </summary>
		internal bool method_42()
		{
			return this.firstRow == this.lastRow;
		}

		/// <summary>
		/// The column of the entry's store.
		/// </summary>
		internal int method_43()
		{
			return this.rowBlocks.version;
		}

		/// <summary>
		/// The entry is calculated again: it is queued with the engine when no block holds it.
		/// </summary>
		internal void QueueRecalc(int index)
		{
			this.method_22();
			if (this.block == null)
			{
				this.rowBlocks.Context().MarkCellDirty(index);
				return;
			}
			this.block.MarkDirty();
		}

		/// <summary>
		/// The number of rows.
		/// </summary>
		internal int method_49()
		{
			return this.lastRow - this.firstRow + 1;
		}

		internal Workbook2 GetWorkbook()
		{
			return this.rowBlocks.Settings();
		}

		internal Worksheet2 method_53()
		{
			return this.rowBlocks.calculator;
		}

		/// <summary>
		/// Calls action on the result slot of each row.
		/// </summary>
		internal void method_55(IndexAction action)
		{
			RunStore store = this.rowBlocks;
			WorkbookContext context = store.Tables();
			for (int row = this.firstRow; row <= this.lastRow; row++)
			{
				action(context, ref store.resultSlotStore.items[store.GetIndex(row)]);
			}
		}

		/// <summary>
		/// True once a result other than a plain number was stored in one of the entry's cells,
		/// so that the cells cannot be read as numbers in bulk.
		/// </summary>
		internal bool method_61()
		{
			return this.hasStoredKinds;
		}

		internal void method_62()
		{
			this.hasStoredKinds = true;
		}

		/// <summary>
		/// The value of the row was written: it counts as calculated.
		/// </summary>
		internal void method_63(int row)
		{
			this.method_21(row);
		}

		/// <summary>
		/// The entry now ends at last.
		/// </summary>
		internal void method_64(int last)
		{
			this.lastRow = last;
			if (this.lastCalculatedRow > last)
			{
				this.lastCalculatedRow = last;
			}
		}

		/// <summary>
		/// True while the entry sits in a bucket slot chain of its block.
		/// </summary>
		internal bool method_65()
		{
			return this.inBucket;
		}

		/// <summary>
		/// The entry's slot chain was merged into the main chain.
		/// </summary>
		internal void method_66()
		{
			this.inBucket = false;
		}

		/// <summary>
		/// The entry was queued into a later bucket: it is calculated again there.
		/// </summary>
		internal void method_69()
		{
			this.method_22();
		}

		/// <summary>
		/// The first row still to calculate (past lastRow when all are calculated).
		/// </summary>
		internal int method_71()
		{
			return Math.Max(this.firstRow, this.lastCalculatedRow + 1);
		}

		internal bool Contains(int row)
		{
			return row >= this.firstRow && row <= this.lastRow;
		}

		/// <summary>
		/// The cells of store in first .. last changed: the entry's rows from there on are
		/// calculated again.
		/// </summary>
		internal void Refresh(RunStore store, int first, int last)
		{
			if (store == this.rowBlocks && first <= this.lastRow && last >= this.firstRow)
			{
				int from = Math.Max(first, this.firstRow);
				if (this.lastCalculatedRow >= from)
				{
					this.lastCalculatedRow = from - 1;
				}
				if (this.block != null)
				{
					this.block.MarkDirty();
				}
			}
		}

		/// <summary>
		/// Splits the entry (at index) so that first .. lastRow go to a new entry after it and the
		/// entry ends at last.
		/// </summary>
		internal void SplitBefore(int index, int first, int last, int segment)
		{
			WorkbookContext context = this.rowBlocks.Tables();
			int tail = context.styleStore.method_0();
			RunStore.RunBounds[] table = context.GetStyleTables();
			table[tail].method_1(ref table[index], tail, first, table[index].lastRow);
			table[index].method_64(last);
			if (table[index].block != null)
			{
				table[index].block.InsertNodeAfter(tail, index, false, false);
			}
		}

		/// <summary>
		/// Splits the entry (at index) so that firstRow .. last go to a new entry before it and the
		/// entry starts at first.
		/// </summary>
		internal void SplitAfter(int index, int last, int first, int segment)
		{
			WorkbookContext context = this.rowBlocks.Tables();
			int head = context.styleStore.method_0();
			RunStore.RunBounds[] table = context.GetStyleTables();
			table[head].method_1(ref table[index], head, table[index].firstRow, last);
			table[index].firstRow = first;
			if (table[index].block != null)
			{
				table[index].block.InsertNodeBefore(head, index, false, false);
			}
		}

		/// <summary>
		/// Takes in row when it follows the entry's last row and holds the same node.
		/// </summary>
		internal bool TryExtend(int row, FormulaNodes.FormulaNode node)
		{
			if (this.formula == node && this.lastRow + 1 == row)
			{
				this.lastRow = row;
				return true;
			}
			return false;
		}

		/// <summary>
		/// The table of the entries of a workbook set. Entry 0 stays unused; freed entries are
		/// kept in a list linked through their next links and handed out again first.
		/// </summary>
		internal class StyleStore
		{
			internal RunStore.RunBounds[] chainEntries;

			private readonly WorkbookContext context;

			private int count;

			private int freeHead;

			internal StyleStore(WorkbookContext context)
			{
				this.context = context;
				this.chainEntries = new RunStore.RunBounds[16];
				this.count = 1;
				this.freeHead = 0;
			}

			/// <summary>
			/// Returns the index of an unused entry. The table may be replaced, so callers read it
			/// again afterwards.
			/// </summary>
			internal int method_0()
			{
				int index = this.freeHead;
				if (index != 0)
				{
					this.freeHead = this.chainEntries[index].next;
					this.chainEntries[index] = default(RunStore.RunBounds);
					return index;
				}
				if (this.count == this.chainEntries.Length)
				{
					Array.Resize(ref this.chainEntries, this.count * 2);
				}
				return this.count++;
			}

			internal void Free(int index)
			{
				this.chainEntries[index] = default(RunStore.RunBounds);
				this.chainEntries[index].next = this.freeHead;
				this.freeHead = index;
			}
		}
	}
}
