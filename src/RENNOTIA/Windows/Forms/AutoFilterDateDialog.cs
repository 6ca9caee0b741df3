using System;
using System.Drawing;
using System.Windows.Forms;

using SpreadsheetGear;

namespace RENNOTIA.Windows.Forms
{
	/// <summary>
	/// Date AutoFilter of one column: one dynamic date criterion such as Today or This Month. The
	/// AutoFilter menu that opens it is the target of its DialogArgs and gives the column and its
	/// current criterion.
	/// </summary>
	class AutoFilterDateDialog : DialogFormBase
	{
		private TableLayoutPanel tableLayoutPanelMain;
		private Label labelShowRows;
		private ComboBox comboBoxCriteria;
		private Button buttonOK;
		private Button buttonCancel;
		private AutoFilterMenu menu;

		internal AutoFilterDateDialog(IWorkbookSet workbookSet) : base(workbookSet)
		{
			InitializeComponent();
			CommonHelpers.AddAllStrings(comboBoxCriteria.Items, CommonHelpers.GetDynamicCriteriaTexts(CommonHelpers.DynamicFilterCriteriaOrder));
		}

		/// <summary>
		/// The list has no average criteria, so a column filtered above or below average starts
		/// on Today.
		/// </summary>
		internal override void InitEx()
		{
			menu = (AutoFilterMenu)((IWindowBounds)this).GetPendingArgs().GetTarget();
			labelShowRows.Text = "Show rows where: " + menu.ColumnCaption();
			DynamicFilterCriteria criteria = menu.DynamicCriteria();
			if (!CommonHelpers.IsNotAverageCriteria(criteria))
				criteria = DynamicFilterCriteria.Today;
			// The index is the criterion's position in DynamicFilterCriteriaOrder, the order the
			// items were added in the constructor, so ParseDynamicCriteria reads the same
			// criterion back from the text.
			comboBoxCriteria.SelectedIndex = Array.IndexOf(CommonHelpers.DynamicFilterCriteriaOrder, criteria);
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
			DynamicFilterCriteria criteria = CommonHelpers.ParseDynamicCriteria(comboBoxCriteria.Text);
			// A dynamic filter carries its criterion as the first criteria and has no second.
			ExecuteAndClose(() => new RangeCommands.FilterCommand(menu.FilterRange(), menu.ColumnOffset(), criteria, null, AutoFilterOperator.Dynamic));
		}

		private void InitializeComponent()
		{
			this.tableLayoutPanelMain = new TableLayoutPanel();
			this.labelShowRows = new Label();
			this.comboBoxCriteria = new ComboBox();
			this.tableLayoutPanelMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanelMain
			// 
			this.tableLayoutPanelMain.ColumnCount = 1;
			this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelMain.Controls.Add(this.labelShowRows, 0, 0);
			this.tableLayoutPanelMain.Controls.Add(this.comboBoxCriteria, 0, 1);
			this.tableLayoutPanelMain.RowCount = 3;
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			// 
			// labelShowRows
			// 
			this.labelShowRows.AutoSize = true;
			this.labelShowRows.Name = "labelShowRows";
			this.labelShowRows.TabIndex = 0;
			this.labelShowRows.Text = "Show rows where:";
			// 
			// comboBoxCriteria
			// 
			this.comboBoxCriteria.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBoxCriteria.FormattingEnabled = true;
			this.comboBoxCriteria.MaxDropDownItems = 16;
			this.comboBoxCriteria.Name = "comboBoxCriteria";
			this.comboBoxCriteria.Size = new Size(200, 21);
			this.comboBoxCriteria.TabIndex = 1;
			LayOutFixedDialog(this.tableLayoutPanelMain, "AutoFilterDateDialog", "Date AutoFilter", new EventHandler(this.OK_Click), out this.buttonOK, out this.buttonCancel);
		}
	}
}
