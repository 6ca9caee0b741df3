/*
 * Evaluates numeric spreadsheet functions as formula-tree nodes: an equality test and a
 * greater-or-equal test that yield 1 or 0, conversions between decimal and fractional dollar
 * prices, and unit conversion driven by parallel static tables. It also has a bond period record
 * and a finance base class that fills it from coupon-date helpers. Each function class evaluates
 * three ways: StoreError reads precomputed slots into a sink, ReadCoordinate writes a result slot,
 * and ReadDouble returns a number; BindTo, where defined, writes the ReadDouble result. Every way
 * checks the argument count first and then calls one private method, which returns 0 once
 * EvalState holds an error.
 */
using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
    internal partial class EqualFunction : ArgumentCheckedFunctionBase
    {
        /// <summary>
        /// Reads its operands from the state's slot array starting at index, not from the argument
        /// nodes, so index must address the first argument's slot, and index + 1 must exist when
        /// two arguments are given. A missing second operand compares against 0. On a count failure
        /// or an argument error, nothing is written to sink.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
        {
            if (CheckCountRange(ref state, 1, 2))
            {
                double number1 = EvaluateNumber(ref state, state.get_Slots()[index]);
                double number2 = 0d;
                if (ArgumentCount() == 2)
                    number2 = EvaluateNumber(ref state, state.get_Slots()[index + 1]);
                if (!state.HasError())
                    sink.SetNumber(CompareEqual(ref state, number1, number2));
            }
        }

        /// <summary>
        /// Evaluates the argument nodes directly, and every path writes to slot: StoreNumberValue
        /// with the 1 or 0 result on success, otherwise state.WriteResult, both after a failed
        /// count check and after an argument error.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            if (CheckCountRange(ref state, 1, 2))
            {
                double number1 = EvaluateValue(ref state, arguments[0]);
                double number2 = 0d;
                if (ArgumentCount() == 2)
                    number2 = EvaluateValue(ref state, arguments[1]);
                if (!state.HasError())
                    slot.StoreNumberValue(ref state, CompareEqual(ref state, number1, number2));
                else
                    state.WriteResult(ref slot);
            }
            else
                state.WriteResult(ref slot);
        }

        /// <summary>
        /// Both operands are evaluated before CompareEqual runs, so an error from either one is
        /// caught by its HasError test. A failed count check returns 0 and leaves any error in
        /// state.
        /// </summary>
        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            if (CheckCountRange(ref state, 1, 2))
                return CompareEqual(ref state, EvaluateValue(ref state, arguments[0]), ArgumentCount() == 2 ? EvaluateValue(ref state, arguments[1]) : 0d);
            return 0d;
        }

        /// <summary>
        /// Uses exact double equality, so 0.1 + 0.2 against 0.3 gives 0. With one argument the
        /// caller passes 0 as number2, so an input of 0 gives 1 and 5 gives 0. The 1 or 0 passes
        /// through ValidateNumber before it is returned.
        /// </summary>
        private double CompareEqual(ref CalcEngine.EvalState state, double number1, double number2)
        {
            return state.HasError() ? 0 : state.ValidateNumber(number1 == number2 ? 1d : 0d);
        }
    }

    /// <summary>
    /// Class providing the functionality of the logical greater than or equal to
    /// </summary>
    internal class GreaterEqualFunction : ArgumentCheckedFunctionBase
    {
        internal GreaterEqualFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) : 
            base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent) { }

        /// <summary>
        /// Writes the ReadDouble result. When evaluation fails, the writer receives 0, and the
        /// error is carried by state rather than by the written number.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            writer.SetNumber(ReadDouble(ref state));
        }

        /// <summary>
        /// Works like EqualFunction.StoreError but with a &gt;= test. The slot at index + 1 holds
        /// the threshold, which defaults to 0 when only one argument is given.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
        {
            if (CheckCountRange(ref state, 1, 2))
            {
                double number = EvaluateNumber(ref state, state.get_Slots()[index]);
                double step = 0d;
                if (ArgumentCount() == 2)
                    step = EvaluateNumber(ref state, state.get_Slots()[index + 1]);
                if (!state.HasError())
                    sink.SetNumber(CompareGreaterEqual(ref state, number, step));
            }
        }

        /// <summary>
        /// Every path writes to slot, either the 1 or 0 result or state.WriteResult after a count
        /// or argument error.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            if (CheckCountRange(ref state, 1, 2))
            {
                double number = EvaluateValue(ref state, arguments[0]);
                double step = 0d;
                if (ArgumentCount() == 2)
                    step = EvaluateValue(ref state, arguments[1]);
                if (!state.HasError())
                    slot.StoreNumberValue(ref state, CompareGreaterEqual(ref state, number, step));
                else
                    state.WriteResult(ref slot);
            }
            else
                state.WriteResult(ref slot);
        }

        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            if (CheckCountRange(ref state, 1, 2))
                return CompareGreaterEqual(ref state, EvaluateValue(ref state, arguments[0]), ArgumentCount() == 2 ? EvaluateValue(ref state, arguments[1]) : 0d);
            return 0d;
        }

        /// <summary>
        /// Returns 1 when number is at least step. With the default step of 0, an input of 5 gives
        /// 1 and -2 gives 0; equal values such as 3 and 3 give 1.
        /// </summary>
        private double CompareGreaterEqual(ref CalcEngine.EvalState state, double number, double step)
        {
            return state.HasError() ? 0 : state.ValidateNumber(number >= step ? 1d : 0d);
        }
    }

    internal class ToDecimalDollarFunction : ArgumentCheckedFunctionBase
    {
        internal ToDecimalDollarFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) :
            base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent) { }

        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            writer.SetNumber(ReadDouble(ref state));
        }

        /// <summary>
        /// Proceeds only when CheckExactCount passes for 2. The dollar value comes from the slot at
        /// index and the fraction from index + 1.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
        {
            if (CheckExactCount(ref state, 2))
            {
                double dollar = EvaluateNumber(ref state, state.get_Slots()[index]);
                double fraction = EvaluateNumber(ref state, state.get_Slots()[index + 1]);
                if (!state.HasError())
                    sink.SetNumber(ToDecimalDollar(ref state, dollar, fraction));
            }
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            if (CheckExactCount(ref state, 2))
            {
                double dollar = EvaluateValue(ref state, arguments[0]);
                double fraction = EvaluateValue(ref state, arguments[1]);
                if (!state.HasError())
                    slot.StoreNumberValue(ref state, ToDecimalDollar(ref state, dollar, fraction));
                else
                    state.WriteResult(ref slot);
            }
            else
                state.WriteResult(ref slot);
        }

        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            if (CheckExactCount(ref state, 2))
                return ToDecimalDollar(ref state, EvaluateValue(ref state, arguments[0]), EvaluateValue(ref state, arguments[1]));
            return 0d;
        }

        /// <summary>
        /// Splits dollar into the part Truncate keeps and a remainder, validates the fraction, then
        /// rescales only the remainder and adds it back to the kept part.
        /// </summary>
        private double ToDecimalDollar(ref CalcEngine.EvalState state, double dollar, double fraction)
        {
            if (state.HasError())
                return 0d;
            // dbl ends up holding what Truncate removed. For 1.02, truncated to 1, dbl is about
            // 0.02.
            double dbl = dollar;
            dollar = global::MathHelper.Truncate(dollar);
            dbl -= dollar;
            // Flooring makes 16.9 act as 16. Any fraction from 0 up to just below 1 floors to 0
            // and raises Div0. Negative fractions raise Num; for example, -0.5 floors to -1.
            fraction = Math.Floor(fraction);
            if (fraction == 0d)
                state.set_Error(ValueError.Div0);
            else if (fraction < 0d)
                state.set_Error(ValueError.Num);
            // Also catches the error set just above, so the logarithm and the division never
            // receive a zero or negative fraction.
            if (state.HasError())
                return 0d;
            // The remainder is scaled by a power of ten with as many digits as the fraction needs.
            // Fraction 16 gives log10 of about 1.204, ceiling 2, so 0.02 becomes 100 * 0.02 / 16 =
            // 0.125 and the result is 1.125. Fractions 1, 10 and 100 make the multiplier equal to
            // the fraction, which leaves the remainder unchanged.
            dbl = global::MathHelper.Pow10((int)Math.Ceiling(Math.Log10(fraction))) * dbl / fraction;
            return state.ValidateNumber(dollar + dbl);
        }
    }

    internal class ToFractionalDollarFunction : ArgumentCheckedFunctionBase
    {
        internal ToFractionalDollarFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) :
            base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent) { }

        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            writer.SetNumber(ReadDouble(ref state));
        }

        internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
        {
            if (CheckExactCount(ref state, 2))
            {
                double dollar = EvaluateNumber(ref state, state.get_Slots()[index]);
                double fraction = EvaluateNumber(ref state, state.get_Slots()[index + 1]);
                if (!state.HasError())
                    sink.SetNumber(ToFractionalDollar(ref state, dollar, fraction));
            }
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            if (CheckExactCount(ref state, 2))
            {
                double dollar = EvaluateValue(ref state, arguments[0]);
                double fraction = EvaluateValue(ref state, arguments[1]);
                if (!state.HasError())
                    slot.StoreNumberValue(ref state, ToFractionalDollar(ref state, dollar, fraction));
                else
                    state.WriteResult(ref slot);
            }
            else
                state.WriteResult(ref slot);
        }

        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            if (CheckExactCount(ref state, 2))
                return ToFractionalDollar(ref state, EvaluateValue(ref state, arguments[0]), EvaluateValue(ref state, arguments[1]));
            return 0d;
        }

        /// <summary>
        /// Reverses ToDecimalDollar using the same split and the same fraction checks. The
        /// remainder is multiplied by the fraction and divided by the power of ten, instead of the
        /// other way round.
        /// </summary>
        private double ToFractionalDollar(ref CalcEngine.EvalState state, double dollar, double fraction)
        {
            if (state.HasError())
                return 0d;
            double dbl = dollar;
            dollar = global::MathHelper.Truncate(dollar);
            dbl -= dollar;
            fraction = Math.Floor(fraction);
            if (fraction == 0d)
                state.set_Error(ValueError.Div0);
            else if (fraction < 0d)
                state.set_Error(ValueError.Num);
            if (state.HasError())
                return 0d;
            // Fraction 8 gives log10 of about 0.903 and a ceiling of 1, so the divisor is 10. For
            // 1.5 the remainder 0.5 becomes 0.5 * 8 / 10 = 0.4, giving 1.4.
            int digits = (int)Math.Ceiling(Math.Log10(fraction));
            // For 1.125 with fraction 16: remainder 0.125, digits 2, and 0.125 * 16 / 100 = 0.02,
            // giving 1.02.
            dbl = dbl * fraction / global::MathHelper.Pow10(digits);
            return state.ValidateNumber(dollar + dbl);
        }

    }

    internal class ConvertFunction : ArgumentCheckedFunctionBase
    {
        internal ConvertFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) :
            base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent) { }

        internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
        {
            writer.SetNumber(ReadDouble(ref state));
        }

        /// <summary>
        /// The number comes from the slot at index, and the two unit names from the next two slots.
        /// Each of those slots must pass TryGetArray before its text is read. The &amp;&amp; chain
        /// stops at the first failure, so the to-unit slot is not checked when the from-unit slot
        /// fails, and the sink stays unwritten.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
        {
            if (CheckExactCount(ref state, 3))
            {
                double number = EvaluateNumber(ref state, state.get_Slots()[index]);
                ResultWriter fromWriter = state.get_Slots()[index + 1];
                ResultWriter toWriter = state.get_Slots()[index + 2];
                if (!state.HasError() && TryGetArray(ref state, fromWriter) && TryGetArray(ref state, toWriter))
                    sink.SetNumber(ConvertValue(ref state, number, fromWriter.GetText(), toWriter.GetText()));
            }
        }

        /// <summary>
        /// Each unit argument needs its own ResultWriter. The level is pushed and CurrentNode2 read
        /// for the from unit, then pushed and read again for the to unit, so the two writers come
        /// from different levels. Each unit argument is evaluated into its writer, and GetText then
        /// supplies the names.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            if (CheckExactCount(ref state, 3))
            {
                // The number is evaluated before the levels are pushed. An error from it stops
                // unit evaluation through the HasError test.
                double number = EvaluateValue(ref state, arguments[0]);
                state.PushLevel();
                ResultWriter fromWriter = state.CurrentNode2();
                state.PushLevel();
                ResultWriter toWriter = state.CurrentNode2();
                if (!state.HasError() && EvaluateBoolInContext(ref state, arguments[1], fromWriter) && EvaluateBoolInContext(ref state, arguments[2], toWriter))
                    slot.StoreNumberValue(ref state, ConvertValue(ref state, number, fromWriter.GetText(), toWriter.GetText()));
                else
                    state.WriteResult(ref slot);
                // Runs on both branches and matches the two PushLevel calls. Any early return
                // added between the pushes and here must pop both levels as well.
                state.PopTwoLevels();
            }
            else
                state.WriteResult(ref slot);
        }

        internal override double ReadDouble(ref CalcEngine.EvalState state)
        {
            if (CheckExactCount(ref state, 3))
            {
                // result is kept in a local so that PopTwoLevels runs before the return. It stays
                // 0 if either unit argument fails to evaluate.
                double result = 0d;
                double number = EvaluateValue(ref state, arguments[0]);
                state.PushLevel();
                ResultWriter fromWriter = state.CurrentNode2();
                state.PushLevel();
                ResultWriter toWriter = state.CurrentNode2();
                if (!state.HasError() && EvaluateBoolInContext(ref state, arguments[1], fromWriter) && EvaluateBoolInContext(ref state, arguments[2], toWriter))
                    result = ConvertValue(ref state, number, fromWriter.GetText(), toWriter.GetText());
                state.PopTwoLevels();
                return result;
            }
            return 0d;
        }

        /// <summary>
        /// Resolves each unit name to a group with GetUnitGroup, applies the "hp" remapping and
        /// optional prefixes, then converts only when both groups fall in one compatible run.
        /// Empty, unknown or incompatible units set NA and return 0; an error already in state
        /// returns 0 without setting NA.
        /// </summary>
        private double ConvertValue(ref CalcEngine.EvalState state, double number, CharBuffer fromUnit, CharBuffer toUnit)
        {
            if (state.HasError())
                return 0;
            int fromLength = fromUnit.Length();
            int toLength = toUnit.Length();
            if (fromLength == 0 || toLength == 0)
            {
                state.set_Error(ValueError.NA);
                return 0d;
            }
            double fromScale = 1d;
            double toScale = 1d;
            // -1 means the exact name is not listed.
            int item = GetUnitGroup(fromUnit);
            int i = GetUnitGroup(toUnit);
            // "hp" is listed with group 36, the group it shares with "HP", but here it moves to
            // group 21, the group of "Pa" and "p", with a scale of 100. So 1 "hp" to "Pa" gives 1
            // * 1 * 100 / 1 = 100. Because "hp" is a listed name, it never reaches the prefix
            // step.
            if (item == 36 && CharBuffer.AreEqual(fromUnit, horsepowerUnit))
            {
                item = 21;
                fromScale = 100.0;
            }
            if (i == 36 && CharBuffer.AreEqual(toUnit, horsepowerUnit))
            {
                i = 21;
                toScale = 100.0;
            }
            // Metric prefix handling runs only when the whole name is unknown and has at least two
            // characters. For example, "km" is not listed, so 'k' is found at prefix index 5 for a
            // scale of 1E3, and the remaining "m" is looked up again. KeepRight trims the buffer
            // itself, so later reads of this unit see the name without its prefix.
            if (item == -1 && fromLength > 1)
            {
                char fromPrefix = fromUnit.CharAt(0);
                int fromPrefixIndex = prefixLetters.IndexOf(fromPrefix, 0);
                if (fromPrefixIndex >= 0)
                {
                    fromScale = prefixScales[fromPrefixIndex];
                    fromUnit.KeepRight(fromLength - 1);
                    item = GetUnitGroup(fromUnit);
                    // A prefix is honoured only for groups marked true in prefixAllowed. "kmi"
                    // strips to "mi", group 9, which is false there, so the unit becomes -1 and
                    // the call ends in NA. A single unknown character such as "k" is never split.
                    if (item >= 0 && !prefixAllowed[item])
                        item = -1;
                }
            }
            if (i == -1 && toLength > 1)
            {
                char toPrefix = toUnit.CharAt(0);
                int toPrefixIndex = prefixLetters.IndexOf(toPrefix, 0);
                if (toPrefixIndex >= 0)
                {
                    toScale = prefixScales[toPrefixIndex];
                    toUnit.KeepRight(toLength - 1);
                    i = GetUnitGroup(toUnit);
                    if (i >= 0 && !prefixAllowed[i])
                        i = -1;
                }
            }
            // Compatible groups form contiguous runs, and groupFirstIndex and groupLastIndex give
            // each group's run. For example, groups 3 to 7 are "g", "sg", "lbm", "u" and "ozm".
            // "g" to "m" gives groups 3 and 8; 8 lies outside 3..7, so the call ends in NA.
            if (item != -1 && i != -1 && (i >= groupFirstIndex[item] && i <= groupLastIndex[item]))
            {
                // The target's position within its run selects the column. Because i lies in
                // item's run, groupFirstIndex[i] equals groupFirstIndex[item].
                int column = i - groupFirstIndex[i];
                // The row is the source group. "C" to "F" uses row 0, column 1: factor 1.8 plus
                // offset 32, so 100 becomes 212. The item <= 2 guard keeps the offset lookup
                // inside the three offset rows. Prefix scales are applied before the offset is
                // added. "mg" to "g" gives 500 * 1 * 1E-3 / 1 = 0.5.
                return state.ValidateNumber(number * conversionFactors[item][column] * fromScale / toScale + (item <= 2 ? conversionOffsets[item][column] : 0));
            }
            state.set_Error(ValueError.NA);
            return 0;
        }

        /// <summary>
        /// Scans unitNames from the last entry down and returns the group of the first match. If
        /// nothing matches, the loop leaves i at -1, which is returned as the not-found marker.
        /// "ev" and "eV" are separate entries that share group 31.
        /// </summary>
        private int GetUnitGroup(CharBuffer unit)
        {
            int i = unitNames.Length;
            while (--i >= 0)
                if (CharBuffer.AreEqual(unit, unitNames[i]))
                    return unitGroups[i];
            return i;
        }

        /// <summary>
        /// Compared against each name in ConvertValue to trigger the group 21 remapping.
        /// </summary>
        private static CharBuffer horsepowerUnit = new CharBuffer("hp");

        /// <summary>
        /// Parallel to unitGroups: the name at position n belongs to the group at position n. Both
        /// arrays hold 63 entries, so a new name needs a matching group at the same position.
        /// </summary>
        private static CharBuffer[] unitNames = new CharBuffer[] {
                                                         new CharBuffer("g"),new CharBuffer("lbm"),new CharBuffer("ozm"),new CharBuffer("sg"),new CharBuffer("u"),new CharBuffer("ang"),new CharBuffer("ft"),new CharBuffer("in"),new CharBuffer("m"),new CharBuffer("mi"),
                                                         new CharBuffer("Nmi"),new CharBuffer("Pica"),new CharBuffer("yd"),new CharBuffer("day"),new CharBuffer("hr"),new CharBuffer("mn"),new CharBuffer("sec"),new CharBuffer("yr"),new CharBuffer("at"),new CharBuffer("atm"),
                                                         new CharBuffer("mmHg"),new CharBuffer("Pa"),new CharBuffer("p"),new CharBuffer("dy"),new CharBuffer("dyn"),new CharBuffer("lbf"),new CharBuffer("N"),new CharBuffer("BTU"),new CharBuffer("btu"),new CharBuffer("c"),
                                                         new CharBuffer("cal"),new CharBuffer("e"),new CharBuffer("ev"),new CharBuffer("eV"),new CharBuffer("flb"),new CharBuffer("HPh"),new CharBuffer("hh"),new CharBuffer("J"),new CharBuffer("Wh"),new CharBuffer("wh"),
                                                         new CharBuffer("HP"),new CharBuffer("hp"),new CharBuffer("W"),new CharBuffer("w"),new CharBuffer("ga"),new CharBuffer("T"),new CharBuffer("C"),new CharBuffer("cel"),new CharBuffer("F"),new CharBuffer("fah"),
                                                         new CharBuffer("K"),new CharBuffer("kel"),new CharBuffer("cup"),new CharBuffer("gal"),new CharBuffer("l"),new CharBuffer("lt"),new CharBuffer("oz"),new CharBuffer("pt"),new CharBuffer("us_pt"),new CharBuffer("qt"),
                                                         new CharBuffer("tbs"),new CharBuffer("tsp"),new CharBuffer("uk_pt")
                                                     };

        /// <summary>
        /// Several names share a group; for example, "C" and "cel" both map to 0, and "BTU" and
        /// "btu" both map to 35.
        /// </summary>
        private static int[] unitGroups = new int[] {
                                           3,5,7,4,6,14,12,11,8,9,10,15,13,17,18,19,20,16,22,22,23,21,21,25,25,26,24,35,35,
                                           29,30,28,31,31,34,32,32,27,33,33,36,36,37,37,39,38,0,0,1,1,2,2,43,46,47,47,42,44,44,45,41,40,48
                                            };

        /// <summary>
        /// Indexed by group, with 49 entries, giving the first group of that group's compatible
        /// run. Groups 8 to 15 all store 8 here and 15 in groupLastIndex, so any two names whose
        /// groups fall in 8..15, such as "m" and "ft", convert to each other.
        /// </summary>
        private static int[] groupFirstIndex = new int[] {
                                                 0,0,0,3,3,3,3,3,8,8,8,8,8,8,8,8,16,16,16,16,16,21,21,21,24,24,24,27,27,27,27,27,27,27,27,27,36,36,38,38,40,40,40,40,40,40,40,40,40
                                           };

        private static int[] groupLastIndex = new int[] {
                                                 2,2,2,7,7,7,7,7,15,15,15,15,15,15,15,15,20,20,20,20,20,23,23,23,26,26,26,35,35,35,35,35,35,35,35,35,37,37,39,39,48,48,48,48,48,48,48,48,48
                                           };

        /// <summary>
        /// One row per group and one column per member of that group's run. Row lengths must
        /// therefore match the run sizes: 3, 5, 8, 5, 3, 3, 9, 2, 2 and 9 columns. For example, row
        /// 3, column 2 converts group 3 ("g") to group 5 ("lbm").
        /// </summary>
        private static double[][] conversionFactors = new double[][] {
            new double[]{1d, 1.8, 1d},
            new double[]{0.555555555555556, 1d, 0.555555555555556},
            new double[]{1d, 1.8, 1d},
            new double[]{1d, 6.8521779647661e-05, 0.00220462262184878, 6.02214179120667e+23, 0.0352739619495804},
            new double[]{14593.9, 1d, 32.1740420809988, 8.7886535086691e+27, 514.784673295982},
            new double[]{453.59237, 0.0310809564270003, 1d, 2.73159756754948e+26, 16d},
            new double[]{1.66053878283e-24, 1.13783072573472e-28, 3.66086136508425e-27, 1d, 5.8573781841348e-26},
            new double[]{28.349523125, 0.00194255977668752, 0.0625, 1.70724847971842e+25, 1d},
            new double[]{1d, 0.000621371192237334, 0.000539956803455724, 39.3700787401575, 3.28083989501312, 1.09361329833771, 1e+10, 2834.64566929134},
            new double[]{1609.344, 1d, 0.868976241900648, 63360d, 5280d, 1760d, 1.609344e+13, 4.56192e+06},
            new double[]{1852d, 1.15077944802354, 1d, 72913.3858267717, 6076.1154855643, 2025.37182852143, 1.852e+13, 5.24976377952756e+06},
            new double[]{0.0254, 1.57828282828283e-05, 1.37149028077754e-05, 1d, 0.0833333333333333, 0.0277777777777778, 2.54e+08, 72d},
            new double[]{0.3048, 0.000189393939393939, 0.000164578833693305, 12d, 1d, 0.333333333333333, 3.048e+09, 864d},
            new double[]{0.9144, 0.000568181818181818, 0.000493736501079914, 36d, 3d, 1d, 9.144e+09, 2592d},
            new double[]{1e-10, 6.21371192237334e-14, 5.39956803455724e-14, 3.93700787401575e-09, 3.28083989501312e-10, 1.09361329833771e-10, 1d, 2.83464566929134e-07},
            new double[]{0.000352777777777778, 2.19205948372615e-07, 1.90484761219102e-07, 0.0138888888888889, 0.00115740740740741, 0.000385802469135802, 3.52777777777778e+06, 1d},
            new double[]{1d, 365.25, 8766d, 525960d, 3.15576e+07},
            new double[]{0.0027378507871321, 1d, 24d, 1440d, 86400d},
            new double[]{0.000114077116130504, 0.0416666666666667, 1d, 60d, 3600d},
            new double[]{1.90128526884174e-06, 0.000694444444444444, 0.0166666666666667, 1d, 60d},
            new double[]{3.16880878140289e-08, 1.15740740740741e-05, 0.000277777777777778, 0.0166666666666667, 1d},
            new double[]{1d, 9.86923266716013e-06, 0.00750061505043414},
            new double[]{101325d, 1d, 760d},
            new double[]{133.3224, 0.00131578947368421, 1d},
            new double[]{1d, 100000d, 0.224808923655339},
            new double[]{1e-05, 1d, 2.24808923655339e-06},
            new double[]{4.448222, 444822.2, 1d},
            new double[]{1d, 1e+07, 0.238845896627496, 0.238845896627496, 6.24151154429975e+18, 3.72456174609004e-07, 0.000277777777777778, 23.7303604570562, 0.000947817120313317},
            new double[]{1e-07, 1d, 2.38845896627496e-08, 2.38845896627496e-08, 6.24151154429975e+11, 3.72456174609004e-14, 2.77777777777778e-11, 2.37303604570562e-06, 9.47817120313317e-11},
            new double[]{4.1868, 4.1868e+07, 1d, 1d, 2.61319605336742e+19, 1.55939951185298e-06, 0.001163, 99.354273161603, 0.0039683207193278},
            new double[]{4.1868, 4.1868e+07, 1d, 1d, 2.61319605336742e+19, 1.55939951185298e-06, 0.001163, 99.354273161603, 0.0039683207193278},
            new double[]{1.602176e-19, 1.602176e-12, 3.82673163275055e-20, 3.82673163275055e-20, 1d, 5.96740344010356e-26, 4.45048888888889e-23, 3.80202139956445e-18, 1.51856984255511e-22},
            new double[]{2.68487964e+06, 2.68487964e+13, 641272.484952709, 641272.484952709, 1.67577072681154e+25, 1d, 745.7999, 6.37131616410114e+07, 2544.77488877266},
            new double[]{3600d, 3.6e+10, 859.845227858985, 859.845227858985, 2.24694415594791e+22, 0.00134084222859241, 1d, 85429.2976454024, 3.41214163312794},
            new double[]{0.04214011, 421401.1, 0.0100649923569313, 0.0100649923569313, 2.63017983043061e+17, 1.56953441682026e-08, 1.17055861111111e-05, 1d, 3.99411177098864e-05},
            new double[]{1055.05585262, 1.05505585262e+10, 251.995761111111, 251.995761111111, 6.58514328400875e+21, 0.000392962066865686, 0.293071070172222, 25036.8556849994, 1d},
            new double[]{1d, 745.6999},
            new double[]{0.00134102203849028, 1d},
            new double[]{1d, 10000d},
            new double[]{0.0001, 1d},
            new double[]{1d, 0.333333333333333, 0.166666666666667, 0.0208333333333333, 0.0104166666666667, 0.00520833333333333, 0.00130208333333333, 0.00492892135416667, 0.00867368900161091},
            new double[]{3d, 1d, 0.5, 0.0625, 0.03125, 0.015625, 0.00390625, 0.0147867640625, 0.0260210670048327},
            new double[]{6d, 2d, 1d, 0.125, 0.0625, 0.03125, 0.0078125, 0.029573528125, 0.0520421340096654},
            new double[]{48d, 16d, 8d, 1d, 0.5, 0.25, 0.0625, 0.236588225, 0.416337072077324},
            new double[]{96d, 32d, 16d, 2d, 1d, 0.5, 0.125, 0.47317645, 0.832674144154647},
            new double[]{192d, 64d, 32d, 4d, 2d, 1d, 0.25, 0.9463529, 1.66534828830929},
            new double[]{768d, 256d, 128d, 16d, 8d, 4d, 1d, 3.7854116, 6.66139315323718},
            new double[]{202.884146072781, 67.628048690927, 33.8140243454635, 4.22675304318294, 2.11337652159147, 1.05668826079573, 0.264172065198934, 1d, 1.7597539863927},
            new double[]{115.291198452501, 38.4303994841671, 19.2151997420835, 2.40189996776044, 1.20094998388022, 0.60047499194011, 0.150118747985028, 0.56826125, 1d}
        };

        /// <summary>
        /// Rows exist only for groups 0 to 2 ("C"/"cel", "F"/"fah", "K"/"kel"). The diagonal
        /// entries are 0, so converting a temperature unit to itself applies only the scales.
        /// </summary>
        private static double[][] conversionOffsets = new double[][] {
                                                 new double[]{0d, 32d, 273.15},new double[]{-17.7777777777778, 0d, 255.372222222222},new double[]{-273.15, -459.67, 0d}
                                            };

        /// <summary>
        /// Indexed by group, with 49 entries, and consulted only after a prefix has been stripped.
        /// Groups 2, 3 and 8 ("K", "g", "m") are among those that allow one.
        /// </summary>
        private static bool[] prefixAllowed = new bool[] {false,false,true,true,false,false,true,false,true,false,false,false,false,false,true,false,
                                         false,false,false,false,true,true,true,true,true,true,false,true,true,true,true,true,
                                         false,true,false,false,false,true,true,true,false,false,false,false,false,false,false,true,false};

        /// <summary>
        /// Parallel to prefixScales, with 16 entries each: a letter's position selects its scale,
        /// so 'M' at position 4 gives 1E6 and 'u' at 11 gives 1E-6.
        /// </summary>
        private static CharBuffer prefixLetters = new CharBuffer("EPTGMkhedcmunpfa");

        private static double[] prefixScales = new double[] { 1E18,1E15,1E12,1E9,1E6,1E3,1E2,1E1,1E-1,1E-2,1E-3,1E-6,1E-9,1E-12,1E-15,1E-18 };
    }

    /// <summary>
    /// Mutable value record filled by FillFirstPeriod and FillPeriodSchedule. Each field has a
    /// getter and a setter that share its name and differ by argument. Because it is a struct, the
    /// fill methods take it by ref so their writes reach the caller's copy.
    /// </summary>
    internal struct BondPeriod
    {
        private int basis;
        private double price;
        private double accruedInterest;
        private int daysToSettlement;
        private int couponCount;
        private double yield;
        private int daysAccrued;

        internal int Basis()
        {
            return this.basis;
        }

        internal void Basis(int value)
        {
            this.basis = value;
        }

        internal double Price()
        {
            return this.price;
        }

        internal void Price(double value)
        {
            this.price = value;
        }

        internal double AccruedInterest()
        {
            return this.accruedInterest;
        }

        internal void AccruedInterest(double value)
        {
            this.accruedInterest = value;
        }

        internal int DaysToSettlement()
        {
            return this.daysToSettlement;
        }

        internal void DaysToSettlement(int value)
        {
            this.daysToSettlement = value;
        }

        internal double Yield()
        {
            return this.yield;
        }

        internal void Yield(double value)
        {
            this.yield = value;
        }

        internal int CouponCount()
        {
            return this.couponCount;
        }

        internal void CouponCount(int value)
        {
            this.couponCount = value;
        }

        internal int DaysAccrued()
        {
            return this.daysAccrued;
        }

        internal void DaysAccrued(int value)
        {
            this.daysAccrued = value;
        }
    }

    internal abstract partial class BaseFinanceFunction : BondFunctionBase
    {

        internal BaseFinanceFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FunctionFlags flags, FormulaNode[] args, FormulaNode parent, bool uses1904)
            : base(engine, kind, flags, args, parent, uses1904)
        {
        }

        /// <summary>
        /// Stores frequency through Basis, then raises Num if CouponBoundaryHelper returns a serial
        /// of 0 or less for settlement and maturity. AccruedInterest and Price are ratios over the
        /// CouponDayCount result; with 45 from AccruedDays and a length of 180, AccruedInterest is
        /// 0.25. Yield, CouponCount and DaysAccrued are not set here.
        /// </summary>
        internal bool FillFirstPeriod(ref CalcEngine.EvalState state, int settlement, int maturity, int frequency, int basis, ref BondPeriod period)
        {
            period.Basis(frequency);
            bool use1904 = Is1904System();
            int previousCoupon = (int)CouponBoundaryHelper.Calculate(ref state, settlement, maturity, frequency, basis, use1904);
            if (previousCoupon <= 0)
                state.set_Error(ValueError.Num);
            // Also returns false when state already held an error before this call.
            if (state.HasError())
                return false;
            DateHelper previousCouponDate = new DateHelper();
            DateHelper maturityDate = new DateHelper();
            previousCouponDate.SetSerial(previousCoupon, use1904);
            maturityDate.SetSerial(maturity, use1904);
            period.DaysToSettlement((int)CouponCount.Calculate(ref state, settlement, maturity, frequency, basis, use1904));
            double periodLength = CouponDayCount.Calculate(ref state, settlement, maturity, frequency, basis, use1904);
            period.AccruedInterest(AccruedDays.Calculate(ref state, settlement, maturity, frequency, basis, use1904) / periodLength);
            period.Price(CleanPriceAmount.ComputeDaysBeforeCoupon(ref state, settlement, maturity, frequency, basis, use1904) / periodLength);
            return true;
        }

        /// <summary>
        /// After the same Num check, this time on issue and maturity, counts whole coupon periods
        /// from month differences and sums per-period day fractions for Price and Yield. The sums
        /// use one formula when a single period separates issue from firstCoupon and another when
        /// there are several.
        /// </summary>
        internal bool FillPeriodSchedule(ref CalcEngine.EvalState state, int settlement, int maturity, int issue, int firstCoupon, int frequency, int basis, ref BondPeriod period)
        {
            period.Basis(frequency);
            bool use1904 = Is1904System();
            if ((int)CouponBoundaryHelper.Calculate(ref state, issue, maturity, frequency, basis, use1904) <= 0)
                state.set_Error(ValueError.Num);
            if (state.HasError())
                return false;
            DateHelper maturityDate = new DateHelper();
            DateHelper firstCouponDate = new DateHelper();
            maturityDate.SetSerial(maturity, use1904);
            firstCouponDate.SetSerial(firstCoupon, use1904);
            // 12 * the year difference + the month difference gives months, which are multiplied
            // by frequency and then divided by 12 with integer division. 30 months at frequency 2
            // gives 5, and 31 months also gives 5.
            period.DaysToSettlement((12 * (maturityDate.Year() - firstCouponDate.Year()) + (maturityDate.Month() - firstCouponDate.Month())) * frequency / 12);
            int quasiCoupon = (int)CouponBoundaryHelper.Calculate(ref state, issue, firstCoupon, frequency, basis, use1904);
            DateHelper quasiCouponDate = new DateHelper();
            quasiCouponDate.SetSerial(quasiCoupon, use1904);
            // Uses the same month arithmetic between the boundary found for issue and firstCoupon,
            // and firstCoupon itself. A value of 1 selects the single-period branch.
            int periodCount = (12 * (firstCouponDate.Year() - quasiCouponDate.Year()) + (firstCouponDate.Month() - quasiCouponDate.Month())) * frequency / 12;
            double accruedDays = AccruedDays.Calculate(ref state, settlement, firstCoupon, frequency, basis, use1904);
            double periodLength = CouponDayCount.Calculate(ref state, settlement, firstCoupon, frequency, basis, use1904);
            period.AccruedInterest(accruedDays / periodLength);
            if (periodCount == 1)
            {
                double issueDays = 0d;
                // Basis 1 takes the plain serial difference. Other bases turn the year fraction
                // into days, using 365 for basis 3 and 360 otherwise; a fraction of 0.25 at basis
                // 0 gives 90.
                if (basis == 1)
                    issueDays = settlement - issue;
                else
                {
                    issueDays = DaySpanAmount.ComputeYearFraction(ref state, issue, settlement, basis, use1904);
                    issueDays *= (basis == 3 ? 365 : 360);
                }
                // Rounds issueDays in place to a whole number before it feeds both ratios.
                global::MathHelper.RoundToDecimals(ref issueDays, 0);
                double total = issueDays + accruedDays;
                // With 90 issue days, 45 accrued days and a length of 180, Price is 0.5 and Yield
                // is 0.75.
                period.Price(issueDays / periodLength);
                period.Yield(total / periodLength);
            }
            else
            {
                double alpha = 0d;
                double yieldFraction = 0d;
                // couponStart begins 30 days before firstCoupon and is reset after each pass to 30
                // days before that pass's couponDate. couponStart + 30 therefore equals
                // firstCoupon on the first pass and the previous couponDate afterwards.
                int couponStart = firstCoupon - 30;
                for (int i = 0; i < periodCount; i++)
                {
                    double couponDate = CouponBoundaryHelper.Calculate(ref state, couponStart, firstCoupon, frequency, basis, use1904);
                    double length = CouponDayCount.Calculate(ref state, couponStart, firstCoupon, frequency, basis, use1904);
                    double priceDays = 0d;
                    double yieldDays = 0d;
                    // Price days accrue only for periods whose boundary lies before settlement.
                    if (couponDate < settlement)
                    {
                        // The bare else further down pairs with this couponDate <= issue test,
                        // because the inner chain ends in its own else. Boundaries on or before
                        // issue count days from issue: the AccruedDays result if couponStart + 30
                        // is on or before settlement, otherwise the days from issue to settlement.
                        // Later boundaries count the full length in the first case and
                        // ComputeDaysBeforeCoupon otherwise.
                        if (couponDate <= issue)
                            if (couponStart + 30 <= settlement)
                                priceDays = AccruedDays.Calculate(ref state, issue, firstCoupon, frequency, basis, use1904);
                            else if (basis == 1)
                                priceDays = settlement - issue;
                            else
                            {
                                priceDays = DaySpanAmount.ComputeYearFraction(ref state, issue, settlement, basis, use1904);
                                priceDays *= (basis == 3 ? 365 : 360);
                            }
                        else 
                            if (couponStart + 30 <= settlement)
                                priceDays = length;
                            else
                                priceDays = CleanPriceAmount.ComputeDaysBeforeCoupon(ref state, settlement, firstCoupon, frequency, basis, use1904);
                    }
                    // Yield days are counted on every pass: the full length once the boundary is
                    // on or after issue, otherwise the AccruedDays figure from issue.
                    if (couponDate >= issue)
                        yieldDays = length;
                    else
                        yieldDays = AccruedDays.Calculate(ref state, issue, firstCoupon, frequency, basis, use1904);
                    // Each pass adds its days as a fraction of that period's length. Two full
                    // periods plus half of one give 2.5.
                    alpha += priceDays / length;
                    yieldFraction += yieldDays / length;
                    couponStart = (int)couponDate - 30;
                }
                period.Yield(yieldFraction);
                period.Price(alpha);
                // couponStart is reused for a different value, the PreviousCouponDate result for
                // settlement. Its month distance to firstCoupon sets DaysAccrued with the same
                // period arithmetic. DaysAccrued is written only on this multi-period branch.
                couponStart = (int)PreviousCouponDate.Calculate(ref state, settlement, firstCoupon, frequency, basis, use1904);
                DateHelper previousCouponDate = new DateHelper();
                previousCouponDate.SetSerial(couponStart, use1904);
                period.DaysAccrued((12 * (firstCouponDate.Year() - previousCouponDate.Year()) + (firstCouponDate.Month() - previousCouponDate.Month())) * frequency / 12);
            }
            // Both branches record periodCount and return true. The return value reflects only the
            // first check, so errors raised by later helper calls stay in state for the caller.
            period.CouponCount(periodCount);
            return true;
        }

        /// <summary>
        /// Subclasses compute the bond result from three numbers and a BondPeriod, the type the two
        /// fill methods populate. Passing it by ref avoids copying the struct.
        /// </summary>
        internal abstract double CalculateBondValue(ref CalcEngine.EvalState state, double first, double second, double third, ref BondPeriod period);
    }
}
