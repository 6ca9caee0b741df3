using System;
using System.Drawing;
using System.Windows.Forms;

using SpreadsheetGear;

namespace RENNOTIA.Windows.Forms
{
	/// <summary>
	/// Top 10 AutoFilter of one column: the top or bottom items or percent. The AutoFilter menu
	/// that opens it is the target of its DialogArgs and gives the column, the operator to start
	/// with (SecondOperator) and the count (DialogTopCount). A count of items runs from 1 to 500,
	/// a percent from 1 to 100.
	/// </summary>
	class AutoFilterTop10Dialog : DialogFormBase
	{
		private TableLayoutPanel tableLayoutPanelMain;
		private Label labelShow;
		private ComboBox comboBoxTopBottom;
		private NumericUpDown numericUpDownCount;
		private ComboBox comboBoxItemsPercent;
		private Button buttonOK;
		private Button buttonCancel;
		private NumericValidator countValidator;
		private AutoFilterMenu menu;

		internal AutoFilterTop10Dialog(IWorkbookSet workbookSet) : base(workbookSet)
		{
			InitializeComponent();
			// The 1 to 500 bounds match the up-down control; Count_Change lowers the maximum to
			// 100 when Percent is chosen.
			countValidator = new NumericValidator(Host, _errorProvider, numericUpDownCount, numericUpDownCount, new ChangeHandler(Count_Change), Tone.Five, 1, 500);
		}

		internal override void InitEx()
		{
			menu = (AutoFilterMenu)((IWindowBounds)this).GetPendingArgs().GetTarget();
			AutoFilterOperator filterOperator = menu.SecondOperator();
			// Index 1 is Bottom or Percent, following the item order Top, Bottom and Items,
			// Percent.
			bool bottom = filterOperator == AutoFilterOperator.Bottom10Items || filterOperator == AutoFilterOperator.Bottom10Percent;
			bool percent = filterOperator == AutoFilterOperator.Top10Percent || filterOperator == AutoFilterOperator.Bottom10Percent;
			comboBoxTopBottom.SelectedIndex = bottom ? 1 : 0;
			comboBoxItemsPercent.SelectedIndex = percent ? 1 : 0;
			// Clamped to the control's range, so a count of 0 shows 1 and 800 shows 500.
			numericUpDownCount.Value = Math.Max(numericUpDownCount.Minimum, Math.Min(numericUpDownCount.Maximum, menu.DialogTopCount()));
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
		/// A percent cannot pass 100.
		/// </summary>
		private void Count_Change(object sender, ChangeEventArgs e)
		{
			e.SetMaximum(comboBoxItemsPercent.SelectedIndex == 1 ? 100 : 500);
		}

		private void OK_Click(object sender, EventArgs e)
		{
			// A count out of range stops here and the dialog stays open.
			if (!countValidator.ValidateInput())
				return;
			bool bottom = comboBoxTopBottom.SelectedIndex == 1;
			AutoFilterOperator filterOperator;
			if (comboBoxItemsPercent.SelectedIndex == 1)
				filterOperator = bottom ? AutoFilterOperator.Bottom10Percent : AutoFilterOperator.Top10Percent;
			else
				filterOperator = bottom ? AutoFilterOperator.Bottom10Items : AutoFilterOperator.Top10Items;
			// The count goes in as the first criteria.
			ExecuteAndClose(() => new RangeCommands.FilterCommand(menu.FilterRange(), menu.ColumnOffset(), countValidator.GetParsedInteger(), null, filterOperator));
		}

		private void InitializeComponent()
		{
			this.tableLayoutPanelMain = new TableLayoutPanel();
			this.labelShow = new Label();
			this.comboBoxTopBottom = new ComboBox();
			this.numericUpDownCount = new NumericUpDown();
			this.comboBoxItemsPercent = new ComboBox();
			((System.ComponentModel.ISupportInitialize)this.numericUpDownCount).BeginInit();
			this.tableLayoutPanelMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanelMain
			// 
			this.tableLayoutPanelMain.ColumnCount = 3;
			this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelMain.Controls.Add(this.labelShow, 0, 0);
			this.tableLayoutPanelMain.Controls.Add(this.comboBoxTopBottom, 0, 1);
			this.tableLayoutPanelMain.Controls.Add(this.numericUpDownCount, 1, 1);
			this.tableLayoutPanelMain.Controls.Add(this.comboBoxItemsPercent, 2, 1);
			this.tableLayoutPanelMain.RowCount = 3;
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			// 
			// labelShow
			// 
			this.labelShow.AutoSize = true;
			this.tableLayoutPanelMain.SetColumnSpan(this.labelShow, 3);
			this.labelShow.Name = "labelShow";
			this.labelShow.TabIndex = 0;
			this.labelShow.Text = "Show";
			// 
			// comboBoxTopBottom
			// 
			this.comboBoxTopBottom.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBoxTopBottom.FormattingEnabled = true;
			this.comboBoxTopBottom.Items.AddRange(new object[] { "Top", "Bottom" });
			this.comboBoxTopBottom.Name = "comboBoxTopBottom";
			this.comboBoxTopBottom.Size = new Size(80, 21);
			this.comboBoxTopBottom.TabIndex = 1;
			// 
			// numericUpDownCount
			// 
			this.numericUpDownCount.Maximum = new decimal(new int[] { 500, 0, 0, 0 });
			this.numericUpDownCount.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.numericUpDownCount.Name = "numericUpDownCount";
			this.numericUpDownCount.Size = new Size(60, 20);
			this.numericUpDownCount.TabIndex = 2;
			this.numericUpDownCount.Value = new decimal(new int[] { 10, 0, 0, 0 });
			// 
			// comboBoxItemsPercent
			// 
			this.comboBoxItemsPercent.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBoxItemsPercent.FormattingEnabled = true;
			this.comboBoxItemsPercent.Items.AddRange(new object[] { "Items", "Percent" });
			this.comboBoxItemsPercent.Name = "comboBoxItemsPercent";
			this.comboBoxItemsPercent.Size = new Size(80, 21);
			this.comboBoxItemsPercent.TabIndex = 3;
			((System.ComponentModel.ISupportInitialize)this.numericUpDownCount).EndInit();
			LayOutFixedDialog(this.tableLayoutPanelMain, "AutoFilterTop10Dialog", "Top 10 AutoFilter", new EventHandler(this.OK_Click), out this.buttonOK, out this.buttonCancel);
		}
	}
}
