/*
 * Fills a target range from a source range one column or row at a time, recognising numeric
 * trends, dates, numbered text and custom-list entries. For each line, SeriesFiller.Run walks the
 * source cells in fill order and feeds each one to FillSeries2.Extend, which either absorbs the
 * cell into the current segment or finishes that segment and starts a new one. Finish turns each
 * segment's gathered values into a seed and a step, or demotes the segment to a plain copy
 * (Linear) or to Custom, which stops the fill. Run then cycles through the segments, calling
 * Advance on each to write its share of the target until the far end is reached or a segment
 * refuses. Numbered and list text is built in the workbook context's shared scratchBuffer, which
 * each use overwrites.
 */
using System;
using System.Collections.Generic;
using SpreadsheetGear;

#pragma warning disable 1591 // Missing XML comment

internal partial class Worksheet2
{
    private partial struct SeriesFiller
    {
        /// <summary>
        /// For each column (the first two cases) or row (the last two), this splits the cells of
        /// sourceRange into segments and finishes them. It then writes the line by taking the
        /// segments in turn until it reaches the far end of targetRange.
        /// </summary>
        internal void Run()
        {
            // These two cursors are reused by every TryGetRun call below; each call refills them
            // for the cell being read, and Extend and ParseSource read them and may move them.
            RunStore.RunFilter _valueInfo = default(RunStore.RunFilter);
            RunStore.RunCursor _valueAndFormula = default(RunStore.RunCursor);
            // SeriesSteps holds the segments of the line being processed; it is cleared at the
            // start of each column or row, so it only ever reflects one line.
            SeriesSteps = new List<FillSeries2>();
            // Any other direction leaves the sheet untouched.
            switch (direction)
            {
                default:
                    break;

                case FillDirection.FillDown:
                    // Each source column is a separate line: its segments are built and its target
                    // is written before the next column starts.
                    for (int s = sourceRange.FirstColumn(); s <= sourceRange.LastColumn(); s++)
                    {
                        // Each line starts with one empty segment; its first Extend call adopts
                        // the top source cell.
                        SeriesSteps.Clear();
                        FillSeries2 ads = new FillSeries2();
                        SeriesSteps.Add(ads);
                        ads.Initialize(this, s, true, true);

                        RunStore cells = Sheet.GetColumnRuns(s);
                        for (int r = sourceRange.Top(); r <= sourceRange.Bottom(); r++)
                        {
                            // TryGetRun loads the cursors for row r; Extend then returns either
                            // the same segment or a fresh one that already holds this cell, and
                            // only a fresh one is added to the list.
                            cells.TryGetRun(r, ref _valueAndFormula, ref _valueInfo);
                            FillSeries2 newads = ads.Extend(r, cells, ref _valueAndFormula, ref _valueInfo, Sheet.GetCellAt(r, s).NumberFormat());
                            if (newads != ads)
                                SeriesSteps.Add(ads = newads);
                        }
                        // Extend finishes every segment it leaves behind, so only the last one is
                        // finished here. The flag tells Finish whether the whole line formed one
                        // segment, which decides whether a lone AutoFill cell is copied.
                        ads.Finish(SeriesSteps.Count == 1);

                        // With a trend, writing starts at the first cell of sourceRange, so the
                        // source cells are rewritten as well.
                        for (int d = 0, r = TrendEnabled ? sourceRange.Top() : targetRange.Top(); r <= targetRange.Bottom(); )
                        {
                            // Segments are used round robin: with segment A of two cells, segment
                            // B of one and seven target rows, A writes two, B one, A two, B one,
                            // then A the last one.
                            FillSeries2 dataSeries = SeriesSteps[d];
                            if (++d == SeriesSteps.Count)
                                d = 0;
                            // Advance moves r past the cells it wrote; false (a Custom segment, or
                            // a value beyond Limit) ends this column and leaves the rest of its
                            // target as it was.
                            if (!dataSeries.Advance(ref r, targetRange.Bottom(), SeriesSteps.Count))
                                break;
                        }
                    }
                    break;

                case FillDirection.FillUp:
                    // Mirror of FillDown: source rows are read bottom to top and the target is
                    // written upward, ending at targetRange.Top().
                    for (int s = sourceRange.FirstColumn(); s <= sourceRange.LastColumn(); s++)
                    {
                        SeriesSteps.Clear();
                        FillSeries2 ads = new FillSeries2();
                        SeriesSteps.Add(ads);
                        ads.Initialize(this, s, true, false);

                        RunStore cells = Sheet.GetColumnRuns(s);
                        for (int r = sourceRange.Bottom(); r >= sourceRange.Top(); r--)
                        {
                            cells.TryGetRun(r, ref _valueAndFormula, ref _valueInfo);
                            FillSeries2 newads = ads.Extend(r, cells, ref _valueAndFormula, ref _valueInfo, Sheet.GetCellAt(r, s).NumberFormat());
                            if (newads != ads)
                                SeriesSteps.Add(ads = newads);
                        }
                        ads.Finish(SeriesSteps.Count == 1);

                        // Without a trend writing starts at the bottom of targetRange; with one,
                        // at the bottom of sourceRange, so the source is rewritten too.
                        for (int d = 0, r = TrendEnabled ? sourceRange.Bottom() : targetRange.Bottom(); r >= targetRange.Top(); )
                        {
                            FillSeries2 dataSeries = SeriesSteps[d];
                            if (++d == SeriesSteps.Count)
                                d = 0;
                            if (!dataSeries.Advance(ref r, targetRange.Top(), SeriesSteps.Count))
                                break;
                        }
                    }
                    break;

                case FillDirection.FillLeft:
                    // For horizontal fills each row is one line; the row is passed to Initialize
                    // as the fixed index, and Extend receives column numbers.
                    for (int r = sourceRange.Top(); r <= sourceRange.Bottom(); r++)
                    {
                        SeriesSteps.Clear();
                        FillSeries2 ads = new FillSeries2();
                        SeriesSteps.Add(ads);
                        ads.Initialize(this, r, false, false);

                        for (int s = sourceRange.LastColumn(); s >= sourceRange.FirstColumn(); s--)
                        {
                            // Runs are stored per column, so a horizontal fill fetches a column's
                            // runs for every source cell it reads.
                            RunStore cells = Sheet.GetColumnRuns(s);
                            cells.TryGetRun(r, ref _valueAndFormula, ref _valueInfo);
                            FillSeries2 newads = ads.Extend(s, cells, ref _valueAndFormula, ref _valueInfo, Sheet.GetCellAt(r, s).NumberFormat());
                            if (newads != ads)
                                SeriesSteps.Add(ads = newads);
                        }
                        ads.Finish(SeriesSteps.Count == 1);

                        for (int d = 0, s = TrendEnabled ? sourceRange.LastColumn() : targetRange.LastColumn(); s >= targetRange.FirstColumn(); )
                        {
                            FillSeries2 dataSeries = SeriesSteps[d];
                            if (++d == SeriesSteps.Count)
                                d = 0;
                            if (!dataSeries.Advance(ref s, targetRange.FirstColumn(), SeriesSteps.Count))
                                break;
                        }
                    }
                    break;

                case FillDirection.FillRight:
                    for (int r = sourceRange.Top(); r <= sourceRange.Bottom(); r++)
                    {
                        SeriesSteps.Clear();
                        FillSeries2 ads = new FillSeries2();
                        SeriesSteps.Add(ads);
                        ads.Initialize(this, r, false, true);

                        for (int s = sourceRange.FirstColumn(); s <= sourceRange.LastColumn(); s++)
                        {
                            RunStore cells = Sheet.GetColumnRuns(s);
                            cells.TryGetRun(r, ref _valueAndFormula, ref _valueInfo);
                            FillSeries2 newads = ads.Extend(s, cells, ref _valueAndFormula, ref _valueInfo, Sheet.GetCellAt(r, s).NumberFormat());
                            if (newads != ads)
                                SeriesSteps.Add(ads = newads);
                        }
                        ads.Finish(SeriesSteps.Count == 1);

                        for (int d = 0, s = TrendEnabled ? sourceRange.FirstColumn() : targetRange.FirstColumn(); s <= targetRange.LastColumn(); )
                        {
                            FillSeries2 dataSeries = SeriesSteps[d];
                            if (++d == SeriesSteps.Count)
                                d = 0;
                            if (!dataSeries.Advance(ref s, targetRange.LastColumn(), SeriesSteps.Count))
                                break;
                        }
                    }
                    break;
            }
        }

