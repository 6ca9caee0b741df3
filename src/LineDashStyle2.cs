/// <summary>
/// Chart line pattern, with the values of the .xls chart line-format record.
/// </summary>
internal enum LineDashStyle2
{
	Solid = 0,
	Dash = 1,
	Dot = 2,
	DashDot = 3,
	DashDotDot = 4,
	None = 5
}
