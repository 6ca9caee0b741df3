/*
 * Evaluates worksheet finance functions for discounted and interest-at-maturity securities and for
 * bond duration. Each class follows one pattern: its entry points gather positional arguments,
 * check the argument count, and call a private compute method. That method validates date serials,
 * date order, signs and the basis range, turns dates into year fractions through
 * DaySpanAmount.ComputeYearFraction, applies a closed formula and passes the result through
 * data.ValidateNumber. The ref CalcEngine.EvalState is the one piece of shared state: errors
 * raised while reading arguments stay in it, every compute step checks HasError first, and
 * failures set ValueError.Num and return 0. CompoundPresentValue reuses the static duration
 * routine from CompoundInterestRate.
 */
using Microsoft.Win32;
using SpreadsheetGear;

internal partial class FormulaNodes
{
    #region Class BondYieldFunction

    internal partial class BondYieldFunction : BaseFinanceFunction
    {
        #region Methods

        /// <summary>
        /// Checks the inputs, fills a BondPeriod from the dates through AccumulateAccrual, then
        /// hands the period to SolveYield for the yield. On any failure it returns 0 and leaves the
        /// error in data, so callers must test data rather than the returned value.
        /// </summary>
        internal double ComputeBondYield(ref CalcEngine.EvalState data, int settlement, int maturity, int issue, double rate, double price, double redemption, int frequency, int basis)
        {
            // An error already in data, such as one from evaluating an argument, is kept as it is;
            // the method then returns 0 without doing any checks.
            if (!data.HasError())
            {
                // The date system is read once, so every date check and later call within this
                // evaluation uses the same system.
                bool use1904 = Is1904System();
                // Each date must pass DateHelper.IsValidSerial for the active date system. The dates
                // must run strictly issue < settlement < maturity. Rate may be zero but redemption
                // must be positive. Frequency may only be 1, 2 or 4 (3 is rejected explicitly),
                // and basis must be 0 to 4.
                if (DateHelper.IsValidSerial(settlement, use1904) && DateHelper.IsValidSerial(maturity, use1904) && DateHelper.IsValidSerial(issue, use1904) && issue < settlement && settlement < maturity && !(rate < 0d) && !(redemption <= 0d) && frequency >= 1 && frequency <= 4 && frequency != 3 && basis >= 0 && basis <= 4)
                {
                    // The period starts empty and is filled through ref by AccumulateAccrual;
                    // SolveYield then reads the same struct, so these two calls must stay in this
                    // order.
                    BondPeriod period = default(BondPeriod);
                    // A false return means the accrual schedule could not be built for these
                    // dates; control then falls through to the Num error below.
                    if (AccumulateAccrual(ref data, settlement, maturity, issue, frequency, basis, ref period))
                    {
                        // SolveYield gets the same data by ref, so any error it raises is still
                        // visible to ValidateNumber and to the caller.
                        double result = SolveYield(ref data, rate, price, redemption, ref period);
                        return data.ValidateNumber(result);
                    }
                    // Reached only when the inputs passed validation but AccumulateAccrual failed.
                    data.set_Error(ValueError.Num);
                }
                else
                    data.set_Error(ValueError.Num);
            }
            // Shared exit for every error path; the 0 carries no meaning by itself.
            return 0d;
        }

        /// <summary>
        /// Override that BaseFinanceFunction can call to value the bond at a given yield. It
        /// forwards the coupon rate, the trial yield, the redemption and the same period to
        /// SecurityFunctions.CalculateSingleYield unchanged.
        /// </summary>
        internal override double CalculateBondValue(ref CalcEngine.EvalState data, double rate, double yieldRate, double redemption, ref BondPeriod period)
        {
            return SecurityFunctions.CalculateSingleYield(ref data, rate, yieldRate, redemption, ref period);
        }

        #endregion
    }

    #endregion

    #region Class DollarDecimalPrice

    /// <summary>
    /// Prices a security per 100 of face value when simple interest accrues from issue and is paid
    /// at maturity. Arguments are settlement, maturity and issue dates, the coupon rate and the
    /// yield, plus an optional basis that defaults to 0.
    /// </summary>
    internal class DollarDecimalPrice : BondFunctionBase
    {
        #region Constructor

        /// <summary>
        /// Every class in this file passes the same flag set to the base constructor. Only the
        /// argument handling and the formula differ between them.
        /// </summary>
        internal DollarDecimalPrice(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent, bool option)
            : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent, option)
        { }

        #endregion

        #region Methods

        /// <summary>
        /// Routes through ReadDouble, so on any error the writer receives 0 and the error itself
        /// stays in data.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState data, ResultWriter writer)
        {
            writer.SetNumber(ReadDouble(ref data));
        }

        /// <summary>
        /// Reads five or six arguments from data.Slots starting at argumentNumber. The three dates
        /// are read as integers through CountCellsValue and the two rates as doubles through
        /// EvaluateNumber. Without a sixth slot, basis is 0. If the count check fails or an error
        /// is already set, nothing is written to sink.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState data, int argumentNumber, ResultSink sink)
        {
            if (CheckCountRange(ref data, 5, 6) && !data.HasError())
                sink.SetNumber(ComputeDollarPrice(ref data, CountCellsValue(ref data, data.Slots[argumentNumber]), CountCellsValue(ref data, data.Slots[argumentNumber + 1]), CountCellsValue(ref data, data.Slots[argumentNumber + 2]), EvaluateNumber(ref data, data.Slots[argumentNumber + 3]), EvaluateNumber(ref data, data.Slots[argumentNumber + 4]), ArgumentCount() == 6 ? CountCellsValue(ref data, data.Slots[argumentNumber + 5]) : 0));
        }

