/*
 * An options panel for a chart's primary X (category) and Y (value) axes. Apply reads both axes
 * from the active chart into the checkboxes, heading labels and axis-type radio buttons. The
 * CheckedChanged handlers pass the changed control to HandleAction. OnAction maps a source control
 * to an AxisOptionsCommand or AxisTypeCommand for the same chart and runs it through
 * ExecuteCommand. The chart and the edit permission come from GetActiveValidator on every call;
 * the panel keeps no copy.
 */
using System;
using SpreadsheetGear.Charts;
using System.Windows.Forms;
using System.ComponentModel;

internal partial class PanelChartAxes : OptionsPanelBase
{

    public PanelChartAxes() : this(null)
    {
    }

    internal PanelChartAxes(WorkbookSetContext context) : base(context) => InitializeComponent();

    /// <summary>
    /// The whole panel is enabled only when CanEditChartSheet is true.
    /// </summary>
    internal override void UpdateEnabled() => Enabled = IsChartEnabled();

    internal override void Apply()
    {
        // Both calls pass hideWhenMissing as false, so a missing axis leaves its panel visible but
        // disabled.
        UpdateAxisOptions(0, AxisType.Category, tableLayoutPanelPrimaryX, lineLabelPrimaryX, checkBoxPrimaryX, checkBoxPrimaryXMajorGridlines, checkBoxPrimaryXMinorGridlines, false);
        UpdateAxisOptions(0, AxisType.Value, tableLayoutPanelPrimaryY, lineLabelPrimaryY, checkBoxPrimaryY, checkBoxPrimaryYMajorGridlines, checkBoxPrimaryYMinorGridlines, false);
        UpdateCategoryType(0, AxisType.Category, radioButtonPrimaryXTypeAuto, radioButtonPrimaryXTypeCategory, radioButtonPrimaryXTypeTime);
    }

