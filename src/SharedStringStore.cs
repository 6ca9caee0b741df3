/*
 * Manages contiguous ranges inside one array. Slots below top are either in use or listed as free,
 * and slots from top to the end of the array are unused. Freed ranges are kept in freeRanges
 * sorted by start, with touching ranges merged. Allocation takes room past top first, then the
 * first free range that is large enough, and only then grows the array to about 7/4 of the used
 * size, capped by the limit from U. The growth mode is static for each T and U pair: zero clears
 * released slots and uses plain copies, while nonzero picks an unrolled copy. When an IArraySearch
 * is given, growth repacks the live data into a new array and drops the free list.
 */
using System;
using System.Collections;

internal struct SharedStringStore<T, U> where U: struct, ICountable
{
	#region Private Data
	/// <summary>
	/// Shared by every store with the same T and U; SetGrowthMode changes it for all of them.
	/// </summary>
	private static int growthMode = 0;
	private static U sizeLimit = new U();
	internal T[] items;
	private static readonly T[] emptyItems = new T[0];
	/// <summary>
	/// Passed as the position when no existing range is tracked through growth.
	/// </summary>
	private static int noPosition = -1;
	private Range2[] freeRanges;
	private int freeRangeCount;
	/// <summary>
	/// Index just past the used area. Slots from here to items.Length are free but are not listed
	/// in freeRanges.
	/// </summary>
	private int top;
	#endregion


	#region Nested Types
	internal class DelegateAdapter : IArraySearch
	{
		#region Private Data
		private CopyRangeHandler handler;
		#endregion

		#region Public Methods
		int IArraySearch.CopyInto<V>(V[] target, int offset, int position, ref int newPosition, int count) 
		{
			// The cast only succeeds when V is T.
			return handler((T[])(object)target, offset, position, ref newPosition, count);
		}
		#endregion

		#region Instance Constructor
		internal DelegateAdapter(CopyRangeHandler handler)
		{
			this.handler = handler;
		}
		#endregion
	}

	internal delegate int CopyRangeHandler(T[] target, int offset, int position, ref int newPosition, int count);

	/// <summary>
	/// Range2 represents a range from start to end inclusive.
	/// </summary>
	private struct Range2
	{
		#region Internal Data
		internal int start;
		internal int end;
		#endregion

		#region Public Methods
		internal int Length()
		{
			return this.end - this.start + 1;
		}
		#endregion

		#region Instance Constructor
		internal Range2(int start, int end)
		{
			this.start = start;
			this.end = end;
		}
		#endregion

		#region Internal Methods
		internal void SetEnd(int end)
		{
			this.end = end;
		}

		internal void SetStart(int start)
		{
			this.start = start;
		}
		#endregion
	}
	#endregion

	#region Public Methods
	internal System.Collections.BitArray ToBitArray()
	{
		// Free slots are marked true: length 10, top 7 and free range 2..3 give bits 2, 3, 7, 8
		// and 9.
		BitArray bitArray = new BitArray(items.Length);
		for (int i = 0; i < freeRangeCount; i++)
		{
			Range2 range = freeRanges[i];
			for (int j = range.start; j <= range.end; j++)
				bitArray[j] = true;
		}
		for (int n = top; n < items.Length; n++)
			bitArray[n] = true;
		return bitArray;
	}
	#endregion

	#region Internal Methods
	internal static bool IsGrowthDisabled()
	{
		return growthMode == 0;
	}

	internal static int GetGrowthMode()
	{
		return growthMode;
	}

	internal static int GetMaxGrowth()
	{
		return sizeLimit.GetLimit();
	}

	internal static void SetGrowthMode(int mode)
	{
		growthMode = mode;
	}
	#endregion

	#region Internal Methods
	internal T this[int index]
	{
		get
		{
			return items[index];
		}
		set
		{
			this.items[index] = value;
		}
	}
	#endregion

	internal int MoveRange(ref int source, ref int count, T[] target, int targetIndex, int position, ref int newPosition, int total)
	{
		CopyItems(this.items, source, target, targetIndex, count);
		int result = targetIndex + count;
		// When the tracked range itself moves, its new index is recorded and total slots are
		// reserved for it instead of count. For example, targetIndex 10, count 4 and total 6
		// return 16.
		if (position == source)
		{
			newPosition = targetIndex;
			result += total - count;
		}
		source = targetIndex;
		return result;
	}
	
