using System;
using System.Drawing;
using System.Windows.Forms;

using SpreadsheetGear;

namespace RENNOTIA.Windows.Forms
{
	/// <summary>
	/// Shows the product and version information (WorkbookContext.ProductInfo). It is shown modally
	/// and closes with OK.
	/// </summary>
	class AboutDialog : DialogFormBase
	{
		private TableLayoutPanel tableLayoutPanelMain;
		private Label labelProductInfo;
		private Label labelFramework;
		private Button buttonOK;

		internal AboutDialog(IWorkbookSet workbookSet) : base(workbookSet)
		{
			InitializeComponent();
			this.labelProductInfo.Text = WorkbookContext.ProductInfo.ToString();
			// Environment.Version gives the common language runtime's version. It is read once
			// when the dialog is built.
			this.labelFramework.Text = ".NET Framework: " + Environment.Version;
		}

		/// <summary>
		/// The dialog result closes it only when it is shown modally; the registry shows it
		/// modeless.
		/// </summary>
		private void OK_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// OK is both the accept and the cancel button, so Enter and Esc both close the dialog.
		/// </summary>
		private void InitializeComponent()
		{
			this.tableLayoutPanelMain = new TableLayoutPanel();
			this.labelProductInfo = new Label();
			this.labelFramework = new Label();
			this.buttonOK = new Button();
			this.tableLayoutPanelMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanelMain
			// 
			this.tableLayoutPanelMain.AutoSize = true;
			this.tableLayoutPanelMain.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanelMain.ColumnCount = 1;
			this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelMain.Controls.Add(this.labelProductInfo, 0, 0);
			this.tableLayoutPanelMain.Controls.Add(this.labelFramework, 0, 1);
			this.tableLayoutPanelMain.Controls.Add(this.buttonOK, 0, 2);
			this.tableLayoutPanelMain.Location = new Point(10, 10);
			this.tableLayoutPanelMain.Margin = new Padding(0);
			this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
			this.tableLayoutPanelMain.RowCount = 3;
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.TabIndex = 0;
			// 
			// labelProductInfo
			// 
			this.labelProductInfo.AutoSize = true;
			this.labelProductInfo.Margin = new Padding(3, 10, 3, 3);
			this.labelProductInfo.Name = "labelProductInfo";
			this.labelProductInfo.TabIndex = 0;
			// 
			// labelFramework
			// 
			this.labelFramework.AutoSize = true;
			this.labelFramework.Margin = new Padding(3, 3, 3, 10);
			this.labelFramework.Name = "labelFramework";
			this.labelFramework.TabIndex = 1;
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = AnchorStyles.Right;
			this.buttonOK.AutoSize = true;
			this.buttonOK.DialogResult = DialogResult.OK;
			this.buttonOK.MinimumSize = new Size(75, 0);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new EventHandler(this.OK_Click);
			// 
			// AboutDialog
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.CancelButton = this.buttonOK;
			this.Controls.Add(this.tableLayoutPanelMain);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutDialog";
			this.Padding = new Padding(10);
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "About " + CommonHelpers.ProductName;
			this.tableLayoutPanelMain.ResumeLayout(false);
			this.tableLayoutPanelMain.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
