/*
 * Holds two pieces of a cell range: a fill formatter and a snapshot that can put a range back.
 * InteriorFormat caches one fill's foreground colour, pattern and pattern colour, each with a
 * Defined flag that LoadFrom sets and ReconcileWith can clear. Its setters walk the cells of the
 * target range, replace each cell's Fill2 that needs a change through the workbook's TakeFor and
 * Swap pair, and send one change notice at the end. CellRangeSegment copies the parts of a range
 * chosen by UpdateOptions flags into its fields when built, and joins the worksheet's linkedItems
 * list. Commit writes those copies back over the range and then calls Dispose; Dispose alone
 * releases the copies without writing anything back. Queued formulas, sinks and fills keep their
 * references until Dispose releases them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SpreadsheetGear;
using SpreadsheetGear.Themes;
using SpreadsheetGear.Advanced.Cells;

internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, IPrintable, IWorksheet, ISheet, IValues, ITabStyle, ITab
{
    internal partial class CellArea : IEnumerable, IPrintable, IRange, IHyperlinks
    {
        private sealed partial class FormatState
        {
            internal sealed partial class InteriorFormat : IInteriorStyle, IInterior
            {
                /// <summary>
                /// The getter reports the cached pattern colour as a colour index. The setter
                /// writes a background colour made from the index into the cells, except for -2,
                /// which goes to the Pattern property instead.
                /// </summary>
                public int PatternColorIndex
                {
                    get
                    {
                        EnsureLoaded();
                        // With pattern 0, EnsureLoaded has just set patternColor to
                        // ColorValue2.Empty, so the result is whatever ToColorIndex gives for
                        // Empty.
                        return patternColor.ToColorIndex(workbook, false);
                    }
                    set
                    {
                        // Runs before the -2 test, so the open-workbook check covers both
                        // branches.
                        BeginEdit();
                        // -2 is the only value sent to the else branch; every other value is
                        // turned into a colour by FromBackgroundColorIndex.
                        if (value != -2)
                        {
                            target.range.ValidateEdit(false, false, false, true);
                            bool changed = false;
                            ColorValue2 color = ColorValue2.FromBackgroundColorIndex(value);
                            // The walk ends when Current() returns null; MoveNext has to stay at
                            // the end of the loop body or the walk never moves on.
                            CellEnumerator cells = new CellEnumerator(target.range, false);
                            while (cells.Current() != null)
                            {
                                // A cell is rewritten when the AreDifferent test on its background
                                // passes or when its fill is not applied yet; either way ApplyFill
                                // ends true.
                                if (ColorValue2.AreDifferent(cells.Current().Fill().GetBackground(), color) || !cells.Current().ApplyFill())
                                {
                                    // GetEditable is reached only for cells that need a change, so
                                    // the other cells keep their format untouched.
                                    CellFormat2 format = cells.GetEditable();
                                    // The format's fill goes through TakeFor and the edited
                                    // result through Swap before SetFill; the Fill2 from
                                    // Fill() is not edited directly.
                                    Fill2 fill = workbook.method_72().TakeFor(format.Fill());
                                    fill.SetBackgroundColor(color);
                                    format.SetFill(workbook.method_72().Swap(fill));
                                    // Because ApplyFill is now true, setting the same index again
                                    // finds no difference in any cell and sends no notice.
                                    format.SetApplyFill(true);
                                    changed = true;
                                }
                                cells.MoveNext();
                            }
                            // The notice is sent once, after every cell has been visited, and only
                            // if at least one cell was rewritten.
                            if (changed)
                            {
                                NotifyChanged();
                                return;
                            }
                        }
                        else
                        {
                            // Only the Pattern property is set here; this setter does not walk the
                            // cells for -2.
                            Pattern = Pattern.None;
                        }
                    }
                }

                /// <summary>
                /// The getter reads the cached pattern colour with GetThemeColor(false); the setter
                /// sets a theme background in each cell.
                /// </summary>
                public ColorSchemeIndex PatternThemeColor
                {
                    get
                    {
                        EnsureLoaded();
                        return patternColor.GetThemeColor(false);
                    }
                    set
                    {
                        BeginEdit();
                        target.range.ValidateEdit(false, false, false, true);
                        bool changed = false;
                        CellEnumerator cells = new CellEnumerator(target.range, false);
                        while (cells.Current() != null)
                        {
                            Fill2 fill = cells.Current().Fill();
                            // The colour combines the new index with GetTint of the cell's own
                            // background, so cells in one range can end up with different colours.
                            ColorValue2 color = ColorValue2.FromTheme(value, fill.GetBackground().GetTint());
                            // A pattern of 0 also forces a rewrite here, but the pattern itself is
                            // left as it is; only PatternTintAndShade sets Solid.
                            if (ColorValue2.AreDifferent(fill.GetBackground(), color) || !cells.Current().ApplyFill() || fill.GetPattern() == 0)
                            {
                                CellFormat2 format = cells.GetEditable();
                                // From here fill refers to the TakeFor result; the Fill2 read
                                // above is not edited.
                                fill = workbook.method_72().TakeFor(fill);
                                fill.SetBackgroundColor(color);
                                format.SetFill(workbook.method_72().Swap(fill));
                                format.SetApplyFill(true);
                                changed = true;
                            }
                            cells.MoveNext();
                        }
                        // As with the other setters, no notice is sent when every cell already
                        // matched.
                        if (changed)
                        {
                            NotifyChanged();
                        }
                    }
                }

                /// <summary>
                /// The getter reads the tint of the cached pattern colour. The setter changes only
                /// tint, keeping each cell's own background theme colour.
                /// </summary>
                public double PatternTintAndShade
                {
                    get
                    {
                        EnsureLoaded();
                        return patternColor.GetTintAndShade();
                    }
                    set
                    {
                        BeginEdit();
                        target.range.ValidateEdit(false, false, false, true);
                        bool changed = false;
                        CellEnumerator cells = new CellEnumerator(target.range, false);
                        while (cells.Current() != null)
                        {
                            Fill2 fill = cells.Current().Fill();
                            // Only cells whose background is ColorKind.Theme are touched; the
                            // others are still advanced by Apply.
                            if (fill.GetBackground().GetKind() == ColorValue2.ColorKind.Theme)
                            {
                                // Built per cell from the background's GetThemeColor(true) and
                                // ToTintValue(value).
                                ColorValue2 color = ColorValue2.FromTheme(fill.GetBackground().GetThemeColor(true), ColorValue2.ToTintValue(value));
                                // Cells whose colour already matches, whose fill is applied and
                                // whose pattern is not 0 are left alone.
                                if (ColorValue2.AreDifferent(fill.GetBackground(), color) || !cells.Current().ApplyFill() || fill.GetPattern() == 0)
                                {
                                    CellFormat2 format = cells.GetEditable();
                                    fill = workbook.method_72().TakeFor(fill);
                                    // This setter uses SetBackground, where the other background
                                    // setters use SetBackgroundColor.
                                    fill.SetBackground(color);
                                    // Without Solid, EnsureLoaded would report the new colour as
                                    // Empty while the pattern stays 0.
                                    if (fill.GetPattern() == 0)
                                    {
                                        fill.SetPattern(Pattern.Solid);
                                    }
                                    format.SetFill(workbook.method_72().Swap(fill));
                                    format.SetApplyFill(true);
                                    changed = true;
                                }
                            }
                            cells.MoveNext();
                        }
                        if (changed)
                        {
                            NotifyChanged();
                        }
                    }
                }

                /// <summary>
                /// The getter reads the cached foreground colour with GetThemeColor(true). The
                /// setter gives each cell a theme foreground.
                /// </summary>
                public ColorSchemeIndex ThemeColor
                {
                    get
                    {
                        EnsureLoaded();
                        return color.GetThemeColor(true);
                    }
                    set
                    {
                        BeginEdit();
                        target.range.ValidateEdit(false, false, false, true);
                        bool changed = false;
                        CellEnumerator cells = new CellEnumerator(target.range, false);
                        while (cells.Current() != null)
                        {
                            Fill2 fill = cells.Current().Fill();
                            // As in PatternThemeColor, only the theme index comes from value; the
                            // tint is each cell's own foreground tint.
                            ColorValue2 color = ColorValue2.FromTheme(value, fill.GetForeground().GetTint());
                            if (ColorValue2.AreDifferent(fill.GetForeground(), color) || !cells.Current().ApplyFill() || fill.GetPattern() == 0)
                            {
                                CellFormat2 format = cells.GetEditable();
                                fill = workbook.method_72().TakeFor(fill);
                                // The pattern is not changed here, so a cell with pattern 0 is
                                // rewritten but keeps pattern 0.
                                fill.SetForegroundColor(color);
                                format.SetFill(workbook.method_72().Swap(fill));
                                format.SetApplyFill(true);
                                changed = true;
                            }
                            cells.MoveNext();
                        }
                        if (changed)
                        {
                            NotifyChanged();
                        }
                    }
                }

                /// <summary>
                /// The getter reads the tint of the cached foreground colour. The setter changes
                /// only the tint of theme foregrounds.
                /// </summary>
                public double TintAndShade
                {
                    get
                    {
                        EnsureLoaded();
                        return color.GetTintAndShade();
                    }
                    set
                    {
                        BeginEdit();
                        target.range.ValidateEdit(false, false, false, true);
                        bool changed = false;
                        CellEnumerator cells = new CellEnumerator(target.range, false);
                        while (cells.Current() != null)
                        {
                            Fill2 fill = cells.Current().Fill();
                            // Only cells whose foreground is ColorKind.Theme get a new value;
                            // others keep theirs.
                            if (fill.GetForeground().GetKind() == ColorValue2.ColorKind.Theme)
                            {
                                // The theme index is kept from each cell's foreground; only the
                                // tint comes from value, through ToTintValue.
                                ColorValue2 color = ColorValue2.FromTheme(fill.GetForeground().GetThemeColor(true), ColorValue2.ToTintValue(value));
                                if (ColorValue2.AreDifferent(fill.GetForeground(), color) || !cells.Current().ApplyFill() || fill.GetPattern() == 0)
                                {
                                    CellFormat2 format = cells.GetEditable();
                                    fill = workbook.method_72().TakeFor(fill);
                                    fill.SetForegroundColor(color);
                                    format.SetFill(workbook.method_72().Swap(fill));
                                    format.SetApplyFill(true);
                                    changed = true;
                                }
                            }
                            cells.MoveNext();
                        }
                        if (changed)
                        {
                            NotifyChanged();
                        }
                    }
                }

                /// <summary>
                /// target.range is the range that every setter walks, and target.EnsureLoaded runs
                /// before every getter reads the cache.
                /// </summary>
                internal InteriorFormat(Workbook2 book, FormatState A_1)
                {
                    workbook = book;
                    target = A_1;
                }

                /// <summary>
                /// A Defined flag is cleared when AreDifferent holds for the cached colour and this
                /// cell's colour, or when the pattern differs. Nothing here sets a flag back to
                /// true; only LoadFrom does.
                /// </summary>
                internal void ReconcileWith(CellFormat2 A_0)
                {
                    // Example: if the cache was loaded from a cell with a red foreground and this
                    // cell's foreground is blue, colorDefined turns false. If both patterns match,
                    // patternDefined stays true.
                    Fill2 fill = A_0.Fill();
                    if (ColorValue2.AreDifferent(color, fill.GetForeground()))
                    {
                        colorDefined = false;
                    }
                    if (pattern != fill.GetPattern())
                    {
                        patternDefined = false;
                    }
                    if (ColorValue2.AreDifferent(patternColor, fill.GetBackground()))
                    {
                        patternColorDefined = false;
                    }
                }

                /// <summary>
                /// Sends CalcRequest.Formats, the same request Commit uses when only Option1 is
                /// restored.
                /// </summary>
                internal void NotifyChanged()
                {
                    target.range.CommitChange(CalcRequest.Formats);
                }

                /// <summary>
                /// Overwrites all three cached values from one format and marks each one defined.
                /// Later ReconcileWith calls leave a flag true only while every format passed in
                /// matched that value.
                /// </summary>
                internal void LoadFrom(CellFormat2 A_0)
                {
                    Fill2 fill = A_0.Fill();
                    color = fill.GetForeground();
                    colorDefined = true;
                    pattern = fill.GetPattern();
                    patternDefined = true;
                    patternColor = fill.GetBackground();
                    patternColorDefined = true;
                }

                /// <summary>
                /// Getters call this before reading the cache. With pattern 0 both cached colours
                /// are replaced by ColorValue2.Empty, so the colours stored in an empty fill
                /// are not reported.
                /// </summary>
                private void EnsureLoaded()
                {
                    target.EnsureLoaded();
                    if (pattern == 0)
                    {
                        // This overwrites the cache itself, so a later ReconcileWith compares
                        // cells against Empty rather than the colours the empty fill stored.
                        color = ColorValue2.Empty;
                        patternColor = ColorValue2.Empty;
                    }
                }

                private void BeginEdit()
                {
                    // Every setter calls this first, before any cell is read.
                    workbook.EnsureNotClosed();
                }
            }
        }

        internal partial class CellRangeSegment : IDisposable
        {
            /// <summary>
            /// Cell runs copied by method_33, one RunStore per column offset from firstColumn.
            /// Commit writes them back and sets this to null; Dispose clears whatever is left.
            /// </summary>
            private RunStore[] rowBlocks;
            /// <summary>
            /// Per-column cell formats indexed by column minus firstColumn, with rows stored as
            /// offsets from firstRow. It is grown only as far as the highest column copied.
            /// </summary>
            private RangeMap[] columnFormats;
            /// <summary>
            /// Smallest first column over every area of the range; all column offsets are measured
            /// from it.
            /// </summary>
            private int firstColumn;
            /// <summary>
            /// Column flags saved under Option6; Commit copies them back and then marks the outline
            /// columns dirty.
            /// </summary>
            private RangeMap2 savedColumns;
            /// <summary>
            /// Column widths saved under Option6, next to savedColumns.
            /// </summary>
            private RangeMap2 savedColumnsExtra;
            /// <summary>
            /// Whole-column format map. It is filled only when the range covers entire columns or
            /// an area is a full column.
            /// </summary>
            private RangeMap savedColumnFormat;
            /// <summary>
            /// The flags given at construction. Commit reads the same flags to decide what to write
            /// back and which CalcRequest to send.
            /// </summary>
            private UpdateOptions options;
            /// <summary>
            /// Merged areas overlapping the range, each kept once. Commit adds them back after
            /// every area has been restored.
            /// </summary>
            private List<CellRange> mergedAreas;
            private List<PendingFormula> pendingFormulas;
            /// <summary>
            /// Copies of hyperlink rules overlapping the range. Commit adds them back after every
            /// area has been restored.
            /// </summary>
            private List<ConditionalRule> hyperlinks;
            private List<PendingSink> pendingSinks;
            private List<FillWriter> pendingFills;
            private List<DrawingTypes.ShapeImpl.SavedComment> shapeStates;
            /// <summary>
            /// The worksheet's ProtectedRanges object, wrapped when Option12 is set and the sheet
            /// has one. It stays null when the sheet had none, and Commit then removes any auto
            /// filter.
            /// </summary>
            private ArrayFormulaLoader savedFilter;
            private List<BorderCache.ConditionalFormat.ConditionalFormatCollection> conditionalFormats;
            private List<DataValidationSet.DataValidation> validations;
            /// <summary>
            /// Set to null by Dispose; Dispose uses this as its already-disposed test.
            /// </summary>
            private CellArea range;
            /// <summary>
            /// Smallest top row over every area; row offsets in columnFormats and rowBlocks are
            /// measured from it.
            /// </summary>
            private int firstRow;
            /// <summary>
            /// Row flags saved under Option5 and also under Option12, so both options write into
            /// this one map.
            /// </summary>
            private RangeMap2 savedRows;
            /// <summary>
            /// Row heights saved under Option5.
            /// </summary>
            private RangeMap2 savedRowsExtra;
            /// <summary>
            /// Whole-row format map. It is filled only when the range covers entire rows or an area
            /// is a full row.
            /// </summary>
            private RangeMap savedRowFormat;
            /// <summary>
            /// The outline view state is taken for every option set, and Commit always puts it
            /// back.
            /// </summary>
            private ColumnOutline.RowFlags viewFlags;
            private ColumnOutline.SplitState splitState;

            internal CellRangeSegment(IRange A_0, UpdateOptions A_1)
            {
                // A_0 has to be a CellArea; any other IRange fails this cast.
                range = (CellArea)A_0;
                InvalidateRange();
                // With Option7, the snapshot keeps the range returned by CloneRange rather than
                // the object passed in. EnsureValid has already run on the original.
                if ((A_1 & UpdateOptions.Option7) != 0)
                {
                    range = range.CloneRange();
                }
                options = A_1;
                Worksheet2 sheet = range.worksheet;
                // area starts as struct96_0; areas is null when the range has a single area.
                CellRange area = range.struct96_0;
                CellRange[] areas = range.GetAreaArray();
                firstRow = area.Top();
                firstColumn = area.FirstColumn();
                sheet.OutlineSettings.GetViewState(out viewFlags, out splitState);
                if (areas != null)
                {
                    // Starts at 1 because the first area has already been taken from struct96_0.
                    for (int i = 1; i < areas.Length; i++)
                    {
                        if (areas[i].Top() < firstRow)
                        {
                            firstRow = areas[i].Top();
                        }
                        if (areas[i].FirstColumn() < firstColumn)
                        {
                            firstColumn = areas[i].FirstColumn();
                        }
                    }
                }
                if ((A_1 & UpdateOptions.Option12) != 0 && sheet.ProtectedRanges != null)
                {
                    savedFilter = new ArrayFormulaLoader(sheet, sheet.ProtectedRanges);
                    // Saves row flags from savedFilter.GetFirstRow to savedFilter.GetLastColumn,
                    // using the same bounds that Commit uses to restore them.
                    CopyMap(ref sheet.rowFlagMap, ref savedRows, savedFilter.GetFirstRow(), savedFilter.GetLastColumn(), SpreadsheetLimits.MaxRowIndex);
                }
                if ((A_1 & UpdateOptions.Option11) != 0)
                {
                    // Conditional formats and validations are collected once for the whole range,
                    // not once per area.
                    sheet.ConditionalFormats.CollectInRange(range, ref conditionalFormats);
                }
                if ((A_1 & UpdateOptions.Option9) != 0)
                {
                    sheet.DataValidations.CollectValidations(range, ref validations);
                }
                // index 0 stands for struct96_0, and each later index for areas[index]. The loop
                // ends after the last area, or after the first when areas is null.
                int index = 0;
                while (true)
                {
                    // Example: with firstRow 5 and an area covering rows 8 to 10, rowStart is 3
                    // and rowEnd is 5.
                    int rowStart = area.Top() - firstRow;
                    int rowEnd = area.Bottom() - firstRow;
                    if ((A_1 & UpdateOptions.Option1) != 0)
                    {
                        int count = columnFormats == null ? 0 : columnFormats.Length;
                        // Columns past the end of columnCellFormats are skipped. Walking down from the
                        // last column means the first column stored has the largest offset, so
                        // columnFormats usually grows once per area. Example: firstColumn 3 and
                        // column 7 give offset 4 and an array of 5.
                        for (int column = Math.Min(area.LastColumn(), sheet.columnCellFormats.Length - 1); column >= area.FirstColumn(); column--)
                        {
                            // Only columns whose CanFit test fails for the area's rows are copied;
                            // the others leave their columnFormats slot alone.
                            if (!sheet.columnCellFormats[column].CanFit(area.Top(), area.Bottom()))
                            {
                                int offset = column - firstColumn;
                                if (offset >= count)
                                {
                                    // Growing to offset plus one lets every lower offset still to
                                    // come in this walk fit without a new array.
                                    RangeMap[] grown = new RangeMap[offset + 1];
                                    if (count != 0)
                                    {
                                        ArrayUtil.CopyElements(columnFormats, grown, count);
                                    }
                                    while (count < grown.Length)
                                    {
                                        // Each new slot is set up with the workbook's method_70
                                        // value and MaxRowIndex before anything is copied into it.
                                        grown[count++].Initialize(sheet.parentWorkbook.method_70(), null, SpreadsheetLimits.MaxRowIndex);
                                    }
                                    columnFormats = grown;
                                }
                                // Copies sheet rows Top to Bottom into the saved map at rowStart
                                // to rowEnd, so the rows are stored relative to firstRow.
                                columnFormats[offset].CopyRangeFrom(ref sheet.columnCellFormats[column], area.Top(), area.Bottom(), rowStart, rowEnd);
                            }
                        }
                        // CopyFormats copies only when the whole range covers entire rows or this
                        // area is a full row; the column call works the same way for columns.
                        CopyFormats(range.CoversEntireRows(), area.IsFullRow(), ref sheet.rowFormatMap, ref savedRowFormat, area.Top(), area.Bottom(), SpreadsheetLimits.MaxRowIndex);
                        CopyFormats(range.CoversEntireColumns(), area.IsFullColumn(), ref sheet.columnFormatMap, ref savedColumnFormat, area.FirstColumn(), area.LastColumn(), SpreadsheetLimits.MaxColumnIndex);
                    }
                    if ((A_1 & UpdateOptions.Option10) != 0 && sheet.shapes != null)
                    {
                        sheet.shapes.SaveComments(area.Top(), area.FirstColumn(), area.Bottom(), area.LastColumn(), ref shapeStates);
                    }
                    if ((A_1 & UpdateOptions.Option2) != 0)
                    {
                        // Row and column offsets are passed so every area's cells land in one
                        // block layout anchored at firstRow and firstColumn.
                        sheet.method_33(area.Top(), area.FirstColumn(), ref rowBlocks, area.Top() - firstRow, area.FirstColumn() - firstColumn, area.RowCount(), area.ColumnCount());
                    }
                    if ((A_1 & UpdateOptions.Option5) != 0)
                    {
                        CopyMap(ref sheet.rowFlagMap, ref savedRows, area.Top(), area.Bottom(), SpreadsheetLimits.MaxRowIndex);
                        CopyMap(ref sheet.rowHeights, ref savedRowsExtra, area.Top(), area.Bottom(), SpreadsheetLimits.MaxRowIndex);
                    }
                    if ((A_1 & UpdateOptions.Option6) != 0)
                    {
                        CopyMap(ref sheet.columnFlagMap, ref savedColumns, area.FirstColumn(), area.LastColumn(), SpreadsheetLimits.MaxColumnIndex);
                        CopyMap(ref sheet.columnWidths, ref savedColumnsExtra, area.FirstColumn(), area.LastColumn(), SpreadsheetLimits.MaxColumnIndex);
                    }
                    if ((A_1 & UpdateOptions.Option4) != 0)
                    {
                        // In the first area every overlapping merged area is saved. In later
                        // areas, one that overlaps a saved entry is skipped, so a merged area that
                        // spans two areas is kept once.
                        for (int i = 0; i < sheet.mergedAreaCount; i++)
                        {
                            if (sheet.struct96_0[i].OverlapsRange(area))
                            {
                                if (mergedAreas == null)
                                {
                                    mergedAreas = new List<CellRange>();
                                }
                                if (index != 0)
                                {
                                    bool found = false;
                                    for (int j = 0; j < mergedAreas.Count; j++)
                                    {
                                        if (mergedAreas[j].OverlapsRange(sheet.struct96_0[i]))
                                        {
                                            found = true;
                                            break;
                                        }
                                    }
                                    if (found)
                                    {
                                        // Skips to the next merged area i, not the next j.
                                        continue;
                                    }
                                }
                                mergedAreas.Add(sheet.struct96_0[i]);
                            }
                        }
                    }
                    if ((A_1 & UpdateOptions.Option3) != 0)
                    {
                        ConditionalRule.ConditionalRuleList links = sheet.Hyperlinks2;
                        for (int i = 0; i < links.GetCount(); i++)
                        {
                            ConditionalRule link = links.GetAt(i);
                            if (link.Overlaps(area.Top(), area.FirstColumn(), area.Bottom(), area.LastColumn()))
                            {
                                if (hyperlinks == null)
                                {
                                    hyperlinks = new List<ConditionalRule>();
                                }
                                // Same duplicate guard as for merged areas, matched through
                                // IsSameRange on GetRange.
                                if (index != 0)
                                {
                                    bool found = false;
                                    for (int j = 0; j < hyperlinks.Count; j++)
                                    {
                                        if (hyperlinks[j].IsSameRange(link.GetRange()))
                                        {
                                            found = true;
                                            break;
                                        }
                                    }
                                    if (found)
                                    {
                                        continue;
                                    }
                                }
                                // Saves a new ConditionalRule made from the list, the link's range
                                // and the link, rather than the rule object found in the list.
                                hyperlinks.Add(new ConditionalRule(links, link.GetRange(), link));
                            }
                        }
                    }
                    index++;
                    if (areas == null || index == areas.Length)
                    {
                        break;
                    }
                    // Areas after the first are read from areas, which the null test above has
                    // already checked.
                    area = areas[index];
                }
                // Every live snapshot stays in linkedItems until Dispose removes it.
                if (sheet.linkedItems == null)
                {
                    sheet.linkedItems = new LinkedList<CellRangeSegment>();
                }
                sheet.linkedItems.AddLast(this);
            }

            internal void InvalidateRange()
            {
                range.EnsureValid();
            }

            public void Dispose()
            {
                // Commit ends by calling Dispose, so a later Dispose call returns here without
                // doing anything.
                if (range == null)
                {
                    return;
                }
                InvalidateRange();
                if (columnFormats != null)
                {
                    for (int i = 0; i < columnFormats.Length; i++)
                    {
                        columnFormats[i].Clear();
                    }
                    columnFormats = null;
                }
                if (rowBlocks != null)
                {
                    for (int i = 0; i < rowBlocks.Length; i++)
                    {
                        RunStore block = rowBlocks[i];
                        // Each saved block is passed to SplitAt over its full length, with true.
                        block.SplitAt(0, block.Length(), true);
                    }
                    rowBlocks = null;
                }
                // The two format maps are cleared every time, whether or not they were filled.
                savedColumnFormat.Clear();
                savedRowFormat.Clear();
                mergedAreas = null;
                hyperlinks = null;
                if (pendingFormulas != null)
                {
                    for (int i = 0; i < pendingFormulas.Count; i++)
                    {
                        // Matches the AddRef taken in AddPendingFormula; this runs whether or not
                        // Commit applied the formula.
                        pendingFormulas[i].Release();
                    }
                    pendingFormulas = null;
                }
                if (pendingSinks != null)
                {
                    for (int i = 0; i < pendingSinks.Count; i++)
                    {
                        pendingSinks[i].Release();
                    }
                    pendingSinks = null;
                }
                if (pendingFills != null)
                {
                    for (int i = 0; i < pendingFills.Count; i++)
                    {
                        pendingFills[i].Release();
                    }
                    pendingFills = null;
                }
                if (shapeStates != null)
                {
                    for (int i = 0; i < shapeStates.Count; i++)
                    {
                        // Commit restores shape states and sets the list to null, so only states
                        // never restored get to Discard.
                        shapeStates[i].Discard();
                    }
                    shapeStates = null;
                }
                if (savedFilter != null)
                {
                    // Commit hands savedFilter to the sheet and sets this field to null, so
                    // method_27 runs here only when no Commit installed it.
                    savedFilter.method_27();
                    savedFilter = null;
                }
                if (conditionalFormats != null)
                {
                    for (int i = 0; i < conditionalFormats.Count; i++)
                    {
                        // Entries that Commit passed to RestoreEntries are gone from here by now;
                        // the rest have Refresh called.
                        conditionalFormats[i].Refresh();
                    }
                    conditionalFormats = null;
                }
                if (validations != null)
                {
                    for (int i = 0; i < validations.Count; i++)
                    {
                        // As with conditional formats, this is reached only for validations that
                        // Commit did not merge back.
                        validations[i].Release();
                    }
                    validations = null;
                }
                // Removes the registration made by the constructor. Setting range to null makes
                // any further Dispose a no-op.
                range.worksheet.linkedItems.Remove(this);
                range = null;
            }

            /// <summary>
            /// When CanShiftCells holds, the range itself is shifted by Insert. Otherwise the
            /// range's areas are shifted together with the saved row flags.
            /// </summary>
            internal void ShiftCells(bool A_0, DeleteShiftDirection A_1)
            {
                if (range.CanShiftCells())
                {
                    if (A_0)
                    {
                        // A DeleteShiftDirection of 0 maps to InsertShiftDirection 0, and every
                        // other value maps to 1.
                        GetRange().Insert((InsertShiftDirection)(A_1 == 0 ? 0 : 1));
                        return;
                    }
                    GetRange().Insert();
                    return;
                }
                range.ShiftAreas(ref savedRows, A_0, A_1);
            }

            /// <summary>
            /// Needs a live range. Commit calls Dispose at its end, so a snapshot can be committed
            /// at most once.
            /// </summary>
            internal void Commit()
            {
                UpdateContext context = new UpdateContext();
                context.Owner = this;
                InvalidateRange();
                context.Worksheet = range.worksheet;
                int index = 0;
                CellRange area;
                // All areas are cleared in a separate pass first, because the saved cells of every
                // area are written back together during the first area of the main loop. Clearing
                // area by area would wipe cells already restored.
                if ((options & UpdateOptions.Option2) != 0)
                {
                    do
                    {
                        area = range.GetArea(index);
                        context.Worksheet.ClearCellRange(area.Top(), area.FirstColumn(), area.Bottom(), area.LastColumn(), false);
                    }
                    while (++index < range.GetAreaCount());
                    index = 0;
                }
                CalcRequest request;
                // Only an exact match picks Formats or Values. Example: Option1 alone gives
                // Formats, Option1 with Option2 gives Values, and Option1 with Option5 falls
                // through to const_9.
                if (options == UpdateOptions.Option1)
                {
                    request = CalcRequest.Formats;
                }
                else if (options == UpdateOptions.Option2 || options == (UpdateOptions.Option1 | UpdateOptions.Option2))
                {
                    request = CalcRequest.Values;
                }
                else
                {
                    request = CalcRequest.const_9;
                }
                // The do-while processes area 0 before testing GetAreaCount, so the range is
                // expected to have at least one area.
                do
                {
                    area = range.GetArea(index);
                    int rowStart = area.Top() - firstRow;
                    int rowEnd = area.Bottom() - firstRow;
                    if ((options & UpdateOptions.Option1) != 0)
                    {
                        // Clears the area before formats are copied back.
                        context.Worksheet.ClearRange(area.Top(), area.FirstColumn(), area.Bottom(), area.LastColumn(), false, false, false, false, false);
                        if (columnFormats != null)
                        {
                            // Bounded by the saved columns; the sheet's columns are grown when a
                            // saved column lies past columnCellFormats.
                            for (int column = Math.Min(area.LastColumn(), columnFormats.Length + firstColumn - 1); column >= area.FirstColumn(); column--)
                            {
                                if (!columnFormats[column - firstColumn].CanFit(rowStart, rowEnd))
                                {
                                    if (column >= context.Worksheet.columnCellFormats.Length)
                                    {
                                        context.Worksheet.GrowColumns(column);
                                    }
                                    context.Worksheet.columnCellFormats[column].CopyRangeFrom(ref columnFormats[column - firstColumn], rowStart, rowEnd, area.Top(), area.Bottom());
                                }
                            }
                        }
                        // The same CopyFormats as in the constructor, with source and destination
                        // swapped.
                        CopyFormats(range.CoversEntireRows(), area.IsFullRow(), ref savedRowFormat, ref context.Worksheet.rowFormatMap, area.Top(), area.Bottom(), SpreadsheetLimits.MaxRowIndex);
                        CopyFormats(range.CoversEntireColumns(), area.IsFullColumn(), ref savedColumnFormat, ref context.Worksheet.columnFormatMap, area.FirstColumn(), area.LastColumn(), SpreadsheetLimits.MaxColumnIndex);
                    }
                    if ((options & UpdateOptions.Option2) != 0 && rowBlocks != null)
                    {
                        // Every saved column is written back here in one go, with column i plus
                        // firstColumn. Setting rowBlocks to null afterwards stops a second area
                        // from writing them again.
                        for (int i = 0; i < rowBlocks.Length; i++)
                        {
                            RowContext row = new RowContext();
                            row.Context = context;
                            row.Target = rowBlocks[i];
                            int column = i + firstColumn;
                            int length = row.Target.Length();
                            if (length != 0)
                            {
                                RowCellUpdater updater = new RowCellUpdater();
                                updater.Scope = row;
                                updater.Owner = updater.Scope.Context.Worksheet.EnsureRowBlocks(column)[column];
                                updater.Owner.CopyRangeTo(updater.Scope.Target, 0, firstRow, length, length, false, true, null, true, false, false);
                                // Example: with firstRow 10 and a block length of 4, ApplyToRow
                                // runs over rows 10 to 13 of that column.
                                updater.Owner.ForEachDelegate(firstRow, firstRow + length - 1, new ValueAction2(updater.ApplyToRow));
                            }
                        }
                        rowBlocks = null;
                    }
                    if ((options & UpdateOptions.Option5) != 0)
                    {
                        CopyMap(ref savedRows, ref context.Worksheet.rowFlagMap, area.Top(), area.Bottom(), SpreadsheetLimits.MaxRowIndex);
                        // Row flags are written back first and the outline is marked dirty before
                        // the heights are restored.
                        context.Worksheet.OutlinePrefs.MarkRowsDirty();
                        CopyMap(ref savedRowsExtra, ref context.Worksheet.rowHeights, area.Top(), area.Bottom(), SpreadsheetLimits.MaxRowIndex);
                    }
                    if ((options & UpdateOptions.Option6) != 0)
                    {
                        CopyMap(ref savedColumns, ref context.Worksheet.columnFlagMap, area.FirstColumn(), area.LastColumn(), SpreadsheetLimits.MaxColumnIndex);
                        context.Worksheet.OutlinePrefs.MarkColumnsDirty();
                        CopyMap(ref savedColumnsExtra, ref context.Worksheet.columnWidths, area.FirstColumn(), area.LastColumn(), SpreadsheetLimits.MaxColumnIndex);
                    }
                    if ((options & UpdateOptions.Option4) != 0)
                    {
                        // Removes merged areas here; the saved ones are added back only after
                        // every area, so removing them for a later area cannot drop one just
                        // restored.
                        context.Worksheet.RemoveMergedAreas(area.Top(), area.FirstColumn(), area.Bottom(), area.LastColumn());
                    }
                    if ((options & UpdateOptions.Option3) != 0)
                    {
                        // The same order as merged areas: remove in each area now, then add the
                        // saved copies back after the loop.
                        context.Worksheet.Hyperlinks2.RemoveInRange(area.Top(), area.FirstColumn(), area.Bottom(), area.LastColumn());
                    }
                    if ((options & UpdateOptions.Option10) != 0)
                    {
                        context.Worksheet.MoveShapes(area.Top(), area.FirstColumn(), area.Bottom(), area.LastColumn());
                    }
                    if ((options & UpdateOptions.Option11) != 0)
                    {
                        context.Worksheet.ConditionalFormats.UpdateRanges(area.Top(), area.FirstColumn(), area.Bottom(), area.LastColumn());
                    }
                    if ((options & UpdateOptions.Option9) != 0)
                    {
                        context.Worksheet.SetColumnWidths(area.Top(), area.FirstColumn(), area.Bottom(), area.LastColumn());
                    }
                }
                while (++index < range.GetAreaCount());
                if (mergedAreas != null)
                {
                    for (int i = 0; i < mergedAreas.Count; i++)
                    {
                        context.Worksheet.AddMergedArea(mergedAreas[i]);
                    }
                    mergedAreas = null;
                }
                if (hyperlinks != null)
                {
                    for (int i = 0; i < hyperlinks.Count; i++)
                    {
                        context.Worksheet.Hyperlinks2.Add(hyperlinks[i]);
                    }
                    hyperlinks = null;
                }
                // Pending formulas, sinks and fills are applied but kept in their lists; Dispose
                // at the end releases their references.
                if (pendingFormulas != null)
                {
                    for (int i = 0; i < pendingFormulas.Count; i++)
                    {
                        pendingFormulas[i].Apply();
                    }
                }
                if (pendingSinks != null)
                {
                    for (int i = 0; i < pendingSinks.Count; i++)
                    {
                        pendingSinks[i].Apply();
                    }
                }
                if (pendingFills != null)
                {
                    for (int i = 0; i < pendingFills.Count; i++)
                    {
                        pendingFills[i].ApplyFill();
                    }
                }
                if (shapeStates != null)
                {
                    for (int i = 0; i < shapeStates.Count; i++)
                    {
                        shapeStates[i].Restore();
                    }
                    // Set to null after Restore so that Dispose does not Discard the restored
                    // states.
                    shapeStates = null;
                }
                if ((options & UpdateOptions.Option12) != 0)
                {
                    if (savedFilter != null)
                    {
                        // Row flags go back over savedFilter's bounds, matching the range saved in
                        // the constructor.
                        CopyMap(ref savedRows, ref context.Worksheet.rowFlagMap, savedFilter.GetFirstRow(), savedFilter.GetLastColumn(), SpreadsheetLimits.MaxRowIndex);
                        if (context.Worksheet.ProtectedRanges != null)
                        {
                            // The sheet's current ProtectedRanges object has method_12 and
                            // method_27 called on it before it is replaced.
                            context.Worksheet.ProtectedRanges.method_12();
                            context.Worksheet.ProtectedRanges.method_27();
                        }
                        context.Worksheet.ProtectedRanges = savedFilter;
                        savedFilter.Initialize();
                        context.Worksheet.RefreshAutoFilterState();
                        savedFilter.method_12();
                        // The field is cleared so that Dispose does not call method_27 on the
                        // object the sheet now holds.
                        savedFilter = null;
                    }
                    else if (context.Worksheet.ProtectedRanges != null)
                    {
                        // When nothing was saved but the sheet now has ProtectedRanges, the auto
                        // filter is removed.
                        context.Worksheet.RemoveAutoFilter(true);
                    }
                }
                if (conditionalFormats != null)
                {
                    context.Worksheet.ConditionalFormats.RestoreEntries(conditionalFormats);
                    // Cleared after RestoreEntries so that Dispose does not Refresh the restored
                    // entries.
                    conditionalFormats = null;
                }
                if (validations != null)
                {
                    context.Worksheet.DataValidations.MergeValidations(validations);
                    // Cleared after the merge so that Dispose does not Release the merged
                    // validations.
                    validations = null;
                }
                context.Worksheet.OutlineSettings.SetViewState(viewFlags, splitState);
                // One change notice for the whole commit, using the request chosen above.
                range.CommitChange(request);
                Dispose();
            }

            internal CellArea GetRange()
            {
                return range;
            }

            /// <summary>
            /// With Option11, the snapshot range is passed to Subtract on the entry's range index;
            /// an entry that is still not empty has ResetRules run and is not saved. Otherwise, and
            /// always without Option11, it is saved for Commit.
            /// </summary>
            internal void AddConditionalFormat(BorderCache.ConditionalFormat.ConditionalFormatCollection A_0)
            {
                if ((options & UpdateOptions.Option11) != 0)
                {
                    A_0.GetRangeIndex().Subtract(range);
                    if (!A_0.IsEmpty())
                    {
                        A_0.ResetRules();
                        return;
                    }
                }
                if (conditionalFormats == null)
                {
                    conditionalFormats = new List<BorderCache.ConditionalFormat.ConditionalFormatCollection>();
                }
                conditionalFormats.Add(A_0);
            }

            /// <summary>
            /// With Option9, an entry left with no ranges after Subtract gets RebindFormulas and
            /// is not saved; the rest are saved for Commit.
            /// </summary>
            internal void AddValidation(DataValidationSet.DataValidation A_0)
            {
                if ((options & UpdateOptions.Option9) != 0)
                {
                    A_0.GetRanges().Subtract(range);
                    if (!A_0.IsValid())
                    {
                        A_0.RebindFormulas();
                        return;
                    }
                }
                if (validations == null)
                {
                    validations = new List<DataValidationSet.DataValidation>();
                }
                validations.Add(A_0);
            }

            /// <summary>
            /// A_1 is the starting row, A_2 the column and A_3 the number of rows, as
            /// PendingFormula reads them. The AddRef is matched by Release in Dispose.
            /// </summary>
            internal void AddPendingFormula(Worksheet2 sheet, int A_1, int A_2, int A_3, FormulaNodes.FormulaNode node)
            {
                if (pendingFormulas == null)
                {
                    pendingFormulas = new List<PendingFormula>();
                }
                PendingFormula pending = new PendingFormula(sheet, A_1, A_2, A_3, node);
                pendingFormulas.Add(pending);
                node.AddRef();
            }

            /// <summary>
            /// node may be null; then no AddRef is taken and Release skips it, but Apply still
            /// passes the null on.
            /// </summary>
            internal void AddPendingSink(WorkbookContext context, FormulaNodes.IDataSeriesSink A_1, FormulaNodes.FormulaNode node)
            {
                if (pendingSinks == null)
                {
                    pendingSinks = new List<PendingSink>();
                }
                PendingSink pending = new PendingSink(context, A_1, node);
                pendingSinks.Add(pending);
                if (node != null)
                {
                    node.AddRef();
                }
            }

            /// <summary>
            /// No reference is taken here; FillWriter takes its own for formula fills.
            /// </summary>
            internal void AddPendingFill(Worksheet2 sheet, int A_1, int A_2, ref RunStore.RunFilter filter)
            {
                if (pendingFills == null)
                {
                    pendingFills = new List<FillWriter>();
                }
                FillWriter pending = new FillWriter(sheet, A_1, A_2, ref filter);
                pendingFills.Add(pending);
            }

            /// <summary>
            /// Copies positions A_2 to A_3 from A_0 into the same positions of A_1. An empty
            /// destination is first set up with the source's default value and the limit A_4. Used
            /// in both directions, for saving and for restoring.
            /// </summary>
            private void CopyMap(ref RangeMap2 A_0, ref RangeMap2 A_1, int A_2, int A_3, int A_4)
            {
                if (A_1.SegmentCount() == 0)
                {
                    A_1.Initialize(A_0.GetDefaultValue(), A_4);
                }
                A_1.CopyRange(ref A_0, A_2, A_3, A_2, A_3);
            }

            /// <summary>
            /// Copies only when A_0 or A_1 holds. An empty destination is first set up with the
            /// workbook's method_70 value, the source's default and the limit A_6.
            /// </summary>
            private void CopyFormats(bool A_0, bool A_1, ref RangeMap A_2, ref RangeMap A_3, int A_4, int A_5, int A_6)
            {
                if (A_0 | A_1)
                {
                    if (A_3.Count() == 0)
                    {
                        A_3.Initialize(range.worksheet.parentWorkbook.method_70(), A_2.DefaultValue(), A_6);
                    }
                    A_3.CopyRangeFrom(ref A_2, A_4, A_5, A_4, A_5);
                }
            }

            /// <summary>
            /// One formula to be written down a column from position for rowCount rows when Commit
            /// runs.
            /// </summary>
            internal class PendingFormula
            {
                private CellPosition position;
                private int rowCount;
                private CalcEngine calcEngine;
                private Worksheet2 worksheet;
                private FormulaNodes.FormulaNode formula;

                internal PendingFormula(Worksheet2 sheet, int A_1, int A_2, int A_3, FormulaNodes.FormulaNode node)
                {
                    worksheet = sheet;
                    // The calc engine is read once at construction, and both Release and Apply use
                    // that same engine.
                    calcEngine = worksheet.GetCalcEngine();
                    position = new CellPosition(A_1, A_2);
                    rowCount = A_3;
                    formula = node;
                }

                internal void Release()
                {
                    formula.vmethod_49(calcEngine);
                }

                /// <summary>
                /// Writes the formula down the column run by run until done reaches rowCount.
                /// </summary>
                internal void Apply()
                {
                    int done = 0;
                    while (done < rowCount)
                    {
                        RunStore.RangeCursor cursor = worksheet.method_27(position.Row() + done, position.Column());
                        // Rows already holding this formula are skipped to the end of their run:
                        // with lastRow at 14 and method_55 at 10, done grows by 5.
                        if (!object.ReferenceEquals(cursor.FormulaAtCursor(), formula))
                        {
                            ResultSlot[] slots = cursor.method_50();
                            int start = cursor.method_53();
                            // Fill is limited to the rows still left (rowCount - done) and returns
                            // how many it covered, which is how far done moves on.
                            int filled = slots[start].Fill(worksheet.workbookSet, slots, start, cursor.method_55(), rowCount - done, formula);
                            // The cursor's run is unlinked after the fill and before the pending
                            // flags are cleared and the cell is marked dirty.
                            cursor.method_73().Unlink(cursor.method_13());
                            for (int k = 0; k < filled; k++)
                            {
                                slots[start + k].ClearPendingFlag();
                            }
                            calcEngine.MarkCellDirty(cursor.method_13());
                            done += filled;
                        }
                        else
                        {
                            RunStore.RunBounds[] bounds = cursor.method_15();
                            int boundIndex = cursor.method_13();
                            done += bounds[boundIndex].lastRow - cursor.method_55() + 1;
                        }
                    }
                }
            }

            /// <summary>
            /// A formula handed to a data series sink when Commit runs. Release and Apply both use
            /// the context's calcEngine.
            /// </summary>
            internal class PendingSink
            {
                private WorkbookContext workbookSet;
                private FormulaNodes.IDataSeriesSink sink;
                private FormulaNodes.FormulaNode formula;

                internal PendingSink(WorkbookContext context, FormulaNodes.IDataSeriesSink A_1, FormulaNodes.FormulaNode node)
                {
                    workbookSet = context;
                    sink = A_1;
                    formula = node;
                }

                internal void Release()
                {
                    if (formula != null)
                    {
                        formula.vmethod_49(workbookSet.calcEngine);
                    }
                }

                internal void Apply()
                {
                    sink.imethod_3(workbookSet.calcEngine, formula);
                }
            }

            internal partial class FillWriter
            {
                /// <summary>
                /// Holds fillValue for number fills; fillSource, fill count and fill offset are
                /// used by the other kinds.
                /// </summary>
                private double fillValue;
                private Worksheet2 worksheet;
                private FormulaNodes.FormulaNode fillSource;
                private CellPosition position;
                private RunStore.RunKind kind;

                internal FillWriter(Worksheet2 sheet, int A_1, int A_2, ref RunStore.RunFilter filter)
                {
                    worksheet = sheet;
                    position = new CellPosition(A_1, A_2);
                    // Runs for the column A_2 with A_1 as the row, the same cell that Release
                    // finds again through position.
                    RunStore store = sheet.GetColumnRuns(A_2);
                    kind = filter.Kind;
                    switch (kind)
                    {
                        case RunStore.RunKind.Number:
                            fillValue = filter.Number;
                            break;
                        case RunStore.RunKind.Formula:
                            // The reference taken here is given back in Release through
                            // vmethod_49.
                            fillSource = filter.method_7(sheet.method_69());
                            fillSource.AddRef();
                            break;
                        case RunStore.RunKind.Text:
                            SetFillCount(filter.Index);
                            // Release passes this same count to ReleaseAndNotify.
                            store.Sheet().ApplyFormat(GetFillCount(), store, A_1);
                            break;
                        case RunStore.RunKind.Boolean:
                            // Boolean fills keep only the filter's code; nothing is released for
                            // them, as with numbers.
                            SetFillOffset(filter.GetCode());
                            break;
                    }
                }

                /// <summary>
                /// Only formula and text fills hold anything to release. Setting kind to Error
                /// afterwards means a second Release matches no case and does nothing.
                /// </summary>
                internal void Release()
                {
                    RunStore store = worksheet.GetColumnRuns(position.Column());
                    switch (kind)
                    {
                        case RunStore.RunKind.Formula:
                            fillSource.vmethod_49(store.Context());
                            break;
                        case RunStore.RunKind.Text:
                            store.Rows()[GetFillCount()].ReleaseAndNotify(store, position.Row(), GetFillCount());
                            break;
                    }
                    kind = RunStore.RunKind.Error;
                }
            }
        }
    }
}
