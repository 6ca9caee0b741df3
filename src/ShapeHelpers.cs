/// <summary>
/// Helpers that check or apply one line property across every selected item.
/// </summary>
internal class ShapeHelpers
{
    /// <summary>
    /// A single item counts as uniform straight away. An empty collection is not handled by that
    /// early return and reaches items[0].
    /// </summary>
    internal static bool AllSameStyle(IWorksheetItems items, PropertyBag.LinePropertyId propertyId)
    {
        int count = items.Count;
        if (count == 1)
            return true;
        int num = items[0].method_1(propertyId).method_15();
        for (int index = 1; index < count; ++index)
        {
            if (items[index].method_1(propertyId).method_15() != num)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Compares the masked-flag test result of each item with the first item's; true means all
    /// items give the same answer, not that the flag is set.
    /// </summary>
    internal static bool AllSameFlag(IWorksheetItems items, PropertyBag.LinePropertyId propertyId, uint mask, uint value)
    {
        int count = items.Count;
        if (count == 1)
            return true;
        bool flag = items[0].method_29(propertyId, mask, value);
        for (int index = 1; index < count; ++index)
        {
            if (items[index].method_29(propertyId, mask, value) != flag)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Applies the setting, then passes style to each item right after, in that order.
    /// </summary>
    internal static void ApplyFillSetting(IWorksheetItems items, PropertyBag.LinePropertyId propertyId, uint mask, bool value, MarkerStyle2 style)
    {
        int count = items.Count;
        for (int index = 0; index < count; ++index)
        {
            PropertyBag.GradientStopOps item = items[index];
            item.method_36(propertyId, mask, value);
            item.method_13(style);
        }
    }

    /// <summary>
    /// Same loop as ApplyFillSetting, but clears the masked property instead of setting it.
    /// </summary>
    internal static void ApplyRemoval(IWorksheetItems items, PropertyBag.LinePropertyId propertyId, uint mask, MarkerStyle2 style)
    {
        int count = items.Count;
        for (int index = 0; index < count; ++index)
        {
            PropertyBag.GradientStopOps item = items[index];
            item.method_24(propertyId, mask);
            item.method_13(style);
        }
    }
}
