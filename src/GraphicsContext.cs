using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Windows.Forms;

/// <summary>
/// The render context over a System.Drawing.Graphics: the view, printing and images draw through
/// it. Drawing is immediate, so the members that manage retained elements (attach, lock, remove)
/// have nothing to keep. Fills are ShapeRendererBase brushes and lines are PenStroke pens, both
/// cached in a RenderResourceCache for the life of the context.
/// </summary>
internal class GraphicsContext : RenderContext
{
	private Graphics graphics;

	private RenderResourceCache resources;

	private CellTextRenderer textRenderer;

	private readonly Stack<Region> clips = new Stack<Region>();

	private readonly Stack<Matrix> transforms = new Stack<Matrix>();

	private readonly Dictionary<Brush, BorderStyle2> themeFills = new Dictionary<Brush, BorderStyle2>();

	private bool isPrinting;

	private bool drawsToWindow;

	private bool chartMode;

	private bool initialized;

	private WorkbookView workbookView;

	private Brush backBrush;

	private Brush selectionBrush;

	private Brush faceBrush;

	private Brush borderBrush;

	private Brush shadowBrush;

	private Brush selectionTextBrush;

	private Brush selectionFillBrush;

	private Brush textFillBrush;

	private Brush hoverBackBrush;

	private Brush hoverBrush;

	private Brush grayBrush;

	private Brush pressedBackBrush;

	private Brush pressedBrush;

	private Brush pressedTextBrush;

	private Brush windowBrush;

	private Brush windowTextBrush;

	internal GraphicsContext()
	{
		resources = new RenderResourceCache(this);
		textRenderer = new CellTextRenderer(this);
	}

	/// <summary>
	/// Binds the context to a Graphics and its metrics. printing marks device output (printer or
	/// image): system colours become black and white and line widths follow the resolution;
	/// monochrome draws black on white; toWindow marks drawing straight onto the window.
	/// </summary>
	internal void Initialize(Graphics graphics, ViewMetrics metrics, bool printing, bool monochrome, bool toWindow)
	{
		this.graphics = graphics;
		isPrinting = printing;
		drawsToWindow = toWindow;
		SetMetrics(metrics, printing, monochrome);
		SetSize(graphics.DpiX, graphics.DpiY);
		ApplyTextQuality();
	}

	internal Graphics GetGraphics()
	{
		return graphics;
	}

	/// <summary>
	/// Draws into another Graphics with the same metrics and brushes.
	/// </summary>
	internal void SetGraphics(Graphics value)
	{
		graphics = value;
		if (value != null)
		{
			ApplyTextQuality();
		}
	}

	internal GdiRenderer GetRenderer()
	{
		return (GdiRenderer)Metrics();
	}

	internal void SetWorkbookView(WorkbookView view)
	{
		workbookView = view;
	}

	internal WorkbookView GetWorkbookView()
	{
		return workbookView;
	}

	internal void SetInitialized(bool value)
	{
		initialized = value;
	}

	/// <summary>
	/// Charts are drawn with anti-aliased lines and text.
	/// </summary>
	internal void SetChartMode(bool value)
	{
		chartMode = value;
		if (graphics != null)
		{
			graphics.SmoothingMode = value ? SmoothingMode.AntiAlias : SmoothingMode.Default;
			ApplyTextQuality();
		}
	}

	internal void SetBackBrush(Brush brush)
	{
		backBrush = brush;
	}

	internal void SetSelectionBrush(Brush brush)
	{
		selectionBrush = brush;
	}

	internal void SetFaceBrush(Brush brush)
	{
		faceBrush = brush;
	}

	internal void SetBorderBrush(Brush brush)
	{
		borderBrush = brush;
	}

	internal void SetShadowBrush(Brush brush)
	{
		shadowBrush = brush;
	}

	internal void SetSelectionTextBrush(Brush brush)
	{
		selectionTextBrush = brush;
	}

