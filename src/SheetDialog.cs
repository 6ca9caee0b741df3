/*
 * Shows the evaluation notice in a fixed, auto-sizing dialog whose label is filled from
 * WorkbookContext.EvaluationMessage. Buy Now is the AcceptButton, so Enter triggers it. Its click
 * opens the purchase page without closing the dialog, because that button has no DialogResult.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Evaluation notice. Continue is the CancelButton, so both Escape and Continue close it with
/// DialogResult.Cancel. Registered under its name TrialDialog.
/// </summary>
internal class TrialDialog : RENNOTIA.Windows.Forms.DialogFormBase
{
	private IContainer components;
	private TableLayoutPanel tableLayoutPanelMain;
	private TableLayoutPanel tableLayoutPanelButtons;
	private Button buttonBuyNow;
	private Button buttonContinue;
	private Label labelEvalMessage;

	internal TrialDialog(SpreadsheetGear.IWorkbookSet workbookSet) : base(workbookSet)
	{
		this.InitializeComponent();
		// Set after InitializeComponent, which assigns placeholder text to the label.
		this.labelEvalMessage.Text = WorkbookContext.EvaluationMessage;
	}

	private void buttonBuyNow_Click(object sender, EventArgs e)
	{
		CommonHelpers.OpenPurchasePage();
	}

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	#region Windows Form Designer generated code
	/// <summary>
	/// This method is required for the Windows Form Designer.
	/// </summary>
	private void InitializeComponent()
	{
        this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
        this.tableLayoutPanelButtons = new System.Windows.Forms.TableLayoutPanel();
        this.buttonBuyNow = new System.Windows.Forms.Button();
        this.buttonContinue = new System.Windows.Forms.Button();
        this.labelEvalMessage = new System.Windows.Forms.Label();
        this.tableLayoutPanelMain.SuspendLayout();
        this.tableLayoutPanelButtons.SuspendLayout();
        this.SuspendLayout();
        // 
        // tableLayoutPanelMain
        // 
        this.tableLayoutPanelMain.AutoSize = true;
        this.tableLayoutPanelMain.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelMain.ColumnCount = 1;
        this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelButtons, 0, 1);
        this.tableLayoutPanelMain.Controls.Add(this.labelEvalMessage, 0, 0);
        this.tableLayoutPanelMain.Location = new System.Drawing.Point(10, 10);
        this.tableLayoutPanelMain.Margin = new System.Windows.Forms.Padding(0);
        this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
        this.tableLayoutPanelMain.RowCount = 2;
        this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelMain.Size = new System.Drawing.Size(165, 68);
        this.tableLayoutPanelMain.TabIndex = 0;
        // 
        // tableLayoutPanelButtons
        // 
        this.tableLayoutPanelButtons.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
        this.tableLayoutPanelButtons.AutoSize = true;
        this.tableLayoutPanelButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelButtons.ColumnCount = 3;
        this.tableLayoutPanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelButtons.Controls.Add(this.buttonBuyNow, 0, 0);
        this.tableLayoutPanelButtons.Controls.Add(this.buttonContinue, 2, 0);
        this.tableLayoutPanelButtons.Location = new System.Drawing.Point(3, 36);
        this.tableLayoutPanelButtons.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
        this.tableLayoutPanelButtons.Name = "tableLayoutPanelButtons";
        this.tableLayoutPanelButtons.RowCount = 1;
        this.tableLayoutPanelButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelButtons.Size = new System.Drawing.Size(162, 29);
        this.tableLayoutPanelButtons.TabIndex = 1;
        // 
        // buttonBuyNow
        // 
        this.buttonBuyNow.AutoSize = true;
        this.buttonBuyNow.Location = new System.Drawing.Point(3, 3);
        this.buttonBuyNow.MinimumSize = new System.Drawing.Size(75, 0);
        this.buttonBuyNow.Name = "buttonBuyNow";
        this.buttonBuyNow.Size = new System.Drawing.Size(75, 23);
        this.buttonBuyNow.TabIndex = 0;
        this.buttonBuyNow.Text = "&Buy Now";
        this.buttonBuyNow.UseVisualStyleBackColor = true;
        this.buttonBuyNow.Click += new System.EventHandler(this.buttonBuyNow_Click);
        // 
        // buttonContinue
        // 
        this.buttonContinue.AutoSize = true;
        this.buttonContinue.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.buttonContinue.Location = new System.Drawing.Point(84, 3);
        this.buttonContinue.MinimumSize = new System.Drawing.Size(75, 0);
        this.buttonContinue.Name = "buttonContinue";
        this.buttonContinue.Size = new System.Drawing.Size(75, 23);
        this.buttonContinue.TabIndex = 1;
        this.buttonContinue.Text = "&Continue";
        this.buttonContinue.UseVisualStyleBackColor = true;
        // 
        // labelEvalMessage
        // 
        this.labelEvalMessage.AutoSize = true;
        this.labelEvalMessage.Location = new System.Drawing.Point(3, 10);
        this.labelEvalMessage.Margin = new System.Windows.Forms.Padding(3, 10, 3, 10);
        this.labelEvalMessage.Name = "labelEvalMessage";
        this.labelEvalMessage.Size = new System.Drawing.Size(100, 13);
        this.labelEvalMessage.TabIndex = 0;
        this.labelEvalMessage.Text = "Eval Message Here";
        // 
        // TrialDialog
        // 
        this.AcceptButton = this.buttonBuyNow;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.AutoSize = true;
        this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.CancelButton = this.buttonContinue;
        this.ClientSize = new System.Drawing.Size(321, 206);
        this.Controls.Add(this.tableLayoutPanelMain);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "TrialDialog";
        this.Padding = new System.Windows.Forms.Padding(10);
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "SpreadsheetGear Evaluation Version";
        this.tableLayoutPanelMain.ResumeLayout(false);
        this.tableLayoutPanelMain.PerformLayout();
        this.tableLayoutPanelButtons.ResumeLayout(false);
        this.tableLayoutPanelButtons.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();

	}
	#endregion
}
