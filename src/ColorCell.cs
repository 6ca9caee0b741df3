/*
 * Shows color choices as cells and wraps a color palette in a drop-down. Each ColorCell stores a
 * fill color, and CellFormatter decides whether it is drawn as "Automatic", "None" or a solid
 * swatch. ColorPaletteDropDown keeps no state of its own except the palette reference that
 * CreatePicker makes. Its getter and setter pairs read and write that palette directly.
 */
using System.ComponentModel.Design;
using System.Drawing;
using Color = System.Drawing.Color;
using System.Drawing.Text;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using SpreadsheetGear;

internal class ColorCell : PickerItem
{
	/// <summary>
	/// Stays Color.Empty until SetFillColor runs, and the solid-swatch case fills with whatever
	/// value is stored here.
	/// </summary>
	private Color fillColor = Color.Empty;

	internal ColorCell (int index) : base (index)
	{
	}

	[SpecialName]
	internal Color GetFillColor ()
	{
		return fillColor;
	}

	[SpecialName]
	internal void SetFillColor (Color color)
	{
		fillColor = color;
	}

	[SpecialName]
	internal int GetState ()
	{
		// Worked out by CellFormatter from this cell on each call, not stored.
		return CellFormatter.GetState (this);
	}

	[SpecialName]
	internal override string GetDisplayName ()
	{
		return CellFormatter.GetDisplayName (this);
	}

	[SpecialName]
	internal override bool HasInsetBorder ()
	{
		return false;
	}

	/// <summary>
	/// When asListItem is true, a text label is drawn; otherwise a compact glyph is drawn.
	/// highlighted is passed on to the text and outline helpers.
	/// </summary>
	internal override void DrawContent (Graphics graphics, Rectangle bounds, bool asListItem, bool highlighted)
	{
		if (CellFormatter.IsAutomatic (this))
		{
			if (asListItem)
			{
				ControlHelper.DrawCenteredText (graphics, FontStyle.Regular, bounds, "Automatic", highlighted);
			}
			else
			{
				graphics.FillRectangle (SystemBrushes.Window, bounds);
				ControlHelper.DrawCenteredText (graphics, FontStyle.Bold, bounds, "A", highlighted);
			}
		}
		else if (CellFormatter.IsNone (this))
		{
			if (asListItem)
			{
				ControlHelper.DrawCenteredText (graphics, FontStyle.Regular, bounds, "None", highlighted);
			}
			else
			{
				graphics.FillRectangle (SystemBrushes.Window, bounds);
				Pen pen = new Pen (Color.Red, 2f);
				try
				{
					// Draws a diagonal from bottom-left to top-right. Using Right - 1 and Bottom -
					// 1 keeps it inside bounds, because those edges are exclusive.
					graphics.DrawLine (pen, bounds.X, bounds.Bottom - 1, bounds.Right - 1, bounds.Top);
				}
				finally
				{
					if (pen != null)
					{
						pen.Dispose ();
					}
				}
			}
		}
		else
		{
			// The brush is disposed in finally, so its GDI handle is released even if
			// FillRectangle throws.
			SolidBrush solidBrush = new SolidBrush (GetFillColor ());
			try
			{
				graphics.FillRectangle (solidBrush, bounds);
			}
			finally
			{
				if (solidBrush != null)
				{
					solidBrush.Dispose ();
				}
			}
			// Runs after the fill, so the outline stays visible on top of it.
			DrawOutline (graphics, bounds, asListItem, highlighted);
		}
	}
}

internal class ColorPaletteDropDown : DropDownPickerControl<ColorCell>
{
	private ColorPaletteControl palette;

	[SpecialName]
	internal Color GetBackColor ()
	{
		return palette.SelectedColor;
	}

	[SpecialName]
	internal void SetBackColor (Color color)
	{
		palette.SelectedColor = color;
	}

	[SpecialName]
	internal ColorPaletteControl GetPalette ()
	{
		return palette;
	}

	[SpecialName]
	internal IColors GetColors ()
	{
		return palette.Colors;
	}

	[SpecialName]
	internal void SetColors (IColors colors)
	{
		// Only a different IColors reference is assigned and repainted.
		if (GetColors () != colors)
		{
			palette.Colors = colors;
			Invalidate ();
		}
	}

	[SpecialName]
	internal Color GetSelectionColor ()
	{
		return palette.SelectedItemColor;
	}

	[SpecialName]
	internal int GetBorderWidth ()
	{
		return palette.SelectedItemIndex;
	}

	[SpecialName]
	internal void SetBorderWidth (int value)
	{
		palette.SelectByIndex (value);
	}

	[SpecialName]
	internal override PickerControl<ColorCell> CreatePicker ()
	{
		// Every accessor below reads palette, so they all require CreatePicker to have run first.
		return palette = new ColorPaletteControl ();
	}

	[SpecialName]
	internal bool GetShowGrid ()
	{
		return palette.ShowHints;
	}

	[SpecialName]
	internal void SetShowGrid (bool value)
	{
		palette.ShowHints = value;
	}

	[SpecialName]
	internal bool GetAutoFit ()
	{
		return palette.AllowMultiple;
	}

	[SpecialName]
	internal void SetAutoFit (bool value)
	{
		palette.AllowMultiple = value;
	}
}
