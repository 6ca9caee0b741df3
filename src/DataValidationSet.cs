/*
 * Holds a worksheet's data-validation items in an array that grows as needed, with an explicit
 * count, alongside block header values (flags, anchor, objectId) that are read from a header
 * record or copied from another set. Edit operations forward to each item and then remove any item
 * that is no longer valid. They step the index back so the item shifted into that slot is still
 * visited. GetOrAddItem merges equivalent items, so placing the same validation on many cells
 * keeps one item. TryMatchShape links the set to the first drawing shape whose object id equals
 * objectId.
 */
using System;

internal partial class Worksheet2 {
internal partial class DataValidationSet {
    /// <summary>
    /// Caps how many item slots ReadHeader preallocates from a count read from the file.
    /// </summary>
    private const int ChunkSize = 512;
    /// <summary>
    /// The most ranges one DV record carries; 256 ranges of 8 bytes keep a record well within
    /// the BIFF8 record size with its texts and formulas.
    /// </summary>
    private const int RecordBlockSize = 256;
    private const int NoObject = -1;
    private ValidationBlockType flags;
    private int anchorRow;
    private int anchorCol;
    private int objectId;
    /// <summary>
    /// Set once, by the first shape that TryMatchShape accepts.
    /// </summary>
    private DrawingTypes.ShapeImpl matchedShape;
    private int count;
    private DataValidation[] items;
    private Worksheet2 sheet;
    /// <summary>
    /// items stays null until the first Add or a header read. objectId starts at -1 until a header
    /// or CopyFrom sets it.
    /// </summary>
    internal DataValidationSet(Worksheet2 owner) {
        sheet = owner;
        flags = ValidationBlockType.Bit4;
        objectId = -1;
    }
    internal void ResetAll() {
        for (int index = 0; index < count; index++) {
            items[index].Reset();
        }
    }
    internal void Add(DataValidation item) {
        if (items == null || count == items.Length) {
            // Grows by about 70% with a minimum of 3 slots. Capacities run 3, 5, 8, 13 (for
            // example 8 * 17 / 10 = 13).
            DataValidation[] grown = new DataValidation[Math.Max(3, count * 17 / 10)];
            if (items != null) {
                ArrayUtil.CopyElements(items, grown, count);
            }
            items = grown;
        }
        items[count++] = item;
    }
    internal bool TryMatchShape(DrawingTypes.ShapeImpl shape) {
        // Only the first shape with a matching id is taken; later matches return false.
        if (objectId == shape.ObjID && matchedShape == null) {
            matchedShape = shape;
            return true;
        } else {
            return false;
        }
    }
    internal void MoveItems(int A_0, int A_1, int A_2, int A_3) {
        for (int index = 0; index < count; index++) {
            DataValidation item = items[index];
            item.Move(A_0, A_1, A_2, A_3);
            // RemoveAt shifts the later items down, so index is decremented to revisit the slot
            // that now holds the next item.
            if (!item.IsValid()) {
                RemoveAt(index);
                index--;
            }
        }
    }
    internal void ApplyRange(RangeSet ranges) {
        for (int index = 0; index < count; index++) {
            DataValidation item = items[index];
            item.ApplyRange(ranges);
            if (!item.IsValid()) {
                RemoveAt(index);
                index--;
            }
        }
    }
    internal void Clear2(Worksheet2 owner) {
        // Releases items from the end until count is 0. The array itself is kept for reuse.
        while (count != 0) {
            items[--count].Release();
        }
    }
    /// <summary>
    /// Copies the header values and rebuilds every item for this sheet. The copy arguments use the
    /// whole sheet as both source and destination range, and count grows as each copy is placed.
    /// </summary>
    internal void CopyFrom(DataValidationSet source) {
        flags = source.flags;
        anchorRow = source.anchorRow;
        anchorCol = source.anchorCol;
        objectId = source.objectId;
        items = new DataValidation[source.count];
        if (source.count != 0) {
            CellRange whole = new CellRange(0, 0, SpreadsheetLimits.MaxRowIndex, SpreadsheetLimits.MaxColumnIndex);
            FormulaNodes.ChartEventArgs args = new FormulaNodes.ChartEventArgs(source.sheet, sheet, false, whole, whole, true, false);
            for (int index = 0; index < source.count; index++) {
                items[index] = new DataValidation(sheet);
                items[index].CopyFrom(args, source.items[index], true);
                count++;
            }
        }
    }
    /// <summary>
    /// A_1 is the source set, A_2..A_5 the source rectangle and A_6..A_9 the destination rectangle,
    /// as the CellRange construction shows. Only items meeting the source rectangle are copied.
    /// When copying within this set the item itself is extended; from another set a converted copy
    /// is added first. A_0 is built only when the caller passed none.
    /// </summary>
    internal void CopyRange(FormulaNodes.ChartEventArgs A_0, DataValidationSet A_1, int A_2, int A_3, int A_4, int A_5, int A_6, int A_7, int A_8, int A_9) {
        int sourceCount = A_1.count;
        if (sourceCount != 0) {
            if (A_0 == null) {
                A_0 = new FormulaNodes.ChartEventArgs(A_1.sheet, sheet, false, new CellRange(A_2, A_3, A_4, A_5), new CellRange(A_6, A_7, A_8, A_9), false, false);
            }
            for (int index = 0; index < sourceCount; index++) {
                DataValidation source = A_1.items[index];
                if (source.Intersects(A_2, A_3, A_4, A_5)) {
                    DataValidation target = source;
                    if (A_1 != this) {
                        target = new DataValidation(sheet);
                        target.CopyFrom(A_0, source, false);
                        Add(target);
                    }
                    target.CopyRange(source, A_2, A_3, A_4, A_5, A_6, A_7, A_8, A_9);
                }
            }
        }
    }
    /// <summary>
    /// Releases the item, then closes the gap. With count 4, removing index 1 moves items 2..3 to
    /// 1..2, clears slot 3 and leaves count at 3.
    /// </summary>
    internal void RemoveAt(int index) {
        items[index].Release();
        if ((index + 1) < count) {
            ArrayUtil.CopyElementsAt(items, index + 1, items, index, count - (index + 1));
        }
        items[--count] = null;
    }
    internal void OffsetItems(int A_0, int A_1, int A_2, int A_3, int A_4, int A_5) {
        for (int index = 0; index < count; index++) {
            DataValidation item = items[index];
            item.Offset(A_0, A_1, A_2, A_3, A_4, A_5);
            if (!item.IsValid()) {
                RemoveAt(index);
                index--;
            }
        }
    }
    internal void RecalculateItems(FormulaNodes.NodeVisitor visitor) {
        // One affected set is shared across all items through the ref, starting as null.
        RangeSet affected = null;
        for (int index = 0; index < count; index++) {
            DataValidation item = items[index];
            item.Recalculate(visitor, ref affected);
            if (!item.IsValid()) {
                RemoveAt(index);
                index--;
            }
        }
    }
    /// <summary>
    /// Returns the first item meeting area, with editable taken from that item alone. When nothing
    /// intersects it returns null with editable true.
    /// </summary>
    internal DataValidation FindItem(CellArea area, out bool editable) {
        editable = true;
        for (int index = 0; index < count; index++) {
            DataValidation item = items[index];
            if (item.Intersects(area)) {
                editable = item.AllowsEdit(area);
                return item;
            }
        }
        return null;
    }
    internal void AdjustItems(int A_0, int A_1, int A_2, int A_3, int A_4, int A_5) {
        for (int index = 0; index < count; index++) {
            DataValidation item = items[index];
            item.Adjust(A_0, A_1, A_2, A_3, A_4, A_5);
            if (!item.IsValid()) {
                RemoveAt(index);
                index--;
            }
        }
    }
    internal bool HasItemIn(int A_0, int A_1, int A_2, int A_3) {
        for (int index = 0; index < count; index++) {
            if (items[index].Intersects(A_0, A_1, A_2, A_3)) {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Checks every intersecting item rather than stopping at the first. The result is true when
    /// nothing intersects.
    /// </summary>
    internal bool AllItemsEditable(CellArea area) {
        bool editable = true;
        for (int index = 0; index < count; index++) {
            DataValidation item = items[index];
            if ((item.Intersects(area) && !item.AllowsEdit(area))) {
                editable = false;
            }
        }
        return editable;
    }
    internal void ApplyItemPosition(DataValidation item, CellArea area) {
        GetOrAddItem(item).AddArea(area);
    }
    internal void SetItemSpan(DataValidation item, int row, int column, int count) {
        // Adds a single column span of count rows starting at row row.
        GetOrAddItem(item).AddArea(row, column, row + count - 1, column);
    }
    /// <summary>
    /// An equivalent existing item wins and the passed item is released, so callers must keep using
    /// the returned item, not the one they passed in.
    /// </summary>
    internal DataValidation GetOrAddItem(DataValidation item) {
        for (int index = 0; index != count; index++) {
            DataValidation existing = items[index];
            if (existing.IsEquivalentTo(item)) {
                item.Release();
                return existing;
            }
        }
        Add(item);
        return item;
    }
    /// <summary>
    /// Reads the block header only when the sync reports support. The item count only sizes the
    /// array and is clamped to 0..ChunkSize: -5 gives 0 and 1000 gives 512. Add grows the array
    /// past that when needed, and count is not changed here.
    /// </summary>
    internal void ReadHeader(BiffRecordWriter record) {
        if (record.GetSync().IsSupported()) {
            flags = (ValidationBlockType)record.ReadUInt16();
            anchorRow = record.ReadInt32();
            anchorCol = record.ReadInt32();
            objectId = record.ReadInt32();
            int itemCount = record.ReadInt32();
            items = new DataValidation[Math.Max(0, Math.Min(itemCount, ChunkSize))];
        }
    }
    /// <summary>
    /// Attributes are read before children. A supported element that yields no items at all is
    /// reported as an error, and when the workbook set is not supported the whole element is
    /// skipped.
    /// </summary>
    internal void ReadDrawingItems(ElementReader reader, bool option) {
        DataValidationSetReader handler = new DataValidationSetReader();
        handler.Owner = this;
        handler.Reader = reader;
        handler.IsStrictMode = option;
        if (sheet.workbookSet.IsSupported()) {
            handler.Reader.ReadAttributes(new ReaderCallback(handler.ReadSetAttribute));
            handler.Reader.ReadChildren(new ReaderCallback(handler.ReadChild));
            if (count < 1) {
                handler.Reader.ReportError();
                return;
            }
        } else {
            handler.Reader.SkipElement();
        }
    }
}
}
