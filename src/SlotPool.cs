/*
 * Hands out integer slots that hold values, reusing released ones through a free list threaded
 * through nextFree. firstFree is the head of that list, and -1 means it is empty. Acquire, Release
 * and SetSlot lock on the pool. The indexer and Slots read without locking, and ReleaseUnlocked
 * expects the caller to hold the lock already.
 */
using SpreadsheetGear;

internal class SlotPool<T>
{
	#region Private Data

	private static T[] emptySlots = new T[0];
	private static int[] emptyLinks = new int[0];

	private T[] slots;
	private int[] nextFree;
	private int firstFree;
	#endregion

	#region Public Methods
	internal T[] Slots()
	{
		return slots;
	}

	internal T this[int index]
	{
		get
		{
			return slots[index];
		}
	}

	internal void SetSlot(int index, T value)
	{
		lock (this)
		{
			slots[index] = value;
		}
	}

	internal SlotPool()
	{
		this.firstFree = -1;
		this.slots = SlotPool<T>.emptySlots;
		this.nextFree = SlotPool<T>.emptyLinks;
	}

	internal int Acquire(T value)
	{
		lock (this)
		{
			int index = this.firstFree;
			if (index >= 0)
			{
				this.firstFree = this.nextFree[index];
			}
			else
			{
				index = this.nextFree.Length;
				// Grows to 2n+3 slots. From empty, the size becomes 3, index 0 is returned and the
				// free list links 1 to 2 to -1; the next growth gives 9.
				int size = (index * 2) + 3;
				T[] newSlots = new T[size];
				int[] newLinks = new int[size];
				ArrayUtil.CopyInts(this.nextFree, newLinks, index);
				ArrayUtil.CopyElements(this.slots, newSlots, index);
				int next = index + 1;
				this.firstFree = next;
				while (next < (size - 1))
				{
					newLinks[next] = next + 1;
					next++;
				}
				newLinks[next] = -1;
				this.nextFree = newLinks;
				this.slots = newSlots;
			}
			this.slots[index] = value;
			return index;
		}
	}

	internal void ReleaseUnlocked(int index)
	{
		this.slots[index] = default(T);
		this.nextFree[index] = this.firstFree;
		// The released index becomes the head, so the next Acquire returns it first.
		this.firstFree = index;
	}

	internal void Release(int index)
	{
		lock (this)
		{
			this.slots[index] = default(T);
			this.nextFree[index] = this.firstFree;
			this.firstFree = index;
		}
	}
	#endregion
}
