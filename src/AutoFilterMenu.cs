using System;
using System.Collections.Generic;

using SpreadsheetGear;
using SpreadsheetGear.Advanced.Cells;
using SpreadsheetGear.Commands;
using SpreadsheetGear.Shapes;

/// <summary>
/// Holds the state of one auto-filter drop-down: the column's current criteria, the scanned cell
/// values and colors, and the menu items and value tree built from them. Attach must run before
/// Refresh, and Refresh must run before any click is handled.
/// </summary>
internal class AutoFilterMenu
{
    private IMenuBuilder menuBuilder;
    private WorkbookSetContext application;
    private IWorksheet worksheet;
    private IShape shape;
    private IAutoFilter autoFilter;
    private IRange filterRange;
    private CellKind2 valueKind;
    private AutoFilterOperator filterOperator;
    private AutoFilterOperator secondOperator;
    private ComparisonKind criteria1Operator;
    private ComparisonKind criteria2Operator;
    private ComparisonKind customOperator1;
    private ComparisonKind customOperator2;
    private DynamicFilterCriteria dynamicCriteria;
    private CellValue2.CellValueSet valueScanner;
    private ColorChoice.ColorChoiceList cellColorChoices;
    private ColorChoice.ColorChoiceList fontColorChoices;
    private Color cellColor;
    private Color fontColor;
    private Dictionary<string, string> selectedValues;
    private Dictionary<AutoFilterDateTimeGroupItem, AutoFilterDateTimeGroupItem> selectedDateGroups;
    private IWorkbook tempWorkbook;
    private IRange tempCell;
    private int topCount;
    private int dialogTopCount;
    private string criteria1Text;
    private string criteria2Text;
    private string columnCaption;
    private bool hasRows;
    private bool filterOn;
    private bool isCustomAnd;
    private IControlItem sortAscendingItem;
    private IControlItem sortDescendingItem;
    private IControlItem clearFilterItem;
    private IControlItem sortCustomItem;
    private IControlItem filterItem;
    private IControlItem filterByColorItem;
    private List<ITreeNode> valueNodes;
    private ITreeNode selectAllNode;
    private ITreeNode blanksNode;
    private int topLevelCount;
    private int monthCount;
    private int dayCount;
    private int hourCount;
    private int minuteCount;
    private int secondCount;
    private bool hasBlanks;
    private bool blanksSelected;

    internal AutoFilterMenu(AutoFilterMenu.IMenuBuilder builder)
    {
        this.menuBuilder = builder;
    }

    internal IAutoFilter AutoFilter()
    {
        return this.autoFilter;
    }

    internal ColorChoice.ColorChoiceList CellColorChoices()
    {
        return this.cellColorChoices;
    }

    internal ColorChoice.ColorChoiceList FontColorChoices()
    {
        return this.fontColorChoices;
    }

    internal Worksheet2.ArrayFormulaLoader FilterModel()
    {
        return this.AutoFilter() as Worksheet2.ArrayFormulaLoader;
    }

    internal AutoFilterOperator FilterOperator()
    {
        return this.filterOperator;
    }

    internal IRange FilterRange()
    {
        if (this.filterRange == null)
        {
            // Cached until ResetFilterRange clears it, so a caller that changes the filtered area
            // must reset it or later ranges come from the old bounds.
            this.filterRange = this.FilterModel().method_14();
        }
        return this.filterRange;
    }

    internal CellValue2.CellValueSet ValueScanner()
    {
        return this.valueScanner;
    }

    internal CellKind2 ValueKind()
    {
        return this.valueKind;
    }

    internal Color CellColor()
    {
        return this.cellColor;
    }

    internal int FilterColumn()
    {
        return this.Shape().TopLeftCell.Column;
    }

    internal CommandManager Commands()
    {
        return this.Application().GetCommandManager();
    }

    internal ComparisonKind Criteria1Operator()
    {
        return this.criteria1Operator;
    }

    internal ComparisonKind Criteria2Operator()
    {
        return this.criteria2Operator;
    }

    internal string Criteria1Text()
    {
        return this.criteria1Text;
    }

    internal string Criteria2Text()
    {
        return this.criteria2Text;
    }

    internal IRange ColumnValues()
    {
        // The returned range includes the header row, because its first row is range.Row.
        // ScanColumnValues reads the caption from that row and starts its value scan one row below
        // it.
        IRange range = this.FilterRange();
        int column = this.FilterColumn();
        int row = range.Row;
        int row2 = range.Row + range.RowCount - 1;
        return this.Worksheet().Cells[row, column, row2, column];
    }

    internal IRange SortRange()
    {
        IRange range = this.FilterRange();
        // Starts one row below the header so the header is never sorted with the data. With a
        // filter range of rows 5 to 14, rows 6 to 14 are sorted.
        int row = range.Row + 1;
        int column = range.Column;
        int row2 = range.Row + range.RowCount - 1;
        int column2 = range.Column + range.ColumnCount - 1;
        return this.Worksheet().Cells[row, column, row2, column2];
    }

    internal Dictionary<AutoFilterDateTimeGroupItem, AutoFilterDateTimeGroupItem> SelectedDateGroups()
    {
        return this.selectedDateGroups;
    }

    internal DynamicFilterCriteria DynamicCriteria()
    {
        return this.dynamicCriteria;
    }

    internal int ColumnOffset()
    {
        // A zero-based index into the filter's columns. A shape on column 7 over a range starting
        // at column 4 gives offset 3.
        return this.FilterColumn() - this.FilterRange().Column;
    }

    internal IFilter Filter()
    {
        return this.AutoFilter().Filters[this.ColumnOffset()];
    }

    internal Color FontColor()
    {
        return this.fontColor;
    }

    internal bool HasRows()
    {
        return this.hasRows;
    }

    internal string ColumnCaption()
    {
        return this.columnCaption;
    }

    internal bool ValuesTruncated()
    {
        return this.hasBlanks;
    }

    internal bool IsFilterActive()
    {
        // A filter counts as active only when a value or date selection was loaded and neither the
        // Filters item nor the Filter by Color item reports GetChecked.
        return (this.SelectedValues() != null || this.SelectedDateGroups() != null) && !this.filterItem.GetChecked() && !this.filterByColorItem.GetChecked();
    }

    internal bool IsCustomAnd()
    {
        return this.isCustomAnd;
    }

    internal void IsCustomAnd(bool value)
    {
        this.isCustomAnd = value;
    }

    internal bool FilterOn()
    {
        return this.filterOn;
    }

    internal bool IsColumnFilterOn()
    {
        return this.Filter().On;
    }

    internal AutoFilterMenu.IMenuBuilder MenuBuilder()
    {
        return this.menuBuilder;
    }

    internal AutoFilterOperator SecondOperator()
    {
        return this.secondOperator;
    }

    internal void SecondOperator(AutoFilterOperator value)
    {
        this.secondOperator = value;
    }

    internal ComparisonKind CustomOperator1()
    {
        return this.customOperator1;
    }

    internal void CustomOperator1(ComparisonKind value)
    {
        this.customOperator1 = value;
    }

    internal ComparisonKind CustomOperator2()
    {
        return this.customOperator2;
    }

    internal void CustomOperator2(ComparisonKind value)
    {
        this.customOperator2 = value;
    }

    internal int DialogTopCount()
    {
        return this.dialogTopCount;
    }

    internal void DialogTopCount(int value)
    {
        this.dialogTopCount = value;
    }

    internal IShape Shape()
    {
        return this.shape;
    }

    internal IRange TempCell()
    {
        return this.tempCell;
    }

    internal IWorkbook TempWorkbook()
    {
        return this.tempWorkbook;
    }

    internal int TopCount()
    {
        return this.topCount;
    }

    internal WorkbookSetContext Application()
    {
        return this.application;
    }

    internal Dictionary<string, string> SelectedValues()
    {
        return this.selectedValues;
    }

    internal IWorkbookSet WorkbookSet()
    {
        return this.Application().GetWorkbookSet();
    }

    internal IWorksheet Worksheet()
    {
        return this.worksheet;
    }

    internal void ResetFilterRange()
    {
        this.filterRange = null;
    }

    internal void ReleaseTemp()
    {
        this.selectedValues = null;
        this.selectedDateGroups = null;
        this.tempCell = null;
        // Closes the scratch workbook that LoadFilterState opens. Calling this twice, or before
        // Refresh, reaches Close on a null field.
        this.tempWorkbook.Close();
        this.tempWorkbook = null;
    }

    internal void Attach(IShape filterShape)
    {
        this.shape = filterShape;
        this.worksheet = filterShape.Sheet as IWorksheet;
        this.application = WorkbookSetContext.GetForWorkbookSet(this.worksheet.WorkbookSet);
        this.autoFilter = ((IWorksheet)filterShape.Sheet).AutoFilter;
        this.BuildTopMenu();
    }

    internal void Refresh()
    {
        // Order matters. BuildFilterMenus and BuildValueTree read the criteria, the value kind,
        // the color lists and the temp cell that LoadFilterState fills in.
        this.LoadFilterState();
        this.BuildFilterMenus();
        this.BuildValueTree();
    }