	internal void SetSelectionFillBrush(Brush brush)
	{
		selectionFillBrush = brush;
	}

	internal void SetTextFillBrush(Brush brush)
	{
		textFillBrush = brush;
	}

	internal void SetHoverBackBrush(Brush brush)
	{
		hoverBackBrush = brush;
	}

	internal void SetHoverBrush(Brush brush)
	{
		hoverBrush = brush;
	}

	internal void SetGrayBrush(Brush brush)
	{
		grayBrush = brush;
	}

	internal void SetPressedBackBrush(Brush brush)
	{
		pressedBackBrush = brush;
	}

	internal void SetPressedBrush(Brush brush)
	{
		pressedBrush = brush;
	}

	internal void SetPressedTextBrush(Brush brush)
	{
		pressedTextBrush = brush;
	}

	internal void SetWindowBrush(Brush brush)
	{
		windowBrush = brush;
	}

	internal void SetWindowTextBrush(Brush brush)
	{
		windowTextBrush = brush;
	}

	private void ApplyTextQuality()
	{
		if (drawsToWindow && !chartMode)
		{
			graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
		}
		else
		{
			graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
		}
	}

	#region Resources

	internal StringFormat GetStringFormat(StringAlignment alignment, StringAlignment lineAlignment, StringFormatFlags flags, StringTrimming trimming)
	{
		return resources.GetStringFormat(alignment, lineAlignment, flags, trimming);
	}

	/// <summary>
	/// The element's font (that of its first run) at the zoom of the output (RenderOrder holds the
	/// zoom percent).
	/// </summary>
	internal TextMetrics GetTextMetrics(ShapeElement element)
	{
		return GetTextMetrics(element.get_Style());
	}

	/// <summary>
	/// The font of one run of an element's text at the zoom of the output.
	/// </summary>
	internal TextMetrics GetTextMetrics(CellStyle run)
	{
		return resources.GetFont(run.FontName, run.FontSize * RenderOrder() / 100f, run.Style);
	}

	/// <summary>
	/// The brush for a text colour.
	/// </summary>
	internal BorderStyle2 GetFillStyle(SpreadsheetGear.Color color)
	{
		return CreateSolidFill(color);
	}

	/// <summary>
	/// The default text brushes of buttons and comments; other kinds are the view's fills.
	/// </summary>
	internal BorderStyle2 GetSystemFillStyle(BorderKind kind)
	{
		switch (kind)
		{
			case BorderKind.ControlFill:
				return CreateSolidFill(SpreadsheetGear.Drawing.Color.GetSpreadsheetGearColor(System.Drawing.SystemColors.ControlText));
			case BorderKind.NoteFill:
				return CreateSolidFill(SpreadsheetGear.Drawing.Color.GetSpreadsheetGearColor(System.Drawing.SystemColors.InfoText));
			default:
				return GetFillForKind(kind);
		}
	}

	private System.Drawing.Color ToDrawingColor(SpreadsheetGear.Color color, bool foreground)
	{
		return SpreadsheetGear.Drawing.Color.GetDrawingColor(MapColor(color, foreground));
	}

	private BorderStyle2 FromBrush(Brush brush)
	{
		if (brush == null)
		{
			return null;
		}
		SolidBrush solid = brush as SolidBrush;
		if (solid != null)
		{
			return resources.GetSolidBrush(solid.Color);
		}
		// Other theme brushes belong to the theme, so each is wrapped once around a clone.
		BorderStyle2 fill;
		if (!themeFills.TryGetValue(brush, out fill))
		{
			fill = new BrushFill((Brush)brush.Clone());
			themeFills.Add(brush, fill);
		}
		return fill;
	}

