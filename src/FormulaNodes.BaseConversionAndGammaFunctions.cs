/*
 * Converts numbers between binary, octal, decimal and hexadecimal text for spreadsheet formulas,
 * and evaluates two functions of a value and an order. Every conversion ends in
 * BaseConverter.WriteBaseDigits, which writes digits right to left into a CharBuffer and shows
 * negative values as ten-digit radix complements. The converters that take text first read it
 * through BaseConverter.ParseBinaryValue with a source radix and a signed range.
 * BaseConversionFunction accepts one or two arguments through four evaluator entry points and
 * passes the value and digit count to each subclass's ComputeValue, which checks the range for ten
 * digits of its radix. GammaFunction builds its result from Kummer's confluent hypergeometric
 * function, choosing between a power series and a large-argument expansion by their error
 * estimates. Errors are recorded in EvalState through set_Error rather than thrown.
 */
using System;

internal partial class FormulaNodes
{
    internal partial class BaseConverter : BaseFunction
    {
        /// <summary>
        /// Writes value in the given radix as upper-case digits, filling from the right. With
        /// places &gt; 0 the text is exactly places wide and zero-padded; with places 0 up to ten
        /// digits are written and the unused left part is cut off afterwards. Example: 5 in radix 2
        /// with places 0 writes 1, 0, 1 at positions 9, 8, 7, stops, and KeepRight(3) leaves "101".
        /// With places 4 it gives "0101". With places 2 it leaves "01" plus a Num error, because 1
        /// is still left over.
        /// </summary>
        internal static void WriteBaseDigits(ref CalcEngine.EvalState state, double value, int radix, int places, ref CharBuffer output)
        {
            state.ValidateNumber(value);
            // The cast truncates toward zero, so 7.9 becomes 7, and -0.5 becomes 0 and is written
            // as a plain zero.
            long remaining = (long)value;
            bool negative = false;
            if (remaining < 0L)
            {
                negative = true;
                // Negative numbers always fill all ten places, whatever places was passed, so the
                // leading complement digits carry the sign.
                places = 10;
                // Stores |value| - 1; complementing each digit of that below (radix - 1 - digit)
                // gives the ten-digit radix complement. Example: -1 in radix 2 gives remaining 0,
                // every digit becomes 1, and the text is "1111111111". -3 in radix 16 gives
                // remaining 2 and the text "FFFFFFFFFD".
                remaining = -(remaining + 1L);
            }
            // Without places the buffer is sized for the ten-digit maximum and trimmed after the
            // loop.
            int position = places > 0 ? places : 10;
            output.SetLength(position);
            output.EnsureCapacity(position);
            while (position > 0)
            {
                // Writing stops early once the value is used up, but only in the unpadded case.
                // The position != 10 test makes sure at least one digit is written, so zero gives
                // "0".
                if (places <= 0 && remaining <= 0L && position != 10)
                {
                    break;
                }
                position--;
                int digit = (int)(remaining % radix);
                if (negative)
                {
                    digit = (radix - 1) - digit;
                }
                // digit lies in 0..radix-1, at most 15, so it always indexes inside the
                // sixteen-character table.
                output.SetCharAt(position, UpperHexDigits.CharAt(digit));
                remaining = remaining / radix;
            }
            // Digits left over mean the value needs more digits than places (or ten) allows.
            // output is not cleared here; the Num error marks the result instead.
            if (remaining > 0L)
            {
                state.set_Error(SpreadsheetGear.ValueError.Num);
            }
            // position is the index of the leftmost written digit, so 10 - position is the number
            // of digits written; keeping that many from the right drops the unused padding.
            if (places == 0 && position > 0)
            {
                output.KeepRight(10 - position);
            }
        }

        /// <summary>
        /// Digit characters indexed by digit value; WriteBaseDigits draws from this upper-case set.
        /// </summary>
        private static CharBuffer UpperHexDigits = new CharBuffer("0123456789ABCDEF");
        private static CharBuffer LowerHexDigits = new CharBuffer("0123456789abcdef");
    }

