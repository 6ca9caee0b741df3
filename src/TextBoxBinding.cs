/*
 * A text validator whose validity test is delegated to a CancelEventHandler, which rejects the
 * text by setting Cancel. In live mode, every text change that validates is applied at once. With
 * apply-on-Enter set, only Enter validates and applies, and a status hint about the Enter key is
 * posted while the box has focus.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

internal class TextBoxBinding : InputValidator
{
	private CancelEventHandler validateHandler;
	private ActionHandler applyHandler;
	private bool applyOnEnter;

	internal TextBoxBinding(WorkbookSetContext context, ErrorProvider errorProvider, Control inputControl, Control errorControl, CancelEventHandler validateHandler, ActionHandler applyHandler, bool applyOnEnter) : base(context, errorProvider, inputControl, errorControl)
	{
		this.validateHandler += validateHandler;
		this.applyHandler += applyHandler;
		this.applyOnEnter = applyOnEnter;
	}

	internal bool IsApplyOnEnter()
	{
		return this.applyOnEnter;
	}

	internal void SetApplyOnEnter(bool value)
	{
		this.applyOnEnter = value;
	}

	protected override string GetDefaultErrorMessage()
	{
		return "You have entered an invalid value.";
	}

	protected override bool IsValueValid()
	{
		System.ComponentModel.CancelEventArgs cancelEventArgs = new System.ComponentModel.CancelEventArgs();
		// A fresh CancelEventArgs for each check starts with Cancel false, so the value passes
		// unless the handler sets it.
		this.validateHandler(this.GetInputControl(), cancelEventArgs);
		return !cancelEventArgs.Cancel;
	}

	internal override void OnTextChanged(object sender, System.EventArgs e)
	{
		base.OnTextChanged(sender, e);
		// ValidateInput runs on every change here, so an invalid partial entry reports its error
		// while the user is still typing.
		if (!this.IsApplyOnEnter() && this.ValidateInput())
		{
			this.applyHandler(sender, System.EventArgs.Empty);
		}
	}

	internal override void OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
	{
		base.OnKeyDown(sender, e);
		if (this.IsApplyOnEnter() && e.KeyCode == System.Windows.Forms.Keys.Return)
		{
			// Enter is consumed so no KeyPress follows, and the text is reselected whether or not
			// the value was applied.
			e.Handled = true;
			e.SuppressKeyPress = true;
			if (this.ValidateInput())
			{
				this.applyHandler(sender, System.EventArgs.Empty);
			}
			this.SelectInputText();
		}
	}

	internal override void OnGotFocus(object sender, System.EventArgs e)
	{
		base.OnGotFocus(sender, e);
		if (this.IsApplyOnEnter())
		{
			this.GetUIManager().HandleExplorerEvent(this.GetInputControl(), new StatusEventArgs("Use the Enter key to apply the value", Orientation22.Horizontal));
		}
	}

	internal override void OnLostFocus(object sender, System.EventArgs e)
	{
		base.OnLostFocus(sender, e);
		if (this.IsApplyOnEnter())
		{
			this.GetUIManager().HandleExplorerEvent(this.GetInputControl(), StatusEventArgs.Default);
		}
	}
}
