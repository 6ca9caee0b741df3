using System;
using SpreadsheetGear.Charts;
using System.Windows.Forms;
using System.ComponentModel;

internal partial class PanelChartAxes
{
    private System.ComponentModel.IContainer icontainer_0;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanelPrimaryX;
    private System.Windows.Forms.CheckBox checkBoxPrimaryXMajorGridlines;
    private System.Windows.Forms.CheckBox checkBoxPrimaryX;
    private LineLabel lineLabelPrimaryX;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanelPrimaryXOptions;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanelPrimaryY;
    private LineLabel lineLabelPrimaryY;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanelPrimaryYOptions;
    private System.Windows.Forms.CheckBox checkBoxPrimaryY;
    private System.Windows.Forms.CheckBox checkBoxPrimaryYMajorGridlines;
    private System.Windows.Forms.CheckBox checkBoxPrimaryYMinorGridlines;
    private System.Windows.Forms.CheckBox checkBoxPrimaryXMinorGridlines;
    private System.Windows.Forms.Label labelPrimaryXCategoryType;
    private System.Windows.Forms.RadioButton radioButtonPrimaryXTypeAuto;
    private System.Windows.Forms.RadioButton radioButtonPrimaryXTypeCategory;
    private System.Windows.Forms.RadioButton radioButtonPrimaryXTypeTime;

