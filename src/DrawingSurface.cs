/// <summary>
/// Abstract drawing target with members for rectangles, polygons, clip and bounds settings, hit and
/// visibility tests, flushing and clearing; RenderContext fills and strokes these surfaces.
/// </summary>
internal abstract class DrawingSurface
{
        internal abstract void DrawRectangle(int x, int y, int width, int height, float scaleX, float scaleY);

        internal abstract void DrawPolygon(GridPoint[] points);
        internal abstract void SetClipRect(IntRectangle bounds);
        internal abstract void SetBounds(FloatRectangle bounds);
        internal abstract void Flush();

        internal abstract FloatRectangle GetBounds3();

        internal abstract bool HitTest(int x, int y);

        internal abstract bool IsVisible2(int x, int y, int tolerance);

        internal abstract void Clear();
}
