/*
 * A Windows Forms options panel that shows and edits the error bars of one chart series in one
 * direction. SetSeries stores the series and direction before RunGuarded is called. Apply reads
 * the current error-bar settings from the series' chart records into the radio buttons, the cap
 * check box and the text boxes. User changes reach OnAction, which either builds and runs a
 * FormatErrorBarsCommand through ApplyErrorBars or moves focus to a custom text box.
 * UpdateControls then enables only the inputs that fit the chosen display and type, and Validate
 * runs the same command without displaying its exceptions.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Commands;

internal class SeriesErrorBarsPanel : OptionsPanelBase {
    /// <summary>
    /// Set by SetSeries and also cast to ChartRecords in GetChartRecords, so it must be assigned
    /// before Apply, OnAction or Validate reach the chart.
    /// </summary>
    private SpreadsheetGear.Charts.ISeries series;
    /// <summary>
    /// Passed unchanged to GetErrorBars when loading and to the format command when applying, so
    /// both sides address the same bars.
    /// </summary>
    private SpreadsheetGear.Charts.ErrorBarDirection direction;
    /// <summary>
    /// These three inputs wrap the amount text boxes, and ApplyErrorBars reads their parsed values,
    /// falling back to a default when the input is invalid.
    /// </summary>
    private NumericInput fixedValueInput;
    private NumericInput percentInput;
    private NumericInput stDevInput;
    /// <summary>
    /// The custom boxes get text bindings rather than numeric inputs because their text goes to the
    /// command without being parsed.
    /// </summary>
    private TextBoxBinding customPlusBinding;
    private TextBoxBinding customMinusBinding;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
    private LineLabel lineLabelErrorValue;
    private LineLabel lineLabelDisplayOptions;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanelDisplayOptions;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanelErrorValue;
    private System.Windows.Forms.RadioButton radioButtonFixedValue;
    private System.Windows.Forms.TextBox textBoxFixedValue;
    private System.Windows.Forms.RadioButton radioButtonPercent;
    private System.Windows.Forms.TextBox textBoxPercent;
    private System.Windows.Forms.RadioButton radioButtonStDev;
    private System.Windows.Forms.TextBox textBoxStDev;
    private System.Windows.Forms.RadioButton radioButtonStError;
    private System.Windows.Forms.RadioButton radioButtonNone;
    private System.Windows.Forms.RadioButton radioButtonPlus;
    private System.Windows.Forms.RadioButton radioButtonMinus;
    private System.Windows.Forms.RadioButton radioButtonBoth;
    private System.Windows.Forms.CheckBox checkBoxShowCap;
    private System.Windows.Forms.RadioButton radioButtonCustom;
    private System.Windows.Forms.TextBox textBoxCustomPlus;
    private System.Windows.Forms.TextBox textBoxCustomMinus;
    private System.Windows.Forms.Label labelCustomPlus;
    private System.Windows.Forms.Label labelCustomMinus;
    public SeriesErrorBarsPanel() : this(null) {
    }
    internal SeriesErrorBarsPanel(WorkbookSetContext context) : base(context) {
        InitializeComponent();
        // The validators are created after InitializeComponent because they wrap text boxes that
        // only exist once it has run.
        fixedValueInput = CreateRangeValidator(textBoxFixedValue, Tone.Four, 0d, 0d);
        percentInput = CreateRangeValidator(textBoxPercent, Tone.Four, 0d, 0d);
        stDevInput = CreateRangeValidator(textBoxStDev, Tone.Four, 0d, 0d);
        customPlusBinding = CreateValidator(textBoxCustomPlus, true);
        customPlusBinding.SetCancelOnInvalid(true);
        customMinusBinding = CreateValidator(textBoxCustomMinus, true);
        customMinusBinding.SetCancelOnInvalid(true);
    }
    /// <summary>
    /// Disables the whole panel when the chart sheet can't be edited, then UpdateControls refines
    /// each control inside it.
    /// </summary>
    internal override void UpdateEnabled() {
        this.Enabled = CanEdit();
        UpdateControls();
    }
    internal void SetSeries(SpreadsheetGear.Charts.ISeries series, SpreadsheetGear.Charts.ErrorBarDirection direction) {
        this.series = series;
        this.direction = direction;
        base.RunGuarded();
    }
    internal override void Apply() {
        SpreadsheetGear.Charts.ErrorBarInclude include;
        SpreadsheetGear.Charts.ErrorBarType type;
        SpreadsheetGear.Charts.EndStyleCap endStyle;
        double amount;
        string plusValues, minusValues;
        // All settings come back in one call, and the switches below map them onto the controls.
        GetChartRecords().GetErrorBars(direction, out include, out type, out endStyle, out amount, out plusValues, out minusValues);
        // An include value that matches none of the cases leaves the display radio buttons as they
        // were.
        switch (include) {
        case SpreadsheetGear.Charts.ErrorBarInclude.None:
            radioButtonNone.Checked = true;
            break;
        case SpreadsheetGear.Charts.ErrorBarInclude.MinusValues:
            radioButtonMinus.Checked = true;
            break;
        case SpreadsheetGear.Charts.ErrorBarInclude.PlusValues:
            radioButtonPlus.Checked = true;
            break;
        case SpreadsheetGear.Charts.ErrorBarInclude.Both:
            radioButtonBoth.Checked = true;
            break;
        }
        checkBoxShowCap.Checked = endStyle == SpreadsheetGear.Charts.EndStyleCap.Cap;
        // The custom boxes are reset to empty for every type except Custom, so formulas from an
        // earlier load don't remain. A null custom string also becomes empty.
        string plusText = "";
        string minusText = "";
        switch (type) {
        case SpreadsheetGear.Charts.ErrorBarType.Percent:
            radioButtonPercent.Checked = true;
            // Only the box for the loaded type is filled; the other amount boxes keep whatever
            // text they already held. The amount is formatted with the current culture.
            percentInput.SetText(amount.ToString());
            break;
        case SpreadsheetGear.Charts.ErrorBarType.FixedValue:
            radioButtonFixedValue.Checked = true;
            fixedValueInput.SetText(amount.ToString());
            break;
        case SpreadsheetGear.Charts.ErrorBarType.StDev:
            radioButtonStDev.Checked = true;
            stDevInput.SetText(amount.ToString());
            break;
        case SpreadsheetGear.Charts.ErrorBarType.Custom:
            radioButtonCustom.Checked = true;
            if (plusValues != null) {
                plusText = plusValues;
            }
            if (minusValues != null) {
                minusText = minusValues;
            }
            break;
        // Standard error takes no amount, so no box is filled.
        case SpreadsheetGear.Charts.ErrorBarType.StError:
            radioButtonStError.Checked = true;
            break;
        }
        customPlusBinding.SetText(plusText);
        customMinusBinding.SetText(minusText);
        // The error icons are cleared after loading, so text set from the chart shows no error.
        fixedValueInput.ClearError();
        percentInput.ClearError();
        stDevInput.ClearError();
        customPlusBinding.ClearError();
        customMinusBinding.ClearError();
    }
    /// <summary>
    /// For Custom, edits made in the custom boxes return at once and skip UpdateControls. Choosing
    /// Custom moves focus instead of applying: to the minus box when only Minus is shown, otherwise
    /// to the plus box. Choosing None applies at once. For example, Custom with Both focuses the
    /// plus box and sends no command.
    /// </summary>
    internal override void OnAction(object sender) {
        SpreadsheetGear.Charts.ErrorBarType type = GetErrorBarType();
        if (type == SpreadsheetGear.Charts.ErrorBarType.Custom) {
            if (sender == textBoxCustomPlus || sender == textBoxCustomMinus) {
                return;
            }
            switch (GetInclude()) {
            case SpreadsheetGear.Charts.ErrorBarInclude.None:
                ApplyErrorBars(false);
                break;
            case SpreadsheetGear.Charts.ErrorBarInclude.MinusValues:
                customMinusBinding.GetInputControl().Focus();
                break;
            case SpreadsheetGear.Charts.ErrorBarInclude.PlusValues:
            case SpreadsheetGear.Charts.ErrorBarInclude.Both:
                customPlusBinding.GetInputControl().Focus();
                break;
            }
        } else {
            ApplyErrorBars(false);
        }
        UpdateControls();
    }
    /// <summary>
    /// Runs the same command quietly and counts any exception as invalid, so the caller gets false
    /// rather than an error.
    /// </summary>
    internal override bool Validate(object sender) {
        bool valid = true;
        try {
            valid = ApplyErrorBars(true);
        } catch (System.Exception) {
            valid = false;
        }
        return valid;
    }
    internal override string GetTitle() {
        return "Select or enter series error bar options";
    }
    private bool CanEdit() {
        return GetActiveValidator().CanEditChartSheet;
    }
    private SpreadsheetGear.Charts.IChart GetChart() {
        return GetChartContext().Chart;
    }
    private ChartContext GetChartContext() {
        return GetChartRecords().GetSeriesGroup();
    }
    private bool IncludesMinus() {
        SpreadsheetGear.Charts.ErrorBarInclude include = GetInclude();
        return include == SpreadsheetGear.Charts.ErrorBarInclude.MinusValues || include == SpreadsheetGear.Charts.ErrorBarInclude.Both;
    }
    private bool IncludesPlus() {
        SpreadsheetGear.Charts.ErrorBarInclude include = GetInclude();
        return include == SpreadsheetGear.Charts.ErrorBarInclude.PlusValues || include == SpreadsheetGear.Charts.ErrorBarInclude.Both;
    }
    private SpreadsheetGear.Charts.EndStyleCap GetEndStyle() {
        if (!checkBoxShowCap.Checked) {
            return SpreadsheetGear.Charts.EndStyleCap.NoCap;
        }
        return SpreadsheetGear.Charts.EndStyleCap.Cap;
    }
    /// <summary>
    /// When no display button is checked, the result is None.
    /// </summary>
    private SpreadsheetGear.Charts.ErrorBarInclude GetInclude() {
        if (radioButtonBoth.Checked) {
            return SpreadsheetGear.Charts.ErrorBarInclude.Both;
        }
        if (radioButtonPlus.Checked) {
            return SpreadsheetGear.Charts.ErrorBarInclude.PlusValues;
        }
        if (radioButtonMinus.Checked) {
            return SpreadsheetGear.Charts.ErrorBarInclude.MinusValues;
        }
        return SpreadsheetGear.Charts.ErrorBarInclude.None;
    }
    /// <summary>
    /// FixedValue is the fallback, so it is also returned when no type button is checked.
    /// </summary>
    private SpreadsheetGear.Charts.ErrorBarType GetErrorBarType() {
        if (radioButtonPercent.Checked) {
            return SpreadsheetGear.Charts.ErrorBarType.Percent;
        }
        if (radioButtonStDev.Checked) {
            return SpreadsheetGear.Charts.ErrorBarType.StDev;
        }
        if (radioButtonStError.Checked) {
            return SpreadsheetGear.Charts.ErrorBarType.StError;
        }
        if (radioButtonCustom.Checked) {
            return SpreadsheetGear.Charts.ErrorBarType.Custom;
        }
        return SpreadsheetGear.Charts.ErrorBarType.FixedValue;
    }
    private SpreadsheetGear.Charts.ISeries GetSeries() {
        return series;
    }
    private ChartRecords GetChartRecords() {
        return (ChartRecords)(object)series;
    }
    /// <summary>
    /// Type choices are active only when the sheet is editable and the display is not None. For
    /// example, Custom with Plus enables the plus label and box and disables the minus pair.
    /// </summary>
    private void UpdateControls() {
        bool enabled = CanEdit() && !radioButtonNone.Checked;
        checkBoxShowCap.Enabled = enabled;
        radioButtonFixedValue.Enabled = enabled;
        radioButtonPercent.Enabled = enabled;
        radioButtonStDev.Enabled = enabled;
        radioButtonStError.Enabled = enabled;
        radioButtonCustom.Enabled = enabled;
        textBoxFixedValue.Enabled = radioButtonFixedValue.Checked & enabled;
        textBoxPercent.Enabled = radioButtonPercent.Checked & enabled;
        textBoxStDev.Enabled = radioButtonStDev.Checked & enabled;
        labelCustomPlus.Enabled = (radioButtonCustom.Checked && IncludesPlus()) & enabled;
        textBoxCustomPlus.Enabled = labelCustomPlus.Enabled;
        labelCustomMinus.Enabled = (radioButtonCustom.Checked && IncludesMinus()) & enabled;
        textBoxCustomMinus.Enabled = labelCustomMinus.Enabled;
    }
    /// <summary>
    /// Builds the command from the current control state. With quiet set, exceptions are not
    /// displayed, and the result of ExecuteCommand is returned.
    /// </summary>
    private bool ApplyErrorBars(bool quiet) {
        SpreadsheetGear.Charts.ErrorBarInclude include = GetInclude();
        SpreadsheetGear.Charts.ErrorBarType type = GetErrorBarType();
        SpreadsheetGear.Charts.EndStyleCap endStyle = GetEndStyle();
        double amount = 0d;
        string plusValues = null;
        string minusValues = null;
        // When include equals the enum's default value, amount stays 0 and both value strings stay
        // null.
        if (include != default(SpreadsheetGear.Charts.ErrorBarInclude)) {
            switch (type) {
            case SpreadsheetGear.Charts.ErrorBarType.Percent:
                percentInput.ValidateInput();
                // An invalid percent falls back to 5. For example, the text "abc" fails
                // ValidateInput, so IsValid is false and the amount becomes 5.
                amount = percentInput.IsValid() ? percentInput.GetParsedValue() : 5d;
                break;
            case SpreadsheetGear.Charts.ErrorBarType.StDev:
                stDevInput.ValidateInput();
                amount = stDevInput.IsValid() ? stDevInput.GetParsedValue() : 1d;
                break;
            case SpreadsheetGear.Charts.ErrorBarType.Custom:
                if (IncludesPlus()) {
                    plusValues = customPlusBinding.GetText();
                    if (string.IsNullOrEmpty(plusValues)) {
                        // An empty custom box is replaced by the formula ={1}, so each included
                        // side always sends a value. A side that is not included stays null.
                        plusValues = "={1}";
                    }
                }
                if (IncludesMinus()) {
                    minusValues = customMinusBinding.GetText();
                    if (string.IsNullOrEmpty(minusValues)) {
                        minusValues = "={1}";
                    }
                }
                break;
            case SpreadsheetGear.Charts.ErrorBarType.StError:
                break;
            default:
                // Any other type, FixedValue included, is forced to FixedValue with a fallback
                // amount of 1.
                type = SpreadsheetGear.Charts.ErrorBarType.FixedValue;
                fixedValueInput.ValidateInput();
                amount = fixedValueInput.IsValid() ? fixedValueInput.GetParsedValue() : 1d;
                break;
            }
        }
        SpreadsheetGear.Commands.Command command = new ChartCommand.FormatErrorBarsCommand(GetChart(), GetSeries(), direction, include, type, endStyle, amount, plusValues, minusValues);
        if (quiet) {
            // Validate relies on this to fail without showing the command's exception.
            command.DisplayException = false;
        }
        return ExecuteCommand(command);
    }
    /// <summary>
    /// Any change to the cap check box, on or off, goes through HandleAction.
    /// </summary>
    private void checkBoxShowCap_CheckedChanged(object sender, System.EventArgs e) {
        HandleAction(sender);
    }
    /// <summary>
    /// Every radio button in both groups is wired to this handler. Switching a radio button raises
    /// CheckedChanged on the one being cleared and on the one being set, and this filter lets only
    /// the newly checked button trigger the action.
    /// </summary>
    private void radioButtonCustom_CheckedChanged(object sender, System.EventArgs e) {
        if (((System.Windows.Forms.RadioButton)sender).Checked) {
            HandleAction(sender);
        }
    }
    /// <summary>
    /// Disposes the designer component container, if one was created, before the base cleanup.
    /// </summary>
    protected override void Dispose(bool disposing) {
        if (disposing && components != null) {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
    /// <summary>
    /// Builds the layout: a one-column main table holds the two headings, the display-option table
    /// and the error-value table. The error-value table has four columns, with the custom labels in
    /// column 1 and the text boxes in column 2. The event handlers are also attached here.
    /// </summary>
    private void InitializeComponent() {
        tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
        lineLabelErrorValue = new LineLabel();
        lineLabelDisplayOptions = new LineLabel();
        tableLayoutPanelDisplayOptions = new System.Windows.Forms.TableLayoutPanel();
        radioButtonNone = new System.Windows.Forms.RadioButton();
        radioButtonPlus = new System.Windows.Forms.RadioButton();
        radioButtonMinus = new System.Windows.Forms.RadioButton();
        radioButtonBoth = new System.Windows.Forms.RadioButton();
        checkBoxShowCap = new System.Windows.Forms.CheckBox();
        tableLayoutPanelErrorValue = new System.Windows.Forms.TableLayoutPanel();
        textBoxStDev = new System.Windows.Forms.TextBox();
        radioButtonStError = new System.Windows.Forms.RadioButton();
        radioButtonStDev = new System.Windows.Forms.RadioButton();
        textBoxPercent = new System.Windows.Forms.TextBox();
        radioButtonPercent = new System.Windows.Forms.RadioButton();
        textBoxFixedValue = new System.Windows.Forms.TextBox();
        radioButtonFixedValue = new System.Windows.Forms.RadioButton();
        radioButtonCustom = new System.Windows.Forms.RadioButton();
        textBoxCustomPlus = new System.Windows.Forms.TextBox();
        labelCustomPlus = new System.Windows.Forms.Label();
        labelCustomMinus = new System.Windows.Forms.Label();
        textBoxCustomMinus = new System.Windows.Forms.TextBox();
        tableLayoutPanelMain.SuspendLayout();
        tableLayoutPanelDisplayOptions.SuspendLayout();
        tableLayoutPanelErrorValue.SuspendLayout();
        this.SuspendLayout();
        tableLayoutPanelMain.ColumnCount = 1;
        tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
        tableLayoutPanelMain.Controls.Add(lineLabelErrorValue, 0, 3);
        tableLayoutPanelMain.Controls.Add(lineLabelDisplayOptions, 0, 0);
        tableLayoutPanelMain.Controls.Add(tableLayoutPanelDisplayOptions, 0, 1);
        tableLayoutPanelMain.Controls.Add(tableLayoutPanelErrorValue, 0, 4);
        tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
        tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
        tableLayoutPanelMain.Margin = new System.Windows.Forms.Padding(0);
        tableLayoutPanelMain.Name = "tableLayoutPanelMain";
        tableLayoutPanelMain.Padding = new System.Windows.Forms.Padding(8, 5, 8, 8);
        tableLayoutPanelMain.RowCount = 5;
        tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
        tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
        tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10f));
        tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
        tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
        tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20f));
        tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20f));
        tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20f));
        tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20f));
        tableLayoutPanelMain.Size = new System.Drawing.Size(480, 480);
        tableLayoutPanelMain.TabIndex = 0;
        lineLabelErrorValue.Dock = System.Windows.Forms.DockStyle.Top;
        lineLabelErrorValue.Location = new System.Drawing.Point(11, 167);
        lineLabelErrorValue.Name = "lineLabelErrorValue";
        lineLabelErrorValue.Size = new System.Drawing.Size(458, 15);
        lineLabelErrorValue.TabIndex = 2;
        lineLabelErrorValue.TabStop = false;
        lineLabelErrorValue.Text = "Error value";
        lineLabelDisplayOptions.Dock = System.Windows.Forms.DockStyle.Top;
        lineLabelDisplayOptions.Location = new System.Drawing.Point(11, 8);
        lineLabelDisplayOptions.Name = "lineLabelDisplayOptions";
        lineLabelDisplayOptions.Size = new System.Drawing.Size(458, 15);
        lineLabelDisplayOptions.TabIndex = 0;
        lineLabelDisplayOptions.TabStop = false;
        lineLabelDisplayOptions.Text = "Display options";
        tableLayoutPanelDisplayOptions.AutoSize = true;
        tableLayoutPanelDisplayOptions.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        tableLayoutPanelDisplayOptions.ColumnCount = 1;
        tableLayoutPanelDisplayOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        tableLayoutPanelDisplayOptions.Controls.Add(radioButtonNone, 0, 0);
        tableLayoutPanelDisplayOptions.Controls.Add(radioButtonPlus, 0, 1);
        tableLayoutPanelDisplayOptions.Controls.Add(radioButtonMinus, 0, 2);
        tableLayoutPanelDisplayOptions.Controls.Add(radioButtonBoth, 0, 3);
        tableLayoutPanelDisplayOptions.Controls.Add(checkBoxShowCap, 0, 5);
        tableLayoutPanelDisplayOptions.Location = new System.Drawing.Point(11, 29);
        tableLayoutPanelDisplayOptions.Name = "tableLayoutPanelDisplayOptions";
        tableLayoutPanelDisplayOptions.RowCount = 6;
        tableLayoutPanelDisplayOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
        tableLayoutPanelDisplayOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
        tableLayoutPanelDisplayOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
        tableLayoutPanelDisplayOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
        tableLayoutPanelDisplayOptions.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 7f));
        tableLayoutPanelDisplayOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
        tableLayoutPanelDisplayOptions.Size = new System.Drawing.Size(180, 122);
        tableLayoutPanelDisplayOptions.TabIndex = 1;
        radioButtonNone.AutoSize = true;
        radioButtonNone.Location = new System.Drawing.Point(3, 3);
        radioButtonNone.Name = "radioButtonNone";
        radioButtonNone.Size = new System.Drawing.Size(51, 17);
        radioButtonNone.TabIndex = 0;
        radioButtonNone.TabStop = true;
        radioButtonNone.Text = "&None";
        radioButtonNone.UseVisualStyleBackColor = true;
        radioButtonNone.CheckedChanged += new System.EventHandler(radioButtonCustom_CheckedChanged);
        radioButtonPlus.AutoSize = true;
        radioButtonPlus.Location = new System.Drawing.Point(3, 26);
        radioButtonPlus.Name = "radioButtonPlus";
        radioButtonPlus.Size = new System.Drawing.Size(45, 17);
        radioButtonPlus.TabIndex = 1;
        radioButtonPlus.TabStop = true;
        radioButtonPlus.Text = "P&lus";
        radioButtonPlus.UseVisualStyleBackColor = true;
        radioButtonPlus.CheckedChanged += new System.EventHandler(radioButtonCustom_CheckedChanged);
        radioButtonMinus.AutoSize = true;
        radioButtonMinus.Location = new System.Drawing.Point(3, 49);
        radioButtonMinus.Name = "radioButtonMinus";
        radioButtonMinus.Size = new System.Drawing.Size(53, 17);
        radioButtonMinus.TabIndex = 2;
        radioButtonMinus.TabStop = true;
        radioButtonMinus.Text = "&Minus";
        radioButtonMinus.UseVisualStyleBackColor = true;
        radioButtonMinus.CheckedChanged += new System.EventHandler(radioButtonCustom_CheckedChanged);
        radioButtonBoth.AutoSize = true;
        radioButtonBoth.Location = new System.Drawing.Point(3, 72);
        radioButtonBoth.Name = "radioButtonBoth";
        radioButtonBoth.Size = new System.Drawing.Size(47, 17);
        radioButtonBoth.TabIndex = 3;
        radioButtonBoth.TabStop = true;
        radioButtonBoth.Text = "&Both";
        radioButtonBoth.UseVisualStyleBackColor = true;
        radioButtonBoth.CheckedChanged += new System.EventHandler(radioButtonCustom_CheckedChanged);
        checkBoxShowCap.AutoSize = true;
        checkBoxShowCap.Location = new System.Drawing.Point(3, 102);
        checkBoxShowCap.Name = "checkBoxShowCap";
        checkBoxShowCap.Size = new System.Drawing.Size(174, 17);
        checkBoxShowCap.TabIndex = 4;
        checkBoxShowCap.Text = "S&how caps on end of error bars";
        checkBoxShowCap.UseVisualStyleBackColor = true;
        checkBoxShowCap.CheckedChanged += new System.EventHandler(checkBoxShowCap_CheckedChanged);
        tableLayoutPanelErrorValue.AutoSize = true;
        tableLayoutPanelErrorValue.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        tableLayoutPanelErrorValue.ColumnCount = 4;
        tableLayoutPanelErrorValue.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        tableLayoutPanelErrorValue.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        tableLayoutPanelErrorValue.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        tableLayoutPanelErrorValue.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40f));
        tableLayoutPanelErrorValue.Controls.Add(textBoxStDev, 2, 2);
        tableLayoutPanelErrorValue.Controls.Add(radioButtonStError, 0, 3);
        tableLayoutPanelErrorValue.Controls.Add(radioButtonStDev, 0, 2);
        tableLayoutPanelErrorValue.Controls.Add(textBoxPercent, 2, 1);
        tableLayoutPanelErrorValue.Controls.Add(radioButtonPercent, 0, 1);
        tableLayoutPanelErrorValue.Controls.Add(textBoxFixedValue, 2, 0);
        tableLayoutPanelErrorValue.Controls.Add(radioButtonFixedValue, 0, 0);
        tableLayoutPanelErrorValue.Controls.Add(radioButtonCustom, 0, 5);
        tableLayoutPanelErrorValue.Controls.Add(textBoxCustomPlus, 2, 5);
        tableLayoutPanelErrorValue.Controls.Add(labelCustomPlus, 1, 5);
        tableLayoutPanelErrorValue.Controls.Add(labelCustomMinus, 1, 6);
        tableLayoutPanelErrorValue.Controls.Add(textBoxCustomMinus, 2, 6);
        tableLayoutPanelErrorValue.Location = new System.Drawing.Point(11, 188);
        tableLayoutPanelErrorValue.Name = "tableLayoutPanelErrorValue";
        tableLayoutPanelErrorValue.RowCount = 7;
        tableLayoutPanelErrorValue.RowStyles.Add(new System.Windows.Forms.RowStyle());
        tableLayoutPanelErrorValue.RowStyles.Add(new System.Windows.Forms.RowStyle());
        tableLayoutPanelErrorValue.RowStyles.Add(new System.Windows.Forms.RowStyle());
        tableLayoutPanelErrorValue.RowStyles.Add(new System.Windows.Forms.RowStyle());
        tableLayoutPanelErrorValue.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 7f));
        tableLayoutPanelErrorValue.RowStyles.Add(new System.Windows.Forms.RowStyle());
        tableLayoutPanelErrorValue.RowStyles.Add(new System.Windows.Forms.RowStyle());
        tableLayoutPanelErrorValue.Size = new System.Drawing.Size(417, 142);
        tableLayoutPanelErrorValue.TabIndex = 3;
        textBoxStDev.Location = new System.Drawing.Point(137, 46);
        textBoxStDev.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
        textBoxStDev.Name = "textBoxStDev";
        textBoxStDev.Size = new System.Drawing.Size(74, 20);
        textBoxStDev.TabIndex = 5;
        radioButtonStError.AutoSize = true;
        tableLayoutPanelErrorValue.SetColumnSpan(radioButtonStError, 2);
        radioButtonStError.Location = new System.Drawing.Point(3, 72);
        radioButtonStError.Name = "radioButtonStError";
        radioButtonStError.Size = new System.Drawing.Size(92, 17);
        radioButtonStError.TabIndex = 6;
        radioButtonStError.TabStop = true;
        radioButtonStError.Text = "Standard &error";
        radioButtonStError.UseVisualStyleBackColor = true;
        radioButtonStError.CheckedChanged += new System.EventHandler(radioButtonCustom_CheckedChanged);
        radioButtonStDev.AutoSize = true;
        tableLayoutPanelErrorValue.SetColumnSpan(radioButtonStDev, 2);
        radioButtonStDev.Location = new System.Drawing.Point(3, 49);
        radioButtonStDev.Name = "radioButtonStDev";
        radioButtonStDev.Size = new System.Drawing.Size(128, 17);
        radioButtonStDev.TabIndex = 4;
        radioButtonStDev.TabStop = true;
        radioButtonStDev.Text = "&Standard deviation(s):";
        radioButtonStDev.UseVisualStyleBackColor = true;
        radioButtonStDev.CheckedChanged += new System.EventHandler(radioButtonCustom_CheckedChanged);
        textBoxPercent.Location = new System.Drawing.Point(137, 23);
        textBoxPercent.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
        textBoxPercent.Name = "textBoxPercent";
        textBoxPercent.Size = new System.Drawing.Size(74, 20);
        textBoxPercent.TabIndex = 3;
        radioButtonPercent.AutoSize = true;
        tableLayoutPanelErrorValue.SetColumnSpan(radioButtonPercent, 2);
        radioButtonPercent.Location = new System.Drawing.Point(3, 26);
        radioButtonPercent.Name = "radioButtonPercent";
        radioButtonPercent.Size = new System.Drawing.Size(65, 17);
        radioButtonPercent.TabIndex = 2;
        radioButtonPercent.TabStop = true;
        radioButtonPercent.Text = "&Percent:";
        radioButtonPercent.UseVisualStyleBackColor = true;
        radioButtonPercent.CheckedChanged += new System.EventHandler(radioButtonCustom_CheckedChanged);
        textBoxFixedValue.Location = new System.Drawing.Point(137, 0);
        textBoxFixedValue.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
        textBoxFixedValue.Name = "textBoxFixedValue";
        textBoxFixedValue.Size = new System.Drawing.Size(74, 20);
        textBoxFixedValue.TabIndex = 1;
        radioButtonFixedValue.AutoSize = true;
        tableLayoutPanelErrorValue.SetColumnSpan(radioButtonFixedValue, 2);
        radioButtonFixedValue.Location = new System.Drawing.Point(3, 3);
        radioButtonFixedValue.Name = "radioButtonFixedValue";
        radioButtonFixedValue.Size = new System.Drawing.Size(53, 17);
        radioButtonFixedValue.TabIndex = 0;
        radioButtonFixedValue.TabStop = true;
        radioButtonFixedValue.Text = "&Fixed:";
        radioButtonFixedValue.UseVisualStyleBackColor = true;
        radioButtonFixedValue.CheckedChanged += new System.EventHandler(radioButtonCustom_CheckedChanged);
        radioButtonCustom.AutoSize = true;
        radioButtonCustom.Location = new System.Drawing.Point(3, 102);
        radioButtonCustom.Name = "radioButtonCustom";
        radioButtonCustom.Size = new System.Drawing.Size(60, 17);
        radioButtonCustom.TabIndex = 7;
        radioButtonCustom.TabStop = true;
        radioButtonCustom.Text = "&Custom";
        radioButtonCustom.UseVisualStyleBackColor = true;
        radioButtonCustom.CheckedChanged += new System.EventHandler(radioButtonCustom_CheckedChanged);
        textBoxCustomPlus.Location = new System.Drawing.Point(137, 99);
        textBoxCustomPlus.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
        textBoxCustomPlus.Name = "textBoxCustomPlus";
        textBoxCustomPlus.Size = new System.Drawing.Size(240, 20);
        textBoxCustomPlus.TabIndex = 9;
        labelCustomPlus.Anchor = System.Windows.Forms.AnchorStyles.Left;
        labelCustomPlus.AutoSize = true;
        labelCustomPlus.Location = new System.Drawing.Point(90, 104);
        labelCustomPlus.Margin = new System.Windows.Forms.Padding(24, 0, 3, 0);
        labelCustomPlus.Name = "labelCustomPlus";
        labelCustomPlus.Size = new System.Drawing.Size(30, 13);
        labelCustomPlus.TabIndex = 8;
        labelCustomPlus.Text = "Pl&us:";
        labelCustomMinus.Anchor = System.Windows.Forms.AnchorStyles.Left;
        labelCustomMinus.AutoSize = true;
        labelCustomMinus.Location = new System.Drawing.Point(90, 125);
        labelCustomMinus.Margin = new System.Windows.Forms.Padding(24, 0, 3, 0);
        labelCustomMinus.Name = "labelCustomMinus";
        labelCustomMinus.Size = new System.Drawing.Size(38, 13);
        labelCustomMinus.TabIndex = 10;
        labelCustomMinus.Text = "M&inus:";
        textBoxCustomMinus.Location = new System.Drawing.Point(137, 122);
        textBoxCustomMinus.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
        textBoxCustomMinus.Name = "textBoxCustomMinus";
        textBoxCustomMinus.Size = new System.Drawing.Size(240, 20);
        textBoxCustomMinus.TabIndex = 11;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(tableLayoutPanelMain);
        this.Name = "PanelChartSeriesErrorBars";
        this.Size = new System.Drawing.Size(480, 480);
        tableLayoutPanelMain.ResumeLayout(false);
        tableLayoutPanelMain.PerformLayout();
        tableLayoutPanelDisplayOptions.ResumeLayout(false);
        tableLayoutPanelDisplayOptions.PerformLayout();
        tableLayoutPanelErrorValue.ResumeLayout(false);
        tableLayoutPanelErrorValue.PerformLayout();
        this.ResumeLayout(false);
    }
}
