namespace SpreadsheetGear.Shapes
{
	public enum ShapeType
	{
		/// <summary>
		/// Picture is 0, so a default ShapeType is Picture.
		/// </summary>
		Picture,
		Comment,
		TextBox,
		AutoShape,
		Line,
		Canvas,
		Chart,
		Diagram,
		EmbeddedOLEObject,
		FormControl,
		FreeForm,
		Group,
		Callout
	}
}
