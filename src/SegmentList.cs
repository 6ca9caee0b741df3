/*
 * A gap buffer: Items stores the logical sequence with a free block of GapLength slots starting at
 * physical GapStart. Inserts and removals therefore only shift the elements between the old and
 * new gap position. Logical indices map to physical ones by skipping the gap, and Count is
 * Items.Length - GapLength. MoveGap relocates the gap and, through EnsureGap, grows the array.
 * ReserveGap, ExtendTo, SetOrExtend and RemoveRange change the count by moving the gap and then
 * narrowing or widening it. Trailing null elements are trimmed by absorbing them into a gap at the
 * end, falling back to a shared empty array when nothing remains.
 */
using System;
using System.Diagnostics;

internal struct SegmentList<T>
{
    internal int GapStart;
    internal int GapLength;
    internal T[] Items;

    private const int MaxGrowthMask = 1048575;
    /// <summary>
    /// True when default(T) is null, and only then are vacated slots reset and trailing items
    /// trimmed in TrimToCount. For non-nullable value types the null tests elsewhere never match.
    /// </summary>
    private static readonly bool NeedsClearing = default(T) == null;
    private static readonly T[] Empty = new T[0];

    /// <summary>
    /// Example: Items of length 10 with GapStart 3 and GapLength 4 hold 6 elements. Logical 3 maps
    /// to physical 7, and LogicalIndex(7) maps back to 3.
    /// </summary>
    internal int PhysicalIndex(int index)
    {
        if (index >= GapStart)
            return index + GapLength;
        return index;
    }

    /// <summary>
    /// Steps a physical index forward, jumping from the slot just before the gap to the first
    /// element after it; with the gap above, 2 steps to 7.
    /// </summary>
    internal int NextIndex(int index)
    {
        index++;
        if (index == GapStart)
            return index + GapLength;
        return index;
    }

    /// <summary>
    /// True for a physical index that is in bounds and outside the gap.
    /// </summary>
    internal bool IsValidIndex(int index)
    {
        if (index >= 0 && (index < GapStart || index >= GapStart + GapLength))
            return index < Items.Length;
        return false;
    }

    /// <summary>
    /// The inverse step: the first slot after the gap steps back to GapStart - 1, so 7 goes to 2.
    /// </summary>
    internal int PreviousIndex(int index)
    {
        if (index == GapStart + GapLength)
            return GapStart - 1;
        return index - 1;
    }

    internal int LogicalIndex(int index)
    {
        if (index >= GapStart)
            index -= GapLength;
        return index;
    }

    internal T this[int index]
    {
        get { return Items[PhysicalIndex(index)]; }
        set { Items[PhysicalIndex(index)] = value; }
    }

    /// <summary>
    /// Past the end, the gap is moved to the end and just enough of it is taken for index to become
    /// the last element. For example, Count 5 and index 7 give grow 3, GapStart rises to 8, and
    /// logical 5 to 7 all become elements, with physical equal to logical before the gap.
    /// </summary>
    internal void SetOrExtend(int index, T value)
    {
        if (index < GapStart)
        {
            Items[index] = value;
            return;
        }
        int physical = index + GapLength;
        if (physical < Items.Length)
        {
            Items[physical] = value;
            return;
        }
        int count = Count;
        int grow = index - count + 1;
        MoveGap(count, grow);
        GapStart += grow;
        GapLength -= grow;
        Items[index] = value;
    }

    /// <summary>
    /// Physical index of the last element, or -1 when the list is empty and the gap starts at 0.
    /// </summary>
    internal int LastIndex
    {
        get
        {
            if (GapStart + GapLength != Items.Length)
                return Items.Length - 1;
            return GapStart - 1;
        }
    }

    internal int Count { get { return Items.Length - GapLength; } }

    /// <summary>
    /// Shrinks Count past trailing null elements by widening the gap over them, and returns the new
    /// count. When elements follow the gap they are checked first; if all of them are null, the gap
    /// is extended to the array end and the call repeats to continue below the gap. With the gap
    /// already at the end, the run of nulls before it becomes part of the gap, and an all-null list
    /// drops to the shared empty array.
    /// </summary>
    internal int TrimTrailingEmpty()
    {
        T[] items = Items;
        int count = items.Length - GapLength;
        if (count != GapStart)
        {
            while (items[count + GapLength - 1] == null)
            {
                count--;
                if (count <= GapStart)
                {
                    GapLength = items.Length - count;
                    return TrimTrailingEmpty();
                }
            }
            return count;
        }
        if (count != 0 && items[count - 1] == null)
        {
            do
            {
                count--;
            }
            while (count != 0 && items[count - 1] == null);

            if (count != 0)
            {
                GapLength = items.Length - count;
                GapStart = count;
            }
            else
            {
                Items = Empty;
                GapLength = 0;
                GapStart = 0;
            }
        }
        return count;
    }

