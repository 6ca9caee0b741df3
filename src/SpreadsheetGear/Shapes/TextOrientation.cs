namespace SpreadsheetGear.Shapes
{
	/// <summary>
	/// Text flow of a shape; the value is stored as is in the shape's text-flow property.
	/// </summary>
	public enum TextOrientation
	{
		Horizontal = 0,
		Downward = 1,
		Upward = 2,
		VerticalFarEast = 3,
		HorizontalRotatedFarEast = 4,
		Vertical = 5
	}
}
