/*
 * Edits one chart series' name, X values, Y values and bubble sizes as formula text in four boxes.
 * SetSeries stores the series and calls RunGuarded. Apply fills the boxes from the series, clears
 * their errors and reorders the rows for the chart type. Validate turns the text of the box being
 * checked into a SeriesDataCommand and runs it, returning ExecuteCommand's result, or false on any
 * exception.
 */
using System;

internal class ChartSeriesDataPanel : OptionsPanelBase
{
	private SpreadsheetGear.Charts.ISeries series;

	private TextBoxBinding nameBinding;

	private TextBoxBinding xValuesBinding;

	private TextBoxBinding yValuesBinding;

	private TextBoxBinding bubbleSizesBinding;

	/// <summary>
	/// Holds the last layout UpdateLayout built. It starts as First, which UpdateLayout never
	/// picks, so the first Apply always arranges the rows.
	/// </summary>
	private Ordering currentOrdering;

	private System.ComponentModel.IContainer components;

	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;

	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelSeriesName;

	private LineLabel lineLabelSeriesData;

	private System.Windows.Forms.TextBox textBoxSeriesName;

	private System.Windows.Forms.Label labelSeriesName;

	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelSeriesXValues;

	private System.Windows.Forms.TextBox textBoxSeriesXValues;

	private System.Windows.Forms.Label labelSeriesXValues;

	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelSeriesBubbleSizes;

	private System.Windows.Forms.TextBox textBoxSeriesBubbleSizes;

	private System.Windows.Forms.Label labelSeriesBubbleSizes;

	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelSeriesYValues;

	private System.Windows.Forms.TextBox textBoxSeriesYValues;

	private System.Windows.Forms.Label labelSeriesYValues;

	public ChartSeriesDataPanel()
		: this(null)
	{
	}

	internal ChartSeriesDataPanel(WorkbookSetContext propertyEditorHost)
		: base(propertyEditorHost)
	{
		InitializeComponent();
		this.nameBinding = CreateValidatorPair(this.textBoxSeriesName, this.labelSeriesName, true);
		this.xValuesBinding = CreateValidatorPair(this.textBoxSeriesXValues, this.labelSeriesXValues, true);
		this.yValuesBinding = CreateValidatorPair(this.textBoxSeriesYValues, this.labelSeriesYValues, true);
		this.bubbleSizesBinding = CreateValidatorPair(this.textBoxSeriesBubbleSizes, this.labelSeriesBubbleSizes, true);
		this.nameBinding.SetCancelOnInvalid(true);
		this.xValuesBinding.SetCancelOnInvalid(true);
		this.yValuesBinding.SetCancelOnInvalid(true);
		this.bubbleSizesBinding.SetCancelOnInvalid(true);
		// A field whose text fails validation keeps the focus.
		this.currentOrdering = Ordering.First;
	}

	internal override void UpdateEnabled()
	{
		// The whole panel is disabled when the active validator forbids chart-sheet edits.
		this.Enabled = GetActiveValidator().CanEditChartSheet;
	}

	internal void SetSeries(SpreadsheetGear.Charts.ISeries newSeries)
	{
		this.series = newSeries;
		base.RunGuarded();
	}

	internal override void Apply()
	{
		// Formulas come from the series cast to ChartRecords; a series of another type throws
		// InvalidCastException here.
		this.textBoxSeriesName.Text = GetSeriesRecords().GetNameFormula();
		this.textBoxSeriesXValues.Text = GetSeriesRecords().GetCategoriesFormula();
		this.textBoxSeriesYValues.Text = GetSeriesRecords().GetValuesFormula();
		this.textBoxSeriesBubbleSizes.Text = GetSeriesRecords().GetBubbleSizesFormula();
		this.nameBinding.ClearError();
		this.xValuesBinding.ClearError();
		this.yValuesBinding.ClearError();
		this.bubbleSizesBinding.ClearError();
		UpdateLayout();
	}

	internal override void OnAction(object control)
	{
	}

