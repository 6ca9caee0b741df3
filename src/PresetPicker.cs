/*
 * Picker control over a PresetGradientSource. The preset is read from the selected swatch and set
 * by selecting the swatch whose preset matches, and the control's size is the static PickerSize.
 */
using System.Drawing;
using SpreadsheetGear.Shapes;

internal class PresetPicker : PickerControl<PresetSwatch>
{
    private PresetGradientSource gradientSource;

    public PresetPicker()
    {
    }

    internal override PickerGrid<PresetSwatch> CreateProvider()
    {
        // Each call builds a new source and replaces the stored reference.
        return gradientSource = new PresetGradientSource();
    }

    internal PresetGradientSource GetGradientSource()
    {
        return gradientSource;
    }

    internal PresetSwatch GetSelectedItem()
    {
        return base.GetSelectedItem();
    }

    internal PresetGradientType GetPreset()
    {
        PresetSwatch itemFromPoint = GetSelectedItem();
        if (itemFromPoint == null) 
        {
            // With nothing selected, Brass is reported.
            return PresetGradientType.Brass;
        }
        return itemFromPoint.GetPreset();
    }

    internal void SetPreset(PresetGradientType preset)
    {
        ApplySelection(m => m.GetPreset() == preset);
    }

    protected override Size DefaultSize
    {
        get
        {
            return PresetGradientSource.PickerSize;
        }
    }
}
