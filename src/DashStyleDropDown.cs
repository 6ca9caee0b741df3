using System.Drawing;
using SpreadsheetGear.Shapes;

/// <summary>
/// Drop-down of the line dash styles (the dash style of a line's format page).
/// </summary>
internal class DashStyleDropDown : DropDownPickerControl<DashStyleItem>
{
	private DashStylePicker picker;

	public DashStyleDropDown()
	{
	}

	internal override PickerControl<DashStyleItem> CreatePicker()
	{
		return picker = new DashStylePicker();
	}

	internal LineDashStyle GetDashStyle()
	{
		return picker.GetDashStyle();
	}

	internal void SetDashStyle(LineDashStyle dashStyle)
	{
		picker.SetDashStyle(dashStyle);
		Invalidate();
	}

	/// <summary>
	/// The colour the samples are drawn in, on the button and in the drop-down.
	/// </summary>
	internal void SetLineColor(Color color)
	{
		picker.SetLineColor(color);
		Invalidate();
	}
}