    /// <summary>
    /// Every axis checkbox shares one CheckedChanged handler, and every axis-type radio button
    /// shares another. Sender identity alone tells them apart in OnAction, so a new control must be
    /// wired to the matching handler and added to the source tests there.
    /// </summary>
    private void InitializeComponent()
    {
        this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
        this.tableLayoutPanelPrimaryY = new System.Windows.Forms.TableLayoutPanel();
        this.lineLabelPrimaryY = new LineLabel();
        this.tableLayoutPanelPrimaryYOptions = new System.Windows.Forms.TableLayoutPanel();
        this.checkBoxPrimaryY = new System.Windows.Forms.CheckBox();
        this.checkBoxPrimaryYMajorGridlines = new System.Windows.Forms.CheckBox();
        this.checkBoxPrimaryYMinorGridlines = new System.Windows.Forms.CheckBox();
        this.tableLayoutPanelPrimaryX = new System.Windows.Forms.TableLayoutPanel();
        this.lineLabelPrimaryX = new LineLabel();
        this.tableLayoutPanelPrimaryXOptions = new System.Windows.Forms.TableLayoutPanel();
        this.checkBoxPrimaryX = new System.Windows.Forms.CheckBox();
        this.labelPrimaryXCategoryType = new System.Windows.Forms.Label();
        this.checkBoxPrimaryXMajorGridlines = new System.Windows.Forms.CheckBox();
        this.checkBoxPrimaryXMinorGridlines = new System.Windows.Forms.CheckBox();
        this.radioButtonPrimaryXTypeAuto = new System.Windows.Forms.RadioButton();
        this.radioButtonPrimaryXTypeCategory = new System.Windows.Forms.RadioButton();
        this.radioButtonPrimaryXTypeTime = new System.Windows.Forms.RadioButton();
        this.tableLayoutPanelMain.SuspendLayout();
        this.tableLayoutPanelPrimaryY.SuspendLayout();
        this.tableLayoutPanelPrimaryYOptions.SuspendLayout();
        this.tableLayoutPanelPrimaryX.SuspendLayout();
        this.tableLayoutPanelPrimaryXOptions.SuspendLayout();
        this.SuspendLayout();
        // 
        // tableLayoutPanelMain
        // 
        this.tableLayoutPanelMain.ColumnCount = 1;
        this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelPrimaryY, 0, 1);
        this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelPrimaryX, 0, 0);
        this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
        this.tableLayoutPanelMain.Margin = new System.Windows.Forms.Padding(0);
        this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
        this.tableLayoutPanelMain.Padding = new System.Windows.Forms.Padding(8, 5, 8, 8);
        this.tableLayoutPanelMain.RowCount = 2;
        this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
        this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
        this.tableLayoutPanelMain.Size = new System.Drawing.Size(480, 480);
        this.tableLayoutPanelMain.TabIndex = 0;
        // 
        // tableLayoutPanelPrimaryY
        // 
        this.tableLayoutPanelPrimaryY.AutoSize = true;
        this.tableLayoutPanelPrimaryY.ColumnCount = 1;
        this.tableLayoutPanelPrimaryY.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.tableLayoutPanelPrimaryY.Controls.Add(this.lineLabelPrimaryY, 0, 0);
        this.tableLayoutPanelPrimaryY.Controls.Add(this.tableLayoutPanelPrimaryYOptions, 0, 1);
        this.tableLayoutPanelPrimaryY.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tableLayoutPanelPrimaryY.Location = new System.Drawing.Point(8, 111);
        this.tableLayoutPanelPrimaryY.Margin = new System.Windows.Forms.Padding(0);
        this.tableLayoutPanelPrimaryY.Name = "tableLayoutPanelPrimaryY";
        this.tableLayoutPanelPrimaryY.RowCount = 3;
        this.tableLayoutPanelPrimaryY.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelPrimaryY.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelPrimaryY.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
        this.tableLayoutPanelPrimaryY.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
        this.tableLayoutPanelPrimaryY.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
        this.tableLayoutPanelPrimaryY.Size = new System.Drawing.Size(464, 361);
        this.tableLayoutPanelPrimaryY.TabIndex = 1;
        // 
        // lineLabelPrimaryY
        // 
        this.lineLabelPrimaryY.Dock = System.Windows.Forms.DockStyle.Top;
        this.lineLabelPrimaryY.Location = new System.Drawing.Point(3, 3);
        this.lineLabelPrimaryY.Name = "lineLabelPrimaryY";
        this.lineLabelPrimaryY.Size = new System.Drawing.Size(458, 15);
        this.lineLabelPrimaryY.TabIndex = 0;
        this.lineLabelPrimaryY.TabStop = false;
        this.lineLabelPrimaryY.Text = "Primary Y Axis";
        // 
        // tableLayoutPanelPrimaryYOptions
        // 
        this.tableLayoutPanelPrimaryYOptions.AutoSize = true;
        this.tableLayoutPanelPrimaryYOptions.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelPrimaryYOptions.ColumnCount = 1;
        this.tableLayoutPanelPrimaryYOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelPrimaryYOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
        this.tableLayoutPanelPrimaryYOptions.Controls.Add(this.checkBoxPrimaryY, 0, 0);
        this.tableLayoutPanelPrimaryYOptions.Controls.Add(this.checkBoxPrimaryYMajorGridlines, 0, 1);
        this.tableLayoutPanelPrimaryYOptions.Controls.Add(this.checkBoxPrimaryYMinorGridlines, 0, 2);
        this.tableLayoutPanelPrimaryYOptions.Location = new System.Drawing.Point(3, 24);
        this.tableLayoutPanelPrimaryYOptions.Name = "tableLayoutPanelPrimaryYOptions";
        this.tableLayoutPanelPrimaryYOptions.RowCount = 3;
        this.tableLayoutPanelPrimaryYOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelPrimaryYOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelPrimaryYOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelPrimaryYOptions.Size = new System.Drawing.Size(99, 69);
        this.tableLayoutPanelPrimaryYOptions.TabIndex = 1;
        // 
        // checkBoxPrimaryY
        // 
        this.checkBoxPrimaryY.AutoSize = true;
        this.checkBoxPrimaryY.Location = new System.Drawing.Point(3, 3);
        this.checkBoxPrimaryY.Name = "checkBoxPrimaryY";
        this.checkBoxPrimaryY.Size = new System.Drawing.Size(74, 17);
        this.checkBoxPrimaryY.TabIndex = 0;
        this.checkBoxPrimaryY.Text = "&Show axis";
        this.checkBoxPrimaryY.UseVisualStyleBackColor = true;
        this.checkBoxPrimaryY.CheckedChanged += new System.EventHandler(this.checkBoxPrimaryXMinorGridlines_CheckedChanged);
        // 
        // checkBoxPrimaryYMajorGridlines
        // 
        this.checkBoxPrimaryYMajorGridlines.AutoSize = true;
        this.checkBoxPrimaryYMajorGridlines.Location = new System.Drawing.Point(3, 26);
        this.checkBoxPrimaryYMajorGridlines.Name = "checkBoxPrimaryYMajorGridlines";
        this.checkBoxPrimaryYMajorGridlines.Size = new System.Drawing.Size(93, 17);
        this.checkBoxPrimaryYMajorGridlines.TabIndex = 1;
        this.checkBoxPrimaryYMajorGridlines.Text = "&Major gridlines";
        this.checkBoxPrimaryYMajorGridlines.UseVisualStyleBackColor = true;
        this.checkBoxPrimaryYMajorGridlines.CheckedChanged += new System.EventHandler(this.checkBoxPrimaryXMinorGridlines_CheckedChanged);
        // 
        // checkBoxPrimaryYMinorGridlines
        // 
        this.checkBoxPrimaryYMinorGridlines.AutoSize = true;
        this.checkBoxPrimaryYMinorGridlines.Location = new System.Drawing.Point(3, 49);
        this.checkBoxPrimaryYMinorGridlines.Name = "checkBoxPrimaryYMinorGridlines";
        this.checkBoxPrimaryYMinorGridlines.Size = new System.Drawing.Size(93, 17);
        this.checkBoxPrimaryYMinorGridlines.TabIndex = 2;
        this.checkBoxPrimaryYMinorGridlines.Text = "M&inor gridlines";
        this.checkBoxPrimaryYMinorGridlines.UseVisualStyleBackColor = true;
        this.checkBoxPrimaryYMinorGridlines.CheckedChanged += new System.EventHandler(this.checkBoxPrimaryXMinorGridlines_CheckedChanged);
        // 
        // tableLayoutPanelPrimaryX
        // 
        this.tableLayoutPanelPrimaryX.AutoSize = true;
        this.tableLayoutPanelPrimaryX.ColumnCount = 1;
        this.tableLayoutPanelPrimaryX.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.tableLayoutPanelPrimaryX.Controls.Add(this.lineLabelPrimaryX, 0, 0);
        this.tableLayoutPanelPrimaryX.Controls.Add(this.tableLayoutPanelPrimaryXOptions, 0, 1);
        this.tableLayoutPanelPrimaryX.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tableLayoutPanelPrimaryX.Location = new System.Drawing.Point(8, 5);
        this.tableLayoutPanelPrimaryX.Margin = new System.Windows.Forms.Padding(0);
        this.tableLayoutPanelPrimaryX.Name = "tableLayoutPanelPrimaryX";
        this.tableLayoutPanelPrimaryX.RowCount = 3;
        this.tableLayoutPanelPrimaryX.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelPrimaryX.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelPrimaryX.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
        this.tableLayoutPanelPrimaryX.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
        this.tableLayoutPanelPrimaryX.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
        this.tableLayoutPanelPrimaryX.Size = new System.Drawing.Size(464, 106);
        this.tableLayoutPanelPrimaryX.TabIndex = 0;
        // 
        // lineLabelPrimaryX
        // 
        this.lineLabelPrimaryX.Dock = System.Windows.Forms.DockStyle.Top;
        this.lineLabelPrimaryX.Location = new System.Drawing.Point(3, 3);
        this.lineLabelPrimaryX.Name = "lineLabelPrimaryX";
        this.lineLabelPrimaryX.Size = new System.Drawing.Size(458, 15);
        this.lineLabelPrimaryX.TabIndex = 0;
        this.lineLabelPrimaryX.TabStop = false;
        this.lineLabelPrimaryX.Text = "Primary X Axis";
        // 
        // tableLayoutPanelPrimaryXOptions
        // 
        this.tableLayoutPanelPrimaryXOptions.AutoSize = true;
        this.tableLayoutPanelPrimaryXOptions.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelPrimaryXOptions.ColumnCount = 3;
        this.tableLayoutPanelPrimaryXOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelPrimaryXOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelPrimaryXOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelPrimaryXOptions.Controls.Add(this.checkBoxPrimaryX, 0, 0);
        this.tableLayoutPanelPrimaryXOptions.Controls.Add(this.labelPrimaryXCategoryType, 1, 0);
        this.tableLayoutPanelPrimaryXOptions.Controls.Add(this.checkBoxPrimaryXMajorGridlines, 0, 1);
        this.tableLayoutPanelPrimaryXOptions.Controls.Add(this.checkBoxPrimaryXMinorGridlines, 0, 2);
        this.tableLayoutPanelPrimaryXOptions.Controls.Add(this.radioButtonPrimaryXTypeAuto, 2, 0);
        this.tableLayoutPanelPrimaryXOptions.Controls.Add(this.radioButtonPrimaryXTypeCategory, 2, 1);
        this.tableLayoutPanelPrimaryXOptions.Controls.Add(this.radioButtonPrimaryXTypeTime, 2, 2);
        this.tableLayoutPanelPrimaryXOptions.Location = new System.Drawing.Point(3, 24);
        this.tableLayoutPanelPrimaryXOptions.Name = "tableLayoutPanelPrimaryXOptions";
        this.tableLayoutPanelPrimaryXOptions.RowCount = 3;
        this.tableLayoutPanelPrimaryXOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelPrimaryXOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelPrimaryXOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelPrimaryXOptions.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
        this.tableLayoutPanelPrimaryXOptions.Size = new System.Drawing.Size(346, 69);
        this.tableLayoutPanelPrimaryXOptions.TabIndex = 1;
        // 
        // checkBoxPrimaryX
        // 
        this.checkBoxPrimaryX.AutoSize = true;
        this.checkBoxPrimaryX.Location = new System.Drawing.Point(3, 3);
        this.checkBoxPrimaryX.Name = "checkBoxPrimaryX";
        this.checkBoxPrimaryX.Size = new System.Drawing.Size(74, 17);
        this.checkBoxPrimaryX.TabIndex = 0;
        this.checkBoxPrimaryX.Text = "&Show axis";
        this.checkBoxPrimaryX.UseVisualStyleBackColor = true;
        this.checkBoxPrimaryX.CheckedChanged += new System.EventHandler(this.checkBoxPrimaryXMinorGridlines_CheckedChanged);
        // 
        // labelPrimaryXCategoryType
        // 
        this.labelPrimaryXCategoryType.Anchor = System.Windows.Forms.AnchorStyles.Right;
        this.labelPrimaryXCategoryType.AutoSize = true;
        this.labelPrimaryXCategoryType.Location = new System.Drawing.Point(105, 5);
        this.labelPrimaryXCategoryType.Margin = new System.Windows.Forms.Padding(6, 0, 3, 0);
        this.labelPrimaryXCategoryType.Name = "labelPrimaryXCategoryType";
        this.labelPrimaryXCategoryType.Size = new System.Drawing.Size(52, 13);
        this.labelPrimaryXCategoryType.TabIndex = 3;
        this.labelPrimaryXCategoryType.Text = "Axis type:";
        // 
        // checkBoxPrimaryXMajorGridlines
        // 
        this.checkBoxPrimaryXMajorGridlines.AutoSize = true;
        this.checkBoxPrimaryXMajorGridlines.Location = new System.Drawing.Point(3, 26);
        this.checkBoxPrimaryXMajorGridlines.Name = "checkBoxPrimaryXMajorGridlines";
        this.checkBoxPrimaryXMajorGridlines.Size = new System.Drawing.Size(93, 17);
        this.checkBoxPrimaryXMajorGridlines.TabIndex = 1;
        this.checkBoxPrimaryXMajorGridlines.Text = "&Major gridlines";
        this.checkBoxPrimaryXMajorGridlines.UseVisualStyleBackColor = true;
        this.checkBoxPrimaryXMajorGridlines.CheckedChanged += new System.EventHandler(this.checkBoxPrimaryXMinorGridlines_CheckedChanged);
        // 
        // checkBoxPrimaryXMinorGridlines
        // 
        this.checkBoxPrimaryXMinorGridlines.AutoSize = true;
        this.checkBoxPrimaryXMinorGridlines.Location = new System.Drawing.Point(3, 49);
        this.checkBoxPrimaryXMinorGridlines.Name = "checkBoxPrimaryXMinorGridlines";
        this.checkBoxPrimaryXMinorGridlines.Size = new System.Drawing.Size(93, 17);
        this.checkBoxPrimaryXMinorGridlines.TabIndex = 2;
        this.checkBoxPrimaryXMinorGridlines.Text = "M&inor gridlines";
        this.checkBoxPrimaryXMinorGridlines.UseVisualStyleBackColor = true;
        this.checkBoxPrimaryXMinorGridlines.CheckedChanged += new System.EventHandler(this.checkBoxPrimaryXMinorGridlines_CheckedChanged);
        // 
        // radioButtonPrimaryXTypeAuto
        // 
        this.radioButtonPrimaryXTypeAuto.AutoSize = true;
        this.radioButtonPrimaryXTypeAuto.Location = new System.Drawing.Point(163, 3);
        this.radioButtonPrimaryXTypeAuto.Name = "radioButtonPrimaryXTypeAuto";
        this.radioButtonPrimaryXTypeAuto.Size = new System.Drawing.Size(180, 17);
        this.radioButtonPrimaryXTypeAuto.TabIndex = 4;
        this.radioButtonPrimaryXTypeAuto.TabStop = true;
        this.radioButtonPrimaryXTypeAuto.Text = "&Automatically determined by data";
        this.radioButtonPrimaryXTypeAuto.UseVisualStyleBackColor = true;
        this.radioButtonPrimaryXTypeAuto.CheckedChanged += new System.EventHandler(this.radioButtonPrimaryXTypeTime_CheckedChanged);
        // 
        // radioButtonPrimaryXTypeCategory
        // 
        this.radioButtonPrimaryXTypeCategory.AutoSize = true;
        this.radioButtonPrimaryXTypeCategory.Location = new System.Drawing.Point(163, 26);
        this.radioButtonPrimaryXTypeCategory.Name = "radioButtonPrimaryXTypeCategory";
        this.radioButtonPrimaryXTypeCategory.Size = new System.Drawing.Size(67, 17);
        this.radioButtonPrimaryXTypeCategory.TabIndex = 5;
        this.radioButtonPrimaryXTypeCategory.TabStop = true;
        this.radioButtonPrimaryXTypeCategory.Text = "&Category";
        this.radioButtonPrimaryXTypeCategory.UseVisualStyleBackColor = true;
        this.radioButtonPrimaryXTypeCategory.CheckedChanged += new System.EventHandler(this.radioButtonPrimaryXTypeTime_CheckedChanged);
        // 
        // radioButtonPrimaryXTypeTime
        // 
        this.radioButtonPrimaryXTypeTime.AutoSize = true;
        this.radioButtonPrimaryXTypeTime.Location = new System.Drawing.Point(163, 49);
        this.radioButtonPrimaryXTypeTime.Name = "radioButtonPrimaryXTypeTime";
        this.radioButtonPrimaryXTypeTime.Size = new System.Drawing.Size(48, 17);
        this.radioButtonPrimaryXTypeTime.TabIndex = 6;
        this.radioButtonPrimaryXTypeTime.TabStop = true;
        this.radioButtonPrimaryXTypeTime.Text = "&Date";
        this.radioButtonPrimaryXTypeTime.UseVisualStyleBackColor = true;
        this.radioButtonPrimaryXTypeTime.CheckedChanged += new System.EventHandler(this.radioButtonPrimaryXTypeTime_CheckedChanged);
        // 
        // PanelChartAxes
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.tableLayoutPanelMain);
        this.Name = "PanelChartAxes";
        this.Size = new System.Drawing.Size(480, 480);
        this.tableLayoutPanelMain.ResumeLayout(false);
        this.tableLayoutPanelMain.PerformLayout();
        this.tableLayoutPanelPrimaryY.ResumeLayout(false);
        this.tableLayoutPanelPrimaryY.PerformLayout();
        this.tableLayoutPanelPrimaryYOptions.ResumeLayout(false);
        this.tableLayoutPanelPrimaryYOptions.PerformLayout();
        this.tableLayoutPanelPrimaryX.ResumeLayout(false);
        this.tableLayoutPanelPrimaryX.PerformLayout();
        this.tableLayoutPanelPrimaryXOptions.ResumeLayout(false);
        this.tableLayoutPanelPrimaryXOptions.PerformLayout();
        this.ResumeLayout(false);

    }
}
