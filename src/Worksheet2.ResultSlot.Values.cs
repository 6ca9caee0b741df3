/*
 * Holds one cell's computed result in four fields: a kind byte (Extra), a double (Number), flag
 * bits (FlagBits) and a node index into the context's RunStore.RunBounds tables. The kind decides
 * which payload is meaningful. Thin uses Number, NoBorder stands for zero, Medium indexes a
 * per-sheet text pool through get_IntegerValue, Thick uses LogicalValue, Double uses ErrorValue,
 * and Dotted is blank, read as empty text. Most readers first call EnsureReady (evaluation state)
 * or EnsureCalculated (workbook context) so the node is evaluated before the kind is switched on;
 * the Raw, Direct and OnSheet variants skip that step. Writers go through SetKind, ClearReference
 * or ClearReferenceToNumber so a Medium text slot is released before the kind byte changes.
 */
using System;

internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, SpreadsheetGear.IPrintable, SpreadsheetGear.IWorksheet, SpreadsheetGear.ISheet, SpreadsheetGear.Advanced.Cells.IValues, ITabStyle, SpreadsheetGear.ITab
{

    internal partial struct ResultSlot
    {

        /// <summary>
        /// Reads the current kind without any recalculation. Only a Double slot reports its stored
        /// error; every other kind, including blank and text, yields ValueError.None.
        /// </summary>
        internal SpreadsheetGear.ValueError GetError()
        {
            if (Kind() != Worksheet2.FilterKind.Double)
            {
                return SpreadsheetGear.ValueError.None;
            }
            return ErrorValue();
        }

        /// <summary>
        /// Clears the context's shared scratch buffer with method_16(0), then lets Format write
        /// this slot's display text into it, using the engine's state and the context's reference
        /// style. The buffer handed back is the context's scratch buffer, so two calls through the
        /// same context write into the same buffer.
        /// </summary>
        internal void GetText(WorkbookContext context, int index, bool flag, out CharBuffer result)
        {
            context.scratchBuffer.method_16(0);
            Format(context, ref context.calcEngine.Context.StateRef, index, ref context.scratchBuffer, context.GetReferenceStyle(), flag);
            result = context.scratchBuffer;
        }

        /// <summary>
        /// Brings the slot up to date, then hands the payload for its kind to criteria.IsMatch
        /// along with the index and block length. NoBorder is matched as the number 0 and Dotted as
        /// empty text. A kind byte outside the six known kinds returns false without consulting the
        /// criteria.
        /// </summary>
        internal bool AssignToTarget(WorkbookContext context, int index, Worksheet2.ArrayFormulaLoader.FilterColumn.AutoFilterCriteria criteria)
        {
            EnsureCalculated(context, index);
            int length = GetBlockLength(context);
            switch (Kind())
            {
                default:
                    return false;
                case Worksheet2.FilterKind.NoBorder:
                    return criteria.IsMatch(index, length, 0d);
                case Worksheet2.FilterKind.Thin:
                    return criteria.IsMatch(index, length, Number);
                case Worksheet2.FilterKind.Medium:
                    return criteria.IsMatch(index, length, GetStringTable(context)[get_IntegerValue()]);
                case Worksheet2.FilterKind.Thick:
                    return criteria.IsMatch(index, length, LogicalValue());
                case Worksheet2.FilterKind.Double:
                    return criteria.IsMatch(index, length, ErrorValue());
                case Worksheet2.FilterKind.Dotted:
                    return criteria.IsMatch(index, length, CharBuffer.Empty);
            }
        }

        /// <summary>
        /// Converts the result to a boolean. Thin is true for any non-zero number, so 0.5 gives
        /// true and 0 gives false. Text is parsed by the evaluation state. Error and blank both
        /// return false, but they also put an error on the state: the stored error for Double, and
        /// #VALUE! for Dotted. NoBorder returns false with no error.
        /// </summary>
        internal bool TryGetBool(ref CalcEngine.EvalState state)
        {
            EnsureReady(ref state);
            switch (Kind())
            {
                default:
                    return false;
                case Worksheet2.FilterKind.NoBorder:
                    return false;
                case Worksheet2.FilterKind.Thin:
                    return Number != 0;
                case Worksheet2.FilterKind.Medium:
                    return state.TryGetBool(ref GetStringTable(state.Book)[get_IntegerValue()]);
                case Worksheet2.FilterKind.Thick:
                    return LogicalValue();
                case Worksheet2.FilterKind.Double:
                    state.set_Error(ErrorValue());
                    return false;
                case Worksheet2.FilterKind.Dotted:
                    state.set_Error(SpreadsheetGear.ValueError.Value);
                    return false;
            }
        }

        /// <summary>
        /// Logical values map to 1 and 0, and text is converted by the state. NoBorder gives 0
        /// silently, while Dotted gives 0 and sets #VALUE! on the state. Callers must check the
        /// state's error to tell the two apart.
        /// </summary>
        internal double GetNumber(ref CalcEngine.EvalState state)
        {
            EnsureReady(ref state);
            switch (Kind())
            {
                default:
                    return 0;
                case Worksheet2.FilterKind.NoBorder:
                    return 0;
                case Worksheet2.FilterKind.Thin:
                    return Number;
                case Worksheet2.FilterKind.Medium:
                    return state.GetNumericValue(ref GetStringTable(state.Book)[get_IntegerValue()]);
                case Worksheet2.FilterKind.Thick:
                    return !LogicalValue() ? 0 : 1;
                case Worksheet2.FilterKind.Double:
                    state.set_Error(ErrorValue());
                    return 0;
                case Worksheet2.FilterKind.Dotted:
                    state.set_Error(SpreadsheetGear.ValueError.Value);
                    return 0;
            }
        }

        /// <summary>
        /// NoBorder writes the single character '0'. Thin clears the buffer before appending,
        /// because AppendNumber adds to what is already there. The 15 and the workbook calculator
        /// are passed through unchanged. An error leaves the buffer empty and moves the error onto
        /// the state. Dotted only empties the buffer.
        /// </summary>
        internal void WriteText(ref CalcEngine.EvalState state, ref CharBuffer buffer)
        {
            EnsureReady(ref state);
            switch (Kind())
            {
                default:
                    return;
                case Worksheet2.FilterKind.NoBorder:
                    buffer.SetChar('0');
                    return;
                case Worksheet2.FilterKind.Thin:
                    buffer.SetLength(0);
                    buffer.AppendNumber(Number, 15, state.GetWorkbookCalculator());
                    return;
                case Worksheet2.FilterKind.Medium:
                    buffer.Assign(ref GetStringTable(state.Book)[get_IntegerValue()]);
                    return;
                case Worksheet2.FilterKind.Thick:
                    buffer.SetText(state.GetWorkbookCalculator().BooleanText(LogicalValue()));
                    return;
                case Worksheet2.FilterKind.Double:
                    buffer.SetLength(0);
                    state.set_Error(ErrorValue());
                    return;
                case Worksheet2.FilterKind.Dotted:
                    buffer.SetLength(0);
                    return;
            }
        }

        /// <summary>
        /// Evaluates the slot if needed, then forwards its payload to the sink, using one sink
        /// member per kind. WriteValueRaw and WriteValueDirect do the same without the EnsureReady
        /// step.
        /// </summary>
        internal void WriteValue(ref CalcEngine.EvalState state, FormulaNodes.ResultSink sink)
        {
            EnsureReady(ref state);
            switch (Kind())
            {
                default:
                    return;
                case Worksheet2.FilterKind.NoBorder:
                    sink.method_56();
                    return;
                case Worksheet2.FilterKind.Thin:
                    sink.SetNumber(Number);
                    return;
                case Worksheet2.FilterKind.Medium:
                    sink.method_47(ref GetStringTable(state.Book)[get_IntegerValue()]);
                    return;
                case Worksheet2.FilterKind.Thick:
                    sink.method_13(LogicalValue());
                    return;
                case Worksheet2.FilterKind.Double:
                    sink.method_42(ref state, ErrorValue());
                    return;
                case Worksheet2.FilterKind.Dotted:
                    sink.method_40();
                    return;
            }
        }

        /// <summary>
        /// Same dispatch as WriteValue, but without EnsureReady. The caller must already have
        /// brought the slot up to date, or a stale value is written.
        /// </summary>
        internal void WriteValueRaw(ref CalcEngine.EvalState state, FormulaNodes.ResultSink sink)
        {
            switch (Kind())
            {
                default:
                    return;
                case Worksheet2.FilterKind.NoBorder:
                    sink.method_56();
                    return;
                case Worksheet2.FilterKind.Thin:
                    sink.SetNumber(Number);
                    return;
                case Worksheet2.FilterKind.Medium:
                    sink.method_47(ref GetStringTable(state.Book)[get_IntegerValue()]);
                    return;
                case Worksheet2.FilterKind.Thick:
                    sink.method_13(LogicalValue());
                    return;
                case Worksheet2.FilterKind.Double:
                    sink.method_42(ref state, ErrorValue());
                    return;
                case Worksheet2.FilterKind.Dotted:
                    sink.method_40();
                    return;
            }
        }

        /// <summary>
        /// Identical in behaviour to WriteValueRaw: there is no readiness check, and the value is
        /// forwarded per kind.
        /// </summary>
        internal void WriteValueDirect(ref CalcEngine.EvalState state, FormulaNodes.ResultSink sink)
        {
            switch (Kind())
            {
                default:
                    return;
                case Worksheet2.FilterKind.NoBorder:
                    sink.method_56();
                    return;
                case Worksheet2.FilterKind.Thin:
                    sink.SetNumber(Number);
                    return;
                case Worksheet2.FilterKind.Medium:
                    sink.method_47(ref GetStringTable(state.Book)[get_IntegerValue()]);
                    return;
                case Worksheet2.FilterKind.Thick:
                    sink.method_13(LogicalValue());
                    return;
                case Worksheet2.FilterKind.Double:
                    sink.method_42(ref state, ErrorValue());
                    return;
                case Worksheet2.FilterKind.Dotted:
                    sink.method_40();
                    return;
            }
        }

        /// <summary>
        /// Writes the value only when evaluating this slot did not raise the state's row count. If
        /// the slot is pending, the count is sampled, RecomputeState runs, and a rise (for example
        /// from 3 to 4) returns false without touching the sink. The caller then knows nothing was
        /// written. In every other case the result is true, even for an unknown kind that writes
        /// nothing.
        /// </summary>
        internal bool TryWriteValue(ref CalcEngine.EvalState state, FormulaNodes.ResultSink sink)
        {
            if (IsPending(ref state))
            {
                // The count must be captured before RecomputeState, because the comparison below
                // measures what that call added.
                int rowCount = state.get_RowCount();
                RecomputeState(ref state);
                if (rowCount < state.get_RowCount())
                {
                    return false;
                }
            }
            switch (Kind())
            {
                default:
                    return true;
                case Worksheet2.FilterKind.NoBorder:
                    sink.method_56();
                    return true;
                case Worksheet2.FilterKind.Thin:
                    sink.SetNumber(Number);
                    return true;
                case Worksheet2.FilterKind.Medium:
                    sink.method_47(ref GetStringTable(state.Book)[get_IntegerValue()]);
                    return true;
                case Worksheet2.FilterKind.Thick:
                    sink.method_13(LogicalValue());
                    return true;
                case Worksheet2.FilterKind.Double:
                    sink.method_42(ref state, ErrorValue());
                    return true;
                case Worksheet2.FilterKind.Dotted:
                    sink.method_40();
                    return true;
            }
        }

        /// <summary>
        /// Maps the kind to an argument category. NoBorder and Thin are both numeric, while Medium
        /// and Dotted share the Name2 category, so blank is grouped with text. Unknown kinds are
        /// reported as errors.
        /// </summary>
        internal FormulaNodes.ArgumentKind GetResultKind(ref CalcEngine.EvalState state)
        {
            EnsureReady(ref state);
            switch (Kind())
            {
                default:
                    return FormulaNodes.ArgumentKind.ErrorValue;
                case Worksheet2.FilterKind.NoBorder:
                case Worksheet2.FilterKind.Thin:
                    return FormulaNodes.ArgumentKind.Number2;
                case Worksheet2.FilterKind.Thick:
                    return FormulaNodes.ArgumentKind.Boolean;
                case Worksheet2.FilterKind.Double:
                    return FormulaNodes.ArgumentKind.ErrorValue;
                case Worksheet2.FilterKind.Medium:
                case Worksheet2.FilterKind.Dotted:
                    return FormulaNodes.ArgumentKind.Name2;
            }
        }

        /// <summary>
        /// Unlike GetNumber, this does not convert text or logical values. Medium, Thick and Dotted
        /// all yield 0, and #VALUE! is set only when state.HasErrorState is true. Thin is read
        /// through NumberValue() rather than the Number field.
        /// </summary>
        internal double GetNumberOrZero(ref CalcEngine.EvalState state)
        {
            EnsureReady(ref state);
            switch (Kind())
            {
                default:
                    return 0;
                case Worksheet2.FilterKind.NoBorder:
                    return 0;
                case Worksheet2.FilterKind.Thin:
                    return NumberValue();
                case Worksheet2.FilterKind.Double:
                    state.set_Error(ErrorValue());
                    return 0;
                case Worksheet2.FilterKind.Medium:
                case Worksheet2.FilterKind.Thick:
                case Worksheet2.FilterKind.Dotted:
                    if (state.HasErrorState)
                    {
                        state.set_Error(SpreadsheetGear.ValueError.Value);
                    }
                    return 0;
            }
        }

        /// <summary>
        /// Copies count entries through NumberValue(), starting at the two offsets. A count of 0
        /// copies nothing. Ranges past either array's end throw IndexOutOfRangeException partway
        /// through, leaving earlier entries written.
        /// </summary>
        internal static void CopyNumbers(ResultSlot[] source, int sourceIndex, double[] target, int targetIndex, int count)
        {
            for (int i = 0; i < count; i++)
            {
                target[targetIndex + i] = source[sourceIndex + i].NumberValue();
            }
        }

        /// <summary>
        /// Same conversion rules as GetNumberOrZero, but without EnsureReady, so it reads whatever
        /// the slot currently holds.
        /// </summary>
        internal double GetNumericValue(ref CalcEngine.EvalState state)
        {
            switch (Kind())
            {
                default:
                    return 0;
                case Worksheet2.FilterKind.NoBorder:
                    return 0;
                case Worksheet2.FilterKind.Thin:
                    return NumberValue();
                case Worksheet2.FilterKind.Double:
                    state.set_Error(ErrorValue());
                    return 0;
                case Worksheet2.FilterKind.Medium:
                case Worksheet2.FilterKind.Thick:
                case Worksheet2.FilterKind.Dotted:
                    if (state.HasErrorState)
                    {
                        state.set_Error(SpreadsheetGear.ValueError.Value);
                    }
                    return 0;
            }
        }

        /// <summary>
        /// Uses GetKindNow rather than Kind() and does no evaluation. It is true only for a Thick
        /// slot whose logical value is true.
        /// </summary>
        internal bool IsTrue()
        {
            if (GetKindNow() != Worksheet2.FilterKind.Thick)
            {
                return false;
            }
            return LogicalValue();
        }

        /// <summary>
        /// Returns Number only when GetKindNow reports Thin; every other kind, including errors,
        /// reads as 0 with no error raised.
        /// </summary>
        internal double GetNumberValue()
        {
            if (GetKindNow() != Worksheet2.FilterKind.Thin)
            {
                return 0;
            }
            return Number;
        }

        /// <summary>
        /// Only text-like slots can match a text criterion. Medium compares its pooled text, and
        /// Dotted compares empty text. Numbers, logicals and errors return false without calling
        /// the comparer. No evaluation is done first.
        /// </summary>
        internal bool MatchesCriteria(ref CalcEngine.EvalState state, ref CharBuffer criteria, CalculationSettings.CompareMode mode)
        {
            if (Kind() == Worksheet2.FilterKind.Medium)
            {
                return state.GetWorkbookCalculator().Matches(ref criteria, ref GetStringTable(state.Book)[get_IntegerValue()], mode);
            }
            return Kind() == Worksheet2.FilterKind.Dotted && state.GetWorkbookCalculator().Matches(ref criteria, ref CharBuffer.Empty, mode);
        }

        /// <summary>
        /// Returns the pooled text for a Medium slot. Every other kind yields CharBuffer.Empty, so
        /// numbers are not turned into text here.
        /// </summary>
        internal CharBuffer GetReferenceOrBlank(WorkbookContext context)
        {
            if (Kind() == Worksheet2.FilterKind.Medium)
            {
                return GetStringTable(context)[get_IntegerValue()];
            }
            return CharBuffer.Empty;
        }

        /// <summary>
        /// Indexes the text pool without checking the kind. It is valid only for a Medium slot,
        /// which is why GetResultRange calls it only in its Medium case.
        /// </summary>
        internal void GetReferenceOut(WorkbookContext context, out CharBuffer text)
        {
            text = GetStringTable(context)[get_IntegerValue()];
        }

        /// <summary>
        /// Moves this slot's node span by offset and hands it to store. For example, rows 10..20
        /// with an offset of 5 become 15..25. The node is then passed to ReleaseNode, after the
        /// bounds have been updated.
        /// </summary>
        internal void AddDependent(RunStore store, int offset)
        {
            WorkbookContext context = store.Tables();
            RunStore.RunBounds[] bounds = context.GetStyleTables();
            bounds[GetNodeIndex()].firstRow = bounds[GetNodeIndex()].firstRow + offset;
            bounds[GetNodeIndex()].lastRow = bounds[GetNodeIndex()].lastRow + offset;
            bounds[GetNodeIndex()].rowBlocks = store;
            ReleaseNode(context);
        }

        /// <summary>
        /// Forwards the offset to method_41 on the bounds entry of this slot's node, looked up
        /// through the store's context.
        /// </summary>
        internal void ReleaseCell(RunStore store, int offset)
        {
            store.Tables().GetStyleTables()[GetNodeIndex()].method_41(offset);
        }

        /// <summary>
        /// Makes the part of this node's row span that lies within [first, last] belong to store,
        /// and returns the row after the node's original last row. If the node already belongs to
        /// store, nothing changes. If its whole span lies inside the range, only the owner is
        /// switched. Otherwise a new node is split off for the overlap. Example: node rows 5..12
        /// with a range of 8..20 is clamped to 8..12, five slots are retagged to a new node, and
        /// the method returns 13.
        /// </summary>
        internal int SplitRange(RunStore store, int first, int last, ResultSlot[] slots, int slotIndex)
        {
            int node = GetNodeIndex();
            WorkbookContext context = store.Tables();
            RunStore.RunBounds[] bounds = context.GetStyleTables();
            int start = bounds[node].firstRow;
            int end = bounds[node].lastRow;
            if (bounds[node].rowBlocks != store)
            {
                if (start >= first && end <= last)
                {
                    bounds[GetNodeIndex()].rowBlocks = store;
                }
                else
                {
                    // Clamps the requested range to the node's own span so the new node never
                    // covers rows the old node did not.
                    if (first < start)
                    {
                        first = start;
                    }
                    if (last > end)
                    {
                        last = end;
                    }
                    // After the new node is allocated, bounds is fetched from the context again,
                    // so later writes go to the array the context now holds rather than the one
                    // read earlier.
                    int newNode = context.styleStore.method_0();
                    bounds = context.GetStyleTables();
                    bounds[newNode].method_0(store, first, last, -1, bounds[node].method_37());
                    int position = first;
                    // Retags last - first + 1 consecutive slots, starting at slotIndex, to the new
                    // node. Stored slots also call method_62 on the new node.
                    while (position <= last)
                    {
                        slots[slotIndex].NodeIndex = newNode;
                        if (slots[slotIndex].IsStored())
                        {
                            bounds[newNode].method_62();
                        }
                        position++;
                        slotIndex++;
                    }
                    bounds[newNode].method_37().AddRef();
                    // The shared object from method_37 gets an extra reference for the new node
                    // before the old node is trimmed with method_13. Bounds are then re-read once
                    // more ahead of Rebalance.
                    bounds[node].method_13(node, first, last);
                    bounds = context.GetStyleTables();
                    Rebalance(bounds, newNode, node, false, true);
                }
            }
            return end + 1;
        }

        /// <summary>
        /// Copies a cell's formula node and value from one store index to another. Copying a cell
        /// onto its own position does nothing. An existing destination node is unbound first. With
        /// copyArgs, the formula is adjusted for the move, using both indices and store versions.
        /// The value is copied after the destination is bound to the adjusted node. keepPending
        /// decides whether the copy is queued for recalculation or has its node's byte_1 set to
        /// 255.
        /// </summary>
        internal void CopyCellFrom(RunStore source, int sourceIndex, RunStore target, int targetIndex, FormulaNodes.ChartEventArgs copyArgs, ref ResultSlot destination, int reserved, bool keepPending)
        {
            if (source != target || sourceIndex != targetIndex)
            {
                WorkbookContext context = target.Tables();
                // A destination still attached to a node is unbound first, so its old node and any
                // text slot are released before it is rebound.
                if (destination.GetNodeIndex() != 0)
                {
                    destination.BindTo(context, targetIndex);
                }
                FormulaNodes.FormulaNode node = GetNode(source.Tables());
                if (copyArgs != null)
                {
                    Worksheet2 sheet = target.calculator;
                    bool flag;
                    CalcMode2 mode = GetKindOf(source.Tables(), out flag);
                    FormulaNodes.FormulaNode adjusted = copyArgs.method_15(node, sourceIndex, source.version, targetIndex, target.version, mode, sheet, flag);
                    // A null from the adjustment means the formula could not be moved. That case
                    // ends the copy with an exception before the destination is re-initialised.
                    if (adjusted == null)
                    {
                        throw new NotImplementedException("Cannot copy cells with TABLE(...)");
                    }
                    node = adjusted;
                }
                // The destination is bound to its node, possibly shared via GetOrCreateIndex,
                // before CopyContentFrom writes the value into it.
                destination.Initialize(target.calculator, target.GetOrCreateIndex(targetIndex, node));
                destination.CopyContentFrom(target.calculator, source.calculator, ref this);
                if (copyArgs != null)
                {
                    copyArgs.method_0().ReleaseCallStack();
                }
                // With keepPending, the cell is marked dirty only when method_35() on its node
                // returns null; in the other case the method ends with no further change.
                if (keepPending)
                {
                    int nodeIndex = destination.GetNodeIndex();
                    if (context.GetStyleTables()[nodeIndex].method_35() == null)
                    {
                        target.Context().MarkCellDirty(nodeIndex);
                        return;
                    }
                }
                else
                {
                    context.GetStyleTables()[destination.GetNodeIndex()].byte_1 = 255;
                }
            }
        }

        /// <summary>
        /// Copies the source slot's value into this slot, releasing this slot's text first when
        /// needed. Text is read from the source sheet's pool and copied into a slot of the target
        /// sheet's pool, so the two cells never share a text slot. An unknown source kind leaves
        /// this slot unchanged.
        /// </summary>
        internal void CopyContentFrom(Worksheet2 targetSheet, Worksheet2 sourceSheet, ref ResultSlot source)
        {
            switch (source.Kind())
            {
                default:
                    return;
                case Worksheet2.FilterKind.NoBorder:
                    ClearNumber(targetSheet.GetWorkbookSet());
                    return;
                case Worksheet2.FilterKind.Thin:
                    // ClearReference runs only when leaving another kind, so a Medium slot returns
                    // its text slot before Number is overwritten.
                    if (Kind() != Worksheet2.FilterKind.Thin)
                    {
                        ClearReference(targetSheet.GetWorkbookSet());
                    }
                    Number = source.Number;
                    return;
                case Worksheet2.FilterKind.Medium:
                    SetTextValue(targetSheet, ref source.GetStringTableOf(sourceSheet)[source.get_IntegerValue()]);
                    return;
                case Worksheet2.FilterKind.Thick:
                    SetLogical(targetSheet.GetWorkbookSet(), source.LogicalValue());
                    return;
                case Worksheet2.FilterKind.Double:
                    SetError(targetSheet.GetWorkbookSet(), source.ErrorValue());
                    return;
                case Worksheet2.FilterKind.Dotted:
                    SetBlank(targetSheet.GetWorkbookSet());
                    return;
            }
        }

        /// <summary>
        /// Evaluates the slot, then folds it into a running sum and count. NoBorder counts without
        /// adding, Thin adds its number and counts, and every other kind is skipped. Example: cells
        /// holding 3, zero and text give sum = 3 and count = 2.
        /// </summary>
        internal void AccumulateNumber(WorkbookContext context, int index, ref double sum, ref int count)
        {
            EnsureCalculated(context, index);
            Worksheet2.FilterKind kind = GetKindNow();
            if (kind != Worksheet2.FilterKind.NoBorder)
            {
                if (kind == Worksheet2.FilterKind.Thin)
                {
                    sum = sum + NumberValue();
                    count = count + 1;
                    return;
                }
            }
            else
            {
                count = count + 1;
            }
        }

        /// <summary>
        /// Brings the slot up to date, then reports its kind through GetKindNow.
        /// </summary>
        internal Worksheet2.FilterKind ReadKind(WorkbookContext context, int index)
        {
            EnsureCalculated(context, index);
            return GetKindNow();
        }

        /// <summary>
        /// Boxes the evaluated value for callers that work with object. Zero and numbers come back
        /// as doubles through BoxCache, and text as a new string. Blank comes back as an empty
        /// string. Double and any unknown kind come back as a boxed error.
        /// </summary>
        internal object GetObjectValue(WorkbookContext context, int index)
        {
            EnsureCalculated(context, index);
            switch (Kind())
            {
                case Worksheet2.FilterKind.NoBorder:
                    return BoxCache.ZeroDouble;
                case Worksheet2.FilterKind.Thin:
                    return BoxCache.BoxDouble(Number);
                case Worksheet2.FilterKind.Medium:
                    return GetStringTable(context)[get_IntegerValue()].ToString();
                case Worksheet2.FilterKind.Thick:
                    return BoxCache.BoxBool(LogicalValue());
                default:
                    return BoxCache.BoxValueError(ErrorValue());
                case Worksheet2.FilterKind.Dotted:
                    return "";
            }
        }

        /// <summary>
        /// Stores this slot's value as a plain constant in target at index, with notify passed on.
        /// Text and blank both go through the target's shared string table: blank is added as empty
        /// text. Text is read from the source calculator's pool, not the target's. Double and any
        /// unknown kind are written as errors.
        /// </summary>
        internal void AssignInto(RunStore source, RunStore target, int index, bool notify)
        {
            Worksheet2.FilterKind kind = Kind();
            switch (kind)
            {
                case Worksheet2.FilterKind.NoBorder:
                    target.SetDouble(index, 0d, notify);
                    return;
                case Worksheet2.FilterKind.Thin:
                    target.SetDouble(index, Number, notify);
                    return;
                case Worksheet2.FilterKind.Thick:
                    target.SetBool(index, LogicalValue(), notify);
                    return;
                default:
                    target.SetErrorKind(index, ErrorValue(), notify);
                    return;
                case Worksheet2.FilterKind.Medium:
                case Worksheet2.FilterKind.Dotted:
                    SharedStringTable strings = target.Sheet();
                    // The format is applied for the string entry before the cell's integer is set
                    // to the string index.
                    int stringIndex = strings.GetOrAddIndex(Kind() == Worksheet2.FilterKind.Medium ? GetStringTableOf(source.calculator)[get_IntegerValue()] : CharBuffer.Empty);
                    strings.ApplyFormat(stringIndex, target, index);
                    target.SetInt(index, stringIndex, notify);
                    return;
            }
        }

        /// <summary>
        /// Like WriteValue, but evaluation is optional, and zero goes to the sink as SetNumber(0)
        /// rather than through method_56. Text is passed through struct98_0 first and then finished
        /// with method_45. Unknown kinds are treated as errors.
        /// </summary>
        internal void ApplyValueTo(WorkbookContext context, int index, FormulaNodes.ResultSink sink, bool calculate)
        {
            if (calculate)
            {
                EnsureCalculated(context, index);
            }
            switch (Kind())
            {
                case Worksheet2.FilterKind.NoBorder:
                    sink.SetNumber(0);
                    return;
                case Worksheet2.FilterKind.Thin:
                    sink.SetNumber(Number);
                    return;
                case Worksheet2.FilterKind.Medium:
                    sink.struct98_0.method_53(ref GetStringTable(context)[get_IntegerValue()]);
                    sink.method_45();
                    return;
                case Worksheet2.FilterKind.Thick:
                    sink.method_13(LogicalValue());
                    return;
                default:
                    sink.method_1(ErrorValue());
                    return;
                case Worksheet2.FilterKind.Dotted:
                    sink.method_40();
                    return;
            }
        }

        /// <summary>
        /// Succeeds only for numeric kinds: Thin gives Number, and NoBorder gives 0. For every
        /// other kind, value is left as it was and false is returned.
        /// </summary>
        internal bool TryGetNumberRef(WorkbookContext context, int index, ref double value, bool calculate)
        {
            if (calculate)
            {
                EnsureCalculated(context, index);
            }
            if (Kind() == Worksheet2.FilterKind.Thin)
            {
                value = Number;
                return true;
            }
            if (Kind() == Worksheet2.FilterKind.NoBorder)
            {
                value = 0d;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The row count is sampled before IsPending. A slot that is not pending is always
        /// unchanged. A pending slot is unchanged only if RecomputeState leaves the count exactly
        /// equal. TryWriteValue, by contrast, tests only for growth.
        /// </summary>
        internal bool IsUnchanged(ref CalcEngine.EvalState state)
        {
            int rowCount = state.get_RowCount();
            if (IsPending(ref state))
            {
                RecomputeState(ref state);
                return rowCount == state.get_RowCount();
            }
            return true;
        }

        /// <summary>
        /// Builds a constant formula node from the current value without evaluating the slot first.
        /// Zero and blank use the engine's shared nodes. Text is turned into a structured reference
        /// using the sheet's settings. Double and any unknown kind become error nodes.
        /// </summary>
        internal FormulaNodes.FormulaNode GetResultRange(WorkbookContext context)
        {
            CalcEngine engine = context.calcEngine;
            Worksheet2.FilterKind kind = Kind();
            switch (kind)
            {
                case Worksheet2.FilterKind.NoBorder:
                    return engine.zeroValue;
                case Worksheet2.FilterKind.Thin:
                    return engine.GetNumber(Number);
                case Worksheet2.FilterKind.Medium:
                    CharBuffer text;
                    GetReferenceOut(context, out text);
                    return engine.CreateStructRef(ref text, GetSheetSettings(context));
                case Worksheet2.FilterKind.Thick:
                    return engine.GetBool(LogicalValue());
                default:
                    return engine.GetError(ErrorValue());
                case Worksheet2.FilterKind.Dotted:
                    return engine.BlankValue;
            }
        }

        /// <summary>
        /// Detaches this slot from its node. A slot flagged Quaternary is first removed from the
        /// engine's pending work at its owner and index. A held string index is released, and the
        /// kind byte is set to 1, the value ClearReference stores. NodeIndex is then cleared before
        /// method_12 runs on the old node, which was captured at the start.
        /// </summary>
        internal void BindTo(WorkbookContext context, int index)
        {
            int node = GetNodeIndex();
            RunStore.RunBounds[] bounds = context.GetStyleTables();
            if (IsMarkedDirty())
            {
                context.calcEngine.DetachNode(new RunStore.RangeCursor(bounds[node].rowBlocks, index));
            }
            int stringIndex = GetStringIndex();
            if (stringIndex != 0)
            {
                bounds[node].method_53().stringSlots.ReleaseUnlocked(stringIndex);
                Extra = 1;
            }
            NodeIndex = 0;
            bounds[node].method_12(node, index);
        }

        /// <summary>
        /// Clears only the Primary bit; the other flag bits are kept.
        /// </summary>
        internal void ClearDirtyFlag()
        {
            SetFlags(GetFlags() & ~(Worksheet2.ResultSlot.CellFlags.Primary));
        }

        /// <summary>
        /// Calls method_25 on this slot's bounds entry. AddDependent relies on this call after
        /// reassigning the entry's rows and owner.
        /// </summary>
        internal void ReleaseNode(WorkbookContext context)
        {
            context.GetStyleTables()[GetNodeIndex()].method_25();
        }

        /// <summary>
        /// Sets the Tertiary bit. ClearPendingFlag clears the same bit.
        /// </summary>
        internal void SetVolatile()
        {
            SetFlags(GetFlags() | Worksheet2.ResultSlot.CellFlags.Tertiary);
        }

        internal void ClearPendingFlag()
        {
            SetFlags(GetFlags() & ~(Worksheet2.ResultSlot.CellFlags.Tertiary));
        }

        /// <summary>
        /// Blank is a kind of its own, so this is only a SetKind call. It releases a text slot when
        /// the slot was Medium.
        /// </summary>
        internal void SetBlank(WorkbookContext context)
        {
            SetKind(context, Worksheet2.FilterKind.Dotted);
        }

        /// <summary>
        /// Sets the Primary bit that ClearDirtyFlag and SetNodeValue clear.
        /// </summary>
        internal void SetDirtyFlag()
        {
            SetFlags(GetFlags() | Worksheet2.ResultSlot.CellFlags.Primary);
        }

        /// <summary>
        /// Copies this slot's evaluated value into target. Numbers go through SetNumberRaw, so a
        /// Thin 0 stays Thin in the target rather than becoming NoBorder. Text is copied into the
        /// target sheet's own pool, not shared.
        /// </summary>
        internal void ApplyTo(ref CalcEngine.EvalState state, ref ResultSlot target)
        {
            EnsureReady(ref state);
            switch (Kind())
            {
                default:
                    return;
                case Worksheet2.FilterKind.NoBorder:
                    target.ClearNumber(state.Book);
                    return;
                case Worksheet2.FilterKind.Thin:
                    target.SetNumberRaw(ref state, Number);
                    return;
                case Worksheet2.FilterKind.Medium:
                    target.SetTextValue(target.GetSheet(state.Book), ref GetStringTable(state.Book)[get_IntegerValue()]);
                    return;
                case Worksheet2.FilterKind.Thick:
                    target.SetLogical(state.Book, LogicalValue());
                    return;
                case Worksheet2.FilterKind.Double:
                    target.SetError(state.Book, ErrorValue());
                    return;
                case Worksheet2.FilterKind.Dotted:
                    target.SetBlank(state.Book);
                    return;
            }
        }

        /// <summary>
        /// Hands the index to method_63 on this slot's node, then clears the Primary flag.
        /// </summary>
        internal void SetNodeValue(WorkbookContext context, int index)
        {
            context.GetStyleTables()[GetNodeIndex()].method_63(index);
            ClearDirtyFlag();
        }

        /// <summary>
        /// Stores the state's DateSerial, with the same error and zero handling as
        /// StoreNumberValue.
        /// </summary>
        internal void SetNumber(ref CalcEngine.EvalState state)
        {
            StoreNumberValue(ref state, state.DateSerial);
        }

        internal void StoreNumberValue(ref CalcEngine.EvalState state, double value)
        {
            // Same ordering as StoreCheckedNumber (the checked form): an error already on the state replaces the value
            // and is consumed. Zero is stored as the NoBorder kind, not as Thin with 0.
            if (state.IsErrorFree())
            {
                // For a non-zero value, any text is released and the slot becomes a number. When
                // the Secondary flag is set, Recompute then passes Number through the cell style's
                // FormatDouble, which receives it by reference and may rewrite it.
                if (value != 0)
                {
                    if (Kind() != Worksheet2.FilterKind.Thin)
                    {
                        ClearReference(state.Book);
                    }
                    Number = value;
                    if ((GetFlags() & Worksheet2.ResultSlot.CellFlags.Secondary) == 0)
                    {
                        return;
                    }
                    Recompute(state.Book, state.RowBase());
                    return;
                }
                // A zero written to a slot that is already NoBorder changes nothing.
                if (Kind() != Worksheet2.FilterKind.NoBorder)
                {
                    ClearReferenceToNumber(state.Book);
                    Number = 0d;
                    return;
                }
            }
            else
            {
                SetKind(state.Book, Worksheet2.FilterKind.Double);
                set_Error(state.get_Error());
                state.ClearError();
            }
        }

        /// <summary>
        /// Same as the error-free path of StoreNumberValue, but the state's error is neither
        /// checked nor cleared, so a pending error stays on the state.
        /// </summary>
        internal void SetNumberValue(ref CalcEngine.EvalState state, double value)
        {
            if (value != 0)
            {
                if (Kind() != Worksheet2.FilterKind.Thin)
                {
                    ClearReference(state.Book);
                }
                Number = value;
                if ((GetFlags() & Worksheet2.ResultSlot.CellFlags.Secondary) == 0)
                {
                    return;
                }
                Recompute(state.Book, state.RowBase());
                return;
            }
            if (Kind() != Worksheet2.FilterKind.NoBorder)
            {
                ClearReferenceToNumber(state.Book);
                Number = 0d;
            }
        }

        /// <summary>
        /// Checked form of StoreNumberValue. A pending error on the state replaces the value and is
        /// cleared from the state. Infinity fails the MaxValue test, and so does NaN, because any
        /// comparison with NaN is false; both become #NUM!. Magnitudes below
        /// 2.2250738585072014E-308, such as 1e-310 or 0, are stored as zero.
        /// </summary>
        internal void StoreCheckedNumber(ref CalcEngine.EvalState state, double value)
        {
            double magnitude = Math.Abs(value);
            if (state.IsErrorFree())
            {
                if (magnitude <= System.Double.MaxValue)
                {
                    if (magnitude >= 2.2250738585072014E-308)
                    {
                        if (Kind() != Worksheet2.FilterKind.Thin)
                        {
                            ClearReference(state.Book);
                        }
                        Number = value;
                        if ((GetFlags() & Worksheet2.ResultSlot.CellFlags.Secondary) == 0)
                        {
                            return;
                        }
                        Recompute(state.Book, state.RowBase());
                        return;
                    }
                    if (Kind() != Worksheet2.FilterKind.NoBorder)
                    {
                        ClearReferenceToNumber(state.Book);
                        Number = 0d;
                        return;
                    }
                }
                else
                {
                    SetKind(state.Book, Worksheet2.FilterKind.Double);
                    set_Error(SpreadsheetGear.ValueError.Num);
                }
            }
            else
            {
                SetKind(state.Book, Worksheet2.FilterKind.Double);
                set_Error(state.get_Error());
                state.ClearError();
            }
        }

        /// <summary>
        /// Writes Number unconditionally, so 0 stays a Thin 0 rather than moving to NoBorder.
        /// Errors on the state are ignored. When the Secondary flag is set, the value still goes
        /// through Recompute.
        /// </summary>
        internal void SetNumberRaw(ref CalcEngine.EvalState state, double value)
        {
            if (Kind() != Worksheet2.FilterKind.Thin)
            {
                ClearReference(state.Book);
            }
            Number = value;
            if ((GetFlags() & Worksheet2.ResultSlot.CellFlags.Secondary) == 0)
            {
                return;
            }
            Recompute(state.Book, state.RowBase());
        }

        /// <summary>
        /// Runs Number through the style of the cell at index, passing it by reference. If the
        /// result is 0, the kind byte is set to 0, the value ClearReferenceToNumber uses for zero.
        /// Callers have already released any text before calling, so no text slot is released here.
        /// </summary>
        internal void Recompute(WorkbookContext context, int index)
        {
            GetSheet(context).GetCellStyleOrDefault(index, GetBlockLength(context)).FormatDouble(ref Number);
            if (Number == 0)
            {
                Extra = 0;
            }
        }

        /// <summary>
        /// Changes only the kind byte and leaves the payload alone; callers such as SetError write
        /// the payload afterwards. Setting the same kind again is a no-op. On a real change,
        /// method_62 is called on the node, and a Medium slot returns its text slot before the byte
        /// is overwritten.
        /// </summary>
        internal void SetKind(WorkbookContext context, Worksheet2.FilterKind kind)
        {
            if (Kind() == kind)
            {
                return;
            }
            RunStore.RunBounds[] bounds = context.GetStyleTables();
            bounds[GetNodeIndex()].method_62();
            if (Kind() == Worksheet2.FilterKind.Medium)
            {
                ReleaseTextRef(bounds[GetNodeIndex()].method_53());
            }
            Extra = (byte)kind;
        }

        /// <summary>
        /// Returns this slot's pooled text slot to the sheet's stringSlots. The kind byte is left
        /// to the caller.
        /// </summary>
        private void ReleaseTextRef(Worksheet2 sheet)
        {
            sheet.stringSlots.Release(get_IntegerValue());
        }

        /// <summary>
        /// Releases any text and sets the kind byte to 1 without touching Number; callers write
        /// Number right after. Unlike SetKind, this does not call method_62 on the node.
        /// </summary>
        internal void ClearReference(WorkbookContext context)
        {
            if (Kind() == Worksheet2.FilterKind.Medium)
            {
                ReleaseTextRef(GetSheet(context));
            }
            Extra = 1;
        }

        /// <summary>
        /// Like ClearReference, but sets the kind byte to 0, the form used for a stored zero;
        /// callers set Number to 0 next.
        /// </summary>
        internal void ClearReferenceToNumber(WorkbookContext context)
        {
            if (Kind() == Worksheet2.FilterKind.Medium)
            {
                ReleaseTextRef(GetSheet(context));
            }
            Extra = 0;
        }

        /// <summary>
        /// Empty text is stored as Dotted, not as a pooled empty string. Otherwise a pool slot
        /// sized to the text's length is obtained, reusing the current one if the slot is already
        /// Medium, and the text is copied in. A null text throws on text.Length.
        /// </summary>
        internal void SetText(WorkbookContext context, string text)
        {
            int length = text.Length;
            if (length == 0)
            {
                SetKind(context, Worksheet2.FilterKind.Dotted);
                return;
            }
            Worksheet2 sheet = GetSheet(context);
            int slot = AllocateText(sheet, length);
            GetStringTableOf(sheet)[slot].SetText(text);
        }

        /// <summary>
        /// Returns the text pool slot for this cell, making sure it holds at least length
        /// characters. A Medium slot keeps its index, and its storage is replaced only when too
        /// small: capacity 8 with length 12 gets new storage of 12, written back with SetSlot.
        /// Otherwise a new buffer is acquired from the pool, and the kind byte is set to 2 directly
        /// rather than through SetKind. The slot index is stored, and method_62 is called on the
        /// node.
        /// </summary>
        internal int AllocateText(Worksheet2 sheet, int length)
        {
            SlotPool<CharBuffer> pool = GetStringStoreOf(sheet);
            int slot;
            if (Kind() == Worksheet2.FilterKind.Medium)
            {
                slot = get_IntegerValue();
                CharBuffer buffer = pool.Slots()[slot];
                if (buffer.Capacity() < length)
                {
                    buffer.SetStorage(CharBuffer.NewStorage(length));
                    pool.SetSlot(slot, buffer);
                }
            }
            else
            {
                CharBuffer created;
                created = default(CharBuffer);
                created.SetStorage(CharBuffer.NewStorage(length));
                slot = pool.Acquire(created);
                Extra = 2;
                set_IntegerValue(slot);
                sheet.method_69()[GetNodeIndex()].method_62();
            }
            return slot;
        }

        internal void SetTextRef(WorkbookContext context, ref CharBuffer text)
        {
            SetTextValue(GetSheet(context), ref text);
        }

        /// <summary>
        /// Same rules as SetText for CharBuffer input. An empty buffer becomes Dotted; otherwise
        /// the text is assigned into a pool slot that belongs to this sheet.
        /// </summary>
        internal void SetTextValue(Worksheet2 sheet, ref CharBuffer text)
        {
            int length = text.Length();
            if (length == 0)
            {
                SetKind(sheet.GetWorkbookSet(), Worksheet2.FilterKind.Dotted);
                return;
            }
            int slot = AllocateText(sheet, length);
            GetStringTableOf(sheet)[slot].Assign(ref text);
        }

        /// <summary>
        /// Turns the slot into zero, releasing text if held. It does nothing if the slot is already
        /// NoBorder.
        /// </summary>
        internal void ClearNumber(WorkbookContext context)
        {
            if (Kind() != Worksheet2.FilterKind.NoBorder)
            {
                ClearReferenceToNumber(context);
                Number = 0d;
            }
        }

        /// <summary>
        /// Feeds this slot into an aggregate. A node containing an array is skipped entirely, even
        /// before evaluation. Otherwise: zero calls AccumulateZero, numbers are passed by
        /// reference, logicals only increment a count, and text and blank both go to CountNonEmpty.
        /// Double and any unknown kind are recorded as errors.
        /// </summary>
        internal void Visit(ref CalcEngine.EvalState state, FormulaNodes.AggregateFunction function, FormulaNodes.AggregateFunction.AggregateKind kind)
        {
            if (!GetNode(state.Book).ContainsArray())
            {
                EnsureReady(ref state);
                switch (Kind())
                {
                    case Worksheet2.FilterKind.NoBorder:
                        function.AccumulateZero(ref state, kind);
                        return;
                    case Worksheet2.FilterKind.Thin:
                        function.AccumulateAggregateValue(ref state, kind, ref Number);
                        return;
                    case Worksheet2.FilterKind.Thick:
                        function.IncrementCount(ref state, kind);
                        return;
                    default:
                        function.RecordError(ref state, kind, ErrorValue());
                        return;
                    case Worksheet2.FilterKind.Medium:
                    case Worksheet2.FilterKind.Dotted:
                        function.CountNonEmpty(ref state, kind);
                        return;
                }
            }
        }

        /// <summary>
        /// The action runs at most once: with Number for Thin, or with 0 for NoBorder. For every
        /// other kind it is not called and no error is raised.
        /// </summary>
        internal void InvokeWithNumber(WorkbookContext context, int index, System.Action<double> action)
        {
            EnsureCalculated(context, index);
            if (Kind() == Worksheet2.FilterKind.Thin)
            {
                action.Invoke(Number);
                return;
            }
            if (Kind() == Worksheet2.FilterKind.NoBorder)
            {
                action.Invoke(0d);
                return;
            }
        }

        /// <summary>
        /// Evaluates the slot, then routes it to the criteria test for its kind. Blank is tested as
        /// empty text, through a local copy passed by reference. Double and any unknown kind go to
        /// MatchesError.
        /// </summary>
        internal bool Dispatch(ref CalcEngine.EvalState state, ref CalcEngine.CriteriaMatch criteria)
        {
            EnsureReady(ref state);
            switch (Kind())
            {
                case Worksheet2.FilterKind.NoBorder:
                    return criteria.MatchesZero(ref state);
                case Worksheet2.FilterKind.Thin:
                    return criteria.MatchesNumber(ref state, Number);
                case Worksheet2.FilterKind.Medium:
                    return criteria.MatchesRange(ref state, ref GetStringTable(state.Book)[get_IntegerValue()]);
                case Worksheet2.FilterKind.Thick:
                    return criteria.MatchesNegation(ref state, LogicalValue());
                default:
                    return criteria.MatchesError(ref state, ErrorValue());
                case Worksheet2.FilterKind.Dotted:
                    CharBuffer empty = CharBuffer.Empty;
                    return criteria.MatchesRange(ref state, ref empty);
            }
        }

        /// <summary>
        /// Same routing as Dispatch, but without EnsureReady, and text is read from the given
        /// sheet's pool rather than through state.Book.
        /// </summary>
        internal bool DispatchOnSheet(ref CalcEngine.EvalState state, Worksheet2 sheet, ref CalcEngine.CriteriaMatch criteria)
        {
            switch (Kind())
            {
                case Worksheet2.FilterKind.NoBorder:
                    return criteria.MatchesZero(ref state);
                case Worksheet2.FilterKind.Thin:
                    return criteria.MatchesNumber(ref state, Number);
                case Worksheet2.FilterKind.Medium:
                    return criteria.MatchesRange(ref state, ref GetStringTableOf(sheet)[get_IntegerValue()]);
                case Worksheet2.FilterKind.Thick:
                    return criteria.MatchesNegation(ref state, LogicalValue());
                default:
                    return criteria.MatchesError(ref state, ErrorValue());
                case Worksheet2.FilterKind.Dotted:
                    CharBuffer empty = CharBuffer.Empty;
                    return criteria.MatchesRange(ref state, ref empty);
            }
        }

        /// <summary>
        /// Evaluates the slot, then adds numbers and zero to the state's running total. An error is
        /// moved onto the state. Text, logicals and blanks are skipped silently.
        /// </summary>
        internal void PushNumber(ref CalcEngine.EvalState state)
        {
            EnsureReady(ref state);
            if (Kind() == Worksheet2.FilterKind.Thin)
            {
                state.runningTotal.method_2(Number);
                return;
            }
            if (Kind() == Worksheet2.FilterKind.NoBorder)
            {
                state.runningTotal.method_5();
                return;
            }
            if (Kind() == Worksheet2.FilterKind.Double)
            {
                state.set_Error(ErrorValue());
            }
        }

        /// <summary>
        /// Same as PushNumber, but it reports true only when something was added, that is for Thin
        /// and NoBorder. Errors return false after being set on the state.
        /// </summary>
        internal bool TryPushNumber(ref CalcEngine.EvalState state)
        {
            EnsureReady(ref state);
            if (Kind() == Worksheet2.FilterKind.Thin)
            {
                state.runningTotal.method_2(Number);
                return true;
            }
            if (Kind() == Worksheet2.FilterKind.NoBorder)
            {
                state.runningTotal.method_5();
                return true;
            }
            if (Kind() == Worksheet2.FilterKind.Double)
            {
                state.set_Error(ErrorValue());
            }
            return false;
        }

        /// <summary>
        /// PushNumber without EnsureReady; the slot must already be current.
        /// </summary>
        internal void PushValue(ref CalcEngine.EvalState state)
        {
            if (Kind() == Worksheet2.FilterKind.Thin)
            {
                state.runningTotal.method_2(Number);
                return;
            }
            if (Kind() == Worksheet2.FilterKind.NoBorder)
            {
                state.runningTotal.method_5();
                return;
            }
            if (Kind() == Worksheet2.FilterKind.Double)
            {
                state.set_Error(ErrorValue());
            }
        }

        /// <summary>
        /// Does nothing when the context's calculation mode is 0 or NeverRecalc is set. Otherwise,
        /// when the engine's cursor check method_45 passes, it first recalculates dirty cells if
        /// the engine is not already calculating. The node is then evaluated at index if its bounds
        /// say so or the slot is flagged Quaternary. The calculating value captured before
        /// RecalculateDirty is what EvaluateNode receives.
        /// </summary>
        internal void EnsureCalculated(WorkbookContext context, int index)
        {
            if (context.CalculationMode() != 0 && !context.NeverRecalc)
            {
                CalcEngine engine = context.calcEngine;
                if (engine.Context.StateRef.evalCursor.method_45())
                {
                    bool calculating;
                    if (!(calculating = engine.IsCalculating()))
                    {
                        engine.RecalculateDirty();
                    }
                    RunStore.RunBounds[] bounds = context.GetStyleTables();
                    if (bounds[GetNodeIndex()].method_6(index) || IsMarkedDirty())
                    {
                        engine.EvaluateNode(new RunStore.RangeCursor(bounds[GetNodeIndex()].rowBlocks, index), calculating);
                    }
                }
            }
        }

        /// <summary>
        /// Compares all four stored fields. Because Number uses ==, two slots holding NaN never
        /// compare equal, while 0.0 and -0.0 do.
        /// </summary>
        internal bool IsSameState(ref ResultSlot other)
        {
            return NodeIndex == other.NodeIndex && FlagBits == other.FlagBits && Number == other.Number && Extra == other.Extra;
        }

        /// <summary>
        /// A locked state skips the check. Otherwise the slot is refreshed only when its node
        /// reports pending through method_5, the same test IsPending uses.
        /// </summary>
        internal void EnsureReady(ref CalcEngine.EvalState state)
        {
            if (state.IsLocked())
            {
                return;
            }
            if (state.GetStyleTable()[GetNodeIndex()].method_5(ref state))
            {
                RefreshState(ref state);
            }
        }

        /// <summary>
        /// Reads the NodeIndex field directly, where most other members go through GetNodeIndex().
        /// </summary>
        internal RunStore GetOwnerCell(WorkbookContext context)
        {
            return context.GetStyleTables()[NodeIndex].rowBlocks;
        }

        /// <summary>
        /// Moves the state's condition cursor to this slot's owning store, using the state's
        /// current cursor.
        /// </summary>
        private void UpdateDirtyState(ref CalcEngine.EvalState state)
        {
            state.conditionCursor.method_7(GetOwnerCell(state.Book), ref state.Cursor);
        }

        /// <summary>
        /// Calls to this method are dropped when DEBUG is not defined, and its body is empty in any
        /// case.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void TraceDebug(ref CalcEngine.EvalState state)
        {
        }

        /// <summary>
        /// The cursor is positioned on the owning store before ProcessDependency runs on this slot,
        /// so the dependency work sees the right owner.
        /// </summary>
        internal void RefreshState(ref CalcEngine.EvalState state)
        {
            UpdateDirtyState(ref state);
            state.ProcessDependency(ref this);
        }

        /// <summary>
        /// Performs the same two steps as RefreshState, written inline.
        /// </summary>
        internal void RecomputeState(ref CalcEngine.EvalState state)
        {
            state.conditionCursor.method_7(GetOwnerCell(state.Book), ref state.Cursor);
            state.ProcessDependency(ref this);
        }

        internal bool IsPending(ref CalcEngine.EvalState state)
        {
            return state.GetStyleTable()[GetNodeIndex()].method_5(ref state);
        }

        /// <summary>
        /// Casts the raw byte with no range check, so a value outside the known kinds falls into
        /// the default branches of the switches above.
        /// </summary>
        internal Worksheet2.FilterKind Kind()
        {
            return (Worksheet2.FilterKind)Extra;
        }

        private Worksheet2.ResultSlot.CellFlags GetFlags()
        {
            return (Worksheet2.ResultSlot.CellFlags)FlagBits;
        }

        /// <summary>
        /// Flags are stored in a single byte, so only the low eight bits of the value are kept.
        /// </summary>
        private void SetFlags(Worksheet2.ResultSlot.CellFlags flags)
        {
            FlagBits = (byte)flags;
        }

        /// <summary>
        /// Tests the Quaternary bit. BindTo and EnsureCalculated read it to decide whether the
        /// engine must detach or evaluate this slot's node.
        /// </summary>
        internal bool IsMarkedDirty()
        {
            return (GetFlags() & Worksheet2.ResultSlot.CellFlags.Quaternary) != 0;
        }

        internal void SetMarkedDirty()
        {
            SetFlags(GetFlags() | Worksheet2.ResultSlot.CellFlags.Quaternary);
        }

        internal void ClearMarkedDirty()
        {
            SetFlags(GetFlags() & ~(Worksheet2.ResultSlot.CellFlags.Quaternary));
        }
    }
}
