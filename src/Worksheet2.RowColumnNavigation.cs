/*
 * Measures row heights and positions in points or raw units, and fits row heights to cell content
 * when a row has not been fitted yet. It also steps across visible rows and columns, shows or
 * hides outline detail, grows a range over nearby content and merged areas, parses or evaluates
 * addresses through the calc engine, and formats cell text. rowHeights holds heights, and
 * rowFlagMap and columnFlagMap hold per-run flags: bit 8 hides a run, and the low three bits hold
 * its outline level. The merged areas in struct96_0 (mergedAreaCount entries) are read by the
 * fitting, range-growing and column-width code. Shared buffers on workbookSet carry parse and
 * format results between calls.
 */
using System;
using System.Text;
using SpreadsheetGear;
using SpreadsheetGear.Advanced.Cells;

internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, IPrintable, IWorksheet, ISheet, IValues, ITabStyle, ITab
{
	/// <summary>
	/// Walks runs of rows from row 0 and uses up the given height, returning the row index it
	/// reaches as a fractional value. The fraction is the part of the last row that was covered.
	/// Input of zero or less gives 0.
	/// </summary>
	internal double GetColumnFromPoints(double points)
	{
		if (points <= 0.0)
		{
			return 0.0;
		}
		// Scales points by 20 into the units rowHeights stores, matching the division by 20 in
		// SumRowHeightPoints.
		points *= 20.0;
		int row = 0;
		int lastVisibleEnd = 0;
		while (true)
		{
			int start;
			int end;
			int height;
			int flags;
			rowHeights.GetRangeAt(row, out start, out end, out height);
			int next = end + 1;
			// next becomes one past the shorter of the height run and the flag run, so each step
			// covers rows that share both a height and a set of flags.
			rowFlagMap.GetRangeAt(row, out start, out end, out flags);
			if (next > end + 1)
			{
				next = end + 1;
			}
			// Rows with none of the 0x128 bits set are fitted first, and then the same row is read
			// again. AutoFitRows sets flag 256, which is part of 0x128, so the second pass does
			// not fit the rows again.
			if (!IsWritingSheet && (flags & 0x128) == 0)
			{
				AutoFitRows(row, next - 1, end);
				continue;
			}
			// Only runs without bit 8 and with a non-zero height use up the remaining amount.
			// lastVisibleEnd records where the last such run ended.
			if ((flags & 8) == 0 && height != 0)
			{
				lastVisibleEnd = next;
				int count = next - row;
				double span = height * (double)count;
				points -= span;
				if (points <= 0.0)
				{
					// The remainder is negative here, so extra (truncated toward zero) moves count
					// back to the last row the amount reaches. For example, with 500 units left
					// and a run of 10 rows at 300 each: the remainder is -2500, extra is -8, count
					// is 2, span is 600 and the remainder is -100. The result is 2 - 100/600*2,
					// about 1.667.
					int extra = (int)(points / height);
					count += extra;
					double extraSpan = extra * (double)height;
					span += extraSpan;
					points -= extraSpan;
					if (span != 0.0)
					{
						return Math.Min(row + count + points / span * count, 1048575.99609375);
					}
					return row + count;
				}
			}
			else if (next > SpreadsheetLimits.MaxRowIndex && lastVisibleEnd <= SpreadsheetLimits.MaxRowIndex)
			{
				// A hidden or zero-height run that reaches past the last row ends the walk at the
				// end of the last visible run.
				return lastVisibleEnd;
			}
			row = next;
			// Walking past the last row returns the same cap that the Math.Min above applies.
			if (row > SpreadsheetLimits.MaxRowIndex)
			{
				return 1048575.99609375;
			}
		}
	}

	/// <summary>
	/// Fits the rows first, then adds the heights of rows without bit 8 and converts to points. For
	/// example, rows 0 to 4 at 300 units with rows 2 to 3 hidden give 600 + 300 = 900 units, which
	/// is 45 points. The do-while runs once before its test, so it assumes firstRow is not after
	/// lastRow.
	/// </summary>
	internal double SumRowHeightPoints(int firstRow, int lastRow)
	{
		AutoFitRowsInRange(firstRow, lastRow);
		double total = 0.0;
		do
		{
			int end = lastRow + 1;
			int start;
			int runEnd;
			int height;
			int flags;
			rowHeights.GetRangeAt(firstRow, out start, out runEnd, out height);
			// Each step ends at the nearest of lastRow + 1, the end of the height run and the end
			// of the flag run.
			if (runEnd + 1 < end)
			{
				end = runEnd + 1;
			}
			rowFlagMap.GetRangeAt(firstRow, out start, out runEnd, out flags);
			if (runEnd + 1 < end)
			{
				end = runEnd + 1;
			}
			if ((flags & 8) == 0)
			{
				total += height * (double)(end - firstRow);
			}
			firstRow = end;
		}
		while (firstRow <= lastRow);
		return total / 20.0;
	}

	/// <summary>
	/// Returns the stored height in raw units after fitting, or 0 when IsRowHiddenFlag reports the
	/// row as hidden.
	/// </summary>
	internal int GetRowHeight(int row)
	{
		AutoFitRowsInRange(row, row);
		if (!IsRowHiddenFlag(row))
		{
			return rowHeights.GetValue(row);
		}
		return 0;
	}

	/// <summary>
	/// Same run walk as SumRowHeightPoints, but it keeps the total in raw integer units and does
	/// not divide by 20.
	/// </summary>
	internal int SumRowHeights(int firstRow, int lastRow)
	{
		AutoFitRowsInRange(firstRow, lastRow);
		int total = 0;
		do
		{
			int end = lastRow + 1;
			int start;
			int runEnd;
			int height;
			int flags;
			rowHeights.GetRangeAt(firstRow, out start, out runEnd, out height);
			if (runEnd + 1 < end)
			{
				end = runEnd + 1;
			}
			rowFlagMap.GetRangeAt(firstRow, out start, out runEnd, out flags);
			if (runEnd + 1 < end)
			{
				end = runEnd + 1;
			}
			if ((flags & 8) == 0)
			{
				total += height * (end - firstRow);
			}
			firstRow = end;
		}
		while (firstRow <= lastRow);
		return total;
	}

	internal double GetRowTopPoints(int row)
	{
		// Row 0 returns 0 directly, so SumRowHeightPoints is never called with lastRow -1.
		if (row != 0)
		{
			return SumRowHeightPoints(0, row - 1);
		}
		return 0.0;
	}

	internal void GetCellBoundsPoints(int row, int column, out double left, out double top, out double width, out double height)
	{
		CellRange range = new CellRange(row, column);
		TryFindMergedArea(ref range);
		// The bounds are taken from the range after TryFindMergedArea, so the left edge sits past its
		// last column. The size returned is a fixed box in points.
		left = OutlineSettings.ColumnToPoints(range.LastColumn() + 1) + 9.0;
		// The vertical position uses the given row, not the merged range's top. It is moved up by
		// 5 points and held at 2 or more, so a row at 3 points gives 2.
		top = Math.Max(OutlineSettings.RowToPoints(row) + -5.0, 2.0);
		width = 86.39999999999999;
		height = 54.0;
	}

	internal DrawingTypes.ShapeImpl.ShapeCollection GetShapes()
	{
		// Creates the collection on first use and caches it in shapes. Later calls return the same
		// instance.
		if (shapes != null)
		{
			return shapes;
		}
		return shapes = new DrawingTypes.ShapeImpl.ShapeCollection(this);
	}

	/// <summary>
	/// Fits the heights of rows firstRow to lastRow. For each run of rows it takes the tallest font
	/// or rendered text over all columns and writes that height for the run. Any row in the run
	/// whose result could differ from the first row's shrinks the run (end). endLimit caps how far
	/// one run may reach.
	/// </summary>
	private void AutoFitRows(int firstRow, int lastRow, int endLimit)
	{
		ViewMetrics metrics = GetViewport();
		// When IsLockedAt reports true for the span, each cell is checked with TryGetMerged, and
		// the run is later kept from reaching into merged areas.
		bool hasMerged = IsLockedAt(firstRow, endLimit);
		int row = firstRow;
		int end;
		int mapCount = columnCellFormats.Length;
		// Trailing entries of columnCellFormats whose LastEnd is before firstRow are left out, so
		// columns at or past mapCount skip that lookup.
		while (mapCount != 0 && columnCellFormats[mapCount - 1].LastEnd() < firstRow)
		{
			mapCount--;
		}
		int lastColumn = columnStores.Length - 1;
		RunStore.RunCursor cursor = default(RunStore.RunCursor);
		// Content runs are measured only when the viewport supports it and SharedStrings reports
		// extra runs.
		bool measureRuns = metrics.IsSupported() && SharedStrings.HasExtraRuns();
		do
		{
			int start;
			int runEnd;
			CellFormat2 format;
			rowFormatMap.TryGetRange(row, out start, out runEnd, out format);
			// end starts at endLimit and is reduced by every run boundary met for this row. This
			// keeps the computed height valid for every row up to end.
			end = endLimit;
			if (runEnd < end)
			{
				end = runEnd;
			}
			if (format == null)
			{
				format = columnFormatMap.DefaultValue();
			}
			CellFormat lastFont = format.Font();
			// The height starts from the row format's font, so an empty row still gets the height
			// of its font.
			int height = metrics.MeasureWidth(ElementKind.const_21, format.Font());
			// Drops stores whose Length bound is at or before this row, so columnStores is only
			// indexed for columns that may hold content at this row.
			while (lastColumn >= 0 && row >= columnStores[lastColumn].Length())
			{
				lastColumn--;
			}
			for (int column = 0; column <= SpreadsheetLimits.MaxColumnIndex; column++)
			{
				bool merged = false;
				// A cell for which TryGetMerged returns true adds no height, and it limits the run
				// to this row.
				if (hasMerged && TryGetMerged(row, column, out merged))
				{
					end = row;
					continue;
				}
				format = null;
				// Format lookup order is the column's cell formats, then the row format, then
				// columnFormatMap for the column.
				if (column < mapCount)
				{
					columnCellFormats[column].TryGetRange(row, out start, out runEnd, out format);
					if (runEnd < end)
					{
						end = runEnd;
					}
				}
				if (format == null)
				{
					rowFormatMap.TryGetRange(row, out start, out runEnd, out format);
					if (runEnd < end)
					{
						end = runEnd;
					}
				}
				if (format == null)
				{
					format = columnFormatMap.method_1(column);
				}
				if (column <= lastColumn)
				{
					bool runsChanged = measureRuns && columnStores[column].TryExtendRun(ref cursor, row, ref end);
					// A cell is measured when its content runs changed or WrapText or HasTextRotation
					// is set on its format. Measuring also shrinks the run to one row, because
					// that height belongs to this row alone.
					if (runsChanged | format.WrapText() | format.HasTextRotation())
					{
						end = row;
						RunStore store = columnStores[column];
						if (store.method_41(ref cursor, row))
						{
							// Wrapped text of result type FilterKind.Medium is rendered at the
							// available width, so its height depends on how many lines the text
							// wraps to.
							if (format.WrapText() && store.GetResultType(ref cursor) == FilterKind.Medium)
							{
								int width;
								if (format.HasTextRotation())
								{
									// A width of 0 is passed to RenderCell when HasTextRotation is set.
									width = 0;
								}
								else
								{
									int columnWidth = metrics.ToPixelsInt(columnWidths.GetValue(column));
									// For a merged cell, the width is the sum of the pixel widths
									// of the visible columns in its span. The first column counts
									// as 0 when hidden. column also moves to the span's last
									// column, so the loop does not visit the covered columns
									// again.
									if (merged)
									{
										if (IsColumnHidden(column))
										{
											columnWidth = 0;
										}
										int mergedFirst;
										int mergedLast;
										GetMergedRangeBounds(row, column, out mergedFirst, out mergedLast);
										while (column < mergedLast)
										{
											column++;
											if (!IsColumnHidden(column))
											{
												columnWidth += metrics.ToPixelsInt(columnWidths.GetValue(column));
											}
										}
									}
									else if (format.HorizontalAlignment() == SpreadsheetGear.HAlign.CenterAcrossSelection)
									{
										if (IsColumnHidden(column))
										{
											columnWidth = 0;
										}
										// Center-across-selection widens the cell over each
										// following column that has no content in this row and is
										// also center-across-selection. Hidden columns add
										// nothing.
										while (column < SpreadsheetLimits.MaxColumnIndex && !GetColumnRuns(column + 1).IsWithinSegment(row) && GetCellAt(row, column + 1).HorizontalAlignment() == SpreadsheetGear.HAlign.CenterAcrossSelection)
										{
											column++;
											if (!IsColumnHidden(column))
											{
												columnWidth += metrics.ToPixelsInt(columnWidths.GetValue(column));
											}
										}
									}
									width = columnWidth;
								}
								double textWidth;
								double textHeight;
								metrics.RenderCell(store, ref cursor, format, width, out textWidth, out textHeight, false);
								int cellHeight = metrics.ToRowUnitsDouble(textHeight);
								if (cellHeight > height)
								{
									height = cellHeight;
								}
								// A rendered height replaces the font check for this cell.
								continue;
							}
							if (runsChanged || format.HasTextRotation())
							{
								double textWidth;
								double textHeight;
								metrics.RenderCell(store, ref cursor, format, 0, out textWidth, out textHeight, false);
								int cellHeight = metrics.ToRowUnitsDouble(textHeight);
								if (cellHeight > height)
								{
									height = cellHeight;
								}
								continue;
							}
						}
					}
				}
				CellFormat font = format.Font();
				// The font is measured again only when its reference differs from the last one
				// measured, so neighbouring cells with the same font cost one measurement.
				if (!object.ReferenceEquals(font, lastFont))
				{
					int fontHeight = metrics.MeasureWidth(ElementKind.const_21, format.Font());
					if (fontHeight > height)
					{
						height = fontHeight;
					}
					lastFont = font;
				}
				// Past both format maps and all stores, the loop jumps to just before the next
				// columnFormatMap boundary. The columns in between share one format and add no new
				// height.
				if (column >= mapCount && column > lastColumn)
				{
					column = columnFormatMap.NextBoundary(column) - 1;
				}
			}
			// The fitted height is capped at 8180 units.
			int rowHeight = Math.Min(height, 8180);
			// The run is cut to stop above any merged area that overlaps it. A merged area whose
			// top is at or above row cuts the run to this row alone.
			if (end > row && hasMerged)
			{
				for (int i = 0; i < mergedAreaCount; i++)
				{
					if (struct96_0[i].OverlapsRows(row, end))
					{
						int top = struct96_0[i].Top();
						if (end >= top)
						{
							end = Math.Max(row, top - 1);
							if (end == row)
							{
								break;
							}
						}
					}
				}
			}
			// Heights are written only when the stored run does not already cover row to end with
			// the same value. Skipping avoids needless drawing-object updates.
			if (!IsRowAutoFitted(row, end, rowHeight))
			{
				UpdateDrawingObjects(row, 0, end, SpreadsheetLimits.MaxColumnIndex, true, false, false);
				// A run that covers every row replaces the whole map with a single default value.
				if (row == 0 && end == SpreadsheetLimits.MaxRowIndex)
				{
					rowHeights.Reset();
					rowHeights.SetDefaultValue(rowHeight);
				}
				else
				{
					rowHeights.SetRangeValue(row, end, rowHeight);
				}
			}
			row = end + 1;
		}
		while (row <= lastRow);
		// Flag 256 is set over firstRow through the final end, which reaches at least lastRow.
		// GetColumnFromPoints checks this flag so that it does not fit the same rows again.
		rowFlagMap.MaskRange(firstRow, end, 256, true);
	}

	/// <summary>
	/// True only when the height run at firstRow reaches lastRow and already holds height.
	/// </summary>
	private bool IsRowAutoFitted(int firstRow, int lastRow, int height)
	{
		int start;
		int end;
		int value;
		rowHeights.GetRangeAt(firstRow, out start, out end, out value);
		if (lastRow <= end)
		{
			return value == height;
		}
		return false;
	}

	private void ThrowIfProtected()
	{
		// Throws InvalidOperationException with the formatter's protected-sheet message when
		// ProtectContents is set.
		if (ProtectContents)
		{
			throw new InvalidOperationException(GetFormatter().SheetProtectedMessage);
		}
	}

	/// <summary>
	/// Parses address as a range using the shared formula buffer on workbookSet. It returns null
	/// when parsing fails or anything other than whitespace follows the parsed range.
	/// </summary>
	internal SpreadsheetGear.IRange ParseRangeAddress(string address, SpreadsheetGear.ReferenceStyle style)
	{
		workbookSet.formulaBuffer.method_56(address);
		FormulaCursor cursor = new FormulaCursor(GetFormatter(), workbookSet.formulaBuffer);
		SpreadsheetGear.IRange result = ParseRangeCore(ref cursor, CalcEngine.CellLocation.ParseMode.Suspended, style);
		if (result != null)
		{
			cursor.SkipWhitespace();
			if (!cursor.IsEnd())
			{
				result = null;
			}
		}
		return result;
	}

	/// <summary>
	/// Parses the text at the pane position into a node, evaluates it and returns the sheet area.
	/// It returns null when no node is produced.
	/// </summary>
	private SpreadsheetGear.IRange ParseRangeCore(ref FormulaCursor cursor, CalcEngine.CellLocation.ParseMode mode, SpreadsheetGear.ReferenceStyle style)
	{
		FormulaNodes.FormulaNode node = null;
		CalcEngine engine = GetCalcEngine();
		try
		{
			int paneRow;
			int paneColumn;
			GetPanePosition(out paneRow, out paneColumn);
			node = engine.EvaluateInternal(ref cursor, this, paneRow, paneColumn, CalcMode2.Normal, style, this, mode, true, false, false, false);
			if (node != null)
			{
				node.AddRef();
				return engine.Evaluate(this, node, paneRow, paneColumn, false).GetSheetArea();
			}
			return null;
		}
		finally
		{
			// The finally block runs ReleaseCallStack, and vmethod_49 when a node exists, even if
			// parsing or evaluation throws.
			engine.ReleaseCallStack();
			if (node != null)
			{
				node.vmethod_49(engine);
			}
		}
	}

	/// <summary>
	/// Same parse-and-evaluate steps as ParseRangeCore, but in CalcMode2.Cell with the workbook
	/// set's reference style. It returns the value object instead of a range.
	/// </summary>
	private object EvaluateCellValue(ref FormulaCursor cursor, CalcEngine.CellLocation.ParseMode mode)
	{
		FormulaNodes.FormulaNode node = null;
		CalcEngine engine = GetCalcEngine();
		try
		{
			int paneRow;
			int paneColumn;
			GetPanePosition(out paneRow, out paneColumn);
			node = engine.EvaluateInternal(ref cursor, this, paneRow, paneColumn, CalcMode2.Cell, workbookSet.GetReferenceStyle(), this, mode, true, false, false, false);
			if (node != null)
			{
				node.AddRef();
				return engine.Evaluate(this, node, paneRow, paneColumn, false).GetValueObject(ref engine.Context.StateRef);
			}
			return null;
		}
		finally
		{
			engine.ReleaseCallStack();
			if (node != null)
			{
				node.vmethod_49(engine);
			}
		}
	}

	/// <summary>
	/// Grows area until its bounds stop changing. It steps out diagonally while the diagonal
	/// neighbour has content, then out by one row or column where ContainsInRange finds content
	/// along an edge, then takes in merged areas that touch or overlap it and have content at their
	/// top-left. The right edge never passes the last column that has a store. A second loop then
	/// takes in overlapping merged areas until stable.
	/// </summary>
	private void ExpandToMergedBounds(ref CellRange area)
	{
		int lastColumn = columnStores.Length - 1;
		while (lastColumn >= 0)
		{
			int top = area.Top();
			int left = area.FirstColumn();
			int bottom = area.Bottom();
			int right = area.LastColumn();
			// Each of the four diagonal walks moves both coordinates at once and stops at the
			// first diagonal cell without content. At a sheet edge, the coordinate there stays
			// clamped.
			while (top > 0 || left > 0)
			{
				if (!HasContent(Math.Max(0, top - 1), Math.Max(left - 1, 0)))
				{
					break;
				}
				if (top > 0)
				{
					top--;
				}
				if (left > 0)
				{
					left--;
				}
			}
			while (bottom < SpreadsheetLimits.MaxRowIndex || right < lastColumn)
			{
				if (!HasContent(Math.Min(bottom + 1, SpreadsheetLimits.MaxRowIndex), Math.Min(right + 1, lastColumn)))
				{
					break;
				}
				if (bottom < SpreadsheetLimits.MaxRowIndex)
				{
					bottom++;
				}
				if (right < lastColumn)
				{
					right++;
				}
			}
			while (top > 0 || right < lastColumn)
			{
				if (!HasContent(Math.Max(top - 1, 0), Math.Min(right + 1, lastColumn)))
				{
					break;
				}
				if (top > 0)
				{
					top--;
				}
				if (right < lastColumn)
				{
					right++;
				}
			}
			while (bottom < SpreadsheetLimits.MaxRowIndex || left > 0)
			{
				if (!HasContent(Math.Min(bottom + 1, SpreadsheetLimits.MaxRowIndex), Math.Max(left - 1, 0)))
				{
					break;
				}
				if (bottom < SpreadsheetLimits.MaxRowIndex)
				{
					bottom++;
				}
				if (left > 0)
				{
					left--;
				}
			}
			if (top > 0 && ContainsInRange(top - 1, left, top - 1, right))
			{
				top--;
			}
			if (bottom < SpreadsheetLimits.MaxRowIndex && ContainsInRange(bottom + 1, left, bottom + 1, right))
			{
				bottom++;
			}
			if (left > 0 && ContainsInRange(top, left - 1, bottom, left - 1))
			{
				left--;
			}
			if (right < lastColumn && ContainsInRange(top, right + 1, bottom, right + 1))
			{
				right++;
			}
			// The minus-one and plus-one margins mean a merged area directly next to the bounds
			// also counts.
			for (int i = 0; i < mergedAreaCount; i++)
			{
				CellRange merged = struct96_0[i];
				if (merged.Top() - 1 <= bottom && merged.Bottom() + 1 >= top && merged.FirstColumn() - 1 <= right && merged.LastColumn() + 1 >= left && HasContent(merged.Top(), merged.FirstColumn()))
				{
					if (merged.Top() < top)
					{
						top = merged.Top();
					}
					if (merged.Bottom() > bottom)
					{
						bottom = merged.Bottom();
					}
					if (merged.FirstColumn() < left)
					{
						left = merged.FirstColumn();
					}
					if (merged.LastColumn() > right)
					{
						right = merged.LastColumn();
					}
				}
			}
			// The outer loop repeats with the new bounds until one pass changes nothing.
			if (area.MatchesBounds(top, left, bottom, right))
			{
				break;
			}
			area.SetBounds(top, left, bottom, right);
		}
		while (true)
		{
			CellRange previous = area;
			for (int i = 0; i < mergedAreaCount; i++)
			{
				if (area.OverlapsRange(struct96_0[i]))
				{
					area.GrowToInclude(struct96_0[i]);
				}
			}
			if (area.IsSameRange(previous))
			{
				break;
			}
		}
	}

	/// <summary>
	/// Grows area by every merged area that overlaps it, repeating until the bounds stop changing.
	/// It returns true if area was changed. Bounds grown during a pass are used for the later
	/// entries in that same pass.
	/// </summary>
	private bool UnionMergedArea(ref CellRange area)
	{
		bool result = false;
		int count = mergedAreaCount;
		if (count != 0)
		{
			int top = area.Top();
			int left = area.FirstColumn();
			int bottom = area.Bottom();
			int right = area.LastColumn();
			while (true)
			{
				for (int i = 0; i < count; i++)
				{
					if (struct96_0[i].Overlaps(top, left, bottom, right))
					{
						CellRange merged = struct96_0[i];
						if (merged.Top() < top)
						{
							top = merged.Top();
						}
						if (merged.Bottom() > bottom)
						{
							bottom = merged.Bottom();
						}
						if (merged.FirstColumn() < left)
						{
							left = merged.FirstColumn();
						}
						if (merged.LastColumn() > right)
						{
							right = merged.LastColumn();
						}
					}
				}
				if (area.MatchesBounds(top, left, bottom, right))
				{
					break;
				}
				area = new CellRange(top, left, bottom, right);
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// Selects rowFlagMap when rows is true and columnFlagMap otherwise, then searches forward with
	/// FindNextRunWithSize.
	/// </summary>
	internal int FindNextRunIndex(int index, int last, int level, bool matchLevel, bool rows)
	{
		RangeMap2 map = ((!rows) ? columnFlagMap : rowFlagMap);
		return FindNextRunWithSize(ref map, index, last, level, matchLevel);
	}

	/// <summary>
	/// Searches rowFlagMap backward from index down to first.
	/// </summary>
	internal bool TryFindNextRowRun(int index, int first, ref int runStart, ref int runEnd)
	{
		return SearchRunBackward(ref rowFlagMap, index, first, ref runStart, ref runEnd);
	}

	/// <summary>
	/// Searches columnFlagMap backward from index down to first.
	/// </summary>
	internal bool TryFindPreviousRowRun(int index, int first, ref int runStart, ref int runEnd)
	{
		return SearchRunBackward(ref columnFlagMap, index, first, ref runStart, ref runEnd);
	}

	/// <summary>
	/// Steps back one run at a time until a run without bit 8 is found. runStart is clamped to
	/// first, and runEnd is the index where the visible run was found. For example, with rows 6 to
	/// 10 hidden and rows 3 to 5 visible, starting at 10 gives runStart 3, runEnd 5 and true.
	/// </summary>
	private bool SearchRunBackward(ref RangeMap2 map, int index, int first, ref int runStart, ref int runEnd)
	{
		while (index >= first)
		{
			int start;
			int end;
			int flags;
			map.GetRangeAt(index, out start, out end, out flags);
			runStart = Math.Max(first, start);
			runEnd = index;
			if ((flags & 8) == 0)
			{
				return true;
			}
			index = runStart - 1;
		}
		return false;
	}

	/// <summary>
	/// Searches rowFlagMap forward from index + 1 and returns the start of the first run without
	/// bit 8, or int.MaxValue when none exists up to last.
	/// </summary>
	internal int FindNextVisibleColumn(int index, int last)
	{
		int runEnd = 0;
		if (!TryFindNextRowRunForward(index + 1, last, ref index, ref runEnd))
		{
			return int.MaxValue;
		}
		return index;
	}

	/// <summary>
	/// Searches rowFlagMap backward from index - 1 and returns the nearest index without bit 8, or
	/// int.MinValue when none exists down to first.
	/// </summary>
	internal int FindPreviousVisibleColumn(int index, int first)
	{
		int runStart = 0;
		if (!TryFindNextRowRun(index - 1, first, ref runStart, ref index))
		{
			return int.MinValue;
		}
		return index;
	}

	/// <summary>
	/// Searches columnFlagMap forward from index + 1 and returns the first index without bit 8, or
	/// int.MaxValue when there is none.
	/// </summary>
	internal int FindNextVisibleRow(int index, int last)
	{
		int runEnd = 0;
		if (!TryFindNextColumnRun(index + 1, last, ref index, ref runEnd))
		{
			return int.MaxValue;
		}
		return index;
	}

	/// <summary>
	/// Searches columnFlagMap backward from index - 1 and returns the nearest index without bit 8,
	/// or int.MinValue when there is none.
	/// </summary>
	internal int FindPreviousVisibleRow(int index, int first)
	{
		int runStart = 0;
		if (!TryFindPreviousRowRun(index - 1, first, ref runStart, ref index))
		{
			return int.MinValue;
		}
		return index;
	}

	internal bool TryFindNextRowRunForward(int index, int last, ref int runStart, ref int runEnd)
	{
		return SearchRunForward(ref rowFlagMap, index, last, ref runStart, ref runEnd);
	}

	internal bool TryFindNextColumnRun(int index, int last, ref int runStart, ref int runEnd)
	{
		return SearchRunForward(ref columnFlagMap, index, last, ref runStart, ref runEnd);
	}

	/// <summary>
	/// runStart is the index where the search landed, not the run's own start, and runEnd is
	/// clamped to last.
	/// </summary>
	private bool SearchRunForward(ref RangeMap2 map, int index, int last, ref int runStart, ref int runEnd)
	{
		while (index <= last)
		{
			int start;
			int end;
			int flags;
			map.GetRangeAt(index, out start, out end, out flags);
			runStart = index;
			runEnd = Math.Min(last, end);
			if ((flags & 8) == 0)
			{
				return true;
			}
			index = runEnd + 1;
		}
		return false;
	}

	internal int CountVisibleRows(int first, int last)
	{
		return CountVisibleRunLength(ref rowFlagMap, first, last);
	}

	/// <summary>
	/// Counts indexes without bit 8 from first to last, run by run. For example, 0 to 9 with 3 to 5
	/// hidden gives 7. An empty range (first after last) gives 0.
	/// </summary>
	private int CountVisibleRunLength(ref RangeMap2 map, int first, int last)
	{
		int count = 0;
		while (first <= last)
		{
			int start;
			int end;
			int flags;
			map.GetRangeAt(first, out start, out end, out flags);
			if (end > last)
			{
				end = last;
			}
			if ((flags & 8) == 0)
			{
				count += end - first + 1;
			}
			first = end + 1;
		}
		return count;
	}

	/// <summary>
	/// Moves forward or backward, as forward says, over runs whose level is at least level. It
	/// returns the first index with a lower level, which can be -1 or map.Length() + 1 when the
	/// runs reach the map's end. Level 0 returns int.MinValue.
	/// </summary>
	private int FindRunEdgeBackward(ref RangeMap2 map, int index, int level, bool forward)
	{
		if (level != 0)
		{
			int start;
			int end;
			int value;
			if (forward)
			{
				while (index <= map.Length())
				{
					map.GetRangeAt(index, out start, out end, out value);
					if ((value & 7) < level)
					{
						break;
					}
					index = end + 1;
				}
			}
			else
			{
				while (index >= 0)
				{
					map.GetRangeAt(index, out start, out end, out value);
					if ((value & 7) < level)
					{
						break;
					}
					index = start - 1;
				}
			}
			return index;
		}
		return int.MinValue;
	}

	/// <summary>
	/// Finds the summary index for the group at index. When summaryBelow is true, the group's first
	/// index counts if the entry before it has a higher level. Otherwise the search moves forward
	/// past the group. The other case is the mirror image. For a level-0 run without such a
	/// neighbour, the result is int.MinValue.
	/// </summary>
	private int GetRunEdge(ref RangeMap2 map, int index, bool summaryBelow)
	{
		int start;
		int end;
		int value;
		map.GetRangeAt(index, out start, out end, out value);
		int level = value & 7;
		if (summaryBelow)
		{
			if (index != 0 && index == start && (map.GetValue(index - 1) & 7) > level)
			{
				return index;
			}
			return FindRunEdgeBackward(ref map, end + 1, level, true);
		}
		if (index < map.Length() && index == end && (map.GetValue(index + 1) & 7) > level)
		{
			return index;
		}
		return FindRunEdgeBackward(ref map, start - 1, level, false);
	}

	private bool IsRunBoundaryClear(ref RangeMap2 map, int index, bool summaryBelow)
	{
		// An edge outside the map, including int.MinValue, counts as clear. Otherwise the result
		// depends on CollapsedFlag at the edge.
		index = GetRunEdge(ref map, index, summaryBelow);
		if (index >= 0 && index <= map.Length())
		{
			return (map.GetValue(index) & CollapsedFlag) == 0;
		}
		return true;
	}

	/// <summary>
	/// Sets or clears bit 8 on every run at exactly level, moving in the given direction. It
	/// recurses into deeper runs and stops at the first run with a lower level, returning that
	/// run's near boundary so the caller continues from there. changed notes whether any run at
	/// this level changed its visibility.
	/// </summary>
	private int ApplyDetailFlagRange(ref RangeMap2 map, int index, int level, bool backward, bool show)
	{
		bool collapsed = !show;
		bool changed = false;
		while (true)
		{
			int start;
			int end;
			int value;
			map.GetRangeAt(index, out start, out end, out value);
			int runLevel = value & 7;
			if (runLevel == level)
			{
				if (((value & 8) == 0) != show)
				{
					changed = true;
				}
				map.MaskRange(start, end, 8, !show);
				index = (backward ? (start - 1) : (end + 1));
				collapsed = (value & CollapsedFlag) != 0;
			}
			else
			{
				if (runLevel < level)
				{
					if (backward)
					{
						return end;
					}
					return start;
				}
				// Deeper runs are shown only if the last run at this level was not collapsed, so a
				// collapsed subgroup stays hidden when its parent is shown.
				index = ApplyDetailFlagRange(ref map, index, level + 1, backward, !collapsed && show);
			}
			if (index < 0 || index > map.Length())
			{
				break;
			}
		}
		// Visibility is refreshed only when something changed and IsFullColumnRange accepts the
		// map.
		if (changed && IsFullColumnRange(ref map))
		{
			RefreshVisibility();
		}
		return index;
	}

	/// <summary>
	/// Marks or clears CollapsedFlag on the group's summary index, then shows or hides the detail
	/// next to it one level deeper. It throws when GetRunEdge finds no group. When the edge is
	/// outside the map, value stays 0, so detail level 1 is used.
	/// </summary>
	private void SetDetailHidden(ref RangeMap2 map, int index, bool summaryBelow, bool show)
	{
		int edge = GetRunEdge(ref map, index, summaryBelow);
		if (edge == int.MinValue)
		{
			throw new InvalidOperationException("No detail to show or hide.");
		}
		int value = 0;
		if (edge >= 0 && edge <= map.Length())
		{
			value = map.GetValue(edge);
			if (show)
			{
				value &= ~CollapsedFlag;
			}
			else
			{
				value |= CollapsedFlag;
			}
			map.SetValue(edge, value);
		}
		// With summaryBelow true, the detail lies before the edge and is walked backward.
		// Otherwise it lies after the edge and is walked forward.
		ApplyDetailFlagRange(ref map, summaryBelow ? (edge - 1) : (edge + 1), (value & 7) + 1, summaryBelow, show);
	}

	/// <summary>
	/// Searches forward from the index after index, skipping whole runs, where each run's size is
	/// its level plus one. With matchLevel it returns the first index whose size equals level.
	/// Without it, it returns the first index whose size differs. It returns -1 after last. For
	/// example, runs 0 to 4 of level 0 and 5 to 9 of level 1, with level 2 and matchLevel, starting
	/// at 0, give 5.
	/// </summary>
	internal int FindNextRunWithSize(ref RangeMap2 map, int index, int last, int level, bool matchLevel)
	{
		while (true)
		{
			index++;
			if (index > last)
			{
				break;
			}
			int start;
			int end;
			int value;
			map.GetRangeAt(index, out start, out end, out value);
			int runLevel = (value & 7) + 1;
			if (matchLevel)
			{
				if (runLevel != level)
				{
					index = end;
					continue;
				}
				return index;
			}
			if (runLevel != level)
			{
				return index;
			}
			index = end;
		}
		return -1;
	}

	/// <summary>
	/// Selects rowFlagMap when rows is true and columnFlagMap otherwise, then searches backward
	/// toward first.
	/// </summary>
	internal int FindNextDetailSize(int index, int first, int level, bool matchLevel, bool rows)
	{
		RangeMap2 map = ((!rows) ? columnFlagMap : rowFlagMap);
		return FindPreviousDetailSize(ref map, index, first, level, matchLevel);
	}

	/// <summary>
	/// Mirror of FindNextRunWithSize. It steps back to each run's start and returns -1 when it
	/// passes first.
	/// </summary>
	internal int FindPreviousDetailSize(ref RangeMap2 map, int index, int first, int level, bool matchLevel)
	{
		while (true)
		{
			index--;
			if (index < first)
			{
				break;
			}
			int start;
			int end;
			int value;
			map.GetRangeAt(index, out start, out end, out value);
			int runLevel = (value & 7) + 1;
			if (matchLevel)
			{
				if (runLevel != level)
				{
					index = start;
					continue;
				}
				return index;
			}
			if (runLevel != level)
			{
				return index;
			}
			index = start;
		}
		return -1;
	}

	/// <summary>
	/// Uses the first merged area containing the cell. With no match, both bounds are the column
	/// itself.
	/// </summary>
	private void GetMergedRangeBounds(int row, int column, out int firstColumn, out int lastColumn)
	{
		int i;
		for (i = 0; i < mergedAreaCount && !struct96_0[i].ContainsCell(row, column); i++)
		{
		}
		if (i >= mergedAreaCount)
		{
			firstColumn = (lastColumn = column);
		}
		else
		{
			firstColumn = struct96_0[i].FirstColumn();
			lastColumn = struct96_0[i].LastColumn();
		}
	}

	/// <summary>
	/// Returns false for an empty store. Otherwise it sets lastIndex to the store's last index and
	/// value to FirstRunStart().
	/// </summary>
	private static bool TryGetLastColumnInfo(RunStore store, ref int value, ref int lastIndex)
	{
		int last = store.Length() - 1;
		if (last >= 0)
		{
			lastIndex = last;
			value = store.FirstRunStart();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Jumps ahead within the flag run to the end given by store.FindRunEnd, but never past runEnd.
	/// Backward steps mirror this with FindRunStart and runStart.
	/// </summary>
	private int ClampRowToMerged(int row, int step, int runStart, int runEnd, RunStore store)
	{
		if (step > 0)
		{
			if (row < runEnd)
			{
				row = Math.Min(runEnd, store.FindRunEnd(row));
			}
		}
		else if (row > runStart)
		{
			row = Math.Max(runStart, store.FindRunStart(row));
		}
		return row;
	}

	/// <summary>
	/// Only moves columns past lastColumn, which have no store and so no content. For example, with
	/// lastColumn 9, a run of 12 to 40 and a forward step from 12 lands on 40. Backward steps stop
	/// at lastColumn + 1 at the lowest.
	/// </summary>
	private int ClampColumnToMerged(int column, int step, int runStart, int runEnd, int lastColumn)
	{
		if (step > 0)
		{
			if (column < runEnd && column > lastColumn)
			{
				column = runEnd;
			}
		}
		else if (column > runStart && column > lastColumn)
		{
			column = Math.Max(runStart, lastColumn + 1);
		}
		return column;
	}

	/// <summary>
	/// Steps from column in the step direction over visible columns. If the start and the first
	/// step have content, it moves to the last content cell before a gap. If the start is empty, or
	/// the first step is empty, it moves to the next cell with content, or to the last visible
	/// column reached. Hidden columns are skipped without changing result.
	/// </summary>
	private int FindNextVisibleColumnFrom(int row, int column, int step)
	{
		bool startHasContent = HasContent(row, column);
		bool first = true;
		int result = column;
		int lastColumn = columnStores.Length - 1;
		while (true)
		{
			int next = column + step;
			if (next < 0)
			{
				break;
			}
			if (next > SpreadsheetLimits.MaxColumnIndex)
			{
				break;
			}
			int start;
			int end;
			int flags;
			columnFlagMap.GetRangeAt(next, out start, out end, out flags);
			if ((flags & 8) == 0)
			{
				if (HasContent(row, next))
				{
					if (!startHasContent)
					{
						result = next;
						break;
					}
				}
				else
				{
					// An empty first step switches to searching for content. Any later empty cell
					// ends a run of content.
					if (startHasContent)
					{
						if (!first)
						{
							break;
						}
						startHasContent = false;
					}
					next = ClampColumnToMerged(next, step, start, end, lastColumn);
				}
				result = next;
				first = false;
			}
			else
			{
				next = ClampColumnToMerged(next, step, start, end, lastColumn);
			}
			column = next;
		}
		return result;
	}

	/// <summary>
	/// Adds up the pixel widths of visible columns stepped over, including the content column
	/// itself. It returns the first column with content in row before width passes maxWidth.
	/// Otherwise it returns the starting column. width holds the total either way.
	/// </summary>
	internal int ComputeColumnShift(ViewMetrics metrics, int row, int column, int step, int maxWidth, out int width)
	{
		width = 0;
		int result = column;
		int lastColumn = columnStores.Length - 1;
		while (true)
		{
			int next = column + step;
			if (next >= 0)
			{
				if (next > SpreadsheetLimits.MaxColumnIndex)
				{
					break;
				}
				int start;
				int end;
				int flags;
				columnFlagMap.GetRangeAt(next, out start, out end, out flags);
				if ((flags & 8) == 0)
				{
					width += metrics.ToPixelsInt(columnWidths.GetValue(next));
					if (HasContent(row, next))
					{
						result = next;
						break;
					}
					// When the clamp jumps over columns without stores, column is moved back one
					// step so the next loop lands on the jump target. The widths of the columns
					// between are added through SumColumnWidthPixelsInRange.
					column = ClampColumnToMerged(next, step, start, end, lastColumn);
					if (column != next)
					{
						column -= step;
					}
					if (column != next && column > 0 && column < SpreadsheetLimits.MaxColumnIndex)
					{
						int from;
						int to;
						if (step > 0)
						{
							from = next + step;
							to = column;
						}
						else
						{
							from = column;
							to = next + step;
						}
						width += SumColumnWidthPixelsInRange(metrics, from, to);
					}
					if (width > maxWidth)
					{
						break;
					}
				}
				else
				{
					// A hidden run is crossed in one step by moving to its far end in the
					// direction of travel.
					column = ((step <= 0) ? start : end);
				}
				continue;
			}
			break;
		}
		return result;
	}

	/// <summary>
	/// Row version of FindNextVisibleColumnFrom, using the column's RunStore to test content.
	/// Unlike the column version, it also applies ClampRowToMerged after a step that lands on
	/// content.
	/// </summary>
	private int FindNextVisibleRowFrom(int row, int column, int step)
	{
		RunStore store = GetColumnRuns(column);
		bool startHasContent = store.IsWithinSegment(row);
		bool first = true;
		int result = row;
		while (true)
		{
			int next = row + step;
			if (next < 0)
			{
				break;
			}
			if (next > SpreadsheetLimits.MaxRowIndex)
			{
				break;
			}
			int start;
			int end;
			int flags;
			rowFlagMap.GetRangeAt(next, out start, out end, out flags);
			if ((flags & 8) == 0)
			{
				if (store.IsWithinSegment(next))
				{
					if (!startHasContent)
					{
						result = next;
						break;
					}
				}
				else if (startHasContent)
				{
					if (!first)
					{
						break;
					}
					startHasContent = false;
				}
				next = ClampRowToMerged(next, step, start, end, store);
				result = next;
				first = false;
			}
			else
			{
				next = ClampRowToMerged(next, step, start, end, store);
			}
			row = next;
		}
		return result;
	}

	internal CellFormat GetCellFormat(int row, int column)
	{
		// Returns the Font() value of the cell's format, which AutoFitRows also compares by
		// reference.
		return GetCellAt(row, column).Font();
	}

	/// <summary>
	/// Returns the formatted display text, or the empty buffer's text when TryGetDisplayText finds
	/// no value.
	/// </summary>
	internal string GetCellText(int row, int column)
	{
		CharBuffer text;
		TryGetDisplayText(row, column, out text);
		return text.ToString();
	}

	/// <summary>
	/// Pushes a result level, fills it from the cell and formats it with the cell's number format
	/// into workbookSet.renderState. The level is popped before returning.
	/// </summary>
	internal bool TryGetDisplayText(int row, int column, out CharBuffer text)
	{
		CalcEngine engine = GetCalcEngine();
		engine.Context.StateRef.PushLevel();
		FormulaNodes.ResultSink sink = engine.Context.StateRef.CurrentNode2();
		bool result = TryGetCellValue(row, column, sink, true);
		if (result)
		{
			GetCellAt(row, column).NumberFormat().FormatValue(parentWorkbook, sink, ref workbookSet.renderState, 10, OutlineSettings.DisplayZeros);
			text = workbookSet.renderState.GetText();
		}
		else
		{
			text = CharBuffer.Empty;
		}
		engine.Context.StateRef.PopLevel();
		return result;
	}

	/// <summary>
	/// Joins the formatted cell texts with a tab between columns and CRLF between rows, with no
	/// trailing separator. For example, a 2 by 2 range gives "a\tb\r\nc\td". The loops run at least
	/// once, so the first cell is always visited.
	/// </summary>
	internal string GetRangeText(int firstRow, int firstColumn, int lastRow, int lastColumn)
	{
		StringBuilder stringBuilder = new StringBuilder();
		CalcEngine engine = GetCalcEngine();
		engine.Context.StateRef.PushLevel();
		try
		{
			FormulaNodes.ResultSink sink = engine.Context.StateRef.CurrentNode2();
			int row = firstRow;
			while (true)
			{
				int column = firstColumn;
				while (true)
				{
					GetColumnRuns(column).VisitCell(row, sink, true);
					// When method_3 reports true, no text is added for the cell, but its
					// separators are still added.
					if (!sink.method_3())
					{
						GetCellAt(row, column).NumberFormat().FormatValue(parentWorkbook, sink, ref workbookSet.renderState, 10, OutlineSettings.DisplayZeros);
						workbookSet.renderState.GetText().method_67(stringBuilder);
					}
					if (++column > lastColumn)
					{
						break;
					}
					stringBuilder.Append("\t");
				}
				if (++row > lastRow)
				{
					break;
				}
				stringBuilder.Append("\r\n");
			}
			return stringBuilder.ToString();
		}
		finally
		{
			engine.Context.StateRef.PopLevel();
		}
	}

	/// <summary>
	/// Resets the shared scratch buffer, writes the cell's reference into it, and returns "" when
	/// method_15 reports 0.
	/// </summary>
	internal string GetFormulaAddress(int row, int column, SpreadsheetGear.ReferenceStyle style)
	{
		workbookSet.scratchBuffer.method_16(0);
		GetColumnRuns(column).FormatReference(ref workbookSet.calcEngine.Context.StateRef, row, ref workbookSet.scratchBuffer, style, false);
		if (workbookSet.scratchBuffer.method_15() == 0)
		{
			return "";
		}
		return workbookSet.scratchBuffer.ToString();
	}

	/// <summary>
	/// Copies sheetName into text.
	/// </summary>
	internal void CopyEmptyText(ref CharBuffer text)
	{
		text.Assign(ref sheetName);
	}
}
