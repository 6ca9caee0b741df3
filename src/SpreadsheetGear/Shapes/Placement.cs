namespace SpreadsheetGear.Shapes
{
	/// <summary>
	/// How a shape follows the cells under it.
	/// </summary>
	public enum Placement
	{
		Move,
		MoveAndSize,
		FreeFloating
	}
}
