using System;

internal partial class FormulaNodes
{
	internal partial class GammaVariantFunction
	{
		/// <summary>
		/// The Bessel function of the first kind J of order at x. Whole orders use Miller's
		/// backward recurrence, normalized by J0 + 2(J2 + J4 + ...) = 1, and the leading terms of
		/// the asymptotic expansion for very large x; other orders use the power series.
		/// </summary>
		internal static double BesselJ(ref CalcEngine.EvalState state, double order, double x)
		{
			if (Math.Floor(order) != order)
			{
				return BesselJSeries(order, x);
			}
			int n = (int)Math.Abs(order);
			double result = BesselJWhole(n, Math.Abs(x));
			// J of -n is (-1)^n J of n, and so is J of n at -x.
			if ((n & 1) == 1 && ((order < 0.0) != (x < 0.0)))
			{
				result = -result;
			}
			return result;
		}

		internal static double BesselJ0(double x)
		{
			return BesselJWhole(0, Math.Abs(x));
		}

		internal static double BesselJ1(double x)
		{
			double result = BesselJWhole(1, Math.Abs(x));
			return (x < 0.0) ? -result : result;
		}

		/// <summary>J of the whole order n at x, for x of 0 or more.</summary>
		private static double BesselJWhole(int n, double x)
		{
			if (x == 0.0)
			{
				return (n == 0) ? 1.0 : 0.0;
			}
			if (x > 100000.0 && x > 100.0 * n)
			{
				double mu = 4.0 * n * n;
				double eight = 8.0 * x;
				double p = 1.0 - (mu - 1.0) * (mu - 9.0) / (2.0 * eight * eight);
				double q = (mu - 1.0) / eight;
				double phase = x - (n / 2.0 + 0.25) * Math.PI;
				return Math.Sqrt(2.0 / (Math.PI * x)) * (p * Math.Cos(phase) - q * Math.Sin(phase));
			}
			int top = Math.Max(n, (int)x);
			int start = 2 * ((top + 20 + (int)Math.Sqrt(60.0 * top)) / 2);
			double twoOverX = 2.0 / x;
			double next = 0.0;
			double current = 1.0;
			double sum = 0.0;
			double result = 0.0;
			bool add = false;
			for (int j = start; j > 0; j--)
			{
				double previous = j * twoOverX * current - next;
				next = current;
				current = previous;
				if (Math.Abs(current) > 1e250)
				{
					current *= 1e-250;
					next *= 1e-250;
					result *= 1e-250;
					sum *= 1e-250;
				}
				if (add)
				{
					sum += current;
				}
				add = !add;
				if (j == n)
				{
					result = next;
				}
			}
			sum = 2.0 * sum - current;
			return ((n == 0) ? current : result) / sum;
		}

		/// <summary>
		/// The power series sum over k of (-1)^k (x/2)^(2k+order) / (k! Gamma(k+order+1)), for
		/// orders that are not whole.
		/// </summary>
		private static double BesselJSeries(double order, double x)
		{
			double half = x / 2.0;
			int sign;
			double logGamma = GammaFunctions.LogGammaWithSign(order + 1.0, out sign);
			double term = sign * Math.Pow(half, order) / Math.Exp(logGamma);
			double sum = term;
			double square = half * half;
			for (int k = 1; k < 500; k++)
			{
				term *= -square / (k * (k + order));
				sum += term;
				if (Math.Abs(term) <= 1e-16 * Math.Abs(sum))
				{
					break;
				}
			}
			return sum;
		}
	}
}