        private partial class FillSeries2
        {
            /// <summary>
            /// Bit groups of SectionKind that AreCompatible tests together.
            /// </summary>
            private const NumberFormat2.SectionKind DateTimeMask = (NumberFormat2.SectionKind)384;
            private const NumberFormat2.SectionKind ScaleMask = (NumberFormat2.SectionKind)64;

            /// <summary>
            /// SeriesFiller is a struct, so this field holds its own copy of the filler's settings
            /// as they were when Initialize ran.
            /// </summary>
            private SeriesFiller _autoFill;
            private SeriesKind _kind;
            /// <summary>
            /// For each entry of seriesValues, the 1-based position within the segment of the cell
            /// it came from; blank cells absorbed in between leave gaps, so cells 5, blank, 9 give
            /// positions 1 and 3.
            /// </summary>
            private List<int> stepIndices;
            private List<double> seriesValues;
            /// <summary>
            /// Number format of the segment's first cell; later cells must be compatible with it
            /// unless a trend is on.
            /// </summary>
            private NumberFormat2 sourceCell;
            private DateHelper _dateTime;
            /// <summary>
            /// Time-of-day fraction of the seed, rounded to whole seconds, kept for month and year
            /// steps.
            /// </summary>
            private double baseOffset;
            /// <summary>
            /// Week number and day within the week of the shifted seed, for weekday series.
            /// </summary>
            private int startOffset;
            private int dayOffset;
            private const double serialEpochOffset = 7.000005e+06;
            private bool endOfMonth;
            /// <summary>
            /// _checkSource makes Advance clear a target cell whose cycled source cell has no
            /// content; _countBlanks makes it also advance stepCount for that cell.
            /// </summary>
            private bool _checkSource;
            private bool _countBlanks;
            private double seedValue;
            private double stepValue;
            private double growthFactor;
            private int stepCount;
            /// <summary>
            /// For numbered text: the length of the text before the number, the digit count to pad
            /// to, the last number written and the step between numbers.
            /// </summary>
            private int _prefixLength;
            private int _digitCount;
            private long _number;
            private int _numberStep;
            /// <summary>
            /// Position in textList of the last entry used and the distance to move per cell,
            /// wrapping around the list.
            /// </summary>
            private int _listIndex;
            private int _listStep;
            private CaseMode _caseMode;
            private List<string> textList;
            /// <summary>
            /// _vertical is true for column lines; _forward is true for fills toward higher row or
            /// column numbers.
            /// </summary>
            private bool _vertical;
            private bool _forward;
            /// <summary>
            /// index is the fixed column (vertical) or row (horizontal) of the line; startIndex and
            /// count give the segment's span along it, startIndex being the lowest index once
            /// Finish has run.
            /// </summary>
            private int index;
            private int startIndex;
            private int count;

