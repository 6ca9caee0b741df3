/*
 * Picks a cell colour from a grid of swatches. ColorSwatchControl builds a ThemeColorPalette as
 * its grid and forwards most accessors to it. ColorSwatchItem holds one swatch's value, and
 * ColorDropDownControl wraps a ColorSwatchControl in a drop-down and forwards to it in turn. A
 * swatch holds either an explicit ColorValue or a theme scheme index; both are resolved through
 * the palette's workbook theme state when drawn, named or turned into a ColorValue2. Setting a
 * selected colour or style passes a one-shot match object to ApplySelection, which checks the
 * swatch it accepts.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal class ColorSwatchControl : PickerControl<ColorSwatchItem>
{
	/// <summary>
	/// The same object CreateProvider returns as the grid, kept with its concrete type so the
	/// palette-only getters and setters can be reached.
	/// </summary>
	private ThemeColorPalette palette;

	/// <summary>
	/// The default size is the palette's fixed size, so the control starts out fitted to the swatch
	/// grid.
	/// </summary>
	protected override Size DefaultSize
	{
		[System.Runtime.CompilerServices.SpecialName]
		get
		{
			return ThemeColorPalette.PaletteSize;
		}
	}

	public ColorSwatchControl()
	{
	}

	internal override PickerGrid<ColorSwatchItem> CreateProvider()
	{
		// Keeps the created grid so the accessors can reach the palette. Those accessors need
		// CreateProvider to have run first.
		return palette = new ThemeColorPalette();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal Color GetColor()
	{
		return palette.GetSelectedColor();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetColor(Color value)
	{
		palette.SetSelectedColor(value);
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal Workbook2 GetSelection()
	{
		return palette.GetThemeSource();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool GetAllowAutomatic()
	{
		return palette.GetIsDocumentTheme();
	}

	/// <summary>
	/// Retargets the palette only when the workbook or the document-theme flag differs from what it
	/// already holds. Calling again with the same pair neither resets the theme nor repaints.
	/// </summary>
	internal void SetSelection(Workbook2 workbook, bool isDocumentTheme)
	{
		if (GetSelection() != workbook || palette.GetIsDocumentTheme() != isDocumentTheme)
		{
			palette.SetTheme(workbook, isDocumentTheme);
			Invalidate();
		}
	}

	/// <summary>
	/// With no swatch checked the result is a ColorValue wrapping Colors.Empty, not null.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal ColorValue GetSelectedColor()
	{
		ColorSwatchItem item = GetCheckedSwatch();
		if (item != null)
		{
			return item.GetColor();
		}
		return new ColorValue(SpreadsheetGear.Colors.Empty);
	}

	/// <summary>
	/// Checks the first visible swatch whose color equals the value. The more-colors item takes on
	/// the value first, so it matches when no visible swatch earlier in the order does.
	/// selectionChanged is raised when the checked swatch changes, or when the more-colors swatch
	/// stays checked with a new colour.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetSelectedColor(ColorValue value)
	{
		// One state object backs the predicate for the whole ApplySelection call, so once one
		// swatch sets matchFound no later swatch can match.
		ColorMatchState state = new ColorMatchState();
		state.targetColor = value;
		state.matchFound = false;
		state.changed = false;
		// ApplySelection raises selectionChanged when another swatch gets checked; a new colour on
		// the more-colors swatch that stays checked is raised here.
		if (!ApplySelection(new Predicate<ColorSwatchItem>(state.Matches)) && state.changed)
		{
			OnSelectionChanged(EventArgs.Empty);
		}
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal ColorValue2 GetSelectedStyle()
	{
		ColorSwatchItem item = GetCheckedSwatch();
		if (item != null)
		{
			return item.GetStyle();
		}
		// With nothing checked the result is an empty colour, with the palette's document-theme
		// flag passed as the second argument.
		return ColorValue2.FromColor(SpreadsheetGear.Colors.Empty, GetAllowAutomatic());
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetSelectedStyle(ColorValue2 value)
	{
		// Works like SetSelectedColor but compares ColorValue2 styles, which also lets the
		// automatic swatch match.
		StructMatchState state = new StructMatchState();
		state.targetValue = value;
		state.matchFound = false;
		state.changed = false;
		// ApplySelection raises selectionChanged when another swatch gets checked; a new colour on
		// the more-colors swatch that stays checked is raised here.
		if (!ApplySelection(new Predicate<ColorSwatchItem>(state.Matches)) && state.changed)
		{
			OnSelectionChanged(EventArgs.Empty);
		}
	}

	/// <summary>
	/// The three Use pairs below toggle which special swatches the palette shows: UseTint the
	/// automatic swatch, UseShade the none swatch and UseOutline the more-colors swatch.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal bool GetUseTint()
	{
		return palette.GetAutomaticVisible();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetUseTint(bool value)
	{
		palette.SetAutomaticVisible(value);
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool GetUseShade()
	{
		return palette.GetNoneVisible();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetUseShade(bool value)
	{
		palette.SetNoneVisible(value);
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool GetUseOutline()
	{
		return palette.GetMoreColorsVisible();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetUseOutline(bool value)
	{
		palette.SetMoreColorsVisible(value);
	}

	/// <summary>
	/// Can return null; both callers above treat that as nothing selected.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	private ColorSwatchItem GetCheckedSwatch()
	{
		return GetSelectedItem();
	}

	private sealed class ColorMatchState
	{
		public ColorValue targetColor;

		public bool matchFound;

		public bool changed;

		/// <summary>
		/// Hidden swatches other than more-colors never match. Example with target red and a
		/// visible red swatch ahead of more-colors: that swatch returns true and sets matchFound.
		/// More-colors is then still set to red but returns false, so changed stays false. With no
		/// red swatch, more-colors matches and changed becomes true.
		/// </summary>
		internal bool Matches(ColorSwatchItem item)
		{
			bool matches = false;
			bool isMoreColors = ThemeColorPalette.IsMoreColorsItem(item);
			if (item.GetVisible() | isMoreColors)
			{
				if (isMoreColors)
				{
					// The more-colors swatch is overwritten with the target on every pass, even
					// when an earlier swatch already matched, so it ends up holding the last value
					// set.
					item.SetColor(targetColor);
				}
				// !matchFound limits a true result to the first match, because matchFound is
				// shared across calls.
				matches = !matchFound && item.GetColor().Equals(targetColor);
				if (isMoreColors & matches)
				{
					changed = true;
				}
			}
			matchFound |= matches;
			return matches;
		}
	}

	private sealed class StructMatchState
	{
		public ColorValue2 targetValue;

		public bool matchFound;

		public bool changed;

		internal bool Matches(ColorSwatchItem item)
		{
			bool matches = false;
			bool isMoreColors = ThemeColorPalette.IsMoreColorsItem(item);
			bool isAutomatic = ThemeColorPalette.IsAutomaticItem(item);
			if (item.GetVisible() | isMoreColors)
			{
				if (isMoreColors)
				{
					item.SetStyle(targetValue);
				}
				// The automatic swatch matches any automatic target whatever style it holds. Other
				// swatches, and the automatic one for a non-automatic target, compare styles with
				// Equals.
				matches = !matchFound && ((isAutomatic && targetValue.IsAutomatic()) || item.GetStyle().Equals(targetValue));
				if (isMoreColors & matches)
				{
					changed = true;
				}
			}
			matchFound |= matches;
			return matches;
		}
	}
}
/// <summary>
/// One swatch in the palette grid; the owning palette supplies the workbook and document-theme flag
/// used to resolve its colour.
/// </summary>
internal class ColorSwatchItem : PickerItem
{
	/// <summary>
	/// Says which field holds the swatch's value: color for Explicit, themeIndex for ThemeIndex.
	/// Each setter below switches it.
	/// </summary>
	internal enum ColorSource : int
	{
		Explicit = 0,
		ThemeIndex = 1,
	}

	private ThemeColorPalette palette;

	private ColorSource source;

	/// <summary>
	/// Starts as Colors.Empty, so an explicit swatch that was never set reports an empty colour.
	/// </summary>
	private ColorValue color = new ColorValue(SpreadsheetGear.Colors.Empty);

	/// <summary>
	/// Read by GetColor and GetStyle only while source is ThemeIndex.
	/// </summary>
	private SpreadsheetGear.Themes.ColorSchemeIndex themeIndex;

	internal ColorSwatchItem(int index, ThemeColorPalette palette)
		: base(index)
	{
		this.palette = palette;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private Workbook2 GetWorkbook()
	{
		return palette.GetThemeSource();
	}

	/// <summary>
	/// Every swatch except the more-colors one reports enabled.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal override bool IsEnabled()
	{
		return !ThemeColorPalette.IsMoreColorsItem(this);
	}

	[System.Runtime.CompilerServices.SpecialName]
	private bool IsDocumentTheme()
	{
		return palette.GetIsDocumentTheme();
	}

	/// <summary>
	/// The more-colors swatch opens a full colour dialog instead of going straight to the base
	/// rule; other swatches use the base rule. Cancelling returns false, and OK returns true
	/// whether or not the colour changed.
	/// </summary>
	internal override bool CanSelect()
	{
		if (ThemeColorPalette.IsMoreColorsItem(this))
		{
			ColorDialog dialog = new ColorDialog();
			ColorSwatchItem current = palette.GetCheckedItem();
			if (current != null && GetWorkbook() != null)
			{
				// Resolving the current color needs a workbook, so without one the dialog
				// starts from its default color.
				dialog.Color = SpreadsheetGear.Drawing.Color.GetDrawingColor(current.GetColor().Resolve(GetWorkbook().GetThemeState()));
			}
			dialog.FullOpen = true;
			if (dialog.ShowDialog() != DialogResult.OK)
			{
				return false;
			}
			ColorValue selectedColor = new ColorValue(SpreadsheetGear.Drawing.Color.GetSpreadsheetGearColor(dialog.Color));
			// An unchanged pick leaves the swatch as it was; a new one is stored as an explicit
			// colour and the swatch is unchecked.
			if (!selectedColor.Equals(GetColor()))
			{
				SetColor(selectedColor);
				SetChecked(false);
			}
			return true;
		}
		return base.CanSelect();
	}

	/// <summary>
	/// A theme-index swatch looks its colour up in the workbook's current theme on each call, so it
	/// follows theme changes. This path needs a theme source to be set.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal ColorValue GetColor()
	{
		if (source == ColorSource.Explicit)
		{
			return color;
		}
		return new ColorValue(GetWorkbook().GetThemeState().GetColor(themeIndex).RGB);
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetColor(ColorValue value)
	{
		source = ColorSource.Explicit;
		color = value;
	}

	/// <summary>
	/// Explicit colours first try the palette's shade lookup, which yields a theme style with a
	/// clamped tint. Failing that they convert through the workbook theme, and with no workbook the
	/// result is Automatic. Theme-index swatches return their index as a style.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal ColorValue2 GetStyle()
	{
		if (source == ColorSource.Explicit)
		{
			float amount;
			if (ThemeColorPalette.TryGetShadeAmount(color, out amount))
			{
				return ColorValue2.FromTheme(color.GetSchemeIndex(), ColorValue2.Tint.Clamp(ColorValue2.Tint.FromAmount(amount)));
			}
			if (GetWorkbook() != null)
			{
				return color.ToStyle(GetWorkbook().GetThemeState());
			}
			return ColorValue2.Automatic;
		}
		return ColorValue2.FromThemeIndex(themeIndex);
	}

	/// <summary>
	/// Theme styles are kept as an index. Any other kind is flattened to an explicit colour, using
	/// the palette's workbook and document-theme flag at the moment of the call.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetStyle(ColorValue2 value)
	{
		if (value.GetKind() == ColorValue2.ColorKind.Theme)
		{
			source = ColorSource.ThemeIndex;
			themeIndex = value.GetThemeIndex();
		}
		else
		{
			source = ColorSource.Explicit;
			color = new ColorValue(value.ToColor(GetWorkbook(), IsDocumentTheme()));
		}
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal SpreadsheetGear.Themes.ColorSchemeIndex GetThemeIndex()
	{
		return themeIndex;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetThemeIndex(SpreadsheetGear.Themes.ColorSchemeIndex value)
	{
		source = ColorSource.ThemeIndex;
		themeIndex = value;
	}

	/// <summary>
	/// The name is built from the workbook theme state, so a theme source must be set.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal override string GetDisplayName()
	{
		return ThemeColorPalette.GetItemName(this, GetWorkbook().GetThemeState());
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override bool HasInsetBorder()
	{
		return false;
	}

	/// <summary>
	/// Automatic and none swatches draw only a label when showText is set; otherwise they draw a
	/// window-coloured cell with a bold A or a red slash. The more-colors swatch draws its image
	/// when showText is false; with text it takes the colour-fill path below. Without a workbook
	/// the fill is skipped but the outline is still drawn.
	/// </summary>
	internal override void DrawContent(Graphics graphics, Rectangle bounds, bool showText, bool enabled)
	{
		if (ThemeColorPalette.IsAutomaticItem(this))
		{
			if (showText)
			{
				ControlHelper.DrawCenteredText(graphics, FontStyle.Regular, bounds, "Automatic", enabled);
				return;
			}
			graphics.FillRectangle(SystemBrushes.Window, bounds);
			ControlHelper.DrawCenteredText(graphics, FontStyle.Bold, bounds, "A", enabled);
		}
		else if (ThemeColorPalette.IsNoneItem(this))
		{
			if (showText)
			{
				ControlHelper.DrawCenteredText(graphics, FontStyle.Regular, bounds, "None", enabled);
				return;
			}
			graphics.FillRectangle(SystemBrushes.Window, bounds);
			using (Pen pen = new Pen(Color.Red, 2f))
			{
				// The slash runs from the bottom-left corner to the top-right one, kept one pixel
				// inside the right and bottom edges.
				graphics.DrawLine(pen, bounds.X, bounds.Bottom - 1, bounds.Right - 1, bounds.Top);
			}
		}
		else
		{
			if (ThemeColorPalette.IsMoreColorsItem(this) && !showText)
			{
				graphics.DrawImage(SpreadsheetGear.Windows.Forms.Properties.Resources.moreColors_Image, bounds);
				return;
			}
			if (GetWorkbook() != null)
			{
				ColorValue swatchColor = GetColor();
				if (swatchColor != null)
				{
					// The resolved theme colour is converted to a System.Drawing colour, and the
					// brush is disposed after its single fill.
					SolidBrush brush = new SolidBrush(SpreadsheetGear.Drawing.Color.GetDrawingColor(swatchColor.Resolve(GetWorkbook().GetThemeState())));
					try
					{
						graphics.FillRectangle(brush, bounds);
					}
					finally
					{
						((IDisposable)brush)?.Dispose();
					}
				}
			}
			DrawOutline(graphics, bounds, showText, enabled);
		}
	}
}
/// <summary>
/// Drop-down that hosts a ColorSwatchControl and forwards its accessors to it.
/// </summary>
internal class ColorDropDownControl : DropDownPickerControl<ColorSwatchItem>
{
	/// <summary>
	/// Null until CreatePicker runs; every accessor below dereferences it.
	/// </summary>
	private ColorSwatchControl swatchControl;

	public ColorDropDownControl()
	{
	}

	internal override PickerControl<ColorSwatchItem> CreatePicker()
	{
		return swatchControl = new ColorSwatchControl();
	}

	/// <summary>
	/// GetColor reads the checked swatch's ColorValue, while GetDrawColor below reads the palette's
	/// selected System.Drawing colour, which is a different source.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal ColorValue GetColor()
	{
		return swatchControl.GetSelectedColor();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetColor(ColorValue value)
	{
		swatchControl.SetSelectedColor(value);
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal ColorValue2 GetStyle()
	{
		return swatchControl.GetSelectedStyle();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetStyle(ColorValue2 value)
	{
		swatchControl.SetSelectedStyle(value);
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool GetUseTint()
	{
		return swatchControl.GetUseTint();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetUseTint(bool value)
	{
		swatchControl.SetUseTint(value);
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool GetUseShade()
	{
		return swatchControl.GetUseShade();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetUseShade(bool value)
	{
		swatchControl.SetUseShade(value);
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal Color GetDrawColor()
	{
		return swatchControl.GetColor();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetDrawColor(Color value)
	{
		swatchControl.SetColor(value);
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal ColorSwatchControl GetSwatchControl()
	{
		return swatchControl;
	}

	internal void SetSelection(Workbook2 workbook, bool isDocumentTheme)
	{
		swatchControl.SetSelection(workbook, isDocumentTheme);
	}
}
