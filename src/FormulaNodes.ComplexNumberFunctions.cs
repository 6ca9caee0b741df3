/*
 * Complex arithmetic for formula evaluation, plus function nodes that each load one or two complex
 * operands, apply a single operation, and return either a number or formatted text. Divide uses
 * the textbook quotient and, only when a part comes out infinite, NaN or exactly zero, estimates
 * decimal exponents and recomputes that part on rescaled operands so the squares and products stay
 * inside double range. Add, Subtract and Multiply use the plain formulas, and every operation ORs
 * both operands' flags into its result. Each node checks its argument count, then loads operands
 * from child nodes (Load) or from evaluation slots (LoadSlot), and delivers the result through
 * BindTo, StoreError, ReadCoordinate or, for text nodes, EvaluateText. Text nodes transform a
 * local copy of the operand with one Complex method and format it into a character buffer, while
 * number nodes pass a scalar through state.ValidateNumber.
 */
using SpreadsheetGear;
internal partial class FormulaNodes
{
	internal partial struct Complex
	{
		/// <summary>
		/// Computes (a+bi)/(c+di) as ((ac+bd) + (bc−ad)i)/(c²+d²). For (1+2i)/(3+4i) the
		/// denominator is 25, the real part (3+8)/25 = 0.44 and the imaginary part (6−4)/25 = 0.08.
		/// Neither part is zero or non-finite, so the slow path is skipped and they are returned
		/// directly. The slow path rewrites at most realPart and imaginaryPart and never the flags.
		/// </summary>
		public static FormulaNodes.Complex Divide(FormulaNodes.Complex dividend, FormulaNodes.Complex divisor)
		{
			// A zero divisor is not reported as an error here. Both parts become positive infinity
			// whatever the dividend's sign or size, and the operand flags are still combined.
			if (divisor.real == 0.0 && divisor.imaginary == 0.0)
			{
				return new FormulaNodes.Complex(double.PositiveInfinity, double.PositiveInfinity, dividend.flags | divisor.flags);
			}
			// c²+d² overflows to infinity for divisors beyond about 1e154 and underflows to zero
			// below about 1e-162. Either way the quotient parts below come out as 0, infinity or
			// NaN even when the true quotient is representable.
			double denominator = divisor.real * divisor.real + divisor.imaginary * divisor.imaginary;
			double realPart = (dividend.real * divisor.real + dividend.imaginary * divisor.imaginary) / denominator;
			double imaginaryPart = (dividend.imaginary * divisor.real - dividend.real * divisor.imaginary) / denominator;
			// Any non-finite or exactly zero part sends the whole quotient down the slow path. An
			// ordinary real quotient such as (1+0i)/(1+0i), whose imaginary part is exactly 0,
			// therefore enters it too, and the range tests below are what let such genuine zeros
			// through unchanged.
			if (double.IsInfinity(realPart) || double.IsNaN(realPart) || double.IsInfinity(imaginaryPart) || double.IsNaN(imaginaryPart) || realPart == 0.0 || imaginaryPart == 0.0)
			{
				// Each estimate multiplies the value from MathHelper.GetExponent by 0.301, close
				// to log10 2, and truncates. The results act as rough decimal exponents, on the
				// same scale as the ±200, ±400, 310 and -324 thresholds below. A zero component
				// gets -325, below the smallest double exponent, so it loses any maximum against a
				// nonzero candidate.
				int dividendRealExp = (dividend.real != 0.0) ? ((int)(0.301 * MathHelper.GetExponent(ref dividend.real))) : -325;
				int divisorRealExp = (divisor.real != 0.0) ? ((int)(0.301 * MathHelper.GetExponent(ref divisor.real))) : -325;
				int dividendImaginaryExp = (dividend.imaginary != 0.0) ? ((int)(0.301 * MathHelper.GetExponent(ref dividend.imaginary))) : -325;
				int divisorImaginaryExp = (divisor.imaginary != 0.0) ? ((int)(0.301 * MathHelper.GetExponent(ref divisor.imaginary))) : -325;
				// The size of c²+d² is estimated as the larger of its two squares. This ignores
				// the at most doubling that adding the smaller square can cause.
				int twiceDivisorRealExp = 2 * divisorRealExp;
				int twiceDivisorImaginaryExp = 2 * divisorImaginaryExp;
				int denominatorExp = (twiceDivisorRealExp > twiceDivisorImaginaryExp) ? twiceDivisorRealExp : twiceDivisorImaginaryExp;
				// Product exponents add the factors' estimates. realExp takes the larger of the ac
				// and bd terms of the real numerator, and imaginaryExp the larger of the bc and ad
				// terms of the imaginary numerator.
				int realProductExp = dividendRealExp + divisorRealExp;
				int imaginaryProductExp = dividendImaginaryExp + divisorImaginaryExp;
				int crossProductExp = dividendImaginaryExp + divisorRealExp;
				int otherCrossProductExp = dividendRealExp + divisorImaginaryExp;
				int realExp = (realProductExp > imaginaryProductExp) ? realProductExp : imaginaryProductExp;
				int imaginaryExp = (crossProductExp > otherCrossProductExp) ? crossProductExp : otherCrossProductExp;
				// The real part is recomputed only when the estimated quotient exponent, realExp −
				// denominatorExp, lies strictly between -324 and 310. Outside that window realPart
				// keeps its fast-path value. For (1+0i)/(1+0i) the difference is about 0 and
				// realPart is 1, so neither flag below is set and nothing changes.
				if (realExp - denominatorExp < 310 && realExp - denominatorExp > -324)
				{
					// NaN comes from 0/0 or ∞/∞, which says nothing about size, so the exponent
					// difference decides. Above -5 it counts as an overflow, and otherwise as an
					// underflow, so every NaN inside the window lands in exactly one branch. An
					// infinite part is always an overflow and an exact zero always an underflow.
					bool realOverflow = double.IsInfinity(realPart) || (double.IsNaN(realPart) && realExp - denominatorExp > -5);
					bool realUnderflow = !realOverflow && (realPart == 0.0 || (double.IsNaN(realPart) && realExp - denominatorExp < 5));
					// Example: 1/(1e250+0i). c² overflows, the denominator is infinity and
					// realPart = 1e250/∞ = 0. The estimates are about 0 for a and about 250 for c,
					// so denominatorExp is about 500 and realExp about 250. Their difference of
					// about -250 is inside the window, and realPart == 0 marks an underflow.
					if (realUnderflow)
					{
						int scale = 0;
						// A huge divisor has its components scaled down before squaring. Each
						// component times 1e-200, squared, shrinks the denominator by 1e-400, so
						// scale starts at -400 to undo it. In the example above, (1e250 × 1e-200)²
						// = 1e100 and scale = -400. A tiny one, as when both c² and ac underflowed,
						// is scaled up as in the overflow branch.
						if (denominatorExp > 400)
						{
							denominator = MathHelper.Power(divisor.real * MathHelper.Pow10(-200), 2.0) + MathHelper.Power(divisor.imaginary * MathHelper.Pow10(-200), 2.0);
							scale = -400;
						}
						else if (denominatorExp > 200)
						{
							denominator = MathHelper.Power(divisor.real * MathHelper.Pow10(-100), 2.0) + MathHelper.Power(divisor.imaginary * MathHelper.Pow10(-100), 2.0);
							scale = -200;
						}
						else if (denominatorExp < -400)
						{
							denominator = MathHelper.Power(divisor.real * MathHelper.Pow10(200), 2.0) + MathHelper.Power(divisor.imaginary * MathHelper.Pow10(200), 2.0);
							scale = 400;
						}
						else if (denominatorExp < -200)
						{
							denominator = MathHelper.Power(divisor.real * MathHelper.Pow10(100), 2.0) + MathHelper.Power(divisor.imaginary * MathHelper.Pow10(100), 2.0);
							scale = 200;
						}
						// a, b, c and d are local copies, so scaling them leaves divisor.real and
						// divisor.imaginary, which fed the denominator above, untouched. The
						// denominator and numerator scalings are therefore chosen independently
						// and both folded into scale. Continuing the example, realExp of about 250
						// takes the 1e-100 step, giving a = 1e-100 and c = 1e150, and scale
						// becomes -400 + 200 = -200.
						double a = dividend.real;
						double b = dividend.imaginary;
						double c = divisor.real;
						double d = divisor.imaginary;
						if (realExp > 400)
						{
							a *= MathHelper.Pow10(-200);
							b *= MathHelper.Pow10(-200);
							c *= MathHelper.Pow10(-200);
							d *= MathHelper.Pow10(-200);
							scale += 400;
						}
						else if (realExp > 200)
						{
							a *= MathHelper.Pow10(-100);
							b *= MathHelper.Pow10(-100);
							c *= MathHelper.Pow10(-100);
							d *= MathHelper.Pow10(-100);
							scale += 200;
						}
						else if (realExp < -400)
						{
							a *= MathHelper.Pow10(200);
							b *= MathHelper.Pow10(200);
							c *= MathHelper.Pow10(200);
							d *= MathHelper.Pow10(200);
							scale -= 400;
						}
						else if (realExp < -200)
						{
							a *= MathHelper.Pow10(100);
							b *= MathHelper.Pow10(100);
							c *= MathHelper.Pow10(100);
							d *= MathHelper.Pow10(100);
							scale -= 200;
						}
						// Scaling all four inputs by p multiplies a·c + b·d by p², which the scale
						// adjustment above cancels. In the example, a·c = 1e50 and the quotient is
						// 1e50/1e100 = 1e-50. ScaleByPowerOfTen with scale -200 then yields
						// 1e-250, the true quotient.
						realPart = (a * c + b * d) / denominator;
						MathHelper.ScaleByPowerOfTen(ref realPart, scale);
					}
					else if (realOverflow)
					{
						int scale = 0;
						// This mirrors the underflow branch. A tiny divisor has its components
						// scaled up by 1e200 or 1e100 so the squares stay nonzero, and scale
						// starts positive to compensate. A huge one, as when both c² and ac
						// overflowed, is scaled down as in the underflow branch.
						if (denominatorExp < -400)
						{
							denominator = MathHelper.Power(divisor.real * MathHelper.Pow10(200), 2.0) + MathHelper.Power(divisor.imaginary * MathHelper.Pow10(200), 2.0);
							scale = 400;
						}
						else if (denominatorExp < -200)
						{
							denominator = MathHelper.Power(divisor.real * MathHelper.Pow10(100), 2.0) + MathHelper.Power(divisor.imaginary * MathHelper.Pow10(100), 2.0);
							scale = 200;
						}
						else if (denominatorExp > 400)
						{
							denominator = MathHelper.Power(divisor.real * MathHelper.Pow10(-200), 2.0) + MathHelper.Power(divisor.imaginary * MathHelper.Pow10(-200), 2.0);
							scale = -400;
						}
						else if (denominatorExp > 200)
						{
							denominator = MathHelper.Power(divisor.real * MathHelper.Pow10(-100), 2.0) + MathHelper.Power(divisor.imaginary * MathHelper.Pow10(-100), 2.0);
							scale = -200;
						}
						// The four denominator tests above run in a different order from the
						// underflow branch. They are mutually exclusive, though, so both branches
						// pick the same denominator scaling for the same divisor. From here on the
						// computation matches the underflow branch step for step.
						double a = dividend.real;
						double b = dividend.imaginary;
						double c = divisor.real;
						double d = divisor.imaginary;
						if (realExp > 400)
						{
							a *= MathHelper.Pow10(-200);
							b *= MathHelper.Pow10(-200);
							c *= MathHelper.Pow10(-200);
							d *= MathHelper.Pow10(-200);
							scale += 400;
						}
						else if (realExp > 200)
						{
							a *= MathHelper.Pow10(-100);
							b *= MathHelper.Pow10(-100);
							c *= MathHelper.Pow10(-100);
							d *= MathHelper.Pow10(-100);
							scale += 200;
						}
						else if (realExp < -400)
						{
							a *= MathHelper.Pow10(200);
							b *= MathHelper.Pow10(200);
							c *= MathHelper.Pow10(200);
							d *= MathHelper.Pow10(200);
							scale -= 400;
						}
						else if (realExp < -200)
						{
							a *= MathHelper.Pow10(100);
							b *= MathHelper.Pow10(100);
							c *= MathHelper.Pow10(100);
							d *= MathHelper.Pow10(100);
							scale -= 200;
						}
						// Example: 1e200/1e200. Both a·c and c² overflow, so realPart = ∞/∞ = NaN
						// with a difference near 0, which counts as overflow. realExp and
						// denominatorExp are the same sum of the same estimates, so both pick the
						// same tier. Shrinking the denominator by 10^-2k and the numerator by
						// 10^-2k makes scale net to 0, and realPart = 1.
						realPart = (a * c + b * d) / denominator;
						MathHelper.ScaleByPowerOfTen(ref realPart, scale);
					}
				}
				// The imaginary part gets the same treatment using imaginaryExp. In the
				// 1/(1e250+0i) example, imaginaryExp is about -325 + 250 = -75 and the difference
				// about -575. That is below -324, so imaginaryPart stays 0, which is correct.
				if (imaginaryExp - denominatorExp < 310 && imaginaryExp - denominatorExp > -324)
				{
					bool imaginaryOverflow = double.IsInfinity(imaginaryPart) || (double.IsNaN(imaginaryPart) && imaginaryExp - denominatorExp > -5);
					bool imaginaryUnderflow = !imaginaryOverflow && (imaginaryPart == 0.0 || (double.IsNaN(imaginaryPart) && imaginaryExp - denominatorExp < 5));
					if (imaginaryUnderflow)
					{
						int scale = 0;
						// denominator may already have been rescaled by the real branch. The
						// choice here depends only on denominatorExp, so this recomputes the same
						// value, and with no tier hit both branches use the first-computed c²+d².
						if (denominatorExp > 400)
						{
							denominator = MathHelper.Power(divisor.real * MathHelper.Pow10(-200), 2.0) + MathHelper.Power(divisor.imaginary * MathHelper.Pow10(-200), 2.0);
							scale = -400;
						}
						else if (denominatorExp > 200)
						{
							denominator = MathHelper.Power(divisor.real * MathHelper.Pow10(-100), 2.0) + MathHelper.Power(divisor.imaginary * MathHelper.Pow10(-100), 2.0);
							scale = -200;
						}
						else if (denominatorExp < -400)
						{
							denominator = MathHelper.Power(divisor.real * MathHelper.Pow10(200), 2.0) + MathHelper.Power(divisor.imaginary * MathHelper.Pow10(200), 2.0);
							scale = 400;
						}
						else if (denominatorExp < -200)
						{
							denominator = MathHelper.Power(divisor.real * MathHelper.Pow10(100), 2.0) + MathHelper.Power(divisor.imaginary * MathHelper.Pow10(100), 2.0);
							scale = 200;
						}
						double a = dividend.real;
						double b = dividend.imaginary;
						double c = divisor.real;
						double d = divisor.imaginary;
						if (imaginaryExp > 400)
						{
							a *= MathHelper.Pow10(-200);
							b *= MathHelper.Pow10(-200);
							c *= MathHelper.Pow10(-200);
							d *= MathHelper.Pow10(-200);
							scale += 400;
						}
						else if (imaginaryExp > 200)
						{
							a *= MathHelper.Pow10(-100);
							b *= MathHelper.Pow10(-100);
							c *= MathHelper.Pow10(-100);
							d *= MathHelper.Pow10(-100);
							scale += 200;
						}
						else if (imaginaryExp < -400)
						{
							a *= MathHelper.Pow10(200);
							b *= MathHelper.Pow10(200);
							c *= MathHelper.Pow10(200);
							d *= MathHelper.Pow10(200);
							scale -= 400;
						}
						else if (imaginaryExp < -200)
						{
							a *= MathHelper.Pow10(100);
							b *= MathHelper.Pow10(100);
							c *= MathHelper.Pow10(100);
							d *= MathHelper.Pow10(100);
							scale -= 200;
						}
						// The numerator b·c − a·d matches the fast-path imaginary formula, with
						// the same sign order.
						imaginaryPart = (b * c - a * d) / denominator;
						MathHelper.ScaleByPowerOfTen(ref imaginaryPart, scale);
					}
					else if (imaginaryOverflow)
					{
						int scale = 0;
						if (denominatorExp < -400)
						{
							denominator = MathHelper.Power(divisor.real * MathHelper.Pow10(200), 2.0) + MathHelper.Power(divisor.imaginary * MathHelper.Pow10(200), 2.0);
							scale = 400;
						}
						else if (denominatorExp < -200)
						{
							denominator = MathHelper.Power(divisor.real * MathHelper.Pow10(100), 2.0) + MathHelper.Power(divisor.imaginary * MathHelper.Pow10(100), 2.0);
							scale = 200;
						}
						else if (denominatorExp > 400)
						{
							denominator = MathHelper.Power(divisor.real * MathHelper.Pow10(-200), 2.0) + MathHelper.Power(divisor.imaginary * MathHelper.Pow10(-200), 2.0);
							scale = -400;
						}
						else if (denominatorExp > 200)
						{
							denominator = MathHelper.Power(divisor.real * MathHelper.Pow10(-100), 2.0) + MathHelper.Power(divisor.imaginary * MathHelper.Pow10(-100), 2.0);
							scale = -200;
						}
						double a = dividend.real;
						double b = dividend.imaginary;
						double c = divisor.real;
						double d = divisor.imaginary;
						if (imaginaryExp > 400)
						{
							a *= MathHelper.Pow10(-200);
							b *= MathHelper.Pow10(-200);
							c *= MathHelper.Pow10(-200);
							d *= MathHelper.Pow10(-200);
							scale += 400;
						}
						else if (imaginaryExp > 200)
						{
							a *= MathHelper.Pow10(-100);
							b *= MathHelper.Pow10(-100);
							c *= MathHelper.Pow10(-100);
							d *= MathHelper.Pow10(-100);
							scale += 200;
						}
						else if (imaginaryExp < -400)
						{
							a *= MathHelper.Pow10(200);
							b *= MathHelper.Pow10(200);
							c *= MathHelper.Pow10(200);
							d *= MathHelper.Pow10(200);
							scale -= 400;
						}
						else if (imaginaryExp < -200)
						{
							a *= MathHelper.Pow10(100);
							b *= MathHelper.Pow10(100);
							c *= MathHelper.Pow10(100);
							d *= MathHelper.Pow10(100);
							scale -= 200;
						}
						// The imaginary overflow branch mirrors its underflow twin just as the
						// real pair does, including the mutually exclusive denominator tests.
						imaginaryPart = (b * c - a * d) / denominator;
						MathHelper.ScaleByPowerOfTen(ref imaginaryPart, scale);
					}
				}
			}
			// Parts the slow path did not touch keep their fast-path values, including genuine
			// zeros and any infinity or NaN whose estimate fell outside the window.
			return new FormulaNodes.Complex(realPart, imaginaryPart, dividend.flags | divisor.flags);
		}

