/*
 * Binds one color across a set of worksheet items: reads use only the first item's fill, while
 * writes reach every item's fill through the PropertyBag.GradientStopOps helpers. The two flags
 * fixed at construction choose which fill is used (the item's own or its line's) and which end of
 * it (FirstColor or LastColor, written with SetPrimary or SetSecondary).
 */
using System;

internal class ColorBinding : IShapeLineFormat
{
    private readonly IWorksheetItems items;

    private readonly bool useSubFormat;

    private readonly bool useSecondary;

    internal ColorBinding(IWorksheetItems items, bool useSubFormat, bool useSecondary)
    {
        this.items = items;
        this.useSubFormat = useSubFormat;
        this.useSecondary = useSecondary;
    }

    /// <summary>
    /// useSubFormat switches every read here to the fill of the item's line; AllFillsMatch and
    /// ForEachFill pass the same flag on to the static helpers.
    /// </summary>
    private FillFormat2 GetFill(PropertyBag.GradientStopOps item)
    {
        if (!this.useSubFormat)
        {
            return item.GetFill();
        }
        return item.GetLine().GetFill();
    }

    private FillFormat2 GetFillAt(int index)
    {
        return this.GetFill(this.items[index]);
    }

    /// <summary>
    /// Only item 0 is read, so the result shows the first item even when others differ;
    /// AllShareColor reports whether they do.
    /// </summary>
    public ColorValue GetColor()
    {
        if (!this.useSecondary)
        {
            return this.GetFillAt(0).FirstColor();
        }
        return this.GetFillAt(0).LastColor();
    }

    public void SetColor(ColorValue color)
    {
        if (this.useSecondary)
        {
            this.ForEachFill(fill => fill.SetSecondary(color));
            return;
        }
        this.ForEachFill(fill => fill.SetPrimary(color));
    }

    public bool AllShareColor()
    {
        ColorValue color = this.GetColor();
        if (!this.useSecondary)
        {
            return this.AllFillsMatch(fill => color.Equals(fill.FirstColor()));
        }
        return this.AllFillsMatch(fill => color.Equals(fill.LastColor()));
    }

    private bool AllFillsMatch(Predicate<FillFormat2> predicate)
    {
        return PropertyBag.GradientStopOps.AllFills(this.items, this.useSubFormat, predicate);
    }

    private void ForEachFill(Action<FillFormat2> action)
    {
        PropertyBag.GradientStopOps.ForEachFill(this.items, this.useSubFormat, action);
    }
}
