using System;
using System.Collections.Generic;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;

/// <summary>
/// The comments laid out over a sheet view, each with the cell it belongs to: on screen every such
/// cell shows a small marker in its top-right corner, the point a shown comment's leader line
/// runs to.
/// </summary>
internal class ShapeLayer : UIElement.ElementBase
{
	/// <summary>
	/// One comment of the pass and the corner of its cell in view pixels.
	/// </summary>
	internal class ShapeItem : IProvider
	{
		private readonly IShape shape;

		private readonly GridPoint corner;

		internal ShapeItem(IShape shape, GridPoint corner)
		{
			this.shape = shape;
			this.corner = corner;
		}

		internal IShape Shape()
		{
			return this.shape;
		}

		GridPoint IProvider.GetAnchorPoint()
		{
			return this.corner;
		}
	}

	private readonly SheetRenderer renderer;

	private readonly List<ShapeItem> items;

	private ShapeItem current;

	internal ShapeLayer(SheetRenderer renderer)
	{
		this.renderer = renderer;
		this.items = new List<ShapeItem>();
	}

	/// <summary>
	/// Forgets the comments of the last pass; the shapes are laid out again after this.
	/// </summary>
	internal void Reset()
	{
		this.items.Clear();
		this.current = null;
	}

	/// <summary>
	/// Takes the next shape the sheet lays out; a comment becomes the current item, placed at the
	/// top-right corner of its cell with the metrics of the pass.
	/// </summary>
	internal void AddShape(IShape shape, CellRange area)
	{
		this.current = null;
		DrawingTypes.ShapeImpl impl = shape as DrawingTypes.ShapeImpl;
		ShapeNote note = (impl != null) ? impl.Note : null;
		ShapeBase.ShapeContainer container = this.renderer.GetLayoutRenderer();
		ViewMetrics metrics = container.GetHostLayer();
		if (note == null || metrics == null)
		{
			return;
		}
		Worksheet2 sheet = impl.Worksheet;
		// ShapeNote's GetColumn gives the row and GetRow the column.
		int row = note.GetColumn();
		int column = note.GetRow();
		// ViewMetrics' GetRowPosition measures along the columns, GetColumnPosition along the rows.
		int x = container.GetBoundsLeft() + (int)Math.Round(metrics.GetRowPosition(sheet, column + 1));
		int y = container.GetBoundsTop() + (int)Math.Round(metrics.GetColumnPosition(sheet, row));
		this.current = new ShapeItem(shape, new GridPoint(x, y));
		this.items.Add(this.current);
	}

	internal ShapeItem CurrentItem()
	{
		return this.current;
	}

	/// <summary>
	/// Draws the comment markers: a small red triangle in the top-right corner of each cell.
	/// </summary>
	internal void Paint2(RenderContext context)
	{
		if (this.items.Count == 0)
		{
			return;
		}
		this.CompleteFrom(context, true);
		int size = context.Metrics().GetIndentFromPosition(4.0);
		BorderStyle2 fill = context.CreateSolidFill(Colors.Red);
		for (int i = 0; i < this.items.Count; i++)
		{
			GridPoint corner = ((IProvider)this.items[i]).GetAnchorPoint();
			int x = corner.GetX();
			int y = corner.GetY();
			context.FillPolygon(fill, new GridPoint[]
			{
				new GridPoint(x - size, y),
				new GridPoint(x, y),
				new GridPoint(x, y + size)
			});
		}
		this.DetachFrom(context, true);
	}
}
