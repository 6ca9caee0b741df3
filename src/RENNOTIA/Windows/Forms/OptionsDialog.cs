using System;
using System.Drawing;
using System.Windows.Forms;

using SpreadsheetGear;

namespace RENNOTIA.Windows.Forms
{
	/// <summary>
	/// Options of the workbook set (calculation and iteration), shown with the workbook set options
	/// panel of the Workbook Explorer; each change is applied as it is made.
	/// </summary>
	class OptionsDialog : DialogFormBase
	{
		/// <summary>
		/// Bound to the current workbook set only after InitEx runs, not in the constructor.
		/// </summary>
		private TableLayoutPanel tableLayoutPanelMain;
		private WorkbookSetOptionsPanel workbookSetOptionsPanel;
		private Button buttonClose;

		internal OptionsDialog(IWorkbookSet workbookSet) : base(workbookSet)
		{
			// InitializeComponent reads Host, so it runs in the body, after the base constructor.
			InitializeComponent();
		}

		internal override void InitEx()
		{
			workbookSetOptionsPanel.SetWorkbookSet(WorkbookSet);
		}

		internal override bool CheckUIStateChange(HostEventArgs e)
		{
			// Only a workbook set change refreshes this dialog; other host events leave the panel
			// as it is.
			return e.GetKind() == EventKind.WorkbookSetChanged;
		}

		internal override void ValidateUIStateEx()
		{
			workbookSetOptionsPanel.RunGuarded();
		}

		private void Close_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void InitializeComponent()
		{
			this.tableLayoutPanelMain = new TableLayoutPanel();
			this.workbookSetOptionsPanel = new WorkbookSetOptionsPanel(Host);
			this.buttonClose = new Button();
			this.tableLayoutPanelMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanelMain
			// 
			this.tableLayoutPanelMain.ColumnCount = 1;
			this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.tableLayoutPanelMain.Controls.Add(this.workbookSetOptionsPanel, 0, 0);
			this.tableLayoutPanelMain.Controls.Add(this.buttonClose, 0, 1);
			this.tableLayoutPanelMain.Dock = DockStyle.Fill;
			this.tableLayoutPanelMain.Margin = new Padding(0);
			this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
			this.tableLayoutPanelMain.RowCount = 2;
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.TabIndex = 0;
			// 
			// workbookSetOptionsPanel
			// 
			this.workbookSetOptionsPanel.Dock = DockStyle.Fill;
			this.workbookSetOptionsPanel.Name = "workbookSetOptionsPanel";
			this.workbookSetOptionsPanel.TabIndex = 0;
			// 
			// buttonClose
			// 
			this.buttonClose.Anchor = AnchorStyles.Right;
			this.buttonClose.AutoSize = true;
			this.buttonClose.DialogResult = DialogResult.Cancel;
			this.buttonClose.MinimumSize = new Size(75, 0);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.TabIndex = 1;
			this.buttonClose.Text = "Close";
			this.buttonClose.UseVisualStyleBackColor = true;
			this.buttonClose.Click += new EventHandler(this.Close_Click);
			// 
			// OptionsDialog
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.buttonClose;
			this.ClientSize = new Size(420, 320);
			this.Controls.Add(this.tableLayoutPanelMain);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OptionsDialog";
			this.Padding = new Padding(10);
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Options";
			this.tableLayoutPanelMain.ResumeLayout(false);
			this.tableLayoutPanelMain.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
