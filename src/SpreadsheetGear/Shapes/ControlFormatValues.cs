namespace SpreadsheetGear.Shapes
{
	/// <summary>
	/// Defines constants use with the Control interface.  See FormatControlType.
	/// </summary>
	public sealed class ControlFormatValues
	{
		/// <summary>
		/// Constant used to represent a Checkbox state of unchecked.
		/// </summary>
		public const int CheckBoxFalse = 0;

		/// <summary>
		/// Constant used to represent a Checkbox state of checked.
		/// </summary>
		public const int CheckBoxTrue = 1;

		/// <summary>
		/// Constant used to represent a Checkbox state of Not Applicated (i.e. indeterminate).
		/// </summary>
		public const int CheckBoxNA = 2;

		/// <summary>
		/// Constant used to represent no selected index (i.e. nothing selected).
		/// </summary>
		public const int ListIndexNone = -1;
	}
}
