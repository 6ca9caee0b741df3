/*
 * Per-update state passed through chart layout, drawing and hit testing. It holds the attached
 * renderer and the mode it reports, pixel widths derived from the renderer's metrics, the padding
 * gathered and applied by ChartBuilder.ApplyLayout, the rectangles saved between layout passes,
 * the axes of the current series and reusable scratch lists. editStage selects the activity:
 * Currency after AttachRenderer (drawing), Date after BeginInteraction (hit testing) and General
 * after either reset. Drawing helpers dereference renderer, so AttachRenderer must come first, and
 * axis lookups need LoadAxesForSeries.
 */
using SpreadsheetGear.Charts;
using System;
using System.Collections.Generic;

internal class ChartUpdateContext
{
	/// <summary>
	/// Axes of the series chosen by the last LoadAxesForSeries call; both are null when that series
	/// has no axis holder.
	/// </summary>
	private AxisLayout categoryAxis;

	private AxisLayout valueAxis;

	private ChartLayoutController controller;

	/// <summary>
	/// Overlay exists only between a BeginInlineEdit and EndInlineEdit made while dragging.
	/// </summary>
	private EmptyLayoutNode overlayNode;

	private RenderContext renderer;

	private readonly ChartUpdateFlags updateFlags;

	private readonly ChartUpdateDescriptor updateDescriptor;

	/// <summary>
	/// Rounded copies of the rectangles last passed to SaveRects.
	/// </summary>
	private IntRectangle startRect;

	private IntRectangle endRect;

	private FloatRectangle chartBounds;

	/// <summary>
	/// Point tested in Manual interaction mode; MoveSelection shifts it during the Date stage.
	/// </summary>
	private GridPoint hitPoint;

	/// <summary>
	/// Padding gathered by the EnsureMin methods and consumed by ApplyChartPadding;
	/// ResetChartPadding sets it back to empty between passes.
	/// </summary>
	private Insets2 chartPadding;

	/// <summary>
	/// Chooses how TryHitTestTarget matches: by point, by element kind or not at all.
	/// </summary>
	private RecalcMode interactionMode;

	private ChartElementKind targetKind;

	private FormatKind editStage;

	private ZoomLevel dragPhase;

	private ChartType2 elementPhase;

	private TextAnchor axisRedrawStage;

	private ErrorCode2 plotRedrawStage;

	private Weekday2 drawingTarget;

	private DrawStatus chartMode;

	/// <summary>
	/// Device widths computed from the renderer's metrics in AttachRenderer; they stay zero until a
	/// renderer has been attached.
	/// </summary>
	private int lineWidthThin;

	private int lineWidthMedium;

	private int borderWidth;

	private int gripSize;

	/// <summary>
	/// Two reusable lists handed out by GetPooledShapeList; each call clears the list it returns.
	/// </summary>
	private readonly List<GridPoint> primaryShapes;

	private readonly List<GridPoint> secondaryShapes;

	private readonly PolylineRun.PolylineRunBuilder scratchBuilder;

	private readonly AxisLayout.LabelCell nullAxisSettings;

	private readonly Matrix2.Workspace workspace;

	internal ZoomLevel GetDragPhase()
	{
		return this.dragPhase;
	}

	internal void SetDragPhase(ZoomLevel value)
	{
		this.dragPhase = value;
	}

	internal ChartType2 GetElementPhase()
	{
		return this.elementPhase;
	}

	internal void SetElementPhase(ChartType2 value)
	{
		this.elementPhase = value;
	}

	internal TextAnchor GetAxisRedrawStage()
	{
		return this.axisRedrawStage;
	}

	internal void SetAxisRedrawStage(TextAnchor value)
	{
		this.axisRedrawStage = value;
	}

	internal ErrorCode2 GetPlotRedrawStage()
	{
		return this.plotRedrawStage;
	}

	internal void SetPlotRedrawStage(ErrorCode2 value)
	{
		this.plotRedrawStage = value;
	}

	/// <summary>
	/// Starts in the General stage with no mode and no renderer.
	/// </summary>
	internal ChartUpdateContext(ChartLayoutController controller)
	{
		this.controller = controller;
		this.editStage = FormatKind.General;
		this.chartMode = DrawStatus.None;
		this.updateFlags = new ChartUpdateFlags();
		this.updateDescriptor = new ChartUpdateDescriptor();
		this.nullAxisSettings = new AxisLayout.LabelCell(null);
		this.primaryShapes = new List<GridPoint>();
		this.secondaryShapes = new List<GridPoint>();
		this.scratchBuilder = new PolylineRun.PolylineRunBuilder();
		this.workspace = new Matrix2.Workspace();
	}

