/*
 * Draws one border style as a sample line, or as the word None, in the color held by the owning
 * grid, and names the style for display. The drawing and naming cover the six styles the grid
 * shows. Any other style gets the generic name Border Style.
 */
using System;
using System.Drawing;

internal class BorderStyleItem : PickerItem
{
    // Fields
    private static readonly float[] dashPattern = new float[] { 1f, 1f };
    private BorderStyleGrid grid;
    private BorderStyle3 borderStyle;

    // Methods
    internal BorderStyleItem(BorderStyleGrid owner, int index, BorderStyle3 style) : base(index)
    {
        this.grid = owner;
        this.borderStyle = style;
    }

    internal override void DrawContent(Graphics graphics, Rectangle bounds, bool isHovered, bool isChecked)
    {
        Color windowText = this.grid.GetColor();
        // The line starts 7 pixels in from the left and ends 8 pixels in from the right. For
        // bounds at X 10 with width 40, it runs from 17 to 42 along the vertical middle.
        int x = bounds.X + 7;
        int num2 = bounds.Right - 8;
        int y = bounds.Y + (bounds.Height / 2);
        switch (this.GetBorderStyle())
        {
            case BorderStyle3.None:
                ControlHelper.DrawCenteredText(graphics, FontStyle.Regular, bounds, "None", isChecked);
                break;

            case BorderStyle3.Thin:
                using (Pen pen = new Pen(windowText, 1f))
                {
                    graphics.DrawLine(pen, x, y, num2, y);
                }
                break;

            case BorderStyle3.Medium:
                using (Pen pen2 = new Pen(windowText, 2f))
                {
                    // The 2- and 3-pixel pens end one pixel further right than the 1-pixel lines.
                    graphics.DrawLine(pen2, x, y, num2 + 1, y);
                }
                break;

            case BorderStyle3.Thick:
                using (Pen pen3 = new Pen(windowText, 3f))
                {
                    graphics.DrawLine(pen3, x, y, num2 + 1, y);
                }
                break;

            case BorderStyle3.Double:
                using (Pen pen4 = new Pen(windowText, 1f))
                {
                    // Two 1-pixel lines, one pixel above and one below the middle, leave a single
                    // blank pixel row between them.
                    graphics.DrawLine(pen4, x, y - 1, num2, y - 1);
                    graphics.DrawLine(pen4, x, y + 1, num2, y + 1);
                }
                break;

            case BorderStyle3.Hair:
                using (Pen pen5 = new Pen(windowText, 1f))
                {
                    pen5.DashPattern = dashPattern;
                    graphics.DrawLine(pen5, x, y, num2, y);
                }
                break;
        }
    }

    internal override string GetDisplayName()
    {
        switch (this.GetBorderStyle())
        {
            case BorderStyle3.None:
                return "None";

            case BorderStyle3.Thin:
                return "Thin";

            case BorderStyle3.Medium:
                return "Medium";

            case BorderStyle3.Thick:
                return "Thick";

            case BorderStyle3.Double:
                return "Double";

            case BorderStyle3.Hair:
                return "Hairline";
        }
        return "Border Style";
    }

    // Properties
    internal BorderStyle3 GetBorderStyle()
    {
        return this.borderStyle;
    }
}
