/*
 * Fixed 6 by 4 grid of the 24 preset gradients. The static presets array gives the index order,
 * CreateItems lays out one swatch per entry row by row, and PickerSize is computed once from the
 * same row and column counts. A separate default item at index 0 is kept outside the grid for the
 * drop-down to reuse.
 */
using System.Collections.Generic;
using System.Drawing;
using SpreadsheetGear.Shapes;

internal class PresetGradientSource : PickerGrid<PresetSwatch>
{
    private PresetSwatch defaultItem;
    private const int RowCount = 6;
    private const int ColumnCount = 4;
    private const int ItemCount = 24;
    internal static readonly Size PickerSize;
    /// <summary>
    /// Array order is grid order: index i is at row i / 4, column i % 4, so Horizon at index 4
    /// starts the second row.
    /// </summary>
    private static readonly PresetGradientType[] presets;

    static PresetGradientSource()
    {
        presets = new PresetGradientType[]{
            PresetGradientType.EarlySunset, PresetGradientType.LateSunset, 
            PresetGradientType.Nightfall, PresetGradientType.Daybreak, 
            PresetGradientType.Horizon, PresetGradientType.Desert, 
            PresetGradientType.Ocean, PresetGradientType.CalmWater, 
            PresetGradientType.Fire, PresetGradientType.Fog, PresetGradientType.Moss, 
            PresetGradientType.Peacock, PresetGradientType.Wheat, 
            PresetGradientType.Parchment, PresetGradientType.Mahogany, 
            PresetGradientType.Brass, PresetGradientType.Rainbow, 
            PresetGradientType.RainbowII, PresetGradientType.Gold, 
            PresetGradientType.GoldII, PresetGradientType.Chrome, 
            PresetGradientType.ChromeII, PresetGradientType.Silver, 
            PresetGradientType.Sapphire
        };
        // Matches the layout: 4 buttons across and 6 down, plus a margin on each side.
        PickerSize = new Size(ControlHelper.GradientPickerButtonSize * 4 + 
            ControlHelper.DefaultPickerMargin * 2, 
            ControlHelper.GradientPickerButtonSize * 6 + 
            ControlHelper.DefaultPickerMargin * 2);
    }

    public PresetGradientSource()
    {
    }

    internal PresetSwatch GetDefaultItem()
    {
        return defaultItem;
    }

    internal override List<PresetSwatch> CreateItems()
    {
        defaultItem = new PresetSwatch(this, 0);
        List<PresetSwatch> items = new List<PresetSwatch>(ItemCount);
        int x = ControlHelper.DefaultPickerMargin;
        int y = ControlHelper.DefaultPickerMargin;
        int num3 = 0;
        for (int i = 0; i < ItemCount; i++) 
        {
            PresetSwatch item = new PresetSwatch(this, i);
            item.SetBounds(new Rectangle(x, y, 
                ControlHelper.GradientPickerButtonSize, 
                ControlHelper.GradientPickerButtonSize));
            x += ControlHelper.GradientPickerButtonSize;
            num3++;
            // After the fourth button, the position wraps back to the left margin one button
            // lower.
            if (num3 >= 4) 
            {
                num3 = 0;
                x = ControlHelper.DefaultPickerMargin;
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
        // The row and column counts are passed as literals that match RowCount and ColumnCount.
        return ControlHelper.NavigateGrid(index, 6, 4, forward, vertical);
    }

    internal static PresetGradientType GetPresetForIndex(int index)
    {
        // Valid indices are 0 to 23; any other index throws IndexOutOfRangeException.
        return presets[index];
    }
}
