using System.Collections.Generic;
using SpreadsheetGear;

/// <summary>
/// One colour the AutoFilter menu offers for filtering by cell or font colour.
/// </summary>
internal class ColorChoice
{
	private PatternFill fill;

	internal ColorChoice(PatternFill fill)
	{
		this.fill = fill;
	}

	internal PatternFill GetFill()
	{
		return fill;
	}

	/// <summary>
	/// The colour for painting the menu swatch.
	/// </summary>
	internal System.Drawing.Color GetColor()
	{
		return SpreadsheetGear.Drawing.Color.GetDrawingColor(fill.get_Color());
	}

	/// <summary>
	/// The distinct cell or font colours of a filter column. Cells are added while the column is
	/// scanned; Complete then builds the choices in the order the colours first appear. The
	/// default colour (no fill, automatic font colour) is not a choice; HasDefault tells whether a
	/// cell had it.
	/// </summary>
	internal class ColorChoiceList
	{
		private List<Color> scanned = new List<Color>();
		private bool scannedDefault;
		private List<ColorChoice> choices = new List<ColorChoice>();
		private bool hasDefault;

		internal void Clear()
		{
			scanned.Clear();
			scannedDefault = false;
			choices.Clear();
			hasDefault = false;
		}

		internal void AddCellColor(IWorksheet sheet, IRange cell)
		{
			IInterior interior = cell.Interior;
			if (interior.Pattern == Pattern.None)
			{
				scannedDefault = true;
			}
			else
			{
				scanned.Add(interior.Color);
			}
		}

		/// <summary>
		/// An automatic font colour shows as the window text colour, so that colour counts as the
		/// default.
		/// </summary>
		internal void AddFontColor(IWorksheet sheet, IRange cell)
		{
			Color color = cell.Font.Color;
			if (color.ToArgb() == SystemColors.WindowText.ToArgb())
			{
				scannedDefault = true;
			}
			else
			{
				scanned.Add(color);
			}
		}

		/// <summary>
		/// Colours are compared by ARGB value.
		/// </summary>
		internal void Complete()
		{
			choices.Clear();
			HashSet<int> seen = new HashSet<int>();
			foreach (Color color in scanned)
			{
				if (seen.Add(color.ToArgb()))
				{
					choices.Add(new ColorChoice(new PatternFill(color)));
				}
			}
			hasDefault = scannedDefault;
			scanned.Clear();
		}

		internal bool HasChoices()
		{
			return choices.Count > 0;
		}

		internal bool HasDefault()
		{
			return hasDefault;
		}

		internal int Count()
		{
			return choices.Count;
		}

		internal ColorChoice GetChoice(int index)
		{
			return choices[index];
		}
	}
}
