/*
 * Formula nodes for fixed-arity numeric spreadsheet functions: an F-distribution value or density,
 * two beta-quantile inverses, a hypergeometric probability, a lognormal value or density, a
 * log-gamma call, and classes that hand their arguments to QuadrupleMath, TripleMath or
 * LogNormalFunction. Every entry point shown (BindTo, Emit, StoreError, ReadCoordinate,
 * ReadDouble) calls CheckExactCount first and reads any failure back from the state's error.
 * BindTo, ReadCoordinate and ReadDouble evaluate the argument nodes directly, while StoreError
 * reads already-evaluated consecutive slots. Emit evaluates arguments into pushed slot levels.
 * When method_58 reports an array argument, it computes over those slots; otherwise it falls back
 * to BindTo. The compute methods defined here set a Num error for invalid input, NaN or infinite
 * results, and return 0.0 for magnitudes below the smallest normal double.
 */
using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
    internal sealed partial class ChiSquareTestFunction : ArgumentCheckedFunctionBase
    {
        /// <summary>
        /// Returns d2(1 - v) / (d1 v), where v is BetaDistribution.Quantile of the probability with
        /// shapes d2/2 and d1/2. It yields 0.0 and sets ValueError.Num when the inputs are out of
        /// range or the result is not finite. On success the state is left untouched, so callers
        /// can write the return value without checking for an error.
        /// </summary>
        internal double ComputeInverse(ref CalcEngine.EvalState state, double probability, int numeratorDegrees, int denominatorDegrees)
        {
            // Both degree counts must be at least 1, and the probability must lie in the closed
            // range 0 to 1. A NaN probability fails both comparisons and goes straight to the Num
            // error.
            if (numeratorDegrees > 0 && denominatorDegrees > 0 && probability >= 0 && probability <= 1)
            {
                // A probability of exactly 1 returns 0.0 at once, without calling the quantile. A
                // probability of 0 still reaches the quantile.
                if (probability != 1)
                {
                    // The shape order is denominator then numerator, the reverse of
                    // ComputeInverseSimple. For example, d1 = 4 and d2 = 10 give shapes 5 and 2.
                    double value = BetaDistribution.Quantile(probability, denominatorDegrees * 0.5, numeratorDegrees * 0.5);
                    // With d1 = d2 = 2 and v = 0.5, this gives (2 - 1) / (2 × 0.5) = 1. If v = 0,
                    // the result is 2 / 0.0, which is positive infinity and fails the next check.
                    // If v = 1, the numerator is 0 and the result is returned as 0.0.
                    value = (denominatorDegrees - denominatorDegrees * value) / (numeratorDegrees * value);
                    double magnitude = Math.Abs(value);
                    // Infinity fails this test, and so does NaN, because Math.Abs(NaN) is NaN and
                    // every comparison with it is false. Both fall through to the Num error below.
                    if (magnitude <= 1.7976931348623157E+308)
                    {
                        // 2.2250738585072014E-308 is the smallest positive normal double. A
                        // subnormal result such as 1e-310 is therefore flushed to 0.0 rather than
                        // returned.
                        if (magnitude >= 2.2250738585072014E-308)
                        {
                            return value;
                        }
                        return 0.0;
                    }
                }
                else
                {
                    return 0.0;
                }
            }
            // This is reached either by an argument outside the accepted ranges or by a non-finite
            // transformed quantile.
            state.set_Error(ValueError.Num);
            return 0.0;
        }
    }
    /// <summary>
    /// Takes four arguments: x as a number, two degree counts, and a boolean that chooses
    /// ComputeCumulative's cumulative branch or its density branch.
    /// </summary>
    internal sealed class FDistributionFunction : ArgumentCheckedFunctionBase
    {
        internal FDistributionFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] argumentNodes, FormulaNode node)
        : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, argumentNodes, node)
        {
        }
        internal override bool ReturnsArray2()
        {
            return true;
        }
        /// <summary>
        /// Arguments are evaluated left to right straight from their nodes: EvaluateNumber for x,
        /// EvaluateCount for both degrees and EvaluateBoolean for the flag. Any error they raise
        /// surfaces through ComputeCumulative's checks or the state. On a wrong argument count, the
        /// state's error is written into the result via method_1.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
        {
            if (CheckExactCount(ref state, 4))
            {
                result.SetNumber(ComputeCumulative(ref state, FormulaNodes.EvaluateNumber(ref state, arguments[0]), FormulaNodes.EvaluateCount(ref state, arguments[1]), FormulaNodes.EvaluateCount(ref state, arguments[2]), FormulaNodes.EvaluateBoolean(ref state, arguments[3])));
            }
            else
            {
                result.method_1(state.get_Error());
            }
        }
        /// <summary>
        /// This is the slot-based evaluation used when the node is inline or the state is
        /// recursive. Each argument is evaluated into its own pushed level. Then either an
        /// array-aware evaluation runs over those slots, or BindTo runs on the original nodes. The
        /// slot stack and the iterating flag are restored before returning.
        /// </summary>
        internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
        {
            // Outside the inline and recursive cases, no slots are pushed and BindTo does all the
            // work.
            if (IsInline() || state.get_IsRecursive())
            {
                if (CheckExactCount(ref state, 4))
                {
                    // The value from TakeFlag is held so it can be written back with
                    // set_IsIterating after the levels are popped. The whole argument loop
                    // therefore runs under whatever flag state TakeFlag leaves.
                    bool wasIterating = state.TakeFlag();
                    // The slot index before any push is kept as the point to unwind to. It is also
                    // the anchor for locating the first argument slot at baseIndex + 1.
                    int baseIndex = state.get_SlotIndex();
                    bool hasArrayArgument = false;
                    int i = 0;
                    while (i < ArgumentCount())
                    {
                        // Each argument gets a fresh level. CurrentNode2 then supplies the writer
                        // that receives that argument's value.
                        state.PushLevel();
                        ResultWriter argumentResult = state.CurrentNode2();
                        FormulaNode argument = arguments[i];
                        // Arguments that return numbers go through their own Emit, so nested slot
                        // evaluation can happen. All other arguments are bound directly into the
                        // writer.
                        if (argument.ReturnsNumber())
                        {
                            argument.Emit(ref state, argumentResult);
                        }
                        else
                        {
                            argument.BindTo(ref state, argumentResult);
                        }
                        // AcceptsArgumentIndex is true for every index, so method_58 is consulted
                        // for each argument. A single true answer is enough to choose the array
                        // path.
                        if (AcceptsArgumentIndex(i) && method_58(ref state, argument, argumentResult))
                        {
                            hasArrayArgument = true;
                        }
                        i++;
                    }
                    // An error from any argument short-circuits the computation, and only the
                    // state's error is written to the result.
                    if (state.IsErrorFree())
                    {
                        if (hasArrayArgument)
                        {
                            // EvaluateRangeArgs starts at the first argument slot. Its output is
                            // then read back from that same slot, baseIndex + 1, and copied into
                            // the caller's result.
                            EvaluateRangeArgs(ref state, baseIndex + 1);
                            result.CopyFrom(ref state, state.get_Slots()[baseIndex + 1], false);
                        }
                        else
                        {
                            // With only scalar arguments, BindTo evaluates the argument nodes
                            // again from scratch instead of reading the slots just filled.
                            BindTo(ref state, result);
                        }
                    }
                    else
                    {
                        result.method_1(state.get_Error());
                    }
                    // The pop count is measured from the current slot index rather than the
                    // argument count. This unwinds every level pushed since baseIndex on both the
                    // success path and the error path.
                    state.PopLevels(state.get_SlotIndex() - baseIndex);
                    state.set_IsIterating(wasIterating);
                }
                else
                {
                    // On a wrong count the error goes into the result and stays recorded on the state.
                    result.method_42(ref state, state.get_Error());
                }
            }
            else
            {
                BindTo(ref state, result);
            }
        }
        /// <summary>
        /// Every argument position takes part in the method_58 check during Emit.
        /// </summary>
        internal override bool AcceptsArgumentIndex(int index)
        {
            return true;
        }
        /// <summary>
        /// Reads the four arguments from consecutive slots starting at index. x comes through
        /// GetContextValue, the two degrees through CountCells, and the flag through
        /// HasContextValue. On a wrong count, the state's error goes to the sink instead of a
        /// number.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
        {
            if (CheckExactCount(ref state, 4))
            {
                sink.SetNumber(ComputeCumulative(ref state, FormulaNodes.GetContextValue(ref state, state.get_Slots()[index]), FormulaNodes.CountCells(ref state, state.get_Slots()[index + 1]), FormulaNodes.CountCells(ref state, state.get_Slots()[index + 2]), FormulaNodes.HasContextValue(ref state, state.get_Slots()[index + 3])));
                return;
            }
            sink.method_1(state.get_Error());
        }
        /// <summary>
        /// On success the computed number is stored in the target slot. On a wrong count,
        /// WriteResult writes the state's current result into the target instead.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot target)
        {
            if (CheckExactCount(ref state, 4))
            {
                target.StoreNumberValue(ref state, ComputeCumulative(ref state, FormulaNodes.EvaluateNumber(ref state, arguments[0]), FormulaNodes.EvaluateCount(ref state, arguments[1]), FormulaNodes.EvaluateCount(ref state, arguments[2]), FormulaNodes.EvaluateBoolean(ref state, arguments[3])));
                return;
            }
            state.WriteResult(ref target);
        }
        /// <summary>
        /// Returns 0.0 on a wrong count. Callers must consult the state to tell this apart from a
        /// genuine zero.
        /// </summary>
        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            if (CheckExactCount(ref state, 4))
            {
                return ComputeCumulative(ref state, FormulaNodes.EvaluateNumber(ref state, arguments[0]), FormulaNodes.EvaluateCount(ref state, arguments[1]), FormulaNodes.EvaluateCount(ref state, arguments[2]), FormulaNodes.EvaluateBoolean(ref state, arguments[3]));
            }
            return 0.0;
        }
        /// <summary>
        /// Returns the beta-based cumulative value or the F density at x, with Num error and 0.0
        /// for invalid degrees, negative or NaN x, or a non-finite result.
        /// </summary>
        internal double ComputeCumulative(ref CalcEngine.EvalState state, double x, int numeratorDegrees, int denominatorDegrees, bool cumulative)
        {
            // x may be zero but not negative. Degrees must be at least 1.
            if (numeratorDegrees > 0 && denominatorDegrees > 0 && x >= 0)
            {
                // x = 0 returns 0.0 for both the cumulative and the density branch before any
                // library call. The density at zero is therefore never computed.
                if (x == 0)
                {
                    return 0.0;
                }
                if (cumulative)
                {
                    // x is mapped into the 0 to 1 range as d1 x / (d2 + d1 x). For example, x = 1
                    // with d1 = d2 = 2 gives 2 / 4 = 0.5 with shapes 1 and 1. x = 3 with d1 = 4
                    // and d2 = 6 gives 12 / 18 ≈ 0.667 with shapes 2 and 3.
                    double value = BetaDistribution.Cdf(numeratorDegrees * x / (denominatorDegrees + numeratorDegrees * x), numeratorDegrees * 0.5, denominatorDegrees * 0.5);
                    double magnitude = Math.Abs(value);
                    if (magnitude <= 1.7976931348623157E+308)
                    {
                        if (magnitude >= 2.2250738585072014E-308)
                        {
                            return value;
                        }
                        return 0.0;
                    }
                }
                else
                {
                    // The density branch passes x and the integer degrees unchanged, unlike the
                    // cumulative branch, which transforms x first.
                    double density = BetaDistribution.FPdf(x, numeratorDegrees, denominatorDegrees);
                    double densityMagnitude = Math.Abs(density);
                    // This applies the same finite and normal-range guard as the cumulative
                    // branch. NaN or infinity falls through to the error.
                    if (densityMagnitude <= 1.7976931348623157E+308)
                    {
                        if (densityMagnitude >= 2.2250738585072014E-308)
                        {
                            return density;
                        }
                        return 0.0;
                    }
                }
            }
            // Only invalid inputs and non-finite values arrive here. Subnormal values have already
            // returned 0.0.
            state.set_Error(ValueError.Num);
            return 0.0;
        }
    }
    /// <summary>
    /// Takes three arguments: a probability as a number and two degree counts. It returns
    /// ComputeInverseSimple's value. This class does not override ReturnsArray2.
    /// </summary>
    internal sealed class FInverseSimpleFunction : ArgumentCheckedFunctionBase
    {
        internal FInverseSimpleFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] argumentNodes, FormulaNode node) : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, argumentNodes, node)
        {
        }
        /// <summary>
        /// Evaluates the probability with EvaluateNumber and both degrees with EvaluateCount, in
        /// argument order. On a wrong count, the state's error goes to the result.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
        {
            if (CheckExactCount(ref state, 3))
            {
                result.SetNumber(ComputeInverseSimple(ref state, FormulaNodes.EvaluateNumber(ref state, arguments[0]), FormulaNodes.EvaluateCount(ref state, arguments[1]), FormulaNodes.EvaluateCount(ref state, arguments[2])));
            }
            else
            {
                result.method_1(state.get_Error());
            }
        }
        /// <summary>
        /// Follows the same push, evaluate, and array-or-scalar flow as the four-argument
        /// functions, but requires exactly three arguments.
        /// </summary>
        internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
        {
            if (IsInline() || state.get_IsRecursive())
            {
                if (CheckExactCount(ref state, 3))
                {
                    bool wasIterating = state.TakeFlag();
                    int baseIndex = state.get_SlotIndex();
                    bool hasArrayArgument = false;
                    int i = 0;
                    while (i < ArgumentCount())
                    {
                        state.PushLevel();
                        ResultWriter argumentResult = state.CurrentNode2();
                        FormulaNode argument = arguments[i];
                        if (argument.ReturnsNumber())
                        {
                            argument.Emit(ref state, argumentResult);
                        }
                        else
                        {
                            argument.BindTo(ref state, argumentResult);
                        }
                        if (AcceptsArgumentIndex(i) && method_58(ref state, argument, argumentResult))
                        {
                            hasArrayArgument = true;
                        }
                        i++;
                    }
                    if (state.IsErrorFree())
                    {
                        if (hasArrayArgument)
                        {
                            // Array arguments are evaluated across the pushed slots from baseIndex
                            // + 1. The combined value in that first slot becomes the result.
                            EvaluateRangeArgs(ref state, baseIndex + 1);
                            result.CopyFrom(ref state, state.get_Slots()[baseIndex + 1], false);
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
                    // Unwinds the three argument levels, plus any nested levels left above
                    // baseIndex, before restoring the iterating flag.
                    state.PopLevels(state.get_SlotIndex() - baseIndex);
                    state.set_IsIterating(wasIterating);
                }
                else
                {
                    result.method_42(ref state, state.get_Error());
                }
            }
            else
            {
                BindTo(ref state, result);
            }
        }
        internal override bool AcceptsArgumentIndex(int index)
        {
            return true;
        }
        /// <summary>
        /// Reads the probability from slot index and the two degrees from the next two slots
        /// through CountCells, matching the argument order BindTo uses.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
        {
            if (CheckExactCount(ref state, 3))
            {
                sink.SetNumber(ComputeInverseSimple(ref state, FormulaNodes.GetContextValue(ref state, state.get_Slots()[index]), FormulaNodes.CountCells(ref state, state.get_Slots()[index + 1]), FormulaNodes.CountCells(ref state, state.get_Slots()[index + 2])));
                return;
            }
            sink.method_1(state.get_Error());
        }
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot target)
        {
            if (CheckExactCount(ref state, 3))
            {
                target.StoreNumberValue(ref state, ComputeInverseSimple(ref state, FormulaNodes.EvaluateNumber(ref state, arguments[0]), FormulaNodes.EvaluateCount(ref state, arguments[1]), FormulaNodes.EvaluateCount(ref state, arguments[2])));
                return;
            }
            state.WriteResult(ref target);
        }
        /// <summary>
        /// Returns 0.0 when the count check fails. The error itself is left on the state.
        /// </summary>
        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            if (CheckExactCount(ref state, 3))
            {
                return ComputeInverseSimple(ref state, FormulaNodes.EvaluateNumber(ref state, arguments[0]), FormulaNodes.EvaluateCount(ref state, arguments[1]), FormulaNodes.EvaluateCount(ref state, arguments[2]));
            }
            return 0.0;
        }
        /// <summary>
        /// Returns d2 v / (d1 (1 - v)), where v is BetaDistribution.Quantile of the probability
        /// with shapes d1/2 and d2/2. It uses 0.0 plus a Num error for invalid input or a
        /// non-finite result.
        /// </summary>
        internal double ComputeInverseSimple(ref CalcEngine.EvalState state, double probability, int numeratorDegrees, int denominatorDegrees)
        {
            // The probability range is half-open: 1 is rejected with a Num error.
            // ChiSquareTestFunction.ComputeInverse instead returns 0.0 for a probability of 1.
            if (numeratorDegrees > 0 && denominatorDegrees > 0 && probability >= 0 && probability < 1)
            {
                // The shape order is numerator then denominator. For example, d1 = 4 and d2 = 10
                // give shapes 2 and 5.
                double value = BetaDistribution.Quantile(probability, numeratorDegrees * 0.5, denominatorDegrees * 0.5);
                // With d1 = d2 = 2 and v = 0.5, this gives (2 × 0.5) / (2 - 1) = 1. If v = 0, it
                // gives 0 and returns 0.0. If v = 1, the denominator is 0.0, giving infinity and
                // then the Num error.
                value = denominatorDegrees * value / (numeratorDegrees - numeratorDegrees * value);
                double magnitude = Math.Abs(value);
                // NaN from the quantile also fails here, because every comparison with NaN is
                // false.
                if (magnitude <= 1.7976931348623157E+308)
                {
                    if (magnitude >= 2.2250738585072014E-308)
                    {
                        return value;
                    }
                    return 0.0;
                }
            }
            // This is reached by degrees below 1, a probability outside 0 to just under 1, NaN, or
            // an infinite result.
            state.set_Error(ValueError.Num);
            return 0.0;
        }
    }
    /// <summary>
    /// Passes three numbers and a boolean to QuadrupleMath.Compute. Unlike FDistributionFunction,
    /// the second and third arguments are evaluated as numbers, not counts.
    /// </summary>
    internal sealed class QuadrupleArgumentFunction : ArgumentCheckedFunctionBase
    {
        internal QuadrupleArgumentFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] argumentNodes, FormulaNode node)
        : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, argumentNodes, node)
        {
        }
        internal override bool ReturnsArray2()
        {
            return true;
        }
        /// <summary>
        /// Arguments go to QuadrupleMath.Compute in their written order. Any range checking is left
        /// to that call.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
        {
            if (CheckExactCount(ref state, 4))
            {
                result.SetNumber(QuadrupleMath.Compute(ref state, FormulaNodes.EvaluateNumber(ref state, arguments[0]), FormulaNodes.EvaluateNumber(ref state, arguments[1]), FormulaNodes.EvaluateNumber(ref state, arguments[2]), FormulaNodes.EvaluateBoolean(ref state, arguments[3])));
            }
            else
            {
                result.method_1(state.get_Error());
            }
        }
        /// <summary>
        /// Requires exactly four arguments before pushing levels. The iterating flag and slot stack
        /// are restored on every path that passes the count check.
        /// </summary>
        internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
        {
            if (IsInline() || state.get_IsRecursive())
            {
                if (CheckExactCount(ref state, 4))
                {
                    bool wasIterating = state.TakeFlag();
                    int baseIndex = state.get_SlotIndex();
                    bool hasArrayArgument = false;
                    int i = 0;
                    while (i < ArgumentCount())
                    {
                        state.PushLevel();
                        ResultWriter argumentResult = state.CurrentNode2();
                        FormulaNode argument = arguments[i];
                        if (argument.ReturnsNumber())
                        {
                            argument.Emit(ref state, argumentResult);
                        }
                        else
                        {
                            argument.BindTo(ref state, argumentResult);
                        }
                        if (AcceptsArgumentIndex(i) && method_58(ref state, argument, argumentResult))
                        {
                            hasArrayArgument = true;
                        }
                        i++;
                    }
                    if (state.IsErrorFree())
                    {
                        if (hasArrayArgument)
                        {
                            EvaluateRangeArgs(ref state, baseIndex + 1);
                            result.CopyFrom(ref state, state.get_Slots()[baseIndex + 1], false);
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
                    state.PopLevels(state.get_SlotIndex() - baseIndex);
                    state.set_IsIterating(wasIterating);
                }
                else
                {
                    result.method_42(ref state, state.get_Error());
                }
            }
            else
            {
                BindTo(ref state, result);
            }
        }
        internal override bool AcceptsArgumentIndex(int index)
        {
            return true;
        }
        /// <summary>
        /// All three numeric slots go through GetContextValue, and only the fourth slot is read as
        /// a boolean with HasContextValue.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
        {
            if (CheckExactCount(ref state, 4))
            {
                sink.SetNumber(QuadrupleMath.Compute(ref state, FormulaNodes.GetContextValue(ref state, state.get_Slots()[index]), FormulaNodes.GetContextValue(ref state, state.get_Slots()[index + 1]), FormulaNodes.GetContextValue(ref state, state.get_Slots()[index + 2]), FormulaNodes.HasContextValue(ref state, state.get_Slots()[index + 3])));
                return;
            }
            sink.method_1(state.get_Error());
        }
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot target)
        {
            if (CheckExactCount(ref state, 4))
            {
                target.StoreNumberValue(ref state, QuadrupleMath.Compute(ref state, FormulaNodes.EvaluateNumber(ref state, arguments[0]), FormulaNodes.EvaluateNumber(ref state, arguments[1]), FormulaNodes.EvaluateNumber(ref state, arguments[2]), FormulaNodes.EvaluateBoolean(ref state, arguments[3])));
                return;
            }
            state.WriteResult(ref target);
        }
        /// <summary>
        /// Returns 0.0 on a wrong count, with the error recorded on the state rather than returned.
        /// </summary>
        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            if (CheckExactCount(ref state, 4))
            {
                return QuadrupleMath.Compute(ref state, FormulaNodes.EvaluateNumber(ref state, arguments[0]), FormulaNodes.EvaluateNumber(ref state, arguments[1]), FormulaNodes.EvaluateNumber(ref state, arguments[2]), FormulaNodes.EvaluateBoolean(ref state, arguments[3]));
            }
            return 0.0;
        }
    }
    /// <summary>
    /// Passes three numeric arguments to TripleMath.Compute. All the numeric handling lives there.
    /// </summary>
    internal sealed class TripleArgumentFunction : ArgumentCheckedFunctionBase
    {
        internal TripleArgumentFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] argumentNodes, FormulaNode node)
        : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, argumentNodes, node)
        {
        }
        internal override bool ReturnsArray2()
        {
            return true;
        }
        /// <summary>
        /// Evaluates all three arguments with EvaluateNumber, so no argument is treated as a count
        /// or a flag.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
        {
            if (CheckExactCount(ref state, 3))
            {
                result.SetNumber(TripleMath.Compute(ref state, FormulaNodes.EvaluateNumber(ref state, arguments[0]), FormulaNodes.EvaluateNumber(ref state, arguments[1]), FormulaNodes.EvaluateNumber(ref state, arguments[2])));
            }
            else
            {
                result.method_1(state.get_Error());
            }
        }
        /// <summary>
        /// This is the three-argument form of the slot-based path. Any argument flagged by
        /// method_58 sends all three slots through EvaluateRangeArgs.
        /// </summary>
        internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
        {
            if (IsInline() || state.get_IsRecursive())
            {
                if (CheckExactCount(ref state, 3))
                {
                    bool wasIterating = state.TakeFlag();
                    int baseIndex = state.get_SlotIndex();
                    bool hasArrayArgument = false;
                    int i = 0;
                    while (i < ArgumentCount())
                    {
                        state.PushLevel();
                        ResultWriter argumentResult = state.CurrentNode2();
                        FormulaNode argument = arguments[i];
                        if (argument.ReturnsNumber())
                        {
                            argument.Emit(ref state, argumentResult);
                        }
                        else
                        {
                            argument.BindTo(ref state, argumentResult);
                        }
                        if (AcceptsArgumentIndex(i) && method_58(ref state, argument, argumentResult))
                        {
                            hasArrayArgument = true;
                        }
                        i++;
                    }
                    if (state.IsErrorFree())
                    {
                        if (hasArrayArgument)
                        {
                            EvaluateRangeArgs(ref state, baseIndex + 1);
                            result.CopyFrom(ref state, state.get_Slots()[baseIndex + 1], false);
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
                    state.PopLevels(state.get_SlotIndex() - baseIndex);
                    state.set_IsIterating(wasIterating);
                }
                else
                {
                    result.method_42(ref state, state.get_Error());
                }
            }
            else
            {
                BindTo(ref state, result);
            }
        }
        internal override bool AcceptsArgumentIndex(int index)
        {
            return true;
        }
        /// <summary>
        /// The three values are read from slots index, index + 1 and index + 2 in argument order.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
        {
            if (CheckExactCount(ref state, 3))
            {
                sink.SetNumber(TripleMath.Compute(ref state, FormulaNodes.GetContextValue(ref state, state.get_Slots()[index]), FormulaNodes.GetContextValue(ref state, state.get_Slots()[index + 1]), FormulaNodes.GetContextValue(ref state, state.get_Slots()[index + 2])));
                return;
            }
            sink.method_1(state.get_Error());
        }
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot target)
        {
            if (CheckExactCount(ref state, 3))
            {
                target.StoreNumberValue(ref state, TripleMath.Compute(ref state, FormulaNodes.EvaluateNumber(ref state, arguments[0]), FormulaNodes.EvaluateNumber(ref state, arguments[1]), FormulaNodes.EvaluateNumber(ref state, arguments[2])));
                return;
            }
            state.WriteResult(ref target);
        }
        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            if (CheckExactCount(ref state, 3))
            {
                return TripleMath.Compute(ref state, FormulaNodes.EvaluateNumber(ref state, arguments[0]), FormulaNodes.EvaluateNumber(ref state, arguments[1]), FormulaNodes.EvaluateNumber(ref state, arguments[2]));
            }
            return 0.0;
        }
    }
    /// <summary>
    /// Evaluates its single argument as a number and returns state.LogGamma of it. This class does
    /// no range or finiteness checks of its own.
    /// </summary>
    internal sealed class UnaryArgumentFunction : ArgumentCheckedFunctionBase
    {
        internal UnaryArgumentFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] argumentNodes, FormulaNode node)
        : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, argumentNodes, node)
        {
        }
        internal override bool ReturnsArray2()
        {
            return true;
        }
        /// <summary>
        /// On a wrong count, the state's error goes to the result. Otherwise the LogGamma value is
        /// written as a number.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
        {
            if (CheckExactCount(ref state, 1))
            {
                result.SetNumber(state.LogGamma(FormulaNodes.EvaluateNumber(ref state, arguments[0])));
            }
            else
            {
                result.method_1(state.get_Error());
            }
        }
        /// <summary>
        /// The argument loop runs once. One pushed level holds the only argument, and method_58
        /// alone decides between the array path and BindTo.
        /// </summary>
        internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
        {
            if (IsInline() || state.get_IsRecursive())
            {
                if (CheckExactCount(ref state, 1))
                {
                    bool wasIterating = state.TakeFlag();
                    int baseIndex = state.get_SlotIndex();
                    bool hasArrayArgument = false;
                    int i = 0;
                    while (i < ArgumentCount())
                    {
                        state.PushLevel();
                        ResultWriter argumentResult = state.CurrentNode2();
                        FormulaNode argument = arguments[i];
                        if (argument.ReturnsNumber())
                        {
                            argument.Emit(ref state, argumentResult);
                        }
                        else
                        {
                            argument.BindTo(ref state, argumentResult);
                        }
                        if (AcceptsArgumentIndex(i) && method_58(ref state, argument, argumentResult))
                        {
                            hasArrayArgument = true;
                        }
                        i++;
                    }
                    if (state.IsErrorFree())
                    {
                        if (hasArrayArgument)
                        {
                            EvaluateRangeArgs(ref state, baseIndex + 1);
                            result.CopyFrom(ref state, state.get_Slots()[baseIndex + 1], false);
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
                    state.PopLevels(state.get_SlotIndex() - baseIndex);
                    state.set_IsIterating(wasIterating);
                }
                else
                {
                    result.method_42(ref state, state.get_Error());
                }
            }
            else
            {
                BindTo(ref state, result);
            }
        }
        internal override bool AcceptsArgumentIndex(int index)
        {
            return true;
        }
        /// <summary>
        /// The single value comes from slot index through GetContextValue.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
        {
            if (CheckExactCount(ref state, 1))
            {
                sink.SetNumber(state.LogGamma(FormulaNodes.GetContextValue(ref state, state.get_Slots()[index])));
                return;
            }
            sink.method_1(state.get_Error());
        }
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot target)
        {
            if (CheckExactCount(ref state, 1))
            {
                target.StoreNumberValue(ref state, state.LogGamma(FormulaNodes.EvaluateNumber(ref state, arguments[0])));
                return;
            }
            state.WriteResult(ref target);
        }
        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            if (CheckExactCount(ref state, 1))
            {
                return state.LogGamma(FormulaNodes.EvaluateNumber(ref state, arguments[0]));
            }
            return 0.0;
        }
    }
    /// <summary>
    /// Takes four counts and a boolean. It returns ComputeHypergeometric's cumulative or point
    /// probability.
    /// </summary>
    internal sealed class HypergeometricFunction : ArgumentCheckedFunctionBase
    {
        internal HypergeometricFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] argumentNodes, FormulaNode node)
        : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, argumentNodes, node)
        {
        }
        internal override bool ReturnsArray2()
        {
            return true;
        }
        /// <summary>
        /// The first four arguments are evaluated as counts, and the fifth as a boolean that
        /// selects the cumulative form.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
        {
            if (CheckExactCount(ref state, 5))
            {
                result.SetNumber(ComputeHypergeometric(ref state, FormulaNodes.EvaluateCount(ref state, arguments[0]), FormulaNodes.EvaluateCount(ref state, arguments[1]), FormulaNodes.EvaluateCount(ref state, arguments[2]), FormulaNodes.EvaluateCount(ref state, arguments[3]), FormulaNodes.EvaluateBoolean(ref state, arguments[4])));
            }
            else
            {
                result.method_1(state.get_Error());
            }
        }
        /// <summary>
        /// Requires exactly five arguments. Each one gets its own level before the array check.
        /// </summary>
        internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
        {
            if (IsInline() || state.get_IsRecursive())
            {
                if (CheckExactCount(ref state, 5))
                {
                    bool wasIterating = state.TakeFlag();
                    int baseIndex = state.get_SlotIndex();
                    bool hasArrayArgument = false;
                    int i = 0;
                    while (i < ArgumentCount())
                    {
                        state.PushLevel();
                        ResultWriter argumentResult = state.CurrentNode2();
                        FormulaNode argument = arguments[i];
                        if (argument.ReturnsNumber())
                        {
                            argument.Emit(ref state, argumentResult);
                        }
                        else
                        {
                            argument.BindTo(ref state, argumentResult);
                        }
                        if (AcceptsArgumentIndex(i) && method_58(ref state, argument, argumentResult))
                        {
                            hasArrayArgument = true;
                        }
                        i++;
                    }
                    if (state.IsErrorFree())
                    {
                        if (hasArrayArgument)
                        {
                            EvaluateRangeArgs(ref state, baseIndex + 1);
                            result.CopyFrom(ref state, state.get_Slots()[baseIndex + 1], false);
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
                    state.PopLevels(state.get_SlotIndex() - baseIndex);
                    state.set_IsIterating(wasIterating);
                }
                else
                {
                    result.method_42(ref state, state.get_Error());
                }
            }
            else
            {
                BindTo(ref state, result);
            }
        }
        internal override bool AcceptsArgumentIndex(int index)
        {
            return true;
        }
        /// <summary>
        /// All four counts are read from consecutive slots with CountCells. The flag comes from the
        /// fifth slot through HasContextValue.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
        {
            if (CheckExactCount(ref state, 5))
            {
                sink.SetNumber(ComputeHypergeometric(ref state, FormulaNodes.CountCells(ref state, state.get_Slots()[index]), FormulaNodes.CountCells(ref state, state.get_Slots()[index + 1]), FormulaNodes.CountCells(ref state, state.get_Slots()[index + 2]), FormulaNodes.CountCells(ref state, state.get_Slots()[index + 3]), FormulaNodes.HasContextValue(ref state, state.get_Slots()[index + 4])));
                return;
            }
            sink.method_1(state.get_Error());
        }
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot target)
        {
            if (CheckExactCount(ref state, 5))
            {
                target.StoreNumberValue(ref state, ComputeHypergeometric(ref state, FormulaNodes.EvaluateCount(ref state, arguments[0]), FormulaNodes.EvaluateCount(ref state, arguments[1]), FormulaNodes.EvaluateCount(ref state, arguments[2]), FormulaNodes.EvaluateCount(ref state, arguments[3]), FormulaNodes.EvaluateBoolean(ref state, arguments[4])));
                return;
            }
            state.WriteResult(ref target);
        }
        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            if (CheckExactCount(ref state, 5))
            {
                return ComputeHypergeometric(ref state, FormulaNodes.EvaluateCount(ref state, arguments[0]), FormulaNodes.EvaluateCount(ref state, arguments[1]), FormulaNodes.EvaluateCount(ref state, arguments[2]), FormulaNodes.EvaluateCount(ref state, arguments[3]), FormulaNodes.EvaluateBoolean(ref state, arguments[4]));
            }
            return 0.0;
        }
        /// <summary>
        /// Validates the four counts against each other before calling DiscreteDistributions.
        /// Impossible combinations, and non-finite results, give 0.0 with a Num error.
        /// </summary>
        private static double ComputeHypergeometric(ref CalcEngine.EvalState state, int sampleSuccesses, int sampleSize, int populationSuccesses, int populationSize, bool cumulative)
        {
            // The sample successes k must lie between max(0, n - N + K) and min(n, K), with n ≤ N,
            // K ≤ N and N > 0. For example, n = 15, K = 10 and N = 20 require k between 5 and 10.
            // n = 4, K = 8 and N = 20 allow k from 0 to 4.
            if (sampleSuccesses >= 0 && sampleSuccesses <= sampleSize && sampleSuccesses <= Math.Min(sampleSize, populationSuccesses) && sampleSuccesses >= Math.Max(0, sampleSize - populationSize + populationSuccesses) && sampleSize >= 0 && sampleSize <= populationSize && populationSuccesses >= 0 && populationSuccesses <= populationSize && populationSize > 0)
            {
                double value = 0.0;
                // The flag picks HypergeometricCdf over HypergeometricPmf. Both receive the counts
                // in the same order.
                if (cumulative)
                {
                    value = DiscreteDistributions.HypergeometricCdf(sampleSuccesses, sampleSize, populationSuccesses, populationSize);
                }
                else
                {
                    value = DiscreteDistributions.HypergeometricPmf(sampleSuccesses, sampleSize, populationSuccesses, populationSize);
                }
                double magnitude = Math.Abs(value);
                // NaN and infinity fail this comparison and reach the Num error. Results below the
                // smallest normal double return 0.0.
                if (magnitude <= 1.7976931348623157E+308)
                {
                    if (magnitude >= 2.2250738585072014E-308)
                    {
                        return value;
                    }
                    return 0.0;
                }
            }
            state.set_Error(ValueError.Num);
            return 0.0;
        }
    }
    /// <summary>
    /// Takes four arguments: x, mean and standard deviation as numbers, and a boolean. It returns
    /// the lognormal cumulative value or density from ComputeLogNormal.
    /// </summary>
    internal sealed class LogNormalFunction2 : ArgumentCheckedFunctionBase
    {
        internal LogNormalFunction2(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] argumentNodes, FormulaNode node)
        : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, argumentNodes, node)
        {
        }
        internal override bool ReturnsArray2()
        {
            return true;
        }
        /// <summary>
        /// x, the mean and the standard deviation are evaluated with EvaluateNumber. The fourth
        /// argument is evaluated with EvaluateBoolean.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
        {
            if (CheckExactCount(ref state, 4))
            {
                result.SetNumber(ComputeLogNormal(ref state, FormulaNodes.EvaluateNumber(ref state, arguments[0]), FormulaNodes.EvaluateNumber(ref state, arguments[1]), FormulaNodes.EvaluateNumber(ref state, arguments[2]), FormulaNodes.EvaluateBoolean(ref state, arguments[3])));
            }
            else
            {
                result.method_1(state.get_Error());
            }
        }
        /// <summary>
        /// Four argument levels are pushed. After the array-or-scalar evaluation, all of them are
        /// popped back to baseIndex.
        /// </summary>
        internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
        {
            if (IsInline() || state.get_IsRecursive())
            {
                if (CheckExactCount(ref state, 4))
                {
                    bool wasIterating = state.TakeFlag();
                    int baseIndex = state.get_SlotIndex();
                    bool hasArrayArgument = false;
                    int i = 0;
                    while (i < ArgumentCount())
                    {
                        state.PushLevel();
                        ResultWriter argumentResult = state.CurrentNode2();
                        FormulaNode argument = arguments[i];
                        if (argument.ReturnsNumber())
                        {
                            argument.Emit(ref state, argumentResult);
                        }
                        else
                        {
                            argument.BindTo(ref state, argumentResult);
                        }
                        if (AcceptsArgumentIndex(i) && method_58(ref state, argument, argumentResult))
                        {
                            hasArrayArgument = true;
                        }
                        i++;
                    }
                    if (state.IsErrorFree())
                    {
                        if (hasArrayArgument)
                        {
                            EvaluateRangeArgs(ref state, baseIndex + 1);
                            result.CopyFrom(ref state, state.get_Slots()[baseIndex + 1], false);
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
                    state.PopLevels(state.get_SlotIndex() - baseIndex);
                    state.set_IsIterating(wasIterating);
                }
                else
                {
                    result.method_42(ref state, state.get_Error());
                }
            }
            else
            {
                BindTo(ref state, result);
            }
        }
        internal override bool AcceptsArgumentIndex(int index)
        {
            return true;
        }
        /// <summary>
        /// The three numbers come from slots index through index + 2 via GetContextValue. The flag
        /// comes from index + 3 via HasContextValue.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
        {
            if (CheckExactCount(ref state, 4))
            {
                sink.SetNumber(ComputeLogNormal(ref state, FormulaNodes.GetContextValue(ref state, state.get_Slots()[index]), FormulaNodes.GetContextValue(ref state, state.get_Slots()[index + 1]), FormulaNodes.GetContextValue(ref state, state.get_Slots()[index + 2]), FormulaNodes.HasContextValue(ref state, state.get_Slots()[index + 3])));
                return;
            }
            sink.method_1(state.get_Error());
        }
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot target)
        {
            if (CheckExactCount(ref state, 4))
            {
                target.StoreNumberValue(ref state, ComputeLogNormal(ref state, FormulaNodes.EvaluateNumber(ref state, arguments[0]), FormulaNodes.EvaluateNumber(ref state, arguments[1]), FormulaNodes.EvaluateNumber(ref state, arguments[2]), FormulaNodes.EvaluateBoolean(ref state, arguments[3])));
                return;
            }
            state.WriteResult(ref target);
        }
        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            if (CheckExactCount(ref state, 4))
            {
                return ComputeLogNormal(ref state, FormulaNodes.EvaluateNumber(ref state, arguments[0]), FormulaNodes.EvaluateNumber(ref state, arguments[1]), FormulaNodes.EvaluateNumber(ref state, arguments[2]), FormulaNodes.EvaluateBoolean(ref state, arguments[3]));
            }
            return 0.0;
        }
        /// <summary>
        /// Returns StandardNormalCdf of the standardized log of x, or LogNormalDensity, as chosen
        /// by the flag. Invalid input or a non-finite value gives 0.0 and a Num error.
        /// </summary>
        internal static double ComputeLogNormal(ref CalcEngine.EvalState state, double x, double mean, double standardDeviation, bool cumulative)
        {
            // x and the standard deviation must be strictly positive. The mean may be any value,
            // including a negative one.
            if (x > 0 && standardDeviation > 0)
            {
                // x is standardized as (ln x - mean) / sd. For example, x = 1 with mean 0 and sd 2
                // gives z = 0. x ≈ 7.389 (e squared) with mean 0 and sd 2 gives z = 1.
                double value = (cumulative ? NormalMath.StandardNormalCdf((Math.Log(x) - mean) / standardDeviation) : FormulaNodes.LogNormalDensity(x, mean, standardDeviation));
                double magnitude = Math.Abs(value);
                // A non-finite value from either branch goes to the Num error. Subnormal
                // magnitudes are flushed to 0.0.
                if (magnitude <= 1.7976931348623157E+308)
                {
                    if (magnitude >= 2.2250738585072014E-308)
                    {
                        return value;
                    }
                    return 0.0;
                }
            }
            state.set_Error(ValueError.Num);
            return 0.0;
        }
    }
    internal sealed partial class ArrayThreeArgumentFunction : ArgumentCheckedFunctionBase
    {
        /// <summary>
        /// Uses the same Number and flag_15 flags as the other function nodes in this file.
        /// </summary>
        internal ArrayThreeArgumentFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] argumentNodes, FormulaNode node)
        : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, argumentNodes, node)
        {
        }
        internal override bool ReturnsArray2()
        {
            return true;
        }
        /// <summary>
        /// Passes three numbers to LogNormalFunction.ComputeLogNormal with no boolean argument.
        /// This is a different class's method from the four-argument ComputeLogNormal defined on
        /// LogNormalFunction2.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
        {
            if (CheckExactCount(ref state, 3))
            {
                result.SetNumber(LogNormalFunction.ComputeLogNormal(ref state, FormulaNodes.EvaluateNumber(ref state, arguments[0]), FormulaNodes.EvaluateNumber(ref state, arguments[1]), FormulaNodes.EvaluateNumber(ref state, arguments[2])));
            }
            else
            {
                result.method_1(state.get_Error());
            }
        }
    }
}
