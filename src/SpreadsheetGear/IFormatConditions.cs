namespace SpreadsheetGear
{
	public interface IFormatConditions
	{
		IFormatCondition this[int index] { get; }
		int Count { get; }
		/// <summary>
		/// Takes the same arguments as IFormatCondition.Modify and returns an IFormatCondition.
		/// </summary>
		IFormatCondition Add(FormatConditionType type, FormatConditionOperator op, string formula1, string formula2);
		void Delete();
	}
}
