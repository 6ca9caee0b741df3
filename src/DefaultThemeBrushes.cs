/*
 * Supplies the default look. Most slots return shared system brushes, while four SolidBrushes are
 * created on first request, cached in fields and owned by this object. ReleaseBrushes disposes
 * only those four and clears the fields, so the next request builds them again; the system brushes
 * are never disposed here.
 */
using System.Drawing;

internal class DefaultThemeBrushes : ThemeBrushes
{
	/// <summary>
	/// Lazily created by the matching getter and disposed by ReleaseBrushes; null means the brush
	/// has not been built yet.
	/// </summary>
	private SolidBrush shadowBrush;

	private Brush grayBrush;

	private Brush selectionFillBrush;

	private Brush textFillBrush;

	[System.Runtime.CompilerServices.SpecialName]
	internal override Brush BackBrush()
	{
		return SystemBrushes.Control;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override Brush SelectionBrush()
	{
		return SystemBrushes.Highlight;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override Brush FaceBrush()
	{
		return SystemBrushes.Control;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override Brush BorderBrush()
	{
		return SystemBrushes.ControlDark;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override SolidBrush ShadowBrush()
	{
		if (shadowBrush == null)
		{
			// Opaque light grey; GrayBrush builds its own separate brush of the same colour.
			shadowBrush = new SolidBrush(Color.FromArgb(208, 208, 208));
		}
		return shadowBrush;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override Brush SelectionTextBrush()
	{
		return SystemBrushes.HighlightText;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override Brush SelectionFillBrush()
	{
		if (selectionFillBrush == null)
		{
			// Alpha 96 of 255 over the highlight colour, so selected content shows through the
			// fill.
			selectionFillBrush = new SolidBrush(Color.FromArgb(96, SystemColors.Highlight));
		}
		return selectionFillBrush;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override Brush TextFillBrush()
	{
		if (textFillBrush == null)
		{
			// Alpha 166 of 255 over the window text colour.
			textFillBrush = new SolidBrush(Color.FromArgb(166, SystemColors.WindowText));
		}
		return textFillBrush;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override Brush HoverBackBrush()
	{
		return SystemBrushes.Control;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override Brush HoverBrush()
	{
		return SystemBrushes.Highlight;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override Brush GrayBrush()
	{
		if (grayBrush == null)
		{
			grayBrush = new SolidBrush(Color.FromArgb(208, 208, 208));
		}
		return grayBrush;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override Brush PressedBackBrush()
	{
		return SystemBrushes.Control;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override Brush PressedBrush()
	{
		return SystemBrushes.Highlight;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override Brush PressedTextBrush()
	{
		return SystemBrushes.HighlightText;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override SolidBrush WindowBrush()
	{
		// The cast needs the system brush to be a SolidBrush to meet the SolidBrush return type.
		return (SolidBrush)SystemBrushes.Window;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override SolidBrush WindowTextBrush()
	{
		return (SolidBrush)SystemBrushes.WindowText;
	}

	/// <summary>
	/// Each field is cleared after disposing, so a second call finds nulls and does nothing.
	/// </summary>
	internal override void ReleaseBrushes()
	{
		if (shadowBrush != null)
		{
			shadowBrush.Dispose();
			shadowBrush = null;
		}
		if (selectionFillBrush != null)
		{
			selectionFillBrush.Dispose();
			selectionFillBrush = null;
		}
		if (textFillBrush != null)
		{
			textFillBrush.Dispose();
			textFillBrush = null;
		}
		if (grayBrush != null)
		{
			grayBrush.Dispose();
			grayBrush = null;
		}
	}
}