    internal void HandleMenuClick(object sender)
    {
        if (sender is INamedItem)
        {
            this.HandleButtonClick(sender as INamedItem);
            return;
        }
        if (sender is IControlItem)
        {
            this.HandleMenuItemClick(sender as IControlItem);
            return;
        }
        if (sender is INamedNode)
        {
            this.HandleFillPickerClick(sender as INamedNode);
            return;
        }
        // Any sender type other than these three is treated as a programming error, not ignored.
        throw new Exception("AutoFilter: Command Not Implemented!");
    }

    private void HandleButtonClick(INamedItem button)
    {
        if (button.Name == "buttonOK")
        {
            // With (Select All) checked every value passes, so the column's filter is cleared
            // instead of sending a value list that names every entry.
            if (this.selectAllNode.GetChecked())
            {
                this.ClearFilter();
                return;
            }
            object values = null;
            object dateGroups = null;
            List<string> list = this.GetCheckedValues();
            // Blanks are sent as the bare criterion "=". ParseCriteria reads it back as an equals
            // comparison with empty text, and LoadCriteria then marks blanks as selected.
            if (this.ValuesTruncated() && this.blanksNode.GetChecked())
            {
                list.Add("=");
            }
            // An empty list is sent as null rather than as an empty array.
            if (list.Count > 0)
            {
                values = list.ToArray();
            }
            List<AutoFilterDateTimeGroupItem> list2 = this.GetCheckedDateGroups();
            if (list2.Count > 0)
            {
                dateGroups = list2;
            }
            this.ApplyFilter(values, dateGroups, AutoFilterOperator.Values);
            return;
        }
        throw new Exception("Not Implemented Button: " + button.Name);
    }

    private void HandleMenuItemClick(IControlItem item)
    {
        switch (item.Name)
        {
            case "filterBottomPercentCustomMenuItem":
                this.ShowTop10Dialog(AutoFilterOperator.Bottom10Percent, 10);
                return;
            case "filterNextYearMenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.NextYear);
                return;
            case "filterBottomItems10MenuItem":
                this.ApplyBottomItems(item, 10);
                return;
            case "sortCustomMenuItem":
                this.ShowCustomSort();
                return;
            case "filterBottomItems1MenuItem":
                this.ApplyBottomItems(item, 1);
                return;
            case "filterTopPercentCustomMenuItem":
                this.ShowTop10Dialog(AutoFilterOperator.Top10Percent, 10);
                return;
            case "filterBottomItems100MenuItem":
                this.ApplyBottomItems(item, 100);
                return;
            case "filterLastMonthMenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.LastMonth);
                return;
            case "filterTopPercent1MenuItem":
                this.ApplyTopPercent(item, 1);
                return;
            case "filterTomorrowMenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.Tomorrow);
                return;
            case "filterPeriodQ4MenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.AllDatesInPeriodQuarter4);
                return;
            case "filterGreaterThanMenuItem":
                this.ShowCustomDialog(ComparisonKind.Greater);
                return;
            case "filterTopItems1MenuItem":
                this.ApplyTopItems(item, 1);
                return;
            case "filterCellColorMenuItem":
                this.ApplyColorChoice(item, (ColorChoice)item.Tag, AutoFilterOperator.CellColor);
                return;
            case "filterBottomPercent50MenuItem":
                this.ApplyBottomPercent(item, 50);
                return;
            case "filterAboveAverageMenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.AboveAverage);
                return;
            case "filterGreaterThanOrEqualMenuItem":
                this.ShowCustomDialog(ComparisonKind.GreaterOrEqual);
                return;
            case "filterLessThanOrEqualMenuItem":
                this.ShowCustomDialog(ComparisonKind.LessOrEqual);
                return;
            case "filterPeriodQ1MenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.AllDatesInPeriodQuarter1);
                return;
            case "filterTopPercent5MenuItem":
                this.ApplyTopPercent(item, 5);
                return;
            case "filterPeriodAugMenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.AllDatesInPeriodAugust);
                return;
            case "filterYesterdayMenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.Yesterday);
                return;
            case "filterNextQuarterMenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.NextQuarter);
                return;
            case "filterFontColorDefaultMenuItem":
                this.ApplyOperatorItem(item, AutoFilterOperator.AutomaticFontColor);
                return;
            case "filterEndsWithMenuItem":
                this.ShowCustomDialog(ComparisonKind.EndsWith);
                return;
            case "filterPeriodSepMenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.AllDatesInPeriodSeptember);
                return;
            case "filterPeriodDecMenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.AllDatesInPeriodDecember);
                return;
            case "filterPeriodMayMenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.AllDatesInPeriodMay);
                return;
            case "filterPeriodQ3MenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.AllDatesInPeriodQuarter3);
                return;
            case "filterBottomPercent1MenuItem":
                this.ApplyBottomPercent(item, 1);
                return;
            case "filterThisYearMenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.ThisYear);
                return;
            case "filterLastQuarterMenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.LastQuarter);
                return;
            case "filterTop10MenuItem":
                {
                    // Reopens the Top 10 dialog in the mode already in use. Any other current
                    // operator falls back to Top10Items.
                    AutoFilterOperator value = this.FilterOperator();
                    switch (value)
                    {
                        case AutoFilterOperator.Top10Items:
                        case AutoFilterOperator.Bottom10Items:
                        case AutoFilterOperator.Top10Percent:
                        case AutoFilterOperator.Bottom10Percent:
                            break;
                        default:
                            value = AutoFilterOperator.Top10Items;
                            break;
                    }
                    this.ShowTop10Dialog(value, 10);
                    return;
                }
            case "filterBottomPercent5MenuItem":
                this.ApplyBottomPercent(item, 5);
                return;
            case "filterPeriodOctMenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.AllDatesInPeriodOctober);
                return;
            case "filterThisQuarterMenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.ThisQuarter);
                return;
            case "filterLessThanMenuItem":
                this.ShowCustomDialog(ComparisonKind.Less);
                return;
            case "filterPeriodMarMenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.AllDatesInPeriodMarch);
                return;
            case "filterTodayMenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.Today);
                return;
            case "filterBeginsWithMenuItem":
                this.ShowCustomDialog(ComparisonKind.BeginsWith);
                return;
            case "filterTopItems100MenuItem":
                this.ApplyTopItems(item, 100);
                return;
            case "filterThisWeekMenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.ThisWeek);
                return;
            case "filterContainsMenuItem":
                this.ShowCustomDialog(ComparisonKind.Contains);
                return;
            case "filterDateMenuItem":
                this.ShowDateDialog();
                return;
            case "filterLastWeekMenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.LastWeek);
                return;
            case "filterTopItemsCustomMenuItem":
                this.ShowTop10Dialog(AutoFilterOperator.Top10Items, 10);
                return;
            case "filterPeriodFebMenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.AllDatesInPeriodFebruary);
                return;
            case "filterPeriodAprMenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.AllDatesInPeriodApril);
                return;
            case "sortDescendingMenuItem":
                this.Sort(SortOrder.Descending);
                return;
            case "filterThisMonthMenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.ThisMonth);
                return;
            case "filterPeriodJulMenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.AllDatesInPeriodJuly);
                return;
            case "filterTopItems10MenuItem":
                this.ApplyTopItems(item, 10);
                return;
            case "filterEqualMenuItem":
                this.ShowCustomDialog(ComparisonKind.Equal);
                return;
            case "filterTopPercent50MenuItem":
                this.ApplyTopPercent(item, 50);
                return;
            case "filterBottomPercent10MenuItem":
                this.ApplyBottomPercent(item, 10);
                return;
            case "filterNextWeekMenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.NextWeek);
                return;
            case "sortAscendingMenuItem":
                this.Sort(SortOrder.Ascending);
                return;
            case "filterPeriodJanMenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.AllDatesInPeriodJanuary);
                return;
            case "filterBetweenMenuItem":
                this.ShowCustomDialog(ComparisonKind.GreaterOrEqual, ComparisonKind.LessOrEqual);
                return;
            case "filterBelowAverageMenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.BelowAverage);
                return;
            case "filterBottomItemsCustomMenuItem":
                this.ShowTop10Dialog(AutoFilterOperator.Bottom10Items, 10);
                return;
            case "filterPeriodJunMenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.AllDatesInPeriodJune);
                return;
            case "filterNotEqualMenuItem":
                this.ShowCustomDialog(ComparisonKind.NotEqual);
                return;
            case "filterPeriodNovMenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.AllDatesInPeriodNovember);
                return;
            case "filterYearToDateMenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.YearToDate);
                return;
            case "filterBottomItems5MenuItem":
                this.ApplyBottomItems(item, 5);
                return;
            case "filterNextMonthMenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.NextMonth);
                return;
            case "filterCustomMenuItem":
                // Custom Filter opens with an equals first operator, the None second operator
                // and customAnd set to true.
                this.ShowCustomDialog(ComparisonKind.Equal, ComparisonKind.None, true);
                return;
            case "filterNotContainsMenuItem":
                this.ShowCustomDialog(ComparisonKind.NotContains);
                return;
            case "clearFilterMenuItem":
                this.ClearFilter();
                return;
            case "filterTopItems5MenuItem":
                this.ApplyTopItems(item, 5);
                return;
            case "filterTopPercent10MenuItem":
                this.ApplyTopPercent(item, 10);
                return;
            case "filterCellColorDefaultMenuItem":
                this.ApplyOperatorItem(item, AutoFilterOperator.NoFill);
                return;
            case "filterPeriodQ2MenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.AllDatesInPeriodQuarter2);
                return;
            case "filterFontColorMenuItem":
                this.ApplyColorChoice(item, (ColorChoice)item.Tag, AutoFilterOperator.FontColor);
                return;
            case "filterLastYearMenuItem":
                this.ApplyDynamicFilter(item, DynamicFilterCriteria.LastYear);
                return;
        }
        throw new Exception("Not Implemented Menu: " + item.Name);
    }

