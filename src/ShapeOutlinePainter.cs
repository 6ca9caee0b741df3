using SpreadsheetGear.Shapes;

/// <summary>
/// Paints one shape on its own, as an image of the shape: the shape is placed in a shape
/// container of its own, laid out and drawn. Nothing is selected and no window takes part.
/// </summary>
internal class ShapeOutlinePainter : IShapeSelector
{
	private readonly IShape shape;

	private readonly ShapeBase.ShapeContainer container;

	private RenderContext context;

	private BorderFlag parts = BorderFlag.All;

	private ViewFlags view = ViewFlags.Full;

	internal ShapeOutlinePainter(IShape shape)
	{
		this.shape = shape;
		container = new ShapeBase.ShapeContainer(this);
		container.DisableInitialPass(true);
	}

	/// <summary>
	/// Draws the shape into imageRect; drawing stays within shapeRect.
	/// </summary>
	internal void Paint(RenderContext context, IntRectangle shapeRect, IntRectangle imageRect)
	{
		this.context = context;
		try
		{
			container.SetBounds(shapeRect.GetX(), shapeRect.GetY(), shapeRect.GetWidth(), shapeRect.GetHeight());
			container.AddShape(shape, imageRect, shapeRect);
			container.Draw(context);
			container.Render(context);
			container.ClearItems(context, false);
		}
		finally
		{
			this.context = null;
		}
	}

	void IShapeSelector.SetBorderFlag(BorderFlag type)
	{
		parts |= type;
	}

	void IShapeSelector.SetViewFlags(ViewFlags value)
	{
		view |= value;
	}

	/// <summary>
	/// The standard views of the container draw the shape; no window supplies its own.
	/// </summary>
	LockableControlShape IShapeSelector.CreateShape(ShapeBase.ShapeContainer dragType, IShape copyShape)
	{
		return null;
	}

	LockableControlShape IShapeSelector.CopyShape(ShapeBase.ShapeContainer dragType, IShape copyShape)
	{
		return null;
	}

	ViewMetrics IShapeSelector.GetViewMetrics()
	{
		return context == null ? null : context.Metrics();
	}

	bool IShapeSelector.IsShapeSelectable(IShape pickShape)
	{
		return true;
	}

	/// <summary>
	/// No sheet layout stands behind a lone shape.
	/// </summary>
	ShapeLayout IShapeSelector.GetShapeLayout()
	{
		return null;
	}

	BorderFlag IShapeSelector.GetBorderFlag()
	{
		return parts;
	}

	ViewFlags IShapeSelector.GetViewFlags(bool enabledAloneOnly)
	{
		return view;
	}

	void IShapeSelector.GetSelectionState(IShape shape, out bool uiCurrentlySelected, out bool uiRequiresSelection)
	{
		uiCurrentlySelected = false;
		uiRequiresSelection = false;
	}

	/// <summary>
	/// An image has no selection.
	/// </summary>
	void IShapeSelector.ClearSelection()
	{
	}

	bool IShapeSelector.CanCopy(IShape copyShape)
	{
		return false;
	}

	/// <summary>
	/// The image is drawn once, so there is no view to invalidate.
	/// </summary>
	void IShapeSelector.Invalidate()
	{
	}
}
