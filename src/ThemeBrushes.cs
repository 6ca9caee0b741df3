/*
 * Abstract set of named brushes that a workbook view paints with; WorkbookCanvas.CreateRenderState
 * copies them into a GraphicsContext. ReleaseBrushes lets an implementation dispose the brushes it
 * created.
 */
using System.Drawing;

internal abstract class ThemeBrushes
{
	[System.Runtime.CompilerServices.SpecialName]
	internal abstract Brush BackBrush();

	[System.Runtime.CompilerServices.SpecialName]
	internal abstract Brush SelectionBrush();

	[System.Runtime.CompilerServices.SpecialName]
	internal abstract Brush FaceBrush();

	[System.Runtime.CompilerServices.SpecialName]
	internal abstract Brush BorderBrush();

	/// <summary>
	/// ShadowBrush, WindowBrush and WindowTextBrush return SolidBrush, so implementations must
	/// supply solid fills for those three slots.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal abstract SolidBrush ShadowBrush();

	[System.Runtime.CompilerServices.SpecialName]
	internal abstract Brush SelectionTextBrush();

	[System.Runtime.CompilerServices.SpecialName]
	internal abstract Brush SelectionFillBrush();

	[System.Runtime.CompilerServices.SpecialName]
	internal abstract Brush TextFillBrush();

	[System.Runtime.CompilerServices.SpecialName]
	internal abstract Brush HoverBackBrush();

	[System.Runtime.CompilerServices.SpecialName]
	internal abstract Brush HoverBrush();

	[System.Runtime.CompilerServices.SpecialName]
	internal abstract Brush GrayBrush();

	[System.Runtime.CompilerServices.SpecialName]
	internal abstract Brush PressedBackBrush();

	[System.Runtime.CompilerServices.SpecialName]
	internal abstract Brush PressedBrush();

	[System.Runtime.CompilerServices.SpecialName]
	internal abstract Brush PressedTextBrush();

	[System.Runtime.CompilerServices.SpecialName]
	internal abstract SolidBrush WindowBrush();

	[System.Runtime.CompilerServices.SpecialName]
	internal abstract SolidBrush WindowTextBrush();

	/// <summary>
	/// Frees the brushes an implementation owns; its getters may build them again afterwards.
	/// </summary>
	internal abstract void ReleaseBrushes();
}
