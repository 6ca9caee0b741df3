/*
 * Exposes a cell area's data validation, reorders a range's cells for a sort, and reports window
 * pane display settings. RangeValidation looks up the one validation that FindItem finds for the
 * area and throws when there is none or it is mixed. Its setters go through ValidationEditor,
 * which edits the found validation in place or edits a clone, then commits it. RowSorter fills its
 * SortRow array through IntrospectiveSort using its own Compare, and SortRows then walks that
 * order's cycles to move cells, formats, rules and notes while text references are held.
 * ColumnOutline derives its pane count from the split state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SpreadsheetGear;
using SpreadsheetGear.Advanced.Cells;

internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, IPrintable, IWorksheet, ISheet, IValues, ITabStyle, ITab
{
    internal partial class CellArea : IEnumerable, IPrintable, IRange, IHyperlinks
    {
        internal partial class RangeValidation : IValidation
        {
            /// <summary>
            /// Stores only the area; each member looks the validation up again through cellRange,
            /// so no validation settings are kept in this object.
            /// </summary>
            internal RangeValidation(CellArea area)
            {
                this.cellRange = area;
            }

            /// <summary>
            /// The text is produced for the area's Row and Column, so relative references in the
            /// stored formula are rendered as seen from that cell.
            /// </summary>
            public string Formula1
            {
                get
                {
                    // GetValidation throws InvalidOperationException when the area has no
                    // validation or a mixed one, so this getter throws in those cases instead of
                    // returning.
                    DataValidationSet.DataValidation validation = this.GetValidation();
                    if (validation != null)
                    {
                        return validation.GetFormula1Text(this.GetRow(), this.GetColumn());
                    }
                    return "";
                }
            }

            /// <summary>
            /// Uses the same lookup and cell position as Formula1, for the second formula.
            /// CreateFormulaExpression accepts a second formula only for Between and NotBetween
            /// with types other than List, InputOnly and Custom.
            /// </summary>
            public string Formula2
            {
                get
                {
                    DataValidationSet.DataValidation validation = this.GetValidation();
                    if (validation != null)
                    {
                        return validation.GetFormula2Text(this.GetRow(), this.GetColumn());
                    }
                    return "";
                }
            }

            /// <summary>
            /// Reads GetAllowBlank from the area's single validation. Like the other settings
            /// getters, it throws through GetValidation when there is none or it is mixed.
            /// </summary>
            public bool IgnoreBlank
            {
                get
                {
                    DataValidationSet.DataValidation validation = this.GetValidation();
                    if (validation != null)
                    {
                        return validation.GetAllowBlank();
                    }
                    return true;
                }
                set
                {
                    // EnsureAccess checks the area first. The ValidationEditor constructor then
                    // calls GetValidation, so setting a value on an area without one consistent
                    // validation throws.
                    this.EnsureAccess();
                    ValidationEditor editor = new ValidationEditor(this);
                    // Working() is reached only when the value differs. An unchanged value
                    // therefore creates no clone, and Commit, finding no working copy, does
                    // nothing and raises no change event.
                    if (value != editor.Original().GetAllowBlank())
                    {
                        editor.Working().SetAllowBlank(value);
                    }
                    // Commit must follow every edit. Without it, a cloned working copy would never
                    // be placed on the sheet and no change event would be raised.
                    editor.Commit();
                }
            }

            /// <summary>
            /// Reads GetShowDropDown; the setter below follows the same compare, edit and commit
            /// steps as IgnoreBlank.
            /// </summary>
            public bool InCellDropdown
            {
                get
                {
                    DataValidationSet.DataValidation validation = this.GetValidation();
                    if (validation != null)
                    {
                        return validation.GetShowDropDown();
                    }
                    return true;
                }
                set
                {
                    this.EnsureAccess();
                    ValidationEditor editor = new ValidationEditor(this);
                    if (value != editor.Original().GetShowDropDown())
                    {
                        editor.Working().SetShowDropDown(value);
                    }
                    editor.Commit();
                }
            }

            /// <summary>
            /// Reads GetPrompt from the single validation of the area.
            /// </summary>
            public string InputMessage
            {
                get
                {
                    DataValidationSet.DataValidation validation = this.GetValidation();
                    if (validation != null)
                    {
                        return validation.GetPrompt();
                    }
                    return "";
                }
                set
                {
                    this.EnsureAccess();
                    // The length check runs before the comparison, so the string compared and
                    // stored is the one ValidateStringLength returns.
                    value = SpreadsheetLimits.ValidateStringLength(value);
                    ValidationEditor editor = new ValidationEditor(this);
                    if (!value.Equals(editor.Original().GetPrompt()))
                    {
                        editor.Working().SetPrompt(value);
                    }
                    editor.Commit();
                }
            }

            /// <summary>
            /// Reads GetPromptTitle. The setter checks length before comparing, as InputMessage
            /// does.
            /// </summary>
            public string InputTitle
            {
                get
                {
                    DataValidationSet.DataValidation validation = this.GetValidation();
                    if (validation != null)
                    {
                        return validation.GetPromptTitle();
                    }
                    return "";
                }
                set
                {
                    this.EnsureAccess();
                    value = SpreadsheetLimits.ValidateStringLength(value);
                    ValidationEditor editor = new ValidationEditor(this);
                    if (!value.Equals(editor.Original().GetPromptTitle()))
                    {
                        editor.Working().SetPromptTitle(value);
                    }
                    editor.Commit();
                }
            }

            /// <summary>
            /// Operator has no setter; Modify replaces it together with the type, alert style and
            /// formulas.
            /// </summary>
            public ValidationOperator Operator
            {
                get
                {
                    DataValidationSet.DataValidation validation = this.GetValidation();
                    if (validation != null)
                    {
                        return validation.GetOperator();
                    }
                    return ValidationOperator.Default;
                }
            }

            /// <summary>
            /// Reads GetShowErrorMessage. The setter changes it only when the new value differs
            /// from the original's.
            /// </summary>
            public bool ShowError
            {
                get
                {
                    DataValidationSet.DataValidation validation = this.GetValidation();
                    if (validation != null)
                    {
                        return validation.GetShowErrorMessage();
                    }
                    return true;
                }
                set
                {
                    this.EnsureAccess();
                    ValidationEditor editor = new ValidationEditor(this);
                    if (value != editor.Original().GetShowErrorMessage())
                    {
                        editor.Working().SetShowErrorMessage(value);
                    }
                    editor.Commit();
                }
            }

            /// <summary>
            /// Reads GetShowInputMessage. The setter's steps match the other boolean setters.
            /// </summary>
            public bool ShowInputMessage
            {
                get
                {
                    DataValidationSet.DataValidation validation = this.GetValidation();
                    if (validation != null)
                    {
                        return validation.GetShowInputMessage();
                    }
                    return true;
                }
                set
                {
                    this.EnsureAccess();
                    ValidationEditor editor = new ValidationEditor(this);
                    if (value != editor.Original().GetShowInputMessage())
                    {
                        editor.Working().SetShowInputMessage(value);
                    }
                    editor.Commit();
                }
            }

            /// <summary>
            /// Type is read-only here and changes only through Add or Modify.
            /// </summary>
            public ValidationType Type
            {
                get
                {
                    DataValidationSet.DataValidation validation = this.GetValidation();
                    if (validation != null)
                    {
                        return validation.GetValidationType();
                    }
                    return ValidationType.InputOnly;
                }
            }

            /// <summary>
            /// Unlike the settings getters, this asks the sheet's DataValidations whether the
            /// area's cells pass, instead of reading a setting of one validation.
            /// </summary>
            public bool Value
            {
                get
                {
                    this.EnsureAccess();
                    // This bypasses GetValidation, so its no-validation and mixed-validation
                    // checks don't apply here.
                    return this.cellRange.worksheet.DataValidations.AreCellsValid(this.cellRange);
                }
            }

            /// <summary>
            /// Creates a validation only where FindItem finds none, builds its two formula nodes,
            /// places it at the area and raises one change event.
            /// </summary>
            public void Add(ValidationType type, ValidationAlertStyle alertStyle, ValidationOperator op, string formula1, string formula2)
            {
                this.EnsureAccess();
                bool consistent;
                // Only the result matters here: any validation found in the area, consistent or
                // not, makes Add throw.
                DataValidationSet.DataValidation validation = this.cellRange.worksheet.DataValidations.FindItem(this.cellRange, out consistent);
                if (validation != null)
                {
                    throw new InvalidOperationException("Data validation already exists.");
                }
                // Both nodes start null so the finally block can tell which were built. If the
                // first CreateFormulaExpression throws, the second is never built and only
                // non-null nodes get vmethod_49.
                FormulaNodes.FormulaNode firstNode = null;
                FormulaNodes.FormulaNode secondNode = null;
                Worksheet2 worksheet = this.cellRange.worksheet;
                try
                {
                    int row = this.cellRange.Row;
                    int column = this.cellRange.Column;
                    CalculationSettings settings = worksheet.GetFormatter();
                    // Index 1 or 2 selects which formula rule applies. isInternal false means the
                    // type and operator checks run, and text not starting with '=' is parsed as a
                    // literal.
                    firstNode = RangeValidation.CreateFormulaExpression(worksheet, row, column, type, op, formula1, 1, false, settings);
                    secondNode = RangeValidation.CreateFormulaExpression(worksheet, row, column, type, op, formula2, 2, false, settings);
                    validation = new DataValidationSet.DataValidation(this.cellRange.worksheet, type, alertStyle, op, firstNode, secondNode);
                    // The new validation is placed at the area's position first; the change event
                    // is raised only after that succeeds.
                    this.cellRange.worksheet.DataValidations.ApplyItemPosition(validation, this.cellRange);
                    this.cellRange.RaiseChangedEvent();
                }
                finally
                {
                    // CreateFormulaExpression calls AddRef on each node it returns. This block
                    // calls vmethod_49 on each node built here, whether Add finishes or throws.
                    if (firstNode != null)
                    {
                        firstNode.vmethod_49(worksheet.GetCalcEngine());
                    }
                    if (secondNode != null)
                    {
                        secondNode.vmethod_49(worksheet.GetCalcEngine());
                    }
                }
            }

            /// <summary>
            /// Requires one consistent validation already in the area: the editor constructor
            /// throws otherwise, before any formula is parsed.
            /// </summary>
            public void Modify(ValidationType type, ValidationAlertStyle alertStyle, ValidationOperator op, string formula1, string formula2)
            {
                this.EnsureAccess();
                ValidationEditor editor = new ValidationEditor(this);
                this.GetValidation();
                FormulaNodes.FormulaNode firstNode = null;
                FormulaNodes.FormulaNode secondNode = null;
                Worksheet2 worksheet = this.cellRange.worksheet;
                try
                {
                    int row = this.cellRange.Row;
                    int column = this.cellRange.Column;
                    CalculationSettings settings = worksheet.GetFormatter();
                    firstNode = RangeValidation.CreateFormulaExpression(worksheet, row, column, type, op, formula1, 1, false, settings);
                    secondNode = RangeValidation.CreateFormulaExpression(worksheet, row, column, type, op, formula2, 2, false, settings);
                    // MatchesSettings compares the original with the new nodes. When everything
                    // matches, no working copy is made and Commit does nothing, so re-applying
                    // identical settings raises no change event.
                    if (!editor.Original().MatchesSettings(type, alertStyle, op, firstNode, secondNode))
                    {
                        editor.Working().Assign(type, alertStyle, op, firstNode, secondNode);
                    }
                    editor.Commit();
                }
                finally
                {
                    // As in Add, vmethod_49 runs on each built node even when MatchesSettings,
                    // Assign or Commit throws.
                    if (firstNode != null)
                    {
                        firstNode.vmethod_49(worksheet.GetCalcEngine());
                    }
                    if (secondNode != null)
                    {
                        secondNode.vmethod_49(worksheet.GetCalcEngine());
                    }
                }
            }

            /// <summary>
            /// Turns one formula string into a node that has had one AddRef, or returns null for
            /// null or empty text. Text starting with '=', or any text when isInternal is set, is
            /// evaluated as a formula. Other text becomes a number, a date serial, a boolean, or a
            /// constant built from formulaBuffer.
            /// </summary>
            internal static FormulaNodes.FormulaNode CreateFormulaExpression(Worksheet2 worksheet, int row, int column, ValidationType type, ValidationOperator op, string formula, int formulaIndex, bool isInternal, CalculationSettings settings)
            {
                // The switch decides what the type allows: List and Custom take one formula,
                // InputOnly none, and any other type one, or two when the operator is Between or
                // NotBetween.
                bool isList = false;
                bool allowsFirstFormula = true;
                bool allowsSecondFormula = false;
                switch (type)
                {
                    case ValidationType.List:
                        isList = true;
                        break;
                    case ValidationType.InputOnly:
                        allowsFirstFormula = false;
                        break;
                    case ValidationType.Custom:
                        break;
                    default:
                        if (op == ValidationOperator.Between || op == ValidationOperator.NotBetween)
                        {
                            allowsSecondFormula = true;
                        }
                        break;
                }
                // Null or empty text returns before the allowance checks, so an empty second
                // formula is accepted for every type.
                if (formula == null || formula.Length == 0)
                {
                    return null;
                }
                // isInternal skips these checks; Add and Modify always pass false.
                if (!isInternal)
                {
                    // Example: InputOnly with formula1 "5" throws "requires no formulas". A type
                    // outside the switch with Between accepts a formula2, while the same type with
                    // any other operator throws on a non-empty formula2.
                    if (formulaIndex == 1)
                    {
                        if (!allowsFirstFormula)
                        {
                            throw new ArgumentException("Data validation requires no formulas.");
                        }
                    }
                    else if (!allowsSecondFormula)
                    {
                        throw new ArgumentException("Data validation requires only one formula.");
                    }
                }
                // formulaBuffer is a field of the workbook set's context rather than a local, and
                // each branch below fills and reads it before returning.
                WorkbookContext context = worksheet.workbookSet;
                CalcEngine engine = context.calcEngine;
                FormulaNodes.FormulaNode node = null;
                if (formula[0] == '=' || isInternal)
                {
                    ReferenceStyle referenceStyle;
                    // Internal formulas in a non-legacy workbook are always read in A1 style; all
                    // other formulas use the context's reference style.
                    if (isInternal && !worksheet.parentWorkbook.IsLegacyVersion())
                    {
                        referenceStyle = ReferenceStyle.A1;
                    }
                    else
                    {
                        referenceStyle = context.GetReferenceStyle();
                    }
                    // The mode is List for List types and Normal otherwise. The row and column
                    // passed are the area's, so relative references are read from that cell.
                    node = engine.EvaluateFormulaText(settings, formula, worksheet, row, column, isList ? CalcMode2.List : CalcMode2.Normal, referenceStyle, null, CalcEngine.CellLocation.ParseMode.None, true, false, false, false);
                    if (node != null)
                    {
                        // AddRef is taken on the evaluated node before the engine's call stack is
                        // released.
                        node.AddRef();
                        engine.ReleaseCallStack();
                        // For a list whose formula evaluates to a NumericConstantNode, the value
                        // goes into formulaBuffer, the node gets vmethod_49, and an interned
                        // constant is built from the buffer with list separators turned into '\0',
                        // the same form a literal list gets below.
                        if (isList)
                        {
                            FormulaNodes.NumericConstantNode constant = node as FormulaNodes.NumericConstantNode;
                            if (constant != null)
                            {
                                context.formulaBuffer.SetValue(constant.GetValue());
                                node.vmethod_49(engine);
                                context.formulaBuffer.Replace(settings.ListSeparator(), '\0');
                                node = engine.Intern(engine.CreateStructRef(ref worksheet.workbookSet.formulaBuffer, worksheet.parentWorkbook));
                                node.AddRef();
                            }
                        }
                        return node;
                    }
                    // A failed evaluation throws for caller formulas. Internal formulas fall
                    // through and are stored by the literal code below.
                    if (!isInternal)
                    {
                        throw new ArgumentException("Invalid data validation formula.");
                    }
                }
                // Literal path: the whole string is put into formulaBuffer, which both the cursor
                // and CreateStructRef read.
                context.formulaBuffer.SetString(formula);
                if (!isList)
                {
                    // Parsing tries a number, then a date, then a boolean. The first match wins,
                    // and text that matches none leaves node null and becomes a constant at the
                    // end. Example: "12" gives a number node and "abc" a constant from the buffer.
                    FormulaCursor cursor = new FormulaCursor(settings, context.formulaBuffer);
                    cursor.SkipSpaces();
                    cursor.GetPosition();
                    double number = 0d;
                    if (cursor.ParseNumberFlags(ref number, false, false) != FormulaCursor.NumberParseFlags.Invalid)
                    {
                        node = engine.Intern(engine.GetNumber(number));
                    }
                    else
                    {
                        int dateFlags = 0;
                        bool logical;
                        // The date is read with the workbook's Date1904 setting, so the same text
                        // can give different serials in 1900 and 1904 workbooks. It is accepted
                        // only when nothing but spaces follows it.
                        if (cursor.TryParseDateTime(ref number, ref dateFlags, worksheet.parentWorkbook.Date1904, -1))
                        {
                            if (cursor.IsAtEndAfterSpaces())
                            {
                                node = engine.Intern(engine.GetNumber(number));
                            }
                        }
                        else if (cursor.TryParseBoolean(out logical) && cursor.IsAtEndAfterSpaces())
                        {
                            // The boolean node from GetBool is not passed through Intern, unlike
                            // the number nodes.
                            node = engine.GetBool(logical);
                        }
                    }
                }
                else
                {
                    // The limit is checked on the raw text, separators included, so "a,b,c" counts
                    // as 5 characters; 256 or more throws InvalidOperationException.
                    if (context.formulaBuffer.GetLength() > 255)
                    {
                        throw new InvalidOperationException(string.Format("Data Validation lists are limited to {0} characters.", 255));
                    }
                    // Example: with ',' as ListSeparator, "a,b,c" is stored as a, '\0', b, '\0',
                    // c, so the stored list no longer depends on the separator setting.
                    context.formulaBuffer.Replace(settings.ListSeparator(), '\0');
                }
                // Text that parsed as nothing else, and every literal list, ends up as an interned
                // struct ref made from formulaBuffer.
                if (node == null)
                {
                    node = engine.Intern(engine.CreateStructRef(ref worksheet.workbookSet.formulaBuffer, worksheet.parentWorkbook));
                }
                // Every non-null node this method returns has had AddRef called on it once, here
                // or in the formula branch.
                node.AddRef();
                return node;
            }

            /// <summary>
            /// Runs the per-area call once for each area of a multi-area range, then raises a
            /// single change event for the whole range.
            /// </summary>
            public void Delete()
            {
                this.EnsureAccess();
                for (int i = 0; i < this.cellRange.GetAreaCount(); ++i)
                {
                    CellRange area = this.cellRange.GetArea(i);
                    this.cellRange.worksheet.SetColumnWidths(area.Top(), area.FirstColumn(), area.Bottom(), area.LastColumn());
                }
                this.cellRange.RaiseChangedEvent();
            }

            /// <summary>
            /// Every public member of RangeValidation calls this or GetValidation first, and
            /// GetValidation calls EnsureValid itself.
            /// </summary>
            internal void EnsureAccess()
            {
                this.cellRange.EnsureValid();
            }

            /// <summary>
            /// Never returns null: a missing validation and one FindItem reports as not consistent
            /// both throw InvalidOperationException.
            /// </summary>
            internal DataValidationSet.DataValidation GetValidation()
            {
                CellArea area = this.cellRange;
                area.EnsureValid();
                bool consistent;
                DataValidationSet.DataValidation validation = area.worksheet.DataValidations.FindItem(area, out consistent);
                if (validation == null)
                {
                    throw new InvalidOperationException("Range does not contain data validation.");
                }
                if (!consistent)
                {
                    throw new InvalidOperationException("Range does not contain consistent data validation.");
                }
                return validation;
            }

            /// <summary>
            /// Column and row of the area, used only to render formula text from that cell.
            /// </summary>
            private int GetColumn()
            {
                return this.cellRange.Column;
            }

            private int GetRow()
            {
                return this.cellRange.Row;
            }

            /// <summary>
            /// A struct used as a local within one setter or Modify call. It keeps the validation
            /// found at construction and makes a working copy only when first asked for one. The
            /// caller must keep calling methods on the same local, so the working field set by
            /// Working() is the one Commit sees.
            /// </summary>
            private struct ValidationEditor
            {
                private RangeValidation validation;
                private DataValidationSet.DataValidation original;
                private DataValidationSet.DataValidation working;

                /// <summary>
                /// GetValidation runs here, so building an editor throws when the area has no
                /// single consistent validation.
                /// </summary>
                internal ValidationEditor(RangeValidation validation)
                {
                    this.validation = validation;
                    this.original = validation.GetValidation();
                    this.working = null;
                }

                internal DataValidationSet.DataValidation Original()
                {
                    return this.original;
                }

                /// <summary>
                /// The first call decides between editing in place and editing a copy; later calls
                /// return the same object. If HasRangesIn is true for the area, the original itself
                /// is returned; otherwise a Clone is edited.
                /// </summary>
                internal DataValidationSet.DataValidation Working()
                {
                    if (this.working == null)
                    {
                        this.working = this.original;
                        if (!this.working.HasRangesIn(this.validation.cellRange))
                        {
                            this.working = this.working.Clone();
                        }
                    }
                    return this.working;
                }

                /// <summary>
                /// With no working copy, nothing happens. A clone is installed by calling Delete on
                /// the area and then ApplyItemPosition there; an in-place edit needs only the
                /// change event.
                /// </summary>
                internal void Commit()
                {
                    if (this.working != null)
                    {
                        CellArea area = this.validation.cellRange;
                        if (!ReferenceEquals(this.working, this.original))
                        {
                            this.validation.Delete();
                            area.worksheet.DataValidations.ApplyItemPosition(this.working, this.validation.cellRange);
                        }
                        area.RaiseChangedEvent();
                    }
                }
            }
        }

        /// <summary>
        /// Flags, so members combine bitwise: Primary | Secondary is 3. ColumnsOnly and RowsOnly
        /// are aliases of those same bits, not new values.
        /// </summary>
        [Flags]
        internal enum RangeKind
        {
            Primary = 1,
            Secondary = 2,
            /// <summary>Entire columns (the Columns view).</summary>
            ColumnsOnly = Primary,
            /// <summary>Entire rows (the Rows view).</summary>
            RowsOnly = Secondary,
        }
    }

    /// <summary>
    /// Holds one offset into the sorted range: a row offset in a row sort and a column offset in a
    /// column sort. An array of them is the sort order, where entry i names the offset whose cells
    /// end up at position i.
    /// </summary>
    internal struct SortRow
    {
        private int index;

        internal SortRow(int index, RowSorter sorter)
        {
            this.index = index;
        }

        internal int GetIndex()
        {
            return this.index;
        }

        /// <summary>
        /// While the order is applied, each position is marked as done by setting it to its own
        /// offset.
        /// </summary>
        internal void SetIndex(int index)
        {
            this.index = index;
        }

        /// <summary>
        /// Serves both as the comparer handed to IntrospectiveSort and as the object that applies
        /// the resulting order to the sheet.
        /// </summary>
        internal class RowSorter : IComparer<SortRow>
        {
            private SortScratch scratch;
            private Worksheet2 worksheet;
            private CellRange range;
            private SortRow[] rows;
            private SortOrientation orientation;
            private bool caseSensitive;
            private SortKey[] keys;

            internal RowSorter(Worksheet2 worksheet, CellRange range, SortOrientation orientation, bool caseSensitive, SortKey[] keys)
            {
                this.worksheet = worksheet;
                // The range is clamped to the used range before anything is sized from it, so rows
                // gets one entry per used row or column, not one per row of the requested range.
                worksheet.ClampToUsedRange(ref range);
                this.range = range;
                this.orientation = orientation;
                this.caseSensitive = caseSensitive;
                // With no keys, one key is used: offset 0, ascending, normal data, which is the
                // first column of a row sort or the first row of a column sort.
                if (keys == null || keys.Length == 0)
                {
                    keys = new SortKey[] { new SortKey(0, SortOrder.Ascending, SortDataOption.Normal) };
                }
                this.keys = keys;
                // One SortScratch is created per sorter and reused by every Compare call, which
                // overwrites its buffers.
                this.scratch = new SortScratch();
                // The entries stay at their default until SortRows fills them with offsets.
                this.rows = new SortRow[orientation == SortOrientation.Rows ? this.range.RowCount() : this.range.ColumnCount()];
            }

            /// <summary>
            /// Gives indexed access to the order array that SortRows sorts and applies.
            /// </summary>
            internal SortRow this[int index]
            {
                get
                {
                    return this.rows[index];
                }
                set
                {
                    this.rows[index] = value;
                }
            }

            private SortScratch GetScratch()
            {
                return this.scratch;
            }

            /// <summary>
            /// Compares two offsets key by key, and the first key that tells them apart decides. In
            /// a row sort each key's Key is a column offset and x and y are row offsets; a column
            /// sort swaps these roles. Errors go last in either direction, and a full tie falls
            /// back to first - second.
            /// </summary>
            int IComparer<SortRow>.Compare(SortRow x, SortRow y)
            {
                int first = x.GetIndex();
                int second = y.GetIndex();
                SortKey[] sortKeys = this.keys;
                Worksheet2 sheet = this.worksheet;
                CalcEngine engine = sheet.GetCalcEngine();
                RunStore.RunCursor firstCursor = default(RunStore.RunCursor);
                RunStore.RunCursor secondCursor = default(RunStore.RunCursor);
                SortScratch buffers = null;
                for (int i = 0; i < sortKeys.Length; ++i)
                {
                    RunStore firstRuns;
                    RunStore secondRuns;
                    SortKey sortKey = sortKeys[i];
                    int offset = sortKey.Key;
                    // In a row sort both cells sit in one column, so the second cursor is set from
                    // the first instead of being positioned from scratch.
                    if (this.orientation == SortOrientation.Rows)
                    {
                        firstRuns = secondRuns = sheet.GetColumnRuns(this.range.FirstColumn() + offset);
                        firstCursor.SetPositionOn(firstRuns, this.range.Top() + first);
                        secondCursor.SetFromCursor(firstRuns, ref firstCursor, this.range.Top() + second);
                    }
                    else
                    {
                        // In a column sort the two cells are in different columns, each with its
                        // own RunStore, at the same row top + offset.
                        firstCursor.SetPositionOn(firstRuns = sheet.GetColumnRuns(this.range.FirstColumn() + first), this.range.Top() + offset);
                        secondCursor.SetPositionOn(secondRuns = sheet.GetColumnRuns(this.range.FirstColumn() + second), this.range.Top() + offset);
                    }
                    // Errors come after every non-error value, and the return isn't multiplied by
                    // KeySign, so they stay last in descending sorts too. Two errors tie on this
                    // key and the next key is tried.
                    if (firstCursor.Kind == RunStore.RunKind.Error)
                    {
                        if (secondCursor.Kind == RunStore.RunKind.Error) continue;
                        return 1;
                    }
                    if (secondCursor.Kind == RunStore.RunKind.Error)
                    {
                        return -1;
                    }
                    // The fast paths run only when both cells have the same result type. Differing
                    // types, and text under TextAsNumbers, drop through to the general comparison
                    // below.
                    FilterKind kind = firstRuns.GetResultType(ref firstCursor);
                    if (kind == secondRuns.GetResultType(ref secondCursor))
                    {
                        switch (kind)
                        {
                            case FilterKind.NoBorder:
                            case FilterKind.Thin:
                                {
                                    double firstNumber = firstRuns.runSegments.Items[firstCursor.SegmentIndex].GetNumber(firstRuns, firstCursor.Position);
                                    double secondNumber = secondRuns.runSegments.Items[secondCursor.SegmentIndex].GetNumber(secondRuns, secondCursor.Position);
                                    // The negated test is true when first > second and also when
                                    // either number is NaN, giving KeySign. Example: 7 vs 3
                                    // returns KeySign, 3 vs 7 returns -KeySign, and 4 vs 4 moves
                                    // on to the next key.
                                    if (!(firstNumber <= secondNumber))
                                    {
                                        return sortKey.KeySign;
                                    }
                                    if (!(secondNumber > firstNumber)) continue;
                                    return -sortKey.KeySign;
                                }
                            case FilterKind.Thick:
                                {
                                    bool firstLogical = firstRuns.runSegments.Items[firstCursor.SegmentIndex].HasBooleanValue(firstRuns, firstCursor.Position);
                                    bool secondLogical = secondRuns.runSegments.Items[secondCursor.SegmentIndex].HasBooleanValue(secondRuns, secondCursor.Position);
                                    // Equal logicals move on. Otherwise first false with second
                                    // true gives -KeySign, so false sorts before true when KeySign
                                    // is positive.
                                    if (firstLogical == secondLogical) continue;
                                    if (!firstLogical)
                                    {
                                        return -sortKey.KeySign;
                                    }
                                    return sortKey.KeySign;
                                }
                            case FilterKind.Medium:
                            case FilterKind.Dotted:
                                // Text takes the fast path only when DataOption is not
                                // TextAsNumbers. Such text goes through the general path so that
                                // it can be coerced first.
                                if (sortKey.DataOption != SortDataOption.TextAsNumbers)
                                {
                                    // The scratch is fetched lazily, only once a comparison needs
                                    // its buffers.
                                    if (buffers == null)
                                    {
                                        buffers = this.GetScratch();
                                    }
                                    // firstText and secondText are passed by ref into GetValueRef
                                    // and reused across Compare calls.
                                    CharBuffer leftText = firstRuns.runSegments.Items[firstCursor.SegmentIndex].GetValueRef(firstRuns, firstCursor.Position, ref buffers.firstText, false);
                                    CharBuffer rightText = secondRuns.runSegments.Items[secondCursor.SegmentIndex].GetValueRef(secondRuns, secondCursor.Position, ref buffers.secondText, false);
                                    // caseSensitive picks CompareCaseSensitive over Compare, both
                                    // from the sheet's formatter. A zero result goes on to the
                                    // next key.
                                    int textResult = this.caseSensitive ? sheet.GetFormatter().CompareCaseSensitive(ref leftText, ref rightText) : sheet.GetFormatter().Compare(ref leftText, ref rightText);
                                    if (textResult == 0) continue;
                                    return textResult * sortKey.KeySign;
                                }
                                break;
                        }
                    }
                    if (buffers == null)
                    {
                        buffers = this.GetScratch();
                    }
                    // General path: both cells are read into the scratch ResultWriters, which
                    // VisitCell overwrites on each call.
                    firstRuns.runSegments.Items[firstCursor.SegmentIndex].VisitCell(firstRuns, firstCursor.Position, buffers.firstValue, false);
                    secondRuns.runSegments.Items[secondCursor.SegmentIndex].VisitCell(secondRuns, secondCursor.Position, buffers.secondValue, false);
                    // With the TextAsNumbers option, text values are coerced from text, using
                    // the workbook's 1904 date setting, before being compared.
                    if (sortKey.DataOption == SortDataOption.TextAsNumbers)
                    {
                        if (buffers.firstValue.method_9())
                        {
                            buffers.firstValue.CoerceFromText(sheet.GetFormatter(), sheet.parentWorkbook.Date1904, FormulaNodes.ResultSink.ValueFlags.Text, -1);
                        }
                        if (buffers.secondValue.method_9())
                        {
                            buffers.secondValue.CoerceFromText(sheet.GetFormatter(), sheet.parentWorkbook.Date1904, FormulaNodes.ResultSink.ValueFlags.Text, -1);
                        }
                    }
                    // The case-sensitive text compare is used only when caseSensitive is set and
                    // method_9 is true for both values. Otherwise CompareWith compares them using
                    // the engine context's State.
                    int result = this.caseSensitive && buffers.firstValue.method_9() && buffers.secondValue.method_9() ? sheet.GetFormatter().CompareCaseSensitive(ref buffers.firstValue.struct98_0, ref buffers.secondValue.struct98_0) : buffers.firstValue.CompareWith(ref engine.Context.State, buffers.secondValue);
                    if (result == 0) continue;
                    return result * sortKey.KeySign;
                }
                // When all keys tie, the earlier offset goes first. For example, offsets 3 and 5
                // give -2, so tied rows keep their relative order.
                return first - second;
            }

            /// <summary>
            /// Returns null and leaves format untouched when both borders already match. Otherwise
            /// format is replaced by an interned copy that carries other's border and has had
            /// method_17 called, and that object is returned so the caller can Drop it after use.
            /// </summary>
            private CellFormat2 MergeCellChain(ref CellFormat2 format, CellFormat2 other)
            {
                if (format.HasSameBorder(other))
                {
                    return null;
                }
                Workbook2 workbook = format.Manager();
                // TakeFor and Swap both go through the workbook's method_70 object, and the result
                // of Swap, not the copy, is what is kept and returned.
                CellFormat2 copy = workbook.method_70().TakeFor(format);
                copy.CopyBorder(other);
                CellFormat2 interned = workbook.method_70().Swap(copy);
                interned.method_17();
                format = interned;
                return interned;
            }

            /// <summary>
            /// Moving a cell copies the string index of a text cell without a new reference, while
            /// a text cell that is overwritten may let go of its string. So the strings of the
            /// range's text cells are held, one reference per cell, while the cells move; their
            /// counts are put back afterwards, as the same cells hold them in another order.
            /// </summary>
            private Dictionary<int, uint> HoldTexts()
            {
                // For each string index, counts keeps the LockCount seen before this method raised
                // it, recorded only at the first cell with that index. Example: two cells share
                // index 9 with count 1; the dictionary keeps 1 while the count goes to 3.
                Dictionary<int, uint> counts = new Dictionary<int, uint>();
                RunStore.RunFilter cell = default(RunStore.RunFilter);
                Worksheet2.RefBounds[] slots = this.worksheet.SharedStrings.GetSlots();
                // Columns at or past GetColumnCount are not visited, even when the range extends
                // further.
                for (int column = this.range.FirstColumn(); column <= this.range.LastColumn() && column < this.worksheet.GetColumnCount(); ++column)
                {
                    RunStore runs = this.worksheet.GetColumnRuns(column);
                    for (int row = this.range.Top(); row <= this.range.Bottom(); ++row)
                    {
                        if (runs.IsFlagged(ref cell, row) && cell.Kind == RunStore.RunKind.Text)
                        {
                            if (!counts.ContainsKey(cell.Index))
                            {
                                counts.Add(cell.Index, slots[cell.Index].LockCount);
                            }
                            slots[cell.Index].LockCount++;
                        }
                    }
                }
                return counts;
            }

            /// <summary>
            /// Computes the order, gathers notes and rules to carry along, then applies the order
            /// cycle by cycle. Returns whether any cell move or copy reported a change. shapesMoved
            /// is set to true when a note moves and is otherwise left as passed in.
            /// </summary>
            internal bool SortRows(ref bool shapesMoved)
            {
                SortRow[] order = this.rows;
                // With an active auto-filter, a row sort only reorders rows inside the runs
                // returned by TryFindNextRowRunForward. Positions for which IsRowHiddenFlag is
                // set keep their own index.
                if (this.worksheet.IsAutoFilterActive() && this.orientation == SortOrientation.Rows)
                {
                    // Each run from TryFindNextRowRunForward is searched for from one past the
                    // previous run's end up to Bottom and adds its rows as offsets. So
                    // order[0..count) holds only rows inside runs, and only those are sorted.
                    int count = 0;
                    int runStart = 0;
                    int runEnd = this.range.Top() - 1;
                    while (this.worksheet.TryFindNextRowRunForward(runEnd + 1, this.range.Bottom(), ref runStart, ref runEnd))
                    {
                        while (runStart <= runEnd)
                        {
                            order[count++].index = runStart++ - this.range.Top();
                        }
                    }
                    IntrospectiveSort.SortSegment<SortRow>(order, 0, count, this, true);
                    // Filling from the end: a hidden position keeps its own offset, and every
                    // other position takes the last sorted entry not yet used. Example: offsets 0,
                    // 1, 2 with 1 hidden and sorted [2, 0]: position 2 takes 0, position 1 keeps
                    // 1, position 0 takes 2, giving [2, 1, 0].
                    int position = this.rows.Length;
                    while (position-- > 0)
                    {
                        if (this.worksheet.IsRowHiddenFlag(this.range.Top() + position))
                        {
                            this.rows[position].index = position;
                            continue;
                        }
                        this.rows[position] = this.rows[--count];
                    }
                }
                else
                {
                    // Without an active filter every position takes part: the order starts as
                    // 0..n-1 and is then sorted whole.
                    for (int i = 0; i < order.Length; ++i)
                    {
                        order[i].index = i;
                    }
                    IntrospectiveSort.SortSegment<SortRow>(order, 0, order.Length, this, true);
                }
                Dictionary<CellPosition, ShapeNote> notes = null;
                // Notes are collected before any cell moves and keyed by cell position, so the
                // lookups below use each source's original position.
                if (this.worksheet.shapes != null)
                {
                    this.worksheet.shapes.CollectNotes(ref this.range, ref notes, this.orientation == SortOrientation.Rows);
                }
                // Only rules lying entirely inside the range are carried along, indexed by their
                // offset in the range. In a row sort they must also be exactly one row tall, and in
                // a column sort exactly one column wide.
                ConditionalRule[] rules = null;
                // When two items of Hyperlinks2 qualify at the same offset, the later one
                // overwrites the earlier in rules. A sort on a range holding no qualifying item
                // leaves rules null.
                for (int i = 0; i < this.worksheet.Hyperlinks2.GetCount(); ++i)
                {
                    ConditionalRule rule = this.worksheet.Hyperlinks2.GetAt(i);
                    CellRange ruleRange = rule.GetRange();
                    if (!this.range.ContainsRange(ruleRange)) continue;
                    if (this.orientation == SortOrientation.Rows)
                    {
                        if (ruleRange.RowCount() != 1) continue;
                        if (rules == null)
                        {
                            rules = new ConditionalRule[this.range.RowCount()];
                        }
                        rules[ruleRange.Top() - this.range.Top()] = rule;
                        continue;
                    }
                    if (ruleRange.ColumnCount() != 1) continue;
                    if (rules == null)
                    {
                        rules = new ConditionalRule[this.range.ColumnCount()];
                    }
                    rules[ruleRange.FirstColumn() - this.range.FirstColumn()] = rule;
                }
                // Texts are held after the order is final and before the first cell moves; their
                // counts are put back only after the last cycle.
                Dictionary<int, uint> heldTexts = this.HoldTexts();
                RunStore.RunFilter[] saved = null;
                CellFormat2[] savedFormats = null;
                bool prepared = false;
                bool changed = false;
                // Each position whose entry isn't already its own offset starts a cycle. Entries
                // visited are reset to their own offset, so later positions in the same cycle are
                // skipped. Example with order [2, 0, 1]: position 0 is saved, offset 2 moves to 0,
                // offset 1 moves to 2, and the saved cells land at 1.
                for (int i = 0; i < order.Length; ++i)
                {
                    if (order[i].GetIndex() == i) continue;
                    Worksheet2 sheet = this.worksheet;
                    int top = this.range.Top();
                    int left = this.range.FirstColumn();
                    if (this.orientation == SortOrientation.Rows)
                    {
                        int columnCount = this.range.ColumnCount();
                        // Runs once, at the first position that moves. Formats, formula marks and
                        // row flags are handled here for the whole span top + i to Bottom before
                        // the cycle walk resets entries of order, since the format loop reads
                        // order[k - top] for every row of the span. Rows above top + i keep their
                        // place because their entries are their own offsets.
                        if (!prepared)
                        {
                            bool rowFlagsChanged = false;
                            for (int j = 0; j < columnCount; ++j)
                            {
                                int column = left + j;
                                bool beyondData = true;
                                if (column < sheet.columnCellFormats.Length)
                                {
                                    beyondData = false;
                                    int spanStart;
                                    int spanEnd;
                                    CellFormat2 spanFormat;
                                    sheet.columnCellFormats[column].TryGetRange(top + i, out spanStart, out spanEnd, out spanFormat);
                                    // When one format span already reaches Bottom and rowFormatMap
                                    // contains the rows top + i to Bottom, formats aren't
                                    // rewritten; the rows only need their flags cleared if that
                                    // span wraps text.
                                    if (spanEnd >= this.range.Bottom() && sheet.rowFormatMap.ContainsRange(top + i, this.range.Bottom()))
                                    {
                                        if (spanFormat != null && spanFormat.WrapText())
                                        {
                                            rowFlagsChanged = true;
                                        }
                                    }
                                    else
                                    {
                                        // Otherwise a RangeMap starting from the column's default
                                        // is filled row by row with the source row's format given
                                        // the target's border. A format equal to the row's format,
                                        // or to the column's when the row has none, is stored as
                                        // null.
                                        RangeMap map = default(RangeMap);
                                        map.Initialize(sheet.parentWorkbook.method_70(), sheet.columnCellFormats[column].DefaultValue(), SpreadsheetLimits.MaxRowIndex);
                                        for (int k = top + i; k <= this.range.Bottom(); ++k)
                                        {
                                            CellFormat2 source = sheet.GetCellAt(top + order[k - top].GetIndex(), column);
                                            CellFormat2 target = sheet.GetCellAt(k, column);
                                            CellFormat2 merged = this.MergeCellChain(ref source, target);
                                            CellFormat2 inherited = sheet.rowFormatMap[k];
                                            if (inherited == null)
                                            {
                                                inherited = sheet.columnFormatMap.method_1(column);
                                            }
                                            map[k] = !ReferenceEquals(source, inherited) ? source : null;
                                            // A merged copy from MergeCellChain gets Drop once the
                                            // map entry has been set.
                                            if (merged == null) continue;
                                            merged.Drop();
                                        }
                                        sheet.columnCellFormats[column].CopyRangeFrom(ref map, top + i, this.range.Bottom(), top + i, this.range.Bottom());
                                        rowFlagsChanged = true;
                                        map.Clear();
                                    }
                                }
                                // Formulas in the moved rows are marked dirty in each column that
                                // has a store.
                                if (column < sheet.GetColumnCount())
                                {
                                    beyondData = false;
                                    sheet.columnStores[column].MarkFormulasDirty(top + i, this.range.Bottom());
                                }
                                // Columns only increase, so once one is beyond both
                                // columnCellFormats and GetColumnCount, every later column is too,
                                // and the loop stops.
                                if (!beyondData) continue;
                                break;
                            }
                            // Row flags from top + i down are cleared when any format was
                            // rewritten or a wrapping span was found.
                            if (rowFlagsChanged)
                            {
                                sheet.ClearRowFlags(top + i, this.range.Bottom());
                            }
                            prepared = true;
                        }
                        // Allocated once with one slot per column and reused by every cycle.
                        if (saved == null)
                        {
                            saved = new RunStore.RunFilter[columnCount];
                        }
                        int firstRow = top + i;
                        for (int j = 0; j < columnCount; ++j)
                        {
                            // The destination row's cells are read into saved before anything
                            // overwrites them; they hold offset i's cells and land at the cycle's
                            // last target.
                            sheet.GetColumnRuns(left + j).IsFlagged(ref saved[j], firstRow);
                        }
                        int previous = i;
                        int targetRow = firstRow;
                        int next = order[i].GetIndex();
                        while (true)
                        {
                            order[previous].SetIndex(previous);
                            int sourceRow = top + next;
                            // Rules and notes move at every step, including the last one where
                            // next == i, because they are indexed by original offset while offset
                            // i's cells come back from saved.
                            if (rules != null)
                            {
                                ConditionalRule rule = rules[next];
                                if (rule != null)
                                {
                                    rule.SetRow(targetRow);
                                }
                            }
                            if (notes != null)
                            {
                                for (int j = 0; j < columnCount; ++j)
                                {
                                    ShapeNote note;
                                    if (notes.TryGetValue(new CellPosition(sourceRow, left + j), out note))
                                    {
                                        // Only a visible note's shape anchor is shifted. Every
                                        // note found gets its new position and sets shapesMoved.
                                        if (note.Visible)
                                        {
                                            ((DrawingTypes.ShapeImpl)note.Shape).GetAnchor().OffsetRows(targetRow - note.GetColumn());
                                        }
                                        note.SetColumn(targetRow);
                                        shapesMoved = true;
                                    }
                                }
                            }
                            // When next comes back to i, the source is the row already saved, so
                            // no MoveCell is done for it.
                            if (next == i) break;
                            for (int j = 0; j < columnCount; ++j)
                            {
                                RunStore runs = sheet.GetColumnRuns(left + j);
                                // changed becomes true if any MoveCell reports a change.
                                changed |= runs.MoveCell(sourceRow, targetRow);
                            }
                            previous = next;
                            targetRow = sourceRow;
                            next = order[next].GetIndex();
                        }
                        for (int j = 0; j < columnCount; ++j)
                        {
                            // A saved formula cell is written at the final target row and its
                            // calculation entry then moves there, as MoveCell does.
                            sheet.GetColumnRuns(left + j).SetCell(targetRow, ref saved[j], false, false, true);
                            if (saved[j].Kind == RunStore.RunKind.Formula)
                            {
                                saved[j].Slot.ReleaseCell(sheet.GetColumnRuns(left + j), targetRow);
                            }
                        }
                        continue;
                    }
                    // Column sort: the same cycle walk, but each column is copied with
                    // CopyRangeTo, and formats are moved cell by cell, as there is no per-column
                    // format span to rewrite here.
                    int rowCount = this.range.RowCount();
                    if (saved == null)
                    {
                        // saved and savedFormats each get one slot per row of the range and are
                        // reused by every cycle.
                        saved = new RunStore.RunFilter[rowCount];
                        savedFormats = new CellFormat2[rowCount];
                    }
                    int firstColumn = left + i;
                    // TouchBoundary is called on a column's store before its cells are read or
                    // overwritten, for columns that have a store.
                    if (firstColumn < sheet.columnStores.Length)
                    {
                        sheet.columnStores[firstColumn].TouchBoundary(top, this.range.Bottom());
                    }
                    for (int j = 0; j < rowCount; ++j)
                    {
                        sheet.ReadCell(ref saved[j], top + j, firstColumn);
                        CellFormat2 format = sheet.GetCellAt(top + j, firstColumn);
                        // method_17 is called on each saved format; the Drop calls made when the
                        // saved cells are written back pair with it.
                        format.method_17();
                        savedFormats[j] = format;
                    }
                    int previousIndex = i;
                    int targetColumn = firstColumn;
                    int nextIndex = order[i].GetIndex();
                    while (true)
                    {
                        order[previousIndex].SetIndex(previousIndex);
                        int sourceColumn = left + nextIndex;
                        if (rules != null)
                        {
                            ConditionalRule rule = rules[nextIndex];
                            if (rule != null)
                            {
                                rule.SetColumn(targetColumn);
                            }
                        }
                        if (notes != null)
                        {
                            for (int j = 0; j < rowCount; ++j)
                            {
                                ShapeNote note;
                                if (!notes.TryGetValue(new CellPosition(top + j, sourceColumn), out note)) continue;
                                if (note.Visible)
                                {
                                    ((DrawingTypes.ShapeImpl)note.Shape).GetAnchor().OffsetColumns(targetColumn - note.GetRow());
                                }
                                note.SetRow(targetColumn);
                                shapesMoved = true;
                            }
                        }
                        if (nextIndex == i) break;
                        if (sourceColumn < sheet.columnStores.Length)
                        {
                            sheet.columnStores[sourceColumn].TouchBoundary(top, this.range.Bottom());
                        }
                        // Indexing EnsureRowBlocks at targetColumn gives that column's runs, so
                        // the target has a RunStore before the copy.
                        RunStore targetRuns = sheet.EnsureRowBlocks(targetColumn)[targetColumn];
                        // When CopyRangeTo reports a change, changed is set and formula changes
                        // are propagated over rows top to Bottom of the target.
                        if (targetRuns.CopyRangeTo(sheet.GetColumnRuns(sourceColumn), top, top, rowCount, rowCount, false, true, null, false, false, true))
                        {
                            changed = true;
                            targetRuns.PropagateFormulaChanges(top, this.range.Bottom());
                        }
                        // Each moved cell's format is set on the target with the target's border
                        // through MergeCellChain, and any merged copy is dropped after
                        // SetEffectiveCellStyle.
                        for (int j = 0; j < rowCount; ++j)
                        {
                            CellFormat2 source = sheet.GetCellAt(top + j, sourceColumn);
                            CellFormat2 target = sheet.GetCellAt(top + j, targetColumn);
                            CellFormat2 merged = this.MergeCellChain(ref source, target);
                            sheet.SetEffectiveCellStyle(top + j, targetColumn, source);
                            if (merged == null) continue;
                            merged.Drop();
                        }
                        previousIndex = nextIndex;
                        targetColumn = sourceColumn;
                        nextIndex = order[nextIndex].GetIndex();
                    }
                    // Column i's saved cells go to the cycle's last target column. format.Drop
                    // releases whichever format was used; when a merged copy was made,
                    // savedFormats[j] still holds the saved one and is dropped as well, so each
                    // method_17 is paired with one Drop.
                    for (int j = 0; j < rowCount; ++j)
                    {
                        sheet.WriteCell(ref saved[j], top + j, targetColumn, false, false, true);
                        CellFormat2 format = savedFormats[j];
                        CellFormat2 target = sheet.GetCellAt(top + j, targetColumn);
                        CellFormat2 merged = this.MergeCellChain(ref format, target);
                        sheet.SetEffectiveCellStyle(top + j, targetColumn, format);
                        format.Drop();
                        if (merged == null) continue;
                        savedFormats[j].Drop();
                    }
                    // Formula changes are propagated at the final target column only when it has a
                    // store.
                    if (targetColumn >= sheet.columnStores.Length) continue;
                    sheet.columnStores[targetColumn].PropagateFormulaChanges(top, this.range.Bottom());
                }
                // Writing back the counts recorded before any move undoes every increment
                // HoldTexts made, as the same cells still hold the same strings.
                foreach (KeyValuePair<int, uint> held in heldTexts)
                {
                    this.worksheet.SharedStrings.GetSlots()[held.Key].LockCount = held.Value;
                }
                return changed;
            }

            /// <summary>
            /// Reused buffers for Compare: the text pair serves the fast path and the result
            /// writers serve the general path.
            /// </summary>
            private class SortScratch
            {
                internal CharBuffer firstText = CharBuffer.Empty;
                internal CharBuffer secondText = CharBuffer.Empty;
                internal FormulaNodes.ResultWriter firstValue = new FormulaNodes.ResultWriter();
                internal FormulaNodes.ResultWriter secondValue = new FormulaNodes.ResultWriter();
            }
        }
    }

    internal partial class ColumnOutline : IWorksheetWindowInfo, IPanes
    {
        internal ColumnRule ActivePane2;
        internal RowFlags windowOptions;
        internal int GridlineColorId;
        internal ushort WorkbookViewId;
        /// <summary>
        /// Its SplitColumn and SplitRow decide Count: a non-zero value on an axis doubles the
        /// number of panes.
        /// </summary>
        internal SplitState paneSplit;
        private int MinColumn;
        private int TopRow;
        private short frozenColumns;
        internal ShapeRange Selection;
        internal ushort ZoomScale;
        private ColumnRule[] Panes2;
        private Worksheet2 Owner;

        /// <summary>
        /// The index must lie within Count or ArgumentOutOfRangeException is thrown;
        /// GetPaneForIndex then maps it to the pane that is returned.
        /// </summary>
        public IPane this[int index]
        {
            get
            {
                this.CheckWorksheetState();
                if (index < 0 || index >= this.Count)
                {
                    throw new ArgumentOutOfRangeException();
                }
                return this.GetPane(this.GetPaneForIndex(index));
            }
        }

        public IRange ActiveCell
        {
            get
            {
                return this.GetActiveCell();
            }
        }

        public int ActiveCellAreaIndex
        {
            get
            {
                return this.GetActiveCellId();
            }
        }

        public IPane ActivePane
        {
            get
            {
                return this.ActivePane2;
            }
        }

        /// <summary>
        /// Example: a split at both a column and a row gives 2 * 2 = 4 panes, a column split alone
        /// gives 2, and no split gives 1.
        /// </summary>
        public int Count
        {
            get
            {
                return (this.paneSplit.SplitColumn != 0 ? 2 : 1) * (this.paneSplit.SplitRow != 0 ? 2 : 1);
            }
        }

        /// <summary>
        /// The setter checks the worksheet state, then changes the flag and notifies with Layout
        /// only when the value differs, so setting the same value raises nothing.
        /// </summary>
        public bool DisplayFormulas
        {
            get
            {
                return this.GetShowFormulas();
            }
            set
            {
                this.CheckWorksheetState();
                if (this.GetShowFormulas() != value)
                {
                    this.SetShowFormulas(value);
                    this.NotifyChanged(ActivateKind.Layout);
                }
            }
        }

        /// <summary>
        /// Unlike the formulas, headings and outline setters, which notify Layout, a gridline
        /// change notifies with ActivateKind.Gridlines.
        /// </summary>
        public bool DisplayGridlines
        {
            get
            {
                return this.GetShowGridLines();
            }
            set
            {
                this.CheckWorksheetState();
                if (this.GetShowGridLines() != value)
                {
                    this.SetShowGridLines(value);
                    this.NotifyChanged(ActivateKind.Gridlines);
                }
            }
        }

        /// <summary>
        /// Same pattern as DisplayFormulas: only an actual change is stored and reported as a
        /// Layout change.
        /// </summary>
        public bool DisplayHeadings
        {
            get
            {
                return this.GetShowRowColHeaders();
            }
            set
            {
                this.CheckWorksheetState();
                if (this.GetShowRowColHeaders() != value)
                {
                    this.SetShowRowColHeaders(value);
                    this.NotifyChanged(ActivateKind.Layout);
                }
            }
        }

        /// <summary>
        /// Like DisplayHeadings, a changed value is stored and reported with ActivateKind.Layout.
        /// </summary>
        public bool DisplayOutline
        {
            get
            {
                return this.GetShowOutlineSymbols();
            }
            set
            {
                this.CheckWorksheetState();
                if (this.GetShowOutlineSymbols() != value)
                {
                    this.SetShowOutlineSymbols(value);
                    this.NotifyChanged(ActivateKind.Layout);
                }
            }
        }
    }
}
