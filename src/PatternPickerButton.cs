/*
 * A drop-down button that wraps a PatternPicker. The CreatePicker override builds the picker and
 * keeps it, so the colour and selection properties can forward to it. The colour setters and the
 * highlight flag invalidate the button only when the value differs.
 */
using System.Drawing;
using Color = System.Drawing.Color;
using SpreadsheetGear;

internal class PatternPickerButton : DropDownPickerControl<PatternSwatch>
{
    private PatternPicker picker;

    private bool isEnabled;

    public PatternPickerButton()
    {
    }

    internal override PickerControl<PatternSwatch> CreatePicker()
    {
        return this.picker = new PatternPicker();
    }

    internal PatternPicker get_Picker()
    {
        return this.picker;
    }

    /// <summary>
    /// IsHighlighted reads and writes the isEnabled field.
    /// </summary>
    internal bool get_IsHighlighted()
    {
        return this.isEnabled;
    }

    internal void set_IsHighlighted(bool value)
    {
        if (this.isEnabled != value)
        {
            this.isEnabled = value;
            base.Invalidate();
        }
    }

    internal Color get_PatternBackColor()
    {
        // All the forwarding accessors need CreatePicker to have run first, because the picker
        // field is assigned only there.
        return this.get_Picker().get_PatternBackColor();
    }

    internal void set_PatternBackColor(Color value)
    {
        if (this.get_Picker().get_PatternBackColor() != value)
        {
            this.get_Picker().set_PatternBackColor(value);
            base.Invalidate();
        }
    }

    internal Color get_PatternForeColor()
    {
        return this.get_Picker().get_PatternForeColor();
    }

    internal void set_PatternForeColor(Color value)
    {
        if (this.get_Picker().get_PatternForeColor() != value)
        {
            this.get_Picker().set_PatternForeColor(value);
            base.Invalidate();
        }
    }

    internal Pattern get_SelectedPattern()
    {
        return this.get_Picker().get_SelectedPattern();
    }

    internal void set_SelectedPattern(Pattern value)
    {
        this.get_Picker().set_SelectedPattern(value);
    }
}
