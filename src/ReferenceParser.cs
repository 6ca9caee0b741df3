/*
 * Parses the prefix of a reference in formula text, then classifies what follows and binds it to
 * workbook links. TryParseReference reads a quoted, bracketed or plain book and sheet prefix up to
 * '!' and fills the cursor fields. ParseOutcome runs it and then reads a cell range, a name or
 * #REF!, choosing a FunctionKind. ResolveBindings later turns the same fields into an external
 * link and sheet items. The Resolved flag, set by BindSheet or by a parsed prefix, carries across
 * these calls and selects the 3D kinds.
 */
using SpreadsheetGear;
using FunctionKind = FormulaNodes.ArgumentTypes.FunctionKind;

internal struct ReferenceParser
{
    /// <summary>
    /// FirstSheet and LastSheet hold sheet text, and BookPath and BookName hold workbook text.
    /// HasRangeSuffix is set by TryParseBangSuffix.
    /// </summary>
    internal FormulaCursor BookName; internal bool Resolved; internal bool HasRangeSuffix; internal FormulaCursor struct103_1; internal FormulaCursor BookPath; internal CellRange struct96_0; internal FormulaCursor FirstSheet; internal FormulaCursor LastSheet;

    internal bool IsResolved() => this.Resolved;

    internal bool SuffixEmpty() => !this.struct103_1.IsEnd();

    internal bool SuffixPresent() => this.struct103_1.IsEnd();

    /// <summary>
    /// Binds a known sheet in place of parsed text. ParseOutcome then returns 3D kinds, and
    /// TryParseReference skips the union and numbered-book forms, which need Resolved to be false.
    /// </summary>
    internal void BindSheet(Worksheet2 sheet)
    {
        sheet.GetSelectionRange(out this.FirstSheet);
        this.LastSheet.Clear();
        this.Resolved = true;
    }

