/*
 * Stores a value for each integer index as a sorted list of non-overlapping inclusive segments,
 * and every index that no segment covers reads as a default value. The segments live in a gap
 * buffer: logical positions 0..count-1 map to array slots through ToPhysicalIndex, and MoveGap
 * moves the unused gap to wherever an insert or removal happens, so edits near each other avoid
 * shifting the whole array. A cursor and a cached copy of its segment (current) remember the last
 * position visited, and Seek starts from there, so runs of nearby reads and writes are cheap.
 * Writers split, extend and trim segments, then call MergeAdjacent or RemoveRange to fold touching
 * segments whose values pass AreEqual. Code that writes array slots directly must reload current
 * afterwards, as InsertGap does through ResetCursor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Segments go from start to end inclusively.
/// Indexes that no segment covers hold the default value.
/// </summary>
internal struct RangeMap3
{
	#region Private Variables
	/// <summary>
	/// Shared zero-length array used after Reinitialize. EnsureCapacity replaces it before the
	/// first write, because every insert asks for at least one slot.
	/// </summary>
	private static Segment[] EmptySegments = new Segment[0];
	/// <summary>
	/// Logical position of the segment cached in current. It stays in 0..count-1 while segments
	/// exist and is 0 when there are none.
	/// </summary>
	private int cursor;
	private int maxIndex;
	/// <summary>
	/// Logical position where the unused gap starts. Positions at or past it are stored gapSize
	/// slots further on.
	/// </summary>
	private int gapStart;
	private int gapSize;
	private int count;
	private CellIndex defaultValue;
	/// <summary>
	/// Copy of the segment at the cursor. An edit to it must also be written to its array slot, or
	/// the reverse, which is why most edits update both.
	/// </summary>
	private Segment current;
	private Segment[] segments;
	/// <summary>
	/// When true, assigning a value equal to the default clears the indexes instead of storing a
	/// segment.
	/// </summary>
	internal bool IsTracking;
	#endregion

	#region Internal Properties

	/// <summary>
	/// Plain binary search over logical positions that only reads the array, so unlike the indexer
	/// it leaves the cursor and current untouched. Example: segments [0,4] and [10,12] with index
	/// 7: position 0 has End 4 &lt; 7, so first becomes 1. Position 1 has End 12 ≥ 7 but Start 10
	/// &gt; 7, so num becomes 0. The loop then ends and the default is returned.
	/// </summary>
	internal CellIndex FindValue(int index)
	{
		int num = (count - 1);
		if ((num >= 0))
		{
			int first = 0;
			while ((first <= num))
			{
				int last = ((first + num) >> 1);
				int physical = ToPhysicalIndex(last);
				if ((index <= segments[physical].End))
				{
					if ((index >= segments[physical].Start))
					{
						return segments[physical].Value;
					}
					num = (last - 1);
				}
				else
				{
					first = (last + 1);
				}
			}
		}
		return defaultValue;
	}

	internal CellIndex this[int index]
	{
		get
		{
			// Reading goes through Seek, so even the getter moves the cursor and replaces current.
			if ((Seek(index) == false))
			{
				return defaultValue;
			}
			return current.Value;
		}
		// Stores value at one index. It picks one of four moves: extend a touching segment with an
		// equal value, move the boundary between two segments, split a segment, or insert a
		// one-index segment. The loop repeats only through the shrink branches, which continue
		// after trimming current.
		set
		{
			if ((IsTracking
						&& CellIndex.AreEqual(defaultValue, value)))
			{
				ClearRange(index, index);
				return;
			}
			while (true)
			{
				// Fast path for writing past the last segment: either grow that segment by one or
				// append a new segment, with no search.
				if ((Cursor == (count - 1)) && (index > current.End))
				{
					if ((index == (current.End + 1))
								&& CellIndex.AreEqual(value, current.Value))
					{
						int end = (current.End + 1);
						current.End = end;
						segments[ToPhysicalIndex(Cursor)].End = end;
						return;
					}
					if (IsSpecialValue(value))
					{
						return;
					}
					// Moving the gap to count puts it at the tail, so the new slot at logical
					// position count is also physical slot count and can be written without
					// ToPhysicalIndex.
					MoveGap(count, 1);
					count++;
					gapStart++;
					gapSize--;
					current.End = index;
					current.Start = index;
					current.Value = value;
					OnValueAttached(value);
					Cursor = (Cursor + 1);
					segments[Cursor] = current;
					return;
				}
				// On a miss, Seek leaves current on a segment near index, so the cases below check
				// whether index touches it or the segment on its other side.
				if ((Seek(index) == false))
				{
					if (IsSpecialValue(value))
					{
						return;
					}
					if ((count > 0))
					{
						// Index directly follows current and has the same value: extend current,
						// then fold in the next segment if the extension made them touch with
						// equal values.
						if ((index == (current.End + 1))
									&& CellIndex.AreEqual(current.Value, value))
						{
							int end = (current.End + 1);
							current.End = end;
							segments[ToPhysicalIndex(Cursor)].End = end;
							if (((Cursor + 1) >= count))
							{
								return;
							}
							int next = ToPhysicalIndex((Cursor + 1));
							if (((current.End + 1) != segments[next].Start)
										|| (CellIndex.AreEqual(value, segments[next].Value) == false))
							{
								return;
							}
							MergeAdjacent();
							return;
						}
						// Mirror case, where index directly precedes current.
						if ((index == (current.Start - 1))
									&& CellIndex.AreEqual(current.Value, value))
						{
							int start = (current.Start - 1);
							current.Start = start;
							segments[ToPhysicalIndex(Cursor)].Start = start;
							if ((Cursor <= 0))
							{
								return;
							}
							int previous = ToPhysicalIndex((Cursor - 1));
							if ((current.Start != (segments[previous].End + 1))
										|| (CellIndex.AreEqual(value, segments[previous].Value) == false))
							{
								return;
							}
							MergeAdjacent();
							return;
						}
						// Only the neighbour's array slot is widened here; current still holds the
						// segment under the cursor and does not change.
						if (((Cursor + 1) < count))
						{
							int next = ToPhysicalIndex((Cursor + 1));
							if (((index + 1) == segments[next].Start)
										&& CellIndex.AreEqual(value, segments[next].Value))
							{
								segments[next].Start = (segments[next].Start - 1);
								return;
							}
						}
						if ((Cursor > 0))
						{
							int previous = ToPhysicalIndex((Cursor - 1));
							if (((index - 1) == segments[previous].End)
										&& CellIndex.AreEqual(value, segments[previous].Value))
							{
								segments[previous].End = (segments[previous].End + 1);
								return;
							}
						}
					}
					// InsertSlots opens a slot at Cursor+1 and current is copied there. The new
					// segment then goes at Cursor when index lies before current, or at Cursor+1
					// when it lies after. With count 1 the map was empty and the single slot is
					// used directly.
					InsertSlots(1);
					if (((Cursor + 1) < Count))
					{
						segments[ToPhysicalIndex((Cursor + 1))] = current;
					}
					if (((count != 1)
								&& (index > current.End)))
					{
						Cursor = (Cursor + 1);
					}
					current.End = index;
					current.Start = index;
					OnValueAttached(value);
					current.Value = value;
					segments[ToPhysicalIndex(Cursor)] = current;
					return;
				}
				// The same value is already stored, so nothing changes.
				if (CellIndex.AreEqual(current.Value, value))
				{
					return;
				}
				// One-index segment: just swap the value, then merge, since the new value may
				// equal a neighbour's.
				if ((current.Start == current.End))
				{
					if ((IsSpecialValue(value) == false))
					{
						OnValueAttached(value);
						OnValueRemoved(current.Value);
						current.Value = value;
						segments[ToPhysicalIndex(Cursor)].Value = value;
						MergeAdjacent();
						return;
					}
					RemoveCurrent();
					return;
				}
				// Index is the first of a longer segment. If the previous segment ends just before
				// it with the same value, the boundary moves right by one and the cursor goes to
				// the previous segment.
				if ((index == current.Start))
				{
					if ((Cursor > 0))
					{
						int previous = ToPhysicalIndex((Cursor - 1));
						if (((segments[previous].End + 1) == index)
									&& CellIndex.AreEqual(segments[previous].Value, value))
						{
							int position = Cursor;
							Cursor = (position - 1);
							int physical = ToPhysicalIndex(position);
							segments[physical].Start = (segments[physical].Start + 1);
							segments[previous].End = (segments[previous].End + 1);
							current = segments[previous];
							return;
						}
					}
					// Otherwise split. The tail index+1..End keeps the old value in a new slot
					// after the cursor, and current shrinks to the single index with the new
					// value.
					if ((IsSpecialValue(value) == false))
					{
						InsertSlots(1);
						SetSegment((Cursor + 1), (index + 1), current.End, current.Value);
						current.End = index;
						OnValueAttached(value);
						current.Value = value;
						segments[ToPhysicalIndex(Cursor)] = current;
						return;
					}
					int shrunkStart = (current.Start + 1);
					current.Start = shrunkStart;
					segments[ToPhysicalIndex(Cursor)].Start = shrunkStart;
					continue;
				}
				// Index lies strictly inside the segment, so split it into three. Example: [10,20]
				// holding A with 15 set to B gives [10,14] A, [15,15] B and [16,20], whose value
				// CloneValueAt replaces with A's Clone.
				if ((index != current.End))
				{
					if ((IsSpecialValue(value) == false))
					{
						InsertSlots(2);
						// The left part is trimmed in the array only. current still has the old
						// End, which the SetSegment call below needs for the right part.
						segments[ToPhysicalIndex(Cursor)].End = (index - 1);
						Cursor = (Cursor + 1);
						SetSegment((Cursor + 1), (index + 1), current.End, current.Value);
						OnValueAttached(current.Value);
						CloneValueAt((Cursor + 1));
						current.End = index;
						current.Start = index;
						OnValueAttached(value);
						current.Value = value;
						segments[ToPhysicalIndex(Cursor)] = current;
						return;
					}
					InsertSlots(1);
					segments[ToPhysicalIndex(Cursor)].End = (index - 1);
					Cursor = (Cursor + 1);
					current.Start = (index + 1);
					segments[ToPhysicalIndex(Cursor)] = current;
					OnValueAttached(current.Value);
					CloneValueAt(Cursor);
					return;
				}
				// Index is the last of the segment. If the next segment starts right after it with
				// the same value, the boundary moves left by one and the cursor moves on to the
				// next segment.
				if (((Cursor + 1) < count))
				{
					int next = ToPhysicalIndex((Cursor + 1));
					if (((segments[next].Start - 1) == index)
								&& CellIndex.AreEqual(segments[next].Value, value))
					{
						int position = Cursor;
						Cursor = (position + 1);
						int physical = ToPhysicalIndex(position);
						segments[physical].End = (segments[physical].End - 1);
						segments[next].Start = (segments[next].Start - 1);
						current = segments[next];
						return;
					}
				}
				// Otherwise the segment hands its last index to a new one-index segment placed
				// after it.
				if ((IsSpecialValue(value) == false))
				{
					InsertSlots(1);
					int physical = ToPhysicalIndex(Cursor);
					segments[physical].End = (segments[physical].End - 1);
					current.Start = index;
					OnValueAttached(value);
					current.Value = value;
					Cursor = (Cursor + 1);
					segments[ToPhysicalIndex(Cursor)] = current;
					return;
				}
				int shrunkEnd = (current.End - 1);
				current.End = shrunkEnd;
				segments[ToPhysicalIndex(Cursor)].End = shrunkEnd;
			}
		}
	}

	/// <summary>
	/// Number of items
	/// </summary>
	internal int Count
	{
		get
		{
			return count;
		}
	}

	/// <summary>
	/// Makes value the new default while keeping what each index reads. Uncovered runs up to
	/// MaxIndex become segments holding the old default, and segments whose value equals the new
	/// default are dropped. Example: MaxIndex 20, one segment [5,9] A, old default D, new default V
	/// gives [0,4] D, [5,9] A, [10,20] D. The rebuild writes compactly from slot 0 and leaves the
	/// gap at the tail.
	/// </summary>
	internal void AssignAll(CellIndex value)
	{
		if (CellIndex.AreEqual(defaultValue, value))
		{
			return;
		}
		int nextStart = 0;
		int newCount = 0;
		List<Segment> list = null;
		int index = 0;
		while ((index < count))
		{
			Segment range = segments[ToPhysicalIndex(index)];
			// The run before this segment read as the old default.
			if ((range.Start > nextStart))
			{
				AddSegment(nextStart, (range.Start - 1), defaultValue, value, ToPhysicalIndex(index), ref newCount, ref list);
			}
			AddSegment(range.Start, range.End, range.Value, value, ToPhysicalIndex(index), ref newCount, ref list);
			nextStart = (range.End + 1);
			index++;
		}
		// The tail after the last segment, up to MaxIndex.
		if ((nextStart <= MaxIndex))
		{
			AddSegment(nextStart, MaxIndex, defaultValue, value, (segments.Length - 1), ref newCount, ref list);
		}
		// AddSegment switched to a list when writing in place would have overtaken slots still to
		// be read.
		if ((list != null))
		{
			segments = list.ToArray();
		}
		gapStart = (count = newCount);
		gapSize = (segments.Length - newCount);
		Cursor = 0;
		defaultValue = value;
		if ((count != 0))
		{
			current = segments[0];
		}
	}

	/// <summary>
	/// Appends one rebuilt segment unless its value equals newDefault. limit is the physical slot
	/// just read, so writing at written ≤ limit only overwrites consumed slots. Past that point,
	/// the segments already written are copied into a list and the rest go there. In the example
	/// above, [0,4] goes to slot 0 (limit 0), then [5,9] would need slot 1 &gt; 0, so the list
	/// starts.
	/// </summary>
	internal void AddSegment(int start, int end, CellIndex value, CellIndex newDefault, int limit, ref int written, ref List<Segment> list)
	{
		if (CellIndex.AreEqual(value, newDefault))
		{
			return;
		}
		if (((written > limit)
					&& (list == null)))
		{
			list = new List<Segment>((written + 1));
			int index = 0;
			while ((index < written))
			{
				list.Add(segments[index]);
				index++;
			}
		}
		Segment range = new Segment();
		range.Start = start;
		range.End = end;
		range.Value = value;
		if ((list != null))
		{
			list.Add(range);
		}
		else
		{
			segments[written] = range;
		}
		written++;
	}

	/// <summary>
	/// Value of the indexes that no segment covers
	/// </summary>
	internal CellIndex DefaultValue
	{
		get
		{
			return defaultValue;
		}
		// Calls the hooks with the new value and then the old one before storing it. Existing
		// segments are not touched, so covered indexes keep their values while uncovered ones now
		// read the new default.
		set
		{
			OnValueDetaching(value);
			OnValueReplaced(DefaultValue);
			defaultValue = value;
		}
	}

	/// <summary>
	/// End of the last segment, or -1 when there is none, so LastEnd + 1 is the first index after
	/// all segments.
	/// </summary>
	internal int LastEnd
	{
		get
		{
			if ((count != 0))
			{
				return segments[ToPhysicalIndex((count - 1))].End;
			}
			return -1;
		}
	}

	/// <summary>
	/// Returns MaxIndex, the last valid index, not a count.
	/// </summary>
	internal int Length
	{
		get
		{
			return MaxIndex;
		}
	}

	#endregion Internal Properties

	#region Internal Methods

	/// <summary>
	/// Drops every segment but keeps the array as capacity by making all of it the gap. The default
	/// value and MaxIndex stay.
	/// </summary>
	internal void Clear()
	{
		current = new Segment();
		count = (gapSize = (gapStart = 0));
		Cursor = 0;
		if ((segments != null))
		{
			gapSize = segments.Length;
		}
	}

	/// <summary>
	/// Removes coverage of start..end so those indexes read the default. A segment overlapping
	/// start is trimmed, and split when it also runs past end. Segments wholly inside are removed,
	/// and one overlapping end loses its front. Example: [0,4] A, [6,9] B, [12,15] C cleared over
	/// 3..13 gives [0,2] A and [14,15] C.
	/// </summary>
	internal void ClearRange(int start, int end)
	{
		if ((Count != 0))
		{
			if ((Seek(start)
						&& (start > current.Start)))
			{
				if ((current.End > end))
				{
					// The segment covers both sides of the range, so its part after end becomes a
					// new segment with a cloned value.
					InsertSlots(1);
					OnValueAttached(current.Value);
					SetSegment((Cursor + 1), (end + 1), current.End, current.Value);
					CloneValueAt((Cursor + 1));
				}
				int index = ToPhysicalIndex(Cursor);
				current.End = (start - 1);
				segments[index].End = current.End;
			}
			// current ends before start, either after trimming or because Seek stopped on the
			// segment before the range. Step to the next one, or stop when none follows.
			if ((current.End < start))
			{
				if (((Cursor + 1) == Count))
				{
					return;
				}
				Cursor = (Cursor + 1);
				current = segments[ToPhysicalIndex(Cursor)];
			}
			int first = Cursor;
			int removed = 0;
			bool reachedLast = false;
			// Counts the segments that end inside the range. They form one run starting at first
			// and are removed together.
			while ((end >= current.End))
			{
				removed++;
				if (((Cursor + 1) >= Count))
				{
					reachedLast = true;
					break;
				}
				Cursor = (Cursor + 1);
				current = segments[ToPhysicalIndex(Cursor)];
			}
			if ((reachedLast == false)
						&& (end >= current.Start))
			{
				int index = ToPhysicalIndex(Cursor);
				current.Start = (end + 1);
				segments[index].Start = (end + 1);
			}
			// RemoveRange also repositions the cursor and calls MergeAdjacent.
			RemoveRange(first, removed);
		}
	}

	/// <summary>
	/// Folds current into touching neighbours whose value passes AreEqual, first backwards and
	/// then forwards, until neither side merges.
	/// </summary>
	internal void MergeAdjacent()
	{
		while (true)
		{
			if ((Cursor > 0))
			{
				int previous = ToPhysicalIndex((Cursor - 1));
				if (CellIndex.AreEqual(segments[previous].Value, current.Value)
							&& (segments[previous].End == (current.Start - 1)))
				{
					// RemoveCurrent leaves the cursor on the segment that followed the removed
					// one, or on the one before it if the last was removed, so the loop re-tests
					// from there.
					segments[previous].End = current.End;
					RemoveCurrent();
					continue;
				}
			}
			if (((Cursor + 1) >= count))
			{
				break;
			}
			int next = ToPhysicalIndex((Cursor + 1));
			if ((CellIndex.AreEqual(segments[next].Value, current.Value) == false)
						|| (segments[next].Start != (current.End + 1)))
			{
				break;
			}
			segments[next].Start = current.Start;
			RemoveCurrent();
		}
	}

	/// <summary>
	/// Assigning a RangeMap3 copies its fields but shares the segments array. Clone gives the copy
	/// its own compact array.
	/// </summary>
	internal RangeMap3 Clone()
	{
		RangeMap3 range = new RangeMap3();
		range.CopyFrom(ref this);
		return range;
	}

	/// <summary>
	/// Builds an array sized exactly to other's Count with no gap, so the first later insert grows
	/// it. Only MaxIndex and the segments are taken from other; the remaining fields keep this
	/// map's values.
	/// </summary>
	internal void CopyFrom(ref RangeMap3 other)
	{
		MaxIndex = other.MaxIndex;
		segments = new Segment[other.Count];
		count = (gapStart = segments.Length);
		gapSize = 0;
		int index = 0;
		while ((index < segments.Length))
		{
			segments[index].CopyFrom(ref other.segments[other.ToPhysicalIndex(index)]);
			index++;
		}
		if ((Count != 0))
		{
			current = segments[0];
		}
	}

	/// <summary>
	/// Walks the source from sourceStart in runs of equal value and applies each run to the next
	/// part of the target range. When the target is longer, the source range repeats: copying
	/// source 0..2 into target 0..7 reads source indexes 0,1,2,0,1,2,0,1. source is passed by ref,
	/// so its cursor moves during the walk.
	/// </summary>
	internal void CopyRange(ref RangeMap3 source, int sourceStart, int sourceEnd, int targetStart, int targetEnd)
	{
		// The source default replaces this map's default only when both ranges span 0..MaxIndex.
		if (((((sourceStart == 0)
					&& (targetStart == 0))
					&& (sourceEnd == MaxIndex))
					&& (targetEnd == MaxIndex)))
		{
			defaultValue = source.defaultValue;
		}
		int position = sourceStart;
		while ((targetStart <= targetEnd))
		{
			CellIndex newItem;
			int limit;
			if (source.Seek(position))
			{
				// A covered run ends at the segment's end or at sourceEnd, whichever comes first.
				limit = Math.Min((sourceEnd + 1), (source.current.End + 1));
				newItem = source.current.Value;
			}
			else
			{
				// An uncovered run ends where AdvanceTo finds the next segment start, capped at
				// sourceEnd + 1. With no segment ahead it runs to sourceEnd + 1.
				limit = position;
				if (source.AdvanceTo(ref limit))
				{
					if ((limit > sourceEnd))
					{
						limit = (sourceEnd + 1);
					}
				}
				else
				{
					limit = (sourceEnd + 1);
				}
				newItem = source.defaultValue;
			}
			// The run is cut to what remains of the target.
			if (((limit - position) > ((targetEnd - targetStart) + 1)))
			{
				limit = (position + ((targetEnd - targetStart) + 1));
			}
			int length = (limit - position);
			if (CellIndex.AreEqual(newItem, defaultValue))
			{
				AssignRange(targetStart, ((targetStart + length) - 1), newItem);
			}
			else
			{
				ClearRange(targetStart, ((targetStart + length) - 1));
			}
			targetStart = (targetStart + length);
			position = limit;
			if ((position > sourceEnd))
			{
				position = sourceStart;
			}
		}
	}

	/// <summary>
	/// Removes indexes start..start+length-1 and moves everything after them left by length.
	/// Example: [2,10] with DeleteRange(5,3) becomes [2,7], and a later [12,14] becomes [9,11]. A
	/// segment lying wholly inside the deleted indexes ends up with newStart &gt; newEnd and is
	/// removed.
	/// </summary>
	internal void DeleteRange(int start, int length)
	{
		bool hasNext;
		int newStart;
		int newEnd;
		if (Seek(start))
		{
			if ((current.Start < start))
			{
				newEnd = (current.End - length);
				if ((newEnd < (start - 1)))
				{
					newEnd = (start - 1);
				}
				current.End = newEnd;
				segments[ToPhysicalIndex(Cursor)] = current;
				if (((Cursor + 1) == Count))
				{
					return;
				}
				Cursor = (Cursor + 1);
				current = segments[ToPhysicalIndex(Cursor)];
			}
		}
		else
		{
			if ((Count == 0))
			{
				return;
			}
			if ((current.End < start))
			{
				if (((Cursor + 1) == Count))
				{
					return;
				}
				Cursor = (Cursor + 1);
				current = segments[ToPhysicalIndex(Cursor)];
			}
		}
		// With the gap right before the cursor, RemoveCurrent on the cursor segment only widens
		// the gap and moves no elements.
		MoveGap(Cursor, 0);
		do
		{
			hasNext = ((Cursor + 1) < Count);
			newStart = (current.Start - length);
			newEnd = (current.End - length);
			// Clamping to start trims the part of a segment that fell inside the deleted indexes.
			if ((newStart < start))
			{
				newStart = start;
			}
			if ((newStart <= newEnd))
			{
				// A shifted segment that reaches the previous one is folded into it when AreEqual
				// is false for their values.
				if (((Cursor != 0)
							&& (((segments[ToPhysicalIndex((Cursor - 1))].End + 1) >= newStart)
								&& (CellIndex.AreEqual(segments[ToPhysicalIndex((Cursor - 1))].Value, current.Value) == false))))
				{
					segments[ToPhysicalIndex((Cursor - 1))].End = newEnd;
					RemoveCurrent();
				}
				else
				{
					current.Start = newStart;
					current.End = newEnd;
					segments[ToPhysicalIndex(Cursor)] = current;
					if (hasNext)
					{
						Cursor = (Cursor + 1);
						current = segments[ToPhysicalIndex(Cursor)];
					}
				}
			}
			else
			{
				RemoveCurrent();
			}
		}
		while (hasNext);
		// Removing trailing segments can leave the cursor past the end. Pull it back to the last
		// segment, or reset when none remain.
		if ((Cursor >= Count))
		{
			if ((Count != 0))
			{
				Cursor = (Count - 1);
				current = segments[ToPhysicalIndex(Cursor)];
				return;
			}
			current = new Segment();
			Cursor = 0;
		}
	}

	/// <summary>
	/// Clamps the cursor and reloads current from the array; needed after code writes slots
	/// directly.
	/// </summary>
	internal void ResetCursor()
	{
		if ((Count != 0))
		{
			if ((Cursor >= Count))
			{
				Cursor = (Count - 1);
			}
			current = segments[ToPhysicalIndex(Cursor)];
			return;
		}
		Cursor = 0;
		current = new Segment();
	}

	/// <summary>
	/// On a miss, reports the uncovered run around index with the default value. The run is bounded
	/// by the neighbouring segments, or by 0 and MaxIndex, and relies on Seek leaving current next
	/// to index. Example: segments [3,5] and [9,12] with index 7 give 6..8.
	/// </summary>
	internal bool TryGetRange(int index, out int start, out int end, out CellIndex value)
	{
		if (Seek(index))
		{
			start = current.Start;
			end = current.End;
			value = current.Value;
			return true;
		}

		start = 0;
		end = MaxIndex;
		value = DefaultValue;
		if ((Count != 0))
		{
			if ((index < current.Start))
			{
				end = (current.Start - 1);
				if ((Cursor != 0))
				{
					start = (segments[ToPhysicalIndex((Cursor - 1))].End + 1);
				}
			}
			else
			{
				start = (current.End + 1);
				if (((Cursor + 1) < Count))
				{
					end = (segments[ToPhysicalIndex((Cursor + 1))].Start - 1);
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Works like TryGetRange but searches from the caller's position and segment instead of the
	/// map's cursor. The map's own state stays untouched and the caller keeps a cursor of its own.
	/// position must be a valid logical position whenever the map has segments.
	/// </summary>
	internal bool FindSegment(int index, ref int position, ref Segment segment)
	{
		if (SeekFrom(index, ref position, ref segment))
		{
			return true;
		}
		if ((Count != 0))
		{
			if ((index < segment.Start))
			{
				segment = new Segment(((position != 0) ? (segments[ToPhysicalIndex((position - 1))].End + 1) : 0), (segment.Start - 1), DefaultValue);
			}
			else
			{
				segment = new Segment((segment.End + 1), ((position + 1) < Count) ? (segments[ToPhysicalIndex((position + 1))].Start - 1) : MaxIndex, DefaultValue);
			}
		}
		else
		{
			segment = new Segment(0, MaxIndex, DefaultValue);
		}
		return false;
	}

	/// <summary>
	/// The argument is not read; this returns the end of the segment under the cursor.
	/// </summary>
	internal int CurrentEnd(CellIndex value)
	{
		return current.End;
	}

	/// <summary>
	/// Moves index forward to the start of the next segment after it and returns true, or returns
	/// false when no segment begins after index. A covered index skips to the following segment
	/// rather than staying in its own.
	/// </summary>
	internal bool AdvanceTo(ref int index)
	{
		if (Seek(index))
		{
			if (((Cursor + 1) < count))
			{
				Cursor = (Cursor + 1);
				current = segments[ToPhysicalIndex(Cursor)];
				index = current.Start;
				return true;
			}
			return false;
		}
		if (((index > current.End)
					&& ((Cursor + 1) < count)))
		{
			Cursor = (Cursor + 1);
			current = segments[ToPhysicalIndex(Cursor)];
		}
		if ((current.Start > index))
		{
			index = current.Start;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Gives the first index after index where coverage may change. That is one past the covering
	/// segment, the start of the next segment when index is uncovered, or MaxIndex + 1 when nothing
	/// follows.
	/// </summary>
	internal int NextBoundary(int index)
	{
		if (Seek(index))
		{
			return (current.End + 1);
		}
		if ((index > current.End))
		{
			if (((Cursor + 1) < count))
			{
				Cursor = (Cursor + 1);
				current = segments[ToPhysicalIndex(Cursor)];
				return current.Start;
			}
		}
		else if ((Cursor < count))
		{
			return current.Start;
		}
		return (MaxIndex + 1);
	}

	/// <summary>
	/// The raw array, including unused gap slots. Logical position p lives at ToPhysicalIndex(p),
	/// and only Count positions hold segments.
	/// </summary>
	internal Segment[] SegmentList
	{
		get
		{
			return segments;
		}
	}

	/// <summary>
	/// Resets to an empty map over 0..lastIndex with the given default, going through the
	/// DefaultValue setter so its hooks run.
	/// </summary>
	internal void Reinitialize(CellIndex value, int lastIndex)
	{
		DefaultValue = value;
		MaxIndex = lastIndex;
		segments = EmptySegments;
		count = (gapSize = (gapStart = 0));
		Cursor = 0;
		current = new Segment();
	}

	/// <summary>
	/// Opens length indexes at start by moving later segments right. A segment that began before
	/// start only grows its End, so it stretches over the new indexes. Segments pushed wholly past
	/// MaxIndex are removed, and one straddling it is cut at MaxIndex. Example: MaxIndex 99 with
	/// [10,20] and [90,95], InsertGap(15,10) gives [10,30]; [100,105] falls off.
	/// </summary>
	internal void InsertGap(int start, int length)
	{
		Segment[] array = segments;
		if ((start > MaxIndex))
		{
			return;
		}
		if ((Seek(start) == false))
		{
			if ((Count != 0))
			{
				if ((start > current.End))
				{
					if (((Cursor + 1) == Count))
					{
						return;
					}
					Cursor = (Cursor + 1);
					current = array[ToPhysicalIndex(Cursor)];
				}
			}
			else
			{
				return;
			}
		}
		int index = Cursor;
		int physical = ToPhysicalIndex(index);
		if ((current.Start >= start))
		{
			current.Start = (current.Start + length);
		}
		int end = (current.End + length);
		array[physical].Start = current.Start;
		array[physical].End = end;
		// Walks physical slots directly and jumps over the gap when the next slot would be its
		// start. It stops once a segment passes MaxIndex, since every later one lies further out.
		while ((end <= MaxIndex))
		{
			index = (index + 1);
			if ((index >= Count))
			{
				break;
			}
			physical = (physical + 1);
			if ((physical == gapStart))
			{
				physical += gapSize;
			}
			array[physical].Start = (array[physical].Start + length);
			array[physical].End = (array[physical].End + length);
			end = array[physical].End;
		}
		if ((end > MaxIndex))
		{
			if ((array[physical].Start <= MaxIndex))
			{
				array[physical].End = MaxIndex;
				index = (index + 1);
			}
			if ((index < Count))
			{
				RemoveRange(index, (Count - index));
			}
		}
		// The loop wrote the array without updating current, so current is reloaded.
		ResetCursor();
	}

	/// <summary>
	/// New indexes take the value of the index just before start, or the default when that index is
	/// uncovered. At start 0 they stay as InsertGap left them.
	/// </summary>
	internal void Insert(int start, int length)
	{
		InsertGap(start, length);
		if ((start > 0))
		{
			if (Seek((start - 1)))
			{
				AssignRange(start, ((start + length) - 1), current.Value);
				return;
			}
			ClearRange(start, ((start + length) - 1));
		}
	}

	/// <summary>
	/// Returns true when no segment is stored.
	/// </summary>
	internal bool IsEmpty()
	{
		return (Count == 0);
	}

	/// <summary>
	/// Determines whether the specified range lies within a single range of equal values.
	/// </summary>
	internal bool Contains(int start, int end)
	{
		// An uncovered run counts as one range of the default value, so a range inside a single
		// gap also returns true.
		int rangeStart = 0;
		int rangeEnd = 0;
		CellIndex value;
		TryGetRange(start, out rangeStart, out rangeEnd, out value);
		return ((rangeStart <= start) && (rangeEnd >= end));
	}

	/// <summary>
	/// Returns false when segments cover every index from start to end without a break.
	/// </summary>
	internal bool HasNoneInRange(int start, int end)
	{
		// Walks forward while each segment starts right after the previous one ends. An uncovered
		// start, a break in the chain, or running out of segments before passing end all give
		// true.
		if ((Count != 0)
					&& Seek(start))
		{
			int index = Cursor;
			int physical = ToPhysicalIndex(index);
			while (true)
			{
				start = (segments[physical].End + 1);
				if ((start > end))
				{
					return false;
				}
				index = (index + 1);
				if ((index == Count))
				{
					break;
				}
				physical = ToPhysicalIndex(index);
				if ((start != segments[physical].Start))
				{
					break;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Returns the first index, starting at start, that no segment covers, or end + 1.
	/// </summary>
	internal int SkipCovered(int start, int end)
	{
		// Example: segments [2,4] and [5,7], SkipCovered(3,10) jumps to 5, then to 8, and returns
		// 8.
		if ((Count != 0))
		{
			while (Seek(start))
			{
				start = (current.End + 1);
				if ((start > end))
				{
					return (end + 1);
				}
			}
		}
		return start;
	}

	/// <summary>
	/// Writes value only into the uncovered indexes of start..end and leaves covered ones alone.
	/// Example: with one segment [3,5], FillRange(0,8,V) assigns 0..2 and then 6..8.
	/// </summary>
	internal void FillRange(int start, int end, CellIndex value)
	{
		while (true)
		{
			int num = SkipCovered(start, end);
			if ((num <= end))
			{
				int last = Math.Min((NextBoundary(num) - 1), end);
				AssignRange(num, last, value);
				start = (last + 1);
				if ((start <= end))
				{
					continue;
				}
			}
			return;
		}
	}

	/// <summary>
	/// Returns true when start..end lies inside one uncovered run, relying on Seek leaving current
	/// beside start when it misses.
	/// </summary>
	internal bool CanExtend(int start, int end)
	{
		if ((Count != 0))
		{
			if (Seek(start))
			{
				return false;
			}
			if ((start > current.End))
			{
				return (((Cursor + 1) >= Count) || (end < segments[ToPhysicalIndex((Cursor + 1))].Start));
			}
			return (end < current.Start);
		}
		return true;
	}

	/// <summary>
	/// Sets start through the indexer, which handles splitting and merging there. It then stretches
	/// the resulting segment to end and trims or removes what it now overlaps. Example: [0,2] A,
	/// [5,7] B, [9,12] C with AssignRange(1,10,D) becomes [0,0] A, [1,10] D, [11,12] C.
	/// </summary>
	internal void AssignRange(int start, int end, CellIndex value)
	{
		if ((IsTracking
					&& CellIndex.AreEqual(defaultValue, value)))
		{
			ClearRange(start, end);
			return;
		}
		if ((IsSpecialValue(value) == false))
		{
			this[start] = value;
			// The indexer may have moved the cursor, for instance by shifting a boundary, so seek
			// the segment holding start again.
			Seek(start);
			if ((end <= current.End))
			{
				return;
			}
			current.End = end;
			segments[ToPhysicalIndex(Cursor)].End = end;
			if (((Cursor + 1) == Count))
			{
				return;
			}
			Cursor = (Cursor + 1);
			current = segments[ToPhysicalIndex(Cursor)];
			int first = Cursor;
			int removed = 0;
			bool reachedLast = false;
			while ((end >= current.End))
			{
				removed++;
				if (((Cursor + 1) >= Count))
				{
					reachedLast = true;
					break;
				}
				Cursor = (Cursor + 1);
				current = segments[ToPhysicalIndex(Cursor)];
			}
			if ((reachedLast == false)
						&& (end >= current.Start))
			{
				int index = ToPhysicalIndex(Cursor);
				current.Start = (end + 1);
				segments[index].Start = (end + 1);
			}
			RemoveRange(first, removed);
			return;
		}
		ClearRange(start, end);
	}

	/// <summary>
	/// end is not read. The value goes to whichever segment the cursor is on after the optional
	/// Seek, and MergeAdjacent then folds it with equal neighbours.
	/// </summary>
	internal void SetLastValue(int start, int end, CellIndex value)
	{
		if ((start != current.Start))
		{
			Seek(start);
		}
		segments[ToPhysicalIndex(Cursor)].Value = value;
		current.Value = value;
		MergeAdjacent();
	}

	/// <summary>
	/// Writes value from position up to end, first cutting end so the run stays within the segment
	/// or uncovered run that holds position. On return, position equals the cut end when that lies
	/// beyond it.
	/// </summary>
	internal void ExtendValue(ref int position, int end, CellIndex value)
	{
		if (count != 0)
		{
			if (Seek(position))
			{
				end = Math.Min(end, current.End);
			}
			else if (position < current.Start)
			{
				end = Math.Min(end, (current.Start - 1));
			}
			else if ((Cursor + 1) < count)
			{
				end = Math.Min(end, (segments[ToPhysicalIndex((Cursor + 1))].Start - 1));
			}
		}
		this[position] = value;
		if ((position < end))
		{
			position = end;
			// this[position] may have merged position into another segment. Only a segment ending
			// before end is stretched, and a following segment it reaches is trimmed, removed when
			// swallowed, and merged.
			if ((end > current.End))
			{
				int index = ToPhysicalIndex(Cursor);
				current.End = end;
				segments[index].End = end;
				if (((Cursor + 1) < count))
				{
					int nextStart = segments[ToPhysicalIndex((Cursor + 1))].Start;
					if (((end + 1) >= nextStart))
					{
						if ((end >= nextStart))
						{
							segments[ToPhysicalIndex((Cursor + 1))].Start = (end + 1);
							if ((end >= segments[ToPhysicalIndex((Cursor + 1))].End))
							{
								Cursor = (Cursor + 1);
								current = segments[ToPhysicalIndex(Cursor)];
								RemoveCurrent();
							}
						}
						MergeAdjacent();
					}
				}
			}
		}
	}

	/// <summary>
	/// Sets value at index when it differs from the default value.
	/// </summary>
	internal void ReplaceValue(int index, CellIndex value)
	{
		// Writes only when value passes AreEqual with the default value; any other value leaves
		// the map unchanged.
		if (CellIndex.AreEqual(value, defaultValue))
		{
			this[index] = value;
		}
	}

	/// <summary>
	/// Conditional("DEBUG") drops calls to this from other builds. It checks the fields of a map
	/// whose array was never set.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG")]
	private void AssertUnallocated()
	{
		if (segments == null)
		{
			Debug.Assert((gapStart == 0));
			Debug.Assert((gapSize == 0));
			Debug.Assert((count == 0));
			Debug.Assert((Cursor == 0));
			Debug.Assert((MaxIndex == -1));
			return;
		}
	}

	[System.Diagnostics.Conditional("DEBUG")]
	private void AssertSegments()
	{
		if ((Count != 0))
		{
			// Checks up to five segments around the cursor, and is compiled in only for DEBUG.
			int num = Math.Max((Cursor - 2), 0);
			while ((num < Math.Min((Cursor + 3), count)))
			{
				if (
							((segments[ToPhysicalIndex(num)].Start == 0)
								&& ((ToPhysicalIndex(num) == 0)
									&& (segments[ToPhysicalIndex(num)].End == 0)))
							|| ((ToPhysicalIndex(num) == 0)
								&& ((LastEnd >= 0)
									&& (segments[ToPhysicalIndex(num)].Start != ((LastEnd + 1))))))
				{
					Debug.Assert(false);
				}
				num++;
			}
		}
	}

	/// <summary>
	/// Empty body, so the calls made around value changes have no effect here.
	/// </summary>
	internal void OnValueAttached(CellIndex value)
	{
	}

	internal void OnValueDetaching(CellIndex value)
	{
	}

	internal void OnValueReplaced(CellIndex value)
	{
	}

	/// <summary>
	/// Grows to at least count + additional, aiming for 1.5 times count but capped at MaxIndex + 1
	/// slots. Data before the gap stays in front, data after it moves to the end, and the gap
	/// absorbs the growth. Example: 4 full slots, gapStart 2, MaxIndex 100, additional 1 gives
	/// length max(5, min(6, 101)) = 6; slots 2..3 move to 4..5 and gapSize becomes 2.
	/// </summary>
	private void EnsureCapacity(int additional)
	{
		if (((count + additional) > segments.Length))
		{
			Segment[] destinationArray =
					new Segment[Math.Max((count + additional), Math.Min((count * 3) / 2, MaxIndex + 1))];
			int growth = (destinationArray.Length - segments.Length);
			ArrayUtil.CopyElements(segments, destinationArray, gapStart);
			int length = (count - gapStart);
			if ((length != 0))
			{
				ArrayUtil.CopyElementsAt(segments, (gapStart + gapSize), destinationArray, (destinationArray.Length - length), length);
			}
			segments = destinationArray;
			gapSize += growth;
		}
	}

	/// <summary>
	/// Replaces the value at position with its Clone, and keeps current in step when position is
	/// the cursor.
	/// </summary>
	private void CloneValueAt(int position)
	{
		CellIndex item = segments[ToPhysicalIndex(position)].Value.Clone();
		segments[ToPhysicalIndex(position)].Value = item;
		if ((position == Cursor))
		{
			current.Value = segments[ToPhysicalIndex(position)].Value;
		}
	}

	/// <summary>
	/// Example: gapStart 3 and gapSize 2 map position 2 to slot 2 and position 3 to slot 5.
	/// </summary>
	internal int ToPhysicalIndex(int position)
	{
		if (position >= gapStart)
		{
			return (position + gapSize);
		}
		return position;
	}

	/// <summary>
	/// Returns whether index is covered, leaving the cursor on the covering segment on success. It
	/// first checks current and its neighbour towards index, which serves sequential access, then
	/// falls back to binary search between low and high. On a miss the cursor stays on the last
	/// segment probed.
	/// </summary>
	private bool Seek(int index)
	{
		int high = (count - 1);
		if ((high >= 0))
		{
			int low = 0;
			while (true)
			{
				if ((index <= current.End))
				{
					if ((index >= current.Start))
					{
						return true;
					}
					if ((Cursor > 0))
					{
						Cursor = (Cursor - 1);
						current = segments[ToPhysicalIndex(Cursor)];
						if ((index >= current.Start))
						{
							return (index <= current.End);
						}
					}
					high = (Cursor - 1);
				}
				else
				{
					if (((Cursor + 1) < count))
					{
						Cursor = (Cursor + 1);
						current = segments[ToPhysicalIndex(Cursor)];
						if ((index <= current.End))
						{
							return (index >= current.Start);
						}
					}
					low = (Cursor + 1);
				}
				if ((low > high))
				{
					return false;
				}
				Cursor = ((low + high) / 2);
				current = segments[ToPhysicalIndex(Cursor)];
			}
		}
		return false;
	}

	/// <summary>
	/// Does the same thing as Seek but uses position and segment as the starting point
	/// </summary>
	private bool SeekFrom(int index, ref int position, ref Segment segment)
	{
		int high = (count - 1);
		if ((high >= 0))
		{
			int low = 0;
			// Reads position before anything else, so it must be a valid logical position when the
			// map has segments.
			segment = segments[ToPhysicalIndex(position)];
			while (true)
			{
				if ((index <= segment.End))
				{
					if ((index >= segment.Start))
					{
						return true;
					}
					if ((position > 0))
					{
						position = (position - 1);
						segment = segments[ToPhysicalIndex(position)];
						if ((index >= segment.Start))
						{
							return (index <= segment.End);
						}
					}
					high = (position - 1);
				}
				else
				{
					if (((position + 1) < count))
					{
						position = (position + 1);
						segment = segments[ToPhysicalIndex(position)];
						if ((index <= segment.End))
						{
							return (index >= segment.Start);
						}
					}
					low = (position + 1);
				}
				if ((low > high))
				{
					return false;
				}
				position = ((low + high) / 2);
				segment = segments[ToPhysicalIndex(position)];
			}
		}
		return false;
	}

	private void SetSegment(int position, int start, int end, CellIndex value)
	{
		segments[ToPhysicalIndex(position)] = new Segment(start, end, value);
	}

	/// <summary>
	/// Makes additional new logical positions directly after the cursor by moving the gap there
	/// first. The slots hold old data until the caller fills them. Cursor equals Count when the map
	/// is empty, and then growing the array is enough.
	/// </summary>
	private void InsertSlots(int additional)
	{
		if ((Cursor == Count))
		{
			EnsureCapacity(additional);
		}
		else
		{
			MoveGap((Cursor + 1), additional);
		}
		count += additional;
		gapStart += additional;
		gapSize -= additional;
	}

	/// <summary>
	/// After ensuring room for additional more elements, makes the gap start at position by sliding
	/// the elements between the old and new gap start across it. Example: gapStart 5, gapSize 3,
	/// MoveGap(2,0) moves positions 2..4 from slots 2..4 to 5..7, and gapStart becomes 2.
	/// </summary>
	private void MoveGap(int position, int additional)
	{
		EnsureCapacity(additional);
		if ((gapStart != position))
		{
			if ((gapSize != 0))
			{
				if ((position < gapStart))
				{
					int length = (gapStart - position);
					ArrayUtil.CopyElementsAt(segments, position, segments, (position + gapSize), length);
				}
				else
				{
					int length = (position - gapStart);
					ArrayUtil.CopyElementsAt(segments, (gapStart + gapSize), segments, gapStart, length);
				}
			}
			gapStart = position;
		}
	}

	private bool IsSpecialValue(CellIndex value)
	{
		return false;
	}

	/// <summary>
	/// Moves every segment by offset, without clamping to MaxIndex or merging.
	/// </summary>
	internal void ShiftAll(int offset)
	{
		int index = 0;
		while ((index < count))
		{
			segments[ToPhysicalIndex(index)].Shift(offset);
			index++;
		}
	}

	/// <summary>
	/// Besides the bounds, passes valueOffset to each value through Segment.ShiftWithValues.
	/// </summary>
	internal void ShiftValues(int valueOffset, int offset)
	{
		int index = 0;
		while ((index < count))
		{
			segments[ToPhysicalIndex(index)].ShiftWithValues(valueOffset, offset);
			index++;
		}
	}

	internal void OnSegmentChanged(ref Segment segment)
	{
	}

	internal void OnValueRemoved(CellIndex value)
	{
	}

	/// <summary>
	/// Drops the segment at the cursor by moving the gap next to it and widening the gap by one
	/// over its slot. The cursor then points at the following segment, or at the previous one when
	/// the last was removed, and resets when none remain.
	/// </summary>
	private void RemoveCurrent()
	{
		if (((Cursor + 1) < count))
		{
			if ((Cursor < (gapStart - 1)))
			{
				MoveGap((Cursor + 1), 0);
			}
			else if ((Cursor > gapStart))
			{
				MoveGap(Cursor, 0);
			}
			gapStart = Cursor;
		}
		else
		{
			MoveGap((Cursor + 1), 0);
			int position = Cursor;
			gapStart--;
			if ((Cursor != 0))
			{
				Cursor = (position - 1);
			}
		}
		count--;
		gapSize++;
		if ((count != 0))
		{
			current = segments[ToPhysicalIndex(Cursor)];
			return;
		}
		current = new Segment();
		Cursor = 0;
	}

	/// <summary>
	/// Removes removed segments starting at logical first by moving the gap next to them and
	/// widening it over them. The cursor lands on the segment that followed, or on the last one,
	/// and MergeAdjacent runs from there; removed may be 0.
	/// </summary>
	private void RemoveRange(int first, int removed)
	{
		if ((first < gapStart))
		{
			MoveGap((first + removed), 0);
		}
		else if ((first > gapStart))
		{
			MoveGap(first, 0);
		}
		gapStart = first;
		count -= removed;
		gapSize += removed;
		if ((Count == 0))
		{
			current = new Segment();
			Cursor = 0;
			return;
		}
		Cursor = first;
		if ((Cursor == Count))
		{
			Cursor = (Count - 1);
		}
		current = segments[ToPhysicalIndex(Cursor)];
		MergeAdjacent();
	}

	#endregion Internal Methods

	#region Private Properties

	private int Cursor
	{
		get
		{
			return cursor;
		}
		set
		{
			cursor = value;
		}
	}

	/// <summary>
	/// Last valid index; AssertUnallocated expects -1 for a map whose array was never set.
	/// </summary>
	private int MaxIndex
	{
		get
		{
			return maxIndex;
		}
		set
		{
			maxIndex = value;
		}
	}

	#endregion

	#region Struct 'Segment'
	/// <summary>
	/// One inclusive run Start..End with its value.
	/// </summary>
	internal struct Segment
	{
		private int start;
		private int end;
		private CellIndex item;

		internal Segment(int start, int end, CellIndex value)
		{
			this.start = start;
			this.end = end;
			item = value;
		}

		/// <summary>
		/// True when the bounds match and the values pass AreEqual.
		/// </summary>
		internal bool SameAs(Segment other)
		{
			return (((Start == other.Start) && (End == other.End)) && CellIndex.AreEqual(Value, other.Value));
		}

		internal int Start
		{
			get
			{
				return start;
			}
			set
			{
				start = value;
			}
		}

		internal int End
		{
			get
			{
				return end;
			}
			set
			{
				end = value;
			}
		}

		internal CellIndex Value
		{
			get
			{
				return item;
			}
			set
			{
				item = value;
			}
		}

		internal void Shift(int offset)
		{
			start += offset;
			end += offset;
		}

		internal void ShiftWithValues(int valueOffset, int offset)
		{
			start += offset;
			end += offset;
			int index = 0;
			while ((index < item.Count()))
			{
				item.Spans()[item.SpanIndex(index)].Shift(valueOffset);
				index++;
			}
		}

		/// <summary>
		/// Copies the bounds and passes the value to CellIndex.CopyFrom rather than assigning it.
		/// </summary>
		internal void CopyFrom(ref Segment other)
		{
			start = other.start;
			end = other.end;
			item.CopyFrom(ref other.item);
		}
	}
	#endregion Struct 'Segment'
}
