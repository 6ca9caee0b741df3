namespace SpreadsheetGear.Charts
{
	/// <summary>
	/// Defines constants used with the IAxis.TickLabelOrientation to control the tick label rotation.
	/// </summary>
	public class TickLabelOrientation
	{
		/// <summary>
		/// Automatic tick label rotation.  The default.
		/// </summary>
		public const int Automatic = -2147483648;
		
		/// <summary>
		/// Rotate 90 degrees so that the label reads from bottom to top. 
		/// </summary>
		public const int Downward = -90;
		
		/// <summary>
		/// No rotation -- use regular horizontal text orientation. 
		/// </summary>
		public const int Horizontal = 0;

		/// <summary>
		/// Rotate 90 degrees so that the label reads from top to bottom.
		/// </summary>
		public const int Upward = 90;

		/// <summary>
		/// Use vertical text orientation.
		/// </summary>
		public const int Vertical = 255;
	}
}
