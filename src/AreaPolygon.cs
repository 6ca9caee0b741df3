using SpreadsheetGear.Charts;
using System.Collections.Generic;

/// <summary>
/// One filled polygon of an area or filled radar series.
/// </summary>
internal struct AreaPolygon
{
	/// <summary>
	/// The polygons of one series, drawn in insertion order with the series fill and line.
	/// </summary>
	internal class PolygonBatch
	{
		private readonly List<AreaPolygon> items;

		private readonly SeriesRenderer.CartesianRenderer renderer;

		internal PolygonBatch(SeriesRenderer.CartesianRenderer renderer)
		{
			this.renderer = renderer;
			this.items = new List<AreaPolygon>();
		}

		internal void ResetCapacity(int capacity)
		{
			this.items.Clear();
			this.items.Capacity = capacity;
		}

		/// <summary>
		/// A closed polygon through the points, as a filled radar series draws its values.
		/// </summary>
		internal void AddOutline(List<GridPoint> points)
		{
			if (points.Count < 2)
			{
				return;
			}
			AreaPolygon item = new AreaPolygon();
			item.points = points.ToArray();
			this.items.Add(item);
		}

		/// <summary>
		/// The band between the value points and their base points: along the values, then back
		/// along the base.
		/// </summary>
		internal void AddArea(List<GridPoint> upper, List<GridPoint> lower)
		{
			int count = upper.Count;
			if (count < 2)
			{
				return;
			}
			GridPoint[] points = new GridPoint[count * 2];
			for (int i = 0; i < count; i++)
			{
				points[i] = upper[i];
				points[count * 2 - 1 - i] = lower[i];
			}
			AreaPolygon item = new AreaPolygon();
			item.points = points;
			this.items.Add(item);
		}

		/// <summary>
		/// Each polygon gets its own surface, filled and outlined with the series format; the
		/// surface is flushed even if drawing throws.
		/// </summary>
		internal void Render(ChartUpdateContext context)
		{
			if (this.items.Count == 0)
			{
				return;
			}
			RenderContext renderContext = context.GetRenderer();
			ChartFormat format = this.renderer.ChartFormat().GetPoints().GetPointLabelSet();
			SpreadsheetGear.Shapes.IFillFormat fillFormat = ((IChartFormat)format).Fill;
			SpreadsheetGear.Shapes.ILineFormat lineFormat = ((IChartFormat)format).Line;
			for (int i = 0; i < this.items.Count; i++)
			{
				DrawingSurface surface = renderContext.CreateSurface();
				try
				{
					surface.DrawPolygon(this.items[i].points);
					BorderStyle2 fill = context.CreateFillStyle(fillFormat, surface);
					LineStyle2 line = context.CreateLineStyle(lineFormat);
					renderContext.OutlineSurface(fill, line, surface);
				}
				finally
				{
					surface.Flush();
				}
			}
		}
	}

	private GridPoint[] points;
}
