/*
 * Keeps a chart legend's settings in step with a show-legend checkbox, five position radio buttons
 * and an include-in-layout checkbox, and turns user edits into chart commands. Apply reads the
 * active validator's chart and sets the controls to match it. UpdateEnabled locks the panel when
 * the chart sheet cannot be edited, and locks the position controls when there is no legend. The
 * control handlers pass the sender to HandleAction, and OnAction builds a LegendLayoutCommand or a
 * LegendPositionCommand.
 */
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

internal class PanelChartLegend : OptionsPanelBase
{
    private System.ComponentModel.IContainer icontainer_0;
    private TableLayoutPanel tableLayoutPanelMain;
    private LineLabel lineLabelPosition;
    private TableLayoutPanel tableLayoutPanelPosition;
    private RadioButton radioButtonRight;
    private RadioButton radioButtonLeft;
    private RadioButton radioButtonTop;
    private RadioButton radioButtonBottom;
    private RadioButton radioButtonTopRight;
    private TableLayoutPanel tableLayoutPanelOptions;
    private CheckBox checkBoxShowLegend;
    private CheckBox checkBoxIncludeInLayout;

    #region Code used by Visual Studio Designer

    public PanelChartLegend() : this(null) { }

    #endregion Code used by Visual Studio Designer

    internal PanelChartLegend(WorkbookSetContext context) : base(context)
    {
        this.InitializeComponent();
    }

    internal override void UpdateEnabled()
    {
        // Child controls are adjusted only while the panel is enabled. Without a legend, the
        // position and layout controls are disabled, but Show legend stays usable so the legend
        // can be turned back on.
        this.Enabled = this.GetActiveValidator().CanEditChartSheet;
        if (this.Enabled)
        {
            bool flag = this.GetChart().HasLegend;
            this.lineLabelPosition.Enabled = flag;
            this.radioButtonBottom.Enabled = flag;
            this.radioButtonLeft.Enabled = flag;
            this.radioButtonRight.Enabled = flag;
            this.radioButtonTop.Enabled = flag;
            this.radioButtonTopRight.Enabled = flag;
            this.checkBoxIncludeInLayout.Enabled = flag;
        }
    }

    internal override void Apply()
    {
        bool showLegend = false;
        bool includeInLayout = false;
        // Custom is the fallback value, so with no chart or no legend none of the five radio
        // buttons ends up checked.
        LegendPosition legendPosition = LegendPosition.Custom;
        if (this.HasChart())
        {
            showLegend = this.GetChart().HasLegend;
            if (showLegend)
            {
                includeInLayout = this.GetLegend().IncludeInLayout;
                legendPosition = this.GetLegend().Position;
            }
        }
        this.checkBoxShowLegend.Checked = showLegend;
        this.checkBoxIncludeInLayout.Checked = includeInLayout;
        this.radioButtonBottom.Checked = (legendPosition == LegendPosition.Bottom);
        this.radioButtonLeft.Checked = (legendPosition == LegendPosition.Left);
        this.radioButtonRight.Checked = (legendPosition == LegendPosition.Right);
        this.radioButtonTop.Checked = (legendPosition == LegendPosition.Top);
        this.radioButtonTopRight.Checked = (legendPosition == LegendPosition.Corner);
    }

    internal override void OnAction(object source)
    {
        // The radio buttons and the Show legend checkbox fall through to the position command
        // below. The layout checkbox gets its own command, and any other source is ignored.
        if (source != this.radioButtonBottom
            && source != this.radioButtonLeft
            && source != this.radioButtonRight
            && source != this.radioButtonTop
            && source != this.radioButtonTopRight)
        {
            if (source != this.checkBoxShowLegend)
            {
                if (source != this.checkBoxIncludeInLayout)
                {
                    return;
                }
                bool flag = this.checkBoxIncludeInLayout.Checked;
                ChartCommand.LegendLayoutCommand layoutCommand = new ChartCommand.LegendLayoutCommand(this.GetChart(), flag);
                this.ExecuteCommand(layoutCommand);
                return;
            }
        }
        // When no radio button is checked, the position defaults to Right. For example, if Apply
        // showed a Custom legend, ticking Show legend sends Right.
        bool showlegend = this.checkBoxShowLegend.Checked;
        LegendPosition position;
        if (this.radioButtonBottom.Checked)
        {
            position = LegendPosition.Bottom;
        }
        else if (this.radioButtonLeft.Checked)
        {
            position = LegendPosition.Left;
        }
        else if (this.radioButtonTop.Checked)
        {
            position = LegendPosition.Top;
        }
        else if (this.radioButtonTopRight.Checked)
        {
            position = LegendPosition.Corner;
        }
        else
        {
            position = LegendPosition.Right;
        }
        // Show and position travel in one command, so unticking Show legend also sends the
        // currently selected position.
        ChartCommand.LegendPositionCommand positionCommand = new ChartCommand.LegendPositionCommand(this.GetChart(), position, showlegend);
        this.ExecuteCommand(positionCommand);
    }

