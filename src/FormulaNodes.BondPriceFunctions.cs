internal partial class FormulaNodes {
    internal abstract partial class BaseFinanceFunction : FormulaNodes.BondFunctionBase {
        /// <summary>
        /// Walks coupon periods back from maturity, starting at the boundary before issue. Each
        /// period adds its fraction to the price, yield and accrued totals stored in period. It
        /// returns false, with the error already set in state, when no valid starting coupon date
        /// exists. Later periods are skipped if a helper raises an error part-way, because each
        /// date computation can set state.
        /// </summary>
        internal bool AccumulateAccrual(ref CalcEngine.EvalState state, int settlement, int maturity, int issue, int frequency, int basis, ref FormulaNodes.BondPeriod period) {
            period.Basis(frequency);
            bool use1904 = Is1904System();
            int couponDate = (int)FormulaNodes.CouponBoundaryHelper.Calculate(ref state, issue, maturity, frequency, basis, use1904);
            // A non-positive serial date cannot be a coupon date, so it is reported as a numeric
            // error instead of being used for month arithmetic.
            if (couponDate <= 0) {
                state.set_Error(SpreadsheetGear.ValueError.Num);
            }
            if (state.HasError()) {
                return false;
            }
            DateHelper maturityParts;
            maturityParts = default(DateHelper);
            maturityParts.SetSerial(maturity, use1904);
            DateHelper couponParts;
            couponParts = default(DateHelper);
            couponParts.SetSerial(couponDate, use1904);
            // The whole-month gap between the first boundary and maturity is scaled to periods,
            // with integer division truncating. For example, an 18-month gap at frequency 2 gives
            // 18*2/12 = 3 periods. Partial periods are dropped here.
            int periodCount = (12 * (maturityParts.Year() - couponParts.Year()) + (maturityParts.Month() - couponParts.Month())) * frequency / 12;
            period.CouponCount(periodCount);
            double priceSum = 0d;
            double yieldSum = 0d;
            double accruedSum = 0d;
            for (int i = 0; i < periodCount; i++) {
                int nextDate = (int)FormulaNodes.PreviousCouponDate.Calculate(ref state, couponDate, maturity, frequency, basis, use1904);
                double periodLength = FormulaNodes.CouponDayCount.Calculate(ref state, couponDate, maturity, frequency, basis, use1904);
                double pricePart = 0d;
                double yieldPart = 0d;
                double accruedPart = 0d;
                // This period ended on or before settlement, so it is fully accrued. Only the part
                // after issue counts when issue falls inside it.
                if (nextDate <= settlement) {
                    if (issue <= couponDate) {
                        pricePart = periodLength;
                        yieldPart = periodLength;
                    } else {
                        pricePart = FormulaNodes.AccruedDays.Calculate(ref state, issue, maturity, frequency, basis, use1904);
                        yieldPart = pricePart;
                    }
                } else if (nextDate <= maturity) {
                    // Settlement falls inside this period. The accrued part runs from settlement,
                    // and the price part counts days before the coupon. Both are measured from
                    // issue when issue is later than the period start.
                    if (couponDate < settlement) {
                        accruedPart = FormulaNodes.AccruedDays.Calculate(ref state, settlement, maturity, frequency, basis, use1904);
                        if (couponDate < issue) {
                            yieldPart = FormulaNodes.AccruedDays.Calculate(ref state, issue, maturity, frequency, basis, use1904);
                            pricePart = FormulaNodes.CleanPriceAmount.ComputeDaysBeforeCoupon(ref state, settlement, maturity, frequency, basis, use1904) - FormulaNodes.CleanPriceAmount.ComputeDaysBeforeCoupon(ref state, issue, maturity, frequency, basis, use1904);
                        } else {
                            yieldPart = periodLength;
                            pricePart = FormulaNodes.CleanPriceAmount.ComputeDaysBeforeCoupon(ref state, settlement, maturity, frequency, basis, use1904);
                        }
                    } else {
                        yieldPart = periodLength;
                        accruedPart = periodLength;
                    }
                }
                // Each part is normalised by its own period length. The sums are therefore in
                // coupon periods, not days. A zero periodLength would make these Infinity or NaN.
                priceSum += pricePart / periodLength;
                yieldSum += yieldPart / periodLength;
                accruedSum += accruedPart / periodLength;
                couponDate = nextDate;
            }
            period.Yield(yieldSum);
            period.Price(priceSum);
            period.AccruedInterest(accruedSum);
            return true;
        }
        /// <summary>
        /// Solves for the yield that reproduces the given price, using secant steps on
        /// CalculateBondValue. The search starts from the bracket [0, ±0.1], with yield 0 priced as
        /// basePrice. The loop runs at most 100 times. When it ends without converging, the last
        /// estimate is returned, and the caller's ValidateNumber decides whether that result is
        /// usable.
        /// </summary>
        internal double SolveYield(ref CalcEngine.EvalState state, double rate, double price, double redemption, ref FormulaNodes.BondPeriod period) {
            double basePrice = CalculateBondValue(ref state, rate, 0d, redemption, ref period);
            // A price above the zero-yield price can only come from a negative yield, so the
            // second probe goes to -0.1. Otherwise it goes to +0.1. Every branch in the loop
            // mirrors on this flag, so changing the sign rule changes which side the search is
            // allowed to walk.
            bool rising = price > basePrice;
            double lowYield = 0d;
            double lowPrice = basePrice;
            double highYield = rising ? -0.1 : 0.1;
            double highPrice = CalculateBondValue(ref state, rate, highYield, redemption, ref period);
            double yieldRate = 0d;
            int remaining = 100;
            while (remaining-- > 0) {
                // This is the secant interpolation. For example, with lowYield 0, lowPrice 110,
                // highYield 0.1, highPrice 90 and price 100, it gives 0 + (100-110)/(90-110)*0.1 =
                // 0.05. If highPrice equals lowPrice the division yields Infinity or NaN. The
                // convergence check at the end of the loop exits before that happens again.
                yieldRate = lowYield + (price - lowPrice) / (highPrice - lowPrice) * (highYield - lowYield);
                if (rising) {
                    if (yieldRate < highYield) {
                        lowPrice = highPrice;
                        lowYield = highYield;
                        highPrice = CalculateBondValue(ref state, rate, highYield = yieldRate, redemption, ref period);
                        // Deep negative yields can make the discount factors blow up. A price over
                        // 20 times the target, or one that is not finite, triggers a bisection
                        // back toward lowYield.
                        if (highPrice > 20d * price || double.IsInfinity(highPrice) || double.IsNaN(highPrice)) {
                            // Up to 10 halvings are tried, stopping once the price is within 5
                            // times the target and finite. If the price is still Infinity or NaN
                            // after that, the solve gives up with NaN.
                            for (int attempt = 0; attempt < 10; attempt++) {
                                if (!(highPrice > 5d * price) && !double.IsInfinity(highPrice) && !double.IsNaN(highPrice)) {
                                    break;
                                }
                                yieldRate = highYield + 0.5 * (lowYield - highYield);
                                highPrice = CalculateBondValue(ref state, rate, highYield = yieldRate, redemption, ref period);
                            }
                            if (double.IsInfinity(highPrice) || double.IsNaN(highPrice)) {
                                return double.NaN;
                            }
                        }
                    } else if (yieldRate < lowYield + 0.8 * (highYield - lowYield)) {
                        lowPrice = CalculateBondValue(ref state, rate, lowYield = yieldRate, redemption, ref period);
                    } else if (yieldRate < lowYield) {
                        highPrice = CalculateBondValue(ref state, rate, highYield = yieldRate, redemption, ref period);
                    } else {
                        highPrice = lowPrice;
                        highYield = lowYield;
                        // If the estimate overshoots past lowYield, the old low becomes the high
                        // end. A non-negative estimate is snapped back to the known anchor at
                        // yield 0 (basePrice) so the search stays on the negative side.
                        if (yieldRate >= 0d) {
                            yieldRate = 0d;
                            lowYield = 0d;
                            lowPrice = basePrice;
                        } else {
                            lowPrice = CalculateBondValue(ref state, rate, lowYield = yieldRate, redemption, ref period);
                        }
                    }
                } else if (yieldRate > highYield) {
                    lowPrice = highPrice;
                    lowYield = highYield;
                    highPrice = CalculateBondValue(ref state, rate, highYield = yieldRate, redemption, ref period);
                } else if (yieldRate > lowYield + 0.8 * (highYield - lowYield)) {
                    lowPrice = CalculateBondValue(ref state, rate, lowYield = yieldRate, redemption, ref period);
                } else if (yieldRate > lowYield) {
                    highPrice = CalculateBondValue(ref state, rate, highYield = yieldRate, redemption, ref period);
                } else {
                    highPrice = lowPrice;
                    highYield = lowYield;
                    // A non-positive estimate is pulled back to the yield-0 anchor so the
                    // positive-side search never crosses zero.
                    if (yieldRate <= 0d) {
                        yieldRate = 0d;
                        lowYield = 0d;
                        lowPrice = basePrice;
                    } else {
                        lowPrice = CalculateBondValue(ref state, rate, lowYield = yieldRate, redemption, ref period);
                    }
                }
                // The loop stops when the two bracket prices agree to a relative 1e-14. It also
                // stops when either price reaches zero, since a zero lowPrice would make the
                // relative test meaningless, and equal bracket prices would make the next secant
                // step divide by zero.
                if (System.Math.Abs(lowPrice - highPrice) <= System.Math.Abs(1e-14 * lowPrice) || System.Math.Abs(lowPrice) < 1e-14 || highPrice == 0d) {
                    break;
                }
            }
            return yieldRate;
        }
    }
    internal class PeriodicPriceFunction : FormulaNodes.BaseFinanceFunction {
        internal PeriodicPriceFunction(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode parent, bool flag) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, parent, flag) {
        }
        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
            writer.SetNumber(ReadDouble(ref state));
        }
        internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink) {
            // Accepts 6 or 7 arguments, and basis defaults to 0 when the seventh is omitted. The
            // argument order must match EvaluatePrice's parameter list.
            if (CheckCountRange(ref state, 6, 7) && !state.HasError()) {
                sink.SetNumber(EvaluatePrice(ref state, CountCellsValue(ref state, state.get_Slots()[index]), CountCellsValue(ref state, state.get_Slots()[index + 1]), EvaluateNumber(ref state, state.get_Slots()[index + 2]), EvaluateNumber(ref state, state.get_Slots()[index + 3]), EvaluateNumber(ref state, state.get_Slots()[index + 4]), CountCellsValue(ref state, state.get_Slots()[index + 5]), ArgumentCount() == 7 ? CountCellsValue(ref state, state.get_Slots()[index + 6]) : 0));
            }
        }
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot) {
            if (CheckCountRange(ref state, 6, 7)) {
                if (!state.HasError()) {
                    slot.StoreNumberValue(ref state, EvaluatePrice(ref state, CountValues(ref state, arguments[0]), CountValues(ref state, arguments[1]), EvaluateValue(ref state, arguments[2]), EvaluateValue(ref state, arguments[3]), EvaluateValue(ref state, arguments[4]), CountValues(ref state, arguments[5]), ArgumentCount() == 7 ? CountValues(ref state, arguments[6]) : 0));
                    return;
                }
                state.WriteResult(ref slot);
                return;
            }
            state.WriteResult(ref slot);
        }
        internal override double ReadDouble(ref CalcEngine.EvalState state) {
            if (CheckCountRange(ref state, 6, 7)) {
                return EvaluatePrice(ref state, CountValues(ref state, arguments[0]), CountValues(ref state, arguments[1]), EvaluateValue(ref state, arguments[2]), EvaluateValue(ref state, arguments[3]), EvaluateValue(ref state, arguments[4]), CountValues(ref state, arguments[5]), ArgumentCount() == 7 ? CountValues(ref state, arguments[6]) : 0);
            }
            return 0d;
        }
        internal double EvaluatePrice(ref CalcEngine.EvalState state, int settlement, int maturity, double rate, double yieldRate, double redemption, int frequency, int basis) {
            if (!state.HasError()) {
                bool use1904 = Is1904System();
                // Frequency must be 1, 2 or 4, and basis must be in 0..4. Settlement must precede
                // maturity, redemption must be positive and rate non-negative. Any violation gives
                // a numeric error and a return of 0.
                if (DateHelper.IsValidSerial(settlement, use1904) && DateHelper.IsValidSerial(maturity, use1904) && settlement < maturity && !(rate < 0d) && !(redemption <= 0d) && frequency >= 1 && frequency <= 4 && frequency != 3 && basis >= 0 && basis <= 4) {
                    FormulaNodes.BondPeriod period;
                    period = default(FormulaNodes.BondPeriod);
                    if (FillFirstPeriod(ref state, settlement, maturity, frequency, basis, ref period)) {
                        double result = CalculateBondValue(ref state, rate, yieldRate, redemption, ref period);
                        return state.ValidateNumber(result);
                    }
                    state.set_Error(SpreadsheetGear.ValueError.Num);
                } else {
                    state.set_Error(SpreadsheetGear.ValueError.Num);
                }
            }
            return 0d;
        }
        /// <summary>
        /// Prices a bond from the per-period coupon and yield. Two or fewer remaining periods use
        /// the simple-interest form instead of compound discounting.
        /// </summary>
        internal static double CalculatePrice(ref CalcEngine.EvalState state, double rate, double yieldRate, double redemption, ref FormulaNodes.BondPeriod period) {
            double total = 0d;
            int index;
            double couponRate = rate / period.Basis();
            double periodYield = yieldRate / period.Basis();
            // With more than one period left, each coupon is discounted at its whole-period index
            // plus the fractional offset held in AccruedInterest. Redemption is discounted at the
            // last index. The accrued coupon is then subtracted to give a clean price.
            if (period.DaysToSettlement() > 1) {
                for (index = 0; index < period.DaysToSettlement(); index++) {
                    total += 100d * couponRate / global::MathHelper.Power(1d + periodYield, index + period.AccruedInterest());
                }
                total += redemption / global::MathHelper.Power(1d + periodYield, period.DaysToSettlement() - 1 + period.AccruedInterest()) - 100d * couponRate * period.Price();
            } else {
                // With a single period left, the formula discounts linearly over AccruedInterest
                // periods instead of compounding.
                total = (redemption + 100d * rate / period.Basis()) / (1d + period.AccruedInterest() * yieldRate / period.Basis()) - period.Price() * 100d * rate / period.Basis();
            }
            return total;
        }
        internal override double CalculateBondValue(ref CalcEngine.EvalState state, double rate, double yieldRate, double redemption, ref FormulaNodes.BondPeriod period) {
            return CalculatePrice(ref state, rate, yieldRate, redemption, ref period);
        }
    }
    internal class OddFirstPriceFunction : FormulaNodes.BaseFinanceFunction {
        internal OddFirstPriceFunction(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode parent, bool flag) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, parent, flag) {
        }
        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
            writer.SetNumber(ReadDouble(ref state));
        }
        internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink) {
            if (CheckCountRange(ref state, 6, 7) && !state.HasError()) {
                sink.SetNumber(EvaluateOddFirstPrice(ref state, CountCellsValue(ref state, state.get_Slots()[index]), CountCellsValue(ref state, state.get_Slots()[index + 1]), EvaluateNumber(ref state, state.get_Slots()[index + 2]), EvaluateNumber(ref state, state.get_Slots()[index + 3]), EvaluateNumber(ref state, state.get_Slots()[index + 4]), CountCellsValue(ref state, state.get_Slots()[index + 5]), ArgumentCount() == 7 ? CountCellsValue(ref state, state.get_Slots()[index + 6]) : 0));
            }
        }
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot) {
            if (CheckCountRange(ref state, 6, 7)) {
                if (!state.HasError()) {
                    slot.StoreNumberValue(ref state, EvaluateOddFirstPrice(ref state, CountValues(ref state, arguments[0]), CountValues(ref state, arguments[1]), EvaluateValue(ref state, arguments[2]), EvaluateValue(ref state, arguments[3]), EvaluateValue(ref state, arguments[4]), CountValues(ref state, arguments[5]), ArgumentCount() == 7 ? CountValues(ref state, arguments[6]) : 0));
                    return;
                }
                state.WriteResult(ref slot);
                return;
            }
            state.WriteResult(ref slot);
        }
        internal override double ReadDouble(ref CalcEngine.EvalState state) {
            if (CheckCountRange(ref state, 6, 7)) {
                return EvaluateOddFirstPrice(ref state, CountValues(ref state, arguments[0]), CountValues(ref state, arguments[1]), EvaluateValue(ref state, arguments[2]), EvaluateValue(ref state, arguments[3]), EvaluateValue(ref state, arguments[4]), CountValues(ref state, arguments[5]), ArgumentCount() == 7 ? CountValues(ref state, arguments[6]) : 0);
            }
            return 0d;
        }
        internal double EvaluateOddFirstPrice(ref CalcEngine.EvalState state, int settlement, int maturity, double rate, double price, double redemption, int frequency, int basis) {
            if (!state.HasError()) {
                bool use1904 = Is1904System();
                if (DateHelper.IsValidSerial(settlement, use1904) && DateHelper.IsValidSerial(maturity, use1904) && settlement < maturity && !(rate < 0d) && !(redemption <= 0d) && !(price <= 0d) && frequency >= 1 && frequency <= 4 && frequency != 3 && basis >= 0 && basis <= 4) {
                    FormulaNodes.BondPeriod period;
                    period = default(FormulaNodes.BondPeriod);
                    if (FillFirstPeriod(ref state, settlement, maturity, frequency, basis, ref period)) {
                        double result = 0d;
                        // With at most one period left, yield has a closed form from the
                        // simple-interest price, so no iterative solve is needed. For any longer
                        // schedule the value comes from SolveYield.
                        if (period.DaysToSettlement() <= 1) {
                            double couponRate = rate / period.Basis();
                            // The numbers are scaled to a per-100 basis so that price and
                            // redemption combine with the per-period coupon fraction.
                            result = (redemption / 100d + couponRate - (price / 100d + period.Price() * couponRate)) * (frequency / period.AccruedInterest()) / (price / 100d + period.Price() * couponRate);
                        } else {
                            result = SolveYield(ref state, rate, price, redemption, ref period);
                        }
                        return state.ValidateNumber(result);
                    }
                    state.set_Error(SpreadsheetGear.ValueError.Num);
                } else {
                    state.set_Error(SpreadsheetGear.ValueError.Num);
                }
            }
            return 0d;
        }
        internal override double CalculateBondValue(ref CalcEngine.EvalState state, double rate, double yieldRate, double redemption, ref FormulaNodes.BondPeriod period) {
            return FormulaNodes.PeriodicPriceFunction.CalculatePrice(ref state, rate, yieldRate, redemption, ref period);
        }
    }
    internal class OddLastPriceFunction : FormulaNodes.BaseFinanceFunction {
        internal OddLastPriceFunction(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode parent, bool flag) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, parent, flag) {
        }
        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
            writer.SetNumber(ReadDouble(ref state));
        }
        internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink) {
            // Accepts 8 or 9 arguments, with basis defaulting to 0. The dates come first, followed
            // by the numeric values and then frequency.
            if (CheckCountRange(ref state, 8, 9) && !state.HasError()) {
                sink.SetNumber(EvaluateOddLastPrice(ref state, CountCellsValue(ref state, state.get_Slots()[index]), CountCellsValue(ref state, state.get_Slots()[index + 1]), CountCellsValue(ref state, state.get_Slots()[index + 2]), CountCellsValue(ref state, state.get_Slots()[index + 3]), EvaluateNumber(ref state, state.get_Slots()[index + 4]), EvaluateNumber(ref state, state.get_Slots()[index + 5]), EvaluateNumber(ref state, state.get_Slots()[index + 6]), CountCellsValue(ref state, state.get_Slots()[index + 7]), ArgumentCount() == 9 ? CountCellsValue(ref state, state.get_Slots()[index + 8]) : 0));
            }
        }
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot) {
            if (CheckCountRange(ref state, 8, 9)) {
                if (!state.HasError()) {
                    slot.StoreNumberValue(ref state, EvaluateOddLastPrice(ref state, CountValues(ref state, arguments[0]), CountValues(ref state, arguments[1]), CountValues(ref state, arguments[2]), CountValues(ref state, arguments[3]), EvaluateValue(ref state, arguments[4]), EvaluateValue(ref state, arguments[5]), EvaluateValue(ref state, arguments[6]), CountValues(ref state, arguments[7]), ArgumentCount() == 9 ? CountValues(ref state, arguments[8]) : 0));
                    return;
                }
                state.WriteResult(ref slot);
                return;
            }
            state.WriteResult(ref slot);
        }
        internal override double ReadDouble(ref CalcEngine.EvalState state) {
            if (CheckCountRange(ref state, 8, 9)) {
                return EvaluateOddLastPrice(ref state, CountValues(ref state, arguments[0]), CountValues(ref state, arguments[1]), CountValues(ref state, arguments[2]), CountValues(ref state, arguments[3]), EvaluateValue(ref state, arguments[4]), EvaluateValue(ref state, arguments[5]), EvaluateValue(ref state, arguments[6]), CountValues(ref state, arguments[7]), ArgumentCount() == 9 ? CountValues(ref state, arguments[8]) : 0);
            }
            return 0d;
        }
        internal double EvaluateOddLastPrice(ref CalcEngine.EvalState state, int settlement, int maturity, int issue, int firstCoupon, double rate, double yieldRate, double redemption, int frequency, int basis) {
            if (!state.HasError()) {
                bool use1904 = Is1904System();
                // The dates must satisfy issue < settlement < firstCoupon < maturity. This strict
                // order is what FillPeriodSchedule relies on to build the odd period.
                if (DateHelper.IsValidSerial(settlement, use1904) && DateHelper.IsValidSerial(maturity, use1904) && DateHelper.IsValidSerial(issue, use1904) && DateHelper.IsValidSerial(firstCoupon, use1904) && issue < settlement && settlement < firstCoupon && firstCoupon < maturity && !(rate < 0d) && !(redemption <= 0d) && frequency >= 1 && frequency <= 4 && frequency != 3 && basis >= 0 && basis <= 4) {
                    FormulaNodes.BondPeriod period;
                    period = default(FormulaNodes.BondPeriod);
                    if (FillPeriodSchedule(ref state, settlement, maturity, issue, firstCoupon, frequency, basis, ref period)) {
                        double result = CalculateBondValue(ref state, rate, yieldRate, redemption, ref period);
                        return state.ValidateNumber(result);
                    }
                    state.set_Error(SpreadsheetGear.ValueError.Num);
                } else {
                    state.set_Error(SpreadsheetGear.ValueError.Num);
                }
            }
            return 0d;
        }
        internal static double CalculateOddLastPrice(ref CalcEngine.EvalState state, double rate, double yieldRate, double redemption, ref FormulaNodes.BondPeriod period) {
            double total = 0d;
            int index;
            double couponRate = rate / period.Basis();
            double periodYield = yieldRate / period.Basis();
            // For a single coupon period the exponent is only the whole index plus the fractional
            // offset. With several periods, DaysAccrued is added so the odd period is discounted
            // first.
            if (period.CouponCount() == 1) {
                index = 1;
                for (; index <= period.DaysToSettlement(); index++) {
                    total += 100d * couponRate / global::MathHelper.Power(1d + periodYield, index + period.AccruedInterest());
                }
                // The odd-period coupon is weighted by Yield and discounted at the fractional
                // offset alone. The accrued coupon weighted by Price is then removed.
                total += redemption / global::MathHelper.Power(1d + periodYield, period.DaysToSettlement() + period.AccruedInterest()) + 100d * couponRate * period.Yield() / global::MathHelper.Power(1d + periodYield, period.AccruedInterest()) - 100d * couponRate * period.Price();
            } else {
                index = 1;
                for (; index <= period.DaysToSettlement(); index++) {
                    total += 100d * couponRate / global::MathHelper.Power(1d + periodYield, index + period.DaysAccrued() + period.AccruedInterest());
                }
                total += redemption / global::MathHelper.Power(1d + periodYield, period.DaysToSettlement() + period.DaysAccrued() + period.AccruedInterest()) + 100d * couponRate * period.Yield() / global::MathHelper.Power(1d + periodYield, period.DaysAccrued() + period.AccruedInterest()) - 100d * couponRate * period.Price();
            }
            return total;
        }
        internal override double CalculateBondValue(ref CalcEngine.EvalState state, double rate, double yieldRate, double redemption, ref FormulaNodes.BondPeriod period) {
            return CalculateOddLastPrice(ref state, rate, yieldRate, redemption, ref period);
        }
    }
    internal class OddLastYieldFunction : FormulaNodes.BaseFinanceFunction {
        internal OddLastYieldFunction(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode parent, bool flag) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, parent, flag) {
        }
        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
            writer.SetNumber(ReadDouble(ref state));
        }
        internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink) {
            if (CheckCountRange(ref state, 8, 9) && !state.HasError()) {
                sink.SetNumber(EvaluateOddLastYield(ref state, CountCellsValue(ref state, state.get_Slots()[index]), CountCellsValue(ref state, state.get_Slots()[index + 1]), CountCellsValue(ref state, state.get_Slots()[index + 2]), CountCellsValue(ref state, state.get_Slots()[index + 3]), EvaluateNumber(ref state, state.get_Slots()[index + 4]), EvaluateNumber(ref state, state.get_Slots()[index + 5]), EvaluateNumber(ref state, state.get_Slots()[index + 6]), CountCellsValue(ref state, state.get_Slots()[index + 7]), ArgumentCount() == 9 ? CountCellsValue(ref state, state.get_Slots()[index + 8]) : 0));
            }
        }
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot) {
            if (CheckCountRange(ref state, 8, 9)) {
                if (!state.HasError()) {
                    slot.StoreNumberValue(ref state, EvaluateOddLastYield(ref state, CountValues(ref state, arguments[0]), CountValues(ref state, arguments[1]), CountValues(ref state, arguments[2]), CountValues(ref state, arguments[3]), EvaluateValue(ref state, arguments[4]), EvaluateValue(ref state, arguments[5]), EvaluateValue(ref state, arguments[6]), CountValues(ref state, arguments[7]), ArgumentCount() == 9 ? CountValues(ref state, arguments[8]) : 0));
                    return;
                }
                state.WriteResult(ref slot);
                return;
            }
            state.WriteResult(ref slot);
        }
        internal override double ReadDouble(ref CalcEngine.EvalState state) {
            if (CheckCountRange(ref state, 8, 9)) {
                return EvaluateOddLastYield(ref state, CountValues(ref state, arguments[0]), CountValues(ref state, arguments[1]), CountValues(ref state, arguments[2]), CountValues(ref state, arguments[3]), EvaluateValue(ref state, arguments[4]), EvaluateValue(ref state, arguments[5]), EvaluateValue(ref state, arguments[6]), CountValues(ref state, arguments[7]), ArgumentCount() == 9 ? CountValues(ref state, arguments[8]) : 0);
            }
            return 0d;
        }
        internal double EvaluateOddLastYield(ref CalcEngine.EvalState state, int settlement, int maturity, int issue, int firstCoupon, double rate, double price, double redemption, int frequency, int basis) {
            if (!state.HasError()) {
                bool use1904 = Is1904System();
                // Price must be positive here as well, since the solver compares it against
                // multiples of the computed price and divides by it in the convergence test.
                if (DateHelper.IsValidSerial(settlement, use1904) && DateHelper.IsValidSerial(maturity, use1904) && DateHelper.IsValidSerial(issue, use1904) && DateHelper.IsValidSerial(firstCoupon, use1904) && issue < settlement && settlement < firstCoupon && firstCoupon < maturity && !(rate < 0d) && !(redemption <= 0d) && !(price <= 0d) && frequency >= 1 && frequency <= 4 && frequency != 3 && basis >= 0 && basis <= 4) {
                    FormulaNodes.BondPeriod period;
                    period = default(FormulaNodes.BondPeriod);
                    if (FillPeriodSchedule(ref state, settlement, maturity, issue, firstCoupon, frequency, basis, ref period)) {
                        double result = 0d;
                        result = SolveYield(ref state, rate, price, redemption, ref period);
                        return state.ValidateNumber(result);
                    }
                    state.set_Error(SpreadsheetGear.ValueError.Num);
                } else {
                    state.set_Error(SpreadsheetGear.ValueError.Num);
                }
            }
            return 0d;
        }
        internal override double CalculateBondValue(ref CalcEngine.EvalState state, double rate, double yieldRate, double redemption, ref FormulaNodes.BondPeriod period) {
            return FormulaNodes.OddLastPriceFunction.CalculateOddLastPrice(ref state, rate, yieldRate, redemption, ref period);
        }
    }
    internal class SecurityFunctions : FormulaNodes.BaseFinanceFunction {
        internal SecurityFunctions(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode parent, bool flag) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, parent, flag) {
        }
        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
            writer.SetNumber(ReadDouble(ref state));
        }
        internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink) {
            // Accepts 7 or 8 arguments, with basis defaulting to 0.
            if (CheckCountRange(ref state, 7, 8) && !state.HasError()) {
                sink.SetNumber(EvaluateSingleYield(ref state, CountCellsValue(ref state, state.get_Slots()[index]), CountCellsValue(ref state, state.get_Slots()[index + 1]), CountCellsValue(ref state, state.get_Slots()[index + 2]), EvaluateNumber(ref state, state.get_Slots()[index + 3]), EvaluateNumber(ref state, state.get_Slots()[index + 4]), EvaluateNumber(ref state, state.get_Slots()[index + 5]), CountCellsValue(ref state, state.get_Slots()[index + 6]), ArgumentCount() == 8 ? CountCellsValue(ref state, state.get_Slots()[index + 7]) : 0));
            }
        }
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot) {
            if (CheckCountRange(ref state, 7, 8)) {
                if (!state.HasError()) {
                    slot.StoreNumberValue(ref state, EvaluateSingleYield(ref state, CountValues(ref state, arguments[0]), CountValues(ref state, arguments[1]), CountValues(ref state, arguments[2]), EvaluateValue(ref state, arguments[3]), EvaluateValue(ref state, arguments[4]), EvaluateValue(ref state, arguments[5]), CountValues(ref state, arguments[6]), ArgumentCount() == 8 ? CountValues(ref state, arguments[7]) : 0));
                    return;
                }
                state.WriteResult(ref slot);
                return;
            }
            state.WriteResult(ref slot);
        }
        internal override double ReadDouble(ref CalcEngine.EvalState state) {
            if (CheckCountRange(ref state, 7, 8)) {
                return EvaluateSingleYield(ref state, CountValues(ref state, arguments[0]), CountValues(ref state, arguments[1]), CountValues(ref state, arguments[2]), EvaluateValue(ref state, arguments[3]), EvaluateValue(ref state, arguments[4]), EvaluateValue(ref state, arguments[5]), CountValues(ref state, arguments[6]), ArgumentCount() == 8 ? CountValues(ref state, arguments[7]) : 0);
            }
            return 0d;
        }
        internal double EvaluateSingleYield(ref CalcEngine.EvalState state, int settlement, int maturity, int lastCoupon, double rate, double yieldRate, double redemption, int frequency, int basis) {
            if (!state.HasError()) {
                bool use1904 = Is1904System();
                // Yield must be strictly positive here, and lastCoupon must precede settlement,
                // which must precede maturity. AccumulateAccrual receives lastCoupon in place of
                // the issue date.
                if (DateHelper.IsValidSerial(settlement, use1904) && DateHelper.IsValidSerial(maturity, use1904) && DateHelper.IsValidSerial(lastCoupon, use1904) && lastCoupon < settlement && settlement < maturity && !(rate < 0d) && !(yieldRate <= 0d) && !(redemption <= 0d) && frequency >= 1 && frequency <= 4 && frequency != 3 && basis >= 0 && basis <= 4) {
                    FormulaNodes.BondPeriod period;
                    period = default(FormulaNodes.BondPeriod);
                    if (AccumulateAccrual(ref state, settlement, maturity, lastCoupon, frequency, basis, ref period)) {
                        double result = CalculateBondValue(ref state, rate, yieldRate, redemption, ref period);
                        return state.ValidateNumber(result);
                    }
                    state.set_Error(SpreadsheetGear.ValueError.Num);
                } else {
                    state.set_Error(SpreadsheetGear.ValueError.Num);
                }
            }
            return 0d;
        }
        /// <summary>
        /// This is a closed-form, single-period result. The yieldRate argument is used as the clean
        /// price, so dirtyPrice adds the accrued coupon to it. The result is annualised by
        /// Basis/AccruedInterest, and an AccruedInterest of 0 would divide by zero.
        /// </summary>
        internal static double CalculateSingleYield(ref CalcEngine.EvalState state, double rate, double yieldRate, double redemption, ref FormulaNodes.BondPeriod period) {
            // With both rate and yield at zero, a tiny coupon is substituted so the expression
            // stays defined.
            if (rate == 0d && yieldRate == 0d) {
                rate = 1e-05;
            }
            double coupon = 100d * rate / period.Basis();
            double dirtyPrice = yieldRate + period.Price() * coupon;
            return (redemption + period.Yield() * coupon - dirtyPrice) / dirtyPrice * (period.Basis() / period.AccruedInterest());
        }
        internal override double CalculateBondValue(ref CalcEngine.EvalState state, double rate, double yieldRate, double redemption, ref FormulaNodes.BondPeriod period) {
            return CalculateSingleYield(ref state, rate, yieldRate, redemption, ref period);
        }
    }
    internal partial class BondYieldFunction : FormulaNodes.BaseFinanceFunction {
        internal BondYieldFunction(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode parent, bool flag) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, parent, flag) {
        }
        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
            writer.SetNumber(ReadDouble(ref state));
        }
        internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink) {
            if (CheckCountRange(ref state, 7, 8) && !state.HasError()) {
                sink.SetNumber(ComputeBondYield(ref state, CountCellsValue(ref state, state.get_Slots()[index]), CountCellsValue(ref state, state.get_Slots()[index + 1]), CountCellsValue(ref state, state.get_Slots()[index + 2]), EvaluateNumber(ref state, state.get_Slots()[index + 3]), EvaluateNumber(ref state, state.get_Slots()[index + 4]), EvaluateNumber(ref state, state.get_Slots()[index + 5]), CountCellsValue(ref state, state.get_Slots()[index + 6]), ArgumentCount() == 8 ? CountCellsValue(ref state, state.get_Slots()[index + 7]) : 0));
            }
        }
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot) {
            if (CheckCountRange(ref state, 7, 8)) {
                if (!state.HasError()) {
                    slot.StoreNumberValue(ref state, ComputeBondYield(ref state, CountValues(ref state, arguments[0]), CountValues(ref state, arguments[1]), CountValues(ref state, arguments[2]), EvaluateValue(ref state, arguments[3]), EvaluateValue(ref state, arguments[4]), EvaluateValue(ref state, arguments[5]), CountValues(ref state, arguments[6]), ArgumentCount() == 8 ? CountValues(ref state, arguments[7]) : 0));
                    return;
                }
                state.WriteResult(ref slot);
                return;
            }
            state.WriteResult(ref slot);
        }
        internal override double ReadDouble(ref CalcEngine.EvalState state) {
            if (CheckCountRange(ref state, 7, 8)) {
                return ComputeBondYield(ref state, CountValues(ref state, arguments[0]), CountValues(ref state, arguments[1]), CountValues(ref state, arguments[2]), EvaluateValue(ref state, arguments[3]), EvaluateValue(ref state, arguments[4]), EvaluateValue(ref state, arguments[5]), CountValues(ref state, arguments[6]), ArgumentCount() == 8 ? CountValues(ref state, arguments[7]) : 0);
            }
            return 0d;
        }
    }
}
