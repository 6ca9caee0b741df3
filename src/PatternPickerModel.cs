/*
 * Builds the pattern picker's 18 swatches in a grid of 6 columns and 3 rows. It also keeps the
 * back and fore colours that every swatch draws with. Keyboard navigation uses the same 3-by-6
 * shape, and PickerSize is set to hold that grid plus a margin on each side.
 */
using System.Collections.Generic;
using System.Drawing;
using Color = System.Drawing.Color;
using SpreadsheetGear;

internal class PatternPickerModel : PickerGrid<PatternSwatch>
{
    internal override List<PatternSwatch> CreateItems()
    {
        List<PatternSwatch> list = new List<PatternSwatch>(18);
        int left = ControlHelper.DefaultPickerMargin;
        int top = ControlHelper.DefaultPickerMargin;
        int column = 0;
        int i = 0;
        while (i < 18)
        {
            // Swatch i holds pattern value i + 1, so the swatches cover pattern values 1 to 18 in
            // order.
            PatternSwatch swatch = new PatternSwatch(this, i, (Pattern)(i + 1));
            swatch.SetBounds(new Rectangle(left, top, ControlHelper.PatternPickerButtonSize, ControlHelper.PatternPickerButtonSize));
            left += ControlHelper.PatternPickerButtonSize;
            column++;
            // After the sixth swatch in a row, left goes back to the margin and top moves down one
            // button height. For example, swatch 6 (the seventh) starts the second row at top =
            // margin + button size.
            if (column >= 6)
            {
                column = 0;
                left = ControlHelper.DefaultPickerMargin;
                top += ControlHelper.PatternPickerButtonSize;
            }
            list.Add(swatch);
            int next = i;
            i = next + 1;
        }
        return list;
    }

    internal Color get_PatternBackColor()
    {
        return this.backColor;
    }

    internal void set_PatternBackColor(Color value)
    {
        this.backColor = value;
    }

    internal Color get_PatternForeColor()
    {
        return this.foreColor;
    }

    internal void set_PatternForeColor(Color value)
    {
        this.foreColor = value;
    }

    internal override int NavigateIndex(int index, bool forward, bool vertical)
    {
        // Passes the literals 3 rows and 6 columns, which match the layout built in CreateItems.
        return ControlHelper.NavigateGrid(index, 3, 6, forward, vertical);
    }

    private const int RowCount = 3;

    private const int ColumnCount = 6;

    private const int PatternCount = 18;

    /// <summary>
    /// The defaults are the palette's default interior and pattern colours, converted to
    /// System.Drawing colours.
    /// </summary>
    private Color backColor = SpreadsheetGear.Drawing.Color.GetDrawingColor(ColorPalette.DefaultInteriorColor);

    private Color foreColor = SpreadsheetGear.Drawing.Color.GetDrawingColor(ColorPalette.DefaultPatternColor);

    /// <summary>
    /// Width is six button widths plus two margins; height is three button heights plus two
    /// margins.
    /// </summary>
    internal static readonly Size PickerSize = new Size(ControlHelper.PatternPickerButtonSize * 6 + ControlHelper.DefaultPickerMargin * 2, ControlHelper.PatternPickerButtonSize * 3 + ControlHelper.DefaultPickerMargin * 2);
}
