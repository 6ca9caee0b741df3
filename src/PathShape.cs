/*
 * Collects geometry into a GraphicsPath instead of drawing it, so shape outlines can be built,
 * measured and hit-tested. Callers add pies, polygons and rectangles, then query the bounds,
 * interior hits or outline hits.
 */
using SpreadsheetGear;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Drawing.Text;

internal class PathShape : DrawingSurface
{
  private readonly GraphicsPath path;

  internal PathShape(GraphicsPath path) => this.path = path;

  internal GraphicsPath GetPath() => this.path;

  internal override void DrawRectangle(int x, int y, int width, int height, float startAngle, float sweepAngle)
  {
    this.GetPath().AddPie(x, y, width, height, startAngle, sweepAngle);
  }

  internal override void DrawPolygon(GridPoint[] points)
  {
    this.GetPath().AddPolygon(ShapeGeometry.ToPoints(points));
  }

  internal override void SetClipRect(IntRectangle bounds)
  {
    this.GetPath().AddRectangle(ShapeGeometry.ToRectangle(bounds));
  }

  internal override void SetBounds(FloatRectangle bounds)
  {
    this.GetPath().AddRectangle(ShapeGeometry.ToRectangleF(bounds));
  }

  /// <summary>
  /// Disposes the path, so this must be the last call made on the shape.
  /// </summary>
  internal override void Flush() => this.GetPath().Dispose();

  internal override FloatRectangle GetBounds3() => ShapeGeometry.FromRectangleF(this.GetPath().GetBounds());

  /// <summary>
  /// Interior test that follows the path's fill mode, which Clear sets to Winding.
  /// </summary>
  internal override bool HitTest(int x, int y) => this.GetPath().IsVisible(x, y);

  /// <summary>
  /// Hit test against the outline stroked at the given width; the pen's color plays no part and the
  /// pen is disposed afterwards.
  /// </summary>
  internal override bool IsVisible2(int x, int y, int width)
  {
    using (System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.Black, width))
    {
      return this.GetPath().IsOutlineVisible(x, y, pen);
    }
  }

  internal override void Clear()
  {
    // Reset also sets the fill mode back to Alternate, so Winding has to be set after it.
    this.GetPath().Reset();
    this.GetPath().FillMode = FillMode.Winding;
  }
}
