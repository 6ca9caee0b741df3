/*
 * Converts incoming .NET values into typed cell contents, updates outline flag bits across a range
 * map, and writes one worksheet as a sequence of BIFF records through a BiffRecordWriter.
 * WriteSheetRecords drives the save. It writes sheet-level settings records, then walks rows 0
 * through 65535, writing a Row record followed by that row's cell records. After the rows come
 * drawings, window, pane, selection and merge records, then the trailing records, ending with
 * WriteSheetProperties. Records are framed by WriteRecordHeader and FinishRecord, so the order of
 * writer calls is the record order in the stream. Per-column RowState entries carry cursor
 * positions and shared-formula bounds from row to row during the scan.
 */
using System;
using SpreadsheetGear;

#pragma warning disable 1591

internal partial class Worksheet2
{
	/// <summary>
	/// Dispatches on the runtime type of value and stores it at (row, col); cells for which
	/// IsAtRangeEdge is true are left untouched. parsed is reset to false first, and only the text
	/// path, directly or through the Object[,] recursion, can set it. Successful stores end with
	/// SetRowFlag(col, false), except on the string, null and array paths, which return early.
	/// </summary>
	internal void SetCellValue(int row, int col, object value, out bool parsed, Worksheet2.CellArea cellRef)
	{
		parsed = false;
		if (this.IsAtRangeEdge(row, col))
			return;
		if (value is System.Double)
		{
			this.SetCellNumber(row, col, (double)value, true);
		}
		else if (value is System.String)
		{
			string text = (string)value;
			// An empty string clears the cell instead of storing empty text. The exception is a
			// cell whose number format has a text first section, where the empty text goes through
			// TrySetTextValue like any other string.
			if (text.Length == 0 && !(this.GetCellAt(row, col).NumberFormat().FirstIsText()))
			{
				this.ClearCells(row, col, 1, true);
				return;
			}
			this.TrySetTextValue(row, col, text, this.workbookSet.GetReferenceStyle(), out parsed, false);
			return;
		}
		else if (value is System.Int32)
		{
			// Int32, Int64, Int16, Byte and Single values all widen to double for SetCellNumber.
			this.SetCellNumber(row, col, (int)value, true);
		}
		else if (value is System.Boolean)
		{
			this.SetCellLogical(row, col, (bool)value);
		}
		else if (value is System.DateTime)
		{
			// The DateTime's ticks become a serial number in the date system chosen by the
			// workbook's Date1904 setting, and that serial is stored as a plain number.
			double num = DateHelper.SerialFromTicks(((System.DateTime)value).Ticks, this.parentWorkbook.Date1904);
			this.SetCellNumber(row, col, num, true);
			// A date format is applied only when the serial is valid and the cell's current format
			// has no time part, so a format that already shows time is kept.
			if (DateHelper.IsValidSerial(num, this.parentWorkbook.Date1904) && this.GetCellAt(row, col).NumberFormat().FirstHasTime() == false)
			{
				// A whole part of at least 1 means a date, and a fractional part means a time. For
				// example, 45000.5 picks 22, 45000 picks 14 and 0.25 picks 21.
				bool hasDate = num >= 1;
				bool hasTime = Math.Floor(num) != num;
				int formatID = hasDate
					? (hasTime ? 22 : 14)
					: 21;
				// The format entry for that ID is fetched from the workbook's font collection
				// state and applied through SetStyleRange on this row and column.
				this.SetStyleRange(row, row, col, this.parentWorkbook.GetFontCollectionState().GetEntry(formatID));
			}
		}
		else if (value == null || value == System.DBNull.Value)
		{
			// null and DBNull clear the cell only when it has content. An already empty cell gets
			// no clear, no RefreshRanges on the caller's area and no row flag change.
			if (this.HasContent(row, col))
			{
				this.ClearCells(row, col, 1, true);
				cellRef.RefreshRanges();
				this.SetRowFlag(col, false);
			}
			return;
		}
		else if (value is ValueError)
		{
			this.SetCellError(row, col, (ValueError)value);
		}
		else if (value is System.Decimal)
		{
			// Decimal is cast to double, so digits beyond double precision are rounded away.
			this.SetCellNumber(row, col, (double)(decimal)value, true);
		}
		else if (value is System.Int64)
		{
			this.SetCellNumber(row, col, (long)value, true);
		}
		else if (value is System.Int16)
		{
			this.SetCellNumber(row, col, (short)value, true);
		}
		else if (value is System.Single)
		{
			this.SetCellNumber(row, col, (float)value, true);
		}
		else if (value is System.Char)
		{
			// Char goes through SetCharValue rather than the text parser, so it never sets parsed.
			this.SetCharValue(row, col, (char)value);
		}
		else if (value is System.Byte)
		{
			this.SetCellNumber(row, col, (byte)value, true);
		}
		else if (value is FormulaNodes.ResultSink)
		{
			FormulaNodes.ResultSink result = (FormulaNodes.ResultSink)value;
			// A formula result sink is stored by its kind. Numbers, text (passed by ref from
			// struct98_0) and logicals each have their own setter, and every other kind is stored
			// as the error value from method_0.
			switch (result.GetKind())
			{
			default:
				this.SetCellError(row, col, result.method_0());
				break;
			case FormulaNodes.ArgumentKind.Number2:
				this.SetCellNumber(row, col, result.NumericValue, true);
				break;
			case FormulaNodes.ArgumentKind.Name2:
				this.SetTextInternal(row, col, ref result.struct98_0);
				break;
			case FormulaNodes.ArgumentKind.Boolean:
				this.SetCellLogical(row, col, result.method_12());
				break;
			}
		}
		else if (value is System.Object[,])
		{
			// A two-dimensional array contributes only its [0, 0] element, handled by a recursive
			// call.
			this.SetCellValue(row, col, ((Object[,])value)[0, 0], out parsed, cellRef);
			return;
		}
		else
		{
			// Any other type is rejected with an ArgumentException carrying the formatter's
			// InvalidValueType message.
			throw new System.ArgumentException(this.GetFormatter().InvalidValueType);
		}
		this.SetRowFlag(col, false);
	}

