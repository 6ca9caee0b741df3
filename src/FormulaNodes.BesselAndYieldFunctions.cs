/*
 * Computes spreadsheet functions as formula nodes: an order-n Bessel K, a Bessel Y, three
 * treasury-bill functions, a rational-approximation value used by a one- or two-argument
 * distribution function and an error-style function, and effective and nominal interest rates.
 * Each class checks its argument count, then evaluates arguments in one of several ways: from
 * consecutive precomputed slots (StoreError), into a result slot (ReadCoordinate), as a plain
 * double (ReadDouble), or inline through pushed evaluation levels (Emit). Every path ends in one
 * private compute method. Errors are recorded in the shared EvalState rather than thrown, and
 * compute methods return 0 without work once an error is already set.
 */
using System;

using SpreadsheetGear;

internal partial class FormulaNodes
{
	internal partial class BesselKFunction : ArgumentCheckedFunctionBase
	{
		/// <summary>
		/// Takes two arguments, x first and the order second; note that ComputeBesselK receives
		/// them as (x, n) but hands them to BesselKSeries as (order, x).
		/// </summary>
		internal BesselKFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent) {}

		/// <summary>
		/// Reads x and the order from the two consecutive slots starting at index; on a wrong count
		/// or an evaluation error, result is left untouched and only the state carries the error.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink result)
		{
			if (!CheckExactCount(ref state, 2)) return;

			double x = EvaluateNumber(ref state, state.get_Slots()[index]);
			double n = EvaluateNumber(ref state, state.get_Slots()[index + 1]);

			if (!state.HasError())
				result.SetNumber(this.ComputeBesselK(ref state, x, n));
		}