    private void HandleFillPickerClick(INamedNode picker)
    {
        switch (picker.Name)
        {
            case "fillPickerCellColor":
                this.ApplyColor(picker.GetCurrent(), AutoFilterOperator.CellColor);
                return;
            case "fillPickerFontColor":
                this.ApplyColor(picker.GetCurrent(), AutoFilterOperator.FontColor);
                return;
        }
        throw new Exception("Not Implemented FillPicker: " + picker.Name);
    }

    private void AddSelectedValue(string value)
    {
        if (!this.selectedValues.ContainsKey(value))
        {
            this.selectedValues.Add(value, value);
        }
    }

    private bool IsValueSelected(string value)
    {
        return this.SelectedValues() != null && this.SelectedValues().ContainsKey(value);
    }

    private bool IsDateGroupSelected(AutoFilterDateTimeGroupItem item)
    {
        return this.SelectedDateGroups() != null && this.SelectedDateGroups().ContainsKey(item);
    }

    private void BuildTopMenu()
    {
        this.sortAscendingItem = this.CreateItem("sortAscendingMenuItem", "&Sort Ascending");
        this.sortDescendingItem = this.CreateItem("sortDescendingMenuItem", "S&ort Descending");
        this.sortCustomItem = this.CreateItem("sortCustomMenuItem", "Custo&m Sort...");
        this.filterItem = this.CreateMenuItem(Choice.Yes, Scope.NoneScope, "filterMenuItem", "&Filters");
        this.filterByColorItem = this.CreateMenuItem(Choice.Yes, Scope.NoneScope, "filterByColorMenuItem", "F&ilter by Color");
        this.clearFilterItem = this.CreateItem("clearFilterMenuItem", "&Clear Filter");
        this.MenuBuilder().SetMenuItems(new IControlItem[]
        {
            this.sortAscendingItem,
            this.sortDescendingItem,
            this.sortCustomItem,
            this.CreateSeparator(),
            this.filterItem,
            this.filterByColorItem,
            this.clearFilterItem
        });
    }

