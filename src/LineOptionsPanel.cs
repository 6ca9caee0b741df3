/*
 * A panel that edits line formatting. Apply reads the current line format from a LineFormatSource
 * and sets the None, Solid and Automatic radio buttons and the solid-line controls from it.
 * OnAction turns the user's change into settings on a command and executes it. SetLineOptionSource
 * must be called before Apply, OnAction or UpdateEnabled, since each uses lineSource without a
 * null check. The radio state travels as a Progress value in both directions, through Apply and
 * GetLineType.
 */
using System;
using SpreadsheetGear.Shapes;

class LineOptionsPanel : OptionsPanelBase
{
	private LineFormatting.LineFormatSource lineSource;

	private NumericInput weightInput;

	/// <summary>
	/// Weight reported by the source during Apply; OnAction sends it when Solid is picked, so a
	/// newly solid line gets this weight rather than the box's text.
	/// </summary>
	private double defaultWeight;

	private System.ComponentModel.IContainer components;

	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;

	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelLineType;

	private System.Windows.Forms.RadioButton radioButtonLineNoLine;

	private System.Windows.Forms.RadioButton radioButtonLineSolid;

	private System.Windows.Forms.RadioButton radioButtonLineAuto;

	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelSolid;

	private System.Windows.Forms.TrackBar trackBarSolidTransparency;

	private System.Windows.Forms.Label labelSolidTransparency;

	private System.Windows.Forms.Label labelSolidColor;

	private LineLabel lineLabelSolidOptions;

	private ColorDropDownControl colorPickerSolid;

	private System.Windows.Forms.Label labelSolidWeight;

	private System.Windows.Forms.NumericUpDown numericUpDownSolidWeight;

	private DashStyleDropDown dashStylePicker;

	private System.Windows.Forms.Label labelDashStyle;

	public LineOptionsPanel()
		: this(null)
	{
	}

	internal LineOptionsPanel(WorkbookSetContext context)
		: base(context)
	{
		this.InitializeComponent();
		this.colorPickerSolid.SetUseTint(false);
		this.colorPickerSolid.SetUseShade(false);
		// Wraps the weight box in a range validator from the base class; its parsed value is what
		// OnAction sends as the weight.
		this.weightInput = base.CreateRangeValidator(this.numericUpDownSolidWeight, Tone.Four, 0.0, 0.0);
	}

	internal override void UpdateEnabled()
	{
		base.Enabled = this.lineSource.IsActive();
	}

	internal void SetLineOptionSource(LineFormatting.LineFormatSource source)
	{
		this.lineSource = source;
		// The Automatic choice is offered only when the source is a chart source.
		this.radioButtonLineAuto.Visible = source.IsChartSource();
		base.RunGuarded();
	}

