/*
 * Reads and writes cell values in a RunStore that groups consecutive cells of one kind into runs.
 * The runs are RunSpec entries in runSegments, an array with an unused gap in the middle that
 * FindSegmentIndex and GetKind search around. The values sit in typed stores: numberStore holds
 * numbers, resultSlotStore holds formula slots, and integerStore holds Text indexes into Rows()
 * plus Boolean-kind codes, which carry either a true/false value or an error. Cursor-based readers
 * resolve the kind with GetKind and dispatch to the matching store, handing formula cells to their
 * ResultSlot and text cells to their Rows() entry. Index-based members find the run with
 * FindSegmentIndex and delegate to its RunSpec. Writers go through GetOrAddSlot, which splits,
 * extends or inserts runs so the cell lands in a run of the wanted kind.
 */
using SpreadsheetGear.Advanced.Cells;
using System;
using System.Threading;

internal partial class RunStore : IArraySearch
{
    /// <summary>
    /// Compares the cursor's cell with A_1. Ordered results are -1, 0 or 1. A logical value gives
    /// 2, and an error code gives 3 after the error is recorded on state; both of these come from
    /// the Boolean kind.
    /// </summary>
    internal int method_70(ref CalcEngine.EvalState state, ref double A_1)
    {
        // GetKind has to run first: it may update state.Cursor through its ref parameter, and
        // every branch below indexes its store with state.Cursor.Index.
        RunStore.RunKind kind = this.GetKind(ref state.Cursor);
        switch (kind)
        {
            case RunStore.RunKind.Number:
            {
                return MathHelper.Compare(ref this.numberStore.items[state.Cursor.Index], ref A_1);
            }
            case RunStore.RunKind.Formula:
            {
                return this.resultSlotStore.items[state.Cursor.Index].CompareToDouble(ref state, ref A_1);
            }
            case RunStore.RunKind.Text:
            {
                // For Text cells the integerStore entry is an index into Rows(), not the text
                // itself.
                return this.Rows()[this.integerStore.items[state.Cursor.Index]].CompareGreater(ref state, ref A_1);
            }
            case RunStore.RunKind.Boolean:
            {
                int code = this.integerStore.items[state.Cursor.Index];
                // A Boolean-kind code that is neither true nor false is an error code, which
                // ToValueError turns into a ValueError.
                if (!RunStore.IsTrueOrFalse(code))
                {
                    state.set_Error(RunStore.ToValueError(code));
                    return 3;
                }
                return 2;
            }
            default:
            {
                // A cell with no value compares as zero. For example A_1 = 5 gives -1, A_1 = -2
                // gives 1 and A_1 = 0 gives 0; a NaN A_1 also gives 0, because both tests fail.
                if (!(0 < A_1))
                {
                    return !(0 > A_1) ? 0 : 1;
                }
                else
                {
                    return -1;
                }
            }
        }
    }

    /// <summary>
    /// Compares the cursor's cell with text. Any number gives -1 and any logical value gives 1; an
    /// error code is recorded on state and gives 2. A cell with no value compares as
    /// CharBuffer.Empty.
    /// </summary>
    internal int method_71(ref CalcEngine.EvalState state, ref CharBuffer text)
    {
        RunStore.RunKind kind = this.GetKind(ref state.Cursor);
        if (kind == RunStore.RunKind.Number)
        {
            return -1;
        }
        if (kind != RunStore.RunKind.Formula)
        {
            if (kind == RunStore.RunKind.Text)
            {
                // The Text branch is the only one that needs Sheet(), which the row uses together
                // with state for its own comparison.
                return this.Rows()[this.integerStore.items[state.Cursor.Index]].Compare(this.Sheet(), ref state, ref text);
            }
            else if (kind == RunStore.RunKind.Boolean)
            {
                int code = this.integerStore.items[state.Cursor.Index];
                if (RunStore.IsTrueOrFalse(code))
                {
                    return 1;
                }
                state.set_Error(RunStore.ToValueError(code));
                return 2;
            }
            return CharBuffer.Empty.CompareTo(ref text);
        }
        return this.resultSlotStore.items[state.Cursor.Index].CompareToRef(ref state, ref text);
    }

    /// <summary>
    /// Compares the cursor's cell with a formula node. Each node-side result for Number, Boolean
    /// and empty cells is negated, which flips its sign: a node result of 1 becomes -1. The formula
    /// slot uses its own negated visitor. An error code is recorded on state and returns 1.
    /// </summary>
    internal int method_72(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode node)
    {
        RunStore.RunKind kind = this.GetKind(ref state.Cursor);
        switch (kind)
        {
            case RunStore.RunKind.Number:
            {
                return -node.ReadNumberCount(ref state, ref this.numberStore.items[state.Cursor.Index]);
            }
            case RunStore.RunKind.Formula:
            {
                return this.resultSlotStore.items[state.Cursor.Index].ApplyVisitorNegated(ref state, node);
            }
            case RunStore.RunKind.Text:
            {
                return this.Rows()[this.integerStore.items[state.Cursor.Index]].CompareWithCalc(this.Sheet(), ref state, node);
            }
            case RunStore.RunKind.Boolean:
            {
                int code = this.integerStore.items[state.Cursor.Index];
                if (!RunStore.IsTrueOrFalse(code))
                {
                    state.set_Error(RunStore.ToValueError(code));
                    return 1;
                }
                // IsNonZero picks true or false for the node. This line is reached only after
                // IsTrueOrFalse has ruled out an error code.
                return -node.ReadCountFlagged(ref state, RunStore.IsNonZero(code));
            }
            default:
            {
                return -node.ReadCount(ref state);
            }
        }
    }

