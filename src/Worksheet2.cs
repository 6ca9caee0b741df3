/*
 * Manages a worksheet's auto filter, per-cell region records, tab colour, low-level cell writes
 * through IValues, and the public sheet properties such as Name, Visible, protection, used range,
 * copying and formula evaluation. Cell contents live in columnStores, one RunStore per column, so
 * range operations clamp their last column to that array and treat columns beyond it as empty. The
 * auto filter object is held in ProtectedRanges, and IsRecalcPending records whether it has active
 * criteria; creating one first expands the requested range to the surrounding data region. Most
 * setters call BeginAccess first and raise ApplyChange with a SheetChangeKind only when the stored
 * value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Text;

internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, SpreadsheetGear.IPrintable, SpreadsheetGear.IWorksheet, SpreadsheetGear.ISheet, SpreadsheetGear.Advanced.Cells.IValues, ITabStyle, SpreadsheetGear.ITab
{
	/// <summary>
	/// The sheet's auto filter object, or null when the sheet has none; AutoFilter, AutoFilterMode
	/// and every filter helper below read it.
	/// </summary>
	private Worksheet2.ArrayFormulaLoader ProtectedRanges;

	/// <summary>
	/// True while the auto filter has active criteria: set by FilterColumn, recomputed by
	/// RefreshAutoFilterState and cleared by RemoveAutoFilter.
	/// </summary>
	private bool IsRecalcPending;

	/// <summary>
	/// Created lazily by AddOrGetCellRegion under a lock; while it is null, ForEachCellRegion
	/// visits nothing.
	/// </summary>
	private Worksheet2.CellAddress.AddressCache cellRegions;

	internal int calcOrder;

	private bool backgroundDirty;

	private bool IsLoading;

	private bool isDrawingDirty;

	internal const double DefaultColumnWidth = 9.0;

	internal const double DefaultHeaderOffset = -5.0;

	internal const double DefaultPageScale = 2.0;

	/// <summary>
	/// Created lazily by Cells as an area covering the whole sheet, then reused.
	/// </summary>
	private Worksheet2.CellArea cellsRange;

	private RangeMap[] columnCellFormats;

	private RangeMap2 columnFlagMap;

	/// <summary>
	/// Holds a default value in stored units; StandardWidth converts it to and from widths through
	/// the view metrics.
	/// </summary>
	internal RangeMap2 columnWidths;

	private RangeMap columnFormatMap;

	private Worksheet2.BorderCache ConditionalFormats;

	private Worksheet2.DataValidationSet DataValidations;

	private bool AutoPageBreaks;

	private ViewMetrics viewMetrics;

	/// <summary>
	/// Set once the StandardWidth setter has stored a width, so the first assignment is stored even
	/// when it equals the current width.
	/// </summary>
	private bool HasDefaultColWidth;

	private Worksheet2.ConditionalFormatList EvenOddHeaderFooter;

	private int cachedRowCount;

	private bool isEnabled;

	private int mergedAreaCount;

	private CellRange[] struct96_0;

	private int mergeVersion;

	private long changeSequence;

	private CharBuffer sheetName;

	internal FormulaNodes.CellReference3.CellRecordInfo.CellLinkNode namesCollection;

	private Worksheet2.OutlinePrefs2 OutlinePrefs;

	private Worksheet2.PageSetup2 pageSetupState;

	private bool IsDefaultSheet;

	private bool recalcPending;

	private SlotPool<CharBuffer> stringSlots;

	private RangeMap2 rowFlagMap;

	internal RangeMap2 rowHeights;

	private RangeMap rowFormatMap;

	private DrawingTypes.ShapeImpl.ShapeCollection shapes;

	private Worksheet2.SheetStateFlags stateFlags;

	internal bool IsWritingSheet;

	private SpreadsheetGear.ISheet sheetView;

	private bool TransitionEvaluation;

	private bool TransitionEntry;

	private SpreadsheetGear.SheetType SheetKind;

	/// <summary>
	/// The CellArea handed out by UsedRange, built from fullUsedRange on first request and reused
	/// afterwards.
	/// </summary>
	private Worksheet2.CellArea cachedMergePlan;

	private CellRange struct96_1;

	private CellRange storedCellRange;

	private CellRange formattedRange;

	private bool usedRangeDirty;

	private bool usedRangeValid;

	private CellRange fullUsedRange;

	private SpreadsheetGear.SheetVisibility sheetVisibility;

	private Worksheet2.ConditionalFormatList FirstPageHeaderFooter;

	private Worksheet2.ColumnOutline OutlineSettings;

	private ConditionalRule.ConditionalRuleList Hyperlinks2;

	internal CharBuffer codeName;

	internal bool IsProtected;

	/// <summary>
	/// A nonzero value stops ProtectContents from being switched off.
	/// </summary>
	internal ushort ProtectionPasswordHash;

	internal ColorValue2 tabColor;

	private LinkedList<Worksheet2.CellArea.CellRangeSegment> linkedItems;

	private bool isLoading;

	/// <summary>
	/// The four constants are distinct bit values: 7 covers the low three bits, leaving 8, 16 and
	/// 32 free for the other flags.
	/// </summary>
	private const int OutlineLevelMask = 7;

	private const int HiddenRowFlag = 8;

	private const int CollapsedFlag = 16;

	private const int CustomWidthFlag = 32;

	/// <summary>
	/// Reports the active-criteria flag, not whether a filter exists; AutoFilterMode answers that.
	/// </summary>
	internal bool IsAutoFilterActive()
	{
		return this.IsRecalcPending;
	}

	/// <summary>
	/// Applies criteria to rows row through lastRow of the column's runs. The third argument is
	/// true only when no criteria were active before this call, and the flag is set afterwards.
	/// </summary>
	internal void FilterColumn(int row, int column, int lastRow, Worksheet2.ArrayFormulaLoader.FilterColumn.AutoFilterCriteria criteria)
	{
		this.GetColumnRuns(column).ApplyUpdates(row, lastRow, !this.IsRecalcPending, criteria);
		this.IsRecalcPending = true;
	}

	internal void RefreshAutoFilterState()
	{
		// False whenever there is no filter; otherwise the filter object decides.
		this.IsRecalcPending = (this.ProtectedRanges != null && this.ProtectedRanges.HasActiveFilters());
	}

	internal Worksheet2.ArrayFormulaLoader GetAutoFilter()
	{
		return this.ProtectedRanges;
	}

	internal bool IsShapeInAutoFilter(DrawingTypes.ShapeImpl shape)
	{
		// A sheet without an auto filter filters no shapes.
		return this.ProtectedRanges != null && this.ProtectedRanges.IsShapeFiltered(shape);
	}

	private bool IsAutoFilterEnabled()
	{
		return this.IsRecalcPending;
	}

	/// <summary>
	/// Saves the evaluation stack position and resets the stack. For a stored column it sets the
	/// row bounds on the state, runs CalculateIfNeeded when HasRunOfKind finds a match in
	/// top..bottom, writes the runs and restores the stack. The saved position is returned in every
	/// case; for a column past columnStores the stack is left reset.
	/// </summary>
	private int RenderCellRange(ref CalcEngine.EvalState state, int column, int top, int bottom)
	{
		int position = state.stack.GetPosition();
		state.stack.Reset();
		if (column < this.columnStores.Length)
		{
			state.ReferenceDepth = top;
			state.RowEnd = bottom;
			if (this.columnStores[column].HasRunOfKind(false, top, bottom, false))
			{
				base.workbookSet.calcEngine.CalculateIfNeeded(false);
			}
			this.columnStores[column].WriteRuns(ref state);
			state.stack.Restore(position);
		}
		return position;
	}

	/// <summary>
	/// Averages the numbers ApplyToRange accumulates in one column. For example, 2 and 4 give sum 6
	/// and count 2, so the result is 3. A count of zero throws, and that includes every call with
	/// top &gt; bottom.
	/// </summary>
	private double CalculateDynamicAverage(int column, int top, int bottom)
	{
		double sum = 0.0;
		int count = 0;
		if (top <= bottom)
		{
			this.AccumulateNumericRange(top, column, bottom, column, ref sum, ref count);
		}
		if (count == 0)
		{
			throw new InvalidOperationException("Dynamic averages require at least one numeric value.");
		}
		return sum / count;
	}

	private void AccumulateNumericRange(int top, int firstColumn, int bottom, int lastColumn, ref double sum, ref int count)
	{
		// Columns past the last store hold no values; if firstColumn is beyond the clamp the loop
		// adds nothing.
		if (lastColumn >= this.columnStores.Length)
		{
			lastColumn = this.columnStores.Length - 1;
		}
		while (firstColumn <= lastColumn)
		{
			this.columnStores[firstColumn].ApplyToRange(top, bottom, ref sum, ref count);
			firstColumn++;
		}
	}

	/// <summary>
	/// Moves the stack to the given position and then one step further.
	/// </summary>
	private void AdvanceRowCursor(ref CalcEngine.EvalState state, int position)
	{
		state.stack.SetPosition(position);
		state.stack.MoveNext();
	}

	internal Worksheet2.ArrayFormulaLoader.FilterColumn GetAutoFilterColumn(int column)
	{
		if (this.ProtectedRanges != null)
		{
			return this.ProtectedRanges.GetColumn(column);
		}
		return null;
	}

	/// <summary>
	/// Requires an existing filter. Its range is taken before Remove so the visibility change can
	/// still be committed on that area after the object is dropped. The sheet-level filter database
	/// name is deleted too, if it exists.
	/// </summary>
	private void RemoveAutoFilter(bool restore)
	{
		Worksheet2.CellArea range = this.ProtectedRanges.GetRange();
		this.ProtectedRanges.Remove(restore);
		this.ProtectedRanges = null;
		this.IsRecalcPending = false;
		SpreadsheetGear.IName name = this.Names[this.GetFormatter().FilterDatabaseName];
		if (name != null)
		{
			name.Delete();
		}
		this.SetFlag1();
		range.CommitChange(CalcRequest.Visibility);
	}

	/// <summary>
	/// Looks up the sheet-level name called by the formatter's FilterDatabaseName. It succeeds only
	/// when that name's formula is a FormulaSelector and then reads area (0, 0); otherwise range is
	/// default and the result is false.
	/// </summary>
	private bool TryGetAutoFilterRange(out FormulaNodes.CellReference3 reference, out CellRange range)
	{
		reference = (FormulaNodes.CellReference3)this.Names[this.GetFormatter().FilterDatabaseName];
		if (reference != null && reference.Formula() is FormulaNodes.FormulaSelector)
		{
			((FormulaNodes.FormulaSelector)reference.Formula()).GetArea(0, 0, out range);
			return true;
		}
		range = default(CellRange);
		return false;
	}

	/// <summary>
	/// When expansion finds no data, no filter is created and ProtectedRanges keeps its prior
	/// value.
	/// </summary>
	private void CreateAutoFilter(CellRange range)
	{
		if (this.ExpandAutoFilterRange(ref range))
		{
			this.ProtectedRanges = new Worksheet2.ArrayFormulaLoader(this, range);
			this.ProtectedRanges.Initialize();
		}
	}

	/// <summary>
	/// A filter on a different range is replaced. flag records whether any filter existed before
	/// the call, so when ApplyFilter throws, only a filter created by this call is removed before
	/// the exception propagates.
	/// </summary>
	private void ApplyAutoFilter(CellRange range, int field, object criteria1, SpreadsheetGear.AutoFilterOperator filterOperator, object criteria2, bool visibleDropDown)
	{
		bool flag;
		if (!(flag = (this.ProtectedRanges != null)))
		{
			this.CreateAutoFilter(range);
		}
		else if (!this.ProtectedRanges.MatchesRange(range))
		{
			this.RemoveAutoFilter(true);
			this.CreateAutoFilter(range);
		}
		if (this.ProtectedRanges != null)
		{
			try
			{
				this.ProtectedRanges.ApplyFilter(field, criteria1, filterOperator, criteria2, visibleDropDown);
			}
			catch
			{
				if (!flag && this.ProtectedRanges != null)
				{
					this.RemoveAutoFilter(true);
				}
				throw;
			}
		}
	}

	/// <summary>
	/// A neighbouring column joins the filter region only if it has a store and HasContiguousRun
	/// spans top..bottom.
	/// </summary>
	private static bool IsRowInFilterRange(RunStore[] blocks, int column, int top, int bottom)
	{
		return column < blocks.Length && blocks[column].HasContiguousRun(top, bottom);
	}

	/// <summary>
	/// True when any column in the clamped span has a segment containing the row; used to trim
	/// empty top and bottom rows.
	/// </summary>
	private static bool ContainsRowInRange(RunStore[] blocks, int row, int firstColumn, int lastColumn)
	{
		if (lastColumn >= blocks.Length)
		{
			lastColumn = blocks.Length - 1;
		}
		while (firstColumn <= lastColumn)
		{
			if (blocks[firstColumn].IsWithinSegment(row))
			{
				return true;
			}
			firstColumn++;
		}
		return false;
	}

	/// <summary>
	/// In each column, while the row just above current falls inside a segment, current jumps to
	/// that segment's start; columns shorter than current are skipped. Passes repeat until none
	/// moves, because a jump in a later column can expose a segment in an earlier one. For example,
	/// with row 5, column A segment 2..4 and column B segment 0..1, the first pass reaches 2 and
	/// then 0, and the second pass changes nothing. row is updated, and true returned, only when it
	/// moved.
	/// </summary>
	private static bool ExtendRowsUpward(RunStore[] blocks, ref int row, int firstColumn, int lastColumn)
	{
		if (lastColumn >= blocks.Length)
		{
			lastColumn = blocks.Length - 1;
		}
		int current = row;
		int previous;
		do
		{
			previous = current;
			int column = firstColumn;
			while (column <= lastColumn)
			{
				RunStore block = blocks[column];
				if (current <= block.Length())
				{
					while (current != 0)
					{
						int segmentIndex = block.FindSegmentIndex(current - 1);
						// The segment found for current - 1 ends above that row, so there is no
						// cell directly above and the walk stops.
						if (current - 1 > block.runSegments.Items[segmentIndex].EndIndex())
						{
							break;
						}
						current = block.runSegments.Items[segmentIndex].startIndex;
					}
				}
				column++;
			}
		}
		while (current != previous);
		if (current == row)
		{
			return false;
		}
		row = current;
		return true;
	}

	/// <summary>
	/// Mirror of ExtendRowsUpward, looking at the row below current. An Error run kind stops the
	/// walk in that column. A Formula run jumps to the lastRow of its bounds entry, unless that
	/// entry's method_37() is empty. Any other kind jumps to the end of its segment. Passes repeat
	/// over all columns until current stops changing.
	/// </summary>
	private static bool ExtendRowsDownward(RunStore[] blocks, ref int row, int firstColumn, int lastColumn)
	{
		if (lastColumn >= blocks.Length)
		{
			lastColumn = blocks.Length - 1;
		}
		int current = row;
		int previous;
		do
		{
			previous = current;
			int column = firstColumn;
			while (column <= lastColumn)
			{
				RunStore block = blocks[column];
				for (;;)
				{
					int segmentIndex = block.FindSegmentIndex(current + 1);
					RunStore.RunKind kind = block.GetRunKind(current + 1, segmentIndex);
					if (kind == RunStore.RunKind.Error)
					{
						break;
					}
					if (kind == RunStore.RunKind.Formula)
					{
						// The result slot index is the segment's dataOffset plus the row's offset
						// within the segment; GetNodeIndex on that slot selects the entry in the
						// Lookups bounds array.
						int boundsIndex = block.resultSlotStore.items[block.runSegments.Items[segmentIndex].dataOffset + (current + 1 - block.runSegments.Items[segmentIndex].startIndex)].GetNodeIndex();
						RunStore.RunBounds[] bounds = block.Lookups();
						if (bounds[boundsIndex].method_37().IsEmpty())
						{
							break;
						}
						current = bounds[boundsIndex].lastRow;
					}
					else
					{
						current = block.runSegments.Items[segmentIndex].EndIndex();
					}
				}
				column++;
			}
		}
		while (current != previous);
		if (current == row)
		{
			return false;
		}
		row = current;
		return true;
	}

	/// <summary>
	/// Returns the largest Length() - 1 over the columns; for example, lengths 10 and 25 give 24.
	/// It expects firstColumn &lt;= lastColumn within blocks, which the trimming in
	/// ExpandAutoFilterRange ensures.
	/// </summary>
	private static int MaxRowSpan(RunStore[] blocks, int firstColumn, int lastColumn)
	{
		int maxRow = blocks[firstColumn].Length() - 1;
		while (++firstColumn <= lastColumn)
		{
			int lastRow = blocks[firstColumn].Length() - 1;
			if (maxRow < lastRow)
			{
				maxRow = lastRow;
			}
		}
		return maxRow;
	}

	/// <summary>
	/// Grows the range to the surrounding data region and then trims empty edges. A single cell
	/// grows up, down, left and right; a larger range only grows downward, because extendSides and
	/// extendUp stay false. The range is changed only when at least one row and one column remain,
	/// and false is returned otherwise.
	/// </summary>
	internal bool ExpandAutoFilterRange(ref CellRange range)
	{
		bool singleCell = range.IsSingleCell();
		bool extendSides = singleCell;
		bool extendUp = singleCell;
		bool needUp = singleCell;
		bool needDown = true;
		bool needLeft = extendSides;
		bool needRight = extendSides;
		RunStore[] blocks = this.columnStores;
		int top = range.Top();
		int bottom = range.Bottom();
		int left = range.FirstColumn();
		int right = range.LastColumn();
		bool result;
		// Growth in one direction can enable growth in another, so each sideways step re-arms
		// downward growth (and upward growth for a single cell), and growing rows re-arms the
		// sides. The loop ends when no direction is pending.
		for (;;)
		{
			if (needUp)
			{
				if (Worksheet2.ExtendRowsUpward(blocks, ref top, left, right))
				{
					needRight = (needLeft = extendSides);
				}
				needUp = false;
			}
			if (needDown)
			{
				if (Worksheet2.ExtendRowsDownward(blocks, ref bottom, left, right))
				{
					needRight = (needLeft = extendSides);
				}
				needDown = false;
			}
			if (needLeft)
			{
				while (left != 0 && Worksheet2.IsRowInFilterRange(blocks, left - 1, top, bottom))
				{
					left--;
					needUp = extendUp;
					needDown = true;
				}
				needLeft = false;
			}
			if (needRight)
			{
				while (right < blocks.Length - 1 && Worksheet2.IsRowInFilterRange(blocks, right + 1, top, bottom))
				{
					right++;
					needUp = extendUp;
					needDown = true;
				}
				needRight = false;
			}
			if (!needUp && !needDown && !needLeft && !needRight)
			{
				break;
			}
		}
		// The starting range may reach past the stored columns.
		if (right >= blocks.Length)
		{
			right = blocks.Length - 1;
		}
		// Drops leading and trailing columns that have no contiguous run over the rows.
		while (left <= right && !Worksheet2.IsRowInFilterRange(blocks, left, top, bottom))
		{
			left++;
		}
		if (left <= right)
		{
			while (right > left && !Worksheet2.IsRowInFilterRange(blocks, right, top, bottom))
			{
				right--;
			}
			// No row past the longest remaining column can hold data.
			int maxRow = Worksheet2.MaxRowSpan(blocks, left, right);
			if (bottom > maxRow)
			{
				bottom = maxRow;
			}
			// Moves top and bottom inward past rows with no cell in any remaining column.
			while (!Worksheet2.ContainsRowInRange(blocks, top, left, right))
			{
				top++;
			}
			while (bottom > top)
			{
				if (Worksheet2.ContainsRowInRange(blocks, bottom, left, right))
				{
					break;
				}
				bottom--;
			}
		}
		if (top > bottom || left > right)
		{
			result = false;
		}
		else
		{
			range.SetBounds(top, left, bottom, right);
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Each address is handed to the action with one shared CellSortKey built for this sheet, in no
	/// particular order. Nothing runs while the cache is null.
	/// </summary>
	internal void ForEachCellRegion(Action<CellSortKey> action)
	{
		Worksheet2.CallbackHolder holder = new Worksheet2.CallbackHolder();
		holder.OnProcess = action;
		if (this.cellRegions != null)
		{
			Worksheet2.CallbackInvoker invoker = new Worksheet2.CallbackInvoker();
			invoker.Callback = holder;
			invoker.SortKey = new CellSortKey(this);
			this.cellRegions.ForEachUnordered(new Action<Worksheet2.CellAddress>(invoker.Invoke));
		}
	}

	internal void AddOrGetCellRegion(int row, int column, ReferenceState state, bool flag)
	{
		// Double-checked creation locked on the sheet, so concurrent callers end up sharing a
		// single cache.
		if (this.cellRegions == null)
		{
			Worksheet2 owner = this;
			lock (owner)
			{
				if (this.cellRegions == null)
				{
					this.cellRegions = new Worksheet2.CellAddress.AddressCache();
				}
			}
		}
		Worksheet2.CellRecord record = null;
		Worksheet2.CellAddress.AddressCache cache = this.cellRegions;
		// Lookup and insert happen under the cache's lock, so two callers for the same cell share
		// one record; AddRange then runs outside the lock.
		lock (cache)
		{
			record = (Worksheet2.CellRecord)this.cellRegions.Get(row, column);
			if (record == null)
			{
				record = new Worksheet2.CellRecord(row, column);
				this.cellRegions.Add(record);
			}
		}
		record.AddRange(base.workbookSet, state, flag);
	}

	internal ColorValue2 GetTabColor()
	{
		return this.tabColor;
	}

	/// <summary>
	/// Same value as GetTabColor, but it calls BeginAccess first.
	/// </summary>
	ColorValue2 ITabStyle.GetColor()
	{
		this.BeginAccess();
		return this.tabColor;
	}

	/// <summary>
	/// Stores the given colour as the tab colour when it differs from the current one and raises a
	/// TabColor change; an equal colour leaves the sheet untouched.
	/// </summary>
	void ITabStyle.IsEquivalentTo(ColorValue2 color)
	{
		this.BeginAccess();
		if (ColorValue2.AreDifferent(this.tabColor, color))
		{
			this.tabColor = color;
			this.ApplyChange(SheetChangeKind.TabColor);
		}
	}

	SpreadsheetGear.Color SpreadsheetGear.ITab.Color
	{
		get
		{
			this.BeginAccess();
			return this.tabColor.ToColor(this.parentWorkbook, false);
		}
		set
		{
			this.BeginAccess();
			ColorValue2 color = ColorValue2.FromColor(value, false);
			if (ColorValue2.AreDifferent(this.tabColor, color))
			{
				this.tabColor = color;
				this.ApplyChange(SheetChangeKind.TabColor);
			}
		}
	}

	int SpreadsheetGear.ITab.ColorIndex
	{
		get
		{
			this.BeginAccess();
			return CodeMapper.ToOffsetCode(this.tabColor.ToIndex(this.parentWorkbook, false));
		}
		set
		{
			this.BeginAccess();
			ColorValue2 color = ColorValue2.FromIndex(value);
			if (ColorValue2.AreDifferent(this.tabColor, color))
			{
				this.tabColor = color;
				this.ApplyChange(SheetChangeKind.TabColor);
			}
		}
	}

	/// <summary>
	/// The setter keeps the current tint, so changing the theme slot does not reset tint or shade.
	/// </summary>
	SpreadsheetGear.Themes.ColorSchemeIndex SpreadsheetGear.ITab.ThemeColor
	{
		get
		{
			this.BeginAccess();
			return this.tabColor.GetThemeColor(true);
		}
		set
		{
			this.BeginAccess();
			ColorValue2 color = ColorValue2.FromTheme(value, this.tabColor.GetTint());
			if (ColorValue2.AreDifferent(color, this.tabColor))
			{
				this.tabColor = color;
				this.ApplyChange(SheetChangeKind.TabColor);
			}
		}
	}

	double SpreadsheetGear.ITab.TintAndShade
	{
		get
		{
			this.BeginAccess();
			return this.tabColor.GetTintAndShade();
		}
		// Ignored unless the current tab colour is a theme colour; the new tint is combined with
		// the existing theme slot.
		set
		{
			this.BeginAccess();
			if (this.tabColor.GetKind() == ColorValue2.ColorKind.Theme)
			{
				ColorValue2 color = ColorValue2.FromTheme(this.tabColor.GetThemeColor(true), ColorValue2.ToTintValue(value));
				if (ColorValue2.AreDifferent(this.tabColor, color))
				{
					this.tabColor = color;
					this.ApplyChange(SheetChangeKind.TabColor);
				}
			}
		}
	}

	SpreadsheetGear.Advanced.Cells.IValue SpreadsheetGear.Advanced.Cells.IValues.this[int row, int column]
	{
		get
		{
			return this.GetValueAt(row, column);
		}
	}

	/// <summary>
	/// Clamps column2 to the stored columns and calls the action for numbers in rows row1..row2,
	/// column by column from left to right.
	/// </summary>
	void SpreadsheetGear.Advanced.Cells.IValues.ForEachNumber(int row1, int column1, int row2, int column2, Action<double> action)
	{
		if (column2 >= this.columnStores.Length)
		{
			column2 = this.columnStores.Length - 1;
		}
		while (column1 <= column2)
		{
			this.columnStores[column1++].ForEachNumber(row1, row2, action);
		}
	}

	/// <summary>
	/// Acts only when the row lies inside a segment of a stored column. It removes that one cell,
	/// so clearing an empty cell raises no change notification.
	/// </summary>
	void SpreadsheetGear.Advanced.Cells.IValues.Clear(int row, int column)
	{
		if (column < this.columnStores.Length)
		{
			RunStore block = this.columnStores[column];
			if (block.IsWithinSegment(row))
			{
				block.SplitAt(row, 1, true);
				this.SetRowFlag(column, false);
				this.NotifyCellChange(row, column, false);
			}
		}
	}

	bool SpreadsheetGear.Advanced.Cells.IValues.IsValidNumber(double value)
	{
		// Reports whether the value is finite.
		return MathHelper.IsFinite(ref value);
	}

	void SpreadsheetGear.Advanced.Cells.IValues.SetError(int row, int column, SpreadsheetGear.ValueError error)
	{
		// Every IValues setter here writes the cell, calls SetRowFlag with true only for formulas,
		// and then notifies the change.
		this.SetCellError(row, column, error);
		this.SetRowFlag(column, false);
		this.NotifyCellChange(row, column, false);
	}

	private void SetCellFormula(int row, int column, FormulaNodes.FormulaNode formula)
	{
		this.EnsureRowBlocks(column)[column].SetFormula(row, formula, true);
	}

	/// <summary>
	/// Parses the cursor's text as a cell formula anchored at row and column. A null parse result
	/// means failure: nothing is stored and the call stack is not released.
	/// </summary>
	private bool TrySetFormula(ref FormulaCursor cursor, int row, int column, SpreadsheetGear.ReferenceStyle referenceStyle)
	{
		FormulaNodes.FormulaNode formula = this.GetCalcEngine().EvaluateInternal(ref cursor, this, row, column, CalcMode2.Cell, referenceStyle, this, CalcEngine.CellLocation.ParseMode.Suspended, false, false, true, false);
		if (formula == null)
		{
			return false;
		}
		this.SetCellFormula(row, column, formula);
		this.GetCalcEngine().ReleaseCallStack();
		return true;
	}

	/// <summary>
	/// Reads the text callers have already placed in the shared formulaBuffer; an unparsable
	/// formula throws ArgumentException, and the flag and notification steps are skipped.
	/// </summary>
	private void SetFormulaInternal(int row, int column)
	{
		FormulaCursor cursor = new FormulaCursor(this.GetFormatter(), base.workbookSet.formulaBuffer);
		cursor.Accept('=');
		if (!this.TrySetFormula(ref cursor, row, column, base.workbookSet.GetReferenceStyle()))
		{
			throw new ArgumentException("Invalid cell formula.");
		}
		this.SetRowFlag(column, true);
		this.NotifyCellChange(row, column, false);
	}

	void SpreadsheetGear.Advanced.Cells.IValues.SetFormula(int row, int column, string formula)
	{
		base.workbookSet.formulaBuffer.SetText(formula);
		this.SetFormulaInternal(row, column);
	}

	void SpreadsheetGear.Advanced.Cells.IValues.SetFormula(int row, int column, StringBuilder formula)
	{
		base.workbookSet.formulaBuffer.SetText(formula.ToString());
		this.SetFormulaInternal(row, column);
	}

	void SpreadsheetGear.Advanced.Cells.IValues.SetLogical(int row, int column, bool value)
	{
		this.SetCellLogical(row, column, value);
		this.SetRowFlag(column, false);
		this.NotifyCellChange(row, column, false);
	}

	void SpreadsheetGear.Advanced.Cells.IValues.SetNumber(int row, int column, double value)
	{
		this.SetCellNumber(row, column, value, true);
		this.SetRowFlag(column, false);
		this.NotifyCellChange(row, column, false);
	}

	internal void ReleaseCalcState()
	{
		// Shapes may be absent, but DataValidations is reset unconditionally.
		if (this.shapes != null)
		{
			this.shapes.ReleaseAll();
		}
		this.DataValidations.ResetAll();
	}

	void SpreadsheetGear.Advanced.Cells.IValues.SetText(int row, int column, string text)
	{
		base.workbookSet.formulaBuffer.SetText(text);
		this.SetTextInternal(row, column, ref base.workbookSet.formulaBuffer);
		this.SetRowFlag(column, false);
		this.NotifyCellChange(row, column, false);
	}

	/// <summary>
	/// The text is looked up or added in the parent workbook's string table through
	/// GetOrAddIndexRef, and the cell stores the returned reference.
	/// </summary>
	private void SetTextInternal(int row, int column, ref CharBuffer text)
	{
		this.SetCellText(row, column, base.parentWorkbook.GetVbaReaderState().GetOrAddIndexRef(ref text));
	}

	void SpreadsheetGear.Advanced.Cells.IValues.SetText(int row, int column, StringBuilder text)
	{
		base.workbookSet.formulaBuffer.SetText(text.ToString());
		this.SetCellText(row, column, base.parentWorkbook.GetVbaReaderState().GetOrAddIndexRef(ref base.workbookSet.formulaBuffer));
		this.SetRowFlag(column, false);
		this.NotifyCellChange(row, column, false);
	}

	/// <summary>
	/// Rejects magnitudes above double.MaxValue, which covers infinities, and also NaN, because the
	/// comparison with NaN is false. Magnitudes below the smallest normal double become 0: 1e-310
	/// becomes 0.0 and the method returns true, while Infinity returns false and is left unchanged.
	/// </summary>
	bool SpreadsheetGear.Advanced.Cells.IValues.ValidateNumber(ref double value)
	{
		double num = Math.Abs(value);
		bool result;
		if (num <= 1.7976931348623157E+308)
		{
			if (num < 2.2250738585072014E-308)
			{
				value = 0.0;
			}
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}

	public override string ToString()
	{
		string result;
		// Produces "[workbook]name", falling back to the marker text when there is no workbook or
		// the name is empty.
		if (this.parentWorkbook != null && this.sheetName.HasValue() && this.sheetName.Length() != 0)
		{
			result = "[" + this.parentWorkbook.ToString() + "]" + this.sheetName.ToString();
		}
		else
		{
			result = "#InvalidIWorksheet!";
		}
		return result;
	}

	public override bool Equals(object obj)
	{
		Worksheet2 other = obj as Worksheet2;
		return other != null && this.IsSameSheet(other);
	}

	internal bool IsSameSheet(Worksheet2 other)
	{
		// The same object always matches; otherwise the names are compared by the workbook set's
		// text comparer, and an empty own name never matches another object.
		return this == other || (this.sheetName.Length() != 0 && this.workbookSet.method_79().TextEquals(ref this.sheetName, ref other.sheetName));
	}

	public override int GetHashCode()
	{
		return this.sheetName.GetHash();
	}

	public SpreadsheetGear.IAutoFilter AutoFilter
	{
		get
		{
			return this.ProtectedRanges;
		}
	}

	public bool AutoFilterMode
	{
		get
		{
			return this.ProtectedRanges != null;
		}
		// Only false is accepted, and it removes any existing filter; true always throws.
		// Protected sheets are rejected first by ThrowIfProtected.
		set
		{
			this.BeginAccess();
			this.ThrowIfProtected();
			if (value)
			{
				throw new InvalidOperationException("AutoFilterMode cannot be set to true, Use IRange.AutoFilter().");
			}
			if (this.ProtectedRanges != null)
			{
				this.RemoveAutoFilter(true);
			}
		}
	}

	public SpreadsheetGear.IRange Cells
	{
		get
		{
			// Spans rows 0..MaxRowIndex and columns 0..MaxColumnIndex; it stays null while the
			// sheet has no parent workbook.
			if (this.cellsRange == null && this.parentWorkbook != null)
			{
				this.cellsRange = new Worksheet2.CellArea(this, new CellRange(0, 0, SpreadsheetLimits.MaxRowIndex, SpreadsheetLimits.MaxColumnIndex));
			}
			return this.cellsRange;
		}
	}

	public bool DisplayAutomaticPageBreaks
	{
		get
		{
			return this.AutoPageBreaks;
		}
		set
		{
			this.BeginAccess();
			if (this.AutoPageBreaks != value)
			{
				this.AutoPageBreaks = value;
				this.ApplyChange(SheetChangeKind.ViewSettings);
			}
		}
	}

	public SpreadsheetGear.IHPageBreaks HPageBreaks
	{
		get
		{
			return this.EvenOddHeaderFooter;
		}
	}

	internal Worksheet2.ConditionalFormatList GetHPageBreaks()
	{
		return this.EvenOddHeaderFooter;
	}

	public SpreadsheetGear.IHyperlinks Hyperlinks
	{
		get
		{
			return this.Hyperlinks2;
		}
	}

	public int Index
	{
		get
		{
			return this.cachedRowCount;
		}
	}

	public string Name
	{
		get
		{
			return this.sheetName.ToString();
		}
		// The structure-protection check and name validation run first. Lookup by the new name may
		// return this sheet, which is allowed, while any other sheet throws. The text change is
		// wrapped in BeginCopy and EndCopy, and chain1 is refreshed before the Renamed change is
		// raised.
		set
		{
			this.BeginAccess();
			this.parentWorkbook.ThrowIfStructureProtected();
			SpreadsheetLimits.ValidateSheetName(value);
			SpreadsheetGear.ISheet isheet = this.parentWorkbook.Sheets[value];
			if (isheet != null && isheet != this)
			{
				throw new InvalidOperationException("Cannot give two sheets the same name.");
			}
			this.BeginCopy();
			this.sheetName.SetText(value);
			this.EndCopy();
			this.GetCalcEngine().chain1.Refresh(true);
			this.ApplyChange(SheetChangeKind.Renamed);
		}
	}

	/// <summary>
	/// Builds the name in formulaBuffer with '[' replaced by '(' and ']' by ')', so "Q[1]" becomes
	/// "Q(1)". Names without brackets are left alone. If another sheet already has the new name it
	/// throws; otherwise the rename follows the same steps as the Name setter.
	/// </summary>
	internal void FixSheetNameForOpenXml()
	{
		this.workbookSet.formulaBuffer.SetLength(0);
		int length = this.sheetName.Length();
		bool changed = false;
		for (int i = 0; i < length; i++)
		{
			char c = this.sheetName.CharAt(i);
			char c2 = c;
			if (c2 != '[')
			{
				if (c2 == ']')
				{
					c = ')';
					changed = true;
				}
			}
			else
			{
				c = '(';
				changed = true;
			}
			this.workbookSet.formulaBuffer.Append(c);
		}
		if (changed)
		{
			if (this.parentWorkbook.GetSheetByName(this.workbookSet.formulaBuffer) != null)
			{
				throw new InvalidOperationException("Cannot fix sheet name for Open XML.");
			}
			this.BeginCopy();
			this.sheetName.Assign(ref this.workbookSet.formulaBuffer);
			this.EndCopy();
			this.GetCalcEngine().chain1.Refresh(true);
			this.ApplyChange(SheetChangeKind.Renamed);
		}
	}

	public SpreadsheetGear.INames Names
	{
		get
		{
			// Created on first access from the workbook's defined-names state; it stays null
			// without a parent workbook.
			if (this.namesCollection == null && this.parentWorkbook != null)
			{
				this.namesCollection = this.parentWorkbook.GetDefinedNamesState().CreateSheetNames(this);
			}
			return this.namesCollection;
		}
	}

	public SpreadsheetGear.IOutline Outline
	{
		get
		{
			return this.OutlinePrefs;
		}
	}

	SpreadsheetGear.IPageSetup SpreadsheetGear.IWorksheet.PageSetup
	{
		get
		{
			return this.GetOrCreateCommentStore();
		}
	}

	internal Worksheet2.PageSetup2 GetPageSetup()
	{
		return this.GetOrCreateCommentStore();
	}

	public bool TransitionExpEval
	{
		get
		{
			return this.TransitionEvaluation;
		}
		set
		{
			this.BeginAccess();
			if (this.TransitionEvaluation != value)
			{
				this.TransitionEvaluation = value;
				this.ApplyChange(SheetChangeKind.ViewSettings);
			}
		}
	}

	public bool TransitionFormEntry
	{
		get
		{
			return this.TransitionEntry;
		}
		set
		{
			this.BeginAccess();
			if (this.TransitionEntry != value)
			{
				this.TransitionEntry = value;
				this.ApplyChange(SheetChangeKind.ViewSettings);
			}
		}
	}

	public bool ProtectContents
	{
		get
		{
			return this.IsProtected;
		}
		// Switching protection off throws while a password hash is set. Switching it on raises the
		// change first and then calls CollectUnlockedShapes.
		set
		{
			this.BeginAccess();
			if (this.IsProtected != value)
			{
				if (this.IsProtected && this.ProtectionPasswordHash != 0)
				{
					throw new InvalidOperationException("Protection cannot be disabled on a password protected worksheet.");
				}
				this.IsProtected = value;
				this.ApplyChange(SheetChangeKind.Protection);
				if (value)
				{
					this.OutlineSettings.CollectUnlockedShapes();
				}
			}
		}
	}

	public SpreadsheetGear.IRange Range
	{
		get
		{
			return this.Cells;
		}
	}

	public SpreadsheetGear.Shapes.IShapes Shapes
	{
		get
		{
			return this.GetShapes();
		}
	}

	public double StandardWidth
	{
		// Returns 0 when the Hidden column flag is set; otherwise the stored default is converted
		// by the viewport's GetOverflow.
		get
		{
			this.BeginAccess();
			double result;
			if ((this.ColumnFlags2() & Worksheet2.ColumnFlags.Hidden) != 0)
			{
				result = 0.0;
			}
			else
			{
				ViewMetrics metrics = this.GetViewport();
				int value = this.columnWidths.GetDefaultValue();
				result = metrics.GetOverflow(value);
			}
			return result;
		}
		set
		{
			// Comparing against the getter means a hidden-column state (reading 0) or an unset
			// default still leads to validation and storage. The value is stored through
			// ToPixelsClamped.
			this.BeginAccess();
			if (value != this.StandardWidth || !this.HasDefaultColWidth)
			{
				SpreadsheetLimits.ValidateColumnWidth(value);
				int value2 = this.GetViewport().ToPixelsClamped(value);
				this.columnWidths.SetDefaultValue(value2);
				this.HasDefaultColWidth = true;
				this.ApplyChange(SheetChangeKind.ViewSettings);
			}
		}
	}

	public SpreadsheetGear.ITab Tab
	{
		get
		{
			return this;
		}
	}

	public SpreadsheetGear.SheetType Type
	{
		get
		{
			return this.SheetKind;
		}
	}

	public SpreadsheetGear.IRange UsedRange
	{
		// The used range is recalculated on every call, but the CellArea is built from
		// fullUsedRange only when none is cached.
		get
		{
			this.BeginAccess();
			this.RecalculateUsedRange();
			SpreadsheetGear.IRange result;
			if (this.cachedMergePlan != null)
			{
				result = this.cachedMergePlan;
			}
			else
			{
				result = (this.cachedMergePlan = new Worksheet2.CellArea(this, this.fullUsedRange));
			}
			return result;
		}
	}

	/// <summary>
	/// Unlike UsedRange, this returns a new CellArea on every call, built from struct96_1.
	/// </summary>
	internal SpreadsheetGear.IRange GetVisibleRange()
	{
		this.RecalculateUsedRange();
		return new Worksheet2.CellArea(this, this.struct96_1);
	}

	public SpreadsheetGear.SheetVisibility Visible
	{
		get
		{
			return this.sheetVisibility;
		}
		// Nothing happens when the value is unchanged. Making the sheet visible also selects it.
		// Hiding it needs some other sheet to be Visible: the workbook then calls SelectNextSheet
		// and SelectPreviousSheet. With no other visible sheet it throws, and any other enum value
		// throws ArgumentOutOfRangeException.
		set
		{
			this.BeginAccess();
			if (this.sheetVisibility != value)
			{
				this.parentWorkbook.ThrowIfStructureProtected();
				switch (value)
				{
				case SpreadsheetGear.SheetVisibility.Visible:
					this.sheetVisibility = value;
					this.Select();
					this.ApplyChange(SheetChangeKind.Visibility);
					break;
				case SpreadsheetGear.SheetVisibility.Hidden:
				case SpreadsheetGear.SheetVisibility.VeryHidden:
				{
					for (int i = 0; i != this.parentWorkbook.GetSheetCount(); i++)
					{
						Worksheet2 sheet = this.parentWorkbook.GetSheetByIndex(i);
						if (sheet != this && sheet.Visible == SpreadsheetGear.SheetVisibility.Visible)
						{
							this.sheetVisibility = value;
							this.parentWorkbook.SelectNextSheet();
							this.parentWorkbook.SelectPreviousSheet();
							this.ApplyChange(SheetChangeKind.Visibility);
							return;
						}
					}
					throw new InvalidOperationException("Unable to hide the last visible sheet.");
				}
				default:
					throw new ArgumentOutOfRangeException();
				}
			}
		}
	}

	public SpreadsheetGear.IVPageBreaks VPageBreaks
	{
		get
		{
			return this.FirstPageHeaderFooter;
		}
	}

	internal Worksheet2.ConditionalFormatList GetVPageBreaks()
	{
		return this.FirstPageHeaderFooter;
	}

	SpreadsheetGear.IWorksheetWindowInfo SpreadsheetGear.IWorksheet.WindowInfo
	{
		get
		{
			return this.OutlineSettings;
		}
	}

	internal Worksheet2.ColumnOutline GetWindowInfo()
	{
		return this.OutlineSettings;
	}

	SpreadsheetGear.IWorkbook SpreadsheetGear.ISheet.Workbook
	{
		get
		{
			return this.parentWorkbook;
		}
	}

	internal Workbook2 GetParentWorkbook()
	{
		return this.parentWorkbook;
	}

	SpreadsheetGear.IWorkbookSet SpreadsheetGear.ISheet.WorkbookSet
	{
		get
		{
			return base.workbookSet;
		}
	}

	internal WorkbookContext GetWorkbookSet()
	{
		return base.workbookSet;
	}

	internal Worksheet2.DataValidationSet GetCalcState()
	{
		return this.DataValidations;
	}

	/// <summary>
	/// Clears CollapsedFlag on the row just after stop (after is true and stop &lt; Length) or just
	/// before start (start &gt; 0). It then walks the runs from start to stop, clipping each at
	/// stop; for example, with start 3 and a run 0..5, rows 3..5 are handled and the walk resumes
	/// at 6. Runs whose flags include 23 (16 plus the low three bits) get ApplyMask with -32. A map
	/// reaching MaxRowIndex also triggers RefreshVisibility.
	/// </summary>
	public void ShiftRowBreaks(ref RangeMap2 map, int start, int stop, bool after)
	{
		this.BeginAccess();
		if (after)
		{
			if (stop < map.Length())
			{
				map.MaskRange(stop + 1, stop + 1, CollapsedFlag, false);
			}
		}
		else if (start > 0)
		{
			map.MaskRange(start - 1, start - 1, CollapsedFlag, false);
		}
		int current = start;
		do
		{
			int value;
			int end;
			int flags;
			map.GetRangeAt(current, out value, out end, out flags);
			if (end > stop)
			{
				end = stop;
			}
			if ((flags & 23) != 0)
			{
				map.ApplyMask(current, end, -32, 0);
			}
			current = end + 1;
		}
		while (current <= stop);
		if (Worksheet2.IsFullColumnRange(ref map))
		{
			this.RefreshVisibility();
		}
	}

	/// <summary>
	/// True when the map's length equals MaxRowIndex.
	/// </summary>
	private static bool IsFullColumnRange(ref RangeMap2 map)
	{
		return map.Length() == SpreadsheetLimits.MaxRowIndex;
	}

	/// <summary>
	/// The workbook comes from the target sheet, so the copy can go into another workbook; it is
	/// inserted just after that sheet. Structure protection is checked before any notification.
	/// </summary>
	public SpreadsheetGear.ISheet CopyAfter(SpreadsheetGear.ISheet sheet)
	{
		this.BeginAccess();
		Workbook2 workbook = (Workbook2)sheet.Workbook;
		workbook.ThrowIfStructureProtected();
		workbook.NotifyBeforeChange(WorkbookEmptyKind.SheetAdded);
		Worksheet2 copy = workbook.CreateSheet(sheet.Index + 1, this.Type);
		copy.CopyFrom(this);
		workbook.NotifyWorkbookChanged(EditOperation.SheetsChanged);
		return Workbook2.WorkbookSheets.ToSheet(copy);
	}

	/// <summary>
	/// Same as CopyAfter, but the copy takes the target's index and so lands before it.
	/// </summary>
	public SpreadsheetGear.ISheet CopyBefore(SpreadsheetGear.ISheet sheet)
	{
		this.BeginAccess();
		Workbook2 workbook = (Workbook2)sheet.Workbook;
		workbook.ThrowIfStructureProtected();
		workbook.NotifyBeforeChange(WorkbookEmptyKind.SheetAdded);
		Worksheet2 copy = workbook.CreateSheet(sheet.Index, this.Type);
		copy.CopyFrom(this);
		workbook.NotifyWorkbookChanged(EditOperation.SheetsChanged);
		return Workbook2.WorkbookSheets.ToSheet(copy);
	}

	public SpreadsheetGear.IRange EvaluateRange(string formula)
	{
		this.BeginAccess();
		SpreadsheetLimits.ValidateFormulaLength(formula.Length);
		// Only the formula length is validated here before parsing with the workbook set's
		// reference style.
		return this.ParseRangeAddress(formula, base.workbookSet.GetReferenceStyle());
	}

	/// <summary>
	/// Parses ranges separated by the cursor's separator, allowing whitespace before the end. It
	/// returns null if any range fails to parse or if text after a range is neither the end nor a
	/// separator.
	/// </summary>
	public SpreadsheetGear.IRange[] EvaluateRanges(string formula)
	{
		this.BeginAccess();
		SpreadsheetLimits.ValidateFormulaLength(formula.Length);
		base.workbookSet.formulaBuffer.SetText(formula);
		FormulaCursor cursor = new FormulaCursor(this.GetFormatter(), base.workbookSet.formulaBuffer);
		List<SpreadsheetGear.IRange> list = new List<SpreadsheetGear.IRange>();
		for (;;)
		{
			SpreadsheetGear.IRange range = this.ParseRangeCore(ref cursor, CalcEngine.CellLocation.ParseMode.Primed, base.workbookSet.GetReferenceStyle());
			if (range == null)
			{
				return null;
			}
			list.Add(range);
			cursor.SkipWhitespace();
			if (cursor.IsEnd())
			{
				return list.ToArray();
			}
			if (!cursor.AcceptSeparator())
			{
				return null;
			}
		}
	}

	/// <summary>
	/// Returns null when evaluation fails or when anything other than whitespace follows the
	/// evaluated value.
	/// </summary>
	public object EvaluateValue(string formula)
	{
		this.BeginAccess();
		SpreadsheetLimits.ValidateFormulaLength(formula.Length);
		base.workbookSet.formulaBuffer.SetText(formula);
		FormulaCursor cursor = new FormulaCursor(this.GetFormatter(), base.workbookSet.formulaBuffer);
		object result = this.EvaluateCellValue(ref cursor, CalcEngine.CellLocation.ParseMode.Suspended);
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
}