	internal override void Apply()
	{
		// Failed stands for no radio checked and disables all three buttons; it stays so when the
		// source is not applicable or reports no line format.
		Progress type = Progress.Failed;
		if (this.lineSource.IsApplicable())
		{
			ILineFormat lineFormat;
			bool canContainLineFormatted;
			this.lineSource.ReadLineFormat(out lineFormat, out this.defaultWeight, out canContainLineFormatted, out var hasLineFormat);
			if (hasLineFormat)
			{
				// Mapping: canContainLineFormatted gives Automatic (NotStarted), a visible line
				// gives Solid (Done), and otherwise None (Running).
				if (canContainLineFormatted)
				{
					type = Progress.NotStarted;
				}
				else if (lineFormat.Visible)
				{
					type = Progress.Done;
					IColorFormat foreColor = lineFormat.ForeColor;
					ColorValue foreColorValue = ((IShapeColor)foreColor).GetSource();
					bool schemeColorDefined = foreColor.SchemeColorDefined;
					LineDashStyle dashStyle = lineFormat.DashStyle;
					double transparency = lineFormat.Transparency;
					bool transparencyDefined = lineFormat.TransparencyDefined;
					double weight = lineFormat.Weight;
					bool weightDefined = lineFormat.WeightDefined;
					// Each setter falls back to a neutral state when its Defined flag is false,
					// e.g. an undefined transparency puts the slider at 50; dash style is always
					// passed as defined.
					this.SetColorPicker(this.colorPickerSolid, foreColorValue, schemeColorDefined);
					this.SetDashStyle(this.dashStylePicker, dashStyle, true);
					this.SetTransparency(this.trackBarSolidTransparency, transparency, transparencyDefined);
					this.SetWeight(this.weightInput, weight, weightDefined);
					// Clears any validation error left from earlier typing, since the weight text
					// was just replaced from the source.
					this.weightInput.ClearError();
				}
				else
				{
					type = Progress.Running;
				}
			}
		}
		bool enabled = type != Progress.Failed;
		ControlHelper.SetRadioState(this.radioButtonLineNoLine, type == Progress.Running, enabled);
		ControlHelper.SetRadioState(this.radioButtonLineSolid, type == Progress.Done, enabled);
		ControlHelper.SetRadioState(this.radioButtonLineAuto, type == Progress.NotStarted, enabled);
		// Visibility and the dash preview color depend on the radio state and color picker set
		// above, so they run last.
		this.UpdateSolidVisibility();
		this.UpdateDashStyleColor();
	}

	internal override void OnAction(object sender)
	{
		if (!this.lineSource.IsApplicable())
		{
			return;
		}
		// The switch reads the radios back through GetLineType; with none checked (Failed) no case
		// matches and the command runs with settings as created.
		this.lineSource.CreateCommand(out var command, out var settings);
		switch (this.GetLineType())
		{
		case Progress.NotStarted:
			settings.SetUnchanged();
			break;
		case Progress.Running:
			settings.SetHidden();
			break;
		case Progress.Done:
		{
			// Each flag marks which part changed: Sort for color, Filter for dash style, Group for
			// transparency, Print for weight; all four values are passed regardless.
			Features features = Features.NoneFeature;
			ColorValue color = this.colorPickerSolid.GetColor();
			LineDashStyle lineDashStyle = this.dashStylePicker.GetDashStyle();
			// The slider runs 0 to 100, so a value of 35 sends a transparency of 0.35.
			double value = this.trackBarSolidTransparency.Value / 100.0;
			double weight = this.weightInput.GetParsedValue();
			if (sender == this.radioButtonLineSolid)
			{
				// Switching to Solid resets transparency to 0 and weight to defaultWeight and
				// flags both, plus color and dash style only when those pickers hold a selection.
				value = 0.0;
				weight = this.defaultWeight;
				features |= Features.Group | Features.Print;
				if (this.colorPickerSolid.HasSelectedItem())
				{
					features |= Features.Sort;
				}
				if (this.dashStylePicker.HasSelectedItem())
				{
					features |= Features.Filter;
				}
			}
			else if (sender == this.colorPickerSolid)
			{
				features |= Features.Sort;
			}
			else if (sender == this.dashStylePicker)
			{
				features |= Features.Filter;
			}
			else if (sender == this.trackBarSolidTransparency)
			{
				features |= Features.Group;
			}
			else if (sender == this.numericUpDownSolidWeight)
			{
				features |= Features.Print;
			}
			settings.SetApplied(features, color, lineDashStyle, value, weight);
			break;
		}
		}
		// When the command does not run, RunGuarded is called, as after a source change.
		if (!this.ExecuteCommand(command))
		{
			base.RunGuarded();
		}
	}

	internal override string GetTitle()
	{
		return "Select line options";
	}

	private Progress GetLineType()
	{
		// Maps the checked radio back to the same Progress values Apply uses; none checked gives
		// Failed.
		if (this.radioButtonLineNoLine.Checked)
		{
			return Progress.Running;
		}
		if (this.radioButtonLineSolid.Checked)
		{
			return Progress.Done;
		}
		if (this.radioButtonLineAuto.Checked)
		{
			return Progress.NotStarted;
		}
		return Progress.Failed;
	}

