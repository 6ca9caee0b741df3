using System;
using System.Drawing;
using System.Windows.Forms;

using SpreadsheetGear;
using SpreadsheetGear.Commands;

namespace RENNOTIA.Windows.Forms
{
	/// <summary>
	/// Inserts cells at the selection, shifting the cells beside it right or down, or inserts whole
	/// rows or columns.
	/// </summary>
	class InsertCellsDialog : DialogFormBase
	{
		private TableLayoutPanel tableLayoutPanelMain;
		private TableLayoutPanel tableLayoutPanelButtons;
		private GroupBox groupBoxKind;
		private RadioButton radioButtonShiftRight;
		private RadioButton radioButtonShiftDown;
		private RadioButton radioButtonEntireRow;
		private RadioButton radioButtonEntireColumn;
		private Button buttonOK;
		private Button buttonCancel;

		internal InsertCellsDialog(IWorkbookSet workbookSet) : base(workbookSet)
		{
			InitializeComponent();
		}

		internal override void InitEx()
		{
			radioButtonShiftDown.Checked = true;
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
				// Whole rows and columns reselect the original range afterwards, as the insert
				// of a row or column selection does (SelectionCommands.InsertSelection).
				if (radioButtonEntireRow.Checked || radioButtonEntireColumn.Checked)
				{
					command = manager.CreateCommandInsert(radioButtonEntireRow.Checked ? range.EntireRow : range.EntireColumn);
					CommandRange.Insert insert = command as CommandRange.Insert;
					if (insert != null)
						insert.ReselectRange = range;
				}
				else
				{
					command = manager.CreateCommandInsert(range, radioButtonShiftRight.Checked ? InsertShiftDirection.Right : InsertShiftDirection.Down);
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
			this.radioButtonShiftRight = new RadioButton();
			this.radioButtonShiftDown = new RadioButton();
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
			this.groupBoxKind.Controls.Add(this.radioButtonShiftRight);
			this.groupBoxKind.Controls.Add(this.radioButtonShiftDown);
			this.groupBoxKind.Controls.Add(this.radioButtonEntireRow);
			this.groupBoxKind.Controls.Add(this.radioButtonEntireColumn);
			this.groupBoxKind.Name = "groupBoxKind";
			this.groupBoxKind.Size = new Size(160, 116);
			this.groupBoxKind.TabIndex = 0;
			this.groupBoxKind.TabStop = false;
			this.groupBoxKind.Text = "Insert";
			// 
			// radioButtonShiftRight
			// 
			this.radioButtonShiftRight.AutoSize = true;
			this.radioButtonShiftRight.Location = new Point(10, 20);
			this.radioButtonShiftRight.Name = "radioButtonShiftRight";
			this.radioButtonShiftRight.TabIndex = 0;
			this.radioButtonShiftRight.Text = "Shift cells r&ight";
			this.radioButtonShiftRight.UseVisualStyleBackColor = true;
			// 
			// radioButtonShiftDown
			// 
			this.radioButtonShiftDown.AutoSize = true;
			this.radioButtonShiftDown.Location = new Point(10, 43);
			this.radioButtonShiftDown.Name = "radioButtonShiftDown";
			this.radioButtonShiftDown.TabIndex = 1;
			this.radioButtonShiftDown.Text = "Shift cells &down";
			this.radioButtonShiftDown.UseVisualStyleBackColor = true;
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
			// InsertCellsDialog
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
			this.Name = "InsertCellsDialog";
			this.Padding = new Padding(10);
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Insert";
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