	private LineStyle2 PenFromBrush(Brush brush, LineDashStyle dashStyle)
	{
		if (brush == null)
		{
			return null;
		}
		SolidBrush solid = brush as SolidBrush;
		System.Drawing.Color color = (solid != null) ? solid.Color : System.Drawing.Color.Black;
		return new PenStroke(resources.GetPen(color, 1f, LineCap.Flat, LineJoin.Miter, dashStyle));
	}

	/// <summary>
	/// The view's fills come from the theme brushes when a view set them; otherwise the defaults
	/// apply.
	/// </summary>
	internal override BorderStyle2 GetFillForKind(BorderKind kind)
	{
		if (!initialized)
		{
			return base.GetFillForKind(kind);
		}
		switch (kind)
		{
			case BorderKind.const_3:
			case BorderKind.const_11:
			case BorderKind.Tab:
				return FromBrush(faceBrush);
			case BorderKind.const_4:
			case BorderKind.const_12:
				return FromBrush(shadowBrush);
			case BorderKind.const_8:
			case BorderKind.Shaded:
				return FromBrush(selectionFillBrush);
			case BorderKind.const_9:
			case BorderKind.const_10:
				return FromBrush(textFillBrush);
			case BorderKind.const_13:
			case BorderKind.ChartBackground:
				return FromBrush(grayBrush);
			case BorderKind.Background:
			case BorderKind.TabBarBackground:
				return FromBrush(backBrush);
			case BorderKind.Button:
				return FromBrush(borderBrush);
			case BorderKind.ActiveTab:
			case BorderKind.Alert:
			case BorderKind.GridLine:
				return FromBrush(windowBrush);
			default:
				return base.GetFillForKind(kind);
		}
	}

	internal override LineStyle2 GetLineForKind(FillMode2 mode)
	{
		if (!initialized)
		{
			return base.GetLineForKind(mode);
		}
		switch (mode)
		{
			case FillMode2.const_1:
			case FillMode2.const_2:
			case FillMode2.Frame:
			case FillMode2.TabOutline:
				return PenFromBrush(borderBrush, LineDashStyle.Solid);
			case FillMode2.const_4:
			case FillMode2.Connector:
				return PenFromBrush(textFillBrush, LineDashStyle.Solid);
			case FillMode2.Dashed:
				return PenFromBrush(windowTextBrush, LineDashStyle.Dash);
			case FillMode2.Dotted:
				return PenFromBrush(windowTextBrush, LineDashStyle.SquareDot);
			case FillMode2.Solid:
			case FillMode2.ActiveTabOutline:
				return PenFromBrush(windowTextBrush, LineDashStyle.Solid);
			default:
				return base.GetLineForKind(mode);
		}
	}

	#endregion

	#region Clip and transform

	internal void PushClip(IntRectangle bounds)
	{
		clips.Push(graphics.Clip);
		graphics.IntersectClip(ShapeGeometry.ToRectangle(bounds));
	}

	internal void PopClip()
	{
		using (Region region = clips.Pop())
		{
			graphics.Clip = region;
		}
	}

	internal void PushTransform(ShapeRenderer transform)
	{
		transforms.Push(graphics.Transform);
		graphics.MultiplyTransform(ShapeGeometry.CastToShadow(transform).Matrix());
	}

	internal void PopTransform()
	{
		using (Matrix matrix = transforms.Pop())
		{
			graphics.Transform = matrix;
		}
	}

	/// <summary>
	/// Limits drawing to the bounds until ClearRects.
	/// </summary>
	internal override void AddRect(IntRectangle bounds)
	{
		PushClip(bounds);
	}

	/// <summary>
	/// Limits drawing to the union of the rectangles until ClearRects.
	/// </summary>
	internal override void AddRects(List<IntRectangle> rectangles)
	{
		clips.Push(graphics.Clip);
		using (Region region = new Region(Rectangle.Empty))
		{
			foreach (IntRectangle rectangle in rectangles)
			{
				region.Union(ShapeGeometry.ToRectangle(rectangle));
			}
			graphics.IntersectClip(region);
		}
	}

