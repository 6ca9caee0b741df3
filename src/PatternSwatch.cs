/*
 * One pattern cell of the picker grid. It keeps its pattern and its owning model. It paints by
 * filling its bounds with a brush built from the pattern and the model's current colours, then
 * drawing the outline for the hover and selection state.
 */
using System.Drawing;
using Color = System.Drawing.Color;
using SpreadsheetGear;

internal class PatternSwatch : PickerItem
{
    internal PatternSwatch(PatternPickerModel owner, int index, Pattern pattern) : base(index)
    {
        this.owner = owner;
        this.pattern = pattern;
    }

    internal Pattern get_Pattern()
    {
        return this.pattern;
    }

    internal override string GetDisplayName()
    {
        // The display name is the enum member's name.
        return this.get_Pattern().ToString();
    }

    internal override void DrawContent(Graphics graphics, Rectangle bounds, bool hovered, bool selected)
    {
        // The colours are read from the owner on every draw, so a colour change on the model shows
        // at the next repaint.
        Color backColor = this.owner.get_PatternBackColor();
        Color foreColor = this.owner.get_PatternForeColor();
        Brush brush = ShapeGeometry.CreateFillBrush(this.pattern, backColor, foreColor);
        using (brush)
        {
            graphics.FillRectangle(brush, bounds);
        }
        this.DrawOutline(graphics, bounds, hovered, selected);
    }

    private PatternPickerModel owner;

    private Pattern pattern;
}
