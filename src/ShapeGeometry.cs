/// <summary>
/// Converts between the program's own point, rectangle and style types and their System.Drawing
/// counterparts, and builds the GDI+ paths, pens and brushes used to render shapes. The path
/// builders draw figures in a unit space where x and y run from -1 to 1. ApplyTransform later
/// scales, flips, rotates and moves such a path into a target rectangle, so the two must agree on
/// that space. Brush and pen creation rely on ToHatchStyle and ToDashStyle, which fall back to
/// defaults for inputs they do not list. The cast helpers reinterpret objects through object, so a
/// wrong runtime type fails at the cast.
/// </summary>
internal class ShapeGeometry : ColorPalette
{
  internal static global::System.Drawing.Drawing2D.GraphicsPath
    CreateArcPath(
      global::SpreadsheetGear.Shapes.AutoShapeType shapeType,
      bool closed)
  {
    global::System.Drawing.Drawing2D.GraphicsPath result;
    // Only AutoShapeType.Arc yields a path; any other type returns null, which callers must
    // handle.
    if (shapeType == global::SpreadsheetGear.Shapes.AutoShapeType.Arc)
    {
      result = new global::System.Drawing.Drawing2D.GraphicsPath();
      if (closed)
      {
	// The 4-by-4 box at (-3, -1) puts the circle's center at (-1, 1) with radius 2. Starting at
	// -90 degrees (straight up, since y grows downward) and sweeping 90 degrees clockwise, the
	// curve runs from (-1, -1) to (1, 1), inside the same -1..1 square the other builders use. The
	// closed form adds the two radii to (-1, 1) as a pie.
	result.AddPie(
	  new global::System.Drawing.Rectangle(
	    new global::System.Drawing.Point(-3, -1),
	    new global::System.Drawing.Size(4, 4)),
	  -90f,
	  90f);
      }
      else
      {
	result.AddArc(
	  new global::System.Drawing.Rectangle(
	    new global::System.Drawing.Point(-3, -1),
	    new global::System.Drawing.Size(4, 4)),
	  -90f,
	  90f);
      }
    }
    else
    {
      result = null;
    }
    return result;
  }

  internal static global::System.Drawing.Drawing2D.GraphicsPath
    CreateShapeOutline(global::SpreadsheetGear.Shapes.AutoShapeType shapeType)
  {
    global::System.Drawing.Drawing2D.GraphicsPath result;
    // Ovals and connector circles become an ellipse filling the -1..1 square; every other type
    // takes its polygon from GetAutoShapeOutline, converted point by point.
    if (shapeType == global::SpreadsheetGear.Shapes.AutoShapeType.Oval
      || shapeType
	== global::SpreadsheetGear.Shapes.AutoShapeType.FlowchartConnector)
    {
      result = new global::System.Drawing.Drawing2D.GraphicsPath();
      result.AddEllipse(-1, -1, 2, 2);
    }
    else
    {
      var outline = ShapeHelpers2.GetAutoShapeOutline(shapeType);
      result = new global::System.Drawing.Drawing2D.GraphicsPath();
      result.AddPolygon(
	ShapeGeometry.ToPointFs(outline));
    }
    return result;
  }

  internal static global::System.Drawing.Drawing2D.GraphicsPath
    CreateLinePath(global::SpreadsheetGear.Shapes.ShapeType shapeType)
  {
    global::System.Drawing.Drawing2D.GraphicsPath result;
    if (shapeType == global::SpreadsheetGear.Shapes.ShapeType.Line)
    {
      result = new global::System.Drawing.Drawing2D.GraphicsPath();
      // The diagonal from (-1, -1) to (1, 1) spans the unit square, so after ApplyTransform it
      // joins opposite corners of the bounds; other shape types get null.
      result.AddLine(-1f, -1f, 1f, 1f);
    }
    else
    {
      result = null;
    }
    return result;
  }

