/*
 * Wraps a GDI+ pen as a line style and draws lines, paths, rectangles and arrowed lines with it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

internal class PenStroke : LineStyle2
{
	internal override SpreadsheetGear.Color GetColor()
	{
		// Reports an empty color, not the pen's own color.
		return SpreadsheetGear.Colors.Empty;
	}

	internal Pen Pen()
	{
		return this.pen;
	}

	internal override float GetWidth()
	{
		return this.pen.Width;
	}

	internal void DrawLine3(GraphicsContext graphics, int x1, int y1, int x2, int y2)
	{
		graphics.GetGraphics().DrawLine(this.pen, x1, y1, x2, y2);
	}

	internal void DrawLine2(GraphicsContext graphics, Span span)
	{
		graphics.GetGraphics().DrawLine(this.pen, span.GetX1(), span.GetY1(), span.GetX2(), span.GetY2());
	}

	internal void DrawArrow(GraphicsContext graphics, Span span, float size)
	{
		// The arrowhead points at the span's start. Its wings sit length units along the span and
		// halfWidth to each side; for example, size 5 on a span from (0, 0) to (10, 0) gives
		// length 6, halfWidth 4 and wings at (6, 4) and (6, -4).
		float length = size + 1f;
		float halfWidth = size - 1f;
		int x2 = span.GetX2();
		int y2 = span.GetY2();
		int x1 = span.GetX1();
		int y1 = span.GetY1();
		double angle = Math.Atan2(y2 - y1, x2 - x1);
		double sin = Math.Sin(angle);
		double cos = Math.Cos(angle);
		PointF tip = new PointF(x1, y1);
		PointF wing1 = new PointF((float)(x1 + ((double)length * cos - (double)halfWidth * sin)), (float)(y1 + ((double)length * sin + (double)halfWidth * cos)));
		PointF wing2 = new PointF((float)(x1 + ((double)length * cos + (double)halfWidth * sin)), (float)(y1 - ((double)halfWidth * cos - (double)length * sin)));
		this.DrawLine2(graphics, span);
		// The tip is repeated so the outline closes.
		PointF[] points = new PointF[]
		{
			tip,
			wing1,
			wing2,
			tip
		};
		// The head is filled in the pen's color and then outlined with the pen, so its edge
		// matches the line.
		using (SolidBrush brush = new SolidBrush(this.pen.Color))
		{
			graphics.GetGraphics().FillPolygon(brush, points);
		}
		graphics.GetGraphics().DrawPolygon(this.pen, points);
	}

	internal void DrawPath2(GraphicsContext graphics, GraphicsPath path)
	{
		graphics.GetGraphics().DrawPath(this.pen, path);
	}

	internal void DrawRectangle3(GraphicsContext graphics, Rectangle rectangle)
	{
		graphics.GetGraphics().DrawRectangle(this.pen, rectangle);
	}

	internal void DrawRectangle2(GraphicsContext graphics, int x, int y, int width, int height)
	{
		graphics.GetGraphics().DrawRectangle(this.pen, x, y, width, height);
	}

	internal override bool IsSameAs(LineStyle2 other)
	{
		// Compares by reference to the same Pen object; other must be a PenStroke or the cast
		// throws.
		return ((PenStroke)other).Pen() == this.Pen();
	}

	internal override void Apply()
	{
	}

	internal PenStroke(Pen pen)
	{
		this.pen = pen;
	}

	/// <summary>
	/// This constructor creates its own pen from brush and width.
	/// </summary>
	internal PenStroke(Brush brush, float width)
	{
		this.pen = new Pen(brush, width);
	}

	private readonly Pen pen;
}
