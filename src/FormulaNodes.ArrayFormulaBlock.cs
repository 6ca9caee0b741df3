using System;
using System.Runtime.CompilerServices;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// The sheet part of a reference to other sheets: a link (this workbook or another one) and
	/// the first and last of its sheets that the reference spans. No sheets means the workbook
	/// itself (its names); a deleted block stands for sheets that were removed (#REF!). Blocks are
	/// pooled per workbook, so equal references share one block.
	/// </summary>
	internal sealed class ArrayFormulaBlock : PooledItem<ArrayFormulaBlock, ArrayFormulaBlock.ItemSetKappaRecord>, IKeyedSet<ArrayFormulaBlock>
	{
		private ExternalLink link;

		private ExternalLink.SelectionItem first;

		private ExternalLink.SelectionItem last;

		private bool deleted;

		internal ArrayFormulaBlock(ItemSetKappaRecord pool) : base(pool)
		{
		}

		internal override ArrayFormulaBlock GetItem()
		{
			return this;
		}

		internal override void Attach(ArrayFormulaBlock source)
		{
			this.link = source.link;
			this.first = source.first;
			this.last = source.last;
			this.deleted = source.deleted;
		}

		internal override void Reset()
		{
			base.Reset();
			this.link = null;
			this.first = null;
			this.last = null;
			this.deleted = false;
		}

		/// <summary>
		/// A block in use holds its link, as a cell format holds its font, so the link keeps its
		/// sheets while a reference names them.
		/// </summary>
		internal override void OnAcquired()
		{
			this.link.method_17();
		}

		internal override void OnReleased()
		{
			this.link.Drop();
		}

		/// <summary>
		/// The link's own hash and the identities of the two sheets, so the hash agrees with
		/// IsEquivalentTo.
		/// </summary>
		public override int GetHashCode()
		{
			return Hashing.Mix4(this.link.GetBaseHashCode(), (this.first == null) ? 0 : RuntimeHelpers.GetHashCode(this.first), (this.last == null) ? 0 : RuntimeHelpers.GetHashCode(this.last), this.deleted ? 1 : 0);
		}

		bool IKeyedSet<ArrayFormulaBlock>.IsEquivalentTo(ArrayFormulaBlock other)
		{
			return this.link == other.link && this.first == other.first && this.last == other.last && this.deleted == other.deleted;
		}

		internal ExternalLink method_26()
		{
			return this.link;
		}

		internal ExternalLink Link()
		{
			return this.link;
		}

		/// <summary>
		/// The first sheet, or null when the block names no sheet or its sheets were removed.
		/// </summary>
		internal ExternalLink.SelectionItem method_27()
		{
			if (this.deleted || !this.IsLive(this.first))
			{
				return null;
			}
			return this.first;
		}

		/// <summary>
		/// The last sheet, or null as for method_27.
		/// </summary>
		internal ExternalLink.SelectionItem method_28()
		{
			if (this.deleted || !this.IsLive(this.last))
			{
				return null;
			}
			return this.last;
		}

		/// <summary>
		/// True while the sheet is still one of the link's sheets at its index.
		/// </summary>
		private bool IsLive(ExternalLink.SelectionItem item)
		{
			if (item == null)
			{
				return false;
			}
			int index = item.method_5();
			return index >= 0 && index < this.link.SheetCount() && this.link.GetSheetLinkAt(index) == item;
		}

		/// <summary>
		/// False (with #REF! set) when the reference has no live sheets; else the first and last
		/// sheet index.
		/// </summary>
		private bool TryGetSpan(ref CalcEngine.EvalState state, out int firstIndex, out int lastIndex)
		{
			ExternalLink.SelectionItem start = this.method_27();
			ExternalLink.SelectionItem end = this.method_28();
			if (start == null || end == null)
			{
				firstIndex = lastIndex = -1;
				state.set_Error(ValueError.Ref);
				return false;
			}
			firstIndex = Math.Min(start.method_5(), end.method_5());
			lastIndex = Math.Max(start.method_5(), end.method_5());
			return true;
		}

		/// <summary>
		/// Evaluates the state's current area on each sheet of the span into the state.
		/// </summary>
		internal void method_31(ref CalcEngine.EvalState state)
		{
			int firstIndex;
			int lastIndex;
			if (this.TryGetSpan(ref state, out firstIndex, out lastIndex))
			{
				this.link.EvaluateSheets(ref state, firstIndex, lastIndex);
			}
		}

		/// <summary>
		/// Visits the cell at row and column on each sheet of the span.
		/// </summary>
		internal void method_32(ref CalcEngine.EvalState state, int row, int column)
		{
			int firstIndex;
			int lastIndex;
			if (this.TryGetSpan(ref state, out firstIndex, out lastIndex))
			{
				state.ReferenceDepth = row;
				state.RowEnd = row;
				state.ArgumentCount = column;
				state.ColumnEnd = column;
				this.link.RefreshSheets(ref state, firstIndex, lastIndex);
			}
		}

		/// <summary>
		/// A grid of numbers is read from one sheet only; a span of several sheets gives #VALUE!.
		/// </summary>
		internal void method_34(ref CalcEngine.EvalState state, Matrix2 values)
		{
			WorksheetBase sheet = this.SingleSheet(ref state);
			if (sheet != null)
			{
				sheet.FillNumberGrid(ref state, values);
			}
		}

		/// <summary>
		/// The value of the state's area, from one sheet only; a span of several sheets gives
		/// #VALUE!.
		/// </summary>
		internal void method_36(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			WorksheetBase sheet = this.SingleSheet(ref state);
			if (sheet != null)
			{
				sheet.PrepareValue(ref state, writer);
			}
		}

		private WorksheetBase SingleSheet(ref CalcEngine.EvalState state)
		{
			int firstIndex;
			int lastIndex;
			if (!this.TryGetSpan(ref state, out firstIndex, out lastIndex))
			{
				return null;
			}
			if (firstIndex != lastIndex)
			{
				state.set_Error(ValueError.Value);
				return null;
			}
			WorksheetBase sheet = this.link.GetSheetLinkAt(firstIndex).method_3();
			if (sheet == null)
			{
				state.set_Error(ValueError.Ref);
			}
			return sheet;
		}

		/// <summary>
		/// Steps the writer through the state's area on each sheet of the span in turn; true when
		/// every sheet is done.
		/// </summary>
		internal bool method_38(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			int firstIndex;
			int lastIndex;
			if (!this.TryGetSpan(ref state, out firstIndex, out lastIndex))
			{
				return true;
			}
			return this.link.SearchSheets(ref state, firstIndex, lastIndex, writer);
		}

		/// <summary>
		/// Resolves the node against the sheets of the span; true when one of them resolves it.
		/// </summary>
		internal bool method_40(ref CalcEngine.EvalState state, FormulaNode node, EvalMode mode)
		{
			int firstIndex;
			int lastIndex;
			if (!this.TryGetSpan(ref state, out firstIndex, out lastIndex))
			{
				return false;
			}
			return this.link.FindMatchingSheet(ref state, firstIndex, lastIndex, node, mode);
		}

		/// <summary>
		/// Writes the state's current area of each sheet of the span as the result.
		/// </summary>
		internal void method_41(ref CalcEngine.EvalState state)
		{
			int firstIndex;
			int lastIndex;
			if (this.TryGetSpan(ref state, out firstIndex, out lastIndex))
			{
				this.link.PrecalculateSheets(ref state, firstIndex, lastIndex);
			}
		}

		/// <summary>
		/// Writes the sheet part of a reference (Sheet1!, 'Sheet 1:Sheet 3'!, [Book.xlsx]Sheet1!)
		/// and returns true; when the sheets were removed it writes #REF! and returns false, so the
		/// caller writes no cell part.
		/// </summary>
		internal bool method_42(ref CalcEngine.EvalState state, ref CharBuffer buffer)
		{
			CalculationSettings settings = state.GetActiveCalculator();
			ExternalLink.SelectionItem start = this.method_27();
			ExternalLink.SelectionItem end = this.method_28();
			if (this.deleted || (this.first != null && (start == null || end == null)))
			{
				buffer.Append(settings.ErrorText(ValueError.Ref));
				return false;
			}
			int begin = buffer.Length();
			bool quote = this.AppendBook(ref state, ref buffer, start != null);
			if (start != null)
			{
				int sheetStart = buffer.Length();
				CharBuffer name = start.method_7();
				buffer.Append(ref name);
				quote |= FormulaNodes.IsInvalidNameSpan(settings, ref buffer, sheetStart, buffer.Length() - sheetStart, false);
				if (end != start)
				{
					buffer.Append(settings.RangeSeparator);
					int lastStart = buffer.Length();
					name = end.method_7();
					buffer.Append(ref name);
					quote |= FormulaNodes.IsInvalidNameSpan(settings, ref buffer, lastStart, buffer.Length() - lastStart, false);
				}
			}
			if (quote)
			{
				buffer.Quote(begin, buffer.Length() - begin, '\'');
			}
			if (buffer.Length() != begin)
			{
				buffer.Append(settings.SheetSeparator);
			}
			return true;
		}

		/// <summary>
		/// Writes the prefix of a name reached through this block: the book (for another
		/// workbook) and the sheet at sheetIndex when the name belongs to one sheet. With quote
		/// set, the prefix is put in single quotes when a part needs them.
		/// </summary>
		internal void AppendPrefix(ref CalcEngine.EvalState state, int sheetIndex, ref CharBuffer buffer, bool quote)
		{
			CalculationSettings settings = state.GetActiveCalculator();
			int begin = buffer.Length();
			ExternalLink.SelectionItem sheet = (sheetIndex >= 0 && sheetIndex < this.link.SheetCount()) ? this.link.GetSheetLinkAt(sheetIndex) : null;
			bool needsQuotes = this.AppendBook(ref state, ref buffer, sheet != null);
			if (sheet != null)
			{
				int sheetStart = buffer.Length();
				CharBuffer name = sheet.method_7();
				buffer.Append(ref name);
				needsQuotes |= FormulaNodes.IsInvalidNameSpan(settings, ref buffer, sheetStart, buffer.Length() - sheetStart, false);
			}
			if (quote && needsQuotes)
			{
				buffer.Quote(begin, buffer.Length() - begin, '\'');
			}
			if (buffer.Length() != begin)
			{
				buffer.Append(settings.SheetSeparator);
			}
		}

		/// <summary>
		/// Writes the application and topic of a DDE or OLE link as application|topic! and
		/// returns true: the item that follows is always put in quotes.
		/// </summary>
		internal bool AppendQuotedPrefix(ref CalcEngine.EvalState state, ref CharBuffer buffer)
		{
			CalculationSettings settings = state.GetActiveCalculator();
			DdeOleLinkSource source = this.link.LinkSource();
			int start = buffer.Length();
			buffer.Append(source.Application ?? "");
			if (FormulaNodes.IsInvalidNameSpan(settings, ref buffer, start, buffer.Length() - start, true))
			{
				buffer.Quote(start, buffer.Length() - start, '\'');
			}
			buffer.Append('|');
			start = buffer.Length();
			buffer.Append(source.Topic ?? "");
			buffer.Quote(start, buffer.Length() - start, '\'');
			buffer.Append(settings.SheetSeparator);
			return true;
		}

		/// <summary>
		/// Writes the book part of the prefix when the link is another workbook: [Name] before a
		/// sheet name, the bare name before a workbook name, with the folder in front for a book
		/// that is not open; in a file being saved the link's number is written instead. Returns
		/// whether the text needs quotes.
		/// </summary>
		private bool AppendBook(ref CalcEngine.EvalState state, ref CharBuffer buffer, bool beforeSheet)
		{
			Worksheet2 current = state.get_Formula();
			Workbook2 linked = this.link.LinkedBook();
			if (linked != null && current != null && linked == current.parentWorkbook)
			{
				return false;
			}
			if (this.link.IsAttached() && linked == null)
			{
				return false;
			}
			CalculationSettings settings = state.GetActiveCalculator();
			if (state.get_Parent() != null)
			{
				buffer.Append('[');
				buffer.AppendInt(this.link.Index() + 1);
				buffer.Append(']');
				return false;
			}
			int start = buffer.Length();
			string fileName;
			if (linked != null)
			{
				fileName = linked.Name;
			}
			else
			{
				PathSplitter reference = this.link.GetBookReference();
				buffer.Append(reference.DirectoryName);
				fileName = reference.FileName;
			}
			int nameStart;
			if (beforeSheet)
			{
				buffer.Append('[');
				nameStart = buffer.Length();
				buffer.Append(fileName);
				int nameLength = buffer.Length() - nameStart;
				buffer.Append(']');
				return buffer.Length() - start != nameLength + 2 || FormulaNodes.IsInvalidNameSpan(settings, ref buffer, nameStart, nameLength, true);
			}
			nameStart = buffer.Length();
			buffer.Append(fileName);
			return nameStart != start || FormulaNodes.IsInvalidNameSpan(settings, ref buffer, nameStart, buffer.Length() - nameStart, true);
		}

		internal void SetSpan(ExternalLink link, ExternalLink.SelectionItem first, ExternalLink.SelectionItem last, bool deleted)
		{
			this.link = link;
			this.first = first;
			this.last = last;
			this.deleted = deleted;
		}

		internal ExternalLink.SelectionItem FirstSheet()
		{
			return this.first;
		}

		internal ExternalLink.SelectionItem LastSheet()
		{
			return this.last;
		}

		internal bool IsDeleted()
		{
			return this.deleted;
		}

		/// <summary>
		/// The pool of a workbook's sheet references. A spare block is filled and looked up, so
		/// an equal block already held is handed back instead of a new one.
		/// </summary>
		internal sealed class ItemSetKappaRecord : PooledItem<ArrayFormulaBlock, ItemSetKappaRecord>.LocalPool
		{
			internal ItemSetKappaRecord(Workbook2 workbook) : base(workbook, 0)
			{
			}

			internal override ArrayFormulaBlock CreateValue()
			{
				return new ArrayFormulaBlock(this);
			}

			private ArrayFormulaBlock Find(ExternalLink link, ExternalLink.SelectionItem first, ExternalLink.SelectionItem last, bool deleted)
			{
				ArrayFormulaBlock block = this.Take();
				block.SetSpan(link, first, last, deleted);
				return this.Swap(block);
			}

			/// <summary>
			/// Moves the ends of the references to the sheets of workbook that stay, after its sheet
			/// at from moved to to; a reference whose first sheet now comes after its last one is
			/// turned round.
			/// </summary>
			internal void method_20(Workbook2 workbook, int from, int to)
			{
				foreach (ArrayFormulaBlock block in this.ValuesUnordered)
				{
					if (block.link.LinkedBook() == workbook && block.first != null && block.last != null && !block.deleted && block.first.method_5() > block.last.method_5())
					{
						uint count = block.ReleaseAll();
						ExternalLink.SelectionItem item = block.first;
						block.first = block.last;
						block.last = item;
						block.Restore(count);
					}
				}
			}

			/// <summary>
			/// Before the sheets first to last of workbook are removed: a reference inside the
			/// removed sheets becomes deleted; an end that is removed moves to the nearest sheet
			/// that stays.
			/// </summary>
			internal void method_21(Workbook2 workbook, int first, int last)
			{
				foreach (ArrayFormulaBlock block in this.ValuesUnordered)
				{
					if (block.link.LinkedBook() != workbook || block.first == null || block.last == null || block.deleted)
					{
						continue;
					}
					int start = Math.Min(block.first.method_5(), block.last.method_5());
					int end = Math.Max(block.first.method_5(), block.last.method_5());
					if (end < first || start > last)
					{
						continue;
					}
					uint count = block.ReleaseAll();
					if (start >= first && end <= last)
					{
						block.deleted = true;
					}
					else
					{
						int newStart = (start >= first) ? last + 1 : start;
						int newEnd = (end <= last) ? first - 1 : end;
						block.first = block.link.GetSheetLinkAt(newStart);
						block.last = block.link.GetSheetLinkAt(newEnd);
					}
					block.Restore(count);
				}
			}

			/// <summary>
			/// The block for the given link and sheets (null sheets for the workbook itself); with
			/// retain set it is taken as a reference.
			/// </summary>
			internal ArrayFormulaBlock method_22(ExternalLink link, ExternalLink.SelectionItem first, ExternalLink.SelectionItem last, bool retain)
			{
				ArrayFormulaBlock block = this.Find(link, first, last, false);
				if (retain)
				{
					block.method_17();
				}
				return block;
			}

			/// <summary>
			/// The block for one sheet of this workbook.
			/// </summary>
			internal ArrayFormulaBlock method_23(Worksheet2 sheet)
			{
				ExternalLink link = sheet.parentWorkbook.GetThisSheetEntry(false);
				ExternalLink.SelectionItem item = link.GetSheetLink(sheet);
				return this.method_22(link, item, item, false);
			}

			/// <summary>
			/// The block for this workbook itself, with no sheets, as names of the workbook are
			/// reached.
			/// </summary>
			internal ArrayFormulaBlock method_26(bool includeAll)
			{
				return this.method_22(this.GetManager().GetThisSheetEntry(includeAll), null, null, false);
			}

			/// <summary>
			/// Reads an EXTERNSHEET record: a count, then for each entry the index of its link (in
			/// the order the links were read) and the first and last sheet; 0xFFFF means no sheet
			/// and 0xFFFE removed sheets. The blocks are listed in the reader's tracker in that
			/// order.
			/// </summary>
			internal void method_27(BiffRecordWriter reader, ExternalLink.ExternalLinkCollection links)
			{
				int count = reader.ReadUInt16();
				for (int i = 0; i < count; i++)
				{
					int linkIndex = reader.ReadUInt16();
					int firstIndex = reader.ReadUInt16();
					int lastIndex = reader.ReadUInt16();
					ExternalLink link = reader.Tracker.Items733.method_0(linkIndex);
					ArrayFormulaBlock block;
					if (firstIndex == 65534 || lastIndex == 65534 || firstIndex >= link.SheetCount() && firstIndex != 65535)
					{
						block = this.Find(link, null, null, true);
					}
					else if (firstIndex == 65535)
					{
						block = this.Find(link, null, null, false);
					}
					else
					{
						ExternalLink.SelectionItem last = (lastIndex < link.SheetCount()) ? link.GetSheetLinkAt(lastIndex) : link.GetSheetLinkAt(firstIndex);
						block = this.Find(link, link.GetSheetLinkAt(firstIndex), last, false);
					}
					reader.Tracker.Items731.AddAndInit(block);
				}
			}

			/// <summary>
			/// Rehashes every block, after the sheets its ends stand for were renumbered.
			/// </summary>
			internal void method_28()
			{
				foreach (ArrayFormulaBlock block in this.ValuesUnordered)
				{
					block.Restore(block.ReleaseAll());
				}
			}

			/// <summary>
			/// Numbers the blocks and writes them as the EXTERNSHEET record: the index of each
			/// block's link (as numbered when the links were written) and its first and last sheet.
			/// </summary>
			internal void method_29(BiffRecordWriter writer)
			{
				ArrayFormulaBlock[] blocks = this.GetSortedValues();
				writer.WriteRecordHeader(BiffRecordWriter.RecordType2.ExternSheet);
				writer.WriteUInt16(blocks.Length);
				for (int i = 0; i < blocks.Length; i++)
				{
					ArrayFormulaBlock block = blocks[i];
					block.method_2(i);
					writer.WriteUInt16(block.link.Index());
					if (block.deleted)
					{
						writer.WriteUInt16(65534);
						writer.WriteUInt16(65534);
					}
					else if (block.first == null)
					{
						writer.WriteUInt16(65535);
						writer.WriteUInt16(65535);
					}
					else
					{
						writer.WriteUInt16(block.first.method_5());
						writer.WriteUInt16(block.last.method_5());
					}
				}
				writer.FinishRecord();
			}
		}
	}
}
