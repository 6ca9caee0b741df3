internal sealed partial class CalcEngine : CalcBase
{
    internal partial struct CellLocation
    {
        /// <summary>
        /// Reads one token where an operand is expected and records it in operandKind, with
        /// currentPrecedence left at -1 unless the token is a prefix operator. The result is false
        /// when nothing here fits an operand position. An optional leading '+' is taken first. A
        /// name, reference or number is read only when no spaces follow it and the next character
        /// is not '-'. Otherwise the single-character tokens and the locale's list and row
        /// separators are checked.
        /// </summary>
        internal bool ReadNextToken()
        {
            // The spaces counted here are kept in opCount so that FlushShift and the intersection
            // rule in ReadOperator can account for them.
            this.opCount = this.struct103_0.CountSpaces();
            this.currentPrecedence = -1;
            // A '+' is consumed on trial. If it is followed directly by a number, the plus is
            // absorbed into that number. In every other case the cursor is put back just after the
            // '+' and it becomes a UnaryPlus token.
            bool hasPlus = this.struct103_0.Accept('+');
            int start = this.struct103_0.GetPosition();
            int nameStart;
            int nameEnd;
            // Requiring zero spaces keeps "+ 5" from being read as the number 5. The '-' check
            // leaves negation to the UnaryMinus case, so a number token is never read with a sign.
            if (this.struct103_0.CountSpaces() == 0 && this.struct103_0.Current() != '-')
            {
                nameStart = this.struct103_0.GetPosition();
                // TryReadToken sets operandKind to the kind of name or reference it found. The
                // bounds taken around it mark the raw text, which the Reference case uses when the
                // token turns out to be a call.
                if (this.TryReadToken())
                {
                    nameEnd = this.struct103_0.GetPosition();
                    // When a '+' preceded a name or reference, this block is skipped and control
                    // falls to the UnaryPlus case. The position is rewound there, so the same text
                    // is read again as the next operand.
                    if (!hasPlus)
                    {
                        if (this.operandKind != FormulaNodes.ArgumentTypes.FunctionKind.ReferenceError3D)
                        {
                            // A '(' straight after the token makes it a function call. The name
                            // has to resolve to a function entry, and the call arguments are
                            // parsed later through functionInfo.
                            if (this.struct103_0.Accept('('))
                            {
                                if (this.operandKind == FormulaNodes.ArgumentTypes.FunctionKind.Name)
                                {
                                    // For a plain name, a known function wins. Otherwise the name
                                    // is pushed as an operand by ReadOperand, which fails for
                                    // sheet-qualified names.
                                    if (this.TryResolveFunctionName())
                                        return true;
                                    if (this.referenceParser.IsResolved() || !this.ReadOperand(true))
                                        return false;
                                }
                                else if (this.operandKind == FormulaNodes.ArgumentTypes.FunctionKind.Reference)
                                {
                                    // The reference parser's text is replaced by the whole token
                                    // span between nameStart and nameEnd, so the function lookup
                                    // sees the full text as one name.
                                    this.referenceParser.struct103_1 = new FormulaCursor(ref this.struct103_0, nameStart, nameEnd);
                                    if (this.TryResolveFunctionName())
                                        return true;
                                    return false;
                                }
                                else if (this.operandKind != FormulaNodes.ArgumentTypes.FunctionKind.NameX || !this.ReadOperand(true))
                                {
                                    // For a NameX token, ReadOperand must push the name operand
                                    // first. Any other kind followed by '(' is rejected.
                                    return false;
                                }
                                // A name not found in the function table falls back to table entry
                                // 255. ParseExpression treats that id specially: its call node
                                // takes over the slot of the name operand pushed just before it.
                                this.functionInfo = this.GetEngine().ReadFormula(ref this.referenceParser.struct103_1);
                                if (this.functionInfo == null)
                                    this.functionInfo = CalcEngine.FunctionTable[255];
                                this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.FunctionVar;
                            }
                            else if (this.referenceParser.SuffixEmpty())
                            {
                                if (this.referenceParser.struct103_1.TryParseBoolean(out this.boolValue))
                                {
                                    this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.Boolean;
                                    return true;
                                }
                                if (this.HasFrame() && this.struct103_0.TrySkipBrackets())
                                {
                                    this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.ErrorConstant;
                                    this.errorValue = SpreadsheetGear.ValueError.Ref;
                                    return true;
                                }
                            }
                        }
                        // All other names and references are returned as TryReadToken classified
                        // them.
                        return true;
                    }
                }
                else if (this.struct103_0.TryParseDecimal(ref this.numberValue))
                {
                    this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.Number;
                    // A value that survives a round trip through ushort is tagged Integer. For
                    // example, 42 gives Integer, while 42.5 and 70000 give Number. Negative values
                    // cannot reach here, because '-' is excluded above.
                    if ((ushort)this.numberValue == this.numberValue)
                        this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.Integer;
                    return true;
                }
            }
            // Reached when a '+' was read but no number followed it, either because spaces came
            // next or because a name or reference did.
            if (hasPlus)
            {
                // Rewinding to just after the '+' undoes the spaces and any text read on trial.
                this.struct103_0.SetPosition(start);
                this.currentPrecedence = 1;
                this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.UnaryPlus;
                return true;
            }
            char current = this.struct103_0.Current();
            switch (current)
            {
                case '"':
                    // TryReadStringLiteral decides the result itself, including failure on an
                    // unterminated string.
                    return this.TryReadStringLiteral();
                case '#':
                    if (this.struct103_0.TryParseError(out this.errorValue))
                    {
                        this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.ErrorConstant;
                        return true;
                    }
                    return false;
                case '(':
                    this.struct103_0.Advance();
                    this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.OpenParenthesis;
                    return true;
                case ')':
                    this.struct103_0.Advance();
                    this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.CloseParenthesis;
                    return true;
                case '[':
                    // A bare bracketed part becomes #REF! under the same condition as the suffix
                    // case above. Without it, '[' is not a valid token start.
                    if (this.HasFrame() && this.struct103_0.TrySkipBrackets())
                    {
                        this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.ErrorConstant;
                        this.errorValue = SpreadsheetGear.ValueError.Ref;
                        return true;
                    }
                    return false;
                case '-':
                    this.struct103_0.Advance();
                    // Negation uses precedence 1, the same level as unary plus and percent. Only
                    // power, comparison and the arithmetic operators are ranked after it.
                    this.currentPrecedence = 1;
                    this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.UnaryMinus;
                    return true;
                case '{':
                    this.struct103_0.Advance();
                    this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.OpenBrace;
                    return true;
                case '}':
                    this.struct103_0.Advance();
                    this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.CloseBrace;
                    return true;
            }
            // The list and row separators depend on the locale's symbols, so they cannot be fixed
            // switch cases. Any other character is not an operand start, and the result is false.
            CalculationSettings symbols = this.struct103_0.GetSymbols();
            if (current == symbols.ListSeparator())
            {
                this.struct103_0.Advance();
                this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.ListSeparator;
                return true;
            }
            if (current != symbols.ArrayRowSeparator())
                return false;
            this.struct103_0.Advance();
            this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.RowSeparator;
            return true;
        }

        /// <summary>
        /// Reads the token that follows a completed operand: a binary or postfix operator, ')', or
        /// end of input. It sets currentPrecedence, where smaller numbers bind tighter: 0 for
        /// range, union and intersect, 1 for percent, 3 for power, 4 for multiply and divide, 5 for
        /// add and subtract, 6 for concatenation and 7 for comparisons. Reaching the end of input
        /// gives kind None with a true result, which is what Parse checks to see that the whole
        /// text was used.
        /// </summary>
        internal bool ReadOperator()
        {
            this.opCount = this.struct103_0.CountSpaces();
            this.currentPrecedence = -1;
            this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.None;
            char current = this.struct103_0.Current();
            // End of input is reported as kind None and counts as success, not failure.
            if (current == char.MinValue)
                return true;
            switch (current)
            {
                case '%':
                    this.struct103_0.Advance();
                    this.currentPrecedence = 1;
                    this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.Percent;
                    return true;
                case '&':
                    this.struct103_0.Advance();
                    this.currentPrecedence = 6;
                    this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.Concatenate;
                    return true;
                case ')':
                    this.struct103_0.Advance();
                    this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.CloseParenthesis;
                    return true;
                case '*':
                    this.struct103_0.Advance();
                    this.currentPrecedence = 4;
                    this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.Multiply;
                    return true;
                case '+':
                    this.struct103_0.Advance();
                    this.currentPrecedence = 5;
                    this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.Add;
                    return true;
                case '-':
                    this.struct103_0.Advance();
                    this.currentPrecedence = 5;
                    this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.Subtract;
                    return true;
                case '/':
                    this.struct103_0.Advance();
                    this.currentPrecedence = 4;
                    this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.Divide;
                    return true;
                case ':':
                    this.struct103_0.Advance();
                    this.currentPrecedence = 0;
                    this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.Range;
                    return true;
                case '<':
                    // '<' is first taken as LessThan. Then one more character is peeked, so "<="
                    // and "<>" become two-character operators, and any other following character
                    // is left for the next token.
                    this.currentPrecedence = 7;
                    this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.LessThan;
                    this.struct103_0.Advance();
                    switch (this.struct103_0.Current())
                    {
                        case '=':
                            this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.LessOrEqual;
                            this.struct103_0.Advance();
                            break;
                        case '>':
                            this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.NotEqual;
                            this.struct103_0.Advance();
                            break;
                    }
                    return true;
                case '=':
                    this.currentPrecedence = 7;
                    this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.Equal;
                    this.struct103_0.Advance();
                    return true;
                case '>':
                    this.currentPrecedence = 7;
                    this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.GreaterThan;
                    this.struct103_0.Advance();
                    if (this.struct103_0.Current() == '=')
                    {
                        this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.GreaterOrEqual;
                        this.struct103_0.Advance();
                    }
                    return true;
                case '^':
                    this.struct103_0.Advance();
                    this.currentPrecedence = 3;
                    this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.Power;
                    return true;
            }
            // The meaning of the list separator depends on activeParseMode. In None mode it is an
            // error. In Primed mode parsing stops before it, with kind None and nothing consumed.
            // In Locked mode, which is set while reading function arguments, it separates
            // arguments. In any other mode it is the union operator at precedence 0.
            if (current == this.struct103_0.GetSymbols().ListSeparator())
            {
                switch (this.activeParseMode)
                {
                    case ParseMode.None:
                        return false;
                    case ParseMode.Primed:
                        return true;
                    case ParseMode.Locked:
                        this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.ListSeparator;
                        this.struct103_0.Advance();
                        return true;
                    default:
                        this.currentPrecedence = 0;
                        this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.Union;
                        this.struct103_0.Advance();
                        return true;
                }
            }
            else
            {
                // Any other character counts as an operator only when spaces came before it. The
                // spaces themselves then act as the intersection operator. For example, in "A1:B2
                // C1" the single space before C1 yields Intersect and opCount drops to 0. Nothing
                // is advanced, because the next operand starts at the current character.
                if (this.opCount == 0)
                    return false;
                // One counted space is used up by the operator, so the remainder is what
                // FlushShift later records for this token.
                --this.opCount;
                this.currentPrecedence = 0;
                this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.Intersect;
                return true;
            }
        }

        /// <summary>
        /// Chooses the value category for an operand from the argument kind currently expected,
        /// adjusted by the hasResult, isVolatile and hasRangeOperand flags that ParseExpression
        /// sets for each argument. Const_0, const_2 and Value-like kinds with no flags and no range
        /// operand force Value, while Array always forces Array. Most other kinds change a category
        /// only in specific combinations, and a kind not listed returns the category unchanged.
        /// </summary>
        internal NodeCategory ResolveSpaceOperator(NodeCategory category, FormulaNodes.FormulaNode node)
        {
            switch (this.expectedArgKind)
            {
                case ArgumentKind.const_0:
                case ArgumentKind.const_2:
                    category = NodeCategory.Value;
                    break;
                case ArgumentKind.Reference:
                    // For a Reference argument, a Value operand becomes Array only when hasResult
                    // or isVolatile is set. Reference and Array categories pass through unchanged.
                    if (category == NodeCategory.Value && (this.hasResult || this.isVolatile))
                    {
                        category = NodeCategory.Array;
                        break;
                    }
                    break;
                case ArgumentKind.Array:
                    category = NodeCategory.Array;
                    break;
                case ArgumentKind.const_6:
                    if (category == NodeCategory.Array)
                    {
                        category = NodeCategory.Value;
                        break;
                    }
                    break;
                case ArgumentKind.const_7:
                    // When either flag is set the result is Array. Otherwise a Reference, or a
                    // node that IsInline reports false for, becomes Value, and an inline Value or
                    // Array node keeps its category.
                    if (this.hasResult || this.isVolatile)
                        category = NodeCategory.Array;
                    else if (category == NodeCategory.Reference || !node.IsInline())
                    {
                        category = NodeCategory.Value;
                        break;
                    }
                    break;
                case ArgumentKind.const_8:
                    // Array is forced when either flag is set or when the formula mode is Array.
                    // Otherwise everything except Array collapses to Value.
                    if (!this.hasResult && !this.isVolatile && this.formulaMode != CalcMode2.Array)
                    {
                        if (category != NodeCategory.Array)
                        {
                            category = NodeCategory.Value;
                            break;
                        }
                        break;
                    }
                    category = NodeCategory.Array;
                    break;
                case ArgumentKind.const_10:
                    if (category != NodeCategory.Array)
                    {
                        // When the category is not already Array, it becomes Value in Cell mode
                        // and Array in every other mode.
                        category = this.formulaMode == CalcMode2.Cell ? NodeCategory.Value : NodeCategory.Array;
                        break;
                    }
                    break;
                case ArgumentKind.const_11:
                    if (category != NodeCategory.Reference)
                    {
                        category = NodeCategory.Array;
                        break;
                    }
                    break;
                case ArgumentKind.Any:
                    if (category == NodeCategory.Value && (this.hasResult || this.isVolatile))
                    {
                        category = NodeCategory.Array;
                        break;
                    }
                    break;
                case ArgumentKind.Value:
                case ArgumentKind.const_9:
                case ArgumentKind.const_13:
                    // When either flag is set the result is Array. With only hasRangeOperand set,
                    // an existing Array is kept and anything else becomes Value. With no flags at
                    // all, the result is always Value.
                    if (this.hasResult || this.isVolatile)
                        category = NodeCategory.Array;
                    else if (this.hasRangeOperand)
                    {
                        if (category != NodeCategory.Array)
                        {
                            category = NodeCategory.Value;
                            break;
                        }
                        break;
                    }
                    else
                    {
                        category = NodeCategory.Value;
                        break;
                    }
                    break;
                case ArgumentKind.const_15:
                    // Reference operands are never changed here. For the others, the flags give
                    // Array, and without a range operand the result is Value.
                    if (category != NodeCategory.Reference)
                    {
                        if (this.hasResult || this.isVolatile)
                        {
                            category = NodeCategory.Array;
                            break;
                        }
                        if (!this.hasRangeOperand)
                        {
                            category = NodeCategory.Value;
                            break;
                        }
                        break;
                    }
                    break;
            }
            return category;
        }

        /// <summary>
        /// Returns the kind unchanged.
        /// </summary>
        internal FormulaNodes.ArgumentTypes.FunctionKind ResolveTokenKind(FormulaNodes.ArgumentTypes.FunctionKind kind) => kind;

        /// <summary>
        /// Returns the kind unchanged.
        /// </summary>
        internal FormulaNodes.ArgumentTypes.FunctionKind ResolveParseKind(FormulaNodes.ArgumentTypes.FunctionKind kind) => kind;

        /// <summary>
        /// Adds a link block for a reference that the reference parser has resolved against an
        /// external link, and registers it in the compiler's parseReferences. When nothing was
        /// resolved, block stays null and the result is still true. The result is false only when
        /// the link cannot be bound.
        /// </summary>
        internal bool TryAddReference(out FormulaNodes.ArrayFormulaBlock block)
        {
            block = null;
            if (this.referenceParser.IsResolved())
            {
                FormulaNodes.ExternalLink.SelectionItem first;
                FormulaNodes.ExternalLink.SelectionItem last;
                FormulaNodes.ExternalLink link = this.referenceParser.ResolveBindings(this.document, out first, out last);
                if (link == null)
                    return false;
                // With no sheet selection given, the first sheet link of the external link serves
                // as both ends of the range.
                if (first == null)
                    first = last = link.GetSheetLinkAt(0);
                block = this.document.method_52().method_22(link, first, last, false);
                this.compiler.parseReferences.method_1(block);
            }
            return true;
        }

        /// <summary>
        /// Parses a whole formula from cursor into a node tree built on the engine's shared
        /// Arguments stack, and returns its root, or null on failure. All per-parse fields are
        /// reset here, so one CellLocation can be reused across calls. The engine's formula state
        /// is set to the sheet for the duration of the call and is cleared on both the success and
        /// failure paths.
        /// </summary>
        internal FormulaNodes.FormulaNode Parse(
          CalcEngine engine,
          ref FormulaCursor cursor,
          Worksheet2 sheet,
          int columnBase,
          int columnOffset,
          CalcMode2 mode,
          SpreadsheetGear.ReferenceStyle style,
          Worksheet2 fallback,
          ParseMode parseMode,
          bool allowSpaces,
          bool allowImplicit,
          bool isArrayFormula)
        {
            this.compiler = engine;
            this.struct103_0 = cursor;
            this.contextCell = sheet;
            // The owning workbook is taken from sheet, so sheet must not be null.
            this.document = sheet.parentWorkbook;
            this.columnBase = columnBase;
            this.columnOffset = columnOffset;
            this.formulaMode = mode;
            this.isArrayFormula = isArrayFormula;
            this.refStyle = style;
            this.fallbackContext = fallback;
            this.allowImplicit = allowImplicit;
            this.activeParseMode = parseMode;
            this.allowSpaces = allowSpaces;
            engine.Context.StateRef.set_Formula(sheet);
            this.isArray = false;
            // The calculation mode is reused directly as the starting expected argument kind,
            // which relies on the two enums sharing numeric values.
            this.expectedArgKind = (ArgumentKind)mode;
            this.hasRangeOperand = false;
            this.isVolatile = false;
            this.hasResult = false;
            // argIndex is -1, so the first operand pushed lands in slot 0, where the root is read
            // back from at the end.
            this.argIndex = -1;
            this.opStack = engine.Arguments;
            FormulaNodes.FormulaNode result = null;
            // Success needs all three checks to pass: an operand was read, the expression parsed,
            // and the last operator read reported end of input. Trailing unparsed text therefore
            // fails the whole parse.
            if (this.ReadNextToken() && this.TryParseHighestPrecedence() && this.operandKind == FormulaNodes.ArgumentTypes.FunctionKind.None)
            {
                result = this.opStack[0];
                // An Add or Subtract at the root is rebuilt from its two children as a different
                // node type. Any other root is passed to smethod_2 in place.
                switch (result.GetNodeType())
                {
                    case FormulaNodes.ArgumentTypes.FunctionKind.Add:
                        this.opStack[0] = new FormulaNodes.UnionOperatorToken(result.GetChild(0), result.GetChild(1));
                        break;
                    case FormulaNodes.ArgumentTypes.FunctionKind.Subtract:
                        this.opStack[0] = new FormulaNodes.RoundedSubtractNode(result.GetChild(0), result.GetChild(1));
                        break;
                    default:
                        FormulaNodes.FormulaNode.smethod_2(ref this, ref this.opStack[0]);
                        break;
                }
                engine.ResolveArrayRange(0, 1);
                result = this.opStack[0];
            }
            this.compiler = null;
            // Clearing slots until the first null relies on the stack being null-terminated past
            // its used part. This stops stale nodes from leaking into the next parse.
            for (int index = 0; this.opStack[index] != null; ++index)
                this.opStack[index] = null;
            this.opStack = null;
            // On failure the engine's call stack is released and cursor is left unchanged. On
            // success cursor is moved to where parsing stopped.
            if (result == null)
                engine.ReleaseCallStack();
            else
                cursor = this.struct103_0;
            engine.Context.StateRef.set_Formula(null);
            return result;
        }

        /// <summary>
        /// Reads the body of an array constant after the opening '{' and pushes one locked array
        /// token. Elements may be strings, errors, booleans or numbers, and numbers may carry a
        /// leading sign. Any other token fails. The first row fixes the column count, and every
        /// later row must match it exactly. For example, "{1,2;3,4}" sets columns to 2 at the first
        /// ',', adds a row at ';', and at '}' finds column equal to columns, producing a 2 by 2
        /// array.
        /// </summary>
        internal bool ReadArrayConstant()
        {
            // The working grid is taken from the engine state inside a pushed level, and the level
            // is popped straight after.
            this.compiler.Context.StateRef.PushLevel();
            FormulaNodes.ArrayResult values = this.compiler.Context.StateRef.CurrentNode2().GetOrCreateRange(1, 1);
            this.compiler.Context.StateRef.PopLevel();
            // opCount is saved now because reading each element overwrites it. The saved value is
            // the one flushed with the finished token.
            int savedCount = this.opCount;
            int columns = 1;
            int rows = 0;
            int column = 0;
            while (true)
            {
                // The working grid is indexed column first, then row. This is why the finished
                // array is built with a transpose.
                FormulaNodes.ResultSink cell = values.GetCell(column, rows);
                if (!this.ReadNextToken())
                    return false;
                switch (this.operandKind)
                {
                    case FormulaNodes.ArgumentTypes.FunctionKind.String:
                        this.struct103_1.CopyRangeTo(ref cell.struct98_0);
                        cell.method_45();
                        break;
                    case FormulaNodes.ArgumentTypes.FunctionKind.ErrorConstant:
                        cell.method_1(this.errorValue);
                        break;
                    case FormulaNodes.ArgumentTypes.FunctionKind.Boolean:
                        cell.method_13(this.boolValue);
                        break;
                    case FormulaNodes.ArgumentTypes.FunctionKind.Integer:
                    case FormulaNodes.ArgumentTypes.FunctionKind.Number:
                        cell.SetNumber(this.numberValue);
                        break;
                    case FormulaNodes.ArgumentTypes.FunctionKind.UnaryMinus:
                        // After a sign token the number is parsed straight into the cell. Anything
                        // but a decimal after "-" or "+" fails the whole constant.
                        if (!this.struct103_0.TryParseDecimal(ref cell.NumericValue))
                            return false;
                        cell.NumericValue = -cell.NumericValue;
                        cell.method_44();
                        break;
                    case FormulaNodes.ArgumentTypes.FunctionKind.UnaryPlus:
                        if (!this.struct103_0.TryParseDecimal(ref cell.NumericValue))
                            return false;
                        cell.method_44();
                        break;
                    default:
                        return false;
                }
                ++column;
                this.struct103_0.SkipWhitespace();
                char current = this.struct103_0.Current();
                if (current == this.struct103_0.GetSymbols().ArrayColumnSeparator())
                {
                    this.struct103_0.Advance();
                    // In the first row, each column separator widens the grid by one. For example,
                    // after "1," the grid becomes 2 columns wide.
                    if (rows == 0)
                    {
                        values.Resize(columns = column + 1, 1);
                        continue;
                    }
                    // In later rows a column separator is allowed only while the row is still
                    // shorter than the first row. Reaching the full width first makes the constant
                    // fail.
                    if (column != columns)
                        continue;
                    return false;
                }
                if (current == this.struct103_0.GetSymbols().ArrayRowSeparator())
                {
                    this.struct103_0.Advance();
                    // A row may only end once it holds exactly as many elements as the first row.
                    if (column != columns)
                        return false;
                    values.Resize(columns, ++rows + 1);
                    column = 0;
                    continue;
                }
                // '}' closes the constant only on a complete row. An uneven last row fails.
                if (current == '}' && column == columns)
                {
                    this.struct103_0.Advance();
                    // The result is sized rows + 1 by columns, because rows counts the row
                    // separators seen.
                    FormulaNodes.ArrayResult array = new FormulaNodes.ArrayResult(rows + 1, columns);
                    array.Transpose(values);
                    array.SetLocked(true);
                    this.opStack[++this.argIndex] = new FormulaNodes.ArrayToken(FormulaNodes.ArgumentTypes.FunctionKind.ArrayConstantArray, array);
                    this.FlushShift(savedCount);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Resolves the current name token and pushes one reference node for it. A local name is
        /// looked up sheet-scoped and then workbook-scoped. When neither exists, it is matched
        /// against add-in functions, turned into a placeholder name reference, or created as a new
        /// defined name. A name behind an external link is looked up in the linked workbook when
        /// that workbook is loaded. Otherwise, or when the name belongs to another workbook, it is
        /// stored as a cached link entry. The node pushed is a CellReference when no block was
        /// made, and an AreaReferenceNode when one was.
        /// </summary>
        internal bool ReadOperand(bool allowFunctions)
        {
            FormulaNodes.ArrayFormulaBlock block = null;
            FormulaNodes.CellReference3 definedName = null;
            FormulaNodes.AreaReference area = null;
            bool ownerWorkbookSet = this.GetEngine().Context.StateRef.get_Parent() != null;
            if (this.operandKind == FormulaNodes.ArgumentTypes.FunctionKind.Name)
            {
                Worksheet2 sheet = this.contextCell;
                // A sheet-qualified name is looked up in the named sheet's workbook, and the call
                // fails if that sheet cannot be resolved.
                if (this.referenceParser.IsResolved() && (sheet = this.referenceParser.ResolveSheetOnly(sheet.parentWorkbook)) == null)
                    return false;
                FormulaNodes.CellReference3.CellRecordInfo names = sheet.parentWorkbook.GetDefinedNamesState();
                definedName = names.method_28(ref this.referenceParser.struct103_1, sheet, true);
                if (definedName == null)
                {
                    // With no sheet-scoped match, the workbook-scoped name is tried next. A name
                    // that is not a valid unquoted name then fails.
                    if ((definedName = names.method_28(ref this.referenceParser.struct103_1, null, false)) == null)
                    {
                        if (!this.referenceParser.struct103_1.IsUnquotedName(this.GetGraph()))
                            return false;
                        FormulaNodes.FunctionDefinition function = null;
                        // An add-in function called without a sheet qualifier is bound to a
                        // defined name built from the function's name. If no such name exists, one
                        // is created with a #NAME? error as its formula and registered.
                        if (allowFunctions && !this.referenceParser.IsResolved() && ((function = this.GetEngine().ReadFormula(ref this.referenceParser.struct103_1)) != null && function.isAddInFunction))
                        {
                            CharBuffer functionName = function.Name();
                            CharBuffer nameText = new CharBuffer(6 + functionName.Length());
                            nameText.SetText("");
                            nameText.Append(ref functionName);
                            this.referenceParser.struct103_1 = new FormulaCursor(this.GetGraph().method_79(), nameText);
                            if ((definedName = names.method_28(ref this.referenceParser.struct103_1, null, false)) == null)
                            {
                                definedName = names.Take();
                                FormulaNodes.FormulaNode errorNode = this.compiler.InternNode(this.GetEngine().GetError(SpreadsheetGear.ValueError.Name));
                                definedName.method_63(nameText, null, errorNode, false, false);
                                definedName.method_64();
                                this.compiler.parseReferences.method_1(definedName);
                            }
                        }
                        else if (function != null)
                            this.CreateNameReference(ref block, ref area, new FormulaCursor(this.GetGraph().method_79(), function.Name()));
                        else if (this.referenceParser.struct103_1.MatchesRemaining(""))
                        {
                            this.CreateNameReference(ref block, ref area, this.referenceParser.struct103_1);
                        }
                        else
                        {
                            // Any remaining unknown name becomes a newly taken defined name. It is
                            // scoped to the qualifying sheet only when a qualifier was given, and
                            // is registered so the parse keeps track of it.
                            definedName = names.Take();
                            definedName.method_65(ref this.referenceParser.struct103_1, this.referenceParser.IsResolved() ? sheet : null, true, true);
                            this.compiler.parseReferences.method_1(definedName);
                        }
                    }
                }
                else if (this.allowImplicit && !ownerWorkbookSet)
                {
                    // A name that was found sheet-scoped is wrapped in a block when implicit
                    // references are allowed and the state has no parent. It then becomes a NameX
                    // operand.
                    block = sheet.parentWorkbook.method_52().method_23(sheet);
                    this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.NameX;
                }
            }
            else
            {
                FormulaNodes.ExternalLink.SelectionItem branch1;
                FormulaNodes.ExternalLink.SelectionItem branch2;
                FormulaNodes.ExternalLink link = this.referenceParser.ResolveBindings(this.document, out branch1, out branch2);
                if (link == null)
                    return false;
                // A name reference must point at a single sheet or at none. A sheet range in the
                // qualifier fails.
                if (branch1 != branch2)
                    return false;
                Workbook2 linkedBook = link.LinkedBook();
                if (linkedBook != null)
                {
                    Worksheet2 sheet = branch1 != null ? branch1.method_9() : null;
                    // Without a sheet from the link, the fallback sheet is used, but only if it
                    // belongs to the linked workbook.
                    if (sheet == null && !ownerWorkbookSet)
                    {
                        sheet = this.fallbackContext;
                        if (sheet != null && sheet.parentWorkbook != linkedBook)
                            sheet = null;
                    }
                    FormulaNodes.CellReference3.CellRecordInfo names = linkedBook.GetDefinedNamesState();
                    if (sheet != null)
                    {
                        definedName = names.method_28(ref this.referenceParser.struct103_1, sheet, false);
                        // When the link is not attached and the state has no parent, a
                        // sheet-scoped match with no formula is discarded, so the workbook-scoped
                        // lookup below is tried instead.
                        if (definedName != null && definedName.Formula() == null && !ownerWorkbookSet && !link.IsAttached())
                            definedName = null;
                    }
                    if (definedName == null)
                    {
                        if (branch1 == null || !ownerWorkbookSet)
                            definedName = names.method_28(ref this.referenceParser.struct103_1, null, false);
                        if (definedName == null)
                        {
                            // An attached link gets a name created through method_36 when none
                            // exists. Otherwise, when no sheet was named, the first sheet link is
                            // tried, and branch1 is cleared again if that sheet has no such name
                            // either.
                            if (link.IsAttached())
                            {
                                definedName = names.method_36(this.referenceParser.struct103_1, branch1 != null ? branch1.method_9() : null, true);
                                this.compiler.parseReferences.method_1(definedName);
                            }
                            else if (branch1 == null)
                            {
                                branch1 = link.GetSheetLinkAt(0);
                                if (branch1.method_9() != null && (definedName = names.method_28(ref this.referenceParser.struct103_1, branch1.method_9(), false)) == null)
                                    branch1 = null;
                            }
                        }
                    }
                }
                if (definedName != null)
                {
                    Worksheet2 scope = definedName.Scope();
                    branch1 = scope != null ? link.GetSheetLinkAt(scope.Index) : null;
                    // A name owned by this document is referenced through a block on its scope
                    // sheet. A name owned by another workbook is turned into a cached link entry,
                    // and definedName is then cleared, so the node refers to the name only through
                    // area.
                    if (definedName.Manager() == this.document)
                    {
                        block = this.document.method_52().method_22(link, branch1, branch1, false);
                        this.compiler.parseReferences.method_1(block);
                    }
                    else
                    {
                        block = this.document.method_52().method_22(link, null, null, false);
                        this.compiler.parseReferences.method_1(block);
                        FormulaCursor nameText = new FormulaCursor(this.struct103_0.GetSymbols(), definedName.NameText());
                        area = block.method_26().GetOrCreateCacheData().method_24(scope != null ? scope.Index : -1, nameText, null, definedName, FormulaNodes.AreaReference.LinkedNameKind.DefinedName);
                        this.compiler.parseReferences.method_1(area);
                        definedName = null;
                    }
                }
                else
                {
                    // A name with no match in a loaded workbook, or behind an unloaded link, must
                    // still be a valid unquoted name. It is then recorded as a cached entry on the
                    // link, under the sheet index or -1.
                    if (!this.referenceParser.struct103_1.IsUnquotedName(this.GetGraph()))
                        return false;
                    block = this.document.method_52().method_22(link, null, null, false);
                    area = link.GetOrCreateCacheData().method_24(branch1 != null ? branch1.method_5() : -1, this.referenceParser.struct103_1, null, null, FormulaNodes.AreaReference.LinkedNameKind.DefinedName);
                    this.compiler.parseReferences.method_1(area);
                }
            }
            if (block == null)
                this.opStack[++this.argIndex] = new FormulaNodes.CellReference(this.operandKind, definedName, this.fallbackContext);
            else
                this.opStack[++this.argIndex] = new FormulaNodes.AreaReferenceNode(this.operandKind, block, area, definedName, this.fallbackContext);
            return true;
        }

        /// <summary>
        /// Makes a block from method_26 and finds or creates its cached name entry. The lookup uses
        /// the reference parser's text, while the creation uses nameText with a #REF! error
        /// formula. Both the block and the entry are registered, and the operand becomes NameX.
        /// </summary>
        private void CreateNameReference(
          ref FormulaNodes.ArrayFormulaBlock block,
          ref FormulaNodes.AreaReference area,
          FormulaCursor nameText)
        {
            CalcEngine engine = this.GetEngine();
            block = this.document.method_52().method_26(true);
            engine.parseReferences.method_1(block);
            FormulaNodes.AreaReference.ItemSetDeltaRecord cache = block.method_26().GetOrCreateCacheData();
            area = cache.method_21(-1, this.referenceParser.struct103_1);
            if (area == null)
            {
                FormulaNodes.FormulaNode errorNode = engine.InternNode(this.GetEngine().GetError(SpreadsheetGear.ValueError.Ref));
                area = cache.method_24(-1, nameText, errorNode, null, FormulaNodes.AreaReference.LinkedNameKind.DefinedName);
            }
            engine.parseReferences.method_1(area);
            this.operandKind = FormulaNodes.ArgumentTypes.FunctionKind.NameX;
        }

        /// <summary>
        /// Parses the arguments of the function in functionInfo after its '(' and replaces them on
        /// the stack with one call node. The call node then reads the operator that follows it.
        /// Each argument is parsed with its own expected kind and flags, and the caller's flags,
        /// isArray and parse mode are restored afterwards. The mode is Locked while arguments are
        /// read, so list separators split arguments instead of forming unions.
        /// </summary>
        internal bool ParseExpression()
        {
            FormulaNodes.FunctionBase function = this.functionInfo;
            bool savedHasResult = this.hasResult;
            bool savedIsVolatile = this.isVolatile;
            bool savedHasRangeOperand = this.hasRangeOperand;
            FormulaNodes.ArgumentTypes.FunctionKind kind = this.operandKind;
            bool savedIsArray = this.isArray;
            ParseMode savedMode = this.activeParseMode;
            int savedCount = this.opCount;
            this.isArray = true;
            this.activeParseMode = ParseMode.Locked;
            // The token kind is offset by 32 or 64 according to the function's return kind. The
            // Expression flag test further down reads this combined kind.
            if (function.returnKind == ArgumentKind.Value)
                kind += 32;
            else if (function.returnKind == ArgumentKind.Array)
                kind += 64;
            FormulaNodes.FormulaNode node;
            // A function that takes no arguments must be followed directly by ')'. Its node goes
            // into a fresh stack slot.
            if (function.maxArgs == 0)
            {
                if (!this.ReadOperator() || this.operandKind != FormulaNodes.ArgumentTypes.FunctionKind.CloseParenthesis)
                {
                    this.isArray = savedIsArray;
                    this.activeParseMode = savedMode;
                    return false;
                }
                node = this.compiler.CreateToken(kind, function.functionId, ++this.argIndex, 0, this.document);
            }
            else
            {
                if (!this.ReadNextToken())
                {
                    this.isArray = savedIsArray;
                    this.activeParseMode = savedMode;
                    return false;
                }
                int count = 0;
                while (this.operandKind != FormulaNodes.ArgumentTypes.FunctionKind.CloseParenthesis)
                {
                    // The enclosing expected kind is restored after each argument. A const_13
                    // context carries over into arguments typed as Value.
                    ArgumentKind previous = this.expectedArgKind;
                    this.expectedArgKind = function.GetArgType(count);
                    if (previous == ArgumentKind.const_13 && this.expectedArgKind == ArgumentKind.Value)
                        this.expectedArgKind = ArgumentKind.const_13;
                    // For the listed function ids the inherited flags are reset or adjusted before
                    // the argument is parsed. These flags are what ResolveSpaceOperator reads.
                    switch (function.functionId)
                    {
                        case 8:
                        case 9:
                        case 29:
                        case 101:
                        case 102:
                        case 125:
                            this.isVolatile = false;
                            this.hasResult = false;
                            this.hasRangeOperand = false;
                            break;
                        case 1:
                        case 100:
                        case 255:
                            this.isVolatile = false;
                            this.hasResult = false;
                            this.hasRangeOperand = true;
                            break;
                        case 78:
                            if (previous != ArgumentKind.const_7 && previous != ArgumentKind.const_8)
                                this.isVolatile = false;
                            if (previous != ArgumentKind.const_11)
                                this.hasRangeOperand = false;
                            break;
                        case 83:
                            if (this.formulaMode == CalcMode2.Array)
                                this.expectedArgKind = ArgumentKind.Array;
                            break;
                        case 148:
                            if (previous != ArgumentKind.const_7 && previous != ArgumentKind.const_8)
                                this.isVolatile = false;
                            else if (this.isVolatile)
                                this.hasResult = true;
                            if (previous != ArgumentKind.const_7 && previous != ArgumentKind.const_8 && previous != ArgumentKind.const_10)
                                this.hasRangeOperand = false;
                            break;
                    }
                    // The formula mode and the argument's expected kind then set hasResult,
                    // isVolatile or hasRangeOperand for this argument alone.
                    switch (this.formulaMode)
                    {
                        case CalcMode2.Array:
                            if (this.expectedArgKind == ArgumentKind.Array)
                                this.hasResult = true;
                            else if (this.expectedArgKind == ArgumentKind.Reference || this.expectedArgKind == ArgumentKind.const_11 || this.expectedArgKind == ArgumentKind.Any || this.expectedArgKind == ArgumentKind.const_7 || this.expectedArgKind == ArgumentKind.const_8)
                                this.isVolatile = true;
                            else if (this.expectedArgKind == ArgumentKind.const_10)
                                this.hasRangeOperand = true;
                            break;
                        case CalcMode2.Cell:
                            if (this.expectedArgKind == ArgumentKind.Array)
                                this.hasResult = true;
                            else if (this.expectedArgKind == ArgumentKind.const_11)
                                this.isVolatile = true;
                            else if (this.expectedArgKind == ArgumentKind.const_10 || this.expectedArgKind == ArgumentKind.Any || this.expectedArgKind == ArgumentKind.const_7 || this.expectedArgKind == ArgumentKind.const_8)
                                this.hasRangeOperand = true;
                            break;
                        default:
                            if (this.expectedArgKind == ArgumentKind.Reference || this.expectedArgKind == ArgumentKind.Array || this.expectedArgKind == ArgumentKind.Any || this.expectedArgKind == ArgumentKind.const_11 || this.expectedArgKind == ArgumentKind.const_7 || this.expectedArgKind == ArgumentKind.const_8 || this.expectedArgKind == ArgumentKind.const_10 || (function.returnKind == ArgumentKind.Value && this.expectedArgKind != ArgumentKind.const_13) || function.returnKind == ArgumentKind.Array)
                                this.hasResult = true;
                            break;
                    }
                    if (!this.TryParseHighestPrecedence())
                        return false;
                    // The finished argument is passed to smethod_2 in its own slot before the
                    // flags are put back.
                    FormulaNodes.FormulaNode.smethod_2(ref this, ref this.opStack[this.argIndex]);
                    this.expectedArgKind = previous;
                    this.hasResult = savedHasResult;
                    this.isVolatile = savedIsVolatile;
                    this.hasRangeOperand = savedHasRangeOperand;
                    ++count;
                    if (this.operandKind == FormulaNodes.ArgumentTypes.FunctionKind.ListSeparator)
                    {
                        // A separator after the maximum number of arguments fails. A separator
                        // followed by ')' pushes a blank argument, so "f(1,)" counts 2 arguments.
                        if (count == function.maxArgs || !this.ReadNextToken())
                            return false;
                        if (this.operandKind == FormulaNodes.ArgumentTypes.FunctionKind.CloseParenthesis)
                        {
                            this.opStack[++this.argIndex] = this.compiler.BlankNode;
                            ++count;
                        }
                    }
                    else if (this.operandKind != FormulaNodes.ArgumentTypes.FunctionKind.CloseParenthesis)
                        return false;
                }
                // Too few arguments fails only here, after the closing ')'.
                if (count < function.minArgs)
                    return false;
                // argIndex is moved back to the first argument's slot. For example, with argIndex
                // 7 and 3 arguments it becomes 5, and the call node overwrites that slot.
                this.argIndex -= count - 1;
                if ((kind & FormulaNodes.ArgumentTypes.FunctionKind.Expression) != 0)
                {
                    node = this.compiler.CreateToken(kind, function.functionId, this.argIndex, count, this.document);
                }
                else
                {
                    if (function.functionId == 1 || function.functionId == 100 || function.functionId == 255)
                        kind = FormulaNodes.ArgumentTypes.FunctionKind.FunctionVar;
                    node = this.compiler.CreateFunctionToken(kind, function.functionId, this.argIndex, count, this.formulaMode, this.document);
                    // For id 255 the name operand pushed before the arguments sits one slot lower.
                    // Moving down one makes the call node replace it.
                    if (function.functionId == 255)
                        --this.argIndex;
                }
            }
            this.opStack[this.argIndex] = node;
            this.isArray = savedIsArray;
            this.activeParseMode = savedMode;
            // The spaces counted before the function name are flushed with the call node.
            // ReadOperator then reads the token after ')', as it would for any operand.
            this.FlushShift(savedCount);
            this.FlushCurrentOp();
            return this.ReadOperator();
        }
    }
}
