namespace SpreadsheetGear.Shapes
{
	public enum GradientColorType
	{
		/// <summary>
		/// Not a gradient, or the fills differ.
		/// </summary>
		Mixed,
		OneColor,
		TwoColors,
		PresetColors,
		MultiColor
	}
}