    internal bool TryParseReference(WorkbookContext context, ref FormulaCursor cursor, ReferenceStyle style)
    {
        // Every failing path returns the cursor to start, so a caller can try another form from
        // the same spot. The four text fields are cleared first, but Resolved and HasRangeSuffix
        // are not.
        var start = cursor.GetPosition();
        this.BookPath.Clear();
        this.BookName.Clear();
        this.FirstSheet.Clear();
        this.LastSheet.Clear();
        if (cursor.Current() == '\'')
        {
            FormulaCursor quoted;
            if (!cursor.TryReadQuotedName(out quoted))
            {
                cursor.SetPosition(start);
                return false;
            }

            if (!this.Resolved && this.TryParseUnion(ref cursor))
            {
                this.BookPath = quoted;
                return true;
            }

            if (!cursor.Accept('!'))
            {
                cursor.SetPosition(start);
                return false;
            }

            // Example: 'C:\dir\[Book.xlsx]Sheet1'! gives BookPath C:\dir\, BookName Book.xlsx and
            // FirstSheet Sheet1. An empty name between the brackets fails.
            var bracket = quoted.IndexOfChar('[');
            if (bracket >= 0)
            {
                if (bracket > 0)
                {
                    quoted.Slice(out this.BookPath, 0, bracket);
                    quoted.AdvanceBy(bracket);
                }

                quoted.Advance();
                bracket = quoted.IndexOfChar(']');
                if (bracket <= 0)
                {
                    cursor.SetPosition(start);
                    return false;
                }

                quoted.Slice(out this.BookName, 0, bracket);
                quoted.AdvanceBy(bracket + 1);
            }
            else
            {
                // Without brackets, the text up to and including the last slash or backslash
                // becomes the path, the rest becomes the book name, and the whole text is
                // consumed. If there is no slash, the text is left for the sheet split below.
                var length = quoted.Remaining();
                while (length != 0)
                {
                    switch (quoted.PeekAt(length - 1))
                    {
                    case '/':
                    case '\\':
                        quoted.Slice(out this.BookPath, 0, length);
                        quoted.Slice(out this.BookName, length, quoted.Remaining() - length);
                        quoted.AdvanceBy(quoted.Remaining());
                        break;
                    default:
                        length--;
                        continue;
                    }

                    break;
                }
            }

            // A colon splits a sheet range such as Sheet1:Sheet3; a leading colon or an empty last
            // sheet fails.
            var colon = quoted.IndexOfChar(':');
            if (colon < 0)
            {
                quoted.SliceToEnd(out this.FirstSheet);
                return true;
            }

            if (colon > 0)
            {
                quoted.Slice(out this.FirstSheet, 0, colon);
                quoted.Slice(out this.LastSheet, colon + 1, quoted.Remaining() - (colon + 1));
                if (!this.LastSheet.IsEnd()) return true;

                this.FirstSheet.Clear();
            }
            else
            {
                this.FirstSheet.Clear();
            }

            cursor.SetPosition(start);
            return false;
        }

        if (cursor.Accept('['))
        {
            var closing = cursor.IndexOfMatching('[', ']');
            if (closing <= 0)
            {
                cursor.SetPosition(start);
                return false;
            }

            cursor.Slice(out this.BookName, 0, closing);
            cursor.AdvanceBy(closing + 1);
            var scope = context.calcEngine.Context.StateRef.get_Parent();
            if (!this.Resolved && scope != null)
            {
                var position = this.BookName.GetPosition();
                int bookIndex;
                // A numeric book name such as [2] is read as 1-based, so 2 selects item 1 of
                // Items733. It is accepted only if that item HasLinkSource and a suffix follows.
                // Otherwise parsing continues with a sheet word after the brackets.
                var isNumber = this.BookName.TryParseDigits(out bookIndex) && this.BookName.IsEnd();
                this.BookName.SetPosition(position);
                if (isNumber)
                {
                    bookIndex--;
                    if (bookIndex >= 0 && bookIndex < scope.exportContext.Items733.Count &&
                        scope.exportContext.Items733.method_0(bookIndex).HasLinkSource() &&
                        this.TryParseBangSuffix(ref cursor)) return true;
                }
            }
        }

        FormulaCursor word;
        if (cursor.TryReadWord(out word))
        {
            word.SliceToEnd(out this.FirstSheet);
            if (cursor.Accept(':'))
            {
                CellPosition cell;
                // The first word must not parse as a cell, so text like A1:B2 is left for the
                // range parser rather than taken as a sheet range.
                if (!this.FirstSheet.TryParseCell(0, 0, out cell, style) && cursor.TryReadWord(out word))
                {
                    word.SliceToEnd(out this.LastSheet);
                }
                else
                {
                    this.FirstSheet.Clear();
                    cursor.SetPosition(start);
                    return false;
                }
            }
        }
        else if (this.BookName.GetEnd() == 0)
        {
            cursor.SetPosition(start);
            return false;
        }

        if (!cursor.Accept('!'))
        {
            this.FirstSheet.Clear();
            this.LastSheet.Clear();
            cursor.SetPosition(start);
            return false;
        }

        return true;
    }

    internal bool TryParseUnion(ref FormulaCursor cursor)
    {
        var start = cursor.GetPosition();
        // Both the name after the bar and the suffix after the bang must be nonempty.
        if (cursor.Accept('|') && cursor.TryReadQuotedName(out this.BookName) && this.BookName.Remaining() != 0 &&
            this.TryParseBangSuffix(ref cursor)) return true;

        cursor.SetPosition(start);
        return false;
    }

    internal bool TryParseBangSuffix(ref FormulaCursor cursor)
    {
        var start = cursor.GetPosition();
        if (cursor.Accept('!') && cursor.TryReadQuotedName(out this.struct103_1) && this.struct103_1.Remaining() != 0)
        {
            // This flag makes ParseOutcome return NameReference as soon as the prefix parses.
            this.HasRangeSuffix = true;
            return true;
        }

        cursor.SetPosition(start);
        return false;
    }

