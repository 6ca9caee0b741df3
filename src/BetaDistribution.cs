/*
 * Computes beta-distribution probabilities and builds the F and Student t distributions on top of
 * them. Cdf, FCdf, StudentTailCdf, StudentCdf and Quantile each build a BetaDistribution whose
 * constructor caches the log normalizer and the split point. RegularizedIncompleteBeta then
 * evaluates the continued fraction on whichever side of that split point converges. Quantile
 * inverts that CDF with a bracket that it narrows by Newton steps and bisection. The density
 * methods are closed formulas over GammaFunctions and fall back to logarithms for large
 * parameters.
 */
using System;

internal struct BetaDistribution
{
	private double alpha;

	private double beta;

	private double logNormalizer;

	private double splitPoint;

	internal static double Cdf(double x, double alpha, double beta)
	{
		return new BetaDistribution(alpha, beta).RegularizedIncompleteBeta(x);
	}

	internal static double Pdf(double x, double alpha, double beta, double lower, double upper)
	{
		// The density is worked in logs and divided by (upper - lower). When an exponent is
		// exactly zero its term is skipped, so x = 0 with alpha = 1 never evaluates Log(0).
		double logBeta = GammaFunctions.LogGamma(alpha) + GammaFunctions.LogGamma(beta) - GammaFunctions.LogGamma(alpha + beta);
		double logDensity = 0.0;
		if (alpha != 1.0)
		{
			logDensity += Math.Log(x) * (alpha - 1.0);
		}
		if (beta != 1.0)
		{
			logDensity += Math.Log(1.0 - x) * (beta - 1.0);
		}
		return Math.Exp(logDensity - logBeta) / (upper - lower);
	}

	/// <summary>
	/// Evaluates the incomplete-beta continued fraction by the modified Lentz scheme, where c and d
	/// are the running numerator and denominator ratios. Each pass of the loop folds in one even
	/// and one odd term.
	/// </summary>
	private static double ContinuedFraction(double x, double a, double b)
	{
		double sum = a + b;
		double aPlusOne = a + 1.0;
		double aMinusOne = a - 1.0;
		double c = 1.0;
		double d = 1.0 - sum * x / aPlusOne;
		// A denominator smaller in magnitude than the floor is replaced by the floor's reciprocal,
		// which keeps 1/d finite.
		d = ((!(Math.Abs(d) < 2.2250738585072014E-308)) ? (1.0 / d) : 4.49423283715579E+307);
		double result = d;
		int m = 0;
		while (true)
		{
			int twoM = (m = m + 1) * 2;
			double step = m * (b - m) * x / ((aMinusOne + twoM) * (a + twoM));
			d = 1.0 + step * d;
			d = ((!(Math.Abs(d) < 2.2250738585072014E-308)) ? (1.0 / d) : 4.49423283715579E+307);
			c = 1.0 + step / c;
			if (Math.Abs(c) < 2.2250738585072014E-308)
			{
				c = 2.2250738585072014E-308;
			}
			result *= d * c;
			step = -(a + m) * (sum + m) * x / ((a + twoM) * (aPlusOne + twoM));
			d = 1.0 + step * d;
			d = ((!(Math.Abs(d) < 2.2250738585072014E-308)) ? (1.0 / d) : 4.49423283715579E+307);
			c = 1.0 + step / c;
			if (Math.Abs(c) < 2.2250738585072014E-308)
			{
				c = 2.2250738585072014E-308;
			}
			double delta = d * c;
			result *= delta;
			delta = Math.Abs(delta - 1.0);
			// The loop stops once the last factor is within about 2.2e-16 of 1. It also stops when
			// that factor is NaN, since the comparison is then false, or infinite, which keeps a
			// diverging fraction from looping forever.
			if (!(delta > 2.220446049250313E-16) || delta > double.MaxValue)
			{
				break;
			}
		}
		return result;
	}

