using System.Drawing;
using System.Drawing.Drawing2D;
using SpreadsheetGear.Shapes;

/// <summary>
/// One line dash style of the dash style picker, shown as a sample line.
/// </summary>
internal class DashStyleItem : PickerItem
{
	private DashStyleGrid grid;
	private LineDashStyle dashStyle;

	internal DashStyleItem(DashStyleGrid grid, int index, LineDashStyle dashStyle) : base(index)
	{
		this.grid = grid;
		this.dashStyle = dashStyle;
	}

	internal LineDashStyle GetDashStyle()
	{
		return dashStyle;
	}

	internal override string GetDisplayName()
	{
		return ControlHelper.SplitWords(dashStyle.ToString());
	}

	internal override void DrawContent(Graphics graphics, Rectangle bounds, bool showText, bool enabled)
	{
		Color color = enabled ? grid.GetLineColor() : SystemColors.GrayText;
		using (Pen pen = new Pen(color, 2f))
		{
			switch (dashStyle)
			{
				// The pen keeps its default solid style.
				case LineDashStyle.Solid:
					break;
				case LineDashStyle.RoundDot:
					pen.DashCap = DashCap.Round;
					// Dash pattern lengths are multiples of the pen width, so with width 2 this
					// gives 2-pixel dots and 2-pixel gaps.
					pen.DashPattern = new float[] { 1f, 1f };
					break;
				case LineDashStyle.Dash:
					pen.DashStyle = DashStyle.Dash;
					break;
				case LineDashStyle.DashDot:
					pen.DashStyle = DashStyle.DashDot;
					break;
				case LineDashStyle.DashDotDot:
					pen.DashStyle = DashStyle.DashDotDot;
					break;
				case LineDashStyle.LongDash:
					pen.DashPattern = new float[] { 8f, 3f };
					break;
				case LineDashStyle.LongDashDot:
					pen.DashPattern = new float[] { 8f, 3f, 1f, 3f };
					break;
				case LineDashStyle.LongDashDotDot:
					pen.DashPattern = new float[] { 8f, 3f, 1f, 3f, 1f, 3f };
					break;
				case LineDashStyle.SysDash:
					pen.DashPattern = new float[] { 3f, 1f };
					break;
				case LineDashStyle.SysDot:
					pen.DashPattern = new float[] { 1f, 1f };
					break;
				case LineDashStyle.SysDashDot:
					pen.DashPattern = new float[] { 3f, 1f, 1f, 1f };
					break;
				// Any dash style not listed above is drawn dotted.
				default:
					pen.DashStyle = DashStyle.Dot;
					break;
			}
			// Vertical middle of the cell, e.g. Y 10 and Height 21 give 20 (integer division).
			int y = bounds.Y + bounds.Height / 2;
			// Inset 4 pixels at each end so the sample line does not touch the outline drawn after
			// it.
			graphics.DrawLine(pen, bounds.X + 4, y, bounds.Right - 4, y);
		}
		DrawOutline(graphics, bounds, showText, enabled);
	}
}
