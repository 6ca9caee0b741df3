/// <summary>
/// Builds, paints and hit-tests the row headers, column headers and the corner cell of a sheet
/// view, working from the renderer's GridLayout. SetBounds fixes the row header strip (left, width)
/// and the column header strip (top, height); the corner is where the two meet and exists only when
/// both have a positive size. UpdateLayout rebuilds the header lists from the layout's row and
/// column tracks, but only while the renderer options have the Left primary bit, and it clears that
/// bit afterwards, so later paints reuse the lists until the bit is set again. Render and
/// RenderRows both paint through RenderLines, which calls UpdateLayout first; RenderRows passes the
/// host view's selection for a second pass. The header hit tests look for hidden columns or rows
/// next to an edge while holding the workbook set lock.
/// </summary>
internal class FormatStyle : UIElement.ElementBase
{
    /// <summary>
    /// Supplies the options, the GridLayout, the host view, the workbook set and the worksheet;
    /// every layout and font lookup goes through it.
    /// </summary>
    private readonly SheetRenderer renderer;
    /// <summary>
    /// Each list is refilled in track order, so entry i lines up with part i of the matching track;
    /// the hit tests rely on this when they read both by the same index.
    /// </summary>
    private readonly CellLayout2.CellLayoutList rowHeaders;
    private readonly CellLayout2.CellLayoutList columnHeaders;
    private readonly CellLayout2 cornerHeader;
    private int rowHeaderLeft;
    private int rowHeaderWidth;
    private int columnHeaderTop;
    private int columnHeaderHeight;
    private const int RowResizeMargin = 4;
    private const int ColumnResizeMargin = 6;

    internal FormatStyle(SheetRenderer renderer)
    {
        this.renderer = renderer;
        this.rowHeaders = new CellLayout2.CellLayoutList();
        this.columnHeaders = new CellLayout2.CellLayoutList();
        this.cornerHeader = new CellLayout2();
        // A start of -1 on both axes keeps the corner out of index lookups and out of selection
        // tests, which go by the headers' starts.
        this.cornerHeader.SetKind(ElementKind.const_24);
        this.cornerHeader.SetStart(-1, -1);
    }

    internal int EndPosition()
    {
        return this.columnHeaderTop + this.columnHeaderHeight;
    }

    internal int Span()
    {
        return this.columnHeaderHeight;
    }

    /// <summary>
    /// A strip that runs across the layout's horizontal extent at the column header height; for
    /// example, with layout left 40, width 600, top 0 and height 20, it is (40, 0, 600, 20).
    /// </summary>
    internal IntRectangle GetBounds()
    {
        IntRectangle result = IntRectangle.Empty;
        result.SetX(this.Layout().GetLeft());
        result.SetY(this.Start());
        result.SetWidth(this.Layout().GetWidth());
        result.SetHeight(this.Span());
        return result;
    }

    /// <summary>
    /// The layout's right edge; HitTestColumnHeader uses it as the end edge for finding hidden
    /// columns after the last one.
    /// </summary>
    internal int GetSize()
    {
        return this.Layout().GetRight();
    }

    internal bool HasSpan()
    {
        return this.columnHeaderHeight > 0;
    }

    internal int Start()
    {
        return this.columnHeaderTop;
    }

    internal int GetOffset()
    {
        return this.Layout().GetBottom();
    }

    /// <summary>
    /// The same for rows: x and width come from the row header strip, y and height from the
    /// layout's vertical extent.
    /// </summary>
    internal IntRectangle GetAltBounds()
    {
        IntRectangle result = IntRectangle.Empty;
        result.SetX(this.AltStart());
        result.SetY(this.Layout().GetTop());
        result.SetWidth(this.AltSpan());
        result.SetHeight(this.Layout().GetHeight());
        return result;
    }

    internal int GetEnd()
    {
        return this.rowHeaderLeft + this.rowHeaderWidth;
    }

    internal bool HasAltSpan()
    {
        return this.rowHeaderWidth > 0;
    }

    internal int AltSpan()
    {
        return this.rowHeaderWidth;
    }

