using System;
using System.Drawing;
using System.Windows.Forms;

using SpreadsheetGear;

namespace RENNOTIA.Windows.Forms
{
	/// <summary>
	/// Sets the width of the selected columns. The width must be a number from 0 to 255.
	/// </summary>
	class ColumnWidthDialog : DialogFormBase
	{
		private TableLayoutPanel tableLayoutPanelMain;
		private TableLayoutPanel tableLayoutPanelButtons;
		private Label labelValue;
		private TextBox textBoxValue;
		private Button buttonOK;
		private Button buttonCancel;
		private NumericValidator valueValidator;

		internal ColumnWidthDialog(IWorkbookSet workbookSet) : base(workbookSet)
		{
			InitializeComponent();
			valueValidator = new NumericValidator(Host, _errorProvider, textBoxValue, textBoxValue, new ChangeHandler(Value_Change), Tone.One, 0, 255);
		}

		internal override void InitEx()
		{
			GetLock();
			try
			{
				IRange range = SelectedRange;
				textBoxValue.Text = range != null ? range.ColumnWidth.ToString() : "";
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
			GetLock();
			try
			{
				if (!ExecuteCommand(new RangeCommands.ColumnWidthCommand(SelectedRange, valueValidator.GetParsedValue(), false)))
					return;
			}
			finally
			{
				ReleaseLock();
			}
			Close();
		}

		private void Cancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void InitializeComponent()
		{
			this.tableLayoutPanelMain = new TableLayoutPanel();
			this.tableLayoutPanelButtons = new TableLayoutPanel();
			this.labelValue = new Label();
			this.textBoxValue = new TextBox();
			this.buttonOK = new Button();
			this.buttonCancel = new Button();
			this.tableLayoutPanelMain.SuspendLayout();
			this.tableLayoutPanelButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanelMain
			// 
			this.tableLayoutPanelMain.AutoSize = true;
			this.tableLayoutPanelMain.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanelMain.ColumnCount = 2;
			this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelMain.Controls.Add(this.labelValue, 0, 0);
			this.tableLayoutPanelMain.Controls.Add(this.textBoxValue, 1, 0);
			this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelButtons, 0, 1);
			this.tableLayoutPanelMain.Location = new Point(10, 10);
			this.tableLayoutPanelMain.Margin = new Padding(0);
			this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
			this.tableLayoutPanelMain.RowCount = 2;
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.TabIndex = 0;
			// 
			// labelValue
			// 
			this.labelValue.Anchor = AnchorStyles.Left;
			this.labelValue.AutoSize = true;
			this.labelValue.Name = "labelValue";
			this.labelValue.TabIndex = 0;
			this.labelValue.Text = "&Column width:";
			// 
			// textBoxValue
			// 
			this.textBoxValue.Name = "textBoxValue";
			this.textBoxValue.Size = new Size(80, 20);
			this.textBoxValue.TabIndex = 1;
			// 
			// tableLayoutPanelButtons
			// 
			this.tableLayoutPanelButtons.Anchor = AnchorStyles.Right;
			this.tableLayoutPanelButtons.AutoSize = true;
			this.tableLayoutPanelButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanelButtons.ColumnCount = 2;
			this.tableLayoutPanelButtons.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelButtons.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelButtons.Controls.Add(this.buttonOK, 0, 0);
			this.tableLayoutPanelButtons.Controls.Add(this.buttonCancel, 1, 0);
			this.tableLayoutPanelMain.SetColumnSpan(this.tableLayoutPanelButtons, 2);
			this.tableLayoutPanelButtons.Margin = new Padding(3, 10, 0, 0);
			this.tableLayoutPanelButtons.Name = "tableLayoutPanelButtons";
			this.tableLayoutPanelButtons.RowCount = 1;
			this.tableLayoutPanelButtons.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelButtons.TabIndex = 2;
			// 
			// buttonOK
			// 
			this.buttonOK.AutoSize = true;
			this.buttonOK.MinimumSize = new Size(75, 0);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 0;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new EventHandler(this.OK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.AutoSize = true;
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.MinimumSize = new Size(75, 0);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 1;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new EventHandler(this.Cancel_Click);
			// 
			// ColumnWidthDialog
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.CancelButton = this.buttonCancel;
			this.Controls.Add(this.tableLayoutPanelMain);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ColumnWidthDialog";
			this.Padding = new Padding(10);
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Column Width";
			this.tableLayoutPanelButtons.ResumeLayout(false);
			this.tableLayoutPanelButtons.PerformLayout();
			this.tableLayoutPanelMain.ResumeLayout(false);
			this.tableLayoutPanelMain.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
