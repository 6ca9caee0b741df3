/// <summary>
/// Paints shapes and text with a single GDI+ path-gradient brush, and exposes that brush's
/// transform to the base class through GetMatrix, SetMatrix and EndTransform. Each drawing entry
/// point copies its arguments into a small private holder object and works out a bounding box for
/// the shape. It then passes that box and the holder's Execute callback to Apply or ApplyTransform
/// from the base. The base later runs the callback, which does the actual GDI+ fill with the shared
/// brush. The nested PathGradientFactory builds the brush from a path and a blend and hands it to a
/// subclass to wrap, and Dispose releases it.
/// </summary>
internal abstract class PathGradientFill : MatrixFillBase
{
  /// <summary>
  /// The one brush shared by every fill call on this instance; the nested holder classes reach it
  /// through their owner field, and Dispose releases it, so no drawing call should follow Dispose.
  /// </summary>
  readonly private global::System.Drawing.Drawing2D.PathGradientBrush
    brush;

  protected PathGradientFill(
    global::System.Drawing.Drawing2D.PathGradientBrush brush,
    RenderState2 state)
    : base(state)
  {
    this.brush = brush;
  }

  [global::System.Runtime.CompilerServices.SpecialName]
  override protected global::System.Drawing.Drawing2D.Matrix GetMatrix()
  {
    // The base reads and writes the fill's transform only through these two members, so the
    // brush's own Transform is where the gradient's placement is kept.
    return this.brush.Transform;
  }

  [global::System.Runtime.CompilerServices.SpecialName]
  override protected void SetMatrix(
    global::System.Drawing.Drawing2D.Matrix matrix)
  {
    this.brush.Transform = matrix;
  }

  override protected void EndTransform()
  {
    this.brush.ResetTransform();
  }

  override internal void Dispose()
  {
    this.brush.Dispose();
  }

  override internal void DrawRectangle(GraphicsContext context, global::System.Drawing.Rectangle rect)
  {
    // A holder object captures the arguments; Execute runs only when the base invokes the
    // callback, so every field must be set before Apply is called.
    var fill = new EllipseRectangleFill();
    fill.owner = this;
    fill.target = context;
    fill.rect = rect;
    // The shape's own rectangle serves as the bounds handed to Apply, alongside the callback that
    // paints with the shared brush.
    this.Apply(fill.rect, new ReaderCallback(fill.Execute));
  }

  override internal void DrawPath(GraphicsContext context, global::System.Drawing.Drawing2D.GraphicsPath path)
  {
    var fill = new PathFill();
    fill.owner = this;
    fill.target = context;
    fill.path = path;
    // GetBounds measures the path as given, so the bounds match the figure that FillPath later
    // fills.
    this.Apply(fill.path.GetBounds(), new ReaderCallback(fill.Execute));
  }

  override internal void DrawArc(GraphicsContext context, int x, int y, int width, int height, float startAngle, float sweepAngle)
  {
    var fill = new PieFill();
    fill.owner = this;
    fill.target = context;
    fill.x = x;
    fill.y = y;
    fill.width = width;
    fill.height = height;
    fill.startAngle = startAngle;
    fill.sweepAngle = sweepAngle;
    // The integer geometry is widened into a FloatRectangle and sent through ApplyTransform
    // instead of Apply, the same route FillEllipse2 and DrawRectangleCoords take.
    this.ApplyTransform(new FloatRectangle(fill.x, fill.y, fill.width, fill.height), new ReaderCallback(fill.Execute));
  }

  override internal void DrawPolygon(GraphicsContext context, global::System.Drawing.Point[] points)
  {
    var fill = new PolygonPointsFill();
    fill.owner = this;
    fill.target = context;
    fill.points = points;
    // GetPointsBounds reads points[0] without a length check, so an empty array throws
    // IndexOutOfRangeException before anything is drawn.
    this.Apply(ShapeGeometry.GetPointsBounds(fill.points), new ReaderCallback(fill.Execute));
  }

  override internal void DrawPolygonPrecise(GraphicsContext context, global::System.Drawing.PointF[] points)
  {
    var fill = new PolygonPointFsFill();
    fill.owner = this;
    fill.target = context;
    fill.pointFs = points;
    this.Apply(ShapeGeometry.GetPointFsBounds(fill.pointFs), new ReaderCallback(fill.Execute));
  }

