using System;
using System.Windows.Forms;
using System.Drawing;

partial class SortKeyPanel
{
	// Required designer variable
	private System.ComponentModel.IContainer components = null;

	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelOrder;
	private LineLabel lineLabelOrder;
	private System.Windows.Forms.RadioButton radioButtonOrderAscending;
	private System.Windows.Forms.RadioButton radioButtonOrderDescending;
	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelDataOption;
	private System.Windows.Forms.RadioButton radioButtonDataOptionNormal;
	private System.Windows.Forms.RadioButton radioButtonDataOptionTextAsNumbers;
	private LineLabel lineLabelDataOption;
	private System.Windows.Forms.ListBox listBoxKey;
	private System.Windows.Forms.Label labelKey;

	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	#region Component Designer generated code
	/// <summary> 
	/// Required method for Designer support - do not modify 
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
		this.tableLayoutPanelDataOption = new System.Windows.Forms.TableLayoutPanel();
		this.radioButtonDataOptionNormal = new System.Windows.Forms.RadioButton();
		this.radioButtonDataOptionTextAsNumbers = new System.Windows.Forms.RadioButton();
		this.tableLayoutPanelOrder = new System.Windows.Forms.TableLayoutPanel();
		this.radioButtonOrderAscending = new System.Windows.Forms.RadioButton();
		this.radioButtonOrderDescending = new System.Windows.Forms.RadioButton();
		this.lineLabelOrder = new LineLabel();
		this.lineLabelDataOption = new LineLabel();
		this.listBoxKey = new System.Windows.Forms.ListBox();
		this.labelKey = new System.Windows.Forms.Label();
		this.tableLayoutPanelMain.SuspendLayout();
		this.tableLayoutPanelDataOption.SuspendLayout();
		this.tableLayoutPanelOrder.SuspendLayout();
		this.SuspendLayout();
		// 
		// tableLayoutPanelMain
		// 
		this.tableLayoutPanelMain.ColumnCount = 1;
		this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelDataOption, 0, 7);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelOrder, 0, 4);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelOrder, 0, 3);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelDataOption, 0, 6);
		this.tableLayoutPanelMain.Controls.Add(this.listBoxKey, 0, 1);
		this.tableLayoutPanelMain.Controls.Add(this.labelKey, 0, 0);
		this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
		this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
		this.tableLayoutPanelMain.Margin = new System.Windows.Forms.Padding(0);
		this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
		this.tableLayoutPanelMain.Padding = new System.Windows.Forms.Padding(8);
		this.tableLayoutPanelMain.RowCount = 8;
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.Size = new System.Drawing.Size(480, 480);
		this.tableLayoutPanelMain.TabIndex = 0;
		// 
		// tableLayoutPanelDataOption
		// 
		this.tableLayoutPanelDataOption.AutoSize = true;
		this.tableLayoutPanelDataOption.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelDataOption.ColumnCount = 1;
		this.tableLayoutPanelDataOption.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelDataOption.Controls.Add(this.radioButtonDataOptionNormal, 0, 0);
		this.tableLayoutPanelDataOption.Controls.Add(this.radioButtonDataOptionTextAsNumbers, 0, 1);
		this.tableLayoutPanelDataOption.Location = new System.Drawing.Point(11, 226);
		this.tableLayoutPanelDataOption.Name = "tableLayoutPanelDataOption";
		this.tableLayoutPanelDataOption.RowCount = 2;
		this.tableLayoutPanelDataOption.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelDataOption.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelDataOption.Size = new System.Drawing.Size(127, 46);
		this.tableLayoutPanelDataOption.TabIndex = 5;
		// 
		// radioButtonDataOptionNormal
		// 
		this.radioButtonDataOptionNormal.AutoSize = true;
		this.radioButtonDataOptionNormal.Location = new System.Drawing.Point(3, 3);
		this.radioButtonDataOptionNormal.Name = "radioButtonDataOptionNormal";
		this.radioButtonDataOptionNormal.Size = new System.Drawing.Size(58, 17);
		this.radioButtonDataOptionNormal.TabIndex = 0;
		this.radioButtonDataOptionNormal.TabStop = true;
		this.radioButtonDataOptionNormal.Text = "&Normal";
		this.radioButtonDataOptionNormal.UseVisualStyleBackColor = true;
		this.radioButtonDataOptionNormal.CheckedChanged += new System.EventHandler(this.radioButtonOrderDescending_CheckedChanged);
		// 
		// radioButtonDataOptionTextAsNumbers
		// 
		this.radioButtonDataOptionTextAsNumbers.AutoSize = true;
		this.radioButtonDataOptionTextAsNumbers.Location = new System.Drawing.Point(3, 26);
		this.radioButtonDataOptionTextAsNumbers.Name = "radioButtonDataOptionTextAsNumbers";
		this.radioButtonDataOptionTextAsNumbers.Size = new System.Drawing.Size(121, 17);
		this.radioButtonDataOptionTextAsNumbers.TabIndex = 1;
		this.radioButtonDataOptionTextAsNumbers.TabStop = true;
		this.radioButtonDataOptionTextAsNumbers.Text = "Sort &text as numbers";
		this.radioButtonDataOptionTextAsNumbers.UseVisualStyleBackColor = true;
		this.radioButtonDataOptionTextAsNumbers.CheckedChanged += new System.EventHandler(this.radioButtonOrderDescending_CheckedChanged);
		// 
		// tableLayoutPanelOrder
		// 
		this.tableLayoutPanelOrder.AutoSize = true;
		this.tableLayoutPanelOrder.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelOrder.ColumnCount = 1;
		this.tableLayoutPanelOrder.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelOrder.Controls.Add(this.radioButtonOrderAscending, 0, 0);
		this.tableLayoutPanelOrder.Controls.Add(this.radioButtonOrderDescending, 0, 1);
		this.tableLayoutPanelOrder.Location = new System.Drawing.Point(11, 143);
		this.tableLayoutPanelOrder.Name = "tableLayoutPanelOrder";
		this.tableLayoutPanelOrder.RowCount = 2;
		this.tableLayoutPanelOrder.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelOrder.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelOrder.Size = new System.Drawing.Size(88, 46);
		this.tableLayoutPanelOrder.TabIndex = 3;
		// 
		// radioButtonOrderAscending
		// 
		this.radioButtonOrderAscending.AutoSize = true;
		this.radioButtonOrderAscending.Location = new System.Drawing.Point(3, 3);
		this.radioButtonOrderAscending.Name = "radioButtonOrderAscending";
		this.radioButtonOrderAscending.Size = new System.Drawing.Size(75, 17);
		this.radioButtonOrderAscending.TabIndex = 0;
		this.radioButtonOrderAscending.TabStop = true;
		this.radioButtonOrderAscending.Text = "&Ascending";
		this.radioButtonOrderAscending.UseVisualStyleBackColor = true;
		this.radioButtonOrderAscending.CheckedChanged += new System.EventHandler(this.radioButtonOrderDescending_CheckedChanged);
		// 
		// radioButtonOrderDescending
		// 
		this.radioButtonOrderDescending.AutoSize = true;
		this.radioButtonOrderDescending.Location = new System.Drawing.Point(3, 26);
		this.radioButtonOrderDescending.Name = "radioButtonOrderDescending";
		this.radioButtonOrderDescending.Size = new System.Drawing.Size(82, 17);
		this.radioButtonOrderDescending.TabIndex = 1;
		this.radioButtonOrderDescending.TabStop = true;
		this.radioButtonOrderDescending.Text = "&Descending";
		this.radioButtonOrderDescending.UseVisualStyleBackColor = true;
		this.radioButtonOrderDescending.CheckedChanged += new System.EventHandler(this.radioButtonOrderDescending_CheckedChanged);
		// 
		// lineLabelOrder
		// 
		this.lineLabelOrder.Dock = System.Windows.Forms.DockStyle.Top;
		this.lineLabelOrder.Location = new System.Drawing.Point(11, 122);
		this.lineLabelOrder.Name = "lineLabelOrder";
		this.lineLabelOrder.Size = new System.Drawing.Size(458, 15);
		this.lineLabelOrder.TabIndex = 2;
		this.lineLabelOrder.TabStop = false;
		this.lineLabelOrder.Text = "Order";
		// 
		// lineLabelDataOption
		// 
		this.lineLabelDataOption.Dock = System.Windows.Forms.DockStyle.Top;
		this.lineLabelDataOption.Location = new System.Drawing.Point(11, 205);
		this.lineLabelDataOption.Name = "lineLabelDataOption";
		this.lineLabelDataOption.Size = new System.Drawing.Size(458, 15);
		this.lineLabelDataOption.TabIndex = 4;
		this.lineLabelDataOption.TabStop = false;
		this.lineLabelDataOption.Text = "Data options";
		// 
		// listBoxKey
		// 
		this.listBoxKey.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
		this.listBoxKey.FormattingEnabled = true;
		this.listBoxKey.Location = new System.Drawing.Point(11, 24);
		this.listBoxKey.Name = "listBoxKey";
		this.listBoxKey.ScrollAlwaysVisible = true;
		this.listBoxKey.Size = new System.Drawing.Size(458, 82);
		this.listBoxKey.TabIndex = 1;
		this.listBoxKey.SelectedIndexChanged += new System.EventHandler(this.listBoxKey_SelectedIndexChanged);
		// 
		// labelKey
		// 
		this.labelKey.AutoSize = true;
		this.labelKey.Location = new System.Drawing.Point(11, 8);
		this.labelKey.Name = "labelKey";
		this.labelKey.Size = new System.Drawing.Size(28, 13);
		this.labelKey.TabIndex = 0;
		this.labelKey.Text = "Key:";
		// 
		// PanelSortKey
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.Controls.Add(this.tableLayoutPanelMain);
		this.Name = "PanelSortKey";
		this.Size = new System.Drawing.Size(480, 480);
		this.tableLayoutPanelMain.ResumeLayout(false);
		this.tableLayoutPanelMain.PerformLayout();
		this.tableLayoutPanelDataOption.ResumeLayout(false);
		this.tableLayoutPanelDataOption.PerformLayout();
		this.tableLayoutPanelOrder.ResumeLayout(false);
		this.tableLayoutPanelOrder.PerformLayout();
		this.ResumeLayout(false);

	}
	#endregion
}
