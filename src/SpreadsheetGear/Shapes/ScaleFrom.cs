namespace SpreadsheetGear.Shapes
{
	/// <summary>
	/// The part of a shape that stays in place when ScaleHeight or ScaleWidth resizes it.
	/// </summary>
	public enum ScaleFrom
	{
		TopLeft,
		Middle,
		BottomRight
	}
}
