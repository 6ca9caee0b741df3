/*
 * Implements complex-number spreadsheet functions and one binary-digit parser as formula nodes
 * derived from ArgumentCheckedFunctionBase. Most classes follow the same pattern: check the
 * argument count, then load arguments into a FormulaNodes.Complex. BindTo, ReadCoordinate and
 * EvaluateText load from argument nodes, while StoreError loads from slots that were already
 * evaluated. A private StoreResult then applies one operation and formats the result as text.
 * ReadCoordinate pushes an evaluation level, computes into that level's writer, and calls
 * WriteCellResult when no error is set or WriteResult otherwise, before popping the level. The
 * variadic sum and product classes push one level per argument so StoreResult can read the
 * arguments back from consecutive slots, while BaseFunction and BaseConverter refuse numeric-typed
 * nodes and parse binary digits through ParseBinaryValue before calling WriteBaseDigits.
 */
using SpreadsheetGear;

internal partial class FormulaNodes
{
    internal partial class ComplexTangent : ArgumentCheckedFunctionBase
    {
        /// <summary>
        /// Reads the single argument from the already evaluated slot at index instead of from the
        /// argument node. It calls method_40 on the sink before formatting into the sink's
        /// struct98_0 buffer. Nothing is written when CheckExactCount fails.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
        {
            if (base.CheckExactCount(ref state, 1))
            {
                FormulaNodes.Complex value = new FormulaNodes.Complex();
                value.LoadSlot(ref state, state.get_Slots()[index]);
                sink.method_40();
                this.StoreResult(ref state, value, ref sink.struct98_0);
            }
        }

        /// <summary>
        /// Evaluates the argument node before pushing a level, so the result text gets its own
        /// writer. The level is popped on both the success path and the error path, so the slot
        /// index is back where it started when the method returns.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            if (base.CheckExactCount(ref state, 1))
            {
                FormulaNodes.Complex value = new FormulaNodes.Complex();
                value.Load(ref state, base.arguments[0]);
                state.PushLevel();
                ResultWriter writer = state.CurrentNode2();
                this.StoreResult(ref state, value, ref writer.struct98_0);
                // An error raised while loading or transforming takes precedence over the computed
                // text: the slot receives WriteResult instead of WriteCellResult.
                if (!state.HasError())
                {
                    state.WriteCellResult(ref slot, ref writer.struct98_0);
                }
                else
                {
                    state.WriteResult(ref slot);
                }
                state.PopLevel();
            }
            else
            {
                // Even when the count check fails, the slot still receives a WriteResult call.
                state.WriteResult(ref slot);
            }
        }