  internal static global::System.Drawing.RectangleF
    GetPointsBounds(global::System.Drawing.Point[] points)
  {
    // points[0] seeds all four edges, so an empty array throws IndexOutOfRangeException. Since
    // left never exceeds right, a point can be below left or above right but not both, so else-if
    // is enough. Example: (2, 5), (0, 1), (4, 3) gives left 0, right 4, top 1, bottom 5 and the
    // rectangle (0, 1, 4, 4).
    var point = points[0];
    var left = point.X;
    var top = point.Y;
    var right = left;
    var bottom = top;
    for (int i = 1; i < points.Length; i++)
    {
      point = points[i];
      if (point.X < left)
      {
        left = point.X;
      }
      else if (point.X > right)
      {
        right = point.X;
      }
      if (point.Y < top)
      {
        top = point.Y;
      }
      else if (point.Y > bottom)
      {
        bottom = point.Y;
      }
    }
    return new global::System.Drawing.RectangleF(
      left,
      top,
      right - left,
      bottom - top);
  }

  internal static global::System.Drawing.RectangleF
    GetPointFsBounds(global::System.Drawing.PointF[] points)
  {
    // The same scan as GetPointsBounds for float points, with the same empty-array exception; a
    // single point yields a zero-size rectangle at that point.
    var point = points[0];
    var left = point.X;
    var top = point.Y;
    var right = left;
    var bottom = top;
    for (int i = 1; i < points.Length; i++)
    {
      point = points[i];
      if (point.X < left)
      {
        left = point.X;
      }
      else if (point.X > right)
      {
        right = point.X;
      }
      if (point.Y < top)
      {
        top = point.Y;
      }
      else if (point.Y > bottom)
      {
        bottom = point.Y;
      }
    }
    return new global::System.Drawing.RectangleF(
      left,
      top,
      right - left,
      bottom - top);
  }

  internal static global::System.Drawing.Brush
    CreateFillBrush(
      global::SpreadsheetGear.Pattern pattern,
      global::System.Drawing.Color foreColor,
      global::System.Drawing.Color backColor)
  {
    global::System.Drawing.Brush result;
    // Solid uses the foreground color alone. Every other pattern becomes a HatchBrush, whose
    // constructor takes the hatch color before the background, so here backColor draws the hatch
    // lines and foreColor the gaps.
    if (pattern == global::SpreadsheetGear.Pattern.Solid)
    {
      result = new global::System.Drawing.SolidBrush(foreColor);
    }
    else
    {
      var hatchStyle = ShapeGeometry.ToHatchStyle(pattern);
      // Gray75 has no case in ToHatchStyle and falls to its Percent25 default. Swapping the colors
      // first reverses the roles for this pattern alone, so foreColor draws the lines and
      // backColor the gaps.
      if (pattern == global::SpreadsheetGear.Pattern.Gray75)
      {
	var color = foreColor;
	foreColor = backColor;
	backColor = color;
      }
      result = new global::System.Drawing.Drawing2D.HatchBrush(
	hatchStyle,
	backColor,
	foreColor);
    }
    return result;
  }

  internal static global::System.Drawing.Pen
    CreatePen(
      global::System.Drawing.Color color,
      float width,
      global::System.Drawing.Drawing2D.LineCap lineCap,
      global::System.Drawing.Drawing2D.LineJoin lineJoin,
      global::SpreadsheetGear.Shapes.LineDashStyle dashStyle)
  {
    global::System.Drawing.Pen pen = new global::System.Drawing.Pen(
      color,
      width);
    // Both ends of the stroke share the one line cap.
    pen.StartCap = lineCap;
    pen.EndCap = lineCap;
    pen.LineJoin = lineJoin;
    global::System.Drawing.Drawing2D.DashStyle penDashStyle;
    float[] dashArray;
    ShapeGeometry.ToDashStyle(dashStyle, out penDashStyle, out dashArray);
    pen.DashStyle = penDashStyle;
    // Only a Custom style carries a dash array; dash ends are rounded when the line cap is Round
    // and flat otherwise, so the dashes match the stroke ends.
    if (penDashStyle == global::System.Drawing.Drawing2D.DashStyle.Custom)
    {
      pen.DashCap = (lineCap
	== global::System.Drawing.Drawing2D.LineCap.Round
	? global::System.Drawing.Drawing2D.DashCap.Round
	: global::System.Drawing.Drawing2D.DashCap.Flat);
      pen.DashPattern = dashArray;
    }
    return pen;
  }

