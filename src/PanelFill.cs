/*
 * A WinForms options panel that shows and edits a shape or chart fill: no fill, solid color,
 * gradient, or automatic. Apply reads the current fill from fillTarget into the controls, and
 * OnAction turns a changed control into a command for ExecuteCommand. The gradient controls and
 * the two methods share state: stopList caches the stops read by Apply for later use by OnAction,
 * and pendingStopIndex carries the stop to select from an add or delete action into the next
 * Apply. SetFillTarget must be called before anything reads fillTarget.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Commands;

/// <summary>
/// Fill page of the options dialog, built on OptionsPanelBase; the four fill kinds map to Theme
/// values (Dark = none, Modern = solid, Classic = gradient, Light = automatic, Custom =
/// undetermined).
/// </summary>
internal class PanelFill : OptionsPanelBase
{
    /// <summary>
    /// Parameterless constructor that passes a null context to the main constructor.
    /// </summary>
    public PanelFill()
        : this(null)
    {
    }

    internal PanelFill(WorkbookSetContext context) 
        : base(context)
    {
        // Controls must exist before the gradient type names, picker options and validators below
        // are set on them.
        InitializeComponent();
        ControlHelper.SetItems(comboBoxGradientType, ControlHelper.GetGradientTypeNames(ControlHelper.GradientTypeList));
        // Tint and shade variants are turned off on both color pickers, so they offer plain colors
        // only.
        colorPickerSolid.SetUseTint(false);
        colorPickerSolid.SetUseShade(false);
        colorPickerGradientStop.SetUseTint(false);
        colorPickerGradientStop.SetUseShade(false);
        // The angle input is bounded to 0–360 degrees and the stop position input to 0–100
        // percent; OnAction later divides the position by 100.
        angleInput = CreateRangeValidator(numericUpDownGradientAngle, Tone.Five, 0.0, 360.0);
        stopPositionInput = CreateRangeValidator(numericUpDownGradientStopPosition, Tone.Five, 0.0, 100.0);
        // -1 means no pending stop, so Apply falls back to the stop combo's current selection.
        pendingStopIndex = -1;
        stopList = new List<FillFormat2.GradientStop>();
    }

    /// <summary>
    /// Reads fillTarget, so it must not run before SetFillTarget has assigned one.
    /// </summary>
    internal override void UpdateEnabled()
    {
        Enabled = fillTarget.IsEditable;
    }

    #region Public Methods

    /// <summary>
    /// Binds the panel to a fill target and refreshes it; the Automatic radio button is shown only
    /// for chart targets.
    /// </summary>
    internal void SetFillTarget(FillFormatCommands.FillFormatTarget target)
    {
        fillTarget = target;
        radioButtonFillAuto.Visible = target.IsChart;
        base.RunGuarded();
    }
    #endregion
    #region Protected Methods

    /// <summary>
    /// Loads the target's fill into the controls, then sets the radio buttons and panel visibility.
    /// When there is no fill format, or ReadFill reports its third output false, enum0 stays Custom
    /// and no kind is marked.
    /// </summary>
    internal override void Apply()
    {
        Theme enum0 = Theme.Custom;
        if (fillTarget.HasFillFormat)
        {
            IFillFormat fillFormat; bool flag; bool flag2;
            // The second output marks an automatic fill, which takes priority over every other
            // state.
            fillTarget.ReadFill(out fillFormat, out flag, out flag2);
            if (flag2)
            {
                if (flag)
                {
                    enum0 = Theme.Light;
                }
                else if (fillFormat.Visible)
                {
                    FillType fillType = fillFormat.Type;
                    // Visible fills other than solid or gradient match neither case and leave
                    // enum0 at Custom.
                    switch (fillType)
                    {
                        case FillType.Solid:
                            enum0 = Theme.Modern;
                            IColorFormat foreColor = fillFormat.ForeColor;
                            ColorValue @class = ((IShapeColor)foreColor).GetSource();
                            bool defined = foreColor.SchemeColorDefined;
                            double transparency = fillFormat.Transparency;
                            bool transparencyDefined = fillFormat.TransparencyDefined;
                            // Transparency is kept as a 0–1 fraction here; SetTransparency scales
                            // it to the 0–100 track bar.
                            SetColorPicker(colorPickerSolid, @class, defined);
                            SetTransparency(trackBarSolidTransparency, transparency, transparencyDefined);
                            break;

                        case FillType.Gradient:
                            enum0 = Theme.Classic;
                            IShapeFillFormat @interface = (IShapeFillFormat)fillFormat;
                            bool flag5;
                            PresetGradientType presetGradientType;
                            bool flag6;
                            FillFormat2.PathKind enum2;
                            bool flag7;
                            bool flag8;
                            FillFormat2.PresetPosition enum5;
                            Gate enum3;
                            bool flag10;
                            bool flag13;
                            double num;
                            bool flag14;
                            bool flag15;
                            // When all selected items share one gradient, the real values are
                            // loaded; otherwise the mixed defaults below leave the preset and type
                            // controls enabled but unselected, and the direction and angle
                            // controls disabled.
                            if (@interface.HasSameGradient())
                            {
                                presetGradientType = fillFormat.PresetGradientType;
                                flag5 = (presetGradientType != PresetGradientType.Mixed);
                                flag6 = true;
                                enum2 = @interface.GetOrientation();
                                flag7 = true;
                                flag8 = true;
                                enum5 = @interface.GetShadeType();
                                // Linear gradients use the angle style (Gate.Closed); all other
                                // path kinds use the preset direction style (Gate.Open).
                                enum3 = (enum2 == FillFormat2.PathKind.Linear) ? Gate.Closed : Gate.Open;
                                // The direction picker is enabled only for Linear, Circle and Rect
                                // path kinds; the angle box only for Linear.
                                flag13 = (enum2 == FillFormat2.PathKind.Linear || enum2 == FillFormat2.PathKind.Circle || enum2 == FillFormat2.PathKind.Rect);
                                flag10 = flag13;
                                num = @interface.GetDegree();
                                flag15 = (enum2 == FillFormat2.PathKind.Linear);
                                flag14 = flag15;
                            }
                            else
                            {
                                // This preset value is never shown, because flag5 is false and the
                                // picker is reset instead.
                                presetGradientType = PresetGradientType.Brass;
                                flag5 = false;
                                flag6 = true;
                                enum2 = FillFormat2.PathKind.Linear;
                                flag7 = false;
                                flag8 = true;
                                enum5 = FillFormat2.PresetPosition.Default;
                                enum3 = Gate.Closed;
                                flag10 = false;
                                flag13 = false;
                                num = 0.0;
                                flag14 = false;
                                flag15 = false;
                            }
                            int num2;
                            bool flag16;
                            bool flag17;
                            bool flag18;
                            bool flag19;
                            double m;
                            bool flag20;
                            bool flag21;
                            ColorValue class2;
                            bool defined2;
                            bool flag22;
                            double d;
                            bool flag23;
                            bool flag24;
                            if (@interface.HasGradientStops())
                            {
                                // A stop index left by an add or delete in OnAction takes
                                // precedence over the combo's own selection.
                                num2 = ((pendingStopIndex == -1) ? comboBoxGradientStops.SelectedIndex : pendingStopIndex);
                                flag16 = true;
                                flag17 = true;
                                IGradientStops gradientStops = fillFormat.GradientStops;
                                int count = gradientStops.Count;
                                // stopList is rebuilt from the target on each load; OnAction sends
                                // it back when the gradient radio button is clicked.
                                stopList.Clear();
                                stopList.Capacity = count;
                                List<string> list = new List<string>();
                                for (int i = 0; i < count; i++)
                                {
                                    IGradientStop gradientStop = gradientStops[i];
                                    ColorValue color = ((IShapeColor)gradientStop.Color).GetSource();
                                    var position = gradientStop.Position;
                                    var stopTransparency = gradientStop.Transparency;
                                    stopList.Add(FillFormat2.GradientStop.Create(position, color, stopTransparency));
                                    // Combo labels are 1-based: three stops give "Stop 1", "Stop
                                    // 2", "Stop 3".
                                    list.Add("Stop " + (i + 1));
                                }
                                ControlHelper.SetItems(comboBoxGradientStops, list);
                                // Clamp the selection into range. With 3 stops, an index of -1
                                // becomes 0 and an index of 4 becomes 2.
                                if (num2 < 0)
                                {
                                    num2 = 0;
                                }
                                else if (num2 >= count)
                                {
                                    num2 = count - 1;
                                }
                                // Add is enabled below 10 stops and Delete above 2. With 2 stops,
                                // Add is on and Delete is off.
                                flag18 = (count < 10);
                                flag19 = (count > 2);
                                IGradientStop gradientStop2 = gradientStops[num2];
                                IColorFormat color2 = gradientStop2.Color;
                                IShapeColor @interface2 = (IShapeColor)color2;
                                // Position is a 0–1 fraction; it is shown as a percentage, so 0.35
                                // appears as 35.
                                m = gradientStop2.Position;
                                flag20 = true;
                                flag21 = true;
                                class2 = @interface2.GetSource();
                                defined2 = color2.SchemeColorDefined;
                                flag22 = true;
                                d = gradientStop2.Transparency;
                                flag23 = true;
                                flag24 = true;
                            }
                            else
                            {
                                num2 = 0;
                                flag16 = false;
                                flag17 = false;
                                flag18 = false;
                                flag19 = false;
                                m = 0.0;
                                flag20 = false;
                                flag21 = false;
                                class2 = null;
                                defined2 = false;
                                flag22 = false;
                                d = 0.0;
                                flag23 = false;
                                flag24 = false;
                                // Without stops, the cache is emptied, so clicking the gradient
                                // radio button later sends SetGradient rather than a stop list.
                                stopList.Clear();
                            }
                            var label = labelGradientPreset; 
                            // Each chained assignment below enables a control and its label
                            // together from one flag.
                            bool flag27 = gradientPresetPicker.Enabled = flag6;
                            label.Enabled = flag27;
                            if (flag5)
                            {
                                gradientPresetPicker.SetPreset(presetGradientType);
                            }
                            else
                            {
                                gradientPresetPicker.ResetSelection();
                            }
                            var label2 = labelGradientType;
                            flag27 = (comboBoxGradientType.Enabled = flag8);
                            label2.Enabled = flag27;
                            if (flag7)
                            {
                                comboBoxGradientType.Text = ControlHelper.GetGradientTypeName(enum2);
                            }
                            else
                            {
                                comboBoxGradientType.SelectedIndex = -1;
                            }
                            // The direction picker gets the style, path kind and current stops
                            // before an angle or direction is selected in it.
                            gradientDirectionPicker.ApplyOptions(enum3, enum2, stopList);
                            var label3 = labelGradientDirection;
                            flag27 = (gradientDirectionPicker.Enabled = flag13);
                            label3.Enabled = flag27;
                            if (flag10)
                            {
                                switch (enum3)
                                {
                                    case Gate.Closed:
                                        {
                                            gradientDirectionPicker.SetAngle(num);
                                            break;
                                        }

                                    case Gate.Open:
                                        {
                                            gradientDirectionPicker.SetDirection(enum5);
                                            break;
                                        }
                                }
                            }
                            else
                            {
                                gradientDirectionPicker.ResetSelection();
                            }
                            var label4 = labelGradientAngle;
                            flag27 = (numericUpDownGradientAngle.Enabled = flag15);
                            label4.Enabled = flag27;
                            if (flag14)
                            {
                                // The angle is shown only for linear gradients; for other kinds
                                // the box is blanked.
                                angleInput.SetText(num.ToString());
                            }
                            else
                            {
                                angleInput.SetText("");
                            }
                            comboBoxGradientStops.Enabled = flag17;
                            if (flag16)
                            {
                                comboBoxGradientStops.SelectedIndex = num2;
                            }
                            else
                            {
                                comboBoxGradientStops.SelectedIndex = -1;
                            }
                            buttonGradientStopAdd.Enabled = flag18;
                            buttonGradientStopDelete.Enabled = flag19;
                            var label5 = labelGradientStopPosition;
                            flag27 = (numericUpDownGradientStopPosition.Enabled = flag21);
                            label5.Enabled = flag27;
                            if (flag20)
                            {
                                stopPositionInput.SetText((m * 100.0).ToString());
                            }
                            else
                            {
                                stopPositionInput.SetText("");
                            }
                            var label6 = labelGradientStopColor;
                            flag27 = (colorPickerGradientStop.Enabled = flag24);
                            label6.Enabled = flag27;
                            // Called even when no stops exist; defined2 is then false, so the
                            // swatch selection is reset.
                            SetColorPicker(colorPickerGradientStop, class2, defined2);
                            var label7 = labelGradientStopTransparency;
                            flag27 = (trackBarGradientStopTransparency.Enabled = flag23);
                            label7.Enabled = flag27;
                            SetTransparency(trackBarGradientStopTransparency, d, flag22);
                            // Validator errors are cleared after the values are rewritten, so
                            // earlier invalid input is not left flagged against newly loaded
                            // values.
                            angleInput.ClearError();
                            stopPositionInput.ClearError();
                            // The pending index is used once; later loads go back to the combo's
                            // selection.
                            pendingStopIndex = -1;
                            break;
                    }
                }
                else
                {
                    enum0 = Theme.Dark;
                }
            }
        }
        // The third argument is false only when no fill kind could be read, whatever radio button
        // would otherwise be checked.
        bool flag25 = (enum0 != Theme.Custom);
        ControlHelper.SetRadioState(radioButtonFillNoFill, (enum0 == Theme.Dark), flag25);
        ControlHelper.SetRadioState(radioButtonFillSolid, (enum0 == Theme.Modern), flag25);
        ControlHelper.SetRadioState(radioButtonFillGradient, (enum0 == Theme.Classic), flag25);
        ControlHelper.SetRadioState(radioButtonFillAuto, (enum0 == Theme.Light), flag25);
        UpdatePanelVisibility();
    }

    /// <summary>
    /// Builds a command from the control that changed (sender) and the checked fill kind, then
    /// executes it. If ExecuteCommand reports failure, RunGuarded is called.
    /// </summary>
    internal override void OnAction(object sender)
    {
        if (fillTarget.HasFillFormat)
        {
            Command command; FillFormatCommands.FillFormatState @class;
            fillTarget.CreateCommand(out command, out @class);
            Theme enum0 = GetFillKind();
            // When no radio button is checked (Custom), no setter runs, but the created command is
            // still passed to ExecuteCommand.
            Theme enum2 = enum0;
            PageFlags enum3;
            switch (enum2)
            {
                case Theme.Light:
                    {
                        @class.SetAutomatic();
                        break;
                    }
                case Theme.Dark:
                    {
                        @class.SetNoFill();
                        break;
                    }
                case Theme.Classic:
                    {
                        // Selecting gradient reuses the stops cached by the last Apply if there
                        // are any; with an empty cache a plain SetGradient is requested instead.
                        if (sender == radioButtonFillGradient)
                        {
                            if (stopList.Count > 0)
                            {
                                @class.SetGradientStopList(Encoding2.Utf8, GetGradientType(), GetGradientDirection(), GetGradientAngle(), stopList);
                            }
                            else
                            {
                                @class.SetGradient(Encoding2.Ascii);
                            }
                        }
                        else if (sender == gradientPresetPicker)
                        {
                            @class.SetPresetGradient(Encoding2.Utf16, GetPresetType());
                        }
                        else if (sender == comboBoxGradientType || sender == gradientDirectionPicker || sender == numericUpDownGradientAngle)
                        {
                            // Type, direction and angle are all read and sent; the PageFlags bits
                            // record which of them the sender changed.
                            Encoding2 target = Encoding2.Default;
                            enum3 = PageFlags.NonePage;
                            FillFormat2.PathKind type = GetGradientType();
                            FillFormat2.PresetPosition direction = GetGradientDirection();
                            double angle = GetGradientAngle();
                            if (sender == comboBoxGradientType)
                            {
                                enum3 |= PageFlags.Header;
                            }
                            else if (sender == gradientDirectionPicker)
                            {
                                // For the angle style, the angle comes from the direction picker
                                // rather than the numeric box, so a picker choice replaces the
                                // typed angle.
                                switch (gradientDirectionPicker.GetStyle())
                                {
                                    case Gate.Open:
                                        {
                                            direction = GetGradientDirection();
                                            enum3 |= PageFlags.Center;
                                            break;
                                        }
                                    case Gate.Closed:
                                        {
                                            angle = GetDirectionAngle();
                                            enum3 |= PageFlags.Fit;
                                            break;
                                        }
                                }
                            }
                            else
                            {
                                enum3 |= PageFlags.Fit;
                            }
                            @class.SetGradientColors(target, enum3, type, direction, angle);
                        }
                        else if (sender == buttonGradientStopAdd || sender == buttonGradientStopDelete || sender == numericUpDownGradientStopPosition || sender == colorPickerGradientStop || sender == trackBarGradientStopTransparency)
                        {
                            Encoding2 enum4;
                            enum3 = PageFlags.NonePage;
                            // All three stop values are read from the controls whatever the sender
                            // is, and are sent with the flag bits for the one that changed.
                            int index = comboBoxGradientStops.SelectedIndex;
                            ColorValue stopColor = colorPickerGradientStop.GetColor();
                            // The 0–100 position input is converted back to a fraction: 40 becomes
                            // 0.4.
                            double stopPosition = stopPositionInput.GetParsedValue() / 100.0;
                            double transparency = trackBarGradientStopTransparency.Value / 100.0;
                            if (sender == buttonGradientStopAdd)
                            {
                                enum4 = Encoding2.Latin;
                                enum3 |= PageFlags.Portrait | PageFlags.Margins | PageFlags.Footer;
                                // Add targets the slot after the selected stop and records it for
                                // the next Apply: selection 1 gives index 2, so the new stop is
                                // selected afterward.
                                index = (pendingStopIndex = ++index);
                            }
                            else if (sender == buttonGradientStopDelete)
                            {
                                enum4 = Encoding2.Binary;
                                // After a delete, the stop before the removed one is selected
                                // next. Deleting stop 0 gives -1, so Apply falls back to the
                                // combo's index and clamps it.
                                pendingStopIndex = index - 1;
                            }
                            else if (sender == numericUpDownGradientStopPosition)
                            {
                                enum4 = Encoding2.Other;
                                enum3 |= PageFlags.Margins;
                            }
                            else if (sender == colorPickerGradientStop)
                            {
                                enum4 = Encoding2.Other;
                                enum3 |= PageFlags.Portrait;
                            }
                            else
                            {
                                enum4 = Encoding2.Other;
                                enum3 |= PageFlags.Footer;
                            }
                            @class.SetGradientStop(enum4, enum3, index, stopPosition, stopColor, transparency);
                        }
                        break;
                    }
                case Theme.Modern:
                    {
                        enum3 = PageFlags.NonePage;
                        ColorValue @class2 = colorPickerSolid.GetColor();
                        double transparency = trackBarSolidTransparency.Value / 100.0;
                        // Switching to solid always sets transparency to 0 and marks it changed;
                        // the color is marked only when the picker already has a selection.
                        if (sender == radioButtonFillSolid)
                        {
                            if (colorPickerSolid.HasSelectedItem())
                            {
                                enum3 |= PageFlags.Portrait;
                            }
                            enum3 |= PageFlags.Footer;
                            transparency = 0.0;
                        }
                        else if (sender == colorPickerSolid)
                        {
                            enum3 |= PageFlags.Portrait;
                        }
                        else if (sender == trackBarSolidTransparency)
                        {
                            enum3 |= PageFlags.Footer;
                        }
                        @class.SetSolid(enum3, @class2, transparency);
                        break;
                    }
            }
            if (!ExecuteCommand(command))
            {
                RunGuarded();
            }
        }
    }
    #endregion

    #region Internal Properties

    internal override string GetTitle()
    {
        return "Select fill options";
    }
    #endregion
    #region Private Methods

    /// <summary>
    /// Maps the checked radio button to a Theme value, testing none, solid, gradient, then
    /// automatic; returns Custom when none is checked.
    /// </summary>
    private Theme GetFillKind()
    {
        if (this.radioButtonFillNoFill.Checked)
        {
            return Theme.Dark;
        }
        if (this.radioButtonFillSolid.Checked)
        {
            return Theme.Modern;
        }
        if (this.radioButtonFillGradient.Checked)
        {
            return Theme.Classic;
        }
        if (this.radioButtonFillAuto.Checked)
        {
            return Theme.Light;
        }
        return Theme.Custom;
    }

    /// <summary>
    /// Returns the value parsed by the 0–360 validator wrapped around the angle box.
    /// </summary>
    private double GetGradientAngle()
    {
        return this.angleInput.GetParsedValue();
    }

    /// <summary>
    /// Returns 0 unless the direction picker is in the angle style (Gate.Closed).
    /// </summary>
    private double GetDirectionAngle()
    {
        Gate enum0 = gradientDirectionPicker.GetStyle();
        if (enum0 == Gate.Closed)
        {
            return this.gradientDirectionPicker.GetAngle();
        }
        return 0.0;
    }

    /// <summary>
    /// Returns the Default preset unless the direction picker is in the preset style (Gate.Open).
    /// </summary>
    private FillFormat2.PresetPosition GetGradientDirection()
    {
        Gate enum0 = gradientDirectionPicker.GetStyle();
        if (enum0 == Gate.Open)
        {
            return this.gradientDirectionPicker.GetDirection();
        }
        return FillFormat2.PresetPosition.Default;
    }

    /// <summary>
    /// Parses the type combo's displayed text, so the text must match a name produced by
    /// ControlHelper for the type list.
    /// </summary>
    private FillFormat2.PathKind GetGradientType()
    {
        return ControlHelper.ParseGradientType(this.comboBoxGradientType.Text);
    }

    private PresetGradientType GetPresetType()
    {
        return gradientPresetPicker.GetPreset();
    }

    /// <summary>
    /// Shows the solid panel only for a solid fill and the gradient panel only for a gradient fill;
    /// none and automatic hide both. Layout is suspended so both changes are laid out in one pass.
    /// </summary>
    private void UpdatePanelVisibility()
    {
        this.tableLayoutPanelMain.SuspendLayout();
        bool flag = (this.GetFillKind() == Theme.Modern);
        this.tableLayoutPanelSolid.Visible = flag;
        if (this.GetFillKind() == Theme.Classic)
        {
            this.tableLayoutPanelGradient.Visible = true;
        }
        else
        {
            this.tableLayoutPanelGradient.Visible = false;
        }
        this.tableLayoutPanelMain.ResumeLayout();
    }

    /// <summary>
    /// Points the picker's swatches at the active workbook before selecting a color; when the color
    /// is not defined, the selection is cleared instead.
    /// </summary>
    private void SetColorPicker(ColorDropDownControl picker, ColorValue color, bool defined)
    {
        ColorSwatchControl control = picker.GetSwatchControl();
        control.SetSelection((Workbook2)this.GetActiveValidator().Workbook, true);
        if (defined)
        {
            control.SetSelectedColor(color);
            return;
        }
        control.ResetSelection();
    }

    /// <summary>
    /// Converts a 0–1 transparency to the 0–100 track bar, truncating (0.257 gives 25); an
    /// undefined value shows the midpoint 50.
    /// </summary>
    private void SetTransparency(TrackBar trackBar, double value, bool defined)
    {
        if (defined)
        {
            trackBar.Value = (int)(value * 100.0);
            return;
        }
        trackBar.Value = 50;
    }

    /// <summary>
    /// Shared Click handler for both the Add and Delete stop buttons; OnAction tells them apart by
    /// sender.
    /// </summary>
    private void buttonGradientStopDelete_Click(object sender, EventArgs e)
    {
        HandleAction(sender);
    }

    /// <summary>
    /// Shared by all four fill radio buttons. Checking one clears another and raises CheckedChanged
    /// on both, so only the newly checked button is passed on.
    /// </summary>
    private void radioButtonFillAuto_CheckedChanged(object sender, EventArgs e)
    {
        if (((System.Windows.Forms.RadioButton)sender).Checked)
        {
            HandleAction(sender);
        }
    }

    /// <summary>
    /// Shared by the preset, direction and both color pickers; each passes itself as the sender.
    /// </summary>
    private void OnPickerValueChanged(object sender, EventArgs e)
    {
        HandleAction(sender);
    }

    /// <summary>
    /// Also wired to the gradient type combo. A type change is passed on as an action, while a stop
    /// selection change only calls RunGuarded, and only when IsUpdating is false.
    /// </summary>
    private void comboBoxGradientStops_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (sender == comboBoxGradientStops)
        {
            if (!IsUpdating())
            {
                this.RunGuarded();
                return;
            }
        }
        else
        {
            HandleAction(sender);
        }
    }

    /// <summary>
    /// Shared by both transparency track bars; OnAction decides by sender whether it is the solid
    /// or the gradient stop value.
    /// </summary>
    private void trackBarSolidTransparency_ValueChanged(object sender, EventArgs e)
    {
        HandleAction(sender);
    }
    #endregion
    #region Fields

    /// <summary>
    /// Stop index chosen by the last add or delete action, or -1 when none is pending.
    /// </summary>
    private int pendingStopIndex;
    private NumericInput angleInput;
    private NumericInput stopPositionInput;
    /// <summary>
    /// Stops read from the target during the last gradient load, in the target's order.
    /// </summary>
    private List<FillFormat2.GradientStop> stopList;
    #endregion
    #region Private Data

    /// <summary>
    /// Source and destination of fill values; null until SetFillTarget is called.
    /// </summary>
    private FillFormatCommands.FillFormatTarget fillTarget;
    private System.ComponentModel.IContainer components;
    #endregion
    #region Overrides

    /// <summary>
    /// Disposes the designer component container along with the control.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
    #endregion

    #region Component Designer generated code

    /// <summary>
    /// Creates the controls and lays out the three columns (fill kind, solid options, gradient
    /// options). It also wires the shared event handlers that route changes to OnAction.
    /// </summary>
    private void InitializeComponent()
    {
        this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
        this.tableLayoutPanelFillType = new System.Windows.Forms.TableLayoutPanel();
        this.radioButtonFillNoFill = new System.Windows.Forms.RadioButton();
        this.radioButtonFillSolid = new System.Windows.Forms.RadioButton();
        this.radioButtonFillGradient = new System.Windows.Forms.RadioButton();
        this.radioButtonFillAuto = new System.Windows.Forms.RadioButton();
        this.tableLayoutPanelGradient = new System.Windows.Forms.TableLayoutPanel();
        this.tableLayoutPanelGradientOptions = new System.Windows.Forms.TableLayoutPanel();
        this.labelGradientType = new System.Windows.Forms.Label();
        this.comboBoxGradientType = new System.Windows.Forms.ComboBox();
        this.labelGradientDirection = new System.Windows.Forms.Label();
        this.labelGradientAngle = new System.Windows.Forms.Label();
        this.numericUpDownGradientAngle = new System.Windows.Forms.NumericUpDown();
        this.labelGradientPreset = new System.Windows.Forms.Label();
        this.gradientPresetPicker = new PresetDropDown();
        this.gradientDirectionPicker = new AngleDropDown();
        this.tableLayoutPanelGradientStops = new System.Windows.Forms.TableLayoutPanel();
        this.trackBarGradientStopTransparency = new System.Windows.Forms.TrackBar();
        this.labelGradientStopTransparency = new System.Windows.Forms.Label();
        this.labelGradientStopColor = new System.Windows.Forms.Label();
        this.colorPickerGradientStop = new ColorDropDownControl();
        this.labelGradientStopPosition = new System.Windows.Forms.Label();
        this.numericUpDownGradientStopPosition = new System.Windows.Forms.NumericUpDown();
        this.lineLabelGradientStops = new LineLabel();
        this.tableLayoutPanelGradientStopButtons = new System.Windows.Forms.TableLayoutPanel();
        this.comboBoxGradientStops = new System.Windows.Forms.ComboBox();
        this.buttonGradientStopAdd = new System.Windows.Forms.Button();
        this.buttonGradientStopDelete = new System.Windows.Forms.Button();
        this.lineLabelGradientOptions = new LineLabel();
        this.tableLayoutPanelSolid = new System.Windows.Forms.TableLayoutPanel();
        this.trackBarSolidTransparency = new System.Windows.Forms.TrackBar();
        this.labelSolidTransparency = new System.Windows.Forms.Label();
        this.labelSolidColor = new System.Windows.Forms.Label();
        this.lineLabelSolidOptions = new LineLabel();
        this.colorPickerSolid = new ColorDropDownControl();
        this.tableLayoutPanelMain.SuspendLayout();
        this.tableLayoutPanelFillType.SuspendLayout();
        this.tableLayoutPanelGradient.SuspendLayout();
        this.tableLayoutPanelGradientOptions.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownGradientAngle)).BeginInit();
        this.tableLayoutPanelGradientStops.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.trackBarGradientStopTransparency)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownGradientStopPosition)).BeginInit();
        this.tableLayoutPanelGradientStopButtons.SuspendLayout();
        this.tableLayoutPanelSolid.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.trackBarSolidTransparency)).BeginInit();
        this.SuspendLayout();
        // 
        // tableLayoutPanelMain
        // 
        this.tableLayoutPanelMain.ColumnCount = 3;
        this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
        this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelFillType, 0, 0);
        this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelGradient, 2, 0);
        this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelSolid, 1, 0);
        this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
        this.tableLayoutPanelMain.Margin = new System.Windows.Forms.Padding(0);
        this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
        this.tableLayoutPanelMain.Padding = new System.Windows.Forms.Padding(8, 5, 8, 8);
        this.tableLayoutPanelMain.RowCount = 1;
        this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelMain.Size = new System.Drawing.Size(680, 480);
        this.tableLayoutPanelMain.TabIndex = 0;
        // 
        // tableLayoutPanelFillType
        // 
        this.tableLayoutPanelFillType.AutoSize = true;
        this.tableLayoutPanelFillType.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelFillType.ColumnCount = 1;
        this.tableLayoutPanelFillType.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelFillType.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
        this.tableLayoutPanelFillType.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
        this.tableLayoutPanelFillType.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
        this.tableLayoutPanelFillType.Controls.Add(this.radioButtonFillNoFill, 0, 0);
        this.tableLayoutPanelFillType.Controls.Add(this.radioButtonFillSolid, 0, 1);
        this.tableLayoutPanelFillType.Controls.Add(this.radioButtonFillGradient, 0, 2);
        this.tableLayoutPanelFillType.Controls.Add(this.radioButtonFillAuto, 0, 3);
        this.tableLayoutPanelFillType.Location = new System.Drawing.Point(11, 8);
        this.tableLayoutPanelFillType.Name = "tableLayoutPanelFillType";
        this.tableLayoutPanelFillType.RowCount = 4;
        this.tableLayoutPanelFillType.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelFillType.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelFillType.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelFillType.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelFillType.Size = new System.Drawing.Size(78, 92);
        this.tableLayoutPanelFillType.TabIndex = 0;
        // 
        // radioButtonFillNoFill
        // 
        this.radioButtonFillNoFill.AutoSize = true;
        this.radioButtonFillNoFill.Location = new System.Drawing.Point(3, 3);
        this.radioButtonFillNoFill.Name = "radioButtonFillNoFill";
        this.radioButtonFillNoFill.Size = new System.Drawing.Size(51, 17);
        this.radioButtonFillNoFill.TabIndex = 0;
        this.radioButtonFillNoFill.TabStop = true;
        this.radioButtonFillNoFill.Text = "&None";
        this.radioButtonFillNoFill.UseVisualStyleBackColor = true;
        this.radioButtonFillNoFill.CheckedChanged += new System.EventHandler(this.radioButtonFillAuto_CheckedChanged);
        // 
        // radioButtonFillSolid
        // 
        this.radioButtonFillSolid.AutoSize = true;
        this.radioButtonFillSolid.Location = new System.Drawing.Point(3, 26);
        this.radioButtonFillSolid.Name = "radioButtonFillSolid";
        this.radioButtonFillSolid.Size = new System.Drawing.Size(48, 17);
        this.radioButtonFillSolid.TabIndex = 1;
        this.radioButtonFillSolid.TabStop = true;
        this.radioButtonFillSolid.Text = "&Solid";
        this.radioButtonFillSolid.UseVisualStyleBackColor = true;
        this.radioButtonFillSolid.CheckedChanged += new System.EventHandler(this.radioButtonFillAuto_CheckedChanged);
        // 
        // radioButtonFillGradient
        // 
        this.radioButtonFillGradient.AutoSize = true;
        this.radioButtonFillGradient.Location = new System.Drawing.Point(3, 49);
        this.radioButtonFillGradient.Name = "radioButtonFillGradient";
        this.radioButtonFillGradient.Size = new System.Drawing.Size(65, 17);
        this.radioButtonFillGradient.TabIndex = 2;
        this.radioButtonFillGradient.TabStop = true;
        this.radioButtonFillGradient.Text = "&Gradient";
        this.radioButtonFillGradient.UseVisualStyleBackColor = true;
        this.radioButtonFillGradient.CheckedChanged += new System.EventHandler(this.radioButtonFillAuto_CheckedChanged);
        // 
        // radioButtonFillAuto
        // 
        this.radioButtonFillAuto.AutoSize = true;
        this.radioButtonFillAuto.Location = new System.Drawing.Point(3, 72);
        this.radioButtonFillAuto.Name = "radioButtonFillAuto";
        this.radioButtonFillAuto.Size = new System.Drawing.Size(72, 17);
        this.radioButtonFillAuto.TabIndex = 3;
        this.radioButtonFillAuto.TabStop = true;
        this.radioButtonFillAuto.Text = "A&utomatic";
        this.radioButtonFillAuto.UseVisualStyleBackColor = true;
        this.radioButtonFillAuto.CheckedChanged += new System.EventHandler(this.radioButtonFillAuto_CheckedChanged);
        // 
        // tableLayoutPanelGradient
        // 
        this.tableLayoutPanelGradient.AutoSize = true;
        this.tableLayoutPanelGradient.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelGradient.ColumnCount = 1;
        this.tableLayoutPanelGradient.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelGradient.Controls.Add(this.tableLayoutPanelGradientOptions, 0, 1);
        this.tableLayoutPanelGradient.Controls.Add(this.tableLayoutPanelGradientStops, 0, 7);
        this.tableLayoutPanelGradient.Controls.Add(this.lineLabelGradientStops, 0, 3);
        this.tableLayoutPanelGradient.Controls.Add(this.tableLayoutPanelGradientStopButtons, 0, 5);
        this.tableLayoutPanelGradient.Controls.Add(this.lineLabelGradientOptions, 0, 0);
        this.tableLayoutPanelGradient.Location = new System.Drawing.Point(361, 8);
        this.tableLayoutPanelGradient.Name = "tableLayoutPanelGradient";
        this.tableLayoutPanelGradient.RowCount = 8;
        this.tableLayoutPanelGradient.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelGradient.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelGradient.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
        this.tableLayoutPanelGradient.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelGradient.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
        this.tableLayoutPanelGradient.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelGradient.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
        this.tableLayoutPanelGradient.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelGradient.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
        this.tableLayoutPanelGradient.Size = new System.Drawing.Size(266, 313);
        this.tableLayoutPanelGradient.TabIndex = 2;
        // 
        // tableLayoutPanelGradientOptions
        // 
        this.tableLayoutPanelGradientOptions.AutoSize = true;
        this.tableLayoutPanelGradientOptions.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelGradientOptions.ColumnCount = 2;
        this.tableLayoutPanelGradientOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelGradientOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelGradientOptions.Controls.Add(this.labelGradientType, 0, 1);
        this.tableLayoutPanelGradientOptions.Controls.Add(this.comboBoxGradientType, 1, 1);
        this.tableLayoutPanelGradientOptions.Controls.Add(this.labelGradientDirection, 0, 2);
        this.tableLayoutPanelGradientOptions.Controls.Add(this.labelGradientAngle, 0, 3);
        this.tableLayoutPanelGradientOptions.Controls.Add(this.numericUpDownGradientAngle, 1, 3);
        this.tableLayoutPanelGradientOptions.Controls.Add(this.labelGradientPreset, 0, 0);
        this.tableLayoutPanelGradientOptions.Controls.Add(this.gradientPresetPicker, 1, 0);
        this.tableLayoutPanelGradientOptions.Controls.Add(this.gradientDirectionPicker, 1, 2);
        this.tableLayoutPanelGradientOptions.Location = new System.Drawing.Point(3, 24);
        this.tableLayoutPanelGradientOptions.Name = "tableLayoutPanelGradientOptions";
        this.tableLayoutPanelGradientOptions.RowCount = 4;
        this.tableLayoutPanelGradientOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelGradientOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelGradientOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelGradientOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelGradientOptions.Size = new System.Drawing.Size(150, 107);
        this.tableLayoutPanelGradientOptions.TabIndex = 1;
        // 
        // labelGradientType
        // 
        this.labelGradientType.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.labelGradientType.AutoSize = true;
        this.labelGradientType.Location = new System.Drawing.Point(3, 34);
        this.labelGradientType.Name = "labelGradientType";
        this.labelGradientType.Size = new System.Drawing.Size(34, 13);
        this.labelGradientType.TabIndex = 2;
        this.labelGradientType.Text = "T&ype:";
        // 
        // comboBoxGradientType
        // 
        this.comboBoxGradientType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.comboBoxGradientType.FormattingEnabled = true;
        this.comboBoxGradientType.Location = new System.Drawing.Point(61, 30);
        this.comboBoxGradientType.Name = "comboBoxGradientType";
        this.comboBoxGradientType.Size = new System.Drawing.Size(86, 21);
        this.comboBoxGradientType.TabIndex = 3;
        this.comboBoxGradientType.SelectedIndexChanged += new System.EventHandler(this.comboBoxGradientStops_SelectedIndexChanged);
        // 
        // labelGradientDirection
        // 
        this.labelGradientDirection.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.labelGradientDirection.AutoSize = true;
        this.labelGradientDirection.Location = new System.Drawing.Point(3, 61);
        this.labelGradientDirection.Name = "labelGradientDirection";
        this.labelGradientDirection.Size = new System.Drawing.Size(52, 13);
        this.labelGradientDirection.TabIndex = 4;
        this.labelGradientDirection.Text = "&Direction:";
        // 
        // labelGradientAngle
        // 
        this.labelGradientAngle.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.labelGradientAngle.AutoSize = true;
        this.labelGradientAngle.Location = new System.Drawing.Point(3, 87);
        this.labelGradientAngle.Name = "labelGradientAngle";
        this.labelGradientAngle.Size = new System.Drawing.Size(37, 13);
        this.labelGradientAngle.TabIndex = 6;
        this.labelGradientAngle.Text = "Angl&e:";
        // 
        // numericUpDownGradientAngle
        // 
        this.numericUpDownGradientAngle.Increment = new decimal(new int[] {
        10,
        0,
        0,
        0});
        this.numericUpDownGradientAngle.Location = new System.Drawing.Point(61, 84);
        this.numericUpDownGradientAngle.Maximum = new decimal(new int[] {
        360,
        0,
        0,
        0});
        this.numericUpDownGradientAngle.Name = "numericUpDownGradientAngle";
        this.numericUpDownGradientAngle.Size = new System.Drawing.Size(52, 20);
        this.numericUpDownGradientAngle.TabIndex = 7;
        // 
        // labelGradientPreset
        // 
        this.labelGradientPreset.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.labelGradientPreset.AutoSize = true;
        this.labelGradientPreset.Location = new System.Drawing.Point(3, 7);
        this.labelGradientPreset.Name = "labelGradientPreset";
        this.labelGradientPreset.Size = new System.Drawing.Size(40, 13);
        this.labelGradientPreset.TabIndex = 0;
        this.labelGradientPreset.Text = "P&reset:";
        // 
        // gradientPresetPicker
        // 
        this.gradientPresetPicker.Location = new System.Drawing.Point(61, 3);
        this.gradientPresetPicker.Name = "gradientPresetPicker";
        this.gradientPresetPicker.Size = new System.Drawing.Size(86, 21);
        this.gradientPresetPicker.TabIndex = 1;
        this.gradientPresetPicker.Text = "gradientPresetPickerDropDown1";
        this.gradientPresetPicker.AddSelectionChanged(this.OnPickerValueChanged);
        // 
        // gradientDirectionPicker
        // 
        this.gradientDirectionPicker.Location = new System.Drawing.Point(61, 57);
        this.gradientDirectionPicker.Name = "gradientDirectionPicker";
        this.gradientDirectionPicker.Size = new System.Drawing.Size(86, 21);
        this.gradientDirectionPicker.TabIndex = 5;
        this.gradientDirectionPicker.Text = "gradientDirectionPickerDropDown1";
        this.gradientDirectionPicker.AddSelectionChanged(this.OnPickerValueChanged);
        // 
        // tableLayoutPanelGradientStops
        // 
        this.tableLayoutPanelGradientStops.AutoSize = true;
        this.tableLayoutPanelGradientStops.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelGradientStops.ColumnCount = 4;
        this.tableLayoutPanelGradientStops.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelGradientStops.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 8F));
        this.tableLayoutPanelGradientStops.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelGradientStops.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 8F));
        this.tableLayoutPanelGradientStops.Controls.Add(this.trackBarGradientStopTransparency, 1, 2);
        this.tableLayoutPanelGradientStops.Controls.Add(this.labelGradientStopTransparency, 0, 2);
        this.tableLayoutPanelGradientStops.Controls.Add(this.labelGradientStopColor, 0, 1);
        this.tableLayoutPanelGradientStops.Controls.Add(this.colorPickerGradientStop, 2, 1);
        this.tableLayoutPanelGradientStops.Controls.Add(this.labelGradientStopPosition, 0, 0);
        this.tableLayoutPanelGradientStops.Controls.Add(this.numericUpDownGradientStopPosition, 2, 0);
        this.tableLayoutPanelGradientStops.Location = new System.Drawing.Point(3, 206);
        this.tableLayoutPanelGradientStops.Name = "tableLayoutPanelGradientStops";
        this.tableLayoutPanelGradientStops.RowCount = 3;
        this.tableLayoutPanelGradientStops.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelGradientStops.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelGradientStops.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelGradientStops.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
        this.tableLayoutPanelGradientStops.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
        this.tableLayoutPanelGradientStops.Size = new System.Drawing.Size(260, 104);
        this.tableLayoutPanelGradientStops.TabIndex = 4;
        // 
        // trackBarGradientStopTransparency
        // 
        this.tableLayoutPanelGradientStops.SetColumnSpan(this.trackBarGradientStopTransparency, 3);
        this.trackBarGradientStopTransparency.Location = new System.Drawing.Point(81, 56);
        this.trackBarGradientStopTransparency.Maximum = 100;
        this.trackBarGradientStopTransparency.Name = "trackBarGradientStopTransparency";
        this.trackBarGradientStopTransparency.Size = new System.Drawing.Size(176, 45);
        this.trackBarGradientStopTransparency.TabIndex = 5;
        this.trackBarGradientStopTransparency.TickFrequency = 10;
        this.trackBarGradientStopTransparency.ValueChanged += new System.EventHandler(this.trackBarSolidTransparency_ValueChanged);
        // 
        // labelGradientStopTransparency
        // 
        this.labelGradientStopTransparency.AutoSize = true;
        this.labelGradientStopTransparency.Location = new System.Drawing.Point(3, 61);
        this.labelGradientStopTransparency.Margin = new System.Windows.Forms.Padding(3, 8, 0, 0);
        this.labelGradientStopTransparency.Name = "labelGradientStopTransparency";
        this.labelGradientStopTransparency.Size = new System.Drawing.Size(75, 13);
        this.labelGradientStopTransparency.TabIndex = 4;
        this.labelGradientStopTransparency.Text = "&Transparency:";
        // 
        // labelGradientStopColor
        // 
        this.labelGradientStopColor.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.labelGradientStopColor.AutoSize = true;
        this.labelGradientStopColor.Location = new System.Drawing.Point(3, 33);
        this.labelGradientStopColor.Name = "labelGradientStopColor";
        this.labelGradientStopColor.Size = new System.Drawing.Size(34, 13);
        this.labelGradientStopColor.TabIndex = 2;
        this.labelGradientStopColor.Text = "&Color:";
        // 
        // colorPickerGradientStop
        // 
        this.colorPickerGradientStop.Dock = System.Windows.Forms.DockStyle.Fill;
        this.colorPickerGradientStop.Location = new System.Drawing.Point(89, 29);
        this.colorPickerGradientStop.Name = "colorPickerGradientStop";
        this.colorPickerGradientStop.Size = new System.Drawing.Size(160, 21);
        this.colorPickerGradientStop.TabIndex = 3;
        this.colorPickerGradientStop.Text = "colorPickerDropDown1";
        this.colorPickerGradientStop.AddSelectionChanged(this.OnPickerValueChanged);
        // 
        // labelGradientStopPosition
        // 
        this.labelGradientStopPosition.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.labelGradientStopPosition.AutoSize = true;
        this.labelGradientStopPosition.Location = new System.Drawing.Point(3, 6);
        this.labelGradientStopPosition.Name = "labelGradientStopPosition";
        this.labelGradientStopPosition.Size = new System.Drawing.Size(47, 13);
        this.labelGradientStopPosition.TabIndex = 0;
        this.labelGradientStopPosition.Text = "P&osition:";
        // 
        // numericUpDownGradientStopPosition
        // 
        this.numericUpDownGradientStopPosition.Location = new System.Drawing.Point(89, 3);
        this.numericUpDownGradientStopPosition.Name = "numericUpDownGradientStopPosition";
        this.numericUpDownGradientStopPosition.Size = new System.Drawing.Size(52, 20);
        this.numericUpDownGradientStopPosition.TabIndex = 1;
        // 
        // lineLabelGradientStops
        // 
        this.lineLabelGradientStops.Dock = System.Windows.Forms.DockStyle.Top;
        this.lineLabelGradientStops.Location = new System.Drawing.Point(3, 142);
        this.lineLabelGradientStops.Name = "lineLabelGradientStops";
        this.lineLabelGradientStops.Size = new System.Drawing.Size(260, 15);
        this.lineLabelGradientStops.TabIndex = 2;
        this.lineLabelGradientStops.Text = "Gradient stops";
        // 
        // tableLayoutPanelGradientStopButtons
        // 
        this.tableLayoutPanelGradientStopButtons.AutoSize = true;
        this.tableLayoutPanelGradientStopButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelGradientStopButtons.ColumnCount = 4;
        this.tableLayoutPanelGradientStopButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelGradientStopButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 5F));
        this.tableLayoutPanelGradientStopButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelGradientStopButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelGradientStopButtons.Controls.Add(this.comboBoxGradientStops, 0, 0);
        this.tableLayoutPanelGradientStopButtons.Controls.Add(this.buttonGradientStopAdd, 2, 0);
        this.tableLayoutPanelGradientStopButtons.Controls.Add(this.buttonGradientStopDelete, 3, 0);
        this.tableLayoutPanelGradientStopButtons.Location = new System.Drawing.Point(3, 168);
        this.tableLayoutPanelGradientStopButtons.Name = "tableLayoutPanelGradientStopButtons";
        this.tableLayoutPanelGradientStopButtons.RowCount = 1;
        this.tableLayoutPanelGradientStopButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelGradientStopButtons.Size = new System.Drawing.Size(248, 27);
        this.tableLayoutPanelGradientStopButtons.TabIndex = 3;
        // 
        // comboBoxGradientStops
        // 
        this.comboBoxGradientStops.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.comboBoxGradientStops.FormattingEnabled = true;
        this.comboBoxGradientStops.Location = new System.Drawing.Point(3, 3);
        this.comboBoxGradientStops.Name = "comboBoxGradientStops";
        this.comboBoxGradientStops.Size = new System.Drawing.Size(75, 21);
        this.comboBoxGradientStops.TabIndex = 0;
        this.comboBoxGradientStops.SelectedIndexChanged += new System.EventHandler(this.comboBoxGradientStops_SelectedIndexChanged);
        // 
        // buttonGradientStopAdd
        // 
        this.buttonGradientStopAdd.Location = new System.Drawing.Point(89, 3);
        this.buttonGradientStopAdd.Name = "buttonGradientStopAdd";
        this.buttonGradientStopAdd.Size = new System.Drawing.Size(75, 21);
        this.buttonGradientStopAdd.TabIndex = 1;
        this.buttonGradientStopAdd.Text = "&Add";
        this.buttonGradientStopAdd.UseVisualStyleBackColor = true;
        this.buttonGradientStopAdd.Click += new System.EventHandler(this.buttonGradientStopDelete_Click);
        // 
        // buttonGradientStopDelete
        // 
        this.buttonGradientStopDelete.Location = new System.Drawing.Point(170, 3);
        this.buttonGradientStopDelete.Name = "buttonGradientStopDelete";
        this.buttonGradientStopDelete.Size = new System.Drawing.Size(75, 21);
        this.buttonGradientStopDelete.TabIndex = 2;
        this.buttonGradientStopDelete.Text = "De&lete";
        this.buttonGradientStopDelete.UseVisualStyleBackColor = true;
        this.buttonGradientStopDelete.Click += new System.EventHandler(this.buttonGradientStopDelete_Click);
        // 
        // lineLabelGradientOptions
        // 
        this.lineLabelGradientOptions.Dock = System.Windows.Forms.DockStyle.Top;
        this.lineLabelGradientOptions.Location = new System.Drawing.Point(3, 3);
        this.lineLabelGradientOptions.Name = "lineLabelGradientOptions";
        this.lineLabelGradientOptions.Size = new System.Drawing.Size(260, 15);
        this.lineLabelGradientOptions.TabIndex = 0;
        this.lineLabelGradientOptions.Text = "Fill options";
        // 
        // tableLayoutPanelSolid
        // 
        this.tableLayoutPanelSolid.AutoSize = true;
        this.tableLayoutPanelSolid.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelSolid.ColumnCount = 4;
        this.tableLayoutPanelSolid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelSolid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 8F));
        this.tableLayoutPanelSolid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelSolid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 8F));
        this.tableLayoutPanelSolid.Controls.Add(this.trackBarSolidTransparency, 1, 4);
        this.tableLayoutPanelSolid.Controls.Add(this.labelSolidTransparency, 0, 4);
        this.tableLayoutPanelSolid.Controls.Add(this.labelSolidColor, 0, 2);
        this.tableLayoutPanelSolid.Controls.Add(this.lineLabelSolidOptions, 0, 0);
        this.tableLayoutPanelSolid.Controls.Add(this.colorPickerSolid, 2, 2);
        this.tableLayoutPanelSolid.Location = new System.Drawing.Point(95, 8);
        this.tableLayoutPanelSolid.Name = "tableLayoutPanelSolid";
        this.tableLayoutPanelSolid.RowCount = 5;
        this.tableLayoutPanelSolid.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelSolid.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
        this.tableLayoutPanelSolid.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelSolid.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
        this.tableLayoutPanelSolid.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelSolid.Size = new System.Drawing.Size(260, 109);
        this.tableLayoutPanelSolid.TabIndex = 1;
        // 
        // trackBarSolidTransparency
        // 
        this.tableLayoutPanelSolid.SetColumnSpan(this.trackBarSolidTransparency, 3);
        this.trackBarSolidTransparency.Location = new System.Drawing.Point(81, 61);
        this.trackBarSolidTransparency.Maximum = 100;
        this.trackBarSolidTransparency.Name = "trackBarSolidTransparency";
        this.trackBarSolidTransparency.Size = new System.Drawing.Size(176, 45);
        this.trackBarSolidTransparency.TabIndex = 4;
        this.trackBarSolidTransparency.TickFrequency = 10;
        this.trackBarSolidTransparency.ValueChanged += new System.EventHandler(this.trackBarSolidTransparency_ValueChanged);
        // 
        // labelSolidTransparency
        // 
        this.labelSolidTransparency.AutoSize = true;
        this.labelSolidTransparency.Location = new System.Drawing.Point(3, 66);
        this.labelSolidTransparency.Margin = new System.Windows.Forms.Padding(3, 8, 0, 0);
        this.labelSolidTransparency.Name = "labelSolidTransparency";
        this.labelSolidTransparency.Size = new System.Drawing.Size(75, 13);
        this.labelSolidTransparency.TabIndex = 3;
        this.labelSolidTransparency.Text = "&Transparency:";
        // 
        // labelSolidColor
        // 
        this.labelSolidColor.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.labelSolidColor.AutoSize = true;
        this.labelSolidColor.Location = new System.Drawing.Point(3, 33);
        this.labelSolidColor.Name = "labelSolidColor";
        this.labelSolidColor.Size = new System.Drawing.Size(34, 13);
        this.labelSolidColor.TabIndex = 1;
        this.labelSolidColor.Text = "&Color:";
        // 
        // lineLabelSolidOptions
        // 
        this.tableLayoutPanelSolid.SetColumnSpan(this.lineLabelSolidOptions, 4);
        this.lineLabelSolidOptions.Dock = System.Windows.Forms.DockStyle.Top;
        this.lineLabelSolidOptions.Location = new System.Drawing.Point(3, 3);
        this.lineLabelSolidOptions.Name = "lineLabelSolidOptions";
        this.lineLabelSolidOptions.Size = new System.Drawing.Size(254, 15);
        this.lineLabelSolidOptions.TabIndex = 0;
        this.lineLabelSolidOptions.Text = "Fill options";
        // 
        // colorPickerSolid
        // 
        this.colorPickerSolid.Dock = System.Windows.Forms.DockStyle.Fill;
        this.colorPickerSolid.Location = new System.Drawing.Point(89, 29);
        this.colorPickerSolid.Name = "colorPickerSolid";
        this.colorPickerSolid.Size = new System.Drawing.Size(160, 21);
        this.colorPickerSolid.TabIndex = 2;
        this.colorPickerSolid.Text = "colorPickerSolid";
        this.colorPickerSolid.AddSelectionChanged(this.OnPickerValueChanged);
        // 
        // PanelFill
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.tableLayoutPanelMain);
        this.Name = "PanelFill";
        this.Size = new System.Drawing.Size(680, 480);
        this.tableLayoutPanelMain.ResumeLayout(false);
        this.tableLayoutPanelMain.PerformLayout();
        this.tableLayoutPanelFillType.ResumeLayout(false);
        this.tableLayoutPanelFillType.PerformLayout();
        this.tableLayoutPanelGradient.ResumeLayout(false);
        this.tableLayoutPanelGradient.PerformLayout();
        this.tableLayoutPanelGradientOptions.ResumeLayout(false);
        this.tableLayoutPanelGradientOptions.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownGradientAngle)).EndInit();
        this.tableLayoutPanelGradientStops.ResumeLayout(false);
        this.tableLayoutPanelGradientStops.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.trackBarGradientStopTransparency)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownGradientStopPosition)).EndInit();
        this.tableLayoutPanelGradientStopButtons.ResumeLayout(false);
        this.tableLayoutPanelSolid.ResumeLayout(false);
        this.tableLayoutPanelSolid.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.trackBarSolidTransparency)).EndInit();
        this.ResumeLayout(false);

    }

    private System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanelFillType;
    private System.Windows.Forms.RadioButton radioButtonFillNoFill;
    private System.Windows.Forms.RadioButton radioButtonFillSolid;
    private System.Windows.Forms.RadioButton radioButtonFillGradient;
    private System.Windows.Forms.RadioButton radioButtonFillAuto;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanelGradient;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanelGradientOptions;
    private System.Windows.Forms.Label labelGradientType;
    private System.Windows.Forms.ComboBox comboBoxGradientType;
    private System.Windows.Forms.Label labelGradientDirection;
    private System.Windows.Forms.Label labelGradientAngle;
    private System.Windows.Forms.NumericUpDown numericUpDownGradientAngle;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanelGradientStops;
    private System.Windows.Forms.ComboBox comboBoxGradientStops;
    private System.Windows.Forms.TrackBar trackBarGradientStopTransparency;
    private System.Windows.Forms.Label labelGradientStopTransparency;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanelGradientStopButtons;
    private System.Windows.Forms.Button buttonGradientStopAdd;
    private System.Windows.Forms.Button buttonGradientStopDelete;
    private System.Windows.Forms.Label labelGradientStopColor;
    private ColorDropDownControl colorPickerGradientStop;
    private System.Windows.Forms.Label labelGradientStopPosition;
    private System.Windows.Forms.NumericUpDown numericUpDownGradientStopPosition;
    private LineLabel lineLabelGradientStops;
    private LineLabel lineLabelGradientOptions;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanelSolid;
    /// <summary>
    /// Value ranges 0–100 and is read as a percentage of transparency.
    /// </summary>
    private System.Windows.Forms.TrackBar trackBarSolidTransparency;
    private System.Windows.Forms.Label labelSolidTransparency;
    private System.Windows.Forms.Label labelSolidColor;
    private LineLabel lineLabelSolidOptions;
    private ColorDropDownControl colorPickerSolid;
    private System.Windows.Forms.Label labelGradientPreset;
    private PresetDropDown gradientPresetPicker;
    /// <summary>
    /// Serves both as an angle picker and as a preset direction picker, depending on its Gate
    /// style.
    /// </summary>
    private AngleDropDown gradientDirectionPicker;
    #endregion
}
