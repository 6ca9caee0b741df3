/*
 * Base for one cell of a picker grid. It keeps the cell's index, bounds and checked, hovered and
 * visible flags. It hit-tests points against the bounds and paints a frame and selection highlight
 * around content drawn by the derived class. HasInsetBorder decides the geometry. When it is true,
 * the frame sits one pixel inside the bounds. When it is false, the frame is drawn one pixel
 * outside the bounds and the highlight is pulled one pixel inward.
 */
using System;
using System.Drawing;

internal abstract class PickerItem
{
    // Fields
    private bool isChecked;
    private bool isHovered;
    /// <summary>
    /// Backs GetVisible and SetVisible, and hidden items are neither drawn nor hit. It is separate
    /// from the virtual IsEnabled, which only decides whether a checked item shows its highlight.
    /// </summary>
    private bool isEnabled = true;
    private int index;
    private Rectangle bounds = Rectangle.Empty;

    // Methods
    internal PickerItem(int index)
    {
        this.SetIndex(index);
    }

    internal abstract void DrawContent(Graphics graphics, Rectangle bounds, bool isHovered, bool isChecked);

    internal abstract string GetDisplayName();

    internal virtual bool HasInsetBorder()
    {
        return true;
    }

    internal virtual bool CanSelect()
    {
        return true;
    }

    internal virtual bool IsEnabled()
    {
        return true;
    }

    internal virtual void ResetState()
    {
    }

    // Properties
    internal int GetIndex()
    {
        return this.index;
    }

    internal void SetIndex(int value)
    {
        this.index = value;
    }

    internal bool GetHovered()
    {
        return this.isHovered;
    }

    internal void SetHovered(bool hovered)
    {
        this.isHovered = hovered;
    }

    internal bool GetChecked()
    {
        return this.isChecked;
    }

    internal void SetChecked(bool checkedState)
    {
        this.isChecked = checkedState;
    }

    internal bool GetVisible()
    {
        return this.isEnabled;
    }

    internal void SetVisible(bool visible)
    {
        this.isEnabled = visible;
    }

    internal Rectangle GetBounds()
    {
        return this.bounds;
    }

    internal void SetBounds(Rectangle rectangle)
    {
        this.bounds = rectangle;
    }

    internal int GetLeft()
    {
        return this.bounds.X;
    }

    internal void SetLeft(int left)
    {
        this.bounds.X = left;
    }

    internal bool HitTest(int x, int y)
    {
        // A hidden item never reports a hit.
        if (!this.isEnabled)
        {
            return false;
        }
        if (this.HasInsetBorder())
        {
            return this.bounds.Contains(x, y);
        }
        // Without an inset border, the hit area grows one pixel up and left only, because X and
        // Width change together. Bounds at 10,10 sized 20 become 9,9 sized 21, which still end at
        // 30.
        Rectangle rectangle = this.bounds;
        rectangle.X--;
        rectangle.Y--;
        rectangle.Width++;
        rectangle.Height++;
        return rectangle.Contains(x, y);
    }

    internal void Draw(Graphics graphics, bool showChecked)
    {
        if (this.isEnabled)
        {
            Rectangle rectangle = this.bounds;
            if (this.HasInsetBorder())
            {
                // The inset border takes one pixel from every side of the content area.
                rectangle.Inflate(-1, -1);
            }
            // Content is always drawn with hover false, and showChecked is passed as its checked
            // flag.
            this.DrawContent(graphics, rectangle, false, showChecked);
            int left = rectangle.Left;
            int top = rectangle.Top;
            // Right and Bottom are exclusive, so subtracting one reaches the last pixel column and
            // row.
            int num3 = rectangle.Right - 1;
            int num4 = rectangle.Bottom - 1;
            int x = left;
            int y = top;
            int num7 = num3;
            int num8 = num4;
            // Without an inset border, the gray frame moves one pixel outward on every side.
            if (!this.HasInsetBorder())
            {
                x--;
                y--;
                num7++;
                num8++;
            }
            graphics.DrawLine(SystemPens.ControlDark, x, y, x, num8);
            graphics.DrawLine(SystemPens.ControlDark, num7, y, num7, num8);
            graphics.DrawLine(SystemPens.ControlDark, x, y, num7, y);
            graphics.DrawLine(SystemPens.ControlDark, x, num8, num7, num8);
            // The highlight appears for a checked item whose IsEnabled is true, or for a hovered
            // item when showChecked is set.
            if ((this.isChecked && this.IsEnabled()) || (showChecked && this.isHovered))
            {
                int num9 = left;
                int num10 = top;
                int num11 = num3;
                int num12 = num4;
                if (!this.HasInsetBorder())
                {
                    num9++;
                    num10++;
                    num11--;
                    num12--;
                }
                using (Pen pen = new Pen(SystemColors.WindowText, 3f))
                {
                    // The 3-pixel dark frame is drawn first, and 1-pixel Window lines are then
                    // drawn over its centre, leaving a light line between two dark ones. The
                    // vertical strokes run past the horizontal ones so the corners are filled.
                    graphics.DrawLine(pen, num9, num10 - 1, num9, num12 + 2);
                    graphics.DrawLine(pen, num11, num10 - 1, num11, num12 + 2);
                    graphics.DrawLine(pen, num9, num10, num11, num10);
                    graphics.DrawLine(pen, num9, num12, num11, num12);
                }
                graphics.DrawLine(SystemPens.Window, num9, num10, num9, num12);
                graphics.DrawLine(SystemPens.Window, num11, num10, num11, num12);
                graphics.DrawLine(SystemPens.Window, num9, num10, num11, num10);
                graphics.DrawLine(SystemPens.Window, num9, num12, num11, num12);
            }
        }
    }

    protected void DrawOutline(Graphics graphics, Rectangle bounds, bool isHovered, bool isChecked)
    {
        if (isHovered)
        {
            // GDI+ DrawRectangle covers Width plus one pixels, so shrinking by one keeps the
            // outline inside bounds. The outline is drawn only when hovered.
            bounds.Width--;
            bounds.Height--;
            graphics.DrawRectangle(SystemPens.ControlDark, bounds);
        }
    }
}
