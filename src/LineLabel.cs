/*
 * Draws non-selectable label text followed by a horizontal rule at mid-height to the right edge,
 * keeping a fixed height and repainting when text or enabled state changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal class LineLabel : Control
{
	public LineLabel()
	{
		SetStyle(ControlStyles.Selectable, value: false);
	}

	protected override Size DefaultSize => new Size(ControlHelper.LineLabelDefaultWidth, ControlHelper.LineLabelFixedHeight);

	protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
	{
		// The requested height is dropped, so any resize keeps ControlHelper.LineLabelFixedHeight.
		base.SetBoundsCore(x, y, width, ControlHelper.LineLabelFixedHeight, specified);
	}

	protected override void OnEnabledChanged(EventArgs e)
	{
		base.OnEnabledChanged(e);
		Invalidate();
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		bool enabled = Enabled;
		Graphics graphics = e.Graphics;
		Rectangle clientRectangle = ClientRectangle;
		int lineStart = clientRectangle.X - 3;
		Size size = ControlHelper.DrawLabelText(graphics, FontStyle.Regular, clientRectangle, Text, enabled, lineStart);
		// The rule starts one pixel before the end of the text size DrawLabelText returns, e.g.
		// X=0 and width 40 give -3+39=36.
		lineStart += size.Width - 1;
		int lineY = clientRectangle.Y + clientRectangle.Height / 2;
		int right = clientRectangle.Right;
		graphics.DrawLine(SystemPens.ControlDark, lineStart, lineY, right, lineY);
	}

	protected override void OnTextChanged(EventArgs e)
	{
		base.OnTextChanged(e);
		Invalidate();
	}
}
