/// <summary>
/// Static helpers that either test whether all worksheet items agree on one line property, or write
/// one property to every item and call Invalidate with the given marker style right after each
/// write. The tests take item 0 as the reference and return false at the first item that differs.
/// </summary>
internal class ShapeHelpers
{
    internal static bool AllSameStyle(IWorksheetItems items, PropertyBag.LinePropertyId propertyId)
    {
        int count = items.Count;
        // A single item counts as agreeing without the property being read.
        if (count == 1)
            return true;
        int num = items[0].Get(propertyId).GetInt();
        for (int index = 1; index < count; ++index)
        {
            if (items[index].Get(propertyId).GetInt() != num)
                return false;
        }
        return true;
    }

    internal static bool AllSameFlag(IWorksheetItems items, PropertyBag.LinePropertyId propertyId, uint mask, uint value)
    {
        int count = items.Count;
        if (count == 1)
            return true;
        // The flags compared are GetBoolean's results for the given mask and value, not raw
        // property values.
        bool flag = items[0].GetBoolean(propertyId, mask, value);
        for (int index = 1; index < count; ++index)
        {
            if (items[index].GetBoolean(propertyId, mask, value) != flag)
                return false;
        }
        return true;
    }

    internal static void ApplyFillSetting(IWorksheetItems items, PropertyBag.LinePropertyId propertyId, uint mask, bool value, MarkerStyle2 style)
    {
        int count = items.Count;
        for (int index = 0; index < count; ++index)
        {
            PropertyBag.GradientStopOps item = items[index];
            item.SetBoolean(propertyId, mask, value);
            item.Invalidate(style);
        }
    }

    internal static void ApplyRemoval(IWorksheetItems items, PropertyBag.LinePropertyId propertyId, uint mask, MarkerStyle2 style)
    {
        int count = items.Count;
        for (int index = 0; index < count; ++index)
        {
            PropertyBag.GradientStopOps item = items[index];
            // SetValue receives the mask, with no boolean, unlike ApplyFillSetting.
            item.SetValue(propertyId, mask);
            item.Invalidate(style);
        }
    }
}