	/// <summary>
	/// Limits drawing to the bounds until ClearRects (the shapes to their container's area, a
	/// selection to the cells).
	/// </summary>
	internal override void RemoveRect(IntRectangle bounds)
	{
		PushClip(bounds);
	}

	/// <summary>
	/// Undoes the last AddRect, AddRects or RemoveRect.
	/// </summary>
	internal override void ClearRects()
	{
		PopClip();
	}

	internal override bool ContainsRect(IntRectangle bounds)
	{
		return graphics.IsVisible(ShapeGeometry.ToRectangle(bounds));
	}

	/// <summary>
	/// Moves the origin by the offset; append applies it after the current transform.
	/// </summary>
	internal override void SetScale(float offsetX, float offsetY, bool append)
	{
		graphics.TranslateTransform(offsetX, offsetY, append ? MatrixOrder.Append : MatrixOrder.Prepend);
	}

	/// <summary>
	/// Places the origin at the point, dropping the current transform.
	/// </summary>
	internal override void SetOffset(int x, int y)
	{
		graphics.ResetTransform();
		graphics.TranslateTransform(x, y);
	}

	/// <summary>
	/// A renderer that rotates by the angle about the centre of the bounds.
	/// </summary>
	internal override ShapeRenderer CreateLayoutSession(double angle, FloatRectangle bounds)
	{
		return Metrics().GetLayout(angle, bounds);
	}

	/// <summary>
	/// The size of the box the angle turns the width and height into.
	/// </summary>
	internal override void ConvertPoint(float angle, ref double x, ref double y)
	{
		Metrics().TransformPoint(angle, ref x, ref y);
	}

	/// <summary>
	/// The longest line at the angle that fits into a box of the width and height.
	/// </summary>
	internal override double ScaleValue(float angle, double width, double height)
	{
		double radians = angle * Math.PI / 180.0;
		double cos = Math.Abs(Math.Cos(radians));
		double sin = Math.Abs(Math.Sin(radians));
		double result = double.MaxValue;
		if (cos > 1E-09)
		{
			result = width / cos;
		}
		if (sin > 1E-09)
		{
			result = Math.Min(result, height / sin);
		}
		return result;
	}

	protected override void OnStateChanged(ViewState state)
	{
		graphics.SmoothingMode = ShapeGeometry.ToSmoothingMode(state);
	}

	#endregion

	#region Elements

	/// <summary>
	/// Elements are painted as they are drawn, so attaching keeps nothing.
	/// </summary>
	internal override void BeginDraw(UIElement element)
	{
	}

	internal override void EndDraw(UIElement element)
	{
	}

	internal override void Lock(UIElement element)
	{
	}

	internal override void Unlock(UIElement element)
	{
	}

	internal override void SetTag(object tag)
	{
	}

	/// <summary>
	/// No element stays attached to a Graphics.
	/// </summary>
	internal override int GetCount()
	{
		return 0;
	}

	/// <summary>
	/// Every pass paints all of its elements; a printed one says so.
	/// </summary>
	internal override DrawStatus GetStatus(UIElement element)
	{
		if (isPrinting)
		{
			return DrawStatus.Printing;
		}
		return DrawStatus.Repaint;
	}

	/// <summary>
	/// Starts an object: its drawing begins with the smoothing of the current state.
	/// </summary>
	internal override void Begin()
	{
		graphics.SmoothingMode = chartMode ? SmoothingMode.AntiAlias : ShapeGeometry.ToSmoothingMode(CurrentState());
	}

	internal override void Commit()
	{
		graphics.Flush();
	}

