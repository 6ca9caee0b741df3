namespace SpreadsheetGear
{
	public interface IValidation
	{
		/// <summary>
		/// Type, alert style, operator and formulas are read-only; set them through Add or Modify.
		/// </summary>
		ValidationAlertStyle AlertStyle { get; }
		string ErrorMessage { get; set; }
		string ErrorTitle { get; set; }
		string Formula1 { get; }
		string Formula2 { get; }
		bool IgnoreBlank { get; set; }
		bool InCellDropdown { get; set; }
		string InputMessage { get; set; }
		string InputTitle { get; set; }
		ValidationOperator Operator { get; }
		bool ShowError { get; set; }
		bool ShowInputMessage { get; set; }
		ValidationType Type { get; }
		/// <summary>
		/// Value is a read-only bool, not a settable cell value.
		/// </summary>
		bool Value { get; }
		void Add(ValidationType type, ValidationAlertStyle alertStyle, ValidationOperator op, string formula1, string formula2);
		void Delete();
		void Modify(ValidationType type, ValidationAlertStyle alertStyle, ValidationOperator op, string formula1, string formula2);
	}
}
