/*
 * Builds and lays out a color picker grid of 73 swatches: a top row holding up to three special
 * entries (Automatic, None, More Colors) beside the theme header, ten theme scheme colors with
 * five shade rows beneath, and ten fixed standard colors under their own header. CreateItems makes
 * each item's index equal to its list position, which the item getters, the index tests and
 * NavigateIndex rely on. SetTheme stores the workbook and recomputes the shade rows from each base
 * color's brightness. The visibility setters re-pack the special entries against the right edge,
 * and GetItemName builds a readable name from the nearest known color plus a shade percent.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using s = System.Drawing;
using sp = System.Drawing.Printing;
using sr = SpreadsheetGear.Drawing;

using sc = System.ComponentModel;
using sw = System.Windows.Forms;
using sg = System.Drawing;
using sgt = System.Drawing.Text;
using sgd = System.Drawing.Drawing2D;
using data = System.Data;

using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Windows.Forms;


internal class ThemeColorPalette : PickerGrid<ColorSwatchItem> {
    private const int ColumnCount = 10;
    private const int ShadeRowCount = 5;
    /// <summary>
    /// Item indices double as list positions: 0–9 base theme colors, 10–59 shade rows by row then
    /// column, 60–69 standard colors, 70 Automatic, 71 None and 72 More Colors.
    /// </summary>
    private const int StandardIndexStart = 60;
    private const int ThemeItemCount = 60;
    private const int StandardColorCount = 10;
    private const int AutomaticIndex = 70;
    private const int NoneIndex = 71;
    private const int MoreColorsIndex = 72;
    /// <summary>
    /// Column of the first special item as CreateItems places it; UpdateSpecialItemPositions later
    /// moves the special items according to visibility.
    /// </summary>
    private const int SpecialColumn = 7;
    private const int PaletteColumns = 10;
    private const int PaletteRows = 9;
    /// <summary>
    /// Set once in the static constructor; each cell is one pixel larger than its swatch, which
    /// leaves a one-pixel gap between swatches.
    /// </summary>
    private static readonly int SwatchWidth;
    private static readonly int SwatchHeight;
    private static readonly int CellWidth;
    private static readonly int CellHeight;
    private static readonly int PaletteMargin;
    internal static readonly Size PaletteSize;
    private static SpreadsheetGear.Themes.ColorSchemeIndex[] ThemeColorIndices;
    private static float[] ShadesForBlack;
    private static float[] ShadesForDark;
    private static float[] ShadesForMedium;
    private static float[] ShadesForLight;
    private static float[] ShadesForWhite;
    private static SpreadsheetGear.Drawing.Color[] StandardColors;
    private Rectangle themeHeaderBounds;
    private Rectangle standardHeaderBounds;
    /// <summary>
    /// Null until SetTheme is called; UpdateShadeColors does nothing without it, and
    /// GetSelectedColor dereferences it.
    /// </summary>
    private Workbook2 theme;
    private bool isDocumentTheme;

    internal ThemeColorPalette() {
      // Ten cells less the trailing one-pixel gap, so each header spans exactly the swatch
      // columns.
      int width = CellWidth * 10 - 1;
      themeHeaderBounds = new Rectangle(PaletteMargin, PaletteMargin, width, SwatchHeight);
      // Sits in the empty row between the last shade row and the standard row: y is 2 margins + 7
      // cells, while the standard swatches start at 2 margins + 8 cells.
      standardHeaderBounds = new Rectangle(PaletteMargin, PaletteMargin * 2 + CellHeight * 7, width, SwatchHeight);
    }

    internal override List<ColorSwatchItem> CreateItems() {
      List<ColorSwatchItem> items = new List<ColorSwatchItem>(ThemeItemCount + 3);
      int x;
      // Theme swatches start one cell below the margin, because the top row is shared by the theme
      // header and the special items.
      int y = PaletteMargin + CellHeight;
      // Row -1 is the base color row and produces indices 0–9; rows 0–4 produce the shade indices
      // 10–59 through (row + 1) * 10 + column.
      for (int row = -1; row < ShadeRowCount; row++) {
        x = PaletteMargin;
        // An extra margin separates the base row from the shade rows.
        if (row == 0) {
          y += PaletteMargin;
        }
        for (int column = 0; column < 10; column++) {
          int index = (row + 1) * 10 + column;
          ColorSwatchItem themeItem = new ColorSwatchItem(index, this);
          // Every row in a column starts as the same untransformed scheme color; UpdateShadeColors
          // replaces items 10–59 once a theme is set.
          themeItem.SetColor(new ColorValue(ThemeColorIndices[column]));
          themeItem.SetBounds(new Rectangle(x, y, SwatchWidth, SwatchHeight));
          items.Add(themeItem);
          x += CellWidth;
        }
        y += CellHeight;
      }
      // Skips one row, which is the row standardHeaderBounds occupies.
      y += CellHeight;
      x = PaletteMargin;
      for (int column = 0; column < 10; column++) {
        ColorSwatchItem standardItem = new ColorSwatchItem(StandardIndexStart + column, this);
        standardItem.SetColor(new ColorValue((SpreadsheetGear.Color)StandardColors[column]));
        standardItem.SetBounds(new Rectangle(x, y, SwatchWidth, SwatchHeight));
        items.Add(standardItem);
        x += CellWidth;
      }
      // Provisional positions at columns 7, 8 and 9 of the top row; UpdateSpecialItemPositions
      // recomputes them whenever visibility changes.
      x = PaletteMargin + CellWidth * SpecialColumn;
      y = PaletteMargin;
      ColorSwatchItem automaticItem = new ColorSwatchItem(AutomaticIndex, this);
      automaticItem.SetStyle(ColorValue2.Automatic);
      automaticItem.SetBounds(new Rectangle(x, y, SwatchWidth, SwatchHeight));
      items.Add(automaticItem);
      x += CellWidth;
      ColorSwatchItem noneItem = new ColorSwatchItem(NoneIndex, this);
      noneItem.SetStyle(ColorValue2.Empty);
      noneItem.SetBounds(new Rectangle(x, y, SwatchWidth, SwatchHeight));
      items.Add(noneItem);
      x += CellWidth;
      ColorSwatchItem moreColorsItem = new ColorSwatchItem(MoreColorsIndex, this);
      // More Colors gets bounds only, with no color or style.
      moreColorsItem.SetBounds(new Rectangle(x, y, SwatchWidth, SwatchHeight));
      items.Add(moreColorsItem);
      return items;
    }

    /// <summary>
    /// Each column's resolved base color selects one of five shade tables according to its HSL
    /// brightness. Each table entry then becomes luminance transforms on the scheme index, so the
    /// shades still follow the theme when they are resolved later.
    /// </summary>
    private void UpdateShadeColors() {
      if (theme != null) {
        for (int column = 0; column < 10; column++) {
          float[] shades;
          System.Drawing.Color baseColor = SpreadsheetGear.Drawing.Color.GetDrawingColor((theme.GetThemeState()).GetColor(ThemeColorIndices[column]).RGB);
          float brightness = baseColor.GetBrightness();
          // Brightness is exactly 0 only for pure black and exactly 1 only for pure white, so
          // those two get their own tables; every other color falls into the dark, medium or light
          // band by the 0.2 and 0.8 limits.
          if (brightness == 0f) {
            shades = ShadesForBlack;
          }
          else if (brightness < 0.2) {
            shades = ShadesForDark;
          }
          else if (brightness < 0.8) {
            shades = ShadesForMedium;
          }
          else if (brightness < 1f) {
            shades = ShadesForLight;
          }
          else {
            shades = ShadesForWhite;
          }
          for (int row = 0; row < ShadeRowCount; row++) {
            // 10 * (row + 1) + column skips the base row, e.g. row 2, column 4 is item 34.
            ColorSwatchItem item = GetItems()[10 * (row + 1) + column];
            ColorValue.ColorBuilder builder = new ColorValue.ColorBuilder(ThemeColorIndices[column]);
            float shade = shades[row];
            // A negative shade darkens through LumMod alone, e.g. -0.25 gives LumMod 0.75. A
            // positive shade lightens with LumMod 1 - shade plus LumOff shade, e.g. 0.8 gives
            // LumMod 0.2 and LumOff 0.8. A zero shade adds no transform.
            if (shade < 0f) {
              builder.AddTransform(new ColorValue.ColorTransform(ColorValue.ColorTransform.ColorTransformKind.LumMod, 1f + shade));
            }
            else if (shade > 0f) {
              builder.AddTransform(new ColorValue.ColorTransform(ColorValue.ColorTransform.ColorTransformKind.LumMod, 1f - shade));
              builder.AddTransform(new ColorValue.ColorTransform(ColorValue.ColorTransform.ColorTransformKind.LumOff, shade));
            }
            item.SetColor(builder.Build());
          }
        }
      }
    }

    /// <summary>
    /// Recovers the signed shade from the transform pattern that UpdateShadeColors builds: a lone
    /// LumMod m gives m - 1 (0.75 gives -0.25), LumMod followed by LumOff gives the offset (0.8),
    /// and any other pattern gives 0.
    /// </summary>
    private static double GetLuminanceOffset(ColorValue color) {
      if (color.TransformCount() == 1) {
        if (color.TransformKind(0) == ColorValue.ColorTransform.ColorTransformKind.LumMod) {
          return color.TransformValue(0) - 1.0;
        }
      }
      else if (color.TransformCount() == 2 && color.TransformKind(0) == ColorValue.ColorTransform.ColorTransformKind.LumMod && color.TransformKind(1) == ColorValue.ColorTransform.ColorTransformKind.LumOff) {
        return color.TransformValue(1);
      }
      return 0.0;
    }

    /// <summary>
    /// Moves keyboard selection between item indices. When any special item is visible, it works on
    /// a shifted grid in which item indices move down one row (index + 10) and the visible special
    /// items fill the right end of the new top row; it then maps the result back to an item index.
    /// </summary>
    internal override int NavigateIndex(int index, bool vertical, bool forward) {
      bool automaticVisible = GetAutomaticItem().GetVisible();
      bool noneVisible = GetNoneItem().GetVisible();
      bool moreColorsVisible = GetMoreColorsItem().GetVisible();
      if (automaticVisible | noneVisible | moreColorsVisible) {
        List<PickerItem> specialItems = new List<PickerItem>();
        if (automaticVisible) {
          specialItems.Add(GetAutomaticItem());
        }
        if (noneVisible) {
          specialItems.Add(GetNoneItem());
        }
        if (moreColorsVisible) {
          specialItems.Add(GetMoreColorsItem());
        }
        // Visible special items are packed to the right, so with two visible they take grid
        // columns 8 and 9.
        int firstSpecial = 10 - specialItems.Count;
        index += 10;
        for (int i = 0; i < specialItems.Count; i++) {
          // Special indices 70–72 become 80–82 after the shift and are remapped to their top-row
          // grid position, e.g. None as the second of two visible items goes from 81 to 9.
          if (index == specialItems[i].GetIndex() + 10) {
            index = firstSpecial + i;
          }
        }
        // Navigates one row more than the plain case so that the top row is included.
        index = ControlHelper.NavigateGrid(index, 8, 10, vertical, forward);
        // A result in the top row that lands on a special cell returns that special item's index.
        if (index < 10) {
          if (index >= firstSpecial) {
            return specialItems[index - firstSpecial].GetIndex();
          }
          // The result landed on an empty top-row cell. A vertical forward move returns the base
          // theme item in that column, and a horizontal forward move jumps to the first visible
          // special item. A horizontal backward move resets to 0, and both backward cases then
          // fall through to the plain navigation below.
          if (vertical) {
            if (forward) {
              return index;
            }
          }
          else if (forward) {
            if (index < firstSpecial) {
              return specialItems[0].GetIndex();
            }
          }
          else {
            index = 0;
          }
        }
        else {
          // Rows below the top row map back to item indices by undoing the shift.
          return index - 10;
        }
      }
      // With no special item visible, or after the fall-through above, navigation runs over the 70
      // theme and standard items alone.
      return ControlHelper.NavigateGrid(index, 7, 10, vertical, forward);
    }

    internal override void DrawItems(s::Graphics graphics, bool enabled) {
      int right = themeHeaderBounds.Right;
      // The theme header shares the top row with the special items, so its rule stops one margin
      // before the leftmost visible Automatic or None swatch.
      if (GetAutomaticVisible()) {
        right = Math.Min(right, (GetAutomaticItem().GetLeft() - PaletteMargin - 1));
      }
      if (GetNoneVisible()) {
        right = Math.Min(right, (GetNoneItem().GetLeft() - PaletteMargin - 1));
      }
      DrawHeader(graphics, themeHeaderBounds, "Theme colors", right, enabled);
      DrawHeader(graphics, standardHeaderBounds, "Standard colors", standardHeaderBounds.Right, enabled);
      foreach (ColorSwatchItem item in GetItems()) {
        item.Draw(graphics, enabled);
      }
    }

    /// <summary>
    /// Draws the label slightly inside bounds, then draws a rule at mid-height from just left of
    /// bounds up to the label, and a second rule from the label's end to right.
    /// </summary>
    private void DrawHeader(s::Graphics graphics, Rectangle bounds, string text, int right, bool enabled) {
      // ShadeRowCount - 1 serves here as a 4-pixel text indent.
      int x1 = bounds.X + ShadeRowCount - 1;
      s::Size textSize = ControlHelper.DrawLabelText(graphics, s::FontStyle.Regular, bounds, text, enabled, x1);
      int x2 = x1;
      x1 = bounds.X - 1;
      int y = bounds.Y + bounds.Height / 2;
      graphics.DrawLine(SystemPens.ControlDark, x1, y, x2, y);
      // The second rule starts at the text start plus the measured text width minus one.
      x1 = x2 + textSize.Width - 1;
      x2 = right;
      graphics.DrawLine(SystemPens.ControlDark, x1, y, x2, y);
    }

    /// <summary>
    /// The Automatic item's color holds the selection and is resolved against the theme state, so
    /// SetTheme must first have been called with a non-null workbook.
    /// </summary>
    internal s::Color GetSelectedColor() {
      return SpreadsheetGear.Drawing.Color.GetDrawingColor(GetAutomaticItem().GetColor().Resolve((GetThemeSource()).GetThemeState()));
    }

    /// <summary>
    /// Stores the selection in the Automatic item's color, which is the slot GetSelectedColor reads
    /// back.
    /// </summary>
    internal void SetSelectedColor(s::Color color) {
      (GetAutomaticItem()).SetColor(new ColorValue(SpreadsheetGear.Drawing.Color.GetSpreadsheetGearColor(color)));
    }

    internal Workbook2 GetThemeSource() {
      return theme;
    }

    internal bool GetIsDocumentTheme() {
      return isDocumentTheme;
    }

    /// <summary>
    /// Recomputes the shade rows immediately; the document flag is only stored for
    /// GetIsDocumentTheme.
    /// </summary>
    internal void SetTheme(Workbook2 source, bool documentTheme) {
      theme = source;
      isDocumentTheme = documentTheme;
      UpdateShadeColors();
    }

    internal bool GetAutomaticVisible() {
      return (GetAutomaticItem()).GetVisible();
    }

    internal void SetAutomaticVisible(bool visible) {
      (GetAutomaticItem()).SetVisible(visible);
      UpdateSpecialItemPositions();
    }

    internal bool GetNoneVisible() {
      return (GetNoneItem()).GetVisible();
    }

    internal void SetNoneVisible(bool visible) {
      (GetNoneItem()).SetVisible(visible);
      UpdateSpecialItemPositions();
    }

    internal bool GetMoreColorsVisible() {
      return (GetMoreColorsItem()).GetVisible();
    }

    internal void SetMoreColorsVisible(bool visible) {
      (GetMoreColorsItem()).SetVisible(visible);
      UpdateSpecialItemPositions();
    }

    /// <summary>
    /// Right-aligns the special items. More Colors stays at column 9, None sits one cell to its
    /// left only when More Colors is visible, and Automatic sits one cell left of None only when
    /// None is visible. With None hidden, Automatic and More Colors end up at columns 8 and 9.
    /// </summary>
    private void UpdateSpecialItemPositions() {
      (GetMoreColorsItem()).SetLeft(PaletteMargin + CellWidth * 9);
      (GetNoneItem()).SetLeft((GetMoreColorsItem()).GetLeft() - (GetMoreColorsItem().GetVisible() ? CellWidth : 0));
      (GetAutomaticItem()).SetLeft((GetNoneItem()).GetLeft() - (GetNoneItem().GetVisible() ? CellWidth : 0));
    }

    /// <summary>
    /// Relies on list position equalling item index, as CreateItems builds the list.
    /// </summary>
    private ColorSwatchItem GetAutomaticItem() {
      return GetItems()[AutomaticIndex];
    }

    private ColorSwatchItem GetNoneItem() {
      return GetItems()[NoneIndex];
    }

    private ColorSwatchItem GetMoreColorsItem() {
      return GetItems()[MoreColorsIndex];
    }

    public static bool IsAutomaticItem(ColorSwatchItem item) {
      return item.GetIndex() == AutomaticIndex;
    }

    public static bool IsNoneItem(ColorSwatchItem item) {
      return item.GetIndex() == NoneIndex;
    }

    public static bool IsMoreColorsItem(ColorSwatchItem item) {
      return item.GetIndex() == MoreColorsIndex;
    }

    /// <summary>
    /// Weighted squared RGB distance in which the red and blue weights shift with the mean red
    /// value and green counts four times. Black against white gives redMean 127 and differences of
    /// -255, so 162308 + 260100 + 162562 = 584970.
    /// </summary>
    internal static int ColorDistance(s::Color first, s::Color second) {
      int redMean = first.R + second.R >> 1;
      int red = first.R - second.R;
      int green = first.G - second.G;
      int blue = first.B - second.B;
      return ((512 + redMean) * red * red >> 8) + 4 * green * green + ((767 - redMean) * blue * blue >> 8);
    }

    /// <summary>
    /// Named non-system colors map directly. Otherwise each non-system, non-empty, non-transparent
    /// known color is scored, starting from Black, and the smallest distance wins; strict less-than
    /// keeps the earlier enum value on ties, and a zero distance ends the scan.
    /// </summary>
    internal static s::KnownColor GetNearestKnownColor(s::Color color) {
      if (color.IsKnownColor && !color.IsSystemColor) {
        return color.ToKnownColor();
      }
      s::KnownColor nearest = s::KnownColor.Black;
      int nearestDistance = ColorDistance(color, s::Color.FromKnownColor(s::KnownColor.Black));
      // An exact match with Black returns without scanning.
      if (nearestDistance != 0) {
        foreach (s::KnownColor knownColor in Enum.GetValues(typeof(s::KnownColor))) {
          s::Color candidate = s::Color.FromKnownColor(knownColor);
          if (!candidate.IsSystemColor && !candidate.IsEmpty && candidate.A != 0) {
            int distance = ColorDistance(color, candidate);
            if (distance < nearestDistance) {
              nearest = knownColor;
              nearestDistance = distance;
              if (nearestDistance == 0) {
                break;
              }
            }
          }
        }
      }
      return nearest;
    }

    /// <summary>
    /// Inserts a space before each uppercase letter that follows a non-uppercase one, e.g.
    /// "DarkSlateGray" becomes "Dark Slate Gray". Walking from the end keeps each insertion from
    /// shifting positions that are still to be checked.
    /// </summary>
    private static string SplitWords(string text) {
      int position = text.Length;
      while (position-- > 1) {
        if (char.IsUpper(text[position]) && !char.IsUpper(text[position - 1])) {
          text = text.Insert(position, " ");
        }
      }
      return text;
    }

    /// <summary>
    /// Special items get fixed names. Theme items combine the nearest known color to the resolved
    /// scheme color with the column's theme name and, for shade rows, a Darker or Lighter
    /// percentage. Standard items use only the nearest known color name.
    /// </summary>
    internal static string GetItemName(ColorSwatchItem item, ColorContext context) {
      if (IsAutomaticItem(item)) {
        return "Automatic";
      }
      if (IsNoneItem(item)) {
        return "None";
      }
      if (IsMoreColorsItem(item)) {
        return "More Colors...";
      }
      ColorValue color = item.GetColor();
      if (item.GetIndex() < 60) {
        string name = SplitWords(GetNearestKnownColor(SpreadsheetGear.Drawing.Color.GetDrawingColor(context.GetColor(color.GetSchemeIndex()).RGB)).ToString());
        // index % 10 is the column, which selects the theme slot name.
        name = name + ", " + ControlHelper.ThemeColorNames[item.GetIndex() % 10];
        if (item.GetIndex() >= 10) {
          double offset = GetLuminanceOffset(color);
          // Rounds half away from zero: an offset of -0.25 gives -25.5, which truncates to -25, so
          // the name ends with "Darker 25%"; an offset of 0.8 gives "Lighter 80%".
          int percent = (int)(offset * 100.0 + 0.5 * Math.Sign(offset));
          if (percent < 0) {
            name = name + ", " + string.Format("Darker {0}%", -percent);
          }
          else if (percent > 0) {
            name = name + ", " + string.Format("Lighter {0}%", percent);
          }
        }
        return name;
      }
      // Standard colors are resolved through the context, and no theme name or shade is added.
      return SplitWords(GetNearestKnownColor(SpreadsheetGear.Drawing.Color.GetDrawingColor(color.Resolve(context))).ToString());
    }

    /// <summary>
    /// Returns true only for scheme colors and then reports how far they are shaded: 0 with no
    /// transforms, a positive amount for the LumMod plus LumOff lighten pattern, and zero or a
    /// negative amount for a lone LumMod. Any other transform shape, or a LumMod outside 0 to 1,
    /// returns false.
    /// </summary>
    internal static bool TryGetShadeAmount(ColorValue color, out float amount) {
      amount = 0f;
      if (color.GetSourceType() != ColorValue.ColorSourceType.Scheme) {
        return false;
      }
      if (color.HasTransforms()) {
        switch (color.TransformCount()) {
          case 2:
            // The lighten pattern is accepted only when the offset equals 1 - scale to five
            // decimal places, e.g. LumMod 0.2 with LumOff 0.8.
            if (color.TransformKind(0) == ColorValue.ColorTransform.ColorTransformKind.LumMod && color.TransformKind(1) == ColorValue.ColorTransform.ColorTransformKind.LumOff) {
              float scale = color.TransformValue(0);
              if (!(scale < 0f) && scale <= 1f) {
                float offset = color.TransformValue(1);
                if ((int)((1f - scale) * 100000f + 0.5) != (int)(offset * 100000f + 0.5)) {
                  return false;
                }
                amount = offset;
                // This break leaves the switch and reaches the final return true.
                break;
              }
            }
            return false;
          case 1:
            if (color.TransformKind(0) != ColorValue.ColorTransform.ColorTransformKind.LumMod) {
              return false;
            }
            // A lone LumMod between 0 and 1 yields factor - 1 scaled to 100000ths, so a factor of
            // 1 gives 0 and lower factors give negative amounts.
            float factor = color.TransformValue(0);
            if (!(factor < 0f) && factor <= 1f) {
              amount = (int)((factor - 1f) * 100000f + 0.5) / 100000f;
              break;
            }
            return false;
          default:
            return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Fills the column order of the theme scheme slots, the five shade tables, the standard colors
    /// and the pixel geometry; the geometry scales with ControlHelper.DefaultControlHeight.
    /// </summary>
    static ThemeColorPalette() {
      ThemeColorIndices = new SpreadsheetGear.Themes.ColorSchemeIndex[] {
        SpreadsheetGear.Themes.ColorSchemeIndex.Background1, SpreadsheetGear.Themes.ColorSchemeIndex.Text1, SpreadsheetGear.Themes.ColorSchemeIndex.Background2, SpreadsheetGear.Themes.ColorSchemeIndex.Text2, SpreadsheetGear.Themes.ColorSchemeIndex.Accent1, SpreadsheetGear.Themes.ColorSchemeIndex.Accent2, SpreadsheetGear.Themes.ColorSchemeIndex.Accent3, SpreadsheetGear.Themes.ColorSchemeIndex.Accent4, SpreadsheetGear.Themes.ColorSchemeIndex.Accent5, SpreadsheetGear.Themes.ColorSchemeIndex.Accent6
      };
      // Each table holds one shade amount per shade row, top to bottom; UpdateShadeColors turns
      // negative amounts into darker transforms and positive amounts into lighter ones.
      ShadesForBlack = new float[] {
        0.5f, 0.35f, 0.25f, 0.15f, 0.05f
      };
      ShadesForDark = new float[] {
        0.9f, 0.75f, 0.5f, 0.25f, 0.1f
      };
      ShadesForMedium = new float[] {
        0.8f, 0.6f, 0.4f, -0.25f, -0.5f
      };
      ShadesForLight = new float[] {
        -0.1f, -0.25f, -0.5f, -0.75f, -0.9f
      };
      ShadesForWhite = new float[] {
        -0.05f, -0.15f, -0.25f, -0.35f, -0.5f
      };
      // One opaque standard color per column of the bottom row, in column order.
      StandardColors = new SpreadsheetGear.Drawing.Color[]
      {
        SpreadsheetGear.Drawing.Color.FromArgb(255, 192, 0, 0), 
        SpreadsheetGear.Drawing.Color.FromArgb(255, 255, 0, 0), 
        SpreadsheetGear.Drawing.Color.FromArgb(255, 255, 192, 0), 
        SpreadsheetGear.Drawing.Color.FromArgb(255, 255, 255, 0), 
        SpreadsheetGear.Drawing.Color.FromArgb(255, 146, 208, 80), 
        SpreadsheetGear.Drawing.Color.FromArgb(255, 0, 176, 80), 
        SpreadsheetGear.Drawing.Color.FromArgb(255, 0, 176, 240), 
        SpreadsheetGear.Drawing.Color.FromArgb(255, 0, 112, 192), 
        SpreadsheetGear.Drawing.Color.FromArgb(255, 0, 32, 96), 
        SpreadsheetGear.Drawing.Color.FromArgb(255, 112, 48, 160)
      };
      PaletteMargin = 4;
      // Swatches are 85% of the default control height after integer truncation, e.g. a height of
      // 20 gives 17-pixel swatches and 18-pixel cells.
      SwatchWidth = ControlHelper.DefaultControlHeight * 85 / 100;
      SwatchHeight = SwatchWidth;
      CellWidth = SwatchWidth + 1;
      CellHeight = SwatchHeight + 1;
      // Width covers ten cells and two margins. Height covers nine rows (top row, base row, five
      // shade rows, standard header, standard row) and three margins. Each is less the final
      // one-pixel gap.
      PaletteSize = new Size(CellWidth * 10 + PaletteMargin * 2 - 1, CellHeight * 9 + PaletteMargin * 3 - 1);
    }
}