        /// <summary>
        /// On the text-only path, the formatted result goes straight into the caller's buffer and
        /// no level is pushed.
        /// </summary>
        internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer text)
        {
            if (base.CheckExactCount(ref state, 1))
            {
                FormulaNodes.Complex value = new FormulaNodes.Complex();
                value.Load(ref state, base.arguments[0]);
                this.StoreResult(ref state, value, ref text);
            }
        }

        /// <summary>
        /// SetLog2 is called with value as both target and source, so the text that is formatted is
        /// the transformed number, not the input.
        /// </summary>
        private void StoreResult(ref CalcEngine.EvalState state, FormulaNodes.Complex value, ref CharBuffer text)
        {
            value.SetLog2(value);
            value.Format(ref state, ref text);
        }

    }


    /// <summary>
    /// Two arguments: a complex value and a real number amount, which are combined by SetPower.
    /// </summary>
    internal class PairedReferenceFunction : ArgumentCheckedFunctionBase
    {
        /// <summary>
        /// Declared with FunctionFlags.Text, which matches the formatted string every path
        /// produces. ValueOnlyFunction and BinaryToDecimalBase pass FunctionFlags.Number instead.
        /// </summary>
        internal PairedReferenceFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) : 
            base(engine, kind, FunctionFlags.Text | FunctionFlags.flag_15, args, parent)
        {
        }

        /// <summary>
        /// The complex operand comes from the first node and the real amount from EvaluateValue on
        /// the second. Both are evaluated before method_40 prepares the writer, and the result goes
        /// into writer.struct98_0.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            if (base.CheckExactCount(ref state, 2))
            {
                FormulaNodes.Complex value = new FormulaNodes.Complex();
                value.Load(ref state, base.arguments[0]);
                double amount = base.EvaluateValue(ref state, base.arguments[1]);
                writer.method_40();
                this.StoreResult(ref state, value, amount, ref writer.struct98_0);
            }
        }

        /// <summary>
        /// Here the operands are consecutive slots: the complex value is at index and the amount at
        /// index + 1, read with EvaluateNumber rather than EvaluateValue. With index 3, slots 3 and
        /// 4 are used.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
        {
            if (base.CheckExactCount(ref state, 2))
            {
                FormulaNodes.Complex value = new FormulaNodes.Complex();
                value.LoadSlot(ref state, state.get_Slots()[index]);
                double amount = base.EvaluateNumber(ref state, state.get_Slots()[index + 1]);
                sink.method_40();
                this.StoreResult(ref state, value, amount, ref sink.struct98_0);
            }
        }

        /// <summary>
        /// Evaluates both operands before pushing the result level. That level is popped whether
        /// WriteCellResult or WriteResult is chosen.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            if (base.CheckExactCount(ref state, 2))
            {
                FormulaNodes.Complex value = new FormulaNodes.Complex();
                value.Load(ref state, base.arguments[0]);
                double amount = base.EvaluateValue(ref state, base.arguments[1]);
                state.PushLevel();
                ResultWriter writer = state.CurrentNode2();
                this.StoreResult(ref state, value, amount, ref writer.struct98_0);
                if (!state.HasError())
                {
                    state.WriteCellResult(ref slot, ref writer.struct98_0);
                }
                else
                {
                    state.WriteResult(ref slot);
                }
                state.PopLevel();
            }
            else
            {
                // A wrong argument count still results in a write to the slot.
                state.WriteResult(ref slot);
            }
        }

        /// <summary>
        /// The result is formatted directly into the caller's text buffer, with no level pushed.
        /// </summary>
        internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer text)
        {
            if (base.CheckExactCount(ref state, 2))
            {
                FormulaNodes.Complex value = new FormulaNodes.Complex();
                value.Load(ref state, base.arguments[0]);
                double amount = base.EvaluateValue(ref state, base.arguments[1]);
                this.StoreResult(ref state, value, amount, ref text);
            }
        }

        /// <summary>
        /// Calls SetPower with value as both target and base, so the formatted text is value
        /// combined with amount as SetPower defines it.
        /// </summary>
        private void StoreResult(ref CalcEngine.EvalState state, FormulaNodes.Complex value, double amount, ref CharBuffer text)
        {
            value.SetPower(value, amount);
            value.Format(ref state, ref text);
        }

    }


    /// <summary>
    /// Combines 1 to 255 complex arguments with Complex.Multiply and formats the product as text.
    /// Each entry point first places every argument in its own pushed slot, and StoreResult folds
    /// those slots.
    /// </summary>
    internal class ProductFunction : ArgumentCheckedFunctionBase
    {
        internal ProductFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) : 
            base(engine, kind, FunctionFlags.Text | FunctionFlags.flag_15, args, parent)
        {
        }

        /// <summary>
        /// Records the slot index before any push, then pushes one level per argument. Nodes that
        /// ReturnsNumber are evaluated through Emit, and all others through BindTo, into that
        /// level's writer.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            if (base.CheckCountRange(ref state, 1, 255))
            {
                // start is the index before the pushes. The first argument is later read from
                // start + 1, which relies on each PushLevel advancing the slot index by one.
                int start = state.get_SlotIndex();
                for (int i = 0; i < this.ArgumentCount(); i++)
                {
                    state.PushLevel();
                    ResultWriter argument = state.CurrentNode2();
                    if (this.arguments[i].ReturnsNumber())
                    {
                        this.arguments[i].Emit(ref state, argument);
                    }
                    else
                    {
                        this.arguments[i].BindTo(ref state, argument);
                    }
                }
                writer.method_40();
                // With start = 4 and three arguments, the factors are read from slots 5, 6 and 7.
                this.StoreResult(ref state, start + 1, ref writer.struct98_0);
                // Pops as many levels as were pushed, computed from the current index, so the
                // stack returns to start without a separate push counter.
                state.PopLevels(state.get_SlotIndex() - start);
            }
        }

        /// <summary>
        /// The arguments already sit in consecutive slots starting at index itself. No levels are
        /// pushed, and index is passed unchanged as the first slot, unlike the start + 1 used
        /// elsewhere.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
        {
            if (base.CheckCountRange(ref state, 1, 255))
            {
                sink.method_40();
                this.StoreResult(ref state, index, ref sink.struct98_0);
            }
        }

        /// <summary>
        /// Works like BindTo but pushes one extra level after the arguments to hold the result
        /// writer.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            if (base.CheckCountRange(ref state, 1, 255))
            {
                int start = state.get_SlotIndex();
                int i = 0;
                while (i < this.ArgumentCount())
                {
                    state.PushLevel();
                    ResultWriter argument = state.CurrentNode2();
                    if (this.arguments[i].ReturnsNumber())
                    {
                        this.arguments[i].Emit(ref state, argument);
                    }
                    else
                    {
                        this.arguments[i].BindTo(ref state, argument);
                    }
                    i++;
                }
                // This extra level is counted by the final PopLevels, so with three arguments four
                // levels are popped.
                state.PushLevel();
                ResultWriter result = state.CurrentNode2();
                result.method_40();
                this.StoreResult(ref state, start + 1, ref result.struct98_0);
                // An error from any argument or from the fold sends WriteResult to the slot
                // instead of the product text.
                if (!state.HasError())
                {
                    state.WriteCellResult(ref slot, ref result.struct98_0);
                }
                else
                {
                    state.WriteResult(ref slot);
                }
                state.PopLevels(state.get_SlotIndex() - start);
            }
            else
            {
                // A count outside 1 to 255 still writes to the slot.
                state.WriteResult(ref slot);
            }
        }

        /// <summary>
        /// The arguments are still pushed and popped, but the product is formatted straight into
        /// the caller's buffer rather than into a pushed writer.
        /// </summary>
        internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer text)
        {
            if (base.CheckCountRange(ref state, 1, 255))
            {
                int start = state.get_SlotIndex();
                for (int i = 0; i < this.ArgumentCount(); i++)
                {
                    state.PushLevel();
                    ResultWriter argument = state.CurrentNode2();
                    if (this.arguments[i].ReturnsNumber())
                    {
                        this.arguments[i].Emit(ref state, argument);
                    }
                    else
                    {
                        this.arguments[i].BindTo(ref state, argument);
                    }
                }
                this.StoreResult(ref state, start + 1, ref text);
                state.PopLevels(state.get_SlotIndex() - start);
            }
        }

        /// <summary>
        /// Reads slots first through first + ArgumentCount() - 1 in argument order. Starting from
        /// Complex(1, 0, 0), it multiplies each slot's value into the running product.
        /// </summary>
        private void StoreResult(ref CalcEngine.EvalState state, int first, ref CharBuffer text)
        {
            FormulaNodes.Complex product = new FormulaNodes.Complex(1, 0, 0);
            FormulaNodes.Complex factor = new FormulaNodes.Complex();
            int i = 0;
            while (i < this.ArgumentCount())
            {
                // A single factor instance is reused; LoadSlot reloads it from each slot before
                // the multiplication.
                factor.LoadSlot(ref state, state.get_Slots()[first + i]);
                product = FormulaNodes.Complex.Multiply(product, factor);
                i++;
            }
            product.Format(ref state, ref text);
        }

    }


    /// <summary>
    /// Reads one complex argument and returns a double (Number) rather than text. The result passes
    /// through ValidateNumber, so an invalid double becomes an error.
    /// </summary>
    internal class ValueOnlyFunction : ArgumentCheckedFunctionBase
    {
        internal ValueOnlyFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) : 
            base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent)
        {
        }

        /// <summary>
        /// Delegates to ReadDouble, so the count check and the 0.0 fallback apply here too.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            writer.SetNumber((double) this.ReadDouble(ref state));
        }

        /// <summary>
        /// Writes to the sink only when the slot loaded without error. In every other case the sink
        /// is left untouched.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
        {
            if (base.CheckExactCount(ref state, 1))
            {
                FormulaNodes.Complex value = new FormulaNodes.Complex();
                value.LoadSlot(ref state, state.get_Slots()[index]);
                if (!state.HasError())
                {
                    sink.SetNumber(this.ReadValue(ref state, value));
                }
            }
        }

        /// <summary>
        /// No level is pushed because the result is a plain number stored with StoreNumberValue.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            if (base.CheckExactCount(ref state, 1))
            {
                FormulaNodes.Complex value = new FormulaNodes.Complex();
                value.Load(ref state, base.arguments[0]);
                if (!state.HasError())
                {
                    slot.StoreNumberValue(ref state, this.ReadValue(ref state, value));
                }
                else
                {
                    state.WriteResult(ref slot);
                }
            }
            else
            {
                state.WriteResult(ref slot);
            }
        }

        /// <summary>
        /// Returns 0.0 when the count check fails. Otherwise it returns the real part of the loaded
        /// argument through ReadValue.
        /// </summary>
        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            if (base.CheckExactCount(ref state, 1))
            {
                FormulaNodes.Complex value = new FormulaNodes.Complex();
                value.Load(ref state, base.arguments[0]);
                return this.ReadValue(ref state, value);
            }
            return 0.0;
        }

        /// <summary>
        /// Only the real part is kept, and ValidateNumber decides whether that double becomes an
        /// error.
        /// </summary>
        private double ReadValue(ref CalcEngine.EvalState state, FormulaNodes.Complex value)
        {
            return state.ValidateNumber(value.GetReal());
        }

    }


    /// <summary>
    /// Single complex argument transformed by SetSin, with the same evaluate, push and write
    /// pattern as ComplexTangent.
    /// </summary>
    internal class NegatedReferenceFunction : ArgumentCheckedFunctionBase
    {
        internal NegatedReferenceFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) : 
            base(engine, kind, FunctionFlags.Text | FunctionFlags.flag_15, args, parent)
        {
        }

        /// <summary>
        /// Loads the single argument node, prepares the writer with method_40 and formats the
        /// transformed value into writer.struct98_0.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            if (base.CheckExactCount(ref state, 1))
            {
                FormulaNodes.Complex value = new FormulaNodes.Complex();
                value.Load(ref state, base.arguments[0]);
                writer.method_40();
                this.StoreResult(ref state, value, ref writer.struct98_0);
            }
        }

        /// <summary>
        /// Reads the argument from the evaluated slot at index rather than from the node.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
        {
            if (base.CheckExactCount(ref state, 1))
            {
                FormulaNodes.Complex value = new FormulaNodes.Complex();
                value.LoadSlot(ref state, state.get_Slots()[index]);
                sink.method_40();
                this.StoreResult(ref state, value, ref sink.struct98_0);
            }
        }

        /// <summary>
        /// method_40 prepares the pushed writer before the result is formatted into it. The level
        /// is popped on both outcomes.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            if (base.CheckExactCount(ref state, 1))
            {
                FormulaNodes.Complex value = new FormulaNodes.Complex();
                value.Load(ref state, base.arguments[0]);
                state.PushLevel();
                ResultWriter writer = state.CurrentNode2();
                writer.method_40();
                this.StoreResult(ref state, value, ref writer.struct98_0);
                if (!state.HasError())
                {
                    state.WriteCellResult(ref slot, ref writer.struct98_0);
                }
                else
                {
                    state.WriteResult(ref slot);
                }
                state.PopLevel();
            }
            else
            {
                // A wrong argument count still results in a write to the slot.
                state.WriteResult(ref slot);
            }
        }

        /// <summary>
        /// Formats straight into the caller's buffer without pushing a level.
        /// </summary>
        internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer text)
        {
            if (base.CheckExactCount(ref state, 1))
            {
                FormulaNodes.Complex value = new FormulaNodes.Complex();
                value.Load(ref state, base.arguments[0]);
                this.StoreResult(ref state, value, ref text);
            }
        }

        /// <summary>
        /// SetSin overwrites value with the result computed from itself before formatting.
        /// </summary>
        private void StoreResult(ref CalcEngine.EvalState state, FormulaNodes.Complex value, ref CharBuffer text)
        {
            value.SetSin(value);
            value.Format(ref state, ref text);
        }

    }


    /// <summary>
    /// Single complex argument transformed by SetSqrt.
    /// </summary>
    internal class ReciprocalReferenceFunction : ArgumentCheckedFunctionBase
    {
        internal ReciprocalReferenceFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) : 
            base(engine, kind, FunctionFlags.Text | FunctionFlags.flag_15, args, parent)
        {
        }

        /// <summary>
        /// Loads one argument node and formats its SetSqrt transform into the prepared writer.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            if (base.CheckExactCount(ref state, 1))
            {
                FormulaNodes.Complex value = new FormulaNodes.Complex();
                value.Load(ref state, base.arguments[0]);
                writer.method_40();
                this.StoreResult(ref state, value, ref writer.struct98_0);
            }
        }

        /// <summary>
        /// Uses the evaluated slot at index as the only argument.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
        {
            if (base.CheckExactCount(ref state, 1))
            {
                FormulaNodes.Complex value = new FormulaNodes.Complex();
                value.LoadSlot(ref state, state.get_Slots()[index]);
                sink.method_40();
                this.StoreResult(ref state, value, ref sink.struct98_0);
            }
        }

        /// <summary>
        /// Evaluates the node first, pushes a level for the result, and chooses WriteCellResult or
        /// WriteResult by HasError before popping.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            if (base.CheckExactCount(ref state, 1))
            {
                FormulaNodes.Complex value = new FormulaNodes.Complex();
                value.Load(ref state, base.arguments[0]);
                state.PushLevel();
                ResultWriter writer = state.CurrentNode2();
                this.StoreResult(ref state, value, ref writer.struct98_0);
                if (!state.HasError())
                {
                    state.WriteCellResult(ref slot, ref writer.struct98_0);
                }
                else
                {
                    state.WriteResult(ref slot);
                }
                state.PopLevel();
            }
            else
            {
                state.WriteResult(ref slot);
            }
        }

        /// <summary>
        /// Text path: nothing is pushed, and the result goes into the caller's buffer.
        /// </summary>
        internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer text)
        {
            if (base.CheckExactCount(ref state, 1))
            {
                FormulaNodes.Complex value = new FormulaNodes.Complex();
                value.Load(ref state, base.arguments[0]);
                this.StoreResult(ref state, value, ref text);
            }
        }

        /// <summary>
        /// value is both source and target of SetSqrt, so the input is replaced by its transform
        /// before formatting.
        /// </summary>
        private void StoreResult(ref CalcEngine.EvalState state, FormulaNodes.Complex value, ref CharBuffer text)
        {
            value.SetSqrt(value);
            value.Format(ref state, ref text);
        }

    }


    /// <summary>
    /// Takes exactly two complex arguments and formats Complex.Subtract of them. The first argument
    /// is always the left operand and the second the right.
    /// </summary>
    internal class BinaryOperatorFunction2 : ArgumentCheckedFunctionBase
    {
        internal BinaryOperatorFunction2(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) : 
            base(engine, kind, FunctionFlags.Text | FunctionFlags.flag_15, args, parent)
        {
        }

        /// <summary>
        /// Both operands are loaded in argument order before method_40 prepares the writer.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            if (base.CheckExactCount(ref state, 2))
            {
                FormulaNodes.Complex left = new FormulaNodes.Complex();
                left.Load(ref state, base.arguments[0]);
                FormulaNodes.Complex right = new FormulaNodes.Complex();
                right.Load(ref state, base.arguments[1]);
                writer.method_40();
                this.StoreResult(ref state, left, right, ref writer.struct98_0);
            }
        }

        /// <summary>
        /// Left comes from slot index and right from index + 1. With index 7, slots 7 and 8 are
        /// used.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
        {
            if (base.CheckExactCount(ref state, 2))
            {
                FormulaNodes.Complex left = new FormulaNodes.Complex();
                left.LoadSlot(ref state, state.get_Slots()[index]);
                FormulaNodes.Complex right = new FormulaNodes.Complex();
                right.LoadSlot(ref state, state.get_Slots()[index + 1]);
                sink.method_40();
                this.StoreResult(ref state, left, right, ref sink.struct98_0);
            }
        }

        /// <summary>
        /// Loads both operand nodes, then pushes one level for the result. That level is popped on
        /// both the error and the success path.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            if (base.CheckExactCount(ref state, 2))
            {
                FormulaNodes.Complex left = new FormulaNodes.Complex();
                left.Load(ref state, base.arguments[0]);
                FormulaNodes.Complex right = new FormulaNodes.Complex();
                right.Load(ref state, base.arguments[1]);
                state.PushLevel();
                ResultWriter writer = state.CurrentNode2();
                this.StoreResult(ref state, left, right, ref writer.struct98_0);
                if (!state.HasError())
                {
                    state.WriteCellResult(ref slot, ref writer.struct98_0);
                }
                else
                {
                    state.WriteResult(ref slot);
                }
                state.PopLevel();
            }
            else
            {
                state.WriteResult(ref slot);
            }
        }

        /// <summary>
        /// Writes the difference directly into the caller's text buffer.
        /// </summary>
        internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer text)
        {
            if (base.CheckExactCount(ref state, 2))
            {
                FormulaNodes.Complex left = new FormulaNodes.Complex();
                left.Load(ref state, base.arguments[0]);
                FormulaNodes.Complex right = new FormulaNodes.Complex();
                right.Load(ref state, base.arguments[1]);
                this.StoreResult(ref state, left, right, ref text);
            }
        }

        /// <summary>
        /// left is reassigned to the difference and formatted, while right is not modified here.
        /// </summary>
        private void StoreResult(ref CalcEngine.EvalState state, FormulaNodes.Complex left, FormulaNodes.Complex right, ref CharBuffer text)
        {
            left = FormulaNodes.Complex.Subtract(left, right);
            left.Format(ref state, ref text);
        }

    }


    /// <summary>
    /// Adds 1 to 255 complex arguments, using the same push, evaluate and pop scheme as
    /// ProductFunction.
    /// </summary>
    internal class SumFunction : ArgumentCheckedFunctionBase
    {
        internal SumFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) : 
            base(engine, kind, FunctionFlags.Text | FunctionFlags.flag_15, args, parent)
        {
        }

        /// <summary>
        /// Each argument is pushed into its own level. Numeric-typed nodes go through Emit and the
        /// rest through BindTo, and all pushed levels are popped after the sum is formatted.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            if (base.CheckCountRange(ref state, 1, 255))
            {
                int start = state.get_SlotIndex();
                for (int i = 0; i < this.ArgumentCount(); i++)
                {
                    state.PushLevel();
                    ResultWriter argument = state.CurrentNode2();
                    if (this.arguments[i].ReturnsNumber())
                    {
                        this.arguments[i].Emit(ref state, argument);
                    }
                    else
                    {
                        this.arguments[i].BindTo(ref state, argument);
                    }
                }
                writer.method_40();
                this.StoreResult(ref state, start + 1, ref writer.struct98_0);
                state.PopLevels(state.get_SlotIndex() - start);
            }
        }

        /// <summary>
        /// The arguments are taken from slots index onward, with no pushing.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
        {
            if (base.CheckCountRange(ref state, 1, 255))
            {
                sink.method_40();
                this.StoreResult(ref state, index, ref sink.struct98_0);
            }
        }

        /// <summary>
        /// After the argument levels, one more level is pushed for the result. PopLevels counts it
        /// too, so the index returns to start.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            if (base.CheckCountRange(ref state, 1, 255))
            {
                int start = state.get_SlotIndex();
                int i = 0;
                while (i < this.ArgumentCount())
                {
                    state.PushLevel();
                    ResultWriter argument = state.CurrentNode2();
                    if (this.arguments[i].ReturnsNumber())
                    {
                        this.arguments[i].Emit(ref state, argument);
                    }
                    else
                    {
                        this.arguments[i].BindTo(ref state, argument);
                    }
                    i++;
                }
                state.PushLevel();
                ResultWriter result = state.CurrentNode2();
                this.StoreResult(ref state, start + 1, ref result.struct98_0);
                if (!state.HasError())
                {
                    state.WriteCellResult(ref slot, ref result.struct98_0);
                }
                else
                {
                    state.WriteResult(ref slot);
                }
                state.PopLevels(state.get_SlotIndex() - start);
            }
            else
            {
                state.WriteResult(ref slot);
            }
        }

        /// <summary>
        /// Pushes and pops the argument levels, but the sum is written straight into the caller's
        /// buffer.
        /// </summary>
        internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer text)
        {
            if (base.CheckCountRange(ref state, 1, 255))
            {
                int start = state.get_SlotIndex();
                for (int i = 0; i < this.ArgumentCount(); i++)
                {
                    state.PushLevel();
                    ResultWriter argument = state.CurrentNode2();
                    if (this.arguments[i].ReturnsNumber())
                    {
                        this.arguments[i].Emit(ref state, argument);
                    }
                    else
                    {
                        this.arguments[i].BindTo(ref state, argument);
                    }
                }
                this.StoreResult(ref state, start + 1, ref text);
                state.PopLevels(state.get_SlotIndex() - start);
            }
        }

        /// <summary>
        /// Starts from Complex(0, 0, 0) and adds each slot's value in argument order. With
        /// arguments in slots 5 and 6, the text is the sum of those two values.
        /// </summary>
        private void StoreResult(ref CalcEngine.EvalState state, int first, ref CharBuffer text)
        {
            FormulaNodes.Complex sum = new FormulaNodes.Complex(0, 0, 0);
            FormulaNodes.Complex term = new FormulaNodes.Complex();
            int i = 0;
            while (i < this.ArgumentCount())
            {
                term.LoadSlot(ref state, state.get_Slots()[first + i]);
                sum = FormulaNodes.Complex.Add(sum, term);
                i++;
            }
            sum.Format(ref state, ref text);
        }

    }


    /// <summary>
    /// Shared base for functions that take exactly one argument holding binary digits and return a
    /// double (Number). A derived class supplies ComputeValue.
    /// </summary>
    internal abstract class BinaryToDecimalBase : ArgumentCheckedFunctionBase
    {
        internal BinaryToDecimalBase(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) : 
            base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent)
        {
        }

        /// <summary>
        /// Delegates to ReadDouble, so BindTo shares its count check, its type check and its 0.0
        /// fallback.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            writer.SetNumber((double) this.ReadDouble(ref state));
        }

        /// <summary>
        /// Settles the slot with ApplyValueLite first. ComputeValue runs only if that raised no
        /// error; otherwise the sink is not written.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
        {
            if (base.CheckExactCount(ref state, 1))
            {
                ResultWriter argument = state.get_Slots()[index];
                argument.ApplyValueLite(ref state);
                if (!state.HasError())
                {
                    sink.SetNumber(this.ComputeValue(ref state, argument));
                }
            }
        }

        /// <summary>
        /// A node that ReturnsNumber is refused before evaluation, so only other nodes are bound
        /// into a pushed writer. That level is popped whether or not an error occurred.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            if (base.CheckExactCount(ref state, 1))
            {
                if (!this.arguments[0].ReturnsNumber())
                {
                    state.PushLevel();
                    ResultWriter argument = state.CurrentNode2();
                    this.arguments[0].BindTo(ref state, argument);
                    if (!state.HasError())
                    {
                        slot.StoreNumberValue(ref state, this.ComputeValue(ref state, argument));
                    }
                    else
                    {
                        state.WriteResult(ref slot);
                    }
                    state.PopLevel();
                }
                else
                {
                    // This branch sets the error and writes it to slot.
                    state.set_Error(ValueError.Value);
                    state.WriteResult(ref slot);
                }
            }
            else
            {
                state.WriteResult(ref slot);
            }
        }

        /// <summary>
        /// Returns the computed value, 0.0 with ValueError.Value for a numeric-typed node, or 0.0
        /// when the count check fails. The level is popped before returning, so the slot index is
        /// restored.
        /// </summary>
        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            if (base.CheckExactCount(ref state, 1))
            {
                if (!this.arguments[0].ReturnsNumber())
                {
                    state.PushLevel();
                    ResultWriter argument = state.CurrentNode2();
                    this.arguments[0].BindTo(ref state, argument);
                    double result = this.ComputeValue(ref state, argument);
                    state.PopLevel();
                    return result;
                }
                state.set_Error(ValueError.Value);
            }
            return 0.0;
        }

        /// <summary>
        /// Receives the writer holding the evaluated argument and returns the number to store.
        /// </summary>
        internal abstract double ComputeValue(ref CalcEngine.EvalState state, ResultWriter argument);

    }


    /// <summary>
    /// Parses its single argument as up to ten binary digits within -512 to 511 and returns it as a
    /// number.
    /// </summary>
    internal class BinaryToDecimalFunction : BinaryToDecimalBase
    {
        internal BinaryToDecimalFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) : base(engine, kind, args, parent)
        {
        }

        internal override double ComputeValue(ref CalcEngine.EvalState state, ResultWriter argument)
        {
            // Because the radix is 2 with bounds -512 and 511, a ten-digit input with a leading 1
            // is negative. For example, 1111111111 gives -1 and 1000000000 gives -512.
            return state.ValidateNumber((double) BaseConverter.ParseBinaryValue(ref state, argument, 2, -512L, 511L));
        }

    }


    /// <summary>
    /// Shared base for conversions that return text. It takes one value argument and an optional
    /// second argument giving places, and a derived ComputeInto writes the digits.
    /// </summary>
    internal abstract class BaseFunction : ArgumentCheckedFunctionBase
    {
        internal BaseFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) : 
            base(engine, kind, FunctionFlags.Text | FunctionFlags.flag_15, args, parent)
        {
        }

        /// <summary>
        /// Refuses with ValueError.Value when the first node, or the second node if present,
        /// ReturnsNumber. Otherwise it binds the first argument directly into the caller's writer
        /// and passes that same writer to ComputeInto both as the input value and as the owner of
        /// the output buffer struct98_0. ComputeInto therefore has to read the value before writing
        /// text.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            if (base.CheckCountRange(ref state, 1, 2))
            {
                if (!this.arguments[0].ReturnsNumber())
                {
                    if ((this.ArgumentCount() != 2) || !this.arguments[1].ReturnsNumber())
                    {
                        this.arguments[0].BindTo(ref state, writer);
                        writer.ApplyValueLite(ref state);
                        // With a single argument, places stays 0.
                        int places = 0;
                        if (this.ArgumentCount() == 2)
                        {
                            places = this.CountValues(ref state, this.arguments[1]);
                        }
                        this.ComputeInto(ref state, writer, places, ref writer.struct98_0);
                        if (!state.HasError())
                        {
                            // method_45 runs only when ComputeInto left no error.
                            writer.method_45();
                        }
                        return;
                    }
                }
                // Reached only when a type check fails; the early return above skips it on the
                // normal path.
                state.set_Error(ValueError.Value);
            }
        }

        /// <summary>
        /// Places come from EvaluateScalar on slot index + 1 and are cast to int, which drops any
        /// fraction, so 3.9 becomes 3. No ReturnsNumber check applies on this path.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
        {
            if (base.CheckCountRange(ref state, 1, 2))
            {
                // The value slot is settled with ApplyValueLite before ComputeInto reads it.
                ResultWriter argument = state.get_Slots()[index];
                argument.ApplyValueLite(ref state);
                int places = 0;
                if (this.ArgumentCount() == 2)
                {
                    places = (int) this.EvaluateScalar(ref state, state.get_Slots()[index + 1]);
                }
                sink.method_40();
                this.ComputeInto(ref state, argument, places, ref sink.struct98_0);
            }
        }

        /// <summary>
        /// Places are read before the first argument is bound into the pushed writer. Both then
        /// share that level, which is popped before the early return.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            if (base.CheckCountRange(ref state, 1, 2))
            {
                if (!this.arguments[0].ReturnsNumber())
                {
                    if ((this.ArgumentCount() != 2) || !this.arguments[1].ReturnsNumber())
                    {
                        state.PushLevel();
                        ResultWriter writer = state.CurrentNode2();
                        int places = 0;
                        if (this.ArgumentCount() == 2)
                        {
                            places = this.CountValues(ref state, this.arguments[1]);
                        }
                        this.arguments[0].BindTo(ref state, writer);
                        this.ComputeInto(ref state, writer, places, ref writer.struct98_0);
                        if (!state.HasError())
                        {
                            state.WriteCellResult(ref slot, ref writer.struct98_0);
                        }
                        else
                        {
                            state.WriteResult(ref slot);
                        }
                        state.PopLevel();
                        return;
                    }
                }
                state.set_Error(ValueError.Value);
            }
            // Every failure path, whether from the count or the type checks, ends here, so the
            // slot always receives a write.
            state.WriteResult(ref slot);
        }

        /// <summary>
        /// Here the first argument is bound before places are read. The pushed writer only holds
        /// the input, and the text goes into the caller's buffer.
        /// </summary>
        internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer text)
        {
            if (base.CheckCountRange(ref state, 1, 2))
            {
                if (!this.arguments[0].ReturnsNumber())
                {
                    if ((this.ArgumentCount() != 2) || !this.arguments[1].ReturnsNumber())
                    {
                        state.PushLevel();
                        ResultWriter writer = state.CurrentNode2();
                        int places = 0;
                        this.arguments[0].BindTo(ref state, writer);
                        if (this.ArgumentCount() == 2)
                        {
                            places = this.CountValues(ref state, this.arguments[1]);
                        }
                        this.ComputeInto(ref state, writer, places, ref text);
                        state.PopLevel();
                        return;
                    }
                }
                // A type failure sets ValueError.Value, and nothing is written to text.
                state.set_Error(ValueError.Value);
            }
        }

        /// <summary>
        /// Implementations receive the bound argument writer, the places count (0 when absent), and
        /// the buffer to format into.
        /// </summary>
        internal abstract void ComputeInto(ref CalcEngine.EvalState state, ResultWriter value, int places, ref CharBuffer text);
    }


    internal partial class BaseConverter : BaseFunction
    {
        internal BaseConverter(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) : base(engine, kind, args, parent)
        {
        }

        /// <summary>
        /// Accepts places 1 to 10 when a second argument was given. With one argument, places is
        /// always 0 and the check still passes. Two arguments with places 0 or 11 give
        /// ValueError.Num. The value is parsed in radix 2 within -512 to 511 (0x1ff) and then
        /// passed to WriteBaseDigits together with 0x10 and places.
        /// </summary>
        internal override void ComputeInto(ref CalcEngine.EvalState state, ResultWriter value, int places, ref CharBuffer text)
        {
            if (((places > 0) && (places <= 10)) || (this.ArgumentCount() == 1))
            {
                double number = ParseBinaryValue(ref state, value, 2, -512L, 0x1ffL);
                WriteBaseDigits(ref state, number, 0x10, places, ref text);
            }
            else
            {
                state.set_Error(ValueError.Num);
            }
        }

        /// <summary>
        /// Converts an argument to a number by reading its digits in the given radix and then
        /// checking the result against min and max. A tenth digit of at least radix / 2 marks a
        /// negative value, which is read as the radix complement over ten digits. Failures set
        /// ValueError.Num, or ValueError.Value for an unsupported kind, and return 0.0.
        /// </summary>
        internal static double ParseBinaryValue(ref CalcEngine.EvalState state, ResultWriter value, int radix, long min, long max)
        {
            // Settles the writer's value before its kind is inspected.
            value.ApplyValueLite(ref state);
            switch (value.GetKind())
            {
                // An empty argument converts to 0 without any range check.
                case ArgumentKind.Empty2:
                    return 0.0;

                // The decimal digits of a number serve as the digit characters, so 101 in radix 2
                // means 5. The number must be a non-negative integer; a negative or fractional
                // value gives ValueError.Num.
                case ArgumentKind.Number2:
                {
                    int position = 0;
                    double weight = 1.0;
                    double result = value.method_14();
                    if (result < 0.0)
                    {
                        state.set_Error(ValueError.Num);
                        break;
                    }
                    long digits = (long) result;
                    if (digits != result)
                    {
                        state.set_Error(ValueError.Num);
                        break;
                    }
                    result = 0.0;
                    // negative holds for any value of at least (radix / 2) times 1000000000. In
                    // radix 2 that is 1000000000 and above, which is a ten-digit value with a
                    // leading 1. Longer values fail later on the leftover digits.
                    bool negative = digits >= ((radix / 2) * 1000000000L);
                    // At most ten digits are consumed, lowest first. Any digits still left
                    // afterwards fail the check below.
                    while ((position < 10) && (digits > 0L))
                    {
                        long digit = digits % 10L;
                        // A decimal digit not below radix is not a valid digit, so 12 in radix 2
                        // gives ValueError.Num.
                        if (digit >= radix)
                        {
                            state.set_Error(ValueError.Num);
                            return 0.0;
                        }
                        // The tenth digit is the sign digit. It is reduced by radix / 2 and
                        // complemented within the lower half, and then the total is negated after
                        // adding one. For 1111111111 in radix 2, the nine lower complemented
                        // digits sum to 0, the sign digit adds 0, and the result is -(0 + 1) = -1.
                        if ((position == 9) && (digit >= (radix / 2L)))
                        {
                            digit -= radix / 2;
                            digit = ((radix / 2) - 1) - digit;
                            result += digit * weight;
                            result = -(result + 1.0);
                        }
                        else if (negative)
                        {
                            // Lower digits of a negative value are complemented, so in radix 2 a 0
                            // counts as 1 and a 1 counts as 0.
                            digit = (radix - 1) - digit;
                            result += digit * weight;
                        }
                        else
                        {
                            result += digit * weight;
                        }
                        weight *= radix;
                        digits /= 10L;
                        position++;
                    }
                    // digits <= 0 confirms that no eleventh digit remained. In radix 2 with bounds
                    // -512 and 511, 1000000000 gives -(511 + 1) = -512 and 111111111 gives 511;
                    // both pass and go through ValidateNumber.
                    if ((digits <= 0L) && ((result >= min) && (result <= max)))
                    {
                        return state.ValidateNumber(result);
                    }
                    state.set_Error(ValueError.Num);
                    break;
                }
                // Text is read as digit characters, at most ten of them; more than ten characters
                // gives ValueError.Num.
                case ArgumentKind.Name2:
                {
                    double weight = 1.0;
                    CharBuffer text = value.GetText();
                    int index = text.Length();
                    if (index > 10)
                    {
                        state.set_Error(ValueError.Num);
                        break;
                    }
                    double result = 0.0;
                    // Empty text leaves result at 0, which then passes the range check whenever
                    // min <= 0 <= max.
                    if (index != 0)
                    {
                        // Only the first character decides the sign: negative needs exactly ten
                        // characters and a leading digit of at least radix / 2. An unrecognised
                        // first character yields -1 here, so negative is false and the loop below
                        // reports the error.
                        char ch = text.CharAt(0);
                        int digit = UpperHexDigits.IndexOf(ch, 0);
                        if (digit == -1)
                        {
                            digit = LowerHexDigits.IndexOf(ch, 0);
                        }
                        bool negative = (index == 10) && (digit >= (radix / 2L));
                        // Walks from the last character to the first, so weight starts at 1 and
                        // grows by a factor of radix per position.
                        while (index-- > 0)
                        {
                            ch = text.CharAt(index);
                            // A character's value is its index in UpperHexDigits, falling back to
                            // LowerHexDigits when it is not found there.
                            digit = UpperHexDigits.IndexOf(ch, 0);
                            if (digit == -1)
                            {
                                digit = LowerHexDigits.IndexOf(ch, 0);
                            }
                            // Unrecognised characters and digits not below radix both give
                            // ValueError.Num, so in radix 2 the text 102 fails on its 2.
                            if ((digit == -1) || (digit >= radix))
                            {
                                state.set_Error(ValueError.Num);
                                return 0.0;
                            }
                            // Sign handling matches the numeric branch. For text 1111111110 in
                            // radix 2, the lower nine digits complement to a sum of 1, the sign
                            // digit adds 0, and the result is -(1 + 1) = -2.
                            if ((index == 0) && negative)
                            {
                                digit -= radix / 2;
                                digit = ((radix / 2) - 1) - digit;
                                result += digit * weight;
                                result = -(result + 1.0);
                            }
                            else if (negative)
                            {
                                digit = (radix - 1) - digit;
                                result += digit * weight;
                            }
                            else
                            {
                                result += digit * weight;
                            }
                            weight *= radix;
                        }
                    }
                    // The text result is checked against min and max and then returned directly.
                    if ((result >= min) && (result <= max))
                    {
                        return result;
                    }
                    state.set_Error(ValueError.Num);
                    break;
                }
                default:
                    // Any other argument kind gives ValueError.Value rather than ValueError.Num.
                    state.set_Error(ValueError.Value);
                    break;
            }
            // Every error path that breaks out of the switch returns 0.0.
            return 0.0;
        }
    }


}
