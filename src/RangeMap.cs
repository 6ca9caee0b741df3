/*
 * Stores sorted, non-overlapping inclusive position ranges, each with a CellFormat2, over
 * positions 0 to MaxIndex; uncovered positions read a default value. The ranges sit in a gap
 * buffer: logical range i lives at array slot ToPhysicalIndex(i), and MoveGap slides the unused
 * slots to wherever ranges are added or removed. A cursor, made of position plus its copy in
 * current, remembers the last range found, and Seek starts from it, so each change to the cursor
 * range is written to both current and its array slot. Retain (method_17) and Release or
 * ReleaseSpan (Drop) are called as ranges take up and give up values, and MergeAdjacent folds
 * together touching ranges that hold equal values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

internal struct RangeMap
{
	/// <summary>
	/// An inclusive range start..end with one value. Because it is a struct, any copy (such as the
	/// map's current) changes independently of the array slot it came from.
	/// </summary>
	internal struct Span
	{
		private int start;

		private int end;

		private CellFormat2 value;

		internal Span(int start, int end, CellFormat2 value)
		{
			this.start = start;
			this.end = end;
			this.value = value;
		}

		/// <summary>
		/// Equal only when start, end and value all match, with the values compared by !=.
		/// </summary>
		internal bool SameAs(Span other)
		{
			if (Start() != other.Start() || End() != other.End() || Value() != other.Value())
			{
				return false;
			}
			return true;
		}

		[SpecialName]
		internal int Start()
		{
			return start;
		}

		[SpecialName]
		internal void SetStart(int newStart)
		{
			start = newStart;
		}

		[SpecialName]
		internal int End()
		{
			return end;
		}

		[SpecialName]
		internal void SetEnd(int newEnd)
		{
			end = newEnd;
		}

		[SpecialName]
		internal CellFormat2 Value()
		{
			return value;
		}

		[SpecialName]
		internal void SetValue(CellFormat2 newValue)
		{
			value = newValue;
		}

		/// <summary>
		/// Moves both bounds by offset without checking them against any limit.
		/// </summary>
		internal void Shift(int offset)
		{
			start += offset;
			end += offset;
		}
	}

	/// <summary>
	/// Logical index of the cursor range; current must hold the same data as the slot this index
	/// maps to.
	/// </summary>
	private int position;

	/// <summary>
	/// Highest addressable position; Fill, TryGetRange and NextBoundary treat the uncovered tail as
	/// running up to it.
	/// </summary>
	private int maxIndex;

	/// <summary>
	/// gapStart is the logical index where the unused slots begin, and gapLength is their number;
	/// logical indices at or above gapStart sit gapLength slots further right.
	/// </summary>
	private int gapStart;

	private int gapLength;

	/// <summary>
	/// Number of ranges in use, not counting gap slots.
	/// </summary>
	private int count;

	private CellFormat2 defaultValue;

	private Span current;

	private Span[] spans;

	/// <summary>
	/// When set, writing a value equal to the default uncovers the positions instead of storing a
	/// range for them.
	/// </summary>
	internal bool Coalescing;

	/// <summary>
	/// Used by CopyRangeFrom to pass each copied value through EnsureOwned.
	/// </summary>
	private CellFormat2.ItemThetaRecord record;

	/// <summary>
	/// Shared zero-length array, so an initialized map allocates only on its first insert.
	/// </summary>
	private static Span[] emptySpans = new Span[0];

	/// <summary>
	/// Plain binary search over logical indices that, unlike the indexer, leaves the cursor
	/// untouched. Example: with ranges 0..2 and 5..7 and index 6, middle 0 ends at 2, so low
	/// becomes 1; middle 1 holds 6 and its value is returned. With index 4 the search breaks and
	/// returns the default.
	/// </summary>
	internal CellFormat2 FindValue(int index)
	{
		int high = count - 1;
		if (high >= 0)
		{
			int low = 0;
			while (true)
			{
				int middle = (low + high) >> 1;
				int physical = ToPhysicalIndex(middle);
				if (index <= spans[physical].End())
				{
					if (index >= spans[physical].Start())
					{
						return spans[physical].Value();
					}
					if (middle <= low)
					{
						break;
					}
					high = middle - 1;
				}
				else
				{
					if (middle >= high)
					{
						break;
					}
					low = middle + 1;
				}
			}
		}
		return defaultValue;
	}

	internal CellFormat2 this[int index]
	{
		get
		{
			// Seek moves the cursor, so reading through this indexer changes the struct's state.
			if (!Seek(index))
			{
				return defaultValue;
			}
			return current.Value();
		}
		set
		{
			// With Coalescing on, storing the default is done by uncovering index, so it reads the
			// default with no range kept for it.
			if (Coalescing && defaultValue == value)
			{
				ApplyRange(index, index);
				return;
			}
			// The body runs unless the cursor is on the last range and index lies past its end;
			// that case takes the append path below. Branches that shrink a range for a null value
			// loop back, so the next pass can return.
			while (Position() != count - 1 || index <= current.End())
			{
				// index is uncovered. A null value means clearing, which already holds. Otherwise
				// Seek left the cursor on a neighbouring range, and the code tries to grow that
				// range or its neighbour by one before adding a new range.
				if (!Seek(index))
				{
					if (IsNull(value))
					{
						return;
					}
					if (count > 0)
					{
						// Example: current is 3..5 A, and writing A at 6 makes it 3..6; if the
						// next range starts at 7 with A, the two are merged.
						if (index == current.End() + 1 && current.Value() == value)
						{
							int newEnd = current.End() + 1;
							current.SetEnd(newEnd);
							spans[ToPhysicalIndex(Position())].SetEnd(newEnd);
							if (Position() + 1 < count)
							{
								int next = ToPhysicalIndex(Position() + 1);
								if (current.End() + 1 == spans[next].Start() && value == spans[next].Value())
								{
									MergeAdjacent();
								}
							}
							return;
						}
						// Mirror case: current grows down by one, then merges with the previous
						// range if they now touch.
						if (index == current.Start() - 1 && current.Value() == value)
						{
							int newStart = current.Start() - 1;
							current.SetStart(newStart);
							spans[ToPhysicalIndex(Position())].SetStart(newStart);
							if (Position() > 0)
							{
								int previous = ToPhysicalIndex(Position() - 1);
								if (current.Start() == spans[previous].End() + 1 && value == spans[previous].Value())
								{
									MergeAdjacent();
								}
							}
							return;
						}
						// Neither edge of the cursor range fits, so the range on index's other
						// side may take it: the next range by lowering its start, or, below, the
						// previous range by raising its end.
						if (Position() + 1 < count)
						{
							int next = ToPhysicalIndex(Position() + 1);
							if (index + 1 == spans[next].Start() && value == spans[next].Value())
							{
								spans[next].SetStart(spans[next].Start() - 1);
								return;
							}
						}
						if (Position() > 0)
						{
							int previous = ToPhysicalIndex(Position() - 1);
							if (index - 1 == spans[previous].End() && value == spans[previous].Value())
							{
								spans[previous].SetEnd(spans[previous].End() + 1);
								return;
							}
						}
					}
					// A new one-position range is added next to the cursor. The opened slot first
					// receives a copy of current, then the cursor moves to whichever slot lies on
					// index's side, and that slot is overwritten. Example: with ranges 0..2 and
					// 10..12 and the cursor on 10..12, writing at 5 gives 0..2, 5..5, 10..12.
					InsertSlots(1);
					if (Position() + 1 < Count())
					{
						spans[ToPhysicalIndex(Position() + 1)] = current;
					}
					// When count was 0 before the insert, there is no neighbour to step past.
					if (count != 1 && index > current.End())
					{
						SetPosition(Position() + 1);
					}
					current.SetEnd(index);
					current.SetStart(index);
					Retain(value);
					current.SetValue(value);
					spans[ToPhysicalIndex(Position())] = current;
					return;
				}
				// index is covered; writing the value it already holds changes nothing.
				if (current.Value() == value)
				{
					return;
				}
				// A one-position range either takes the new value and is merged with equal
				// neighbours, or is removed for null. The new value is retained before the old one
				// is dropped.
				if (current.Start() == current.End())
				{
					if (!IsNull(value))
					{
						Retain(value);
						Release(current.Value());
						current.SetValue(value);
						spans[ToPhysicalIndex(Position())].SetValue(value);
						MergeAdjacent();
						return;
					}
					RemoveCurrent();
					return;
				}
				// index is the first position of a longer range. If the previous range ends right
				// before it with the same value, that range takes index and the cursor moves to
				// it. Example: 0..2 B and 3..9 A, writing B at 3, gives 0..3 B and 4..9 A.
				if (index == current.Start())
				{
					if (Position() > 0)
					{
						int previous = ToPhysicalIndex(Position() - 1);
						if (spans[previous].End() + 1 == index && spans[previous].Value() == value)
						{
							int physical = ToPhysicalIndex(Position());
							SetPosition(Position() - 1);
							spans[physical].SetStart(spans[physical].Start() + 1);
							spans[previous].SetEnd(spans[previous].End() + 1);
							current = spans[previous];
							return;
						}
					}
					// Otherwise the range is split. The slot after the cursor takes index+1..end
					// with the old value, which keeps its single retain, and the cursor range
					// shrinks to index with the new value.
					if (!IsNull(value))
					{
						InsertSlots(1);
						SetSpanAt(Position() + 1, index + 1, current.End(), current.Value());
						current.SetEnd(index);
						Retain(value);
						current.SetValue(value);
						spans[ToPhysicalIndex(Position())] = current;
						return;
					}
					// For null, the range just loses its first position; the next pass finds index
					// uncovered and returns.
					int shrunkStart = current.Start() + 1;
					current.SetStart(shrunkStart);
					spans[ToPhysicalIndex(Position())].SetStart(shrunkStart);
					continue;
				}
				// index lies strictly inside the range. Example: 3..9 A with B written at 5 gives
				// 3..4 A, 5..5 B, 6..9 A. The old value now sits in two ranges, so it is retained
				// once more. With null the middle piece is left out, giving 3..4 A and 6..9 A.
				if (index != current.End())
				{
					if (!IsNull(value))
					{
						InsertSlots(2);
						spans[ToPhysicalIndex(Position())].SetEnd(index - 1);
						SetPosition(Position() + 1);
						SetSpanAt(Position() + 1, index + 1, current.End(), current.Value());
						Retain(current.Value());
						CheckSpan(Position() + 1);
						current.SetEnd(index);
						current.SetStart(index);
						Retain(value);
						current.SetValue(value);
						spans[ToPhysicalIndex(Position())] = current;
						return;
					}
					InsertSlots(1);
					spans[ToPhysicalIndex(Position())].SetEnd(index - 1);
					SetPosition(Position() + 1);
					current.SetStart(index + 1);
					spans[ToPhysicalIndex(Position())] = current;
					Retain(current.Value());
					CheckSpan(Position());
					return;
				}
				// index is the last position of a longer range, handled as a mirror of the start
				// case. It goes to the next range when that range starts right after with the same
				// value. Otherwise a one-position range is split off, or, for null, the last
				// position is dropped.
				if (Position() + 1 < count)
				{
					int next = ToPhysicalIndex(Position() + 1);
					if (spans[next].Start() - 1 == index && spans[next].Value() == value)
					{
						int physical = ToPhysicalIndex(Position());
						SetPosition(Position() + 1);
						spans[physical].SetEnd(spans[physical].End() - 1);
						spans[next].SetStart(spans[next].Start() - 1);
						current = spans[next];
						return;
					}
				}
				if (!IsNull(value))
				{
					InsertSlots(1);
					int physical = ToPhysicalIndex(Position());
					spans[physical].SetEnd(spans[physical].End() - 1);
					current.SetStart(index);
					Retain(value);
					current.SetValue(value);
					SetPosition(Position() + 1);
					spans[ToPhysicalIndex(Position())] = current;
					return;
				}
				int shrunkEnd = current.End() - 1;
				current.SetEnd(shrunkEnd);
				spans[ToPhysicalIndex(Position())].SetEnd(shrunkEnd);
			}
			// Append path: index lies past the last range, which grows by one when index touches
			// it with the same value.
			if (index == current.End() + 1 && value == current.Value())
			{
				int extendedEnd = current.End() + 1;
				current.SetEnd(extendedEnd);
				spans[ToPhysicalIndex(Position())].SetEnd(extendedEnd);
				return;
			}
			if (IsNull(value))
			{
				return;
			}
			// MoveGap puts the gap after every range, so physical and logical indices agree below
			// gapStart, and the new range is written at Position() without mapping.
			MoveGap(count, 1);
			count++;
			gapStart++;
			gapLength--;
			current.SetEnd(index);
			current.SetStart(index);
			current.SetValue(value);
			Retain(value);
			SetPosition(Position() + 1);
			spans[Position()] = current;
		}
	}

	/// <summary>
	/// The indexer's getter.
	/// </summary>
	internal CellFormat2 method_1(int index)
	{
		return this[index];
	}

	/// <summary>
	/// The indexer's setter.
	/// </summary>
	internal void method_2(int index, CellFormat2 value)
	{
		this[index] = value;
	}

	[SpecialName]
	internal int Count()
	{
		return count;
	}

	/// <summary>
	/// Makes value the new default while keeping every position's effective value. Ranges equal to
	/// value are dropped, and uncovered runs that read the old default become explicit ranges.
	/// Example: with maxIndex 9, default D and range 3..5 A, Fill(A) leaves 0..2 D and 6..9 D, with
	/// A as the default.
	/// </summary>
	internal void Fill(CellFormat2 value)
	{
		// value is already the default, so every position keeps its value.
		if (defaultValue == value)
		{
			return;
		}
		int nextStart = 0;
		int written = 0;
		List<Span> list = null;
		for (int i = 0; i < count; i++)
		{
			Span span = spans[ToPhysicalIndex(i)];
			if (span.Start() > nextStart)
			{
				AddSpan(nextStart, span.Start() - 1, defaultValue, value, ToPhysicalIndex(i), ref written, ref list);
			}
			AddSpan(span.Start(), span.End(), span.Value(), value, ToPhysicalIndex(i), ref written, ref list);
			nextStart = span.End() + 1;
		}
		if (nextStart <= MaxIndex())
		{
			// spans.Length - 1 is passed as the read slot, so the tail run is written in place
			// unless every slot is already written.
			AddSpan(nextStart, MaxIndex(), defaultValue, value, spans.Length - 1, ref written, ref list);
		}
		if (list != null)
		{
			spans = list.ToArray();
		}
		// Written ranges fill slots 0 to written-1, so the gap now runs from there to the end of
		// the array, and the cursor restarts at 0.
		gapStart = (count = written);
		gapLength = spans.Length - written;
		SetPosition(0);
		defaultValue = value;
		if (count != 0)
		{
			current = spans[0];
		}
	}

	/// <summary>
	/// Appends one range for Fill unless its value equals the new default. written counts the
	/// ranges already placed. Once it exceeds physical, the slot Fill is still reading, an in-place
	/// write could land on unread data, so the written prefix is copied into list and later ranges
	/// go there.
	/// </summary>
	internal void AddSpan(int start, int end, CellFormat2 value, CellFormat2 newDefault, int physical, ref int written, ref List<Span> list)
	{
		if (value == newDefault)
		{
			return;
		}
		if (written > physical && list == null)
		{
			list = new List<Span>(written + 1);
			for (int i = 0; i < written; i++)
			{
				list.Add(spans[i]);
			}
		}
		Span item = default(Span);
		item.SetStart(start);
		item.SetEnd(end);
		item.SetValue(value);
		if (list != null)
		{
			list.Add(item);
		}
		else
		{
			spans[written] = item;
		}
		written++;
	}

	[SpecialName]
	internal CellFormat2 DefaultValue()
	{
		return defaultValue;
	}

	/// <summary>
	/// The new value runs method_17 before the old one runs Drop, which matters when both are the
	/// same object.
	/// </summary>
	[SpecialName]
	internal void SetDefaultValue(CellFormat2 value)
	{
		RetainIfNotNull(value);
		ReleaseIfNotNull(DefaultValue());
		defaultValue = value;
	}

	/// <summary>
	/// Last covered position, or -1 when no range is stored.
	/// </summary>
	[SpecialName]
	internal int LastEnd()
	{
		if (count != 0)
		{
			return spans[ToPhysicalIndex(count - 1)].End();
		}
		return -1;
	}

	/// <summary>
	/// Returns MaxIndex, the highest addressable position, not the number of ranges.
	/// </summary>
	[SpecialName]
	internal int Length()
	{
		return MaxIndex();
	}

	/// <summary>
	/// Drops every range's value and the default, then keeps the array as one gap of full length.
	/// </summary>
	internal void Clear()
	{
		for (int i = 0; i < count; i++)
		{
			ReleaseSpan(ref spans[ToPhysicalIndex(i)]);
		}
		SetDefaultValue(null);
		current = default(Span);
		gapLength = 0;
		gapStart = 0;
		SetPosition(0);
		count = 0;
		if (spans != null)
		{
			gapLength = spans.Length;
		}
	}

	/// <summary>
	/// Uncovers start..end so those positions read the default, splitting, trimming or removing
	/// ranges as needed. Example: with 0..4 A and 6..9 B, clearing 3..7 cuts the first range to
	/// 0..2 and moves the cursor to 6..9. That range is not wholly inside, so it is trimmed to
	/// 8..9, and zero ranges are removed.
	/// </summary>
	internal void ApplyRange(int start, int end)
	{
		if (Count() != 0)
		{
			// A range that starts before start is cut to end at start-1. If it also reaches past
			// end, its tail end+1..end is split off first, and its value is retained for the
			// second range.
			if (Seek(start) && start > current.Start())
			{
				if (current.End() > end)
				{
					InsertSlots(1);
					Retain(current.Value());
					SetSpanAt(Position() + 1, end + 1, current.End(), current.Value());
					CheckSpan(Position() + 1);
				}
				current.SetEnd(start - 1);
				spans[ToPhysicalIndex(Position())].SetEnd(start - 1);
			}
			// Here the cursor range ends before start, so the first range to check is the next
			// one; with no next range there is nothing to clear.
			if (current.End() < start)
			{
				if (Position() + 1 == Count())
				{
					return;
				}
				SetPosition(Position() + 1);
				current = spans[ToPhysicalIndex(Position())];
			}
			int first = Position();
			int removed = 0;
			bool reachedLast = false;
			// Counts the ranges lying wholly inside start..end; the first one reaching past end
			// only loses its head.
			while (end >= current.End())
			{
				removed++;
				if (Position() + 1 >= Count())
				{
					reachedLast = true;
					break;
				}
				SetPosition(Position() + 1);
				current = spans[ToPhysicalIndex(Position())];
			}
			if (!reachedLast && end >= current.Start())
			{
				current.SetStart(end + 1);
				spans[ToPhysicalIndex(Position())].SetStart(end + 1);
			}
			// RemoveSpans also drops their values and merges neighbours that are left touching.
			RemoveSpans(first, removed);
		}
	}

	/// <summary>
	/// Folds the cursor range into the previous or next range while they touch and hold the same
	/// value. RemoveCurrent leaves the cursor on a remaining range, so the check repeats on that
	/// range until neither side matches.
	/// </summary>
	internal void MergeAdjacent()
	{
		while (true)
		{
			if (Position() > 0)
			{
				int previous = ToPhysicalIndex(Position() - 1);
				if (spans[previous].Value() == current.Value() && spans[previous].End() == current.Start() - 1)
				{
					spans[previous].SetEnd(current.End());
					RemoveCurrent();
					continue;
				}
			}
			if (Position() + 1 >= count)
			{
				break;
			}
			int next = ToPhysicalIndex(Position() + 1);
			if (spans[next].Value() != current.Value() || spans[next].Start() != current.End() + 1)
			{
				break;
			}
			spans[next].SetStart(current.Start());
			RemoveCurrent();
		}
	}

	/// <summary>
	/// Returns a map with its own array, filled by CopyFrom.
	/// </summary>
	internal RangeMap Clone()
	{
		RangeMap result = default(RangeMap);
		result.CopyFrom(ref this);
		return result;
	}

	/// <summary>
	/// Copies source's ranges in logical order into a gap-free array of exactly source.Count()
	/// slots. Each copied value runs method_17, as Retain does for a newly stored range.
	/// </summary>
	internal void CopyFrom(ref RangeMap source)
	{
		SetMaxIndex(source.MaxIndex());
		spans = new Span[source.Count()];
		gapLength = 0;
		gapStart = spans.Length;
		count = spans.Length;
		record = source.record;
		SetDefaultValue(source.DefaultValue());
		for (int i = 0; i < spans.Length; i++)
		{
			spans[i] = source.spans[source.ToPhysicalIndex(i)];
			spans[i].Value().method_17();
		}
		if (Count() != 0)
		{
			current = spans[0];
		}
	}

	/// <summary>
	/// Copies formats of source positions sourceStart..sourceEnd onto targetStart..targetEnd,
	/// repeating the source when the target is longer. Example: source 0..1 onto target 0..4 writes
	/// the pattern a b a b a. Each value goes through record.EnsureOwned before it is stored.
	/// </summary>
	internal void CopyRangeFrom(ref RangeMap source, int sourceStart, int sourceEnd, int targetStart, int targetEnd)
	{
		// Each pass copies one run that reads a single value in source: the rest of a source
		// range, or the uncovered stretch up to the next source range. The run is cut at sourceEnd
		// and at the room left in the target. Source's cursor moves too, since source is passed by
		// ref.
		int sourceIndex = sourceStart;
		while (targetStart <= targetEnd)
		{
			int next;
			CellFormat2 value;
			if (source.Seek(sourceIndex))
			{
				next = Math.Min(sourceEnd + 1, source.current.End() + 1);
				value = source.current.Value();
			}
			else
			{
				// AdvanceTo turns next into the start of the next source range, which ends the
				// default stretch; without one, the stretch runs to sourceEnd.
				next = sourceIndex;
				if (source.AdvanceTo(ref next))
				{
					if (next > sourceEnd)
					{
						next = sourceEnd + 1;
					}
				}
				else
				{
					next = sourceEnd + 1;
				}
				value = source.defaultValue;
			}
			// Clips the run to what the target still needs. Example: with source default d and
			// range 2..5 X, copying 0..3 onto 10..13 sends 0..1 (d) to 10..11, then 2..3 (X) to
			// 12..13.
			if (next - sourceIndex > targetEnd - targetStart + 1)
			{
				next = sourceIndex + targetEnd - targetStart + 1;
			}
			int length = next - sourceIndex;
			if (value != null)
			{
				value = record.EnsureOwned(value);
			}
			// A value equal to this map's default is written by uncovering, so no range holding
			// the default is stored.
			if (value != defaultValue)
			{
				SetRange(targetStart, targetStart + length - 1, value);
			}
			else
			{
				ApplyRange(targetStart, targetStart + length - 1);
			}
			targetStart += length;
			if ((sourceIndex = next) > sourceEnd)
			{
				sourceIndex = sourceStart;
			}
		}
	}

	/// <summary>
	/// Removes length positions starting at index and moves every later range down by length. A
	/// range containing index loses the removed part of its tail, and ranges inside the removed
	/// stretch vanish. Example: 0..4 A and 8..9 B with InsertGap(2, 3) leave 0..1 A and 5..6 B.
	/// </summary>
	internal void InsertGap(int index, int length)
	{
		if (Seek(index))
		{
			if (current.Start() < index)
			{
				int cutEnd = current.End() - length;
				if (cutEnd < index - 1)
				{
					cutEnd = index - 1;
				}
				current.SetEnd(cutEnd);
				spans[ToPhysicalIndex(Position())] = current;
				if (Position() + 1 == Count())
				{
					return;
				}
				SetPosition(Position() + 1);
				current = spans[ToPhysicalIndex(Position())];
			}
		}
		else
		{
			if (Count() == 0)
			{
				return;
			}
			// index is uncovered; if the cursor range lies before it, the work starts from the
			// next range.
			if (current.End() < index)
			{
				if (Position() + 1 == Count())
				{
					return;
				}
				SetPosition(Position() + 1);
				current = spans[ToPhysicalIndex(Position())];
			}
		}
		MoveGap(Position(), 0);
		bool hasNext;
		do
		{
			// hasNext is taken before the step, because RemoveCurrent changes count and the
			// cursor.
			hasNext = Position() + 1 < Count();
			int start = current.Start() - length;
			int end = current.End() - length;
			// A start that falls into the removed stretch is raised to index. A range left with
			// start > end lay wholly inside the stretch and is removed. A moved range that touches
			// an equal previous range is folded into it.
			if (start < index)
			{
				start = index;
			}
			if (start <= end)
			{
				if (Position() != 0 && spans[ToPhysicalIndex(Position() - 1)].End() + 1 >= start && spans[ToPhysicalIndex(Position() - 1)].Value() == current.Value())
				{
					spans[ToPhysicalIndex(Position() - 1)].SetEnd(end);
					RemoveCurrent();
				}
				else
				{
					current.SetStart(start);
					current.SetEnd(end);
					spans[ToPhysicalIndex(Position())] = current;
					if (hasNext)
					{
						SetPosition(Position() + 1);
						current = spans[ToPhysicalIndex(Position())];
					}
				}
			}
			else
			{
				RemoveCurrent();
			}
		}
		while (hasNext);
		// Clamps the cursor back onto a range after removals at the end.
		if (Position() >= Count())
		{
			if (Count() != 0)
			{
				SetPosition(Count() - 1);
				current = spans[ToPhysicalIndex(Position())];
				return;
			}
			current = default(Span);
			SetPosition(0);
		}
	}

	/// <summary>
	/// Reloads current from the array, clamping position to the last range; used after slots are
	/// edited without going through current.
	/// </summary>
	internal void SyncCurrent()
	{
		if (Count() != 0)
		{
			if (Position() >= Count())
			{
				SetPosition(Count() - 1);
			}
			current = spans[ToPhysicalIndex(Position())];
		}
		else
		{
			SetPosition(0);
			current = default(Span);
		}
	}

	/// <summary>
	/// Finds the largest single-value run through index: the covering range, or the uncovered
	/// stretch between the ranges around it. That stretch is read from the cursor that a failed
	/// Seek leaves beside index. Example: with ranges 0..2 and 6..8, index 4 gives 3..5 with the
	/// default.
	/// </summary>
	internal bool TryGetRange(int index, out int start, out int end, out CellFormat2 value)
	{
		if (Seek(index))
		{
			start = current.Start();
			end = current.End();
			value = current.Value();
			return true;
		}
		start = 0;
		end = MaxIndex();
		value = DefaultValue();
		if (Count() != 0)
		{
			if (index < current.Start())
			{
				end = current.Start() - 1;
				if (Position() != 0)
				{
					start = spans[ToPhysicalIndex(Position() - 1)].End() + 1;
				}
			}
			else
			{
				start = current.End() + 1;
				if (Position() + 1 < Count())
				{
					end = spans[ToPhysicalIndex(Position() + 1)].Start() - 1;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Works like TryGetRange but with a cursor the caller holds in spanIndex and span, so this
	/// map's own cursor is not moved. When any range exists, spanIndex must name one of them on
	/// entry. On a miss, span becomes the uncovered run around index, with the default.
	/// </summary>
	internal bool TryGetSpan(int index, ref int spanIndex, ref Span span)
	{
		if (SeekFrom(index, ref spanIndex, ref span))
		{
			return true;
		}
		if (Count() != 0)
		{
			if (index < span.Start())
			{
				span = new Span((spanIndex != 0) ? (spans[ToPhysicalIndex(spanIndex - 1)].End() + 1) : 0, span.Start() - 1, DefaultValue());
			}
			else
			{
				span = new Span(span.End() + 1, (spanIndex + 1 < Count()) ? (spans[ToPhysicalIndex(spanIndex + 1)].Start() - 1) : MaxIndex(), DefaultValue());
			}
		}
		else
		{
			span = new Span(0, MaxIndex(), DefaultValue());
		}
		return false;
	}

	internal int GetSpanEnd(CellFormat2 value)
	{
		return current.End();
	}

	/// <summary>
	/// Moves index to the start of the next range: the one after the range covering index, or the
	/// first range beyond an uncovered index. Returns false, leaving index unchanged, when no range
	/// lies ahead.
	/// </summary>
	internal bool AdvanceTo(ref int index)
	{
		if (Seek(index))
		{
			if (Position() + 1 < count)
			{
				SetPosition(Position() + 1);
				current = spans[ToPhysicalIndex(Position())];
				index = current.Start();
				return true;
			}
			return false;
		}
		if (index > current.End() && Position() + 1 < count)
		{
			SetPosition(Position() + 1);
			current = spans[ToPhysicalIndex(Position())];
		}
		if (current.Start() > index)
		{
			index = current.Start();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns the first position after index where coverage changes: one past the covering range,
	/// the start of the next range, or MaxIndex + 1 when no range follows. Example: with ranges
	/// 0..2 and 6..8, index 1 gives 3, index 4 gives 6, and index 9 gives MaxIndex + 1.
	/// </summary>
	internal int NextBoundary(int index)
	{
		if (Seek(index))
		{
			return current.End() + 1;
		}
		if (index > current.End())
		{
			if (Position() + 1 < count)
			{
				SetPosition(Position() + 1);
				current = spans[ToPhysicalIndex(Position())];
				return current.Start();
			}
		}
		else if (Position() < count)
		{
			return current.Start();
		}
		return MaxIndex() + 1;
	}

	/// <summary>
	/// The raw array, gap slots included; logical indices below Count() must be read through
	/// ToPhysicalIndex.
	/// </summary>
	[SpecialName]
	internal Span[] Spans()
	{
		return spans;
	}

	/// <summary>
	/// Widens start..end to take in the first and last ranges; with no ranges, both stay.
	/// </summary>
	internal void ExpandBounds(ref int start, ref int end)
	{
		if (count != 0)
		{
			int bound;
			if ((bound = spans[ToPhysicalIndex(0)].Start()) < start)
			{
				start = bound;
			}
			if ((bound = spans[ToPhysicalIndex(count - 1)].End()) > end)
			{
				end = bound;
			}
		}
	}

	/// <summary>
	/// Widens start..end to run from the first to the last range whose value's method_24 returns
	/// true. Returns false, leaving both unchanged, when no range qualifies.
	/// </summary>
	internal bool TryExpandBounds(ref int start, ref int end)
	{
		int first = 0;
		for (int last = count - 1; first <= last; first++)
		{
			if (spans[ToPhysicalIndex(first)].Value().method_24())
			{
				while (last > first && !spans[ToPhysicalIndex(last)].Value().method_24())
				{
					last--;
				}
				int bound;
				if ((bound = spans[ToPhysicalIndex(first)].Start()) < start)
				{
					start = bound;
				}
				if ((bound = spans[ToPhysicalIndex(last)].End()) > end)
				{
					end = bound;
				}
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Widens start..end from the first to the last range whose value differs from the default. The
	/// backward scan stops no lower than that first range, which itself qualifies.
	/// </summary>
	internal void ExpandToValue(ref int start, ref int end)
	{
		int index = 0;
		for (; index < count; index++)
		{
			Span span = spans[ToPhysicalIndex(index)];
			if (span.Value() != defaultValue)
			{
				int bound;
				if ((bound = span.Start()) < start)
				{
					start = bound;
				}
				for (int last = count - 1; last >= index; last--)
				{
					span = spans[ToPhysicalIndex(last)];
					if (span.Value() != defaultValue)
					{
						break;
					}
				}
				if ((bound = span.End()) > end)
				{
					end = bound;
				}
				break;
			}
		}
	}

	/// <summary>
	/// Resets to an empty map. The default goes through SetDefaultValue, so method_17 runs on it,
	/// and any previous default runs Drop.
	/// </summary>
	internal void Initialize(CellFormat2.ItemThetaRecord newRecord, CellFormat2 value, int newMaxIndex)
	{
		record = newRecord;
		SetDefaultValue(value);
		SetMaxIndex(newMaxIndex);
		spans = emptySpans;
		SetPosition(0);
		count = (gapLength = (gapStart = 0));
		current = default(Span);
	}

	/// <summary>
	/// Moves ranges at or after index by offset; a range that contains index grows at its end
	/// instead of moving its start. Ranges pushed past MaxIndex are clipped: the one still starting
	/// inside is cut at MaxIndex, and later ones are removed. Example: with maxIndex 9, ranges 2..4
	/// A and 7..8 B, ShiftRanges(3, 2) gives 2..6 A and 9..9 B.
	/// </summary>
	internal void ShiftRanges(int index, int offset)
	{
		Span[] array = spans;
		if (index > MaxIndex())
		{
			return;
		}
		if (!Seek(index))
		{
			if (Count() == 0)
			{
				return;
			}
			if (index > current.End())
			{
				if (Position() + 1 == Count())
				{
					return;
				}
				SetPosition(Position() + 1);
				current = array[ToPhysicalIndex(Position())];
			}
		}
		int spanIndex = Position();
		int physical = ToPhysicalIndex(spanIndex);
		if (current.Start() >= index)
		{
			current.SetStart(current.Start() + offset);
		}
		int end = current.End() + offset;
		array[physical].SetStart(current.Start());
		array[physical].SetEnd(end);
		// Walks physical slots directly, jumping over the gap when the next slot is gapStart. It
		// stops once a range ends past MaxIndex, since the ranges after it lie further out.
		while (end <= MaxIndex())
		{
			if (++spanIndex >= Count())
			{
				break;
			}
			if (++physical == gapStart)
			{
				physical += gapLength;
			}
			array[physical].SetStart(array[physical].Start() + offset);
			end = array[physical].End() + offset;
			array[physical].SetEnd(end);
		}
		if (end > MaxIndex())
		{
			if (array[physical].Start() <= MaxIndex())
			{
				array[physical].SetEnd(MaxIndex());
				spanIndex++;
			}
			if (spanIndex < Count())
			{
				RemoveSpans(spanIndex, Count() - spanIndex);
			}
		}
		// The cursor range was updated fully only in the array, so current is reloaded.
		SyncCurrent();
	}

	/// <summary>
	/// Opens length positions at index. The new positions take the format the previous position has
	/// after WithoutBordersOf, or stay default when that position has none.
	/// </summary>
	internal void InsertSpan(int index, int length, CellFormat2.ItemThetaRecord source, CellFormat2 value)
	{
		// After the shift, a range that held both index-1 and index spans the new positions too;
		// SetRange then rewrites them with the derived value. When index-1 is uncovered,
		// ApplyRange clears them. At index 0 they keep what the shift left.
		ShiftRanges(index, length);
		if (index > 0)
		{
			if (Seek(index - 1))
			{
				CellFormat2 inherited = current.Value().WithoutBordersOf(value);
				SetRange(index, index + length - 1, inherited);
			}
			else
			{
				ApplyRange(index, index + length - 1);
			}
		}
	}

	internal bool IsEmpty()
	{
		if (Count() != 0)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// True when first..last lies inside one single-value run, covered or not, as TryGetRange finds
	/// it.
	/// </summary>
	internal bool ContainsRange(int first, int last)
	{
		int start;
		int end;
		CellFormat2 value;
		TryGetRange(first, out start, out end, out value);
		if (start <= first && end >= last)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns false only when ranges touching end to end, starting with the one covering start,
	/// reach end; any uncovered position in start..end gives true. Example: with ranges 0..3 and
	/// 4..6, 2..5 gives false and 2..8 gives true.
	/// </summary>
	internal bool IsRangeFree(int start, int end)
	{
		if (Count() != 0 && Seek(start))
		{
			int spanIndex = Position();
			int physical = ToPhysicalIndex(spanIndex);
			do
			{
				if ((start = spans[physical].End() + 1) > end)
				{
					return false;
				}
				if ((spanIndex = spanIndex + 1) == Count())
				{
					break;
				}
				physical = ToPhysicalIndex(spanIndex);
			}
			while (start == spans[physical].Start());
		}
		return true;
	}

	/// <summary>
	/// Returns the first uncovered position from start on, hopping from range to range, or end + 1
	/// when start..end is fully covered.
	/// </summary>
	internal int FirstFreeIndex(int start, int end)
	{
		if (Count() != 0)
		{
			while (Seek(start))
			{
				start = current.End() + 1;
				if (start > end)
				{
					return end + 1;
				}
			}
		}
		return start;
	}

	/// <summary>
	/// Writes value only into the uncovered parts of start..end, leaving existing ranges alone.
	/// Example: with only range 3..4 X stored, FillRange(0, 6, V) writes 0..2, then 5..6.
	/// </summary>
	internal void FillRange(int start, int end, CellFormat2 value)
	{
		do
		{
			int free = FirstFreeIndex(start, end);
			if (free > end)
			{
				break;
			}
			int boundary = NextBoundary(free);
			boundary = Math.Min(boundary - 1, end);
			SetRange(free, boundary, value);
			start = boundary + 1;
		}
		while (start <= end);
	}

	/// <summary>
	/// True when no position in start..end is covered: start must be uncovered, and the next range
	/// must begin after end.
	/// </summary>
	internal bool CanFit(int start, int end)
	{
		if (Count() != 0)
		{
			if (Seek(start))
			{
				return false;
			}
			if (start > current.End())
			{
				if (Position() + 1 < Count())
				{
					return end < spans[ToPhysicalIndex(Position() + 1)].Start();
				}
				return true;
			}
			return end < current.Start();
		}
		return true;
	}

	/// <summary>
	/// Writes value over start..end. The indexer handles start, then that range is stretched to
	/// end; ranges it swallows are removed, and a partly covered one keeps only its tail. Example:
	/// with 0..1 A, 4..5 B and 7..9 C, SetRange(2, 7, A) gives 0..7 A and 8..9 C.
	/// </summary>
	internal void SetRange(int start, int end, CellFormat2 value)
	{
		if (Coalescing && defaultValue == value)
		{
			ApplyRange(start, end);
			return;
		}
		if (IsNull(value))
		{
			ApplyRange(start, end);
			return;
		}
		this[start] = value;
		// The indexer may have merged start into a neighbour, so the covering range is looked up
		// again.
		Seek(start);
		if (end <= current.End())
		{
			return;
		}
		current.SetEnd(end);
		spans[ToPhysicalIndex(Position())].SetEnd(end);
		if (Position() + 1 == Count())
		{
			return;
		}
		SetPosition(Position() + 1);
		current = spans[ToPhysicalIndex(Position())];
		int first = Position();
		int removed = 0;
		bool reachedLast = false;
		while (end >= current.End())
		{
			removed++;
			if (Position() + 1 >= Count())
			{
				reachedLast = true;
				break;
			}
			SetPosition(Position() + 1);
			current = spans[ToPhysicalIndex(Position())];
		}
		if (!reachedLast && end >= current.Start())
		{
			current.SetStart(end + 1);
			spans[ToPhysicalIndex(Position())].SetStart(end + 1);
		}
		RemoveSpans(first, removed);
	}

	/// <summary>
	/// Overwrites the value of the whole range containing index, not only index, then merges it
	/// with equal neighbours. Seek is skipped when the cursor range already starts at index.
	/// </summary>
	internal void SetValueAt(int index, int end, CellFormat2 value)
	{
		if (index != current.Start())
		{
			Seek(index);
		}
		spans[ToPhysicalIndex(Position())].SetValue(value);
		current.SetValue(value);
		MergeAdjacent();
	}

	/// <summary>
	/// Clips end to the run through index, covered or not. The range holding index is then
	/// stretched to end, and index comes back as end.
	/// </summary>
	internal void SetSpanValue(ref int index, int end, CellFormat2 value)
	{
		if (count != 0)
		{
			if (Seek(index))
			{
				end = Math.Min(end, current.End());
			}
			else if (index < current.Start())
			{
				end = Math.Min(end, current.Start() - 1);
			}
			else if (Position() + 1 < count)
			{
				end = Math.Min(end, spans[ToPhysicalIndex(Position() + 1)].Start() - 1);
			}
		}
		this[index] = value;
		if (index >= end)
		{
			return;
		}
		index = end;
		if (end > current.End())
		{
			current.SetEnd(end);
			spans[ToPhysicalIndex(Position())].SetEnd(end);
			if (Position() + 1 < count)
			{
				int nextStart = spans[ToPhysicalIndex(Position() + 1)].Start();
				if (end + 1 >= nextStart)
				{
					if (end >= nextStart)
					{
						spans[ToPhysicalIndex(Position() + 1)].SetStart(end + 1);
						if (end >= spans[ToPhysicalIndex(Position() + 1)].End())
						{
							SetPosition(Position() + 1);
							current = spans[ToPhysicalIndex(Position())];
							RemoveCurrent();
						}
					}
					MergeAdjacent();
				}
			}
		}
	}

	/// <summary>
	/// Writes only when value differs from the default; writing the default here changes nothing,
	/// even at a covered index.
	/// </summary>
	internal void SetDefault(int index, CellFormat2 value)
	{
		if (value != defaultValue)
		{
			this[index] = value;
		}
	}

	internal void Retain(CellFormat2 value)
	{
		value.method_17();
	}

	internal void RetainIfNotNull(CellFormat2 value)
	{
		if (value != null)
		{
			value.method_17();
		}
	}

	internal void ReleaseIfNotNull(CellFormat2 value)
	{
		if (value != null)
		{
			value.Drop();
		}
	}

	/// <summary>
	/// Grows the array when count + extra slots do not fit. The new length is the larger of count +
	/// extra and one and a half times count capped at MaxIndex + 1. Slots before the gap keep their
	/// place and those after it move to the end, so the gap widens by the growth. Example: with 4
	/// full slots, extra 1 and MaxIndex 100, the new length is max(5, min(6, 101)) = 6.
	/// </summary>
	private void EnsureCapacity(int extra)
	{
		if (count + extra > spans.Length)
		{
			Span[] array = new Span[Math.Max(count + extra, Math.Min(count * 3 / 2, MaxIndex() + 1))];
			int growth = array.Length - spans.Length;
			ArrayUtil.CopyElements(spans, array, gapStart);
			int tail = count - gapStart;
			if (tail != 0)
			{
				ArrayUtil.CopyElementsAt(spans, gapStart + gapLength, array, array.Length - tail, tail);
			}
			spans = array;
			gapLength += growth;
		}
	}

	private void CheckSpan(int spanIndex)
	{
	}

	/// <summary>
	/// Maps a logical range index to its array slot. Example: with gapStart 2 and gapLength 3,
	/// index 1 stays 1 and index 2 becomes 5.
	/// </summary>
	internal int ToPhysicalIndex(int spanIndex)
	{
		if (spanIndex >= gapStart)
		{
			return spanIndex + gapLength;
		}
		return spanIndex;
	}

	/// <summary>
	/// Finds the range covering index, starting from the cursor. It first tests the cursor and its
	/// neighbour toward index, so stepping through positions in order rarely needs a binary search,
	/// then narrows low..high around the cursor. On a miss, the cursor stays on the last range
	/// examined, next to index. Example: with ranges 0..2 and 5..7 and the cursor on 0..2, Seek(6)
	/// steps to 5..7 and returns true; Seek(4) stops on 5..7 and returns false.
	/// </summary>
	private bool Seek(int index)
	{
		int high = count - 1;
		if (high >= 0)
		{
			int low = 0;
			while (true)
			{
				if (index <= current.End())
				{
					if (index >= current.Start())
					{
						return true;
					}
					if (Position() > 0)
					{
						SetPosition(Position() - 1);
						current = spans[ToPhysicalIndex(Position())];
						if (index >= current.Start())
						{
							return index <= current.End();
						}
					}
					high = Position() - 1;
				}
				else
				{
					if (Position() + 1 < count)
					{
						SetPosition(Position() + 1);
						current = spans[ToPhysicalIndex(Position())];
						if (index <= current.End())
						{
							return index >= current.Start();
						}
					}
					low = Position() + 1;
				}
				if (low > high)
				{
					return false;
				}
				SetPosition((low + high) / 2);
				current = spans[ToPhysicalIndex(Position())];
			}
		}
		return false;
	}

	/// <summary>
	/// Runs the same search as Seek, but on the caller's spanIndex and span, leaving this map's
	/// cursor alone.
	/// </summary>
	private bool SeekFrom(int index, ref int spanIndex, ref Span span)
	{
		int high = count - 1;
		if (high >= 0)
		{
			int low = 0;
			span = spans[ToPhysicalIndex(spanIndex)];
			while (true)
			{
				if (index <= span.End())
				{
					if (index >= span.Start())
					{
						return true;
					}
					if (spanIndex > 0)
					{
						spanIndex--;
						span = spans[ToPhysicalIndex(spanIndex)];
						if (index >= span.Start())
						{
							return index <= span.End();
						}
					}
					high = spanIndex - 1;
				}
				else
				{
					if (spanIndex + 1 < count)
					{
						spanIndex++;
						span = spans[ToPhysicalIndex(spanIndex)];
						if (index <= span.End())
						{
							return index >= span.Start();
						}
					}
					low = spanIndex + 1;
				}
				if (low > high)
				{
					return false;
				}
				spanIndex = (low + high) / 2;
				span = spans[ToPhysicalIndex(spanIndex)];
			}
		}
		return false;
	}

	private void SetSpanAt(int spanIndex, int start, int end, CellFormat2 value)
	{
		spans[ToPhysicalIndex(spanIndex)] = new Span(start, end, value);
	}

	/// <summary>
	/// Opens slots logical entries right after the cursor by moving the gap there and taking the
	/// slots from its front; when the cursor is at Count(), only capacity is ensured. The new slots
	/// hold no meaningful range until the caller writes them.
	/// </summary>
	private void InsertSlots(int slots)
	{
		if (Position() == Count())
		{
			EnsureCapacity(slots);
		}
		else
		{
			MoveGap(Position() + 1, slots);
		}
		count += slots;
		gapStart += slots;
		gapLength -= slots;
	}

	/// <summary>
	/// Ensures room for extra more slots, then slides ranges across the gap so it begins at logical
	/// index target. Moved-from slots have their value set to null, so a value stays referenced
	/// only from its live slot. With gapLength 0, only gapStart changes, since every slot already
	/// sits at its logical index.
	/// </summary>
	private void MoveGap(int target, int extra)
	{
		EnsureCapacity(extra);
		if (gapStart != target)
		{
			if (gapLength != 0)
			{
				if (target < gapStart)
				{
					int moved = gapStart - target;
					while (moved-- != 0)
					{
						spans[target + gapLength + moved] = spans[target + moved];
						spans[target + moved].SetValue(null);
					}
				}
				else
				{
					int moved = target - gapStart;
					for (int i = 0; i < moved; i++)
					{
						spans[gapStart + i] = spans[gapStart + gapLength + i];
						spans[gapStart + gapLength + i].SetValue(null);
					}
				}
			}
			gapStart = target;
		}
	}

	private bool IsNull(CellFormat2 value)
	{
		return value == null;
	}

	/// <summary>
	/// Moves every range by offset, with no clipping to MaxIndex.
	/// </summary>
	internal void ShiftAll(int offset)
	{
		for (int i = 0; i < count; i++)
		{
			spans[ToPhysicalIndex(i)].Shift(offset);
		}
	}

	/// <summary>
	/// Runs Drop on the value and clears the slot's reference to it.
	/// </summary>
	internal void ReleaseSpan(ref Span span)
	{
		span.Value().Drop();
		span.SetValue(null);
	}

	internal void Release(CellFormat2 value)
	{
		value.Drop();
	}

	/// <summary>
	/// Removes the cursor range by dropping its value and turning its slot into part of the gap.
	/// The cursor keeps its logical index, which now holds the following range, or steps back one
	/// when the last range was removed.
	/// </summary>
	private void RemoveCurrent()
	{
		ReleaseSpan(ref spans[ToPhysicalIndex(Position())]);
		if (Position() + 1 < count)
		{
			if (Position() < gapStart - 1)
			{
				MoveGap(Position() + 1, 0);
			}
			else if (Position() > gapStart)
			{
				MoveGap(Position(), 0);
			}
			gapStart = Position();
		}
		else
		{
			MoveGap(Position() + 1, 0);
			gapStart--;
			if (Position() != 0)
			{
				int index = Position();
				SetPosition(index - 1);
			}
		}
		count--;
		gapLength++;
		if (count != 0)
		{
			current = spans[ToPhysicalIndex(Position())];
			return;
		}
		current = default(Span);
		SetPosition(0);
	}

	/// <summary>
	/// Removes removed ranges starting at logical index first. Their values are dropped, and the
	/// gap is moved so those slots border it and it absorbs them. The cursor is then set on first,
	/// or on the last range when first is past the end, and equal neighbours are merged.
	/// </summary>
	private void RemoveSpans(int first, int removed)
	{
		for (int i = 0; i < removed; i++)
		{
			ReleaseSpan(ref spans[ToPhysicalIndex(first + i)]);
		}
		if (first < gapStart)
		{
			MoveGap(first + removed, 0);
		}
		else if (first > gapStart)
		{
			MoveGap(first, 0);
		}
		gapStart = first;
		count -= removed;
		gapLength += removed;
		if (Count() == 0)
		{
			current = default(Span);
			SetPosition(0);
			return;
		}
		SetPosition(first);
		if (Position() == Count())
		{
			SetPosition(Count() - 1);
		}
		current = spans[ToPhysicalIndex(Position())];
		MergeAdjacent();
	}

	[SpecialName]
	private int Position()
	{
		return position;
	}

	[SpecialName]
	private void SetPosition(int value)
	{
		position = value;
	}

	[SpecialName]
	private int MaxIndex()
	{
		return maxIndex;
	}

	[SpecialName]
	private void SetMaxIndex(int value)
	{
		maxIndex = value;
	}
}
