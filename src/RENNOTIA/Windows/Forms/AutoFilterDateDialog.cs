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
		private TableLayoutPanel tableLayoutPanelButtons;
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
			GetLock();
			try
			{
				if (!ExecuteCommand(new RangeCommands.FilterCommand(menu.FilterRange(), menu.ColumnOffset(), criteria, null, AutoFilterOperator.Dynamic)))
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
			this.labelShowRows = new Label();
			this.comboBoxCriteria = new ComboBox();
			this.buttonOK = new Button();
			this.buttonCancel = new Button();
			this.tableLayoutPanelMain.SuspendLayout();
			this.tableLayoutPanelButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanelMain
			// 
			this.tableLayoutPanelMain.AutoSize = true;
			this.tableLayoutPanelMain.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanelMain.ColumnCount = 1;
			this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelMain.Controls.Add(this.labelShowRows, 0, 0);
			this.tableLayoutPanelMain.Controls.Add(this.comboBoxCriteria, 0, 1);
			this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelButtons, 0, 2);
			this.tableLayoutPanelMain.Location = new Point(10, 10);
			this.tableLayoutPanelMain.Margin = new Padding(0);
			this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
			this.tableLayoutPanelMain.RowCount = 3;
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.TabIndex = 0;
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
			this.tableLayoutPanelMain.SetColumnSpan(this.tableLayoutPanelButtons, 1);
			this.tableLayoutPanelButtons.Margin = new Padding(3, 10, 0, 0);
			this.tableLayoutPanelButtons.Name = "tableLayoutPanelButtons";
			this.tableLayoutPanelButtons.RowCount = 1;
			this.tableLayoutPanelButtons.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelButtons.TabIndex = 2;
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
			// AutoFilterDateDialog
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
			this.Name = "AutoFilterDateDialog";
			this.Padding = new Padding(10);
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Date AutoFilter";
			this.tableLayoutPanelButtons.ResumeLayout(false);
			this.tableLayoutPanelButtons.PerformLayout();
			this.tableLayoutPanelMain.ResumeLayout(false);
			this.tableLayoutPanelMain.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