    internal int AltStart()
    {
        return this.rowHeaderLeft;
    }

    internal IntRectangle GetFullBounds()
    {
        // The corner: SetBounds(0, 0, 40, 20) gives (0, 0, 40, 20), the space left of the column
        // headers and above the row headers.
        return new IntRectangle(this.rowHeaderLeft, this.columnHeaderTop, this.rowHeaderWidth, this.columnHeaderHeight);
    }

    internal bool IsActive()
    {
        return this.HasAltSpan() && this.HasSpan();
    }

    internal void UpdateLayout(RenderContext context)
    {
        // Without this bit the lists are left as they are, so a change in the tracks shows only
        // after the bit is set again.
        if (this.renderer.GetOptions().HasPrimaryFlagThree())
        {
            // The rebuild is wrapped in CompleteFrom and DetachFrom with false, while the paint in
            // RenderLines uses true.
            this.CompleteFrom(context, false);
            if (this.IsActive())
            {
                this.cornerHeader.AssignBounds(this.GetFullBounds());
            }
            else
            {
                // When either strip has zero size, the corner is taken off the context instead of
                // being given empty bounds.
                this.cornerHeader.Remove(context, SortOrder2.Custom);
            }
            this.UpdateRowHeaders(context);
            this.UpdateColumnHeaders(context);
            this.DetachFrom(context, false);
            // Clearing the bit last makes each later paint skip the rebuild.
            this.renderer.GetOptions().ClearPrimaryFlags(BorderFlags.Left);
        }
    }

    /// <summary>
    /// Searches the column headers from last to first for one whose RowStart equals index, and
    /// returns Empty if none matches, such as for a column scrolled out of the track.
    /// </summary>
    internal IntRectangle FindHeaderBounds(int index)
    {
        int num = this.columnHeaders.Count;
        CellLayout2 header;
        while (num-- > 0)
        {
            header = this.columnHeaders[num];
            if (header.RowStart() == index)
            {
                return header.GetBounds();
            }
        }
        return IntRectangle.Empty;
    }

    internal IntRectangle FindRowHeaderBounds(int index)
    {
        int num = this.rowHeaders.Count;
        CellLayout2 header;
        while (num-- > 0)
        {
            header = this.rowHeaders[num];
            if (header.ColumnStart() == index)
            {
                return header.GetBounds();
            }
        }
        return IntRectangle.Empty;
    }

    /// <summary>
    /// The margin widens the strip by 6 to the right only, so a pointer just past the last column
    /// still hits.
    /// </summary>
    internal bool HitTestColumns(int x, int y, bool includeMargin)
    {
        if (this.HasSpan())
        {
            IntRectangle bounds = this.GetBounds();
            if (includeMargin)
            {
                bounds.SetWidth(bounds.GetWidth() + 6);
            }
            return bounds.Contains(x, y);
        }
        return false;
    }