  internal static ShapeRendererBase CastToFill(BorderStyle2 fill)
  {
    // Casting through object lets these helpers convert between types the compiler treats as
    // unrelated; a mismatched runtime type throws InvalidCastException.
    return (ShapeRendererBase)(object)fill;
  }

  internal static ImageHolder CastToOutline(PictureHandle picture)
  {
    return (ImageHolder)(object)picture;
  }

  internal static MatrixTransform CastToShadow(ShapeRenderer renderer)
  {
    return (MatrixTransform)(object)renderer;
  }

  internal static global::System.Drawing.Drawing2D.GraphicsPath
    GetPath(DrawingSurface surface)
  {
    // A null surface gives a null path instead of an exception.
    return surface != null ? ((PathShape)(object)surface).GetPath() : null;
  }

  internal static global::System.Drawing.Pen GetPenFromLine(LineStyle2 line)
  {
    // Goes through CastToLineFormat, so the same cast rule applies before Pen is called.
    return ShapeGeometry.CastToLineFormat(line).Pen();
  }

  internal static PenStroke CastToLineFormat(LineStyle2 line)
  {
    return (PenStroke)(object)line;
  }

  internal static global::System.Drawing.Point
    ToPoint(GridPoint point)
  {
    return new global::System.Drawing.Point(
      point.GetX(),
      point.GetY());
  }

  internal static global::System.Drawing.PointF
    ToPointF(FloatPoint point)
  {
    return new global::System.Drawing.PointF(
      point.GetX(),
      point.GetY());
  }

  internal static global::System.Drawing.Point[]
    ToPoints(GridPoint[] points)
  {
    var result = new global::System.Drawing.Point[points.Length];
    // The copy keeps order and length, so empty input gives an empty array.
    for (var i = 0; i < points.Length; ++i)
      result[i] = new global::System.Drawing.Point(
	points[i].GetX(),
	points[i].GetY());
    return result;
  }

  internal static global::System.Drawing.PointF[]
    ToPointFs(FloatPoint[] points)
  {
    var result = new global::System.Drawing.PointF[points.Length];
    for (var i = 0; i < points.Length; ++i)
      result[i] = new global::System.Drawing.PointF(
	points[i].GetX(),
	points[i].GetY());
    return result;
  }

  internal static global::System.Drawing.Point[]
    ToPointsFromList(System.Collections.Generic.List<GridPoint> points)
  {
    var result = new global::System.Drawing.Point[points.Count];
    for (var i = 0; i < points.Count; ++i)
      result[i] = new global::System.Drawing.Point(
	points[i].GetX(),
	points[i].GetY());
    return result;
  }

  internal static void CopyPointFsInto(
    global::System.Drawing.PointF[] source,
    FloatPoint[] target)
  {
    // The loop runs over target's length, so source needs at least that many points or indexing it
    // throws IndexOutOfRangeException; extra source points are ignored.
    for (var i = 0; i < target.Length; ++i)
    {
      target[i].SetX(source[i].X);
      target[i].SetY(source[i].Y);
    }
  }

  internal static global::System.Drawing.Rectangle ToRectangle(
    IntRectangle rect)
  {
    return new global::System.Drawing.Rectangle(
      rect.GetX(),
      rect.GetY(),
      rect.GetWidth(),
      rect.GetHeight());
  }

  internal static global::System.Drawing.RectangleF ToRectangleF(
    FloatRectangle rect)
  {
    return new global::System.Drawing.RectangleF(
      rect.GetX(),
      rect.GetY(),
      rect.GetWidth(),
      rect.GetHeight());
  }

  internal static IntRectangle FromRectangle(
    global::System.Drawing.Rectangle rect)
  {
    return new IntRectangle(rect.X, rect.Y, rect.Width, rect.Height);
  }

  internal static FloatRectangle FromRectangleF(
    global::System.Drawing.RectangleF rect)
  {
    return new FloatRectangle(rect.X, rect.Y, rect.Width, rect.Height);
  }

