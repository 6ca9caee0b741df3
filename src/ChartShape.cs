/*
 * Shows a worksheet chart as a shape and hands painting, sizing and change tracking to a
 * ChartLayoutController created with the shape. Bind marks every update flag and OnRecalc passes
 * the container's recalc flags to the same update state, while SetBounds2 gives the controller
 * each new size before it renders.
 */
using System;
using System.Runtime.CompilerServices;
internal class ChartShape : ShapeBase, IChartHost
{
	private ChartLayoutController layoutController;

	internal ChartShape(ShapeBase.ShapeContainer container) : base(container)
	{
		this.layoutController = new ChartLayoutController(this);
	}

	[SpecialName]
	SpreadsheetGear.Charts.IChart IChartHost.Chart()
	{
		return this.GetChart();
	}

	[SpecialName]
	ChartAdapter.SelectionState IChartHost.ChartInfo()
	{
		return this.GetChartModel();
	}

	[SpecialName]
	internal SpreadsheetGear.Charts.IChart GetChart()
	{
		return this.GetShape().Chart;
	}

	[SpecialName]
	internal ChartLayoutController GetChartHandler()
	{
		return this.layoutController;
	}

	[SpecialName]
	internal ChartAdapter.SelectionState GetChartModel()
	{
		ShapeLayout layout = this.GetSheetData();
		// A selection is returned only while the sheet's layout holds this chart; otherwise the
		// result is null.
		if (layout != null && layout.ContainsChart(this.GetChart()))
		{
			return layout.GetChartAdapter().GetSelection();
		}
		return null;
	}

	internal override void Release()
	{
		this.layoutController.OnChanged();
	}

	internal override void RegisterLayout(SelectionHandles handles)
	{
		ChartUpdateDescriptor descriptor = this.GetChartHandler().GetUpdateDescriptor();
		// While the controller has an active target, the handles are reset and only a ChartArea
		// target gets handles, placed at the inset bounds shifted to the shape's position.
		if (descriptor.HasActiveTarget())
		{
			handles.Reset(this.HasCommentBox());
			if (descriptor.GetTargetKind() == ChartElementKind.ChartArea)
			{
				IntRectangle bounds = this.layoutController.GetBoundsInset();
				bounds.Offset(this.GetLeft(), this.GetTop());
				handles.AddHandles(bounds, DrawFlags.All);
				return;
			}
		}
		else
		{
			base.RegisterLayout(handles);
		}
	}

	internal override bool HitTest(int x, int y)
	{
		// A chart counts as hit anywhere in its bounding rectangle.
		return this.GetBounds().Contains(x, y);
	}

	internal override void Bind(SpreadsheetGear.Shapes.IShape shape)
	{
		base.Bind(shape);
		// A newly bound chart marks every part for update.
		this.GetUpdateFlags().SetFlags(BorderFlag.All);
	}

	internal override void OnRecalc(BorderFlag flags)
	{
		this.GetUpdateFlags().SetFlags(flags);
	}

	internal override void Paint(RenderContext context)
	{
		this.layoutController.Render(context);
	}

	internal override void SetBounds2(IntRectangle bounds)
	{
		base.SetBounds2(bounds);
		this.layoutController.SetSize(bounds.GetWidth(), bounds.GetHeight());
	}

	[SpecialName]
	private ChartUpdateFlags GetUpdateFlags()
	{
		return this.layoutController.GetUpdateState();
	}
}
