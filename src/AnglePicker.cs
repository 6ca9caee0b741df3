/*
 * Picker control for gradient direction swatches, backed by one AngleGradientSource that is
 * created lazily and then reused. The angle and direction are read from the selected swatch, and
 * they are set by selecting the swatch whose mapped value matches.
 */
using System.Collections.Generic;
using System.Drawing;

internal class AnglePicker : PickerControl<AngleSwatch>
{
    private AngleGradientSource gradientSource;

    public AnglePicker()
    {
    }

    internal override PickerGrid<AngleSwatch> CreateProvider()
    {
        if (gradientSource == null) 
        {
            gradientSource = new AngleGradientSource();
        }
        return gradientSource;
    }

    internal void ApplyOptions(Gate style, FillFormat2.PathKind mode, List<FillFormat2.GradientStop> stops)
    {
        // The control is resized to the new grid size and repainted only when the source reports a
        // change.
        if (GetModel().UpdateStops(style, mode, stops)) 
        {
            Size = DefaultSize;
            RefreshAll();
        }
    }

    internal Gate GetStyle()
    {
        return GetModel().GetStyle();
    }

    internal AngleGradientSource GetModel()
    {
        return gradientSource;
    }

    internal double GetAngle()
    {
        AngleSwatch itemFromPoint = GetSelectedItem();
        if (itemFromPoint == null) 
        {
            // With nothing selected, the angle reads as 0 and the direction as Default.
            return 0;
        }
        return itemFromPoint.GetAngle();
    }

    internal void SetAngle(double angle)
    {
        // Exact double comparison works because the mapped angles are whole numbers such as 45 or
        // 270; only those values can match a swatch.
        ApplySelection(m => m.GetAngle() == angle);
    }

    internal FillFormat2.PresetPosition GetDirection()
    {
        AngleSwatch itemFromPoint = GetSelectedItem();
        if (itemFromPoint == null) 
        {
            return FillFormat2.PresetPosition.Default;
        }
        return itemFromPoint.GetDirection();
    }

    internal void SetDirection(FillFormat2.PresetPosition direction)
    {
        ApplySelection(m => m.GetDirection() == direction);
    }

    internal AngleSwatch GetSelectedItem()
    {
        return base.GetSelectedItem();
    }

    protected override Size DefaultSize
    {
        get
        {
            // Ensures the source exists, so the default size can be read even before the provider
            // has been requested.
            CreateProvider();
            return GetModel().GetItemSize();
        }
    }
}
