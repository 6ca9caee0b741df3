using System.Collections.Generic;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Shapes;

/// <summary>
/// The shapes a sheet view has selected, in the order they were selected, and whether the one
/// selected chart is being edited (its elements take the mouse and keys).
/// </summary>
internal class ShapeLayout
{
	private readonly List<IShape> items = new List<IShape>();

	private bool chartEditing;

	internal List<IShape> GetItems()
	{
		return this.items;
	}

	internal bool HasSelection()
	{
		return this.items.Count > 0;
	}

	internal bool IsSingle()
	{
		return this.items.Count == 1;
	}

	internal bool Contains(IShape shape)
	{
		return this.items.Contains(shape);
	}

	/// <summary>
	/// The first shape selected, or null.
	/// </summary>
	internal IShape GetFirst()
	{
		if (this.items.Count == 0)
		{
			return null;
		}
		return this.items[0];
	}

	/// <summary>
	/// The shape selected last, or null.
	/// </summary>
	internal IShape ActiveShape()
	{
		if (this.items.Count == 0)
		{
			return null;
		}
		return this.items[this.items.Count - 1];
	}

	/// <summary>
	/// Name of the one selected shape; empty for none or several.
	/// </summary>
	internal string GetText()
	{
		if (this.items.Count == 1)
		{
			return this.items[0].Name;
		}
		return "";
	}

	/// <summary>
	/// Name of the shape selected last; empty when none is.
	/// </summary>
	internal string GetName()
	{
		IShape shape = this.ActiveShape();
		if (shape == null)
		{
			return "";
		}
		return shape.Name;
	}

	internal void Add(IShape shape)
	{
		if (shape != null && !this.items.Contains(shape))
		{
			this.items.Add(shape);
		}
	}

	internal void AddRange(IShapeRange shapes)
	{
		for (int i = 0; i < shapes.Count; i++)
		{
			this.Add(shapes[i]);
		}
	}

	/// <summary>
	/// Empties the selection, ending a chart edit when endEdit is set; returns whether a shape was
	/// removed.
	/// </summary>
	internal bool Clear(bool endEdit)
	{
		bool changed = this.items.Count > 0;
		this.items.Clear();
		if (endEdit)
		{
			this.chartEditing = false;
		}
		return changed;
	}

	/// <summary>
	/// Makes the shape the only one selected (none for null); returns whether the selection
	/// changed.
	/// </summary>
	internal bool Select(IShape shape, bool endEdit)
	{
		if (shape != null && this.items.Count == 1 && this.items[0] == shape)
		{
			return false;
		}
		bool changed = this.Clear(endEdit);
		if (shape != null)
		{
			this.items.Add(shape);
			changed = true;
		}
		return changed;
	}

	/// <summary>
	/// Adds the shape, or removes it when selected; returns whether the selection changed.
	/// </summary>
	internal bool Toggle(IShape shape, bool endEdit)
	{
		if (shape == null)
		{
			return false;
		}
		if (endEdit)
		{
			this.chartEditing = false;
		}
		if (this.items.Remove(shape))
		{
			return true;
		}
		this.items.Add(shape);
		return true;
	}

	internal void SetChartEditing(bool editing)
	{
		this.chartEditing = editing;
	}

	/// <summary>
	/// Whether the chart is the one selected chart and is being edited.
	/// </summary>
	internal bool ContainsChart(IChart chart)
	{
		return this.chartEditing && this.GetEditedChart() == chart;
	}

	internal ChartAdapter GetChartAdapter()
	{
		return (ChartAdapter)this.GetEditedChart();
	}

	/// <summary>
	/// A shape shows when it is visible, or when it is selected (a hidden comment being edited).
	/// </summary>
	internal bool IsShapeVisible(IShape shape)
	{
		return shape.Visible || this.items.Contains(shape);
	}

	private IChart GetEditedChart()
	{
		if (this.items.Count == 1 && this.items[0].HasChart)
		{
			return this.items[0].Chart;
		}
		return null;
	}
}
