using SpreadsheetGear.Charts;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Options panel of one series: the axis it is plotted on, its own options (smooth, explosion)
/// and the options of its chart group. Each option is enabled only where the series' chart type
/// supports it (ControlHelper.GetSeriesFlags).
/// </summary>
internal class ChartSeriesPanel : OptionsPanelBase
{
	public ChartSeriesPanel() : this(null) { }

	internal ChartSeriesPanel(WorkbookSetContext context) : base(context)
	{
		this.InitializeComponent();
		// The validators wrap controls built by InitializeComponent, so they must be created after
		// it. Each range repeats the Minimum and Maximum set on its control there (for example
		// -100 to 100 for overlap), so change both together.
		this.explosionInput = CreateRangeValidator(this.numericUpDownExplosion, Tone.Five, 0, 400);
		this.gapWidthInput = CreateRangeValidator(this.numericUpDownGapWidth, Tone.Five, 0, 500);
		this.overlapInput = CreateRangeValidator(this.numericUpDownOverlap, Tone.Five, -100, 100);
		this.firstSliceAngleInput = CreateRangeValidator(this.numericUpDownFirstSliceAngle, Tone.Five, 0, 360);
		this.holeSizeInput = CreateRangeValidator(this.numericUpDownHoleSize, Tone.Five, 10, 90);
		this.bubbleScaleInput = CreateRangeValidator(this.numericUpDownBubbleScale, Tone.Five, 0, 300);
	}

	/// <summary>
	/// Stores the series this panel edits and reloads the controls from it.
	/// </summary>
	internal void SetSeries(ISeries series)
	{
		this.series = series;
		base.RunGuarded();
	}

	internal override void UpdateEnabled()
	{
		// The panel turns off when the chart sheet cannot be edited or no series is set. The early
		// return keeps GetSeriesFlags from ever getting a null series.
		this.Enabled = this.GetActiveValidator().CanEditChartSheet && this.series != null;
		if (!this.Enabled)
			return;
		SeriesFlags flags;
		ErrorBarFlags seriesOptions;
		ControlHelper.GetSeriesFlags(this.series, out flags, out seriesOptions);
		// Smooth and explosion are read from the second flag set, the rest from the first. The
		// single Bubble flag enables both bubble controls.
		this.checkBoxSmooth.Enabled = (seriesOptions & ErrorBarFlags.Smooth) != 0;
		this.numericUpDownExplosion.Enabled = (seriesOptions & ErrorBarFlags.Explosion) != 0;
		this.numericUpDownGapWidth.Enabled = (flags & SeriesFlags.GapWidth) != 0;
		this.numericUpDownOverlap.Enabled = (flags & SeriesFlags.Overlap) != 0;
		this.checkBoxVaryColors.Enabled = (flags & SeriesFlags.VaryColors) != 0;
		this.numericUpDownFirstSliceAngle.Enabled = (flags & SeriesFlags.FirstSliceAngle) != 0;
		this.numericUpDownHoleSize.Enabled = (flags & SeriesFlags.HoleSize) != 0;
		this.checkBoxDropLines.Enabled = (flags & SeriesFlags.DropLines) != 0;
		this.checkBoxHiLoLines.Enabled = (flags & SeriesFlags.HiLoLines) != 0;
		this.checkBoxUpDownBars.Enabled = (flags & SeriesFlags.UpDownBars) != 0;
		this.checkBoxRadarAxisLabels.Enabled = (flags & SeriesFlags.RadarAxisLabels) != 0;
		this.numericUpDownBubbleScale.Enabled = (flags & SeriesFlags.Bubble) != 0;
		this.checkBoxShowNegativeBubbles.Enabled = (flags & SeriesFlags.Bubble) != 0;
	}

	internal override void Apply()
	{
		// With no series the controls keep whatever they showed last.
		if (this.series == null)
			return;
		// The group is shared by every series in it, so the values below can differ from the
		// series' own.
		IChartGroup group = this.GetChartGroup();
		// Only Secondary checks the secondary button; every other axis group shows as primary.
		if (this.series.AxisGroup == AxisGroup.Secondary)
			this.radioButtonSecondaryAxis.Checked = true;
		else
			this.radioButtonPrimaryAxis.Checked = true;
		this.checkBoxSmooth.Checked = this.series.Smooth;
		this.explosionInput.SetText(this.series.Explosion.ToString());
		this.gapWidthInput.SetText(group.GapWidth.ToString());
		this.overlapInput.SetText(group.Overlap.ToString());
		this.checkBoxVaryColors.Checked = group.VaryByCategories;
		this.firstSliceAngleInput.SetText(group.FirstSliceAngle.ToString());
		this.holeSizeInput.SetText(group.DoughnutHoleSize.ToString());
		this.checkBoxDropLines.Checked = group.HasDropLines;
		this.checkBoxHiLoLines.Checked = group.HasHiLoLines;
		this.checkBoxUpDownBars.Checked = group.HasUpDownBars;
		this.checkBoxRadarAxisLabels.Checked = group.HasRadarAxisLabels;
		this.bubbleScaleInput.SetText(group.BubbleScale.ToString());
		this.checkBoxShowNegativeBubbles.Checked = group.ShowNegativeBubbles;
	}

