using System;
using System.Drawing;
using System.Windows.Forms;

using SpreadsheetGear;
using SpreadsheetGear.Commands;

namespace RENNOTIA.Windows.Forms
{
	/// <summary>
	/// Deletes the selected cells, shifting the cells beside them left or up, or deletes whole rows
	/// or columns.
	/// </summary>
	class DeleteCellsDialog : DialogFormBase
	{
		private TableLayoutPanel tableLayoutPanelMain;
		private TableLayoutPanel tableLayoutPanelButtons;
		private GroupBox groupBoxKind;
		private RadioButton radioButtonShiftLeft;
		private RadioButton radioButtonShiftUp;
		private RadioButton radioButtonEntireRow;
		private RadioButton radioButtonEntireColumn;
		private Button buttonOK;
		private Button buttonCancel;

		internal DeleteCellsDialog(IWorkbookSet workbookSet) : base(workbookSet)
		{
			InitializeComponent();
		}

		internal override void InitEx()
		{
			radioButtonShiftUp.Checked = true;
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
				IRange range = SelectedRange;
				CommandManager manager = Host.GetCommandManager();
				Command command;
				// Whole rows and columns reselect the original range afterwards, as the delete
				// of a row or column selection does (SelectionCommands.DeleteSelection).
				if (radioButtonEntireRow.Checked || radioButtonEntireColumn.Checked)
				{
					command = manager.CreateCommandDelete(radioButtonEntireRow.Checked ? range.EntireRow : range.EntireColumn);
					CommandRange.Delete delete = command as CommandRange.Delete;
					if (delete != null)
						delete.ReselectRange = range;
				}
				else
				{
					command = manager.CreateCommandDelete(range, radioButtonShiftLeft.Checked ? DeleteShiftDirection.Left : DeleteShiftDirection.Up);
				}
				if (!ExecuteCommand(command))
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
			this.radioButtonShiftLeft = new RadioButton();
			this.radioButtonShiftUp = new RadioButton();
			this.radioButtonEntireRow = new RadioButton();
			this.radioButtonEntireColumn = new RadioButton();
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
			this.groupBoxKind.Controls.Add(this.radioButtonShiftLeft);
			this.groupBoxKind.Controls.Add(this.radioButtonShiftUp);
			this.groupBoxKind.Controls.Add(this.radioButtonEntireRow);
			this.groupBoxKind.Controls.Add(this.radioButtonEntireColumn);
			this.groupBoxKind.Name = "groupBoxKind";
			this.groupBoxKind.Size = new Size(160, 116);
			this.groupBoxKind.TabIndex = 0;
			this.groupBoxKind.TabStop = false;
			this.groupBoxKind.Text = "Delete";
			// 
			// radioButtonShiftLeft
			// 
			this.radioButtonShiftLeft.AutoSize = true;
			this.radioButtonShiftLeft.Location = new Point(10, 20);
			this.radioButtonShiftLeft.Name = "radioButtonShiftLeft";
			this.radioButtonShiftLeft.TabIndex = 0;
			this.radioButtonShiftLeft.Text = "Shift cells &left";
			this.radioButtonShiftLeft.UseVisualStyleBackColor = true;
			// 
			// radioButtonShiftUp
			// 
			this.radioButtonShiftUp.AutoSize = true;
			this.radioButtonShiftUp.Location = new Point(10, 43);
			this.radioButtonShiftUp.Name = "radioButtonShiftUp";
			this.radioButtonShiftUp.TabIndex = 1;
			this.radioButtonShiftUp.Text = "Shift cells &up";
			this.radioButtonShiftUp.UseVisualStyleBackColor = true;
			// 
			// radioButtonEntireRow
			// 
			this.radioButtonEntireRow.AutoSize = true;
			this.radioButtonEntireRow.Location = new Point(10, 66);
			this.radioButtonEntireRow.Name = "radioButtonEntireRow";
			this.radioButtonEntireRow.TabIndex = 2;
			this.radioButtonEntireRow.Text = "Entire &row";
			this.radioButtonEntireRow.UseVisualStyleBackColor = true;
			// 
			// radioButtonEntireColumn
			// 
			this.radioButtonEntireColumn.AutoSize = true;
			this.radioButtonEntireColumn.Location = new Point(10, 89);
			this.radioButtonEntireColumn.Name = "radioButtonEntireColumn";
			this.radioButtonEntireColumn.TabIndex = 3;
			this.radioButtonEntireColumn.Text = "Entire &column";
			this.radioButtonEntireColumn.UseVisualStyleBackColor = true;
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
			// DeleteCellsDialog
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
			this.Name = "DeleteCellsDialog";
			this.Padding = new Padding(10);
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Delete";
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
