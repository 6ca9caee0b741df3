/*
 * Supplies the swatch grid for gradient direction choices. The style decides the layout (Open
 * gives one row of 5, Closed gives 2 rows of 4), and each index maps to a fixed angle or preset
 * position. UpdateStops takes the style, mode and stop list from the picker. A style change
 * recomputes the pixel size and re-initializes the grid, while other changes only drop cached
 * previews so the swatches redraw with the new stops. A separate default item at index 0 is kept
 * outside the grid for the drop-down to reuse.
 */
using System.Collections.Generic;
using System.Drawing;

internal class AngleGradientSource : PickerGrid<AngleSwatch>
{
    private AngleSwatch defaultItem;
    private Gate style;
    private FillFormat2.PathKind mode;
    private List<FillFormat2.GradientStop> stops;
    /// <summary>
    /// Pixel size of the whole grid including margins; it is set by UpdateSize and refreshed only
    /// when the style changes.
    /// </summary>
    private Size itemSize;

    internal AngleGradientSource() 
    {
        style = Gate.Closed;
        mode = FillFormat2.PathKind.Linear;
        // The size is computed here because the picker reads it as its default size; with Closed
        // style it is 4 buttons wide and 2 buttons high, plus a margin on each side.
        UpdateSize();
    }

    internal int GetColumnCount()
    {
        switch (GetStyle()) 
        {
            case Gate.Open:
                return 5;
            case Gate.Closed:
                return 4;
        }
        return 0;
    }

    internal AngleSwatch GetDefaultItem()
    {
        return defaultItem;
    }

    internal Gate GetStyle()
    {
        return style;
    }

    internal List<FillFormat2.GradientStop> GetStops()
    {
        return stops;
    }

    internal FillFormat2.PathKind GetMode()
    {
        return mode;
    }

    internal int GetItemCount()
    {
        switch (GetStyle()) 
        {
            case Gate.Open:
                return 5;
            case Gate.Closed:
                return 8;
        }
        return 0;
    }

    internal int GetRowCount()
    {
        int num = GetItemCount();
        int num2 = GetColumnCount();
        // Ceiling division: Closed gives 8 / 4 = 2 rows with no remainder, and Open gives 5 / 5 =
        // 1 row; a partial last row adds one.
        int num3 = num / num2;
        if (num % num2 > 0) 
        {
            num3++;
        }
        return num3;
    }

    internal Size GetItemSize()
    {
        return itemSize;
    }

    internal override List<AngleSwatch> CreateItems()
    {
        // The default item is recreated on each build and is not part of the returned list.
        defaultItem = new AngleSwatch(this, 0);
        List<AngleSwatch> items = new List<AngleSwatch>(GetItemCount());
        int num = ControlHelper.DefaultPickerMargin;
        int y = ControlHelper.DefaultPickerMargin;
        int num3 = 0;
        int num6 = GetColumnCount();
        // Items fill row by row, so index i sits at column i % columns and row i / columns; with
        // Closed style, index 5 lands at x = margin + one button, y = margin + one button.
        for (int i = 0; i < GetItemCount(); i++) 
        {
            AngleSwatch item = new AngleSwatch(this, i);
            item.SetBounds(new Rectangle(num, y, ControlHelper.GradientPickerButtonSize, 
                ControlHelper.GradientPickerButtonSize));
            num += ControlHelper.GradientPickerButtonSize;
            num3++;
            if (num3 >= num6) 
            {
                num3 = 0;
                num = ControlHelper.DefaultPickerMargin;
                y += ControlHelper.GradientPickerButtonSize;
            }
            items.Add(item);
        }
        return items;
    }

    protected override void ResetItems()
    {
        if (defaultItem != null) 
        {
            defaultItem.ResetState();
        }
        base.ResetItems();
    }

    internal override int NavigateIndex(int index, bool forward, bool vertical)
    {
        return ControlHelper.NavigateGrid(index, GetRowCount(), 
            GetColumnCount(), forward, vertical);
    }

    internal static double GetAngleForIndex(int index)
    {
        // Index 0 and any index outside 1 to 7 fall through to 90.
        switch (index) 
        {
            case 1:
                return 270;
            case 2:
                return 0;
            case 3:
                return 180;
            case 4:
                return 45;
            case 5:
                return 135;
            case 6:
                return 315;
            case 7:
                return 225;
        }
        return 90;
    }

    internal static FillFormat2.PresetPosition GetDirectionForIndex(int index)
    {
        // Only indices 1 to 4 have their own position; 0 and anything else map to Full.
        switch (index) 
        {
            case 1:
                return FillFormat2.PresetPosition.Second;
            case 2:
                return FillFormat2.PresetPosition.Default;
            case 3:
                return FillFormat2.PresetPosition.Third;
            case 4:
                return FillFormat2.PresetPosition.Fourth;
        }
        return FillFormat2.PresetPosition.Full;
    }

    internal bool UpdateStops(Gate newStyle, FillFormat2.PathKind newMode, List<FillFormat2.GradientStop> newStops)
    {
        bool styleChanged = style != newStyle;
        // Nothing changed, so returning false tells the picker to skip resizing and repainting.
        if (!styleChanged && mode == newMode && ControlHelper.StopsEqual(stops, newStops)) 
        {
            return false;
        }
        style = newStyle;
        mode = newMode;
        // newStops must be non-null past the equality check, since its Count is read. Its entries
        // are copied into this object's own list, so later adds or removes on the caller's list
        // don't affect the previews.
        int count = newStops.Count;
        if (stops == null) 
        {
            stops = new List<FillFormat2.GradientStop>();
        }
        stops.Clear();
        stops.Capacity = count;
        for (int i = 0; i < count; i++) 
        {
            stops.Add(newStops[i]);
        }
        // The style sets the item and column counts, so on a style change the size is recomputed
        // before Initialize rebuilds the grid. Otherwise only the cached bitmaps are released, and
        // they are redrawn lazily with the new mode and stops.
        if (styleChanged) 
        {
            UpdateSize();
            Initialize();
        }
        else 
        {
            DisposePreviews();
        }
        return true;
    }

    private void UpdateSize()
    {
        itemSize = new Size(ControlHelper.GradientPickerButtonSize * 
            GetColumnCount() + ControlHelper.DefaultPickerMargin * 2, 
            ControlHelper.GradientPickerButtonSize * GetRowCount() + 
            ControlHelper.DefaultPickerMargin * 2);
    }

    private void DisposePreviews()
    {
        if (defaultItem != null) 
        {
            defaultItem.DisposePreview();
        }
        if (GetItems() != null) 
        {
            foreach (AngleSwatch item in GetItems()) 
            {
                item.DisposePreview();
            }
        }
    }
}