	internal ChartLayoutController GetChartHost()
	{
		return this.controller;
	}

	internal ViewMetrics GetRenderOptions()
	{
		// Needs an attached renderer; the field is null before AttachRenderer and after
		// ResetEditState.
		return this.GetRenderer().Metrics();
	}

	internal RenderContext GetRenderer()
	{
		return this.renderer;
	}

	internal DrawStatus GetChartMode()
	{
		return this.chartMode;
	}

	internal bool IsResizing()
	{
		return this.GetChartMode() == DrawStatus.Resizing;
	}

	internal bool IsEditing()
	{
		return this.GetChartMode() == DrawStatus.Editing;
	}

	internal bool IsDragging()
	{
		return this.GetChartMode() == DrawStatus.Dragging;
	}

	/// <summary>
	/// A whole repaint or a print draws the chart even when nothing is flagged as changed.
	/// </summary>
	internal bool ForceRedraw()
	{
		return this.GetChartMode() == DrawStatus.Repaint || this.GetChartMode() == DrawStatus.Printing;
	}

	/// <summary>
	/// True only between AttachRenderer and a reset, which is when renderer is set.
	/// </summary>
	internal bool HasActiveRenderer()
	{
		return this.GetEditStage() == FormatKind.Currency;
	}

	internal ChartUpdateFlags GetFormatState()
	{
		return this.updateFlags;
	}

	internal int GetLayoutSlot()
	{
		return this.GetGripSize();
	}

	internal int GetLineWidthThin()
	{
		return this.lineWidthThin;
	}

	internal int GetLineWidthMedium()
	{
		return this.lineWidthMedium;
	}

	internal int GetBorderWidth()
	{
		return this.borderWidth;
	}

	internal int GetGripSize()
	{
		return this.gripSize;
	}

	internal Insets2 GetChartPadding()
	{
		return this.chartPadding;
	}

	internal void SetChartPadding(Insets2 value)
	{
		this.chartPadding = value;
	}

	/// <summary>
	/// Percentage of the controller's bottom limit, truncated by integer division: with 500, large
	/// gives 400 and small 100; with 333, small gives 6660/100 = 66.
	/// </summary>
	internal int GetBoundsInset(bool large)
	{
		int num = (large ? 80 : 20);
		return this.controller.BottomLimit() * num / 100;
	}

	internal int GetHalfInset(bool small)
	{
		int num = (small ? 18 : 80);
		return this.controller.PlotWidth() * num / 100;
	}

	/// <summary>
	/// A quarter of the smaller side of chartBounds, for example 300x200 gives 50; a negative size
	/// is clamped to 0 first.
	/// </summary>
	internal double GetQuarterMinSize()
	{
		double num = Math.Min(this.chartBounds.GetWidth(), this.chartBounds.GetHeight());
		num = Math.Max(0, num);
		return num * 25 / 100;
	}

	internal int GetHalfPlotWidth()
	{
		return this.controller.BottomLimit() * 50 / 100;
	}

	internal int GetMinorHeightShare()
	{
		return this.controller.PlotWidth() * 18 / 100;
	}

	/// <summary>
	/// Subtracts a border width on each side; the result can go negative when the border is wider
	/// than half the limit.
	/// </summary>
	internal int GetInnerPlotWidth()
	{
		return this.controller.BottomLimit() - this.borderWidth * 2;
	}

	internal int GetInnerPlotHeight()
	{
		return this.controller.PlotWidth() - this.borderWidth * 2;
	}

	internal int GetHalfChartWidth()
	{
		return this.controller.BottomLimit() * 50 / 100;
	}

	internal int GetMajorHeightShare()
	{
		return this.controller.PlotWidth() * 80 / 100;
	}

	internal Matrix2.Workspace GetTextStyleCache()
	{
		return this.workspace;
	}

	internal FormatKind GetEditStage()
	{
		return this.editStage;
	}

	internal FloatRectangle GetChartBounds()
	{
		return this.chartBounds;
	}

	internal void SetChartBounds(FloatRectangle value)
	{
		this.chartBounds = value;
	}

	internal IntRectangle GetStartRect()
	{
		return this.startRect;
	}

	internal IntRectangle GetEndRect()
	{
		return this.endRect;
	}