	internal void Reset()
	{
		this.items = emptyItems;
		this.freeRanges = null;
		this.freeRangeCount = 0;
		this.top = 0;
	}

	internal int Allocate(int count, IArraySearch search)
	{
		return this.AllocateCore(count, 0, ref noPosition, search);
	}

	private int AllocateCore(int count, int existing, ref int position, IArraySearch search)
	{
		if ((this.top + count) > this.items.Length)
		{
			Range2[] ranges = this.freeRanges;
			int rangeCount = this.freeRangeCount;
			int found = rangeCount;
			int slack = 0x7fffffff;
			int available = this.items.Length - this.top;
			// First fit: any range with room beats the starting slack, so the loop stops at the
			// first one found.
			for (int i = 0; i < rangeCount; i++)
			{
				int length = ranges[i].Length();
				// available sums only the ranges scanned so far, but it covers all of them
				// whenever control reaches GrowStorage.
				available += length;
				int rest = length - count;
				if ((rest >= 0) && (rest < slack))
				{
					slack = rest;
					found = i;
					break;
				}
			}
			if (found < rangeCount)
			{
				int start = ranges[found].start;
				// An exact fit removes the free range; otherwise its front part is taken.
				if (slack == 0)
				{
					RemoveFreeRange(found);
				}
				else
				{
					ranges[found].start = start + count;
				}
				return start;
			}
			this.GrowStorage(count, available, existing, ref position, search);
			// After a repack, position is where CopyInto placed the tracked range with room for
			// count, so that index is returned.
			if ((search != null) && (position >= 0))
				return position;
		}
		int result = this.top;
		this.top += count;
		return result;
	}

	internal int ShrinkRange(int start, int length, int offset, int count)
	{
		int last = offset + count - 1;
		// Removing from the front moves start forward, and removing from the back keeps start.
		// Removing from the middle shifts the tail down: start 20, length 10, offset 3 and count 2
		// copy 25..29 to 23..27 and release 28..29.
		if (offset == 0)
		{
			this.ReleaseRange(start + offset, count);
			start += count;
		}
		else if (((last + 1) == length) && (offset != 0))
		{
			this.ReleaseRange(start + offset, count);
		}
		else
		{
			CopyItems(this.items, start + offset + count, this.items, start + offset, length - (offset + count));
			this.ReleaseRange(((start + length) - count), count);
		}
		return start;
	}

	internal int ResizeRange(int start, int length, int newLength, IArraySearch search)
	{
		if (newLength > length)
		{
			return ReallocateRange(start, length, newLength, search);
		}

		// Shrinking always stays in place and frees the tail.
		if (newLength < length)
			this.ReleaseRange(start + newLength, length - newLength);
		return start;
	}

	internal int RelocateRange(int start, int length, int count, IArraySearch search)
	{
		// The old items move up by count, which opens count slots at the front of the new range;
		// with growth mode zero those slots are cleared. With length 3 and count 2, index..index+2
		// moves to index+2..index+4.
		int index = this.ReallocateRange(start, length, length + count, search);
		CopyItems(this.items, index, this.items, index + count, length);
		if (IsGrowthDisabled())
		{
			ArrayUtil.ClearRange(this.items, index, count);
		}
		return index;
	}

