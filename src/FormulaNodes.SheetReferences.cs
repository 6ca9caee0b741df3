/*
 * Builds formula-tree nodes for single-cell references and the ":" range operator, and evaluates
 * them, prints them as text and writes them as bytecode. A reference turns its stored row and
 * column into a concrete cell: an absolute axis keeps its stored value, and a relative axis adds
 * the state's row or column seed and wraps with a bit mask. Most value reads then go to a
 * RunStore, which state.Cursor places at that cell. The plain reference reads from the state's
 * formula sheet, the sheet-bound kinds from a fixed Worksheet2, and NamedReference through its
 * name target's selection item. RangeNode binds its left operand into the caller's writer and its
 * right operand on a pushed level, then unions the two areas before popping. WriteBytecode packs
 * row and column into two UInt16 words, with relativity bits in the column word, when both pass
 * the token limits.
 */
using System;
using System.Runtime.CompilerServices;
using SpreadsheetGear;

internal partial class FormulaNodes
{
    internal sealed partial class SqrtRangeNode : OperatorNodeBase
    {
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            // Math.Sqrt returns NaN for a negative input. This path writes that value to the slot
            // directly, while ReadDouble passes it through ValidateNumber.
            slot.StoreCheckedNumber(ref state, Math.Sqrt(this.left.ReadDouble(ref state)));
        }

