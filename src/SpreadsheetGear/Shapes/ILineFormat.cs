namespace SpreadsheetGear.Shapes
{
	/// <summary>
	/// Transparency, Visible and Weight pair with Defined flags. DashStyle has none.
	/// </summary>
	public interface ILineFormat
	{
		IColorFormat BackColor { get; }

		LineDashStyle DashStyle { get; set; }

		IColorFormat ForeColor { get; }

		double Transparency { get; set; }

		bool TransparencyDefined { get; }

		bool Visible { get; set; }

		bool VisibleDefined { get; }

		/// <summary>
		/// Line width in points, 0 to 1584.
		/// </summary>
		double Weight { get; set; }

		bool WeightDefined { get; }
	}
}