	/// <summary>
	/// Walks the ranges of levels, either forward from index 0 or backward from Length(), and
	/// updates bits 8 and 16 of each range against the target level. Returns true when any range
	/// was rewritten. A level of 0 or less touches nothing, skips ThrowIfProtected and returns
	/// false.
	/// </summary>
	internal bool UpdateOutlineLevels(ref RangeMap2 levels, int level, bool forward)
	{
		int previousLevel = 0;
		bool changed = false;
		if (level > 0)
		{
			// ThrowIfProtected runs before the first range is read or changed.
			this.ThrowIfProtected();
			int index = 0;
			if (!forward)
				index = levels.Length();
			do
			{
				int start;
				int end;
				int value;
				levels.GetRangeAt(index, out start, out end, out value);
				// The low three bits hold a zero-based level, so stored values 0 to 7 map to
				// levels 1 to 8. For example, a stored 10 (bit 8 plus 2) is level 3.
				int rangeLevel = (value & 7) + 1;
				int newValue = value;
				// For ranges deeper than level 1, bit 8 follows the target level: it is set when
				// the range is deeper than level and cleared otherwise. With level 2, a level-3
				// range gains bit 8 and a level-2 range loses it.
				if (rangeLevel > 1)
				{
					if (level < rangeLevel)
					{
						newValue |= 8;
					}
					else
					{
						newValue &= -9;
					}
				}
				// A range that is shallower than the one visited just before it, but not deeper
				// than level, is handled here. Below level it loses bit 16; at exactly level it
				// gains CollapsedFlag. In both cases start and end shrink to the single index, so
				// only that entry is rewritten.
				if ((rangeLevel <= level) && (rangeLevel < previousLevel))
				{
					if (rangeLevel < level)
					{
						newValue &= -17;
					}
					else
					{
						newValue |= CollapsedFlag;
					}
					start = (end = index);
				}
				if (newValue != value)
				{
					// -25 has every bit set except 8 and 16, and newValue & 24 holds only bits 8
					// and 16, so ApplyMask receives just that pair of bits for start..end.
					levels.ApplyMask(start, end, -25, newValue & 24);
					changed = true;
				}
				// Going forward, the walk steps past the current range and stops once the next
				// index exceeds Length(). Going backward, it steps before the range's start and
				// stops below 0. previousLevel is updated only when the walk continues.
				if (forward)
				{
					if ((index = end + 1) > levels.Length())
					{
						break;
					}
				}
				else if ((index = start - 1) < 0)
				{
					break;
				}
				previousLevel = rangeLevel;
			}
			while (true);
		}
		return changed;
	}

