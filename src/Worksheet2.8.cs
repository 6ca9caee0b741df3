using System;

internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, SpreadsheetGear.IPrintable, SpreadsheetGear.IWorksheet, SpreadsheetGear.ISheet, SpreadsheetGear.Advanced.Cells.IValues, ITabStyle, SpreadsheetGear.ITab
{
    internal void SynchronizeRowState()
    {
        // The flags of the last row (1048575) are compared to the default with bit 8 masked off
        // (65279 = 0xFEFF). Only a difference in the other bits rebases the default onto the last
        // row.
        if ((struct8_2.GetValue(1048575) & 65279) != (struct8_2.GetDefaultValue() & 65279))
            struct8_2.RebaseDefault(struct8_2.GetValue(1048575));
        // Row heights rebase onto the last row's value whenever it differs. This keeps
        // defaultRowHeight in step with the bulk of rows before writing.
        if (struct8_3.GetValue(1048575) == struct8_3.GetDefaultValue())
            return;
        struct8_3.RebaseDefault(struct8_3.GetValue(1048575));
    }

    internal void ReadTabColor(BiffRecordWriter record)
    {
        // Only the low seven bits of the value at CollapsedFlag are used. Palette indices outside
        // 8 to 63 are ignored and leave the tab colour unchanged.
        int num = record.PeekInt32(CollapsedFlag) & (int)sbyte.MaxValue;
        if (num < 8 || num > 63)
            return;
        struct76_0 = ColorValue2.smethod_6(num);
    }

    internal void ReadChartsheet(ElementReader reader)
    {
        SheetElementDispatcher state = new SheetElementDispatcher();
        state.Worksheet = this;
        state.Reader = reader;
        SheetKind = SpreadsheetGear.SheetType.Chart;
        state.Reader.ReadRootElement("chartsheet", NameScope.SpreadsheetMlNamespaceFive, new ReaderCallback(state.Process));
    }

    internal void WriteChartsheet(ElementWriter2 writer)
    {
        System.Xml.XmlWriter xmlWriter = writer.method_3();
        xmlWriter.WriteStartElement("chartsheet", NameScope.SpreadsheetNamespace);
        xmlWriter.WriteAttributeString("xmlns", "r", (string)null, NameScope.RelationshipsNamespace);
        WriteSheetPr(writer);
        WriteSheetViewsSection(writer);
        WriteSheetProtectionSection(writer);
        WritePageMargins(writer);
        method_138().WritePageSetup(writer, null, true);
        method_138().WriteHeaderFooter(writer, null);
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
        // IsWritingSheet stays true for the whole parse of the worksheet element. It is not reset
        // if parsing throws.
        IsWritingSheet = true;
        state.Reader.ReadRootElement("worksheet", NameScope.SpreadsheetMlNamespaceFive, new ReaderCallback(state.Process));
        IsWritingSheet = false;
    }

    internal void WriteWorksheet(ElementWriter2 writer)
    {
        // This must run before WriteSheetFormatPr, which writes the rebased defaults.
        SynchronizeRowState();
        System.Xml.XmlWriter xmlWriter = writer.method_3();
        // Child elements are written in the order the worksheet schema fixes. Reordering them
        // yields a file that other readers may reject.
        xmlWriter.WriteStartElement("worksheet", NameScope.SpreadsheetMlNamespaceFive);
        xmlWriter.WriteAttributeString("xmlns", "r", (string)null, NameScope.RelationshipsNamespace);
        RecalculateUsedRange();
        WriteSheetProperties(writer);
        WriteDimension(writer);
        WriteSheetViews(writer);
        WriteSheetFormatPr(writer);
        WriteCols(writer, (BiffRecordWriter)null);
        WriteSheetData(writer);
        WriteSheetProtection(writer);
        WriteProtectedRanges(writer);
        WriteMergeCells(writer);
        ConditionalFormats.method_32(writer);
        DataValidations.method_20(writer);
        Hyperlinks2.method_16(writer);
        method_138().WriteOptions(writer);
        WritePageMargins(writer);
        method_138().WritePageSetup(writer, null, false);
        method_138().WriteHeaderFooter(writer, null);
        EvenOddHeaderFooter.WriteXml(writer, true);
        FirstPageHeaderFooter.WriteXml(writer, false);
        WriteDrawing(writer);
        xmlWriter.WriteEndElement();
    }

    private void ReadSheetPrChildren(ElementReader reader)
    {
        PublishPropertiesHandler state = new PublishPropertiesHandler();
        state.Worksheet = this;
        state.Reader = reader;
        state.Reader.ReadAttributes(new ReaderCallback(state.ReadPublishInfo));
        state.Reader.ReadChildren(new ReaderCallback(state.ReadTabColor));
    }

    private void WriteSheetPr(ElementWriter2 writer)
    {
        bool flag = !struct76_0.method_7() && !struct76_0.method_4();
        writer.method_46("sheetPr");
        if (flag)
            writer.method_35("tabColor", struct76_0, false, false);
        writer.method_59();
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
        bool flag1 = !struct76_0.method_7() && !struct76_0.method_4();
        // outlinePr is needed unless applyStyles is off and summaryBelow, summaryRight and
        // showOutlineSymbols are all at their default of true.
        bool flag2 = OutlinePrefs.bool_0 || !(OutlinePrefs.bool_1 & OutlinePrefs.bool_2 & OutlineSettings.method_35());
        // pageSetUpPr is needed only when autoPageBreaks is off or fitToPage is on.
        bool flag3 = !AutoPageBreaks || method_138().Draft2;
        // sheetPr is written only if at least one child or attribute would appear in it. codeName
        // is written only when set and the workbook enables it.
        if (!(TransitionEvaluation | TransitionEntry | flag1 | flag2 | flag3 | (!struct98_1.method_13() && writer.method_2().method_29())))
            return;
        writer.method_46("sheetPr");
        if (TransitionEvaluation)
            writer.method_15("transitionEvaluation", true);
        if (TransitionEntry)
            writer.method_15("transitionEntry", true);
        if (!struct98_1.method_13() && writer.method_2().method_29())
            writer.method_25("codeName", ref struct98_1);
        if (flag1)
            writer.method_35("tabColor", struct76_0, false, false);
        if (flag2)
            WriteOutlinePr(writer);
        if (flag3)
            WritePageSetUpPr(writer);
        writer.method_59();
    }

    private void ReadPageSetUpPrSection(ElementReader reader)
    {
        PageSetupPropertiesHandler state = new PageSetupPropertiesHandler();
        state.Worksheet = this;
        state.Reader = reader;
        state.Reader.ReadAttributes(new ReaderCallback(state.ReadPageSetupProperties));
        state.Reader.SkipElement();
    }

    private void WritePageSetUpPr(ElementWriter2 writer)
    {
        writer.method_46("pageSetUpPr");
        writer.method_16("autoPageBreaks", AutoPageBreaks);
        writer.method_17("fitToPage", method_138().Draft2);
        writer.method_59();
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
        writer.method_46("outlinePr");
        writer.method_17("applyStyles", OutlinePrefs.bool_0);
        writer.method_16("summaryBelow", OutlinePrefs.bool_1);
        writer.method_16("summaryRight", OutlinePrefs.bool_2);
        writer.method_16("showOutlineSymbols", OutlineSettings.method_35());
        writer.method_59();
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
        writer.method_46("sheetProtection");
        // The password attribute is written only for a non-zero hash.
        if ((int)ProtectionPasswordHash != 0)
            writer.method_27("password", ElementWriter2.smethod_0(ProtectionPasswordHash));
        // Chart sheets protect "content" and omit "scenarios"; worksheets protect "sheet" and
        // "scenarios".
        bool flag = SheetKind == SpreadsheetGear.SheetType.Chart;
        writer.method_15(flag ? "content" : "sheet", true);
        writer.method_15("objects", true);
        if (!flag)
            writer.method_15("scenarios", true);
        writer.method_59();
    }

    private void ReadProtectionSection(ElementReader reader)
    {
        AutoFilterHandler state = new AutoFilterHandler();
        state.Worksheet = this;
        state.Reader = reader;
        state.Reader.ReadAttributes(new ReaderCallback(state.ReadAutoFilterRef));
        state.Reader.ReadChildren(new ReaderCallback(state.ReadAutoFilterChild));
        method_78();
    }

    private void WriteProtectedRanges(ElementWriter2 writer)
    {
        if (ProtectedRanges == null)
            return;
        ProtectedRanges.method_33(writer);
    }

    private void ReadDimension(ElementReader reader)
    {
        // When the ref attribute is missing, the reader's vmethod_0 is called before the range is
        // read.
        if (!reader.GetReader().MoveToAttribute("ref"))
            reader.ReportError();
        CellRange dimension;
        reader.ReadCellRef(out dimension);
        int_0 = dimension.Bottom();
        int_1 = dimension.LastColumn();
    }

    private void WriteDimension(ElementWriter2 writer)
    {
        writer.method_46("dimension");
        writer.method_23("ref", ref struct96_4);
        writer.method_59();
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
        writer.method_46("pageMargins");
        writer.method_22("left", method_138().LeftMargin2);
        writer.method_22("right", method_138().RightMargin2);
        writer.method_22("top", method_138().PrintAreaMargin);
        writer.method_22("bottom", method_138().HeaderMargin2);
        writer.method_22("header", method_138().TopMargin2);
        writer.method_22("footer", method_138().BottomMargin2);
        writer.method_59();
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
        // With no shapes, no drawing element and no drawing relationship are written.
        if (shapes == null || shapes.Count == 0)
            return;
        writer.method_46("drawing");
        string str = writer.method_9();
        writer.method_3().WriteAttributeString("r", "id", (string)null, str);
        writer.method_10(writer.method_2().method_33(), "http://schemas.openxmlformats.org/officeDocument/2006/relationships/drawing", "application/vnd.openxmlformats-officedocument.drawing+xml", str, new System.Action<ElementWriter2>(RenderDrawingObjects));
        writer.method_59();
    }

    private void ReadSheetViews(ElementReader reader)
    {
        SheetViewsHandler state = new SheetViewsHandler();
        state.Worksheet = this;
        state.Reader = reader;
        state.viewCount = 0;
        state.Reader.ReadChildren(new ReaderCallback(state.ReadSheetViewsChild));
    }

    private void WriteSheetViews(ElementWriter2 writer)
    {
        writer.method_46("sheetViews");
        OutlineSettings.method_1(writer, this);
        writer.method_59();
    }

    private void ReadRowColumnFlags(ElementReader reader)
    {
        SheetFormatHandler state = new SheetFormatHandler();
        state.Worksheet = this;
        state.Reader = reader;
        // Defaults are passed into the callback state and written back afterwards, so attributes
        // absent from sheetFormatPr keep the current defaults.
        state.rowFlags = (Worksheet2.RowFlags)(ushort)struct8_2.GetDefaultValue();
        state.columnFlags = (Worksheet2.ColumnFlags)(ushort)struct8_0.GetDefaultValue();
        state.hasDefaultColWidth = false;
        state.Reader.ReadAttributes(new ReaderCallback(state.ReadFormatAttribute));
        struct8_2.SetDefaultValue((ushort)state.rowFlags);
        struct8_0.SetDefaultValue((ushort)state.columnFlags);
    }

    private void WriteSheetFormatPr(ElementWriter2 writer)
    {
        writer.method_46("sheetFormatPr");
        if ((method_124() & Worksheet2.ColumnFlags.flag_1) != 0)
            writer.method_20("defaultColWidth", 0);
        else if (HasDefaultColWidth)
            writer.method_22("defaultColWidth", struct8_1.GetDefaultValue() * 3.90625E-03);
        // Default row height is held in twentieths of a point, so a stored 300 is written as 15
        // points.
        double num = struct8_3.GetDefaultValue() / 20.0;
        writer.method_22("defaultRowHeight", num);
        Worksheet2.RowFlags flag = (Worksheet2.RowFlags)(ushort)struct8_2.GetDefaultValue();
        writer.method_17("customHeight", (flag & Worksheet2.RowFlags.flag_3) != 0);
        writer.method_17("zeroHeight", (flag & Worksheet2.RowFlags.flag_1) != 0);
        writer.method_17("thickTop", (flag & Worksheet2.RowFlags.flag_4) != 0);
        writer.method_17("thickBottom", (flag & Worksheet2.RowFlags.flag_5) != 0);
        int num2 = OutlinePrefs.method_1();
        // The outline level values are stored one higher than the written attribute. Zero means
        // none, so nothing is written; a stored 3 is written as 2.
        if (num2 != 0)
            writer.method_20("outlineLevelRow", num2 - 1);
        int num4 = OutlinePrefs.method_0();
        if (num4 != 0)
            writer.method_20("outlineLevelCol", num4 - 1);
        writer.method_59();
    }

    private void ReadCols(ElementReader reader)
    {
        ColumnsHandler state = new ColumnsHandler();
        state.Worksheet = this;
        state.Reader = reader;
        state.nextColumn = 0;
        state.Reader.ReadChildren(new ReaderCallback(state.ReadColumns));
    }

    private void WriteCols(ElementWriter2 writer, BiffRecordWriter record)
    {
        int column = 0;
        bool flag1 = false;
        Worksheet2.ColumnFlags flag2 = method_124();
        int width = struct8_1.GetDefaultValue();
        if ((flag2 & Worksheet2.ColumnFlags.flag_1) != 0)
            width = 0;
        // The XML form compares run styles against 0, the binary form against 15, so runs carrying
        // only that base style are skipped.
        int style = writer != null ? 0 : 15;
        while (column <= 16383)
        {
            int flagsStart;
            int flagsEnd;
            int flags;
            struct8_0.GetRangeAt(column, out flagsStart, out flagsEnd, out flags);
            int formatStart;
            int formatEnd;
            CellFormat2 format;
            struct10_1.TryGetRange(column, out formatStart, out formatEnd, out format);
            int widthStart;
            int widthEnd;
            int columnWidth;
            struct8_1.GetRangeAt(column, out widthStart, out widthEnd, out columnWidth);
            // The emitted run ends at the nearest boundary among the flags, format and width runs,
            // so each col element covers one uniform span of all three.
            int lastColumn = flagsEnd;
            if (formatEnd < lastColumn)
                lastColumn = formatEnd;
            if (widthEnd < lastColumn)
                lastColumn = widthEnd;
            // A run is emitted only where it differs from the sheet defaults (flags, width or
            // style). In the binary form, a run reaching column 255 is also emitted when its
            // format differs from class720_0.method_167(), even if nothing else differs.
            if (flags != (int)flag2 || columnWidth != width || format.method_8() != style || record != null && lastColumn >= 255 && (object)format != (object)class720_0.method_167())
            {
                if (writer != null)
                {
                    if (!flag1)
                    {
                        writer.method_46("cols");
                        flag1 = true;
                    }
                    writer.method_46("col");
                    writer.method_20("min", column + 1);
                    writer.method_20("max", lastColumn + 1);
                    // Stored widths are in 1/256ths of a character, so multiplying by 3.90625E-03
                    // (1/256) gives character units; a stored 2560 writes as width 10.
                    writer.method_22("width", columnWidth * 3.90625E-03);
                    if (format.method_8() != 0)
                        writer.method_20("style", format.method_8());
                    if ((flags & 8) != 0)
                        writer.method_15("hidden", true);
                    if ((flags & 64) != 0)
                        writer.method_15("bestFit", true);
                    if ((flags & CustomWidthFlag) != 0)
                        writer.method_15("customWidth", true);
                    if ((flags & 128) != 0)
                        writer.method_15("phonetic", true);
                    if ((flags & 7) != 0)
                        writer.method_20("outlineLevel", flags & 7);
                    if ((flags & CollapsedFlag) != 0)
                        writer.method_15("collapsed", true);
                    writer.method_59();
                }
                else
                {
                    // The binary record format holds only columns 0 to 255. Runs starting above
                    // that are not written, and the loop stops once a run reaches column 255.
                    if (column <= (int)byte.MaxValue)
                        WriteColumnBinary(record, column, lastColumn, flags, columnWidth, format.method_8());
                    if (lastColumn >= (int)byte.MaxValue)
                        break;
                }
            }
            // Advance past the merged run; every lookup returns a run that contains column, so the
            // loop always moves forward and ends after column 16383.
            column = lastColumn + 1;
        }
        if (!flag1)
            return;
        writer.method_59();
    }

    private void WriteColumnBinary(BiffRecordWriter record, int firstColumn, int lastColumn, int flags, int width, int style)
    {
        record.WriteRecordHeader(BiffRecordWriter.RecordType2.ColInfo);
        // A binary run reaching column 255 is written with a last column of 256.
        if (lastColumn >= (int)byte.MaxValue)
            lastColumn = (int)byte.MaxValue + 1;
        record.WriteShort(firstColumn);
        record.WriteShort(lastColumn);
        record.WriteShort(width);
        record.WriteShort(style);
        // The three outline-level bits move to bits 8 to 10 of the options word. Hidden, custom
        // width, best fit and phonetic map to bits 0 to 3, and collapsed to 0x1000. For example,
        // level 2 plus hidden gives 0x0201.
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
        // The declared count presizes the merged-range array only when it lies between 1 and
        // 1048576. A missing, zero or larger count falls back to 7 entries.
        if (state.Reader.TryGetIntAttribute("count", out count) && count > 0 && count <= 1048576)
            struct96_0 = new CellRange[count];
        else
            struct96_0 = new CellRange[7];
        state.Reader.ReadChildren(new ReaderCallback(state.ReadMergeCell));
    }

    private void WriteMergeCells(ElementWriter2 writer)
    {
        if (mergedAreaCount == 0)
            return;
        writer.method_46("mergeCells");
        writer.method_20("count", mergedAreaCount);
        for (int index = 0; index < mergedAreaCount; ++index)
        {
            writer.method_46("mergeCell");
            writer.method_23("ref", ref struct96_0[index]);
            writer.method_59();
        }
        writer.method_59();
    }

    private static Worksheet2.CellValueKind ReadCellType(ElementReader reader, FormulaNodes.ResultSink sink)
    {
        reader.ApplyBoolFlag(false);
        // The first character of the t attribute selects the kind: a one-letter "b", "e", "n" or
        // "s", or the full "inlineStr" or "str". Anything else is reported through vmethod_0 and
        // treated as const_0.
        switch ((int)reader.valueCursor.method_8())
        {
            case 98:
                if (reader.valueCursor.method_13() == 1)
                    return Worksheet2.CellValueKind.const_2;
                break;
            case 101:
                if (reader.valueCursor.method_13() == 1)
                    return Worksheet2.CellValueKind.const_3;
                break;
            case 105:
                if (reader.valueCursor.method_22("inlineStr"))
                {
                    sink.method_40();
                    return Worksheet2.CellValueKind.const_4;
                }
                break;
            case 110:
                if (reader.valueCursor.method_13() == 1)
                    return Worksheet2.CellValueKind.const_0;
                break;
            case 115:
                if (reader.valueCursor.method_13() == 1)
                    return Worksheet2.CellValueKind.const_5;
                if (reader.valueCursor.method_22("str"))
                {
                    sink.method_40();
                    return Worksheet2.CellValueKind.const_6;
                }
                break;
        }
        reader.ReportError();
        return Worksheet2.CellValueKind.const_0;
    }
}
