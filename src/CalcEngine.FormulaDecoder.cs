internal sealed partial class CalcEngine : CalcBase
{
    /// <summary>
    /// Builds a node tree from a token stream in postfix order. Each token kind either pushes a
    /// node onto the shared Arguments array, folds the top entries into one node, or only updates
    /// pending state (operatorKind and the two space attributes). top indexes the highest filled
    /// slot and starts at -1. A well-formed stream leaves one node in slot 0, which goes through
    /// ResolveArrayRange and WrapResult and is returned. On an exception, the nodes still on the
    /// stack are handed back before the exception is rethrown.
    /// </summary>
    internal FormulaNodes.FormulaNode DecodeFormula(int length, BiffRecordWriter reader, FormulaNodes.AreaReference area, bool localScope, bool isShared, CalcMode2 mode, Worksheet2 sheet, bool resetMark, bool keepTrailingData, bool wrapAsReference, bool referenceOption)
    {
        // This runs before the current workbook is set or the stack is touched, and only when
        // reader.IsFinished is already true.
        if (reader.IsFinished)
        {
            this.RefreshDependents(reader);
        }
        // stack is the same array the CallFunction helpers below fill at slots 0 to 3, so calling
        // them during a decode would overwrite entries. Slots are not cleared when the decode
        // ends.
        FormulaNodes.FormulaNode[] stack = this.Arguments;
        int top = -1;
        // The current workbook is set outside the try, and both the normal return and the catch
        // block set it back to null, so it stays set only while this call runs.
        this.Context.StateRef.SetCurrentWorkbook(reader.GetBook());
        try
        {
            // ResetMark, when requested, runs before ReadBlock, so the block is read after the
            // reset.
            if (resetMark)
            {
                reader.ResetMark();
            }
            FormulaNodes.ArgumentTypes.BlockSlice block;
            // Most token fields below come from block. The array constant dimensions and values,
            // and the MemArea trailing count, are read straight from reader.
            reader.ReadBlock(length, out block, area);
            // 65535 marks that no attribute is pending in either field. A Space attribute token
            // stores its value here, and the wrap step after the switch consumes it on a later
            // node.
            ushort leadingAttribute = 65535;
            ushort trailingAttribute = 65535;
            // operatorKind is read by the Intersect, Union and Range cases. Until a MemArea or
            // MemoryFunction family token updates it, those nodes get MemoryFunction.
            FormulaNodes.ArgumentTypes.FunctionKind operatorKind = FormulaNodes.ArgumentTypes.FunctionKind.MemoryFunction;
            do
            {
                // Each pass reads one token kind and handles it. node stays null for tokens that
                // only pass over data or change pending state, and a null node leaves the stack
                // unchanged.
                FormulaNodes.ArgumentTypes.FunctionKind kind = block.method_7();
                FormulaNodes.FormulaNode node = null;
                switch (kind)
                {
                    case FormulaNodes.ArgumentTypes.FunctionKind.Add:
                        {
                            // This is the binary pattern used by every two-operand case. top drops
                            // by one, so the left operand is stack[top] and the right is
                            // stack[top+1], and the result is later stored over stack[top].
                            // Example: with nodes in slots 0 to 2 (top 2), top becomes 1, slots 1
                            // and 2 are combined, and the result lands in slot 1.
                            top = top - 1;
                            // ResolveArrayRange gets the two operand slots before they are read.
                            // Only the Add, Subtract and Concatenate cases make this call.
                            this.ResolveArrayRange(top, 2);
                            // The folding helper is used only while block.method_0() is still
                            // positive after this token. When it is zero, a UnionOperatorToken is
                            // built from the same two operands instead.
                            node = (block.method_0() > 0 ? this.MakeBinaryOperator(stack[top], stack[top + 1], top) : new FormulaNodes.UnionOperatorToken(stack[top], stack[top + 1]));
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.Subtract:
                        {
                            top = top - 1;
                            this.ResolveArrayRange(top, 2);
                            // This makes the same choice as Add: CreateProduct while
                            // block.method_0() is positive, otherwise a RoundedSubtractNode.
                            node = (block.method_0() > 0 ? this.CreateProduct(stack[top], stack[top + 1], top) : new FormulaNodes.RoundedSubtractNode(stack[top], stack[top + 1]));
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.Multiply:
                        {
                            top = top - 1;
                            // Multiply goes to CreateDoubleComparison with no ResolveArrayRange
                            // call beforehand.
                            node = this.CreateDoubleComparison(stack[top], stack[top + 1], top);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.Divide:
                        {
                            top = top - 1;
                            // MakeCompareNode builds one of three divide node types, depending on
                            // how TryNormalizeOperands rewrites the operands.
                            node = this.MakeCompareNode(stack[top], stack[top + 1], top);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.Power:
                        {
                            top = top - 1;
                            node = this.CreateExponent(stack[top], stack[top + 1], top);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.Concatenate:
                        {
                            top = top - 1;
                            this.ResolveArrayRange(top, 2);
                            node = new FormulaNodes.ConcatenateNode(stack[top], stack[top + 1]);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.LessThan:
                        {
                            top = top - 1;
                            // Each comparison passes its own kind and a matching predicate type
                            // argument to the same generic helper.
                            node = this.CreateGenericComparison<FormulaNodes.LessThanPredicate>(FormulaNodes.ArgumentTypes.FunctionKind.LessThan, stack[top], stack[top + 1], top);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.LessOrEqual:
                        {
                            top = top - 1;
                            node = this.CreateGenericComparison<FormulaNodes.LessOrEqualPredicate>(FormulaNodes.ArgumentTypes.FunctionKind.LessOrEqual, stack[top], stack[top + 1], top);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.Equal:
                        {
                            top = top - 1;
                            node = this.CreateGenericComparison<FormulaNodes.EqualPredicate>(FormulaNodes.ArgumentTypes.FunctionKind.Equal, stack[top], stack[top + 1], top);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.GreaterOrEqual:
                        {
                            top = top - 1;
                            node = this.CreateGenericComparison<FormulaNodes.GreaterOrEqualPredicate>(FormulaNodes.ArgumentTypes.FunctionKind.GreaterOrEqual, stack[top], stack[top + 1], top);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.GreaterThan:
                        {
                            top = top - 1;
                            node = this.CreateGenericComparison<FormulaNodes.GreaterThanPredicate>(FormulaNodes.ArgumentTypes.FunctionKind.GreaterThan, stack[top], stack[top + 1], top);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.NotEqual:
                        {
                            top = top - 1;
                            node = this.CreateGenericComparison<FormulaNodes.NotEqualPredicate>(FormulaNodes.ArgumentTypes.FunctionKind.NotEqual, stack[top], stack[top + 1], top);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.Intersect:
                        {
                            top = top - 1;
                            // The three kinds below use the kind last set by the MemArea or
                            // MemoryFunction family, not their own token kind.
                            node = new FormulaNodes.IntersectionOperator(operatorKind, stack[top], stack[top + 1]);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.Union:
                        {
                            top = top - 1;
                            node = new FormulaNodes.BinaryOperatorNode(operatorKind, stack[top], stack[top + 1]);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.Range:
                        {
                            top = top - 1;
                            node = new FormulaNodes.RangeNode(operatorKind, stack[top], stack[top + 1]);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.UnaryPlus:
                        {
                            // This is the unary pattern: top is not changed, and the new node
                            // wraps stack[top] and is later written back into that same slot.
                            node = new FormulaNodes.UnaryPlusNode(stack[top]);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.UnaryMinus:
                        {
                            node = new FormulaNodes.NegateNode(stack[top]);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.Percent:
                        {
                            node = new FormulaNodes.PercentNode(stack[top]);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.Parenthesis:
                        {
                            node = new FormulaNodes.ParenthesisNode(stack[top]);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.MissingArgument:
                        {
                            // This is the push pattern: top rises by one before the node is made,
                            // and the node is stored into the new slot after the switch. The
                            // engine's BlankNode is pushed for a missing argument.
                            top = top + 1;
                            node = this.BlankNode;
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.String:
                        {
                            // method_6 fills Context2.scratchBuffer, which CreateStructRef then
                            // reads by reference, so these two calls must stay in this order with
                            // no other use of the buffer in between.
                            block.method_6(this.Context2, ref this.Context2.scratchBuffer);
                            top = top + 1;
                            node = this.CreateStructRef(ref this.Context2.scratchBuffer, reader.GetBook());
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.Extended:
                        {
                            // IsPrefetching is set on reader for every Extended token and is not
                            // reset in this method.
                            reader.IsPrefetching = true;
                            top = top + 1;
                            byte errorKind = block.method_2();
                            int skip;
                            // Kinds 1, 2, 3, 6 and 7 pass 4 to block.method_9, and kind 10 passes
                            // 13. Any other kind sets top to -1 and passes the value
                            // block.method_0() returns, so no node is produced and the stack
                            // counts as empty.
                            switch (errorKind)
                            {
                                case 1:
                                case 2:
                                case 3:
                                case 6:
                                case 7:
                                    {
                                        skip = 4;
                                        break;
                                    }
                                case 10:
                                    {
                                        skip = 13;
                                        break;
                                    }
                                default:
                                    {
                                        top = -1;
                                        skip = block.method_0();
                                        break;
                                    }
                            }
                            block.method_9(skip);
                            // For the listed kinds top is at least 0 after the push, so the token
                            // becomes the node GetError returns for ValueError.Name. After the
                            // default branch node is null and nothing is stored.
                            node = (top >= 0 ? this.GetError(SpreadsheetGear.ValueError.Name) : null);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.Attribute:
                        {
                            // Flags are tested in order and only the first match acts:
                            // AttributeChoose, then Sum, then Space. Any other flag combination
                            // consumes the token with no effect.
                            FormulaNodes.ArgumentTypes.InstructionFlags flags = (FormulaNodes.ArgumentTypes.InstructionFlags)block.method_2();
                            ushort attribute = block.method_8();
                            // AttributeChoose skips a table of attribute+1 two-byte entries. For example,
                            // attribute 3 skips 8 bytes. No node is produced.
                            if ((flags & FormulaNodes.ArgumentTypes.InstructionFlags.AttributeChoose) != 0)
                            {
                                block.method_9((attribute + 1) * 2);
                            }
                            else if ((flags & FormulaNodes.ArgumentTypes.InstructionFlags.Sum) != 0)
                            {
                                // Sum wraps the current top entry in place, with top unchanged,
                                // and always uses kind FunctionVarValue.
                                node = new FormulaNodes.SingleSumFunction(FormulaNodes.ArgumentTypes.FunctionKind.FunctionVarValue, stack[top]);
                            }
                            else if ((flags & FormulaNodes.ArgumentTypes.InstructionFlags.Space) != 0)
                            {
                                // Bit 4 of the attribute selects the slot. With 4 clear the value
                                // waits as a leading attribute, and with 4 set it waits as a
                                // trailing one. Example: attribute 1 is leading and attribute 5 is
                                // trailing. A second Space token before the next node overwrites
                                // the earlier pending value.
                                if ((attribute & 4) == 0)
                                {
                                    leadingAttribute = attribute;
                                }
                                else
                                {
                                    trailingAttribute = attribute;
                                }
                            }
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.ErrorConstant:
                        {
                            top = top + 1;
                            // The raw byte is cast to ErrorCode and converted by
                            // Worksheet2.ToValueError, and then GetError supplies the node.
                            node = this.GetError(Worksheet2.ToValueError((ErrorCode)block.method_2()));
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.Boolean:
                        {
                            top = top + 1;
                            // Any nonzero byte decodes as true.
                            node = this.GetBool(block.method_2() != 0);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.Integer:
                        {
                            top = top + 1;
                            // method_8 yields a value that can be assigned to ushort, since the
                            // Attribute case stores it in one. Integer constants here therefore
                            // range from 0 to 65535.
                            int value = block.method_8();
                            node = this.GetInt(value);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.Number:
                        {
                            top = top + 1;
                            // The number node comes from block.method_4, which receives this
                            // engine.
                            node = block.method_4(this);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.ArrayConstant:
                    case FormulaNodes.ArgumentTypes.FunctionKind.ArrayConstantValue:
                    case FormulaNodes.ArgumentTypes.FunctionKind.ArrayConstantArray:
                        {
                            // Both dimensions are stored minus one. Example: a column byte of 2
                            // and a row word of 0 give a 1-row, 3-column array. Unlike other
                            // tokens, these values are read from reader, not from block.
                            int columns = reader.ReadByte() + 1;
                            int rows = reader.ReadUInt16() + 1;
                            FormulaNodes.ArrayResult array = new FormulaNodes.ArrayResult(rows, columns);
                            for (int row = 0; row < rows; row++)
                            {
                                for (int column = 0; column < columns; column++)
                                {
                                    // Cells are filled row by row, each row left to right, in the
                                    // order reader supplies them.
                                    array.SetCellValue(row, column, reader);
                                }
                            }
                            // The array is locked before the token wraps it.
                            array.SetLocked(true);
                            top = top + 1;
                            node = new FormulaNodes.ArrayToken(kind, array);
                            // The 7 passed to block.method_9 is applied only after the array has
                            // been built from reader.
                            block.method_9(7);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.Function:
                    case FormulaNodes.ArgumentTypes.FunctionKind.FunctionValue:
                    case FormulaNodes.ArgumentTypes.FunctionKind.FunctionArray:
                        {
                            int functionIndex = block.method_8();
                            FormulaNodes.FunctionBase function = this.GetFunctionInfo(reader, functionIndex);
                            // A fixed-argument function takes its count from the table. minArgs
                            // and maxArgs must match, and a mismatch is reported through
                            // reader.OnEndOfData.
                            int argumentCount = function.minArgs;
                            if (argumentCount != function.maxArgs)
                            {
                                reader.OnEndOfData();
                            }
                            // top moves down to the first argument slot. Example: top 4 and a
                            // three-argument function give top 2, arguments in slots 2 to 4, and
                            // the result stored in slot 2. A zero-argument function gives top + 1,
                            // which acts as a push.
                            top = top - argumentCount + 1;
                            node = this.CreateToken(kind, functionIndex, top, argumentCount, reader.GetBook());
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.FunctionVar:
                    case FormulaNodes.ArgumentTypes.FunctionKind.FunctionVarValue:
                    case FormulaNodes.ArgumentTypes.FunctionKind.FunctionVarArray:
                        {
                            // Variable-argument tokens carry their own count. It is checked
                            // against the table's minArgs and maxArgs after top has been adjusted.
                            int argumentCount = block.method_2();
                            int functionIndex = block.method_8();
                            // Index 255 lowers the count passed to the function by one. Example:
                            // count byte 3 with top 3 gives argumentCount 2, top 2, and slots 2
                            // and 3 as arguments. top then drops to 1 and the result overwrites
                            // slot 1, so three stack entries become one.
                            if (functionIndex == 255)
                            {
                                argumentCount = argumentCount - 1;
                            }
                            top = top - argumentCount + 1;
                            FormulaNodes.FunctionBase function = this.GetFunctionInfo(reader, functionIndex);
                            if (argumentCount < function.minArgs || argumentCount > function.maxArgs)
                            {
                                reader.OnEndOfData();
                            }
                            node = this.CreateFunctionToken(kind, functionIndex, top, argumentCount, mode, reader.GetBook());
                            if (functionIndex == 255)
                            {
                                top = top - 1;
                            }
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.Name:
                    case FormulaNodes.ArgumentTypes.FunctionKind.NameValue:
                    case FormulaNodes.ArgumentTypes.FunctionKind.NameArray:
                        {
                            top = top + 1;
                            // The token stores the name index plus one, so one is subtracted
                            // before the lookup. The lookup also receives reader.Tracker.Items732
                            // and localScope, and sheet is passed to the node.
                            node = new FormulaNodes.CellReference(kind, reader.GetBook().GetDefinedNamesState().method_37(reader.Tracker.Items732, block.method_8() - 1, localScope), sheet);
                            block.method_9(2);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.Reference:
                    case FormulaNodes.ArgumentTypes.FunctionKind.ReferenceValue:
                    case FormulaNodes.ArgumentTypes.FunctionKind.ReferenceArray:
                        {
                            // The second word packs flags in its high bits: 32768 marks a relative
                            // row, 16384 marks a relative column, and only the low 8 bits are kept
                            // as the column. Example: 49157 gives both flags set and column 5.
                            int row = block.method_8();
                            int column = block.method_8();
                            bool rowRelative = (column & 32768) != 0;
                            bool columnRelative = (column & 16384) != 0;
                            column = column & 255;
                            if (rowRelative)
                            {
                                // Only relative parts go through ClampRow and ClampColumn, which
                                // receive isShared. Absolute row and column values are used as
                                // read.
                                row = CalcEngine.ClampRow(isShared, row, reader);
                            }
                            if (columnRelative)
                            {
                                column = CalcEngine.ClampColumn(isShared, column, reader);
                            }
                            top = top + 1;
                            node = this.CreateReference(kind, reader.GetContext(), row, rowRelative, column, columnRelative, referenceOption);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.Area:
                    case FormulaNodes.ArgumentTypes.FunctionKind.AreaValue:
                    case FormulaNodes.ArgumentTypes.FunctionKind.AreaArray:
                        {
                            int firstRow = block.method_8();
                            int lastRow = block.method_8();
                            int firstColumn = block.method_8();
                            int lastColumn = block.method_8();
                            bool firstRowRelative = (firstColumn & 32768) != 0;
                            bool firstColumnRelative = (firstColumn & 16384) != 0;
                            firstColumn = firstColumn & 255;
                            bool lastRowRelative = (lastColumn & 32768) != 0;
                            bool lastColumnRelative = (lastColumn & 16384) != 0;
                            lastColumn = lastColumn & 255;
                            // A span from row 0 to 65535, or from column 0 to 255, is widened to
                            // the engine's limits. This test uses the raw values, before any
                            // relative adjustment.
                            if (firstRow == 0 && lastRow == 65535)
                            {
                                lastRow = SpreadsheetLimits.MaxRowIndex;
                            }
                            if (firstColumn == 0 && lastColumn == 255)
                            {
                                lastColumn = SpreadsheetLimits.MaxColumnIndex;
                            }
                            if (firstRowRelative)
                            {
                                firstRow = CalcEngine.ClampRow(isShared, firstRow, reader);
                            }
                            if (firstColumnRelative)
                            {
                                firstColumn = CalcEngine.ClampColumn(isShared, firstColumn, reader);
                            }
                            // In a shared formula, a relative last row or column that was just
                            // widened to the limit stays there instead of going through ClampRow
                            // or ClampColumn. Outside shared formulas, a relative last part is
                            // always adjusted.
                            if (lastRowRelative && (!isShared || lastRow != SpreadsheetLimits.MaxRowIndex))
                            {
                                lastRow = CalcEngine.ClampRow(isShared, lastRow, reader);
                            }
                            if (lastColumnRelative && (!isShared || lastColumn != SpreadsheetLimits.MaxColumnIndex))
                            {
                                lastColumn = CalcEngine.ClampColumn(isShared, lastColumn, reader);
                            }
                            top = top + 1;
                            // reader.GetContext() supplies the sheet that MakeReferenceNode uses
                            // to choose between sheet-bound and sheet-free node types.
                            node = this.MakeReferenceNode(kind, reader.GetContext(), firstRow, firstRowRelative, firstColumn, firstColumnRelative, lastRow, lastRowRelative, lastColumn, lastColumnRelative, mode);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.MemArea:
                    case FormulaNodes.ArgumentTypes.FunctionKind.MemAreaValue:
                    case FormulaNodes.ArgumentTypes.FunctionKind.MemAreaArray:
                        {
                            // The kind 3 above this token becomes operatorKind, which a later
                            // Intersect, Union or Range token reads. No node is produced.
                            operatorKind = (FormulaNodes.ArgumentTypes.FunctionKind)((int)kind + 3);
                            block.method_9(6);
                            // With keepTrailingData false, a count word is read from reader and
                            // count * 8 bytes are skipped, so a count of 2 skips 16 bytes. With it
                            // true, that data is left in reader.
                            if (!keepTrailingData)
                            {
                                int count = reader.ReadUInt16();
                                reader.SkipBytes(count * 8);
                            }
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.MemError:
                    case FormulaNodes.ArgumentTypes.FunctionKind.MemErrorValue:
                    case FormulaNodes.ArgumentTypes.FunctionKind.MemErrorArray:
                    case FormulaNodes.ArgumentTypes.FunctionKind.MemNoMemory:
                    case FormulaNodes.ArgumentTypes.FunctionKind.MemNoMemoryValue:
                    case FormulaNodes.ArgumentTypes.FunctionKind.MemNoMemoryArray:
                        {
                            // These kinds produce no node and leave both the stack and
                            // operatorKind unchanged.
                            block.method_9(6);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.MemoryFunction:
                    case FormulaNodes.ArgumentTypes.FunctionKind.MemoryFunctionValue:
                    case FormulaNodes.ArgumentTypes.FunctionKind.MemoryFunctionArray:
                        {
                            // This token resets operatorKind to its own kind. Before any such
                            // token, operatorKind starts at MemoryFunction.
                            operatorKind = kind;
                            block.method_9(2);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.ReferenceError:
                    case FormulaNodes.ArgumentTypes.FunctionKind.ReferenceErrorValue:
                    case FormulaNodes.ArgumentTypes.FunctionKind.ReferenceErrorArray:
                        {
                            // An error reference pushes a node of the token's own kind. This case
                            // and the AreaError case differ only in the node type and the amount
                            // given to block.method_9 (4 here, 8 there).
                            block.method_9(4);
                            top = top + 1;
                            node = new FormulaNodes.ErrorValueNode(kind);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.AreaError:
                    case FormulaNodes.ArgumentTypes.FunctionKind.AreaErrorValue:
                    case FormulaNodes.ArgumentTypes.FunctionKind.AreaErrorArray:
                        {
                            block.method_9(8);
                            top = top + 1;
                            node = new FormulaNodes.AreaErrorNode(kind);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.ReferenceN:
                    case FormulaNodes.ArgumentTypes.FunctionKind.ReferenceNValue:
                    case FormulaNodes.ArgumentTypes.FunctionKind.ReferenceNArray:
                        {
                            int row = block.method_8();
                            int column = block.method_8();
                            bool rowRelative = (column & 32768) != 0;
                            bool columnRelative = (column & 16384) != 0;
                            column = column & 255;
                            // The row is offset through reader.GetLength() and wrapped in two
                            // steps: add and keep 16 bits, then subtract and keep 20 bits.
                            // Example: row 65535 with length 10 gives 9, then -1, kept as 1048575.
                            // Row 3 with length 10 gives 13, then 3. Columns do the same with
                            // reader.GetMark(), keeping 8 bits and then 14 bits: column 255 with
                            // mark 4 gives 3, then 16383.
                            if (rowRelative)
                            {
                                row = row + reader.GetLength() & 65535;
                                row = row - reader.GetLength() & 1048575;
                            }
                            if (columnRelative)
                            {
                                column = column + reader.GetMark() & 255;
                                column = column - reader.GetMark() & 16383;
                            }
                            top = top + 1;
                            // These token kinds are built as the reference kind 8 below them. For
                            // example, ReferenceN becomes Reference.
                            node = this.CreateReference((FormulaNodes.ArgumentTypes.FunctionKind)((int)kind - 8), reader.GetContext(), row, rowRelative, column, columnRelative, referenceOption);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.AreaN:
                    case FormulaNodes.ArgumentTypes.FunctionKind.AreaNValue:
                    case FormulaNodes.ArgumentTypes.FunctionKind.AreaNArray:
                        {
                            int firstRow = block.method_8();
                            int lastRow = block.method_8();
                            int firstColumn = block.method_8();
                            int lastColumn = block.method_8();
                            bool firstRowRelative = (firstColumn & 32768) != 0;
                            bool firstColumnRelative = (firstColumn & 16384) != 0;
                            firstColumn = firstColumn & 255;
                            bool lastRowRelative = (lastColumn & 32768) != 0;
                            bool lastColumnRelative = (lastColumn & 16384) != 0;
                            lastColumn = lastColumn & 255;
                            // Relative parts are first shifted forward with 16-bit row and 8-bit
                            // column wrapping. As in ReferenceN, isShared and the clamp helpers
                            // play no part.
                            if (firstRowRelative)
                            {
                                firstRow = firstRow + reader.GetLength() & 65535;
                            }
                            if (lastRowRelative)
                            {
                                lastRow = lastRow + reader.GetLength() & 65535;
                            }
                            if (firstColumnRelative)
                            {
                                firstColumn = firstColumn + reader.GetMark() & 255;
                            }
                            if (lastColumnRelative)
                            {
                                lastColumn = lastColumn + reader.GetMark() & 255;
                            }
                            // The full-span test runs on the shifted values, so a relative span
                            // whose shifted rows are 0 and 65535 is widened too. The shift is then
                            // undone with the wider 20-bit and 14-bit masks, including on a last
                            // row or column that was just widened.
                            if (firstRow == 0 && lastRow == 65535)
                            {
                                lastRow = SpreadsheetLimits.MaxRowIndex;
                            }
                            if (firstColumn == 0 && lastColumn == 255)
                            {
                                lastColumn = SpreadsheetLimits.MaxColumnIndex;
                            }
                            if (firstRowRelative)
                            {
                                firstRow = firstRow - reader.GetLength() & 1048575;
                            }
                            if (lastRowRelative)
                            {
                                lastRow = lastRow - reader.GetLength() & 1048575;
                            }
                            if (firstColumnRelative)
                            {
                                firstColumn = firstColumn - reader.GetMark() & 16383;
                            }
                            if (lastColumnRelative)
                            {
                                lastColumn = lastColumn - reader.GetMark() & 16383;
                            }
                            top = top + 1;
                            // The node is built through MakeReferenceNode with the kind 8 below,
                            // as in ReferenceN.
                            node = this.MakeReferenceNode((FormulaNodes.ArgumentTypes.FunctionKind)((int)kind - 8), reader.GetContext(), firstRow, firstRowRelative, firstColumn, firstColumnRelative, lastRow, lastRowRelative, lastColumn, lastColumnRelative, mode);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.MemAreaN:
                    case FormulaNodes.ArgumentTypes.FunctionKind.MemAreaNValue:
                    case FormulaNodes.ArgumentTypes.FunctionKind.MemAreaNArray:
                    case FormulaNodes.ArgumentTypes.FunctionKind.MemNoMemoryN:
                    case FormulaNodes.ArgumentTypes.FunctionKind.MemNoMemoryNValue:
                    case FormulaNodes.ArgumentTypes.FunctionKind.MemNoMemoryNArray:
                        {
                            // These kinds produce no node and leave operatorKind unchanged.
                            block.method_9(2);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.NameX:
                    case FormulaNodes.ArgumentTypes.FunctionKind.NameXValue:
                    case FormulaNodes.ArgumentTypes.FunctionKind.NameXArray:
                        {
                            // arrayBlock is read first and then the one-based name index, in that
                            // order from block.
                            FormulaNodes.ArrayFormulaBlock arrayBlock = block.method_1(reader);
                            int nameIndex = block.method_8() - 1;
                            block.method_9(2);
                            FormulaNodes.AreaReference areaReference = null;
                            FormulaNodes.CellReference3 cellReference = null;
                            // A name resolves in one of two ways: through the block's non-empty
                            // cache data, giving areaReference, or through the workbook's defined
                            // names, giving cellReference. Only one of the two lookups runs, and
                            // the other reference stays null.
                            if (arrayBlock != null && arrayBlock.method_26().CacheData() != null && arrayBlock.method_26().CacheData().Count != 0)
                            {
                                // An attached cache whose AutoUpdate is false is reported through
                                // reader.OnEndOfData before the lookup.
                                if (arrayBlock.method_26().IsAttached() && !arrayBlock.method_26().AutoUpdate())
                                {
                                    reader.OnEndOfData();
                                }
                                areaReference = arrayBlock.method_26().CacheData().method_20(reader, nameIndex);
                            }
                            else
                            {
                                cellReference = reader.GetBook().GetDefinedNamesState().method_37(reader.Tracker.Items732, nameIndex, localScope);
                            }
                            top = top + 1;
                            node = new FormulaNodes.AreaReferenceNode(kind, arrayBlock, areaReference, cellReference, sheet);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.Reference3D:
                    case FormulaNodes.ArgumentTypes.FunctionKind.Reference3DValue:
                    case FormulaNodes.ArgumentTypes.FunctionKind.Reference3DArray:
                        {
                            // This uses the same decoding as Reference, but arrayBlock is read
                            // first and CreateCellRef builds the node.
                            FormulaNodes.ArrayFormulaBlock arrayBlock = block.method_1(reader);
                            int row = block.method_8();
                            int column = block.method_8();
                            bool rowRelative = (column & 32768) != 0;
                            bool columnRelative = (column & 16384) != 0;
                            column = column & 255;
                            if (rowRelative)
                            {
                                row = CalcEngine.ClampRow(isShared, row, reader);
                            }
                            if (columnRelative)
                            {
                                column = CalcEngine.ClampColumn(isShared, column, reader);
                            }
                            top = top + 1;
                            node = this.CreateCellRef(kind, arrayBlock, row, rowRelative, column, columnRelative, referenceOption);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.Area3D:
                    case FormulaNodes.ArgumentTypes.FunctionKind.Area3DValue:
                    case FormulaNodes.ArgumentTypes.FunctionKind.Area3DArray:
                        {
                            // Bounds are handled the same way as in the Area case, and
                            // MakeNameNode builds the node from arrayBlock.
                            FormulaNodes.ArrayFormulaBlock arrayBlock = block.method_1(reader);
                            int firstRow = block.method_8();
                            int lastRow = block.method_8();
                            int firstColumn = block.method_8();
                            int lastColumn = block.method_8();
                            bool firstRowRelative = (firstColumn & 32768) != 0;
                            bool firstColumnRelative = (firstColumn & 16384) != 0;
                            firstColumn = firstColumn & 255;
                            bool lastRowRelative = (lastColumn & 32768) != 0;
                            bool lastColumnRelative = (lastColumn & 16384) != 0;
                            lastColumn = lastColumn & 255;
                            if (firstRow == 0 && lastRow == 65535)
                            {
                                lastRow = SpreadsheetLimits.MaxRowIndex;
                            }
                            if (firstColumn == 0 && lastColumn == 255)
                            {
                                lastColumn = SpreadsheetLimits.MaxColumnIndex;
                            }
                            if (firstRowRelative)
                            {
                                firstRow = CalcEngine.ClampRow(isShared, firstRow, reader);
                            }
                            if (firstColumnRelative)
                            {
                                firstColumn = CalcEngine.ClampColumn(isShared, firstColumn, reader);
                            }
                            if (lastRowRelative && (!isShared || lastRow != SpreadsheetLimits.MaxRowIndex))
                            {
                                lastRow = CalcEngine.ClampRow(isShared, lastRow, reader);
                            }
                            if (lastColumnRelative && (!isShared || lastColumn != SpreadsheetLimits.MaxColumnIndex))
                            {
                                lastColumn = CalcEngine.ClampColumn(isShared, lastColumn, reader);
                            }
                            top = top + 1;
                            node = this.MakeNameNode(kind, arrayBlock, firstRow, firstRowRelative, firstColumn, firstColumnRelative, lastRow, lastRowRelative, lastColumn, lastColumnRelative, mode);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.ReferenceError3D:
                    case FormulaNodes.ArgumentTypes.FunctionKind.ReferenceError3DValue:
                    case FormulaNodes.ArgumentTypes.FunctionKind.ReferenceError3DArray:
                        {
                            top = top + 1;
                            // arrayBlock is read inside the constructor call, and block.method_9
                            // then gets 4. The area variant below gets 8.
                            node = new FormulaNodes.SheetErrorNode(kind, block.method_1(reader));
                            block.method_9(4);
                            break;
                        }
                    case FormulaNodes.ArgumentTypes.FunctionKind.AreaError3D:
                    case FormulaNodes.ArgumentTypes.FunctionKind.AreaError3DValue:
                    case FormulaNodes.ArgumentTypes.FunctionKind.AreaError3DArray:
                        {
                            top = top + 1;
                            node = new FormulaNodes.SheetAreaErrorNode(kind, block.method_1(reader));
                            block.method_9(8);
                            break;
                        }
                    default:
                        {
                            // Any unlisted token kind is reported through reader.OnEndOfData, with
                            // node left null.
                            reader.OnEndOfData();
                            break;
                        }
                }
                if (node != null)
                {
                    // Every node is interned before wrapping, and each CodeSink wrapper is
                    // interned too.
                    node = this.Intern(node);
                    if (leadingAttribute != 65535)
                    {
                        // A pending leading attribute attaches to the very next node produced,
                        // whatever its type, and is then cleared.
                        node = this.Intern(new FormulaNodes.CodeSink(leadingAttribute, node));
                        leadingAttribute = 65535;
                    }
                    if (trailingAttribute != 65535)
                    {
                        FormulaNodes.FormulaNode inner = node;
                        // When a leading wrapper was just added, the test looks through it at the
                        // node beneath. The trailing wrapper then goes outside the leading one.
                        if (inner is FormulaNodes.CodeSink)
                        {
                            inner = inner.GetChild(0);
                        }
                        // A trailing attribute is attached only to an argument node for which
                        // IsUnevaluated is false, or to a parenthesis node. Otherwise it stays pending
                        // for a later node.
                        if (inner is FormulaNodes.ArgumentNode && !inner.IsUnevaluated() || inner is FormulaNodes.ParenthesisNode)
                        {
                            node = this.Intern(new FormulaNodes.CodeSink(trailingAttribute, node));
                            trailingAttribute = 65535;
                        }
                    }
                    // For push, binary and function tokens, this slot is the one top was set to
                    // above. The store happens only when node is not null.
                    stack[top] = node;
                }
            }
            while (block.method_0() > 0);
            // The stream is accepted only if block.method_0() is 0 and exactly one entry remains,
            // at slot 0. Otherwise reader.OnEndOfData is called. Example: two pushed constants
            // with no operator leave top at 1.
            if (block.method_0() != 0 || top != 0)
            {
                reader.OnEndOfData();
            }
            // The final result slot also goes through ResolveArrayRange before it is wrapped.
            this.ResolveArrayRange(0, 1);
            FormulaNodes.FormulaNode result = stack[0];
            result = this.WrapResult(result, mode, wrapAsReference);
            this.Context.StateRef.SetCurrentWorkbook(null);
            return result;
        }
        catch
        {
            // From the current top down, each entry is taken off the stack, gets AddRef and then
            // vmethod_49(this). After that, the workbook is cleared and the original exception is
            // rethrown.
            while (top >= 0)
            {
                FormulaNodes.FormulaNode pending = stack[top--];
                pending.AddRef();
                pending.vmethod_49(this);
            }
            this.Context.StateRef.SetCurrentWorkbook(null);
            throw;
        }
    }

    /// <summary>
    /// The reference wrapper is added only when both flags are set. The &amp; operator evaluates
    /// both operands with no short-circuit. Inline nodes get a parenthesis node unless the mode is
    /// Array.
    /// </summary>
    internal FormulaNodes.FormulaNode WrapResult(FormulaNodes.FormulaNode node, CalcMode2 mode, bool wrapAsReference)
    {
        if (wrapAsReference & this.Context2.enabledFlag)
        {
            node = this.Intern(new FormulaNodes.ReferenceNode(node));
        }
        if (node.IsInline() && mode != CalcMode2.Array)
        {
            node = this.Intern(new FormulaNodes.ParenthesisNode(node));
        }
        return node;
    }

    /// <summary>
    /// Returns the FunctionTable entry for index. It returns null after calling reader.OnError when
    /// the index is negative, past the end of the table, or names an empty slot. Example: index -1
    /// never reads the table, and the message includes the index.
    /// </summary>
    private FormulaNodes.FunctionBase GetFunctionInfo(BiffRecordWriter reader, int index)
    {
        FormulaNodes.FunctionBase function = null;
        if (index >= 0 && index < FunctionTable.Length)
        {
            function = CalcEngine.FunctionTable[index];
        }
        if (function == null)
        {
            reader.OnError(string.Format("Unable to read unsupported function {0}", index.ToString()));
        }
        return function;
    }

    /// <summary>
    /// With DisableSharing set, the node is returned as is. Otherwise FormulaCells.AddIfNeeded
    /// decides the result, and callers keep that returned node in place of the one they passed in.
    /// </summary>
    internal FormulaNodes.FormulaNode Intern(FormulaNodes.FormulaNode node)
    {
        if (!this.DisableSharing)
        {
            return this.FormulaCells.AddIfNeeded(node);
        }
        return node;
    }

    /// <summary>
    /// Unlike Intern, this always goes through FormulaCells, whatever DisableSharing holds.
    /// </summary>
    internal FormulaNodes.FormulaNode InternNode(FormulaNodes.FormulaNode node)
    {
        return this.FormulaCells.AddIfNeeded(node);
    }

    /// <summary>
    /// Formulas use NameCells, which is a separate table from the one nodes use.
    /// </summary>
    internal FormulaNodes.Formula InternReference(FormulaNodes.Formula formula)
    {
        return this.NameCells.AddIfNeeded(formula);
    }

    /// <summary>
    /// TryNormalizeOperands may rewrite left and right and set constant. When it succeeds, swapped
    /// picks between the two constant-add node types, which both keep that constant. When it fails,
    /// a plain AddNode of the operands is built, as they stand after the call.
    /// </summary>
    internal FormulaNodes.FormulaNode MakeBinaryOperator(FormulaNodes.FormulaNode left, FormulaNodes.FormulaNode right, int position)
    {
        bool swapped;
        bool normalized;
        FormulaNodes.FormulaNode result;
        double constant = 0;
        if (this.TryNormalizeOperands(ref left, ref right, position, out swapped, out normalized, ref constant))
        {
            if (!swapped)
            {
                result = new FormulaNodes.PlusConstantNode(left, right, constant);
            }
            else
            {
                result = new FormulaNodes.ConstantPlusNode(left, right, constant);
            }
        }
        else
        {
            result = new FormulaNodes.AddNode(left, right);
        }
        return result;
    }

    /// <summary>
    /// The node type depends on whether a sheet is known and on whether the kind is AreaValue, which
    /// has dedicated types. Only the sheet-bound types receive the mode.
    /// </summary>
    internal FormulaNodes.FormulaNode MakeReferenceNode(FormulaNodes.ArgumentTypes.FunctionKind kind, Worksheet2 sheet, int firstRow, bool firstRowRelative, int firstColumn, bool firstColumnRelative, int lastRow, bool lastRowRelative, int lastColumn, bool lastColumnRelative, CalcMode2 mode)
    {
        FormulaNodes.FormulaNode result;
        if (sheet != null)
        {
            result = (kind != FormulaNodes.ArgumentTypes.FunctionKind.AreaValue ? new FormulaNodes.SheetAreaReference(kind, sheet, firstRow, firstRowRelative, firstColumn, firstColumnRelative, lastRow, lastRowRelative, lastColumn, lastColumnRelative, mode) : new FormulaNodes.SheetAreaValueReference(sheet, firstRow, firstRowRelative, firstColumn, firstColumnRelative, lastRow, lastRowRelative, lastColumn, lastColumnRelative, mode));
        }
        else if (kind != FormulaNodes.ArgumentTypes.FunctionKind.AreaValue)
        {
            result = new FormulaNodes.RefNode(kind, firstRow, firstRowRelative, firstColumn, firstColumnRelative, lastRow, lastRowRelative, lastColumn, lastColumnRelative);
        }
        else
        {
            result = new FormulaNodes.AreaValueReference(firstRow, firstRowRelative, firstColumn, firstColumnRelative, lastRow, lastRowRelative, lastColumn, lastColumnRelative);
        }
        return result;
    }

    /// <summary>
    /// Area3DValue gets its own type, and every other kind keeps its kind.
    /// </summary>
    internal FormulaNodes.FormulaNode MakeNameNode(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.ArrayFormulaBlock arrayBlock, int firstRow, bool firstRowRelative, int firstColumn, bool firstColumnRelative, int lastRow, bool lastRowRelative, int lastColumn, bool lastColumnRelative, CalcMode2 mode)
    {
        FormulaNodes.FormulaNode result;
        result = (kind != FormulaNodes.ArgumentTypes.FunctionKind.Area3DValue ? new FormulaNodes.Area3DReference(kind, arrayBlock, firstRow, firstRowRelative, firstColumn, firstColumnRelative, lastRow, lastRowRelative, lastColumn, lastColumnRelative, mode) : new FormulaNodes.Area3DValueReference(arrayBlock, firstRow, firstRowRelative, firstColumn, firstColumnRelative, lastRow, lastRowRelative, lastColumn, lastColumnRelative, mode));
        return result;
    }

    internal FormulaNodes.FormulaNode MakeCompareNode(FormulaNodes.FormulaNode left, FormulaNodes.FormulaNode right, int position)
    {
        bool swapped;
        bool normalized;
        double constant = 0;
        if (this.TryNormalizeOperands(ref left, ref right, position, out swapped, out normalized, ref constant))
        {
            // A swapped result always gives ReverseDivideNode. An unswapped one needs a nonzero
            // constant to give DivideByConstantNode, so a zero constant falls through to the plain
            // DivideNode.
            if (swapped)
            {
                return new FormulaNodes.ReverseDivideNode(left, right, constant);
            }
            if (constant != 0)
            {
                return new FormulaNodes.DivideByConstantNode(left, right, constant);
            }
        }
        return new FormulaNodes.DivideNode(left, right);
    }

    /// <summary>
    /// Each CallFunction helper puts its arguments in slots 0 upward of Arguments and calls
    /// CreateToken with top 0 and the argument count. It then nulls those slots, so the array
    /// DecodeFormula also uses as its stack keeps no references to them.
    /// </summary>
    internal FormulaNodes.FormulaNode CallFunctionOneArg(FormulaNodes.ArgumentTypes.FunctionKind kind, int functionIndex, FormulaNodes.FormulaNode argument, Workbook2 workbook)
    {
        this.Arguments[0] = argument;
        FormulaNodes.FormulaNode result = this.CreateToken(kind, functionIndex, 0, 1, workbook);
        this.Arguments[0] = null;
        return result;
    }

    internal FormulaNodes.FormulaNode CallFunctionTwoArgs(FormulaNodes.ArgumentTypes.FunctionKind kind, int functionIndex, FormulaNodes.FormulaNode first, FormulaNodes.FormulaNode second, Workbook2 workbook)
    {
        this.Arguments[0] = first;
        this.Arguments[1] = second;
        FormulaNodes.FormulaNode result = this.CreateToken(kind, functionIndex, 0, 2, workbook);
        this.Arguments[0] = this.Arguments[1] = null;
        return result;
    }

    internal FormulaNodes.FormulaNode CallFunctionThreeArgs(FormulaNodes.ArgumentTypes.FunctionKind kind, int functionIndex, FormulaNodes.FormulaNode first, FormulaNodes.FormulaNode second, FormulaNodes.FormulaNode third, CalcMode2 mode, Workbook2 workbook)
    {
        FormulaNodes.FormulaNode[] arguments = this.Arguments;
        arguments[0] = first;
        arguments[1] = second;
        arguments[2] = third;
        FormulaNodes.FormulaNode result = this.CreateToken(kind, functionIndex, 0, 3, workbook);
        arguments[0] = arguments[1] = arguments[2] = null;
        return result;
    }

    internal FormulaNodes.FormulaNode CallFunctionFourArgs(FormulaNodes.ArgumentTypes.FunctionKind kind, int functionIndex, FormulaNodes.FormulaNode first, FormulaNodes.FormulaNode second, FormulaNodes.FormulaNode third, FormulaNodes.FormulaNode fourth, Workbook2 workbook)
    {
        FormulaNodes.FormulaNode[] arguments = this.Arguments;
        arguments[0] = first;
        arguments[1] = second;
        arguments[2] = third;
        arguments[3] = fourth;
        FormulaNodes.FormulaNode result = this.CreateToken(kind, functionIndex, 0, 4, workbook);
        arguments[0] = arguments[1] = arguments[2] = arguments[3] = null;
        return result;
    }
}