    /// <summary>
    /// Reads its text input in base 2 and writes it in base 8. The bounds -512..511 passed to
    /// ParseBinaryValue are the range of ten binary digits in complement form.
    /// </summary>
    internal class UnboundedOctalFunction : BaseFunction
    {
        internal UnboundedOctalFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner) : base(engine, kind, args, owner)
        {

        }
        /// <summary>
        /// places must be from 1 to 10 when a second argument is given; with one argument it is not
        /// checked. A two-argument call with places 0 or 11 is a Num error before any parsing.
        /// </summary>
        internal override void ComputeInto(ref CalcEngine.EvalState state, ResultWriter input, int places, ref CharBuffer output)
        {
            if (places > 0 && places <= 10 ||
                    this.ArgumentCount() == 1)
            {
                double value = BaseConverter.ParseBinaryValue(ref state, input, 2, -512L, 511L);
                BaseConverter.WriteBaseDigits(ref state, value, 8, places, ref output);
                return;
            }
            state.set_Error(SpreadsheetGear.ValueError.Num);
        }
    }

    /// <summary>
    /// Base for converters whose input is a number. The four overrides are separate evaluator entry
    /// points that follow one sequence: check for 1 or 2 arguments, read the value and optional
    /// places, then call ComputeValue to fill a CharBuffer.
    /// </summary>
    internal abstract class BaseConversionFunction : ArgumentCheckedFunctionBase
    {
        /// <summary>
        /// Subclasses check places and the value range, then either write digits into output or set
        /// a Num error.
        /// </summary>
        internal abstract void ComputeValue(ref CalcEngine.EvalState state, double value, int places, ref CharBuffer output);
        internal BaseConversionFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner) : base(engine, kind, FunctionFlags.Text | FunctionFlags.flag_15, args, owner)
        {

        }
        /// <summary>
        /// Proceeds only when ReturnsNumber() is false for the first argument and, if present, for
        /// the second; otherwise it sets a Value error. Without a second argument places stays 0,
        /// which WriteBaseDigits treats as using as few digits as the value needs.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            if (this.CheckCountRange(ref state, 1, 2))
            {
                if (!this.arguments[0].ReturnsNumber())
                {
                    if (ArgumentCount() != 2 || !arguments[1].ReturnsNumber())
                    {
                        double value = EvaluateValue(ref state, this.arguments[0]);
                        int places = 0;
                        if (ArgumentCount() == 2)
                        {
                            places = this.CountValues(ref state, this.arguments[1]);
                        }
                        writer.method_40();
                        this.ComputeValue(ref state, value, places, ref writer.struct98_0);
                        return;
                    }
                }
                state.set_Error(SpreadsheetGear.ValueError.Value);
            }
        }
        /// <summary>
        /// Slot-based entry: the value and places are read from state.get_Slots() at index and
        /// index + 1 rather than from arguments. Unlike the other three entries, it makes no
        /// ReturnsNumber check.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
        {
            if (this.CheckCountRange(ref state, 1, 2))
            {
                double value = this.EvaluateNumber(ref state, state.get_Slots()[index]);
                int places = 0;
                if (ArgumentCount() == 2)
                {
                    places = this.CountCellsValue(ref state, state.get_Slots()[index + 1]);
                }
                sink.method_40();
                this.ComputeValue(ref state, value, places, ref sink.struct98_0);
            }
        }
        /// <summary>
        /// Writes the text into a cell result slot. The slot is written on every path: with the
        /// text on success, and through WriteResult after any error, including a wrong argument
        /// count.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            if (this.CheckCountRange(ref state, 1, 2))
            {
                if (!this.arguments[0].ReturnsNumber())
                {
                    if (ArgumentCount() != 2 || !arguments[1].ReturnsNumber())
                    {
                        double value = EvaluateValue(ref state, this.arguments[0]);
                        // PushLevel comes before CurrentNode2, so the scratch buffer belongs to
                        // the new level. PopLevel is called only after WriteCellResult or
                        // WriteResult has used that buffer.
                        state.PushLevel();
                        ResultWriter buffer = state.CurrentNode2();
                        int places = 0;
                        if (ArgumentCount() == 2)
                        {
                            places = this.CountValues(ref state, this.arguments[1]);
                        }
                        this.ComputeValue(ref state, value, places, ref buffer.struct98_0);
                        // ComputeValue can leave partial digits in the buffer together with a Num
                        // error, so on error the error is written instead of the buffer.
                        if (!state.HasError())
                        {
                            state.WriteCellResult(ref slot, ref buffer.struct98_0);
                        }
                        else
                        {
                            state.WriteResult(ref slot);
                        }
                        state.PopLevel();
                        return;
                    }
                }
                state.set_Error(SpreadsheetGear.ValueError.Value);
            }
            state.WriteResult(ref slot);
        }
        /// <summary>
        /// Writes straight into the caller's output buffer, with the same checks as BindTo.
        /// </summary>
        internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer output)
        {
            if (this.CheckCountRange(ref state, 1, 2))
            {
                if (!this.arguments[0].ReturnsNumber())
                {
                    if (ArgumentCount() != 2 || !arguments[1].ReturnsNumber())
                    {
                        double value = EvaluateValue(ref state, this.arguments[0]);
                        int places = 0;
                        if (ArgumentCount() == 2)
                        {
                            places = this.CountValues(ref state, this.arguments[1]);
                        }
                        this.ComputeValue(ref state, value, places, ref output);
                        return;
                    }
                }
                state.set_Error(SpreadsheetGear.ValueError.Value);
            }
        }
    }

    /// <summary>
    /// Writes a number as binary. The range -512 up to but not including 512 is what ten binary
    /// digits hold in complement form, since 2^9 = 512.
    /// </summary>
    internal class BinaryFunction2 : BaseConversionFunction
    {
        internal BinaryFunction2(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner) : base(engine, kind, args, owner)
        {

        }
        /// <summary>
        /// places is checked before the value range. Example with one argument: 10 gives "1010",
        /// 600 fails the range and gives Num, and -1 gives "1111111111".
        /// </summary>
        internal override void ComputeValue(ref CalcEngine.EvalState state, double value, int places, ref CharBuffer output)
        {
            if (places > 0 && places <= 10 ||
                    this.ArgumentCount() == 1)
            {
                if (value >= -512d && value < 512d)
                {
                    BaseConverter.WriteBaseDigits(ref state, value, 2, places, ref output);
                    return;
                }
            }
            state.set_Error(SpreadsheetGear.ValueError.Num);
        }
    }

    /// <summary>
    /// Writes a number as hexadecimal. The bound 5.49755813888E+11 is 2^39, the range of ten
    /// hexadecimal digits (40 bits) in complement form.
    /// </summary>
    internal class HexFunction : BaseConversionFunction
    {
        internal HexFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner) : base(engine, kind, args, owner)
        {

        }
        internal override void ComputeValue(ref CalcEngine.EvalState state, double value, int places, ref CharBuffer output)
        {
            if (places > 0 && places <= 10 ||
                    this.ArgumentCount() == 1)
            {
                if (value >= -5.49755813888E+11 && value < 5.49755813888E+11)
                {
                    BaseConverter.WriteBaseDigits(ref state, value, 16, places, ref output);
                    return;
                }
            }
            state.set_Error(SpreadsheetGear.ValueError.Num);
        }
    }

    /// <summary>
    /// Writes a number as octal. The bound 536870912 is 2^29, the range of ten octal digits (30
    /// bits) in complement form.
    /// </summary>
    internal class OctalFunction : BaseConversionFunction
    {
        internal OctalFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner) : base(engine, kind, args, owner)
        {

        }
        internal override void ComputeValue(ref CalcEngine.EvalState state, double value, int places, ref CharBuffer output)
        {
            if (places > 0 && places <= 10 ||
                    this.ArgumentCount() == 1)
            {
                if (value >= -536870912d && value < 536870912d)
                {
                    BaseConverter.WriteBaseDigits(ref state, value, 8, places, ref output);
                    return;
                }
            }
            state.set_Error(SpreadsheetGear.ValueError.Num);
        }
    }

    /// <summary>
    /// Reads base-16 text and writes binary, passing -512..511 so that the value fits ten binary
    /// digits.
    /// </summary>
    internal class BinaryFromHexFunction : BaseFunction
    {
        internal BinaryFromHexFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner) : base(engine, kind, args, owner)
        {

        }
        internal override void ComputeInto(ref CalcEngine.EvalState state, ResultWriter input, int places, ref CharBuffer output)
        {
            if (places > 0 && places <= 10 ||
                    this.ArgumentCount() == 1)
            {
                double value = BaseConverter.ParseBinaryValue(ref state, input, 16, -512L, 511L);
                BaseConverter.WriteBaseDigits(ref state, value, 2, places, ref output);
                return;
            }
            state.set_Error(SpreadsheetGear.ValueError.Num);
        }
    }

    /// <summary>
    /// Reads base-16 text and returns its value as a number. It is bounded by -2^39..2^39-1, the
    /// ten-hex-digit range, and then passed through ValidateNumber.
    /// </summary>
    internal class DecimalFromHexFunction : BinaryToDecimalBase
    {
        internal DecimalFromHexFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner) : base(engine, kind, args, owner)
        {

        }
        internal override double ComputeValue(ref CalcEngine.EvalState state, ResultWriter input)
        {
            return state.ValidateNumber(BaseConverter.ParseBinaryValue(ref state, input, 16, -549755813888L, 549755813887L));
        }
    }

    /// <summary>
    /// Reads base-16 text and writes octal. The bounds are the ten-octal-digit range, not the wider
    /// ten-hex-digit one, so the output always fits in ten octal places.
    /// </summary>
    internal class OctalFromHexFunction : BaseFunction
    {
        internal OctalFromHexFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner) : base(engine, kind, args, owner)
        {

        }
        internal override void ComputeInto(ref CalcEngine.EvalState state, ResultWriter input, int places, ref CharBuffer output)
        {
            if (places > 0 && places <= 10 ||
                    this.ArgumentCount() == 1)
            {
                double value = BaseConverter.ParseBinaryValue(ref state, input, 16, -536870912L, 536870911L);
                BaseConverter.WriteBaseDigits(ref state, value, 8, places, ref output);
                return;
            }
            state.set_Error(SpreadsheetGear.ValueError.Num);
        }
    }

    /// <summary>
    /// Reads base-8 text and writes binary, bounded to the ten-binary-digit range.
    /// </summary>
    internal class BinaryFromOctalFunction : BaseFunction
    {
        internal BinaryFromOctalFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner) : base(engine, kind, args, owner)
        {

        }
        internal override void ComputeInto(ref CalcEngine.EvalState state, ResultWriter input, int places, ref CharBuffer output)
        {
            if (places > 0 && places <= 10 ||
                    this.ArgumentCount() == 1)
            {
                double value = BaseConverter.ParseBinaryValue(ref state, input, 8, -512L, 511L);
                BaseConverter.WriteBaseDigits(ref state, value, 2, places, ref output);
                return;
            }
            state.set_Error(SpreadsheetGear.ValueError.Num);
        }
    }

    /// <summary>
    /// Reads base-8 text and returns its numeric value within the ten-octal-digit range
    /// -2^29..2^29-1.
    /// </summary>
    internal class DecimalFromOctalFunction : BinaryToDecimalBase
    {
        internal DecimalFromOctalFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner) : base(engine, kind, args, owner)
        {

        }
        internal override double ComputeValue(ref CalcEngine.EvalState state, ResultWriter input)
        {
            return state.ValidateNumber(BaseConverter.ParseBinaryValue(ref state, input, 8, -536870912L, 536870911L));
        }
    }

    /// <summary>
    /// Reads base-8 text and writes hexadecimal. The octal bounds are kept, so every accepted value
    /// fits in ten hex digits.
    /// </summary>
    internal class HexFromOctalFunction : BaseFunction
    {
        internal HexFromOctalFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner) : base(engine, kind, args, owner)
        {

        }
        internal override void ComputeInto(ref CalcEngine.EvalState state, ResultWriter input, int places, ref CharBuffer output)
        {
            if (places > 0 && places <= 10 ||
                    this.ArgumentCount() == 1)
            {
                double value = BaseConverter.ParseBinaryValue(ref state, input, 8, -536870912L, 536870911L);
                BaseConverter.WriteBaseDigits(ref state, value, 16, places, ref output);
                return;
            }
            state.set_Error(SpreadsheetGear.ValueError.Num);
        }
    }

    /// <summary>
    /// Evaluates the modified Bessel function of the first kind, I_n(x), through the identity
    /// I_n(x) = (x/2)^n e^(-x) / Gamma(n+1) * M(n+1/2, 2n+1, 2x), where M is Kummer's confluent
    /// hypergeometric function. The arguments are x then the order. Check: x = 1 and order 0 give
    /// e^(-1) * M(0.5, 1, 2) ≈ 0.3679 * 3.4413 ≈ 1.2661.
    /// </summary>
    internal class GammaFunction : ArgumentCheckedFunctionBase
    {
        #region Member Variables
        /// <summary>
        /// 2^-53, the unit roundoff of a double. It is the convergence threshold of the series and
        /// the scale of their error estimates.
        /// </summary>
        private static double Epsilon = 1.1102230246251565E-16;
        /// <summary>
        /// sqrt(2 pi), the leading factor of Stirling's formula in GammaLarge.
        /// </summary>
        private static double SqrtTwoPi = 2.5066282746310007;
        #endregion

        #region Constructors

        internal GammaFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner) : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, owner)
        {

        }

        #endregion

        #region Base Class Overrides
        /// <summary>
        /// The result goes through ReadDouble, so the argument-count check and the computation live
        /// in one place.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            writer.SetNumber(ReadDouble(ref state));
        }
        /// <summary>
        /// Slot-based entry: x and order are read from state.get_Slots() at index and index + 1.
        /// Nothing is stored in sink once an error has been raised.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
        {
            if (this.CheckExactCount(ref state, 2))
            {
                double x = this.EvaluateNumber(ref state, state.get_Slots()[index]);
                double order = this.EvaluateNumber(ref state, state.get_Slots()[index + 1]);
                if (!state.HasError())
                {
                    sink.SetNumber(ComputeDistribution(ref state, x, order));
                }
            }
        }
        /// <summary>
        /// Stores the number on success. Otherwise WriteResult records the pending error, including
        /// when the argument count is wrong.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            if (this.CheckExactCount(ref state, 2))
            {
                double x = this.EvaluateValue(ref state, this.arguments[0]);
                double order = this.EvaluateValue(ref state, this.arguments[1]);
                if (!state.HasError())
                {
                    slot.StoreNumberValue(ref state, ComputeDistribution(ref state, x, order));
                }
                else
                {
                    state.WriteResult(ref slot);
                }
                return;
            }
            state.WriteResult(ref slot);
        }
        /// <summary>
        /// Returns 0.0 when CheckExactCount fails.
        /// </summary>
        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            if (this.CheckExactCount(ref state, 2))
            {
                return ComputeDistribution(ref state, this.EvaluateValue(ref state, this.arguments[0]), this.EvaluateValue(ref state, this.arguments[1]));
            }
            return 0.0;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// An error left by argument evaluation is kept as it is, and 0.0 is returned. A negative
        /// order is a Num error, and a fractional order is floored, so 1.9 acts as 1.
        /// ComputeDensity takes the order first and x second, the reverse of this method.
        /// </summary>
        private double ComputeDistribution(ref CalcEngine.EvalState state, double x, double order)
        {
            if (!state.HasError())
            {
                if (order < 0.0)
                {
                    state.set_Error(SpreadsheetGear.ValueError.Num);
                }
                else
                {
                    order = System.Math.Floor(order);
                    return state.ValidateNumber(ComputeDensity(ref state, order, x));
                }
            }
            return 0.0;
        }

        /// <summary>
        /// Builds (|x|/2)^n e^(-x) / Gamma(n+1) in log form, then multiplies it by M(n+1/2, 2n+1,
        /// 2x). The caller always passes a non-negative integer order, but the method also handles
        /// negative integer and fractional orders.
        /// </summary>
        private double ComputeDensity(ref CalcEngine.EvalState state, double order, double x)
        {
            double floorOrder = System.Math.Floor(order);
            // A negative integer order is replaced by its absolute value, which holds because I_-n
            // = I_n for integer n.
            if (order < 0.0 && floorOrder == order)
            {
                order = -order;
                floorOrder = -floorOrder;
            }
            int sign = 1;
            // The power (x/2)^n is taken from |x|, so for negative x the sign is restored here: it
            // is -1 for odd n, since I_n(-x) = (-1)^n I_n(x). A fractional order with negative x
            // has no real value and gives Num.
            if (x < 0.0)
            {
                if (floorOrder != order)
                {
                    state.set_Error(SpreadsheetGear.ValueError.Num);
                    return 0.0;
                }
                // Odd test: for order 3, floor(1.5) = 1 and 2 * 1 = 2 differs from 3, so the sign
                // becomes -1.
                if (order != 2.0 * System.Math.Floor(order / 2.0))
                {
                    sign = -1;
                }
            }
            // The log form below cannot take x = 0. I_0(0) = 1, any other non-negative order gives
            // 0, and a negative order is a Num error returning double.MaxValue.
            if (x == 0.0)
            {
                if (order == 0.0)
                {
                    return 1.0;
                }
                if (order < 0.0)
                {
                    state.set_Error(SpreadsheetGear.ValueError.Num);
                    return double.MaxValue;
                }
                return 0.0;
            }
            double magnitude = System.Math.Abs(x);
            // This is the log of (|x|/2)^n e^(-x). Large power and exponential factors can partly
            // cancel before a single Exp is taken.
            double scale = order * System.Math.Log(0.5 * magnitude) - x;
            scale = sign * System.Math.Exp(scale) / Gamma(order + 1.0);
            // For M(a, b, z) this sets a = n + 1/2, b = 2a = 2n + 1 and z = 2x.
            double parameter = order + 0.5;
            return state.ValidateNumber(scale * EvaluateIntegral(ref state, parameter, 2.0 * parameter, 2.0 * x));
        }
        /// <summary>
        /// Evaluates Kummer's M(a, b, x) by the power series first. Only if the series' error
        /// estimate is at least 1e-15 does it also try the large-argument expansion, keeping
        /// whichever estimate is smaller. A final estimate above 1e-12 sets Num, but the value is
        /// still returned.
        /// </summary>
        private static double EvaluateIntegral(ref CalcEngine.EvalState state, double a, double b, double x)
        {
            // Starts at 0 because SumSeries leaves error untouched when the series ends exactly,
            // which then counts as an exact result.
            double error = 0.0;
            double result = SumSeries(ref state, a, b, x, ref error);
            double bestError = error;
            if (bestError >= 1E-15)
            {
                double tailResult = ComputeTail(ref state, a, b, x, ref error);
                double tailError = error;
                if (tailError < bestError)
                {
                    bestError = tailError;
                    result = tailResult;
                }
            }
            if (bestError > 1E-12)
            {
                state.set_Error(SpreadsheetGear.ValueError.Num);
            }
            return result;
        }
        /// <summary>
        /// Sums M(a, b, x) = sum of (a)_k / (b)_k * x^k / k!, building each term from the last by
        /// x(a+k-1) / ((b+k-1)k). It stops when a term falls to Epsilon, after 200 terms, or when
        /// numerator reaches 0, where the sum is exact. Example: a = 0.5, b = 1, x = 2 gives terms
        /// 1, 1, 0.75, 0.4167, 0.1823, ..., summing to about 3.4413.
        /// </summary>
        private static double SumSeries(ref CalcEngine.EvalState state, double a, double b, double x, ref double error)
        {
            double numerator = a;
            double denominator = b;
            double term = 1.0;
            double sum = 1.0;
            double index = 1.0;
            double lastTerm = 1.0;
            double maxTerm = 0.0;
            while (lastTerm > Epsilon)
            {
                // A zero denominator, reached when b is a non-positive integer, makes the series
                // undefined.
                if (denominator == 0.0)
                {
                    state.set_Error(SpreadsheetGear.ValueError.Num);
                    return double.MaxValue;
                }
                if (numerator == 0.0)
                {
                    return sum;
                }
                if (index > 200.0)
                {
                    break;
                }
                double ratio = x * (numerator / (denominator * index));
                double ratioMagnitude = System.Math.Abs(ratio);
                // Overflow guard: if the largest term so far times |ratio| could pass
                // double.MaxValue, the partial sum is returned with error 1. That large estimate
                // makes EvaluateIntegral try the expansion instead.
                if (ratioMagnitude > 1.0 && !(maxTerm <= double.MaxValue / ratioMagnitude))
                {
                    error = 1.0;
                    return sum;
                }
                term *= ratio;
                sum += term;
                lastTerm = System.Math.Abs(term);
                if (lastTerm > maxTerm)
                {
                    maxTerm = lastTerm;
                }
                numerator += 1.0;
                denominator += 1.0;
                index += 1.0;
            }
            // The relative error is the largest term over |sum|, times Epsilon, plus Epsilon for
            // each term. When sum is 0 the division is skipped and the absolute size is used.
            if (sum != 0.0)
            {
                maxTerm /= System.Math.Abs(sum);
            }
            maxTerm *= Epsilon;
            error = System.Math.Abs(Epsilon * index + maxTerm);
            return sum;
        }
        /// <summary>
        /// Large-|x| expansion: M(a,b,x) ≈ Gamma(b)/Gamma(b-a) |x|^(-a) 2F0(a, a-b+1; -1/x) +
        /// Gamma(b)/Gamma(a) e^x |x|^(a-b) 2F0(b-a, 1-a; 1/x), with the power and exponential
        /// factors kept as logs. Only one part is returned: the first for negative x, the second
        /// otherwise. error is the combined absolute error of both parts, made relative to the
        /// result and multiplied by 30.
        /// </summary>
        private static double ComputeTail(ref CalcEngine.EvalState state, double a, double b, double x, ref double error)
        {
            // ln|x| is needed below, so x = 0 reports error 1 and double.MaxValue.
            // EvaluateIntegral then keeps the series result unless the series estimate was above
            // 1.
            if (x == 0.0)
            {
                error = 1.0;
                return double.MaxValue;
            }
            double temp = System.Math.Log(System.Math.Abs(x));
            double upperExponent = x + temp * (a - b);
            double lowerExponent = -temp * a;
            // For positive b, ln Gamma(b) is added to both exponents. For negative b, where
            // LogGamma would lose the sign, Gamma(b) is multiplied in at the end instead.
            if (b > 0.0)
            {
                temp = LogGamma(b);
                upperExponent += temp;
                lowerExponent += temp;
            }
            double first = ComputeSeries(ref state, a, a - b + 1.0, -1.0 / x, 1, ref error);
            double firstError = error;
            temp = System.Math.Exp(lowerExponent) / Gamma(b - a);
            first *= temp;
            double scaledFirstError = firstError * temp;
            double second = ComputeSeries(ref state, b - a, 1.0 - a, 1.0 / x, 2, ref error);
            double secondError = error;
            // For the same reason, a negative a needs the signed Gamma(a), while a non-negative a
            // keeps the factor in log form.
            if (a < 0.0)
            {
                temp = System.Math.Exp(upperExponent) / Gamma(a);
            }
            else
            {
                temp = System.Math.Exp(upperExponent - LogGamma(a));
            }
            second *= temp;
            secondError *= temp;
            double result = x < 0.0 ? first : second;
            double totalError = System.Math.Abs(scaledFirstError) + System.Math.Abs(secondError);
            if (b < 0.0)
            {
                temp = Gamma(b);
                result *= temp;
                totalError *= System.Math.Abs(temp);
            }
            if (result != 0.0)
            {
                totalError /= System.Math.Abs(result);
            }
            totalError *= 30.0;
            error = totalError;
            return result;
        }
        /// <summary>
        /// Sums the asymptotic series 2F0(a, b; x) = sum of (a)_k (b)_k x^k / k!, which usually
        /// diverges, so summing stops at the smallest term. When a term grows past the smallest
        /// seen, or after 200 terms, AdjustSeriesResult adds a corrected last term. The sum also
        /// ends when numerator reaches 0, denominator reaches 0, or a term falls to Epsilon. mode 1
        /// serves the first part of ComputeTail and mode 2 the second. error here is absolute, not
        /// relative.
        /// </summary>
        private static double ComputeSeries(ref CalcEngine.EvalState state, double a, double b, double x, int mode, ref double error)
        {
            double numerator = a;
            double denominator = b;
            double term = 1.0;
            double previousTerm = 1.0;
            double sum = 0.0;
            double index = 1.0;
            double smallestTerm = 1000000000.0;
            double maxTerm = 0.0;
            while (numerator != 0.0)
            {
                if (denominator == 0.0)
                {
                    break;
                }
                // The term ratio is (a+k-1)(b+k-1)x / k.
                double ratio = numerator * (denominator * x / index);
                double ratioMagnitude = System.Math.Abs(ratio);
                // Overflow guard; unlike SumSeries, this also sets Num and reports error
                // double.MaxValue.
                if (ratioMagnitude > 1.0 && !(maxTerm <= double.MaxValue / ratioMagnitude))
                {
                    error = double.MaxValue;
                    state.set_Error(SpreadsheetGear.ValueError.Num);
                    return sum;
                }
                term *= ratio;
                double termMagnitude = System.Math.Abs(term);
                // Written as !(<=) so that a NaN term also takes this exit.
                if (!(termMagnitude <= smallestTerm))
                {
                    return AdjustSeriesResult(x, index, ref previousTerm, b, a, ref sum, ref error, maxTerm, term, mode);
                }
                smallestTerm = termMagnitude;
                // Adding lags one term behind: the previous term is added now and the current one
                // is held. That lets AdjustSeriesResult correct the held term instead of adding it
                // unchanged.
                sum += previousTerm;
                previousTerm = term;
                if (!(index <= 200.0))
                {
                    return AdjustSeriesResult(x, index, ref previousTerm, b, a, ref sum, ref error, maxTerm, term, mode);
                }
                numerator += 1.0;
                denominator += 1.0;
                index += 1.0;
                if (termMagnitude > maxTerm)
                {
                    maxTerm = termMagnitude;
                }
                if (termMagnitude <= Epsilon)
                {
                    break;
                }
            }
            // On each ordinary exit previousTerm already equals term, so this adds the last held
            // term. If a is 0 the loop never runs and the sum is 1.
            error = System.Math.Abs(Epsilon * (index + maxTerm));
            previousTerm = term;
            sum += previousTerm;
            return sum;
        }
        /// <summary>
        /// Truncation correction for the divergent 2F0 sum: the held term is multiplied by a factor
        /// chosen by mode and then added. error becomes Epsilon*(k+maxTerm) plus |lastTerm|, the
        /// size of the first rejected term. A mode other than 1 or 2 adds the held term unchanged.
        /// </summary>
        static private double AdjustSeriesResult(double x, double index, ref double term, double b, double a, ref double sum, ref double error, double maxTerm, double lastTerm, int mode)
        {
            // Steps back to the index of the held term, one before the term that grew.
            index -= 1.0;
            // x is inverted here, so in mode 1 the division by x multiplies by the original x.
            x = 1.0 / x;
            switch (mode)
            {
                case 2:
                    term = term * (0.6666666666666666 - b + 2.0 * a + x - index);
                    break;
                case 1:
                    term = term * (0.5 + (0.125 + 0.25 * b - 0.5 * a + 0.25 * x - 0.25 * index) / x);
                    break;
            }
            error = Epsilon * (index + maxTerm) + System.Math.Abs(lastTerm);
            sum = sum + term;
            return sum;
        }
        /// <summary>
        /// Gamma function for real x. NaN and +infinity pass through, while -infinity, zero and
        /// negative integers give NaN. For |x| &gt; 33 it uses Stirling's formula, with reflection
        /// for negative x. Otherwise it moves x into [2, 3) by Gamma(x+1) = x Gamma(x), collecting
        /// factors in result, and finishes with a rational approximation in x - 2. Example:
        /// Gamma(4) multiplies by 3 and then 2, reaches x = 2 and returns 6.
        /// </summary>
        private static double Gamma(double x)
        {
            double floor;
            double result;
            int sign = 1;
            if (double.IsNaN(x))
            {
                return x;
            }
            if (x >= double.PositiveInfinity)
            {
                return x;
            }
            if (x <= double.NegativeInfinity)
            {
                return double.NaN;
            }
            double magnitude = System.Math.Abs(x);
            if (magnitude > 33.0)
            {
                if (x < 0.0)
                {
                    floor = System.Math.Floor(magnitude);
                    if (floor == magnitude)
                    {
                        return double.NaN;
                    }
                    // The sign of Gamma alternates between negative integers, and an even floor
                    // here means a negative result. For example, x = -34.5 has floor 34 and
                    // Gamma(-34.5) < 0.
                    if (((int)floor & 1) == 0)
                    {
                        sign = -1;
                    }
                    // result is the distance to an integer, measured from the nearer one when
                    // above 0.5, so the sine is taken of a small argument; only its absolute value
                    // is used afterwards.
                    result = magnitude - floor;
                    if (result > 0.5)
                    {
                        floor += 1.0;
                        result = magnitude - floor;
                    }
                    result = magnitude * System.Math.Sin(System.Math.PI * result);
                    if (result == 0.0)
                    {
                        return double.NaN;
                    }
                    result = System.Math.Abs(result);
                    // Reflection: |Gamma(-m)| = pi / (m |sin(pi m)| Gamma(m)) for m = |x|.
                    result = System.Math.PI / (result * GammaLarge(magnitude));
                }
                else
                {
                    result = GammaLarge(x);
                }
                return sign * result;
            }
            result = 1.0;
            while (x >= 3.0)
            {
                x--;
                result *= x;
            }
            // Negative x is walked up toward zero by dividing by x at each step. Once x is within
            // 1e-9 of zero, Gamma(x) ≈ 1/(x(1 + gamma x)) is used, where 0.5772... is the
            // Euler–Mascheroni constant gamma.
            while (x < 0.0)
            {
                if (!(x <= -1E-09))
                {
                    if (x == 0.0)
                    {
                        return double.NaN;
                    }
                    return result / ((1.0 + 0.5772156649015329 * x) * x);
                }
                result /= x;
                x += 1.0;
            }
            // Same for x in (0, 2): divide by x until x reaches [2, 3), using the small-x formula
            // below 1e-9 and returning NaN at exactly 0.
            while (x < 2.0)
            {
                if (!(x >= 1E-09))
                {
                    if (x == 0.0)
                    {
                        return double.NaN;
                    }
                    return result / ((1.0 + 0.5772156649015329 * x) * x);
                }
                result /= x;
                x += 1.0;
            }
            // Integer arguments land exactly on 2, where Gamma(2) = 1 and the collected product is
            // the answer.
            if (x == 2.0)
            {
                return result;
            }
            x -= 2.0;
            double numerator = (((((0.00016011952247675185 * x + 0.0011913514700658638) * x + 0.010421379756176158) * x + 0.04763678004571372) * x + 0.20744822764843598) * x + 0.4942148268014971) * x + 1.0;
            double denominator = ((((((-2.3158187332412014E-05 * x + 0.0005396055804933034) * x + -0.004456419138517973) * x + 0.011813978522206043) * x + 0.035823639860549865) * x + -0.23459179571824335) * x + 0.0714304917030273) * x + 1.0;
            return result * numerator / denominator;
        }
        /// <summary>
        /// Stirling's formula sqrt(2 pi) x^(x-1/2) e^(-x), times a correction polynomial in 1/x.
        /// Gamma calls it only for arguments above 33.
        /// </summary>
        private static double GammaLarge(double x)
        {
            double correction = 1.0 / x;
            correction = 1.0 + correction * ((((0.0007873113957930937 * correction + -0.00022954996161337813) * correction + -0.0026813261780578124) * correction + 0.0034722222160545866) * correction + 0.08333333333334822);
            double power = System.Math.Exp(x);
            // Above 143.01608, x^(x-1/2) is formed as two equal factors x^(x/2-1/4), with one
            // divided by e^x before they are multiplied, to keep the intermediate smaller.
            if (x > 143.01608)
            {
                double halfPower = global::MathHelper.Power(x, 0.5 * x - 0.25);
                power = halfPower * (halfPower / power);
            }
            else
            {
                power = global::MathHelper.Power(x, x - 0.5) / power;
            }
            return SqrtTwoPi * power * correction;
        }
        /// <summary>
        /// Returns ln|Gamma(x)|. Below -34 it uses reflection, ln pi - ln|x sin(pi x)| - ln
        /// Gamma(-x), where 1.1447... is ln pi, and negative integers give NaN. Below 13 it moves x
        /// into [2, 3) as Gamma does. From 13 up it uses Stirling's series, with more correction
        /// terms for smaller x. Example: x = 5 multiplies 4, 3 and 2, reaches exactly 2 and returns
        /// ln 24.
        /// </summary>
        private static double LogGamma(double x)
        {
            if (x < -34.0)
            {
                double negated = -x;
                double logGamma = LogGamma(negated);
                double floor = System.Math.Floor(negated);
                if (floor == negated)
                {
                    return double.NaN;
                }
                double fraction = negated - floor;
                if (fraction > 0.5)
                {
                    floor += 1.0;
                    fraction = floor - negated;
                }
                fraction = negated * System.Math.Sin(System.Math.PI * fraction);
                if (fraction == 0.0)
                {
                    return double.NaN;
                }
                return 1.1447298858494002 - System.Math.Log(fraction) - logGamma;
            }
            if (x < 13.0)
            {
                double product = 1.0;
                double shift = 0.0;
                double current = x;
                while (current >= 3.0)
                {
                    shift -= 1.0;
                    current = x + shift;
                    product *= current;
                }
                while (current < 2.0)
                {
                    if (current == 0.0)
                    {
                        return double.NaN;
                    }
                    product /= current;
                    shift += 1.0;
                    current = x + shift;
                }
                // The sign is dropped because only the logarithm of the magnitude is returned.
                if (product < 0.0)
                {
                    product = -product;
                }
                if (current == 2.0)
                {
                    return System.Math.Log(product);
                }
                // The remaining offset from 2 feeds the rational approximation, which is added to
                // the log of the collected product.
                shift -= 2.0;
                x += shift;
                double numerator = ((((-1378.2515256912086 * x + -38801.631513463784) * x + -331612.9927388712) * x + -1162370.974927623) * x + -1721737.0082083966) * x + -853555.6642457654;
                double denominator = (((((x + -351.81570143652345) * x + -17064.210665188115) * x + -220528.59055385445) * x + -1139334.4436798252) * x + -2532523.0717758294) * x + -2018891.4143353277;
                return System.Math.Log(product) + x * numerator / denominator;
            }
            // Beyond this, (x - 0.5) ln x exceeds the double range, so +infinity is returned
            // directly.
            if (x > 2.556348E+305)
            {
                return double.PositiveInfinity;
            }
            // 0.9189385... is ln sqrt(2 pi).
            double result = (x - 0.5) * System.Math.Log(x) - x + 0.9189385332046728;
            // Above 1e8 the 1/(12x) correction is below double precision relative to result, so it
            // is skipped.
            if (x > 100000000.0)
            {
                return result;
            }
            double inverseSquare = 1.0 / (x * x);
            if (x >= 1000.0)
            {
                result += ((0.0007936507936507937 * inverseSquare - 0.002777777777777778) * inverseSquare + 0.08333333333333333) / x;
            }
            else
            {
                result += ((((0.0008116141674705085 * inverseSquare + -0.0005950619042843014) * inverseSquare + 0.0007936503404577169) * inverseSquare + -0.002777777777300997) * inverseSquare + 0.08333333333333319) / x;
            }
            return result;
        }
        #endregion
    }

    internal partial class GammaVariantFunction : ArgumentCheckedFunctionBase
    {
        #region Constructors

        /// <summary>
        /// Shares GammaFunction's argument handling: exactly two arguments, x then order, with
        /// errors written to the result in the same way.
        /// </summary>
        internal GammaVariantFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner) : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, owner)
        {

        }

        #endregion

        #region Base Class Overrides
        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            writer.SetNumber(ReadDouble(ref state));
        }
        internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
        {
            if (this.CheckExactCount(ref state, 2))
            {
                double x = this.EvaluateNumber(ref state, state.get_Slots()[index]);
                double order = this.EvaluateNumber(ref state, state.get_Slots()[index + 1]);
                if (!state.HasError())
                {
                    sink.SetNumber(ComputeDistribution(ref state, x, order));
                }
            }
        }
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            if (this.CheckExactCount(ref state, 2))
            {
                double x = this.EvaluateValue(ref state, this.arguments[0]);
                double order = this.EvaluateValue(ref state, this.arguments[1]);
                if (!state.HasError())
                {
                    slot.StoreNumberValue(ref state, ComputeDistribution(ref state, x, order));
                }
                else
                {
                    state.WriteResult(ref slot);
                }
                return;
            }
            state.WriteResult(ref slot);
        }
        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            if (this.CheckExactCount(ref state, 2))
            {
                return ComputeDistribution(ref state, this.EvaluateValue(ref state, this.arguments[0]), this.EvaluateValue(ref state, this.arguments[1]));
            }
            return 0.0;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Applies the same order rules as GammaFunction: a negative order is Num and a fractional
        /// one is floored. BesselJ receives the order first and x second, and its result passes
        /// through ValidateNumber.
        /// </summary>
        private double ComputeDistribution(ref CalcEngine.EvalState state, double x, double order)
        {
            if (!state.HasError())
            {
                if (order < 0.0)
                {
                    state.set_Error(SpreadsheetGear.ValueError.Num);
                }
                else
                {
                    order = System.Math.Floor(order);
                    return state.ValidateNumber(BesselJ(ref state, order, x));
                }
            }
            return 0.0;
        }
        #endregion
    }
}
