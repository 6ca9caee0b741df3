namespace SpreadsheetGear.Shapes
{
	/// <summary>
	/// Position and Transparency are float here, while IGradientStops.Insert takes double.
	/// </summary>
	public interface IGradientStop
	{
		IColorFormat Color { get; }

		float Position { get; set; }

		float Transparency { get; set; }
	}
}
