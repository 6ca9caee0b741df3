using System;

using SpreadsheetGear.Shapes;

#pragma warning disable 1591

/// <summary>
/// Internal implementation for ILineFormat.
/// </summary>
class LineFormat : ILineFormat
{
	IWorksheetItems m_shape;

	/// <summary>
	/// Gets the fill format of the line.
	/// </summary>
	internal IFillFormat GetFillFormat()
	{
		return new FillFormat(this.m_shape, true);
	}

	/// <summary>
	/// Implements ILineFormat.BackColor.
	/// </summary>
	public IColorFormat BackColor
	{
		get
		{
			// The two trailing flags choose between the back and fore colour bindings, with true
			// here and false in ForeColor.
			return new ShapeColorFormat(m_shape.Workbook, new ColorBinding(m_shape, true, true));
		}
	}

	/// <summary>
	/// Implements ILineFormat.DashStyle.
	/// </summary>
	public LineDashStyle DashStyle
	{
		get
		{
			Refresh();
			return this.stub.GetDashStyle();
		}
		set
		{
			Refresh();
			// Only dash style values 1 to 12 are accepted.
			if ((int)value < 1 || (int)value > 12)
				throw new ArgumentOutOfRangeException("Invalid line dash style.");
			this.Update(x => x.SetDashStyle(value));
		}
	}

	/// <summary>
	/// Implements ILineFormat.ForeColor getter.
	/// </summary>
	public IColorFormat ForeColor
	{
		get
		{
			return new ShapeColorFormat(m_shape.Workbook, new ColorBinding(m_shape, true, false));
		}
	}

	/// <summary>
	/// Implementation of ILineFormat.Transparency getter.
	/// </summary>
	public double Transparency
	{
		get 
		{
			Refresh();
			return this.stub.GetFill().PrimaryAlpha;
		}
		set
		{
			Refresh();
			// The negated test also rejects NaN, because every comparison with NaN is false.
			if (!(value >= 0) || value > 1)
				throw new ArgumentOutOfRangeException("Transparency must be from 0.0 to 1.0.");
			this.Update(x => x.GetFill().PrimaryAlpha = value);
		}
	}

	/// <summary>
	/// Implementation of ILineFormat.TransparencyDefined getter.
	/// </summary>
	public bool TransparencyDefined 
	{ 
		get 
		{
			Refresh();
			return ShapeHelpers.AllSameStyle(m_shape, PropertyBag.LinePropertyId.Id01C1);
		}
	}

	/// <summary>
	///  Implements ILineFormat.Weight getter.
	/// </summary>
	public double Weight
	{
		get
		{
			Refresh();
			return stub.GetWidth();
		}
		set
		{
			Refresh();
			// The upper bound is 1584, and the negated test also rejects NaN.
			if (!(value >= 0) || value > 1584)
				throw new ArgumentOutOfRangeException("Line weight must be from 0.0 to 1584.0.");
			this.Update(x => x.SetWidth(value));
		}
	}
	
	/// <summary>
	/// Implements ILineFormat.WeightDefined getter.
	/// </summary>
	public bool WeightDefined 
	{ 
		get
		{
			Refresh();
			return ShapeHelpers.AllSameStyle(m_shape, PropertyBag.LinePropertyId.Id01CB);
		}
	}

	/// <summary>
	/// Implements ILineFormat.Visible getter.
	/// </summary>
	public bool Visible
	{
		get
		{
			Refresh();
			return stub.GetFill().HasFill;
		}
		set
		{
			Refresh();
			this.Update(x => x.GetFill().HasFill = value);
		}
	}

	/// <summary>
	/// Implements ILineFormat.VisibleDefined getter.
	/// </summary>
	public bool VisibleDefined
	{ 
		get
		{
			Refresh();
			// Bits 8 and 46 are used as given to decide whether all items agree on the line flags.
			return ShapeHelpers.AllSameFlag(m_shape, PropertyBag.LinePropertyId.Id01FF, 8u, 46u);
		}
	}

	/// <summary>
	/// Constructor.
	/// </summary>
	internal LineFormat(IWorksheetItems shape)
	{
		m_shape = shape;
	}

	internal void Refresh()
	{
		m_shape.Refresh();
	}


	private LineFormat2 stub
	{
		// Getters read only the first item. The matching Defined properties report whether all
		// items agree.
		get { return this.m_shape[0].GetLine(); }
	}

	private void Update(System.Action<LineFormat2> action)
	{
		// Line changes go through one update applied across all items.
		PropertyBag.GradientStopOps.ForEachLine(this.m_shape, action);
	}
}
