/*
 * One palette cell holding a fill. It has no text label. It paints by filling its bounds with a
 * brush made from the fill, then drawing the base outline for hover and checked state.
 */
using System.Drawing;
using System.Runtime.CompilerServices;

internal class ColorSwatch : PickerItem
{
  private ColorPalette2 palette;
  private PatternFill color;

  internal ColorSwatch(ColorPalette2 palette, int index, PatternFill color)
    : base(index)
  {
    this.palette = palette;
    this.color = color;
  }

  [SpecialName]
  internal PatternFill GetColor()
  {
    return this.color;
  }

  [SpecialName]
  internal override string GetDisplayName()
  {
    return string.Empty;
  }

  internal override void DrawContent(Graphics graphics, Rectangle bounds, bool hovered, bool isChecked)
  {
    // The brush is disposed as soon as the rectangle is filled.
    using (Brush brush = ControlHelper.CreateFillBrush(this.GetColor()))
      graphics.FillRectangle(brush, bounds);
    this.DrawOutline(graphics, bounds, hovered, isChecked);
  }
}