		/// <summary>
		/// (a+bi)(c+di) = (ac−bd) + (bc+ad)i with no rescaling, so an overflowing product gives
		/// infinity or NaN as plain double arithmetic does. For example, (1+2i)(3+4i) = (3−8) +
		/// (6+4)i = −5+10i.
		/// </summary>
		public static FormulaNodes.Complex Multiply(FormulaNodes.Complex left, FormulaNodes.Complex right)
		{
			return new FormulaNodes.Complex(left.real * right.real - left.imaginary * right.imaginary, left.imaginary * right.real + left.real * right.imaginary, left.flags | right.flags);
		}

		/// <summary>
		/// Adds part by part, for example (1+2i) + (3−5i) = 4−3i. Any flag bit set on either input
		/// survives in the result.
		/// </summary>
		public static FormulaNodes.Complex Add(FormulaNodes.Complex left, FormulaNodes.Complex right)
		{
			return new FormulaNodes.Complex(left.real + right.real, left.imaginary + right.imaginary, left.flags | right.flags);
		}

		/// <summary>
		/// Subtracts right from left part by part, so (5+3i) − (2+7i) = 3−4i. Unlike Add, the
		/// operand order matters.
		/// </summary>
		public static FormulaNodes.Complex Subtract(FormulaNodes.Complex left, FormulaNodes.Complex right)
		{
			return new FormulaNodes.Complex(left.real - right.real, left.imaginary - right.imaginary, left.flags | right.flags);
		}
	}

