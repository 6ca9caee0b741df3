/*
 * Edits a chart's category axis through a Windows Forms panel. SetAxis stores the axis, Apply
 * copies its display, tick, spacing and crossing settings into the controls, and control events go
 * through HandleAction into OnAction, which turns the changed control into one chart command and
 * runs it with ExecuteCommand. UpdateState enables the manual spacing and custom crossing text
 * boxes only when their radio button is chosen and the sheet can be edited, and shows the
 * between-categories checkbox only when the axis supports it. An axis must be set before Apply or
 * OnAction, since they read every setting through it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SpreadsheetGear.Charts;

internal class AxisCategoryOptionsPanel : OptionsPanelBase
{
	#region Public Constructor

	public AxisCategoryOptionsPanel() : this(null) { }

	#endregion

	#region Internal Constructor

	internal AxisCategoryOptionsPanel(WorkbookSetContext context) : base(context)
	{
		this.InitializeComponent();

		// Spacings and the crossing value are limited to 1 through 2147483646. Spacings are read
		// back with GetParsedInteger, so the upper bound keeps them within int range.
		double min = 1.0;
		double max = 2147483646.0;
		// The crossing value is later read as a double with GetParsedValue, while both spacings
		// are read with GetParsedInteger.
		this.ctrlTickFrequency = this.CreateRangeValidator(this.textBoxTickMarkSpacing, Tone.Five, min, max);
		this.ctrlTickLabelFrequency = this.CreateRangeValidator(this.textBoxTickLabelSpacing, Tone.Five, min, max);
		this.ctrlCrossesAt = this.CreateRangeValidator(this.textBoxCrosses, Tone.One, min, max);
	}

	#endregion

	#region Internal Methods (override)

	/// <summary>
	/// UpdateState follows so the two text boxes and the between-categories checkbox match the new
	/// editing permission and radio selections when the panel is enabled again.
	/// </summary>
	internal override void UpdateEnabled()
	{
		this.Enabled = this.CanSetOptions;
		this.UpdateState();
	}

	/// <summary>
	/// Stores the axis that the other members read. It must be an AxisAdapter, because the xAxis
	/// cast throws otherwise.
	/// </summary>
	internal void SetAxis(IAxis axis)
	{
		this.axis = axis;
		base.RunGuarded();
	}

	/// <summary>
	/// Each combo's SelectedIndex is the enum value cast to int, so each combo's item order must
	/// match its enum's numeric order; for example, a MajorTickMark of value 2 selects index 2, the
	/// item listed third. Setting these controls raises their change events, which reach
	/// HandleAction.
	/// </summary>
	internal override void Apply()
	{
		this.checkBoxHasAxis.Checked              = this.xAxis.IsVisible();
		this.checkBoxHasMajorGridlines.Checked    = this.Axis.HasMajorGridlines;
		this.checkBoxHasMinorGridlines.Checked    = this.Axis.HasMinorGridlines;
		this.checkBoxReversed.Checked             = this.Axis.ReversePlotOrder;
		this.comboBoxMajorTickMark.SelectedIndex  = (int)this.Axis.MajorTickMark;
		this.comboBoxMinorTickMark.SelectedIndex  = (int)this.Axis.MinorTickMark;
		this.comboBoxTickLabelPosition.SelectedIndex = (int)this.Axis.TickLabelPosition;

		this.ctrlTickFrequency.SetText(this.Axis.TickMarkSpacing.ToString());
		this.ctrlTickLabelFrequency.SetText(this.Axis.TickLabelSpacing.ToString());
		// Only one radio of the pair is set. The other clears because radio buttons in the same
		// container are mutually exclusive.
		if (this.Axis.TickLabelSpacingIsAuto)
			this.radioButtonTickLabelSpacingAuto.Checked = true;
		else
			this.radioButtonTickLabelSpacingManual.Checked = true;

		this.ctrlCrossesAt.SetText(this.Axis.CrossesAt.ToString());
		// An AxisCrosses value not listed here leaves the radio buttons as they were.
		switch (this.Axis.Crosses)
		{
			case AxisCrosses.Automatic:
				this.radioButtonCrossesAuto.Checked = true;
				break;
			case AxisCrosses.Custom:
				this.radioButtonCrossesCustom.Checked = true;
				break;
			case AxisCrosses.Maximum:
				this.radioButtonCrossesMax.Checked = true;
				break;
			case AxisCrosses.Minimum:
				this.radioButtonCrossesMin.Checked = true;
				break;
		}

		// The checkbox is loaded only when crossing between categories is supported. Otherwise it
		// keeps its previous state, and UpdateState hides it.
		if (this.XAxisHasCrossBetween)
			this.checkBoxCrossBetween.Checked = this.Axis.AxisBetweenCategories;

		// Validation runs after all three texts are set, so each NumericInput checks the text just
		// loaded.
		this.ctrlTickFrequency.ValidateInput();
		this.ctrlTickLabelFrequency.ValidateInput();
		this.ctrlCrossesAt.ValidateInput();
	}

	/// <summary>
	/// Maps the sender to one of three command groups, and a sender outside all groups does
	/// nothing. In the first group the else-if chain sets only the property whose control changed,
	/// so each event yields a command carrying one change.
	/// </summary>
	internal override void OnAction(object sender)
	{
		bool hasAxis  = sender == checkBoxHasAxis;
		bool hasMajor = sender == checkBoxHasMajorGridlines;
		bool hasMinor = sender == checkBoxHasMinorGridlines;
		bool reversed = sender == checkBoxReversed;
		bool major    = sender == comboBoxMajorTickMark;
		bool minor    = sender == comboBoxMinorTickMark;
		bool position = sender == comboBoxTickLabelPosition;
		bool tickFreq = sender == textBoxTickMarkSpacing;
		bool labelFreq = sender == this.radioButtonTickLabelSpacingAuto ||
		                 sender == this.radioButtonTickLabelSpacingManual ||
		                 sender == this.textBoxTickLabelSpacing;
		bool crossesAt = sender == this.radioButtonCrossesAuto ||
						 sender == this.radioButtonCrossesMax ||
						 sender == this.radioButtonCrossesMin ||
						 sender == this.radioButtonCrossesCustom ||
						 sender == this.textBoxCrosses;
		bool crossesBetween = sender == this.checkBoxCrossBetween;
		if (hasAxis | hasMajor | hasMinor | reversed | major | minor | position)
		{
			ChartCommand.AxisElementOptionsCommand cmd = new ChartCommand.AxisElementOptionsCommand(this.Chart, this.Axis);
			if (hasAxis) cmd.SetHasAxis(this.checkBoxHasAxis.Checked);
			else if (hasMajor) cmd.SetMajorGridlines(this.checkBoxHasMajorGridlines.Checked);
			else if (hasMinor) cmd.SetMinorGridlines(this.checkBoxHasMinorGridlines.Checked);
			else if (reversed) cmd.SetReversePlotOrder(this.checkBoxReversed.Checked);
			else if (major)    cmd.SetMajorTickMark((TickMark)this.comboBoxMajorTickMark.SelectedIndex);
			else if (minor)    cmd.SetMinorTickMark((TickMark)this.comboBoxMinorTickMark.SelectedIndex);
			else if (position) cmd.SetTickLabelPosition((TickLabelPosition)this.comboBoxTickLabelPosition.SelectedIndex);
			this.ExecuteCommand(cmd);
		}
		else if (tickFreq | labelFreq)
		{
			ChartCommand.AxisCategoryScaleCommand cmd = new ChartCommand.AxisCategoryScaleCommand(this.Chart, this.Axis);
			if (tickFreq)
			{
				// ValidateInput comes before GetParsedInteger so the value read is the validated one.
				this.ctrlTickFrequency.ValidateInput();
				cmd.SetTickMarkSpacing(this.ctrlTickFrequency.GetParsedInteger());
			}
			if (labelFreq)
			{
				this.ctrlTickLabelFrequency.ValidateInput();
				// Passing the Auto radio state lets one command switch between automatic and
				// manual label spacing. The typed value is sent even when Auto is chosen.
				cmd.SetTickLabelSpacing(this.ctrlTickLabelFrequency.GetParsedInteger(), this.radioButtonTickLabelSpacingAuto.Checked);
			}
			this.ExecuteCommand(cmd);
			// Enables or disables the label spacing text box to match the radio just chosen.
			this.UpdateState();
		}
		else if (crossesAt | crossesBetween)
		{
			// The crossing type comes from whichever radio is checked, not from the sender, so a
			// text box edit re-sends the current type with the new value. If none of Auto, Maximum
			// or Minimum is checked, it falls back to Custom.
			this.ctrlCrossesAt.ValidateInput();

			AxisCrosses crosses;
			if (this.radioButtonCrossesAuto.Checked) crosses = AxisCrosses.Automatic;
			else if (this.radioButtonCrossesMax.Checked) crosses = AxisCrosses.Maximum;
			else if (this.radioButtonCrossesMin.Checked) crosses = AxisCrosses.Minimum;
			else crosses = AxisCrosses.Custom;

			// The parsed value is sent with every crossing type; for example, choosing Minimum
			// still passes whatever number the Custom box holds.
			double crossesAtValue = this.ctrlCrossesAt.GetParsedValue();

			ChartCommand.AxisCrossesCommand cmd = new ChartCommand.AxisCrossesCommand(this.Chart, this.Axis, crosses, crossesAtValue);
			// AxisBetweenCategories is written only when the checkbox itself changed, so radio or
			// value edits leave it alone.
			if (crossesBetween)
				cmd.SetAxisBetweenCategories(this.checkBoxCrossBetween.Checked);
			this.ExecuteCommand(cmd);
			// Enables the custom crossing text box only while Custom is checked.
			this.UpdateState();
		}
	}

	internal override string GetTitle()
	{
		return "Select or enter category axis options";
	}
	#endregion

	#region Private Methods
	private IAxis Axis { get { return this.axis; } }
	/// <summary>
	/// A hard cast that throws InvalidCastException if the axis is another IAxis type. A null axis
	/// yields null, and the next member call on it fails.
	/// </summary>
	private AxisAdapter xAxis { get { return (AxisAdapter)this.axis; } }
	private IChart Chart { get { return this.ChartController; } }
	/// <summary>
	/// The chart comes from the axis adapter, so Chart and ChartController are usable only after
	/// SetAxis.
	/// </summary>
	private ChartAdapter ChartController { get { return this.xAxis.GetChart(); } }
	/// <summary>
	/// Read fresh from the active validator on each access, so permission changes show up on the
	/// next UpdateEnabled or UpdateState.
	/// </summary>
	private bool CanSetOptions { get { return this.GetActiveValidator().CanEditChartSheet; } }
	/// <summary>
	/// True only when the axis group's chart groups support crossing between categories and the
	/// categories are not multi-level. It controls both loading and showing the between-categories
	/// checkbox.
	/// </summary>
	private bool XAxisHasCrossBetween { get { return this.xAxis.GetGroupInfo().SupportsBetweenCategories() && this.xAxis.GetAxisGroup(false).HasNoCategoryBinding(); } }
	/// <summary>
	/// Each call re-evaluates XAxisHasCrossBetween, so the checkbox visibility follows the axis's
	/// current chart groups.
	/// </summary>
	private void UpdateState()
	{
		bool canSetOptions = this.CanSetOptions;
		// For example, with Manual checked but CanSetOptions false, the box stays disabled.
		this.textBoxTickLabelSpacing.Enabled = this.radioButtonTickLabelSpacingManual.Checked & canSetOptions;
		this.textBoxCrosses.Enabled = this.radioButtonCrossesCustom.Checked & canSetOptions;
		this.checkBoxCrossBetween.Visible = this.XAxisHasCrossBetween;
	}

	#endregion

	#region Private Methods (event handlers)

	/// <summary>
	/// Shared by all five checkboxes in InitializeComponent, including HasAxis and CrossBetween.
	/// OnAction tells them apart by sender.
	/// </summary>
	private void checkBoxHasMinorGridlines_CheckedChanged(object sender, System.EventArgs e)
	{
		this.HandleAction(sender);
	}

	/// <summary>
	/// Wired to every radio button in both groups. A switch raises CheckedChanged on the button
	/// being cleared and on the one being set, and only the newly checked one passes this test, so
	/// each switch yields a single action.
	/// </summary>
	private void radioButtonTickLabelSpacingManual_CheckedChanged(object sender, System.EventArgs e)
	{
		if (((RadioButton)sender).Checked)
			this.HandleAction(sender);
	}

	/// <summary>
	/// Handles all three combo boxes, including the minor tick mark and tick label position lists.
	/// </summary>
	private void comboBoxMajorTickMark_SelectedIndexChanged(object sender, System.EventArgs e)
	{
		this.HandleAction(sender);
	}

	#endregion

	#region Private Dispose, InitComponents

	/// <summary>
	/// Disposes the designer components only on explicit disposal, then lets the base class release
	/// the rest.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		if( disposing && components != null)
			components.Dispose();
		base.Dispose( disposing );
	}

	#endregion

	#region Private Member Variables

	/// <summary>
	/// Null until SetAxis is called.
	/// </summary>
	private IAxis axis;
	/// <summary>
	/// Created in the constructor around their text boxes. Apply writes text into them, and
	/// OnAction reads validated, parsed values back from them.
	/// </summary>
	private NumericInput ctrlTickFrequency;
	private NumericInput ctrlTickLabelFrequency;
	private NumericInput ctrlCrossesAt;

	#endregion

	#region Dispose, Designer code

	private System.ComponentModel.IContainer components = null;
	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
	private LineLabel lineLabelDisplayOptions;
	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelOptions2;
	private System.Windows.Forms.CheckBox checkBoxHasAxis;
	private System.Windows.Forms.CheckBox checkBoxHasMajorGridlines;
	private System.Windows.Forms.CheckBox checkBoxReversed;
	private LineLabel lineLabelScale;
	private System.Windows.Forms.Label labelMajorTickMark;
	private System.Windows.Forms.Label labelTickLabelPosition;
	private System.Windows.Forms.ComboBox comboBoxMajorTickMark;
	private System.Windows.Forms.ComboBox comboBoxTickLabelPosition;
	private System.Windows.Forms.Label labelTickMarkSpacing;
	private System.Windows.Forms.Label labelTickLabelSpacing;
	private System.Windows.Forms.RadioButton radioButtonTickLabelSpacingAuto;
	private System.Windows.Forms.RadioButton radioButtonTickLabelSpacingManual;
	private System.Windows.Forms.TextBox textBoxTickMarkSpacing;
	private System.Windows.Forms.TextBox textBoxTickLabelSpacing;
	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelCrosses;
	private System.Windows.Forms.RadioButton radioButtonCrossesAuto;
	private System.Windows.Forms.RadioButton radioButtonCrossesMax;
	private System.Windows.Forms.RadioButton radioButtonCrossesCustom;
	private System.Windows.Forms.TextBox textBoxCrosses;
	private LineLabel lineLabelCrosses;
	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelOptions;
	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelDisplayOptions;
	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelTickLabelSpacing;
	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelScale;
	private System.Windows.Forms.CheckBox checkBoxCrossBetween;
	private System.Windows.Forms.RadioButton radioButtonCrossesMin;
	private System.Windows.Forms.CheckBox checkBoxHasMinorGridlines;
	private System.Windows.Forms.ComboBox comboBoxMinorTickMark;
	private System.Windows.Forms.Label labelMinorTickMark;

	/// <summary> 
	/// Required method for Designer support - do not modify 
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
		this.tableLayoutPanelCrosses = new System.Windows.Forms.TableLayoutPanel();
		this.radioButtonCrossesAuto = new System.Windows.Forms.RadioButton();
		this.checkBoxCrossBetween = new System.Windows.Forms.CheckBox();
		this.radioButtonCrossesMin = new System.Windows.Forms.RadioButton();
		this.radioButtonCrossesMax = new System.Windows.Forms.RadioButton();
		this.radioButtonCrossesCustom = new System.Windows.Forms.RadioButton();
		this.textBoxCrosses = new System.Windows.Forms.TextBox();
		this.lineLabelCrosses = new LineLabel();
		this.lineLabelScale = new LineLabel();
		this.lineLabelDisplayOptions = new LineLabel();
		this.tableLayoutPanelDisplayOptions = new System.Windows.Forms.TableLayoutPanel();
		this.tableLayoutPanelOptions = new System.Windows.Forms.TableLayoutPanel();
		this.checkBoxHasAxis = new System.Windows.Forms.CheckBox();
		this.checkBoxHasMajorGridlines = new System.Windows.Forms.CheckBox();
		this.checkBoxReversed = new System.Windows.Forms.CheckBox();
		this.checkBoxHasMinorGridlines = new System.Windows.Forms.CheckBox();
		this.tableLayoutPanelOptions2 = new System.Windows.Forms.TableLayoutPanel();
		this.comboBoxMinorTickMark = new System.Windows.Forms.ComboBox();
		this.comboBoxTickLabelPosition = new System.Windows.Forms.ComboBox();
		this.comboBoxMajorTickMark = new System.Windows.Forms.ComboBox();
		this.labelTickLabelPosition = new System.Windows.Forms.Label();
		this.labelMajorTickMark = new System.Windows.Forms.Label();
		this.labelMinorTickMark = new System.Windows.Forms.Label();
		this.tableLayoutPanelScale = new System.Windows.Forms.TableLayoutPanel();
		this.labelTickMarkSpacing = new System.Windows.Forms.Label();
		this.labelTickLabelSpacing = new System.Windows.Forms.Label();
		this.textBoxTickMarkSpacing = new System.Windows.Forms.TextBox();
		this.tableLayoutPanelTickLabelSpacing = new System.Windows.Forms.TableLayoutPanel();
		this.radioButtonTickLabelSpacingAuto = new System.Windows.Forms.RadioButton();
		this.radioButtonTickLabelSpacingManual = new System.Windows.Forms.RadioButton();
		this.textBoxTickLabelSpacing = new System.Windows.Forms.TextBox();
		this.tableLayoutPanelMain.SuspendLayout();
		this.tableLayoutPanelCrosses.SuspendLayout();
		this.tableLayoutPanelDisplayOptions.SuspendLayout();
		this.tableLayoutPanelOptions.SuspendLayout();
		this.tableLayoutPanelOptions2.SuspendLayout();
		this.tableLayoutPanelScale.SuspendLayout();
		this.tableLayoutPanelTickLabelSpacing.SuspendLayout();
		this.SuspendLayout();
		// 
		// tableLayoutPanelMain
		// 
		this.tableLayoutPanelMain.ColumnCount = 1;
		this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelCrosses, 0, 7);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelCrosses, 0, 6);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelScale, 0, 3);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelDisplayOptions, 0, 0);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelDisplayOptions, 0, 1);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelScale, 0, 4);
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
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.Size = new System.Drawing.Size(480, 480);
		this.tableLayoutPanelMain.TabIndex = 0;
		// 
		// tableLayoutPanelCrosses
		// 
		this.tableLayoutPanelCrosses.AutoSize = true;
		this.tableLayoutPanelCrosses.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelCrosses.ColumnCount = 6;
		this.tableLayoutPanelCrosses.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelCrosses.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelCrosses.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelCrosses.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelCrosses.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelCrosses.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
		this.tableLayoutPanelCrosses.Controls.Add(this.radioButtonCrossesAuto, 0, 0);
		this.tableLayoutPanelCrosses.Controls.Add(this.checkBoxCrossBetween, 0, 1);
		this.tableLayoutPanelCrosses.Controls.Add(this.radioButtonCrossesMin, 1, 0);
		this.tableLayoutPanelCrosses.Controls.Add(this.radioButtonCrossesMax, 2, 0);
		this.tableLayoutPanelCrosses.Controls.Add(this.radioButtonCrossesCustom, 3, 0);
		this.tableLayoutPanelCrosses.Controls.Add(this.textBoxCrosses, 4, 0);
		this.tableLayoutPanelCrosses.Location = new System.Drawing.Point(11, 237);
		this.tableLayoutPanelCrosses.Name = "tableLayoutPanelCrosses";
		this.tableLayoutPanelCrosses.RowCount = 2;
		this.tableLayoutPanelCrosses.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelCrosses.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelCrosses.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
		this.tableLayoutPanelCrosses.Size = new System.Drawing.Size(409, 46);
		this.tableLayoutPanelCrosses.TabIndex = 5;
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
		this.radioButtonCrossesAuto.CheckedChanged += new System.EventHandler(this.radioButtonTickLabelSpacingManual_CheckedChanged);
		// 
		// checkBoxCrossBetween
		// 
		this.checkBoxCrossBetween.AutoSize = true;
		this.tableLayoutPanelCrosses.SetColumnSpan(this.checkBoxCrossBetween, 5);
		this.checkBoxCrossBetween.Location = new System.Drawing.Point(3, 26);
		this.checkBoxCrossBetween.Name = "checkBoxCrossBetween";
		this.checkBoxCrossBetween.Size = new System.Drawing.Size(180, 17);
		this.checkBoxCrossBetween.TabIndex = 5;
		this.checkBoxCrossBetween.Text = "Axis crosses &between categories";
		this.checkBoxCrossBetween.UseVisualStyleBackColor = true;
		this.checkBoxCrossBetween.CheckedChanged += new System.EventHandler(this.checkBoxHasMinorGridlines_CheckedChanged);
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
		this.radioButtonCrossesMin.CheckedChanged += new System.EventHandler(this.radioButtonTickLabelSpacingManual_CheckedChanged);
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
		this.radioButtonCrossesMax.CheckedChanged += new System.EventHandler(this.radioButtonTickLabelSpacingManual_CheckedChanged);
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
		this.radioButtonCrossesCustom.CheckedChanged += new System.EventHandler(this.radioButtonTickLabelSpacingManual_CheckedChanged);
		// 
		// textBoxCrosses
		// 
		this.textBoxCrosses.Location = new System.Drawing.Point(269, 0);
		this.textBoxCrosses.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
		this.textBoxCrosses.Name = "textBoxCrosses";
		this.textBoxCrosses.Size = new System.Drawing.Size(100, 20);
		this.textBoxCrosses.TabIndex = 4;
		// 
		// lineLabelCrosses
		// 
		this.lineLabelCrosses.Dock = System.Windows.Forms.DockStyle.Top;
		this.lineLabelCrosses.Location = new System.Drawing.Point(11, 216);
		this.lineLabelCrosses.Name = "lineLabelCrosses";
		this.lineLabelCrosses.Size = new System.Drawing.Size(458, 15);
		this.lineLabelCrosses.TabIndex = 4;
		this.lineLabelCrosses.TabStop = false;
		this.lineLabelCrosses.Text = "Axis crosses";
		// 
		// lineLabelScale
		// 
		this.lineLabelScale.Dock = System.Windows.Forms.DockStyle.Top;
		this.lineLabelScale.Location = new System.Drawing.Point(11, 132);
		this.lineLabelScale.Name = "lineLabelScale";
		this.lineLabelScale.Size = new System.Drawing.Size(458, 15);
		this.lineLabelScale.TabIndex = 2;
		this.lineLabelScale.TabStop = false;
		this.lineLabelScale.Text = "Category scale";
		// 
		// lineLabelDisplayOptions
		// 
		this.lineLabelDisplayOptions.Dock = System.Windows.Forms.DockStyle.Top;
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
		this.tableLayoutPanelDisplayOptions.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelDisplayOptions.ColumnCount = 2;
		this.tableLayoutPanelDisplayOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelDisplayOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelDisplayOptions.Controls.Add(this.tableLayoutPanelOptions, 0, 0);
		this.tableLayoutPanelDisplayOptions.Controls.Add(this.tableLayoutPanelOptions2, 1, 0);
		this.tableLayoutPanelDisplayOptions.Location = new System.Drawing.Point(8, 26);
		this.tableLayoutPanelDisplayOptions.Margin = new System.Windows.Forms.Padding(0);
		this.tableLayoutPanelDisplayOptions.Name = "tableLayoutPanelDisplayOptions";
		this.tableLayoutPanelDisplayOptions.RowCount = 1;
		this.tableLayoutPanelDisplayOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelDisplayOptions.Size = new System.Drawing.Size(319, 98);
		this.tableLayoutPanelDisplayOptions.TabIndex = 1;
		// 
		// tableLayoutPanelOptions
		// 
		this.tableLayoutPanelOptions.AutoSize = true;
		this.tableLayoutPanelOptions.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelOptions.ColumnCount = 1;
		this.tableLayoutPanelOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelOptions.Controls.Add(this.checkBoxHasAxis, 0, 0);
		this.tableLayoutPanelOptions.Controls.Add(this.checkBoxHasMajorGridlines, 0, 1);
		this.tableLayoutPanelOptions.Controls.Add(this.checkBoxReversed, 0, 3);
		this.tableLayoutPanelOptions.Controls.Add(this.checkBoxHasMinorGridlines, 0, 2);
		this.tableLayoutPanelOptions.Location = new System.Drawing.Point(3, 3);
		this.tableLayoutPanelOptions.Name = "tableLayoutPanelOptions";
		this.tableLayoutPanelOptions.RowCount = 4;
		this.tableLayoutPanelOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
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
		this.checkBoxHasAxis.CheckedChanged += new System.EventHandler(this.checkBoxHasMinorGridlines_CheckedChanged);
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
		this.checkBoxHasMajorGridlines.CheckedChanged += new System.EventHandler(this.checkBoxHasMinorGridlines_CheckedChanged);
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
		this.checkBoxReversed.CheckedChanged += new System.EventHandler(this.checkBoxHasMinorGridlines_CheckedChanged);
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
		this.checkBoxHasMinorGridlines.CheckedChanged += new System.EventHandler(this.checkBoxHasMinorGridlines_CheckedChanged);
		// 
		// tableLayoutPanelOptions2
		// 
		this.tableLayoutPanelOptions2.AutoSize = true;
		this.tableLayoutPanelOptions2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelOptions2.ColumnCount = 2;
		this.tableLayoutPanelOptions2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelOptions2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelOptions2.Controls.Add(this.comboBoxMinorTickMark, 1, 1);
		this.tableLayoutPanelOptions2.Controls.Add(this.comboBoxTickLabelPosition, 1, 2);
		this.tableLayoutPanelOptions2.Controls.Add(this.comboBoxMajorTickMark, 1, 0);
		this.tableLayoutPanelOptions2.Controls.Add(this.labelTickLabelPosition, 0, 2);
		this.tableLayoutPanelOptions2.Controls.Add(this.labelMajorTickMark, 0, 0);
		this.tableLayoutPanelOptions2.Controls.Add(this.labelMinorTickMark, 0, 1);
		this.tableLayoutPanelOptions2.Location = new System.Drawing.Point(109, 3);
		this.tableLayoutPanelOptions2.Name = "tableLayoutPanelOptions2";
		this.tableLayoutPanelOptions2.RowCount = 3;
		this.tableLayoutPanelOptions2.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelOptions2.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelOptions2.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelOptions2.Size = new System.Drawing.Size(207, 81);
		this.tableLayoutPanelOptions2.TabIndex = 1;
		// 
		// comboBoxMinorTickMark
		// 
		this.comboBoxMinorTickMark.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.comboBoxMinorTickMark.FormattingEnabled = true;
		this.comboBoxMinorTickMark.Items.AddRange(new object[] {
        "None",
        "Inside",
        "Outside",
        "Cross"});
		this.comboBoxMinorTickMark.Location = new System.Drawing.Point(104, 30);
		this.comboBoxMinorTickMark.Name = "comboBoxMinorTickMark";
		this.comboBoxMinorTickMark.Size = new System.Drawing.Size(100, 21);
		this.comboBoxMinorTickMark.TabIndex = 3;
		this.comboBoxMinorTickMark.SelectedIndexChanged += new System.EventHandler(this.comboBoxMajorTickMark_SelectedIndexChanged);
		// 
		// comboBoxTickLabelPosition
		// 
		this.comboBoxTickLabelPosition.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.comboBoxTickLabelPosition.FormattingEnabled = true;
		this.comboBoxTickLabelPosition.Items.AddRange(new object[] {
        "None",
        "Low",
        "High",
        "Next to Axis"});
		this.comboBoxTickLabelPosition.Location = new System.Drawing.Point(104, 57);
		this.comboBoxTickLabelPosition.Name = "comboBoxTickLabelPosition";
		this.comboBoxTickLabelPosition.Size = new System.Drawing.Size(100, 21);
		this.comboBoxTickLabelPosition.TabIndex = 5;
		this.comboBoxTickLabelPosition.SelectedIndexChanged += new System.EventHandler(this.comboBoxMajorTickMark_SelectedIndexChanged);
		// 
		// comboBoxMajorTickMark
		// 
		this.comboBoxMajorTickMark.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.comboBoxMajorTickMark.FormattingEnabled = true;
		this.comboBoxMajorTickMark.Items.AddRange(new object[] {
        "None",
        "Inside",
        "Outside",
        "Cross"});
		this.comboBoxMajorTickMark.Location = new System.Drawing.Point(104, 3);
		this.comboBoxMajorTickMark.Name = "comboBoxMajorTickMark";
		this.comboBoxMajorTickMark.Size = new System.Drawing.Size(100, 21);
		this.comboBoxMajorTickMark.TabIndex = 1;
		this.comboBoxMajorTickMark.SelectedIndexChanged += new System.EventHandler(this.comboBoxMajorTickMark_SelectedIndexChanged);
		// 
		// labelTickLabelPosition
		// 
		this.labelTickLabelPosition.Anchor = System.Windows.Forms.AnchorStyles.Left;
		this.labelTickLabelPosition.AutoSize = true;
		this.labelTickLabelPosition.Location = new System.Drawing.Point(3, 61);
		this.labelTickLabelPosition.Name = "labelTickLabelPosition";
		this.labelTickLabelPosition.Size = new System.Drawing.Size(95, 13);
		this.labelTickLabelPosition.TabIndex = 4;
		this.labelTickLabelPosition.Text = "Tick label &position:";
		// 
		// labelMajorTickMark
		// 
		this.labelMajorTickMark.Anchor = System.Windows.Forms.AnchorStyles.Left;
		this.labelMajorTickMark.AutoSize = true;
		this.labelMajorTickMark.Location = new System.Drawing.Point(3, 7);
		this.labelMajorTickMark.Name = "labelMajorTickMark";
		this.labelMajorTickMark.Size = new System.Drawing.Size(87, 13);
		this.labelMajorTickMark.TabIndex = 0;
		this.labelMajorTickMark.Text = "Major tic&k marks:";
		// 
		// labelMinorTickMark
		// 
		this.labelMinorTickMark.Anchor = System.Windows.Forms.AnchorStyles.Left;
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
		this.tableLayoutPanelScale.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelScale.ColumnCount = 2;
		this.tableLayoutPanelScale.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelScale.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelScale.Controls.Add(this.labelTickMarkSpacing, 0, 0);
		this.tableLayoutPanelScale.Controls.Add(this.labelTickLabelSpacing, 0, 1);
		this.tableLayoutPanelScale.Controls.Add(this.textBoxTickMarkSpacing, 1, 0);
		this.tableLayoutPanelScale.Controls.Add(this.tableLayoutPanelTickLabelSpacing, 1, 1);
		this.tableLayoutPanelScale.Location = new System.Drawing.Point(11, 153);
		this.tableLayoutPanelScale.Name = "tableLayoutPanelScale";
		this.tableLayoutPanelScale.RowCount = 2;
		this.tableLayoutPanelScale.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelScale.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelScale.Size = new System.Drawing.Size(378, 52);
		this.tableLayoutPanelScale.TabIndex = 3;
		// 
		// labelTickMarkSpacing
		// 
		this.labelTickMarkSpacing.Anchor = System.Windows.Forms.AnchorStyles.Left;
		this.labelTickMarkSpacing.AutoSize = true;
		this.labelTickMarkSpacing.Location = new System.Drawing.Point(3, 6);
		this.labelTickMarkSpacing.Name = "labelTickMarkSpacing";
		this.labelTickMarkSpacing.Size = new System.Drawing.Size(107, 13);
		this.labelTickMarkSpacing.TabIndex = 0;
		this.labelTickMarkSpacing.Text = "Tick mark &frequency:";
		// 
		// labelTickLabelSpacing
		// 
		this.labelTickLabelSpacing.Anchor = System.Windows.Forms.AnchorStyles.Left;
		this.labelTickLabelSpacing.AutoSize = true;
		this.labelTickLabelSpacing.Location = new System.Drawing.Point(3, 32);
		this.labelTickLabelSpacing.Name = "labelTickLabelSpacing";
		this.labelTickLabelSpacing.Size = new System.Drawing.Size(106, 13);
		this.labelTickLabelSpacing.TabIndex = 2;
		this.labelTickLabelSpacing.Text = "Tick label frequency:";
		// 
		// textBoxTickMarkSpacing
		// 
		this.textBoxTickMarkSpacing.Location = new System.Drawing.Point(116, 3);
		this.textBoxTickMarkSpacing.Name = "textBoxTickMarkSpacing";
		this.textBoxTickMarkSpacing.Size = new System.Drawing.Size(100, 20);
		this.textBoxTickMarkSpacing.TabIndex = 1;
		// 
		// tableLayoutPanelTickLabelSpacing
		// 
		this.tableLayoutPanelTickLabelSpacing.AutoSize = true;
		this.tableLayoutPanelTickLabelSpacing.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelTickLabelSpacing.ColumnCount = 4;
		this.tableLayoutPanelTickLabelSpacing.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelTickLabelSpacing.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelTickLabelSpacing.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelTickLabelSpacing.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
		this.tableLayoutPanelTickLabelSpacing.Controls.Add(this.radioButtonTickLabelSpacingAuto, 0, 0);
		this.tableLayoutPanelTickLabelSpacing.Controls.Add(this.radioButtonTickLabelSpacingManual, 1, 0);
		this.tableLayoutPanelTickLabelSpacing.Controls.Add(this.textBoxTickLabelSpacing, 2, 0);
		this.tableLayoutPanelTickLabelSpacing.Location = new System.Drawing.Point(113, 26);
		this.tableLayoutPanelTickLabelSpacing.Margin = new System.Windows.Forms.Padding(0);
		this.tableLayoutPanelTickLabelSpacing.Name = "tableLayoutPanelTickLabelSpacing";
		this.tableLayoutPanelTickLabelSpacing.RowCount = 1;
		this.tableLayoutPanelTickLabelSpacing.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelTickLabelSpacing.Size = new System.Drawing.Size(265, 26);
		this.tableLayoutPanelTickLabelSpacing.TabIndex = 3;
		// 
		// radioButtonTickLabelSpacingAuto
		// 
		this.radioButtonTickLabelSpacingAuto.AutoSize = true;
		this.radioButtonTickLabelSpacingAuto.Location = new System.Drawing.Point(3, 3);
		this.radioButtonTickLabelSpacingAuto.Name = "radioButtonTickLabelSpacingAuto";
		this.radioButtonTickLabelSpacingAuto.Size = new System.Drawing.Size(47, 17);
		this.radioButtonTickLabelSpacingAuto.TabIndex = 0;
		this.radioButtonTickLabelSpacingAuto.TabStop = true;
		this.radioButtonTickLabelSpacingAuto.Text = "&Auto";
		this.radioButtonTickLabelSpacingAuto.UseVisualStyleBackColor = true;
		this.radioButtonTickLabelSpacingAuto.CheckedChanged += new System.EventHandler(this.radioButtonTickLabelSpacingManual_CheckedChanged);
		// 
		// radioButtonTickLabelSpacingManual
		// 
		this.radioButtonTickLabelSpacingManual.AutoSize = true;
		this.radioButtonTickLabelSpacingManual.Location = new System.Drawing.Point(56, 3);
		this.radioButtonTickLabelSpacingManual.Name = "radioButtonTickLabelSpacingManual";
		this.radioButtonTickLabelSpacingManual.Size = new System.Drawing.Size(60, 17);
		this.radioButtonTickLabelSpacingManual.TabIndex = 1;
		this.radioButtonTickLabelSpacingManual.TabStop = true;
		this.radioButtonTickLabelSpacingManual.Text = "&Manual";
		this.radioButtonTickLabelSpacingManual.UseVisualStyleBackColor = true;
		this.radioButtonTickLabelSpacingManual.CheckedChanged += new System.EventHandler(this.radioButtonTickLabelSpacingManual_CheckedChanged);
		// 
		// textBoxTickLabelSpacing
		// 
		this.textBoxTickLabelSpacing.Location = new System.Drawing.Point(122, 3);
		this.textBoxTickLabelSpacing.Name = "textBoxTickLabelSpacing";
		this.textBoxTickLabelSpacing.Size = new System.Drawing.Size(100, 20);
		this.textBoxTickLabelSpacing.TabIndex = 2;
		// 
		// PanelChartAxisCategory
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.Controls.Add(this.tableLayoutPanelMain);
		this.Name = "PanelChartAxisCategory";
		this.Size = new System.Drawing.Size(480, 480);
		this.tableLayoutPanelMain.ResumeLayout(false);
		this.tableLayoutPanelMain.PerformLayout();
		this.tableLayoutPanelCrosses.ResumeLayout(false);
		this.tableLayoutPanelCrosses.PerformLayout();
		this.tableLayoutPanelDisplayOptions.ResumeLayout(false);
		this.tableLayoutPanelDisplayOptions.PerformLayout();
		this.tableLayoutPanelOptions.ResumeLayout(false);
		this.tableLayoutPanelOptions.PerformLayout();
		this.tableLayoutPanelOptions2.ResumeLayout(false);
		this.tableLayoutPanelOptions2.PerformLayout();
		this.tableLayoutPanelScale.ResumeLayout(false);
		this.tableLayoutPanelScale.PerformLayout();
		this.tableLayoutPanelTickLabelSpacing.ResumeLayout(false);
		this.tableLayoutPanelTickLabelSpacing.PerformLayout();
		this.ResumeLayout(false);

	}
	#endregion
}
