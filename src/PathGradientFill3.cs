/*
 * Supplies path gradient fills over a fixed square. The factory gives the base class a shared path
 * centered at the origin and wraps each brush it receives with the factory's settings.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using SpreadsheetGear.Shapes;

internal class PathGradientFill3 : PathGradientFill
{
	internal class RectanglePathGradientFill : PathGradientFill.PathGradientFactory
	{
		protected override ShapeRendererBase CreateWrappedBrush(PathGradientBrush brush)
		{
			return new PathGradientFill3(brush, this.Settings);
		}

		protected override GraphicsPath CreateBasePath()
		{
			return PathGradientFill3.RectanglePathGradientFill.basePath;
		}

		/// <summary>
		/// Built once per process; every factory returns this same path, so it must stay
		/// unmodified.
		/// </summary>
		static RectanglePathGradientFill()
		{
			PathGradientFill3.RectanglePathGradientFill.basePath = new GraphicsPath();
			PathGradientFill3.RectanglePathGradientFill.basePath.AddRectangle(new RectangleF(-0.5f, -0.5f, 1f, 1f));
		}

		internal RectanglePathGradientFill(IFillFormat fill, bool useAlternateMode, ShapeReference.ReferenceState reference) : base(fill, useAlternateMode, reference)
		{
		}

		private static readonly GraphicsPath basePath;
	}

	private PathGradientFill3(PathGradientBrush brush, RenderState2 state) : base(brush, state)
	{
	}
}
