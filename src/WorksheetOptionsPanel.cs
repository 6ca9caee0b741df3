/*
 * Shows and edits one worksheet's settings in an options panel. It covers the view flags, zoom,
 * gridline color, content protection, hidden state and tab color. SetWorksheet binds the sheet,
 * and Apply copies its state into the controls. Control events go through HandleAction into
 * OnAction. OnAction writes view changes to the sheet's WindowInfo and copies them to the active
 * window's info. Protection, visibility and tab color go through commands instead.
 */
using System;
using System.Windows.Forms;

internal class WorksheetOptionsPanel : OptionsPanelBase {
    /// <summary>
    /// The sheet being edited; it must be set through SetWorksheet before Apply or OnAction runs,
    /// since both dereference it without a null check.
    /// </summary>
    private SpreadsheetGear.IWorksheet worksheet;
    /// <summary>
    /// Wraps numericUpDownZoom with a 10–400 range check; OnAction reads the zoom from it rather
    /// than from the spinner itself.
    /// </summary>
    private NumericInput zoomInput;

    private System.ComponentModel.IContainer components;

    private TableLayoutPanel tableLayoutPanelMain;
    private TableLayoutPanel tableLayoutPanelWindowOptions;
    private CheckBox checkBoxGridlines;
    private CheckBox checkBoxFormulas;
    private CheckBox checkBoxHeadings;
    private CheckBox checkBoxOutline;
    private CheckBox checkBoxZeros;
    private TableLayoutPanel tableLayoutPanelProtection;
    private CheckBox checkBoxProtectContents;
    private CheckBox checkBoxHidden;
    private LineLabel lineLabelWindowOptions;
    private LineLabel lineLabelProtection;
    private LineLabel lineLabelTabOptions;
    private TableLayoutPanel tableLayoutPanelTabOptions;
    private Label labelTabColor;
    private Label labelZoom;
    private NumericUpDown numericUpDownZoom;
    private Label labelGridlineColor;
    private ColorPaletteDropDown colorPickerDropDownGridlines;
    private TableLayoutPanel tableLayoutPanelGridlineColor;
    private RadioButton radioButtonZoom200;
    private RadioButton radioButtonZoom100;
    private RadioButton radioButtonZoom75;
    private RadioButton radioButtonZoom50;
    private RadioButton radioButtonZoomCustom;
    private ColorDropDownControl colorPickerDropDownTabs;

    /// <summary>
    /// Delegates to the context constructor with a null context.
    /// </summary>
    public WorksheetOptionsPanel() : this(null) {
    }

    internal WorksheetOptionsPanel(WorkbookSetContext context) : base(context) {
        this.InitializeComponent();
        // The validator's 10–400 bounds match the spinner's Minimum and Maximum set in
        // InitializeComponent.
        this.zoomInput = this.CreateRangeValidator(this.numericUpDownZoom, Tone.Five, 10.0, 400.0);
    }

    internal void SetWorksheet(SpreadsheetGear.IWorksheet worksheet) {
        this.worksheet = worksheet;
        // The worksheet is stored before RunGuarded so that anything it triggers sees the new
        // sheet.
        this.RunGuarded();
    }

    internal override void UpdateEnabled() {
        base.UpdateEnabled();
        if (this.Enabled) {
            // Hiding a sheet is offered only while the workbook structure is unprotected, and only
            // when the panel itself is enabled.
            this.checkBoxHidden.Enabled = !this.GetWorkbook().ProtectStructure;
        }
    }

