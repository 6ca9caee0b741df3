namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// Shapes of the bars and columns of 3-D charts.
	/// </summary>
	public enum BarShape
	{
		Box = 0,
		ConeToMax = 1,
		ConeToPoint = 2,
		Cylinder = 3,
		PyramidToMax = 4,
		PyramidToPoint = 5
	}
}