    /// <summary>
    /// Returns the count after the last non-null element, but only scans the elements after the gap
    /// down to limit. Reaching the gap, or finding the gap already at the end, hands the work to
    /// TrimTrailingEmpty, which also shrinks the list. Stopping at limit returns that bound without
    /// changing the list.
    /// </summary>
    internal int LastOccupiedBefore(int limit)
    {
        T[] items = Items;
        int count = items.Length - GapLength;
        if (count == GapStart)
        {
            if (count != 0 && items[count - 1] == null)
                return TrimTrailingEmpty();
            return count;
        }
        while (count > limit)
        {
            if (items[count + GapLength - 1] != null)
                return count;
            count--;
            if (count == GapStart)
            {
                GapLength = items.Length - count;
                return TrimTrailingEmpty();
            }
        }
        return count;
    }

    /// <summary>
    /// used is the range length minus the source's trailing nulls, so only that prefix is copied
    /// and the list is extended only as far as needed. For example, a source run a, b, null, null
    /// with length 4 copies two items and clears the two target slots after them.
    /// </summary>
    internal void CopyRangeFrom(SegmentList<T> source, int sourceIndex, int targetIndex, int length)
    {
        int used = length;
        T[] sourceItems = source.Items;
        for (; used != 0; used--)
        {
            if (sourceItems[source.PhysicalIndex(sourceIndex + used - 1)] != null)
                break;
        }
        if (used > 0)
        {
            ExtendTo(targetIndex + used);
            for (int i = 0; i < used; i++)
                Items[PhysicalIndex(targetIndex + i)] = sourceItems[source.PhysicalIndex(sourceIndex + i)];
        }
        if (used < length)
            ClearRange(targetIndex + used, length - used);
    }

    /// <summary>
    /// A range ending before Count is set to default in place. A range reaching or passing Count is
    /// cleared up to Count, and then TruncateAfterRange drops the tail. A range starting at or
    /// after Count does nothing.
    /// </summary>
    internal void ClearRange(int index, int length)
    {
        int count = Count;
        T[] items = Items;
        if (index + length < count)
        {
            for (int i = 0; i < length; i++)
                items[PhysicalIndex(index + i)] = default(T);
            return;
        }
        if (index < count)
        {
            for (int i = index; i < count; i++)
                items[PhysicalIndex(i)] = default(T);
            TruncateAfterRange(index, length);
        }
    }

    /// <summary>
    /// The tail can only be dropped when the gap is at the end, by moving GapStart back to index;
    /// index 0 returns to the shared empty array. Otherwise the cleared slots stay as elements.
    /// </summary>
    internal void TruncateAfterRange(int index, int length)
    {
        int count = Count;
        if (index < count && index + length >= count && GapStart == count)
        {
            if (index != 0)
            {
                GapStart = index;
                GapLength = Items.Length - GapStart;
                return;
            }
            Items = Empty;
            GapLength = 0;
            GapStart = 0;
        }
    }

    internal void Reset()
    {
        Items = Empty;
        GapLength = 0;
        GapStart = 0;
    }

    /// <summary>
    /// Replaces only the backing array; GapStart and GapLength are kept, so the caller must supply
    /// an array consistent with them.
    /// </summary>
    internal void SetBuffer(T[] items)
    {
        Items = items;
    }

    /// <summary>
    /// Copies the elements into an exactly sized array with the gap closed at the end, after
    /// dropping trailing nulls when T can be null. For example, length 10, GapStart 3, GapLength 4
    /// and six elements with the last one null give count 5, front 3, and back 2 copied from
    /// physical 7 to index 3.
    /// </summary>
    internal void TrimToCount()
    {
        int count = Count;
        T[] items = Items;
        while (count != 0 && NeedsClearing && items[PhysicalIndex(count - 1)] == null)
            count--;

        if (count == 0)
        {
            Items = Empty;
            GapLength = 0;
            GapStart = 0;
            return;
        }

        T[] trimmed = new T[count];
        int front = Math.Min(count, GapStart);
        if (front != 0)
            ArrayUtil.CopyElements(items, trimmed, front);
        int back = count - front;
        if (back != 0)
            ArrayUtil.CopyElementsAt(items, GapStart + GapLength, trimmed, GapStart, back);
        Items = trimmed;
        GapStart = count;
        GapLength = 0;
    }

    [Conditional("DEBUG")]
    internal void ValidateInvariants()
    {
    }

