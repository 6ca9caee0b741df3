/// <summary>
/// Holds seven doubles and two Alignment2 values, kind and phase; the effective kind is whichever
/// of the two compares greater. The IsBuy, IsSell, IsHold and IsClosed tests each check that
/// effective kind. The nested PositionList owns instances addressed by index, appends new ones on
/// demand and sorts them with CompareTo. That comparison orders by kind, then by bid and spread
/// when kind is Start, then by price.
/// </summary>
internal class Position2 : System.IComparable
{
	[System.Reflection.DefaultMember("Item")]
	internal class PositionList
	{
		/// <summary>
		/// Items are only appended; nothing here removes them, but Sort reorders them, so indices
		/// held before a Sort can point at different items afterwards.
		/// </summary>
		private readonly System.Collections.Generic.List<Position2> items;

		internal PositionList()
		{
			items = new System.Collections.Generic.List<Position2>();
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal Position2 GetAt(int index)
		{
			return items[index];
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int GetCount()
		{
			return items.Count;
		}

		internal Position2 AddNew()
		{
			Position2 position = new Position2();
			items.Add(position);
			return position;
		}

		internal Position2 GetOrAdd(int index)
		{
			// A new item is appended, not placed at the given index. With Count 2, GetOrAdd(5)
			// returns a new item that sits at index 2.
			Position2 position = Find(index);
			if (position == null)
			{
				position = AddNew();
			}
			return position;
		}

		internal Position2 Find(int index)
		{
			// Only the upper bound is checked. A negative index reaches the List indexer, which
			// throws ArgumentOutOfRangeException.
			if (index >= GetCount())
			{
				return null;
			}
			return items[index];
		}

		internal void SetCapacity(int capacity)
		{
			// List throws ArgumentOutOfRangeException if capacity is below the current Count.
			items.Capacity = capacity;
		}

		internal void Sort()
		{
			// Sorts with Position2's CompareTo. List.Sort is not stable, so positions that compare
			// equal may swap places.
			items.Sort();
		}
	}

	private double price;
	private double bid;
	private double ask;
	private double spread;
	private double margin;
	private double reserve;
	private double limit;
	private Alignment2 kind;
	private Alignment2 phase;

	internal Position2()
	{
		// Starting with both values at Center makes IsBuy true. All doubles start at 0, and since
		// 0 is not NaN, HasLimit is also true.
		kind = Alignment2.Center;
		phase = Alignment2.Center;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsBuy()
	{
		return ResolveKind() == Alignment2.Center;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsSell()
	{
		return ResolveKind() == Alignment2.Stretch;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsHold()
	{
		return ResolveKind() == Alignment2.End;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsClosed()
	{
		return ResolveKind() == Alignment2.Start;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool HasLimit()
	{
		// NaN marks "no limit". Reset stores 0.0, which counts as having a limit.
		return !double.IsNaN(limit);
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal Alignment2 ResolveKind()
	{
		// Compares by Alignment2's underlying values, so phase wins only when it orders after
		// kind.
		return (kind > phase) ? kind : phase;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal Alignment2 GetKind()
	{
		return kind;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal Alignment2 GetPhase()
	{
		return phase;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetPhase(Alignment2 value)
	{
		phase = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal double GetPrice()
	{
		return price;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetPrice(double value)
	{
		price = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal double GetBid()
	{
		return bid;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal double GetAsk()
	{
		return ask;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal double GetSpread()
	{
		return spread;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal double GetMargin()
	{
		return margin;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetMargin(double value)
	{
		margin = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal double GetReserve()
	{
		return reserve;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal double GetLimit()
	{
		return limit;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetLimit(double value)
	{
		limit = value;
	}

	internal void CopyFrom(Position2 other)
	{
		// Only price, bid, ask, spread and kind are copied; margin, reserve, limit and phase keep
		// their own values.
		price = other.price;
		bid = other.bid;
		ask = other.ask;
		spread = other.spread;
		kind = other.kind;
	}

	internal void Assign(double newPrice, double newBid, double newAsk, double newSpread, double newMargin, double newReserve, double newLimit, Alignment2 newKind, Alignment2 newPhase)
	{
		price = newPrice;
		bid = newBid;
		ask = newAsk;
		spread = newSpread;
		margin = newMargin;
		reserve = newReserve;
		limit = newLimit;
		kind = newKind;
		phase = newPhase;
	}

	internal void Reset()
	{
		// Clears margin, reserve, limit and phase; price, bid, ask, spread and kind are unchanged.
		limit = reserve = (margin = 0.0);
		phase = Alignment2.Center;
	}

	int System.IComparable.CompareTo(object obj)
	{
		// obj must be a Position2: otherwise the as-cast yields null, and the next line throws
		// NullReferenceException.
		Position2 other = obj as Position2;
		// Sorting uses the stored kind, not ResolveKind, so phase never affects the order.
		Alignment2 otherKind = other.GetKind();
		if (GetKind() < otherKind)
		{
			return -1;
		}
		if (GetKind() > otherKind)
		{
			return 1;
		}
		// Only kind Start compares bid and then spread before price.
		if (GetKind() == Alignment2.Start)
		{
			double otherBid = other.GetBid();
			if (GetBid() < otherBid)
			{
				return -1;
			}
			if (GetBid() > otherBid)
			{
				return 1;
			}
			double otherSpread = other.GetSpread();
			if (GetSpread() < otherSpread)
			{
				return -1;
			}
			if (GetSpread() > otherSpread)
			{
				return 1;
			}
		}
		double otherPrice = other.GetPrice();
		if (GetPrice() < otherPrice)
		{
			return -1;
		}
		if (GetPrice() > otherPrice)
		{
			return 1;
		}
		// Equal kind, the Start tie-breaks and equal price give 0.
		return 0;
	}
}
