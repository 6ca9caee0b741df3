using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
    internal sealed partial class QuadArgumentFunction : FourArgFunctionBase
    {
        /// <summary>
        /// Arguments are read in order: x, shape, scale, and then the fourth as a boolean that
        /// picks the cumulative result over the density.
        /// </summary>
        internal override double ReadDouble(ref CalcEngine.EvalState A_0)
        {
            return ComputeWeibull(ref A_0, FirstArgument.ReadDouble(ref A_0), SecondArgument.ReadDouble(ref A_0), ThirdArgument.ReadDouble(ref A_0), FourthArgument.ReadBool(ref A_0));
        }

        internal override void StoreNumber(ref CalcEngine.EvalState A_0)
        {
            // Adds the same value ReadDouble returns. When ComputeWeibull sets an error, the 0 it
            // returns is still added.
            A_0.Accumulator.Add(ComputeWeibull(ref A_0, FirstArgument.ReadDouble(ref A_0), SecondArgument.ReadDouble(ref A_0), ThirdArgument.ReadDouble(ref A_0), FourthArgument.ReadBool(ref A_0)));
        }

        internal static double ComputeWeibull(ref CalcEngine.EvalState state, double A_1, double A_2, double A_3, bool A_4)
        {
            // Shape A_2 and scale A_3 must be positive and x A_1 non-negative, or the Num error
            // below is set. For example, shape 0 or x -1 fails.
            if (A_2 > 0d && A_3 > 0d && A_1 >= 0d)
            {
                // When x is exactly 0, num stays 0 for both the cumulative and the density result.
                double num = 0d;
                if (A_1 > 0d)
                {
                    if (A_4)
                    {
                        // Cumulative form 1 - exp(-(x/scale)^shape).
                        num = 1d - Math.Exp(-global::MathHelper.Power(A_1 / A_3, A_2));
                        // For a tiny exponent t, subtracting from 1 loses most digits. So the
                        // result is replaced by density·x/shape, which simplifies to t·exp(-t) and
                        // needs no subtraction. Example: x 1, shape 2, scale 100000 gives t =
                        // 1E-10, and the replacement yields about 1E-10.
                        if (num < 1E-08)
                        {
                            num = WeibullDensity(A_1, A_2, A_3) * A_1 / A_2;
                        }
                    }
                    else
                    {
                        num = WeibullDensity(A_1, A_2, A_3);
                    }
                }
                // Infinity fails the MaxValue test, and so does NaN because it compares false;
                // both fall through to the Num error. Magnitudes below the smallest normal double,
                // 2.2250738585072014E-308, are flushed to 0.
                double num2 = Math.Abs(num);
                if (num2 <= double.MaxValue)
                {
                    if (num2 >= 2.2250738585072014E-308)
                    {
                        return num;
                    }
                    return 0d;
                }
            }
            state.set_Error(SpreadsheetGear.ValueError.Num);
            return 0d;
        }

        private static double WeibullDensity(double A_0, double A_1, double A_2)
        {
            // Density (shape/scale^shape)·x^(shape-1)·exp(-(x/scale)^shape), with the parameters
            // in the order x, shape, scale. Example: x 1, shape 1, scale 2 gives 0.5·1·exp(-0.5) ≈
            // 0.303.
            return A_1 / global::MathHelper.Power(A_2, A_1) * global::MathHelper.Power(A_0, A_1 - 1d) * Math.Exp(-global::MathHelper.Power(A_0 / A_2, A_1));
        }
    }

    internal sealed class TStatisticFunction : ArrayFunction
    {
        internal TStatisticFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] args) : base(kind, args, 324)
        {
        }

        /// <summary>
        /// Receives a run of A_3 values starting at A_1[A_2]. In pass 0 they go into Count and
        /// Total. In pass 1, Total already holds the mean, and each squared deviation from it is
        /// added to SecondarySum.
        /// </summary>
        internal override void PutNumbers(ref CalcEngine.EvalState state, double[] A_1, int A_2, int A_3)
        {
            // num is the running sum in pass 0 and the mean in pass 1, because ComputeTStatistic
            // divides Total by the count between the passes.
            double num = state.Iteration.Total;
            if (state.Iteration.Pass == 0)
            {
                state.Iteration.Count += A_3;
                for (int num2 = 0; num2 < A_3; num2++)
                {
                    num += A_1[A_2 + num2];
                }
                state.Iteration.Total = num;
                return;
            }
            double num3 = state.Iteration.SecondarySum;
            int num5;
            for (int num4 = 0; num4 < A_3; num4 = num5)
            {
                // Deviation from the mean. Example: mean 2 and value 3 add 1.
                double num6 = A_1[A_2 + num4] - num;
                num3 += num6 * num6;
                num5 = num4 + 1;
            }
            state.Iteration.SecondarySum = num3;
        }

        /// <summary>
        /// Single-value form of PutNumbers, with the same split between the two passes.
        /// </summary>
        internal override void PutNumber(ref CalcEngine.EvalState state, double A_1)
        {
            if (state.Iteration.Pass == 0)
            {
                state.Iteration.Count++;
                state.Iteration.Total += A_1;
                return;
            }
            double num = A_1 - state.Iteration.Total;
            state.Iteration.SecondarySum += num * num;
        }

        /// <summary>
        /// Counts one item that contributes 0. In pass 0 it adds nothing to Total. In pass 1 its
        /// squared deviation (0 - mean)² equals Total², since Total then holds the mean; for
        /// example, mean 4 adds 16.
        /// </summary>
        internal override void Begin(ref CalcEngine.EvalState state)
        {
            if (state.Iteration.Pass == 0)
            {
                state.Iteration.Count++;
                return;
            }
            state.Iteration.SecondarySum += state.Iteration.Total * state.Iteration.Total;
        }

        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            // The first argument is bound into A_1. The second and optional third each get their
            // own pushed level so their results do not overwrite it.
            arguments[0].BindTo(ref A_0, A_1);
            A_0.PushLevel();
            ResultWriter @class = A_0.CurrentNode2();
            arguments[1].BindTo(ref A_0, @class);
            ResultWriter class2 = null;
            if (ArgumentCount() == 3)
            {
                A_0.PushLevel();
                class2 = A_0.CurrentNode2();
                arguments[2].BindTo(ref A_0, class2);
            }
            // A_1 serves both as the first argument's data and as the sink for the result.
            // PopLevels then drops the one or two levels pushed above.
            ComputeTStatistic(ref A_0, A_1, @class, class2, A_1);
            A_0.PopLevels(ArgumentCount() - 1);
        }

        internal override void StoreError(ref CalcEngine.EvalState A_0, int A_1, ResultSink A_2)
        {
            // Same computation when the arguments already sit in consecutive slots starting at
            // A_1. The third slot is used only when there are three arguments.
            ComputeTStatistic(ref A_0, A_0.get_Slots()[A_1], A_0.get_Slots()[A_1 + 1], (ArgumentCount() == 3) ? A_0.get_Slots()[A_1 + 2] : null, A_2);
        }

        internal override bool AcceptsArgumentIndex(int A_0)
        {
            return A_0 != 0;
        }

        /// <summary>
        /// Passes sqrt(n)·(x - mean)/sigma to StandardNormalCdf. x comes from the second argument,
        /// n and the mean from the first. sigma comes from the third argument, or else is
        /// sqrt(SecondarySum/(n-1)). Example: values 1, 2, 3 and x 3 give n 3, mean 2, squared
        /// deviations 1+0+1 = 2, sigma 1, and an input of sqrt(3) ≈ 1.732.
        /// </summary>
        private void ComputeTStatistic(ref CalcEngine.EvalState state, ResultWriter A_1, ResultWriter A_2, ResultWriter A_3, ResultSink sink)
        {
            // All six iteration fields are saved because the passes below overwrite them. They are
            // restored at the end on every path, errors included, so an enclosing iteration
            // continues unchanged.
            FormulaNode class_ = state.Iteration.Owner;
            IterationState.AccumulatorMode enum_ = state.Iteration.Mode;
            double num = state.Iteration.Total;
            double num2 = state.Iteration.SecondarySum;
            int int_ = state.Iteration.Count;
            int savedPass = state.Iteration.Pass;
            // For the duration of the passes, Mode is set to numbers and Owner to this node.
            state.Iteration.Mode = IterationState.AccumulatorMode.Numbers;
            state.Iteration.Owner = this;
            // Total, SecondarySum, Count and Pass start from zero so values left from the caller's
            // iteration do not mix into this one.
            double num3 = (state.Iteration.SecondarySum = 0d);
            state.Iteration.Total = num3;
            state.Iteration.Count = 0;
            state.Iteration.Pass = 0;
            // Pass 0 over the first argument. Afterwards Count holds the number of items gathered.
            A_1.PushToState(ref state);
            int count = state.Iteration.Count;
            // A sample spread needs at least two items. With 0 items the else branch sets NA, and
            // with 1 item it sets Div0.
            if (count >= 2)
            {
                // Total now becomes the mean, which pass 1 subtracts from each value.
                state.Iteration.Total /= count;
                double num4 = A_2.EvaluateDouble(ref state);
                // The second pass runs only when no third argument supplies sigma.
                if (A_3 == null)
                {
                    state.Iteration.Pass = 1;
                    A_1.PushToState(ref state);
                    // A sum of squares that is zero or subnormal (all values equal, as in 5, 5, 5)
                    // or that has overflowed sets Div0 instead of being divided.
                    if (state.Iteration.SecondarySum >= 2.2250738585072014E-308 && state.Iteration.SecondarySum <= double.MaxValue)
                    {
                        double num5 = FormulaNodes.StandardNormalCdf(Math.Sqrt(count) * (num4 - state.Iteration.Total) / Math.Sqrt(state.Iteration.SecondarySum / (count - 1)));
                        sink.method_54(ref state, num5);
                    }
                    else
                    {
                        state.set_Error(ValueError.Div0);
                    }
                }
                else
                {
                    // Here sigma is the third argument's value, taken as it is.
                    double num5 = FormulaNodes.StandardNormalCdf(Math.Sqrt(count) * (num4 - state.Iteration.Total) / A_3.EvaluateDouble(ref state));
                    sink.method_54(ref state, num5);
                }
            }
            else
            {
                state.set_Error((count == 0) ? ValueError.NA : ValueError.Div0);
            }
            state.Iteration.Total = num;
            state.Iteration.SecondarySum = num2;
            state.Iteration.Count = int_;
            state.Iteration.Pass = savedPass;
            state.Iteration.Mode = enum_;
            state.Iteration.Owner = class_;
        }
    }

    internal class NumberConstant : FormulaNode
    {
        /// <summary>
        /// value is used by the numeric reads. code is the same integer cut to 16 bits, and it
        /// drives equality, hashing, index reads, formula text and bytecode.
        /// </summary>
        private double value;

        private readonly ushort code;

        internal override bool MatchesNode(FormulaNode node)
        {
            // The cast throws InvalidCastException if node is not a NumberConstant. Equality then
            // depends on code alone.
            NumberConstant @class = (NumberConstant)node;
            return code == @class.code;
        }

        public override int GetHashCode()
        {
            // Hashes only the node type and code, which keeps it consistent with MatchesNode.
            return Hashing.Mix2((int)GetNodeType(), code);
        }

        internal NumberConstant(int A_0)
            : base(ArgumentTypes.FunctionKind.Integer, FunctionFlags.Constant | FunctionFlags.Number, 0)
        {
            value = A_0;
            code = (ushort)A_0;
        }

        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            A_1.SetNumber(value);
        }

        internal override void Emit(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            A_1.SetNumber(value);
        }

        internal override int ReadCount(ref CalcEngine.EvalState A_0)
        {
            // code is unsigned, so this branch is taken only for 0: the sign of zero is 0 and that
            // of anything else is 1.
            if (code <= 0)
            {
                return 0;
            }
            return 1;
        }

        internal override int ReadNumberCount(ref CalcEngine.EvalState A_0, ref double A_1)
        {
            // Three-way compare of this value against A_1: negative when this is smaller, as
            // ZeroConstant's override spells out.
            return global::MathHelper.Compare(ref value, ref A_1);
        }

        internal override int ReadNodeInto(ref CalcEngine.EvalState state, FormulaNode node)
        {
            // node.ReadNumberCount compares node against this value, and the negation flips the
            // result so it compares this against node. Example: this 2 and node 5 give -(1) = -1.
            return -node.ReadNumberCount(ref state, ref value);
        }

        internal override int ReadCell(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            // Same flip, applied to a value already written to writer.
            return -writer.CompareDouble(ref state, ref value);
        }

        internal override int ReadLength(ref CalcEngine.EvalState A_0)
        {
            // Same 0-or-1 result as ReadCount.
            if (code <= 0)
            {
                return 0;
            }
            return 1;
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
        {
            A_1.SetNumberValue(ref A_0, value);
        }

        internal override void WriteBack(ref CalcEngine.EvalState A_0)
        {
            A_0.WriteNumber(value);
        }

        internal override int ReadIndex(ref CalcEngine.EvalState A_0)
        {
            return code;
        }

        internal override int ReadIndexRange(ref CalcEngine.EvalState A_0, int A_1, int A_2)
        {
            // Returns code when it lies in the inclusive range A_1..A_2. Otherwise it sets a Value
            // error and falls back to the lower bound. Example: code 5 with range 1..3 returns 1
            // along with the error.
            if (code >= A_1 && code <= A_2)
            {
                return code;
            }
            A_0.set_Error(ValueError.Value);
            return A_1;
        }

        internal override int ReadIndexRange4(ref CalcEngine.EvalState A_0, int A_1, int A_2, int A_3)
        {
            // Like ReadIndexRange, except that the fallback on error is A_3 rather than the lower
            // bound.
            if (code >= A_1 && code <= A_2)
            {
                return code;
            }
            A_0.set_Error(ValueError.Value);
            return A_3;
        }

        internal override double ReadDouble(ref CalcEngine.EvalState A_0)
        {
            return value;
        }

        internal override void EvaluateInPlace(ref CalcEngine.EvalState A_0)
        {
            // Replaces the popped argument with a fresh level that holds this number.
            A_0.PopArgument();
            A_0.PushLevel();
            A_0.CurrentNode2().SetNumber(value);
        }

        internal override void StoreNumber(ref CalcEngine.EvalState A_0)
        {
            A_0.Accumulator.Add(value);
        }

        internal override FormulaNode CloneWith(NodeVisitor A_0)
        {
            // Constants are shared unless the visitor asks for copies. A copy is rebuilt from
            // code, not from value.
            if (!A_0.AlwaysCopy())
            {
                return this;
            }
            return A_0.Intern(A_0.method_0().GetInt(code));
        }

        internal override void WriteFormulaText(ref CalcEngine.EvalState A_0, FormulaNode A_1, ref CharBuffer A_2)
        {
            FormulaNode.WritePrefix(A_1, ref A_2);
            // The text is the integer code, with the parent's leading and trailing white space
            // around it.
            A_2.AppendInt(code);
            FormulaNode.WriteSuffix(A_1, ref A_2);
        }

        internal override void WriteBytecode(ref CalcEngine.EvalState state)
        {
            state.Serializer.WriteKind(GetNodeType());
            // A two-byte operand, which matches code's ushort type.
            state.Serializer.WriteUInt16(code);
        }

        internal override void Accept(CalcEngine A_0)
        {
            method_44(A_0, FunctionFlags.Constant | FunctionFlags.Number);
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal int Code()
        {
            return code;
        }

        /// <summary>
        /// Zero variant. It writes a numeric 0 for coordinates and write-back, and its sign is 0.
        /// </summary>
        internal sealed class ZeroConstant : NumberConstant
        {
            internal ZeroConstant()
                : base(0)
            {
            }

            internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
            {
                A_1.method_56();
            }

            internal override void Emit(ref CalcEngine.EvalState A_0, ResultWriter A_1)
            {
                A_1.method_56();
            }

            internal override int ReadCount(ref CalcEngine.EvalState A_0)
            {
                return 0;
            }

            internal override int ReadNumberCount(ref CalcEngine.EvalState A_0, ref double A_1)
            {
                // Returns the sign of 0 against A_1 without a helper call. A NaN in A_1 fails both
                // tests and gives 0.
                if (0d < A_1)
                {
                    return -1;
                }
                if (0d > A_1)
                {
                    return 1;
                }
                return 0;
            }

            internal override int ReadLength(ref CalcEngine.EvalState A_0)
            {
                return 0;
            }

            internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
            {
                A_1.SetNumberValue(ref A_0, 0d);
            }

            internal override void WriteBack(ref CalcEngine.EvalState A_0)
            {
                A_0.WriteNumber(0d);
            }

            internal override int ReadIndex(ref CalcEngine.EvalState A_0)
            {
                return 0;
            }

            internal override int ReadIndexRange(ref CalcEngine.EvalState A_0, int A_1, int A_2)
            {
                // Range check for the fixed index 0. On failure it sets a Value error and returns
                // the lower bound, as the base class does.
                if (0 >= A_1 && 0 <= A_2)
                {
                    return 0;
                }
                A_0.set_Error(ValueError.Value);
                return A_1;
            }

            internal override int ReadIndexRange4(ref CalcEngine.EvalState A_0, int A_1, int A_2, int A_3)
            {
                if (0 >= A_1 && 0 <= A_2)
                {
                    return 0;
                }
                A_0.set_Error(ValueError.Value);
                return A_3;
            }

            internal override double ReadDouble(ref CalcEngine.EvalState A_0)
            {
                return 0d;
            }

            internal override void StoreNumber(ref CalcEngine.EvalState A_0)
            {
                A_0.Accumulator.AddZero();
            }
        }
    }

    internal abstract class BinaryNode : BinaryFunction
    {
        /// <summary>
        /// The operator kind, kept apart from the node's own kind. It selects FunctionId and is
        /// written after the operands in Compile.
        /// </summary>
        private ArgumentTypes.FunctionKind operatorKind;

        protected abstract string OperatorText(ref CalcEngine.EvalState state);

        [System.Runtime.CompilerServices.SpecialName]
        internal override int FunctionId()
        {
            // Only Range and Intersect have their own ids; every other operator kind gets the
            // default.
            switch (operatorKind)
            {
                case ArgumentTypes.FunctionKind.Range:
                    return 381;
                case ArgumentTypes.FunctionKind.Intersect:
                    return 380;
                default:
                    return 382;
            }
        }

        internal BinaryNode(ArgumentTypes.FunctionKind A_0, ArgumentTypes.FunctionKind A_1, FunctionFlags A_2, FormulaNode A_3, FormulaNode A_4)
            : base(FormulaNode.CombineKind(ArgumentTypes.FunctionKind.MemoryFunction, FormulaNode.KindVariant(A_0)), A_2, A_3, A_4)
        {
            // The node's own kind is built from MemoryFunction and KindVariant(A_0) in the base
            // call, while A_1 is kept as the operator kind.
            operatorKind = A_1;
        }

        internal override void WriteFormulaText(ref CalcEngine.EvalState A_0, FormulaNode A_1, ref CharBuffer A_2)
        {
            // Operands are written with a null parent, so this node's parent spacing is placed
            // only around the operator text. For an intersection the output is the first operand,
            // the prefix, a space, the suffix, then the second operand.
            First.WriteFormulaText(ref A_0, null, ref A_2);
            FormulaNode.WritePrefix(A_1, ref A_2);
            A_2.Append(OperatorText(ref A_0));
            FormulaNode.WriteSuffix(A_1, ref A_2);
            Second.WriteFormulaText(ref A_0, null, ref A_2);
        }

        internal override void Compile(ref CalcEngine.EvalState state, CodeSink A_1)
        {
            // The bytecode is postfix: both operands, an optional attribute, then the operator
            // kind.
            bool flag = state.Options.IsCompact();
            int num = 0;
            // Outside compact mode, a header kind and a two-byte length placeholder come first.
            // num records where the placeholder sits so it can be patched once the body size is
            // known.
            if (!flag)
            {
                state.Serializer.WriteKind(FormulaNode.CombineKind(ArgumentTypes.FunctionKind.MemoryFunction, FormulaNode.KindVariant(GetNodeType())));
                num = state.Serializer.GetPosition();
                state.Serializer.WriteZeros(2);
            }
            First.WriteBytecode(ref state);
            Second.WriteBytecode(ref state);
            if (A_1 != null)
            {
                A_1.WriteAttribute(ref state);
            }
            state.Serializer.WriteKind(operatorKind);
            if (!flag)
            {
                // The length counts only the bytes after the placeholder. Example: placeholder at
                // 10 and end at 30 give 30 - 10 - 2 = 18.
                int num2 = state.Serializer.GetPosition() - num - 2;
                state.Serializer.WriteUInt16At(num2, num);
            }
        }
    }

    internal sealed class IntersectionOperator : BinaryNode
    {
        internal IntersectionOperator(ArgumentTypes.FunctionKind kind, FormulaNode A_1, FormulaNode A_2)
            : base(kind, ArgumentTypes.FunctionKind.Intersect, FunctionFlags.flag_12 | FunctionFlags.flag_4 | FunctionFlags.flag_15, A_1, A_2)
        {
        }

        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            // The second operand gets its own level so its area does not overwrite the first. The
            // intersection is then written back into A_1, and the level is popped.
            First.BindTo(ref A_0, A_1);
            A_0.PushLevel();
            ResultWriter @class = A_0.CurrentNode2();
            Second.BindTo(ref A_0, @class);
            A_1.IntersectAreas(ref A_0, A_1, @class);
            A_0.PopLevel();
        }

        internal override void Emit(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            First.Emit(ref A_0, A_1);
            A_0.PushLevel();
            ResultWriter @class = A_0.CurrentNode2();
            Second.Emit(ref A_0, @class);
            A_1.IntersectAreas(ref A_0, A_1, @class);
            A_0.PopLevel();
        }

        internal override void EvaluateInPlace(ref CalcEngine.EvalState A_0)
        {
            // After the argument and one level are popped, the current writer is intersected with
            // the slot one past the current index.
            A_0.PopArgument();
            A_0.PopLevel();
            ResultWriter @class = A_0.CurrentNode2();
            @class.IntersectAreas(ref A_0, @class, A_0.get_Slots()[A_0.get_SlotIndex() + 1]);
        }

        internal override FormulaNode CloneWith(NodeVisitor A_0)
        {
            FormulaNode class2 = First;
            FormulaNode class3 = Second;
            if (!A_0.VisitOperands(ref class2, ref class3))
            {
                return this;
            }
            return A_0.Intern(new IntersectionOperator(GetNodeType(), class2, class3));
        }

        internal override FormulaNode.EvalResult Resolve(ref CalcEngine.EvalState state, int A_1, EvalMode mode)
        {
            // Operands are resolved as references whatever mode was requested, and the frame is
            // reset before None is returned.
            base.Resolve(ref state, A_1, EvalMode.Reference);
            state.ResetFrame();
            return FormulaNode.EvalResult.None;
        }

        internal override void Accept(CalcEngine A_0)
        {
            AcceptOperands(A_0, FunctionFlags.flag_12 | FunctionFlags.flag_4 | FunctionFlags.flag_15, First, Second);
        }

        protected override string OperatorText(ref CalcEngine.EvalState A_0)
        {
            // The intersection operator is written as a single space between its operands.
            return " ";
        }
    }

    internal struct LessThanPredicate : IComparisonPredicate
    {
        public bool Test(int A_0)
        {
            // Each predicate maps a three-way compare result to the operator's boolean; here, less
            // than. They are structs used through a generic parameter, so the JIT specializes each
            // ComparisonNode instantiation and calls Test without boxing.
            return A_0 < 0;
        }
    }

    internal struct LessOrEqualPredicate : IComparisonPredicate
    {
        public bool Test(int A_0)
        {
            return A_0 <= 0;
        }
    }

    internal struct EqualPredicate : IComparisonPredicate
    {
        public bool Test(int A_0)
        {
            return A_0 == 0;
        }
    }

    internal struct GreaterOrEqualPredicate : IComparisonPredicate
    {
        public bool Test(int A_0)
        {
            return A_0 >= 0;
        }
    }

    internal struct GreaterThanPredicate : IComparisonPredicate
    {
        public bool Test(int A_0)
        {
            return A_0 > 0;
        }
    }

    internal struct NotEqualPredicate : IComparisonPredicate
    {
        public bool Test(int A_0)
        {
            return A_0 != 0;
        }
    }

    internal class ComparisonNode<T> : BinaryNode2 where T : IComparisonPredicate
    {
        /// <summary>
        /// The shown predicates hold no fields, so the default value of T is enough.
        /// </summary>
        protected static T comparer;

        internal ComparisonNode(ArgumentTypes.FunctionKind kind, FormulaNode A_1, FormulaNode A_2) : base(kind, FunctionFlags.Boolean | FunctionFlags.flag_15, A_1, A_2)
        {
        }

        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            A_1.method_13(ReadBool(ref A_0));
        }

        internal override void ApplyPair(ref CalcEngine.EvalState A_0, ResultWriter A_1, ResultWriter A_2, ResultSink A_3)
        {
            // For pairs of values already written out, CompareWith gives the three-way result that
            // the predicate maps.
            A_3.method_13(Satisfies(A_1.CompareWith(ref A_0, A_2)));
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
        {
            A_0.WriteBoolResult(ref A_1, ReadBool(ref A_0));
        }

        internal override bool ReadBool(ref CalcEngine.EvalState state)
        {
            // left compares itself against right through ReadNodeInto (for a NumberConstant left,
            // the result is -1 when it is smaller). So 2 < 5 is true.
            return Satisfies(left.ReadNodeInto(ref state, right));
        }

        internal override double ReadDouble(ref CalcEngine.EvalState A_0)
        {
            if (!ReadBool(ref A_0))
            {
                return 0d;
            }
            return 1d;
        }

        internal override void StoreNumber(ref CalcEngine.EvalState A_0)
        {
            // A false result adds nothing at all, not a 0.
            if (ReadBool(ref A_0))
            {
                A_0.Accumulator.Add(1d);
            }
        }

        internal override FormulaNode CloneWith(NodeVisitor A_0)
        {
            FormulaNode class2 = left;
            FormulaNode class3 = right;
            if (!A_0.VisitOperands(ref class2, ref class3))
            {
                return this;
            }
            return A_0.Intern(new ComparisonNode<T>(GetNodeType(), class2, class3));
        }

        internal override void Accept(CalcEngine A_0)
        {
            AcceptOperands(A_0, FunctionFlags.Boolean | FunctionFlags.flag_15, left, right);
        }

        protected override string OperatorText(ref CalcEngine.EvalState A_0)
        {
            // Any node type other than the five listed prints as "<>".
            switch (GetNodeType())
            {
                case ArgumentTypes.FunctionKind.LessThan:
                    return "<";
                case ArgumentTypes.FunctionKind.LessOrEqual:
                    return "<=";
                case ArgumentTypes.FunctionKind.Equal:
                    return "=";
                case ArgumentTypes.FunctionKind.GreaterOrEqual:
                    return ">=";
                case ArgumentTypes.FunctionKind.GreaterThan:
                    return ">";
                default:
                    return "<>";
            }
        }

        protected static bool Satisfies(int A_0)
        {
            T param = comparer;
            return param.Test(A_0);
        }
    }

    internal class RightConstantComparison<T> : ComparisonNode<T> where T : IComparisonPredicate
    {
        /// <summary>
        /// The number that stands in for one operand. ReadBool compares it with right and does not
        /// evaluate left.
        /// </summary>
        private double constant;

        internal sealed override bool ReadBool(ref CalcEngine.EvalState A_0)
        {
            // right.ReadNumberCount compares right against the constant, and negating gives
            // constant against right. So the constant acts as the left side of the operator.
            // Example: constant 5 and right 3 give -(-1) = 1, which is true for GreaterThan.
            return Satisfies(-right.ReadNumberCount(ref A_0, ref constant));
        }

        internal override FormulaNode CloneWith(NodeVisitor A_0)
        {
            FormulaNode class2 = left;
            FormulaNode class3 = right;
            if (!A_0.VisitOperands(ref class2, ref class3))
            {
                return this;
            }
            // The rebuilt node carries the same constant.
            return A_0.Intern(new RightConstantComparison<T>(GetNodeType(), class2, class3, constant));
        }

        internal RightConstantComparison(ArgumentTypes.FunctionKind kind, FormulaNode A_1, FormulaNode A_2, double A_3) : base(kind, A_1, A_2)
        {
            constant = A_3;
        }
    }

    internal class RightSignComparison<T> : ComparisonNode<T> where T : IComparisonPredicate
    {
        internal sealed override bool ReadBool(ref CalcEngine.EvalState A_0)
        {
            // The negated ReadLength of right, so the predicate sees 0 compared with that value;
            // left is not evaluated. Example: a NumberConstant right with a nonzero code gives -1.
            return Satisfies(-right.ReadLength(ref A_0));
        }

        internal override FormulaNode CloneWith(NodeVisitor A_0)
        {
            FormulaNode class2 = left;
            FormulaNode class3 = right;
            if (!A_0.VisitOperands(ref class2, ref class3))
            {
                return this;
            }
            return A_0.Intern(new RightSignComparison<T>(GetNodeType(), class2, class3));
        }

        internal RightSignComparison(ArgumentTypes.FunctionKind kind, FormulaNode A_1, FormulaNode A_2) : base(kind, A_1, A_2)
        {
        }
    }

    internal class LeftConstantComparison<T> : ComparisonNode<T> where T : IComparisonPredicate
    {
        private double constant;

        internal sealed override bool ReadBool(ref CalcEngine.EvalState A_0)
        {
            // Compares left against the constant without negation, so the constant acts as the
            // right side. right is not evaluated.
            int num = left.ReadNumberCount(ref A_0, ref constant);
            return Satisfies(num);
        }

        internal override FormulaNode CloneWith(NodeVisitor A_0)
        {
            FormulaNode class2 = left;
            FormulaNode class3 = right;
            if (!A_0.VisitOperands(ref class2, ref class3))
            {
                return this;
            }
            return A_0.Intern(new LeftConstantComparison<T>(GetNodeType(), class2, class3, constant));
        }

        internal LeftConstantComparison(ArgumentTypes.FunctionKind kind, FormulaNode A_1, FormulaNode A_2, double A_3) : base(kind, A_1, A_2)
        {
            constant = A_3;
        }
    }

    internal class LeftSignComparison<T> : ComparisonNode<T> where T : IComparisonPredicate
    {
        internal sealed override bool ReadBool(ref CalcEngine.EvalState A_0)
        {
            // left's ReadLength is passed as it is, so the predicate sees it compared with 0. For
            // a NumberConstant left that value is 0 or 1.
            return Satisfies(left.ReadLength(ref A_0));
        }

        internal override FormulaNode CloneWith(NodeVisitor A_0)
        {
            FormulaNode class2 = left;
            FormulaNode class3 = right;
            if (!A_0.VisitOperands(ref class2, ref class3))
            {
                return this;
            }
            return A_0.Intern(new LeftSignComparison<T>(GetNodeType(), class2, class3));
        }

        internal LeftSignComparison(ArgumentTypes.FunctionKind kind, FormulaNode A_1, FormulaNode A_2) : base(kind, A_1, A_2)
        {
        }
    }

    internal sealed class EmptyValueNode : LeafNode
    {
        internal EmptyValueNode() : base(ArgumentTypes.FunctionKind.MissingArgument, FunctionFlags.Constant)
        {
        }

        /// <summary>
        /// A missing argument has no text of its own, only the white space around it.
        /// </summary>
        internal override void WriteFormulaText(ref CalcEngine.EvalState state, FormulaNode parent, ref CharBuffer buffer)
        {
            FormulaNode.WritePrefix(parent, ref buffer);
            FormulaNode.WriteSuffix(parent, ref buffer);
        }

        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            // A missing argument binds as a reset writer that holds no value.
            A_1.Reset();
        }

        internal override void Emit(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            A_1.Reset();
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
        {
            // In a result slot it reads as blank.
            A_1.SetBlank(A_0.Book);
        }

        internal override int ReadIndex(ref CalcEngine.EvalState A_0)
        {
            return 0;
        }

        internal override int ReadIndexRange(ref CalcEngine.EvalState A_0, int A_1, int A_2)
        {
            // Index 0 is accepted when the inclusive range A_1..A_2 contains it. Otherwise a Value
            // error is set and the lower bound is returned.
            if (A_1 <= 0 && A_2 >= 0)
            {
                return 0;
            }
            A_0.set_Error(ValueError.Value);
            return A_1;
        }

        internal override int ReadIndexRange4(ref CalcEngine.EvalState A_0, int A_1, int A_2, int A_3)
        {
            // There is no range check here: the caller's fallback A_3 is returned as the index.
            return A_3;
        }

        internal override bool ReadBoolFlagged(ref CalcEngine.EvalState state, bool A_1)
        {
            // The caller's default A_1 is returned unchanged.
            return A_1;
        }

        internal override double ReadDouble(ref CalcEngine.EvalState A_0)
        {
            return 0d;
        }

        internal override double ReadDoubleInto(ref CalcEngine.EvalState state, ref double A_1)
        {
            // The caller-supplied default is returned unchanged.
            return A_1;
        }

        internal override void StoreError(ref CalcEngine.EvalState A_0, int A_1, ResultSink A_2)
        {
            // Replaces the popped argument with a fresh, reset level, in the same pattern
            // NumberConstant.EvaluateInPlace uses for a number.
            A_0.PopArgument();
            A_0.PushLevel();
            A_0.CurrentNode2().Reset();
        }

        /// <summary>
        /// Adds nothing, so a missing argument never enters the accumulator.
        /// </summary>
        internal override void StoreNumber(ref CalcEngine.EvalState A_0)
        {
        }

        internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer text)
        {
            // The text form is empty.
            text.SetLength(0);
        }

        internal override FormulaNode CloneWith(NodeVisitor A_0)
        {
            if (!A_0.AlwaysCopy())
            {
                return this;
            }
            return A_0.Intern(new EmptyValueNode());
        }

        internal override void Accept(CalcEngine A_0)
        {
            method_44(A_0, FunctionFlags.Constant);
        }
    }

    internal class MultiplyNode : BinaryNode2
    {
        internal MultiplyNode(FormulaNode A_0, FormulaNode A_1) : base(ArgumentTypes.FunctionKind.Multiply, FunctionFlags.Number | FunctionFlags.flag_15, A_0, A_1)
        {
        }

        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            // On every path in this class, left is read before right.
            double num = left.ReadDouble(ref A_0) * right.ReadDouble(ref A_0);
            A_1.method_54(ref A_0, num);
        }

        internal override void ApplyPair(ref CalcEngine.EvalState A_0, ResultWriter A_1, ResultWriter A_2, ResultSink A_3)
        {
            A_3.method_54(ref A_0, A_1.EvaluateDouble(ref A_0) * A_2.EvaluateDouble(ref A_0));
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
        {
            // StoreCheckedNumber receives the raw product.
            A_1.StoreCheckedNumber(ref A_0, left.ReadDouble(ref A_0) * right.ReadDouble(ref A_0));
        }

        internal override double ReadDouble(ref CalcEngine.EvalState A_0)
        {
            // Only this read validates the product. StoreNumber adds it to the accumulator
            // unchecked.
            return A_0.ValidateNumber(left.ReadDouble(ref A_0) * right.ReadDouble(ref A_0));
        }

        internal override void StoreNumber(ref CalcEngine.EvalState A_0)
        {
            A_0.Accumulator.Add(left.ReadDouble(ref A_0) * right.ReadDouble(ref A_0));
        }

        internal override FormulaNode CloneWith(NodeVisitor A_0)
        {
            FormulaNode class2 = left;
            FormulaNode class3 = right;
            if (!A_0.VisitOperands(ref class2, ref class3))
            {
                return this;
            }
            return A_0.Intern(new MultiplyNode(class2, class3));
        }

        protected override string OperatorText(ref CalcEngine.EvalState A_0)
        {
            return "*";
        }
    }

    internal sealed class ScaledRightNode : MultiplyNode
    {
        /// <summary>
        /// The constant multiplier. The value is right times factor, and none of this class's
        /// overrides read left.
        /// </summary>
        private double factor;

        internal ScaledRightNode(FormulaNode A_0, FormulaNode A_1, double A_2) : base(A_0, A_1)
        {
            factor = A_2;
        }

        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            A_1.method_54(ref A_0, RightOperand().ReadDouble(ref A_0) * factor);
        }

        internal override void EvaluateWith(ref CalcEngine.EvalState A_0, ResultWriter A_1, ResultSink A_2)
        {
            // Scales the single evaluated value. Example: factor 2 and value 3.5 give 7.
            A_2.method_54(ref A_0, A_1.EvaluateDouble(ref A_0) * factor);
        }

        internal override void Emit(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            EvaluateSingle(ref A_0, A_1, RightOperand());
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
        {
            A_1.StoreCheckedNumber(ref A_0, RightOperand().ReadDouble(ref A_0) * factor);
        }

        internal override double ReadDouble(ref CalcEngine.EvalState A_0)
        {
            // Validated in the same way as MultiplyNode.ReadDouble, while StoreNumber below adds
            // the product unchecked.
            return A_0.ValidateNumber(RightOperand().ReadDouble(ref A_0) * factor);
        }

        internal override void StoreNumber(ref CalcEngine.EvalState A_0)
        {
            A_0.Accumulator.Add(RightOperand().ReadDouble(ref A_0) * factor);
        }

        internal override FormulaNode CloneWith(NodeVisitor A_0)
        {
            FormulaNode class2 = left;
            FormulaNode class3 = right;
            if (!A_0.VisitOperands(ref class2, ref class3))
            {
                return this;
            }
            // The rebuilt node keeps the same factor.
            return A_0.Intern(new ScaledRightNode(class2, class3, factor));
        }

        [System.Runtime.CompilerServices.SpecialName]
        private FormulaNode RightOperand()
        {
            return right;
        }
    }

    internal sealed class ScaledLeftNode : MultiplyNode
    {
        /// <summary>
        /// Mirrors ScaledRightNode: the value is left times factor, and none of this class's
        /// overrides read right.
        /// </summary>
        private double factor;

        internal ScaledLeftNode(FormulaNode A_0, FormulaNode A_1, double A_2) : base(A_0, A_1)
        {
            factor = A_2;
        }

        internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            A_1.method_54(ref A_0, LeftOperand().ReadDouble(ref A_0) * factor);
        }

        internal override void EvaluateWith(ref CalcEngine.EvalState A_0, ResultWriter A_1, ResultSink A_2)
        {
            A_2.method_54(ref A_0, A_1.EvaluateDouble(ref A_0) * factor);
        }

        internal override void Emit(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
            EvaluateSingle(ref A_0, A_1, LeftOperand());
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
        {
            A_1.StoreCheckedNumber(ref A_0, LeftOperand().ReadDouble(ref A_0) * factor);
        }

        internal override double ReadDouble(ref CalcEngine.EvalState A_0)
        {
            return A_0.ValidateNumber(LeftOperand().ReadDouble(ref A_0) * factor);
        }

        internal override void StoreNumber(ref CalcEngine.EvalState A_0)
        {
            A_0.Accumulator.Add(LeftOperand().ReadDouble(ref A_0) * factor);
        }

        internal override FormulaNode CloneWith(NodeVisitor A_0)
        {
            FormulaNode class2 = left;
            FormulaNode class3 = right;
            if (!A_0.VisitOperands(ref class2, ref class3))
            {
                return this;
            }
            // The rebuilt node keeps the same factor.
            return A_0.Intern(new ScaledLeftNode(class2, class3, factor));
        }

        [System.Runtime.CompilerServices.SpecialName]
        private FormulaNode LeftOperand()
        {
            return left;
        }
    }

    internal sealed partial class CellReference : FormulaNode
    {
        private CellReference3 reference;

        private int hashCode;

        /// <summary>
        /// Being readonly, it can be assigned only in a constructor or a field initializer.
        /// </summary>
        private readonly Worksheet2 sheet;
    }
}
