/*
 * Keeps conditional-format rule collections in step with cell moves, reads them from binary
 * CONDFMT/CF records and from XML conditionalFormatting/cfRule elements, writes them back in both
 * forms, and answers overlap and lookup queries. UpdateRuleFormulas shifts each rule's two
 * formulas through a NodeVisitor. When no rule is relative it rewrites them in place. Otherwise it
 * walks each covered column in row runs and places a shifted clone of the collection over every
 * run that changed. A lazily computed effective-rules flag is marked stale whenever rules are read
 * and is recomputed on the next query. The two nested reader classes hold the state shared by
 * ElementReader callbacks and clear a supported flag on any feature the rule model cannot hold.
 */
using System;
using System.Collections.Generic;

internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, SpreadsheetGear.IPrintable, SpreadsheetGear.IWorksheet, SpreadsheetGear.ISheet, SpreadsheetGear.Advanced.Cells.IValues, ITabStyle, SpreadsheetGear.ITab {
internal partial class BorderCache {
    internal partial class ConditionalFormat {
        internal partial class ConditionalFormatCollection {
            private static ConditionalFormat[] emptyRules = new ConditionalFormat[0];

            /// <summary>
            /// Shifts both formulas of every rule with visitor and records undo state before the
            /// first change. affected is in and out: null stands for the whole sheet, otherwise it
            /// limits which covered cells are processed. After the relative pass the processed area
            /// is removed from it, so the caller sees what is left. The absolute-only path returns
            /// without touching affected.
            /// </summary>
            internal void UpdateRuleFormulas(FormulaNodes.NodeVisitor visitor, ref RangeSet affected) {
                int ruleCount = GetRuleCount();
                bool hasRelative = false;
                CalcEngine engine = sheet.GetCalcEngine();
                // One relative rule is enough to force the per-position pass, because a relative
                // formula shifts differently at each cell.
                for (int index = 0; index < ruleCount; index++)
                {
                    if (rules[index].IsRelative)
                    {
                        hasRelative = true;
                        break;
                    }
                }
                // With only absolute rules a formula means the same at every covered cell, so one
                // shift at origin 0,0 serves the whole collection.
                if (!hasRelative)
                {
                    for (int index = 0; index < ruleCount; index++)
                    {
                        ConditionalFormat rule = rules[index];
                        FormulaNodes.FormulaNode formula1 = rule.firstFormula.GetNode();
                        FormulaNodes.FormulaNode formula2 = rule.secondFormula.GetNode();
                        FormulaNodes.FormulaNode shifted1 = ShiftFormula(formula1, visitor);
                        FormulaNodes.FormulaNode shifted2 = ShiftFormula(formula2, visitor);
                        // The visitor hands back the same node when nothing changed, so comparing
                        // references skips the undo record and the reassignment for untouched
                        // rules.
                        if (shifted1 != formula1 || shifted2 != formula2)
                        {
                            // The undo copy is taken before the first Assign so it holds the
                            // old formulas; this path may record once per changed rule.
                            RecordUndoState();
                            rule.firstFormula.Assign(engine, shifted1);
                            rule.secondFormula.Assign(engine, shifted2);
                        }
                    }
                    return;
                }
                // Works on a copy of the ranges so that intersecting with affected leaves the
                // collection's own ranges intact.
                RangeSet area = new RangeSet(SpreadsheetLimits.MaxColumnIndex, SpreadsheetLimits.MaxRowIndex);
                area.CopyFrom(ranges);
                bool recorded = false;
                if (affected == null)
                {
                    // The caller receives a whole-sheet set minus this collection's area, because
                    // the whole area is subtracted below.
                    affected = new RangeSet(SpreadsheetLimits.MaxColumnIndex, SpreadsheetLimits.MaxRowIndex);
                    affected.Add(0, 0, SpreadsheetLimits.MaxColumnIndex, SpreadsheetLimits.MaxRowIndex);
                }
                else
                {
                    // Only the part of the ranges the caller still marks as affected is rewritten.
                    area.Intersect(affected);
                }
                RangeSet.RangeEnumerator enumerator = new RangeSet.RangeEnumerator(area);
                BorderCache formats = sheet.ConditionalFormats;
                while (enumerator.MoveNext())
                {
                    CellRange range;
                    enumerator.GetCurrent(out range);
                    // Each column is handled on its own, and its rows are split into runs whose
                    // length the visitor controls through RowCount.
                    for (int column = range.FirstColumn(); column <= range.LastColumn(); column++)
                    {
                        int row = range.Top();
                        while (row <= range.Bottom())
                        {
                            ConditionalFormatCollection shiftedRules = null;
                            // Starts the run at the rest of the column. For rows 10–19 RowCount is
                            // 10, and if the visitor leaves it at 10 the whole column is one run.
                            // A visitor that lowers it splits the column, because row advances by
                            // RowCount after the rules are visited.
                            visitor.RowCount = range.Bottom() - row + 1;
                            for (int index = 0; index < ruleCount; index++)
                            {
                                ConditionalFormat rule = rules[index];
                                FormulaNodes.FormulaNode formula1 = rule.firstFormula.GetNode();
                                FormulaNodes.FormulaNode formula2 = rule.secondFormula.GetNode();
                                FormulaNodes.FormulaNode shifted1 = ShiftFormulaInArea(formula1, row, column, visitor);
                                FormulaNodes.FormulaNode shifted2 = ShiftFormulaInArea(formula2, row, column, visitor);
                                if (shifted1 != formula1 || shifted2 != formula2)
                                {
                                    // One undo snapshot covers the whole relative pass, taken
                                    // before any rule or clone is changed.
                                    if (!recorded)
                                    {
                                        RecordUndoState();
                                        recorded = true;
                                    }
                                    if (shiftedRules == null)
                                    {
                                        // The clone is made only when some rule in this run
                                        // changes. Unchanged rules keep their formulas in the
                                        // clone, and this collection keeps the originals so later
                                        // runs shift from the same starting point.
                                        shiftedRules = Clone(true);
                                    }
                                    ConditionalFormat shiftedRule = shiftedRules[index];
                                    shiftedRule.firstFormula.Assign(engine, shifted1);
                                    shiftedRule.secondFormula.Assign(engine, shifted2);
                                }
                            }
                            if (shiftedRules != null)
                            {
                                // The run covers rows row through row + RowCount − 1 of this
                                // column. The collection's ranges are adjusted for it, and the
                                // clone is set over exactly those cells in the sheet's format
                                // store.
                                ShiftRanges(row, column, row + visitor.RowCount - 1, column);
                                formats.SetRectangle(shiftedRules, row, column, visitor.RowCount);
                            }
                            row += visitor.RowCount;
                        }
                    }
                    // Subtracting the same area once per rectangle gives the same result as
                    // subtracting it once.
                    affected.Subtract(area);
                }
            }

            /// <summary>
            /// Snapshots this collection through the workbook set's change handler so an undo can
            /// restore the state from before the coming change.
            /// </summary>
            private void RecordUndoState() {
                CellArea.CellRangeSegment recorder = sheet.workbookSet.GetChangeHandler();
                if (recorder != null)
                {
                    // Clone(true) followed by AddCollection gives a full snapshot of rules and ranges
                    // for undo; nothing is recorded when no undo recorder is active.
                    ConditionalFormatCollection copy = Clone(true);
                    copy.AddCollection(this);
                    recorder.AddConditionalFormat(copy);
                }
            }

            /// <summary>
            /// A null node, such as a rule with no second formula, passes through unchanged.
            /// Otherwise it is visited at origin 0,0 with a run of one row.
            /// </summary>
            internal FormulaNodes.FormulaNode ShiftFormula(FormulaNodes.FormulaNode node, FormulaNodes.NodeVisitor visitor) {
                if (node != null)
                {
                    node = visitor.Visit(sheet, 0, 0, 1, false, CalcMode2.Normal, node);
                }
                return node;
            }

            /// <summary>
            /// Like ShiftFormula, but visits at the given cell with the visitor's current RowCount,
            /// so relative references are shifted for that position. The visitor may change
            /// RowCount here.
            /// </summary>
            internal FormulaNodes.FormulaNode ShiftFormulaInArea(FormulaNodes.FormulaNode node, int row, int column, FormulaNodes.NodeVisitor visitor) {
                if (node != null)
                {
                    node = visitor.Visit(sheet, row, column, visitor.RowCount, true, CalcMode2.Normal, node);
                }
                return node;
            }

            /// <summary>
            /// Replaces ranges with the moved set and notifies listeners, so anything indexed by
            /// these ranges sees the new area.
            /// </summary>
            internal void ShiftRanges(int A_0, int A_1, int A_2, int A_3, int A_4, int A_5) {
                ranges = ranges.Move(A_0, A_1, A_2, A_3, A_4, A_5);
                NotifyRangeChanged();
            }

            internal bool IntersectsArea(int A_0, int A_1, int A_2, int A_3) {
                return ranges.Intersects(A_1, A_0, A_3, A_2);
            }

            internal bool OverlapsRange(CellArea area) {
                return ranges.Intersects(area);
            }

            internal bool OverlapsRect(CellRange range) {
                return ranges.Intersects(range);
            }

            /// <summary>
            /// Marks the cached effective flag stale so the next HasEffectiveRules call rescans the
            /// rules.
            /// </summary>
            internal void InvalidateCache() {
                cacheStale = true;
            }

            internal bool ContainsRange(CellArea area) {
                return ranges.Contains(area);
            }

            /// <summary>
            /// Reads a CONDFMT record body followed by one CF record per rule. The layout is rule
            /// count, a flag word, a bounding box, the area count and the areas, each as row pair
            /// then column pair, mirroring WriteRuleBatch.
            /// </summary>
            internal void ReadRules(BiffRecordWriter record) {
                int ruleCount = record.ReadUInt16();
                // This word is the effective flag that WriteRuleBatch writes. It is not used,
                // since cacheStale makes the flag be recomputed from the rules.
                record.ReadUInt16();
                cacheStale = true;
                // The bounding box is read only to advance past it. The variables are overwritten
                // by each area, and the ranges are built from the areas alone.
                int firstRow = record.ReadUInt16();
                int lastRow = record.ReadUInt16();
                int firstColumn = record.ReadUInt16();
                int lastColumn = record.ReadUInt16();
                int areaCount = record.ReadUInt16();
                for (int index = 0; index < areaCount; index++)
                {
                    firstRow = record.ReadUInt16();
                    lastRow = record.ReadUInt16();
                    firstColumn = record.ReadUInt16();
                    lastColumn = record.ReadUInt16();
                    // RangeSet.Add takes column before row, unlike the record's row-first order.
                    ranges.Add(firstColumn, firstRow, lastColumn, lastRow);
                    // The first area's top-left cell becomes the record mark, the same cell
                    // WriteRuleBatch marks when writing. ResetMark clears it after the rules are
                    // read.
                    if (index == 0)
                    {
                        record.SetMark(firstRow, firstColumn);
                    }
                }
                // Replaces any existing rules with a new array sized from the header count.
                rules = new ConditionalFormat[ruleCount];
                for (int index = 0; index < ruleCount; index++)
                {
                    record.ReadRecordHeader();
                    if (record.RecordType() != BiffRecordWriter.RecordType2.Cf)
                    {
                        record.OnEndOfData();
                    }
                    (rules[index] = new ConditionalFormat(this)).ReadRecord(record);
                }
                record.ResetMark();
            }

            /// <summary>
            /// Reads a conditionalFormatting element into this collection. Attributes are read
            /// first because sqref sets the anchor cell that the cfRule children use for their
            /// formulas. Returns false when any part could not be represented. The rules that were
            /// read stay appended either way.
            /// </summary>
            internal bool ReadConditionalFormatting(ElementReader reader, bool option) {
                ConditionalFormattingReader handler = new ConditionalFormattingReader();
                handler.owner = this;
                handler.reader = reader;
                handler.parseOption = option;
                cacheStale = true;
                // Starts true; the callbacks only ever clear it.
                handler.supported = true;
                handler.anchorRow = 0;
                handler.anchorColumn = 0;
                handler.reader.ReadAttributes(new ReaderCallback(handler.ReadSqrefOrPivot));
                handler.reader.ReadChildren(new ReaderCallback(handler.ReadRuleElement));
                return handler.supported;
            }

            /// <summary>
            /// Writes one conditionalFormatting element, or nothing when there are no rules or
            /// every rule is skipped. priority is passed by reference so numbering continues across
            /// collections. For rules [skipped, A, B] the first loop stops at index 1 and the
            /// second loop writes A and B.
            /// </summary>
            internal void WriteConditionalFormatting(ElementWriter2 writer, ref int priority) {
                int index = 0;
                for (; index < GetRuleCount(); index++)
                {
                    if (!this[index].IsSkipped)
                    {
                        break;
                    }
                }
                if (index >= GetRuleCount())
                {
                    return;
                }
                writer.WriteStartElement("conditionalFormatting");
                writer.Writer().WriteStartAttribute("sqref");
                int anchorRow, anchorColumn;
                // WriteSqref reports the anchor cell, and each rule's formulas are written
                // relative to it.
                ranges.WriteSqref(writer, out anchorRow, out anchorColumn);
                writer.Writer().WriteEndAttribute();
                for (; index < GetRuleCount(); index++)
                {
                    ConditionalFormat rule = this[index];
                    if (!rule.IsSkipped)
                    {
                        rule.WriteCfRule(writer, anchorRow, anchorColumn, ref priority);
                    }
                }
                writer.CloseElement();
            }

            /// <summary>
            /// Adds a clone whose ranges are only the overlap of area with this collection's
            /// ranges. The list is created on first use, so result stays null when nothing
            /// overlaps.
            /// </summary>
            internal void CollectOverlapping(CellArea area, ref List<ConditionalFormatCollection> result) {
                if (OverlapsRange(area))
                {
                    ConditionalFormatCollection copy = Clone(true);
                    copy.ranges.SetArea(area);
                    copy.ranges.Intersect(ranges);
                    if (result == null)
                    {
                        result = new List<ConditionalFormatCollection>();
                    }
                    result.Add(copy);
                }
            }

            /// <summary>
            /// hasEffective is ORed so one flag can gather the result across several collections.
            /// Rules are tried in array order and the first whose Evaluate is true wins. The method
            /// returns null when none match.
            /// </summary>
            internal ConditionalFormat FindRuleAt(int row, int column, ref bool hasEffective) {
                hasEffective = hasEffective | HasEffectiveRules();
                for (int index = 0; index < rules.Length; index++)
                {
                    ConditionalFormat rule = rules[index];
                    if (rule.Evaluate(row, column))
                    {
                        return rule;
                    }
                }
                return null;
            }

            internal void Refresh() {
                ResetRules();
            }

            /// <summary>
            /// Calls Release on every rule. The array and its length are kept.
            /// </summary>
            internal void ResetRules() {
                for (int index = 0; index < rules.Length; index++)
                {
                    rules[index].Release();
                }
            }

            /// <summary>
            /// Areas outside sheet limits are dropped by clipping. Areas are written in batches of
            /// ChunkSize, each batch with its own header and bounding box.
            /// </summary>
            internal void WriteRules(BiffRecordWriter writer) {
                CellRange bounds = default(CellRange);
                List<CellRange> batch = new List<CellRange>();
                RangeSet.RangeEnumerator enumerator = new RangeSet.RangeEnumerator(ranges);
                while (enumerator.MoveNext())
                {
                    CellRange range;
                    enumerator.GetCurrent(out range);
                    // Areas that fall wholly outside the sheet limits are not added to any batch.
                    if (range.ClipToSheetLimits())
                    {
                        // bounds restarts from the first range of each batch, since the batch is
                        // cleared after each write. With ChunkSize N and 2N + 1 areas, three
                        // records are written holding N, N and 1 areas.
                        if (batch.Count != 0)
                        {
                            bounds.GrowToInclude(range);
                        }
                        else
                        {
                            bounds = range;
                        }
                        batch.Add(range);
                        if (batch.Count == ChunkSize)
                        {
                            WriteRuleBatch(writer, batch, bounds);
                            batch.Clear();
                        }
                    }
                }
                // Writes the partly filled last batch; an empty collection writes nothing.
                if (batch.Count != 0)
                {
                    WriteRuleBatch(writer, batch, bounds);
                }
            }

            /// <summary>
            /// Writes a CONDFMT header with the areas of one batch, then a CF record for each rule
            /// that is not skipped. When every rule is skipped nothing is written, but ResetMark
            /// still runs.
            /// </summary>
            internal void WriteRuleBatch(BiffRecordWriter writer, List<CellRange> areas, CellRange bounds) {
                int writtenRules = 0;
                for (int index = 0; index < rules.Length; index++)
                {
                    if (!rules[index].IsSkipped)
                    {
                        writtenRules++;
                    }
                }
                if (writtenRules != 0)
                {
                    int areaCount = areas.Count;
                    writer.WriteRecordHeader(BiffRecordWriter.RecordType2.CondFmt);
                    // The header count is the number of rules that are not skipped, matching the
                    // records that follow.
                    writer.WriteShort(writtenRules);
                    // This is the flag word that ReadRules reads and does not use.
                    writer.WriteShort(HasEffectiveRules() ? 1 : 0);
                    writer.WriteShort(bounds.Top());
                    writer.WriteShort(bounds.Bottom());
                    writer.WriteShort(bounds.FirstColumn());
                    writer.WriteShort(bounds.LastColumn());
                    writer.WriteShort(areaCount);
                    for (int index = 0; index < areaCount; index++)
                    {
                        CellRange area = areas[index];
                        writer.WriteShort(area.Top());
                        writer.WriteShort(area.Bottom());
                        writer.WriteShort(area.FirstColumn());
                        writer.WriteShort(area.LastColumn());
                        // The mark is the first area's top-left cell, matching ReadRules so rule
                        // records are written and read against the same cell.
                        if (index == 0)
                        {
                            writer.SetMark(area.Top(), area.FirstColumn());
                        }
                    }
                    // The header record is closed before the CF records, which follow as separate
                    // records.
                    writer.FinishRecord();
                    for (int index = 0; index < rules.Length; index++)
                    {
                        ConditionalFormat rule = rules[index];
                        if (!rule.IsSkipped)
                        {
                            rule.WriteRecord(writer);
                        }
                    }
                }
                writer.ResetMark();
            }

            /// <summary>
            /// Recomputes only when marked stale by InvalidateCache or by reading rules. Otherwise
            /// it returns the cached value.
            /// </summary>
            internal bool HasEffectiveRules() {
                if (cacheStale)
                {
                    UpdateEffectiveCache();
                }
                return effectiveCache;
            }

            private void UpdateEffectiveCache() {
                effectiveCache = ComputeEffectiveRules();
                cacheStale = false;
            }

            /// <summary>
            /// True as soon as any rule is effective; an empty rule array gives false.
            /// </summary>
            private bool ComputeEffectiveRules() {
                for (int index = 0; index < rules.Length; index++)
                {
                    if (rules[index].IsEffective)
                    {
                        return true;
                    }
                }
                return false;
            }

            internal Worksheet2 Sheet() {
                return sheet;
            }

            /// <summary>
            /// Holds the state shared by the attribute and child callbacks while one
            /// conditionalFormatting element is read. ReadConditionalFormatting sets supported to
            /// true and the anchor to 0,0 before use.
            /// </summary>
            private sealed class ConditionalFormattingReader {
                public ElementReader reader;

                public bool supported;

                public int anchorRow;

                public int anchorColumn;

                public bool parseOption;

                public ConditionalFormatCollection owner;

                public ConditionalFormattingReader() {
                }

                /// <summary>
                /// A pivot attribute makes the collection unsupported. sqref is parsed into the
                /// owner's ranges and also moves the anchor, through the ref arguments, to the cell
                /// later formulas are relative to. All other attributes are skipped.
                /// </summary>
                internal void ReadSqrefOrPivot() {
                    string name = this.reader.GetLocalName();
                    if (name != "pivot") 
                    {
                        if (name != "sqref") 
                        {
                            this.reader.SkipAttribute();
                            return;
                        }
                        this.owner.ranges.Parse(this.owner.Sheet().GetWorkbookSet(), this.reader.XmlNamespaces, this.reader.ReadString(), ref this.anchorRow, ref this.anchorColumn, this.parseOption);
                        return;
                    }
                    this.supported = false;
                }

                /// <summary>
                /// Only cfRule children become rules; extLst and any other child is skipped. A
                /// collection holds at most three rules: with four cfRule children the first three
                /// are appended and the fourth is skipped and marks the element unsupported.
                /// </summary>
                internal void ReadRuleElement() {
                    string name = this.reader.GetLocalName();
                    if (name != "cfRule") 
                    {
                        if (name != "extLst") 
                        {
                            this.reader.SkipElement();
                            return;
                        }
                        this.reader.SkipElement();
                        return;
                    }
                    else
                    {
                        ConditionalFormat rule = new ConditionalFormat(this.owner);
                        if (this.owner.GetRuleCount() >= 3)
                        {
                            this.reader.SkipElement();
                            this.supported = false;
                            return;
                        }

                        this.owner.AppendRule(rule);
                        // The rule is appended before it is resolved, so it stays even when it
                        // reports unsupported content. The &= keeps one unsupported rule from
                        // being hidden by later supported ones.
                        this.supported &= rule.ResolveWithNotifier(this.reader, this.anchorRow, this.anchorColumn);
                    }
                }
            }
        }
        /// <summary>
        /// Holds the state for reading one cfRule element. formulaIndex counts the formula children
        /// seen so far, and anchorRow/anchorColumn come from the enclosing conditionalFormatting
        /// element.
        /// </summary>
        private sealed class CfRuleReader {
            public ElementReader reader;

            public bool supported;

            public int formulaIndex;

            public int anchorRow;

            public int anchorColumn;

            public ConditionalFormat rule;

            public CfRuleReader() {
            }

            /// <summary>
            /// Maps the type and operator attributes onto the rule. Only expression and cellIs
            /// types and the eight comparison operators are kept. The listed rule kinds, text
            /// operators and type-specific attributes clear supported whatever their values, and an
            /// unknown type or operator is reported as an error.
            /// </summary>
            internal void ReadRuleAttribute() {
                string name = this.reader.GetLocalName();
                switch (name)
                {
                    case "type":
                        string type = this.reader.ReadString();
                        switch (type)
                        {
                            case "notContainsErrors":
                            case "top10":
                            case "aboveAverage":
                            case "containsText":
                            case "duplicateValues":
                            case "notContainsText":
                            case "colorScale":
                            case "uniqueValues":
                            case "notContainsBlanks":
                            case "endsWith":
                            case "dataBar":
                            case "containsBlanks":
                            case "containsErrors":
                            case "timePeriod":
                            case "beginsWith":
                            case "iconSet":
                                this.supported = false;
                                return;
                            case "expression":
                                this.rule.conditionType = SpreadsheetGear.FormatConditionType.Expression;
                                return;
                            case "cellIs":
                                this.rule.conditionType = SpreadsheetGear.FormatConditionType.CellValue;
                                return;
                            default:
                                this.reader.ReportError();
                                return;
                        }
                    case "bottom":
                    case "aboveAverage":
                    case "percent":
                    case "equalAverage":
                    case "stdDev":
                    case "rank":
                    case "text":
                    case "timePeriod":
                        this.supported = false;
                        return;
                    case "dxfId":
                        // The integer dxfId is looked up in the import context's table, and the
                        // result becomes the rule's format.
                        this.rule.formatSet = this.reader.Context.exportContext.Items735.method_0(this.reader.ReadInt());
                        this.rule.formatSet.method_17();
                        return;
                    case "priority":
                        // The file's priority is not kept; WriteConditionalFormatting numbers
                        // rules again from its ref priority counter.
                        this.reader.SkipAttribute();
                        return;
                    case "stopIfTrue":
                        // stopIfTrue true is accepted without storing anything; false clears
                        // supported.
                        if (this.reader.ReadBool())
                        {
                            return;
                        }
                        this.supported = false;
                        return;
                    case "operator":
                        string op = this.reader.ReadString();
                        switch (op)
                        {
                            case "notEqual":
                                this.rule.conditionOperator = SpreadsheetGear.FormatConditionOperator.NotEqual;
                                return;
                            case "lessThan":
                                this.rule.conditionOperator = SpreadsheetGear.FormatConditionOperator.Less;
                                return;
                            case "greaterThan":
                                this.rule.conditionOperator = SpreadsheetGear.FormatConditionOperator.Greater;
                                return;
                            case "notBetween":
                                this.rule.conditionOperator = SpreadsheetGear.FormatConditionOperator.NotBetween;
                                return;
                            case "equal":
                                this.rule.conditionOperator = SpreadsheetGear.FormatConditionOperator.Equal;
                                return;
                            case "between":
                                this.rule.conditionOperator = SpreadsheetGear.FormatConditionOperator.Between;
                                return;
                            case "greaterThanOrEqual":
                                this.rule.conditionOperator = SpreadsheetGear.FormatConditionOperator.GreaterEqual;
                                return;
                            case "lessThanOrEqual":
                                this.rule.conditionOperator = SpreadsheetGear.FormatConditionOperator.LessEqual;
                                return;
                            case "containsText":
                            case "endsWith":
                            case "notContains":
                            case "beginsWith":
                                this.supported = false;
                                return;
                            default:
                                this.reader.ReportError();
                                return;
                        }
                    default:
                        this.reader.SkipAttribute();
                        return;
                }
            }

            /// <summary>
            /// Once supported is false every remaining child is skipped. Formula children fill the
            /// first and then the second formula, numbered 1 and 2. A third formula clears
            /// supported, and any later children are then skipped by the outer branch.
            /// </summary>
            internal void ReadRuleChild()
            {
                if (this.supported)
                {
                    string left = this.reader.GetLocalName();
                    if (left == "formula")
                    {
                        switch (this.formulaIndex++)
                        {
                            case 0:
                                this.rule.ApplyTo(this.reader, this.rule.firstFormula, 1, this.anchorRow, this.anchorColumn);
                                return;
                            case 1:
                                this.rule.ApplyTo(this.reader, this.rule.secondFormula, 2, this.anchorRow, this.anchorColumn);
                                return;
                            case 2:
                                this.supported = false;
                                this.reader.SkipElement();
                                return;
                            default:
                                this.reader.ReportError();
                                return;
                        }
                    }
                    else
                    {
                        // Color scales, data bars and icon sets have no place in this rule model,
                        // so they mark the rule unsupported.
                        if (left == "colorScale" || left == "dataBar" || left == "iconSet")
                        {
                            this.supported = false;
                            this.reader.SkipElement();
                        }
                        else if (left == "extLst")
                        {
                            this.reader.SkipElement();
                        }
                        else
                        {
                            this.reader.SkipElement();
                        }
                    }
                }
                else
                {
                    this.reader.SkipElement();
                }
            }
        }
        internal enum RuleSlot {
            Slot0 = 0, 
            Slot1 = 1, 
            Slot2 = 2, 
            Slot3 = 3, 
            Slot4 = 4, 
            Slot5 = 5, 
            Slot6 = 6, 
            Slot7 = 7
        }
        internal enum RuleSection {
            Section0 = 0, 
            Section1 = 1, 
            Section2 = 2, 
            Section3 = 3, 
            Section4 = 4, 
            Section5 = 5, 
            Section6 = 6, 
            Section7 = 7
        }
    }
}
}
