/*
 * Formula nodes for several worksheet functions, most of them thin wrappers whose evaluation entry
 * points (writer binding, slot-based evaluation, cell-slot storage, direct double read and stack
 * push) all route to one helper or to the operand's value. The largest part is an iterative rate
 * solver. It gathers cash-flow numbers into the shared iteration accumulator, requires a sign
 * change among them, and brackets a starting point with SolverState. It then runs Newton steps,
 * using SolverState.Refine and a retry from a guess of 0.1 as fallbacks. The accumulator is shared
 * with other code, so the solver appends after a recorded start index and truncates back to it
 * before restoring the saved owner and mode.
 */
using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
    internal sealed partial class IrrFunction : FormulaNodes.ArrayFunction
    {
        /// <summary>
        /// Solves for the rate at which the values in A_1 discount to zero, starting from guess
        /// A_2, and writes the answer (or 0 with an error) to state.DateSerial. All internal work
        /// is done on x = 1 + rate; the result is converted back only at acceptance.
        /// </summary>
        private void SolveRate(ref CalcEngine.EvalState state, ResultWriter A_1, double A_2)
        {
            // A guess of -1 or less would make x zero or negative, so it is rejected with a value
            // error before the accumulator is touched; that is why this return needs no cleanup.
            if (A_2 <= -1.0)
            {
                state.set_Error(ValueError.Value);
                state.DateSerial = 0.0;
                return;
            }
            // Owner and mode are saved here and restored, in reverse order, together with Truncate
            // and End at the bottom of the method, so an enclosing use of the accumulator sees its
            // own settings again.
            state.Iteration.Begin();
            FormulaNode savedOwner = state.Iteration.Owner;
            IterationState.AccumulatorMode savedMode = state.Iteration.Mode;
            state.Iteration.Mode = IterationState.AccumulatorMode.Numbers;
            state.Iteration.Owner = this;
            int iterations = 0;
            // Example: a guess of 0.1 gives rate = 1.1; a guess of 0 gives exactly 1.0, which
            // later skips the bracketing search.
            double rate = A_2 + 1.0;
            // Only accumulator entries from this index on belong to this call; earlier entries may
            // belong to an enclosing evaluation and are never read or removed here.
            int start = state.Iteration.ValueCount();
            int rows = 1;
            int columns = 1;
            // A two-dimensional argument is walked cell by cell in row-major order, and a cell
            // contributes only when writer.method_5() reports true for it. A single row or column
            // is handed to PushToState instead.
            A_1.GetMaxDimensions(ref rows, ref columns);
            if (rows != 1 && columns != 1)
            {
                // The scratch writer lives on a pushed level, so PopLevel must follow the loops
                // before the level's writer is reused elsewhere.
                state.PushLevel();
                ResultWriter writer = state.CurrentNode2();
                for (int i = 0; i < rows; i++)
                {
                    for (int j = 0; j < columns; j++)
                    {
                        A_1.VisitAt(ref state, i, j, writer);
                        if (writer.method_5())
                        {
                            state.Iteration.AddNumber(writer.NumericValue);
                        }
                    }
                }
                state.PopLevel();
            }
            else
            {
                A_1.PushToState(ref state);
            }
            // Zeros are skipped, and the scan stops at the first value whose sign opposes an
            // earlier nonzero one. Example: [-100, 0, 60] sets hasNegative, ignores 0, then finds
            // the change at 60. All-zero, all-positive or all-negative input leaves hasSignChange
            // false.
            bool hasPositive = false;
            bool hasNegative = false;
            bool hasSignChange = false;
            for (int k = start; k != state.Iteration.ValueCount(); k++)
            {
                double value = state.Iteration.GetValues()[k];
                if (value > 0.0)
                {
                    if (hasNegative)
                    {
                        hasSignChange = true;
                        break;
                    }
                    hasPositive = true;
                }
                else if (value < 0.0)
                {
                    if (hasPositive)
                    {
                        hasSignChange = true;
                        break;
                    }
                    hasNegative = true;
                }
            }
            if (!hasSignChange)
            {
                // Without a sign change no root can exist; which of the two errors is set depends
                // on A_1.method_9() and A_1.method_5().
                state.set_Error((!A_1.method_9() || A_1.method_5()) ? ValueError.Num : ValueError.Value);
            }
            // Any error, whether set just above or already present, skips solving and yields 0,
            // but control still reaches the accumulator cleanup below.
            if (!state.IsErrorFree())
            {
                state.DateSerial = 0.0;
            }
            else
            {
                IrrFunction.SolverState solver = default(IrrFunction.SolverState);
                // The bracketing search steps by x - 1, so it runs only for a nonzero guess; a
                // guess of 0 starts Newton directly at x = 1.
                if (rate != 1.0)
                {
                    rate = solver.Solve(ref state, rate, start);
                }
                // Kept so that a Refine result equal to the starting point is recognised as no
                // progress.
                double startRate = rate;
                // Each pass is one Newton step on x. It exits by accepting a result, by falling
                // back to Refine, by restarting from a guess of 0.1, or by giving up with a number
                // error.
                for (;;)
                {
                    double factor = rate;
                    double divisor = rate + 1.0;
                    double sum = 0.0;
                    double derivative = 0.0;
                    int period = 0;
                    // Each value is added to sum over the current divisor, which starts at rate +
                    // 1. The divisor is then multiplied by rate, and value times its zero-based
                    // period is subtracted from derivative over the enlarged divisor, so the first
                    // value adds nothing to derivative.
                    for (int l = start; l < state.Iteration.ValueCount(); l++)
                    {
                        double value = state.Iteration.GetValues()[l];
                        sum += value / divisor;
                        derivative -= period * value / (divisor *= factor);
                        period++;
                    }
                    // A Newton update: next = rate - sum / derivative.
                    double step = sum / derivative;
                    double next = rate - step;
                    if (next != rate)
                    {
                        // A step that would make x negative from a point above 0.001 is clamped to
                        // 0.001, keeping the next pass at a small positive x instead of jumping
                        // past zero.
                        if (next < 0.0 && rate > 0.001)
                        {
                            next = 0.001;
                        }
                        rate = next;
                        // Newton runs for at most 150 moving steps. When IsSignificantChange
                        // reports the step as negligible, iterations is set to 149 so that exactly
                        // one more pass is made, which reaches the cap and goes to the acceptance
                        // test.
                        if (++iterations < 150)
                        {
                            if (!global::MathHelper.IsSignificantChange(rate, step))
                            {
                                iterations = 149;
                            }
                            continue;
                        }
                    }
                    // An unchanged point (next == rate) arrives here below the cap and is
                    // accepted. At the cap, acceptance needs either an insignificant last step or
                    // |step| ≤ 1E-07; otherwise control goes to the fallbacks.
                    if (iterations < 150 || !global::MathHelper.IsSignificantChange(rate, step) || Math.Abs(step) <= 1E-07)
                    {
                        // Converts x back to a rate, e.g. x = 1.0845 gives 0.0845.
                        rate -= 1.0;
                        double magnitude = Math.Abs(rate);
                        if (magnitude <= double.MaxValue)
                        {
                            // Magnitudes below the smallest normal double, including exactly zero,
                            // are reported as 0. Infinite or NaN rates fail the previous test and
                            // fall through to the fallbacks.
                            if (!(magnitude >= 2.2250738585072014E-308))
                            {
                                state.DateSerial = 0.0;
                                break;
                            }
                            // A rate of -1 or below is not accepted and also falls through to the
                            // fallbacks.
                            if (!(rate <= -1.0))
                            {
                                state.DateSerial = rate;
                                break;
                            }
                        }
                    }
                    // While either bracket side can still be probed, Refine supplies a new start
                    // point. A NaN (both sides exhausted) or a repeat of startRate counts as no
                    // progress.
                    if (!(solver.Upper.IsSettled & solver.Lower.IsSettled))
                    {
                        rate = solver.Refine(ref state, start);
                        if (!double.IsNaN(rate) && rate != startRate)
                        {
                            iterations = 0;
                            continue;
                        }
                    }
                    // The 0.1 retry happens at most once: after A_2 has been set to 0.1, a further
                    // failure ends with a number error and result 0.
                    if (A_2 == 0.1)
                    {
                        state.set_Error(ValueError.Num);
                        state.DateSerial = 0.0;
                        break;
                    }
                    // Restarts with a fresh solver bracketed from x = 1.1 and a reset Newton
                    // count.
                    A_2 = 0.1;
                    iterations = 0;
                    solver = default(IrrFunction.SolverState);
                    startRate = (rate = solver.Solve(ref state, 1.1, start));
                }
            }
            // Removes every value this call appended, then restores the saved mode and owner
            // before ending the iteration scope.
            state.Iteration.Truncate(start);
            state.Iteration.Mode = savedMode;
            state.Iteration.Owner = savedOwner;
            state.Iteration.End();
        }

        /// <summary>
        /// Returns the sum of accumulator values from index A_2 on, each divided by A_1 raised to
        /// its one-based position. Example: A_1 = 1.1 and values [-100, 60, 60] give -90.909 +
        /// 49.587 + 45.079 ≈ 3.757.
        /// </summary>
        private static double SumDiscounted(ref CalcEngine.EvalState state, double A_1, int A_2)
        {
            double factor = A_1;
            double divisor = A_1;
            double sum = 0.0;
            for (int i = A_2; i < state.Iteration.ValueCount(); i++)
            {
                double value = state.Iteration.GetValues()[i];
                sum += value / divisor;
                divisor *= factor;
            }
            return sum;
        }

        /// <summary>
        /// Bracketing search around an initial x. It holds two probe sides, Upper moving up by
        /// CurrentStep and Lower moving down, and a shared width counter. Solve initialises it and
        /// Refine continues the same search, so one instance must be used for both.
        /// </summary>
        private struct SolverState
        {
            /// <summary>
            /// Returns an x from which Newton should start: either the initial x itself when no
            /// bracketing is needed or possible, or a probe point next to a sign change of the
            /// discounted sum. Both call sites pass an x other than 1.0, which keeps the step size
            /// nonzero.
            /// </summary>
            internal double Solve(ref CalcEngine.EvalState state, double A_1, int A_2)
            {
                this.InitialGuess = A_1;
                this.MinStep = 0.001;
                double sum = IrrFunction.SumDiscounted(ref state, A_1, A_2);
                // A non-finite or exactly zero sum at the guess settles both sides at once, so a
                // later Refine returns NaN immediately.
                if (!global::MathHelper.IsFinite(ref sum))
                {
                    this.Lower.IsSettled = (this.Upper.IsSettled = true);
                    return A_1;
                }
                this.SignOfSum = Math.Sign(sum);
                if (this.SignOfSum == 0.0)
                {
                    this.Lower.IsSettled = (this.Upper.IsSettled = true);
                    return A_1;
                }
                // The base step equals the guess rate, e.g. x = 1.1 gives a step of 0.1, so probes
                // are spaced in multiples of the guess.
                double step = A_1 - 1.0;
                this.StepSize = (this.CurrentStep = step);
                this.Upper.Point = (this.Lower.Point = A_1);
                this.Upper.Value = (this.Lower.Value = sum);
                // The plain total of the values is the discounted sum at x = 1 (rate 0). It is
                // used as a second reference point.
                double total = 0.0;
                for (int i = A_2; i < state.Iteration.ValueCount(); i++)
                {
                    total += state.Iteration.GetValues()[i];
                }
                if (!global::MathHelper.IsFinite(ref total))
                {
                    this.Lower.IsSettled = (this.Upper.IsSettled = true);
                    return A_1;
                }
                // A zero total means x = 1 is itself a root, so 1.0 is returned directly.
                if (total == 0.0)
                {
                    this.Lower.IsSettled = (this.Upper.IsSettled = true);
                    return 1.0;
                }
                double totalSign = Math.Sign(total);
                // If the sums at the guess and at x = 1 differ in sign, a root already lies
                // between them, and Newton starts from the guess without probing.
                if (this.SignOfSum != totalSign)
                {
                    this.Lower.IsSettled = (this.Upper.IsSettled = true);
                    return A_1;
                }
                // Looks only at the first nonzero value. If it opposes the total's sign and the
                // step is non-negative, the floor for probes is raised to x = 1.0 and marked as
                // already used, so a downward probe below 1.0 settles that side instead of being
                // clamped.
                for (int j = A_2; j < state.Iteration.ValueCount(); j++)
                {
                    double sign = Math.Sign(state.Iteration.GetValues()[j]);
                    if (sign != 0.0)
                    {
                        if (sign != totalSign && this.CurrentStep >= 0.0)
                        {
                            this.MinStep = 1.0;
                            this.IsBracketed = true;
                        }
                        break;
                    }
                }
                // The first probe is upward only; later rounds widen first, then probe upward and
                // downward in that order.
                this.Iteration = 1;
                if (this.TryStep(ref state, A_2, ref this.Upper, 1, this.Iteration))
                {
                    return this.Upper.Result;
                }
                // Ends when either side finds a sign change or both sides are settled, in which
                // case the guess is returned unchanged.
                for (;;)
                {
                    this.Widen();
                    if (this.TryStep(ref state, A_2, ref this.Upper, 1, this.Iteration))
                    {
                        return this.Upper.Result;
                    }
                    if (this.TryStep(ref state, A_2, ref this.Lower, -1, this.Iteration))
                    {
                        return this.Lower.Result;
                    }
                    if (this.Upper.IsSettled && this.Lower.IsSettled)
                    {
                        return A_1;
                    }
                }
            }

            /// <summary>
            /// Continues probing from where Solve stopped, widening only after both sides have been
            /// probed at the current width. Returns a bracketing point, or NaN once both sides are
            /// settled.
            /// </summary>
            internal double Refine(ref CalcEngine.EvalState state, int A_1)
            {
                for (;;)
                {
                    if (this.Upper.Iteration == this.Iteration && this.Lower.Iteration == this.Iteration)
                    {
                        this.Widen();
                    }
                    if (this.TryStep(ref state, A_1, ref this.Upper, 1, this.Iteration))
                    {
                        return this.Upper.Result;
                    }
                    if (this.TryStep(ref state, A_1, ref this.Lower, -1, this.Iteration))
                    {
                        return this.Lower.Result;
                    }
                    if (this.Upper.IsSettled && this.Lower.IsSettled)
                    {
                        return double.NaN;
                    }
                }
            }

            /// <summary>
            /// The step grows linearly for the first eleven widths, then doubles. Example with
            /// StepSize 0.1: widths 2 to 11 give 0.2 to 1.1, width 12 gives 2.2, and width 13 gives
            /// 4.4.
            /// </summary>
            private void Widen()
            {
                int next = this.Iteration + 1;
                this.Iteration = next;
                if (next > 11)
                {
                    this.CurrentStep *= 2.0;
                    return;
                }
                this.CurrentStep += this.StepSize;
            }

            /// <summary>
            /// Probes one side at InitialGuess + CurrentStep * A_3 and records the width A_4 in the
            /// bound even when the side is already settled, which is what lets Refine detect that a
            /// round is complete. Returns true only on a sign change.
            /// </summary>
            private bool TryStep(ref CalcEngine.EvalState state, int A_1, ref SolverBound A_2, int A_3, int A_4)
            {
                A_2.Iteration = A_4;
                if (A_2.IsSettled)
                {
                    return false;
                }
                // Result defaults to the previous probe point, so on a sign change it is the
                // nearer end of the bracket unless the new point is closer to zero.
                A_2.Result = A_2.Point;
                double point = this.InitialGuess + this.CurrentStep * A_3;
                // The first probe below MinStep is clamped to MinStep and sets IsBracketed.
                // Because IsBracketed is shared, any later probe below the floor from either side
                // settles that side instead.
                if (point < this.MinStep)
                {
                    if (this.IsBracketed)
                    {
                        A_2.IsSettled = true;
                        return false;
                    }
                    this.IsBracketed = true;
                    point = this.MinStep;
                }
                A_2.Point = point;
                double sum = IrrFunction.SumDiscounted(ref state, point, A_1);
                if (!global::MathHelper.IsFinite(ref sum))
                {
                    A_2.IsSettled = true;
                    return false;
                }
                // A sign change brackets a root between the previous and current points. The side
                // is settled so that it is not probed again, and Result is the point with the
                // smaller absolute sum.
                if (this.SignOfSum != Math.Sign(sum))
                {
                    if (Math.Abs(sum) < Math.Abs(A_2.Value))
                    {
                        A_2.Result = point;
                    }
                    A_2.IsSettled = true;
                    return true;
                }
                A_2.Value = sum;
                return false;
            }

            /// <summary>
            /// Shared by both sides: once the floor has been used, further probes below it settle
            /// their side.
            /// </summary>
            internal bool IsBracketed;

            /// <summary>
            /// Lowest x a probe may use: 0.001 by default, or 1.0 when Solve finds the first
            /// nonzero value opposing the total.
            /// </summary>
            internal double MinStep;

            internal double InitialGuess;

            internal double CurrentStep;

            internal double StepSize;

            /// <summary>
            /// Sign of the discounted sum at the guess; a probe whose sum differs from it has
            /// crossed a root.
            /// </summary>
            internal double SignOfSum;

            /// <summary>
            /// Current width counter, advanced only by Widen.
            /// </summary>
            internal int Iteration;

            internal SolverBound Upper;

            internal SolverBound Lower;
        }

        /// <summary>
        /// Per-side probe record. Point and Value are the last probed x and its discounted sum,
        /// Result is the point to report, Iteration is the width at which the side was last probed,
        /// and IsSettled stops further probing.
        /// </summary>
        private struct SolverBound
        {
            internal double Result;

            internal double Point;

            internal double Value;

            internal int Iteration;

            internal bool IsSettled;
        }
    }

    /// <summary>
    /// Computes A_4 * A_1 * (A_2 / A_3 - 1) from four numeric arguments. In every entry point the
    /// arguments are evaluated first to fourth, as C# evaluates call arguments left to right.
    /// </summary>
    internal sealed class ComputeRatioFunction : FormulaNodes.FourArgFunctionBase
    {
        internal ComputeRatioFunction(ArgumentTypes.FunctionKind kind, FormulaNode A_1, FormulaNode A_2, FormulaNode A_3, FormulaNode A_4) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, A_1, A_2, A_3, A_4)
        {
        }

        internal override int FunctionId()
        {
            return 0x15E;
        }

        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            A_1.SetNumber(ComputeRatioFunction.ComputeRatio(ref A_0, this.FirstArgument.ReadDouble(ref A_0), this.SecondArgument.ReadDouble(ref A_0), this.ThirdArgument.ReadDouble(ref A_0), this.FourthArgument.ReadDouble(ref A_0)));
        }

        /// <summary>
        /// The four argument values occupy consecutive evaluation slots starting at A_1.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState A_0, int A_1, ResultSink A_2)
        {
            A_2.SetNumber(ComputeRatioFunction.ComputeRatio(ref A_0, A_0.get_Slots()[A_1].EvaluateDouble(ref A_0), A_0.get_Slots()[A_1 + 1].EvaluateDouble(ref A_0), A_0.get_Slots()[A_1 + 2].EvaluateDouble(ref A_0), A_0.get_Slots()[A_1 + 3].EvaluateDouble(ref A_0)));
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
        {
            A_1.StoreNumberValue(ref A_0, ComputeRatioFunction.ComputeRatio(ref A_0, this.FirstArgument.ReadDouble(ref A_0), this.SecondArgument.ReadDouble(ref A_0), this.ThirdArgument.ReadDouble(ref A_0), this.FourthArgument.ReadDouble(ref A_0)));
        }

        internal override double ReadDouble(ref CalcEngine.EvalState A_0)
        {
            return ComputeRatioFunction.ComputeRatio(ref A_0, this.FirstArgument.ReadDouble(ref A_0), this.SecondArgument.ReadDouble(ref A_0), this.ThirdArgument.ReadDouble(ref A_0), this.FourthArgument.ReadDouble(ref A_0));
        }

        internal override void StoreNumber(ref CalcEngine.EvalState A_0)
        {
            A_0.Stack.Push(ComputeRatioFunction.ComputeRatio(ref A_0, this.FirstArgument.ReadDouble(ref A_0), this.SecondArgument.ReadDouble(ref A_0), this.ThirdArgument.ReadDouble(ref A_0), this.FourthArgument.ReadDouble(ref A_0)));
        }

        /// <summary>
        /// Example: A_1 = 1000, A_2 = 105, A_3 = 100 and A_4 = 2 give 2 * 1000 * 0.05 = 100.
        /// </summary>
        private static double ComputeRatio(ref CalcEngine.EvalState state, double A_1, double A_2, double A_3, double A_4)
        {
            double result = A_4 * A_1 * (A_2 / A_3 - 1.0);
            double magnitude = Math.Abs(result);
            // The negated comparison also catches NaN. Example: A_2 = 0 with A_3 = 0 gives NaN and
            // a divide-by-zero error, while an infinite result with a nonzero A_3 gives a number
            // error.
            if (!(magnitude <= double.MaxValue))
            {
                state.set_Error((A_3 != 0.0) ? ValueError.Num : ValueError.Div0);
                return 0.0;
            }
            // Results smaller in magnitude than the smallest normal double are returned as 0
            // without an error.
            if (magnitude < 2.2250738585072014E-308)
            {
                return 0.0;
            }
            return result;
        }
    }

    /// <summary>
    /// Returns true when the operand evaluates to a scalar kind without error, and false otherwise.
    /// Any error raised by the operand is cleared rather than propagated.
    /// </summary>
    internal sealed class BoolToNumberFunction : FormulaNodes.UnaryFunction
    {
        internal BoolToNumberFunction(ArgumentTypes.FunctionKind kind, FormulaNode node) : base(kind, FunctionFlags.Boolean | FunctionFlags.flag_15, node)
        {
        }

        internal override int FunctionId()
        {
            return 0x69;
        }

        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            // An error already pending on entry is written to the writer, and the operand is not
            // evaluated.
            if (A_0.IsErrorFree())
            {
                this.operand.BindTo(ref A_0, A_1);
                // The test reads the writer's kind after evaluation, and ClearError then drops any
                // operand error so that only the boolean remains.
                A_1.method_13((A_1.IsScalarKind() && A_0.IsErrorFree()) ? true : false);
                A_0.ClearError();
                return;
            }
            A_1.method_1(A_0.get_Error());
        }

        internal override void Emit(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            if (A_0.IsErrorFree())
            {
                this.operand.Emit(ref A_0, A_1);
                A_1.method_13((A_1.IsScalarKind() && A_0.IsErrorFree()) ? true : false);
                A_0.ClearError();
                return;
            }
            A_1.method_1(A_0.get_Error());
        }

        internal override void EvaluateWith(ref CalcEngine.EvalState A_0, ResultWriter A_1, ResultSink A_2)
        {
            A_2.method_13((A_1.IsScalarKind() && A_0.IsErrorFree()) ? true : false);
            A_0.ClearError();
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
        {
            A_0.WriteBoolResult(ref A_1, this.ReadBool(ref A_0));
        }

        /// <summary>
        /// Evaluates the operand into a scratch writer on a pushed level, so the caller's writer is
        /// untouched. Pops before clearing the error.
        /// </summary>
        internal override bool ReadBool(ref CalcEngine.EvalState A_0)
        {
            bool result = false;
            if (A_0.IsErrorFree())
            {
                A_0.PushLevel();
                ResultWriter writer = A_0.CurrentNode2();
                this.operand.BindTo(ref A_0, writer);
                result = (writer.IsScalarKind() && A_0.IsErrorFree());
                A_0.PopLevel();
                A_0.ClearError();
            }
            return result;
        }

        internal override double ReadDouble(ref CalcEngine.EvalState A_0)
        {
            if (!this.ReadBool(ref A_0))
            {
                return 0.0;
            }
            return 1.0;
        }

        /// <summary>
        /// Pushes 1.0 when true, and pushes nothing when false.
        /// </summary>
        internal override void StoreNumber(ref CalcEngine.EvalState A_0)
        {
            if (this.ReadBool(ref A_0))
            {
                A_0.Stack.Push(1.0);
            }
        }

        internal override void Accept(CalcEngine A_0)
        {
            this.AcceptOperand(A_0, FunctionFlags.Boolean | FunctionFlags.flag_15, this.operand);
        }

        /// <summary>
        /// Returns false for every index.
        /// </summary>
        internal override bool AcceptsArgumentIndex(int A_0)
        {
            return false;
        }
    }

    /// <summary>
    /// Boolean test of the operand's kind and error code, selected by the errorKind given at
    /// construction, which also serves as the function id.
    /// </summary>
    internal sealed class ErrorTypeTestFunction : FormulaNodes.UnaryFunction
    {
        private short errorKind;

        internal ErrorTypeTestFunction(ArgumentTypes.FunctionKind kind, FormulaNode node, int A_2) : base(kind, FunctionFlags.Boolean | FunctionFlags.flag_15, node)
        {
            this.errorKind = (short)A_2;
        }

        internal override int FunctionId()
        {
            return this.errorKind;
        }

        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            if (A_0.IsErrorFree())
            {
                ValueError valueError;
                // ResolveKind yields both the operand's kind and any error value, so an error in
                // the operand becomes the subject of the test rather than the result.
                ArgumentKind kind = this.operand.ResolveKind(ref A_0, out valueError, false);
                A_1.method_13(this.MatchesError(kind, valueError));
                return;
            }
            A_1.method_1(A_0.get_Error());
        }

        internal override void Emit(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            if (A_0.IsErrorFree())
            {
                this.operand.Emit(ref A_0, A_1);
                if (A_0.HasError())
                {
                    A_1.method_1(A_0.get_Error());
                }
                // After the operand is emitted into A_1, the array path is taken when method_56
                // reports true. Otherwise EvaluateWith reuses A_1 as both source and destination,
                // overwriting the operand's value with the test result.
                if (this.method_56(ref A_0, this.operand, A_1, 0))
                {
                    this.EvaluateArray(ref A_0, A_1);
                    return;
                }
                this.EvaluateWith(ref A_0, A_1, A_1);
                return;
            }
            A_1.method_1(A_0.get_Error());
        }

        internal override void EvaluateWith(ref CalcEngine.EvalState A_0, ResultWriter A_1, ResultSink A_2)
        {
            ValueError valueError;
            ArgumentKind kind = A_1.ResolveKind(ref A_0, out valueError, false);
            // The error is cleared after the kind is resolved, so the sink receives the boolean
            // even when the operand failed.
            A_0.ClearError();
            A_2.method_13(this.MatchesError(kind, valueError));
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
        {
            A_1.SetLogical(A_0.Book, this.ReadBool(ref A_0));
        }

        internal override bool ReadBool(ref CalcEngine.EvalState A_0)
        {
            if (A_0.IsErrorFree())
            {
                ValueError valueError;
                ArgumentKind kind = this.operand.ResolveKind(ref A_0, out valueError, false);
                return this.MatchesError(kind, valueError);
            }
            return false;
        }

        internal override double ReadDouble(ref CalcEngine.EvalState A_0)
        {
            if (!this.ReadBool(ref A_0))
            {
                return 0.0;
            }
            return 1.0;
        }

        internal override void StoreNumber(ref CalcEngine.EvalState A_0)
        {
            if (this.ReadBool(ref A_0))
            {
                A_0.Stack.Push(1.0);
            }
        }

        internal override void Accept(CalcEngine A_0)
        {
            this.AcceptOperand(A_0, FunctionFlags.Boolean | FunctionFlags.flag_15, this.operand);
        }

        /// <summary>
        /// Maps errorKind to a test. 2 matches only the NA error; 3 matches any error value; 126
        /// matches error values other than NA; 128 matches Number2; 129 matches Empty2; 190 matches
        /// anything but Name2; 198 matches Boolean. Every other code matches Name2.
        /// </summary>
        private bool MatchesError(ArgumentKind A_0, ValueError A_1)
        {
            short kind = this.errorKind;
            switch (kind)
            {
                case 2:
                    return A_1 == ValueError.NA;
                case 3:
                    return A_0 == ArgumentKind.ErrorValue;
                case 126:
                    return A_0 == ArgumentKind.ErrorValue && A_1 != ValueError.NA;
                case 128:
                    return A_0 == ArgumentKind.Number2;
                case 129:
                    return A_0 == ArgumentKind.Empty2;
                case 190:
                    return A_0 != ArgumentKind.Name2;
                case 198:
                    return A_0 == ArgumentKind.Boolean;
                default:
                    return A_0 == ArgumentKind.Name2;
            }
        }
    }

    /// <summary>
    /// Evaluates the first argument as text and cuts it to a character count taken from the
    /// optional second argument, defaulting to 1. Codes 115 and 208 keep characters from the left,
    /// and all other codes keep them from the right.
    /// </summary>
    internal sealed class RangeAssignFunction : FormulaNodes.VariadicFunction
    {
        private readonly bool IsSpecialCode;

        internal RangeAssignFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] args, int A_2) : base(kind, FunctionFlags.Text | FunctionFlags.flag_15, args, A_2)
        {
            this.IsSpecialCode = (A_2 == 115 || A_2 == 208);
        }

        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            this.EvaluateText(ref A_0, ref A_1.struct98_0);
            A_1.method_45();
        }

        /// <summary>
        /// The text is produced into the slot's writer and copied to A_2 when A_2 is a different
        /// object; the cut is applied to A_2's buffer only.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState A_0, int A_1, ResultSink A_2)
        {
            ResultWriter writer = A_0.get_Slots()[A_1];
            writer.WriteToBuffer(ref A_0);
            if (writer != A_2)
            {
                A_2.method_47(ref writer.struct98_0);
            }
            // The count is read as an index in 0 to int.MaxValue.
            int count = (this.ArgumentCount() == 2) ? A_0.get_Slots()[A_1 + 1].EvaluateIndexInRange(ref A_0, 0, int.MaxValue) : 1;
            this.ApplyDimension(ref A_2.struct98_0, count);
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
        {
            A_0.PushLevel();
            ResultWriter writer = A_0.CurrentNode2();
            this.EvaluateText(ref A_0, ref writer.struct98_0);
            A_0.WriteCellResult(ref A_1, ref writer.struct98_0);
            A_0.PopLevel();
        }

        internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer text)
        {
            this.arguments[0].EvaluateText(ref state, ref text);
            int count = (this.ArgumentCount() == 2) ? this.arguments[1].ReadIndexRange(ref state, 0, int.MaxValue) : 1;
            this.ApplyDimension(ref text, count);
        }

        internal override void Accept(CalcEngine A_0)
        {
            this.method_50(A_0, FunctionFlags.Text | FunctionFlags.flag_15, this.arguments);
        }

        /// <summary>
        /// Counts at or above the length leave the text as is, which includes any empty text.
        /// Example: "abcdef" with count 2 becomes "ab" for the left-keeping codes and "ef"
        /// otherwise, and count 0 yields an empty string.
        /// </summary>
        private void ApplyDimension(ref CharBuffer text, int A_1)
        {
            if (A_1 >= text.Length())
            {
                return;
            }
            if (this.IsSpecialCode)
            {
                text.KeepLeft(A_1);
                return;
            }
            text.KeepRight(A_1);
        }
    }

    /// <summary>
    /// Returns the character length of the operand's text as a number, e.g. "hello" gives 5. The
    /// constructor's code is stored and returned as the function id.
    /// </summary>
    internal sealed class CodedValueFunction : FormulaNodes.UnaryFunction
    {
        private short code;

        internal CodedValueFunction(ArgumentTypes.FunctionKind kind, FormulaNode node, int A_2) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, node)
        {
            this.code = (short)A_2;
        }

        internal override int FunctionId()
        {
            return this.code;
        }

        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            this.operand.EvaluateText(ref A_0, ref A_1.struct98_0);
            A_1.SetNumber(A_1.struct98_0.Length());
        }

        internal override void EvaluateWith(ref CalcEngine.EvalState A_0, ResultWriter A_1, ResultSink A_2)
        {
            A_1.WriteToBuffer(ref A_0);
            A_2.SetNumber(A_1.struct98_0.Length());
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
        {
            A_1.StoreNumberValue(ref A_0, this.ReadDouble(ref A_0));
        }

        /// <summary>
        /// Uses a scratch writer on a pushed level; the length is read after PopLevel from the
        /// writer reference kept locally.
        /// </summary>
        internal override double ReadDouble(ref CalcEngine.EvalState A_0)
        {
            A_0.PushLevel();
            ResultWriter writer = A_0.CurrentNode2();
            this.operand.EvaluateText(ref A_0, ref writer.struct98_0);
            A_0.PopLevel();
            return writer.struct98_0.Length();
        }
    }

    /// <summary>
    /// Returns SafeNaturalLog of the operand's numeric value. Every entry point routes through that
    /// helper, so its error handling is shared.
    /// </summary>
    internal sealed class UnaryMathFunction2 : FormulaNodes.UnaryFunction
    {
        internal UnaryMathFunction2(ArgumentTypes.FunctionKind kind, FormulaNode node) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, node)
        {
        }

        internal override int FunctionId()
        {
            return 22;
        }

        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            A_1.SetNumber(A_0.SafeNaturalLog(this.operand.ReadDouble(ref A_0)));
        }

        internal override void EvaluateWith(ref CalcEngine.EvalState A_0, ResultWriter A_1, ResultSink A_2)
        {
            A_2.SetNumber(A_0.SafeNaturalLog(A_1.EvaluateDouble(ref A_0)));
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
        {
            A_1.StoreNumberValue(ref A_0, A_0.SafeNaturalLog(this.operand.ReadDouble(ref A_0)));
        }

        internal override double ReadDouble(ref CalcEngine.EvalState A_0)
        {
            return A_0.SafeNaturalLog(this.operand.ReadDouble(ref A_0));
        }

        internal override void StoreNumber(ref CalcEngine.EvalState A_0)
        {
            A_0.Stack.Push(A_0.SafeNaturalLog(this.operand.ReadDouble(ref A_0)));
        }
    }

    /// <summary>
    /// With one argument the result is SafeLog10 of it; with two, both values are passed to
    /// SafeLogWithBase, first then second. The base receives the fixed code 109.
    /// </summary>
    internal sealed class OneOrTwoArgFunction : FormulaNodes.VariadicFunction
    {
        internal OneOrTwoArgFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] args) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, args, 109)
        {
        }

        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            // The argument count decides the helper in every entry point, so one- and two-argument
            // forms never mix.
            if (this.ArgumentCount() == 1)
            {
                A_1.SetNumber(A_0.SafeLog10(this.arguments[0].ReadDouble(ref A_0)));
                return;
            }
            A_1.SetNumber(A_0.SafeLogWithBase(this.arguments[0].ReadDouble(ref A_0), this.arguments[1].ReadDouble(ref A_0)));
        }

        internal override void StoreError(ref CalcEngine.EvalState A_0, int A_1, ResultSink A_2)
        {
            if (this.ArgumentCount() == 1)
            {
                A_2.SetNumber(A_0.SafeLog10(A_0.get_Slots()[A_1].EvaluateDouble(ref A_0)));
                return;
            }
            A_2.SetNumber(A_0.SafeLogWithBase(A_0.get_Slots()[A_1].EvaluateDouble(ref A_0), A_0.get_Slots()[A_1 + 1].EvaluateDouble(ref A_0)));
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
        {
            A_1.StoreNumberValue(ref A_0, (this.ArgumentCount() == 1) ? A_0.SafeLog10(this.arguments[0].ReadDouble(ref A_0)) : A_0.SafeLogWithBase(this.arguments[0].ReadDouble(ref A_0), this.arguments[1].ReadDouble(ref A_0)));
        }

        internal override double ReadDouble(ref CalcEngine.EvalState A_0)
        {
            if (this.ArgumentCount() != 1)
            {
                return A_0.SafeLogWithBase(this.arguments[0].ReadDouble(ref A_0), this.arguments[1].ReadDouble(ref A_0));
            }
            return A_0.SafeLog10(this.arguments[0].ReadDouble(ref A_0));
        }

        internal override void StoreNumber(ref CalcEngine.EvalState A_0)
        {
            if (this.ArgumentCount() == 1)
            {
                A_0.Stack.Push(A_0.SafeLog10(this.arguments[0].ReadDouble(ref A_0)));
                return;
            }
            A_0.Stack.Push(A_0.SafeLogWithBase(this.arguments[0].ReadDouble(ref A_0), this.arguments[1].ReadDouble(ref A_0)));
        }
    }

    /// <summary>
    /// Returns SafeLog10 of the operand's numeric value; id 23.
    /// </summary>
    internal sealed class UnaryTransformFunction : FormulaNodes.UnaryFunction
    {
        internal UnaryTransformFunction(ArgumentTypes.FunctionKind kind, FormulaNode node) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, node)
        {
        }

        internal override int FunctionId()
        {
            return 23;
        }

        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            A_1.SetNumber(A_0.SafeLog10(this.operand.ReadDouble(ref A_0)));
        }

        internal override void EvaluateWith(ref CalcEngine.EvalState A_0, ResultWriter A_1, ResultSink A_2)
        {
            A_2.SetNumber(A_0.SafeLog10(A_1.EvaluateDouble(ref A_0)));
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
        {
            A_1.StoreNumberValue(ref A_0, A_0.SafeLog10(this.operand.ReadDouble(ref A_0)));
        }

        internal override double ReadDouble(ref CalcEngine.EvalState A_0)
        {
            return A_0.SafeLog10(this.operand.ReadDouble(ref A_0));
        }

        internal override void StoreNumber(ref CalcEngine.EvalState A_0)
        {
            A_0.Stack.Push(A_0.SafeLog10(this.operand.ReadDouble(ref A_0)));
        }
    }

    /// <summary>
    /// Computes exp(z * A_3 + A_2), where z is the inverse standard normal value at probability
    /// A_1, from three evaluated arguments.
    /// </summary>
    internal sealed class LogNormalFunction : FormulaNodes.BaseNode
    {
        internal LogNormalFunction(ArgumentTypes.FunctionKind kind, FormulaNode A_1, FormulaNode A_2, FormulaNode A_3) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, A_1, A_2, A_3)
        {
        }

        internal override int FunctionId()
        {
            return 291;
        }

        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            A_1.SetNumber(LogNormalFunction.ComputeLogNormal(ref A_0, this.firstArgument.ReadDouble(ref A_0), this.secondArgument.ReadDouble(ref A_0), this.thirdArgument.ReadDouble(ref A_0)));
        }

        internal override void StoreError(ref CalcEngine.EvalState A_0, int A_1, ResultSink A_2)
        {
            A_2.SetNumber(LogNormalFunction.ComputeLogNormal(ref A_0, A_0.get_Slots()[A_1].EvaluateDouble(ref A_0), A_0.get_Slots()[A_1 + 1].EvaluateDouble(ref A_0), A_0.get_Slots()[A_1 + 2].EvaluateDouble(ref A_0)));
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
        {
            A_1.StoreNumberValue(ref A_0, LogNormalFunction.ComputeLogNormal(ref A_0, this.firstArgument.ReadDouble(ref A_0), this.secondArgument.ReadDouble(ref A_0), this.thirdArgument.ReadDouble(ref A_0)));
        }

        internal override double ReadDouble(ref CalcEngine.EvalState A_0)
        {
            return LogNormalFunction.ComputeLogNormal(ref A_0, this.firstArgument.ReadDouble(ref A_0), this.secondArgument.ReadDouble(ref A_0), this.thirdArgument.ReadDouble(ref A_0));
        }

        internal override void StoreNumber(ref CalcEngine.EvalState A_0)
        {
            A_0.Stack.Push(LogNormalFunction.ComputeLogNormal(ref A_0, this.firstArgument.ReadDouble(ref A_0), this.secondArgument.ReadDouble(ref A_0), this.thirdArgument.ReadDouble(ref A_0)));
        }

        /// <summary>
        /// Example: A_1 = 0.5, A_2 = 0 and A_3 = 1 give z = 0 and a result of exp(0) = 1.
        /// </summary>
        internal static double ComputeLogNormal(ref CalcEngine.EvalState state, double A_1, double A_2, double A_3)
        {
            // The probability must lie strictly between 0 and 1 and A_3 must be positive. NaN
            // inputs fail these comparisons and also yield a number error.
            if (!(A_1 > 0.0 && A_1 < 1.0 && A_3 > 0.0))
            {
                state.set_Error(ValueError.Num);
                return 0.0;
            }
            double result = Math.Exp(NormalMath.InverseStandardNormalCdf(A_1) * A_3 + A_2);
            double magnitude = Math.Abs(result);
            // Overflow to infinity gives a number error, while a result below the smallest normal
            // double is returned as 0.
            if (!(magnitude <= double.MaxValue))
            {
                state.set_Error(ValueError.Num);
                return 0.0;
            }
            if (magnitude < 2.2250738585072014E-308)
            {
                return 0.0;
            }
            return result;
        }
    }

    internal sealed partial class LogNormalInvFunction : FormulaNodes.BaseNode
    {
        internal LogNormalInvFunction(ArgumentTypes.FunctionKind kind, FormulaNode A_1, FormulaNode A_2, FormulaNode A_3) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, A_1, A_2, A_3)
        {
        }

        internal override int FunctionId()
        {
            return 290;
        }

        /// <summary>
        /// Every entry point evaluates the three arguments in order and passes them to
        /// ComputeLogNormalDistribution; id 290.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            A_1.SetNumber(LogNormalInvFunction.ComputeLogNormalDistribution(ref A_0, this.firstArgument.ReadDouble(ref A_0), this.secondArgument.ReadDouble(ref A_0), this.thirdArgument.ReadDouble(ref A_0)));
        }

        internal override void StoreError(ref CalcEngine.EvalState A_0, int A_1, ResultSink A_2)
        {
            A_2.SetNumber(LogNormalInvFunction.ComputeLogNormalDistribution(ref A_0, A_0.get_Slots()[A_1].EvaluateDouble(ref A_0), A_0.get_Slots()[A_1 + 1].EvaluateDouble(ref A_0), A_0.get_Slots()[A_1 + 2].EvaluateDouble(ref A_0)));
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
        {
            A_1.StoreNumberValue(ref A_0, LogNormalInvFunction.ComputeLogNormalDistribution(ref A_0, this.firstArgument.ReadDouble(ref A_0), this.secondArgument.ReadDouble(ref A_0), this.thirdArgument.ReadDouble(ref A_0)));
        }

        internal override double ReadDouble(ref CalcEngine.EvalState A_0)
        {
            return LogNormalInvFunction.ComputeLogNormalDistribution(ref A_0, this.firstArgument.ReadDouble(ref A_0), this.secondArgument.ReadDouble(ref A_0), this.thirdArgument.ReadDouble(ref A_0));
        }

        internal override void StoreNumber(ref CalcEngine.EvalState A_0)
        {
            A_0.Stack.Push(LogNormalInvFunction.ComputeLogNormalDistribution(ref A_0, this.firstArgument.ReadDouble(ref A_0), this.secondArgument.ReadDouble(ref A_0), this.thirdArgument.ReadDouble(ref A_0)));
        }
    }
}