	internal override void OnAction(object sender)
	{
		// Only the button being checked arrives here (see Control_Changed), so the sender alone
		// decides the new axis group.
		if (sender == this.radioButtonPrimaryAxis || sender == this.radioButtonSecondaryAxis)
			this.ExecuteCommand(new ChartCommand.AxisGroupCommand(this.GetChart(), this.series, sender == this.radioButtonSecondaryAxis ? AxisGroup.Secondary : AxisGroup.Primary));
		else if (sender == this.checkBoxSmooth || sender == this.numericUpDownExplosion)
		{
			// Smooth and explosion belong to the series itself. Every other control edits the
			// chart group.
			ChartCommand.SeriesOptionsCommand command = new ChartCommand.SeriesOptionsCommand(this.GetChart(), this.series);
			if (sender == this.checkBoxSmooth)
				command.SetSmooth(this.checkBoxSmooth.Checked);
			else
				command.SetExplosion(this.explosionInput.GetParsedValue());
			this.ExecuteCommand(command);
		}
		else
		{
			// One command is built per change and carries only the option of the sender.
			ChartCommand.ChartGroupOptionsCommand command = new ChartCommand.ChartGroupOptionsCommand(this.GetChartGroup());
			if (sender == this.numericUpDownGapWidth)
				command.SetGapWidth(this.gapWidthInput.GetParsedValue());
			else if (sender == this.numericUpDownOverlap)
				command.SetOverlap(this.overlapInput.GetParsedValue());
			else if (sender == this.checkBoxVaryColors)
				command.SetVaryByCategories(this.checkBoxVaryColors.Checked);
			else if (sender == this.numericUpDownFirstSliceAngle)
				command.SetFirstSliceAngle(this.firstSliceAngleInput.GetParsedValue());
			else if (sender == this.numericUpDownHoleSize)
				command.SetDoughnutHoleSize(this.holeSizeInput.GetParsedValue());
			else if (sender == this.checkBoxDropLines)
				command.SetHasDropLines(this.checkBoxDropLines.Checked);
			else if (sender == this.checkBoxHiLoLines)
				command.SetHasHiLoLines(this.checkBoxHiLoLines.Checked);
			else if (sender == this.checkBoxUpDownBars)
				command.SetHasUpDownBars(this.checkBoxUpDownBars.Checked);
			else if (sender == this.checkBoxRadarAxisLabels)
				command.SetHasRadarAxisLabels(this.checkBoxRadarAxisLabels.Checked);
			else if (sender == this.numericUpDownBubbleScale)
				command.SetBubbleScale(this.bubbleScaleInput.GetParsedValue());
			else if (sender == this.checkBoxShowNegativeBubbles)
				command.SetShowNegativeBubbles(this.checkBoxShowNegativeBubbles.Checked);
			this.ExecuteCommand(command);
		}
	}

	internal override string GetTitle()
	{
		return "Select or enter series options, or right click the series for available actions";
	}

	private IChart GetChart()
	{
		return this.GetActiveValidator().ActiveChart;
	}

	private IChartGroup GetChartGroup()
	{
		// The cast throws InvalidCastException for any ISeries that is not a ChartRecords.
		return ((ChartRecords)this.series).GetSeriesGroup();
	}

	/// <summary>
	/// Both axis buttons raise CheckedChanged on a switch; only the checked one is an action. The
	/// other is not handled at all: handling releases the lock, which reloads the panel from the
	/// series and so checks the old button again before the new one reports.
	/// </summary>
	private void Control_Changed(object sender, EventArgs e)
	{
		// Check boxes and other non-radio senders are always handled, whether checked or cleared.
		RadioButton axisButton = sender as RadioButton;
		if (axisButton == null || axisButton.Checked)
			this.HandleAction(sender);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
			this.components.Dispose();
		base.Dispose(disposing);
	}

