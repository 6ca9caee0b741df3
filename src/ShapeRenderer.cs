/// <summary>
/// An abstract drawing sink with shape begin and end, circles, move-to and polygons;
/// DrawCircleInBounds builds on DrawCircle.
/// </summary>
internal abstract class ShapeRenderer
{
	protected ShapeRenderer()
	{
	}

	internal abstract void BeginShape();

	internal abstract void EndShape();

	internal abstract void DrawCircle(double radius, double centerX, double centerY);

	internal abstract void MoveTo(double x, double y);

	internal abstract void DrawPolygon(FloatPoint[] points);

	internal void DrawCircleInBounds(double radius, FloatRectangle bounds)
	{
		// The circle is centered in the bounds: (10, 20, 40, 30) gives the center (30, 35).
		this.DrawCircle(radius, (double)(bounds.GetX() + bounds.GetWidth() / 2f), (double)(bounds.GetY() + bounds.GetHeight() / 2f));
	}
}
