namespace SpreadsheetGear.CustomFunctions
{
	/// <summary>
	/// The arguments of a custom function call and the cell being calculated.
	/// </summary>
	public interface IArguments
	{
		IValue this[int index] { get; }

		int Count { get; }

		int CurrentColumn { get; }

		/// <summary>
		/// The formula of the cell being calculated, or null when there is none.
		/// </summary>
		string CurrentFormula { get; }

		string CurrentFunctionName { get; }

		int CurrentRow { get; }

		IWorksheet CurrentWorksheet { get; }

		void ClearError();

		void GetArrayDimensions(int index, out int rows, out int columns);

		/// <summary>
		/// The bounds of the array formula being calculated; false when the cell holds none.
		/// </summary>
		bool GetArrayFormulaInfo(ref int row1, ref int column1, ref int row2, ref int column2);

		IValue GetArrayValue(int index, int row, int column);

		bool GetLogical(int index);

		double GetNumber(int index);

		string GetText(int index);
	}
}
