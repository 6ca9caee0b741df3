namespace SpreadsheetGear.Shapes
{
	/// <summary>
	/// Gradient direction and variant; other values carry the shading flags of FillFormat2
	/// (FillFormat casts between the two).
	/// </summary>
	public enum GradientStyle
	{
		/// <summary>
		/// The fills differ or are not gradients. Negative, so it carries no flag bits.
		/// </summary>
		Mixed = -1
	}
}
