/*
 * Caches per-cell formula results and stores strings in a shared byte table. RefBounds describes
 * one string's slice of a SharedStringTable byte array, either one byte per character or two bytes
 * low-first, plus optional extra text runs kept under an entry index; Store and CopyFrom allocate
 * and fill a slice, and MatchesString and IsEqualTo compare slices byte by byte. ResultSlot holds
 * one cell's result: a kind, a Number, flag bits, and NodeIndex into the workbook's run array from
 * GetStyleTables, where each run spans firstRow..lastRow and shares one formula node. Readers call
 * EnsureCalculated or EnsureReady, then branch on the kind. Detach, Fill, ReplaceRange, SplitAt
 * and the trim methods carve runs so a row or range can take its own node, and Rebalance links the
 * new run's entry beside the old one in the BlockNode.
 */
using System;
using System.Security.Permissions;
using System.Text;

internal partial class Worksheet2: WorksheetBase, IKeyedSet<Worksheet2>, SpreadsheetGear.IPrintable, SpreadsheetGear.IWorksheet, SpreadsheetGear.ISheet, SpreadsheetGear.Advanced.Cells.IValues, ITabStyle, SpreadsheetGear.ITab {
    internal partial struct RefBounds {
        /// <summary>
        /// Tests whether this slice, with entry A_1's extra runs, equals text encoded with
        /// compactness A_3 and runs A_4. The cheap checks on length, encoding and runs come first,
        /// so a mismatch there skips the character loop.
        /// </summary>
        internal bool MatchesString(SharedStringTable stringTable, int A_1, ref CharBuffer text, bool A_3, CharBuffer.TextRun[] A_4) {
            // A compact slice never equals the same characters in two-byte form, even when every
            // character would fit in one byte.
            if (Length != text.Length() || IsCompact != A_3) {
                return false;
            }
            // The run arrays must agree. With no stored runs, A_4 must be null; with stored runs,
            // A_4 must be non-null and DependentHasher.AreEqual must match it against the runs
            // kept under entry A_1.
            if (!HasDependents) {
                if (A_4 != null) {
                    return false;
                }
            } else {
                if (A_4 == null) {
                    return false;
                }
                if (!CharBuffer.TextRun.DependentHasher.AreEqual(stringTable.GetExtraRuns(A_1), A_4)) {
                    return false;
                }
            }
            byte[] array = stringTable.GetByteTable();
            // In compact form byte i holds character i, so each char is compared with one byte
            // widened to its numeric value.
            if (A_3) {
                for (int i = 0; i < Length; i++) {
                    if (array[DataOffset + i] != text.CharAt(i)) {
                        return false;
                    }
                }
                return true;
            }
            for (int j = 0; j < Length; j++) {
                // In two-byte form character j sits at DataOffset + 2j, low byte first; for
                // example, bytes 0x41 then 0x01 rebuild 0x0141.
                if ((ushort)(array[DataOffset + j * 2] | (array[DataOffset + j * 2 + 1] << 8)) != text.CharAt(j)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Compares this slice in table A_0, with runs under entry A_1, against A_2 in table A_3,
        /// with runs under entry A_4.
        /// </summary>
        internal bool IsEqualTo(SharedStringTable A_0, int A_1, ref RefBounds A_2, SharedStringTable A_3, int A_4) {
            if (Length != A_2.Length || IsCompact != A_2.IsCompact || HasDependents != A_2.HasDependents) {
                return false;
            }
            // Within one table, equality is decided by offset alone, so equal strings stored at
            // different offsets compare unequal. Across tables the bytes themselves are compared:
            // Length bytes when compact and twice that otherwise.
            if (A_0 == A_3) {
                if (DataOffset != A_2.DataOffset) {
                    return false;
                }
            } else if (!TextAndByteHelpers.RangeBytesEqual(A_0.GetByteTable(), DataOffset, A_3.GetByteTable(), A_2.DataOffset, IsCompact ? Length : (Length * 2))) {
                return false;
            }
            // Runs are compared only when present; the first check already required both sides to
            // agree on HasDependents.
            if (HasDependents && !CharBuffer.TextRun.DependentHasher.AreEqual(A_0.GetExtraRuns(A_1), A_3.GetExtraRuns(A_4))) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null when the slice has no extra runs, so callers must treat null as plain text
        /// without runs.
        /// </summary>
        internal CharBuffer.TextRun[] GetRuns(SharedStringTable stringTable, int A_1) {
            if (!HasDependents) {
                return null;
            }
            return stringTable.GetExtraRuns(A_1);
        }

        /// <summary>
        /// Hands this slice by reference to the criteria matcher, which decides the match using the
        /// string table.
        /// </summary>
        internal bool Relate(SharedStringTable stringTable, ref CalcEngine.EvalState state, ref CalcEngine.CriteriaMatch match) {
            return match.MatchesSheetValue(stringTable, ref state, ref this);
        }

        /// <summary>
        /// Writes text into stringTable in the following order: sets the encoding from A_3, stores
        /// A_5 in int_0, allocates Length or 2×Length bytes through LookupValue, registers runs A_4
        /// under entry A_1, then copies the characters.
        /// </summary>
        internal void Store(SharedStringTable stringTable, int A_1, ref CharBuffer text, bool A_3, CharBuffer.TextRun[] A_4, int A_5) {
            IsCompact = A_3;
            int_0 = A_5;
            Length = (ushort)text.Length();
            // An empty string allocates nothing and leaves DataOffset as it was; the copy loops
            // below then run zero times.
            if (Length != 0) {
                DataOffset = stringTable.LookupValue(A_3 ? Length : (Length * 2));
            }
            HasDependents = false;
            // HasDependents is cleared first, so a reused slot keeps no stale flag unless A_4 sets
            // it again.
            if (A_4 != null) {
                HasDependents = true;
                stringTable.AddExtraRuns(A_1, A_4);
            }
            // The byte array is fetched only after LookupValue and AddExtraRuns, so the writes go
            // to the array the table returns after allocation.
            byte[] array = stringTable.GetByteTable();
            // With A_3 true only the low byte of each char is kept. Callers must therefore choose
            // compact form only for text whose characters all fit in one byte.
            if (A_3) {
                for (int i = 0; i < Length; i++) {
                    array[DataOffset + i] = (byte)text.CharAt(i);
                }
            } else {
                // Two-byte form writes the low byte, then the high byte, matching the reader in
                // MatchesString.
                for (int j = 0; j < Length; j++) {
                    array[DataOffset + j * 2] = (byte)text.CharAt(j);
                    array[DataOffset + j * 2 + 1] = (byte)(text.CharAt(j) >> 8);
                }
            }
        }

        /// <summary>
        /// Copies slice A_2 from table A_3 into this slot in table A_0, keeping A_2's encoding. The
        /// runs recorded are A_4 under entry A_1; they are not looked up from A_3.
        /// </summary>
        internal void CopyFrom(SharedStringTable A_0, int A_1, ref RefBounds A_2, SharedStringTable A_3, CharBuffer.TextRun[] A_4, int A_5) {
            IsCompact = A_2.IsCompact;
            int_0 = A_5;
            int num = A_2.GetLength();
            Length = (ushort)num;
            // num turns from a character count into a byte count; for example, a non-compact
            // length of 5 allocates and copies 10 bytes.
            if (num != 0) {
                if (!IsCompact) {
                    num *= 2;
                }
                DataOffset = A_0.LookupValue(num);
            }
            HasDependents = false;
            if (A_4 != null) {
                HasDependents = true;
                A_0.AddExtraRuns(A_1, A_4);
            }
            // Copies num bytes; for an empty source num is 0 and no bytes move.
            ArrayUtil.CopyBytesAt(A_3.GetByteTable(), A_2.DataOffset, A_0.GetByteTable(), DataOffset, num);
        }
    }
    internal partial struct ResultSlot {
        /// <summary>
        /// Numeric result for the number kind. GetInteger truncates it to int, and the comparison
        /// and write methods pass it by reference.
        /// </summary>
        internal double Number;

        /// <summary>
        /// Index of this cell's run entry in the array from GetStyleTables. Several cells share one
        /// index when their run spans several rows.
        /// </summary>
        private int NodeIndex;

        /// <summary>
        /// Raw flag byte, exposed as CellFlags by GetFlags2.
        /// </summary>
        private byte FlagBits;

        /// <summary>
        /// Set to 0 by both initializers and to 1 when ApplyUpdate stores a number.
        /// </summary>
        private byte Extra;

        /// <summary>
        /// Recalculates first if needed, then reports an error only for the error kind; every other
        /// kind yields ValueError.None.
        /// </summary>
        internal SpreadsheetGear.ValueError GetError(ref RunStore.RangeCursor cursor) {
            EnsureCalculated(cursor.method_63(), cursor.method_55());
            if (Kind() != FilterKind.Double) {
                return SpreadsheetGear.ValueError.None;
            }
            return ErrorValue();
        }

        /// <summary>
        /// Builds the formula text in the workbook's shared scratchBuffer and copies it out with
        /// ToString, since the next formatting call overwrites that buffer.
        /// </summary>
        internal string GetFormula(ref RunStore.RangeCursor cursor) {
            WorkbookContext workbook = cursor.method_76().workbookSet;
            workbook.scratchBuffer.method_16(0);
            Format(workbook, ref workbook.calcEngine.Context.StateRef, cursor.method_55(), ref workbook.scratchBuffer, workbook.GetReferenceStyle(), false);
            return workbook.scratchBuffer.ToString();
        }

        /// <summary>
        /// Returns false both for non-logical kinds and for a logical false, so callers that must
        /// tell these apart have to check the kind.
        /// </summary>
        internal bool GetLogical(ref RunStore.RangeCursor cursor) {
            EnsureCalculated(cursor.method_63(), cursor.method_55());
            if (Kind() != FilterKind.Thick) {
                return false;
            }
            return LogicalValue();
        }

        /// <summary>
        /// Empty reads as 0.0, while text, logical and error read as NaN, so NaN here can mean a
        /// non-number kind rather than a stored value.
        /// </summary>
        internal double GetNumber(ref RunStore.RangeCursor cursor) {
            EnsureCalculated(cursor.method_63(), cursor.method_55());
            switch (Kind()) {
                case FilterKind.Thin:
                    return NumberValue();
                case FilterKind.NoBorder:
                    return 0.0;
                default:
                    return double.NaN;
            }
        }

        /// <summary>
        /// The text kind returns the indexed entry of the sheet's string slots, the empty-string
        /// kind returns "", and all other kinds return null.
        /// </summary>
        internal string GetTextValue(ref RunStore.RangeCursor cursor) {
            EnsureCalculated(cursor.method_63(), cursor.method_55());
            switch (Kind()) {
                case FilterKind.Medium:
                    return GetStringTableOf(cursor.method_76())[get_IntegerValue()].ToString();
                case FilterKind.Dotted:
                    return "";
            }
            return null;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private int GetStringIndex() {
            // Returns 0 for every kind other than text, which is also a valid slot index, so
            // callers must check the kind separately.
            if (Kind() != FilterKind.Medium) {
                return 0;
            }
            return get_IntegerValue();
        }

        /// <summary>
        /// Resolves the sheet from the context first; GetStringTableOf skips that step when the
        /// sheet is already known.
        /// </summary>
        private CharBuffer[] GetStringTable(WorkbookContext context) {
            return GetSheet(context).stringSlots.Slots();
        }

        private CharBuffer[] GetStringTableOf(Worksheet2 sheet) {
            return sheet.stringSlots.Slots();
        }

        private SlotPool<CharBuffer> GetStringStoreOf(Worksheet2 sheet) {
            return sheet.stringSlots;
        }

        /// <summary>
        /// Recalculates, then maps kinds: empty and number give Number, logical gives Logical, the
        /// two text kinds give Text, and any other kind gives Error.
        /// </summary>
        internal SpreadsheetGear.Advanced.Cells.ValueType GetValueType(WorkbookContext context, int A_1) {
            EnsureCalculated(context, A_1);
            switch (Kind()) {
                case FilterKind.NoBorder:
                case FilterKind.Thin:
                    return SpreadsheetGear.Advanced.Cells.ValueType.Number;
                case FilterKind.Thick:
                    return SpreadsheetGear.Advanced.Cells.ValueType.Logical;
                case FilterKind.Medium:
                case FilterKind.Dotted:
                    return SpreadsheetGear.Advanced.Cells.ValueType.Text;
                default:
                    return SpreadsheetGear.Advanced.Cells.ValueType.Error;
            }
        }

        /// <summary>
        /// Uses the same mapping as GetValueType, onto the public ValueType enum; the two switches
        /// must be kept in step.
        /// </summary>
        internal SpreadsheetGear.ValueType GetPublicValueType(WorkbookContext context, int A_1) {
            EnsureCalculated(context, A_1);
            switch (Kind()) {
                case FilterKind.NoBorder:
                case FilterKind.Thin:
                    return SpreadsheetGear.ValueType.Number;
                case FilterKind.Thick:
                    return SpreadsheetGear.ValueType.Logical;
                case FilterKind.Medium:
                case FilterKind.Dotted:
                    return SpreadsheetGear.ValueType.Text;
                default:
                    return SpreadsheetGear.ValueType.Error;
            }
        }

        /// <summary>
        /// Works like GetFormula, but formats against cursor.method_63() and appends the scratch
        /// buffer to builder through method_67 instead of building a string.
        /// </summary>
        internal void GetFormulaInto(ref RunStore.RangeCursor cursor, StringBuilder builder) {
            WorkbookContext workbook = cursor.method_76().workbookSet;
            workbook.scratchBuffer.method_16(0);
            Format(cursor.method_63(), ref workbook.calcEngine.Context.StateRef, cursor.method_55(), ref workbook.scratchBuffer, workbook.GetReferenceStyle(), false);
            workbook.scratchBuffer.method_67(builder);
        }

        /// <summary>
        /// Clears A_1 first, so every kind other than text, including the empty-string kind, leaves
        /// it empty. Recalculation uses row argument A_2 rather than the cursor's row.
        /// </summary>
        internal void GetTextInto(ref RunStore.RangeCursor cursor, StringBuilder A_1, int A_2) {
            EnsureCalculated(cursor.method_63(), A_2);
            A_1.Length = 0;
            if (Kind() == FilterKind.Medium) {
                GetStringTableOf(cursor.method_76())[get_IntegerValue()].method_67(A_1);
            }
        }

        /// <summary>
        /// Resets the slot to run A_1 with no number. Only the bit chosen by ShowFlagA may start
        /// set, and Extra starts at 0.
        /// </summary>
        internal void Initialize(Worksheet2 sheet, int A_1) {
            NodeIndex = A_1;
            Number = 0.0;
            FlagBits = (byte)(sheet.ShowFlagA() ? 2 : 0);
            Extra = 0;
        }

        /// <summary>
        /// Allocates a new run entry from styleStore that covers only row A_1 of A_0 with node, and
        /// points this slot at it.
        /// </summary>
        internal void InitializeFrom(RunStore A_0, int A_1, FormulaNodes.FormulaNode node) {
            WorkbookContext workbook = A_0.Tables();
            NodeIndex = workbook.styleStore.method_0();
            workbook.GetStyleTables()[NodeIndex].method_0(A_0, A_1, A_1, -1, node);
            Number = 0.0;
            FlagBits = (byte)(A_0.calculator.ShowFlagA() ? 2 : 0);
            Extra = 0;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal SpreadsheetGear.ValueError ErrorValue() {
            return get_Error();
        }

        internal void SetError(WorkbookContext context, SpreadsheetGear.ValueError A_1) {
            SetKind(context, FilterKind.Double);
            set_Error(A_1);
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal bool IsLogicalValue() {
            return get_HasPrimaryFlag();
        }

        /// <summary>
        /// Queues recalculation for the whole run this slot belongs to, not just this cell.
        /// </summary>
        internal void Unlink(WorkbookContext context) {
            context.GetStyleTables()[GetNodeIndex()].QueueRecalc(GetNodeIndex());
        }

        /// <summary>
        /// The dirty flag is set only while the node reads this slot. If ReadCoordinate throws, the
        /// flag stays set.
        /// </summary>
        internal void Visit(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode node) {
            SetDirtyFlag();
            node.ReadCoordinate(ref state, ref this);
            ClearDirtyFlag();
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal ResultSlot.CellFlags GetFlags2() {
            return (ResultSlot.CellFlags)FlagBits;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal int GetNodeIndex() {
            return NodeIndex;
        }

        /// <summary>
        /// Repoints the slot at run A_1. A stored-kind slot also calls method_62 on its new run, as
        /// Detach and Fill do for the slots they move.
        /// </summary>
        internal void SetNodeIndex(RunStore.RunBounds[] A_0, int A_1) {
            NodeIndex = A_1;
            if (IsStored()) {
                A_0[A_1].method_62();
            }
        }

        /// <summary>
        /// Relies on the declared order of FilterKind: kinds after Thin count as stored, and Thin
        /// or earlier counts as inline, so reordering that enum changes both tests.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        internal bool IsStored() {
            return Kind() > FilterKind.Thin;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal bool IsInline() {
            return Kind() <= FilterKind.Thin;
        }

        internal int GetBlockLength(WorkbookContext context) {
            return context.GetStyleTables()[NodeIndex].method_43();
        }

        /// <summary>
        /// Looks the node up through the evaluation state's formula and method_69 rather than a
        /// WorkbookContext, then lets the node read this slot.
        /// </summary>
        internal void Accept(ref CalcEngine.EvalState state) {
            state.get_Formula().method_69()[NodeIndex].method_37().ReadCoordinate(ref state, ref this);
        }

        internal FormulaNodes.FormulaNode GetNode(WorkbookContext context) {
            return context.GetStyleTables()[GetNodeIndex()].method_37();
        }

        /// <summary>
        /// Gives row A_1 its own formula node. When method_42 holds for the current run, the node
        /// is swapped in place and the run is queued for recalc. Otherwise a one-row run is
        /// allocated from the old run's rowBlocks, the old run drops row A_1 through method_12, and
        /// the new run is linked beside it.
        /// </summary>
        internal void Detach(WorkbookContext context, int A_1, FormulaNodes.FormulaNode node) {
            int num = GetNodeIndex();
            RunStore.RunBounds[] array = context.GetStyleTables();
            if (array[num].method_42()) {
                array[num].method_38(node);
                array[num].QueueRecalc(num);
                return;
            }
            // The run array is read again after each allocation and after method_12, so later
            // writes use the array GetStyleTables returns at that point.
            int num2 = context.styleStore.method_0();
            array = context.GetStyleTables();
            array[num2].method_0(array[num].rowBlocks, A_1, A_1, -1, node);
            if (IsStored()) {
                array[num2].method_62();
            }
            NodeIndex = num2;
            // AddRef runs only on the split path; the in-place path hands node to method_38
            // without it.
            node.AddRef();
            array[num].method_12(num, A_1);
            array = context.GetStyleTables();
            Rebalance(array, num2, num, true, true);
        }

        /// <summary>
        /// Sets node on A_4 rows starting at A_3, limited to the rows left in the current run.
        /// Returns how many rows were covered, so the caller can advance through A_1.
        /// </summary>
        internal int Fill(WorkbookContext context, ResultSlot[] A_1, int A_2, int A_3, int A_4, FormulaNodes.FormulaNode node) {
            int num = GetNodeIndex();
            RunStore.RunBounds[] array = context.GetStyleTables();
            // A run that starts at A_3 and has exactly A_4 rows, per method_49, gets its node
            // replaced in place.
            if (array[num].firstRow == A_3 && array[num].method_49() == A_4) {
                array[num].method_38(node);
                array[num].QueueRecalc(num);
            } else {
                // Clamps to the run's end. For a run 10..19 with A_3 = 15 and A_4 = 8, num2 is 5,
                // so only rows 15..19 move and 5 is returned.
                int num2 = array[num].lastRow - A_3 + 1;
                if (A_4 > num2) {
                    A_4 = num2;
                }
                int num3 = context.styleStore.method_0();
                array = context.GetStyleTables();
                array[num3].method_0(array[num].rowBlocks, A_3, A_3 + A_4 - 1, -1, node);
                node.AddRef();
                array[num].method_13(num, A_3, A_3 + A_4 - 1);
                array = context.GetStyleTables();
                // Each slot in A_1 from A_2 for A_4 entries is pointed at the new run, and
                // method_62 is called on that run once per stored-kind slot.
                for (int i = 0; i < A_4; i++) {
                    A_1[A_2 + i].NodeIndex = num3;
                    if (A_1[A_2 + i].IsStored()) {
                        array[num3].method_62();
                    }
                }
                Rebalance(array, num3, num, true, true);
            }
            return A_4;
        }

        /// <summary>
        /// Gives rows A_1..A_1+A_2-1 the node; when the current run already spans exactly that
        /// range, nothing changes. Returns A_2 without clamping.
        /// </summary>
        internal int ReplaceRange(WorkbookContext context, int A_1, int A_2, FormulaNodes.FormulaNode node) {
            int num = GetNodeIndex();
            RunStore.RunBounds[] array = context.GetStyleTables();
            if (array[num].firstRow != A_1 || array[num].method_49() != A_2) {
                // method_14 runs on the old run before the new entry is made, and method_61 on the
                // old run decides whether the new run gets method_62. Only this slot's NodeIndex
                // is updated here.
                array[num].method_14(num, A_1, A_1 + A_2 - 1);
                int num2 = context.styleStore.method_0();
                array = context.GetStyleTables();
                array[num2].method_0(array[num].rowBlocks, A_1, A_1 + A_2 - 1, -1, node);
                if (array[num].method_61()) {
                    array[num2].method_62();
                }
                NodeIndex = num2;
                node.AddRef();
                array[num].method_13(num, A_1, A_1 + A_2 - 1);
                array = context.GetStyleTables();
                Rebalance(array, num2, num, true, true);
            }
            return A_2;
        }

        /// <summary>
        /// Links new run A_1 into old run A_2's BlockNode: before it when the new run ends above
        /// the old run's first row, otherwise after it. For example, new 2..3 against old 4..9 goes
        /// before, and new 8..9 against old 4..7 goes after. With no BlockNode, nothing is linked.
        /// </summary>
        private void Rebalance(RunStore.RunBounds[] A_0, int A_1, int A_2, bool A_3, bool A_4) {
            BlockNode node = A_0[A_2].method_35();
            if (node != null) {
                if (A_0[A_1].lastRow < A_0[A_2].firstRow) {
                    node.InsertNodeBefore(A_1, A_2, A_3, A_4);
                } else {
                    node.InsertNodeAfter(A_1, A_2, A_3, A_4);
                }
            }
        }

        /// <summary>
        /// Only range nodes give Array, with A_1 set to the negation of method_64. Every other
        /// node gives Cell with A_1 false.
        /// </summary>
        internal static CalcMode2 ClassifyKind(FormulaNodes.FormulaNode node, out bool A_1) {
            if (node.IsRange()) {
                A_1 = !((FormulaNodes.ArrayProvider)node).method_64();
                return CalcMode2.Array;
            }
            A_1 = false;
            return CalcMode2.Cell;
        }

        /// <summary>
        /// Classifies the node of this slot's run with ClassifyKind.
        /// </summary>
        internal CalcMode2 GetKindOf(WorkbookContext context, out bool A_1) {
            return ClassifyKind(GetNode(context), out A_1);
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal FilterKind method_33() {
            return Kind();
        }

        /// <summary>
        /// True when the node of this slot's run is a reference node; this is unrelated to
        /// RefBounds.HasDependents.
        /// </summary>
        internal bool HasDependents(WorkbookContext context) {
            return GetNode(context).IsReference();
        }

        /// <summary>
        /// Makes row A_1 start a run unless method_39 already reports it; the index returned by
        /// TrimStart is dropped.
        /// </summary>
        internal void EnsureStart(WorkbookContext context, int A_1) {
            if (!context.GetStyleTables()[GetNodeIndex()].method_39(A_1)) {
                TrimStart(context, A_1);
            }
        }

        /// <summary>
        /// Unless method_42 holds, splits a one-row run for row A_1 off the current run, with false
        /// linking flags. Returns NodeIndex, which this method does not change.
        /// </summary>
        internal int SplitAt(WorkbookContext context, int A_1) {
            int num = GetNodeIndex();
            if (!context.GetStyleTables()[num].method_42()) {
                int num2 = context.styleStore.method_0();
                RunStore.RunBounds[] array = context.GetStyleTables();
                array[num2].method_1(ref array[num], num2, A_1, A_1);
                array[num].method_12(num, A_1);
                array = context.GetStyleTables();
                Rebalance(array, num2, num, false, false);
            }
            return GetNodeIndex();
        }

        /// <summary>
        /// Ensures some run starts at row A_1 and returns that run's index, putting the new entry
        /// on one side of the split.
        /// </summary>
        internal int TrimStart(WorkbookContext context, int A_1) {
            int num = GetNodeIndex();
            RunStore.RunBounds[] array = context.GetStyleTables();
            if (array[num].firstRow != A_1) {
                int num2 = context.styleStore.method_0();
                array = context.GetStyleTables();
                // Compares the rows before A_1 with the rows after it. For run 0..9, A_1 = 7 gives
                // 7 >= 2, so the new entry takes 7..9 and its index is returned. A_1 = 2 gives 2 <
                // 7, so the new entry takes 0..1, the old run becomes 2..9, and the old index is
                // returned.
                if (A_1 - array[num].firstRow >= array[num].lastRow - A_1) {
                    array[num2].method_1(ref array[num], num2, A_1, array[num].lastRow);
                    array[num].method_64(A_1 - 1);
                    // The new entry is linked into a BlockNode only when the old run has one.
                    if (array[num].method_35() != null) {
                        array[num].method_35().InsertNodeAfter(num2, num, false, false);
                    }
                    return num2;
                }
                array[num2].method_1(ref array[num], num2, array[num].firstRow, A_1 - 1);
                array[num].firstRow = A_1;
                if (array[num].method_35() != null) {
                    array[num].method_35().InsertNodeBefore(num2, num, false, false);
                }
                return num;
            }
            // When the run already starts at A_1, nothing is split. Neither split path updates
            // this slot's NodeIndex.
            return GetNodeIndex();
        }

        /// <summary>
        /// Ensures some run ends at row A_1 and returns that run's index, mirroring TrimStart.
        /// </summary>
        internal int TrimEnd(WorkbookContext context, int A_1) {
            int num = GetNodeIndex();
            RunStore.RunBounds[] array = context.GetStyleTables();
            if (array[num].lastRow != A_1) {
                int num2;
                // For run 0..9, A_1 = 6 gives 7 >= 2, so the new entry takes 7..9 and the old
                // index, now 0..6, is returned. A_1 = 1 gives 2 < 7, so the new entry takes 0..1,
                // the old run becomes 2..9, and the new index is returned.
                if (A_1 + 1 - array[num].firstRow >= array[num].lastRow - (A_1 + 1)) {
                    num2 = context.styleStore.method_0();
                    array = context.GetStyleTables();
                    array[num2].method_1(ref array[num], num2, A_1 + 1, array[num].lastRow);
                    array[num].method_64(A_1);
                    if (array[num].method_35() != null) {
                        array[num].method_35().InsertNodeAfter(num2, num, false, false);
                    }
                    return num;
                }
                int num3 = context.styleStore.method_0();
                array = context.GetStyleTables();
                array[num3].method_1(ref array[num], num3, array[num].firstRow, A_1);
                array[num].firstRow = A_1 + 1;
                if (array[num].method_35() != null) {
                    array[num].method_35().InsertNodeBefore(num3, num, false, false);
                }
                return num3;
            }
            return GetNodeIndex();
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal bool IsEmpty() {
            return Kind() == FilterKind.NoBorder;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal bool method_40() {
            return Kind() == FilterKind.Thin;
        }

        /// <summary>
        /// Reports method_42 of the run, the same test Detach and SplitAt use to decide against
        /// splitting.
        /// </summary>
        internal bool IsShared(WorkbookContext context) {
            return context.GetStyleTables()[GetNodeIndex()].method_42();
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal bool IsCalculated() {
            return (GetFlags() & CellFlags.Tertiary) != 0;
        }

        /// <summary>
        /// A collapsed or queued block always counts as volatile; otherwise the node decides
        /// through IsUnevaluated.
        /// </summary>
        internal bool IsVolatile(WorkbookContext context) {
            BlockNode node = GetBlock(context);
            if (!node.IsCollapsed() && !node.IsQueued()) {
                return GetNode(context).IsUnevaluated();
            }
            return true;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal bool LogicalValue() {
            return get_HasValue();
        }

        internal void SetLogical(WorkbookContext context, bool A_1) {
            SetKind(context, FilterKind.Thick);
            set_HasValue(A_1);
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal int GetInteger() {
            return (int)Number;
        }

        /// <summary>
        /// Reports method_6 of this slot's run for row A_1; ApplyUpdate writes a result only when
        /// this holds.
        /// </summary>
        internal bool method_47(WorkbookContext context, int A_1) {
            return context.GetStyleTables()[GetNodeIndex()].method_6(A_1);
        }

        /// <summary>
        /// Also true for a row that fails method_6 but is marked dirty.
        /// </summary>
        internal bool IsPresentOrFlagged(WorkbookContext context, int A_1) {
            if (!context.GetStyleTables()[GetNodeIndex()].method_6(A_1)) {
                return IsMarkedDirty();
            }
            return true;
        }

        /// <summary>
        /// Nothing is written unless the row is present. A numeric result, 0.0 included, sets the
        /// number kind and writes Number.
        /// </summary>
        internal void ApplyUpdate(WorkbookContext context, FormulaNodes.ResultSink sink, int A_2) {
            if (method_47(context, A_2)) {
                switch (sink.GetKind()) {
                    // Only the number case sets Extra to 1.
                    case FormulaNodes.ArgumentKind.Number2: {
                        double num = sink.NumericValue;
                        SetKind(context, FilterKind.Thin);
                        Extra = 1;
                        Number = num;
                        break;
                    }
                    case FormulaNodes.ArgumentKind.Name2:
                        SetTextValue(GetSheet(context), ref sink.struct98_0);
                        break;
                    case FormulaNodes.ArgumentKind.Boolean:
                        SetLogical(context, sink.method_12());
                        break;
                    case FormulaNodes.ArgumentKind.ErrorValue:
                        SetError(context, sink.method_0());
                        break;
                }
                // After any write, the slot's block is refreshed unless it is the root.
                BlockNode node = GetBlock(context);
                if (!node.IsRoot()) {
                    node.Refresh(true);
                }
            }
            // method_39 on the sink runs whether or not a value was written.
            sink.method_39();
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal double NumberValue() {
            return Number;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal bool IsDirty() {
            return (GetFlags() & CellFlags.Secondary) != 0;
        }

        /// <summary>
        /// Changes only the Secondary bit; all other flags are kept.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetDirty(bool A_0) {
            if (A_0) {
                SetFlags(GetFlags() | CellFlags.Secondary);
            } else {
                SetFlags(GetFlags() & ~CellFlags.Secondary);
            }
        }

        internal BlockNode GetBlock(WorkbookContext context) {
            return context.GetStyleTables()[NodeIndex].method_35();
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal FilterKind GetKindNow() {
            return Kind();
        }

        /// <summary>
        /// Replaces the contents of text with '=' and the formula. A_5 asks for array braces, but
        /// they are added only for range nodes; for other nodes A_5 is cleared, so no closing brace
        /// is appended either.
        /// </summary>
        internal void Format(WorkbookContext context, ref CalcEngine.EvalState state, int A_2, ref CharBuffer text, SpreadsheetGear.ReferenceStyle A_4, bool A_5) {
            text.SetLength(0);
            if (A_5) {
                if (GetNode(context).IsRange()) {
                    text.SetChar('{');
                } else {
                    A_5 = false;
                }
            }
            text.Append('=');
            // The calc engine renders the node for a cursor built from the owner cell and A_2, in
            // reference style A_4.
            context.calcEngine.EvaluateReferenceStyle(ref state, new RunStore.RangeCursor(GetOwnerCell(context), A_2), GetNode(context), A_4, ref text);
            if (A_5) {
                text.Append('}');
            }
        }

        /// <summary>
        /// Maps the value to an order key by kind, and errors also record the error in state. Empty
        /// and the empty-string kind both map to 0.
        /// </summary>
        internal int GetSortRank(ref CalcEngine.EvalState state) {
            EnsureReady(ref state);
            switch (Kind()) {
                case FilterKind.NoBorder:
                    return 0;
                case FilterKind.Thin:
                    return FormulaNodes.ResultWriter.DoubleToOrder(ref Number);
                case FilterKind.Medium:
                    return FormulaNodes.ResultWriter.StringToOrder(ref GetStringTable(state.Book)[get_IntegerValue()]);
                case FilterKind.Thick:
                    return FormulaNodes.ResultWriter.BoolToOrder(LogicalValue());
                case FilterKind.Double:
                    state.set_Error(ErrorValue());
                    return FormulaNodes.ResultWriter.ErrorToOrder(ErrorValue());
                case FilterKind.Dotted:
                    return 0;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Ranks by kind: number and empty give -2, text gives -1, error gives 1 and records the
        /// error, logical gives (int)Number less one when A_1 holds, and any other kind gives 0.
        /// </summary>
        internal int GetSearchRank(ref CalcEngine.EvalState state, bool A_1) {
            EnsureReady(ref state);
            switch (Kind()) {
                case FilterKind.NoBorder:
                case FilterKind.Thin:
                    return -2;
                case FilterKind.Thick:
                    return GetInteger() - (A_1 ? 1 : 0);
                case FilterKind.Double:
                    state.set_Error(ErrorValue());
                    return 1;
                case FilterKind.Medium:
                case FilterKind.Dotted:
                    return -1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Compares the value with A_1 after EnsureReady. Empty acts as 0: A_1 = 5 gives -1, A_1 =
        /// -3 gives 1, and A_1 = 0 gives 0. Numbers use CompareRounded; logical, text and error
        /// return the fixed codes 2, 1 and 3, and error also sets state.
        /// </summary>
        internal int CompareToDouble(ref CalcEngine.EvalState state, ref double A_1) {
            EnsureReady(ref state);
            switch (Kind()) {
                case FilterKind.NoBorder:
                    if (0.0 < A_1) {
                        return -1;
                    }
                    return (0.0 > A_1) ? 1 : 0;
                case FilterKind.Thin:
                    return MathHelper.CompareRounded(ref Number, ref A_1);
                case FilterKind.Thick:
                    return 2;
                case FilterKind.Double:
                    state.set_Error(ErrorValue());
                    return 3;
                case FilterKind.Medium:
                case FilterKind.Dotted:
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Returns the same codes as CompareToDouble, but numbers use MathHelper.Compare and no
        /// EnsureReady runs, so the value must already be ready.
        /// </summary>
        internal int CompareDoubleOrdered(ref CalcEngine.EvalState state, ref double A_1) {
            switch (Kind()) {
                case FilterKind.NoBorder:
                    if (0.0 < A_1) {
                        return -1;
                    }
                    return (0.0 > A_1) ? 1 : 0;
                case FilterKind.Thin:
                    return MathHelper.Compare(ref Number, ref A_1);
                case FilterKind.Thick:
                    return 2;
                case FilterKind.Double:
                    state.set_Error(ErrorValue());
                    return 3;
                case FilterKind.Medium:
                case FilterKind.Dotted:
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Number and empty give -1, logical 1, error 2. The empty-string kind compares the shared
        /// empty buffer with text.
        /// </summary>
        internal int CompareToRef(ref CalcEngine.EvalState state, ref CharBuffer text) {
            EnsureReady(ref state);
            switch (Kind()) {
                case FilterKind.NoBorder:
                case FilterKind.Thin:
                    return -1;
                case FilterKind.Medium:
                    return state.GetWorkbookCalculator().Compare(ref GetStringTable(state.Book)[get_IntegerValue()], ref text);
                case FilterKind.Thick:
                    return 1;
                case FilterKind.Double:
                    state.set_Error(ErrorValue());
                    return 2;
                case FilterKind.Dotted:
                    return CharBuffer.Empty.CompareTo(ref text);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Dispatches the value to the node's read for its kind and negates the count returned. An
        /// error sets state and yields -1.
        /// </summary>
        internal int ApplyVisitorNegated(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode node) {
            EnsureReady(ref state);
            switch (Kind()) {
                case FilterKind.NoBorder:
                    return -node.ReadLength(ref state);
                case FilterKind.Thin:
                    return -node.ReadNumberCount(ref state, ref Number);
                case FilterKind.Medium:
                    return -node.ReadValueInto(ref state, ref GetStringTable(state.Book)[get_IntegerValue()]);
                case FilterKind.Thick:
                    return -node.ReadCountFlagged(ref state, LogicalValue());
                case FilterKind.Double:
                    state.set_Error(ErrorValue());
                    return -1;
                case FilterKind.Dotted:
                    return -node.ReadValue(ref state, CharBuffer.Empty);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Asks writer A_1 to compare the value by kind and negates the result. Numbers use
        /// CompareDouble here; ApplyComparerNegated is identical except that it uses
        /// CompareDoubleRounded.
        /// </summary>
        internal int ApplyCalculatorNegated(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter A_1) {
            EnsureReady(ref state);
            switch (Kind()) {
                case FilterKind.NoBorder:
                    return -A_1.CompareNumber(ref state);
                case FilterKind.Thin:
                    return -A_1.CompareDouble(ref state, ref Number);
                case FilterKind.Medium:
                    return -A_1.CompareStringTo(ref state, ref GetStringTable(state.Book)[get_IntegerValue()]);
                case FilterKind.Thick:
                    return -A_1.CompareBool(ref state, LogicalValue());
                case FilterKind.Double:
                    state.set_Error(ErrorValue());
                    return -A_1.CompareError(ref state, ErrorValue());
                case FilterKind.Dotted:
                    return -A_1.CompareText(ref state, CharBuffer.Empty);
                default:
                    return 0;
            }
        }

        internal int ApplyComparerNegated(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter A_1) {
            EnsureReady(ref state);
            switch (Kind()) {
                case FilterKind.NoBorder:
                    return -A_1.CompareNumber(ref state);
                case FilterKind.Thin:
                    return -A_1.CompareDoubleRounded(ref state, ref Number);
                case FilterKind.Medium:
                    return -A_1.CompareStringTo(ref state, ref GetStringTable(state.Book)[get_IntegerValue()]);
                case FilterKind.Thick:
                    return -A_1.CompareBool(ref state, LogicalValue());
                case FilterKind.Double:
                    state.set_Error(ErrorValue());
                    return -A_1.CompareError(ref state, ErrorValue());
                case FilterKind.Dotted:
                    return -A_1.CompareText(ref state, CharBuffer.Empty);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Same as ApplyCalculatorNegated but without EnsureReady; ApplyTallyNegated is the
        /// matching version with rounding.
        /// </summary>
        internal int ApplyCounterNegated(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter A_1) {
            switch (Kind()) {
                case FilterKind.NoBorder:
                    return -A_1.CompareNumber(ref state);
                case FilterKind.Thin:
                    return -A_1.CompareDouble(ref state, ref Number);
                case FilterKind.Medium:
                    return -A_1.CompareStringTo(ref state, ref GetStringTable(state.Book)[get_IntegerValue()]);
                case FilterKind.Thick:
                    return -A_1.CompareBool(ref state, LogicalValue());
                case FilterKind.Double:
                    state.set_Error(ErrorValue());
                    return -A_1.CompareError(ref state, ErrorValue());
                case FilterKind.Dotted:
                    return -A_1.CompareText(ref state, CharBuffer.Empty);
                default:
                    return 0;
            }
        }

        internal int ApplyTallyNegated(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter A_1) {
            switch (Kind()) {
                case FilterKind.NoBorder:
                    return -A_1.CompareNumber(ref state);
                case FilterKind.Thin:
                    return -A_1.CompareDoubleRounded(ref state, ref Number);
                case FilterKind.Medium:
                    return -A_1.CompareStringTo(ref state, ref GetStringTable(state.Book)[get_IntegerValue()]);
                case FilterKind.Thick:
                    return -A_1.CompareBool(ref state, LogicalValue());
                case FilterKind.Double:
                    state.set_Error(ErrorValue());
                    return -A_1.CompareError(ref state, ErrorValue());
                case FilterKind.Dotted:
                    return -A_1.CompareText(ref state, CharBuffer.Empty);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// For numbers: positive gives 1, negative gives -1, and zero gives 0; NaN also gives 0
        /// because it fails both tests. Empty gives 0, logical 2, error 3 with the error recorded,
        /// and text 1.
        /// </summary>
        internal int GetSign(ref CalcEngine.EvalState state) {
            EnsureReady(ref state);
            switch (Kind()) {
                case FilterKind.NoBorder:
                    return 0;
                case FilterKind.Thin:
                    if (!(Number > 0.0)) {
                        return (Number < 0.0) ? (-1) : 0;
                    }
                    return 1;
                case FilterKind.Thick:
                    return 2;
                case FilterKind.Double:
                    state.set_Error(ErrorValue());
                    return 3;
                case FilterKind.Medium:
                case FilterKind.Dotted:
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Returns 1 only for the empty-string kind; IsEmptyStringValue makes the same test without
        /// EnsureReady.
        /// </summary>
        internal int IsEmptyStringFlag(ref CalcEngine.EvalState state) {
            EnsureReady(ref state);
            if (Kind() != FilterKind.Dotted) {
                return 0;
            }
            return 1;
        }

        internal int IsEmptyStringValue() {
            if (Kind() != FilterKind.Dotted) {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// When Iteration.method_0() holds, a logical becomes 1.0 for true and empty for false,
        /// and text or error become empty. Errors are recorded in the state in either mode.
        /// </summary>
        internal void WriteTo(ref CalcEngine.EvalState state) {
            EnsureReady(ref state);
            switch (Kind()) {
                case FilterKind.NoBorder:
                    state.WriteEmpty();
                    break;
                case FilterKind.Thin:
                    state.WriteNumber(Number);
                    break;
                case FilterKind.Thick:
                    if (state.Iteration.CountsAllValues()) {
                        if (LogicalValue()) {
                            state.WriteNumber(1.0);
                        } else {
                            state.WriteEmpty();
                        }
                    } else {
                        state.WriteBool(LogicalValue());
                    }
                    break;
                case FilterKind.Double:
                    state.set_Error(ErrorValue());
                    if (state.Iteration.CountsAllValues()) {
                        state.WriteEmpty();
                    }
                    break;
                // Outside CountsAllValues mode, text writes nothing at all.
                case FilterKind.Medium:
                case FilterKind.Dotted:
                    if (state.Iteration.CountsAllValues()) {
                        state.WriteEmpty();
                    }
                    break;
            }
        }

        /// <summary>
        /// Feeds the value to function A_2: empty as 0.0, numbers and logicals directly. The error
        /// recorded comes from A_1.method_0(), not from this slot's error. Text kinds are first
        /// written through WriteValueDirect and then converted by A_2.EvaluateNumber before
        /// PutNumber.
        /// </summary>
        internal void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter A_1, FormulaNodes.ArgumentCheckedFunctionBase A_2) {
            switch (Kind()) {
                case FilterKind.NoBorder:
                    A_2.PutNumber(ref state, 0.0);
                    break;
                case FilterKind.Thin:
                    A_2.PutNumber(ref state, Number);
                    break;
                case FilterKind.Thick:
                    A_2.PutBoolean(ref state, LogicalValue());
                    break;
                case FilterKind.Double:
                    state.set_Error(A_1.method_0());
                    if (state.Iteration.CountsAllValues()) {
                        state.WriteEmpty();
                    }
                    break;
                case FilterKind.Medium:
                case FilterKind.Dotted:
                    WriteValueDirect(ref state, A_1);
                    A_2.PutNumber(ref state, A_2.EvaluateNumber(ref state, A_1));
                    break;
            }
        }

        /// <summary>
        /// Behaves exactly like WriteTo without EnsureReady, for callers that have already made the
        /// value ready.
        /// </summary>
        internal void WriteDirect(ref CalcEngine.EvalState state) {
            switch (Kind()) {
                case FilterKind.NoBorder:
                    state.WriteEmpty();
                    break;
                case FilterKind.Thin:
                    state.WriteNumber(Number);
                    break;
                case FilterKind.Thick:
                    if (state.Iteration.CountsAllValues()) {
                        if (LogicalValue()) {
                            state.WriteNumber(1.0);
                        } else {
                            state.WriteEmpty();
                        }
                    } else {
                        state.WriteBool(LogicalValue());
                    }
                    break;
                case FilterKind.Double:
                    state.set_Error(ErrorValue());
                    if (state.Iteration.CountsAllValues()) {
                        state.WriteEmpty();
                    }
                    break;
                case FilterKind.Medium:
                case FilterKind.Dotted:
                    if (state.Iteration.CountsAllValues()) {
                        state.WriteEmpty();
                    }
                    break;
            }
        }

        /// <summary>
        /// Adds the number, or zero for empty, to the iteration; any other kind adds nothing.
        /// </summary>
        internal void WriteNumberOrZero(ref CalcEngine.EvalState state) {
            if (Kind() == FilterKind.Thin) {
                state.Iteration.AddNumber(Number);
            } else if (Kind() == FilterKind.NoBorder) {
                state.Iteration.AddZero();
            }
        }
    }
}
