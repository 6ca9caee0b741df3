/*
 * Draws and hit-tests the auto-shape, line, picture, comment and text-box shapes that
 * ShapeContainer.AddShape creates it for. Bind records the shape and creates a picture handle for
 * pictures. ApplyFlags with the Ruler flag rebuilds the nested comment box for comments and text
 * boxes, and SetBounds2 keeps the picture and the comment box sized to the local bounds. Paint
 * builds a region through the view metrics and falls back to the picture or comment box when that
 * region is empty. The fill flag and line width cached while painting feed later HitTest calls,
 * and comments draw a connector to the owner's anchor point through PaintOverlay.
 */
using System;
internal class AutoShapeRenderer : ShapeBase
{
	/// <summary>
	/// Set only by Bind for Picture shapes; SetBounds2 resizes it, and Release frees its handle and
	/// clears the field.
	/// </summary>
	private PictureShape picture;

	/// <summary>
	/// Created lazily by UpdateCommentShape for Comment and TextBox shapes; whether it exists is
	/// what HasCommentBox reports.
	/// </summary>
	private AutoShapeRenderer.CommentShape commentShape;

	/// <summary>
	/// Created on the first connector draw and reused after that.
	/// </summary>
	private CommentConnector connector;

	/// <summary>
	/// Supplied through SetOwner; while it is null no connector is drawn.
	/// </summary>
	private IProvider owner;

