using System;
using System.Drawing;
using System.Windows.Forms;

using SpreadsheetGear;

namespace RENNOTIA.Windows.Forms
{
	/// <summary>
	/// Custom AutoFilter of one column: one or two comparisons joined by And or Or. The AutoFilter
	/// menu that opens it is the target of its DialogArgs and gives the column, the operators to
	/// start with (CustomOperator1/2) and, for its Custom Filter item (IsCustomAnd), the
	/// column's current criteria.
	/// </summary>
	class AutoFilterCustomDialog : DialogFormBase
	{
		private TableLayoutPanel tableLayoutPanelMain;
		private Label labelShowRows;
		private ComboBox comboBoxOperator1;
		private TextBox textBoxValue1;
		private RadioButton radioButtonAnd;
		private RadioButton radioButtonOr;
		private ComboBox comboBoxOperator2;
		private TextBox textBoxValue2;
		private Button buttonOK;
		private Button buttonCancel;
		private AutoFilterMenu menu;

		internal AutoFilterCustomDialog(IWorkbookSet workbookSet) : base(workbookSet)
		{
			InitializeComponent();
			CommonHelpers.AddAllStrings(comboBoxOperator1.Items, CommonHelpers.GetFilterOperatorTexts(CommonHelpers.ComparisonKindOrder));
			CommonHelpers.AddAllStrings(comboBoxOperator2.Items, CommonHelpers.GetFilterOperatorTexts(CommonHelpers.ComparisonKindOrder));
		}

