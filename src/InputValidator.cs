/*
 * Base for input checks on a TextBox or NumericUpDown. The constructor hooks the control's focus,
 * key, validating and change events to virtual handlers. ValidateInput runs the subclass's
 * IsValueValid, stores the outcome and reports it. When a provider was given, an error shows as an
 * ErrorProvider icon beside the error control; otherwise it shows as a message from the context
 * and focus moves back to the input. Subclasses supply the default message and the validity test,
 * and override the event handlers to apply values.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

internal abstract class InputValidator
{
	private WorkbookSetContext context;
	private ErrorProvider errorProvider;
	private Control inputControl;
	private Control errorControl;
	private string customMessage;
	/// <summary>
	/// Result of the last ValidateInput call. It is false until one runs and stays unchanged while
	/// validation is suppressed.
	/// </summary>
	private bool isValid;
	private bool cancelOnInvalid;
    private bool allowEmpty;
    private bool validationSuppressed;

	protected abstract string GetDefaultErrorMessage();
	protected abstract bool IsValueValid();

	/// <summary>
	/// Events are hooked inside this base constructor, so the virtual handlers already dispatch to
	/// subclass overrides before the subclass constructor body has stored its own fields.
	/// </summary>
	internal InputValidator(WorkbookSetContext context, ErrorProvider errorProvider, Control inputControl, Control errorControl)
	{
		this.context = context;
		this.errorProvider = errorProvider;
		this.inputControl = inputControl;
		this.errorControl = errorControl;
		this.isValid = false;
		this.cancelOnInvalid = false;
        this.allowEmpty = false;
        this.validationSuppressed = false;
		this.customMessage = null;
		WireEvents(this.inputControl);
	}

	internal WorkbookSetContext GetUIManager()
	{
		return this.context;
	}

	internal Control GetInputControl()
	{
		return this.inputControl;
	}

	internal Control GetErrorControl()
	{
		return this.errorControl;
	}

	internal void SetErrorControl(Control control)
	{
		this.errorControl = control;
	}

	/// <summary>
	/// A custom message, when set, replaces the subclass default; setting it back to null restores
	/// the default.
	/// </summary>
	internal string GetErrorText()
	{
		if (this.customMessage != null)
		{
			return this.customMessage;
		}
		return this.GetDefaultErrorMessage();
	}

	internal void SetCustomMessage(string message)
	{
		this.customMessage = message;
	}

	internal bool GetCancelOnInvalid()
	{
		return this.cancelOnInvalid;
	}

	internal void SetCancelOnInvalid(bool value)
	{
		this.cancelOnInvalid = value;
	}

	internal bool HasErrorProvider()
	{
		return this.errorProvider != null;
	}

	internal bool IsTextBox()
	{
		return this.GetInputControl() is System.Windows.Forms.TextBox;
	}

	internal bool IsNumericUpDown()
	{
		return this.GetInputControl() is System.Windows.Forms.NumericUpDown;
	}

	internal bool GetAllowEmpty()
	{
		return this.allowEmpty;
	}

	internal void SetAllowEmpty(bool value)
	{
		this.allowEmpty = value;
	}

	internal bool IsValidationSuppressed()
	{
		return this.validationSuppressed;
	}

	internal void SetValidationSuppressed(bool value)
	{
		this.validationSuppressed = value;
	}

	/// <summary>
	/// Whitespace-only text counts as empty, for example "  " trims to length 0.
	/// </summary>
	internal bool IsTextEmpty()
	{
		return this.GetInputControl().Text.Trim().Length == 0;
	}

	internal void SetErrorIconAlignment(ErrorIconAlignment alignment)
	{
		if (this.HasErrorProvider())
		{
			this.errorProvider.SetIconAlignment(this.GetErrorControl(), alignment);
		}
	}

	internal bool IsValid()
	{
		return this.isValid;
	}

	internal TextBox GetAsTextBox()
	{
		return this.GetInputControl() as TextBox;
	}

	internal NumericUpDown GetAsNumericUpDown()
	{
		return this.GetInputControl() as NumericUpDown;
	}

	internal string GetText()
	{
		return this.GetInputControl().Text;
	}

	internal void SetText(string text)
	{
		// Assigns only when the text differs by ordinal comparison, so setting the current text
		// again writes nothing.
		if (!string.Equals(this.GetInputControl().Text, text))
		{
			this.GetInputControl().Text = text;
		}
	}

	internal void WireEvents(Control control)
	{
		control.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
		control.GotFocus += new System.EventHandler(this.OnGotFocus);
		control.LostFocus += new System.EventHandler(this.OnLostFocus);
		control.Validating += new System.ComponentModel.CancelEventHandler(this.OnValidating);
		// Text and value change events are wired only for the matching control type, so
		// OnTextChanged fires only for TextBox inputs and OnValueChanged only for NumericUpDown
		// inputs.
		if (control is System.Windows.Forms.TextBox)
		{
			((System.Windows.Forms.TextBox)control).TextChanged += new System.EventHandler(this.OnTextChanged);
		}
		if (control is System.Windows.Forms.NumericUpDown)
		{
			((System.Windows.Forms.NumericUpDown)control).ValueChanged += new System.EventHandler(this.OnValueChanged);
		}
	}

	internal void SelectInputText()
	{
		if (this.IsTextBox())
		{
			this.GetAsTextBox().SelectAll();
			return;
		}
		// Any input that is not a TextBox is treated as a NumericUpDown here, and its whole
		// displayed text is selected.
		this.GetAsNumericUpDown().Select(0, this.GetAsNumericUpDown().Text.Length);
	}

	internal void ClearError()
	{
		if (this.HasErrorProvider())
		{
			this.errorProvider.SetError(this.GetErrorControl(), "");
		}
	}

	internal void ShowError()
	{
		if (this.HasErrorProvider())
		{
			this.errorProvider.SetError(this.GetErrorControl(), this.GetErrorText());
		}
	}

	internal bool ValidateInput()
	{
		// Empty input with AllowEmpty set passes without calling IsValueValid, so subclass parsing
		// and handlers are skipped.
		if (this.IsTextEmpty() && this.GetAllowEmpty())
		{
			this.isValid = true;
		}
		else
		{
			this.isValid = this.IsValueValid();
		}
		if (this.HasErrorProvider())
		{
			// IsValid returns the result just computed, so this branch clears the icon when the input passed.
			if (this.IsValid())
			{
				this.ClearError();
			}
			else
			{
				this.ShowError();
			}
		}
		else if (!this.isValid)
		{
			// Without a provider, each failed check shows the error text as a message and returns
			// focus to the input.
			this.GetUIManager().ShowMessage(this.GetErrorText());
			this.GetInputControl().Focus();
		}
		return this.isValid;
	}

	internal virtual void OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
	{
	}

	internal virtual void OnGotFocus(object sender, System.EventArgs e)
	{
		this.SelectInputText();
	}

	internal virtual void OnLostFocus(object sender, System.EventArgs e)
	{
	}

	internal virtual void OnValidating(object sender, System.ComponentModel.CancelEventArgs e)
	{
		// The order of these tests matters. When validation is suppressed, ValidateInput is not
		// called at all. A failed check cancels the focus change only when CancelOnInvalid is set.
		if (!this.IsValidationSuppressed() && !this.ValidateInput() && this.GetCancelOnInvalid())
		{
			e.Cancel = true;
		}
	}

	internal virtual void OnTextChanged(object sender, System.EventArgs e)
	{
	}

	internal virtual void OnValueChanged(object sender, System.EventArgs e)
	{
	}
}