  internal static global::System.Drawing.Size ToSize(
    IntPoint size)
  {
    // X() supplies the width and Y() the height.
    return new global::System.Drawing.Size(
      size.X(),
      size.Y());
  }

  internal static DoublePoint FromSizeF(
    global::System.Drawing.SizeF size)
  {
    return new DoublePoint(size.Width, size.Height);
  }

  internal static global::System.Drawing.Drawing2D.SmoothingMode
    ToSmoothingMode(ViewState state)
  {
    // Only Visible turns on anti-aliasing; Hidden and every other value draw without smoothing.
    switch (state)
    {
      case ViewState.Visible:
	break;
      default:
	return global::System.Drawing.Drawing2D.SmoothingMode.None;
      case ViewState.Hidden:
	return global::System.Drawing.Drawing2D.SmoothingMode.None;
    }
    return global::System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
  }

  internal static void ToDashStyle(
    global::SpreadsheetGear.Shapes.LineDashStyle lineDashStyle,
    out global::System.Drawing.Drawing2D.DashStyle dashStyle,
    out float[] dashArray)
  {
    // A null array from GetDashPattern means a solid line; any non-null array selects Custom, and
    // CreatePen uses it as the dash pattern.
    dashArray = ColorPalette.GetDashPattern(lineDashStyle);
    dashStyle = (dashArray != null
      ? global::System.Drawing.Drawing2D.DashStyle.Custom
      : global::System.Drawing.Drawing2D.DashStyle.Solid);
  }

  internal static global::System.Drawing.Drawing2D.HatchStyle
    ToHatchStyle(global::SpreadsheetGear.Pattern pattern)
  {
    global::System.Drawing.Drawing2D.HatchStyle result;
    // Values without a case, Gray75 among them, map to Percent25, the same as Gray25.
    switch (pattern)
    {
      case global::SpreadsheetGear.Pattern.Automatic:
	result
	  = global::System.Drawing.Drawing2D.HatchStyle.Percent75;
	break;
      case global::SpreadsheetGear.Pattern.Gray50:
	result
	  = global::System.Drawing.Drawing2D.HatchStyle.Percent50;
	break;
      default:
	result
	  = global::System.Drawing.Drawing2D.HatchStyle.Percent25;
	break;
      case global::SpreadsheetGear.Pattern.Gray25:
	result
	  = global::System.Drawing.Drawing2D.HatchStyle.Percent25;
	break;
      case global::SpreadsheetGear.Pattern.Horizontal:
	result
	  = global::System.Drawing.Drawing2D.HatchStyle.DarkHorizontal;
	break;
      case global::SpreadsheetGear.Pattern.Vertical:
	result
	  = global::System.Drawing.Drawing2D.HatchStyle.DarkVertical;
	break;
      case global::SpreadsheetGear.Pattern.Down:
	result = global::System.Drawing.Drawing2D.HatchStyle
	  .DarkDownwardDiagonal;
	break;
      case global::SpreadsheetGear.Pattern.Up:
	result
	  = global::System.Drawing.Drawing2D.HatchStyle.DarkUpwardDiagonal;
	break;
      case global::SpreadsheetGear.Pattern.Checker:
	result
	  = global::System.Drawing.Drawing2D.HatchStyle.SmallCheckerBoard;
	break;
      case global::SpreadsheetGear.Pattern.SemiGray75:
	result = global::System.Drawing.Drawing2D.HatchStyle.Trellis;
	break;
      case global::SpreadsheetGear.Pattern.LightHorizontal:
	result
	  = global::System.Drawing.Drawing2D.HatchStyle.LightHorizontal;
	break;
      case global::SpreadsheetGear.Pattern.LightVertical:
	result
	  = global::System.Drawing.Drawing2D.HatchStyle.LightVertical;
	break;
      case global::SpreadsheetGear.Pattern.LightDown:
	result = global::System.Drawing.Drawing2D.HatchStyle
	  .LightDownwardDiagonal;
	break;
      case global::SpreadsheetGear.Pattern.LightUp:
	result = global::System.Drawing.Drawing2D.HatchStyle
	  .LightUpwardDiagonal;
	break;
      case global::SpreadsheetGear.Pattern.Grid:
	result
	  = global::System.Drawing.Drawing2D.HatchStyle.SmallGrid;
	break;
      case global::SpreadsheetGear.Pattern.CrissCross:
	result
	  = global::System.Drawing.Drawing2D.HatchStyle.OutlinedDiamond;
	break;
      case global::SpreadsheetGear.Pattern.Gray16:
	result
	  = global::System.Drawing.Drawing2D.HatchStyle.Percent20;
	break;
      case global::SpreadsheetGear.Pattern.Gray8:
	result
	  = global::System.Drawing.Drawing2D.HatchStyle.Percent10;
	break;
    }
    return result;
  }