	internal static double Quantile(double probability, double alpha, double beta)
	{
		// Probability exactly 0 maps to 0 and exactly 1 maps to 1. Anything outside [0, 1],
		// including NaN at the later check, returns NaN.
		if (probability <= 0.0)
		{
			if (probability != 0.0)
			{
				return double.NaN;
			}
			return 0.0;
		}
		if (probability >= 1.0)
		{
			if (probability != 1.0)
			{
				return double.NaN;
			}
			return 1.0;
		}
		double low = 1.1125369292536007E-308;
		double high = 0.9999999999999998;
		double x = double.NaN;
		double value = 0.0;
		int attempts = 0;
		bool swapped = false;
		// Because I_x(a, b) = 1 - I_{1-x}(b, a), a probability above 0.5 is solved as 1 - p with
		// the shape parameters swapped, and the result is mirrored back as 1 - x. For example, p =
		// 0.9 with (2, 5) is solved as 0.1 with (5, 2).
		if (probability > 0.5)
		{
			probability = 1.0 - probability;
			double temp = alpha;
			alpha = beta;
			beta = temp;
			swapped = true;
		}
		BetaDistribution distribution = new BetaDistribution(alpha, beta);
		while (true)
		{
			// The first pass uses a normal-approximation starting guess. Later passes bisect [low,
			// high], and a guess outside the bracket simply falls through to bisection. The loop
			// exits only when the CDF is strictly between 0 and 1, moving high down on 1 and low
			// up on 0.
			if (attempts == 0)
			{
				double z = -NormalMath.InverseStandardNormalCdf(probability);
				double lambda = (z * z - 3.0) / 6.0;
				x = 2.0 / (1.0 / (2.0 * alpha - 1.0) + 1.0 / (2.0 + beta - 1.0));
				x = 2.0 * (z * Math.Sqrt(x + lambda) / x - (1.0 / (2.0 * beta - 1.0) - 1.0 / (2.0 * alpha - 1.0)) * (lambda + 5.0 / 6.0 - 2.0 / (3.0 * x)));
				x = alpha / (alpha + beta * Math.Exp(x));
				attempts++;
			}
			else
			{
				if (!(low < high))
				{
					return double.NaN;
				}
				x = (low + high) * 0.5;
			}
			if (x >= low && x <= high)
			{
				value = distribution.RegularizedIncompleteBeta(x);
				if (value > 0.0)
				{
					if (value < 1.0)
					{
						break;
					}
					high = x;
				}
				else
				{
					low = x;
				}
			}
		}
		if (value < probability)
		{
			low = x;
		}
		else
		{
			if (!(value > probability))
			{
				return swapped ? (1.0 - x) : x;
			}
			high = x;
		}
		attempts = 0;
		// Attempt 0 takes a Newton step, x - (F(x) - p) / pdf(x). Attempt 1 bisects when the
		// Newton point left the open bracket, and attempt 2 gives up. Any point inside the bracket
		// resets the counter and narrows the bracket.
		while (true)
		{
			int attempt = attempts++;
			if (attempt == 0)
			{
				double logDensity = 0.0;
				if (alpha != 1.0)
				{
					logDensity += (alpha - 1.0) * Math.Log(x);
				}
				if (beta != 1.0)
				{
					logDensity += (beta - 1.0) * Math.Log(1.0 - x);
				}
				double next = x - (value - probability) / Math.Exp(logDensity + distribution.logNormalizer);
				// A Newton step that cannot move x nudges x by one relative epsilon toward the
				// target and tightens that side of the bracket before leaving.
				if (next == x)
				{
					if (value < probability)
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
			else if (attempt == 1)
			{
				x = (low + high) * 0.5;
			}
			else
			{
				break;
			}
			if (x > low && x < high)
			{
				attempts = 0;
				value = distribution.RegularizedIncompleteBeta(x);
				if (!(Math.Abs(value) <= 1.0))
				{
					return double.NaN;
				}
				if (value < probability)
				{
					low = x;
				}
				else
				{
					if (!(value > probability))
					{
						return swapped ? (1.0 - x) : x;
					}
					high = x;
				}
			}
		}
		// After the search, the bracket end whose CDF is closer to p is chosen. The answer is
		// accepted only within 3e-7 of p, otherwise NaN is returned.
		if (low != high)
		{
			double other;
			if (value < probability)
			{
				x = low;
				other = high;
			}
			else
			{
				x = high;
				other = low;
			}
			double otherValue = distribution.RegularizedIncompleteBeta(other);
			if (Math.Abs(otherValue - probability) < Math.Abs(value - probability))
			{
				x = other;
				value = otherValue;
			}
		}
		if (Math.Abs(value - probability) < 3E-07)
		{
			return swapped ? (1.0 - x) : x;
		}
		return double.NaN;
	}

	internal static double FCdf(double x, double df1, double df2)
	{
		// The argument df2 / (df2 + df1 x) with shapes (df2/2, df1/2) gives the probability of
		// exceeding x. For example, x = 0 gives Cdf(1, ...) = 1.
		return BetaDistribution.Cdf(df2 / (df2 + df1 * x), df2 * 0.5, df1 * 0.5);
	}

	internal static double FPdf(double x, double df1, double df2)
	{
		double density = double.NaN;
		// Below a combined 150 degrees of freedom the Gamma products are used directly. That
		// result is recomputed through LogGamma if it comes out negative, NaN or infinite.
		if (df1 + df2 < 150.0)
		{
			double gammaRatio = GammaFunctions.Gamma((df1 + df2) / 2.0) / (GammaFunctions.Gamma(df1 / 2.0) * GammaFunctions.Gamma(df2 / 2.0));
			double ratioPower = Math.Pow(df1 / df2, df1 / 2.0);
			double xPower = Math.Pow(x, df1 / 2.0 - 1.0);
			double tail = Math.Pow(1.0 + df1 * x / df2, -0.5 * (df1 + df2));
			density = gammaRatio * ratioPower * xPower * tail;
		}
		if (df1 + df2 >= 150.0 || !(density >= 0.0) || !(density <= double.MaxValue))
		{
			double logGammaRatio = GammaFunctions.LogGamma((df1 + df2) / 2.0) - (GammaFunctions.LogGamma(df1 / 2.0) + GammaFunctions.LogGamma(df2 / 2.0));
			double logRatioPower = Math.Log(df1 / df2) * (df1 / 2.0);
			double logXPower = Math.Log(x) * (df1 / 2.0 - 1.0);
			double logTail = Math.Log(1.0 + df1 * x / df2) * (-0.5 * (df1 + df2));
			density = Math.Exp(logGammaRatio + logRatioPower + logXPower + logTail);
		}
		return density;
	}

	internal static double StudentTailCdf(double t, double degreesOfFreedom, int tails)
	{
		// I_{v/(v+t²)}(v/2, 1/2) is the two-tailed probability P(|T| > |t|). Only tails == 1
		// halves it, and any other value returns the two-tailed figure.
		double probability = BetaDistribution.Cdf(degreesOfFreedom / (degreesOfFreedom + t * t), degreesOfFreedom * 0.5, 0.5);
		if (tails != 1)
		{
			return probability;
		}
		return probability * 0.5;
	}

	internal static double StudentCdf(double t, double degreesOfFreedom)
	{
		double half = degreesOfFreedom / 2.0;
		// Maps t to (t + √(t²+v)) / (2√(t²+v)) and uses symmetric shapes, so t = 0 gives x = 0.5
		// and a result of 0.5.
		double probability = BetaDistribution.Cdf((t + Math.Sqrt(t * t + degreesOfFreedom)) / (2.0 * Math.Sqrt(t * t + degreesOfFreedom)), half, half);
		return probability;
	}

	internal static double StudentPdf(double t, double degreesOfFreedom)
	{
		double factor;
		// Below 300 degrees of freedom the Gamma ratio is computed directly. Above that, it is
		// taken as the exponential of a LogGamma difference so that neither Gamma value overflows.
		if (degreesOfFreedom < 300.0)
		{
			factor = GammaFunctions.Gamma((degreesOfFreedom + 1.0) / 2.0) / (Math.Sqrt(degreesOfFreedom * Math.PI) * GammaFunctions.Gamma(degreesOfFreedom / 2.0));
		}
		else
		{
			factor = Math.Exp(GammaFunctions.LogGamma((degreesOfFreedom + 1.0) / 2.0) - GammaFunctions.LogGamma(degreesOfFreedom / 2.0)) / Math.Sqrt(degreesOfFreedom * Math.PI);
		}
		double tail = Math.Pow(1.0 + t * t / degreesOfFreedom, -0.5 * (degreesOfFreedom + 1.0));
		return factor * tail;
	}

	private BetaDistribution(double alpha, double beta)
	{
		this.alpha = alpha;
		this.beta = beta;
		logNormalizer = GammaFunctions.LogGamma(alpha + beta) - GammaFunctions.LogGamma(alpha) - GammaFunctions.LogGamma(beta);
		// The split point (alpha+1)/(alpha+beta+2) selects the faster-converging side. For
		// example, alpha = 2 and beta = 3 give 3/7, so x = 0.5 is evaluated through the mirrored
		// form.
		splitPoint = (alpha + 1.0) / (alpha + beta + 2.0);
	}

	private double RegularizedIncompleteBeta(double x)
	{
		double front;
		// The endpoints 0 and 1 get a zero prefactor, which yields 0 at x = 0 and 1 at x = 1
		// through the mirrored branch. Values outside [0, 1] or NaN return NaN.
		if (!(x > 0.0) || !(x < 1.0))
		{
			if (!(x >= 0.0) || !(x <= 1.0))
			{
				return double.NaN;
			}
			front = 0.0;
		}
		else
		{
			front = Math.Exp(logNormalizer + alpha * Math.Log(x) + beta * Math.Log(1.0 - x));
		}
		if (!(x < splitPoint))
		{
			return 1.0 - front * BetaDistribution.ContinuedFraction(1.0 - x, beta, alpha) / beta;
		}
		return front * BetaDistribution.ContinuedFraction(x, alpha, beta) / alpha;
	}
}