	internal ChartBuilder GetHostElement()
	{
		return this.GetChartHost().GetBuilder();
	}

	internal ChartUpdateDescriptor GetHitTracker()
	{
		return this.updateDescriptor;
	}

	internal Weekday2 GetDrawingTarget()
	{
		return this.drawingTarget;
	}

	internal void SetDrawingTarget(Weekday2 value)
	{
		this.drawingTarget = value;
	}

	internal AxisLayout.LabelCell GetNullAxisSettings()
	{
		return this.nullAxisSettings;
	}

	/// <summary>
	/// Shrinking moves the origin in by left and top and reduces the size by both sums; growing
	/// does the inverse. Padding left 10, right 5, top 8, bottom 2 turns (0,0,100,50) into
	/// (10,8,85,40), and growing turns it back.
	/// </summary>
	internal void ApplyChartPadding(ref FloatRectangle rect, bool shrink)
	{
		if (shrink)
		{
			rect.SetX(rect.GetX() + this.chartPadding.Left());
			rect.SetY(rect.GetY() + this.chartPadding.Top());
			rect.SetWidth(rect.GetWidth() - (this.chartPadding.Left() + this.chartPadding.Right()));
			rect.SetHeight(rect.GetHeight() - (this.chartPadding.Top() + this.chartPadding.Bottom()));
		}
		else
		{
			rect.SetX(rect.GetX() - this.chartPadding.Left());
			rect.SetY(rect.GetY() - this.chartPadding.Top());
			rect.SetWidth(rect.GetWidth() + (this.chartPadding.Left() + this.chartPadding.Right()));
			rect.SetHeight(rect.GetHeight() + (this.chartPadding.Top() + this.chartPadding.Bottom()));
		}
	}

	/// <summary>
	/// Each EnsureMin method keeps the larger of the current side and the minimum, so repeated
	/// calls only ever widen the padding.
	/// </summary>
	internal void EnsureMinLeftPadding(int minimum)
	{
		this.chartPadding.SetBottom(Math.Max(this.chartPadding.Bottom(), minimum));
	}

	internal void EnsureMinTopPadding(int minimum)
	{
		this.chartPadding.SetLeft(Math.Max(this.chartPadding.Left(), minimum));
	}

	internal void EnsureMinRightPadding(int minimum)
	{
		this.chartPadding.SetRight(Math.Max(this.chartPadding.Right(), minimum));
	}

	internal void EnsureMinBottomPadding(int minimum)
	{
		this.chartPadding.SetTop(Math.Max(this.chartPadding.Top(), minimum));
	}

	internal bool TryHitTestTarget(IEnumSource target)
	{
		// Manual mode tests the stored point, Semi mode the stored element kind; any other mode
		// never matches and records no target.
		switch (this.interactionMode)
		{
		case RecalcMode.Manual:
			return this.GetHitTracker().TryHitByRange(target, this.hitPoint.GetX(), this.hitPoint.GetY());
		case RecalcMode.Semi:
			return this.GetHitTracker().TryHitByKind(target, this.targetKind);
		default:
			return false;
		}
	}

	/// <summary>
	/// The reported rectangle is one unit larger in width and height than the controller's bounds.
	/// </summary>
	internal void GrowMarkerRect()
	{
		IntRectangle rect = this.controller.GetBounds();
		rect.SetWidth(rect.GetWidth() + 1);
		rect.SetHeight(rect.GetHeight() + 1);
		this.ReportRectChange(rect);
	}

	internal void PrepareSelectionRect()
	{
		IntRectangle rect = this.controller.GetLegendLayout().GetBounds();
		if (this.IsResizing())
		{
			int num = 0;
			int num2 = num;
			rect.SetY(num);
			rect.SetX(num2);
		}
		rect.SetWidth(rect.GetWidth() + 1);
		rect.SetHeight(rect.GetHeight() + 1);
		this.ReportRectChange(rect);
	}

	/// <summary>
	/// Enlarges the active rectangle by one unit, inflates it by dx and dy, and when dragging
	/// attaches a new overlay to the renderer before reporting.
	/// </summary>
	internal void BeginInlineEdit(int dx, int dy)
	{
		IntRectangle rect = this.controller.GetBuilder().GetActiveRect();
		rect.SetWidth(rect.GetWidth() + 1);
		rect.SetHeight(rect.GetHeight() + 1);
		rect.Inflate(dx, dy);
		if (this.IsDragging())
		{
			this.overlayNode = new EmptyLayoutNode();
			this.overlayNode.Attach(this.GetRenderer());
			this.overlayNode.CompleteFrom(this.GetRenderer(), true);
		}
		this.ReportRectUpdate(rect);
	}