	/// <summary>
	/// Paints one element with the fill and line: text elements through the text renderer,
	/// pictures, tab bar buttons, rectangles, lines and polylines directly.
	/// </summary>
	internal override void DrawShapeLayer(UIElement element, BorderStyle2 fill, LineStyle2 line)
	{
		ShapeElement text = element as ShapeElement;
		if (text != null)
		{
			textRenderer.DrawCell(text, fill, line);
			return;
		}
		PictureShape picture = element as PictureShape;
		if (picture != null)
		{
			IntRectangle bounds = picture.GetBounds();
			FillRectangle(fill, bounds);
			if (picture.HasHandle())
			{
				graphics.DrawImage(ShapeGeometry.CastToOutline(picture.Handle()).Image(), ShapeGeometry.ToRectangle(bounds));
			}
			StrokeRectangle(line, bounds);
			return;
		}
		SheetTabBar.NavigationButton button = element as SheetTabBar.NavigationButton;
		if (button != null)
		{
			FillPolygon(fill, button.GetTriangle());
			if (button.IsPrevious())
			{
				StrokeLine(line, button.GetGuide().GetX1(), button.GetGuide().GetY1(), button.GetGuide().GetX2(), button.GetGuide().GetY2());
			}
			return;
		}
		TabBarElement box = element as TabBarElement;
		if (box != null)
		{
			OutlineRectangle(fill, line, box.GetBounds());
			return;
		}
		CommentConnector connector = element as CommentConnector;
		if (connector != null)
		{
			if (line != null)
			{
				ShapeGeometry.CastToLineFormat(line).DrawArrow(this, connector.GetLine(), connector.GetArrowSize());
			}
			return;
		}
		BoundedElement segment = element as BoundedElement;
		if (segment != null)
		{
			StrokeLine(line, segment.GetLeft(), segment.GetTop(), segment.GetRight(), segment.GetBottom());
			return;
		}
		PolylineElement polyline = element as PolylineElement;
		if (polyline != null && polyline.GetPoints().Count > 1)
		{
			GridPoint[] points = polyline.GetPoints().ToArray();
			FillPolygon(fill, points);
			StrokePolygon(line, points);
		}
	}

	/// <summary>
	/// Lays out the text of the element.
	/// </summary>
	internal override void DrawObject(ShapeElement shape)
	{
		textRenderer.MeasureCell(shape);
	}

	/// <summary>
	/// Lays out the text of the element and gives its width (MeasureCell leaves the laid-out
	/// width in get_WidthLimit and the height in get_Width).
	/// </summary>
	internal override double MeasureObject(ShapeElement shape)
	{
		textRenderer.MeasureCell(shape);
		return shape.get_WidthLimit();
	}

	internal void FillBackground(BorderStyle2 fill, int left, int top, int width, int height)
	{
		FillIntRect(fill, left, top, width, height);
	}

	internal void DrawOutline(LineStyle2 line, int left, int top, int width, int height)
	{
		StrokeIntRect(line, left, top, width, height);
	}

	internal void DrawStringInRect(string text, Font font, BorderStyle2 fill, RectangleF bounds, StringFormat format)
	{
		if (fill != null)
		{
			ShapeGeometry.CastToFill(fill).DrawTextInRect(text, font, this, bounds, format);
		}
	}

	internal void DrawStringAt(string text, Font font, BorderStyle2 fill, float x, float y, StringFormat format)
	{
		if (fill != null)
		{
			ShapeGeometry.CastToFill(fill).DrawTextAt(text, font, this, x, y, format);
		}
	}

	#endregion

	#region Fills and lines

	internal override bool SupportsAlpha()
	{
		return true;
	}

	internal override BorderStyle2 CreateSolidFill(SpreadsheetGear.Color color)
	{
		return resources.GetSolidBrush(ToDrawingColor(color, false));
	}

	/// <summary>
	/// A half-transparent fill of the colour.
	/// </summary>
	internal override BorderStyle2 CreateTintedFill(SpreadsheetGear.Color color)
	{
		System.Drawing.Color drawing = ToDrawingColor(color, false);
		return resources.GetSolidBrush(System.Drawing.Color.FromArgb(drawing.A / 2, drawing));
	}

