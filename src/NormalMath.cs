/*
 * Computes the standard normal CDF and its inverse with piecewise rational approximations. The CDF
 * splits by |x| into a central fit, a middle-tail fit and an asymptotic fit, and both tail fits
 * multiply a rational factor by e^(−x²/2) from ScaleByDensity. The inverse splits p into a central
 * band and two tails. In the tails, r = √(−log tail probability) feeds one of two rational fits
 * and is negated for the lower tail. It holds no state.
 */
using System;

internal class NormalMath
{
	private const double LowerCutoff = -37.519;
	private const double Granularity = 16;
	private const double RationalCutoff = 5.656854249492381;
	private const double UpperCutoff = 8.572;

	internal static double StandardNormalCdf(double x)
	{
		if (x >= 0.0)
		{
			if (x < 0.66291)
			{
				return 0.5 + NormalMath.CentralCdfOffset(x);
			}
			if (x < RationalCutoff)
			{
				// TailCdf gives the upper-tail area here. It uses |x| and a density that is even
				// in x, so the same call gives the lower tail for negative x.
				return 1.0 - NormalMath.TailCdf(x);
			}
			if (x <= UpperCutoff)
			{
				return 1.0 - NormalMath.AsymptoticTailCdf(x);
			}
			// Past the cutoffs the tail is below double resolution, so exactly 1 or 0 is returned.
			if (x < double.PositiveInfinity)
			{
				return 1.0;
			}
			return double.PositiveInfinity;
		}
		if (x < 0.0)
		{
			if (x > -0.66291)
			{
				return 0.5 + NormalMath.CentralCdfOffset(x);
			}
			if (x > -5.656854249492381)
			{
				return NormalMath.TailCdf(x);
			}
			if (x >= LowerCutoff)
			{
				return NormalMath.AsymptoticTailCdf(x);
			}
			if (x > double.NegativeInfinity)
			{
				return 0.0;
			}
			return double.NegativeInfinity;
		}
		// Only NaN reaches here, since it fails both sign tests.
		return double.NaN;
	}

	internal static double InverseStandardNormalCdf(double p)
	{
		double result;
		if (p < 0.5)
		{
			if (p > 0.0)
			{
				if (p < 0.075)
				{
					double num = -Math.Log(p);
					double num2 = Math.Sqrt(num);
					// For example p = 0.01 gives r = √4.605 ≈ 2.146, so TailQuantileNear is used
					// and its result is negated.
					result = -((num2 <= 5.0) ? TailQuantileNear(num2) : TailQuantileFar(num2));
				}
				else
				{
					// In the central band 0.075…0.925, |p − 0.5| ≤ 0.425, so q² ≤ 0.180625 and the
					// variable used in CentralQuantile stays non-negative.
					result = NormalMath.CentralQuantile(p - 0.5);
				}
			}
			else
			{
				result = ((p == 0.0) ? double.NegativeInfinity : double.NaN);
			}
		}
		else if (p < 1.0)
		{
			if (p <= 0.925)
			{
				result = NormalMath.CentralQuantile(p - 0.5);
			}
			else
			{
				double num3 = 1.0 - p;
				double num = -Math.Log(num3);
				double num2 = Math.Sqrt(num);
				result = ((num2 <= 5.0) ? TailQuantileNear(num2) : TailQuantileFar(num2));
			}
		}
		else
		{
			result = ((p == 1.0) ? double.PositiveInfinity : double.NaN);
		}
		return result;
	}

	/// <summary>
	/// Splits x² into num² + (x−num)(x+num), where num is x rounded down to a multiple of 1/16.
	/// This limits rounding in the large exponent. For x = 2.3, num = 2.25 and 5.0625 + 0.2275 =
	/// 5.29.
	/// </summary>
	private static double ScaleByDensity(double x, double factor)
	{
		double num = Math.Floor(x * Granularity) / Granularity;
		return Math.Exp(-0.5 * num * num) * Math.Exp(-0.5 * (x - num) * (x + num)) * factor;
	}

