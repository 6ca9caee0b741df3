/*
 * Keeps a worksheet's list of conditional-format collections and answers per-cell formatting
 * queries from it. BorderCache holds the collections in a growable array, keeps them in step with
 * range edits, copies, file reading and writing, and removes collections that those steps leave
 * behind. The font, fill and border queries each pass through CacheCell first, which remembers the
 * last cell asked about and the rule found for it, so several queries for one cell search the list
 * only once. ConditionalFormat is a single rule: a condition type, an operator, two formula slots
 * and a format set. It tests a cell against its condition and merges its formatting into values
 * the caller passes by reference. ResultSlot helpers read one Number field in several ways and add
 * it into evaluation statistics.
 */
using System;
using System.Collections.Generic;

// Disable warnings:
//
// CS3008: Identifier '' is not CLS-compliant
// CS1591: Missing XML comment for publicly visible type or member ''
//
#pragma warning disable 3008, 1591

internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, SpreadsheetGear.IPrintable, SpreadsheetGear.IWorksheet, SpreadsheetGear.ISheet, SpreadsheetGear.Advanced.Cells.IValues, ITabStyle, SpreadsheetGear.ITab
{
    internal partial struct ResultSlot
    {
        /// <summary>
        /// Uses NodeIndex to look up an entry in the context's style tables and returns the sheet
        /// that entry yields.
        /// </summary>
        internal Worksheet2 GetSheet(WorkbookContext context)
        {
            return context.GetStyleTables()[NodeIndex].method_53();
        }

        /// <summary>
        /// Uses the same NodeIndex lookup as GetSheet, but returns the workbook of that style table
        /// entry.
        /// </summary>
        private Workbook2 GetSheetSettings(WorkbookContext context)
        {
            return context.GetStyleTables()[NodeIndex].GetWorkbook();
        }

        /// <summary>
        /// get_Error, get_HasValue and get_IntegerValue (with their setters) all reuse Number. Only one
        /// meaning holds at a time, chosen by the caller.
        /// </summary>
        private SpreadsheetGear.ValueError get_Error()
        {
            // The double goes through int first, so any fractional part is dropped before it
            // becomes an error code.
            return (SpreadsheetGear.ValueError)(int)this.Number;
        }

        private void set_Error(SpreadsheetGear.ValueError value)
        {
            this.Number = (int)value;
        }

        private bool get_HasValue()
        {
            // Any nonzero Number counts as true. For example, 0.5 and -1 are both true.
            return this.Number != 0.0;
        }

        private void set_HasValue(bool value)
        {
            // Stores exactly 1.0 or 0.0, so a later get_IntegerValue gives 1 or 0.
            this.Number = (value ? 1.0 : 0.0);
        }

        /// <summary>
        /// Adds this slot into an aggregate by kind. Thin adds Number to the statistics and counts
        /// one item. NoBorder counts one item without a value. Double sets the state's error. Any
        /// other kind leaves both state and tracker unchanged.
        /// </summary>
        internal void Accumulate(ref CalcEngine.EvalState state, ref CalcEngine.SpanTracker tracker)
        {
            if (this.Kind() == FilterKind.Thin)
            {
                state.Statistics.Add(this.Number);
                tracker.Total += 1.0;
                return;
            }
            if (this.Kind() == FilterKind.NoBorder)
            {
                tracker.Total += 1.0;
                return;
            }
            if (this.Kind() == FilterKind.Double)
            {
                state.SetError(this.ErrorValue());
            }
        }

        private int get_IntegerValue()
        {
            // The C# cast truncates toward zero, so 3.7 gives 3 and -3.7 gives -3.
            return (int)this.Number;
        }

        private void set_IntegerValue(int value)
        {
            this.Number = value;
        }

        private bool get_HasPrimaryFlag()
        {
            // True when the Primary bit is set, whatever other bits GetFlags returns with it.
            return (this.GetFlags() & CellFlags.Primary) != 0;
        }

        /// <summary>
        /// Bit-flag enum, so values combine with | and are tested with &amp;, as get_HasPrimaryFlag
        /// does for Primary.
        /// </summary>
        [Flags]
        internal enum CellFlags : int
        {
            None = 0,
            Primary = 1,
            Secondary = 2,
            Tertiary = 4,
            Quaternary = 8,
            HighBits = 65504
        }
    }

    internal partial class BorderCache
    {
        /// <summary>
        /// A cachedRow and cachedColumn of -1 mean no cell is cached. Real cells are never
        /// negative, so the next lookup always misses the cache.
        /// </summary>
        private int cachedRow;
        private int cachedColumn;
        /// <summary>
        /// The rule found for the cached cell, or null when no entry or rule applies to it. The
        /// resolve queries read this field.
        /// </summary>
        private ConditionalFormat cachedRule;
        /// <summary>
        /// The collection that held the last looked-up cell. It is reused while it still contains
        /// the requested cell, which saves a full list search.
        /// </summary>
        private ConditionalFormat.ConditionalFormatCollection cachedEntry;
        /// <summary>
        /// Number of live entries. Slots at entryCount and beyond are spare capacity.
        /// </summary>
        private int entryCount;
        /// <summary>
        /// Backing array, allocated lazily by Add3. Its Length is the capacity, not the count.
        /// </summary>
        private ConditionalFormat.ConditionalFormatCollection[] entries;
        private Worksheet2 owner;

        internal BorderCache(Worksheet2 owner)
        {
            this.owner = owner;
            // Starts with no cached cell, so the first query always searches the list.
            this.ResetCache();
        }

        internal void Add3(ConditionalFormat.ConditionalFormatCollection entry)
        {
            // Grows the array when none exists yet or when it is full. The new size is the larger
            // of 3 and entryCount*17/10, so capacities go 3, 5, 8, 13, 22.
            if (this.entries == null || this.entryCount == this.entries.Length)
            {
                ConditionalFormat.ConditionalFormatCollection[] array = new ConditionalFormat.ConditionalFormatCollection[Math.Max(3, this.entryCount * 17 / 10)];
                if (this.entries != null)
                {
                    // Only the first entryCount slots are copied. Unused slots of the old array
                    // hold nothing worth keeping.
                    ArrayUtil.CopyElements(this.entries, array, this.entryCount);
                }
                this.entries = array;
            }
            this.entries[this.entryCount++] = entry;
        }

        internal void RemoveEmpty()
        {
            // Walks all live entries and removes each one whose HasAnyRuleSet returns true.
            for (int i = 0; i < this.entryCount; i++)
            {
                if (this.entries[i].HasAnyRuleSet())
                {
                    this.RemoveAt(i);
                    // RemoveAt shifts later entries down one slot, so the same index is visited
                    // again. Without this step the entry after each removed one would be skipped.
                    i--;
                }
            }
        }

        internal void UpdateRanges(int row, int column, int lastRow, int lastColumn)
        {
            // Shifts each entry's ranges over the given area. Any entry for which IsEmpty then
            // returns false is dropped. The same remove-and-revisit pattern appears in
            // OffsetRanges, ReplaceRanges, UpdateForChanges and Refresh.
            for (int i = 0; i < this.entryCount; i++)
            {
                ConditionalFormat.ConditionalFormatCollection entry = this.entries[i];
                entry.ShiftRanges(row, column, lastRow, lastColumn);
                if (!entry.IsEmpty())
                {
                    this.RemoveAt(i);
                    i--;
                }
            }
        }

        internal void UpdateForRanges(CellArea area)
        {
            // Runs UpdateRanges once for each rectangle of a multi-area selection, passing that
            // rectangle's top, left, bottom and right bounds.
            for (int i = 0; i < area.GetAreaCount(); i++)
            {
                CellRange range = area.GetArea(i);
                this.UpdateRanges(range.Top(), range.FirstColumn(), range.Bottom(), range.LastColumn());
            }
        }

        internal void UpdateForChanges(RangeSet changes)
        {
            for (int i = 0; i < this.entryCount; i++)
            {
                ConditionalFormat.ConditionalFormatCollection entry = this.entries[i];
                // Hands the whole change set to each entry. The entry decides from it, through
                // IsEmpty, whether it stays in the list.
                entry.SetRangeIndex(changes);
                if (!entry.IsEmpty())
                {
                    this.RemoveAt(i);
                    i--;
                }
            }
        }

        internal void Clear()
        {
            // Resets every entry's rules from the last entry to the first and ends with entryCount
            // at zero. The array itself is kept for Add3 to reuse.
            while (this.entryCount != 0)
            {
                this.entries[--this.entryCount].ResetRules();
            }
        }

        internal void CopyFrom(BorderCache source)
        {
            int count = source.entryCount;
            if (count != 0)
            {
                // The new array has exactly as many slots as the source has entries, so the first
                // later Add3 call grows it.
                this.entries = new ConditionalFormat.ConditionalFormatCollection[count];
                // Uses the whole sheet as both the source and the destination range for the copy
                // context. The copied entries keep the same cell positions on the new sheet.
                CellRange wholeSheet = new CellRange(0, 0, SpreadsheetLimits.MaxRowIndex, SpreadsheetLimits.MaxColumnIndex);
                FormulaNodes.ChartEventArgs context = new FormulaNodes.ChartEventArgs(source.owner, this.owner, false, wholeSheet, wholeSheet, true, false);
                for (int i = 0; i < count; i++)
                {
                    // Each copy is a new collection owned by this sheet. The last argument true is
                    // passed to the collection's CopyFrom here, while CopyEntriesInRange passes
                    // false.
                    this.entries[i] = new ConditionalFormat.ConditionalFormatCollection(this.owner);
                    this.entries[i].CopyFrom(context, source.entries[i], true);
                    this.entryCount++;
                }
            }
        }

        internal void CopyEntriesInRange(FormulaNodes.ChartEventArgs context, BorderCache source, int fromRow, int fromColumn, int fromLastRow, int fromLastColumn,
                        int toRow, int toColumn, int toLastRow, int toLastColumn)
        {
            int count = source.entryCount;
            if (count != 0)
            {
                // Builds a context only when the caller gave none. It maps the from-rectangle onto
                // the to-rectangle across the two owner sheets.
                if (context == null)
                {
                    context = new FormulaNodes.ChartEventArgs(source.owner, this.owner,
                                                      false, new CellRange(fromRow, fromColumn, fromLastRow, fromLastColumn),
                                                      new CellRange(toRow, toColumn, toLastRow, toLastColumn),
                                                      false, false);
                }
                // count is read from the source before the loop. When source and this are
                // different caches, the Add3 calls inside the loop cannot change how many entries
                // are visited.
                for (int i = 0; i < count; i++)
                {
                    ConditionalFormat.ConditionalFormatCollection sourceEntry = source.entries[i];
                    if (sourceEntry.IntersectsArea(fromRow, fromColumn, fromLastRow, fromLastColumn))
                    {
                        ConditionalFormat.ConditionalFormatCollection target = sourceEntry;
                        // When copying within one cache, the source entry itself receives the new
                        // range. Otherwise a copy owned by this sheet is made and appended first.
                        if (source != this)
                        {
                            target = new ConditionalFormat.ConditionalFormatCollection(this.owner);
                            target.CopyFrom(context, sourceEntry, false);
                            this.Add3(target);
                        }
                        // Adds the destination rectangle to the target, using the source entry and
                        // both rectangles.
                        target.InsertRange(sourceEntry, fromRow, fromColumn, fromLastRow, fromLastColumn, toRow, toColumn, toLastRow, toLastColumn);
                    }
                }
            }
        }

        internal void RemoveAt(int index)
        {
            // The removed entry's rules are reset before it leaves the list, so the cache no
            // longer holds them after removal.
            this.entries[index].ResetRules();
            if (index + 1 < this.entryCount)
            {
                // Moves the tail down one slot over the removed index. Removing the last entry
                // needs no move. For example, with five entries, removing index 1 moves the three
                // entries at 2..4 to 1..3.
                ArrayUtil.CopyElementsAt(this.entries, index + 1, this.entries, index, this.entryCount - (index + 1));
            }
            this.entryCount--;
            // Clears the now unused last slot so the array keeps no reference to the moved entry.
            this.entries[this.entryCount] = null;
        }

        internal void Remove(ConditionalFormat.ConditionalFormatCollection entry)
        {
            int i = 0;
            // Matches by reference. The entry must be in the list, because the search has no bound
            // of its own.
            while (this.entries[i] != entry)
            {
                i++;
            }
            this.RemoveAt(i);
        }

        internal void OffsetRanges(int row, int column, int lastRow, int lastColumn, int rowOffset, int columnOffset)
        {
            for (int i = 0; i < this.entryCount; i++)
            {
                ConditionalFormat.ConditionalFormatCollection entry = this.entries[i];
                entry.ResizeRange(row, column, lastRow, lastColumn, rowOffset, columnOffset);
                if (!entry.IsEmpty())
                {
                    this.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Resolves conditional font overrides for one cell into the caller's values. It returns
        /// the rule's font format, or null when no rule applies.
        /// </summary>
        internal CellFormat GetFontFormat(int row, int column, ref CellFormat.FontFlags fontFlags, ref SpreadsheetGear.UnderlineStyle underline, ref SpreadsheetGear.Color color, ref bool supported)
        {
            // CacheCell must run before cachedRule is read here, in GetFillFormat and in the
            // border methods. It refreshes the rule only when the cell differs from the last one.
            this.CacheCell(row, column, ref supported);
            if (this.cachedRule != null)
            {
                return this.cachedRule.ResolveFont(ref fontFlags, ref underline, ref color);
            }
            return null;
        }

        internal void GetFillFormat(int row, int column, ref SpreadsheetGear.Pattern pattern, ref SpreadsheetGear.Color patternColor, ref SpreadsheetGear.Color backColor, ref bool supported)
        {
            this.CacheCell(row, column, ref supported);
            if (this.cachedRule != null)
            {
                this.cachedRule.ResolveFill(ref pattern, ref patternColor, ref backColor);
            }
        }

        /// <summary>
        /// Forwards to ResolveBorders, which may set either edge and the pattern. The has-flags
        /// tell the caller which edges were set.
        /// </summary>
        internal void ApplyTopLeftBorders(int row, int column, ref BorderEdge firstEdge, ref bool hasFirstEdge, ref BorderEdge secondEdge, ref bool hasSecondEdge, ref SpreadsheetGear.Pattern pattern, ref bool supported)
        {
            this.CacheCell(row, column, ref supported);
            if (this.cachedRule != null)
            {
                this.cachedRule.ResolveBorders(ref firstEdge, ref hasFirstEdge, ref secondEdge, ref hasSecondEdge, ref pattern);
            }
        }

        /// <summary>
        /// Forwards to the rule's ResolveTopBorder.
        /// </summary>
        internal void ApplyBottomBorder(int row, int column, ref BorderEdge edge, ref bool hasEdge, ref SpreadsheetGear.Pattern pattern, ref bool supported)
        {
            this.CacheCell(row, column, ref supported);
            if (this.cachedRule != null)
            {
                this.cachedRule.ResolveTopBorder(ref edge, ref hasEdge, ref pattern);
            }
        }

        /// <summary>
        /// Forwards to the rule's ResolveBottomBorder.
        /// </summary>
        internal void ApplyRightBorder(int row, int column, ref BorderEdge edge, ref bool hasEdge, ref SpreadsheetGear.Pattern pattern, ref bool supported)
        {
            this.CacheCell(row, column, ref supported);
            if (this.cachedRule != null)
            {
                this.cachedRule.ResolveBottomBorder(ref edge, ref hasEdge, ref pattern);
            }
        }

        private void CacheCell(int row, int column, ref bool supported)
        {
            // On a repeated query for the same cell, nothing is recomputed and supported is left
            // as the caller passed it.
            if (column != this.cachedColumn || row != this.cachedRow)
            {
                this.cachedColumn = column;
                this.cachedRow = row;
                // Cleared first so that a cell outside every entry ends with no rule, even if the
                // previous cell had one.
                this.cachedRule = null;
                // Tries the last entry before a linear search, which helps when neighbouring cells
                // fall in the same collection.
                if (this.cachedEntry == null || !this.cachedEntry.ContainsCell(row, column))
                {
                    this.cachedEntry = this.FindEntryAt(row, column);
                }
                if (this.cachedEntry != null)
                {
                    // Only this call can change supported. It gets the rule within the entry for
                    // this exact cell.
                    this.cachedRule = this.cachedEntry.FindRuleAt(row, column, ref supported);
                }
            }
        }

        /// <summary>
        /// None of the list-editing methods here touch the cached fields. After edits, this call is
        /// what drops a cached entry or rule that may have been removed.
        /// </summary>
        internal void ResetCache()
        {
            this.cachedColumn = -1;
            this.cachedRow = -1;
            this.cachedEntry = null;
            this.cachedRule = null;
        }

        internal void Refresh(FormulaNodes.NodeVisitor visitor)
        {
            // One change set is shared by all entries through the ref argument while each entry
            // updates its rule formulas with the visitor.
            RangeSet changes = null;
            for (int i = 0; i < this.entryCount; i++)
            {
                ConditionalFormat.ConditionalFormatCollection entry = this.entries[i];
                entry.UpdateRuleFormulas(visitor, ref changes);
                if (!entry.IsEmpty())
                {
                    this.RemoveAt(i);
                    i--;
                }
            }
        }

        internal ConditionalFormat.ConditionalFormatCollection FindEntry(CellArea area)
        {
            bool covered;
            return this.FindEntry(area, out covered);
        }

        internal ConditionalFormat.ConditionalFormatCollection FindEntry(CellArea area, out bool covered)
        {
            // covered starts true, so a null result from an empty list or from no overlap still
            // reports covered.
            covered = true;
            for (int i = 0; i < this.entryCount; i++)
            {
                ConditionalFormat.ConditionalFormatCollection entry = this.entries[i];
                if (entry.OverlapsRange(area))
                {
                    // Only the first overlapping entry is examined. covered says whether that
                    // entry contains the whole area.
                    covered = entry.ContainsRegion(area);
                    return entry;
                }
            }
            return null;
        }

        internal ConditionalFormat.ConditionalFormatCollection FindEntryAt(int row, int column)
        {
            // Linear search in list order. When collections overlap, the first one added that
            // contains the cell wins.
            for (int i = 0; i < this.entryCount; i++)
            {
                ConditionalFormat.ConditionalFormatCollection entry = this.entries[i];
                if (entry.ContainsCell(row, column))
                {
                    return entry;
                }
            }
            return null;
        }

        internal void ReplaceRanges(int row, int column, int lastRow, int lastColumn, int rowOffset, int columnOffset)
        {
            for (int i = 0; i < this.entryCount; i++)
            {
                ConditionalFormat.ConditionalFormatCollection entry = this.entries[i];
                // This overload of ShiftRanges also takes row and column offsets, unlike the one
                // used by UpdateRanges.
                entry.ShiftRanges(row, column, lastRow, lastColumn, rowOffset, columnOffset);
                if (!entry.IsEmpty())
                {
                    this.RemoveAt(i);
                    i--;
                }
            }
        }

        internal bool IntersectsRange(int row, int column, int lastRow, int lastColumn)
        {
            for (int i = 0; i < this.entryCount; i++)
            {
                // True as soon as any entry meets the rectangle. An empty list gives false.
                if (this.entries[i].IntersectsArea(row, column, lastRow, lastColumn))
                {
                    return true;
                }
            }
            return false;
        }

        internal bool IsFullyCovered(CellArea area)
        {
            // Unlike FindEntry, this checks every entry. One partial overlap makes the result
            // false, and an empty list gives true.
            bool covered = true;
            for (int i = 0; i < this.entryCount; i++)
            {
                ConditionalFormat.ConditionalFormatCollection entry = this.entries[i];
                if (entry.OverlapsRange(area) && !entry.ContainsRegion(area))
                {
                    covered = false;
                }
            }
            return covered;
        }

        internal void SetRanges(ConditionalFormat.ConditionalFormatCollection entry, CellArea area)
        {
            // The area is added to whichever collection GetOrAddEntry returns, which may be an
            // existing one rather than entry.
            this.GetOrAddEntry(entry).AddRegion(area);
        }

        internal void SetRectangle(ConditionalFormat.ConditionalFormatCollection entry, int row, int column, int rowCount)
        {
            // Adds a single-column range. For example, row 4 with rowCount 3 at column 2 covers
            // rows 4 to 6 of column 2.
            this.GetOrAddEntry(entry).AddRange(row, column, row + rowCount - 1, column);
        }

        internal ConditionalFormat.ConditionalFormatCollection GetOrAddEntry(ConditionalFormat.ConditionalFormatCollection entry)
        {
            for (int i = 0; i != this.entryCount; i++)
            {
                ConditionalFormat.ConditionalFormatCollection existing = this.entries[i];
                // Rule sets are compared with EqualsRules, so a collection with the same rules is
                // merged rather than added twice.
                if (existing.EqualsRules(entry))
                {
                    // The caller's entry is reset and the existing collection is returned. Callers
                    // must go on with the return value, not with entry.
                    entry.ResetRules();
                    return existing;
                }
            }
            this.Add3(entry);
            return entry;
        }

        internal FormulaNodes.FormulaNode CreateFormula(SpreadsheetGear.FormatConditionType conditionType, SpreadsheetGear.FormatConditionOperator conditionOperator, string text, int formulaCount, int row, int column, bool useA1, CalculationSettings settings)
        {
            // Only non-expression Between and NotBetween conditions take two formulas. Every other
            // condition, including all expressions, takes one.
            bool needsTwoFormulas = false;
            if (conditionType != SpreadsheetGear.FormatConditionType.Expression)
            {
                if (conditionOperator == SpreadsheetGear.FormatConditionOperator.Between || conditionOperator == SpreadsheetGear.FormatConditionOperator.NotBetween)
                {
                    needsTwoFormulas = true;
                }
            }
            if (text != null && text.Length != 0)
            {
                // Throws when a one-formula condition is asked for any formula count other than 1.
                // Two-formula conditions accept any count here.
                if (formulaCount != 1 && !needsTwoFormulas)
                {
                    // A null or empty text skips all of this and returns null, so an absent
                    // formula is not an error.
                    throw new ArgumentException("Conditional format requires only one formula.");
                }
                Worksheet2 sheet = this.owner;
                WorkbookContext context = sheet.workbookSet;
                CalcEngine engine = context.calcEngine;
                SpreadsheetGear.ReferenceStyle referenceStyle;
                // Text starting with '=' or any text when useA1 is set is parsed as a formula.
                // Other text becomes a constant below. The non-short-circuit | still reads
                // text[0], which is safe because the length was checked above.
                if (text[0] == '=' | useA1)
                {
                    // A1 style is forced only for useA1 on a workbook whose IsLegacyVersion is
                    // false. Otherwise the context's reference style applies.
                    if (useA1 && !sheet.parentWorkbook.IsLegacyVersion())
                    {
                        referenceStyle = SpreadsheetGear.ReferenceStyle.A1;
                    }
                    else
                    {
                        referenceStyle = context.GetReferenceStyle();
                    }
                    FormulaNodes.FormulaNode formula = engine.EvaluateFormulaText(settings, text, sheet, row, column, CalcMode2.Normal, referenceStyle, null, CalcEngine.CellLocation.ParseMode.None, true, false, false, false);
                    if (formula == null)
                    {
                        throw new ArgumentException("Invalid conditional format formula.");
                    }
                    // The returned node carries an added reference that the caller now owns. The
                    // engine's call stack is released before returning.
                    formula.AddRef();
                    engine.ReleaseCallStack();
                    return formula;
                }
                // Non-formula text is loaded into the shared formula buffer and parsed as a
                // literal: a number first, then a date, then a boolean, and otherwise a text
                // constant.
                context.formulaBuffer.SetText(text);
                FormulaNodes.FormulaNode constant = null;
                FormulaCursor cursor = new FormulaCursor(settings, context.formulaBuffer);
                cursor.SkipSpaces();
                cursor.GetPosition();
                double number = 0.0;
                if (cursor.ParseNumberFlags(ref number, false, false) != FormulaCursor.NumberParseFlags.Invalid)
                {
                    // Numeric constants are interned. Equal numbers can then share one node, which
                    // the reference comparisons in IsSameAs and Matches depend on.
                    constant = engine.Intern(engine.GetNumber(number));
                }
                else
                {
                    bool logical;
                    int dateFlags = 0;
                    // Dates are read with the workbook's 1904 date-system setting and stored as
                    // their serial number.
                    bool isDate = cursor.TryParseDateTime(ref number, ref dateFlags, sheet.parentWorkbook.Date1904, -1);
                    // A date counts only if nothing but spaces follows it. A date with trailing
                    // text falls through to the text constant, because the boolean test requires
                    // isDate to be false.
                    if (isDate && cursor.IsAtEndAfterSpaces())
                    {
                        constant = engine.Intern(engine.GetNumber(number));
                    }
                    else if (!isDate && cursor.TryParseBoolean(out logical) && cursor.IsAtEndAfterSpaces())
                    {
                        // Boolean constants come from the engine directly, with no Intern call.
                        constant = engine.GetBool(logical);
                    }
                    else
                    {
                        // Text constants longer than 255 characters are rejected. A 256-character
                        // string throws InvalidOperationException.
                        if (sheet.workbookSet.formulaBuffer.GetLength() > 255)
                        {
                            throw new InvalidOperationException(string.Format("Conditional format text limited to {0} characters.", 255));
                        }
                        constant = engine.Intern(engine.CreateStructRef(ref sheet.workbookSet.formulaBuffer, sheet.parentWorkbook));
                    }
                }
                // Every constant path adds a reference before returning, the same as the formula
                // path.
                constant.AddRef();
                return constant;
            }
            return null;
        }

        internal void AddEntry(BiffRecordWriter reader)
        {
            // The entry is appended before its rules are read, so ValidateEntry can assume it is
            // the last slot.
            ConditionalFormat.ConditionalFormatCollection entry = new ConditionalFormat.ConditionalFormatCollection(this.owner);
            this.Add3(entry);
            entry.ReadRules(reader);
            this.ValidateEntry(entry);
        }

        internal void AddEntry(ElementReader reader, bool isExtension)
        {
            ConditionalFormat.ConditionalFormatCollection entry = new ConditionalFormat.ConditionalFormatCollection(this.owner);
            this.Add3(entry);
            // If reading reports failure, the just-added last entry is removed and is not
            // validated.
            if (!entry.ReadConditionalFormatting(reader, isExtension))
            {
                this.RemoveAt(this.entryCount - 1);
                return;
            }
            this.ValidateEntry(entry);
        }

        private void ValidateEntry(ConditionalFormat.ConditionalFormatCollection entry)
        {
            // The new entry is the last one, so the loop stops before it and passes each earlier
            // entry's range index to its SetRangeIndex.
            for (int i = 0; i < this.entryCount - 1; i++)
            {
                entry.SetRangeIndex(this.entries[i].GetRangeIndex());
            }
            // If IsEmpty returns false after that pass, the new entry is removed from the end of
            // the list.
            if (!entry.IsEmpty())
            {
                this.RemoveAt(this.entryCount - 1);
            }
        }

        internal void Write(ElementWriter2 writer)
        {
            // One priority counter is passed by reference through every entry, so numbering
            // continues across collections rather than restarting for each.
            int priority = 0;
            for (int i = 0; i < this.entryCount; i++)
            {
                this.entries[i].WriteConditionalFormatting(writer, ref priority);
            }
        }

        internal void RestoreEntries(List<ConditionalFormat.ConditionalFormatCollection> saved)
        {
            int count = saved.Count;
            for (int i = 0; i < count; i++)
            {
                ConditionalFormat.ConditionalFormatCollection item = saved[i];
                // Before each saved item is merged, the existing entries are updated with that
                // item's ranges. This can remove entries through UpdateForChanges.
                this.UpdateForChanges(item.GetRangeIndex());
                // If an existing entry has equal rules, GetOrAddEntry returns it and resets item's
                // rules. Otherwise item itself is appended.
                ConditionalFormat.ConditionalFormatCollection existing = this.GetOrAddEntry(item);
                if (existing != item)
                {
                    // Only a merge into a different existing collection adds the item's collection
                    // to it.
                    existing.AddCollection(item);
                }
                // Runs for both the merged and the newly added case.
                existing.NotifyRangeChanged();
            }
        }

        internal void CollectInRange(CellArea area, ref List<ConditionalFormat.ConditionalFormatCollection> found)
        {
            for (int i = 0; i < this.entryCount; i++)
            {
                // Each entry appends its overlapping parts to the same found list, which is passed
                // by reference.
                this.entries[i].CollectOverlapping(area, ref found);
            }
        }

        internal void ApplyOperation(BiffRecordWriter writer)
        {
            if (this.entryCount != 0)
            {
                for (int i = 0; i < this.entryCount; i++)
                {
                    // Each entry writes its rules in list order.
                    this.entries[i].WriteRules(writer);
                }
            }
        }

        internal int Count
        {
            get
            {
                // Live entry count, not array capacity.
                return this.entryCount;
            }
        }

        internal partial class ConditionalFormat
        {
            private const uint DefaultFlags = 2151677951u;
            /// <summary>
            /// Result of the last Evaluate call. Evaluate sets it to false on entry, so any path
            /// that finds no match leaves false.
            /// </summary>
            internal bool Matched;
            private const uint StateMask1 = 3720191u;
            private const uint FontPresentFlag = 67108864u;
            private const uint BorderPresentFlag = 268435456u;
            private const uint BorderLeftFlag = 1024u;
            private const uint BorderTopFlag = 2048u;
            private const uint BorderRightFlag = 4096u;
            private const uint BorderBottomFlag = 8192u;
            private const uint PatternPresentFlag = 536870912u;
            private const uint PatternTypeFlag = 65536u;
            private const uint PatternColorFlag = 131072u;
            private const uint PatternBackgroundFlag = 262144u;
            /// <summary>
            /// Format set applied when the rule matches. It may be shared with another rule of the
            /// same collection, as CloneFor shows.
            /// </summary>
            private ItemIota formatSet;
            private SpreadsheetGear.FormatConditionOperator conditionOperator;
            private SpreadsheetGear.FormatConditionType conditionType;
            /// <summary>
            /// The first and second formula slots. The second is used only by two-formula
            /// conditions such as Between.
            /// </summary>
            private FormulaNodes.FormulaSlot firstFormula;
            private FormulaNodes.FormulaSlot secondFormula;
            /// <summary>
            /// Collection this rule belongs to. It supplies the sheet, calc engine and cache
            /// invalidation used below.
            /// </summary>
            private ConditionalFormatCollection ownerRange;

            /// <summary>
            /// Copy to another format condition, returns the copy.
            /// </summary>
            internal ConditionalFormat CloneFor(ConditionalFormatCollection target, FormulaNodes.ChartEventArgs context, bool shareFormat)
            {
                // The copy belongs to target from the start, so its formula slots and sheet
                // lookups use target's sheet.
                ConditionalFormat copy = new ConditionalFormat(target);
                if (this.formatSet != null)
                {
                    // The format set is shared only when the copy stays in the same collection and
                    // sharing is requested. method_17 is then called on the shared set.
                    if (target == this.ownerRange & shareFormat)
                    {
                        copy.formatSet = this.formatSet;
                        this.formatSet.method_17();
                    }
                    else
                    {
                        // Otherwise the format set comes from TakeFor on the target workbook's
                        // borders state, and is compacted when shareFormat is set.
                        copy.formatSet = target.Sheet().parentWorkbook.GetBordersState().TakeFor(this.formatSet);
                        if (shareFormat)
                        {
                            copy.CompactFormatSet();
                        }
                    }
                }
                copy.conditionOperator = this.conditionOperator;
                copy.conditionType = this.conditionType;
                CalcEngine engine = target.Sheet().GetCalcEngine();
                // With no context the same formula nodes are assigned unchanged. With a context
                // each non-null node is passed through method_15 first.
                if (context == null)
                {
                    copy.firstFormula.Assign(engine, this.firstFormula.GetNode());
                    copy.secondFormula.Assign(engine, this.secondFormula.GetNode());
                }
                else
                {
                    FormulaNodes.FormulaNode node = this.firstFormula.GetNode();
                    if (node != null)
                    {
                        copy.firstFormula.Assign(engine, context.method_15(node, 0, 0, 0, 0, CalcMode2.Normal, null, false));
                        // The call stack is released after each formula is passed through
                        // method_15, before the next one is handled.
                        context.method_0().ReleaseCallStack();
                    }
                    node = this.secondFormula.GetNode();
                    if (node != null)
                    {
                        copy.secondFormula.Assign(engine, context.method_15(node, 0, 0, 0, 0, CalcMode2.Normal, null, false));
                        context.method_0().ReleaseCallStack();
                    }
                }
                return copy;
            }

            internal bool IsSameAs(ConditionalFormat other)
            {
                // Format set and formula nodes are compared by reference, so two rules are the
                // same only if they share these objects.
                return this.formatSet == other.formatSet &&
                       other.firstFormula.GetNode() == this.firstFormula.GetNode() &&
                       other.secondFormula.GetNode() == this.secondFormula.GetNode() &&
                       other.conditionOperator == this.conditionOperator &&
                       other.conditionType == this.conditionType;
            }

            internal ConditionalFormat(ConditionalFormatCollection owner)
            {
                this.ownerRange = owner;
                this.firstFormula = new FormulaNodes.FormulaSlot();
                this.secondFormula = new FormulaNodes.FormulaSlot();
            }

            internal ConditionalFormat(ConditionalFormatCollection owner, SpreadsheetGear.FormatConditionType conditionType, SpreadsheetGear.FormatConditionOperator conditionOperator, FormulaNodes.FormulaNode formula1, FormulaNodes.FormulaNode formula2)
                : this(owner)
            {
                this.conditionType = conditionType;
                this.conditionOperator = conditionOperator;
                CalcEngine engine = owner.Sheet().GetCalcEngine();
                this.firstFormula.Assign(engine, formula1);
                this.secondFormula.Assign(engine, formula2);
            }

            internal bool IsSkipped
            {
                get
                {
                    // True when the first formula is missing, or for a CellValue Between or
                    // NotBetween with no second formula. Any rule with a first formula and no such
                    // gap is not skipped.
                    if (this.firstFormula.GetNode() != null)
                    {
                        if (this.secondFormula.GetNode() == null && this.conditionType == SpreadsheetGear.FormatConditionType.CellValue &&
                            (this.conditionOperator == SpreadsheetGear.FormatConditionOperator.Between || this.conditionOperator == SpreadsheetGear.FormatConditionOperator.NotBetween))
                        {
                            return true;
                        }
                        return false;
                    }
                    return true;
                }
            }

            internal bool IsRelative
            {
                get
                {
                    // True if either formula node reports IsLazy. A missing node counts as false.
                    if (this.firstFormula.GetNode() != null && this.firstFormula.GetNode().IsLazy())
                    {
                        return true;
                    }
                    return this.secondFormula.GetNode() != null && this.secondFormula.GetNode().IsLazy();
                }
            }

            internal SpreadsheetGear.FormatConditionOperator Operator
            {
                get
                {
                    return this.conditionOperator;
                }
                set
                {
                    this.conditionOperator = value;
                }
            }

            internal ConditionalFormatCollection Range
            {
                get
                {
                    return this.ownerRange;
                }
            }

            internal bool IsEffective
            {
                get
                {
                    // Same shape as IsRelative, but it tests IsDirty on either node.
                    if (this.firstFormula.GetNode() != null && this.firstFormula.GetNode().IsDirty())
                    {
                        return true;
                    }
                    return this.secondFormula.GetNode() != null && this.secondFormula.GetNode().IsDirty();
                }
            }

            internal SpreadsheetGear.FormatConditionType ConditionType
            {
                get
                {
                    return this.conditionType;
                }
                set
                {
                    this.conditionType = value;
                }
            }

            /// <summary>
            /// Checks whether the given cell meets this condition.
            /// </summary>
            internal bool Evaluate(int row, int column)
            {
                Worksheet2 sheet = this.ownerRange.Sheet();
                CalcEngine engine = sheet.GetCalcEngine();
                // Matched is reset before anything else. Every early way out therefore reports no
                // match.
                this.Matched = false;
                // Expression rules evaluate the first formula at this cell. They match when it
                // converts to true and method_4 on the result returns false. With no first formula
                // they never match.
                if (this.ConditionType == SpreadsheetGear.FormatConditionType.Expression)
                {
                    if (this.firstFormula.GetNode() != null)
                    {
                        FormulaNodes.ResultSink result = engine.Evaluate(sheet, this.firstFormula.GetNode(), row, column, true);
                        bool value = result.method_29(ref engine.Context.State, false);
                        this.Matched = !result.method_4() & value;
                    }
                }
                else
                {
                    // Cell-value rules read the cell into a pushed evaluation level. The matching
                    // PopLevel below runs whether or not a comparison happens.
                    engine.Context.State.PushLevel();
                    FormulaNodes.ResultWriter cellValue = engine.Context.State.CurrentNode2();
                    sheet.GetColumnRuns(column).VisitCell(row, cellValue, false);
                    // When method_4 on the cell value returns true, no comparison is made and
                    // Matched stays false.
                    if (!cellValue.method_4())
                    {
                        bool failed = false;
                        FormulaNodes.ResultWriter operand = this.EvaluateFormula(this.firstFormula.GetNode(), row, column, ref failed);
                        // The comparison with the first operand is computed even if that
                        // evaluation failed, but it is only used when failed is still false.
                        int comparison = cellValue.CompareWith(ref engine.Context.State, operand);
                        if (!failed)
                        {
                            switch (this.Operator)
                            {
                                case SpreadsheetGear.FormatConditionOperator.Between:
                                case SpreadsheetGear.FormatConditionOperator.NotBetween:
                                    {
                                        // The second operand is evaluated only for two-formula
                                        // operators. A failure here leaves Matched false.
                                        operand = this.EvaluateFormula(this.secondFormula.GetNode(), row, column, ref failed);
                                        if (failed)
                                        {
                                            break;
                                        }
                                        int secondComparison = cellValue.CompareWith(ref engine.Context.State, operand);
                                        if (this.Operator == SpreadsheetGear.FormatConditionOperator.Between)
                                        {
                                            // Inclusive and order-sensitive. A cell value of 5
                                            // between 1 and 10 matches, since 5>=1 and 5<=10. With
                                            // bounds 10 and 1 it does not match.
                                            this.Matched = comparison >= 0 && secondComparison <= 0;
                                        }
                                        else
                                        {
                                            // Matches outside the inclusive range. A cell value of
                                            // 12 with bounds 1 and 10 matches because 12>10, while
                                            // 10 itself does not match.
                                            this.Matched = comparison < 0 || secondComparison > 0;
                                        }
                                        break;
                                    }

                                case SpreadsheetGear.FormatConditionOperator.Equal:
                                    this.Matched = comparison == 0;
                                    break;

                                case SpreadsheetGear.FormatConditionOperator.NotEqual:
                                    this.Matched = comparison != 0;
                                    break;

                                case SpreadsheetGear.FormatConditionOperator.Greater:
                                    this.Matched = comparison > 0;
                                    break;

                                case SpreadsheetGear.FormatConditionOperator.Less:
                                    this.Matched = comparison < 0;
                                    break;

                                case SpreadsheetGear.FormatConditionOperator.GreaterEqual:
                                    this.Matched = comparison >= 0;
                                    break;

                                case SpreadsheetGear.FormatConditionOperator.LessEqual:
                                    this.Matched = comparison <= 0;
                                    break;
                            }
                        }
                    }
                    // Balances the PushLevel above on every path through this branch.
                    engine.Context.State.PopLevel();
                }
                return this.Matched;
            }

            internal FormulaNodes.ResultWriter EvaluateFormula(FormulaNodes.FormulaNode node, int row, int column, ref bool failed)
            {
                FormulaNodes.ResultWriter result;
                Worksheet2 sheet = this.ownerRange.Sheet();
                CalcEngine engine = sheet.GetCalcEngine();
                // failed is only ever set to true here, never cleared. Callers must start it at
                // false, as Evaluate does.
                if (node != null)
                {
                    result = engine.Evaluate(sheet, node, row, column, true);
                    if (engine.Context.State.HasError())
                    {
                        // The error is read from the engine state after evaluation.
                        failed = true;
                    }
                }
                else
                {
                    // A missing formula gives the current result slot after Reset, taken inside a
                    // push and pop, so the level depth is unchanged.
                    engine.Context.State.PushLevel();
                    result = engine.Context.State.CurrentNode2();
                    result.Reset();
                    engine.Context.State.PopLevel();
                }
                return result;
            }

            internal string GetFormula1Text(int row, int column)
            {
                // ToString copies the shared buffer, so the returned text survives later uses of
                // that buffer.
                return this.BuildFormulaText(this.firstFormula.GetNode(), row, column, false).ToString();
            }

            internal string GetFormula2Text(int row, int column)
            {
                return this.BuildFormulaText(this.secondFormula.GetNode(), row, column, false).ToString();
            }

            /// <summary>
            /// Returns the shared formulaBuffer buffer of the workbook context, which the next call
            /// overwrites. Callers that keep the text must copy it, as the ToString in
            /// GetFormula1Text does. Empty output returns CharBuffer.Empty.
            /// </summary>
            internal CharBuffer BuildFormulaText(FormulaNodes.FormulaNode node, int row, int column, bool useA1)
            {
                Worksheet2 sheet = this.ownerRange.Sheet();
                WorkbookContext context = sheet.workbookSet;
                // The shared buffer is emptied first, so no text from a previous call carries
                // over.
                context.formulaBuffer.SetLength(0);
                if (node != null)
                {
                    node.GetNodeType();
                    if (!useA1)
                    {
                        // With useA1 false the '=' is written first. The buffer is then never
                        // empty, and the result is the buffer rather than CharBuffer.Empty
                        // whenever node is non-null.
                        context.formulaBuffer.Append('=');
                    }
                    if (node != null)
                    {
                        SpreadsheetGear.ReferenceStyle referenceStyle;
                        if (useA1)
                        {
                            referenceStyle = SpreadsheetGear.ReferenceStyle.A1;
                        }
                        else
                        {
                            referenceStyle = context.GetReferenceStyle();
                        }
                        // Writes the formula's text into the shared buffer for this cell, in the
                        // chosen reference style.
                        context.calcEngine.EvaluateRangeAt(ref context.calcEngine.Context.State, sheet, row, column, node, referenceStyle, ref context.formulaBuffer);
                    }
                    if (context.formulaBuffer.GetLength() != 0)
                    {
                        return context.formulaBuffer;
                    }
                }
                return CharBuffer.Empty;
            }

            internal CellFormat ResolveFont(ref CellFormat.FontFlags fontFlags, ref SpreadsheetGear.UnderlineStyle underline, ref SpreadsheetGear.Color color)
            {
                // Returns the rule's font format, or null. Only attributes that the format marks
                // as overridden change the caller's values.
                CellFormat font = this.GetFontFormat();
                if (font != null)
                {
                    // Each style bit is set or cleared only when the format carries an override
                    // for it. Bits without an override keep the caller's value.
                    if (font.HasBoldOverride())
                    {
                        if (font.IsBold())
                        {
                            fontFlags |= CellFormat.FontFlags.Bold;
                        }
                        else
                        {
                            // The clear masks here and below remove just the bit for that
                            // attribute.
                            fontFlags &= ~(CellFormat.FontFlags)1;
                        }
                    }
                    if (font.HasItalicOverride())
                    {
                        if (font.IsItalic())
                        {
                            fontFlags |= CellFormat.FontFlags.Italic;
                        }
                        else
                        {
                            fontFlags &= ~(CellFormat.FontFlags)2;
                        }
                    }
                    if (font.HasStrikeOverride())
                    {
                        if (font.IsStrikethrough())
                        {
                            fontFlags |= CellFormat.FontFlags.Strikethrough;
                        }
                        else
                        {
                            fontFlags &= ~(CellFormat.FontFlags)8;
                        }
                    }
                    if (font.HasUnderlineOverride())
                    {
                        // Underline and colour are replaced wholesale when overridden. Colours are
                        // resolved through this rule's style registry.
                        underline = font.GetUnderlineStyle();
                    }
                    if (font.HasColorOverride())
                    {
                        color = font.GetColor().ToColor(this.GetStyleRegistry(), true);
                    }
                }
                return font;
            }

            internal void ResolveFill(ref SpreadsheetGear.Pattern pattern, ref SpreadsheetGear.Color patternColor, ref SpreadsheetGear.Color backColor)
            {
                Fill2 fill = this.GetPatternFormat();
                if (fill != null)
                {
                    // The pattern flag is applied before the foreground, so an explicit pattern is
                    // not replaced by the Solid default below.
                    if (fill.HasPatternFlag())
                    {
                        pattern = this.GetPatternType();
                    }
                    if (fill.HasForegroundFlag())
                    {
                        ColorValue2 foreground = fill.GetForeground();
                        if (!foreground.IsEmpty())
                        {
                            // A non-empty foreground with no pattern chosen yet, 0, turns on a
                            // Solid pattern so the colour shows.
                            if (pattern == 0)
                            {
                                pattern = SpreadsheetGear.Pattern.Solid;
                            }
                            patternColor = foreground.ToColor(this.GetStyleRegistry(), false);
                        }
                        else
                        {
                            // An empty foreground forces Pattern.None, overriding any pattern set
                            // above.
                            pattern = SpreadsheetGear.Pattern.None;
                        }
                    }
                    if (fill.HasBackgroundFlag())
                    {
                        // The background colour is set independently of pattern and foreground.
                        backColor = fill.GetBackground().ToColor(this.GetStyleRegistry(), true);
                    }
                }
            }

            internal void ResolveBorders(ref BorderEdge firstEdge, ref bool hasFirstEdge, ref BorderEdge secondEdge, ref bool hasSecondEdge, ref SpreadsheetGear.Pattern pattern)
            {
                // The pattern is resolved first. Each border method here returns the pattern along
                // with its edges.
                this.ResolvePattern(ref pattern);
                // HasTopFlag decides the first edge, which is built from the right style and
                // colour index. GetStopIfTrue decides the second edge, built from the left ones.
                if (this.HasTopFlag())
                {
                    firstEdge = new BorderEdge(this.GetRightStyle(), this.GetRightColorIndex());
                    hasFirstEdge = true;
                }
                if (this.GetStopIfTrue())
                {
                    secondEdge = new BorderEdge(this.GetLeftStyle(), this.GetLeftColorIndex());
                    hasSecondEdge = true;
                }
            }

            internal void ResolveTopBorder(ref BorderEdge edge, ref bool hasEdge, ref SpreadsheetGear.Pattern pattern)
            {
                this.ResolvePattern(ref pattern);
                // HasRightFlag gates an edge built from the bottom style and colour index.
                if (this.HasRightFlag())
                {
                    edge = new BorderEdge(this.GetBottomStyle(), this.GetBottomColorIndex());
                    hasEdge = true;
                }
            }

            internal void ResolveBottomBorder(ref BorderEdge edge, ref bool hasEdge, ref SpreadsheetGear.Pattern pattern)
            {
                this.ResolvePattern(ref pattern);
                // HasLeftFlag gates an edge built from the top style and colour index.
                if (this.HasLeftFlag())
                {
                    edge = new BorderEdge(this.GetTopStyle(), this.GetTopColorIndex());
                    hasEdge = true;
                }
            }

            private void ResolvePattern(ref SpreadsheetGear.Pattern pattern)
            {
                // An explicit pattern type wins, and no background check follows.
                if (this.HasPattern())
                {
                    pattern = this.GetPatternType();
                    return;
                }
                if (this.HasPatternBackground())
                {
                    int index = this.GetPatternBackgroundIndex();
                    // A background index from 8 to 63 turns on Solid only if no pattern was set
                    // yet. Any other index forces None. For example, 10 gives Solid and 64 gives
                    // None.
                    if (index >= 8 && index <= 63)
                    {
                        if (pattern == 0)
                        {
                            pattern = SpreadsheetGear.Pattern.Solid;
                        }
                    }
                    else
                    {
                        pattern = SpreadsheetGear.Pattern.None;
                    }
                }
            }

            /// <summary>
            /// Compares this condition with the given type, operator and formulas.
            /// </summary>
            internal bool Matches(SpreadsheetGear.FormatConditionType conditionType, SpreadsheetGear.FormatConditionOperator conditionOperator,
                        FormulaNodes.FormulaNode formula1, FormulaNodes.FormulaNode formula2)
            {
                // Formulas are compared by node reference. Interned constants from CreateFormula
                // can therefore compare equal.
                return this.ConditionType == conditionType && this.Operator == conditionOperator &&
                       this.firstFormula.GetNode() == formula1 &&
                       this.secondFormula.GetNode() == formula2;
            }

            internal void SetConditions(SpreadsheetGear.FormatConditionType conditionType, SpreadsheetGear.FormatConditionOperator conditionOperator, FormulaNodes.FormulaNode formula1, FormulaNodes.FormulaNode formula2)
            {
                // Type and operator are assigned directly. InvalidateCache is reached only through
                // SetFormulas, when a formula node differs.
                this.ConditionType = conditionType;
                this.Operator = conditionOperator;
                this.SetFormulas(formula1, formula2);
            }

            internal void SetFormulas(FormulaNodes.FormulaNode formula1, FormulaNodes.FormulaNode formula2)
            {
                // Reassigning the same two nodes does nothing, which skips both the cache
                // invalidation and the slot updates.
                if (this.firstFormula.GetNode() != formula1 || this.secondFormula.GetNode() != formula2)
                {
                    // The owner's cache is invalidated before the slots change.
                    this.ownerRange.InvalidateCache();
                    CalcEngine engine = this.ownerRange.Sheet().GetCalcEngine();
                    this.firstFormula.Assign(engine, formula1);
                    this.secondFormula.Assign(engine, formula2);
                }
            }

            /// <summary>
            /// Attributes are read before children, and formulaIndex is reset just before the
            /// children are read. Result starts true for the callbacks to clear.
            /// </summary>
            internal bool ResolveWithNotifier(ElementReader reader, int row, int column)
            {
                // ruleReader holds all the state the attribute and child callbacks share: this
                // rule, the reader, the anchor cell and the supported result.
                CfRuleReader ruleReader = new CfRuleReader();
                ruleReader.rule = this;
                ruleReader.reader = reader;
                ruleReader.anchorRow = row;
                ruleReader.anchorColumn = column;
                ruleReader.supported = true;
                ruleReader.reader.ReadAttributes(new ReaderCallback(ruleReader.ReadRuleAttribute));
                ruleReader.formulaIndex = 0;
                ruleReader.reader.ReadChildren(new ReaderCallback(ruleReader.ReadRuleChild));
                return ruleReader.supported;
            }
        }
    }
}
#pragma warning restore 3008, 1591
