using System;
using System.Drawing;
using System.Windows.Forms;

using SpreadsheetGear;

namespace RENNOTIA.Windows.Forms
{
	/// <summary>
	/// Ungroups the rows or the columns of the selection.
	/// </summary>
	class UngroupDialog : DialogFormBase
	{
		private TableLayoutPanel tableLayoutPanelMain;
		private TableLayoutPanel tableLayoutPanelButtons;
		private GroupBox groupBoxKind;
		private RadioButton radioButtonRows;
		private RadioButton radioButtonColumns;
		private Button buttonOK;
		private Button buttonCancel;

		internal UngroupDialog(IWorkbookSet workbookSet) : base(workbookSet)
		{
			InitializeComponent();
		}

		/// <summary>
		/// Columns are offered first only when whole columns are selected.
		/// </summary>
		internal override void InitEx()
		{
			GetLock();
			try
			{
				if (Validator.IsEntireColumnsSelected)
					radioButtonColumns.Checked = true;
				else
					radioButtonRows.Checked = true;
			}
			finally
			{
				ReleaseLock();
			}
		}

		internal override bool CheckUIStateChange(HostEventArgs e)
		{
			return true;
		}

		internal override void ValidateUIStateEx()
		{
			buttonOK.Enabled = Validator.CanActOnWorksheet;
		}

		private void OK_Click(object sender, EventArgs e)
		{
			GetLock();
			try
			{
				if (!ExecuteCommand(new RangeCommands.UngroupCommand(SelectedRange, radioButtonRows.Checked)))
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
			this.groupBoxKind = new GroupBox();
			this.radioButtonRows = new RadioButton();
			this.radioButtonColumns = new RadioButton();
			this.buttonOK = new Button();
			this.buttonCancel = new Button();
			this.tableLayoutPanelMain.SuspendLayout();
			this.tableLayoutPanelButtons.SuspendLayout();
			this.groupBoxKind.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanelMain
			// 
			this.tableLayoutPanelMain.AutoSize = true;
			this.tableLayoutPanelMain.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanelMain.ColumnCount = 1;
			this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelMain.Controls.Add(this.groupBoxKind, 0, 0);
			this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelButtons, 0, 1);
			this.tableLayoutPanelMain.Location = new Point(10, 10);
			this.tableLayoutPanelMain.Margin = new Padding(0);
			this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
			this.tableLayoutPanelMain.RowCount = 2;
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.TabIndex = 0;
			// 
			// groupBoxKind
			// 
			this.groupBoxKind.Controls.Add(this.radioButtonRows);
			this.groupBoxKind.Controls.Add(this.radioButtonColumns);
			this.groupBoxKind.Name = "groupBoxKind";
			this.groupBoxKind.Size = new Size(160, 70);
			this.groupBoxKind.TabIndex = 0;
			this.groupBoxKind.TabStop = false;
			this.groupBoxKind.Text = "Ungroup";
			// 
			// radioButtonRows
			// 
			this.radioButtonRows.AutoSize = true;
			this.radioButtonRows.Location = new Point(10, 20);
			this.radioButtonRows.Name = "radioButtonRows";
			this.radioButtonRows.TabIndex = 0;
			this.radioButtonRows.Text = "&Rows";
			this.radioButtonRows.UseVisualStyleBackColor = true;
			// 
			// radioButtonColumns
			// 
			this.radioButtonColumns.AutoSize = true;
			this.radioButtonColumns.Location = new Point(10, 43);
			this.radioButtonColumns.Name = "radioButtonColumns";
			this.radioButtonColumns.TabIndex = 1;
			this.radioButtonColumns.Text = "&Columns";
			this.radioButtonColumns.UseVisualStyleBackColor = true;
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
			this.tableLayoutPanelButtons.TabIndex = 1;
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
			// UngroupDialog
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
			this.Name = "UngroupDialog";
			this.Padding = new Padding(10);
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Ungroup";
			this.groupBoxKind.ResumeLayout(false);
			this.groupBoxKind.PerformLayout();
			this.tableLayoutPanelButtons.ResumeLayout(false);
			this.tableLayoutPanelButtons.PerformLayout();
			this.tableLayoutPanelMain.ResumeLayout(false);
			this.tableLayoutPanelMain.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
