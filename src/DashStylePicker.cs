using System.Drawing;
using SpreadsheetGear.Shapes;

/// <summary>
/// Picker of a line dash style.
/// </summary>
internal class DashStylePicker : PickerControl<DashStyleItem>
{
	private DashStyleGrid grid;

	public DashStylePicker()
	{
	}

	internal override PickerGrid<DashStyleItem> CreateProvider()
	{
		return grid = new DashStyleGrid();
	}

	/// <summary>
	/// Solid when nothing is selected.
	/// </summary>
	internal LineDashStyle GetDashStyle()
	{
		DashStyleItem item = GetSelectedItem();
		if (item == null)
		{
			return LineDashStyle.Solid;
		}
		return item.GetDashStyle();
	}

	internal void SetDashStyle(LineDashStyle dashStyle)
	{
		ApplySelection(item => item.GetDashStyle() == dashStyle);
	}

	/// <summary>
	/// Repaints only when the colour really changes.
	/// </summary>
	internal void SetLineColor(Color color)
	{
		if (grid.GetLineColor() != color)
		{
			grid.SetLineColor(color);
			RefreshAll();
		}
	}

	protected override Size DefaultSize
	{
		get { return DashStyleGrid.PickerSize; }
	}
}