        /// <summary>
        /// Same argument mapping as StoreError, but the values come from the arguments array. On
        /// either failure, the error held in data is written into returnData in place of a number.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState data, ref Worksheet2.ResultSlot returnData)
        {
            if (CheckCountRange(ref data, 5, 6))
            {
                if (!data.HasError())
                    returnData.StoreNumberValue(ref data, ComputeDollarPrice(ref data, CountValues(ref data, arguments[0]), CountValues(ref data, arguments[1]), CountValues(ref data, arguments[2]), EvaluateValue(ref data, arguments[3]), EvaluateValue(ref data, arguments[4]), ArgumentCount() == 6 ? CountValues(ref data, arguments[5]) : 0));
                else
                    data.WriteResult(ref returnData);
            }
            else
                data.WriteResult(ref returnData);
        }

        /// <summary>
        /// Returns 0 when the count check fails and otherwise returns whatever ComputeDollarPrice
        /// yields. Any error is left in data for the caller to read.
        /// </summary>
        internal override double ReadDouble(ref CalcEngine.EvalState data)
        {
            if (CheckCountRange(ref data, 5, 6))
                return ComputeDollarPrice(ref data, CountValues(ref data, arguments[0]), CountValues(ref data, arguments[1]), CountValues(ref data, arguments[2]), EvaluateValue(ref data, arguments[3]), EvaluateValue(ref data, arguments[4]), ArgumentCount() == 6 ? CountValues(ref data, arguments[5]) : 0);
            return 0d;
        }

        /// <summary>
        /// Year fractions are measured from the issue date. With issueToMaturity 1,
        /// issueToSettlement 0.25, rate 0.06 and yield 0.05: settlementToMaturity is 0.75, so price
        /// = 106 / 1.0375 - 1.5 ≈ 102.1687 - 1.5 = 100.6687.
        /// </summary>
        double ComputeDollarPrice(ref CalcEngine.EvalState data, int settlement, int maturity, int issue, double rate, double yieldRate, int basis)
        {
            if (!data.HasError())
            {
                bool use1904 = Is1904System();
                // Requires issue < settlement < maturity. Rate and yield may both be zero, because
                // only negatives are rejected. Basis must be 0 to 4, and there is no frequency
                // argument.
                if (DateHelper.IsValidSerial(settlement, use1904) && DateHelper.IsValidSerial(maturity, use1904) && DateHelper.IsValidSerial(issue, use1904) && settlement < maturity && issue < settlement && !(rate < 0d) && !(yieldRate < 0d) && basis >= 0 && basis <= 4)
                {
                    double issueToMaturity = DaySpanAmount.ComputeYearFraction(ref data, issue, maturity, basis, use1904);
                    double issueToSettlement = DaySpanAmount.ComputeYearFraction(ref data, issue, settlement, basis, use1904);
                    // The remaining term is found by subtraction, so all three spans come from the
                    // same two ComputeYearFraction calls under one basis.
                    double settlementToMaturity = issueToMaturity - issueToSettlement;
                    // The maturity value, 100 plus interest for the whole life, is discounted with
                    // simple interest at the yield over the remaining term. Interest already
                    // accrued since issue is then subtracted.
                    double price = (100d + issueToMaturity * rate * 100d) / (1d + settlementToMaturity * yieldRate) - issueToSettlement * rate * 100d;
                    return data.ValidateNumber(price);
                }
                data.set_Error(ValueError.Num);
            }
            return 0d;
        }