	internal override bool Validate(object control)
	{
		bool result = true;
		try
		{
			// A control that is not a TextBox leaves textBox null; the NullReferenceException is
			// caught below and gives false.
			System.Windows.Forms.TextBox textBox = control as System.Windows.Forms.TextBox;
			string text = textBox.Text;
			ChartCommand.SeriesDataCommand command = new ChartCommand.SeriesDataCommand(GetChart(), GetSeries());
			// Only the setter for the matching box is called; any other TextBox runs the command
			// with nothing set.
			if (textBox == this.textBoxSeriesName)
			{
				command.SetName(text);
			}
			else if (control == this.textBoxSeriesXValues)
			{
				command.SetCategories(text);
			}
			else if (control == this.textBoxSeriesYValues)
			{
				command.SetValues(text);
			}
			else if (control == this.textBoxSeriesBubbleSizes)
			{
				command.SetBubbleSizes(text);
			}
			// Any exception from building or running the command is caught and turned into false.
			command.DisplayException = false;
			result = ExecuteCommand(command);
		}
		catch (Exception)
		{
			result = false;
		}
		return result;
	}

	internal override string GetTitle()
	{
		return "Select or enter series data options";
	}

	private SpreadsheetGear.Charts.IChart GetChart()
	{
		return GetChartContext().Chart;
	}

	private ChartContext GetChartContext()
	{
		return GetSeriesRecords().GetSeriesGroup();
	}

	private SpreadsheetGear.Charts.ISeries GetSeries()
	{
		return this.series;
	}

	private ChartRecords GetSeriesRecords()
	{
		return (ChartRecords)GetSeries();
	}

