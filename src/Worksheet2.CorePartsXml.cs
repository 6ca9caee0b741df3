/*
 * Loads and saves a sheet's SpreadsheetML parts (worksheet and chartsheet) and writes the binary
 * column-info records. Each Read method builds a small handler object, points it at this sheet and
 * the reader, and passes one of its callbacks to ReadAttributes, ReadChildren or ReadRootElement,
 * so parsed values land directly in this sheet's fields. Each Write method emits one element from
 * the sheet's current state, and WriteWorksheet calls them in the order the elements appear in the
 * output. WriteCols serves both formats: it walks runs of equal column settings and sends each one
 * that differs from the defaults either to XML or to WriteColumnBinary. Shared state includes
 * tabColor, the row and column flag, width and height maps, the merged-range array and the
 * dimension fields.
 */
using System;

internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, SpreadsheetGear.IPrintable, SpreadsheetGear.IWorksheet, SpreadsheetGear.ISheet, SpreadsheetGear.Advanced.Cells.IValues, ITabStyle, SpreadsheetGear.ITab
{
    /// <summary>
    /// Moves the row defaults to match the settings of the last row, so rows from there onward can
    /// be described by the defaults alone. The flag comparison masks with 65279, which ignores bit
    /// 0x100: a last row that differs only in that bit leaves the flag default unchanged.
    /// </summary>
    internal void SynchronizeRowState()
    {
        if ((rowFlagMap.GetValue(SpreadsheetLimits.MaxRowIndex) & 65279) != (rowFlagMap.GetDefaultValue() & 65279))
            rowFlagMap.RebaseDefault(rowFlagMap.GetValue(SpreadsheetLimits.MaxRowIndex));
        // Heights are compared in full, with no mask. When the last row already has the default
        // height, the method returns without touching it.
        if (rowHeights.GetValue(SpreadsheetLimits.MaxRowIndex) == rowHeights.GetDefaultValue())
            return;
        rowHeights.RebaseDefault(rowHeights.GetValue(SpreadsheetLimits.MaxRowIndex));
    }

    internal void ReadTabColor(BiffRecordWriter record)
    {
        // Keeps only the low seven bits of the peeked value. For example, 136 & 127 gives 8, which
        // is kept, while 70 is out of range and leaves tabColor as it was.
        int num = record.PeekInt32(CollapsedFlag) & sbyte.MaxValue;
        if (num < 8 || num > 63)
            return;
        tabColor = ColorValue2.FromIndex(num);
    }

    internal void ReadChartsheet(ElementReader reader)
    {
        SheetElementDispatcher state = new SheetElementDispatcher();
        state.Worksheet = this;
        state.Reader = reader;
        // SheetKind is set before the root element is read, so every callback that runs during the
        // read already sees a chart sheet.
        SheetKind = SpreadsheetGear.SheetType.Chart;
        state.Reader.ReadRootElement("chartsheet", NameScope.SpreadsheetMlNamespaceFive, new ReaderCallback(state.Process));
    }

    internal void WriteChartsheet(ElementWriter2 writer)
    {
        System.Xml.XmlWriter xmlWriter = writer.Writer();
        xmlWriter.WriteStartElement("chartsheet", NameScope.SpreadsheetNamespace);
        xmlWriter.WriteAttributeString("xmlns", "r", null, NameScope.RelationshipsNamespace);
        // A chartsheet has no dimension, cell data or merge sections; it writes only properties,
        // views, protection, margins, page setup, header/footer and drawing. It passes true to
        // WritePageSetup where the worksheet path passes false.
        WriteSheetPr(writer);
        WriteSheetViewsSection(writer);
        WriteSheetProtectionSection(writer);
        WritePageMargins(writer);
        GetPageSetup().WritePageSetup(writer, null, true);
        GetPageSetup().WriteHeaderFooter(writer, null);
        WriteDrawing(writer);
        xmlWriter.WriteEndElement();
    }

    internal void ReadWorksheet(ElementReader reader, bool isDefault, Workbook2.FormatFlags2 formatFlags)
    {
        WorksheetElementDispatcher state = new WorksheetElementDispatcher();
        state.Worksheet = this;
        state.Reader = reader;
        state.FormatFlags = formatFlags;
        method_15(true);
        IsDefaultSheet = isDefault;
        IsWritingSheet = true;
        // IsWritingSheet stays true for the whole callback-driven read of the root element and is
        // cleared after it returns.
        state.Reader.ReadRootElement("worksheet", NameScope.SpreadsheetMlNamespaceFive, new ReaderCallback(state.Process));
        IsWritingSheet = false;
    }

    internal void WriteWorksheet(ElementWriter2 writer)
    {
        // Runs before anything is written, so sheetFormatPr, written later, reports defaults that
        // already reflect the last row.
        SynchronizeRowState();
        System.Xml.XmlWriter xmlWriter = writer.Writer();
        xmlWriter.WriteStartElement("worksheet", NameScope.SpreadsheetMlNamespaceFive);
        xmlWriter.WriteAttributeString("xmlns", "r", null, NameScope.RelationshipsNamespace);
        // Runs before the dimension, column and cell sections are written, which all depend on how
        // far the used range extends.
        RecalculateUsedRange();
        // The order of these calls is the order of the child elements in the output, so moving a
        // call moves its element in the part.
        WriteSheetProperties(writer);
        WriteDimension(writer);
        WriteSheetViews(writer);
        WriteSheetFormatPr(writer);
        WriteCols(writer, null);
        WriteSheetData(writer);
        WriteSheetProtection(writer);
        WriteProtectedRanges(writer);
        WriteMergeCells(writer);
        ConditionalFormats.Write(writer);
        DataValidations.WriteXml(writer);
        Hyperlinks2.WriteXml(writer);
        GetPageSetup().WriteOptions(writer);
        WritePageMargins(writer);
        GetPageSetup().WritePageSetup(writer, null, false);
        GetPageSetup().WriteHeaderFooter(writer, null);
        EvenOddHeaderFooter.WriteXml(writer, true);
        FirstPageHeaderFooter.WriteXml(writer, false);
        WriteDrawing(writer);
        CommentsPart.Write(this, writer);
        xmlWriter.WriteEndElement();
    }

    private void ReadSheetPrChildren(ElementReader reader)
    {
        PublishPropertiesHandler state = new PublishPropertiesHandler();
        state.Worksheet = this;
        state.Reader = reader;
        state.Reader.ReadAttributes(new ReaderCallback(state.ReadPublishInfo));
        // Attributes are consumed before the children are walked, because the reader goes through
        // the element in a single forward pass.
        state.Reader.ReadChildren(new ReaderCallback(state.ReadTabColor));
    }

    private void WriteSheetPr(ElementWriter2 writer)
    {
        // Tab colors that are none or automatic are not written.
        bool flag = !tabColor.IsNone() && !tabColor.IsAutomatic();
        writer.WriteStartElement("sheetPr");
        // The sheetPr element is always written for a chartsheet, even when it ends up empty.
        if (flag)
            writer.WriteColorElement("tabColor", tabColor, false, false);
        writer.CloseElement();
    }

    private void ReadSheetViewSection(ElementReader reader)
    {
        ReadSheetViews(reader);
    }

    private void WriteSheetViewsSection(ElementWriter2 writer)
    {
        WriteSheetViews(writer);
    }

    private void ReadPageSetUpSection(ElementReader reader)
    {
        SheetProtectionHandler state = new SheetProtectionHandler();
        state.Worksheet = this;
        state.Reader = reader;
        state.Reader.ReadAttributes(new ReaderCallback(state.ReadProtection));
    }

    private void WriteSheetProtectionSection(ElementWriter2 writer)
    {
        WriteSheetProtection(writer);
    }

    private void ReadPageSetUpPr(ElementReader reader)
    {
        SheetPropertiesHandler state = new SheetPropertiesHandler();
        state.Worksheet = this;
        state.Reader = reader;
        state.Reader.ReadAttributes(new ReaderCallback(state.ReadSheetPrChild));
        state.Reader.ReadChildren(new ReaderCallback(state.ReadSheetPrElement));
    }

    private void WriteSheetProperties(ElementWriter2 writer)
    {
        bool flag1 = !tabColor.IsNone() && !tabColor.IsAutomatic();
        // Outline properties are needed when styles are applied or when any of summaryBelow,
        // summaryRight or showOutlineSymbols is false. With all three true and no auto styles, the
        // element is skipped.
        bool flag2 = OutlinePrefs.IsAutoStyle || !(OutlinePrefs.SummaryBelow & OutlinePrefs.SummaryRight & OutlineSettings.GetShowOutlineSymbols());
        // Draft2 is the value written out as fitToPage in WritePageSetUpPr.
        bool flag3 = !AutoPageBreaks || GetPageSetup().Draft2;
        // When no flag calls for content, the method returns and no sheetPr element is written at
        // all.
        if (!(TransitionEvaluation | TransitionEntry | flag1 | flag2 | flag3 | (!codeName.IsEmpty() && writer.PackageContext().IsMacroEnabled())))
            return;
        writer.WriteStartElement("sheetPr");
        if (TransitionEvaluation)
            writer.WriteBoolAttribute("transitionEvaluation", true);
        if (TransitionEntry)
            writer.WriteBoolAttribute("transitionEntry", true);
        // codeName is written only when it is non-empty and the package being written is
        // macro-enabled; a macro-free package never gets one.
        if (!codeName.IsEmpty() && writer.PackageContext().IsMacroEnabled())
            writer.WriteBufferAttribute("codeName", ref codeName);
        if (flag1)
            writer.WriteColorElement("tabColor", tabColor, false, false);
        if (flag2)
            WriteOutlinePr(writer);
        if (flag3)
            WritePageSetUpPr(writer);
        writer.CloseElement();
    }

    private void ReadPageSetUpPrSection(ElementReader reader)
    {
        PageSetupPropertiesHandler state = new PageSetupPropertiesHandler();
        state.Worksheet = this;
        state.Reader = reader;
        state.Reader.ReadAttributes(new ReaderCallback(state.ReadPageSetupProperties));
        // Skips the element's remaining content after its attributes have been read.
        state.Reader.SkipElement();
    }

    private void WritePageSetUpPr(ElementWriter2 writer)
    {
        writer.WriteStartElement("pageSetUpPr");
        writer.WriteFalseAttribute("autoPageBreaks", AutoPageBreaks);
        writer.WriteTrueAttribute("fitToPage", GetPageSetup().Draft2);
        writer.CloseElement();
    }

    private void ReadOutlineSection(ElementReader reader)
    {
        OutlinePropertiesHandler state = new OutlinePropertiesHandler();
        state.Worksheet = this;
        state.Reader = reader;
        state.Reader.ReadAttributes(new ReaderCallback(state.ReadOutlineProperties));
    }

    private void WriteOutlinePr(ElementWriter2 writer)
    {
        writer.WriteStartElement("outlinePr");
        writer.WriteTrueAttribute("applyStyles", OutlinePrefs.IsAutoStyle);
        writer.WriteFalseAttribute("summaryBelow", OutlinePrefs.SummaryBelow);
        writer.WriteFalseAttribute("summaryRight", OutlinePrefs.SummaryRight);
        writer.WriteFalseAttribute("showOutlineSymbols", OutlineSettings.GetShowOutlineSymbols());
        writer.CloseElement();
    }

    private void ReadSheetProtection(ElementReader reader)
    {
        ProtectionFlagsHandler state = new ProtectionFlagsHandler();
        state.Worksheet = this;
        state.Reader = reader;
        state.Reader.ReadAttributes(new ReaderCallback(state.ReadProtectionFlags));
    }

    private void WriteSheetProtection(ElementWriter2 writer)
    {
        if (!IsProtected)
            return;
        writer.WriteStartElement("sheetProtection");
        // A zero hash means no password attribute is written; any other hash is written as hex.
        if (ProtectionPasswordHash != 0)
            writer.WriteStringAttribute("password", ElementWriter2.ToHex(ProtectionPasswordHash));
        // Chart sheets protect "content" and have no "scenarios" attribute. Worksheets protect
        // "sheet" and also write "scenarios". Both kinds write "objects".
        bool flag = SheetKind == SpreadsheetGear.SheetType.Chart;
        writer.WriteBoolAttribute(flag ? "content" : "sheet", true);
        writer.WriteBoolAttribute("objects", true);
        if (!flag)
            writer.WriteBoolAttribute("scenarios", true);
        writer.CloseElement();
    }

    private void ReadProtectionSection(ElementReader reader)
    {
        AutoFilterHandler state = new AutoFilterHandler();
        state.Worksheet = this;
        state.Reader = reader;
        state.Reader.ReadAttributes(new ReaderCallback(state.ReadAutoFilterRef));
        state.Reader.ReadChildren(new ReaderCallback(state.ReadAutoFilterChild));
        // Runs only after the attributes and all children have been read, so the auto-filter state
        // is refreshed from the complete element.
        RefreshAutoFilterState();
    }

    private void WriteProtectedRanges(ElementWriter2 writer)
    {
        // A null ProtectedRanges collection means there is nothing to write.
        if (ProtectedRanges == null)
            return;
        ProtectedRanges.method_33(writer);
    }

    /// <summary>
    /// The last row and column of the dimension element read from the worksheet part; the column
    /// is the size hint for growing the per-column arrays.
    /// </summary>
    private int dimensionLastRow;

    private int dimensionLastColumn;

    /// <summary>
    /// Stores only the bottom row and last column of the range; the start of the range is not kept.
    /// </summary>
    private void ReadDimension(ElementReader reader)
    {
        // When the ref attribute is missing, the reader's ReportError is called before the range is
        // read.
        if (!reader.GetReader().MoveToAttribute("ref"))
            reader.ReportError();
        CellRange dimension;
        reader.ReadCellRef(out dimension);
        dimensionLastRow = dimension.Bottom();
        dimensionLastColumn = dimension.LastColumn();
    }

    private void WriteDimension(ElementWriter2 writer)
    {
        writer.WriteStartElement("dimension");
        // Writes fullUsedRange as the ref, so the value depends on the used-range recalculation
        // done earlier in WriteWorksheet.
        writer.WriteReferenceAttribute("ref", ref fullUsedRange);
        writer.CloseElement();
    }

    private void ReadPageMargins(ElementReader reader)
    {
        PageMarginsHandler state = new PageMarginsHandler();
        state.Worksheet = this;
        state.Reader = reader;
        state.Reader.ReadAttributes(new ReaderCallback(state.ReadPageMarginValue));
    }

    private void WritePageMargins(ElementWriter2 writer)
    {
        writer.WriteStartElement("pageMargins");
        writer.WriteDoubleAttribute("left", GetPageSetup().LeftMargin2);
        writer.WriteDoubleAttribute("right", GetPageSetup().RightMargin2);
        // Each attribute is taken from a specific page setup property, as listed here; the
        // property names do not match the attribute names one to one, so changes must keep this
        // exact mapping.
        writer.WriteDoubleAttribute("top", GetPageSetup().PrintAreaMargin);
        writer.WriteDoubleAttribute("bottom", GetPageSetup().HeaderMargin2);
        writer.WriteDoubleAttribute("header", GetPageSetup().TopMargin2);
        writer.WriteDoubleAttribute("footer", GetPageSetup().BottomMargin2);
        writer.CloseElement();
    }

    private void ReadPrintSetup(ElementReader reader)
    {
        ControlsHandler state = new ControlsHandler();
        state.Worksheet = this;
        state.Reader = reader;
        state.Reader.ReadAttributes(new ReaderCallback(state.ReadControl));
        state.Reader.SkipElement();
    }

    private void WriteDrawing(ElementWriter2 writer)
    {
        // A sheet with no shapes, or a null shapes collection, gets no drawing element and no
        // drawing part.
        if (shapes == null || shapes.Count == 0)
            return;
        writer.WriteStartElement("drawing");
        // The same relationship id is written as r:id and passed to AddPart, which links this
        // element to the new drawing part. RenderDrawingObjects is the callback passed for that
        // part.
        string str = writer.NextRelationshipId();
        writer.Writer().WriteAttributeString("r", "id", null, str);
        writer.AddPart(writer.PackageContext().NextDrawingPartName(), "http://schemas.openxmlformats.org/officeDocument/2006/relationships/drawing", "application/vnd.openxmlformats-officedocument.drawing+xml", str, new System.Action<ElementWriter2>(RenderDrawingObjects));
        writer.CloseElement();
    }

    private void ReadSheetViews(ElementReader reader)
    {
        SheetViewsHandler state = new SheetViewsHandler();
        state.Worksheet = this;
        state.Reader = reader;
        // viewCount starts at zero and is used by the handler while it walks the sheetView
        // children.
        state.viewCount = 0;
        state.Reader.ReadChildren(new ReaderCallback(state.ReadSheetViewsChild));
    }

    private void WriteSheetViews(ElementWriter2 writer)
    {
        writer.WriteStartElement("sheetViews");
        OutlineSettings.WriteSheetView(writer, this);
        writer.CloseElement();
    }

    private void ReadRowColumnFlags(ElementReader reader)
    {
        SheetFormatHandler state = new SheetFormatHandler();
        state.Worksheet = this;
        state.Reader = reader;
        // The handler starts from the current default flags, so any attribute missing from
        // sheetFormatPr leaves the matching flag as it was. The possibly changed values are stored
        // back as the defaults afterwards.
        state.rowFlags = (Worksheet2.RowFlags)(ushort)rowFlagMap.GetDefaultValue();
        state.columnFlags = (Worksheet2.ColumnFlags)(ushort)columnFlagMap.GetDefaultValue();
        state.hasDefaultColWidth = false;
        state.Reader.ReadAttributes(new ReaderCallback(state.ReadFormatAttribute));
        rowFlagMap.SetDefaultValue((ushort)state.rowFlags);
        columnFlagMap.SetDefaultValue((ushort)state.columnFlags);
    }

    private void WriteSheetFormatPr(ElementWriter2 writer)
    {
        writer.WriteStartElement("sheetFormatPr");
        // A hidden default column is written as width 0. Otherwise a width appears only when the
        // sheet has an explicit default, converted from 1/256 units; for example, 2560 becomes 10.
        if ((ColumnFlags2() & Worksheet2.ColumnFlags.Hidden) != 0)
            writer.WriteIntAttribute("defaultColWidth", 0);
        else if (HasDefaultColWidth)
            writer.WriteDoubleAttribute("defaultColWidth", columnWidths.GetDefaultValue() * 3.90625E-03);
        // Heights are stored in twentieths, so a stored 300 is written as 15.
        double num = rowHeights.GetDefaultValue() / 20.0;
        writer.WriteDoubleAttribute("defaultRowHeight", num);
        Worksheet2.RowFlags flag = (Worksheet2.RowFlags)(ushort)rowFlagMap.GetDefaultValue();
        writer.WriteTrueAttribute("customHeight", (flag & Worksheet2.RowFlags.CustomHeight) != 0);
        writer.WriteTrueAttribute("zeroHeight", (flag & Worksheet2.RowFlags.Hidden) != 0);
        writer.WriteTrueAttribute("thickTop", (flag & Worksheet2.RowFlags.ThickTop) != 0);
        writer.WriteTrueAttribute("thickBottom", (flag & Worksheet2.RowFlags.ThickBottom) != 0);
        // Level counts are written minus one; for example, three row levels become outlineLevelRow
        // 2. A count of zero leaves the attribute out.
        int num2 = OutlinePrefs.GetRowLevelCount();
        if (num2 != 0)
            writer.WriteIntAttribute("outlineLevelRow", num2 - 1);
        int num4 = OutlinePrefs.GetColumnLevelCount();
        if (num4 != 0)
            writer.WriteIntAttribute("outlineLevelCol", num4 - 1);
        writer.CloseElement();
    }

    private void ReadCols(ElementReader reader)
    {
        ColumnsHandler state = new ColumnsHandler();
        state.Worksheet = this;
        state.Reader = reader;
        // nextColumn starts at zero before the col children are handed to the ColumnsHandler.
        state.nextColumn = 0;
        state.Reader.ReadChildren(new ReaderCallback(state.ReadColumns));
    }

    /// <summary>
    /// Exactly one of writer and record is expected to be non-null: a non-null writer selects XML
    /// output, otherwise the binary record path is used.
    /// </summary>
    private void WriteCols(ElementWriter2 writer, BiffRecordWriter record)
    {
        int column = 0;
        bool flag1 = false;
        Worksheet2.ColumnFlags flag2 = ColumnFlags2();
        int width = columnWidths.GetDefaultValue();
        // With hidden default columns the reference width becomes 0, so a run counts as matching
        // the defaults on width only if its own width is 0.
        if ((flag2 & Worksheet2.ColumnFlags.Hidden) != 0)
            width = 0;
        // The default style index a run is compared against is 0 for XML output and 15 for binary
        // output.
        int style = writer != null ? 0 : 15;
        while (column <= SpreadsheetLimits.MaxColumnIndex)
        {
            int flagsStart;
            int flagsEnd;
            int flags;
            columnFlagMap.GetRangeAt(column, out flagsStart, out flagsEnd, out flags);
            int formatStart;
            int formatEnd;
            CellFormat2 format;
            columnFormatMap.TryGetRange(column, out formatStart, out formatEnd, out format);
            int widthStart;
            int widthEnd;
            int columnWidth;
            columnWidths.GetRangeAt(column, out widthStart, out widthEnd, out columnWidth);
            // The run ends at the nearest end among the three maps. For example, a flags run of
            // 0–9, a format run of 0–4 and a width run of 0–20 give lastColumn 4, and the loop
            // continues at column 5.
            int lastColumn = flagsEnd;
            if (formatEnd < lastColumn)
                lastColumn = formatEnd;
            if (widthEnd < lastColumn)
                lastColumn = widthEnd;
            // A run is emitted only where it differs from the sheet defaults (flags, width or
            // style). In the binary form, a run reaching column 255 is also emitted when its
            // format differs from parentWorkbook.GetChartsSubstream(), even if nothing else differs.
            if (flags != (int)flag2 || columnWidth != width || format.Index() != style || record != null && lastColumn >= 255 && format != parentWorkbook.GetChartsSubstream())
            {
                if (writer != null)
                {
                    if (!flag1)
                    {
                        writer.WriteStartElement("cols");
                        flag1 = true;
                    }
                    writer.WriteStartElement("col");
                    writer.WriteIntAttribute("min", column + 1);
                    writer.WriteIntAttribute("max", lastColumn + 1);
                    // Widths are stored in 1/256 units and written as plain numbers; 2560 becomes
                    // 10.
                    writer.WriteDoubleAttribute("width", columnWidth * 3.90625E-03);
                    if (format.Index() != 0)
                        writer.WriteIntAttribute("style", format.Index());
                    if ((flags & 8) != 0)
                        writer.WriteBoolAttribute("hidden", true);
                    if ((flags & 64) != 0)
                        writer.WriteBoolAttribute("bestFit", true);
                    if ((flags & CustomWidthFlag) != 0)
                        writer.WriteBoolAttribute("customWidth", true);
                    if ((flags & 128) != 0)
                        writer.WriteBoolAttribute("phonetic", true);
                    // The low three bits of the flags hold the outline level, written only when
                    // non-zero.
                    if ((flags & 7) != 0)
                        writer.WriteIntAttribute("outlineLevel", flags & 7);
                    if ((flags & CollapsedFlag) != 0)
                        writer.WriteBoolAttribute("collapsed", true);
                    writer.CloseElement();
                }
                else
                {
                    // Binary records cover only columns up to 255. After writing a run that
                    // reaches column 255 or beyond, the loop stops.
                    if (column <= byte.MaxValue)
                        WriteColumnBinary(record, column, lastColumn, flags, columnWidth, format.Index());
                    if (lastColumn >= byte.MaxValue)
                        break;
                }
            }
            column = lastColumn + 1;
        }
        // The cols element is opened only when some run was written to XML, so it is closed only
        // in that case. The binary path never opens it.
        if (!flag1)
            return;
        writer.CloseElement();
    }

    private void WriteColumnBinary(BiffRecordWriter record, int firstColumn, int lastColumn, int flags, int width, int style)
    {
        record.WriteRecordHeader(BiffRecordWriter.RecordType2.ColInfo);
        // A run reaching column 255 or beyond is written with 256 as its last column.
        if (lastColumn >= byte.MaxValue)
            lastColumn = byte.MaxValue + 1;
        record.WriteShort(firstColumn);
        record.WriteShort(lastColumn);
        record.WriteShort(width);
        record.WriteShort(style);
        // The outline level moves to bits 8–10 of the options word. Hidden, custom width, best
        // fit, phonetic and collapsed map to 1, 2, 4, 8 and 0x1000. For example, hidden with level
        // 2 gives 0x201.
        int options = (flags & 7) << 8;
        if ((flags & 8) != 0)
            options |= 1;
        if ((flags & CustomWidthFlag) != 0)
            options |= 2;
        if ((flags & 64) != 0)
            options |= 4;
        if ((flags & 128) != 0)
            options |= 8;
        if ((flags & CollapsedFlag) != 0)
            options |= 0x1000;
        record.WriteShort(options);
        record.WriteShort(0);
        record.FinishRecord();
    }

    private void ReadMergeCells(ElementReader reader)
    {
        MergeCellReader state = new MergeCellReader();
        state.Owner = this;
        state.Reader = reader;
        int count;
        // A count from 1 to 1048576 sizes the array exactly. A missing, zero, negative or larger
        // count starts the array at 7 entries instead.
        if (state.Reader.TryGetIntAttribute("count", out count) && count > 0 && count <= 1048576)
            struct96_0 = new CellRange[count];
        else
            struct96_0 = new CellRange[7];
        state.Reader.ReadChildren(new ReaderCallback(state.ReadMergeCell));
    }

    private void WriteMergeCells(ElementWriter2 writer)
    {
        // No mergeCells element is written when the sheet has no merged areas. Otherwise count
        // equals the number of entries written from struct96_0.
        if (mergedAreaCount == 0)
            return;
        writer.WriteStartElement("mergeCells");
        writer.WriteIntAttribute("count", mergedAreaCount);
        for (int index = 0; index < mergedAreaCount; ++index)
        {
            writer.WriteStartElement("mergeCell");
            writer.WriteReferenceAttribute("ref", ref struct96_0[index]);
            writer.CloseElement();
        }
        writer.CloseElement();
    }

    private static Worksheet2.CellValueKind ReadCellType(ElementReader reader, FormulaNodes.ResultSink sink)
    {
        reader.ApplyBoolFlag(false);
        // The first character of the t attribute selects the kind: a one-letter "b", "e", "n" or
        // "s", or the full "inlineStr" or "str". Anything else is reported through ReportError and
        // treated as Number.
        switch ((int)reader.valueCursor.Current())
        {
            case 98:
                // Remaining() == 1 means the value is exactly the one letter, so longer values
                // starting with these letters do not match here.
                if (reader.valueCursor.Remaining() == 1)
                    return Worksheet2.CellValueKind.Boolean;
                break;
            case 101:
                if (reader.valueCursor.Remaining() == 1)
                    return Worksheet2.CellValueKind.Error;
                break;
            case 105:
                if (reader.valueCursor.EqualsRemaining("inlineStr"))
                {
                    // For the two string kinds that are spelled out in full, method_40 is called
                    // on the sink before the kind is returned.
                    sink.method_40();
                    return Worksheet2.CellValueKind.InlineString;
                }
                break;
            case 110:
                if (reader.valueCursor.Remaining() == 1)
                    return Worksheet2.CellValueKind.Number;
                break;
            case 115:
                if (reader.valueCursor.Remaining() == 1)
                    return Worksheet2.CellValueKind.SharedString;
                if (reader.valueCursor.EqualsRemaining("str"))
                {
                    sink.method_40();
                    return Worksheet2.CellValueKind.FormulaString;
                }
                break;
        }
        reader.ReportError();
        return Worksheet2.CellValueKind.Number;
    }
}