	/// <summary>
	/// A pattern of the two colours; a solid kind is the foreground alone.
	/// </summary>
	internal override BorderStyle2 CreatePatternFill(FillKind kind, SpreadsheetGear.Color foreground, SpreadsheetGear.Color background)
	{
		if (kind == FillKind.Solid)
		{
			return CreateSolidFill(foreground);
		}
		return resources.GetHatchBrush(ShapeGeometry.ToHatchStyleFromCode(kind), ToDrawingColor(foreground, true), ToDrawingColor(background, false));
	}

	internal override BorderStyle2 CreateGradientFill(FillKind kind, SpreadsheetGear.Color foreground, SpreadsheetGear.Color background)
	{
		return CreatePatternFill(kind, foreground, background);
	}

	internal override BorderStyle2 CreateFillFromRect(IFillFormat fill, IntRectangle bounds, bool isTarget, bool allowGradient, bool originRelative)
	{
		FloatRectangle rectangle = new FloatRectangle(bounds.GetX(), bounds.GetY(), bounds.GetWidth(), bounds.GetHeight());
		FloatRectangle? target = null;
		if (isTarget)
		{
			target = rectangle;
		}
		return CreateFill(fill, new ShapeReference.ReferenceState(rectangle, target, originRelative), allowGradient);
	}

	internal override BorderStyle2 CreateFillFromPolygon(IFillFormat fill, GridPoint[] points, bool isTarget)
	{
		return CreateFill(fill, new ShapeReference.ReferenceState(points, isTarget), true);
	}

	internal override BorderStyle2 CreateFillFromSurface(IFillFormat fill, DrawingSurface surface)
	{
		return CreateFill(fill, new ShapeReference.ReferenceState(surface, true, false), true);
	}

	internal override BorderStyle2 CreateFillFromRegion(IFillFormat fill, ShapeReference region)
	{
		return CreateFill(fill, new ShapeReference.ReferenceState(region), true);
	}

	/// <summary>
	/// The brush of a shape fill over the referenced area: none when the fill is hidden, a
	/// gradient brush laid over the area, or a solid or pattern brush of the fill colours.
	/// </summary>
	private BorderStyle2 CreateFill(IFillFormat fill, ShapeReference.ReferenceState reference, bool allowGradient)
	{
		if (fill == null || !fill.Visible)
		{
			return null;
		}
		System.Drawing.Color foreground = ToDrawingColor(ShapeHelpers2.GetFillForeColor(fill), false);
		switch (fill.Type)
		{
			case FillType.Gradient:
				{
					FillFormat format = fill as FillFormat;
					if (!allowGradient || format == null || IsMonochrome())
					{
						break;
					}
					bool relative = format.IsRotateWithShape();
					IStateHolder holder;
					switch (format.GetOrientation())
					{
						case FillFormat2.PathKind.Circle:
							holder = new PathGradientFill2.EllipseGradientFill(fill, relative, reference);
							break;
						case FillFormat2.PathKind.Rect:
							holder = new PathGradientFill3.RectanglePathGradientFill(fill, relative, reference);
							break;
						case FillFormat2.PathKind.Shape:
							holder = new ShapePathGradientFill.GeometryPathGradientFill(Metrics(), fill, relative, reference);
							break;
						default:
							holder = new LinearGradientFill.LinearGradientFillFactory(fill, relative, reference);
							break;
					}
					return resources.GetBrush(holder);
				}
			case FillType.Patterned:
				{
					System.Drawing.Color background = ToDrawingColor(ShapeHelpers2.GetFillBackColor(fill), false);
					return resources.GetHatchBrush(HatchStyle.Percent50, foreground, background);
				}
		}
		return resources.GetSolidBrush(foreground);
	}

	internal override LineStyle2 CreateLine(SpreadsheetGear.Color color)
	{
		return CreateLineWithWidth(color, 1f);
	}

