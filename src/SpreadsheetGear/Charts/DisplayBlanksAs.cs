namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// How blank cells are plotted.
	/// </summary>
	public enum DisplayBlanksAs
	{
		NotPlotted = 0,
		Zero = 1,
		Interpolated = 2
	}
}
