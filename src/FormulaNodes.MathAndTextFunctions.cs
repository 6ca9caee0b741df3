/*
 * Formula-tree nodes for a set of math, text and statistics functions, each offering several
 * evaluation entry points that all end in one shared computation. BindTo and Emit fill a
 * ResultWriter, ReadDouble returns a number, ReadCoordinate stores into a cell slot, and
 * StoreNumber feeds state.runningTotal. ApplyPair, EvaluateWith and StoreError work on operands
 * that are already in writers or in consecutive slots. Temporary results are taken from
 * A_0.CurrentNode2() between a PushLevel and its matching PopLevel. Failures are reported by
 * setting an error on the shared EvalState and returning 0 or an empty buffer, not by throwing.
 */
using SpreadsheetGear;
using System;

internal partial class FormulaNodes
{
    internal sealed partial class RateSolver : VariadicFunction
    {
        /// <summary>
        /// Solve refines the estimate A_6 by repeatedly applying a closed-form update built from
        /// A_1 through A_5, and uses CashFlowEvaluator.Payment to judge a proposed step that does
        /// not shrink. It returns the estimate once the accepted step is at most 1E-07. Otherwise
        /// it sets a Num error and returns 0. An error already present on entry returns 0 at once,
        /// without iterating.
        /// </summary>
        internal static double Solve(ref CalcEngine.EvalState state, double A_1, double A_2, double A_3, double A_4, double A_5, double A_6)
        {
            if (state.HasError())
            {
                return 0.0;
            }
            // A nonzero A_5 selects the second form of each update formula, which carries extra
            // (A_6 + 1) factors on the A_2 terms; the same A_5 is also passed to every Payment
            // call.
            bool flag = A_5 != 0.0;
            // A zero start is replaced by 0.1 so that the first pass uses the general formula. An
            // estimate of exactly zero reached later is handled by the branch below.
            if (A_6 == 0.0)
            {
                A_6 = 0.1;
            }
            // num holds the smallest step accepted so far and num2 caches Payment at the current
            // estimate, with NaN meaning not yet computed. num3 counts passes.
            double num = double.PositiveInfinity;
            double num2 = double.NaN;
            int num3 = 0;
            double num4;
            double num5;
            while (true)
            {
                // At A_6 == 0 the general update gives num8 == 1, which makes both its numerator
                // and denominator zero, so an exact zero estimate uses the separate formula in the
                // else branch to avoid a NaN.
                if (A_6 != 0.0)
                {
                    double num7 = global::MathHelper.Power(A_6 + 1.0, A_1 - 1.0);
                    double num8 = num7 * (A_6 + 1.0);
                    if (!flag)
                    {
                        num4 = A_6 * (1.0 - (A_6 * A_3 * num8 + A_2 * (num8 - 1.0) + A_6 * A_4) / (A_6 * A_6 * A_1 * A_3 * num7 - A_2 * (num8 - 1.0) + A_6 * A_1 * A_2 * num7));
                    }
                    else
                    {
                        num4 = A_6 * (1.0 - (A_6 * A_3 * num8 + A_2 * (A_6 + 1.0) * (num8 - 1.0) + A_6 * A_4) / (A_6 * A_6 * A_1 * A_3 * num7 - A_2 * (num8 - 1.0) + A_6 * (A_6 + 1.0) * A_1 * A_2 * num7));
                    }
                }
                else
                {
                    if (!flag)
                    {
                        num4 = A_6 - (A_3 + A_1 * A_2 + A_4) / (A_1 * A_3 + A_2 * (A_1 * (A_1 - 1.0)) * 0.5);
                    }
                    else
                    {
                        num4 = A_6 - (A_3 + A_1 * A_2 + A_4) / (A_1 * A_3 + A_2 * (A_1 * (A_1 - 1.0) + 2.0 * A_1) * 0.5);
                    }
                }
                // num5 is the size of the proposed step from the current estimate to num4.
                num5 = Math.Abs(num4 - A_6);
                // A step below the smallest normal double ends the loop. A NaN step also fails the
                // >= test and ends it, and then fails the 1E-07 test below, giving a Num error.
                if (!(num5 >= 2.2250738585072014E-308))
                {
                    break;
                }
                // A step smaller than every earlier one is accepted without any check. The cached
                // Payment value belongs to the old estimate, so it is reset.
                if (num5 < num)
                {
                    num2 = double.NaN;
                    num = num5;
                    A_6 = num4;
                }
                else
                {
                    // A step that did not shrink is kept only if Payment at num4 lands strictly
                    // closer to A_2 than Payment at the current estimate. For example, with A_2 =
                    // 100, values of 105 now and 101 at num4 keep the step; 99 and 102 would stop
                    // the loop.
                    if (double.IsNaN(num2))
                    {
                        num2 = CashFlowEvaluator.Payment(ref state, A_6, A_1, A_3, A_4, A_5);
                    }
                    double num6 = CashFlowEvaluator.Payment(ref state, num4, A_1, A_3, A_4, A_5);
                    // An error raised by either Payment probe is cleared so it does not reach the
                    // caller, and it counts as no improvement.
                    bool hasError = state.HasError();
                    if (hasError)
                    {
                        state.ClearError();
                    }
                    // Stopping reports the best step seen (num) together with the current
                    // estimate, so the final 1E-07 test judges the smallest step and not the
                    // rejected one.
                    if (hasError || !(Math.Abs(num6 - A_2) < Math.Abs(num2 - A_2)))
                    {
                        num5 = num;
                        num4 = A_6;
                        break;
                    }
                    num2 = num6;
                    A_6 = num4;
                    // The 200-pass cap is checked only on this path. A run of passes that keep
                    // shrinking the step is not limited by it.
                    if (num3 >= 200)
                    {
                        num5 = num;
                        num4 = A_6;
                        break;
                    }
                }
                num3++;
            }
            // For example, a final step of 5E-08 returns num4, while 1E-05 sets Num. A result
            // smaller in magnitude than the smallest normal double is returned as 0.
            if (num5 <= 1E-07)
            {
                if (Math.Abs(num4) >= 2.2250738585072014E-308)
                {
                    return num4;
                }
                return 0.0;
            }
            state.set_Error(ValueError.Num);
            return 0.0;
        }
    }

