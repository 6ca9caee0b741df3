using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Numeric helpers for the calculation engine, number formatting and charts. Where spreadsheet
/// results must agree with what is shown, values are compared and rounded at 15 significant
/// digits.
/// </summary>
internal static class MathHelper
{
    private static readonly double[] PowersOfTen = new double[]
    {
        1E+00, 1E+01, 1E+02, 1E+03, 1E+04, 1E+05, 1E+06, 1E+07, 1E+08, 1E+09, 1E+10, 1E+11,
        1E+12, 1E+13, 1E+14, 1E+15, 1E+16, 1E+17, 1E+18, 1E+19, 1E+20, 1E+21, 1E+22
    };

    private static uint[] checksumTable;

    internal static long DoubleToBits(double value)
    {
        return BitConverter.DoubleToInt64Bits(value);
    }

    internal static double BitsToDouble(long bits)
    {
        return BitConverter.Int64BitsToDouble(bits);
    }

    /// <summary>
    /// Same as DoubleToBits, under the name the licence check in WorkbookContext calls.
    /// </summary>
    internal static long smethod_3(double value)
    {
        return DoubleToBits(value);
    }

    /// <summary>
    /// Same as BitsToDouble, under the name the licence check in WorkbookContext calls.
    /// </summary>
    internal static double smethod_4(long bits)
    {
        return BitsToDouble(bits);
    }

    /// <summary>
    /// The upper 32 bits of the value: sign, exponent and the top of the mantissa. They are 0
    /// only for zero and the smallest denormals.
    /// </summary>
    internal static uint HighBits(ref double value)
    {
        return (uint)(DoubleToBits(value) >> 32);
    }

    /// <summary>
    /// The unbiased binary exponent of the value.
    /// </summary>
    internal static int GetExponent(ref double value)
    {
        return (int)((DoubleToBits(value) >> 52) & 0x7FF) - 1023;
    }

    /// <summary>
    /// The power of ten of the first significant digit of a positive value. highBits are the
    /// value's upper bits, from which the estimate starts.
    /// </summary>
    internal static int DecimalExponent(uint highBits, ref double value)
    {
        int binary = (int)((highBits >> 20) & 0x7FF) - 1023;
        int exponent = (int)Math.Floor(binary * 0.30102999566398120);
        while (exponent > -324 && Pow10(exponent) > value)
        {
            exponent--;
        }
        while (exponent < 308 && Pow10(exponent + 1) <= value)
        {
            exponent++;
        }
        return exponent;
    }

