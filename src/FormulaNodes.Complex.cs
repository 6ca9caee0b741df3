using System;
using System.Globalization;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// A complex number as the IM functions read and write it: text such as "3+4i" or "-2.5j", or
	/// a plain number. The operations work on the value handed in and store the result in this
	/// instance; results that are not finite are reported by Format.
	/// </summary>
	internal partial struct Complex
	{
		/// <summary>The imaginary units that the text of the operands used.</summary>
		[Flags]
		internal enum UnitFlags
		{
			None = 0,
			I = 1,
			J = 2
		}

		internal double real;

		internal double imaginary;

		internal UnitFlags flags;

		internal Complex(double real, double imaginary, UnitFlags flags)
		{
			this.real = real;
			this.imaginary = imaginary;
			this.flags = flags;
		}

		internal double GetReal()
		{
			return this.real;
		}

		internal double GetImaginary()
		{
			return this.imaginary;
		}

		internal double GetModulus()
		{
			return Modulus(this.real, this.imaginary);
		}

		internal double GetArgument()
		{
			return Math.Atan2(this.imaginary, this.real);
		}

		/// <summary>
		/// Evaluates node into a pushed level and reads the value from there (see LoadSlot).
		/// </summary>
		internal void Load(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode node)
		{
			state.PushLevel();
			FormulaNodes.ResultWriter writer = state.CurrentNode2();
			if (node.ReturnsNumber())
			{
				node.Emit(ref state, writer);
			}
			else
			{
				node.BindTo(ref state, writer);
			}
			this.LoadSlot(ref state, writer);
			state.PopLevel();
		}

		/// <summary>
		/// Reads value: empty is 0, a number is a real value, text is parsed as a complex number
		/// (#NUM! when it is none), an error value passes its error on, anything else is #VALUE!.
		/// </summary>
		internal void LoadSlot(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter value)
		{
			this.real = 0.0;
			this.imaginary = 0.0;
			this.flags = UnitFlags.None;
			value.ApplyValueLite(ref state);
			switch (value.GetKind())
			{
			case FormulaNodes.ArgumentKind.Empty2:
				break;
			case FormulaNodes.ArgumentKind.Number2:
				this.real = value.method_14();
				break;
			case FormulaNodes.ArgumentKind.Name2:
			{
				CharBuffer text = value.GetText();
				if (!this.Parse(ref text, state.GetWorkbookCalculator().DecimalSeparator()))
				{
					state.set_Error(ValueError.Num);
				}
				break;
			}
			case FormulaNodes.ArgumentKind.ErrorValue:
				state.set_Error(value.method_0());
				break;
			default:
				state.set_Error(ValueError.Value);
				break;
			}
		}

		/// <summary>
		/// Sets the buffer to the value as text: the real part, then the signed imaginary part and its unit
		/// ("i" unless an operand used "j"); a zero part is left out, and 1 and -1 are written as
		/// the bare unit. Operands that used both units give #VALUE!, a part that is not finite
		/// gives #NUM!.
		/// </summary>
		internal void Format(ref CalcEngine.EvalState state, ref CharBuffer buffer)
		{
			// The buffer is set to the text, not appended to: callers pass the buffer of an
			// EvaluateText, which holds the text of an earlier value.
			buffer.SetLength(0);
			if (this.flags == (UnitFlags.I | UnitFlags.J))
			{
				state.set_Error(ValueError.Value);
				return;
			}
			if (double.IsNaN(this.real) || double.IsInfinity(this.real) || double.IsNaN(this.imaginary) || double.IsInfinity(this.imaginary))
			{
				state.set_Error(ValueError.Num);
				return;
			}
			CalculationSettings settings = state.GetWorkbookCalculator();
			if (this.imaginary == 0.0)
			{
				buffer.AppendNumber(this.real, 15, settings);
				return;
			}
			if (this.real != 0.0)
			{
				buffer.AppendNumber(this.real, 15, settings);
				if (this.imaginary > 0.0)
				{
					buffer.Append('+');
				}
			}
			if (this.imaginary == -1.0)
			{
				buffer.Append('-');
			}
			else if (this.imaginary != 1.0)
			{
				buffer.AppendNumber(this.imaginary, 15, settings);
			}
			buffer.Append(((this.flags & UnitFlags.J) != 0) ? 'j' : 'i');
		}

		internal void SetConjugate(FormulaNodes.Complex value)
		{
			this = new FormulaNodes.Complex(value.real, -value.imaginary, value.flags);
		}

		internal void SetCos(FormulaNodes.Complex value)
		{
			this = new FormulaNodes.Complex(Math.Cos(value.real) * Math.Cosh(value.imaginary), -Math.Sin(value.real) * Math.Sinh(value.imaginary), value.flags);
		}

		internal void SetSin(FormulaNodes.Complex value)
		{
			this = new FormulaNodes.Complex(Math.Sin(value.real) * Math.Cosh(value.imaginary), Math.Cos(value.real) * Math.Sinh(value.imaginary), value.flags);
		}

		internal void SetExp(FormulaNodes.Complex value)
		{
			double scale = Math.Exp(value.real);
			this = new FormulaNodes.Complex(scale * Math.Cos(value.imaginary), scale * Math.Sin(value.imaginary), value.flags);
		}

		/// <summary>The principal natural logarithm; the logarithm of 0 is not finite.</summary>
		internal void SetLn(FormulaNodes.Complex value)
		{
			this = new FormulaNodes.Complex(Math.Log(Modulus(value.real, value.imaginary)), Math.Atan2(value.imaginary, value.real), value.flags);
		}

		internal void SetLog10(FormulaNodes.Complex value)
		{
			this.SetLn(value);
			this.real /= Math.Log(10.0);
			this.imaginary /= Math.Log(10.0);
		}

		internal void SetLog2(FormulaNodes.Complex value)
		{
			this.SetLn(value);
			this.real /= Math.Log(2.0);
			this.imaginary /= Math.Log(2.0);
		}

		/// <summary>
		/// value raised to power in polar form; 0 to a power of 0 or less is not finite.
		/// </summary>
		internal void SetPower(FormulaNodes.Complex value, double power)
		{
			double modulus = Modulus(value.real, value.imaginary);
			if (modulus == 0.0)
			{
				this = new FormulaNodes.Complex((power > 0.0) ? 0.0 : double.PositiveInfinity, 0.0, value.flags);
				return;
			}
			double scale = Math.Pow(modulus, power);
			double angle = power * Math.Atan2(value.imaginary, value.real);
			this = new FormulaNodes.Complex(scale * Math.Cos(angle), scale * Math.Sin(angle), value.flags);
		}

		/// <summary>The principal square root, in polar form.</summary>
		internal void SetSqrt(FormulaNodes.Complex value)
		{
			double scale = Math.Sqrt(Modulus(value.real, value.imaginary));
			double angle = Math.Atan2(value.imaginary, value.real) / 2.0;
			this = new FormulaNodes.Complex(scale * Math.Cos(angle), scale * Math.Sin(angle), value.flags);
		}

		/// <summary>The length of (x, y), scaled so that large parts do not overflow.</summary>
		private static double Modulus(double x, double y)
		{
			x = Math.Abs(x);
			y = Math.Abs(y);
			double larger = Math.Max(x, y);
			if (larger == 0.0 || double.IsInfinity(larger))
			{
				return larger;
			}
			double smaller = Math.Min(x, y) / larger;
			return larger * Math.Sqrt(1.0 + smaller * smaller);
		}

		/// <summary>
		/// Parses text of the form [real][(+|-)[imaginary](i|j)] with no spaces; a missing
		/// imaginary coefficient is 1. Empty text is 0. False when text is no complex number.
		/// </summary>
		private bool Parse(ref CharBuffer text, char decimalSeparator)
		{
			int length = text.Length();
			int position = 0;
			if (length == 0)
			{
				return true;
			}
			double first;
			bool hasFirst = ScanNumber(ref text, ref position, decimalSeparator, true, out first);
			if (position == length)
			{
				if (!hasFirst)
				{
					return false;
				}
				this.real = first;
				return true;
			}
			if (position == length - 1 && IsUnit(text.CharAt(position)))
			{
				// Only an imaginary part: "4i", "-i", "i".
				if (!hasFirst)
				{
					first = SignOnly(ref text, position);
					if (double.IsNaN(first))
					{
						return false;
					}
				}
				this.imaginary = first;
				this.flags = UnitFromChar(text.CharAt(position));
				return true;
			}
			if (!hasFirst)
			{
				return false;
			}
			char sign = text.CharAt(position);
			if (sign != '+' && sign != '-')
			{
				return false;
			}
			int signPosition = position;
			double second;
			bool hasSecond = ScanNumber(ref text, ref position, decimalSeparator, true, out second);
			if (position != length - 1 || !IsUnit(text.CharAt(position)))
			{
				return false;
			}
			if (!hasSecond)
			{
				if (position != signPosition + 1)
				{
					return false;
				}
				second = (sign == '-') ? -1.0 : 1.0;
			}
			this.real = first;
			this.imaginary = second;
			this.flags = UnitFromChar(text.CharAt(position));
			return true;
		}

		/// <summary>
		/// The coefficient of a unit that stands alone or after a bare sign: 1, -1, or NaN when
		/// something else comes before it.
		/// </summary>
		private static double SignOnly(ref CharBuffer text, int unitPosition)
		{
			if (unitPosition == 0)
			{
				return 1.0;
			}
			if (unitPosition == 1)
			{
				char sign = text.CharAt(0);
				if (sign == '-')
				{
					return -1.0;
				}
				if (sign == '+')
				{
					return 1.0;
				}
			}
			return double.NaN;
		}

		private static bool IsUnit(char ch)
		{
			return ch == 'i' || ch == 'j';
		}

		private static UnitFlags UnitFromChar(char ch)
		{
			return (ch == 'j') ? UnitFlags.J : UnitFlags.I;
		}

		/// <summary>
		/// Reads an optionally signed decimal number with an optional exponent from position. On
		/// success position moves past it; otherwise position moves past the sign alone (when
		/// there is one) and false is returned.
		/// </summary>
		private static bool ScanNumber(ref CharBuffer text, ref int position, char decimalSeparator, bool allowSign, out double value)
		{
			value = 0.0;
			int length = text.Length();
			int start = position;
			int index = position;
			if (allowSign && index < length && (text.CharAt(index) == '+' || text.CharAt(index) == '-'))
			{
				index++;
			}
			int signEnd = index;
			int digits = 0;
			while (index < length && char.IsDigit(text.CharAt(index)))
			{
				index++;
				digits++;
			}
			if (index < length && text.CharAt(index) == decimalSeparator)
			{
				index++;
				while (index < length && char.IsDigit(text.CharAt(index)))
				{
					index++;
					digits++;
				}
			}
			if (digits == 0)
			{
				position = signEnd;
				return false;
			}
			if (index < length && (text.CharAt(index) == 'e' || text.CharAt(index) == 'E'))
			{
				int exponent = index + 1;
				if (exponent < length && (text.CharAt(exponent) == '+' || text.CharAt(exponent) == '-'))
				{
					exponent++;
				}
				int exponentDigits = exponent;
				while (exponent < length && char.IsDigit(text.CharAt(exponent)))
				{
					exponent++;
				}
				if (exponent > exponentDigits)
				{
					index = exponent;
				}
			}
			System.Text.StringBuilder number = new System.Text.StringBuilder(index - start);
			for (int i = start; i < index; i++)
			{
				char ch = text.CharAt(i);
				number.Append((ch == decimalSeparator) ? '.' : ch);
			}
			if (!double.TryParse(number.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				position = signEnd;
				return false;
			}
			position = index;
			return true;
		}
	}
}
