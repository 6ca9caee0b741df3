/*
 * Computes order statistics over a list of numbers: the most frequent values, a value at a
 * fractional position, the relative standing of a number, and its rank. It also parses weekend
 * arguments for working-day calculations. Each function gathers its list argument into the shared
 * state.Iteration accumulator and works on the numbers added since a saved start count. It then
 * truncates the accumulator back to that count and restores the saved owner and mode, so an
 * enclosing accumulation finds its state unchanged. Every function has three routes. BindTo
 * evaluates the arguments directly. Emit is used inline or recursively: it pushes one level per
 * argument and switches to EvaluateRangeArgs when an argument reports an array. StoreError and
 * EvaluateInPlace work on arguments that already sit in consecutive slots. The weekend base turns
 * its argument into a seven-character pattern plus a working-day count, and keeps only date
 * serials that fall on working days.
 */
using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
    internal sealed partial class ModeFunction : ArrayFunctionBase
    {
        /// <summary>
        /// Reads the frequencies of the distinct values from the tail of the counts array and
        /// writes every value tied for the highest frequency into a one-column grid, in accumulator
        /// order. maxFrequency starts at 1, so a value seen once can never win. With frequencies
        /// [1,3,2,3] the maximum is 3, modeCount ends at 2, and the values at positions 1 and 3 are
        /// written. When every frequency is 1, modeIndex stays -1 and the result is #N/A.
        /// </summary>
        private void ComputeMode(ref CalcEngine.EvalState state, int argumentIndex, ResultWriter result)
        {
            int distinctCount = state.Iteration.Count;
            int modeIndex = -1;
            int maxFrequency = 1;
            int modeCount = 0;
            int[] frequencies = state.Iteration.GetCounts();
            // The counts for the current distinct set are the last distinctCount entries, so
            // offset skips any entries that come before them.
            int offset = state.Iteration.CountsLength() - distinctCount;
            for (int i = 0; i < distinctCount; i++)
            {
                int frequency = frequencies[offset + i];
                if (frequency > maxFrequency)
                {
                    // A new maximum restarts the tie count at one, discarding increments that
                    // earlier frequencies equal to the starting value of 1 may have made.
                    maxFrequency = frequency;
                    modeIndex = i;
                    modeCount = 1;
                    continue;
                }
                if (frequency != maxFrequency)
                {
                    continue;
                }
                modeCount++;
            }
            if (modeIndex >= 0)
            {
                // The grid is sized to exactly the number of ties. The second loop tests the same
                // equality as the first, so row never passes modeCount - 1.
                result.EnsureCellGrid(modeCount, 1);
                int row = 0;
                for (int j = 0; j < distinctCount; j++)
                {
                    if (frequencies[offset + j] == maxFrequency)
                    {
                        // Values are indexed from the tail of their array in the same way as the
                        // counts, so position j in both arrays refers to the same distinct value.
                        result.GetSecondVector().GetCell(row++, 0).SetNumber(state.Iteration.GetValues()[state.Iteration.ValueCount() - distinctCount + j]);
                    }
                }
            }
            else
            {
                state.set_Error(ValueError.NA);
            }
        }
    }

    /// <summary>
    /// Returns the number found at a fractional position within the accumulated numbers,
    /// interpolating linearly between neighbours. functionKind chooses between the count - 1 and
    /// count + 1 scalings, and whether a whole number from 0 to 4 is read as quarter steps.
    /// </summary>
    internal sealed class PercentileFunction : ArrayFunctionBase
    {
        /// <summary>
        /// Compared in ComputePercentile against 127, 134 and 135; any other value takes the count
        /// + 1 scaling with no quarter steps.
        /// </summary>
        private int functionKind;

        internal PercentileFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner, int functionKind)
            : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, owner)
        {
            this.functionKind = functionKind;
        }

        internal override bool ReturnsArray2()
        {
            return true;
        }

        internal override void PutValues(ref CalcEngine.EvalState state, Worksheet2.ResultSlot[] values, int start, int count)
        {
            // Each Put method appends to the shared accumulator; ComputePercentile learns how many
            // numbers arrived by comparing ValueCount before and after evaluating the values
            // argument.
            state.Iteration.AddValues(values, start, count);
        }

        internal override void PutNumbers(ref CalcEngine.EvalState state, double[] values, int start, int count)
        {
            state.Iteration.AddNumbers(values, start, count);
        }

        internal override void PutNumber(ref CalcEngine.EvalState state, double value)
        {
            state.Iteration.AddNumber(value);
        }

        internal override void Begin(ref CalcEngine.EvalState state)
        {
            state.Iteration.AddZero();
        }

        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
        {
            // Exactly two arguments are required; otherwise the error left by the check is
            // written. The values are bound into result itself and the percent onto a freshly
            // pushed level. ComputePercentile reads the values out of result before writing the
            // answer into it.
            if (CheckExactCount(ref state, 2))
            {
                arguments[0].BindTo(ref state, result);
                state.PushLevel();
                ResultWriter percent = state.CurrentNode2();
                arguments[1].BindTo(ref state, percent);
                ComputePercentile(ref state, result, percent, result);
                // One PopLevel matches the one PushLevel above.
                state.PopLevel();
            }
            else
            {
                result.method_1(state.get_Error());
            }
        }

        internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
        {
            if (CheckExactCount(ref state, 2))
            {
                // The arguments already sit in consecutive slots: the values at index and the
                // percent at index + 1.
                ComputePercentile(ref state, state.get_Slots()[index], state.get_Slots()[index + 1], sink);
            }
            else
            {
                sink.method_1(state.get_Error());
            }
        }

        internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
        {
            if (CheckExactCount(ref state, 2))
            {
                // Outside inline or recursive evaluation the plain BindTo route is enough.
                if (!IsInline() && !state.get_IsRecursive())
                {
                    BindTo(ref state, result);
                    return;
                }
                // The iterating flag taken here is restored on every exit from this branch,
                // including the early error return below.
                bool iterating = state.TakeFlag();
                int slotIndex = state.get_SlotIndex();
                state.PushLevel();
                ResultWriter values = state.CurrentNode2();
                arguments[0].BindTo(ref state, values);
                // Only the values level has been pushed at this point, so a single PopLevel
                // unwinds it.
                if (state.HasError())
                {
                    state.PopLevel();
                    result.method_1(state.get_Error());
                    state.set_IsIterating(iterating);
                    return;
                }
                state.PushLevel();
                ResultWriter percent = state.CurrentNode2();
                FormulaNode node = arguments[1];
                // A percent argument that already yields a number is emitted; anything else is
                // bound, so references and arrays are resolved into the level.
                if (node.ReturnsNumber())
                {
                    node.Emit(ref state, percent);
                }
                else
                {
                    node.BindTo(ref state, percent);
                }
                // When method_58 reports an array percent, EvaluateRangeArgs evaluates the
                // function over the slots from slotIndex + 1, and the outcome left in that first
                // slot is copied into result.
                bool isArray = method_58(ref state, arguments[1], percent);
                if (state.IsErrorFree())
                {
                    if (isArray)
                    {
                        EvaluateRangeArgs(ref state, slotIndex + 1);
                        result.CopyFrom(ref state, state.get_Slots()[slotIndex + 1], false);
                    }
                    else
                    {
                        BindTo(ref state, result);
                    }
                }
                else
                {
                    result.method_1(state.get_Error());
                }
                // Popping by the difference between the current and the saved slot index unwinds
                // every level pushed since entry, whichever route ran.
                state.PopLevels(state.get_SlotIndex() - slotIndex);
                state.set_IsIterating(iterating);
                return;
            }
            result.method_1(state.get_Error());
        }

        internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
        {
            if (PrepareArguments(ref state, true) && CheckExactCount(ref state, 2))
            {
                ResultWriter current = state.CurrentNode2();
                // The current node serves as both the values source and the destination; the
                // percent sits in the next slot.
                ComputePercentile(ref state, current, state.get_Slots()[state.get_SlotIndex() + 1], current);
            }
        }

        internal override bool AcceptsArgumentIndex(int index)
        {
            return index == 1;
        }

        /// <summary>
        /// Runs the values argument into the accumulator in Numbers mode with this node as owner,
        /// reads the percent, and computes the result. Afterwards it truncates back to start and
        /// restores owner and mode, even when an error was set along the way.
        /// </summary>
        private void ComputePercentile(ref CalcEngine.EvalState state, ResultWriter values, ResultWriter percent, ResultSink sink)
        {
            if (state.HasError())
            {
                sink.method_1(state.get_Error());
                return;
            }
            FormulaNode savedOwner = state.Iteration.Owner;
            IterationState.AccumulatorMode savedMode = state.Iteration.Mode;
            // start marks where this call's numbers begin; count is how far ValueCount grew past
            // it.
            int start = state.Iteration.ValueCount();
            state.Iteration.Mode = IterationState.AccumulatorMode.Numbers;
            state.Iteration.Owner = this;
            values.EvaluateToState(ref state);
            int count = state.Iteration.ValueCount() - start;
            double position = percent.EvaluateDouble(ref state);
            // An empty list (count 0) or any error raised while evaluating either argument leads
            // to #NUM!.
            if (count != 0 && state.IsErrorFree())
            {
                double[] data = state.Iteration.GetValues();
                if (functionKind == 135 || functionKind == 134)
                {
                    // For kinds 134 and 135, a position from 0 to 4 is converted by ToIntChecked
                    // and scaled by 0.25, so 3 becomes 0.75. A position outside 0 to 4 passes
                    // unchanged to the 0 to 1 check below and fails there.
                    if (position >= 0.0 && position <= 4.0)
                    {
                        position = state.ToIntChecked(position) * 0.25;
                    }
                }
                if (position >= 0.0 && position <= 1.0)
                {
                    // Kinds 127 and 135 map p to p*(count-1): with five numbers and p = 0.3 that
                    // gives 1.2, so floor 1 and fraction 0.2. The other kinds use p*(count+1)-1:
                    // 0.3 gives 0.8 (floor 0, fraction 0.8), and p = 0.1 gives -0.4, which ends in
                    // #NUM!.
                    if (functionKind == 135 || functionKind == 127)
                    {
                        position *= count - 1;
                    }
                    else
                    {
                        position *= count + 1;
                        position -= 1.0;
                    }
                    double floor = Math.Floor(position);
                    int index = (int)floor;
                    // Interpolation needs a right-hand neighbour, so floor must lie strictly below
                    // count - 1; a negative floor also falls through to the later branches.
                    if (floor >= 0.0 && floor < count - 1)
                    {
                        double fraction = position - floor;
                        // A fraction no larger than position times 2^-52 (the spacing of doubles
                        // near 1) counts as zero, and the element is taken directly instead of
                        // interpolated. At position 0 the fraction is 0 and data[0] is returned.
                        if (fraction <= position * 2.220446049250313e-16)
                        {
                            sink.SetNumber(data[index]);
                        }
                        else
                        {
                            // Example: data[1] = 10, data[2] = 20 and fraction 0.2 give 10 + 10 *
                            // 0.2 = 12.
                            sink.method_54(ref state, data[index] + (data[index + 1] - data[index]) * fraction);
                        }
                    }
                    else if (index == count - 1 && global::MathHelper.Compare(ref position, ref floor) == 0)
                    {
                        sink.SetNumber(data[index]);
                    }
                    else
                    {
                        state.set_Error(ValueError.Num);
                    }
                }
                else
                {
                    state.set_Error(ValueError.Num);
                }
            }
            else
            {
                state.set_Error(ValueError.Num);
            }
            // The accumulator is truncated before mode and owner are restored and End is called;
            // this runs on every path past the initial error check.
            state.Iteration.Truncate(start);
            state.Iteration.Mode = savedMode;
            state.Iteration.Owner = savedOwner;
            state.Iteration.End();
        }
    }

    /// <summary>
    /// Finds where a number falls among the accumulated numbers and returns that position as a
    /// fraction, truncated to a number of decimal digits (three by default). Kind 129 divides by
    /// count - 1; the other kinds divide by count + 1 and add 1/(count + 1).
    /// </summary>
    internal sealed class PercentRankFunction : ArrayFunctionBase
    {
        private int functionKind;

        internal PercentRankFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner, int functionKind)
            : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, owner)
        {
            this.functionKind = functionKind;
        }

        internal override bool ReturnsArray2()
        {
            return true;
        }

        internal override void PutNumbers(ref CalcEngine.EvalState state, double[] values, int start, int count)
        {
            state.Iteration.AddNumbers(values, start, count);
        }

        internal override void PutValues(ref CalcEngine.EvalState state, Worksheet2.ResultSlot[] values, int start, int count)
        {
            state.Iteration.AddValues(values, start, count);
        }

        internal override void PutNumber(ref CalcEngine.EvalState state, double value)
        {
            state.Iteration.AddNumber(value);
        }

        internal override void Begin(ref CalcEngine.EvalState state)
        {
            state.Iteration.AddZero();
        }

        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
        {
            // Two or three arguments: values, number and an optional significance.
            if (CheckCountRange(ref state, 2, 3))
            {
                EvaluateRankArgs(ref state, result);
            }
            else
            {
                result.method_1(state.get_Error());
            }
        }

        internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
        {
            if (CheckCountRange(ref state, 2, 3))
            {
                if (!IsInline() && !state.get_IsRecursive())
                {
                    BindTo(ref state, result);
                    return;
                }
                // The iterating flag is saved here and restored on both exits from this branch.
                bool iterating = state.TakeFlag();
                int slotIndex = state.get_SlotIndex();
                state.PushLevel();
                ResultWriter values = state.CurrentNode2();
                // The values are bound first; an error there unwinds the single level pushed so
                // far.
                arguments[0].BindTo(ref state, values);
                if (state.HasError())
                {
                    state.PopLevel();
                    result.method_1(state.get_Error());
                    state.set_IsIterating(iterating);
                    return;
                }
                state.PushLevel();
                ResultWriter number = state.CurrentNode2();
                FormulaNode node = arguments[1];
                if (node.ReturnsNumber())
                {
                    node.Emit(ref state, number);
                }
                else
                {
                    node.BindTo(ref state, number);
                }
                // The call switches to array evaluation when method_58 reports an array for the
                // number, and also, below, for the significance.
                bool isArray = method_58(ref state, node, number);
                ResultWriter significance = null;
                if (ArgumentCount() == 3)
                {
                    state.PushLevel();
                    significance = state.CurrentNode2();
                    node = arguments[2];
                    if (node.ReturnsNumber())
                    {
                        node.Emit(ref state, significance);
                    }
                    else
                    {
                        node.BindTo(ref state, significance);
                    }
                    if (method_58(ref state, node, significance))
                    {
                        isArray = true;
                    }
                }
                if (state.IsErrorFree())
                {
                    if (isArray)
                    {
                        EvaluateRangeArgs(ref state, slotIndex + 1);
                        result.CopyFrom(ref state, state.get_Slots()[slotIndex + 1], false);
                    }
                    else
                    {
                        BindTo(ref state, result);
                    }
                }
                else
                {
                    result.method_1(state.get_Error());
                }
                // Popping by the slot-index difference removes two or three levels, depending on
                // how many were pushed.
                state.PopLevels(state.get_SlotIndex() - slotIndex);
                state.set_IsIterating(iterating);
                return;
            }
            result.method_1(state.get_Error());
        }

        internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
        {
            if (CheckCountRange(ref state, 2, 3))
            {
                // The slots hold the values at index, the number at index + 1 and, with three
                // arguments, the significance at index + 2.
                ComputePercentRank(ref state, sink, state.get_Slots()[index], state.get_Slots()[index + 1], (ArgumentCount() == 3) ? state.get_Slots()[index + 2] : null);
                return;
            }
            sink.method_1(state.get_Error());
        }

        internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
        {
            if (PrepareArguments(ref state, true) && CheckCountRange(ref state, 2, 3))
            {
                // The current node serves as both the sink and the values source; the number and
                // optional significance follow in the next slots.
                ComputePercentRank(ref state, state.CurrentNode2(), state.CurrentNode2(), state.get_Slots()[state.get_SlotIndex() + 1], (ArgumentCount() == 3) ? state.get_Slots()[state.get_SlotIndex() + 2] : null);
            }
        }

        internal override bool AcceptsArgumentIndex(int index)
        {
            return index > 0;
        }

        /// <summary>
        /// Binds the values into result and puts the number and optional significance on levels of
        /// their own. PopLevels(ArgumentCount() - 1) then removes exactly the one or two levels
        /// pushed here.
        /// </summary>
        private void EvaluateRankArgs(ref CalcEngine.EvalState state, ResultWriter result)
        {
            arguments[0].BindTo(ref state, result);
            state.PushLevel();
            ResultWriter number = state.CurrentNode2();
            arguments[1].BindTo(ref state, number);
            ResultWriter significance = null;
            if (ArgumentCount() == 3)
            {
                state.PushLevel();
                significance = state.CurrentNode2();
                arguments[2].BindTo(ref state, significance);
            }
            ComputePercentRank(ref state, result, result, number, significance);
            state.PopLevels(ArgumentCount() - 1);
        }

        private void ComputePercentRank(ref CalcEngine.EvalState state, ResultSink sink, ResultWriter values, ResultWriter number, ResultWriter significance)
        {
            if (state.HasError())
            {
                sink.method_1(state.get_Error());
                return;
            }
            FormulaNode savedOwner = state.Iteration.Owner;
            IterationState.AccumulatorMode savedMode = state.Iteration.Mode;
            int start = state.Iteration.ValueCount();
            state.Iteration.Mode = IterationState.AccumulatorMode.Numbers;
            state.Iteration.Owner = this;
            values.EvaluateToState(ref state);
            int count = state.Iteration.ValueCount() - start;
            double value = number.EvaluateDouble(ref state);
            // With no significance, 3 digits are used. A significance of zero or less fails the
            // check below and gives #N/A.
            int digits = (significance != null) ? significance.method_25(ref state) : 3;
            if (state.IsErrorFree() && count != 0 && digits > 0)
            {
                double[] data = state.Iteration.GetValues();
                // Binary search over the accumulated range from start to its last element; it
                // relies on the numbers being in ascending order. It stops at the first element
                // not below value. With [1,2,4,8] and value 3, mid moves from 1 to 2 and the loop
                // breaks because mid equals low, leaving mid on the 4.
                int high = state.Iteration.ValueCount() - 1;
                int low = start;
                int mid = (low + high) / 2;
                // A value above every element drives low up to high and the loop ends with mid on
                // the last element. A value below every element breaks with mid at start. Both
                // cases fail the tests below and give #N/A.
                while (low != high)
                {
                    if (value > data[mid])
                    {
                        low = mid + 1;
                    }
                    else
                    {
                        if (mid == low || value > data[mid - 1])
                        {
                            break;
                        }
                        high = mid - 1;
                    }
                    mid = (low + high) / 2;
                }
                // For kind 129, an exact match scores its zero-based rank over count - 1, so 4 in
                // [1,2,4,8] gives 2/3. A match on the last element scores 1.0, which also avoids
                // dividing by zero when count is 1.
                if (functionKind == 129)
                {
                    if (value == data[mid])
                    {
                        if (mid + 1 == state.Iteration.ValueCount())
                        {
                            value = 1.0;
                        }
                        else
                        {
                            value = (mid - start) / (double)(count - 1);
                        }
                    }
                    else if (value < data[mid] && mid > start && value > data[mid - 1])
                    {
                        // A value strictly between two neighbours interpolates: 3 in [1,2,4,8]
                        // gives (1 + (3-2)/(4-2)) / 3 = 0.5.
                        value = (mid - start - 1 + (value - data[mid - 1]) / (data[mid] - data[mid - 1])) / (count - 1);
                    }
                    else
                    {
                        state.set_Error(ValueError.NA);
                    }
                }
                else if (value == data[mid])
                {
                    // The other kinds divide by count + 1 and add 1/(count + 1): 4 in [1,2,4,8]
                    // gives 2/5 + 1/5 = 0.6, and 3 gives 1.5/5 + 1/5 = 0.5.
                    value = (mid - start) / (double)(count + 1) + 1.0 / (count + 1);
                }
                else if (value < data[mid] && mid > start && value > data[mid - 1])
                {
                    value = (mid - start - 1 + (value - data[mid - 1]) / (data[mid] - data[mid - 1])) / (count + 1) + 1.0 / (count + 1);
                }
                else
                {
                    state.set_Error(ValueError.NA);
                }
                // For 1 to 20 digits the value is truncated, not rounded, to that many decimals.
                // With 3 digits, 0.6666… scales to 666.6…, floors to 666 and scales back to 0.666.
                // Above 20 digits the value passes through unchanged.
                if (digits <= 20)
                {
                    global::MathHelper.ScaleByPowerOfTen(ref value, digits);
                    if (functionKind == 128)
                    {
                        // Kind 128 first rounds the scaled value to one decimal, so a product such
                        // as 299.99999999999994 floors to 300 rather than 299.
                        value = Math.Round(value, 1);
                    }
                    value = Math.Floor(value);
                    global::MathHelper.ScaleByPowerOfTen(ref value, -digits);
                }
                sink.SetNumber(value);
            }
            else
            {
                state.set_Error(ValueError.NA);
            }
            // Same cleanup order as in ComputePercentile, reached on every path past the initial
            // error check.
            state.Iteration.Truncate(start);
            state.Iteration.Mode = savedMode;
            state.Iteration.Owner = savedOwner;
            state.Iteration.End();
        }
    }

    /// <summary>
    /// Returns the 1-based position of a number among the accumulated numbers. Positions count from
    /// the top unless the third argument is nonzero; kind 138 averages the positions of tied
    /// values.
    /// </summary>
    internal sealed class RankFunction : ArrayFunctionBase
    {
        private int functionKind;

        internal RankFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner, int functionKind)
            : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, owner)
        {
            this.functionKind = functionKind;
        }

        internal override bool ReturnsArray2()
        {
            return true;
        }

        internal override void PutValues(ref CalcEngine.EvalState state, Worksheet2.ResultSlot[] values, int start, int count)
        {
            state.Iteration.AddValues(values, start, count);
        }

        internal override void PutNumbers(ref CalcEngine.EvalState state, double[] values, int start, int count)
        {
            state.Iteration.AddNumbers(values, start, count);
        }

        internal override void PutNumber(ref CalcEngine.EvalState state, double value)
        {
            state.Iteration.AddNumber(value);
        }

        internal override void Begin(ref CalcEngine.EvalState state)
        {
            state.Iteration.AddZero();
        }

        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
        {
            if (CheckCountRange(ref state, 2, 3))
            {
                EvaluateRankArgs(ref state, result);
            }
            else
            {
                result.method_1(state.get_Error());
            }
        }

        internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
        {
            if (CheckCountRange(ref state, 2, 3))
            {
                if (!IsInline() && !state.get_IsRecursive())
                {
                    BindTo(ref state, result);
                    return;
                }
                bool iterating = state.TakeFlag();
                int slotIndex = state.get_SlotIndex();
                // Here the number comes first and is checked for an error before the values are
                // bound, so on failure only its own level is popped.
                state.PushLevel();
                ResultWriter number = state.CurrentNode2();
                FormulaNode node = arguments[0];
                if (node.ReturnsNumber())
                {
                    node.Emit(ref state, number);
                }
                else
                {
                    node.BindTo(ref state, number);
                }
                if (state.HasError())
                {
                    state.PopLevel();
                    result.method_1(state.get_Error());
                    state.set_IsIterating(iterating);
                    return;
                }
                // method_58 runs on the number after that check; the optional order argument can
                // also switch the call to array evaluation.
                bool isArray = method_58(ref state, node, number);
                state.PushLevel();
                ResultWriter values = state.CurrentNode2();
                arguments[1].BindTo(ref state, values);
                ResultWriter order = null;
                if (ArgumentCount() == 3)
                {
                    state.PushLevel();
                    order = state.CurrentNode2();
                    node = arguments[2];
                    if (node.ReturnsNumber())
                    {
                        node.Emit(ref state, order);
                    }
                    else
                    {
                        node.BindTo(ref state, order);
                    }
                    if (method_58(ref state, node, order))
                    {
                        isArray = true;
                    }
                }
                if (state.IsErrorFree())
                {
                    if (isArray)
                    {
                        EvaluateRangeArgs(ref state, slotIndex + 1);
                        result.CopyFrom(ref state, state.get_Slots()[slotIndex + 1], false);
                    }
                    else
                    {
                        BindTo(ref state, result);
                    }
                }
                else
                {
                    result.method_1(state.get_Error());
                }
                // Popping by the slot-index difference removes every level pushed here, two or
                // three depending on the argument count.
                state.PopLevels(state.get_SlotIndex() - slotIndex);
                state.set_IsIterating(iterating);
                return;
            }
            result.method_1(state.get_Error());
        }

        internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
        {
            if (CheckCountRange(ref state, 2, 3))
            {
                // The slots hold the number at index, the values at index + 1 and, with three
                // arguments, the order at index + 2.
                ComputeLookupRank(ref state, sink, state.get_Slots()[index], state.get_Slots()[index + 1], (ArgumentCount() == 3) ? state.get_Slots()[index + 2] : null);
            }
            else
            {
                sink.method_1(state.get_Error());
            }
        }

        internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
        {
            if (PrepareArguments(ref state, true))
            {
                ComputeLookupRank(ref state, state.CurrentNode2(), state.CurrentNode2(), state.get_Slots()[state.get_SlotIndex() + 1], (ArgumentCount() == 3) ? state.get_Slots()[state.get_SlotIndex() + 2] : null);
            }
        }

        internal override bool AcceptsArgumentIndex(int index)
        {
            return index > 0;
        }

        /// <summary>
        /// Binds the number into result and puts the values and optional order on pushed levels.
        /// result is passed as both sink and number; ComputeLookupRank reads the number before
        /// anything is written to the sink.
        /// </summary>
        private void EvaluateRankArgs(ref CalcEngine.EvalState state, ResultWriter result)
        {
            arguments[0].BindTo(ref state, result);
            state.PushLevel();
            ResultWriter values = state.CurrentNode2();
            arguments[1].BindTo(ref state, values);
            ResultWriter order = null;
            if (ArgumentCount() == 3)
            {
                state.PushLevel();
                order = state.CurrentNode2();
                arguments[2].BindTo(ref state, order);
            }
            ComputeLookupRank(ref state, result, result, values, order);
            state.PopLevels(ArgumentCount() - 1);
        }

        /// <summary>
        /// Reads the number before switching the accumulator to Numbers mode and taking ownership,
        /// then gathers the values and reads the order. An absent or zero order means positions
        /// count from the largest value.
        /// </summary>
        private void ComputeLookupRank(ref CalcEngine.EvalState state, ResultSink sink, ResultWriter number, ResultWriter values, ResultWriter order)
        {
            if (state.HasError())
            {
                sink.method_1(state.get_Error());
                return;
            }
            FormulaNode savedOwner = state.Iteration.Owner;
            IterationState.AccumulatorMode savedMode = state.Iteration.Mode;
            int start = state.Iteration.ValueCount();
            double value = number.EvaluateDouble(ref state);
            state.Iteration.Mode = IterationState.AccumulatorMode.Numbers;
            state.Iteration.Owner = this;
            values.EvaluateToState(ref state);
            int count = state.Iteration.ValueCount() - start;
            bool ascending = order != null && order.EvaluateDouble(ref state) != 0.0;
            if (state.IsErrorFree())
            {
                double[] data = state.Iteration.GetValues();
                int low = start;
                int high = state.Iteration.ValueCount() - 1;
                int mid = (low + high) / 2;
                // Binary search over an ascending list. On equality it keeps narrowing toward the
                // lowest equal index when ascending and toward the highest when descending. With
                // [2,5,5,9] and value 5, ascending stops at index 1 and descending at index 2.
                int match = -1;
                while (low <= high)
                {
                    if (value > data[mid])
                    {
                        low = mid + 1;
                    }
                    else if (value < data[mid])
                    {
                        high = mid - 1;
                    }
                    else if (ascending)
                    {
                        if (mid <= low || value != data[mid - 1])
                        {
                            match = mid;
                            break;
                        }
                        high = mid - 1;
                    }
                    else
                    {
                        if (mid >= high || value != data[mid + 1])
                        {
                            match = mid;
                            break;
                        }
                        low = mid + 1;
                    }
                    mid = (low + high) / 2;
                }
                // Without an exact match, #N/A is written through method_42; the number has to be
                // one of the values.
                if (match < 0)
                {
                    sink.method_42(ref state, ValueError.NA);
                }
                else if (ascending)
                {
                    if (functionKind == 138)
                    {
                        int last = match;
                        while (last < count - 1 && data[last + 1] == data[match])
                        {
                            last++;
                        }
                        // Ascending rank is match - start + 1, so index 1 gives 2. Kind 138
                        // extends to the last equal element and averages: (1 + 2) / 2 + 1 = 2.5.
                        sink.SetNumber((match + (double)last) / 2.0 - start + 1.0);
                    }
                    else
                    {
                        sink.SetNumber(match - start + 1);
                    }
                }
                else
                {
                    if (functionKind == 138)
                    {
                        int first = match;
                        while (first > 0 && data[first - 1] == data[match])
                        {
                            first--;
                        }
                        // Descending rank counts down from ValueCount, so index 2 among four
                        // values gives 2. Kind 138 walks back to the first equal element and
                        // averages: 4 - (2 + 1) / 2 = 2.5.
                        sink.SetNumber(state.Iteration.ValueCount() - (match + (double)first) / 2.0);
                    }
                    else
                    {
                        sink.SetNumber(state.Iteration.ValueCount() - match);
                    }
                }
            }
            // The accumulator cleanup also runs when no rank was written because the state carried
            // an error.
            state.Iteration.Truncate(start);
            state.Iteration.Mode = savedMode;
            state.Iteration.Owner = savedOwner;
            state.Iteration.End();
        }
    }

    /// <summary>
    /// Base for the working-day functions. It turns a weekend argument into a seven-character
    /// pattern plus its working-day count, keeps only date serials that fall on working days, and
    /// provides the fixed Saturday-and-Sunday helpers.
    /// </summary>
    internal class WeekendFunctionBase : DateFunctionBase2
    {
        internal WeekendFunctionBase(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner, bool useDate1904)
            : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, owner, useDate1904)
        {
        }

        internal override void PutNumber(ref CalcEngine.EvalState state, double value)
        {
            // The value is truncated to an int serial, and serials outside 0 to 2958465 set #NUM!.
            // When the accumulator flag is set, only serials between Iteration.Count and
            // Iteration.High inclusive go on to the weekday test.
            int serial = (int)value;
            if (!state.HasError())
            {
                if (serial >= 0 && serial <= 2958465)
                {
                    if (!state.Iteration.Flag || (serial >= state.Iteration.Count && serial <= state.Iteration.High))
                    {
                        DateHelper date = default(DateHelper);
                        date.SetSerial(serial, UseDate1904);
                        // weekendDayIndexes maps the Weekday result to a position in the
                        // seven-character pattern, where '0' marks a working day.
                        if (state.Iteration.Pattern.CharAt(weekendDayIndexes[date.Weekday()]) == '0')
                        {
                            state.Iteration.AddNumber(value);
                        }
                    }
                }
                else
                {
                    state.set_Error(ValueError.Num);
                }
            }
        }

        internal override void Begin(ref CalcEngine.EvalState state)
        {
            // A list element reaching Begin or PutBoolean makes the whole evaluation #VALUE!.
            state.set_Error(ValueError.Value);
        }

        internal override void PutBoolean(ref CalcEngine.EvalState state, bool value)
        {
            state.set_Error(ValueError.Value);
        }

        /// <summary>
        /// Applies the argument and returns the number of working days, writing an error into
        /// weekendCode and returning 0 when the argument is rejected. Numeric and boolean forms are
        /// rewritten to their pattern text, so callers can read GetText() afterwards once the state
        /// is error-free.
        /// </summary>
        internal int ParseWeekendCode(ref CalcEngine.EvalState state, ResultWriter weekendCode)
        {
            weekendCode.ApplyValueTo(ref state);
            switch (weekendCode.GetKind())
            {
                case ArgumentKind.Number2:
                    {
                        int code = state.ToIntChecked(weekendCode.method_14());
                        // Codes 1 to 17 with a non-empty table entry are accepted, so 8, 9 and 10
                        // give #NUM!. For example, 11 becomes "0000001" with 6 working days.
                        if (code > 0 && code < 18 && weekendPatterns[code].Length > 0)
                        {
                            weekendCode.SetText(weekendPatterns[code]);
                            return weekendDayCounts[code];
                        }
                        weekendCode.method_42(ref state, ValueError.Num);
                        break;
                    }
                case ArgumentKind.Name2:
                    {
                        CharBuffer pattern = weekendCode.GetText();
                        // A text of exactly seven '0' or '1' characters is used as given and the
                        // count of '0's is returned, so "1000001" gives 5. Any other character or
                        // length gives #VALUE!.
                        if (pattern.Length() == 7)
                        {
                            int workdays = 0;
                            for (int i = 0; i < 7; i++)
                            {
                                if (pattern.CharAt(i) == '0')
                                {
                                    workdays++;
                                }
                                else if (pattern.CharAt(i) != '1')
                                {
                                    weekendCode.method_42(ref state, ValueError.Value);
                                    return 0;
                                }
                            }
                            return workdays;
                        }
                        weekendCode.method_42(ref state, ValueError.Value);
                        break;
                    }
                case ArgumentKind.Boolean:
                    // true is treated as code 1; false gives #NUM!.
                    if (weekendCode.method_12())
                    {
                        weekendCode.SetText(weekendPatterns[1]);
                        return weekendDayCounts[1];
                    }
                    weekendCode.method_42(ref state, ValueError.Num);
                    break;
                default:
                    weekendCode.method_42(ref state, ValueError.Num);
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Indexed by numeric weekend code; the empty entries at 0 and from 8 to 10 mark codes that
        /// ParseWeekendCode rejects.
        /// </summary>
        private static string[] weekendPatterns = new string[] { "", "0000011", "1000001", "1100000", "0110000", "0011000", "0001100", "0000110", "", "", "", "0000001", "1000000", "0100000", "0010000", "0001000", "0000100", "0000010" };
        /// <summary>
        /// Each entry is the number of '0's in the pattern at the same index, the working days per
        /// week.
        /// </summary>
        internal static int[] weekendDayCounts = new int[] { 0, 5, 5, 5, 5, 5, 5, 5, 0, 0, 0, 6, 6, 6, 6, 6, 6, 6 };
        internal static int[] weekendDayIndexes = new int[] { 0, 6, 0, 1, 2, 3, 4, 5 };

        /// <summary>Counts or steps working days from first by second (see the two users).</summary>
        internal delegate double WorkdayCompute(ref CalcEngine.EvalState state, double first, double second, CharBuffer weekend, int workdays, ResultWriter holidays);

        /// <summary>
        /// The forms with the fixed Saturday and Sunday weekend (pattern "0000011", five working
        /// days) and optional holidays as the third argument. The holidays are evaluated into the
        /// result node itself, which is then overwritten by the number.
        /// </summary>
        internal void BindFixedWeekend(ref CalcEngine.EvalState state, ResultWriter result, WorkdayCompute compute)
        {
            // The holidays, when present, are evaluated into result before the two date arguments.
            // result is passed on as the holidays only when there are three arguments.
            if (this.CheckCountRange(ref state, 2, 3))
            {
                if (this.ArgumentCount() == 3)
                {
                    if (this.arguments[2].ReturnsNumber())
                    {
                        this.arguments[2].Emit(ref state, result);
                    }
                    else
                    {
                        this.arguments[2].BindTo(ref state, result);
                    }
                }
                result.SetNumber(compute(ref state, this.EvaluateValue(ref state, this.arguments[0]), this.EvaluateValue(ref state, this.arguments[1]), new CharBuffer("0000011"), 5, (this.ArgumentCount() == 3) ? result : null));
            }
        }

        /// <summary>BindFixedWeekend on arguments already evaluated into consecutive slots.</summary>
        internal void StoreFixedWeekend(ref CalcEngine.EvalState state, int index, ResultSink sink, WorkdayCompute compute)
        {
            if (this.CheckCountRange(ref state, 2, 3))
            {
                // The slots hold the two numbers at index and index + 1 and the holidays, when
                // present, at index + 2.
                sink.SetNumber(compute(ref state, this.EvaluateNumber(ref state, state.get_Slots()[index]), this.EvaluateNumber(ref state, state.get_Slots()[index + 1]), new CharBuffer("0000011"), 5, (this.ArgumentCount() == 3) ? state.get_Slots()[index + 2] : null));
            }
        }

        /// <summary>BindFixedWeekend as a number, the holidays evaluated on a level of their own.</summary>
        internal double ReadFixedWeekend(ref CalcEngine.EvalState state, WorkdayCompute compute)
        {
            if (!this.CheckCountRange(ref state, 2, 3))
            {
                return 0.0;
            }
            ResultWriter holidays = null;
            if (this.ArgumentCount() == 3)
            {
                state.PushLevel();
                holidays = state.CurrentNode2();
                if (this.arguments[2].ReturnsNumber())
                {
                    this.arguments[2].Emit(ref state, holidays);
                }
                else
                {
                    this.arguments[2].BindTo(ref state, holidays);
                }
            }
            double result = compute(ref state, this.EvaluateValue(ref state, this.arguments[0]), this.EvaluateValue(ref state, this.arguments[1]), new CharBuffer("0000011"), 5, holidays);
            // Pops one level with three arguments and none with two, matching the single optional
            // push above.
            state.PopLevels(this.ArgumentCount() - 2);
            return result;
        }
    }

    internal partial class NetworkDaysFunction : WeekendFunctionBase
    {
        internal NetworkDaysFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner, bool useDate1904)
            : base(engine, kind, args, owner, useDate1904)
        {
        }

        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
        {
            // Two to four arguments are accepted. Without a weekend argument the defaults are five
            // working days and "0000011".
            if (CheckCountRange(ref state, 2, 4))
            {
                int workdays = 5;
                CharBuffer weekend = new CharBuffer("0000011");
                if (ArgumentCount() > 2)
                {
                    state.PushLevel();
                    ResultWriter weekendArgument = state.CurrentNode2();
                    if (arguments[2].ReturnsNumber())
                    {
                        arguments[2].Emit(ref state, weekendArgument);
                    }
                    else
                    {
                        arguments[2].BindTo(ref state, weekendArgument);
                    }
                    // If parsing fails, the default pattern text stays, but workdays takes the 0
                    // that ParseWeekendCode returned, and the error stays in the state.
                    workdays = ParseWeekendCode(ref state, weekendArgument);
                    if (state.IsErrorFree())
                    {
                        weekend = weekendArgument.GetText();
                    }
                    // Unlike the weekend argument, the holidays are evaluated into result itself,
                    // which StoreResult overwrites with the number afterwards.
                    if (ArgumentCount() == 4)
                    {
                        if (arguments[3].ReturnsNumber())
                        {
                            arguments[3].Emit(ref state, result);
                        }
                        else
                        {
                            arguments[3].BindTo(ref state, result);
                        }
                    }
                }
                StoreResult(ref state, EvaluateValue(ref state, arguments[0]), EvaluateValue(ref state, arguments[1]), weekend, workdays, (ArgumentCount() == 4) ? result : null, result);
                // Only the weekend argument got a level of its own, so a single PopLevel balances
                // it.
                if (ArgumentCount() > 2)
                {
                    state.PopLevel();
                }
            }
        }

        internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
        {
            if (!IsInline() && !state.get_IsRecursive())
            {
                BindTo(ref state, result);
            }
            else
            {
                if (CheckCountRange(ref state, 2, 4))
                {
                    bool iterating = state.TakeFlag();
                    int slotIndex = state.get_SlotIndex();
                    bool isArray = false;
                    // Every argument is evaluated onto its own level. Only index 2, the weekend
                    // argument, can switch the call to array evaluation through
                    // AcceptsArgumentIndex.
                    for (int i = 0; i < ArgumentCount(); i++)
                    {
                        state.PushLevel();
                        ResultWriter current = state.CurrentNode2();
                        FormulaNode node = arguments[i];
                        if (node.ReturnsNumber())
                        {
                            node.Emit(ref state, current);
                        }
                        else
                        {
                            node.BindTo(ref state, current);
                        }
                        if (AcceptsArgumentIndex(i) && method_58(ref state, node, current))
                        {
                            isArray = true;
                        }
                    }
                    if (state.IsErrorFree())
                    {
                        if (isArray)
                        {
                            EvaluateRangeArgs(ref state, slotIndex + 1);
                            result.CopyFrom(ref state, state.get_Slots()[slotIndex + 1], false);
                        }
                        else
                        {
                            BindTo(ref state, result);
                        }
                    }
                    else
                    {
                        result.method_1(state.get_Error());
                    }
                    // Popping by the slot-index difference removes one level per argument pushed
                    // in the loop.
                    state.PopLevels(state.get_SlotIndex() - slotIndex);
                    state.set_IsIterating(iterating);
                }
                else
                {
                    result.method_42(ref state, state.get_Error());
                }
            }
        }

        internal override bool AcceptsArgumentIndex(int index)
        {
            return index == 2;
        }

        internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
        {
            if (CheckCountRange(ref state, 2, 4))
            {
                int workdays = 5;
                CharBuffer weekend = new CharBuffer("0000011");
                if (ArgumentCount() >= 3)
                {
                    // The slots hold the two dates at index and index + 1, the weekend at index +
                    // 2 and the holidays, with four arguments, at index + 3.
                    ResultWriter weekendArgument = state.get_Slots()[index + 2];
                    workdays = ParseWeekendCode(ref state, weekendArgument);
                    if (state.IsErrorFree())
                    {
                        weekend = weekendArgument.GetText();
                    }
                }
                StoreResult(ref state, EvaluateNumber(ref state, state.get_Slots()[index]), EvaluateNumber(ref state, state.get_Slots()[index + 1]), weekend, workdays, (ArgumentCount() == 4) ? state.get_Slots()[index + 3] : null, sink);
            }
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            if (CheckCountRange(ref state, 2, 4))
            {
                ResultWriter holidays = null;
                int workdays = 5;
                CharBuffer weekend = new CharBuffer("0000011");
                // Here the holidays get a level of their own instead of sharing the result node.
                if (ArgumentCount() > 2)
                {
                    state.PushLevel();
                    ResultWriter weekendArgument = state.CurrentNode2();
                    if (arguments[2].ReturnsNumber())
                    {
                        arguments[2].Emit(ref state, weekendArgument);
                    }
                    else
                    {
                        arguments[2].BindTo(ref state, weekendArgument);
                    }
                    workdays = ParseWeekendCode(ref state, weekendArgument);
                    if (state.IsErrorFree())
                    {
                        weekend = weekendArgument.GetText();
                    }
                    if (ArgumentCount() == 4)
                    {
                        state.PushLevel();
                        holidays = state.CurrentNode2();
                        if (arguments[3].ReturnsNumber())
                        {
                            arguments[3].Emit(ref state, holidays);
                        }
                        else
                        {
                            arguments[3].BindTo(ref state, holidays);
                        }
                    }
                }
                slot.StoreNumberValue(ref state, AddWorkdays(ref state, EvaluateValue(ref state, arguments[0]), EvaluateValue(ref state, arguments[1]), weekend, workdays, holidays));
                // PopLevels(ArgumentCount() - 2) removes one level with three arguments and two
                // with four, matching the pushes above.
                state.PopLevels(ArgumentCount() - 2);
            }
            else
            {
                state.WriteResult(ref slot);
            }
        }

        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            // Evaluates like ReadCoordinate but returns the number; when the argument count check
            // fails it returns 0.0.
            if (CheckCountRange(ref state, 2, 4))
            {
                ResultWriter holidays = null;
                int workdays = 5;
                CharBuffer weekend = new CharBuffer("0000011");
                if (ArgumentCount() > 2)
                {
                    state.PushLevel();
                    ResultWriter weekendArgument = state.CurrentNode2();
                    if (arguments[2].ReturnsNumber())
                    {
                        arguments[2].Emit(ref state, weekendArgument);
                    }
                    else
                    {
                        arguments[2].BindTo(ref state, weekendArgument);
                    }
                    workdays = ParseWeekendCode(ref state, weekendArgument);
                    if (state.IsErrorFree())
                    {
                        weekend = weekendArgument.GetText();
                    }
                    if (ArgumentCount() == 4)
                    {
                        state.PushLevel();
                        holidays = state.CurrentNode2();
                        if (arguments[3].ReturnsNumber())
                        {
                            arguments[3].Emit(ref state, holidays);
                        }
                        else
                        {
                            arguments[3].BindTo(ref state, holidays);
                        }
                    }
                }
                double result = AddWorkdays(ref state, EvaluateValue(ref state, arguments[0]), EvaluateValue(ref state, arguments[1]), weekend, workdays, holidays);
                // One level per optional argument was pushed, so ArgumentCount() - 2 levels are
                // popped.
                state.PopLevels(ArgumentCount() - 2);
                return result;
            }
            return 0.0;
        }

        private void StoreResult(ref CalcEngine.EvalState state, double startDate, double endDate, CharBuffer weekend, int workdays, ResultWriter holidays, ResultSink sink)
        {
            // Writes the value computed by AddWorkdays straight into the sink; in BindTo the sink
            // is the node that held the holidays.
            sink.SetNumber(AddWorkdays(ref state, startDate, endDate, weekend, workdays, holidays));
        }
    }
}