	internal override LineStyle2 CreateLineWithWidth(SpreadsheetGear.Color color, float lineWidth)
	{
		return new PenStroke(resources.GetPen(ToDrawingColor(color, true), lineWidth, LineCap.Flat, LineJoin.Miter, LineDashStyle.Solid));
	}

	internal override LineStyle2 CreateLineFromFormat(ILineFormat line)
	{
		return CreateStyledLine(line, float.MaxValue, LineCap2.Flat, LineJoin2.Miter);
	}

	/// <summary>
	/// The pen of a shape line, no wider than maxWidth; none when the line is hidden.
	/// </summary>
	internal override LineStyle2 CreateStyledLine(ILineFormat line, float maxWidth, LineCap2 cap, LineJoin2 join)
	{
		if (line == null || !line.Visible)
		{
			return null;
		}
		System.Drawing.Color color = ToDrawingColor(ShapeHelpers2.GetColorWithTransparency(line.ForeColor, line.Transparency), true);
		float width = Math.Max(1f, Metrics().GetIndentFromPosition(line.Weight));
		width = Math.Min(width, maxWidth);
		return new PenStroke(resources.GetPen(color, width, ShapeGeometry.ToLineCap(cap), ShapeGeometry.ToLineJoin(join), line.DashStyle));
	}

	internal override DrawingSurface CreateSurface()
	{
		return Metrics().CreateCanvas();
	}

	#endregion

	#region Drawing

	private static Pen PenOf(LineStyle2 line)
	{
		return ShapeGeometry.GetPenFromLine(line);
	}

	internal override void DrawPolyline(LineStyle2 line, GridPoint[] points, int offset, int segments, float tension)
	{
		if (line != null)
		{
			graphics.DrawCurve(PenOf(line), ShapeGeometry.ToPoints(points), offset, segments, tension);
		}
	}

	/// <summary>
	/// Ellipse filling the bounds.
	/// </summary>
	internal override void FillRect(BorderStyle2 fill, IntRectangle bounds)
	{
		if (fill != null)
		{
			ShapeGeometry.CastToFill(fill).DrawRectangle(this, ShapeGeometry.ToRectangle(bounds));
		}
	}

	internal override void FillBox(BorderStyle2 fill, int x, int y, int boxWidth, int boxHeight)
	{
		if (fill != null)
		{
			ShapeGeometry.CastToFill(fill).DrawRectangleCoords(this, x, y, boxWidth, boxHeight);
		}
	}

	internal override void FillOutlineRect(BorderStyle2 fill, LineStyle2 line, IntRectangle bounds)
	{
		FillRect(fill, bounds);
		StrokeRect(line, bounds);
	}

	internal override void FillOutlineBox(BorderStyle2 fill, LineStyle2 line, int x, int y, int boxWidth, int boxHeight)
	{
		FillBox(fill, x, y, boxWidth, boxHeight);
		StrokeBox(line, x, y, boxWidth, boxHeight);
	}

	internal override void StrokeRect(LineStyle2 line, IntRectangle bounds)
	{
		if (line != null)
		{
			graphics.DrawEllipse(PenOf(line), ShapeGeometry.ToRectangle(bounds));
		}
	}

	internal override void StrokeBox(LineStyle2 line, int x, int y, int boxWidth, int boxHeight)
	{
		if (line != null)
		{
			graphics.DrawEllipse(PenOf(line), x, y, boxWidth, boxHeight);
		}
	}

	internal override void StrokeLine(LineStyle2 line, int x1, int y1, int x2, int y2)
	{
		if (line != null)
		{
			ShapeGeometry.CastToLineFormat(line).DrawLine3(this, x1, y1, x2, y2);
		}
	}

	internal override void StrokeShape(LineStyle2 line, Span span)
	{
		if (line != null)
		{
			ShapeGeometry.CastToLineFormat(line).DrawLine2(this, span);
		}
	}

