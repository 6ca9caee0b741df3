/*
 * Records rectangles to draw for a cartesian series renderer and draws them as a batch. Each
 * ShapeDrawItem is a value holding integer bounds, two float values and a style index; AddShape
 * fills a copy of Empty and appends it. RenderShapes goes through the items in order. For each one
 * it looks up a per-point format by style index, falls back to the point label set's fill and
 * line, then draws the rectangle on a new surface that is flushed even when drawing throws.
 */
using SpreadsheetGear.Charts;
using System.Collections.Generic;

internal struct ShapeDrawItem
{
	internal class ShapeBatch
	{
		private readonly List<ShapeDrawItem> items;

		private readonly SeriesRenderer.CartesianRenderer renderer;

		internal ShapeDrawItem GetShapeAt(int index)
		{
			return this.items[index];
		}

		internal int GetCount()
		{
			return this.items.Count;
		}

		internal void Clear()
		{
			this.items.Clear();
		}

		/// <summary>
		/// Clearing first matters because List refuses a capacity below its current Count.
		/// </summary>
		internal void ResetCapacity(int capacity)
		{
			this.Clear();
			this.items.Capacity = capacity;
		}

		internal void RenderShapes(ChartUpdateContext context)
		{
			int num = this.GetCount();
			// An empty batch returns before the renderer or any formats are read.
			if (num <= 0)
			{
				return;
			}
			RenderContext renderContext = context.GetRenderer();
			ChartRecords.ChartRecord.DataPoint.DataPointCollection points = this.renderer.ChartFormat().GetPoints();
			ChartFormat format = points.GetPointLabelSet();
			SpreadsheetGear.Shapes.IFillFormat fillFormat = ((IChartFormat)format).Fill;
			SpreadsheetGear.Shapes.ILineFormat lineFormat = ((IChartFormat)format).Line;
			for (int i = 0; i < num; i++)
			{
				ShapeDrawItem item = this.items[i];
				SpreadsheetGear.Shapes.IFillFormat pointFill;
				SpreadsheetGear.Shapes.ILineFormat pointLine;
				// A point-specific format, when one exists for this style index, overrides the
				// label set's shared fill and line.
				IChartFormat chartFormat = points.GetPointWidth(item.GetStyleIndex(), true, false, false);
				if (chartFormat != null)
				{
					pointFill = chartFormat.Fill;
					pointLine = chartFormat.Line;
				}
				else
				{
					pointFill = fillFormat;
					pointLine = lineFormat;
				}
				int num2 = item.GetLeft();
				int num3 = item.GetTop();
				int num4 = item.GetWidth();
				int num5 = item.GetHeight();
				float num6 = item.GetStartValue();
				float num7 = item.GetEndValue();
				// Each item gets its own surface, and the finally block flushes it even if
				// building styles or outlining throws.
				DrawingSurface surface = renderContext.CreateSurface();
				try
				{
					surface.DrawRectangle(num2, num3, num4, num5, num6, num7);
					BorderStyle2 fill = context.CreateFillStyle(pointFill, surface);
					LineStyle2 line = context.CreateLineStyle(pointLine);
					renderContext.OutlineSurface(fill, line, surface);
				}
				finally
				{
					surface.Flush();
				}
			}
		}

		internal void AddShape(int left, int top, int width, int height, float startValue, float endValue, int styleIndex)
		{
			// The item is a struct copy, so it is filled in before Add copies it into the list.
			ShapeDrawItem item = ShapeDrawItem.Empty;
			item.SetShapeValues(left, top, width, height, startValue, endValue, styleIndex);
			this.items.Add(item);
		}

		internal ShapeBatch(SeriesRenderer.CartesianRenderer renderer)
		{
			this.renderer = renderer;
			this.items = new List<ShapeDrawItem>();
		}
	}

	/// <summary>
	/// Default instance with all fields zero, used as the starting value for new items.
	/// </summary>
	internal static readonly ShapeDrawItem Empty;

	private IntRectangle bounds;

	private float startValue;

	private float endValue;

	private int styleIndex;

	internal int GetLeft()
	{
		return this.bounds.GetX();
	}

	internal int GetTop()
	{
		return this.bounds.GetY();
	}

	internal int GetWidth()
	{
		return this.bounds.GetWidth();
	}

	internal int GetHeight()
	{
		return this.bounds.GetHeight();
	}

	internal int GetStyleIndex()
	{
		return this.styleIndex;
	}

	internal float GetStartValue()
	{
		return this.startValue;
	}

	internal float GetEndValue()
	{
		return this.endValue;
	}

	internal void SetShapeValues(int left, int top, int width, int height, float startValue, float endValue, int styleIndex)
	{
		this.bounds.SetX(left);
		this.bounds.SetY(top);
		this.bounds.SetWidth(width);
		this.bounds.SetHeight(height);
		this.startValue = startValue;
		this.endValue = endValue;
		this.styleIndex = styleIndex;
	}
}
