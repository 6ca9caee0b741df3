/*
 * A numeric validator that passes the value to its apply handler once it validates. For a TextBox
 * this happens on Enter; for a NumericUpDown it happens on every value change. While the input has
 * focus, a status hint about how to apply is posted, and it is reset to the default on leaving.
 */
using System;
using System.Windows.Forms;

internal class NumericInput : NumericValidator
{
	private ActionHandler applyHandler;

	internal NumericInput(WorkbookSetContext context, ErrorProvider errorProvider, Control inputControl, Control errorControl, ChangeHandler changeHandler, ActionHandler applyHandler, Tone rangeKind, double minimum, double maximum) : base(context, errorProvider, inputControl, errorControl, changeHandler, rangeKind, minimum, maximum)
	{
		this.applyHandler += applyHandler;
	}

	internal override void OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
	{
		base.OnKeyDown(sender, e);
		if (e.KeyCode == System.Windows.Forms.Keys.Return)
		{
			// Enter is consumed so no KeyPress follows. A NumericUpDown only reselects its text
			// here, because OnValueChanged already applies its values.
			e.Handled = true;
			e.SuppressKeyPress = true;
			if (this.IsTextBox() && this.ValidateInput())
			{
				this.applyHandler(sender, System.EventArgs.Empty);
			}
			this.SelectInputText();
		}
	}

	internal override void OnValueChanged(object sender, System.EventArgs e)
	{
		if (this.ValidateInput())
		{
			this.applyHandler(sender, System.EventArgs.Empty);
		}
		this.SelectInputText();
	}

	internal override void OnGotFocus(object sender, System.EventArgs e)
	{
		base.OnGotFocus(sender, e);
		string text = this.IsTextBox() ? "Use the Enter key to apply the value" : "Use the spin buttons or Enter key to apply the value";
		StatusEventArgs value = new StatusEventArgs(text, Orientation22.Horizontal);
		this.GetUIManager().HandleExplorerEvent(this.GetInputControl(), value);
	}

	internal override void OnLostFocus(object sender, System.EventArgs e)
	{
		base.OnLostFocus(sender, e);
		this.GetUIManager().HandleExplorerEvent(this.GetInputControl(), StatusEventArgs.Default);
	}
}
