/*
 * Turns a data validation rule's settings into the parts of an alert: a caption, a message, a
 * button set, a prompt kind and an icon, each chosen from the rule's alert style. The abstract
 * base declares these parts for callers to read, and stores one confirmation result that callers
 * set and read back.
 */
using System;
using SpreadsheetGear;

#region DataValidationException
internal abstract class DataValidationException : Exception
{
	#region Validation
	internal class ValidationRuleException : DataValidationException
	{
		#region constructor
		internal ValidationRuleException(IValidation _validation)
		{
			validation = _validation;
		}
		#endregion constructor

		#region GetCaption
		internal override string GetCaption()
		{
			string _title = validation.ErrorTitle;
			if (_title.Length > 0)
				return _title;
			else
				return "SpreadsheetGear";
		}
		#endregion GetCaption

		#region Message
		public override string Message
		{
			get
			{
				string _message = validation.ErrorMessage;
				if (_message.Length == 0)
					_message = "Entry does not meet user defined data validation rules.";
				// Only the Warning style adds the continue question, which matches Warning also
				// getting Partial buttons and the Narrow prompt kind below.
				if (validation.AlertStyle == ValidationAlertStyle.Warning)
					_message += "\r\n\r\nContinue?";
				return _message;
			}
		}
		#endregion Message

		#region GetButtons
		internal override ResolveMode GetButtons()
		{
			switch (validation.AlertStyle)
			{
				case ValidationAlertStyle.Warning:
					return ResolveMode.Partial;
				case ValidationAlertStyle.Information:
					return ResolveMode.Exact;
				// Every style other than Warning or Information ends up here.
				default:
					return ResolveMode.Suffix;
			}
		}
		#endregion GetButtons

		#region GetPromptKind
		internal override Spacing GetPromptKind()
		{
			switch (validation.AlertStyle)
			{
				case ValidationAlertStyle.Warning:
					return Spacing.Narrow;
				default:
					return Spacing.None;
			}
		}
		#endregion GetPromptKind

		internal override Margin GetIcon()
		{
			switch (validation.AlertStyle)
			{
				case ValidationAlertStyle.Warning:
					return Margin.Broad;
				case ValidationAlertStyle.Information:
					return Margin.Wide;
				default:
					return Margin.Thin;
			}
		}

		/// <summary>
		/// Set once in the constructor.
		/// </summary>
		private IValidation validation;
	}
	#endregion Validation

	internal ShapeKind GetConfirmResult()
	{ return _result; }

	internal void SetConfirmResult(ShapeKind value)
	{ _result = value; }

	internal abstract string GetCaption();

	internal abstract ResolveMode GetButtons();

	internal abstract Spacing GetPromptKind();

	internal abstract Margin GetIcon();

	private ShapeKind _result;
}
#endregion DataValidationException