	/// <summary>
	/// Expects the same dragging state as the matching BeginInlineEdit, since the overlay exists
	/// only if one was created then.
	/// </summary>
	internal void EndInlineEdit()
	{
		this.ReportRectReset();
		if (this.IsDragging())
		{
			this.overlayNode.DetachFrom(this.GetRenderer(), true);
			this.overlayNode = null;
		}
	}

	/// <summary>
	/// Integer square centered in bounds, for example 201x100 at (0,0): side 100, half 50, x =
	/// 0+100-50 = 50, y = 0+50-50 = 0.
	/// </summary>
	internal IntRectangle ToSquareBounds(IntRectangle bounds)
	{
		int num = bounds.GetWidth();
		int num2 = bounds.GetHeight();
		int num3 = Math.Min(num, num2);
		int num4 = num3 / 2;
		int num5 = bounds.GetX() + num / 2 - num4;
		int num6 = bounds.GetY() + num2 / 2 - num4;
		return new IntRectangle(num5, num6, num3, num3);
	}

	/// <summary>
	/// The three Report methods do nothing unless a renderer is attached.
	/// </summary>
	internal void ReportRectChange(IntRectangle rect)
	{
		if (this.HasActiveRenderer())
		{
			this.GetRenderer().AddRect(rect);
		}
	}

	internal void ReportRectReset()
	{
		if (this.HasActiveRenderer())
		{
			this.GetRenderer().ClearRects();
		}
	}

	internal void ReportRectUpdate(IntRectangle rect)
	{
		if (this.HasActiveRenderer())
		{
			this.GetRenderer().RemoveRect(rect);
		}
	}

	internal void ResetEditState()
	{
		this.renderer = null;
		this.editStage = FormatKind.General;
		this.chartMode = DrawStatus.None;
	}

	/// <summary>
	/// Returns whether the hit tracker's target changed, then returns to Auto mode with no target
	/// kind; the renderer field is left as it is.
	/// </summary>
	internal bool ClearEditFlags()
	{
		bool result = this.GetHitTracker().IsChanged();
		this.interactionMode = RecalcMode.Auto;
		this.targetKind = ChartElementKind.None;
		this.editStage = FormatKind.General;
		this.chartMode = DrawStatus.None;
		return result;
	}

	internal AxisLayout GetAxisByType(AxisType axisType)
	{
		switch (axisType)
		{
		case AxisType.Category:
			return this.categoryAxis;
		case AxisType.Value:
			return this.valueAxis;
		default:
			return null;
		}
	}

	/// <summary>
	/// A value axis of another layout type makes this cast throw; a missing axis comes back as
	/// null.
	/// </summary>
	internal AxisLayout.RadarAxisLayout GetValueAxisData()
	{
		return (AxisLayout.RadarAxisLayout)this.GetAxisByType(AxisType.Value);
	}

	/// <summary>
	/// Both index lookups need an axis loaded by LoadAxesForSeries.
	/// </summary>
	internal int GetCategoryIndexAt(double value)
	{
		return this.categoryAxis.ValueToPosition(value);
	}

	internal int GetValueIndexAt(double value)
	{
		return this.valueAxis.ValueToPosition(value);
	}

	internal BorderStyle2 CreateFillStyle(SpreadsheetGear.Shapes.IFillFormat fill, DrawingSurface surface)
	{
		return this.renderer.CreateFillFromSurface(fill, surface);
	}

	internal BorderStyle2 CreateChartFillStyle(IChartFormat format, IntRectangle bounds)
	{
		return this.CreateDefaultFill(format.Fill, bounds);
	}

	internal BorderStyle2 CreateDefaultFill(SpreadsheetGear.Shapes.IFillFormat fill, IntRectangle bounds)
	{
		// While resizing, the fill is built without a gradient.
		if (this.IsResizing())
		{
			return this.CreateFillStyleFull(fill, bounds, fillInterior: true, useGradient: false, forceSolid: false);
		}
		return this.CreateFillStyleFull(fill, bounds, fillInterior: true, useGradient: true, forceSolid: false);
	}