	internal int ReallocateRange(int start, int length, int newLength, IArraySearch search)
	{
		// An empty range has nothing to keep, so this is a fresh allocation.
		if (length == 0)
			return this.AllocateCore(newLength, 0, ref noPosition, search);

		int end = start + length;
		int extra = newLength - length;
		//If the range is at the end of the used area and there is enough room to grow, update and return.
		if ((end == this.top) && ((this.top + extra) <= this.items.Length))
		{
			this.top += extra;
		}
		else
		{
			int before = 0;
			int after = 0;
			int beforeLength = 0;
			int afterLength = 0;
			int low = 0;
			Range2[] ranges = this.freeRanges;
			int high = this.freeRangeCount - 1;
			// Binary search for free ranges that touch this one: a range starting at end (after)
			// and a range ending at start-1 (before).
			while (low <= high)
			{
				int mid = (low + high) >> 1;
				Range2 range = ranges[mid];
				if (end <= range.start)
				{
					if (end == range.start)
					{
						after = mid;
						afterLength = range.Length();
					}
					high = mid - 1;
				}
				else
				{
					if ((range.end + 1) == start)
					{
						before = mid;
						beforeLength = range.Length();
					}
					low = mid + 1;
				}
			}
			if ((beforeLength + afterLength) >= extra)
			{
				// The following free range is used first. If it is larger than extra, it is
				// trimmed from the front and the data stays where it is.
				if (afterLength != 0)
				{
					if (afterLength > extra)
					{
						ranges[after].start = start + newLength;
						return start;
					}
					this.RemoveFreeRange(after);
					extra -= afterLength;
					if (extra == 0)
						return start;
				}
				// Otherwise the data moves down to the start of the preceding free range, in a
				// copy that overlaps toward lower indexes. With growth mode zero, the vacated
				// slots past the moved data are cleared.
				int index = ranges[before].start;
				CopyItems(this.items, start, this.items, index, length);
				if (IsGrowthDisabled()) {
					int clearStart = Math.Max(start, index + length);
					ArrayUtil.ClearRange(this.items, clearStart, end - clearStart);
				}
				// The leftover free space now lies after the moved data, so the before range is
				// rewritten to cover it, or removed if nothing is left.
				if (beforeLength > extra)
				{
					ranges[before].start = (index + newLength);
					ranges[before].end = ((index + newLength) + (beforeLength - extra)) - 1;
				}
				else
				{
					this.RemoveFreeRange(before);
				}
				return index;
			}
			else
			{
				// Passing existing = length tells GrowStorage these slots are already counted, and
				// newRangePosition tracks where a repack puts the range. If the result differs,
				// the data is copied over and the old slots are released.
				int newRangePosition = start;
				int index = AllocateCore(newLength, length, ref newRangePosition, search);
				if (index != newRangePosition)
				{
					CopyItems(this.items, start, this.items, index, length);
					this.ReleaseRange(start, length);
				}
				return index;
			}
		}
		return start;
	}

	internal void CopyItems(T[] source, int sourceIndex, T[] target, int targetIndex, int count)
	{
		// A nonzero mode is passed to ArrayUtil.CopyUnrolled as its last argument.
		if (GetGrowthMode() != 0)
			ArrayUtil.CopyUnrolled<T>(source, sourceIndex, target, targetIndex, count, GetGrowthMode());
		else
			ArrayUtil.CopyElementsAt(source, sourceIndex, target, targetIndex, count);
	}

	internal void GrowStorage(int count, int freeCount, int existing, ref int position, IArraySearch search)
	{
		// used counts the slots that are not free: length 100 with 20 free gives 80, which aims
		// for 140.
		int used = this.items.Length - freeCount;
		//Aim for 7/4 of the space in use.
		long newLength = ((used * 7L) >> 2);
		//Cap to the largest size allowed.
		if (newLength > GetMaxGrowth())
			newLength = GetMaxGrowth();
		//Increase at least to hold what we will insert.
		if (newLength < ((long)used + count - existing))
			newLength = (long)used + count - existing;
		//An array cannot hold more than int.MaxValue elements.
		if (newLength > int.MaxValue) 
			throw new OutOfMemoryException();
		if (search != null)
		{
			// CopyInto packs the live data from index 0 and returns the new top, so the old free
			// ranges no longer apply.
			T[] newItems = new T[(int)newLength];
			int newTop = search.CopyInto<T>(newItems, 0, position, ref position, count);
			this.freeRangeCount = 0;
			this.freeRanges = null;
			this.items = newItems;
			this.top = newTop;
		}
		else
		{
			// Without a repack every position is kept, so the array must reach top plus count even
			// though the free ranges inside it were counted as spare.
			if (newLength < (this.top + count)) newLength = (this.top + count);
			Array.Resize(ref this.items, (int) newLength);
		}
	}

	internal bool IsEmpty()
	{
		return this.top == 0;
	}

	[System.Diagnostics.Conditional("DEBUG")]
	internal void Validate()
	{
	}

