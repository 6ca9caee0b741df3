using System;
using System.Drawing;

/// <summary>
/// Draws a sample of one cell border style, in the colour the owning grid holds.
/// </summary>
internal class BorderStyleItem : PickerItem
{
    // Fields
    private static readonly float[] dashPattern = new float[] { 1f, 1f };
    private BorderStyleGrid grid;
    private BorderStyle3 borderStyle;

    // Methods
    internal BorderStyleItem(BorderStyleGrid A_0, int A_1, BorderStyle3 A_2) : base(A_1)
    {
        this.grid = A_0;
        this.borderStyle = A_2;
    }

    internal override void DrawContent(Graphics A_0, Rectangle A_1, bool A_2, bool A_3)
    {
        Color windowText = this.grid.GetColor();
        // Sample lines stop 7px short of the left edge and 8px short of the right.
        int x = A_1.X + 7;
        int num2 = A_1.Right - 8;
        int y = A_1.Y + (A_1.Height / 2);
        switch (this.GetBorderStyle())
        {
            case BorderStyle3.None:
                ControlHelper.DrawCenteredText(A_0, FontStyle.Regular, A_1, "None", A_3);
                break;

            case BorderStyle3.Thin:
                using (Pen pen = new Pen(windowText, 1f))
                {
                    A_0.DrawLine(pen, x, y, num2, y);
                }
                break;

            case BorderStyle3.Medium:
                using (Pen pen2 = new Pen(windowText, 2f))
                {
                    // Thicker pens extend one pixel further right so the line end reaches the same
                    // visual edge as the 1px line.
                    A_0.DrawLine(pen2, x, y, num2 + 1, y);
                }
                break;

            case BorderStyle3.Thick:
                using (Pen pen3 = new Pen(windowText, 3f))
                {
                    A_0.DrawLine(pen3, x, y, num2 + 1, y);
                }
                break;

            case BorderStyle3.Double:
                using (Pen pen4 = new Pen(windowText, 1f))
                {
                    // Double border: two 1px lines two pixels apart around the centre line.
                    A_0.DrawLine(pen4, x, y - 1, num2, y - 1);
                    A_0.DrawLine(pen4, x, y + 1, num2, y + 1);
                }
                break;

            case BorderStyle3.Hair:
                using (Pen pen5 = new Pen(windowText, 1f))
                {
                    pen5.DashPattern = dashPattern;
                    A_0.DrawLine(pen5, x, y, num2, y);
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
        // Styles without a named case in this switch get the generic label.
        return "Border Style";
    }

    // Properties
    internal BorderStyle3 GetBorderStyle()
    {
        return this.borderStyle;
    }
}
