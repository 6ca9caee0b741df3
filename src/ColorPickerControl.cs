/*
 * Hosts a palette grid as a picker control and exposes its colors and selection through internal
 * methods and through INamedNode. The palette is created on first need by CreateProvider, which
 * DefaultSize also calls. Because of that, the control's default size is always the palette's
 * computed size. Setting colors rebuilds the palette, resizes the control and repaints it.
 * Selecting a color hands ApplySelection a predicate that compares each swatch's fill with
 * IsSameAs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;

internal class ColorPickerControl : PickerControl<ColorSwatch>, INamedNode
{
  private ColorPalette2 palette;

  public ColorPickerControl()
  {
  }

  internal override PickerGrid<ColorSwatch> CreateProvider()
  {
    if (this.palette == null)
      this.palette = new ColorPalette2();
    return this.palette;
  }

  [SpecialName]
  internal List<PatternFill> GetColors()
  {
    // Requires the palette that CreateProvider or DefaultSize creates. Before either runs, the
    // field is null.
    return this.palette.GetColorList();
  }

  [SpecialName]
  internal void SetColors(List<PatternFill> colors)
  {
    this.palette.SetColorList(colors);
    // Resizing comes after SetColorList so that DefaultSize reads the new palette size.
    this.Size = this.DefaultSize;
    this.Invalidate();
  }

  [SpecialName]
  internal PatternFill GetSelectedColor()
  {
    ColorSwatch swatch = this.GetSelectedSwatch();
    // Returns null when no swatch is selected.
    if (swatch == null)
      return null;
    return swatch.GetColor();
  }

  [SpecialName]
  internal void SelectColor(PatternFill color)
  {
    ColorPickerControl.ColorMatcher matcher = new ColorPickerControl.ColorMatcher();
    matcher.color = color;
    this.ApplySelection(new Predicate<ColorSwatch>(matcher.Matches));
  }

  protected override Size DefaultSize
  {
    get
    {
      this.CreateProvider();
      return this.palette.GetSwatchSize();
    }
  }

  [SpecialName]
  private ColorSwatch GetSelectedSwatch()
  {
    return this.GetSelectedItem();
  }

  [SpecialName]
  List<PatternFill> INamedNode.GetItems()
  {
    return this.GetColors();
  }

  [SpecialName]
  void INamedNode.SetItems(List<PatternFill> colors)
  {
    this.SetColors(colors);
  }

  string INamedNode.Name
  {
    get
    {
      return base.Name;
    }
    set
    {
      this.Name = value;
    }
  }

  [SpecialName]
  PatternFill INamedNode.GetCurrent()
  {
    return this.GetSelectedColor();
  }

  [SpecialName]
  void INamedNode.SetCurrent(PatternFill color)
  {
    this.SelectColor(color);
  }

  /// <summary>
  /// Holds the target fill so its Matches method can serve as the selection predicate.
  /// </summary>
  private sealed class ColorMatcher
  {
    public PatternFill color;

    public ColorMatcher()
    {
    }

    internal bool Matches(ColorSwatch swatch)
    {
      return swatch.GetColor().IsSameAs(this.color);
    }
  }
}
