/// <summary>
/// Collects CellLayout2 items for a renderer and later removes part of them from a render context.
/// ApplyTo runs ClearPending on each item and then marks it pending. ReleaseItems removes each item
/// that is both selected and pending from the context, then empties the list, so the next round
/// starts with no items. FindMatch finds an item at a given row and column.
/// </summary>
internal class PivotItemList : UIElement.ElementBase.ChartElementBase
{
    private readonly System.Collections.Generic.List<CellLayout2> items;

    private SheetRenderer renderer;

    internal PivotItemList(SheetRenderer renderer)
    {
        this.renderer = renderer;
        this.items = new System.Collections.Generic.List<CellLayout2>();
    }

    internal int ItemCount()
    {
        return this.Items().Count;
    }

    internal System.Collections.Generic.List<CellLayout2> Items()
    {
        return this.items;
    }

    internal void Add2(CellLayout2 item)
    {
        this.Items().Add(item);
    }

    internal CellLayout2 FindMatch(CellLayout2 item)
    {
        for (int i = 0; i < this.ItemCount(); i++)
        {
            CellLayout2 candidate = this.Items()[i];
            // Returns the first item in insertion order at the same row and column, or null;
            // duplicates after it are never reached.
            if (candidate.Row() == item.Row() && candidate.Column() == item.Column())
            {
                return candidate;
            }
        }
        return null;
    }

    internal void ApplyTo(RenderState state)
    {
        RenderContext context = state.GetItem();
        this.CompleteFrom(context, true);
        for (int i = 0; i < this.ItemCount(); i++)
        {
            CellLayout2 item = this.Items()[i];
            // ClearPending runs before the pending mark is set, so each item ends this pass
            // pending.
            item.ClearPending(state);
            item.IsPending(true);
        }
        this.DetachFrom(context, true);
    }

    internal void ReleaseItems(RenderState state)
    {
        if (this.ItemCount() > 0)
        {
            RenderContext context = state.GetItem();
            this.CompleteFrom(context, false);
            for (int i = 0; i < this.ItemCount(); i++)
            {
                CellLayout2 item = this.Items()[i];
                if (item.IsSelected() && item.IsPending())
                {
                    item.Remove(context, SortOrder2.Custom);
                }
            }
            this.DetachFrom(context, false);
        }
        // The list is emptied even when it held no items or nothing was removed, so no item
        // carries over to the next round.
        this.Items().Clear();
    }
}
