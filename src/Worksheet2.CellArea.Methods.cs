internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>,
										  SpreadsheetGear.IPrintable,
										  SpreadsheetGear.IWorksheet,
										  SpreadsheetGear.ISheet,
										  SpreadsheetGear.Advanced.Cells.IValues, ITabStyle,
										  SpreadsheetGear.ITab
{
	internal partial class CellArea : System.Collections.IEnumerable,
														   SpreadsheetGear.IPrintable,
														   SpreadsheetGear.IRange,
														   SpreadsheetGear.IHyperlinks
	{
		/// <summary>
		/// Writes a DataTable into this single area from its top-left cell: an optional header row
		/// of column names, then one sheet row per DataRow. A one-row or one-column target grows to
		/// fit the table. With InsertCells, the target is a template of the header row plus exactly
		/// two data rows, which is shrunk or stretched to the data. With a wrap flag, rows past
		/// maxRow go on new worksheets added after the current one.
		/// </summary>
		public void CopyFromDataTable(System.Data.DataTable dataTable, SpreadsheetGear.Data.SetDataFlags flags)
		{
			EnsureValid();
			CheckSingleArea();
			System.Data.DataColumnCollection columns = dataTable.Columns;
			int columnCount = columns.Count;
			System.Data.DataRowCollection rows = dataTable.Rows;
			int rowCount = rows.Count;
			int headerRows;
			if ((flags & SpreadsheetGear.Data.SetDataFlags.NoColumnHeaders) != 0)
			{
				headerRows = 0;
			}
			else
			{
				headerRows = 1;
			}
			bool insertCells = (flags & SpreadsheetGear.Data.SetDataFlags.InsertCells) != 0;
			bool allText = (flags & SpreadsheetGear.Data.SetDataFlags.AllText) != 0;
			// Either wrap flag turns wrapping on, but only the 64K flag lowers the row cap to
			// 65535; otherwise the sheet's own maximum row is used.
			bool wrap = (flags & (SpreadsheetGear.Data.SetDataFlags.WrapToNewWorksheet | SpreadsheetGear.Data.SetDataFlags.WrapToNewWorksheet64K)) != 0;
			int maxRow = ((flags & SpreadsheetGear.Data.SetDataFlags.WrapToNewWorksheet64K) == 0) ? SpreadsheetLimits.MaxRowIndex : 65535;
			int firstRow = struct96_0.Top();
			int lastRow = struct96_0.Bottom();
			int firstColumn = struct96_0.FirstColumn();
			int lastColumn = struct96_0.LastColumn();
			if (insertCells)
			{
				if (wrap)
				{
					throw new System.InvalidOperationException("SetDataFlags.InsertCells and SetDataFlags.WrapToNextWorksheet cannot be specified at the same time.");
				}
				// The template must be headerRows + 2 rows tall: 3 rows with a header, 2 rows with
				// NoColumnHeaders.
				if (lastRow - firstRow + 1 != 3 - (1 - headerRows))
				{
					throw new System.InvalidOperationException("SetDataFlags.InsertCells requires exactly two rows for data, plus one row if SetDataFlags.NoColumnHeaders is not specified.");
				}
				// lastRow now marks where the whole table would end. For example, firstRow 5 with
				// a header and 10 data rows gives 5 + 1 + 10 - 1 = 15.
				lastRow = firstRow + headerRows + rowCount - 1;
			}
			else if (firstRow == lastRow)
			{
				// A single-row target is only an anchor and grows to the table height; a taller
				// target keeps its own bottom row for the bounds check below.
				lastRow = firstRow + headerRows + rowCount - 1;
			}
			if (firstColumn == lastColumn)
			{
				lastColumn = firstColumn + columnCount - 1;
			}
			// Worked example with the 64K cap, firstRow 0, a header and 70000 rows: lastRow 70000,
			// overflowRows 4465, lastRow 65535, rowCount 65535. Too many columns always throws,
			// even when wrapping is on.
			int overflowRows = 0;
			if (lastRow > maxRow || lastColumn > SpreadsheetLimits.MaxColumnIndex)
			{
				if (!wrap || lastColumn > SpreadsheetLimits.MaxColumnIndex)
				{
					throw new System.InvalidOperationException("The DataTable contains too many rows or columns to fit on the worksheet.");
				}
				overflowRows = lastRow - maxRow;
				lastRow = maxRow;
				rowCount -= overflowRows;
			}
			if (firstColumn + columnCount - 1 > lastColumn)
			{
				columnCount = lastColumn - firstColumn + 1;
			}
			GetWorkbookData().EnsureLock();
			int sourceRow = 0;
			Worksheet2 sheet = worksheet;
			// Continuation sheets are named after the original sheet with " (n)" appended,
			// starting at 2 and counting up past names already in use.
			int sheetNumber = 2;
			if (insertCells)
			{
				// In InsertCells mode, only the header and the two template rows are touched here,
				// because the rows between them are created later by InsertCells.
				sheet.ApplyRangeAttributes(true, false, true, true, firstRow, firstColumn, firstRow + headerRows + 1, firstColumn + columnCount - 1);
			}
			else
			{
				sheet.ApplyRangeAttributes(true, false, true, true, firstRow, firstColumn, firstRow + headerRows + rowCount - 1, firstColumn + columnCount - 1);
			}
			while (true)
			{
				if (headerRows != 0)
				{
					for (int column = 0; column < columnCount; column++)
					{
						sheet.SetTextValue(firstRow, firstColumn + column, columns[column].ColumnName);
					}
					// Data always starts on the row after the header, so firstRow moves down once
					// the names are written.
					firstRow++;
				}
				if (insertCells)
				{
					// Fits the template to the data. 0 rows deletes both template rows and 1 row
					// deletes the first one. 2 leaves the template as it is. More rows insert
					// rowCount - 2 rows between the two template rows, so the second template row
					// ends up on lastRow. For example, 5 rows inserts 3.
					switch (rowCount)
					{
					case 0:
						sheet.DeleteCells(firstRow, firstColumn, firstRow + 1, lastColumn, SpreadsheetGear.DeleteShiftDirection.Up);
						break;
					case 1:
						sheet.DeleteCells(firstRow, firstColumn, firstRow, lastColumn, SpreadsheetGear.DeleteShiftDirection.Up);
						break;
					case 2:
						break;
					default:
						sheet.InsertCells(firstRow + 1, firstColumn, lastRow - 1, lastColumn, SpreadsheetGear.InsertShiftDirection.Down);
						int lastDataColumn = firstColumn + columnCount - 1;
						// When the template is wider than the data, the strip from the last data
						// column to the template's last column in the first template row is pasted
						// into every inserted row.
						if (lastDataColumn < lastColumn)
						{
							// The copy runs inside a batch, and EndEdit is in finally so the
							// batch always closes even if the copy throws.
							sheet.parentWorkbook.BeginEdit();
							try
							{
								CalcRequest request = CalcRequest.None;
								sheet.PasteRangeFrom(sheet, firstRow, lastDataColumn, firstRow, lastColumn, firstRow + 1, lastDataColumn, lastRow - 1, lastColumn, false, false, false, true, true, false, false, SpreadsheetGear.PasteOperation.None, false, ref request, false, true, true, false, false);
							}
							finally
							{
								sheet.parentWorkbook.EndEdit();
							}
						}
						break;
					}
				}
				for (int rowOffset = 0; rowOffset < rowCount; rowOffset++)
				{
					// sourceRow is not reset between sheets, so each continuation sheet picks up
					// at the first DataRow the previous sheet did not hold.
					System.Data.DataRow dataRow = rows[sourceRow++];
					for (int columnOffset = 0; columnOffset < columnCount; columnOffset++)
					{
						object value = dataRow[columnOffset];
						// Without AllText the cell setter decides the cell type from the value.
						// With AllText every value becomes its ToString() text, and a null value
						// clears the cell instead.
						if (!allText)
						{
							bool converted;
							sheet.SetCellValue(firstRow + rowOffset, firstColumn + columnOffset, value, out converted, this);
							continue;
						}
						if (value != null)
						{
							sheet.SetTextValue(firstRow + rowOffset, firstColumn + columnOffset, value.ToString());
							continue;
						}
						sheet.ClearCells(firstRow + rowOffset, firstColumn + columnOffset, 1, true);
					}
				}
				sheet.ApplyChange(SheetChangeKind.Values);
				// Only when rows are left over does the loop go on to build another sheet.
				if (overflowRows == 0)
				{
					break;
				}
				// The new sheet goes directly after the sheet just filled, so continuation sheets
				// stay in order.
				sheet = (Worksheet2)sheet.parentWorkbook.Worksheets.AddAfter(sheet);
				CharBuffer sheetName;
				do
				{
					sheetName = sheet.parentWorkbook.owningSet.scratchBuffer;
					sheetName.Assign(ref worksheet.sheetName);
					sheetName.Append(" (");
					sheetName.AppendInt(sheetNumber++);
					sheetName.Append(')');
				}
				while (sheet.parentWorkbook.GetSheetByName(sheetName) != null);
				sheet.Name = sheetName.ToString();
				// Continuation sheets use WrapNoColumnHeaders, not NoColumnHeaders, to decide
				// whether they repeat the header row.
				if ((flags & SpreadsheetGear.Data.SetDataFlags.WrapNoColumnHeaders) != 0)
				{
					headerRows = 0;
				}
				else
				{
					headerRows = 1;
				}
				// Continuation sheets start at row 0 but keep the original first column. With the
				// example above, 4465 leftover rows plus a header reach row 4465, which fits, so
				// the loop ends on that sheet.
				firstRow = 0;
				rowCount = overflowRows;
				overflowRows = 0;
				lastRow = 0 + rowCount - 1 + headerRows;
				if (lastRow > maxRow)
				{
					overflowRows = lastRow - maxRow;
					lastRow = maxRow;
					rowCount -= overflowRows;
				}
			}
		}

		public void CopyRight()
		{
			FillRight();
		}

		public void Delete()
		{
			// A range that is both full rows and full columns (the whole sheet) takes the Up
			// branch, because full rows are tested first.
			if (struct96_0.IsFullRow())
			{
				Delete(SpreadsheetGear.DeleteShiftDirection.Up);
			}
			else
			{
				if (!struct96_0.IsFullColumn())
				{
					throw new System.InvalidOperationException("IRange.Delete must be performed on entire rows, entire columns or an entire worksheet.");
				}
				Delete(SpreadsheetGear.DeleteShiftDirection.Left);
			}
		}

		public void Delete(SpreadsheetGear.DeleteShiftDirection shiftDirection)
		{
			// Every check runs before any cell moves, so a failed check leaves the sheet
			// unchanged.
			EnsureValid();
			CheckSingleArea();
			worksheet.ThrowIfProtected();
			ShiftDelete(shiftDirection);
			CommitChange(CalcRequest.Delete);
		}

		/// <summary>
		/// Clips each full-row or full-column area to the used range, fetched at most once. Returns
		/// false when any clipped area is no longer valid; such an area is left as it was. A valid
		/// clipped area replaces area i, and for i == 0 it also replaces struct96_0.
		/// </summary>
		internal bool RefreshAreas()
		{
			bool result = true;
			CellArea usedArea = null;
			for (int i = 0; i < GetAreaCount(); i++)
			{
				CellRange value = GetArea(i);
				if (value.IsFullColumn() || value.IsFullRow())
				{
					if (usedArea == null)
					{
						usedArea = (CellArea)worksheet.UsedRange;
					}
					if (value.IsFullColumn())
					{
						value.TrimRows(usedArea.struct96_0.Top(), usedArea.struct96_0.Bottom());
					}
					if (value.IsFullRow())
					{
						value.TrimColumns(usedArea.struct96_0.FirstColumn(), usedArea.struct96_0.LastColumn());
					}
					if (value.IsValid())
					{
						if (i == 0)
						{
							struct96_0 = value;
						}
						if (GetAreaArray() != null)
						{
							GetAreaArray()[i] = value;
						}
					}
					else
					{
						result = false;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// With reverse set, the insert direction mirrors the delete direction: Up becomes Down,
		/// anything else becomes Right. Otherwise full rows insert Down and anything else inserts
		/// Right. Each band from GetFilteredAreas spans every column.
		/// </summary>
		private void ShiftAreas(ref RangeMap2 map, bool reverse, SpreadsheetGear.DeleteShiftDirection direction)
		{
			System.Collections.Generic.List<CellRange> list = GetFilteredAreas(ref map);
			SpreadsheetGear.InsertShiftDirection shiftDirection;
			if (reverse)
			{
				shiftDirection = (direction == SpreadsheetGear.DeleteShiftDirection.Up) ? SpreadsheetGear.InsertShiftDirection.Down : SpreadsheetGear.InsertShiftDirection.Right;
			}
			else if (struct96_0.IsFullRow())
			{
				shiftDirection = SpreadsheetGear.InsertShiftDirection.Down;
			}
			else
			{
				shiftDirection = SpreadsheetGear.InsertShiftDirection.Right;
			}
			for (int i = 0; i < list.Count; i++)
			{
				CellRange value = list[i];
				worksheet.InsertCells(value.Top(), value.FirstColumn(), value.Bottom(), value.LastColumn(), shiftDirection);
			}
		}

		private bool CanShiftCells()
		{
			// Cells can be shifted directly unless an AutoFilter is active and the range covers
			// less than whole columns.
			return !worksheet.IsAutoFilterActive() || struct96_0.IsFullColumn();
		}

		/// <summary>
		/// Collects the runs that SearchRunBackward finds in map between the range's bottom and top
		/// rows, as bands spanning every column, in bottom-to-top order. Each new search ends one
		/// row above the previous run's start. If nothing is found, the whole row span becomes one
		/// band.
		/// </summary>
		private System.Collections.Generic.List<CellRange> GetFilteredAreas(ref RangeMap2 map)
		{
			System.Collections.Generic.List<CellRange> list = new System.Collections.Generic.List<CellRange>();
			int start = 0;
			for (int end = struct96_0.Bottom(); worksheet.SearchRunBackward(ref map, end, struct96_0.Top(), ref start, ref end); end = start - 1)
			{
				list.Add(new CellRange(start, 0, end, SpreadsheetLimits.MaxColumnIndex));
			}
			if (list.Count == 0)
			{
				list.Add(new CellRange(struct96_0.Top(), 0, struct96_0.Bottom(), SpreadsheetLimits.MaxColumnIndex));
			}
			return list;
		}

		/// <summary>
		/// Under an active filter on a partial-column range, only the bands found in rowFlagMap are
		/// deleted. Bands come from the bottom, so deleting one with an Up shift never moves the
		/// rows of bands still waiting. In both paths, every DeleteRegion call runs before any
		/// DeleteCells.
		/// </summary>
		private void ShiftDelete(SpreadsheetGear.DeleteShiftDirection direction)
		{
			int top = struct96_0.Top();
			int left = struct96_0.FirstColumn();
			int bottom = struct96_0.Bottom();
			int right = struct96_0.LastColumn();
			bool overlaps = worksheet.ProtectedRanges != null && worksheet.ProtectedRanges.Overlaps(this);
			if (CanShiftCells())
			{
				if (overlaps)
				{
					worksheet.ProtectedRanges.method_22(this);
				}
				DeleteRegion(top, left, bottom, right, direction);
				worksheet.DeleteCells(top, left, bottom, right, direction);
			}
			else
			{
				System.Collections.Generic.List<CellRange> list = GetFilteredAreas(ref worksheet.rowFlagMap);
				for (int i = 0; i < list.Count; i++)
				{
					CellRange area = list[i];
					DeleteRegion(area.Top(), area.FirstColumn(), area.Bottom(), area.LastColumn(), direction);
				}
				if (overlaps)
				{
					worksheet.ProtectedRanges.method_22(this);
				}
				for (int i = 0; i < list.Count; i++)
				{
					CellRange area = list[i];
					worksheet.DeleteCells(area.Top(), area.FirstColumn(), area.Bottom(), area.LastColumn(), direction);
				}
			}
		}

		private void DeleteRegion(int top, int left, int bottom, int right, SpreadsheetGear.DeleteShiftDirection direction)
		{
			bool whole = true;
			switch (direction)
			{
			case SpreadsheetGear.DeleteShiftDirection.Left:
				// A Left shift over partial rows moves every cell to the right of the region, so
				// attributes are applied from left through the last column. The Up case does the
				// same down to the last row for partial columns.
				if (!SpreadsheetLimits.IsFullRowRange(top, bottom))
				{
					whole = false;
					worksheet.ApplyRangeAttributes(true, false, true, false, top, left, bottom, SpreadsheetLimits.MaxColumnIndex);
				}
				break;
			case SpreadsheetGear.DeleteShiftDirection.Up:
				if (!SpreadsheetLimits.IsFullColumnRange(left, right))
				{
					whole = false;
					worksheet.ApplyRangeAttributes(true, false, true, false, top, left, SpreadsheetLimits.MaxRowIndex, right);
				}
				break;
			default:
				throw new System.ArgumentOutOfRangeException("Invalid DeleteShiftDirection");
			}
			// whole stays true only when the shift covers full rows (Left) or full columns (Up).
			worksheet.ApplyRangeAttributes(whole, false, whole, true, top, left, bottom, right);
		}

		/// <summary>
		/// If target overlaps source, target is passed through ExpandToInclude with source.
		/// Otherwise target collapses to its start cell, so an area lying outside source shrinks to
		/// one cell.
		/// </summary>
		private void MergeAreaInto(ref CellRange source, ref CellRange target)
		{
			if (target.OverlapsRange(source))
			{
				target.ExpandToInclude(source);
			}
			else
			{
				target.endCell = target.startCell;
			}
		}

		/// <summary>
		/// Walks the cells of the areas in the requested order, wrapping around, and matches what
		/// against each cell's formula or display text. With a null replacement it returns 1 at the
		/// first match and reports its position. Otherwise it rewrites every match and returns the
		/// count once the walk is back at its first cell. Two calc-engine levels hold the search
		/// and replacement text and are popped in finally.
		/// </summary>
		internal int FindOrReplaceCore(string what, string replacement, SpreadsheetGear.IRange after, SpreadsheetGear.FindLookIn lookIn, SpreadsheetGear.LookAt lookAt, SpreadsheetGear.SearchOrder searchOrder, SpreadsheetGear.SearchDirection searchDirection, bool caseSensitive, ref int foundRow, ref int foundColumn)
		{
			CellRange arrayBounds = default(CellRange);
			WorkbookContext context = worksheet.workbookSet;
			CalcEngine calcEngine = context.calcEngine;
			CellRangeEnumerator areas = new CellRangeEnumerator(this);
			// An empty or null search string matches nothing and returns 0.
			if (what == null || what.Length == 0)
			{
				return 0;
			}
			CellRange area;
			int row;
			int column;
			bool backward = false;
			bool advance = true;
			// A Previous search begins at the last area's bottom-right cell with advance false, so
			// that cell is checked first. A Next search begins at the top-left with advance true,
			// so the top-left is checked last, after the wrap.
			if (searchDirection == SpreadsheetGear.SearchDirection.Previous)
			{
				backward = true;
				advance = false;
				areas.StartFromEnd();
				if (!areas.TryMovePrevious(out area))
				{
					return 0;
				}
				row = area.Bottom();
				column = area.LastColumn();
			}
			else
			{
				if (!areas.TryMoveNext(out area))
				{
					return 0;
				}
				row = area.Top();
				column = area.FirstColumn();
			}
			calcEngine.Context.State.PushLevel();
			FormulaNodes.ResultWriter searchWriter = calcEngine.Context.State.CurrentNode2();
			calcEngine.Context.State.PushLevel();
			FormulaNodes.ResultWriter replaceWriter = calcEngine.Context.State.CurrentNode2();
			try
			{
				int count = 0;
				// A given after cell becomes the start, with advance true so it is examined last.
				// The enumerator is moved to the area holding it, and the search throws if no area
				// does.
				if (after != null)
				{
					row = after.Row;
					column = after.Column;
					advance = true;
					while (!area.ContainsCell(row, column))
					{
						if (backward ? !areas.TryMovePrevious(out area) : !areas.TryMoveNext(out area))
						{
							throw new System.ArgumentException("Find: 'after' is not contained by the range being searched.");
						}
					}
				}
				areas.Looping = true;
				worksheet.RecalculateUsedRange();
				CellRange usedRange = worksheet.fullUsedRange;
				MergeAreaInto(ref usedRange, ref area);
				// Clamps the start into the area. When the start lay before the area in the search
				// direction, advance is cleared so the clamped cell is examined. For example, with
				// Next, row 2 and area top 10, row becomes 10 and row 10 is checked without
				// stepping.
				if (row < area.Top())
				{
					if (searchDirection == SpreadsheetGear.SearchDirection.Next)
					{
						advance = false;
					}
					row = area.Top();
				}
				else if (row > area.Bottom())
				{
					if (searchDirection == SpreadsheetGear.SearchDirection.Previous)
					{
						advance = false;
					}
					row = area.Bottom();
				}
				if (column < area.FirstColumn())
				{
					if (searchDirection == SpreadsheetGear.SearchDirection.Next)
					{
						advance = false;
					}
					column = area.FirstColumn();
				}
				else if (column > area.LastColumn())
				{
					if (searchDirection == SpreadsheetGear.SearchDirection.Previous)
					{
						advance = false;
					}
					column = area.LastColumn();
				}
				searchWriter.SetText(what);
				int startIndex = 0;
				int startRow = 0;
				int startColumn = 0;
				bool started = false;
				while (true)
				{
					// ByRows moves along a row and then on to the next row; ByColumns moves down a
					// column and then on to the next column. Leaving the last row or column moves
					// to the neighbouring area, which the Looping enumerator wraps, and that area
					// is passed through MergeAreaInto with the used range.
					if (advance)
					{
						if (searchOrder == SpreadsheetGear.SearchOrder.ByRows)
						{
							if (searchDirection == SpreadsheetGear.SearchDirection.Next)
							{
								if (++column > area.LastColumn())
								{
									if (++row > area.Bottom())
									{
										areas.TryMoveNext(out area);
										MergeAreaInto(ref usedRange, ref area);
										row = area.Top();
									}
									column = area.FirstColumn();
								}
							}
							else if (--column < area.FirstColumn())
							{
								if (--row < area.Top())
								{
									areas.TryMovePrevious(out area);
									MergeAreaInto(ref usedRange, ref area);
									row = area.Bottom();
								}
								column = area.LastColumn();
							}
						}
						else if (searchDirection == SpreadsheetGear.SearchDirection.Next)
						{
							if (++row > area.Bottom())
							{
								if (++column > area.LastColumn())
								{
									areas.TryMoveNext(out area);
									MergeAreaInto(ref usedRange, ref area);
									column = area.FirstColumn();
								}
								row = area.Top();
							}
						}
						else if (--row < area.Top())
						{
							if (--column < area.FirstColumn())
							{
								areas.TryMovePrevious(out area);
								MergeAreaInto(ref usedRange, ref area);
								column = area.LastColumn();
							}
							row = area.Bottom();
						}
					}
					// The first cell visited and its area index are recorded. Coming back to the
					// same cell in the same area means every cell has been seen, so the count is
					// returned; with Find and no match, that count is 0.
					if (started)
					{
						if (startRow == row && startColumn == column && startIndex == areas.RowIndex())
						{
							return count;
						}
					}
					else
					{
						startIndex = areas.RowIndex();
						startRow = row;
						startColumn = column;
						started = true;
					}
					int position = 0;
					int countBefore = count;
					RunStore store = worksheet.GetColumnRuns(column);
					int runIndex = store.FindSegmentIndex(row);
					RunStore.RunKind kind = worksheet.GetColumnRuns(column).GetRunKind(row, runIndex);
					// Error cells are never searched.
					if (kind != RunStore.RunKind.Error)
					{
						CharBuffer text = CharBuffer.Empty;
						bool firstPass = true;
						bool isArrayFormula = false;
						// The first pass reads the cell's formula text (FindLookIn.Formulas) or
						// its display text. Later passes go on searching the partly replaced text
						// from position. With LookAt.Whole, the match must run from index 0 to the
						// end of the text.
						while (true)
						{
							if (firstPass)
							{
								if (lookIn == SpreadsheetGear.FindLookIn.Formulas)
								{
									worksheet.GetCellValue(row, column, false, out text);
								}
								else
								{
									worksheet.TryGetDisplayText(row, column, out text);
								}
							}
							int matchEnd;
							int matchStart = worksheet.GetFormatter().IndexOf(ref text, position, out matchEnd, ref searchWriter.struct98_0, 0, caseSensitive);
							bool matched = (lookAt == SpreadsheetGear.LookAt.Part) ? matchStart >= 0 : (matchStart == 0 && matchEnd == text.Length());
							if (!matched)
							{
								break;
							}
							if (replacement == null)
							{
								foundRow = row;
								foundColumn = column;
								return 1;
							}
							if (firstPass)
							{
								// A cell of an array formula is replaced only at the array's
								// top-left cell, which rewrites the whole array. Any other cell of
								// the array is skipped, so the array is changed once.
								if (kind == RunStore.RunKind.Formula)
								{
									FormulaNodes.FormulaNode formula = store.runSegments.Items[runIndex].GetReference(store, row);
									isArrayFormula = formula.IsRange();
									if (isArrayFormula)
									{
										arrayBounds = formula.GetBounds();
										if (row != arrayBounds.Top() || column != arrayBounds.FirstColumn())
										{
											break;
										}
									}
								}
								// When contents are protected, the cell is skipped if the locked
								// check is true; for an array formula, the IsRangeEmpty2 check
								// over the array's bounds decides instead.
								if (worksheet.ProtectContents && (isArrayFormula ? worksheet.IsRangeEmpty2(arrayBounds.Top(), arrayBounds.FirstColumn(), arrayBounds.Bottom(), arrayBounds.LastColumn()) : worksheet.GetCellAt(row, column).Locked()))
								{
									break;
								}
							}
							// A replacement that would make the text longer than 65535 characters
							// stops work on this cell, keeping any replacements already made.
							if (text.Length() - (matchEnd - matchStart) + replacement.Length > 65535)
							{
								break;
							}
							// The new text is the part before the match, then the replacement,
							// then the part after the match.
							replaceWriter.struct98_0.AssignRange(ref text, 0, matchStart);
							replaceWriter.struct98_0.Append(replacement);
							replaceWriter.struct98_0.AppendRange(ref text, matchEnd, text.Length() - matchEnd);
							count++;
							// A match that reaches the end of the text leaves nothing more to
							// search in this cell.
							if (matchEnd >= text.Length())
							{
								break;
							}
							// Moves position past the inserted text so it is not searched again.
							// For example, text "aXa", what "a", replacement "bb": the new text is
							// "bbXa" and position is 1 + (2 - 1) = 2, at 'X'.
							position = matchEnd + (replacement.Length - (matchEnd - matchStart));
							// The replaced text is copied into scratchBuffer, because
							// replaceWriter's buffer is overwritten on the next pass.
							context.scratchBuffer.CopyFrom(ref replaceWriter.struct98_0);
							text = context.scratchBuffer;
							firstPass = false;
						}
						// The cell is written back only if at least one replacement was made. Text
						// that fails to parse throws with the cell's address.
						if (countBefore != count)
						{
							context.NotifyCellValue(worksheet, row, column);
							if (!isArrayFormula)
							{
								bool converted;
								if (!worksheet.TrySetTextValue(row, column, replaceWriter.struct98_0.ToString(), context.GetReferenceStyle(), out converted, false))
								{
									throw new System.ArgumentException("Invalid formula at " + GetWorkbookData().GetAddress(row, column) + ".");
								}
								worksheet.NotifyCellChange(row, column, true);
							}
							else
							{
								if (!worksheet.SetRangeInput(arrayBounds.Top(), arrayBounds.FirstColumn(), arrayBounds.Bottom(), arrayBounds.LastColumn(), replaceWriter.struct98_0.ToString()))
								{
									throw new System.ArgumentException("Invalid array formula at " + GetWorkbookData().GetAddress(row, column) + ".");
								}
								worksheet.NotifyRangeUpdate(arrayBounds.Top(), arrayBounds.FirstColumn(), arrayBounds.Bottom(), arrayBounds.LastColumn(), true);
							}
						}
					}
					// After the first examined cell, every further iteration steps to the next
					// cell before checking.
					advance = true;
				}
			}
			finally
			{
				calcEngine.Context.State.PopLevels(2);
			}
		}

		public SpreadsheetGear.IRange Find(string what, SpreadsheetGear.IRange after, SpreadsheetGear.FindLookIn lookIn, SpreadsheetGear.LookAt lookAt, SpreadsheetGear.SearchOrder searchOrder, SpreadsheetGear.SearchDirection searchDirection, bool caseSensitive)
		{
			EnsureValid();
			int row = 0;
			int column = 0;
			if (FindOrReplaceCore(what, null, after, lookIn, lookAt, searchOrder, searchDirection, caseSensitive, ref row, ref column) != 0)
			{
				// The match is returned as a new single-cell range.
				return new CellArea(worksheet, row, column);
			}
			return null;
		}

		public int Replace(string what, string replacement, SpreadsheetGear.LookAt lookAt, SpreadsheetGear.SearchOrder searchOrder, bool caseSensitive)
		{
			EnsureValid();
			int row = 0;
			int column = 0;
			// A null replacement deletes the matched text. Replace always searches formulas,
			// moving forward from the range's own start.
			if (replacement == null)
			{
				replacement = "";
			}
			return FindOrReplaceCore(what, replacement, null, SpreadsheetGear.FindLookIn.Formulas, lookAt, searchOrder, SpreadsheetGear.SearchDirection.Next, caseSensitive, ref row, ref column);
		}

		internal double ReadNumericValue()
		{
			double value = 0d;
			// Reads only the top-left cell and returns whatever TryGetNumber leaves in value,
			// which starts at 0.
			worksheet.GetColumnRuns(struct96_0.FirstColumn()).TryGetNumber(struct96_0.Top(), ref value, false);
			return value;
		}

		internal bool HasContent()
		{
			// Only the top-left cell is tested.
			return worksheet.GetColumnRuns(struct96_0.FirstColumn()).IsWithinSegment(struct96_0.Top());
		}

		public string GetAddress(bool rowAbsolute, bool colAbsolute, SpreadsheetGear.ReferenceStyle referenceStyle, bool external, SpreadsheetGear.IRange relativeTo)
		{
			EnsureValid();
			WorkbookContext context = worksheet.workbookSet;
			if (context == null)
			{
				// A range whose worksheet has no workbook context gets this marker instead of an
				// address.
				return "#InvalidIRange!";
			}
			CharBuffer buffer = context.scratchBuffer;
			buffer.SetLength(0);
			int baseRow = 0;
			int baseColumn = 0;
			// When relativeTo is another CellArea, its top-left cell is the base for relative
			// references; otherwise row 0, column 0 is the base.
			CellArea relative = relativeTo as CellArea;
			if (relative != null)
			{
				baseRow = relative.struct96_0.Top();
				baseColumn = relative.struct96_0.FirstColumn();
			}
			int index = 0;
			CellRange[] areas = GetAreaArray();
			// Writes each area in turn, with the sheet name in front of each one when external is
			// set. The areas are joined by the context's list separator. Area 0 is read from
			// struct96_0, and a null area array means there is one area.
			while (true)
			{
				if (external)
				{
					context.AppendSheetName(worksheet, true, ref buffer);
				}
				context.AppendArea(index == 0 ? struct96_0 : areas[index], baseRow, baseColumn, rowAbsolute, colAbsolute, rowAbsolute, colAbsolute, false, referenceStyle, ref buffer);
				if (areas == null || ++index == areas.Length)
				{
					break;
				}
				buffer.Append(context.method_79().ListSeparator());
			}
			context.scratchBuffer = buffer;
			return buffer.ToString();
		}

		SpreadsheetGear.IRange SpreadsheetGear.IRange.GetArea(int index)
		{
			int count = GetAreaCount();
			if (index < 0 || index >= count)
			{
				throw new System.IndexOutOfRangeException();
			}
			// A single area with no range flags can stand for itself; any other area gets a new
			// CellArea.
			if (count == 1 && GetRangeFlags() == 0)
			{
				return this;
			}
			return new CellArea(worksheet, GetArea(index));
		}

		public SpreadsheetGear.ICharacters GetCharacters(int start, int length)
		{
			// The span must be non-empty, start at 0 or later, and end within MaxTextLength. It
			// also needs the top-left cell to hold content.
			if (start < 0 || length <= 0 || start + length > SpreadsheetLimits.MaxTextLength)
			{
				throw new System.ArgumentException("Invalid character range");
			}
			if (!HasContent())
			{
				throw new System.InvalidOperationException();
			}
			return new FormatState.CharacterSpan(this, start, length);
		}

		public System.Data.DataSet GetDataSet(SpreadsheetGear.Data.GetDataFlags flags)
		{
			EnsureValid();
			System.Data.DataSet dataSet = new System.Data.DataSet();
			for (int i = 0; i < GetAreaCount(); i++)
			{
				// One DataTable per area, added in area order.
				dataSet.Tables.Add(ToDataTable(i, flags));
			}
			return dataSet;
		}

		public System.Data.DataTable GetDataTable(SpreadsheetGear.Data.GetDataFlags flags)
		{
			EnsureValid();
			// Only the first area is read.
			return ToDataTable(0, flags);
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			return new CellRangeEnumerator2(this);
		}

		public bool GoalSeek(double goal, SpreadsheetGear.IRange changingCell)
		{
			// Solves with a BracketSolver and returns whether Solve reports success.
			return new GoalSeeker(this, goal, changingCell, new GoalSeeker.BracketSolver()).Solve();
		}

		public void Group()
		{
			EnsureValid();
			// Group raises the outline level by one; Ungroup lowers it by one.
			ChangeOutlineLevel(1);
		}

		public void Insert()
		{
			// Full columns insert Right and full rows insert Down. The whole sheet is both, and a
			// plain block is neither; both of those throw.
			if (struct96_0.IsFullColumn())
			{
				if (!struct96_0.IsFullRow())
				{
					Insert(SpreadsheetGear.InsertShiftDirection.Right);
					return;
				}
			}
			else if (struct96_0.IsFullRow())
			{
				Insert(SpreadsheetGear.InsertShiftDirection.Down);
				return;
			}
			throw new System.InvalidOperationException("IRange.Insert must be performed on entire rows or entire columns.");
		}

		private void ThrowFilteredRowsError()
		{
			throw new System.InvalidOperationException("Unable to perform operation on filtered rows.");
		}

		public void Insert(SpreadsheetGear.InsertShiftDirection shiftDirection)
		{
			EnsureValid();
			CheckSingleArea();
			worksheet.ThrowIfProtected();
			bool fits;
			// struct96_0 is widened for validation and may be shortened to visible rows, so it is
			// saved here and restored in finally even when an exception is thrown.
			CellRange saved = struct96_0;
			try
			{
				switch (shiftDirection)
				{
				case SpreadsheetGear.InsertShiftDirection.Down:
				{
					// While IsRecalcPending is set, only full rows may be inserted Down, and the
					// count shrinks to the visible rows. For example, rows 4 to 9 with 3 visible
					// become rows 4 to 6.
					if (worksheet.IsRecalcPending)
					{
						if (!struct96_0.IsFullRow())
						{
							ThrowFilteredRowsError();
						}
						int visibleRows = worksheet.CountVisibleRows(struct96_0.Top(), struct96_0.Bottom());
						if (visibleRows > 0)
						{
							struct96_0.Bottom(struct96_0.Top() + visibleRows - 1);
						}
					}
					int bottom = struct96_0.Bottom();
					// ValidateEdit checks the area from the insert point down to the last row,
					// because every one of those cells moves.
					struct96_0.Bottom(SpreadsheetLimits.MaxRowIndex);
					ValidateEdit(true, false, true, false);
					struct96_0.Bottom(bottom);
					// Inserting n rows pushes the last n rows off the sheet, so they must be
					// empty. Inserting 3 rows checks RowBoundary - 3 through MaxRowIndex; the
					// Right case does the same for columns.
					fits = worksheet.IsRangeEmpty(SpreadsheetLimits.RowBoundary - struct96_0.RowCount(), struct96_0.FirstColumn(), SpreadsheetLimits.MaxRowIndex, struct96_0.LastColumn());
					break;
				}
				case SpreadsheetGear.InsertShiftDirection.Right:
					if (worksheet.IsRecalcPending && !struct96_0.IsFullColumn())
					{
						ThrowFilteredRowsError();
					}
					struct96_0.LastColumn(SpreadsheetLimits.MaxColumnIndex);
					ValidateEdit(true, false, true, false);
					struct96_0.LastColumn(saved.LastColumn());
					fits = worksheet.IsRangeEmpty(struct96_0.Top(), SpreadsheetLimits.ColumnBoundary - struct96_0.ColumnCount(), struct96_0.Bottom(), SpreadsheetLimits.MaxColumnIndex);
					break;
				default:
					throw new System.ArgumentOutOfRangeException("Invalid InsertShiftDirection");
				}
				if (!fits)
				{
					throw new System.InvalidOperationException("Insert would force values beyond worksheet bounds.");
				}
				worksheet.InsertCells(struct96_0.Top(), struct96_0.FirstColumn(), struct96_0.Bottom(), struct96_0.LastColumn(), shiftDirection);
				CommitChange(CalcRequest.Insert);
			}
			finally
			{
				struct96_0 = saved;
			}
		}

		public SpreadsheetGear.IRange Intersect(SpreadsheetGear.IRange range2)
		{
			// range2 is cast to CellArea, so any other IRange implementation throws
			// InvalidCastException. Ranges on different worksheets return null.
			CellArea other = (CellArea)range2;
			if (worksheet == other.worksheet)
			{
				// Two single areas are combined directly with ExpandToInclude. Multi-area ranges
				// go through RangeSet intersection. Either way an empty result gives null.
				if (GetAreaCount() + other.GetAreaCount() == 2)
				{
					CellRange area = struct96_0;
					if (area.ExpandToInclude(other.struct96_0))
					{
						area.ClearSelectedIfSingleCell();
						return new CellArea(worksheet, area);
					}
				}
				else
				{
					RangeSet first = new RangeSet(SpreadsheetLimits.MaxColumnIndex, SpreadsheetLimits.MaxRowIndex);
					first.Add(this);
					RangeSet second = new RangeSet(SpreadsheetLimits.MaxColumnIndex, SpreadsheetLimits.MaxRowIndex);
					second.Add(other);
					first.Intersect(second);
					if (first.AreaCount() != 0)
					{
						return FromCellSet(worksheet, first);
					}
				}
			}
			return null;
		}

		public void Merge()
		{
			EnsureValid();
			SetMerged(true);
		}

		public SpreadsheetGear.IRange Offset(int row, int col)
		{
			CellRange[] areas = GetAreaArray();
			// Every area shifts by the same offset, and one out-of-bounds area fails the whole
			// call. For example, A1 offset by (-1, 0) throws. The range flags carry over to the
			// result.
			if (areas == null)
			{
				CellRange area = struct96_0;
				area.Shift(row, col);
				if (SpreadsheetLimits.IsValidRangeAddress(area.Top(), area.FirstColumn(), area.Bottom(), area.LastColumn()))
				{
					return new CellArea(worksheet, area, GetRangeFlags());
				}
				throw new System.InvalidOperationException("Invalid range.");
			}
			CellRange[] shifted = new CellRange[areas.Length];
			bool valid = true;
			for (int i = 0; i < areas.Length; i++)
			{
				CellRange area = areas[i];
				area.Shift(row, col);
				valid &= SpreadsheetLimits.IsValidRangeAddress(area.Top(), area.FirstColumn(), area.Bottom(), area.LastColumn());
				shifted[i] = area;
			}
			if (!valid)
			{
				throw new System.InvalidOperationException("Invalid range.");
			}
			return new CellAreaList(worksheet, shifted, GetRangeFlags());
		}

		public void SaveAs(string filename, SpreadsheetGear.FileFormat fileFormat)
		{
			// The worksheet and this range are both passed to the workbook's save routine, which
			// is shared by all three save methods.
			worksheet.parentWorkbook.SaveToPath(worksheet, this, filename, fileFormat);
		}

		public byte[] SaveToMemory(SpreadsheetGear.FileFormat fileFormat)
		{
			return worksheet.parentWorkbook.SaveToByteArray(worksheet, this, fileFormat);
		}

		public void SaveToStream(System.IO.Stream stream, SpreadsheetGear.FileFormat fileFormat)
		{
			worksheet.parentWorkbook.WriteToStream(worksheet, this, stream, fileFormat);
		}

		public void Select()
		{
			worksheet.OutlineSettings.RangeSelection = this;
		}

		public void Sort(SpreadsheetGear.SortOrientation orientation, bool caseSensitive, params SpreadsheetGear.SortKey[] keys)
		{
			EnsureValid();
			CheckSingleArea();
			ValidateEdit(false, true, false, true);
			worksheet.ApplyRangeAttributes(false, false, true, false, struct96_0.Top(), struct96_0.FirstColumn(), struct96_0.Bottom(), struct96_0.LastColumn());
			// Key indexes count columns for a Rows sort and rows otherwise. For example, a
			// 3-column range sorted by rows accepts keys 0 to 2.
			int maxKey = (orientation == SpreadsheetGear.SortOrientation.Rows ? ColumnCount : RowCount) - 1;
			for (int i = 0; i < keys.Length; i++)
			{
				SpreadsheetGear.SortKey key = keys[i];
				if (key.Key < 0 || key.Key > maxKey)
				{
					throw new System.ArgumentOutOfRangeException("Invalid sort key index.");
				}
			}
			// All checks run before BeginUpdate, and EndUpdate runs in finally, so a failed sort
			// still closes the update.
			GetWorkbookData().BeginUpdate();
			try
			{
				UpdateCalculation(false);
				bool shapesMoved = false;
				bool flag = new Worksheet2.SortRow.RowSorter(worksheet, struct96_0, orientation, caseSensitive, keys).SortRows(ref shapesMoved);
				// The flag returned by SortRows is stored over the sorted columns. A shapes change
				// is raised only when the sorter reports that shapes moved.
				worksheet.SetRowsFlag(struct96_0.FirstColumn(), struct96_0.LastColumn(), flag);
				CommitChange(CalcRequest.Recalc);
				if (shapesMoved)
				{
					GetWorksheet().ApplyChange(SheetChangeKind.Shapes);
				}
			}
			finally
			{
				GetWorkbookData().EndUpdate();
			}
		}

		public SpreadsheetGear.IRange Subtract(SpreadsheetGear.IRange range2)
		{
			// A range on another worksheet is returned unchanged. Otherwise the set difference is
			// returned, or null when nothing remains.
			if (worksheet == range2.Worksheet)
			{
				RangeSet set = new RangeSet(SpreadsheetLimits.MaxColumnIndex, SpreadsheetLimits.MaxRowIndex);
				set.Add(this);
				set.Subtract((CellArea)range2);
				if (!set.IsEmpty())
				{
					return FromCellSet(worksheet, set);
				}
				return null;
			}
			return this;
		}

		public void Table(SpreadsheetGear.IRange rowInput, SpreadsheetGear.IRange columnInput)
		{
			EnsureValid();
			CheckSingleArea();
			// The top row and the left column hold the input values, so a data table needs at
			// least a 2x2 range; results fill the rest.
			if (struct96_0.RowCount() < 2 || struct96_0.ColumnCount() < 2)
			{
				throw new System.ArgumentException("Data table requires at least two rows and two columns.");
			}
			int firstRow = struct96_0.Top() + 1;
			int firstColumn = struct96_0.FirstColumn() + 1;
			worksheet.ApplyRangeAttributes(true, false, true, true, firstRow, firstColumn, struct96_0.Bottom(), struct96_0.LastColumn());
			CellPosition firstInput = default(CellPosition);
			CellPosition secondInput = default(CellPosition);
			bool hasRowInput = false;
			bool hasColumnInput = false;
			CellArea rowRange = (CellArea)rowInput;
			CellArea columnRange = (CellArea)columnInput;
			// rowInput, when given, is always the first input and columnInput the second. With
			// only columnInput, it becomes the first input, flagged as a column input.
			if (rowRange != null)
			{
				hasRowInput = true;
				firstInput = new CellPosition(rowRange.struct96_0.Top(), rowRange.struct96_0.FirstColumn());
				rowRange.CheckSingleCell();
				if (columnRange != null)
				{
					hasColumnInput = true;
					secondInput = new CellPosition(columnRange.struct96_0.Top(), columnRange.struct96_0.FirstColumn());
					columnRange.CheckSingleCell();
				}
			}
			else if (columnRange != null)
			{
				hasColumnInput = true;
				firstInput = new CellPosition(columnRange.struct96_0.Top(), columnRange.struct96_0.FirstColumn());
				columnRange.CheckSingleCell();
			}
			else
			{
				throw new System.ArgumentException("At least one input cell must be specified.");
			}
			int lastRow = struct96_0.Bottom();
			int lastColumn = struct96_0.LastColumn();
			// The result cells are cleared and then filled by one array formula that covers them
			// all.
			worksheet.ClearCellRange(firstRow, firstColumn, lastRow, lastColumn, false);
			worksheet.SetRowsFlag(firstColumn, lastColumn, true);
			FormulaNodes.FormulaNode formula = worksheet.GetCalcEngine().CreateArray(worksheet, firstRow, firstColumn, firstRow, firstColumn, lastRow, lastColumn, firstInput, secondInput, hasRowInput, hasColumnInput, false, false);
			worksheet.SetFormulaRange(formula, firstRow, firstColumn, firstRow, firstColumn, lastRow, lastColumn, true);
			CommitChange(CalcRequest.Recalc);
		}

		public void Ungroup()
		{
			EnsureValid();
			ChangeOutlineLevel(-1);
		}
	}
}
