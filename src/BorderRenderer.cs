using System;
using System.Collections.Generic;
using SpreadsheetGear;

/// <summary>
/// The lines of a sheet view's cells: the gridlines, when the view shows them, and the cell
/// borders. No gridline is drawn inside a merged area, beside a filled cell, or across text that
/// spills over its neighbours.
/// </summary>
internal class BorderRenderer : UIElement.ElementBase
{
	/// <summary>
	/// One edge of a cell, from (x1, y1) to (x2, y2); a gridline when Style is None.
	/// </summary>
	private struct Edge
	{
		internal int X1;

		internal int Y1;

		internal int X2;

		internal int Y2;

		internal LineStyle Style;

		internal BorderWeight Weight;

		internal Color Color;
	}

	private readonly SheetRenderer renderer;

	private readonly List<Edge> edges;

	private readonly List<IntRectangle> spills;

	private Color gridlineColor;

	internal BorderRenderer(SheetRenderer renderer)
	{
		this.renderer = renderer;
		this.edges = new List<Edge>();
		this.spills = new List<IntRectangle>();
	}

	/// <summary>
	/// Collects the gridlines and borders of the cells the grid lays out.
	/// </summary>
	internal void BuildBorderGrid(RenderState state)
	{
		this.edges.Clear();
		this.spills.Clear();
		Color color;
		int colorIndex;
		bool showGridlines;
		this.renderer.GetHostView().GetGridlineColor(out color, out colorIndex, out showGridlines);
		this.gridlineColor = color;
		GridLayout layout = state.GetCellModel();
		GridParts.Track rowTrack = layout.GetRowTrack();
		GridParts.Track columnTrack = layout.GetColumnTrack();
		IRange range = state.GetRange();
		int y = layout.GetTop();
		for (int i = 0; i < rowTrack.GetCount(); i++)
		{
			GridParts rowPart = rowTrack.GetPart(i);
			int row = rowPart.GetIndex();
			int height = rowPart.GetSize();
			int x = layout.GetLeft();
			for (int j = 0; j < columnTrack.GetCount(); j++)
			{
				GridParts columnPart = columnTrack.GetPart(j);
				int column = columnPart.GetIndex();
				int width = columnPart.GetSize();
				IRange cell = range[row, column];
				if (showGridlines)
				{
					IRange area = state.ApplyCellRange(cell);
					bool filled = IsFilled(cell);
					// Right edge: only the last column of a merged area, and not beside a fill.
					if (area.Column + area.ColumnCount - 1 == column && !filled && (column == SpreadsheetLimits.MaxColumnIndex || !IsFilled(range[row, column + 1])))
					{
						this.AddGridline(x + width, y, x + width, y + height);
					}
					if (area.Row + area.RowCount - 1 == row && !filled && (row == SpreadsheetLimits.MaxRowIndex || !IsFilled(range[row + 1, column])))
					{
						this.AddGridline(x, y + height, x + width, y + height);
					}
				}
				IBorders borders = cell.Borders;
				this.AddBorder(borders[BordersIndex.EdgeLeft], x, y, x, y + height);
				this.AddBorder(borders[BordersIndex.EdgeTop], x, y, x + width, y);
				this.AddBorder(borders[BordersIndex.EdgeRight], x + width, y, x + width, y + height);
				this.AddBorder(borders[BordersIndex.EdgeBottom], x, y + height, x + width, y + height);
				x += width;
			}
			y += height;
		}
	}

	private static bool IsFilled(IRange cell)
	{
		return cell.Interior.Pattern != Pattern.None;
	}

	private void AddGridline(int x1, int y1, int x2, int y2)
	{
		Edge edge = new Edge();
		edge.X1 = x1;
		edge.Y1 = y1;
		edge.X2 = x2;
		edge.Y2 = y2;
		edge.Style = LineStyle.None;
		this.edges.Add(edge);
	}

	private void AddBorder(IBorder border, int x1, int y1, int x2, int y2)
	{
		LineStyle style = border.LineStyle;
		if (style == LineStyle.None)
		{
			return;
		}
		Edge edge = new Edge();
		edge.X1 = x1;
		edge.Y1 = y1;
		edge.X2 = x2;
		edge.Y2 = y2;
		edge.Style = style;
		edge.Weight = border.Weight;
		edge.Color = border.Color;
		this.edges.Add(edge);
	}

	/// <summary>
	/// Text spills over the bounds: the gridlines between the cells it covers are left out.
	/// </summary>
	internal void ApplyBorderRange(RenderState state, IntRectangle bounds)
	{
		this.spills.Add(bounds);
	}

