/*
 * Implements a cell area's fill, series, autofilter, autofit, clear and copy operations. Most
 * public methods follow the same sequence: EnsureValid, then area and edit checks, then edits
 * through worksheet primitives such as PasteRangeFrom, ClearRange or SeriesFiller, then one
 * CommitChange call naming the kind of recalculation needed. Methods that may paste into several
 * areas wrap the writes in parentWorkbook.BeginEdit and EndEdit, with EndEdit in a finally block.
 * Multi-area ranges are handled either through CellRangeEnumerator or through a loop that starts
 * at struct96_0 and continues with GetArea or GetAreaArray until GetAreaCount is reached.
 */
using System;

internal partial class Worksheet2 {
    internal partial class CellArea :
        System.Collections.IEnumerable,
        SpreadsheetGear.IPrintable,
        SpreadsheetGear.IRange,
        SpreadsheetGear.IHyperlinks
    {
        /// <summary>
        /// Extends a single-area source into a destination that shares one of its corners. The
        /// destination is trimmed to fillArea, the part outside the source, and a fill direction is
        /// chosen. The fill type then selects one of three paths: a plain copy, a formats-only
        /// Copy, or a SeriesFiller run. Afterwards the destination columns get SetRowsFlag and the
        /// destination is committed for value recalculation.
        /// </summary>
        public void AutoFill(
            SpreadsheetGear.IRange destination,
            SpreadsheetGear.AutoFillType autoFillType)
        {
            EnsureValid();
            CheckSingleArea();
            CheckSameSheet(destination);
            // The explicit cast throws InvalidCastException when the destination is not a
            // CellArea. CheckSameSheet has already required it to be on this sheet.
            Worksheet2.CellArea target = (Worksheet2.CellArea)destination;
            target.CheckSingleArea();
            CellRange fillArea = target.struct96_0;
            bool isValid = false;
            // FillDown is only the starting value. Each accepted case below sets its own direction
            // or keeps this one.
            Worksheet2.SeriesFiller.FillDirection direction = Worksheet2.SeriesFiller.FillDirection.FillDown;
            // Same top-left corner: the fill runs down or right. Example: source A1:A2 (rows 0-1,
            // column 0) and destination A1:A10 (rows 0-9). The bottom 9 is greater than 1, so
            // fillArea becomes rows 2-9. The last columns match, so the fill is valid with
            // direction FillDown.
            if (this.struct96_0.Top() == fillArea.Top() && this.struct96_0.FirstColumn() == fillArea.FirstColumn()) {
                if (fillArea.Bottom() > this.struct96_0.Bottom()) {
                    fillArea.Top(this.struct96_0.Bottom() + 1);
                    if (fillArea.LastColumn() == this.struct96_0.LastColumn())
                        isValid = true;
                }
                else if (fillArea.Bottom() == this.struct96_0.Bottom() && fillArea.LastColumn() > this.struct96_0.LastColumn()) {
                    fillArea.FirstColumn(this.struct96_0.LastColumn() + 1);
                    isValid = true;
                    direction = Worksheet2.SeriesFiller.FillDirection.FillRight;
                }
            }
            else if (this.struct96_0.Bottom() == fillArea.Bottom() && this.struct96_0.LastColumn() == fillArea.LastColumn()) {
                if (fillArea.Top() < this.struct96_0.Top()) {
                    fillArea.Bottom(this.struct96_0.Top() - 1);
                    if (fillArea.FirstColumn() == this.struct96_0.FirstColumn())
                        isValid = true;
                    // The direction is set even when the columns differ. In that case isValid
                    // stays false and the method throws below, so the value is never used.
                    direction = Worksheet2.SeriesFiller.FillDirection.FillUp;
                }
                else if (fillArea.Top() == this.struct96_0.Top() && fillArea.FirstColumn() < this.struct96_0.FirstColumn()) {
                    fillArea.LastColumn(this.struct96_0.FirstColumn() - 1);
                    isValid = true;
                    direction = Worksheet2.SeriesFiller.FillDirection.FillLeft;
                }
            }
            // A destination that matches none of the four corner-and-extent patterns is rejected
            // before anything is changed. This includes a destination equal to the source.
            if (!isValid)
                throw new System.ArgumentException("AutoFill destination must contain source and extend it either down or right.");
            // Non-trend fills check the area being written (fillArea) with ApplyRangeAttributes
            // and reject merged cells there. Trend fills run ValidateEdit on this range and the
            // merge check on the source instead.
            if (autoFillType != SpreadsheetGear.AutoFillType.GrowthTrend && autoFillType != SpreadsheetGear.AutoFillType.LinearTrend) {
                this.worksheet.ApplyRangeAttributes(true, false, false, true, fillArea.Top(), fillArea.FirstColumn(), fillArea.Bottom(), fillArea.LastColumn());
                this.worksheet.ThrowIfMergedIn(fillArea.Top(), fillArea.FirstColumn(), fillArea.Bottom(), fillArea.LastColumn());
            }
            else {
                ValidateEdit(true, false, false, true);
                this.worksheet.ThrowIfMergedIn(this.struct96_0.Top(), this.struct96_0.FirstColumn(), this.struct96_0.Bottom(), this.struct96_0.LastColumn());
            }
            // Defaults for the SeriesFiller path. FillDefault keeps AutoFill, and the date unit
            // matters only for the Chronological cases.
            SpreadsheetGear.DataSeriesType seriesType = SpreadsheetGear.DataSeriesType.AutoFill;
            SpreadsheetGear.DataSeriesDate seriesDate = SpreadsheetGear.DataSeriesDate.Day;
            bool handled = false;
            bool trend = false;
            // FillCopy and FillFormats write the cells themselves and set handled. Every other
            // type only selects seriesType, seriesDate and trend for the SeriesFiller call below.
            switch (autoFillType) {
                case SpreadsheetGear.AutoFillType.FillCopy:
                {
                    CalcRequest request = CalcRequest.None;
                    switch (direction) {
                        case Worksheet2.SeriesFiller.FillDirection.FillDown:
                        case Worksheet2.SeriesFiller.FillDirection.FillRight:
                            // Down and right fills paste the whole source into the whole fillArea
                            // with one call, starting right next to the source.
                            this.worksheet.PasteRangeFrom(this.worksheet, this.struct96_0.Top(), this.struct96_0.FirstColumn(), this.struct96_0.Bottom(), this.struct96_0.LastColumn(), fillArea.Top(), fillArea.FirstColumn(), fillArea.Bottom(), fillArea.LastColumn(), true, false, false, true, true, false, false, SpreadsheetGear.PasteOperation.None, false, ref request, false, true, true, true, false);
                            break;
                        case Worksheet2.SeriesFiller.FillDirection.FillUp:
                        {
                            // An upward fill must line up with the source at its bottom edge.
                            // Example: source rows 10-12 (3 rows) and fillArea rows 3-9 (7 rows)
                            // give remainder 1. The first paste targets rows 4-9, which is two
                            // whole source heights. The second paste copies source row 12 alone
                            // into row 3, so row 3 repeats the row that precedes the pattern's
                            // start.
                            int remainder = fillArea.RowCount() % this.struct96_0.RowCount();
                            if (fillArea.RowCount() > remainder)
                                this.worksheet.PasteRangeFrom(this.worksheet, this.struct96_0.Top(), this.struct96_0.FirstColumn(), this.struct96_0.Bottom(), this.struct96_0.LastColumn(), fillArea.Top() + remainder, fillArea.FirstColumn(), fillArea.Bottom(), fillArea.LastColumn(), true, false, false, true, true, false, false, SpreadsheetGear.PasteOperation.None, false, ref request, false, true, true, true, false);
                            if (remainder != 0)
                                this.worksheet.PasteRangeFrom(this.worksheet, this.struct96_0.Top() + (this.struct96_0.RowCount() - remainder), this.struct96_0.FirstColumn(), this.struct96_0.Bottom(), this.struct96_0.LastColumn(), fillArea.Top(), fillArea.FirstColumn(), fillArea.Top() + remainder - 1, fillArea.LastColumn(), true, false, false, true, true, false, false, SpreadsheetGear.PasteOperation.None, false, ref request, false, true, true, true, false);
                            break;
                        }
                        default:
                        {
                            // Same scheme as FillUp, applied to columns. Whole source widths go
                            // next to the source, and the last remainder columns of the source go
                            // into the leftmost remainder columns of fillArea.
                            int remainder = fillArea.ColumnCount() % this.struct96_0.ColumnCount();
                            if (fillArea.ColumnCount() > remainder)
                                this.worksheet.PasteRangeFrom(this.worksheet, this.struct96_0.Top(), this.struct96_0.FirstColumn(), this.struct96_0.Bottom(), this.struct96_0.LastColumn(), fillArea.Top(), fillArea.FirstColumn() + remainder, fillArea.Bottom(), fillArea.LastColumn(), true, false, false, true, true, false, false, SpreadsheetGear.PasteOperation.None, false, ref request, false, true, true, true, false);
                            if (remainder != 0)
                                this.worksheet.PasteRangeFrom(this.worksheet, this.struct96_0.Top(), this.struct96_0.FirstColumn() + (this.struct96_0.ColumnCount() - remainder), this.struct96_0.Bottom(), this.struct96_0.LastColumn(), fillArea.Top(), fillArea.FirstColumn(), fillArea.Bottom(), fillArea.FirstColumn() + remainder - 1, true, false, false, true, true, false, false, SpreadsheetGear.PasteOperation.None, false, ref request, false, true, true, true, false);
                            break;
                        }
                    }
                    handled = true;
                    break;
                }
                case SpreadsheetGear.AutoFillType.FillDays:
                    seriesType = SpreadsheetGear.DataSeriesType.Chronological;
                    seriesDate = SpreadsheetGear.DataSeriesDate.Day;
                    break;
                case SpreadsheetGear.AutoFillType.FillDefault:
                    seriesType = SpreadsheetGear.DataSeriesType.AutoFill;
                    break;
                case SpreadsheetGear.AutoFillType.FillFormats:
                    // Copies only formats, onto the whole untrimmed destination. The destination
                    // includes the source cells, which receive their own formats.
                    this.Copy(destination, SpreadsheetGear.PasteType.Formats, SpreadsheetGear.PasteOperation.None, false, false);
                    handled = true;
                    break;
                case SpreadsheetGear.AutoFillType.FillMonths:
                    seriesType = SpreadsheetGear.DataSeriesType.Chronological;
                    seriesDate = SpreadsheetGear.DataSeriesDate.Month;
                    break;
                // FillSeries and FillValues both map to a linear series with no trend flag.
                case SpreadsheetGear.AutoFillType.FillSeries:
                case SpreadsheetGear.AutoFillType.FillValues:
                    seriesType = SpreadsheetGear.DataSeriesType.DataSeriesLinear;
                    break;
                case SpreadsheetGear.AutoFillType.FillWeekdays:
                    seriesType = SpreadsheetGear.DataSeriesType.Chronological;
                    seriesDate = SpreadsheetGear.DataSeriesDate.Weekday;
                    break;
                case SpreadsheetGear.AutoFillType.FillYears:
                    seriesType = SpreadsheetGear.DataSeriesType.Chronological;
                    seriesDate = SpreadsheetGear.DataSeriesDate.Year;
                    break;
                // The two trend types set trend. They are also the types that took the
                // ValidateEdit branch above.
                case SpreadsheetGear.AutoFillType.GrowthTrend:
                    seriesType = SpreadsheetGear.DataSeriesType.Growth;
                    trend = true;
                    break;
                case SpreadsheetGear.AutoFillType.LinearTrend:
                    seriesType = SpreadsheetGear.DataSeriesType.DataSeriesLinear;
                    trend = true;
                    break;
            }
            // Reached for every type except FillCopy and FillFormats.
            if (!handled) {
                Worksheet2.SeriesFiller series = new Worksheet2.SeriesFiller();
                // If the source still overlaps fillArea, only the part beyond the source in the
                // fill direction is kept. Each check tests the edge that the direction moves past.
                if (this.struct96_0.OverlapsRange(fillArea)) {
                    switch (direction) {
                        case Worksheet2.SeriesFiller.FillDirection.FillDown:
                            if (fillArea.Bottom() > this.struct96_0.Bottom())
                                fillArea.Top(this.struct96_0.Bottom() + 1);
                            break;
                        case Worksheet2.SeriesFiller.FillDirection.FillRight:
                            if (fillArea.LastColumn() > this.struct96_0.LastColumn())
                                fillArea.FirstColumn(this.struct96_0.LastColumn() + 1);
                            break;
                        case Worksheet2.SeriesFiller.FillDirection.FillUp:
                            if (fillArea.Top() < this.struct96_0.Top())
                                fillArea.Bottom(this.struct96_0.Top() - 1);
                            break;
                        case Worksheet2.SeriesFiller.FillDirection.FillLeft:
                            if (fillArea.FirstColumn() < this.struct96_0.FirstColumn())
                                fillArea.LastColumn(this.struct96_0.FirstColumn() - 1);
                            break;
                    }
                }
                // SeriesFiller receives the source range as the pattern, the trimmed fillArea as
                // the cells to fill, and the chosen series settings.
                series.Initialize(this.worksheet, this.struct96_0, fillArea, direction, seriesType, seriesDate, trend);
            }
            // The flag update and the commit use the destination range target.struct96_0, not the
            // trimmed fillArea. They run for all three paths.
            this.worksheet.SetRowsFlag(target.struct96_0.FirstColumn(), target.struct96_0.LastColumn(), false);
            target.CommitChange(CalcRequest.Values);
        }

        /// <summary>
        /// Throws only when worksheet.IsRecalcPending is true. The exception message refers to
        /// autofilters.
        /// </summary>
        private void ThrowIfAutoFilterActive() {
            if (this.worksheet.IsRecalcPending)
                throw new System.InvalidOperationException("Operation cannot be performed on a worksheet with autofilters enabled.");
        }

        /// <summary>
        /// Fills this single area itself as a data series with an explicit step and stop value.
        /// fillDown picks between FillDown and FillRight, so up and left directions cannot be
        /// requested here. All checks run before SeriesFiller touches any cell.
        /// </summary>
        public void DataSeries(
            bool fillDown,
            SpreadsheetGear.DataSeriesType type,
            SpreadsheetGear.DataSeriesDate date,
            double step,
            double stop,
            bool trend)
        {
            this.EnsureValid();
            this.CheckSingleArea();
            this.ThrowIfAutoFilterActive();
            this.ValidateEdit(true, false, false, true);
            this.worksheet.ThrowIfMergedIn(this.struct96_0.Top(), this.struct96_0.FirstColumn(), this.struct96_0.Bottom(), this.struct96_0.LastColumn());
            // Unlike AutoFill, no separate source is given. The whole range is passed as both the
            // pattern and the target, and the direction comes from fillDown.
            new Worksheet2.SeriesFiller().InitializeWithStep(this.worksheet, this.struct96_0, fillDown ? Worksheet2.SeriesFiller.FillDirection.FillDown : Worksheet2.SeriesFiller.FillDirection.FillRight, type, date, step, stop, trend);
            this.worksheet.SetRowsFlag(this.struct96_0.FirstColumn(), this.struct96_0.LastColumn(), false);
            this.CommitChange(CalcRequest.Values);
        }

        /// <summary>
        /// Copies the top row of the range into every row below it inside the range. Example: for
        /// rows 5-5 the range is widened upward, so row 4 becomes the source and row 5 the target.
        /// For a single row at row 0 nothing happens.
        /// </summary>
        public void FillDown() {
            this.EnsureValid();
            this.CheckSingleArea();
            int first = this.struct96_0.Top();
            int last = this.struct96_0.Bottom();
            // A single-row range is turned into a one-row target whose source is the row just
            // above it, as long as one exists.
            if (first == last && first > 0)
                --first;
            // Nothing to fill: either a single row at the top edge, or the degenerate case.
            if (first >= last)
                return;
            // The source is the single row first. The target runs from first+1 through last,
            // across all columns of the range. vertical is true, so FillRange keeps the source row
            // fixed.
            this.FillRange(first, this.struct96_0.FirstColumn(), first, this.struct96_0.LastColumn(), first + 1, this.struct96_0.FirstColumn(), last, this.struct96_0.LastColumn(), true);
        }

        /// <summary>
        /// Copies the rightmost column of the range into the other columns. A single column below
        /// MaxColumnIndex takes its source from the column to its right.
        /// </summary>
        public void FillLeft() {
            this.EnsureValid();
            this.CheckSingleArea();
            int first = this.struct96_0.FirstColumn();
            int last = this.struct96_0.LastColumn();
            if (first == last && last < SpreadsheetLimits.MaxColumnIndex)
                ++last;
            if (first >= last)
                return;
            // The source is column last, and the target is columns first through last-1. vertical
            // is false, so FillRange can realign source rows per run.
            this.FillRange(this.struct96_0.Top(), last, this.struct96_0.Bottom(), last, this.struct96_0.Top(), first, this.struct96_0.Bottom(), last - 1, false);
        }

        /// <summary>
        /// Copies the leftmost column across the rest of the range. A single column takes its
        /// source from the column to its left, unless it is column 0.
        /// </summary>
        public void FillRight() {
            this.EnsureValid();
            this.CheckSingleArea();
            int first = this.struct96_0.FirstColumn();
            int last = this.struct96_0.LastColumn();
            if (first == last && first > 0)
                --first;
            if (first >= last)
                return;
            this.FillRange(this.struct96_0.Top(), first, this.struct96_0.Bottom(), first, this.struct96_0.Top(), first + 1, this.struct96_0.Bottom(), last, false);
        }

        /// <summary>
        /// Copies the bottom row upward over the rest of the range. A single row below MaxRowIndex
        /// takes its source from the row underneath.
        /// </summary>
        public void FillUp() {
            this.EnsureValid();
            this.CheckSingleArea();
            int first = this.struct96_0.Top();
            int last = this.struct96_0.Bottom();
            if (first == last && last < SpreadsheetLimits.MaxRowIndex)
                ++last;
            if (first >= last)
                return;
            // The source is row last, and the target is rows first through last-1, across the
            // range's columns.
            this.FillRange(last, this.struct96_0.FirstColumn(), last, this.struct96_0.LastColumn(), first, this.struct96_0.FirstColumn(), last - 1, this.struct96_0.LastColumn(), true);
        }

        public void AutoFilter() {
            this.EnsureValid();
            // Calling this while a filter already exists toggles it through RemoveAutoFilter. Otherwise a
            // new one is created, and it is an error if none results.
            if (this.worksheet.ProtectedRanges != null) {
                this.worksheet.RemoveAutoFilter(true);
            }
            else {
                this.CheckSingleArea();
                // Only the creation branch requires a single area. The removal branch applies to
                // the worksheet whatever this range covers.
                this.worksheet.CreateAutoFilter(this.struct96_0);
                if (this.worksheet.ProtectedRanges == null)
                    throw new System.InvalidOperationException("Unable to apply an autofilter to the specified range.");
                this.worksheet.ProtectedRanges.method_12();
            }
        }

        /// <summary>
        /// Applies filter criteria for one field to the single-area range through the worksheet. It
        /// then calls method_12 on worksheet.ProtectedRanges, as the creation path of the
        /// parameterless overload also does.
        /// </summary>
        public void AutoFilter(
            int field,
            object criteria1,
            SpreadsheetGear.AutoFilterOperator op,
            object criteria2,
            bool visibleDropDown)
        {
            this.EnsureValid();
            this.CheckSingleArea();
            this.worksheet.ApplyAutoFilter(this.struct96_0, field, criteria1, op, criteria2, visibleDropDown);
            this.worksheet.ProtectedRanges.method_12();
        }

        /// <summary>
        /// Resizes columns, rows or both, depending on whether the range covers entire columns
        /// and/or entire rows. Column widths are measured from rendered cell contents. Row heights
        /// are not measured: their stored heights and the tested row flags are cleared instead. The
        /// work runs per area inside a pushed calc-engine state level, and the result is committed
        /// as a Size change.
        /// </summary>
        public void AutoFit() {
            this.EnsureValid();
            this.worksheet.ThrowIfProtected();
            this.CheckRowsOrColumns();
            this.InvalidateFormatRange(this.CoversEntireRows(), this.CoversEntireColumns(), false);
            CalcEngine engine = this.worksheet.workbookSet.calcEngine;
            // PushLevel here is matched by PopLevel after the area loop. The sink taken from the
            // new level is passed to every RenderCellCore call.
            engine.Context.StateRef.PushLevel();
            FormulaNodes.ResultSink sink = engine.Context.StateRef.CurrentNode2();
            ViewMetrics metrics = this.GetFormatSet();
            CellRange area = this.struct96_0;
            int index = 0;
            // The padding is one thirty-sixth of PaperWidth. It is subtracted when capping wrapped
            // widths and added back once to each final column width.
            double padding = metrics.PaperWidth() * 0.027777777777777776;
            while (true) {
                // Computed once per area, so the per-cell IsMultiCellRange lookup only runs when
                // the area contains such cells.
                bool hasMergedCells = this.worksheet.HasNonSingleAreaCell(area.Top(), area.FirstColumn(), area.Bottom(), area.LastColumn());
                if (this.CoversEntireColumns()) {
                    const int widthFlagsClear = -105;
                    const int widthFlagsSet = 96;
                    for (int column = area.FirstColumn(); column <= area.LastColumn(); ++column) {
                        double maxWidth = 0.0;
                        RunStore cells = this.worksheet.GetColumnRuns(column);
                        // Rows past the end of the column's RunStore are not visited. The loop
                        // stops at whichever is smaller, the area bottom or the store's last
                        // index.
                        int lastRow = Math.Min(area.Bottom(), cells.Length() - 1);
                        RunStore.RunCursor cursor = new RunStore.RunCursor();
                        for (int row = area.Top(); row <= lastRow; ++row) {
                            // Hidden rows, cells inside a multi-cell range, and
                            // CenterAcrossSelection cells add nothing to the column's width.
                            if (!this.worksheet.IsRowHiddenFlag(row)) {
                                CellFormat2 format = this.worksheet.GetCellAt(row, column);
                                if (!hasMergedCells || !this.worksheet.IsMultiCellRange(row, column)) {
                                    if (format.HorizontalAlignment() != SpreadsheetGear.HAlign.CenterAcrossSelection) {
                                        cursor.SetPositionOn(cells, row);
                                        // Wrapped text whose run is not an error and whose result
                                        // type is FilterKind.Medium is measured with a possible
                                        // row-height indent and a width cap. All other cells are
                                        // measured plainly.
                                        if (format.WrapText() && cursor.Kind != RunStore.RunKind.Error && cells.GetResultType(ref cursor) == Worksheet2.FilterKind.Medium) {
                                            int rotation = format.TextRotation();
                                            bool vertical = Math.Abs(rotation) == 90;
                                            // Text rotated by exactly 90 degrees either way is
                                            // rendered with the row's height, converted to twips,
                                            // as the indent argument. Other rotations use 0.
                                            int indent = vertical ? metrics.ToTwips(this.worksheet.rowHeights.GetValue(row)) : 0;
                                            double width;
                                            double height;
                                            metrics.RenderCellCore(cells, ref cursor, format, sink, indent, out width, out height, true);
                                            // The wrapped width cannot exceed the column's current
                                            // pixel width minus padding, except for 90-degree text
                                            // and rotation value 255.
                                            if (!vertical && rotation != 255)
                                                width = Math.Min(metrics.ToPixels(this.worksheet.columnWidths.GetValue(column)) - padding, width);
                                            if (width > maxWidth)
                                                maxWidth = width;
                                        }
                                        else {
                                            double width;
                                            double height;
                                            metrics.RenderCellCore(cells, ref cursor, format, sink, 0, out width, out height, true);
                                            // Cells that ProtectedRanges reports as filtered get
                                            // MeasureTextLength added to their width, when that
                                            // object exists.
                                            Worksheet2.ArrayFormulaLoader filters = this.worksheet.ProtectedRanges;
                                            if (filters != null && filters.IsCellFiltered(row, column))
                                                width += this.worksheet.MeasureTextLength(metrics, row, column, true);
                                            if (width > maxWidth)
                                                maxWidth = width;
                                        }
                                    }
                                }
                            }
                        }
                        // Columns where nothing was measured, or every width was 0, keep their
                        // current width and flags.
                        if (maxWidth != 0.0) {
                            // The widest cell plus padding is converted to rounded pixels. The
                            // stored width is limited to 65280, and the column's flags are then
                            // changed with the two masks.
                            int pixels = metrics.ToPixelsRounded(maxWidth + padding);
                            this.worksheet.columnWidths.SetValue(column, Math.Min(pixels, 65280));
                            this.worksheet.columnFlagMap.ApplyMask(column, column, widthFlagsClear, widthFlagsSet);
                        }
                    }
                }
                if (this.CoversEntireRows()) {
                    int row = area.Top();
                    // -297 is the bitwise complement of 296, so ANDing with it clears exactly the
                    // bits tested below and keeps all others.
                    const int heightFlagsClear = -297;
                    do {
                        int runStart;
                        int runEnd;
                        int flags;
                        this.worksheet.rowFlagMap.GetRangeAt(row, out runStart, out runEnd, out flags);
                        // The flag map is walked run by run. A run is rewritten only when it has
                        // one of the tested bits set, and its end is clipped so rows past the area
                        // bottom keep their flags.
                        if ((flags & 296) != 0) {
                            if (runEnd > area.Bottom())
                                runEnd = area.Bottom();
                            this.worksheet.rowFlagMap.SetRangeValue(row, runEnd, flags & heightFlagsClear);
                        }
                        // Jumping past the run end visits each stored run once rather than every
                        // row. The run lookup is required to return runEnd >= row for the loop to
                        // move forward.
                        row = runEnd + 1;
                    }
                    while (row <= area.Bottom());
                    // When the area spans every row, the map's default value is cleared too, so
                    // rows without an explicit run match the rows cleared here.
                    if (area.IsFullColumn())
                        this.worksheet.rowFlagMap.SetDefaultValue(this.worksheet.rowFlagMap.GetDefaultValue() & heightFlagsClear);
                    this.worksheet.rowHeights.ClearRange(area.Top(), area.Bottom());
                }
                // The first pass uses struct96_0. Later passes take the remaining areas of a
                // multi-area range, and the loop ends after GetAreaCount() areas.
                if (++index == this.GetAreaCount())
                    break;
                area = this.GetAreaArray()[index];
            }
            engine.Context.StateRef.PopLevel();
            // Size tells CommitChange that dimensions changed, not cell values.
            this.CommitChange(CalcRequest.Size);
        }

        /// <summary>
        /// Calls ClearCellFormulas once for each area, starting with struct96_0. The do-style loop
        /// assumes GetAreaCount is at least 1.
        /// </summary>
        internal void RefreshRanges() {
            int index = 0;
            CellRange range = this.struct96_0;
            while (true) {
                this.worksheet.ClearCellFormulas(range.Top(), range.FirstColumn(), range.Bottom(), range.LastColumn());
                if (++index == this.GetAreaCount())
                    break;
                range = this.GetArea(index);
            }
        }

        /// <summary>
        /// For each area, runs five worksheet operations in a fixed order: ClearCellRange,
        /// ClearRange, ResizeRows, SetColumnWidths and MoveShapes. It then commits for value
        /// recalculation and notifies the autofilter object.
        /// </summary>
        public void Clear() {
            this.EnsureValid();
            this.ValidateEdit(true, false, true, true);
            Worksheet2.CellArea.CellRangeEnumerator enumerator = new Worksheet2.CellArea.CellRangeEnumerator(this);
            CellRange range;
            while (enumerator.TryMoveNext(out range)) {
                this.worksheet.ClearCellRange(range.Top(), range.FirstColumn(), range.Bottom(), range.LastColumn(), true);
                // An area counts as whole rows or whole columns either when the whole range does
                // or when that single area does.
                this.worksheet.ClearRange(range.Top(), range.FirstColumn(), range.Bottom(), range.LastColumn(), this.CoversEntireRows() || range.IsFullRow(), this.CoversEntireColumns() || range.IsFullColumn(), true, false, true);
                this.worksheet.ResizeRows(range.Top(), range.FirstColumn(), range.Bottom(), range.LastColumn());
                this.worksheet.SetColumnWidths(range.Top(), range.FirstColumn(), range.Bottom(), range.LastColumn());
                this.worksheet.MoveShapes(range.Top(), range.FirstColumn(), range.Bottom(), range.LastColumn());
            }
            // The commit comes after every area has been processed, so one recalculation covers
            // all of them.
            this.CommitChange(CalcRequest.Values);
            this.NotifyAutoFilter();
        }

        /// <summary>
        /// Does nothing when worksheet.ProtectedRanges is null. Otherwise it passes this range to
        /// method_22.
        /// </summary>
        private void NotifyAutoFilter() {
            Worksheet2 sheet = this.worksheet;
            if (sheet.ProtectedRanges == null)
                return;
            sheet.ProtectedRanges.method_22(this);
        }

        /// <summary>
        /// Only calls MoveShapes for each area. There is no ValidateEdit or CommitChange, unlike
        /// Clear.
        /// </summary>
        public void ClearComments() {
            this.EnsureValid();
            Worksheet2.CellArea.CellRangeEnumerator enumerator = new Worksheet2.CellArea.CellRangeEnumerator(this);
            CellRange range;
            while (enumerator.TryMoveNext(out range))
                this.worksheet.MoveShapes(range.Top(), range.FirstColumn(), range.Bottom(), range.LastColumn());
        }

        /// <summary>
        /// Removes outline grouping from rows, columns or both. The range decides which axis is
        /// affected and whether the bounds are the range's own or the whole sheet. Afterwards
        /// ApplyChange reports an Outline change.
        /// </summary>
        public void ClearOutline() {
            this.EnsureValid();
            this.CheckSingleArea();
            int firstRow = 0;
            int lastRow = SpreadsheetLimits.MaxRowIndex;
            int firstColumn = 0;
            int lastColumn = SpreadsheetLimits.MaxColumnIndex;
            bool rows;
            // The non-short-circuit | evaluates both CoversEntireRows and IsEntireRows. rows takes
            // their OR, and only then is it tested.
            if (rows = this.CoversEntireRows() | this.IsEntireRows) {
                firstRow = this.struct96_0.Top();
                lastRow = this.struct96_0.Bottom();
            }
            bool columns;
            if (columns = this.CoversEntireColumns() | this.IsEntireColumns) {
                firstColumn = this.struct96_0.FirstColumn();
                lastColumn = this.struct96_0.LastColumn();
            }
            // Entire rows only: rows within the range. Entire columns only: columns within the
            // range. Both: each axis within the range. Neither, for example B2:C3: both axes with
            // the full-sheet bounds 0..MaxRowIndex and 0..MaxColumnIndex.
            if (rows || !columns) {
                this.worksheet.ShiftRowBreaks(ref this.worksheet.rowFlagMap, firstRow, lastRow, this.worksheet.OutlinePrefs.SummaryBelow);
                this.worksheet.OutlinePrefs.MarkRowsDirty();
            }
            if (columns || !rows) {
                this.worksheet.ShiftRowBreaks(ref this.worksheet.columnFlagMap, firstColumn, lastColumn, this.worksheet.OutlinePrefs.SummaryRight);
                this.worksheet.OutlinePrefs.MarkColumnsDirty();
            }
            this.worksheet.ApplyChange(SheetChangeKind.Outline);
        }

        /// <summary>
        /// Both outputs start false and stay false when the sheet has no shape collection.
        /// Otherwise every area is passed, by ref, to GetCommentStates, so the results combine
        /// across all areas.
        /// </summary>
        internal void GetShapeFlags(out bool firstFlag, out bool secondFlag) {
            secondFlag = false;
            firstFlag = false;
            DrawingTypes.ShapeImpl.ShapeCollection shapes = this.worksheet.shapes;
            if (shapes == null)
                return;
            int index = 0;
            do {
                CellRange range = this.GetArea(index);
                shapes.GetCommentStates(range.Top(), range.FirstColumn(), range.Bottom(), range.LastColumn(), ref firstFlag, ref secondFlag);
            }
            while (++index < this.GetAreaCount());
        }

        /// <summary>
        /// Builds a RangeSet sized by the sheet's column and row limits, in that argument order,
        /// and adds this range to it.
        /// </summary>
        internal RangeSet CreateRangeSet() {
            RangeSet rangeSet = new RangeSet(SpreadsheetLimits.MaxColumnIndex, SpreadsheetLimits.MaxRowIndex);
            rangeSet.Add(this);
            return rangeSet;
        }

        /// <summary>
        /// Passes locked unchanged to SetCommentsVisibleInArea for every area. Does nothing when
        /// the sheet has no shape collection.
        /// </summary>
        internal void SetShapesLocked(bool locked) {
            DrawingTypes.ShapeImpl.ShapeCollection shapes = this.worksheet.shapes;
            if (shapes == null)
                return;
            int index = 0;
            do {
                CellRange range = this.GetArea(index);
                shapes.SetCommentsVisibleInArea(range.Top(), range.FirstColumn(), range.Bottom(), range.LastColumn(), locked);
            }
            while (++index < this.GetAreaCount());
        }

        /// <summary>
        /// ClearValues does the per-area work. This method adds the single commit and the
        /// autofilter notification that ClearValues leaves out.
        /// </summary>
        public void ClearContents() {
            this.EnsureValid();
            this.ClearValues();
            this.CommitChange(CalcRequest.Values);
            this.NotifyAutoFilter();
        }

        /// <summary>
        /// Calls ClearCellRange on every area after ValidateEdit. There is no commit or
        /// notification, so callers must call CommitChange themselves, as ClearContents does.
        /// </summary>
        internal void ClearValues() {
            this.ValidateEdit(true, false, true, true);
            Worksheet2.CellArea.CellRangeEnumerator enumerator = new Worksheet2.CellArea.CellRangeEnumerator(this);
            CellRange range;
            while (enumerator.TryMoveNext(out range))
                this.worksheet.ClearCellRange(range.Top(), range.FirstColumn(), range.Bottom(), range.LastColumn(), true);
        }

        /// <summary>
        /// For each area, ResizeRows runs before ClearRange. The result is committed as Formats
        /// rather than Values, because only formatting is cleared.
        /// </summary>
        public void ClearFormats() {
            this.EnsureValid();
            this.ValidateEdit(false, false, false, true);
            Worksheet2.CellArea.CellRangeEnumerator enumerator = new Worksheet2.CellArea.CellRangeEnumerator(this);
            CellRange range;
            while (enumerator.TryMoveNext(out range)) {
                this.worksheet.ResizeRows(range.Top(), range.FirstColumn(), range.Bottom(), range.LastColumn());
                this.worksheet.ClearRange(range.Top(), range.FirstColumn(), range.Bottom(), range.LastColumn(), this.CoversEntireRows() || range.IsFullRow(), this.CoversEntireColumns() || range.IsFullColumn(), true, false, true);
            }
            this.CommitChange(CalcRequest.Formats);
            this.NotifyAutoFilter();
        }

        /// <summary>
        /// Copies this single-area range to every area of the destination. The request value that
        /// PasteRangeFrom may update through ref decides how the destination is committed.
        /// </summary>
        public void Copy(SpreadsheetGear.IRange destination) {
            this.EnsureValid();
            this.CheckSingleArea();
            Worksheet2.CellArea target = (Worksheet2.CellArea)destination;
            // ValidateEdit's returned flags are kept, because the Standard bit decides below how
            // each area is pasted.
            Worksheet2.ChangeFlags prepared = target.ValidateEdit(true, false, true, true);
            // While the worksheet is loading, the source is recalculated first whenever
            // AnyCellMatches finds a matching cell in it.
            if (this.worksheet.IsLoading)
                this.UpdateCalculation(true);
            CalcRequest request = CalcRequest.Values;
            this.worksheet.parentWorkbook.BeginEdit();
            try {
                int count = target.GetAreaCount();
                for (int index = 0; index < count; ++index) {
                    CellRange targetRange = target.GetArea(index);
                    // When preparation reports Standard and IsSingleCell holds, the source is pasted
                    // in two steps. The first step anchors at the top-left cell, and the second
                    // copies formats over the whole area.
                    if ((prepared & Worksheet2.ChangeFlags.Standard) != 0 && this.IsSingleCell()) {
                        target.worksheet.PasteRangeFrom(this.worksheet, this.struct96_0.Top(), this.struct96_0.FirstColumn(), this.struct96_0.Bottom(), this.struct96_0.LastColumn(), targetRange.Top(), targetRange.FirstColumn(), targetRange.Top(), targetRange.FirstColumn(), false, false, false, true, true, false, false, SpreadsheetGear.PasteOperation.None, false, ref request, false, false, true, false, false);
                        target.worksheet.PasteRangeFrom(this.worksheet, this.struct96_0.Top(), this.struct96_0.FirstColumn(), this.struct96_0.Bottom(), this.struct96_0.LastColumn(), targetRange.Top(), targetRange.FirstColumn(), targetRange.Bottom(), targetRange.LastColumn(), true, false, false, false, false, false, false, SpreadsheetGear.PasteOperation.None, false, ref request, false, false, false, true, false);
                    }
                    else {
                        bool skipped;
                        // AlignToMergeGrid may adjust targetRange for merged cells. It reports
                        // through skipped that the area gets no paste, and through its return
                        // value that the range was changed, which triggers NotifyStructRange after
                        // the paste.
                        bool changed = this.AlignToMergeGrid(ref targetRange, false, out skipped);
                        if (!skipped) {
                            target.worksheet.PasteRangeFrom(this.worksheet, this.struct96_0.Top(), this.struct96_0.FirstColumn(), this.struct96_0.Bottom(), this.struct96_0.LastColumn(), targetRange.Top(), targetRange.FirstColumn(), targetRange.Bottom(), targetRange.LastColumn(), true, false, false, true, true, false, false, SpreadsheetGear.PasteOperation.None, false, ref request, false, true, true, false, false);
                            if (changed)
                                target.worksheet.NotifyStructRange(ref targetRange, false);
                        }
                    }
                }
            }
            finally {
                this.worksheet.parentWorkbook.EndEdit();
            }
            // The commit comes after EndEdit and uses the request accumulated by all pastes.
            target.CommitChange(request);
        }

        /// <summary>
        /// The public paste-special entry point. It passes colOnly as null, so no MoveTo happens
        /// afterwards and PasteRangeFrom receives false for hasSource.
        /// </summary>
        public void Copy(
            SpreadsheetGear.IRange destination,
            SpreadsheetGear.PasteType pasteType,
            SpreadsheetGear.PasteOperation pasteOperation,
            bool skipBlanks,
            bool transpose)
        {
            this.EnsureValid();
            this.PasteInternal(destination, pasteType, pasteOperation, skipBlanks, transpose, null);
        }

        /// <summary>
        /// Calculates the workbook only when AnyCellMatches finds a match in this range's
        /// rectangle. full is passed through to that test.
        /// </summary>
        private void UpdateCalculation(bool full) {
            if (!this.worksheet.AnyCellMatches(full, this.struct96_0.Top(), this.struct96_0.FirstColumn(), this.struct96_0.Bottom(), this.struct96_0.LastColumn()))
                return;
            this.GetWorkbookData().calcEngine.CalculateIfNeeded(false);
        }

        /// <summary>
        /// Pastes this single-area range into every area of destination in two passes over the same
        /// areas. In the first pass each area gets ApplyRangeAttributes. In the second pass each
        /// area is written according to pasteType. So every non-skipped area goes through
        /// ApplyRangeAttributes before any area is pasted into.
        /// </summary>
        internal void PasteInternal(
            SpreadsheetGear.IRange destination,
            SpreadsheetGear.PasteType pasteType,
            SpreadsheetGear.PasteOperation pasteOperation,
            bool skipBlanks,
            bool transpose,
            Worksheet2.CellArea colOnly)
        {
            this.CheckSingleArea();
            Worksheet2.CellArea target = (Worksheet2.CellArea)destination;
            this.ValidateEdit(true, false, true, false);
            // Only whether colOnly is non-null is passed to PasteRangeFrom. The object itself is
            // used again only for the MoveTo after pasting.
            bool hasSource = colOnly != null;
            switch (pasteType) {
                case SpreadsheetGear.PasteType.All:
                case SpreadsheetGear.PasteType.AllExceptBorders:
                case SpreadsheetGear.PasteType.Formulas:
                case SpreadsheetGear.PasteType.FormulasAndNumberFormats:
                    if (this.worksheet.IsLoading && this.GetWorkbookData().CalculationMode() == SpreadsheetGear.Calculation.Manual)
                        this.UpdateCalculation(true);
                    break;
                case SpreadsheetGear.PasteType.Values:
                case SpreadsheetGear.PasteType.ValuesAndNumberFormats:
                    // A values paste copies the computed results, so the source is recalculated
                    // first unless calculation is manual.
                    if (this.GetWorkbookData().CalculationMode() != SpreadsheetGear.Calculation.Manual)
                        this.UpdateCalculation(false);
                    break;
            }
            CalcRequest request = CalcRequest.Values;
            // Every BeginEdit call is paired with an EndEdit call in finally, even when pasting
            // throws.
            this.worksheet.parentWorkbook.BeginEdit();
            try {
                // preparing starts true for the ApplyRangeAttributes pass and is cleared after one
                // full pass over the areas. The loop ends after the second pass.
                bool preparing = true;
                while (true) {
                    int count = target.GetAreaCount();
                    for (int index = 0; index < count; ++index) {
                        CellRange targetRange = target.GetArea(index);
                        bool skipped;
                        // Areas that AlignToMergeGrid marks as skipped are left out of both passes. The
                        // changed flag is reported after the area is written.
                        bool changed = this.AlignToMergeGrid(ref targetRange, transpose, out skipped);
                        if (skipped)
                            continue;
                        if (preparing) {
                            // Areas are re-read and re-aligned in each pass, so both passes see
                            // the same targetRange for an area.
                            target.GetWorksheet().ApplyRangeAttributes(true, pasteOperation != SpreadsheetGear.PasteOperation.None, true, true, targetRange.Top(), targetRange.FirstColumn(), targetRange.Bottom(), targetRange.LastColumn());
                            continue;
                        }
                        switch (pasteType) {
                            case SpreadsheetGear.PasteType.All:
                            case SpreadsheetGear.PasteType.AllExceptBorders:
                                target.worksheet.PasteRangeFrom(this.worksheet, this.struct96_0.Top(), this.struct96_0.FirstColumn(), this.struct96_0.Bottom(), this.struct96_0.LastColumn(), targetRange.Top(), targetRange.FirstColumn(), targetRange.Bottom(), targetRange.LastColumn(), true, false, pasteType == SpreadsheetGear.PasteType.AllExceptBorders, true, true, skipBlanks, transpose, pasteOperation, false, ref request, hasSource, true, true, false, false);
                                break;
                            case SpreadsheetGear.PasteType.ColumnWidths:
                                // Column widths are copied by column span alone. This case
                                // switches the commit to a Size request instead of Values.
                                target.worksheet.ClearRangeLayouts(this.worksheet, this.struct96_0.FirstColumn(), this.struct96_0.LastColumn(), targetRange.FirstColumn(), targetRange.LastColumn());
                                request = CalcRequest.Size;
                                break;
                            case SpreadsheetGear.PasteType.Comments:
                                target.worksheet.PasteRangeFrom(this.worksheet, this.struct96_0.Top(), this.struct96_0.FirstColumn(), this.struct96_0.Bottom(), this.struct96_0.LastColumn(), targetRange.Top(), targetRange.FirstColumn(), targetRange.Bottom(), targetRange.LastColumn(), false, false, false, false, false, skipBlanks, transpose, pasteOperation, false, ref request, hasSource, false, true, false, false);
                                break;
                            case SpreadsheetGear.PasteType.Formats:
                                // A formats paste always uses PasteOperation.None, whatever
                                // operation the caller asked for.
                                target.worksheet.PasteRangeFrom(this.worksheet, this.struct96_0.Top(), this.struct96_0.FirstColumn(), this.struct96_0.Bottom(), this.struct96_0.LastColumn(), targetRange.Top(), targetRange.FirstColumn(), targetRange.Bottom(), targetRange.LastColumn(), true, false, false, false, false, skipBlanks, transpose, SpreadsheetGear.PasteOperation.None, false, ref request, hasSource, false, false, false, false);
                                break;
                            case SpreadsheetGear.PasteType.Formulas:
                                target.worksheet.PasteRangeFrom(this.worksheet, this.struct96_0.Top(), this.struct96_0.FirstColumn(), this.struct96_0.Bottom(), this.struct96_0.LastColumn(), targetRange.Top(), targetRange.FirstColumn(), targetRange.Bottom(), targetRange.LastColumn(), false, false, false, true, true, skipBlanks, transpose, pasteOperation, false, ref request, hasSource, false, false, false, false);
                                break;
                            case SpreadsheetGear.PasteType.FormulasAndNumberFormats:
                                target.worksheet.PasteRangeFrom(this.worksheet, this.struct96_0.Top(), this.struct96_0.FirstColumn(), this.struct96_0.Bottom(), this.struct96_0.LastColumn(), targetRange.Top(), targetRange.FirstColumn(), targetRange.Bottom(), targetRange.LastColumn(), false, true, false, true, true, skipBlanks, transpose, pasteOperation, false, ref request, hasSource, false, false, false, false);
                                break;
                            case SpreadsheetGear.PasteType.Validation:
                                target.worksheet.PasteRangeFrom(this.worksheet, this.struct96_0.Top(), this.struct96_0.FirstColumn(), this.struct96_0.Bottom(), this.struct96_0.LastColumn(), targetRange.Top(), targetRange.FirstColumn(), targetRange.Bottom(), targetRange.LastColumn(), false, false, false, false, false, skipBlanks, transpose, pasteOperation, false, ref request, hasSource, true, false, false, false);
                                break;
                            case SpreadsheetGear.PasteType.Values:
                                target.worksheet.PasteRangeFrom(this.worksheet, this.struct96_0.Top(), this.struct96_0.FirstColumn(), this.struct96_0.Bottom(), this.struct96_0.LastColumn(), targetRange.Top(), targetRange.FirstColumn(), targetRange.Bottom(), targetRange.LastColumn(), false, false, false, false, true, skipBlanks, transpose, pasteOperation, false, ref request, hasSource, false, false, false, false);
                                break;
                            case SpreadsheetGear.PasteType.ValuesAndNumberFormats:
                                target.worksheet.PasteRangeFrom(this.worksheet, this.struct96_0.Top(), this.struct96_0.FirstColumn(), this.struct96_0.Bottom(), this.struct96_0.LastColumn(), targetRange.Top(), targetRange.FirstColumn(), targetRange.Bottom(), targetRange.LastColumn(), false, true, false, false, true, skipBlanks, transpose, pasteOperation, false, ref request, hasSource, false, false, false, false);
                                break;
                        }
                        if (changed)
                            target.worksheet.NotifyStructRange(ref targetRange, false);
                    }
                    // The second time through, preparing is false, so the loop exits here after
                    // writing all areas.
                    if (!preparing)
                        break;
                    preparing = false;
                }
            }
            finally {
                this.worksheet.parentWorkbook.EndEdit();
            }
            // MoveTo runs only when colOnly was given and both ranges return the same workbook
            // data object.
            if (colOnly != null && object.ReferenceEquals(target.GetWorkbookData(), colOnly.GetWorkbookData()))
                target.MoveTo(colOnly);
            target.CommitChange(request);
        }

        /// <summary>
        /// Copies a source rectangle into a target rectangle on this sheet through PasteRangeFrom.
        /// The public Fill methods supply the coordinates; vertical tells whether the source is a
        /// row (true) or a column (false).
        /// </summary>
        internal void FillRange(int sourceTop, int sourceLeft, int sourceBottom, int sourceRight, int targetTop, int targetLeft, int targetBottom, int targetRight, bool vertical) {
            this.CheckSingleArea();
            // The source and the target are each passed to ApplyRangeAttributes, with different
            // flag sets, before BeginEdit.
            this.worksheet.ApplyRangeAttributes(true, false, true, false, sourceTop, sourceLeft, sourceBottom, sourceRight);
            this.worksheet.ApplyRangeAttributes(true, true, true, true, targetTop, targetLeft, targetBottom, targetRight);
            CalcRequest request = CalcRequest.Values;
            this.worksheet.parentWorkbook.BeginEdit();
            try {
                // While IsRecalcPending is set, the target is pasted run by run over the row runs
                // that TryFindNextRowRunForward returns between targetTop and targetBottom. The
                // flag is cleared for the duration and set again in the finally block, even if a
                // paste throws.
                if (this.worksheet.IsRecalcPending) {
                    this.worksheet.IsRecalcPending = false;
                    try {
                        int runStart = 0;
                        // Starting runEnd one row above targetTop makes the first search begin at
                        // targetTop.
                        int runEnd = targetTop - 1;
                        while (runEnd < targetBottom) {
                            if (!this.worksheet.TryFindNextRowRunForward(runEnd + 1, targetBottom, ref runStart, ref runEnd))
                                break;
                            // For a horizontal fill, the source rows follow each run. Example:
                            // target rows 2-9 with runs 2-4 and 7-9 give two pastes, source rows
                            // 2-4 into rows 2-4 and 7-9 into 7-9. A vertical fill keeps its single
                            // source row for every run.
                            if (!vertical) {
                                sourceTop = runStart;
                                sourceBottom = runEnd;
                            }
                            this.worksheet.PasteRangeFrom(this.worksheet, sourceTop, sourceLeft, sourceBottom, sourceRight, runStart, targetLeft, runEnd, targetRight, true, false, false, true, true, false, false, SpreadsheetGear.PasteOperation.None, false, ref request, false, true, false, false, false);
                        }
                    }
                    finally {
                        this.worksheet.IsRecalcPending = true;
                    }
                }
                else {
                    // Without a pending recalc, one paste covers the whole target rectangle.
                    this.worksheet.PasteRangeFrom(this.worksheet, sourceTop, sourceLeft, sourceBottom, sourceRight, targetTop, targetLeft, targetBottom, targetRight, true, false, false, true, true, false, false, SpreadsheetGear.PasteOperation.None, false, ref request, false, true, false, false, false);
                }
            }
            finally {
                this.worksheet.parentWorkbook.EndEdit();
            }
            this.CommitChange(request);
        }

        /// <summary>
        /// Identical to FillDown, including the single-row widening and the top-row no-op.
        /// </summary>
        public void CopyDown() {
            this.FillDown();
        }
    }
}
