using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
    internal partial class ResultWriter : FormulaNodes.ResultSink
    {
        /// <summary>
        /// Pushes the whole value into sink. Scalars go straight through. Sheet kinds are first
        /// resolved with ResolveCell, ResolveErrorReference or ResolveRange, and the resolved
        /// object's method_82 then writes into sink. Both cell-grid kinds hand the full grid to
        /// state.AssignCell, and both matrix kinds reduce their matrix to one number through
        /// state.ReadArrayNumber before SetNumber.
        /// </summary>
        internal void Accept(ref CalcEngine.EvalState state, FormulaNodes.ResultSink sink)
        {
            switch (this.GetKind())
            {
                case FormulaNodes.ArgumentKind.Empty2:
                    sink.method_56();
                    return;

                case FormulaNodes.ArgumentKind.Number2:
                    sink.SetNumber(this.NumericValue);
                    return;

                case FormulaNodes.ArgumentKind.Name2:
                    sink.method_47(ref this.struct98_0);
                    return;

                case FormulaNodes.ArgumentKind.Boolean:
                    sink.method_13(this.method_12());
                    return;

                case FormulaNodes.ArgumentKind.ErrorValue:
                    sink.method_42(ref state, this.method_0());
                    return;

                case FormulaNodes.ArgumentKind.SheetCell:
                    this.ResolveCell(ref state).method_82(ref state, sink);
                    return;

                case FormulaNodes.ArgumentKind.Union2:
                    this.ResolveErrorReference(ref state).method_82(ref state, sink);
                    return;

                case FormulaNodes.ArgumentKind.SheetArea:
                    this.ResolveRange(ref state).method_82(ref state, sink);
                    return;

                // Every kind without its own case, like Array2 and ArrayArea below, ends as
                // ValueError.Value, so a new kind is never silently dropped here.
                default:
                    sink.method_42(ref state, ValueError.Value);
                    return;

                // A Reference kind is not read here at all; the sink gets ValueError.Ref instead.
                case FormulaNodes.ArgumentKind.Reference:
                    sink.method_42(ref state, ValueError.Ref);
                    return;

                case FormulaNodes.ArgumentKind.Array2:
                    sink.method_42(ref state, ValueError.Value);
                    return;

                case FormulaNodes.ArgumentKind.ArrayArea:
                    sink.method_42(ref state, ValueError.Value);
                    return;

                case FormulaNodes.ArgumentKind.CellRef:
                    state.AssignCell(this.CellRange, sink);
                    return;

                case FormulaNodes.ArgumentKind.CellRangeRef:
                    state.AssignCell(this.Cells, sink);
                    return;

                case FormulaNodes.ArgumentKind.NameRef:
                    sink.SetNumber(state.ReadArrayNumber(this.NameRangeValue));
                    return;

                case FormulaNodes.ArgumentKind.NameRangeRef:
                    sink.SetNumber(state.ReadArrayNumber(this.NameValue));
                    return;
            }
        }

        /// <summary>
        /// Grows the area so it reaches at least A_1 rows and A_2 columns past its top-left corner,
        /// and never shrinks it. Only SheetCell and SheetArea qualify. Example: FirstRow 4,
        /// ColStart 2, EndRow 5, ColEnd 2, with A_1 3 and A_2 1, gives EndRow 7 and ColEnd 3. With
        /// A_1 0, EndRow stays 5.
        /// </summary>
        internal bool TryExtend(ref CalcEngine.EvalState state, int A_1, int A_2)
        {
            FormulaNodes.ArgumentKind @enum = this.GetKind();
            if (@enum != FormulaNodes.ArgumentKind.SheetCell && @enum != FormulaNodes.ArgumentKind.SheetArea)
            {
                return false;
            }
            if (@enum == FormulaNodes.ArgumentKind.SheetCell)
            {
                // Prepare turns the single cell into a one-cell SheetArea, so the bounds compared
                // below hold that cell rather than stale values.
                this.Prepare(ref state);
            }
            // If the grown corner falls outside the sheet's valid addresses, false is returned and
            // the bounds are left as they were. A SheetCell has still already become a SheetArea
            // by this point.
            if (!SpreadsheetLimits.IsValidRangeAddress(this.FirstRow, this.ColStart, this.FirstRow + A_1, this.ColStart + A_2))
            {
                return false;
            }
            if (this.FirstRow + A_1 > this.EndRow)
            {
                this.EndRow = this.FirstRow + A_1;
            }
            if (this.ColStart + A_2 > this.ColEnd)
            {
                // The cast to short stays in range only because the address check above has
                // already limited the column.
                this.ColEnd = (short)(this.ColStart + A_2);
            }
            return true;
        }

        /// <summary>
        /// Reads the element at row offset A_1 and column offset A_2 and pushes it into sink. Sheet
        /// areas use GetOffsetCell, cell grids use GetCell(A_1, A_2) with method_33, and matrices
        /// use method_1(A_1, A_2). Scalars and single cells ignore the offsets and give the same
        /// value at every position, so one value is repeated across a whole array walk. Empty calls
        /// method_39 here, where Accept calls method_56.
        /// </summary>
        internal void VisitAt(ref CalcEngine.EvalState state, int A_1, int A_2, FormulaNodes.ResultSink sink)
        {
            switch (this.GetKind())
            {
                case FormulaNodes.ArgumentKind.Empty2:
                    sink.method_39();
                    return;

                case FormulaNodes.ArgumentKind.Number2:
                    sink.SetNumber(this.NumericValue);
                    return;

                case FormulaNodes.ArgumentKind.Name2:
                    // When sink is this writer itself, handing its own struct98_0 back to it is
                    // skipped, because reader and target are the same object.
                    if (sink != this)
                        sink.method_47(ref this.struct98_0);
                    return;

                case FormulaNodes.ArgumentKind.Boolean:
                    sink.method_13(this.method_12());
                    return;

                case FormulaNodes.ArgumentKind.ErrorValue:
                    sink.method_42(ref state, this.method_0());
                    return;

                case FormulaNodes.ArgumentKind.SheetCell:
                    this.ResolveCell(ref state).method_82(ref state, sink);
                    return;

                case FormulaNodes.ArgumentKind.Union2:
                    this.ResolveErrorReference(ref state).method_82(ref state, sink);
                    return;

                case FormulaNodes.ArgumentKind.SheetArea:
                    this.GetOffsetCell(ref state, A_1, A_2).method_82(ref state, sink);
                    return;

                // Kinds without a case leave sink untouched here, whereas Accept reports
                // ValueError.Value for them.
                default:
                    return;

                case FormulaNodes.ArgumentKind.Reference:
                    sink.method_42(ref state, ValueError.Ref);
                    return;

                case FormulaNodes.ArgumentKind.Array2:
                    sink.method_42(ref state, ValueError.Value);
                    return;

                case FormulaNodes.ArgumentKind.ArrayArea:
                    sink.method_42(ref state, ValueError.Value);
                    return;

                case FormulaNodes.ArgumentKind.CellRef:
                    this.CellRange.GetCell(A_1, A_2).method_33(ref state, sink);
                    return;

                case FormulaNodes.ArgumentKind.CellRangeRef:
                    this.Cells.GetCell(A_1, A_2).method_33(ref state, sink);
                    return;

                case FormulaNodes.ArgumentKind.NameRef:
                    sink.SetNumber(this.NameRangeValue.method_1(A_1, A_2));
                    return;

                case FormulaNodes.ArgumentKind.NameRangeRef:
                    sink.SetNumber(this.NameValue.method_1(A_1, A_2));
                    return;
            }
        }

        /// <summary>
        /// Matches VisitAt case for case, except that the three sheet kinds call method_83 on the
        /// resolved object instead of method_82. Any change to one switch has to be made in the
        /// other as well.
        /// </summary>
        internal void VisitAtAlternate(ref CalcEngine.EvalState state, int A_1, int A_2, FormulaNodes.ResultSink sink)
        {
            switch (this.GetKind())
            {
                case FormulaNodes.ArgumentKind.Empty2:
                    sink.method_39();
                    return;

                case FormulaNodes.ArgumentKind.Number2:
                    sink.SetNumber(this.NumericValue);
                    return;

                case FormulaNodes.ArgumentKind.Name2:
                    if (sink != this)
                        sink.method_47(ref this.struct98_0);
                    return;

                case FormulaNodes.ArgumentKind.Boolean:
                    sink.method_13(this.method_12());
                    return;

                case FormulaNodes.ArgumentKind.ErrorValue:
                    sink.method_42(ref state, this.method_0());
                    return;

                case FormulaNodes.ArgumentKind.SheetCell:
                    this.ResolveCell(ref state).method_83(ref state, sink);
                    return;

                case FormulaNodes.ArgumentKind.Union2:
                    this.ResolveErrorReference(ref state).method_83(ref state, sink);
                    return;

                case FormulaNodes.ArgumentKind.SheetArea:
                    this.GetOffsetCell(ref state, A_1, A_2).method_83(ref state, sink);
                    return;

                default:
                    return;

                case FormulaNodes.ArgumentKind.Reference:
                    sink.method_42(ref state, ValueError.Ref);
                    return;

                case FormulaNodes.ArgumentKind.Array2:
                    sink.method_42(ref state, ValueError.Value);
                    return;

                case FormulaNodes.ArgumentKind.ArrayArea:
                    sink.method_42(ref state, ValueError.Value);
                    return;

                case FormulaNodes.ArgumentKind.CellRef:
                    this.CellRange.GetCell(A_1, A_2).method_33(ref state, sink);
                    return;

                case FormulaNodes.ArgumentKind.CellRangeRef:
                    this.Cells.GetCell(A_1, A_2).method_33(ref state, sink);
                    return;

                case FormulaNodes.ArgumentKind.NameRef:
                    sink.SetNumber(this.NameRangeValue.method_1(A_1, A_2));
                    return;

                case FormulaNodes.ArgumentKind.NameRangeRef:
                    sink.SetNumber(this.NameValue.method_1(A_1, A_2));
                    return;
            }
        }

        /// <summary>
        /// Replaces this writer's value with what it refers to, using the writer itself as the
        /// sink. For the three sheet kinds the return value comes from method_80 of the resolved
        /// object. Every other path returns true, and scalars reach default unchanged.
        /// </summary>
        internal bool TryVisit(ref CalcEngine.EvalState state)
        {
            switch (this.GetKind())
            {
                case FormulaNodes.ArgumentKind.SheetCell:
                    return this.ResolveCell(ref state).method_80(ref state, this);

                case FormulaNodes.ArgumentKind.Union2:
                    return this.ResolveErrorReference(ref state).method_80(ref state, this);

                case FormulaNodes.ArgumentKind.SheetArea:
                    return this.ResolveRange(ref state).method_80(ref state, this);

                case FormulaNodes.ArgumentKind.Reference:
                    this.method_42(ref state, ValueError.Ref);
                    return true;

                // Array kinds become ValueError.Value, because a single replacement value cannot
                // be taken from them here.
                case FormulaNodes.ArgumentKind.Array2:
                case FormulaNodes.ArgumentKind.ArrayArea:
                    this.method_42(ref state, ValueError.Value);
                    return true;

                case FormulaNodes.ArgumentKind.CellRef:
                    state.AssignCell(this.CellRange, this);
                    return true;

                case FormulaNodes.ArgumentKind.CellRangeRef:
                    state.AssignCell(this.Cells, this);
                    return true;

                case FormulaNodes.ArgumentKind.NameRef:
                    this.SetNumber(state.ReadArrayNumber(this.NameRangeValue));
                    return true;

                case FormulaNodes.ArgumentKind.NameRangeRef:
                    this.SetNumber(state.ReadArrayNumber(this.NameValue));
                    return true;

                default:
                    return true;
            }
        }

        /// <summary>
        /// Writes the value as text into text. Numbers are formatted through AppendNumber with 15
        /// and the workbook calculator, and booleans come from the calculator's BooleanText. Errors
        /// leave text empty and record the error on state rather than writing error text. Both
        /// cell-grid kinds render the one cell that state.ResolveCell picks.
        /// </summary>
        internal void WriteText(ref CalcEngine.EvalState state, ref CharBuffer text)
        {
            FormulaNodes.ArgumentKind @enum = this.GetKind();
            FormulaNodes.ResultSink class1214;
            switch (@enum)
            {
                case FormulaNodes.ArgumentKind.Empty2:
                    text.SetLength(0);
                    return;

                case FormulaNodes.ArgumentKind.Number2:
                    text.SetLength(0);
                    text.AppendNumber(this.NumericValue, 15, state.GetWorkbookCalculator());
                    return;

                case FormulaNodes.ArgumentKind.Name2:
                    text.Assign(ref this.struct98_0);
                    return;

                case FormulaNodes.ArgumentKind.Boolean:
                    text.SetText(state.GetWorkbookCalculator().BooleanText(this.method_12()));
                    return;

                case FormulaNodes.ArgumentKind.ErrorValue:
                    // The buffer is cleared before the error is recorded, so callers that ignore
                    // the state error see empty text rather than leftover contents.
                    text.SetLength(0);
                    state.set_Error(this.method_0());
                    return;

                case FormulaNodes.ArgumentKind.SheetCell:
                    this.ResolveCell(ref state).method_81(ref state, ref text);
                    return;

                case FormulaNodes.ArgumentKind.Union2:
                    this.ResolveErrorReference(ref state).method_81(ref state, ref text);
                    return;

                case FormulaNodes.ArgumentKind.SheetArea:
                    this.ResolveRange(ref state).method_81(ref state, ref text);
                    return;

                case FormulaNodes.ArgumentKind.Reference:
                    state.set_Error(ValueError.Ref);
                    text.SetLength(0);
                    return;

                case FormulaNodes.ArgumentKind.CellRef:
                    class1214 = state.ResolveCell(this.CellRange);
                    if (class1214 != null)
                    {
                        class1214.method_32(ref state, ref text);
                        return;
                    }
                    // break rather than return: with no resolved cell, control reaches the
                    // trailing ValueError.Value.
                    break;

                case FormulaNodes.ArgumentKind.CellRangeRef:
                    class1214 = state.ResolveCell(this.Cells);
                    if (class1214 != null)
                    {
                        class1214.method_32(ref state, ref text);
                        return;
                    }
                    break;

                case FormulaNodes.ArgumentKind.NameRef:
                    text.SetLength(0);
                    text.AppendNumber(state.ReadArrayNumber(this.NameRangeValue), 15, state.GetWorkbookCalculator());
                    return;

                case FormulaNodes.ArgumentKind.NameRangeRef:
                    text.SetLength(0);
                    text.AppendNumber(state.ReadArrayNumber(this.NameValue), 15, state.GetWorkbookCalculator());
                    return;
            }
            // Reached by CellRef or CellRangeRef when no cell resolves, and by every kind without
            // a case, such as Array2 and ArrayArea. The text buffer is not cleared on this path.
            state.set_Error(ValueError.Value);
        }

        /// <summary>
        /// Returns the current kind and sends an error through A_1. A_2 asks to keep a reference or
        /// array kind as it is. That request is honoured only for SheetArea, the two cell-grid
        /// kinds and the two matrix kinds; every other kind is collapsed by ApplyValueTo first. If
        /// state already carries an error, the writer is left alone and ErrorValue is returned with
        /// the state's error.
        /// </summary>
        internal FormulaNodes.ArgumentKind ResolveKind(ref CalcEngine.EvalState state, out ValueError A_1, bool A_2)
        {
            if (state.IsErrorFree())
            {
                if (A_2)
                {
                    switch (this.GetKind())
                    {
                        case FormulaNodes.ArgumentKind.SheetArea:
                        case FormulaNodes.ArgumentKind.CellRef:
                        case FormulaNodes.ArgumentKind.CellRangeRef:
                        case FormulaNodes.ArgumentKind.NameRef:
                        case FormulaNodes.ArgumentKind.NameRangeRef:
                            break;
                        default:
                            A_2 = false;
                            break;
                    }
                }
                if (!A_2)
                {
                    this.ApplyValueTo(ref state);
                }
                // A_1 takes method_0's error only when method_4 holds. Otherwise it is
                // ValueError.Null, which callers can use as a no-error marker.
                A_1 = (this.method_4() ? this.method_0() : ValueError.Null);
                return this.GetKind();
            }
            A_1 = state.get_Error();
            return FormulaNodes.ArgumentKind.ErrorValue;
        }

        /// <summary>
        /// Boxes the value into a .NET object through BoxCache, so numbers, booleans and errors
        /// come back as double, bool or ValueError. Sheet kinds read the cell at
        /// state.Cursor.Position. Empty and unlisted kinds give null. The loop ends only when some
        /// case returns.
        /// </summary>
        internal object GetValueObject(ref CalcEngine.EvalState state)
        {
            while (true)
            {
                switch (this.GetKind())
                {
                    case FormulaNodes.ArgumentKind.Number2:
                        return BoxCache.BoxDouble(this.NumericValue);
                    case FormulaNodes.ArgumentKind.Name2:
                        return this.struct98_0.ToString();
                    case FormulaNodes.ArgumentKind.Boolean:
                        return BoxCache.BoxBool(this.method_12());
                    case FormulaNodes.ArgumentKind.ErrorValue:
                        return BoxCache.BoxValueError(this.method_0());
                    case FormulaNodes.ArgumentKind.SheetCell:
                        return this.ResolveCell(ref state).GetCellObject(state.Cursor.Position);
                    case FormulaNodes.ArgumentKind.Union2:
                        return this.ResolveErrorReference(ref state).GetCellObject(state.Cursor.Position);
                    case FormulaNodes.ArgumentKind.SheetArea:
                        return this.ResolveRange(ref state).GetCellObject(state.Cursor.Position);
                    case FormulaNodes.ArgumentKind.Reference:
                        return BoxCache.BoxValueError(ValueError.Ref);
                    case FormulaNodes.ArgumentKind.Array2:
                    case FormulaNodes.ArgumentKind.ArrayArea:
                        return BoxCache.BoxValueError(ValueError.Value);
                    case FormulaNodes.ArgumentKind.CellRef:
                        // The first grid cell is copied into this writer through method_33, which
                        // replaces the writer's kind. The continue then boxes that copied value on
                        // the next pass, so the grid is lost from this writer.
                        this.CellRange.GetCell(0).method_33(ref state, this);
                        continue;
                    case FormulaNodes.ArgumentKind.CellRangeRef:
                        this.Cells.GetCell(0).method_33(ref state, this);
                        continue;
                    case FormulaNodes.ArgumentKind.NameRef:
                        return BoxCache.BoxDouble(this.NameRangeValue.method_1(0, 0));
                    case FormulaNodes.ArgumentKind.NameRangeRef:
                        // NameRangeRef reads GetFirstMatrix rather than NameValue directly, while
                        // NameRef reads NameRangeValue.
                        return BoxCache.BoxDouble(this.GetFirstMatrix().method_1(0, 0));
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Narrows the value to row A_1, column A_2 and area A_3. All three are 1-based, and 0
        /// keeps the whole dimension. Negative or NaN inputs fail the first test and give
        /// ValueError.Value. Inputs at or above int.MaxValue give ValueError.Ref, which keeps the
        /// int casts from overflowing.
        /// </summary>
        internal void SetRangeFromNumbers(ref CalcEngine.EvalState state, double A_1, double A_2, double A_3, int A_4)
        {
            if (!(A_1 >= 0 &&
                A_2 >= 0 &&
                A_3 >= 0))
            {
                this.method_42(ref state, ValueError.Value);
                return;
            }
            if (!(A_1 < 2147483647 &&
                A_2 < 2147483647 &&
                A_3 < 2147483647))
            {
                this.method_42(ref state, ValueError.Ref);
                return;
            }
            // Each index becomes 0-based, and an input of 0 becomes -1, which later code reads as
            // the whole dimension. Fractions truncate, so 2.9 picks index 1.
            int num = (int)A_1 - 1;
            int num2 = (int)A_2 - 1;
            int num3 = (int)A_3 - 1;
            // When A_4 is below 3 and GetMaxDimensions reports 1 as its first count, a lone row
            // index is moved to the column. Example: for counts 1 and 5 with A_1 3 and A_2 0, num
            // is 2 and 2 < 5, so num2 becomes 2 and num becomes -1, which selects the third
            // element of the single row.
            if (A_4 < 3)
            {
                int num4 = new int();
                int num5 = new int();
                this.GetMaxDimensions(ref num4, ref num5);
                if (num4 == 1 && num >= 0 && num < num5)
                {
                    num2 = num;
                    num = -1;
                }
            }
            while (true)
            {
                switch (this.GetKind())
                {
                    // Array2 loads the chosen area in place and restarts the switch with num3
                    // reset to 0. That way the area index is not applied a second time and the
                    // loaded area is narrowed by row and column. An area number past AreaCount
                    // gives Ref, and -1 (area 0) falls to the error tail.
                    case FormulaNodes.ArgumentKind.Array2:
                        if (num3 >= this.AreaCount)
                        {
                            this.method_42(ref state, ValueError.Ref);
                            return;
                        }
                        if (num3 < 0)
                        {
                            break;
                        }
                        this.LoadArea(num3);
                        num3 = 0;
                        continue;

                    // A plain number accepts only the first row, column and area, or a whole
                    // dimension. Any larger index gives Ref. An area of 0 (num3 -1) falls through
                    // to the error tail.
                    case FormulaNodes.ArgumentKind.Number2:
                        if (num3 >= 0)
                        {
                            if (num > 0 || num2 > 0 || num3 != 0)
                            {
                                this.method_42(ref state, ValueError.Ref);
                            }
                            return;
                        }
                        break;

                    // A single cell passes only if no row, column or area index goes past the
                    // first. Area 0 (num3 -1) falls through to the error tail.
                    case FormulaNodes.ArgumentKind.SheetCell:
                        if (num > 0 || num2 > 0 || num3 > 0)
                        {
                            this.method_42(ref state, ValueError.Ref);
                            return;
                        }
                        if (num3 == 0)
                        {
                            return;
                        }
                        break;

                    // Narrows the bounds in place and moves the Row/Column cursor to the new
                    // start. Example: FirstRow 10, EndRow 14 and num 2 set Row, FirstRow and
                    // EndRow to 12. num 5 would give 15 > 14 and therefore Ref.
                    case FormulaNodes.ArgumentKind.SheetArea:
                    case FormulaNodes.ArgumentKind.Reference:
                        if (num >= 0)
                        {
                            if (this.FirstRow + num > this.EndRow)
                            {
                                this.method_42(ref state, ValueError.Ref);
                                return;
                            }
                            this.Row = (this.FirstRow = (this.EndRow = this.FirstRow + num));
                        }
                        if (num2 >= 0)
                        {
                            if (this.ColStart + num2 > this.ColEnd)
                            {
                                this.method_42(ref state, ValueError.Ref);
                                return;
                            }
                            this.Column = (this.ColStart = (this.ColEnd = (short)(this.ColStart + num2)));
                        }
                        // A sheet area has only area index 0, so any higher area number gives Ref.
                        if (num3 > 0)
                        {
                            this.method_42(ref state, ValueError.Ref);
                            return;
                        }
                        if (num3 == 0)
                        {
                            // A narrowing that leaves one cell switches SheetArea to SheetCell and
                            // Reference to Union2, so later code sees a single-cell kind.
                            if (this.FirstRow == this.EndRow && this.ColStart == this.ColEnd)
                            {
                                bool original = this.GetKind() == FormulaNodes.ArgumentKind.SheetArea;
                                this.method_18(original ? FormulaNodes.ArgumentKind.SheetCell : FormulaNodes.ArgumentKind.Union2);
                            }
                            return;
                        }
                        break;

                    // Grid and matrix kinds accept area 0 only, and delegate row and column
                    // selection, including -1 for a whole dimension, to SetCellRange or
                    // SetNumberRange.
                    case FormulaNodes.ArgumentKind.CellRef:
                        if (num3 > 0)
                        {
                            this.method_42(ref state, ValueError.Ref);
                            return;
                        }
                        if (num3 == 0)
                        {
                            this.SetCellRange(ref state, this.CellRange, num, num2);
                            return;
                        }
                        break;

                    case FormulaNodes.ArgumentKind.CellRangeRef:
                        if (num3 > 0)
                        {
                            this.method_42(ref state, ValueError.Ref);
                            return;
                        }
                        if (num3 == 0)
                        {
                            this.SetCellRange(ref state, this.Cells, num, num2);
                            return;
                        }
                        break;

                    case FormulaNodes.ArgumentKind.NameRef:
                        if (num3 > 0)
                        {
                            this.method_42(ref state, ValueError.Ref);
                            return;
                        }
                        if (num3 == 0)
                        {
                            this.SetNumberRange(ref state, this.NameRangeValue, num, num2);
                            return;
                        }
                        break;

                    case FormulaNodes.ArgumentKind.NameRangeRef:
                        if (num3 > 0)
                        {
                            this.method_42(ref state, ValueError.Ref);
                            return;
                        }
                        if (num3 == 0)
                        {
                            this.SetNumberRange(ref state, this.NameValue, num, num2);
                            return;
                        }
                        break;
                }

                // Error tail for every case that breaks out. Unless method_4 already holds,
                // method_1 stores ValueError.Value first, and the state then receives method_0's
                // error.
                if (!this.method_4())
                {
                    this.method_1(ValueError.Value);
                }
                state.set_Error(this.method_0());
                return;
            }
        }

        /// <summary>
        /// Selects a value, row, column or block from matrix. A_2 and A_3 must be below Rows and
        /// Columns, and -1 stands for the whole dimension. Example: on a 3x4 matrix, A_2 -1 and A_3
        /// 2 give rows 0..2 and columns 2..2, so the result is a 3x1 block.
        /// </summary>
        internal void SetNumberRange(ref CalcEngine.EvalState state, Matrix2 matrix, int A_2, int A_3)
        {
            int num = A_2;
            int num2 = A_2;
            int num3 = A_3;
            int num4 = A_3;
            if (A_2 < matrix.Rows && A_3 < matrix.Columns)
            {
                // Two real indexes give one number, and the kind becomes Number2 through
                // SetNumber.
                if (A_2 >= 0 && A_3 >= 0)
                {
                    this.SetNumber(matrix.method_1(A_2, A_3));
                    return;
                }
                if (A_2 == -1)
                {
                    num = 0;
                    num2 = matrix.Rows - 1;
                }
                if (A_3 == -1)
                {
                    num3 = 0;
                    num4 = matrix.Columns - 1;
                }
                // When matrix is this writer's own NameRangeValue, the window is narrowed in
                // place. Going through EnsureNumberGrid would call Allocate on the very matrix
                // that is about to be read.
                if (object.ReferenceEquals(matrix, this.NameRangeValue))
                {
                    matrix.SetWindow(num, num3, num2 - num + 1, num4 - num3 + 1);
                    return;
                }
                // For a foreign matrix, EnsureNumberGrid sizes this writer's own matrix and
                // switches the kind to NameRef before the block is copied in.
                this.EnsureNumberGrid(num2 - num + 1, num4 - num3 + 1).CopyBlockFrom(matrix, num, num3, num2, num4);
                return;
            }
            this.method_42(ref state, ValueError.Ref);
        }

        /// <summary>
        /// The cell-grid counterpart of SetNumberRange, with the same index rules. Two real indexes
        /// copy one cell into this writer through method_33. A block is compacted in place when A_1
        /// is this writer's own CellRange, and is otherwise copied into a grid from EnsureCellGrid.
        /// </summary>
        internal void SetCellRange(ref CalcEngine.EvalState state, FormulaNodes.ArrayResult A_1, int A_2, int A_3)
        {
            int num = A_2;
            int num2 = A_2;
            int num3 = A_3;
            int num4 = A_3;
            if (A_2 < A_1.Rows() && A_3 < A_1.Columns())
            {
                if (A_2 >= 0 && A_3 >= 0)
                {
                    A_1.GetCell(A_2, A_3).method_33(ref state, this);
                    return;
                }
                if (A_2 == -1)
                {
                    num = 0;
                    num2 = A_1.Rows() - 1;
                }
                if (A_3 == -1)
                {
                    num3 = 0;
                    num4 = A_1.Columns() - 1;
                }
                // Block size in rows and columns. For example, -1 on a grid with 4 rows gives num
                // 0 and num2 3, so num5 is 4.
                int num5 = num2 - num + 1;
                int num6 = num4 - num3 + 1;
                if (object.ReferenceEquals(A_1, this.CellRange))
                {
                    A_1.CompactRange(num, num3, num5, num6);
                    return;
                }
                this.EnsureCellGrid(num5, num6).CopyBlock(A_1, num, num3, num5, num6);
                return;
            }
            this.method_42(ref state, ValueError.Ref);
        }

        /// <summary>
        /// Intersects two reference operands. Both are first converted to area kinds by
        /// ResolveArea, and any error so raised goes to method_41. Operands on different sheets
        /// give ValueError.Value. An empty intersection gives ValueError.Null.
        /// </summary>
        internal void IntersectAreas(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter A_1, FormulaNodes.ResultWriter A_2)
        {
            A_1.ResolveArea(ref state);
            A_2.ResolveArea(ref state);
            if (state.HasError())
            {
                this.method_41(ref state);
                return;
            }
            if (object.ReferenceEquals(A_1.sheet, A_2.sheet))
            {
                int num = A_1.GetCount();
                int num2 = A_2.GetCount();
                if (num == 1 && num2 == 1)
                {
                    // With one area on each side, the overlap is the larger start and the smaller
                    // end in each direction. Example: rows 2..6 with columns 1..3, against rows
                    // 4..9 with columns 3..5, gives rows 4..6 and column 3. The bounds are written
                    // to these state fields just before InitFromSheetArea, which receives only the
                    // sheet and state.
                    state.ReferenceDepth = Math.Max(A_1.FirstRow, A_2.FirstRow);
                    state.RowEnd = Math.Min(A_1.EndRow, A_2.EndRow);
                    state.ArgumentCount = Math.Max(A_1.ColStart, (int)A_2.ColStart);
                    state.ColumnEnd = Math.Min(A_1.ColEnd, (int)A_2.ColEnd);
                    if (state.ReferenceDepth <= state.RowEnd && state.ArgumentCount <= state.ColumnEnd)
                    {
                        this.InitFromSheetArea(A_1.sheet, ref state);
                        return;
                    }
                    this.method_42(ref state, ValueError.Null);
                    return;
                }
                else
                {
                    // Every area of A_1 is tested against every area of A_2. When ExpandToInclude
                    // returns true, struct2, as changed by that call, is kept as a hit. The first
                    // hit stays in the local @struct, so the common single-hit case allocates
                    // nothing.
                    int num3 = 0;
                    CellRange @struct = default(CellRange);
                    CellRange struct2;
                    CellRange struct3;
                    for (int i = 0; i < num; i++)
                    {
                        for (int j = 0; j < num2; j++)
                        {
                            A_1.GetElement(out struct2, i);
                            A_2.GetElement(out struct3, j);
                            if (struct2.ExpandToInclude(struct3))
                            {
                                int num4 = num3;
                                // checked makes the hit count throw OverflowException rather than
                                // wrap.
                                num3 = checked(num4 + 1);
                                if (num4 == 0)
                                {
                                    @struct = struct2;
                                }
                                else
                                {
                                    // From the second hit on, the reusable state.struct96_1 is
                                    // enlarged to exactly num3 slots when it is missing or too
                                    // short. A buffer that is already long enough is reused across
                                    // calls.
                                    if (state.struct96_1 == null || state.struct96_1.Length < num3)
                                    {
                                        CellRange[] array = new CellRange[num3];
                                        // At the second hit the old buffer holds nothing from this
                                        // call, so nothing is copied. That also avoids reading a
                                        // null buffer, and slot 0 is filled from @struct below.
                                        if (num3 != 2)
                                        {
                                            ArrayUtil.CopyElements(state.struct96_1, array, num3 - 1);
                                        }
                                        state.struct96_1 = array;
                                    }
                                    if (num3 == 2)
                                    {
                                        state.struct96_1[0] = @struct;
                                    }
                                    state.struct96_1[num3 - 1] = struct2;
                                }
                            }
                        }
                    }
                    // One hit becomes a plain area. Several become an area list over the shared
                    // buffer, passing num3 because the buffer can be longer than the number of
                    // hits.
                    if (num3 == 1)
                    {
                        this.InitFromArea(A_1.sheet, ref @struct);
                        return;
                    }
                    if (num3 != 0)
                    {
                        this.InitFromArrayAreas(A_1.sheet, state.struct96_1, num3);
                        return;
                    }
                    this.method_42(ref state, ValueError.Null);
                    return;
                }
            }
            this.method_42(ref state, ValueError.Value);
        }

        /// <summary>
        /// True only when method_27 gives a non-null item and method_28 gives the same one by ==.
        /// </summary>
        internal bool HasSameSelection()
        {
            FormulaNodes.ExternalLink.SelectionItem @class = this.ReferenceSource.method_27();
            return @class != null && @class == this.ReferenceSource.method_28();
        }

        /// <summary>
        /// Steps the read position and reports completion, with IsDirty serving as a sticky done
        /// flag. Once it is set, every later call returns true without work. For the single-area
        /// and reference kinds, the resolved object's answer becomes the flag.
        /// </summary>
        internal bool AdvanceArea(ref CalcEngine.EvalState state)
        {
            if (!this.IsDirty)
            {
                switch (this.GetKind())
                {
                    case FormulaNodes.ArgumentKind.SheetCell:
                        return this.IsDirty = this.ResolveCell(ref state).IsUnchangedAtCursor(ref state);

                    case FormulaNodes.ArgumentKind.Union2:
                        return this.IsDirty = this.ResolveErrorReference(ref state).IsUnchangedAtCursor(ref state);

                    case FormulaNodes.ArgumentKind.SheetArea:
                        return this.IsDirty = this.sheet.AdvanceArea(ref state, this);

                    case FormulaNodes.ArgumentKind.Reference:
                        return this.IsDirty = this.ReferenceSource.method_38(ref state, this);

                    // For area lists, each time sheet.AdvanceArea reports the current area
                    // finished, the next area is loaded. When the index reaches AreaCount the walk
                    // is done. A false from sheet.AdvanceArea means the current area still has
                    // cells, so false is returned.
                    case FormulaNodes.ArgumentKind.Array2:
                    case FormulaNodes.ArgumentKind.ArrayArea:
                        while (this.sheet.AdvanceArea(ref state, this))
                        {
                            this.areaIndex = this.areaIndex + 1;
                            if (this.areaIndex == this.AreaCount)
                            {
                                this.IsDirty = true;
                                return true;
                            }
                            // The cursor restarts at the next area's top-left, and the bounds
                            // switch to that area, so sheet.AdvanceArea continues there.
                            this.Row = (this.FirstRow = this.struct96_0[this.areaIndex].Top());
                            this.Column = (this.ColStart = (short)this.struct96_0[this.areaIndex].FirstColumn());
                            this.EndRow = this.struct96_0[this.areaIndex].Bottom();
                            this.ColEnd = (short)this.struct96_0[this.areaIndex].LastColumn();
                        }
                        return false;
                }
                // Kinds without a case have nothing to walk, so the first call already marks them
                // done.
                this.IsDirty = true;
            }
            return true;
        }

        /// <summary>
        /// Returns a cell grid of the requested size that this writer owns. An existing CellRange
        /// is resized rather than replaced, so its storage is reused. The kind becomes CellRef, and
        /// callers fill the cells afterwards.
        /// </summary>
        internal FormulaNodes.ArrayResult EnsureCellGrid(int A_0, int A_1)
        {
            if (this.CellRange != null)
            {
                this.CellRange.Resize(A_0, A_1);
            }
            else
            {
                this.CellRange = new FormulaNodes.ArrayResult(A_0, A_1);
            }
            this.method_18(FormulaNodes.ArgumentKind.CellRef);
            return this.CellRange;
        }

        /// <summary>
        /// Number-matrix counterpart of EnsureCellGrid. It reuses NameRangeValue through Allocate
        /// when present and switches the kind to NameRef.
        /// </summary>
        internal Matrix2 EnsureNumberGrid(int A_0, int A_1)
        {
            if (this.NameRangeValue != null)
            {
                this.NameRangeValue.Allocate(A_0, A_1);
            }
            else
            {
                this.NameRangeValue = new Matrix2(A_0, A_1);
            }
            this.method_18(FormulaNodes.ArgumentKind.NameRef);
            return this.NameRangeValue;
        }

        /// <summary>
        /// Makes the value usable as one sheet area. A SheetCell becomes a one-cell SheetArea at
        /// Row/Column. Errors and areas stay as they are, and anything else becomes
        /// ValueError.Value.
        /// </summary>
        internal void Prepare(ref CalcEngine.EvalState state)
        {
            switch (this.GetKind())
            {
                case FormulaNodes.ArgumentKind.ErrorValue:
                case FormulaNodes.ArgumentKind.SheetArea:
                    return;
                case FormulaNodes.ArgumentKind.SheetCell:
                    this.EndRow = (this.FirstRow = this.Row);
                    this.ColEnd = (this.ColStart = this.Column);
                    this.method_18(FormulaNodes.ArgumentKind.SheetArea);
                    return;
                default:
                    this.method_42(ref state, ValueError.Value);
                    return;
            }
        }

        /// <summary>
        /// Converts the value to a plain number through EvaluateDouble unless method_5 holds, in
        /// which case it is left unchanged.
        /// </summary>
        internal void SetNumberFromRef(ref CalcEngine.EvalState state)
        {
            if (this.method_5())
            {
                return;
            }
            this.NumericValue = this.EvaluateDouble(ref state);
            this.method_18(FormulaNodes.ArgumentKind.Number2);
        }

        /// <summary>
        /// Same as Prepare, but Array2 is also accepted and ArrayArea is turned into Array2. That
        /// lets IntersectAreas and UnionAreas enumerate areas through GetCount and GetElement.
        /// Reference and scalar kinds become ValueError.Value.
        /// </summary>
        internal void ResolveArea(ref CalcEngine.EvalState state)
        {
            switch (this.GetKind())
            {
                case FormulaNodes.ArgumentKind.ErrorValue:
                case FormulaNodes.ArgumentKind.SheetArea:
                case FormulaNodes.ArgumentKind.Array2:
                    return;
                case FormulaNodes.ArgumentKind.SheetCell:
                    this.EndRow = (this.FirstRow = this.Row);
                    this.ColEnd = (this.ColStart = this.Column);
                    this.method_18(FormulaNodes.ArgumentKind.SheetArea);
                    return;
                case FormulaNodes.ArgumentKind.ArrayArea:
                    this.method_18(FormulaNodes.ArgumentKind.Array2);
                    return;
                default:
                    this.method_42(ref state, ValueError.Value);
                    return;
            }
        }

        /// <summary>
        /// Produces 1-based row numbers when A_1 is true and column numbers otherwise. A_2 asks for
        /// the full list as a number grid instead of a single number. Multi-area Array2 gives Ref,
        /// and scalars give Value.
        /// </summary>
        internal void FillSeries(ref CalcEngine.EvalState state, bool A_1, bool A_2)
        {
            switch (this.GetKind())
            {
                case FormulaNodes.ArgumentKind.ErrorValue:
                    return;

                case FormulaNodes.ArgumentKind.SheetCell:
                case FormulaNodes.ArgumentKind.Union2:
                    // Single-cell kinds take their one-cell bounds from the Row/Column cursor.
                    this.EndRow = (this.FirstRow = this.Row);
                    this.ColEnd = (this.ColStart = this.Column);
                    break;

                default:
                    this.method_42(ref state, ValueError.Value);
                    return;

                case FormulaNodes.ArgumentKind.SheetArea:
                case FormulaNodes.ArgumentKind.Reference:
                    break;

                case FormulaNodes.ArgumentKind.Array2:
                    this.method_42(ref state, ValueError.Ref);
                    return;
            }
            if (A_1)
            {
                if (!A_2)
                {
                    // A one-row area always gives its own row. Otherwise state.ParseDepth is the
                    // offset inside the area. Example: FirstRow 4, EndRow 6 and ParseDepth 1 give
                    // 6. ParseDepth 3 gives 4+3 = 7 > 6, so NA.
                    if (this.FirstRow == this.EndRow)
                    {
                        this.SetNumber(this.FirstRow + 1);
                        return;
                    }
                    int num = this.FirstRow + state.ParseDepth;
                    if (num <= this.EndRow)
                    {
                        this.SetNumber(num + 1);
                        return;
                    }
                    this.method_42(ref state, ValueError.NA);
                    return;
                }
                else
                {
                    // Fills a column grid with each row's number. Rows 4..6 give the values 5, 6
                    // and 7 at grid rows 0..2.
                    this.EnsureNumberGrid(this.EndRow - this.FirstRow + 1, 1);
                    for (int i = this.FirstRow; i <= this.EndRow; i++)
                    {
                        this.NameRangeValue.method_2(i - this.FirstRow, 0, i + 1);
                    }
                }
            }
            else if (!A_2)
            {
                if (this.ColStart == this.ColEnd)
                {
                    this.SetNumber(this.ColStart + 1);
                    return;
                }
                // Same as the row case, with state.ColumnCursor as the offset inside the column
                // span.
                int num2 = this.ColStart + state.ColumnCursor;
                if (num2 <= this.ColEnd)
                {
                    this.SetNumber(num2 + 1);
                    return;
                }
                this.method_42(ref state, ValueError.NA);
                return;
            }
            else
            {
                // Fills a single-row grid, one 1-based column number per column of the area.
                this.EnsureNumberGrid(1, this.ColEnd - this.ColStart + 1);
                for (int num3 = this.ColStart; num3 <= this.ColEnd; num3++)
                {
                    this.NameRangeValue.method_2(0, num3 - this.ColStart, num3 + 1);
                }
            }
        }

        /// <summary>
        /// Converts the value in place into text held in struct98_0, with kind Name2. Numbers use
        /// the same formatting as WriteText. An error is moved onto the state and leaves empty
        /// text.
        /// </summary>
        internal void WriteToBuffer(ref CalcEngine.EvalState state)
        {
            while (true)
            {
                switch (this.GetKind())
                {
                    case FormulaNodes.ArgumentKind.Empty2:
                        this.struct98_0.SetLength(0);
                        this.method_18(FormulaNodes.ArgumentKind.Name2);
                        return;
                    case FormulaNodes.ArgumentKind.Number2:
                        this.struct98_0.SetLength(0);
                        this.struct98_0.AppendNumber(this.NumericValue, 15, state.GetWorkbookCalculator());
                        this.method_18(FormulaNodes.ArgumentKind.Name2);
                        return;
                    case FormulaNodes.ArgumentKind.Name2:
                        return;
                    case FormulaNodes.ArgumentKind.Boolean:
                        this.struct98_0.SetText(state.GetWorkbookCalculator().BooleanText(this.method_12()));
                        this.method_18(FormulaNodes.ArgumentKind.Name2);
                        return;
                    case FormulaNodes.ArgumentKind.ErrorValue:
                        state.set_Error(this.method_0());
                        this.struct98_0.SetLength(0);
                        this.method_18(FormulaNodes.ArgumentKind.Name2);
                        return;
                    default:
                        // Any other kind is first reduced by ApplyValueTo, and the switch repeats
                        // until the kind is one of the five handled above.
                        this.ApplyValueTo(ref state);
                        continue;
                }
            }
        }

        /// <summary>
        /// Combines two reference operands on the same sheet into one area. struct2 starts as A_1's
        /// first area, and GrowToInclude is applied with each later area of A_1 and then with every
        /// area of A_2. A_1 starts at index 1 so its first area is not applied to itself.
        /// </summary>
        internal void UnionAreas(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter A_1, FormulaNodes.ResultWriter A_2)
        {
            A_1.ResolveArea(ref state);
            A_2.ResolveArea(ref state);
            if (state.HasError())
            {
                this.method_41(ref state);
                return;
            }
            // Operands from different sheets cannot share one area, so they give ValueError.Value.
            if (!object.ReferenceEquals(A_1.sheet, A_2.sheet))
            {
                this.method_42(ref state, ValueError.Value);
                return;
            }
            CellRange struct2;
            CellRange struct3;
            int num = A_1.GetCount();
            A_1.GetElement(out struct2, 0);
            for (int i = 1; i < num; i++)
            {
                A_1.GetElement(out struct3, i);
                struct2.GrowToInclude(struct3);
            }
            num = A_2.GetCount();
            for (int i = 0; i < num; i++)
            {
                A_2.GetElement(out struct3, i);
                struct2.GrowToInclude(struct3);
            }
            this.InitFromArea(A_1.sheet, ref struct2);
        }

        /// <summary>
        /// Gives the worksheet and the current Row/Column, but only for SheetCell or SheetArea with
        /// a worksheet attached. For an area the cursor is returned, not the FirstRow/ColStart
        /// corner. On failure all outputs are reset to null and 0.
        /// </summary>
        internal bool TryGetSheetLocation(out Worksheet2 A_0, out int A_1, out int A_2)
        {
            A_0 = this.sheet.worksheet;
            if (A_0 != null)
            {
                switch (this.GetKind())
                {
                    case FormulaNodes.ArgumentKind.SheetCell:
                        A_1 = this.Row;
                        A_2 = this.Column;
                        return true;

                    case FormulaNodes.ArgumentKind.SheetArea:
                        A_1 = this.Row;
                        A_2 = this.Column;
                        return true;
                }
            }
            A_0 = null;
            A_1 = 0;
            A_2 = 0;
            return false;
        }

        /// <summary>
        /// Builds a worksheet area description: a single cell, one rectangle from the bounds, or a
        /// list for the array kinds. Any other kind, or a missing sheet or worksheet, gives null.
        /// </summary>
        internal Worksheet2.CellArea GetSheetArea()
        {
            if (this.sheet != null)
            {
                Worksheet2 @class = this.sheet.worksheet;
                if (@class != null)
                {
                    FormulaNodes.ArgumentKind @enum = this.GetKind();
                    if (@enum == FormulaNodes.ArgumentKind.SheetCell)
                    {
                        return new Worksheet2.CellArea(@class, this.Row, this.Column);
                    }
                    if (@enum == FormulaNodes.ArgumentKind.SheetArea)
                    {
                        return new Worksheet2.CellArea(@class, new CellRange(this.FirstRow, this.ColStart, this.EndRow, this.ColEnd));
                    }
                    if (@enum == FormulaNodes.ArgumentKind.Array2 || @enum == FormulaNodes.ArgumentKind.ArrayArea)
                    {
                        // The areas are copied into an array of exactly AreaCount, so the result
                        // does not share struct96_0, which can be longer and is reused by this
                        // writer.
                        CellRange[] array = new CellRange[this.AreaCount];
                        ArrayUtil.CopyElements(this.struct96_0, array, this.AreaCount);
                        return new Worksheet2.CellArea.CellAreaList(@class, array);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces the value with area A_0 of its own area list, on the same sheet.
        /// </summary>
        internal void LoadArea(int A_0)
        {
            CellRange struct2;
            this.GetElement(out struct2, A_0);
            this.InitFromArea(this.sheet, ref struct2);
        }

        /// <summary>
        /// Fills this writer's number matrix from a double array, and the kind becomes NameRef
        /// through EnsureNumberGrid. An infinity or NaN (Math.Abs(NaN) fails the &lt;= test) stores
        /// ValueError.Num and stops, leaving later cells as they were. Magnitudes below the
        /// smallest normal double are stored as 0.
        /// </summary>
        public override void SetArray(double[,] numbers)
        {
            int length = numbers.GetLength(0);
            int length2 = numbers.GetLength(1);
            this.EnsureNumberGrid(length, length2);
            for (int i = 0; i < length; i++)
            {
                for (int j = 0; j < length2; j++)
                {
                    double num = numbers[i, j];
                    double num2 = Math.Abs(num);
                    if (!(num2 <= double.MaxValue))
                    {
                        this.method_1(ValueError.Num);
                        return;
                    }
                    if (num2 < 2.2250738585072014E-308)
                    {
                        this.NameRangeValue.method_2(i, j, 0);
                    }
                    else
                    {
                        this.NameRangeValue.method_2(i, j, num);
                    }
                }
            }
        }

        /// <summary>
        /// Fills this writer's cell grid from an object array, element by element. Doubles follow
        /// the same range rules as the other overload, except that tiny values go to method_56
        /// rather than 0. Strings, bools and ValueError keep their type.
        /// </summary>
        public override void SetArray(object[,] values)
        {
            int length = values.GetLength(0);
            int length2 = values.GetLength(1);
            this.EnsureCellGrid(length, length2);
            for (int i = 0; i < length; i++)
            {
                for (int j = 0; j < length2; j++)
                {
                    object value = values[i, j];
                    FormulaNodes.ResultSink @class = this.CellRange.GetCell(i, j);
                    if (value is double)
                    {
                        double num = (double)value;
                        double num2 = Math.Abs(num);
                        if (num2 <= 1.7976931348623157E+308)
                        {
                            if (num2 >= 2.2250738585072014E-308)
                            {
                                @class.SetNumber(num);
                            }
                            else
                            {
                                @class.method_56();
                            }
                        }
                        else
                        {
                            @class.method_1(ValueError.Num);
                        }
                    }
                    else if (value is string)
                    {
                        @class.SetText((string)value);
                    }
                    else if (value is bool)
                    {
                        @class.method_13((bool)value);
                    }
                    else if (value is ValueError)
                    {
                        @class.method_1((ValueError)value);
                    }
                    else
                    {
                        // An element of any other non-null type stores ValueError.Value in that
                        // cell and stops the fill. A null element goes to method_39.
                        if (value != null)
                        {
                            @class.method_1(ValueError.Value);
                            return;
                        }
                        @class.method_39();
                    }
                }
            }
        }

        /// <summary>
        /// Only the kind is reset to Empty2. The grids, matrices and buffers are not cleared here,
        /// so EnsureCellGrid and EnsureNumberGrid can reuse them later.
        /// </summary>
        internal void Reset()
        {
            this.method_18(FormulaNodes.ArgumentKind.Empty2);
        }
    }
}
