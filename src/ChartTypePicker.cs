/*
 * Picker control over a ChartTypePickerLayout. Callers can change the layout's chart group, and
 * the layout's PickerSize sets the control's default size. The control exposes the selected chart
 * type and lets callers select items by chart type.
 */
using SpreadsheetGear.Charts;
using System;

internal class ChartTypePicker : PickerControl<ChartTypeItem>
{
    // Fields
    private ChartTypePickerLayout layout;

    // Methods
    internal override PickerGrid<ChartTypeItem> CreateProvider()
    {
        // Creates the layout only once. Repeated calls, including those made through DefaultSize,
        // return the same instance.
        if (this.layout == null)
        {
            this.layout = new ChartTypePickerLayout();
        }
        return this.layout;
    }

    // Properties
    internal ChartCategory GetCategory()
    {
        return this.layout.ChartGroup;
    }

    internal void SetCategory(ChartCategory A_0)
    {
        if (this.layout.ChartGroup != A_0)
        {
            this.layout.ChartGroup = A_0;
            // A new group resizes the control to the layout's PickerSize for that group and
            // repaints it. Setting the same group again does nothing.
            base.Size = this.DefaultSize;
            base.Invalidate();
        }
    }

    internal SpreadsheetGear.Charts.ChartType GetChartType()
    {
        ChartTypeItem class2 = this.GetSelectedItem();
        if (class2 == null)
        {
            // Combination is what callers get when no item is selected.
            return SpreadsheetGear.Charts.ChartType.Combination;
        }
        return class2.ChartType;
    }

    internal void SetChartType(SpreadsheetGear.Charts.ChartType A_0)
    {
        // ApplySelection receives a predicate that matches items whose ChartType equals the given
        // value.
        ChartTypePicker.ChartTypeFilter class2 = new ChartTypePicker.ChartTypeFilter();
        class2.chartType = A_0;
        this.ApplySelection(new Predicate<ChartTypeItem>(class2.Matches));
    }

    protected override System.Drawing.Size DefaultSize
    {
        get
        {
            // Ensures the layout exists, because DefaultSize can be read during base construction
            // before CreateProvider runs.
            this.CreateProvider();
            return this.layout.PickerSize;
        }
    }

    private ChartTypeItem GetSelectedItem()
    {
        return base.GetSelectedItem();
    }

    // Nested Types
    private sealed class ChartTypeFilter
    {
        // Fields
        public SpreadsheetGear.Charts.ChartType chartType;

        // Methods
        internal bool Matches(ChartTypeItem A_0)
        {
            return (A_0.ChartType == this.chartType);
        }
    }
}
