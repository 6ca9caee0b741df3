/*
 * A picker control that shows a grid of fill-pattern swatches. The grid and its colours live in a
 * PatternPickerModel that the CreateProvider override creates and keeps. The colour setters
 * forward to the model and repaint only when the value actually changes. The selected pattern is
 * read from the selected swatch, and it is set by testing each swatch against the requested
 * pattern.
 */
using System.Drawing;
using Color = System.Drawing.Color;
using SpreadsheetGear;

internal class PatternPicker : PickerControl<PatternSwatch>
{
    private PatternPickerModel model;

    public PatternPicker()
    {
    }

    internal override PickerGrid<PatternSwatch> CreateProvider()
    {
        // The model is created here, so the colour accessors depend on CreateProvider having
        // run.
        return this.model = new PatternPickerModel();
    }

    internal Color get_PatternBackColor()
    {
        return this.model.get_PatternBackColor();
    }

    internal void set_PatternBackColor(Color value)
    {
        if (this.model.get_PatternBackColor() != value)
        {
            this.model.set_PatternBackColor(value);
            this.Invalidate();
        }
    }

    internal Color get_PatternForeColor()
    {
        return this.model.get_PatternForeColor();
    }

    internal void set_PatternForeColor(Color value)
    {
        if (this.model.get_PatternForeColor() != value)
        {
            this.model.set_PatternForeColor(value);
            this.Invalidate();
        }
    }

    internal Pattern get_SelectedPattern()
    {
        PatternSwatch swatch = this.GetSelectedSwatch();
        if (swatch == null)
        {
            return Pattern.None;
        }
        return swatch.get_Pattern();
    }

    internal void set_SelectedPattern(Pattern value)
    {
        // Selection is applied through a predicate: ApplySelection receives the matcher's Matches
        // method, which compares each swatch's pattern with the requested one.
        PatternPicker.PatternMatcher matcher = new PatternPicker.PatternMatcher();
        matcher.Pattern = value;
        this.ApplySelection(matcher.Matches);
    }

    protected override Size DefaultSize
    {
        get
        {
            return PatternPickerModel.PickerSize;
        }
    }

    private PatternSwatch GetSelectedSwatch()
    {
        return base.GetSelectedItem();
    }

    /// <summary>
    /// Holds the requested pattern in a field, so that its Matches method can be passed as a
    /// delegate.
    /// </summary>
    private sealed class PatternMatcher
    {
        public PatternMatcher()
        {
        }

        internal bool Matches(PatternSwatch swatch)
        {
            return swatch.get_Pattern() == this.Pattern;
        }

        public Pattern Pattern;
    }
}
