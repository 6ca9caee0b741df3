/*
 * Base for pooled drawable elements that carry a tag and PrintOptions bit flags, with nested list
 * and surface helpers. UIList<T> keeps a growable array whose slots past Count still hold earlier
 * elements, so Add and Make reinitialize those instead of allocating. New elements come from a
 * recyclable pool or from CreateUIElement. Reset(capacity) starts a new pass by moving Count into
 * LastCount, and RemoveUIElements then takes the elements between the new Count and LastCount off
 * the RenderContext. SurfaceList brackets painting and finishing with lock and unlock calls on a
 * surface element.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Drawable element with a tag and state flags. UIList pools instances and reuses them after
/// Initialize or Reset.
/// </summary>
internal abstract class UIElement
{
	#region Variables

	private object tag;
	private PrintOptions flags;

	#endregion

	#region InheritorGet

	internal abstract ElementKind GetElementKind();

	#endregion

	#region Constructor

	internal UIElement()
	{
		// Initialize is virtual, so an override runs here before the derived constructor's body.
		Initialize();
	}

	#endregion

	#region State

	internal PrintOptions GetFlags()
	{
		return flags;
	}

	internal bool HasTag()
	{
		return GetTag() != null;
	}

	internal bool IsSelected()
	{
		return (flags & PrintOptions.Selected) != 0;
	}

	/// <summary>
	/// Each setter sets or clears one flag bit and leaves the other bits unchanged.
	/// </summary>
	internal void SetSelected(bool value)
	{
		if (value)
		{
			flags |= PrintOptions.Selected;
			return;
		}
		flags &= ~PrintOptions.Selected;
	}

	internal bool IsHidden()
	{
		return (flags & PrintOptions.Hidden) != 0;
	}

	internal void SetHidden(bool value)
	{
		if (value)
		{
			flags |= PrintOptions.Hidden;
			return;
		}
		flags &= ~PrintOptions.Hidden;
	}

	internal bool IsEnabled()
	{
		return (flags & PrintOptions.Enabled) != 0;
	}

	internal void SetEnabled(bool value)
	{
		if (value)
		{
			flags |= PrintOptions.Enabled;
			return;
		}
		flags &= ~PrintOptions.Enabled;
	}

	internal bool IsFrozen()
	{
		return (flags & PrintOptions.Frozen) != 0;
	}

	internal void SetFrozen(bool value)
	{
		if (value)
		{
			flags |= PrintOptions.Frozen;
			return;
		}
		flags &= ~PrintOptions.Frozen;
	}

	internal bool IsReadOnly()
	{
		return (flags & PrintOptions.ReadOnly) != 0;
	}

	internal void SetReadOnly(bool value)
	{
		if (value)
		{
			flags |= PrintOptions.ReadOnly;
			return;
		}
		flags &= ~PrintOptions.ReadOnly;
	}

	internal object GetTag()
	{
		return tag;
	}

	internal void SetTag(object value)
	{
		tag = value;
	}

	#endregion

	#region Virtual Methods

	internal virtual ElementKind ResolveKind()
	{
		return GetElementKind();
	}

	internal virtual void Reset()
	{
		tag = null;
		// Clears the tag and every flag, including Enabled and Hidden.
		flags = PrintOptions.None;
	}

	internal virtual void CopyFrom(UIElement source)
	{
		CopyStateFrom(source);
	}

	internal void CopyStateFrom(UIElement source)
	{
		// A hidden target keeps its own flags and tag. Otherwise both are overwritten, so the
		// target also takes on the source's Hidden bit.
		if (!IsHidden())
		{
			flags = source.flags;
			tag = source.tag;
		}
	}

	/// <summary>
	/// Readies the element for a use: the same step as Reset, which the elements override.
	/// </summary>
	internal virtual void Initialize()
	{
		Reset();
	}

	internal virtual void Offset(int x, int y)
	{
	}

	internal virtual void Render(RenderContext g)
	{
		PaintWith(g, null, null);
	}

	internal virtual void PaintWith(RenderContext g, BorderStyle2 brush, LineStyle2 pen)
	{
		g.DrawShapeLayer(this, brush, pen);
	}

	internal virtual void Remove(RenderContext g, SortOrder2 mode)
	{
		g.EndDraw(this);
	}

	internal virtual void OnFinish()
	{
	}

	#endregion

	#region Class UIList (SurfaceList, Render)

	/// <summary>
	/// Slots from Count to Capacity keep elements from earlier passes for reuse, and LastCount
	/// remembers how many were in use before the last Reset or SetCount.
	/// </summary>
	internal abstract class UIList<T> where T : UIElement
	{
		#region Variables

		private T[] _items;
		private List<T> _itemsRecyclable;
		private int _count, _lastCount;

		#endregion

		internal abstract UIElement CreateUIElement();

		internal UIList()
		{
			_items = new T[0];
			_itemsRecyclable = new List<T>();
		}

		internal T this[int index]
		{
			get { return _items[index]; }
			set { _items[index] = value; }
		}

		internal int Capacity
		{
			get { return _items.Length; }
			set
			{
				if (value > _items.Length)
				{
					// Grows only, to at least 3 and at least five thirds of the old length. For
					// example, 6 slots asked for 7 become max(7, 10) = 10, and 0 slots asked for 1
					// become 3.
					T[] newArray = new T[Math.Max(value, Math.Max(3, (_items.Length * 5) / 3))];
					Array.Copy(_items, newArray, _items.Length);
					_items = newArray;
				}
			}
		}

		internal int Count
		{
			get { return _count; }
			set { _count = value; }
		}

		internal T First
		{
			get
			{
				if (Count <= 0)
					return null;
				return _items[0];
			}
		}

		internal bool HasRecyclableItems
		{
			get { return RecyclableCount > 0; }
		}

		internal T Last
		{
			get
			{
				if (Count <= 0)
					return null;
				return _items[Count - 1];
			}
		}

		internal int LastCount
		{
			get { return _lastCount; }
			set { _lastCount = value; }
		}

		internal int RecyclableCount
		{
			get { return _itemsRecyclable.Count; }
		}

		internal T Add()
		{
			return Make(_count++);
		}

		internal void Add(T t)
		{
			_count++;
		}

		internal void AddRecyclable(T item)
		{
			_itemsRecyclable.Add(item);
		}

		/// <summary>
		/// Takes elements off the context by mode, then drops the whole array so nothing is kept
		/// for reuse, and zeroes both counts.
		/// </summary>
		internal void Clear(RenderContext g, SortOrder2 mode)
		{
			RemoveUIElements(g, mode);

			if (Capacity > 0)
				_items = new T[0];
			_count = _lastCount = 0;
		}

		internal bool Contains(T src)
		{
			for (int i = 0; i < Count; i++)
				if (this[i] == src)
					return true;
			return false;
		}

		/// <summary>
		/// Creates the new element at the end, shifts the range from idx up by one, then puts it at
		/// idx. For example, A,B,C with idx 1: D is made at slot 3, C moves to 3, B to 2, D goes to
		/// 1, giving A,D,B,C.
		/// </summary>
		internal T Insert(int idx)
		{
			T t = Add();
			for (int i = Count - 1; i - 1 >= idx; i--)
				this[i] = this[i - 1];
			_items[idx] = t;
			return t;
		}

		internal T Make()
		{
			return Make(_count);
		}

		internal T Next()
		{
			// Peeks at the slot after Count without creating anything. Returns null when the array
			// is full or the slot is still empty.
			if (Count >= Capacity)
				return null;
			return _items[Count];
		}

		internal void Offset(int x, int y)
		{
			for (int i = 0; i < Count; i++)
				_items[i].Offset(x, y);
		}

		internal virtual void Paint(RenderContext g)
		{
			for (int i = 0; i < Count; i++)
				_items[i].Render(g);
		}

		internal virtual void Paint(RenderContext g, BorderStyle2 brush, LineStyle2 pen)
		{
			for (int i = 0; i < Count; i++)
				_items[i].PaintWith(g, brush, pen);
		}

		/// <summary>
		/// LastCount changes only when Count is nonzero, so two Resets in a row keep the first
		/// pass's LastCount.
		/// </summary>
		internal virtual void Reset(int capacity)
		{
			Capacity = capacity;
			if (_count > 0)
			{
				_lastCount = _count;
				_count = 0;
			}
		}

		internal void Reverse()
		{
			for (int i = 0, j = Count - 1; i < j; i++, j--)
			{
				T t = _items[i];
				_items[i] = _items[j];
				_items[j] = t;
			}
		}

		/// <summary>
		/// Fills null slots below Count from the pool or the factory, leaving filled slots
		/// untouched.
		/// </summary>
		internal void AssureItems()
		{
			for (int i = 0; i < Count; i++)
				if (_items[i] == null)
					_items[i] = CheckCreateUIElement();
		}

		/// <summary>
		/// Growing from 2 to 5 runs Add for slots 2, 3 and 4. Shrinking from 5 to 2 only lowers
		/// Count and leaves the elements in the array. Either way LastCount gets the old Count.
		/// </summary>
		internal void SetCount(int newCount)
		{
			if (Count != newCount)
			{
				LastCount = Count;
				Capacity = newCount;
				for (int i = Count; i < newCount; i++)
					Add();
				Count = newCount;
			}
		}

		internal void RemoveUIElement(RenderContext g, int index, SortOrder2 mode)
		{
			T t = _items[index];
			if (t != null)
				t.Remove(g, mode);
		}

		internal void RemoveUIElements(RenderContext g, SortOrder2 mode)
		{
			switch (mode)
			{
				case SortOrder2.RemoveEnd: RemoveUIElementsEnd(g); break;
				case SortOrder2.RemoveEndDispose: RemoveUIElementsEndWithDispose(g); break;
				case SortOrder2.RemoveIndividual: RemoveUIElementsIndividual(g); break;
			}
			// Each pooled element is taken off the context, then parked in an empty slot from
			// Count upward while within capacity. Elements that find no empty slot are dropped
			// when the pool is cleared.
			if (HasRecyclableItems)
			{
				int index = _count;
				for (int i = 0; i < RecyclableCount; i++)
				{
					T t = _itemsRecyclable[i];
					t.Remove(g, mode);
					if (index < Capacity && _items[index] == null)
						_items[index] = t;
					index++;
				}
				_itemsRecyclable.Clear();
			}
		}

		#region Helpers

		private void RemoveUIElementsEnd(RenderContext g)
		{
			// Runs only when the context reports elements. It removes indexes LastCount-1 down to
			// Count, so LastCount 5 and Count 2 remove 4, 3 and 2. LastCount is zeroed either way.
			if (g.GetCount() > 0)
			{
				int i = _lastCount;
				while (i-- > _count)
					RemoveUIElement(g, i, SortOrder2.RemoveEnd);
			}
			_lastCount = 0;
		}

		private void RemoveUIElementsEndWithDispose(RenderContext g)
		{
			// Unlike the plain end removal, this ignores the context's count.
			int i = _lastCount;
			while (i-- > _count)
				RemoveUIElement(g, i, SortOrder2.RemoveEndDispose);
			_lastCount = 0;
		}

		private void RemoveUIElementsIndividual(RenderContext g)
		{
			if (g.GetCount() > 0)
			{
				// Removes every element in use, from Count-1 down to 0.
				int i = _count;
				while (i-- > 0)
					RemoveUIElement(g, i, SortOrder2.RemoveIndividual);
			}
			_lastCount = 0;
		}

		private T CheckCreateUIElement()
		{
			if (HasRecyclableItems)
			{
				// Takes the most recently pooled element first and reinitializes it before reuse.
				int i = _itemsRecyclable.Count - 1;
				T t = _itemsRecyclable[i];
				_itemsRecyclable.RemoveAt(i);
				t.Initialize();
				return t;
			}
			return (T)CreateUIElement();
		}

		private T Make(int index)
		{
			T t;
			// Reuses a live slot after Initialize. A null slot inside capacity, or an index past
			// capacity after growing, gets a pooled or newly created element.
			if (index < Capacity)
			{
				t = _items[index];
				if (t != null)
				{
					t.Initialize();
					return t;
				}
			}
			else
				Capacity = index + 1;
			_items[index] = t = CheckCreateUIElement();
			return t;
		}

		#endregion

		#region class SurfaceList

		internal abstract class SurfaceList : UIList<T>
		{
			#region Constructor

			internal SurfaceList()
			{
				// The surface comes from the virtual CreateSurface during construction. Render
				// overrides it to give a leaf instead of a node.
				_surface = CreateSurface();
			}

			#endregion

			#region Public Properties

			internal UIElement.ElementBase Surface
			{
				get { return _surface; }
			}

			#endregion

			#region Public Methods

			internal void AddUIElement(RenderContext g)
			{
				Surface.Attach(g);
			}

			internal virtual UIElement.ElementBase CreateSurface()
			{
				return new EmptyLayoutNode();
			}

			internal void Finish(RenderContext g)
			{
				// The surface is unlocked with paint false, trailing elements are removed, and
				// then it is locked again.
				SetUIElementSurface(g, false);
				RemoveUIElements(g, SortOrder2.RemoveEnd);
				ResetUIElementSurface(g, false);
			}

			internal override void Paint(RenderContext g)
			{
				// Unlocks the surface with Enabled set before painting and locks it afterwards.
				SetUIElementSurface(g, true);
				base.Paint(g);
				ResetUIElementSurface(g, true);
			}

			internal void ResetUIElementSurface(RenderContext g, bool paint)
			{
				Surface.DetachFrom(g, paint);
			}

			internal void SetUIElementSurface(RenderContext g, bool paint)
			{
				Surface.CompleteFrom(g, paint);
			}


			#endregion

			#region Variables

			private UIElement.ElementBase _surface;

			#endregion

			#region class Render

			internal abstract class Render : SurfaceList
			{
				internal override UIElement.ElementBase CreateSurface()
				{
					return new EmptyLayoutLeaf();
				}
			}

			#endregion
		}

		#endregion
	}

	#endregion

	#region abstract class ElementBase, subclass: ChartElementBase

	/// <summary>
	/// Surface element whose kind is SurfaceKind, or DetailSurfaceKind for ChartElementBase.
	/// </summary>
	internal abstract class ElementBase : UIElement
	{

		#region InheritorGet

		internal override ElementKind GetElementKind()
		{
			return ElementKind.SurfaceKind;
		}

		#endregion

		internal void Attach(RenderContext g)
		{
			g.BeginDraw(this);
		}
		internal void DetachFrom(RenderContext g, bool paint)
		{
			// The Enabled flag records whether the lock or unlock belongs to a paint pass.
			// DetachFrom locks the element on the context and CompleteFrom unlocks it.
			SetEnabled(paint);
			g.Lock(this);
		}
		internal void CompleteFrom(RenderContext g, bool paint)
		{
			SetEnabled(paint);
			g.Unlock(this);
		}

		internal abstract class ChartElementBase : ElementBase
		{
			internal override ElementKind GetElementKind()
			{
				return ElementKind.DetailSurfaceKind;
			}
		}
	}

	#endregion

}
