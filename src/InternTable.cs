/*
 * Interns Node objects in a chained hash table, so that equal nodes share one instance with a
 * reference count. Add returns the existing equal node or inserts the given one. Each Add should
 * be matched by a Release, which unlinks the node once its count reaches zero. Initialize must run
 * before any other call.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

[DefaultMember("Item")]
internal struct InternTable
{
	internal void Initialize()
	{
		this.buckets = new InternTable.Node[64];
		this.mask = 63;
	}

	[SpecialName]
	internal InternTable.Node Find(InternTable.Node key)
	{
		// The bucket count is a power of two, so masking picks a bucket and keeps the index
		// non-negative even for negative hash codes. A node's hash must not change while it is in
		// the table.
		int num = key.GetHashCode() & this.mask;
		InternTable.Node node;
		for (node = this.buckets[num]; node != null; node = node.next)
		{
			if (node.Equals(key))
			{
				return node;
			}
		}
		return null;
	}

	internal InternTable.Node Add(InternTable.Node key)
	{
		// A non-zero refCount marks a node that is already interned, so only a fresh node is
		// looked up or inserted.
		if (key.refCount == 0)
		{
			int num = key.GetHashCode() & this.mask;
			InternTable.Node node;
			for (node = this.buckets[num]; node != null; node = node.next)
			{
				if (node.Equals(key))
				{
					break;
				}
			}
			if (node != null)
			{
				key = node;
			}
			else
			{
				key.next = this.buckets[num];
				this.buckets[num] = key;
				this.count++;
				// The table doubles when entries reach the bucket count; the 64th distinct node
				// takes it from 64 to 128 buckets.
				if (this.count == this.buckets.Length)
				{
					this.Grow();
				}
			}
		}
		key.refCount++;
		return key;
	}

	internal void Release(InternTable.Node key)
	{
		key.refCount--;
		if (key.refCount != 0)
		{
			return;
		}
		this.count--;
		int num = key.GetHashCode() & this.mask;
		InternTable.Node node = this.buckets[num];
		if (node == key)
		{
			this.buckets[num] = key.next;
			return;
		}
		// The walk assumes the node is in its chain.
		while (node.next != key)
		{
			node = node.next;
		}
		node.next = key.next;
	}

	private void Grow()
	{
		InternTable.Node[] array = this.buckets;
		InternTable.Node[] array2 = this.buckets = new InternTable.Node[this.buckets.Length * 2];
		// The mask 63 becomes 127, matching the doubled length.
		this.mask = (this.mask << 1 | 1);
		for (int i = 0; i < array.Length; i++)
		{
			for (InternTable.Node node = array[i]; node != null; )
			{
				InternTable.Node nextNode = node.next;
				int num = node.GetHashCode() & this.mask;
				node.next = array2[num];
				array2[num] = node;
				node = nextNode;
			}
		}
	}

	private int count;

	private InternTable.Node[] buckets;

	private int mask;

	internal class Node
	{
		internal InternTable.Node next;

		internal int refCount;
	}
}
