/*
 * Computes the gamma function and log-gamma with its sign, the regularized lower and upper
 * incomplete gamma functions and their inverse in p, a gamma density and Poisson probabilities,
 * all in double precision. LogGammaWithSign does most of the work, and Gamma, LogGamma, the
 * incomplete-gamma routines, the inverse and StirlingCorrection all reach it. The two regularized
 * functions choose between a power series and a continued fraction by comparing x with a + 1, and
 * each returns one minus the other method outside its own range. InverseRegularizedGamma narrows a
 * bracket by calling RegularizedLowerGamma again and again. Every member is static and no state is
 * shared.
 */
using System;

internal class GammaFunctions
{
	private const double StirlingC1 = 0.08333333333333333;
	private const double StirlingC2 = 0.002777777777777778;
	private const double StirlingC3 = 0.0007936507936507937;
	private const double StirlingC4 = 0.0005952380952380953;
	private const double StirlingC5 = 0.0008417508417508417;
	private const double TwoPow52 = 4.503599627370496E+15;
	private const double Half = 0.5;
	private const double One = 1;
	private const double A0 = 0.07721566490153287;
	private const double A1 = 0.3224670334241136;
	private const double A2 = 0.06735230105312927;
	private const double A3 = 0.020580808432516733;
	private const double A4 = 0.007385550860814029;
	private const double A5 = 0.0028905138367341563;
	private const double A6 = 0.0011927076318336207;
	private const double A7 = 0.0005100697921535113;
	private const double A8 = 0.00022086279071390839;
	private const double A9 = 0.00010801156724758394;
	private const double A10 = 2.5214456545125733E-05;
	private const double A11 = 4.4864094961891516E-05;
	private const double Tc = 1.4616321449683622;
	private const double Tf = -0.12148629053584961;
	private const double Tt = -3.638676997039505E-18;
	private const double T0 = 0.48383612272381005;
	private const double T1 = -0.1475877229945939;
	private const double T2 = 0.06462494023913339;
	private const double T3 = -0.032788541075985965;
	private const double T4 = 0.01797067508118204;
	private const double T5 = -0.010314224129834144;
	private const double T6 = 0.006100538702462913;
	private const double T7 = -0.0036845201678113826;
	private const double T8 = 0.0022596478090061247;
	private const double T9 = -0.0014034646998923284;
	private const double T10 = 0.000881081882437654;
	private const double T11 = -0.0005385953053567405;
	private const double T12 = 0.00031563207090362595;
	private const double T13 = -0.00031275416837512086;
	private const double T14 = 0.0003355291926355191;
	private const double U0 = -0.07721566490153287;
	private const double U1 = 0.6328270640250934;
	private const double U2 = 1.4549225013723477;
	private const double U3 = 0.9777175279633727;
	private const double U4 = 0.22896372806469245;
	private const double U5 = 0.013381091853678766;
	private const double V1 = 2.4559779371304113;
	private const double V2 = 2.128489763798934;
	private const double V3 = 0.7692851504566728;
	private const double V4 = 0.10422264559336913;
	private const double V5 = 0.003217092422824239;
	private const double S0 = -0.07721566490153287;
	private const double S1 = 0.21498241596060885;
	private const double S2 = 0.325778796408931;
	private const double S3 = 0.14635047265246445;
	private const double S4 = 0.02664227030336386;
	private const double S5 = 0.0018402845140733772;
	private const double S6 = 3.194753265841009E-05;
	private const double R1 = 1.3920053346762105;
	private const double R2 = 0.7219355475671381;
	private const double R3 = 0.17193386563280308;
	private const double R4 = 0.01864591917156529;
	private const double R5 = 0.0007779424963818936;
	private const double R6 = 7.326684307446256E-06;
	private const double W0 = 0.4189385332046727;
	private const double W1 = 0.08333333333333297;
	private const double W2 = -0.0027777777772877554;
	private const double W3 = 0.0007936505586430196;
	private const double W4 = -0.00059518755745034;
	private const double W5 = 0.0008363399189962821;
	private const double W6 = -0.0016309293409657527;
	private const double HalfLogTwoPi = 0.9189385332046728;
	private const double StirlingSeries1 = 0.08333333333333333;
	private const double StirlingSeries2 = -0.002777777777777778;
	private const double StirlingSeries3 = 0.0007936507936507937;
	private const double StirlingSeries4 = -0.0005952380952380953;
	private const double StirlingSeries5 = 0.0008417508417508417;
	private const double StirlingSeries6 = -0.0019175269175269176;
	private const double StirlingSeries7 = 0.00641025641025641;
	private const double StirlingSeries8 = -0.029550653594771242;
	private const double StirlingSeries9 = 0.17964437236883057;
	private const double Zero = 0;
	internal static double RegularizedLowerGamma(double x, double a)
	{
		// Below a + 1 the series converges fast, and above it the continued fraction does. For
		// example x = 0.5, a = 2 takes the series, while x = 5, a = 2 returns 1 minus the
		// continued fraction.
		if (x < a + One)
		{
			return LowerGammaSeries(x, a);
		}
		return (One - UpperGammaContinuedFraction(x, a));
	}
	/// <summary>
	/// Sums 1/a + x/(a(a+1)) + x²/(a(a+1)(a+2)) + … until a term no longer changes the sum, then
	/// multiplies by x^a·e^−x/Γ(a). A negative x gives NaN and x = 0 gives 0.
	/// </summary>
	private static double LowerGammaSeries(double x, double a)
	{
		if (x <= 0.0)
		{
			if (x != 0.0)
			{
				return double.NaN;
			}
			return 0.0;
		}
		double sum = 1.0 / a;
		double term = sum;
		int n = 0;
		while (true)
		{
			// Each term is the previous one times x/(a+n), so no powers or factorials are formed.
			term *= x / (a + (++n));
			double next = sum + term;
			// The loop stops once the term falls below the precision of the sum, so it needs no
			// fixed iteration count.
			if (next == sum)
			{
				break;
			}
			sum = next;
			// This also ends the loop if the sum has overflowed to infinity.
			if (Math.Abs(next) > double.MaxValue)
			{
				break;
			}
		}
		// The prefactor is built in log space, so x^a and Γ(a) cannot overflow on their own before
		// they are divided.
		return sum * Math.Exp(Math.Log(x) * a - x - LogGamma(a));
	}
	internal static double RegularizedUpperGamma(double x, double a)
	{
		// Uses the same x < a + 1 split as RegularizedLowerGamma, so for any (x, a) the two
		// results come from one method and its complement.
		if (!(x < a + One))
		{
			return UpperGammaContinuedFraction(x, a);
		}
		return (One - LowerGammaSeries(x, a));
	}
	/// <summary>
	/// Evaluates a continued fraction for the upper tail through its successive convergents
	/// numerator/denominator, built with the three-term recurrence next = current·c −
	/// previous·coefficient. It stops when two successive convergents are exactly equal, then
	/// scales the result by x^a·e^−x/Γ(a).
	/// </summary>
	private static double UpperGammaContinuedFraction(double x, double a)
	{
		double b = One - a;
		double c = x + b + One;
		double k = 0.0;
		double previousNumerator = One;
		double previousDenominator = x;
		double numerator = x + One;
		double denominator = c * x;
		double result = numerator / denominator;
		// When this prefactor underflows to zero the answer is zero, and the loop is skipped.
		double factor = Math.Exp(a * Math.Log(x) - x - LogGamma(a));
		if (factor == 0.0)
		{
			return 0.0;
		}
		while (true)
		{
			// When the numerator grows past TwoPow52, all four recurrence values are divided by
			// it. The ratios stay the same while the values are kept from overflowing, and a
			// numerator that is already infinite or NaN gives NaN.
			while (!(Math.Abs(numerator) <= TwoPow52))
			{
				if (!(Math.Abs(numerator) <= double.MaxValue))
				{
					return double.NaN;
				}
				double scale = 1.0 / numerator;
				numerator *= scale;
				previousNumerator *= scale;
				denominator *= scale;
				previousDenominator *= scale;
			}
			k += One;
			b += One;
			c += 2.0;
			// On pass k, b equals k + 1 − a, so the coefficient is k(k + 1 − a), and c grows by 2
			// on each pass.
			double coefficient = b * k;
			double nextNumerator = numerator * c - previousNumerator * coefficient;
			double nextDenominator = denominator * c - previousDenominator * coefficient;
			// A zero denominator has no convergent, so the stop test is skipped but the recurrence
			// still moves on.
			if (nextDenominator != 0.0)
			{
				double ratio = nextNumerator / nextDenominator;
				if (result == ratio)
				{
					return result * factor;
				}
				result = ratio;
				if (!(Math.Abs(result) <= double.MaxValue))
				{
					return double.NaN;
				}
			}
			previousNumerator = numerator;
			numerator = nextNumerator;
			previousDenominator = denominator;
			denominator = nextDenominator;
		}
	}
	/// <summary>
	/// Finds x with RegularizedLowerGamma(x, a) = p. p = 0 gives 0, p = 1 gives +∞, and p outside
	/// [0, 1] gives NaN. It tries up to three starting guesses, then mixes Newton steps and
	/// bisection inside a shrinking bracket [low, high].
	/// </summary>
	internal static double InverseRegularizedGamma(double p, double a)
	{
		if (p <= 0.0)
		{
			if (p != 0.0)
			{
				return double.NaN;
			}
			return 0.0;
		}
		if (p >= 1.0)
		{
			if (p != 1.0)
			{
				return double.NaN;
			}
			return double.PositiveInfinity;
		}
		double logGammaA = LogGamma(a);
		double low = 1.1125369292536007E-308;
		// The starting upper bound grows linearly with a. For example a = 37 gives 111 and a = 1
		// gives 51.24, and it is clamped to [low, double.MaxValue].
		double high = 111.0 + (a - 37.0) * 1.66;
		if (high <= double.MaxValue)
		{
			if (high < low)
			{
				high = low;
			}
		}
		else
		{
			high = double.MaxValue;
		}
		double x = double.NaN;
		double cdf = 0.0;
		int guess = 0;
		while (true)
		{
			// Guesses are tried in order. Case 0 cubes a transform of the normal quantile of 1 −
			// p, case 1 uses a tail formula or a normal approximation chosen by p, and case 2
			// takes the geometric mean of the bounds. A fourth attempt returns NaN.
			switch (guess++)
			{
				case 0:
					x = 1.0 / (a * 9.0);
					x = 1.0 - x - NormalMath.InverseStandardNormalCdf(1.0 - p) * Math.Sqrt(x);
					x = a * x * x * x;
					break;
				case 1:
					if (p < 0.05)
					{
						x = Math.Exp(logGammaA + Math.Log(p) / a);
					}
					else if (p > 0.95)
					{
						x = -MathHelper.Log1p(-p) + logGammaA;
					}
					else
					{
						x = NormalMath.InverseStandardNormalCdf(p);
						double sqrtA = Math.Sqrt(a);
						x = ((x < -sqrtA) ? a : (sqrtA * x + a));
					}
					break;
				case 2:
					x = Math.Exp((Math.Log(low) + Math.Log(high)) * 0.5);
					break;
				default:
					return double.NaN;
			}
			// A guess that is NaN or outside the bracket fails this test, so the next case is
			// tried.
			if (x >= low && x <= high)
			{
				cdf = RegularizedLowerGamma(x, a);
				if (cdf >= 0.0 && cdf <= 1.0)
				{
					break;
				}
			}
		}
		if (cdf < p)
		{
			low = x;
		}
		else if (cdf > p)
		{
			high = x;
		}
		else
		{
			return x;
		}
		// step 0 takes a Newton step and step 1 bisects. step resets to 0 after each accepted
		// point, so Newton is tried first every time, and the loop ends once both steps land
		// outside (low, high).
		int step = 0;
		while (true)
		{
			int current = step++;
			if (current == 0)
			{
				// Newton update. The derivative of the regularized lower gamma is
				// x^(a−1)·e^−x/Γ(a), computed in log space with the cached logGammaA.
				double next = x + (cdf - p) / -Math.Exp((a - 1.0) * Math.Log(x) - x - logGammaA);
				// When Newton can no longer move x, x is nudged by a relative step of about one
				// ulp toward p's side. That value becomes the bound on that side, and the search
				// ends.
				if (next == x)
				{
					if (cdf < p)
					{
						x *= 1.0000000000000002;
						if (x < high)
						{
							high = x;
						}
					}
					else
					{
						x *= 0.9999999999999998;
						if (x > low)
						{
							low = x;
						}
					}
					break;
				}
				x = next;
			}
			else if (current == 1)
			{
				// While high ≤ 2·low, the arithmetic midpoint is used. For wider brackets it uses
				// the geometric mean, which halves the bracket on a log scale, so low = 1e-10 and
				// high = 100 give 1e-4 instead of about 50.
				if (high * 0.5 <= low)
				{
					x = (low + high) * Half;
				}
				else
				{
					x = Math.Exp((Math.Log(low) + Math.Log(high)) * Half);
				}
			}
			else
			{
				break;
			}
			if (x > low && x < high)
			{
				step = 0;
				cdf = RegularizedLowerGamma(x, a);
				// A CDF value that is NaN or larger than 1 in magnitude stops the search with NaN.
				if (!(Math.Abs(cdf) <= One))
				{
					return double.NaN;
				}
				if (cdf < p)
				{
					low = x;
				}
				else if (cdf > p)
				{
					high = x;
				}
				else
				{
					return x;
				}
			}
		}
		// Picks whichever end of the bracket has a residual closer to p. The last residual, cdf −
		// p, is compared with a fresh evaluation at the opposite bound.
		if (low != high)
		{
			double other;
			if (cdf < p)
			{
				x = low;
				other = high;
			}
			else
			{
				x = high;
				other = low;
			}
			if (Math.Abs(RegularizedLowerGamma(other, a) - p) < Math.Abs(cdf - p))
			{
				x = other;
			}
		}
		return x;
	}
	/// <summary>
	/// Integers from 1 to 171 are returned exactly as (n−1)!, so Gamma(5) = Factorial(4) = 24.
	/// Every other input uses exp(LogGammaWithSign) times the sign it returns, which is −1 for some
	/// negative inputs.
	/// </summary>
	internal static double Gamma(double x)
	{
		int n = (int)x;
		if (n == x && n >= 1 && n <= 171)
		{
			return MathHelper.Factorial(n - 1);
		}
		int sign;
		return Math.Exp(LogGammaWithSign(x, out sign)) * sign;
	}
	internal static double LogGamma(double x)
	{
		int sign;
		return LogGammaWithSign(x, out sign);
	}
	/// <summary>
	/// Returns log|Γ(x)| and sets sign to the sign of Γ(x). The range tests compare the high 32
	/// bits of the double with the sign bit masked off. For negative x it uses the reflection
	/// log|Γ(x)| = log(π/|x·sin πx|) − log|Γ(−x)|.
	/// </summary>
	internal static double LogGammaWithSign(double x, out int sign)
	{
		double reflection = 0.0;
		long bits = MathHelper.DoubleToBits(x);
		int highWord = (int)(bits >> 32);
		int lowWord = (int)bits;
		sign = 1;
		int magnitudeWord = highWord & int.MaxValue;
		if (magnitudeWord >= 2146435072)
		{
			return x * x;
		}
		if ((magnitudeWord | lowWord) == 0)
		{
			return double.PositiveInfinity;
		}
		if (magnitudeWord < 999292928)
		{
			if (highWord < 0)
			{
				sign = -1;
				return -Math.Log(-x);
			}
			return -Math.Log(x);
		}
		if (highWord < 0)
		{
			if (magnitudeWord >= 1127219200)
			{
				return double.PositiveInfinity;
			}
			// sinPi is zero at the poles, the non-positive integers, and those give +∞.
			double sinPi = SinPi(x);
			if (sinPi == 0.0)
			{
				return double.PositiveInfinity;
			}
			reflection = Math.Log(3.1415926535897931 / Math.Abs(sinPi * x));
			if (sinPi < 0.0)
			{
				sign = -1;
			}
			x = -x;
		}
		double result;
		if ((magnitudeWord - 1072693248 | lowWord) == 0 || (magnitudeWord - 1073741824 | lowWord) == 0)
		{
			result = 0.0;
		}
		else if (magnitudeWord < 1073741824)
		{
			// Inputs below the threshold are split into intervals, and each has its own polynomial
			// or rational fit in a shifted variable y. The left half starts from −log x, using log
			// Γ(x) = log Γ(x+1) − log x.
			double y;
			int branch;
			if (magnitudeWord <= 1072483532)
			{
				result = -Math.Log(x);
				if (magnitudeWord >= 1072130372)
				{
					y = 1.0 - x;
					branch = 0;
				}
				else if (magnitudeWord >= 1070442081)
				{
					y = x - 0.46163214496836225;
					branch = 1;
				}
				else
				{
					y = x;
					branch = 2;
				}
			}
			else
			{
				result = 0.0;
				if (magnitudeWord >= 1073460419)
				{
					y = 2.0 - x;
					branch = 0;
				}
				else if (magnitudeWord >= 1072936132)
				{
					// Branch 1 expands about Tc, with Tf as its constant term and Tt as a small
					// correction added through the sum.
					y = x - Tc;
					branch = 1;
				}
				else
				{
					y = x - 1.0;
					branch = 2;
				}
			}
			if (branch == 0)
			{
				double z = y * y;
				double p1 = A0 + z * (A2 + z * (A4 + z * (A6 + z * (A8 + z * A10))));
				double p2 = z * (A1 + z * (A3 + z * (A5 + z * (A7 + z * (A9 + z * A11)))));
				double sum = y * p1 + p2;
				result += sum - 0.5 * y;
			}
			else if (branch == 1)
			{
				double z = y * y;
				double w = z * y;
				double p1 = T0 + w * (T3 + w * (T6 + w * (T9 + w * T12)));
				double p2 = T1 + w * (T4 + w * (T7 + w * (T10 + w * T13)));
				double p3 = T2 + w * (T5 + w * (T8 + w * (T11 + w * T14)));
				double sum = z * p1 - (Tt - w * (p2 + y * p3));
				result += Tf + sum;
			}
			else
			{
				double p1 = y * (U0 + y * (U1 + y * (U2 + y * (U3 + y * (U4 + y * U5)))));
				double p2 = 1.0 + y * (V1 + y * (V2 + y * (V3 + y * (V4 + y * V5))));
				result += -0.5 * y + p1 / p2;
			}
		}
		else
		{
			int integerPart = (int)x;
			// Whole numbers 1..171 use the exact factorial. For example x = 6 gives log(120).
			if (integerPart == x && integerPart >= 1 && integerPart <= 171)
			{
				return Math.Log(MathHelper.Factorial(integerPart - 1));
			}
			if (magnitudeWord < 1075838976)
			{
				// The fit gives log Γ(2 + fraction), and the product adds back
				// (x−1)(x−2)…(2+fraction). For x = 4.5, product = 3.5·2.5 = 8.75, since Γ(4.5) =
				// 3.5·2.5·Γ(2.5).
				double fraction = x - integerPart;
				double p = fraction * (S0 + fraction * (S1 + fraction * (S2 + fraction * (S3 + fraction * (S4 + fraction * (S5 + fraction * S6))))));
				double q = 1.0 + fraction * (R1 + fraction * (R2 + fraction * (R3 + fraction * (R4 + fraction * (R5 + fraction * R6)))));
				result = 0.5 * fraction + p / q;
				if (integerPart >= 3 && integerPart <= 7)
				{
					double product = 1.0;
					for (int k = integerPart - 1; k >= 2; k--)
					{
						product *= fraction + k;
					}
					result += Math.Log(product);
				}
			}
			else if (magnitudeWord < 1133510656)
			{
				// For larger x it uses (x − 0.5)(log x − 1) plus a short series in 1/x with the W
				// coefficients.
				double logX = Math.Log(x);
				double inverse = 1.0 / x;
				double inverseSquared = inverse * inverse;
				double correction = W0 + inverse * (W1 + inverseSquared * (W2 + inverseSquared * (W3 + inverseSquared * (W4 + inverseSquared * (W5 + inverseSquared * W6)))));
				result = (x - 0.5) * (logX - 1.0) + correction;
			}
			else
			{
				// Beyond the last threshold only the leading term x(log x − 1) is kept.
				result = x * (Math.Log(x) - 1.0);
			}
		}
		if (highWord < 0)
		{
			result = reflection - result;
		}
		return result;
	}
	/// <summary>
	/// Returns sin(πx). It works with y = −x and negates at the end. Non-integers are reduced
	/// modulo 2 into [0, 2), and octant = floor(4y) picks a sin or cos form whose argument stays
	/// small. For x = −2.7, y reduces to 0.7 and octant 2 gives cos(−0.2π) ≈ 0.809, so the result
	/// is −0.809.
	/// </summary>
	private static double SinPi(double x)
	{
		int magnitudeWord = int.MaxValue & (int)(MathHelper.DoubleToBits(x) >> 32);
		if (magnitudeWord < 1070596096)
		{
			return Math.Sin(3.1415926535897931 * x);
		}
		double y = -x;
		double floor = Math.Floor(y);
		int octant;
		if (floor != y)
		{
			y *= Half;
			y = 2.0 * (y - Math.Floor(y));
			octant = (int)(y * 4.0);
		}
		else if (magnitudeWord >= 1128267776)
		{
			y = 0.0;
			octant = 0;
		}
		else
		{
			// For a whole-number y, adding TwoPow52 forces the integer into the low mantissa bits,
			// and the low bit of the pattern gives its parity. That makes the sine 0 for either
			// parity.
			if (magnitudeWord < 1127219200)
			{
				floor = y + TwoPow52;
			}
			octant = ((int)MathHelper.DoubleToBits(floor) & 1);
			y = octant;
			octant <<= 2;
		}
		double value;
		switch (octant)
		{
			case 0:
				value = Math.Sin(3.1415926535897931 * y);
				break;
			case 1:
			case 2:
				value = Math.Cos(3.1415926535897931 * (0.5 - y));
				break;
			case 3:
			case 4:
				value = Math.Sin(3.1415926535897931 * (1.0 - y));
				break;
			case 5:
			case 6:
				value = -Math.Cos(3.1415926535897931 * (y - 1.5));
				break;
			default:
				value = Math.Sin(3.1415926535897931 * (y - 2.0));
				break;
		}
		return -value;
	}
	internal static double GammaDensity(double x, double alpha, double beta)
	{
		// Density x^(α−1)·e^(−x/β)/(β^α·Γ(α)) with scale β, divided step by step instead of
		// forming one large denominator.
		return MathHelper.Power(x, alpha - One) / Math.Exp(x / beta) / MathHelper.Power(beta, alpha) / Gamma(alpha);
	}
	internal static double PoissonCumulative(int k, double lambda)
	{
		// P(X ≤ k) for a Poisson mean λ equals the regularized upper gamma at x = λ with a = k +
		// 1.
		return RegularizedUpperGamma(lambda, k + 1);
	}
	internal static double PoissonProbability(int k, double lambda)
	{
		if (lambda == 0.0)
		{
			if (k != 0)
			{
				return 0.0;
			}
			return 1.0;
		}
		else
		{
			// From k = 171 on, k! exceeds the factorial range used here, so it switches to the
			// saddle-point form exp(−StirlingCorrection(k) − PoissonDeviance(k, λ))/√(2πk).
			if (k >= 171)
			{
				return Math.Exp(-StirlingCorrection(k) - PoissonDeviance(k, lambda)) / Math.Sqrt(6.2831853071795862 * k);
			}
			if (k == 0)
			{
				return Math.Exp(-lambda);
			}
			double probability = Math.Exp(-lambda) * MathHelper.Power(lambda, k) / MathHelper.Factorial(k);
			// If λ^k or the division overflowed to infinity or NaN, the saddle-point form is used
			// instead.
			if (Math.Abs(probability) <= double.MaxValue)
			{
				return probability;
			}
			return Math.Exp(-StirlingCorrection(k) - PoissonDeviance(k, lambda)) / Math.Sqrt(6.2831853071795862 * k);
		}
	}
	/// <summary>
	/// Computes x·log(x/mean) + mean − x. Near the mean that formula cancels, so it sums a series
	/// in v = (x − mean)/(x + mean) instead. For example x = 10 and mean = 10.5 take the series
	/// because 0.5 &lt; 2.05.
	/// </summary>
	private static double PoissonDeviance(double x, double mean)
	{
		if (Math.Abs(x - mean) < 0.1 * (x + mean))
		{
			double ratio = (x - mean) / (x + mean);
			double sum = (x - mean) * ratio;
			// term carries 2x·v^(2j+1), and each pass adds term/(2j+1) until it no longer changes
			// the sum.
			double term = 2.0 * x * ratio;
			double ratioSquared = ratio * ratio;
			int j = 0;
			while (true)
			{
				term *= ratioSquared;
				j += 2;
				double next = sum + term / (j + 1);
				if (next == sum)
				{
					break;
				}
				sum = next;
				if (Math.Abs(sum) > double.MaxValue)
				{
					break;
				}
			}
			return sum;
		}
		return x * Math.Log(x / mean) + mean - x;
	}
	/// <summary>
	/// Computes log Γ(n+1) − ((n + ½)·log n − n + ½·log 2π). Up to n = 15 it subtracts directly,
	/// and beyond that it uses an odd series in 1/n, dropping terms as n grows because they no
	/// longer matter.
	/// </summary>
	internal static double StirlingCorrection(double n)
	{
		if (n <= 15.0)
		{
			return LogGamma(n + One) - (n + Half) * Math.Log(n) + n - Math.Log(Math.Sqrt(6.2831853071795862));
		}
		double nSquared = n * n;
		if (n <= 35.0)
		{
			return (StirlingC1 - (StirlingC2 - (StirlingC3 - (StirlingC4 - StirlingC5 / nSquared) / nSquared) / nSquared) / nSquared) / n;
		}
		if (n <= 80.0)
		{
			return (StirlingC1 - (StirlingC2 - (StirlingC3 - StirlingC4 / nSquared / nSquared) / nSquared) / nSquared) / n;
		}
		if (n <= 500.0)
		{
			return (StirlingC1 - (StirlingC2 - StirlingC3 / nSquared) / nSquared) / n;
		}
		return (StirlingC1 - StirlingC2 / nSquared) / n;
	}
}