	internal void ReleaseRange(int start, int count)
	{
		int last = start + count - 1;
		// With growth mode zero, released slots are cleared before they are listed as free.
		if (IsGrowthDisabled())
			ArrayUtil.ClearRange(this.items, start, count);
		int rangeCount = this.freeRangeCount;
		Range2[] ranges = this.freeRanges;
		//If this range ends where the used area ends, just move the end of the used area back.
		if ((last + 1) == this.top)
		{
			this.top = start;
			//The range combined with the range directly before it?
			if (rangeCount > 0)
			{
				int i = rangeCount - 1;
				Range2 range = ranges[i];
				// Free ranges are always merged, so only the last one can touch the new top. With
				// top 10 and free range 4..5, releasing 6..9 sets top to 4 and empties the list.
				if ((range.end + 1) == start)
				{
					this.top = range.start;
					this.freeRangeCount = i;
					if (i == 0)
					{
						this.freeRanges = null;
						return;
					}
				}
			}
		}
		else
		{
			int low = 0;
			int high = rangeCount - 1;
			int index = 0;
			while (low <= high)
			{
				int mid = (low + high) >> 1;
				Range2 range2 = ranges[mid];
				// A range that lies after the released slots with a gap sends the search left;
				// index ends up as the insertion point.
				if ((last + 1) < range2.start)
				{
					index = mid;
					high = mid - 1;
				}
				else
				{
					// Touching or overlapping a listed range merges into it instead of adding an
					// entry.
					if (start <= (range2.end + 1))
					{
						//Add it to the start at the front of the range?
						if (last + 1 == range2.start)
						{
							ranges[mid].SetStart(start);
							//See if this range is bridging two ranges now.
							if ((mid > 0) && (start == (ranges[mid - 1].end + 1)))
							{
								ranges[mid - 1].SetEnd(ranges[mid].end);
								this.RemoveFreeRange(mid);
								rangeCount--;
								mid--;
							}
						}
						else
						{
							ranges[mid].SetEnd(last);
							if (((mid + 1) < rangeCount) && ((last + 1) == ranges[mid + 1].start))
							{
								ranges[mid].end = ranges[mid + 1].end;
								ArrayUtil.CopyElementsAt(ranges, mid + 2, ranges, mid + 1, rangeCount - (mid + 2));
								this.freeRangeCount = (rangeCount = rangeCount - 1);
							}
						}
						// If one merged range now covers everything from 0 to top, the store is
						// reset to nothing in use.
						if ((((mid == 0) && (rangeCount == 1)) && (ranges[0].start == 0)) && ((ranges[0].end + 1) == this.top))
						{
							this.freeRangeCount = 0;
							this.top = 0;
							this.freeRanges = null;
						}
						return;
					}
					low = mid + 1;
					index = low;
				}
			}
			if ((ranges == null) || (rangeCount == ranges.Length))
			{
				// The range array doubles, growing by at least one, and a gap is left at index for
				// the new entry.
				Range2[] newArray = new Range2[Math.Max(rangeCount + 1, rangeCount * 2)];
				if (index > 0)
					ArrayUtil.CopyElements(this.freeRanges, newArray, index);
				if (index < rangeCount)
					ArrayUtil.CopyElementsAt(this.freeRanges, index, newArray, index + 1, rangeCount - index);
				this.freeRanges = newArray;
				ranges = newArray;				
			}
			else
			{
				if (index < rangeCount)
					ArrayUtil.CopyElementsAt(ranges, index, ranges, index + 1, rangeCount - index);
			}
			ranges[index] = new Range2(start, last);
			this.freeRangeCount = rangeCount + 1;
		}
	}

	internal void TrimStorage()
	{
		if (this.top < this.items.Length)
		{
			// Free ranges inside the used area stay listed; only the unused tail is cut.
			Array.Resize(ref this.items, this.top);
		}
	}

	private void RemoveFreeRange(int index)
	{
		// Later ranges shift down one place so the list stays sorted.
		int count = this.freeRangeCount - (index + 1);
		if (count != 0)
		{
			ArrayUtil.CopyElementsAt(this.freeRanges, index + 1, this.freeRanges, index, count);
		}
		this.freeRangeCount--;
	}
}
