/*
 * Holds the set of pending chart update steps as BorderFlag bits. UpdateLayout tests each bit with
 * a Needs method, and steps set or clear bits through masks.
 */
using System.Diagnostics;

internal class ChartUpdateFlags
{
	private BorderFlag flags;

	internal bool HasAnyFlag()
	{
		return this.flags != BorderFlag.None;
	}

	internal bool NeedsAxes()
	{
		return (this.flags & BorderFlag.Axes) != BorderFlag.None;
	}

	internal bool NeedsData()
	{
		return (this.flags & BorderFlag.Data) != BorderFlag.None;
	}

	internal bool NeedsLayout()
	{
		return (this.flags & BorderFlag.Layout) != BorderFlag.None;
	}

	internal bool NeedsGroups()
	{
		return (this.flags & BorderFlag.Groups) != BorderFlag.None;
	}

	internal bool NeedsTitle()
	{
		return (this.flags & BorderFlag.Title) != BorderFlag.None;
	}

	internal bool NeedsLegend()
	{
		return (this.flags & BorderFlag.Legend) != BorderFlag.None;
	}

	internal bool NeedsLegendMove()
	{
		return (this.flags & BorderFlag.LegendMove) != BorderFlag.None;
	}

	internal bool NeedsFormat()
	{
		return (this.flags & BorderFlag.Format) != BorderFlag.None;
	}

	internal bool NeedsRebuild()
	{
		return (this.flags & BorderFlag.Rebuild) != BorderFlag.None;
	}

	internal bool NeedsPlotFormat()
	{
		return (this.flags & BorderFlag.PlotFormat) != BorderFlag.None;
	}

	/// <summary>
	/// Conditional("DEBUG") removes calls to this method unless the caller is compiled with DEBUG
	/// defined.
	/// </summary>
	[Conditional("DEBUG")]
	internal void DumpState()
	{
	}

	/// <summary>
	/// Clears every bit in the mask and leaves the others as they are; clearing bits that are not
	/// set has no effect.
	/// </summary>
	internal void ClearFlags(BorderFlag mask)
	{
		this.flags &= ~mask;
	}

	internal void SetFlags(BorderFlag mask)
	{
		this.flags |= mask;
	}
}