		internal override void InitEx()
		{
			menu = (AutoFilterMenu)((IWindowBounds)this).GetPendingArgs().GetTarget();
			GetLock();
			try
			{
				labelShowRows.Text = "Show rows where: " + menu.ColumnCaption();
				ComparisonKind operator1 = menu.CustomOperator1();
				ComparisonKind operator2 = menu.CustomOperator2();
				string text1 = "";
				string text2 = "";
				bool or = false;
				// Only the Custom Filter item with a first criterion already set loads the
				// column's criteria; otherwise the menu's starting operators are used and both
				// values start empty.
				if (menu.IsCustomAnd() && menu.Criteria1Operator() != ComparisonKind.None)
				{
					operator1 = menu.Criteria1Operator();
					operator2 = menu.Criteria2Operator();
					text1 = menu.Criteria1Text();
					// A second criterion of None keeps its text box empty.
					text2 = menu.Criteria2Operator() != ComparisonKind.None ? menu.Criteria2Text() : "";
					or = menu.FilterOperator() == AutoFilterOperator.Or;
				}
				// The index is the operator's position in ComparisonKindOrder, the order the items
				// were added in the constructor. An operator not in that list gives -1, no
				// selection.
				comboBoxOperator1.SelectedIndex = Array.IndexOf(CommonHelpers.ComparisonKindOrder, operator1);
				comboBoxOperator2.SelectedIndex = Array.IndexOf(CommonHelpers.ComparisonKindOrder, operator2);
				textBoxValue1.Text = text1;
				textBoxValue2.Text = text2;
				if (or)
					radioButtonOr.Checked = true;
				else
					radioButtonAnd.Checked = true;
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

		/// <summary>
		/// Writes a comparison as the criteria text that the AutoFilter menu reads back
		/// (AutoFilterMenu.ParseCriteria): an operator prefix, with wildcards for the begins, ends
		/// and contains kinds. None gives null, no criterion.
		/// </summary>
		private static string BuildCriteria(ComparisonKind kind, string text)
		{
			// For example, Contains with "ab" gives "=*ab*" and NotBeginsWith with "ab" gives
			// "<>ab*".
			switch (kind)
			{
				case ComparisonKind.Equal:
					return "=" + text;
				case ComparisonKind.NotEqual:
					return "<>" + text;
				case ComparisonKind.Greater:
					return ">" + text;
				case ComparisonKind.GreaterOrEqual:
					return ">=" + text;
				case ComparisonKind.Less:
					return "<" + text;
				case ComparisonKind.LessOrEqual:
					return "<=" + text;
				case ComparisonKind.BeginsWith:
					return "=" + text + "*";
				case ComparisonKind.NotBeginsWith:
					return "<>" + text + "*";
				case ComparisonKind.EndsWith:
					return "=*" + text;
				case ComparisonKind.NotEndsWith:
					return "<>*" + text;
				case ComparisonKind.Contains:
					return "=*" + text + "*";
				case ComparisonKind.NotContains:
					return "<>*" + text + "*";
				default:
					return null;
			}
		}

		/// <summary>
		/// One comparison is applied as a Custom filter, two as an And or Or filter.
		/// </summary>
		private void OK_Click(object sender, EventArgs e)
		{
			string criteria1 = BuildCriteria(CommonHelpers.ParseFilterOperator(comboBoxOperator1.Text), textBoxValue1.Text);
			string criteria2 = BuildCriteria(CommonHelpers.ParseFilterOperator(comboBoxOperator2.Text), textBoxValue2.Text);
			// When only the second comparison is set, it moves into first place, so a single
			// comparison is always criteria1. When both are None, both stay null and the filter is
			// Custom.
			if (criteria1 == null)
			{
				criteria1 = criteria2;
				criteria2 = null;
			}
			// And or Or applies only when two comparisons are present.
			AutoFilterOperator filterOperator = criteria2 == null ? AutoFilterOperator.Custom : (radioButtonOr.Checked ? AutoFilterOperator.Or : AutoFilterOperator.And);
			ExecuteAndClose(() => new RangeCommands.FilterCommand(menu.FilterRange(), menu.ColumnOffset(), criteria1, criteria2, filterOperator));
		}

		private void InitializeComponent()
		{
			this.tableLayoutPanelMain = new TableLayoutPanel();
			this.labelShowRows = new Label();
			this.comboBoxOperator1 = new ComboBox();
			this.textBoxValue1 = new TextBox();
			this.radioButtonAnd = new RadioButton();
			this.radioButtonOr = new RadioButton();
			this.comboBoxOperator2 = new ComboBox();
			this.textBoxValue2 = new TextBox();
			this.tableLayoutPanelMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanelMain
			// 
			this.tableLayoutPanelMain.ColumnCount = 2;
			this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelMain.Controls.Add(this.labelShowRows, 0, 0);
			this.tableLayoutPanelMain.Controls.Add(this.comboBoxOperator1, 0, 1);
			this.tableLayoutPanelMain.Controls.Add(this.textBoxValue1, 1, 1);
			this.tableLayoutPanelMain.Controls.Add(this.radioButtonAnd, 0, 2);
			this.tableLayoutPanelMain.Controls.Add(this.radioButtonOr, 1, 2);
			this.tableLayoutPanelMain.Controls.Add(this.comboBoxOperator2, 0, 3);
			this.tableLayoutPanelMain.Controls.Add(this.textBoxValue2, 1, 3);
			this.tableLayoutPanelMain.RowCount = 5;
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			// 
			// labelShowRows
			// 
			this.labelShowRows.AutoSize = true;
			this.tableLayoutPanelMain.SetColumnSpan(this.labelShowRows, 2);
			this.labelShowRows.Margin = new Padding(3, 3, 3, 6);
			this.labelShowRows.Name = "labelShowRows";
			this.labelShowRows.TabIndex = 0;
			this.labelShowRows.Text = "Show rows where:";
			// 
			// comboBoxOperator1
			// 
			this.comboBoxOperator1.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBoxOperator1.FormattingEnabled = true;
			this.comboBoxOperator1.Name = "comboBoxOperator1";
			this.comboBoxOperator1.Size = new Size(160, 21);
			this.comboBoxOperator1.TabIndex = 1;
			// 
			// textBoxValue1
			// 
			this.textBoxValue1.Name = "textBoxValue1";
			this.textBoxValue1.Size = new Size(160, 20);
			this.textBoxValue1.TabIndex = 2;
			// 
			// radioButtonAnd
			// 
			this.radioButtonAnd.AutoSize = true;
			this.radioButtonAnd.Name = "radioButtonAnd";
			this.radioButtonAnd.TabIndex = 3;
			this.radioButtonAnd.Text = "&And";
			this.radioButtonAnd.UseVisualStyleBackColor = true;
			// 
			// radioButtonOr
			// 
			this.radioButtonOr.AutoSize = true;
			this.radioButtonOr.Name = "radioButtonOr";
			this.radioButtonOr.TabIndex = 4;
			this.radioButtonOr.Text = "&Or";
			this.radioButtonOr.UseVisualStyleBackColor = true;
			// 
			// comboBoxOperator2
			// 
			this.comboBoxOperator2.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBoxOperator2.FormattingEnabled = true;
			this.comboBoxOperator2.Name = "comboBoxOperator2";
			this.comboBoxOperator2.Size = new Size(160, 21);
			this.comboBoxOperator2.TabIndex = 5;
			// 
			// textBoxValue2
			// 
			this.textBoxValue2.Name = "textBoxValue2";
			this.textBoxValue2.Size = new Size(160, 20);
			this.textBoxValue2.TabIndex = 6;
			LayOutFixedDialog(this.tableLayoutPanelMain, "AutoFilterCustomDialog", "Custom AutoFilter", new EventHandler(this.OK_Click), out this.buttonOK, out this.buttonCancel);
		}
	}
}