  /// <summary>
  /// Text is painted with the gradient laid over its layout box.
  /// </summary>
  override internal void DrawTextInRect(string text, global::System.Drawing.Font font, GraphicsContext context, global::System.Drawing.RectangleF layoutRect, global::System.Drawing.StringFormat format)
  {
    // The layout rectangle is both the gradient bounds and the box DrawString lays text out in;
    // the anonymous delegate captures the arguments in place of a holder class.
    this.Apply(layoutRect, delegate { context.GetGraphics().DrawString(text, font, this.brush, layoutRect, format); });
  }

  override internal void DrawTextAt(string text, global::System.Drawing.Font font, GraphicsContext context, float x, float y, global::System.Drawing.StringFormat format)
  {
    // No box is given, so the text is measured at (x, y) with the same font and format to build
    // one; a string measured as 40 by 12 at (5, 8) gives the bounds (5, 8, 40, 12).
    global::System.Drawing.SizeF size = context.GetGraphics().MeasureString(text, font, new global::System.Drawing.PointF(x, y), format);
    this.Apply(new global::System.Drawing.RectangleF(x, y, size.Width, size.Height), delegate { context.GetGraphics().DrawString(text, font, this.brush, x, y, format); });
  }

  override internal void FillRectangle2(GraphicsContext context, global::System.Drawing.Rectangle rect)
  {
    var fill = new RectangleFill();
    fill.owner = this;
    fill.target = context;
    fill.rect = rect;
    this.Apply(fill.rect, new ReaderCallback(fill.Execute));
  }

  override internal void FillRectangleF(GraphicsContext context, global::System.Drawing.RectangleF rect)
  {
    var fill = new RectangleFFill();
    fill.owner = this;
    fill.target = context;
    fill.rectF = rect;
    this.Apply(fill.rectF, new ReaderCallback(fill.Execute));
  }

  override internal void FillEllipse2(GraphicsContext context, int x, int y, int width, int height)
  {
    var fill = new IntRectangleFill();
    fill.owner = this;
    fill.target = context;
    fill.x = x;
    fill.y = y;
    fill.width = width;
    fill.height = height;
    this.ApplyTransform(new FloatRectangle(fill.x, fill.y, fill.width, fill.height), new ReaderCallback(fill.Execute));
  }

  override internal void DrawRectangleCoords(GraphicsContext context, int x, int y, int width, int height)
  {
    var fill = new IntEllipseFill();
    fill.owner = this;
    fill.target = context;
    fill.x = x;
    fill.y = y;
    fill.width = width;
    fill.height = height;
    this.ApplyTransform(new FloatRectangle(fill.x, fill.y, fill.width, fill.height), new ReaderCallback(fill.Execute));
  }

  internal abstract class PathGradientFactory : MatrixFillBase.GradientFill
  {
    /// <summary>
    /// Relative true selects BrushMode.Relative and false selects BrushMode.Absolute; the fill
    /// format and state go to the base unchanged.
    /// </summary>
    internal PathGradientFactory(
      global::SpreadsheetGear.Shapes.IFillFormat fillFormat,
      bool relative,
      ShapeReference.ReferenceState state)
      : base(fillFormat, relative ? BrushMode.Relative : BrushMode.Absolute, state)
    {
    }

    override protected ShapeRendererBase CreateColorBlendFill(
      global::System.Drawing.Drawing2D.ColorBlend colorBlend,
      global::System.Drawing.Drawing2D.WrapMode wrapMode)
    {
      // The whole multi-stop blend goes into InterpolationColors, so the colors come from
      // colorBlend rather than from separate center and surround colors.
      var brush = new global::System.Drawing.Drawing2D.PathGradientBrush(this.CreatePath())
      {
        InterpolationColors = colorBlend,
        WrapMode = wrapMode
      };
      return this.CreateWrappedBrush(brush);
    }