    internal override void Apply() {
        this.checkBoxFormulas.Checked = this.GetWindowInfo().DisplayFormulas;
        this.checkBoxGridlines.Checked = this.GetWindowInfo().DisplayGridlines;
        this.checkBoxHeadings.Checked = this.GetWindowInfo().DisplayHeadings;
        this.checkBoxOutline.Checked = this.GetWindowInfo().DisplayOutline;
        this.checkBoxZeros.Checked = this.GetWindowInfo().DisplayZeros;
        this.checkBoxProtectContents.Checked = this.worksheet.ProtectContents;
        this.checkBoxHidden.Checked = (this.worksheet.Visible == SpreadsheetGear.SheetVisibility.Hidden);
        this.colorPickerDropDownGridlines.SetBackColor(SpreadsheetGear.Drawing.Color.GetDrawingColor(ColorPalette.SilverColor));
        this.colorPickerDropDownGridlines.SetColors(this.GetWorkbookColors());
        this.colorPickerDropDownGridlines.SetAutoFit(false);
        // The gridline color index is passed through SetBorderWidth here and read back with
        // GetBorderWidth in OnAction, so both sides must stay paired.
        this.colorPickerDropDownGridlines.SetBorderWidth(this.GetWindowInfo().GridlineColorIndex);
        this.colorPickerDropDownTabs.SetSelection((Workbook2)this.GetWorkbook(), false);
        this.colorPickerDropDownTabs.SetUseTint(false);
        this.colorPickerDropDownTabs.SetStyle(((ITabStyle)this.worksheet.Tab).GetColor());
        int zoom = this.GetWindowInfo().Zoom;
        // Only 200, 100, 75 and 50 map to preset buttons. For example, a zoom of 150 falls to
        // default: Custom is checked and the text is set to "150". Checking a preset button raises
        // CheckedChanged, whose handler sets the spinner to that preset.
        switch (zoom) {
        case 200:
            this.radioButtonZoom200.Checked = true;
            break;
        case 100:
            this.radioButtonZoom100.Checked = true;
            break;
        case 75:
            this.radioButtonZoom75.Checked = true;
            break;
        case 50:
            this.radioButtonZoom50.Checked = true;
            break;
        default:
            this.radioButtonZoomCustom.Checked = true;
            this.zoomInput.SetText(this.GetWindowInfo().Zoom.ToString());
            break;
        }
        // Runs validation after the text may have changed, so the spinner and validator agree with
        // the loaded zoom.
        this.zoomInput.ValidateInput();
    }

    internal override void OnAction(object source) {
        if ((source == this.numericUpDownZoom)) {
            // The stored sheet setting is written first. The active window copy is then taken from
            // it, so both end up holding the same value.
            this.GetWindowInfo().Zoom = this.zoomInput.GetParsedInteger();
            SpreadsheetGear.IWorksheetWindowInfo worksheetWindowInfo = this.GetActiveWindowInfo();
            if ((worksheetWindowInfo != null)) {
                worksheetWindowInfo.Zoom = this.GetWindowInfo().Zoom;
            }
        } else if ((source == this.checkBoxFormulas)) {
            this.GetWindowInfo().DisplayFormulas = this.checkBoxFormulas.Checked;
            SpreadsheetGear.IWorksheetWindowInfo worksheetWindowInfo2 = this.GetActiveWindowInfo();
            if ((worksheetWindowInfo2 != null)) {
                worksheetWindowInfo2.DisplayFormulas = this.GetWindowInfo().DisplayFormulas;
            }
        } else if ((source == this.checkBoxHeadings)) {
            this.GetWindowInfo().DisplayHeadings = this.checkBoxHeadings.Checked;
            SpreadsheetGear.IWorksheetWindowInfo worksheetWindowInfo3 = this.GetActiveWindowInfo();
            if ((worksheetWindowInfo3 != null)) {
                worksheetWindowInfo3.DisplayHeadings = this.GetWindowInfo().DisplayHeadings;
            }
        } else if ((source == this.checkBoxOutline)) {
            this.GetWindowInfo().DisplayOutline = this.checkBoxOutline.Checked;
            SpreadsheetGear.IWorksheetWindowInfo worksheetWindowInfo4 = this.GetActiveWindowInfo();
            if ((worksheetWindowInfo4 != null)) {
                worksheetWindowInfo4.DisplayOutline = this.GetWindowInfo().DisplayOutline;
            }
        } else if ((source == this.checkBoxZeros)) {
            this.GetWindowInfo().DisplayZeros = this.checkBoxZeros.Checked;
            SpreadsheetGear.IWorksheetWindowInfo worksheetWindowInfo5 = this.GetActiveWindowInfo();
            if ((worksheetWindowInfo5 != null)) {
                worksheetWindowInfo5.DisplayZeros = this.GetWindowInfo().DisplayZeros;
            }
        } else if ((source == this.checkBoxGridlines)) {
            this.GetWindowInfo().DisplayGridlines = this.checkBoxGridlines.Checked;
            SpreadsheetGear.IWorksheetWindowInfo worksheetWindowInfo6 = this.GetActiveWindowInfo();
            if ((worksheetWindowInfo6 != null)) {
                worksheetWindowInfo6.DisplayGridlines = this.GetWindowInfo().DisplayGridlines;
            }
        } else if (((source == this.colorPickerDropDownGridlines) && this.colorPickerDropDownGridlines.HasSelectedItem())) {
            this.GetWindowInfo().GridlineColorIndex = this.colorPickerDropDownGridlines.GetBorderWidth();
            SpreadsheetGear.IWorksheetWindowInfo worksheetWindowInfo7 = this.GetActiveWindowInfo();
            if ((worksheetWindowInfo7 != null)) {
                worksheetWindowInfo7.GridlineColorIndex = this.GetWindowInfo().GridlineColorIndex;
            }
        } else if ((source == this.checkBoxProtectContents)) {
            WorksheetCommand.ProtectWorksheetCommand protectCommand = new WorksheetCommand.ProtectWorksheetCommand(this.worksheet, this.checkBoxProtectContents.Checked);
            // If the command does not succeed, the checkbox is reset from the worksheet so the UI
            // matches the actual protection state.
            if (!this.ExecuteCommand(protectCommand)) {
                this.checkBoxProtectContents.Checked = this.worksheet.ProtectContents;
            }
        } else if ((source == this.checkBoxHidden)) {
            SpreadsheetGear.SheetVisibility newVisibility = this.checkBoxHidden.Checked ? SpreadsheetGear.SheetVisibility.Hidden : SpreadsheetGear.SheetVisibility.Visible;
            SheetCommand.SetSheetVisibilityCommand visibilityCommand = new SheetCommand.SetSheetVisibilityCommand(this.worksheet, newVisibility);
            // On failure, for example when hiding is refused, the box is re-synced from the
            // sheet's real visibility.
            if (!this.ExecuteCommand(visibilityCommand)) {
                this.checkBoxHidden.Checked = (this.worksheet.Visible == SpreadsheetGear.SheetVisibility.Hidden);
            }
        } else if (((source == this.colorPickerDropDownTabs) && this.colorPickerDropDownTabs.HasSelectedItem())) {
            SheetCommand.SetTabColorCommand tabColorCommand = new SheetCommand.SetTabColorCommand(this.worksheet, this.colorPickerDropDownTabs.GetStyle());
            this.ExecuteCommand(tabColorCommand);
        }
    }