	/// <summary>
	/// Places a label and its input on one row of the main table.
	/// </summary>
	private void AddRow(Label label, Control control, string text, int row)
	{
		label.Anchor = AnchorStyles.Left;
		label.AutoSize = true;
		// The label name comes from the control name. For "numericUpDownExplosion",
		// IndexOf("UpDown") is 7, and 7 + 6 = 13 gives "labelExplosion". The control's Name must
		// be set before this call.
		label.Name = "label" + control.Name.Substring(control.Name.IndexOf("UpDown") + 6);
		label.Text = text;
		this.tableLayoutPanelMain.Controls.Add(label, 0, row);
		this.tableLayoutPanelMain.Controls.Add(control, 1, row);
	}

	/// <summary>
	/// Row layout: 0 axis heading, 1 axis buttons, 2 to 4 series options, 5 to 10 chart group
	/// inputs, 11 to 16 check boxes. Rows 0 to 17 size to content and row 18 takes the spare
	/// height.
	/// </summary>
	private void InitializeComponent()
	{
		this.tableLayoutPanelMain = new TableLayoutPanel();
		this.tableLayoutPanelAxis = new TableLayoutPanel();
		this.lineLabelAxis = new LineLabel();
		this.radioButtonPrimaryAxis = new RadioButton();
		this.radioButtonSecondaryAxis = new RadioButton();
		this.lineLabelSeries = new LineLabel();
		this.checkBoxSmooth = new CheckBox();
		this.labelExplosion = new Label();
		this.numericUpDownExplosion = new NumericUpDown();
		this.lineLabelChartGroup = new LineLabel();
		this.labelGapWidth = new Label();
		this.numericUpDownGapWidth = new NumericUpDown();
		this.labelOverlap = new Label();
		this.numericUpDownOverlap = new NumericUpDown();
		this.labelFirstSliceAngle = new Label();
		this.numericUpDownFirstSliceAngle = new NumericUpDown();
		this.labelHoleSize = new Label();
		this.numericUpDownHoleSize = new NumericUpDown();
		this.labelBubbleScale = new Label();
		this.numericUpDownBubbleScale = new NumericUpDown();
		this.checkBoxVaryColors = new CheckBox();
		this.checkBoxDropLines = new CheckBox();
		this.checkBoxHiLoLines = new CheckBox();
		this.checkBoxUpDownBars = new CheckBox();
		this.checkBoxRadarAxisLabels = new CheckBox();
		this.checkBoxShowNegativeBubbles = new CheckBox();
		this.tableLayoutPanelMain.SuspendLayout();
		this.tableLayoutPanelAxis.SuspendLayout();
		this.SuspendLayout();
		//
		// tableLayoutPanelMain
		//
		this.tableLayoutPanelMain.ColumnCount = 2;
		this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
		this.tableLayoutPanelMain.Dock = DockStyle.Fill;
		this.tableLayoutPanelMain.Location = new Point(0, 0);
		this.tableLayoutPanelMain.Margin = new Padding(0);
		this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
		this.tableLayoutPanelMain.Padding = new Padding(8, 5, 8, 8);
		this.tableLayoutPanelMain.RowCount = 19;
		for (int i = 0; i < 18; i++)
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
		this.tableLayoutPanelMain.Size = new Size(480, 480);
		this.tableLayoutPanelMain.TabIndex = 0;
		//
		// lineLabelAxis
		//
		this.tableLayoutPanelMain.SetColumnSpan(this.lineLabelAxis, 2);
		this.lineLabelAxis.Dock = DockStyle.Top;
		this.lineLabelAxis.Name = "lineLabelAxis";
		this.lineLabelAxis.TabStop = false;
		this.lineLabelAxis.Text = "Plot Series On";
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelAxis, 0, 0);
		//
		// tableLayoutPanelAxis
		//
		this.tableLayoutPanelMain.SetColumnSpan(this.tableLayoutPanelAxis, 2);
		this.tableLayoutPanelAxis.AutoSize = true;
		this.tableLayoutPanelAxis.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelAxis.ColumnCount = 2;
		this.tableLayoutPanelAxis.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelAxis.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelAxis.Controls.Add(this.radioButtonPrimaryAxis, 0, 0);
		this.tableLayoutPanelAxis.Controls.Add(this.radioButtonSecondaryAxis, 1, 0);
		this.tableLayoutPanelAxis.Name = "tableLayoutPanelAxis";
		this.tableLayoutPanelAxis.RowCount = 1;
		this.tableLayoutPanelAxis.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelAxis, 0, 1);
		this.radioButtonPrimaryAxis.AutoSize = true;
		this.radioButtonPrimaryAxis.Name = "radioButtonPrimaryAxis";
		this.radioButtonPrimaryAxis.Text = "&Primary axis";
		this.radioButtonPrimaryAxis.UseVisualStyleBackColor = true;
		this.radioButtonPrimaryAxis.CheckedChanged += new EventHandler(this.Control_Changed);
		this.radioButtonSecondaryAxis.AutoSize = true;
		this.radioButtonSecondaryAxis.Name = "radioButtonSecondaryAxis";
		this.radioButtonSecondaryAxis.Text = "&Secondary axis";
		this.radioButtonSecondaryAxis.UseVisualStyleBackColor = true;
		this.radioButtonSecondaryAxis.CheckedChanged += new EventHandler(this.Control_Changed);
		//
		// lineLabelSeries
		//
		this.tableLayoutPanelMain.SetColumnSpan(this.lineLabelSeries, 2);
		this.lineLabelSeries.Dock = DockStyle.Top;
		this.lineLabelSeries.Margin = new Padding(3, 10, 3, 3);
		this.lineLabelSeries.Name = "lineLabelSeries";
		this.lineLabelSeries.TabStop = false;
		this.lineLabelSeries.Text = "Series";
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelSeries, 0, 2);
		//
		// checkBoxSmooth
		//
		this.tableLayoutPanelMain.SetColumnSpan(this.checkBoxSmooth, 2);
		this.checkBoxSmooth.AutoSize = true;
		this.checkBoxSmooth.Name = "checkBoxSmooth";
		this.checkBoxSmooth.Text = "S&mooth line";
		this.checkBoxSmooth.UseVisualStyleBackColor = true;
		this.checkBoxSmooth.CheckedChanged += new EventHandler(this.Control_Changed);
		this.tableLayoutPanelMain.Controls.Add(this.checkBoxSmooth, 0, 3);
		//
		// numericUpDownExplosion
		//
		this.numericUpDownExplosion.Maximum = new decimal(new int[] { 400, 0, 0, 0 });
		this.numericUpDownExplosion.Name = "numericUpDownExplosion";
		this.numericUpDownExplosion.Size = new Size(60, 20);
		this.AddRow(this.labelExplosion, this.numericUpDownExplosion, "&Explosion:", 4);
		//
		// lineLabelChartGroup
		//
		this.tableLayoutPanelMain.SetColumnSpan(this.lineLabelChartGroup, 2);
		this.lineLabelChartGroup.Dock = DockStyle.Top;
		this.lineLabelChartGroup.Margin = new Padding(3, 10, 3, 3);
		this.lineLabelChartGroup.Name = "lineLabelChartGroup";
		this.lineLabelChartGroup.TabStop = false;
		this.lineLabelChartGroup.Text = "Chart Group";
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelChartGroup, 0, 5);
		//
		// numericUpDownGapWidth
		//
		this.numericUpDownGapWidth.Maximum = new decimal(new int[] { 500, 0, 0, 0 });
		this.numericUpDownGapWidth.Name = "numericUpDownGapWidth";
		this.numericUpDownGapWidth.Size = new Size(60, 20);
		this.AddRow(this.labelGapWidth, this.numericUpDownGapWidth, "&Gap width:", 6);
		//
		// numericUpDownOverlap
		//
		this.numericUpDownOverlap.Maximum = new decimal(new int[] { 100, 0, 0, 0 });
		this.numericUpDownOverlap.Minimum = new decimal(new int[] { 100, 0, 0, -2147483648 });
		this.numericUpDownOverlap.Name = "numericUpDownOverlap";
		this.numericUpDownOverlap.Size = new Size(60, 20);
		this.AddRow(this.labelOverlap, this.numericUpDownOverlap, "&Overlap:", 7);
		//
		// numericUpDownFirstSliceAngle
		//
		this.numericUpDownFirstSliceAngle.Maximum = new decimal(new int[] { 360, 0, 0, 0 });
		this.numericUpDownFirstSliceAngle.Name = "numericUpDownFirstSliceAngle";
		this.numericUpDownFirstSliceAngle.Size = new Size(60, 20);
		this.AddRow(this.labelFirstSliceAngle, this.numericUpDownFirstSliceAngle, "&Angle of first slice:", 8);
		//
		// numericUpDownHoleSize
		//
		this.numericUpDownHoleSize.Maximum = new decimal(new int[] { 90, 0, 0, 0 });
		this.numericUpDownHoleSize.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
		this.numericUpDownHoleSize.Name = "numericUpDownHoleSize";
		this.numericUpDownHoleSize.Size = new Size(60, 20);
		this.numericUpDownHoleSize.Value = new decimal(new int[] { 10, 0, 0, 0 });
		this.AddRow(this.labelHoleSize, this.numericUpDownHoleSize, "Doughnut &hole size:", 9);
		//
		// numericUpDownBubbleScale
		//
		this.numericUpDownBubbleScale.Maximum = new decimal(new int[] { 300, 0, 0, 0 });
		this.numericUpDownBubbleScale.Name = "numericUpDownBubbleScale";
		this.numericUpDownBubbleScale.Size = new Size(60, 20);
		this.AddRow(this.labelBubbleScale, this.numericUpDownBubbleScale, "&Bubble scale:", 10);
		//
		// check boxes of the chart group
		//
		this.checkBoxVaryColors.Text = "&Vary colors by point";
		this.checkBoxVaryColors.Name = "checkBoxVaryColors";
		this.checkBoxDropLines.Text = "&Drop lines";
		this.checkBoxDropLines.Name = "checkBoxDropLines";
		this.checkBoxHiLoLines.Text = "High-&low lines";
		this.checkBoxHiLoLines.Name = "checkBoxHiLoLines";
		this.checkBoxUpDownBars.Text = "&Up/down bars";
		this.checkBoxUpDownBars.Name = "checkBoxUpDownBars";
		this.checkBoxRadarAxisLabels.Text = "&Radar axis labels";
		this.checkBoxRadarAxisLabels.Name = "checkBoxRadarAxisLabels";
		this.checkBoxShowNegativeBubbles.Text = "Show &negative bubbles";
		this.checkBoxShowNegativeBubbles.Name = "checkBoxShowNegativeBubbles";
		CheckBox[] checkBoxes = new CheckBox[] { this.checkBoxVaryColors, this.checkBoxDropLines, this.checkBoxHiLoLines, this.checkBoxUpDownBars, this.checkBoxRadarAxisLabels, this.checkBoxShowNegativeBubbles };
		for (int i = 0; i < checkBoxes.Length; i++)
		{
			this.tableLayoutPanelMain.SetColumnSpan(checkBoxes[i], 2);
			checkBoxes[i].AutoSize = true;
			checkBoxes[i].UseVisualStyleBackColor = true;
			checkBoxes[i].CheckedChanged += new EventHandler(this.Control_Changed);
			this.tableLayoutPanelMain.Controls.Add(checkBoxes[i], 0, 11 + i);
		}
		//
		// ChartSeriesPanel
		//
		this.AutoScaleDimensions = new SizeF(6F, 13F);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.Controls.Add(this.tableLayoutPanelMain);
		this.Name = "PanelChartSeries";
		this.Size = new Size(480, 480);
		this.tableLayoutPanelAxis.ResumeLayout(false);
		this.tableLayoutPanelAxis.PerformLayout();
		this.tableLayoutPanelMain.ResumeLayout(false);
		this.tableLayoutPanelMain.PerformLayout();
		this.ResumeLayout(false);
	}

	/// <summary>
	/// Stays null until SetSeries. While it is null, UpdateEnabled disables the panel and Apply
	/// leaves the controls alone.
	/// </summary>
	private ISeries series;
	private NumericInput explosionInput;
	private NumericInput gapWidthInput;
	private NumericInput overlapInput;
	private NumericInput firstSliceAngleInput;
	private NumericInput holeSizeInput;
	private NumericInput bubbleScaleInput;

	private IContainer components = null;
	private TableLayoutPanel tableLayoutPanelMain;
	private TableLayoutPanel tableLayoutPanelAxis;
	private LineLabel lineLabelAxis;
	private RadioButton radioButtonPrimaryAxis;
	private RadioButton radioButtonSecondaryAxis;
	private LineLabel lineLabelSeries;
	private CheckBox checkBoxSmooth;
	private Label labelExplosion;
	private NumericUpDown numericUpDownExplosion;
	private LineLabel lineLabelChartGroup;
	private Label labelGapWidth;
	private NumericUpDown numericUpDownGapWidth;
	private Label labelOverlap;
	private NumericUpDown numericUpDownOverlap;
	private Label labelFirstSliceAngle;
	private NumericUpDown numericUpDownFirstSliceAngle;
	private Label labelHoleSize;
	private NumericUpDown numericUpDownHoleSize;
	private Label labelBubbleScale;
	private NumericUpDown numericUpDownBubbleScale;
	private CheckBox checkBoxVaryColors;
	private CheckBox checkBoxDropLines;
	private CheckBox checkBoxHiLoLines;
	private CheckBox checkBoxUpDownBars;
	private CheckBox checkBoxRadarAxisLabels;
	private CheckBox checkBoxShowNegativeBubbles;
}
