using System;
using System.Collections;
using System.Collections.Generic;

using SpreadsheetGear;
using SpreadsheetGear.Shapes;

#pragma warning disable 1591

/// <summary>
/// Internal IGradientStops implementation.
/// </summary>
class GradientStopCollection : IEnumerable<IGradientStop>, IGradientStops
{
	private FillFormat2 shadedGradient
	{
		get
		{
			return m_shape[0].GetFill(m_inEffectRange);
		}
	}

	private void _Execute(Action<FillFormat2> action)
	{
		PropertyBag.GradientStopOps.ForEachFill(m_shape, m_inEffectRange, action);
	}	
	
	private void CheckDisposed()
	{
		m_shape.Refresh();
	}

	public IEnumerator<IGradientStop> GetEnumerator()
	{
		this.CheckDisposed();
		// This throws up front when the items do not share an identical gradient, so a mismatch is
		// reported before enumeration starts.
		this.CheckPreconditions();
		return new StopEnumerator(this);
	}
	
	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return this.GetEnumerator();
	}

	private readonly IWorksheetItems m_shape;
	private readonly bool m_inEffectRange;

	/// <summary>
	/// Constructor.
	/// </summary>
	internal GradientStopCollection(IWorksheetItems shape, bool inEffectRange)
	{
		m_shape = shape;
		m_inEffectRange = inEffectRange;
	}

	internal static bool IsModifiable(IWorksheetItems shape, bool inEffectRange)
	{
		FillFormat2 firstFill = shape[0].GetFill();
		// This needs every item to be a gradient with the same stop list as the first item.
		// Checking the first fill up front short-circuits the per-item scan.
		return firstFill.FillType == FillFormat2.FillKind.Gradient && PropertyBag.GradientStopOps.AllFills(shape, inEffectRange, (e) => 
			e.FillType == FillFormat2.FillKind.Gradient &&
			ArrayUtil.ListsEqual<FillFormat2.GradientStop>(firstFill.GradientStops, e.GradientStops));
	}

	internal static void ThrowIfNotModifiable(IWorksheetItems shape, bool inEffectRange)
	{
		if (!GradientStopCollection.IsModifiable(shape, inEffectRange))
			throw GradientStopsHelper.ThrowGradientFillRequired();
	}

	private void CheckPreconditions()
	{
		GradientStopCollection.ThrowIfNotModifiable(m_shape, m_inEffectRange);
	}

	/// <summary>
	/// Implementation of IGradientStops indexer method.
	/// </summary>
	/// <param name="index">Index of gradient stop.</param>
	/// <returns>Returns the IGradientStop at the given index.</returns>
	public IGradientStop this[int index]
	{
		get
		{
			CheckDisposed();
			CheckPreconditions();
			List<FillFormat2.GradientStop> stops = this.shadedGradient.GradientStops;
			// The bounds are checked against the first item only, and IsModifiable has made all
			// items agree with it.
			if (index < 0 || index >= stops.Count)
				throw new IndexOutOfRangeException();
			return new GradientStopItem(m_shape, m_inEffectRange, index);
		}
	}

	/// <summary>
	/// Gets the number of gradient stops defining the shaded gradient.
	/// </summary>
	public int Count
	{
		get
		{
			this.CheckDisposed();
			this.CheckPreconditions();
			return this.shadedGradient.GradientStops.Count;				
		}
	}

	/// <summary>
	/// Implements the IGradientStops Delete method.
	/// </summary>
	/// <param name="index">Index to be deleted.</param>
	public void Delete(int index)
	{
		CheckDisposed();
		CheckPreconditions();
		// A gradient always keeps at least two stops. Deleting from a gradient with two or fewer
		// throws, even when the index is valid.
		if (this.shadedGradient.GradientStops.Count <= 2)
			throw new IndexOutOfRangeException();
		this._Execute(delegate(FillFormat2 e)
		{
			// The index is not bounds-checked here. Because the stops match across all items, one
			// index removes the same stop from each.
			e.GradientStops.RemoveAt(index);
		});
	}

	/// <summary>
	/// Intipmentation of IGradientStops Insert method.
	/// </summary>
	/// <param name="rgb">The color of the stop to be inserted.</param>
	/// <param name="position">The position of the new stop, in the range of 0 to 1, 0% to 100%.</param>
	public void Insert(Color rgb, double position)
	{
		this.InsertAt(-1, rgb, position);
	}

	/// <summary>
	/// Intipmentation of IGradientStops Insert method.
	/// </summary>
	/// <param name="rgb">The color of the stop to be inserted.</param>
	/// <param name="position">The position of the new stop, in the range of 0 to 1, 0% to 100%.</param>
	/// <param name="transparency">The transparency of the new stop, in the range of 0 to 1, 0% to 100%.</param>
	public void Insert(Color rgb, double position, double transparency)
	{
		this.InsertAt(-1, rgb, position, transparency);
	}

	/// <summary>
	/// Implementation of IGradientStops InsertAt method.
	/// </summary>
	/// <param name="index">The index of the stop to be inserted.</param>
	/// <param name="rgb">The color of the new stop.</param>
	/// <param name="position">The position of the new stop, in the range of 0 to 1, 0% to 100%.</param>
	public void InsertAt(int index, Color rgb, double position)
	{
		this.InsertAt(index, new ColorValue(rgb), position);
	}

	/// <summary>
	/// Inplementation of IGradientStops InsertAt method.
	/// </summary>
	/// <param name="index">The index of the stop to be inserted.</param>
	/// <param name="rgb">The color of the new stop to be inserted.</param>
	/// <param name="position">The position of the new stop, in the range of 0 to 1, 0% to 100%.</param>
	/// <param name="transparency">The transparency of the new stop, in the range of 0 to 1, 0% to 100%.</param>
	public void InsertAt(int index, Color rgb, double position, double transparency)
	{
		ColorValue.ColorBuilder builder = new ColorValue.ColorBuilder(rgb);
		builder.SetTransparency(transparency);
		this.InsertAt(index, builder.Build(), position);
	}

	private void InsertAt(int index, ColorValue color, double position)
	{
		CheckDisposed();
		CheckPreconditions();
		// A negative index means append. With 4 stops, the new stop goes at index 4.
		if (index < 0)
			index = this.shadedGradient.GradientStops.Count;
		// Indexes of 10 or more are silently ignored, with no exception and no insert.
		if (index < 10)
		{
			FillFormat2.GradientStop newStop = new FillFormat2.GradientStop((float)position, color);
			this._Execute(delegate(FillFormat2 e)
			{
				e.GradientStops.Insert(index, newStop);
			});
		}
	}

	private class StopEnumerator : IEnumerator<IGradientStop>
	{
		private readonly GradientStopCollection m_owner;
		private int m_index = -1;

		internal StopEnumerator(GradientStopCollection owner)
		{
			m_owner = owner;
		}

		public void Dispose()
		{
			m_owner.CheckDisposed();
		}

		public bool MoveNext()
		{
			m_owner.CheckDisposed();
			m_owner.CheckPreconditions();
			// The count is read again on every step, so stops added or removed during enumeration
			// change where it ends. With 3 stops, the indexes run 0, 1, 2, then it stops.
			if (m_index >= m_owner.shadedGradient.GradientStops.Count - 1)
				return false;
			m_index++;
			return true;
		}

		public void Reset()
		{
			m_owner.CheckDisposed();
			m_owner.CheckPreconditions();
			m_index = -1;
		}

		public IGradientStop Current
		{
			get
			{
				m_owner.CheckDisposed();
				m_owner.CheckPreconditions();
				try
				{
					// The indexer throws IndexOutOfRangeException before MoveNext and after the
					// end. It is rethrown as InvalidOperationException, as IEnumerator.Current
					// expects.
					return m_owner[m_index];
				}
				catch (IndexOutOfRangeException ex)
				{
					throw new InvalidOperationException(ex.Message, ex);
				}
			}
		}

		object System.Collections.IEnumerator.Current
		{
			get
			{
				return Current;
			}
		}
	}
}
