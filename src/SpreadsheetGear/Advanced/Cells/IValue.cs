using System.Text;

namespace SpreadsheetGear.Advanced.Cells
{
	/// <summary>
	/// The value of one cell, read without going through IRange.
	/// </summary>
	public interface IValue
	{
		ValueError Error { get; }

		string Formula { get; }

		bool HasFormula { get; }

		bool Logical { get; }

		double Number { get; }

		string Text { get; }

		ValueType Type { get; }

		void GetFormula(StringBuilder builder);

		void GetText(StringBuilder builder);
	}
}
