using System;
using SpreadsheetGear;

internal partial class RunStore
{
	/// <summary>
	/// A formula cell: the column store, the row (Index) and the cell's result slot in the store's
	/// formula slots (Offset). The empty cursor has no store. Through the slot's node index it
	/// reaches the cell's calculation chain entry (RunBounds) and block.
	/// </summary>
	internal partial struct RangeCursor
	{
		internal static RunStore.RangeCursor smethod_0()
		{
			return RunStore.RangeCursor.Empty;
		}

		/// <summary>
		/// Ends the cell's calculation (the counterpart of method_64 when a dependency was
		/// calculated in its own frame) and records its row calculated in its entry, so that a
		/// later reference to it is neither taken as circular nor calculated again.
		/// </summary>
		internal void method_2()
		{
			this.method_38();
			this.method_15()[this.method_13()].method_21(this.Index);
		}

		internal void method_4(ref RunStore.RangeCursor other)
		{
			this = other;
		}

		/// <summary>
		/// Points the cursor at the cell under a run cursor of store.
		/// </summary>
		internal void method_7(RunStore store, ref RunStore.RunCursor cursor)
		{
			this.store = store;
			this.Index = cursor.Position;
			this.Offset = cursor.Index;
		}

		internal void method_8(RunStore store, int row)
		{
			this = new RunStore.RangeCursor(store, row);
		}

		/// <summary>
		/// True when both cursors are on the same cell.
		/// </summary>
		internal bool method_11(ref RunStore.RangeCursor other)
		{
			return this.store == other.store && this.Index == other.Index;
		}

		/// <summary>
		/// The index of the cell's calculation chain entry.
		/// </summary>
		internal int method_13()
		{
			return this.method_50()[this.Offset].GetNodeIndex();
		}

		internal RunStore.RunBounds[] method_15()
		{
			return this.store.Lookups();
		}

		internal double method_17()
		{
			return this.method_50()[this.Offset].NumberValue();
		}

		internal Worksheet2.FilterKind method_18()
		{
			return this.method_50()[this.Offset].GetKindNow();
		}

		/// <summary>
		/// Moves to the next cell in block order.
		/// </summary>
		internal void method_19()
		{
			this = this.method_25();
		}

		/// <summary>
		/// Used on a saved next cursor before other is moved elsewhere: when it is on other's cell
		/// it steps past it.
		/// </summary>
		internal void method_20(ref RunStore.RangeCursor other)
		{
			if (this.store != null && this.method_11(ref other))
			{
				this = other.method_25();
			}
		}

		/// <summary>
		/// Moves to the next cell that is still to calculate: after this row in the entry index,
		/// else the first such cell of the entries that follow it in the chain; empty when none is
		/// left.
		/// </summary>
		internal void method_21(int index)
		{
			RunStore.RunBounds[] table = this.method_15();
			int row = this.Index + 1;
			while (index > 0)
			{
				int first = Math.Max(row, table[index].method_71());
				if (first <= table[index].lastRow)
				{
					this = new RunStore.RangeCursor(table[index].rowBlocks, first);
					return;
				}
				index = table[index].method_26();
				row = 0;
			}
			this = RunStore.RangeCursor.Empty;
		}

		/// <summary>
		/// The cell after this one in block order: the next row of the same entry, else the first
		/// row of the next entry of the chain; empty at the end of a chain.
		/// </summary>
		internal RunStore.RangeCursor method_25()
		{
			RunStore.RunBounds[] table = this.method_15();
			int node = this.method_13();
			if (this.Index < table[node].lastRow)
			{
				return new RunStore.RangeCursor(this.store, this.Index + 1);
			}
			int next = table[node].method_26();
			if (next > 0)
			{
				return table[next].method_4();
			}
			return RunStore.RangeCursor.Empty;
		}

		internal bool method_26()
		{
			return this.method_50()[this.Offset].IsDirty();
		}

		/// <summary>
		/// True while the cell's entry waits in a bucket chain of its block.
		/// </summary>
		internal bool method_29()
		{
			return this.method_15()[this.method_13()].method_65();
		}

		/// <summary>
		/// Brings the cell up to date when it still has to be calculated.
		/// </summary>
		internal void method_37(ref CalcEngine.EvalState state)
		{
			state.Cursor.SetPositionOn(this.store, this.Index);
			this.method_50()[this.Offset].EnsureReady(ref state);
		}

		internal void method_38()
		{
			this.method_42();
			this.method_50()[this.Offset].ClearDirtyFlag();
		}

		/// <summary>
		/// True when the cell was calculated in the current pass.
		/// </summary>
		internal bool method_39()
		{
			return this.method_50()[this.Offset].IsCalculated();
		}

		/// <summary>
		/// Gives the cell an entry of its own and returns its index.
		/// </summary>
		internal int method_40()
		{
			return this.method_50()[this.Offset].SplitAt(this.method_63(), this.Index);
		}

		/// <summary>
		/// Splits the cell's entry so that an entry starts at this row, and returns that entry.
		/// </summary>
		internal int method_41()
		{
			return this.method_50()[this.Offset].TrimStart(this.method_63(), this.Index);
		}