  internal static global::System.Drawing.Drawing2D.HatchStyle
    ToHatchStyleFromCode(FillKind kind)
  {
    // Unlisted kinds reach the Percent25 return after the switch.
    switch (kind)
    {
      case FillKind.SmallCheckerBoard:
	return global::System.Drawing.Drawing2D.HatchStyle.SmallCheckerBoard;
      case FillKind.Percent10:
	return global::System.Drawing.Drawing2D.HatchStyle.Percent10;
      case FillKind.Percent20:
	return global::System.Drawing.Drawing2D.HatchStyle.Percent20;
      case FillKind.Percent50:
	return global::System.Drawing.Drawing2D.HatchStyle.Percent50;
      case FillKind.Percent75:
	return global::System.Drawing.Drawing2D.HatchStyle.Percent75;
      case FillKind.LightHorizontal:
	return global::System.Drawing.Drawing2D.HatchStyle.LightHorizontal;
      case FillKind.LightVertical:
	return global::System.Drawing.Drawing2D.HatchStyle.LightVertical;
      case FillKind.DarkHorizontal:
	return global::System.Drawing.Drawing2D.HatchStyle.DarkHorizontal;
      case FillKind.DarkVertical:
	return global::System.Drawing.Drawing2D.HatchStyle.DarkVertical;
      case FillKind.NarrowHorizontal:
	return global::System.Drawing.Drawing2D.HatchStyle.NarrowHorizontal;
      case FillKind.NarrowVertical:
	return global::System.Drawing.Drawing2D.HatchStyle.NarrowVertical;
      case FillKind.LightDownwardDiagonal:
	return global::System.Drawing.Drawing2D.HatchStyle
	  .LightDownwardDiagonal;
      case FillKind.LightUpwardDiagonal:
	return global::System.Drawing.Drawing2D.HatchStyle
	  .LightUpwardDiagonal;
      case FillKind.DarkDownwardDiagonal:
	return global::System.Drawing.Drawing2D.HatchStyle
	  .DarkDownwardDiagonal;
      case FillKind.DarkUpwardDiagonal:
	return global::System.Drawing.Drawing2D.HatchStyle
	  .DarkUpwardDiagonal;
      case FillKind.SmallGrid:
	return global::System.Drawing.Drawing2D.HatchStyle.SmallGrid;
      case FillKind.OutlinedDiamond:
	return global::System.Drawing.Drawing2D.HatchStyle
	  .OutlinedDiamond;
      case FillKind.Trellis:
	return global::System.Drawing.Drawing2D.HatchStyle.Trellis;
    }
    return global::System.Drawing.Drawing2D.HatchStyle.Percent25;
  }

  internal static global::System.Drawing.Drawing2D.LineCap
    ToLineCap(LineCap2 cap)
  {
    global::System.Drawing.Drawing2D.LineCap result;
    // Unknown caps default to Flat, the same as LineCap2.Flat.
    switch (cap)
    {
      case LineCap2.Round:
	result = global::System.Drawing.Drawing2D.LineCap.Round;
	break;
      case LineCap2.Square:
	result = global::System.Drawing.Drawing2D.LineCap.Square;
	break;
      default:
	result = global::System.Drawing.Drawing2D.LineCap.Flat;
	break;
      case LineCap2.Flat:
	result = global::System.Drawing.Drawing2D.LineCap.Flat;
	break;
    }
    return result;
  }

