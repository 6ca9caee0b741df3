using System;
using System.Drawing;
using System.Windows.Forms;

using SpreadsheetGear;
using SpreadsheetGear.Commands;

namespace RENNOTIA.Windows.Forms
{
	/// <summary>
	/// A dialog that sets one size, a number from 0 to a maximum: it shows the current size and
	/// applies the one entered through a command.
	/// </summary>
	abstract class SizeDialogBase : DialogFormBase
	{
		private TableLayoutPanel tableLayoutPanelMain;
		private Label labelValue;
		private TextBox textBoxValue;
		private Button buttonOK;
		private Button buttonCancel;
		private NumericValidator valueValidator;

		internal SizeDialogBase(IWorkbookSet workbookSet, string name, string text, string label, int maximum) : base(workbookSet)
		{
			InitializeComponent(name, text, label);
			valueValidator = new NumericValidator(Host, _errorProvider, textBoxValue, textBoxValue, new ChangeHandler(Value_Change), Tone.One, 0, maximum);
		}

		/// <summary>
		/// The current size as text, or "" when there is nothing to size; read under the lock.
		/// </summary>
		internal abstract string GetCurrentSize();

		/// <summary>
		/// The command that applies the size; made under the lock.
		/// </summary>
		internal abstract Command CreateCommand(double size);

		internal override void InitEx()
		{
			GetLock();
			try
			{
				textBoxValue.Text = GetCurrentSize();
			}
			finally
			{
				ReleaseLock();
			}
			textBoxValue.SelectAll();
		}

		internal override bool CheckUIStateChange(HostEventArgs e)
		{
			return true;
		}

		internal override void ValidateUIStateEx()
		{
			buttonOK.Enabled = Validator.CanActOnWorksheet;
		}

		/// <summary>
		/// The bounds are fixed, so the validator's change notice has nothing to adjust.
		/// </summary>
		private void Value_Change(object sender, ChangeEventArgs e)
		{
		}

		private void OK_Click(object sender, EventArgs e)
		{
			if (!valueValidator.ValidateInput())
				return;
			ExecuteAndClose(() => CreateCommand(valueValidator.GetParsedValue()));
		}

		private void InitializeComponent(string name, string text, string label)
		{
			this.tableLayoutPanelMain = new TableLayoutPanel();
			this.labelValue = new Label();
			this.textBoxValue = new TextBox();
			this.tableLayoutPanelMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanelMain
			// 
			this.tableLayoutPanelMain.ColumnCount = 2;
			this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelMain.Controls.Add(this.labelValue, 0, 0);
			this.tableLayoutPanelMain.Controls.Add(this.textBoxValue, 1, 0);
			this.tableLayoutPanelMain.RowCount = 2;
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			// 
			// labelValue
			// 
			this.labelValue.Anchor = AnchorStyles.Left;
			this.labelValue.AutoSize = true;
			this.labelValue.Name = "labelValue";
			this.labelValue.TabIndex = 0;
			this.labelValue.Text = label;
			// 
			// textBoxValue
			// 
			this.textBoxValue.Name = "textBoxValue";
			this.textBoxValue.Size = new Size(80, 20);
			this.textBoxValue.TabIndex = 1;
			LayOutFixedDialog(this.tableLayoutPanelMain, name, text, new EventHandler(this.OK_Click), out this.buttonOK, out this.buttonCancel);
		}
	}
}