        #endregion
    }

    #endregion

    #region Class TreasuryBillYield2

    /// <summary>
    /// Inverse of DollarDecimalPrice: given a price, it returns the simple yield for a security
    /// that pays its interest at maturity. It takes the same dates, the rate, the price and an
    /// optional basis.
    /// </summary>
    internal class TreasuryBillYield2 : BondFunctionBase
    {
        #region Constructor

        /// <summary>
        /// Same base flags as the other classes in this file; the constructor does nothing else.
        /// </summary>
        internal TreasuryBillYield2(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent, bool option)
            : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent, option)
        { }

        #endregion

        #region Methods

        /// <summary>
        /// Delegates to ReadDouble, so an error shows up as 0 here and stays in data.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState data, ResultWriter writer)
        {
            writer.SetNumber(ReadDouble(ref data));
        }

        /// <summary>
        /// Slot layout: dates at offsets 0 to 2, rate and price at 3 and 4, optional basis at 5. A
        /// missing basis gives 0.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState data, int argumentNumber, ResultSink sink)
        {
            if (CheckCountRange(ref data, 5, 6) && !data.HasError())
                sink.SetNumber(ComputeBillYield(ref data, CountCellsValue(ref data, data.Slots[argumentNumber]), CountCellsValue(ref data, data.Slots[argumentNumber + 1]), CountCellsValue(ref data, data.Slots[argumentNumber + 2]), EvaluateNumber(ref data, data.Slots[argumentNumber + 3]), EvaluateNumber(ref data, data.Slots[argumentNumber + 4]), ArgumentCount() == 6 ? CountCellsValue(ref data, data.Slots[argumentNumber + 5]) : 0));
        }

        /// <summary>
        /// On a count failure or an earlier error, the error is copied into returnData and
        /// ComputeBillYield is not called.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState data, ref Worksheet2.ResultSlot returnData)
        {
            if (CheckCountRange(ref data, 5, 6))
            {
                if (!data.HasError())
                    returnData.StoreNumberValue(ref data, ComputeBillYield(ref data, CountValues(ref data, arguments[0]), CountValues(ref data, arguments[1]), CountValues(ref data, arguments[2]), EvaluateValue(ref data, arguments[3]), EvaluateValue(ref data, arguments[4]), ArgumentCount() == 6 ? CountValues(ref data, arguments[5]) : 0));
                else
                    data.WriteResult(ref returnData);
            }
            else
                data.WriteResult(ref returnData);
        }

        /// <summary>
        /// Returns 0 when the argument count is wrong, leaving any error set by CheckCountRange in
        /// data.
        /// </summary>
        internal override double ReadDouble(ref CalcEngine.EvalState data)
        {
            if (CheckCountRange(ref data, 5, 6))
                return ComputeBillYield(ref data, CountValues(ref data, arguments[0]), CountValues(ref data, arguments[1]), CountValues(ref data, arguments[2]), EvaluateValue(ref data, arguments[3]), EvaluateValue(ref data, arguments[4]), ArgumentCount() == 6 ? CountValues(ref data, arguments[5]) : 0);
            return 0d;
        }

        /// <summary>
        /// Rejects price &lt;= 0 but allows a zero rate. The date-order and basis rules match
        /// ComputeDollarPrice.
        /// </summary>
        double ComputeBillYield(ref CalcEngine.EvalState data, int settlement, int maturity, int issue, double rate, double price, int basis)
        {
            if (!data.HasError())
            {
                bool use1904 = Is1904System();
                if (DateHelper.IsValidSerial(settlement, use1904) && DateHelper.IsValidSerial(maturity, use1904) && DateHelper.IsValidSerial(issue, use1904) && settlement < maturity && issue < settlement && !(rate < 0d) && !(price <= 0d) && basis >= 0 && basis <= 4)
                {
                    double issueToMaturity = DaySpanAmount.ComputeYearFraction(ref data, issue, maturity, basis, use1904);
                    double issueToSettlement = DaySpanAmount.ComputeYearFraction(ref data, issue, settlement, basis, use1904);
                    double settlementToMaturity = issueToMaturity - issueToSettlement;
                    // Undoes the price formula above. With price 100.6687, rate 0.06,
                    // issueToMaturity 1 and issueToSettlement 0.25: 106 / (100.6687 + 1.5) - 1 ≈
                    // 0.0375, and 0.0375 / 0.75 = 0.05.
                    double result = 1d / settlementToMaturity * ((100d + issueToMaturity * rate * 100d) / (price + issueToSettlement * rate * 100d) - 1d);
                    return data.ValidateNumber(result);
                }
                data.set_Error(ValueError.Num);
            }
            return 0d;
        }

        #endregion
    }

    #endregion

    #region Class DiscountedSecurityPrice

    /// <summary>
    /// Prices a discounted security from the settlement and maturity dates, a discount rate, a
    /// redemption value and an optional basis, using one year fraction.
    /// </summary>
    internal class DiscountedSecurityPrice : BondFunctionBase
    {
        #region Constructor

        internal DiscountedSecurityPrice(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent, bool option)
            : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent, option)
        { }

        #endregion

        #region Methods

        /// <summary>
        /// Delegates to ReadDouble, so the writer gets 0 whenever data holds an error.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState data, ResultWriter writer)
        {
            writer.SetNumber(ReadDouble(ref data));
        }

        /// <summary>
        /// Takes four or five slots: two dates as integers, then discount and redemption as
        /// doubles, then an optional basis that defaults to 0.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState data, int argumentNumber, ResultSink sink)
        {
            if (CheckCountRange(ref data, 4, 5) && !data.HasError())
                sink.SetNumber(ComputeDiscountRate(ref data, CountCellsValue(ref data, data.Slots[argumentNumber]), CountCellsValue(ref data, data.Slots[argumentNumber + 1]), EvaluateNumber(ref data, data.Slots[argumentNumber + 2]), EvaluateNumber(ref data, data.Slots[argumentNumber + 3]), ArgumentCount() == 5 ? CountCellsValue(ref data, data.Slots[argumentNumber + 4]) : 0));
        }

        /// <summary>
        /// Same mapping from the arguments array. Errors from the count check or from earlier
        /// evaluation are written into returnData.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState data, ref Worksheet2.ResultSlot returnData)
        {
            if (CheckCountRange(ref data, 4, 5))
            {
                if (!data.HasError())
                    returnData.StoreNumberValue(ref data, ComputeDiscountRate(ref data, CountValues(ref data, arguments[0]), CountValues(ref data, arguments[1]), EvaluateValue(ref data, arguments[2]), EvaluateValue(ref data, arguments[3]), ArgumentCount() == 5 ? CountValues(ref data, arguments[4]) : 0));
                else
                    data.WriteResult(ref returnData);
            }
            else
                data.WriteResult(ref returnData);
        }

        /// <summary>
        /// Returns 0 when the argument count is outside 4 to 5.
        /// </summary>
        internal override double ReadDouble(ref CalcEngine.EvalState data)
        {
            if (CheckCountRange(ref data, 4, 5))
                return ComputeDiscountRate(ref data, CountValues(ref data, arguments[0]), CountValues(ref data, arguments[1]), EvaluateValue(ref data, arguments[2]), EvaluateValue(ref data, arguments[3]), ArgumentCount() == 5 ? CountValues(ref data, arguments[4]) : 0);
            return 0d;
        }

        /// <summary>
        /// Returns the discounted price: redemption less discount times redemption times the year
        /// fraction. There is no issue date, so only settlement &lt; maturity is checked.
        /// </summary>
        double ComputeDiscountRate(ref CalcEngine.EvalState data, int settlement, int maturity, double discount, double redemption, int basis)
        {
            if (!data.HasError())
            {
                bool use1904 = Is1904System();
                // Discount and redemption must both be strictly positive; a zero discount is
                // rejected here even though it would give a finite price.
                if (DateHelper.IsValidSerial(settlement, use1904) && DateHelper.IsValidSerial(maturity, use1904) && settlement < maturity && !(discount <= 0d) && !(redemption <= 0d) && basis >= 0 && basis <= 4)
                {
                    double yearFraction = DaySpanAmount.ComputeYearFraction(ref data, settlement, maturity, basis, use1904);
                    // With redemption 100, discount 0.05 and a year fraction of 0.5, the result is
                    // 100 - 2.5 = 97.5. The checks above do not bound discount times year
                    // fraction, so a large discount makes this negative.
                    double result = redemption - discount * redemption * yearFraction;
                    return data.ValidateNumber(result);
                }
                data.set_Error(ValueError.Num);
            }
            return 0d;
        }

        #endregion
    }

    #endregion

    #region Class SimpleInterestRate

    /// <summary>
    /// Computes a simple annualised rate from an amount invested at settlement and the amount
    /// received at maturity, with an optional basis.
    /// </summary>
    internal class SimpleInterestRate : BondFunctionBase
    {
        #region Constructor

        internal SimpleInterestRate(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent, bool option)
            : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent, option)
        { }

        #endregion

        #region Methods

        /// <summary>
        /// Delegates to ReadDouble; an error is reported through data and 0 is written.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState data, ResultWriter writer)
        {
            writer.SetNumber(ReadDouble(ref data));
        }

        /// <summary>
        /// Slots: settlement and maturity as integers, investment and redemption as doubles,
        /// optional basis as integer defaulting to 0.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState data, int argumentNumber, ResultSink sink)
        {
            if (CheckCountRange(ref data, 4, 5) && !data.HasError())
                sink.SetNumber(ComputeSimpleRate(ref data, CountCellsValue(ref data, data.Slots[argumentNumber]), CountCellsValue(ref data, data.Slots[argumentNumber + 1]), EvaluateNumber(ref data, data.Slots[argumentNumber + 2]), EvaluateNumber(ref data, data.Slots[argumentNumber + 3]), ArgumentCount() == 5 ? CountCellsValue(ref data, data.Slots[argumentNumber + 4]) : 0));
        }

        /// <summary>
        /// On a count error or a pending error, returnData receives that error rather than a
        /// number.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState data, ref Worksheet2.ResultSlot returnData)
        {
            if (CheckCountRange(ref data, 4, 5))
            {
                if (!data.HasError())
                    returnData.StoreNumberValue(ref data, ComputeSimpleRate(ref data, CountValues(ref data, arguments[0]), CountValues(ref data, arguments[1]), EvaluateValue(ref data, arguments[2]), EvaluateValue(ref data, arguments[3]), ArgumentCount() == 5 ? CountValues(ref data, arguments[4]) : 0));
                else
                    data.WriteResult(ref returnData);
            }
            else
                data.WriteResult(ref returnData);
        }

        /// <summary>
        /// Returns 0 for a wrong argument count, otherwise the computed rate.
        /// </summary>
        internal override double ReadDouble(ref CalcEngine.EvalState data)
        {
            if (CheckCountRange(ref data, 4, 5))
                return ComputeSimpleRate(ref data, CountValues(ref data, arguments[0]), CountValues(ref data, arguments[1]), EvaluateValue(ref data, arguments[2]), EvaluateValue(ref data, arguments[3]), ArgumentCount() == 5 ? CountValues(ref data, arguments[4]) : 0);
            return 0d;
        }

        /// <summary>
        /// Investment must be positive because it is a divisor. The year fraction is also a
        /// divisor, which is why settlement must be strictly before maturity.
        /// </summary>
        double ComputeSimpleRate(ref CalcEngine.EvalState data, int settlement, int maturity, double investment, double redemption, int basis)
        {
            if (!data.HasError())
            {
                bool use1904 = Is1904System();
                if (DateHelper.IsValidSerial(settlement, use1904) && DateHelper.IsValidSerial(maturity, use1904) && settlement < maturity && !(investment <= 0d) && !(redemption <= 0d) && basis >= 0 && basis <= 4)
                {
                    double yearFraction = DaySpanAmount.ComputeYearFraction(ref data, settlement, maturity, basis, use1904);
                    // Gain divided by investment, spread over the term. With investment 95,
                    // redemption 100 and year fraction 0.5: 5 / 95 / 0.5 ≈ 0.10526.
                    double result = (redemption - investment) / investment / yearFraction;
                    return data.ValidateNumber(result);
                }
                data.set_Error(ValueError.Num);
            }
            return 0d;
        }

        #endregion
    }

    #endregion

    #region Class SimpleYieldRate

    /// <summary>
    /// Simple annualised yield of a security bought at price and redeemed at maturity; the math
    /// matches SimpleInterestRate, with price in place of investment.
    /// </summary>
    internal class SimpleYieldRate : BondFunctionBase
    {
        #region Constructor

        internal SimpleYieldRate(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent, bool option)
            : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent, option)
        { }

        #endregion

        #region Methods

        /// <summary>
        /// Delegates to ReadDouble, so a failure is seen here as 0 and stays recorded in data.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState data, ResultWriter writer)
        {
            writer.SetNumber(ReadDouble(ref data));
        }

        /// <summary>
        /// Same slot layout as SimpleInterestRate, with the third value read as the price.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState data, int argumentNumber, ResultSink sink)
        {
            if (CheckCountRange(ref data, 4, 5) && !data.HasError())
                sink.SetNumber(ComputeSimpleYield(ref data, CountCellsValue(ref data, data.Slots[argumentNumber]), CountCellsValue(ref data, data.Slots[argumentNumber + 1]), EvaluateNumber(ref data, data.Slots[argumentNumber + 2]), EvaluateNumber(ref data, data.Slots[argumentNumber + 3]), ArgumentCount() == 5 ? CountCellsValue(ref data, data.Slots[argumentNumber + 4]) : 0));
        }

        /// <summary>
        /// Errors are copied into returnData; the computation runs only when count and prior state
        /// are clean.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState data, ref Worksheet2.ResultSlot returnData)
        {
            if (CheckCountRange(ref data, 4, 5))
            {
                if (!data.HasError())
                    returnData.StoreNumberValue(ref data, ComputeSimpleYield(ref data, CountValues(ref data, arguments[0]), CountValues(ref data, arguments[1]), EvaluateValue(ref data, arguments[2]), EvaluateValue(ref data, arguments[3]), ArgumentCount() == 5 ? CountValues(ref data, arguments[4]) : 0));
                else
                    data.WriteResult(ref returnData);
            }
            else
                data.WriteResult(ref returnData);
        }

        /// <summary>
        /// Returns 0 when the argument count is outside 4 to 5.
        /// </summary>
        internal override double ReadDouble(ref CalcEngine.EvalState data)
        {
            if (CheckCountRange(ref data, 4, 5))
                return ComputeSimpleYield(ref data, CountValues(ref data, arguments[0]), CountValues(ref data, arguments[1]), EvaluateValue(ref data, arguments[2]), EvaluateValue(ref data, arguments[3]), ArgumentCount() == 5 ? CountValues(ref data, arguments[4]) : 0);
            return 0d;
        }

        /// <summary>
        /// Both price and redemption must be positive. The result may be negative when the price is
        /// above redemption, because only the inputs are range-checked.
        /// </summary>
        double ComputeSimpleYield(ref CalcEngine.EvalState data, int settlement, int maturity, double price, double redemption, int basis)
        {
            if (!data.HasError())
            {
                bool use1904 = Is1904System();
                if (DateHelper.IsValidSerial(settlement, use1904) && DateHelper.IsValidSerial(maturity, use1904) && settlement < maturity && !(price <= 0d) && !(redemption <= 0d) && basis >= 0 && basis <= 4)
                {
                    double yearFraction = DaySpanAmount.ComputeYearFraction(ref data, settlement, maturity, basis, use1904);
                    // Divides by price. With price 98, redemption 100 and year fraction 0.25: 2 /
                    // 98 / 0.25 ≈ 0.08163.
                    double result = (redemption - price) / price / yearFraction;
                    return data.ValidateNumber(result);
                }
                data.set_Error(ValueError.Num);
            }
            return 0d;
        }

        #endregion
    }

    #endregion

    #region Class DiscountYieldRate

    /// <summary>
    /// Discount-basis yield: same inputs as SimpleYieldRate, but the gain is expressed relative to
    /// redemption rather than price.
    /// </summary>
    internal class DiscountYieldRate : BondFunctionBase
    {
        #region Constructor

        internal DiscountYieldRate(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent, bool option)
            : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent, option)
        { }

        #endregion

        #region Methods

        /// <summary>
        /// Delegates to ReadDouble; the writer gets 0 on error.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState data, ResultWriter writer)
        {
            writer.SetNumber(ReadDouble(ref data));
        }

        /// <summary>
        /// Slots: two integer dates, then price and redemption as doubles, then an optional basis
        /// defaulting to 0.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState data, int argumentNumber, ResultSink sink)
        {
            if (CheckCountRange(ref data, 4, 5) && !data.HasError())
                sink.SetNumber(ComputeDiscountYield(ref data, CountCellsValue(ref data, data.Slots[argumentNumber]), CountCellsValue(ref data, data.Slots[argumentNumber + 1]), EvaluateNumber(ref data, data.Slots[argumentNumber + 2]), EvaluateNumber(ref data, data.Slots[argumentNumber + 3]), ArgumentCount() == 5 ? CountCellsValue(ref data, data.Slots[argumentNumber + 4]) : 0));
        }

        /// <summary>
        /// On failure the stored error is written into returnData instead of calling
        /// ComputeDiscountYield.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState data, ref Worksheet2.ResultSlot returnData)
        {
            if (CheckCountRange(ref data, 4, 5))
            {
                if (!data.HasError())
                    returnData.StoreNumberValue(ref data, ComputeDiscountYield(ref data, CountValues(ref data, arguments[0]), CountValues(ref data, arguments[1]), EvaluateValue(ref data, arguments[2]), EvaluateValue(ref data, arguments[3]), ArgumentCount() == 5 ? CountValues(ref data, arguments[4]) : 0));
                else
                    data.WriteResult(ref returnData);
            }
            else
                data.WriteResult(ref returnData);
        }

        /// <summary>
        /// Returns 0 for an argument count outside 4 to 5.
        /// </summary>
        internal override double ReadDouble(ref CalcEngine.EvalState data)
        {
            if (CheckCountRange(ref data, 4, 5))
                return ComputeDiscountYield(ref data, CountValues(ref data, arguments[0]), CountValues(ref data, arguments[1]), EvaluateValue(ref data, arguments[2]), EvaluateValue(ref data, arguments[3]), ArgumentCount() == 5 ? CountValues(ref data, arguments[4]) : 0);
            return 0d;
        }

        /// <summary>
        /// Same validation as ComputeSimpleYield; only the divisor in the formula differs.
        /// </summary>
        double ComputeDiscountYield(ref CalcEngine.EvalState data, int settlement, int maturity, double price, double redemption, int basis)
        {
            if (!data.HasError())
            {
                bool use1904 = Is1904System();
                if (DateHelper.IsValidSerial(settlement, use1904) && DateHelper.IsValidSerial(maturity, use1904) && settlement < maturity && !(price <= 0d) && !(redemption <= 0d) && basis >= 0 && basis <= 4)
                {
                    double yearFraction = DaySpanAmount.ComputeYearFraction(ref data, settlement, maturity, basis, use1904);
                    // Divides by redemption. With price 98, redemption 100 and year fraction 0.25:
                    // 2 / 100 / 0.25 = 0.08, lower than the 0.08163 that SimpleYieldRate gives for
                    // the same inputs.
                    double result = (redemption - price) / redemption / yearFraction;
                    return data.ValidateNumber(result);
                }
                data.set_Error(ValueError.Num);
            }
            return 0d;
        }

        #endregion
    }

    #endregion

    #region Class BillEquivalentPrice

    /// <summary>
    /// Grosses an investment up by a discount rate over the settlement-to-maturity term, with an
    /// optional basis.
    /// </summary>
    internal class BillEquivalentPrice : BondFunctionBase
    {
        #region Constructor

        internal BillEquivalentPrice(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent, bool option)
            : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent, option)
        { }

        #endregion

        #region Methods

        /// <summary>
        /// Delegates to ReadDouble, so errors appear as 0 here and remain in data.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState data, ResultWriter writer)
        {
            writer.SetNumber(ReadDouble(ref data));
        }

        /// <summary>
        /// Slots: two integer dates, then investment and discount as doubles, then an optional
        /// basis defaulting to 0.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState data, int argumentNumber, ResultSink sink)
        {
            if (CheckCountRange(ref data, 4, 5) && !data.HasError())
                sink.SetNumber(ComputeBillPrice(ref data, CountCellsValue(ref data, data.Slots[argumentNumber]), CountCellsValue(ref data, data.Slots[argumentNumber + 1]), EvaluateNumber(ref data, data.Slots[argumentNumber + 2]), EvaluateNumber(ref data, data.Slots[argumentNumber + 3]), ArgumentCount() == 5 ? CountCellsValue(ref data, data.Slots[argumentNumber + 4]) : 0));
        }

        /// <summary>
        /// On a count failure or an earlier error, returnData receives the error held in data.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState data, ref Worksheet2.ResultSlot returnData)
        {
            if (CheckCountRange(ref data, 4, 5))
            {
                if (!data.HasError())
                    returnData.StoreNumberValue(ref data, ComputeBillPrice(ref data, CountValues(ref data, arguments[0]), CountValues(ref data, arguments[1]), EvaluateValue(ref data, arguments[2]), EvaluateValue(ref data, arguments[3]), ArgumentCount() == 5 ? CountValues(ref data, arguments[4]) : 0));
                else
                    data.WriteResult(ref returnData);
            }
            else
                data.WriteResult(ref returnData);
        }

        /// <summary>
        /// Returns 0 when the argument count is outside 4 to 5.
        /// </summary>
        internal override double ReadDouble(ref CalcEngine.EvalState data)
        {
            if (CheckCountRange(ref data, 4, 5))
                return ComputeBillPrice(ref data, CountValues(ref data, arguments[0]), CountValues(ref data, arguments[1]), EvaluateValue(ref data, arguments[2]), EvaluateValue(ref data, arguments[3]), ArgumentCount() == 5 ? CountValues(ref data, arguments[4]) : 0);
            return 0d;
        }

        /// <summary>
        /// Investment and discount must be positive. The denominator 1 - discount times year
        /// fraction is not checked, so it can reach zero or go negative.
        /// </summary>
        double ComputeBillPrice(ref CalcEngine.EvalState data, int settlement, int maturity, double investment, double discount, int basis)
        {
            if (!data.HasError())
            {
                bool use1904 = Is1904System();
                if (DateHelper.IsValidSerial(settlement, use1904) && DateHelper.IsValidSerial(maturity, use1904) && settlement < maturity && !(investment <= 0d) && !(discount <= 0d) && basis >= 0 && basis <= 4)
                {
                    double yearFraction = DaySpanAmount.ComputeYearFraction(ref data, settlement, maturity, basis, use1904);
                    // With investment 95, discount 0.1 and year fraction 0.5: 95 / (1 - 0.05) =
                    // 100. When discount times year fraction equals 1, double division gives
                    // infinity, which goes on to ValidateNumber.
                    double result = investment / (1d - discount * yearFraction);
                    return data.ValidateNumber(result);
                }
                data.set_Error(ValueError.Num);
            }
            return 0d;
        }

        #endregion
    }

    #endregion

    #region Class CompoundInterestRate

    /// <summary>
    /// Computes a cash-flow-weighted average time, in years, for a bond paying coupons frequency
    /// times a year. Arguments are settlement, maturity, coupon, yield, frequency and an optional
    /// basis.
    /// </summary>
    internal class CompoundInterestRate : BondFunctionBase
    {
        #region Constructor

        /// <summary>
        /// Same base flags as the other classes here; no extra setup.
        /// </summary>
        internal CompoundInterestRate(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent, bool option)
            : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent, option)
        { }

        #endregion

        #region Methods

        /// <summary>
        /// Delegates to ReadDouble; failure is reported through data with 0 written.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState data, ResultWriter writer)
        {
            writer.SetNumber(ReadDouble(ref data));
        }

        /// <summary>
        /// Five or six slots: dates at offsets 0 and 1, coupon and yield at 2 and 3, frequency at 4
        /// as an integer, and an optional basis at 5 defaulting to 0.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState data, int argumentNumber, ResultSink sink)
        {
            if (CheckCountRange(ref data, 5, 6) && !data.HasError())
                sink.SetNumber(ComputeCompoundRate(ref data, CountCellsValue(ref data, data.Slots[argumentNumber]), CountCellsValue(ref data, data.Slots[argumentNumber + 1]), EvaluateNumber(ref data, data.Slots[argumentNumber + 2]), EvaluateNumber(ref data, data.Slots[argumentNumber + 3]), CountCellsValue(ref data, data.Slots[argumentNumber + 4]), ArgumentCount() == 6 ? CountCellsValue(ref data, data.Slots[argumentNumber + 5]) : 0));
        }

        /// <summary>
        /// Errors from the count check or from earlier evaluation go into returnData instead of a
        /// result.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState data, ref Worksheet2.ResultSlot returnData)
        {
            if (CheckCountRange(ref data, 5, 6))
            {
                if (!data.HasError())
                    returnData.StoreNumberValue(ref data, ComputeCompoundRate(ref data, CountValues(ref data, arguments[0]), CountValues(ref data, arguments[1]), EvaluateValue(ref data, arguments[2]), EvaluateValue(ref data, arguments[3]), CountValues(ref data, arguments[4]), ArgumentCount() == 6 ? CountValues(ref data, arguments[5]) : 0));
                else
                    data.WriteResult(ref returnData);
            }
            else
                data.WriteResult(ref returnData);
        }

        /// <summary>
        /// Returns 0 for an argument count outside 5 to 6.
        /// </summary>
        internal override double ReadDouble(ref CalcEngine.EvalState data)
        {
            if (CheckCountRange(ref data, 5, 6))
                return ComputeCompoundRate(ref data, CountValues(ref data, arguments[0]), CountValues(ref data, arguments[1]), EvaluateValue(ref data, arguments[2]), EvaluateValue(ref data, arguments[3]), CountValues(ref data, arguments[4]), ArgumentCount() == 6 ? CountValues(ref data, arguments[5]) : 0);
            return 0d;
        }

        /// <summary>
        /// Thin instance wrapper: it supplies the workbook date system and applies ValidateNumber
        /// to the static routine's result.
        /// </summary>
        double ComputeCompoundRate(ref CalcEngine.EvalState data, int settlement, int maturity, double coupon, double yieldRate, int frequency, int basis)
        {
            if (!data.HasError())
                return data.ValidateNumber(ComputeDuration(ref data, settlement, maturity, coupon, yieldRate, frequency, basis, Is1904System()));
            return 0d;
        }

        /// <summary>
        /// Static so that CompoundPresentValue can share it; for that reason the date system comes
        /// in as a parameter rather than from Is1904System. Returns a duration in years, or 0 with
        /// a Num error set.
        /// </summary>
        internal static double ComputeDuration(ref CalcEngine.EvalState data, int settlement, int maturity, double coupon, double yieldRate, int frequency, int basis, bool use1904)
        {
            if (!data.HasError())
            {
                // Coupon and yield may be zero. Frequency must be 1, 2 or 4, and it is also a
                // divisor below, so it is never zero past this check.
                if (DateHelper.IsValidSerial(settlement, use1904) && DateHelper.IsValidSerial(maturity, use1904) && settlement < maturity && !(coupon < 0d) && !(yieldRate < 0d) && frequency >= 1 && frequency <= 4 && frequency != 3 && basis >= 0 && basis <= 4)
                {
                    // The coupon count is truncated to an integer. It sets both the loop bound and
                    // the time of the final redemption.
                    int couponCount = (int)CouponCount.Calculate(ref data, settlement, maturity, frequency, basis, use1904);
                    // The ratio of the two day counts is the offset, in periods, at which the
                    // first cash flow falls; every later flow is one whole period further on.
                    double fraction = AccruedDays.Calculate(ref data, settlement, maturity, frequency, basis, use1904) / CouponDayCount.Calculate(ref data, settlement, maturity, frequency, basis, use1904);
                    // Seeds both sums with the redemption of 100, discounted at the per-period
                    // yield over couponCount - 1 + fraction periods, so the final coupon and the
                    // redemption share one time.
                    double total = 100d / global::MathHelper.Power(1d + yieldRate / frequency, couponCount - 1 + fraction);
                    double weighted = total * (couponCount - 1 + fraction);
                    // Adds each coupon, 100 times coupon divided by frequency, discounted to time
                    // i + fraction periods. When couponCount is 0 the loop does not run and only
                    // the redemption term counts.
                    for (int i = 0; i < couponCount; i++)
                    {
                        double time = i + fraction;
                        double payment = 100d * coupon / (frequency * global::MathHelper.Power(1d + yieldRate / frequency, time));
                        total += payment;
                        weighted += payment * time;
                    }
                    // weighted / total gives an average time in periods, and dividing by frequency
                    // turns it into years. With couponCount 2, fraction 1, frequency 2 and coupon
                    // and yield both 0.06: total ≈ 94.2596 + 2.9126 + 2.8278 = 100, weighted ≈
                    // 197.0874, giving 1.97087 periods, or about 0.98544 years.
                    return weighted / total / frequency;
                }
                // Reached only when validation fails; the caller sees 0 with a Num error.
                data.set_Error(ValueError.Num);
            }
            return 0d;
        }

        #endregion
    }

    #endregion

    #region Class CompoundPresentValue

    /// <summary>
    /// Scales the duration from CompoundInterestRate by one period's yield growth, with the same
    /// six arguments.
    /// </summary>
    internal class CompoundPresentValue : BondFunctionBase
    {
        #region Constructor

        /// <summary>
        /// Same base flags as the other classes; the constructor only forwards to the base.
        /// </summary>
        internal CompoundPresentValue(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent, bool option)
            : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent, option)
        { }

        #endregion

        #region Methods

        /// <summary>
        /// Delegates to ReadDouble; errors remain in data and the writer gets 0.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState data, ResultWriter writer)
        {
            writer.SetNumber(ReadDouble(ref data));
        }

        /// <summary>
        /// Slot layout is identical to CompoundInterestRate: two dates, coupon, yield, an integer
        /// frequency and an optional basis defaulting to 0.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState data, int argumentNumber, ResultSink sink)
        {
            if (CheckCountRange(ref data, 5, 6) && !data.HasError())
                sink.SetNumber(ComputeCompoundValue(ref data, CountCellsValue(ref data, data.Slots[argumentNumber]), CountCellsValue(ref data, data.Slots[argumentNumber + 1]), EvaluateNumber(ref data, data.Slots[argumentNumber + 2]), EvaluateNumber(ref data, data.Slots[argumentNumber + 3]), CountCellsValue(ref data, data.Slots[argumentNumber + 4]), ArgumentCount() == 6 ? CountCellsValue(ref data, data.Slots[argumentNumber + 5]) : 0));
        }

        /// <summary>
        /// On a count failure or an earlier error, that error is written into returnData.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState data, ref Worksheet2.ResultSlot returnData)
        {
            if (CheckCountRange(ref data, 5, 6))
            {
                if (!data.HasError())
                    returnData.StoreNumberValue(ref data, ComputeCompoundValue(ref data, CountValues(ref data, arguments[0]), CountValues(ref data, arguments[1]), EvaluateValue(ref data, arguments[2]), EvaluateValue(ref data, arguments[3]), CountValues(ref data, arguments[4]), ArgumentCount() == 6 ? CountValues(ref data, arguments[5]) : 0));
                else
                    data.WriteResult(ref returnData);
            }
            else
                data.WriteResult(ref returnData);
        }

        /// <summary>
        /// Returns 0 for an argument count outside 5 to 6.
        /// </summary>
        internal override double ReadDouble(ref CalcEngine.EvalState data)
        {
            if (CheckCountRange(ref data, 5, 6))
                return ComputeCompoundValue(ref data, CountValues(ref data, arguments[0]), CountValues(ref data, arguments[1]), EvaluateValue(ref data, arguments[2]), EvaluateValue(ref data, arguments[3]), CountValues(ref data, arguments[4]), ArgumentCount() == 6 ? CountValues(ref data, arguments[5]) : 0);
            return 0d;
        }

        /// <summary>
        /// Divides the shared duration by 1 + yield / frequency. Continuing the example above:
        /// 0.98544 / 1.03 ≈ 0.95674.
        /// </summary>
        double ComputeCompoundValue(ref CalcEngine.EvalState data, int settlement, int maturity, double coupon, double yieldRate, int frequency, int basis)
        {
            if (!data.HasError())
            {
                // Validation, including the frequency check that keeps the later division safe,
                // happens inside ComputeDuration.
                double duration = CompoundInterestRate.ComputeDuration(ref data, settlement, maturity, coupon, yieldRate, frequency, basis, Is1904System());
                // Needed because ComputeDuration returns 0 with a Num error on bad input; this
                // skips the division and ValidateNumber so the error stands alone.
                if (!data.HasError())
                    return data.ValidateNumber(duration / (1d + yieldRate / frequency));
            }
            return 0d;
        }

        #endregion
    }

    #endregion

    #region Class ExtendedPeriodFunction

    internal partial class ExtendedPeriodFunction : BondFunctionBase
    {
        #region Constructor

        /// <summary>
        /// Takes six or seven arguments in a mixed order: a number first, then two integers, a
        /// number, an integer, a number, and an optional seventh integer that defaults to 0.
        /// </summary>
        internal ExtendedPeriodFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent, bool option)
            : base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, parent, option)
        { }

        #endregion

        #region Methods

        /// <summary>
        /// Routes through ReadDouble, as the other classes here do, so errors come back to the
        /// writer as 0.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState data, ResultWriter writer)
        {
            writer.SetNumber(ReadDouble(ref data));
        }

        /// <summary>
        /// Reads from data.Slots at argumentNumber: offsets 0, 3 and 5 through EvaluateNumber,
        /// offsets 1, 2 and 4 through CountCellsValue, and offset 6 only when there are seven
        /// arguments.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState data, int argumentNumber, ResultSink sink)
        {
            if (CheckCountRange(ref data, 6, 7) && !data.HasError())
                sink.SetNumber(ComputeDepreciation(ref data, EvaluateNumber(ref data, data.Slots[argumentNumber]), CountCellsValue(ref data, data.Slots[argumentNumber + 1]), CountCellsValue(ref data, data.Slots[argumentNumber + 2]), EvaluateNumber(ref data, data.Slots[argumentNumber + 3]), CountCellsValue(ref data, data.Slots[argumentNumber + 4]), EvaluateNumber(ref data, data.Slots[argumentNumber + 5]), ArgumentCount() == 7 ? CountCellsValue(ref data, data.Slots[argumentNumber + 6]) : 0));
        }

        /// <summary>
        /// Uses the same positional types as StoreError but reads from the arguments array; a wrong
        /// count also writes the current error into returnData.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState data, ref Worksheet2.ResultSlot returnData)
        {
            if (CheckCountRange(ref data, 6, 7))
            {
                // When an argument has already set an error, that error is written out and
                // ComputeDepreciation is not called.
                if (!data.HasError())
                    returnData.StoreNumberValue(ref data, ComputeDepreciation(ref data, EvaluateValue(ref data, arguments[0]), CountValues(ref data, arguments[1]), CountValues(ref data, arguments[2]), EvaluateValue(ref data, arguments[3]), CountValues(ref data, arguments[4]), EvaluateValue(ref data, arguments[5]), ArgumentCount() == 7 ? CountValues(ref data, arguments[6]) : 0));
                else
                    data.WriteResult(ref returnData);
            }
            else
                data.WriteResult(ref returnData);
        }

        #endregion
    }

    #endregion
}
