/*
 * Supplies an elliptical path-gradient fill: EllipseGradientFill gives PathGradientFactory a unit
 * ellipse centered on the origin and wraps each resulting brush in PathGradientFill2, which widens
 * the fill bounds before use.
 */
using System;
using System.Drawing.Drawing2D;
using SpreadsheetGear.Shapes;

internal class PathGradientFill2 : PathGradientFill
{
	internal class EllipseGradientFill : PathGradientFactory
	{
		/// <summary>
		/// Built once in the static constructor and returned without copying, so every instance
		/// shares this one path object.
		/// </summary>
		private static readonly GraphicsPath ellipsePath;

		static EllipseGradientFill()
		{
			ellipsePath = new GraphicsPath();
			ellipsePath.AddEllipse(-0.5f, -0.5f, 1f, 1f);
		}

		internal EllipseGradientFill(IFillFormat fillFormat, bool isShape, ShapeReference.ReferenceState reference)
			: base(fillFormat, isShape, reference)
		{
		}

		protected override GraphicsPath CreateBasePath()
		{
			return ellipsePath;
		}

		protected override ShapeRendererBase CreateWrappedBrush(PathGradientBrush brush)
		{
			return new PathGradientFill2(brush, Settings);
		}
	}

	private PathGradientFill2(PathGradientBrush brush, RenderState2 state)
		: base(brush, state)
	{
	}

	/// <summary>
	/// Grows both sides to the diagonal length about the same center, e.g. 3 by 4 has diagonal 5
	/// and becomes 5 by 5, so a circle fitted to the result passes through the original corners.
	/// </summary>
	protected override FloatRectangle AdjustBounds(FloatRectangle bounds)
	{
		float diagonal = (float)Math.Sqrt(bounds.GetWidth() * bounds.GetWidth() + bounds.GetHeight() * bounds.GetHeight());
		bounds.Inflate((diagonal - bounds.GetWidth()) / 2f, (diagonal - bounds.GetHeight()) / 2f);
		return bounds;
	}
}
