/*
 * Hosts chart type selection: a category list beside a type picker, under a header line. With
 * showChartType set, a ChartTypeBinder links the list and picker to the workbook context.
 * Otherwise the header and picker table are hidden and no binder is created. ShowChartType later
 * points that binder at a chart type source and renames the header after it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

class PanelChartType : OptionsPanelBase
{
	ChartBinderBase.ChartTypeBinder chartTypeBinder;
	System.ComponentModel.IContainer components;
	System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
	System.Windows.Forms.Label labelCategory;
	ChartTypePicker chartTypePicker;
	System.Windows.Forms.Label labelType;
	System.Windows.Forms.ListBox listBoxCategory;
	LineLabel lineLabelChartType;
	System.Windows.Forms.TableLayoutPanel tableLayoutPanelChartType;

	public PanelChartType() : this(null, true)
	{
	}

	internal PanelChartType(WorkbookSetContext context, bool showChartType) : base(context)
	{
		this.InitializeComponent();
		if (showChartType)
		{
			this.chartTypeBinder = new ChartBinderBase.ChartTypeBinder(base.GetContext(), this, this.listBoxCategory, this.chartTypePicker);
			return;
		}
		this.lineLabelChartType.Visible = false;
		this.tableLayoutPanelChartType.Visible = false;
	}

	/// <summary>
	/// Does nothing when the panel was built without chart type display, because chartTypeBinder
	/// stays null in that case.
	/// </summary>
	internal void ShowChartType(ChartTypeFormatting.ChartTypeSource chartTypeSource)
	{
		if (this.chartTypeBinder != null)
		{
			this.lineLabelChartType.Text = chartTypeSource.GetName();
			this.chartTypeBinder.SetCommandSource(chartTypeSource);
		}
	}

	internal override string GetTitle()
	{
		return "Select chart type options";
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
		this.lineLabelChartType = new LineLabel();
		this.tableLayoutPanelChartType = new System.Windows.Forms.TableLayoutPanel();
		this.listBoxCategory = new System.Windows.Forms.ListBox();
		this.labelType = new System.Windows.Forms.Label();
		this.labelCategory = new System.Windows.Forms.Label();
		this.chartTypePicker = new ChartTypePicker();
		this.tableLayoutPanelMain.SuspendLayout();
		this.tableLayoutPanelChartType.SuspendLayout();
		base.SuspendLayout();
		this.tableLayoutPanelMain.ColumnCount = 1;
		this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelChartType, 0, 0);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelChartType, 0, 2);
		this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
		this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
		this.tableLayoutPanelMain.Margin = new System.Windows.Forms.Padding(0);
		this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
		this.tableLayoutPanelMain.Padding = new System.Windows.Forms.Padding(8, 5, 8, 8);
		this.tableLayoutPanelMain.RowCount = 3;
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5f));
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.Size = new System.Drawing.Size(480, 480);
		this.tableLayoutPanelMain.TabIndex = 0;
		this.lineLabelChartType.Dock = System.Windows.Forms.DockStyle.Top;
		this.lineLabelChartType.Location = new System.Drawing.Point(11, 8);
		this.lineLabelChartType.Name = "lineLabelChartType";
		this.lineLabelChartType.Size = new System.Drawing.Size(458, 15);
		this.lineLabelChartType.TabIndex = 4;
		this.lineLabelChartType.TabStop = false;
		this.lineLabelChartType.Text = "Chart type";
		this.tableLayoutPanelChartType.AutoSize = true;
		this.tableLayoutPanelChartType.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelChartType.ColumnCount = 2;
		this.tableLayoutPanelChartType.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelChartType.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelChartType.Controls.Add(this.listBoxCategory, 0, 1);
		this.tableLayoutPanelChartType.Controls.Add(this.labelType, 1, 0);
		this.tableLayoutPanelChartType.Controls.Add(this.labelCategory, 0, 0);
		this.tableLayoutPanelChartType.Controls.Add(this.chartTypePicker, 1, 1);
		this.tableLayoutPanelChartType.Location = new System.Drawing.Point(11, 34);
		this.tableLayoutPanelChartType.Name = "tableLayoutPanelChartType";
		this.tableLayoutPanelChartType.RowCount = 2;
		this.tableLayoutPanelChartType.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelChartType.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelChartType.Size = new System.Drawing.Size(296, 140);
		this.tableLayoutPanelChartType.TabIndex = 5;
		this.listBoxCategory.FormattingEnabled = true;
		this.listBoxCategory.Location = new System.Drawing.Point(3, 16);
		this.listBoxCategory.Name = "listBoxCategory";
		this.listBoxCategory.Size = new System.Drawing.Size(94, 121);
		this.listBoxCategory.TabIndex = 1;
		this.labelType.AutoSize = true;
		this.labelType.Location = new System.Drawing.Point(103, 0);
		this.labelType.Name = "labelType";
		this.labelType.Size = new System.Drawing.Size(34, 13);
		this.labelType.TabIndex = 2;
		this.labelType.Text = "&Type:";
		this.labelCategory.AutoSize = true;
		this.labelCategory.Location = new System.Drawing.Point(3, 0);
		this.labelCategory.Name = "labelCategory";
		this.labelCategory.Size = new System.Drawing.Size(52, 13);
		this.labelCategory.TabIndex = 0;
		this.labelCategory.Text = "&Category:";
		this.chartTypePicker.Location = new System.Drawing.Point(103, 16);
		this.chartTypePicker.Name = "chartTypePicker";
		this.chartTypePicker.Size = new System.Drawing.Size(190, 66);
		this.chartTypePicker.TabIndex = 3;
		this.chartTypePicker.Text = "chartTypePicker1";
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.Controls.Add(this.tableLayoutPanelMain);
		base.Name = "PanelChartType";
		base.Size = new System.Drawing.Size(480, 480);
		this.tableLayoutPanelMain.ResumeLayout(false);
		this.tableLayoutPanelMain.PerformLayout();
		this.tableLayoutPanelChartType.ResumeLayout(false);
		this.tableLayoutPanelChartType.PerformLayout();
		base.ResumeLayout(false);
	}
}
