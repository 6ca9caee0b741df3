using System;
using System.Drawing;
using System.Windows.Forms;

using SpreadsheetGear;
using SpreadsheetGear.Commands;

namespace RENNOTIA.Windows.Forms
{
	/// <summary>
	/// A dialog that acts on the rows or on the columns of the selection, as the user chooses.
	/// </summary>
	abstract class RowsOrColumnsDialogBase : DialogFormBase
	{
		private TableLayoutPanel tableLayoutPanelMain;
		private GroupBox groupBoxKind;
		private RadioButton radioButtonRows;
		private RadioButton radioButtonColumns;
		private Button buttonOK;
		private Button buttonCancel;

		/// <summary>
		/// The text names both the dialog and the box of the two choices.
		/// </summary>
		internal RowsOrColumnsDialogBase(IWorkbookSet workbookSet, string name, string text) : base(workbookSet)
		{
			InitializeComponent(name, text);
		}

		/// <summary>
		/// The command for the selection's rows, or its columns; made under the lock.
		/// </summary>
		internal abstract Command CreateCommand(IRange range, bool rows);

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
			ExecuteAndClose(() => CreateCommand(SelectedRange, radioButtonRows.Checked));
		}

		private void InitializeComponent(string name, string text)
		{
			this.tableLayoutPanelMain = new TableLayoutPanel();
			this.groupBoxKind = new GroupBox();
			this.radioButtonRows = new RadioButton();
			this.radioButtonColumns = new RadioButton();
			this.tableLayoutPanelMain.SuspendLayout();
			this.groupBoxKind.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanelMain
			// 
			this.tableLayoutPanelMain.ColumnCount = 1;
			this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelMain.Controls.Add(this.groupBoxKind, 0, 0);
			this.tableLayoutPanelMain.RowCount = 2;
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			// 
			// groupBoxKind
			// 
			this.groupBoxKind.Controls.Add(this.radioButtonRows);
			this.groupBoxKind.Controls.Add(this.radioButtonColumns);
			this.groupBoxKind.Name = "groupBoxKind";
			this.groupBoxKind.Size = new Size(160, 70);
			this.groupBoxKind.TabIndex = 0;
			this.groupBoxKind.TabStop = false;
			this.groupBoxKind.Text = text;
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
			this.groupBoxKind.ResumeLayout(false);
			this.groupBoxKind.PerformLayout();
			LayOutFixedDialog(this.tableLayoutPanelMain, name, text, new EventHandler(this.OK_Click), out this.buttonOK, out this.buttonCancel);
		}
	}
}
