using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Password entry shown modally by the dialog service (IntegrationFactory.ShowInputDialog) and the
/// workbook options panel. With confirmation required the password is typed twice and both must
/// match; with a password handler, OK passes the entry to the handler, and a handler that cancels
/// keeps the dialog open. Registered under its name PasswordDialog.
/// </summary>
internal class PasswordDialog : Form
{
	private IContainer components;
	private ErrorProvider errorProvider;
	private TableLayoutPanel tableLayoutPanelMain;
	private TableLayoutPanel tableLayoutPanelButtons;
	private Label labelPrompt;
	private TextBox textBoxPassword;
	private Label labelConfirm;
	private TextBox textBoxConfirm;
	private Button buttonOK;
	private Button buttonCancel;
	private bool confirmationRequired;
	private PasswordRequestHandler passwordHandler;

	internal PasswordDialog()
	{
		this.InitializeComponent();
		// The confirm box starts hidden, so a plain entry needs no further setup.
		this.SetConfirmationRequired(false);
	}

	internal void SetPrompt(string prompt)
	{
		this.labelPrompt.Text = prompt;
	}

	internal void SetConfirmationRequired(bool required)
	{
		this.confirmationRequired = required;
		this.labelConfirm.Visible = required;
		this.textBoxConfirm.Visible = required;
	}

	internal void SetPasswordHandler(PasswordRequestHandler handler)
	{
		this.passwordHandler = handler;
	}

	/// <summary>
	/// The dialog result in the workbook set's terms: Button for OK, Checkbox for Cancel.
	/// </summary>
	internal ShapeKind GetResult()
	{
		return (ShapeKind)this.DialogResult;
	}

	internal bool HasValue()
	{
		// Only an empty text counts as no value, so spaces alone still count as a value.
		return this.textBoxPassword.Text.Length > 0;
	}

	internal string GetValue()
	{
		return this.textBoxPassword.Text;
	}

	internal void Release()
	{
		// After this the dialog and its error provider are disposed, and it must not be shown
		// again.
		this.Dispose();
	}

	private void OK_Click(object sender, EventArgs e)
	{
		// Marks from an earlier attempt are cleared, so only the current failure is shown.
		this.errorProvider.Clear();
		// string.Equals compares ordinally, so the two entries must match in case as well.
		if (this.confirmationRequired && !string.Equals(this.textBoxPassword.Text, this.textBoxConfirm.Text))
		{
			this.errorProvider.SetError(this.textBoxConfirm, "The confirmation password is not identical.");
			this.textBoxConfirm.Focus();
			return;
		}
		if (this.passwordHandler != null)
		{
			PasswordEventArgs args = new PasswordEventArgs();
			args.WritePassword(this.textBoxPassword.Text);
			// The handler runs before DialogResult is set, so a cancel leaves the dialog open for
			// another try.
			this.passwordHandler(this, args);
			if (args.Cancel)
			{
				this.errorProvider.SetError(this.textBoxPassword, "The password you supplied is not correct.");
				this.textBoxPassword.Focus();
				this.textBoxPassword.SelectAll();
				return;
			}
		}
		// buttonOK has no DialogResult of its own. Only this line ends the dialog, and only after
		// the checks above pass.
		this.DialogResult = DialogResult.OK;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		this.components = new Container();
		this.errorProvider = new ErrorProvider(this.components);
		this.tableLayoutPanelMain = new TableLayoutPanel();
		this.tableLayoutPanelButtons = new TableLayoutPanel();
		this.labelPrompt = new Label();
		this.textBoxPassword = new TextBox();
		this.labelConfirm = new Label();
		this.textBoxConfirm = new TextBox();
		this.buttonOK = new Button();
		this.buttonCancel = new Button();
		this.tableLayoutPanelMain.SuspendLayout();
		this.tableLayoutPanelButtons.SuspendLayout();
		this.SuspendLayout();
		// 
		// errorProvider
		// 
		this.errorProvider.ContainerControl = this;
		// 
		// tableLayoutPanelMain
		// 
		this.tableLayoutPanelMain.AutoSize = true;
		this.tableLayoutPanelMain.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelMain.ColumnCount = 1;
		this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelMain.Controls.Add(this.labelPrompt, 0, 0);
		this.tableLayoutPanelMain.Controls.Add(this.textBoxPassword, 0, 1);
		this.tableLayoutPanelMain.Controls.Add(this.labelConfirm, 0, 2);
		this.tableLayoutPanelMain.Controls.Add(this.textBoxConfirm, 0, 3);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelButtons, 0, 4);
		this.tableLayoutPanelMain.Location = new Point(10, 10);
		this.tableLayoutPanelMain.Margin = new Padding(0);
		this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
		this.tableLayoutPanelMain.RowCount = 5;
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.TabIndex = 0;
		// 
		// labelPrompt
		// 
		this.labelPrompt.AutoSize = true;
		this.labelPrompt.Name = "labelPrompt";
		this.labelPrompt.TabIndex = 0;
		this.labelPrompt.Text = "&Password:";
		// 
		// textBoxPassword
		// 
		this.textBoxPassword.Name = "textBoxPassword";
		this.textBoxPassword.Size = new Size(240, 20);
		this.textBoxPassword.TabIndex = 1;
		this.textBoxPassword.UseSystemPasswordChar = true;
		// 
		// labelConfirm
		// 
		this.labelConfirm.AutoSize = true;
		this.labelConfirm.Name = "labelConfirm";
		this.labelConfirm.TabIndex = 2;
		this.labelConfirm.Text = "&Reenter password to proceed:";
		// 
		// textBoxConfirm
		// 
		this.textBoxConfirm.Name = "textBoxConfirm";
		this.textBoxConfirm.Size = new Size(240, 20);
		this.textBoxConfirm.TabIndex = 3;
		this.textBoxConfirm.UseSystemPasswordChar = true;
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
		this.tableLayoutPanelButtons.Margin = new Padding(3, 10, 0, 0);
		this.tableLayoutPanelButtons.Name = "tableLayoutPanelButtons";
		this.tableLayoutPanelButtons.RowCount = 1;
		this.tableLayoutPanelButtons.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelButtons.TabIndex = 4;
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
		// 
		// PasswordDialog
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
		this.Name = "PasswordDialog";
		this.Padding = new Padding(10);
		this.ShowIcon = false;
		this.ShowInTaskbar = false;
		this.StartPosition = FormStartPosition.CenterParent;
		this.Text = "Password";
		this.tableLayoutPanelButtons.ResumeLayout(false);
		this.tableLayoutPanelButtons.PerformLayout();
		this.tableLayoutPanelMain.ResumeLayout(false);
		this.tableLayoutPanelMain.PerformLayout();
		this.ResumeLayout(false);
		this.PerformLayout();
	}
}
