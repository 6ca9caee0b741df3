using System.Collections.Generic;
using System.Drawing;
using SpreadsheetGear;
using Color = System.Drawing.Color;
using SystemColors = System.Drawing.SystemColors;

/// <summary>
/// The grid of a workbook colour palette picker (ColorPaletteControl): an Automatic and a None
/// cell on the first row, then the palette's colours eight to a row. A cell's state is the
/// palette index it stands for, AutomaticState or NoneState.
/// </summary>
internal class CellFormatter : PickerGrid<ColorCell>
{
	/// <summary>
	/// The state of the Automatic cell; the same value the window info uses for automatic
	/// gridlines.
	/// </summary>
	internal const int AutomaticState = -1;

	internal const int NoneState = -2;

	private const int Columns = 8;

	private const int PaletteRows = 7;

	/// <summary>
	/// The Automatic and None cells come first in the item list.
	/// </summary>
	private const int FirstColorIndex = 2;

	internal static readonly Size DefaultControlSize = new Size(ControlHelper.FillPickerButtonWidth * Columns + ControlHelper.DefaultPickerMargin * 2, ControlHelper.FillPickerButtonHeight * (PaletteRows + 1) + ControlHelper.DefaultPickerMargin * 2);

	private IColors colors;
	private Color automaticColor = SystemColors.WindowText;
	private bool showAutomatic = true;
	private bool showNone = true;

	internal static int GetState(ColorCell cell)
	{
		switch (cell.GetIndex())
		{
			case 0:
				return AutomaticState;
			case 1:
				return NoneState;
			default:
				return cell.GetIndex() - FirstColorIndex;
		}
	}

	internal static bool IsAutomatic(ColorCell cell)
	{
		return GetState(cell) == AutomaticState;
	}

	internal static bool IsNone(ColorCell cell)
	{
		return GetState(cell) == NoneState;
	}

	internal static string GetDisplayName(ColorCell cell)
	{
		if (IsAutomatic(cell))
		{
			return "Automatic";
		}
		if (IsNone(cell))
		{
			return "None";
		}
		return "Color " + (GetState(cell) + 1);
	}

	/// <summary>
	/// The colour the Automatic cell stands for.
	/// </summary>
	internal Color GetSelectedColor()
	{
		return automaticColor;
	}

	internal void SetSelectedColor(Color color)
	{
		automaticColor = color;
		GetItems()[0].SetFillColor(color);
	}

	internal IColors GetColors()
	{
		return colors;
	}

	/// <summary>
	/// Fills the colour cells from the palette; cells past the palette's end stay empty.
	/// </summary>
	internal void SetColors(IColors colors)
	{
		this.colors = colors;
		List<ColorCell> items = GetItems();
		for (int i = FirstColorIndex; i < items.Count; i++)
		{
			int state = i - FirstColorIndex;
			items[i].SetFillColor(colors != null && state < colors.Count ? SpreadsheetGear.Drawing.Color.GetDrawingColor(colors[state]) : Color.Empty);
		}
	}

	internal bool GetShowAutomatic()
	{
		return showAutomatic;
	}

	internal void SetShowAutomatic(bool value)
	{
		showAutomatic = value;
		GetItems()[0].SetVisible(value);
	}

	internal bool GetShowNone()
	{
		return showNone;
	}

	internal void SetShowNone(bool value)
	{
		showNone = value;
		GetItems()[1].SetVisible(value);
	}

	internal override List<ColorCell> CreateItems()
	{
		int margin = ControlHelper.DefaultPickerMargin;
		int width = ControlHelper.FillPickerButtonWidth;
		int height = ControlHelper.FillPickerButtonHeight;
		List<ColorCell> items = new List<ColorCell>(FirstColorIndex + Columns * PaletteRows);
		for (int index = 0; index < FirstColorIndex + Columns * PaletteRows; index++)
		{
			int position = ToPosition(index);
			ColorCell cell = new ColorCell(index);
			cell.SetBounds(new Rectangle(margin + position % Columns * width, margin + position / Columns * height, width, height));
			items.Add(cell);
		}
		items[0].SetFillColor(automaticColor);
		items[0].SetVisible(showAutomatic);
		items[1].SetVisible(showNone);
		return items;
	}

	/// <summary>
	/// Moves through the grid of positions; the empty rest of the first row and hidden cells are
	/// skipped to the first colour going forward and to the cell before them going back.
	/// </summary>
	internal override int NavigateIndex(int index, bool vertical, bool forward)
	{
		int position = ControlHelper.NavigateGrid(ToPosition(index), PaletteRows + 1, Columns, vertical, forward);
		if (position >= FirstColorIndex && position < Columns)
		{
			position = forward ? Columns : FirstColorIndex - 1;
		}
		index = ToIndex(position);
		if (index == 1 && !showNone)
		{
			index = forward ? FirstColorIndex : 0;
		}
		if (index == 0 && !showAutomatic)
		{
			index = forward ? (showNone ? 1 : FirstColorIndex) : FirstColorIndex + Columns * PaletteRows - 1;
		}
		return index;
	}

	private static int ToPosition(int index)
	{
		return index < FirstColorIndex ? index : index - FirstColorIndex + Columns;
	}

	private static int ToIndex(int position)
	{
		return position < Columns ? position : position - Columns + FirstColorIndex;
	}
}
