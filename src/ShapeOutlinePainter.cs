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

	private IntRectangle shapeRect;

	private IntRectangle imageRect;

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
			this.shapeRect = shapeRect;
			this.imageRect = imageRect;
			// Drawing with the full view flags rebuilds the container, which lays the shape out
			// through EnumerateShapes.
			container.Draw(context);
			container.Render(context);
			container.ClearItems(context, false);
		}
		finally
		{
			this.context = null;
		}
	}

	void IShapeSelector.ClearChartFlags(BorderFlag flags)
	{
		parts &= ~flags;
	}

	void IShapeSelector.ClearViewFlags(ViewFlags flags)
	{
		view &= ~flags;
	}

	/// <summary>
	/// The standard views of the container draw the shape; no window supplies its own.
	/// </summary>
	LockableControlShape IShapeSelector.CreateCustomShape(ShapeBase.ShapeContainer container, IShape shape)
	{
		return null;
	}

	LockableControlShape IShapeSelector.CreateFormControl(ShapeBase.ShapeContainer container, IShape shape)
	{
		return null;
	}

	ViewMetrics IShapeSelector.BeginGraphics()
	{
		return context == null ? null : context.Metrics();
	}

	/// <summary>
	/// The metrics are the context's own, so there is nothing to give back.
	/// </summary>
	void IShapeSelector.EndGraphics()
	{
	}

	bool IShapeSelector.IsShapeAllowed(IShape shape)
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

	BorderFlag IShapeSelector.GetChartFlags()
	{
		return parts;
	}

	ViewFlags IShapeSelector.GetViewFlags(bool resetBackground)
	{
		return view;
	}

	void IShapeSelector.GetLockState(IShape shape, out bool isLocked, out bool isHidden)
	{
		isLocked = false;
		isHidden = false;
	}

	/// <summary>
	/// The lone shape is the only one laid out, over the image bounds.
	/// </summary>
	void IShapeSelector.EnumerateShapes()
	{
		container.AddShape(shape, imageRect, shapeRect);
	}

	/// <summary>
	/// An image of the shape always shows it.
	/// </summary>
	bool IShapeSelector.ShouldPrint(IShape shape)
	{
		return true;
	}
}
