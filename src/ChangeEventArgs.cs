/*
 * Carries a range kind with its minimum and maximum to a change handler. NumericValidator reads
 * all three values back after the call, so a handler can change the validation rules through the
 * setters.
 */
using System;

internal class ChangeEventArgs: System.EventArgs
{
	private double minimum;
	private double maximum;
	private Tone rangeKind;

	internal ChangeEventArgs(Tone rangeKind, double minimum, double maximum)
	{
		this.rangeKind = rangeKind;
		this.minimum = minimum;
		this.maximum = maximum;
	}

	internal Tone GetRangeKind()
	{
		return this.rangeKind;
	}

	internal void SetRangeKind(Tone value)
	{
		this.rangeKind = value;
	}

	internal double GetMaximum()
	{
		return this.maximum;
	}

	internal void SetMaximum(double value)
	{
		this.maximum = value;
	}

	internal double GetMinimum()
	{
		return this.minimum;
	}

	internal void SetMinimum(double value)
	{
		this.minimum = value;
	}
}
