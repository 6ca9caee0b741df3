using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

[DefaultMember("Item")]
internal class TrackedList<T, U> : List<T> where T : TrackedItem<T>, ICounterSource, IRunnable, IKeyedSet<T> where U : PooledItem<T, U>.LocalPool
{
	private WorkbookContext context;

	internal TrackedList(WorkbookContext context)
	{
		this.context = context;
	}

	[SpecialName]
	internal T method_0(int index)
	{
		// An index at or past Count calls context.ThrowCorruptStream before indexing, and List<T> still
		// throws if that call returns.
		if (index >= base.Count)
		{
			context.ThrowCorruptStream();
		}
		return base[index];
	}

	/// <summary>
	/// The incoming item gets Acquire before the outgoing one gets Release, and only then is
	/// the slot replaced.
	/// </summary>
	[SpecialName]
	internal void SetAt(int index, T item)
	{
		item.Acquire();
		this[index].Release();
		base[index] = item;
	}

	internal void AddAndInit(T item)
	{
		base.Add(item);
		item.Acquire();
	}

	/// <summary>
	/// Adds without calling Acquire, unlike AddAndInit.
	/// </summary>
	internal void AddRaw(T item)
	{
		base.Add(item);
	}

	internal void UpdateAll()
	{
		// Count is read once, so items added during the loop are not visited.
		int count = base.Count;
		for (int i = 0; i < count; i++)
		{
			method_0(i).Release();
		}
	}
}