	/// <summary>
	/// Writes the whole sheet stream in a fixed order; chart sheets write only their chart body.
	/// SynchronizeRowState runs first, and RecalculateUsedRange runs before fullUsedRange and
	/// formattedRange are read.
	/// </summary>
	internal void WriteSheetRecords(BiffRecordWriter writer)
	{
		this.SynchronizeRowState();
		// Holds one RowState per column, at most 256; cell stores are read only for columns below
		// this length. SharedLastRow starts at -1, so the first formula found in each column is
		// not taken as covered by a shared block.
		Worksheet2.RowState[] rowStates = new Worksheet2.RowState[System.Math.Min(this.columnStores.Length, 256)];
		for (int i = 0; i < rowStates.Length; i++)
		{
			rowStates[i].SharedLastRow = -1;
		}
		// Chart sheets return here, after row state synchronization but before any worksheet
		// record.
		if (this.Type == SpreadsheetGear.SheetType.Chart)
		{
			this.GetOrCreateChart().WriteChartBody(writer, false);
			return;
		}
		WorkbookContext.LoadSettings2 calcSettings = this.workbookSet.GetCalcSettings();
		Worksheet2.ColumnOutline view = this.OutlineSettings;
		Worksheet2.PageSetup2 pageSetup = this.GetPageSetup();
		CalcEngine calcEngine = this.GetCalcEngine();
		// The calculation settings come first, one small record each.
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.CalcMode);
		writer.WriteShort((short)calcSettings.Mode);
		writer.FinishRecord();
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.CalcCount);
		writer.WriteShort(calcSettings.GetIterationCount());
		writer.FinishRecord();
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.RefMode);
		writer.WriteShort((short)calcSettings.ReferenceStyle);
		writer.FinishRecord();
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Iteration);
		writer.WriteBool16(calcSettings.IterationEnabled);
		writer.FinishRecord();
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Delta);
		writer.WriteDoubleValue(calcSettings.MaxChange2);
		writer.FinishRecord();
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.SaveRecalc);
		writer.WriteBool16(calcSettings.Enabled);
		writer.FinishRecord();
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.PrintHeaders);
		writer.WriteBool16(pageSetup.PrintHeadings2);
		writer.FinishRecord();
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.PrintGridLines);
		writer.WriteBool16(pageSetup.PrintGridLines);
		writer.FinishRecord();
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.GridSet);
		writer.WriteBool16(pageSetup.GridLinesSet);
		writer.FinishRecord();
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Guts);
		this.OutlinePrefs.Write(writer);
		writer.FinishRecord();
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.DefaultRowHeight);
		// The sheet's default row flags pack into bits 1, 2, 4 and 8 (custom height, hidden, thick
		// top, thick bottom), followed by the default height. For example, a hidden default with a
		// custom height gives 3.
		int options = 0;
		Worksheet2.RowFlags sheetRowFlags = (Worksheet2.RowFlags)(ushort)this.rowFlagMap.GetDefaultValue();
		if ((sheetRowFlags & Worksheet2.RowFlags.CustomHeight) != 0)
		{
			options = 1;
		}
		if ((sheetRowFlags & Worksheet2.RowFlags.Hidden) != 0)
		{
			options |= 2;
		}
		if ((sheetRowFlags & Worksheet2.RowFlags.ThickTop) != 0)
		{
			options |= 4;
		}
		if ((sheetRowFlags & Worksheet2.RowFlags.ThickBottom) != 0)
		{
			options |= 8;
		}
		writer.WriteShort(options);
		writer.WriteShort(this.rowHeights.GetDefaultValue());
		writer.FinishRecord();
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.WsBool);
		// Sheet options are built as bit flags: automatic page breaks plus summary rows below give
		// 1 | 64 = 65. The evaluation and entry flags take the two top bits of the short.
		options = (this.TransitionEvaluation ? 16384 : 0);
		if (this.TransitionEntry)
		{
			options |= 32768;
		}
		if (this.AutoPageBreaks)
		{
			options |= 1;
		}
		if (this.OutlinePrefs.IsAutoStyle)
		{
			options |= CustomWidthFlag;
		}
		if (this.OutlinePrefs.SummaryBelow)
		{
			options |= 64;
		}
		if (this.OutlinePrefs.SummaryRight)
		{
			options |= 128;
		}
		if (pageSetup.Draft2)
		{
			options |= 256;
		}
		if (view.DisplayOutline)
		{
			options |= 1024;
		}
		writer.WriteShort(options);
		writer.FinishRecord();
		// WriteBreaks is called on EvenOddHeaderFooter and then FirstPageHeaderFooter, before any
		// header text.
		this.EvenOddHeaderFooter.WriteBreaks(writer);
		this.FirstPageHeaderFooter.WriteBreaks(writer);
		// Header and footer text is built in the shared writer.textBuffer and copied into the
		// record only when non-empty. An empty buffer still produces an empty Header or Footer
		// record.
		pageSetup.WriteHeader(ref writer.textBuffer);
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Header);
		if (writer.textBuffer.Length() != 0)
		{
			writer.WriteCellRange(ref writer.textBuffer);
		}
		writer.FinishRecord();
		pageSetup.WriteFooter(ref writer.textBuffer);
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Footer);
		if (writer.textBuffer.Length() != 0)
		{
			writer.WriteCellRange(ref writer.textBuffer);
		}
		writer.FinishRecord();
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.HCenter);
		writer.WriteBool16(pageSetup.CenterHorizontally2);
		writer.FinishRecord();
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.VCenter);
		writer.WriteBool16(pageSetup.CenterVertically2);
		writer.FinishRecord();
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.LeftMargin);
		writer.WriteDouble(pageSetup.LeftMargin2);
		writer.FinishRecord();
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.RightMargin);
		writer.WriteDouble(pageSetup.RightMargin2);
		writer.FinishRecord();
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.TopMargin);
		writer.WriteDouble(pageSetup.PrintAreaMargin);
		writer.FinishRecord();
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.BottomMargin);
		writer.WriteDouble(pageSetup.HeaderMargin2);
		writer.FinishRecord();
		// The Pls record appears only when PrinterData is present.
		if (pageSetup.PrinterData != null)
		{
			writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Pls);
			writer.WriteByteArray(pageSetup.PrinterData);
			writer.FinishRecord();
		}
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Setup);
		// The Setup fields go out in this exact order: eight shorts, two doubles, then the copy
		// count. That order is the record layout.
		writer.WriteShort((ushort)(int)pageSetup.PaperKind);
		writer.WriteShort(pageSetup.Scale);
		writer.WriteShort(pageSetup.FirstPageNumber2);
		writer.WriteShort(pageSetup.FitToWidth);
		writer.WriteShort(pageSetup.FitToHeight);
		writer.WriteShort(pageSetup.Zoom2);
		writer.WriteShort(pageSetup.HorizontalDpi);
		writer.WriteShort(pageSetup.VerticalDpi);
		writer.WriteDouble(pageSetup.TopMargin2);
		writer.WriteDouble(pageSetup.BottomMargin2);
		writer.WriteShort(pageSetup.Copies);
		writer.FinishRecord();
		// The three protection records are written together, only for a protected sheet, and each
		// carries the same flag. The Password record depends only on a non-zero hash, not on
		// IsProtected.
		if (this.IsProtected)
		{
			writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Protect);
			writer.WriteBool16(this.IsProtected);
			writer.FinishRecord();
			writer.WriteRecordHeader(BiffRecordWriter.RecordType2.ScenProtect);
			writer.WriteBool16(this.IsProtected);
			writer.FinishRecord();
			writer.WriteRecordHeader(BiffRecordWriter.RecordType2.ObjProtect);
			writer.WriteBool16(this.IsProtected);
			writer.FinishRecord();
		}
		if (this.ProtectionPasswordHash != 0)
		{
			writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Password);
			writer.WriteShort(this.ProtectionPasswordHash);
			writer.FinishRecord();
		}
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.DefColWidth);
		// DefColWidth always carries 8. The sheet's own default width goes into StandardWidth
		// further down, when HasDefaultColWidth or the hidden column flag is set.
		writer.WriteShort(8);
		writer.FinishRecord();
		this.WriteCols(null, writer);
		if (this.ProtectedRanges != null)
		{
			this.ProtectedRanges.WriteFilter(writer);
		}
		this.RecalculateUsedRange();
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Dimensions);
		CellRange dimensions = this.fullUsedRange;
		// A range that cannot be clipped to the sheet limits becomes an empty default range. Any
		// change from fullUsedRange sets NeedsRecordHeader on the writer.
		if (!dimensions.ClipToSheetLimits())
		{
			dimensions = default(CellRange);
		}
		if (!dimensions.IsSameRangeRef(ref this.fullUsedRange))
		{
			writer.NeedsRecordHeader = true;
		}
		CellRange usedRange = this.formattedRange;
		if (!usedRange.ClipToSheetLimits())
		{
			usedRange = default(CellRange);
		}
		// Row and column ends are written one past the last index: rows 0-9 and columns 0-2 become
		// 0, 10, 0, 3.
		writer.WriteInt32(dimensions.Top());
		writer.WriteInt32(dimensions.Bottom() + 1);
		writer.WriteUInt16(dimensions.FirstColumn());
		writer.WriteUInt16(dimensions.LastColumn() + 1);
		writer.WriteUInt16(0);
		writer.FinishRecord();
		// Two RK encoders hold the current number and the next column's number, so that adjacent
		// encodable numbers can share one MulRk record.
		BinaryBuffer.RkEncoder rk = default(BinaryBuffer.RkEncoder);
		BinaryBuffer.RkEncoder nextRk = default(BinaryBuffer.RkEncoder);
		// 65279 clears bit 256, so that bit never stops a row from matching the default. The same
		// mask is applied to each row's flags below.
		Worksheet2.RowFlags defaultFlags = (Worksheet2.RowFlags)(ushort)((ushort)this.rowFlagMap.GetDefaultValue() & 65279);
		int firstUsedColumn = dimensions.FirstColumn();
		int lastUsedColumn = dimensions.LastColumn();
		RunStore.RunCursor cursor = default(RunStore.RunCursor);
		RunStore.RangeCursor formulaCursor = RunStore.RangeCursor.smethod_0();
		// nextSortRow and nextSpanRow mark the rows where the cell span and the span index are
		// recomputed. firstCell 1 and lastCell 0 start as an empty span.
		int nextSortRow = usedRange.Top();
		int nextSpanRow = nextSortRow;
		int firstCell = 1;
		int lastCell = 0;
		CellIndex cellIndex = default(CellIndex);
		cellIndex.Reset(false, SpreadsheetLimits.MaxColumnIndex);
		for (int row = 0; row < 65536; row++)
		{
			// SortRowRange receives the span bounds and nextSortRow by ref and is called only when
			// the scan reaches nextSortRow. Rows in between reuse the same span.
			if (row >= nextSortRow)
			{
				this.SortRowRange(ref firstUsedColumn, ref lastUsedColumn, ref nextSortRow, ref firstCell, ref lastCell, row);
			}
			if (row >= nextSpanRow)
			{
				this.MarkRowSpans(firstUsedColumn, lastUsedColumn, ref nextSpanRow, ref cellIndex, row);
			}
			int col = firstCell;
			int lastCol = lastCell;
			int height = this.rowHeights.GetValue(row);
			Worksheet2.RowFlags flags = (Worksheet2.RowFlags)(ushort)((ushort)this.rowFlagMap.GetValue(row) & 65279);
			CellFormat2 rowFormat = this.rowFormatMap[row];
			// A cell-less row whose format equals the column default counts as unformatted only
			// while the column format map is empty.
			if (col > lastCol && rowFormat == this.columnFormatMap.DefaultValue() && this.columnFormatMap.IsEmpty())
			{
				rowFormat = null;
			}
			// A row is skipped when it has no cells, no non-default custom height, default flags
			// and no format. The jump lands one row before the nearest boundary of the sort span
			// or of the format, flag or height maps, and the loop increment resumes exactly there.
			// With boundaries at 40, 100, 75 and 60, the scan continues at row 40.
			if (col > lastCol && ((flags & Worksheet2.RowFlags.CustomHeight) == 0 || height == this.rowHeights.GetDefaultValue()) && flags == defaultFlags && rowFormat == null)
			{
				row = ArrayUtil.Min(nextSortRow, this.rowFormatMap.NextBoundary(row), this.rowFlagMap.NextBoundary(row), this.rowHeights.NextBoundary(row)) - 1;
				continue;
			}
			writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Row);
			writer.WriteShort(row);
			// The Row record holds the first cell column and one past the last, or 0 and 0 when
			// the row has only formatting.
			if (col <= lastCol)
			{
				writer.WriteShort(col);
				writer.WriteShort(lastCol + 1);
			}
			else
			{
				writer.WriteShort(0);
				writer.WriteShort(0);
			}
			writer.WriteShort(height);
			writer.WriteInt32(0);
			// The low three flag bits are kept and 256 is always set; collapsed, hidden, custom
			// height and a row format each add a further bit.
			options = (ushort)flags & 7 | 256;
			if ((flags & Worksheet2.RowFlags.Collapsed) != 0)
			{
				options |= CollapsedFlag;
			}
			if ((flags & Worksheet2.RowFlags.Hidden) != 0)
			{
				options |= CustomWidthFlag;
			}
			if ((flags & Worksheet2.RowFlags.CustomHeight) != 0)
			{
				options |= 64;
			}
			if (rowFormat != null)
			{
				options |= 128;
			}
			writer.WriteShort(options);
			// The second word holds the row format's index, or 15 when the row has none. A thick
			// top adds 4096 and a thick bottom adds 8192.
			options = ((rowFormat != null) ? rowFormat.Index() : 15);
			if ((flags & Worksheet2.RowFlags.ThickTop) != 0)
			{
				options |= 4096;
			}
			if ((flags & Worksheet2.RowFlags.ThickBottom) != 0)
			{
				options += 8192;
			}
			writer.WriteShort(options);
			writer.FinishRecord();
			CellFormat2 format = null;
			for (; col <= lastCol; col++)
			{
				int blankEnd;
				if (col < rowStates.Length)
				{
					RunStore store = this.columnStores[col];
					// The column's saved Position is passed by ref, so each column keeps its own
					// cursor position across the row scan.
					cursor.SetAndLocate(store, ref rowStates[col].Position, row);
					// Any kind other than RunKind.Error means a stored value is written here and
					// the loop continues. RunKind.Error falls through to the blank handling.
					if (cursor.Kind != RunStore.RunKind.Error)
					{
						format = this.GetCellAt(row, col);
						FormulaNodes.ResultWriter result = writer.Compressor;
						// VisitCell loads the cell's value into writer.Compressor, which the
						// non-formula branch reads back through result.
						store.runSegments.Items[cursor.SegmentIndex].VisitCell(store, row, result, false);
						if (cursor.Kind == RunStore.RunKind.Formula)
						{
							formulaCursor.method_7(store, ref cursor);
							writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Formula);
							writer.WriteShort(row);
							writer.WriteShort(col);
							writer.WriteNameReference(format);
							bool hasStringResult = false;
							// The eight-byte cached-result field depends on the result kind.
							// NoBorder writes eight padding bytes and Thin writes the double. The
							// other kinds fill the field with a type value, data and padding,
							// ending in 65535. Medium only reserves the field and sets
							// hasStringResult, so its text follows in a String record.
							switch (formulaCursor.method_18())
							{
							case Worksheet2.FilterKind.NoBorder:
								writer.WritePadding(8);
								break;
							case Worksheet2.FilterKind.Thin:
								writer.WriteDouble(formulaCursor.method_17());
								break;
							case Worksheet2.FilterKind.Medium:
								writer.WritePadding(6);
								writer.WriteShort(65535);
								hasStringResult = true;
								break;
							case Worksheet2.FilterKind.Thick:
								writer.WriteShort(1);
								writer.WriteByte(formulaCursor.GetLogical() ? 1 : 0);
								writer.WritePadding(3);
								writer.WriteShort(65535);
								break;
							default:
								writer.WriteShort(2);
								writer.WriteByte((int)ToErrorCode(formulaCursor.GetError()));
								writer.WritePadding(3);
								writer.WriteShort(65535);
								break;
							case Worksheet2.FilterKind.Dotted:
								writer.WriteByte(3);
								writer.WritePadding(5);
								writer.WriteShort(65535);
								break;
							}
							options = 0;
							FormulaNodes.FormulaNode formula = formulaCursor.FormulaAtCursor();
							// Bit 1 is set for an unevaluated formula or a collapsed method_73
							// result, and bit 2 when method_71 is true. Bit 8 is added below when
							// the cell refers to a shared block.
							if (formulaCursor.FormulaAtCursor().IsUnevaluated() | formulaCursor.method_73().IsCollapsed())
							{
								options = 1;
							}
							if (formulaCursor.method_71())
							{
								options |= 2;
							}
							bool isRange = formula.IsRange();
							bool isMultiCell = formula.IsMultiCell();
							// Only formulas that are neither range nor multi-cell can take part in
							// shared formula blocks.
							if (!(isRange | isMultiCell))
							{
								// SharedLastRow below the current row means no block from an
								// earlier row covers this cell, so the cell may start a new one.
								if (rowStates[col].SharedLastRow < row)
								{
									FormulaNodes.ArgumentTypes.FormulaSerializer tokens;
									FormulaNodes.ArgumentTypes.FormulaSerializer extra;
									int sharedEndRow;
									int sharedEndColumn;
									// A block is tried only when NeedsEvaluation(row, col) is
									// false and, with AvoidSharedVolatile set, the formula is not
									// unevaluated. On success, the cell stores a 5-byte reference
									// to itself (token length 5, byte 1, row, col). A ShrFmla
									// record then follows with the bounds, the cell count and the
									// tokens from EvaluateAt with true.
									if (!formula.NeedsEvaluation(row, col) && !(this.parentWorkbook.AvoidSharedVolatile & formula.IsUnevaluated()) && this.TryExtendSharedFormula(formulaCursor, row, col, 65535, out sharedEndRow, out sharedEndColumn, rowStates, row, 6, 255))
									{
										// The end column is capped at 255 because it is written as
										// a single byte.
										if (sharedEndColumn > 255)
										{
											sharedEndColumn = 255;
										}
										writer.WriteShort(options | 8);
										writer.WritePadding(4);
										writer.WriteShort(5);
										writer.WriteByte(1);
										writer.WriteShort(row);
										writer.WriteShort(col);
										writer.FinishRecord();
										writer.WriteRecordHeader(BiffRecordWriter.RecordType2.ShrFmla);
										writer.WriteShort(row);
										writer.WriteShort(sharedEndRow);
										writer.WriteByte(col);
										writer.WriteByte(sharedEndColumn);
										writer.WritePadding(1);
										// The count is rows times columns of the block: rows 4-7
										// by columns 2-3 give 4 * 2 = 8, written as one byte.
										int cellCount = (sharedEndRow - row + 1) * (sharedEndColumn - col + 1);
										writer.WriteByte(cellCount);
										calcEngine.EvaluateAt(formulaCursor, true, out tokens, out extra);
										writer.WriteShort(tokens.GetLength());
										writer.WriteBytes(tokens.GetBuffer(), 0, tokens.GetLength());
										if (extra.GetLength() != 0)
										{
											writer.WriteBytes(extra.GetBuffer(), 0, extra.GetLength());
										}
									}
									else
									{
										// Without a block, the cell writes its own tokens followed
										// by any extra data.
										writer.WriteShort(options);
										writer.WritePadding(4);
										calcEngine.EvaluateAt(formulaCursor, false, out tokens, out extra);
										writer.WriteShort(tokens.GetLength());
										writer.WriteBytes(tokens.GetBuffer(), 0, tokens.GetLength());
										if (extra.GetLength() != 0)
										{
											writer.WriteBytes(extra.GetBuffer(), 0, extra.GetLength());
										}
									}
								}
								else
								{
									// A cell inside an existing block writes the same 5-byte
									// reference with bit 8 set. The reference points at the
									// SharedRow and SharedColumn held in this column's RowState,
									// which TryExtendSharedFormula was given.
									writer.WriteShort(options | 8);
									writer.WritePadding(4);
									writer.WriteShort(5);
									writer.WriteByte(1);
									writer.WriteShort(rowStates[col].SharedRow);
									writer.WriteShort(rowStates[col].SharedColumn);
								}
							}
							else
							{
								writer.WriteShort(options);
								writer.WritePadding(4);
								// Range and multi-cell formulas refer to their bounds. Bounds
								// beyond the legacy sheet limits are written instead as a 2-byte
								// token stream: 28 followed by the #N/A code.
								CellRange bounds = formula.GetBounds();
								if (bounds.FitsLegacySheet())
								{
									// For multi-cell formulas, the top row and first column move
									// in by one before use. Bounds starting at row 3, column 1 are
									// referenced, and compared below, as row 4, column 2.
									if (isMultiCell)
									{
										int edge = bounds.Top();
										bounds.Top(edge + 1);
										edge = bounds.FirstColumn();
										bounds.FirstColumn(edge + 1);
									}
									writer.WriteShort(5);
									writer.WriteByte(isRange ? 1 : 2);
									writer.WriteShort(bounds.Top());
									writer.WriteShort(bounds.FirstColumn());
									// Only the cell at the (possibly shifted) top-left closes its
									// Formula record here and writes the Array or Table record.
									// Other cells keep just the reference, closed at the shared
									// FinishRecord.
									if (formulaCursor.method_55() == bounds.Top() && formulaCursor.method_58() == bounds.FirstColumn())
									{
										writer.FinishRecord();
										if (isRange)
										{
											writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Array);
											writer.WriteShort(bounds.Top());
											writer.WriteShort(bounds.Bottom());
											writer.WriteByte(bounds.FirstColumn());
											writer.WriteByte(bounds.LastColumn());
											options = 0;
											if (formula.IsUnevaluated())
											{
												options = 1;
											}
											if (formulaCursor.method_71())
											{
												options |= 2;
											}
											writer.WriteShort(options);
											writer.WritePadding(4);
											FormulaNodes.ArgumentTypes.FormulaSerializer arrayTokens;
											FormulaNodes.ArgumentTypes.FormulaSerializer arrayExtra;
											calcEngine.EvaluateAt(formulaCursor, false, out arrayTokens, out arrayExtra);
											writer.WriteShort(arrayTokens.GetLength());
											writer.WriteBytes(arrayTokens.GetBuffer(), 0, arrayTokens.GetLength());
											if (arrayExtra.GetLength() != 0)
											{
												writer.WriteBytes(arrayExtra.GetBuffer(), 0, arrayExtra.GetLength());
											}
										}
										else
										{
											writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Table);
											writer.WriteShort(bounds.Top());
											writer.WriteShort(bounds.Bottom());
											writer.WriteByte(bounds.FirstColumn());
											writer.WriteByte(bounds.LastColumn());
											FormulaNodes.CellRangeNode rangeNode = (FormulaNodes.CellRangeNode)formula;
											CellPosition corner = rangeNode.GetTopLeft();
											options = 0;
											if (formula.IsUnevaluated())
											{
												options = 1;
											}
											if (formulaCursor.method_71())
											{
												options |= 2;
											}
											// Table options add 12 for a whole-sheet node,
											// otherwise 4 for a whole-row node. Invalid corners
											// add their own flags and are written as 65535 pairs
											// instead of coordinates.
											if (rangeNode.IsWholeSheet())
											{
												options |= 12;
											}
											else if (rangeNode.IsWholeRow())
											{
												options |= 4;
											}
											if (rangeNode.startInvalid)
											{
												options |= CollapsedFlag;
											}
											if (rangeNode.endInvalid)
											{
												options |= CustomWidthFlag;
											}
											writer.WriteShort(options);
											if (!rangeNode.startInvalid)
											{
												writer.WriteShort(corner.Row());
												writer.WriteShort(corner.Column());
											}
											else
											{
												writer.WriteShort(65535);
												writer.WriteShort(65535);
											}
											corner = rangeNode.GetBottomRight();
											if (!rangeNode.endInvalid)
											{
												writer.WriteShort(corner.Row());
												writer.WriteShort(corner.Column());
											}
											else
											{
												writer.WriteShort(65535);
												writer.WriteShort(65535);
											}
										}
									}
								}
								else
								{
									writer.WriteShort(2);
									writer.WriteByte(28);
									writer.WriteByte((int)ToErrorCode(ValueError.NA));
								}
							}
							// A string result closes the Formula record first. Its cached text
							// then goes into a String record that the FinishRecord after the
							// switch closes.
							if (hasStringResult)
							{
								writer.FinishRecord();
								writer.WriteRecordHeader(BiffRecordWriter.RecordType2.String);
								CharBuffer text;
								formulaCursor.GetText(out text);
								writer.WriteCellRangeWithHeader(ref text);
							}
						}
						else
						{
							switch (result.GetKind())
							{
							case FormulaNodes.ArgumentKind.Name2:
								// Text cells write a shared-string index, obtained by passing the
								// store's integer item through writer.MapIndex.
								writer.WriteRecordHeader(BiffRecordWriter.RecordType2.LabelSst);
								writer.WriteShort(row);
								writer.WriteShort(col);
								writer.WriteNameReference(format);
								writer.WriteInt32(writer.MapIndex(store.integerStore.items[cursor.Index]));
								break;
							case FormulaNodes.ArgumentKind.Number2:
								// An encodable number starts a MulRk when the next column in the
								// row also holds an encodable number. For example, encodable
								// numbers in columns 2, 3 and 4 give one MulRk with first column
								// 2, three format/RK pairs and last column 4, leaving col at 4 for
								// the loop increment.
								if (rk.EncodeRk(result.method_14()))
								{
									bool wroteMulRk = false;
									if (col < lastCol && col + 1 < rowStates.Length)
									{
										store = this.columnStores[col + 1];
										cursor.SetAndLocate(store, ref rowStates[col + 1].Position, row);
										if (cursor.Kind == RunStore.RunKind.Number && nextRk.EncodeRk(store.numberStore.items[cursor.Index]))
										{
											writer.WriteRecordHeader(BiffRecordWriter.RecordType2.MulRk);
											writer.WriteShort(row);
											writer.WriteShort(col);
											col++;
											bool done = false;
											while (true)
											{
												// Each pass writes the current pair, moves the next
												// value into rk and checks one more column. done
												// ends the loop after the last accepted pair has
												// been written.
												writer.WriteNameReference(format);
												writer.WriteStructCompact(ref rk);
												if (done)
												{
													break;
												}
												rk = nextRk;
												format = this.GetCellAt(row, col);
												done = true;
												if (col < lastCol && col + 1 < rowStates.Length)
												{
													store = this.columnStores[col + 1];
													cursor.SetAndLocate(store, ref rowStates[col + 1].Position, row);
													if (cursor.Kind == RunStore.RunKind.Number && nextRk.EncodeRk(store.numberStore.items[cursor.Index]))
													{
														col++;
														done = false;
													}
												}
											}
											writer.WriteShort(col);
											wroteMulRk = true;
										}
									}
									if (!wroteMulRk)
									{
										writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Rk);
										writer.WriteShort(row);
										writer.WriteShort(col);
										writer.WriteNameReference(format);
										writer.WriteStructCompact(ref rk);
									}
								}
								else
								{
									// Numbers that EncodeRk rejects go into a Number record
									// through WriteStructFull.
									writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Number);
									writer.WriteShort(row);
									writer.WriteShort(col);
									writer.WriteNameReference(format);
									writer.WriteStructFull(ref rk);
								}
								break;
							default:
								// When Compressor.method_6 is true, the cell is written as a
								// logical byte followed by 0. Otherwise it is written as the error
								// code from method_0 followed by 1.
								writer.WriteRecordHeader(BiffRecordWriter.RecordType2.BoolErr);
								writer.WriteShort(row);
								writer.WriteShort(col);
								writer.WriteNameReference(format);
								if (writer.Compressor.method_6())
								{
									writer.WriteByte(writer.Compressor.method_12() ? 1 : 0);
									writer.WriteByte(0);
								}
								else
								{
									writer.WriteByte((int)ToErrorCode(writer.Compressor.method_0()));
									writer.WriteByte(1);
								}
								break;
							}
						}
						// This single FinishRecord closes whatever record the branches above left
						// open, including the String record for text results.
						writer.FinishRecord();
						continue;
					}
				}
				// A formatted blank cell is written as BlankCell, or as MulBlank when it has formatted
				// neighbours. Unformatted blanks are skipped up to blankEnd.
				if ((format = this.SearchCellForward(row, col, out blankEnd, ref cellIndex)) != null)
				{
					// blankEnd is clipped to the row's last cell column.
					if (lastCol < blankEnd)
					{
						blankEnd = lastCol;
					}
					CellFormat2 nextFormat = null;
					int nextEnd;
					// A MulBlank is used when the formatted run spans more than one column, or
					// when the empty cell after it has its own format. The while loop then adds
					// cells until it meets a column with content, passes lastCol or finds no
					// format. The last column is written as col - 1, which also leaves col there
					// for the loop increment.
					if (blankEnd < lastCol && !this.HasContent(row, blankEnd + 1) && (nextFormat = this.FindNextCellBoundary(row, blankEnd + 1, out nextEnd)) != null || col < blankEnd)
					{
						writer.WriteRecordHeader(BiffRecordWriter.RecordType2.MulBlank);
						writer.WriteShort(row);
						writer.WriteShort(col);
						for (; col <= blankEnd; col++)
						{
							writer.WriteNameReference(format);
						}
						while (nextFormat != null)
						{
							writer.WriteNameReference(nextFormat);
							col = col + 1;
							if (col > lastCol || this.HasContent(row, col))
							{
								break;
							}
							nextFormat = this.FindNextCellBoundary(row, col, out nextEnd);
						}
						writer.WriteShort(col = col - 1);
					}
					else
					{
						writer.WriteRecordHeader(BiffRecordWriter.RecordType2.BlankCell);
						writer.WriteShort(row);
						writer.WriteShort(col);
						writer.WriteNameReference(format);
					}
					writer.FinishRecord();
				}
				else
				{
					// Unformatted runs are skipped: col jumps to blankEnd and the increment moves
					// past it.
					col = blankEnd;
				}
			}
		}
		// Drawing data goes to the writer's primary buffer only when shapes exist. The selection
		// record lists the last selected shape's id first, then every selected id; with two
		// shapes, the length field is 12 + 2 * 4 = 20.
		if (this.shapes != null && this.shapes.Count != 0)
		{
			DrawingTypes.ShapeImpl.ShapeCollection.ShapeDataReader.WriteShapes(this.shapes, writer.PrimaryBuffer());
			if (view.Selection != null)
			{
				int count = view.Selection.Count;
				writer.WriteRecordHeader(BiffRecordWriter.RecordType2.MsoDrawingSelection);
				DrawingTypes.ShapeImpl shape = (DrawingTypes.ShapeImpl)view.Selection[count - 1];
				writer.WriteUInt32(4044947456u);
				writer.WriteInt32(12 + count * 4);
				writer.WriteInt32(count);
				writer.WritePadding(4);
				writer.WriteInt32(shape.MsoID);
				for (int j = 0; j < count; j++)
				{
					shape = (DrawingTypes.ShapeImpl)view.Selection[j];
					writer.WriteInt32(shape.MsoID);
				}
				writer.FinishRecord();
			}
		}
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Window2);
		Worksheet2.ColumnOutline.RowFlags viewOptions = view.windowOptions;
		// The sheet at the workbook's active tab index gets 0x600 added to its window options.
		if (this.parentWorkbook.windowInfo.ActiveTabIndex() == this.Index)
		{
			viewOptions |= (Worksheet2.ColumnOutline.RowFlags)0x600;
		}
		writer.WriteShort((ushort)viewOptions);
		// Scroll origins are clamped to 65535 rows and 255 columns.
		writer.WriteShort(System.Math.Min(view.GetScrollRowOrigin(), 65535));
		writer.WriteShort(System.Math.Min(view.GetScrollColumnOrigin(), 255));
		// 64 is written when the gridline colour is automatic; otherwise GridlineColorId is
		// written.
		writer.WriteShort(view.IsAutomaticGridline() ? 64 : view.GridlineColorId);
		writer.WritePadding(2);
		writer.WriteShort(view.WorkbookViewId);
		writer.WriteShort(view.Zoom);
		writer.WritePadding(4);
		writer.FinishRecord();
		// Scl stores the zoom as Zoom over 100 and is written only for a zoom other than 0 and
		// 100; 150 is written as 150 and 100.
		if (view.Zoom != 0 && view.Zoom != 100)
		{
			writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Scl);
			writer.WriteShort(view.Zoom);
			writer.WriteShort(100);
			writer.FinishRecord();
		}
		int paneCount = view.Count;
		// A Pane record is written whenever the view has a pane count other than one.
		if (paneCount != 1)
		{
			writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Pane);
			writer.WriteShort(view.paneSplit.SplitColumn);
			writer.WriteShort(view.paneSplit.SplitRow);
			writer.WriteShort(System.Math.Min(view.paneSplit.GetScrollRow(), 65535));
			writer.WriteShort(System.Math.Min(view.paneSplit.GetScrollColumn(), 255));
			writer.WriteShort((int)view.ActivePane2.GetPosition());
			writer.FinishRecord();
		}
		// Each pane gets a Selection record holding its active cell, active cell index and
		// selected areas, all clamped to the legacy limits.
		for (int i = 0; i < paneCount; i++)
		{
			Worksheet2.ColumnOutline.ColumnKind paneKind = view.GetPaneForIndex(i);
			Worksheet2.ColumnOutline.ColumnRule pane = view.GetPane(paneKind);
			writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Selection);
			writer.WriteByte((int)paneKind);
			Worksheet2.CellArea selection = pane.GetActiveRange();
			writer.WriteShort(System.Math.Min(selection.Row, 65535));
			writer.WriteShort(System.Math.Min(selection.Column, 255));
			writer.WriteShort(pane.GetActiveCellIndex());
			selection = pane.GetSelectedRange();
			writer.WriteShort(selection.GetAreaCount());
			for (int j = 0; j < selection.GetAreaCount(); j++)
			{
				CellRange area = selection.GetArea(j);
				int top = System.Math.Min(area.Top(), 65535);
				int bottom = System.Math.Min(area.Bottom(), 65535);
				// An area spanning rows 0-65535 after clamping is written with 16383 as its bottom
				// row.
				if (top == 0 && bottom == 65535)
				{
					bottom = 16383;
				}
				writer.WriteShort(top);
				writer.WriteShort(bottom);
				writer.WriteByte(System.Math.Min(area.FirstColumn(), 255));
				writer.WriteByte(System.Math.Min(area.LastColumn(), 255));
			}
			writer.FinishRecord();
		}
		// The hidden column flag forces a standard width of 0. Otherwise the default column width
		// is written only when HasDefaultColWidth is set.
		bool zeroStandardWidth = (this.ColumnFlags2() & Worksheet2.ColumnFlags.Hidden) != 0;
		if (this.HasDefaultColWidth || zeroStandardWidth)
		{
			writer.WriteRecordHeader(BiffRecordWriter.RecordType2.StandardWidth);
			writer.WriteShort(zeroStandardWidth ? 0 : this.columnWidths.GetDefaultValue());
			writer.FinishRecord();
		}
		// Only merged areas that fit the legacy sheet are counted and written, in records of at
		// most 1027 areas: 2100 fitting areas give 1027, 1027 and 46. index walks every area
		// across batches and skips those that do not fit; written counts only the emitted ones.
		if (this.mergedAreaCount != 0)
		{
			int total = 0;
			for (int j = 0; j < this.mergedAreaCount; j++)
			{
				if (this.struct96_0[j].FitsLegacySheet())
				{
					total++;
				}
			}
			int index = 0;
			int written = 0;
			int batch;
			while ((batch = System.Math.Min(total - written, 1027)) != 0)
			{
				writer.WriteRecordHeader(BiffRecordWriter.RecordType2.MergeCells);
				writer.WriteShort(batch);
				do
				{
					CellRange merged = this.struct96_0[index++];
					if (merged.FitsLegacySheet())
					{
						writer.WriteShort(merged.Top());
						writer.WriteShort(merged.Bottom());
						writer.WriteShort(merged.FirstColumn());
						writer.WriteShort(merged.LastColumn());
						written++;
						batch--;
					}
				}
				while (batch != 0);
				writer.FinishRecord();
			}
		}
		// Validation, conditional format and hyperlink records follow. CodeName is written only
		// for a non-empty code name, and WriteSheetProperties comes last.
		this.DataValidations.WriteBinary(writer);
		this.ConditionalFormats.ApplyOperation(writer);
		this.Hyperlinks2.WriteRecords(writer);
		if (this.codeName.Length() != 0)
		{
			writer.WriteRecordHeader(BiffRecordWriter.RecordType2.CodeName);
			writer.WriteCellRange(ref this.codeName);
			writer.FinishRecord();
		}
		this.WriteSheetProperties(writer);
	}

	/// <summary>
	/// Writes a SheetExt record only when the tab colour is neither automatic nor none. After fixed
	/// constant fields, the colour is stored as its index in the parent workbook.
	/// </summary>
	internal void WriteSheetProperties(BiffRecordWriter writer)
	{
		if (!(this.tabColor.IsAutomatic() || this.tabColor.IsNone()))
		{
			writer.WriteRecordHeader(BiffRecordWriter.RecordType2.SheetExt);
			writer.WriteShort(2146);
			writer.WritePadding(10);
			writer.WriteUInt32(20u);
			writer.WriteInt32(this.tabColor.ToIndex(this.parentWorkbook, false));
			writer.FinishRecord();
		}
	}
}
