/*
 * Drop-down wrapper around a PresetPicker; CreatePicker stores the picker, and the other methods
 * forward preset reads and writes to it.
 */
using SpreadsheetGear.Shapes;

internal class PresetDropDown : DropDownPickerControl<PresetSwatch>
{
    private PresetPicker picker;

    public PresetDropDown()
    {
    }

    internal override PickerControl<PresetSwatch> CreatePicker()
    {
        return picker = new PresetPicker();
    }

    internal PresetPicker GetPicker()
    {
        return picker;
    }

    internal override PresetSwatch CloneSelected()
    {
        PresetSwatch itemFromPoint = GetPicker().GetSelectedItem();
        if (itemFromPoint != null) 
        {
            // The returned swatch is the source's single default item re-indexed to the selection,
            // so every call hands back the same instance.
            PresetSwatch item = GetPicker().GetGradientSource().GetDefaultItem();
            item.SetIndex3(itemFromPoint.GetIndex());
            return item;
        }
        return null;
    }

    internal PresetGradientType GetPreset()
    {
        return GetPicker().GetPreset();
    }

    internal void SetPreset(PresetGradientType preset)
    {
        GetPicker().SetPreset(preset);
    }
}
