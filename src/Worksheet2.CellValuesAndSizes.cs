/*
 * Deletes a block of cells and closes the gap, and answers layout, border, merge, number-format
 * and calculation-engine queries for the sheet. Most of the work goes through shared per-column
 * state: columnStores holds one RunStore of cell values per column, and columnCellFormats holds
 * one RangeMap of cell formats per column. Sizes and flags live in run maps (columnWidths,
 * rowHeights, columnFlagMap, rowFlagMap) that are read one run at a time through GetRangeAt.
 * Merged areas are kept as the first mergedAreaCount entries of struct96_0. DeleteCells runs a
 * fixed order of steps: clear the block and adjust sizes and shapes, shift one axis of stores and
 * formats, then rewrite merged areas, dependent collections and formula references with the same
 * offsets.
 */
using System;
using System.Collections.Generic;
using SpreadsheetGear;
using SpreadsheetGear.Advanced.Cells;

internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, IWorksheet, ISheet, IPrintable, ITab, IValues, ITabStyle
{
	/// <summary>
	/// direction 0 pulls the cells to the right of the block leftward, and any other value lifts
	/// the cells below it upward. num and num2 become the row and column offsets given to every
	/// later adjustment, and only one of them is ever set to a nonzero value.
	/// </summary>
	internal void DeleteCells(int firstRow, int firstColumn, int lastRow, int lastColumn, DeleteShiftDirection direction)
	{
		// result is the block width and result2 its height. For example, columns 2..4 and rows
		// 5..9 give result 3 and result2 5.
		int result = lastColumn - firstColumn + 1;
		int result2 = lastRow - firstRow + 1;
		int num = 0;
		int num2 = 0;
		// The block is cleared, and its sizes and shapes are dealt with, before any store moves,
		// so the shift below only carries content from outside the block.
		this.ClearCellRange(firstRow, firstColumn, lastRow, lastColumn, false);
		this.ResizeRows(firstRow, firstColumn, lastRow, lastColumn);
		this.SetColumnWidths(firstRow, firstColumn, lastRow, lastColumn);
		this.MoveShapes(firstRow, firstColumn, lastRow, lastColumn);
		if (direction == 0)
		{
			this.ShiftDrawingObjects(firstRow, firstColumn, lastRow, lastColumn, false, -result);
			num2 = -result;
			// A block as tall as the whole sheet deletes entire columns, so the column-level
			// width, flag, format, outline and break data are shortened as well.
			if (result2 == SpreadsheetLimits.RowBoundary)
			{
				this.columnWidths.TruncateRange(firstColumn, result);
				this.columnFlagMap.TruncateRange(firstColumn, result);
				this.OutlinePrefs.MarkColumnsDirty();
				this.columnFormatMap.InsertGap(firstColumn, result);
				this.OutlineSettings.DeleteColumns(firstColumn, result);
				this.FirstPageHeaderFooter.ShiftHorizontalBreaksBackward(firstColumn, result);
				int i;
				// num3 counts the columns to the right of the block that must slide left. Example:
				// with 16384 stores, firstColumn = 2 and lastColumn = 4, the 16380 stores from index 5 onward
				// move to index 2 and onward.
				int num3 = this.columnStores.Length - 1 - lastColumn;
				if (num3 > 0)
				{
					// Each moved store has its version field set to its new index, so the field
					// keeps matching the slot it sits in.
					for (i = firstColumn; i < firstColumn + num3; i++)
					{
						RunStore class2 = this.columnStores[i + result];
						class2.version = i;
						this.columnStores[i] = class2;
					}
					// The last result slots get new empty stores. With 16384 stores and result 3,
					// slots 16381..16383 are replaced, so the same store never sits in two slots.
					for (; i < this.columnStores.Length; i++)
					{
						this.columnStores[i] = new RunStore(this, i);
					}
				}
				// The formats of the deleted columns are emptied before the columns to their right
				// are copied over them.
				for (i = firstColumn; i <= lastColumn; i++)
				{
					if (i >= this.columnCellFormats.Length)
					{
						break;
					}
					this.columnCellFormats[i].Clear();
				}
				num3 = this.columnCellFormats.Length - (lastColumn + 1);
				if (num3 > 0)
				{
					// CopyElementsAt moves the formats after lastColumn down so they start at
					// firstColumn.
					ArrayUtil.CopyElementsAt(this.columnCellFormats, lastColumn + 1, this.columnCellFormats, firstColumn, num3);
				}
				// Only slots at or after both the old tail start and firstColumn still hold copied-from
				// data. Those slots are cleared here.
				for (i = Math.Max(this.columnCellFormats.Length - result, firstColumn); i <= lastColumn; i++)
				{
					// The loop stops at the end of the format array, because the block may reach
					// past it.
					if (i >= this.columnCellFormats.Length)
					{
						break;
					}
					this.columnCellFormats[i].Clear();
				}
				// Every slot from where the clearing loop stopped to the end of the array gets a
				// new RangeMap, initialized over all rows from method_70().
				for (; i < this.columnCellFormats.Length; i++)
				{
					this.columnCellFormats[i] = default(RangeMap);
					this.columnCellFormats[i].Initialize(this.parentWorkbook.method_70(), null, SpreadsheetLimits.MaxRowIndex);
				}
			}
			else
			{
				// Partial-height delete: for each column from firstColumn on, rows firstRow..lastRow are pulled in
				// from the column result places to the right. Whatever part of the band has no
				// source cells is removed.
				for (int i = firstColumn; i < this.columnStores.Length; i++)
				{
					// num3 counts the band rows filled from the source column. It stays 0 when
					// that column has no store or holds no cells in the band.
					int num3 = 0;
					if (i + result < this.columnStores.Length)
					{
						RunStore class2 = this.columnStores[i + result];
						// num4 is limited to the last row the source store holds. For example, a
						// band of rows 5..9 over a source of length 7 gives num4 = 6, so 2 rows
						// are copied and SplitAt then removes 3 rows starting at row 7.
						int num4 = Math.Min(lastRow, class2.Length() - 1);
						if (num4 >= firstRow && class2.HasContiguousRun(firstRow, num4))
						{
							num3 = num4 - firstRow + 1;
							RunStore class3 = this.columnStores[i];
							// After the copy, ScanRange and AcquireTexts run over just the copied
							// rows of the destination store.
							class3.CopyRangeTo(class2, firstRow, firstRow, num3, num3, false, true, null, false, false, true);
							class3.ScanRange(firstRow, num4);
							class3.AcquireTexts(firstRow, num4);
						}
					}
					if (num3 < result2)
					{
						this.columnStores[i].SplitAt(firstRow + num3, result2 - num3, false);
					}
				}
				// num5 reaches the last column that has either a format slot or an entry in
				// columnFormatMap, so a column format with no per-cell map is still shifted.
				int num5 = Math.Max(this.columnCellFormats.Length - 1, this.columnFormatMap.LastEnd());
				for (int i = firstColumn; i <= num5; i++)
				{
					if (i < this.columnCellFormats.Length)
					{
						this.columnCellFormats[i].ApplyRange(firstRow, lastRow);
					}
					for (int j = firstRow; j <= lastRow; j++)
					{
						// Each band cell takes the format found result columns to its right. The
						// value is written only where it differs from the current one, and
						// EnsureColumn is called first so the slot exists.
						CellFormat2 class4 = (i <= SpreadsheetLimits.MaxColumnIndex) ? this.GetCellAt(j, i + result) : this.ColumnRuns();
						if (this.GetCellAt(j, i) != class4)
						{
							this.EnsureColumn(i);
							this.columnCellFormats[i][j] = class4;
						}
					}
				}
			}
			// lastColumn is widened to the sheet's last column so merged areas, links, validations
			// and formulas treat everything to the right of the block as moved.
			lastColumn = SpreadsheetLimits.MaxColumnIndex;
		}
		else
		{
			// Upward shift: num, the row offset, is the negative block height.
			this.ShiftDrawingObjects(firstRow, firstColumn, lastRow, lastColumn, true, -result2);
			num = -result2;
			// The row-level size, flag and format maps are shortened when the block spans every
			// column, or when a recalculation is pending and a protected range meets the block.
			if (result == SpreadsheetLimits.ColumnBoundary || (this.IsRecalcPending && this.ProtectedRanges.Intersects(firstRow, firstColumn, lastRow, lastColumn)))
			{
				this.rowHeights.TruncateRange(firstRow, result2);
				this.rowFlagMap.TruncateRange(firstRow, result2);
				this.OutlinePrefs.MarkRowsDirty();
				this.rowFormatMap.InsertGap(firstRow, result2);
			}
			// Outline rows and page breaks are removed only when whole rows are deleted.
			if (result == SpreadsheetLimits.ColumnBoundary)
			{
				this.OutlineSettings.DeleteRows(firstRow, result2);
				this.EvenOddHeaderFooter.ShiftVerticalBreaksBackward(firstRow, result2);
			}
			// num5 is the last column that holds values or formats, capped at lastColumn, so
			// columns with no data are never visited.
			int num5 = Math.Max(this.columnStores.Length, this.columnCellFormats.Length) - 1;
			num5 = Math.Max(num5, this.columnFormatMap.LastEnd());
			if (num5 > lastColumn)
			{
				num5 = lastColumn;
			}
			for (int i = firstColumn; i <= num5; i++)
			{
				// For a partial-width block whose row formats do not fit from firstRow down, the
				// formats are rebuilt run by run. The format from result2 rows below (or the
				// column format past the bottom) is written only where it differs from the
				// row-or-column default, and null is stored elsewhere.
				if (result != SpreadsheetLimits.ColumnBoundary && !this.rowFormatMap.CanFit(firstRow, SpreadsheetLimits.MaxRowIndex))
				{
					this.EnsureColumn(i);
					int num6 = firstRow;
					while (true)
					{
						CellFormat2 class5 = (num6 + result2 <= SpreadsheetLimits.MaxRowIndex) ? this.GetCellAt(num6 + result2, i) : this.columnFormatMap[i];
						CellFormat2 class6 = this.rowFormatMap[num6];
						if (class6 == null)
						{
							class6 = this.columnFormatMap[i];
						}
						int num7 = num6;
						// A run extends to the nearer boundary at either the destination row or
						// the source row, so each SetRange covers rows whose source and default
						// formats are both constant.
						this.FindNearestBoundary(ref num7, i);
						int num8 = num7 - num6;
						int num9 = num6 + result2;
						if (num9 < SpreadsheetLimits.RowBoundary)
						{
							this.FindNearestBoundary(ref num9, i);
							if (num8 > num9 - (num6 + result2))
							{
								num8 = num9 - (num6 + result2);
							}
						}
						this.columnCellFormats[i].SetRange(num6, num6 + num8 - 1, (class6 != class5) ? class5 : null);
						// The walk ends once a boundary reaches the row limit, which means the
						// whole column below firstRow has been rewritten.
						if (num7 == SpreadsheetLimits.RowBoundary)
						{
							break;
						}
						num6 += num8;
					}
				}
				else if (i < this.columnCellFormats.Length)
				{
					// Otherwise the column's format map closes the gap through InsertGap with the
					// block height.
					this.columnCellFormats[i].InsertGap(firstRow, result2);
				}
				if (i < this.columnStores.Length)
				{
					// Only rows that exist in the column store are deleted. Example: with a used
					// length of 10, firstRow = 3 and lastRow = 20, 7 rows are removed.
					int num6 = Math.Min(lastRow + 1, this.columnStores[i].Length()) - firstRow;
					if (num6 > 0)
					{
						this.columnStores[i].DeleteRows(firstRow, num6);
					}
				}
			}
			// lastRow is widened to the sheet's last row so everything below the block is treated
			// as moved.
			lastRow = SpreadsheetLimits.MaxRowIndex;
		}
		// Merged areas are compacted in place. num10 never passes k, so no entry is overwritten
		// before it is read. For example, deleting rows 3..5 moves an overlapping area on rows
		// 10..12 to rows 7..9, while an area on rows 4..5 ends with bottom 2, which is below
		// firstRow, so it is dropped.
		int num10 = 0;
		for (int k = 0; k < this.mergedAreaCount; k++)
		{
			CellRange @struct = this.struct96_0[k];
			if (@struct.Overlaps(firstRow, firstColumn, lastRow, lastColumn))
			{
				int int_ = @struct.Bottom() + num;
				int int_2 = @struct.LastColumn() + num2;
				if (int_ >= firstRow && int_2 >= firstColumn)
				{
					this.struct96_0[num10++].SetBounds(@struct.Top() + num, @struct.FirstColumn() + num2, int_, int_2);
					this.MarkMergeChanged();
				}
			}
			else
			{
				this.struct96_0[num10++] = @struct;
			}
		}
		this.mergedAreaCount = num10;
		// Hyperlinks, conditional formats and data validations receive the widened bounds together
		// with the same offsets.
		this.Hyperlinks2.AdjustForDelete(firstRow, firstColumn, lastRow, lastColumn, num, num2);
		this.ConditionalFormats.OffsetRanges(firstRow, firstColumn, lastRow, lastColumn, num, num2);
		this.DataValidations.OffsetItems(firstRow, firstColumn, lastRow, lastColumn, num, num2);
		if (this.ProtectedRanges != null)
		{
			// Protected ranges are adjusted using the original block size, not the widened lastRow or
			// lastColumn.
			this.ProtectedRanges.ApplyFilterChange(firstRow, firstColumn, firstRow + result2 - 1, firstColumn + result - 1, num, num2);
		}
		// A RangeAction built with the same bounds and offsets is run through method_15 to carry
		// the change into formulas.
		new FormulaNodes.RangeAction(this, firstRow, firstColumn, lastRow, lastColumn, num, num2).method_15();
		// Row flags over the affected rows are cleared, and SetRowsFlag is then called over the
		// column span with true.
		this.ClearRowFlags(firstRow, lastRow);
		this.SetRowsFlag(firstColumn, lastColumn, true);
	}

	/// <summary>
	/// True when text equals this sheet's name under the comparer from method_79(). IsSameCellText
	/// below does the same comparison for a buffer passed by value.
	/// </summary>
	internal bool IsSameCellValue(ref CharBuffer text)
	{
		return this.workbookSet.method_79().TextEquals(ref this.sheetName, ref text);
	}

	internal bool IsSameCellText(CharBuffer text)
	{
		return this.workbookSet.method_79().TextEquals(ref this.sheetName, ref text);
	}

	/// <summary>
	/// The cursor must match the whole sheet name and then be at its end, so text that only begins
	/// with the sheet name does not match.
	/// </summary>
	internal bool IsInSelection(FormulaCursor cursor)
	{
		return cursor.TryMatchText(ref this.sheetName) && cursor.IsEnd();
	}

	internal static ValueError ToValueError(ErrorCode code)
	{
		// Each listed code maps to the ValueError of the same name, and any other code falls back
		// to NA.
		switch (code)
		{
		case ErrorCode.Null:
			return ValueError.Null;
		case ErrorCode.Div0:
			return ValueError.Div0;
		case ErrorCode.Value:
			return ValueError.Value;
		case ErrorCode.Ref:
			return ValueError.Ref;
		case ErrorCode.Name:
			return ValueError.Name;
		case ErrorCode.Num:
			return ValueError.Num;
		case ErrorCode.NA:
			return ValueError.NA;
		default:
			return ValueError.NA;
		}
	}

	/// <summary>
	/// Hands the visitor to shape formulas (only when shapes exist), then to conditional formats,
	/// then to data validations.
	/// </summary>
	internal void AcceptFormatVisitor(FormulaNodes.NodeVisitor visitor)
	{
		if (this.shapes != null)
		{
			this.shapes.UpdateFormulas(visitor);
		}
		this.ConditionalFormats.Refresh(visitor);
		this.DataValidations.RecalculateItems(visitor);
	}

	/// <summary>
	/// A_0 and A_1 receive the top-left position of the outline settings' active pane.
	/// </summary>
	internal void GetPanePosition(out int A_0, out int A_1)
	{
		this.OutlineSettings.ActivePane2.GetTopLeft(out A_0, out A_1);
	}

	/// <summary>
	/// The arguments are top row, first column, bottom row and last column in the order Overlaps
	/// takes them, and A_4 selects the row (true) or the column (false). With no merged areas the
	/// matching corner of the input is returned as is.
	/// </summary>
	internal int FindNearestRangeEdge(int A_0, int A_1, int A_2, int A_3, bool A_4)
	{
		if (this.mergedAreaCount == 0)
		{
			if (A_4)
			{
				return A_0;
			}
			return A_1;
		}
		else
		{
			// The set starts with the input range plus every merged area that overlaps it without
			// lying inside it. The first range the enumerator yields gives the answer, and -1 is
			// returned when it yields nothing.
			RangeSet @class = new RangeSet(SpreadsheetLimits.MaxColumnIndex, SpreadsheetLimits.MaxRowIndex);
			@class.Add(A_1, A_0, A_3, A_2);
			Array array = this.struct96_0;
			for (int i = 0; i < this.mergedAreaCount; i++)
			{
				CellRange struct96_ = (CellRange)array.GetValue(i);
				if (struct96_.Overlaps(A_0, A_1, A_2, A_3) && !struct96_.IsWithinBounds(A_0, A_1, A_2, A_3))
				{
					@class.Add(struct96_);
				}
			}
			RangeSet.RangeEnumerator struct2 = new RangeSet.RangeEnumerator(@class);
			if (struct2.MoveNext())
			{
				CellRange struct97_;
				struct2.GetCurrent(out struct97_);
				if (A_4)
				{
					return struct97_.Top();
				}
				return struct97_.FirstColumn();
			}
			return -1;
		}
	}

	/// <summary>
	/// Returns null, not an empty list, when no merged area overlaps. The three helpers below
	/// accept that null.
	/// </summary>
	internal List<CellRange> GetRangesOverlapping(int A_0, int A_1, int A_2, int A_3)
	{
		List<CellRange> ilist = null;
		CellRange[] array = this.struct96_0;
		int num = this.mergedAreaCount;
		for (int i = 0; i < num; i++)
		{
			if (array[i].Overlaps(A_0, A_1, A_2, A_3))
			{
				if (ilist == null)
				{
					ilist = new List<CellRange>();
				}
				ilist.Add(array[i]);
			}
		}
		return ilist;
	}

	/// <summary>
	/// A range whose top-left cell lies in a listed merged area is replaced by a CellArea over that
	/// whole area. Only the first match counts.
	/// </summary>
	internal IRange ResolveMergedRange(IRange range, List<CellRange> ranges)
	{
		if (ranges != null)
		{
			int row = range.Row;
			int column = range.Column;
			int i = 0;
			int count = ranges.Count;
			while (i < count)
			{
				CellRange struct2 = ranges[i];
				if (struct2.ContainsCell(row, column))
				{
					return new Worksheet2.CellArea(this, struct2);
				}
				i++;
			}
		}
		return range;
	}

	/// <summary>
	/// Moves the cell to the top-left corner of the first listed area that contains it, and leaves
	/// it unchanged otherwise.
	/// </summary>
	internal void ResolveMergedCorner(ref int A_0, ref int A_1, List<CellRange> ranges)
	{
		if (ranges != null)
		{
			int i = 0;
			int count = ranges.Count;
			while (i < count)
			{
				CellRange struct2 = ranges[i];
				if (struct2.ContainsCell(A_0, A_1))
				{
					A_0 = struct2.Top();
					A_1 = struct2.FirstColumn();
					break;
				}
				i++;
			}
		}
	}

	/// <summary>
	/// True when any listed range contains the cell, and false for a null list.
	/// </summary>
	internal bool ContainsCellIn(int A_0, int A_1, List<CellRange> ranges)
	{
		if (ranges != null)
		{
			int i = 0;
			int count = ranges.Count;
			while (i < count)
			{
				if (ranges[i].ContainsCell(A_0, A_1))
				{
					return true;
				}
				i++;
			}
		}
		return false;
	}

	/// <summary>
	/// A_0 and A_1 give the cell, A_2 the row above and A_3 the column to the left. A negative
	/// neighbor index skips that neighbor. Outputs are the top style and color (A_7, A_8) and the
	/// left style and color (A_9, A_10). Conditional formats can change each edge, the fill
	/// patterns and A_11.
	/// </summary>
	internal void GetEffectiveBorders(int A_0, int A_1, int A_2, int A_3, bool A_4, Color A_5, Color A_6, out BorderStyle3 A_7, out Color A_8, out BorderStyle3 A_9, out Color A_10, ref bool A_11)
	{
		// flag and flag2 decide whether an empty top or left edge shows a visible gridline. A fill
		// in this cell, or in the neighbor on that side, switches the gridline to its hidden form.
		bool flag = A_4;
		bool flag2 = A_4;
		BorderEdge struct3;
		BorderEdge struct4;
		BorderEdge struct5;
		struct3 = default(BorderEdge);
		struct4 = default(BorderEdge);
		bool flag3 = false;
		bool flag4 = false;
		if (A_0 <= SpreadsheetLimits.MaxRowIndex && A_1 <= SpreadsheetLimits.MaxColumnIndex)
		{
			CellFormat2 @class = this.GetCellAt(A_0, A_1);
			Pattern pattern = @class.Fill().GetPattern();
			struct3 = @class.Border().GetEdge(BordersIndex.EdgeTop);
			struct4 = @class.Border().GetEdge(BordersIndex.EdgeLeft);
			this.ConditionalFormats.ApplyTopLeftBorders(A_0, A_1, ref struct3, ref flag3, ref struct4, ref flag4, ref pattern, ref A_11);
			if (pattern != 0)
			{
				bool flag5 = false;
				flag2 = false;
				flag = flag5;
			}
		}
		if (A_2 >= 0 && A_1 <= SpreadsheetLimits.MaxColumnIndex)
		{
			CellFormat2 @class = this.GetCellAt(A_2, A_1);
			Pattern pattern2 = @class.Fill().GetPattern();
			BorderEdge struct6 = @class.Border().GetEdge(BordersIndex.EdgeBottom);
			bool flag5 = false;
			this.ConditionalFormats.ApplyBottomBorder(A_2, A_1, ref struct6, ref flag5, ref pattern2, ref A_11);
			// The neighbor's bottom edge replaces this cell's top edge only when CompareBorders
			// ranks it strictly higher, so on a tie the cell keeps its own edge.
			if (struct6.CompareBorders(flag5, struct3, flag3, this.parentWorkbook) > 0)
			{
				struct3 = struct6;
			}
			if (pattern2 != 0)
			{
				flag = false;
			}
		}
		if (A_3 >= 0 && A_0 <= SpreadsheetLimits.MaxRowIndex)
		{
			CellFormat2 @class = this.GetCellAt(A_0, A_3);
			Pattern pattern3 = @class.Fill().GetPattern();
			struct5 = @class.Border().GetEdge(BordersIndex.EdgeRight);
			bool flag5 = false;
			this.ConditionalFormats.ApplyRightBorder(A_0, A_3, ref struct5, ref flag5, ref pattern3, ref A_11);
			if (struct5.CompareBorders(flag5, struct4, flag4, this.parentWorkbook) > 0)
			{
				struct4 = struct5;
			}
			if (pattern3 != 0)
			{
				flag2 = false;
			}
		}
		// When HasColor returns true the color is A_6; otherwise it comes from the edge's
		// GetColor.
		if (struct3.HasColor())
		{
			A_8 = A_6;
		}
		else
		{
			A_8 = struct3.GetColor(this.parentWorkbook);
		}
		if (struct4.HasColor())
		{
			A_10 = A_6;
		}
		else
		{
			A_10 = struct4.GetColor(this.parentWorkbook);
		}
		A_7 = struct3.GetStyle();
		// An edge with no style becomes a gridline in color A_5, but only when A_4 is set.
		if (A_7 == BorderStyle3.None && A_4)
		{
			A_7 = (flag ? BorderStyle3.Gridline : BorderStyle3.GridlineHidden);
			A_8 = A_5;
		}
		A_9 = struct4.GetStyle();
		if (A_9 == BorderStyle3.None && A_4)
		{
			A_9 = (flag2 ? BorderStyle3.Gridline : BorderStyle3.GridlineHidden);
			A_10 = A_5;
		}
	}

	internal int GetRowFormatIndex(int A_0)
	{
		// The low three bits of the column flag plus one, so the result is 1..8. For example, flag
		// 0x0A gives 2 + 1 = 3.
		return (this.columnFlagMap.GetValue(A_0) & 7) + 1;
	}

	/// <summary>
	/// The column outline's level count (its callers lay out the bar above the column headers).
	/// </summary>
	internal int GetPageBreakCount()
	{
		return this.OutlinePrefs.GetColumnLevelCount();
	}

	internal int MeasureTextLength(ViewMetrics metrics, int A_1, int A_2, bool A_3)
	{
		int num = this.GetColumnWidthPixels(metrics, A_1);
		// num2 is the smaller of the GetColumnWidthPixels value for A_1 and, unless A_3 is set,
		// the GetRowHeightPixels value for A_2.
		int num2 = Math.Min(A_3 ? num : this.GetRowHeightPixels(metrics, A_2), num);
		CellFormat @class = this.columnFormatMap.DefaultValue().Font();
		// The width measured for the default column font is converted with ToTwips. The result is
		// the smaller of that width and num2, but never less than 0.
		int index = metrics.MeasureWidth(ElementKind.ColumnWidth, @class);
		int num3 = metrics.ToTwips(index);
		return Math.Max(Math.Min(num2, num3), 0);
	}

	internal int GetRowHeightRaw(int A_0)
	{
		return this.columnWidths.GetValue(A_0);
	}

	/// <summary>
	/// Reads columnWidths and converts the value with ToPixelsInt. It returns 0 at ColumnBoundary
	/// and for columns IsColumnHidden reports.
	/// </summary>
	internal int GetRowHeightPixels(ViewMetrics metrics, int A_1)
	{
		if (A_1 != SpreadsheetLimits.ColumnBoundary && !this.IsColumnHidden(A_1))
		{
			return metrics.ToPixelsInt(this.columnWidths.GetValue(A_1));
		}
		return 0;
	}

	/// <summary>
	/// Walks from A_1 to A_2 in chunks that end at the nearest of A_2 + 1, the end of the current
	/// width run and the end of the current flag run, so each chunk has one width and one flag. For
	/// example, with A_1 = 3, A_2 = 7 and a width run ending at 5, the chunks are 3..5 and 6..7.
	/// </summary>
	internal int SumColumnWidthPixelsInRange(ViewMetrics metrics, int A_1, int A_2)
	{
		int num = 0;
		do
		{
			int num2 = A_2 + 1;
			int num3;
			int num4;
			int num5;
			int num6;
			this.columnWidths.GetRangeAt(A_1, out num3, out num4, out num5);
			if (num4 + 1 < num2)
			{
				num2 = num4 + 1;
			}
			this.columnFlagMap.GetRangeAt(A_1, out num3, out num4, out num6);
			if (num4 + 1 < num2)
			{
				num2 = num4 + 1;
			}
			// A chunk whose flag has bit 8 set adds nothing. The do-while always counts index A_1,
			// even when A_1 > A_2.
			if ((num6 & 8) == 0)
			{
				num += metrics.ToPixelsInt(num5) * (num2 - A_1);
			}
			A_1 = num2;
		}
		while (A_1 <= A_2);
		return num;
	}

	internal double GetRowHeightPoints(ViewMetrics metrics, int A_1)
	{
		if (A_1 != SpreadsheetLimits.ColumnBoundary && !this.IsColumnHidden(A_1))
		{
			return metrics.ColumnWidthScaled(this.columnWidths.GetValue(A_1));
		}
		return 0.0;
	}

	/// <summary>
	/// Like the method above, but without the hidden check.
	/// </summary>
	internal double GetRowHeightPointsRaw(ViewMetrics metrics, int A_1)
	{
		if (A_1 != SpreadsheetLimits.ColumnBoundary)
		{
			return metrics.ColumnWidthScaled(this.columnWidths.GetValue(A_1));
		}
		return 0.0;
	}

	/// <summary>
	/// Same chunk walk as SumColumnWidthPixelsInRange, but it sums raw widths and converts the
	/// total once with ColumnWidthScaled.
	/// </summary>
	internal double SumRowHeightPointsInRange(ViewMetrics metrics, int A_1, int A_2)
	{
		int num = 0;
		do
		{
			int num2 = A_2 + 1;
			int num3;
			int num4;
			int num5;
			int num6;
			this.columnWidths.GetRangeAt(A_1, out num3, out num4, out num5);
			if (num4 + 1 < num2)
			{
				num2 = num4 + 1;
			}
			this.columnFlagMap.GetRangeAt(A_1, out num3, out num4, out num6);
			if (num4 + 1 < num2)
			{
				num2 = num4 + 1;
			}
			if ((num6 & 8) == 0)
			{
				num += num5 * (num2 - A_1);
			}
			A_1 = num2;
		}
		while (A_1 <= A_2);
		return metrics.ColumnWidthScaled(num);
	}

	internal double SumRowHeightPointsBefore(ViewMetrics metrics, int A_1)
	{
		// Covers indices 0..A_1-1, and index 0 has nothing before it.
		if (A_1 != 0)
		{
			return this.SumRowHeightPointsInRange(metrics, 0, A_1 - 1);
		}
		return 0.0;
	}

	internal string GetCellText(int A_0, int A_1, bool A_2)
	{
		CharBuffer struct2;
		this.GetCellValue(A_0, A_1, A_2, out struct2);
		// An empty buffer gives "" instead of calling ToString.
		if (struct2.Length() == 0)
		{
			return "";
		}
		return struct2.ToString();
	}

	internal void GetCellValue(int A_0, int A_1, bool A_2, out CharBuffer text)
	{
		this.GetColumnRuns(A_1).GetStyle(A_0, A_2, out text);
	}

	/// <summary>
	/// The shared scratch buffer is reset first. A date value under a format that starts with a
	/// number switches the format to entry 22 (when the first section has time) or 14. A time value
	/// under a time format switches it to entry 19. Anything else is written as plain number text.
	/// </summary>
	internal void FormatNumericCell(NumberFormat2 numberFormat, double A_1, out CharBuffer A_2)
	{
		this.workbookSet.scratchBuffer.SetLength(0);
		if (numberFormat.StartsWithNumber() && DateHelper.IsDateValue(A_1, this.parentWorkbook.Date1904))
		{
			if (numberFormat.FirstHasTime())
			{
				numberFormat = this.parentWorkbook.GetFontCollectionState().GetEntry(22);
			}
			else
			{
				numberFormat = this.parentWorkbook.GetFontCollectionState().GetEntry(14);
			}
		}
		else if (numberFormat.FirstHasTime() && DateHelper.IsTimeValue(A_1, this.parentWorkbook.Date1904))
		{
			numberFormat = this.parentWorkbook.GetFontCollectionState().GetEntry(19);
		}
		else
		{
			// The percent shortcut applies only when the value times 100 is whole. For example,
			// 0.25 becomes "25%", while 0.125 gives 12.5 and falls through to plain "0.125".
			if (numberFormat.StartsWithPercent() && MathHelper.IsWholeNumber(A_1 * 100.0))
			{
				A_1 *= 100.0;
				this.workbookSet.scratchBuffer.AppendNumber(A_1, this.GetFormatter());
				this.workbookSet.scratchBuffer.Append('%');
				A_2 = this.workbookSet.scratchBuffer;
				return;
			}
			this.workbookSet.scratchBuffer.AppendNumber(A_1, this.GetFormatter());
			A_2 = this.workbookSet.scratchBuffer;
			return;
		}
		CalcEngine class2 = this.GetCalcEngine();
		// The switched format is applied through a calc-engine node. PushLevel and PopLevel
		// bracket that use, and the text comes back from the workbook set's renderState.
		class2.Context.State.PushLevel();
		FormulaNodes.ResultSink @class = class2.Context.State.CurrentNode2();
		@class.SetNumber(A_1);
		numberFormat.FormatValue(this.parentWorkbook, @class, ref this.workbookSet.renderState, 10, true);
		class2.Context.State.PopLevel();
		A_2 = this.workbookSet.renderState.GetText();
	}

	/// <summary>
	/// Counts the indices in A_1..A_2 whose flag run lacks bit 8, with run ends clipped to the
	/// range. For example, a flagged run 0..4 and a clear run 5..20 over 2..9 count 5 indices.
	/// </summary>
	internal int CountVisibleIndices(ref RangeMap2 map, int A_1, int A_2)
	{
		int num = 0;
		do
		{
			int num2;
			int num3;
			int num4;
			map.GetRangeAt(A_1, out num2, out num3, out num4);
			if (num2 < A_1)
			{
				num2 = A_1;
			}
			if (num3 > A_2)
			{
				num3 = A_2;
			}
			if ((num4 & 8) == 0)
			{
				num += num3 - num2 + 1;
			}
			A_1 = num3 + 1;
		}
		while (A_1 <= A_2);
		return num;
	}

	internal void CopyVisibleRangeStyle(ref CalcEngine.EvalState evalState, FormulaNodes.ResultWriter A_1)
	{
		int int_ = evalState.ReferenceDepth;
		int int_2 = evalState.RowEnd;
		int int_3 = evalState.ArgumentCount;
		int int_4 = evalState.ColumnEnd;
		int num = this.CountVisibleIndices(ref this.rowFlagMap, int_, int_2);
		int num2 = this.CountVisibleIndices(ref this.columnFlagMap, int_3, int_4);
		// When nothing in the area is skipped, the whole area goes through PrepareValue.
		if (num == int_2 - int_ + 1 && num2 == int_4 - int_3 + 1)
		{
			this.PrepareValue(ref evalState, A_1);
			return;
		}
		// The grid is sized to the visible counts, and an area with no visible rows or columns
		// returns after sizing.
		A_1.EnsureCellGrid(num, num2);
		if (num * num2 == 0)
		{
			return;
		}
		// num3 and num9 are the packed output row and column. Each visible block of rows and
		// columns is read at those offsets, so skipped indices leave no gaps.
		int i = int_;
		int num3 = 0;
		do
		{
			int num4;
			int num6;
			int num7;
			this.rowFlagMap.GetRangeAt(i, out num4, out num6, out num7);
			if (num4 < i)
			{
				num4 = i;
			}
			if (num6 > int_2)
			{
				num6 = int_2;
			}
			if ((num7 & 8) == 0)
			{
				int num8 = int_3;
				int num9 = 0;
				do
				{
					int num10;
					int num12;
					int num13;
					this.columnFlagMap.GetRangeAt(num8, out num10, out num12, out num13);
					if (num10 < num8)
					{
						num10 = num8;
					}
					if (num12 > int_4)
					{
						num12 = int_4;
					}
					if ((num13 & 8) == 0)
					{
						// The state's bounds are overwritten with each block's own bounds and are
						// not restored afterward.
						evalState.ReferenceDepth = num4;
						evalState.RowEnd = num6;
						evalState.ArgumentCount = num10;
						evalState.ColumnEnd = num12;
						this.ReadArrayValues(ref evalState, A_1.GetSecondVector(), num3, num9);
						num9 += num12 - num10 + 1;
					}
					num8 = num12 + 1;
				}
				while (num8 <= int_4);
				num3 += num6 - num4 + 1;
			}
			i = num6 + 1;
		}
		while (i <= int_2);
	}

	/// <summary>
	/// True when the cell's formula is a HYPERLINK call, when any Hyperlinks2 entry contains the
	/// cell, or when a shape is found there. Any exception also gives true.
	/// </summary>
	internal bool HasCellContent(int A_0, int A_1)
	{
		bool result;
		try
		{
			FormulaNodes.FormulaNode @class = this.GetColumnRuns(A_1).GetReference(A_0);
			if (@class != null && @class.IsHyperlinkCall())
			{
				result = true;
			}
			else
			{
				ConditionalRule.ConditionalRuleList rules = this.Hyperlinks2;
				int num = rules.GetCount();
				while (num != 0)
				{
					num--;
					if (rules.GetAt(num).Contains(A_0, A_1))
					{
						return true;
					}
				}
				DrawingTypes.ShapeImpl.ShapeCollection class2 = this.shapes;
				if (class2 == null)
				{
					return false;
				}
				result = (class2.FindAt(A_0, A_1) != null);
			}
		}
		catch
		{
			result = true;
		}
		return result;
	}

	/// <summary>
	/// A hyperlink formula is evaluated to text and split at the first '#'. For example,
	/// "book.xlsx#Sheet1!A1" gives the address "book.xlsx" and the location "Sheet1!A1".
	/// </summary>
	internal ConditionalRule GetConditionalRuleAt(int A_0, int A_1)
	{
		FormulaNodes.FormulaNode @class = this.GetColumnRuns(A_1).GetReference(A_0);
		if (@class != null && @class.IsHyperlinkCall())
		{
			string text = this.GetCalcEngine().EvaluateToString(this, @class, A_0, A_1);
			string location = null;
			if (text != null)
			{
				int num = text.IndexOf('#');
				if (num >= 0)
				{
					location = text.Substring(num + 1, text.Length - (num + 1));
					text = text.Substring(0, num);
				}
			}
			return new ConditionalRule(this.Hyperlinks2, new CellRange(A_0, A_1), null, false, null, location, text, null);
		}
		// Hyperlinks2 is searched from its last entry backward, so the last-added entry containing
		// the cell wins. Null means the cell has no hyperlink.
		int num2 = this.Hyperlinks2.GetCount();
		while (num2 != 0)
		{
			ConditionalRule class2;
			num2--;
			if ((class2 = this.Hyperlinks2.GetAt(num2)).Contains(A_0, A_1))
			{
				return class2;
			}
		}
		return null;
	}

	internal NumberFormat2 GetCellStyle(int A_0, int A_1)
	{
		// Uses GetCellAt, while the next method uses FindCellAt.
		return this.GetCellAt(A_0, A_1).NumberFormat();
	}

	internal NumberFormat2 GetCellStyleOrDefault(int A_0, int A_1)
	{
		return this.FindCellAt(A_0, A_1).NumberFormat();
	}

	internal void GetSelectionRange(out FormulaCursor cursor)
	{
		// The cursor is built over the sheet name with the comparer from method_79().
		cursor = new FormulaCursor(this.workbookSet.method_79(), this.sheetName);
	}

	internal int GetColumnFormatIndex(int A_0)
	{
		// The low three bits of the row flag plus one, the row counterpart of GetRowFormatIndex.
		return (this.rowFlagMap.GetValue(A_0) & 7) + 1;
	}

	/// <summary>
	/// The row outline's level count (its callers lay out the bar left of the row headers).
	/// </summary>
	internal int GetColumnBreakCount()
	{
		return this.OutlinePrefs.GetRowLevelCount();
	}

	internal int GetColumnWidthUnits(int A_0)
	{
		// The row is autofitted before it is read, so the value is current. Rows that
		// IsRowHiddenFlag reports give 0.
		this.AutoFitRowsInRange(A_0, A_0);
		if (!this.IsRowHiddenFlag(A_0))
		{
			return this.rowHeights.GetValue(A_0);
		}
		return 0;
	}

	internal int GetColumnWidthPixels(ViewMetrics metrics, int A_1)
	{
		// Gives 0 at RowBoundary. Otherwise it autofits the row and converts its height with
		// ToTwips, with hidden rows giving 0.
		if (A_1 != SpreadsheetLimits.RowBoundary)
		{
			this.AutoFitRowsInRange(A_1, A_1);
			if (!this.IsRowHiddenFlag(A_1))
			{
				return metrics.ToTwips(this.rowHeights.GetValue(A_1));
			}
		}
		return 0;
	}

	internal int SumRowHeightPixelsInRange(ViewMetrics metrics, int A_1, int A_2)
	{
		// Autofits the whole range, then runs the same chunk walk over rowHeights and rowFlagMap,
		// converting each chunk with ToTwips.
		this.AutoFitRowsInRange(A_1, A_2);
		int num = 0;
		do
		{
			int num2 = A_2 + 1;
			int num3;
			int num4;
			int num5;
			int num6;
			this.rowHeights.GetRangeAt(A_1, out num3, out num4, out num5);
			if (num4 + 1 < num2)
			{
				num2 = num4 + 1;
			}
			this.rowFlagMap.GetRangeAt(A_1, out num3, out num4, out num6);
			if (num4 + 1 < num2)
			{
				num2 = num4 + 1;
			}
			if ((num6 & 8) == 0)
			{
				num += metrics.ToTwips(num5) * (num2 - A_1);
			}
			A_1 = num2;
		}
		while (A_1 <= A_2);
		return num;
	}

	internal double GetRowHeightInPoints(int A_0)
	{
		// RowBoundary gives 0 without autofitting.
		if (A_0 != SpreadsheetLimits.RowBoundary)
		{
			this.AutoFitRowsInRange(A_0, A_0);
			if (!this.IsRowHiddenFlag(A_0))
			{
				// Stored heights are divided by 20. Example: 300 gives 15.0.
				return this.rowHeights.GetValue(A_0) / 20.0;
			}
		}
		return 0.0;
	}

	/// <summary>
	/// Like GetRowHeightInPoints, but it ignores the hidden flag.
	/// </summary>
	internal double GetColumnWidthPointsRaw(int A_0)
	{
		if (A_0 != SpreadsheetLimits.RowBoundary)
		{
			this.AutoFitRowsInRange(A_0, A_0);
			return this.rowHeights.GetValue(A_0) / 20.0;
		}
		return 0.0;
	}

	/// <summary>
	/// Turns offset A_1 into a fractional column index by walking column width and flag runs from
	/// 0. Runs with bit 8 set or zero width are skipped. Results are capped at 16383.9990234375.
	/// </summary>
	internal double FindColumnAtOffset(ViewMetrics metrics, double A_1)
	{
		if (A_1 <= 0.0)
		{
			return 0.0;
		}
		int num = 0;
		int num2 = 0;
		do
		{
			int num3;
			int num4;
			int num5;
			int num6;
			this.columnWidths.GetRangeAt(num, out num3, out num4, out num5);
			int num8 = num4 + 1;
			this.columnFlagMap.GetRangeAt(num, out num3, out num4, out num6);
			if (num8 > num4 + 1)
			{
				num8 = num4 + 1;
			}
			if ((num6 & 8) == 0 && num5 != 0)
			{
				num2 = num8;
				double num10 = metrics.ToPixelsInt(num5);
				int num9 = num8 - num;
				double num11 = num10 * num9;
				A_1 -= num11;
				// Once the offset is used up, num12 (zero or negative) steps back over whole
				// columns and the remainder adds a fraction. For example, columns 0..4 at 10 each
				// with A_1 = 23 give A_1 = -27, num12 = -2, num9 = 3, num11 = 30, A_1 = -7, and a
				// result of 3 - 0.7 = 2.3.
				if (A_1 <= 0.0)
				{
					int num12 = (int)(A_1 / num10);
					num9 += num12;
					double num13 = num12 * num10;
					num11 += num13;
					A_1 -= num13;
					if (num11 != 0.0)
					{
						return Math.Min(num + num9 + A_1 / num11 * num9, 16383.9990234375);
					}
					return num + num9;
				}
			}
			else if (num8 > SpreadsheetLimits.MaxColumnIndex && !(num2 >= 16383.9990234375))
			{
				return num2;
			}
			num = num8;
		}
		while (num <= SpreadsheetLimits.MaxColumnIndex);
		return 16383.9990234375;
	}

	/// <summary>
	/// Same walk as FindColumnAtOffset over the same column maps, but each run's size is converted
	/// with ColumnWidthScaled instead of ToPixelsInt.
	/// </summary>
	internal double FindRowAtOffset(ViewMetrics metrics, double A_1)
	{
		if (A_1 <= 0.0)
		{
			return 0.0;
		}
		int num = 0;
		int num2 = 0;
		do
		{
			int num3;
			int num4;
			int num5;
			int num6;
			this.columnWidths.GetRangeAt(num, out num3, out num4, out num5);
			int num8 = num4 + 1;
			this.columnFlagMap.GetRangeAt(num, out num3, out num4, out num6);
			if (num8 > num4 + 1)
			{
				num8 = num4 + 1;
			}
			if ((num6 & 8) == 0 && num5 != 0)
			{
				num2 = num8;
				double num10 = metrics.ColumnWidthScaled(num5);
				int num9 = num8 - num;
				double num11 = num10 * num9;
				A_1 -= num11;
				if (A_1 <= 0.0)
				{
					int num12 = (int)(A_1 / num10);
					num9 += num12;
					double num13 = num12 * num10;
					num11 += num13;
					A_1 -= num13;
					if (num11 != 0.0)
					{
						return Math.Min(num + num9 + A_1 / num11 * num9, 16383.9990234375);
					}
					return num + num9;
				}
			}
			else if (num8 > SpreadsheetLimits.MaxColumnIndex && !(num2 >= 16383.9990234375))
			{
				return num2;
			}
			num = num8;
		}
		while (num <= SpreadsheetLimits.MaxColumnIndex);
		return 16383.9990234375;
	}

	/// <summary>
	/// The row counterpart of FindColumnAtOffset, reading rowHeights and rowFlagMap with ToTwips
	/// and capping results at 1048575.99609375.
	/// </summary>
	internal double FindColumnAtPoint(ViewMetrics metrics, double A_1)
	{
		if (A_1 <= 0.0)
		{
			return 0.0;
		}
		int num = 0;
		int num2 = 0;
		do
		{
			int num3;
			int num4;
			int num5;
			int num6;
			this.rowHeights.GetRangeAt(num, out num3, out num4, out num5);
			int num8 = num4 + 1;
			this.rowFlagMap.GetRangeAt(num, out num3, out num4, out num6);
			if (num8 > num4 + 1)
			{
				num8 = num4 + 1;
			}
			// Unless IsWritingSheet is set, a run whose flag has none of the bits in 296 is
			// autofitted first. continue goes to the loop test with num unchanged, so the same run
			// is read again.
			if (!this.IsWritingSheet && (num6 & 296) == 0)
			{
				this.AutoFitRows(num, num8 - 1, num4);
				continue;
			}
			if ((num6 & 8) == 0 && num5 != 0)
			{
				num2 = num8;
				int num9 = num8 - num;
				double num10 = metrics.ToTwips(num5);
				double num11 = num10 * num9;
				A_1 -= num11;
				if (A_1 <= 0.0)
				{
					int num12 = (int)(A_1 / num10);
					num9 += num12;
					double num13 = num12 * num10;
					num11 += num13;
					A_1 -= num13;
					if (num11 != 0.0)
					{
						return Math.Min(num + num9 + A_1 / num11 * num9, 1048575.99609375);
					}
					return num + num9;
				}
			}
			else if (num8 > SpreadsheetLimits.MaxRowIndex && !(num2 >= 1048575.99609375))
			{
				return num2;
			}
			num = num8;
		}
		while (num <= SpreadsheetLimits.MaxRowIndex);
		return 1048575.99609375;
	}

	internal void RefreshLayout(double A_0)
	{
		// The value returned by GetColumnFromPoints is discarded.
		this.GetColumnFromPoints(A_0);
	}

	// The members below give the calculation engine the cells of an area of this sheet. The area
	// is the state's rows ReferenceDepth..RowEnd and columns ArgumentCount..ColumnEnd; each column
	// is handed to its value store, and columns past the stored ones hold no cells.

	/// <summary>
	/// The value store of the column (the store's index is the column).
	/// </summary>
	internal override RunStore GetRowStore(int column)
	{
		return this.GetColumnRuns(column);
	}

	/// <summary>
	/// The number of columns at the right end of the area that hold no cell in its rows, so that a
	/// scan can stop before them.
	/// </summary>
	internal override int CountCells(int firstRow, int firstColumn, int lastRow, int lastColumn)
	{
		// The scan starts at the last column that has a store. For example, with firstColumn 2,
		// lastColumn 10, six stores and cells only up to column 4, the result is 6. A block with
		// no cells returns its full width.
		int column = Math.Min(lastColumn, this.columnStores.Length - 1);
		while (column >= firstColumn && !this.columnStores[column].HasContiguousRun(firstRow, lastRow))
		{
			column--;
		}
		if (column < firstColumn)
		{
			column = firstColumn - 1;
		}
		return lastColumn - column;
	}

	internal override int GetColumnCount()
	{
		return this.columnStores.Length;
	}

	/// <summary>
	/// The first row from row on that holds no cell in the column.
	/// </summary>
	internal override int NextBlankRow(int row, int column)
	{
		if (column < this.columnStores.Length)
		{
			// A column without a store returns row unchanged, and a scan within a store stops at
			// the store's length.
			RunStore store = this.columnStores[column];
			while (row < store.Length() && store.IsWithinSegment(row))
			{
				row++;
			}
		}
		return row;
	}

	internal override bool HasCellValue(int row, int column)
	{
		return this.HasContent(row, column);
	}

	/// <summary>
	/// The number of blank cells of the area; the columns past the stored ones are blank through.
	/// </summary>
	internal override double EvaluateNumber(ref CalcEngine.EvalState state)
	{
		int rows = state.RowEnd - state.ReferenceDepth + 1;
		double total = 0.0;
		for (int column = state.ArgumentCount; column <= state.ColumnEnd; column++)
		{
			// Each stored column adds its CountRuns result, and each unstored column adds the full
			// row count.
			total += column < this.columnStores.Length ? this.columnStores[column].CountRuns(ref state) : rows;
		}
		return total;
	}

	/// <summary>
	/// Pushes every cell of the area into the state.
	/// </summary>
	internal override void EvaluateToState(ref CalcEngine.EvalState state)
	{
		int last = Math.Min(state.ColumnEnd, this.columnStores.Length - 1);
		for (int column = state.ArgumentCount; column <= last; column++)
		{
			this.columnStores[column].ApplyValues(ref state);
		}
	}

	/// <summary>
	/// Reads the area as numbers into values, one column of values for each column of the area.
	/// </summary>
	internal override void FillNumberGrid(ref CalcEngine.EvalState state, Matrix2 values)
	{
		int last = Math.Min(state.ColumnEnd, this.columnStores.Length - 1);
		for (int column = state.ArgumentCount; column <= last; column++)
		{
			this.columnStores[column].FillDoubles(ref state, values.Data, values.Offset + (column - state.ArgumentCount) * values.Stride);
		}
	}

	/// <summary>
	/// Sizes the writer's grid to the area and reads the area into it.
	/// </summary>
	internal override void PrepareValue(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
	{
		// The grid is sized to the full area before it is read at offset (0, 0).
		writer.EnsureCellGrid(state.RowEnd - state.ReferenceDepth + 1, state.ColumnEnd - state.ArgumentCount + 1);
		this.ReadArrayValues(ref state, writer.GetSecondVector(), 0, 0);
	}

	/// <summary>
	/// Fills the writer's grid for area from the state's area of this sheet, leaving out hidden
	/// rows and columns when visibleOnly is set, and records the sheet and bounds in area.
	/// </summary>
	internal override void FillArrayCells(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer, RangeArea area, bool visibleOnly)
	{
		area.SetSheetAndBounds(this, state.ReferenceDepth, state.ArgumentCount, state.RowEnd, state.ColumnEnd);
		if (visibleOnly)
		{
			this.CopyVisibleRangeStyle(ref state, writer);
		}
		else
		{
			this.PrepareValue(ref state, writer);
		}
	}

	/// <summary>
	/// Writes the area into values from (rowOffset, columnOffset) on.
	/// </summary>
	internal override void ReadArrayValues(ref CalcEngine.EvalState state, FormulaNodes.ArrayResult values, int rowOffset, int columnOffset)
	{
		int last = Math.Min(state.ColumnEnd, this.columnStores.Length - 1);
		for (int column = state.ArgumentCount; column <= last; column++)
		{
			this.columnStores[column].WriteValues(ref state, values, rowOffset, columnOffset + column - state.ArgumentCount);
		}
	}

	/// <summary>
	/// Brings the formulas of the area up to date, from the writer's current cell on. False, with
	/// the writer left at the cell to resume from, when a recalculation changed the row count.
	/// </summary>
	internal override bool AdvanceArea(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
	{
		// Work resumes at the writer's column and row. After each finished column the row goes
		// back to FirstRow, so only the first column resumes mid-way.
		int last = Math.Min(writer.ColEnd, this.columnStores.Length - 1);
		for (int column = writer.Column; column <= last; column++)
		{
			state.ReferenceDepth = writer.Row;
			state.RowEnd = writer.EndRow;
			if (!this.columnStores[column].AdvanceRecalc(ref state, writer))
			{
				writer.Column = (short)column;
				return false;
			}
			writer.Row = writer.FirstRow;
		}
		return true;
	}

	/// <summary>
	/// Adds the numbers of the area to the state's statistics.
	/// </summary>
	internal override void WriteResult(ref CalcEngine.EvalState state)
	{
		int last = Math.Min(state.ColumnEnd, this.columnStores.Length - 1);
		for (int column = state.ArgumentCount; column <= last; column++)
		{
			this.columnStores[column].CopyValuesTo(ref state);
		}
	}

	/// <summary>
	/// Pushes the area's cells as numbers into the state.
	/// </summary>
	internal override void PushArea(ref CalcEngine.EvalState state)
	{
		int last = Math.Min(state.ColumnEnd, this.columnStores.Length - 1);
		for (int column = state.ArgumentCount; column <= last; column++)
		{
			this.columnStores[column].WriteRuns(ref state);
		}
	}

	/// <summary>
	/// Puts the value of each cell of this sheet (a formula's result) into target, a sheet of
	/// cached values of an external link.
	/// </summary>
	internal void CopyValuesTo(Worksheet2 target)
	{
		for (int column = 0; column < this.columnStores.Length; column++)
		{
			// Rows run up to each store's length. A null value matches none of the type tests, so
			// empty cells write nothing.
			for (int row = 0; row < this.columnStores[column].Length(); row++)
			{
				object value = this.GetCellValue(row, column);
				if (value is double)
					target.SetCellNumber(row, column, (double)value, false);
				else if (value is string)
				{
					CharBuffer text = new CharBuffer((string)value);
					target.SetTextInternal(row, column, ref text);
				}
				else if (value is bool)
					target.SetCellLogical(row, column, (bool)value);
				else if (value is ValueError)
					target.SetCellError(row, column, (ValueError)value);
			}
		}
	}

	/// <summary>
	/// Writes the cached values of this sheet as a sheetData element of an external link part: a
	/// row element for each row that holds a cell, and a cell element for each such cell.
	/// </summary>
	internal override void WriteExternalSheetData(ElementWriter2 writer)
	{
		// lastRow is the highest row any store reaches, and -1 when all stores are empty, so no
		// row element is written.
		int lastRow = -1;
		for (int column = 0; column < this.columnStores.Length; column++)
		{
			lastRow = Math.Max(lastRow, this.columnStores[column].Length() - 1);
		}
		SpreadsheetGear.Advanced.Cells.IValues values = this;
		for (int row = 0; row <= lastRow; row++)
		{
			bool rowOpen = false;
			for (int column = 0; column < this.columnStores.Length; column++)
			{
				SpreadsheetGear.Advanced.Cells.IValue value = this.HasContent(row, column) ? values[row, column] : null;
				if (value == null)
				{
					continue;
				}
				if (!rowOpen)
				{
					writer.WriteStartElement("row");
					// The row's r attribute is one-based, so row 0 is written as "1".
					writer.WriteIntAttribute("r", row + 1);
					rowOpen = true;
				}
				writer.WriteStartElement("cell");
				writer.WriteRangeAttribute("r", new CellPosition(row, column));
				string text;
				// Logical cells are written as "1" or "0", errors as invariant error text, text
				// with t "str", and numbers through XmlConvert with no type attribute.
				switch (value.Type)
				{
				case SpreadsheetGear.Advanced.Cells.ValueType.Logical:
					writer.WriteStringAttribute("t", "b");
					text = value.Logical ? "1" : "0";
					break;
				case SpreadsheetGear.Advanced.Cells.ValueType.Error:
					writer.WriteStringAttribute("t", "e");
					text = CalculationSettings.Invariant.ErrorText(value.Error);
					break;
				case SpreadsheetGear.Advanced.Cells.ValueType.Text:
					writer.WriteStringAttribute("t", "str");
					text = value.Text;
					break;
				default:
					text = System.Xml.XmlConvert.ToString(value.Number);
					break;
				}
				writer.WriteStartElement("v");
				writer.WriteEscapedText(text);
				writer.CloseElement();
				writer.CloseElement();
			}
			if (rowOpen)
			{
				writer.CloseElement();
			}
		}
	}

	/// <summary>
	/// Reads the cell at (row, column) into filter.
	/// </summary>
	internal void ReadCell(ref RunStore.RunFilter filter, int row, int column)
	{
		// The filter is cleared first, so a column without a store leaves it empty.
		filter.Clear();
		if (column < this.columnStores.Length)
		{
			RunStore.RunCursor cursor = default(RunStore.RunCursor);
			this.columnStores[column].TryGetRun(row, ref cursor, ref filter);
		}
	}

	/// <summary>
	/// Writes the cell read by ReadCell back at (row, column).
	/// </summary>
	internal void WriteCell(ref RunStore.RunFilter filter, int row, int column, bool first, bool second, bool third)
	{
		this.GetColumnRuns(column).SetCell(row, ref filter, first, second, third);
	}

	/// <summary>
	/// Adds the counters of every value store of the sheet (see RunStore.ReadCounters).
	/// </summary>
	internal void ReadCounters(ref long counter0, ref long counter1, ref long counter2, ref long counter3, ref long counter4, ref long counter5, ref long counter6, ref long counter7, ref long counter8, ref long counter9, ref long counter10, ref double total0, ref double total1)
	{
		// Each column's store adds its counts into the same ref totals, so the caller must zero
		// them beforehand.
		for (int column = 0; column < this.columnStores.Length; column++)
		{
			this.columnStores[column].ReadCounters(ref counter0, ref counter1, ref counter2, ref counter3, ref counter4, ref counter5, ref counter6, ref counter7, ref counter8, ref counter9, ref counter10, ref total0, ref total1);
		}
	}

	/// <summary>
	/// The value of the cell as an object: null for an empty cell, else a double, string, bool or
	/// ValueError (for a formula, its result).
	/// </summary>
	internal object GetCellValue(int row, int column)
	{
		// Columns past the stored ones hold no cells and give null.
		if (column >= this.columnStores.Length)
		{
			return null;
		}
		return this.columnStores[column].GetCellObject(row);
	}

	/// <summary>
	/// The value of the cell for IValues, or null for an empty cell.
	/// </summary>
	internal SpreadsheetGear.Advanced.Cells.IValue GetValueAt(int row, int column)
	{
		// Same rule as GetCellValue, but the value comes back through GetValue2 as an IValue.
		if (column >= this.columnStores.Length)
		{
			return null;
		}
		return this.columnStores[column].GetValue2(row);
	}

	/// <summary>
	/// Drops the sheet's link to its workbook when the sheet is torn down, which IsDisposed then
	/// reports.
	/// </summary>
	private void ResetBase()
	{
		this.parentWorkbook = null;
	}
}