	private static double TailCdf(double x)
	{
		double num = Math.Abs(x);
		double numerator = (((((((1.0765576773720192E-08 * num + 0.39894151208813466) * num + 8.883149794388377) * num + 93.50665613217785) * num + 597.2702763948002) * num + 2494.5375852903726) * num + 6848.190450536283) * num + 11602.65143764735) * num + 9842.714838383978;
		double denominator = (((((((num + 22.266688044328117) * num + 235.387901782625) * num + 1519.3775994075547) * num + 6485.558298266761) * num + 18615.571640885097) * num + 34900.95272114598) * num + 38912.00328609327) * num + 19685.429676859992;
		return ScaleByDensity(x, numerator / denominator);
	}

	private static double TailQuantileNear(double r)
	{
		double num = r - 1.6;
		double numerator = ((((((0.0007745450142783414 * num + 0.022723844989269184) * num + 0.2417807251774506) * num + 1.2704582524523684) * num + 3.6478483247632045) * num + 5.769497221460691) * num + 4.630337846156546) * num + 1.4234371107496835;
		double denominator = ((((((1.0507500716444169E-09 * num + 0.0005475938084995345) * num + 0.015198666563616457) * num + 0.14810397642748008) * num + 0.6897673349851) * num + 1.6763848301838038) * num + 2.053191626637759) * num + 1.0;
		return numerator / denominator;
	}

	private static double AsymptoticTailCdf(double x)
	{
		double num = Math.Abs(x);
		double num2 = 1.0 / (x * x);
		double numerator = (((((0.023073441764940174 * num2 + 0.215898534057957) * num2 + 0.12740116116024736) * num2 + 0.022235277870649807) * num2 + 0.0014216191932278934) * num2 + 2.9112874951168793E-05);
		double denominator = ((((num2 + 1.284260096144911) * num2 + 0.4682382124808651) * num2 + 0.06598813786892856) * num2 + 0.0037823963320275824) * num2 + 7.297515550839662E-05;
		// A leading constant minus a rational correction in 1/x², divided by |x|, then scaled by
		// the density.
		return ScaleByDensity(x, (0.3989422804014327 - num2 * numerator / denominator) / num);
	}

	/// <summary>
	/// Rational fit in r − 5, used when r &gt; 5, which is p or 1 − p below about e^−25.
	/// </summary>
	private static double TailQuantileFar(double r)
	{
		double num = r - 5.0;
		double numerator = ((((((2.0103343992922881E-07 * num + 2.7115555687434876E-05) * num + 0.0012426609473880784) * num + 0.026532189526576124) * num + 0.29656057182850487) * num + 1.7848265399172913) * num + 5.463784911164114) * num + 6.657904643501103;
		double denominator = ((((((2.0442631033899397E-15 * num + 1.421511758316446E-07) * num + 1.8463183175100548E-05) * num + 0.0007868691311456133) * num + 0.014875361290850615) * num + 0.1369298809227358) * num + 0.599832206555888) * num + 1.0;
		return numerator / denominator;
	}

	private static double CentralCdfOffset(double x)
	{
		double num = x * x;
		double numerator = ((((0.06568233791820745 * num + 2.2352520354606837) * num + 161.02823106855587) * num + 1067.6894854603709) * num + 18154.98125334356) * x;
		double denominator = (((num + 47.202581904688245) * num + 976.0985517377767) * num + 10260.932208618979) * num + 45507.78933502673;
		return numerator / denominator;
	}

	private static double CentralQuantile(double q)
	{
		double num = 0.180625 - q * q;
		double numerator = ((((((num * 2509.0809287301227 + 33430.57558358813) * num + 67265.7709270087) * num + 45921.95393154987) * num + 13731.69376550946) * num + 1971.5909503065513) * num + 133.14166789178438) * num + 3.3871328727963665;
		double denominator = ((((((num * 5226.495278852854 + 28729.085735721943) * num + 39307.89580009271) * num + 21213.794301586597) * num + 5394.196021424751) * num + 687.1870074920579) * num + 42.31333070160091) * num + 1.0;
		return (q * numerator) / denominator;
	}
}