    private void BuildFilterMenus()
    {
        bool hasCriteria1 = this.Criteria1Text() != null;
        bool hasCriteria2 = this.Criteria2Text() != null;
        // Worked out before the filterItem check so the flags describe the loaded criteria whether
        // or not the menu exists.
        bool hasCriteria = hasCriteria1 | hasCriteria2;
        // Nothing is built if BuildTopMenu has not run.
        if (this.filterItem == null)
        {
            return;
        }
        // A single-criterion custom filter flags one specific comparison item. A two-criterion And
        // flags Between only for the >= then <= pair.
        bool singleCriteria = hasCriteria1 && !hasCriteria2;
        bool bothCriteria = hasCriteria1 & hasCriteria2;
        string text;
        IControlItem equalItem = this.CreateItem("filterEqualMenuItem", "&Equals...");
        IControlItem notEqualItem = this.CreateItem("filterNotEqualMenuItem", "Does &Not Equal...");
        IControlItem customItem = this.CreateItem("filterCustomMenuItem", "Custom &Filter...");
        IControlItem[] items;

        switch (this.ValueKind())
        {
            case CellKind2.Number:
                {
                    text = "Number";
                    IControlItem greaterThanItem = this.CreateItem("filterGreaterThanMenuItem", "&Greater Than...");
                    IControlItem greaterOrEqualItem = this.CreateItem("filterGreaterThanOrEqualMenuItem", "Greater Than &Or Equal...");
                    IControlItem lessThanItem = this.CreateItem("filterLessThanMenuItem", "&Less Than...");
                    IControlItem lessOrEqualItem = this.CreateItem("filterLessThanOrEqualMenuItem", "Less Than Or E&qual...");
                    IControlItem betweenItem = this.CreateItem("filterBetweenMenuItem", "Bet&ween...");
                    IControlItem topItemsItem = this.CreateMenuItem(Choice.Yes, Scope.NoneScope, "filterTopItemsMenuItem", "&Top Items");
                    IControlItem topItems1 = this.CreateItem("filterTopItems1MenuItem", "&1");
                    IControlItem topItems5 = this.CreateItem("filterTopItems5MenuItem", "&5");
                    IControlItem topItems10 = this.CreateItem("filterTopItems10MenuItem", "&10");
                    IControlItem topItems100 = this.CreateItem("filterTopItems100MenuItem", "&100");
                    IControlItem topItemsCustom = this.CreateItem("filterTopItemsCustomMenuItem", "&Custom...");
                    IControlItem topPercentItem = this.CreateMenuItem(Choice.Yes, Scope.NoneScope, "filterTopPercentMenuItem", "Top &Percent");
                    IControlItem topPercent1 = this.CreateItem("filterTopPercent1MenuItem", "&1");
                    IControlItem topPercent5 = this.CreateItem("filterTopPercent5MenuItem", "&5");
                    IControlItem topPercent10 = this.CreateItem("filterTopPercent10MenuItem", "&10");
                    IControlItem topPercent50 = this.CreateItem("filterTopPercent50MenuItem", "&50");
                    IControlItem topPercentCustom = this.CreateItem("filterTopPercentCustomMenuItem", "&Custom...");
                    IControlItem aboveAverageItem = this.CreateItem("filterAboveAverageMenuItem", "&Above Average");
                    IControlItem bottomItemsItem = this.CreateMenuItem(Choice.Yes, Scope.NoneScope, "filterBottomItemsMenuItem", "Bottom &Items");
                    IControlItem bottomItems1 = this.CreateItem("filterBottomItems1MenuItem", "&1");
                    IControlItem bottomItems5 = this.CreateItem("filterBottomItems5MenuItem", "&5");
                    IControlItem bottomItems10 = this.CreateItem("filterBottomItems10MenuItem", "&10");
                    IControlItem bottomItems100 = this.CreateItem("filterBottomItems100MenuItem", "&100");
                    IControlItem bottomItemsCustom = this.CreateItem("filterBottomItemsCustomMenuItem", "&Custom...");
                    IControlItem bottomPercentItem = this.CreateMenuItem(Choice.Yes, Scope.NoneScope, "filterBottomPercentMenuItem", "Botto&m Percent");
                    IControlItem bottomPercent1 = this.CreateItem("filterBottomPercent1MenuItem", "&1");
                    IControlItem bottomPercent5 = this.CreateItem("filterBottomPercent5MenuItem", "&5");
                    IControlItem bottomPercent10 = this.CreateItem("filterBottomPercent10MenuItem", "&10");
                    IControlItem bottomPercent50 = this.CreateItem("filterBottomPercent50MenuItem", "&50");
                    IControlItem bottomPercentCustom = this.CreateItem("filterBottomPercentCustomMenuItem", "&Custom...");
                    IControlItem belowAverageItem = this.CreateItem("filterBelowAverageMenuItem", "Bel&ow Average");
                    // At most one item is flagged, and it shows the filter already in effect. A
                    // count that has no preset item flags Custom... instead.
                    switch (this.FilterOperator())
                    {
                        case AutoFilterOperator.Top10Percent:
                            switch (this.TopCount())
                            {
                                case 1:
                                    topPercent1.SetChecked(true);
                                    break;
                                case 5:
                                    topPercent5.SetChecked(true);
                                    break;
                                case 10:
                                    topPercent10.SetChecked(true);
                                    break;
                                case 50:
                                    topPercent50.SetChecked(true);
                                    break;
                                default:
                                    topPercentCustom.SetChecked(true);
                                    break;
                            }
                            break;
                        case AutoFilterOperator.Top10Items:
                            switch (this.TopCount())
                            {
                                case 1:
                                    topItems1.SetChecked(true);
                                    break;
                                case 5:
                                    topItems5.SetChecked(true);
                                    break;
                                case 10:
                                    topItems10.SetChecked(true);
                                    break;
                                case 100:
                                    topItems100.SetChecked(true);
                                    break;
                                default:
                                    topItemsCustom.SetChecked(true);
                                    break;
                            }
                            break;
                        case AutoFilterOperator.Custom:
                            if (singleCriteria)
                            {
                                switch (this.Criteria1Operator())
                                {
                                    case ComparisonKind.Equal:
                                        equalItem.SetChecked(true);
                                        break;
                                    case ComparisonKind.Greater:
                                        greaterThanItem.SetChecked(true);
                                        break;
                                    case ComparisonKind.GreaterOrEqual:
                                        greaterOrEqualItem.SetChecked(true);
                                        break;
                                    case ComparisonKind.Less:
                                        lessThanItem.SetChecked(true);
                                        break;
                                    case ComparisonKind.LessOrEqual:
                                        lessOrEqualItem.SetChecked(true);
                                        break;
                                    case ComparisonKind.NotEqual:
                                        notEqualItem.SetChecked(true);
                                        break;
                                }
                            }
                            break;
                        case AutoFilterOperator.And:
                            if (bothCriteria && this.Criteria1Operator() == ComparisonKind.GreaterOrEqual && this.Criteria2Operator() == ComparisonKind.LessOrEqual)
                            {
                                betweenItem.SetChecked(true);
                            }
                            break;
                        case AutoFilterOperator.Bottom10Items:
                            switch (this.TopCount())
                            {
                                case 1:
                                    bottomItems1.SetChecked(true);
                                    break;
                                case 5:
                                    bottomItems5.SetChecked(true);
                                    break;
                                case 10:
                                    bottomItems10.SetChecked(true);
                                    break;
                                case 100:
                                    bottomItems100.SetChecked(true);
                                    break;
                                default:
                                    bottomItemsCustom.SetChecked(true);
                                    break;
                            }
                            break;
                        case AutoFilterOperator.Bottom10Percent:
                            switch (this.TopCount())
                            {
                                case 1:
                                    bottomPercent1.SetChecked(true);
                                    break;
                                case 5:
                                    bottomPercent5.SetChecked(true);
                                    break;
                                case 10:
                                    bottomPercent10.SetChecked(true);
                                    break;
                                case 50:
                                    bottomPercent50.SetChecked(true);
                                    break;
                                default:
                                    bottomPercentCustom.SetChecked(true);
                                    break;
                            }
                            break;
                        case AutoFilterOperator.Dynamic:
                            switch (this.DynamicCriteria())
                            {
                                case DynamicFilterCriteria.BelowAverage:
                                    belowAverageItem.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.AboveAverage:
                                    aboveAverageItem.SetChecked(true);
                                    break;
                            }
                            break;
                    }
                    IControlItem[] topItemsList = new IControlItem[]
                    {
                        topItems1,
                        topItems5,
                        topItems10,
                        topItems100,
                        this.CreateSeparator(),
                        topItemsCustom
                    };
                    IControlItem[] topPercentList = new IControlItem[]
                    {
                        topPercent1,
                        topPercent5,
                        topPercent10,
                        topPercent50,
                        this.CreateSeparator(),
                        topPercentCustom
                    };
                    IControlItem[] bottomItemsList = new IControlItem[]
                    {
                        bottomItems1,
                        bottomItems5,
                        bottomItems10,
                        bottomItems100,
                        this.CreateSeparator(),
                        bottomItemsCustom
                    };
                    IControlItem[] bottomPercentList = new IControlItem[]
                    {
                        bottomPercent1,
                        bottomPercent5,
                        bottomPercent10,
                        bottomPercent50,
                        this.CreateSeparator(),
                        bottomPercentCustom
                    };
                    this.SetSubItems(topItemsItem, topItemsList);
                    this.SetSubItems(topPercentItem, topPercentList);
                    this.SetSubItems(bottomItemsItem, bottomItemsList);
                    this.SetSubItems(bottomPercentItem, bottomPercentList);
                    items = new IControlItem[]
                    {
                        equalItem,
                        notEqualItem,
                        this.CreateSeparator(),
                        greaterThanItem,
                        greaterOrEqualItem,
                        lessThanItem,
                        lessOrEqualItem,
                        betweenItem,
                        this.CreateSeparator(),
                        topItemsItem,
                        topPercentItem,
                        aboveAverageItem,
                        this.CreateSeparator(),
                        bottomItemsItem,
                        bottomPercentItem,
                        belowAverageItem,
                        this.CreateSeparator(),
                        customItem
                    };
                    break;
                }
            case CellKind2.Date:
                {
                    text = "Date";
                    IControlItem greaterThanItem = this.CreateItem("filterGreaterThanMenuItem", "&Greater Than...");
                    IControlItem lessThanItem = this.CreateItem("filterLessThanMenuItem", "Less Th&an...");
                    IControlItem betweenItem = this.CreateItem("filterBetweenMenuItem", "Bet&ween...");
                    IControlItem periodItem = this.CreateMenuItem(Choice.Yes, Scope.NoneScope, "filterPeriodMenuItem", "Dates in &Period");
                    IControlItem januaryItem = this.CreateItem("filterPeriodJanMenuItem", "&January");
                    IControlItem februaryItem = this.CreateItem("filterPeriodFebMenuItem", "&February");
                    IControlItem marchItem = this.CreateItem("filterPeriodMarMenuItem", "&March");
                    IControlItem aprilItem = this.CreateItem("filterPeriodAprMenuItem", "&April");
                    IControlItem mayItem = this.CreateItem("filterPeriodMayMenuItem", "Ma&y");
                    IControlItem juneItem = this.CreateItem("filterPeriodJunMenuItem", "J&une");
                    IControlItem julyItem = this.CreateItem("filterPeriodJulMenuItem", "Ju&ly");
                    IControlItem augustItem = this.CreateItem("filterPeriodAugMenuItem", "Augus&t");
                    IControlItem septemberItem = this.CreateItem("filterPeriodSepMenuItem", "&September");
                    IControlItem octoberItem = this.CreateItem("filterPeriodOctMenuItem", "&October");
                    IControlItem novemberItem = this.CreateItem("filterPeriodNovMenuItem", "&November");
                    IControlItem decemberItem = this.CreateItem("filterPeriodDecMenuItem", "&December");
                    IControlItem quarter1Item = this.CreateItem("filterPeriodQ1MenuItem", "Quarter &1");
                    IControlItem quarter2Item = this.CreateItem("filterPeriodQ2MenuItem", "Quarter &2");
                    IControlItem quarter3Item = this.CreateItem("filterPeriodQ3MenuItem", "Quarter &3");
                    IControlItem quarter4Item = this.CreateItem("filterPeriodQ4MenuItem", "Quarter &4");
                    IControlItem tomorrowItem = this.CreateItem("filterTomorrowMenuItem", "&Tomorrow");
                    IControlItem todayItem = this.CreateItem("filterTodayMenuItem", "T&oday");
                    IControlItem yesterdayItem = this.CreateItem("filterYesterdayMenuItem", "Yester&day");
                    IControlItem nextWeekItem = this.CreateItem("filterNextWeekMenuItem", "Next Wee&k");
                    IControlItem thisWeekItem = this.CreateItem("filterThisWeekMenuItem", "T&his Week");
                    IControlItem lastWeekItem = this.CreateItem("filterLastWeekMenuItem", "&Last Week");
                    IControlItem nextMonthItem = this.CreateItem("filterNextMonthMenuItem", "Next &Month");
                    IControlItem thisMonthItem = this.CreateItem("filterThisMonthMenuItem", "Thi&s Month");
                    IControlItem lastMonthItem = this.CreateItem("filterLastMonthMenuItem", "Last Mo&nth");
                    IControlItem nextQuarterItem = this.CreateItem("filterNextQuarterMenuItem", "Next &Quarter");
                    IControlItem thisQuarterItem = this.CreateItem("filterThisQuarterMenuItem", "This Q&uarter");
                    IControlItem lastQuarterItem = this.CreateItem("filterLastQuarterMenuItem", "Last Qua&rter");
                    IControlItem nextYearItem = this.CreateItem("filterNextYearMenuItem", "Ne&xt Year");
                    IControlItem thisYearItem = this.CreateItem("filterThisYearMenuItem", "Th&is Year");
                    IControlItem lastYearItem = this.CreateItem("filterLastYearMenuItem", "Last &Year");
                    IControlItem yearToDateItem = this.CreateItem("filterYearToDateMenuItem", "Year to D&ate");
                    switch (this.FilterOperator())
                    {
                        case AutoFilterOperator.Dynamic:
                            switch (this.DynamicCriteria())
                            {
                                case DynamicFilterCriteria.Today:
                                    todayItem.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.Yesterday:
                                    yesterdayItem.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.Tomorrow:
                                    tomorrowItem.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.ThisWeek:
                                    thisWeekItem.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.LastWeek:
                                    lastWeekItem.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.NextWeek:
                                    nextWeekItem.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.ThisMonth:
                                    thisMonthItem.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.LastMonth:
                                    lastMonthItem.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.NextMonth:
                                    nextMonthItem.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.ThisQuarter:
                                    thisQuarterItem.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.LastQuarter:
                                    lastQuarterItem.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.NextQuarter:
                                    nextQuarterItem.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.ThisYear:
                                    thisYearItem.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.LastYear:
                                    lastYearItem.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.NextYear:
                                    nextYearItem.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.YearToDate:
                                    yearToDateItem.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.AllDatesInPeriodQuarter1:
                                    quarter1Item.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.AllDatesInPeriodQuarter2:
                                    quarter2Item.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.AllDatesInPeriodQuarter3:
                                    quarter3Item.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.AllDatesInPeriodQuarter4:
                                    quarter4Item.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.AllDatesInPeriodJanuary:
                                    januaryItem.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.AllDatesInPeriodFebruary:
                                    februaryItem.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.AllDatesInPeriodMarch:
                                    marchItem.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.AllDatesInPeriodApril:
                                    aprilItem.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.AllDatesInPeriodMay:
                                    mayItem.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.AllDatesInPeriodJune:
                                    juneItem.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.AllDatesInPeriodJuly:
                                    julyItem.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.AllDatesInPeriodAugust:
                                    augustItem.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.AllDatesInPeriodSeptember:
                                    septemberItem.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.AllDatesInPeriodOctober:
                                    octoberItem.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.AllDatesInPeriodNovember:
                                    novemberItem.SetChecked(true);
                                    break;
                                case DynamicFilterCriteria.AllDatesInPeriodDecember:
                                    decemberItem.SetChecked(true);
                                    break;
                            }
                            break;
                        case AutoFilterOperator.And:
                            if (bothCriteria && this.Criteria1Operator() == ComparisonKind.GreaterOrEqual && this.Criteria2Operator() == ComparisonKind.LessOrEqual)
                            {
                                betweenItem.SetChecked(true);
                            }
                            break;
                        case AutoFilterOperator.Custom:
                            if (singleCriteria)
                            {
                                switch (this.Criteria1Operator())
                                {
                                    case ComparisonKind.Equal:
                                        equalItem.SetChecked(true);
                                        break;
                                    case ComparisonKind.Greater:
                                        greaterThanItem.SetChecked(true);
                                        break;
                                    case ComparisonKind.Less:
                                        lessThanItem.SetChecked(true);
                                        break;
                                }
                            }
                            break;
                    }
                    IControlItem[] periodList = new IControlItem[]
                    {
                        januaryItem,
                        februaryItem,
                        marchItem,
                        aprilItem,
                        mayItem,
                        juneItem,
                        julyItem,
                        augustItem,
                        septemberItem,
                        octoberItem,
                        novemberItem,
                        decemberItem,
                        this.CreateSeparator(),
                        quarter1Item,
                        quarter2Item,
                        quarter3Item,
                        quarter4Item
                    };
                    this.SetSubItems(periodItem, periodList);
                    items = new IControlItem[]
                    {
                        equalItem,
                        this.CreateSeparator(),
                        greaterThanItem,
                        lessThanItem,
                        betweenItem,
                        this.CreateSeparator(),
                        periodItem,
                        this.CreateSeparator(),
                        tomorrowItem,
                        todayItem,
                        yesterdayItem,
                        this.CreateSeparator(),
                        nextWeekItem,
                        thisWeekItem,
                        lastWeekItem,
                        this.CreateSeparator(),
                        nextMonthItem,
                        thisMonthItem,
                        lastMonthItem,
                        this.CreateSeparator(),
                        nextQuarterItem,
                        thisQuarterItem,
                        lastQuarterItem,
                        this.CreateSeparator(),
                        nextYearItem,
                        thisYearItem,
                        lastYearItem,
                        yearToDateItem,
                        this.CreateSeparator(),
                        customItem
                    };
                    break;
                }
            default:
                {
                    text = "Text";
                    IControlItem beginsWithItem = this.CreateItem("filterBeginsWithMenuItem", "Begins W&ith...");
                    IControlItem endsWithItem = this.CreateItem("filterEndsWithMenuItem", "Ends Wi&th...");
                    IControlItem containsItem = this.CreateItem("filterContainsMenuItem", "Cont&ains...");
                    IControlItem notContainsItem = this.CreateItem("filterNotContainsMenuItem", "&Does Not Contain...");
                    // Text columns flag an item only for a single custom criterion. And, Or and
                    // the other operators leave every item unflagged here.
                    if (this.FilterOperator() == AutoFilterOperator.Custom && singleCriteria)
                    {
                        switch (this.Criteria1Operator())
                        {
                            case ComparisonKind.NotEqual:
                                notEqualItem.SetChecked(true);
                                break;
                            case ComparisonKind.NotContains:
                                notContainsItem.SetChecked(true);
                                break;
                            case ComparisonKind.BeginsWith:
                                beginsWithItem.SetChecked(true);
                                break;
                            case ComparisonKind.Contains:
                                containsItem.SetChecked(true);
                                break;
                            case ComparisonKind.EndsWith:
                                endsWithItem.SetChecked(true);
                                break;
                            case ComparisonKind.Equal:
                                equalItem.SetChecked(true);
                                break;
                        }
                    }
                    items = new IControlItem[]
                    {
                        equalItem,
                        notEqualItem,
                        this.CreateSeparator(),
                        beginsWithItem,
                        endsWithItem,
                        containsItem,
                        notContainsItem,
                        this.CreateSeparator(),
                        customItem
                    };
                    break;
                }
        }
        // The submenu is titled after the dominant value kind and the column caption, for example
        // "Number &Filters - Amount".
        text += " &Filters - " + this.ColumnCaption();
        this.filterItem.Text = text;
        // When criteria exist but no specific item matched, such as an Or of two comparisons,
        // Custom Filter is flagged so the menu still shows that a filter is in effect.
        if (hasCriteria && !CommonHelpers.AnyItemFlagged(items))
        {
            customItem.SetChecked(true);
        }
        this.SetSubItems(this.filterItem, items);
        List<IControlItem> list = new List<IControlItem>(16);
        this.AddColorItems(list, AutoFilterOperator.CellColor);
        this.AddColorItems(list, AutoFilterOperator.FontColor);
        bool hasColorItems = list.Count > 0;
        // Filter by Color is set from whether any color group was added, and it gets a submenu
        // only in that case.
        this.filterByColorItem.SetEnabled(hasColorItems);
        if (hasColorItems)
        {
            IControlItem[] colorItems = list.ToArray();
            this.SetSubItems(this.filterByColorItem, colorItems);
        }
        this.sortCustomItem.SetEnabled(this.HasRows());
        this.clearFilterItem.SetEnabled(this.FilterOn());
        string text2;
        string text3;
        // Dates and numbers use a numeric wording for sorting, and every other kind uses
        // alphabetical wording.
        switch (this.ValueKind())
        {
            case CellKind2.Date:
            case CellKind2.Number:
                text2 = "Least to Greatest";
                text3 = "Greatest to Least";
                break;
            default:
                text2 = "A to Z";
                text3 = "Z to A";
                break;
        }
        this.sortAscendingItem.SetEnabled(this.HasRows());
        this.sortDescendingItem.SetEnabled(this.HasRows());
        this.sortAscendingItem.Text = "&Sort " + text2;
        this.sortDescendingItem.Text = "S&ort " + text3;
    }