    /// <summary>
    /// Four-argument text node. The first argument's text is cut by a 1-based start (second
    /// argument) and a length (third argument), and that span is passed to Replace with the fourth
    /// argument's text. The id comes from the code given to the constructor.
    /// </summary>
    internal sealed class MidFunction : FourArgFunctionBase
    {
        private short functionCode;

        internal MidFunction(ArgumentTypes.FunctionKind kind, FormulaNode A_1, FormulaNode A_2, FormulaNode A_3, FormulaNode A_4, int A_5) : base(kind, FunctionFlags.Text | FunctionFlags.flag_15, A_1, A_2, A_3, A_4)
        {
            this.functionCode = (short)A_5;
        }

        internal override int FunctionId()
        {
            return this.functionCode;
        }

        /// <summary>
        /// BindTo builds the text directly in the writer's buffer, then calls method_45 on the
        /// writer.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            this.EvaluateText(ref A_0, ref A_1.struct98_0);
            A_1.method_45();
        }

        /// <summary>
        /// StoreError reads four consecutive slots starting at A_1: source text, start, length and
        /// replacement text. Both text slots are written to their buffers first. If the sink is a
        /// different object from the source slot, method_47 receives the source's buffer, and only
        /// then is the sink's buffer sliced.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState A_0, int A_1, ResultSink A_2)
        {
            ResultWriter source = A_0.get_Slots()[A_1];
            ResultWriter startSlot = A_0.get_Slots()[A_1 + 1];
            ResultWriter lengthSlot = A_0.get_Slots()[A_1 + 2];
            ResultWriter textSlot = A_0.get_Slots()[A_1 + 3];
            source.WriteToBuffer(ref A_0);
            textSlot.WriteToBuffer(ref A_0);
            if (A_2 != source)
            {
                A_2.method_47(ref source.struct98_0);
            }
            this.SliceValues(ref A_0, ref A_2.struct98_0, startSlot.method_25(ref A_0), lengthSlot.method_25(ref A_0), ref textSlot.struct98_0);
        }

        /// <summary>
        /// The temporary writer is taken after PushLevel, and WriteCellResult copies from it before
        /// PopLevel runs.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
        {
            A_0.PushLevel();
            ResultWriter writer = A_0.CurrentNode2();
            this.EvaluateText(ref A_0, ref writer.struct98_0);
            A_0.WriteCellResult(ref A_1, ref writer.struct98_0);
            A_0.PopLevel();
        }

        /// <summary>
        /// The result is built in A_1 itself, and the indices are read before the level is pushed.
        /// Only the fourth argument's text needs a temporary writer, and that level is popped after
        /// SliceValues has used its buffer.
        /// </summary>
        internal override void EvaluateText(ref CalcEngine.EvalState A_0, ref CharBuffer A_1)
        {
            this.FirstArgument.EvaluateText(ref A_0, ref A_1);
            int num = this.SecondArgument.ReadIndex(ref A_0);
            int num2 = this.ThirdArgument.ReadIndex(ref A_0);
            A_0.PushLevel();
            ResultWriter writer = A_0.CurrentNode2();
            this.FourthArgument.EvaluateText(ref A_0, ref writer.struct98_0);
            this.SliceValues(ref A_0, ref A_1, num, num2, ref writer.struct98_0);
            A_0.PopLevel();
        }

        internal override void Accept(CalcEngine A_0)
        {
            base.method_49(A_0, FunctionFlags.Text | FunctionFlags.flag_15, this.FirstArgument, this.SecondArgument, this.ThirdArgument, this.FourthArgument);
        }

