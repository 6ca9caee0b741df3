/// <summary>
/// Static helpers over SpreadsheetGear ranges, names, page breaks, workbooks and cell addresses.
/// Several of them cast the public interfaces to internal types such as Worksheet2,
/// WorkbookContext, Workbook2 and CellReference3, so they work only on objects of those types and
/// throw InvalidCastException on any other. Ranges and RangeIndex lists are converted both ways:
/// CopyAreas and ToCellRect turn a range into inclusive CellRange rectangles, while
/// BuildAddressList and GetRangeFromAreas turn rectangles back into A1 text and then into a range.
/// </summary>
internal class RangeHelper : ColorPalette
{
    internal static string GetShortName(SpreadsheetGear.IName name)
    {
        string text = name.Name;
        // Cuts at the first "!", so "Sheet1!Total" gives "Total"; a name with no "!" is returned
        // as it is.
        int num = text.IndexOf("!");
        if (num != -1)
        {
            text = text.Substring(num + 1);
        }
        return text;
    }

    internal static SpreadsheetGear.IRange EvaluateRangeText(SpreadsheetGear.IRange range, string text)
    {
        return EvaluateRangeOnSheet(range.Worksheet, text);
    }

    internal static SpreadsheetGear.IRange EvaluateRangeOnSheet(SpreadsheetGear.ISheet sheet, string text)
    {
        // A null text gives null instead of reaching EvaluateRange.
        if (text == null)
        {
            return null;
        }
        return sheet.EvaluateRange(text);
    }

    internal static SpreadsheetGear.IHPageBreak FindHorizontalPageBreak(SpreadsheetGear.IRange range)
    {
        SpreadsheetGear.IHPageBreaks hPageBreaks = range.Worksheet.HPageBreaks;
        // Linear search for the first break whose location row equals the range's top row; null if
        // none. The vertical search below does the same by column.
        for (int i = 0; i < hPageBreaks.Count; i++)
        {
            SpreadsheetGear.IHPageBreak hPageBreak = hPageBreaks[i];
            if (hPageBreak.Location.Row == range.Row)
            {
                return hPageBreak;
            }
        }
        return null;
    }

    internal static SpreadsheetGear.IVPageBreak FindVerticalPageBreak(SpreadsheetGear.IRange range)
    {
        SpreadsheetGear.IVPageBreaks vPageBreaks = range.Worksheet.VPageBreaks;
        for (int i = 0; i < vPageBreaks.Count; i++)
        {
            SpreadsheetGear.IVPageBreak vPageBreak = vPageBreaks[i];
            if (vPageBreak.Location.Column == range.Column)
            {
                return vPageBreak;
            }
        }
        return null;
    }

    internal static SpreadsheetGear.IWorkbook GetWorkbookByName(SpreadsheetGear.IWorkbooks workbooks, string name)
    {
        // A null name gives null before the workbooks indexer is used.
        if (name == null)
        {
            return null;
        }
        return workbooks[name];
    }

    internal static string GetValueErrorText(SpreadsheetGear.IWorkbookSet workbookSet, SpreadsheetGear.ValueError error)
    {
        return ((WorkbookContext)workbookSet).method_79().ErrorText(error);
    }

    internal static string GetCellAddressText(SpreadsheetGear.IRange range, bool absolute)
    {
        return GetCellAddressAt(range.Worksheet, range.Row, range.Column, absolute);
    }

    internal static string GetCellAddressAt(SpreadsheetGear.IWorksheet worksheet, int row, int column, bool absolute)
    {
        return ((Worksheet2)worksheet).GetCellText(row, column, absolute);
    }

    internal static NumberFormat2 GetCellStyle(SpreadsheetGear.IRange range)
    {
        return GetCellInfo(range).NumberFormat();
    }

    internal static CellFormat2 GetCellInfo(SpreadsheetGear.IRange range)
    {
        return ((Worksheet2)range.Worksheet).GetCellAt(range.Row, range.Column);
    }

