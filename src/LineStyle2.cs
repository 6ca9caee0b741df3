/// <summary>
/// An abstract stroke style: subclasses supply a color, a width, a comparison with another style
/// and an Apply step.
/// </summary>
internal abstract class LineStyle2
{
	[System.Runtime.CompilerServices.SpecialName]
	internal abstract SpreadsheetGear.Color GetColor();

	[System.Runtime.CompilerServices.SpecialName]
	internal abstract float GetWidth();

	internal abstract bool IsSameAs(LineStyle2 other);

	internal abstract void Apply();

	protected LineStyle2()
	{
	}
}