	private void UpdateSolidVisibility()
	{
		// Layout is suspended around the visibility change so the main grid reflows once.
		this.tableLayoutPanelMain.SuspendLayout();
		this.tableLayoutPanelSolid.Visible = this.GetLineType() == Progress.Done;
		this.tableLayoutPanelMain.ResumeLayout();
	}

	private void SetColorPicker(ColorDropDownControl picker, ColorValue color, bool defined)
	{
		ColorSwatchControl control = picker.GetSwatchControl();
		// The swatch control gets the active workbook before a color is chosen; an undefined color
		// clears the selection instead.
		control.SetSelection((Workbook2)base.GetActiveValidator().Workbook, true);
		if (defined)
		{
			control.SetSelectedColor(color);
		}
		else
		{
			control.ResetSelection();
		}
	}

	private void SetDashStyle(DashStyleDropDown picker, LineDashStyle style, bool defined)
	{
		if (defined)
		{
			picker.SetDashStyle(style);
		}
		else
		{
			picker.ResetSelection();
		}
	}

	private void SetTransparency(System.Windows.Forms.TrackBar trackBar, double transparency, bool defined)
	{
		if (defined)
		{
			// Converts 0..1 to the 0..100 slider scale, e.g. 0.5 becomes 50; the cast truncates
			// any fraction.
			trackBar.Value = (int)(transparency * 100.0);
		}
		else
		{
			trackBar.Value = 50;
		}
	}

	private void SetWeight(NumericInput input, double weight, bool defined)
	{
		if (defined)
		{
			input.SetText(weight.ToString());
		}
		else
		{
			// An undefined weight leaves the box empty.
			input.SetText("");
		}
	}

	private void UpdateDashStyleColor()
	{
		Workbook2 theme = (Workbook2)base.GetActiveValidator().Workbook;
		// With no workbook, or an empty resolved color, the preview falls back to the system
		// window text color.
		SpreadsheetGear.Drawing.Color color = (SpreadsheetGear.Drawing.Color)((theme != null) ? this.colorPickerSolid.GetStyle().ToColor(theme, true) : SpreadsheetGear.Colors.Empty);
		if (color.IsEmpty)
		{
			color = (SpreadsheetGear.Drawing.Color)System.Drawing.SystemColors.WindowText;
		}
		// Alpha is forced to 255 so even a transparent color draws an opaque dash preview.
		color = (SpreadsheetGear.Drawing.Color)System.Drawing.Color.FromArgb(255, (System.Drawing.Color)color);
		this.dashStylePicker.SetLineColor((System.Drawing.Color)color);
	}

	private void radioButtonLineAuto_CheckedChanged(object sender, EventArgs e)
	{
		// All three radios share this handler; CheckedChanged also fires on the button being
		// unchecked, so only the newly checked one raises an action.
		if (((System.Windows.Forms.RadioButton)sender).Checked)
		{
			base.HandleAction(sender);
		}
	}

	private void OnPickerChanged(object sender, EventArgs e)
	{
		// Color and dash style pickers both report changes here, and OnAction tells them apart by
		// sender.
		base.HandleAction(sender);
	}