    /// <summary>
    /// Reads a prefix, then a cell range, a name or #REF!, and maps the result to a node kind. On
    /// no match it returns None and the cursor is back at start.
    /// </summary>
    internal FunctionKind ParseOutcome(WorkbookContext context, ref FormulaCursor cursor, int row, int column, ReferenceStyle style, bool extended)
    {
        var start = cursor.GetPosition();
        if (this.TryParseReference(context, ref cursor, style))
        {
            if (this.HasRangeSuffix) return FunctionKind.NameReference;

            // A parsed prefix turns every later kind into its 3D form.
            this.Resolved = true;
        }

        this.struct103_1.Clear();
        if (cursor.TryParseReference(row, column, out this.struct96_0, style, false, extended))
        {
            // With userFlag set, the pinned and marked bits on both corners are cleared before the
            // range is classified.
            if (context.userFlag) this.struct96_0.ClearAllPinnedAndMarked();

            // A multi-cell range, or one still flagged Selected, becomes an area; a plain single
            // cell becomes a reference.
            if (this.struct96_0.IsDirty()) return this.Resolved ? FunctionKind.Area3D : FunctionKind.Area;

            return this.Resolved ? FunctionKind.Reference3D : FunctionKind.Reference;
        }

        if (cursor.TryReadName(out this.struct103_1))
        {
            // A name followed by a bar starts a union form, and the name becomes BookPath.
            if (cursor.Current() == '|')
            {
                this.BookPath = this.struct103_1;
                return !this.TryParseUnion(ref cursor) ? FunctionKind.None : FunctionKind.NameReference;
            }

            // A name after a sheet range such as Sheet1:Sheet3 is rejected.
            if (!this.LastSheet.IsEnd()) return FunctionKind.None;

            return this.Resolved ? FunctionKind.NameX : FunctionKind.Name;
        }

        ValueError error;
        // #REF! is accepted only after a prefix; otherwise the cursor is restored.
        if (this.Resolved && cursor.TryParseError(out error) && error == ValueError.Ref) return FunctionKind.ReferenceError3D;

        cursor.SetPosition(start);
        return FunctionKind.None;
    }

    internal void AppendTo(ref CharBuffer buffer) => this.struct103_1.CopyRangeTo(ref buffer);

    internal Worksheet2 ResolveSheetOnly(Workbook2 workbook)
    {
        // A sheet is returned only for a single sheet named without a workbook; any other case
        // gives null.
        return this.BookName.IsEnd() && !this.FirstSheet.IsEnd() && this.LastSheet.IsEnd()
            ? workbook.GetSheetByReference(this.FirstSheet)
            : null;
    }

    internal FormulaNodes.ExternalLink ResolveBindings(Workbook2 workbook, out FormulaNodes.ExternalLink.SelectionItem first, out FormulaNodes.ExternalLink.SelectionItem last)
    {
        FormulaNodes.ExternalLink result = null;
        first = null;
        last = null;

        if (!this.BookName.IsEnd())
        {
            if (!this.BookPath.IsEnd())
            {
                // Joins path and name into one buffer and rebuilds BookName from it, clearing
                // BookPath so the join is not repeated.
                CharBuffer buffer = new CharBuffer(this.BookPath.Remaining() + this.BookName.Remaining());
                this.BookPath.CopyRangeTo(ref buffer);
                this.BookPath.Clear();
                this.BookName.CopyTokenTo(ref buffer);
                this.BookName = new FormulaCursor(this.BookName.GetSymbols(), buffer);
            }

            result = workbook.ResolveBookLink(this.BookName, false);
            // An unresolved workbook ends with null; a resolved link is passed to method_1 before
            // any sheet lookup.
            if (result == null) return null;

            workbook.owningSet.calcEngine.parseReferences.method_1(result);
            if (!this.FirstSheet.IsEnd())
            {
                // Sheet links in an external book are found or added. Last equals first for a
                // single sheet, and if the last sheet fails, both outputs end up null.
                first = result.FindOrAddSheetLink(this.FirstSheet);
                if (first == null) return null;
                if (!this.LastSheet.IsEnd())
                {
                    last = result.FindOrAddSheetLink(this.LastSheet);
                    if (last == null)
                    {
                        first = null;
                        return null;
                    }
                }
                else
                {
                    last = first;
                }
            }
        }
        else
        {
            // Without a workbook name, sheets are looked up in the current context link, or in
            // GetThisSheetEntry when there is none; these lookups only find and never add.
            result = workbook.owningSet.calcEngine.Context.StateRef.get_Context();
            if (result == null)
            {
                result = workbook.GetThisSheetEntry(false);
                workbook.owningSet.calcEngine.parseReferences.method_1(result);
            }

            first = result.FindSheetLink(this.FirstSheet);
            if (first != null)
            {
                last = this.LastSheet.GetEnd() == 0 ? first : result.FindSheetLink(this.LastSheet);
                if (last == null)
                {
                    first = null;
                    return null;
                }
            }
            else
            {
                // An unknown single sheet name is retried as a workbook name, leaving first and
                // last null.
                if (this.LastSheet.GetEnd() != 0) return null;

                result = workbook.ResolveBookLink(this.FirstSheet, false);
                if (result == null) return null;

                workbook.owningSet.calcEngine.parseReferences.method_1(result);
            }
        }

        return result;
    }
}
