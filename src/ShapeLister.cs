/// <summary>
/// The selection layer over a sheet's shapes: the handles of the selected shapes, drawn above
/// every shape and hit-tested before them.
/// </summary>
internal class ShapeLister : UIElement.ElementBase
{
	private readonly ShapeBase.ShapeContainer container;

	private readonly SelectionHandles handles;

	internal ShapeLister(ShapeBase.ShapeContainer container)
	{
		this.container = container;
		this.handles = new SelectionHandles();
	}

	/// <summary>
	/// Whether the shape the item draws is in the view's selection; a view without a selection
	/// (a printed page or an image) selects nothing.
	/// </summary>
	private bool IsSelected(ShapeBase item)
	{
		ShapeLayout selection = this.container.GetSheetModel();
		return selection != null && selection.Contains(item.GetShape());
	}

	/// <summary>
	/// Draws the handles of each selected shape, back to front like the shapes.
	/// </summary>
	internal override void Render(RenderContext context)
	{
		this.CompleteFrom(context, true);
		for (int i = 0; i < this.container.GetCount(); i++)
		{
			ShapeBase item = this.container.GetItem(i);
			if (this.IsSelected(item))
			{
				item.RegisterLayout(this.handles);
				this.handles.DrawItems(context);
			}
		}
		this.DetachFrom(context, true);
	}

	/// <summary>
	/// The topmost selected shape whose handles or selection frame hold the point.
	/// </summary>
	internal ShapeBase FindShapeAt(int x, int y)
	{
		int index = this.container.GetCount();
		while (index-- > 0)
		{
			ShapeBase item = this.container.GetItem(index);
			if (!this.IsSelected(item))
			{
				continue;
			}
			item.RegisterLayout(this.handles);
			if (!this.handles.FindItemAt(x, y).IsEmpty())
			{
				return item;
			}
			item.RegisterSimpleRef(this.handles);
			if (!this.handles.FindHandleAt(x, y).IsEmpty())
			{
				return item;
			}
		}
		return null;
	}

	/// <summary>
	/// The handle under the point, of the topmost selected shape that has one there.
	/// </summary>
	internal LayoutRegion FindRegionAt(int x, int y)
	{
		int index = this.container.GetCount();
		while (index-- > 0)
		{
			ShapeBase item = this.container.GetItem(index);
			if (!this.IsSelected(item))
			{
				continue;
			}
			item.RegisterLayout(this.handles);
			LayoutRegion region = this.handles.FindItemAt(x, y);
			if (!region.IsEmpty())
			{
				return region;
			}
		}
		return LayoutRegion.Empty;
	}
}
