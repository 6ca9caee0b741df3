/*
 * Shows and edits a chart's data source and its data options. Apply copies the active chart's
 * blank-cell mode and visible-only flag into the controls, or defaults when no chart is active.
 * OnAction turns each control change into one chart command: the range text and plot-by radios
 * build a data-source command, and the blank-cell radios and checkbox build a data-options
 * command. Validate and EvaluateRange share one step that turns the typed range text into a range
 * on the chart's sheet.
 */
using SpreadsheetGear.Charts;
using System;
using System.ComponentModel;
using System.Windows.Forms;

internal class ChartDataOptionsPanel : OptionsPanelBase {
	private TextBoxBinding textBoxBinding;
	private IContainer components;
	private TableLayoutPanel tableLayoutPanelMain;
	private LineLabel lineLabelDataSource;
	private TableLayoutPanel tableLayoutPanelDataSource;
	private Label labelFormula;
	private TextBox textBoxFormula;
	private Label labelPlotBy;
	private TableLayoutPanel tableLayoutPanelPlotBy;
	private RadioButton radioButtonPlotByRows;
	private RadioButton radioButtonPlotByColumns;
	private LineLabel lineLabelDataOptions;
	private TableLayoutPanel tableLayoutPanelDataOptions;
	private RadioButton radioButtonDispBlanksInterpolated;
	private Label labelDisplayBlanksAs;
	private CheckBox checkBoxPlotVisibleOnly;
	private RadioButton radioButtonDispBlanksNotPlotted;
	private RadioButton radioButtonDispBlanksZero;

	public ChartDataOptionsPanel()
		: this(null)
	{
	}

	internal ChartDataOptionsPanel(WorkbookSetContext context)
		: base(context)
	{
		this.InitializeComponent();
		this.textBoxBinding = this.CreateValidator(this.textBoxFormula, true);
		this.textBoxBinding.SetCancelOnInvalid(true);
	}

	internal override void UpdateEnabled()
	{
		// The whole panel is disabled when the active chart sheet cannot be edited.
		base.Enabled = this.GetActiveValidator().CanEditChartSheet;
	}

	internal override void Apply()
	{
		DisplayBlanksAs displayBlanksAs;
		bool plotVisibleOnly;
		bool flag;
		// With no active chart, the controls fall back to Zero and unchecked, and the range text
		// is cleared.
		if (this.HasChart())
		{
			displayBlanksAs = this.GetChart().DisplayBlanksAs;
			plotVisibleOnly = this.GetChart().PlotVisibleOnly;
			flag = false;
		}
		else
		{
			displayBlanksAs = DisplayBlanksAs.Zero;
			plotVisibleOnly = false;
			flag = true;
		}
		switch (displayBlanksAs)
		{
			case DisplayBlanksAs.Zero:
				this.radioButtonDispBlanksZero.Checked = true;
				break;
			case DisplayBlanksAs.NotPlotted:
				this.radioButtonDispBlanksNotPlotted.Checked = true;
				break;
			case DisplayBlanksAs.Interpolated:
				this.radioButtonDispBlanksInterpolated.Checked = true;
				break;
		}
		this.checkBoxPlotVisibleOnly.Checked = plotVisibleOnly;
		if (flag)
			this.textBoxFormula.Text = "";
		this.textBoxBinding.ClearError();
	}