    internal static SpreadsheetGear.IPageSetup GetPageSetup(SpreadsheetGear.IWorksheet worksheet)
    {
        return EnablePageSetupUpdate(worksheet.PageSetup);
    }

    internal static SpreadsheetGear.IPageSetup EnablePageSetupUpdate(SpreadsheetGear.IPageSetup pageSetup)
    {
        ((Worksheet2.PageSetup2)pageSetup).ResetIfDefault(true);
        return pageSetup;
    }

    internal static SpreadsheetGear.Advanced.Cells.IValue GetCellValue(SpreadsheetGear.IRange range)
    {
        return ((SpreadsheetGear.Advanced.Cells.IValues)range.Worksheet)[range.Row, range.Column];
    }

    internal static int CountNonEmptyCells(SpreadsheetGear.IRange range)
    {
        int num = 0;
        SpreadsheetGear.Advanced.Cells.IValues values = (SpreadsheetGear.Advanced.Cells.IValues)range.Worksheet;
        // Counts every cell in the range's bounding rectangle whose value is non-null; for
        // example, A1:B2 holding values only in A1 and B2 gives 2.
        CellRange rect = ToCellRect(range);
        for (int i = rect.Top(); i <= rect.Bottom(); i++)
        {
            for (int j = rect.FirstColumn(); j <= rect.LastColumn(); j++)
            {
                if (values[i, j] != null)
                {
                    num++;
                }
            }
        }
        return num;
    }

    internal static int IndexOfWorkbook(SpreadsheetGear.IWorkbooks workbooks, SpreadsheetGear.IWorkbook workbook)
    {
        int i = 0;
        while (i < workbooks.Count)
        {
            // Compares references, so it finds this exact workbook object; -1 if it is not in the
            // collection.
            if (workbooks[i] == workbook)
            {
                return i;
            }
            i++;
        }
        return -1;
    }

    internal static string CreateUniqueName(SpreadsheetGear.INames names, bool forSheet)
    {
        CharBuffer buffer = CharBuffer.Empty;
        int num = 1;
        string text;
        do
        {
            // The text is set again on each pass, so only one number is ever appended: if
            // "SheetName1" is taken, the next try is "SheetName2", not "SheetName12".
            if (forSheet)
            {
                buffer.SetText("SheetName");
            }
            else
            {
                buffer.SetText("BookName");
            }
            buffer.AppendInt(num);
            text = buffer.ToString();
            num++;
        }
        while (names[text] != null);
        return text;
    }

    internal static bool IsWorkbookProtected(SpreadsheetGear.IWorkbook workbook)
    {
        return ((Workbook2)workbook).GetModifiedFlag();
    }

    internal static bool IsHiddenName(SpreadsheetGear.IName name)
    {
        // The result is the IsVolatile value of the name's CellReference3 form.
        return ((FormulaNodes.CellReference3)name).IsVolatile();
    }

    internal static bool NameRefersToSheet(SpreadsheetGear.IName name, SpreadsheetGear.IWorksheet worksheet)
    {
        return ((FormulaNodes.CellReference3)name).Scope() == worksheet;
    }

    /// <summary>
    /// The name of the worksheet of range: the key the sort history keeps a sheet's sort under.
    /// </summary>
    internal static string GetSheetName(SpreadsheetGear.IRange range)
    {
        return range.Worksheet.Name;
    }

    internal static string GetA1Address(SpreadsheetGear.IRange range)
    {
        // Relative row and column with external off; GetA1AddressAbsolute below makes both
        // absolute and turns external on.
        return range.GetAddress(false, false, SpreadsheetGear.ReferenceStyle.A1, false, null);
    }

    internal static string GetA1AddressAbsolute(SpreadsheetGear.IRange range)
    {
        return range.GetAddress(true, true, SpreadsheetGear.ReferenceStyle.A1, true, null);
    }

    internal static CellRange ToCellRect(SpreadsheetGear.IRange range)
    {
        // Inclusive corners: Row 2, Column 3, RowCount 4 and ColumnCount 1 give rows 2 to 5 in
        // column 3.
        return new CellRange(range.Row, range.Column, range.Row + range.RowCount - 1, range.Column + range.ColumnCount - 1);
    }

