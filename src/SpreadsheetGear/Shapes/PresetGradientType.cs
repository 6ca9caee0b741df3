namespace SpreadsheetGear.Shapes
{
	/// <summary>
	/// Built-in gradients. A value is the index of its stop table in PresetGradients.
	/// </summary>
	public enum PresetGradientType
	{
		/// <summary>
		/// The fills differ or match no preset; outside the table.
		/// </summary>
		Mixed = -1,
		Brass = 0,
		CalmWater = 1,
		Chrome = 2,
		ChromeII = 3,
		Daybreak = 4,
		Desert = 5,
		EarlySunset = 6,
		Fire = 7,
		Fog = 8,
		Gold = 9,
		GoldII = 10,
		Horizon = 11,
		LateSunset = 12,
		Mahogany = 13,
		Moss = 14,
		Nightfall = 15,
		Ocean = 16,
		Parchment = 17,
		Peacock = 18,
		Rainbow = 19,
		RainbowII = 20,
		Sapphire = 21,
		Silver = 22,
		Wheat = 23
	}
}
