/*
 * Lets the user edit a chart trendline's type, order, period, forecast distances, name, intercept
 * and display flags. SetTrendline stores the trendline and calls RunGuarded, and Apply copies the
 * trendline's values into the controls, then validates each input. The control event handlers pass
 * the sender to HandleAction. OnAction builds a TrendlineOptionsCommand carrying only the setting
 * that matches the sender, executes it, and calls UpdateFromTrendlineType to enable just the
 * controls that fit the current type. HandleChange caps the period and backward inputs from the
 * trendline's limits, so a trendline must be set before any of these run.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SpreadsheetGear.Charts;

internal class PanelChartTrendline : OptionsPanelBase
{
	public PanelChartTrendline() : this(null) {}
	internal PanelChartTrendline(WorkbookSetContext context) : base(context)
	{
		this.InitializeComponent();

		// Order is bounded 2 to 6, the same range the designer gives numericUpDownOrder.
		this.orderInput = CreateRangeValidator(this.numericUpDownOrder,
			Tone.Five, 2, 6);

		// Period starts at the designer's 2 to 255. HandleChange and UpdateFromTrendlineType then
		// lower the top to GetMaxPeriod.
		this.periodInput = CreateRangeValidator(this.numericUpDownPeriod,
			Tone.Five, 2, 255);

		this.forwardInput = CreateRangeValidator(this.textBoxForward,
			Tone.Four, 0, 0);

		// Backward starts with an open upper bound, and HandleChange later caps it at the
		// trendline's GetMaxBackward.
		this.backwardInput = CreateRangeValidator(this.textBoxBackward,
			Tone.One, 0, Double.MaxValue);

		this.nameInput = CreateValidator(this.textBoxName, true);
		// Empty text passes validation. In auto mode OnAction sends an empty name anyway.
		this.nameInput.SetAllowEmpty(true);

		this.interceptInput = CreateRangeValidator(this.textBoxIntercept,
			Tone.Zero, 0, 0);
	}

	//################################################################
	//################################################################
	//################################################################
	#region Node Implementation

	internal override void HandleChange(object sender,
		ChangeEventArgs e)
	{
		// Only the period spinner and the backward box get a maximum that depends on the
		// trendline. Any other sender leaves e unchanged.
		if (sender == this.numericUpDownPeriod)
		{
			e.SetMaximum(this.Limits.GetMaxPeriod());
		}
		else if (sender == this.textBoxBackward)
		{
			e.SetMaximum(this.Limits.GetMaxBackward());
		}
	}
	#endregion

	internal override void UpdateEnabled()
	{
		// The whole panel follows CanEditChartSheet. Each control is then narrowed by trendline
		// type.
		this.Enabled = this.HasChart;
		this.UpdateFromTrendlineType();
	}

	internal void SetTrendline(ITrendline trendline)
	{
		// Apply, OnAction, HandleChange and UpdateFromTrendlineType all dereference this field, so
		// they throw while it is null.
		this.trendline = trendline;
		base.RunGuarded();
	}

	internal override void Apply()
	{
		// Checking a button raises CheckedChanged, so the shared handler calls HandleAction while
		// values are being loaded. A type with no case leaves every type button unchanged.
		switch (this.trendline.Type)
		{
			case TrendlineType.Linear:
				this.radioButtonLinear.Checked = true;
				break;
			case TrendlineType.Polynomial:
				this.radioButtonPolynomial.Checked = true;
				break;
			case TrendlineType.Exponential:
				this.radioButtonExponential.Checked = true;
				break;
			case TrendlineType.Logarithmic:
				this.radioButtonLogarithmic.Checked = true;
				break;
			case TrendlineType.Power:
				this.radioButtonPower.Checked = true;
				break;
			case TrendlineType.MovingAvg:
				this.radioButtonMovingAverage.Checked = true;
				break;
		}

		// Exactly one button of each Auto/Manual pair is checked, which UpdateFromTrendlineType
		// relies on to enable the matching text box.
		if (this.trendline.NameIsAuto)
			this.radioButtonNameAuto.Checked = true;
		else
			this.radioButtonNameManual.Checked = true;

		if (this.trendline.InterceptIsAuto)
			this.radioButtonInterceptAuto.Checked = true;
		else
			this.radioButtonInterceptManual.Checked = true;

		this.checkBoxDisplayEquation.Checked = this.trendline.DisplayEquation;
		this.checkBoxDisplayRSquared.Checked = this.trendline.DisplayRSquared;
		// The inputs are validated only after every field holds the trendline's values, so each
		// parsed value matches the loaded text.
		this.orderInput.SetText(this.trendline.Order.ToString());
		this.periodInput.SetText(this.trendline.Period.ToString());
		this.forwardInput.SetText(this.trendline.Forward.ToString());
		this.backwardInput.SetText(this.trendline.Backward.ToString());
		this.interceptInput.SetText(this.trendline.Intercept.ToString());
		this.nameInput.SetText(this.trendline.Name);
		this.orderInput.ValidateInput();
		this.periodInput.ValidateInput();
		this.forwardInput.ValidateInput();
		this.backwardInput.ValidateInput();
		this.interceptInput.ValidateInput();
		this.nameInput.ValidateInput();
	}

	internal override void OnAction(object sender)
	{
		// One command is built per action. If the sender matches no branch, the command is still
		// executed, but none of its setters are called.
		ChartCommand.TrendlineOptionsCommand change = new ChartCommand.TrendlineOptionsCommand(
			this.Chart, this.trendline);

		if (sender == this.radioButtonExponential ||
			sender == this.radioButtonLinear ||
			sender == this.radioButtonLogarithmic ||
			sender == this.radioButtonMovingAverage ||
			sender == this.radioButtonPolynomial ||
			sender == this.radioButtonPower)
		{
			TrendlineType trendlineType;
			// The type comes from whichever button is checked now, not from the sender. If none of
			// the first five is checked, Power is chosen. For example, switching from Linear to
			// Polynomial unchecks Linear, and the shared handler drops that event. Polynomial's
			// checked event then arrives here, and this chain yields TrendlineType.Polynomial.
			if (this.radioButtonExponential.Checked)
				trendlineType = TrendlineType.Exponential;
			else if (this.radioButtonLinear.Checked)
				trendlineType = TrendlineType.Linear;
			else if (this.radioButtonLogarithmic.Checked)
				trendlineType = TrendlineType.Logarithmic;
			else if (this.radioButtonMovingAverage.Checked)
				trendlineType = TrendlineType.MovingAvg;
			else if (this.radioButtonPolynomial.Checked)
				trendlineType = TrendlineType.Polynomial;
			else
				trendlineType = TrendlineType.Power;

			change.SetTrendlineType(trendlineType);
		}
		else if (sender == this.numericUpDownOrder)
		{
			change.SetOrder(this.orderInput.GetParsedInteger());
		}
		else if (sender == this.numericUpDownPeriod)
		{
			change.SetPeriod(this.periodInput.GetParsedInteger());
		}
		else if (sender == this.textBoxForward)
		{
			change.SetForward(this.forwardInput.GetParsedValue());
		}
		else if (sender == this.textBoxBackward)
		{
			change.SetBackward(this.backwardInput.GetParsedValue());
		}
		else if (sender == this.radioButtonNameAuto ||
			sender == this.radioButtonNameManual ||
			sender == this.textBoxName)
		{
			// In auto mode the text box is ignored, and an empty name is passed with isAuto true.
			bool isAuto = this.radioButtonNameAuto.Checked;
			string name = isAuto ? "" : this.nameInput.GetText();
			change.SetName(name, isAuto);
		}
		else if (sender == this.radioButtonInterceptAuto ||
			sender == this.radioButtonInterceptManual ||
			sender == this.textBoxIntercept)
		{
			bool isAuto = this.radioButtonInterceptAuto.Checked;
			// In auto mode the intercept is passed as 0 with isAuto true. Manual mode uses the
			// value parsed from the text box.
			double value = isAuto ? 0 : this.interceptInput.GetParsedValue();
			change.SetIntercept(value, isAuto);
		}
		else if (sender == this.checkBoxDisplayEquation)
		{
			change.SetDisplayEquation(this.checkBoxDisplayEquation.Checked);
		}
		else if (sender == this.checkBoxDisplayRSquared)
		{
			change.SetDisplayRSquared(this.checkBoxDisplayRSquared.Checked);
		}

		this.ExecuteCommand(change);
		// Enabled states are refreshed after execution, so they reflect trendline.Type as it
		// stands once the command has run.
		this.UpdateFromTrendlineType();
	}

	internal override bool Validate(object sender)
	{
		return true;
	}

	internal override string GetTitle()
	{
		return "Select trendline options";
	}

	//################################################################
	//################################################################
	//################################################################
	#region Private Methods

	private IChart Chart { get { return this.GetActiveValidator().ActiveChart; } }
	private bool HasChart { get { return this.GetActiveValidator().CanEditChartSheet; } }
	/// <summary>
	/// This is a cast, not a conversion. It throws InvalidCastException if the trendline does not
	/// implement ITrendlineLimits.
	/// </summary>
	private ChartRecords.ITrendlineLimits Limits { get { return (ChartRecords.ITrendlineLimits)this.trendline; } }

	private void UpdateFromTrendlineType()
	{
		// By default the forecast, name and display controls are enabled, and order, period and
		// intercept are disabled. Logarithmic and Power keep these defaults. For example,
		// MovingAvg turns on the period spinner and turns off both forecast boxes and both display
		// check boxes.
		bool enabled = this.HasChart;
		bool canShowOrder = false;
		bool canShowPeriod = false;
		bool canShowForward = true;
		bool canShowLookFeel = true;
		bool canShowIntercept = false;
		bool canShowOptions = true;
		switch (this.trendline.Type)
		{
			case TrendlineType.Linear:
				canShowIntercept = true;
				break;
			case TrendlineType.Polynomial:
				canShowOrder = true;
				canShowIntercept = true;
				break;
			case TrendlineType.Exponential:
				canShowIntercept = true;
				break;
			case TrendlineType.MovingAvg:
				canShowPeriod = true;
				canShowForward = false;
				canShowOptions = false;
				break;
		}

		this.labelOrder.Enabled = this.numericUpDownOrder.Enabled = canShowOrder && enabled;
		this.labelPeriod.Enabled = this.numericUpDownPeriod.Enabled = canShowPeriod && enabled;
		// The period spinner's Maximum is read from the trendline only when the spinner is in use.
		if (canShowPeriod && enabled)
			this.numericUpDownPeriod.Maximum = this.Limits.GetMaxPeriod();
		this.labelForward.Enabled = this.textBoxForward.Enabled = canShowForward && enabled;
		// Backward shares the forward flag, so both forecast boxes are enabled or disabled
		// together.
		this.labelBackward.Enabled = this.textBoxBackward.Enabled = canShowForward && enabled;
		this.labelName.Enabled = this.radioButtonNameAuto.Enabled = this.radioButtonNameManual.Enabled = canShowLookFeel && enabled;
		// The name and intercept text boxes also require their Manual button. They stay disabled
		// in Auto mode even when the rest of the row is enabled.
		this.textBoxName.Enabled = canShowLookFeel && enabled & this.radioButtonNameManual.Checked;
		this.labelIntercept.Enabled = this.radioButtonInterceptAuto.Enabled = this.radioButtonInterceptManual.Enabled = canShowIntercept && enabled;
		this.textBoxIntercept.Enabled = canShowIntercept && enabled && this.radioButtonInterceptManual.Checked;
		this.checkBoxDisplayEquation.Enabled = this.checkBoxDisplayRSquared.Enabled = canShowOptions && enabled;
	}

	//################################################################
	//################################################################
	//################################################################
	#region Event Handlers

	private void checkBoxDisplayRSquared_CheckedChanged(object sender, System.EventArgs e)
	{
		// Shared by both display check boxes. It acts on both checking and unchecking, because
		// each box is a single on/off setting.
		this.HandleAction(sender);
	}

	private void radioButtonMovingAverage_CheckedChanged(object sender, System.EventArgs e)
	{
		// Shared by every type, name and intercept radio button. Switching within a group raises
		// CheckedChanged on the button being unchecked too, so only the newly checked button is
		// passed on. That gives one action per click.
		if (((RadioButton)sender).Checked)
			this.HandleAction(sender);
	}
	#endregion
	#endregion

	//################################################################
	//################################################################
	//################################################################
	#region Component Designer generated code
	/// <summary> 
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		// components stays null unless the designer assigns it, so it is disposed only when set.
		if( disposing && (this.components != null) )
		{
			this.components.Dispose();
		}
		base.Dispose( disposing );
	}
		
	#region Component Designer generated code

	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
		this.tableLayoutPanelOptions = new System.Windows.Forms.TableLayoutPanel();
		this.labelIntercept = new System.Windows.Forms.Label();
		this.labelName = new System.Windows.Forms.Label();
		this.tableLayoutPanelName = new System.Windows.Forms.TableLayoutPanel();
		this.radioButtonNameAuto = new System.Windows.Forms.RadioButton();
		this.radioButtonNameManual = new System.Windows.Forms.RadioButton();
		this.textBoxName = new System.Windows.Forms.TextBox();
		this.tableLayoutPanelIntercept = new System.Windows.Forms.TableLayoutPanel();
		this.radioButtonInterceptAuto = new System.Windows.Forms.RadioButton();
		this.radioButtonInterceptManual = new System.Windows.Forms.RadioButton();
		this.textBoxIntercept = new System.Windows.Forms.TextBox();
		this.tableLayoutPanelDisplay = new System.Windows.Forms.TableLayoutPanel();
		this.checkBoxDisplayEquation = new System.Windows.Forms.CheckBox();
		this.checkBoxDisplayRSquared = new System.Windows.Forms.CheckBox();
		this.lineLabelTrendlineType = new LineLabel();
		this.tableLayoutPanelTrendlineType = new System.Windows.Forms.TableLayoutPanel();
		this.radioButtonExponential = new System.Windows.Forms.RadioButton();
		this.radioButtonLinear = new System.Windows.Forms.RadioButton();
		this.radioButtonLogarithmic = new System.Windows.Forms.RadioButton();
		this.radioButtonPower = new System.Windows.Forms.RadioButton();
		this.radioButtonPolynomial = new System.Windows.Forms.RadioButton();
		this.radioButtonMovingAverage = new System.Windows.Forms.RadioButton();
		this.labelOrder = new System.Windows.Forms.Label();
		this.labelPeriod = new System.Windows.Forms.Label();
		this.numericUpDownOrder = new System.Windows.Forms.NumericUpDown();
		this.numericUpDownPeriod = new System.Windows.Forms.NumericUpDown();
		this.lineLabelForecast = new LineLabel();
		this.tableLayoutPanelForecast = new System.Windows.Forms.TableLayoutPanel();
		this.labelForward = new System.Windows.Forms.Label();
		this.textBoxForward = new System.Windows.Forms.TextBox();
		this.labelBackward = new System.Windows.Forms.Label();
		this.textBoxBackward = new System.Windows.Forms.TextBox();
		this.lineLabelOptions = new LineLabel();
		this.tableLayoutPanelMain.SuspendLayout();
		this.tableLayoutPanelOptions.SuspendLayout();
		this.tableLayoutPanelName.SuspendLayout();
		this.tableLayoutPanelIntercept.SuspendLayout();
		this.tableLayoutPanelDisplay.SuspendLayout();
		this.tableLayoutPanelTrendlineType.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.numericUpDownOrder)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.numericUpDownPeriod)).BeginInit();
		this.tableLayoutPanelForecast.SuspendLayout();
		this.SuspendLayout();
		this.tableLayoutPanelMain.ColumnCount = 1;
		this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100));
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelOptions, 0, 7);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelTrendlineType, 0, 0);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelTrendlineType, 0, 1);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelForecast, 0, 3);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelForecast, 0, 4);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelOptions, 0, 6);
		this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
		this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
		this.tableLayoutPanelMain.Margin = new System.Windows.Forms.Padding(0);
		this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
		this.tableLayoutPanelMain.Padding = new System.Windows.Forms.Padding(8, 5, 8, 8);
		this.tableLayoutPanelMain.RowCount = 8;
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 222F));
		this.tableLayoutPanelMain.Size = new System.Drawing.Size(480, 480);
		this.tableLayoutPanelMain.TabIndex = 0;
		// 
		// tableLayoutPanelOptions
		// 
		this.tableLayoutPanelOptions.AutoSize = true;
		this.tableLayoutPanelOptions.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelOptions.ColumnCount = 2;
		this.tableLayoutPanelOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelOptions.Controls.Add(this.labelIntercept, 0, 1);
		this.tableLayoutPanelOptions.Controls.Add(this.labelName, 0, 0);
		this.tableLayoutPanelOptions.Controls.Add(this.tableLayoutPanelName, 1, 0);
		this.tableLayoutPanelOptions.Controls.Add(this.tableLayoutPanelIntercept, 1, 1);
		this.tableLayoutPanelOptions.Controls.Add(this.tableLayoutPanelDisplay, 0, 3);
		this.tableLayoutPanelOptions.Location = new System.Drawing.Point(11, 260);
		this.tableLayoutPanelOptions.Name = "tableLayoutPanelOptions";
		this.tableLayoutPanelOptions.RowCount = 4;
		this.tableLayoutPanelOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelOptions.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 6F));
		this.tableLayoutPanelOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelOptions.Size = new System.Drawing.Size(400, 81);
		this.tableLayoutPanelOptions.TabIndex = 5;
		// 
		// labelIntercept
		// 
		this.labelIntercept.Anchor = AnchorStyles.Left;
		this.labelIntercept.AutoSize = true;
		this.labelIntercept.Location = new System.Drawing.Point(3, 28);
		this.labelIntercept.Name = "labelIntercept";
		this.labelIntercept.Size = new System.Drawing.Size(52, 13);
		this.labelIntercept.TabIndex = 2;
		this.labelIntercept.Text = "Intercept:";
		// 
		// labelName
		// 
		this.labelName.Anchor = AnchorStyles.Left;
		this.labelName.AutoSize = true;
		this.labelName.Location = new System.Drawing.Point(3, 5);
		this.labelName.Name = "labelName";
		this.labelName.Size = new System.Drawing.Size(38, 13);
		this.labelName.TabIndex = 0;
		this.labelName.Text = "Name:";
		// 
		// tableLayoutPanelName
		// 
		this.tableLayoutPanelName.AutoSize = true;
		this.tableLayoutPanelName.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelName.ColumnCount = 4;
		this.tableLayoutPanelName.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelName.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelName.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelName.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
		this.tableLayoutPanelName.Controls.Add(this.radioButtonNameAuto, 0, 0);
		this.tableLayoutPanelName.Controls.Add(this.radioButtonNameManual, 1, 0);
		this.tableLayoutPanelName.Controls.Add(this.textBoxName, 2, 0);
		this.tableLayoutPanelName.Location = new System.Drawing.Point(58, 0);
		this.tableLayoutPanelName.Margin = new System.Windows.Forms.Padding(0);
		this.tableLayoutPanelName.Name = "tableLayoutPanelName";
		this.tableLayoutPanelName.RowCount = 1;
		this.tableLayoutPanelName.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelName.Size = new System.Drawing.Size(342, 23);
		this.tableLayoutPanelName.TabIndex = 1;
		// 
		// radioButtonNameAuto
		// 
		this.radioButtonNameAuto.AutoSize = true;
		this.radioButtonNameAuto.Location = new System.Drawing.Point(3, 3);
		this.radioButtonNameAuto.Name = "radioButtonNameAuto";
		this.radioButtonNameAuto.Size = new System.Drawing.Size(47, 17);
		this.radioButtonNameAuto.TabIndex = 0;
		this.radioButtonNameAuto.TabStop = true;
		this.radioButtonNameAuto.Text = "A&uto";
		this.radioButtonNameAuto.UseVisualStyleBackColor = true;
		this.radioButtonNameAuto.CheckedChanged += new System.EventHandler(this.radioButtonMovingAverage_CheckedChanged);
		// 
		// radioButtonNameManual
		// 
		this.radioButtonNameManual.AutoSize = true;
		this.radioButtonNameManual.Location = new System.Drawing.Point(56, 3);
		this.radioButtonNameManual.Name = "radioButtonNameManual";
		this.radioButtonNameManual.Size = new System.Drawing.Size(60, 17);
		this.radioButtonNameManual.TabIndex = 1;
		this.radioButtonNameManual.TabStop = true;
		this.radioButtonNameManual.Text = "Ma&nual";
		this.radioButtonNameManual.UseVisualStyleBackColor = true;
		this.radioButtonNameManual.CheckedChanged += new System.EventHandler(this.radioButtonMovingAverage_CheckedChanged);
		// 
		// textBoxName
		// 
		this.textBoxName.Location = new System.Drawing.Point(122, 0);
		this.textBoxName.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
		this.textBoxName.Name = "textBoxName";
		this.textBoxName.Size = new System.Drawing.Size(180, 20);
		this.textBoxName.TabIndex = 2;
		// 
		// tableLayoutPanelIntercept
		// 
		this.tableLayoutPanelIntercept.AutoSize = true;
		this.tableLayoutPanelIntercept.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelIntercept.ColumnCount = 4;
		this.tableLayoutPanelIntercept.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelIntercept.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelIntercept.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelIntercept.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
		this.tableLayoutPanelIntercept.Controls.Add(this.radioButtonInterceptAuto, 0, 0);
		this.tableLayoutPanelIntercept.Controls.Add(this.radioButtonInterceptManual, 1, 0);
		this.tableLayoutPanelIntercept.Controls.Add(this.textBoxIntercept, 2, 0);
		this.tableLayoutPanelIntercept.Location = new System.Drawing.Point(58, 23);
		this.tableLayoutPanelIntercept.Margin = new System.Windows.Forms.Padding(0);
		this.tableLayoutPanelIntercept.Name = "tableLayoutPanelIntercept";
		this.tableLayoutPanelIntercept.RowCount = 1;
		this.tableLayoutPanelIntercept.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelIntercept.Size = new System.Drawing.Size(222, 23);
		this.tableLayoutPanelIntercept.TabIndex = 3;
		// 
		// radioButtonInterceptAuto
		// 
		this.radioButtonInterceptAuto.AutoSize = true;
		this.radioButtonInterceptAuto.Location = new System.Drawing.Point(3, 3);
		this.radioButtonInterceptAuto.Name = "radioButtonInterceptAuto";
		this.radioButtonInterceptAuto.Size = new System.Drawing.Size(47, 17);
		this.radioButtonInterceptAuto.TabIndex = 0;
		this.radioButtonInterceptAuto.TabStop = true;
		this.radioButtonInterceptAuto.Text = "Au&to";
		this.radioButtonInterceptAuto.UseVisualStyleBackColor = true;
		this.radioButtonInterceptAuto.CheckedChanged += new System.EventHandler(this.radioButtonMovingAverage_CheckedChanged);
		// 
		// radioButtonInterceptManual
		// 
		this.radioButtonInterceptManual.AutoSize = true;
		this.radioButtonInterceptManual.Location = new System.Drawing.Point(56, 3);
		this.radioButtonInterceptManual.Name = "radioButtonInterceptManual";
		this.radioButtonInterceptManual.Size = new System.Drawing.Size(60, 17);
		this.radioButtonInterceptManual.TabIndex = 1;
		this.radioButtonInterceptManual.TabStop = true;
		this.radioButtonInterceptManual.Text = "M&anual";
		this.radioButtonInterceptManual.UseVisualStyleBackColor = true;
		this.radioButtonInterceptManual.CheckedChanged += new System.EventHandler(this.radioButtonMovingAverage_CheckedChanged);
		// 
		// textBoxIntercept
		// 
		this.textBoxIntercept.Location = new System.Drawing.Point(122, 0);
		this.textBoxIntercept.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
		this.textBoxIntercept.Name = "textBoxIntercept";
		this.textBoxIntercept.Size = new System.Drawing.Size(60, 20);
		this.textBoxIntercept.TabIndex = 2;
		// 
		// tableLayoutPanelDisplay
		// 
		this.tableLayoutPanelDisplay.AutoSize = true;
		this.tableLayoutPanelDisplay.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelDisplay.ColumnCount = 2;
		this.tableLayoutPanelOptions.SetColumnSpan(this.tableLayoutPanelDisplay, 2);
		this.tableLayoutPanelDisplay.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelDisplay.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelDisplay.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
		this.tableLayoutPanelDisplay.Controls.Add(this.checkBoxDisplayEquation, 0, 0);
		this.tableLayoutPanelDisplay.Controls.Add(this.checkBoxDisplayRSquared, 1, 0);
		this.tableLayoutPanelDisplay.Location = new System.Drawing.Point(3, 55);
		this.tableLayoutPanelDisplay.Name = "tableLayoutPanelDisplay";
		this.tableLayoutPanelDisplay.RowCount = 1;
		this.tableLayoutPanelDisplay.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelDisplay.Size = new System.Drawing.Size(252, 23);
		this.tableLayoutPanelDisplay.TabIndex = 4;
		// 
		// checkBoxDisplayEquation
		// 
		this.checkBoxDisplayEquation.AutoSize = true;
		this.checkBoxDisplayEquation.Location = new System.Drawing.Point(3, 3);
		this.checkBoxDisplayEquation.Name = "checkBoxDisplayEquation";
		this.checkBoxDisplayEquation.Size = new System.Drawing.Size(104, 17);
		this.checkBoxDisplayEquation.TabIndex = 0;
		this.checkBoxDisplayEquation.Text = "Display &equation";
		this.checkBoxDisplayEquation.UseVisualStyleBackColor = true;
		this.checkBoxDisplayEquation.CheckedChanged += new System.EventHandler(this.checkBoxDisplayRSquared_CheckedChanged);
		// 
		// checkBoxDisplayRSquared
		// 
		this.checkBoxDisplayRSquared.AutoSize = true;
		this.checkBoxDisplayRSquared.Location = new System.Drawing.Point(113, 3);
		this.checkBoxDisplayRSquared.Name = "checkBoxDisplayRSquared";
		this.checkBoxDisplayRSquared.Size = new System.Drawing.Size(136, 17);
		this.checkBoxDisplayRSquared.TabIndex = 1;
		this.checkBoxDisplayRSquared.Text = "Display &r-squared value";
		this.checkBoxDisplayRSquared.UseVisualStyleBackColor = true;
		this.checkBoxDisplayRSquared.CheckedChanged += new System.EventHandler(this.checkBoxDisplayRSquared_CheckedChanged);
		// 
		// lineLabelTrendlineType
		// 
		this.lineLabelTrendlineType.Dock = System.Windows.Forms.DockStyle.Top;
		this.lineLabelTrendlineType.Location = new System.Drawing.Point(11, 8);
		this.lineLabelTrendlineType.Name = "lineLabelTrendlineType";
		this.lineLabelTrendlineType.Size = new System.Drawing.Size(458, 15);
		this.lineLabelTrendlineType.TabIndex = 0;
		this.lineLabelTrendlineType.TabStop = false;
		this.lineLabelTrendlineType.Text = "Trendline type";
		// 
		// tableLayoutPanelTrendlineType
		// 
		this.tableLayoutPanelTrendlineType.AutoSize = true;
		this.tableLayoutPanelTrendlineType.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelTrendlineType.ColumnCount = 5;
		this.tableLayoutPanelTrendlineType.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelTrendlineType.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 10F));
		this.tableLayoutPanelTrendlineType.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelTrendlineType.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelTrendlineType.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
		this.tableLayoutPanelTrendlineType.Controls.Add(this.radioButtonExponential, 0, 0);
		this.tableLayoutPanelTrendlineType.Controls.Add(this.radioButtonLinear, 0, 1);
		this.tableLayoutPanelTrendlineType.Controls.Add(this.radioButtonLogarithmic, 0, 2);
		this.tableLayoutPanelTrendlineType.Controls.Add(this.radioButtonPower, 0, 3);
		this.tableLayoutPanelTrendlineType.Controls.Add(this.radioButtonPolynomial, 0, 4);
		this.tableLayoutPanelTrendlineType.Controls.Add(this.radioButtonMovingAverage, 0, 5);
		this.tableLayoutPanelTrendlineType.Controls.Add(this.labelOrder, 2, 4);
		this.tableLayoutPanelTrendlineType.Controls.Add(this.labelPeriod, 2, 5);
		this.tableLayoutPanelTrendlineType.Controls.Add(this.numericUpDownOrder, 3, 4);
		this.tableLayoutPanelTrendlineType.Controls.Add(this.numericUpDownPeriod, 3, 5);
		this.tableLayoutPanelTrendlineType.Location = new System.Drawing.Point(11, 29);
		this.tableLayoutPanelTrendlineType.Name = "tableLayoutPanelTrendlineType";
		this.tableLayoutPanelTrendlineType.RowCount = 6;
		this.tableLayoutPanelTrendlineType.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelTrendlineType.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelTrendlineType.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelTrendlineType.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelTrendlineType.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelTrendlineType.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelTrendlineType.Size = new System.Drawing.Size(251, 141);
		this.tableLayoutPanelTrendlineType.TabIndex = 1;
		// 
		// radioButtonExponential
		// 
		this.radioButtonExponential.AutoSize = true;
		this.radioButtonExponential.Location = new System.Drawing.Point(3, 3);
		this.radioButtonExponential.Name = "radioButtonExponential";
		this.radioButtonExponential.Size = new System.Drawing.Size(80, 17);
		this.radioButtonExponential.TabIndex = 0;
		this.radioButtonExponential.TabStop = true;
		this.radioButtonExponential.Text = "E&xponential";
		this.radioButtonExponential.UseVisualStyleBackColor = true;
		this.radioButtonExponential.CheckedChanged += new System.EventHandler(this.radioButtonMovingAverage_CheckedChanged);
		// 
		// radioButtonLinear
		// 
		this.radioButtonLinear.AutoSize = true;
		this.radioButtonLinear.Location = new System.Drawing.Point(3, 26);
		this.radioButtonLinear.Name = "radioButtonLinear";
		this.radioButtonLinear.Size = new System.Drawing.Size(54, 17);
		this.radioButtonLinear.TabIndex = 1;
		this.radioButtonLinear.TabStop = true;
		this.radioButtonLinear.Text = "&Linear";
		this.radioButtonLinear.UseVisualStyleBackColor = true;
		this.radioButtonLinear.CheckedChanged += new System.EventHandler(this.radioButtonMovingAverage_CheckedChanged);
		// 
		// radioButtonLogarithmic
		// 
		this.radioButtonLogarithmic.AutoSize = true;
		this.radioButtonLogarithmic.Location = new System.Drawing.Point(3, 49);
		this.radioButtonLogarithmic.Name = "radioButtonLogarithmic";
		this.radioButtonLogarithmic.Size = new System.Drawing.Size(79, 17);
		this.radioButtonLogarithmic.TabIndex = 2;
		this.radioButtonLogarithmic.TabStop = true;
		this.radioButtonLogarithmic.Text = "L&ogarithmic";
		this.radioButtonLogarithmic.UseVisualStyleBackColor = true;
		this.radioButtonLogarithmic.CheckedChanged += new System.EventHandler(this.radioButtonMovingAverage_CheckedChanged);
		// 
		// radioButtonPower
		// 
		this.radioButtonPower.AutoSize = true;
		this.radioButtonPower.Location = new System.Drawing.Point(3, 72);
		this.radioButtonPower.Name = "radioButtonPower";
		this.radioButtonPower.Size = new System.Drawing.Size(55, 17);
		this.radioButtonPower.TabIndex = 3;
		this.radioButtonPower.TabStop = true;
		this.radioButtonPower.Text = "Po&wer";
		this.radioButtonPower.UseVisualStyleBackColor = true;
		this.radioButtonPower.CheckedChanged += new System.EventHandler(this.radioButtonMovingAverage_CheckedChanged);
		// 
		// radioButtonPolynomial
		// 
		this.radioButtonPolynomial.AutoSize = true;
		this.radioButtonPolynomial.Location = new System.Drawing.Point(3, 95);
		this.radioButtonPolynomial.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
		this.radioButtonPolynomial.Name = "radioButtonPolynomial";
		this.radioButtonPolynomial.Size = new System.Drawing.Size(75, 17);
		this.radioButtonPolynomial.TabIndex = 4;
		this.radioButtonPolynomial.TabStop = true;
		this.radioButtonPolynomial.Text = "&Polynomial";
		this.radioButtonPolynomial.UseVisualStyleBackColor = true;
		this.radioButtonPolynomial.CheckedChanged += new System.EventHandler(this.radioButtonMovingAverage_CheckedChanged);
		// 
		// radioButtonMovingAverage
		// 
		this.radioButtonMovingAverage.AutoSize = true;
		this.radioButtonMovingAverage.Location = new System.Drawing.Point(3, 118);
		this.radioButtonMovingAverage.Name = "radioButtonMovingAverage";
		this.radioButtonMovingAverage.Size = new System.Drawing.Size(103, 17);
		this.radioButtonMovingAverage.TabIndex = 7;
		this.radioButtonMovingAverage.TabStop = true;
		this.radioButtonMovingAverage.Text = "&Moving Average";
		this.radioButtonMovingAverage.UseVisualStyleBackColor = true;
		this.radioButtonMovingAverage.CheckedChanged += new System.EventHandler(this.radioButtonMovingAverage_CheckedChanged);
		// 
		// labelOrder
		// 
		this.labelOrder.Anchor = AnchorStyles.Left;
		this.labelOrder.AutoSize = true;
		this.labelOrder.Location = new System.Drawing.Point(122, 97);
		this.labelOrder.Name = "labelOrder";
		this.labelOrder.Size = new System.Drawing.Size(36, 13);
		this.labelOrder.TabIndex = 5;
		this.labelOrder.Text = "Or&der:";
		// 
		// labelPeriod
		// 
		this.labelPeriod.Anchor = AnchorStyles.Left;
		this.labelPeriod.AutoSize = true;
		this.labelPeriod.Location = new System.Drawing.Point(122, 121);
		this.labelPeriod.Name = "labelPeriod";
		this.labelPeriod.Size = new System.Drawing.Size(40, 13);
		this.labelPeriod.TabIndex = 8;
		this.labelPeriod.Text = "P&eriod:";
		// 
		// numericUpDownOrder
		// 
		this.numericUpDownOrder.Anchor = AnchorStyles.Left;
		this.numericUpDownOrder.Location = new System.Drawing.Point(168, 95);
		this.numericUpDownOrder.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
		this.numericUpDownOrder.Maximum = new decimal(new int[] {
																	6,
																	0,
																	0,
																	0});
		this.numericUpDownOrder.Minimum = new decimal(new int[] {
																	2,
																	0,
																	0,
																	0});
		this.numericUpDownOrder.Name = "numericUpDownOrder";
		this.numericUpDownOrder.Size = new System.Drawing.Size(60, 20);
		this.numericUpDownOrder.TabIndex = 6;
		this.numericUpDownOrder.Value = new decimal(new int[] {
																  2,
																  0,
																  0,
																  0});
		// 
		// numericUpDownPeriod
		// 
		this.numericUpDownPeriod.Anchor = AnchorStyles.Left;
		this.numericUpDownPeriod.Location = new System.Drawing.Point(168, 118);
		this.numericUpDownPeriod.Maximum = new decimal(new int[] {
																	 255,
																	 0,
																	 0,
																	 0});
		this.numericUpDownPeriod.Minimum = new decimal(new int[] {
																	 2,
																	 0,
																	 0,
																	 0});
		this.numericUpDownPeriod.Name = "numericUpDownPeriod";
		this.numericUpDownPeriod.Size = new System.Drawing.Size(60, 20);
		this.numericUpDownPeriod.TabIndex = 9;
		this.numericUpDownPeriod.Value = new decimal(new int[] {
																   2,
																   0,
																   0,
																   0});
		// 
		// lineLabelForecast
		// 
		this.lineLabelForecast.Dock = System.Windows.Forms.DockStyle.Top;
		this.lineLabelForecast.Location = new System.Drawing.Point(11, 181);
		this.lineLabelForecast.Name = "lineLabelForecast";
		this.lineLabelForecast.Size = new System.Drawing.Size(458, 15);
		this.lineLabelForecast.TabIndex = 2;
		this.lineLabelForecast.Text = "Forecast";
		// 
		// tableLayoutPanelForecast
		// 
		this.tableLayoutPanelForecast.AutoSize = true;
		this.tableLayoutPanelForecast.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelForecast.ColumnCount = 6;
		this.tableLayoutPanelForecast.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelForecast.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelForecast.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 15F));
		this.tableLayoutPanelForecast.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelForecast.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelForecast.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
		this.tableLayoutPanelForecast.Controls.Add(this.labelForward, 0, 0);
		this.tableLayoutPanelForecast.Controls.Add(this.textBoxForward, 1, 0);
		this.tableLayoutPanelForecast.Controls.Add(this.labelBackward, 3, 0);
		this.tableLayoutPanelForecast.Controls.Add(this.textBoxBackward, 4, 0);
		this.tableLayoutPanelForecast.Location = new System.Drawing.Point(11, 202);
		this.tableLayoutPanelForecast.Name = "tableLayoutPanelForecast";
		this.tableLayoutPanelForecast.RowCount = 1;
		this.tableLayoutPanelForecast.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelForecast.Size = new System.Drawing.Size(282, 26);
		this.tableLayoutPanelForecast.TabIndex = 3;
		// 
		// labelForward
		// 
		this.labelForward.Anchor = AnchorStyles.Left;
		this.labelForward.AutoSize = true;
		this.labelForward.Location = new System.Drawing.Point(3, 6);
		this.labelForward.Name = "labelForward";
		this.labelForward.Size = new System.Drawing.Size(48, 13);
		this.labelForward.TabIndex = 0;
		this.labelForward.Text = "&Forward:";
		// 
		// textBoxForward
		// 
		this.textBoxForward.Location = new System.Drawing.Point(57, 3);
		this.textBoxForward.Name = "textBoxForward";
		this.textBoxForward.Size = new System.Drawing.Size(60, 20);
		this.textBoxForward.TabIndex = 1;
		// 
		// labelBackward
		// 
		this.labelBackward.Anchor = AnchorStyles.Left;
		this.labelBackward.AutoSize = true;
		this.labelBackward.Location = new System.Drawing.Point(138, 6);
		this.labelBackward.Name = "labelBackward";
		this.labelBackward.Size = new System.Drawing.Size(55, 13);
		this.labelBackward.TabIndex = 2;
		this.labelBackward.Text = "&Backward";
		// 
		// textBoxBackward
		// 
		this.textBoxBackward.Location = new System.Drawing.Point(199, 3);
		this.textBoxBackward.Name = "textBoxBackward";
		this.textBoxBackward.Size = new System.Drawing.Size(60, 20);
		this.textBoxBackward.TabIndex = 3;
		// 
		// lineLabelOptions
		// 
		this.lineLabelOptions.Dock = System.Windows.Forms.DockStyle.Top;
		this.lineLabelOptions.Location = new System.Drawing.Point(11, 239);
		this.lineLabelOptions.Name = "lineLabelOptions";
		this.lineLabelOptions.Size = new System.Drawing.Size(458, 15);
		this.lineLabelOptions.TabIndex = 4;
		this.lineLabelOptions.Text = "Options";
		// 
		// PanelChartTrendline
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.Controls.Add(this.tableLayoutPanelMain);
		this.Name = "PanelChartTrendline";
		this.Size = new System.Drawing.Size(480, 480);
		this.tableLayoutPanelMain.ResumeLayout(false);
		this.tableLayoutPanelMain.PerformLayout();
		this.tableLayoutPanelOptions.ResumeLayout(false);
		this.tableLayoutPanelOptions.PerformLayout();
		this.tableLayoutPanelName.ResumeLayout(false);
		this.tableLayoutPanelName.PerformLayout();
		this.tableLayoutPanelIntercept.ResumeLayout(false);
		this.tableLayoutPanelIntercept.PerformLayout();
		this.tableLayoutPanelDisplay.ResumeLayout(false);
		this.tableLayoutPanelDisplay.PerformLayout();
		this.tableLayoutPanelTrendlineType.ResumeLayout(false);
		this.tableLayoutPanelTrendlineType.PerformLayout();
		((System.ComponentModel.ISupportInitialize)(this.numericUpDownOrder)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.numericUpDownPeriod)).EndInit();
		this.tableLayoutPanelForecast.ResumeLayout(false);
		this.tableLayoutPanelForecast.PerformLayout();
		this.ResumeLayout(false);

	}
	#endregion

	/// <summary>
	/// The trendline being edited. It is assigned by SetTrendline and read for its type, values and
	/// limits.
	/// </summary>
	private ITrendline trendline;
	/// <summary>
	/// Each NumericInput is bound to one control. Apply loads and validates its text, and OnAction
	/// reads the parsed number from it.
	/// </summary>
	private NumericInput orderInput;
	private NumericInput periodInput;
	private NumericInput forwardInput;
	private NumericInput backwardInput;
	private NumericInput interceptInput;
	/// <summary>
	/// Holds the manual name text. It is read only when Name Manual is checked.
	/// </summary>
	private TextBoxBinding nameInput;
	private System.ComponentModel.IContainer components = null;
	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
	private LineLabel lineLabelTrendlineType;
	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelTrendlineType;
	private System.Windows.Forms.RadioButton radioButtonExponential;
	private System.Windows.Forms.RadioButton radioButtonLinear;
	private System.Windows.Forms.RadioButton radioButtonLogarithmic;
	private System.Windows.Forms.RadioButton radioButtonPower;
	private System.Windows.Forms.RadioButton radioButtonPolynomial;
	private System.Windows.Forms.RadioButton radioButtonMovingAverage;
	private System.Windows.Forms.Label labelOrder;
	private System.Windows.Forms.Label labelPeriod;
	private System.Windows.Forms.NumericUpDown numericUpDownOrder;
	private System.Windows.Forms.NumericUpDown numericUpDownPeriod;
	private LineLabel lineLabelForecast;
	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelForecast;
	private System.Windows.Forms.Label labelForward;
	private System.Windows.Forms.TextBox textBoxForward;
	private System.Windows.Forms.Label labelBackward;
	private System.Windows.Forms.TextBox textBoxBackward;
	private LineLabel lineLabelOptions;
	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelOptions;
	private System.Windows.Forms.Label labelIntercept;
	private System.Windows.Forms.Label labelName;
	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelName;
	private System.Windows.Forms.RadioButton radioButtonNameAuto;
	private System.Windows.Forms.RadioButton radioButtonNameManual;
	private System.Windows.Forms.TextBox textBoxName;
	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelIntercept;
	private System.Windows.Forms.RadioButton radioButtonInterceptAuto;
	private System.Windows.Forms.RadioButton radioButtonInterceptManual;
	private System.Windows.Forms.TextBox textBoxIntercept;
	private System.Windows.Forms.CheckBox checkBoxDisplayEquation;
	private System.Windows.Forms.CheckBox checkBoxDisplayRSquared;
	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelDisplay;
	#endregion
}
