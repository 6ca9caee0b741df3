/*
 * Drives a three-tab panel that edits data validation on the selected worksheet range, covering
 * criteria, input message and error alert. The Apply override reads the range's current validation
 * into a ValidationSettings object and copies it into the controls. User edits fire shared
 * handlers that call UpdateControls(true), which recomputes what is shown or enabled from
 * GetFormulaLayout and the sticky edited flag. The Apply and Clear buttons both go through
 * buttonClear_Click and HandleAction. OnAction builds an ApplyValidationCommand or a
 * ClearValidationCommand for the selection range and stores whether executing it returned true in
 * isEnabled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SpreadsheetGear;

internal class ValidationPanel : OptionsPanelBase
{
    /// <summary>
    /// Filled only by the Apply override from the current context, and the controls are then set
    /// from it. OnAction never reads it back and fills the options object taken from the command
    /// instead.
    /// </summary>
    private ValidationFormatting.ValidationSettings settings;
    /// <summary>
    /// Result of the last ExecuteCommand call in OnAction. buttonClear_Click seeds it with true, so
    /// a false value afterwards means a command was run and returned false.
    /// </summary>
    private bool isEnabled;
    /// <summary>
    /// Set by a user edit and kept until the settings shown are read again from a changed range:
    /// every lock release refreshes the panel with changed false, which must not turn Apply off.
    /// </summary>
    private bool edited;

    private IContainer components;
    private TableLayoutPanel tableLayoutPanelMain;
    private TableLayoutPanel tableLayoutPanelInputMessage;
    private CheckBox checkBoxShowInputMessage;
    private Label labelInputTitle;
    private TextBox textBoxInputTitle;
    private Label labelInputMessage;
    private TextBox textBoxInputMessage;
    private TableLayoutPanel tableLayoutPanelErrorAlert;
    private CheckBox checkBoxShowError;
    private Label labelAlertStyle;
    private Label labelErrorTitle;
    private Label labelErrorMessage;
    private ComboBox comboBoxAlertStyle;
    private TextBox textBoxErrorTitle;
    private TextBox textBoxErrorMessage;
    private TabControl tabControlMain;
    private TabPage tabPageCriteria;
    private TabPage tabPageInputMessage;
    private TabPage tabPageErrorAlert;
    private TableLayoutPanel tableLayoutPanelCriteria;
    private Label labelType;
    private Label labelOperator;
    private Label labelFormula1;
    private Label labelFormula2;
    private ComboBox comboBoxType;
    private ComboBox comboBoxOperator;
    private TextBox textBoxFormula1;
    private TextBox textBoxFormula2;
    private TableLayoutPanel tableLayoutPanelCriteriaOptions;
    private CheckBox checkBoxIgnoreBlank;
    private CheckBox checkBoxInCellDropdown;
    private TableLayoutPanel tableLayoutPanelButtons;
    private Button buttonApply;
    private Button buttonClear;

    public ValidationPanel() : this(null)
    {
    }

    internal ValidationPanel(WorkbookSetContext dialogManager) : base(dialogManager)
    {
        InitializeComponent();
        this.settings = new ValidationFormatting.ValidationSettings();
        // Each combo is filled from a ControlHelper list, then LimitDropDownItems gets the length
        // of that same list, so both calls must change together if a list changes.
        ControlHelper.SetItems(comboBoxType, ControlHelper.GetValidationTypeNames(ControlHelper.ValidationTypeList));
        LimitDropDownItems(comboBoxType, ControlHelper.ValidationTypeList.Length);
        ControlHelper.SetItems(comboBoxOperator, ControlHelper.GetValidationOperatorNames(ControlHelper.ValidationOperatorList));
        LimitDropDownItems(comboBoxOperator, ControlHelper.ValidationOperatorList.Length);
        ControlHelper.SetItems(comboBoxAlertStyle, ControlHelper.GetAlertStyleNames(ControlHelper.ValidationAlertStyleList));
        LimitDropDownItems(comboBoxAlertStyle, ControlHelper.ValidationAlertStyleList.Length);
    }

    /// <summary>
    /// Refreshes with changed false, so this path never sets edited. Apply stays on only if an
    /// earlier user edit set edited or the selection has no validation defined.
    /// </summary>
    internal override void UpdateEnabled()
    {
        Enabled = GetActiveValidator().CanAccessSelection;
        if (Enabled)
        {
            UpdateControls(false);
        }
    }


    internal override void Apply()
    {
        // When UpdateFromValidator returns true, edited is cleared so Apply can turn off again,
        // and every control is loaded from the settings. When it returns false, the controls and
        // edited keep their current values.
        if (this.settings.UpdateFromValidator(this.GetContext()))
        {
            this.edited = false;
            // The combos are set through their display text, which is the same text the
            // ControlHelper Parse methods read back in GetFormulaLayout and OnAction.
            this.comboBoxType.Text = ControlHelper.GetValidationTypeName(this.settings.GetValidationType());
            this.comboBoxOperator.Text = ControlHelper.GetValidationOperatorName(this.settings.GetValidationOperator());
            this.comboBoxAlertStyle.Text = ControlHelper.GetAlertStyleName(this.settings.GetAlertStyle());
            ControlHelper.SetCheckBox(this.checkBoxIgnoreBlank, this.settings.GetIgnoreBlank(), true, true);
            ControlHelper.SetCheckBox(this.checkBoxInCellDropdown, this.settings.GetInCellDropdown(), true, true);
            ControlHelper.SetCheckBox(this.checkBoxShowInputMessage, this.settings.GetShowInputMessage(), true, true);
            ControlHelper.SetCheckBox(this.checkBoxShowError, this.settings.GetShowError(), true, true);
            this.textBoxFormula1.Text = this.settings.GetFormula1();
            this.textBoxFormula2.Text = this.settings.GetFormula2();
            this.textBoxInputTitle.Text = this.settings.GetInputTitle();
            this.textBoxInputMessage.Text = this.settings.GetInputMessage();
            this.textBoxErrorTitle.Text = this.settings.GetErrorTitle();
            this.textBoxErrorMessage.Text = this.settings.GetErrorMessage();

        }
    }

    /// <summary>
    /// Does nothing without a selection range, which leaves isEnabled as the caller set it. A click
    /// on the Clear button clears validation from the selection, and any other sender applies the
    /// values in the controls.
    /// </summary>
    internal override void OnAction(object sender)
    {
        if (this.CanModify())
        {
            if (sender == this.buttonClear)
            {
                RangeCommands.ClearValidationCommand class2 = new RangeCommands.ClearValidationCommand(this.GetTargetRange());
                this.isEnabled = this.ExecuteCommand(class2);
            }
            else
            {
                SpreadsheetGear.ValidationType type3 = ControlHelper.ParseValidationType(this.comboBoxType.Text);
                SpreadsheetGear.ValidationAlertStyle style2 = ControlHelper.ParseAlertStyle(this.comboBoxAlertStyle.Text);
                SpreadsheetGear.ValidationOperator operator2 = ControlHelper.ParseValidationOperator(this.comboBoxOperator.Text);
                bool enableFormula1 = default(bool),
                    enableFormula2 = default(bool),
                    multipleFormulas = default(bool),
                    showFormula1 = default(bool),
                    showFormula2 = default(bool);
                string formula1Text = default(string),
                    formula2Text = default(string);


                this.GetFormulaLayout(out enableFormula1, out enableFormula2, out multipleFormulas, out showFormula1, out showFormula2, out formula1Text, out formula2Text);
                // Formula text is sent only for the boxes GetFormulaLayout shows, and a hidden box
                // gives null even if it still holds old text. Example: type List hides the second
                // box, so SetFormula2 gets null.
                string formula3 = showFormula1 ? this.textBoxFormula1.Text : null;
                string formula4 = showFormula2 ? this.textBoxFormula2.Text : null;
                RangeCommands.ApplyValidationCommand class3 = new RangeCommands.ApplyValidationCommand(this.GetTargetRange());
                // The options object comes from the command, so the setters below fill what
                // ExecuteCommand will apply. Titles, messages and flags are copied whether or not
                // their controls are enabled.
                ValidationFormatting.ValidationSettings criteria = class3.GetValidationOptions();
                criteria.SetValidationType(type3);
                criteria.SetAlertStyle(style2);
                criteria.SetValidationOperator(operator2);
                criteria.SetFormula1(formula3);
                criteria.SetFormula2(formula4);
                criteria.SetInputTitle(this.textBoxInputTitle.Text);
                criteria.SetInputMessage(this.textBoxInputMessage.Text);
                criteria.SetErrorTitle(this.textBoxErrorTitle.Text);
                criteria.SetErrorMessage(this.textBoxErrorMessage.Text);
                criteria.SetShowInputMessage(this.checkBoxShowInputMessage.Checked);
                criteria.SetShowError(this.checkBoxShowError.Checked);
                criteria.SetIgnoreBlank(this.checkBoxIgnoreBlank.Checked);
                criteria.SetInCellDropdown(this.checkBoxInCellDropdown.Checked);
                this.isEnabled = this.ExecuteCommand(class3);
            }

        }
    }


    /// <summary>
    /// Handles clicks on both Apply and Clear. The buttons' Enabled states are saved first, and
    /// isEnabled starts true so that an action skipped for lack of a selection changes nothing
    /// here. If a command returned false, the saved states are put back as they were before the
    /// click.
    /// </summary>
    private void buttonClear_Click(object sender, EventArgs e)
    {
        var flag = this.buttonApply.Enabled;
        var flag2 = this.buttonClear.Enabled;
        this.isEnabled = true;
        base.HandleAction(sender);
        if (!this.isEnabled)
        {
            this.buttonClear.Enabled = flag2;
            this.buttonApply.Enabled = flag;
        }
    }

    /// <summary>
    /// Shared by all four check boxes. Outside an update it marks a user edit by calling
    /// UpdateControls(true).
    /// </summary>
    private void checkBoxShowError_CheckedChanged(object sender, EventArgs e)
    {
        var flag = this.IsUpdating();
        if (!flag)
        {
            this.UpdateControls(true);
        }
    }

    /// <summary>
    /// Shared by the type, operator and alert style combos. A type or operator change can relabel,
    /// show or hide the formula boxes.
    /// </summary>
    private void comboBoxAlertStyle_SelectedIndexChanged(object sender, EventArgs e)
    {
        var flag = this.IsUpdating();
        if (!flag)
        {
            this.UpdateControls(true);
        }
    }

    /// <summary>
    /// Shared by both formula boxes and the four title and message boxes.
    /// </summary>
    private void textBoxErrorMessage_TextChanged(object sender, EventArgs e)
    {
        var flag = this.IsUpdating();
        if (!flag)
        {
            this.UpdateControls(true);
        }
    }

    internal override IButtonControl GetDefaultButton()
    {
        return this.buttonApply;
    }

    internal override Bucket GetPanelMode()
    {
        return Bucket.Three;
    }

    internal override string GetTitle()

    {
        return "Use the Apply or Clear buttons to update validation";
    }

    private IRange GetActiveRange()
    {
        return this.GetActiveValidator().ActiveCellRange;
    }

    /// <summary>
    /// A selection range must exist before OnAction builds any command.
    /// </summary>
    private bool CanModify()
    {
        return this.GetActiveValidator().HasSelectionRange;
    }

    private IRange GetTargetRange()
    {
        return this.GetActiveValidator().SelectionRange;
    }

    private void UpdateControls(bool changed)
    {
        // EndOperation sits in finally, so it runs even if setting a control throws.
        base.BeginOperation();
        try
        {
            bool enableFormula1, enableFormula2, enableMultipleFormulas, showFormula1, showFormula2;
            string formula1Text, formula2Text;
            this.GetFormulaLayout(out enableFormula1, out enableFormula2, out enableMultipleFormulas, out showFormula1, out showFormula2, out formula1Text, out formula2Text);
            bool checked3 = this.checkBoxShowInputMessage.Checked;
            bool checked4 = this.checkBoxShowError.Checked;
            // The operator is usable only when enableFormula1 stays true. List, Custom and
            // unrecognized types turn it off.
            this.labelOperator.Enabled = enableFormula1;
            this.comboBoxOperator.Enabled = enableFormula1;
            this.labelFormula1.Text = formula1Text;
            this.labelFormula1.Visible = showFormula1;
            this.textBoxFormula1.Visible = showFormula1;
            this.labelFormula2.Text = formula2Text;
            this.labelFormula2.Visible = showFormula2;
            this.textBoxFormula2.Visible = showFormula2;
            // Ignore blank follows enableFormula2, which only the default branch of
            // GetFormulaLayout turns off. The in-cell dropdown needs multipleFormulas, which is
            // set only for List.
            this.checkBoxIgnoreBlank.Enabled = enableFormula2;
            this.checkBoxInCellDropdown.Enabled = enableMultipleFormulas;
            this.labelInputTitle.Enabled = checked3;
            this.labelInputMessage.Enabled = checked3;
            this.textBoxInputTitle.Enabled = checked3;
            this.textBoxInputMessage.Enabled = checked3;
            this.labelAlertStyle.Enabled = checked4;
            this.labelErrorTitle.Enabled = checked4;
            this.labelErrorMessage.Enabled = checked4;
            this.comboBoxAlertStyle.Enabled = checked4;
            this.textBoxErrorTitle.Enabled = checked4;
            this.textBoxErrorMessage.Enabled = checked4;
            // The flag is sticky: changed true sets it, changed false keeps it, and only the Apply
            // override clears it.
            this.edited |= changed;
            // Apply is on after an edit or whenever the target range has no validation defined,
            // while Clear is on only when the range has validation. Example: an unedited panel on
            // a range with validation gives Apply off and Clear on.
            this.buttonApply.Enabled = this.edited || !this.GetTargetRange().ValidationDefined;
            this.buttonClear.Enabled = this.GetTargetRange().HasValidation;
        }
        finally
        {
            base.EndOperation();
        }
    }
    /// <summary>
    /// Maps the chosen type and operator to formula labels and enable flags, and a label left empty
    /// hides its box. Example: WholeNumber with Equal gives only "&amp;Value:" and one box, while
    /// an operator outside the six comparison cases gives "&amp;Minimum:" and "Ma&amp;ximum:" and
    /// two boxes.
    /// </summary>
    private void GetFormulaLayout(out bool enableFormula1, out bool enableFormula2, out bool multipleFormulas, out bool showFormula1, out bool showFormula2, out string formula1Text, out string formula2Text)

    {
        var type = ControlHelper.ParseValidationType(this.comboBoxType.Text);
        var operator2 = ControlHelper.ParseValidationOperator(this.comboBoxOperator.Text);
        // These defaults are what InputOnly keeps: operator and ignore blank enabled, no labels,
        // and so no formula boxes.
        enableFormula1 = true;
        enableFormula2 = true;
        multipleFormulas = false;
        formula1Text = "";
        formula2Text = "";

        switch (type)
        {
            case ValidationType.InputOnly:
                break;

            case ValidationType.WholeNumber:
            case ValidationType.Decimal:
            case ValidationType.TextLength:
                switch (operator2)
                {
                    case ValidationOperator.Equal:
                    case ValidationOperator.NotEqual:
                    case ValidationOperator.Greater:
                    case ValidationOperator.Less:
                    case ValidationOperator.GreaterEqual:
                    case ValidationOperator.LessEqual:
                        formula1Text = "&Value:";
                        break;

                    default:
                        formula1Text = "&Minimum:";
                        formula2Text = "Ma&ximum:";
                        break;
                }
                break;

            case ValidationType.Time:
                switch (operator2)
                {
                    case ValidationOperator.Equal:
                    case ValidationOperator.NotEqual:
                    case ValidationOperator.Greater:
                    case ValidationOperator.Less:
                    case ValidationOperator.GreaterEqual:
                    case ValidationOperator.LessEqual:
                        formula1Text = "Ti&me:";
                        break;

                    default:
                        formula1Text = "B&egin time:";
                        formula2Text = "E&nd time:";
                        break;
                }
                break;

            case ValidationType.Date:
                switch (operator2)
                {
                    case ValidationOperator.Equal:
                    case ValidationOperator.NotEqual:
                    case ValidationOperator.Greater:
                    case ValidationOperator.Less:
                    case ValidationOperator.GreaterEqual:
                    case ValidationOperator.LessEqual:
                        formula1Text = "&Date:";
                        break;

                    default:
                        formula1Text = "B&egin date:";
                        formula2Text = "E&nd date:";
                        break;
                }
                break;

            // List takes one source formula, disables the operator, and is the only type that
            // enables the in-cell dropdown.
            case ValidationType.List:
                enableFormula1 = false;
                formula1Text = "Input &source:";
                multipleFormulas = true;
                break;

            // Custom shows one formula box and disables the operator but leaves ignore blank
            // enabled.
            case ValidationType.Custom:
                enableFormula1 = false;
                formula1Text = "&Formula:";
                break;

            // Any other type disables both the operator and ignore blank and shows no formula
            // boxes.
            default:
                enableFormula1 = false;
                enableFormula2 = false;
                break;

        }

        showFormula1 = (formula1Text.Length > 0);
        showFormula2 = (formula2Text.Length > 0);
    }

    #region Windows Form Designer generated code
    /// <summary>
    ///  Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Besides layout, this wires the events. Apply and Clear share buttonClear_Click, and OnAction
    /// tells them apart by comparing the sender with buttonClear. The check boxes, combos and text
    /// boxes each share one of the three change handlers.
    /// </summary>
    private void InitializeComponent()
    {

        this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
        this.tabControlMain = new System.Windows.Forms.TabControl();
        this.tabPageCriteria = new System.Windows.Forms.TabPage();
        this.tableLayoutPanelCriteria = new System.Windows.Forms.TableLayoutPanel();
        this.labelType = new System.Windows.Forms.Label();
        this.labelOperator = new System.Windows.Forms.Label();
        this.labelFormula1 = new System.Windows.Forms.Label();
        this.labelFormula2 = new System.Windows.Forms.Label();
        this.textBoxFormula1 = new System.Windows.Forms.TextBox();
        this.textBoxFormula2 = new System.Windows.Forms.TextBox();
        this.comboBoxType = new System.Windows.Forms.ComboBox();
        this.comboBoxOperator = new System.Windows.Forms.ComboBox();
        this.tableLayoutPanelCriteriaOptions = new System.Windows.Forms.TableLayoutPanel();
        this.checkBoxIgnoreBlank = new System.Windows.Forms.CheckBox();
        this.checkBoxInCellDropdown = new System.Windows.Forms.CheckBox();
        this.tabPageInputMessage = new System.Windows.Forms.TabPage();
        this.tableLayoutPanelInputMessage = new System.Windows.Forms.TableLayoutPanel();
        this.checkBoxShowInputMessage = new System.Windows.Forms.CheckBox();
        this.labelInputTitle = new System.Windows.Forms.Label();
        this.textBoxInputTitle = new System.Windows.Forms.TextBox();
        this.labelInputMessage = new System.Windows.Forms.Label();
        this.textBoxInputMessage = new System.Windows.Forms.TextBox();
        this.tabPageErrorAlert = new System.Windows.Forms.TabPage();
        this.tableLayoutPanelErrorAlert = new System.Windows.Forms.TableLayoutPanel();
        this.checkBoxShowError = new System.Windows.Forms.CheckBox();
        this.labelAlertStyle = new System.Windows.Forms.Label();
        this.comboBoxAlertStyle = new System.Windows.Forms.ComboBox();
        this.labelErrorTitle = new System.Windows.Forms.Label();
        this.textBoxErrorTitle = new System.Windows.Forms.TextBox();
        this.labelErrorMessage = new System.Windows.Forms.Label();
        this.textBoxErrorMessage = new System.Windows.Forms.TextBox();
        this.tableLayoutPanelButtons = new System.Windows.Forms.TableLayoutPanel();
        this.buttonApply = new System.Windows.Forms.Button();
        this.buttonClear = new System.Windows.Forms.Button();
        this.tableLayoutPanelMain.SuspendLayout();
        this.tabControlMain.SuspendLayout();
        this.tabPageCriteria.SuspendLayout();
        this.tableLayoutPanelCriteria.SuspendLayout();
        this.tableLayoutPanelCriteriaOptions.SuspendLayout();
        this.tabPageInputMessage.SuspendLayout();
        this.tableLayoutPanelInputMessage.SuspendLayout();
        this.tabPageErrorAlert.SuspendLayout();
        this.tableLayoutPanelErrorAlert.SuspendLayout();
        this.tableLayoutPanelButtons.SuspendLayout();
        this.SuspendLayout();
        // 
        // tableLayoutPanelMain
        // 
        this.tableLayoutPanelMain.ColumnCount = 1;
        this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.tableLayoutPanelMain.Controls.Add(this.tabControlMain, 0, 0);
        this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelButtons, 0, 1);
        this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
        this.tableLayoutPanelMain.Margin = new System.Windows.Forms.Padding(0);
        this.tableLayoutPanelMain.MinimumSize = new System.Drawing.Size(380, 330);
        this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
        this.tableLayoutPanelMain.Padding = new System.Windows.Forms.Padding(8);
        this.tableLayoutPanelMain.RowCount = 2;
        this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
        this.tableLayoutPanelMain.Size = new System.Drawing.Size(480, 480);
        this.tableLayoutPanelMain.TabIndex = 0;
        // 
        // tabControlMain
        // 
        this.tabControlMain.Controls.Add(this.tabPageCriteria);
        this.tabControlMain.Controls.Add(this.tabPageInputMessage);
        this.tabControlMain.Controls.Add(this.tabPageErrorAlert);
        this.tabControlMain.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tabControlMain.Location = new System.Drawing.Point(11, 11);
        this.tabControlMain.Name = "tabControlMain";
        this.tabControlMain.SelectedIndex = 0;
        this.tabControlMain.Size = new System.Drawing.Size(458, 423);
        this.tabControlMain.TabIndex = 0;
        // 
        // tabPageCriteria
        // 
        this.tabPageCriteria.Controls.Add(this.tableLayoutPanelCriteria);
        this.tabPageCriteria.Location = new System.Drawing.Point(4, 22);
        this.tabPageCriteria.Name = "tabPageCriteria";
        this.tabPageCriteria.Padding = new System.Windows.Forms.Padding(3);
        this.tabPageCriteria.Size = new System.Drawing.Size(450, 397);
        this.tabPageCriteria.TabIndex = 0;
        this.tabPageCriteria.Text = "Criteria";
        this.tabPageCriteria.UseVisualStyleBackColor = true;
        // 
        // tableLayoutPanelCriteria
        // 
        this.tableLayoutPanelCriteria.AutoSize = true;
        this.tableLayoutPanelCriteria.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelCriteria.ColumnCount = 2;
        this.tableLayoutPanelCriteria.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelCriteria.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.tableLayoutPanelCriteria.Controls.Add(this.labelType, 0, 0);
        this.tableLayoutPanelCriteria.Controls.Add(this.labelOperator, 0, 3);
        this.tableLayoutPanelCriteria.Controls.Add(this.labelFormula1, 0, 6);
        this.tableLayoutPanelCriteria.Controls.Add(this.labelFormula2, 0, 9);
        this.tableLayoutPanelCriteria.Controls.Add(this.textBoxFormula1, 0, 7);
        this.tableLayoutPanelCriteria.Controls.Add(this.textBoxFormula2, 0, 10);
        this.tableLayoutPanelCriteria.Controls.Add(this.comboBoxType, 0, 1);
        this.tableLayoutPanelCriteria.Controls.Add(this.comboBoxOperator, 0, 4);
        this.tableLayoutPanelCriteria.Controls.Add(this.tableLayoutPanelCriteriaOptions, 1, 1);
        this.tableLayoutPanelCriteria.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tableLayoutPanelCriteria.Location = new System.Drawing.Point(3, 3);
        this.tableLayoutPanelCriteria.Name = "tableLayoutPanelCriteria";
        this.tableLayoutPanelCriteria.Padding = new System.Windows.Forms.Padding(8);
        this.tableLayoutPanelCriteria.RowCount = 11;
        this.tableLayoutPanelCriteria.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelCriteria.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelCriteria.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
        this.tableLayoutPanelCriteria.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelCriteria.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelCriteria.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
        this.tableLayoutPanelCriteria.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelCriteria.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelCriteria.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
        this.tableLayoutPanelCriteria.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelCriteria.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelCriteria.Size = new System.Drawing.Size(444, 391);
        this.tableLayoutPanelCriteria.TabIndex = 0;
        // 
        // labelType
        // 
        this.labelType.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.labelType.AutoSize = true;
        this.labelType.Location = new System.Drawing.Point(11, 8);
        this.labelType.Name = "labelType";
        this.labelType.Size = new System.Drawing.Size(34, 13);
        this.labelType.TabIndex = 0;
        this.labelType.Text = "&Type:";
        // 
        // labelOperator
        // 
        this.labelOperator.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.labelOperator.AutoSize = true;
        this.labelOperator.Location = new System.Drawing.Point(11, 53);
        this.labelOperator.Name = "labelOperator";
        this.labelOperator.Size = new System.Drawing.Size(51, 13);
        this.labelOperator.TabIndex = 2;
        this.labelOperator.Text = "&Operator:";
        // 
        // labelFormula1
        // 
        this.labelFormula1.AutoSize = true;
        this.tableLayoutPanelCriteria.SetColumnSpan(this.labelFormula1, 2);
        this.labelFormula1.Location = new System.Drawing.Point(11, 103);
        this.labelFormula1.Name = "labelFormula1";
        this.labelFormula1.Size = new System.Drawing.Size(70, 13);
        this.labelFormula1.TabIndex = 4;
        this.labelFormula1.Text = "Formula One:";
        // 
        // labelFormula2
        // 
        this.labelFormula2.AutoSize = true;
        this.tableLayoutPanelCriteria.SetColumnSpan(this.labelFormula2, 2);
        this.labelFormula2.Location = new System.Drawing.Point(11, 147);
        this.labelFormula2.Name = "labelFormula2";
        this.labelFormula2.Size = new System.Drawing.Size(71, 13);
        this.labelFormula2.TabIndex = 6;
        this.labelFormula2.Text = "Formula Two:";
        // 
        // textBoxFormula1
        // 
        this.tableLayoutPanelCriteria.SetColumnSpan(this.textBoxFormula1, 2);
        this.textBoxFormula1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.textBoxFormula1.Location = new System.Drawing.Point(11, 119);
        this.textBoxFormula1.Name = "textBoxFormula1";
        this.textBoxFormula1.Size = new System.Drawing.Size(422, 20);
        this.textBoxFormula1.TabIndex = 5;
        this.textBoxFormula1.TextChanged += new System.EventHandler(this.textBoxErrorMessage_TextChanged);
        // 
        // textBoxFormula2
        // 
        this.tableLayoutPanelCriteria.SetColumnSpan(this.textBoxFormula2, 2);
        this.textBoxFormula2.Dock = System.Windows.Forms.DockStyle.Fill;
        this.textBoxFormula2.Location = new System.Drawing.Point(11, 163);
        this.textBoxFormula2.Name = "textBoxFormula2";
        this.textBoxFormula2.Size = new System.Drawing.Size(422, 20);
        this.textBoxFormula2.TabIndex = 7;
        this.textBoxFormula2.TextChanged += new System.EventHandler(this.textBoxErrorMessage_TextChanged);
        // 
        // comboBoxType
        // 
        this.comboBoxType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.comboBoxType.FormattingEnabled = true;
        this.comboBoxType.Location = new System.Drawing.Point(11, 24);
        this.comboBoxType.Name = "comboBoxType";
        this.comboBoxType.Size = new System.Drawing.Size(160, 21);
        this.comboBoxType.TabIndex = 1;
        this.comboBoxType.SelectedIndexChanged += new System.EventHandler(this.comboBoxAlertStyle_SelectedIndexChanged);
        // 
        // comboBoxOperator
        // 
        this.comboBoxOperator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.comboBoxOperator.FormattingEnabled = true;
        this.comboBoxOperator.Location = new System.Drawing.Point(11, 69);
        this.comboBoxOperator.Name = "comboBoxOperator";
        this.comboBoxOperator.Size = new System.Drawing.Size(160, 21);
        this.comboBoxOperator.TabIndex = 3;
        this.comboBoxOperator.SelectedIndexChanged += new System.EventHandler(this.comboBoxAlertStyle_SelectedIndexChanged);
        // 
        // tableLayoutPanelCriteriaOptions
        // 
        this.tableLayoutPanelCriteriaOptions.AutoSize = true;
        this.tableLayoutPanelCriteriaOptions.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelCriteriaOptions.ColumnCount = 2;
        this.tableLayoutPanelCriteriaOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
        this.tableLayoutPanelCriteriaOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelCriteriaOptions.Controls.Add(this.checkBoxIgnoreBlank, 1, 0);
        this.tableLayoutPanelCriteriaOptions.Controls.Add(this.checkBoxInCellDropdown, 1, 1);
        this.tableLayoutPanelCriteriaOptions.Location = new System.Drawing.Point(177, 24);
        this.tableLayoutPanelCriteriaOptions.Name = "tableLayoutPanelCriteriaOptions";
        this.tableLayoutPanelCriteriaOptions.RowCount = 2;
        this.tableLayoutPanelCriteria.SetRowSpan(this.tableLayoutPanelCriteriaOptions, 4);
        this.tableLayoutPanelCriteriaOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelCriteriaOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelCriteriaOptions.Size = new System.Drawing.Size(130, 46);
        this.tableLayoutPanelCriteriaOptions.TabIndex = 8;
        // 
        // checkBoxIgnoreBlank
        // 
        this.checkBoxIgnoreBlank.AutoSize = true;
        this.checkBoxIgnoreBlank.Location = new System.Drawing.Point(23, 3);
        this.checkBoxIgnoreBlank.Name = "checkBoxIgnoreBlank";
        this.checkBoxIgnoreBlank.Size = new System.Drawing.Size(85, 17);
        this.checkBoxIgnoreBlank.TabIndex = 0;
        this.checkBoxIgnoreBlank.Text = "Ignore &blank";
        this.checkBoxIgnoreBlank.UseVisualStyleBackColor = true;
        this.checkBoxIgnoreBlank.CheckedChanged += new System.EventHandler(this.checkBoxShowError_CheckedChanged);
        // 
        // checkBoxInCellDropdown
        // 
        this.checkBoxInCellDropdown.AutoSize = true;
        this.checkBoxInCellDropdown.Location = new System.Drawing.Point(23, 26);
        this.checkBoxInCellDropdown.Name = "checkBoxInCellDropdown";
        this.checkBoxInCellDropdown.Size = new System.Drawing.Size(104, 17);
        this.checkBoxInCellDropdown.TabIndex = 1;
        this.checkBoxInCellDropdown.Text = "&In-cell dropdown";
        this.checkBoxInCellDropdown.UseVisualStyleBackColor = true;
        this.checkBoxInCellDropdown.CheckedChanged += new System.EventHandler(this.checkBoxShowError_CheckedChanged);
        // 
        // tabPageInputMessage
        // 
        this.tabPageInputMessage.Controls.Add(this.tableLayoutPanelInputMessage);
        this.tabPageInputMessage.Location = new System.Drawing.Point(4, 22);
        this.tabPageInputMessage.Name = "tabPageInputMessage";
        this.tabPageInputMessage.Padding = new System.Windows.Forms.Padding(3);
        this.tabPageInputMessage.Size = new System.Drawing.Size(450, 397);
        this.tabPageInputMessage.TabIndex = 1;
        this.tabPageInputMessage.Text = "Input Message";
        this.tabPageInputMessage.UseVisualStyleBackColor = true;
        // 
        // tableLayoutPanelInputMessage
        // 
        this.tableLayoutPanelInputMessage.AutoSize = true;
        this.tableLayoutPanelInputMessage.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelInputMessage.ColumnCount = 1;
        this.tableLayoutPanelInputMessage.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.tableLayoutPanelInputMessage.Controls.Add(this.checkBoxShowInputMessage, 0, 0);
        this.tableLayoutPanelInputMessage.Controls.Add(this.labelInputTitle, 0, 2);
        this.tableLayoutPanelInputMessage.Controls.Add(this.textBoxInputTitle, 0, 3);
        this.tableLayoutPanelInputMessage.Controls.Add(this.labelInputMessage, 0, 5);
        this.tableLayoutPanelInputMessage.Controls.Add(this.textBoxInputMessage, 0, 6);
        this.tableLayoutPanelInputMessage.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tableLayoutPanelInputMessage.Location = new System.Drawing.Point(3, 3);
        this.tableLayoutPanelInputMessage.Name = "tableLayoutPanelInputMessage";
        this.tableLayoutPanelInputMessage.Padding = new System.Windows.Forms.Padding(8);
        this.tableLayoutPanelInputMessage.RowCount = 7;
        this.tableLayoutPanelInputMessage.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelInputMessage.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
        this.tableLayoutPanelInputMessage.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelInputMessage.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelInputMessage.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
        this.tableLayoutPanelInputMessage.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelInputMessage.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.tableLayoutPanelInputMessage.Size = new System.Drawing.Size(444, 391);
        this.tableLayoutPanelInputMessage.TabIndex = 0;
        // 
        // checkBoxShowInputMessage
        // 
        this.checkBoxShowInputMessage.AutoSize = true;
        this.checkBoxShowInputMessage.Location = new System.Drawing.Point(11, 11);
        this.checkBoxShowInputMessage.Name = "checkBoxShowInputMessage";
        this.checkBoxShowInputMessage.Size = new System.Drawing.Size(214, 17);
        this.checkBoxShowInputMessage.TabIndex = 0;
        this.checkBoxShowInputMessage.Text = "&Show input message when cell is active";
        this.checkBoxShowInputMessage.UseVisualStyleBackColor = true;
        this.checkBoxShowInputMessage.CheckedChanged += new System.EventHandler(this.checkBoxShowError_CheckedChanged);
        // 
        // labelInputTitle
        // 
        this.labelInputTitle.AutoSize = true;
        this.labelInputTitle.Location = new System.Drawing.Point(11, 41);
        this.labelInputTitle.Name = "labelInputTitle";
        this.labelInputTitle.Size = new System.Drawing.Size(30, 13);
        this.labelInputTitle.TabIndex = 1;
        this.labelInputTitle.Text = "&Title:";
        // 
        // textBoxInputTitle
        // 
        this.textBoxInputTitle.Dock = System.Windows.Forms.DockStyle.Fill;
        this.textBoxInputTitle.Location = new System.Drawing.Point(11, 57);
        this.textBoxInputTitle.Name = "textBoxInputTitle";
        this.textBoxInputTitle.Size = new System.Drawing.Size(422, 20);
        this.textBoxInputTitle.TabIndex = 2;
        this.textBoxInputTitle.TextChanged += new System.EventHandler(this.textBoxErrorMessage_TextChanged);
        // 
        // labelInputMessage
        // 
        this.labelInputMessage.AutoSize = true;
        this.labelInputMessage.Location = new System.Drawing.Point(11, 85);
        this.labelInputMessage.Name = "labelInputMessage";
        this.labelInputMessage.Size = new System.Drawing.Size(50, 13);
        this.labelInputMessage.TabIndex = 3;
        this.labelInputMessage.Text = "&Message";
        // 
        // textBoxInputMessage
        // 
        this.textBoxInputMessage.AcceptsReturn = true;
        this.textBoxInputMessage.Dock = System.Windows.Forms.DockStyle.Fill;
        this.textBoxInputMessage.Location = new System.Drawing.Point(11, 101);
        this.textBoxInputMessage.Multiline = true;
        this.textBoxInputMessage.Name = "textBoxInputMessage";
        this.textBoxInputMessage.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
        this.textBoxInputMessage.Size = new System.Drawing.Size(422, 279);
        this.textBoxInputMessage.TabIndex = 4;
        this.textBoxInputMessage.TextChanged += new System.EventHandler(this.textBoxErrorMessage_TextChanged);
        // 
        // tabPageErrorAlert
        // 
        this.tabPageErrorAlert.Controls.Add(this.tableLayoutPanelErrorAlert);
        this.tabPageErrorAlert.Location = new System.Drawing.Point(4, 22);
        this.tabPageErrorAlert.Name = "tabPageErrorAlert";
        this.tabPageErrorAlert.Padding = new System.Windows.Forms.Padding(3);
        this.tabPageErrorAlert.Size = new System.Drawing.Size(450, 397);
        this.tabPageErrorAlert.TabIndex = 2;
        this.tabPageErrorAlert.Text = "Error Alert";
        this.tabPageErrorAlert.UseVisualStyleBackColor = true;
        // 
        // tableLayoutPanelErrorAlert
        // 
        this.tableLayoutPanelErrorAlert.AutoSize = true;
        this.tableLayoutPanelErrorAlert.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelErrorAlert.ColumnCount = 2;
        this.tableLayoutPanelErrorAlert.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelErrorAlert.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.tableLayoutPanelErrorAlert.Controls.Add(this.checkBoxShowError, 0, 0);
        this.tableLayoutPanelErrorAlert.Controls.Add(this.labelAlertStyle, 0, 2);
        this.tableLayoutPanelErrorAlert.Controls.Add(this.comboBoxAlertStyle, 1, 2);
        this.tableLayoutPanelErrorAlert.Controls.Add(this.labelErrorTitle, 0, 4);
        this.tableLayoutPanelErrorAlert.Controls.Add(this.textBoxErrorTitle, 0, 5);
        this.tableLayoutPanelErrorAlert.Controls.Add(this.labelErrorMessage, 0, 7);
        this.tableLayoutPanelErrorAlert.Controls.Add(this.textBoxErrorMessage, 0, 8);
        this.tableLayoutPanelErrorAlert.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tableLayoutPanelErrorAlert.Location = new System.Drawing.Point(3, 3);
        this.tableLayoutPanelErrorAlert.Name = "tableLayoutPanelErrorAlert";
        this.tableLayoutPanelErrorAlert.Padding = new System.Windows.Forms.Padding(8);
        this.tableLayoutPanelErrorAlert.RowCount = 9;
        this.tableLayoutPanelErrorAlert.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelErrorAlert.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
        this.tableLayoutPanelErrorAlert.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelErrorAlert.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
        this.tableLayoutPanelErrorAlert.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelErrorAlert.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelErrorAlert.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
        this.tableLayoutPanelErrorAlert.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelErrorAlert.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.tableLayoutPanelErrorAlert.Size = new System.Drawing.Size(444, 391);
        this.tableLayoutPanelErrorAlert.TabIndex = 0;
        // 
        // checkBoxShowError
        // 
        this.checkBoxShowError.AutoSize = true;
        this.tableLayoutPanelErrorAlert.SetColumnSpan(this.checkBoxShowError, 2);
        this.checkBoxShowError.Location = new System.Drawing.Point(11, 11);
        this.checkBoxShowError.Name = "checkBoxShowError";
        this.checkBoxShowError.Size = new System.Drawing.Size(198, 17);
        this.checkBoxShowError.TabIndex = 0;
        this.checkBoxShowError.Text = "&Show error alert when validation fails";
        this.checkBoxShowError.UseVisualStyleBackColor = true;
        this.checkBoxShowError.CheckedChanged += new System.EventHandler(this.checkBoxShowError_CheckedChanged);
        // 
        // labelAlertStyle
        // 
        this.labelAlertStyle.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.labelAlertStyle.AutoSize = true;
        this.labelAlertStyle.Location = new System.Drawing.Point(11, 48);
        this.labelAlertStyle.Name = "labelAlertStyle";
        this.labelAlertStyle.Size = new System.Drawing.Size(55, 13);
        this.labelAlertStyle.TabIndex = 1;
        this.labelAlertStyle.Text = "Al&ert style:";
        // 
        // comboBoxAlertStyle
        // 
        this.comboBoxAlertStyle.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.comboBoxAlertStyle.FormattingEnabled = true;
        this.comboBoxAlertStyle.Location = new System.Drawing.Point(72, 44);
        this.comboBoxAlertStyle.Name = "comboBoxAlertStyle";
        this.comboBoxAlertStyle.Size = new System.Drawing.Size(137, 21);
        this.comboBoxAlertStyle.TabIndex = 2;
        this.comboBoxAlertStyle.SelectedIndexChanged += new System.EventHandler(this.comboBoxAlertStyle_SelectedIndexChanged);
        // 
        // labelErrorTitle
        // 
        this.labelErrorTitle.AutoSize = true;
        this.tableLayoutPanelErrorAlert.SetColumnSpan(this.labelErrorTitle, 2);
        this.labelErrorTitle.Location = new System.Drawing.Point(11, 78);
        this.labelErrorTitle.Name = "labelErrorTitle";
        this.labelErrorTitle.Size = new System.Drawing.Size(30, 13);
        this.labelErrorTitle.TabIndex = 3;
        this.labelErrorTitle.Text = "&Title:";
        // 
        // textBoxErrorTitle
        // 
        this.tableLayoutPanelErrorAlert.SetColumnSpan(this.textBoxErrorTitle, 2);
        this.textBoxErrorTitle.Dock = System.Windows.Forms.DockStyle.Fill;
        this.textBoxErrorTitle.Location = new System.Drawing.Point(11, 94);
        this.textBoxErrorTitle.Name = "textBoxErrorTitle";
        this.textBoxErrorTitle.Size = new System.Drawing.Size(422, 20);
        this.textBoxErrorTitle.TabIndex = 4;
        this.textBoxErrorTitle.TextChanged += new System.EventHandler(this.textBoxErrorMessage_TextChanged);
        // 
        // labelErrorMessage
        // 
        this.labelErrorMessage.AutoSize = true;
        this.tableLayoutPanelErrorAlert.SetColumnSpan(this.labelErrorMessage, 2);
        this.labelErrorMessage.Location = new System.Drawing.Point(11, 122);
        this.labelErrorMessage.Name = "labelErrorMessage";
        this.labelErrorMessage.Size = new System.Drawing.Size(53, 13);
        this.labelErrorMessage.TabIndex = 5;
        this.labelErrorMessage.Text = "&Message:";
        // 
        // textBoxErrorMessage
        // 
        this.textBoxErrorMessage.AcceptsReturn = true;
        this.tableLayoutPanelErrorAlert.SetColumnSpan(this.textBoxErrorMessage, 2);
        this.textBoxErrorMessage.Dock = System.Windows.Forms.DockStyle.Fill;
        this.textBoxErrorMessage.Location = new System.Drawing.Point(11, 138);
        this.textBoxErrorMessage.Multiline = true;
        this.textBoxErrorMessage.Name = "textBoxErrorMessage";
        this.textBoxErrorMessage.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
        this.textBoxErrorMessage.Size = new System.Drawing.Size(422, 242);
        this.textBoxErrorMessage.TabIndex = 6;
        this.textBoxErrorMessage.TextChanged += new System.EventHandler(this.textBoxErrorMessage_TextChanged);
        // 
        // tableLayoutPanelButtons
        // 
        this.tableLayoutPanelButtons.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
        this.tableLayoutPanelButtons.AutoSize = true;
        this.tableLayoutPanelButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelButtons.ColumnCount = 2;
        this.tableLayoutPanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelButtons.Controls.Add(this.buttonApply, 0, 0);
        this.tableLayoutPanelButtons.Controls.Add(this.buttonClear, 1, 0);
        this.tableLayoutPanelButtons.Location = new System.Drawing.Point(307, 440);
        this.tableLayoutPanelButtons.Name = "tableLayoutPanelButtons";
        this.tableLayoutPanelButtons.RowCount = 1;
        this.tableLayoutPanelButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelButtons.Size = new System.Drawing.Size(162, 29);
        this.tableLayoutPanelButtons.TabIndex = 1;
        // 
        // buttonApply
        // 
        this.buttonApply.AutoSize = true;
        this.buttonApply.Location = new System.Drawing.Point(3, 3);
        this.buttonApply.MinimumSize = new System.Drawing.Size(75, 0);
        this.buttonApply.Name = "buttonApply";
        this.buttonApply.Size = new System.Drawing.Size(75, 23);
        this.buttonApply.TabIndex = 0;
        this.buttonApply.Text = "&Apply";
        this.buttonApply.UseVisualStyleBackColor = true;
        this.buttonApply.Click += new System.EventHandler(this.buttonClear_Click);
        // 
        // buttonClear
        // 
        this.buttonClear.AutoSize = true;
        this.buttonClear.Location = new System.Drawing.Point(84, 3);
        this.buttonClear.MinimumSize = new System.Drawing.Size(75, 0);
        this.buttonClear.Name = "buttonClear";
        this.buttonClear.Size = new System.Drawing.Size(75, 23);
        this.buttonClear.TabIndex = 1;
        this.buttonClear.Text = "&Clear";
        this.buttonClear.UseVisualStyleBackColor = true;
        this.buttonClear.Click += new System.EventHandler(this.buttonClear_Click);
        // 
        // PanelValidation
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.tableLayoutPanelMain);
        this.Name = "PanelValidation";
        this.Size = new System.Drawing.Size(480, 480);
        this.tableLayoutPanelMain.ResumeLayout(false);
        this.tableLayoutPanelMain.PerformLayout();
        this.tabControlMain.ResumeLayout(false);
        this.tabPageCriteria.ResumeLayout(false);
        this.tabPageCriteria.PerformLayout();
        this.tableLayoutPanelCriteria.ResumeLayout(false);
        this.tableLayoutPanelCriteria.PerformLayout();
        this.tableLayoutPanelCriteriaOptions.ResumeLayout(false);
        this.tableLayoutPanelCriteriaOptions.PerformLayout();
        this.tabPageInputMessage.ResumeLayout(false);
        this.tabPageInputMessage.PerformLayout();
        this.tableLayoutPanelInputMessage.ResumeLayout(false);
        this.tableLayoutPanelInputMessage.PerformLayout();
        this.tabPageErrorAlert.ResumeLayout(false);
        this.tabPageErrorAlert.PerformLayout();
        this.tableLayoutPanelErrorAlert.ResumeLayout(false);
        this.tableLayoutPanelErrorAlert.PerformLayout();
        this.tableLayoutPanelButtons.ResumeLayout(false);
        this.tableLayoutPanelButtons.PerformLayout();
        this.ResumeLayout(false);

    }

    #endregion

}