	/// <summary>
	/// A number node whose value is value.GetModulus() of its single argument, validated. All three
	/// entry points share ComputeValue and differ only in where the operand comes from and where
	/// the number goes.
	/// </summary>
	internal class ComplexModulus : FormulaNodes.ArgumentCheckedFunctionBase
	{
		/// <summary>
		/// Number with flag_15. The node yields one number and accepts only single
		/// values, not ranges.
		/// </summary>
		internal ComplexModulus(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode parent) : base(engine, kind, (FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15), args, parent)
		{
		}

		/// <summary>
		/// Delegates to ReadDouble, so a wrong argument count makes the writer receive 0.0.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
		{
			writer.SetNumber(ReadDouble(ref state));
		}

		/// <summary>
		/// Takes the operand from the pre-evaluated slot at index rather than from the child node.
		/// A wrong count or a load error leaves sink unwritten.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
		{
			if (base.CheckExactCount(ref state, 1))
			{
				FormulaNodes.Complex value = default(FormulaNodes.Complex);
				value.LoadSlot(ref state, state.Slots[index]);

				if (!state.HasError())
				{
					sink.SetNumber(ComputeValue(ref state, value));
				}
			}
		}

		/// <summary>
		/// Every path writes slot exactly once: the validated number on success, or whatever
		/// state.WriteResult records after a count or load failure.
		/// </summary>
		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (base.CheckExactCount(ref state, 1))
			{
				FormulaNodes.Complex value = default(FormulaNodes.Complex);
				value.Load(ref state, this.arguments[0]);

				if (!state.HasError())
				{
					slot.StoreNumberValue(ref state, ComputeValue(ref state, value));
					return;
				}
				state.WriteResult(ref slot);

				return;
			}
			state.WriteResult(ref slot);
		}