    /// <summary>
    /// The area count goes to Clear first, then each area's rectangle is added in area order.
    /// </summary>
    internal static void CopyAreas(SpreadsheetGear.IRange range, RangeIndex areas)
    {
        int areaCount = range.AreaCount;
        areas.Clear(areaCount);
        for (int i = 0; i < areaCount; i++)
        {
            areas.Add(ToCellRect(range.GetArea(i)));
        }
    }

    internal static bool RangesIntersect(SpreadsheetGear.IRange first, SpreadsheetGear.IRange second)
    {
        // Despite the name, true only when the first range's rectangle ContainsRange the second's.
        return ToCellRect(first).ContainsRange(ToCellRect(second));
    }

    internal static SpreadsheetGear.IRange GetBottomRightCell(SpreadsheetGear.IRange range)
    {
        // Index is relative to the range, so a 3-row by 2-column range gives the cell at [2, 1]
        // within it.
        return range[range.RowCount - 1, range.ColumnCount - 1];
    }

    internal static string BuildAddressList(SpreadsheetGear.IWorkbookSet workbookSet, SpreadsheetGear.IWorksheet worksheet, RangeIndex areas, bool external, bool rowAbsolute, bool columnAbsolute)
    {
        string text = "";
        for (int i = 0; i < areas.Count(); i++)
        {
            // The separator goes only between items, using the workbook set's list separator; an
            // empty RangeIndex gives "".
            if (i != 0)
            {
                text += ((WorkbookContext)workbookSet).method_79().ListSeparator();
            }
            text += BuildRectAddress(workbookSet, worksheet, areas.GetItem(i), external, rowAbsolute, columnAbsolute);
        }
        return text;
    }

    internal static SpreadsheetGear.IRange GetRangeFromAreas(SpreadsheetGear.IWorksheet worksheet, RangeIndex areas)
    {
        // A null worksheet leaves out the sheet prefix, and both axes are absolute, so the text
        // resolves on whatever worksheet's Cells it is passed to.
        string text = BuildAddressList(worksheet.WorkbookSet, null, areas, false, true, true);
        return worksheet.Cells[text];
    }

    internal static string BuildRectAddress(SpreadsheetGear.IWorkbookSet workbookSet, SpreadsheetGear.IWorksheet worksheet, CellRange rect, bool external, bool rowAbsolute, bool columnAbsolute)
    {
        // The same absolute flags apply to both corners, so the first and last row share one
        // setting, and so do the first and last column.
        string text = workbookSet.GetAddress(rect.Top(), rect.FirstColumn(), rect.Bottom(), rect.LastColumn(), 0, 
            0, rowAbsolute, columnAbsolute, rowAbsolute, columnAbsolute, false, SpreadsheetGear.ReferenceStyle.A1);
        if (worksheet != null)
        {
            // With a worksheet, its sheet address is put before the cell address, and the external
            // flag is passed on to form it.
            text = ((WorkbookContext)workbookSet).GetSheetAddress((Worksheet2)worksheet, external) + text;
        }
        return text;
    }

    internal static SpreadsheetGear.IRange GetCellAt(SpreadsheetGear.IWorksheet worksheet, CellPosition position)
    {
        return worksheet.Cells[position.Row(), position.Column()];
    }

    internal static SpreadsheetGear.IRange GetRectRange(SpreadsheetGear.IWorksheet worksheet, CellRange rect)
    {
        return worksheet.Cells[rect.Top(), rect.FirstColumn(), rect.Bottom(), rect.LastColumn()];
    }

    internal static CellRange GetMergedRect(SpreadsheetGear.IWorksheet worksheet, CellRange rect)
    {
        // Widens the rectangle to the merge area of the range it covers, and returns that area as
        // a CellRange.
        rect = ToCellRect(GetRectRange(worksheet, rect).EntireMergeArea);
        return rect;
    }
}