	/// <summary>
	/// A bubble series on a bubble chart gives Last, any other bubble series gives Third, and
	/// anything else gives Second. Third and Last put X in row 1 and Y in row 2 with X/Y labels;
	/// Second swaps the rows and uses category and value labels. Only Last shows bubble sizes.
	/// </summary>
	private void UpdateLayout()
	{
		ChartContext chartContext = GetChartContext();
		Ordering ordering;
		if (chartContext.IsBubbleSeries())
		{
			if (chartContext.IsBubble())
			{
				ordering = Ordering.Last;
			}
			else
			{
				ordering = Ordering.Third;
			}
		}
		else
		{
			ordering = Ordering.Second;
		}
		if (this.currentOrdering == ordering)
		{
			return;
		}
		this.tableLayoutPanelMain.SuspendLayout();
		bool flag = false;
		bool visible = false;
		switch (ordering)
		{
		case Ordering.Third:
			flag = true;
			break;
		case Ordering.Last:
			flag = true;
			visible = true;
			break;
		case Ordering.Second:
			break;
		}
		int row;
		int row2;
		if (flag)
		{
			row = 1;
			row2 = 2;
			this.labelSeriesXValues.Text = "&X values:";
			this.labelSeriesYValues.Text = "&Y values:";
		}
		else
		{
			row = 2;
			row2 = 1;
			this.labelSeriesXValues.Text = "&Category axis labels";
			this.labelSeriesYValues.Text = "&Values";
		}
		this.tableLayoutPanelMain.Controls.Remove(this.tableLayoutPanelSeriesXValues);
		this.tableLayoutPanelMain.Controls.Remove(this.tableLayoutPanelSeriesYValues);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelSeriesXValues, 0, row);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelSeriesYValues, 0, row2);
		// Tab order follows the row, so under Second the Y box comes before the X box.
		this.tableLayoutPanelSeriesXValues.TabIndex = row;
		this.tableLayoutPanelSeriesYValues.TabIndex = row2;
		this.tableLayoutPanelSeriesBubbleSizes.Visible = visible;
		this.tableLayoutPanelMain.ResumeLayout();
		// Stored only after the rebuild, so the early return above skips work while the order is
		// unchanged.
		this.currentOrdering = ordering;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Starts in the bubble layout: name in row 0, X values in row 1, Y values in row 2, bubble
	/// sizes in row 3. UpdateLayout later moves or hides these.
	/// </summary>
	private void InitializeComponent()
	{
		this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
		this.tableLayoutPanelSeriesXValues = new System.Windows.Forms.TableLayoutPanel();
		this.textBoxSeriesXValues = new System.Windows.Forms.TextBox();
		this.labelSeriesXValues = new System.Windows.Forms.Label();
		this.tableLayoutPanelSeriesName = new System.Windows.Forms.TableLayoutPanel();
		this.lineLabelSeriesData = new LineLabel();
		this.textBoxSeriesName = new System.Windows.Forms.TextBox();
		this.labelSeriesName = new System.Windows.Forms.Label();
		this.tableLayoutPanelSeriesYValues = new System.Windows.Forms.TableLayoutPanel();
		this.textBoxSeriesYValues = new System.Windows.Forms.TextBox();
		this.labelSeriesYValues = new System.Windows.Forms.Label();
		this.tableLayoutPanelSeriesBubbleSizes = new System.Windows.Forms.TableLayoutPanel();
		this.textBoxSeriesBubbleSizes = new System.Windows.Forms.TextBox();
		this.labelSeriesBubbleSizes = new System.Windows.Forms.Label();
		this.tableLayoutPanelMain.SuspendLayout();
		this.tableLayoutPanelSeriesXValues.SuspendLayout();
		this.tableLayoutPanelSeriesName.SuspendLayout();
		this.tableLayoutPanelSeriesYValues.SuspendLayout();
		this.tableLayoutPanelSeriesBubbleSizes.SuspendLayout();
		base.SuspendLayout();
		this.tableLayoutPanelMain.ColumnCount = 1;
		this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelSeriesBubbleSizes, 0, 3);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelSeriesYValues, 0, 2);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelSeriesXValues, 0, 1);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelSeriesName, 0, 0);
		this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
		this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
		this.tableLayoutPanelMain.Margin = new System.Windows.Forms.Padding(0);
		this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
		this.tableLayoutPanelMain.Padding = new System.Windows.Forms.Padding(8, 5, 8, 8);
		this.tableLayoutPanelMain.RowCount = 4;
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.Size = new System.Drawing.Size(480, 480);
		this.tableLayoutPanelMain.TabIndex = 0;
		this.tableLayoutPanelSeriesXValues.AutoSize = true;
		this.tableLayoutPanelSeriesXValues.ColumnCount = 1;
		this.tableLayoutPanelSeriesXValues.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
		this.tableLayoutPanelSeriesXValues.Controls.Add(this.textBoxSeriesXValues, 0, 1);
		this.tableLayoutPanelSeriesXValues.Controls.Add(this.labelSeriesXValues, 0, 0);
		this.tableLayoutPanelSeriesXValues.Dock = System.Windows.Forms.DockStyle.Fill;
		this.tableLayoutPanelSeriesXValues.Location = new System.Drawing.Point(8, 83);
		this.tableLayoutPanelSeriesXValues.Margin = new System.Windows.Forms.Padding(0);
		this.tableLayoutPanelSeriesXValues.Name = "tableLayoutPanelSeriesXValues";
		this.tableLayoutPanelSeriesXValues.RowCount = 3;
		this.tableLayoutPanelSeriesXValues.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelSeriesXValues.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelSeriesXValues.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10f));
		this.tableLayoutPanelSeriesXValues.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20f));
		this.tableLayoutPanelSeriesXValues.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20f));
		this.tableLayoutPanelSeriesXValues.Size = new System.Drawing.Size(464, 49);
		this.tableLayoutPanelSeriesXValues.TabIndex = 1;
		this.textBoxSeriesXValues.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
		this.textBoxSeriesXValues.Location = new System.Drawing.Point(3, 16);
		this.textBoxSeriesXValues.Name = "textBoxSeriesXValues";
		this.textBoxSeriesXValues.Size = new System.Drawing.Size(458, 20);
		this.textBoxSeriesXValues.TabIndex = 1;
		this.labelSeriesXValues.AutoSize = true;
		this.labelSeriesXValues.Location = new System.Drawing.Point(3, 0);
		this.labelSeriesXValues.Name = "labelSeriesXValues";
		this.labelSeriesXValues.Size = new System.Drawing.Size(51, 13);
		this.labelSeriesXValues.TabIndex = 0;
		this.labelSeriesXValues.Text = "&X values:";
		this.tableLayoutPanelSeriesName.AutoSize = true;
		this.tableLayoutPanelSeriesName.ColumnCount = 1;
		this.tableLayoutPanelSeriesName.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
		this.tableLayoutPanelSeriesName.Controls.Add(this.lineLabelSeriesData, 0, 0);
		this.tableLayoutPanelSeriesName.Controls.Add(this.textBoxSeriesName, 0, 3);
		this.tableLayoutPanelSeriesName.Controls.Add(this.labelSeriesName, 0, 2);
		this.tableLayoutPanelSeriesName.Dock = System.Windows.Forms.DockStyle.Fill;
		this.tableLayoutPanelSeriesName.Location = new System.Drawing.Point(8, 5);
		this.tableLayoutPanelSeriesName.Margin = new System.Windows.Forms.Padding(0);
		this.tableLayoutPanelSeriesName.Name = "tableLayoutPanelSeriesName";
		this.tableLayoutPanelSeriesName.RowCount = 5;
		this.tableLayoutPanelSeriesName.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelSeriesName.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 8f));
		this.tableLayoutPanelSeriesName.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelSeriesName.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelSeriesName.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10f));
		this.tableLayoutPanelSeriesName.Size = new System.Drawing.Size(464, 78);
		this.tableLayoutPanelSeriesName.TabIndex = 0;
		this.lineLabelSeriesData.Dock = System.Windows.Forms.DockStyle.Top;
		this.lineLabelSeriesData.Location = new System.Drawing.Point(3, 3);
		this.lineLabelSeriesData.Name = "lineLabelSeriesData";
		this.lineLabelSeriesData.Size = new System.Drawing.Size(458, 15);
		this.lineLabelSeriesData.TabIndex = 0;
		this.lineLabelSeriesData.TabStop = false;
		this.lineLabelSeriesData.Text = "Series data";
		this.textBoxSeriesName.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
		this.textBoxSeriesName.Location = new System.Drawing.Point(3, 45);
		this.textBoxSeriesName.Name = "textBoxSeriesName";
		this.textBoxSeriesName.Size = new System.Drawing.Size(458, 20);
		this.textBoxSeriesName.TabIndex = 2;
		this.labelSeriesName.AutoSize = true;
		this.labelSeriesName.Location = new System.Drawing.Point(3, 29);
		this.labelSeriesName.Name = "labelSeriesName";
		this.labelSeriesName.Size = new System.Drawing.Size(38, 13);
		this.labelSeriesName.TabIndex = 1;
		this.labelSeriesName.Text = "&Name:";
		this.tableLayoutPanelSeriesYValues.AutoSize = true;
		this.tableLayoutPanelSeriesYValues.ColumnCount = 1;
		this.tableLayoutPanelSeriesYValues.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
		this.tableLayoutPanelSeriesYValues.Controls.Add(this.textBoxSeriesYValues, 0, 1);
		this.tableLayoutPanelSeriesYValues.Controls.Add(this.labelSeriesYValues, 0, 0);
		this.tableLayoutPanelSeriesYValues.Dock = System.Windows.Forms.DockStyle.Fill;
		this.tableLayoutPanelSeriesYValues.Location = new System.Drawing.Point(8, 132);
		this.tableLayoutPanelSeriesYValues.Margin = new System.Windows.Forms.Padding(0);
		this.tableLayoutPanelSeriesYValues.Name = "tableLayoutPanelSeriesYValues";
		this.tableLayoutPanelSeriesYValues.RowCount = 3;
		this.tableLayoutPanelSeriesYValues.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelSeriesYValues.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelSeriesYValues.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10f));
		this.tableLayoutPanelSeriesYValues.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20f));
		this.tableLayoutPanelSeriesYValues.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20f));
		this.tableLayoutPanelSeriesYValues.Size = new System.Drawing.Size(464, 49);
		this.tableLayoutPanelSeriesYValues.TabIndex = 2;
		this.textBoxSeriesYValues.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
		this.textBoxSeriesYValues.Location = new System.Drawing.Point(3, 16);
		this.textBoxSeriesYValues.Name = "textBoxSeriesYValues";
		this.textBoxSeriesYValues.Size = new System.Drawing.Size(458, 20);
		this.textBoxSeriesYValues.TabIndex = 1;
		this.labelSeriesYValues.AutoSize = true;
		this.labelSeriesYValues.Location = new System.Drawing.Point(3, 0);
		this.labelSeriesYValues.Name = "labelSeriesYValues";
		this.labelSeriesYValues.Size = new System.Drawing.Size(51, 13);
		this.labelSeriesYValues.TabIndex = 0;
		this.labelSeriesYValues.Text = "&Y values:";
		this.tableLayoutPanelSeriesBubbleSizes.AutoSize = true;
		this.tableLayoutPanelSeriesBubbleSizes.ColumnCount = 1;
		this.tableLayoutPanelSeriesBubbleSizes.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
		this.tableLayoutPanelSeriesBubbleSizes.Controls.Add(this.textBoxSeriesBubbleSizes, 0, 1);
		this.tableLayoutPanelSeriesBubbleSizes.Controls.Add(this.labelSeriesBubbleSizes, 0, 0);
		this.tableLayoutPanelSeriesBubbleSizes.Dock = System.Windows.Forms.DockStyle.Fill;
		this.tableLayoutPanelSeriesBubbleSizes.Location = new System.Drawing.Point(8, 181);
		this.tableLayoutPanelSeriesBubbleSizes.Margin = new System.Windows.Forms.Padding(0);
		this.tableLayoutPanelSeriesBubbleSizes.Name = "tableLayoutPanelSeriesBubbleSizes";
		this.tableLayoutPanelSeriesBubbleSizes.RowCount = 3;
		this.tableLayoutPanelSeriesBubbleSizes.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelSeriesBubbleSizes.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelSeriesBubbleSizes.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10f));
		this.tableLayoutPanelSeriesBubbleSizes.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20f));
		this.tableLayoutPanelSeriesBubbleSizes.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20f));
		this.tableLayoutPanelSeriesBubbleSizes.Size = new System.Drawing.Size(464, 291);
		this.tableLayoutPanelSeriesBubbleSizes.TabIndex = 3;
		this.textBoxSeriesBubbleSizes.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
		this.textBoxSeriesBubbleSizes.Location = new System.Drawing.Point(3, 16);
		this.textBoxSeriesBubbleSizes.Name = "textBoxSeriesBubbleSizes";
		this.textBoxSeriesBubbleSizes.Size = new System.Drawing.Size(458, 20);
		this.textBoxSeriesBubbleSizes.TabIndex = 1;
		this.labelSeriesBubbleSizes.AutoSize = true;
		this.labelSeriesBubbleSizes.Location = new System.Drawing.Point(3, 0);
		this.labelSeriesBubbleSizes.Name = "labelSeriesBubbleSizes";
		this.labelSeriesBubbleSizes.Size = new System.Drawing.Size(69, 13);
		this.labelSeriesBubbleSizes.TabIndex = 0;
		this.labelSeriesBubbleSizes.Text = "Bubble &sizes:";
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.Controls.Add(this.tableLayoutPanelMain);
		base.Name = "PanelChartSeriesData";
		base.Size = new System.Drawing.Size(480, 480);
		this.tableLayoutPanelMain.ResumeLayout(false);
		this.tableLayoutPanelMain.PerformLayout();
		this.tableLayoutPanelSeriesXValues.ResumeLayout(false);
		this.tableLayoutPanelSeriesXValues.PerformLayout();
		this.tableLayoutPanelSeriesName.ResumeLayout(false);
		this.tableLayoutPanelSeriesName.PerformLayout();
		this.tableLayoutPanelSeriesYValues.ResumeLayout(false);
		this.tableLayoutPanelSeriesYValues.PerformLayout();
		this.tableLayoutPanelSeriesBubbleSizes.ResumeLayout(false);
		this.tableLayoutPanelSeriesBubbleSizes.PerformLayout();
		base.ResumeLayout(false);
	}
}
