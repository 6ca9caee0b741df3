/*
 * Implements formula-tree nodes for a conditional with an optional false branch, a numeric series
 * builder, a text-to-reference resolver, an information query, a one-operand number function, a
 * per-period interest calculation and a rate solver over collected values. The classes override
 * evaluation entry points such as BindTo, Emit, StoreError, ReadCoordinate, ReadDouble and
 * StoreNumber, so the engine can ask for the same result as a ResultWriter, a cell slot, a double
 * or a pushed output. Temporary values live on the EvalState level stack: most methods that call
 * PushLevel use CurrentNode2 as scratch and pop before returning. Errors travel through EvalState
 * rather than exceptions, so most paths test IsErrorFree or HasError before using a computed
 * value.
 */
using System;
using System.Reflection;

internal partial class FormulaNodes
{
    internal sealed partial class ConditionalNode : FormulaNodes.BaseNode
    {
        /// <summary>
        /// Evaluates the conditional from argument slots that are already filled: index holds the
        /// condition, index + 1 the true branch and index + 2 the false branch, which exists only
        /// when thirdArgument is set. The error state is cleared first so that a stale error is not
        /// taken as a failure of the condition. A false condition with no third argument calls
        /// sink.method_13(false). An error from the condition goes to sink.method_1 and no branch
        /// is read.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
        {
            state.ClearError();
            FormulaNodes.ResultWriter condition = state.get_Slots()[index];
            bool isTrue = condition.EvaluateBoolean(ref state);
            if (!state.HasError())
            {
                FormulaNodes.ResultWriter branch = isTrue ? state.get_Slots()[index + 1] : this.thirdArgument != null ? state.get_Slots()[index + 2] : null;
                if (branch != null)
                {
                    // When the sink is the condition's own slot, the chosen branch is copied into
                    // it with CopyFrom instead of going through Accept; FunctionVarArray nodes
                    // always take the Accept path.
                    if (object.ReferenceEquals(condition, sink) && this.GetNodeType() != FormulaNodes.ArgumentTypes.FunctionKind.FunctionVarArray)
                    {
                        condition.CopyFrom(ref state, branch, false);
                    }
                    else
                    {
                        branch.Accept(ref state, sink);
                    }
                    // After a branch has been delivered, method_56 runs on the sink whenever
                    // method_3 reports true; either way the method ends here.
                    if (sink.method_3())
                    {
                        sink.method_56();
                        return;
                    }
                }
                else
                {
                    sink.method_13(false);
                }
                return;
            }
            sink.method_1(state.get_Error());
        }

        /// <summary>
        /// Emits the condition into target, then lets method_58 choose between two paths. When it
        /// returns false, the condition is read as a boolean from target and only the chosen branch
        /// is emitted into that same target, overwriting the condition. A false condition without a
        /// third argument leaves method_13(false) on target. If emitting the condition raises an
        /// error, nothing else is written.
        /// </summary>
        internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter target)
        {
            this.firstArgument.Emit(ref state, target);
            if (state.IsErrorFree())
            {
                int slotIndex;
                FormulaNodes.ResultWriter branch;
                if (!this.method_58(ref state, this.firstArgument, target))
                {
                    bool isTrue = target.EvaluateBoolean(ref state);
                    if (state.IsErrorFree())
                    {
                        if (isTrue)
                        {
                            this.secondArgument.Emit(ref state, target);
                            return;
                        }
                        if (this.thirdArgument != null)
                        {
                            this.thirdArgument.Emit(ref state, target);
                            return;
                        }
                        target.method_13(false);
                    }
                    return;
                }
                // Combining path. Each branch is emitted into a level of its own, pushed above the
                // saved slotIndex, and method_58 is applied to each. PopLevels(ArgumentCount() -
                // 1) then removes the one or two levels pushed here, for example two when there
                // are three arguments.
                slotIndex = state.get_SlotIndex();
                state.PushLevel();
                branch = state.CurrentNode2();
                this.secondArgument.Emit(ref state, branch);
                this.method_58(ref state, this.secondArgument, branch);
                if (this.thirdArgument != null)
                {
                    state.PushLevel();
                    branch = state.CurrentNode2();
                    this.thirdArgument.Emit(ref state, branch);
                    this.method_58(ref state, this.thirdArgument, branch);
                }
                // The error state is cleared before EvaluateRangeArgs runs, so errors raised while
                // the branches were emitted do not remain pending when the results are combined
                // from slotIndex.
                state.ClearError();
                this.EvaluateRangeArgs(ref state, slotIndex);
                state.PopLevels(this.ArgumentCount() - 1);
            }
        }