            private Worksheet2 Owner { get { return _autoFill.Sheet; } }
            /// <summary>
            /// Highest index of the segment; for backward segments it is meaningful only after
            /// Finish has moved startIndex.
            /// </summary>
            private int LastIndex { get { return startIndex + count - 1; } }

            /// <summary>
            /// isAllAreColumns selects vertical lines and inc a forward fill; count stays 0, so the
            /// next Extend treats its cell as the segment's first.
            /// </summary>
            internal void Initialize(SeriesFiller autoFill, int index, bool isAllAreColumns, bool inc)
            {
                _autoFill = autoFill;
                this.index = index;
                _vertical = isAllAreColumns;
                _forward = inc;
            }

            /// <summary>
            /// Two first-section kinds match when they are equal, or when one has the Literal flag
            /// and the other the Number flag. If neither has Literal and either touches
            /// DateTimeMask, both must agree on having a Decimal or Time flag; otherwise, if either
            /// touches ScaleMask, both must carry the same ScaleMask bits. A Literal kind paired
            /// with a kind without Number never matches.
            /// </summary>
            private bool AreCompatible(NumberFormat2 a1, NumberFormat2 a2)
            {
                NumberFormat2.SectionKind t1 = a1.FirstKind();
                NumberFormat2.SectionKind t2 = a2.FirstKind();
                if (t1 == t2)
                    return true;
                if ((t1 & NumberFormat2.SectionKind.Literal) != 0)
                {
                    if ((t2 & NumberFormat2.SectionKind.Number) != 0)
                        return true;
                }
                else if ((t2 & NumberFormat2.SectionKind.Literal) != 0)
                {
                    if ((t1 & NumberFormat2.SectionKind.Number) != 0)
                        return true;
                }
                else
                {
                    if (((t1 | t2) & DateTimeMask) != 0)
                        return (t1 & (NumberFormat2.SectionKind.Decimal | NumberFormat2.SectionKind.Time)) != 0 == ((t2 & (NumberFormat2.SectionKind.Decimal | NumberFormat2.SectionKind.Time)) != 0);
                    if (((t1 | t2) & ScaleMask) != 0)
                        return (t1 & ScaleMask) == (t2 & ScaleMask);
                }
                return false;
            }

            /// <summary>
            /// Returns this when the cell joins the segment, or a new segment seeded with the cell
            /// when it does not; the caller adds a returned new segment to its list.
            /// </summary>
            internal FillSeries2 Extend(int index, RunStore cells, ref RunStore.RunCursor valueAndFormula, ref RunStore.RunFilter valueInfo, NumberFormat2 tempCellFormat)
            {
                bool trend = _autoFill.TrendEnabled;
                // First cell: it fixes the segment's start, format and kind. A number step of +1
                // forward or -1 backward is assumed until a second cell gives the real step.
                if (count == 0)
                {
                    startIndex = index;
                    count = 1;
                    sourceCell = tempCellFormat;
                    _numberStep = _forward ? 1 : -1;
                    // ParseSource leaves the first cell's text (prefix, suffix or list entry) in
                    // struct98_0 for later comparison and writing.
                    _kind = ParseSource(cells, ref valueAndFormula, ref valueInfo, ref struct98_0, out _prefixLength, out _digitCount, out _number, out textList, out _listIndex);
                    // Numeric cells record their value. With a trend, any other first cell is
                    // still treated as numeric but adds no value, so Finish turns the segment
                    // Custom if no numeric cell follows.
                    if (_kind == SeriesKind.Geometric)
                        AddValue(valueInfo.GetNumber());
                    else if (trend)
                        _kind = SeriesKind.Geometric;
                    else if (_kind == SeriesKind.Quarterly)
                    {
                        _listStep = _numberStep;
                        ClassifyCase(ref struct98_0);
                    }
                    return this;
                }
                // With a trend, formats are not compared. Later cells are parsed into the shared
                // scratchBuffer so that struct98_0 keeps the first cell's text.
                if (AreCompatible(tempCellFormat, sourceCell) | trend)
                {
                    int prefixLength, digitCount;
                    long number;
                    List<string> list;
                    int listIndex;
                    WorkbookContext workbookSet = Owner.workbookSet;
                    SeriesKind kind = ParseSource(cells, ref valueAndFormula, ref valueInfo, ref workbookSet.scratchBuffer, out prefixLength, out digitCount, out number, out list, out listIndex);
                    if (kind == _kind)
                    {
                        switch (kind)
                        {
                            case SeriesKind.Geometric:
                                count++;
                                AddValue(valueInfo.GetNumber());
                                return this;
                            // Numbered text joins only with identical surrounding text and the
                            // same prefix length. The second cell sets the step, e.g. 'Item 3'
                            // then 'Item 5' gives 2; a later number off that pattern still joins
                            // but turns the segment into a plain copy.
                            default:
                                if (workbookSet.scratchBuffer.ContentEquals(ref struct98_0) && prefixLength == _prefixLength)
                                {
                                    count++;
                                    if (count == 2)
                                        _numberStep = (int)(number - _number);
                                    if (number == _number + _numberStep)
                                    {
                                        _number = number;
                                        return this;
                                    }
                                    _kind = SeriesKind.Linear;
                                    return this;
                                }
                                break;
                            // List entries must come from the same list object. The second cell
                            // fixes a forward step modulo the list size: in a list of 4, index 3
                            // then 1 gives 4 - (3 - 1) = 2, while a repeated entry makes the
                            // segment a copy. From the third cell on, each must sit exactly one
                            // step further or the segment becomes Linear.
                            case SeriesKind.Quarterly:
                                if (textList == list)
                                {
                                    count++;
                                    if (count == 2)
                                    {
                                        if (_listIndex == listIndex)
                                        {
                                            _kind = SeriesKind.Linear;
                                            return this;
                                        }
                                        if (_listIndex < listIndex)
                                            _listStep = listIndex - _listIndex;
                                        else
                                            _listStep = list.Count - (_listIndex - listIndex);
                                    }
                                    if ((_listIndex + _listStep) % list.Count == listIndex)
                                    {
                                        _listIndex = listIndex;
                                        // Backward fills re-read the casing from each newly
                                        // accepted cell, so the last one accepted decides it.
                                        if (!_forward)
                                            ClassifyCase(ref workbookSet.scratchBuffer);
                                        return this;
                                    }
                                    _kind = SeriesKind.Linear;
                                    return this;
                                }
                                break;
                            // Copied cells and Custom cells simply lengthen the segment.
                            case SeriesKind.Linear:
                            case SeriesKind.Custom:
                                count++;
                                return this;
                        }
                    }
                    else
                    {
                        // Numbered text following a Linear segment whose stored text or digit
                        // count is non-empty stays in that segment.
                        if (kind == SeriesKind.Yearly && _kind == SeriesKind.Linear && struct98_0.Length() + _digitCount != 0)
                        {
                            count++;
                            return this;
                        }
                        // Blank cells inside a numeric segment are absorbed without a value, which
                        // leaves a gap in stepIndices.
                        if (_kind == SeriesKind.Geometric && valueInfo.IsBlank())
                        {
                            count++;
                            return this;
                        }
                        // With a trend every cell joins a numeric segment, whatever its kind.
                        if (_kind == SeriesKind.Geometric & trend)
                        {
                            count++;
                            return this;
                        }
                    }
                }
                // The cell starts a new segment: this one is finished now, and the new one takes
                // the cell through the count == 0 path, which returns the new segment itself.
                Finish(false);
                FillSeries2 d = new FillSeries2();
                d.Initialize(_autoFill, this.index, _vertical, _forward);
                d.Extend(index, cells, ref valueAndFormula, ref valueInfo, tempCellFormat);
                return d;
            }