		/// <summary>
		/// Finds the cell's result slot again, since the store may have moved its slots.
		/// </summary>
		internal void method_42()
		{
			if (this.store != null)
			{
				this.Offset = this.store.GetIndex(this.Index);
			}
		}

		/// <summary>
		/// Splits the cell's entry so that an entry ends at this row, and returns that entry.
		/// </summary>
		internal int method_43()
		{
			return this.method_50()[this.Offset].TrimEnd(this.method_63(), this.Index);
		}

		internal bool method_45()
		{
			return this.store == null;
		}

		internal void method_47()
		{
			this = RunStore.RangeCursor.Empty;
		}

		internal Worksheet2.ResultSlot[] method_50()
		{
			return this.store.resultSlotStore.items;
		}

		/// <summary>
		/// Moves count rows down.
		/// </summary>
		internal void MoveDown(int count)
		{
			this = new RunStore.RangeCursor(this.store, this.Index + count);
		}

		internal int method_53()
		{
			return this.Offset;
		}

		internal RunStore method_54()
		{
			return this.store;
		}

		internal int method_55()
		{
			return this.Index;
		}

		/// <summary>
		/// Brings the cell up to date with the state's cursor on it; false when it is still not
		/// calculated afterwards.
		/// </summary>
		internal bool method_56(ref CalcEngine.EvalState state)
		{
			RunStore.RunBounds[] table = this.method_15();
			if (table[this.method_13()].method_5(ref state))
			{
				this.method_50()[this.Offset].RefreshState(ref state);
				table = this.method_15();
				return !table[this.method_13()].method_5(ref state);
			}
			return true;
		}

		/// <summary>
		/// Finds the cell's slot again; false when the row no longer holds a formula.
		/// </summary>
		internal bool method_57()
		{
			if (this.store == null || !this.store.IsFormulaRun(this.Index))
			{
				return false;
			}
			this.Offset = this.store.GetIndex(this.Index);
			return true;
		}

		internal int method_58()
		{
			return this.store.version;
		}

		internal WorkbookContext method_63()
		{
			return this.store.Tables();
		}

		internal void method_64()
		{
			this.method_50()[this.Offset].SetDirtyFlag();
		}

		internal void method_65()
		{
			this.method_50()[this.Offset].ClearDirtyFlag();
		}

		/// <summary>
		/// Marks the cell calculated in the current pass.
		/// </summary>
		internal void method_67()
		{
			this.method_50()[this.Offset].SetVolatile();
		}

		/// <summary>
		/// Writes the cell's formula text.
		/// </summary>
		internal void method_69(ref CalcEngine.EvalState state, ref CharBuffer text, ReferenceStyle style, bool flag)
		{
			this.method_50()[this.Offset].Format(this.method_63(), ref state, this.Index, ref text, style, flag);
		}

		/// <summary>
		/// True when the cell still has to be calculated.
		/// </summary>
		internal bool method_70()
		{
			if (this.store == null)
			{
				return false;
			}
			return this.method_15()[this.method_13()].method_6(this.Index) || this.method_50()[this.Offset].IsMarkedDirty();
		}

		/// <summary>
		/// True when the cell is calculated on every recalculation.
		/// </summary>
		internal bool method_71()
		{
			return this.method_50()[this.Offset].IsVolatile(this.method_63());
		}

		internal BlockNode method_73()
		{
			return this.method_15()[this.method_13()].method_35();
		}

		/// <summary>
		/// Marks the cell not yet calculated in the current pass.
		/// </summary>
		internal void method_75()
		{
			this.method_50()[this.Offset].ClearPendingFlag();
		}

		internal Worksheet2 method_76()
		{
			return this.store.calculator;
		}

		/// <summary>
		/// Moves to the next row of the same run.
		/// </summary>
		internal void method_80()
		{
			this.Index++;
			this.Offset++;
		}

		/// <summary>
		/// Calculates the cell.
		/// </summary>
		internal void method_83(ref CalcEngine.EvalState state)
		{
			this.FormulaAtCursor().ReadCoordinate(ref state, ref this.method_50()[this.Offset]);
		}

		internal FormulaNodes.FormulaNode FormulaAtCursor()
		{
			return this.method_15()[this.method_13()].method_37();
		}

		/// <summary>
		/// True while the cell waits in the engine's queue of array ranges.
		/// </summary>
		internal bool IsAttached()
		{
			return this.method_50()[this.Offset].IsMarkedDirty();
		}

		internal void MarkAttached()
		{
			this.method_50()[this.Offset].SetMarkedDirty();
		}

		internal void MarkDetached()
		{
			this.method_50()[this.Offset].ClearMarkedDirty();
		}

		internal bool GetLogical()
		{
			return this.method_50()[this.Offset].LogicalValue();
		}

		internal ValueError GetError()
		{
			return this.method_50()[this.Offset].ErrorValue();
		}

		/// <summary>
		/// The text result of the cell; the cell must hold a text result.
		/// </summary>
		internal void GetText(out CharBuffer text)
		{
			this.method_50()[this.Offset].GetReferenceOut(this.method_63(), out text);
		}
	}
}
