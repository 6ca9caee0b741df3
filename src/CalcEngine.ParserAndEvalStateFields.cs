/*
 * Turns formula tokens into a tree of formula nodes and holds the per-evaluation state those nodes
 * use. CellLocation parses by precedence climbing: TryParseHighestPrecedence starts at level 7,
 * each TryParsePrecedence level hands lower levels down until level 0 calls ReduceToken for a
 * single operand, and each parsed operand is pushed on opStack at argIndex, with binary operators
 * folding the top two entries into one. TryReadToken and TryReadStringLiteral fill operandKind,
 * referenceParser and struct103_1, which ReduceToken, EmitReference and EmitNameReference then
 * read. LocationKey maps operator kinds to their symbols and roles. EvalContext owns one
 * EvalState, whose constructor gives its fields starting values and whose accessors expose
 * cursors, row bases, a recursion guard and a lazily built number format.
 */
using System;
using System.Collections.Generic;
using FunctionKind = FormulaNodes.ArgumentTypes.FunctionKind;

internal sealed partial class CalcEngine : CalcBase
{
    internal partial struct CellLocation
    {
        /// <summary>
        /// Parses one operand starting at the token in operandKind and pushes its node onto opStack
        /// at ++argIndex. For most kinds it then calls ReadOperator so the caller sees the next
        /// operator. It returns false for any token that cannot begin an operand, and also when a
        /// sub-step fails.
        /// </summary>
        internal Boolean ReduceToken()
        {
            switch (operandKind)
            {
                case FunctionKind.OpenParenthesis:
                {
                    // Inside parentheses isArray is cleared and the mode is set to Suspended. The
                    // outer values and opCount are saved here and put back whether or not the
                    // inner parse succeeds.
                    Boolean savedIsArray = isArray;
                    ParseMode savedMode = activeParseMode;
                    Int32 savedOpCount = opCount;
                    isArray = false;
                    activeParseMode = ParseMode.Suspended;
                    // The whole inner expression is parsed from the highest level and must stop on
                    // a close parenthesis, so text such as (1+2 with nothing after it fails here.
                    Boolean closed = ReadNextToken() && TryParseHighestPrecedence() && operandKind == FunctionKind.CloseParenthesis;
                    isArray = savedIsArray;
                    activeParseMode = savedMode;
                    if (closed)
                    {
                        // The inner result replaces the top entry, wrapped in ParenthesisNode, so
                        // the grouping stays in the tree; FlushEndOp gets the opCount from before
                        // the parenthesis.
                        opStack[argIndex] = new FormulaNodes.ParenthesisNode(opStack[argIndex]);
                        FlushEndOp(savedOpCount);
                        FlushCurrentOp();
                        return ReadOperator();
                    }
                    return false;
                }
                case FunctionKind.OpenBrace:
                    // An array constant is read whole by ReadArrayConstant before the next
                    // operator is looked for.
                    return ReadArrayConstant() && ReadOperator();
                case FunctionKind.CloseParenthesis:
                case FunctionKind.ListSeparator:
                    // When isArray is set, a separator or close parenthesis where an operand was
                    // expected stands for an empty operand. A blank node is pushed and the token
                    // is left unread so the caller handles it; without isArray the token is an
                    // error.
                    if (isArray)
                    {
                        opStack[++argIndex] = compiler.BlankNode;
                        FlushCurrentShift();
                        return true;
                    }
                    return false;
                case FunctionKind.NameReference:
                    EmitNameReference();
                    FlushCurrentShift();
                    return ReadOperator();
                case FunctionKind.String:
                    // The string's text comes from struct103_1, the span TryReadStringLiteral
                    // leaves after removing the quotes.
                    opStack[++argIndex] = compiler.CreateStructRefFromRange(ref struct103_1, document);
                    FlushCurrentShift();
                    return ReadOperator();
                case FunctionKind.ErrorConstant:
                {
                    FormulaNodes.FormulaNode errorNode;
                    // The Ref error value gets a new ErrorValueNode of kind ReferenceError; any
                    // other error value comes from compiler.GetError.
                    if (errorValue != SpreadsheetGear.ValueError.Ref)
                    {
                        errorNode = compiler.GetError(errorValue);
                    }
                    else
                    {
                        errorNode = new FormulaNodes.ErrorValueNode(FunctionKind.ReferenceError);
                    }
                    opStack[++argIndex] = errorNode;
                    FlushCurrentShift();
                    return ReadOperator();
                }
                case FunctionKind.Boolean:
                    opStack[++argIndex] = compiler.GetBool(boolValue);
                    FlushCurrentShift();
                    return ReadOperator();
                case FunctionKind.Integer:
                    // numberValue is cast to Int32, so any fraction is dropped; 3.0 becomes 3.
                    opStack[++argIndex] = compiler.GetInt((Int32)numberValue);
                    FlushCurrentShift();
                    return ReadOperator();
                case FunctionKind.Number:
                    opStack[++argIndex] = new FormulaNodes.NumberNode(numberValue);
                    FlushCurrentShift();
                    return ReadOperator();
                case FunctionKind.Function:
                case FunctionKind.FunctionVar:
                    // Function tokens return ParseExpression's result directly, with no
                    // FlushCurrentShift or ReadOperator in this method.
                    return ParseExpression();
                case FunctionKind.Name:
                case FunctionKind.NameX:
                    // Names go through ReadOperand(false), and its failure ends the parse.
                    if (!ReadOperand(false))
                    {
                        return false;
                    }
                    FlushCurrentShift();
                    return ReadOperator();
                case FunctionKind.Reference:
                case FunctionKind.Area:
                case FunctionKind.Reference3D:
                case FunctionKind.Area3D:
                case FunctionKind.ReferenceError3D:
                    if (!EmitReference())
                    {
                        return false;
                    }
                    FlushCurrentShift();
                    return ReadOperator();
                default:
                    return false;
            }
        }