    internal override string GetTitle() {
        // With no sheet bound, the generic word "worksheet" fills the message placeholder.
        string str = (this.worksheet != null) ? this.worksheet.Name : "worksheet";
        return string.Format("Select worksheet options, or right click {0} for available actions", str);
    }

    /// <summary>
    /// One CheckedChanged handler is shared by every checkbox and zoom radio button. A preset radio
    /// button writes its value into the spinner instead of the window info. Custom only moves focus
    /// to the spinner. All other senders go to HandleAction. The Checked tests skip the event
    /// raised when a radio button is unchecked.
    /// </summary>
    private void checkBoxProtectContents_CheckedChanged(object sender, EventArgs e) {
        if (((sender == this.radioButtonZoom200) && this.radioButtonZoom200.Checked)) {
            this.numericUpDownZoom.Value = 200;
        } else if (((sender == this.radioButtonZoom100) && this.radioButtonZoom100.Checked)) {
            this.numericUpDownZoom.Value = 100;
        } else if (((sender == this.radioButtonZoom75) && this.radioButtonZoom75.Checked)) {
            this.numericUpDownZoom.Value = 75;
        } else if (((sender == this.radioButtonZoom50) && this.radioButtonZoom50.Checked)) {
            this.numericUpDownZoom.Value = 50;
        } else if (((sender == this.radioButtonZoomCustom) && this.radioButtonZoomCustom.Checked)) {
            this.numericUpDownZoom.Focus();
        } else {
            this.HandleAction(sender);
        }
    }

    /// <summary>
    /// Both color dropdowns share this handler; OnAction tells them apart by sender.
    /// </summary>
    private void colorPicker_ValueChanged(object sender, EventArgs e) {
        this.HandleAction(sender);
    }
    
    private SpreadsheetGear.IWorkbook GetWorkbook() {
        return this.worksheet.Workbook;
    }
    
    /// <summary>
    /// Returns null when the sheet has no workbook, leaving the gridline dropdown without workbook
    /// colors.
    /// </summary>
    private SpreadsheetGear.IColors GetWorkbookColors() {
        if ((this.GetWorkbook() != null)) {
            return this.GetWorkbook().Colors;
        }
        return null;
    }
    
    private SpreadsheetGear.IWorksheetWindowInfo GetWindowInfo() {
        return this.worksheet.WindowInfo;
    }

