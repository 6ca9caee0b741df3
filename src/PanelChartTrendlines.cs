/*
 * Shows a fixed options page for chart trendlines: a header line over instructions to right click
 * Trendlines and choose New Trendline. Apply and OnAction are empty, so this panel never changes
 * the workbook.
 */
using System.Drawing;
using System.Windows.Forms;

class PanelChartTrendlines : OptionsPanelBase
{
	System.ComponentModel.IContainer components;
	System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
	System.Windows.Forms.Label labelNotes;
	LineLabel lineLabelTrendlines;

	public PanelChartTrendlines() : this(null)
	{
	}

	internal PanelChartTrendlines(WorkbookSetContext context) : base(context)
	{
		this.InitializeComponent();
	}

	internal override void Apply()
	{
	}

	internal override void OnAction(object args)
	{
	}

	internal override string GetTitle()
	{
		return "Right click Trendlines for available actions";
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
		this.labelNotes = new System.Windows.Forms.Label();
		this.lineLabelTrendlines = new LineLabel();
		this.tableLayoutPanelMain.SuspendLayout();
		base.SuspendLayout();
		this.tableLayoutPanelMain.ColumnCount = 1;
		this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
		this.tableLayoutPanelMain.Controls.Add(this.labelNotes, 0, 1);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelTrendlines, 0, 0);
		this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
		this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
		this.tableLayoutPanelMain.Margin = new System.Windows.Forms.Padding(0);
		this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
		this.tableLayoutPanelMain.Padding = new System.Windows.Forms.Padding(8, 5, 8, 8);
		this.tableLayoutPanelMain.RowCount = 2;
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20f));
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20f));
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20f));
		this.tableLayoutPanelMain.Size = new System.Drawing.Size(480, 480);
		this.tableLayoutPanelMain.TabIndex = 0;
		this.labelNotes.AutoSize = true;
		this.labelNotes.Location = new System.Drawing.Point(11, 29);
		this.labelNotes.Margin = new System.Windows.Forms.Padding(3);
		this.labelNotes.Name = "labelNotes";
		this.labelNotes.Size = new System.Drawing.Size(172, 91);
		this.labelNotes.TabIndex = 1;
		this.labelNotes.Text = "To Add a Trendline:\r\n\r\n  Right click on \"Trendlines\",\r\n\r\n  Choose \"New Trendline\".\r\n\r\n  " +
			"Set trendline options.";
		this.lineLabelTrendlines.Dock = System.Windows.Forms.DockStyle.Top;
		this.lineLabelTrendlines.Location = new System.Drawing.Point(11, 8);
		this.lineLabelTrendlines.Name = "lineLabelTrendlines";
		this.lineLabelTrendlines.Size = new System.Drawing.Size(458, 15);
		this.lineLabelTrendlines.TabIndex = 0;
		this.lineLabelTrendlines.TabStop = false;
		this.lineLabelTrendlines.Text = "Trendlines";
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.Controls.Add(this.tableLayoutPanelMain);
		base.Name = "PanelChartTrendlines";
		base.Size = new System.Drawing.Size(480, 480);
		this.tableLayoutPanelMain.ResumeLayout(false);
		this.tableLayoutPanelMain.PerformLayout();
		base.ResumeLayout(false);
	}
}