    [SpecialName]
    internal override string GetTitle()
    {
        return "Select legend options";
    }

    [SpecialName]
    private bool HasChart()
    {
        return this.GetActiveValidator().HasActiveChart;
    }

    [SpecialName]
    private IChart GetChart()
    {
        return this.GetActiveValidator().ActiveChart;
    }

    [SpecialName]
    private ILegend GetLegend()
    {
        // Gives null when there is no active chart; Apply calls this only after HasChart returned
        // true.
        if (!this.HasChart())
        {
            return null;
        }
        return this.GetChart().Legend;
    }

    /// <summary>
    /// InitializeComponent also wires checkBoxShowLegend to this handler, and it forwards on both
    /// checking and unchecking.
    /// </summary>
    private void checkBoxIncludeInLayout_CheckedChanged(object sender, System.EventArgs e)
    {
        this.HandleAction(sender);
    }

    /// <summary>
    /// All five radio buttons share this handler. Selecting one also unchecks the previous button,
    /// which raises CheckedChanged too, so forwarding only the checked sender gives one action per
    /// click.
    /// </summary>
    private void radioButtonTopRight_CheckedChanged(object sender, System.EventArgs e)
    {
        if (((RadioButton)sender).Checked)
        {
            this.HandleAction(sender);
        }
    }

