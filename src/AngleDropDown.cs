/*
 * Drop-down wrapper around an AnglePicker. CreatePicker builds the picker and keeps a reference to
 * it, and every other method forwards to that picker, so the gradient options, angle and direction
 * all live in the picker's AngleGradientSource. CreatePicker must have run before any forwarding
 * call, or the stored picker is null.
 */
using System.Collections.Generic;

internal class AngleDropDown : DropDownPickerControl<AngleSwatch>
{
    private AnglePicker picker;

    public AngleDropDown()
    {
    }

    internal override PickerControl<AngleSwatch> CreatePicker()
    {
        return picker = new AnglePicker();
    }

    internal void ApplyOptions(Gate style, FillFormat2.PathKind mode, List<FillFormat2.GradientStop> stops)
    {
        GetPicker().ApplyOptions(style, mode, stops);
    }

    internal AnglePicker GetPicker()
    {
        return picker;
    }

    internal Gate GetStyle()
    {
        return GetPicker().GetStyle();
    }

    internal override AngleSwatch CloneSelected()
    {
        // When a swatch is selected, this returns the source's single default item re-indexed to
        // the selected swatch, so repeated calls hand back the same instance; with nothing
        // selected it returns null.
        AngleSwatch selectedItem = GetPicker().GetSelectedItem();
        if (selectedItem != null) 
        {
            AngleSwatch copy = GetPicker().GetModel().GetDefaultItem();
            copy.SetIndex2(selectedItem.GetIndex());
            return copy;
        }
        return null;
    }

    internal double GetAngle()
    {
        return GetPicker().GetAngle();
    }

    internal void SetAngle(double angle)
    {
        GetPicker().SetAngle(angle);
    }

    internal FillFormat2.PresetPosition GetDirection()
    {
        return GetPicker().GetDirection();
    }

    internal void SetDirection(FillFormat2.PresetPosition direction)
    {
        GetPicker().SetDirection(direction);
    }
}