  internal static global::System.Drawing.Drawing2D.LineJoin
    ToLineJoin(LineJoin2 join)
  {
    global::System.Drawing.Drawing2D.LineJoin result;
    // Unknown joins default to Bevel.
    switch (join)
    {
      case LineJoin2.Miter:
	result = global::System.Drawing.Drawing2D.LineJoin.Miter;
	break;
      case LineJoin2.Bevel:
	result = global::System.Drawing.Drawing2D.LineJoin.Bevel;
	break;
      default:
	result = global::System.Drawing.Drawing2D.LineJoin.Bevel;
	break;
      case LineJoin2.Round:
	result = global::System.Drawing.Drawing2D.LineJoin.Round;
	break;
    }
    return result;
  }

  internal static bool IsBlackWindowColor()
  {
    // True only when the system window color has zero red, green and blue; alpha is not checked.
    if (global::System.Drawing.SystemColors.Window.R == 0)
    {
      if (global::System.Drawing.SystemColors.Window.G == 0)
      {
	return global::System.Drawing.SystemColors.Window.B == 0;
      }
    }
    return false;
  }

  internal static void ApplyTransform(
    global::System.Drawing.Drawing2D.GraphicsPath path,
    global::System.Drawing.Rectangle bounds,
    float rotation,
    bool flipHorizontal,
    bool flipVertical)
  {
    global::System.Drawing.Drawing2D.Matrix matrix = new global::System.Drawing.Drawing2D.Matrix();
    // The using block disposes the matrix once the path is transformed; the temporary flip
    // matrices are disposed in their own finally blocks.
    using (matrix)
    {
      // Multiplying by 100 and dividing by 200 halves each value, so the scale is half the width
      // and height and the offset is the rectangle's center, mapping the -1..1 square onto the
      // bounds. For bounds (10, 20, 100, 50), the scale is (50, 25) and the center (60, 45), so
      // (-1, -1) lands on (10, 20) and (1, 1) on (110, 70).
      var width
	= bounds.Width * 100f / 200f;
      var height
	= bounds.Height * 100f / 200f;
      var horizontalOffset
	= (bounds.X + bounds.Right) * 100f / 200f;
      var verticalOffset
	= (bounds.Y + bounds.Bottom) * 100f / 200f;
      matrix.Scale(
	width,
	height,
	global::System.Drawing.Drawing2D.MatrixOrder.Append);
      // Every step uses Append, so the order is scale, horizontal flip, vertical flip, rotation,
      // then translation. The flips and rotation therefore act around the shape's center before it
      // moves into place; the (-1, 1) matrix negates x.
      if (flipHorizontal)
      {
	global::System.Drawing.Drawing2D.Matrix matrix2
	  = new global::System.Drawing.Drawing2D.Matrix(-1f, 0f, 0f, 1f, 0f, 0f);
	try
	{
	  matrix.Multiply(
	    matrix2,
	    global::System.Drawing.Drawing2D.MatrixOrder.Append);
	}
	finally
	{
	  if (matrix2 != null)
	  {
	    matrix2.Dispose();
	  }
	}
      }
      if (flipVertical)
      {
	global::System.Drawing.Drawing2D.Matrix matrix3
	  = new global::System.Drawing.Drawing2D.Matrix(1f, 0f, 0f, -1f, 0f, 0f);
	try
	{
	  matrix.Multiply(
	    matrix3,
	    global::System.Drawing.Drawing2D.MatrixOrder.Append);
	}
	finally
	{
	  if (matrix3 != null)
	  {
	    matrix3.Dispose();
	  }
	}
      }
      // The rotation angle is in degrees.
      matrix.Rotate(
	rotation,
	global::System.Drawing.Drawing2D.MatrixOrder.Append);
      matrix.Translate(
	horizontalOffset,
	verticalOffset,
	global::System.Drawing.Drawing2D.MatrixOrder.Append);
      // The path is changed in place; nothing is returned.
      path.Transform(matrix);
    }
  }
}
