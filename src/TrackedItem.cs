/*
 * Base for list-tracked items, holding a stamp, a dirty flag, an owner and a 16-bit index in which
 * 65535 means no index. Reset clears only the dirty flag, and subclasses supply Attach.
 */
using System.Runtime.CompilerServices;

internal abstract class TrackedItem<T> : BucketSetBase<T> where T : TrackedItem<T>, ICounterSource, IRunnable, IKeyedSet<T>
{
	internal uint Stamp;

	internal bool Dirty;

	internal ushort IndexValue;

	internal T Owner;

	internal const ushort NoIndex = 65535;

	[SpecialName]
	internal bool IsEmpty()
	{
		return IndexValue == 65535;
	}

	[SpecialName]
	internal int GetIndex2()
	{
		return IndexValue;
	}

	[SpecialName]
	internal void method_2(int index)
	{
		IndexValue = (ushort)index;
	}

	internal abstract void Attach(T item);

	internal virtual void Reset()
	{
		Dirty = false;
	}
}
