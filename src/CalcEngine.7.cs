internal sealed partial class CalcEngine : CalcBase
{
    internal partial struct CellLocation
    {
        internal bool ReadNextToken()
        {
            this.opCount = this.struct103_0.CountSpaces();
            this.currentPrecedence = -1;
            bool hasPlus = this.struct103_0.Accept('+');
            int start = this.struct103_0.GetPosition();
            int nameStart;
            int nameEnd;
            if (this.struct103_0.CountSpaces() == 0 && this.struct103_0.Current() != '-')
            {
                nameStart = this.struct103_0.GetPosition();
                if (this.TryReadToken())
                {
                    nameEnd = this.struct103_0.GetPosition();
                    if (!hasPlus)
                    {
                        if (this.enum151_0 != FormulaNodes.ArgumentTypes.FunctionKind.const_49)
                        {
                            if (this.struct103_0.Accept('('))
                            {
                                if (this.enum151_0 == FormulaNodes.ArgumentTypes.FunctionKind.const_33)
                                {
                                    if (this.TryResolveFunctionName())
                                        return true;
                                    if (this.struct97_0.IsResolved() || !this.ReadOperand(true))
                                        return false;
                                }
                                else if (this.enum151_0 == FormulaNodes.ArgumentTypes.FunctionKind.const_34)
                                {
                                    this.struct97_0.struct103_1 = new FormulaCursor(ref this.struct103_0, nameStart, nameEnd);
                                    if (this.TryResolveFunctionName())
                                        return true;
                                    return false;
                                }
                                else if (this.enum151_0 != FormulaNodes.ArgumentTypes.FunctionKind.const_46 || !this.ReadOperand(true))
                                {
                                    return false;
                                }
                                this.functionInfo = this.GetEngine().ReadFormula(ref this.struct97_0.struct103_1);
                                if (this.functionInfo == null)
                                    this.functionInfo = CalcEngine.FunctionTable[255];
                                this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_32;
                            }
                            else if (this.struct97_0.SuffixEmpty())
                            {
                                if (this.struct97_0.struct103_1.TryParseBoolean(out this.boolValue))
                                {
                                    this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_27;
                                    return true;
                                }
                                if (this.HasFrame() && this.struct103_0.TrySkipBrackets())
                                {
                                    this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_26;
                                    this.errorValue = SpreadsheetGear.ValueError.Ref;
                                    return true;
                                }
                            }
                        }
                        return true;
                    }
                }
                else if (this.struct103_0.TryParseDecimal(ref this.numberValue))
                {
                    this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_29;
                    if ((ushort)this.numberValue == this.numberValue)
                        this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_28;
                    return true;
                }
            }
            if (hasPlus)
            {
                this.struct103_0.SetPosition(start);
                this.currentPrecedence = 1;
                this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_18;
                return true;
            }
            char current = this.struct103_0.Current();
            switch (current)
            {
                case '"':
                    return this.TryReadStringLiteral();
                case '#':
                    if (this.struct103_0.TryParseError(out this.errorValue))
                    {
                        this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_26;
                        return true;
                    }
                    return false;
                case '(':
                    this.struct103_0.Advance();
                    this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_93;
                    return true;
                case ')':
                    this.struct103_0.Advance();
                    this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_94;
                    return true;
                case '[':
                    if (this.HasFrame() && this.struct103_0.TrySkipBrackets())
                    {
                        this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_26;
                        this.errorValue = SpreadsheetGear.ValueError.Ref;
                        return true;
                    }
                    return false;
                case '-':
                    this.struct103_0.Advance();
                    this.currentPrecedence = 1;
                    this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_19;
                    return true;
                case '{':
                    this.struct103_0.Advance();
                    this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_95;
                    return true;
                case '}':
                    this.struct103_0.Advance();
                    this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_96;
                    return true;
            }
            CalculationSettings symbols = this.struct103_0.GetSymbols();
            if (current == symbols.method_3())
            {
                this.struct103_0.Advance();
                this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_97;
                return true;
            }
            if (current != symbols.method_9())
                return false;
            this.struct103_0.Advance();
            this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_98;
            return true;
        }

        internal bool ReadOperator()
        {
            this.opCount = this.struct103_0.CountSpaces();
            this.currentPrecedence = -1;
            this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_0;
            char current = this.struct103_0.Current();
            if (current == char.MinValue)
                return true;
            switch (current)
            {
                case '%':
                    this.struct103_0.Advance();
                    this.currentPrecedence = 1;
                    this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_20;
                    return true;
                case '&':
                    this.struct103_0.Advance();
                    this.currentPrecedence = 6;
                    this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_8;
                    return true;
                case ')':
                    this.struct103_0.Advance();
                    this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_94;
                    return true;
                case '*':
                    this.struct103_0.Advance();
                    this.currentPrecedence = 4;
                    this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_5;
                    return true;
                case '+':
                    this.struct103_0.Advance();
                    this.currentPrecedence = 5;
                    this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_3;
                    return true;
                case '-':
                    this.struct103_0.Advance();
                    this.currentPrecedence = 5;
                    this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_4;
                    return true;
                case '/':
                    this.struct103_0.Advance();
                    this.currentPrecedence = 4;
                    this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_6;
                    return true;
                case ':':
                    this.struct103_0.Advance();
                    this.currentPrecedence = 0;
                    this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_17;
                    return true;
                case '<':
                    this.currentPrecedence = 7;
                    this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_9;
                    this.struct103_0.Advance();
                    switch (this.struct103_0.Current())
                    {
                        case '=':
                            this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_10;
                            this.struct103_0.Advance();
                            break;
                        case '>':
                            this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_14;
                            this.struct103_0.Advance();
                            break;
                    }
                    return true;
                case '=':
                    this.currentPrecedence = 7;
                    this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_11;
                    this.struct103_0.Advance();
                    return true;
                case '>':
                    this.currentPrecedence = 7;
                    this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_13;
                    this.struct103_0.Advance();
                    if (this.struct103_0.Current() == '=')
                    {
                        this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_12;
                        this.struct103_0.Advance();
                    }
                    return true;
                case '^':
                    this.struct103_0.Advance();
                    this.currentPrecedence = 3;
                    this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_7;
                    return true;
            }
            if (current == this.struct103_0.GetSymbols().method_3())
            {
                switch (this.enum173_0)
                {
                    case ParseMode.None:
                        return false;
                    case ParseMode.Primed:
                        return true;
                    case ParseMode.Locked:
                        this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_97;
                        this.struct103_0.Advance();
                        return true;
                    default:
                        this.currentPrecedence = 0;
                        this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_16;
                        this.struct103_0.Advance();
                        return true;
                }
            }
            else
            {
                if (this.opCount == 0)
                    return false;
                --this.opCount;
                this.currentPrecedence = 0;
                this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_15;
                return true;
            }
        }

        internal NodeCategory ResolveSpaceOperator(NodeCategory category, FormulaNodes.FormulaNode node)
        {
            switch (this.enum182_0)
            {
                case ArgumentKind.const_0:
                case ArgumentKind.const_2:
                    category = NodeCategory.const_2;
                    break;
                case ArgumentKind.const_4:
                    if (category == NodeCategory.const_2 && (this.hasResult || this.isVolatile))
                    {
                        category = NodeCategory.const_3;
                        break;
                    }
                    break;
                case ArgumentKind.const_5:
                    category = NodeCategory.const_3;
                    break;
                case ArgumentKind.const_6:
                    if (category == NodeCategory.const_3)
                    {
                        category = NodeCategory.const_2;
                        break;
                    }
                    break;
                case ArgumentKind.const_7:
                    if (this.hasResult || this.isVolatile)
                        category = NodeCategory.const_3;
                    else if (category == NodeCategory.const_1 || !node.IsInline())
                    {
                        category = NodeCategory.const_2;
                        break;
                    }
                    break;
                case ArgumentKind.const_8:
                    if (!this.hasResult && !this.isVolatile && this.enum181_0 != CalcMode2.const_2)
                    {
                        if (category != NodeCategory.const_3)
                        {
                            category = NodeCategory.const_2;
                            break;
                        }
                        break;
                    }
                    category = NodeCategory.const_3;
                    break;
                case ArgumentKind.const_10:
                    if (category != NodeCategory.const_3)
                    {
                        category = this.enum181_0 == CalcMode2.const_0 ? NodeCategory.const_2 : NodeCategory.const_3;
                        break;
                    }
                    break;
                case ArgumentKind.const_11:
                    if (category != NodeCategory.const_1)
                    {
                        category = NodeCategory.const_3;
                        break;
                    }
                    break;
                case ArgumentKind.const_12:
                    if (category == NodeCategory.const_2 && (this.hasResult || this.isVolatile))
                    {
                        category = NodeCategory.const_3;
                        break;
                    }
                    break;
                case ArgumentKind.const_3:
                case ArgumentKind.const_9:
                case ArgumentKind.const_13:
                    if (this.hasResult || this.isVolatile)
                        category = NodeCategory.const_3;
                    else if (this.hasRangeOperand)
                    {
                        if (category != NodeCategory.const_3)
                        {
                            category = NodeCategory.const_2;
                            break;
                        }
                        break;
                    }
                    else
                    {
                        category = NodeCategory.const_2;
                        break;
                    }
                    break;
                case ArgumentKind.const_15:
                    if (category != NodeCategory.const_1)
                    {
                        if (this.hasResult || this.isVolatile)
                        {
                            category = NodeCategory.const_3;
                            break;
                        }
                        if (!this.hasRangeOperand)
                        {
                            category = NodeCategory.const_2;
                            break;
                        }
                        break;
                    }
                    break;
            }
            return category;
        }

        internal FormulaNodes.ArgumentTypes.FunctionKind ResolveTokenKind(FormulaNodes.ArgumentTypes.FunctionKind kind) => kind;

        internal FormulaNodes.ArgumentTypes.FunctionKind ResolveParseKind(FormulaNodes.ArgumentTypes.FunctionKind kind) => kind;

        internal bool TryAddReference(out FormulaNodes.ArrayFormulaBlock block)
        {
            block = null;
            if (this.struct97_0.IsResolved())
            {
                FormulaNodes.ExternalLink.SelectionItem first;
                FormulaNodes.ExternalLink.SelectionItem last;
                FormulaNodes.ExternalLink link = this.struct97_0.ResolveBindings(this.document, out first, out last);
                if (link == null)
                    return false;
                if (first == null)
                    first = last = link.method_24(0);
                block = this.document.method_52().method_22(link, first, last, false);
                this.compiler.struct89_0.method_1(block);
            }
            return true;
        }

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
            this.document = sheet.class720_0;
            this.columnBase = columnBase;
            this.columnOffset = columnOffset;
            this.enum181_0 = mode;
            this.isArrayFormula = isArrayFormula;
            this.refStyle = style;
            this.fallbackContext = fallback;
            this.allowImplicit = allowImplicit;
            this.enum173_0 = parseMode;
            this.allowSpaces = allowSpaces;
            engine.Context.struct84_0.set_Formula(sheet);
            this.isArray = false;
            this.enum182_0 = (ArgumentKind)mode;
            this.hasRangeOperand = false;
            this.isVolatile = false;
            this.hasResult = false;
            this.argIndex = -1;
            this.opStack = engine.Arguments;
            FormulaNodes.FormulaNode result = null;
            if (this.ReadNextToken() && this.TryParseHighestPrecedence() && this.enum151_0 == FormulaNodes.ArgumentTypes.FunctionKind.const_0)
            {
                result = this.opStack[0];
                switch (result.GetNodeType())
                {
                    case FormulaNodes.ArgumentTypes.FunctionKind.const_3:
                        this.opStack[0] = new FormulaNodes.UnionOperatorToken(result.GetChild(0), result.GetChild(1));
                        break;
                    case FormulaNodes.ArgumentTypes.FunctionKind.const_4:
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
            for (int index = 0; this.opStack[index] != null; ++index)
                this.opStack[index] = null;
            this.opStack = null;
            if (result == null)
                engine.ReleaseCallStack();
            else
                cursor = this.struct103_0;
            engine.Context.struct84_0.set_Formula(null);
            return result;
        }

        internal bool ReadArrayConstant()
        {
            this.compiler.Context.struct84_0.PushLevel();
            FormulaNodes.ArrayResult values = this.compiler.Context.struct84_0.CurrentNode2().method_154(1, 1);
            this.compiler.Context.struct84_0.PopLevel();
            int savedCount = this.opCount;
            int columns = 1;
            int rows = 0;
            int column = 0;
            while (true)
            {
                FormulaNodes.ResultSink cell = values.method_3(column, rows);
                if (!this.ReadNextToken())
                    return false;
                switch (this.enum151_0)
                {
                    case FormulaNodes.ArgumentTypes.FunctionKind.const_23:
                        this.struct103_1.CopyRangeTo(ref cell.struct98_0);
                        cell.method_45();
                        break;
                    case FormulaNodes.ArgumentTypes.FunctionKind.const_26:
                        cell.method_1(this.errorValue);
                        break;
                    case FormulaNodes.ArgumentTypes.FunctionKind.const_27:
                        cell.method_13(this.boolValue);
                        break;
                    case FormulaNodes.ArgumentTypes.FunctionKind.const_28:
                    case FormulaNodes.ArgumentTypes.FunctionKind.const_29:
                        cell.method_15(this.numberValue);
                        break;
                    case FormulaNodes.ArgumentTypes.FunctionKind.const_19:
                        if (!this.struct103_0.TryParseDecimal(ref cell.NumericValue))
                            return false;
                        cell.NumericValue = -cell.NumericValue;
                        cell.method_44();
                        break;
                    case FormulaNodes.ArgumentTypes.FunctionKind.const_18:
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
                if (current == this.struct103_0.GetSymbols().method_1())
                {
                    this.struct103_0.Advance();
                    if (rows == 0)
                    {
                        values.Resize(columns = column + 1, 1);
                        continue;
                    }
                    if (column != columns)
                        continue;
                    return false;
                }
                if (current == this.struct103_0.GetSymbols().method_2())
                {
                    this.struct103_0.Advance();
                    if (column != columns)
                        return false;
                    values.Resize(columns, ++rows + 1);
                    column = 0;
                    continue;
                }
                if (current == '}' && column == columns)
                {
                    this.struct103_0.Advance();
                    FormulaNodes.ArrayResult array = new FormulaNodes.ArrayResult(rows + 1, columns);
                    array.Transpose(values);
                    array.method_8(true);
                    this.opStack[++this.argIndex] = new FormulaNodes.ArrayToken(FormulaNodes.ArgumentTypes.FunctionKind.const_72, array);
                    this.FlushShift(savedCount);
                    return true;
                }
                return false;
            }
        }

        internal bool ReadOperand(bool allowFunctions)
        {
            FormulaNodes.ArrayFormulaBlock block = null;
            FormulaNodes.CellReference3 definedName = null;
            FormulaNodes.AreaReference area = null;
            bool ownerWorkbookSet = this.GetEngine().Context.struct84_0.get_Parent() != null;
            if (this.enum151_0 == FormulaNodes.ArgumentTypes.FunctionKind.const_33)
            {
                Worksheet2 sheet = this.contextCell;
                if (this.struct97_0.IsResolved() && (sheet = this.struct97_0.ResolveSheetOnly(sheet.class720_0)) == null)
                    return false;
                FormulaNodes.CellReference3.CellRecordInfo names = sheet.class720_0.method_51();
                definedName = names.method_28(ref this.struct97_0.struct103_1, sheet, true);
                if (definedName == null)
                {
                    if ((definedName = names.method_28(ref this.struct97_0.struct103_1, null, false)) == null)
                    {
                        if (!this.struct97_0.struct103_1.IsUnquotedName(this.GetGraph()))
                            return false;
                        FormulaNodes.FunctionDefinition function = null;
                        if (allowFunctions && !this.struct97_0.IsResolved() && ((function = this.GetEngine().ReadFormula(ref this.struct97_0.struct103_1)) != null && function.isAddInFunction))
                        {
                            CharBuffer functionName = function.Name();
                            CharBuffer nameText = new CharBuffer(6 + functionName.method_15());
                            nameText.method_56("");
                            nameText.method_31(ref functionName);
                            this.struct97_0.struct103_1 = new FormulaCursor(this.GetGraph().method_79(), nameText);
                            if ((definedName = names.method_28(ref this.struct97_0.struct103_1, null, false)) == null)
                            {
                                definedName = names.method_12();
                                FormulaNodes.FormulaNode errorNode = this.compiler.InternNode(this.GetEngine().GetError(SpreadsheetGear.ValueError.Name));
                                definedName.method_63(nameText, null, errorNode, false, false);
                                definedName.method_64();
                                this.compiler.struct89_0.method_1(definedName);
                            }
                        }
                        else if (function != null)
                            this.CreateNameReference(ref block, ref area, new FormulaCursor(this.GetGraph().method_79(), function.Name()));
                        else if (this.struct97_0.struct103_1.MatchesRemaining(""))
                        {
                            this.CreateNameReference(ref block, ref area, this.struct97_0.struct103_1);
                        }
                        else
                        {
                            definedName = names.method_12();
                            definedName.method_65(ref this.struct97_0.struct103_1, this.struct97_0.IsResolved() ? sheet : null, true, true);
                            this.compiler.struct89_0.method_1(definedName);
                        }
                    }
                }
                else if (this.allowImplicit && !ownerWorkbookSet)
                {
                    block = sheet.class720_0.method_52().method_23(sheet);
                    this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_46;
                }
            }
            else
            {
                FormulaNodes.ExternalLink.SelectionItem branch1;
                FormulaNodes.ExternalLink.SelectionItem branch2;
                FormulaNodes.ExternalLink link = this.struct97_0.ResolveBindings(this.document, out branch1, out branch2);
                if (link == null)
                    return false;
                if (branch1 != branch2)
                    return false;
                Workbook2 linkedBook = link.LinkedBook();
                if (linkedBook != null)
                {
                    Worksheet2 sheet = branch1 != null ? branch1.method_9() : null;
                    if (sheet == null && !ownerWorkbookSet)
                    {
                        sheet = this.fallbackContext;
                        if (sheet != null && sheet.class720_0 != linkedBook)
                            sheet = null;
                    }
                    FormulaNodes.CellReference3.CellRecordInfo names = linkedBook.method_51();
                    if (sheet != null)
                    {
                        definedName = names.method_28(ref this.struct97_0.struct103_1, sheet, false);
                        if (definedName != null && definedName.Formula() == null && !ownerWorkbookSet && !link.IsAttached())
                            definedName = null;
                    }
                    if (definedName == null)
                    {
                        if (branch1 == null || !ownerWorkbookSet)
                            definedName = names.method_28(ref this.struct97_0.struct103_1, null, false);
                        if (definedName == null)
                        {
                            if (link.IsAttached())
                            {
                                definedName = names.method_36(this.struct97_0.struct103_1, branch1 != null ? branch1.method_9() : null, true);
                                this.compiler.struct89_0.method_1(definedName);
                            }
                            else if (branch1 == null)
                            {
                                branch1 = link.method_24(0);
                                if (branch1.method_9() != null && (definedName = names.method_28(ref this.struct97_0.struct103_1, branch1.method_9(), false)) == null)
                                    branch1 = null;
                            }
                        }
                    }
                }
                if (definedName != null)
                {
                    Worksheet2 scope = definedName.Scope();
                    branch1 = scope != null ? link.method_24(scope.Index) : null;
                    if (definedName.method_15() == this.document)
                    {
                        block = this.document.method_52().method_22(link, branch1, branch1, false);
                        this.compiler.struct89_0.method_1(block);
                    }
                    else
                    {
                        block = this.document.method_52().method_22(link, null, null, false);
                        this.compiler.struct89_0.method_1(block);
                        FormulaCursor nameText = new FormulaCursor(this.struct103_0.GetSymbols(), definedName.NameText());
                        area = block.method_26().GetOrCreateCacheData().method_24(scope != null ? scope.Index : -1, nameText, null, definedName, FormulaNodes.AreaReference.Enum149.flag_0);
                        this.compiler.struct89_0.method_1(area);
                        definedName = null;
                    }
                }
                else
                {
                    if (!this.struct97_0.struct103_1.IsUnquotedName(this.GetGraph()))
                        return false;
                    block = this.document.method_52().method_22(link, null, null, false);
                    area = link.GetOrCreateCacheData().method_24(branch1 != null ? branch1.method_5() : -1, this.struct97_0.struct103_1, null, null, FormulaNodes.AreaReference.Enum149.flag_0);
                    this.compiler.struct89_0.method_1(area);
                }
            }
            if (block == null)
                this.opStack[++this.argIndex] = new FormulaNodes.CellReference(this.enum151_0, definedName, this.fallbackContext);
            else
                this.opStack[++this.argIndex] = new FormulaNodes.AreaReferenceNode(this.enum151_0, block, area, definedName, this.fallbackContext);
            return true;
        }

        private void CreateNameReference(
          ref FormulaNodes.ArrayFormulaBlock block,
          ref FormulaNodes.AreaReference area,
          FormulaCursor nameText)
        {
            CalcEngine engine = this.GetEngine();
            block = this.document.method_52().method_26(true);
            engine.struct89_0.method_1(block);
            FormulaNodes.AreaReference.ItemSetDeltaRecord cache = block.method_26().GetOrCreateCacheData();
            area = cache.method_21(-1, this.struct97_0.struct103_1);
            if (area == null)
            {
                FormulaNodes.FormulaNode errorNode = engine.InternNode(this.GetEngine().GetError(SpreadsheetGear.ValueError.Ref));
                area = cache.method_24(-1, nameText, errorNode, null, FormulaNodes.AreaReference.Enum149.flag_0);
            }
            engine.struct89_0.method_1(area);
            this.enum151_0 = FormulaNodes.ArgumentTypes.FunctionKind.const_46;
        }

        internal bool ParseExpression()
        {
            FormulaNodes.FunctionBase function = this.functionInfo;
            bool savedHasResult = this.hasResult;
            bool savedIsVolatile = this.isVolatile;
            bool savedHasRangeOperand = this.hasRangeOperand;
            FormulaNodes.ArgumentTypes.FunctionKind kind = this.enum151_0;
            bool savedIsArray = this.isArray;
            ParseMode savedMode = this.enum173_0;
            int savedCount = this.opCount;
            this.isArray = true;
            this.enum173_0 = ParseMode.Locked;
            if (function.enum182_0 == ArgumentKind.const_3)
                kind += 32;
            else if (function.enum182_0 == ArgumentKind.const_5)
                kind += 64;
            FormulaNodes.FormulaNode node;
            if (function.maxArgs == 0)
            {
                if (!this.ReadOperator() || this.enum151_0 != FormulaNodes.ArgumentTypes.FunctionKind.const_94)
                {
                    this.isArray = savedIsArray;
                    this.enum173_0 = savedMode;
                    return false;
                }
                node = this.compiler.CreateToken(kind, function.functionId, ++this.argIndex, 0, this.document);
            }
            else
            {
                if (!this.ReadNextToken())
                {
                    this.isArray = savedIsArray;
                    this.enum173_0 = savedMode;
                    return false;
                }
                int count = 0;
                while (this.enum151_0 != FormulaNodes.ArgumentTypes.FunctionKind.const_94)
                {
                    ArgumentKind previous = this.enum182_0;
                    this.enum182_0 = function.GetArgType(count);
                    if (previous == ArgumentKind.const_13 && this.enum182_0 == ArgumentKind.const_3)
                        this.enum182_0 = ArgumentKind.const_13;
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
                            if (this.enum181_0 == CalcMode2.const_2)
                                this.enum182_0 = ArgumentKind.const_5;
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
                    switch (this.enum181_0)
                    {
                        case CalcMode2.const_2:
                            if (this.enum182_0 == ArgumentKind.const_5)
                                this.hasResult = true;
                            else if (this.enum182_0 == ArgumentKind.const_4 || this.enum182_0 == ArgumentKind.const_11 || this.enum182_0 == ArgumentKind.const_12 || this.enum182_0 == ArgumentKind.const_7 || this.enum182_0 == ArgumentKind.const_8)
                                this.isVolatile = true;
                            else if (this.enum182_0 == ArgumentKind.const_10)
                                this.hasRangeOperand = true;
                            break;
                        case CalcMode2.const_0:
                            if (this.enum182_0 == ArgumentKind.const_5)
                                this.hasResult = true;
                            else if (this.enum182_0 == ArgumentKind.const_11)
                                this.isVolatile = true;
                            else if (this.enum182_0 == ArgumentKind.const_10 || this.enum182_0 == ArgumentKind.const_12 || this.enum182_0 == ArgumentKind.const_7 || this.enum182_0 == ArgumentKind.const_8)
                                this.hasRangeOperand = true;
                            break;
                        default:
                            if (this.enum182_0 == ArgumentKind.const_4 || this.enum182_0 == ArgumentKind.const_5 || this.enum182_0 == ArgumentKind.const_12 || this.enum182_0 == ArgumentKind.const_11 || this.enum182_0 == ArgumentKind.const_7 || this.enum182_0 == ArgumentKind.const_8 || this.enum182_0 == ArgumentKind.const_10 || (function.enum182_0 == ArgumentKind.const_3 && this.enum182_0 != ArgumentKind.const_13) || function.enum182_0 == ArgumentKind.const_5)
                                this.hasResult = true;
                            break;
                    }
                    if (!this.TryParseHighestPrecedence())
                        return false;
                    FormulaNodes.FormulaNode.smethod_2(ref this, ref this.opStack[this.argIndex]);
                    this.enum182_0 = previous;
                    this.hasResult = savedHasResult;
                    this.isVolatile = savedIsVolatile;
                    this.hasRangeOperand = savedHasRangeOperand;
                    ++count;
                    if (this.enum151_0 == FormulaNodes.ArgumentTypes.FunctionKind.const_97)
                    {
                        if (count == function.maxArgs || !this.ReadNextToken())
                            return false;
                        if (this.enum151_0 == FormulaNodes.ArgumentTypes.FunctionKind.const_94)
                        {
                            this.opStack[++this.argIndex] = this.compiler.BlankNode;
                            ++count;
                        }
                    }
                    else if (this.enum151_0 != FormulaNodes.ArgumentTypes.FunctionKind.const_94)
                        return false;
                }
                if (count < function.minArgs)
                    return false;
                this.argIndex -= count - 1;
                if ((kind & FormulaNodes.ArgumentTypes.FunctionKind.const_1) != 0)
                {
                    node = this.compiler.CreateToken(kind, function.functionId, this.argIndex, count, this.document);
                }
                else
                {
                    if (function.functionId == 1 || function.functionId == 100 || function.functionId == 255)
                        kind = FormulaNodes.ArgumentTypes.FunctionKind.const_32;
                    node = this.compiler.CreateFunctionToken(kind, function.functionId, this.argIndex, count, this.enum181_0, this.document);
                    if (function.functionId == 255)
                        --this.argIndex;
                }
            }
            this.opStack[this.argIndex] = node;
            this.isArray = savedIsArray;
            this.enum173_0 = savedMode;
            this.FlushShift(savedCount);
            this.FlushCurrentOp();
            return this.ReadOperator();
        }
    }
}
