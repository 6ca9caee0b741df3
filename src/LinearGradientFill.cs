/*
 * Paints shapes and text with a GDI+ linear gradient brush laid over a unit square centered at the
 * origin. The nested factory builds the brush either from a multi-color blend or from two colors
 * with a blend curve, then wraps it with the factory's settings. Each draw method stores its
 * arguments in a small holder object. It passes the shape's bounds and the holder's Draw callback
 * to the base class's Apply or ApplyTransform, and Draw performs the GDI+ fill. The base class
 * reaches the brush's Transform through GetMatrix, SetMatrix and EndTransform.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using SpreadsheetGear.Shapes;

internal class LinearGradientFill : MatrixFillBase
{
	internal class LinearGradientFillFactory : MatrixFillBase.GradientFill
	{
		/// <summary>
		/// The two constructor colors are the first and last entries of the blend; for example, a
		/// blend of Red, White and Blue gives Red and Blue. An empty Colors array throws
		/// IndexOutOfRangeException before any brush is built.
		/// </summary>
		protected override ShapeRendererBase CreateColorBlendFill(ColorBlend colorBlend, WrapMode wrapMode)
		{
			Color[] colors = colorBlend.Colors;
			Color startColor = colors[0];
			Color endColor = colors[colors.Length - 1];
			// Setting InterpolationColors makes the brush follow every stop of colorBlend, not
			// only the two end colors. The unit square with angle 0 runs the gradient horizontally
			// from x = -0.5 to 0.5, and the brush Transform places it on the shape.
			return new LinearGradientFill(new LinearGradientBrush(new RectangleF(-0.5f, -0.5f, 1f, 1f), startColor, endColor, 0f)
			{
				InterpolationColors = colorBlend,
				WrapMode = wrapMode
			}, this.Settings);
		}

		/// <summary>
		/// Builds a two-color gradient whose Blend factors and positions control how startColor
		/// changes into endColor across the same unit square.
		/// </summary>
		protected override ShapeRendererBase CreateBlendFill(Color startColor, Color endColor, Blend blend, WrapMode wrapMode)
		{
			return new LinearGradientFill(new LinearGradientBrush(new RectangleF(-0.5f, -0.5f, 1f, 1f), startColor, endColor, 0f)
			{
				Blend = blend,
				WrapMode = wrapMode
			}, this.Settings);
		}

		/// <summary>
		/// useAlternateMode selects BrushMode.Alternate, otherwise BrushMode.Default, for the base
		/// factory.
		/// </summary>
		internal LinearGradientFillFactory(IFillFormat fill, bool useAlternateMode, ShapeReference.ReferenceState reference) : base(fill, (useAlternateMode ? BrushMode.Alternate : BrushMode.Default), reference)
		{
		}
	}

	/// <summary>
	/// Only the nested factory creates instances; the fill owns the brush and frees it in Dispose.
	/// </summary>
	private LinearGradientFill(LinearGradientBrush brush, RenderState2 state) : base(state)
	{
		this.brush = brush;
	}

	protected override Matrix GetMatrix()
	{
		return this.brush.Transform;
	}

	protected override void SetMatrix(Matrix matrix)
	{
		this.brush.Transform = matrix;
	}

	/// <summary>
	/// ResetTransform returns the brush transform to identity once a transformed draw is finished.
	/// </summary>
	protected override void EndTransform()
	{
		this.brush.ResetTransform();
	}

	internal override void Dispose()
	{
		this.brush.Dispose();
	}

	internal override void DrawRectangle(GraphicsContext graphics, Rectangle rectangle)
	{
		// Fills the ellipse inscribed in rectangle. The holder keeps the arguments so its Draw can
		// run later as a parameterless ReaderCallback, and the same rectangle is passed to Apply
		// as the bounds.
		LinearGradientFill.RectangleEllipseFill fill = new LinearGradientFill.RectangleEllipseFill();
		fill.owner = this;
		fill.graphics = graphics;
		fill.rectangle = rectangle;
		this.Apply(fill.rectangle, new ReaderCallback(fill.Draw));
	}

	internal override void DrawPath(GraphicsContext graphics, GraphicsPath path)
	{
		LinearGradientFill.PathFill fill = new LinearGradientFill.PathFill();
		fill.owner = this;
		fill.graphics = graphics;
		fill.path = path;
		// GetBounds returns the path's bounds as a RectangleF, so the box keeps the path's
		// fractional coordinates.
		this.Apply(fill.path.GetBounds(), new ReaderCallback(fill.Draw));
	}

	internal override void DrawArc(GraphicsContext graphics, int left, int top, int width, int height, float startAngle, float sweepAngle)
	{
		// Fills a pie slice of the ellipse in the left/top/width/height box. startAngle and
		// sweepAngle are in degrees, measured clockwise from the x axis as FillPie takes them. The
		// integer box goes to ApplyTransform as a FloatRectangle.
		LinearGradientFill.PieFill fill = new LinearGradientFill.PieFill();
		fill.owner = this;
		fill.graphics = graphics;
		fill.left = left;
		fill.top = top;
		fill.width = width;
		fill.height = height;
		fill.startAngle = startAngle;
		fill.sweepAngle = sweepAngle;
		this.ApplyTransform(new FloatRectangle(fill.left, fill.top, fill.width, fill.height), new ReaderCallback(fill.Draw));
	}

	internal override void DrawPolygon(GraphicsContext graphics, Point[] points)
	{
		LinearGradientFill.PolygonFill fill = new LinearGradientFill.PolygonFill();
		fill.owner = this;
		fill.graphics = graphics;
		fill.points = points;
		this.Apply(ShapeGeometry.GetPointsBounds(fill.points), new ReaderCallback(fill.Draw));
	}

	internal override void DrawPolygonPrecise(GraphicsContext graphics, PointF[] points)
	{
		LinearGradientFill.PolygonFFill fill = new LinearGradientFill.PolygonFFill();
		fill.owner = this;
		fill.graphics = graphics;
		fill.points = points;
		this.Apply(ShapeGeometry.GetPointFsBounds(fill.points), new ReaderCallback(fill.Draw));
	}

	/// <summary>
	/// Text is painted with the gradient laid over its layout box.
	/// </summary>
	internal override void DrawTextInRect(string text, Font font, GraphicsContext graphics, RectangleF layoutRect, StringFormat format)
	{
		// The anonymous delegate captures the arguments directly, in place of a holder class.
		this.Apply(layoutRect, delegate { graphics.GetGraphics().DrawString(text, font, this.brush, layoutRect, format); });
	}

	internal override void DrawTextAt(string text, Font font, GraphicsContext graphics, float x, float y, StringFormat format)
	{
		// MeasureString gives the size of the text when drawn from (x, y), so the bounds cover the
		// drawn text; for example, text measuring 40 by 12 at (10, 5) gives bounds (10, 5, 40,
		// 12).
		SizeF size = graphics.GetGraphics().MeasureString(text, font, new PointF(x, y), format);
		this.Apply(new RectangleF(x, y, size.Width, size.Height), delegate { graphics.GetGraphics().DrawString(text, font, this.brush, x, y, format); });
	}

	internal override void FillRectangle2(GraphicsContext graphics, Rectangle rectangle)
	{
		// Fills the rectangle itself, while DrawRectangle fills the ellipse inscribed in its
		// rectangle.
		LinearGradientFill.RectangleFill fill = new LinearGradientFill.RectangleFill();
		fill.owner = this;
		fill.graphics = graphics;
		fill.rectangle = rectangle;
		this.Apply(fill.rectangle, new ReaderCallback(fill.Draw));
	}

	internal override void FillRectangleF(GraphicsContext graphics, RectangleF rectangle)
	{
		LinearGradientFill.RectangleFFill fill = new LinearGradientFill.RectangleFFill();
		fill.owner = this;
		fill.graphics = graphics;
		fill.rectangle = rectangle;
		this.Apply(fill.rectangle, new ReaderCallback(fill.Draw));
	}

	internal override void FillEllipse2(GraphicsContext graphics, int left, int top, int width, int height)
	{
		// Fills the full rectangle given by left, top, width and height; the same box goes to
		// ApplyTransform as a FloatRectangle.
		LinearGradientFill.IntRectangleFill fill = new LinearGradientFill.IntRectangleFill();
		fill.owner = this;
		fill.graphics = graphics;
		fill.left = left;
		fill.top = top;
		fill.width = width;
		fill.height = height;
		this.ApplyTransform(new FloatRectangle(fill.left, fill.top, fill.width, fill.height), new ReaderCallback(fill.Draw));
	}

	internal override void DrawRectangleCoords(GraphicsContext graphics, int left, int top, int width, int height)
	{
		// Fills the ellipse inscribed in the left/top/width/height box and passes that box to
		// ApplyTransform.
		LinearGradientFill.IntEllipseFill fill = new LinearGradientFill.IntEllipseFill();
		fill.owner = this;
		fill.graphics = graphics;
		fill.left = left;
		fill.top = top;
		fill.width = width;
		fill.height = height;
		this.ApplyTransform(new FloatRectangle(fill.left, fill.top, fill.width, fill.height), new ReaderCallback(fill.Draw));
	}

	/// <summary>
	/// Set once at construction and shared by every draw call and by the matrix overrides.
	/// </summary>
	private readonly LinearGradientBrush brush;

	/// <summary>
	/// Each nested holder stores the arguments of one draw call plus the owning fill, so Draw can
	/// read the owner's private brush when the callback runs.
	/// </summary>
	private sealed class RectangleEllipseFill
	{
		public GraphicsContext graphics;

		public Rectangle rectangle;

		public LinearGradientFill owner;

		internal void Draw()
		{
			this.graphics.GetGraphics().FillEllipse(this.owner.brush, this.rectangle);
		}
	}

	private sealed class PathFill
	{
		public GraphicsContext graphics;

		public GraphicsPath path;

		public LinearGradientFill owner;

		internal void Draw()
		{
			this.graphics.GetGraphics().FillPath(this.owner.brush, this.path);
		}
	}

	private sealed class PieFill
	{
		public GraphicsContext graphics;

		public int left;

		public int top;

		public int width;

		public int height;

		public float startAngle;

		public float sweepAngle;

		public LinearGradientFill owner;

		internal void Draw()
		{
			this.graphics.GetGraphics().FillPie(this.owner.brush, this.left, this.top, this.width, this.height, this.startAngle, this.sweepAngle);
		}
	}

	private sealed class PolygonFill
	{
		public GraphicsContext graphics;

		public Point[] points;

		public LinearGradientFill owner;

		internal void Draw()
		{
			this.graphics.GetGraphics().FillPolygon(this.owner.brush, this.points);
		}
	}

	private sealed class PolygonFFill
	{
		public GraphicsContext graphics;

		public PointF[] points;

		public LinearGradientFill owner;

		internal void Draw()
		{
			this.graphics.GetGraphics().FillPolygon(this.owner.brush, this.points);
		}
	}

	private sealed class RectangleFill
	{
		public GraphicsContext graphics;

		public Rectangle rectangle;

		public LinearGradientFill owner;

		internal void Draw()
		{
			this.graphics.GetGraphics().FillRectangle(this.owner.brush, this.rectangle);
		}
	}

	private sealed class RectangleFFill
	{
		public GraphicsContext graphics;

		public RectangleF rectangle;

		public LinearGradientFill owner;

		internal void Draw()
		{
			this.graphics.GetGraphics().FillRectangle(this.owner.brush, this.rectangle);
		}
	}

	private sealed class IntRectangleFill
	{
		public GraphicsContext graphics;

		public int left;

		public int top;

		public int width;

		public int height;

		public LinearGradientFill owner;

		internal void Draw()
		{
			this.graphics.GetGraphics().FillRectangle(this.owner.brush, this.left, this.top, this.width, this.height);
		}
	}

	private sealed class IntEllipseFill
	{
		public GraphicsContext graphics;

		public int left;

		public int top;

		public int width;

		public int height;

		public LinearGradientFill owner;

		internal void Draw()
		{
			this.graphics.GetGraphics().FillEllipse(this.owner.brush, this.left, this.top, this.width, this.height);
		}
	}
}
