/*
 * Keeps a one-to-one mapping between two types in two dictionaries, one per direction, so either
 * side can be looked up. Add updates both together, and since both dictionaries reject duplicate
 * keys, each first and each second value may appear only once.
 */
using System.Collections.Generic;

internal class BiMap<T, U>
{
	private Dictionary<T, U> forward;

	private Dictionary<U, T> reverse;

	/// <summary>
	/// Pairs firsts[i] with seconds[i], so seconds needs at least as many elements as firsts.
	/// </summary>
	internal BiMap(T[] firsts, U[] seconds)
	{
		int capacity = firsts.Length;
		this.forward = new Dictionary<T, U>(capacity);
		this.reverse = new Dictionary<U, T>(capacity);
		for (int i = 0; i < firsts.Length; i++)
		{
			this.Add(firsts[i], seconds[i]);
		}
	}

	internal void Add(T first, U second)
	{
		this.forward.Add(first, second);
		this.reverse.Add(second, first);
	}

	internal bool ContainsFirst(T first)
	{
		return this.forward.ContainsKey(first);
	}

	internal bool ContainsSecond(U second)
	{
		return this.reverse.ContainsKey(second);
	}

	internal int Count
	{
		get { return this.forward.Count; }
	}

	/// <summary>
	/// Both indexers throw KeyNotFoundException for an absent key.
	/// </summary>
	internal T this[U second]
	{
		get { return this.reverse[second]; }
	}

	internal U this[T first]
	{
		get { return this.forward[first]; }
	}
}
