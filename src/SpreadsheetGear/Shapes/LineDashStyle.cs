namespace SpreadsheetGear.Shapes
{
	/// <summary>
	/// Dash styles of a shape line. ILineFormat.DashStyle accepts only 1 to 12.
	/// </summary>
	public enum LineDashStyle
	{
		Solid = 1,
		SquareDot = 2,
		RoundDot = 3,
		Dash = 4,
		DashDot = 5,
		DashDotDot = 6,
		LongDash = 7,
		LongDashDot = 8,
		LongDashDotDot = 9,
		SysDash = 10,
		SysDot = 11,
		SysDashDot = 12
	}
}