		/// <summary>
		/// Evaluates both argument nodes directly; any failure falls through to WriteResult, which
		/// stores the state's current outcome in place of a number.
		/// </summary>
		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot result)
		{
			if (CheckExactCount(ref state, 2))
			{
				double x = EvaluateValue(ref state, arguments[0]);
				double n = EvaluateValue(ref state, arguments[1]);
				if (!state.HasError())
				{
					result.StoreNumberValue(ref state, this.ComputeBesselK(ref state, x, n));
					return;
				}
			}
			state.WriteResult(ref result);
		}

		/// <summary>
		/// Returns 0 on a wrong count; evaluation errors are not checked here because
		/// ComputeBesselK tests the state first.
		/// </summary>
		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (!CheckExactCount(ref state, 2)) return 0;

			return this.ComputeBesselK(ref state, EvaluateValue(ref state, arguments[0]), EvaluateValue(ref state, arguments[1]));
		}

		/// <summary>
		/// Rejects negative orders before truncating them, so an order of -0.5 is a Num error
		/// rather than order 0, while 2.9 becomes order 2.
		/// </summary>
		private double ComputeBesselK(ref CalcEngine.EvalState state, double x, double n)
		{
			if (state.HasError())
				return 0;

			if (n < 0)
			{
				state.set_Error(ValueError.Num);
				return 0;
			}
			n = Math.Floor(n);
			return state.ValidateNumber(this.BesselKSeries(ref state, n, x));
		}

		/// <summary>
		/// Returns K of integer order n at x, using a power series for x up to 9.55 and an
		/// asymptotic expansion above that; every error path sets Num and returns double.MaxValue
		/// for ValidateNumber to see.
		/// </summary>
		private double BesselKSeries(ref CalcEngine.EvalState state, double order, double x)
		{
			int n = (int)(order < 0 ? -order : order);
			// Orders above MaxOrder (31) and non-positive x have no result here.
			if (n > MaxOrder || x <= 0)
			{
				state.set_Error(ValueError.Num);
				return double.MaxValue;
			}

			double term, sum;
			if (x <= 9.55)
			{
				double result = 0;
				double quarterSquare = 0.25 * x * x;
				double factorial = 1;
				double psi = 0;
				double power = 1;
				double twoOverX = 2 / x;
				// For n > 0 this block builds the finite sum of the series in result; for n = 0
				// result stays 0 and power stays 1.
				if (n > 0)
				{
					psi = -EulerGamma;
					double k = 1;
					// Leaves factorial = n! and psi = -EulerGamma + 1 + 1/2 + ... + 1/(n-1); for n
					// = 3 that is factorial 6 and psi = -EulerGamma + 1.5.
					for (int i = 1; i < n; i++)
					{
						psi += 1 / k;
						k++;
						factorial *= k;
					}
					power = twoOverX;
					// With one term the finite sum reduces to exactly 1/x, so the loop below is
					// skipped.
					if (n == 1)
					{
						result = 1 / x;
					}
					else
					{
						// coefficient starts at (n-1)! and each division by n-i turns it into
						// (n-i-1)!, so term i is (n-i-1)! (-x²/4)^i / i!.
						double coefficient = factorial / n;
						double indexFactorial = 1;
						sum = coefficient;
						double negQuarterSquare = -quarterSquare;
						double quarterPower = 1;
						for (int i = 1; i < n; i++)
						{
							coefficient /= n - i;
							indexFactorial *= i;
							quarterPower *= negQuarterSquare;
							// Example n = 2: sum becomes 1 - x²/4, and after halving and
							// multiplying by (2/x)² the finite part is 2/x² - 1/2.
							term = coefficient * quarterPower / indexFactorial;
							sum += term;
							// Stops with Num before adding the term would push the sum past
							// double.MaxValue, or before multiplying power by 2/x (only growing
							// when x < 2) would overflow.
							if (double.MaxValue - Math.Abs(term) < Math.Abs(sum) || twoOverX > 1 && !(double.MaxValue / twoOverX >= power))
							{
								state.set_Error(ValueError.Num);
								return double.MaxValue;
							}
							// After the loop power = (2/x)^n; it scales the finite part here and
							// divides the infinite part below.
							power *= twoOverX;
						}
						sum *= 0.5;
						term = Math.Abs(sum);
						// Checks that sum * power stays finite in both directions before forming
						// the product.
						if (power > 1 && double.MaxValue / power < term || term > 1 && double.MaxValue / term < power)
						{
							state.set_Error(ValueError.Num);
							return double.MaxValue;
						}
						result = sum * power;
					}
				}

				// Infinite series part: each term pairs a power of x²/4 with two running harmonic
				// sums and the log term 2 ln(x/2).
				double logTerm = 2 * Math.Log(0.5 * x);
				double psiK = -EulerGamma;
				// For order 0 both digamma sums start equal and the leading term is 1; otherwise
				// psi gains 1/n to become -EulerGamma + H(n) and the leading term is 1/n!.
				if (n == 0)
				{
					psi = psiK;
					term = 1;
				}
				else
				{
					psi += 1.0 / n;
					term = 1 / factorial;
				}
				sum = (psiK + psi - logTerm) * term;
				double j = 1;
				do
				{
					// Each pass multiplies term by (x²/4)/(j(j+n)) and advances psiK by 1/j and
					// psi by 1/(j+n), so terms shrink quickly for x up to 9.55.
					term *= quarterSquare / (j * (j + n));
					psiK += 1 / j;
					psi += 1 / (j + n);
					sum += (psiK + psi - logTerm) * term;
					j++;
				}
				while (Math.Abs(term / sum) > Epsilon);
				// Dividing by power multiplies by (x/2)^n (by 1 for order 0); odd orders negate
				// this part before it is added to the finite part.
				sum = 0.5 * sum / power;
				if ((n & 1) != 0)
					sum = -sum;
				result += sum;
				return result;
			}

			// Past MaxExpArgument the result is returned as 0 without evaluating the expansion.
			if (x > MaxExpArgument)
				return 0;

			// Asymptotic expansion for large x
			double mu = 4.0 * n * n;
			// odd walks 1, 3, 5, ... so step k multiplies term by (4n² - (2k-1)²)/(8kx); for n =
			// 0, x = 10 the first term is -1/80.
			double odd = 1;
			double eightX = 8 * x;
			double count = 1;
			term = 1;
			sum = term;
			double previous = double.MaxValue;
			int steps = 0;
			do
			{
				term = term * (mu - odd * odd) / (count * eightX);
				double magnitude = Math.Abs(term);
				// The expansion eventually diverges; once at least n steps are done, a term larger
				// than the previous one ends the loop before it is added.
				if (steps >= n && magnitude > previous)
					break;
				previous = magnitude;
				sum += term;
				count++;
				odd += 2;
				steps++;
			}
			while (Math.Abs(term / sum) > Epsilon);
			// Scales the partial sum by e^-x and sqrt(pi/(2x)).
			return Math.Exp(-x) * Math.Sqrt(Math.PI / (2 * x)) * sum;
		}

		private static double MaxExpArgument = 709.782712893384;
		/// <summary>
		/// Relative tolerance that ends both series loops once |term/sum| falls to or below it.
		/// </summary>
		private static double Epsilon = 1.1102230246251565e-16;
		private static double EulerGamma = 0.5772156649015329;
		/// <summary>
		/// Largest accepted order; stored as a double and compared with the integer order.
		/// </summary>
		private static double MaxOrder = 31;
	}

	internal class BesselYFunction : ArgumentCheckedFunctionBase
	{
		/// <summary>
		/// Takes two arguments, x then the order, and returns Bessel Y of the truncated order.
		/// </summary>
		internal BesselYFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent) {}

		/// <summary>
		/// Writes whatever ReadDouble returns, so a wrong count writes 0 while the error stays in
		/// the state.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			result.SetNumber(ReadDouble(ref state));
		}

		/// <summary>
		/// Reads x and the order from two consecutive slots; result is only set when neither
		/// evaluation left an error.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink result)
		{
			if (!CheckExactCount(ref state, 2)) return;

			double x = EvaluateNumber(ref state, state.get_Slots()[index]);
			double n = EvaluateNumber(ref state, state.get_Slots()[index + 1]);

			if (!state.HasError())
				result.SetNumber(this.ComputeBesselY(ref state, x, n));
		}

		/// <summary>
		/// On a wrong count or evaluation error, WriteResult stores the state's outcome instead of
		/// a number.
		/// </summary>
		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot result)
		{
			if (CheckExactCount(ref state, 2))
			{
				double x = EvaluateValue(ref state, arguments[0]);
				double n = EvaluateValue(ref state, arguments[1]);
				if (!state.HasError())
				{
					result.StoreNumberValue(ref state, this.ComputeBesselY(ref state, x, n));
					return;
				}
			}
			state.WriteResult(ref result);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (!CheckExactCount(ref state, 2)) return 0;

			return this.ComputeBesselY(ref state, EvaluateValue(ref state, arguments[0]), EvaluateValue(ref state, arguments[1]));
		}

		/// <summary>
		/// Same contract as ComputeBesselK: an existing error returns 0, negative orders set Num,
		/// and the order is truncated with Math.Floor.
		/// </summary>
		private double ComputeBesselY(ref CalcEngine.EvalState state, double x, double n)
		{
			if (state.HasError())
				return 0;

			if (n < 0)
			{
				state.set_Error(ValueError.Num);
				return 0;
			}
			n = Math.Floor(n);
			return state.ValidateNumber(this.BesselYOfOrder(ref state, n, x));
		}

		/// <summary>
		/// Integral orders go to the recurrence; other orders combine BesselJ at n and -n weighted
		/// by cos(pi n) and divided by sin(pi n).
		/// </summary>
		private double BesselYOfOrder(ref CalcEngine.EvalState state, double n, double x)
		{
			if (Math.Floor(n) == n)	//Int Order
			{
				int num = (int)n;
				return this.BesselYRecurrence(ref state, num, x);
			}

			double angle = Math.PI * n;
			return (Math.Cos(angle) * GammaVariantFunction.BesselJ(ref state, n, x) - GammaVariantFunction.BesselJ(ref state, -n, x)) / Math.Sin(angle);
		}

		/// <summary>
		/// For a negative order the sign flips only when its magnitude is odd, so order -3 gives
		/// -Y3 and -2 gives Y2.
		/// </summary>
		private double BesselYRecurrence(ref CalcEngine.EvalState state, int n, double x)
		{
			int sign = 1;
			if (n < 0)
			{
				n = -n;
				if ((n & 1) == 1)
				{
					sign = -1;
				}
			}
			if (n == 0)
			{
				return sign * this.BesselY0(ref state, x);
			}
			if (n == 1)
			{
				return sign * this.BesselY1(ref state, x);
			}
			// Orders 0 and 1 do their own x check; higher orders reject x <= 0 here, returning
			// double.MinValue with Num set.
			if (x <= 0)
			{
				state.set_Error(ValueError.Num);
				return double.MinValue;
			}

			//For higher Orders: Y[n+1](x) = (2n/x)Y[n](x) - Y[n-1](x)
			double beta0 = this.BesselY0(ref state, x);
			double beta1 = this.BesselY1(ref state, x);
			double beta2;
			// The first pass gives Y2 = 2 Y1/x - Y0 and each further pass raises the order by one
			// with twoI = 2i; the loop runs n-1 times, so for n = 3 it yields Y2 and then Y3 = 4
			// Y2/x - Y1.
			int i = 1;
			double twoI = 2;
			do
			{
				beta2 = twoI * beta1 / x - beta0;
				beta0 = beta1;
				beta1 = beta2;
				twoI += 2;
				i++;
			}
			while (i < n);
			return sign * beta2;
		}

		/// <summary>
		/// Uses two regimes split at x = 5; only the small-x regime checks for x &lt;= 0 because
		/// the other branch is reached only with x &gt; 5.
		/// </summary>
		private double BesselY0(ref CalcEngine.EvalState state, double x)
		{
			double y, value;
			if (x <= 5)
			{
				if (x <= 0)
				{
					state.set_Error(ValueError.Num);
					return double.MinValue;
				}
				y = x * x;
				// Rational function of x², followed by the logarithmic part TwoOverPi · ln(x) ·
				// J0(x).
				value = (((((((15592.436785523574 * y - 1.466392959039716e+07) * y + 5.435264770518765e+09) * y - 9.821360657179115e+11) * y + 8.75906394395367e+13) * y - 3.466283033847297e+15) * y + 4.4273326857256984e+16) * y - 1.8495080043698668e+16) / (((((((y + 1041.2835366425984) * y + 626107.330137135) * y + 2.6891963339381415e+08) * y + 8.64002487103935e+10) * y + 2.0297961275010555e+13) * y + 3.1715775284297505e+15) * y + 2.5059625617265306e+17);
				value += TwoOverPi * Math.Log(x) * GammaVariantFunction.BesselJ0(x);
				return value;
			}

			// For x > 5, z = 5/x and y = z²; the rational factors p and q multiply sin and cos of
			// the phase x - QuarterPi, and the whole is scaled by sqrt(2/pi)/sqrt(x).
			double z = 5 / x;
			y = 25 / (x * x);
			double p = ((((((0.0007969367292973471 * y + 0.08283523921074408) * y + 1.239533716464143) * y + 5.447250030587687) * y + 8.74716500199817) * y + 5.303240382353949) * y + 1) / ((((((0.0009244088105588637 * y + 0.08562884743544745) * y + 1.2535274390105895) * y + 5.470977403304171) * y + 8.761908832370695) * y + 5.306052882353947) * y + 1);
			double q = (((((((-0.011366383889846916 * y - 1.2825271867050931) * y - 19.553954425773597) * y - 93.20601521237683) * y - 177.68116798048806) * y - 147.07750515495118) * y - 51.41053267665993) * y - 6.050143506007285) / (((((((y + 64.3178256118178) * y + 856.4300259769806) * y + 3882.4018360540163) * y + 7240.467741956525) * y + 5930.727011873169) * y + 2062.0933166032783) * y + 242.0057402402914);
			double angle = x - QuarterPi;
			return (p * Math.Sin(angle) + z * q * Math.Cos(angle)) * SqrtTwoOverPi / Math.Sqrt(x);
		}

		/// <summary>
		/// Same structure as BesselY0, but the small-x part is x times a rational function in x²,
		/// the logarithmic part is TwoOverPi · (J1(x) ln x - 1/x), and the phase is x -
		/// ThreePiOverFour.
		/// </summary>
		private double BesselY1(ref CalcEngine.EvalState state, double x)
		{
			double y, value;
			if (x <= 5)
			{
				if (x <= 0)
				{
					state.set_Error(ValueError.Num);
					return double.MinValue;
				}
				y = x * x;
				value = x * (((((1.2632047479017804e+09 * y - 6.473558763791603e+11) * y + 1.1450951154182373e+14) * y - 8.127702555013251e+15) * y + 2.024394757135949e+17) * y - 7.788771962659501e+17) / ((((((((y + 594.3015923461282) * y + 235564.09294306856) * y + 7.348119444597217e+07) * y + 1.8760131610870617e+10) * y + 3.8823127749623857e+12) * y + 6.205577271469538e+14) * y + 6.871410873553005e+16) * y + 3.9727060811656064e+18);
				value += TwoOverPi * (GammaVariantFunction.BesselJ1(x) * Math.Log(x) - 1 / x);
				return value;
			}

			double z = 5 / x;
			y = z * z;
			double p = ((((((0.0007621256162081731 * y + 0.07313970569409176) * y + 1.1271960812968493) * y + 5.112079511468076) * y + 8.424045901417724) * y + 5.214515986823615) * y + 1) / ((((((0.0005713231280725487 * y + 0.06884559087544954) * y + 1.105142326340617) * y + 5.073863861286015) * y + 8.399855543276042) * y + 5.209828486823619) * y + 1);
			double q = (((((((0.05108625947501766 * y + 4.982138729512334) * y + 75.82382841325453) * y + 366.7796093601508) * y + 710.8563049989261) * y + 597.4896124006136) * y + 211.68875710057213) * y + 25.207020585802372) / (((((((y + 74.23732770356752) * y + 1056.4488603826283) * y + 4986.410583376536) * y + 9562.318924047562) * y + 7997.041604473507) * y + 2826.1927851763908) * y + 336.0936078106983);
			double angle = x - ThreePiOverFour;
			return (p * Math.Sin(angle) + z * q * Math.Cos(angle)) * SqrtTwoOverPi / Math.Sqrt(x);
		}

		private static double QuarterPi = 0.7853981633974483;
		private static double SqrtTwoOverPi = 0.7978845608028654;
		private static double TwoOverPi = 0.6366197723675814;
		private static double ThreePiOverFour = 2.356194490192345;
	}

	/// <summary>
	/// Base for three-argument functions whose inputs are a settlement date, a maturity date and a
	/// third number; the three evaluation paths all funnel into ComputeYield, and subclasses call
	/// ValidateSettlementDates before their formula.
	/// </summary>
	internal abstract class YieldBase : BondFunctionBase
	{
		/// <summary>
		/// The third parameter is a discount for some subclasses and a price for others.
		/// </summary>
		internal abstract double ComputeYield(ref CalcEngine.EvalState state, double settlement, double maturity, double value);

		internal YieldBase(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent, bool flag) : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent, flag) {}

		/// <summary>
		/// A wrong count writes 0 through ReadDouble, with the error held in the state.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			result.SetNumber(ReadDouble(ref state));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink result)
		{
			if (!CheckExactCount(ref state, 3)) return;

			double settlement = EvaluateNumber(ref state, state.get_Slots()[index]);
			double maturity = EvaluateNumber(ref state, state.get_Slots()[index + 1]);
			double value = EvaluateNumber(ref state, state.get_Slots()[index + 2]);

			if (!state.HasError())
				result.SetNumber(this.ComputeYield(ref state, settlement, maturity, value));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot result)
		{
			if (CheckExactCount(ref state, 3))
			{
				double settlement = EvaluateValue(ref state, arguments[0]);
				double maturity = EvaluateValue(ref state, arguments[1]);
				double value = EvaluateValue(ref state, arguments[2]);
				if (!state.HasError())
				{
					result.StoreNumberValue(ref state, this.ComputeYield(ref state, settlement, maturity, value));
					return;
				}
			}
			state.WriteResult(ref result);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (!CheckExactCount(ref state, 3)) return 0;

			return this.ComputeYield(ref state, EvaluateValue(ref state, arguments[0]), EvaluateValue(ref state, arguments[1]), EvaluateValue(ref state, arguments[2]));
		}

		/// <summary>
		/// Floors both dates through ref, so the caller's later day counts use whole days, and
		/// requires valid serials under the workbook's 1904 setting, value &gt; 0, settlement &lt;=
		/// maturity and a basis-1 year fraction of at most 1; otherwise sets Num and returns false.
		/// </summary>
		internal bool ValidateSettlementDates(ref CalcEngine.EvalState state, ref double settlement, ref double maturity, double value)
		{
			settlement = Math.Floor(settlement);
			maturity = Math.Floor(maturity);
			bool date1904 = Is1904System();
			if (DateHelper.IsValidSerial(settlement, date1904) && DateHelper.IsValidSerial(maturity, date1904) && !(value <= 0) && !(settlement > maturity)
				&& DaySpanAmount.ComputeYearFraction(ref state, (int)settlement, (int)maturity, 1, date1904) <= 1)
			{
				return true;
			}
			state.set_Error(ValueError.Num);
			return false;
		}
	}

	internal class TreasuryBillEquivalentYield : YieldBase
	{
		internal TreasuryBillEquivalentYield(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent, bool flag) : base(engine, kind, args, parent, flag) {}

		internal override double ComputeYield(ref CalcEngine.EvalState state, double settlement, double maturity, double discount)
		{
			if (!ValidateSettlementDates(ref state, ref settlement, ref maturity, discount))
				return 0;

			double mat_less_settlement = maturity - settlement;
			// Up to 182 days uses 365·d / (360 - d·days); with d = 0.05 and 90 days that is 18.25
			// / 355.5 ≈ 0.05134.
			if (mat_less_settlement <= 182)
			{
				double value = state.ValidateNumber(365 * discount / (360 - discount * (maturity - settlement)));
				if (value < 0)
					state.set_Error(ValueError.Num);
				else
					return state.ValidateNumber(value);
			}
			else
			{
				// Longer spans solve a quadratic in the yield; with d = 0.05 and 200 days, _mls ≈
				// 0.547945, root ≈ 0.55044, giving ≈ 0.0520.
				double _mls = mat_less_settlement / 365;
				double _disc = discount * mat_less_settlement;
				double root = Math.Sqrt(_mls * _mls - (2 * _mls - 1) * (_disc / (_disc - 360)));
				double value = (-_mls + root) / (_mls - 0.5);
				// A negative result from either branch sets Num, and execution falls through to
				// return 0.
				if (value < 0)
					state.set_Error(ValueError.Num);
				else
					return state.ValidateNumber(value);
			}
			return 0;
		}
	}

	internal class TreasuryBillPrice : YieldBase
	{
		internal TreasuryBillPrice(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent, bool flag) : base(engine, kind, args, parent, flag) {}

		internal override double ComputeYield(ref CalcEngine.EvalState state, double settlement, double maturity, double discount)
		{
			if (!ValidateSettlementDates(ref state, ref settlement, ref maturity, discount))
				return 0;

			// Price per 100 face value: d = 0.05 over 90 days gives 100 · (1 - 0.0125) = 98.75.
			double price = 100 * (1 - discount * (maturity - settlement) / 360);
			// A non-positive price sets Num but is still passed through ValidateNumber and
			// returned.
			if (price <= 0)
				state.set_Error(ValueError.Num);
			return state.ValidateNumber(price);
		}
	}

	internal class TreasuryBillYield : YieldBase
	{
		internal TreasuryBillYield(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent, bool flag) : base(engine, kind, args, parent, flag) {}

		internal override double ComputeYield(ref CalcEngine.EvalState state, double settlement, double maturity, double price)
		{
			if (!ValidateSettlementDates(ref state, ref settlement, ref maturity, price))
				return 0;

			// Annualised on a 360-day year: a price of 98.75 over 90 days gives 1.25/98.75 · 4 ≈
			// 0.0506.
			return state.ValidateNumber((100 - price) / price * (360 / (maturity - settlement)));
		}
	}

	internal class NormalDistribution : ArgumentCheckedFunctionBase
	{
		/// <summary>
		/// When mode is 59 a second argument is allowed; for any other mode exactly one argument is
		/// required.
		/// </summary>
		private int mode;

		internal NormalDistribution(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent, int mode) : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent)
		{
			this.mode = mode;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			result.SetNumber(ReadDouble(ref state));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink result)
		{
			// With two arguments the second slot holds the upper bound; with one, upper stays 0
			// and is ignored by ComputeNormalDifference.
			if (!CheckCountRange(ref state, 1, mode == 59 ? 2 : 1)) return;

			double lower = EvaluateNumber(ref state, state.get_Slots()[index]);
			double upper = 0;
			if (ArgumentCount() == 2)
				upper = EvaluateNumber(ref state, state.get_Slots()[index + 1]);

			if (!state.HasError())
				result.SetNumber(this.ComputeNormalDifference(ref state, lower, upper));
		}

		/// <summary>
		/// Inline evaluation: each argument is evaluated in its own pushed level, and every level
		/// pushed here is popped again before returning.
		/// </summary>
		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (!IsInline())
			{
				BindTo(ref state, result);
				return;
			}

			if (!CheckCountRange(ref state, 1, mode == 59 ? 2 : 1))
			{
				result.method_42(ref state, state.get_Error());
				return;
			}

			// The flag taken here is restored through set_IsIterating once the arguments have been
			// evaluated.
			bool flag = state.TakeFlag();
			// The slot index before any push lets PopLevels remove exactly the one or two levels
			// this call adds.
			int level = state.get_SlotIndex();
			double upper = 0;

			state.PushLevel();
			ResultWriter lowerWriter = state.CurrentNode2();
			FormulaNode node = arguments[0];
			// Arguments that already produce numbers are emitted directly into the writer; others
			// are bound first, and EvaluateDouble then reads the number back.
			if (node.ReturnsNumber())
				node.Emit(ref state, lowerWriter);
			else
				node.BindTo(ref state, lowerWriter);
			double lower = lowerWriter.EvaluateDouble(ref state);

			if (ArgumentCount() == 2)
			{
				state.PushLevel();
				ResultWriter upperWriter = state.CurrentNode2();
				node = arguments[1];
				if (node.ReturnsNumber())
					node.Emit(ref state, upperWriter);
				else
					node.BindTo(ref state, upperWriter);
				upper = upperWriter.EvaluateDouble(ref state);
			}

			result.SetNumber(this.ComputeNormalDifference(ref state, lower, upper));
			state.PopLevels(state.get_SlotIndex() - level);
			state.set_IsIterating(flag);
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot result)
		{
			if (CheckCountRange(ref state, 1, mode == 59 ? 2 : 1))
			{
				double lower = EvaluateValue(ref state, arguments[0]);
				double upper = 0;
				if (ArgumentCount() == 2)
					upper = EvaluateValue(ref state, arguments[1]);
				if (!state.HasError())
				{
					result.StoreNumberValue(ref state, this.ComputeNormalDifference(ref state, lower, upper));
					return;
				}
			}
			state.WriteResult(ref result);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			// Here the second argument is evaluated before the first, unlike the other paths,
			// which evaluate in argument order.
			if (!CheckCountRange(ref state, 1, mode == 59 ? 2 : 1)) return 0;

			double upper = 0;
			if (ArgumentCount() == 2)
				upper = EvaluateValue(ref state, arguments[1]);
			return this.ComputeNormalDifference(ref state, EvaluateValue(ref state, arguments[0]), upper);
		}

		/// <summary>
		/// One argument returns NormalCdf(lower); two arguments return NormalCdf(upper) -
		/// NormalCdf(lower), so swapped bounds give a negative result.
		/// </summary>
		private double ComputeNormalDifference(ref CalcEngine.EvalState state, double lower, double upper)
		{
			if (state.HasError())
				return 0;

			double value;
			if (ArgumentCount() == 1)
				value = NormalCdf(lower);
			else
				value = NormalCdf(upper) - NormalCdf(lower);
			return state.ValidateNumber(value);
		}

		/// <summary>
		/// For |x| &lt;= 1 returns x times a rational function of x², an odd function that is 0 at
		/// x = 0; larger |x| is computed as 1 - NormalCdfComplement(x). At |x| = 1 each method
		/// handles the value itself, so the two never call each other in a loop.
		/// </summary>
		internal static double NormalCdf(double x)
		{
			if (Math.Abs(x) > 1)
				return 1 - NormalCdfComplement(x);

			double y = x * x;
			double num = (((9.604973739870516 * y + 90.02601972038427) * y + 2232.005345946843) * y + 7003.325141128051) * y + 55592.30130103949;
			double den = ((((y + 33.56171416475031) * y + 521.3579497801527) * y + 4594.323829709801) * y + 22629.000061389095) * y + 49267.39426086359;
			return x * num / den;
		}

		/// <summary>
		/// For |x| &lt; 1 returns 1 - NormalCdf(x); otherwise uses exp(-x²) times a rational
		/// function of |x|, with one coefficient set below 8 and another from 8 upwards.
		/// </summary>
		internal static double NormalCdfComplement(double x)
		{
			double ax = Math.Abs(x);
			if (ax < 1)
				return 1 - NormalCdf(x);

			double factor = -x * x;
			// When -x² is below -MaxExpArgument the exponential is skipped and the limit at the
			// end is used.
			if (!(factor < -MaxExpArgument))
			{
				factor = Math.Exp(factor);
				double num, den;
				if (ax < 8)
				{
					num = (((((((2.461969814735305e-10 * ax + 0.5641895648310689) * ax + 7.463210564422699) * ax + 48.63719709856814) * ax + 196.5208329560771) * ax + 526.4451949954773) * ax + 934.5285271719576) * ax + 1027.5518868951572) * ax + 557.5353353693994;
					den = (((((((ax + 13.228195115474499) * ax + 86.70721408859897) * ax + 354.9377788878199) * ax + 975.7085017432055) * ax + 1823.9091668790973) * ax + 2246.3376081871097) * ax + 1656.6630919416134) * ax + 557.5353408177277;
				}
				else
				{
					num = ((((0.5641895835477551 * ax + 1.275366707599781) * ax + 5.019050422511805) * ax + 6.160210979930536) * ax + 7.4097426995044895) * ax + 2.9788666537210022;
					den = (((((ax + 2.2605286322011726) * ax + 9.396035249380015) * ax + 12.048953980809666) * ax + 17.08144507475659) * ax + 9.608968090632859) * ax + 3.369076451000815;
				}
				double value = factor * num / den;
				// Negative x is reflected as 2 - value, so the result runs from 0 for large
				// positive x to 2 for large negative x.
				if (x < 0)
					value = 2 - value;
				if (value != 0)
					return value;
			}
			// Reached on exponent underflow or a zero product: gives the limits 2 for negative x
			// and 0 otherwise.
			return x < 0 ? 2.0 : 0.0;
		}

		private static double MaxExpArgument = 709.782712893384;
	}

	internal class ErfFunction : ArgumentCheckedFunctionBase
	{
		internal ErfFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent) {}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			result.SetNumber(ReadDouble(ref state));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink result)
		{
			if (!CheckExactCount(ref state, 1)) return;

			double x = EvaluateNumber(ref state, state.get_Slots()[index]);

			if (!state.HasError())
				result.SetNumber(this.ComputeErf(ref state, x));
		}

		/// <summary>
		/// Same inline scheme as NormalDistribution.Emit, but with a single argument, so one
		/// PopLevel undoes the single push.
		/// </summary>
		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (!IsInline())
			{
				BindTo(ref state, result);
				return;
			}

			if (!CheckExactCount(ref state, 1))
			{
				result.method_42(ref state, state.get_Error());
				return;
			}

			bool flag = state.TakeFlag();
			state.PushLevel();
			ResultWriter writer = state.CurrentNode2();
			FormulaNode node = arguments[0];
			if (node.ReturnsNumber())
				node.Emit(ref state, writer);
			else
				node.BindTo(ref state, writer);
			double x = writer.EvaluateDouble(ref state);
			result.SetNumber(this.ComputeErf(ref state, x));
			state.PopLevel();
			state.set_IsIterating(flag);
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot result)
		{
			if (CheckExactCount(ref state, 1))
			{
				double x = EvaluateValue(ref state, arguments[0]);
				if (!state.HasError())
				{
					result.StoreNumberValue(ref state, this.ComputeErf(ref state, x));
					return;
				}
			}
			state.WriteResult(ref result);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (!CheckExactCount(ref state, 1)) return 0;

			return this.ComputeErf(ref state, EvaluateValue(ref state, arguments[0]));
		}

		/// <summary>
		/// Returns NormalCdfComplement(x); for x = 0 that is 1 - NormalCdf(0) = 1.
		/// </summary>
		private double ComputeErf(ref CalcEngine.EvalState state, double x)
		{
			if (state.HasError())
				return 0;

			return state.ValidateNumber(NormalDistribution.NormalCdfComplement(x));
		}
	}

	internal class EffectiveRate : ArgumentCheckedFunctionBase
	{
		internal EffectiveRate(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent) {}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			result.SetNumber(ReadDouble(ref state));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink result)
		{
			if (!CheckExactCount(ref state, 2)) return;

			double nominal_rate = EvaluateNumber(ref state, state.get_Slots()[index]);
			double npery = EvaluateNumber(ref state, state.get_Slots()[index + 1]);

			if (!state.HasError())
				result.SetNumber(this.ComputeEffectiveRate(ref state, nominal_rate, npery));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot result)
		{
			if (CheckExactCount(ref state, 2))
			{
				double nominal_rate = EvaluateValue(ref state, arguments[0]);
				double npery = EvaluateValue(ref state, arguments[1]);
				if (!state.HasError())
				{
					result.StoreNumberValue(ref state, this.ComputeEffectiveRate(ref state, nominal_rate, npery));
					return;
				}
			}
			state.WriteResult(ref result);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (!CheckExactCount(ref state, 2)) return 0;

			return this.ComputeEffectiveRate(ref state, EvaluateValue(ref state, arguments[0]), EvaluateValue(ref state, arguments[1]));
		}

		/// <summary>
		/// Truncates the period count, then requires a positive rate and at least one period; a
		/// rate of 0.12 with 12 periods gives 1.01^12 - 1 ≈ 0.126825.
		/// </summary>
		private double ComputeEffectiveRate(ref CalcEngine.EvalState state, double nominal_rate, double npery)
		{
			if (!state.HasError())
			{
				npery = Math.Floor(npery);
				if (nominal_rate > 0 && npery >= 1)
					return state.ValidateNumber(global::MathHelper.Power(1 + nominal_rate / npery, npery) - 1);

				state.set_Error(ValueError.Num);
			}
			return 0;
		}
	}

	internal class NominalRate : ArgumentCheckedFunctionBase
	{
		internal NominalRate(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent) {}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			result.SetNumber(ReadDouble(ref state));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink result)
		{
			if (!CheckExactCount(ref state, 2)) return;

			double effect_rate = EvaluateNumber(ref state, state.get_Slots()[index]);
			double npery = EvaluateNumber(ref state, state.get_Slots()[index + 1]);

			if (!state.HasError())
				result.SetNumber(this.ComputeNominalRate(ref state, effect_rate, npery));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot result)
		{
			if (CheckExactCount(ref state, 2))
			{
				double effect_rate = EvaluateValue(ref state, arguments[0]);
				double npery = EvaluateValue(ref state, arguments[1]);
				if (!state.HasError())
				{
					result.StoreNumberValue(ref state, this.ComputeNominalRate(ref state, effect_rate, npery));
					return;
				}
			}
			state.WriteResult(ref result);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (!CheckExactCount(ref state, 2)) return 0;

			return this.ComputeNominalRate(ref state, EvaluateValue(ref state, arguments[0]), EvaluateValue(ref state, arguments[1]));
		}

		/// <summary>
		/// Inverse of ComputeEffectiveRate with the same checks: 12 · (1.126825^(1/12) - 1) ≈ 0.12.
		/// </summary>
		private double ComputeNominalRate(ref CalcEngine.EvalState state, double effect_rate, double npery)
		{
			if (!state.HasError())
			{
				npery = Math.Floor(npery);
				if (effect_rate > 0 && npery >= 1)
					return state.ValidateNumber(npery * (global::MathHelper.Power(effect_rate + 1, 1 / npery) - 1));

				state.set_Error(ValueError.Num);
			}
			return 0;
		}
	}

	internal partial class EqualFunction : ArgumentCheckedFunctionBase
	{
		internal EqualFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent) {}

		/// <summary>
		/// Writes whatever ReadDouble returns as a number.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			result.SetNumber(ReadDouble(ref state));
		}
	}
}