        /// <summary>
        /// SliceValues turns the 1-based start into a 0-based one and clamps start and length to
        /// the text length before calling Replace. For example, on a 6-character text, start 5 with
        /// length 4 gives the span (4, 2), and start 10 with length 3 gives (6, 0) at the end of
        /// the text. A start below 1 or a negative length sets a Value error and empties A_1.
        /// </summary>
        private void SliceValues(ref CalcEngine.EvalState state, ref CharBuffer A_1, int A_2, int A_3, ref CharBuffer A_4)
        {
            int num = A_1.Length();
            if (A_2 >= 1 && A_3 >= 0)
            {
                A_2--;
                if (A_2 > num)
                {
                    A_2 = num;
                }
                if (A_2 + A_3 > num)
                {
                    A_3 = num - A_2;
                }
                A_1.Replace(A_2, A_3, ref A_4);
                return;
            }
            state.set_Error(ValueError.Value);
            A_1.SetLength(0);
        }
    }

    /// <summary>
    /// Node whose First argument is evaluated as text and then passed to RepeatText with the Second
    /// argument read as a number. Its id is 30.
    /// </summary>
    internal sealed class ReferencedValueFunction : BinaryFunction
    {
        internal ReferencedValueFunction(ArgumentTypes.FunctionKind kind, FormulaNode A_1, FormulaNode A_2) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, A_1, A_2)
        {
        }

        internal override int FunctionId()
        {
            return 30;
        }

        /// <summary>
        /// BindTo calls method_45 on the writer after the First text is written and before
        /// RepeatText edits the buffer.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            this.First.EvaluateText(ref A_0, ref A_1.struct98_0);
            A_1.method_45();
            A_0.RepeatText(ref A_1.struct98_0, this.Second.ReadDouble(ref A_0));
        }

        /// <summary>
        /// ApplyPair uses operands that are already computed. A_1's text is buffered and handed to
        /// the sink through method_47 when the sink is a different object, and then RepeatText
        /// edits the sink's buffer using A_2 as a number.
        /// </summary>
        internal override void ApplyPair(ref CalcEngine.EvalState A_0, ResultWriter A_1, ResultWriter A_2, ResultSink A_3)
        {
            A_1.WriteToBuffer(ref A_0);
            if (A_3 != A_1)
            {
                A_3.method_47(ref A_1.struct98_0);
            }
            A_0.RepeatText(ref A_3.struct98_0, A_2.EvaluateDouble(ref A_0));
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
        {
            A_0.PushLevel();
            ResultWriter writer = A_0.CurrentNode2();
            this.First.EvaluateText(ref A_0, ref writer.struct98_0);
            A_0.RepeatText(ref writer.struct98_0, this.Second.ReadDouble(ref A_0));
            A_0.WriteCellResult(ref A_1, ref writer.struct98_0);
            A_0.PopLevel();
        }

        internal override void EvaluateText(ref CalcEngine.EvalState A_0, ref CharBuffer A_1)
        {
            this.First.EvaluateText(ref A_0, ref A_1);
            A_0.RepeatText(ref A_1, this.Second.ReadDouble(ref A_0));
        }
    }

    /// <summary>
    /// Node that calls AppendRoman with the first argument read as an integer in 0..3999 and an
    /// optional form option in 0..4, which is 0 when only one argument is given. The value 354 is
    /// passed to the base constructor.
    /// </summary>
    internal sealed class RomanFunction : VariadicFunction
    {
        internal RomanFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] args) : base(kind, FunctionFlags.Text | FunctionFlags.flag_15, args, 354)
        {
        }

        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            this.EvaluateText(ref A_0, ref A_1.struct98_0);
            A_1.method_45();
        }

        /// <summary>
        /// StoreError takes the number from slot A_1 and, when there are two arguments, the form
        /// option from slot A_1 + 1. Range limits for both are left to EvaluateIndexInRange.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState A_0, int A_1, ResultSink A_2)
        {
            int num = A_0.get_Slots()[A_1].EvaluateIndexInRange(ref A_0, 0, 3999);
            int num2 = 0;
            if (this.ArgumentCount() == 2)
            {
                num2 = RomanFunction.ReadFormOption(ref A_0, A_0.get_Slots()[A_1 + 1]);
            }
            A_0.AppendRoman(ref A_2.struct98_0, num, num2);
            A_2.method_45();
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
        {
            A_0.PushLevel();
            ResultWriter writer = A_0.CurrentNode2();
            this.EvaluateText(ref A_0, ref writer.struct98_0);
            A_0.WriteCellResult(ref A_1, ref writer.struct98_0);
            A_0.PopLevel();
        }

        /// <summary>
        /// The second argument is bound into a temporary level so ReadFormOption can inspect the
        /// writer's state, not just a number. The level is popped before AppendRoman writes into
        /// A_1.
        /// </summary>
        internal override void EvaluateText(ref CalcEngine.EvalState A_0, ref CharBuffer A_1)
        {
            int num = this.arguments[0].ReadIndexRange(ref A_0, 0, 3999);
            int num2 = 0;
            if (this.ArgumentCount() == 2)
            {
                A_0.PushLevel();
                ResultWriter writer = A_0.CurrentNode2();
                this.arguments[1].BindTo(ref A_0, writer);
                num2 = RomanFunction.ReadFormOption(ref A_0, writer);
                A_0.PopLevel();
            }
            A_0.AppendRoman(ref A_1, num, num2);
            return;
        }

        internal override void Accept(CalcEngine A_0)
        {
            base.method_50(A_0, FunctionFlags.Text | FunctionFlags.flag_15, this.arguments);
        }

        /// <summary>
        /// After ApplyValueTo, a writer for which method_6 is false must give an index in 0..4.
        /// When method_6 is true, the option is 4 if method_12 is false and 0 otherwise.
        /// </summary>
        private static int ReadFormOption(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            writer.ApplyValueTo(ref state);
            if (!writer.method_6())
            {
                return writer.EvaluateIndexInRange(ref state, 0, 4);
            }
            if (!writer.method_12())
            {
                return 4;
            }
            return 0;
        }
    }

    /// <summary>
    /// Every entry point computes ScaleByPowerOfTen(First, Second) with both arguments read as
    /// numbers. They differ only in where the result goes: writer, sink, cell slot, return value or
    /// runningTotal. Its id is 27.
    /// </summary>
    internal sealed class PowerFunction2 : BinaryFunction
    {
        internal PowerFunction2(ArgumentTypes.FunctionKind kind, FormulaNode A_1, FormulaNode A_2) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, A_1, A_2)
        {
        }

        internal override int FunctionId()
        {
            return 27;
        }

        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            A_1.SetNumber(A_0.ScaleByPowerOfTen(this.First.ReadDouble(ref A_0), this.Second.ReadDouble(ref A_0)));
        }

        internal override void ApplyPair(ref CalcEngine.EvalState A_0, ResultWriter A_1, ResultWriter A_2, ResultSink A_3)
        {
            A_3.SetNumber(A_0.ScaleByPowerOfTen(A_1.EvaluateDouble(ref A_0), A_2.EvaluateDouble(ref A_0)));
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
        {
            A_1.StoreNumberValue(ref A_0, A_0.ScaleByPowerOfTen(this.First.ReadDouble(ref A_0), this.Second.ReadDouble(ref A_0)));
        }

        internal override double ReadDouble(ref CalcEngine.EvalState A_0)
        {
            return A_0.ScaleByPowerOfTen(this.First.ReadDouble(ref A_0), this.Second.ReadDouble(ref A_0));
        }

        internal override void StoreNumber(ref CalcEngine.EvalState A_0)
        {
            A_0.runningTotal.method_2(A_0.ScaleByPowerOfTen(this.First.ReadDouble(ref A_0), this.Second.ReadDouble(ref A_0)));
        }
    }

    /// <summary>
    /// Two-argument node computing RoundToDecimals(First, Second, roundMode), with the same five
    /// destinations as the node above.
    /// </summary>
    internal sealed class RoundFunction : BinaryFunction
    {
        private global::MathHelper.RoundMode roundMode;

        private short functionCode;

        internal RoundFunction(ArgumentTypes.FunctionKind kind, FormulaNode A_1, FormulaNode A_2, int A_3) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, A_1, A_2)
        {
            short num;
            // Code 212 selects Up and 213 selects Down. Any other code leaves roundMode at its
            // enum default. The code itself is kept and returned as FunctionId.
            this.functionCode = (num = (short)A_3);
            switch (num)
            {
                case 212:
                    this.roundMode = global::MathHelper.RoundMode.Up;
                    break;
                case 213:
                    this.roundMode = global::MathHelper.RoundMode.Down;
                    break;
            }
        }

        internal override int FunctionId()
        {
            return this.functionCode;
        }

        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            A_1.SetNumber(A_0.RoundToDecimals(this.First.ReadDouble(ref A_0), this.Second.ReadDouble(ref A_0), this.roundMode));
        }

        internal override void ApplyPair(ref CalcEngine.EvalState A_0, ResultWriter A_1, ResultWriter A_2, ResultSink A_3)
        {
            A_3.SetNumber(A_0.RoundToDecimals(A_1.EvaluateDouble(ref A_0), A_2.EvaluateDouble(ref A_0), this.roundMode));
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
        {
            A_1.StoreNumberValue(ref A_0, A_0.RoundToDecimals(this.First.ReadDouble(ref A_0), this.Second.ReadDouble(ref A_0), this.roundMode));
        }

        internal override double ReadDouble(ref CalcEngine.EvalState A_0)
        {
            return A_0.RoundToDecimals(this.First.ReadDouble(ref A_0), this.Second.ReadDouble(ref A_0), this.roundMode);
        }

        internal override void StoreNumber(ref CalcEngine.EvalState A_0)
        {
            A_0.runningTotal.method_2(A_0.RoundToDecimals(this.First.ReadDouble(ref A_0), this.Second.ReadDouble(ref A_0), this.roundMode));
        }
    }

    internal sealed class RowFunction2 : VariadicFunction
    {
        /// <summary>
        /// The Number flag is added only when there are no arguments, and Volatile is always set.
        /// Accept rebuilds the same flag set, so it must stay in step with this constructor. The
        /// value 8 is passed to the base constructor.
        /// </summary>
        internal RowFunction2(ArgumentTypes.FunctionKind kind, FormulaNode[] args) : base(kind, FunctionFlags.flag_5 | FunctionFlags.Text | FunctionFlags.flag_15 | (args.Length == 0 ? FunctionFlags.Number : FunctionFlags.None) | FunctionFlags.Volatile, args, 8)
        {
        }

        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            this.Emit(ref A_0, A_1);
        }

        /// <summary>
        /// With an argument, the argument emits into A_1 and FillSeries then runs on it. With no
        /// argument and ReturnsNumber true, a one-column grid of 1-based row numbers is written.
        /// Otherwise a single number is written.
        /// </summary>
        internal override void Emit(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            if (this.ArgumentCount() != 0)
            {
                this.arguments[0].Emit(ref A_0, A_1);
                A_1.FillSeries(ref A_0, true, this.ReturnsNumber());
                return;
            }
            if (this.ReturnsNumber())
            {
                CellRange range;
                // The bounds of the formula at the cursor are used only when method_45 is false
                // and that formula is an ArrayProvider. Otherwise a range built from RowBase() is
                // used. For example, bounds with Top 4 and 3 rows fill 5, 6 and 7.
                ArrayProvider provider = (!A_0.evalCursor.method_45()) ? (A_0.evalCursor.FormulaAtCursor() as ArrayProvider) : null;
                if (provider != null)
                {
                    range = provider.GetBounds();
                }
                else
                {
                    range = new CellRange(A_0.RowBase(), 0);
                }
                int num = range.RowCount();
                Matrix2 matrix = A_1.EnsureNumberGrid(num, 1);
                for (int i = 0; i < num; i++)
                {
                    matrix.method_2(i, 0, range.Top() + i + 1);
                }
                return;
            }
            // Adding 1 turns RowBase() into the value written; for example, a RowBase() of 0 gives
            // 1.
            A_1.SetNumber(A_0.RowBase() + 1);
        }

        /// <summary>
        /// EvaluateInPlace pops the argument first. With no arguments it pushes a level and writes
        /// RowBase() + 1 into the new current node. Otherwise FillSeries runs on the current node.
        /// </summary>
        internal override void EvaluateInPlace(ref CalcEngine.EvalState A_0)
        {
            A_0.PopArgument();
            if (this.ArgumentCount() == 0)
            {
                A_0.PushLevel();
                A_0.CurrentNode2().SetNumber(A_0.RowBase() + 1);
                return;
            }
            A_0.CurrentNode2().FillSeries(ref A_0, true, this.ReturnsNumber());
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
        {
            A_1.StoreNumberValue(ref A_0, this.ReadDouble(ref A_0));
        }

        /// <summary>
        /// The direct RowBase() + 1 answer is used only when there are no arguments and
        /// ReturnsNumber is false. Every other case goes through the base implementation.
        /// </summary>
        internal override double ReadDouble(ref CalcEngine.EvalState A_0)
        {
            if (this.ArgumentCount() != 0 || this.ReturnsNumber())
            {
                return base.ReadDouble(ref A_0);
            }
            return A_0.RowBase() + 1;
        }

        internal override void Accept(CalcEngine A_0)
        {
            base.method_50(A_0, FunctionFlags.flag_5 | FunctionFlags.Text | FunctionFlags.flag_15 | (this.arguments.Length == 0 ? FunctionFlags.Number : FunctionFlags.None) | FunctionFlags.Volatile, this.arguments);
        }
    }

    /// <summary>
    /// Node that binds or emits its operand into a writer and then turns the writer's kind and
    /// extent into a count with CountCells. Its id is 76.
    /// </summary>
    internal sealed class CountFunction2 : UnaryFunction
    {
        internal CountFunction2(ArgumentTypes.FunctionKind kind, FormulaNode node) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, node)
        {
        }

        internal override int FunctionId()
        {
            return 76;
        }

        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            this.operand.BindTo(ref A_0, A_1);
            A_1.SetNumber(CountFunction2.CountCells(ref A_0, A_1));
        }

        internal override void Emit(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            this.operand.Emit(ref A_0, A_1);
            A_1.SetNumber(CountFunction2.CountCells(ref A_0, A_1));
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
        {
            A_1.StoreNumberValue(ref A_0, this.ReadDouble(ref A_0));
        }

        /// <summary>
        /// ReadDouble binds into a temporary writer and returns that writer's method_14 result once
        /// the level is popped.
        /// </summary>
        internal override double ReadDouble(ref CalcEngine.EvalState A_0)
        {
            A_0.PushLevel();
            ResultWriter writer = A_0.CurrentNode2();
            this.BindTo(ref A_0, writer);
            A_0.PopLevel();
            return writer.method_14();
        }

        /// <summary>
        /// The popped argument's result stays on the current node, where it is replaced by the
        /// count.
        /// </summary>
        internal override void EvaluateInPlace(ref CalcEngine.EvalState A_0)
        {
            A_0.PopArgument();
            ResultWriter writer = A_0.CurrentNode2();
            writer.SetNumber(CountFunction2.CountCells(ref A_0, writer));
        }

        internal override void StoreNumber(ref CalcEngine.EvalState A_0)
        {
            A_0.runningTotal.method_2(this.ReadDouble(ref A_0));
        }

        /// <summary>
        /// Name2 and Boolean set a Value error, ErrorValue passes on the writer's own error, and
        /// Array2 sets a Ref error; each of these returns 0. SheetArea and Reference count rows, so
        /// rows 2 to 6 give 5. The array and reference kinds return the first dimension from
        /// GetMaxDimensions, starting from 1 by 1. Any other kind counts as 1.
        /// </summary>
        private static double CountCells(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            switch (writer.GetKind())
            {
                case ArgumentKind.Name2:
                case ArgumentKind.Boolean:
                    state.set_Error(ValueError.Value);
                    return 0.0;
                case ArgumentKind.ErrorValue:
                    state.set_Error(writer.method_0());
                    return 0.0;
                case ArgumentKind.SheetArea:
                case ArgumentKind.Reference:
                    return writer.EndRow - writer.FirstRow + 1;
                case ArgumentKind.Array2:
                    state.set_Error(ValueError.Ref);
                    return 0.0;
                case ArgumentKind.ArrayArea:
                case ArgumentKind.CellRef:
                case ArgumentKind.CellRangeRef:
                case ArgumentKind.NameRef:
                case ArgumentKind.NameRangeRef:
                    {
                        int num = 1;
                        int num2 = 1;
                        writer.GetMaxDimensions(ref num, ref num2);
                        return num;
                    }
            }
            return 1.0;
        }
    }

    /// <summary>
    /// Every entry point passes the operand's numeric value through A_0.Sign. Its id is 26.
    /// </summary>
    internal sealed class AbsoluteValueFunction : UnaryFunction
    {
        internal AbsoluteValueFunction(ArgumentTypes.FunctionKind kind, FormulaNode node) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, node)
        {
        }

        internal override int FunctionId()
        {
            return 26;
        }

        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            A_1.SetNumber(A_0.Sign(this.operand.ReadDouble(ref A_0)));
        }

        internal override void EvaluateWith(ref CalcEngine.EvalState A_0, ResultWriter A_1, ResultSink A_2)
        {
            A_2.SetNumber(A_0.Sign(A_1.EvaluateDouble(ref A_0)));
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
        {
            A_1.StoreNumberValue(ref A_0, A_0.Sign(this.operand.ReadDouble(ref A_0)));
        }

        internal override double ReadDouble(ref CalcEngine.EvalState A_0)
        {
            return A_0.Sign(this.operand.ReadDouble(ref A_0));
        }

        internal override void StoreNumber(ref CalcEngine.EvalState A_0)
        {
            A_0.runningTotal.method_2(A_0.Sign(this.operand.ReadDouble(ref A_0)));
        }
    }

    /// <summary>
    /// Every entry point passes the operand's numeric value through A_0.SafeSin. Its id is 15.
    /// </summary>
    internal sealed class TrigonometricFunction : UnaryFunction
    {
        internal TrigonometricFunction(ArgumentTypes.FunctionKind kind, FormulaNode node) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, node)
        {
        }

        internal override int FunctionId()
        {
            return 15;
        }

        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            A_1.SetNumber(A_0.SafeSin(this.operand.ReadDouble(ref A_0)));
        }

        internal override void EvaluateWith(ref CalcEngine.EvalState A_0, ResultWriter A_1, ResultSink A_2)
        {
            A_2.SetNumber(A_0.SafeSin(A_1.EvaluateDouble(ref A_0)));
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
        {
            A_1.StoreNumberValue(ref A_0, A_0.SafeSin(this.operand.ReadDouble(ref A_0)));
        }

        internal override double ReadDouble(ref CalcEngine.EvalState A_0)
        {
            return A_0.SafeSin(this.operand.ReadDouble(ref A_0));
        }

        internal override void StoreNumber(ref CalcEngine.EvalState A_0)
        {
            A_0.runningTotal.method_2(A_0.SafeSin(this.operand.ReadDouble(ref A_0)));
        }
    }

    /// <summary>
    /// Every entry point passes the operand's numeric value through A_0.SafeSinh. Its id is 229.
    /// </summary>
    internal sealed class UnaryMathFunction3 : UnaryFunction
    {
        internal UnaryMathFunction3(ArgumentTypes.FunctionKind kind, FormulaNode node) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, node)
        {
        }

        internal override int FunctionId()
        {
            return 229;
        }

        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            A_1.SetNumber(A_0.SafeSinh(this.operand.ReadDouble(ref A_0)));
        }

        internal override void EvaluateWith(ref CalcEngine.EvalState A_0, ResultWriter A_1, ResultSink A_2)
        {
            A_2.SetNumber(A_0.SafeSinh(A_1.EvaluateDouble(ref A_0)));
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
        {
            A_1.StoreNumberValue(ref A_0, A_0.SafeSinh(this.operand.ReadDouble(ref A_0)));
        }

        internal override double ReadDouble(ref CalcEngine.EvalState A_0)
        {
            return A_0.SafeSinh(this.operand.ReadDouble(ref A_0));
        }

        internal override void StoreNumber(ref CalcEngine.EvalState A_0)
        {
            A_0.runningTotal.method_2(A_0.SafeSinh(this.operand.ReadDouble(ref A_0)));
        }
    }

    /// <summary>
    /// Three-argument numeric node built on ComputeRatio. Its StoreError reads the three operands
    /// from consecutive slots starting at A_1. Its id is 142.
    /// </summary>
    internal sealed class RatioFunction : BaseNode
    {
        internal RatioFunction(ArgumentTypes.FunctionKind kind, FormulaNode A_1, FormulaNode A_2, FormulaNode A_3) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, A_1, A_2, A_3)
        {
        }

        internal override int FunctionId()
        {
            return 142;
        }

        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            A_1.SetNumber(RatioFunction.ComputeRatio(ref A_0, this.firstArgument.ReadDouble(ref A_0), this.secondArgument.ReadDouble(ref A_0), this.thirdArgument.ReadDouble(ref A_0)));
        }

        internal override void StoreError(ref CalcEngine.EvalState A_0, int A_1, ResultSink A_2)
        {
            A_2.SetNumber(RatioFunction.ComputeRatio(ref A_0, A_0.get_Slots()[A_1].EvaluateDouble(ref A_0), A_0.get_Slots()[A_1 + 1].EvaluateDouble(ref A_0), A_0.get_Slots()[A_1 + 2].EvaluateDouble(ref A_0)));
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
        {
            A_1.StoreNumberValue(ref A_0, RatioFunction.ComputeRatio(ref A_0, this.firstArgument.ReadDouble(ref A_0), this.secondArgument.ReadDouble(ref A_0), this.thirdArgument.ReadDouble(ref A_0)));
        }

        internal override double ReadDouble(ref CalcEngine.EvalState A_0)
        {
            return RatioFunction.ComputeRatio(ref A_0, this.firstArgument.ReadDouble(ref A_0), this.secondArgument.ReadDouble(ref A_0), this.thirdArgument.ReadDouble(ref A_0));
        }

        internal override void StoreNumber(ref CalcEngine.EvalState A_0)
        {
            A_0.runningTotal.method_2(RatioFunction.ComputeRatio(ref A_0, this.firstArgument.ReadDouble(ref A_0), this.secondArgument.ReadDouble(ref A_0), this.thirdArgument.ReadDouble(ref A_0)));
        }

        /// <summary>
        /// ComputeRatio returns (A_1 - A_2) / A_3. The test against double.MaxValue fails for both
        /// infinity and NaN. In that case it sets Div0 when A_3 is zero, as with (5 - 3) / 0 or (5
        /// - 5) / 0, and Num otherwise, as with an overflow like (1E308 - (-1E308)) / 0.5. Results
        /// smaller in magnitude than the smallest normal double come back as 0.
        /// </summary>
        private static double ComputeRatio(ref CalcEngine.EvalState state, double A_1, double A_2, double A_3)
        {
            double num = (A_1 - A_2) / A_3;
            double num2 = Math.Abs(num);
            if (!(num2 <= double.MaxValue))
            {
                state.set_Error((A_3 == 0.0) ? ValueError.Div0 : ValueError.Num);
                return 0.0;
            }
            if (num2 < 2.2250738585072014E-308)
            {
                return 0.0;
            }
            return num;
        }
    }

    /// <summary>
    /// Node whose first argument's numbers are collected into the shared state.Iteration
    /// accumulator through the Put overrides. ComputePercentile then picks a statistic from that
    /// collected segment, chosen by argumentCount.
    /// </summary>
    internal sealed class RankedStatisticFunction : ArrayFunction
    {
        internal RankedStatisticFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] args, int A_2) : base(kind, args, A_2)
        {
        }

        internal override void PutValues(ref CalcEngine.EvalState state, Worksheet2.ResultSlot[] A_1, int A_2, int A_3)
        {
            state.Iteration.AddValues(A_1, A_2, A_3);
        }

        internal override void PutNumbers(ref CalcEngine.EvalState state, double[] A_1, int A_2, int A_3)
        {
            state.Iteration.AddNumbers(A_1, A_2, A_3);
        }

        internal override void PutNumber(ref CalcEngine.EvalState state, double A_1)
        {
            state.Iteration.AddNumber(A_1);
        }

        internal override void Begin(ref CalcEngine.EvalState state)
        {
            state.Iteration.AddZero();
        }

        /// <summary>
        /// The first argument is bound into A_1 and the second into a temporary level. A_1 is then
        /// both source and sink, and the level is popped only after ComputePercentile has read the
        /// second writer.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            this.arguments[0].BindTo(ref A_0, A_1);
            A_0.PushLevel();
            ResultWriter writer = A_0.CurrentNode2();
            this.arguments[1].BindTo(ref A_0, writer);
            this.ComputePercentile(ref A_0, A_1, writer, A_1);
            A_0.PopLevel();
        }

        internal override void ApplyPair(ref CalcEngine.EvalState A_0, ResultWriter A_1, ResultWriter A_2, ResultSink A_3)
        {
            this.ComputePercentile(ref A_0, A_1, A_2, A_3);
        }

        internal override void Emit(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            this.EvaluatePair(ref A_0, A_1, this.arguments[0], this.arguments[1]);
        }

        /// <summary>
        /// Nothing is computed unless PrepareArguments succeeds. The second operand is taken from
        /// the slot right after the current SlotIndex.
        /// </summary>
        internal override void EvaluateInPlace(ref CalcEngine.EvalState A_0)
        {
            if (this.PrepareArguments(ref A_0, true))
            {
                ResultWriter writer = A_0.CurrentNode2();
                this.ComputePercentile(ref A_0, writer, A_0.get_Slots()[A_0.get_SlotIndex() + 1], writer);
            }
        }

        /// <summary>
        /// Only argument index 1 is reported as accepted.
        /// </summary>
        internal override bool AcceptsArgumentIndex(int A_0)
        {
            return A_0 == 1;
        }

        /// <summary>
        /// The accumulator is shared, so its Owner, Mode and current ValueCount (num) are saved. It
        /// is switched to Numbers mode with this node as owner, and A_1 is evaluated into it. The
        /// new entries are array[num] to array[num + num2 - 1]. Afterwards the accumulator is
        /// truncated back to num and Owner and Mode are restored, so an enclosing accumulation sees
        /// its own entries unchanged. The early error return skips all of this, including End.
        /// </summary>
        private void ComputePercentile(ref CalcEngine.EvalState state, ResultWriter A_1, ResultWriter A_2, ResultSink sink)
        {
            if (state.HasError())
            {
                sink.method_1(state.get_Error());
                return;
            }
            FormulaNode savedNode = state.Iteration.Owner;
            IterationState.AccumulatorMode savedMode = state.Iteration.Mode;
            int num = state.Iteration.ValueCount();
            state.Iteration.Mode = IterationState.AccumulatorMode.Numbers;
            state.Iteration.Owner = this;
            A_1.EvaluateToState(ref state);
            int num2 = state.Iteration.ValueCount() - num;
            double num3 = A_2.EvaluateDouble(ref state);
            // An empty segment, or any error after evaluation, gives a Num error instead.
            if (num2 != 0 && state.IsErrorFree())
            {
                double[] array = state.Iteration.GetValues();
                switch (this.argumentCount)
                {
                    // Code 331 drops (int)(num3 * num2) / 2 entries from each end and averages the
                    // rest, with num3 required to be in [0, 1). For example, 0.2 with 10 entries
                    // drops 1 at each end and averages the 8 entries at positions 1 to 8.
                    case 331:
                        if (num3 >= 0.0 && num3 < 1.0)
                        {
                            int num5 = (int)(num3 * num2) / 2;
                            num2 -= num5;
                            double num8 = 0.0;
                            for (int i = num5; i < num2; i++)
                            {
                                num8 += array[num + i];
                            }
                            sink.method_52(num8 / (num2 - num5));
                        }
                        else
                        {
                            state.set_Error(ValueError.Num);
                        }
                        break;
                    // Code 326 returns the entry num9 places from the start of the segment, where
                    // num9 is num3 rounded. The lower bound is checked on num9 and the upper bound
                    // on num3 itself.
                    case 326:
                        {
                            int num9 = state.RoundToInt(num3);
                            if (num9 >= 1 && num3 <= num2)
                            {
                                sink.SetNumber(array[num + num9 - 1]);
                            }
                            else
                            {
                                state.set_Error(ValueError.Num);
                            }
                            break;
                        }
                    // Code 325 counts from the end of the segment instead, so num10 = 1 returns
                    // the last entry, array[num + num2 - 1].
                    case 325:
                        {
                            int num10 = state.RoundToInt(num3);
                            if (num10 >= 1 && num3 <= num2)
                            {
                                sink.SetNumber(array[num + (num2 - num10)]);
                            }
                            else
                            {
                                state.set_Error(ValueError.Num);
                            }
                            break;
                        }
                    // Other codes treat num3 as a fraction in [0, 1] of the position range 0..num2
                    // - 1. Code 327 first turns an integer into quarters, so 2 becomes 0.5.
                    default:
                        if (this.argumentCount == 327)
                        {
                            num3 = state.ToIntChecked(num3) * 0.25;
                        }
                        // For example, with 5 entries, 0.3 maps to position 1.2, which blends
                        // entries 1 and 2 at weight 0.2, while 0.5 maps to exactly 2.0. A
                        // fractional part no larger than num3 times the machine epsilon is treated
                        // as an exact hit and read directly.
                        if (num3 >= 0.0 && num3 <= 1.0)
                        {
                            num3 *= num2 - 1;
                            double num5 = Math.Floor(num3);
                            int num6 = (int)num5;
                            double num7 = num3 - num5;
                            if (num7 <= num3 * 2.2204460492503131E-16)
                            {
                                sink.SetNumber(array[num + num6]);
                            }
                            else
                            {
                                sink.method_54(ref state, array[num + num6] + (array[num + num6 + 1] - array[num + num6]) * num7);
                            }
                        }
                        else
                        {
                            state.set_Error(ValueError.Num);
                        }
                        break;
                }
            }
            else
            {
                state.set_Error(ValueError.Num);
            }
            state.Iteration.Truncate(num);
            state.Iteration.Mode = savedMode;
            state.Iteration.Owner = savedNode;
            state.Iteration.End();
        }
    }

    /// <summary>
    /// Node returning Math.Sqrt of its operand. Its id is 20. Unlike the sibling nodes, every
    /// result goes through method_54, StoreCheckedNumber or ValidateNumber rather than SetNumber or
    /// StoreNumberValue. Math.Sqrt returns NaN for a negative input, and that NaN reaches those
    /// calls.
    /// </summary>
    internal sealed class SquareRootFunction : UnaryFunction
    {
        internal SquareRootFunction(ArgumentTypes.FunctionKind kind, FormulaNode node) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, node)
        {
        }

        internal override int FunctionId()
        {
            return 20;
        }

        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            A_1.method_54(ref A_0, Math.Sqrt(this.operand.ReadDouble(ref A_0)));
        }

        internal override void EvaluateWith(ref CalcEngine.EvalState A_0, ResultWriter A_1, ResultSink A_2)
        {
            A_2.method_54(ref A_0, Math.Sqrt(A_1.EvaluateDouble(ref A_0)));
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
        {
            A_1.StoreCheckedNumber(ref A_0, Math.Sqrt(this.operand.ReadDouble(ref A_0)));
        }

        internal override double ReadDouble(ref CalcEngine.EvalState A_0)
        {
            return A_0.ValidateNumber(Math.Sqrt(this.operand.ReadDouble(ref A_0)));
        }

        internal override void StoreNumber(ref CalcEngine.EvalState A_0)
        {
            A_0.runningTotal.method_2(A_0.ValidateNumber(Math.Sqrt(this.operand.ReadDouble(ref A_0))));
        }
    }
}