    /// <summary>
    /// Compares the cursor's cell with a ResultWriter and negates every writer-side result.
    /// Boolean-kind codes go to CompareErrorCode unchecked, so the writer has to handle both
    /// logical values and error codes.
    /// </summary>
    internal int method_73(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
    {
        RunStore.RunKind kind = this.GetKind(ref state.Cursor);
        switch (kind)
        {
            case RunStore.RunKind.Number:
            {
                return -writer.CompareDouble(ref state, ref this.numberStore.items[state.Cursor.Index]);
            }
            case RunStore.RunKind.Formula:
            {
                return this.resultSlotStore.items[state.Cursor.Index].ApplyCalculatorNegated(ref state, writer);
            }
            case RunStore.RunKind.Text:
            {
                return this.Rows()[this.integerStore.items[state.Cursor.Index]].CompareToCell(this.Sheet(), ref state, writer);
            }
            case RunStore.RunKind.Boolean:
            {
                return -writer.CompareErrorCode(ref state, this.integerStore.items[state.Cursor.Index]);
            }
            default:
            {
                return -writer.CompareToValue(ref state);
            }
        }
    }

    /// <summary>
    /// Has the same shape as method_73, except that numbers go through CompareDoubleRounded and
    /// formula slots through ApplyComparerNegated.
    /// </summary>
    internal int method_74(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
    {
        RunStore.RunKind kind = this.GetKind(ref state.Cursor);
        switch (kind)
        {
            case RunStore.RunKind.Number:
            {
                return -writer.CompareDoubleRounded(ref state, ref this.numberStore.items[state.Cursor.Index]);
            }
            case RunStore.RunKind.Formula:
            {
                return this.resultSlotStore.items[state.Cursor.Index].ApplyComparerNegated(ref state, writer);
            }
            case RunStore.RunKind.Text:
            {
                return this.Rows()[this.integerStore.items[state.Cursor.Index]].CompareToCell(this.Sheet(), ref state, writer);
            }
            case RunStore.RunKind.Boolean:
            {
                return -writer.CompareErrorCode(ref state, this.integerStore.items[state.Cursor.Index]);
            }
            default:
            {
                return -writer.CompareToValue(ref state);
            }
        }
    }

    /// <summary>
    /// NaN returns 0 because both tests fail. Logical values return 2 and error codes return 3, as
    /// in method_70.
    /// </summary>
    internal int method_75(ref CalcEngine.EvalState state)
    {
        RunStore.RunKind kind = this.GetKind(ref state.Cursor);
        switch (kind)
        {
            case RunStore.RunKind.Number:
            {
                double number = this.numberStore.items[state.Cursor.Index];
                if (number > 0)
                {
                    return 1;
                }
                else
                {
                    if (number < 0)
                    {
                        return -1;
                    }
                    return 0;
                }
            }
            case RunStore.RunKind.Formula:
            {
                return this.resultSlotStore.items[state.Cursor.Index].GetSign(ref state);
            }
            // Text cells report their sign through the row's GetNonEmpty.
            case RunStore.RunKind.Text:
            {
                return this.Rows()[this.integerStore.items[state.Cursor.Index]].GetNonEmpty(ref state);
            }
            case RunStore.RunKind.Boolean:
            {
                int code = this.integerStore.items[state.Cursor.Index];
                if (!RunStore.IsTrueOrFalse(code))
                {
                    state.set_Error(RunStore.ToValueError(code));
                    return 3;
                }
                return 2;
            }
            // A cell with no value reports the same 0 as a numeric zero.
            default:
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// Gives the cell's truth value: a number is true when it is nonzero, and a logical value is
    /// true when IsNonZero holds. An error code is recorded on state and falls through to false,
    /// and a cell with no value is false.
    /// </summary>
    internal bool method_76(ref CalcEngine.EvalState state)
    {
        RunStore.RunKind kind = this.GetKind(ref state.Cursor);
        if (kind == RunStore.RunKind.Number)
        {
            return !(this.numberStore.items[state.Cursor.Index] == 0);
        }
        if (kind != RunStore.RunKind.Formula)
        {
            if (kind == RunStore.RunKind.Text)
            {
                return this.Rows()[this.integerStore.items[state.Cursor.Index]].IsTrue(this.Sheet(), ref state);
            }
            else if (kind == RunStore.RunKind.Boolean)
            {
                int code = this.integerStore.items[state.Cursor.Index];
                if (RunStore.IsTrueOrFalse(code))
                {
                    return RunStore.IsNonZero(code);
                }
                state.set_Error(RunStore.ToValueError(code));
            }
            return false;
        }
        return this.resultSlotStore.items[state.Cursor.Index].TryGetBool(ref state);
    }

    /// <summary>
    /// Gives the cell's numeric value. True reads as 1 and false as 0. An error code is recorded on
    /// state and reads as 0, and a cell with no value also reads as 0.
    /// </summary>
    internal double ReadNumber(ref CalcEngine.EvalState state)
    {
        switch (this.GetKind(ref state.Cursor))
        {
            case RunStore.RunKind.Number:
            {
                return this.numberStore.items[state.Cursor.Index];
            }
            case RunStore.RunKind.Formula:
            {
                return this.resultSlotStore.items[state.Cursor.Index].GetNumber(ref state);
            }
            case RunStore.RunKind.Text:
            {
                return this.Rows()[this.integerStore.items[state.Cursor.Index]].GetNumber(this.Sheet(), ref state);
            }
            case RunStore.RunKind.Boolean:
            {
                int code = this.integerStore.items[state.Cursor.Index];
                if (!RunStore.IsTrueOrFalse(code))
                {
                    state.set_Error(RunStore.ToValueError(code));
                }
                else
                {
                    if (RunStore.IsNonZero(code))
                    {
                        return 1;
                    }
                    return 0;
                }
                return 0;
            }
            default:
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// Maps the run kind to an ArgumentKind. The Boolean kind splits by its code into Boolean or
    /// ErrorValue, so callers can tell logical values from errors without reading the value.
    /// </summary>
    internal FormulaNodes.ArgumentKind GetValueType(ref CalcEngine.EvalState state)
    {
        RunStore.RunKind kind = this.GetKind(ref state.Cursor);
        switch (kind)
        {
            case RunStore.RunKind.Number:
            {
                return FormulaNodes.ArgumentKind.Number2;
            }
            case RunStore.RunKind.Formula:
            {
                return this.resultSlotStore.items[state.Cursor.Index].GetResultKind(ref state);
            }
            case RunStore.RunKind.Text:
            {
                return FormulaNodes.ArgumentKind.Name2;
            }
            case RunStore.RunKind.Boolean:
            {
                if (!RunStore.IsTrueOrFalse(this.integerStore.items[state.Cursor.Index]))
                {
                    return FormulaNodes.ArgumentKind.ErrorValue;
                }
                return FormulaNodes.ArgumentKind.Boolean;
            }
            default:
            {
                return FormulaNodes.ArgumentKind.Empty2;
            }
        }
    }

    /// <summary>
    /// Pushes the cell's value onto the evaluation state: it pops the argument, pushes a level,
    /// then writes into state.CurrentNode2(). The write comes after PushLevel so that it targets
    /// the node CurrentNode2 returns at that point.
    /// </summary>
    internal void method_79(ref CalcEngine.EvalState state)
    {
        RunStore.RunKind kind = this.GetKind(ref state.Cursor);
        switch (kind)
        {
            case RunStore.RunKind.Number:
            {
                state.PopArgument();
                state.PushLevel();
                state.CurrentNode2().SetNumber(this.numberStore.items[state.Cursor.Index]);
                return;
            }
            case RunStore.RunKind.Formula:
            {
                // A formula slot is pushed only when IsUnchanged holds. Otherwise the break leaves
                // state with no pop and no push.
                if (this.resultSlotStore.items[state.Cursor.Index].IsUnchanged(ref state))
                {
                    state.PopArgument();
                    state.PushLevel();
                    this.resultSlotStore.items[state.Cursor.Index].WriteValue(ref state, state.CurrentNode2());
                    return;
                }
                break;
            }
            case RunStore.RunKind.Text:
            {
                state.PopArgument();
                state.PushLevel();
                this.Rows()[this.integerStore.items[state.Cursor.Index]].WriteTo(this.Sheet(), state.CurrentNode2());
                return;
            }
            case RunStore.RunKind.Boolean:
            {
                state.PopArgument();
                state.PushLevel();
                state.CurrentNode2().method_10(this.integerStore.items[state.Cursor.Index]);
                return;
            }
            default:
            {
                state.PopArgument();
                state.PushLevel();
                state.CurrentNode2().Reset();
                return;
            }
        }
    }

    /// <summary>
    /// Writes the cell's value to sink and returns true. It returns false only for a formula slot
    /// whose IsUnchanged is false, and then writes nothing.
    /// </summary>
    internal bool method_80(ref CalcEngine.EvalState state, FormulaNodes.ResultSink sink)
    {
        RunStore.RunKind kind = this.GetKind(ref state.Cursor);
        switch (kind)
        {
            case RunStore.RunKind.Number:
            {
                sink.SetNumber(this.numberStore.items[state.Cursor.Index]);
                return true;
            }
            case RunStore.RunKind.Formula:
            {
                if (!this.resultSlotStore.items[state.Cursor.Index].IsUnchanged(ref state))
                {
                    return false;
                }
                this.resultSlotStore.items[state.Cursor.Index].WriteValue(ref state, sink);
                return true;
            }
            case RunStore.RunKind.Text:
            {
                this.Rows()[this.integerStore.items[state.Cursor.Index]].WriteTo(this.Sheet(), sink);
                return true;
            }
            case RunStore.RunKind.Boolean:
            {
                sink.SetCode(ref state, this.integerStore.items[state.Cursor.Index]);
                return true;
            }
            default:
            {
                sink.method_39();
                return true;
            }
        }
    }

    /// <summary>
    /// Renders the cell as text into the caller's buffer.
    /// </summary>
    internal void method_81(ref CalcEngine.EvalState state, ref CharBuffer text)
    {
        RunStore.RunKind kind = this.GetKind(ref state.Cursor);
        switch (kind)
        {
            case RunStore.RunKind.Number:
            {
                // The buffer is cleared first, so the number replaces any earlier contents instead
                // of being appended to them.
                text.Clear();
                text.AppendNumber(this.numberStore.items[state.Cursor.Index], 15, state.GetWorkbookCalculator());
                return;
            }
            case RunStore.RunKind.Formula:
            {
                this.resultSlotStore.items[state.Cursor.Index].WriteText(ref state, ref text);
                return;
            }
            case RunStore.RunKind.Text:
            {
                this.Rows()[this.integerStore.items[state.Cursor.Index]].Load(this.Sheet(), ref text);
                return;
            }
            case RunStore.RunKind.Boolean:
            {
                int code = this.integerStore.items[state.Cursor.Index];
                if (!RunStore.IsTrueOrFalse(code))
                {
                    state.set_Error(RunStore.ToValueError(code));
                    // An error code leaves the buffer at length 0, with the error recorded on
                    // state.
                    text.SetLength(0);
                    return;
                }
                // The true/false wording comes from the workbook calculator's BooleanText, not
                // from a fixed string.
                text.SetText(state.GetWorkbookCalculator().BooleanText(RunStore.IsNonZero(code)));
                return;
            }
            default:
            {
                text.Clear();
                return;
            }
        }
    }

    /// <summary>
    /// Writes the cell's value to sink with no IsUnchanged check, so a formula slot always writes
    /// through WriteValue. Compare method_80.
    /// </summary>
    internal void method_82(ref CalcEngine.EvalState state, FormulaNodes.ResultSink sink)
    {
        RunStore.RunKind kind = this.GetKind(ref state.Cursor);
        switch (kind)
        {
            case RunStore.RunKind.Number:
            {
                sink.SetNumber(this.numberStore.items[state.Cursor.Index]);
                return;
            }
            case RunStore.RunKind.Formula:
            {
                this.resultSlotStore.items[state.Cursor.Index].WriteValue(ref state, sink);
                return;
            }
            case RunStore.RunKind.Text:
            {
                this.Rows()[this.integerStore.items[state.Cursor.Index]].WriteTo(this.Sheet(), sink);
                return;
            }
            case RunStore.RunKind.Boolean:
            {
                sink.SetCode(ref state, this.integerStore.items[state.Cursor.Index]);
                return;
            }
            default:
            {
                sink.method_39();
                return;
            }
        }
    }

    /// <summary>
    /// Same as method_82 except that formulas are written through WriteValueDirect.
    /// </summary>
    internal void method_83(ref CalcEngine.EvalState state, FormulaNodes.ResultSink sink)
    {
        RunStore.RunKind kind = this.GetKind(ref state.Cursor);
        switch (kind)
        {
            case RunStore.RunKind.Number:
            {
                sink.SetNumber(this.numberStore.items[state.Cursor.Index]);
                return;
            }
            case RunStore.RunKind.Formula:
            {
                this.resultSlotStore.items[state.Cursor.Index].WriteValueDirect(ref state, sink);
                return;
            }
            case RunStore.RunKind.Text:
            {
                this.Rows()[this.integerStore.items[state.Cursor.Index]].WriteTo(this.Sheet(), sink);
                return;
            }
            case RunStore.RunKind.Boolean:
            {
                sink.SetCode(ref state, this.integerStore.items[state.Cursor.Index]);
                return;
            }
            default:
            {
                sink.method_39();
                return;
            }
        }
    }

    /// <summary>
    /// This member and the index-based ones that follow take a cell index A_0 instead of the
    /// cursor. They find its run with FindSegmentIndex and pass this and A_0 to that RunSpec.
    /// </summary>
    internal bool VisitCell(int A_0, FormulaNodes.ResultSink sink, bool A_2)
    {
        return this.runSegments.Items[this.FindSegmentIndex(A_0)].VisitCell(this, A_0, sink, A_2);
    }

    internal void AcceptCell(int A_0, FormulaNodes.ResultSink sink)
    {
        this.runSegments.Items[this.FindSegmentIndex(A_0)].NotifyCell(this, A_0, sink);
    }

    internal bool IsCellFlagged(int A_0)
    {
        return this.runSegments.Items[this.FindSegmentIndex(A_0)].IsCellResolved(this, A_0);
    }

    internal bool TryGetNumber(int A_0, ref double A_1, bool A_2)
    {
        return this.runSegments.Items[this.FindSegmentIndex(A_0)].TryGetNumber(this, A_0, ref A_1, A_2);
    }

    internal CharBuffer GetStructValue(int A_0, ref CharBuffer text, bool A_2)
    {
        return this.runSegments.Items[this.FindSegmentIndex(A_0)].GetValueRef(this, A_0, ref text, A_2);
    }

    /// <summary>
    /// Tests the cursor's cell against a criteria match, dispatching on the kind the same way the
    /// readers above do.
    /// </summary>
    internal bool CheckCriteria(ref CalcEngine.EvalState state, ref CalcEngine.CriteriaMatch A_1)
    {
        RunStore.RunKind kind = this.GetKind(ref state.Cursor);
        switch (kind)
        {
            case RunStore.RunKind.Number:
            {
                return A_1.MatchesNumber(ref state, this.numberStore.items[state.Cursor.Index]);
            }
            case RunStore.RunKind.Formula:
            {
                return this.resultSlotStore.items[state.Cursor.Index].Dispatch(ref state, ref A_1);
            }
            case RunStore.RunKind.Text:
            {
                return this.Rows()[this.integerStore.items[state.Cursor.Index]].Relate(this.Sheet(), ref state, ref A_1);
            }
            case RunStore.RunKind.Boolean:
            {
                return RunStore.CheckCriteriaStatic(ref state, ref A_1, this.integerStore.items[state.Cursor.Index]);
            }
            default:
            {
                // A cell with no value matches exactly when A_1.IsCompiled is set.
                return A_1.IsCompiled;
            }
        }
    }

    /// <summary>
    /// Splits a Boolean-kind code: error codes go to MatchesError, and true/false goes to
    /// MatchesNegation with IsNonZero.
    /// </summary>
    private static bool CheckCriteriaStatic(ref CalcEngine.EvalState state, ref CalcEngine.CriteriaMatch A_1, int A_2)
    {
        if (!RunStore.IsTrueOrFalse(A_2))
        {
            return A_1.MatchesError(ref state, RunStore.ToValueError(A_2));
        }
        return A_1.MatchesNegation(ref state, RunStore.IsNonZero(A_2));
    }

    /// <summary>
    /// Returns true for a nonzero number, for text that the row's IsTrue accepts, for a true
    /// logical value and for a cell with no value. Formula cells are handed to
    /// state.TryEvaluateCell with A_1 and writer.
    /// </summary>
    internal bool IsEmpty(ref CalcEngine.EvalState state, int A_1, FormulaNodes.ResultWriter writer)
    {
        RunStore.RunKind kind = this.GetKind(ref state.Cursor);
        switch (kind)
        {
            case RunStore.RunKind.Number:
            {
                return !(this.numberStore.items[state.Cursor.Index] == 0d);
            }
            case RunStore.RunKind.Formula:
            {
                return state.TryEvaluateCell(this, A_1, writer);
            }
            case RunStore.RunKind.Text:
            {
                return this.Rows()[this.integerStore.items[state.Cursor.Index]].IsTrue(this.Sheet(), ref state);
            }
            case RunStore.RunKind.Boolean:
            {
                return RunStore.IsEmptyStatic(ref state, this.integerStore.items[state.Cursor.Index]);
            }
            default:
            {
                return true;
            }
        }
    }

    /// <summary>
    /// Returns the logical value of the code. For an error code it records the error on state and
    /// returns false.
    /// </summary>
    private static bool IsEmptyStatic(ref CalcEngine.EvalState state, int A_1)
    {
        if (RunStore.IsTrueOrFalse(A_1))
        {
            return RunStore.IsNonZero(A_1);
        }
        state.set_Error(RunStore.ToValueError(A_1));
        return false;
    }

    [System.Diagnostics.Conditional("DEBUG")]
    private void ValidateState(ref CalcEngine.EvalState A_0)
    {
    }

    /// <summary>
    /// Copies the cursor's cell into the result slot A_1, converting it to the form that slot needs
    /// for each kind.
    /// </summary>
    internal void StoreValueAtCursor(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot A_1)
    {
        RunStore.RunKind kind = this.GetKind(ref state.Cursor);
        switch (kind)
        {
            case RunStore.RunKind.Number:
            {
                A_1.SetNumberValue(ref state, this.numberStore.items[state.Cursor.Index]);
                return;
            }
            case RunStore.RunKind.Formula:
            {
                this.resultSlotStore.items[state.Cursor.Index].ApplyTo(ref state, ref A_1);
                return;
            }
            case RunStore.RunKind.Text:
            {
                this.Rows()[this.integerStore.items[state.Cursor.Index]].Store(this.Sheet(), ref state, ref A_1);
                return;
            }
            case RunStore.RunKind.Boolean:
            {
                // SetCellFromCode receives state.Book and the raw code, so it handles both logical
                // values and error codes.
                RunStore.SetCellFromCode(state.Book, ref A_1, this.integerStore.items[state.Cursor.Index]);
                return;
            }
            default:
            {
                // The store that WorksheetBase.SetError hands back holds no cell: the error it
                // set (#N/A past an array's end, #REF! for a sheet that is not there) is the value.
                if (!state.IsErrorFree())
                {
                    state.WriteResult(ref A_1);
                    return;
                }
                // With no error pending, a cell with no value leaves A_1 cleared through
                // ClearNumber.
                A_1.ClearNumber(state.Book);
                return;
            }
        }
    }

    internal RunStore.RangeCursor GetCellInfo(int A_0)
    {
        return this.runSegments.Items[this.FindSegmentIndex(A_0)].GetCellInfo(this, A_0);
    }

    internal bool TryGetCellFormat(int A_0, ref RunStore.CellFormat A_1)
    {
        return this.runSegments.Items[this.FindSegmentIndex(A_0)].TryGetCellFormat(this, A_0, ref A_1);
    }

    /// <summary>
    /// Returns the formula node behind cell A_0, or null when A_0 is not inside a formula run. The
    /// loop repeats until it reads a consistent snapshot of the run array and slot array.
    /// </summary>
    internal FormulaNodes.FormulaNode FindReference(int A_0)
    {
        WorkbookContext context;
        RunStore.RunSpec[] segments;
        int segment;
        Worksheet2.ResultSlot[] slots;
        int slot;
        while (true)
        {
            // A null Tables() context ends the lookup at once, before any run is read.
            context = this.Tables();
            if (context == null)
            {
                return null;
            }
            // The full fence keeps the reads of runSegments.Items below from moving ahead of the
            // context read.
            Thread.MemoryBarrier();
            segments = this.runSegments.Items;
            segment = this.FindSegmentIndex(A_0);
            // If runSegments.Items has been replaced since the snapshot, the segment index may
            // belong to another array, so the loop starts over.
            if (segments == this.runSegments.Items)
            {
                // FindSegmentIndex returns the last run that starts at or before A_0, so A_0 can
                // still lie past that run's end; that case, like a non-formula run, has no node.
                if (segments[segment].Kind != RunStore.RunKind.Formula || A_0 > segments[segment].EndIndex())
                {
                    return null;
                }
                slots = this.resultSlotStore.items;
                // The slot index is the run's dataOffset plus A_0's distance from the run start.
                // For example, startIndex 10, dataOffset 40 and A_0 = 13 give slot 43.
                slot = segments[segment].dataOffset + (A_0 - segments[segment].startIndex);
                // A slot beyond the current slot array forces another pass, in the same way as a
                // replaced run array.
                if (slot < slots.Length)
                {
                    break;
                }
            }
        }
        int nodeIndex = slots[slot].GetNodeIndex();
        RunStore.RunBounds[] bounds = context.GetStyleTables();
        // The node index must be inside the table, and that table entry must cover A_0, before its
        // node is returned.
        if (nodeIndex < bounds.Length && bounds[nodeIndex].Contains(A_0))
        {
            FormulaNodes.FormulaNode node = bounds[nodeIndex].method_37();
            if (node != null)
            {
                return node;
            }
        }
        return null;
    }

    internal FormulaNodes.FormulaNode GetReference(int A_0)
    {
        return this.runSegments.Items[this.FindSegmentIndex(A_0)].GetReference(this, A_0);
    }

    internal object GetCellObject(int A_0)
    {
        return this.runSegments.Items[this.FindSegmentIndex(A_0)].GetObjectValue(this, A_0);
    }

    /// <summary>
    /// Stores a number at A_0, flushing magnitudes below the smallest positive normal double to 0.
    /// Infinity and NaN fail the first test and store a #NUM! error instead.
    /// </summary>
    internal void SetNumber(int A_0, double A_1)
    {
        double magnitude = Math.Abs(A_1);
        // Math.Abs(NaN) is NaN, and NaN <= double.MaxValue is false, so NaN takes the error path
        // along with both infinities.
        if (magnitude <= double.MaxValue)
        {
            // For example, 1e-310 is stored as 0, while 2.3e-308 is kept as it is.
            if (magnitude < 2.2250738585072014E-308)
            {
                A_1 = 0;
            }
            this.numberStore[this.GetOrAddSlot<double, RunStore.RunItem>(ref this.numberStore, A_0, RunStore.RunKind.Number, true)] = A_1;
            return;
        }
        this.SetError(A_0, SpreadsheetGear.ValueError.Num);
    }

    /// <summary>
    /// Converts the error with ErrorToByte and stores it as a Boolean-kind code, with change
    /// marking switched on.
    /// </summary>
    internal void SetError(int A_0, SpreadsheetGear.ValueError A_1)
    {
        this.SetErrorCode(A_0, RunStore.ErrorToByte(A_1), true);
    }

    /// <summary>
    /// Writes a raw code into a Boolean-kind slot. A_2 is passed to GetOrAddSlot, which uses it to
    /// mark the change or to split the run.
    /// </summary>
    internal void SetErrorCode(int A_0, int A_1, bool A_2 = true)
    {
        this.integerStore[this.GetOrAddSlot<int, RunStore.RunItem>(ref this.integerStore, A_0, RunStore.RunKind.Boolean, A_2)] = A_1;
    }

    /// <summary>
    /// Unlike SetNumber, this stores A_1 as given, with no range check and no flushing.
    /// </summary>
    internal void SetDouble(int A_0, double A_1, bool A_2)
    {
        this.numberStore[this.GetOrAddSlot<double, RunStore.RunItem>(ref this.numberStore, A_0, RunStore.RunKind.Number, A_2)] = A_1;
    }

    /// <summary>
    /// Writes one cell from a RunFilter, choosing a setter by the filter's kind.
    /// </summary>
    internal void SetCell(int A_0, ref RunStore.RunFilter filter, bool A_2, bool A_3, bool A_4)
    {
        RunStore.RunKind kind = filter.Kind;
        if (kind == RunStore.RunKind.Number)
        {
            this.SetDouble(A_0, filter.Number, A_2);
            return;
        }
        if (kind == RunStore.RunKind.Formula)
        {
            // When A_4 is false, the formula is stored from the filter slot's node through
            // SetReference, with A_3 deciding the reference count and dirty marking. When A_4 is
            // true, the slot struct is copied into the store directly.
            if (!A_4)
            {
                this.SetReference(A_0, filter.Slot.GetNode(this.Tables()), A_2, A_3);
                return;
            }
            this.resultSlotStore[this.GetOrAddSlot<Worksheet2.ResultSlot, RunStore.RunItem>(ref this.resultSlotStore, A_0, RunStore.RunKind.Formula, A_2)] = filter.Slot;
            return;
        }
        else if (kind == RunStore.RunKind.Text)
        {
            // Text cells have their format applied from the filter's index before the index is
            // stored, but only when A_3 is set.
            if (A_3)
            {
                this.Sheet().ApplyFormat(filter.Index, this, A_0);
            }
            this.SetInt(A_0, filter.Index, A_2);
            return;
        }
        else if (kind == RunStore.RunKind.Boolean)
        {
            this.SetErrorCode(A_0, filter.GetCode(), A_2);
            return;
        }
        // Any other kind stores no value; the cell is only passed to SplitAt.
        this.SplitAt(A_0, 1, A_2);
    }

    /// <summary>
    /// Returns the lookup index that cell A_0's formula uses. It first tries to extend the entry of
    /// the cell just before A_0 in the same run, and otherwise allocates a new entry covering only
    /// A_0. A_0 must already be in a Formula run, because the previous cell's slot is read from
    /// resultSlotStore.
    /// </summary>
    internal int GetOrCreateIndex(int A_0, FormulaNodes.FormulaNode node)
    {
        int index;
        int segment;
        RunStore.RunSpec[] segments;
        int dataOffset;
        int offset;
        index = 0;
        segment = this.FindSegmentIndex(A_0);
        segments = this.runSegments.Items;
        dataOffset = segments[segment].dataOffset;
        offset = A_0 - segments[segment].startIndex;
        // Only a cell that is not the first of its run has a previous slot whose lookup entry
        // could be extended.
        if (offset != 0)
        {
            index = this.resultSlotStore.items[dataOffset + offset - 1].GetNodeIndex();
            if (this.Lookups()[index].TryExtend(A_0, node))
            {
                return index;
            }
        }
        index = this.Tables().styleStore.method_0();
        // The new entry starts and ends at A_0, and the node gets an AddRef for it. The extend
        // path above returns without an AddRef.
        this.Lookups()[index].method_0(this, A_0, A_0, -1, node);
        node.AddRef();
        return index;
    }

    /// <summary>
    /// Stores formula node at A_0. The slot is created before GetOrCreateIndex because that call
    /// reads the run holding A_0 as a formula run.
    /// </summary>
    internal void SetFormula(int A_0, FormulaNodes.FormulaNode node, bool A_2)
    {
        node.AddRef();
        int slot = this.GetOrAddSlot<Worksheet2.ResultSlot, RunStore.RunItem>(ref this.resultSlotStore, A_0, RunStore.RunKind.Formula, A_2);
        int num = this.GetOrCreateIndex(A_0, node);
        node.vmethod_49(this.Context());
        this.resultSlotStore.items[slot].Initialize(this.calculator, num);
        // The cell's lookup entry is marked dirty when its method_35 returns null.
        if (this.Lookups()[num].method_35() == null)
        {
            this.Context().MarkCellDirty(num);
        }
    }

    /// <summary>
    /// A_3 controls both the AddRef on node and the dirty marking of the slot's node index.
    /// </summary>
    internal void SetReference(int A_0, FormulaNodes.FormulaNode node, bool A_2, bool A_3)
    {
        if (A_3)
        {
            node.AddRef();
        }
        int slot = this.GetOrAddSlot<Worksheet2.ResultSlot, RunStore.RunItem>(ref this.resultSlotStore, A_0, RunStore.RunKind.Formula, A_2);
        this.resultSlotStore.items[slot].InitializeFrom(this, A_0, node);
        if (A_3)
        {
            this.Context().MarkCellDirty(this.resultSlotStore.items[slot].GetNodeIndex());
        }
    }

    /// <summary>
    /// Stores A_1 as a Text-kind value, which the readers above treat as an index into Rows().
    /// </summary>
    internal void SetInt(int A_0, int A_1, bool A_2)
    {
        this.integerStore[this.GetOrAddSlot<int, RunStore.RunItem>(ref this.integerStore, A_0, RunStore.RunKind.Text, A_2)] = A_1;
    }

    internal void SetBool(int A_0, bool A_1, bool A_2)
    {
        this.integerStore[this.GetOrAddSlot<int, RunStore.RunItem>(ref this.integerStore, A_0, RunStore.RunKind.Boolean, A_2)] = RunStore.BoolToByte(A_1);
    }

    /// <summary>
    /// Same as SetError, except that the caller chooses the change-marking flag.
    /// </summary>
    internal void SetErrorKind(int A_0, SpreadsheetGear.ValueError A_1, bool A_2)
    {
        this.integerStore[this.GetOrAddSlot<int, RunStore.RunItem>(ref this.integerStore, A_0, RunStore.RunKind.Boolean, A_2)] = RunStore.ErrorToByte(A_1);
    }

    /// <summary>
    /// Walks the runs from the one holding A_0 while each run's ForEachNumber returns true.
    /// NextIndex steps over the gap, and the loop stops after the last run in Items.
    /// </summary>
    internal void ForEachNumber(int A_0, int A_1, Action<double> A_2)
    {
        int segment = this.FindSegmentIndex(A_0);
        while (this.runSegments.Items[segment].ForEachNumber(this, A_0, A_1, A_2))
        {
            if ((segment = this.runSegments.NextIndex(segment)) >= this.runSegments.Items.Length)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Runs A_1 on the formula slot at A_0. It returns default(T) when A_0 is in a non-formula run
    /// or past the end of the run FindSegmentIndex picks.
    /// </summary>
    internal T ReadWith<T>(int A_0, ValueReader<T> A_1)
    {
        RunStore.RunSpec spec = this.runSegments.Items[this.FindSegmentIndex(A_0)];
        if (spec.Kind == RunStore.RunKind.Formula)
        {
            int offset = A_0 - spec.startIndex;
            if (offset < spec.length)
            {
                return A_1(this.Tables(), ref this.resultSlotStore.items[spec.dataOffset + offset]);
            }
        }
        return default(T);
    }

    /// <summary>
    /// Runs A_1 on the formula slot at A_0, using the same run and range checks as ReadWith. It
    /// does nothing when those checks fail.
    /// </summary>
    internal void ReadFormulaWith(int A_0, IndexAction A_1)
    {
        RunStore.RunSpec spec = this.runSegments.Items[this.FindSegmentIndex(A_0)];
        if (spec.Kind == RunStore.RunKind.Formula)
        {
            int offset = A_0 - spec.startIndex;
            if (offset < spec.length)
            {
                A_1(this.Tables(), ref this.resultSlotStore.items[spec.dataOffset + offset]);
            }
        }
    }

    internal void ForEachBool(int A_0, int A_1, IndexAction A_2)
    {
        int segment = this.FindSegmentIndex(A_0);
        while (this.runSegments.Items[segment].ForEachBool(this, A_0, A_1, A_2))
        {
            if ((segment = this.runSegments.NextIndex(segment)) >= this.runSegments.Items.Length)
            {
                break;
            }
        }
    }

    internal void ForEachStruct(int A_0, int A_1, IndexAction A_2)
    {
        int segment = this.FindSegmentIndex(A_0);
        while (this.runSegments.Items[segment].ForEachStruct(this, A_0, A_1, A_2))
        {
            if ((segment = this.runSegments.NextIndex(segment)) >= this.runSegments.Items.Length)
            {
                break;
            }
        }
    }

    internal void ForEachDelegate(int A_0, int A_1, ValueAction2 A_2)
    {
        int segment = this.FindSegmentIndex(A_0);
        while (this.runSegments.Items[segment].ForEachDelegate(this, A_0, A_1, A_2))
        {
            if ((segment = this.runSegments.NextIndex(segment)) >= this.runSegments.Items.Length)
            {
                break;
            }
        }
    }

    internal bool HasEntry(int A_0, int A_1)
    {
        return this.runSegments.Items[A_1].Contains(A_0);
    }

    /// <summary>
    /// Binary search for the last run whose startIndex is at or below A_0. Live runs sit before
    /// GapStart and after GapStart + GapLength, so the upper part is searched when A_0 falls in it,
    /// and the lower part otherwise. Some run must start at or before A_0.
    /// </summary>
    internal int FindSegmentIndex(int A_0)
    {
        RunStore.RunSpec[] segments = this.runSegments.Items;
        int low = this.runSegments.GapStart + this.runSegments.GapLength;
        int high = segments.Length - 1;
        if (low > high || A_0 < segments[low].startIndex)
        {
            low = 0;
            high = this.runSegments.GapStart - 1;
        }
        while (true)
        {
            // The midpoint rounds up, so low = middle always moves forward. For starts [0, 10, 25]
            // and A_0 = 12, the middles are 2, then 1 with high = 1, and 1 is returned.
            int middle = low + high + 1 >> 1;
            if (A_0 >= segments[middle].startIndex)
            {
                if (middle >= high)
                {
                    return middle;
                }
                low = middle;
            }
            else
            {
                high = middle - 1;
            }
        }
    }

    /// <summary>
    /// Resolves the kind at the cursor's position, trying the cursor's cached segment and the one
    /// after it before falling back to a binary search. A position outside every run gets
    /// RunKind.Error, which the readers above handle in their default branches.
    /// </summary>
    internal RunStore.RunKind GetKind(ref RunStore.RunCursor A_0)
    {
        RunStore.RunSpec[] segments = this.runSegments.Items;
        int low = this.runSegments.GapStart + this.runSegments.GapLength;
        // Here high is exclusive, unlike the inclusive high in FindSegmentIndex.
        int high = segments.Length;
        int segment = A_0.SegmentIndex;
        int position = A_0.Position;
        if (low >= high || position < segments[low].startIndex)
        {
            low = 0;
            high = this.runSegments.GapStart;
        }
        // The cached segment is used only when it lies in the same part of the array as the
        // position.
        if (segment >= low && segment < high)
        {
            int comparison = segments[segment].CompareCursor(ref A_0);
            if (comparison == 0)
            {
                return A_0.Kind;
            }
            // A positive comparison means the position is past the cached run. If the next run
            // also compares below, the position falls between two runs and has no value.
            if (comparison > 0)
            {
                segment++;
                if (segment == high)
                {
                    A_0.Kind = RunStore.RunKind.Error;
                    return RunStore.RunKind.Error;
                }
                comparison = segments[segment].CompareCursor(ref A_0);
                if (comparison < 0)
                {
                    A_0.Kind = RunStore.RunKind.Error;
                    return RunStore.RunKind.Error;
                }
                if (comparison == 0)
                {
                    A_0.SegmentIndex = segment;
                    return A_0.Kind;
                }
                // The position is past both runs, so the search can start at the cached segment
                // instead of the bottom.
                low = segment;
            }
            else
            {
                high = segment;
            }
        }
        int middle;
        while (true)
        {
            middle = low + high >> 1;
            if (position >= segments[middle].startIndex)
            {
                // The loop stops once low and high are adjacent, leaving middle at the last run
                // that starts at or before the position.
                if (middle + 1 >= high)
                {
                    break;
                }
                low = middle;
            }
            else
            {
                high = middle;
            }
        }
        A_0.SegmentIndex = middle;
        // The found segment is stored in the cursor before ResolveKind, so later calls can take
        // the fast path above.
        return segments[middle].ResolveKind(ref A_0);
    }

    internal IValue GetValue2(int A_0)
    {
        return this.runSegments.Items[this.FindSegmentIndex(A_0)].GetValue(this, A_0);
    }

    /// <summary>
    /// Returns the index in store A_0 where cell A_1 keeps a value of kind A_2, reshaping the runs
    /// as needed. A_3 asks for the cell to be marked changed.
    /// </summary>
    private int GetOrAddSlot<T, U>(ref SharedStringStore<T, U> A_0, int A_1, RunStore.RunKind A_2, bool A_3)
    where U : struct, ICountable
    {
        int segment;
        RunStore.RunSpec spec;
        int offset;
        int next;
        segment = this.FindSegmentIndex(A_1);
        spec = this.runSegments.Items[segment];
        offset = A_1 - spec.startIndex;
        if (spec.Kind != A_2)
        {
            // The cell lies past the end of a run of another kind. It is prepended to the next run
            // when that run starts at A_1 + 1 with kind A_2; otherwise a one-cell run is inserted
            // after this one.
            if (offset >= spec.length)
            {
                next = this.runSegments.NextIndex(segment);
                if (next >= this.runSegments.Items.Length || A_1 + 1 != this.runSegments.Items[next].startIndex || this.runSegments.Items[next].Kind != A_2)
                {
                    return this.InsertSegmentValue<T, U>(ref A_0, this.runSegments.LogicalIndex(segment) + 1, A_2, A_1, 1);
                }
                return this.runSegments.Items[next].ExtendBackward<T, U>(this, ref A_0, 1);
            }
            else
            {
                // The cell is inside a run of another kind. SplitAt isolates it with A_3, and the
                // retry passes false so the change is not marked a second time.
                this.SplitAt(A_1, 1, A_3);
                return this.GetOrAddSlot<T, U>(ref A_0, A_1, A_2, false);
            }
        }
        else if (offset >= spec.length)
        {
            // A cell right after the end of a same-kind run grows that run by one. For example,
            // start 0 and length 5 with A_1 = 5 extends the run to length 6, and the index
            // returned is ExtendForward's result plus 5.
            if (offset == spec.length)
            {
                return this.runSegments.Items[segment].ExtendForward<T, U>(this, ref A_0, spec.length + 1) + offset;
            }
        }
        else
        {
            // Overwriting a cell inside an existing run of the right kind reuses its slot and only
            // marks the change.
            if (A_3)
            {
                spec.MarkChanged(this, A_1, 1);
            }
            return spec.dataOffset + offset;
        }
        // A same-kind run that ends before A_1 with a gap in between gets a new one-cell run
        // inserted after it, using LogicalIndex.
        return this.InsertSegmentValue<T, U>(ref A_0, this.runSegments.LogicalIndex(segment) + 1, A_2, A_1, 1);
    }

    /// <summary>
    /// Fills A_2 cells starting at A_1 by tiling a block of A_9 source items that starts at A_8. A
    /// negative A_8 is looked up through store.GetIndex(A_7). A_9 must be positive for the loop to
    /// advance.
    /// </summary>
    private void CopyRange<T, U>(ref SharedStringStore<T, U> A_0, int A_1, int A_2, RunStore.RunKind A_3, bool A_4, RunStore store, ref SharedStringStore<T, U> A_6, int A_7, int A_8, int A_9)
    where U : struct, ICountable
    {
        int target;
        int count;
        target = this.ResolveRun<T, U>(ref A_0, A_1, A_2, A_3, A_4, A_4);
        if (A_8 < 0)
        {
            A_8 = store.GetIndex(A_7);
        }
        while (A_2 > 0)
        {
            // Each pass copies from the same source start. For example, A_2 = 5 and A_9 = 2 copy
            // 2, 2 and then 1 items.
            count = Math.Min(A_2, A_9);
            A_0.CopyItems(A_6.items, A_8, A_0.items, target, count);
            target = target + count;
            A_2 = A_2 - count;
        }
    }

    /// <summary>
    /// Copies A_2 consecutive source items in one call, with no tiling.
    /// </summary>
    private void CopyRangeSimple<T, U>(ref SharedStringStore<T, U> A_0, int A_1, int A_2, RunStore.RunKind A_3, bool A_4, RunStore store, ref SharedStringStore<T, U> A_6, int A_7, int A_8)
    where U : struct, ICountable
    {
        int target = this.ResolveRun<T, U>(ref A_0, A_1, A_2, A_3, A_4, A_4);
        if (A_8 < 0)
        {
            A_8 = store.GetIndex(A_7);
        }
        A_0.CopyItems(A_6.items, A_8, A_0.items, target, A_2);
    }

    /// <summary>
    /// Copies Text-kind indexes one cell at a time, cycling through A_9 source entries. Each index
    /// is converted from store's settings to this sheet's through ImportIndex, and its format is
    /// applied to the target cell.
    /// </summary>
    private void CopyIntRange(ref SharedStringStore<int, RunStore.RunItem> A_0, int A_1, int A_2, RunStore.RunKind A_3, bool A_4, RunStore store, ref SharedStringStore<int, RunStore.RunItem> A_6, int A_7, int A_8, int A_9, bool A_10, FormulaNodes.ChartEventArgs args)
    {
        int target = this.ResolveRun<int, RunStore.RunItem>(ref A_0, A_1, A_2, A_3, A_4, A_4);
        if (A_8 < 0)
        {
            A_8 = store.GetIndex(A_7);
        }
        int patternIndex = 0;
        int[] targetItems = A_0.items;
        int[] sourceItems = A_6.items;
        for (int i = 0; i < A_2; i++)
        {
            int entry = this.Sheet().ImportIndex(this.Settings(), store.Settings(), sourceItems[A_8 + patternIndex]);
            this.Sheet().ApplyFormat(entry, this, A_1 + i);
            targetItems[target + i] = entry;
            // The pattern position wraps back to 0 after A_9 items. For example, A_9 = 3 and A_2 =
            // 7 read source offsets 0, 1, 2, 0, 1, 2, 0.
            if ((patternIndex = patternIndex + 1) != A_9)
            {
                continue;
            }
            patternIndex = 0;
        }
    }
}