        /// <summary>
        /// Pushes one node for the reference held in referenceParser.struct96_0. Row and column
        /// values are first adjusted according to each cell's flags. The factory is then chosen by
        /// operandKind: the plain and Area kinds are tied to contextCell, and the 3D kinds to the
        /// block from TryAddReference.
        /// </summary>
        internal Boolean EmitReference()
        {
            FormulaNodes.ArrayFormulaBlock block;
            if (!TryAddReference(out block))
            {
                return false;
            }
            if (operandKind != FunctionKind.ReferenceError3D)
            {
                Int32 row = referenceParser.struct96_0.Top();
                Int32 column = referenceParser.struct96_0.FirstColumn();
                // When the start cell is Marked, columnBase is subtracted from the row and the
                // result is masked with 1048575, so a negative difference wraps into 0..1048575.
                // For example, row 2 with columnBase 5 gives -3 & 1048575 = 1048573.
                if (referenceParser.struct96_0.startCell.Marked())
                {
                    row = (row - columnBase) & 1048575;
                }
                // Likewise a Pinned start cell has columnOffset subtracted from its column, masked
                // with 16383; column 1 with columnOffset 4 gives 16381.
                if (referenceParser.struct96_0.startCell.Pinned())
                {
                    column = (column - columnOffset) & 16383;
                }
                if (operandKind == FunctionKind.Reference)
                {
                    // The same Marked and Pinned flags that chose the adjustments are passed to
                    // the factory together with the adjusted values.
                    opStack[++argIndex] = compiler.CreateReference(FunctionKind.Reference, contextCell, row, referenceParser.struct96_0.startCell.Marked(), column, referenceParser.struct96_0.startCell.Pinned(), isArrayFormula);
                }
                else if (operandKind == FunctionKind.Reference3D)
                {
                    opStack[++argIndex] = compiler.CreateCellRef(operandKind, block, row, referenceParser.struct96_0.startCell.Marked(), column, referenceParser.struct96_0.startCell.Pinned(), isArrayFormula);
                }
                else
                {
                    // For areas the end cell gets the same adjustment from its own flags,
                    // independent of the start cell's.
                    Int32 lastRow = referenceParser.struct96_0.Bottom();
                    Int32 lastColumn = referenceParser.struct96_0.LastColumn();
                    if (referenceParser.struct96_0.endCell.Marked())
                    {
                        lastRow = (lastRow - columnBase) & 1048575;
                    }
                    if (referenceParser.struct96_0.endCell.Pinned())
                    {
                        lastColumn = (lastColumn - columnOffset) & 16383;
                    }
                    // Area uses contextCell. Area3D, the only other kind that reaches this branch
                    // from ReduceToken, uses the block.
                    opStack[++argIndex] = operandKind == FunctionKind.Area
                        ? compiler.MakeReferenceNode(operandKind, contextCell, row, referenceParser.struct96_0.startCell.Marked(), column, referenceParser.struct96_0.startCell.Pinned(), lastRow, referenceParser.struct96_0.endCell.Marked(), lastColumn, referenceParser.struct96_0.endCell.Pinned(), formulaMode)
                        : compiler.MakeNameNode(operandKind, block, row, referenceParser.struct96_0.startCell.Marked(), column, referenceParser.struct96_0.startCell.Pinned(), lastRow, referenceParser.struct96_0.endCell.Marked(), lastColumn, referenceParser.struct96_0.endCell.Pinned(), formulaMode);
                }
            }
            else
            {
                // A 3D reference error keeps only its block; no row or column is read.
                opStack[++argIndex] = new FormulaNodes.SheetErrorNode(operandKind, block);
            }
            return true;
        }

        /// <summary>
        /// Entry point for a full expression: the climb starts at level 7 and walks down to level
        /// 0.
        /// </summary>
        internal Boolean TryParseHighestPrecedence()
        {
            return TryParsePrecedence(7);
        }

        /// <summary>
        /// Checks the left operand at argIndex and the right one at argIndex + 1, as they sit after
        /// a binary operator has decremented argIndex. Both must report IsVolatile, and the
        /// non-short-circuit &amp; evaluates both calls.
        /// </summary>
        internal Boolean AreOperandsReferences()
        {
            return opStack[argIndex].IsVolatile() & opStack[argIndex + 1].IsVolatile();
        }

        /// <summary>
        /// Sets the parse state that smethod_2 sees for an operator's operands. Intersect, Union
        /// and Range ask for ArgumentKind.Reference; any other operator asks for const_9 unless
        /// const_13 is already expected. In both cases allowImplicit is ORed into hasResult, and
        /// callers save and restore both fields around this call.
        /// </summary>
        private void UpdateStateFor(FunctionKind kind)
        {
            switch (kind)
            {
                case FunctionKind.Intersect:
                case FunctionKind.Union:
                case FunctionKind.Range:
                    hasResult |= allowImplicit;
                    expectedArgKind = ArgumentKind.Reference;
                    break;
                default:
                    if (expectedArgKind != ArgumentKind.const_13)
                    {
                        hasResult |= allowImplicit;
                        expectedArgKind = ArgumentKind.const_9;
                    }
                    break;
            }
        }

