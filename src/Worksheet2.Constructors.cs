/*
 * Implements the sheet-level operations of a worksheet and the internal bookkeeping behind them.
 * Public members such as EvaluateValues, Delete, the move methods, Select and the protection
 * methods first call BeginAccess, which takes the workbook set's lock. The constructor builds the
 * row and column range maps with their defaults. The merged-area array, the object and shape id
 * counters and the flag maps are shared state that the clearing, validation and evaluation helpers
 * read and update. Clearing runs from ClearCellRange and ClearRange up to ResetContent and
 * ClearAll; ClearAll ends in ResetState. CopyFrom duplicates another sheet and gives the copy a
 * unique name.
 */
using System;
using System.Collections.Generic;

internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, SpreadsheetGear.IPrintable, SpreadsheetGear.IWorksheet, SpreadsheetGear.ISheet, SpreadsheetGear.Advanced.Cells.IValues, ITabStyle, SpreadsheetGear.ITab
{
	/// <summary>
	/// Parses formula text as a list of values joined by the formatter's separator and returns them
	/// in order. It returns null as soon as any value fails to evaluate or something other than a
	/// separator follows a value. The text goes into the workbook set's shared formulaBuffer, so
	/// whatever that buffer held before is overwritten.
	/// </summary>
	public object[] EvaluateValues(string formula)
	{
		BeginAccess();
		// The length is checked before the text is written into the shared buffer, so an over-long
		// formula throws and leaves the buffer untouched.
		SpreadsheetLimits.ValidateFormulaLength(formula.Length);
		workbookSet.formulaBuffer.SetText(formula);
		FormulaCursor cursor = new FormulaCursor(GetFormatter(), workbookSet.formulaBuffer);
		List<object> values = new List<object>();
		while (true)
		{
			object value = EvaluateCellValue(ref cursor, CalcEngine.CellLocation.ParseMode.Primed);
			if (value == null)
			{
				return null;
			}
			values.Add(value);
			// Whitespace after a value is skipped first, so trailing spaces still count as the end
			// of the list and not as a bad separator.
			cursor.SkipWhitespace();
			if (cursor.IsEnd())
			{
				return values.ToArray();
			}
			if (!cursor.AcceptSeparator())
			{
				return null;
			}
		}
	}

	/// <summary>
	/// Structure protection is checked before NotifyBeforeChange, so a protected workbook throws
	/// without any change notification. DeleteSheets(Index, Index) removes just this sheet, and the
	/// previous sheet is selected before the final notification.
	/// </summary>
	public void Delete()
	{
		BeginAccess();
		Workbook2 workbook = parentWorkbook;
		workbook.ThrowIfStructureProtected();
		workbook.NotifyBeforeChange(WorkbookEmptyKind.SheetsChanged);
		workbook.DeleteSheets(Index, Index);
		workbook.SelectPreviousSheet();
		workbook.NotifyWorkbookChanged(EditOperation.SheetsChanged);
	}

	/// <summary>
	/// When this sheet sits after the target, the index passed is the target's index plus one. When
	/// it sits before, the target's own index is passed unchanged. Example: this at 3 and target at
	/// 1 passes 2; this at 1 and target at 3 passes 3. Moving after itself changes nothing and
	/// raises no notification, but the sheet wrapper is still returned.
	/// </summary>
	public SpreadsheetGear.ISheet MoveAfter(SpreadsheetGear.ISheet sheet)
	{
		BeginAccess();
		CheckSameWorkbook(sheet, "Move sheet");
		parentWorkbook.ThrowIfStructureProtected();
		int index = sheet.Index;
		if (index != Index)
		{
			parentWorkbook.NotifyBeforeChange(WorkbookEmptyKind.SheetsChanged);
			if (Index > sheet.Index)
			{
				index++;
			}
			parentWorkbook.MoveSheet(this, index);
			parentWorkbook.NotifyWorkbookChanged(EditOperation.SheetsChanged);
		}
		return Workbook2.WorkbookSheets.ToSheet(this);
	}

	/// <summary>
	/// This mirrors MoveAfter. The index passed drops by one only when this sheet sits before the
	/// target. Example: this at 1 and target at 3 passes 2; this at 3 and target at 1 passes 1.
	/// </summary>
	public SpreadsheetGear.ISheet MoveBefore(SpreadsheetGear.ISheet sheet)
	{
		BeginAccess();
		CheckSameWorkbook(sheet, "Move sheet");
		parentWorkbook.ThrowIfStructureProtected();
		int index = sheet.Index;
		if (index != Index)
		{
			parentWorkbook.NotifyBeforeChange(WorkbookEmptyKind.SheetsChanged);
			if (Index < sheet.Index)
			{
				index--;
			}
			parentWorkbook.MoveSheet(this, index);
			parentWorkbook.NotifyWorkbookChanged(EditOperation.SheetsChanged);
		}
		return Workbook2.WorkbookSheets.ToSheet(this);
	}

	public void Select()
	{
		BeginAccess();
		parentWorkbook.ResetSheetWindow(this);
	}

	/// <summary>
	/// A change is recorded only when the sheet is unprotected or the new hash differs. Protecting
	/// again with the same password therefore raises no ApplyChange. The hash is stored as a 16-bit
	/// value.
	/// </summary>
	public void Protect(string password)
	{
		BeginAccess();
		int hash = Workbook2.ComputePasswordHash(password);
		if (!IsProtected || ProtectionPasswordHash != hash)
		{
			IsProtected = true;
			ProtectionPasswordHash = (ushort)hash;
			ApplyChange(SheetChangeKind.Protection);
		}
	}

	/// <summary>
	/// The password is accepted if either ComputePasswordHash or ComputeNameHash of it equals the
	/// stored hash; otherwise this throws. Protection is cleared, with ApplyChange, only if
	/// something was set. An already unprotected sheet with a zero hash raises no change.
	/// </summary>
	public void Unprotect(string password)
	{
		BeginAccess();
		int hash = Workbook2.ComputePasswordHash(password);
		if (ProtectionPasswordHash != hash)
		{
			hash = Workbook2.ComputeNameHash(password);
			if (ProtectionPasswordHash != hash)
			{
				throw new InvalidOperationException("Invalid password.");
			}
		}
		if (IsProtected || ProtectionPasswordHash != 0)
		{
			IsProtected = false;
			ProtectionPasswordHash = 0;
			ApplyChange(SheetChangeKind.Protection);
		}
	}

	/// <summary>
	/// Hands the stored hash back through key and clears protection directly. Unlike Unprotect, it
	/// needs no password and raises no ApplyChange.
	/// </summary>
	internal void TakeProtectionKey(ref int key)
	{
		key = ProtectionPasswordHash;
		IsProtected = false;
		ProtectionPasswordHash = 0;
	}

	/// <summary>
	/// Sets protection state without any change notification. The hash is truncated to 16 bits, the
	/// same as in Protect.
	/// </summary>
	internal void SetProtectionState(bool isProtected, int passwordHash)
	{
		IsProtected = isProtected;
		ProtectionPasswordHash = (ushort)passwordHash;
	}

	/// <summary>
	/// Counter for shape ids. It starts at 1, so the first NextShapeId call returns 2.
	/// </summary>
	internal int anchorIndex = 1;

	/// <summary>
	/// Passes only the context to the base. None of the range maps or collections that the other
	/// constructor sets up are created here.
	/// </summary>
	private Worksheet2(WorkbookContext context)
		: base(context)
	{
	}

	/// <summary>
	/// Every range map covers index 0 through the sheet limit with a single default value: flags 0,
	/// column width 2340 and row height 255. The column and row format maps start from
	/// workbook.method_70().
	/// </summary>
	internal Worksheet2(Workbook2 workbook, int rowCount)
		: base(workbook, workbook)
	{
		cachedRowCount = rowCount;
		columnCellFormats = emptyColumnMaps;
		columnFlagMap = default(RangeMap2);
		columnFlagMap.Initialize(0, SpreadsheetLimits.MaxColumnIndex);
		columnWidths = default(RangeMap2);
		columnWidths.Initialize(2340, SpreadsheetLimits.MaxColumnIndex);
		columnFormatMap = default(RangeMap);
		columnFormatMap.Initialize(workbook.method_70(), workbook.GetChartsSubstream(), SpreadsheetLimits.MaxColumnIndex);
		ConditionalFormats = new BorderCache(this);
		DataValidations = new DataValidationSet(this);
		AutoPageBreaks = true;
		// CharBuffer.Empty is acquired right after the pool is created, before anything else
		// enters it.
		stringSlots = new SlotPool<CharBuffer>();
		stringSlots.Acquire(CharBuffer.Empty);
		EvenOddHeaderFooter = new ConditionalFormatList(this, false);
		OutlinePrefs = new OutlinePrefs2(this);
		rowFlagMap = default(RangeMap2);
		WorkbookContext.Touch();
		rowFlagMap.Initialize(0, SpreadsheetLimits.MaxRowIndex);
		// Only the row flag map turns on fastPathEnabled; the column flag map keeps its default.
		rowFlagMap.fastPathEnabled = true;
		rowHeights = default(RangeMap2);
		rowHeights.Initialize(255, SpreadsheetLimits.MaxRowIndex);
		rowFormatMap = default(RangeMap);
		rowFormatMap.Initialize(workbook.method_70(), null, SpreadsheetLimits.MaxRowIndex);
		codeName = CharBuffer.Empty;
		FirstPageHeaderFooter = new ConditionalFormatList(this, true);
		OutlineSettings = new ColumnOutline(this);
		tabColor = ColorValue2.Automatic;
		SetNodes(BlockNode.EmptyNodes, 0);
		Hyperlinks2 = new ConditionalRule.ConditionalRuleList(this);
		usedRangeDirty = true;
	}

	internal CellFormat2 ColumnRuns()
	{
		return columnFormatMap.DefaultValue();
	}

	internal CharBuffer FormulaBuffer()
	{
		return codeName;
	}

	internal CellFormat GetCellFont(int row, int column, ref CellFormat.FontFlags flags, ref SpreadsheetGear.UnderlineStyle underline, ref SpreadsheetGear.Color color, ref bool found)
	{
		return ConditionalFormats.GetFontFormat(row, column, ref flags, ref underline, ref color, ref found);
	}

	internal void SetCellPattern(int row, int column, ref SpreadsheetGear.Pattern pattern, ref SpreadsheetGear.Color color, ref SpreadsheetGear.Color patternColor, ref bool found)
	{
		ConditionalFormats.GetFillFormat(row, column, ref pattern, ref color, ref patternColor, ref found);
	}

	internal void ClearFormatCache()
	{
		ConditionalFormats.ResetCache();
	}

	internal ViewMetrics GetViewport()
	{
		return GetViewportAt(OutlineSettings.GetShowFormulas(), OutlineSettings.Zoom);
	}

	/// <summary>
	/// viewMetrics is passed to the cache lookup and replaced by the result. The column-width
	/// default is then refreshed from it, so the metrics for the requested show-formulas state and
	/// zoom are what later width lookups use.
	/// </summary>
	internal ViewMetrics GetViewportAt(bool showFormulas, int zoom)
	{
		viewMetrics = workbookSet.GetFormulaCache(viewMetrics, parentWorkbook, showFormulas, zoom);
		UpdateViewport(viewMetrics);
		return viewMetrics;
	}

	/// <summary>
	/// The default column width follows the metrics' RowHeightPx only while HasDefaultColWidth is
	/// false. An explicit default width is never overwritten here.
	/// </summary>
	internal void UpdateViewport(ViewMetrics metrics)
	{
		if (!HasDefaultColWidth)
		{
			columnWidths.SetDefaultValue(metrics.RowHeightPx());
		}
	}

	/// <summary>
	/// Both flag maps store 16-bit values, so each read casts through ushort to the flag enum.
	/// </summary>
	internal RowFlags RowFlags2()
	{
		return (RowFlags)(ushort)rowFlagMap.GetDefaultValue();
	}

	internal RowFlags GetRowFlags(int row)
	{
		return (RowFlags)(ushort)rowFlagMap.GetValue(row);
	}

	internal void SetRowFlags(int row, RowFlags flags)
	{
		rowFlagMap.SetValue(row, (ushort)flags);
	}

	internal ColumnFlags ColumnFlags2()
	{
		return (ColumnFlags)(ushort)columnFlagMap.GetDefaultValue();
	}

	internal ColumnFlags GetColumnFlags(int column)
	{
		return (ColumnFlags)(ushort)columnFlagMap.GetValue(column);
	}

	internal int FindNextUsedColumn(int column, int limit)
	{
		// Searches strictly after column. Returns limit when no later column qualifies.
		while (++column < limit)
		{
			if (IsColumnShown(column))
			{
				return column;
			}
		}
		return limit;
	}

	/// <summary>
	/// The starting row itself is never tested. Example: row 4, limit 10, rows 5 and 6 hidden and
	/// row 7 visible returns 7; if no row is visible it returns 10.
	/// </summary>
	internal int FindNextUsedRow(int row, int limit)
	{
		while (++row < limit)
		{
			if (IsRowVisible(row))
			{
				return row;
			}
		}
		return limit;
	}

	internal int ObjectCount2()
	{
		return calcOrder;
	}

	/// <summary>
	/// The counter is incremented before it is returned, so each id is one above the last. It
	/// throws at int.MaxValue instead of wrapping to a negative id.
	/// </summary>
	internal int NextObjectId()
	{
		if (calcOrder == int.MaxValue)
		{
			throw new InvalidOperationException("Too many objects on worksheet.");
		}
		this.calcOrder++;
		return calcOrder;
	}

	/// <summary>
	/// Only ever raises the counter, so ids handed out later exceed any reserved id. Example:
	/// counter 5, reserving 12 makes the next id 13; reserving 3 leaves the next id at 6.
	/// </summary>
	internal void ReserveObjectId(int id)
	{
		if (id > calcOrder)
		{
			calcOrder = id;
		}
	}

	internal int CurrentShapeCounter()
	{
		return anchorIndex;
	}

	internal int NextShapeId()
	{
		if (anchorIndex == int.MaxValue)
		{
			throw new InvalidOperationException("Too many objects on worksheet.");
		}
		this.anchorIndex++;
		return anchorIndex;
	}

	internal void ReserveShapeId(int id)
	{
		if (id > anchorIndex)
		{
			anchorIndex = id;
		}
	}

	/// <summary>
	/// Every public operation in this class calls this first, so it runs under the workbook set's
	/// lock.
	/// </summary>
	internal void BeginAccess()
	{
		workbookSet.EnsureLock();
	}

	internal bool IsSpecialSheet()
	{
		return isSpecialSheet;
	}

	internal CalculationSettings GetFormatter()
	{
		return workbookSet.method_79();
	}

	/// <summary>
	/// Zero means not yet cached. The value is fetched from the workbook once and kept afterward.
	/// If the workbook itself returns 0, it is fetched again on every call.
	/// </summary>
	internal long LastModifiedStamp()
	{
		if (changeSequence != 0L)
		{
			return changeSequence;
		}
		return changeSequence = parentWorkbook.GetCachedSize();
	}

	/// <summary>
	/// Creates the PageSetup2 lazily on first use and returns the same instance afterward.
	/// </summary>
	private PageSetup2 GetOrCreateCommentStore()
	{
		return pageSetupState ?? (pageSetupState = new PageSetup2(this));
	}

	internal bool ShowFlagA()
	{
		return IsDefaultSheet;
	}

	/// <summary>
	/// ResetFormatting runs after every assignment, even when the value does not change.
	/// </summary>
	internal void SetShowFlagA(bool value)
	{
		IsDefaultSheet = value;
		ResetFormatting();
	}

	internal CharBuffer SheetName()
	{
		return sheetName;
	}

	internal DrawingTypes.ShapeImpl.ShapeCollection ShapeLayer()
	{
		return shapes;
	}

	/// <summary>
	/// The result is cached. The field is set to this sheet before the switch, so any call made
	/// while a wrapper is being built sees the sheet itself. Chart and module sheets get wrappers,
	/// special sheets get SpecialSheetView, and any other sheet returns itself.
	/// </summary>
	internal SpreadsheetGear.ISheet SheetView()
	{
		if (sheetView != null)
		{
			return sheetView;
		}
		sheetView = this;
		switch (Type)
		{
		case SpreadsheetGear.SheetType.Chart:
			sheetView = new ChartSheetView(this, GetOrCreateChart());
			break;
		case SpreadsheetGear.SheetType.VisualBasicModule:
			sheetView = new PrintableSheet(this);
			break;
		default:
			if (IsSpecialSheet())
			{
				sheetView = new SpecialSheetView(this);
			}
			break;
		}
		return sheetView;
	}

	/// <summary>
	/// Capacity grows to twice the current count plus one, with a minimum of 5: 0→5, 5→11, 11→23.
	/// Existing entries are copied over.
	/// </summary>
	internal void GrowMergeArray()
	{
		CellRange[] array = new CellRange[Math.Max(mergedAreaCount * 2 + 1, 5)];
		if (struct96_0 != null)
		{
			ArrayUtil.CopyElements(struct96_0, array, struct96_0.Length);
		}
		struct96_0 = array;
	}

	/// <summary>
	/// The array grows only when it is missing or full. Each addition bumps mergeVersion through
	/// MarkMergeChanged.
	/// </summary>
	internal void AddMergedArea(CellRange area)
	{
		if (struct96_0 == null || mergedAreaCount == struct96_0.Length)
		{
			GrowMergeArray();
		}
		struct96_0[mergedAreaCount++] = area;
		MarkMergeChanged();
	}

	/// <summary>
	/// Only the top-left cell of area is used for the search. The first merged area that contains
	/// that cell replaces area and the method returns true; otherwise area is left unchanged.
	/// </summary>
	internal bool TryFindMergedArea(ref CellRange area)
	{
		int num = area.Top();
		int num2 = area.FirstColumn();
		int i = 0;
		while (i < mergedAreaCount)
		{
			if (!struct96_0[i].ContainsCell(num, num2))
			{
				i++;
				continue;
			}
			area = struct96_0[i];
			return true;
		}
		return false;
	}

	internal void MarkMergeChanged()
	{
		mergeVersion++;
	}

	internal void ApplyStyle(ref CharBuffer target)
	{
		target.Append(ref sheetName);
	}

	/// <summary>
	/// Nothing happens while IsWritingSheet is set. Otherwise it walks the row-flag runs from
	/// firstRow. Each run whose flags have none of the bits in 296 gets AutoFitRows, clipped to
	/// lastRow, with the run's end passed as the last argument. The loop body runs at least once,
	/// even when firstRow is past lastRow.
	/// </summary>
	internal void AutoFitRowsInRange(int firstRow, int lastRow)
	{
		if (IsWritingSheet)
		{
			return;
		}
		while (true)
		{
			rowFlagMap.GetRangeAt(firstRow, out int start, out int end, out int flags);
			if (((ushort)flags & 296) == 0)
			{
				AutoFitRows(firstRow, Math.Min(lastRow, end), end);
			}
			firstRow = end + 1;
			if (firstRow > lastRow)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Throws on the first merged area that overlaps the rectangle. Overlap, not containment, is
	/// enough.
	/// </summary>
	internal void ThrowIfMergedIn(int firstRow, int firstColumn, int lastRow, int lastColumn)
	{
		CellRange[] array = struct96_0;
		int num = mergedAreaCount;
		int i = 0;
		while (i < num)
		{
			if (!array[i].Overlaps(firstRow, firstColumn, lastRow, lastColumn))
			{
				i++;
				continue;
			}
			throw new InvalidOperationException("Unable to perform operation on merged cells.");
		}
	}

	/// <summary>
	/// True only when the default value and every span in the column format map are this same
	/// format object. Spans are read through ToPhysicalIndex, not by their logical position.
	/// </summary>
	internal bool IsEntirelyOwnedBy(CellFormat2 format)
	{
		if (columnFormatMap.DefaultValue() != format)
		{
			return false;
		}
		for (int i = 0; i < columnFormatMap.Count(); i++)
		{
			if (columnFormatMap.Spans()[columnFormatMap.ToPhysicalIndex(i)].Value() != format)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Returns true as soon as any cell in the range has a locked format, and false otherwise.
	/// Within each column, FindNearestBoundary moves the row forward instead of stepping one row at
	/// a time. ApplyRangeAttributes uses the true result to raise its locked-cells error.
	/// </summary>
	internal bool IsRangeEmpty2(int firstRow, int firstColumn, int lastRow, int lastColumn)
	{
		for (int i = firstColumn; i <= lastColumn; i++)
		{
			int row = firstRow;
			while (true)
			{
				if (GetCellAt(row, i).Locked())
				{
					return true;
				}
				FindNearestBoundary(ref row, i);
				if (row > lastRow)
				{
					break;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Checks run in a fixed order: locked cells under content protection, then merged areas, then
	/// array formulas. The returned flags describe the merges. Alternate means some merge overlaps
	/// the range, and Standard means some merge matches it exactly. Example: range A1:B2 with merge
	/// A1:B2 returns both flags; merge A1:C1 throws as a partial merge.
	/// </summary>
	internal ChangeFlags ApplyRangeAttributes(bool validateArrays, bool rejectArrays, bool checkMerges, bool checkProtection, int firstRow, int firstColumn, int lastRow, int lastColumn)
	{
		ArrayFormulaValidator validator = new ArrayFormulaValidator();
		validator.FirstRow = firstRow;
		validator.FirstColumn = firstColumn;
		validator.LastRow = lastRow;
		validator.LastColumn = lastColumn;
		ChangeFlags flags = 0;
		if (checkProtection && ProtectContents && IsRangeEmpty2(validator.FirstRow, validator.FirstColumn, validator.LastRow, validator.LastColumn))
		{
			throw new InvalidOperationException(GetFormatter().LockedCellsMessage);
		}
		if (checkMerges)
		{
			CellRange[] array = struct96_0;
			int num = mergedAreaCount;
			for (int i = 0; i < num; i++)
			{
				if (array[i].Overlaps(validator.FirstRow, validator.FirstColumn, validator.LastRow, validator.LastColumn))
				{
					flags |= ChangeFlags.Alternate;
					if (!array[i].IsWithinBounds(validator.FirstRow, validator.FirstColumn, validator.LastRow, validator.LastColumn))
					{
						throw new InvalidOperationException("Operation is not valid for a partial merged cell.");
					}
					if (array[i].MatchesBounds(validator.FirstRow, validator.FirstColumn, validator.LastRow, validator.LastColumn))
					{
						flags |= ChangeFlags.Standard;
					}
				}
			}
		}
		// Array checks run only while recalcPending or IsLoading is set; MarkDirty sets IsLoading.
		// Columns past the last allocated store are skipped by clipping num2.
		if ((validateArrays || rejectArrays) && (recalcPending | IsLoading))
		{
			int num2 = Math.Min(validator.LastColumn, columnStores.Length - 1);
			int j = validator.FirstColumn;
			if (j <= num2)
			{
				// With rejectArrays, every row of every column in the range goes through the
				// static indexAction.
				if (rejectArrays)
				{
					for (int k = j; k <= num2; k++)
					{
						ApplyDefaultAction(columnStores[k], validator.FirstRow, validator.LastRow);
					}
				}
				else
				{
					// Validation scans only the edges of the rectangle. The left column is scanned
					// in full unless it is column 0. The right column is scanned in full unless it
					// is the sheet's last column or was clipped. Interior columns are checked only
					// at the first and last row.
					IndexAction value = validator.Validate;
					if (j != 0)
					{
						ApplyAction(columnStores[j], validator.FirstRow, validator.LastRow, value);
						j++;
					}
					if (j <= num2 && num2 == validator.LastColumn && num2 < SpreadsheetLimits.MaxColumnIndex)
					{
						ApplyAction(columnStores[num2], validator.FirstRow, validator.LastRow, value);
						num2--;
					}
					for (int l = j; l <= num2; l++)
					{
						RunStore runs = columnStores[l];
						ApplyAction(runs, validator.FirstRow, validator.FirstRow, value);
						// The last row is checked separately only when it differs from the first,
						// so a one-row range is visited once per column.
						if (validator.LastRow > validator.FirstRow)
						{
							ApplyAction(runs, validator.LastRow, validator.LastRow, value);
						}
					}
				}
			}
		}
		return flags;
	}

	/// <summary>
	/// Throws when the slot reports dependents in the given context.
	/// </summary>
	private static void ThrowIfArrayFormula(WorkbookContext context, ref ResultSlot slot)
	{
		if (slot.HasDependents(context))
		{
			throw new InvalidOperationException("Operation is invalid for array formulas or data tables.");
		}
	}

	private static void ApplyDefaultAction(RunStore runs, int firstRow, int lastRow)
	{
		runs.ForEachStruct(firstRow, lastRow, indexAction);
	}

	private static void ApplyAction(RunStore runs, int firstRow, int lastRow, IndexAction action)
	{
		runs.ForEachStruct(firstRow, lastRow, action);
	}

	/// <summary>
	/// Sheets must belong to this exact workbook object; otherwise the operation name is placed in
	/// the error message.
	/// </summary>
	internal void CheckSameWorkbook(SpreadsheetGear.ISheet sheet, string operation)
	{
		if (sheet.Workbook != parentWorkbook)
		{
			throw new InvalidOperationException(operation + " cannot be performed on multiple workbooks.");
		}
	}

	/// <summary>
	/// Acts only when the column has a store and the row falls inside one of its segments. It
	/// clears that single row with SplitAt, as ClearCellRange does for a block, then calls
	/// SetRowFlag(column, false).
	/// </summary>
	internal void ClearOverflowCell(int row, int column)
	{
		if (column < columnStores.Length)
		{
			RunStore runs = columnStores[column];
			if (runs.IsWithinSegment(row))
			{
				runs.SplitAt(row, 1, true);
				SetRowFlag(column, false);
			}
		}
	}

	/// <summary>
	/// Cells are cleared first, then formats and merges, then conditional formats and validations.
	/// The auto filter is removed only when ProtectedRanges exists. Shapes are released before the
	/// reference is dropped.
	/// </summary>
	internal void ResetContent()
	{
		ClearCellRange(0, 0, SpreadsheetLimits.MaxRowIndex, SpreadsheetLimits.MaxColumnIndex, true);
		ClearRange(0, 0, SpreadsheetLimits.MaxRowIndex, SpreadsheetLimits.MaxColumnIndex, true, true, true, true, true);
		ConditionalFormats.Clear();
		DataValidations.Clear2(this);
		if (!(ProtectedRanges is null))
		{
			RemoveAutoFilter(false);
		}
		DisposeLinkedItems();
		if (!(shapes is null))
		{
			shapes.Release(false);
			shapes = null;
		}
	}

	internal void ClearShapeLayer()
	{
		if (!(shapes is null))
		{
			shapes = null;
		}
	}

	internal bool IsDisposed()
	{
		return parentWorkbook is null;
	}

	/// <summary>
	/// Drops the sheet's references and range maps and sets cachedRowCount to -1.
	/// ConditionalFormats and DataValidations are recreated instead of nulled, so members that call
	/// them without a null check, such as ClearFormatCache, still find an object.
	/// </summary>
	internal void ResetState()
	{
		cachedRowCount = -1;
		viewMetrics = null;
		columnCellFormats = null;
		columnFlagMap = default(RangeMap2);
		columnWidths = default(RangeMap2);
		columnFormatMap = default(RangeMap);
		ConditionalFormats = new BorderCache(this);
		DataValidations = new DataValidationSet(this);
		EvenOddHeaderFooter = null;
		struct96_0 = null;
		changeSequence = 0L;
		sheetName = CharBuffer.Empty;
		OutlinePrefs = null;
		rowFlagMap = default(RangeMap2);
		rowHeights = default(RangeMap2);
		rowFormatMap = default(RangeMap);
		codeName = CharBuffer.Empty;
		FirstPageHeaderFooter = null;
		OutlineSettings = null;
		cellsRange = null;
		namesCollection = null;
		shapes = null;
		sheetView = null;
		pageSetupState = null;
		cachedMergePlan = null;
		ResetBase();
	}

	/// <summary>
	/// Returns early while isEnabled is set or when the row lacks bit 0x100. With a pending command
	/// manager, the bit is cleared only if the cell wraps or rotates text, and that row is
	/// reported. Without one, the bit is cleared unconditionally. The mask 0xFEFF removes only bit
	/// 0x100.
	/// </summary>
	internal void ClearUnusedFlag(int row, int column)
	{
		if (isEnabled || ((uint)rowFlagMap.GetValue(row) & 0x100u) == 0)
		{
			return;
		}
		IWorkbookNotifier notifier = workbookSet.GetPendingCommandManager();
		if (notifier != null)
		{
			CellFormat2 format = GetCellAt(row, column);
			if (format.WrapText() || format.HasTextRotation())
			{
				rowFlagMap.SetValue(row, (ushort)((ushort)rowFlagMap.GetValue(row) & 0xFEFFu));
				notifier.OnActiveCellChanged(this, row, row);
			}
		}
		else
		{
			rowFlagMap.SetValue(row, (ushort)((ushort)rowFlagMap.GetValue(row) & 0xFEFFu));
		}
	}

	/// <summary>
	/// num and value track the lowest and highest rows changed. They start at RowBoundary and -1,
	/// so when nothing changes num stays above value and no notification is sent. Example: rows
	/// 10–20, where only the run 10–14 has AutoFitted, reports rows 10 to 14.
	/// </summary>
	internal void ClearRowFlags(int firstRow, int lastRow)
	{
		int num = SpreadsheetLimits.RowBoundary;
		int value = -1;
		while (true)
		{
			rowFlagMap.GetRangeAt(firstRow, out int start, out int end, out int rawFlags);
			RowFlags flags = (RowFlags)(ushort)rawFlags;
			if ((flags & RowFlags.AutoFitted) != 0)
			{
				if (end > lastRow)
				{
					end = lastRow;
				}
				// Clears bit 0x100 in every run that has AutoFitted, trimming the last run to
				// lastRow.
				rowFlagMap.SetRangeValue(firstRow, end, (ushort)flags & 0xFEFF);
				if (num > firstRow)
				{
					num = firstRow;
				}
				value = Math.Max(value, end);
			}
			firstRow = end + 1;
			if (firstRow > lastRow)
			{
				break;
			}
		}
		if (num > value)
		{
			return;
		}
		IWorkbookNotifier notifier = workbookSet.GetPendingCommandManager();
		if (notifier != null)
		{
			notifier.OnActiveCellChanged(this, num, value);
		}
	}

	/// <summary>
	/// SetRowsFlag gets the column bounds. Columns beyond the allocated stores are clipped. Each
	/// remaining store clears lastRow - firstRow + 1 rows starting at firstRow.
	/// </summary>
	internal void ClearCellRange(int firstRow, int firstColumn, int lastRow, int lastColumn, bool clearHyperlinks)
	{
		if (clearHyperlinks)
		{
			Hyperlinks2.RemoveInRange(firstRow, firstColumn, lastRow, lastColumn);
		}
		SetRowsFlag(firstColumn, lastColumn, false);
		RunStore[] array = columnStores;
		if (lastColumn >= array.Length)
		{
			lastColumn = array.Length - 1;
		}
		for (int i = firstColumn; i <= lastColumn; i++)
		{
			array[i].SplitAt(firstRow, lastRow - firstRow + 1, true);
		}
	}

	/// <summary>
	/// Only removes comments inside the rectangle from the shape collection, and only when a
	/// collection exists.
	/// </summary>
	internal void MoveShapes(int firstRow, int firstColumn, int lastRow, int lastColumn)
	{
		DrawingTypes.ShapeImpl.ShapeCollection collection = shapes;
		if (collection != null)
		{
			collection.RemoveComments(firstRow, firstColumn, lastRow, lastColumn);
		}
	}

	/// <summary>
	/// Passes the rectangle to the conditional format cache's UpdateRanges.
	/// </summary>
	internal void ResizeRows(int firstRow, int firstColumn, int lastRow, int lastColumn)
	{
		ConditionalFormats.UpdateRanges(firstRow, firstColumn, lastRow, lastColumn);
	}

	internal void ClearRowCache()
	{
		ConditionalFormats.RemoveEmpty();
	}

	internal void SetColumnStyle(CellArea range)
	{
		ConditionalFormats.UpdateForRanges(range);
	}

	/// <summary>
	/// Passes the rectangle to the data validation set's MoveItems.
	/// </summary>
	internal void SetColumnWidths(int firstRow, int firstColumn, int lastRow, int lastColumn)
	{
		DataValidations.MoveItems(firstRow, firstColumn, lastRow, lastColumn);
	}

	/// <summary>
	/// format is null when clearToNull is set, and otherwise the workbook's GetChartsSubstream
	/// value. flag means the column layer no longer yields format by itself, and flag2 means the
	/// same for the row layer. When either is set and clearCells is true, cells get explicit
	/// formats so they still resolve to format.
	/// </summary>
	internal void ClearRange(int firstRow, int firstColumn, int lastRow, int lastColumn, bool clearRowStyles, bool clearColumnStyles, bool clearCells, bool clearToNull, bool removeMerges)
	{
		if (removeMerges)
		{
			RemoveMergedAreas(firstRow, firstColumn, lastRow, lastColumn);
		}
		ClearRowFlags(firstRow, lastRow);
		bool flag = false;
		CellFormat2 format = (clearToNull ? null : parentWorkbook.GetChartsSubstream());
		if (clearColumnStyles)
		{
			// Clearing the whole width resets the column map to a single default instead of
			// touching individual spans.
			if (firstColumn == 0 && lastColumn == SpreadsheetLimits.MaxColumnIndex)
			{
				columnFormatMap.Clear();
				columnFormatMap.SetDefaultValue(format);
			}
			else if (columnFormatMap.DefaultValue() == format)
			{
				columnFormatMap.ApplyRange(firstColumn, lastColumn);
			}
			else
			{
				flag = true;
				columnFormatMap.SetRange(firstColumn, lastColumn, format);
			}
		}
		else
		{
			// Column styles are kept here, so flag is set when the map cannot fit the columns or
			// its default is neither null nor the workbook's GetChartsSubstream value.
			flag = !columnFormatMap.CanFit(firstColumn, lastColumn) || (columnFormatMap.DefaultValue() != null && columnFormatMap.DefaultValue() != parentWorkbook.GetChartsSubstream());
		}
		bool flag2 = false;
		if (clearRowStyles)
		{
			if (!flag)
			{
				rowFormatMap.ApplyRange(firstRow, lastRow);
			}
			else
			{
				flag2 = true;
				rowFormatMap.SetRange(firstRow, lastRow, format);
			}
		}
		else
		{
			flag2 = !rowFormatMap.CanFit(firstRow, lastRow);
		}
		if (clearCells && (flag2 || flag))
		{
			for (int i = firstColumn; i <= lastColumn; i++)
			{
				if (i < columnCellFormats.Length)
				{
					columnCellFormats[i].ApplyRange(firstRow, lastRow);
				}
				if (flag2)
				{
					// Walks the row-format runs with NextBoundary, capped at lastRow + 1, and
					// writes format only where the current cell format differs. Example: rows 5–20
					// with a boundary at 8 handle rows 5–7, then continue from 8.
					int num = firstRow;
					while (num <= lastRow)
					{
						CellFormat2 cellFormat = GetCellAt(num, i);
						int num2 = Math.Min(rowFormatMap.NextBoundary(num), lastRow + 1);
						if (cellFormat != format)
						{
							EnsureColumn(i);
							columnCellFormats[i].SetRange(num, num2 - 1, format);
						}
						num = num2;
					}
				}
				else if (!clearRowStyles && columnFormatMap[i] != format)
				{
					EnsureColumn(i);
					columnCellFormats[i].SetRange(firstRow, lastRow, format);
				}
			}
			return;
		}
		// Neither layer changed, so existing column cell formats only get ApplyRange, clipped to
		// the columns that exist.
		if (lastColumn >= columnCellFormats.Length)
		{
			lastColumn = columnCellFormats.Length - 1;
		}
		for (int j = firstColumn; j <= lastColumn; j++)
		{
			columnCellFormats[j].ApplyRange(firstRow, lastRow);
		}
	}

	/// <summary>
	/// Compacts the array in place and keeps order. Only merges lying fully within the bounds are
	/// removed; partly overlapping ones stay. Example: [A,B,C,D] with B and D inside becomes [A,C]
	/// with a count of 2. The scan then stops, because num has passed the new count.
	/// </summary>
	internal void RemoveMergedAreas(int firstRow, int firstColumn, int lastRow, int lastColumn)
	{
		int num = 0;
		while (true)
		{
			if (num >= mergedAreaCount)
			{
				return;
			}
			if (struct96_0[num].IsWithinBounds(firstRow, firstColumn, lastRow, lastColumn))
			{
				int num2 = num;
				while (++num < mergedAreaCount)
				{
					if (!struct96_0[num].IsWithinBounds(firstRow, firstColumn, lastRow, lastColumn))
					{
						struct96_0[num2++] = struct96_0[num];
					}
				}
				mergedAreaCount = num2;
			}
			num++;
		}
	}

	/// <summary>
	/// Only removes hyperlinks in the rectangle.
	/// </summary>
	internal void ClearCellFormulas(int firstRow, int firstColumn, int lastRow, int lastColumn)
	{
		Hyperlinks2.RemoveInRange(firstRow, firstColumn, lastRow, lastColumn);
	}

	/// <summary>
	/// Each Dispose must take its own node out of linkedItems. The loop ends only when the list is
	/// empty.
	/// </summary>
	internal void DisposeLinkedItems()
	{
		if (linkedItems != null)
		{
			while (linkedItems.Count != 0)
			{
				linkedItems.First.Value.Dispose();
			}
		}
	}

	/// <summary>
	/// Every column store's segments are reset before the stores are swapped for EmptyRowBlocks.
	/// ResetState runs last, replacing the ConditionalFormats and DataValidations objects that were
	/// just cleared.
	/// </summary>
	internal void ClearAll()
	{
		isEnabled = true;
		RunStore[] array = columnStores;
		foreach (RunStore runs in array)
		{
			runs.ResetSegments();
		}
		columnStores = EmptyRowBlocks;
		DisposeLinkedItems();
		if (!(shapes is null))
		{
			shapes.Release(false);
			shapes = null;
		}
		ConditionalFormats.Clear();
		DataValidations.Clear2(this);
		ResetState();
	}

	/// <summary>
	/// Looks up name with the formatter's IndexOf, passing this sheet's name along with it.
	/// </summary>
	internal int FindStyleIndex(CharBuffer name)
	{
		return workbookSet.method_79().IndexOf(ref sheetName, ref name);
	}

	/// <summary>
	/// Setting IsLoading turns on the array-formula checks in ApplyRangeAttributes.
	/// </summary>
	internal void MarkDirty()
	{
		IsLoading = true;
	}

	private void RefreshVisibility()
	{
		WorkbookContext context = workbookSet;
		CalcEngine engine = context.calcEngine;
		if (isDrawingDirty | (engine.HasPendingWork() & context.IsCalcFlagged()))
		{
			SetRowsFlag(0, 16383, false);
		}
	}

	/// <summary>
	/// An active auto filter forces skipHidden. The state's ArgumentCount and ColumnEnd act as the
	/// column bounds, and ReferenceDepth and RowEnd as the row bounds. Columns are clipped to the
	/// allocated stores and rows to each store's length.
	/// </summary>
	internal void ApplyToRange(ref CalcEngine.EvalState state, FormulaNodes.AggregateFunction function, FormulaNodes.AggregateFunction.AggregateKind kind, bool skipHidden)
	{
		if (this.IsAutoFilterActive())
		{
			skipHidden = true;
		}
		isDrawingDirty = true;
		int firstRow = state.ReferenceDepth;
		int lastRow = state.RowEnd;
		RunStore[] array = columnStores;
		int num = Math.Min(state.ColumnEnd, array.Length - 1);
		for (int num2 = state.ArgumentCount; num2 <= num; num2++)
		{
			RunStore runs = array[num2];
			int num3 = Math.Min(lastRow, runs.Length() - 1);
			if (skipHidden)
			{
				// The run search starts at the middle segment. Only runs with bit 8 clear are
				// passed on, with the state's row bounds narrowed to each run. Example: rows 0–9
				// with rows 3–4 flagged calls CopyValues for rows 0–2 and 5–9. The state keeps the
				// last narrowed bounds afterward.
				int segmentIndex = rowFlagMap.SegmentCount() / 2;
				RangeMap2.Segment segment = default(RangeMap2.Segment);
				for (int i = firstRow; i <= num3; i = segment.GetEnd() + 1)
				{
					rowFlagMap.GetNextRange(i, ref segmentIndex, ref segment);
					if (((uint)segment.GetValue() & 8u) == 0)
					{
						if (segment.GetEnd() > num3)
						{
							segment.SetEnd(num3);
						}
						state.ReferenceDepth = i;
						state.RowEnd = segment.GetEnd();
						runs.CopyValues(ref state, function, kind);
					}
				}
			}
			else
			{
				runs.CopyValues(ref state, function, kind);
			}
		}
	}

	/// <summary>
	/// Chooses a reference node. For the cursor's own store, it is the cell node at the current row
	/// of the formula's sheet. Otherwise it is this sheet's chain1 if this is the formula sheet,
	/// the workbook's chain1 if the workbooks match, and else the compiler's chain1. If that node's
	/// Kind is above the current node's Kind, the current node becomes their common ancestor,
	/// PendingCount resets, and the method returns true.
	/// </summary>
	internal bool UpdateCellCursor(ref CalcEngine.EvalState state, RunStore runs)
	{
		BlockNode node;
		if (state.evalCursor.method_54() == runs)
		{
			node = state.get_Formula().GetCell(state.Book, state.CurrentRow());
		}
		else if (this == state.get_Formula())
		{
			node = chain1;
		}
		else if (GetParentWorkbook() == state.ParentWorkbook())
		{
			node = GetParentWorkbook().chain1;
		}
		else
		{
			node = state.Compiler.chain1;
		}
		if (state.CurrentNode is null)
		{
			if (node.Kind() > state.FormulaSource().Kind())
			{
				state.CurrentNode = node.FindCommonAncestor(state.FormulaSource(), state.evalCursor.method_54());
				state.PendingCount = 0;
				return true;
			}
		}
		else if (node.Kind() > state.CurrentNode.Kind())
		{
			state.CurrentNode = node.FindCommonAncestor(state.CurrentNode, null);
			state.PendingCount = 0;
			return true;
		}
		return false;
	}

	internal bool ApplyCellFilter(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode node, FormulaNodes.EvalMode mode)
	{
		int lastColumn = state.ColumnEnd;
		// The cursor update is tried first when the current row lies outside the column span, the
		// formula belongs to another sheet, or the span covers more than one column. A true result
		// ends the search early.
		if (state.CurrentRow() < state.ArgumentCount || state.CurrentRow() > lastColumn || state.get_Formula() != this || lastColumn > state.ArgumentCount)
		{
			if (UpdateCellCursor(ref state, null))
			{
				return true;
			}
		}
		if (lastColumn >= columnStores.Length)
		{
			lastColumn = columnStores.Length - 1;
		}
		for (int i = state.ArgumentCount; i <= lastColumn; i++)
		{
			RunStore runs = columnStores[i];
			// The cursor is updated only for the store it already points at. The result is passed
			// to TryMergeSegment as cursorMoved.
			bool cursorMoved = runs == state.evalCursor.method_54() && UpdateCellCursor(ref state, runs);
			if (runs.TryMergeSegment(ref state, node, mode, cursorMoved))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Columns beyond the allocated stores are clipped. The first column with a matching run
	/// returns true.
	/// </summary>
	internal bool AnyCellMatches(bool value, int firstRow, int firstColumn, int lastRow, int lastColumn)
	{
		if (lastColumn > columnStores.Length - 1)
		{
			lastColumn = columnStores.Length - 1;
		}
		for (int i = firstColumn; i <= lastColumn; i++)
		{
			if (columnStores[i].HasRunOfKind(value, firstRow, lastRow, false))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// All work is bracketed by BeginEdit and EndEdit on the source's workbook; EndEdit runs in
	/// finally, so it happens even when the copy throws.
	/// </summary>
	internal void CopyFrom(Worksheet2 source)
	{
		source.parentWorkbook.BeginEdit();
		try
		{
			CalcRequest request = CalcRequest.None;
			HasDefaultColWidth = source.HasDefaultColWidth;
			PasteRangeFrom(source, 0, 0, SpreadsheetLimits.MaxRowIndex, SpreadsheetLimits.MaxColumnIndex, 0, 0, SpreadsheetLimits.MaxRowIndex, SpreadsheetLimits.MaxColumnIndex, true, false, false, true, true, false, false, SpreadsheetGear.PasteOperation.None, true, ref request, false, false, false, false, true);
			ConditionalFormats.CopyFrom(source.ConditionalFormats);
			DataValidations.CopyFrom(source.DataValidations);
			AutoPageBreaks = source.AutoPageBreaks;
			EvenOddHeaderFooter.CopyFrom(source.EvenOddHeaderFooter);
			isSpecialSheet = source.isSpecialSheet;
			// The sheet is unregistered while its name is chosen, so the GetSheetByName checks and
			// the new name take effect before EndCopy registers it again.
			BeginCopy();
			CharBuffer name = workbookSet.formulaBuffer;
			int num = 2;
			while (true)
			{
				name.Assign(ref source.sheetName);
				int length = name.Length();
				// A trailing " (n)" is stripped before numbering. Example: "Data (2)" becomes
				// "Data", then tries "Data (2)", then "Data (3)", stopping at the first unused
				// name. pos > 0 keeps a name that starts with "(" from being emptied.
				if (length >= 3 && name.CharAt(length - 1) == ')' && char.IsDigit(name.CharAt(length - 2)))
				{
					int pos = length - 3;
					while (pos > 0 && char.IsDigit(name.CharAt(pos)))
					{
						pos--;
					}
					if (pos > 0 && name.CharAt(pos) == '(' && name.CharAt(pos - 1) == ' ')
					{
						name.SetLength(length = pos - 1);
					}
				}
				name.Append(" (");
				name.AppendInt(num);
				name.Append(')');
				// Names are limited to 31 characters. The excess is cut from the end of the base
				// name, before the suffix, so the number survives. Example: a 30-character base
				// with " (2)" makes 34, so 3 base characters are removed.
				int excess = name.Length() - 31;
				if (excess > 0)
				{
					name.Remove(length - excess, excess);
				}
				if (parentWorkbook.GetSheetByName(name) == null)
				{
					break;
				}
				num++;
			}
			if (source.ProtectedRanges != null)
			{
				ProtectedRanges = new ArrayFormulaLoader(this, source.ProtectedRanges);
				IsRecalcPending = source.IsRecalcPending;
			}
			// The name is built in the shared formulaBuffer, so it is copied into a new CharBuffer
			// before that buffer is reused.
			sheetName = new CharBuffer(ref name);
			EndCopy();
			namesCollection = null;
			OutlinePrefs.CopyFrom(source.OutlinePrefs);
			if (source.pageSetupState != null)
			{
				GetOrCreateCommentStore().CopyFrom(source.pageSetupState);
			}
			IsDefaultSheet = source.IsDefaultSheet;
			IsProtected = source.IsProtected;
			ProtectionPasswordHash = source.ProtectionPasswordHash;
			if (source.shapes != null && source.shapes.Count != 0)
			{
				shapes = new DrawingTypes.ShapeImpl.ShapeCollection(this);
				shapes.CopyFrom(source.shapes);
			}
			TransitionEvaluation = source.TransitionEvaluation;
			TransitionEntry = source.TransitionEntry;
			sheetVisibility = source.sheetVisibility;
			FirstPageHeaderFooter.CopyFrom(source.FirstPageHeaderFooter);
			OutlineSettings.CopyFrom(source.OutlineSettings);
		}
		finally
		{
			source.parentWorkbook.EndEdit();
		}
	}

	internal void BeginCopy()
	{
		parentWorkbook.UnregisterSheet(this);
	}

	internal void EndCopy()
	{
		parentWorkbook.RegisterSheet(this);
	}

	/// <summary>
	/// Acts only when some state flag is set. Flag 0 refreshes the prompt shape and flag 1 commits
	/// the protected ranges. All flags are then zeroed, including any others.
	/// </summary>
	internal void FlushPendingChanges(bool updatePrompt)
	{
		if (stateFlags != 0)
		{
			if (IsFlag0Set())
			{
				SetActiveShape(updatePrompt);
			}
			if (IsFlag1Set())
			{
				CommitComments();
			}
			stateFlags = 0;
		}
	}

	internal bool HasWorkbook()
	{
		return parentWorkbook != null;
	}

	/// <summary>
	/// Only the data-validation prompt shape counts as contained.
	/// </summary>
	internal bool ContainsShape(SpreadsheetGear.Shapes.IShape shape)
	{
		return DataValidations.IsPromptShape(shape);
	}

	/// <summary>
	/// Removing the current prompt shape makes the data-validation set update its prompt shape
	/// without updatePrompt.
	/// </summary>
	internal void RemoveShape(DrawingTypes.ShapeImpl shape)
	{
		if (DataValidations.GetPromptShape() == shape)
		{
			SetActiveShape(false);
		}
	}

	internal DrawingTypes.ShapeImpl GetActiveShape()
	{
		return DataValidations.GetPromptShape();
	}

	private void SetActiveShape(bool updatePrompt)
	{
		DataValidations.UpdatePromptShape(updatePrompt);
		ClearFlag0();
	}

	/// <summary>
	/// Commits only when ProtectedRanges exists, but clears flag 1 in every case.
	/// </summary>
	private void CommitComments()
	{
		if (ProtectedRanges != null)
		{
			ProtectedRanges.Commit();
		}
		ClearFlag1();
	}
}