            /// <summary>
            /// Sets _caseMode from the entry's letters: all upper case gives Down (Advance
            /// uppercases whole entries), an upper-case first character gives Nearest (capitalise
            /// the first character), anything else gives Up (lower-case the first character). An
            /// empty text counts as all upper case.
            /// </summary>
            private void ClassifyCase(ref CharBuffer text)
            {
                bool firstUpper = false;
                int upperCount = 0;
                int length = text.Length();
                CalculationSettings locale = Owner.workbookSet.method_79();
                for (int i = 0; i < length; i++)
                {
                    if (locale.IsUpper(text.CharAt(i)))
                    {
                        upperCount++;
                        if (i == 0)
                            firstUpper = true;
                    }
                }
                if (upperCount == length)
                {
                    _caseMode = CaseMode.Down;
                    return;
                }
                if (firstUpper)
                {
                    _caseMode = CaseMode.Nearest;
                    return;
                }
                _caseMode = CaseMode.Up;
            }

            /// <summary>
            /// Writes this segment's share of the target from position toward end and moves
            /// position past the last cell written. Returns false for a Custom segment or when a
            /// computed value passes Limit, which makes Run stop the line.
            /// </summary>
            internal bool Advance(ref int position, int end, int seriesCount)
            {
                if (_kind == SeriesKind.Custom)
                    return false;
                int step;
                // Unless this is the line's only segment and a plain copy, the span is cut to
                // count cells: position 10, end 20 and count 3 give end 12.
                if (_forward)
                {
                    step = 1;
                    if (end - position + 1 > count && (seriesCount > 1 || _kind != SeriesKind.Linear))
                        end = position + count - 1;
                }
                else
                {
                    step = -1;
                    if (position - end + 1 > count)
                    {
                        if (seriesCount > 1 || _kind != SeriesKind.Linear)
                            end = position - count + 1;
                    }
                }
                // Plain copies paste the segment's cells onto the span in one call rather than
                // cell by cell.
                if (_kind == SeriesKind.Linear)
                {
                    CellRange source, target;
                    if (_vertical)
                    {
                        source = new CellRange(startIndex, index, LastIndex, index);
                        if (_forward)
                            target = new CellRange(position, index, end, index);
                        else
                        {
                            target = new CellRange(end, index, position, index);
                            // A backward target shorter than the segment keeps only the segment's
                            // last cells: rows 5 to 8 onto three rows use rows 6 to 8.
                            if (target.RowCount() < source.RowCount())
                                source.Top(source.Bottom() - target.RowCount() + 1);
                        }
                    }
                    else
                    {
                        source = new CellRange(index, startIndex, index, LastIndex);
                        if (_forward)
                            target = new CellRange(index, position, index, end);
                        else
                        {
                            target = new CellRange(index, end, index, position);
                            if (target.ColumnCount() < source.ColumnCount())
                                source.FirstColumn(source.LastColumn() - target.ColumnCount() + 1);
                        }
                    }
                    CalcRequest request = CalcRequest.None;
                    Owner.PasteRangeFrom(Owner, source.Top(), source.FirstColumn(), source.Bottom(), source.LastColumn(), target.Top(), target.FirstColumn(), target.Bottom(), target.LastColumn(), true, false, false, true, true, false, false, PasteOperation.None, false, ref request, false, false, false, false, false);
                    position = end + step;
                    return true;
                }
                // Source cells are cycled in fill order, starting at the segment's near end; the
                // first one is remembered for SetStyleAt.
                int sourceRow = _forward ? startIndex : LastIndex;
                int sourceColumn = index;
                if (!_vertical)
                {
                    sourceColumn = sourceRow;
                    sourceRow = index;
                }
                int firstRow = sourceRow;
                int firstColumn = sourceColumn;
                // Cells are written one at a time until position passes end; end itself is
                // written.
                while (_forward ? position <= end : position >= end)
                {
                    int row = position;
                    int column = index;
                    if (!_vertical)
                    {
                        row = index;
                        column = position;
                    }
                    WorkbookContext workbookSet = Owner.workbookSet;
                    switch (_kind)
                    {
                        case SeriesKind.Geometric:
                        case SeriesKind.Monthly:
                        case SeriesKind.Weekdays:
                            // Where the cycled source cell is empty and _checkSource is set, the
                            // target is cleared instead, and with _countBlanks stepCount still
                            // moves on.
                            if (_checkSource && !Owner.HasContent(sourceRow, sourceColumn))
                            {
                                if (_countBlanks)
                                    stepCount++;
                                Owner.ClearCellRange(row, column, row, column, false);
                            }
                            else
                            {
                                double _value = ComputeValue();
                                // Non-finite values become a #NUM! error; a finite value beyond
                                // Limit in the step's direction stops the whole line before it is
                                // written.
                                if (!MathHelper.IsFinite(ref _value))
                                    Owner.SetCellError(row, column, ValueError.Num);
                                else
                                {
                                    if (stepValue >= 0 ? _value > _autoFill.Limit : _value < _autoFill.Limit)
                                        return false;
                                    Owner.SetCellNumber(row, column, _value, true);
                                }
                            }
                            break;

                        case SeriesKind.Yearly:
                        default:
                            // Numbered text is rebuilt as the prefix of struct98_0, the next
                            // number, zero padding, then the rest of struct98_0.
                            workbookSet.scratchBuffer.AssignRange(ref struct98_0, 0, _prefixLength);
                            // Increasing numbers stop changing rather than overflow long.
                            // Decreasing numbers bounce at zero: from 2 with step -1 the output is
                            // 1, 0, then -1 flips the step to +1 and becomes 1, giving 1, 2 and so
                            // on.
                            if (_numberStep > 0)
                            {
                                if (_number <= long.MaxValue - _numberStep)
                                    _number += _numberStep;
                            }
                            else
                            {
                                _number += _numberStep;
                                if (_number < 0L)
                                {
                                    _numberStep = Math.Abs(_numberStep);
                                    _number += _numberStep * 2;
                                }
                            }
                            workbookSet.scratchBuffer.AppendLong(_number);
                            // Zeros go between prefix and number to reach _digitCount digits:
                            // prefix 'Item ' (5 characters), digit count 3 and number 7 give
                            // length 6, padding 3 - 1 = 2, so 'Item 007'.
                            int padding = _digitCount - (workbookSet.scratchBuffer.Length() - _prefixLength);
                            if (padding > 0)
                                workbookSet.scratchBuffer.InsertRepeated(_prefixLength, '0', padding);
                            workbookSet.scratchBuffer.Append(ref struct98_0, _prefixLength, struct98_0.Length() - _prefixLength);
                            Owner.SetTextInternal(row, column, ref workbookSet.scratchBuffer);
                            // Locking follows the cycled source cell, but is only ever turned on
                            // here.
                            if (Owner.GetCellAt(sourceRow, sourceColumn).Locked())
                                Owner.SetLocked(row, column, true);
                            break;

                        case SeriesKind.Quarterly:
                            // The modulo is negative after a backward step past the start, hence
                            // the loop: index 0, step -1 in a list of 7 gives -1, then 6.
                            _listIndex = (_listIndex + _listStep) % textList.Count;
                            while (_listIndex < 0)
                                _listIndex += textList.Count;
                            string entry = textList[_listIndex];
                            workbookSet.scratchBuffer.AssignText(entry);
                            char first = workbookSet.scratchBuffer.CharAt(0);
                            CalculationSettings locale = workbookSet.method_79();
                            bool isUpper = locale.IsUpper(first);
                            // Each entry's case is adjusted according to the mode ClassifyCase
                            // chose.
                            switch (_caseMode)
                            {
                                case CaseMode.Nearest:
                                    if (!isUpper)
                                        workbookSet.scratchBuffer.SetCharAt(0, locale.ToUpper(first));
                                    break;
                                case CaseMode.Up:
                                    if (isUpper)
                                        workbookSet.scratchBuffer.SetCharAt(0, locale.ToLower(first));
                                    break;
                                case CaseMode.Down:
                                    workbookSet.scratchBuffer.ToUpper(locale);
                                    break;
                            }
                            Owner.SetTextInternal(row, column, ref workbookSet.scratchBuffer);
                            break;
                    }
                    // SeriesType 0 copies the full style of the cycled source cell; other types
                    // apply the first source cell's style together with the segment's first
                    // format.
                    if (_autoFill.SeriesType == 0)
                        Owner.SetCellStyle(row, column, Owner.GetCellAt(sourceRow, sourceColumn));
                    else
                        Owner.SetStyleAt(row, column, Owner.GetCellAt(firstRow, firstColumn), sourceCell);
                    // Move to the next source cell, wrapping from one end of the segment to the
                    // other so the source pattern repeats.
                    if (_vertical)
                    {
                        if (_forward)
                        {
                            if (++sourceRow > LastIndex)
                                sourceRow = startIndex;
                        }
                        else if (--sourceRow < startIndex)
                            sourceRow = LastIndex;
                    }
                    else if (_forward)
                    {
                        if (++sourceColumn > LastIndex)
                            sourceColumn = startIndex;
                    }
                    else if (--sourceColumn < startIndex)
                        sourceColumn = LastIndex;
                    position += step;
                }
                return true;
            }