	internal AutoShapeRenderer(ShapeBase.ShapeContainer container) : base(container)
	{
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override bool HasCommentBox()
	{
		return this.commentShape != null;
	}

	internal override void Release()
	{
		if (this.picture != null)
		{
			// The handle is released before the field is cleared, so a second Release finds null
			// and does nothing.
			this.picture.ReleaseHandle();
			this.picture = null;
		}
		this.commentShape = null;
	}

	/// <summary>
	/// Tests a point in container coordinates, first against inflated bounds and then against the
	/// shape region. The line width and fill flag come from the last paint, so before any paint the
	/// width is 0, which gives an inflation of 5 and a stroke tolerance of 10.
	/// </summary>
	internal override bool HitTest(int x, int y)
	{
		int minTolerance = 5;
		int lineWidth = this.GetZOrder();
		// A 14-unit line gives max(5, 7) = 7 units of slack around the bounds, while thin lines
		// keep the minimum of 5.
		int inflate = Math.Max(5, lineWidth / 2);
		IntRectangle bounds = this.GetBounds();
		bounds.Inflate(inflate, inflate);
		bool hit;
		if (hit = bounds.Contains(x, y))
		{
			ViewMetrics metrics = this.GetSheetLayer();
			// Non-local bounds are requested because x and y are in container space, not relative
			// to the shape's top-left corner.
			using (ShapeReference reference = (!this.IsArcShape()) ? this.CreateShapeReference(metrics, false) : this.CreateArcReference(metrics, this.IsFillVisible(), false))
			{
				if (!reference.GetIsEmpty())
				{
					// A filled shape counts as hit anywhere inside its region; when the fill is
					// hidden or the point misses it, only the stroke is tested.
					if (!this.IsFillVisible() || !(hit = reference.GetTarget().HitTest(x, y)))
					{
						// The tolerance is at least 10, so a 14-unit line gives 14 and a 3-unit
						// line gives 10.
						int tolerance = Math.Max(lineWidth, minTolerance * 2);
						hit = reference.GetTarget().IsVisible2(x, y, tolerance);
					}
				}
			}
		}
		return hit;
	}

	/// <summary>
	/// After the base records the shape and its type, a picture gets a handle built from its
	/// picture format through GetSheetLayer, which falls back to the worksheet viewport when no
	/// rebuild context is active.
	/// </summary>
	internal override void Bind(SpreadsheetGear.Shapes.IShape shape)
	{
		base.Bind(shape);
		SpreadsheetGear.Shapes.ShapeType shapeType = this.GetShapeType();

		if (shapeType == SpreadsheetGear.Shapes.ShapeType.Picture)
		{
			SpreadsheetGear.Shapes.IPictureFormat pictureFormat = shape.PictureFormat;
			this.picture = new PictureShape();
			this.picture.SetHandle(this.GetSheetLayer().CreatePictureHandle(pictureFormat));
		}
	}

	internal override void ApplyFlags(RenderContext context, ViewFlags flags)
	{
		base.ApplyFlags(context, flags);
		// Only the Ruler flag rebuilds the comment box; other flags leave it unchanged.
		if ((flags & ViewFlags.Ruler) != 0)
		{
			SpreadsheetGear.Shapes.ShapeType shapeType = this.GetShapeType();
			if (shapeType == SpreadsheetGear.Shapes.ShapeType.Comment || shapeType == SpreadsheetGear.Shapes.ShapeType.TextBox)
			{
				this.UpdateCommentShape(context);
			}
		}
	}

	/// <summary>
	/// Runs with the context translated to the shape's top-left corner, so every region here is
	/// built from local bounds.
	/// </summary>
	internal override void Paint(RenderContext context)
	{
		// An arc is filled and stroked from two separately built regions, one requested with fill
		// and one without.
		if (this.IsArcShape())
		{
			context.Begin();
			using (ShapeReference fillReference = this.CreateArcReference(context.Metrics(), true, true))
			{
				context.FillSurface(this.CreateFillOutputFor(context, fillReference), fillReference.GetTarget());
			}
			using (ShapeReference lineReference = this.CreateArcReference(context.Metrics(), false, true))
			{
				context.StrokeSurface(this.CreateLineOutput(context), lineReference.GetTarget());
				return;
			}
		}
		using (ShapeReference reference = this.CreateShapeReference(context.Metrics(), true))
		{
			// When the region is empty, pictures and comment boxes paint themselves, and any other
			// type paints nothing.
			if (reference.GetIsEmpty())
			{
				SpreadsheetGear.Shapes.ShapeType shapeType = this.GetShapeType();
				if (shapeType != SpreadsheetGear.Shapes.ShapeType.Picture)
				{
					if (shapeType == SpreadsheetGear.Shapes.ShapeType.Comment || shapeType == SpreadsheetGear.Shapes.ShapeType.TextBox)
					{
						// A comment or text box whose box was never built by the Ruler flag draws
						// nothing.
						if (this.commentShape != null)
						{
							this.commentShape.PaintWith(context, this.CreateFillOutput(context), this.CreateLineOutput(context));
							return;
						}
						return;
					}
				}
				else
				{
					this.picture.PaintWith(context, this.CreateFillOutput(context), this.CreateLineOutput(context));
					return;
				}
			}
			else
			{
				context.Begin();
				// CreateFillOutputFor also refreshes the cached fill flag, and CreateLineOutput
				// the cached line width, that HitTest relies on.
				BorderStyle2 fillCache = this.CreateFillOutputFor(context, reference);
				LineStyle2 lineCache = this.CreateLineOutput(context);
				context.OutlineSurface(fillCache, lineCache, reference.GetTarget());
			}
		}
	}

	protected override void PaintOverlay(RenderContext context)
	{
		SpreadsheetGear.Shapes.ShapeType shapeType = this.GetShapeType();
		// Only comments get a connector, even though text boxes also use the comment box.
		if (shapeType == SpreadsheetGear.Shapes.ShapeType.Comment)
		{
			this.DrawCommentConnector(context);
		}
	}

	internal override void SetBounds2(IntRectangle bounds)
	{
		base.SetBounds2(bounds);
		if (this.picture != null)
		{
			this.picture.AssignBounds(this.GetLocalBounds());
		}
		// The comment box is laid out again on every bounds change, so its widths follow resizes.
		this.LayoutCommentShape();
	}

	internal override void SetOwner(IProvider owner)
	{
		this.owner = owner;
	}

	/// <summary>
	/// Rebuilds the comment box state from scratch. It resets the box, loads text, alignment and
	/// rotation when the shape has text, then sets the display flags and lays the box out.
	/// </summary>
	private void UpdateCommentShape(RenderContext context)
	{
		if (this.commentShape == null)
		{
			this.commentShape = new AutoShapeRenderer.CommentShape(this);
		}
		this.commentShape.Reset();

        SpreadsheetGear.Shapes.ITextFrame textFrame = this.GetTextFrame();
		if (textFrame != null)
		{
			this.commentShape.LoadTextFrame(textFrame);
			this.commentShape.set_HorizontalAlign(textFrame.HorizontalAlignment);
			this.commentShape.set_VerticalAlign(textFrame.VerticalAlignment);
			this.commentShape.set_Rotation(ShapeHelpers2.ToRotationAngle(textFrame.Orientation));
		}
		// Only text boxes enable the box, because CommentShape reports Comment for comments and
		// TextBox for every other type.
		this.commentShape.set_IsEnabled(this.commentShape.GetElementKind() == ElementKind.TextBox);
		this.commentShape.set_IsShadowed(true);
		// A rotated box is both grouped and outlined, and only outlined boxes receive width values
		// in LayoutCommentShape.
		bool grouped = !this.commentShape.get_IsUnrotated();
		this.commentShape.set_IsGrouped(grouped);
		this.commentShape.set_IsOutlined(grouped);
		this.LayoutCommentShape();
	}

	/// <summary>
	/// Does nothing until the comment box exists. For outlined boxes, the limit and width depend on
	/// rotation: for a 200 by 80 shape, a quarter turn gives a limit of 80 and a width of 200, any
	/// other rotation gives 80 for both, and no rotation gives a limit of 200 and a width of 80.
	/// </summary>
	private void LayoutCommentShape()
	{
		if (this.commentShape != null)
		{
			this.commentShape.ResetBounds();
			this.commentShape.AssignBounds(this.GetLocalBounds());
			if (this.commentShape.get_IsOutlined())
			{
				float widthLimit;
				float width;
				if (this.commentShape.get_IsRotated())
				{
					if (this.commentShape.get_IsQuarterTurn())
					{
						widthLimit = this.GetHeight();
						width = this.GetWidth();
					}
					else
					{
						float side = Math.Min(this.GetWidth(), this.GetHeight());
						widthLimit = (width = side);
					}
				}
				else
				{
					widthLimit = this.GetWidth();
					width = this.GetHeight();
				}
				this.commentShape.set_WidthLimit(widthLimit);
				this.commentShape.set_Width(width);
			}
		}
	}

	/// <summary>
	/// Arc drawing applies only to AutoShape shapes whose auto-shape type ShapeHelpers2.IsArc
	/// accepts.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	private bool IsArcShape()
	{
		return this.GetShapeType() == SpreadsheetGear.Shapes.ShapeType.AutoShape && ShapeHelpers2.IsArc(this.GetShape().AutoShapeType);
	}

	/// <summary>
	/// filled chooses the closed arc form used for fill and hit testing, and local chooses
	/// origin-based bounds for painting over container bounds for hit testing.
	/// </summary>
	private ShapeReference CreateArcReference(ViewMetrics metrics, bool filled, bool local)
	{
		DrawingSurface surface = metrics.CreateFilledAutoShape(this.GetShape().AutoShapeType, filled);
		IntRectangle bounds = local ? this.GetLocalBounds() : this.GetBounds();

        metrics.DrawFrame(surface, bounds, this.GetRotation(), this.IsFlippedHorizontally(), this.IsVerticallyFlipped());

        return metrics.CreateRegion(surface, true, true);
	}

	/// <summary>
	/// Lines get only an outline surface and most auto shapes share one surface for outline and
	/// fill. Right triangles get a separate canvas with the outline's bounds, the listed arrow
	/// types get no fill surface, and every other shape type leaves both surfaces null.
	/// </summary>
	private ShapeReference CreateShapeReference(ViewMetrics metrics, bool local)
	{
		DrawingSurface outlineSurface = null;
		DrawingSurface fillSurface = null;

		SpreadsheetGear.Shapes.ShapeType shapeType = this.GetShapeType();

		switch (shapeType)
		{
		case SpreadsheetGear.Shapes.ShapeType.Line:
			outlineSurface = metrics.CreateShape(this.GetShapeType());
			break;
		case SpreadsheetGear.Shapes.ShapeType.AutoShape:
        {
            SpreadsheetGear.Shapes.AutoShapeType autoShapeType = this.GetShape().AutoShapeType;
            outlineSurface = metrics.CreateAutoShape(autoShapeType);
            switch (autoShapeType)
            {
                case SpreadsheetGear.Shapes.AutoShapeType.RightTriangle:
                    fillSurface = metrics.CreateCanvas();
                    fillSurface.SetBounds(outlineSurface.GetBounds3());
                    break;
                case SpreadsheetGear.Shapes.AutoShapeType.RightArrow:
                case SpreadsheetGear.Shapes.AutoShapeType.LeftArrow:
                case SpreadsheetGear.Shapes.AutoShapeType.UpArrow:
                case SpreadsheetGear.Shapes.AutoShapeType.DownArrow:
                case SpreadsheetGear.Shapes.AutoShapeType.LeftRightArrow:
                case SpreadsheetGear.Shapes.AutoShapeType.UpDownArrow:
                case SpreadsheetGear.Shapes.AutoShapeType.RightArrowCallout:
                case SpreadsheetGear.Shapes.AutoShapeType.LeftArrowCallout:
                case SpreadsheetGear.Shapes.AutoShapeType.UpArrowCallout:
                case SpreadsheetGear.Shapes.AutoShapeType.DownArrowCallout:
                case SpreadsheetGear.Shapes.AutoShapeType.LeftRightArrowCallout:
                case SpreadsheetGear.Shapes.AutoShapeType.UpDownArrowCallout:
                    break;
                default:
                    fillSurface = outlineSurface;
                    break;
            }
            break;
        }
		case SpreadsheetGear.Shapes.ShapeType.Canvas:
		case SpreadsheetGear.Shapes.ShapeType.Chart:
		case SpreadsheetGear.Shapes.ShapeType.Comment:
		case SpreadsheetGear.Shapes.ShapeType.Diagram:
		case SpreadsheetGear.Shapes.ShapeType.EmbeddedOLEObject:
		case SpreadsheetGear.Shapes.ShapeType.FormControl:
		case SpreadsheetGear.Shapes.ShapeType.FreeForm:
		case SpreadsheetGear.Shapes.ShapeType.Group:
		case SpreadsheetGear.Shapes.ShapeType.Picture:
		case SpreadsheetGear.Shapes.ShapeType.TextBox:
			break;
		}

		IntRectangle bounds = local ? this.GetLocalBounds() : this.GetBounds();
		if (outlineSurface != null)
		{
			metrics.DrawFrame(outlineSurface, bounds, this.GetRotation(), this.IsFlippedHorizontally(), this.IsVerticallyFlipped());
		}
		// A surface shared by outline and fill is framed only once, through the outline.
		if (fillSurface != null && fillSurface != outlineSurface)
		{
			metrics.DrawFrame(fillSurface, bounds, this.GetRotation(), this.IsFlippedHorizontally(), this.IsVerticallyFlipped());
		}
		return metrics.CreateRegionPair(outlineSurface, fillSurface, true);
	}

	/// <summary>
	/// Draws a line from the owner's anchor point to the box, or invalidates the connector when the
	/// anchor lies inside the box. The end is the box's top-left corner when the anchor is at or
	/// left of the left edge; otherwise it moves to the right edge, and also down to the bottom
	/// edge when the anchor is below it.
	/// </summary>
	private void DrawCommentConnector(RenderContext context)
	{
		if (this.owner != null)
		{
			if (this.connector == null)
			{
				this.connector = new CommentConnector();
			}
			GridPoint anchor = this.owner.GetAnchorPoint();
			IntRectangle bounds = this.GetBounds();
			int anchorX = anchor.GetX();
			// The anchor is taken 2 units below the point the owner reports.
			int anchorY = anchor.GetY() + 2;
			if (!bounds.Contains(anchorX, anchorY))
			{
				int left = bounds.GetX();
				int top = bounds.GetY();
				int endX = left;
				int endY = top;
				if (endX < anchorX)
				{
					int right = bounds.GetRight();
					int bottom = bounds.GetBottom();
					endX = right;
					if (bottom < anchorY)
					{
						endY = bottom;
					}
				}
				SpreadsheetGear.Color color = ShapeHelpers2.GetLineColor(this.GetShape().Line, true);
				LineStyle2 lineCache = context.CreateLineWithWidth(color, 1f);
				int arrowSize = context.Metrics().GetIndentFromPosition(3.0);
				// The connector is drawn before the box's offset applies, in view coordinates.
				this.connector.SetLine(anchorX, anchorY, endX, endY, -left, -top, arrowSize);
				context.DrawShapeLayer(this.connector, null, lineCache);
				return;
			}
			this.connector.Invalidate(context, SortOrder2.Custom);
		}
	}

	/// <summary>
	/// Nested text element for comments and text boxes. It reads the shape type from the renderer
	/// on each call, so its kind follows whatever shape the renderer is bound to.
	/// </summary>
	private class CommentShape : ShapeElement
	{
		private AutoShapeRenderer renderer;

		internal CommentShape(AutoShapeRenderer renderer)
		{
			this.renderer = renderer;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal override ElementKind GetElementKind()
		{
			SpreadsheetGear.Shapes.ShapeType shapeType = this.renderer.GetShapeType();
			if (shapeType == SpreadsheetGear.Shapes.ShapeType.Comment)
			{
				return ElementKind.Comment;
			}
			return ElementKind.TextBox;
		}
	}
}
