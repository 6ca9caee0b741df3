/// <summary>
/// Lays out scroll bars and the tab strip for a sheet view host but declines scrolling itself.
/// UpdateScrollFrame places bars and the tab strip from values read off the view controller.
/// UpdateScrollEdge gives every enabled bar one fixed range. Both scroll requests return false.
/// </summary>
internal abstract class ScrollController : ScrollControllerBase
{
    #region Internal Properties, Methods, Functions and Fields

    internal ScrollController(SheetViewHost owner) : base(owner) 
    { 
    }

    /// <summary>
    /// Reads six values from the view controller and uses them as rectangle coordinates. Two bars
    /// are first placed with false flags and empty rectangles. splitRight starts at scrollColumn,
    /// plus headerSize when there is a header (for example 600 + 17 = 617), and sets the tab
    /// strip's width when there is no split.
    /// </summary>
    internal override void UpdateScrollFrame(double splitRatio, int headerSize, int height, bool hasSplit, bool hasFrozen, bool hasHeader)
    {
        int firstRow = this.GetScrollModel().GetFirstRow();
        int firstColumn = this.GetScrollModel().GetFirstColumn();
        int scrollColumn = this.GetScrollModel().GetScrollColumn();
        int scrollRow = this.GetScrollModel().GetScrollRow();
        int lastRow = this.GetScrollModel().GetLastRow();
        int lastColumn = this.GetScrollModel().GetLastColumn();
        this.GetViewHost().PlaceScrollBar(false, true, false, 0, 0, 0, 0);
        this.GetViewHost().PlaceScrollBar(false, false, false, 0, 0, 0, 0);
        if (hasHeader)
        {
            int headerLeft = scrollColumn;
            int headerTop = firstColumn;
            int headerWidth = headerSize;
            int headerHeight = lastColumn;
            this.GetViewHost().PlaceScrollBar(true, true, true, headerLeft, headerTop, headerWidth, headerHeight);
        }
        else
        {
            this.GetViewHost().PlaceScrollBar(true, true, false, 0, 0, 0, 0);
        }
        int splitRight = scrollColumn;
        if (hasHeader)
        {
            splitRight += headerSize;
        }
        if (hasFrozen)
        {
            int frozenLeft;
            if (hasSplit)
            {
                // With a split, the frozen bar starts at splitRatio of lastRow, truncated: 0.5 and
                // 801 give 400, which also becomes splitRight.
                frozenLeft = (int)(splitRatio * lastRow);
                splitRight = frozenLeft;
            }
            else
            {
                frozenLeft = firstRow;
            }
            int frozenTop = scrollRow;
            int frozenWidth = scrollColumn - frozenLeft;
            int frozenHeight = height;
            this.GetViewHost().PlaceScrollBar(true, false, true, frozenLeft, frozenTop, frozenWidth, frozenHeight);
        }
        else
        {
            this.GetViewHost().PlaceScrollBar(true, false, false, 0, 0, 0, 0);
        }
        if (hasSplit)
        {
            int splitLeft = firstRow;
            int splitTop = scrollRow;
            int splitWidth = splitRight - splitLeft;
            int splitHeight = height;
            this.GetViewHost().PlaceTabStrip(true, splitLeft, splitTop, splitWidth, splitHeight);
        }
        else
        {
            this.GetViewHost().PlaceTabStrip(false, 0, 0, 0, 0);
        }
    }

    internal override void UpdateScrollEdge(bool horizontal, bool primary)
    {
        if (this.GetViewHost().IsScrollBarEnabled(horizontal, primary))
        {
            // Fixed range arguments for any enabled bar, independent of the sheet.
            this.GetViewHost().SetScrollBarRange(horizontal, primary, 0, 9, 1, 10, 0);
        }
    }

    internal override bool TryStepScroll(bool horizontal, ScrollMode mode, bool large, int amount)
    {
        return false;
    }

    internal override bool TryScrollTo(bool horizontal, bool primary, ScrollMode mode, bool large, int amount)
    {
        return false;
    }

    #endregion Internal Properties, Methods, Functions and Fields

}