    /// <summary>
    /// Appends a label, swatch items, an optional More Colors picker and an optional default item
    /// for one color type. Nothing is added when the choice list's HasChoices returns false.
    /// </summary>
    private void AddColorItems(List<IControlItem> items, AutoFilterOperator colorOperator)
    {
        bool isCurrent = this.FilterOperator() == colorOperator;
        ColorChoice.ColorChoiceList choices;
        Color color;
        string label;
        string itemName;
        string defaultItemName;
        string defaultItemText;
        string pickerName;
        bool defaultSelected;
        switch (colorOperator)
        {
            case AutoFilterOperator.FontColor:
                choices = this.FontColorChoices();
                color = this.FontColor();
                label = "Font Colors";
                itemName = "filterFontColorMenuItem";
                defaultItemName = "filterFontColorDefaultMenuItem";
                defaultItemText = "&Automatic";
                pickerName = "fillPickerFontColor";
                // The Automatic or No Color item is flagged from its own operator, which differs
                // from the color operator that flags the swatches.
                defaultSelected = (this.FilterOperator() == AutoFilterOperator.AutomaticFontColor);
                break;
            default:
                choices = this.CellColorChoices();
                color = this.CellColor();
                label = "Cell Colors";
                itemName = "filterCellColorMenuItem";
                defaultItemName = "filterCellColorDefaultMenuItem";
                defaultItemText = "&No Color";
                pickerName = "fillPickerCellColor";
                defaultSelected = (this.FilterOperator() == AutoFilterOperator.NoFill);
                break;
        }
        if (!choices.HasChoices())
        {
            return;
        }
        bool found = false;
        bool hasDefault = choices.HasDefault();
        IControlItem moreItem = this.CreateMenuItem(Choice.Yes, Scope.NoneScope, "filterColorMoreMenuItem", "&More Colors");
        int count = choices.Count();
        int maxItems;
        INamedNode picker;
        this.MenuBuilder().GetColorPicker(moreItem, count, out maxItems, out picker);
        // Only as many swatches as the builder allows appear inline. The picker that the builder
        // returns receives every choice, including those not shown inline.
        int shown = Math.Min(count, maxItems);
        IControlItem labelItem = this.CreateMenuItem(Choice.Cancel, Scope.NoneScope, "filterColorLabelMenuItem", label);
        items.Add(labelItem);
        for (int i = 0; i < shown; i++)
        {
            ColorChoice choice = choices.GetChoice(i);
            IControlItem colorItem = this.CreateMenuItem(Choice.No, Scope.Workbook, itemName, "");
            colorItem.Tag = choice;
            items.Add(colorItem);
            // Colors are compared by ARGB value. Only the first matching swatch is flagged, so
            // duplicate choices never flag two items.
            if (isCurrent && !found && choice.GetFill().get_Color().ToArgb() == color.ToArgb())
            {
                colorItem.SetChecked(true);
                found = true;
            }
        }
        if (picker != null)
        {
            items.Add(moreItem);
            List<PatternFill> fills = new List<PatternFill>(count);
            for (int j = 0; j < count; j++)
            {
                PatternFill fill = choices.GetChoice(j).GetFill();
                fills.Add(fill);
            }
            picker.Name = pickerName;
            picker.SetItems(fills);
            if (isCurrent)
            {
                PatternFill current = new PatternFill(color);
                picker.SetCurrent(current);
                // The filter's color is not among the inline swatches, so More Colors is flagged
                // so that the active filter remains visible.
                if (!found)
                {
                    moreItem.SetChecked(true);
                }
            }
        }
        if (hasDefault)
        {
            IControlItem defaultItem = this.CreateItem(defaultItemName, defaultItemText);
            items.Add(defaultItem);
            if (defaultSelected)
            {
                defaultItem.SetChecked(true);
            }
        }
    }