    /// <summary>
    /// Finds the live window info for this sheet in the workbook state. It returns it only when it
    /// is a different object from the sheet's own WindowInfo, so callers never write the same
    /// object twice. It returns null when there is no sheet info or the two are the same.
    /// </summary>
    private SpreadsheetGear.IWorksheetWindowInfo GetActiveWindowInfo() {
        ActiveSheetInfo sheetInfo = this.GetContext().GetWorkbookState().GetSheetInfo(this.worksheet);
        if ((sheetInfo != null)) {
            SpreadsheetGear.IWorksheetWindowInfo info = sheetInfo.GetWorksheetWindowInfo();
            if ((info != this.GetWindowInfo())) {
                return info;
            }
        }
        return null;
    }

    protected override void Dispose(bool disposing) {
        // Only managed components are released when disposing is true; the base class handles the
        // rest.
        if ((disposing && (this.components != null))) {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// The main table stacks the Window options header, window options, gridline color, Protection
    /// header, protection, Tab options header and tab options. Rows 3 and 6 are fixed spacers.
    /// Every checkbox and zoom radio button is hooked to the shared CheckedChanged handler, and
    /// both color dropdowns to colorPicker_ValueChanged.
    /// </summary>
    private void InitializeComponent() {
        this.tableLayoutPanelMain = new TableLayoutPanel();
        this.tableLayoutPanelWindowOptions = new TableLayoutPanel();
        this.numericUpDownZoom = new NumericUpDown();
        this.checkBoxFormulas = new CheckBox();
        this.radioButtonZoomCustom = new RadioButton();
        this.radioButtonZoom50 = new RadioButton();
        this.radioButtonZoom75 = new RadioButton();
        this.radioButtonZoom100 = new RadioButton();
        this.radioButtonZoom200 = new RadioButton();
        this.labelZoom = new Label();
        this.checkBoxGridlines = new CheckBox();
        this.checkBoxZeros = new CheckBox();
        this.checkBoxOutline = new CheckBox();
        this.checkBoxHeadings = new CheckBox();
        this.tableLayoutPanelProtection = new TableLayoutPanel();
        this.checkBoxHidden = new CheckBox();
        this.checkBoxProtectContents = new CheckBox();
        this.lineLabelProtection = new LineLabel();
        this.lineLabelTabOptions = new LineLabel();
        this.tableLayoutPanelTabOptions = new TableLayoutPanel();
        this.labelTabColor = new Label();
        this.tableLayoutPanelGridlineColor = new TableLayoutPanel();
        this.colorPickerDropDownGridlines = new ColorPaletteDropDown();
        this.labelGridlineColor = new Label();
        this.lineLabelWindowOptions = new LineLabel();
        this.colorPickerDropDownTabs = new ColorDropDownControl();
        this.tableLayoutPanelMain.SuspendLayout();
        this.tableLayoutPanelWindowOptions.SuspendLayout();
        this.numericUpDownZoom.BeginInit();
        this.tableLayoutPanelProtection.SuspendLayout();
        this.tableLayoutPanelTabOptions.SuspendLayout();
        this.tableLayoutPanelGridlineColor.SuspendLayout();
        this.SuspendLayout();
        this.tableLayoutPanelMain.ColumnCount = 1;
        this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelWindowOptions, 0, 1);
        this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelProtection, 0, 5);
        this.tableLayoutPanelMain.Controls.Add(this.lineLabelProtection, 0, 4);
        this.tableLayoutPanelMain.Controls.Add(this.lineLabelTabOptions, 0, 7);
        this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelTabOptions, 0, 8);
        this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelGridlineColor, 0, 2);
        this.tableLayoutPanelMain.Controls.Add(this.lineLabelWindowOptions, 0, 0);
        this.tableLayoutPanelMain.Dock = DockStyle.Fill;
        this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
        this.tableLayoutPanelMain.Margin = new Padding(0);
        this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
        this.tableLayoutPanelMain.Padding = new Padding(8, 5, 8, 8);
        this.tableLayoutPanelMain.RowCount = 9;
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 7f));
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 10f));
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
        this.tableLayoutPanelMain.Size = new System.Drawing.Size(480, 480);
        this.tableLayoutPanelMain.TabIndex = 0;
        this.tableLayoutPanelWindowOptions.AutoSize = true;
        this.tableLayoutPanelWindowOptions.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelWindowOptions.ColumnCount = 5;
        this.tableLayoutPanelWindowOptions.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelWindowOptions.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 10f));
        this.tableLayoutPanelWindowOptions.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelWindowOptions.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelWindowOptions.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelWindowOptions.Controls.Add(this.numericUpDownZoom, 4, 4);
        this.tableLayoutPanelWindowOptions.Controls.Add(this.checkBoxFormulas, 0, 0);
        this.tableLayoutPanelWindowOptions.Controls.Add(this.radioButtonZoomCustom, 3, 4);
        this.tableLayoutPanelWindowOptions.Controls.Add(this.radioButtonZoom50, 3, 3);
        this.tableLayoutPanelWindowOptions.Controls.Add(this.radioButtonZoom75, 3, 2);
        this.tableLayoutPanelWindowOptions.Controls.Add(this.radioButtonZoom100, 3, 1);
        this.tableLayoutPanelWindowOptions.Controls.Add(this.radioButtonZoom200, 3, 0);
        this.tableLayoutPanelWindowOptions.Controls.Add(this.labelZoom, 2, 0);
        this.tableLayoutPanelWindowOptions.Controls.Add(this.checkBoxGridlines, 0, 4);
        this.tableLayoutPanelWindowOptions.Controls.Add(this.checkBoxZeros, 0, 1);
        this.tableLayoutPanelWindowOptions.Controls.Add(this.checkBoxOutline, 0, 2);
        this.tableLayoutPanelWindowOptions.Controls.Add(this.checkBoxHeadings, 0, 3);
        this.tableLayoutPanelWindowOptions.Location = new System.Drawing.Point(11, 29);
        this.tableLayoutPanelWindowOptions.Name = "tableLayoutPanelWindowOptions";
        this.tableLayoutPanelWindowOptions.RowCount = 5;
        this.tableLayoutPanelWindowOptions.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelWindowOptions.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelWindowOptions.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelWindowOptions.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelWindowOptions.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelWindowOptions.Size = new System.Drawing.Size(319, 118);
        this.tableLayoutPanelWindowOptions.TabIndex = 1;
        this.numericUpDownZoom.Increment = new decimal(new int[] { 5, 0, 0, 0 });
        this.numericUpDownZoom.Location = new System.Drawing.Point(266, 95);
        this.numericUpDownZoom.Maximum = new decimal(new int[] { 400, 0, 0, 0 });
        this.numericUpDownZoom.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
        this.numericUpDownZoom.Name = "numericUpDownZoom";
        this.numericUpDownZoom.Size = new System.Drawing.Size(50, 20);
        this.numericUpDownZoom.TabIndex = 11;
        this.numericUpDownZoom.Value = new decimal(new int[] { 10, 0, 0, 0 });
        this.checkBoxFormulas.AutoSize = true;
        this.checkBoxFormulas.Location = new System.Drawing.Point(3, 3);
        this.checkBoxFormulas.Name = "checkBoxFormulas";
        this.checkBoxFormulas.Size = new System.Drawing.Size(0x44, 17);
        this.checkBoxFormulas.TabIndex = 0;
        this.checkBoxFormulas.Text = "&Formulas";
        this.checkBoxFormulas.UseVisualStyleBackColor = true;
        this.checkBoxFormulas.CheckedChanged += new EventHandler(this.checkBoxProtectContents_CheckedChanged);
        this.radioButtonZoomCustom.AutoSize = true;
        this.radioButtonZoomCustom.Location = new System.Drawing.Point(197, 95);
        this.radioButtonZoomCustom.Name = "radioButtonZoomCustom";
        this.radioButtonZoomCustom.Size = new System.Drawing.Size(0x3f, 17);
        this.radioButtonZoomCustom.TabIndex = 10;
        this.radioButtonZoomCustom.TabStop = true;
        this.radioButtonZoomCustom.Text = "C&ustom:";
        this.radioButtonZoomCustom.UseVisualStyleBackColor = true;
        this.radioButtonZoomCustom.CheckedChanged += new EventHandler(this.checkBoxProtectContents_CheckedChanged);
        this.radioButtonZoom50.AutoSize = true;
        this.radioButtonZoom50.Location = new System.Drawing.Point(197, 72);
        this.radioButtonZoom50.Name = "radioButtonZoom50";
        this.radioButtonZoom50.Size = new System.Drawing.Size(0x2d, 17);
        this.radioButtonZoom50.TabIndex = 9;
        this.radioButtonZoom50.TabStop = true;
        this.radioButtonZoom50.Text = "&50%";
        this.radioButtonZoom50.UseVisualStyleBackColor = true;
        this.radioButtonZoom50.CheckedChanged += new EventHandler(this.checkBoxProtectContents_CheckedChanged);
        this.radioButtonZoom75.AutoSize = true;
        this.radioButtonZoom75.Location = new System.Drawing.Point(197, 49);
        this.radioButtonZoom75.Name = "radioButtonZoom75";
        this.radioButtonZoom75.Size = new System.Drawing.Size(0x2d, 17);
        this.radioButtonZoom75.TabIndex = 8;
        this.radioButtonZoom75.TabStop = true;
        this.radioButtonZoom75.Text = "&75%";
        this.radioButtonZoom75.UseVisualStyleBackColor = true;
        this.radioButtonZoom75.CheckedChanged += new EventHandler(this.checkBoxProtectContents_CheckedChanged);
        this.radioButtonZoom100.AutoSize = true;
        this.radioButtonZoom100.Location = new System.Drawing.Point(197, 26);
        this.radioButtonZoom100.Name = "radioButtonZoom100";
        this.radioButtonZoom100.Size = new System.Drawing.Size(0x33, 17);
        this.radioButtonZoom100.TabIndex = 7;
        this.radioButtonZoom100.TabStop = true;
        this.radioButtonZoom100.Text = "&100%";
        this.radioButtonZoom100.UseVisualStyleBackColor = true;
        this.radioButtonZoom100.CheckedChanged += new EventHandler(this.checkBoxProtectContents_CheckedChanged);
        this.radioButtonZoom200.AutoSize = true;
        this.radioButtonZoom200.Location = new System.Drawing.Point(197, 3);
        this.radioButtonZoom200.Name = "radioButtonZoom200";
        this.radioButtonZoom200.Size = new System.Drawing.Size(0x33, 17);
        this.radioButtonZoom200.TabIndex = 6;
        this.radioButtonZoom200.TabStop = true;
        this.radioButtonZoom200.Text = "20&0%";
        this.radioButtonZoom200.UseVisualStyleBackColor = true;
        this.radioButtonZoom200.CheckedChanged += new EventHandler(this.checkBoxProtectContents_CheckedChanged);
        this.labelZoom.Anchor = AnchorStyles.Left;
        this.labelZoom.AutoSize = true;
        this.labelZoom.Location = new System.Drawing.Point(0x9a, 5);
        this.labelZoom.Name = "labelZoom";
        this.labelZoom.Size = new System.Drawing.Size(0x25, 13);
        this.labelZoom.TabIndex = 5;
        this.labelZoom.Text = "&Zoom:";
        this.checkBoxGridlines.Anchor = AnchorStyles.Left;
        this.checkBoxGridlines.AutoSize = true;
        this.checkBoxGridlines.Location = new System.Drawing.Point(3, 96);
        this.checkBoxGridlines.Name = "checkBoxGridlines";
        this.checkBoxGridlines.Size = new System.Drawing.Size(0x42, 17);
        this.checkBoxGridlines.TabIndex = 4;
        this.checkBoxGridlines.Text = "&Gridlines";
        this.checkBoxGridlines.UseVisualStyleBackColor = true;
        this.checkBoxGridlines.CheckedChanged += new EventHandler(this.checkBoxProtectContents_CheckedChanged);
        this.checkBoxZeros.AutoSize = true;
        this.checkBoxZeros.Location = new System.Drawing.Point(3, 26);
        this.checkBoxZeros.Name = "checkBoxZeros";
        this.checkBoxZeros.Size = new System.Drawing.Size(0x52, 17);
        this.checkBoxZeros.TabIndex = 1;
        this.checkBoxZeros.Text = "Z&ero values";
        this.checkBoxZeros.UseVisualStyleBackColor = true;
        this.checkBoxZeros.CheckedChanged += new EventHandler(this.checkBoxProtectContents_CheckedChanged);
        this.checkBoxOutline.AutoSize = true;
        this.checkBoxOutline.Location = new System.Drawing.Point(3, 49);
        this.checkBoxOutline.Name = "checkBoxOutline";
        this.checkBoxOutline.Size = new System.Drawing.Size(0x63, 17);
        this.checkBoxOutline.TabIndex = 2;
        this.checkBoxOutline.Text = "&Outline symbols";
        this.checkBoxOutline.UseVisualStyleBackColor = true;
        this.checkBoxOutline.CheckedChanged += new EventHandler(this.checkBoxProtectContents_CheckedChanged);
        this.checkBoxHeadings.AutoSize = true;
        this.checkBoxHeadings.Location = new System.Drawing.Point(3, 72);
        this.checkBoxHeadings.Name = "checkBoxHeadings";
        this.checkBoxHeadings.Size = new System.Drawing.Size(0x87, 17);
        this.checkBoxHeadings.TabIndex = 3;
        this.checkBoxHeadings.Text = "Row && column &headers";
        this.checkBoxHeadings.UseVisualStyleBackColor = true;
        this.checkBoxHeadings.CheckedChanged += new EventHandler(this.checkBoxProtectContents_CheckedChanged);
        this.tableLayoutPanelProtection.AutoSize = true;
        this.tableLayoutPanelProtection.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelProtection.ColumnCount = 2;
        this.tableLayoutPanelProtection.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelProtection.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelProtection.Controls.Add(this.checkBoxHidden, 0, 0);
        this.tableLayoutPanelProtection.Controls.Add(this.checkBoxProtectContents, 0, 0);
        this.tableLayoutPanelProtection.Location = new System.Drawing.Point(11, 214);
        this.tableLayoutPanelProtection.Name = "tableLayoutPanelProtection";
        this.tableLayoutPanelProtection.RowCount = 1;
        this.tableLayoutPanelProtection.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelProtection.Size = new System.Drawing.Size(222, 0x17);
        this.tableLayoutPanelProtection.TabIndex = 4;
        this.checkBoxHidden.AutoSize = true;
        this.checkBoxHidden.Location = new System.Drawing.Point(0x8e, 3);
        this.checkBoxHidden.Name = "checkBoxHidden";
        this.checkBoxHidden.Size = new System.Drawing.Size(0x4d, 17);
        this.checkBoxHidden.TabIndex = 1;
        this.checkBoxHidden.Text = "H&ide sheet";
        this.checkBoxHidden.UseVisualStyleBackColor = true;
        this.checkBoxHidden.CheckedChanged += new EventHandler(this.checkBoxProtectContents_CheckedChanged);
        this.checkBoxProtectContents.AutoSize = true;
        this.checkBoxProtectContents.Location = new System.Drawing.Point(3, 3);
        this.checkBoxProtectContents.Name = "checkBoxProtectContents";
        this.checkBoxProtectContents.Size = new System.Drawing.Size(0x85, 17);
        this.checkBoxProtectContents.TabIndex = 0;
        this.checkBoxProtectContents.Text = "Pro&tect sheet contents";
        this.checkBoxProtectContents.UseVisualStyleBackColor = true;
        this.checkBoxProtectContents.CheckedChanged += new EventHandler(this.checkBoxProtectContents_CheckedChanged);
        this.lineLabelProtection.Dock = DockStyle.Top;
        this.lineLabelProtection.Location = new System.Drawing.Point(11, 0xc1);
        this.lineLabelProtection.Name = "lineLabelProtection";
        this.lineLabelProtection.Size = new System.Drawing.Size(0x1ca, 15);
        this.lineLabelProtection.TabIndex = 3;
        this.lineLabelProtection.TabStop = false;
        this.lineLabelProtection.Text = "Protection";
        this.lineLabelTabOptions.Dock = DockStyle.Top;
        this.lineLabelTabOptions.Location = new System.Drawing.Point(11, 0xfd);
        this.lineLabelTabOptions.Name = "lineLabelTabOptions";
        this.lineLabelTabOptions.Size = new System.Drawing.Size(0x1ca, 15);
        this.lineLabelTabOptions.TabIndex = 5;
        this.lineLabelTabOptions.TabStop = false;
        this.lineLabelTabOptions.Text = "Tab options";
        this.tableLayoutPanelTabOptions.AutoSize = true;
        this.tableLayoutPanelTabOptions.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelTabOptions.ColumnCount = 2;
        this.tableLayoutPanelTabOptions.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelTabOptions.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelTabOptions.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20f));
        this.tableLayoutPanelTabOptions.Controls.Add(this.labelTabColor, 0, 0);
        this.tableLayoutPanelTabOptions.Controls.Add(this.colorPickerDropDownTabs, 1, 0);
        this.tableLayoutPanelTabOptions.Location = new System.Drawing.Point(11, 0x112);
        this.tableLayoutPanelTabOptions.Name = "tableLayoutPanelTabOptions";
        this.tableLayoutPanelTabOptions.RowCount = 1;
        this.tableLayoutPanelTabOptions.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelTabOptions.Size = new System.Drawing.Size(0xe4, 0x1b);
        this.tableLayoutPanelTabOptions.TabIndex = 6;
        this.labelTabColor.Anchor = AnchorStyles.Left;
        this.labelTabColor.AutoSize = true;
        this.labelTabColor.Location = new System.Drawing.Point(3, 7);
        this.labelTabColor.Name = "labelTabColor";
        this.labelTabColor.Size = new System.Drawing.Size(0x37, 13);
        this.labelTabColor.TabIndex = 0;
        this.labelTabColor.Text = "T&ab color:";
        this.tableLayoutPanelGridlineColor.AutoSize = true;
        this.tableLayoutPanelGridlineColor.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelGridlineColor.ColumnCount = 2;
        this.tableLayoutPanelGridlineColor.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelGridlineColor.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelGridlineColor.Controls.Add(this.colorPickerDropDownGridlines, 1, 0);
        this.tableLayoutPanelGridlineColor.Controls.Add(this.labelGridlineColor, 0, 0);
        this.tableLayoutPanelGridlineColor.Location = new System.Drawing.Point(11, 0x99);
        this.tableLayoutPanelGridlineColor.Name = "tableLayoutPanelGridlineColor";
        this.tableLayoutPanelGridlineColor.RowCount = 1;
        this.tableLayoutPanelGridlineColor.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelGridlineColor.Size = new System.Drawing.Size(0xe1, 0x1b);
        this.tableLayoutPanelGridlineColor.TabIndex = 2;
        this.colorPickerDropDownGridlines.Location = new System.Drawing.Point(80, 3);
        this.colorPickerDropDownGridlines.Name = "colorPickerDropDownGridlines";
        this.colorPickerDropDownGridlines.Size = new System.Drawing.Size(0x8e, 0x15);
        this.colorPickerDropDownGridlines.TabIndex = 1;
        this.colorPickerDropDownGridlines.AddSelectionChanged(new EventHandler(this.colorPicker_ValueChanged));
        this.labelGridlineColor.Anchor = AnchorStyles.Left;
        this.labelGridlineColor.AutoSize = true;
        this.labelGridlineColor.Location = new System.Drawing.Point(3, 7);
        this.labelGridlineColor.Name = "labelGridlineColor";
        this.labelGridlineColor.Size = new System.Drawing.Size(0x47, 13);
        this.labelGridlineColor.TabIndex = 0;
        this.labelGridlineColor.Text = "Gridline &color:";
        this.lineLabelWindowOptions.Dock = DockStyle.Top;
        this.lineLabelWindowOptions.Location = new System.Drawing.Point(11, 8);
        this.lineLabelWindowOptions.Name = "lineLabelWindowOptions";
        this.lineLabelWindowOptions.Size = new System.Drawing.Size(0x1ca, 15);
        this.lineLabelWindowOptions.TabIndex = 0;
        this.lineLabelWindowOptions.TabStop = false;
        this.lineLabelWindowOptions.Text = "Window options";
        this.colorPickerDropDownTabs.Location = new System.Drawing.Point(0x40, 3);
        this.colorPickerDropDownTabs.Name = "colorPickerDropDownTabs";
        this.colorPickerDropDownTabs.Size = new System.Drawing.Size(0xa1, 0x15);
        this.colorPickerDropDownTabs.TabIndex = 2;
        this.colorPickerDropDownTabs.Text = "themeColorPickerDropDown1";
        this.colorPickerDropDownTabs.AddSelectionChanged(new EventHandler(this.colorPicker_ValueChanged));
        base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.Controls.Add(this.tableLayoutPanelMain);
        base.Name = "PanelWorksheet";
        base.Size = new System.Drawing.Size(480, 480);
        this.tableLayoutPanelMain.ResumeLayout(false);
        this.tableLayoutPanelMain.PerformLayout();
        this.tableLayoutPanelWindowOptions.ResumeLayout(false);
        this.tableLayoutPanelWindowOptions.PerformLayout();
        this.numericUpDownZoom.EndInit();
        this.tableLayoutPanelProtection.ResumeLayout(false);
        this.tableLayoutPanelProtection.PerformLayout();
        this.tableLayoutPanelTabOptions.ResumeLayout(false);
        this.tableLayoutPanelTabOptions.PerformLayout();
        this.tableLayoutPanelGridlineColor.ResumeLayout(false);
        this.tableLayoutPanelGridlineColor.PerformLayout();
        this.ResumeLayout(false);
    }
}
