using System.Collections.Generic;

/// <summary>
/// One row or column of a laid-out grid: its sheet index and its size in pixels.
/// </summary>
internal class GridParts
{
	/// <summary>
	/// The rows or columns a grid shows, in order. A layout pass starts with Clear and adds the
	/// parts; IsChanged tells whether the pass gave different parts than the one before.
	/// </summary>
	internal class Track
	{
		private readonly List<GridParts> parts = new List<GridParts>();

		private List<GridParts> previous = new List<GridParts>();

		/// <summary>
		/// Starts a layout pass; the parts so far become the ones the pass is compared with.
		/// </summary>
		internal void Clear()
		{
			previous = new List<GridParts>(parts);
			parts.Clear();
		}

		internal GridParts Add(int index, int size)
		{
			GridParts part = new GridParts(index, size);
			parts.Add(part);
			return part;
		}

		internal GridParts GetPart(int position)
		{
			return parts[position];
		}

		internal int GetCount()
		{
			return parts.Count;
		}

		internal bool IsEmpty()
		{
			return parts.Count == 0;
		}

		/// <summary>
		/// The sheet index of the first part, or -1 when there is none.
		/// </summary>
		internal int GetFirst()
		{
			if (parts.Count == 0)
			{
				return -1;
			}
			return parts[0].GetIndex();
		}

		/// <summary>
		/// The sheet index of the last part, or -1 when there is none.
		/// </summary>
		internal int GetLast()
		{
			if (parts.Count == 0)
			{
				return -1;
			}
			return parts[parts.Count - 1].GetIndex();
		}

		/// <summary>
		/// Whether the parts differ in index or size from those of the pass before.
		/// </summary>
		internal bool IsChanged()
		{
			if (parts.Count != previous.Count)
			{
				return true;
			}
			for (int i = 0; i < parts.Count; i++)
			{
				if (parts[i].index != previous[i].index || parts[i].size != previous[i].size)
				{
					return true;
				}
			}
			return false;
		}
	}

	private readonly int index;

	private readonly int size;

	internal GridParts(int index, int size)
	{
		this.index = index;
		this.size = size;
	}

	internal int GetIndex()
	{
		return index;
	}

	internal int GetSize()
	{
		return size;
	}
}