    private void SetSubItems(IControlItem parent, IControlItem[] children)
    {
        if (parent != null)
        {
            parent.SetItems(children);
        }
    }

    private IControlItem CreateItem(string name, string text)
    {
        return this.CreateMenuItem(Choice.Yes, Scope.Workbook, name, text);
    }

    private IControlItem CreateMenuItem(Choice choice, Scope scope, string name, string text)
    {
        return this.MenuBuilder().CreateMenuItem(choice, scope, name, text);
    }

    private IControlItem CreateSeparator()
    {
        return this.MenuBuilder().CreateSeparator();
    }

    private void BuildValueTree()
    {
        // When the column has no filter, every node starts checked. Otherwise each node's check
        // comes from the loaded selection.
        bool flag = !this.FilterOn();
        this.selectAllNode = this.CreateValueNode("SelectAll", "(Select All)", flag);
        // A builder may return no node, in which case no value tree is shown.
        if (this.selectAllNode == null)
        {
            return;
        }
        this.secondCount = 0;
        this.minuteCount = 0;
        this.hourCount = 0;
        this.dayCount = 0;
        this.monthCount = 0;
        this.topLevelCount = 0;
        int num2 = this.ValueScanner().Count();
        bool flag2 = this.ValueScanner().HasDateTimes();
        this.valueNodes = new List<ITreeNode>(num2);
        for (int i = 0; i < num2; i++)
        {
            CellValue2 value = this.ValueScanner()[i];
            // Date values become a Year, Month and Day chain. Hour, Minute and Second levels are
            // added only when the set holds date-times, so every date in one tree has the same
            // depth.
            if (value.Kind() == CellKind2.Date)
            {
                DateTime dateTime = value.Timestamp();
                string year;
                string month;
                string day;
                value.ExtractDateFields(this.TempCell(), out year, out month, out day);
                ITreeNode yearNode = this.GetOrAddDateNode(this.selectAllNode, year, dateTime, AutoFilterDateTimeGrouping.Year, flag);
                ITreeNode monthNode = this.GetOrAddDateNode(yearNode, month, dateTime, AutoFilterDateTimeGrouping.Month, flag);
                ITreeNode dayNode = this.GetOrAddDateNode(monthNode, day, dateTime, AutoFilterDateTimeGrouping.Day, flag);
                if (flag2)
                {
                    string hour;
                    string minute;
                    string second;
                    value.ExtractTimeFields(this.TempCell(), out hour, out minute, out second);
                    ITreeNode hourNode = this.GetOrAddDateNode(dayNode, hour, dateTime, AutoFilterDateTimeGrouping.Hour, flag);
                    ITreeNode minuteNode = this.GetOrAddDateNode(hourNode, minute, dateTime, AutoFilterDateTimeGrouping.Minute, flag);
                    this.GetOrAddDateNode(minuteNode, second, dateTime, AutoFilterDateTimeGrouping.Second, flag);
                }
            }
            else
            {
                string text = value.Text();
                // Text and number values are flat children of (Select All). The node tag is the
                // raw text that GetCheckedValues sends back.
                bool flag3 = flag || this.IsValueSelected(text);
                ITreeNode node = this.CreateValueNode(text, text, flag3);
                this.selectAllNode.AddNode(node);
                this.valueNodes.Add(node);
                this.topLevelCount++;
            }
        }
        if (this.ValuesTruncated())
        {
            // (Blanks) is added last. It is checked when the filter is off or when the loaded
            // criteria selected blanks.
            this.blanksNode = this.CreateValueNode("Blanks", "(Blanks)", flag | this.blanksSelected);
            this.selectAllNode.AddNode(this.blanksNode);
            this.topLevelCount++;
        }
        else
        {
            this.blanksNode = null;
        }
        if (!flag)
        {
            // Only needed when the filter is on, because parent checks must then reflect mixed
            // child states. With the filter off, every node is already checked.
            CommonHelpers.RefreshParentCheckStates(this.selectAllNode);
        }
        bool expandYears = false;
        bool expandMonths = false;
        bool expandDays = false;
        bool expandHours = false;
        bool expandMinutes = false;
        bool expandSeconds = false;
        // A running total of visible nodes decides how deep the tree opens. Each level adds its
        // node count and opens only if the total stays within that level's limit: 256 for the top
        // level, 39 for months, 33 for days and 12 for each time level. For example, 2 years and
        // 20 months total 22, which is at most 39, so months open. Adding 15 days gives 37, which
        // is over 33, so days stay closed.
        int num3 = 0;
        int num4 = 256;
        int num5 = 39;
        int num6 = 33;
        int num7 = 12;
        int num8 = 12;
        int num9 = 12;
        // The totals are cumulative, so a deeper level can open only if every shallower level fit
        // under its own limit.
        for (int j = 0; j < 6; j++)
        {
            switch (j)
            {
                case 0:
                    num3 += this.topLevelCount;
                    expandYears = (num3 <= num4);
                    break;
                case 1:
                    num3 += this.monthCount;
                    expandMonths = (num3 <= num5);
                    break;
                case 2:
                    num3 += this.dayCount;
                    expandDays = (num3 <= num6);
                    break;
                case 3:
                    num3 += this.hourCount;
                    expandHours = (num3 <= num7);
                    break;
                case 4:
                    num3 += this.minuteCount;
                    expandMinutes = (num3 <= num8);
                    break;
                case 5:
                    num3 += this.secondCount;
                    expandSeconds = (num3 <= num9);
                    break;
            }
        }
        this.ExpandNodes(this.selectAllNode, expandYears, expandMonths, expandDays, expandHours, expandMinutes, expandSeconds);
        this.MenuBuilder().SetValueNodes(new ITreeNode[]
        {
            this.selectAllNode
        });
    }

    private ITreeNode CreateValueNode(object tag, string text, bool isChecked)
    {
        return this.MenuBuilder().CreateValueNode(tag, text, isChecked);
    }

    private ITreeNode GetOrAddDateNode(ITreeNode parent, string text, DateTime dateTime, AutoFilterDateTimeGrouping grouping, bool isChecked)
    {
        ITreeNode node = null;
        int count = parent.GetNodeCount();
        if (count > 0)
        {
            // Only the last child is compared. This relies on the value set being sorted in
            // ScanColumnValues, so that values sharing a year or month arrive next to each other.
            // With unsorted input, the same month would appear twice.
            ITreeNode last = parent.GetNode(count - 1);
            if (string.Equals(last.Text, text))
            {
                node = last;
            }
        }
        if (node == null)
        {
            AutoFilterDateTimeGroupItem autoFilterDateTimeGroupItem = new AutoFilterDateTimeGroupItem(grouping, dateTime);
            if (!isChecked)
            {
                // A new date node takes its parent's check state, or is checked if its group item
                // is in the loaded selection.
                isChecked = (parent.GetChecked() || this.IsDateGroupSelected(autoFilterDateTimeGroupItem));
            }
            node = this.CreateValueNode(autoFilterDateTimeGroupItem, text, isChecked);
            parent.AddNode(node);
            // These counters feed the expansion limits in BuildValueTree. Reusing an existing node
            // does not count it again.
            switch (grouping)
            {
                case AutoFilterDateTimeGrouping.Year:
                    this.topLevelCount++;
                    break;
                case AutoFilterDateTimeGrouping.Month:
                    this.monthCount++;
                    break;
                case AutoFilterDateTimeGrouping.Day:
                    this.dayCount++;
                    break;
                case AutoFilterDateTimeGrouping.Hour:
                    this.hourCount++;
                    break;
                case AutoFilterDateTimeGrouping.Minute:
                    this.minuteCount++;
                    break;
                case AutoFilterDateTimeGrouping.Second:
                    this.secondCount++;
                    break;
            }
        }
        return node;
    }

