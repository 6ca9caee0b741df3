namespace SpreadsheetGear.Shapes
{
	public enum FillType
	{
		/// <summary>
		/// Solid is 0, so a default FillType is Solid.
		/// </summary>
		Solid,
		Patterned,
		Textured,
		Picture,
		Gradient
	}
}