    override protected ShapeRendererBase CreateBlendFill(
      global::System.Drawing.Color surroundColor,
      global::System.Drawing.Color centerColor,
      global::System.Drawing.Drawing2D.Blend blend,
      global::System.Drawing.Drawing2D.WrapMode wrapMode)
    {
      var brush = new global::System.Drawing.Drawing2D.PathGradientBrush(this.CreatePath());
      // A single surround color covers the whole path edge, and the blend shapes how the center
      // color fades out to it.
      brush.SurroundColors = new global::System.Drawing.Color[] { surroundColor };
      brush.CenterColor = centerColor;
      brush.Blend = blend;
      brush.WrapMode = wrapMode;
      return this.CreateWrappedBrush(brush);
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    private global::System.Drawing.Drawing2D.GraphicsPath CreatePath()
    {
      var path = this.CreateBasePath();
      var bounds = path.GetBounds();
      // A path whose bounds have zero width or height, such as one horizontal segment, gets a
      // 1-by-1 rectangle at the origin appended, so the brush is built over an area with some
      // extent.
      if (bounds.Width == 0f
        || bounds.Height == 0f)
        path.AddRectangle(
          new global::System.Drawing.RectangleF(0f, 0f, 1f, 1f)
        );
      return path;
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    abstract protected global::System.Drawing.Drawing2D.GraphicsPath
      CreateBasePath();

    /// <summary>
    /// Subclasses turn the configured brush into the renderer that both blend methods return.
    /// </summary>
    abstract protected ShapeRendererBase CreateWrappedBrush(
      global::System.Drawing.Drawing2D.PathGradientBrush brush);
  }

  /// <summary>
  /// This and each following holder keep the target context, the owning fill (whose private brush a
  /// nested class may read) and one call's geometry; Execute makes one GDI+ fill call with that
  /// brush.
  /// </summary>
  private sealed class EllipseRectangleFill
  {
    public GraphicsContext target;
    public global::System.Drawing.Rectangle rect;
    public PathGradientFill owner;

    internal void Execute()
    {
      this.target.GetGraphics().FillEllipse(this.owner.brush, this.rect);
    }
  }

  private sealed class PathFill
  {
    public GraphicsContext target;
    public global::System.Drawing.Drawing2D.GraphicsPath path;
    public PathGradientFill owner;

    internal void Execute()
    {
      this.target.GetGraphics().FillPath(this.owner.brush, this.path);
    }
  }

  /// <summary>
  /// The start and sweep angles are in degrees, as GDI+ FillPie takes them.
  /// </summary>
  private sealed class PieFill
  {
    public GraphicsContext target;
    public int x;
    public int y;
    public int width;
    public int height;
    public float startAngle;
    public float sweepAngle;
    public PathGradientFill owner;

    internal void Execute()
    {
      this.target.GetGraphics().FillPie(this.owner.brush, this.x, this.y, this.width, this.height, this.startAngle, this.sweepAngle);
    }
  }

  private sealed class PolygonPointsFill
  {
    public GraphicsContext target;
    public global::System.Drawing.Point[] points;
    public PathGradientFill owner;

    internal void Execute()
    {
      this.target.GetGraphics().FillPolygon(this.owner.brush, this.points);
    }
  }

  private sealed class PolygonPointFsFill
  {
    public GraphicsContext target;
    public global::System.Drawing.PointF[] pointFs;
    public PathGradientFill owner;

    internal void Execute()
    {
      this.target.GetGraphics().FillPolygon(this.owner.brush, this.pointFs);
    }
  }

  private sealed class RectangleFill
  {
    public GraphicsContext target;
    public global::System.Drawing.Rectangle rect;
    public PathGradientFill owner;

    internal void Execute()
    {
      this.target.GetGraphics().FillRectangle(this.owner.brush, this.rect);
    }
  }

  private sealed class RectangleFFill
  {
    public GraphicsContext target;
    public global::System.Drawing.RectangleF rectF;
    public PathGradientFill owner;

    internal void Execute()
    {
      this.target.GetGraphics().FillRectangle(this.owner.brush, this.rectF);
    }
  }

  private sealed class IntRectangleFill
  {
    public GraphicsContext target;
    public int x;
    public int y;
    public int width;
    public int height;
    public PathGradientFill owner;

    internal void Execute()
    {
      this.target.GetGraphics().FillRectangle(this.owner.brush, this.x, this.y, this.width, this.height);
    }
  }

  private sealed class IntEllipseFill
  {
    public GraphicsContext target;
    public int x;
    public int y;
    public int width;
    public int height;
    public PathGradientFill owner;

    internal void Execute()
    {
      this.target.GetGraphics().FillEllipse(this.owner.brush, this.x, this.y, this.width, this.height);
    }
  }
}
