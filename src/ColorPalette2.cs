/*
 * Lays out a list of fills as a grid of color swatches at most four columns wide, capped at 64
 * swatches. If no list has been set, a default of red, green and blue is created on first read.
 * Column and row counts are computed from the list on each call. UpdateSize turns them into a
 * pixel size, and CreateItems turns them into swatch bounds. SetColorList replaces the list,
 * recomputes the size, then calls Initialize. NavigateIndex maps grid movement onto the swatches,
 * whose last row may be partial.
 */
using SpreadsheetGear;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;

internal class ColorPalette2 : PickerGrid<ColorSwatch>
{
  private List<PatternFill> colors;
  private Size size;
  private const int MaxColumns = 4;
  private const int MaxSwatches = 64;

  internal ColorPalette2()
  {
    // Reading the counts here creates the default three-color list, so a new palette is sized for
    // 3 columns by 1 row.
    this.UpdateSize();
  }

  [SpecialName]
  internal int GetColumnCount()
  {
    return Math.Min(this.GetSwatchCount(), 4);
  }

  [SpecialName]
  internal int GetSwatchCount()
  {
    // A longer list keeps its extra entries, but layout, navigation and sizing ignore every entry
    // past the 64th.
    return Math.Min(this.GetColorList().Count, MaxSwatches);
  }

  [SpecialName]
  internal List<PatternFill> GetColorList()
  {
    // Setting the list to null brings the default list back on the next read.
    if (this.colors == null)
    {
      this.colors = new List<PatternFill>(3);
      this.colors.Add(new PatternFill(Colors.Red));
      this.colors.Add(new PatternFill(Colors.Green));
      this.colors.Add(new PatternFill(Colors.Blue));
    }
    return this.colors;
  }

  [SpecialName]
  internal void SetColorList(List<PatternFill> value)
  {
    // The size is recomputed from the new list before Initialize runs.
    this.colors = value;
    this.UpdateSize();
    this.Initialize();
  }

  [SpecialName]
  internal int GetRowCount()
  {
    int count = this.GetSwatchCount();
    int columns = this.GetColumnCount();
    // This is a ceiling division. An empty list gives 0 columns and therefore 0 rows.
    if (columns == 0)
      return 0;
    int rows = count / columns;
    if (count % columns > 0)
      ++rows;
    return rows;
  }

  [SpecialName]
  internal Size GetSwatchSize()
  {
    return this.size;
  }

  internal override List<ColorSwatch> CreateItems()
  {
    List<ColorSwatch> list = new List<ColorSwatch>(this.GetSwatchCount());
    int x = ControlHelper.DefaultPickerMargin;
    int y = ControlHelper.DefaultPickerMargin;
    int column = 0;
    int row = 0;
    this.GetRowCount();
    int columns = this.GetColumnCount();
    for (int index = 0; index < this.GetSwatchCount(); ++index)
    {
      ColorSwatch swatch = new ColorSwatch(this, index, this.GetColorList()[index]);
      // Swatches fill left to right and wrap when the column count is reached. With 4 columns,
      // index 5 sits at x = margin + width and y = margin + height.
      swatch.SetBounds(new Rectangle(x, y, ControlHelper.FillPickerButtonWidth, ControlHelper.FillPickerButtonHeight));
      x += ControlHelper.FillPickerButtonWidth;
      if (++column >= columns)
      {
        column = 0;
        x = ControlHelper.DefaultPickerMargin;
        y += ControlHelper.FillPickerButtonHeight;
        ++row;
      }
      list.Add(swatch);
    }
    return list;
  }

  internal override int NavigateIndex(int index, bool forward, bool wrap)
  {
    index = ControlHelper.NavigateGrid(index, this.GetRowCount(), this.GetColumnCount(), forward, wrap);
    int last = this.GetSwatchCount() - 1;
    // NavigateGrid works on the full rows-by-columns grid, so it can land on an empty cell in the
    // last row. That index wraps to 0 or clamps to the last swatch.
    if (index > last)
      index = wrap ? 0 : last;
    return index;
  }

  private void UpdateSize()
  {
    // For example, 10 colors give 4 columns and 3 rows, so the width is 4 button widths plus two
    // margins.
    this.size = new Size(ControlHelper.FillPickerButtonWidth * this.GetColumnCount() + ControlHelper.DefaultPickerMargin * 2, ControlHelper.FillPickerButtonHeight * this.GetRowCount() + ControlHelper.DefaultPickerMargin * 2);
  }
}