            /// <summary>
            /// Turns the collected values into the seed, step and step count the writing code uses,
            /// or changes the kind. single is true when the segment is its line's only one.
            /// </summary>
            internal void Finish(bool single)
            {
                // Backward segments grow toward lower indices from startIndex; this moves
                // startIndex to the lowest one, e.g. start 10 with count 3 becomes 8, so
                // startIndex to LastIndex ascends.
                if (!_forward)
                    startIndex = startIndex - count + 1;
                if (_kind == SeriesKind.Geometric)
                {
                    // A numeric segment with no value (a trend segment of non-numeric cells)
                    // becomes Custom, which stops writing.
                    if (seriesValues == null)
                    {
                        _kind = SeriesKind.Custom;
                        return;
                    }
                    seedValue = seriesValues[0];
                    stepValue = _autoFill.Step;
                    stepCount = seriesValues.Count;
                    // With one value the step comes from the filler's Step setting, and most
                    // branches back the seed off by one step.
                    if (stepCount == 1)
                    {
                        // The seed is lowered by one per cell before the value's position: a value
                        // found at position 3 loses 2.
                        if (stepIndices != null && _autoFill.SeriesType == DataSeriesType.DataSeriesLinear)
                            seedValue -= stepIndices[0] - 1;
                        switch (_autoFill.SeriesType)
                        {
                            case DataSeriesType.Chronological:
                                _dateTime.SetSerial(seedValue, Owner.parentWorkbook.Date1904);
                                switch (_autoFill.SeriesDate)
                                {
                                    case DataSeriesDate.Day:
                                        seedValue -= stepValue;
                                        break;

                                    case DataSeriesDate.Month:
                                        _kind = SeriesKind.Monthly;
                                        // baseOffset keeps the time of day rounded to whole
                                        // seconds: a fraction of 0.25 is 21600 seconds, giving
                                        // 0.25 back. The seed becomes a month index so steps count
                                        // months.
                                        baseOffset = Math.Round((seedValue - Math.Floor(seedValue)) * 24 * 60 * 60) / (24 * 60 * 60);
                                        seedValue = ToMonthIndex(ref _dateTime) - stepValue;
                                        break;

                                    case DataSeriesDate.Weekday:
                                        // Only seeds in [0, 1) or valid serials get a weekday
                                        // series. The seed is shifted by serialEpochOffset and
                                        // split into whole weeks and a day within the week; a day
                                        // above 4 moves to day 4 of the same week when stepping
                                        // up, or to day 0 of the next week when stepping down.
                                        if (seedValue >= 0 && seedValue < 1 || DateHelper.IsValidSerial(seedValue, Owner.parentWorkbook.Date1904))
                                        {
                                            seedValue += serialEpochOffset;
                                            _kind = SeriesKind.Weekdays;
                                            startOffset = (int)(seedValue / 7);
                                            dayOffset = (int)seedValue % 7;
                                            if (dayOffset > 4)
                                            {
                                                if (stepValue >= 0)
                                                    dayOffset = 4;
                                                else
                                                {
                                                    dayOffset = 0;
                                                    startOffset++;
                                                }
                                            }
                                            stepCount = 0;
                                            break;
                                        }
                                        seedValue -= stepValue;
                                        break;

                                    case DataSeriesDate.Year:
                                        _kind = SeriesKind.Monthly;
                                        baseOffset = Math.Round((seedValue - Math.Floor(seedValue)) * 24 * 60 * 60) / (24 * 60 * 60);
                                        // Years are handled as months with twelve times the step.
                                        stepValue *= 12;
                                        seedValue = ToMonthIndex(ref _dateTime) - stepValue;
                                        break;
                                }
                                break;

                            case DataSeriesType.AutoFill:
                                // For formats starting with a number or literal whose first
                                // section has a time, the step becomes one hour (1/24 of a day) in
                                // the fill direction. For other formats, several cells with
                                // SeriesType 0 turn on blank checking, and a lone cell that is its
                                // line's only segment is copied.
                                if (sourceCell.StartsWithNumberOrLiteral())
                                {
                                    if (sourceCell.FirstHasTime())
                                        stepValue = _forward ? 0.041666666666666664 : -0.041666666666666664;
                                }
                                else if (count > 1 && _autoFill.SeriesType == 0)
                                    _checkSource = true;
                                else if (single)
                                    _kind = SeriesKind.Linear;
                                seedValue -= stepValue;
                                break;

                            default:
                                seedValue -= stepValue;
                                break;
                        }
                    }
                    else
                    {
                        // Several values: outside trend mode, with number or literal formats, they
                        // are first tested as dates. They may step by the same number of months on
                        // the same day of month, or on the last day of each month (Jan 31, Feb 28,
                        // Mar 31); once a gap breaks that, it and every later gap must equal the
                        // first serial gap, or the segment becomes a plain copy. A month pattern
                        // turns the values into month indices and the kind into Monthly.
                        if (!_autoFill.TrendEnabled && sourceCell.StartsWithNumberOrLiteral())
                        {
                            bool date1904 = Owner.parentWorkbook.Date1904;
                            _dateTime.SetSerial(seriesValues[0], date1904);
                            DateHelper dateTimeNext = default(DateHelper);
                            dateTimeNext.SetSerial(seriesValues[1], date1904);
                            int monthStep = 0;
                            int dayDelta = dateTimeNext.Day() - _dateTime.Day();
                            endOfMonth = dateTimeNext.IsLastDayOfMonth() && _dateTime.IsLastDayOfMonth();
                            if (endOfMonth)
                                dayDelta = 0;
                            double delta = dateTimeNext.GetSerial() - _dateTime.GetSerial();
                            if (dayDelta == 0)
                                monthStep = ToMonthIndex(ref dateTimeNext) - ToMonthIndex(ref _dateTime);
                            for (int d1 = 2; d1 < seriesValues.Count; d1++)
                            {
                                int previousMonth = ToMonthIndex(ref dateTimeNext);
                                int previousDay = dateTimeNext.Day();
                                double previousSerial = dateTimeNext.GetSerial();
                                dateTimeNext.SetSerial(seriesValues[d1], date1904);
                                if (monthStep != 0)
                                {
                                    if ((dateTimeNext.Day() == previousDay || endOfMonth && dateTimeNext.IsLastDayOfMonth()) && ToMonthIndex(ref dateTimeNext) - previousMonth == monthStep)
                                        continue;
                                    monthStep = 0;
                                }
                                if (dateTimeNext.GetSerial() - previousSerial != delta)
                                {
                                    _kind = SeriesKind.Linear;
                                    return;
                                }
                            }
                            if (monthStep != 0)
                            {
                                for (int d1 = 0; d1 < seriesValues.Count; d1++)
                                {
                                    dateTimeNext.SetSerial(seriesValues[d1], date1904);
                                    seriesValues[d1] = ToMonthIndex(ref dateTimeNext);
                                }
                                _kind = SeriesKind.Monthly;
                            }
                        }
                        // Growth fits a line to the logarithms, so the fitted slope and intercept
                        // become a ratio and a start after Math.Exp.
                        if (_autoFill.SeriesType == DataSeriesType.Growth)
                        {
                            for (int d1 = 0; d1 < seriesValues.Count; d1++)
                                seriesValues[d1] = Math.Log(seriesValues[d1]);
                        }
                        // Least-squares fit of seriesValues against stepIndices; stepValue
                        // receives the slope and seedValue the intercept, as the residuals below
                        // use them.
                        MathHelper.LinearFit(stepIndices, seriesValues, out stepValue, out seedValue);
                        if (_autoFill.SeriesType == DataSeriesType.Growth)
                        {
                            stepValue = Math.Exp(stepValue);
                            seedValue = Math.Exp(seedValue) * stepValue - stepValue;
                        }
                        else if (_autoFill.SeriesType == 0 && count != stepIndices.Count)
                        {
                            // With SeriesType 0 and blanks inside the segment, a second fit uses
                            // positions 1, 2, 3 and so on without gaps. Each value votes for the
                            // fit nearer to it, and ties vote for any fit whose slope and
                            // intercept are both whole. Values 2 and 4 at positions 1 and 3 fit
                            // exactly both ways (1 + x and 2x), so the tie keeps the gapped fit.
                            List<int> ii = new List<int>(stepIndices.Count);
                            for (int d1 = 1; d1 <= stepIndices.Count; d1++)
                                ii.Add(d1);
                            double b2, a3;
                            MathHelper.LinearFit(ii, seriesValues, out b2, out a3);
                            int i2 = 0;
                            int i3 = 0;
                            bool _a0 = Math.Floor(stepValue) == stepValue && Math.Floor(seedValue) == seedValue;
                            bool _a1 = Math.Floor(b2) == b2 && Math.Floor(a3) == a3;
                            for (int d1 = 0; d1 < ii.Count; d1++)
                            {
                                double num = seedValue + stepIndices[d1] * stepValue;
                                double b3 = a3 + ii[d1] * b2;
                                double value = seriesValues[d1];
                                if (MathHelper.IsFinite(ref num))
                                {
                                    if (MathHelper.IsFinite(ref b3))
                                    {
                                        double b4 = Math.Abs(num - value) - Math.Abs(b3 - value);
                                        if (b4 < 0)
                                            i2++;
                                        else if (b4 > 0)
                                            i3++;
                                        else
                                        {
                                            if (_a0)
                                                i2++;
                                            if (_a1)
                                                i3++;
                                        }
                                    }
                                    else
                                        i2++;
                                }
                                else if (MathHelper.IsFinite(ref b3))
                                    i3++;
                            }
                            // Either way empty source cells are cleared on writing; keeping the
                            // gapped fit also counts those blanks as steps, starting stepCount at
                            // the segment length.
                            _checkSource = true;
                            if (i3 > i2)
                            {
                                stepValue = b2;
                                seedValue = a3;
                            }
                            else
                            {
                                _countBlanks = true;
                                stepCount = count;
                            }
                        }
                        // A non-finite fit, as the logarithm of zero or of a negative number under
                        // Growth can cause, makes the segment Custom.
                        if (!MathHelper.IsFinite(ref stepValue) || !MathHelper.IsFinite(ref seedValue))
                        {
                            _kind = SeriesKind.Custom;
                            return;
                        }
                    }
                    // A trend rewrites from the start of the source, so counting restarts at zero.
                    if (_autoFill.TrendEnabled)
                        stepCount = 0;
                    // For growth the ratio is kept in growthFactor, the seed moves up by one
                    // ratio, and stepValue becomes the ratio raised to stepCount.
                    if (_autoFill.SeriesType == DataSeriesType.Growth)
                    {
                        seedValue += stepValue;
                        growthFactor = stepValue;
                        stepValue = MathHelper.Power(stepValue, stepCount);
                    }
                }
                else if (_autoFill.SeriesType == DataSeriesType.Chronological)
                {
                    // Non-numeric chronological segments become Custom, which stops their line.
                    _kind = SeriesKind.Custom;
                }
            }