    #region Component Designer generated code

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (this.icontainer_0 != null)
            {
                this.icontainer_0.Dispose();
            }
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// The main table holds the options, a 5px spacer, the Position label and the position table.
    /// The position table stacks the radios in rows 0–4, a 7px gap, then the layout checkbox in row
    /// 6.
    /// </summary>
    private void InitializeComponent()
    {
        this.tableLayoutPanelMain = new TableLayoutPanel();
        this.tableLayoutPanelOptions = new TableLayoutPanel();
        this.checkBoxShowLegend = new CheckBox();
        this.tableLayoutPanelPosition = new TableLayoutPanel();
        this.radioButtonLeft = new RadioButton();
        this.checkBoxIncludeInLayout = new CheckBox();
        this.radioButtonRight = new RadioButton();
        this.radioButtonTop = new RadioButton();
        this.radioButtonBottom = new RadioButton();
        this.radioButtonTopRight = new RadioButton();
        this.lineLabelPosition = new LineLabel();
        tableLayoutPanelMain.SuspendLayout();
        tableLayoutPanelOptions.SuspendLayout();
        tableLayoutPanelPosition.SuspendLayout();
        this.SuspendLayout();
        // tableLayoutPanelMain
        tableLayoutPanelMain.ColumnCount = 1;
        tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelOptions, 0, 0);
        tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelPosition, 0, 3);
        tableLayoutPanelMain.Controls.Add(this.lineLabelPosition, 0, 2);
        tableLayoutPanelMain.Dock = DockStyle.Fill;
        tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
        tableLayoutPanelMain.Margin = new Padding(0);
        tableLayoutPanelMain.Name = "tableLayoutPanelMain";
        tableLayoutPanelMain.Padding = new Padding(8, 5, 8, 8);
        tableLayoutPanelMain.RowCount = 4;
        tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 5F));
        tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        tableLayoutPanelMain.Size = new System.Drawing.Size(480, 480);
        tableLayoutPanelMain.TabIndex = 0;
        // tableLayoutPanelOptions
        tableLayoutPanelOptions.AutoSize = true;
        tableLayoutPanelOptions.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        tableLayoutPanelOptions.ColumnCount = 1;
        tableLayoutPanelOptions.ColumnStyles.Add(new ColumnStyle());
        tableLayoutPanelOptions.Controls.Add(this.checkBoxShowLegend, 0, 0);
        tableLayoutPanelOptions.Location = new System.Drawing.Point(11, 8);
        tableLayoutPanelOptions.Name = "tableLayoutPanelOptions";
        tableLayoutPanelOptions.RowCount = 1;
        tableLayoutPanelOptions.RowStyles.Add(new RowStyle());
        tableLayoutPanelOptions.RowStyles.Add(new RowStyle(SizeType.Absolute, 23F));
        tableLayoutPanelOptions.Size = new System.Drawing.Size(94, 23);
        tableLayoutPanelOptions.TabIndex = 0;
        // checkBoxShowLegend
        checkBoxShowLegend.AutoSize = true;
        checkBoxShowLegend.Location = new System.Drawing.Point(3, 3);
        checkBoxShowLegend.Name = "checkBoxShowLegend";
        checkBoxShowLegend.Size = new System.Drawing.Size(88, 17);
        checkBoxShowLegend.TabIndex = 0;
        checkBoxShowLegend.Text = "&Show legend";
        checkBoxShowLegend.UseVisualStyleBackColor = true;
        checkBoxShowLegend.CheckedChanged += new System.EventHandler(this.checkBoxIncludeInLayout_CheckedChanged);
        // tableLayoutPanelPosition
        tableLayoutPanelPosition.AutoSize = true;
        tableLayoutPanelPosition.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        tableLayoutPanelPosition.ColumnCount = 1;
        tableLayoutPanelPosition.ColumnStyles.Add(new ColumnStyle());
        tableLayoutPanelPosition.Controls.Add(this.radioButtonLeft, 0, 1);
        tableLayoutPanelPosition.Controls.Add(this.checkBoxIncludeInLayout, 0, 6);
        tableLayoutPanelPosition.Controls.Add(this.radioButtonRight, 0, 2);
        tableLayoutPanelPosition.Controls.Add(this.radioButtonTop, 0, 0);
        tableLayoutPanelPosition.Controls.Add(this.radioButtonBottom, 0, 3);
        tableLayoutPanelPosition.Controls.Add(this.radioButtonTopRight, 0, 4);
        tableLayoutPanelPosition.Location = new System.Drawing.Point(11, 63);
        tableLayoutPanelPosition.Name = "tableLayoutPanelPosition";
        tableLayoutPanelPosition.RowCount = 7;
        tableLayoutPanelPosition.RowStyles.Add(new RowStyle());
        tableLayoutPanelPosition.RowStyles.Add(new RowStyle());
        tableLayoutPanelPosition.RowStyles.Add(new RowStyle());
        tableLayoutPanelPosition.RowStyles.Add(new RowStyle());
        tableLayoutPanelPosition.RowStyles.Add(new RowStyle());
        tableLayoutPanelPosition.RowStyles.Add(new RowStyle(SizeType.Absolute, 7F));
        tableLayoutPanelPosition.RowStyles.Add(new RowStyle());
        tableLayoutPanelPosition.Size = new System.Drawing.Size(238, 145);
        tableLayoutPanelPosition.TabIndex = 2;
        // radioButtonLeft
        radioButtonLeft.AutoSize = true;
        radioButtonLeft.Location = new System.Drawing.Point(3, 26);
        radioButtonLeft.Name = "radioButtonLeft";
        radioButtonLeft.Size = new System.Drawing.Size(43, 17);
        radioButtonLeft.TabIndex = 1;
        radioButtonLeft.TabStop = true;
        radioButtonLeft.Text = "&Left";
        radioButtonLeft.UseVisualStyleBackColor = true;
        radioButtonLeft.CheckedChanged += new System.EventHandler(this.radioButtonTopRight_CheckedChanged);
        // checkBoxIncludeInLayout
        checkBoxIncludeInLayout.AutoSize = true;
        checkBoxIncludeInLayout.Location = new System.Drawing.Point(3, 125);
        checkBoxIncludeInLayout.Name = "checkBoxIncludeInLayout";
        checkBoxIncludeInLayout.Size = new System.Drawing.Size(232, 17);
        checkBoxIncludeInLayout.TabIndex = 5;
        checkBoxIncludeInLayout.Text = "&Include the legend in automatic chart layout";
        checkBoxIncludeInLayout.UseVisualStyleBackColor = true;
        checkBoxIncludeInLayout.CheckedChanged += new System.EventHandler(this.checkBoxIncludeInLayout_CheckedChanged);
        // radioButtonRight
        radioButtonRight.AutoSize = true;
        radioButtonRight.Location = new System.Drawing.Point(3, 49);
        radioButtonRight.Name = "radioButtonRight";
        radioButtonRight.Size = new System.Drawing.Size(50, 17);
        radioButtonRight.TabIndex = 2;
        radioButtonRight.TabStop = true;
        radioButtonRight.Text = "&Right";
        radioButtonRight.UseVisualStyleBackColor = true;
        radioButtonRight.CheckedChanged += new System.EventHandler(this.radioButtonTopRight_CheckedChanged);
        // radioButtonTop
        radioButtonTop.AutoSize = true;
        radioButtonTop.Location = new System.Drawing.Point(3, 3);
        radioButtonTop.Name = "radioButtonTop";
        radioButtonTop.Size = new System.Drawing.Size(44, 17);
        radioButtonTop.TabIndex = 0;
        radioButtonTop.TabStop = true;
        radioButtonTop.Text = "&Top";
        radioButtonTop.UseVisualStyleBackColor = true;
        radioButtonTop.CheckedChanged += new System.EventHandler(this.radioButtonTopRight_CheckedChanged);
        // radioButtonBottom
        radioButtonBottom.AutoSize = true;
        radioButtonBottom.Location = new System.Drawing.Point(3, 72);
        radioButtonBottom.Name = "radioButtonBottom";
        radioButtonBottom.Size = new System.Drawing.Size(58, 17);
        radioButtonBottom.TabIndex = 3;
        radioButtonBottom.TabStop = true;
        radioButtonBottom.Text = "&Bottom";
        radioButtonBottom.UseVisualStyleBackColor = true;
        radioButtonBottom.CheckedChanged += new System.EventHandler(this.radioButtonTopRight_CheckedChanged);
        // radioButtonTopRight
        radioButtonTopRight.AutoSize = true;
        radioButtonTopRight.Location = new System.Drawing.Point(3, 95);
        radioButtonTopRight.Name = "radioButtonTopRight";
        radioButtonTopRight.Size = new System.Drawing.Size(100, 17);
        radioButtonTopRight.TabIndex = 4;
        radioButtonTopRight.TabStop = true;
        radioButtonTopRight.Text = "T&op right corner";
        radioButtonTopRight.UseVisualStyleBackColor = true;
        radioButtonTopRight.CheckedChanged += new System.EventHandler(this.radioButtonTopRight_CheckedChanged);
        // lineLabelPosition
        this.lineLabelPosition.Dock = DockStyle.Top;
        this.lineLabelPosition.Location = new System.Drawing.Point(11, 42);
        this.lineLabelPosition.Name = "lineLabelPosition";
        this.lineLabelPosition.Size = new System.Drawing.Size(458, 15);
        this.lineLabelPosition.TabIndex = 1;
        this.lineLabelPosition.TabStop = false;
        this.lineLabelPosition.Text = "Position";
        // PanelChartLegend
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.Controls.Add(tableLayoutPanelMain);
        this.Name = "PanelChartLegend";
        this.Size = new System.Drawing.Size(480, 480);
        tableLayoutPanelMain.ResumeLayout(false);
        tableLayoutPanelMain.PerformLayout();
        tableLayoutPanelOptions.ResumeLayout(false);
        tableLayoutPanelOptions.PerformLayout();
        tableLayoutPanelPosition.ResumeLayout(false);
        tableLayoutPanelPosition.PerformLayout();
        this.ResumeLayout(false);
    }

    #endregion Component Designer generated code
}
