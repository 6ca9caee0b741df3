/*
 * Declares the drawing operations a BorderStyle2 implementation must provide on a GraphicsContext:
 * outlines of rectangles, paths, arcs and polygons, fills of rectangles and ellipses, and text
 * drawn in a layout rectangle or at a point. Polygons and rectangle fills each come in integer and
 * float forms.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

internal abstract class ShapeRendererBase : BorderStyle2
{
	internal abstract void DrawRectangle(GraphicsContext context, Rectangle rect);

	internal abstract void DrawRectangleCoords(GraphicsContext context, int x, int y, int width, int height);

	internal abstract void DrawPath(GraphicsContext context, GraphicsPath path);

	internal abstract void DrawArc(GraphicsContext context, int x, int y, int width, int height, float startAngle, float sweepAngle);

	internal abstract void DrawPolygon(GraphicsContext context, Point[] points);

	internal abstract void DrawPolygonPrecise(GraphicsContext context, PointF[] points);

	internal abstract void FillRectangle2(GraphicsContext context, Rectangle rect);

	internal abstract void FillRectangleF(GraphicsContext context, RectangleF rect);

	internal abstract void FillEllipse2(GraphicsContext context, int x, int y, int width, int height);

	internal abstract void DrawTextInRect(string text, Font font, GraphicsContext context, RectangleF layoutRect, StringFormat format);

	internal abstract void DrawTextAt(string text, Font font, GraphicsContext context, float x, float y, StringFormat format);

	/// <summary>
	/// Overridden with an empty body, so subclasses need no setup step unless they override it
	/// again.
	/// </summary>
	internal override void Initialize()
	{
	}
}