            /// <summary>
            /// Months counted from year 0: March 2020 gives 2020 * 12 + 3 - 1 = 24242.
            /// </summary>
            internal static int ToMonthIndex(ref DateHelper date)
            {
                return date.Year() * 12 + date.Month() - 1;
            }

            /// <summary>
            /// Lists are created on the first value; positions are recorded only for SeriesType 0
            /// or trend fills, and each value's position is the segment's count at that moment.
            /// </summary>
            internal void AddValue(double value)
            {
                if (seriesValues == null)
                {
                    seriesValues = new List<double>();
                    if (_autoFill.SeriesType == 0 || _autoFill.TrendEnabled)
                        stepIndices = new List<int>();
                }
                seriesValues.Add(value);
                if (stepIndices != null)
                    stepIndices.Add(count);
            }

            /// <summary>
            /// Classifies one cell: value kinds NoBorder and Thin are numeric (Geometric), text
            /// with a number is numbered text (Yearly), text found by FindListEntry is a list entry
            /// (Quarterly), and blanks and unmatched text are copied (Linear). The out values
            /// describe the number and list entry, and text receives the text kept around the
            /// number, or the whole entry.
            /// </summary>
            private SeriesKind ParseSource(RunStore cells, ref RunStore.RunCursor valueAndFormula, ref RunStore.RunFilter valueInfo, ref CharBuffer text, out int prefixLength, out int digitCount, out long number, out List<string> list, out int listIndex)
            {
                prefixLength = 0;
                digitCount = 0;
                number = 0L;
                list = null;
                listIndex = 0;
                if (!valueInfo.IsBlank())
                {
                    // With SeriesType 0 such cells are copied; otherwise the cursor is detached
                    // from the run and re-read at the same position before classification.
                    if (valueAndFormula.IsObjectKind())
                    {
                        if (_autoFill.SeriesType == 0)
                            return SeriesKind.Linear;
                        valueAndFormula.DetachFromRun(cells);
                        cells.TryGetRun(valueAndFormula.Position, ref valueAndFormula, ref valueInfo);
                    }
                    switch (valueInfo.GetKind())
                    {
                        case FilterKind.NoBorder:
                        case FilterKind.Thin:
                            return SeriesKind.Geometric;

                        case FilterKind.Medium:
                            // Only SeriesType 0 parses text; any other type makes text cells
                            // Custom.
                            if (_autoFill.SeriesType != 0)
                                return SeriesKind.Custom;
                            CharBuffer value = valueInfo.GetText(cells, ref valueAndFormula, ref Owner.workbookSet.formulaBuffer, false);
                            FormulaCursor parser = new FormulaCursor(Owner.GetFormatter(), value, 0, value.Length());
                            // A number right after leading spaces counts only when it ends the
                            // text or is followed by a space. The leading spaces become the
                            // prefix, and digitCount is set only when nothing but spaces follows,
                            // so '  12 apples' gets no padding while '  007' pads to three digits.
                            int start = parser.SkipSpaces();
                            if (parser.TryParseLong(out number))
                            {
                                if (parser.IsEnd() || parser.Current() == ' ')
                                {
                                    int numberEnd = parser.GetPosition();
                                    parser.SkipSpaces();
                                    if (parser.IsEnd())
                                        digitCount = numberEnd - start;
                                    else
                                        parser.SetPosition(numberEnd);
                                    text.Assign(ref value, 0, prefixLength = start);
                                    parser.CopyTokenTo(ref text);
                                    return SeriesKind.Yearly;
                                }
                            }
                            // Otherwise the number is looked for at the end, skipping trailing
                            // whitespace: in 'Item 007' the digit run starts at 5, so the prefix
                            // is 'Item ', the number 7 and the digit count 3. Trailing whitespace
                            // is not kept in text, and any other trailing character ends the
                            // search.
                            for (int last = value.Length() - 1; last >= 0; last--)
                            {
                                char c = value.CharAt(last);
                                if (CalculationSettings.IsDigit(c))
                                {
                                    prefixLength = last;
                                    while (prefixLength > 0)
                                    {
                                        if (!CalculationSettings.IsDigit(value.CharAt(prefixLength - 1)))
                                            break;
                                        prefixLength--;
                                    }
                                    parser = new FormulaCursor(Owner.GetFormatter(), value, prefixLength, last + 1);
                                    // Digits that do not parse as a long send the scan further
                                    // left.
                                    if (!parser.TryParseLong(out number))
                                        continue;
                                    digitCount = parser.GetPosition() - prefixLength;
                                    text.Assign(ref value, 0, prefixLength);
                                    return SeriesKind.Yearly;
                                }
                                if (!char.IsWhiteSpace(c))
                                    break;
                            }
                            // Text without a number is looked up with FindListEntry; a hit keeps
                            // the whole text for case detection and marks a list entry.
                            if (value.Length() != 0)
                            {
                                Owner.GetWorkbookSet().FindListEntry(ref value, out list, out listIndex);
                                if (list != null)
                                {
                                    text.Assign(ref value);
                                    return SeriesKind.Quarterly;
                                }
                            }
                            return SeriesKind.Linear;
                    }
                }
                // Blank cells and any other value kind are treated as plain copies.
                return SeriesKind.Linear;
            }
        }
    }
}
