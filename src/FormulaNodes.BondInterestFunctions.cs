internal partial class FormulaNodes {
    internal partial class ArgumentCountFunction : FormulaNodes.BondFunctionBase {
        /// <summary>
        /// Accepts one or two arguments: a date serial and an optional return type that defaults to
        /// 1. When the count is right but evaluating an argument set an error, control falls
        /// through to the WriteResult call below, so the error reaches the result slot instead of a
        /// number.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot result) {
            if (this.ArgumentCount() >= 1 && this.ArgumentCount() <= 2) {
                double serial = this.EvaluateValue(ref state, this.arguments[0]);
                // The return type is read only when a second argument exists. With one argument
                // the week-numbering scheme is 1.
                int returnType = (this.ArgumentCount() != 2) ? 1 : this.CountValuesWith(ref state, this.arguments[1], 1.0);
                if (!state.HasError()) {
                    result.StoreNumberValue(ref state, this.CountPeriodDays(ref state, serial, returnType));
                    return;
                }
            } else {
                // The return value is ignored here, so only what CheckCountRange records in state
                // matters before the result is written.
                this.CheckCountRange(ref state, 1, 2);
            }
            // Both failure paths end here: a wrong argument count, or an error raised while
            // evaluating the arguments.
            state.WriteResult(ref result);
        }

        /// <summary>
        /// Takes the same path as ReadCoordinate but returns a bare double. On a count error the
        /// recorded state carries the failure and 0.0 is returned.
        /// </summary>
        internal override double ReadDouble(ref CalcEngine.EvalState state) {
            if (this.ArgumentCount() >= 1 && this.ArgumentCount() <= 2) {
                return this.CountPeriodDays(ref state, this.EvaluateValue(ref state, this.arguments[0]), (this.ArgumentCount() == 2) ? this.CountValuesWith(ref state, this.arguments[1], 1.0) : 1);
            }
            this.CheckCountRange(ref state, 1, 2);
            return 0.0;
        }

        /// <summary>
        /// Computes a week-of-year number. Return type 21 uses a Monday-anchored first-week rule;
        /// every other accepted type counts weeks from January 1, with weeks beginning on the
        /// weekday given by basisLookup. Invalid serials or unsupported types set a Num error and
        /// yield 0.0.
        /// </summary>
        private double CountPeriodDays(ref CalcEngine.EvalState state, double serial, int returnType) {
            bool use1904 = this.Is1904System();
            int weekStart = 0;
            bool validType = false;
            // The range test on returnType also guards the basisLookup index. A value outside
            // 0..21 would index past the 22-entry table.
            if (DateHelper.IsValidSerial(serial, use1904) && returnType >= 1 && returnType <= 21) {
                // A table value of -1 marks a return type that is not supported. Any other value
                // is the weekday, on the DateHelper.Weekday() scale, on which a week begins.
                sbyte entry = ArgumentCountFunction.basisLookup[returnType];
                weekStart = entry;
                validType = entry != -1;
            }
            // Also reached when the serial is invalid, because validType stays false whenever the
            // guard above fails.
            if (!validType) {
                state.set_Error(SpreadsheetGear.ValueError.Num);
            }
            if (!state.HasError()) {
                int weekNumber = 0;
                // The truncated serial is used only to catch the earliest serials of the date
                // system, which get fixed answers below.
                int day = (int)serial;
                // Only return type 21 takes the first-week branch. Its table entry of 2 is read
                // but never used for the week start.
                bool simpleSystem = returnType != 21;
                DateHelper date = default(DateHelper);
                date.SetSerial(serial, use1904);
                int year = date.Year();
                int weekday = date.Weekday();
                // The January 1 serial anchors both the zero-based day of year and the weekday on
                // which the year starts.
                int yearStart = DateHelper.ToSerial(year, 1, 1, use1904);
                // Zero-based, so January 1 gives 0 and December 31 gives 364, or 365 in a leap
                // year.
                int dayOfYear = (int)serial - yearStart;
                // The same DateHelper is reused to read January 1's weekday. The date's own
                // weekday was saved first, so these two lines must stay in this order.
                date.SetSerial(yearStart, use1904);
                int yearStartWeekday = date.Weekday();
                if (simpleSystem) {
                    // Base count of whole seven-day blocks since January 1. A week boundary inside
                    // a block is added below.
                    weekNumber = dayOfYear / 7 + 1;
                    // Serial 0 has no real day of year. It gets week 0 when weeks start on weekday
                    // value 1, and week 1 otherwise.
                    if (day < 1) {
                        weekNumber = (weekStart == 1) ? 0 : 1;
                    } else {
                        // Shifting weekStart and weekday by 7 when they come before January 1's
                        // weekday puts both on one scale that begins at the year's first weekday.
                        // This lets a single comparison tell whether a new week has begun inside
                        // the current seven-day block.
                        if (weekStart < yearStartWeekday) {
                            weekStart += 7;
                        }
                        if (weekday < yearStartWeekday) {
                            weekday += 7;
                        }
                        // Example: January 1 on weekday 5, weekStart 1 (becomes 8), date January 4
                        // on weekday 1 (becomes 8). dayOfYear 3 gives 3/7+1 = 1. Since 8 > 5 and 8
                        // >= 8, the week becomes 2. January 8 on weekday 5 stays 5 < 8, so 7/7+1 =
                        // 2.
                        if (weekStart > yearStartWeekday && weekday >= weekStart) {
                            weekNumber++;
                        }
                    }
                } else if (day < 2) {
                    // The first two serials of the date system skip the yearly calculation and get
                    // fixed numbers: 52 in the 1900 system and 53 in the 1904 system.
                    weekNumber = (use1904 ? 53 : 52);
                } else {
                    // Serial of the first day of week 1. Traced: January 1 on weekday 2 gives
                    // 5-2-3 = 0, so week 1 starts on January 1. Weekday 5 gives -3, so it starts
                    // three days before. Weekday 6 gives 12-6-3 = 3, so it starts on January 4.
                    int firstWeekStart = yearStart + ((yearStartWeekday > 5) ? (12 - yearStartWeekday) : (5 - yearStartWeekday)) - 3;
                    // Integer division counts full weeks from that start. Dates before it produce
                    // a negative or zero numerator and are overridden just below.
                    weekNumber = (day - firstWeekStart) / 7 + 1;
                    // Days before week 1 belong to the previous year's last week, which is 52 or
                    // 53.
                    if (day < firstWeekStart) {
                        // Serials below 10 sit at the very start of the date system and are given
                        // 52 without a look at the prior year.
                        if (day < 10) {
                            weekNumber = 52;
                        } else if (yearStartWeekday == 6 || (yearStartWeekday == 7 && DateHelper.IsLeapYear(year - 1))) {
                            weekNumber = 53;
                        } else {
                            weekNumber = 52;
                        }
                    } else if (dayOfYear >= 362) {
                        // Only the last few days of the year (zero-based day 362 or later) can
                        // fall into the next year's week 1. Each case decides this from the
                        // weekday and from whether this year is a leap year, which shifts where
                        // December's final week ends.
                        switch (dayOfYear) {
                        // Day 362 is December 29 in a common year. It moves to week 1 only in a
                        // common year on weekday 2.
                        case 362:
                            if (!DateHelper.IsLeapYear(year) && weekday == 2) {
                                weekNumber = 1;
                            }
                            break;
                        case 363:
                            if (weekday == 2) {
                                weekNumber = 1;
                            } else if (weekday == 3 && !DateHelper.IsLeapYear(year)) {
                                weekNumber = 1;
                            }
                            break;
                        case 364:
                            if (DateHelper.IsLeapYear(year)) {
                                if (weekday >= 2 && weekday <= 3) {
                                    weekNumber = 1;
                                }
                            } else if (weekday >= 2 && weekday <= 4) {
                                weekNumber = 1;
                            }
                            break;
                        // Day 365 exists only in leap years, as December 31. It joins the next
                        // year's week 1 on weekdays 2 through 4.
                        case 365:
                            if (weekday >= 2 && weekday <= 4) {
                                weekNumber = 1;
                            }
                            break;
                        }
                    }
                }
                // ValidateNumber is the last gate before the week number leaves the method, so an
                // unusable value comes back through state rather than as a raw number.
                return state.ValidateNumber(weekNumber);
            }
            return 0.0;
        }

        /// <summary>
        /// Indexed directly by return type 0 through 21. Accepted types are 1, 2, 11 through 17,
        /// and 21; every other index holds -1 and is rejected with a Num error.
        /// </summary>
        private static readonly sbyte[] basisLookup = new sbyte[]
        {
            -1,
            1,
            2,
            -1,
            -1,
            -1,
            -1,
            -1,
            -1,
            -1,
            -1,
            2,
            3,
            4,
            5,
            6,
            7,
            1,
            -1,
            -1,
            -1,
            2
        };
    }

    /// <summary>
    /// Computes the fraction of a year between two date serials under one of five day-count bases.
    /// ComputeYearFraction is static and is also called by AccruedInterestFunction.
    /// </summary>
    internal class DaySpanAmount : FormulaNodes.BondFunctionBase {
        internal DaySpanAmount(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode owner, bool option) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, owner, option) {
        }

        /// <summary>
        /// Binding just forwards the double computed by ReadDouble.
        /// </summary>
        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
            writer.SetNumber(this.ReadDouble(ref state));
        }

        /// <summary>
        /// Arguments are read from consecutive entries of state.Slots starting at index: start,
        /// end, then an optional basis that defaults to 0.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink) {
            if (this.CheckCountRange(ref state, 2, 3) && !state.HasError()) {
                // Nothing is written to the sink when the count check fails or state already holds
                // an error.
                sink.SetNumber(ComputeYearFraction(ref state, this.CountCellsValue(ref state, state.Slots[index]), this.CountCellsValue(ref state, state.Slots[index + 1]), (this.ArgumentCount() == 3) ? this.CountCellsValue(ref state, state.Slots[index + 2]) : 0, this.Is1904System()));
            }
        }

        /// <summary>
        /// A bad argument count writes the recorded state into the result at once. A later
        /// evaluation error takes the second WriteResult path.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot result) {
            if (!this.CheckCountRange(ref state, 2, 3)) {
                state.WriteResult(ref result);
                return;
            }
            if (!state.HasError()) {
                result.StoreNumberValue(ref state, ComputeYearFraction(ref state, this.CountValues(ref state, this.arguments[0]), this.CountValues(ref state, this.arguments[1]), (this.ArgumentCount() == 3) ? this.CountValues(ref state, this.arguments[2]) : 0, this.Is1904System()));
                return;
            }
            state.WriteResult(ref result);
        }

        /// <summary>
        /// Returns 0.0 on a count error. Any error raised during evaluation is left in state for
        /// the caller.
        /// </summary>
        internal override double ReadDouble(ref CalcEngine.EvalState state) {
            if (this.CheckCountRange(ref state, 2, 3)) {
                return ComputeYearFraction(ref state, this.CountValues(ref state, this.arguments[0]), this.CountValues(ref state, this.arguments[1]), (this.ArgumentCount() == 3) ? this.CountValues(ref state, this.arguments[2]) : 0, this.Is1904System());
            }
            return 0.0;
        }

        /// <summary>
        /// The result never depends on argument order, because the dates are swapped into ascending
        /// order first. Invalid serials or a basis outside 0..4 set a Num error. An error already
        /// present in state returns 0.0 without touching it.
        /// </summary>
        internal static double ComputeYearFraction(ref CalcEngine.EvalState state, int startSerial, int endSerial, int basis, bool use1904) {
            if (!state.HasError()) {
                if (DateHelper.IsValidSerial(startSerial, use1904) && DateHelper.IsValidSerial(endSerial, use1904) && basis >= 0 && basis <= 4) {
                    // After this swap, startSerial <= endSerial holds for every basis, so all the
                    // day differences below are non-negative.
                    if (startSerial > endSerial) {
                        int swap = startSerial;
                        startSerial = endSerial;
                        endSerial = swap;
                    }
                    double fraction = 0.0;
                    // Basis 0 is a 30/360 month-and-day rule, 1 uses actual days over a year
                    // length, 2 and 3 use actual days over 360 and 365, and 4 uses ComputeDays360
                    // with its flag set.
                    switch (basis) {
                    case 0: {
                        // The shared state.dateHelper is loaded twice. All three start fields must
                        // be read before it is reloaded with the end date.
                        state.dateHelper.FromSerial(startSerial, use1904);
                        int startMonth = state.dateHelper.Month();
                        int startDay = state.dateHelper.Day();
                        int startYear = state.dateHelper.Year();
                        state.dateHelper.FromSerial(endSerial, use1904);
                        int endMonth = state.dateHelper.Month();
                        int endDay = state.dateHelper.Day();
                        int endYear = state.dateHelper.Year();
                        // February starts whose day equals ReadMinArgCount for that month take the
                        // two shortcuts below and break out before the general clamping.
                        if (startMonth == 2 && startDay == FormulaNodes.ReadMinArgCount(startYear, startMonth)) {
                            // The start day is counted as 30 while an end day of 31 is kept as it
                            // is. The assignment to startDay has no effect, because the formula
                            // already uses the constant 30.
                            if (endDay == 31) {
                                startDay = 30;
                                fraction = ((endYear - startYear) * 360 + (endMonth - startMonth) * 30 + endDay - 30) / 360d;
                                break;
                            }
                            // When both dates sit on that February day, both count as 30 and the
                            // day terms cancel, leaving only whole years and months.
                            if (endMonth == 2 && endDay == FormulaNodes.ReadMinArgCount(endYear, endMonth)) {
                                startDay = 30;
                                endDay = 30;
                                fraction = ((endYear - startYear) * 360 + (endMonth - startMonth) * 30 + 30 - 30) / 360d;
                                break;
                            }
                        }
                        // The threshold for treating the start day as month-end is 30, except in
                        // February, where it is 28 or 29 by leap year.
                        int monthEnd = (startMonth != 2) ? 30 : (DateHelper.IsLeapYear(startYear) ? 29 : 28);
                        // A start day at or past that threshold counts as 30.
                        if (startDay >= monthEnd) {
                            startDay = 30;
                        }
                        // An end day of 31 is pulled back to 30 only when the start day was also
                        // clamped. Example: January 15 to March 31 gives (2*30 + 31 - 15)/360 =
                        // 76/360, but January 31 to March 31 gives (60 + 30 - 30)/360 = 60/360.
                        if (endDay > 30 && startDay >= monthEnd) {
                            endDay = 30;
                        }
                        // Every basis-0 path ends here unless one of the February shortcuts broke
                        // out earlier.
                        fraction = ((endYear - startYear) * 360 + (endMonth - startMonth) * 30 + endDay - startDay) / 360d;
                        break;
                    }
                    // Actual days divided by a year length chosen from the years the span touches.
                    case 1: {
                        double yearLength = 365.0;
                        // Uses the swapped serials, so days is never negative.
                        int days = endSerial - startSerial;
                        DateHelper startDate = default(DateHelper);
                        startDate.SetSerial(startSerial, use1904);
                        int startYear = startDate.Year();
                        DateHelper endDate = default(DateHelper);
                        endDate.SetSerial(endSerial, use1904);
                        int endYear = endDate.Year();
                        // A span inside one calendar year divides by that year's own length.
                        if (startYear == endYear) {
                            yearLength = DateHelper.IsLeapYear(startYear) ? 366d : 365d;
                        } else if (startYear + 1 == endYear) {
                            // Spans across two adjacent years depend on which year is a leap year.
                            // Spans longer than a year average to 365.5. Shorter spans use 366
                            // only when the span includes February 29 of the leap year.
                            if (DateHelper.IsLeapYear(startYear)) {
                                // 366 days counts as more than a year only when the end date is in
                                // March or later. With a leap start year this means the span
                                // covers February 29 but not the matching date a year on.
                                if (days > 365 && (days != 366 || endDate.Month() >= 3)) {
                                    yearLength = 365.5;
                                } else {
                                    // A start before March in the leap year still covers February
                                    // 29, so the length is 366.
                                    yearLength = (startDate.Month() >= 3) ? 365d : 366d;
                                }
                            } else if (DateHelper.IsLeapYear(endYear)) {
                                // A mirror of the leap-start case. Here the start month decides
                                // whether a 366-day span counts as more than a year.
                                if (days > 365 && (days != 366 || startDate.Month() < 3)) {
                                    yearLength = 365.5;
                                } else {
                                    // The span reaches February 29 of the leap end year only when
                                    // it ends on that day or in a later month.
                                    yearLength = (endDate.Month() > 2 || (endDate.Month() == 2 && endDate.Day() == 29)) ? 366d : 365d;
                                }
                            }
                        } else {
                            // For spans over three or more calendar years, the year length is the
                            // average length over all years touched, end years included.
                            double leapYears = 0.0;
                            double yearCount = 0.0;
                            for (int year = startYear; year <= endYear; year++) {
                                yearCount += 1.0;
                                if (DateHelper.IsLeapYear(year)) {
                                    leapYears += 1.0;
                                }
                            }
                            // Example: 2019 through 2021 gives three years and one leap year, so
                            // the length is 365 + 1/3 ≈ 365.33.
                            yearLength = 365.0 + leapYears / yearCount;
                        }
                        // When neither adjacent year is a leap year, the default of 365 set above
                        // is used.
                        fraction = days / yearLength;
                        break;
                    }
                    // Bases 2 and 3 use raw serial differences, so leap days count like any other
                    // day.
                    case 2:
                        fraction = (endSerial - startSerial) / 360.0;
                        break;
                    case 3:
                        fraction = (endSerial - startSerial) / 365.0;
                        break;
                    case 4:
                        // The only basis that hands the whole day count to
                        // DayCountHelper.ComputeDays360, with its boolean flag set to true.
                        fraction = FormulaNodes.DayCountHelper.ComputeDays360(ref state, startSerial, endSerial, true, use1904) / 360.0;
                        break;
                    }
                    // Every valid basis reaches this single validation point.
                    return state.ValidateNumber(fraction);
                }
                // Reached only for invalid dates or basis. An error already in state skips this
                // and keeps its own code.
                state.set_Error(SpreadsheetGear.ValueError.Num);
            }
            return 0.0;
        }
    }

    /// <summary>
    /// Accrues interest from an issue date to settlement across coupon periods that begin at a
    /// first-interest date, and returns par times the per-period rate times the summed period
    /// fractions. Argument order is issue, first interest, settlement, rate, par (default 1000),
    /// frequency, optional basis (default 0), and an optional flag (default true).
    /// </summary>
    internal class OddPeriodPriceFunction : FormulaNodes.BondFunctionBase {
        internal OddPeriodPriceFunction(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode owner, bool option) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, owner, option) {
        }

        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
            writer.SetNumber(this.ReadDouble(ref state));
        }

        /// <summary>
        /// Slot arguments sit at index through index+7. All eight offsets line up with the
        /// parameter order of ComputeOddPrice.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink) {
            if (this.CheckCountRange(ref state, 6, 8) && !state.HasError()) {
                // When state.Slots[index + 4].method_3() is true, par falls back to 1000 instead
                // of being evaluated.
                double par = state.Slots[index + 4].method_3() ? 1000.0 : this.EvaluateNumber(ref state, state.Slots[index + 4]);
                sink.SetNumber(this.ComputeOddPrice(ref state, this.CountCellsValue(ref state, state.Slots[index]), this.CountCellsValue(ref state, state.Slots[index + 1]), this.CountCellsValue(ref state, state.Slots[index + 2]), this.EvaluateNumber(ref state, state.Slots[index + 3]), par, this.CountCellsValue(ref state, state.Slots[index + 5]), (this.ArgumentCount() > 6) ? this.CountCellsValue(ref state, state.Slots[index + 6]) : 0, (this.ArgumentCount() > 7) ? this.EvaluateLogical(ref state, state.Slots[index + 7]) : true));
            }
        }

        /// <summary>
        /// Both failure branches write the recorded state into the result. Only the error-free path
        /// stores a number.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot result) {
            if (this.CheckCountRange(ref state, 6, 8)) {
                if (!state.HasError()) {
                    result.StoreNumberValue(ref state, this.ComputeOddPrice(ref state, this.CountValues(ref state, this.arguments[0]), this.CountValues(ref state, this.arguments[1]), this.CountValues(ref state, this.arguments[2]), this.EvaluateValue(ref state, this.arguments[3]), this.EvaluateNumericOr(ref state, this.arguments[4], 1000.0), this.CountValues(ref state, this.arguments[5]), (this.ArgumentCount() > 6) ? this.CountValues(ref state, this.arguments[6]) : 0, (this.ArgumentCount() > 7) ? this.EvaluateBool(ref state, this.arguments[7]) : true));
                    return;
                }
                state.WriteResult(ref result);
                return;
            } else {
                state.WriteResult(ref result);
            }
        }

        /// <summary>
        /// The evaluated path uses EvaluateNumericOr for par, with the same 1000 default as the
        /// slot path.
        /// </summary>
        internal override double ReadDouble(ref CalcEngine.EvalState state) {
            if (this.CheckCountRange(ref state, 6, 8)) {
                return this.ComputeOddPrice(ref state, this.CountValues(ref state, this.arguments[0]), this.CountValues(ref state, this.arguments[1]), this.CountValues(ref state, this.arguments[2]), this.EvaluateValue(ref state, this.arguments[3]), this.EvaluateNumericOr(ref state, this.arguments[4], 1000.0), this.CountValues(ref state, this.arguments[5]), (this.ArgumentCount() > 6) ? this.CountValues(ref state, this.arguments[6]) : 0, (this.ArgumentCount() > 7) ? this.EvaluateBool(ref state, this.arguments[7]) : true);
            }
            return 0.0;
        }

        /// <summary>
        /// Validates every input, then rolls the first-interest date forward past settlement if
        /// needed. It walks periods from the issue's starting point up to settlement, adding each
        /// period's accrued days divided by that period's length. Any failure sets Num and returns
        /// 0.0.
        /// </summary>
        private double ComputeOddPrice(ref CalcEngine.EvalState state, int issueSerial, int firstInterestSerial, int settlementSerial, double rate, double par, int frequency, int basis, bool fromIssue) {
            if (!state.HasError()) {
                bool use1904 = this.Is1904System();
                int issue = issueSerial;
                int firstInterest = firstInterestSerial;
                int settlement = settlementSerial;
                // Issue must come strictly before settlement, rate and par must be above zero,
                // frequency must be 1, 2 or 4, and basis must be 0 through 4. None of the three
                // serials may be 0.
                if (DateHelper.IsValidSerial(issueSerial, use1904) && DateHelper.IsValidSerial(firstInterestSerial, use1904) && DateHelper.IsValidSerial(settlementSerial, use1904) && issue != 0 && firstInterest != 0 && settlement != 0 && issue < settlement && !(rate <= 0.0) && !(par <= 0.0) && frequency >= 1 && frequency <= 4 && frequency != 3 && basis >= 0 && basis <= 4) {
                    // A settlement after the first-interest date moves firstInterest to the same
                    // month and day, on or after settlement.
                    if (settlement > firstInterest) {
                        DateHelper firstDate = default(DateHelper);
                        firstDate.SetSerial(firstInterest, use1904);
                        DateHelper settleDate = default(DateHelper);
                        settleDate.SetSerial(settlement, use1904);
                        int firstYear = firstDate.Year();
                        // First try the first-interest month and day in the settlement year. A
                        // negative serial from ToSerial is reported as a Num error.
                        int candidate = DateHelper.ToSerial(settleDate.Year(), firstDate.Month(), firstDate.Day(), use1904);
                        if (candidate < 0) {
                            state.set_Error(SpreadsheetGear.ValueError.Num);
                            return 0.0;
                        }
                        firstDate.SetSerial(candidate, use1904);
                        // If that candidate falls before settlement's month and day, move it into
                        // the following year.
                        if (firstDate.Month() < settleDate.Month() || (firstDate.Month() == settleDate.Month() && firstDate.Day() < settleDate.Day())) {
                            candidate = DateHelper.ToSerial(settleDate.Year() + 1, firstDate.Month(), firstDate.Day(), use1904);
                            if (candidate < 0) {
                                state.set_Error(SpreadsheetGear.ValueError.Num);
                                return 0.0;
                            }
                            firstDate.SetSerial(candidate, use1904);
                        }
                        // A February 29 first-interest date from a leap year keeps stepping the
                        // year forward until the moved date's year is also a leap year.
                        if (firstDate.Month() == 2 && firstDate.Day() == 29 && DateHelper.IsLeapYear(firstYear)) {
                            while (!DateHelper.IsLeapYear(firstDate.Year())) {
                                candidate = DateHelper.ToSerial(firstDate.Year() + 1, firstDate.Month(), firstDate.Day(), use1904);
                                if (candidate < 0) {
                                    state.set_Error(SpreadsheetGear.ValueError.Num);
                                    return 0.0;
                                }
                                firstDate.SetSerial(candidate, use1904);
                            }
                        }
                        // The moved date is turned back into a serial and replaces firstInterest
                        // for every helper call in the loop below.
                        firstInterest = DateHelper.ToSerial(firstDate.Year(), firstDate.Month(), firstDate.Day(), use1904);
                        if (firstInterest < 0) {
                            state.set_Error(SpreadsheetGear.ValueError.Num);
                            return 0.0;
                        }
                    }
                    // Catches any error raised by the helper calls above before the loop starts.
                    if (state.HasError()) {
                        return 0.0;
                    }
                    double accruedFraction = 0.0;
                    int periodStart = issue;
                    // The loop's starting point, derived from issue and firstInterest. periodStart
                    // begins at issue, so the first iteration can see a period that starts before
                    // the issue date.
                    int couponDate = (int)FormulaNodes.CouponBoundaryHelper.Calculate(ref state, issue, firstInterest, frequency, basis, use1904);
                    // Each pass handles one coupon period. Nothing else stops the loop, so it ends
                    // only once couponDate reaches settlement.
                    while (couponDate < settlement) {
                        double accruedDays = 0.0;
                        // The full length of the current period. Every accrued amount below is
                        // divided by it.
                        double periodDays = FormulaNodes.CouponDayCount.Calculate(ref state, couponDate, firstInterest, frequency, basis, use1904);
                        // The end of this period, which becomes the next couponDate and
                        // periodStart at the bottom of the loop.
                        int nextCoupon = (int)FormulaNodes.PreviousCouponDate.Calculate(ref state, periodStart, firstInterest, frequency, basis, use1904);
                        if (state.HasError()) {
                            return 0.0;
                        }
                        // This case covers a period that began before the issue date, so only the
                        // part from the issue onward accrues. If settlement also falls inside that
                        // period, the days after settlement are taken away.
                        if (couponDate < periodStart) {
                            if (settlement < nextCoupon) {
                                accruedDays = FormulaNodes.AccruedDays.Calculate(ref state, periodStart, firstInterest, frequency, basis, use1904) - FormulaNodes.AccruedDays.Calculate(ref state, settlement, firstInterest, frequency, basis, use1904);
                            } else {
                                accruedDays = FormulaNodes.AccruedDays.Calculate(ref state, periodStart, firstInterest, frequency, basis, use1904);
                            }
                        } else if (nextCoupon > settlement) {
                            // The period that contains settlement accrues only up to settlement,
                            // using the days-from-coupon-start count in CleanPriceAmount.
                            accruedDays = FormulaNodes.CleanPriceAmount.ComputeDaysBeforeCoupon(ref state, settlement, firstInterest, frequency, basis, use1904);
                        } else if ((basis != 1 && basis != 2 && basis != 3) || (nextCoupon != settlement && fromIssue)) {
                            // A completed period counts in full for bases 0 and 4. For bases 1
                            // through 3 it counts in full only when the flag is true and the
                            // period does not end exactly on settlement.
                            accruedDays = periodDays;
                        } else {
                            // Any other completed period uses the accrued-days count from
                            // periodStart.
                            accruedDays = FormulaNodes.AccruedDays.Calculate(ref state, periodStart, firstInterest, frequency, basis, use1904);
                        }
                        // Example: a partial first period of 90 out of 180 days adds 0.5.
                        accruedFraction += accruedDays / periodDays;
                        // couponDate and periodStart move together, so from the second pass on
                        // couponDate equals periodStart and the issue-period case cannot fire
                        // again.
                        couponDate = nextCoupon;
                        periodStart = couponDate;
                    }
                    // Example: par 1000, rate 0.1, frequency 2, fractions summing to 1.5 give 1000
                    // * 0.05 * 1.5 = 75.
                    return state.ValidateNumber(par * (rate / frequency) * accruedFraction);
                }
                // Reached only when validation fails. An error already in state keeps its own
                // code.
                state.set_Error(SpreadsheetGear.ValueError.Num);
            }
            return 0.0;
        }
    }

    /// <summary>
    /// Simple accrued interest from issue to settlement: rate times par times the year fraction
    /// from DaySpanAmount. Arguments are issue, settlement, rate, optional par (default 1000) and
    /// optional basis (default 0).
    /// </summary>
    internal class AccruedInterestFunction : FormulaNodes.BondFunctionBase {
        internal AccruedInterestFunction(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode owner, bool option) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, owner, option) {
        }

        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
            writer.SetNumber(this.ReadDouble(ref state));
        }

        /// <summary>
        /// Slot arguments sit at index through index+4.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink) {
            if (this.CheckCountRange(ref state, 3, 5) && !state.HasError()) {
                // Par falls back to 1000 when only three arguments were given, or when the par
                // slot's method_3() is true.
                double par = (this.ArgumentCount() == 3 || state.Slots[index + 3].method_3()) ? 1000.0 : this.EvaluateNumber(ref state, state.Slots[index + 3]);
                sink.SetNumber(this.ComputeAccruedInterest(ref state, this.CountCellsValue(ref state, state.Slots[index]), this.CountCellsValue(ref state, state.Slots[index + 1]), this.EvaluateNumber(ref state, state.Slots[index + 2]), par, (this.ArgumentCount() == 5) ? this.CountCellsValue(ref state, state.Slots[index + 4]) : 0));
            }
        }

        /// <summary>
        /// Par and basis default separately, so a four-argument call supplies par and keeps basis
        /// 0.
        /// </summary>
        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot result) {
            if (this.CheckCountRange(ref state, 3, 5)) {
                if (!state.HasError()) {
                    result.StoreNumberValue(ref state, this.ComputeAccruedInterest(ref state, this.CountValues(ref state, this.arguments[0]), this.CountValues(ref state, this.arguments[1]), this.EvaluateValue(ref state, this.arguments[2]), (this.ArgumentCount() > 3) ? this.EvaluateNumericOr(ref state, this.arguments[3], 1000.0) : 1000.0, (this.ArgumentCount() == 5) ? this.CountValues(ref state, this.arguments[4]) : 0));
                    return;
                }
                state.WriteResult(ref result);
                return;
            } else {
                state.WriteResult(ref result);
            }
        }

        internal override double ReadDouble(ref CalcEngine.EvalState state) {
            if (this.CheckCountRange(ref state, 3, 5)) {
                return this.ComputeAccruedInterest(ref state, this.CountValues(ref state, this.arguments[0]), this.CountValues(ref state, this.arguments[1]), this.EvaluateValue(ref state, this.arguments[2]), (this.ArgumentCount() > 3) ? this.EvaluateNumericOr(ref state, this.arguments[3], 1000.0) : 1000.0, (this.ArgumentCount() == 5) ? this.CountValues(ref state, this.arguments[4]) : 0);
            }
            return 0.0;
        }

        /// <summary>
        /// Example: rate 0.08, par 1000, year fraction 0.5 give 40.
        /// </summary>
        private double ComputeAccruedInterest(ref CalcEngine.EvalState state, int issueSerial, int settlementSerial, double rate, double par, int basis) {
            if (!state.HasError()) {
                bool use1904 = this.Is1904System();
                int issue = issueSerial;
                int settlement = settlementSerial;
                // The strict issue < settlement test comes first, so ComputeYearFraction never
                // needs to swap dates here. Zero serials, a non-positive rate or par, and a basis
                // outside 0..4 set Num.
                if (DateHelper.IsValidSerial(issueSerial, use1904) && DateHelper.IsValidSerial(settlementSerial, use1904) && issue != 0 && settlement != 0 && issue < settlement && !(rate <= 0.0) && !(par <= 0.0) && basis >= 0 && basis <= 4) {
                    // An error raised inside ComputeYearFraction is left in state.
                    return state.ValidateNumber(rate * par * FormulaNodes.DaySpanAmount.ComputeYearFraction(ref state, issue, settlement, basis, use1904));
                }
                state.set_Error(SpreadsheetGear.ValueError.Num);
            }
            return 0.0;
        }
    }

    /// <summary>
    /// Sums the interest part of level payments over a range of periods. The computation is shared
    /// with CumulativePrincipalFunction through the final interestOnly flag.
    /// </summary>
    internal class CumulativeInterestFunction : FormulaNodes.ArgumentCheckedFunctionBase {
        internal CumulativeInterestFunction(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode owner) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, owner) {
        }

        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
            writer.SetNumber(this.ReadDouble(ref state));
        }

        /// <summary>
        /// Exactly six slot arguments are read, from index to index+5, in the same order as the
        /// parameters of ComputeCumulativeInterest.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink) {
            if (this.CheckExactCount(ref state, 6) && !state.HasError()) {
                sink.SetNumber(FormulaNodes.CumulativeInterestFunction.ComputeCumulativeInterest(ref state, this.EvaluateNumber(ref state, state.Slots[index]), this.EvaluateNumber(ref state, state.Slots[index + 1]), this.EvaluateNumber(ref state, state.Slots[index + 2]), this.EvaluateNumber(ref state, state.Slots[index + 3]), this.EvaluateNumber(ref state, state.Slots[index + 4]), this.EvaluateNumber(ref state, state.Slots[index + 5]), true));
            }
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot result) {
            if (this.CheckExactCount(ref state, 6)) {
                if (!state.HasError()) {
                    result.StoreNumberValue(ref state, FormulaNodes.CumulativeInterestFunction.ComputeCumulativeInterest(ref state, this.EvaluateValue(ref state, this.arguments[0]), this.EvaluateValue(ref state, this.arguments[1]), this.EvaluateValue(ref state, this.arguments[2]), this.EvaluateValue(ref state, this.arguments[3]), this.EvaluateValue(ref state, this.arguments[4]), this.EvaluateValue(ref state, this.arguments[5]), true));
                    return;
                }
                state.WriteResult(ref result);
                return;
            } else {
                state.WriteResult(ref result);
            }
        }

        internal override double ReadDouble(ref CalcEngine.EvalState state) {
            if (this.CheckExactCount(ref state, 6)) {
                return FormulaNodes.CumulativeInterestFunction.ComputeCumulativeInterest(ref state, this.EvaluateValue(ref state, this.arguments[0]), this.EvaluateValue(ref state, this.arguments[1]), this.EvaluateValue(ref state, this.arguments[2]), this.EvaluateValue(ref state, this.arguments[3]), this.EvaluateValue(ref state, this.arguments[4]), this.EvaluateValue(ref state, this.arguments[5]), true);
            }
            return 0.0;
        }

        /// <summary>
        /// Rebuilds the loan's amortization period by period from 1 to endPeriod, and sums either
        /// the interest or the principal part for periods from startPeriod onward. Invalid inputs
        /// set Num. A failure inside Payment leaves its error in state and returns 0.0.
        /// </summary>
        internal static double ComputeCumulativeInterest(ref CalcEngine.EvalState state, double rate, double periods, double balance, double startValue, double endValue, double typeValue, bool interestOnly) {
            if (!state.HasError()) {
                // Period counts and type are truncated toward zero. For example, 2.9 periods
                // becomes 2.
                int periodCount = (int)periods;
                int startPeriod = (int)startValue;
                int endPeriod = (int)endValue;
                int paymentType = (int)typeValue;
                // The rate and starting balance must be above zero, there must be at least one
                // period, 1 <= start <= end must hold, and the type must truncate to 0 or 1. The
                // negative test is made on the raw typeValue, so -0.5 is rejected even though it
                // truncates to 0.
                if (!(rate <= 0.0) && periodCount > 0 && !(balance <= 0.0) && startPeriod >= 1 && endPeriod >= startPeriod && !(typeValue < 0.0) && paymentType <= 1) {
                    // One level payment for the whole loan, with a future value of 0 and the given
                    // payment type. The loop below applies it in every period.
                    double payment = FormulaNodes.CashFlowEvaluator.Payment(ref state, rate, periodCount, balance, 0.0, paymentType);
                    if (!state.HasError()) {
                        double total = 0.0;
                        // The loop always starts at period 1, because each period's interest
                        // depends on the balance left by the earlier ones. Its cost grows with
                        // endPeriod, not with the width of the range.
                        for (int period = 1; period <= endPeriod; period++) {
                            // Interest is recorded as the negative of balance times rate. With
                            // type 1 the first payment comes at the start, so no interest has
                            // built up yet. Example: balance 1000 at rate 0.01 gives -10.
                            double interest = ((paymentType == 1 && period == 1) ? 0.0 : (-balance * rate));
                            // The principal part is whatever the payment leaves after the interest
                            // part.
                            double principal = payment - interest;
                            // The balance is updated before the range check, so periods before
                            // startPeriod still advance it.
                            balance += principal;
                            // Only periods inside the requested range add to the total.
                            if (period >= startPeriod) {
                                if (interestOnly) {
                                    total += interest;
                                } else {
                                    total += principal;
                                }
                            }
                        }
                        // The total comes back through ValidateNumber like the other results in
                        // this file.
                        return state.ValidateNumber(total);
                    }
                } else {
                    // Reached for any failed input test. An error already in state skips this.
                    state.set_Error(SpreadsheetGear.ValueError.Num);
                }
            }
            return 0.0;
        }
    }

    /// <summary>
    /// Shares CumulativeInterestFunction.ComputeCumulativeInterest, passing false so the principal
    /// parts are summed instead of the interest parts.
    /// </summary>
    internal class CumulativePrincipalFunction : FormulaNodes.ArgumentCheckedFunctionBase {
        internal CumulativePrincipalFunction(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode owner) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, owner) {
        }

        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
            writer.SetNumber(this.ReadDouble(ref state));
        }

        internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink) {
            if (this.CheckExactCount(ref state, 6) && !state.HasError()) {
                // Same slot layout as the interest version. Only the final argument differs.
                sink.SetNumber(FormulaNodes.CumulativeInterestFunction.ComputeCumulativeInterest(ref state, this.EvaluateNumber(ref state, state.Slots[index]), this.EvaluateNumber(ref state, state.Slots[index + 1]), this.EvaluateNumber(ref state, state.Slots[index + 2]), this.EvaluateNumber(ref state, state.Slots[index + 3]), this.EvaluateNumber(ref state, state.Slots[index + 4]), this.EvaluateNumber(ref state, state.Slots[index + 5]), false));
            }
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot result) {
            if (this.CheckExactCount(ref state, 6)) {
                if (!state.HasError()) {
                    result.StoreNumberValue(ref state, FormulaNodes.CumulativeInterestFunction.ComputeCumulativeInterest(ref state, this.EvaluateValue(ref state, this.arguments[0]), this.EvaluateValue(ref state, this.arguments[1]), this.EvaluateValue(ref state, this.arguments[2]), this.EvaluateValue(ref state, this.arguments[3]), this.EvaluateValue(ref state, this.arguments[4]), this.EvaluateValue(ref state, this.arguments[5]), false));
                    return;
                }
                state.WriteResult(ref result);
                return;
            } else {
                state.WriteResult(ref result);
            }
        }

        internal override double ReadDouble(ref CalcEngine.EvalState state) {
            if (this.CheckExactCount(ref state, 6)) {
                return FormulaNodes.CumulativeInterestFunction.ComputeCumulativeInterest(ref state, this.EvaluateValue(ref state, this.arguments[0]), this.EvaluateValue(ref state, this.arguments[1]), this.EvaluateValue(ref state, this.arguments[2]), this.EvaluateValue(ref state, this.arguments[3]), this.EvaluateValue(ref state, this.arguments[4]), this.EvaluateValue(ref state, this.arguments[5]), false);
            }
            return 0.0;
        }
    }

    /// <summary>
    /// Counts days from the start of the coupon period up to settlement. ComputeDaysBeforeCoupon is
    /// static and is also used by OddPeriodPriceFunction for the period that contains settlement.
    /// </summary>
    internal class CleanPriceAmount : FormulaNodes.BondFunctionBase {
        internal CleanPriceAmount(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode owner, bool option) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, owner, option) {
        }

        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
            writer.SetNumber(this.ReadDouble(ref state));
        }

        /// <summary>
        /// Slot arguments are settlement, maturity, frequency, and an optional basis that defaults
        /// to 0.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink) {
            if (this.CheckCountRange(ref state, 3, 4) && !state.HasError()) {
                sink.SetNumber(ComputeDaysBeforeCoupon(ref state, this.CountCellsValue(ref state, state.Slots[index]), this.CountCellsValue(ref state, state.Slots[index + 1]), this.CountCellsValue(ref state, state.Slots[index + 2]), (this.ArgumentCount() == 4) ? this.CountCellsValue(ref state, state.Slots[index + 3]) : 0, this.Is1904System()));
            }
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot result) {
            if (!this.CheckCountRange(ref state, 3, 4)) {
                state.WriteResult(ref result);
                return;
            }
            if (!state.HasError()) {
                result.StoreNumberValue(ref state, ComputeDaysBeforeCoupon(ref state, this.CountValues(ref state, this.arguments[0]), this.CountValues(ref state, this.arguments[1]), this.CountValues(ref state, this.arguments[2]), (this.ArgumentCount() == 4) ? this.CountValues(ref state, this.arguments[3]) : 0, this.Is1904System()));
                return;
            }
            state.WriteResult(ref result);
        }

        internal override double ReadDouble(ref CalcEngine.EvalState state) {
            if (this.CheckCountRange(ref state, 3, 4)) {
                return ComputeDaysBeforeCoupon(ref state, this.CountValues(ref state, this.arguments[0]), this.CountValues(ref state, this.arguments[1]), this.CountValues(ref state, this.arguments[2]), (this.ArgumentCount() == 4) ? this.CountValues(ref state, this.arguments[3]) : 0, this.Is1904System());
            }
            return 0.0;
        }

        /// <summary>
        /// Settlement must come before maturity, frequency must be 1, 2 or 4, and basis must be 0
        /// through 4. Otherwise Num is set and 0.0 returned.
        /// </summary>
        internal static double ComputeDaysBeforeCoupon(ref CalcEngine.EvalState state, int settlement, int maturity, int frequency, int basis, bool use1904) {
            if (!state.HasError()) {
                if (DateHelper.IsValidSerial(settlement, use1904) && DateHelper.IsValidSerial(maturity, use1904) && settlement < maturity && frequency >= 1 && frequency <= 4 && frequency != 3 && basis >= 0 && basis <= 4) {
                    // The period start is taken from CouponBoundaryHelper using settlement and
                    // maturity. The day count is measured from it.
                    int couponStart = (int)FormulaNodes.CouponBoundaryHelper.Calculate(ref state, settlement, maturity, frequency, basis, use1904);
                    int days;
                    // Bases 1 through 3 use the actual serial difference. For example, a period
                    // start 45 serials before settlement gives 45.
                    if (basis != 0 && basis != 4) {
                        days = settlement - couponStart;
                    } else {
                        DateHelper settleDate = default(DateHelper);
                        settleDate.SetSerial(settlement, use1904);
                        // Bases 0 and 4 use ComputeDays360, with the flag true only for basis 4.
                        days = (int)FormulaNodes.DayCountHelper.ComputeDays360(ref state, couponStart, settlement, basis == 4, use1904);
                        DateHelper maturityDate = default(DateHelper);
                        maturityDate.SetSerial(maturity, use1904);
                        // Basis 0 with annual coupons, maturity on February 28 or later, and
                        // settlement on day 31 gets one extra day.
                        if (basis == 0 && frequency == 1 && maturityDate.Month() == 2 && maturityDate.Day() >= 28 && settleDate.Day() == 31) {
                            days++;
                        }
                        // A negative 30/360 count is clamped to 0. Actual-day bases skip this
                        // clamp.
                        if (days < 0) {
                            days = 0;
                        }
                    }
                    // Returned as a double through ValidateNumber, although the count itself is an
                    // int.
                    return state.ValidateNumber(days);
                }
                state.set_Error(SpreadsheetGear.ValueError.Num);
            }
            return 0.0;
        }
    }

    internal partial class CouponDayCount : FormulaNodes.BondFunctionBase {
        /// <summary>
        /// Another wrapper over a static Calculate. Its arguments are settlement, maturity,
        /// frequency, an optional basis (default 0) and the workbook's 1904 flag.
        /// OddPeriodPriceFunction calls the same Calculate for the length of each period.
        /// </summary>
        internal CouponDayCount(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode owner, bool option) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, owner, option) {
        }

        internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
            writer.SetNumber(this.ReadDouble(ref state));
        }

        /// <summary>
        /// Nothing reaches the sink when the count is outside 3 to 4 or state already holds an
        /// error.
        /// </summary>
        internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink) {
            if (this.CheckCountRange(ref state, 3, 4) && !state.HasError()) {
                sink.SetNumber(Calculate(ref state, this.CountCellsValue(ref state, state.Slots[index]), this.CountCellsValue(ref state, state.Slots[index + 1]), this.CountCellsValue(ref state, state.Slots[index + 2]), (this.ArgumentCount() == 4) ? this.CountCellsValue(ref state, state.Slots[index + 3]) : 0, this.Is1904System()));
            }
        }

        internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot result) {
            if (!this.CheckCountRange(ref state, 3, 4)) {
                state.WriteResult(ref result);
                return;
            }
            if (!state.HasError()) {
                result.StoreNumberValue(ref state, Calculate(ref state, this.CountValues(ref state, this.arguments[0]), this.CountValues(ref state, this.arguments[1]), this.CountValues(ref state, this.arguments[2]), (this.ArgumentCount() == 4) ? this.CountValues(ref state, this.arguments[3]) : 0, this.Is1904System()));
                return;
            }
            state.WriteResult(ref result);
        }

        /// <summary>
        /// Returns 0.0 on a count error, with the failure left in state.
        /// </summary>
        internal override double ReadDouble(ref CalcEngine.EvalState state) {
            if (this.CheckCountRange(ref state, 3, 4)) {
                return Calculate(ref state, this.CountValues(ref state, this.arguments[0]), this.CountValues(ref state, this.arguments[1]), this.CountValues(ref state, this.arguments[2]), (this.ArgumentCount() == 4) ? this.CountValues(ref state, this.arguments[3]) : 0, this.Is1904System());
            }
            return 0.0;
        }
    }
}