	/// <summary>
	/// Draws the gridlines first and the borders over them.
	/// </summary>
	internal void Paint(RenderContext context)
	{
		this.CompleteFrom(context, true);
		LineStyle2 gridPen = context.CreateLine(context.MapColor(this.gridlineColor, true));
		for (int i = 0; i < this.edges.Count; i++)
		{
			Edge edge = this.edges[i];
			if (edge.Style == LineStyle.None && !this.IsSpilledOver(edge))
			{
				context.StrokeLine(gridPen, edge.X1, edge.Y1, edge.X2, edge.Y2);
			}
		}
		for (int i = 0; i < this.edges.Count; i++)
		{
			Edge edge = this.edges[i];
			if (edge.Style != LineStyle.None)
			{
				this.DrawBorder(context, edge);
			}
		}
		this.DetachFrom(context, true);
		this.spills.Clear();
	}

	/// <summary>
	/// A vertical gridline strictly inside spilled text, across its height.
	/// </summary>
	private bool IsSpilledOver(Edge edge)
	{
		if (edge.X1 != edge.X2)
		{
			return false;
		}
		for (int i = 0; i < this.spills.Count; i++)
		{
			IntRectangle spill = this.spills[i];
			if (edge.X1 > spill.GetLeft() && edge.X1 < spill.GetRight() && edge.Y1 >= spill.GetTop() && edge.Y2 <= spill.GetBottom())
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A border in its weight and colour (the window text colour when it has none); dashed and
	/// dotted styles are drawn as their dash pattern, a double line as two lines.
	/// </summary>
	private void DrawBorder(RenderContext context, Edge edge)
	{
		Color color = edge.Color.IsEmptyOrTransparent ? SystemColors.WindowText : edge.Color;
		int width;
		switch (edge.Weight)
		{
			case BorderWeight.Medium:
				width = Math.Max(2, context.MediumWidth());
				break;
			case BorderWeight.Thick:
				width = Math.Max(3, context.ThinWidth());
				break;
			default:
				width = Math.Max(1, context.ThickWidth());
				break;
		}
		LineStyle2 pen = context.CreateLineWithWidth(context.MapColor(color, true), width);
		bool vertical = edge.X1 == edge.X2;
		switch (edge.Style)
		{
			case LineStyle.Double:
			{
				LineStyle2 thin = context.CreateLineWithWidth(context.MapColor(color, true), 1f);
				if (vertical)
				{
					context.StrokeLine(thin, edge.X1 - 1, edge.Y1, edge.X2 - 1, edge.Y2);
					context.StrokeLine(thin, edge.X1 + 1, edge.Y1, edge.X2 + 1, edge.Y2);
				}
				else
				{
					context.StrokeLine(thin, edge.X1, edge.Y1 - 1, edge.X2, edge.Y2 - 1);
					context.StrokeLine(thin, edge.X1, edge.Y1 + 1, edge.X2, edge.Y2 + 1);
				}
				return;
			}
			case LineStyle.Dash:
				this.DrawDashed(context, pen, edge, new int[] { 3 * width, width });
				return;
			case LineStyle.Dot:
				this.DrawDashed(context, pen, edge, new int[] { width, width });
				return;
			case LineStyle.DashDot:
			case LineStyle.SlantDashDot:
				this.DrawDashed(context, pen, edge, new int[] { 3 * width, width, width, width });
				return;
			case LineStyle.DashDotDot:
				this.DrawDashed(context, pen, edge, new int[] { 3 * width, width, width, width, width, width });
				return;
			default:
				context.StrokeLine(pen, edge.X1, edge.Y1, edge.X2, edge.Y2);
				return;
		}
	}

	/// <summary>
	/// Strokes the edge as the pattern's dashes: even entries are drawn, odd entries are gaps.
	/// </summary>
	private void DrawDashed(RenderContext context, LineStyle2 pen, Edge edge, int[] pattern)
	{
		bool vertical = edge.X1 == edge.X2;
		int start = vertical ? edge.Y1 : edge.X1;
		int end = vertical ? edge.Y2 : edge.X2;
		int position = start;
		int index = 0;
		while (position < end)
		{
			int length = Math.Min(pattern[index], end - position);
			if ((index & 1) == 0)
			{
				if (vertical)
				{
					context.StrokeLine(pen, edge.X1, position, edge.X2, position + length);
				}
				else
				{
					context.StrokeLine(pen, position, edge.Y1, position + length, edge.Y2);
				}
			}
			position += length;
			index = (index + 1) % pattern.Length;
		}
	}
}
