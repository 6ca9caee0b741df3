/*
 * Overrides the default brushes for the selection, hover and pressed states. The selection brush
 * is built once from the professional button-selected colour and is owned here.
 */
using System.Drawing;
using System.Windows.Forms;

internal class ProfessionalThemeBrushes : DefaultThemeBrushes
{
	private Brush selectionBrush;

	[System.Runtime.CompilerServices.SpecialName]
	internal override Brush SelectionBrush()
	{
		if (selectionBrush == null)
		{
			selectionBrush = new SolidBrush(ProfessionalColors.ButtonSelectedGradientEnd);
		}
		return selectionBrush;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override Brush SelectionTextBrush()
	{
		return SystemBrushes.WindowText;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override Brush HoverBrush()
	{
		// Returns the same cached instance as SelectionBrush, so hover and selection share one
		// brush.
		return SelectionBrush();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override Brush PressedBrush()
	{
		return Brushes.White;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override Brush PressedTextBrush()
	{
		return Brushes.Black;
	}

	/// <summary>
	/// Disposes the selection brush and nulls it, so SelectionBrush builds a new one on its next
	/// call.
	/// </summary>
	internal override void ReleaseBrushes()
	{
		if (selectionBrush != null)
		{
			selectionBrush.Dispose();
			selectionBrush = null;
		}
	}
}
