namespace SpreadsheetGear
{
	public interface IColors
	{
		/// <summary>
		/// Indexed by int and settable, so entries can be replaced in place.
		/// </summary>
		Color this[int index] { get; set; }

		int Count { get; }
	}
}
