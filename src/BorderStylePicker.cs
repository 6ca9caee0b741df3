/*
 * Wraps a BorderStyleGrid as a picker control and exposes both the selected border style and the
 * grid's line color.
 */
using System;
using System.Drawing;

internal class BorderStylePicker : PickerControl<BorderStyleItem>
{
    // Fields
    private BorderStyleGrid grid;

    // Methods
    internal override PickerGrid<BorderStyleItem> CreateProvider()
    {
        // Keeps the grid it creates, because the color and style accessors read that field. Those
        // accessors need this method to have run first.
        return (this.grid = new BorderStyleGrid());
    }

    // Properties
    internal Color GetLineColor()
    {
        return this.grid.GetColor();
    }

    internal void SetLineColor(Color color)
    {
        // Repaints only when the color actually changes.
        if (this.grid.GetColor() != color)
        {
            this.grid.SetColor(color);
            this.Invalidate();
        }
    }

    internal BorderStyle3 GetBorderStyle()
    {
        BorderStyleItem class2 = this.GetSelectedItem();
        // With no item selected the result is None, the same value returned when the None item is
        // selected.
        if (class2 == null)
        {
            return BorderStyle3.None;
        }
        return class2.GetBorderStyle();
    }

    /// <summary>
    /// Selection is by matching style: ApplySelection checks every matching item, and none when no
    /// item matches.
    /// </summary>
    internal void SetBorderStyle(BorderStyle3 style)
    {
        BorderStylePicker.BorderStyleFilter class2 = new BorderStylePicker.BorderStyleFilter();
        class2.borderStyle = style;
        this.ApplySelection(new Predicate<BorderStyleItem>(class2.Matches));
    }

    protected override Size DefaultSize
    {
        get
        {
            return BorderStyleGrid.PickerSize;
        }
    }

    /// <summary>
    /// Hides the base method of the same name and returns the selection typed as BorderStyleItem.
    /// </summary>
    private BorderStyleItem GetSelectedItem()
    {
        return base.GetSelectedItem();
    }

    // Nested Types
    private sealed class BorderStyleFilter
    {
        // Fields
        public BorderStyle3 borderStyle;

        // Methods
        internal bool Matches(BorderStyleItem item)
        {
            return (item.GetBorderStyle() == this.borderStyle);
        }
    }
}