    private void ExpandNodes(ITreeNode node, bool expandYears, bool expandMonths, bool expandDays, bool expandHours, bool expandMinutes, bool expandSeconds)
    {
        int num = node.GetNodeCount();
        if (num > 0)
        {
            // The first child's grouping decides whether this whole level expands. Non-date
            // children fall back to the year flag, which is the top-level limit.
            AutoFilterDateTimeGroupItem autoFilterDateTimeGroupItem = node.GetNode(0).Tag as AutoFilterDateTimeGroupItem;
            bool flag;
            if (autoFilterDateTimeGroupItem != null)
            {
                switch (autoFilterDateTimeGroupItem.DateTimeGrouping)
                {
                    case AutoFilterDateTimeGrouping.Year:
                        flag = expandYears;
                        break;
                    case AutoFilterDateTimeGrouping.Month:
                        flag = expandMonths;
                        break;
                    case AutoFilterDateTimeGrouping.Day:
                        flag = expandDays;
                        break;
                    case AutoFilterDateTimeGrouping.Hour:
                        flag = expandHours;
                        break;
                    case AutoFilterDateTimeGrouping.Minute:
                        flag = expandMinutes;
                        break;
                    case AutoFilterDateTimeGrouping.Second:
                        flag = expandSeconds;
                        break;
                    default:
                        flag = expandYears;
                        break;
                }
            }
            else
            {
                flag = expandYears;
            }
            // A closed node is not descended, so its subtree stays closed even if deeper flags are
            // true.
            if (flag)
            {
                node.Expand();
                for (int i = 0; i < num; i++)
                {
                    ITreeNode child = node.GetNode(i);
                    this.ExpandNodes(child, expandYears, expandMonths, expandDays, expandHours, expandMinutes, expandSeconds);
                }
            }
        }
    }

    private List<string> GetCheckedValues()
    {
        int count = this.valueNodes.Count;
        List<string> list = new List<string>(count);
        for (int i = 0; i < count; i++)
        {
            ITreeNode node = this.valueNodes[i];
            if (node.GetChecked())
            {
                // Tags of value nodes are always the text strings set in BuildValueTree.
                string text = (string)node.Tag;
                if (text.Length != 0)
                {
                    switch (text[0])
                    {
                        // A value that begins with a comparison sign gets a leading "=" so it is
                        // read as an equals match. For example, ">5" is sent as "=>5", and
                        // ParseCriteria turns that back into equals ">5".
                        case '<':
                        case '=':
                        case '>':
                            text = "=" + text;
                            break;
                    }
                }
                list.Add(text);
            }
        }
        return list;
    }

    private List<AutoFilterDateTimeGroupItem> GetCheckedDateGroups()
    {
        List<AutoFilterDateTimeGroupItem> list = new List<AutoFilterDateTimeGroupItem>();
        this.CollectCheckedDateGroups(this.selectAllNode, list);
        return list;
    }

    /// <summary>
    /// A checked date node is collected whole and its children are skipped. Unchecked nodes are
    /// searched for checked descendants.
    /// </summary>
    private void CollectCheckedDateGroups(ITreeNode node, List<AutoFilterDateTimeGroupItem> result)
    {
        int num = node.GetNodeCount();
        for (int i = 0; i < num; i++)
        {
            ITreeNode child = node.GetNode(i);
            AutoFilterDateTimeGroupItem autoFilterDateTimeGroupItem = child.Tag as AutoFilterDateTimeGroupItem;
            if (autoFilterDateTimeGroupItem == null)
            {
                // Stops at the first child without a date-group tag, so any date nodes among the
                // siblings must come before the value and blank nodes.
                break;
            }
            if (child.GetChecked())
            {
                result.Add(autoFilterDateTimeGroupItem);
            }
            else
            {
                this.CollectCheckedDateGroups(child, result);
            }
        }
    }

    private bool ExecuteCommand(Command command)
    {
        return this.Commands().Execute(command);
    }

    /// <summary>
    /// A Custom operator with two null criteria is how this class removes the column's filter.
    /// </summary>
    internal void ClearFilter()
    {
        this.ApplyFilter(null, null, AutoFilterOperator.Custom);
    }

    private void ApplyColorChoice(IControlItem item, ColorChoice choice, AutoFilterOperator colorOperator)
    {
        // Clicking the item that already reflects the current filter (GetChecked) clears the filter
        // instead of applying it again.
        if (item.GetChecked())
        {
            this.ClearFilter();
            return;
        }
        this.ApplyColor(choice.GetFill(), colorOperator);
    }

    private void ApplyColor(PatternFill fill, AutoFilterOperator colorOperator)
    {
        this.ApplyFilter(fill.get_Color(), null, colorOperator);
    }

    private void ApplyOperatorItem(IControlItem item, AutoFilterOperator filterOperator)
    {
        if (item.GetChecked())
        {
            this.ClearFilter();
            return;
        }
        this.ApplyFilter(null, null, filterOperator);
    }

    private void ApplyDynamicFilter(IControlItem item, DynamicFilterCriteria criteria)
    {
        if (item.GetChecked())
        {
            this.ClearFilter();
            return;
        }
        this.ApplyFilter(criteria, null, AutoFilterOperator.Dynamic);
    }

    private void ApplyTopItems(IControlItem item, int count)
    {
        if (item.GetChecked())
        {
            this.ClearFilter();
            return;
        }
        this.ApplyFilter(count, null, AutoFilterOperator.Top10Items);
    }

    private void ApplyTopPercent(IControlItem item, int count)
    {
        if (item.GetChecked())
        {
            this.ClearFilter();
            return;
        }
        this.ApplyFilter(count, null, AutoFilterOperator.Top10Percent);
    }

    private void ApplyBottomItems(IControlItem item, int count)
    {
        if (item.GetChecked())
        {
            this.ClearFilter();
            return;
        }
        this.ApplyFilter(count, null, AutoFilterOperator.Bottom10Items);
    }

    private void ApplyBottomPercent(IControlItem item, int count)
    {
        if (item.GetChecked())
        {
            this.ClearFilter();
            return;
        }
        this.ApplyFilter(count, null, AutoFilterOperator.Bottom10Percent);
    }

    private void ApplyFilter(object criteria1, object criteria2, AutoFilterOperator filterOperator)
    {
        this.ExecuteCommand(new RangeCommands.FilterCommand(this.FilterRange(), this.ColumnOffset(), criteria1, criteria2, filterOperator));
    }

    private void Sort(SortOrder order)
    {
        IRange range = this.SortRange();
        SortKey item = new SortKey(this.ColumnOffset(), order, SortDataOption.Normal);
        // Sorts rows by one key, this column's offset within the range. The false argument is
        // passed to SortSpec.Create as given.
        SortSpec spec = SortSpec.Create(range, SortOrientation.Rows, false, item);
        this.Application().GetContext().Remember(spec);
        this.ExecuteCommand(new RangeCommands.SortCommand(range, spec));
    }

    private void LoadFilterState()
    {
        // A scratch workbook in the set's culture, which ExtractDateFields and ExtractTimeFields
        // use to format date parts. ReleaseTemp closes it.
        this.tempWorkbook = Factory.GetWorkbook(this.WorkbookSet().Culture);
        this.tempCell = this.tempWorkbook.Worksheets[0].Cells["A1"];
        this.LoadCriteria(this.Filter());
        this.ScanColumnValues(this.ColumnValues());
    }

