/*
 * Supplies path gradient fills shaped like a resolved drawing surface. The factory builds that
 * surface's path once at construction and gives it to the base class as the gradient path.
 */
using System.Drawing.Drawing2D;
using SpreadsheetGear.Shapes;

internal class ShapePathGradientFill : PathGradientFill
{
	internal class GeometryPathGradientFill : PathGradientFill.PathGradientFactory
	{
		internal override bool IsGradient()
		{
			return false;
		}

		protected override ShapeRendererBase CreateWrappedBrush(PathGradientBrush brush)
		{
			// Brushes are wrapped with RenderState2.Empty, not the factory's settings.
			return new ShapePathGradientFill(brush, RenderState2.Empty);
		}

		protected override GraphicsPath CreateBasePath()
		{
			return this.path;
		}

		internal GeometryPathGradientFill(ViewMetrics metrics, IFillFormat fill, bool useAlternateMode, ShapeReference.ReferenceState reference) : base(fill, useAlternateMode, reference)
		{
			DrawingSurface surface = reference.ResolveTarget(metrics);
			this.path = ShapeGeometry.GetPath(surface);
		}

		private readonly GraphicsPath path;
	}

	private ShapePathGradientFill(PathGradientBrush brush, RenderState2 state) : base(brush, state)
	{
	}
}
