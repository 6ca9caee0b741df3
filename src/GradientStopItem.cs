using System;

using SpreadsheetGear.Shapes;

#pragma warning disable 1591

/// <summary>
/// Internal IGradientStop implementation (constructed in GradientStopCollection.this[...]).
/// </summary>
class GradientStopItem : IGradientStop, IShapeLineFormat
{
	readonly IWorksheetItems m_shape;
	readonly bool m_inEffectRange;
	readonly int m_stopIndex;

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="stopIndex">The stop index.</param>
	internal GradientStopItem(IWorksheetItems shape, bool inEffectRange, int stopIndex)
	{
		m_shape = shape;
		m_inEffectRange = inEffectRange;
		m_stopIndex = stopIndex;
	}

	private bool _Execute(Predicate<FillFormat2> test)
	{
		// Returns the combined result of test across the items for this range.
		return PropertyBag.GradientStopOps.AllFills(m_shape, m_inEffectRange, test);
	}
	private void _Execute(Action<FillFormat2> action)
	{
		PropertyBag.GradientStopOps.ForEachFill(m_shape, m_inEffectRange, action);
	}
	
	private bool IsModifiable()
	{
		return GradientStopCollection.IsModifiable(m_shape, m_inEffectRange);
	}
	
	private void ThrowIfNotModifiable()
	{
		GradientStopCollection.ThrowIfNotModifiable(m_shape, m_inEffectRange);
	}

	private void CheckDisposed()
	{
		m_shape.Refresh();
	}

	private FillFormat2.GradientStop stop
	{
		get
		{
			// Reads go only to the first item. Writes go through _Execute, which applies to every
			// item, so both rely on IsModifiable having confirmed that all items hold identical
			// stops.
			return m_shape[0].GetFill(m_inEffectRange).GradientStops[m_stopIndex];
		}
		set
		{
			_Execute(delegate(FillFormat2 e)
			{
				e.GradientStops[m_stopIndex] = value;
			});
		}
	}

	#region Interface member implementations...

	/// <summary>
	/// Gets a value that represents the IColorFormat object that controls the color of the gradient stop.
	/// </summary>
	public IColorFormat Color
	{
		get
		{
			CheckDisposed();
			ThrowIfNotModifiable();
			return new ShapeColorFormat(m_shape.Workbook, this);
		}
	}
	/// <summary>
	/// Gets or sets the position of the gradient stop.
	/// </summary>
	public float Position
	{
		get
		{
			CheckDisposed();
			ThrowIfNotModifiable();
			return stop.Position;
		}
		set
		{
			CheckDisposed();
			ThrowIfNotModifiable();
			// A stop is replaced as a whole, so this keeps the colour and changes only the
			// position.
			stop = new FillFormat2.GradientStop(value, stop.Color);
		}
	}
	/// <summary>
	/// Gets or sets the transparency of the gradient stop.
	/// </summary>
	public float Transparency
	{
		get
		{
			CheckDisposed();
			ThrowIfNotModifiable();
			return (float)stop.Color.GetTransparency();
		}
		set
		{
			CheckDisposed();
			ThrowIfNotModifiable();
			// The stop is read once and its colour is taken from that copy. The position is taken
			// again from the current stop when the new stop is built.
			var currentStop = stop;
			stop = new FillFormat2.GradientStop(stop.Position, currentStop.Color.WithTransparency(value));
		}
	}

	ColorValue IShapeLineFormat.GetColor()
	{
		ThrowIfNotModifiable();
		return stop.Color.WithoutTransparency();
	}

	void IShapeLineFormat.SetColor(ColorValue color)
	{
		ThrowIfNotModifiable();
		// The current stop is read once here, and its colour is the only part of it that is used,
		// so the new colour is built on it.
		var currentStop = stop;
		stop = new FillFormat2.GradientStop(stop.Position, currentStop.Color.WithColor(color));
	}

	bool IShapeLineFormat.AllShareColor()
	{
		// If the items are not all gradients with matching stops, no colour is shared, so this
		// returns false rather than throwing.
		if (!IsModifiable())
			return false; 
		// The first item's colour is compared against the same stop index on every item.
		ColorValue color = stop.Color;
		return _Execute(delegate(FillFormat2 e)
			{
				return color.Equals(e.GradientStops[m_stopIndex].Color);
			});
	}
	#endregion
}
