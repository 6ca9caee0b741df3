/*
 * Builds the border-line picker's fourteen style items in two columns. Only the first six, filling
 * three rows, are visible and reachable by navigation. The grid also holds the line color that
 * each BorderStyleItem reads when it draws. That color starts as the palette's default foreground
 * color.
 */
using System.Collections.Generic;
using System.Drawing;

internal class BorderStyleGrid : PickerGrid<BorderStyleItem>
{
    // Fields
    private const int LineInset = 7;
    private const int ColumnCount = 2;
    private const int RowCount = 3;
    private const int LastVisibleIndex = 5;
    private const int ItemCount = 14;
    /// <summary>
    /// Covers two columns and three rows, so only items 0 to 5 fit. The later items are laid out
    /// further down, outside this size.
    /// </summary>
    internal static readonly Size PickerSize = new Size(((ControlHelper.BorderPickerButtonWidth * 2) + (ControlHelper.DefaultPickerMargin * 2)), ((ControlHelper.BorderPickerButtonHeight * 3) + (ControlHelper.DefaultPickerMargin * 2)));
    /// <summary>
    /// As a field initializer, this is set before the base constructor calls CreateItems.
    /// </summary>
    private System.Drawing.Color lineColor = SpreadsheetGear.Drawing.Color.GetDrawingColor(ColorPalette.DefaultForeColor);

    // Methods
    internal override List<BorderStyleItem> CreateItems()
    {
        List<BorderStyleItem> list = new List<BorderStyleItem>(14);
        int x = ControlHelper.DefaultPickerMargin;
        int y = ControlHelper.DefaultPickerMargin;
        int num3 = 0;
        int num4 = 0;
        for (int i = 0; i < 14; i++)
        {
            BorderStyle3 enum2;
            switch (i)
            {
                case 0:
                    enum2 = BorderStyle3.None;
                    break;
                case 1:
                    enum2 = BorderStyle3.Medium;
                    break;
                case 2:
                    enum2 = BorderStyle3.Hair;
                    break;
                case 3:
                    enum2 = BorderStyle3.Thick;
                    break;
                case 4:
                    enum2 = BorderStyle3.Thin;
                    break;
                case 5:
                    enum2 = BorderStyle3.Double;
                    break;
                case 6:
                    enum2 = BorderStyle3.DashDot;
                    break;
                case 7:
                    enum2 = BorderStyle3.DashDotDot;
                    break;
                case 8:
                    enum2 = BorderStyle3.Dashed;
                    break;
                case 9:
                    enum2 = BorderStyle3.Dotted;
                    break;
                case 10:
                    enum2 = BorderStyle3.MediumDashDot;
                    break;
                case 11:
                    enum2 = BorderStyle3.MediumDashDotDot;
                    break;
                case 12:
                    enum2 = BorderStyle3.MediumDashed;
                    break;
                case 13:
                    enum2 = BorderStyle3.SlantDashDot;
                    break;
                default:
                    enum2 = BorderStyle3.None;
                    break;
            }
            BorderStyleItem item = new BorderStyleItem(this, i, enum2);
            // Items after index 5 keep real bounds but are hidden, so PickerItem skips them both
            // when drawing and when hit testing.
            if (i > 5)
            {
                item.SetVisible(false);
            }
            item.SetBounds(new Rectangle(x, y, ControlHelper.BorderPickerButtonWidth, ControlHelper.BorderPickerButtonHeight));
            x += ControlHelper.BorderPickerButtonWidth;
            // Wraps after every second item. For example, index 3 sits in column 1 of row 1: one
            // button width and one button height past the margins.
            if (++num3 >= 2)
            {
                num3 = 0;
                x = ControlHelper.DefaultPickerMargin;
                y += ControlHelper.BorderPickerButtonHeight;
                num4++;
            }
            list.Add(item);
        }
        return list;
    }

    internal override int NavigateIndex(int index, bool A_1, bool A_2)
    {
        // Any index among the hidden items sends navigation back to index 0 instead of moving
        // within the grid.
        if (index > 5)
        {
            return 0;
        }
        // Passes 3 rows and 2 columns, which matches only the visible part of the layout.
        return ControlHelper.NavigateGrid(index, 3, 2, A_1, A_2);
    }

    // Properties
    internal System.Drawing.Color GetColor()
    {
        return this.lineColor;
    }

    internal void SetColor(System.Drawing.Color color)
    {
        this.lineColor = color;
    }
}
