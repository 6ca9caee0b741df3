/*
 * Shows and edits a chart's value axis. Apply copies the settings of the stored axis into the
 * check boxes, combo boxes, radio buttons and numeric text boxes, and OnAction turns a changed
 * control back into one of three chart commands. SetAxis must store the axis before anything reads
 * it, because every accessor goes through that field. Shared event handlers route control changes
 * into HandleAction, and HandleChange picks each numeric box's validation rule from the
 * Logarithmic check box. UpdateTextBoxesEnabled enables each text box only while its Manual or
 * Custom option is selected and editing is allowed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

class ChartAxisValuePanel : OptionsPanelBase
{
	/// <summary>
	/// The axis being edited, set by SetAxis and read through AnyIAxis and AxisAn. It is null until
	/// SetAxis runs, so any member read through those accessors before then throws
	/// NullReferenceException.
	/// </summary>
	SpreadsheetGear.Charts.IAxis axis;
	/// <summary>
	/// Wrappers around six of the text boxes, made in the constructor. Apply and OnAction set and
	/// read numbers through these, not through the TextBox text.
	/// </summary>
	NumericInput textBoxValueMin;
	NumericInput textBoxValueMax;
	NumericInput textBoxValueMajor;
	NumericInput textBoxValueMinor;
	NumericInput textBoxValueLogBase;
	NumericInput textBoxValueCrosses;

	System.ComponentModel.IContainer components;
	TableLayoutPanel tableLayoutPanelMain;
	LineLabel lineLabelDisplayOptions;
	TableLayoutPanel tableLayoutPanelTickLabels;
	CheckBox checkBoxHasAxis;
	CheckBox checkBoxHasMajorGridlines;
	CheckBox checkBoxReversed;
	LineLabel lineLabelScale;
	Label labelMajorTickMark;
	Label labelTickLabelPosition;
	ComboBox comboBoxMajorTickMark;
	ComboBox comboBoxTickLabelPosition;
	Label labelMin;
	Label labelMax;
	Label labelMajor;
	Label labelMinor;
	RadioButton radioButtonMinAuto;
	RadioButton radioButtonMaxAuto;
	RadioButton radioButtonMajorAuto;
	RadioButton radioButtonMinorAuto;
	RadioButton radioButtonMinManual;
	RadioButton radioButtonMaxManual;
	RadioButton radioButtonMajorManual;
	RadioButton radioButtonMinorManual;
	TextBox textBoxMin;
	TextBox textBoxMax;
	TextBox textBoxMajor;
	TextBox textBoxMinor;
	TableLayoutPanel tableLayoutPanelCrosses;
	RadioButton radioButtonCrossesAuto;
	RadioButton radioButtonCrossesMax;
	RadioButton radioButtonCrossesCustom;
	TextBox textBoxCrosses;
	LineLabel lineLabelCrosses;
	TableLayoutPanel tableLayoutPanelOptions;
	TableLayoutPanel tableLayoutPanelDisplayOptions;
	TableLayoutPanel tableLayoutPanelScale;
	TableLayoutPanel tableLayoutPanelMin;
	TableLayoutPanel tableLayoutPanelMax;
	TableLayoutPanel tableLayoutPanelMajor;
	TableLayoutPanel tableLayoutPanelMinor;
	TableLayoutPanel tableLayoutPanelLogarithmic;
	CheckBox checkBoxLogarithmic;
	Label labelLogBase;
	TextBox textBoxLogBase;
	RadioButton radioButtonCrossesMin;
	CheckBox checkBoxHasMinorGridlines;
	ComboBox comboBoxMinorTickMark;
	Label labelMinorTickMark;

	/// <summary>
	/// Parameterless constructor that forwards a null context to the base.
	/// </summary>
	public ChartAxisValuePanel() : this(null) {}

	internal ChartAxisValuePanel(WorkbookSetContext context) : base(context) 
	{
		InitializeComponent();

		// The wrappers need the text boxes that InitializeComponent creates, so they must come
		// after it. Only the log base box gets nonzero limits, 2.0 and 1000.0; the others pass 0.0
		// for both.
		this.textBoxValueMin = this.CreateRangeValidator(textBoxMin, Tone.Zero, 0.0, 0.0);
		this.textBoxValueMax = this.CreateRangeValidator(textBoxMax, Tone.Zero, 0.0, 0.0);
		this.textBoxValueMajor = this.CreateRangeValidator(textBoxMajor, Tone.Three, 0.0, 0.0);
		this.textBoxValueMinor = this.CreateRangeValidator(textBoxMinor, Tone.Three, 0.0, 0.0);
		this.textBoxValueLogBase = this.CreateRangeValidator(textBoxLogBase, Tone.One, 2.0, 1000.0);
		this.textBoxValueCrosses = this.CreateRangeValidator(textBoxCrosses, Tone.Zero, 0.0, 0.0);
	}

	internal override void HandleChange(object sender, ChangeEventArgs e)
	{
		// These start as the kind and limits already in the args, so a sender matching no branch
		// below gets them back unchanged.
		Tone type = e.GetRangeKind();
		double value = e.GetMinimum();
		double maximum = e.GetMaximum();
		bool logAxis = this.checkBoxLogarithmic.Checked;

		// Min, max and crosses are re-validated by scale type. On a logarithmic axis they get the
		// Tone.Three rule, on a linear axis Tone.Zero; the minimum and maximum are passed through as
		// received.
		if (sender == this.textBoxMin || sender == this.textBoxMax)
		{
			if (logAxis)
				type = Tone.Three;
			else
				type = Tone.Zero;
		}
		else if (sender == this.textBoxCrosses)
		{
			if (logAxis)
				type = Tone.Three;
			else
				type = Tone.Zero;
		}
		else if (sender == this.textBoxMajor || sender == this.textBoxMinor)
		{
			// On a logarithmic axis the major and minor units are validated against the current
			// log base text, so a unit of 10 is checked with base 10 as the minimum. On a linear
			// axis the check uses Tone.Three with a value of 0.
			if (logAxis)
			{
				type = Tone.Two;
				value = this.textBoxValueLogBase.GetParsedValue();
			}
			else
			{
				type = Tone.Three;
				value = 0.0;
			}
		}

		// The tone, minimum and maximum are always written back to the event args, even for
		// senders not matched above.
		e.SetRangeKind(type);
		e.SetMinimum(value);
		e.SetMaximum(maximum);
	}

	internal override void UpdateEnabled()
	{
		// The panel as a whole follows IsConfigured, and the text boxes then get their own finer
		// rule.
		this.Enabled = this.IsConfigured;
		this.UpdateTextBoxesEnabled();
	}
	
	internal void SetAxis(SpreadsheetGear.Charts.IAxis axis)
	{
		// Stores the axis, then calls the base RunGuarded; every later read of the axis goes
		// through this field.
		this.axis = axis;
		base.RunGuarded();
	}

	internal override void Apply()
	{
		// IsVisible is read through the AxisAdapter cast, while every other setting is read from the
		// IAxis interface.
		this.checkBoxHasAxis.Checked = this.AxisAn.IsVisible();
		// Setting Checked or SelectedIndex raises the controls' change events, and those events
		// are wired to the shared handlers that call HandleAction.
		this.checkBoxHasMajorGridlines.Checked = this.AnyIAxis.HasMajorGridlines;
		this.checkBoxHasMinorGridlines.Checked = this.AnyIAxis.HasMinorGridlines;
		this.checkBoxReversed.Checked = this.AnyIAxis.ReversePlotOrder;
		// The combo index is the enum's integer value, so each item list must stay in the enum's
		// order. For example, with items None, Inside, Outside, Cross, a tick mark of value 2
		// selects Outside.
		this.comboBoxMajorTickMark.SelectedIndex = (int)this.AnyIAxis.MajorTickMark;
		this.comboBoxMinorTickMark.SelectedIndex = (int)this.AnyIAxis.MinorTickMark;
		this.comboBoxTickLabelPosition.SelectedIndex = (int)this.AnyIAxis.TickLabelPosition;
         
		// The value is shown even when it is automatic; the radio button decides whether the box
		// is enabled.
		this.TextBoxValueInitialize(this.textBoxValueMin, this.radioButtonMinAuto, this.radioButtonMinManual,
			this.AnyIAxis.MinimumScale, this.AnyIAxis.MinimumScaleIsAuto);
		this.TextBoxValueInitialize(this.textBoxValueMax, this.radioButtonMaxAuto, this.radioButtonMaxManual,
			this.AnyIAxis.MaximumScale, this.AnyIAxis.MaximumScaleIsAuto);
		this.TextBoxValueInitialize(this.textBoxValueMajor, this.radioButtonMajorAuto, this.radioButtonMajorManual,
			this.AnyIAxis.MajorUnit, this.AnyIAxis.MajorUnitIsAuto);
		this.TextBoxValueInitialize(this.textBoxValueMinor, this.radioButtonMinorAuto, this.radioButtonMinorManual,
			this.AnyIAxis.MinorUnit, this.AnyIAxis.MinorUnitIsAuto);


		bool log = false;
		// A linear axis shows 10 as the base, so the box holds a number if Logarithmic is switched
		// on later.
		double logBase = 10.0;

		// Assigns log and tests it in one step, and only a logarithmic axis has its LogBase read.
		if (log = (this.AnyIAxis.ScaleType == SpreadsheetGear.Charts.ScaleType.Logarithmic))
			logBase = this.AnyIAxis.LogBase;

		this.checkBoxLogarithmic.Checked = log;
		this.textBoxValueLogBase.SetText(logBase.ToString());
		this.textBoxValueCrosses.SetText(this.AnyIAxis.CrossesAt.ToString());

		// There is no default case, so a value outside these four leaves the crosses radio buttons
		// as they were.
		switch (this.AnyIAxis.Crosses)
		{
			case SpreadsheetGear.Charts.AxisCrosses.Automatic:
				this.radioButtonCrossesAuto.Checked = true;
				break;
			case SpreadsheetGear.Charts.AxisCrosses.Custom:
				this.radioButtonCrossesCustom.Checked = true;
				break;
			case SpreadsheetGear.Charts.AxisCrosses.Maximum:
				this.radioButtonCrossesMax.Checked = true;
				break;
			case SpreadsheetGear.Charts.AxisCrosses.Minimum:
				this.radioButtonCrossesMin.Checked = true;
				break;
		}

		// The validators run only after every box has been filled. This ordering means a check that reads another box, such as log base, sees
		// current values.
		this.textBoxValueMin.ValidateInput();
		this.textBoxValueMax.ValidateInput();
		this.textBoxValueMajor.ValidateInput();
		this.textBoxValueMinor.ValidateInput();
		this.textBoxValueLogBase.ValidateInput();
		this.textBoxValueCrosses.ValidateInput();
	}

	internal override void OnAction(object sender)
	{
		// Each flag tests whether the sender belongs to one setting. The groups below are tried in
		// order: display options, then scale, then crosses.
		bool hasAxis = (sender == this.checkBoxHasAxis);
		bool hasMajorGridlines = (sender == this.checkBoxHasMajorGridlines);
		bool hasMinorGridlines = (sender == this.checkBoxHasMinorGridlines);
		bool reversed = (sender == this.checkBoxReversed);
		bool majorTickMark = (sender == this.comboBoxMajorTickMark);
		bool minorTickMark = (sender == this.comboBoxMinorTickMark);
		bool tickLabelPosition = (sender == this.comboBoxTickLabelPosition);
		bool min = (sender == this.radioButtonMinAuto || sender == this.radioButtonMinManual || sender == this.textBoxMin);
		bool max = (sender == this.radioButtonMaxAuto || sender == this.radioButtonMaxManual || sender == this.textBoxMax);
		bool major = (sender == this.radioButtonMajorAuto || sender == this.radioButtonMajorManual || sender == this.textBoxMajor);
		bool minor = (sender == this.radioButtonMinorAuto || sender == this.radioButtonMinorManual || sender == this.textBoxMinor);
		bool log = (sender == this.checkBoxLogarithmic || sender == this.textBoxLogBase);
		bool crosses = ( sender == this.radioButtonCrossesAuto || sender == this.radioButtonCrossesMax || 
			sender == this.radioButtonCrossesMin || sender == this.radioButtonCrossesCustom || 
			sender == this.textBoxCrosses );

		if (hasAxis || hasMajorGridlines || hasMinorGridlines || reversed ||
			majorTickMark || minorTickMark || tickLabelPosition)
		{
			// The command carries only the one setting that matches the sender, chosen by the
			// else-if chain.
			ChartCommand.AxisElementOptionsCommand action = new ChartCommand.AxisElementOptionsCommand(this.Chart, this.AnyIAxis);

			if (hasAxis)
				action.SetHasAxis(this.checkBoxHasAxis.Checked);
			else if (hasMajorGridlines)
				action.SetMajorGridlines(this.checkBoxHasMajorGridlines.Checked);
			else if (hasMinorGridlines)
				action.SetMinorGridlines(this.checkBoxHasMinorGridlines.Checked);
			else if (reversed)
				action.SetReversePlotOrder(this.checkBoxReversed.Checked);
			else if (majorTickMark)
				action.SetMajorTickMark((SpreadsheetGear.Charts.TickMark)this.comboBoxMajorTickMark.SelectedIndex);
			else if (minorTickMark)
				action.SetMinorTickMark((SpreadsheetGear.Charts.TickMark)this.comboBoxMinorTickMark.SelectedIndex);
			else if (tickLabelPosition)
				action.SetTickLabelPosition((SpreadsheetGear.Charts.TickLabelPosition)this.comboBoxTickLabelPosition.SelectedIndex);

			this.ExecuteCommand(action);
		}
		else if (min || max || major || minor || log)
		{
			// Each scale value is sent with its auto flag. For example, 50 typed into the maximum
			// box with Manual checked sends SetMaximumScale(50, false).
			ChartCommand.AxisValueScaleCommand action = new ChartCommand.AxisValueScaleCommand(this.Chart, this.AnyIAxis);

			if (min)
			{
				this.textBoxValueMin.ValidateInput();
				action.SetMinimumScale(this.textBoxValueMin.GetParsedValue(), this.radioButtonMinAuto.Checked);
			}
			if (max)
			{
				this.textBoxValueMax.ValidateInput();
				action.SetMaximumScale(this.textBoxValueMax.GetParsedValue(), this.radioButtonMaxAuto.Checked);
			}
			if (major)
			{
				this.textBoxValueMajor.ValidateInput();
				action.SetMajorUnit(this.textBoxValueMajor.GetParsedValue(), this.radioButtonMajorAuto.Checked);
			}
			if (minor)
			{
				this.textBoxValueMinor.ValidateInput();
				action.SetMinorUnit(this.textBoxValueMinor.GetParsedValue(), this.radioButtonMinorAuto.Checked);
			}
			if (log)
			{
				this.textBoxValueLogBase.ValidateInput();
				// The base is sent even when the check box is cleared and the scale becomes
				// linear.
				action.SetScaleType(this.checkBoxLogarithmic.Checked ? SpreadsheetGear.Charts.ScaleType.Logarithmic : SpreadsheetGear.Charts.ScaleType.Linear, this.textBoxValueLogBase.GetParsedValue());
			}

			this.ExecuteCommand(action);
			// The sender may be an Auto or Manual radio button, which changes whether its text box
			// should be enabled.
			this.UpdateTextBoxesEnabled(); // Values may have changed.
		}
		else if (crosses)
		{
			this.textBoxValueCrosses.ValidateInput();
			SpreadsheetGear.Charts.AxisCrosses crossesAxisCrosses;
			// The checked radio button picks the mode, and Custom is used when none of Auto,
			// Maximum or Minimum is checked. The typed value is sent for every mode.
			if (this.radioButtonCrossesAuto.Checked)
				crossesAxisCrosses = SpreadsheetGear.Charts.AxisCrosses.Automatic;
			else if (this.radioButtonCrossesMax.Checked)
				crossesAxisCrosses = SpreadsheetGear.Charts.AxisCrosses.Maximum;
			else if (this.radioButtonCrossesMin.Checked)
				crossesAxisCrosses = SpreadsheetGear.Charts.AxisCrosses.Minimum;
			else
				crossesAxisCrosses = SpreadsheetGear.Charts.AxisCrosses.Custom;
			double crossesAxisCrossesAt = textBoxValueCrosses.GetParsedValue();
			ChartCommand.AxisCrossesCommand action = new ChartCommand.AxisCrossesCommand(this.Chart, this.AnyIAxis, crossesAxisCrosses, crossesAxisCrossesAt);
			this.ExecuteCommand(action);
			this.UpdateTextBoxesEnabled();
		}
	}

	internal override string GetTitle() { return "Select or enter value axis options"; }
	SpreadsheetGear.Charts.IAxis AnyIAxis { get { return this.axis; } }
	/// <summary>
	/// The cast through object compiles for any IAxis. It throws InvalidCastException at run time
	/// if the stored axis is not an AxisAdapter, and a null axis casts to null.
	/// </summary>
	AxisAdapter AxisAn { get { return (AxisAdapter)(object)this.axis; } }
	SpreadsheetGear.Charts.IChart Chart { get { return this.ChartImpl; } }
	/// <summary>
	/// The chart is taken from the axis, so commands act on the chart that owns it.
	/// </summary>
	ChartAdapter ChartImpl { get { return this.AxisAn.GetChart(); } }
	bool IsConfigured { get { return this.GetActiveValidator().CanEditChartSheet; } }
	/// <summary>
	/// The Axis crosses section is only shown when the axis group has a category axis to cross.
	/// </summary>
	bool HasCrossingAxis { get { return this.AxisAn.GetGroupInfo().HasAxis(SpreadsheetGear.Charts.AxisType.Category); } }
    
	void UpdateTextBoxesEnabled()
	{
		bool configured = this.IsConfigured;
		// A box is enabled only when its Manual or Custom button is checked and IsConfigured is
		// true. For example, Manual checked with IsConfigured false leaves the box disabled.
		this.textBoxMin.Enabled = (this.radioButtonMinManual.Checked && configured);
		this.textBoxMax.Enabled = (this.radioButtonMaxManual.Checked && configured);
		this.textBoxMajor.Enabled = (this.radioButtonMajorManual.Checked && configured);
		this.textBoxMinor.Enabled = (this.radioButtonMinorManual.Checked && configured);
		this.textBoxCrosses.Enabled = (this.radioButtonCrossesCustom.Checked && configured);
		// The Base label and the log base box share one enabled value.
		this.labelLogBase.Enabled = this.textBoxLogBase.Enabled = (this.checkBoxLogarithmic.Checked && configured);
		// The crosses heading and its controls are hidden together.
		this.lineLabelCrosses.Visible = this.HasCrossingAxis;
		this.tableLayoutPanelCrosses.Visible = this.HasCrossingAxis;
	}

	void TextBoxValueInitialize(NumericInput textBoxValue, RadioButton radioButtonAuto, RadioButton radioButtonManual, double value, bool automatic)
	{
		textBoxValue.SetText(value.ToString());
		if (automatic)
			radioButtonAuto.Checked = true;
		else
			radioButtonManual.Checked = true;
	}

	/// <summary>
	/// Shared by all five check boxes. It acts on both check and uncheck, because each state is a
	/// setting.
	/// </summary>
	void checkBoxLogarithmic_CheckedChanged(object sender, EventArgs e)
	{
		this.HandleAction(sender);
	}

	void radioButtonMinorAuto_CheckedChanged(object sender, EventArgs e)
	{
		// Shared by every radio button. Switching a pair raises CheckedChanged on both the button
		// losing its check and the one gaining it, so only the checked one is passed on, giving
		// one action per switch.
		if (((RadioButton)sender).Checked)
			this.HandleAction(sender);
	}

	/// <summary>
	/// Shared by the three combo boxes.
	/// </summary>
	void comboBoxMajorTickMark_SelectedIndexChanged(object sender, EventArgs e)
	{
		this.HandleAction(sender);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
			this.components.Dispose();
		base.Dispose(disposing);
	}

	/// <summary>
	/// Builds the layout and wires the shared handlers. Each Auto and Manual pair, and the four
	/// crosses buttons, sit in their own table panel, and WinForms makes radio buttons exclusive
	/// per parent container. Moving a button into another panel would therefore merge or split
	/// groups. Main rows 2 and 6 are fixed 5-pixel gaps between sections.
	/// </summary>
	void InitializeComponent()
	{
		this.tableLayoutPanelMain = new TableLayoutPanel();
		this.tableLayoutPanelCrosses = new TableLayoutPanel();
		this.radioButtonCrossesAuto = new RadioButton();
		this.radioButtonCrossesMin = new RadioButton();
		this.radioButtonCrossesMax = new RadioButton();
		this.radioButtonCrossesCustom = new RadioButton();
		this.textBoxCrosses = new TextBox();
		this.lineLabelCrosses = new LineLabel();
		this.lineLabelScale = new LineLabel();
		this.lineLabelDisplayOptions = new LineLabel();
		this.tableLayoutPanelDisplayOptions = new TableLayoutPanel();
		this.tableLayoutPanelOptions = new TableLayoutPanel();
		this.checkBoxHasAxis = new CheckBox();
		this.checkBoxHasMajorGridlines = new CheckBox();
		this.checkBoxHasMinorGridlines = new CheckBox();
		this.checkBoxReversed = new CheckBox();
		this.tableLayoutPanelTickLabels = new TableLayoutPanel();
		this.comboBoxMinorTickMark = new ComboBox();
		this.comboBoxTickLabelPosition = new ComboBox();
		this.comboBoxMajorTickMark = new ComboBox();
		this.labelTickLabelPosition = new Label();
		this.labelMajorTickMark = new Label();
		this.labelMinorTickMark = new Label();
		this.tableLayoutPanelScale = new TableLayoutPanel();
		this.labelMajor = new Label();
		this.labelMax = new Label();
		this.labelMin = new Label();
		this.labelMinor = new Label();
		this.tableLayoutPanelMin = new TableLayoutPanel();
		this.radioButtonMinAuto = new RadioButton();
		this.radioButtonMinManual = new RadioButton();
		this.textBoxMin = new TextBox();
		this.tableLayoutPanelMax = new TableLayoutPanel();
		this.radioButtonMaxAuto = new RadioButton();
		this.radioButtonMaxManual = new RadioButton();
		this.textBoxMax = new TextBox();
		this.tableLayoutPanelMajor = new TableLayoutPanel();
		this.radioButtonMajorAuto = new RadioButton();
		this.radioButtonMajorManual = new RadioButton();
		this.textBoxMajor = new TextBox();
		this.tableLayoutPanelMinor = new TableLayoutPanel();
		this.textBoxMinor = new TextBox();
		this.radioButtonMinorManual = new RadioButton();
		this.radioButtonMinorAuto = new RadioButton();
		this.tableLayoutPanelLogarithmic = new TableLayoutPanel();
		this.checkBoxLogarithmic = new CheckBox();
		this.labelLogBase = new Label();
		this.textBoxLogBase = new TextBox();
		this.tableLayoutPanelMain.SuspendLayout();
		this.tableLayoutPanelCrosses.SuspendLayout();
		this.tableLayoutPanelDisplayOptions.SuspendLayout();
		this.tableLayoutPanelOptions.SuspendLayout();
		this.tableLayoutPanelTickLabels.SuspendLayout();
		this.tableLayoutPanelScale.SuspendLayout();
		this.tableLayoutPanelMin.SuspendLayout();
		this.tableLayoutPanelMax.SuspendLayout();
		this.tableLayoutPanelMajor.SuspendLayout();
		this.tableLayoutPanelMinor.SuspendLayout();
		this.tableLayoutPanelLogarithmic.SuspendLayout();
		this.SuspendLayout();
		// 
		// tableLayoutPanelMain
		// 
		this.tableLayoutPanelMain.ColumnCount = 1;
		this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelCrosses, 0, 8);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelCrosses, 0, 7);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelScale, 0, 3);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelDisplayOptions, 0, 0);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelDisplayOptions, 0, 1);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelScale, 0, 4);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelLogarithmic, 0, 5);
		this.tableLayoutPanelMain.Dock = DockStyle.Fill;
		this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
		this.tableLayoutPanelMain.Margin = new Padding(0);
		this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
		this.tableLayoutPanelMain.Padding = new Padding(8, 5, 8, 8);
		this.tableLayoutPanelMain.RowCount = 9;
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 5F));
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 5F));
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.Size = new System.Drawing.Size(480, 480);
		this.tableLayoutPanelMain.TabIndex = 0;
		// 
		// tableLayoutPanelCrosses
		// 
		this.tableLayoutPanelCrosses.AutoSize = true;
		this.tableLayoutPanelCrosses.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelCrosses.ColumnCount = 6;
		this.tableLayoutPanelCrosses.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelCrosses.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelCrosses.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelCrosses.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelCrosses.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelCrosses.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 40F));
		this.tableLayoutPanelCrosses.Controls.Add(this.radioButtonCrossesAuto, 0, 0);
		this.tableLayoutPanelCrosses.Controls.Add(this.radioButtonCrossesMin, 1, 0);
		this.tableLayoutPanelCrosses.Controls.Add(this.radioButtonCrossesMax, 2, 0);
		this.tableLayoutPanelCrosses.Controls.Add(this.radioButtonCrossesCustom, 3, 0);
		this.tableLayoutPanelCrosses.Controls.Add(this.textBoxCrosses, 4, 0);
		this.tableLayoutPanelCrosses.Location = new System.Drawing.Point(11, 303);
		this.tableLayoutPanelCrosses.Name = "tableLayoutPanelCrosses";
		this.tableLayoutPanelCrosses.RowCount = 1;
		this.tableLayoutPanelCrosses.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelCrosses.RowStyles.Add(new RowStyle(SizeType.Absolute, 23F));
		this.tableLayoutPanelCrosses.Size = new System.Drawing.Size(409, 23);
		this.tableLayoutPanelCrosses.TabIndex = 6;
		// 
		// radioButtonCrossesAuto
		// 
		this.radioButtonCrossesAuto.AutoSize = true;
		this.radioButtonCrossesAuto.Location = new System.Drawing.Point(3, 3);
		this.radioButtonCrossesAuto.Name = "radioButtonCrossesAuto";
		this.radioButtonCrossesAuto.Size = new System.Drawing.Size(47, 17);
		this.radioButtonCrossesAuto.TabIndex = 0;
		this.radioButtonCrossesAuto.TabStop = true;
		this.radioButtonCrossesAuto.Text = "Aut&o";
		this.radioButtonCrossesAuto.UseVisualStyleBackColor = true;
		this.radioButtonCrossesAuto.CheckedChanged += new EventHandler(this.radioButtonMinorAuto_CheckedChanged);
		// 
		// radioButtonCrossesMin
		// 
		this.radioButtonCrossesMin.AutoSize = true;
		this.radioButtonCrossesMin.Location = new System.Drawing.Point(56, 3);
		this.radioButtonCrossesMin.Name = "radioButtonCrossesMin";
		this.radioButtonCrossesMin.Size = new System.Drawing.Size(66, 17);
		this.radioButtonCrossesMin.TabIndex = 1;
		this.radioButtonCrossesMin.TabStop = true;
		this.radioButtonCrossesMin.Text = "M&inimum";
		this.radioButtonCrossesMin.UseVisualStyleBackColor = true;
		this.radioButtonCrossesMin.CheckedChanged += new EventHandler(this.radioButtonMinorAuto_CheckedChanged);
		// 
		// radioButtonCrossesMax
		// 
		this.radioButtonCrossesMax.AutoSize = true;
		this.radioButtonCrossesMax.Location = new System.Drawing.Point(128, 3);
		this.radioButtonCrossesMax.Name = "radioButtonCrossesMax";
		this.radioButtonCrossesMax.Size = new System.Drawing.Size(69, 17);
		this.radioButtonCrossesMax.TabIndex = 2;
		this.radioButtonCrossesMax.TabStop = true;
		this.radioButtonCrossesMax.Text = "Ma&ximum";
		this.radioButtonCrossesMax.UseVisualStyleBackColor = true;
		this.radioButtonCrossesMax.CheckedChanged += new EventHandler(this.radioButtonMinorAuto_CheckedChanged);
		// 
		// radioButtonCrossesCustom
		// 
		this.radioButtonCrossesCustom.AutoSize = true;
		this.radioButtonCrossesCustom.Location = new System.Drawing.Point(203, 3);
		this.radioButtonCrossesCustom.Name = "radioButtonCrossesCustom";
		this.radioButtonCrossesCustom.Size = new System.Drawing.Size(60, 17);
		this.radioButtonCrossesCustom.TabIndex = 3;
		this.radioButtonCrossesCustom.TabStop = true;
		this.radioButtonCrossesCustom.Text = "&Custom";
		this.radioButtonCrossesCustom.UseVisualStyleBackColor = true;
		this.radioButtonCrossesCustom.CheckedChanged += new EventHandler(this.radioButtonMinorAuto_CheckedChanged);
		// 
		// textBoxCrosses
		// 
		this.textBoxCrosses.Location = new System.Drawing.Point(269, 0);
		this.textBoxCrosses.Margin = new Padding(3, 0, 0, 0);
		this.textBoxCrosses.Name = "textBoxCrosses";
		this.textBoxCrosses.Size = new System.Drawing.Size(100, 20);
		this.textBoxCrosses.TabIndex = 4;
		// 
		// lineLabelCrosses
		// 
		this.lineLabelCrosses.Dock = DockStyle.Top;
		this.lineLabelCrosses.Location = new System.Drawing.Point(11, 282);
		this.lineLabelCrosses.Name = "lineLabelCrosses";
		this.lineLabelCrosses.Size = new System.Drawing.Size(458, 15);
		this.lineLabelCrosses.TabIndex = 5;
		this.lineLabelCrosses.TabStop = false;
		this.lineLabelCrosses.Text = "Axis crosses";
		// 
		// lineLabelScale
		// 
		this.lineLabelScale.Dock = DockStyle.Top;
		this.lineLabelScale.Location = new System.Drawing.Point(11, 132);
		this.lineLabelScale.Name = "lineLabelScale";
		this.lineLabelScale.Size = new System.Drawing.Size(458, 15);
		this.lineLabelScale.TabIndex = 2;
		this.lineLabelScale.TabStop = false;
		this.lineLabelScale.Text = "Value scale";
		// 
		// lineLabelDisplayOptions
		// 
		this.lineLabelDisplayOptions.Dock = DockStyle.Top;
		this.lineLabelDisplayOptions.Location = new System.Drawing.Point(11, 8);
		this.lineLabelDisplayOptions.Name = "lineLabelDisplayOptions";
		this.lineLabelDisplayOptions.Size = new System.Drawing.Size(458, 15);
		this.lineLabelDisplayOptions.TabIndex = 0;
		this.lineLabelDisplayOptions.TabStop = false;
		this.lineLabelDisplayOptions.Text = "Display options";
		// 
		// tableLayoutPanelDisplayOptions
		// 
		this.tableLayoutPanelDisplayOptions.AutoSize = true;
		this.tableLayoutPanelDisplayOptions.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelDisplayOptions.ColumnCount = 2;
		this.tableLayoutPanelDisplayOptions.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelDisplayOptions.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelDisplayOptions.Controls.Add(this.tableLayoutPanelOptions, 0, 0);
		this.tableLayoutPanelDisplayOptions.Controls.Add(this.tableLayoutPanelTickLabels, 1, 0);
		this.tableLayoutPanelDisplayOptions.Location = new System.Drawing.Point(8, 26);
		this.tableLayoutPanelDisplayOptions.Margin = new Padding(0);
		this.tableLayoutPanelDisplayOptions.Name = "tableLayoutPanelDisplayOptions";
		this.tableLayoutPanelDisplayOptions.RowCount = 1;
		this.tableLayoutPanelDisplayOptions.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelDisplayOptions.Size = new System.Drawing.Size(319, 98);
		this.tableLayoutPanelDisplayOptions.TabIndex = 1;
		// 
		// tableLayoutPanelOptions
		// 
		this.tableLayoutPanelOptions.AutoSize = true;
		this.tableLayoutPanelOptions.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelOptions.ColumnCount = 1;
		this.tableLayoutPanelOptions.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelOptions.Controls.Add(this.checkBoxHasAxis, 0, 0);
		this.tableLayoutPanelOptions.Controls.Add(this.checkBoxHasMajorGridlines, 0, 1);
		this.tableLayoutPanelOptions.Controls.Add(this.checkBoxHasMinorGridlines, 0, 2);
		this.tableLayoutPanelOptions.Controls.Add(this.checkBoxReversed, 0, 3);
		this.tableLayoutPanelOptions.Location = new System.Drawing.Point(3, 3);
		this.tableLayoutPanelOptions.Name = "tableLayoutPanelOptions";
		this.tableLayoutPanelOptions.RowCount = 4;
		this.tableLayoutPanelOptions.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelOptions.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelOptions.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelOptions.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelOptions.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
		this.tableLayoutPanelOptions.Size = new System.Drawing.Size(100, 92);
		this.tableLayoutPanelOptions.TabIndex = 0;
		// 
		// checkBoxHasAxis
		// 
		this.checkBoxHasAxis.AutoSize = true;
		this.checkBoxHasAxis.Location = new System.Drawing.Point(3, 3);
		this.checkBoxHasAxis.Name = "checkBoxHasAxis";
		this.checkBoxHasAxis.Size = new System.Drawing.Size(74, 17);
		this.checkBoxHasAxis.TabIndex = 0;
		this.checkBoxHasAxis.Text = "&Show axis";
		this.checkBoxHasAxis.UseVisualStyleBackColor = true;
		this.checkBoxHasAxis.CheckedChanged += new EventHandler(this.checkBoxLogarithmic_CheckedChanged);
		// 
		// checkBoxHasMajorGridlines
		// 
		this.checkBoxHasMajorGridlines.AutoSize = true;
		this.checkBoxHasMajorGridlines.Location = new System.Drawing.Point(3, 26);
		this.checkBoxHasMajorGridlines.Name = "checkBoxHasMajorGridlines";
		this.checkBoxHasMajorGridlines.Size = new System.Drawing.Size(93, 17);
		this.checkBoxHasMajorGridlines.TabIndex = 1;
		this.checkBoxHasMajorGridlines.Text = "Major gridlin&es";
		this.checkBoxHasMajorGridlines.UseVisualStyleBackColor = true;
		this.checkBoxHasMajorGridlines.CheckedChanged += new EventHandler(this.checkBoxLogarithmic_CheckedChanged);
		// 
		// checkBoxHasMinorGridlines
		// 
		this.checkBoxHasMinorGridlines.AutoSize = true;
		this.checkBoxHasMinorGridlines.Location = new System.Drawing.Point(3, 49);
		this.checkBoxHasMinorGridlines.Name = "checkBoxHasMinorGridlines";
		this.checkBoxHasMinorGridlines.Size = new System.Drawing.Size(93, 17);
		this.checkBoxHasMinorGridlines.TabIndex = 2;
		this.checkBoxHasMinorGridlines.Text = "Minor gri&dlines";
		this.checkBoxHasMinorGridlines.UseVisualStyleBackColor = true;
		this.checkBoxHasMinorGridlines.CheckedChanged += new EventHandler(this.checkBoxLogarithmic_CheckedChanged);
		// 
		// checkBoxReversed
		// 
		this.checkBoxReversed.AutoSize = true;
		this.checkBoxReversed.Location = new System.Drawing.Point(3, 72);
		this.checkBoxReversed.Name = "checkBoxReversed";
		this.checkBoxReversed.Size = new System.Drawing.Size(94, 17);
		this.checkBoxReversed.TabIndex = 3;
		this.checkBoxReversed.Text = "&Reverse scale";
		this.checkBoxReversed.UseVisualStyleBackColor = true;
		this.checkBoxReversed.CheckedChanged += new EventHandler(this.checkBoxLogarithmic_CheckedChanged);
		// 
		// tableLayoutPanelTickLabels
		// 
		this.tableLayoutPanelTickLabels.AutoSize = true;
		this.tableLayoutPanelTickLabels.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelTickLabels.ColumnCount = 2;
		this.tableLayoutPanelTickLabels.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelTickLabels.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelTickLabels.Controls.Add(this.comboBoxMinorTickMark, 1, 1);
		this.tableLayoutPanelTickLabels.Controls.Add(this.comboBoxTickLabelPosition, 1, 2);
		this.tableLayoutPanelTickLabels.Controls.Add(this.comboBoxMajorTickMark, 1, 0);
		this.tableLayoutPanelTickLabels.Controls.Add(this.labelTickLabelPosition, 0, 2);
		this.tableLayoutPanelTickLabels.Controls.Add(this.labelMajorTickMark, 0, 0);
		this.tableLayoutPanelTickLabels.Controls.Add(this.labelMinorTickMark, 0, 1);
		this.tableLayoutPanelTickLabels.Location = new System.Drawing.Point(109, 3);
		this.tableLayoutPanelTickLabels.Name = "tableLayoutPanelTickLabels";
		this.tableLayoutPanelTickLabels.RowCount = 3;
		this.tableLayoutPanelTickLabels.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelTickLabels.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelTickLabels.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelTickLabels.Size = new System.Drawing.Size(207, 81);
		this.tableLayoutPanelTickLabels.TabIndex = 1;
		// 
		// comboBoxMinorTickMark
		// 
		this.comboBoxMinorTickMark.DropDownStyle = ComboBoxStyle.DropDownList;
		this.comboBoxMinorTickMark.FormattingEnabled = true;
		this.comboBoxMinorTickMark.Items.AddRange(new object[] { "None", "Inside", "Outside", "Cross" });
		this.comboBoxMinorTickMark.Location = new System.Drawing.Point(104, 30);
		this.comboBoxMinorTickMark.Name = "comboBoxMinorTickMark";
		this.comboBoxMinorTickMark.Size = new System.Drawing.Size(100, 21);
		this.comboBoxMinorTickMark.TabIndex = 3;
		this.comboBoxMinorTickMark.SelectedIndexChanged += new EventHandler(this.comboBoxMajorTickMark_SelectedIndexChanged);
		// 
		// comboBoxTickLabelPosition
		// 
		this.comboBoxTickLabelPosition.DropDownStyle = ComboBoxStyle.DropDownList;
		this.comboBoxTickLabelPosition.FormattingEnabled = true;
		this.comboBoxTickLabelPosition.Items.AddRange(new object[] { "None", "Low", "High", "Next to Axis" });
		this.comboBoxTickLabelPosition.Location = new System.Drawing.Point(104, 57);
		this.comboBoxTickLabelPosition.Name = "comboBoxTickLabelPosition";
		this.comboBoxTickLabelPosition.Size = new System.Drawing.Size(100, 21);
		this.comboBoxTickLabelPosition.TabIndex = 5;
		this.comboBoxTickLabelPosition.SelectedIndexChanged += new EventHandler(this.comboBoxMajorTickMark_SelectedIndexChanged);
		// 
		// comboBoxMajorTickMark
		// 
		this.comboBoxMajorTickMark.DropDownStyle = ComboBoxStyle.DropDownList;
		this.comboBoxMajorTickMark.FormattingEnabled = true;
		this.comboBoxMajorTickMark.Items.AddRange(new object[] { "None", "Inside", "Outside", "Cross" });
		this.comboBoxMajorTickMark.Location = new System.Drawing.Point(104, 3);
		this.comboBoxMajorTickMark.Name = "comboBoxMajorTickMark";
		this.comboBoxMajorTickMark.Size = new System.Drawing.Size(100, 21);
		this.comboBoxMajorTickMark.TabIndex = 1;
		this.comboBoxMajorTickMark.SelectedIndexChanged += new EventHandler(this.comboBoxMajorTickMark_SelectedIndexChanged);
		// 
		// labelTickLabelPosition
		// 
		this.labelTickLabelPosition.Anchor = AnchorStyles.Left;
		this.labelTickLabelPosition.AutoSize = true;
		this.labelTickLabelPosition.Location = new System.Drawing.Point(3, 61);
		this.labelTickLabelPosition.Name = "labelTickLabelPosition";
		this.labelTickLabelPosition.Size = new System.Drawing.Size(95, 13);
		this.labelTickLabelPosition.TabIndex = 4;
		this.labelTickLabelPosition.Text = "Tick label &position:";
		// 
		// labelMajorTickMark
		// 
		this.labelMajorTickMark.Anchor = AnchorStyles.Left;
		this.labelMajorTickMark.AutoSize = true;
		this.labelMajorTickMark.Location = new System.Drawing.Point(3, 7);
		this.labelMajorTickMark.Name = "labelMajorTickMark";
		this.labelMajorTickMark.Size = new System.Drawing.Size(87, 13);
		this.labelMajorTickMark.TabIndex = 0;
		this.labelMajorTickMark.Text = "Major tic&k marks:";
		// 
		// labelMinorTickMark
		// 
		this.labelMinorTickMark.Anchor = AnchorStyles.Left;
		this.labelMinorTickMark.AutoSize = true;
		this.labelMinorTickMark.Location = new System.Drawing.Point(3, 34);
		this.labelMinorTickMark.Name = "labelMinorTickMark";
		this.labelMinorTickMark.Size = new System.Drawing.Size(87, 13);
		this.labelMinorTickMark.TabIndex = 2;
		this.labelMinorTickMark.Text = "Minor tic&k marks:";
		// 
		// tableLayoutPanelScale
		// 
		this.tableLayoutPanelScale.AutoSize = true;
		this.tableLayoutPanelScale.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelScale.ColumnCount = 2;
		this.tableLayoutPanelScale.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelScale.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelScale.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
		this.tableLayoutPanelScale.Controls.Add(this.labelMajor, 0, 2);
		this.tableLayoutPanelScale.Controls.Add(this.labelMax, 0, 1);
		this.tableLayoutPanelScale.Controls.Add(this.labelMin, 0, 0);
		this.tableLayoutPanelScale.Controls.Add(this.labelMinor, 0, 3);
		this.tableLayoutPanelScale.Controls.Add(this.tableLayoutPanelMin, 1, 0);
		this.tableLayoutPanelScale.Controls.Add(this.tableLayoutPanelMax, 1, 1);
		this.tableLayoutPanelScale.Controls.Add(this.tableLayoutPanelMajor, 1, 2);
		this.tableLayoutPanelScale.Controls.Add(this.tableLayoutPanelMinor, 1, 3);
		this.tableLayoutPanelScale.Location = new System.Drawing.Point(11, 153);
		this.tableLayoutPanelScale.Name = "tableLayoutPanelScale";
		this.tableLayoutPanelScale.RowCount = 4;
		this.tableLayoutPanelScale.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelScale.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelScale.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelScale.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelScale.Size = new System.Drawing.Size(324, 92);
		this.tableLayoutPanelScale.TabIndex = 3;
		// 
		// labelMajor
		// 
		this.labelMajor.Anchor = AnchorStyles.Left;
		this.labelMajor.AutoSize = true;
		this.labelMajor.Location = new System.Drawing.Point(3, 51);
		this.labelMajor.Name = "labelMajor";
		this.labelMajor.Size = new System.Drawing.Size(56, 13);
		this.labelMajor.TabIndex = 4;
		this.labelMajor.Text = "Major unit:";
		// 
		// labelMax
		// 
		this.labelMax.Anchor = AnchorStyles.Left;
		this.labelMax.AutoSize = true;
		this.labelMax.Location = new System.Drawing.Point(3, 28);
		this.labelMax.Name = "labelMax";
		this.labelMax.Size = new System.Drawing.Size(54, 13);
		this.labelMax.TabIndex = 2;
		this.labelMax.Text = "Maximum:";
		// 
		// labelMin
		// 
		this.labelMin.Anchor = AnchorStyles.Left;
		this.labelMin.AutoSize = true;
		this.labelMin.Location = new System.Drawing.Point(3, 5);
		this.labelMin.Name = "labelMin";
		this.labelMin.Size = new System.Drawing.Size(51, 13);
		this.labelMin.TabIndex = 0;
		this.labelMin.Text = "Minimum:";
		// 
		// labelMinor
		// 
		this.labelMinor.Anchor = AnchorStyles.Left;
		this.labelMinor.AutoSize = true;
		this.labelMinor.Location = new System.Drawing.Point(3, 74);
		this.labelMinor.Name = "labelMinor";
		this.labelMinor.Size = new System.Drawing.Size(56, 13);
		this.labelMinor.TabIndex = 6;
		this.labelMinor.Text = "Minor unit:";
		// 
		// tableLayoutPanelMin
		// 
		this.tableLayoutPanelMin.AutoSize = true;
		this.tableLayoutPanelMin.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelMin.ColumnCount = 4;
		this.tableLayoutPanelMin.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelMin.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelMin.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelMin.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 40F));
		this.tableLayoutPanelMin.Controls.Add(this.radioButtonMinAuto, 0, 0);
		this.tableLayoutPanelMin.Controls.Add(this.radioButtonMinManual, 1, 0);
		this.tableLayoutPanelMin.Controls.Add(this.textBoxMin, 2, 0);
		this.tableLayoutPanelMin.Location = new System.Drawing.Point(62, 0);
		this.tableLayoutPanelMin.Margin = new Padding(0);
		this.tableLayoutPanelMin.Name = "tableLayoutPanelMin";
		this.tableLayoutPanelMin.RowCount = 1;
		this.tableLayoutPanelMin.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMin.Size = new System.Drawing.Size(262, 23);
		this.tableLayoutPanelMin.TabIndex = 1;
		// 
		// radioButtonMinAuto
		// 
		this.radioButtonMinAuto.AutoSize = true;
		this.radioButtonMinAuto.Location = new System.Drawing.Point(3, 3);
		this.radioButtonMinAuto.Name = "radioButtonMinAuto";
		this.radioButtonMinAuto.Size = new System.Drawing.Size(47, 17);
		this.radioButtonMinAuto.TabIndex = 0;
		this.radioButtonMinAuto.TabStop = true;
		this.radioButtonMinAuto.Text = "&Auto";
		this.radioButtonMinAuto.UseVisualStyleBackColor = true;
		this.radioButtonMinAuto.CheckedChanged += new EventHandler(this.radioButtonMinorAuto_CheckedChanged);
		// 
		// radioButtonMinManual
		// 
		this.radioButtonMinManual.AutoSize = true;
		this.radioButtonMinManual.Location = new System.Drawing.Point(56, 3);
		this.radioButtonMinManual.Name = "radioButtonMinManual";
		this.radioButtonMinManual.Size = new System.Drawing.Size(60, 17);
		this.radioButtonMinManual.TabIndex = 1;
		this.radioButtonMinManual.TabStop = true;
		this.radioButtonMinManual.Text = "&Manual";
		this.radioButtonMinManual.UseVisualStyleBackColor = true;
		this.radioButtonMinManual.CheckedChanged += new EventHandler(this.radioButtonMinorAuto_CheckedChanged);
		// 
		// textBoxMin
		// 
		this.textBoxMin.Location = new System.Drawing.Point(122, 0);
		this.textBoxMin.Margin = new Padding(3, 0, 0, 0);
		this.textBoxMin.Name = "textBoxMin";
		this.textBoxMin.Size = new System.Drawing.Size(100, 20);
		this.textBoxMin.TabIndex = 2;
		// 
		// tableLayoutPanelMax
		// 
		this.tableLayoutPanelMax.AutoSize = true;
		this.tableLayoutPanelMax.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelMax.ColumnCount = 4;
		this.tableLayoutPanelMax.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelMax.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelMax.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelMax.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 40F));
		this.tableLayoutPanelMax.Controls.Add(this.radioButtonMaxAuto, 0, 0);
		this.tableLayoutPanelMax.Controls.Add(this.radioButtonMaxManual, 1, 0);
		this.tableLayoutPanelMax.Controls.Add(this.textBoxMax, 2, 0);
		this.tableLayoutPanelMax.Location = new System.Drawing.Point(62, 23);
		this.tableLayoutPanelMax.Margin = new Padding(0);
		this.tableLayoutPanelMax.Name = "tableLayoutPanelMax";
		this.tableLayoutPanelMax.RowCount = 1;
		this.tableLayoutPanelMax.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMax.Size = new System.Drawing.Size(262, 23);
		this.tableLayoutPanelMax.TabIndex = 3;
		// 
		// radioButtonMaxAuto
		// 
		this.radioButtonMaxAuto.AutoSize = true;
		this.radioButtonMaxAuto.Location = new System.Drawing.Point(3, 3);
		this.radioButtonMaxAuto.Name = "radioButtonMaxAuto";
		this.radioButtonMaxAuto.Size = new System.Drawing.Size(47, 17);
		this.radioButtonMaxAuto.TabIndex = 0;
		this.radioButtonMaxAuto.TabStop = true;
		this.radioButtonMaxAuto.Text = "A&uto";
		this.radioButtonMaxAuto.UseVisualStyleBackColor = true;
		this.radioButtonMaxAuto.CheckedChanged += new EventHandler(this.radioButtonMinorAuto_CheckedChanged);
		// 
		// radioButtonMaxManual
		// 
		this.radioButtonMaxManual.AutoSize = true;
		this.radioButtonMaxManual.Location = new System.Drawing.Point(56, 3);
		this.radioButtonMaxManual.Name = "radioButtonMaxManual";
		this.radioButtonMaxManual.Size = new System.Drawing.Size(60, 17);
		this.radioButtonMaxManual.TabIndex = 1;
		this.radioButtonMaxManual.TabStop = true;
		this.radioButtonMaxManual.Text = "Ma&nual";
		this.radioButtonMaxManual.UseVisualStyleBackColor = true;
		this.radioButtonMaxManual.CheckedChanged += new EventHandler(this.radioButtonMinorAuto_CheckedChanged);
		// 
		// textBoxMax
		// 
		this.textBoxMax.Location = new System.Drawing.Point(122, 0);
		this.textBoxMax.Margin = new Padding(3, 0, 0, 0);
		this.textBoxMax.Name = "textBoxMax";
		this.textBoxMax.Size = new System.Drawing.Size(100, 20);
		this.textBoxMax.TabIndex = 2;
		// 
		// tableLayoutPanelMajor
		// 
		this.tableLayoutPanelMajor.AutoSize = true;
		this.tableLayoutPanelMajor.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelMajor.ColumnCount = 4;
		this.tableLayoutPanelMajor.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelMajor.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelMajor.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelMajor.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 40F));
		this.tableLayoutPanelMajor.Controls.Add(this.radioButtonMajorAuto, 0, 0);
		this.tableLayoutPanelMajor.Controls.Add(this.radioButtonMajorManual, 1, 0);
		this.tableLayoutPanelMajor.Controls.Add(this.textBoxMajor, 2, 0);
		this.tableLayoutPanelMajor.Location = new System.Drawing.Point(62, 46);
		this.tableLayoutPanelMajor.Margin = new Padding(0);
		this.tableLayoutPanelMajor.Name = "tableLayoutPanelMajor";
		this.tableLayoutPanelMajor.RowCount = 1;
		this.tableLayoutPanelMajor.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMajor.Size = new System.Drawing.Size(262, 23);
		this.tableLayoutPanelMajor.TabIndex = 5;
		// 
		// radioButtonMajorAuto
		// 
		this.radioButtonMajorAuto.AutoSize = true;
		this.radioButtonMajorAuto.Location = new System.Drawing.Point(3, 3);
		this.radioButtonMajorAuto.Name = "radioButtonMajorAuto";
		this.radioButtonMajorAuto.Size = new System.Drawing.Size(47, 17);
		this.radioButtonMajorAuto.TabIndex = 0;
		this.radioButtonMajorAuto.TabStop = true;
		this.radioButtonMajorAuto.Text = "Au&to";
		this.radioButtonMajorAuto.UseVisualStyleBackColor = true;
		this.radioButtonMajorAuto.CheckedChanged += new EventHandler(this.radioButtonMinorAuto_CheckedChanged);
		// 
		// radioButtonMajorManual
		// 
		this.radioButtonMajorManual.AutoSize = true;
		this.radioButtonMajorManual.Location = new System.Drawing.Point(56, 3);
		this.radioButtonMajorManual.Name = "radioButtonMajorManual";
		this.radioButtonMajorManual.Size = new System.Drawing.Size(60, 17);
		this.radioButtonMajorManual.TabIndex = 1;
		this.radioButtonMajorManual.TabStop = true;
		this.radioButtonMajorManual.Text = "Man&ual";
		this.radioButtonMajorManual.UseVisualStyleBackColor = true;
		this.radioButtonMajorManual.CheckedChanged += new EventHandler(this.radioButtonMinorAuto_CheckedChanged);
		// 
		// textBoxMajor
		// 
		this.textBoxMajor.Location = new System.Drawing.Point(122, 0);
		this.textBoxMajor.Margin = new Padding(3, 0, 0, 0);
		this.textBoxMajor.Name = "textBoxMajor";
		this.textBoxMajor.Size = new System.Drawing.Size(100, 20);
		this.textBoxMajor.TabIndex = 2;
		// 
		// tableLayoutPanelMinor
		// 
		this.tableLayoutPanelMinor.AutoSize = true;
		this.tableLayoutPanelMinor.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelMinor.ColumnCount = 4;
		this.tableLayoutPanelMinor.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelMinor.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelMinor.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelMinor.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 40F));
		this.tableLayoutPanelMinor.Controls.Add(this.textBoxMinor, 2, 0);
		this.tableLayoutPanelMinor.Controls.Add(this.radioButtonMinorManual, 1, 0);
		this.tableLayoutPanelMinor.Controls.Add(this.radioButtonMinorAuto, 0, 0);
		this.tableLayoutPanelMinor.Location = new System.Drawing.Point(62, 69);
		this.tableLayoutPanelMinor.Margin = new Padding(0);
		this.tableLayoutPanelMinor.Name = "tableLayoutPanelMinor";
		this.tableLayoutPanelMinor.RowCount = 1;
		this.tableLayoutPanelMinor.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMinor.Size = new System.Drawing.Size(262, 23);
		this.tableLayoutPanelMinor.TabIndex = 7;
		// 
		// textBoxMinor
		// 
		this.textBoxMinor.Location = new System.Drawing.Point(122, 0);
		this.textBoxMinor.Margin = new Padding(3, 0, 0, 0);
		this.textBoxMinor.Name = "textBoxMinor";
		this.textBoxMinor.Size = new System.Drawing.Size(100, 20);
		this.textBoxMinor.TabIndex = 2;
		// 
		// radioButtonMinorManual
		// 
		this.radioButtonMinorManual.AutoSize = true;
		this.radioButtonMinorManual.Location = new System.Drawing.Point(56, 3);
		this.radioButtonMinorManual.Name = "radioButtonMinorManual";
		this.radioButtonMinorManual.Size = new System.Drawing.Size(60, 17);
		this.radioButtonMinorManual.TabIndex = 1;
		this.radioButtonMinorManual.TabStop = true;
		this.radioButtonMinorManual.Text = "Man&ual";
		this.radioButtonMinorManual.UseVisualStyleBackColor = true;
		this.radioButtonMinorManual.CheckedChanged += new EventHandler(this.radioButtonMinorAuto_CheckedChanged);
		// 
		// radioButtonMinorAuto
		// 
		this.radioButtonMinorAuto.AutoSize = true;
		this.radioButtonMinorAuto.Location = new System.Drawing.Point(3, 3);
		this.radioButtonMinorAuto.Name = "radioButtonMinorAuto";
		this.radioButtonMinorAuto.Size = new System.Drawing.Size(47, 17);
		this.radioButtonMinorAuto.TabIndex = 0;
		this.radioButtonMinorAuto.TabStop = true;
		this.radioButtonMinorAuto.Text = "Aut&o";
		this.radioButtonMinorAuto.UseVisualStyleBackColor = true;
		this.radioButtonMinorAuto.CheckedChanged += new EventHandler(this.radioButtonMinorAuto_CheckedChanged);
		// 
		// tableLayoutPanelLogarithmic
		// 
		this.tableLayoutPanelLogarithmic.AutoSize = true;
		this.tableLayoutPanelLogarithmic.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelLogarithmic.ColumnCount = 5;
		this.tableLayoutPanelLogarithmic.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelLogarithmic.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 5F));
		this.tableLayoutPanelLogarithmic.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelLogarithmic.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelLogarithmic.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 40F));
		this.tableLayoutPanelLogarithmic.Controls.Add(this.checkBoxLogarithmic, 0, 0);
		this.tableLayoutPanelLogarithmic.Controls.Add(this.labelLogBase, 2, 0);
		this.tableLayoutPanelLogarithmic.Controls.Add(this.textBoxLogBase, 3, 0);
		this.tableLayoutPanelLogarithmic.Location = new System.Drawing.Point(11, 251);
		this.tableLayoutPanelLogarithmic.Name = "tableLayoutPanelLogarithmic";
		this.tableLayoutPanelLogarithmic.RowCount = 1;
		this.tableLayoutPanelLogarithmic.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelLogarithmic.Size = new System.Drawing.Size(221, 20);
		this.tableLayoutPanelLogarithmic.TabIndex = 4;
		// 
		// checkBoxLogarithmic
		// 
		this.checkBoxLogarithmic.Anchor = AnchorStyles.Left;
		this.checkBoxLogarithmic.AutoSize = true;
		this.checkBoxLogarithmic.Location = new System.Drawing.Point(6, 1);
		this.checkBoxLogarithmic.Margin = new Padding(6, 0, 0, 0);
		this.checkBoxLogarithmic.Name = "checkBoxLogarithmic";
		this.checkBoxLogarithmic.Size = new System.Drawing.Size(80, 17);
		this.checkBoxLogarithmic.TabIndex = 0;
		this.checkBoxLogarithmic.Text = "&Logarithmic";
		this.checkBoxLogarithmic.UseVisualStyleBackColor = true;
		this.checkBoxLogarithmic.CheckedChanged += new EventHandler(this.checkBoxLogarithmic_CheckedChanged);
		// 
		// labelLogBase
		// 
		this.labelLogBase.Anchor = AnchorStyles.Left;
		this.labelLogBase.AutoSize = true;
		this.labelLogBase.Location = new System.Drawing.Point(97, 3);
		this.labelLogBase.Margin = new Padding(6, 0, 3, 0);
		this.labelLogBase.Name = "labelLogBase";
		this.labelLogBase.Size = new System.Drawing.Size(34, 13);
		this.labelLogBase.TabIndex = 1;
		this.labelLogBase.Text = "&Base:";
		// 
		// textBoxLogBase
		// 
		this.textBoxLogBase.Location = new System.Drawing.Point(134, 0);
		this.textBoxLogBase.Margin = new Padding(0);
		this.textBoxLogBase.Name = "textBoxLogBase";
		this.textBoxLogBase.Size = new System.Drawing.Size(47, 20);
		this.textBoxLogBase.TabIndex = 2;
		// 
		// ChartAxisValuePanel
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.Controls.Add(this.tableLayoutPanelMain);
		this.Name = "PanelChartAxisValue";
		this.Size = new System.Drawing.Size(480, 480);
		this.tableLayoutPanelMain.ResumeLayout(false);
		this.tableLayoutPanelMain.PerformLayout();
		this.tableLayoutPanelCrosses.ResumeLayout(false);
		this.tableLayoutPanelCrosses.PerformLayout();
		this.tableLayoutPanelDisplayOptions.ResumeLayout(false);
		this.tableLayoutPanelDisplayOptions.PerformLayout();
		this.tableLayoutPanelOptions.ResumeLayout(false);
		this.tableLayoutPanelOptions.PerformLayout();
		this.tableLayoutPanelTickLabels.ResumeLayout(false);
		this.tableLayoutPanelTickLabels.PerformLayout();
		this.tableLayoutPanelScale.ResumeLayout(false);
		this.tableLayoutPanelScale.PerformLayout();
		this.tableLayoutPanelMin.ResumeLayout(false);
		this.tableLayoutPanelMin.PerformLayout();
		this.tableLayoutPanelMax.ResumeLayout(false);
		this.tableLayoutPanelMax.PerformLayout();
		this.tableLayoutPanelMajor.ResumeLayout(false);
		this.tableLayoutPanelMajor.PerformLayout();
		this.tableLayoutPanelMinor.ResumeLayout(false);
		this.tableLayoutPanelMinor.PerformLayout();
		this.tableLayoutPanelLogarithmic.ResumeLayout(false);
		this.tableLayoutPanelLogarithmic.PerformLayout();
		this.ResumeLayout(false);
	}
}