    /// <summary>
    /// Grows to the larger of Count + required and one and a half times Count, with that growth
    /// term capped at 1048576; e.g. Count 100 and required 10 give 150. The prefix keeps its place,
    /// the elements after the gap move to the end of the new array, and every added slot joins the
    /// gap.
    /// </summary>
    private void EnsureGap(int required)
    {
        if (required > GapLength)
        {
            int count = Count;
            T[] old = Items;
            T[] grown = new T[Math.Max(count + required, Math.Min(count * 3 >> 1, 1048576))];
            int added = grown.Length - old.Length;
            ArrayUtil.CopyElements(old, grown, GapStart);
            int tail = count - GapStart;
            if (tail != 0)
                ArrayUtil.CopyElementsAt(old, GapStart + GapLength, grown, grown.Length - tail, tail);
            Items = grown;
            GapLength += added;
        }
    }

    /// <summary>
    /// Vacated slots are reset first when T can be null. If elements remain after the range, the
    /// gap is moved next to it: directly after the range when the range lies before the gap
    /// (GapStart then drops back to index), or starting at index when the range lies after it. The
    /// range is then absorbed by widening the gap by length. A range reaching the end moves the gap
    /// to its end and pulls GapStart back the same way.
    /// </summary>
    internal void RemoveRange(int index, int length)
    {
        T[] items = Items;
        if (NeedsClearing)
        {
            for (int i = 0; i < length; i++)
                items[PhysicalIndex(index + i)] = default(T);
        }
        if (index + length < Count)
        {
            if (index < GapStart)
                MoveGap(index + length, 0);
            else if (index > GapStart)
                MoveGap(index, 0);
            if (index == GapStart - length)
                GapStart -= length;
        }
        else
        {
            MoveGap(index + length, 0);
            GapStart -= length;
        }
        GapLength += length;
    }

    /// <summary>
    /// Inserts length new logical slots at index by moving the gap there with enough room, then
    /// handing its first length slots over as elements. Their contents are whatever the gap held.
    /// </summary>
    internal void ReserveGap(int index, int length)
    {
        MoveGap(index, length);
        GapStart += length;
        GapLength -= length;
    }

    /// <summary>
    /// Moves the gap so it starts at logical index, first growing it to at least required slots.
    /// Elements between the old and new position shift across the gap, and when T can be null the
    /// slots that end up in the gap are cleared. An empty gap only needs GapStart updated.
    /// </summary>
    private void MoveGap(int index, int required)
    {
        EnsureGap(required);
        if (GapStart != index)
        {
            if (GapLength != 0)
            {
                T[] items = Items;
                // Gap moving left: elements index to GapStart - 1 shift right by GapLength, and
                // the first min(moved, GapLength) of their old slots, which are not overwritten,
                // are cleared. For example, length 10, GapStart 6, GapLength 3 and index 2 move 4
                // elements from 2..5 to 5..8 and clear 2..4.
                if (index < GapStart)
                {
                    int from = index;
                    int to = index + GapLength;
                    int moved = GapStart - index;
                    ArrayUtil.CopyElementsAt(items, from, items, to, moved);
                    if (NeedsClearing)
                        ArrayUtil.ClearRange(items, from, Math.Min(moved, GapLength));
                }
                else
                {
                    // Gap moving right: the index - GapStart elements after the gap slide left
                    // into it, and the new gap runs from index up to items.Length - remaining. For
                    // example, length 10, GapStart 2, GapLength 3, Count 7 and index 5 copy
                    // physical 5..7 to 2..4 and clear 5..7.
                    int from = GapStart + GapLength;
                    int to = GapStart;
                    int afterGap = Count - GapStart;
                    int remaining = Count - index;
                    int moved = afterGap - remaining;
                    ArrayUtil.CopyElementsAt(items, from, items, to, moved);
                    int clearStart = Math.Max(to + moved, from);
                    if (clearStart < index)
                        clearStart = index;
                    int clearEnd = items.Length - remaining;
                    if (clearStart < clearEnd && NeedsClearing)
                        ArrayUtil.ClearRange(items, clearStart, clearEnd - clearStart);
                }
            }
            GapStart = index;
        }
    }

    /// <summary>
    /// Appends slots at the end until Count reaches length; a length at or below Count leaves the
    /// list unchanged.
    /// </summary>
    internal void ExtendTo(int length)
    {
        int grow = length - Count;
        if (grow > 0)
        {
            MoveGap(Count, grow);
            GapStart += grow;
            GapLength -= grow;
        }
    }

    internal int GetCount()
    {
        return Count;
    }
}