	internal override void OnAction(object sender)
	{
		if (sender == this.textBoxFormula || sender == this.radioButtonPlotByRows || sender == this.radioButtonPlotByColumns)
		{
			// A plot-by change reuses the typed range, so the text is validated first; a change
			// from the text box itself skips this extra call.
			if (sender != this.textBoxFormula)
				this.textBoxBinding.ValidateInput();
			if (this.textBoxBinding.IsValid())
			{
				string formula = this.textBoxFormula.Text;
				SpreadsheetGear.IRange dataRange = this.EvaluateRange(formula);
				// Columns is the default; only a checked Rows radio switches it.
				RowCol plotSeriesBy = RowCol.Columns;
				if (this.radioButtonPlotByRows.Checked)
					plotSeriesBy = RowCol.Rows;
				ChartCommand.ChartDataSourceCommand command = new ChartCommand.ChartDataSourceCommand(this.GetChart(), dataRange, plotSeriesBy);
				this.ExecuteCommand(command);
			}
		}
		else if (sender == this.radioButtonDispBlanksInterpolated || sender == this.radioButtonDispBlanksNotPlotted || sender == this.radioButtonDispBlanksZero || sender == this.checkBoxPlotVisibleOnly)
		{
			DisplayBlanksAs displayBlanksAs;
			if (this.radioButtonDispBlanksInterpolated.Checked)
			{
				displayBlanksAs = DisplayBlanksAs.Interpolated;
			}
			else if (this.radioButtonDispBlanksNotPlotted.Checked)
			{
				displayBlanksAs = DisplayBlanksAs.NotPlotted;
			}
			else
			{
				// Zero is the fallback when neither of the other blank-cell radios is checked.
				displayBlanksAs = DisplayBlanksAs.Zero;
			}
			bool plotVisibleOnly = this.checkBoxPlotVisibleOnly.Checked;
			ChartCommand.ChartDataOptionsCommand optionsCommand = new ChartCommand.ChartDataOptionsCommand(this.GetChart(), displayBlanksAs, plotVisibleOnly);
			this.ExecuteCommand(optionsCommand);
		}
	}

	internal override bool Validate(object sender)
	{
		bool result = true;
		try
		{
			// A sender that is not a TextBox makes textBox null, so reading Text throws and the
			// catch returns false.
			TextBox textBox = sender as TextBox;
			string text = textBox.Text;
			// Text boxes other than the formula box, or a missing chart, leave the result true.
			// Empty text fails, and text that does not evaluate to a range fails.
			if (textBox == this.textBoxFormula && this.HasChart() && (result = (textBoxFormula.TextLength > 0)))
			{
				result = (this.EvaluateRange(text) != null);
			}
		}
		catch (Exception)
		{
			result = false;
		}
		return result;
	}

	internal override string GetTitle()
	{
		return "Select or enter chart data options";
	}

	private bool HasChart()
	{
		return this.GetActiveValidator().HasActiveChart;
	}

	private IChart GetChart()
	{
		return this.GetActiveValidator().ActiveChart;
	}

	private SpreadsheetGear.IRange EvaluateRange(string formula)
	{
		// Strips only one leading "=", so "=A1:B5" is evaluated as "A1:B5" on the chart's sheet.
		if (formula.StartsWith("="))
		{
			formula = formula.Remove(0, 1);
		}
		return this.GetChart().Sheet.EvaluateRange(formula);
	}

	private void checkBoxPlotVisibleOnly_CheckedChanged(object sender, EventArgs e)
	{
		this.HandleAction(sender);
	}