		/// <summary>
		/// Only a count failure short-circuits, and it returns 0.0. ComputeValue still runs when
		/// Load left an error in state, unlike in StoreError and ReadCoordinate.
		/// </summary>
		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (base.CheckExactCount(ref state, 1))
			{
				FormulaNodes.Complex value = default(FormulaNodes.Complex);
				value.Load(ref state, this.arguments[0]);

				return ComputeValue(ref state, value);
			}
			return 0.0;
		}

		/// <summary>
		/// Every entry point funnels through here, so ValidateNumber sees each result before it is
		/// stored or returned.
		/// </summary>
		private double ComputeValue(ref CalcEngine.EvalState state, FormulaNodes.Complex value)
		{
			return state.ValidateNumber(value.GetModulus());
		}
	}

	/// <summary>
	/// Has the same structure as the modulus node, but the value is value.GetImaginary() of the
	/// single argument, passed through ValidateNumber.
	/// </summary>
	internal class ComplexArgument : FormulaNodes.ArgumentCheckedFunctionBase
	{
		internal ComplexArgument(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode parent) : base(engine, kind, (FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15), args, parent)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
		{
			writer.SetNumber(ReadDouble(ref state));
		}

		/// <summary>
		/// As in the modulus node, a load error from the slot leaves sink unwritten.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
		{
			if (base.CheckExactCount(ref state, 1))
			{
				FormulaNodes.Complex value = default(FormulaNodes.Complex);
				value.LoadSlot(ref state, state.Slots[index]);

				if (!state.HasError())
				{
					sink.SetNumber(ComputeValue(ref state, value));
				}
			}
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (base.CheckExactCount(ref state, 1))
			{
				FormulaNodes.Complex value = default(FormulaNodes.Complex);
				value.Load(ref state, this.arguments[0]);

				if (!state.HasError())
				{
					slot.StoreNumberValue(ref state, ComputeValue(ref state, value));
					return;
				}
				state.WriteResult(ref slot);

				return;
			}
			state.WriteResult(ref slot);
		}

		/// <summary>
		/// Returns 0.0 for a wrong argument count and otherwise computes even after a load error.
		/// </summary>
		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (base.CheckExactCount(ref state, 1))
			{
				FormulaNodes.Complex value = default(FormulaNodes.Complex);
				value.Load(ref state, this.arguments[0]);

				return ComputeValue(ref state, value);
			}
			return 0.0;
		}

		private double ComputeValue(ref CalcEngine.EvalState state, FormulaNodes.Complex value)
		{
			return state.ValidateNumber(value.GetImaginary());
		}
	}

	/// <summary>
	/// A number node that validates value.GetArgument() of its single argument and reports Div0 for
	/// a 0+0i operand.
	/// </summary>
	internal class ComplexReciprocal : FormulaNodes.ArgumentCheckedFunctionBase
	{
		internal ComplexReciprocal(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode parent) : base(engine, kind, (FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15), args, parent)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
		{
			writer.SetNumber(ReadDouble(ref state));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
		{
			if (base.CheckExactCount(ref state, 1))
			{
				FormulaNodes.Complex value = default(FormulaNodes.Complex);
				value.LoadSlot(ref state, state.Slots[index]);

				if (!state.HasError())
				{
					sink.SetNumber(ComputeValue(ref state, value));
				}
			}
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (base.CheckExactCount(ref state, 1))
			{
				FormulaNodes.Complex value = default(FormulaNodes.Complex);
				value.Load(ref state, this.arguments[0]);

				if (!state.HasError())
				{
					slot.StoreNumberValue(ref state, ComputeValue(ref state, value));
					return;
				}
				state.WriteResult(ref slot);

				return;
			}
			state.WriteResult(ref slot);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (base.CheckExactCount(ref state, 1))
			{
				FormulaNodes.Complex value = default(FormulaNodes.Complex);
				value.Load(ref state, this.arguments[0]);

				return ComputeValue(ref state, value);
			}
			return 0.0;
		}

		private double ComputeValue(ref CalcEngine.EvalState state, FormulaNodes.Complex value)
		{
			// Setting Div0 does not return early. GetArgument is still computed and validated, and
			// the error stays in state, where StoreError and ReadCoordinate test HasError and
			// ReadDouble does not.
			if (value.GetReal() == 0.0 && value.GetImaginary() == 0.0)
			{
				state.set_Error(SpreadsheetGear.ValueError.Div0);
			}
			return state.ValidateNumber(value.GetArgument());
		}
	}

	/// <summary>
	/// A text node whose StoreResult replaces the loaded operand with value.SetConjugate(value) and
	/// formats the result.
	/// </summary>
	internal class ComplexSqrt : FormulaNodes.ArgumentCheckedFunctionBase
	{
		/// <summary>
		/// Text: every path writes characters into a buffer instead of setting a number.
		/// </summary>
		internal ComplexSqrt(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode parent) : base(engine, kind, (FormulaNodes.FunctionFlags.Text | FormulaNodes.FunctionFlags.flag_15), args, parent)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
		{
			// The operand is loaded before method_40 runs on the writer, and both happen before
			// StoreResult writes into writer.struct98_0.
			if (base.CheckExactCount(ref state, 1))
			{
				FormulaNodes.Complex value = default(FormulaNodes.Complex);
				value.Load(ref state, this.arguments[0]);

				// method_40 prepares the writer's text buffer before StoreResult appends to it.
				writer.method_40();

				StoreResult(ref state, value, ref writer.struct98_0);
			}
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
		{
			if (base.CheckExactCount(ref state, 1))
			{
				FormulaNodes.Complex value = default(FormulaNodes.Complex);
				value.LoadSlot(ref state, state.Slots[index]);

				// Unlike the number nodes, there is no HasError test before formatting.
				// StoreResult formats whatever LoadSlot produced.
				sink.method_40();

				StoreResult(ref state, value, ref sink.struct98_0);
			}
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (base.CheckExactCount(ref state, 1))
			{
				FormulaNodes.Complex value = default(FormulaNodes.Complex);
				value.Load(ref state, this.arguments[0]);

				// PushLevel provides the temporary writer from CurrentNode2. PopLevel below runs
				// after both the success and the error branch, so the levels stay balanced.
				state.PushLevel();

				FormulaNodes.ResultWriter writer = state.CurrentNode2();

				writer.method_40();
				StoreResult(ref state, value, ref writer.struct98_0);

				if (!state.HasError())
				{
					// Only an error-free evaluation copies the buffered text into slot. Otherwise
					// slot receives state's error result.
					state.WriteCellResult(ref slot, ref writer.struct98_0);
				}
				else
				{
					state.WriteResult(ref slot);
				}
				state.PopLevel();

				return;
			}
			state.WriteResult(ref slot);
		}

		/// <summary>
		/// Appends straight into the supplied buffer, with no method_40 preparation and no error
		/// test.
		/// </summary>
		internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer buffer)
		{
			if (base.CheckExactCount(ref state, 1))
			{
				FormulaNodes.Complex value = default(FormulaNodes.Complex);
				value.Load(ref state, this.arguments[0]);
				StoreResult(ref state, value, ref buffer);
			}
		}

		private void StoreResult(ref CalcEngine.EvalState state, FormulaNodes.Complex value, ref CharBuffer buffer)
		{
			// value is a by-value copy of the caller's operand, so transforming it in place leaves
			// the caller's Complex unchanged.
			value.SetConjugate(value);
			value.Format(ref state, ref buffer);
		}
	}

	/// <summary>
	/// Has the same plumbing as the SetConjugate node, but StoreResult applies value.SetCos(value)
	/// before formatting.
	/// </summary>
	internal class ComplexLog10 : FormulaNodes.ArgumentCheckedFunctionBase
	{
		internal ComplexLog10(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode parent) : base(engine, kind, (FormulaNodes.FunctionFlags.Text | FormulaNodes.FunctionFlags.flag_15), args, parent)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
		{
			if (base.CheckExactCount(ref state, 1))
			{
				FormulaNodes.Complex value = default(FormulaNodes.Complex);
				value.Load(ref state, this.arguments[0]);

				writer.method_40();

				StoreResult(ref state, value, ref writer.struct98_0);
			}
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
		{
			if (base.CheckExactCount(ref state, 1))
			{
				FormulaNodes.Complex value = default(FormulaNodes.Complex);
				value.LoadSlot(ref state, state.Slots[index]);

				sink.method_40();

				StoreResult(ref state, value, ref sink.struct98_0);
			}
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (base.CheckExactCount(ref state, 1))
			{
				FormulaNodes.Complex value = default(FormulaNodes.Complex);
				value.Load(ref state, this.arguments[0]);

				state.PushLevel();

				FormulaNodes.ResultWriter writer = state.CurrentNode2();

				writer.method_40();
				StoreResult(ref state, value, ref writer.struct98_0);

				if (!state.HasError())
				{
					state.WriteCellResult(ref slot, ref writer.struct98_0);
				}
				else
				{
					state.WriteResult(ref slot);
				}
				state.PopLevel();

				return;
			}
			state.WriteResult(ref slot);
		}

		internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer buffer)
		{
			if (base.CheckExactCount(ref state, 1))
			{
				FormulaNodes.Complex value = default(FormulaNodes.Complex);
				value.Load(ref state, this.arguments[0]);
				StoreResult(ref state, value, ref buffer);
			}
		}

		private void StoreResult(ref CalcEngine.EvalState state, FormulaNodes.Complex value, ref CharBuffer buffer)
		{
			// Transforms the local copy in place, then formats it into the buffer.
			value.SetCos(value);
			value.Format(ref state, ref buffer);
		}
	}

	/// <summary>
	/// A two-argument text node that loads a dividend and a divisor, formats Complex.Divide of
	/// them, and so inherits Divide's infinite-parts result for a zero divisor.
	/// </summary>
	internal class ComplexDivide : FormulaNodes.ArgumentCheckedFunctionBase
	{
		internal ComplexDivide(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode parent) : base(engine, kind, (FormulaNodes.FunctionFlags.Text | FormulaNodes.FunctionFlags.flag_15), args, parent)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
		{
			// Any count other than two is rejected before either operand is loaded.
			if (base.CheckExactCount(ref state, 2))
			{
				FormulaNodes.Complex dividend = default(FormulaNodes.Complex);
				dividend.Load(ref state, this.arguments[0]);

				FormulaNodes.Complex divisor = default(FormulaNodes.Complex);
				divisor.Load(ref state, this.arguments[1]);

				writer.method_40();

				StoreResult(ref state, dividend, divisor, ref writer.struct98_0);
			}
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
		{
			if (base.CheckExactCount(ref state, 2))
			{
				FormulaNodes.Complex dividend = default(FormulaNodes.Complex);
				// The two operands occupy consecutive slots, with the dividend at index and the
				// divisor at index + 1.
				dividend.LoadSlot(ref state, state.Slots[index]);
				FormulaNodes.Complex divisor = default(FormulaNodes.Complex);
				divisor.LoadSlot(ref state, state.Slots[index + 1]);

				sink.method_40();

				StoreResult(ref state, dividend, divisor, ref sink.struct98_0);
			}
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (base.CheckExactCount(ref state, 2))
			{
				FormulaNodes.Complex dividend = default(FormulaNodes.Complex);
				dividend.Load(ref state, this.arguments[0]);
				FormulaNodes.Complex divisor = default(FormulaNodes.Complex);
				divisor.Load(ref state, this.arguments[1]);

				state.PushLevel();

				FormulaNodes.ResultWriter writer = state.CurrentNode2();

				// Unlike the one-argument text nodes, method_40 is not called on this writer
				// before StoreResult.
				StoreResult(ref state, dividend, divisor, ref writer.struct98_0);

				if (!state.HasError())
				{
					state.WriteCellResult(ref slot, ref writer.struct98_0);
				}
				else
				{
					state.WriteResult(ref slot);
				}
				state.PopLevel();

				return;
			}
			state.WriteResult(ref slot);
		}

		internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer buffer)
		{
			if (base.CheckExactCount(ref state, 2))
			{
				FormulaNodes.Complex dividend = default(FormulaNodes.Complex);
				dividend.Load(ref state, this.arguments[0]);
				FormulaNodes.Complex divisor = default(FormulaNodes.Complex);
				divisor.Load(ref state, this.arguments[1]);

				StoreResult(ref state, dividend, divisor, ref buffer);
			}
		}

		private void StoreResult(ref CalcEngine.EvalState state, FormulaNodes.Complex dividend, FormulaNodes.Complex divisor, ref CharBuffer buffer)
		{
			// The quotient overwrites the local dividend copy, which is then formatted into
			// buffer.
			dividend = FormulaNodes.Complex.Divide(dividend, divisor);
			dividend.Format(ref state, ref buffer);
		}
	}

	/// <summary>
	/// A text node whose StoreResult applies value.SetExp(value) to its single argument before
	/// formatting.
	/// </summary>
	internal class ComplexLog2 : FormulaNodes.ArgumentCheckedFunctionBase
	{
		internal ComplexLog2(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode parent) : base(engine, kind, (FormulaNodes.FunctionFlags.Text | FormulaNodes.FunctionFlags.flag_15), args, parent)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
		{
			if (base.CheckExactCount(ref state, 1))
			{
				FormulaNodes.Complex value = default(FormulaNodes.Complex);
				value.Load(ref state, this.arguments[0]);

				writer.method_40();

				StoreResult(ref state, value, ref writer.struct98_0);
			}
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
		{
			if (base.CheckExactCount(ref state, 1))
			{
				FormulaNodes.Complex value = default(FormulaNodes.Complex);
				value.LoadSlot(ref state, state.Slots[index]);

				sink.method_40();

				StoreResult(ref state, value, ref sink.struct98_0);
			}
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (base.CheckExactCount(ref state, 1))
			{
				FormulaNodes.Complex value = default(FormulaNodes.Complex);
				value.Load(ref state, this.arguments[0]);

				state.PushLevel();

				FormulaNodes.ResultWriter writer = state.CurrentNode2();

				writer.method_40();
				StoreResult(ref state, value, ref writer.struct98_0);

				if (!state.HasError())
				{
					state.WriteCellResult(ref slot, ref writer.struct98_0);
				}
				else
				{
					state.WriteResult(ref slot);
				}
				state.PopLevel();

				return;
			}
			state.WriteResult(ref slot);
		}

		internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer buffer)
		{
			if (base.CheckExactCount(ref state, 1))
			{
				FormulaNodes.Complex value = default(FormulaNodes.Complex);
				value.Load(ref state, this.arguments[0]);
				StoreResult(ref state, value, ref buffer);
			}
		}

		private void StoreResult(ref CalcEngine.EvalState state, FormulaNodes.Complex value, ref CharBuffer buffer)
		{
			// As in the other one-argument text nodes, only the local copy is transformed.
			value.SetExp(value);
			value.Format(ref state, ref buffer);
		}
	}

	/// <summary>
	/// A text node whose StoreResult applies value.SetLn(value) to its single argument before
	/// formatting.
	/// </summary>
	internal class ComplexCosine : FormulaNodes.ArgumentCheckedFunctionBase
	{
		internal ComplexCosine(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode parent) : base(engine, kind, (FormulaNodes.FunctionFlags.Text | FormulaNodes.FunctionFlags.flag_15), args, parent)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
		{
			if (base.CheckExactCount(ref state, 1))
			{
				FormulaNodes.Complex value = default(FormulaNodes.Complex);
				value.Load(ref state, this.arguments[0]);

				writer.method_40();

				StoreResult(ref state, value, ref writer.struct98_0);
			}
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
		{
			if (base.CheckExactCount(ref state, 1))
			{
				FormulaNodes.Complex value = default(FormulaNodes.Complex);
				value.LoadSlot(ref state, state.Slots[index]);

				sink.method_40();

				StoreResult(ref state, value, ref sink.struct98_0);
			}
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (base.CheckExactCount(ref state, 1))
			{
				FormulaNodes.Complex value = default(FormulaNodes.Complex);
				value.Load(ref state, this.arguments[0]);

				state.PushLevel();

				FormulaNodes.ResultWriter writer = state.CurrentNode2();

				writer.method_40();
				StoreResult(ref state, value, ref writer.struct98_0);

				if (!state.HasError())
				{
					state.WriteCellResult(ref slot, ref writer.struct98_0);
				}
				else
				{
					state.WriteResult(ref slot);
				}
				state.PopLevel();

				return;
			}
			state.WriteResult(ref slot);
		}

		internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer buffer)
		{
			if (base.CheckExactCount(ref state, 1))
			{
				FormulaNodes.Complex value = default(FormulaNodes.Complex);
				value.Load(ref state, this.arguments[0]);
				StoreResult(ref state, value, ref buffer);
			}
		}

		private void StoreResult(ref CalcEngine.EvalState state, FormulaNodes.Complex value, ref CharBuffer buffer)
		{
			// Any error from SetLn is left in state. ReadCoordinate tests it, while BindTo and
			// EvaluateText do not.
			value.SetLn(value);
			value.Format(ref state, ref buffer);
		}
	}

	/// <summary>
	/// A text node whose StoreResult applies value.SetLog10(value) to its single argument before
	/// formatting.
	/// </summary>
	internal class ComplexSine : FormulaNodes.ArgumentCheckedFunctionBase
	{
		internal ComplexSine(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode parent) : base(engine, kind, (FormulaNodes.FunctionFlags.Text | FormulaNodes.FunctionFlags.flag_15), args, parent)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
		{
			if (base.CheckExactCount(ref state, 1))
			{
				FormulaNodes.Complex value = default(FormulaNodes.Complex);
				value.Load(ref state, this.arguments[0]);

				writer.method_40();

				StoreResult(ref state, value, ref writer.struct98_0);
			}
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
		{
			if (base.CheckExactCount(ref state, 1))
			{
				FormulaNodes.Complex value = default(FormulaNodes.Complex);
				value.LoadSlot(ref state, state.Slots[index]);

				sink.method_40();

				StoreResult(ref state, value, ref sink.struct98_0);
			}
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (base.CheckExactCount(ref state, 1))
			{
				FormulaNodes.Complex value = default(FormulaNodes.Complex);
				value.Load(ref state, this.arguments[0]);

				state.PushLevel();

				FormulaNodes.ResultWriter writer = state.CurrentNode2();

				writer.method_40();
				StoreResult(ref state, value, ref writer.struct98_0);

				if (!state.HasError())
				{
					state.WriteCellResult(ref slot, ref writer.struct98_0);
				}
				else
				{
					state.WriteResult(ref slot);
				}
				state.PopLevel();

				return;
			}
			state.WriteResult(ref slot);
		}

		internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer buffer)
		{
			if (base.CheckExactCount(ref state, 1))
			{
				FormulaNodes.Complex value = default(FormulaNodes.Complex);
				value.Load(ref state, this.arguments[0]);
				StoreResult(ref state, value, ref buffer);
			}
		}

		private void StoreResult(ref CalcEngine.EvalState state, FormulaNodes.Complex value, ref CharBuffer buffer)
		{
			// Transforms the local copy in place, then formats it into the buffer.
			value.SetLog10(value);
			value.Format(ref state, ref buffer);
		}
	}

	internal partial class ComplexTangent : FormulaNodes.ArgumentCheckedFunctionBase
	{
		/// <summary>
		/// The constructor takes the same Text plus flag_15 flags as the other text nodes.
		/// </summary>
		internal ComplexTangent(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode parent) : base(engine, kind, (FormulaNodes.FunctionFlags.Text | FormulaNodes.FunctionFlags.flag_15), args, parent)
		{
		}

		/// <summary>
		/// Follows the same load, then method_40, then StoreResult order as the other text nodes,
		/// writing into writer.struct98_0 only after the count check passes.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
		{
			if (base.CheckExactCount(ref state, 1))
			{
				FormulaNodes.Complex value = default(FormulaNodes.Complex);
				value.Load(ref state, this.arguments[0]);

				writer.method_40();

				StoreResult(ref state, value, ref writer.struct98_0);
			}
		}
	}
}