    internal static double Pow10(int exponent)
    {
        if (exponent >= 0)
        {
            if (exponent < PowersOfTen.Length)
            {
                return PowersOfTen[exponent];
            }
        }
        else if (-exponent < PowersOfTen.Length)
        {
            return 1.0 / PowersOfTen[-exponent];
        }
        return double.Parse("1E" + exponent.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Multiplies value by 10 to the exponent, using exact powers of ten where they exist.
    /// </summary>
    internal static void ScaleByPowerOfTen(ref double value, int exponent)
    {
        while (exponent > 22)
        {
            value *= 1E+22;
            exponent -= 22;
        }
        while (exponent < -22)
        {
            value /= 1E+22;
            exponent += 22;
        }
        if (exponent >= 0)
        {
            value *= PowersOfTen[exponent];
        }
        else
        {
            value /= PowersOfTen[-exponent];
        }
    }

    /// <summary>
    /// Turns a value that overflowed into the infinity of its sign; zero stays zero.
    /// </summary>
    internal static void Overflow(ref double value)
    {
        if (value > 0.0)
        {
            value = double.PositiveInfinity;
        }
        else if (value < 0.0)
        {
            value = double.NegativeInfinity;
        }
    }

    internal static bool IsFinite(double value)
    {
        return Math.Abs(value) <= double.MaxValue;
    }

    internal static bool IsFinite(ref double value)
    {
        return Math.Abs(value) <= double.MaxValue;
    }

    /// <summary>
    /// True when value, taken at 15 significant digits, is a whole number.
    /// </summary>
    internal static bool IsWholeNumber(double value)
    {
        value = RoundSignificant(value);
        return value == Math.Floor(value);
    }

    /// <summary>
    /// True when adding change to value still alters it at 15 significant digits.
    /// </summary>
    internal static bool IsSignificantChange(double value, double change)
    {
        return Math.Abs(change) > Math.Abs(value) * 1E-15;
    }

    internal static int Compare(ref double first, ref double second)
    {
        if (first < second)
        {
            return -1;
        }
        return first > second ? 1 : 0;
    }

    /// <summary>
    /// Compares two numbers after rounding both to 15 significant digits, so values that differ
    /// only by binary noise compare equal.
    /// </summary>
    internal static int CompareRounded(ref double first, ref double second)
    {
        if (first == second)
        {
            return 0;
        }
        double a = RoundSignificant(first);
        double b = RoundSignificant(second);
        if (a < b)
        {
            return -1;
        }
        return a > b ? 1 : 0;
    }

    internal static void Swap(ref double first, ref double second)
    {
        double value = first;
        first = second;
        second = value;
    }

    /// <summary>
    /// Rounds to 15 significant digits.
    /// </summary>
    internal static double RoundSignificant(double value)
    {
        RoundSignificant(ref value, 15);
        return value;
    }

    internal static void RoundSignificant(ref double value, int digits)
    {
        if (value == 0.0 || !IsFinite(value))
        {
            return;
        }
        digits = Math.Max(1, Math.Min(digits, 17));
        value = double.Parse(value.ToString("E" + (digits - 1).ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Rounds to the given number of decimal places, halves away from zero; negative places
    /// round to tens, hundreds and so on.
    /// </summary>
    internal static void RoundToDecimals(ref double value, int digits)
    {
        Round(ref value, digits, RoundMode.Nearest);
    }

    /// <summary>
    /// Rounds to the given number of decimal places in the given direction. Except for
    /// NearestHalfUp, the scaled value is first taken at 15 significant digits, so a decimal
    /// such as 2.675 rounds as written.
    /// </summary>
    internal static void Round(ref double value, int digits, RoundMode mode)
    {
        if (value == 0.0 || !IsFinite(value))
        {
            return;
        }
        double scaled = value;
        ScaleByPowerOfTen(ref scaled, digits);
        if (!IsFinite(scaled))
        {
            return;
        }
        if (mode != RoundMode.NearestHalfUp)
        {
            scaled = RoundSignificant(scaled);
        }
        switch (mode)
        {
            case RoundMode.Down:
                scaled = Math.Truncate(scaled);
                break;
            case RoundMode.Up:
                scaled = scaled < 0.0 ? Math.Floor(scaled) : Math.Ceiling(scaled);
                break;
            default:
                scaled = Math.Round(scaled, MidpointRounding.AwayFromZero);
                break;
        }
        ScaleByPowerOfTen(ref scaled, -digits);
        value = scaled;
    }

    internal static double Truncate(double value)
    {
        return Math.Truncate(value);
    }

    internal static double Power(double value, double exponent)
    {
        return Math.Pow(value, exponent);
    }

    internal static double Log(double value)
    {
        return Math.Log(value);
    }

    internal static double Log(double value, double newBase)
    {
        return Math.Log(value) / Math.Log(newBase);
    }

    /// <summary>
    /// ln(1 + x), accurate also for x near 0.
    /// </summary>
    internal static double Log1p(double x)
    {
        double y = 1.0 + x;
        if (y == 1.0)
        {
            return x;
        }
        return Math.Log(y) * (x / (y - 1.0));
    }

    /// <summary>
    /// The whole part of the base-2 logarithm of a positive count.
    /// </summary>
    internal static int Log2Floor(int value)
    {
        int result = 0;
        while ((value >>= 1) != 0)
        {
            result++;
        }
        return result;
    }

    /// <summary>
    /// The number of decimal digits of value.
    /// </summary>
    internal static int DigitCount(uint value)
    {
        int count = 1;
        while ((value /= 10u) != 0u)
        {
            count++;
        }
        return count;
    }

    /// <summary>
    /// n! as a double; exact up to 22!, and finite up to 170!.
    /// </summary>
    internal static double Factorial(int n)
    {
        double result = 1.0;
        for (int i = 2; i <= n; i++)
        {
            result *= i;
        }
        return result;
    }

    /// <summary>
    /// The smallest prime that is at least value, used for hash table sizes.
    /// </summary>
    internal static int NextPrime(int value)
    {
        if (value <= 2)
        {
            return 2;
        }
        for (int candidate = value | 1; ; candidate += 2)
        {
            bool prime = true;
            for (int divisor = 3; (long)divisor * divisor <= candidate; divisor += 2)
            {
                if (candidate % divisor == 0)
                {
                    prime = false;
                    break;
                }
            }
            if (prime)
            {
                return candidate;
            }
        }
    }

    /// <summary>
    /// Finds the fraction closest to value (from 0 to 1) whose denominator is at most
    /// maxDenominator, by walking the continued fraction of value.
    /// </summary>
    internal static void ApproximateFraction(double value, out double numerator, out double denominator, double maxDenominator)
    {
        double lowerNumerator = 0.0;
        double lowerDenominator = 1.0;
        double upperNumerator = 1.0;
        double upperDenominator = 0.0;
        double rest = value;
        numerator = Math.Round(value);
        denominator = 1.0;
        for (int i = 0; i < 64; i++)
        {
            double whole = Math.Floor(rest);
            double nextNumerator = whole * upperNumerator + lowerNumerator;
            double nextDenominator = whole * upperDenominator + lowerDenominator;
            if (nextDenominator > maxDenominator)
            {
                // The best semiconvergent within the limit may still beat the last convergent.
                double steps = Math.Floor((maxDenominator - lowerDenominator) / upperDenominator);
                double semiNumerator = steps * upperNumerator + lowerNumerator;
                double semiDenominator = steps * upperDenominator + lowerDenominator;
                if (upperDenominator != 0.0 && semiDenominator > 0.0 && Math.Abs(value - semiNumerator / semiDenominator) < Math.Abs(value - upperNumerator / upperDenominator))
                {
                    numerator = semiNumerator;
                    denominator = semiDenominator;
                }
                else if (upperDenominator != 0.0)
                {
                    numerator = upperNumerator;
                    denominator = upperDenominator;
                }
                return;
            }
            lowerNumerator = upperNumerator;
            lowerDenominator = upperDenominator;
            upperNumerator = nextNumerator;
            upperDenominator = nextDenominator;
            numerator = upperNumerator;
            denominator = upperDenominator;
            double fraction = rest - whole;
            if (fraction < 1E-12 || numerator / denominator == value)
            {
                return;
            }
            rest = 1.0 / fraction;
        }
    }

    /// <summary>
    /// The input at which the straight line through (input1, result1) and (input2, result2)
    /// reaches goal.
    /// </summary>
    internal static double Interpolate(double input1, double result1, double input2, double result2, double goal)
    {
        return input1 + (goal - result1) * (input2 - input1) / (result2 - result1);
    }

    /// <summary>
    /// Least-squares line through the points (x[i], y[i]).
    /// </summary>
    internal static void LinearFit(List<int> x, List<double> y, out double slope, out double intercept)
    {
        int count = Math.Min(x.Count, y.Count);
        double meanX = 0.0;
        double meanY = 0.0;
        for (int i = 0; i < count; i++)
        {
            meanX += x[i];
            meanY += y[i];
        }
        meanX /= count;
        meanY /= count;
        double sxy = 0.0;
        double sxx = 0.0;
        for (int i = 0; i < count; i++)
        {
            double dx = x[i] - meanX;
            sxy += dx * (y[i] - meanY);
            sxx += dx * dx;
        }
        slope = sxx != 0.0 ? sxy / sxx : 0.0;
        intercept = meanY - slope * meanX;
    }

    /// <summary>
    /// Golden-section search for the minimum of function on [low, high], to within tolerance.
    /// </summary>
    internal static void Minimize(double low, double high, double tolerance, out double minimum, ScalarFunction function)
    {
        const double Ratio = 0.6180339887498949;
        double x1 = high - Ratio * (high - low);
        double x2 = low + Ratio * (high - low);
        double f1 = function(x1);
        double f2 = function(x2);
        while (Math.Abs(high - low) > tolerance)
        {
            if (f1 <= f2)
            {
                high = x2;
                x2 = x1;
                f2 = f1;
                x1 = high - Ratio * (high - low);
                f1 = function(x1);
            }
            else
            {
                low = x1;
                x1 = x2;
                f1 = f2;
                x2 = low + Ratio * (high - low);
                f2 = function(x2);
            }
        }
        minimum = f1 <= f2 ? x1 : x2;
    }

    /// <summary>
    /// Continues the checksum seed over count bytes of data: the 32-bit CRC with polynomial
    /// 0xAF, most significant bit first, that BIFF8 keeps over the XF records.
    /// </summary>
    internal static uint UpdateChecksum(uint seed, byte[] data, int offset, int count)
    {
        uint[] table = checksumTable;
        if (table == null)
        {
            table = new uint[256];
            for (uint i = 0u; i < 256u; i++)
            {
                uint value = i << 24;
                for (int bit = 0; bit < 8; bit++)
                {
                    value = (value & 0x80000000u) != 0u ? (value << 1) ^ 0xAFu : value << 1;
                }
                table[i] = value;
            }
            checksumTable = table;
        }
        uint crc = seed;
        for (int i = 0; i < count; i++)
        {
            crc = (crc << 8) ^ table[(crc >> 24) ^ data[offset + i]];
        }
        return crc;
    }

    internal enum RoundMode
    {
        /// <summary>Halves away from zero, at 15 significant digits.</summary>
        Nearest = 0,
        /// <summary>Toward zero.</summary>
        Down = 2,
        /// <summary>Halves away from zero, on the exact binary value.</summary>
        NearestHalfUp = 4,
        /// <summary>Away from zero.</summary>
        Up = 5
    }

    internal delegate double ScalarFunction(double x);

    /// <summary>
    /// Rounding of quotients to whole numbers at 15 significant digits, so that a quotient such
    /// as 0.3 / 0.1 counts as 3.
    /// </summary>
    internal static class RoundingHelper
    {
        internal static double Floor(double value)
        {
            return Math.Floor(RoundSignificant(value));
        }

        internal static double Ceiling(double value)
        {
            return Math.Ceiling(RoundSignificant(value));
        }
    }

    /// <summary>
    /// A double to be scaled by powers of ten with one rounding, as number parsing and
    /// formatting need.
    /// </summary>
    internal struct DoubleBits
    {
        private double value;

        internal static DoubleBits FromDouble(double value)
        {
            DoubleBits bits = default(DoubleBits);
            bits.value = value;
            return bits;
        }

        internal void SetBits(ulong bits)
        {
            value = BitsToDouble((long)bits);
        }

        /// <summary>
        /// Multiplies by 10 to the exponent with a single, correct rounding.
        /// </summary>
        internal void ScaleByPowerOfTen(int exponent)
        {
            if (value == 0.0 || exponent == 0)
            {
                return;
            }
            if (exponent > 0 && exponent <= 22 && Math.Abs(value) <= 9007199254740992.0 && value == Math.Floor(value))
            {
                value *= PowersOfTen[exponent];
                return;
            }
            if (exponent < 0 && exponent >= -22 && Math.Abs(value) <= 9007199254740992.0 && value == Math.Floor(value))
            {
                value /= PowersOfTen[-exponent];
                return;
            }
            value = double.Parse(value.ToString("R", CultureInfo.InvariantCulture) + "E" + exponent.ToString(CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Rounds to the given number of binary fraction digits, halves away from zero; 0 rounds
        /// to a whole number.
        /// </summary>
        internal void Round(int fractionBits)
        {
            double scale = Math.Pow(2.0, fractionBits);
            value = Math.Round(value * scale, MidpointRounding.AwayFromZero) / scale;
        }

        internal double ToDouble()
        {
            return value;
        }

        internal long ToInt64()
        {
            return (long)value;
        }
    }

    /// <summary>
    /// The random number source of one calculation.
    /// </summary>
    internal sealed class RandomGenerator
    {
        private Random random = new Random();

        internal void Seed(int seed)
        {
            random = new Random(seed);
        }

        /// <summary>
        /// The next number from 0 up to but not including 1.
        /// </summary>
        internal double NextDouble()
        {
            return random.NextDouble();
        }
    }
}
