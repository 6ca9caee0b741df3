/*
 * Formula tree nodes that each evaluate one spreadsheet function: rounding to a digit count, a
 * constant true, a volatile time serial, functions that always give the Name error,
 * declining-balance depreciation between two periods, a two-sample t-test probability, a type
 * code, upper-casing, text-to-number conversion, a four-argument numeric call and a weekday
 * number. Most nodes offer one result through several entry points: a writer, a sink fed from
 * precomputed argument slots starting at an index, a cell result slot, a returned double and the
 * running total in the evaluation state. The entry points of a node mostly repeat one computation.
 * Errors are either set on the state or written into the target as an error value. The t-test node
 * borrows the shared Iteration accumulator in the state and saves and restores every field it
 * touches.
 */
using System;
using SpreadsheetGear;

#pragma warning disable 626
#pragma warning disable 659
#pragma warning disable 660
#pragma warning disable 661

internal partial class FormulaNodes
{
    /// <summary>
    /// Rounds the first argument to the digit count given by the second through
    /// state.RoundToDigits; with only one argument the digit count is 0. The base constructor
    /// receives 197 as its function id.
    /// </summary>
    internal sealed class BinaryArgumentNode : FormulaNodes.VariadicFunction
    {

        internal BinaryArgumentNode(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] argumentNodes)
            : base(kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, argumentNodes, 197)
        {
        }
        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
        {
            // The second argument is only read when exactly two arguments exist, so a one-argument
            // call never touches arguments[1].
            writer.SetNumber(state.RoundToDigits(this.arguments[0].ReadDouble(ref state), this.ArgumentCount() == 2 ? this.arguments[1].ReadDouble(ref state) : 0));
        }
        internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
        {
            // Reads from precomputed slots: slot index holds the value and index + 1 the digit
            // count, matching the argument order.
            sink.SetNumber(state.RoundToDigits(state.get_Slots()[index].EvaluateDouble(ref state), this.ArgumentCount() == 2 ? state.get_Slots()[index + 1].EvaluateDouble(ref state) : 0));
        }
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            slot.StoreNumberValue(ref state, state.RoundToDigits(this.arguments[0].ReadDouble(ref state), this.ArgumentCount() == 2 ? this.arguments[1].ReadDouble(ref state) : 0));
        }
        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            return state.RoundToDigits(this.arguments[0].ReadDouble(ref state), this.ArgumentCount() == 2 ? this.arguments[1].ReadDouble(ref state) : 0);
        }
        internal override void StoreNumber(ref CalcEngine.EvalState state)
        {
            // Feeds the rounded value into the running total through method_2 instead of returning
            // it.
            state.runningTotal.method_2(state.RoundToDigits(this.arguments[0].ReadDouble(ref state), this.ArgumentCount() == 2 ? this.arguments[1].ReadDouble(ref state) : 0));
        }

    }
    /// <summary>
    /// Constant node that always yields logical true; read as a number it gives 1, and no entry
    /// point reads any argument.
    /// </summary>
    internal sealed class TrueLiteral : FormulaNodes.ValueNodeBase
    {

        internal TrueLiteral(FormulaNodes.ArgumentTypes.FunctionKind kind)
            : base(kind, FormulaNodes.FunctionFlags.Constant | FormulaNodes.FunctionFlags.Boolean)
        {
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal override int FunctionId()
        {
            return 34;
        }
        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
        {
            writer.method_13(true);
        }
        internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
        {
            writer.method_13(true);
        }
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            slot.SetLogical(state.Book, true);
        }
        internal override bool ReadBool(ref CalcEngine.EvalState state)
        {
            return true;
        }
        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            return 1;
        }
        /// <summary>
        /// Pops one argument entry, pushes a new level and writes true into that level's current
        /// node; the other in-place evaluations in this file follow the same three steps.
        /// </summary>
        internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
        {
            state.PopArgument();
            state.PushLevel();
            state.CurrentNode2().method_13(true);
        }
        internal override void StoreNumber(ref CalcEngine.EvalState state)
        {
            state.runningTotal.method_2(1);
        }
        /// <summary>
        /// Passes the same Constant and Boolean flags to method_44 as the constructor gives the
        /// base.
        /// </summary>
        internal override void Accept(CalcEngine engine)
        {
            this.method_44(engine, FormulaNodes.FunctionFlags.Constant | FormulaNodes.FunctionFlags.Boolean);
        }

    }
    /// <summary>
    /// Argument-free node whose value is state.get_TimeSerial(); the flags passed in Accept match
    /// those in the constructor, Volatile included.
    /// </summary>
    internal sealed class ReferenceValueNode : FormulaNodes.ValueNodeBase
    {

        internal ReferenceValueNode(FormulaNodes.ArgumentTypes.FunctionKind kind)
            : base(kind, FormulaNodes.FunctionFlags.flag_6 | FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.Volatile | FormulaNodes.FunctionFlags.flag_15)
        {
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal override int FunctionId()
        {
            return 221;
        }
        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
        {
            // Every entry point reads the time serial from the state on each call; the node keeps
            // no copy of it.
            writer.SetNumber(state.get_TimeSerial());
        }
        internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
        {
            writer.SetNumber(state.get_TimeSerial());
        }
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            slot.SetNumberRaw(ref state, state.get_TimeSerial());
        }
        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            return state.get_TimeSerial();
        }
        internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
        {
            state.PopArgument();
            state.PushLevel();
            state.CurrentNode2().SetNumber(state.get_TimeSerial());
        }
        internal override void StoreNumber(ref CalcEngine.EvalState state)
        {
            state.runningTotal.method_2(state.get_TimeSerial());
        }
        internal override void Accept(CalcEngine engine)
        {
            this.method_44(engine, FormulaNodes.FunctionFlags.flag_6 | FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.Volatile | FormulaNodes.FunctionFlags.flag_15);
        }

    }
    /// <summary>
    /// Node that evaluates to the Name error whatever its arguments; the arguments are never read
    /// during evaluation and are only passed on to method_50 in Accept. The caller supplies the
    /// function id, which also chooses the flags.
    /// </summary>
    internal class UnsupportedFunction : FormulaNodes.VariadicFunction
    {

        internal UnsupportedFunction(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] argumentNodes, int functionId)
            : base(kind, FormulaNodes.UnsupportedFunction.GetFunctionFlags(functionId), argumentNodes, functionId)
        {
        }
        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
        {
            writer.method_42(ref state, ValueError.Name);
        }
        internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
        {
            // Emit gives the same result as BindTo, so it just delegates.
            this.BindTo(ref state, writer);
        }
        internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
        {
            sink.method_42(ref state, ValueError.Name);
        }
        internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
        {
            state.PopArgument();
            state.PushLevel();
            state.CurrentNode2().method_42(ref state, ValueError.Name);
        }
        /// <summary>
        /// Function id 379 adds flag_4 on top of Constant and Error; every other id gets Constant
        /// and Error only. Accept recomputes the flags from FunctionId(), so they match the
        /// constructor.
        /// </summary>
        internal static FormulaNodes.FunctionFlags GetFunctionFlags(int functionId)
        {
            if (functionId == 379)
                return FormulaNodes.FunctionFlags.flag_4 | FormulaNodes.FunctionFlags.Constant | FormulaNodes.FunctionFlags.Error;
            else
                return FormulaNodes.FunctionFlags.Constant | FormulaNodes.FunctionFlags.Error;
        }
        internal override void Accept(CalcEngine engine)
        {
            this.method_50(engine, FormulaNodes.UnsupportedFunction.GetFunctionFlags(this.FunctionId()), this.arguments);
        }
        internal override void Visit(ref CalcEngine.EvalState state)
        {
            // Pushes the node itself as an argument rather than visiting its children.
            state.PushArgument(this);
        }

    }
    /// <summary>
    /// Computes depreciation between a start and an end period with a declining-balance rate and an
    /// optional switch to straight-line. Its up to seven arguments are cost, salvage, life, start
    /// period, end period, factor (default 2) and a no-switch value (default 0, which allows the
    /// switch). Every entry point passes these to ComputeBinomialDifference.
    /// </summary>
    internal sealed class CriticalBinomialFunction : FormulaNodes.VariadicFunction
    {

        internal CriticalBinomialFunction(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] argumentNodes)
            : base(kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, argumentNodes, 222)
        {
        }
        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
        {
            // Arguments 5 and 6 are optional; a missing factor becomes 2 and a missing no-switch
            // value becomes 0.
            writer.SetNumber(FormulaNodes.CriticalBinomialFunction.ComputeBinomialDifference(ref state, this.arguments[0].ReadDouble(ref state), this.arguments[1].ReadDouble(ref state), this.arguments[2].ReadDouble(ref state), this.arguments[3].ReadDouble(ref state), this.arguments[4].ReadDouble(ref state), this.ArgumentCount() > 5 ? this.arguments[5].ReadDouble(ref state) : 2, this.ArgumentCount() > 6 ? this.arguments[6].ReadDouble(ref state) : 0.0));
        }
        internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
        {
            // The factor slot is evaluated first; when method_3 reports true for it, it counts as
            // missing and the default factor 2 is used.
            FormulaNodes.ResultWriter factorWriter = null;
            if (this.ArgumentCount() > 5)
            {
                factorWriter = state.get_Slots()[index + 5];
                factorWriter.ApplyValueTo(ref state);
                if (factorWriter.method_3())
                    factorWriter = null;
            }
            sink.SetNumber(FormulaNodes.CriticalBinomialFunction.ComputeBinomialDifference(ref state, state.get_Slots()[index].EvaluateDouble(ref state), state.get_Slots()[index + 1].EvaluateDouble(ref state), state.get_Slots()[index + 2].EvaluateDouble(ref state), state.get_Slots()[index + 3].EvaluateDouble(ref state), state.get_Slots()[index + 4].EvaluateDouble(ref state), factorWriter != null ? factorWriter.EvaluateDouble(ref state) : 2, this.ArgumentCount() > 6 ? state.get_Slots()[index + 6].EvaluateDouble(ref state) : 0.0));
        }
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            slot.StoreNumberValue(ref state, FormulaNodes.CriticalBinomialFunction.ComputeBinomialDifference(ref state, this.arguments[0].ReadDouble(ref state), this.arguments[1].ReadDouble(ref state), this.arguments[2].ReadDouble(ref state), this.arguments[3].ReadDouble(ref state), this.arguments[4].ReadDouble(ref state), this.ArgumentCount() > 5 ? this.arguments[5].ReadDouble(ref state) : 2, this.ArgumentCount() > 6 ? this.arguments[6].ReadDouble(ref state) : 0.0));
        }
        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            return FormulaNodes.CriticalBinomialFunction.ComputeBinomialDifference(ref state, this.arguments[0].ReadDouble(ref state), this.arguments[1].ReadDouble(ref state), this.arguments[2].ReadDouble(ref state), this.arguments[3].ReadDouble(ref state), this.arguments[4].ReadDouble(ref state), this.ArgumentCount() > 5 ? this.arguments[5].ReadDouble(ref state) : 2.0, this.ArgumentCount() > 6 ? this.arguments[6].ReadDouble(ref state) : 0.0);
        }
        internal override void StoreNumber(ref CalcEngine.EvalState state)
        {
            state.runningTotal.method_2(FormulaNodes.CriticalBinomialFunction.ComputeBinomialDifference(ref state, this.arguments[0].ReadDouble(ref state), this.arguments[1].ReadDouble(ref state), this.arguments[2].ReadDouble(ref state), this.arguments[3].ReadDouble(ref state), this.arguments[4].ReadDouble(ref state), this.ArgumentCount() > 5 ? this.arguments[5].ReadDouble(ref state) : 2.0, this.ArgumentCount() > 6 ? this.arguments[6].ReadDouble(ref state) : 0.0));
        }
        /// <summary>
        /// Validates the inputs, then subtracts the value left above salvage at the end period from
        /// that at the start period. It sets #NUM! when cost, salvage, start or factor is negative,
        /// life is not positive, or the end lies before the start or after the life. Example: cost
        /// 1000, salvage 100, life 5, start 0, end 1 and factor 2 give rate 0.4, a start value of
        /// 900 and an end value of 500, so the result is 400.
        /// </summary>
        private static double ComputeBinomialDifference(ref CalcEngine.EvalState state, double cost, double salvage, double life, double startPeriod, double endPeriod, double factor, double noSwitch)
        {
            if (cost >= 0.0 && salvage >= 0.0 && life > 0.0 && startPeriod >= 0.0 && endPeriod >= startPeriod && endPeriod <= life && factor >= 0.0)
            {
                // A factor larger than the life would give a rate above 1; capping it at 1 keeps 1
                // - rate in the power from going negative.
                double rate = factor / life;
                if (rate > 1)
                    rate = 1;
                double slope = 0.0;
                double remaining = 0.0;
                // With a nonzero no-switch value the switch period is infinite, so
                // ComputeBinomialBound always takes its declining-balance branch and slope and
                // remaining stay 0.
                double switchPeriod = noSwitch == 0.0 ? FormulaNodes.CriticalBinomialFunction.ComputeCumulativeSearch(cost, salvage, life, rate, ref slope, ref remaining) : System.Double.PositiveInfinity;
                double startValue = FormulaNodes.CriticalBinomialFunction.ComputeBinomialBound(cost, salvage, rate, startPeriod, slope, switchPeriod, remaining);
                double endValue = FormulaNodes.CriticalBinomialFunction.ComputeBinomialBound(cost, salvage, rate, endPeriod, slope, switchPeriod, remaining);
                double difference = startValue - endValue;
                double magnitude = System.Math.Abs(difference);
                // Infinite or NaN differences fail this test and end in #NUM!, since Math.Abs of
                // NaN is not <= MaxValue; a nonzero magnitude below the smallest normal double is
                // returned as 0.
                if (magnitude <= System.Double.MaxValue)
                {
                    if (magnitude >= 2.2250738585072014E-308)
                        return difference;
                    return 0.0;
                }
            }
            state.set_Error(ValueError.Num);
            return 0.0;
        }
        /// <summary>
        /// Binary search over whole periods 0 to ceil(life) for the last period whose
        /// declining-balance drop exceeds the straight-line share of the value left over the
        /// remaining life. The search assumes that test holds for early periods and fails later. It
        /// returns the switch period, one past that last period, and sets remaining to the value
        /// above salvage after it and slope to the straight-line amount per later period. Example:
        /// cost 1000, salvage 100, life 5, rate 0.4 tests middle 2 (144 &gt; 86.67), 4 (drop capped
        /// at 29.6, not above 29.6) and 3 (86.4 &gt; 58), returning 4 with remaining 29.6 and slope
        /// 29.6.
        /// </summary>
        private static double ComputeCumulativeSearch(double cost, double salvage, double life, double rate, ref double slope, ref double remaining)
        {
            int low = 0;
            int high = (int)System.Math.Ceiling(life);
            int lastPeriod = -1;
            remaining = cost;
            while (low <= high)
            {
                int middle = (high + low) / 2;
                double value = cost * global::MathHelper.Power(1 - rate, middle);
                double drop = value * rate;
                // The drop is limited so a period never takes the value below salvage.
                if (value - drop < salvage)
                    drop = value - salvage;
                double straightLine = (value - salvage) / (life - middle);
                if (drop > straightLine)
                {
                    lastPeriod = middle;
                    remaining = value - drop;
                    low = middle + 1;
                }
                else
                    high = middle - 1;
            }
            remaining -= salvage;
            // When no period qualifies, lastPeriod stays -1, so the switch is at period 0,
            // remaining is cost minus salvage and the slope spreads it over the whole life; a
            // negative slope is raised to 0.
            slope = remaining / (life - (lastPeriod + 1));
            if (slope < 0.0)
                slope = 0.0;
            return lastPeriod + 1;
        }
        /// <summary>
        /// Value above salvage left at a possibly fractional period. Before the switch it takes the
        /// value after the whole periods and removes the matching fraction of the next period's
        /// drop, never going below 0. From the switch on it falls linearly by slope from remaining.
        /// Example with the search above: period 4.5 lies past switch 4, so it gives 29.6 − 29.6 ×
        /// 0.5 = 14.8.
        /// </summary>
        private static double ComputeBinomialBound(double cost, double salvage, double rate, double period, double slope, double switchPeriod, double remaining)
        {
            if (period < switchPeriod)
            {
                double wholePeriods = System.Math.Floor(period);
                double value = cost * global::MathHelper.Power(1 - rate, wholePeriods);
                return System.Math.Max(value - value * rate * (period - wholePeriods) - salvage, 0.0);
            }
            return remaining - slope * (period - switchPeriod);
        }

    }
    /// <summary>
    /// Returns a Student t probability for two data arguments, a tail count and a test type. Type 1
    /// pairs the values cell by cell, and types 2 and 3 compare the samples by their means and
    /// squared deviations. AcceptsArgumentIndex returns true only for indexes above 1, the tail
    /// count and the type. The Put and Begin overrides feed the two-pass accumulator that
    /// ComputePooledTTest drives.
    /// </summary>
    internal sealed class TTestFunction : FormulaNodes.ArrayFunction
    {

        internal TTestFunction(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] argumentNodes)
            : base(kind, argumentNodes, 316)
        {
        }
        /// <summary>
        /// Two-pass accumulator used by ComputePooledTTest. Pass 0 (Pass == 0) adds up the count
        /// and the sum. Pass 1 adds up squared deviations from the mean that is stored in Total
        /// between the passes.
        /// </summary>
        internal override void PutNumbers(ref CalcEngine.EvalState state, double[] values, int offset, int count)
        {
            // In pass 0 this local holds the running sum, not a mean; Total holds the mean only
            // during pass 1.
            double mean = state.Iteration.Total;
            if (state.Iteration.Pass == 0)
            {
                state.Iteration.Count += count;
                for (int i = 0; i < count; i++)
                    mean += values[offset + i];
                state.Iteration.Total = mean;
            }
            else
            {
                double squares = state.Iteration.SecondarySum;
                for (int j = 0; j < count; j++)
                {
                    double deviation = values[offset + j] - mean;
                    squares += deviation * deviation;
                }
                state.Iteration.SecondarySum = squares;
            }
        }
        /// <summary>
        /// Same two-pass logic as PutNumbers, reading each value from a result slot through
        /// NumberValue.
        /// </summary>
        internal override void PutValues(ref CalcEngine.EvalState state, Worksheet2.ResultSlot[] slots, int offset, int count)
        {
            double mean = state.Iteration.Total;
            if (state.Iteration.Pass == 0)
            {
                state.Iteration.Count += count;
                for (int i = 0; i < count; i++)
                    mean += slots[offset + i].NumberValue();
                state.Iteration.Total = mean;
            }
            else
            {
                double squares = state.Iteration.SecondarySum;
                for (int j = 0; j < count; j++)
                {
                    double deviation = slots[offset + j].NumberValue() - mean;
                    squares += deviation * deviation;
                }
                state.Iteration.SecondarySum = squares;
            }
        }
        /// <summary>
        /// Single-value form of the same accumulator; in pass 1 it reads the mean straight from
        /// Total.
        /// </summary>
        internal override void PutNumber(ref CalcEngine.EvalState state, double value)
        {
            if (state.Iteration.Pass == 0)
            {
                state.Iteration.Count++;
                state.Iteration.Total += value;
            }
            else
            {
                double deviation = value - state.Iteration.Total;
                state.Iteration.SecondarySum += deviation * deviation;
            }
        }
        /// <summary>
        /// Counts one item that adds nothing to the sum, so in pass 1 its squared deviation from
        /// the mean is Total squared. Both passes must see the same items for the count and the
        /// deviations to agree.
        /// </summary>
        internal override void Begin(ref CalcEngine.EvalState state)
        {
            if (state.Iteration.Pass == 0)
                state.Iteration.Count++;
            else
                state.Iteration.SecondarySum += state.Iteration.Total * state.Iteration.Total;
        }
        /// <summary>
        /// The first data argument is bound into the caller's writer and the second into a new
        /// level. ComputeTTest reads both before writing its result back into the caller's writer,
        /// and the extra level is popped last.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
        {
            this.arguments[0].BindTo(ref state, writer);
            state.PushLevel();
            FormulaNodes.ResultWriter secondWriter = state.CurrentNode2();
            this.arguments[1].BindTo(ref state, secondWriter);
            this.ComputeTTest(ref state, writer, secondWriter, this.arguments[2].ReadIndex(ref state), this.arguments[3].ReadIndex(ref state), writer);
            state.PopLevel();
        }
        internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
        {
            // The four arguments sit in consecutive slots from index: first data, second data,
            // tail count, test type.
            this.ComputeTTest(ref state, state.get_Slots()[index], state.get_Slots()[index + 1], state.get_Slots()[index + 2].method_25(ref state), state.get_Slots()[index + 3].method_25(ref state), sink);
        }
        internal override bool AcceptsArgumentIndex(int index)
        {
            return index > 1;
        }
        /// <summary>
        /// The tail count must be 1 or 2 and the type 1 to 3; anything else sets #NUM! on the state
        /// and writes nothing to the sink.
        /// </summary>
        private void ComputeTTest(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter first, FormulaNodes.ResultWriter second, int tails, int type, FormulaNodes.ResultSink sink)
        {
            if (tails >= 1 && tails <= 2 && type >= 1 && type <= 3)
            {
                if (type == 1)
                    FormulaNodes.TTestFunction.ComputePairedTTest(ref state, first, second, tails, sink);
                else
                    this.ComputePooledTTest(ref state, first, second, tails, type, sink);
            }
            else
                state.set_Error(ValueError.Num);
        }
        /// <summary>
        /// Paired test that walks both ranges in the first range's shape, column by column, and
        /// counts only pairs where both cells pass method_5. A single-cell first argument or fewer
        /// than 2 counted pairs ends in #DIV/0!, and differing cell counts give #N/A. Example:
        /// pairs (1,2), (3,3), (5,7) give sums 9 and 12, squared differences 5 and count 3. The
        /// denominator is then 3 × 5 − 9 = 6 and t = √2 × 3 / √6 ≈ 1.732.
        /// </summary>
        private static void ComputePairedTTest(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter first, FormulaNodes.ResultWriter second, int tails, FormulaNodes.ResultSink sink)
        {
            int firstRows = 1;
            int firstColumns = 1;
            first.GetMaxDimensions(ref firstRows, ref firstColumns);
            int secondRows = 1;
            int secondColumns = 1;
            second.GetMaxDimensions(ref secondRows, ref secondColumns);
            if (firstRows > 1 || firstColumns > 1)
            {
                if (firstRows * firstColumns != secondRows * secondColumns)
                {
                    sink.method_42(ref state, ValueError.NA);
                    return;
                }
                // Two scratch levels hold the current cell of each range: the slot just below the
                // current index and the current node. PopTwoLevels releases both after the loop.
                state.PushTwoLevels();
                FormulaNodes.ResultWriter firstCell = state.get_Slots()[state.get_SlotIndex() - 1];
                FormulaNodes.ResultWriter secondCell = state.CurrentNode2();
                // When the shapes differ but the counts match, the second range is addressed by
                // the first cell's row-major position. Example: with a 2 × 3 first range and a 3 ×
                // 2 second range, row 1, column 2 maps to position 5, which is row 2, column 1 of
                // the second.
                bool sameShape = firstRows == secondRows && firstColumns == secondColumns;
                int count = 0;
                double firstSum = 0;
                double secondSum = 0;
                double squares = 0;
                for (int i = 0; i < firstColumns; i++)
                {
                    for (int j = 0; j < firstRows; j++)
                    {
                        first.VisitAt(ref state, j, i, firstCell);
                        if (sameShape)
                            second.VisitAt(ref state, j, i, secondCell);
                        else
                        {
                            int position = j * firstColumns + i;
                            second.VisitAt(ref state, position / secondColumns, position % secondColumns, secondCell);
                        }
                        if (firstCell.method_5() && secondCell.method_5())
                        {
                            double firstValue = firstCell.method_14();
                            double secondValue = secondCell.method_14();
                            firstSum += firstValue;
                            secondSum += secondValue;
                            // firstValue is reused to hold the pair's difference before squaring.
                            firstValue -= secondValue;
                            squares += firstValue * firstValue;
                            count++;
                        }
                    }
                }
                state.PopTwoLevels();
                double denominator = count * squares - (firstSum - secondSum) * (firstSum - secondSum);
                if (count > 1 && denominator > 0)
                {
                    // t = sqrt(n-1) * |sum of differences| / sqrt(n * sum of squared differences -
                    // (sum of differences)^2), with n - 1 degrees of freedom. A zero denominator
                    // (one pair or equal differences) gives #DIV/0!.
                    sink.method_54(ref state, BetaDistribution.StudentTailCdf(System.Math.Sqrt(count - 1) * System.Math.Abs(firstSum - secondSum) / System.Math.Sqrt(denominator), count - 1, tails));
                    return;
                }
            }
            sink.method_42(ref state, ValueError.Div0);
        }
        /// <summary>
        /// Independent-sample test for types 2 and 3. Each data argument is pushed through the
        /// accumulator twice, pass 0 for count and sum and pass 1 for squared deviations from the
        /// mean. Fewer than 2 values in either sample, or no spread in both, sets #DIV/0! on the
        /// state.
        /// </summary>
        private void ComputePooledTTest(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter first, FormulaNodes.ResultWriter second, int tails, int type, FormulaNodes.ResultSink sink)
        {
            // The accumulator in Iteration is shared state, so every field is saved here and
            // restored at the end. An enclosing aggregation keeps its own totals that way.
            FormulaNodes.FormulaNode savedNode = state.Iteration.Owner;
            FormulaNodes.IterationState.AccumulatorMode savedMode = state.Iteration.Mode;
            double savedSum = state.Iteration.Total;
            double savedSquares = state.Iteration.SecondarySum;
            int savedCount = state.Iteration.Count;
            int savedPass = state.Iteration.Pass;
            // Owner is set to this node and Mode to Numbers before any value is pushed, and all
            // totals start at 0 for the first sample.
            state.Iteration.Mode = FormulaNodes.IterationState.AccumulatorMode.Numbers;
            state.Iteration.Owner = this;
            state.Iteration.SecondarySum = 0;
            state.Iteration.Total = 0;
            state.Iteration.Count = 0;
            state.Iteration.Pass = 0;
            first.PushToState(ref state);
            bool handled = false;
            // The first sample's count is taken after pass 0; pass 1 leaves Count unchanged.
            int firstCount = state.Iteration.Count;
            if (firstCount >= 2)
            {
                // The sum becomes the mean before pass 1, because pass 1 reads Total as the
                // mean.
                state.Iteration.Total /= firstCount;
                double firstMean = state.Iteration.Total;
                state.Iteration.Pass = 1;
                first.PushToState(ref state);
                double firstSquares = state.Iteration.SecondarySum;
                // The accumulator is reset before the second sample so its sums do not mix with
                // the first.
                state.Iteration.SecondarySum = 0;
                state.Iteration.Total = 0;
                state.Iteration.Count = 0;
                state.Iteration.Pass = 0;
                second.PushToState(ref state);
                int secondCount = state.Iteration.Count;
                if (secondCount >= 2)
                {
                    state.Iteration.Total /= secondCount;
                    double secondMean = state.Iteration.Total;
                    state.Iteration.Pass = 1;
                    second.PushToState(ref state);
                    double secondSquares = state.Iteration.SecondarySum;
                    // When both samples are constant, neither has squared deviations, so handled
                    // stays false and the result is #DIV/0!.
                    if (firstSquares > 0.0 || secondSquares > 0.0)
                    {
                        handled = true;
                        double statistic = 0;
                        double freedom = 0;
                        bool valid = true;
                        // Type 2 pools both samples with n1 + n2 − 2 degrees of freedom. Example:
                        // {1,2,3} and {4,5,6} have means 2 and 5 and squared deviations 2 and 2,
                        // so freedom is 4 and the statistic is 3 / √4 × √(3 × 3 × 4 / 6) ≈ 3.674.
                        if (type == 2)
                        {
                            freedom = firstCount + secondCount - 2;
                            statistic = System.Math.Abs(firstMean - secondMean) / System.Math.Sqrt(firstSquares + secondSquares) * System.Math.Sqrt(firstCount * (double)secondCount * freedom / (firstCount + secondCount));
                        }
                        else
                        {
                            // Type 3 uses each sample's variance of the mean and
                            // Welch–Satterthwaite degrees of freedom. Example: with the same
                            // samples each variance is 2 / 2 / 3 = 1/3 and the total is 2/3,
                            // giving a statistic of 3 / √(2/3) ≈ 3.674, a ratio of 0.5 and freedom
                            // 1 / (0.25/2 + 0.25/2) = 4.
                            double firstVariance = firstSquares / (firstCount - 1) / firstCount;
                            double secondVariance = secondSquares / (secondCount - 1) / secondCount;
                            double totalVariance = firstVariance + secondVariance;
                            if (totalVariance == 0)
                            {
                                sink.method_42(ref state, ValueError.Div0);
                                valid = false;
                            }
                            else
                            {
                                statistic = System.Math.Abs(firstMean - secondMean) / System.Math.Sqrt(totalVariance);
                                double ratio = firstVariance / totalVariance;
                                freedom = 1 / (ratio * ratio / (firstCount - 1) + (1 - ratio) * (1 - ratio) / (secondCount - 1));
                            }
                        }
                        // When the variance sum is 0 the sink already holds #DIV/0!, so no
                        // probability is written.
                        if (valid)
                            sink.method_54(ref state, BetaDistribution.StudentTailCdf(statistic, freedom, tails));
                    }
                }
            }
            if (!handled)
                state.set_Error(ValueError.Div0);
            // Restores the enclosing accumulator on every path, including the error paths above.
            state.Iteration.Total = savedSum;
            state.Iteration.SecondarySum = savedSquares;
            state.Iteration.Count = savedCount;
            state.Iteration.Pass = savedPass;
            state.Iteration.Mode = savedMode;
            state.Iteration.Owner = savedNode;
        }

    }
    /// <summary>
    /// Returns a number code for the kind of its operand's value: 1 for Empty2 or Number2, 2 for
    /// Name2, 4 for Boolean, 64 for arrays and references, and 16 for other kinds or when the state
    /// holds an error.
    /// </summary>
    internal sealed class ByteCountFunction : FormulaNodes.UnaryFunction
    {

        internal ByteCountFunction(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode operandNode)
            : base(kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, operandNode)
        {
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal override int FunctionId()
        {
            return 86;
        }
        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
        {
            // When the state is already in error, the writer gets that error through method_1 and
            // the operand is not evaluated.
            if (state.IsErrorFree())
            {
                this.operand.EvaluateOutput(ref state, writer);
                // The writer serves as both source and sink, so the code replaces the operand's
                // value in place.
                this.EvaluateWith(ref state, writer, writer);
            }
            else
                writer.method_1(state.get_Error());
        }
        internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
        {
            if (state.IsErrorFree())
            {
                this.operand.EvaluateOutput(ref state, writer);
                this.EvaluateWith(ref state, writer, writer);
            }
            else
                writer.method_1(state.get_Error());
        }
        internal override void EvaluateWith(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer, FormulaNodes.ResultSink sink)
        {
            int typeCode = 16;
            // An error raised while evaluating the operand yields code 16 instead of propagating,
            // and ClearError then removes it from the state.
            if (!state.HasError())
            {
                switch (writer.GetKind())
                {
                    case FormulaNodes.ArgumentKind.Empty2:
                    case FormulaNodes.ArgumentKind.Number2:
                        typeCode = 1;
                        break;
                    case FormulaNodes.ArgumentKind.Name2:
                        typeCode = 2;
                        break;
                    case FormulaNodes.ArgumentKind.Boolean:
                        typeCode = 4;
                        break;
                    case FormulaNodes.ArgumentKind.ArrayArea:
                    case FormulaNodes.ArgumentKind.CellRef:
                    case FormulaNodes.ArgumentKind.CellRangeRef:
                    case FormulaNodes.ArgumentKind.NameRef:
                    case FormulaNodes.ArgumentKind.NameRangeRef:
                        typeCode = 64;
                        break;
                }
            }
            sink.SetNumber(typeCode);
            state.ClearError();
        }
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            slot.StoreNumberValue(ref state, this.ReadDouble(ref state));
        }
        /// <summary>
        /// Returns false for every index.
        /// </summary>
        internal override bool AcceptsArgumentIndex(int index)
        {
            return false;
        }

    }
    /// <summary>
    /// Upper-cases the text of its operand with the workbook calculator's rules; each entry point
    /// first puts the operand's text into a character buffer.
    /// </summary>
    internal sealed class CellReferenceNode : FormulaNodes.UnaryFunction
    {

        internal CellReferenceNode(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode operandNode)
            : base(kind, FormulaNodes.FunctionFlags.Text | FormulaNodes.FunctionFlags.flag_15, operandNode)
        {
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal override int FunctionId()
        {
            return 113;
        }
        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
        {
            // The operand is evaluated as text, then turned to upper case with the rules of the
            // workbook calculator before the writer is marked by method_45.
            this.operand.EvaluateText(ref state, ref writer.struct98_0);
            writer.struct98_0.ToUpper(state.GetWorkbookCalculator());
            writer.method_45();
        }
        /// <summary>
        /// WriteToBuffer fills the writer's own buffer, which is upper-cased in place; the text is
        /// copied to the sink only when the sink is a different object.
        /// </summary>
        internal override void EvaluateWith(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer, FormulaNodes.ResultSink sink)
        {
            writer.WriteToBuffer(ref state);
            writer.struct98_0.ToUpper(state.GetWorkbookCalculator());
            if (!object.ReferenceEquals(sink, writer))
                sink.method_47(ref writer.struct98_0);
        }
        /// <summary>
        /// Uses a scratch level's writer as the buffer, stores the upper-cased text in the cell
        /// slot and pops the level.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            state.PushLevel();
            FormulaNodes.ResultWriter writer = state.CurrentNode2();
            this.operand.EvaluateText(ref state, ref writer.struct98_0);
            writer.struct98_0.ToUpper(state.GetWorkbookCalculator());
            state.WriteCellResult(ref slot, ref writer.struct98_0);
            state.PopLevel();
        }
        internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer buffer)
        {
            this.operand.EvaluateText(ref state, ref buffer);
            buffer.ToUpper(state.GetWorkbookCalculator());
        }
        internal override void Accept(CalcEngine engine)
        {
            this.AcceptOperand(engine, FormulaNodes.FunctionFlags.Text | FormulaNodes.FunctionFlags.flag_15, this.operand);
        }

    }
    /// <summary>
    /// Converts its operand to a number. Empty2 goes to method_56, Number2 is kept, Name2 is
    /// converted from the writer's struct98_0 buffer by GetNumericValue, and Boolean gives #VALUE!.
    /// </summary>
    internal sealed class ValueNode : FormulaNodes.UnaryFunction
    {

        internal ValueNode(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode operandNode)
            : base(kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, operandNode)
        {
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal override int FunctionId()
        {
            return 33;
        }
        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
        {
            this.operand.BindTo(ref state, writer);
            // ApplyValueTo runs before the switch, so the kind tested is the one it leaves;
            // unlisted kinds such as ErrorValue keep the writer as it is.
            writer.ApplyValueTo(ref state);
            switch (writer.GetKind())
            {
                case FormulaNodes.ArgumentKind.Empty2:
                    writer.method_56();
                    break;
                case FormulaNodes.ArgumentKind.Number2:
                    break;
                case FormulaNodes.ArgumentKind.Name2:
                    writer.SetNumber(state.GetNumericValue(ref writer.struct98_0));
                    break;
                case FormulaNodes.ArgumentKind.Boolean:
                    writer.method_42(ref state, ValueError.Value);
                    break;
            }
        }
        internal override void EvaluateWith(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer, FormulaNodes.ResultSink sink)
        {
            // Any kind the switch does not handle goes through ApplyValueTo and is tested again.
            // The loop ends only once the writer holds Empty2, Number2, Name2, Boolean or
            // ErrorValue, and an error value is copied to the sink from method_0.
            while (true)
            {
                switch (writer.GetKind())
                {
                    case FormulaNodes.ArgumentKind.Empty2:
                        sink.method_56();
                        break;
                    case FormulaNodes.ArgumentKind.Number2:
                        sink.SetNumber(writer.method_14());
                        break;
                    case FormulaNodes.ArgumentKind.Name2:
                        sink.SetNumber(state.GetNumericValue(ref writer.struct98_0));
                        break;
                    case FormulaNodes.ArgumentKind.Boolean:
                        sink.method_42(ref state, ValueError.Value);
                        break;
                    case FormulaNodes.ArgumentKind.ErrorValue:
                        sink.method_42(ref state, writer.method_0());
                        break;
                    default:
                        writer.ApplyValueTo(ref state);
                        continue;
                }
                break;
            }
        }
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            // Evaluates into a scratch level so the caller's writers are untouched, then stores
            // NumericValue in the slot.
            state.PushLevel();
            FormulaNodes.ResultWriter writer = state.CurrentNode2();
            this.BindTo(ref state, writer);
            slot.StoreNumberValue(ref state, writer.NumericValue);
            state.PopLevel();
        }
        /// <summary>
        /// The level is popped before NumericValue is read; the value comes from the writer object
        /// kept in the local.
        /// </summary>
        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            state.PushLevel();
            FormulaNodes.ResultWriter writer = state.CurrentNode2();
            this.BindTo(ref state, writer);
            state.PopLevel();
            return writer.NumericValue;
        }

    }
    internal sealed partial class QuadArgumentFunction : FormulaNodes.FourArgFunctionBase
    {

        /// <summary>
        /// Passes the first three arguments as doubles and the fourth as a boolean to
        /// ComputeWeibull, and reports 302 from FunctionId.
        /// </summary>
        internal QuadArgumentFunction(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode firstNode, FormulaNodes.FormulaNode secondNode, FormulaNodes.FormulaNode thirdNode, FormulaNodes.FormulaNode fourthNode)
            : base(kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, firstNode, secondNode, thirdNode, fourthNode)
        {
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal override int FunctionId()
        {
            return 302;
        }
        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
        {
            writer.SetNumber(FormulaNodes.QuadArgumentFunction.ComputeWeibull(ref state, this.FirstArgument.ReadDouble(ref state), this.SecondArgument.ReadDouble(ref state), this.ThirdArgument.ReadDouble(ref state), this.FourthArgument.ReadBool(ref state)));
        }
        internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
        {
            // The fourth slot, index + 3, is read with EvaluateBoolean to match ReadBool on the
            // fourth argument in the other entry points.
            sink.SetNumber(FormulaNodes.QuadArgumentFunction.ComputeWeibull(ref state, state.get_Slots()[index].EvaluateDouble(ref state), state.get_Slots()[index + 1].EvaluateDouble(ref state), state.get_Slots()[index + 2].EvaluateDouble(ref state), state.get_Slots()[index + 3].EvaluateBoolean(ref state)));
        }
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            slot.StoreNumberValue(ref state, FormulaNodes.QuadArgumentFunction.ComputeWeibull(ref state, this.FirstArgument.ReadDouble(ref state), this.SecondArgument.ReadDouble(ref state), this.ThirdArgument.ReadDouble(ref state), this.FourthArgument.ReadBool(ref state)));
        }

    }
    /// <summary>
    /// Computes a weekday number for a date serial under the date system fixed at construction,
    /// with an optional return type 1 to 3 that defaults to 1.
    /// </summary>
    internal sealed class WeekdayFunction : FormulaNodes.VariadicFunction
    {

        /// <summary>
        /// Set once by the constructor; it decides how serials are validated and split into date
        /// parts.
        /// </summary>
        private readonly bool use1904System;
        [System.Runtime.CompilerServices.SpecialName]
        private bool Use1904System()
        {
            return this.use1904System;
        }
        /// <summary>
        /// MatchesNode returns false for nodes that differ only in the date system, so such nodes
        /// are not merged.
        /// </summary>
        internal override bool MatchesNode(FormulaNodes.FormulaNode other)
        {
            return base.MatchesNode(other) && this.Use1904System() == ((FormulaNodes.WeekdayFunction)other).Use1904System();
        }
        public override int GetHashCode()
        {
            // The flag enters the hash as 1 or 3, which keeps the hash consistent with
            // MatchesNode.
            return Hashing.Mix2(base.GetHashCode(), this.Use1904System() ? 1 : 3);
        }
        internal WeekdayFunction(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] argumentNodes, bool date1904)
            : base(kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, argumentNodes, 70)
        {
            this.use1904System = date1904;
        }
        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
        {
            // The return type is read with ReadIndexRange bounded to 1 to 3; with a single
            // argument it is 1.
            writer.SetNumber(this.ComputeWeekday(ref state, this.arguments[0].ReadDouble(ref state), this.ArgumentCount() == 1 ? 1 : this.arguments[1].ReadIndexRange(ref state, 1, 3)));
        }
        internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
        {
            sink.SetNumber(this.ComputeWeekday(ref state, state.get_Slots()[index].EvaluateDouble(ref state), this.ArgumentCount() == 1 ? 1 : state.get_Slots()[index + 1].EvaluateIndexInRange(ref state, 1, 3)));
        }
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            slot.StoreNumberValue(ref state, this.ComputeWeekday(ref state, this.arguments[0].ReadDouble(ref state), this.ArgumentCount() == 1 ? 1 : this.arguments[1].ReadIndexRange(ref state, 1, 3)));
        }
        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            return this.ComputeWeekday(ref state, this.arguments[0].ReadDouble(ref state), this.ArgumentCount() == 1 ? 1 : this.arguments[1].ReadIndexRange(ref state, 1, 3));
        }
        internal override void Accept(CalcEngine engine)
        {
            this.method_50(engine, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, this.arguments);
        }
        internal double ComputeWeekday(ref CalcEngine.EvalState state, double serial, int returnType)
        {
            bool date1904 = this.Use1904System();
            // A serial that is not valid for the date system gives #NUM! and 0. Otherwise
            // state.dateParts is filled and its Weekday used, and type 1 returns that day
            // unchanged.
            if (DateHelper.IsValidSerial(serial, date1904))
            {
                state.dateParts.FromValue(serial, date1904);
                int day = state.dateParts.Weekday();
                // Type 2 shifts the day from Weekday so that 1 becomes 7 and 2 becomes 1. Type 3
                // shifts it to 0 to 6 in the same order. Example: a day of 2 gives 1 with type 2
                // and 0 with type 3.
                if (returnType == 2)
                    day = (day + 5) % 7 + 1;
                else if (returnType == 3)
                    day = (day + 5) % 7;
                return day;
            }
            state.set_Error(ValueError.Num);
            return 0;
        }

    }

}