    internal GridParts HitTestColumnHeader(SpreadsheetGear.IWorksheet worksheet, int x, int y, out int position, out bool isResize)
    {
        position = -1;
        isResize = false;
        if (this.HitTestColumns(x, y, true))
        {
            position = this.GetSize();
            // The end edge is tried first, so a hidden column after the last visible one wins over
            // the per-header tests.
            GridParts part = this.HitTestColumnResize(worksheet, x, position, -1, out isResize);
            if (part != null)
            {
                return part;
            }
            int num = this.columnHeaders.Count;
            GridParts candidate;
            // Walks headers right to left. At each header it tries the resize band just past its
            // left edge, then a ±6 band around its right edge. For example, a header ending at 100
            // returns its track part for any x from 94 to 106. The position output keeps the last
            // edge tried.
            while (num-- > 0)
            {
                candidate = this.Layout().GetColumnTrack().GetPart(num);
                CellLayout2 header = this.columnHeaders[num];
                position = header.Left();
                part = this.HitTestColumnResize(worksheet, x, position, candidate.GetIndex(), out isResize);
                if (part != null)
                {
                    return part;
                }
                position = header.Right();
                if (x >= position - 6 && x <= position + 6)
                {
                    return candidate;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Like HitTestColumns, but the margin adds 4 below the strip.
    /// </summary>
    internal bool HitTestRows(int x, int y, bool includeMargin)
    {
        if (this.HasAltSpan())
        {
            IntRectangle bounds = this.GetAltBounds();
            if (includeMargin)
            {
                bounds.SetHeight(bounds.GetHeight() + 4);
            }
            return bounds.Contains(x, y);
        }
        return false;
    }

    internal GridParts HitTestRowHeader(SpreadsheetGear.IWorksheet worksheet, int x, int y, out int position, out bool isResize)
    {
        position = -1;
        isResize = false;
        if (this.HitTestRows(x, y, true))
        {
            position = this.GetOffset();
            GridParts tuple = this.HitTestRowResize(worksheet, y, position, -1, out isResize);
            if (tuple != null)
            {
                return tuple;
            }
            int num = this.rowHeaders.Count;
            GridParts tuple2;
            // Same walk as for columns, bottom to top, with a ±4 band around each header's bottom
            // edge.
            while (num-- > 0)
            {
                tuple2 = this.Layout().GetRowTrack().GetPart(num);
                CellLayout2 lineShape = this.rowHeaders[num];
                position = lineShape.Top();
                tuple = this.HitTestRowResize(worksheet, y, position, tuple2.GetIndex(), out isResize);
                if (tuple != null)
                {
                    return tuple;
                }
                position = lineShape.Bottom();
                if (y >= position - 4 && y <= position + 4)
                {
                    return tuple2;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// True only inside the corner, and only when both strips exist.
    /// </summary>
    internal bool HitTestBody(int x, int y)
    {
        if (this.IsActive())
        {
            return this.GetFullBounds().Contains(x, y);
        }
        return false;
    }

    internal override void Render(RenderContext context)
    {
        BorderStyle2 columnFill = context.GetFillForKind(BorderKind.const_3);
        BorderStyle2 rowFill = context.GetFillForKind(BorderKind.const_11);
        LineStyle2 line = context.GetLineForKind(FillMode2.const_1);
        // The normal pass: the sheet model's primary rectangles are used as the selection, and the
        // corner is treated as selected.
        this.RenderLines(context, columnFill, rowFill, line, this.renderer.GetSheetModel().GetPrimaryRects(), true, false);
    }

    internal void RenderRows(RenderContext context)
    {
        ShapeLayoutInfo info = this.HostView().GetShapeLayoutInfo();
        BorderStyle2 columnFill = context.GetFillForKind(BorderKind.const_4);
        BorderStyle2 rowFill = context.GetFillForKind(BorderKind.const_12);
        LineStyle2 line = context.GetLineForKind(FillMode2.const_2);
        // The selection is used only when IsHighlighted is true. The corner counts as selected only
        // when IncludesAllCells is also true.
        bool flag = info.IsHighlighted();
        RangeIndex selection = flag ? info.GetAreas() : null;
        bool flag2 = flag && info.IncludesAllCells();
        this.RenderLines(context, columnFill, rowFill, line, selection, flag2, true);
    }

    internal void SetBounds(int left, int top, int width, int height)
    {
        this.rowHeaderLeft = left;
        this.columnHeaderTop = top;
        this.rowHeaderWidth = width;
        this.columnHeaderHeight = height;
    }

    private void RenderLines(RenderContext context, BorderStyle2 columnFill, BorderStyle2 rowFill, LineStyle2 line, RangeIndex selection, bool cornerSelected, bool selectionPass)
    {
        // The layout is brought up to date before painting, so a pending rebuild is never painted
        // from stale lists.
        this.UpdateLayout(context);
        this.CompleteFrom(context, true);
        if (this.HasAltSpan())
        {
            int num = this.rowHeaders.Count;
            while (num-- > 0)
            {
                CellLayout2 header = this.rowHeaders[num];
                // A row header counts as selected when the selection contains the column index
                // stored as its ColumnStart; the column headers below test ContainsRow against
                // RowStart.
                this.RenderLine(context, rowFill, line, header, selection != null && selection.ContainsColumn(header.ColumnStart()), selectionPass);
            }
        }
        if (this.HasSpan())
        {
            int num = this.columnHeaders.Count;
            while (num-- > 0)
            {
                CellLayout2 header = this.columnHeaders[num];
                this.RenderLine(context, columnFill, line, header, selection != null && selection.ContainsRow(header.RowStart()), selectionPass);
            }
        }
        if (this.IsActive())
        {
            // The corner is painted last and uses the column fill.
            this.RenderLine(context, columnFill, line, this.cornerHeader, cornerSelected, selectionPass);
        }
        this.DetachFrom(context, true);
    }

    private void RenderLine(RenderContext context, BorderStyle2 fill, LineStyle2 line, CellLayout2 header, bool selected, bool selectionPass)
    {
        // Cases: selected in the selection pass sets read-only and paints; selected in the normal
        // pass clears read-only unless the status is const_3, then paints; unselected in the
        // selection pass clears read-only and paints only when the status is const_3; unselected
        // in the normal pass paints nothing.
        bool flag = context.GetStatus(header) == DrawStatus.const_3;
        if (selected)
        {
            if (selectionPass)
            {
                header.SetReadOnly(true);
            }
            else if (!flag)
            {
                header.SetReadOnly(false);
            }
            header.PaintWith(context, fill, line);
            return;
        }
        if (selectionPass)
        {
            header.SetReadOnly(false);
            if (flag)
            {
                header.PaintWith(context, fill, line);
            }
        }
    }

    /// <summary>
    /// Places one header per column track part, left to right from the layout's left edge, each as
    /// wide as its part; with left 40 and part sizes 64 and 64 the headers start at x 40 and 104.
    /// </summary>
    private void UpdateColumnHeaders(RenderContext context)
    {
        if (this.HasSpan())
        {
            SpreadsheetGear.IWorkbookSet system = this.renderer.GetWorkbookSet();
            GridParts.Track track = this.ColumnTrack();
            int num = this.Layout().GetLeft();
            int num2 = track.GetCount();
            // Reset sizes the list for the track count before the Adds; RemoveUIElements then runs
            // on the refilled list.
            this.columnHeaders.Reset(num2);
            string text;
            float num3;
            SpreadsheetGear.Color color;
            this.GetHeaderFont(context, out text, out num3, out color);
            for (int i = 0; i < num2; i++)
            {
                GridParts tuple = track.GetPart(i);
                int num4 = tuple.GetIndex();
                int num5 = tuple.GetSize();
                CellLayout2 lineShape = this.columnHeaders.Add();
                lineShape.SetKind(ElementKind.const_3);
                lineShape.Place(num, this.columnHeaderTop, num5, this.columnHeaderHeight);
                lineShape.SetStart(-1, num4);
                // The label is the column name that ColorPalette makes for the part's column index
                // in this workbook set.
                lineShape.set_Content(ColorPalette.ColumnNumberToName(system, num4));
                lineShape.set_FontName(text);
                lineShape.set_FontSize(num3);
                lineShape.set_FillColor(color);
                lineShape.set_IsGrouped(false);
                lineShape.set_IsOutlined(false);
                num += num5;
            }
            this.columnHeaders.RemoveUIElements(context, SortOrder2.Ascending);
            return;
        }
        // A column header strip with no height clears the whole list.
        this.columnHeaders.Clear(context, SortOrder2.Custom);
    }

    private void UpdateRowHeaders(RenderContext context)
    {
        if (this.HasAltSpan())
        {
            GridParts.Track track = this.RowTrack();
            // Rows stack downward from the layout's top edge, each as tall as its track part,
            // inside the row header strip's x and width.
            int num = this.Layout().GetTop();
            int num2 = track.GetCount();
            this.rowHeaders.Reset(num2);
            string text;
            float num3;
            SpreadsheetGear.Color color;
            this.GetHeaderFont(context, out text, out num3, out color);
            for (int i = 0; i < num2; i++)
            {
                GridParts tuple = track.GetPart(i);
                int num4 = tuple.GetIndex();
                int num5 = tuple.GetSize();
                CellLayout2 lineShape = this.rowHeaders.Add();
                lineShape.SetKind(ElementKind.const_13);
                lineShape.Place(this.rowHeaderLeft, num, this.rowHeaderWidth, num5);
                lineShape.SetStart(num4, -1);
                // Track indexes start at zero, while the label starts at one.
                lineShape.set_Content(this.FormatRowNumber(num4));
                lineShape.set_FontName(text);
                lineShape.set_FontSize(num3);
                lineShape.set_FillColor(color);
                lineShape.set_IsGrouped(false);
                lineShape.set_IsOutlined(false);
                lineShape.set_VerticalAlign(SpreadsheetGear.VAlign.Bottom);
                num += num5;
            }
            this.rowHeaders.RemoveUIElements(context, SortOrder2.Ascending);
            return;
        }
        this.rowHeaders.Clear(context, SortOrder2.Custom);
    }

    private void GetHeaderFont(RenderContext context, out string fontName, out float fontSize, out SpreadsheetGear.Color fontColor)
    {
        // Every header gets the workbook's font name and size and the default font color.
        SpreadsheetGear.IWorkbook workbook = this.renderer.GetWorksheet().Workbook;
        fontName = ColorPalette.GetWorkbookFontName(workbook);
        fontSize = ColorPalette.GetWorkbookFontSize(workbook);
        fontColor = ColorPalette.DefaultFontColor;
    }

    private GridParts HitTestColumnResize(SpreadsheetGear.IWorksheet worksheet, int x, int position, int index, out bool isResize)
    {
        isResize = false;
        // The resize band is x from position + 3 to position + 6, so it lies just to the right of
        // the edge.
        if (x >= position + 3 && x <= position + 6)
        {
            // The lock is taken and graphics begun before the try, and the finally releases both
            // on every path out of it, including the early return of a part.
            worksheet.WorkbookSet.GetLock();
            ViewMetrics metrics = this.HostView().BeginGraphics();
            try
            {
                if (index == -1)
                {
                    // An index of -1 means the end edge, so the column after GetLastColumn is used.
                    index = this.HostView().GetLastColumn() + 1;
                }
                GridParts part = this.Layout().GetHiddenColumnBefore(metrics, index);
                if (part != null)
                {
                    // isResize is true only when a hidden column is found; otherwise the method
                    // returns null with isResize false.
                    isResize = true;
                    return part;
                }
            }
            finally
            {
                // Runs even when GetHiddenColumnBefore throws, so EndGraphics and the lock release always
                // follow a successful entry into the try.
                this.HostView().EndGraphics();
                worksheet.WorkbookSet.ReleaseLock();
            }
        }
        return null;
    }

    private GridParts HitTestRowResize(SpreadsheetGear.IWorksheet worksheet, int y, int position, int index, out bool isResize)
    {
        isResize = false;
        // Rows use a band from position + 2 to position + 4 below the edge, and -1 again stands
        // for the end edge after the last row.
        if (y >= position + 2 && y <= position + 4)
        {
            worksheet.WorkbookSet.GetLock();
            ViewMetrics metrics = this.HostView().BeginGraphics();
            try
            {
                if (index == -1)
                {
                    index = this.HostView().GetLastRow() + 1;
                }
                GridParts part = this.Layout().GetHiddenRowBefore(metrics, index);
                if (part != null)
                {
                    isResize = true;
                    return part;
                }
            }
            finally
            {
                this.HostView().EndGraphics();
                worksheet.WorkbookSet.ReleaseLock();
            }
        }
        return null;
    }

    private GridParts.Track ColumnTrack()
    {
        return this.Layout().GetColumnTrack();
    }

    private IGridView HostView()
    {
        return this.renderer.GetHostView();
    }

    private GridParts.Track RowTrack()
    {
        return this.Layout().GetRowTrack();
    }

    private GridLayout Layout()
    {
        return this.renderer.GetCellModel();
    }

    private string FormatRowNumber(int index)
    {
        // Turns the zero-based index into the label, so index 0 gives "1".
        index++;
        return index.ToString();
    }
}
