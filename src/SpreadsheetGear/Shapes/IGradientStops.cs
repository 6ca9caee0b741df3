namespace SpreadsheetGear.Shapes
{
	/// <summary>
	/// The stops of a gradient fill.
	/// </summary>
	public interface IGradientStops
	{
		IGradientStop this[int index] { get; }

		int Count { get; }

		void Delete(int index);

		/// <summary>
		/// Insert and InsertAt differ only by the index argument. Each has an overload without
		/// transparency.
		/// </summary>
		void Insert(Color rgb, double position);

		void Insert(Color rgb, double position, double transparency);

		void InsertAt(int index, Color rgb, double position);

		void InsertAt(int index, Color rgb, double position, double transparency);
	}
}
