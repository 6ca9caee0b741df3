/*
 * Keeps a cached shape selection and stages changes to it before publishing them to the shape
 * host. SetSelection, the ICellView members and other callers all change the selection through
 * ApplySelectionStep, which records a pending step and permission. CommitSelection then compares
 * the staged layout with the host's selected range, asks the application window whether the change
 * is allowed, and raises events. The cached layout is rebuilt lazily by Selection whenever the
 * view's refresh state reports it dirty. Tool resolution chooses among three interaction tools
 * built by subclasses, and for charts it can defer to the chart builder's hit test.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Commands;

internal abstract class ShapeEditorBase : ICellView
{
	IShapeEditor shapeEditor;
	ViewControllerBase viewController;
	ChartBuilderBase chartBuilder;
	WorkbookCommandHandler defaultCommandHandler;
	InteractionTool selectionTool;
	InteractionTool shapeTool;
	InteractionTool chartTool;
	ShapeBase.ShapeContainer shapeContainer;
	ShapeLayout shapeLayout;
	/// <summary>
	/// Step of the latest staged selection change. A non-Zero value marks a change that
	/// CommitSelection will publish and then reset to Zero.
	/// </summary>
	Count2 pendingStep;
	/// <summary>
	/// The Read bit asks for the staged shape to be scrolled into view. The Write bit holds back
	/// FinishSelection until CommitSelection runs.
	/// </summary>
	Permission pendingPermission;
	/// <summary>
	/// Filled by SaveShapes and handed back to the host on each MoveShapes call; it stays null
	/// until SaveShapes runs.
	/// </summary>
	List<RecordedShape> recordedShapes;

	internal abstract ChartBuilderBase CreateChartFactory();
	internal abstract WorkbookCommandHandler CreateDefaultElement();
	internal abstract InteractionTool CreateHandle(Quality quality);

	/// <summary>
	/// The abstract factories are called from the base constructor, so subclass overrides run
	/// before the subclass's own constructor body and cannot rely on its fields.
	/// CreateHandle(Quality.Best) must return a ChartHandle, because ChartHandle casts chartTool to
	/// that type.
	/// </summary>
	internal ShapeEditorBase(ViewControllerBase controller, IShapeEditor editor)
	{
		viewController = controller;
		shapeEditor = editor;
		chartBuilder = this.CreateChartFactory();
		defaultCommandHandler = this.CreateDefaultElement();
		selectionTool = this.CreateHandle(Quality.Draft);
		shapeTool = this.CreateHandle(Quality.Good);
		chartTool = this.CreateHandle(Quality.Best);
		shapeLayout = new ShapeLayout();
		pendingStep = Count2.Zero;
		pendingPermission = Permission.NonePermission;
	}

	/// <summary>
	/// Every read of the selection in this class goes through here, so the cached layout is
	/// refreshed before it is used.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal ShapeLayout Selection()
	{
		this.RefreshSelection();
		return shapeLayout;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal CommandManager CommandManager()
	{
		return this.ViewState().GetCommandManager();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal CellEditController ActiveWorkbook()
	{
		return this.ViewState().GetNotifier();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsLastItem()
	{
		// True while the staged step carries the Read bit, which SetSelection gives only to the
		// last shape of a range.
		return (pendingPermission & Permission.Read) != Permission.NonePermission;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsSingleRefresh()
	{
		// True while the staged step carries the Write bit, as ICellView.Chart sets it. It makes
		// ApplySelectionStep skip FinishSelection until the commit.
		return (pendingPermission & Permission.Write) != Permission.NonePermission;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsModeActive()
	{
		return pendingStep != Count2.Zero;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal KeyHandlerBase ChartOptions()
	{
		return this.WorkbookCommands().GetKeyHandler();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal SheetInputHandler ChartData()
	{
		return this.WorkbookCommands().GetInputHandler();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal InteractionTool SelectionHandle()
	{
		return selectionTool;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal ChartHandle ChartHandle()
	{
		return (ChartHandle)chartTool;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal ShapeBase.ShapeContainer ActiveContext()
	{
		return shapeContainer;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal string DisplayName()
	{
		// While the chart builder is updating, the name is empty and DisplayText reports the chart
		// element kind instead of the shape text.
		if (this.chartBuilder.IsUpdating())
		{
			return "";
		}
		return this.Selection().GetName();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal string DisplayText()
	{
		if (this.chartBuilder.IsUpdating())
		{
			return ChartPositionHelper.GetElementName(this.ChartDescriptor().GetTargetKind());
		}
		return this.Selection().GetText();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal IShapeEditor ShapeHost()
	{
		return shapeEditor;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal IShapes Shapes()
	{
		return this.ShapeHost().GetShapes();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal IShapeRange ShapeRange()
	{
		return this.ShapeHost().GetSelectedShapes();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal ViewControllerBase ViewContext()
	{
		return viewController;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal WorkbookSetContext ViewState()
	{
		return this.ViewContext().GetSortService();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal IApplicationWindow WorkbookCommands()
	{
		return this.ViewContext().GetHost();
	}

	/// <summary>
	/// Rebuilds the cached layout from the host's selected range only when the refresh state is
	/// dirty, then clears the flag_6 flag; a null range leaves the layout empty.
	/// </summary>
	internal void RefreshSelection()
	{
		if (this.ViewContext().GetRefreshState().HasOptionSix())
		{
			shapeLayout.Clear(false);
			IShapeRange shapeRange = this.ShapeRange();
			if (shapeRange != null)
			{
				shapeLayout.AddRange(shapeRange);
			}
			this.ViewContext().GetRefreshState().RemoveOptions(DirtyFlags.flag_6);
		}
	}

	internal ShapeBase FindShapeContext(IShape shape)
	{
		return this.ShapeHost().FindShape(shape);
	}

	internal ViewMetrics ShapeLayout()
	{
		return this.ShapeHost().BeginMetrics();
	}

	internal void RefreshHost()
	{
		this.ShapeHost().EndMetrics();
	}

	/// <summary>
	/// Returns null when nothing is selected. For exactly one selected chart it returns the
	/// builder's handler bound to that chart; for any other selection it returns the default
	/// handler.
	/// </summary>
	internal WorkbookCommandHandler GetChartElement()
	{
		if (this.Selection().HasSelection())
		{
			ChartShape chartShape = this.GetSingleSelectedChart();
			if (chartShape != null)
			{
				return chartBuilder.AttachModel(chartShape.GetChartHandler());
			}
			return defaultCommandHandler;
		}
		return null;
	}

	internal InteractionTool ResolveHandle(ShapeBase.ShapeContainer container, SlotLayout slot)
	{
		// The container is stored before the tests, so ActiveContext reflects the last call even
		// when null is returned. The shape tool is checked before the chart tool.
		shapeContainer = container;
		if (shapeTool.CanHandle(slot))
		{
			return shapeTool;
		}
		if (chartTool.CanHandle(slot))
		{
			ChartShape chartShape = this.GetHandleChart();
			if (chartShape != null)
			{
				// The offsets are the chart's position negated. For a chart at left 100 and top
				// 40, the builder receives -100 and -40.
				InteractionTool result = chartBuilder.HitTest(chartShape.GetChartHandler(), slot, -chartShape.GetLeft(), -chartShape.GetTop());
				if (result != null)
				{
					return result;
				}
			}
			// Falls back to the generic chart tool when no chart is under the handle or the
			// builder finds no element.
			return chartTool;
		}
		return null;
	}

	internal bool IsShapeSelected(IShape shape)
	{
		return this.Selection().Contains(shape);
	}

	internal void SetSelection(IShapeRange shapeRange, Count2 step)
	{
		// A null range still applies one step with a null shape and both targets, so the step
		// decides what happens to the selection.
		if (shapeRange == null)
		{
			this.ApplySelectionStep(null, step, Permission.NonePermission, Targets.Cells | Targets.Shapes);
		}
		else
		{
			// With step One, only the first shape uses it and later shapes switch to Two. For
			// three shapes the first goes through Select and the other two through Add.
			bool flag = step == Count2.One;
			for (int i = shapeRange.Count, j = 0; j < i; j++)
			{
				IShape shape = shapeRange[j];
				if (flag && j > 0)
				{
					step = Count2.Two;
				}
				// Only the last shape gets the Read permission and finishes both targets; earlier
				// shapes pass no targets.
				bool flag2 = j == i - 1;
				Permission permission = flag2 ? Permission.Read : Permission.NonePermission;
				Targets targets = (flag2 ? (Targets.Cells | Targets.Shapes) : Targets.NoneTarget);
				this.ApplySelectionStep(shape, step, permission, targets);
			}
		}
		this.CommitSelection();
	}

	internal bool ApplySelectionStep(IShape shape, Count2 step, Permission permission, Targets targets)
	{
		// The pending fields are set before the switch so that IsLastItem and IsSingleRefresh see
		// this step. They persist until CommitSelection clears them.
		pendingStep = step;
		pendingPermission = permission;
		bool flag;
		// Two always adds and reports a change, Three toggles, Four clears, and One, Zero or any
		// other value goes through Select.
		switch (step)
		{
			case Count2.Two:
				this.Selection().Add(shape);
				flag = true;
				break;
			case Count2.Three:
				flag = this.Selection().Toggle(shape, true);
				break;
			case Count2.Four:
				flag = this.Selection().Clear(true);
				break;
			default:
				flag = this.Selection().Select(shape, true);
				break;
		}
		if (flag && shape != null && this.IsLastItem())
		{
			this.ShapeHost().EnsureVisible(shape);
		}
		// When the Write bit is set the finish is postponed, and CommitSelection later issues it
		// for both targets.
		if (flag && !this.IsSingleRefresh())
		{
			this.ShapeHost().FinishSelection(targets);
		}
		return flag;
	}

	/// <summary>
	/// Publishes the staged selection to the host. Pending state is cleared first, so a repeat call
	/// returns false. Events are raised only when the range actually changes, and a refused change
	/// raises ShapeSelectionCanceled instead.
	/// </summary>
	internal bool CommitSelection()
	{
		// A staged step of Zero leaves IsModeActive false, so the commit does nothing and returns
		// false.
		if (this.IsModeActive())
		{
			// The Write bit is read before the pending state is cleared, because clearing it would
			// lose the bit.
			bool flag = this.IsSingleRefresh();
			pendingStep = Count2.Zero;
			pendingPermission = Permission.NonePermission;
			IShapeRange shapeRange = this.ShapeRange();
			// The staged layout is turned into a range over the workbook's shapes and compared
			// with the range the host currently reports as selected.
			IShapeRange shapeRange2 = this.SelectedShapeRange();
			if (!ShapeHelpers2.ShapeRangesEqual(shapeRange, shapeRange2))
			{
				if (this.WorkbookCommands().CanChangeSelection(shapeRange2))
				{
					this.WorkbookCommands().RaiseEvent(EventKind.WindowInfoChanging);
					this.ShapeHost().Select(shapeRange2, true);
					this.WorkbookCommands().RaiseEvent(EventKind.WindowInfoChanged);
					this.WorkbookCommands().RaiseEvent(EventKind.ShapeSelectionChanged);
				}
				else
				{
					this.WorkbookCommands().RaiseEvent(EventKind.ShapeSelectionCanceled);
				}
			}
			if (flag)
			{
				this.ShapeHost().FinishSelection(Targets.Cells | Targets.Shapes);
			}
			return true;
		}
		return false;
	}

	internal void SaveShapes()
	{
		IShapeRange shapeRange = this.SelectedShapeRange();
		this.recordedShapes = this.ShapeHost().RecordShapes(shapeRange);
	}

	internal void MoveShapes(int left, int top, int right, int bottom, LayoutRegion region)
	{
		IShapeRange shapeRange = this.SelectedShapeRange();
		// The move is computed from the shapes recorded by SaveShapes; the shape layer is
		// invalidated only when the host reports that something moved.
		if (this.ShapeHost().MoveShapes(shapeRange, this.recordedShapes, left, top, right, bottom, region))
		{
			this.WorkbookCommands().InvalidateRegion(IntRectangle.Empty, Lane.Middle, Targets.Shapes);
		}
	}

	internal void OnSelectionIdle()
	{
	}

	[System.Runtime.CompilerServices.SpecialName]
	private ChartShape GetHandleChart()
	{
		ShapeBase shapeBase = this.ChartHandleShape();
		if (shapeBase != null && shapeBase.GetShapeType() == ShapeType.Chart)
		{
			return (ChartShape)shapeBase;
		}
		return null;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private ChartShape GetSingleSelectedChart()
	{
		ShapeLayout layout = this.Selection();
		if (layout.IsSingle())
		{
			IShape shape = layout.GetFirst();
			ShapeBase shapeBase = this.FindShapeContext(shape);
			if (shapeBase != null && shapeBase.GetShapeType() == ShapeType.Chart)
			{
				return (ChartShape)shapeBase;
			}
		}
		return null;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private ChartUpdateDescriptor ChartDescriptor()
	{
		return this.chartBuilder.ModelMetrics();
	}

	[System.Runtime.CompilerServices.SpecialName]
	private IShapeRange SelectedShapeRange()
	{
		return ShapeHelpers2.GetShapeRangeFromList(this.Shapes(), this.Selection().GetItems());
	}

	[System.Runtime.CompilerServices.SpecialName]
	private ShapeBase ChartHandleShape()
	{
		return this.ChartHandle().GetCurrentWrapper();
	}

	/// <summary>
	/// Pairs with ChartInfo: this clears the staged selection with the Write bit, so
	/// FinishSelection waits until ChartInfo commits.
	/// </summary>
	bool ICellView.Chart()
	{
		return this.ApplySelectionStep(null, Count2.Four, Permission.Write, Targets.NoneTarget);
	}

	void ICellView.ChartInfo()
	{
		this.CommitSelection();
	}

	bool ICellView.TryResolveTool(out InteractionTool tool, InteractionTool parentTool, bool selecting)
	{
		tool = null;
		bool flag = chartTool.IsSelectionActive();
		bool flag2 = chartTool.IsSheetReadOnly();
		bool flag3 = chartTool.IsRangeLocked();
		// When selecting, the selection handle, parented to parentTool, is handed out only if the
		// chart tool has an active selection that is neither read-only nor locked and the chart
		// descriptor has a target. The method returns false in both cases.
		if (selecting)
		{
			if (flag && !flag2 && !flag3 && this.ChartDescriptor().HasActiveTarget())
			{
				this.SelectionHandle().SetParentTool(parentTool);
				tool = this.SelectionHandle();
			}
		}
		else
		{
			ShapeLayout layout = this.Selection();
			ChartShape chartShape = this.GetHandleChart();
			bool flag4 = layout.IsSingle();
			// A chart with a model under the handle takes the chart tool whenever the selection is
			// not a single shape.
			if (chartShape.GetChartModel() != null && !flag4)
			{
				tool = chartTool;
				return true;
			}
			// A read-only or locked sheet with no single selected shape turns chart editing off
			// and returns the chart tool.
			if ((flag2 || flag3) && !flag4)
			{
				layout.SetChartEditing(false);
				tool = chartTool;
				return true;
			}
			// From here on, true is returned with a null tool when the chart layout is dirty or
			// the workbook refuses edit mode; otherwise the method returns false.
			layout.SetChartEditing(true);
			if (chartShape.IsLayoutDirty())
			{
				return true;
			}
			if (!this.ActiveWorkbook().CanEnterEdit())
			{
				return true;
			}
		}
		return false;
	}

	bool ICellView.SelectChartShape()
	{
		ShapeBase shapeBase = this.ChartHandleShape();
		// Host pending state is cleared first. Step One with no permission then selects the
		// chart-handle shape without scrolling it into view and finishes no targets.
		this.ShapeHost().ClearPending();
		return this.ApplySelectionStep(shapeBase.GetShape(), Count2.One, Permission.NonePermission, Targets.NoneTarget);
	}

	void ICellView.Invalidate(Targets targets)
	{
		this.ShapeHost().FinishSelection(targets);
	}
}
