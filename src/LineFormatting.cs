/*
 * Connects format dialogs to the current selection and turns the user's choices into
 * undoable-style command objects. Each source type reads its object afresh on every call, through
 * the context, then its command manager, then the active SelectionState. For lines the object is
 * the active chart's selected element or the selected line shapes; for number formats it is a
 * chart's data labels or the selected cell range. A caller checks IsApplicable and IsActive first.
 * It then reads the current values to fill a dialog and asks CreateCommand for a command together
 * with the settings object that the command will use. LineFormatSettings and NumberFormatSettings
 * record which choices were made, so that only those choices are applied. ValidationSettings
 * copies a data validation from the active cell, reports whether anything differs from what it
 * holds, and writes the full rule back onto a range.
 */
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using System;
using System.Windows.Forms;

/// <summary>
/// Only a container for the nested source and settings types.
/// </summary>
internal abstract class LineFormatting
{
    protected LineFormatting() { }
    /// <summary>
    /// Each concrete source answers whether line formatting fits the current selection, reads the
    /// current line values, and builds the command that will apply the new ones.
    /// </summary>
    internal abstract class LineFormatSource
    {
        private WorkbookSetContext context;
        internal LineFormatSource(WorkbookSetContext setContext) { context = setContext; }
        [System.Runtime.CompilerServices.SpecialName]
        internal SelectionState GetActiveValidator() { return GetCommandManager().ActiveValidator; }
        [System.Runtime.CompilerServices.SpecialName]
        internal abstract bool IsApplicable();
        [System.Runtime.CompilerServices.SpecialName]
        internal abstract bool IsActive();
        [System.Runtime.CompilerServices.SpecialName]
        internal virtual bool IsChartSource() { return false; }
        [System.Runtime.CompilerServices.SpecialName]
        internal SpreadsheetGear.Commands.CommandManager GetCommandManager() { return GetHost().GetCommandManager(); }
        [System.Runtime.CompilerServices.SpecialName]
        internal WorkbookSetContext GetHost() { return context; }
        /// <summary>
        /// The settings object comes from the command itself, so filling it in configures the
        /// command that is returned alongside it.
        /// </summary>
        internal abstract void CreateCommand(out SpreadsheetGear.Commands.Command command, out LineFormatting.LineFormatSettings settings);
        internal abstract void ReadLineFormat(out ILineFormat lineFormat, out double weight, out bool lineNone, out bool visibleDefined);
        /// <summary>
        /// Formats the line of the active chart element chosen by elementSelector.
        /// </summary>
        internal class ChartLineSource : LineFormatting.LineFormatSource
        {
            private ChartElementSelector elementSelector;
            internal ChartLineSource(WorkbookSetContext context, ChartElementSelector selector) : base(context) { elementSelector = selector; }
            /// <summary>
            /// Turns an element kind into a selector through ChartElementSelector.ForElement.
            /// </summary>
            internal ChartLineSource(WorkbookSetContext context, ChartElementKind elementKind) : this(context, ChartElementSelector.ForElement(elementKind)) { }
            [System.Runtime.CompilerServices.SpecialName]
            internal override bool IsApplicable() { return HasChartFormat(); }
            /// <summary>
            /// Needs both permission to edit the chart sheet and a chart format to work on.
            /// </summary>
            [System.Runtime.CompilerServices.SpecialName]
            internal override bool IsActive() { return ((GetActiveValidator().CanEditChartSheet && IsApplicable())); }
            [System.Runtime.CompilerServices.SpecialName]
            internal override bool IsChartSource() { return true; }
            /// <summary>
            /// The chart and format are read at creation time; with no active chart the command
            /// receives a null format.
            /// </summary>
            internal override void CreateCommand(out SpreadsheetGear.Commands.Command result, out LineFormatting.LineFormatSettings settings) { ChartCommand.SeriesLineCommand command = new ChartCommand.SeriesLineCommand(GetChart(), GetChartFormat()); result = command; settings = command.GetLineOptions(); }
            /// <summary>
            /// Returns null when there is no active chart, which makes HasChartFormat, and so
            /// IsApplicable, false.
            /// </summary>
            [System.Runtime.CompilerServices.SpecialName]
            private SpreadsheetGear.Charts.IChartFormat GetChartFormat() { if (!IsChartActive()) return null; return (elementSelector.GetFormat(GetChart())); }
            [System.Runtime.CompilerServices.SpecialName]
            private SpreadsheetGear.Charts.IChart GetChart() { return GetActiveValidator().ActiveChart; }
            [System.Runtime.CompilerServices.SpecialName]
            private bool HasChartFormat() { return (GetChartFormat() != null); }
            [System.Runtime.CompilerServices.SpecialName]
            private bool IsChartActive() { return (GetActiveValidator().HasActiveChart); }
            /// <summary>
            /// Requires IsApplicable to be true, because .Line is read from the format without a
            /// null check. A ChartFillSettings format gives the first line's weight and none-state,
            /// and it counts visibility as defined only when every line agrees on "none" and the
            /// line format defines visibility. Any other format is cast to ChartFormat, and its
            /// pending weight and LineNone are used.
            /// </summary>
            internal override void ReadLineFormat(out SpreadsheetGear.Shapes.ILineFormat lineFormat, out double weight, out bool lineNone, out bool visibleDefined) { SpreadsheetGear.Charts.IChartFormat chartFormat = GetChartFormat(); lineFormat = chartFormat.Line; if (chartFormat is ChartFormat.ChartFillSettings) { ChartFormat.ChartFillSettings fillSettings = (ChartFormat.ChartFillSettings)chartFormat; weight = fillSettings.GetFirstLineWeight(); lineNone = fillSettings.GetFirstLineNone(); visibleDefined = ((fillSettings.AllLineNoneEqual() && lineFormat.VisibleDefined)); } else { ChartFormat format = (ChartFormat)chartFormat; weight = format.GetPendingLineWeight(); lineNone = format.get_LineNone(); visibleDefined = lineFormat.VisibleDefined; } }
        }
        /// <summary>
        /// Formats the line of the selected shapes.
        /// </summary>
        internal class ShapeLineSource : LineFormatting.LineFormatSource
        {
            internal ShapeLineSource(WorkbookSetContext context) : base(context) { }
            /// <summary>
            /// Applies only when shapes are selected and the selection kind includes the
            /// ShapeFlags2.Line bit.
            /// </summary>
            [System.Runtime.CompilerServices.SpecialName]
            internal override bool IsApplicable() { return (GetActiveValidator().HasShapeSelection && ((GetActiveValidator().GetSelectionKind & ShapeFlags2.Line) != 0)); }
            /// <summary>
            /// Checks only the edit permission; the selection test is left to IsApplicable.
            /// </summary>
            [System.Runtime.CompilerServices.SpecialName]
            internal override bool IsActive() { return (GetActiveValidator().CanEditShapesCharts); }
            [System.Runtime.CompilerServices.SpecialName]
            private IShapeRange GetShapeRange() { return (GetActiveValidator().ShapeSelection); }
            internal override void CreateCommand(out SpreadsheetGear.Commands.Command result, out LineFormatting.LineFormatSettings settings) { ShapeRangeCommand.FormatLineCommand command = new ShapeRangeCommand.FormatLineCommand(GetShapeRange()); result = command; settings = command.LineOptions(); }
            /// <summary>
            /// The weight is always reported as 2 and lineNone as false; only the line format and
            /// VisibleDefined come from the shapes.
            /// </summary>
            internal override void ReadLineFormat(out ILineFormat lineFormat, out double weight, out bool lineNone, out bool visibleDefined) { lineFormat = GetShapeRange().Line; weight = 2; lineNone = false; visibleDefined = lineFormat.VisibleDefined; }
        }
    }
    /// <summary>
    /// Holds the outcome of a line dialog. In the NotStarted state nothing changes, in the Running
    /// state the line is hidden, and in the Done state the line is shown and the chosen properties
    /// are written.
    /// </summary>
    internal class LineFormatSettings
    {
        private Progress progress;
        private Features features;
        private ColorValue color;
        private LineDashStyle dashStyle;
        private double transparency;
        private double weight;
        /// <summary>
        /// A new instance starts as Failed, not NotStarted, so IsUnchanged is false until
        /// SetUnchanged is called, and ApplyTo leaves the line alone in either case.
        /// </summary>
        internal LineFormatSettings() { progress = Progress.Failed; features = Features.NoneFeature; }
        [System.Runtime.CompilerServices.SpecialName]
        internal string GetTitle() { return "Format Line"; }
        [System.Runtime.CompilerServices.SpecialName]
        internal bool IsUnchanged() { return (progress == Progress.NotStarted); }
        internal void ApplyTo(ILineFormat lineFormat)
        {
            switch (progress)
            {
                // Visible is set to true before the optional properties, so a line that was hidden
                // becomes visible even when no feature bits are set.
                case Progress.Done:
                    lineFormat.Visible = true;
                    // The color goes through the IShapeColor cast and SetSource rather than
                    // through a plain assignment.
                    if (HasColor())
                        ((IShapeColor)lineFormat.ForeColor).SetSource(color);
                    if (HasDashStyle())
                        lineFormat.DashStyle = dashStyle;
                    if (HasTransparency())
                        lineFormat.Transparency = transparency;
                    if (HasWeight())
                        lineFormat.Weight = weight;
                    break;
                // Only visibility is touched here; the stored color, dash, transparency and weight
                // are ignored.
                case Progress.Running:
                    lineFormat.Visible = false;
                    break;
            }
        }
        /// <summary>
        /// Both this and SetHidden clear the feature bits but keep the older property values, which
        /// stay unused until SetApplied overwrites them.
        /// </summary>
        internal void SetUnchanged() { progress = Progress.NotStarted; features = Features.NoneFeature; }
        internal void SetHidden() { progress = Progress.Running; features = Features.NoneFeature; }
        /// <summary>
        /// Stores every value but applies only the ones whose bits are in A_0. For example, Sort
        /// plus Print applies the color and the weight and leaves the dash style and transparency
        /// as they were.
        /// </summary>
        internal void SetApplied(Features A_0, ColorValue A_1, LineDashStyle A_2, double A_3, double A_4) { progress = Progress.Done; features = A_0; color = A_1; dashStyle = A_2; transparency = A_3; weight = A_4; }
        /// <summary>
        /// Each of the four checks tests one feature bit: Sort for color, Filter for dash style,
        /// Group for transparency and Print for weight.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        private bool HasColor() { return ((features & Features.Sort) != 0); }
        [System.Runtime.CompilerServices.SpecialName]
        private bool HasDashStyle() { return ((features & Features.Filter) != 0); }
        [System.Runtime.CompilerServices.SpecialName]
        private bool HasTransparency() { return ((features & Features.Group) != 0); }
        [System.Runtime.CompilerServices.SpecialName]
        private bool HasWeight() { return ((features & Features.Print) != 0); }
    }
}
/// <summary>
/// Only a container for the number format source and settings types.
/// </summary>
internal abstract class NumberFormatting
{
    protected NumberFormatting() { }
    /// <summary>
    /// Follows the same pattern as LineFormatSource: it checks applicability, reads the current
    /// format and creates a command with its settings object.
    /// </summary>
    internal abstract class NumberFormatSource
    {
        private WorkbookSetContext context;
        internal NumberFormatSource(WorkbookSetContext setContext) { context = setContext; }
        [System.Runtime.CompilerServices.SpecialName]
        internal SelectionState GetActiveValidator() { return GetCommandManager().ActiveValidator; }
        [System.Runtime.CompilerServices.SpecialName]
        internal SpreadsheetGear.Commands.CommandManager GetCommandManager() { return GetHost().GetCommandManager(); }
        [System.Runtime.CompilerServices.SpecialName]
        internal abstract bool HasNumberFormat();
        [System.Runtime.CompilerServices.SpecialName]
        internal abstract bool IsApplicable();
        [System.Runtime.CompilerServices.SpecialName]
        internal virtual bool IsChartSource() { return false; }
        [System.Runtime.CompilerServices.SpecialName]
        internal WorkbookSetContext GetHost() { return context; }
        internal abstract void CreateCommand(out SpreadsheetGear.Commands.Command command, out NumberFormatting.NumberFormatSettings settings);
        internal abstract void ReadNumberFormat(out string formatText, out bool sourceLinked, out bool formatDefined);
        /// <summary>
        /// Reads and writes the number format of the chart element chosen by elementSelector,
        /// through a data labels command.
        /// </summary>
        internal class ChartNumberFormatSource : NumberFormatting.NumberFormatSource
        {
            private ChartElementSelector elementSelector;
            internal ChartNumberFormatSource(WorkbookSetContext context, ChartElementSelector selector) : base(context) { elementSelector = selector; }
            internal ChartNumberFormatSource(WorkbookSetContext context, ChartElementKind elementKind) : this(context, ChartElementSelector.ForElement(elementKind)) { }
            [System.Runtime.CompilerServices.SpecialName]
            internal override bool HasNumberFormat() { return HasChartNumberFormat(); }
            /// <summary>
            /// Needs both permission to edit the chart sheet and a readable format text.
            /// </summary>
            [System.Runtime.CompilerServices.SpecialName]
            internal override bool IsApplicable() { return ((GetActiveValidator().CanEditChartSheet && HasNumberFormat())); }
            [System.Runtime.CompilerServices.SpecialName]
            internal override bool IsChartSource() { return true; }
            [System.Runtime.CompilerServices.SpecialName]
            private SpreadsheetGear.Charts.IChart GetChart() { return GetActiveValidator().ActiveChart; }
            [System.Runtime.CompilerServices.SpecialName]
            private bool IsChartActive() { return (GetActiveValidator().HasActiveChart); }
            /// <summary>
            /// The selector itself is handed to the command, so the command targets the same
            /// element that ReadNumberFormat reads.
            /// </summary>
            internal override void CreateCommand(out SpreadsheetGear.Commands.Command result, out NumberFormatting.NumberFormatSettings settings) { ChartCommand.DataLabelsCommand command = new ChartCommand.DataLabelsCommand(GetChart(), elementSelector); result = command; settings = command.GetLabelOptions(); }
            /// <summary>
            /// With no active chart, all three outputs fall back to null and false, and the
            /// selector is not called.
            /// </summary>
            internal override void ReadNumberFormat(out string formatText, out bool sourceLinked, out bool formatDefined) { if (IsChartActive()) elementSelector.GetNumberFormat(GetChart(), out formatText, out sourceLinked, out formatDefined); else { formatText = null; sourceLinked = false; formatDefined = false; } }
            /// <summary>
            /// The full format is read just to test it, so HasNumberFormat is false whenever the
            /// format text is null, including when no chart is active.
            /// </summary>
            [System.Runtime.CompilerServices.SpecialName]
            private bool HasChartNumberFormat() { string formatText; bool sourceLinked, formatDefined; ReadNumberFormat(out formatText, out sourceLinked, out formatDefined); return (formatText != null); }
        }
        /// <summary>
        /// Applies a number format to the current cell selection.
        /// </summary>
        internal class RangeNumberFormatSource : NumberFormatting.NumberFormatSource
        {
            internal RangeNumberFormatSource(WorkbookSetContext context) : base(context) { }
            /// <summary>
            /// Only checks that a selection range exists; edit permission is checked separately in
            /// IsApplicable.
            /// </summary>
            [System.Runtime.CompilerServices.SpecialName]
            internal override bool HasNumberFormat() { return (GetActiveValidator().HasSelectionRange); }
            [System.Runtime.CompilerServices.SpecialName]
            internal override bool IsApplicable() { return (GetActiveValidator().CanEditSelectionContents); }
            [System.Runtime.CompilerServices.SpecialName]
            private IRange GetRange() { return (GetActiveValidator().SelectionRange); }
            internal override void CreateCommand(out SpreadsheetGear.Commands.Command result, out NumberFormatting.NumberFormatSettings settings) { RangeCommands.SetRangeNumberFormatCommand command = new RangeCommands.SetRangeNumberFormatCommand(GetRange()); result = command; settings = command.GetNumberFormatOptions(); }
            /// <summary>
            /// Cell formats have no source link, so sourceLinked is always false; the selection
            /// range is fetched once for each value read.
            /// </summary>
            internal override void ReadNumberFormat(out string formatText, out bool sourceLinked, out bool formatDefined) { formatText = GetRange().NumberFormat; sourceLinked = false; formatDefined = GetRange().NumberFormatDefined; }
        }
    }
    /// <summary>
    /// Records the chosen format text and link flag, and marks which of the two were actually set.
    /// </summary>
    internal class NumberFormatSettings
    {
        private string formatText;
        private bool sourceLinked;
        private NumberFormatting.NumberFormatSettings.NumberFormatFlags flags;
        internal NumberFormatSettings() { flags = NumberFormatting.NumberFormatSettings.NumberFormatFlags.None; }
        [System.Runtime.CompilerServices.SpecialName]
        internal string GetTitle() { return "Format Number Format"; }
        [System.Runtime.CompilerServices.SpecialName]
        internal string GetFormatText() { return formatText; }
        /// <summary>
        /// Null or empty text is stored as "General", so SetFormatText("") leaves GetFormatText
        /// returning "General" with FormatTextSet marked.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetFormatText(string value) { if (value == null || value.Length == 0) value = "General"; formatText = value; flags |= (NumberFormatting.NumberFormatSettings.NumberFormatFlags.FormatTextSet); }
        [System.Runtime.CompilerServices.SpecialName]
        internal bool IsSourceLinked() { return sourceLinked; }
        /// <summary>
        /// The flag is marked even when the value is false, so HasSourceLinked reports that a
        /// choice was made, not which choice.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetSourceLinked(bool value) { sourceLinked = value; flags |= (NumberFormatting.NumberFormatSettings.NumberFormatFlags.SourceLinkedSet); }
        [System.Runtime.CompilerServices.SpecialName]
        internal bool HasFormatText() { return ((flags & (NumberFormatting.NumberFormatSettings.NumberFormatFlags.FormatTextSet)) != 0); }
        [System.Runtime.CompilerServices.SpecialName]
        internal bool HasSourceLinked() { return ((flags & (NumberFormatting.NumberFormatSettings.NumberFormatFlags.SourceLinkedSet)) != 0); }
        /// <summary>
        /// Separate bits, so setting both gives 3, and each Has check tests only its own bit.
        /// </summary>
        private enum NumberFormatFlags : int { None, FormatTextSet = (1 << 0), SourceLinkedSet = (1 << 1), }
    }
}
/// <summary>
/// Only a container for ValidationSettings.
/// </summary>
internal abstract class ValidationFormatting
{
    protected ValidationFormatting() { }
    /// <summary>
    /// A new instance holds the enum defaults, false flags and null strings until
    /// UpdateFromValidator or the setters fill it in.
    /// </summary>
    internal class ValidationSettings
    {
        private ValidationType validationType;
        private ValidationAlertStyle alertStyle;
        private ValidationOperator validationOperator;
        private string formula1;
        private string formula2;
        private string inputTitle;
        private string inputMessage;
        private string errorTitle;
        private string errorMessage;
        private bool showInputMessage;
        private bool showError;
        private bool ignoreBlank;
        private bool inCellDropdown;
        [System.Runtime.CompilerServices.SpecialName]
        internal ValidationAlertStyle GetAlertStyle() { return alertStyle; }
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetAlertStyle(ValidationAlertStyle value) { alertStyle = value; }
        [System.Runtime.CompilerServices.SpecialName]
        internal string GetName() { return "Validation"; }
        [System.Runtime.CompilerServices.SpecialName]
        internal string GetErrorMessage() { return errorMessage; }
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetErrorMessage(string value) { errorMessage = value; }
        [System.Runtime.CompilerServices.SpecialName]
        internal string GetErrorTitle() { return errorTitle; }
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetErrorTitle(string value) { errorTitle = value; }
        [System.Runtime.CompilerServices.SpecialName]
        internal string GetFormula1() { return formula1; }
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetFormula1(string value) { formula1 = value; }
        [System.Runtime.CompilerServices.SpecialName]
        internal string GetFormula2() { return formula2; }
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetFormula2(string value) { formula2 = value; }
        [System.Runtime.CompilerServices.SpecialName]
        internal bool GetIgnoreBlank() { return ignoreBlank; }
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetIgnoreBlank(bool value) { ignoreBlank = value; }
        [System.Runtime.CompilerServices.SpecialName]
        internal bool GetInCellDropdown() { return inCellDropdown; }
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetInCellDropdown(bool value) { inCellDropdown = value; }
        [System.Runtime.CompilerServices.SpecialName]
        internal string GetInputMessage() { return inputMessage; }
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetInputMessage(string value) { inputMessage = value; }
        [System.Runtime.CompilerServices.SpecialName]
        internal string GetInputTitle() { return inputTitle; }
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetInputTitle(string value) { inputTitle = value; }
        [System.Runtime.CompilerServices.SpecialName]
        internal ValidationOperator GetValidationOperator() { return validationOperator; }
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetValidationOperator(ValidationOperator value) { validationOperator = value; }
        [System.Runtime.CompilerServices.SpecialName]
        internal bool GetShowError() { return showError; }
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetShowError(bool value) { showError = value; }
        [System.Runtime.CompilerServices.SpecialName]
        internal bool GetShowInputMessage() { return showInputMessage; }
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetShowInputMessage(bool value) { showInputMessage = value; }
        [System.Runtime.CompilerServices.SpecialName]
        internal ValidationType GetValidationType() { return validationType; }
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetValidationType(ValidationType value) { validationType = value; }
        /// <summary>
        /// Returns true and copies the values when the active cell's validation differs from what
        /// is stored, and returns false and changes nothing when they are the same.
        /// </summary>
        internal bool UpdateFromValidator(WorkbookSetContext context)
        {
            SelectionState validator = context.GetCommandManager().ActiveValidator;
            ValidationType currentType;
            ValidationOperator currentOperator;
            ValidationAlertStyle currentAlertStyle;
            bool currentIgnoreBlank;
            bool currentInCellDropdown;
            bool currentShowInputMessage;
            bool currentShowError;
            string currentFormula1;
            string currentFormula2;
            string currentInputTitle;
            string currentInputMessage;
            string currentErrorTitle;
            string currentErrorMessage;
            // Only the active cell is consulted, even when the selection spans more cells.
            if (validator.HasSelectionRange && validator.ActiveCellRange.HasValidation)
            {
                IValidation validation = validator.ActiveCellRange.Validation;
                currentType = validation.Type;
                currentOperator = validation.Operator;
                currentAlertStyle = validation.AlertStyle;
                currentIgnoreBlank = validation.IgnoreBlank;
                currentInCellDropdown = validation.InCellDropdown;
                currentShowInputMessage = validation.ShowInputMessage;
                currentShowError = validation.ShowError;
                currentFormula1 = validation.Formula1;
                currentFormula2 = validation.Formula2;
                currentInputTitle = validation.InputTitle;
                currentInputMessage = validation.InputMessage;
                currentErrorTitle = validation.ErrorTitle;
                currentErrorMessage = validation.ErrorMessage;
            }
            else
            {
                // With no selection or no validation, the comparison uses these values: InputOnly,
                // Default, Stop, every flag true and empty strings.
                currentType = ValidationType.InputOnly;
                currentOperator = ValidationOperator.Default;
                currentAlertStyle = ValidationAlertStyle.Stop;
                currentIgnoreBlank = true;
                currentInCellDropdown = true;
                currentShowInputMessage = true;
                currentShowError = true;
                currentFormula1 = "";
                currentFormula2 = "";
                currentInputTitle = "";
                currentInputMessage = "";
                currentErrorTitle = "";
                currentErrorMessage = "";
            }
            // Strings are compared by value. A fresh instance holds null strings, which differ
            // from the empty defaults, so the first call always returns true.
            if (currentType == this.GetValidationType() && currentOperator == this.GetValidationOperator() && currentAlertStyle == this.GetAlertStyle() && currentIgnoreBlank == this.GetIgnoreBlank() && currentInCellDropdown == this.GetInCellDropdown() && currentShowInputMessage == this.GetShowInputMessage() && currentShowError == this.GetShowError() && currentFormula1 == this.GetFormula1() && currentFormula2 == this.GetFormula2() && currentInputTitle == this.GetInputTitle() && currentInputMessage == this.GetInputMessage() && currentErrorTitle == this.GetErrorTitle() && currentErrorMessage == this.GetErrorMessage()) return false;
            this.SetValidationType(currentType);
            this.SetValidationOperator(currentOperator);
            this.SetAlertStyle(currentAlertStyle);
            this.SetIgnoreBlank(currentIgnoreBlank);
            this.SetInCellDropdown(currentInCellDropdown);
            this.SetShowInputMessage(currentShowInputMessage);
            this.SetShowError(currentShowError);
            this.SetFormula1(currentFormula1);
            this.SetFormula2(currentFormula2);
            this.SetInputTitle(currentInputTitle);
            this.SetInputMessage(currentInputMessage);
            this.SetErrorTitle(currentErrorTitle);
            this.SetErrorMessage(currentErrorMessage);
            return true;
        }
        /// <summary>
        /// Writes the whole stored rule onto the range, replacing whatever was there before.
        /// </summary>
        internal void ApplyToRange(IRange range)
        {
            // Any existing rule is deleted first, so the rule added next starts from no validation
            // on the range.
            if (range.HasValidation)
                range.Validation.Delete();
            IValidation validation = range.Validation;
            // The type, alert style, operator and formulas go in through Add; the messages and
            // flags are set on the new rule afterwards.
            validation.Add(validationType, alertStyle, validationOperator, formula1, formula2);
            validation.InputTitle = inputTitle;
            validation.InputMessage = inputMessage;
            validation.ErrorTitle = errorTitle;
            validation.ErrorMessage = errorMessage;
            validation.ShowInputMessage = showInputMessage;
            validation.ShowError = showError;
            validation.IgnoreBlank = ignoreBlank;
            validation.InCellDropdown = inCellDropdown;
        }
    }
}
