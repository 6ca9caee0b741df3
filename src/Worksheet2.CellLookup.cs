/*
 * Answers questions about a worksheet's cells and keeps its derived state in step when cells move.
 * Stored values live in columnStores, one RunStore per column. Formats are resolved in a fixed
 * order: the per-column cell map in columnCellFormats, then rowFormatMap, then columnFormatMap.
 * Merged areas are the first mergedAreaCount entries of struct96_0. RecalculateUsedRange caches
 * the sheet's extents until usedRangeDirty is set again, and the Notify and Apply methods set that
 * flag and clear changeSequence. InsertCells shifts stores, formats, shapes, conditional formats,
 * validations, formulas, merged areas and hyperlinks together.
 */
using System;
using SpreadsheetGear;
using SpreadsheetGear.Advanced.Cells;
using SpreadsheetGear.Charts;

#pragma warning disable 1591

internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, IPrintable, IWorksheet, ISheet, IValues, ITabStyle, ITab
{
 /// <summary>
 /// Only whole-column or whole-row ranges are shrunk, and only toward the used range, never past
 /// their own top or first column. Example: a whole column whose used bottom is row 40 ends at row
 /// 40. A full range whose used range ends above its top keeps a single row at the top.
 /// </summary>
 internal void ClampToUsedRange(ref CellRange range)
 {
  if (range.IsFullColumn() | range.IsFullRow())
  {
   // Brings fullUsedRange up to date before it is compared.
   RecalculateUsedRange();
   if (range.IsFullColumn() && fullUsedRange.Bottom() < range.Bottom())
   {
    range.Bottom(Math.Max(range.Top(), fullUsedRange.Bottom()));
   }
   if (range.IsFullRow() && fullUsedRange.LastColumn() < range.LastColumn())
   {
    range.LastColumn(Math.Max(range.FirstColumn(), fullUsedRange.LastColumn()));
   }
  }
 }

 /// <summary>
 /// Recomputes the sheet's extents only while usedRangeDirty is set, otherwise returns the cached
 /// result. Returns false when nothing at all lies on the sheet, and in that case fullUsedRange is
 /// left empty.
 /// </summary>
 internal bool RecalculateUsedRange()
 {
  // While the flag is clear the cached usedRangeValid is returned as is. Clearing the flag first
  // means a later notification marks the extents stale again.
  if (usedRangeDirty)
  {
   // Drops cachedMergePlan along with the old extents.
   cachedMergePlan = null;
   usedRangeDirty = false;
   // Sentinels: top and left start past the last row and column, and bottom and right start at -1,
   // so any real cell moves them. The later top <= bottom tests detect an empty result.
   int top = SpreadsheetLimits.RowBoundary;
   int left = SpreadsheetLimits.ColumnBoundary;
   int bottom = -1;
   int right = -1;
   RunStore[] stores = columnStores;
   int column = 0;
   // Finds the first column whose store reports content. The call widens top and bottom through
   // its ref arguments.
   while (column < stores.Length && !TryGetLastColumnInfo(stores[column], ref top, ref bottom))
   {
    column++;
   }
   if (column < stores.Length)
   {
    left = (right = column);
    int lastTop = 0;
    int lastBottom = 0;
    // Scans from the right, but stops before left, for the last non-empty column. It uses its own
    // lastTop and lastBottom pair, which are merged into top and bottom only when a second column
    // is found.
    column = stores.Length - 1;
    while (column > left && !TryGetLastColumnInfo(stores[column], ref lastTop, ref lastBottom))
    {
     column--;
    }
    if (column > left)
    {
     right = column;
     if (lastTop < top)
     {
      top = lastTop;
     }
     if (lastBottom > bottom)
     {
      bottom = lastBottom;
     }
     // Left and right are already fixed, so the columns between them only need to widen the row
     // span.
     for (column = left + 1; column < right; column++)
     {
      UpdateExtents(stores[column], ref top, ref bottom);
     }
    }
   }
   // storedCellRange covers stored cells only, before merged areas and formats widen the bounds. A
   // default range marks an empty result.
   if (top <= bottom)
   {
    storedCellRange = new CellRange(top, left, bottom, right);
   }
   else
   {
    storedCellRange = default(CellRange);
   }
   // Merged areas can reach past stored cells, so they widen all four bounds.
   for (int i = 0; i < mergedAreaCount; i++)
   {
    struct96_0[i].ExpandBounds(ref top, ref left, ref bottom, ref right);
   }
   // Snapshot of the bounds after merges. Format maps then widen the content bounds only where
   // TryExpandBounds reports success, while ExpandBounds always widens the formatted bounds.
   int contentTop = top;
   int contentLeft = left;
   int contentBottom = bottom;
   int contentRight = right;
   for (int j = 0; j < columnCellFormats.Length; j++)
   {
    if (columnCellFormats[j].Count() != 0)
    {
     if (j < left)
     {
      left = j;
     }
     if (j > right)
     {
      right = j;
     }
     columnCellFormats[j].ExpandBounds(ref top, ref bottom);
     if (columnCellFormats[j].TryExpandBounds(ref contentTop, ref contentBottom))
     {
      if (j < contentLeft)
      {
       contentLeft = j;
      }
      if (j > contentRight)
      {
       contentRight = j;
      }
     }
    }
   }
   if (top <= bottom)
   {
    formattedRange = new CellRange(top, left, bottom, right);
   }
   else
   {
    formattedRange = default(CellRange);
   }
   if (contentTop <= contentBottom)
   {
    struct96_1 = new CellRange(contentTop, contentLeft, contentBottom, contentRight);
   }
   else
   {
    struct96_1 = default(CellRange);
   }
   // Row-wide and column-wide formats and the masked bits of the row and column flags widen only
   // the final used range (fullUsedRange). They do not affect struct96_1 or formattedRange, which were
   // already fixed above.
   columnFormatMap.ExpandToValue(ref left, ref right);
   columnFlagMap.FindMaskedBounds(ref left, ref right, 23);
   rowFormatMap.ExpandBounds(ref top, ref bottom);
   rowFlagMap.FindMaskedBounds(ref top, ref bottom, 23);
   // Shape bounds use their own sentinels and then widen the full range. They widen struct96_1
   // only as the two conditions below allow.
   if (shapes != null)
   {
    int shapeTop = SpreadsheetLimits.RowBoundary;
    int shapeLeft = SpreadsheetLimits.ColumnBoundary;
    int shapeBottom = -1;
    int shapeRight = -1;
    shapes.GetUsedBounds(ref shapeTop, ref shapeLeft, ref shapeBottom, ref shapeRight);
    if (shapeTop < top)
    {
     top = shapeTop;
    }
    if (shapeLeft < left)
    {
     left = shapeLeft;
    }
    if (shapeBottom > bottom)
    {
     bottom = shapeBottom;
    }
    if (shapeRight > right)
    {
     right = shapeRight;
    }
    if (GetPageSetup().PrintComments == 0)
    {
     struct96_1.GrowToIncludeArea(shapeTop, shapeLeft, shapeBottom, shapeRight);
    }
    if (parentWorkbook.DisplayDrawingObjects != DisplayDrawingObjects.Hide)
    {
     shapes.IncludePrintedShapes(ref struct96_1);
    }
   }
   // Neither rows nor columns were touched by anything, so the sheet counts as empty and the
   // method returns false.
   if (bottom == -1 && right == -1)
   {
    fullUsedRange = default(CellRange);
    usedRangeValid = false;
    return false;
   }
   // Only column-wide items were found, for example a column format with no cells. The row span
   // becomes 0..0 so the range stays valid. The same applies to columns in the next branch.
   if (bottom == -1)
   {
    bottom = 0;
    top = 0;
   }
   if (right == -1)
   {
    right = 0;
    left = 0;
   }
   fullUsedRange = new CellRange(top, left, bottom, right);
   usedRangeValid = true;
   return true;
  }
  return usedRangeValid;
 }

 /// <summary>
 /// Checks the row format and then the column format. Unlike GetCellAt, it never looks at the
 /// per-cell map.
 /// </summary>
 internal CellFormat2 GetCell(int row, int column)
 {
  CellFormat2 format = rowFormatMap.method_1(row);
  if (format != null)
  {
   return format;
  }
  return columnFormatMap.method_1(column);
 }

 /// <summary>
 /// Returns the per-cell format at (row, column), or null when it equals the inherited row or
 /// column format. lastColumn receives the last column to the right over which the same answer
 /// holds. When the index has no run at column, lastColumn is the end that GetRun reported and the
 /// result is null.
 /// </summary>
 internal CellFormat2 SearchCellForward(int row, int column, out int lastColumn, ref CellIndex index)
 {
  int first;
  int last;
  bool found;
  index.GetRun(column, out first, out last, out found);
  if (found)
  {
   CellFormat2 result = null;
   int current = column;
   // The scan limit starts at the last column of the sheet. Without a row format, it is narrowed
   // to the column-format run containing column, so the inherited format stays constant across the
   // scan.
   first = 0;
   last = SpreadsheetLimits.MaxColumnIndex;
   CellFormat2 columnFormat = null;
   CellFormat2 rowFormat = rowFormatMap.method_1(row);
   if (rowFormat == null)
   {
    columnFormatMap.TryGetRange(column, out first, out last, out columnFormat);
   }
   if (column < columnCellFormats.Length)
   {
    if (last > columnCellFormats.Length - 1)
    {
     last = columnCellFormats.Length - 1;
    }
    CellFormat2 format = columnCellFormats[column].method_1(row);
    result = format;
    if (result != null)
    {
     // A cell entry that merely repeats the row or column format counts as no override.
     CellFormat2 inherited = rowFormat ?? columnFormat;
     if (result == inherited)
     {
      result = null;
     }
    }
    if (column < columnStores.Length)
    {
     if (last > columnStores.Length - 1)
     {
      last = columnStores.Length - 1;
     }
     // Extends right while the next column has no stored segment at this row and carries the same
     // cell-map entry. Stored content breaks the run.
     while (current < last && !columnStores[current + 1].IsWithinSegment(row) && format == columnCellFormats[current + 1].method_1(row))
     {
      current++;
     }
    }
    else
    {
     while (current < last && format == columnCellFormats[current + 1].method_1(row))
     {
      current++;
     }
    }
   }
   else if (column < columnStores.Length)
   {
    if (last > columnStores.Length - 1)
    {
     last = columnStores.Length - 1;
    }
    RunStore.RunCursor cursor = default(RunStore.RunCursor);
    while (current < last && !columnStores[current + 1].method_41(ref cursor, row))
    {
     current++;
    }
   }
   lastColumn = current;
   return result;
  }
  lastColumn = last;
  return null;
 }

 /// <summary>
 /// Returns the cell-map format at (row, column) only when it differs from the inherited row or
 /// column format. nextRow is the first row where the answer may change: the end of the cell-map
 /// run, narrowed to the end of the row-format run when a cell format exists. Columns with no cell
 /// map return null with nextRow at the row boundary.
 /// </summary>
 internal CellFormat2 FindNextCellBoundary(int row, int column, out int nextRow)
 {
  if (column < columnCellFormats.Length)
  {
   CellFormat2 format;
   int start;
   int end;
   columnCellFormats[column].TryGetRange(row, out start, out end, out format);
   nextRow = end + 1;
   if (format != null)
   {
    CellFormat2 inherited;
    rowFormatMap.TryGetRange(row, out start, out end, out inherited);
    if (end + 1 < nextRow)
    {
     nextRow = end + 1;
    }
    if (inherited == null)
    {
     inherited = columnFormatMap.method_1(column);
    }
    if (format != inherited)
    {
     return format;
    }
   }
  }
  else
  {
   nextRow = SpreadsheetLimits.RowBoundary;
  }
  return null;
 }

 /// <summary>
 /// The visitor may replace each span's format by ref, and SetValue writes the result back. Spans
 /// are reached through ToPhysicalIndex, and SyncCurrent runs once after all writes.
 /// </summary>
 private void InvokeOnCells(ref RangeMap map, CellVisitor visitor)
 {
  int count = map.Count();
  RangeMap.Span[] spans = map.Spans();
  for (int i = 0; i < count; i++)
  {
   int index = map.ToPhysicalIndex(i);
   CellFormat2 format = spans[index].Value();
   visitor(ref format);
   spans[index].SetValue(format);
  }
  map.SyncCurrent();
 }

 /// <summary>
 /// Visits column formats, then row formats, then every column's cell map.
 /// </summary>
 internal void ForEachCell(CellVisitor visitor)
 {
  InvokeOnCells(ref columnFormatMap, visitor);
  InvokeOnCells(ref rowFormatMap, visitor);
  for (int i = 0; i < columnCellFormats.Length; i++)
  {
   InvokeOnCells(ref columnCellFormats[i], visitor);
  }
 }

 /// <summary>
 /// Precedence: cell map, then row format, then column format.
 /// </summary>
 internal CellFormat2 GetCellAt(int row, int column)
 {
  CellFormat2 format;
  if (column < columnCellFormats.Length)
  {
   format = columnCellFormats[column].method_1(row);
   if (format != null)
   {
    return format;
   }
  }
  format = rowFormatMap.method_1(row);
  if (format != null)
  {
   return format;
  }
  return columnFormatMap.method_1(column);
 }

 /// <summary>
 /// Same precedence as GetCellAt, but read through FindValue.
 /// </summary>
 internal CellFormat2 FindCellAt(int row, int column)
 {
  CellFormat2 format;
  if (column < columnCellFormats.Length)
  {
   format = columnCellFormats[column].FindValue(row);
   if (format != null)
   {
    return format;
   }
  }
  format = rowFormatMap.FindValue(row);
  if (format != null)
  {
   return format;
  }
  return columnFormatMap.FindValue(column);
 }

 /// <summary>
 /// Returns the effective format at (row, column) and spanEnd, the last row at most lastRow over
 /// which it is unchanged. Example: the cell map has no entry at row 12 and reports end 19, the
 /// row-format run ends at 30, and lastRow is 100. Then lastRow becomes 19 and spanEnd is min(19,
 /// 30) = 19.
 /// </summary>
 internal CellFormat2 GetCellAndSpan(int row, int lastRow, int column, out int spanEnd)
 {
  int start;
  int end;
  CellFormat2 format;
  if (column < columnCellFormats.Length)
  {
   if (columnCellFormats[column].TryGetRange(row, out start, out end, out format))
   {
    spanEnd = Math.Min(lastRow, end);
    return format;
   }
   // The gap without a cell entry ends at end, and a cell format may start after it, so the span
   // is capped there.
   if (end < lastRow)
   {
    lastRow = end;
   }
  }
  rowFormatMap.TryGetRange(row, out start, out end, out format);
  if (format == null)
  {
   format = columnFormatMap.method_1(column);
  }
  spanEnd = Math.Min(lastRow, end);
  return format;
 }

 /// <summary>
 /// Moves row to the nearer of the next cell-map boundary and the next row-format boundary. Columns
 /// without a cell map contribute the row boundary.
 /// </summary>
 internal void FindNearestBoundary(ref int row, int column)
 {
  row = Math.Min((column < columnCellFormats.Length) ? columnCellFormats[column].NextBoundary(row) : SpreadsheetLimits.RowBoundary, rowFormatMap.NextBoundary(row));
 }

 /// <summary>
 /// Treats Length() - 1 as the store's last row and FirstRunStart as its first row. Empty stores
 /// leave min and max unchanged.
 /// </summary>
 private static void UpdateExtents(RunStore store, ref int min, ref int max)
 {
  int last = store.Length() - 1;
  if (last >= 0)
  {
   if (last > max)
   {
    max = last;
   }
   int first = store.FirstRunStart();
   if (first < min)
   {
    min = first;
   }
  }
 }

 /// <summary>
 /// The indent sits in the low three bits of each run's value and is clamped to 0..7. Example:
 /// value 21 has indent 5, and delta 4 gives 9, clamped to 7. The result is (21 &amp; -8) | 7 = 23,
 /// so the other bits are kept. Runs are walked from first, each capped at last, and the body runs
 /// at least once. Returns true if any run changed.
 /// </summary>
 internal bool AdjustIndent(ref RangeMap2 map, int first, int last, int delta)
 {
  bool result = false;
  int start = first;
  do
  {
   int rangeStart;
   int end;
   int value;
   map.GetRangeAt(start, out rangeStart, out end, out value);
   if (end > last)
   {
    end = last;
   }
   int indent = value & 7;
   int newIndent = indent + delta;
   if (newIndent < 0)
   {
    newIndent = 0;
   }
   else if (newIndent > 7)
   {
    newIndent = 7;
   }
   if (indent != newIndent)
   {
    result = true;
    map.SetRangeValue(start, end, value & -8 | newIndent);
   }
   start = end + 1;
  }
  while (start <= last);
  return result;
 }

 /// <summary>
 /// Columns beyond the store array count as empty.
 /// </summary>
 private bool HasContent(int row, int column)
 {
  return column < columnStores.Length && columnStores[column].IsWithinSegment(row);
 }

 private bool IsFilled(int row, int column)
 {
  return column < columnStores.Length && columnStores[column].IsFormulaRun(row);
 }

 /// <summary>
 /// A firstColumn beyond the array leaves the loop empty, so the result is false.
 /// </summary>
 private bool ContainsInRange(int firstRow, int firstColumn, int lastRow, int lastColumn)
 {
  if (lastColumn >= columnStores.Length)
  {
   lastColumn = columnStores.Length - 1;
  }
  for (int column = firstColumn; column <= lastColumn; column++)
  {
   if (columnStores[column].HasContiguousRun(firstRow, lastRow))
   {
    return true;
   }
  }
  return false;
 }

 /// <summary>
 /// Lowers next to the nearest boundary reported by the store and then by the format maps. A store
 /// change returns true at once, before the format check.
 /// </summary>
 private bool TryGetNextChange(int row, int column, ref int next)
 {
  int end;
  if (column < columnStores.Length)
  {
   bool changed = columnStores[column].TryGetNextBoundary(row, out end);
   if (end < next)
   {
    next = end;
   }
   if (changed)
   {
    return true;
   }
  }
  bool hasFormat = FindNextCellBoundary(row, column, out end) != null;
  if (end < next)
  {
   next = end;
  }
  return hasFormat;
 }

 private bool HasDataAt(int row, int column)
 {
  // row < Length() treats Length as an exclusive end row. The format map's LastEnd is
  // inclusive, hence <=.
  if (column < columnStores.Length && row < columnStores[column].Length())
  {
   return true;
  }
  return column < columnCellFormats.Length && row <= columnCellFormats[column].LastEnd();
 }

 internal void SetSheetProperties(CharBuffer name, SheetType type, SheetVisibility visibility, bool isDefault)
 {
  sheetName = new CharBuffer(ref name);
  SheetKind = type;
  sheetVisibility = visibility;
  IsDefaultSheet = isDefault;
 }

 internal void SetNameAndVisibility(string name, SheetVisibility visibility)
 {
  sheetName = new CharBuffer(name);
  sheetVisibility = visibility;
 }

 /// <summary>
 /// Cleared by the view once it has drawn the sheet's drawing layer again.
 /// </summary>
 internal void SetBackgroundDirty(bool value)
 {
  backgroundDirty = value;
 }

 internal void SetSheetType(SheetType type)
 {
  SheetKind = type;
 }

 /// <summary>
 /// Rows are autofitted over the whole sheet only when shapes exist.
 /// </summary>
 internal void UpdateDrawings()
 {
  if (shapes != null && shapes.HasShapes())
  {
   AutoFitRowsInRange(0, SpreadsheetLimits.MaxRowIndex);
  }
 }

 /// <summary>
 /// IsWritingSheet is raised only for the anchor shift. State flags are reset except during
 /// loading.
 /// </summary>
 internal void UpdateDrawingObjects(int firstRow, int firstColumn, int lastRow, int lastColumn, bool shiftRows, bool shiftColumns, bool insert)
 {
  if (shapes != null)
  {
   IsWritingSheet = true;
   shapes.ShiftAnchors(firstRow, firstColumn, lastRow, lastColumn, shiftRows, shiftColumns, insert);
   IsWritingSheet = false;
  }
  if (!isLoading)
  {
   ResetStateFlags();
  }
 }

 /// <summary>
 /// The cells of the block are inserted (count above zero) or deleted (count below zero), moving
 /// the cells after them down (shiftRows) or right by count: the shapes over those cells move too.
 /// </summary>
 internal void ShiftDrawingObjects(int firstRow, int firstColumn, int lastRow, int lastColumn, bool shiftRows, int count)
 {
  if (shapes != null)
  {
   IsWritingSheet = true;
   shapes.ShiftAnchors(firstRow, firstColumn, lastRow, lastColumn, shiftRows, count);
   IsWritingSheet = false;
  }
  if (!isLoading)
  {
   ResetStateFlags();
  }
 }

 /// <summary>
 /// Takes the nearest hit among column flags, column formats and widths, or limit + 1 when none is
 /// found. Then stored columns are scanned from column + 1 and the scan stops before that hit.
 /// Example: column 4 with a format hit at 20 and a non-empty store at 9 returns 9.
 /// </summary>
 internal int FindNextNonEmptyColumn(int column, int limit)
 {
  int result = limit + 1;
  int next = column;
  if (columnFlagMap.AdvanceTo(ref next) && next < result)
  {
   result = next;
  }
  next = column;
  if (columnFormatMap.AdvanceTo(ref next) && next < result)
  {
   result = next;
  }
  next = column;
  if (columnWidths.AdvanceTo(ref next) && next < result)
  {
   result = next;
  }
  // The store scan stops at result, so it returns a store column only when it lies nearer than any
  // flag or format hit.
  if (result > column + 1)
  {
   RunStore[] stores = columnStores;
   while (++column < stores.Length && column < result)
   {
    if (stores[column].Length() != 0)
    {
     return column;
    }
   }
  }
  return result;
 }

 /// <summary>
 /// Row version of FindNextNonEmptyColumn. It adds the column's cell map and row heights, and
 /// checks the store's next boundary only when the store extends past row.
 /// </summary>
 internal int FindNextNonEmptyRow(int column, int row, int limit)
 {
  int result = limit + 1;
  int next = row;
  if (column < columnCellFormats.Length && columnCellFormats[column].AdvanceTo(ref next) && next < result)
  {
   result = next;
  }
  next = row;
  if (rowFlagMap.AdvanceTo(ref next) && next < result)
  {
   result = next;
  }
  next = row;
  if (rowFormatMap.AdvanceTo(ref next) && next < result)
  {
   result = next;
  }
  next = row;
  if (rowHeights.AdvanceTo(ref next) && next < result)
  {
   result = next;
  }
  if (result > row + 1)
  {
   RunStore store = GetColumnRuns(column);
   if (store.Length() > row)
   {
    next = store.NextBoundary(row + 1);
    if (next < result)
    {
     result = next;
    }
   }
  }
  return result;
 }

 /// <summary>
 /// direction 0 shifts cells right by columnCount. Any other value shifts cells down by rowCount.
 /// Each side first moves its own structures, then shifts conditional formats, validations and
 /// formulas out to the sheet edge. It then widens lastColumn or lastRow to the edge, so the shared
 /// merged-area and hyperlink steps below cover everything moved.
 /// </summary>
 internal void InsertCells(int firstRow, int firstColumn, int lastRow, int lastColumn, InsertShiftDirection direction)
 {
  int columnCount = lastColumn - firstColumn + 1;
  int rowCount = lastRow - firstRow + 1;
  int rowOffset = 0;
  int columnOffset = 0;
  if (direction == 0)
  {
   ShiftDrawingObjects(firstRow, firstColumn, lastRow, lastColumn, false, columnCount);
   columnOffset = columnCount;
   // The block spans every row, so whole columns are inserted. Widths, flags, column formats,
   // outline and page breaks shift, bit 8 is cleared on the new columns, and the new columns take
   // the format of firstColumn.
   if (rowCount == SpreadsheetLimits.RowBoundary)
   {
    columnWidths.ShiftRanges(firstColumn, columnCount);
    columnFlagMap.ShiftRanges(firstColumn, columnCount);
    columnFlagMap.MaskRange(firstColumn, lastColumn, 8, false);
    OutlinePrefs.MarkColumnsDirty();
    columnFormatMap.InsertSpan(firstColumn, columnCount, parentWorkbook.method_70(), columnFormatMap.method_1(firstColumn));
    OutlineSettings.InsertColumns(firstColumn, columnCount);
    FirstPageHeaderFooter.ShiftHorizontalBreaksForward(firstColumn, columnCount);
    // Finds the highest non-empty store at or after firstColumn. From there down to firstColumn,
    // each store moves right by columnCount with version set to its new index, and an empty store
    // takes its place. Walking high to low means nothing is overwritten before it moves.
    for (int column = columnStores.Length - 1; column >= firstColumn; column--)
    {
     if (columnStores[column].Length() != 0)
     {
      if (column + columnCount >= columnStores.Length)
      {
       EnsureRowBlocks(column + columnCount);
      }
      do
      {
       RunStore store = columnStores[column];
       store.version = column + columnCount;
       columnStores[column + columnCount] = store;
       columnStores[column] = new RunStore(this, column);
       column--;
      }
      while (column >= firstColumn);
      break;
     }
    }
    // When the left neighbour has cell formats, the inserted columns copy them.
    bool copyPrevious = false;
    if (firstColumn != 0 && firstColumn <= columnCellFormats.Length && !columnCellFormats[firstColumn - 1].IsEmpty())
    {
     EnsureColumn(lastColumn);
     copyPrevious = true;
    }
    // Cell maps that would be pushed past the last column are cleared, and only
    // firstColumn..lastMoved are copied to start at lastColumn + 1.
    int lastMoved = columnCellFormats.Length - 1;
    if (lastMoved + columnCount > SpreadsheetLimits.MaxColumnIndex)
    {
     lastMoved = SpreadsheetLimits.MaxColumnIndex - columnCount;
    }
    int cleared = lastMoved;
    while (++cleared < columnCellFormats.Length)
    {
     columnCellFormats[cleared].Clear();
    }
    if (lastMoved >= firstColumn)
    {
     EnsureColumn(lastColumn + 1 + (lastMoved - firstColumn));
     ArrayUtil.CopyElementsAt(columnCellFormats, firstColumn, columnCellFormats, lastColumn + 1, lastMoved - firstColumn + 1);
    }
    // Inserted columns start from an empty map, then either copy the left neighbour or get a fresh
    // map with no format.
    int lastReset = Math.Min(columnCellFormats.Length - 1, lastColumn);
    for (int column = firstColumn; column <= lastReset; column++)
    {
     columnCellFormats[column] = default(RangeMap);
     if (copyPrevious)
     {
      columnCellFormats[column].CopyFrom(ref columnCellFormats[column - 1]);
      if (column == firstColumn)
      {
       // The first inserted column keeps, run by run, the result of WithoutBordersOf applied to the left
       // neighbour's format and the format of the shifted column on its right.
       int row = 0;
       while (row <= SpreadsheetLimits.MaxRowIndex)
       {
        int spanEnd;
        CellFormat2 current = GetCellAndSpan(row, SpreadsheetLimits.MaxRowIndex, column, out spanEnd);
        int followingEnd;
        CellFormat2 following = GetCellAndSpan(row, SpreadsheetLimits.MaxRowIndex, lastColumn + 1, out followingEnd);
        spanEnd = Math.Min(spanEnd, followingEnd);
        CellFormat2 merged = current.WithoutBordersOf(following);
        if (merged != current)
        {
         columnCellFormats[column].SetRange(row, spanEnd, merged);
        }
        row = spanEnd + 1;
       }
      }
     }
     else
     {
      columnCellFormats[column].Initialize(parentWorkbook.method_70(), null, SpreadsheetLimits.MaxRowIndex);
     }
    }
   }
   else
   {
    // Partial insert: walks from the rightmost reachable column down to lastColumn + 1. Each
    // column copies rows firstRow..lastRow of the store columnCount to its left. When fewer rows
    // came across than rowCount, the store is split at the copied count.
    for (int column = Math.Min(columnStores.Length + columnCount - 1, SpreadsheetLimits.MaxColumnIndex); column > lastColumn; column--)
    {
     int copied = 0;
     RunStore source = columnStores[column - columnCount];
     int last = Math.Min(lastRow, source.Length() - 1);
     if (last >= firstRow && source.HasContiguousRun(firstRow, last))
     {
      copied = last - firstRow + 1;
      RunStore target = EnsureRowBlocks(column)[column];
      target.CopyRangeTo(source, firstRow, firstRow, copied, copied, false, true, null, false, false, true);
      target.ScanRange(firstRow, last);
      target.AcquireTexts(firstRow, last);
     }
     if (copied < rowCount && column < columnStores.Length)
     {
      columnStores[column].SplitAt(firstRow + copied, rowCount - copied, false);
     }
    }
    // Moves formats of the block rows right, run by run between the nearer boundary of target and
    // source. It writes only where the effective format differs.
    for (int column = Math.Min(Math.Max(columnCellFormats.Length - 1, columnFormatMap.LastEnd()) + columnCount, SpreadsheetLimits.MaxColumnIndex); column > lastColumn; column--)
    {
     if (column < columnCellFormats.Length)
     {
      columnCellFormats[column].ApplyRange(firstRow, lastRow);
     }
     int row = firstRow;
     while (row <= lastRow)
     {
      int targetEnd = row;
      FindNearestBoundary(ref targetEnd, column);
      int sourceEnd = row;
      FindNearestBoundary(ref sourceEnd, column - columnCount);
      int next = Math.Min(targetEnd, sourceEnd);
      CellFormat2 format = GetCellAt(row, column - columnCount);
      if (GetCellAt(row, column) != format)
      {
       EnsureColumn(column);
       columnCellFormats[column].SetRange(row, Math.Min(next - 1, lastRow), format);
      }
      row = next;
     }
    }
    // The inserted cells take their store split and the left neighbour's format. At column 0 they
    // use the row format or the column default instead.
    for (int column = firstColumn; column <= lastColumn; column++)
    {
     if (column < columnStores.Length)
     {
      columnStores[column].SplitAt(firstRow, rowCount, false);
     }
     if (column < columnCellFormats.Length)
     {
      columnCellFormats[column].ApplyRange(firstRow, lastRow);
     }
     for (int row = firstRow; row <= lastRow; row++)
     {
      CellFormat2 format;
      if (firstColumn != 0)
      {
       format = GetCellAt(row, column - 1);
       if (column == firstColumn)
       {
        format = format.WithoutBordersOf(GetCellAt(row, lastColumn + 1));
       }
      }
      else
      {
       format = rowFormatMap.method_1(row) ?? columnFormatMap.DefaultValue();
      }
      if (GetCellAt(row, column) != format)
      {
       EnsureColumn(column);
       columnCellFormats[column].method_2(row, format);
      }
     }
    }
   }
   ConditionalFormats.ReplaceRanges(firstRow, firstColumn, lastRow, SpreadsheetLimits.MaxColumnIndex, rowOffset, columnOffset);
   DataValidations.AdjustItems(firstRow, firstColumn, lastRow, SpreadsheetLimits.MaxColumnIndex, rowOffset, columnOffset);
   new FormulaNodes.RangeAction(this, firstRow, firstColumn, lastRow, SpreadsheetLimits.MaxColumnIndex, rowOffset, columnOffset).method_15();
   // Inserted cells copy conditional formats and validations from the column just left of the
   // block.
   if (firstColumn > 0)
   {
    ConditionalFormats.UpdateRanges(firstRow, firstColumn, lastRow, lastColumn);
    ConditionalFormats.CopyEntriesInRange(null, ConditionalFormats, firstRow, firstColumn - 1, lastRow, firstColumn - 1, firstRow, firstColumn, lastRow, lastColumn);
    DataValidations.MoveItems(firstRow, firstColumn, lastRow, lastColumn);
    DataValidations.CopyRange(null, DataValidations, firstRow, firstColumn - 1, lastRow, firstColumn - 1, firstRow, firstColumn, lastRow, lastColumn);
   }
   lastColumn = SpreadsheetLimits.MaxColumnIndex;
  }
  else
  {
   ShiftDrawingObjects(firstRow, firstColumn, lastRow, lastColumn, true, rowCount);
   rowOffset = rowCount;
   // The block spans every column, so whole rows are inserted. The new rows take the row format of
   // firstRow, or ColumnRuns() when there is none.
   if (columnCount == SpreadsheetLimits.ColumnBoundary)
   {
    rowHeights.ShiftRanges(firstRow, rowCount);
    rowFlagMap.ShiftRanges(firstRow, rowCount);
    rowFlagMap.MaskRange(firstRow, lastRow, 8, false);
    OutlinePrefs.MarkRowsDirty();
    CellFormat2 rowFormat = rowFormatMap.method_1(firstRow) ?? ColumnRuns();
    rowFormatMap.InsertSpan(firstRow, rowCount, parentWorkbook.method_70(), rowFormat);
    OutlineSettings.InsertRows(firstRow, rowCount);
    EvenOddHeaderFooter.ShiftVerticalBreaksForward(firstRow, rowCount);
   }
   int lastRowFormat = rowFormatMap.LastEnd();
   // Cell maps can be shifted wholesale when whole rows are inserted, or when no row format
   // reaches firstRow - 1. Otherwise cells are moved one at a time, so row formats are not copied
   // into cell entries.
   bool shiftWhole = columnCount == SpreadsheetLimits.ColumnBoundary || lastRowFormat < 0 || lastRowFormat < firstRow - 1;
   for (int column = firstColumn; column <= lastColumn; column++)
   {
    if (shiftWhole)
    {
     if (column < columnCellFormats.Length)
     {
      columnCellFormats[column].InsertSpan(firstRow, rowCount, parentWorkbook.method_70(), GetCellAt(firstRow, column));
     }
    }
    else
    {
     // Moves bottom-up from the last row that matters, capped so row + rowCount stays on the
     // sheet. Each target entry is cleared first and set only when the effective format would
     // differ.
     int row = SpreadsheetLimits.MaxRowIndex - rowCount;
     int lastUsed = Math.Max((column < columnCellFormats.Length) ? columnCellFormats[column].LastEnd() : (-1), lastRowFormat);
     if (lastUsed < row)
     {
      row = lastUsed;
     }
     if (row >= firstRow)
     {
      EnsureColumn(column);
      do
      {
       CellFormat2 format = GetCellAt(row, column);
       columnCellFormats[column].method_2(row + rowCount, null);
       if (GetCellAt(row + rowCount, column) != format)
       {
        columnCellFormats[column].method_2(row + rowCount, format);
       }
      }
      while (--row >= firstRow);
     }
     // Inserted rows take the format WithoutBordersOf gives for the rows above and below. Row 0 has
     // nothing above, so it uses the column format instead.
     CellFormat2 fill = (firstRow != 0) ? GetCellAt(firstRow - 1, column) : columnFormatMap.method_1(column);
     fill = fill.WithoutBordersOf(GetCellAt(lastRow + 1, column));
     if (column < columnCellFormats.Length)
     {
      columnCellFormats[column].ApplyRange(firstRow, lastRow);
     }
     for (row = firstRow; row <= lastRow; row++)
     {
      if (GetCellAt(row, column) != fill)
      {
       EnsureColumn(column);
       columnCellFormats[column].method_2(row, fill);
      }
     }
    }
    // Only stores that reach firstRow need their rows shifted.
    if (column < columnStores.Length && firstRow < columnStores[column].Length())
    {
     columnStores[column].AssignRange(firstRow, rowOffset);
    }
   }
   ConditionalFormats.ReplaceRanges(firstRow, firstColumn, SpreadsheetLimits.MaxRowIndex, lastColumn, rowOffset, columnOffset);
   DataValidations.AdjustItems(firstRow, firstColumn, SpreadsheetLimits.MaxRowIndex, lastColumn, rowOffset, columnOffset);
   new FormulaNodes.RangeAction(this, firstRow, firstColumn, SpreadsheetLimits.MaxRowIndex, lastColumn, rowOffset, columnOffset).method_15();
   if (firstRow > 0)
   {
    ConditionalFormats.UpdateRanges(firstRow, firstColumn, lastRow, lastColumn);
    ConditionalFormats.CopyEntriesInRange(null, ConditionalFormats, firstRow - 1, firstColumn, firstRow - 1, lastColumn, firstRow, firstColumn, lastRow, lastColumn);
    DataValidations.MoveItems(firstRow, firstColumn, lastRow, lastColumn);
    DataValidations.CopyRange(null, DataValidations, firstRow - 1, firstColumn, firstRow - 1, lastColumn, firstRow, firstColumn, lastRow, lastColumn);
   }
   lastRow = SpreadsheetLimits.MaxRowIndex;
  }
  // Merged areas in the affected region move by the same offsets, and each move marks merges as
  // changed.
  for (int i = 0; i < mergedAreaCount; i++)
  {
   if (struct96_0[i].Overlaps(firstRow, firstColumn, lastRow, lastColumn))
   {
    struct96_0[i].Shift(rowOffset, columnOffset);
    MarkMergeChanged();
   }
  }
  Hyperlinks2.Shift(firstRow, firstColumn, lastRow, lastColumn, rowOffset, columnOffset);
  if (ProtectedRanges != null)
  {
   // Uses the original block size, because lastRow or lastColumn now point at the sheet edge.
   ProtectedRanges.ApplyFilterChange(firstRow, firstColumn, firstRow + rowCount - 1, firstColumn + columnCount - 1, rowOffset, columnOffset);
  }
  ClearRowFlags(firstRow, lastRow);
  SetRowsFlag(firstColumn, lastColumn, true);
 }

 /// <summary>
 /// A range counts as non-empty if any column has a stored run in it or any merged area overlaps
 /// it.
 /// </summary>
 internal bool IsRangeEmpty(int firstRow, int firstColumn, int lastRow, int lastColumn)
 {
  int last = Math.Min(lastColumn, columnStores.Length - 1);
  for (int i = firstColumn; i <= last; i++)
  {
   if (columnStores[i].HasContiguousRun(firstRow, lastRow))
   {
    return false;
   }
  }
  for (int j = 0; j < mergedAreaCount; j++)
  {
   if (struct96_0[j].Overlaps(firstRow, firstColumn, lastRow, lastColumn))
   {
    return false;
   }
  }
  return true;
 }

 /// <summary>
 /// True only when the row is not hidden and the column is shown.
 /// </summary>
 internal bool IsRowEditable(int row, int column)
 {
  if (IsRowVisible(row))
  {
   return IsColumnShown(column);
  }
  return false;
 }

 /// <summary>
 /// Bit 8 of the column flags marks a hidden column.
 /// </summary>
 internal bool IsColumnHidden(int index)
 {
  return ((ushort)columnFlagMap.GetValue(index) & 8) != 0;
 }

 /// <summary>
 /// A column with zero width counts as not shown even when its hidden bit is clear.
 /// </summary>
 internal bool IsColumnShown(int index)
 {
  if (((ushort)columnFlagMap.GetValue(index) & 8) != 0)
  {
   return false;
  }
  return columnWidths.GetValue(index) != 0;
 }

 internal bool HasRangeWithValue(int row, int column)
 {
  CellRange[] areas = struct96_0;
  int count = mergedAreaCount;
  for (int i = 0; i < count; i++)
  {
   if (areas[i].ContainsRow(row) && areas[i].ContainsColumn(column))
   {
    return true;
   }
  }
  return false;
 }

 internal bool HasAnyRange(int firstRow, int firstColumn, int lastRow, int lastColumn)
 {
  for (int i = 0; i < mergedAreaCount; i++)
  {
   if (struct96_0[i].Overlaps(firstRow, firstColumn, lastRow, lastColumn))
   {
    return true;
   }
  }
  return false;
 }

 /// <summary>
 /// Uses the first merged area containing the cell. True when that area spans more than one column.
 /// </summary>
 internal bool IsMultiCellRange(int row, int column)
 {
  for (int i = 0; i < mergedAreaCount; i++)
  {
   if (struct96_0[i].ContainsCell(row, column))
   {
    return struct96_0[i].ColumnCount() != 1;
   }
  }
  return false;
 }

 internal bool HasNonSingleAreaCell(int firstRow, int firstColumn, int lastRow, int lastColumn)
 {
  for (int i = 0; i < mergedAreaCount; i++)
  {
   if (struct96_0[i].Overlaps(firstRow, firstColumn, lastRow, lastColumn) && struct96_0[i].ColumnCount() != 1)
   {
    return true;
   }
  }
  return false;
 }

 /// <summary>
 /// found reports whether any merged area contains the cell. The result is true when that area
 /// spans more than one row.
 /// </summary>
 internal bool TryGetMerged(int row, int column, out bool found)
 {
  found = false;
  for (int i = 0; i < mergedAreaCount; i++)
  {
   if (struct96_0[i].ContainsCell(row, column))
   {
    found = true;
    return struct96_0[i].RowCount() != 1;
   }
  }
  return false;
 }

 /// <summary>
 /// True when any merged area shares a row with first..last, whatever its columns.
 /// </summary>
 internal bool IsLockedAt(int first, int last)
 {
  CellRange[] areas = struct96_0;
  int count = mergedAreaCount;
  for (int i = 0; i < count; i++)
  {
   if (areas[i].OverlapsRows(first, last))
   {
    return true;
   }
  }
  return false;
 }

 /// <summary>
 /// True for a cell inside a merged area other than its top-left cell.
 /// </summary>
 internal bool IsAtRangeEdge(int row, int column)
 {
  CellRange[] areas = struct96_0;
  int count = mergedAreaCount;
  for (int i = 0; i < count; i++)
  {
   if (areas[i].ContainsRow(row) && areas[i].ContainsColumn(column))
   {
    if (areas[i].Top() != row)
    {
     return true;
    }
    return areas[i].FirstColumn() != column;
   }
  }
  return false;
 }

 internal bool IsRowHiddenFlag(int index)
 {
  return ((ushort)rowFlagMap.GetValue(index) & 8) != 0;
 }

 internal bool IsRowVisible(int index)
 {
  return ((ushort)rowFlagMap.GetValue(index) & 8) == 0;
 }

 internal void AddChart(IChart chart, CellEventKind kind)
 {
  // Charts clear changeSequence but leave the used range cached.
  changeSequence = 0L;
  parentWorkbook.NotifyChartChanged(chart, kind);
 }

 internal void AddShape(IWorksheetShapes shape, ObjectChangeKind kind)
 {
  // Internal controls neither clear changeSequence nor mark the used range stale, but they are
  // still reported to the workbook.
  if (!shape.IsInternalControl)
  {
   changeSequence = 0L;
   usedRangeDirty = true;
  }
  parentWorkbook.NotifyObjectChanged(shape, kind);
 }

 /// <summary>
 /// Formatting is reset only when reset is requested and the sheet is the default sheet.
 /// </summary>
 internal void MarkDirty(bool reset)
 {
  changeSequence = 0L;
  if (reset && IsDefaultSheet)
  {
   ResetFormatting();
  }
 }

 internal void SetObjectVisible(IWorksheetShapes shape, bool visible)
 {
  OutlineSettings.ClearSelectionOverlapping(shape, visible);
 }

 internal void NotifyRangeChanged(IRange range, CalcRequest request)
 {
  changeSequence = 0L;
  usedRangeDirty = true;
  parentWorkbook.NotifyRangeChanged(range, request);
 }

 internal void ResetAndNotify(IRange range)
 {
  // SetFlag0 runs before the recalculating notification.
  SetFlag0();
  NotifyRangeChanged(range, CalcRequest.Recalc);
 }

 internal void ApplyChange(SheetChangeKind kind)
 {
  changeSequence = 0L;
  usedRangeDirty = true;
  parentWorkbook.NotifySheetChanged(this, kind);
 }

 internal void NotifyCellChange(int row, int column, bool flag)
 {
  changeSequence = 0L;
  usedRangeDirty = true;
  parentWorkbook.NotifyCellsChanged(this, row, column, flag);
 }

 internal void NotifyRangeUpdate(int firstRow, int firstColumn, int lastRow, int lastColumn, bool flag)
 {
  changeSequence = 0L;
  usedRangeDirty = true;
  parentWorkbook.NotifyRectChanged(this, firstRow, firstColumn, lastRow, lastColumn, flag);
 }

 internal void NotifyStructRange(ref CellRange range, bool flag)
 {
  changeSequence = 0L;
  usedRangeDirty = true;
  parentWorkbook.NotifyRectChanged(this, range.Top(), range.FirstColumn(), range.Bottom(), range.LastColumn(), flag);
 }

 internal void NotifyWindowInfoChanged(IWorksheetWindowInfo info, ActivateKind kind)
 {
  // Only this sheet's own OutlineSettings invalidates the cached state. Every call is forwarded to
  // the workbook.
  if (object.ReferenceEquals(OutlineSettings, info))
  {
   changeSequence = 0L;
   usedRangeDirty = true;
  }
  parentWorkbook.NotifyWindowSheetChanged(info, kind);
 }
}
