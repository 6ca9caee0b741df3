namespace SpreadsheetGear
{
	public interface IFormatCondition
	{
		IBorders Borders { get; }
		IFont Font { get; }
		/// <summary>
		/// Type, operator and formulas are read-only; change them together through Modify.
		/// </summary>
		string Formula1 { get; }
		string Formula2 { get; }
		IInterior Interior { get; }
		FormatConditionOperator Operator { get; }
		FormatConditionType Type { get; }
		void Delete();
		void Modify(FormatConditionType type, FormatConditionOperator op, string formula1, string formula2);
	}
}
