using System;
using System.Drawing;
using System.Windows.Forms;

using SpreadsheetGear;
using SpreadsheetGear.Commands;

namespace RENNOTIA.Windows.Forms
{
	/// <summary>
	/// A dialog that inserts or deletes cells at the selection, shifting the cells beside it
	/// across or along, or whole rows or columns.
	/// </summary>
	abstract class ShiftCellsDialogBase : DialogFormBase
	{
		private TableLayoutPanel tableLayoutPanelMain;
		private GroupBox groupBoxKind;
		private RadioButton radioButtonShiftAcross;
		private RadioButton radioButtonShiftAlong;
		private RadioButton radioButtonEntireRow;
		private RadioButton radioButtonEntireColumn;
		private Button buttonOK;
		private Button buttonCancel;

		/// <summary>
		/// The text names both the dialog and the box of the choices; across and along name the
		/// two shift directions ("Right", "Down") and give their texts after "Shift cells ".
		/// </summary>
		internal ShiftCellsDialogBase(IWorkbookSet workbookSet, string name, string text, string across, string acrossText, string along, string alongText) : base(workbookSet)
		{
			InitializeComponent(name, text, across, acrossText, along, alongText);
		}

		/// <summary>
		/// The command for whole rows or columns, which selects reselect again afterwards.
		/// </summary>
		internal abstract Command CreateCommand(CommandManager manager, IRange entire, IRange reselect);

		/// <summary>
		/// The command for the cells of the range, shifting the cells beside them across (along
		/// a row) or else along a column.
		/// </summary>
		internal abstract Command CreateCommand(CommandManager manager, IRange range, bool across);

		internal override void InitEx()
		{
			radioButtonShiftAlong.Checked = true;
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
			ExecuteAndClose(() =>
			{
				IRange range = SelectedRange;
				CommandManager manager = Host.GetCommandManager();
				if (radioButtonEntireRow.Checked || radioButtonEntireColumn.Checked)
					return CreateCommand(manager, radioButtonEntireRow.Checked ? range.EntireRow : range.EntireColumn, range);
				return CreateCommand(manager, range, radioButtonShiftAcross.Checked);
			});
		}

		private void InitializeComponent(string name, string text, string across, string acrossText, string along, string alongText)
		{
			this.tableLayoutPanelMain = new TableLayoutPanel();
			this.groupBoxKind = new GroupBox();
			this.radioButtonShiftAcross = new RadioButton();
			this.radioButtonShiftAlong = new RadioButton();
			this.radioButtonEntireRow = new RadioButton();
			this.radioButtonEntireColumn = new RadioButton();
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
			this.groupBoxKind.Controls.Add(this.radioButtonShiftAcross);
			this.groupBoxKind.Controls.Add(this.radioButtonShiftAlong);
			this.groupBoxKind.Controls.Add(this.radioButtonEntireRow);
			this.groupBoxKind.Controls.Add(this.radioButtonEntireColumn);
			this.groupBoxKind.Name = "groupBoxKind";
			this.groupBoxKind.Size = new Size(160, 116);
			this.groupBoxKind.TabIndex = 0;
			this.groupBoxKind.TabStop = false;
			this.groupBoxKind.Text = text;
			SetUpChoice(this.radioButtonShiftAcross, "radioButtonShift" + across, "Shift cells " + acrossText, 0);
			SetUpChoice(this.radioButtonShiftAlong, "radioButtonShift" + along, "Shift cells " + alongText, 1);
			SetUpChoice(this.radioButtonEntireRow, "radioButtonEntireRow", "Entire &row", 2);
			SetUpChoice(this.radioButtonEntireColumn, "radioButtonEntireColumn", "Entire &column", 3);
			this.groupBoxKind.ResumeLayout(false);
			this.groupBoxKind.PerformLayout();
			LayOutFixedDialog(this.tableLayoutPanelMain, name, text, new EventHandler(this.OK_Click), out this.buttonOK, out this.buttonCancel);
		}

		/// <summary>
		/// Places a choice in the box, one below the other from the top.
		/// </summary>
		private static void SetUpChoice(RadioButton radioButton, string name, string text, int index)
		{
			radioButton.AutoSize = true;
			radioButton.Location = new Point(10, 20 + 23 * index);
			radioButton.Name = name;
			radioButton.TabIndex = index;
			radioButton.Text = text;
			radioButton.UseVisualStyleBackColor = true;
		}
	}
}