	private void trackBarSolidTransparency_ValueChanged(object sender, EventArgs e)
	{
		base.HandleAction(sender);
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
		this.tableLayoutPanelLineType = new System.Windows.Forms.TableLayoutPanel();
		this.radioButtonLineNoLine = new System.Windows.Forms.RadioButton();
		this.radioButtonLineSolid = new System.Windows.Forms.RadioButton();
		this.radioButtonLineAuto = new System.Windows.Forms.RadioButton();
		this.tableLayoutPanelSolid = new System.Windows.Forms.TableLayoutPanel();
		this.trackBarSolidTransparency = new System.Windows.Forms.TrackBar();
		this.labelSolidTransparency = new System.Windows.Forms.Label();
		this.labelSolidColor = new System.Windows.Forms.Label();
		this.lineLabelSolidOptions = new LineLabel();
		this.colorPickerSolid = new ColorDropDownControl();
		this.labelSolidWeight = new System.Windows.Forms.Label();
		this.numericUpDownSolidWeight = new System.Windows.Forms.NumericUpDown();
		this.dashStylePicker = new DashStyleDropDown();
		this.labelDashStyle = new System.Windows.Forms.Label();
		this.tableLayoutPanelMain.SuspendLayout();
		this.tableLayoutPanelLineType.SuspendLayout();
		this.tableLayoutPanelSolid.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)this.trackBarSolidTransparency).BeginInit();
		((System.ComponentModel.ISupportInitialize)this.numericUpDownSolidWeight).BeginInit();
		base.SuspendLayout();
		this.tableLayoutPanelMain.ColumnCount = 3;
		this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 5f));
		this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelLineType, 0, 0);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelSolid, 2, 0);
		this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
		this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
		this.tableLayoutPanelMain.Margin = new System.Windows.Forms.Padding(0);
		this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
		this.tableLayoutPanelMain.Padding = new System.Windows.Forms.Padding(8, 5, 8, 8);
		this.tableLayoutPanelMain.RowCount = 1;
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.Size = new System.Drawing.Size(480, 480);
		this.tableLayoutPanelMain.TabIndex = 0;
		this.tableLayoutPanelLineType.AutoSize = true;
		this.tableLayoutPanelLineType.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelLineType.ColumnCount = 1;
		this.tableLayoutPanelLineType.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelLineType.Controls.Add(this.radioButtonLineNoLine, 0, 0);
		this.tableLayoutPanelLineType.Controls.Add(this.radioButtonLineSolid, 0, 1);
		this.tableLayoutPanelLineType.Controls.Add(this.radioButtonLineAuto, 0, 2);
		this.tableLayoutPanelLineType.Location = new System.Drawing.Point(11, 8);
		this.tableLayoutPanelLineType.Name = "tableLayoutPanelLineType";
		this.tableLayoutPanelLineType.RowCount = 3;
		this.tableLayoutPanelLineType.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelLineType.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelLineType.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelLineType.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20f));
		this.tableLayoutPanelLineType.Size = new System.Drawing.Size(78, 69);
		this.tableLayoutPanelLineType.TabIndex = 0;
		this.radioButtonLineNoLine.AutoSize = true;
		this.radioButtonLineNoLine.Location = new System.Drawing.Point(3, 3);
		this.radioButtonLineNoLine.Name = "radioButtonLineNoLine";
		this.radioButtonLineNoLine.Size = new System.Drawing.Size(51, 17);
		this.radioButtonLineNoLine.TabIndex = 0;
		this.radioButtonLineNoLine.TabStop = true;
		this.radioButtonLineNoLine.Text = "&None";
		this.radioButtonLineNoLine.UseVisualStyleBackColor = true;
		this.radioButtonLineNoLine.CheckedChanged += new System.EventHandler(radioButtonLineAuto_CheckedChanged);
		this.radioButtonLineSolid.AutoSize = true;
		this.radioButtonLineSolid.Location = new System.Drawing.Point(3, 26);
		this.radioButtonLineSolid.Name = "radioButtonLineSolid";
		this.radioButtonLineSolid.Size = new System.Drawing.Size(48, 17);
		this.radioButtonLineSolid.TabIndex = 1;
		this.radioButtonLineSolid.TabStop = true;
		this.radioButtonLineSolid.Text = "&Solid";
		this.radioButtonLineSolid.UseVisualStyleBackColor = true;
		this.radioButtonLineSolid.CheckedChanged += new System.EventHandler(radioButtonLineAuto_CheckedChanged);
		this.radioButtonLineAuto.AutoSize = true;
		this.radioButtonLineAuto.Location = new System.Drawing.Point(3, 49);
		this.radioButtonLineAuto.Name = "radioButtonLineAuto";
		this.radioButtonLineAuto.Size = new System.Drawing.Size(72, 17);
		this.radioButtonLineAuto.TabIndex = 2;
		this.radioButtonLineAuto.TabStop = true;
		this.radioButtonLineAuto.Text = "A&utomatic";
		this.radioButtonLineAuto.UseVisualStyleBackColor = true;
		this.radioButtonLineAuto.CheckedChanged += new System.EventHandler(radioButtonLineAuto_CheckedChanged);
		this.tableLayoutPanelSolid.AutoSize = true;
		this.tableLayoutPanelSolid.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelSolid.ColumnCount = 4;
		this.tableLayoutPanelSolid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelSolid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 8f));
		this.tableLayoutPanelSolid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelSolid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 8f));
		this.tableLayoutPanelSolid.Controls.Add(this.trackBarSolidTransparency, 1, 4);
		this.tableLayoutPanelSolid.Controls.Add(this.labelSolidTransparency, 0, 4);
		this.tableLayoutPanelSolid.Controls.Add(this.labelSolidColor, 0, 2);
		this.tableLayoutPanelSolid.Controls.Add(this.lineLabelSolidOptions, 0, 0);
		this.tableLayoutPanelSolid.Controls.Add(this.colorPickerSolid, 2, 2);
		this.tableLayoutPanelSolid.Controls.Add(this.labelSolidWeight, 0, 7);
		this.tableLayoutPanelSolid.Controls.Add(this.numericUpDownSolidWeight, 2, 7);
		this.tableLayoutPanelSolid.Controls.Add(this.dashStylePicker, 2, 5);
		this.tableLayoutPanelSolid.Controls.Add(this.labelDashStyle, 0, 5);
		this.tableLayoutPanelSolid.Location = new System.Drawing.Point(100, 8);
		this.tableLayoutPanelSolid.Name = "tableLayoutPanelSolid";
		this.tableLayoutPanelSolid.RowCount = 8;
		this.tableLayoutPanelSolid.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelSolid.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5f));
		this.tableLayoutPanelSolid.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelSolid.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5f));
		this.tableLayoutPanelSolid.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelSolid.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelSolid.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5f));
		this.tableLayoutPanelSolid.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelSolid.Size = new System.Drawing.Size(260, 167);
		this.tableLayoutPanelSolid.TabIndex = 1;
		this.tableLayoutPanelSolid.SetColumnSpan(this.trackBarSolidTransparency, 3);
		this.trackBarSolidTransparency.Location = new System.Drawing.Point(81, 61);
		this.trackBarSolidTransparency.Maximum = 100;
		this.trackBarSolidTransparency.Name = "trackBarSolidTransparency";
		this.trackBarSolidTransparency.Size = new System.Drawing.Size(176, 45);
		this.trackBarSolidTransparency.TabIndex = 4;
		this.trackBarSolidTransparency.TickFrequency = 10;
		this.trackBarSolidTransparency.ValueChanged += new System.EventHandler(trackBarSolidTransparency_ValueChanged);
		this.labelSolidTransparency.AutoSize = true;
		this.labelSolidTransparency.Location = new System.Drawing.Point(3, 66);
		this.labelSolidTransparency.Margin = new System.Windows.Forms.Padding(3, 8, 0, 0);
		this.labelSolidTransparency.Name = "labelSolidTransparency";
		this.labelSolidTransparency.Size = new System.Drawing.Size(75, 13);
		this.labelSolidTransparency.TabIndex = 3;
		this.labelSolidTransparency.Text = "&Transparency:";
		this.labelSolidColor.Anchor = System.Windows.Forms.AnchorStyles.Left;
		this.labelSolidColor.AutoSize = true;
		this.labelSolidColor.Location = new System.Drawing.Point(3, 33);
		this.labelSolidColor.Name = "labelSolidColor";
		this.labelSolidColor.Size = new System.Drawing.Size(34, 13);
		this.labelSolidColor.TabIndex = 1;
		this.labelSolidColor.Text = "&Color:";
		this.tableLayoutPanelSolid.SetColumnSpan(this.lineLabelSolidOptions, 4);
		this.lineLabelSolidOptions.Dock = System.Windows.Forms.DockStyle.Top;
		this.lineLabelSolidOptions.Location = new System.Drawing.Point(3, 3);
		this.lineLabelSolidOptions.Name = "lineLabelSolidOptions";
		this.lineLabelSolidOptions.Size = new System.Drawing.Size(254, 15);
		this.lineLabelSolidOptions.TabIndex = 0;
		this.lineLabelSolidOptions.Text = "Line options";
		this.colorPickerSolid.Dock = System.Windows.Forms.DockStyle.Fill;
		this.colorPickerSolid.Location = new System.Drawing.Point(89, 29);
		this.colorPickerSolid.Name = "colorPickerSolid";
		this.colorPickerSolid.Size = new System.Drawing.Size(160, 21);
		this.colorPickerSolid.TabIndex = 2;
		this.colorPickerSolid.Text = "colorPickerSolid";
		this.colorPickerSolid.AddSelectionChanged(OnPickerChanged);
		this.labelSolidWeight.Anchor = System.Windows.Forms.AnchorStyles.Left;
		this.labelSolidWeight.AutoSize = true;
		this.labelSolidWeight.Location = new System.Drawing.Point(3, 147);
		this.labelSolidWeight.Name = "labelSolidWeight";
		this.labelSolidWeight.Size = new System.Drawing.Size(44, 13);
		this.labelSolidWeight.TabIndex = 7;
		this.labelSolidWeight.Text = "&Weight:";
		this.numericUpDownSolidWeight.DecimalPlaces = 2;
		this.numericUpDownSolidWeight.Increment = new decimal(new int[4] { 25, 0, 0, 131072 });
		this.numericUpDownSolidWeight.Location = new System.Drawing.Point(89, 144);
		this.numericUpDownSolidWeight.Maximum = new decimal(new int[4] { 1584, 0, 0, 0 });
		this.numericUpDownSolidWeight.Name = "numericUpDownSolidWeight";
		this.numericUpDownSolidWeight.Size = new System.Drawing.Size(72, 20);
		this.numericUpDownSolidWeight.TabIndex = 8;
		this.dashStylePicker.Location = new System.Drawing.Point(89, 112);
		this.dashStylePicker.Name = "dashStylePicker";
		this.dashStylePicker.Size = new System.Drawing.Size(135, 21);
		this.dashStylePicker.TabIndex = 6;
		this.dashStylePicker.Text = "dashStylePicker";
		this.dashStylePicker.AddSelectionChanged(OnPickerChanged);
		this.labelDashStyle.Anchor = System.Windows.Forms.AnchorStyles.Left;
		this.labelDashStyle.AutoSize = true;
		this.labelDashStyle.Location = new System.Drawing.Point(3, 116);
		this.labelDashStyle.Name = "labelDashStyle";
		this.labelDashStyle.Size = new System.Drawing.Size(59, 13);
		this.labelDashStyle.TabIndex = 5;
		this.labelDashStyle.Text = "&Dash style:";
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.Controls.Add(this.tableLayoutPanelMain);
		base.Name = "PanelLine";
		base.Size = new System.Drawing.Size(480, 480);
		this.tableLayoutPanelMain.ResumeLayout(false);
		this.tableLayoutPanelMain.PerformLayout();
		this.tableLayoutPanelLineType.ResumeLayout(false);
		this.tableLayoutPanelLineType.PerformLayout();
		this.tableLayoutPanelSolid.ResumeLayout(false);
		this.tableLayoutPanelSolid.PerformLayout();
		((System.ComponentModel.ISupportInitialize)this.trackBarSolidTransparency).EndInit();
		((System.ComponentModel.ISupportInitialize)this.numericUpDownSolidWeight).EndInit();
		base.ResumeLayout(false);
	}
}