	internal BorderStyle2 CreateFillStyleFull(SpreadsheetGear.Shapes.IFillFormat fill, IntRectangle bounds, bool fillInterior, bool useGradient, bool forceSolid)
	{
		return this.renderer.CreateFillFromRect(fill, bounds, fillInterior, useGradient, forceSolid);
	}

	internal BorderStyle2 CreateFillFromShapes(SpreadsheetGear.Shapes.IFillFormat fill, GridPoint[] points, bool closed)
	{
		return this.renderer.CreateFillFromPolygon(fill, points, closed);
	}

	internal LineStyle2 GetChartLineStyle(IChartFormat format)
	{
		return this.CreateLineStyle(format.Line);
	}

	internal LineStyle2 CreateLineStyle(SpreadsheetGear.Shapes.ILineFormat line)
	{
		return this.renderer.CreateLineFromFormat(line);
	}

	internal LineStyle2 CreateLineStyleFull(SpreadsheetGear.Shapes.ILineFormat line, float width, LineCap2 cap, LineJoin2 join)
	{
		return this.renderer.CreateStyledLine(line, width, cap, join);
	}

	/// <summary>
	/// Slot 1 gives the secondary list and any other slot the primary one. The list is shared, so a
	/// later call for the same slot clears what an earlier caller holds. Capacity can be set
	/// because Clear has already made Count zero.
	/// </summary>
	internal List<GridPoint> GetPooledShapeList(int slot, int capacity)
	{
		List<GridPoint> list;
		switch (slot)
		{
		default:
			list = this.primaryShapes;
			break;
		case 1:
			list = this.secondaryShapes;
			break;
		}
		list.Clear();
		list.Capacity = capacity;
		return list;
	}

	/// <summary>
	/// Returns the one shared builder, cleared, so only one caller can use it at a time.
	/// </summary>
	internal PolylineRun.PolylineRunBuilder GetScratchBuffer()
	{
		this.scratchBuilder.Clear();
		return this.scratchBuilder;
	}

	/// <summary>
	/// Both axes are cleared first, so an index without a holder leaves them null instead of
	/// keeping the previous series' axes.
	/// </summary>
	internal void LoadAxesForSeries(int index)
	{
		this.categoryAxis = null;
		this.valueAxis = null;
		AxisHolder holder = this.GetHostElement().GetRedrawer().GetAxisHolder(index);
		if (holder != null)
		{
			this.categoryAxis = holder.GetAxisLayout(AxisType.Category);
			this.valueAxis = holder.GetAxisLayout(AxisType.Value);
		}
	}

	/// <summary>
	/// Enters the Currency stage, takes the mode from the renderer, then converts metric positions
	/// 2, 3, 6 and 8 into the thin, medium, border and grip widths.
	/// </summary>
	internal void AttachRenderer(RenderContext value)
	{
		this.renderer = value;
		this.editStage = FormatKind.Currency;
		this.chartMode = this.renderer.GetStatus(this.GetChartHost());
		ViewMetrics metrics = this.GetRenderOptions();
		this.lineWidthThin = metrics.GetIndentFromPosition(2.0);
		this.lineWidthMedium = metrics.GetIndentFromPosition(3.0);
		this.borderWidth = metrics.GetIndentFromPosition(6.0);
		this.gripSize = metrics.GetIndentFromPosition(8.0);
	}

	/// <summary>
	/// Moves the current hit target to previous so a later comparison can tell whether the hit
	/// changed, then enters the Date stage.
	/// </summary>
	internal void BeginInteraction(RecalcMode mode, ChartElementKind kind, int x, int y)
	{
		this.interactionMode = mode;
		this.targetKind = kind;
		this.hitPoint.SetX(x);
		this.hitPoint.SetY(y);
		this.updateDescriptor.SavePrevious();
		this.editStage = FormatKind.Date;
		this.chartMode = DrawStatus.None;
	}

	internal void ResetChartPadding()
	{
		this.chartPadding = Insets2.Empty;
	}

	internal void SaveRects(FloatRectangle start, FloatRectangle end)
	{
		this.startRect = IntRectangle.Round(start);
		this.endRect = IntRectangle.Round(end);
	}

	/// <summary>
	/// Currency scales the renderer, Date moves the hit point, and General does nothing.
	/// </summary>
	internal void MoveSelection(int dx, int dy)
	{
		switch (this.GetEditStage())
		{
		case FormatKind.Currency:
			this.GetRenderer().SetScale(dx, dy, true);
			break;
		case FormatKind.Date:
			this.hitPoint.Offset(dx, dy);
			break;
		}
	}
}
