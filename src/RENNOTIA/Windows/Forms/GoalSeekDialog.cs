using System;
using System.Drawing;
using System.Windows.Forms;

using SpreadsheetGear;

namespace RENNOTIA.Windows.Forms
{
	/// <summary>
	/// Changes one cell until a formula cell reaches a value (IRange.GoalSeek). The set cell must
	/// be a single cell holding a formula, the value a number, and the changing cell a single cell
	/// holding a constant. A solution is written through the goal seek command, so it can be
	/// undone; when none is found the changing cell keeps its value.
	/// </summary>
	class GoalSeekDialog : DialogFormBase, RangeCommands.GoalSeekCommand.IGoalSeekTarget
	{
		private TableLayoutPanel tableLayoutPanelMain;
		private Label labelSetCell;
		private TextBox textBoxSetCell;
		private Label labelToValue;
		private TextBox textBoxToValue;
		private Label labelChangingCell;
		private TextBox textBoxChangingCell;
		private Label labelStatus;
		private Button buttonOK;
		private Button buttonCancel;
		private NumericValidator valueValidator;

		internal GoalSeekDialog(IWorkbookSet workbookSet) : base(workbookSet)
		{
			InitializeComponent();
			valueValidator = new NumericValidator(Host, _errorProvider, textBoxToValue, textBoxToValue, new ChangeHandler(Value_Change), Tone.Zero, 0, 0);
		}

		internal override void InitEx()
		{
			GetLock();
			try
			{
				IRange cell = ActiveCell;
				textBoxSetCell.Text = cell != null ? cell.GetAddress(false, false, ReferenceStyle.A1, false, null) : "";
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
			buttonOK.Enabled = Validator.HasActiveWorksheet;
		}

		/// <summary>
		/// The value has no bounds, so the validator's change notice has nothing to adjust.
		/// </summary>
		private void Value_Change(object sender, ChangeEventArgs e)
		{
		}

		/// <summary>
		/// Called before the goal seek command is undone; the status shown for the undone result
		/// no longer holds.
		/// </summary>
		void RangeCommands.GoalSeekCommand.IGoalSeekTarget.RestoreGoalSeekState()
		{
			if (!IsDisposed)
				labelStatus.Text = "";
		}

		/// <summary>
		/// Resolves a reference on the active worksheet to a single cell, or reports the error next
		/// to the box and returns null.
		/// </summary>
		private IRange GetCell(TextBox textBox, bool formula)
		{
			IRange cell = ActiveWorksheet.EvaluateRange(textBox.Text.Trim());
			string error = null;
			if (cell == null || cell.CellCount != 1)
				error = "Reference must be to a single cell.";
			else if (cell.HasFormula != formula)
				error = formula ? "Cell must contain a formula." : "Cell must contain a value.";
			_errorProvider.SetError(textBox, error != null ? error : "");
			return error != null ? null : cell;
		}

		private void OK_Click(object sender, EventArgs e)
		{
			labelStatus.Text = "";
			GetLock();
			try
			{
				IRange target = GetCell(textBoxSetCell, true);
				bool valueValid = valueValidator.ValidateInput();
				IRange changing = GetCell(textBoxChangingCell, false);
				if (target == null || !valueValid || changing == null)
					return;
				RangeCommands.GoalSeekCommand command = new RangeCommands.GoalSeekCommand(this, target, changing);
				object original = changing.Value;
				bool found = target.GoalSeek(valueValidator.GetParsedValue(), changing);
				// The solution is taken from the cell, then the cell gets its value back, so that
				// the command records that value for undo before it writes the solution.
				command.CaptureOriginalValue();
				changing.Value = original;
				if (!found)
				{
					labelStatus.Text = "Goal seeking with cell " + textBoxSetCell.Text.Trim() + " may not have found a solution.";
					return;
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

		private void InitializeComponent()
		{
			this.tableLayoutPanelMain = new TableLayoutPanel();
			this.labelSetCell = new Label();
			this.textBoxSetCell = new TextBox();
			this.labelToValue = new Label();
			this.textBoxToValue = new TextBox();
			this.labelChangingCell = new Label();
			this.textBoxChangingCell = new TextBox();
			this.labelStatus = new Label();
			this.tableLayoutPanelMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanelMain
			// 
			this.tableLayoutPanelMain.ColumnCount = 2;
			this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelMain.Controls.Add(this.labelSetCell, 0, 0);
			this.tableLayoutPanelMain.Controls.Add(this.textBoxSetCell, 1, 0);
			this.tableLayoutPanelMain.Controls.Add(this.labelToValue, 0, 1);
			this.tableLayoutPanelMain.Controls.Add(this.textBoxToValue, 1, 1);
			this.tableLayoutPanelMain.Controls.Add(this.labelChangingCell, 0, 2);
			this.tableLayoutPanelMain.Controls.Add(this.textBoxChangingCell, 1, 2);
			this.tableLayoutPanelMain.Controls.Add(this.labelStatus, 0, 3);
			this.tableLayoutPanelMain.RowCount = 5;
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			// 
			// labelSetCell
			// 
			this.labelSetCell.Anchor = AnchorStyles.Left;
			this.labelSetCell.AutoSize = true;
			this.labelSetCell.Name = "labelSetCell";
			this.labelSetCell.TabIndex = 0;
			this.labelSetCell.Text = "S&et cell:";
			// 
			// textBoxSetCell
			// 
			this.textBoxSetCell.Name = "textBoxSetCell";
			this.textBoxSetCell.Size = new Size(120, 20);
			this.textBoxSetCell.TabIndex = 1;
			// 
			// labelToValue
			// 
			this.labelToValue.Anchor = AnchorStyles.Left;
			this.labelToValue.AutoSize = true;
			this.labelToValue.Name = "labelToValue";
			this.labelToValue.TabIndex = 2;
			this.labelToValue.Text = "To &value:";
			// 
			// textBoxToValue
			// 
			this.textBoxToValue.Name = "textBoxToValue";
			this.textBoxToValue.Size = new Size(120, 20);
			this.textBoxToValue.TabIndex = 3;
			// 
			// labelChangingCell
			// 
			this.labelChangingCell.Anchor = AnchorStyles.Left;
			this.labelChangingCell.AutoSize = true;
			this.labelChangingCell.Name = "labelChangingCell";
			this.labelChangingCell.TabIndex = 4;
			this.labelChangingCell.Text = "By &changing cell:";
			// 
			// textBoxChangingCell
			// 
			this.textBoxChangingCell.Name = "textBoxChangingCell";
			this.textBoxChangingCell.Size = new Size(120, 20);
			this.textBoxChangingCell.TabIndex = 5;
			// 
			// labelStatus
			// 
			this.labelStatus.AutoSize = true;
			this.tableLayoutPanelMain.SetColumnSpan(this.labelStatus, 2);
			this.labelStatus.MaximumSize = new Size(240, 0);
			this.labelStatus.Name = "labelStatus";
			this.labelStatus.TabIndex = 6;
			LayOutFixedDialog(this.tableLayoutPanelMain, "GoalSeekDialog", "Goal Seek", new EventHandler(this.OK_Click), out this.buttonOK, out this.buttonCancel);
		}
	}
}
