using System;
using System.Text;

namespace SpreadsheetGear.Advanced.Cells
{
	/// <summary>
	/// Fast access to the cell values of a worksheet by row and column.
	/// </summary>
	public interface IValues
	{
		IValue this[int row, int column] { get; }

		void Clear(int row, int column);

		/// <summary>
		/// Visits numbers in the block between the two corners; the callback gets values only, not
		/// cells.
		/// </summary>
		void ForEachNumber(int row1, int column1, int row2, int column2, Action<double> action);

		bool IsValidNumber(double value);

		void SetError(int row, int column, ValueError error);

		void SetFormula(int row, int column, string formula);

		void SetFormula(int row, int column, StringBuilder formula);

		void SetLogical(int row, int column, bool value);

		void SetNumber(int row, int column, double value);

		void SetText(int row, int column, string text);

		void SetText(int row, int column, StringBuilder text);

		/// <summary>
		/// Takes the value by ref, so the number may be changed, not only checked.
		/// </summary>
		bool ValidateNumber(ref double value);
	}
}