        /// <summary>
        /// Takes the left operand as a double and returns its square root after
        /// state.ValidateNumber checks it, unlike ReadCoordinate, which stores the raw result.
        /// </summary>
        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            return state.ValidateNumber(Math.Sqrt(this.left.ReadDouble(ref state)));
        }

        /// <summary>
        /// Computes the same validated square root as ReadDouble and hands it to
        /// state.runningTotal.method_2 instead of returning it.
        /// </summary>
        internal override void StoreNumber(ref CalcEngine.EvalState state)
        {
            state.runningTotal.method_2(state.ValidateNumber(Math.Sqrt(this.left.ReadDouble(ref state))));
        }

        /// <summary>
        /// If VisitOperands reports no change, the same instance is returned. Otherwise a new node
        /// is built from the visited operands and passed to visitor.Intern, whose result is
        /// returned.
        /// </summary>
        internal override FormulaNode CloneWith(NodeVisitor visitor)
        {
            FormulaNode left = this.left;
            FormulaNode right = this.right;
            if (!visitor.VisitOperands(ref left, ref right))
            {
                return this;
            }
            return visitor.Intern(new SqrtRangeNode(left, right));
        }
    }

    internal sealed class RangeNode : BinaryNode
    {
        /// <summary>
        /// The caller's kind becomes the node type, and Range is passed as the second kind. The
        /// same three flags are passed again in Accept.
        /// </summary>
        internal RangeNode(ArgumentTypes.FunctionKind kind, FormulaNode left, FormulaNode right) : base(kind, ArgumentTypes.FunctionKind.Range, FunctionFlags.flag_4 | FunctionFlags.flag_12 | FunctionFlags.flag_15, left, right)
        {
        }

        /// <summary>
        /// The left operand writes straight into the caller's writer. The right operand gets its
        /// own writer from a freshly pushed level. UnionAreas merges that writer into the caller's,
        /// and the level is popped only afterwards, once the union has read rightWriter.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            this.First.BindTo(ref state, writer);
            state.PushLevel();
            ResultWriter rightWriter = state.CurrentNode2();
            this.Second.BindTo(ref state, rightWriter);
            writer.UnionAreas(ref state, writer, rightWriter);
            state.PopLevel();
        }

        /// <summary>
        /// Follows the same push, union and pop order as BindTo, with Emit called on both operands.
        /// </summary>
        internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            this.First.Emit(ref state, writer);
            state.PushLevel();
            ResultWriter rightWriter = state.CurrentNode2();
            this.Second.Emit(ref state, rightWriter);
            writer.UnionAreas(ref state, writer, rightWriter);
            state.PopLevel();
        }

        /// <summary>
        /// In this form the operands have already been evaluated. After the argument and level are
        /// popped, the current node holds the left result, and the right result is read from the
        /// slot one past the current slot index and unioned into it.
        /// </summary>
        internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
        {
            state.PopArgument();
            state.PopLevel();
            ResultWriter writer = state.CurrentNode2();
            writer.UnionAreas(ref state, writer, state.get_Slots()[state.get_SlotIndex() + 1]);
        }

        /// <summary>
        /// The rebuilt node keeps this node's kind from GetNodeType, so a visitor changes only the
        /// operands.
        /// </summary>
        internal override FormulaNode CloneWith(NodeVisitor visitor)
        {
            FormulaNode left = this.First;
            FormulaNode right = this.Second;
            if (!visitor.VisitOperands(ref left, ref right))
            {
                return this;
            }
            return visitor.Intern(new RangeNode(this.GetNodeType(), left, right));
        }

        internal override EvalResult Resolve(ref CalcEngine.EvalState state, int count, EvalMode mode)
        {
            // The requested mode is raised to at least EvalMode.Value before the base resolves,
            // and the frame is reset afterwards. The result is always None.
            base.Resolve(ref state, count, FormulaNodes.MaxValueKind(EvalMode.Value, mode));
            state.ResetFrame();
            return EvalResult.None;
        }

        /// <summary>
        /// Hands both operands to the engine with the same flag set the constructor passes to the
        /// base.
        /// </summary>
        internal override void Accept(CalcEngine engine)
        {
            this.AcceptOperands(engine, FunctionFlags.flag_4 | FunctionFlags.flag_12 | FunctionFlags.flag_15, this.First, this.Second);
        }

        protected override string OperatorText(ref CalcEngine.EvalState state)
        {
            return ":";
        }

        /// <summary>
        /// Writes the left operand, the prefix, ":", the suffix and the right operand, in that
        /// order. operatorEnd marks the text position right after ":", and SpillColumn holds that
        /// position while the suffix and right operand are written.
        /// </summary>
        internal override void WriteFormulaText(ref CalcEngine.EvalState state, FormulaNode parent, ref CharBuffer buffer)
        {
            int start = buffer.Length();
            this.First.WriteFormulaText(ref state, null, ref buffer);
            WritePrefix(parent, ref buffer);
            buffer.Append(this.OperatorText(ref state));
            int operatorEnd = buffer.Length();
            int savedSpillColumn = state.SpillColumn;
            state.SpillColumn = operatorEnd;
            WriteSuffix(parent, ref buffer);
            this.Second.WriteFormulaText(ref state, null, ref buffer);
            // When either operand is deferred, the whole text written by this node is parsed
            // again. If it reads as one A1 reference with nothing but whitespace after it,
            // everything after ":" is wrapped in parentheses. For example, "A1:B2" becomes
            // "A1:(B2)", so the output no longer reads back as one plain reference.
            if (this.First.IsDeferred() || this.Second.IsDeferred())
            {
                FormulaCursor cursor = new FormulaCursor(state.GetActiveCalculator(), buffer, start, buffer.Length());
                CellRange range;
                if (cursor.TryParseReference(0, 0, out range, ReferenceStyle.A1, false, false))
                {
                    cursor.SkipWhitespace();
                    if (cursor.IsEnd())
                    {
                        buffer.Insert(operatorEnd, '(');
                        buffer.Append(')');
                    }
                }
            }
            // The caller's SpillColumn is restored, so the change above is visible only while this
            // node's suffix and right operand are written.
            state.SpillColumn = savedSpillColumn;
        }
    }

    /// <summary>
    /// A single-cell reference on the state's formula sheet. Row and column are stored as written,
    /// and the relativity flags decide whether the evaluation state's seeds are added when the
    /// concrete cell is computed.
    /// </summary>
    internal class CellReference2 : FormulaNode
    {
        /// <summary>
        /// Held as a short, so the constructor truncates the column it is given to 16 bits.
        /// </summary>
        protected readonly short column;
        internal readonly bool isRowRelative;
        internal readonly bool isColumnRelative;
        protected readonly int row;

        /// <summary>
        /// Derives the flags from relativity. Any relative axis adds flag_1|flag_5, and any
        /// absolute axis adds flag_2|flag_5. A mixed reference such as a relative row with an
        /// absolute column gets flag_1|flag_2|flag_5.
        /// </summary>
        internal CellReference2(ArgumentTypes.FunctionKind kind, int row, bool rowRelative, int column, bool columnRelative) : this(kind, (rowRelative || columnRelative ? (FunctionFlags.flag_1 | FunctionFlags.flag_5) : FunctionFlags.None) | (!rowRelative || !columnRelative ? (FunctionFlags.flag_2 | FunctionFlags.flag_5) : FunctionFlags.None), row, rowRelative, column, columnRelative)
        {
        }

        internal CellReference2(ArgumentTypes.FunctionKind kind, FunctionFlags flags, int row, bool rowRelative, int column, bool columnRelative) : base(kind, flags, 0)
        {
            this.row = row;
            this.column = (short)column;
            this.isRowRelative = rowRelative;
            this.isColumnRelative = columnRelative;
        }

        /// <summary>
        /// The argument is cast without a check, so it must be a CellReference2 or the cast throws.
        /// Two nodes match when row, column, both relativity flags and GetFlags agree. The node
        /// kind itself is not compared here.
        /// </summary>
        internal override bool MatchesNode(FormulaNode other)
        {
            CellReference2 reference = (CellReference2)other;
            bool result;
            if (this.row == reference.row && this.column == reference.column && this.isRowRelative == reference.isRowRelative && this.isColumnRelative == reference.isColumnRelative && this.GetFlags() == reference.GetFlags())
            {
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Mixes the node kind, a relativity code (1 for a relative row plus 2 for a relative
        /// column, so 0 to 3), the column and the row, in that order.
        /// </summary>
        public override int GetHashCode()
        {
            return Hashing.Mix2(Hashing.Mix2(Hashing.Mix2((int)this.GetNodeType(), (this.isRowRelative ? 1 : 0) + (this.isColumnRelative ? 2 : 0)), this.column), this.row);
        }

        [SpecialName]
        internal int Column()
        {
            return this.column;
        }

        /// <summary>
        /// False only for a non-named reference at row 0, column 0. A NamedReference always yields
        /// true, whatever its coordinates.
        /// </summary>
        [SpecialName]
        internal bool IsNotOrigin()
        {
            return (this.row | (int)this.column) != 0 || this is NamedReference;
        }

        [SpecialName]
        internal bool IsNotBothRelative()
        {
            return !(this.isRowRelative & this.isColumnRelative);
        }

        [SpecialName]
        internal bool IsAnyRelative()
        {
            return this.isRowRelative | this.isColumnRelative;
        }

        [SpecialName]
        internal int Row()
        {
            return this.row;
        }

        protected override bool HasDependency(int rowOffset, int columnOffset)
        {
            // Returns true when the offset position lies past row 65535 or column 255, the same
            // limits WriteBytecode passes to ToTokenIndex.
            return this.RowWithOffset(rowOffset) > 65535 || this.ColumnWithOffset(columnOffset) > 255;
        }

        /// <summary>
        /// Initializes the writer with the formula sheet and the resolved row and column, not the
        /// stored ones.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            writer.InitFromSheetCell(this.GetCurrentSheet(ref state), this.GetRowIndex(ref state), this.GetColumnIndex(ref state));
        }

        internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            writer.InitFromSheetCell(this.GetCurrentSheet(ref state), this.GetRowIndex(ref state), this.GetColumnIndex(ref state));
        }

        /// <summary>
        /// Like the read methods after it, this positions a RunStore at the resolved cell through
        /// GetCellSource and delegates to it. Each one differs only in the store method it calls.
        /// </summary>
        internal override int ReadCount(ref CalcEngine.EvalState state)
        {
            return this.GetCellSource(ref state).SortRankAtCursor(ref state);
        }

        internal override int ReadCountFlagged(ref CalcEngine.EvalState state, bool flag)
        {
            return this.GetCellSource(ref state).method_69(ref state, flag);
        }

        internal override int ReadNumberCount(ref CalcEngine.EvalState state, ref double value)
        {
            return this.GetCellSource(ref state).method_70(ref state, ref value);
        }

        internal override int ReadValueInto(ref CalcEngine.EvalState state, ref CharBuffer buffer)
        {
            return this.GetCellSource(ref state).method_71(ref state, ref buffer);
        }

        internal override int ReadNodeInto(ref CalcEngine.EvalState state, FormulaNode node)
        {
            return this.GetCellSource(ref state).method_72(ref state, node);
        }

        internal override int ReadCell(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            return this.GetCellSource(ref state).method_73(ref state, writer);
        }

        internal override int ReadLength(ref CalcEngine.EvalState state)
        {
            return this.GetCellSource(ref state).method_75(ref state);
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            this.GetCellSource(ref state).StoreValueAtCursor(ref state, ref slot);
        }

        internal override void WriteBack(ref CalcEngine.EvalState state)
        {
            this.GetCellSource(ref state).ApplyDirect(ref state);
        }

        internal override bool ReadBool(ref CalcEngine.EvalState state)
        {
            return this.GetCellSource(ref state).method_76(ref state);
        }

        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            return this.GetCellSource(ref state).ReadNumber(ref state);
        }

        internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
        {
            // Kinds other than ReferenceValue push a new level holding the cell location. Only ReferenceValue
            // reads the cell's value through the run store.
            if (this.GetNodeType() != ArgumentTypes.FunctionKind.ReferenceValue)
            {
                state.PopArgument();
                state.PushLevel();
                state.CurrentNode2().InitFromSheetCell(this.GetCurrentSheet(ref state), this.GetRowIndex(ref state), this.GetColumnIndex(ref state));
            }
            else
            {
                this.GetCellSource(ref state).method_79(ref state);
            }
        }

        internal override void StoreNumber(ref CalcEngine.EvalState state)
        {
            this.GetCellSource(ref state).method_66(ref state);
        }

        internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer buffer)
        {
            this.GetCellSource(ref state).method_81(ref state, ref buffer);
        }

        /// <summary>
        /// Cell references are not rebuilt through VisitOperands. The visitor gets the whole node
        /// through its dedicated VisitCellReference2 entry.
        /// </summary>
        internal override FormulaNode CloneWith(NodeVisitor visitor)
        {
            return visitor.VisitCellReference2(this);
        }

        /// <summary>
        /// ReferenceDepth is set to the resolved start row. RowEnd covers count rows only for a
        /// relative row outside iteration: start row 4 with count 3 gives RowEnd 6. Otherwise
        /// RowEnd equals the start row.
        /// </summary>
        internal override EvalResult Resolve(ref CalcEngine.EvalState state, int count, EvalMode mode)
        {
            int columnIndex = this.GetColumnIndex(ref state);
            state.ReferenceDepth = this.GetRowIndex(ref state);
            state.RowEnd = (this.isRowRelative && !state.get_IsIterating()) ? (state.ReferenceDepth + count - 1) : state.ReferenceDepth;

            Worksheet2 sheet = state.get_Formula();
            // Without errors the extent is pinned to 1 by 1 through ExpectedArgs and ParenDepth.
            // The column's run store is then asked to merge this reference at the cursor that
            // UpdateCellCursor returns.
            if (!state.HasErrors)
            {
                state.ExpectedArgs = (state.ParenDepth = 1);
                RunStore store = sheet.GetColumnRuns(columnIndex);
                if (store.TryMergeSegment(ref state, this, mode, sheet.UpdateCellCursor(ref state, store)))
                {
                    return EvalResult.None;
                }
            }
            else
            {
                // With errors, the current ParenDepth and ExpectedArgs widen the bounds. For
                // example, start row 10 and ParenDepth 3 make RowEnd 12, and column 5 with
                // ExpectedArgs 2 gives ColumnEnd 6.
                state.RowEnd += state.ParenDepth - 1;
                state.ArgumentCount = columnIndex;
                state.ColumnEnd = (columnIndex + state.ExpectedArgs - 1);
                if (sheet.ApplyCellFilter(ref state, this, mode))
                {
                    return EvalResult.None;
                }
            }
            // flag_1 | flag_2 is returned whenever neither the segment merge nor ApplyCellFilter
            // accepts the reference.
            return EvalResult.flag_1 | EvalResult.flag_2;
        }

        /// <summary>
        /// Unlike RangeNode, no operands are handed to the engine here.
        /// </summary>
        internal override void Accept(CalcEngine engine)
        {
        }

        /// <summary>
        /// Returns null when ResolveSheet yields no sheet. That happens in the base class only for
        /// a null argument, but NamedReference overrides ResolveSheet. Offsets change only the
        /// relative axes.
        /// </summary>
        internal Worksheet2.CellArea CreateLocation(Worksheet2 sheet, int rowOffset, int columnOffset)
        {
            Worksheet2 target = this.ResolveSheet(sheet);
            Worksheet2.CellArea result;
            if (target != null)
            {
                result = new Worksheet2.CellArea(target, this.RowWithOffset(rowOffset), this.ColumnWithOffset(columnOffset));
            }
            else
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// A relative column wraps with the 16383 mask. Column 16380 plus offset 10 gives 16390
        /// &amp; 16383 = 6, and column 0 with offset -1 gives 16383.
        /// </summary>
        internal int ColumnWithOffset(int offset)
        {
            int result;
            if (!this.isColumnRelative)
            {
                result = this.column;
            }
            else
            {
                result = (this.column + offset & 16383);
            }
            return result;
        }

        /// <summary>
        /// A relative row wraps with the 1048575 mask, so row 0 with offset -2 gives 1048574
        /// instead of a negative index.
        /// </summary>
        internal int RowWithOffset(int offset)
        {
            int result;
            if (!this.isRowRelative)
            {
                result = this.row;
            }
            else
            {
                result = (this.row + offset & 1048575);
            }
            return result;
        }

        /// <summary>
        /// ComputeRowIndex compares this result with state.TargetSheet. Subclasses override it to
        /// return their bound sheet or the name's sheet.
        /// </summary>
        internal virtual Worksheet2 GetSheet(ref CalcEngine.EvalState state)
        {
            return state.get_Formula();
        }

        internal virtual Worksheet2 ResolveSheet(Worksheet2 sheet)
        {
            return sheet;
        }

        /// <summary>
        /// The resolved coordinates are printed. The absolute flags passed to AppendCellRange are
        /// the negated relativity flags, alongside RowBase, CurrentRow and the state's
        /// ReferenceMode.
        /// </summary>
        internal override void WriteFormulaText(ref CalcEngine.EvalState state, FormulaNode parent, ref CharBuffer buffer)
        {
            WritePrefix(parent, ref buffer);
            state.Book.AppendCellRange(this.GetRowIndex(ref state), this.GetColumnIndex(ref state), state.RowBase(), state.CurrentRow(), !this.isRowRelative, !this.isColumnRelative, false, false, state.ReferenceMode, ref buffer);
            this.WriteOperandSuffix(ref state, ref buffer);
            WriteSuffix(parent, ref buffer);
        }

        internal override void WriteBytecode(ref CalcEngine.EvalState state)
        {
            ArgumentTypes.FunctionKind kind = this.GetNodeType();
            int rowValue = this.row;
            int columnValue = this.column;
            // Both coordinates must pass ToTokenIndex against the 65535-row and 255-column limits
            // before anything is written. Otherwise nothing is written here and EmitPrologue runs
            // instead.
            if (ToTokenIndex(ref rowValue, 65535, state.TokenWriter.int_1, this.isRowRelative, state.get_RowSeed(), state.HasDeferred) && ToTokenIndex(ref columnValue, 255, state.TokenWriter.lastAddressableColumn, this.isColumnRelative, state.get_ColumnSeed(), state.HasDeferred))
            {
                // With deferred state and at least one relative axis, the written token kind is 8
                // higher than the node kind.
                if (state.HasDeferred && this.IsAnyRelative())
                {
                    kind += 8;
                }
                state.TokenWriter.WriteKind(kind);
                state.TokenWriter.WriteUInt16(rowValue);
                // Relativity travels in the top two bits of the column word: a relative row sets
                // 32768 and a relative column sets 16384. Column 3 with both axes relative is
                // therefore written as 49155.
                if (this.isRowRelative)
                {
                    columnValue |= 32768;
                }
                if (this.isColumnRelative)
                {
                    columnValue |= 16384;
                }
                state.TokenWriter.WriteUInt16(columnValue);
                return;
            }
            state.EmitPrologue();
        }

        /// <summary>
        /// A relative column adds the column seed and wraps with the same 16383 mask as
        /// ColumnWithOffset. An absolute column returns the stored value unchanged.
        /// </summary>
        protected int GetColumnIndex(ref CalcEngine.EvalState state)
        {
            int result;
            if (!this.isColumnRelative)
            {
                result = this.column;
            }
            else
            {
                result = (this.column + state.get_ColumnSeed() & 16383);
            }
            return result;
        }

        /// <summary>
        /// A relative row adds the row seed and wraps as long as the state is not final. In the
        /// final state the row comes from ComputeRowIndex instead. An absolute row is returned
        /// unchanged.
        /// </summary>
        protected int GetRowIndex(ref CalcEngine.EvalState state)
        {
            int result;
            if (this.isRowRelative)
            {
                if (!state.IsFinal)
                {
                    result = (this.row + state.get_RowSeed() & 1048575);
                }
                else
                {
                    result = this.ComputeRowIndex(ref state);
                }
            }
            else
            {
                result = this.row;
            }
            return result;
        }

        /// <summary>
        /// On the target sheet, outside recursive or volatile evaluation, the seeded row is checked
        /// against struct96_0. A cell outside it sets a Ref error, but the computed row is still
        /// returned.
        /// </summary>
        protected int ComputeRowIndex(ref CalcEngine.EvalState state)
        {
            int result;
            if (!(state.get_IsRecursive() | state.get_IsVolatile()) && this.GetSheet(ref state) == state.TargetSheet)
            {
                int rowIndex = this.row + state.get_RowSeed() & 1048575;
                int columnIndex = this.GetColumnIndex(ref state);
                if (!state.struct96_0.ContainsCell(rowIndex, columnIndex))
                {
                    state.set_Error(ValueError.Ref);
                }
                result = rowIndex;
            }
            else
            {
                // Otherwise the row is rebased against RowBase and ParseDepth. For example, row 2
                // with RowBase 10 and ParseDepth 5 gives 7, masked to the row range.
                result = (this.row + state.RowBase() - state.ParseDepth & 1048575);
            }
            return result;
        }

        /// <summary>
        /// Copies the stored, unresolved coordinates and relativity into a reference built by the
        /// location's engine, along with the location's current reference and its completion state.
        /// </summary>
        protected override FormulaNode CreateNode(ref CalcEngine.CellLocation location, ArgumentTypes.FunctionKind kind)
        {
            return location.GetEngine().CreateReference(kind, location.GetCurrentRef(), this.row, this.isRowRelative, this.column, this.isColumnRelative, location.IsComplete());
        }

        /// <summary>
        /// Fetches the run store of the resolved column on the formula sheet and places
        /// state.Cursor at the resolved row. Resolving the row can set a Ref error through
        /// ComputeRowIndex.
        /// </summary>
        protected RunStore GetCellSource(ref CalcEngine.EvalState state)
        {
            return state.Cursor.WithPosition(state.get_Formula().GetColumnRuns(this.GetColumnIndex(ref state)), this.GetRowIndex(ref state));
        }

        /// <summary>
        /// Not virtual, so it ignores the GetSheet overrides. Subclasses bound to another sheet
        /// override BindTo and Emit rather than relying on this.
        /// </summary>
        protected WorksheetBase GetCurrentSheet(ref CalcEngine.EvalState state)
        {
            return state.get_Formula();
        }
    }

    /// <summary>
    /// Uses kind ReferenceValue and binds through the run store (method_82) instead of initializing the
    /// writer from a sheet location.
    /// </summary>
    internal sealed class DirectCellReference : CellReference2
    {
        /// <summary>
        /// No flags are passed, so the relativity-based constructor derives them.
        /// </summary>
        internal DirectCellReference(int row, bool rowRelative, int column, bool columnRelative) : base(ArgumentTypes.FunctionKind.ReferenceValue, row, rowRelative, column, columnRelative)
        {
        }

        /// <summary>
        /// The run store at the resolved cell fills the writer through method_82, instead of the
        /// writer being initialized with a sheet location.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            this.GetCellSource(ref state).method_82(ref state, writer);
        }

        internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            this.GetCellSource(ref state).method_82(ref state, writer);
        }
    }

    /// <summary>
    /// A cell reference bound to one specific worksheet. Every read, bind and row check uses that
    /// sheet instead of the state's formula sheet.
    /// </summary>
    internal class SheetCellReference : CellReference2
    {
        protected readonly Worksheet2 sheet;

        /// <summary>
        /// Any relative axis sets bit 1 plus 32 or 16, depending on alternate. Any absolute axis
        /// adds flag_2|flag_6. A fully absolute reference therefore carries only flag_2|flag_6.
        /// </summary>
        internal SheetCellReference(ArgumentTypes.FunctionKind kind, Worksheet2 sheet, int row, bool rowRelative, int column, bool columnRelative, bool alternate) : base(kind, (FunctionFlags)((ushort)(((rowRelative || columnRelative) ? (1 | (alternate ? 32 : 16)) : 0) | (ushort)((!rowRelative || !columnRelative) ? (FunctionFlags.flag_2 | FunctionFlags.flag_6) : FunctionFlags.None))), row, rowRelative, column, columnRelative)
        {
            this.sheet = sheet;
        }

        /// <summary>
        /// The base comparison runs first and performs the cast. Sheets are then compared by
        /// reference, so equal coordinates on different sheets do not match.
        /// </summary>
        internal override bool MatchesNode(FormulaNode other)
        {
            bool result;
            if (!base.MatchesNode(other))
            {
                result = false;
            }
            else
            {
                SheetCellReference reference = (SheetCellReference)other;
                result = (this.sheet == reference.sheet);
            }
            return result;
        }

        /// <summary>
        /// Mixes the sheet's base hash into the coordinate hash, so the same cell on different
        /// sheets usually hashes differently.
        /// </summary>
        public override int GetHashCode()
        {
            return Hashing.Mix2(this.sheet.GetBaseHashCode(), base.GetHashCode());
        }

        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            writer.InitFromSheetCell(this.GetSheetHandle(ref state), this.GetSheetRowIndex(ref state), this.GetSheetColumnIndex(ref state));
        }

        internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            writer.InitFromSheetCell(this.GetSheetHandle(ref state), this.GetSheetRowIndex(ref state), this.GetSheetColumnIndex(ref state));
        }

        /// <summary>
        /// This and the following read methods position the cursor in the bound sheet's runs
        /// through GetSheetCellSource and delegate to the store.
        /// </summary>
        internal override int ReadCount(ref CalcEngine.EvalState state)
        {
            return this.GetSheetCellSource(ref state).SortRankAtCursor(ref state);
        }

        internal override int ReadCountFlagged(ref CalcEngine.EvalState state, bool flag)
        {
            return this.GetSheetCellSource(ref state).method_69(ref state, flag);
        }

        internal override int ReadNumberCount(ref CalcEngine.EvalState state, ref double value)
        {
            return this.GetSheetCellSource(ref state).method_70(ref state, ref value);
        }

        internal override int ReadValueInto(ref CalcEngine.EvalState state, ref CharBuffer buffer)
        {
            return this.GetSheetCellSource(ref state).method_71(ref state, ref buffer);
        }

        internal override int ReadNodeInto(ref CalcEngine.EvalState state, FormulaNode node)
        {
            return this.GetSheetCellSource(ref state).method_72(ref state, node);
        }

        internal override int ReadCell(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            return this.GetSheetCellSource(ref state).method_73(ref state, writer);
        }

        internal override int ReadLength(ref CalcEngine.EvalState state)
        {
            return this.GetSheetCellSource(ref state).method_75(ref state);
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            this.GetSheetCellSource(ref state).StoreValueAtCursor(ref state, ref slot);
        }

        internal override void WriteBack(ref CalcEngine.EvalState state)
        {
            this.GetSheetCellSource(ref state).ApplyDirect(ref state);
        }

        internal override bool ReadBool(ref CalcEngine.EvalState state)
        {
            return this.GetSheetCellSource(ref state).method_76(ref state);
        }

        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            return this.GetSheetCellSource(ref state).ReadNumber(ref state);
        }

        internal override void StoreNumber(ref CalcEngine.EvalState state)
        {
            this.GetSheetCellSource(ref state).method_66(ref state);
        }

        internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer buffer)
        {
            this.GetSheetCellSource(ref state).method_81(ref state, ref buffer);
        }

        /// <summary>
        /// Returning the bound sheet means ComputeRowIndex takes its target-sheet path only when
        /// this sheet is state.TargetSheet.
        /// </summary>
        internal override Worksheet2 GetSheet(ref CalcEngine.EvalState state)
        {
            return this.sheet;
        }

        /// <summary>
        /// Uses the same seed-and-mask arithmetic as GetColumnIndex, kept separate for the
        /// sheet-bound reads.
        /// </summary>
        protected int GetSheetColumnIndex(ref CalcEngine.EvalState state)
        {
            int result;
            if (!this.isColumnRelative)
            {
                result = this.column;
            }
            else
            {
                result = (this.column + state.get_ColumnSeed() & 16383);
            }
            return result;
        }

        /// <summary>
        /// Mirrors GetRowIndex. In the final state it still goes through ComputeRowIndex, which
        /// sees this class's GetSheet override.
        /// </summary>
        protected int GetSheetRowIndex(ref CalcEngine.EvalState state)
        {
            int result;
            if (this.isRowRelative)
            {
                if (!state.IsFinal)
                {
                    result = (this.row + state.get_RowSeed() & 1048575);
                }
                else
                {
                    result = this.ComputeRowIndex(ref state);
                }
            }
            else
            {
                result = this.row;
            }
            return result;
        }

        /// <summary>
        /// Takes the column runs from the bound sheet, not from state.get_Formula(), and places the
        /// cursor at the resolved row.
        /// </summary>
        protected RunStore GetSheetCellSource(ref CalcEngine.EvalState state)
        {
            return state.Cursor.WithPosition(this.sheet.GetColumnRuns(this.GetSheetColumnIndex(ref state)), this.GetSheetRowIndex(ref state));
        }

        protected WorksheetBase GetSheetHandle(ref CalcEngine.EvalState state)
        {
            return this.sheet;
        }

        internal Worksheet2 BoundSheet()
        {
            return this.sheet;
        }
    }

    /// <summary>
    /// A sheet-bound reference whose row and column are always relative. The constructor forces
    /// both flags, and the offset index methods add the seeds without checking them.
    /// </summary>
    internal class SheetOffsetReference : SheetCellReference
    {
        internal SheetOffsetReference(ArgumentTypes.FunctionKind kind, Worksheet2 sheet, int row, int column, bool alternate) : base(kind, sheet, row, true, column, true, alternate)
        {
        }

        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            writer.InitFromSheetCell(this.GetSheetHandle(ref state), this.GetOffsetRowIndex(ref state), this.GetOffsetColumnIndex(ref state));
        }

        internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            writer.InitFromSheetCell(this.GetSheetHandle(ref state), this.GetOffsetRowIndex(ref state), this.GetOffsetColumnIndex(ref state));
        }

        internal override int ReadCount(ref CalcEngine.EvalState state)
        {
            return this.GetOffsetCellSource(ref state).SortRankAtCursor(ref state);
        }

        internal override int ReadCountFlagged(ref CalcEngine.EvalState state, bool flag)
        {
            return this.GetOffsetCellSource(ref state).method_69(ref state, flag);
        }

        internal override int ReadNumberCount(ref CalcEngine.EvalState state, ref double value)
        {
            return this.GetOffsetCellSource(ref state).method_70(ref state, ref value);
        }

        internal override int ReadValueInto(ref CalcEngine.EvalState state, ref CharBuffer buffer)
        {
            return this.GetOffsetCellSource(ref state).method_71(ref state, ref buffer);
        }

        internal override int ReadNodeInto(ref CalcEngine.EvalState state, FormulaNode node)
        {
            return this.GetOffsetCellSource(ref state).method_72(ref state, node);
        }

        internal override int ReadCell(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            return this.GetOffsetCellSource(ref state).method_73(ref state, writer);
        }

        internal override int ReadLength(ref CalcEngine.EvalState state)
        {
            return this.GetOffsetCellSource(ref state).method_75(ref state);
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            this.GetOffsetCellSource(ref state).StoreValueAtCursor(ref state, ref slot);
        }

        internal override void WriteBack(ref CalcEngine.EvalState state)
        {
            this.GetOffsetCellSource(ref state).ApplyDirect(ref state);
        }

        internal override bool ReadBool(ref CalcEngine.EvalState state)
        {
            return this.GetOffsetCellSource(ref state).method_76(ref state);
        }

        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            return this.GetOffsetCellSource(ref state).ReadNumber(ref state);
        }

        internal override void StoreNumber(ref CalcEngine.EvalState state)
        {
            this.GetOffsetCellSource(ref state).method_66(ref state);
        }

        internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer buffer)
        {
            this.GetOffsetCellSource(ref state).method_81(ref state, ref buffer);
        }

        /// <summary>
        /// Reads through the bound sheet returned by GetSheetHandle, positioned with the offset
        /// indices.
        /// </summary>
        protected RunStore GetOffsetCellSource(ref CalcEngine.EvalState state)
        {
            return state.Cursor.WithPosition(this.GetSheetHandle(ref state).GetColumnRuns(this.GetOffsetColumnIndex(ref state)), this.GetOffsetRowIndex(ref state));
        }

        /// <summary>
        /// Always adds the column seed and wraps. Column 16383 with seed 1 gives 0.
        /// </summary>
        protected int GetOffsetColumnIndex(ref CalcEngine.EvalState state)
        {
            return (this.column + state.get_ColumnSeed() & 16383);
        }

        /// <summary>
        /// Adds the row seed and wraps until the state is final, then defers to ComputeRowIndex,
        /// like the relative branch of GetRowIndex.
        /// </summary>
        protected int GetOffsetRowIndex(ref CalcEngine.EvalState state)
        {
            int result;
            if (!state.IsFinal)
            {
                result = (this.row + state.get_RowSeed() & 1048575);
            }
            else
            {
                result = this.ComputeRowIndex(ref state);
            }
            return result;
        }
    }

    internal sealed class FixedSheetReference : SheetOffsetReference
    {
        /// <summary>
        /// Of kind ReferenceValue with both axes relative. Binding goes through the run store's
        /// method_82 rather than InitFromSheetCell.
        /// </summary>
        internal FixedSheetReference(Worksheet2 sheet, int row, int column, bool alternate) : base(ArgumentTypes.FunctionKind.ReferenceValue, sheet, row, column, alternate)
        {
        }

        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            this.GetOffsetCellSource(ref state).method_82(ref state, writer);
        }

        internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            this.GetOffsetCellSource(ref state).method_82(ref state, writer);
        }
    }

    /// <summary>
    /// An explicit-sheet reference of kind ReferenceValue that binds through the sheet's run store.
    /// </summary>
    internal sealed class LinkedSheetReference : SheetCellReference
    {
        /// <summary>
        /// Keeps the caller's relativity, unlike FixedSheetReference, and reads through
        /// GetSheetCellSource.
        /// </summary>
        internal LinkedSheetReference(Worksheet2 sheet, int row, bool rowRelative, int column, bool columnRelative, bool alternate) : base(ArgumentTypes.FunctionKind.ReferenceValue, sheet, row, rowRelative, column, columnRelative, alternate)
        {
        }

        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            this.GetSheetCellSource(ref state).method_82(ref state, writer);
        }

        internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            this.GetSheetCellSource(ref state).method_82(ref state, writer);
        }
    }

    internal partial class NamedReference : CellReference2
    {
        /// <summary>
        /// The name's target block. Reads, binds and bytecode all go through it, and its lifetime
        /// calls follow this node's use count.
        /// </summary>
        protected readonly ArrayFormulaBlock nameTarget;

        /// <summary>
        /// Any relative axis sets 9 plus 32 or 16, depending on alternate. Any absolute axis adds
        /// flag_2|flag_4|flag_6, which is flag_4 more than SheetCellReference.
        /// </summary>
        internal NamedReference(ArgumentTypes.FunctionKind kind, ArrayFormulaBlock target, int row, bool rowRelative, int column, bool columnRelative, bool alternate) : base(kind, (FunctionFlags)((ushort)(((rowRelative || columnRelative) ? 9 | (alternate ? 32 : 16) : 0) | (ushort)((!rowRelative || !columnRelative) ? (FunctionFlags.flag_2 | FunctionFlags.flag_4 | FunctionFlags.flag_6) : FunctionFlags.None))), row, rowRelative, column, columnRelative)
        {
            this.nameTarget = target;
        }

        /// <summary>
        /// Besides the coordinates, both nodes must point to the same target instance.
        /// </summary>
        internal override bool MatchesNode(FormulaNode other)
        {
            return base.MatchesNode(other) && this.nameTarget == ((NamedReference)other).nameTarget;
        }

        public override int GetHashCode()
        {
            return Hashing.Mix2(base.GetHashCode(), this.nameTarget.GetBaseHashCode());
        }

        [SpecialName]
        internal ArrayFormulaBlock NameTarget()
        {
            return this.nameTarget;
        }

        /// <summary>
        /// method_17 is called on the target only while the use count is still 0, before
        /// base.AddRef runs, so it fires on first use. vmethod_49 pairs with this by calling Drop
        /// once the count is back to 0.
        /// </summary>
        internal override void AddRef()
        {
            if (this.GetUseCount() == 0u)
            {
                this.nameTarget.method_17();
            }
            base.AddRef();
        }

        /// <summary>
        /// The writer is initialized from the name target rather than a sheet, with the resolved
        /// row and column.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            writer.InitFromReference(this.nameTarget, this.GetRowIndex(ref state), this.GetColumnIndex(ref state));
        }

        internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            writer.InitFromReference(this.nameTarget, this.GetRowIndex(ref state), this.GetColumnIndex(ref state));
        }

        /// <summary>
        /// This and the following reads go through GetNameCellSource. Without a matching selection
        /// item, that source is the Ref error store.
        /// </summary>
        internal override int ReadCount(ref CalcEngine.EvalState state)
        {
            return this.GetNameCellSource(ref state).SortRankAtCursor(ref state);
        }

        internal override int ReadCountFlagged(ref CalcEngine.EvalState state, bool flag)
        {
            return this.GetNameCellSource(ref state).method_69(ref state, flag);
        }

        internal override int ReadNumberCount(ref CalcEngine.EvalState state, ref double value)
        {
            return this.GetNameCellSource(ref state).method_70(ref state, ref value);
        }

        internal override int ReadValueInto(ref CalcEngine.EvalState state, ref CharBuffer buffer)
        {
            return this.GetNameCellSource(ref state).method_71(ref state, ref buffer);
        }

        internal override int ReadNodeInto(ref CalcEngine.EvalState state, FormulaNode node)
        {
            return this.GetNameCellSource(ref state).method_72(ref state, node);
        }

        internal override int ReadCell(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            return this.GetNameCellSource(ref state).method_73(ref state, writer);
        }

        internal override int ReadLength(ref CalcEngine.EvalState state)
        {
            return this.GetNameCellSource(ref state).method_75(ref state);
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            this.GetNameCellSource(ref state).StoreValueAtCursor(ref state, ref slot);
        }

        /// <summary>
        /// Without a name sheet, the cell bounds are set in state and the target handles the write
        /// through method_31. This avoids GetNameCellSource, which would return the Ref error
        /// store.
        /// </summary>
        internal override void WriteBack(ref CalcEngine.EvalState state)
        {
            if (!this.HasNameSheet())
            {
                this.SetCellBounds(ref state);
                this.nameTarget.method_31(ref state);
            }
            else
            {
                this.GetNameCellSource(ref state).ApplyDirect(ref state);
            }
        }

        internal override bool ReadBool(ref CalcEngine.EvalState state)
        {
            return this.GetNameCellSource(ref state).method_76(ref state);
        }

        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            return this.GetNameCellSource(ref state).ReadNumber(ref state);
        }

        internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
        {
            // Here the value-reading kind is Reference3DValue. Other kinds push a level initialized from
            // the name target.
            if (this.GetNodeType() != ArgumentTypes.FunctionKind.Reference3DValue)
            {
                state.PopArgument();
                state.PushLevel();
                state.CurrentNode2().InitFromReference(this.nameTarget, this.GetRowIndex(ref state), this.GetColumnIndex(ref state));
            }
            else
            {
                this.GetNameCellSource(ref state).method_79(ref state);
            }
        }

        /// <summary>
        /// Follows the same split as WriteBack, with the target's method_41 handling the no-sheet
        /// case.
        /// </summary>
        internal override void StoreNumber(ref CalcEngine.EvalState state)
        {
            if (!this.HasNameSheet())
            {
                this.SetCellBounds(ref state);
                this.nameTarget.method_41(ref state);
            }
            else
            {
                this.GetNameCellSource(ref state).method_66(ref state);
            }
        }

        internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer buffer)
        {
            this.GetNameCellSource(ref state).method_81(ref state, ref buffer);
        }

        internal override FormulaNode CloneWith(NodeVisitor visitor)
        {
            return visitor.VisitNamedReference(this);
        }

        /// <summary>
        /// Unlike the base Resolve, a relative row spans count rows even while iterating: row 5
        /// with count 4 gives RowEnd 8. Column bounds start as a single column before any widening.
        /// </summary>
        internal override EvalResult Resolve(ref CalcEngine.EvalState state, int count, EvalMode mode)
        {
            int columnIndex = this.GetColumnIndex(ref state);
            state.ColumnEnd = columnIndex;
            state.ArgumentCount = columnIndex;
            state.ReferenceDepth = this.GetRowIndex(ref state);
            state.RowEnd = (this.isRowRelative ? (state.ReferenceDepth + count - 1) : state.ReferenceDepth);
            if (!state.HasErrors)
            {
                state.ExpectedArgs = 1;
                state.ParenDepth = 1;
            }
            else
            {
                // With errors, both ends grow by the current extents. ColumnEnd 2 with
                // ExpectedArgs 3 becomes 4.
                state.RowEnd += state.ParenDepth - 1;
                state.ColumnEnd += state.ExpectedArgs - 1;
            }
            EvalResult result;
            // Only the target's method_40 decides acceptance. Without it the result is
            // flag_1|flag_2, as in the base Resolve.
            if (this.nameTarget.method_40(ref state, this, mode))
            {
                result = EvalResult.None;
            }
            else
            {
                result = (EvalResult.flag_1 | EvalResult.flag_2);
            }
            return result;
        }

        internal override void Visit(ref CalcEngine.EvalState state)
        {
            this.nameTarget.method_32(ref state, this.GetRowIndex(ref state), this.GetColumnIndex(ref state));
        }

        internal override ArrayFormulaBlock GetSheet()
        {
            return this.nameTarget;
        }

        /// <summary>
        /// Yields a sheet only when method_27 returns an item and that item is the same instance as
        /// method_28's. Otherwise it returns null, and ComputeRowIndex takes its rebasing path
        /// unless TargetSheet is also null.
        /// </summary>
        internal override Worksheet2 GetSheet(ref CalcEngine.EvalState state)
        {
            ExternalLink.SelectionItem item = this.nameTarget.method_27();
            Worksheet2 result;
            if (item != null && item == this.nameTarget.method_28())
            {
                result = item.method_9();
            }
            else
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Ignores the sheet argument and applies the same item test, so CreateLocation returns
        /// null when no name sheet exists.
        /// </summary>
        internal override Worksheet2 ResolveSheet(Worksheet2 sheet)
        {
            ExternalLink.SelectionItem item = this.nameTarget.method_27();
            Worksheet2 result;
            if (item != null && item == this.nameTarget.method_28())
            {
                result = item.method_9();
            }
            else
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// The same test as GetSheet and GetNameCellSource. WriteBack and StoreNumber use it to
        /// pick their branch.
        /// </summary>
        internal bool HasNameSheet()
        {
            ExternalLink.SelectionItem item = this.nameTarget.method_27();
            return item != null && item == this.nameTarget.method_28();
        }

        /// <summary>
        /// The base runs first. The target is dropped only when the use count has fallen to 0,
        /// matching the first-use call in AddRef.
        /// </summary>
        internal override void vmethod_49(CalcEngine engine)
        {
            base.vmethod_49(engine);
            if (this.GetUseCount() == 0u)
            {
                this.nameTarget.Drop();
            }
        }

        /// <summary>
        /// The base cell text follows only when method_42 returns true. The base is called with a
        /// null parent, as RangeNode does for its operands, while this method writes the prefix and
        /// suffix itself.
        /// </summary>
        internal override void WriteFormulaText(ref CalcEngine.EvalState state, FormulaNode parent, ref CharBuffer buffer)
        {
            WritePrefix(parent, ref buffer);
            if (this.nameTarget.method_42(ref state, ref buffer))
            {
                base.WriteFormulaText(ref state, null, ref buffer);
            }
            WriteSuffix(parent, ref buffer);
        }

        /// <summary>
        /// Unlike the base encoding, deferred state is never considered, so the kind is not
        /// shifted. The name target is written between the kind and the row word, and a failed
        /// limit check emits the target as a constant instead of calling EmitPrologue.
        /// </summary>
        internal override void WriteBytecode(ref CalcEngine.EvalState state)
        {
            int rowValue = this.row;
            int columnValue = this.column;
            if (ToTokenIndex(ref rowValue, 65535, state.TokenWriter.int_1, this.isRowRelative, state.get_RowSeed(), false) && ToTokenIndex(ref columnValue, 255, state.TokenWriter.lastAddressableColumn, this.isColumnRelative, state.get_ColumnSeed(), false))
            {
                state.TokenWriter.WriteKind(this.GetNodeType());
                state.TokenWriter.method_4(this.nameTarget);
                state.TokenWriter.WriteUInt16(rowValue);
                if (this.isRowRelative)
                {
                    columnValue |= 32768;
                }
                if (this.isColumnRelative)
                {
                    columnValue |= 16384;
                }
                state.TokenWriter.WriteUInt16(columnValue);
                return;
            }
            state.EmitConstant(this.nameTarget);
        }

        /// <summary>
        /// With a matching selection item, the item supplies the store for the resolved cell.
        /// Otherwise the result of WorksheetBase.SetError for ValueError.Ref is used as the store.
        /// </summary>
        protected RunStore GetNameCellSource(ref CalcEngine.EvalState state)
        {
            ExternalLink.SelectionItem item = this.nameTarget.method_27();
            RunStore result;
            if (item != null && item == this.nameTarget.method_28())
            {
                result = item.method_2(ref state, this.GetRowIndex(ref state), this.GetColumnIndex(ref state));
            }
            else
            {
                result = WorksheetBase.SetError(ref state, ValueError.Ref);
            }
            return result;
        }
    }
}
