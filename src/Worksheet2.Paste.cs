/*
 * Copies a rectangular block of cells from a source worksheet into this one, repeating the source
 * when the target is larger and optionally transposing it. PasteRangeFrom turns its boolean
 * options into PasteFlags and hands off to PasteRangeCore, which may split the source into row
 * runs through PasteSegmented. PasteRangeCore then copies side data chosen by the flags
 * (conditional formats, merged-area entries, data validations, Hyperlinks2 entries, shapes),
 * whole-row and whole-column layout, and finally the cells. Cell contents and styles go either
 * through the bulk CopyFormulas and ApplyCellStyles helpers or through a per-cell loop that also
 * handles skip-blanks, keep-borders, number-format-only pastes and arithmetic paste operations.
 * ApplyBorderEdges and CopyRangeFrom are separate helpers that rewrite borders and conditional
 * formats over a range.
 */
using System;

internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, SpreadsheetGear.IPrintable, SpreadsheetGear.IWorksheet, SpreadsheetGear.ISheet, SpreadsheetGear.Advanced.Cells.IValues, ITabStyle, SpreadsheetGear.ITab
{
	/// <summary>
	/// Pastes the source one row run at a time. Each run found by TryFindNextRowRunForward goes to
	/// PasteRangeCore as its own block, and the runs are laid end to end in the target with no
	/// gaps. When the runs are used up, the search wraps back to sourceFirstRow, so they repeat
	/// until the target is filled.
	/// </summary>
	internal void PasteSegmented(Worksheet2 source, int sourceFirstRow, int sourceFirstColumn, int sourceLastRow, int sourceLastColumn, int targetFirstRow, int targetFirstColumn, int targetLastRow, int targetLastColumn, PasteFlags flags, SpreadsheetGear.PasteOperation operation, ref CalcRequest calcRequest)
	{
		// PasteRangeCore only splits a paste while source.IsRecalcPending is true, so clearing it
		// here keeps the per-run calls below from splitting again. The finally block sets it back
		// to true, the value it had when PasteRangeCore called this.
		source.IsRecalcPending = false;
		try
		{
			int runStart = 0;
			// Starting one row before the block makes the first search begin at sourceFirstRow.
			int runEnd = sourceFirstRow - 1;
			// In a transposed paste each source row run becomes a run of target columns; otherwise
			// it becomes a run of target rows.
			if ((flags & PasteFlags.Feature6) != 0)
			{
				while (targetFirstColumn <= targetLastColumn)
				{
					// When no run is left before sourceLastRow, the search restarts from the top
					// of the source block, so the runs tile the target.
					if (!source.TryFindNextRowRunForward(runEnd + 1, sourceLastRow, ref runStart, ref runEnd))
					{
						source.TryFindNextRowRunForward(sourceFirstRow, sourceLastRow, ref runStart, ref runEnd);
					}
					// Example: a run over source rows 5..7 placed at target column 20 fills
					// columns 20..22.
					int lastColumn = targetFirstColumn + (runEnd - runStart);
					if (lastColumn > targetLastColumn)
					{
						lastColumn = targetLastColumn;
						runEnd = runStart + (targetLastColumn - targetFirstColumn);
					}
					PasteRangeCore(source, runStart, sourceFirstColumn, runEnd, sourceLastColumn, targetFirstRow, targetFirstColumn, targetLastRow, lastColumn, flags, operation, ref calcRequest);
					targetFirstColumn = lastColumn + 1;
				}
			}
			else
			{
				while (targetFirstRow <= targetLastRow)
				{
					if (!source.TryFindNextRowRunForward(runEnd + 1, sourceLastRow, ref runStart, ref runEnd))
					{
						source.TryFindNextRowRunForward(sourceFirstRow, sourceLastRow, ref runStart, ref runEnd);
					}
					// Example: source run rows 5..7 with targetFirstRow 20 gives target rows
					// 20..22. If targetLastRow is 21, lastRow becomes 21 and runEnd is pulled back
					// to 6, so source and target stay the same length.
					int lastRow = targetFirstRow + (runEnd - runStart);
					if (lastRow > targetLastRow)
					{
						lastRow = targetLastRow;
						runEnd = runStart + (targetLastRow - targetFirstRow);
					}
					PasteRangeCore(source, runStart, sourceFirstColumn, runEnd, sourceLastColumn, targetFirstRow, targetFirstColumn, lastRow, targetLastColumn, flags, operation, ref calcRequest);
					// The next run starts right after this one, whatever gap separated the runs in
					// the source.
					targetFirstRow = lastRow + 1;
				}
			}
		}
		finally
		{
			source.IsRecalcPending = true;
		}
	}

	/// <summary>
	/// Packs each boolean option into one PasteFlags bit, formats as Feature0 through
	/// excludeConditionalFormats as Feature12 in parameter order, and runs PasteRangeCore over the
	/// full ranges.
	/// </summary>
	internal void PasteRangeFrom(Worksheet2 source, int sourceFirstRow, int sourceFirstColumn, int sourceLastRow, int sourceLastColumn, int targetFirstRow, int targetFirstColumn, int targetLastRow, int targetLastColumn, bool formats, bool numberFormats, bool keepBorders, bool adjustReferences, bool contents, bool skipBlanks, bool transpose, SpreadsheetGear.PasteOperation operation, bool isCut, ref CalcRequest calcRequest, bool contextOption, bool validations, bool shapes, bool excludeMergedAreas, bool excludeConditionalFormats)
	{
		PasteFlags pasteFlags = 0;
		if (formats)
		{
			pasteFlags |= PasteFlags.Feature0;
		}
		if (numberFormats)
		{
			pasteFlags |= PasteFlags.Feature1;
		}
		if (keepBorders)
		{
			pasteFlags |= PasteFlags.Feature2;
		}
		if (adjustReferences)
		{
			pasteFlags |= PasteFlags.Feature3;
		}
		if (contents)
		{
			pasteFlags |= PasteFlags.Feature4;
		}
		if (skipBlanks)
		{
			pasteFlags |= PasteFlags.Feature5;
		}
		if (transpose)
		{
			pasteFlags |= PasteFlags.Feature6;
		}
		if (isCut)
		{
			pasteFlags |= PasteFlags.Feature7;
		}
		if (contextOption)
		{
			pasteFlags |= PasteFlags.Feature8;
		}
		if (validations)
		{
			pasteFlags |= PasteFlags.Feature9;
		}
		if (shapes)
		{
			pasteFlags |= PasteFlags.Feature10;
		}
		if (excludeMergedAreas)
		{
			pasteFlags |= PasteFlags.Feature11;
		}
		if (excludeConditionalFormats)
		{
			pasteFlags |= PasteFlags.Feature12;
		}
		PasteRangeCore(source, sourceFirstRow, sourceFirstColumn, sourceLastRow, sourceLastColumn, targetFirstRow, targetFirstColumn, targetLastRow, targetLastColumn, pasteFlags, operation, ref calcRequest);
	}

	/// <summary>
	/// Bulk-copies cell contents column by column and returns true if any CopyRangeTo call returned
	/// true. Source columns cycle when the target is wider, and CopyRangeTo receives both row
	/// counts so a shorter source can repeat down the target.
	/// </summary>
	internal bool CopyFormulas(Worksheet2 source, int sourceFirstRow, int sourceFirstColumn, int sourceLastRow, int sourceLastColumn, int targetFirstRow, int targetFirstColumn, int targetLastRow, int targetLastColumn, bool adjustReferences, FormulaNodes.ChartEventArgs context)
	{
		bool result = false;
		// The trimming below is only done when source and target have the same width, so that
		// source and target columns pair one to one.
		if (sourceLastColumn - sourceFirstColumn == targetLastColumn - targetFirstColumn)
		{
			// Columns past both sheets' columnStores arrays hold nothing in the source and need
			// nothing in the target, so the common overhang is dropped from both ranges. Example:
			// source columns 0..9 with 6 stores and target 10..19 with 12 stores give min(4, 8) =
			// 4, leaving source 0..5 and target 10..15.
			int excess = Math.Min(sourceLastColumn + 1 - source.columnStores.Length, targetLastColumn + 1 - this.columnStores.Length);
			if (excess > 0)
			{
				sourceLastColumn -= excess;
				targetLastColumn -= excess;
			}
			int lastNeeded = targetLastColumn;
			// Target columns paired with source columns that have no store are left out of the
			// preallocation. The overhang is capped at the source width.
			excess = Math.Min(sourceLastColumn - sourceFirstColumn + 1, sourceLastColumn + 1 - source.columnStores.Length);
			if (excess > 0)
			{
				lastNeeded -= excess;
			}
			if (lastNeeded >= targetFirstColumn)
			{
				// Allocates the target column stores up to lastNeeded in one call, before the loop
				// touches them.
				this.EnsureRowBlocks(lastNeeded);
			}
		}
		int sourceColumn = sourceFirstColumn;
		for (int targetColumn = targetFirstColumn; targetColumn <= targetLastColumn; targetColumn++)
		{
			RunStore sourceStore = source.GetColumnRuns(sourceColumn);
			// A column whose source store has a run within the rows is copied. Otherwise an
			// existing target store gets SplitAt over the target rows, and a target column with no
			// store is left as it is.
			if (sourceStore.HasContiguousRun(sourceFirstRow, sourceLastRow))
			{
				RunStore targetStore = this.EnsureRowBlocks(targetColumn)[targetColumn];
				result |= targetStore.CopyRangeTo(sourceStore, sourceFirstRow, targetFirstRow, targetLastRow - targetFirstRow + 1, sourceLastRow - sourceFirstRow + 1, true, adjustReferences, context, true, true, true);
			}
			else if (targetColumn < this.columnStores.Length)
			{
				this.columnStores[targetColumn].SplitAt(targetFirstRow, targetLastRow - targetFirstRow + 1, true);
			}
			// Wrapping to the first source column makes a narrower source repeat across the
			// target.
			if (++sourceColumn > sourceLastColumn)
			{
				sourceColumn = sourceFirstColumn;
			}
		}
		return result;
	}

	/// <summary>
	/// Copies cell formats from the source block to the target block, repeating the source in both
	/// directions, without touching contents. It writes runs of rows with one SetCellStyleRange
	/// call rather than cell by cell, and it can skip whole columns that need no explicit style.
	/// </summary>
	internal void ApplyCellStyles(Worksheet2 source, int sourceFirstRow, int sourceFirstColumn, int sourceLastRow, int sourceLastColumn, int targetFirstRow, int targetFirstColumn, int targetLastRow, int targetLastColumn)
	{
		// The last source format is cached so formats are resolved once per change. Every resolved
		// format gets method_17, and it gets Drop when it is replaced or when the method
		// ends.
		CellFormat2 lastSourceFormat = null;
		CellFormat2 currentFormat = null;
		CellFormat2 cellFormat = null;
		// Fetched once. When it is null, unlocked source formats are used unchanged.
		CellFormat2.ItemThetaRecord formatTable = this.parentWorkbook.method_70();
		int targetColumnCount = targetLastColumn - targetFirstColumn + 1;
		int targetRowCount = targetLastRow - targetFirstRow + 1;
		int sourceRowCount = sourceLastRow - sourceFirstRow + 1;
		int sourceColumnCount = sourceLastColumn - sourceFirstColumn + 1;
		for (int i = 0; i < targetColumnCount; i++)
		{
			int targetColumn = targetFirstColumn + i;
			// Modulo wrapping tiles the source: a 3-column source over a 7-column target reads
			// source columns 0, 1, 2, 0, 1, 2, 0 of the block.
			int sourceColumn = sourceFirstColumn + i % sourceColumnCount;
			for (int j = 0; j < targetRowCount; j++)
			{
				int targetRow = targetFirstRow + j;
				int sourceRow = sourceFirstRow + j % sourceRowCount;
				CellFormat2 sourceFormat = source.GetCellAt(sourceRow, sourceColumn);
				if (lastSourceFormat != sourceFormat)
				{
					lastSourceFormat = sourceFormat;
					CellFormat2 resolved;
					// On a protected target, a locked source format goes through GetOrAddStyle
					// instead of being reused.
					if (this.IsProtected && sourceFormat.Locked())
					{
						resolved = this.parentWorkbook.method_70().GetOrAddStyle(sourceFormat);
					}
					else if (formatTable == null)
					{
						resolved = sourceFormat;
					}
					else
					{
						resolved = formatTable.EnsureOwned(sourceFormat);
					}
					resolved.method_17();
					if (currentFormat != null)
					{
						currentFormat.Drop();
					}
					currentFormat = resolved;
				}
				cellFormat = currentFormat;
				// A format equal to the row's default, or to the column's default when the row has
				// none, is stored as null so the cell inherits it.
				CellFormat2 defaultFormat = this.rowFormatMap.method_1(targetRow);
				if (defaultFormat == null)
				{
					defaultFormat = this.columnFormatMap.method_1(targetColumn);
				}
				if (cellFormat == defaultFormat)
				{
					cellFormat = null;
				}
				int span;
				// With a single source row every target row repeats the same format, so the run
				// can extend to the target's next format boundary, clipped to the rows left.
				if (sourceRowCount == 1)
				{
					int targetBoundary = targetRow;
					this.FindNearestBoundary(ref targetBoundary, targetColumn);
					span = targetBoundary - targetRow;
					if (span > targetRowCount - j)
					{
						span = targetRowCount - j;
					}
				}
				else
				{
					// Otherwise the run stops at the end of this pass through the source rows, at
					// the nearest boundary in either sheet, or at the end of the target. Example:
					// source rows 10..12 at sourceRow 10, with source boundary 12 and target
					// boundary 30, give span min(3, 2) = 2.
					span = sourceLastRow - sourceRow + 1;
					int sourceBoundary = sourceRow;
					source.FindNearestBoundary(ref sourceBoundary, sourceColumn);
					int targetBoundary = targetRow;
					this.FindNearestBoundary(ref targetBoundary, targetColumn);
					int boundarySpan = Math.Min(sourceBoundary - sourceRow, targetBoundary - targetRow);
					if (boundarySpan > targetRowCount - j)
					{
						boundarySpan = targetRowCount - j;
					}
					if (boundarySpan < span)
					{
						span = boundarySpan;
					}
				}
				this.SetCellStyleRange(targetRow, targetColumn, targetRow + span - 1, cellFormat);
				// Skips the rows just styled; the loop's own increment adds the last one.
				j += span - 1;
				// When the whole target column got a null format and neither column has per-column
				// cell formats, the following columns up to the next column-format boundary in
				// either sheet, and not past the end of this source tile, give the same result and
				// are skipped.
				if (span == targetRowCount && cellFormat == null && sourceColumn >= source.columnCellFormats.Length && targetColumn >= this.columnCellFormats.Length)
				{
					int sourceNext = source.columnFormatMap.NextBoundary(sourceColumn);
					int targetNext = this.columnFormatMap.NextBoundary(targetColumn);
					int columnSpan = Math.Min(sourceNext - sourceColumn, targetNext - targetColumn);
					i += Math.Min(columnSpan, sourceColumnCount - (sourceColumn - sourceFirstColumn)) - 1;
				}
			}
		}
		if (currentFormat != null)
		{
			currentFormat.Drop();
		}
	}

	/// <summary>
	/// Runs the paste for one source block and one target block. It may first hand off to
	/// PasteSegmented, then copies the side data chosen by the flags, then whole-row and
	/// whole-column settings when the source covers entire rows or columns, and then cell contents
	/// and formats. Contents and formats alone take the bulk path. Number-format-only,
	/// keep-borders, skip-blanks, transpose and operation pastes take the per-cell loop.
	/// </summary>
	internal void PasteRangeCore(Worksheet2 source, int sourceFirstRow, int sourceFirstColumn, int sourceLastRow, int sourceLastColumn, int targetFirstRow, int targetFirstColumn, int targetLastRow, int targetLastColumn, PasteFlags flags, SpreadsheetGear.PasteOperation operation, ref CalcRequest calcRequest)
	{
		int sourceRowCount = sourceLastRow - sourceFirstRow + 1;
		// A cut (Feature7) is never split. Otherwise, when CountVisibleRunLength over the source
		// rows is neither 0 nor the full row count, the rows are pasted in runs by PasteSegmented
		// instead.
		if (source.IsRecalcPending && (flags & PasteFlags.Feature7) == 0)
		{
			int runLength = source.CountVisibleRunLength(ref source.rowFlagMap, sourceFirstRow, sourceLastRow);
			if (runLength != 0 && runLength != sourceRowCount)
			{
				this.PasteSegmented(source, sourceFirstRow, sourceFirstColumn, sourceLastRow, sourceLastColumn, targetFirstRow, targetFirstColumn, targetLastRow, targetLastColumn, flags, operation, ref calcRequest);
				return;
			}
		}
		// The context for adjusting references is only built when Feature3 is set; later steps
		// receive null otherwise. It carries both sheets, both ranges, and the transpose, cut and
		// Feature8 bits.
		FormulaNodes.ChartEventArgs context = ((flags & PasteFlags.Feature3) != 0) ? new FormulaNodes.ChartEventArgs(source, this, (flags & PasteFlags.Feature6) != 0, new CellRange(sourceFirstRow, sourceFirstColumn, sourceLastRow, sourceLastColumn), new CellRange(targetFirstRow, targetFirstColumn, targetLastRow, targetLastColumn), (flags & PasteFlags.Feature7) != 0, (flags & PasteFlags.Feature8) != 0) : null;
		if ((flags & PasteFlags.Feature7) != 0)
		{
			// On a cut, the workbook's defined-names state gets method_27 with both sheets before
			// any cells move.
			this.parentWorkbook.GetDefinedNamesState().method_27(source, this, context);
		}
		int sourceColumnCount = sourceLastColumn - sourceFirstColumn + 1;
		int targetColumnCount = targetLastColumn - targetFirstColumn + 1;
		int targetRowCount = targetLastRow - targetFirstRow + 1;
		int sourceRow = 0;
		int sourceColumn = 0;
		RunStore.RunCursor sourceCursor = default(RunStore.RunCursor);
		RunStore.RunFilter sourceFilter = default(RunStore.RunFilter);
		RunStore.RunCursor targetCursor = default(RunStore.RunCursor);
		RunStore.RunFilter targetFilter = default(RunStore.RunFilter);
		RunStore.RunFilter resultFilter = default(RunStore.RunFilter);
		bool sourceHasRun = false;
		CellFormat2 lastSourceFormat = null;
		CellFormat2 cellFormat = null;
		CellFormat2 currentFormat = null;
		CellFormat2.ItemThetaRecord remapper = null;
		// A contents paste with an operation other than None combines source and target values
		// instead of replacing them. Feature4 is therefore dropped, and operationOnly drives the
		// loop.
		bool operationOnly = (flags & PasteFlags.Feature4) != 0 && operation != SpreadsheetGear.PasteOperation.None;
		if (operationOnly)
		{
			flags &= ~PasteFlags.Feature4;
		}
		// With formats set, conditional formats are copied unless Feature12 is set, and
		// merged-area entries are removed and copied unless Feature11 is set.
		if ((flags & PasteFlags.Feature0) != 0)
		{
			if ((flags & PasteFlags.Feature12) == 0)
			{
				this.ResizeRows(targetFirstRow, targetFirstColumn, targetLastRow, targetLastColumn);
				this.PasteCommentRange(context, source, sourceFirstRow, sourceFirstColumn, sourceLastRow, sourceLastColumn, targetFirstRow, targetFirstColumn, targetLastRow, targetLastColumn);
			}
			if ((flags & PasteFlags.Feature11) == 0)
			{
				this.RemoveMergedAreas(targetFirstRow, targetFirstColumn, targetLastRow, targetLastColumn);
				this.PasteValidationRange(source, sourceFirstRow, sourceFirstColumn, sourceLastRow, sourceLastColumn, targetFirstRow, targetFirstColumn, targetLastRow, targetLastColumn);
			}
		}
		// A contents paste runs ClearCellFormulas on the target, then copies Hyperlinks2 entries
		// through PasteChartRange.
		if ((flags & PasteFlags.Feature4) != 0)
		{
			this.ClearCellFormulas(targetFirstRow, targetFirstColumn, targetLastRow, targetLastColumn);
			this.PasteChartRange(source, sourceFirstRow, sourceFirstColumn, sourceLastRow, sourceLastColumn, targetFirstRow, targetFirstColumn, targetLastRow, targetLastColumn);
		}
		// Feature9 runs SetColumnWidths on the target range, then copies data validations through
		// PasteHyperlinkRange.
		if ((flags & PasteFlags.Feature9) != 0)
		{
			this.SetColumnWidths(targetFirstRow, targetFirstColumn, targetLastRow, targetLastColumn);
			this.PasteHyperlinkRange(context, source, sourceFirstRow, sourceFirstColumn, sourceLastRow, sourceLastColumn, targetFirstRow, targetFirstColumn, targetLastRow, targetLastColumn);
		}
		// Feature10 runs MoveShapes on the target range, then copies the shapes for the source
		// range.
		if ((flags & PasteFlags.Feature10) != 0)
		{
			this.MoveShapes(targetFirstRow, targetFirstColumn, targetLastRow, targetLastColumn);
			this.CopyShapes(source, sourceFirstRow, sourceFirstColumn, sourceLastRow, sourceLastColumn, targetFirstRow, targetFirstColumn, targetLastRow, targetLastColumn, (flags & PasteFlags.Feature6) != 0);
		}
		// A width of MaxColumnIndex + 1 columns means the source is entire rows; a height of
		// MaxRowIndex + 1 rows means entire columns.
		bool entireRows = sourceLastColumn - sourceFirstColumn == SpreadsheetLimits.MaxColumnIndex;
		bool entireColumns = sourceLastRow - sourceFirstRow == SpreadsheetLimits.MaxRowIndex;
		if (entireRows)
		{
			if ((flags & PasteFlags.Feature0) != 0)
			{
				// Row heights and row flags follow the rows. The outline is marked dirty and
				// calcRequest is raised because row layout changed.
				this.rowHeights.CopyRange(ref source.rowHeights, sourceFirstRow, sourceLastRow, targetFirstRow, targetLastRow);
				this.rowFlagMap.CopyRange(ref source.rowFlagMap, sourceFirstRow, sourceLastRow, targetFirstRow, targetLastRow);
				this.OutlinePrefs.MarkRowsDirty();
				calcRequest = CalcRequest.const_9;
			}
			if ((flags & (PasteFlags.Feature0 | PasteFlags.Feature1)) != 0)
			{
				if (entireColumns)
				{
					// When the source is the whole sheet, the source's column default format is
					// passed through this workbook's EnsureOwned and becomes the target's column
					// default.
					CellFormat2 defaultFormat = this.parentWorkbook.method_70().EnsureOwned(source.columnFormatMap.DefaultValue());
					this.columnFormatMap.SetDefaultValue(defaultFormat);
				}
				this.rowFormatMap.CopyRangeFrom(ref source.rowFormatMap, sourceFirstRow, sourceLastRow, targetFirstRow, targetLastRow);
				// If the copied row formats leave the target rows free, those rows are filled with
				// the source's column default format.
				if (!entireColumns && this.rowFormatMap.IsRangeFree(targetFirstRow, targetLastRow))
				{
					CellFormat2 fillFormat = this.parentWorkbook.method_70().EnsureOwned(source.columnFormatMap.DefaultValue());
					this.rowFormatMap.FillRange(targetFirstRow, targetLastRow, fillFormat);
				}
			}
		}
		if (entireColumns)
		{
			if ((flags & PasteFlags.Feature0) != 0)
			{
				this.columnWidths.CopyRange(ref source.columnWidths, sourceFirstColumn, sourceLastColumn, targetFirstColumn, targetLastColumn);
				this.columnFlagMap.CopyRange(ref source.columnFlagMap, sourceFirstColumn, sourceLastColumn, targetFirstColumn, targetLastColumn);
				this.OutlinePrefs.MarkColumnsDirty();
				calcRequest = CalcRequest.const_9;
			}
			if ((flags & (PasteFlags.Feature0 | PasteFlags.Feature1)) != 0)
			{
				this.columnFormatMap.CopyRangeFrom(ref source.columnFormatMap, sourceFirstColumn, sourceLastColumn, targetFirstColumn, targetLastColumn);
			}
		}
		// pasteFormats records whether full formats were asked for before Feature1 turns Feature0
		// on below. A number-format-only paste then runs the format code with pasteFormats false.
		bool pasteFormats = false;
		if ((flags & PasteFlags.Feature0) != 0)
		{
			pasteFormats = true;
			this.ClearRowFlags(targetFirstRow, targetLastRow);
		}
		if ((flags & PasteFlags.Feature1) != 0)
		{
			flags |= PasteFlags.Feature0;
		}
		// Formats from another workbook go through this workbook's table as remapper; within one
		// workbook they are reused.
		if ((flags & PasteFlags.Feature0) != 0 && source.parentWorkbook != this.parentWorkbook)
		{
			remapper = this.parentWorkbook.method_70();
		}
		bool changed = false;
		// A plain paste of contents and/or formats, with no number-format-only, keep-borders,
		// skip-blanks, transpose or operation, uses the bulk per-column helpers.
		if ((flags & (PasteFlags.Feature1 | PasteFlags.Feature2 | PasteFlags.Feature5 | PasteFlags.Feature6)) == 0 && !operationOnly)
		{
			if ((flags & PasteFlags.Feature4) != 0)
			{
				changed = this.CopyFormulas(source, sourceFirstRow, sourceFirstColumn, sourceLastRow, sourceLastColumn, targetFirstRow, targetFirstColumn, targetLastRow, targetLastColumn, (flags & PasteFlags.Feature3) != 0, context);
			}
			if ((flags & PasteFlags.Feature0) != 0)
			{
				this.ApplyCellStyles(source, sourceFirstRow, sourceFirstColumn, sourceLastRow, sourceLastColumn, targetFirstRow, targetFirstColumn, targetLastRow, targetLastColumn);
			}
		}
		else
		{
			for (int i = 0; i < targetColumnCount; i++)
			{
				int targetColumn = targetFirstColumn + i;
				// Without transpose, the target column picks the source column. With transpose, it
				// picks the source row, and the target row picks the source column.
				if ((flags & PasteFlags.Feature6) == 0)
				{
					sourceColumn = sourceFirstColumn + i % sourceColumnCount;
				}
				else
				{
					sourceRow = sourceFirstRow + i % sourceRowCount;
				}
				for (int j = 0; j < targetRowCount; j++)
				{
					int targetRow = targetFirstRow + j;
					bool skipCell = false;
					if ((flags & PasteFlags.Feature6) == 0)
					{
						sourceRow = sourceFirstRow + j % sourceRowCount;
					}
					else
					{
						sourceColumn = sourceFirstColumn + j % sourceColumnCount;
					}
					RunStore sourceStore = source.GetColumnRuns(sourceColumn);
					// TryGetRun also fills sourceCursor and sourceFilter for later steps. With
					// skip-blanks, a source cell that has no run leaves the target cell untouched,
					// including its format.
					if (!(sourceHasRun = sourceStore.TryGetRun(sourceRow, ref sourceCursor, ref sourceFilter)) && (flags & PasteFlags.Feature5) != 0)
					{
						skipCell = true;
					}
					else
					{
						if ((flags & PasteFlags.Feature0) != 0)
						{
							CellFormat2 sourceFormat = source.GetCellAt(sourceRow, sourceColumn);
							if (lastSourceFormat != sourceFormat)
							{
								lastSourceFormat = sourceFormat;
								CellFormat2 resolved;
								// Locked source formats on a protected target go through
								// GetOrAddStyle only for a full-format paste.
								if (this.IsProtected && sourceFormat.Locked() && pasteFormats)
								{
									resolved = this.parentWorkbook.method_70().GetOrAddStyle(sourceFormat);
								}
								else if (remapper == null)
								{
									// Number-format-only: the target cell's own format is combined
									// with the source's number format. The result depends on the
									// target cell, so lastSourceFormat is cleared to stop reuse on
									// the next cell.
									if (!pasteFormats)
									{
										lastSourceFormat = null;
										resolved = this.parentWorkbook.method_70().GetOrAddFormat(this.GetCellAt(targetRow, targetColumn), sourceFormat.NumberFormat());
									}
									else
									{
										resolved = sourceFormat;
									}
								}
								else if (pasteFormats)
								{
									resolved = remapper.EnsureOwned(sourceFormat);
								}
								else
								{
									// Cross-workbook number-format-only: same as above, but the
									// number format is first interned through this workbook's
									// GetFontCollectionState.
									lastSourceFormat = null;
									resolved = remapper.GetOrAddFormat(this.GetCellAt(targetRow, targetColumn), this.parentWorkbook.GetFontCollectionState().Intern(sourceFormat.NumberFormat()));
								}
								resolved.method_17();
								if (currentFormat != null)
								{
									currentFormat.Drop();
								}
								currentFormat = resolved;
								// Keep-borders builds a copy of the format that carries the target
								// cell's borders. The newly resolved format takes over
								// currentFormat's method_17/Drop pairing.
								if ((flags & PasteFlags.Feature2) != 0)
								{
									lastSourceFormat = null;
									CellFormat2 targetFormat = this.GetCellAt(targetRow, targetColumn);
									if (!targetFormat.HasSameBorder(currentFormat))
									{
										CellFormat2 copy = this.parentWorkbook.method_70().TakeFor(currentFormat);
										copy.CopyBorder(targetFormat);
										resolved = this.parentWorkbook.method_70().Swap(copy);
										resolved.method_17();
										currentFormat.Drop();
										currentFormat = resolved;
									}
								}
							}
							cellFormat = currentFormat;
							// As in ApplyCellStyles, a format equal to the row or column default
							// is written as null.
							CellFormat2 defaultFormat = this.rowFormatMap.method_1(targetRow);
							if (defaultFormat == null)
							{
								defaultFormat = this.columnFormatMap.method_1(targetColumn);
							}
							if (cellFormat == defaultFormat)
							{
								cellFormat = null;
							}
						}
						if ((flags & PasteFlags.Feature4) != 0)
						{
							// A source cell with content is copied through method_6 on its filter.
							// An empty one clears the target cell, so blanks overwrite.
							if (sourceHasRun)
							{
								RunStore targetStore = this.EnsureRowBlocks(targetColumn)[targetColumn];
								changed |= sourceFilter.method_6(sourceStore, sourceRow, targetStore, targetRow, (flags & PasteFlags.Feature3) != 0, context, true, pasteFormats);
							}
							else
							{
								this.ClearCells(targetRow, targetColumn, 1, true);
							}
						}
						else if (operationOnly)
						{
							// Paste operation: the source value is combined into the target value.
							RunStore targetStore = this.GetColumnRuns(targetColumn);
							bool targetHasRun = targetStore.TryGetRun(targetRow, ref targetCursor, ref targetFilter);
							bool resultSet = false;
							FormulaNodes.FormulaNode sourceFormula = null;
							FormulaNodes.FormulaNode targetFormula = null;
							// Formulas are only read when Feature3 is set; otherwise both stay
							// null and the value path below is taken.
							if ((flags & PasteFlags.Feature3) != 0)
							{
								if (sourceHasRun && sourceFilter.IsFormula())
								{
									sourceFormula = sourceFilter.method_7(source.method_69()).Unwrap();
								}
								if (targetHasRun && targetFilter.IsFormula())
								{
									targetFormula = targetFilter.method_7(this.method_69()).Unwrap();
								}
							}
							// Value path: a Thin kind is read as a number, a NoBorder kind counts
							// as 0, and any other source kind skips the cell. An empty source
							// counts as 0 only if the target has a run, so two empty cells produce
							// nothing.
							if (sourceFormula == null && targetFormula == null)
							{
								double sourceValue = 0.0;
								bool sourceUsable;
								if (sourceHasRun)
								{
									FilterKind sourceKind = sourceFilter.GetKind();
									if (sourceKind == FilterKind.Thin)
									{
										sourceValue = sourceFilter.GetNumber();
									}
									sourceUsable = sourceKind == FilterKind.Thin || sourceKind == FilterKind.NoBorder;
								}
								else
								{
									sourceUsable = targetHasRun;
								}
								if (sourceUsable)
								{
									double targetValue = 0.0;
									// An empty target counts as 0. A target of any kind other than
									// Thin or NoBorder is left unchanged.
									bool targetUsable = true;
									if (targetHasRun)
									{
										FilterKind targetKind = targetFilter.GetKind();
										if (targetKind == FilterKind.Thin)
										{
											targetValue = targetFilter.GetNumber();
										}
										else if (targetKind != FilterKind.NoBorder)
										{
											targetUsable = false;
										}
									}
									if (targetUsable)
									{
										// Add, Subtract and Multiply apply directly. Any other
										// operation divides the target by the source, and a zero
										// source gives a Div0 error. Example: target 10, source 4
										// with Subtract writes 6.
										switch (operation)
										{
										default:
											if (sourceValue != 0.0)
											{
												targetValue /= sourceValue;
											}
											else
											{
												resultFilter.SetError(SpreadsheetGear.ValueError.Div0);
												resultSet = true;
											}
											break;
										case SpreadsheetGear.PasteOperation.Add:
											targetValue += sourceValue;
											break;
										case SpreadsheetGear.PasteOperation.Subtract:
											targetValue -= sourceValue;
											break;
										case SpreadsheetGear.PasteOperation.Multiply:
											targetValue *= sourceValue;
											break;
										}
										if (!resultSet)
										{
											// A result beyond double.MaxValue, including an
											// infinity or NaN (NaN fails the comparison), becomes
											// a Num error. A magnitude below the smallest normal
											// double is written as 0.
											double magnitude = Math.Abs(targetValue);
											if (magnitude <= 1.7976931348623157E+308)
											{
												if (magnitude >= 2.2250738585072014E-308)
												{
													resultFilter.SetNumber(targetValue);
												}
												else
												{
													resultFilter.SetNumber(0.0);
												}
											}
											else
											{
												resultFilter.SetError(SpreadsheetGear.ValueError.Num);
											}
										}
										// resultFilter is shared across cells, and every path
										// above sets it through SetNumber or SetError before this
										// write.
										resultFilter.method_6(sourceStore, -1, this.EnsureRowBlocks(targetColumn)[targetColumn], targetRow, true, context, true, pasteFormats);
									}
								}
							}
							else
							{
								// Formula path: both sides become formula nodes. The source
								// formula is adjusted for the target cell by context.method_15 and
								// parenthesized, and the target formula is parenthesized. Plain
								// values are converted with method_8, and empty cells become
								// BlankValue. The calc-engine builder picked by the operation
								// combines them, and the result becomes the target cell's formula.
								FormulaNodes.FormulaNode[] operands;
								if (sourceFormula != null)
								{
									bool shared;
									CalcMode2 mode = sourceStore.resultSlotStore.items[sourceCursor.Index].GetKindOf(this.GetWorkbookSet(), out shared);
									sourceFormula = new FormulaNodes.ParenthesisNode(context.method_15(sourceFormula, sourceRow, sourceColumn, targetRow, targetColumn, mode, this, shared));
								}
								else if (sourceHasRun)
								{
									sourceFormula = sourceFilter.method_8(sourceStore, this.parentWorkbook);
								}
								else
								{
									sourceFormula = this.GetCalcEngine().BlankValue;
								}
								sourceFormula = this.GetCalcEngine().Intern(sourceFormula);
								if (targetFormula != null)
								{
									targetFormula = new FormulaNodes.ParenthesisNode(targetFormula);
								}
								else if (targetHasRun)
								{
									targetFormula = targetFilter.method_8(targetStore, this.parentWorkbook);
								}
								else
								{
									targetFormula = this.GetCalcEngine().BlankValue;
								}
								targetFormula = this.GetCalcEngine().Intern(targetFormula);
								// The engine's shared Arguments array holds the two operands while
								// the node is built and is set back to null afterwards.
								operands = this.GetCalcEngine().Arguments;
								operands[0] = targetFormula;
								operands[1] = sourceFormula;
								switch (operation)
								{
								default:
									targetFormula = this.GetCalcEngine().MakeCompareNode(targetFormula, sourceFormula, 0);
									break;
								case SpreadsheetGear.PasteOperation.Add:
									targetFormula = this.GetCalcEngine().MakeBinaryOperator(targetFormula, sourceFormula, 0);
									break;
								case SpreadsheetGear.PasteOperation.Subtract:
									targetFormula = this.GetCalcEngine().CreateProduct(targetFormula, sourceFormula, 0);
									break;
								case SpreadsheetGear.PasteOperation.Multiply:
									targetFormula = this.GetCalcEngine().CreateDoubleComparison(targetFormula, sourceFormula, 0);
									break;
								}
								targetFormula = this.GetCalcEngine().Intern(targetFormula);
								operands[0] = (operands[1] = null);
								targetFormula = this.GetCalcEngine().WrapResult(targetFormula, CalcMode2.Cell, true);
								this.SetCellFormula(targetRow, targetColumn, targetFormula);
								// A formula was written, so changed is set for SetRowsFlag.
								changed = true;
							}
						}
					}
					// With an empty source cell, no transpose, and more source rows left in this
					// pass, several target rows are handled at once. The span starts at the rows
					// left in the pass. It is cut to the format boundaries in both sheets when
					// formatting, and to the next run start in either column when contents, an
					// operation or skip-blanks apply.
					if (!sourceHasRun && (flags & PasteFlags.Feature6) == 0 && sourceRowCount - j > 1)
					{
						int span = sourceRowCount - j;
						if ((flags & PasteFlags.Feature0) != 0 && !skipCell)
						{
							int sourceBoundary = sourceRow;
							source.FindNearestBoundary(ref sourceBoundary, sourceColumn);
							int targetBoundary = targetRow;
							this.FindNearestBoundary(ref targetBoundary, targetColumn);
							int boundarySpan = Math.Min(sourceBoundary - sourceRow, targetBoundary - targetRow);
							if (boundarySpan < span)
							{
								span = boundarySpan;
							}
						}
						if ((flags & PasteFlags.Feature4) != 0 | operationOnly | skipCell)
						{
							int runSpan = Math.Min(this.GetColumnRuns(targetColumn).NextRunStart(targetRow) - targetRow, source.GetColumnRuns(sourceColumn).NextRunStart(sourceRow) - sourceRow);
							if (runSpan < span)
							{
								span = runSpan;
							}
						}
						if ((flags & PasteFlags.Feature0) != 0 && !skipCell)
						{
							this.SetCellStyleRange(targetRow, targetColumn, targetRow + span - 1, cellFormat);
						}
						j += span - 1;
						// Same column skip as in ApplyCellStyles, but it also requires both
						// columns to lie past their columnStores arrays.
						if (span == targetRowCount && cellFormat == null && sourceColumn >= source.columnStores.Length && sourceColumn >= source.columnCellFormats.Length && targetColumn >= this.columnStores.Length && targetColumn >= this.columnCellFormats.Length)
						{
							int sourceNext = source.columnFormatMap.NextBoundary(sourceColumn);
							int targetNext = this.columnFormatMap.NextBoundary(targetColumn);
							int columnSpan = Math.Min(sourceNext - sourceColumn, targetNext - targetColumn);
							i += Math.Min(columnSpan, sourceColumnCount - (sourceColumn - sourceFirstColumn)) - 1;
						}
					}
					else if ((flags & PasteFlags.Feature0) != 0 && !skipCell)
					{
						this.SetCellStyle(targetRow, targetColumn, cellFormat);
					}
				}
			}
			// Releases the last held format.
			if (currentFormat != null)
			{
				currentFormat.Drop();
			}
		}
		// After a contents or operation paste, SetRowsFlag runs over the target columns with
		// whether any cell reported a change.
		if ((flags & PasteFlags.Feature4) != 0 | operationOnly)
		{
			this.SetRowsFlag(targetFirstColumn, targetLastColumn, changed);
		}
	}

	/// <summary>
	/// Copies column widths for the column range and merges the source's column flags through
	/// CombineRange with the constant 104.
	/// </summary>
	internal void ClearRangeLayouts(Worksheet2 source, int sourceFirst, int sourceLast, int targetFirst, int targetLast)
	{
		this.columnWidths.CopyRange(ref source.columnWidths, sourceFirst, sourceLast, targetFirst, targetLast);
		this.columnFlagMap.CombineRange(ref source.columnFlagMap, sourceFirst, sourceLast, targetFirst, targetLast, 104);
	}

	/// <summary>
	/// Does nothing when the source sheet has no shape collection; otherwise the target's
	/// collection copies the shapes for the range, transposed if asked.
	/// </summary>
	internal void CopyShapes(Worksheet2 source, int sourceFirstRow, int sourceFirstColumn, int sourceLastRow, int sourceLastColumn, int targetFirstRow, int targetFirstColumn, int targetLastRow, int targetLastColumn, bool transpose)
	{
		DrawingTypes.ShapeImpl.ShapeCollection sourceShapes = source.shapes;
		if (sourceShapes != null)
		{
			this.GetShapes().CopyShapes(sourceShapes, sourceFirstRow, sourceFirstColumn, sourceLastRow, sourceLastColumn, targetFirstRow, targetFirstColumn, targetLastRow, targetLastColumn, transpose);
		}
	}

	/// <summary>
	/// Copies the source's ConditionalFormats entries for the range into this sheet's
	/// ConditionalFormats, passing context along for reference adjustment.
	/// </summary>
	internal void PasteCommentRange(FormulaNodes.ChartEventArgs context, Worksheet2 source, int sourceFirstRow, int sourceFirstColumn, int sourceLastRow, int sourceLastColumn, int targetFirstRow, int targetFirstColumn, int targetLastRow, int targetLastColumn)
	{
		this.ConditionalFormats.CopyEntriesInRange(context, source.ConditionalFormats, sourceFirstRow, sourceFirstColumn, sourceLastRow, sourceLastColumn, targetFirstRow, targetFirstColumn, targetLastRow, targetLastColumn);
	}

	/// <summary>
	/// Copies the source's DataValidations for the range into this sheet's DataValidations, passing
	/// context along.
	/// </summary>
	internal void PasteHyperlinkRange(FormulaNodes.ChartEventArgs context, Worksheet2 source, int sourceFirstRow, int sourceFirstColumn, int sourceLastRow, int sourceLastColumn, int targetFirstRow, int targetFirstColumn, int targetLastRow, int targetLastColumn)
	{
		this.DataValidations.CopyRange(context, source.DataValidations, sourceFirstRow, sourceFirstColumn, sourceLastRow, sourceLastColumn, targetFirstRow, targetFirstColumn, targetLastRow, targetLastColumn);
	}

	/// <summary>
	/// Copies each merged-area entry that lies wholly inside the source block to every tile
	/// position of the target, stepping by the source height and width. Entries only partly inside
	/// the source are not copied.
	/// </summary>
	internal void PasteValidationRange(Worksheet2 source, int sourceFirstRow, int sourceFirstColumn, int sourceLastRow, int sourceLastColumn, int targetFirstRow, int targetFirstColumn, int targetLastRow, int targetLastColumn)
	{
		for (int i = 0; i < source.mergedAreaCount; i++)
		{
			if (source.struct96_0[i].IsWithinBounds(sourceFirstRow, sourceFirstColumn, sourceLastRow, sourceLastColumn))
			{
				for (int row = targetFirstRow; row <= targetLastRow; row += sourceLastRow - sourceFirstRow + 1)
				{
					for (int column = targetFirstColumn; column <= targetLastColumn; column += sourceLastColumn - sourceFirstColumn + 1)
					{
						CellRange area = source.struct96_0[i];
						area.Shift(row - sourceFirstRow, column - sourceFirstColumn);
						if (this.struct96_0 == null || this.mergedAreaCount == this.struct96_0.Length)
						{
							// Grows the array by about 11/7 with at least 5 slots: 7 entries grow
							// to 11 slots, and 0 grow to 5.
							CellRange[] grown = new CellRange[Math.Max(this.mergedAreaCount * 11 / 7, 5)];
							if (this.mergedAreaCount != 0)
							{
								ArrayUtil.CopyElements(this.struct96_0, grown, this.mergedAreaCount);
							}
							this.struct96_0 = grown;
						}
						this.struct96_0[this.mergedAreaCount++] = area;
						this.MarkMergeChanged();
					}
				}
			}
		}
	}

	/// <summary>
	/// Copies each Hyperlinks2 entry that overlaps the source block to every tile of the target,
	/// after clipping it to the source bounds. Example: an entry over rows 0..10, source rows 5..8,
	/// and target tiles at rows 20 and 24 add rows 20..23 and 24..27.
	/// </summary>
	internal void PasteChartRange(Worksheet2 source, int sourceFirstRow, int sourceFirstColumn, int sourceLastRow, int sourceLastColumn, int targetFirstRow, int targetFirstColumn, int targetLastRow, int targetLastColumn)
	{
		for (int i = 0; i < source.Hyperlinks2.GetCount(); i++)
		{
			ConditionalRule rule = source.Hyperlinks2.GetAt(i);
			if (rule.GetRange().Overlaps(sourceFirstRow, sourceFirstColumn, sourceLastRow, sourceLastColumn))
			{
				for (int row = targetFirstRow; row <= targetLastRow; row += sourceLastRow - sourceFirstRow + 1)
				{
					for (int column = targetFirstColumn; column <= targetLastColumn; column += sourceLastColumn - sourceFirstColumn + 1)
					{
						CellRange area = rule.GetRange();
						if (area.Top() < sourceFirstRow)
						{
							area.Top(sourceFirstRow);
						}
						if (area.FirstColumn() < sourceFirstColumn)
						{
							area.FirstColumn(sourceFirstColumn);
						}
						if (area.Bottom() > sourceLastRow)
						{
							area.Bottom(sourceLastRow);
						}
						if (area.LastColumn() > sourceLastColumn)
						{
							area.LastColumn(sourceLastColumn);
						}
						area.Shift(row - sourceFirstRow, column - sourceFirstColumn);
						this.Hyperlinks2.AddCopy(rule, area);
					}
				}
			}
		}
	}

	/// <summary>
	/// Folds one cell's edge into the running edge for one side. An equal edge changes nothing. An
	/// empty candidate, or a different non-empty one after the first cell, sets cleared, meaning
	/// the side has no single common edge. The first cell, or a running edge that is still empty,
	/// takes the candidate.
	/// </summary>
	private void MergeBorderEdge(ref BorderEdge current, BorderEdge candidate, ref bool cleared, bool isFirst)
	{
		if (!current.IsSameAs(ref candidate))
		{
			if (candidate.IsEmpty())
			{
				cleared = true;
			}
			else if (current.IsEmpty() || isFirst)
			{
				current = candidate;
			}
			else
			{
				cleared = true;
			}
		}
	}

	/// <summary>
	/// Rewrites the borders of a range so that each outer side keeps one edge when every cell along
	/// it has that same edge, and is emptied otherwise. Interior edges are emptied. Edge indexes 0
	/// to 3 are used as left, right, top and bottom. The method first scans the perimeter to settle
	/// the four edges, then writes formats column by column in row spans from GetCellAndSpan.
	/// </summary>
	internal void ApplyBorderEdges(int firstRow, int firstColumn, int lastRow, int lastColumn)
	{
		BorderEdge[] edges = null;
		CellFormat2 firstFormat = this.GetCellAt(firstRow, firstColumn);
		BorderEdge leftEdge = firstFormat.Border().GetEdge(0);
		BorderEdge rightEdge = firstFormat.Border().GetEdge(1);
		BorderEdge topEdge = firstFormat.Border().GetEdge(2);
		BorderEdge bottomEdge = firstFormat.Border().GetEdge(3);
		// Left and top start cleared when the top-left cell lacks them. Right and bottom are
		// settled only by the scans.
		bool leftCleared = leftEdge.IsEmpty();
		bool topCleared = topEdge.IsEmpty();
		bool rightCleared = false;
		bool bottomCleared = false;
		for (int column = firstColumn; column <= lastColumn; column++)
		{
			CellFormat2 edgeFormat = this.GetCellAt(firstRow, column);
			this.MergeBorderEdge(ref topEdge, edgeFormat.Border().GetEdge(2), ref topCleared, column == firstColumn);
			// For a single-row range, the same cell supplies both the top and the bottom edge.
			if (firstRow != lastRow)
			{
				edgeFormat = this.GetCellAt(lastRow, column);
			}
			this.MergeBorderEdge(ref bottomEdge, edgeFormat.Border().GetEdge(3), ref bottomCleared, column == firstColumn);
		}
		int row = firstRow;
		while (row <= lastRow)
		{
			int spanEnd;
			// For the left and right columns, the span ends where the shorter of the two runs
			// ends.
			CellFormat2 spanFormat = this.GetCellAndSpan(row, lastRow, firstColumn, out spanEnd);
			this.MergeBorderEdge(ref leftEdge, spanFormat.Border().GetEdge(0), ref leftCleared, row == firstRow);
			if (firstColumn != lastColumn)
			{
				int otherEnd;
				spanFormat = this.GetCellAndSpan(row, lastRow, lastColumn, out otherEnd);
				if (otherEnd < spanEnd)
				{
					spanEnd = otherEnd;
				}
			}
			this.MergeBorderEdge(ref rightEdge, spanFormat.Border().GetEdge(1), ref rightCleared, row == firstRow);
			// The first row is examined alone. Later spans are skipped in one step unless they run
			// to lastRow, in which case rows advance one at a time.
			if (row != firstRow && (spanEnd != lastRow || row >= lastRow))
			{
				row = spanEnd + 1;
			}
			else
			{
				row++;
			}
		}
		// A cleared side becomes empty, and an empty surviving edge counts as cleared, so
		// allCleared is true only when no side keeps an edge.
		if (leftCleared)
		{
			leftEdge = BorderEdge.Empty;
		}
		else if (leftEdge.IsEmpty())
		{
			leftCleared = true;
		}
		if (rightCleared)
		{
			rightEdge = BorderEdge.Empty;
		}
		else if (rightEdge.IsEmpty())
		{
			rightCleared = true;
		}
		if (topCleared)
		{
			topEdge = BorderEdge.Empty;
		}
		else if (topEdge.IsEmpty())
		{
			topCleared = true;
		}
		if (bottomCleared)
		{
			bottomEdge = BorderEdge.Empty;
		}
		else if (bottomEdge.IsEmpty())
		{
			bottomCleared = true;
		}
		bool allCleared = leftCleared && rightCleared && topCleared && bottomCleared;
		// Write pass: in each column the first row and the last row are their own spans, so top
		// and bottom edges land only on those rows.
		for (int column = firstColumn; column <= lastColumn; column++)
		{
			int spanStart = firstRow;
			do
			{
				firstFormat = this.GetCellAt(firstRow, firstColumn);
				firstFormat.Border().GetEdgeCount();
				int spanEnd;
				CellFormat2 currentFormat = this.GetCellAndSpan(spanStart, lastRow, column, out spanEnd);
				if (spanStart != firstRow)
				{
					if (spanEnd == lastRow && spanStart < lastRow)
					{
						spanEnd--;
					}
				}
				else
				{
					spanEnd = firstRow;
				}
				// The new format is the top-left cell's format with the four edges replaced. Each
				// edge is kept only on its matching outer side and emptied elsewhere. If every
				// side is cleared and the span has no edges, the top-left format is used as is.
				CellFormat2 updatedFormat = firstFormat;
				if (!allCleared || currentFormat.Border().GetEdgeCount() != 0)
				{
					if (edges == null)
					{
						edges = new BorderEdge[4];
					}
					for (int k = 0; k < 4; k++)
					{
						bool cleared = true;
						BorderEdge edge = default(BorderEdge);
						switch (k)
						{
						case 0:
							if (column == firstColumn)
							{
								cleared = leftCleared;
								edge = leftEdge;
							}
							break;
						case 1:
							if (column == lastColumn)
							{
								cleared = rightCleared;
								edge = rightEdge;
							}
							break;
						case 2:
							if (spanStart == firstRow)
							{
								cleared = topCleared;
								edge = topEdge;
							}
							break;
						case 3:
							if (spanStart == lastRow)
							{
								cleared = bottomCleared;
								edge = bottomEdge;
							}
							break;
						}
						edges[k] = (cleared ? BorderEdge.Empty : edge);
					}
					updatedFormat = firstFormat.WithBorderColors(edges);
				}
				// Spans whose format already matches are not written.
				if (currentFormat != updatedFormat)
				{
					this.SetColumnStyleRange(spanStart, column, spanEnd, column, updatedFormat);
				}
				spanStart = spanEnd + 1;
			}
			while (spanStart <= lastRow);
		}
	}

	/// <summary>
	/// Both ranges must be CellArea instances, or the casts throw InvalidCastException. The
	/// conditional-format collection found for the source is cloned before SetColumnStyle runs on
	/// the target. The clone is then given the target as a region and added to ConditionalFormats.
	/// </summary>
	internal void CopyRangeFrom(SpreadsheetGear.IRange sourceRange, SpreadsheetGear.IRange targetRange)
	{
		CellArea source = (CellArea)sourceRange;
		CellArea target = (CellArea)targetRange;
		BorderCache.ConditionalFormat.ConditionalFormatCollection formats = this.ConditionalFormats.FindEntry(source);
		if (formats != null)
		{
			formats = formats.Clone(true);
		}
		this.SetColumnStyle(target);
		if (formats != null)
		{
			formats.AddRegion(target);
			this.ConditionalFormats.Add3(formats);
		}
	}
}
