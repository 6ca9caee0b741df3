using System;
using System.Windows.Forms;
using System.Drawing;

partial class SortOrientationPanel
{
	// Required designer variable
	private System.ComponentModel.IContainer components = null;

	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelOrientation;
	private LineLabel lineLabelOrientation;
	private System.Windows.Forms.RadioButton radioButtonOrientationRows;
	private System.Windows.Forms.RadioButton radioButtonOrientationColumns;
	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelDataOption;
	private LineLabel lineLabelDataOptions;
	private CheckBox checkBoxCaseSensitive;
	private LineLabel lineLabelSortKeys;
	private System.Windows.Forms.Label labelNotes;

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
		this.checkBoxCaseSensitive = new System.Windows.Forms.CheckBox();
		this.tableLayoutPanelOrientation = new System.Windows.Forms.TableLayoutPanel();
		this.radioButtonOrientationRows = new System.Windows.Forms.RadioButton();
		this.radioButtonOrientationColumns = new System.Windows.Forms.RadioButton();
		this.lineLabelOrientation = new LineLabel();
		this.lineLabelDataOptions = new LineLabel();
		this.lineLabelSortKeys = new LineLabel();
		this.labelNotes = new System.Windows.Forms.Label();
		this.tableLayoutPanelMain.SuspendLayout();
		this.tableLayoutPanelDataOption.SuspendLayout();
		this.tableLayoutPanelOrientation.SuspendLayout();
		this.SuspendLayout();
		// 
		// tableLayoutPanelMain
		// 
		this.tableLayoutPanelMain.ColumnCount = 1;
		this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
		this.tableLayoutPanelMain.Controls.Add(this.labelNotes, 0, 1);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelDataOption, 0, 7);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelOrientation, 0, 4);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelOrientation, 0, 3);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelDataOptions, 0, 6);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelSortKeys, 0, 0);
		this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
		this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
		this.tableLayoutPanelMain.Margin = new System.Windows.Forms.Padding(0);
		this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
		this.tableLayoutPanelMain.Padding = new System.Windows.Forms.Padding(8, 5, 8, 8);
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
		this.tableLayoutPanelDataOption.Controls.Add(this.checkBoxCaseSensitive, 0, 0);
		this.tableLayoutPanelDataOption.Location = new System.Drawing.Point(11, 240);
		this.tableLayoutPanelDataOption.Name = "tableLayoutPanelDataOption";
		this.tableLayoutPanelDataOption.RowCount = 1;
		this.tableLayoutPanelDataOption.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelDataOption.Size = new System.Drawing.Size(100, 23);
		this.tableLayoutPanelDataOption.TabIndex = 3;
		// 
		// checkBoxCaseSensitive
		// 
		this.checkBoxCaseSensitive.AutoSize = true;
		this.checkBoxCaseSensitive.Location = new System.Drawing.Point(3, 3);
		this.checkBoxCaseSensitive.Name = "checkBoxCaseSensitive";
		this.checkBoxCaseSensitive.Size = new System.Drawing.Size(94, 17);
		this.checkBoxCaseSensitive.TabIndex = 0;
		this.checkBoxCaseSensitive.Text = "&Case sensitive";
		this.checkBoxCaseSensitive.UseVisualStyleBackColor = true;
		this.checkBoxCaseSensitive.CheckedChanged += new System.EventHandler(this.radioButtonOrientationColumns_CheckedChanged);
		// 
		// tableLayoutPanelOrientation
		// 
		this.tableLayoutPanelOrientation.AutoSize = true;
		this.tableLayoutPanelOrientation.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelOrientation.ColumnCount = 1;
		this.tableLayoutPanelOrientation.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelOrientation.Controls.Add(this.radioButtonOrientationRows, 0, 0);
		this.tableLayoutPanelOrientation.Controls.Add(this.radioButtonOrientationColumns, 0, 1);
		this.tableLayoutPanelOrientation.Location = new System.Drawing.Point(11, 157);
		this.tableLayoutPanelOrientation.Name = "tableLayoutPanelOrientation";
		this.tableLayoutPanelOrientation.RowCount = 2;
		this.tableLayoutPanelOrientation.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelOrientation.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelOrientation.Size = new System.Drawing.Size(115, 46);
		this.tableLayoutPanelOrientation.TabIndex = 1;
		// 
		// radioButtonOrientationRows
		// 
		this.radioButtonOrientationRows.AutoSize = true;
		this.radioButtonOrientationRows.Location = new System.Drawing.Point(3, 3);
		this.radioButtonOrientationRows.Name = "radioButtonOrientationRows";
		this.radioButtonOrientationRows.Size = new System.Drawing.Size(109, 17);
		this.radioButtonOrientationRows.TabIndex = 0;
		this.radioButtonOrientationRows.TabStop = true;
		this.radioButtonOrientationRows.Text = "Sort &top to bottom";
		this.radioButtonOrientationRows.UseVisualStyleBackColor = true;
		this.radioButtonOrientationRows.CheckedChanged += new System.EventHandler(this.radioButtonOrientationColumns_CheckedChanged);
		// 
		// radioButtonOrientationColumns
		// 
		this.radioButtonOrientationColumns.AutoSize = true;
		this.radioButtonOrientationColumns.Location = new System.Drawing.Point(3, 26);
		this.radioButtonOrientationColumns.Name = "radioButtonOrientationColumns";
		this.radioButtonOrientationColumns.Size = new System.Drawing.Size(96, 17);
		this.radioButtonOrientationColumns.TabIndex = 1;
		this.radioButtonOrientationColumns.TabStop = true;
		this.radioButtonOrientationColumns.Text = "Sort &left to right";
		this.radioButtonOrientationColumns.UseVisualStyleBackColor = true;
		this.radioButtonOrientationColumns.CheckedChanged += new System.EventHandler(this.radioButtonOrientationColumns_CheckedChanged);
		// 
		// lineLabelOrientation
		// 
		this.lineLabelOrientation.Dock = System.Windows.Forms.DockStyle.Top;
		this.lineLabelOrientation.Location = new System.Drawing.Point(11, 136);
		this.lineLabelOrientation.Name = "lineLabelOrientation";
		this.lineLabelOrientation.Size = new System.Drawing.Size(458, 15);
		this.lineLabelOrientation.TabIndex = 0;
		this.lineLabelOrientation.TabStop = false;
		this.lineLabelOrientation.Text = "Orientation";
		// 
		// lineLabelDataOptions
		// 
		this.lineLabelDataOptions.Dock = System.Windows.Forms.DockStyle.Top;
		this.lineLabelDataOptions.Location = new System.Drawing.Point(11, 219);
		this.lineLabelDataOptions.Name = "lineLabelDataOptions";
		this.lineLabelDataOptions.Size = new System.Drawing.Size(458, 15);
		this.lineLabelDataOptions.TabIndex = 2;
		this.lineLabelDataOptions.TabStop = false;
		this.lineLabelDataOptions.Text = "Data options";
		// 
		// lineLabelSortKeys
		// 
		this.lineLabelSortKeys.Dock = System.Windows.Forms.DockStyle.Top;
		this.lineLabelSortKeys.Location = new System.Drawing.Point(11, 8);
		this.lineLabelSortKeys.Name = "lineLabelSortKeys";
		this.lineLabelSortKeys.Size = new System.Drawing.Size(458, 15);
		this.lineLabelSortKeys.TabIndex = 4;
		this.lineLabelSortKeys.TabStop = false;
		this.lineLabelSortKeys.Text = "Key";
		// 
		// labelNotes
		// 
		this.labelNotes.AutoSize = true;
		this.labelNotes.Location = new System.Drawing.Point(11, 29);
		this.labelNotes.Margin = new System.Windows.Forms.Padding(3);
		this.labelNotes.Name = "labelNotes";
		this.labelNotes.Size = new System.Drawing.Size(152, 91);
		this.labelNotes.TabIndex = 5;
		this.labelNotes.Text = "To Add a Sort Key:\r\n\r\n  Right click on \"Sort Options\",\r\n\r\n  Choose \"New Sort Key\".\r" +
"\n\r\n  Set sort key options.";
		// 
		// PanelSort
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.Controls.Add(this.tableLayoutPanelMain);
		this.Name = "PanelSort";
		this.Size = new System.Drawing.Size(480, 480);
		this.tableLayoutPanelMain.ResumeLayout(false);
		this.tableLayoutPanelMain.PerformLayout();
		this.tableLayoutPanelDataOption.ResumeLayout(false);
		this.tableLayoutPanelDataOption.PerformLayout();
		this.tableLayoutPanelOrientation.ResumeLayout(false);
		this.tableLayoutPanelOrientation.PerformLayout();
		this.ResumeLayout(false);

	}
	#endregion
}