        /// <summary>
        /// Parses one precedence level. If the current token is an operator at this level, it is
        /// treated as a prefix and its operand is parsed at the same level, so stacked prefixes
        /// such as - - 1 nest. Otherwise a lower level is parsed (ReduceToken at level 0), and the
        /// loop then folds each binary operator of this level with a right operand from the lower
        /// level, applying Percent as a postfix.
        /// </summary>
        internal Boolean TryParsePrecedence(Int32 level)
        {
            if (currentPrecedence == level)
            {
                // op and opCount are captured before ReadNextToken moves past the operator.
                FunctionKind op = operandKind;
                Int32 count = opCount;
                if (ReadNextToken() && TryParsePrecedence(level))
                {
                    ArgumentKind savedKind = expectedArgKind;
                    Boolean savedHasResult = hasResult;
                    UpdateStateFor(op);
                    // The operand is converted under the operator's state from UpdateStateFor,
                    // then the saved state is put back so later tokens are unaffected.
                    FormulaNodes.FormulaNode.smethod_2(ref this, ref opStack[argIndex]);
                    hasResult = savedHasResult;
                    expectedArgKind = savedKind;
                    FormulaNodes.FormulaNode operand = opStack[argIndex];
                    if (op == FunctionKind.UnaryMinus)
                    {
                        // Negating a literal is folded where possible. A positive NumberNode with
                        // count 0 is negated in place, so -5 yields one NumberNode holding -5,
                        // while a NumberNode holding 0 or less is wrapped in NegateNode.
                        Boolean wrap = true;
                        if (count == 0 && operand is FormulaNodes.NumberNode)
                        {
                            FormulaNodes.NumberNode number = (FormulaNodes.NumberNode)operand;
                            if (number.Number() > 0d)
                            {
                                number.SetNumber(-number.Number());
                                wrap = false;
                            }
                        }
                        else if (operand is FormulaNodes.NumberConstant)
                        {
                            // A NumberConstant with Code 0 is left unwrapped, since negating zero
                            // gives the same value. With count 0, a nonzero Code becomes a new
                            // NumberNode, so Code 3 gives NumberNode(-3); otherwise the constant
                            // is wrapped.
                            FormulaNodes.NumberConstant constant = (FormulaNodes.NumberConstant)operand;
                            if (constant.Code() == 0)
                            {
                                wrap = false;
                            }
                            else if (count == 0)
                            {
                                operand = new FormulaNodes.NumberNode(-constant.Code());
                                wrap = false;
                            }
                        }
                        if (wrap)
                        {
                            operand = new FormulaNodes.NegateNode(operand);
                        }
                    }
                    else
                    {
                        // Any other prefix operator at this level becomes a UnaryPlusNode; only
                        // UnaryMinus is tested for.
                        operand = new FormulaNodes.UnaryPlusNode(operand);
                    }
                    opStack[argIndex] = operand;
                    // FlushShift gets the opCount from before the operator.
                    FlushShift(count);
                    return true;
                }
                return false;
            }
            // Left operand: level 0 reads a single operand through ReduceToken, and higher levels
            // recurse one level down.
            if (level == 0 ? ReduceToken() : TryParsePrecedence(level - 1))
            {
                while (currentPrecedence == level)
                {
                    // Percent is the only operator in this loop that has no right operand.
                    if (operandKind != FunctionKind.Percent)
                    {
                        FunctionKind op = operandKind;
                        Int32 count = opCount;
                        // The right operand is parsed at the next lower level, never at this one,
                        // so a-b-c groups as (a-b)-c.
                        if (!ReadNextToken() || !(level == 0 ? ReduceToken() : TryParsePrecedence(level - 1)))
                        {
                            return false;
                        }
                        ArgumentKind savedKind = expectedArgKind;
                        Boolean savedHasResult = hasResult;
                        UpdateStateFor(op);
                        FormulaNodes.FormulaNode.smethod_2(ref this, ref opStack[argIndex]);
                        // Both operands are converted, right first and then left. Decrementing
                        // argIndex between the calls leaves the left operand at argIndex and the
                        // right at argIndex + 1, and the result overwrites the left slot, so two
                        // entries become one.
                        argIndex--;
                        FormulaNodes.FormulaNode.smethod_2(ref this, ref opStack[argIndex]);
                        hasResult = savedHasResult;
                        expectedArgKind = savedKind;
                        // Each operator kind is built by its own compiler factory or node type,
                        // most of them also given argIndex; a kind with no case fails the parse.
                        switch (op)
                        {
                            case FunctionKind.Add:
                                opStack[argIndex] = compiler.MakeBinaryOperator(opStack[argIndex], opStack[argIndex + 1], argIndex);
                                break;
                            case FunctionKind.Subtract:
                                opStack[argIndex] = compiler.CreateProduct(opStack[argIndex], opStack[argIndex + 1], argIndex);
                                break;
                            case FunctionKind.Multiply:
                                opStack[argIndex] = compiler.CreateDoubleComparison(opStack[argIndex], opStack[argIndex + 1], argIndex);
                                break;
                            case FunctionKind.Divide:
                                opStack[argIndex] = compiler.MakeCompareNode(opStack[argIndex], opStack[argIndex + 1], argIndex);
                                break;
                            case FunctionKind.Power:
                                opStack[argIndex] = compiler.CreateExponent(opStack[argIndex], opStack[argIndex + 1], argIndex);
                                break;
                            case FunctionKind.Concatenate:
                                // Concatenate first calls ResolveArrayRange on the two entries
                                // starting at argIndex.
                                compiler.ResolveArrayRange(argIndex, 2);
                                opStack[argIndex] = new FormulaNodes.ConcatenateNode(opStack[argIndex], opStack[argIndex + 1]);
                                break;
                            case FunctionKind.LessThan:
                                opStack[argIndex] = compiler.CreateGenericComparison<FormulaNodes.LessThanPredicate>(FunctionKind.LessThan, opStack[argIndex], opStack[argIndex + 1], argIndex);
                                break;
                            case FunctionKind.LessOrEqual:
                                opStack[argIndex] = compiler.CreateGenericComparison<FormulaNodes.LessOrEqualPredicate>(FunctionKind.LessOrEqual, opStack[argIndex], opStack[argIndex + 1], argIndex);
                                break;
                            case FunctionKind.Equal:
                                opStack[argIndex] = compiler.CreateGenericComparison<FormulaNodes.EqualPredicate>(FunctionKind.Equal, opStack[argIndex], opStack[argIndex + 1], argIndex);
                                break;
                            case FunctionKind.GreaterOrEqual:
                                opStack[argIndex] = compiler.CreateGenericComparison<FormulaNodes.GreaterOrEqualPredicate>(FunctionKind.GreaterOrEqual, opStack[argIndex], opStack[argIndex + 1], argIndex);
                                break;
                            case FunctionKind.GreaterThan:
                                opStack[argIndex] = compiler.CreateGenericComparison<FormulaNodes.GreaterThanPredicate>(FunctionKind.GreaterThan, opStack[argIndex], opStack[argIndex + 1], argIndex);
                                break;
                            case FunctionKind.NotEqual:
                                opStack[argIndex] = compiler.CreateGenericComparison<FormulaNodes.NotEqualPredicate>(FunctionKind.NotEqual, opStack[argIndex], opStack[argIndex + 1], argIndex);
                                break;
                            case FunctionKind.Intersect:
                                // Intersect, Union and Range fail the parse unless
                                // AreOperandsReferences holds for both sides; all three nodes are
                                // built with the MemoryFunction kind.
                                if (!AreOperandsReferences())
                                {
                                    return false;
                                }
                                opStack[argIndex] = new FormulaNodes.IntersectionOperator(FunctionKind.MemoryFunction, opStack[argIndex], opStack[argIndex + 1]);
                                break;
                            case FunctionKind.Union:
                                if (!AreOperandsReferences())
                                {
                                    return false;
                                }
                                opStack[argIndex] = new FormulaNodes.BinaryOperatorNode(FunctionKind.MemoryFunction, opStack[argIndex], opStack[argIndex + 1]);
                                break;
                            case FunctionKind.Range:
                                if (!AreOperandsReferences())
                                {
                                    return false;
                                }
                                opStack[argIndex] = new FormulaNodes.RangeNode(FunctionKind.MemoryFunction, opStack[argIndex], opStack[argIndex + 1]);
                                break;
                            default:
                                return false;
                        }
                        // FlushShift gets the opCount taken before the operator was read.
                        FlushShift(count);
                    }
                    else
                    {
                        // Percent converts the top entry under its own state and wraps it in
                        // PercentNode. It then reads the next operator itself, since no operand
                        // follows, and the loop checks that operator's level.
                        ArgumentKind savedKind = expectedArgKind;
                        Boolean savedHasResult = hasResult;
                        UpdateStateFor(operandKind);
                        FormulaNodes.FormulaNode.smethod_2(ref this, ref opStack[argIndex]);
                        hasResult = savedHasResult;
                        expectedArgKind = savedKind;
                        opStack[argIndex] = new FormulaNodes.PercentNode(opStack[argIndex]);
                        FlushCurrentShift();
                        if (!ReadOperator())
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pushes a NameX node for an external name. It resolves the link, gets its block, and
        /// finds the name struct103_1 in the link's cache data or creates it as a LinkItem. Both
        /// the block and the name are registered through compiler.parseReferences.method_1.
        /// </summary>
        private void EmitNameReference()
        {
            FormulaNodes.ExternalLink link;
            // With a frame the link is found by BookName; without one, a DDE/OLE link keyed by
            // BookPath and BookName is added to the sheet state.
            if (HasFrame())
            {
                link = document.ResolveBookLink(referenceParser.BookName, false);
            }
            else
            {
                FormulaNodes.DdeOleLinkSource key = new FormulaNodes.DdeOleLinkSource(referenceParser.BookPath, referenceParser.BookName);
                link = document.GetSheetState().AddDdeLink(key);
            }
            FormulaNodes.ArrayFormulaBlock block = document.method_52().method_22(link, null, null, false);
            compiler.parseReferences.method_1(block);
            FormulaNodes.AreaReference.ItemSetDeltaRecord record = link.GetOrCreateCacheData();
            FormulaNodes.AreaReference area = record.method_21(0, referenceParser.struct103_1);
            // The name is created only when the lookup at index 0 returns null, so a repeated name
            // reuses the existing entry.
            if (area == null)
            {
                area = record.method_24(0, referenceParser.struct103_1, null, null, FormulaNodes.AreaReference.LinkedNameKind.LinkItem);
            }
            compiler.parseReferences.method_1(area);
            opStack[++argIndex] = new FormulaNodes.AreaReferenceNode(FunctionKind.NameX, block, area, null, null);
        }

        /// <summary>
        /// Looks up struct103_1 among the engine's functions and accepts only an entry whose
        /// functionId is at most 379. On success functionInfo is set and operandKind gets one of
        /// two kind codes, chosen by whether minArgs equals maxArgs.
        /// </summary>
        private Boolean TryResolveFunctionName()
        {
            FormulaNodes.FunctionBase function = CalcEngine.functionsByName.Find(referenceParser.struct103_1);
            if (function != null && function.functionId <= 379)
            {
                functionInfo = function;
                operandKind = (FunctionKind)(function.minArgs == function.maxArgs ? 33 : 34);
                return true;
            }
            return false;
        }

        private Boolean TryReadToken()
        {
            // referenceParser is reset first so nothing from the previous token carries over.
            // ParseOutcome returns 0 when no token is found, which makes this method return false.
            referenceParser = default(ReferenceParser);
            operandKind = referenceParser.ParseOutcome(GetGraph(), ref struct103_0, columnBase, columnOffset, refStyle, allowImplicit);
            if (operandKind != 0)
            {
                // In Normal result mode, a reference with a suffix that the parser has not
                // resolved, with allowSpaces off, is bound through BindSheet(contextCell) and
                // promoted: Reference becomes Reference3D, and any other kind becomes Area3D.
                if (GetResultKind() == CalcMode2.Normal && referenceParser.SuffixPresent() && !referenceParser.Resolved && !allowSpaces)
                {
                    referenceParser.BindSheet(contextCell);
                    if (operandKind == FunctionKind.Reference)
                    {
                        operandKind = FunctionKind.Reference3D;
                    }
                    else
                    {
                        operandKind = FunctionKind.Area3D;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads a quoted string starting at the opening quote in struct103_0 and leaves its text
        /// in struct103_1. A doubled quote stands for one quote character and a lone quote ends the
        /// literal. Reaching '\0' first means the literal is unterminated, and the read fails.
        /// </summary>
        private Boolean TryReadStringLiteral()
        {
            struct103_0.Advance();
            Int32 start = struct103_0.GetPosition();
            Boolean hasEscapedQuotes = false;
            while (true)
            {
                Char current = struct103_0.Current();
                if (current == '"')
                {
                    struct103_0.Advance();
                    // A quote followed by another quote is an escape, so both are consumed and
                    // scanning goes on.
                    if (struct103_0.Current() != '"')
                    {
                        break;
                    }
                    struct103_0.Advance();
                    hasEscapedQuotes = true;
                }
                else
                {
                    if (current == '\0')
                    {
                        return false;
                    }
                    struct103_0.Advance();
                }
            }
            // The span runs from just after the opening quote to just before the closing one, and
            // still holds any doubled quotes.
            struct103_1 = new FormulaCursor(ref struct103_0, start, struct103_0.GetPosition() - 1);
            if (hasEscapedQuotes)
            {
                // Escapes are collapsed into a new buffer by copying each character and skipping
                // the one that follows each quote, so a""b becomes a"b.
                CharBuffer text = CharBuffer.Empty;
                while (!struct103_1.IsEnd())
                {
                    text.Append(struct103_1.Current());
                    if (struct103_1.Current() == '"')
                    {
                        struct103_1.Advance();
                    }
                    struct103_1.Advance();
                }
                struct103_1 = new FormulaCursor(struct103_0.GetSymbols(), text);
            }
            // The limit is checked after collapsing, so a""b counts as 3 characters; more than 255
            // fails.
            if (struct103_1.Remaining() > 255)
            {
                return false;
            }
            operandKind = FunctionKind.String;
            return true;
        }

        /// <summary>
        /// Describes an operator by its symbol, its KeyMode role and its FunctionKind. The values
        /// are set once in the constructor and only read afterwards.
        /// </summary>
        internal sealed class LocationKey
        {
            private FunctionKind tokenKind;
            private String symbol;
            private KeyMode category;

            internal LocationKey(String symbol, KeyMode category, FunctionKind tokenKind)
            {
                this.symbol = symbol;
                this.category = category;
                this.tokenKind = tokenKind;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal FunctionKind TokenType()
            {
                return this.tokenKind;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal String Symbol()
            {
                return this.symbol;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal KeyMode Category()
            {
                return this.category;
            }

            /// <summary>
            /// Looks up the key by the kind's numeric value; Union is answered by the engine's
            /// formulaContext instead of by the table.
            /// </summary>
            internal static LocationKey OperatorFor(CalcEngine engine, FunctionKind kind)
            {
                if (kind != FunctionKind.Union)
                {
                    return operatorTable[(Int32)kind];
                }
                return engine.formulaContext;
            }

            /// <summary>
            /// An entry is found only when it sits at the index equal to its kind's value, so
            /// inserting or moving an entry shifts every later lookup. Index 0 and one later slot
            /// are null, and a kind past the end throws IndexOutOfRangeException.
            /// </summary>
            private static readonly LocationKey[] operatorTable = new LocationKey[]
                {
                    null,
                    new LocationKey(null, KeyMode.Operand, FunctionKind.Expression),
                    new LocationKey(null, KeyMode.Operand, FunctionKind.Table),
                    new LocationKey("+", KeyMode.Binary, FunctionKind.Add),
                    new LocationKey("-", KeyMode.Binary, FunctionKind.Subtract),
                    new LocationKey("*", KeyMode.Binary, FunctionKind.Multiply),
                    new LocationKey("/", KeyMode.Binary, FunctionKind.Divide),
                    new LocationKey("^", KeyMode.Binary, FunctionKind.Power),
                    new LocationKey("&", KeyMode.Binary, FunctionKind.Concatenate),
                    new LocationKey("<", KeyMode.Binary, FunctionKind.LessThan),
                    new LocationKey("<=", KeyMode.Binary, FunctionKind.LessOrEqual),
                    new LocationKey("=", KeyMode.Binary, FunctionKind.Equal),
                    new LocationKey(">=", KeyMode.Binary, FunctionKind.GreaterOrEqual),
                    new LocationKey(">", KeyMode.Binary, FunctionKind.GreaterThan),
                    new LocationKey("<>", KeyMode.Binary, FunctionKind.NotEqual),
                    new LocationKey(" ", KeyMode.Binary, FunctionKind.Intersect),
                    null,
                    new LocationKey(":", KeyMode.Binary, FunctionKind.Range),
                    new LocationKey("+", KeyMode.Prefix, FunctionKind.UnaryPlus),
                    new LocationKey("-", KeyMode.Prefix, FunctionKind.UnaryMinus),
                    new LocationKey("%", KeyMode.Postfix, FunctionKind.Percent)
                };

            internal enum KeyMode : int
            {
                None = 0,
                Prefix = 1,
                Postfix = 2,
                Binary = 3,
                Call = 4,
                Operand = 5,
                Grouping = 6,
            }
        }

        internal enum ParseMode : byte
        {
            None = 0,
            Primed = 1,
            /// <summary>
            /// Suspended is the mode ReduceToken sets while a parenthesized expression is parsed.
            /// </summary>
            Suspended = 2,
            Locked = 3,
        }
    }

    /// <summary>
    /// Holds one EvalState in a field. The constructor passes this object as the state's Host, so
    /// the state can reach the context that owns it.
    /// </summary>
    internal class EvalContext
    {
        internal EvalState State;

        /// <summary>The same state as State, under the name most callers use.</summary>
        internal ref EvalState StateRef => ref this.State;

        internal EvalContext Owner;

        internal EvalContext(CalcEngine engine)
        {
            this.State = new EvalState(engine, this);
        }
    }

    internal partial struct EvalState
    {
        internal RunStore.RangeCursor evalCursor;

        internal RunStore.RunCursor Cursor;

        /// <summary>
        /// Row base read by RowBase and set by SetRowBase; InitializeFrom, ResetCursor and
        /// LoadCursor set it together with RowSeed.
        /// </summary>
        private Int32 lastRowIndex;

        /// <summary>
        /// Read by CurrentRow; InitializeFrom and LoadCursor set it together with ColumnSeed, while
        /// ResetCursor leaves it unchanged.
        /// </summary>
        private Int32 currentRow;

        internal Int32 ParseDepth;

        internal Int32 ColumnCursor;

        internal Int32 RowSeed;

        internal Int32 ColumnSeed;

        internal RunningTotal runningTotal;

        private Worksheet2 activeSheet;

        private BlockNode currentReference;

        /// <summary>
        /// Items currently being processed, managed as a stack by TryPushGuard and PopGuard.
        /// </summary>
        private List<Object> recursionGuard;

        internal Int32 ReferenceDepth;

        internal Int32 ArgumentCount;

        internal Int32 RowEnd;

        internal Int32 ColumnEnd;

        internal Int32 ParenDepth;

        internal Int32 ExpectedArgs;

        internal Boolean HasErrors;

        private SpreadsheetGear.ValueError error;

        private Int32 errorOffset;

        internal Boolean IsFinal;

        internal Boolean ResultIsArray;

        internal Boolean AllowSpill;

        internal Int32 ParentIndex;

        internal Int32 LastOperatorIndex;

        internal Int32 PendingCount;

        internal Int32 SpillColumn;

        internal ReferenceState ReferenceTracking;

        internal BlockNode CurrentNode;

        private Boolean hasPendingFlag;

        private Boolean ignoreCase;

        private Boolean errorSet;

        internal const Int32 MaxDimension = 32767;

        internal readonly WorkbookContext Book;

        internal RunStore.RangeCursor conditionCursor;

        internal DateHelper dateParts;

        internal CellRange struct96_0;

        internal Worksheet2 TargetSheet;

        internal Boolean IsSuspended;

        internal readonly CalcEngine Compiler;

        internal readonly CalcEngine.EvalContext Host;

        internal FormulaNodes.IterationState Iteration;

        internal FormulaNodes.ArgumentTypes.FormulaSerializer Serializer;

        // The nodes add numbers to the running total (runningTotal) under these names as well;
        // each is runningTotal itself, by reference.
        [System.Diagnostics.CodeAnalysis.UnscopedRef]
        internal ref RunningTotal Accumulator => ref this.runningTotal;

        [System.Diagnostics.CodeAnalysis.UnscopedRef]
        internal ref RunningTotal ValueStack => ref this.runningTotal;

        [System.Diagnostics.CodeAnalysis.UnscopedRef]
        internal ref RunningTotal valueStack => ref this.runningTotal;

        [System.Diagnostics.CodeAnalysis.UnscopedRef]
        internal ref RunningTotal Stack => ref this.runningTotal;

        [System.Diagnostics.CodeAnalysis.UnscopedRef]
        internal ref RunningTotal Output => ref this.runningTotal;

        [System.Diagnostics.CodeAnalysis.UnscopedRef]
        internal ref RunningTotal ResultStack => ref this.runningTotal;

        [System.Diagnostics.CodeAnalysis.UnscopedRef]
        internal ref RunningTotal Statistics => ref this.runningTotal;

        // The date parts of a serial are read through dateParts under these names as well.
        [System.Diagnostics.CodeAnalysis.UnscopedRef]
        internal ref DateHelper DateParts => ref this.dateParts;

        [System.Diagnostics.CodeAnalysis.UnscopedRef]
        internal ref DateHelper dateHelper => ref this.dateParts;

        /// <summary>The text buffer (struct98_0), as the text functions name it.</summary>
        [System.Diagnostics.CodeAnalysis.UnscopedRef]
        internal ref CharBuffer Scratch => ref this.struct98_0;

        // The nodes write to the primary serializer under these names as well; each is Serializer
        // itself, by reference.
        [System.Diagnostics.CodeAnalysis.UnscopedRef]
        internal ref FormulaNodes.ArgumentTypes.FormulaSerializer serializer => ref this.Serializer;

        [System.Diagnostics.CodeAnalysis.UnscopedRef]
        internal ref FormulaNodes.ArgumentTypes.FormulaSerializer Writer => ref this.Serializer;

        [System.Diagnostics.CodeAnalysis.UnscopedRef]
        internal ref FormulaNodes.ArgumentTypes.FormulaSerializer TokenWriter => ref this.Serializer;

        internal NumberFormat2.RenderState Render;

        internal Int32 FormulaLength;

        internal Boolean IsTrimmed;

        internal readonly Matrix2.Workspace Formatter;

        internal Boolean HasErrorState;

        internal Int32 BufferCapacity;

        internal RunStore.RangeCursor nextRunCursor;

        internal FormulaNodes.EvaluatorBase LastNode;

        internal Double DateSerial;

        internal Double PreviousNumber;

        internal Double FirstNumber;

        internal CellRange[] struct96_1;

        internal SpreadsheetGear.ReferenceStyle ReferenceMode;

        internal CharBuffer struct98_0;

        internal Boolean IsArrayMode;

        internal FormulaNodes.ResultWriter scratchWriter;

        internal FormulaNodes.ArgumentTypes.FormulaSerializer SavedSerializer;

        /// <summary>Options of the token stream being written.</summary>
        internal TokenOptions Options;

        /// <summary>A position kept while a column's cells are written and restored afterwards.</summary>
        internal PositionCounter stack;

        internal Boolean HasDeferred;

        internal Boolean IsRecursive;

        private const Double MaxFiniteTrigArg = 134217728.0;

        /// <summary>
        /// Built on the first call to Formula() and returned unchanged by later calls.
        /// </summary>
        private NumberFormat2 cachedFormula;

        private CallFrame[] callFrames;

        private Int32 frameCount;

        private Int32 frameCapacity;

        private NameScope parent;

        private FormulaNodes.ExternalLink context;

        private Workbook2 activeBook;

        private ArgumentsAdapter cachedContext;

        private FormulaNodes.EvaluatorBase activeFormula;

        private Boolean changed;

        private NumberFormat2 lastFormula;

        private Workbook2 Scope;

        private Double Tolerance;

        private MathHelper.RandomGenerator identityTable;

        /// <summary>
        /// Shared by all states; each constructor increments it before mixing it into that state's
        /// seed.
        /// </summary>
        private static Int32 nextIdentity;

        private FormulaNodes.FormulaNode[] Writers;

        private Int32 argCount;

        private Int32 argCapacity;

        private NumberFormat2 buffer;

        internal FormulaNodes.ResultWriter[] Slots;

        /// <summary>
        /// Index into Slots used by CurrentNode2; it is -1 after construction.
        /// </summary>
        internal Int32 SlotIndex;

        private Int32 depthLimit;

        internal Boolean TryParseReference(CalculationSettings settings, ref CharBuffer text, Int32 start, Int32 length)
        {
            // Returns true at once for a span that IsInvalidNameSpan flags. Otherwise a span is
            // tested with LooksLikeCellName only when a parent is set and the span starts above 0
            // exactly at SpillColumn; any other span gives false.
            if (FormulaNodes.IsInvalidNameSpan(settings, ref text, start, length, false))
            {
                return true;
            }
            if (this.get_Parent() != null && start > 0 && start == this.SpillColumn)
            {
                return new FormulaCursor(settings, text, start, start + length).LooksLikeCellName();
            }
            return false;
        }

        internal void ResetFrame()
        {
            this.GetStyleTable()[this.evalCursor.method_13()].method_8();
        }

        internal EvalState(CalcEngine engine, CalcEngine.EvalContext host)
        {
            // Binds the state to its engine and host, takes Book from engine.Context2, and sets
            // starting values. identityTable is seeded from the engine's base hash code, the
            // current tick count and a fresh nextIdentity value.
            this.Compiler = engine;
            this.Host = host;
            this.IsSuspended = false;
            this.Book = engine.Context2;
            this.ColumnCursor = 0;
            this.ParseDepth = 0;
            this.ResultIsArray = false;
            this.AllowSpill = false;
            // LastOperatorIndex starts at -1, as SlotIndex does further down.
            this.LastOperatorIndex = -1;
            this.PendingCount = 0;
            this.CurrentNode = null;
            this.ParentIndex = 0;
            this.evalCursor = default(RunStore.RangeCursor);
            this.Cursor = default(RunStore.RunCursor);
            this.conditionCursor = RunStore.RangeCursor.smethod_0();
            this.ColumnEnd = 0;
            this.ArgumentCount = 0;
            this.cachedFormula = null;
            this.IsFinal = false;
            this.currentRow = 0;
            this.callFrames = null;
            this.frameCount = 0;
            this.frameCapacity = 0;
            this.currentReference = null;
            this.context = null;
            this.parent = null;
            this.lastRowIndex = 0;
            this.activeBook = null;
            this.activeSheet = null;
            this.cachedContext = null;
            this.activeFormula = null;
            this.dateParts = default(DateHelper);
            this.struct96_0 = default(CellRange);
            this.TargetSheet = null;
            this.changed = false;
            this.Iteration = default(FormulaNodes.IterationState);
            this.error = SpreadsheetGear.ValueError.None;
            this.errorOffset = 0;
            this.Serializer = default(FormulaNodes.ArgumentTypes.FormulaSerializer);
            this.lastFormula = null;
            this.Render = default(NumberFormat2.RenderState);
            // Render is reset after it has been defaulted.
            this.Render.Reset();
            this.recursionGuard = new List<Object>();
            this.FormulaLength = 0;
            this.ignoreCase = false;
            this.errorSet = false;
            this.hasPendingFlag = false;
            this.SpillColumn = 0;
            this.IsTrimmed = false;
            this.Formatter = new Matrix2.Workspace();
            this.HasErrorState = false;
            this.Tolerance = 0.0;
            this.BufferCapacity = 1024;
            this.nextRunCursor = RunStore.RangeCursor.smethod_0();
            this.FirstNumber = 0.0;
            this.PreviousNumber = 0.0;
            this.DateSerial = 0.0;
            this.runningTotal = default(RunningTotal);
            this.LastNode = null;
            this.ReferenceTracking = default(ReferenceState);
            this.identityTable = new MathHelper.RandomGenerator();
            // The ++ gives each constructed state a distinct counter value for Mix3, even when the
            // hash code and tick count repeat.
            this.identityTable.Seed(Hashing.Mix3(engine.GetBaseHashCode(), TextAndByteHelpers.CurrentTickCount(), ++EvalState.nextIdentity));
            this.struct96_1 = null;
            this.ReferenceMode = SpreadsheetGear.ReferenceStyle.A1;
            this.RowSeed = 0;
            this.ColumnSeed = 0;
            this.RowEnd = 0;
            this.ReferenceDepth = 0;
            this.ParenDepth = 0;
            this.ExpectedArgs = 0;
            this.HasErrors = false;
            this.Writers = null;
            this.argCount = 0;
            this.argCapacity = 0;
            this.buffer = null;
            this.Slots = null;
            // -1 means no slot is selected, so CurrentNode2 is usable only after Slots is set and
            // SlotIndex has been moved to a valid index.
            this.SlotIndex = -1;
            this.depthLimit = 0;
            this.struct98_0 = CharBuffer.Empty;
            this.IsArrayMode = false;
            this.scratchWriter = new FormulaNodes.ResultWriter();
            this.Scope = null;
            this.SavedSerializer = default(FormulaNodes.ArgumentTypes.FormulaSerializer);
            this.HasDeferred = false;
            this.IsRecursive = false;
        }

        /// <summary>
        /// Метод проверяет наличие в списке обьекта
        /// </summary>
        internal Boolean TryPushGuard(Object item)
        {
            // Compares by reference, since == on Object is reference equality. Finding the item
            // means it is already being processed, so false is returned and nothing is added.
            for (Int32 i = 0; i < this.recursionGuard.Count; i++)
            {
                if (this.recursionGuard[i] == item)
                {
                    return false;
                }
            }
            this.recursionGuard.Add(item);
            return true;
        }

        /// <summary>
        /// Метод удаляет последний элемент из списка
        /// </summary>
        internal void PopGuard(Object item)
        {
            // The last pushed item is removed whatever item is passed, so pops must come in
            // reverse order of the pushes that returned true.
            this.recursionGuard.RemoveAt(this.recursionGuard.Count - 1);
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal NumberFormat2 Formula()
        {
            // The format is built once and cached; later calls return the same instance.
            if (this.cachedFormula != null)
            {
                return this.cachedFormula;
            }
            this.cachedFormula = new NumberFormat2();
            // Built-in format 7 is loaded into struct98_0, the buffer also reachable as Scratch.
            this.GetWorkbookCalculator().GetBuiltInFormat(ref this.struct98_0, 7);
            // Only the first underscore is examined, and if a ')' follows it both characters are
            // removed; 0_) becomes 0, while a first underscore followed by any other character
            // leaves the text as it is.
            Int32 num = this.struct98_0.IndexOf('_', 0);
            if (num >= 0 && num + 1 < this.struct98_0.Length() && this.struct98_0.CharAt(num + 1) == ')')
            {
                this.struct98_0.Remove(num, 2);
            }
            FormulaCursor cursor = new FormulaCursor(this.GetWorkbookCalculator(), this.struct98_0);
            // PushLevel and PopLevel bracket the parse, which is given the struct98_0 of the slot
            // that CurrentNode2 returns.
            this.PushLevel();
            this.cachedFormula.ParseSections(this.Book, ref cursor, ref this.CurrentNode2().struct98_0, false);
            this.PopLevel();
            return this.cachedFormula;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal Int32 CurrentRow()
        {
            return this.currentRow;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal void SetCurrentRow(Int32 value)
        {
            this.currentRow = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal RunStore.RunBounds[] GetStyleTable()
        {
            return this.Book.GetStyleTables();
        }

        internal void InitializeFrom(RunStore store, Int32 row)
        {
            // Positions evalCursor at row in store and takes the sheet and source block from it.
            // row becomes both RowSeed and the row base, and store.version becomes both ColumnSeed
            // and currentRow.
            this.evalCursor.method_8(store, row);
            this.activeSheet = store.calculator;
            this.currentReference = this.evalCursor.method_73();
            this.RowSeed = (this.lastRowIndex = row);
            this.ColumnSeed = (this.currentRow = store.version);
        }

        internal void ResetCursor()
        {
            // After method_80 moves the cursor, the row base, RowSeed and source block are re-read
            // from it; currentRow and ColumnSeed keep their values.
            this.evalCursor.method_80();
            this.RowSeed = (this.lastRowIndex = this.evalCursor.method_55());
            this.currentReference = this.evalCursor.method_73();
        }

        internal void LoadCursor(RunStore.RangeCursor cursor)
        {
            // Adopts the given cursor and takes the sheet, source block, row base, RowSeed,
            // ColumnSeed and currentRow from it, unlike ResetCursor, which leaves the last two
            // unchanged.
            this.evalCursor = cursor;
            this.activeSheet = cursor.method_76();
            this.currentReference = cursor.method_73();
            this.RowSeed = (this.lastRowIndex = cursor.method_55());
            this.ColumnSeed = (this.currentRow = cursor.method_58());
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal BlockNode FormulaSource()
        {
            return this.currentReference;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal void SetFormulaSource(BlockNode value)
        {
            this.currentReference = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal Int32 RowBase()
        {
            return this.lastRowIndex;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal void SetRowBase(Int32 value)
        {
            this.lastRowIndex = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal FormulaNodes.ResultWriter CurrentNode2()
        {
            // Returns the slot at SlotIndex, which must be valid; see the -1 starting value set in
            // the constructor.
            return this.get_Slots()[this.get_SlotIndex()];
        }

        /// <summary>
        /// Метод возвращает свойство 1904
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        internal Boolean Uses1904Dates()
        {
            // The active sheet's workbook takes precedence; CurrentWorkbook is consulted only when
            // no sheet is set.
            if (this.activeSheet != null)
            {
                return this.activeSheet.parentWorkbook.Date1904;
            }
            return this.CurrentWorkbook().Date1904;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal Workbook2 CurrentWorkbook()
        {
            return this.activeBook;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal void SetCurrentWorkbook(Workbook2 value)
        {
            this.activeBook = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal Workbook2 ParentWorkbook()
        {
            // Reads parentWorkbook from the lazily built result of get_Formula.
            return this.get_Formula().parentWorkbook;
        }
    }
}
