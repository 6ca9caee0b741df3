using System.Collections.Generic;
using System.Drawing;
using SpreadsheetGear.Shapes;

/// <summary>
/// The line dash styles one below the other, drawn in the line's colour.
/// </summary>
internal class DashStyleGrid : PickerGrid<DashStyleItem>
{
	private const int ItemWidth = 120;

	private const int ItemHeight = 16;

	/// <summary>
	/// Array order sets both the top-to-bottom display order and each item's index, so reordering
	/// changes which style an index means.
	/// </summary>
	private static readonly LineDashStyle[] DashStyles = new LineDashStyle[]
	{
		LineDashStyle.Solid,
		LineDashStyle.RoundDot,
		LineDashStyle.SquareDot,
		LineDashStyle.Dash,
		LineDashStyle.DashDot,
		LineDashStyle.LongDash,
		LineDashStyle.LongDashDot,
		LineDashStyle.LongDashDotDot,
		LineDashStyle.DashDotDot,
		LineDashStyle.SysDash,
		LineDashStyle.SysDot,
		LineDashStyle.SysDashDot
	};

	/// <summary>
	/// One 16-pixel row per style plus a margin above and below: 12 × 16 = 192, plus twice the
	/// margin.
	/// </summary>
	internal static readonly Size PickerSize = new Size(ItemWidth + ControlHelper.DefaultPickerMargin * 2, ItemHeight * DashStyles.Length + ControlHelper.DefaultPickerMargin * 2);

	private Color lineColor = SystemColors.WindowText;

	internal Color GetLineColor()
	{
		return lineColor;
	}

	internal void SetLineColor(Color color)
	{
		lineColor = color;
	}

	internal override List<DashStyleItem> CreateItems()
	{
		List<DashStyleItem> items = new List<DashStyleItem>(DashStyles.Length);
		for (int i = 0; i < DashStyles.Length; i++)
		{
			DashStyleItem item = new DashStyleItem(this, i, DashStyles[i]);
			item.SetBounds(new Rectangle(ControlHelper.DefaultPickerMargin, ControlHelper.DefaultPickerMargin + i * ItemHeight, ItemWidth, ItemHeight));
			items.Add(item);
		}
		return items;
	}

	internal override int NavigateIndex(int index, bool vertical, bool forward)
	{
		// The styles form a single column, so the call always passes true rather than the caller's
		// flag.
		return ControlHelper.NavigateGrid(index, DashStyles.Length, 1, true, forward);
	}
}
