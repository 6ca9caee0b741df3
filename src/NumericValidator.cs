/*
 * Checks a numeric entry against a range rule chosen by a Tone kind. Before each check the change
 * handler may rewrite the kind and bounds, and the new values persist in the fields. The entry is
 * then parsed from the trimmed text, or read from a NumericUpDown, and kept for GetParsedValue.
 * Kinds Zero, Three, Four and Six have fixed rules and messages; other kinds test against the
 * bounds from GetMinimumValue and GetMaximumValue.
 */
using System;
using System.Windows.Forms;

internal class NumericValidator : InputValidator
{
	private ChangeHandler changeHandler;
	private Tone rangeKind;
	private double minimum;
	private double maximum;
	private double parsedValue;

	internal NumericValidator(WorkbookSetContext context, ErrorProvider errorProvider, Control inputControl, Control errorControl, ChangeHandler changeHandler, Tone rangeKind, double minimum, double maximum) : base(context, errorProvider, inputControl, errorControl)
	{
		this.changeHandler += changeHandler;
		this.rangeKind = rangeKind;
		this.minimum = minimum;
		this.maximum = maximum;
	}

	/// <summary>
	/// Kinds Zero, Two, Three and Four have no upper bound, and Six caps at Int32.MaxValue. Only
	/// other kinds use the stored maximum.
	/// </summary>
	internal double GetMaximumValue()
	{
		switch (this.rangeKind)
		{
			case Tone.Zero:
			case Tone.Two:
			case Tone.Three:
			case Tone.Four:
			{
				return double.MaxValue;
			}
			case Tone.Six:
			{
				return System.Int32.MaxValue;
			}
		}
		return this.maximum;
	}

	internal double GetMinimumValue()
	{
		switch (this.rangeKind)
		{
			case Tone.Zero:
			{
				return double.MinValue;
			}
			case Tone.Three:
			case Tone.Four:
			case Tone.Six:
			{
				return 0;
			}
		}
		return this.minimum;
	}

	internal double GetParsedValue()
	{
		return this.parsedValue;
	}

	internal int GetParsedInteger()
	{
		// The cast truncates toward zero, for example 3.9 gives 3.
		return (int)this.parsedValue;
	}

	protected override string GetDefaultErrorMessage()
	{
		switch (this.rangeKind)
		{
			case Tone.Zero:
			{
				return "The value is not a valid number.";
			}
			case Tone.Two:
			{
				return "The value must be greater than " + this.GetMinimumValue() + ".";
			}
			case Tone.Three:
			{
				return "The value must be greater than zero.";
			}
			case Tone.Four:
			case Tone.Six:
			{
				return "The value must be greater than or equal to zero.";
			}
		}
		return "The value must be between " + this.GetMinimumValue() + " and " + this.GetMaximumValue() + ".";
	}

	protected override bool IsValueValid()
	{
		try
		{
			ChangeEventArgs changeEventArgs = new ChangeEventArgs(this.rangeKind, this.minimum, this.maximum);
			this.changeHandler(this.GetInputControl(), changeEventArgs);
			this.rangeKind = changeEventArgs.GetRangeKind();
			this.minimum = changeEventArgs.GetMinimum();
			this.maximum = changeEventArgs.GetMaximum();
			if (this.IsTextBox())
			{
				string s = this.GetInputControl().Text.Trim();
				// Kinds Zero to Four parse as double and all others as Int32, so "2.5" fails an
				// integer kind through the exception.
				switch (this.rangeKind)
				{
					case Tone.Zero:
					case Tone.One:
					case Tone.Two:
					case Tone.Three:
					case Tone.Four:
					{
						this.parsedValue = System.Double.Parse(s);
						break;
					}
					default:
					{
						this.parsedValue = System.Int32.Parse(s);
						break;
					}
				}
			}
			else
			{
				this.parsedValue = (double)this.GetAsNumericUpDown().Value;
			}
			switch (this.rangeKind)
			{
				case Tone.Zero:
				{
					return true;
				}
				case Tone.Three:
				{
					return this.parsedValue > 0;
				}
				case Tone.Four:
				case Tone.Six:
				{
					return this.parsedValue >= 0;
				}
			}
			// The range check is inclusive. Kind One with minimum 1 and maximum 10 rejects "12",
			// and GetDefaultErrorMessage then reports "between 1 and 10" using the bounds the
			// handler left.
			return (this.parsedValue >= this.GetMinimumValue() && this.parsedValue <= this.GetMaximumValue());
		}
		catch
		{
			// Any exception from the handler or from parsing, including empty or non-numeric text,
			// makes the value invalid.
			return false;
		}
	}
}