        /// <summary>
        /// Writes the selected branch's result into slot. An error from reading the condition falls
        /// through to WriteResult on either side of the test. A false condition with no third
        /// argument stores logical FALSE.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            if (this.firstArgument.ReadBool(ref state))
            {
                if (state.IsErrorFree())
                {
                    this.secondArgument.ReadCoordinate(ref state, ref slot);
                    return;
                }
            }
            else
            {
                if (state.IsErrorFree())
                {
                    if (this.thirdArgument != null)
                    {
                        this.thirdArgument.ReadCoordinate(ref state, ref slot);
                        return;
                    }
                    slot.SetLogical(state.Book, false);
                    return;
                }
            }
            state.WriteResult(ref slot);
        }

        /// <summary>
        /// Only the branch chosen by the condition gets WriteBack, and a false condition without a
        /// third argument writes an empty value. On a condition error, the empty value is written
        /// only when Iteration.CountsAllValues() is true; otherwise nothing is written.
        /// </summary>
        internal override void WriteBack(ref CalcEngine.EvalState state)
        {
            bool isTrue = this.firstArgument.ReadBool(ref state);
            if (state.IsErrorFree())
            {
                if (isTrue)
                {
                    this.secondArgument.WriteBack(ref state);
                    return;
                }
                if (this.thirdArgument != null)
                {
                    this.thirdArgument.WriteBack(ref state);
                    return;
                }
                state.WriteEmpty();
                return;
            }
            else if (state.Iteration.CountsAllValues())
            {
                state.WriteEmpty();
            }
        }

        /// <summary>
        /// This path does not test the error state after reading the condition. A false condition
        /// with no third argument yields 0, and any error that was raised stays in state for the
        /// caller.
        /// </summary>
        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            if (this.firstArgument.ReadBool(ref state))
            {
                return this.secondArgument.ReadDouble(ref state);
            }
            if (this.thirdArgument != null)
            {
                return this.thirdArgument.ReadDouble(ref state);
            }
            return 0d;
        }

        /// <summary>
        /// Runs after Visit has pushed the marker, this node and the condition. On the scalar path
        /// (method_58 false), the condition is checked with TryVisit. On success, the two entries
        /// pushed by Visit are popped, and the level is popped before only the chosen branch is
        /// visited. If TryVisit fails or the condition errors, nothing more happens here.
        /// </summary>
        internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
        {
            FormulaNodes.ResultWriter condition = state.CurrentNode2();
            if (!this.method_58(ref state, this.firstArgument, condition))
            {
                if (condition.TryVisit(ref state))
                {
                    state.PopArgument();
                    state.PopArgument();
                    bool isTrue = condition.EvaluateBoolean(ref state);
                    if (!state.HasError())
                    {
                        if (isTrue)
                        {
                            state.PopLevel();
                            this.secondArgument.Visit(ref state);
                            return;
                        }
                        if (this.thirdArgument != null)
                        {
                            state.PopLevel();
                            this.thirdArgument.Visit(ref state);
                            return;
                        }
                    }
                }
            }
            else if (condition.AdvanceArea(ref state))
            {
                // The writer at RowCount - 2 is compared with falseValue, the value Visit pushes
                // beneath this node. On the first pass it still matches, so it is flipped to
                // trueValue and both branches are visited, third before second. On the next pass
                // the flipped marker sends control to the combining code below.
                if (object.ReferenceEquals(state.get_Writers()[state.get_RowCount() - 2], state.Compiler.falseValue))
                {
                    state.get_Writers()[state.get_RowCount() - 2] = state.Compiler.trueValue;
                    if (this.thirdArgument != null)
                    {
                        this.thirdArgument.Visit(ref state);
                    }
                    this.secondArgument.Visit(ref state);
                    return;
                }
                // The condition slot sits ArgumentCount() - 1 slots below the current one. With
                // three arguments and SlotIndex 7, slotIndex is 5, and the true and false branches
                // are read from slots 6 and 7. If either branch cannot advance its area, the
                // method returns and leaves the stack as it is.
                int slotIndex = state.get_SlotIndex() - this.ArgumentCount() + 1;
                FormulaNodes.ResultWriter trueBranch = state.get_Slots()[slotIndex + 1];
                if (!trueBranch.AdvanceArea(ref state))
                {
                    return;
                }
                this.method_58(ref state, this.secondArgument, trueBranch);
                FormulaNodes.ResultWriter falseBranch = null;
                if (this.thirdArgument != null)
                {
                    falseBranch = state.get_Slots()[slotIndex + 2];
                    if (!falseBranch.AdvanceArea(ref state))
                    {
                        return;
                    }
                    this.method_58(ref state, this.thirdArgument, falseBranch);
                }
                // The marker and node entries from Visit are popped and the error is cleared.
                // EvaluateRangeArgs then runs from slotIndex, and the branch levels are dropped.
                state.PopArgument();
                state.PopArgument();
                state.ClearError();
                this.EvaluateRangeArgs(ref state, slotIndex);
                state.PopLevels(this.ArgumentCount() - 1);
            }
        }

        /// <summary>
        /// Pushes the chosen branch's number onto the output; when the condition is false and there
        /// is no third argument, nothing is pushed.
        /// </summary>
        internal override void StoreNumber(ref CalcEngine.EvalState state)
        {
            if (this.firstArgument.ReadBool(ref state))
            {
                this.secondArgument.StoreNumber(ref state);
                return;
            }
            if (this.thirdArgument != null)
            {
                this.thirdArgument.StoreNumber(ref state);
                return;
            }
        }

        /// <summary>
        /// Builds a new node through visitor only when some child changed. Children are compared by
        /// reference, and a missing third argument compares equal because both sides are null. An
        /// unchanged tree therefore returns this, and nothing is interned.
        /// </summary>
        internal override FormulaNodes.FormulaNode CloneWith(FormulaNodes.NodeVisitor visitor)
        {
            FormulaNodes.FormulaNode @class = this.firstArgument.CloneWith(visitor);
            FormulaNodes.FormulaNode class2 = this.secondArgument.CloneWith(visitor);
            FormulaNodes.FormulaNode class3 = (this.thirdArgument != null) ? this.thirdArgument.CloneWith(visitor) : null;
            if (object.ReferenceEquals(@class, this.firstArgument) && object.ReferenceEquals(class2, this.secondArgument) && object.ReferenceEquals(class3, this.thirdArgument))
            {
                return this;
            }
            return visitor.Intern(new ConditionalNode(this.GetNodeType(), @class, class2, class3));
        }

        /// <summary>
        /// The result-type bits are the intersection of both branches' types under ResultTypeMask,
        /// with a missing false branch counted as Boolean, matching the logical FALSE the node
        /// yields then. For example, a Number true branch with no false branch keeps only the bits
        /// that Number and Boolean share. flag_15 and flag_17 are always added, and Volatile is
        /// added when IsVolatile holds.
        /// </summary>
        internal static FormulaNodes.FunctionFlags ComputeFlags(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode trueBranch, FormulaNodes.FormulaNode falseBranch)
        {
            FormulaNodes.FunctionFlags @enum = (trueBranch.GetFlags() & ((falseBranch != null) ? falseBranch.GetFlags() : FormulaNodes.FunctionFlags.Boolean) & FormulaNodes.FunctionFlags.ResultTypeMask) | (FormulaNodes.FunctionFlags.flag_15 | FormulaNodes.FunctionFlags.flag_17);
            if (ConditionalNode.IsVolatile(kind, trueBranch, falseBranch))
            {
                @enum |= FormulaNodes.FunctionFlags.Volatile;
            }
            return @enum;
        }

        /// <summary>
        /// Registers the operands with the engine using the flags from ComputeFlags: through
        /// RegisterArguments when there are three arguments and AcceptOperands when there are two.
        /// </summary>
        internal override void Accept(CalcEngine engine)
        {
            FormulaNodes.FunctionFlags @enum = ConditionalNode.ComputeFlags(this.GetNodeType(), this.secondArgument, this.thirdArgument);
            if (this.thirdArgument != null)
            {
                this.RegisterArguments(engine, @enum, this.firstArgument, this.secondArgument, this.thirdArgument);
                return;
            }
            this.AcceptOperands(engine, @enum, this.firstArgument, this.secondArgument);
        }

        /// <summary>
        /// Pushes falseValue and then this node before visiting the condition. EvaluateInPlace
        /// depends on this order when it inspects the entry at RowCount - 2 and when it pops two
        /// arguments.
        /// </summary>
        internal override void Visit(ref CalcEngine.EvalState state)
        {
            state.PushArgument(state.Compiler.falseValue);
            state.PushArgument(this);
            this.firstArgument.Visit(ref state);
        }

        /// <summary>
        /// True only when IsInRange64To95 accepts kind and at least one present branch reports
        /// ReturnsText; a null false branch counts as not returning text.
        /// </summary>
        private static bool IsVolatile(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode trueBranch, FormulaNodes.FormulaNode falseBranch)
        {
            return FormulaNodes.IsInRange64To95(kind) && (trueBranch.ReturnsText() || (falseBranch != null && falseBranch.ReturnsText()));
        }

        /// <summary>
        /// The base setup runs first and Volatile is then OR-ed into flags, so the bits the base
        /// set are kept.
        /// </summary>
        protected override FormulaNodes.FormulaNode CreateNode(ref CalcEngine.CellLocation location, FormulaNodes.ArgumentTypes.FunctionKind kind)
        {
            base.CreateNode(ref location, kind);
            if (ConditionalNode.IsVolatile(kind, this.secondArgument, this.thirdArgument))
            {
                this.flags |= FormulaNodes.FunctionFlags.Volatile;
            }
            return this;
        }

        /// <summary>
        /// Writes bytecode in this order: the condition, a JumpIfFalse attribute, the true branch,
        /// an optional Skip attribute with the false branch, the sink's attribute, a final Skip
        /// attribute, and then the function token with its argument count and id. Each attribute is
        /// followed by two zero bytes, because its offset is unknown until the later code is
        /// written. The position just after each placeholder is saved so the offsets can be patched
        /// at the end.
        /// </summary>
        internal override void Compile(ref CalcEngine.EvalState state, FormulaNodes.CodeSink sink)
        {
            this.firstArgument.WriteBytecode(ref state);
            state.Serializer.WriteKind(FormulaNodes.ArgumentTypes.FunctionKind.Attribute);
            state.Serializer.WriteFlags(FormulaNodes.ArgumentTypes.InstructionFlags.JumpIfFalse);
            state.Serializer.WriteZeros(2);
            int jumpPosition = state.Serializer.GetPosition();
            this.secondArgument.WriteBytecode(ref state);
            if (this.thirdArgument != null)
            {
                state.Serializer.WriteKind(FormulaNodes.ArgumentTypes.FunctionKind.Attribute);
                state.Serializer.WriteFlags(FormulaNodes.ArgumentTypes.InstructionFlags.Skip);
                state.Serializer.WriteZeros(2);
            }
            int elsePosition = state.Serializer.GetPosition();
            if (this.thirdArgument != null)
            {
                this.thirdArgument.WriteBytecode(ref state);
            }
            if (sink != null)
            {
                sink.WriteAttribute(ref state);
            }
            state.Serializer.WriteKind(FormulaNodes.ArgumentTypes.FunctionKind.Attribute);
            state.Serializer.WriteFlags(FormulaNodes.ArgumentTypes.InstructionFlags.Skip);
            state.Serializer.WriteZeros(2);
            int skipPosition = state.Serializer.GetPosition();
            state.Serializer.WriteKind(this.GetNodeType());
            state.Serializer.WriteArgumentCount(this.ArgumentCount());
            state.Serializer.WriteFunctionId(this.FunctionId());
            int endPosition = state.Serializer.GetPosition();
            // Each patch writes at position - 2, the start of its two placeholder bytes. The
            // JumpIfFalse offset runs from the end of its placeholder to elsePosition, or to
            // skipPosition when there is no false branch; jumpPosition 10 and elsePosition 24
            // store 14. Each Skip offset is the distance to endPosition minus one, so skipPosition
            // 40 and endPosition 45 store 4.
            state.Serializer.WriteUInt16At(((this.thirdArgument != null) ? elsePosition : skipPosition) - jumpPosition, jumpPosition - 2);
            if (this.thirdArgument != null)
            {
                state.Serializer.WriteUInt16At(endPosition - elsePosition - 1, elsePosition - 2);
            }
            state.Serializer.WriteUInt16At(endPosition - skipPosition - 1, skipPosition - 2);
        }
    }

    /// <summary>
    /// Builds a numeric range from up to four arguments. Argument 0 is bound or emitted into the
    /// target, and arguments 1, 2 and 3 supply three numbers that default to 0, 0 and 1.
    /// SetRangeFromNumbers receives these numbers together with ArgumentCount().
    /// </summary>
    internal sealed class SeriesFunction : FormulaNodes.VariadicFunction
    {
        internal SeriesFunction(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] arguments) : base(kind, FormulaNodes.FunctionFlags.flag_15, arguments, 29)
        {
        }

        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter target)
        {
            this.ComputeSeries(ref state, target, false);
        }

        /// <summary>
        /// Reads the optional numbers from slots index + 1 to index + 3 and writes the range into
        /// slot index. With three arguments only first and second are read, so third stays 1.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
        {
            double first = 0d;
            double second = 0d;
            double third = 1d;
            if (this.ArgumentCount() >= 2)
            {
                first = state.get_Slots()[index + 1].EvaluateDouble(ref state);
                if (this.ArgumentCount() >= 3)
                {
                    second = state.get_Slots()[index + 2].EvaluateDouble(ref state);
                    if (this.ArgumentCount() == 4)
                    {
                        third = state.get_Slots()[index + 3].EvaluateDouble(ref state);
                    }
                }
            }
            state.get_Slots()[index].SetRangeFromNumbers(ref state, first, second, third, this.ArgumentCount());
        }

        internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter target)
        {
            this.ComputeSeries(ref state, target, true);
        }

        /// <summary>
        /// Resolves with argument 0 as the overriding argument, using the mode produced by
        /// MaxValueKind from EvalMode.Value and the requested mode.
        /// </summary>
        internal override FormulaNodes.FormulaNode.EvalResult Resolve(ref CalcEngine.EvalState state, int index, FormulaNodes.EvalMode mode)
        {
            return this.GetFlagsOverridingArgument(ref state, index, mode, 0, FormulaNodes.MaxValueKind(FormulaNodes.EvalMode.Value, mode));
        }

        internal override void Accept(CalcEngine engine)
        {
            this.method_50(engine, FormulaNodes.FunctionFlags.flag_15, this.arguments);
        }

        /// <summary>
        /// Shared by BindTo (emit false) and Emit (emit true), which differ only in whether each
        /// argument is bound or emitted. Arguments 1 to 3 reuse one scratch level, so each is
        /// converted to a double right after it is produced and before the next argument overwrites
        /// the slot. The level is pushed only when there is a second argument.
        /// </summary>
        private void ComputeSeries(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter target, bool emit)
        {
            if (!emit)
            {
                this.arguments[0].BindTo(ref state, target);
            }
            else
            {
                this.arguments[0].Emit(ref state, target);
            }
            double first = 0d;
            double second = 0d;
            double third = 1d;
            if (this.ArgumentCount() >= 2)
            {
                state.PushLevel();
                FormulaNodes.ResultWriter scratch = state.CurrentNode2();
                if (!emit)
                {
                    this.arguments[1].BindTo(ref state, scratch);
                }
                else
                {
                    this.arguments[1].Emit(ref state, scratch);
                }
                first = scratch.EvaluateDouble(ref state);
                if (this.ArgumentCount() >= 3)
                {
                    if (!emit)
                    {
                        this.arguments[2].BindTo(ref state, scratch);
                    }
                    else
                    {
                        this.arguments[2].Emit(ref state, scratch);
                    }
                    second = scratch.EvaluateDouble(ref state);
                    if (this.ArgumentCount() == 4)
                    {
                        if (!emit)
                        {
                            this.arguments[3].BindTo(ref state, scratch);
                        }
                        else
                        {
                            this.arguments[3].Emit(ref state, scratch);
                        }
                        third = scratch.EvaluateDouble(ref state);
                    }
                }
                state.PopLevel();
            }
            target.SetRangeFromNumbers(ref state, first, second, third, this.ArgumentCount());
            // If an error is pending once the range has been set, method_41 is called on target.
            if (state.HasError())
            {
                target.method_41(ref state);
            }
        }
    }

    /// <summary>
    /// Turns text into a reference. Argument 0 supplies the reference text, and optional argument 1
    /// chooses A1 style (true, the default) or R1C1 style.
    /// </summary>
    internal sealed class ReferenceFunction : FormulaNodes.VariadicFunction
    {
        internal ReferenceFunction(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] arguments) : base(kind, FormulaNodes.FunctionFlags.flag_12 | FormulaNodes.FunctionFlags.flag_3 | FormulaNodes.FunctionFlags.flag_16 | FormulaNodes.FunctionFlags.Volatile | FormulaNodes.FunctionFlags.flag_6 | FormulaNodes.FunctionFlags.flag_15 | FormulaNodes.FunctionFlags.ContextDependent, arguments, 148)
        {
        }

        /// <summary>
        /// The text is bound into target and copied into its buffer with WriteToBuffer; ResolveName
        /// then reads that buffer and overwrites target with the resolved reference or an error.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter target)
        {
            bool a1Style = true;
            this.arguments[0].BindTo(ref state, target);
            target.WriteToBuffer(ref state);
            if (this.ArgumentCount() > 1)
            {
                a1Style = this.arguments[1].ReadBoolFlagged(ref state, true);
            }
            if (state.IsErrorFree())
            {
                ReferenceFunction.ResolveName(ref state, target, a1Style, false);
            }
        }

        /// <summary>
        /// Returns IsLogicalResult() whatever the index is.
        /// </summary>
        internal override bool AcceptsArgumentIndex(int index)
        {
            return this.IsLogicalResult();
        }

        /// <summary>
        /// While iterating, a node whose IsLogicalResult() holds clears the error flag before
        /// evaluating its arguments and calls MarkErrorSet afterwards. Outside iteration the flag
        /// is not touched.
        /// </summary>
        internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter target)
        {
            bool suppressErrors;
            if (state.get_IsIterating())
            {
                suppressErrors = this.IsLogicalResult();
                if (suppressErrors)
                {
                    state.ClearErrorFlag();
                }
            }
            else
            {
                suppressErrors = false;
            }
            this.EvaluateMany(ref state, target, this.arguments);
            if (suppressErrors)
            {
                state.MarkErrorSet();
            }
        }

        /// <summary>
        /// Works from slot index (the text) and optional slot index + 1 (the style, read through
        /// method_29 with true as its second argument). When the text slot is the sink, it is
        /// resolved in place. Otherwise the text is copied into a scratch level with method_47,
        /// resolved there and handed to sink through Accept before the level is popped.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
        {
            FormulaNodes.ResultWriter text = state.get_Slots()[index];
            text.WriteToBuffer(ref state);
            bool a1Style = (this.ArgumentCount() > 1) ? state.get_Slots()[index + 1].method_29(ref state, true) : true;
            if (state.IsErrorFree())
            {
                if (object.ReferenceEquals(text, sink))
                {
                    ReferenceFunction.ResolveName(ref state, text, a1Style, true);
                    return;
                }
                state.PushLevel();
                FormulaNodes.ResultWriter scratch = state.CurrentNode2();
                scratch.method_47(ref text.struct98_0);
                if (state.IsErrorFree())
                {
                    ReferenceFunction.ResolveName(ref state, scratch, a1Style, true);
                    scratch.Accept(ref state, sink);
                }
                state.PopLevel();
            }
        }

        /// <summary>
        /// Runs the base resolution, compares the node level with chain1 and resets the frame; the
        /// base result is discarded and None is returned.
        /// </summary>
        internal override FormulaNodes.FormulaNode.EvalResult Resolve(ref CalcEngine.EvalState state, int index, FormulaNodes.EvalMode mode)
        {
            base.Resolve(ref state, index, mode);
            state.CompareNodeLevel(state.Compiler.chain1);
            state.ResetFrame();
            return FormulaNodes.FormulaNode.EvalResult.None;
        }

        internal override void Accept(CalcEngine engine)
        {
            this.method_50(engine, FormulaNodes.FunctionFlags.flag_12 | FormulaNodes.FunctionFlags.flag_3 | FormulaNodes.FunctionFlags.flag_16 | FormulaNodes.FunctionFlags.Volatile | FormulaNodes.FunctionFlags.flag_6 | FormulaNodes.FunctionFlags.flag_15 | FormulaNodes.FunctionFlags.ContextDependent, this.arguments);
        }

        /// <summary>
        /// Parses target's text buffer as an optional sheet prefix followed by a cell reference or
        /// a defined name, then overwrites target with the result or with #REF!. The prefix may be
        /// quoted ('My Sheet'!A1), unquoted (Sheet2!B3) or carry a bracketed workbook key
        /// ([Book]Sheet!A1). With no prefix, the current formula's sheet is used. When emit is true
        /// a matching name's formula is emitted; otherwise it is bound.
        /// </summary>
        private static void ResolveName(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter target, bool a1Style, bool emit)
        {
            WorkbookContext context = state.Book;
            Worksheet2 currentSheet = state.get_Formula();
            Workbook2 currentBook = currentSheet.parentWorkbook;
            CalculationSettings settings = context.method_79();
            FormulaCursor empty = new FormulaCursor(settings, CharBuffer.Empty);
            FormulaCursor text = new FormulaCursor(settings, target.struct98_0);
            FormulaCursor sheetName = empty;
            Workbook2 book;
            Worksheet2 sheet;
            CellRange range;
            FormulaNodes.CellReference3 name;
            // Quoted prefix: the scan stops at the first quote, at '!', or at the end of the text.
            // Only a closing quote followed directly by '!' is accepted; sheetName then starts
            // just after the opening quote, and parsing of text resumes after the '!'. Any other
            // shape, such as an opening quote that is never closed, gives #REF!.
            if (text.Accept('\''))
            {
                bool quoted = false;
                bool quoteClosed = false;
                while (true)
                {
                    text.Advance();
                    if (text.IsEnd())
                    {
                        break;
                    }
                    char current = text.Current();
                    if (current == '\'')
                    {
                        quoteClosed = true;
                        break;
                    }
                    if (current == '!')
                    {
                        break;
                    }
                }
                if (quoteClosed)
                {
                    text.Advance();
                    if (text.Current() == '!')
                    {
                        text.Advance();
                        sheetName = new FormulaCursor(ref text, 1, text.GetPosition() - 2);
                        quoted = true;
                    }
                }
                if (!quoted)
                {
                    target.method_42(ref state, SpreadsheetGear.ValueError.Ref);
                    return;
                }
            }
            else
            {
                // Unquoted text is split at its first '!'. The part before it becomes sheetName
                // and text continues after it, so Sheet2!B3 yields Sheet2 and B3; text with no '!'
                // keeps the empty prefix.
                int separator = text.IndexOfChar('!');
                if (separator >= 0)
                {
                    sheetName = new FormulaCursor(ref text, 0, separator);
                    text.AdvanceBy(separator + 1);
                }
            }
            book = null;
            sheet = null;
            // Lookup order for a prefix: a bracketed workbook key selects that workbook and then
            // the sheet after ']'. Otherwise the name is tried as a sheet of the current workbook,
            // and then as a workbook key whose sheet at index 0 is used. A failure at any step,
            // including an unclosed '[', gives #REF!.
            if (!sheetName.IsEnd())
            {
                bool found = false;
                if (sheetName.Accept('['))
                {
                    int start = sheetName.GetPosition();
                    bool bracketClosed = false;
                    while (true)
                    {
                        sheetName.Advance();
                        if (sheetName.IsEnd())
                        {
                            break;
                        }
                        if (sheetName.Current() == ']')
                        {
                            bracketClosed = true;
                            break;
                        }
                    }
                    if (bracketClosed)
                    {
                        FormulaCursor bookName = new FormulaCursor(ref sheetName, start, sheetName.GetPosition());
                        book = context.FindWorkbookByKey(bookName);
                        if (book != null)
                        {
                            sheetName.Advance();
                            sheet = book.GetSheetByReference(sheetName);
                            if (sheet != null)
                            {
                                found = true;
                            }
                        }
                    }
                }
                else if ((sheet = currentBook.GetSheetByReference(sheetName)) != null)
                {
                    found = true;
                }
                else if ((book = context.FindWorkbookByKey(sheetName)) != null)
                {
                    sheet = book.GetSheetByIndex(0);
                    found = true;
                }
                if (!found)
                {
                    target.method_42(ref state, SpreadsheetGear.ValueError.Ref);
                    return;
                }
            }
            else
            {
                sheet = currentSheet;
            }
            // The workbook is always taken from the chosen sheet, so the defined-name lookup below
            // searches that sheet's own workbook.
            book = sheet.parentWorkbook;
            text.SkipWhitespace();
            // The reference is parsed with RowBase and the current row, in the style chosen by
            // a1Style. A parsed reference counts only when nothing but whitespace follows it;
            // trailing text after a parsed reference reaches the #REF! at the end, not the
            // defined-name lookup.
            if (text.TryParseReference(state.RowBase(), state.CurrentRow(), out range, a1Style ? SpreadsheetGear.ReferenceStyle.A1 : SpreadsheetGear.ReferenceStyle.R1C1, false, false))
            {
                text.SkipWhitespace();
                if (text.IsEnd())
                {
                    // When range.IsDirty() is false, target becomes the single cell at the range's
                    // top row and first column; otherwise it becomes the whole area.
                    if (!range.IsDirty())
                    {
                        target.InitFromSheetCell(sheet, range.Top(), range.FirstColumn());
                        return;
                    }
                    target.InitFromArea(sheet, ref range);
                    return;
                }
            }
            else
            {
                // Trailing spaces are trimmed, and defined names are looked up first with sheet
                // scope and then with no sheet. Only a name whose formula is a CellReference2 or
                // RefNode is used; any other formula falls through to #REF!.
                text.TrimTrailingSpaces();
                name = book.GetDefinedNamesState().method_28(ref text, sheet, true);
                if (name == null)
                {
                    name = book.GetDefinedNamesState().method_28(ref text, null, true);
                }
                if (name != null)
                {
                    FormulaNodes.FormulaNode formula = name.Formula();
                    if (formula is FormulaNodes.CellReference2 || formula is FormulaNodes.RefNode)
                    {
                        if (emit)
                        {
                            formula.Emit(ref state, target);
                            return;
                        }
                        formula.BindTo(ref state, target);
                        return;
                    }
                }
            }
            target.method_42(ref state, SpreadsheetGear.ValueError.Ref);
        }
    }

    /// <summary>
    /// Answers an information query named by the operand's text. BindTo, StoreError and
    /// ReadCoordinate push a scratch level for the key text, call FillInfo and pop their levels
    /// before returning.
    /// </summary>
    internal sealed class InfoFunction : FormulaNodes.UnaryFunction
    {
        internal InfoFunction(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode operand) : base(kind, FormulaNodes.FunctionFlags.Volatile | FormulaNodes.FunctionFlags.flag_6 | FormulaNodes.FunctionFlags.flag_15, operand)
        {
        }

        internal override int FunctionId()
        {
            return 244;
        }

        /// <summary>
        /// The key buffer is reset with method_40 before the operand writes its text into it.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter target)
        {
            state.PushLevel();
            FormulaNodes.ResultWriter key = state.CurrentNode2();
            key.method_40();
            this.operand.EvaluateText(ref state, ref key.struct98_0);
            this.FillInfo(ref state, key.GetText(), target);
            state.PopLevel();
        }

        /// <summary>
        /// The argument slot's text is written into the scratch key buffer, and the slot's
        /// GetText() is passed to FillInfo, which writes its answer into sink.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
        {
            state.PushLevel();
            FormulaNodes.ResultWriter key = state.CurrentNode2();
            key.method_40();
            state.get_Slots()[index].WriteText(ref state, ref key.struct98_0);
            this.FillInfo(ref state, state.get_Slots()[index].GetText(), sink);
            state.PopLevel();
        }

        /// <summary>
        /// Uses two levels, one for the key and one for the answer, and pops both with
        /// PopTwoLevels. When value.method_5() is true, the value from method_14 is stored with
        /// StoreNumberValue; otherwise the value buffer is copied with WriteCellResult. An error is
        /// written with WriteResult.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            state.PushLevel();
            FormulaNodes.ResultWriter key = state.CurrentNode2();
            key.SetText("");
            state.PushLevel();
            FormulaNodes.ResultWriter value = state.CurrentNode2();
            this.operand.EvaluateText(ref state, ref key.struct98_0);
            this.FillInfo(ref state, key.GetText(), value);
            if (!state.HasError())
            {
                if (value.method_5())
                {
                    slot.StoreNumberValue(ref state, value.method_14());
                }
                else
                {
                    state.WriteCellResult(ref slot, ref value.struct98_0);
                }
            }
            else
            {
                state.WriteResult(ref slot);
            }
            state.PopTwoLevels();
        }

        /// <summary>
        /// Returns without touching sink when an error is already pending. The key is compared with
        /// infoNames from the last entry down, using the workbook calculator, and a key that
        /// matches nothing leaves index at -1, which gives #VALUE!. For example, recalc stops at
        /// index 4 and returns Manual or Automatic from the calculation mode. With two workbooks of
        /// 3 and 2 sheets, numfile returns 5.
        /// </summary>
        internal void FillInfo(ref CalcEngine.EvalState state, CharBuffer key, FormulaNodes.ResultSink sink)
        {
            if (state.HasError())
            {
                return;
            }
            int index = infoNames.Length;
            while (index-- > 0 && CharBuffer.Compare(ref key, ref infoNames[index], state.GetWorkbookCalculator()) != 0)
            {
            }
            switch (index)
            {
                case 0:
                    {
                        sink.method_42(ref state, SpreadsheetGear.ValueError.NA);
                        return;
                    }
                case 1:
                    {
                        WorkbookContext context = state.Book;
                        int workbookIndex = context.GetWorkbookCount();
                        int sheetCount = 0;
                        while (workbookIndex-- > 0)
                        {
                            sheetCount += context.Workbooks[workbookIndex].Sheets.Count;
                        }
                        sink.SetNumber(state.ValidateNumber(sheetCount));
                        return;
                    }
                case 2:
                    {
                        sink.SetText("");
                        return;
                    }
                case 3:
                    {
                        sink.SetText(Environment.OSVersion.ToString());
                        return;
                    }
                case 4:
                    {
                        sink.SetText(state.Book.CalculationMode() == SpreadsheetGear.Calculation.Manual ? "Manual" : "Automatic");
                        return;
                    }
                // Reports the version of the executing assembly, the one containing this code, not
                // the version of the host application.
                case 5:
                    {
                        AssemblyName assemblyName = new AssemblyName(Assembly.GetExecutingAssembly().FullName);
                        sink.SetText(assemblyName.Version.ToString());
                        return;
                    }
                case 6:
                    {
                        // Windows platform IDs and any platform not listed here report pcdos.
                        switch (Environment.OSVersion.Platform)
                        {
                            case PlatformID.Win32S:
                            case PlatformID.Win32Windows:
                            case PlatformID.Win32NT:
                            case PlatformID.WinCE:
                                {
                                    sink.SetText("pcdos");
                                    return;
                                }
                            case PlatformID.Unix:
                                {
                                    sink.SetText("unix");
                                    return;
                                }
                            case PlatformID.Xbox:
                                {
                                    sink.SetText("xbox");
                                    return;
                                }
                            case PlatformID.MacOSX:
                                {
                                    sink.SetText("mac");
                                    return;
                                }
                            default:
                                {
                                    sink.SetText("pcdos");
                                    return;
                                }
                        }
                    }
                // memavail, memused and totmem are answered with #N/A, as is directory.
                case 7:
                case 8:
                case 9:
                    {
                        sink.method_42(ref state, SpreadsheetGear.ValueError.NA);
                        return;
                    }
                case 10:
                    {
                        sink.SetNumber(1d);
                        return;
                    }
                case 11:
                    {
                        sink.SetNumber(0d);
                        return;
                    }
                default:
                    {
                        sink.method_42(ref state, SpreadsheetGear.ValueError.Value);
                        return;
                    }
            }
        }

        /// <summary>
        /// Keys are matched by position, so each entry's index is the case number FillInfo answers
        /// with; reordering this array changes which answer each key gets.
        /// </summary>
        private static CharBuffer[] infoNames = new CharBuffer[]
        {
            new CharBuffer("directory"),
            new CharBuffer("numfile"),
            new CharBuffer("origin"),
            new CharBuffer("osversion"),
            new CharBuffer("recalc"),
            new CharBuffer("release"),
            new CharBuffer("system"),
            new CharBuffer("memavail"),
            new CharBuffer("memused"),
            new CharBuffer("totmem"),
            new CharBuffer("mode"),
            new CharBuffer("osreturncode")
        };

        /// <summary>
        /// Each member's value equals the position of its key in infoNames.
        /// </summary>
        private enum InfoKey : int
        {
           Directory = 0,
           FileCount = 1,
           Origin = 2,
           OsVersion = 3,
           Recalc = 4,
           Release = 5,
           Platform = 6,
           MemAvail = 7,
           MemUsed = 8,
           TotalMem = 9,
           Mode = 10,
           OsReturnCode = 11,
        }
    }

    /// <summary>
    /// A one-operand number function: every entry point reads the operand as a double and passes it
    /// through state.SafeCeiling before storing, returning or pushing it.
    /// </summary>
    internal sealed class RoundingFunction : FormulaNodes.UnaryFunction
    {
        internal RoundingFunction(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode operand) : base(kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, operand)
        {
        }

        internal override int FunctionId()
        {
            return 25;
        }

        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter target)
        {
            target.SetNumber(state.SafeCeiling(this.operand.ReadDouble(ref state)));
        }

        internal override void EvaluateWith(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter source, FormulaNodes.ResultSink sink)
        {
            sink.SetNumber(state.SafeCeiling(source.EvaluateDouble(ref state)));
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            slot.StoreNumberValue(ref state, state.SafeCeiling(this.operand.ReadDouble(ref state)));
        }

        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            return state.SafeCeiling(this.operand.ReadDouble(ref state));
        }

        internal override void StoreNumber(ref CalcEngine.EvalState state)
        {
            state.Output.Push(state.SafeCeiling(this.operand.ReadDouble(ref state)));
        }
    }

    /// <summary>
    /// Computes a per-period interest value from four required arguments (rate, period, number of
    /// periods, present value) and two optional ones (future value and type), which default to 0.
    /// BindTo, ReadCoordinate, ReadDouble and StoreNumber read the operands directly, while
    /// StoreError reads them from slots index to index + 5.
    /// </summary>
    internal sealed class InterestFunction : FormulaNodes.VariadicFunction
    {
        internal InterestFunction(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] arguments, int functionId) : base(kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, arguments, functionId)
        {
        }

        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter target)
        {
            target.SetNumber(this.ComputeInterest(ref state, this.arguments[0].ReadDouble(ref state), this.arguments[1].ReadDouble(ref state), this.arguments[2].ReadDouble(ref state), this.arguments[3].ReadDouble(ref state), (this.ArgumentCount() > 4) ? this.arguments[4].ReadDouble(ref state) : 0d, (this.ArgumentCount() > 5) ? this.arguments[5].ReadDouble(ref state) : 0d));
        }

        internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
        {
            sink.SetNumber(this.ComputeInterest(ref state, state.get_Slots()[index].EvaluateDouble(ref state), state.get_Slots()[index + 1].EvaluateDouble(ref state), state.get_Slots()[index + 2].EvaluateDouble(ref state), state.get_Slots()[index + 3].EvaluateDouble(ref state), (this.ArgumentCount() > 4) ? state.get_Slots()[index + 4].EvaluateDouble(ref state) : 0d, (this.ArgumentCount() > 5) ? state.get_Slots()[index + 5].EvaluateDouble(ref state) : 0d));
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            slot.StoreNumberValue(ref state, this.ComputeInterest(ref state, this.arguments[0].ReadDouble(ref state), this.arguments[1].ReadDouble(ref state), this.arguments[2].ReadDouble(ref state), this.arguments[3].ReadDouble(ref state), (this.ArgumentCount() > 4) ? this.arguments[4].ReadDouble(ref state) : 0d, (this.ArgumentCount() > 5) ? this.arguments[5].ReadDouble(ref state) : 0d));
        }

        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            return this.ComputeInterest(ref state, this.arguments[0].ReadDouble(ref state), this.arguments[1].ReadDouble(ref state), this.arguments[2].ReadDouble(ref state), this.arguments[3].ReadDouble(ref state), (this.ArgumentCount() > 4) ? this.arguments[4].ReadDouble(ref state) : 0d, (this.ArgumentCount() > 5) ? this.arguments[5].ReadDouble(ref state) : 0d);
        }

        internal override void StoreNumber(ref CalcEngine.EvalState state)
        {
            state.Output.Push(this.ComputeInterest(ref state, this.arguments[0].ReadDouble(ref state), this.arguments[1].ReadDouble(ref state), this.arguments[2].ReadDouble(ref state), this.arguments[3].ReadDouble(ref state), (this.ArgumentCount() > 4) ? this.arguments[4].ReadDouble(ref state) : 0d, (this.ArgumentCount() > 5) ? this.arguments[5].ReadDouble(ref state) : 0d));
        }

        /// <summary>
        /// Returns 0 and sets #NUM! unless 1 &lt;= period &lt;= periods. With rate 0 the interest
        /// part stays 0. For type 0, the interest is rate times the balance after period - 1
        /// periods, or -presentValue * rate in period 1; rate 0.1 and presentValue 1000 give -100
        /// in the first period. For a nonzero type, period 1 has no interest, and later periods
        /// subtract the balance change between period - 2 and period - 1 from the payment.
        /// </summary>
        internal double ComputeInterest(ref CalcEngine.EvalState state, double rate, double period, double periods, double presentValue, double futureValue, double type)
        {
            if (state.IsErrorFree())
            {
                if (period >= 1d && period <= periods)
                {
                    double interest = 0d;
                    double payment = FormulaNodes.CashFlowEvaluator.Payment(ref state, rate, periods, presentValue, futureValue, type);
                    if (rate != 0d)
                    {
                        if (type == 0d)
                        {
                            interest = ((period == 1d) ? (-presentValue) : FormulaNodes.PeriodFunction.FutureValue(ref state, rate, period - 1d, payment, presentValue, type)) * rate;
                        }
                        else
                        {
                            if (period >= 2d)
                            {
                                interest = payment - (FormulaNodes.PeriodFunction.FutureValue(ref state, rate, period - 2d, payment, presentValue, type) - FormulaNodes.PeriodFunction.FutureValue(ref state, rate, period - 1d, payment, presentValue, type));
                            }
                        }
                    }
                    if (state.IsErrorFree())
                    {
                        // When argumentCount is 168, the payment minus the interest is returned
                        // instead of the interest.
                        double result = (this.argumentCount == 168) ? (payment - interest) : interest;
                        // NaN and infinities fail the <= double.MaxValue test and end in #NUM!.
                        // Magnitudes below 2.2250738585072014E-308, the smallest normal double,
                        // are returned as 0.
                        double magnitude = Math.Abs(result);
                        if (magnitude <= double.MaxValue)
                        {
                            if (magnitude >= 2.2250738585072014E-308)
                            {
                                return result;
                            }
                            return 0d;
                        }
                    }
                }
                state.SetError(SpreadsheetGear.ValueError.Num);
            }
            return 0d;
        }
    }

    internal sealed partial class IrrFunction : FormulaNodes.ArrayFunction
    {
        /// <summary>
        /// Collects cash-flow values into state.Iteration through the Put and Begin overrides and
        /// solves for a rate with SolveRate. Argument 1 is the starting guess, or 0.1 when it is
        /// absent. BindTo, StoreError and ReadDouble read the solved value from state.DateSerial,
        /// and ReadCoordinate stores it with slot.SetNumber(ref state).
        /// </summary>
        internal IrrFunction(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] arguments) : base(kind, arguments, 62)
        {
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

        /// <summary>
        /// Contributes a zero to the iteration through AddZero.
        /// </summary>
        internal override void Begin(ref CalcEngine.EvalState state)
        {
            state.Iteration.AddZero();
        }

        /// <summary>
        /// Argument 0 is bound into target before argument 1 is read, and target is then
        /// overwritten with the solved value.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter target)
        {
            this.arguments[0].BindTo(ref state, target);
            this.SolveRate(ref state, target, ((this.ArgumentCount() == 2) ? this.arguments[1].ReadDouble(ref state) : 0.1));
            target.SetNumber(state.DateSerial);
        }

        /// <summary>
        /// The values come from slot index and the guess from slot index + 1.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
        {
            FormulaNodes.ResultWriter values = state.get_Slots()[index];
            this.SolveRate(ref state, values, (this.ArgumentCount() == 2) ? state.get_Slots()[index + 1].EvaluateDouble(ref state) : 0.1);
            sink.SetNumber(state.DateSerial);
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            this.EvaluateRate(ref state);
            slot.SetNumber(ref state);
        }

        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            this.EvaluateRate(ref state);
            return state.DateSerial;
        }

        /// <summary>
        /// Every argument except the first is accepted.
        /// </summary>
        internal override bool AcceptsArgumentIndex(int index)
        {
            return index != 0;
        }

        /// <summary>
        /// Serves ReadCoordinate and ReadDouble, which have no target of their own. Argument 0 is
        /// bound into a scratch level and solved, then the level is popped, and callers read the
        /// answer from state.DateSerial.
        /// </summary>
        private void EvaluateRate(ref CalcEngine.EvalState state)
        {
            state.PushLevel();
            FormulaNodes.ResultWriter values = state.CurrentNode2();
            this.arguments[0].BindTo(ref state, values);
            this.SolveRate(ref state, values, (this.ArgumentCount() == 2) ? this.arguments[1].ReadDouble(ref state) : 0.1);
            state.PopLevel();
        }
    }
}