    private void LoadCriteria(IFilter filter)
    {
        // All criteria state is reset before parsing, so nothing carries over from a previous
        // column or refresh. None is the "no comparison" value that ParseCriteria also starts
        // with.
        this.filterOperator = filter.Operator;
        this.secondOperator = AutoFilterOperator.And;
        this.filterOn = filter.On;
        this.customOperator1 = (this.customOperator2 = (this.criteria1Operator = (this.criteria2Operator = ComparisonKind.None)));
        this.criteria1Text = (this.criteria2Text = null);
        this.dynamicCriteria = DynamicFilterCriteria.Today;
        this.cellColor = (this.fontColor = Colors.Empty);
        this.topCount = (this.dialogTopCount = 0);
        this.selectedValues = null;
        this.selectedDateGroups = null;
        this.isCustomAnd = false;
        this.blanksSelected = false;
        Worksheet2.ArrayFormulaLoader.FilterColumn column = (Worksheet2.ArrayFormulaLoader.FilterColumn)filter;
        Worksheet2.ArrayFormulaLoader.FilterColumn.CustomValuesModel valuesModel = column.method_3() as Worksheet2.ArrayFormulaLoader.FilterColumn.CustomValuesModel;
        // A value-list filter loads blanks, values and date groups directly and skips criteria
        // parsing.
        if (valuesModel != null)
        {
            valuesModel.method_0(out this.blanksSelected, out this.selectedValues, out this.selectedDateGroups);
            return;
        }
        object criteria = filter.Criteria1;
        object criteria2 = filter.Criteria2;
        switch (this.filterOperator)
        {
            case AutoFilterOperator.Top10Items:
            case AutoFilterOperator.Bottom10Items:
            case AutoFilterOperator.Top10Percent:
            case AutoFilterOperator.Bottom10Percent:
                {
                    // The top and bottom operators are read through the column's model cast to
                    // TopItemModel rather than through Criteria1.
                    Worksheet2.ArrayFormulaLoader.FilterColumn.TopItemModel topModel = (Worksheet2.ArrayFormulaLoader.FilterColumn.TopItemModel)column.method_3();
                    this.topCount = (int)topModel.method_0();
                    break;
                }
            case AutoFilterOperator.Custom:
            case AutoFilterOperator.And:
            case AutoFilterOperator.Or:
                this.ParseCriteria(criteria, out this.criteria1Operator, out this.criteria1Text);
                this.ParseCriteria(criteria2, out this.criteria2Operator, out this.criteria2Text);
                break;
            case AutoFilterOperator.CellColor:
                this.cellColor = (Color)criteria;
                break;
            case AutoFilterOperator.Dynamic:
                this.dynamicCriteria = (DynamicFilterCriteria)criteria;
                break;
            case AutoFilterOperator.FontColor:
                this.fontColor = (Color)criteria;
                break;
        }
        // Equals criteria under Custom or Or also become a value selection, so the tree can check
        // matching values. Anything other than one or two equals tests leaves selectedValues null.
        switch (this.filterOperator)
        {
            case AutoFilterOperator.Custom:
            case AutoFilterOperator.Or:
                {
                    int count = 0;
                    if (this.criteria1Operator == ComparisonKind.Equal)
                    {
                        if (this.criteria1Text != null && this.criteria1Text.Length == 0)
                        {
                            this.blanksSelected = true;
                        }
                        count++;
                        switch (this.criteria2Operator)
                        {
                            // A second criterion that is present but not recognised cancels the
                            // value selection.
                            case ComparisonKind.None:
                                if (criteria2 != null)
                                {
                                    count = 0;
                                }
                                break;
                            case ComparisonKind.Equal:
                                count++;
                                break;
                            default:
                                count = 0;
                                break;
                        }
                    }
                    if (count > 0)
                    {
                        this.selectedValues = new Dictionary<string, string>(count);
                        this.AddSelectedValue(this.criteria1Text);
                        if (count > 1)
                        {
                            this.AddSelectedValue(this.criteria2Text);
                        }
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Splits an operator-prefixed string such as "&gt;=10" into a comparison and its operand. A
    /// non-string, empty or unprefixed criterion gives None and null.
    /// </summary>
    private void ParseCriteria(object criteria, out ComparisonKind comparison, out string value)
    {
        comparison = ComparisonKind.None;
        value = null;
        if (criteria != null && criteria is string)
        {
            string text = (string)criteria;
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            int count = 0;
            // Two-character prefixes must be tested before the single "<" and ">". Otherwise ">=5"
            // would read as greater than "=5".
            if (text.StartsWith("="))
            {
                comparison = ComparisonKind.Equal;
                count = 1;
            }
            else if (text.StartsWith(">="))
            {
                comparison = ComparisonKind.GreaterOrEqual;
                count = 2;
            }
            else if (text.StartsWith("<="))
            {
                comparison = ComparisonKind.LessOrEqual;
                count = 2;
            }
            else if (text.StartsWith("<>"))
            {
                comparison = ComparisonKind.NotEqual;
                count = 2;
            }
            else if (text.StartsWith(">"))
            {
                comparison = ComparisonKind.Greater;
                count = 1;
            }
            else
            {
                if (!text.StartsWith("<"))
                {
                    return;
                }
                comparison = ComparisonKind.Less;
                count = 1;
            }
            text = text.Remove(0, count);
            bool flag = text.StartsWith("*");
            // The Length > 1 test stops a lone "*" from counting as both a leading and a trailing
            // wildcard. For example, "=ab*" gives BeginsWith with "ab", "=*ab*" gives Contains with
            // "ab", and "=*" gives EndsWith with an empty operand.
            bool flag2 = text.Length > 1 && text.EndsWith("*");
            // Wildcards change the kind only for equals and not-equals. For the other comparisons,
            // the stars are still stripped from the operand.
            switch (comparison)
            {
                case ComparisonKind.NotEqual:
                    if (flag)
                    {
                        comparison = (flag2 ? ComparisonKind.NotContains : ComparisonKind.NotEndsWith);
                    }
                    else if (flag2)
                    {
                        comparison = ComparisonKind.NotBeginsWith;
                    }
                    break;
                case ComparisonKind.Equal:
                    if (flag)
                    {
                        comparison = (flag2 ? ComparisonKind.Contains : ComparisonKind.EndsWith);
                    }
                    else if (flag2)
                    {
                        comparison = ComparisonKind.BeginsWith;
                    }
                    break;
            }
            if (flag)
            {
                text = text.Remove(0, 1);
            }
            if (flag2)
            {
                text = text.Remove(text.Length - 1, 1);
            }
            value = text;
        }
    }

    private void ScanColumnValues(IRange range)
    {
        IWorkbookSet workbookSet = range.WorkbookSet;
        Worksheet2 sheet = (Worksheet2)range.Worksheet;
        IValues values = sheet;
        Worksheet2.ArrayFormulaLoader model = (Worksheet2.ArrayFormulaLoader)sheet.AutoFilter;
        int column = range.Column;
        int row = range.Row;
        // Values are scanned from the row below the header to the last row. A range holding only
        // the header gives zero rows, so hasRows is false.
        int num = range.Row + 1;
        int num2 = range.Row + range.RowCount - 1;
        int num3 = num2 - num + 1;
        this.hasRows = (num3 > 0);
        IRange headerCell = sheet.Cells[row, column];
        this.columnCaption = headerCell.Text;
        if (string.IsNullOrEmpty(this.columnCaption))
        {
            this.columnCaption = "Column " + ColorPalette.ColumnNumberToName(workbookSet, column);
        }
        // Long captions are cut to 20 characters in total: the first 17 characters plus "...".
        if (this.columnCaption.Length > 20)
        {
            this.columnCaption = this.columnCaption.Substring(0, 17) + "...";
        }
        if (this.valueScanner == null)
        {
            this.valueScanner = new CellValue2.CellValueSet();
        }
        if (this.cellColorChoices == null)
        {
            this.cellColorChoices = new ColorChoice.ColorChoiceList();
        }
        if (this.fontColorChoices == null)
        {
            this.fontColorChoices = new ColorChoice.ColorChoiceList();
        }
        this.valueScanner.Clear();
        this.cellColorChoices.Clear();
        this.fontColorChoices.Clear();
        for (int i = num; i <= num2; i++)
        {
            // Only cells that pass the model's method_28 test for this row and column are
            // collected.
            if (model.method_28(i, column))
            {
                IRange cell = sheet.Cells[i, column];
                IValue value = values[i, column];
                this.valueScanner.Add(cell, value);
                this.cellColorChoices.AddCellColor(sheet, cell);
                this.fontColorChoices.AddFontColor(sheet, cell);
                // The scan stops at 10000 collected values, so any later rows do not appear in the
                // tree or the color lists.
                if (this.valueScanner.Count() == 10000)
                {
                    break;
                }
            }
        }
        // The sort is required by GetOrAddDateNode, which merges only adjacent equal date parts.
        this.valueScanner.Sort();
        this.cellColorChoices.Complete();
        this.fontColorChoices.Complete();
        this.valueKind = this.valueScanner.DominantKind();
        this.hasBlanks = this.valueScanner.HasBlanks();
        sheet.ClearFormatCache();
    }

    private void ShowCustomDialog(ComparisonKind operator1)
    {
        this.ShowCustomDialog(operator1, ComparisonKind.None);
    }

    private void ShowCustomDialog(ComparisonKind operator1, ComparisonKind operator2)
    {
        this.ShowCustomDialog(operator1, operator2, false);
    }

    private void ShowCustomDialog(ComparisonKind operator1, ComparisonKind operator2, bool customAnd)
    {
        this.CustomOperator1(operator1);
        this.CustomOperator2(operator2);
        this.IsCustomAnd(customAnd);
        this.ShowDialog("AutoFilterCustomDialog", this);
    }

    private void ShowTop10Dialog(AutoFilterOperator topOperator, int count)
    {
        this.SecondOperator(topOperator);
        this.DialogTopCount(count);
        this.ShowDialog("AutoFilterTop10Dialog", this);
    }

    private void ShowDateDialog()
    {
        this.ShowDialog("AutoFilterDateDialog", this);
    }

    private IWindowBounds ShowExplorer(string name)
    {
        return this.Application().ShowExplorer(this.MenuBuilder(), name);
    }

    private IWindowBounds ShowDialog(string name, object owner)
    {
        DialogArgs args = DialogArgs.Create(owner, null, false, false, false, true);
        return this.Application().ShowExplorerWithOptions(this.MenuBuilder(), name, args);
    }

    private void ShowCustomSort()
    {
        // The sort range is selected first so the Sort explorer opens on the data rows without the
        // header.
        this.SortRange().Select();
        this.ShowExplorer("SortExplorer");
    }

    internal interface IMenuBuilder
    {
        void SetMenuItems(IControlItem[] items);

        void SetValueNodes(ITreeNode[] nodes);

        IControlItem CreateMenuItem(Choice choice, Scope scope, string name, string text);

        IControlItem CreateSeparator();

        ITreeNode CreateValueNode(object tag, string text, bool isChecked);

        void GetColorPicker(IControlItem item, int count, out int maxItems, out INamedNode picker);
    }
}