	/// <summary>
	/// The open line through the points.
	/// </summary>
	internal override void StrokePolygon(LineStyle2 line, GridPoint[] points)
	{
		if (line != null && points.Length > 1)
		{
			graphics.DrawLines(PenOf(line), ShapeGeometry.ToPoints(points));
		}
	}

	/// <summary>
	/// The closed outline of the points.
	/// </summary>
	internal override void StrokePath(LineStyle2 line, GridPoint[] points)
	{
		if (line != null && points.Length > 1)
		{
			graphics.DrawPolygon(PenOf(line), ShapeGeometry.ToPoints(points));
		}
	}

	internal override void FillPolygon(BorderStyle2 fill, GridPoint[] points)
	{
		if (fill != null && points.Length > 2)
		{
			ShapeGeometry.CastToFill(fill).DrawPolygon(this, ShapeGeometry.ToPoints(points));
		}
	}

	internal override void OutlinePolygon(BorderStyle2 fill, LineStyle2 line, GridPoint[] points)
	{
		FillPolygon(fill, points);
		StrokePath(line, points);
	}

	internal override void FillSurface(BorderStyle2 fill, DrawingSurface surface)
	{
		if (fill != null && surface != null)
		{
			ShapeGeometry.CastToFill(fill).DrawPath(this, ShapeGeometry.GetPath(surface));
		}
	}

	internal override void StrokeSurface(LineStyle2 line, DrawingSurface surface)
	{
		if (line != null && surface != null)
		{
			ShapeGeometry.CastToLineFormat(line).DrawPath2(this, ShapeGeometry.GetPath(surface));
		}
	}

	internal override void OutlineSurface(BorderStyle2 fill, LineStyle2 line, DrawingSurface surface)
	{
		FillSurface(fill, surface);
		StrokeSurface(line, surface);
	}

	internal override void FillRectangle(BorderStyle2 fill, IntRectangle bounds)
	{
		if (fill != null)
		{
			ShapeGeometry.CastToFill(fill).FillRectangle2(this, ShapeGeometry.ToRectangle(bounds));
		}
	}

	internal override void FillIntRect(BorderStyle2 fill, int x, int y, int boxWidth, int boxHeight)
	{
		if (fill != null)
		{
			ShapeGeometry.CastToFill(fill).FillEllipse2(this, x, y, boxWidth, boxHeight);
		}
	}

	internal override void OutlineRectangle(BorderStyle2 fill, LineStyle2 line, IntRectangle bounds)
	{
		FillRectangle(fill, bounds);
		StrokeRectangle(line, bounds);
	}

	internal override void OutlineIntRect(BorderStyle2 fill, LineStyle2 line, int x, int y, int boxWidth, int boxHeight)
	{
		FillIntRect(fill, x, y, boxWidth, boxHeight);
		StrokeIntRect(line, x, y, boxWidth, boxHeight);
	}

	internal override void StrokeRectangle(LineStyle2 line, IntRectangle bounds)
	{
		if (line != null)
		{
			ShapeGeometry.CastToLineFormat(line).DrawRectangle3(this, ShapeGeometry.ToRectangle(bounds));
		}
	}

	internal override void StrokeIntRect(LineStyle2 line, int x, int y, int boxWidth, int boxHeight)
	{
		if (line != null)
		{
			ShapeGeometry.CastToLineFormat(line).DrawRectangle2(this, x, y, boxWidth, boxHeight);
		}
	}

	#endregion

	public override void Dispose()
	{
		while (clips.Count > 0)
		{
			clips.Pop().Dispose();
		}
		while (transforms.Count > 0)
		{
			transforms.Pop().Dispose();
		}
		foreach (BorderStyle2 fill in themeFills.Values)
		{
			fill.Dispose();
		}
		themeFills.Clear();
		if (resources != null)
		{
			resources.Dispose();
			resources = null;
		}
		textRenderer = null;
		base.Dispose();
	}
}
