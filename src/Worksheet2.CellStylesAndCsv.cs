/*
 * Serialises the worksheet's cells into sheetData XML, keeps the per-column cell style maps, and
 * reads and writes delimited text, along with small helpers for state flags, drawings and an
 * auto-filter column list. WriteSheetData walks the rows, using SortRowRange and MarkRowSpans to
 * learn which columns to visit and up to which row that answer holds, and writes each cell's
 * style, type, formula and value. Its per-column RowState array carries cached run positions and
 * shared-formula block data from row to row, and TryExtendSharedFormula fills in the block data
 * when a formula cell starts a block. WriteSheetData and ParseCsv both build text in the workbook
 * set's formulaBuffer and clear it before use.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using SpreadsheetGear;
using SpreadsheetGear.Advanced.Cells;

internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, IPrintable, IWorksheet, ISheet, IValues, ITabStyle, ITab
{
    /// <summary>
    /// A single IndexAction delegate bound to ThrowIfArrayFormula, created once in a static field
    /// so it can be reused without allocating a new delegate each time.
    /// </summary>
    private static IndexAction indexAction = new IndexAction(ThrowIfArrayFormula);
    /// <summary>
    /// A shared zero-length RangeMap array that can stand for an empty column map list without
    /// allocating one.
    /// </summary>
    private static RangeMap[] emptyColumnMaps = new RangeMap[0];

    /// <summary>
    /// Tries to grow a shared-formula block whose top-left cell is row A_1, column A_2, using
    /// WriteSheetData's per-column states A_6. It first walks down the anchor column while
    /// consecutive formula nodes are the same object as the anchor's, then widens to the right one
    /// column at a time. A_3 caps the last row, A_9 caps the cell count and A_8 is the minimum cell
    /// count for success. On success A_4 and A_5 get the block's last row and column and each
    /// covered column is tagged with share index A_7; on failure they echo A_1 and A_2.
    /// </summary>
    private bool TryExtendSharedFormula(RunStore.RangeCursor A_0, int A_1, int A_2, int A_3, out int A_4, out int A_5, RowState[] A_6, int A_7, int A_8, int A_9)
    {
        // Node index of the anchor cell; bounds[boundsIndex] supplies both the formula node and
        // the last row that node covers, which seeds boundEnd.
        int boundsIndex = A_0.method_13();
        RunStore.RunBounds[] bounds = GetWorkbookSet().GetStyleTables();
        FormulaNodes.FormulaNode formula = bounds[boundsIndex].method_37();
        int boundEnd = bounds[boundsIndex].lastRow;
        // Extension is tried only when the setting in workbookSet.noSharedFormulas is off, and only if the
        // current run reaches past the anchor row or the formula node is used more than once. A
        // single-use, single-row node has nothing to share.
        if (!workbookSet.noSharedFormulas && (A_1 < boundEnd || formula.GetUseCount() > 1u))
        {
            RunStore store = bounds[boundsIndex].rowBlocks;
            RunStore.RunSpec spec = store.runSegments.Items[A_6[A_2].Position];
            // Rows may not pass A_3 or the end of the anchor column's current run segment, because
            // later rows are looked up inside that segment by offset.
            int limit = Math.Min(A_3, spec.EndIndex());
            // Keeps a single column to at most A_9 rows. Example: A_1 = 10, run ending at 1000,
            // A_9 = 255: 1000 - 10 >= 255, so limit becomes 264 and the column covers rows 10 to
            // 264, 255 cells.
            if (limit - A_1 >= A_9)
            {
                limit = A_1 + A_9 - 1;
            }
            int lastRow;
            // Steps from node to node down the anchor column. Each pass either stops at limit, or
            // reads the node on the row just after boundEnd and goes on only if its method_37() is
            // the very same formula object, moving boundEnd to that node's lastRow. lastRow ends
            // as the last row of the unbroken stretch.
            while (true)
            {
                lastRow = Math.Min(limit, boundEnd);
                if (lastRow == limit)
                {
                    break;
                }
                // The slot is found by adding the row's offset from the segment's startIndex to
                // the segment's dataOffset.
                boundsIndex = store.resultSlotStore.items[spec.dataOffset + (lastRow + 1 - spec.startIndex)].GetNodeIndex();
                if (!ReferenceEquals(bounds[boundsIndex].method_37(), formula))
                {
                    break;
                }
                boundEnd = bounds[boundsIndex].lastRow;
            }
            int lastColumn = A_2;
            RunStore.RunCursor cursor = default(RunStore.RunCursor);
            // Widens one column at a time. The loop stops before the area would reach A_9 cells,
            // or when the next column is still covered by an earlier shared block (its SharedLastRow
            // is at or past the anchor row).
            for (; lastColumn + 1 < A_6.Length; lastColumn++)
            {
                // Tests the area as if one more column were added. Example: 100 rows and A_9 =
                // 255: the first neighbour gives 2 * 100 = 200, which is allowed; the next would
                // give 3 * 100 = 300, so widening stops at two columns.
                if ((lastColumn - A_2 + 2) * (lastRow - A_1 + 1) >= A_9 || A_6[lastColumn + 1].SharedLastRow >= A_1)
                {
                    break;
                }
                store = columnStores[lastColumn + 1];
                // SetAndLocate updates the neighbour's cached Position in A_6 by ref, so this
                // lookup starts from where WriteSheetData left that column.
                cursor.SetAndLocate(store, ref A_6[lastColumn + 1].Position, A_1);
                // A neighbouring column can join only if it holds a formula run (Formula) at the
                // anchor row, and that run reaches at least to lastRow.
                if (cursor.Kind != RunStore.RunKind.Formula)
                {
                    break;
                }
                spec = store.runSegments.Items[cursor.SegmentIndex];
                if (spec.EndIndex() < lastRow)
                {
                    break;
                }
                // Walks the neighbour column node by node from the anchor row; every node up to
                // lastRow must be the same formula object. A different node leaves scanRow at or
                // below lastRow, which rejects this column and ends the widening.
                int scanRow = A_1;
                while (true)
                {
                    boundsIndex = store.resultSlotStore.items[spec.dataOffset + (scanRow - spec.startIndex)].GetNodeIndex();
                    if (!ReferenceEquals(bounds[boundsIndex].method_37(), formula))
                    {
                        break;
                    }
                    scanRow = bounds[boundsIndex].lastRow + 1;
                    if (scanRow > lastRow)
                    {
                        break;
                    }
                }
                if (scanRow <= lastRow)
                {
                    break;
                }
            }
            // A_8 is the minimum size; with WriteSheetData's value of 2, a lone cell never becomes
            // a shared block and keeps its own formula text.
            if ((lastRow - A_1 + 1) * (lastColumn - A_2 + 1) >= A_8)
            {
                A_4 = lastRow;
                A_5 = lastColumn;
                // Records the block on each covered column so later rows emit only the "t"/"si"
                // reference: SharedLastRow is the last covered row, SharedRow is the shared index,
                // and SharedColumn is the first column.
                for (int i = A_2; i <= lastColumn; i++)
                {
                    A_6[i].SharedLastRow = lastRow;
                    A_6[i].SharedRow = A_7;
                    A_6[i].SharedColumn = (short)A_2;
                }
                return true;
            }
        }
        // On failure the outputs describe only the anchor cell, and the Shared fields in A_6 are
        // untouched, though cursor Position values moved during the scan stay moved.
        A_4 = A_1;
        A_5 = A_2;
        return false;
    }

    /// <summary>
    /// Writes the sheetData element for rows 0 up to RowBoundary. Column bounds come from
    /// SortRowRange and style spans from MarkRowSpans, each worked out again only when the row
    /// reaches the boundary they returned. Rows with nothing to record are skipped in bulk. Each
    /// cell with stored content gets its style, value type, optional formula element and value;
    /// cells that carry only a style are written as empty c elements.
    /// </summary>
    internal void WriteSheetData(ElementWriter2 xmlWriter)
    {
        // One RowState per column store, kept across all rows: Position caches each column's run
        // lookup and the Shared fields describe the shared-formula block, if any, that covers the
        // column.
        RowState[] states = new RowState[columnStores.Length];
        // When workbookSet.isEnabled is set, the step is so large that lastRowWritten + addressStep never
        // equals the current index, so every row and cell gets an explicit "r". Otherwise "r" is
        // written only when an index is skipped.
        int addressStep = workbookSet.isEnabled ? 1073741823 : 1;
        for (int i = 0; i < states.Length; i++)
        {
            // -1 means no block, so row 0 is already past SharedLastRow and the first formula in
            // every column may start a block.
            states[i].SharedLastRow = -1;
        }
        // Next si value to hand out; it grows by one per block recorded, so blocks are numbered 0,
        // 1, 2 in the order their top-left cells are written.
        int sharedIndex = 0;
        XmlWriter writer = xmlWriter.Writer();
        writer.WriteStartElement("sheetData");
        FormulaNodes.ResultWriter result = new FormulaNodes.ResultWriter();
        // The default flags get the same 0xFEFF mask as each row's flags, so the equality test in
        // the skip check compares like with like.
        RowFlags defaultRowFlags = (RowFlags)(ushort)(this.rowFlagMap.GetDefaultValue() & 0xFEFF);
        int lastRowWritten = -1;
        int firstColumn = formattedRange.FirstColumn();
        int lastColumn = formattedRange.LastColumn();
        RunStore.RunCursor cursor = default(RunStore.RunCursor);
        RunStore.RangeCursor rangeCursor = RunStore.RangeCursor.smethod_0();
        // Until row reaches formattedRange.Top(), dataFirstColumn 1 and dataLastColumn 0 form an
        // empty column range, so earlier rows are written only for their own row formatting.
        int nextDataRow = formattedRange.Top();
        int nextSpanRow = nextDataRow;
        int dataFirstColumn = 1;
        int dataLastColumn = 0;
        CellIndex spans = default(CellIndex);
        // spans marks the column runs MarkRowSpans found with content for the current stretch of
        // rows, and is handed to SearchCellForward for the style-only cells.
        spans.Reset(false, SpreadsheetLimits.MaxColumnIndex);
        for (int row = 0; row < SpreadsheetLimits.RowBoundary; row++)
        {
            if (row >= nextDataRow)
            {
                // Narrows the column bounds for this row and moves nextDataRow to the row where
                // they must be worked out again.
                SortRowRange(ref firstColumn, ref lastColumn, ref nextDataRow, ref dataFirstColumn, ref dataLastColumn, row);
            }
            if (row >= nextSpanRow)
            {
                // Rebuilds spans and moves nextSpanRow to the next row where some column's style
                // or content boundary changes.
                MarkRowSpans(firstColumn, lastColumn, ref nextSpanRow, ref spans, row);
            }
            int column = dataFirstColumn;
            int endColumn = dataLastColumn;
            int height = rowHeights.GetValue(row);
            RowFlags rowFlags = (RowFlags)(ushort)(this.rowFlagMap.GetValue(row) & 0xFEFF);
            CellFormat2 rowStyle = rowFormatMap[row];
            // With no cells to visit, a row style that is just the column default, while no column
            // has its own style, adds nothing, so it is dropped and cannot by itself force a row
            // element.
            if (column > endColumn && ReferenceEquals(rowStyle, columnFormatMap.DefaultValue()) && columnFormatMap.IsEmpty())
            {
                rowStyle = null;
            }
            // A height counts only when the CustomHeight flag is set and the height differs from
            // the default.
            if (column > endColumn && ((rowFlags & RowFlags.CustomHeight) == 0 || height == rowHeights.GetDefaultValue()) && rowFlags == defaultRowFlags && rowStyle == null)
            {
                // Jumps over the longest stretch where none of the inputs can change: the next
                // data row and the next boundary of the format, flag and height maps. Example:
                // 500, 100, 2000 and 1000 give row = 99, and the loop's increment resumes at row
                // 100.
                row = ArrayUtil.Min(nextDataRow, rowFormatMap.NextBoundary(row), this.rowFlagMap.NextBoundary(row), rowHeights.NextBoundary(row)) - 1;
                continue;
            }
            writer.WriteStartElement("row");
            // With addressStep 1, a row that directly follows the last written row omits r because
            // its number is implied; after any gap r is written as the 1-based row number.
            if (lastRowWritten + addressStep != row)
            {
                xmlWriter.WriteIntAttribute("r", row + 1);
            }
            lastRowWritten = row;
            // Written as height divided by 20, so a stored 300 becomes 15; also written at the
            // default height when CustomWidthFlag is set in either flag set.
            if (height != rowHeights.GetDefaultValue() || ((int)(rowFlags | defaultRowFlags) & CustomWidthFlag) != 0)
            {
                xmlWriter.WriteDoubleAttribute("ht", height / 20d);
            }
            if ((rowFlags & RowFlags.Hidden) != 0)
            {
                xmlWriter.WriteBoolAttribute("hidden", true);
            }
            if ((rowFlags & RowFlags.CustomHeight) != 0)
            {
                xmlWriter.WriteBoolAttribute("customHeight", true);
            }
            if ((rowFlags & RowFlags.OutlineLevelMask) != 0)
            {
                // The outline level is the low three bits of the flags, giving 0 to 7.
                xmlWriter.WriteIntAttribute("outlineLevel", (int)rowFlags & 7);
            }
            if ((rowFlags & RowFlags.Collapsed) != 0)
            {
                xmlWriter.WriteBoolAttribute("collapsed", true);
            }
            if ((rowFlags & RowFlags.ThickTop) != 0)
            {
                xmlWriter.WriteBoolAttribute("thickTop", true);
            }
            if ((rowFlags & RowFlags.ThickBottom) != 0)
            {
                xmlWriter.WriteBoolAttribute("thickBot", true);
            }
            if (rowStyle != null)
            {
                // customFormat is written for any row style, but s only when GetIndex2() is
                // non-zero.
                if (rowStyle.GetIndex2() != 0)
                {
                    xmlWriter.WriteIntAttribute("s", rowStyle.Index());
                }
                xmlWriter.WriteBoolAttribute("customFormat", true);
            }
            // Starting at -1 means the first cell of a row omits r only when it sits in column 0,
            // the same rule as for rows.
            int lastColumnWritten = -1;
            CellFormat2 cellStyle = null;
            for (; column <= endColumn; column++)
            {
                int searchEnd;
                // Columns past the end of columnStores have no stored cells, so they go straight
                // to the style-only search.
                if (column < states.Length)
                {
                    RunStore store = columnStores[column];
                    // The cached Position is passed by ref and updated, so each column's lookup
                    // carries over from one row to the next.
                    cursor.SetAndLocate(store, ref states[column].Position, row);
                    // Any run kind other than Error is written in full here as a cell with stored
                    // content; an Error run falls through to the style-only path below.
                    if (cursor.Kind != RunStore.RunKind.Error)
                    {
                        if (cursor.Kind == RunStore.RunKind.Formula)
                        {
                            // Points the range cursor at the formula run so that FormulaAtCursor
                            // and the formula text calls below read this cell.
                            rangeCursor.method_7(store, ref cursor);
                        }
                        cellStyle = GetCellAt(row, column);
                        writer.WriteStartElement("c");
                        if (lastColumnWritten + addressStep != column)
                        {
                            writer.WriteAttributeString("r", workbookSet.GetAddress(row, column));
                        }
                        lastColumnWritten = column;
                        int styleIndex = cellStyle.Index();
                        if (styleIndex != 0)
                        {
                            xmlWriter.WriteIntAttribute("s", styleIndex);
                        }
                        // Fills result with the cell's value; the first switch uses it for the t
                        // attribute and the second for the v element, so the attribute is written
                        // before any child element.
                        store.runSegments.Items[cursor.SegmentIndex].VisitCell(store, row, result, false);
                        // Numbers need no t. Text is s for a constant, whose v is a string index,
                        // and str for a formula result written inline. Booleans get b; every other
                        // kind is tagged e.
                        switch (result.GetKind())
                        {
                            case FormulaNodes.ArgumentKind.Number2:
                                break;

                            case FormulaNodes.ArgumentKind.Name2:
                                writer.WriteAttributeString("t", cursor.Kind != RunStore.RunKind.Formula ? "s" : "str");
                                break;

                            case FormulaNodes.ArgumentKind.Boolean:
                                writer.WriteAttributeString("t", "b");
                                break;

                            default:
                                writer.WriteAttributeString("t", "e");
                                break;
                        }
                        if (cursor.Kind == RunStore.RunKind.Formula)
                        {
                            FormulaNodes.FormulaNode formula = rangeCursor.FormulaAtCursor();
                            // Any one of the three checks makes the formula always-calculate,
                            // which adds aca on array and data-table masters and ca on formula
                            // elements.
                            bool alwaysCalculate = formula.IsUnevaluated() | rangeCursor.method_73().IsCollapsed() | rangeCursor.method_71();
                            if (formula.IsRange())
                            {
                                CellRange arrayBounds = formula.GetBounds();
                                // Only the array's top-left cell carries the formula text and its
                                // ref range; other cells of the array get no f element unless
                                // alwaysCalculate, and then only an empty one with ca.
                                if (arrayBounds.Top() == row && arrayBounds.FirstColumn() == column)
                                {
                                    xmlWriter.WriteStartElement("f");
                                    xmlWriter.WriteStringAttribute("t", "array");
                                    if (alwaysCalculate)
                                    {
                                        xmlWriter.WriteBoolAttribute("aca", true);
                                    }
                                    xmlWriter.WriteBufferAttributeByValue("ref", workbookSet.GetAddressBuffer(arrayBounds.Top(), arrayBounds.FirstColumn(), arrayBounds.Bottom(), arrayBounds.LastColumn()));
                                    if (alwaysCalculate)
                                    {
                                        xmlWriter.WriteBoolAttribute("ca", true);
                                    }
                                    // formulaBuffer is shared workbook state, so it is cleared
                                    // before method_69 writes this formula's A1 text into it.
                                    workbookSet.formulaBuffer.SetLength(0);
                                    rangeCursor.method_69(ref workbookSet.calcEngine.Context.State, ref workbookSet.formulaBuffer, ReferenceStyle.A1, false);
                                    xmlWriter.WriteBufferFrom(ref workbookSet.formulaBuffer, 1);
                                    xmlWriter.CloseElement();
                                }
                                else if (alwaysCalculate)
                                {
                                    xmlWriter.WriteStartElement("f");
                                    xmlWriter.WriteBoolAttribute("ca", true);
                                    xmlWriter.CloseElement();
                                }
                            }
                            else if (formula.IsMultiCell())
                            {
                                FormulaNodes.CellRangeNode table = (FormulaNodes.CellRangeNode)formula;
                                CellRange tableBounds = table.GetBounds2();
                                int tableRow = tableBounds.Top();
                                int tableColumn = tableBounds.FirstColumn();
                                // As with arrays, only the table's top-left cell writes the
                                // dataTable element; the other cells get no f element.
                                if (tableRow == row && tableColumn == column)
                                {
                                    xmlWriter.WriteStartElement("f");
                                    xmlWriter.WriteStringAttribute("t", "dataTable");
                                    if (alwaysCalculate)
                                    {
                                        xmlWriter.WriteBoolAttribute("aca", true);
                                    }
                                    xmlWriter.WriteBufferAttributeByValue("ref", workbookSet.GetAddressBuffer(tableRow, tableColumn, tableBounds.Bottom(), tableBounds.LastColumn()));
                                    // dt2D needs both IsWholeRow and IsRightBounded, and r2 is
                                    // written only then, while dtr follows IsWholeRow alone.
                                    bool twoDimensional = table.IsWholeRow() & table.IsRightBounded();
                                    xmlWriter.WriteBoolAttribute("dt2D", twoDimensional);
                                    xmlWriter.WriteBoolAttribute("dtr", table.IsWholeRow());
                                    if (table.startInvalid)
                                    {
                                        xmlWriter.WriteBoolAttribute("del1", true);
                                    }
                                    if (table.endInvalid)
                                    {
                                        xmlWriter.WriteBoolAttribute("del2", true);
                                    }
                                    xmlWriter.WriteRangeAttribute("r1", table.GetTopLeft());
                                    if (twoDimensional)
                                    {
                                        xmlWriter.WriteRangeAttribute("r2", table.GetBottomRight());
                                    }
                                    if (alwaysCalculate)
                                    {
                                        xmlWriter.WriteBoolAttribute("ca", true);
                                    }
                                    xmlWriter.CloseElement();
                                }
                            }
                            else
                            {
                                xmlWriter.WriteStartElement("f");
                                if (alwaysCalculate)
                                {
                                    xmlWriter.WriteBoolAttribute("ca", true);
                                }
                                // SharedLastRow below this row means no recorded block covers the
                                // cell, so it writes full formula text and may start a new block.
                                // Formulas that RequiresEvaluation are never shared. The call
                                // passes MaxRowIndex as the row cap, 2 as the minimum and 255 as
                                // the maximum cell count.
                                if (states[column].SharedLastRow < row)
                                {
                                    int sharedLastRow;
                                    int sharedLastColumn;
                                    if (!rangeCursor.FormulaAtCursor().RequiresEvaluation() && TryExtendSharedFormula(rangeCursor, row, column, SpreadsheetLimits.MaxRowIndex, out sharedLastRow, out sharedLastColumn, states, sharedIndex, 2, 255))
                                    {
                                        xmlWriter.WriteStringAttribute("t", "shared");
                                        xmlWriter.WriteIntAttribute("si", sharedIndex);
                                        xmlWriter.WriteBufferAttributeByValue("ref", workbookSet.GetAddressBuffer(row, column, sharedLastRow, sharedLastColumn));
                                        sharedIndex++;
                                    }
                                    // The text is written whether or not a block was started; with
                                    // a block this cell is its master, which later cells name only
                                    // by si.
                                    workbookSet.formulaBuffer.SetLength(0);
                                    rangeCursor.method_69(ref workbookSet.calcEngine.Context.State, ref workbookSet.formulaBuffer, ReferenceStyle.A1, false);
                                    xmlWriter.WriteBufferFrom(ref workbookSet.formulaBuffer, 1);
                                }
                                else
                                {
                                    // Inside a block only the reference is written; SharedRow
                                    // holds the si given when TryExtendSharedFormula recorded the
                                    // block.
                                    xmlWriter.WriteStringAttribute("t", "shared");
                                    xmlWriter.WriteIntAttribute("si", states[column].SharedRow);
                                }
                                xmlWriter.CloseElement();
                            }
                        }
                        switch (result.GetKind())
                        {
                            case FormulaNodes.ArgumentKind.Number2:
                                xmlWriter.WriteRawDoubleElement("v", result.NumericValue);
                                break;

                            case FormulaNodes.ArgumentKind.Name2:
                                // A constant's value is its integerStore entry mapped through the
                                // package context's MapSheetId; a formula's text result is written
                                // from result's own buffer.
                                if (cursor.Kind != RunStore.RunKind.Formula)
                                {
                                    writer.WriteStartElement("v");
                                    writer.WriteValue(xmlWriter.PackageContext().MapSheetId(store.integerStore.items[cursor.Index]));
                                    writer.WriteEndElement();
                                }
                                else
                                {
                                    xmlWriter.WriteBufferElement("v", ref result.struct98_0);
                                }
                                break;

                            case FormulaNodes.ArgumentKind.Boolean:
                                writer.WriteElementString("v", result.method_12() ? "1" : "0");
                                break;

                            // Of the kinds tagged e in the first switch, only ErrorValue writes a
                            // v element, using the formatter's error text.
                            case FormulaNodes.ArgumentKind.ErrorValue:
                                writer.WriteElementString("v", GetFormatter().ErrorText(result.method_0()));
                                break;
                        }
                        writer.WriteEndElement();
                        continue;
                    }
                }
                // SearchCellForward returns a style and searchEnd, the last column of a run; every
                // column from here to searchEnd is written as an empty c with that one style.
                cellStyle = SearchCellForward(row, column, out searchEnd, ref spans);
                if (cellStyle != null)
                {
                    while (true)
                    {
                        writer.WriteStartElement("c");
                        if (lastColumnWritten + addressStep != column)
                        {
                            writer.WriteAttributeString("r", workbookSet.GetAddress(row, column));
                        }
                        lastColumnWritten = column;
                        int styleIndex = cellStyle.Index();
                        if (styleIndex != 0)
                        {
                            xmlWriter.WriteIntAttribute("s", styleIndex);
                        }
                        writer.WriteEndElement();
                        if (column == searchEnd)
                        {
                            break;
                        }
                        column++;
                    }
                    continue;
                }
                // A null style means nothing to write up to searchEnd, and the loop's increment
                // resumes at searchEnd + 1.
                column = searchEnd;
            }
            writer.WriteEndElement();
        }
        writer.WriteEndElement();
    }

    /// <summary>
    /// Works out the columns to visit on row A_5. The first two loops drop columns failing
    /// HasDataAt from the left and right ends, and those drops are written back to A_0 and A_1, so
    /// later calls start from the narrowed range. The last two loops trim A_3 and A_4 further to
    /// columns where TryGetNextChange succeeds, without writing back. A_2 starts at RowBoundary and
    /// goes by ref to TryGetNextChange, so those calls decide when WriteSheetData calls this again.
    /// </summary>
    private void SortRowRange(ref int A_0, ref int A_1, ref int A_2, ref int A_3, ref int A_4, int A_5)
    {
        A_2 = SpreadsheetLimits.RowBoundary;
        A_3 = A_0;
        A_4 = A_1;
        while (true)
        {
            if (A_3 > A_4)
            {
                return;
            }
            if (HasDataAt(A_5, A_3))
            {
                break;
            }
            A_3 = A_3 + 1;
            A_0 = A_3;
        }
        while (A_4 > A_3 && !HasDataAt(A_5, A_4))
        {
            A_4 = A_4 - 1;
            A_1 = A_4;
        }
        while (A_3 <= A_4 && !TryGetNextChange(A_5, A_3, ref A_2))
        {
            A_3 = A_3 + 1;
        }
        // When no column qualifies, A_3 > A_4 leaves an empty range and the right-hand trim is
        // skipped.
        if (A_3 > A_4)
        {
            return;
        }
        while (A_4 > A_3 && !TryGetNextChange(A_5, A_4, ref A_2))
        {
            A_4 = A_4 - 1;
        }
    }

    /// <summary>
    /// Rebuilds A_3 for row A_4 over columns from A_0 up to the smaller of A_1 + 1 and the longer
    /// column array. A column has content when its style range at this row has a style or its store
    /// reports content through TryGetNextBoundary. Each unbroken run of such columns is set true in
    /// A_3, and A_2 is lowered to the nearest row where any visited column's style range or store
    /// boundary changes.
    /// </summary>
    private void MarkRowSpans(int A_0, int A_1, ref int A_2, ref CellIndex A_3, int A_4)
    {
        A_3.Clear();
        A_2 = SpreadsheetLimits.RowBoundary;
        // int.MaxValue means no run is open.
        int spanStart = int.MaxValue;
        int limit = Math.Max(columnCellFormats.Length, columnStores.Length);
        if (A_1 + 1 < limit)
        {
            limit = A_1 + 1;
        }
        int column = A_0;
        while (true)
        {
            bool hasContent = false;
            if (column < columnCellFormats.Length)
            {
                int start;
                int end;
                CellFormat2 style;
                columnCellFormats[column].TryGetRange(A_4, out start, out end, out style);
                hasContent = style != null;
                // end is the last row of the style range holding A_4, so the spans may change at
                // end + 1. Example: a range over rows 10 to 49 caps A_2 at 50.
                if (end + 1 < A_2)
                {
                    A_2 = end + 1;
                }
            }
            if (column < columnStores.Length)
            {
                int next;
                hasContent |= columnStores[column].TryGetNextBoundary(A_4, out next);
                if (next < A_2)
                {
                    A_2 = next;
                }
            }
            if (hasContent)
            {
                if (spanStart > column)
                {
                    spanStart = column;
                }
                column++;
                continue;
            }
            // A run is closed only when a column without content follows it; spanStart < column
            // means one is open.
            if (spanStart < column)
            {
                A_3.Set(spanStart, column - 1, true);
                spanStart = int.MaxValue;
            }
            if (++column > limit)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Stores format as the style of row A_0, column A_1. A null style for a column past the array
    /// is dropped without growing it, since such a column holds no stored styles to clear.
    /// </summary>
    internal void SetCellStyle(int A_0, int A_1, CellFormat2 format)
    {
        if (A_1 >= columnCellFormats.Length)
        {
            if (format == null)
            {
                return;
            }
            GrowColumns(A_1);
        }
        columnCellFormats[A_1][A_0] = format;
    }

    /// <summary>
    /// Same as SetCellStyle, but for rows A_0 through A_2 of column A_1.
    /// </summary>
    internal void SetCellStyleRange(int A_0, int A_1, int A_2, CellFormat2 format)
    {
        if (A_1 >= columnCellFormats.Length)
        {
            if (format == null)
            {
                return;
            }
            GrowColumns(A_1);
        }
        columnCellFormats[A_1].SetRange(A_0, A_2, format);
    }

    /// <summary>
    /// Applies format to rows A_0 to A_2 in columns A_1 to A_3. A non-null style grows the array to
    /// reach A_3; a null one clamps A_3 to the last existing column instead, so clearing never
    /// allocates. The loop advances A_1 itself.
    /// </summary>
    internal void SetColumnStyleRange(int A_0, int A_1, int A_2, int A_3, CellFormat2 format)
    {
        if (A_3 >= columnCellFormats.Length)
        {
            if (format != null)
            {
                GrowColumns(A_3);
            }
            else
            {
                A_3 = columnCellFormats.Length - 1;
            }
        }
        for (; A_1 <= A_3; A_1++)
        {
            columnCellFormats[A_1].SetRange(A_0, A_2, format);
        }
    }

    /// <summary>
    /// Stores format only where it differs from what the cell would inherit: the row's style if it
    /// has one, otherwise the column's. The same object as the inherited style stores null so the
    /// cell keeps following its row or column; the test is by reference, so an equal but distinct
    /// object is still stored.
    /// </summary>
    internal void SetEffectiveCellStyle(int A_0, int A_1, CellFormat2 format)
    {
        CellFormat2 inherited = rowFormatMap[A_0];
        if (inherited == null)
        {
            inherited = columnFormatMap[A_1];
        }
        SetCellStyle(A_0, A_1, !ReferenceEquals(format, inherited) ? format : null);
    }

    /// <summary>
    /// Maps each ValueError to the ErrorCode of the same name; any other value becomes NA.
    /// </summary>
    internal static ErrorCode ToErrorCode(ValueError A_0)
    {
        switch (A_0)
        {
            case ValueError.Null:
                return ErrorCode.Null;
            case ValueError.Div0:
                return ErrorCode.Div0;
            case ValueError.Value:
                return ErrorCode.Value;
            case ValueError.Ref:
                return ErrorCode.Ref;
            case ValueError.Name:
                return ErrorCode.Name;
            case ValueError.Num:
                return ErrorCode.Num;
            case ValueError.NA:
                return ErrorCode.NA;
            default:
                return ErrorCode.NA;
        }
    }

    /// <summary>
    /// Grows columnCellFormats only when A_0 is past its end; it never shrinks it.
    /// </summary>
    private void EnsureColumn(int A_0)
    {
        if (A_0 >= columnCellFormats.Length)
        {
            GrowColumns(A_0);
        }
    }

    /// <summary>
    /// Returns the run infos of column A_1 at row A_0, or null when there is no store for that
    /// column.
    /// </summary>
    private CharBuffer.TextRun[] GetRowSpans(int A_0, int A_1)
    {
        if (A_1 < columnStores.Length)
        {
            return columnStores[A_1].GetRunInfos(A_0);
        }
        return null;
    }

    private void GrowColumns(int A_0)
    {
        // The new length is computed by WorksheetBase.GrowLength from the requested column, the
        // current length and dimensionLastColumn, capped at 16384. New columns start with the
        // default style over rows 0 to 1048575.
        RangeMap[] columns = new RangeMap[WorksheetBase.GrowLength(A_0, columnCellFormats.Length, dimensionLastColumn, SpreadsheetLimits.ColumnBoundary)];
        // Existing column maps are copied across before the new array replaces the old one.
        ArrayUtil.CopyElements(columnCellFormats, columns, columnCellFormats.Length);
        for (int i = columnCellFormats.Length; i < columns.Length; i++)
        {
            columns[i].Initialize(parentWorkbook.method_70(), null, SpreadsheetLimits.MaxRowIndex);
        }
        columnCellFormats = columns;
    }

    /// <summary>
    /// Returns the first shape's chart, first adding a 320 by 240 chart at position 0, 0 when the
    /// sheet has no shapes. When shapes already exist, the first one's Chart is cast to
    /// ChartAdapter, which throws InvalidCastException if it is of another type.
    /// </summary>
    internal ChartAdapter GetOrCreateChart()
    {
        DrawingTypes.ShapeImpl.ShapeCollection collection = GetShapes();
        if (shapes.Count == 0)
        {
            collection.AddChart(0d, 0d, 320d, 240d);
        }
        return (ChartAdapter)collection[0].Chart;
    }

    internal void MarkRecalcPending()
    {
        recalcPending = true;
    }

    /// <summary>
    /// These helpers test, set and clear two bits of stateFlags: Flag0 is ValidationShapePending
    /// and Flag1 is AutoFilterPending.
    /// </summary>
    private bool IsFlag0Set()
    {
        return (stateFlags & SheetStateFlags.ValidationShapePending) != 0;
    }

    private void SetFlag0()
    {
        stateFlags |= SheetStateFlags.ValidationShapePending;
    }

    /// <summary>
    /// Assigns rather than ORs, so both pending bits end up set and every other bit of stateFlags
    /// is cleared.
    /// </summary>
    private void ResetStateFlags()
    {
        stateFlags = SheetStateFlags.ValidationShapePending | SheetStateFlags.AutoFilterPending;
    }

    private void ClearFlag0()
    {
        stateFlags &= ~SheetStateFlags.ValidationShapePending;
    }

    private bool IsFlag1Set()
    {
        return (stateFlags & SheetStateFlags.AutoFilterPending) != 0;
    }

    private void SetFlag1()
    {
        stateFlags |= SheetStateFlags.AutoFilterPending;
    }

    private void ClearFlag1()
    {
        stateFlags &= ~SheetStateFlags.AutoFilterPending;
    }

    /// <summary>
    /// Returns storedCellRange without recalculating it; SaveCsv calls RecalculateUsedRange itself
    /// before reading the range.
    /// </summary>
    internal CellRange GetUsedRange()
    {
        return storedCellRange;
    }

    internal int ObjectCount()
    {
        return ConditionalFormats.Count;
    }

    internal bool ContainsShape(DrawingTypes.ShapeImpl shape)
    {
        return DataValidations.TryMatchShape(shape);
    }

    /// <summary>
    /// Lays out the sheet's shapes for the range A_2, doing nothing when shapes is null. bounds
    /// starts as A_2 and grows to include each merged area that overlaps A_2; every area is tested
    /// against A_2 itself, not the grown bounds, in a single pass. showDrawings is false only when
    /// the workbook's DisplayDrawingObjects is Hide, and isLoading is set only while LayOutShapes
    /// runs.
    /// </summary>
    internal void RenderDrawings(IShapeLayout A_0, ViewMetrics metrics, ref CellRange A_2)
    {
        if (shapes != null)
        {
            CellRange bounds = A_2;
            for (int i = 0; i < mergedAreaCount; i++)
            {
                if (A_2.OverlapsRange(struct96_0[i]))
                {
                    bounds.GrowToInclude(struct96_0[i]);
                }
            }
            isLoading = true;
            bool showDrawings = parentWorkbook.DisplayDrawingObjects != DisplayDrawingObjects.Hide;
            shapes.LayOutShapes(A_0, metrics, showDrawings, ref A_2, ref bounds);
            isLoading = false;
        }
    }

    /// <summary>
    /// The keyed set hashes with base.GetHashCode(), bypassing any override in this class, while
    /// equivalence goes through IsSameSheet.
    /// </summary>
    int IKeyedSet<Worksheet2>.GetBaseHashCode()
    {
        return base.GetHashCode();
    }

    bool IKeyedSet<Worksheet2>.IsEquivalentTo(Worksheet2 sheet)
    {
        return IsSameSheet(sheet);
    }

    private void RenderDrawingObjects(ElementWriter2 writer)
    {
        DrawingTypes.ShapeImpl.ShapeCollection.DrawingPart.Write(shapes, writer);
    }

    /// <summary>
    /// Static import and export of delimited text: ParseCsv hands each field to the sheet's entry
    /// parsing, and SaveCsv writes each cell's formatted display text.
    /// </summary>
    internal class CsvFile
    {
        /// <summary>
        /// Built on first use by GetCp1252Map and reused after that; SaveCsv consults it only for
        /// characters at or above 0x100 when A_4 is false.
        /// </summary>
        private static System.Collections.Generic.Dictionary<char, byte> cp1252Map;

        /// <summary>
        /// Reads characters until source returns -1 and fills cells from row 0, column 0. A field
        /// ends at A_2, CR, LF or end of input; A_2 moves to the next column and a line break to
        /// column 0 of the next row. Empty fields store nothing, so with A_2 = ',' the line a,,b
        /// puts a in column 0 and b in column 2. Fields are built in the shared
        /// workbookSet.formulaBuffer, cleared at the start and after each field.
        /// </summary>
        internal static void ParseCsv(Worksheet2 sheet, CsvSource source, char A_2)
        {
            int row = 0;
            int column = 0;
            CharBuffer text = sheet.workbookSet.formulaBuffer;
            text.SetLength(0);
            // ScanEntryChar updates both flags for each kept character, they go to TrySetEntry
            // with the field, and they are reset for every field.
            bool atBeginning = false;
            bool atStart = false;
            int ch;
            do
            {
                ch = source.Read();
                if (ch == -1 || ch == 10 || ch == 13 || ch == A_2)
                {
                    // Throws IOException when a field lands past the sheet limits: a row past
                    // MaxRowIndex that has text, any row past RowBoundary, or a column past
                    // MaxColumnIndex.
                    if (row > SpreadsheetLimits.MaxRowIndex && text.Length() != 0 || row > SpreadsheetLimits.RowBoundary || column > SpreadsheetLimits.MaxColumnIndex)
                    {
                        throw new IOException("File too big.");
                    }
                    if (text.Length() != 0)
                    {
                        // A leading apostrophe goes through SetTextInternal instead of normal entry
                        // parsing.
                        if (text.CharAt(0) == '\'')
                        {
                            sheet.SetTextInternal(row, column, ref text);
                        }
                        else
                        {
                            bool added;
                            sheet.TrySetEntry(row, column, text, ReferenceStyle.A1, atBeginning, atStart, out added, false);
                        }
                    }
                    text.SetLength(0);
                    atBeginning = false;
                    atStart = false;
                    if (ch == A_2)
                    {
                        column++;
                    }
                    if (ch == 13 || ch == 10)
                    {
                        row++;
                        column = 0;
                        // A CR directly followed by LF counts as one line break, so Windows line
                        // endings do not add empty rows.
                        if (ch == 13 && source.PeekNonZero() == 10)
                        {
                            source.Read();
                        }
                    }
                }
                else if (ch == 34 && text.IsEmpty())
                {
                    // A double quote opens a quoted section only as a field's first character.
                    // Inside it separators and line breaks are plain text, a doubled quote adds
                    // one quote, and a single quote closes the section; anything after the closing
                    // quote is appended as unquoted text until the field ends.
                    while (true)
                    {
                        ch = source.Read();
                        if (ch == 34)
                        {
                            if (source.PeekNonZero() != 34)
                            {
                                break;
                            }
                            source.Read();
                        }
                        // Inside quotes NUL and CR are dropped, so a quoted CRLF keeps only the
                        // LF; characters past MaxTextLength are dropped without any error.
                        if (text.Length() < SpreadsheetLimits.MaxTextLength && ch != 0 && ch != 13)
                        {
                            CharBuffer.ScanEntryChar((char)ch, ref atBeginning, ref atStart);
                            text.Append((char)ch);
                        }
                        if (ch == -1)
                        {
                            break;
                        }
                    }
                }
                else if (text.Length() < SpreadsheetLimits.MaxTextLength && ch != 0)
                {
                    // Outside quotes only NUL is dropped, under the same MaxTextLength cap.
                    CharBuffer.ScanEntryChar((char)ch, ref atBeginning, ref atStart);
                    text.Append((char)ch);
                }
            }
            while (ch >= 0);
        }

        /// <summary>
        /// Creates the table lazily and caches it in cp1252Map, so every later call returns the
        /// same dictionary.
        /// </summary>
        private static System.Collections.Generic.Dictionary<char, byte> GetCp1252Map()
        {
            if (cp1252Map == null)
            {
                cp1252Map = new System.Collections.Generic.Dictionary<char, byte>(27)
                {
                    { 'Œ', 0x8c },
                    { 'œ', 156 },
                    { 'Š', 0x8a },
                    { 'š', 0x9a },
                    { 'Ÿ', 0x9f },
                    { 'Ž', 0x8e },
                    { 'ž', 0x9e },
                    { 'ƒ', 0x83 },
                    { 'ˆ', 0x88 },
                    { '˜', 0x98 },
                    { '–', 150 },
                    { '—', 0x97 },
                    { '‘', 0x91 },
                    { '’', 0x92 },
                    { '‚', 130 },
                    { '“', 0x93 },
                    { '”', 0x94 },
                    { '„', 0x84 },
                    { '†', 0x86 },
                    { '‡', 0x87 },
                    { '•', 0x95 },
                    { '…', 0x85 },
                    { '‰', 0x89 },
                    { '‹', 0x8b },
                    { '›', 0x9b },
                    { '€', 0x80 },
                    { '™', 0x99 }
                };
            }
            return cp1252Map;
        }

        /// <summary>
        /// Writes area, or the recalculated used range when area is null, with A_5 between fields
        /// and CR LF after every row, the last included. Each cell's text is its value formatted by
        /// the cell's number format with the window's DisplayZeros setting; empty cells write
        /// nothing but keep their separators. A_4 true writes three prefix bytes and sends
        /// characters from 0x80 up through the encoder; false writes one byte per character.
        /// </summary>
        internal static void SaveCsv(Worksheet2 sheet, CellArea area, Stream stream, Encoding encoding, bool A_4, char A_5)
        {
            int firstRow;
            int firstColumn;
            int lastRow;
            int lastColumn;
            if (area == null)
            {
                sheet.RecalculateUsedRange();
                firstRow = sheet.storedCellRange.Top();
                firstColumn = sheet.storedCellRange.FirstColumn();
                lastRow = sheet.storedCellRange.Bottom();
                lastColumn = sheet.storedCellRange.LastColumn();
            }
            else
            {
                firstRow = area.Row;
                firstColumn = area.Column;
                // Counts become inclusive last indexes: Row 5 with RowCount 3 gives rows 5 to 7.
                lastRow = firstRow + area.RowCount - 1;
                lastColumn = firstColumn + area.ColumnCount - 1;
            }
            CalcEngine engine = sheet.GetParentWorkbook().GetCalcEngine();
            char[] chars = new char[1];
            byte[] buffer = new byte[4];
            Encoder encoder = (encoding != null) ? encoding.GetEncoder() : null;
            if (A_4)
            {
                stream.WriteByte(239);
                stream.WriteByte(187);
                stream.WriteByte(191);
            }
            // PushLevel is paired with PopLevel in the finally block, so it is undone even if
            // writing fails.
            engine.Context.State.PushLevel();
            try
            {
                // value is the calc engine's current node at the pushed level, which
                // TryGetCellValue fills for each cell in turn.
                FormulaNodes.ResultSink value = engine.Context.State.CurrentNode2();
                int row = firstRow;
                while (true)
                {
                    int column = firstColumn;
                    while (true)
                    {
                        if (sheet.TryGetCellValue(row, column, value, true))
                        {
                            // FormatValue renders into the workbook set's renderState, and the
                            // text is read back from there with its characters at indexes 1 to
                            // length.
                            sheet.GetCellAt(row, column).NumberFormat().FormatValue(sheet.GetParentWorkbook(), value, ref sheet.GetWorkbookSet().renderState, 10, sheet.GetWindowInfo().DisplayZeros);
                            CharBuffer text = sheet.workbookSet.renderState.GetText();
                            char[] textChars = text.GetStorage();
                            int length = text.Length();
                            bool quoted = false;
                            // A field is wrapped in double quotes when it holds a tab, CR, LF,
                            // double quote, comma or Arabic comma; the opening quote is written as
                            // soon as one is found.
                            for (int i = 1; i <= length; i++)
                            {
                                char c = textChars[i];
                                if (c == '\t' || c == '\n' || c == '\r' || c == '"' || c == ',' || c == '،')
                                {
                                    stream.WriteByte(34);
                                    quoted = true;
                                    break;
                                }
                            }
                            for (int j = 1; j <= length; j++)
                            {
                                char ch = textChars[j];
                                // Three outcomes: below 0x80 one byte; with A_4 true everything
                                // from 0x80 goes through the encoder; with A_4 false 0x80 to 0xFF
                                // is written as its own low byte, and 0x100 and above is looked up
                                // in GetCp1252Map with 0x3f written when absent.
                                if (ch >= '\x0080' && (ch >= '\x0100' || A_4))
                                {
                                    if (!A_4)
                                    {
                                        byte code;
                                        if (!GetCp1252Map().TryGetValue(ch, out code))
                                        {
                                            code = 0x3f;
                                        }
                                        stream.WriteByte(code);
                                    }
                                    else
                                    {
                                        chars[0] = ch;
                                        // A_4 true is the only path here that uses the encoder,
                                        // which is null only when encoding is null.
                                        int count = encoder.GetBytes(chars, 0, 1, buffer, 0, true);
                                        stream.Write(buffer, 0, count);
                                    }
                                }
                                else if (ch == '"')
                                {
                                    stream.WriteByte(34);
                                    stream.WriteByte(34);
                                }
                                else
                                {
                                    stream.WriteByte((byte)ch);
                                }
                            }
                            if (quoted)
                            {
                                stream.WriteByte(34);
                            }
                        }
                        if (++column > lastColumn)
                        {
                            break;
                        }
                        // A_5 is cast to a single byte, so only separators below 0x100 come out
                        // unchanged.
                        stream.WriteByte((byte)A_5);
                    }
                    stream.WriteByte(13);
                    stream.WriteByte(10);
                    if (++row > lastRow)
                    {
                        break;
                    }
                }
            }
            finally
            {
                engine.Context.State.PopLevel();
            }
        }
    }

    internal partial class ArrayFormulaLoader : IAutoFilter
    {
        private Worksheet2 worksheet;
        /// <summary>
        /// The filter's area; its columns line up one-to-one with filterColumns, and
        /// ApplyFilterChange shrinks and shifts it.
        /// </summary>
        private CellRange filterRange;
        /// <summary>
        /// One FilterColumn per column of filterRange, in order; each gets its zero-based index
        /// when created and is renumbered through method_2 after removals.
        /// </summary>
        private FilterColumn.FilterColumnList filterColumns;

        /// <summary>
        /// Creates one FilterColumn per column of range with its zero-based index; a range over
        /// columns 3 to 5 gives entries 0, 1 and 2.
        /// </summary>
        internal ArrayFormulaLoader(Worksheet2 sheet, CellRange range)
        {
            this.worksheet = sheet;
            this.filterRange = range;
            int count = range.ColumnCount();
            this.filterColumns = new FilterColumn.FilterColumnList(count);
            for (int i = 0; i < count; i++)
            {
                this.filterColumns.Add(new FilterColumn(this, i));
            }
        }

        internal int GetFirstRow()
        {
            return this.filterRange.Top();
        }

        internal int GetLastColumn()
        {
            return this.filterRange.Bottom();
        }

        /// <summary>
        /// Builds fresh entries for A_1's range, then each copies from A_1's entry at the same
        /// index through method_10; both lists have one entry per column of the same range, so the
        /// indexes match.
        /// </summary>
        internal ArrayFormulaLoader(Worksheet2 sheet, ArrayFormulaLoader A_1) : this(sheet, A_1.filterRange)
        {
            for (int i = 0; i < this.filterColumns.Count; i++)
            {
                this.filterColumns[i].method_10(A_1.filterColumns[i]);
            }
        }

        /// <summary>
        /// Looks up the filter column at the shape anchor's first column; a shape with no such
        /// column is not filtered.
        /// </summary>
        internal bool IsShapeFiltered(DrawingTypes.ShapeImpl shape)
        {
            FilterColumn column = GetColumn(shape.GetAnchor().FirstColumn());
            return column != null && column.method_0(shape);
        }

        /// <summary>
        /// Applies only when rows A_0 to A_2 cover every row of filterRange. Columns A_1 to A_3 are
        /// clamped to the filter's columns and returned as zero-based index A_4 and count A_5.
        /// Example: filter columns 2 to 6, area columns 4 to 9: A_3 becomes 6, A_4 = 2, A_5 = 3. An
        /// area wholly left of the filter is clamped to start at 2 but ends before it, so A_5 is
        /// not positive and false is returned.
        /// </summary>
        private bool TryGetFilteredRange(int A_0, int A_1, int A_2, int A_3, out int A_4, out int A_5)
        {
            if ((A_0 <= this.filterRange.Top()) && (A_2 >= this.filterRange.Bottom()))
            {
                if (A_1 < this.filterRange.FirstColumn())
                {
                    A_1 = this.filterRange.FirstColumn();
                }
                if (A_1 <= this.filterRange.LastColumn())
                {
                    if (A_3 > this.filterRange.LastColumn())
                    {
                        A_3 = this.filterRange.LastColumn();
                    }
                    A_4 = A_1 - this.filterRange.FirstColumn();
                    A_5 = (A_3 - A_1) + 1;
                    if (A_5 > 0)
                    {
                        return true;
                    }
                }
            }
            A_5 = 0;
            A_4 = 0;
            return false;
        }

        /// <summary>
        /// Like TryGetFilteredRange, but A_1 must lie strictly after the filter's first column and
        /// within it, and A_3 is not clamped. Example: filter columns 2 to 6, A_1 = 4, A_3 = 9 give
        /// A_4 = 2 and A_5 = 6.
        /// </summary>
        private bool TryGetFilterRowSpan(int A_0, int A_1, int A_2, int A_3, out int A_4, out int A_5)
        {
            if ((((A_0 <= this.filterRange.Top()) && (A_2 >= this.filterRange.Bottom())) && (A_1 > this.filterRange.FirstColumn())) && (A_1 <= this.filterRange.LastColumn()))
            {
                A_4 = A_1 - this.filterRange.FirstColumn();
                A_5 = (A_3 - A_1) + 1;
                return true;
            }
            A_5 = 0;
            A_4 = 0;
            return false;
        }

        /// <summary>
        /// True only for a cell on the filter's top row, inside its columns, whose FilterColumn
        /// reports method_8() as true.
        /// </summary>
        internal bool IsCellFiltered(int A_0, int A_1)
        {
            return A_0 == this.filterRange.Top() && this.filterRange.ContainsColumn(A_1) && this.filterColumns[A_1 - this.filterRange.FirstColumn()].method_8();
        }

        /// <summary>
        /// Adjusts the filter for an edit of rows A_0 to A_2 and columns A_1 to A_3. A non-zero A_4
        /// or A_5 extends the tested region to the last row or column, because cells beyond the
        /// area move as well. Nothing happens unless that region overlaps filterRange.
        /// </summary>
        internal void ApplyFilterChange(int A_0, int A_1, int A_2, int A_3, int A_4, int A_5)
        {
            int lastRow = (A_4 != 0) ? SpreadsheetLimits.MaxRowIndex : A_2;
            int lastColumn = (A_5 != 0) ? SpreadsheetLimits.MaxColumnIndex : A_3;
            if (this.filterRange.Overlaps(A_0, A_1, lastRow, lastColumn))
            {
                int index;
                int count;
                // With A_5 non-zero and the area spanning all filter rows, the covered entries get
                // method_18(true), are removed, and the rest are renumbered. Example: five
                // entries, index 1, count 2: entries 1 and 2 go, and old 3 and 4 become 1 and 2.
                if ((A_5 != 0) && this.TryGetFilteredRange(A_0, A_1, A_2, A_3, out index, out count))
                {
                    for (int i = 0; i < count; i++)
                    {
                        this.filterColumns[index + i].method_18(true);
                    }
                    this.filterColumns.RemoveRange(index, count);
                    for (; index < this.filterColumns.Count; index++)
                    {
                        this.filterColumns[index].method_2(index);
                    }
                    // With a recalc pending, RefreshAutoFilterState runs first, and ShowAllData is
                    // called only when that cleared the pending state.
                    if (this.worksheet.IsRecalcPending)
                    {
                        this.worksheet.RefreshAutoFilterState();
                        if (!this.worksheet.IsRecalcPending)
                        {
                            ShowAllData();
                        }
                    }
                }
                // The range is changed after the column list, so TryGetFilteredRange above sees
                // the old bounds; SetFlag1 then marks the sheet's AutoFilterPending.
                this.filterRange.RemoveArea(A_0, A_1, A_2, A_3);
                this.filterRange.AdjustForCellShift(A_0, A_1, lastRow, lastColumn, A_4, A_5);
                this.worksheet.SetFlag1();
            }
        }
    }
}