	private void radioButtonPlotByColumns_CheckedChanged(object sender, EventArgs e)
	{
		// Every radio button uses this handler. A switch within a group raises CheckedChanged on
		// both buttons, so acting only on the newly checked one gives a single action.
		if (((RadioButton)sender).Checked)
		{
			this.HandleAction(sender);
		}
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
		this.tableLayoutPanelMain = new TableLayoutPanel();
		this.tableLayoutPanelDataOptions = new TableLayoutPanel();
		this.radioButtonDispBlanksInterpolated = new RadioButton();
		this.labelDisplayBlanksAs = new Label();
		this.checkBoxPlotVisibleOnly = new CheckBox();
		this.radioButtonDispBlanksNotPlotted = new RadioButton();
		this.radioButtonDispBlanksZero = new RadioButton();
		this.lineLabelDataOptions = new LineLabel();
		this.lineLabelDataSource = new LineLabel();
		this.tableLayoutPanelDataSource = new TableLayoutPanel();
		this.tableLayoutPanelPlotBy = new TableLayoutPanel();
		this.radioButtonPlotByRows = new RadioButton();
		this.radioButtonPlotByColumns = new RadioButton();
		this.labelFormula = new Label();
		this.textBoxFormula = new TextBox();
		this.labelPlotBy = new Label();
		this.tableLayoutPanelMain.SuspendLayout();
		this.tableLayoutPanelDataOptions.SuspendLayout();
		this.tableLayoutPanelDataSource.SuspendLayout();
		this.tableLayoutPanelPlotBy.SuspendLayout();
		base.SuspendLayout();
		this.tableLayoutPanelMain.ColumnCount = 1;
		this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelDataOptions, 0, 4);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelDataOptions, 0, 3);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelDataSource, 0, 0);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelDataSource, 0, 1);
		this.tableLayoutPanelMain.Dock = DockStyle.Fill;
		this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
		this.tableLayoutPanelMain.Margin = new Padding(0);
		this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
		this.tableLayoutPanelMain.Padding = new Padding(8, 5, 8, 8);
		this.tableLayoutPanelMain.RowCount = 5;
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 10f));
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.Size = new System.Drawing.Size(480, 480);
		this.tableLayoutPanelMain.TabIndex = 0;
		this.tableLayoutPanelDataOptions.AutoSize = true;
		this.tableLayoutPanelDataOptions.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelDataOptions.ColumnCount = 2;
		this.tableLayoutPanelDataOptions.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelDataOptions.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelDataOptions.Controls.Add(this.radioButtonDispBlanksInterpolated, 1, 2);
		this.tableLayoutPanelDataOptions.Controls.Add(this.labelDisplayBlanksAs, 0, 0);
		this.tableLayoutPanelDataOptions.Controls.Add(this.checkBoxPlotVisibleOnly, 0, 4);
		this.tableLayoutPanelDataOptions.Controls.Add(this.radioButtonDispBlanksNotPlotted, 1, 1);
		this.tableLayoutPanelDataOptions.Controls.Add(this.radioButtonDispBlanksZero, 1, 0);
		this.tableLayoutPanelDataOptions.Location = new System.Drawing.Point(11, 121);
		this.tableLayoutPanelDataOptions.Name = "tableLayoutPanelDataOptions";
		this.tableLayoutPanelDataOptions.RowCount = 5;
		this.tableLayoutPanelDataOptions.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelDataOptions.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelDataOptions.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelDataOptions.RowStyles.Add(new RowStyle(SizeType.Absolute, 10f));
		this.tableLayoutPanelDataOptions.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelDataOptions.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
		this.tableLayoutPanelDataOptions.Size = new System.Drawing.Size(242, 102);
		this.tableLayoutPanelDataOptions.TabIndex = 3;
		this.radioButtonDispBlanksInterpolated.AutoSize = true;
		this.radioButtonDispBlanksInterpolated.Location = new System.Drawing.Point(158, 49);
		this.radioButtonDispBlanksInterpolated.Name = "radioButtonDispBlanksInterpolated";
		this.radioButtonDispBlanksInterpolated.Size = new System.Drawing.Size(81, 17);
		this.radioButtonDispBlanksInterpolated.TabIndex = 3;
		this.radioButtonDispBlanksInterpolated.TabStop = true;
		this.radioButtonDispBlanksInterpolated.Text = "&Interpolated";
		this.radioButtonDispBlanksInterpolated.UseVisualStyleBackColor = true;
		this.radioButtonDispBlanksInterpolated.CheckedChanged += radioButtonPlotByColumns_CheckedChanged;
		this.labelDisplayBlanksAs.Anchor = AnchorStyles.Left;
		this.labelDisplayBlanksAs.AutoSize = true;
		this.labelDisplayBlanksAs.Location = new System.Drawing.Point(3, 5);
		this.labelDisplayBlanksAs.Name = "labelDisplayBlanksAs";
		this.labelDisplayBlanksAs.Size = new System.Drawing.Size(149, 13);
		this.labelDisplayBlanksAs.TabIndex = 0;
		this.labelDisplayBlanksAs.Text = "Plot empty worksheet cells as:";
		this.checkBoxPlotVisibleOnly.AutoSize = true;
		this.tableLayoutPanelDataOptions.SetColumnSpan(this.checkBoxPlotVisibleOnly, 2);
		this.checkBoxPlotVisibleOnly.Location = new System.Drawing.Point(3, 82);
		this.checkBoxPlotVisibleOnly.Name = "checkBoxPlotVisibleOnly";
		this.checkBoxPlotVisibleOnly.Size = new System.Drawing.Size(174, 17);
		this.checkBoxPlotVisibleOnly.TabIndex = 4;
		this.checkBoxPlotVisibleOnly.Text = "Plot &visible worksheet cells only";
		this.checkBoxPlotVisibleOnly.UseVisualStyleBackColor = true;
		this.checkBoxPlotVisibleOnly.CheckedChanged += checkBoxPlotVisibleOnly_CheckedChanged;
		this.radioButtonDispBlanksNotPlotted.AutoSize = true;
		this.radioButtonDispBlanksNotPlotted.Location = new System.Drawing.Point(158, 26);
		this.radioButtonDispBlanksNotPlotted.Name = "radioButtonDispBlanksNotPlotted";
		this.radioButtonDispBlanksNotPlotted.Size = new System.Drawing.Size(77, 17);
		this.radioButtonDispBlanksNotPlotted.TabIndex = 2;
		this.radioButtonDispBlanksNotPlotted.TabStop = true;
		this.radioButtonDispBlanksNotPlotted.Text = "&Not plotted";
		this.radioButtonDispBlanksNotPlotted.UseVisualStyleBackColor = true;
		this.radioButtonDispBlanksNotPlotted.CheckedChanged += radioButtonPlotByColumns_CheckedChanged;
		this.radioButtonDispBlanksZero.AutoSize = true;
		this.radioButtonDispBlanksZero.Location = new System.Drawing.Point(158, 3);
		this.radioButtonDispBlanksZero.Name = "radioButtonDispBlanksZero";
		this.radioButtonDispBlanksZero.Size = new System.Drawing.Size(47, 17);
		this.radioButtonDispBlanksZero.TabIndex = 1;
		this.radioButtonDispBlanksZero.TabStop = true;
		this.radioButtonDispBlanksZero.Text = "&Zero";
		this.radioButtonDispBlanksZero.UseVisualStyleBackColor = true;
		this.radioButtonDispBlanksZero.CheckedChanged += radioButtonPlotByColumns_CheckedChanged;
		this.lineLabelDataOptions.Dock = DockStyle.Top;
		this.lineLabelDataOptions.Location = new System.Drawing.Point(11, 100);
		this.lineLabelDataOptions.Name = "lineLabelDataOptions";
		this.lineLabelDataOptions.Size = new System.Drawing.Size(458, 15);
		this.lineLabelDataOptions.TabIndex = 2;
		this.lineLabelDataOptions.TabStop = false;
		this.lineLabelDataOptions.Text = "Data options";
		this.lineLabelDataSource.Dock = DockStyle.Top;
		this.lineLabelDataSource.Location = new System.Drawing.Point(11, 8);
		this.lineLabelDataSource.Name = "lineLabelDataSource";
		this.lineLabelDataSource.Size = new System.Drawing.Size(458, 15);
		this.lineLabelDataSource.TabIndex = 0;
		this.lineLabelDataSource.TabStop = false;
		this.lineLabelDataSource.Text = "Chart data";
		this.tableLayoutPanelDataSource.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		this.tableLayoutPanelDataSource.AutoSize = true;
		this.tableLayoutPanelDataSource.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelDataSource.ColumnCount = 3;
		this.tableLayoutPanelDataSource.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelDataSource.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
		this.tableLayoutPanelDataSource.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 15f));
		this.tableLayoutPanelDataSource.Controls.Add(this.tableLayoutPanelPlotBy, 1, 1);
		this.tableLayoutPanelDataSource.Controls.Add(this.labelFormula, 0, 0);
		this.tableLayoutPanelDataSource.Controls.Add(this.textBoxFormula, 1, 0);
		this.tableLayoutPanelDataSource.Controls.Add(this.labelPlotBy, 0, 1);
		this.tableLayoutPanelDataSource.Location = new System.Drawing.Point(11, 29);
		this.tableLayoutPanelDataSource.Name = "tableLayoutPanelDataSource";
		this.tableLayoutPanelDataSource.RowCount = 2;
		this.tableLayoutPanelDataSource.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelDataSource.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelDataSource.Size = new System.Drawing.Size(458, 55);
		this.tableLayoutPanelDataSource.TabIndex = 1;
		this.tableLayoutPanelPlotBy.AutoSize = true;
		this.tableLayoutPanelPlotBy.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelPlotBy.ColumnCount = 2;
		this.tableLayoutPanelPlotBy.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelPlotBy.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelPlotBy.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20f));
		this.tableLayoutPanelPlotBy.Controls.Add(this.radioButtonPlotByRows, 0, 0);
		this.tableLayoutPanelPlotBy.Controls.Add(this.radioButtonPlotByColumns, 1, 0);
		this.tableLayoutPanelPlotBy.Location = new System.Drawing.Point(95, 29);
		this.tableLayoutPanelPlotBy.Name = "tableLayoutPanelPlotBy";
		this.tableLayoutPanelPlotBy.RowCount = 1;
		this.tableLayoutPanelPlotBy.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelPlotBy.Size = new System.Drawing.Size(129, 23);
		this.tableLayoutPanelPlotBy.TabIndex = 3;
		this.radioButtonPlotByRows.AutoSize = true;
		this.radioButtonPlotByRows.Location = new System.Drawing.Point(3, 3);
		this.radioButtonPlotByRows.Name = "radioButtonPlotByRows";
		this.radioButtonPlotByRows.Size = new System.Drawing.Size(52, 17);
		this.radioButtonPlotByRows.TabIndex = 0;
		this.radioButtonPlotByRows.Text = "&Rows";
		this.radioButtonPlotByRows.UseVisualStyleBackColor = true;
		this.radioButtonPlotByRows.CheckedChanged += radioButtonPlotByColumns_CheckedChanged;
		this.radioButtonPlotByColumns.AutoSize = true;
		this.radioButtonPlotByColumns.Checked = true;
		this.radioButtonPlotByColumns.Location = new System.Drawing.Point(61, 3);
		this.radioButtonPlotByColumns.Name = "radioButtonPlotByColumns";
		this.radioButtonPlotByColumns.Size = new System.Drawing.Size(65, 17);
		this.radioButtonPlotByColumns.TabIndex = 1;
		this.radioButtonPlotByColumns.TabStop = true;
		this.radioButtonPlotByColumns.Text = "&Columns";
		this.radioButtonPlotByColumns.UseVisualStyleBackColor = true;
		this.radioButtonPlotByColumns.CheckedChanged += radioButtonPlotByColumns_CheckedChanged;
		this.labelFormula.Anchor = AnchorStyles.Left;
		this.labelFormula.AutoSize = true;
		this.labelFormula.Location = new System.Drawing.Point(3, 6);
		this.labelFormula.Name = "labelFormula";
		this.labelFormula.Size = new System.Drawing.Size(86, 13);
		this.labelFormula.TabIndex = 0;
		this.labelFormula.Text = "&New data range:";
		this.textBoxFormula.Dock = DockStyle.Fill;
		this.textBoxFormula.Location = new System.Drawing.Point(95, 3);
		this.textBoxFormula.Name = "textBoxFormula";
		this.textBoxFormula.Size = new System.Drawing.Size(345, 20);
		this.textBoxFormula.TabIndex = 1;
		this.labelPlotBy.Anchor = AnchorStyles.Left;
		this.labelPlotBy.AutoSize = true;
		this.labelPlotBy.Location = new System.Drawing.Point(3, 34);
		this.labelPlotBy.Name = "labelPlotBy";
		this.labelPlotBy.Size = new System.Drawing.Size(72, 13);
		this.labelPlotBy.TabIndex = 2;
		this.labelPlotBy.Text = "&Plot series by:";
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.Controls.Add(this.tableLayoutPanelMain);
		base.Name = "PanelChartData";
		base.Size = new System.Drawing.Size(480, 480);
		this.tableLayoutPanelMain.ResumeLayout(false);
		this.tableLayoutPanelMain.PerformLayout();
		this.tableLayoutPanelDataOptions.ResumeLayout(false);
		this.tableLayoutPanelDataOptions.PerformLayout();
		this.tableLayoutPanelDataSource.ResumeLayout(false);
		this.tableLayoutPanelDataSource.PerformLayout();
		this.tableLayoutPanelPlotBy.ResumeLayout(false);
		this.tableLayoutPanelPlotBy.PerformLayout();
		base.ResumeLayout(false);
	}
}
