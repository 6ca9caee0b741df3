/*
 * Declares an abstract style that yields a color and can be set up and disposed, used as the fill
 * a render context creates. A nested list wraps a plain list of such styles and offers indexed
 * access, capacity control and direct access to the list.
 */
using SpreadsheetGear;
using System.Collections.Generic;

internal abstract class BorderStyle2
{
	internal abstract Color GetColor();

	internal abstract void Initialize();

	/// <summary>
	/// Frees the brush the fill holds.
	/// </summary>
	internal abstract void Dispose();

	internal class ChartItemList
	{
		private List<BorderStyle2> items;

		internal ChartItemList()
		{
			items = new List<BorderStyle2>();
		}

		internal BorderStyle2 this[int index]
		{
			get
			{
				return items[index];
			}
		}

		internal int Capacity()
		{
			return items.Capacity;
		}

		internal void SetCapacity(int capacity)
		{
			items.Capacity = capacity;
		}

		internal int Count()
		{
			return items.Count;
		}

		/// <summary>
		/// Reads index 0 through the indexer, so an empty list throws rather than returning null.
		/// </summary>
		internal BorderStyle2 First()
		{
			return this[0];
		}

		/// <summary>
		/// Hands out the live list, so adds or removals made through it change this wrapper too.
		/// </summary>
		internal List<BorderStyle2> Items()
		{
			return items;
		}

		internal void Add(BorderStyle2 item)
		{
			items.Add(item);
		}

		/// <summary>
		/// Clearing first matters: setting capacity below the current count throws, while after the
		/// clear any capacity of zero or more is accepted.
		/// </summary>
		internal void ClearAndResize(int capacity)
		{
			items.Clear();
			SetCapacity(capacity);
		}
	}
}
