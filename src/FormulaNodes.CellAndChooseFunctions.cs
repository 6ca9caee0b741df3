/*
 * Evaluates a set of spreadsheet formula nodes: a four-argument binomial-distribution node and its
 * shared four-child base, binary nodes that pass two arguments to engine helpers, a
 * cell-information function selected by a text keyword, a chi-square sum over two grids, a
 * selector-driven choice node with its bytecode layout, and a position node. Each node can deliver
 * the same value through several entry points: into a ResultWriter, into a sink from pre-evaluated
 * argument slots (StoreError), into a worksheet ResultSlot, as a returned double, or pushed on the
 * value stack. Scratch writers come from PushLevel/CurrentNode2 and must be released by matching
 * PopLevel calls before the method returns. Errors travel through EvalState, so most work checks
 * HasError or IsErrorFree first and yields 0 once an error is set.
 */
using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
    internal sealed partial class FourArgumentFunction : FormulaNodes.FourArgFunctionBase
    {
        /// <summary>
        /// Arguments are read in this order: the first two as integer indexes, the third as a
        /// double and the fourth as a boolean. ReadCoordinate, ReadDouble and StoreNumber use the
        /// same sequence and differ only in where the result goes.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result)
        {
            result.SetNumber(FormulaNodes.FourArgumentFunction.ComputeDistribution(ref state, base.FirstArgument.ReadIndex(ref state), base.SecondArgument.ReadIndex(ref state), base.ThirdArgument.ReadDouble(ref state), base.FourthArgument.ReadBool(ref state)));
        }
        internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
        {
            // The four arguments were evaluated earlier into consecutive slots starting at index,
            // in argument order, so index + 3 holds the boolean flag.
            sink.SetNumber(FormulaNodes.FourArgumentFunction.ComputeDistribution(ref state, state.get_Slots()[index].method_25(ref state), state.get_Slots()[index + 1].method_25(ref state), state.get_Slots()[index + 2].EvaluateDouble(ref state), state.get_Slots()[index + 3].EvaluateBoolean(ref state)));
        }
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            slot.StoreNumberValue(ref state, FormulaNodes.FourArgumentFunction.ComputeDistribution(ref state, base.FirstArgument.ReadIndex(ref state), base.SecondArgument.ReadIndex(ref state), base.ThirdArgument.ReadDouble(ref state), base.FourthArgument.ReadBool(ref state)));
        }
        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            return FormulaNodes.FourArgumentFunction.ComputeDistribution(ref state, base.FirstArgument.ReadIndex(ref state), base.SecondArgument.ReadIndex(ref state), base.ThirdArgument.ReadDouble(ref state), base.FourthArgument.ReadBool(ref state));
        }
        internal override void StoreNumber(ref CalcEngine.EvalState state)
        {
            state.ValueStack.Push(FormulaNodes.FourArgumentFunction.ComputeDistribution(ref state, base.FirstArgument.ReadIndex(ref state), base.SecondArgument.ReadIndex(ref state), base.ThirdArgument.ReadDouble(ref state), base.FourthArgument.ReadBool(ref state)));
        }
        /// <summary>
        /// Shared by every entry point. It returns the computed value, 0.0 for results too small to
        /// be normal doubles, or 0.0 with a Num error for results that are not finite.
        /// </summary>
        internal static double ComputeDistribution(ref CalcEngine.EvalState state, int number, int trials, double probability, bool cumulative)
        {
            if (state.IsErrorFree())
            {
                // A true cumulative flag selects BinomialCdf and false selects
                // BinomialCumulativeSum.
                double value = cumulative ? DiscreteDistributions.BinomialCdf(number, trials, probability) : DiscreteDistributions.BinomialCumulativeSum(number, trials, probability);
                double magnitude = System.Math.Abs(value);
                // NaN fails this comparison just as infinity does, so both end in the Num error
                // below.
                if (magnitude <= 1.7976931348623157E+308)
                {
                    // The lower bound is the smallest normal double. A subnormal result such as
                    // 1e-310, or an exact zero, returns 0.0 and sets no error.
                    if (magnitude >= 2.2250738585072014E-308)
                    {
                        return value;
                    }
                    return 0.0;
                }
                state.set_Error(ValueError.Num);
            }
            // Also reached when an error was already set before the call; the distribution is then
            // never computed.
            return 0.0;
        }
    }

    /// <summary>
    /// Holds four child nodes and supplies the tree plumbing (child access, cloning, resolving,
    /// visiting) that four-argument functions share, leaving the value computation to subclasses.
    /// </summary>
    internal abstract class FourArgFunctionBase : FormulaNodes.ArgumentNode
    {
        protected FormulaNodes.FormulaNode FirstArgument;
        protected FormulaNodes.FormulaNode SecondArgument;
        protected FormulaNodes.FormulaNode ThirdArgument;
        protected FormulaNodes.FormulaNode FourthArgument;
        /// <summary>
        /// The node flags passed to the base are the union of all four children's flags, and 4 is
        /// passed as the argument count.
        /// </summary>
        internal FourArgFunctionBase(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FunctionFlags flags, FormulaNodes.FormulaNode first, FormulaNodes.FormulaNode second, FormulaNodes.FormulaNode third, FormulaNodes.FormulaNode fourth) : base(kind, flags, first.GetFlags() | second.GetFlags() | third.GetFlags() | fourth.GetFlags(), 4)
        {
            this.FirstArgument = first;
            this.SecondArgument = second;
            this.ThirdArgument = third;
            this.FourthArgument = fourth;
        }
        internal override FormulaNodes.FormulaNode GetChild(int index)
        {
            // Any index other than 0, 1 or 2, including an out-of-range one, maps to the fourth
            // argument.
            switch (index)
            {
                case 0: return this.FirstArgument;
                case 1: return this.SecondArgument;
                case 2: return this.ThirdArgument;
                default: return this.FourthArgument;
            }
        }
        internal override void SetChild(int index, FormulaNodes.FormulaNode node)
        {
            // Uses the same index mapping as GetChild, so any index above 2 replaces the fourth
            // argument.
            switch (index)
            {
                case 0:
                    this.FirstArgument = node;
                    break;
                case 1:
                    this.SecondArgument = node;
                    break;
                case 2:
                    this.ThirdArgument = node;
                    break;
                default:
                    this.FourthArgument = node;
                    break;
            }
        }
        internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result)
        {
            this.EvaluateQuad(ref state, result, this.FirstArgument, this.SecondArgument, this.ThirdArgument, this.FourthArgument);
        }
        /// <summary>
        /// Clones the children first; a new node is built only if at least one child changed.
        /// </summary>
        internal override FormulaNodes.FormulaNode CloneWith(FormulaNodes.NodeVisitor visitor)
        {
            FormulaNodes.FormulaNode first = this.FirstArgument.CloneWith(visitor);
            FormulaNodes.FormulaNode second = this.SecondArgument.CloneWith(visitor);
            FormulaNodes.FormulaNode third = this.ThirdArgument.CloneWith(visitor);
            FormulaNodes.FormulaNode fourth = this.FourthArgument.CloneWith(visitor);
            // Returning this when every child clone is reference-equal to the original keeps
            // unchanged subtrees unallocated.
            if (first == this.FirstArgument && second == this.SecondArgument && third == this.ThirdArgument && fourth == this.FourthArgument)
            {
                return this;
            }
            // The replacement is rebuilt through the factory from this node's type and function
            // id, so a subclass is recreated as the same function, and the result is passed
            // through visitor.Intern.
            return visitor.Intern(visitor.method_0().CallFunctionFourArgs(this.GetNodeType(), this.FunctionId(), first, second, third, fourth, visitor.Workbook()));
        }
        internal override FormulaNodes.FormulaNode.EvalResult Resolve(ref CalcEngine.EvalState state, int depth, FormulaNodes.EvalMode mode)
        {
            // The result kind from this node's own flags is combined with each child's result by
            // bitwise AND, so a restriction reported by any argument carries into the combined
            // result.
            return FormulaNodes.FormulaNode.GetResultKind(this.GetFlags()) & this.FirstArgument.Resolve(ref state, depth, mode) & this.SecondArgument.Resolve(ref state, depth, mode) & this.ThirdArgument.Resolve(ref state, depth, mode) & this.FourthArgument.Resolve(ref state, depth, mode);
        }
        internal override void Accept(CalcEngine engine)
        {
            this.method_50(engine, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, new FormulaNodes.FormulaNode[] {
                this.FirstArgument,
                this.SecondArgument,
                this.ThirdArgument,
                this.FourthArgument
            });
        }
        internal override void Visit(ref CalcEngine.EvalState state)
        {
            // The node is pushed first and the children are visited last-to-first, which puts the
            // first argument's visit after all the others.
            state.PushArgument(this);
            this.FourthArgument.Visit(ref state);
            this.ThirdArgument.Visit(ref state);
            this.SecondArgument.Visit(ref state);
            this.FirstArgument.Visit(ref state);
        }
    }

    /// <summary>
    /// Every entry point computes state.Modulus over the two arguments read as doubles; they differ
    /// only in the destination of the number.
    /// </summary>
    internal sealed class QuotientFunction : FormulaNodes.BinaryFunction
    {
        internal QuotientFunction(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode first, FormulaNodes.FormulaNode second) : base(kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, first, second)
        {
        }
        internal override int FunctionId()
        {
            return 288;
        }
        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result)
        {
            // First is read before Second, so an error raised while reading First is already in
            // the state when Second is read.
            result.SetNumber(state.Modulus(this.First.ReadDouble(ref state), this.Second.ReadDouble(ref state)));
        }
        internal override void ApplyPair(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter left, FormulaNodes.ResultWriter right, FormulaNodes.ResultSink sink)
        {
            sink.SetNumber(state.Modulus(left.EvaluateDouble(ref state), right.EvaluateDouble(ref state)));
        }
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            slot.StoreNumberValue(ref state, state.Modulus(this.First.ReadDouble(ref state), this.Second.ReadDouble(ref state)));
        }
        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            return state.Modulus(this.First.ReadDouble(ref state), this.Second.ReadDouble(ref state));
        }
        internal override void StoreNumber(ref CalcEngine.EvalState state)
        {
            state.ValueStack.Push(state.Modulus(this.First.ReadDouble(ref state), this.Second.ReadDouble(ref state)));
        }
    }

    /// <summary>
    /// Answers questions about one cell (its address, column, format, alignment prefix, lock state,
    /// width and so on) from a keyword in the first argument and an optional reference in the
    /// second.
    /// </summary>
    internal class CellFunction : FormulaNodes.VariadicFunction
    {
        /// <summary>
        /// The member order matches infoTypeNames entry by entry. WriteReference switches on the
        /// numeric position of the matched name, so both lists must be reordered together.
        /// </summary>
        private enum InfoType
        {
            Address,
            Column,
            Color,
            Contents,
            Coordinates,
            Filename,
            Format,
            Parentheses,
            Prefix,
            Protect,
            Row,
            Sheet,
            Type,
            Width
        }

        /// <summary>
        /// Keywords are looked up by position, for example "width" at index 13 selects the
        /// column-width case.
        /// </summary>
        private static CharBuffer[] infoTypeNames = new CharBuffer[]
        {
            new CharBuffer("address"),
            new CharBuffer("col"),
            new CharBuffer("color"),
            new CharBuffer("contents"),
            new CharBuffer("coord"),
            new CharBuffer("filename"),
            new CharBuffer("format"),
            new CharBuffer("parentheses"),
            new CharBuffer("prefix"),
            new CharBuffer("protect"),
            new CharBuffer("row"),
            new CharBuffer("sheet"),
            new CharBuffer("type"),
            new CharBuffer("width")
        };

        /// <summary>
        /// Created with the Volatile flag, so its result is not tied only to changes in its
        /// arguments.
        /// </summary>
        internal CellFunction(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] arguments) : base(kind, FormulaNodes.FunctionFlags.Volatile | FormulaNodes.FunctionFlags.flag_15, arguments, 125)
        {
        }
        internal override int FunctionId()
        {
            return 125;
        }
        /// <summary>
        /// Two scratch levels are pushed: the first receives the keyword text, the second the
        /// reference. Both are released by the final PopTwoLevels.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result)
        {
            state.PushLevel();
            FormulaNodes.ResultWriter infoType = state.CurrentNode2();
            infoType.method_45();
            state.PushLevel();
            FormulaNodes.ResultWriter reference = state.CurrentNode2();
            base.arguments[0].EvaluateText(ref state, ref infoType.struct98_0);
            // With only the keyword, reference becomes null and WriteReference reports NA.
            if (this.ArgumentCount() == 2)
            {
                // A numeric-returning argument is emitted and any other argument is bound, so a
                // reference keeps its reference form instead of being reduced to a value.
                if (base.arguments[1].ReturnsNumber())
                {
                    base.arguments[1].Emit(ref state, reference);
                }
                else
                {
                    base.arguments[1].BindTo(ref state, reference);
                }
                // Anything other than a single scalar reference, or a span, puts a Value error on
                // the result.
                if (!reference.IsScalarKind() || reference.IsSpanKind())
                {
                    result.method_42(ref state, ValueError.Value);
                }
            }
            else
            {
                // Only the local variable is cleared; the level pushed for it remains, so
                // PopTwoLevels still balances the two pushes.
                reference = null;
            }
            this.WriteReference(ref state, infoType.GetText(), reference, result);
            state.PopTwoLevels();
        }
        /// <summary>
        /// The keyword comes from the slot at index and the reference, when present, from index +
        /// 1; both were evaluated earlier, so nothing is emitted here.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
        {
            state.PushLevel();
            FormulaNodes.ResultWriter infoType = state.CurrentNode2();
            infoType.method_45();
            state.get_Slots()[index].WriteText(ref state, ref infoType.struct98_0);
            state.PushLevel();
            FormulaNodes.ResultWriter reference = null;
            if (this.ArgumentCount() == 2)
            {
                reference = state.get_Slots()[index + 1];
                if (!reference.IsScalarKind() || reference.IsSpanKind())
                {
                    sink.method_42(ref state, ValueError.Value);
                }
            }
            this.WriteReference(ref state, infoType.GetText(), reference, sink);
            state.PopTwoLevels();
        }
        /// <summary>
        /// Three levels are used: keyword, reference and an output writer. The output is then
        /// copied into the worksheet slot, and PopLevels(3) releases them together.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            state.PushLevel();
            FormulaNodes.ResultWriter infoType = state.CurrentNode2();
            infoType.method_45();
            state.PushLevel();
            FormulaNodes.ResultWriter reference = state.CurrentNode2();
            state.PushLevel();
            FormulaNodes.ResultWriter output = state.CurrentNode2();
            base.arguments[0].EvaluateText(ref state, ref infoType.struct98_0);
            if (this.ArgumentCount() == 2)
            {
                if (base.arguments[1].ReturnsNumber())
                {
                    base.arguments[1].Emit(ref state, reference);
                }
                else
                {
                    base.arguments[1].BindTo(ref state, reference);
                }
                if (!reference.IsScalarKind() || reference.IsSpanKind())
                {
                    output.method_42(ref state, ValueError.Value);
                }
            }
            else
            {
                reference = null;
            }
            this.WriteReference(ref state, infoType.GetText(), reference, output);
            // On success, the output is stored as a number when output.method_5 is true and
            // otherwise copied as a general cell result; on error the state's error is written to
            // the slot instead.
            if (!state.HasError())
            {
                if (output.method_5())
                {
                    slot.StoreNumberValue(ref state, output.method_14());
                }
                else
                {
                    state.WriteCellResult(ref slot, ref output.struct98_0);
                }
            }
            else
            {
                state.WriteResult(ref slot);
            }
            state.PopLevels(3);
        }
        /// <summary>
        /// Does nothing once the state carries an error. Otherwise it checks the reference in
        /// order: a missing reference, owner or worksheet gives NA; a Union2 or Reference kind
        /// gives Ref; a non-scalar gives Value; only then is the keyword dispatched.
        /// </summary>
        private void WriteReference(ref CalcEngine.EvalState state, CharBuffer infoType, FormulaNodes.ResultWriter reference, FormulaNodes.ResultSink sink)
        {
            if (!state.HasError())
            {
                if (reference != null && reference.GetOwner() != null)
                {
                    Worksheet2 worksheet = reference.GetOwner().worksheet;
                    if (worksheet != null)
                    {
                        if (reference.GetKind() != FormulaNodes.ArgumentKind.Union2 && reference.GetKind() != FormulaNodes.ArgumentKind.Reference)
                        {
                            if (reference.IsScalarKind())
                            {
                                // A SheetCell supplies its own row and column, while other scalar
                                // kinds use their top-left corner.
                                int row = (reference.GetKind() == FormulaNodes.ArgumentKind.SheetCell) ? reference.Row : reference.FirstRow;
                                int column = (reference.GetKind() == FormulaNodes.ArgumentKind.SheetCell) ? reference.Column : reference.ColStart;
                                // Searches from the end of the table. If nothing matches, the loop
                                // stops with infoIndex at -1, which falls to the default case and
                                // yields Value.
                                int infoIndex = infoTypeNames.Length;
                                while (infoIndex-- > 0 && CharBuffer.Compare(ref infoType, ref infoTypeNames[infoIndex], state.GetWorkbookCalculator()) != 0)
                                {
                                }
                                switch (infoIndex)
                                {
                                    // For a cell on a sheet other than the one held by
                                    // state.get_Formula(), the address gets a workbook and sheet
                                    // prefix, for example [Book1]Data!, before the cell address.
                                    case 0:
                                        {
                                            sink.SetText("");
                                            Worksheet2 ownerSheet = reference.GetOwner().worksheet;
                                            if (ownerSheet != null && ownerSheet != state.get_Formula())
                                            {
                                                CharBuffer prefix = CharBuffer.Empty;
                                                prefix.Append(ownerSheet.GetParentWorkbook().Name);
                                                CharBuffer sheetName = ownerSheet.SheetName();
                                                // Both names are tested before the brackets are
                                                // added, so only the raw workbook and sheet names
                                                // decide whether the prefix needs quoting.
                                                bool needsQuotes = FormulaNodes.IsInvalidNameToken(state.GetWorkbookCalculator(), ref prefix, true) || FormulaNodes.IsInvalidNameToken(state.GetWorkbookCalculator(), ref sheetName, false);
                                                prefix.Insert(0, '[');
                                                prefix.Append(']');
                                                prefix.Append(ref sheetName);
                                                if (needsQuotes)
                                                {
                                                    // The bracketed workbook and the sheet name are
                                                    // quoted together, and the '!' goes after the quoted
                                                    // part.
                                                    prefix.Quote('\'');
                                                }
                                                prefix.Append('!');
                                                sink.AppendText(ref prefix);
                                            }
                                            // The single-cell address is appended in the current
                                            // reference mode after any prefix written above.
                                            state.Book.AppendCellRange(row, column, 0, 0, true, true, false, false, state.ReferenceMode, ref sink.struct98_0);
                                            return;
                                        }
                                    case 1:
                                        // Indexes are zero-based, so internal column 2 is reported
                                        // as 3.
                                        sink.SetNumber(column + 1);
                                        return;
                                    case 2:
                                        sink.SetNumber(worksheet.FindCellAt(row, column).NumberFormat().FormatSecondSection(ref state.Render, worksheet.GetParentWorkbook()));
                                        return;
                                    case 3:
                                    case 12:
                                        // Both keywords first read the cell's value into the sink.
                                        // Other reference kinds yield Value.
                                        switch (reference.GetKind())
                                        {
                                            case FormulaNodes.ArgumentKind.SheetCell:
                                            case FormulaNodes.ArgumentKind.Union2:
                                            case FormulaNodes.ArgumentKind.SheetArea:
                                                {
                                                    reference.Accept(ref state, sink);
                                                    // For the type keyword the value is replaced by one
                                                    // letter: "l" for a Name2 value, "b" for an empty
                                                    // cell, "v" for anything else.
                                                    if (infoIndex == 12)
                                                    {
                                                        switch (sink.GetKind())
                                                        {
                                                            case FormulaNodes.ArgumentKind.Name2:
                                                                sink.SetText("l");
                                                                return;
                                                            case FormulaNodes.ArgumentKind.Empty2:
                                                                sink.SetText("b");
                                                                return;
                                                        }
                                                        sink.SetText("v");
                                                        return;
                                                    }
                                                    // For the contents keyword the cell's value is left
                                                    // in the sink as the result.
                                                    break;
                                                }
                                            default:
                                                sink.method_42(ref state, ValueError.Value);
                                                return;
                                        }
                                        break;
                                    case 4:
                                        // The result is the literal "$A:" followed by the cell
                                        // address in the current reference mode.
                                        sink.SetText("$A:");
                                        state.Book.AppendCellRange(row, column, 0, 0, true, true, false, false, state.ReferenceMode, ref sink.struct98_0);
                                        return;
                                    case 5:
                                        // A missing full name becomes an empty string. An empty
                                        // name skips the bracket step, leaving only the sheet
                                        // name.
                                        sink.struct98_0.SetText(worksheet.GetParentWorkbook().FullName ?? string.Empty);
                                        // A name that already ends in ']' is treated as bracketed
                                        // and left unchanged.
                                        if (sink.struct98_0.Length() > 0 && sink.struct98_0.CharAt(sink.struct98_0.Length() - 1) != ']')
                                        {
                                            sink.struct98_0.Append(']');
                                            int position = sink.struct98_0.Length();
                                            // Walks back from the end to the last '/', ':' or '\'.
                                            // For "C:\dir\Book.xlsx]" it stops at the last '\', so
                                            // '[' goes right after it, giving
                                            // "C:\dir\[Book.xlsx]".
                                            while (--position >= 0)
                                            {
                                                char c = sink.struct98_0.CharAt(position);
                                                if (c == '/' || c == ':' || c == '\\')
                                                {
                                                    break;
                                                }
                                            }
                                            // With no separator, position ends at -1 and the '['
                                            // is inserted at the start.
                                            sink.struct98_0.Insert(position + 1, '[');
                                        }
                                        sink.struct98_0.Append(worksheet.Name);
                                        sink.method_45();
                                        return;
                                    case 6:
                                        {
                                            sink.SetText("");
                                            // The text starts empty. If the number format cannot
                                            // write its prefix, the result becomes Value instead.
                                            if (!worksheet.FindCellAt(row, column).NumberFormat().WriteSectionPrefix(ref sink.struct98_0, ref state.Render, worksheet.GetParentWorkbook()))
                                            {
                                                sink.method_42(ref state, ValueError.Value);
                                                return;
                                            }
                                            break;
                                        }
                                    case 7:
                                        sink.SetNumber(worksheet.FindCellAt(row, column).NumberFormat().HasTrailingFill());
                                        return;
                                    case 8:
                                        sink.SetText("");
                                        // Each horizontal alignment maps to one prefix character;
                                        // alignments not listed leave the empty text.
                                        switch (worksheet.FindCellAt(row, column).HorizontalAlignment())
                                        {
                                            case HAlign.General:
                                            case HAlign.Left:
                                            case HAlign.Justify:
                                            case HAlign.Distributed:
                                                sink.struct98_0.Append('\'');
                                                return;
                                            case HAlign.Center:
                                            case HAlign.CenterAcrossSelection:
                                                sink.struct98_0.Append('^');
                                                return;
                                            case HAlign.Right:
                                                sink.struct98_0.Append('"');
                                                return;
                                            case HAlign.Fill:
                                                sink.struct98_0.Append('\\');
                                                return;
                                            default:
                                                return;
                                        }
                                    case 9:
                                        // A locked cell gives 1 and an unlocked cell gives 0.
                                        sink.SetNumber(worksheet.FindCellAt(row, column).Locked() ? 1.0 : 0.0);
                                        return;
                                    case 10:
                                        // Row numbers are reported one-based, the same way as the
                                        // column case.
                                        sink.SetNumber(row + 1);
                                        return;
                                    case 11:
                                        // Reports the worksheet's zero-based Index plus one.
                                        sink.SetNumber(worksheet.Index + 1);
                                        return;
                                    case 13:
                                        {
                                            // The stored width is divided by 262.6 and rounded
                                            // with Math.Round's default to-even rule, so a stored
                                            // 2626 gives 10.
                                            double width = worksheet.columnWidths.GetValue(column) / 262.6;
                                            sink.SetNumber(System.Math.Round(width));
                                            return;
                                        }
                                    default:
                                        sink.method_42(ref state, ValueError.Value);
                                        return;
                                }
                                return;
                            }
                            // Reached when the reference is not scalar.
                            sink.method_42(ref state, ValueError.Value);
                            return;
                        }
                        // Union2 and Reference kinds are rejected with Ref rather than Value.
                        sink.method_42(ref state, ValueError.Ref);
                        return;
                    }
                }
                // Reached when there is no reference, it has no owner, or the owner has no
                // worksheet.
                sink.method_42(ref state, ValueError.NA);
            }
        }
    }

    /// <summary>
    /// Every entry point passes the first argument as a double and the second, converted by
    /// ToLongChecked, to state.Power.
    /// </summary>
    internal sealed class PowerFunction : FormulaNodes.BinaryFunction
    {
        internal PowerFunction(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode first, FormulaNodes.FormulaNode second) : base(kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, first, second)
        {
        }
        internal override int FunctionId()
        {
            return 274;
        }
        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result)
        {
            // The second argument is converted by ToLongChecked before state.Power is called.
            result.SetNumber(state.Power(this.First.ReadDouble(ref state), state.ToLongChecked(this.Second.ReadDouble(ref state))));
        }
        internal override void ApplyPair(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter left, FormulaNodes.ResultWriter right, FormulaNodes.ResultSink sink)
        {
            sink.SetNumber(state.Power(left.EvaluateDouble(ref state), state.ToLongChecked(right.EvaluateDouble(ref state))));
        }
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            slot.StoreNumberValue(ref state, state.Power(this.First.ReadDouble(ref state), state.ToLongChecked(this.Second.ReadDouble(ref state))));
        }
        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            return state.Power(this.First.ReadDouble(ref state), state.ToLongChecked(this.Second.ReadDouble(ref state)));
        }
        internal override void StoreNumber(ref CalcEngine.EvalState state)
        {
            state.ValueStack.Push(state.Power(this.First.ReadDouble(ref state), state.ToLongChecked(this.Second.ReadDouble(ref state))));
        }
    }

    /// <summary>
    /// Every entry point passes the first argument as a double and the second, converted by
    /// ToLongChecked, to state.ChiSquareInverseRight.
    /// </summary>
    internal sealed class LogFunction : FormulaNodes.BinaryFunction
    {
        internal LogFunction(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode first, FormulaNodes.FormulaNode second) : base(kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, first, second)
        {
        }
        internal override int FunctionId()
        {
            return 275;
        }
        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result)
        {
            // Same argument handling as PowerFunction, but the pair goes to ChiSquareInverseRight.
            result.SetNumber(state.ChiSquareInverseRight(this.First.ReadDouble(ref state), state.ToLongChecked(this.Second.ReadDouble(ref state))));
        }
        internal override void ApplyPair(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter left, FormulaNodes.ResultWriter right, FormulaNodes.ResultSink sink)
        {
            sink.SetNumber(state.ChiSquareInverseRight(left.EvaluateDouble(ref state), state.ToLongChecked(right.EvaluateDouble(ref state))));
        }
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            slot.StoreNumberValue(ref state, state.ChiSquareInverseRight(this.First.ReadDouble(ref state), state.ToLongChecked(this.Second.ReadDouble(ref state))));
        }
        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            return state.ChiSquareInverseRight(this.First.ReadDouble(ref state), state.ToLongChecked(this.Second.ReadDouble(ref state)));
        }
        internal override void StoreNumber(ref CalcEngine.EvalState state)
        {
            state.ValueStack.Push(state.ChiSquareInverseRight(this.First.ReadDouble(ref state), state.ToLongChecked(this.Second.ReadDouble(ref state))));
        }
    }

    /// <summary>
    /// Compares two grids cell by cell, summing (actual - expected)^2 / expected, and passes the
    /// sum and a degrees-of-freedom count to state.Power.
    /// </summary>
    internal sealed class CellCombiner : FormulaNodes.BinaryFunction
    {
        internal CellCombiner(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode first, FormulaNodes.FormulaNode second) : base(kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, first, second)
        {
        }
        internal override int FunctionId()
        {
            return 306;
        }
        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result)
        {
            // The first argument is written straight into result, which ComputeChiSquare later
            // reads as the actual grid and then overwrites with the number.
            this.First.BindTo(ref state, result);
            state.PushLevel();
            FormulaNodes.ResultWriter expected = state.CurrentNode2();
            this.Second.BindTo(ref state, expected);
            result.SetNumber(FormulaNodes.CellCombiner.ComputeChiSquare(ref state, result, expected));
            state.PopLevel();
        }
        internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result)
        {
            this.First.Emit(ref state, result);
            state.PushLevel();
            FormulaNodes.ResultWriter expected = state.CurrentNode2();
            this.Second.Emit(ref state, expected);
            result.SetNumber(FormulaNodes.CellCombiner.ComputeChiSquare(ref state, result, expected));
            state.PopLevel();
        }
        /// <summary>
        /// PrepareArguments leaves the actual grid in the slot just below the current one and the
        /// expected grid in the current slot. The result replaces the actual grid, and one level is
        /// popped.
        /// </summary>
        internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
        {
            if (PrepareArguments(ref state, false))
            {
                FormulaNodes.ResultWriter actual = state.get_Slots()[state.get_SlotIndex() - 1];
                actual.SetNumber(FormulaNodes.CellCombiner.ComputeChiSquare(ref state, actual, state.get_Slots()[state.get_SlotIndex()]));
                state.PopLevel();
            }
        }
        /// <summary>
        /// Both grids default to 1x1 when GetMaxDimensions reports nothing larger. The actual grid
        /// must have more than one cell and the same cell count as the expected grid; otherwise the
        /// result is NA.
        /// </summary>
        internal static double ComputeChiSquare(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter actual, FormulaNodes.ResultWriter expected)
        {
            int actualRows = 1;
            int actualColumns = 1;
            actual.GetMaxDimensions(ref actualRows, ref actualColumns);
            int expectedRows = 1;
            int expectedColumns = 1;
            expected.GetMaxDimensions(ref expectedRows, ref expectedColumns);
            if ((actualRows > 1 || actualColumns > 1) && actualRows * actualColumns == expectedRows * expectedColumns)
            {
                // Two scratch levels hold the current actual and expected cells during the walk.
                // They are popped before the result is returned.
                state.PushTwoLevels();
                FormulaNodes.ResultWriter actualCell = state.get_Slots()[state.get_SlotIndex() - 1];
                FormulaNodes.ResultWriter expectedCell = state.CurrentNode2();
                double sum = 0.0;
                // With equal shapes the cells pair by position. Otherwise they pair in row-major
                // order, so a 2x3 actual against a 3x2 expected still lines up six cells.
                bool sameShape = actualRows == expectedRows && actualColumns == expectedColumns;
                int count = 0;
                for (int i = 0; i < actualColumns; i++)
                {
                    for (int j = 0; j < actualRows; j++)
                    {
                        actual.VisitAt(ref state, j, i, actualCell);
                        if (sameShape)
                        {
                            expected.VisitAt(ref state, j, i, expectedCell);
                        }
                        else
                        {
                            // Example: actual 2x3, expected 3x2, j = 1, i = 2 gives linear index
                            // 5, which is expected row 2, column 1.
                            int linearIndex = j * actualColumns + i;
                            expected.VisitAt(ref state, linearIndex / expectedColumns, linearIndex % expectedColumns, expectedCell);
                        }
                        // Pairs where either cell fails method_5 are skipped and not counted.
                        if (actualCell.method_5() && expectedCell.method_5())
                        {
                            double expectedValue = expectedCell.method_14();
                            // Example: actual 12 and expected 10 add 4 / 10 = 0.4 to the sum.
                            if (expectedValue != 0.0)
                            {
                                double difference = actualCell.method_14() - expectedValue;
                                sum += difference * difference / expectedValue;
                                count++;
                            }
                            else
                            {
                                // A zero expected value sets Div0 but the loop goes on through the
                                // remaining cells.
                                state.set_Error(ValueError.Div0);
                            }
                        }
                    }
                }
                state.PopTwoLevels();
                if (count != 0)
                {
                    // Example: a 3x1 grid gives max(2,1) * max(0,1) = 2, and a 3x4 grid gives 2 *
                    // 3 = 6.
                    int degreesOfFreedom = System.Math.Max(actualRows - 1, 1) * System.Math.Max(actualColumns - 1, 1);
                    return state.Power(sum, degreesOfFreedom);
                }
                // No usable pairs at all gives Div0 on the actual writer.
                actual.method_42(ref state, ValueError.Div0);
                return 0.0;
            }
            actual.method_42(ref state, ValueError.NA);
            return 0.0;
        }
    }

    /// <summary>
    /// Evaluates the selector to a 1-based choice and then evaluates only the chosen argument. The
    /// array path in Emit is the exception and evaluates every choice.
    /// </summary>
    internal sealed class ChooseFunction : FormulaNodes.VariadicFunction
    {
        internal ChooseFunction(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] arguments) : base(kind, FormulaNodes.FunctionFlags.None | FormulaNodes.ChooseFunction.CommonFlags(arguments) | FormulaNodes.FunctionFlags.flag_15, arguments, 100)
        {
        }
        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result)
        {
            // ReadIndexRange limits the index to 1 through ArgumentCount() - 1. For a selector, a,
            // b, c that is 1..3, and a selector of 2 binds b.
            int index = base.arguments[0].ReadIndexRange(ref state, 1, this.ArgumentCount() - 1);
            if (!state.HasError())
            {
                base.arguments[index].BindTo(ref state, result);
            }
        }
        internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
        {
            // Pre-evaluated slots are laid out as selector at index followed by the choices, so
            // the chosen value sits at index + choice.
            FormulaNodes.ResultWriter selector = state.get_Slots()[index];
            int choice = selector.EvaluateIndexInRange(ref state, 1, this.ArgumentCount() - 1);
            if (!state.HasError())
            {
                // When the sink is the selector's own slot, the chosen value is copied into it
                // with CopyFrom instead of being passed through Accept.
                if (sink == selector)
                {
                    selector.CopyFrom(ref state, state.get_Slots()[index + choice], false);
                }
                else
                {
                    state.get_Slots()[index + choice].Accept(ref state, sink);
                }
                if (sink.method_3())
                {
                    sink.method_56();
                    return;
                }
            }
            else
            {
                // An out-of-range or failing selector passes the state's error to the sink through
                // method_1.
                sink.method_1(state.get_Error());
            }
        }
        internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result)
        {
            FormulaNodes.FormulaNode selector = base.arguments[0];
            selector.Emit(ref state, result);
            if (state.IsErrorFree())
            {
                // When method_58 returns false the selector is a single index and only the chosen
                // argument is emitted, into the same result writer.
                if (!this.method_58(ref state, selector, result))
                {
                    int index = result.EvaluateIndexInRange(ref state, 1, this.ArgumentCount() - 1);
                    if (!state.HasError())
                    {
                        base.arguments[index].Emit(ref state, result);
                        return;
                    }
                }
                else
                {
                    // Otherwise every choice is emitted into its own level and EvaluateRangeArgs
                    // combines them from start. The ArgumentCount() - 1 pushed levels are then
                    // released together.
                    int start = state.get_SlotIndex();
                    for (int i = 1; i < this.ArgumentCount(); i++)
                    {
                        state.PushLevel();
                        FormulaNodes.ResultWriter choice = state.CurrentNode2();
                        FormulaNodes.FormulaNode argument = base.arguments[i];
                        argument.Emit(ref state, choice);
                        this.method_58(ref state, argument, choice);
                        // An error in one choice is stored in that choice's writer and cleared, so
                        // the remaining choices are still evaluated.
                        if (state.HasError())
                        {
                            state.CurrentNode2().method_41(ref state);
                            state.ClearError();
                        }
                    }
                    this.EvaluateRangeArgs(ref state, start);
                    state.PopLevels(this.ArgumentCount() - 1);
                }
            }
        }
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            int index = base.arguments[0].ReadIndexRange(ref state, 1, this.ArgumentCount() - 1);
            if (!state.HasError())
            {
                base.arguments[index].ReadCoordinate(ref state, ref slot);
                return;
            }
            state.WriteResult(ref slot);
        }
        internal override void WriteBack(ref CalcEngine.EvalState state)
        {
            // Unlike the other paths this reads a plain index and checks the range here. Out of
            // range sets Value and, if the iteration counts all values, writes an empty entry.
            int index = base.arguments[0].ReadIndex(ref state);
            if (index >= 1 && index < this.ArgumentCount())
            {
                base.arguments[index].WriteBack(ref state);
                return;
            }
            state.set_Error(ValueError.Value);
            if (state.Iteration.CountsAllValues())
            {
                state.WriteEmpty();
            }
        }
        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            int index = base.arguments[0].ReadIndexRange(ref state, 1, this.ArgumentCount() - 1);
            if (!state.HasError())
            {
                return base.arguments[index].ReadDouble(ref state);
            }
            return 0.0;
        }
        internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
        {
            FormulaNodes.ResultWriter selector = state.CurrentNode2();
            // Nothing continues until the selector's value is available from TryVisit.
            if (selector.TryVisit(ref state))
            {
                state.PopArgument();
                int index = selector.EvaluateIndexInRange(ref state, 1, this.ArgumentCount() - 1);
                if (!state.HasError())
                {
                    state.PopLevel();
                    // The selector's level is popped before the chosen branch is visited.
                    base.arguments[index].Visit(ref state);
                }
            }
        }
        internal override void StoreNumber(ref CalcEngine.EvalState state)
        {
            int index = base.arguments[0].ReadIndexRange(ref state, 1, this.ArgumentCount() - 1);
            if (!state.HasError())
            {
                base.arguments[index].StoreNumber(ref state);
            }
        }
        internal override void Accept(CalcEngine engine)
        {
            this.method_50(engine, FormulaNodes.FunctionFlags.None | FormulaNodes.ChooseFunction.CommonFlags(base.arguments) | FormulaNodes.FunctionFlags.flag_15, base.arguments);
        }
        internal override void Visit(ref CalcEngine.EvalState state)
        {
            state.PushArgument(this);
            // Only the selector is visited here. The chosen branch is visited later in
            // EvaluateInPlace.
            base.arguments[0].Visit(ref state);
        }
        /// <summary>
        /// Writes the selector, a choose attribute carrying a table of 16-bit offsets, each choice
        /// followed by a skip attribute, and finally the function token. Skip targets are patched
        /// once the end position is known.
        /// </summary>
        internal override void Compile(ref CalcEngine.EvalState state, FormulaNodes.CodeSink sink)
        {
            int count = this.ArgumentCount();
            // Scratch is used as temporary storage for skip positions, one char per choice, and is
            // cut back to scratchStart at the end, so nested compiles keep their own regions.
            int scratchStart = state.Scratch.Length();
            state.Scratch.SetLength(scratchStart + count);
            base.arguments[0].WriteBytecode(ref state);
            state.Writer.WriteKind(FormulaNodes.ArgumentTypes.FunctionKind.Attribute);
            state.Writer.WriteFlags(FormulaNodes.ArgumentTypes.InstructionFlags.AttributeChoose);
            // The attribute holds the number of choices, so choosing among a, b, c writes 3.
            state.Writer.WriteUInt16(count - 1);
            int tableStart = state.Writer.GetPosition();
            // The table has one entry per choice plus a final entry. Its entries are offsets from
            // tableStart, so with three choices the first choice starts at offset 8.
            state.Writer.WriteZeros(count * 2);
            for (int i = 1; i < count; i++)
            {
                // Fills the table entry for choice i with the position where that choice's
                // bytecode begins.
                state.Writer.WriteUInt16At(state.Writer.GetPosition() - tableStart, tableStart + (i - 1) * 2);
                base.arguments[i].WriteBytecode(ref state);
                // The sink's attribute is written only after the last choice's bytecode, before
                // its skip.
                if (i + 1 == count && sink != null)
                {
                    sink.WriteAttribute(ref state);
                }
                state.Writer.WriteKind(FormulaNodes.ArgumentTypes.FunctionKind.Attribute);
                state.Writer.WriteFlags(FormulaNodes.ArgumentTypes.InstructionFlags.Skip);
                // Records where the skip's two-byte operand will go; the zero placeholder is
                // filled in after the function token is written.
                state.Scratch.SetCharAt(scratchStart + i - 1, (char)state.Writer.GetPosition());
                state.Writer.WriteZeros(2);
            }
            // The final table entry marks the position just after the last skip.
            state.Writer.WriteUInt16At(state.Writer.GetPosition() - tableStart, tableStart + (count - 1) * 2);
            state.Writer.WriteKind(this.GetNodeType());
            // The function token carries the total argument count, selector included.
            state.Writer.WriteByte(count);
            state.Writer.WriteUInt16(this.FunctionId());
            int end = state.Writer.GetPosition();
            for (int j = 1; j < count; j++)
            {
                int skipPosition = state.Scratch.CharAt(scratchStart + j - 1);
                // Each skip operand becomes end - skipPosition - 3. For example a placeholder at
                // 40 with end at 50 is set to 7.
                state.Writer.WriteUInt16At(end - skipPosition - 3, skipPosition);
            }
            state.Scratch.SetLength(scratchStart);
        }
        /// <summary>
        /// Only flag_18 is kept, and only when every choice argument has it. The node claims that
        /// property only if each branch would have it. arguments[1] is read without a check, so at
        /// least one choice is assumed.
        /// </summary>
        private static FormulaNodes.FunctionFlags CommonFlags(FormulaNodes.FormulaNode[] arguments)
        {
            FormulaNodes.FunctionFlags flags = arguments[1].GetFlags();
            for (int i = 2; i < arguments.Length; i++)
            {
                flags &= arguments[i].GetFlags();
            }
            return flags & FormulaNodes.FunctionFlags.flag_18;
        }
    }

    internal sealed partial class RowFunction : FormulaNodes.VariadicFunction
    {
        /// <summary>
        /// With no arguments, Number is added to the node flags.
        /// </summary>
        internal RowFunction(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] arguments) : base(kind, (FormulaNodes.FunctionFlags)(16 | (ushort)((arguments.Length == 0) ? FormulaNodes.FunctionFlags.Number : FormulaNodes.FunctionFlags.None) | 16384), arguments, 9)
        {
        }
        /// <summary>
        /// Binding and emitting give the same result, so BindTo delegates to Emit.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result)
        {
            this.Emit(ref state, result);
        }
        internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result)
        {
            // With no arguments the position comes from the evaluating cell or from the calling
            // array's bounds.
            if (this.ArgumentCount() == 0)
            {
                if (this.ReturnsNumber())
                {
                    CellRange source;
                    // When evalCursor.method_45 is true there is no caller, and the range is built
                    // from the current row.
                    object caller = state.evalCursor.method_45() ? null : state.evalCursor.FormulaAtCursor();
                    FormulaNodes.ArrayProvider provider = caller as FormulaNodes.ArrayProvider;
                    if (provider != null)
                    {
                        source = provider.GetBounds();
                    }
                    else
                    {
                        source = new CellRange(0, state.CurrentRow());
                    }
                    // Fills a one-row grid with one-based numbers starting after
                    // source.FirstColumn(); a first column of 2 spanning three columns gives 3, 4,
                    // 5.
                    int count = source.ColumnCount();
                    Matrix2 values = result.EnsureNumberGrid(1, count);
                    for (int i = 0; i < count; i++)
                    {
                        values.method_2(0, i, source.FirstColumn() + i + 1);
                    }
                    return;
                }
                // Without an array result the number is the zero-based current row plus one.
                result.SetNumber(state.CurrentRow() + 1);
                return;
            }
            else
            {
                // With an argument, it is emitted into result and FillSeries then turns it into
                // the series of positions, passing ReturnsNumber() as its last argument.
                base.arguments[0].Emit(ref state, result);
                result.FillSeries(ref state, false, this.ReturnsNumber());
            }
        }
    }
}