    internal override void OnAction(object source)
    {
        // Any of the three X checkboxes sends all three current states in one command, not just
        // the one that changed.
        if (source == checkBoxPrimaryX || source == checkBoxPrimaryXMajorGridlines || source == checkBoxPrimaryXMinorGridlines)
        {
            bool checkedBoole = checkBoxPrimaryX.Checked;
            bool majorchecked = checkBoxPrimaryXMajorGridlines.Checked;
            bool minorchecked = checkBoxPrimaryXMinorGridlines.Checked;
            ChartCommand.AxisOptionsCommand axisCommand = new ChartCommand.AxisOptionsCommand(GetChart(), AxisGroup.Primary, AxisType.Category, checkedBoole, majorchecked, minorchecked);
            ExecuteCommand(axisCommand);
        }
        else if (source == checkBoxPrimaryY || source == checkBoxPrimaryYMajorGridlines || source == checkBoxPrimaryYMinorGridlines)
        {
            bool checkedBoole = checkBoxPrimaryY.Checked;
            bool majorchecked = checkBoxPrimaryYMajorGridlines.Checked;
            bool minorchecked = checkBoxPrimaryYMinorGridlines.Checked;
            ChartCommand.AxisOptionsCommand axisCommand = new ChartCommand.AxisOptionsCommand(GetChart(), AxisGroup.Primary, AxisType.Value, checkedBoole, majorchecked, minorchecked);
            ExecuteCommand(axisCommand);
        }
        else if (source == radioButtonPrimaryXTypeAuto || source == radioButtonPrimaryXTypeCategory || source == radioButtonPrimaryXTypeTime)
        {
            CategoryType categoryType;
            if (source == radioButtonPrimaryXTypeAuto)
            {
                categoryType = CategoryType.AutomaticScale;
            }
            else if (source == radioButtonPrimaryXTypeCategory)
            {
                categoryType = CategoryType.CategoryScale;
            }
            else
            {
                categoryType = CategoryType.TimeScale;
            }
            ChartCommand.AxisTypeCommand typeCommand = new ChartCommand.AxisTypeCommand(GetChart(), AxisGroup.Primary, AxisType.Category, categoryType);
            ExecuteCommand(typeCommand);
        }
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    internal override string GetTitle() => "Select axes options";
    
    [global::System.Runtime.CompilerServices.SpecialName]
    private IChart GetChart() => GetActiveValidator().ActiveChart;

    [global::System.Runtime.CompilerServices.SpecialName]
    private bool IsChartEnabled() => GetActiveValidator().CanEditChartSheet;

    [global::System.Runtime.CompilerServices.SpecialName]
    private bool HasHost() => GetActiveValidator().HasActiveChart;

    private void UpdateAxisOptions(int axisGroup, AxisType axisType, TableLayoutPanel panel, LineLabel label, CheckBox showAxis, CheckBox majorGridlines, CheckBox minorGridlines, bool hideWhenMissing)
    {
        // If the axis is null, flag is false and every checkbox is unchecked. For example, a chart
        // with no value axis shows the Y panel disabled, with nothing ticked.
        AxisAdapter axis = (AxisAdapter)ControlHelper.GetAxis(GetChart(), axisGroup, axisType);
        string title = ControlHelper.GetAxisTitle(axis, axisGroup, axisType);
        bool flag = axis != null;
        bool visible = flag && axis.IsVisible();
        bool hasMajorGridlines = flag && axis.HasMajorGridlines;
        bool hasMinorGridlines = flag && axis.HasMinorGridlines;
        if (hideWhenMissing)
        {
            panel.Visible = flag;
            panel.Enabled = IsChartEnabled();
        }
        else
        {
            // The panel is enabled only when the axis exists and the chart sheet can be edited.
            panel.Enabled = flag && IsChartEnabled();
        }
        showAxis.Checked = visible;
        majorGridlines.Checked = hasMajorGridlines;
        minorGridlines.Checked = hasMinorGridlines;
        label.Text = title;
    }

    private void UpdateCategoryType(int axisGroup, AxisType axisType, RadioButton autoButton, RadioButton categoryButton, RadioButton timeButton)
    {
        AxisAdapter axis = (AxisAdapter)ControlHelper.GetAxis(GetChart(), axisGroup, axisType);
        // When this is false, the type label and all three radio buttons are hidden and their
        // Checked states are left unchanged.
        bool flag = axis != null && SupportsCategoryType(axis);
        // Visibility is set on the X-axis fields directly, while the Checked states below use the
        // buttons passed in.
        labelPrimaryXCategoryType.Visible = flag;
        radioButtonPrimaryXTypeAuto.Visible = flag;
        radioButtonPrimaryXTypeCategory.Visible = flag;
        radioButtonPrimaryXTypeTime.Visible = flag;

        if (flag)
        {
            switch (axis.CategoryType)
            {
                case CategoryType.CategoryScale:
                    categoryButton.Checked = true;
                    break;
                case CategoryType.TimeScale:
                    timeButton.Checked = true;
                    break;
                case CategoryType.AutomaticScale:
                // Any CategoryType other than CategoryScale or TimeScale checks the Automatic
                // button.
                default:
                    autoButton.Checked = true;
                    break;
            }
        }
    }

    /// <summary>
    /// Both conditions must hold: the axis group must support a time scale, and the group from
    /// GetAxisGroup(false) must have no category binding.
    /// </summary>
    private bool SupportsCategoryType(AxisAdapter axis) => axis.GetGroupInfo().SupportsTimeScale() && axis.GetAxisGroup(false).HasNoCategoryBinding();

    private void checkBoxPrimaryXMinorGridlines_CheckedChanged(object sender, EventArgs e) => HandleAction(sender);

    /// <summary>
    /// Switching radio buttons raises CheckedChanged on the button being cleared and on the one
    /// being set, so only the newly checked button is forwarded. This yields one type command per
    /// switch.
    /// </summary>
    private void radioButtonPrimaryXTypeTime_CheckedChanged(object sender, EventArgs e)
    {
        if (((RadioButton)sender).Checked)
        {
            HandleAction(sender);
        }
    }

    protected override void Dispose(bool disposing)
    {
        // The container is disposed only on an explicit dispose and when it exists; the base class
        // is always called.
        if (disposing && icontainer_0 != null)
        {
            icontainer_0.Dispose();
        }
        base.Dispose(disposing);
    }

}
