/*
 * Implements bond coupon-schedule spreadsheet functions and two shared bases for date functions.
 * CouponBoundaryHelper.Calculate finds the coupon date on or before settlement by stepping from
 * maturity's month and day. PreviousCouponDate.Calculate moves that date forward one period, and
 * CouponDayCount, AccruedDays and CouponCount derive day or period counts from those two dates.
 * Each function node has four entry points (BindTo, StoreError, ReadCoordinate, ReadDouble) that
 * read three or four arguments, default basis to 0, and call its static Calculate. Each Calculate
 * returns 0 if the shared EvalState already holds an error, and sets a Num error for bad input.
 * DateFunctionBase evaluates arguments into pushed state levels and streams their values to the
 * state.
 */
using SpreadsheetGear;

internal partial class FormulaNodes
{
	internal partial class CouponDayCount : FormulaNodes.BondFunctionBase
	{
		/// <summary>
		/// Returns the length in days of the coupon period around settlement. For basis 1 it is the
		/// actual gap between PreviousCouponDate's date and CouponBoundaryHelper's date. For basis
		/// 3 it is 365/frequency, and for any other basis 360/frequency; for example, frequency 4
		/// with basis 0 gives 90.
		/// </summary>
		internal static double Calculate( ref CalcEngine.EvalState state, int settlement, int maturity, int frequency, int basis, bool use1904System )
		{
			if (!state.HasError())
			{
				// Accepted input, repeated in every Calculate here: both serials valid for the
				// date system, settlement strictly before maturity, frequency 1, 2 or 4, and basis
				// 0 through 4. Anything else sets a Num error and returns 0.
				if (DateHelper.IsValidSerial(settlement, use1904System) && DateHelper.IsValidSerial(maturity, use1904System) && settlement < maturity
					&& frequency >= 1 && frequency <= 4 && frequency != 3 && basis >= 0 && basis <= 4)
				{
					double days = 360.0 / frequency;
					if (basis == 1)
					{
						days = PreviousCouponDate.Calculate(ref state, settlement, maturity, frequency, basis, use1904System)
							- CouponBoundaryHelper.Calculate(ref state, settlement, maturity, frequency, basis, use1904System);
					}
					else if (basis == 3)
					{
						days = 365.0 / frequency;
					}
					return state.ValidateNumber(days);
				}
				state.set_Error(ValueError.Num);
			}
			return 0.0;
		}
	}

	/// <summary>
	/// Counts days from settlement to the coupon date that PreviousCouponDate.Calculate returns.
	/// Bases 0 and 4 use 30-day-month arithmetic; the other bases use a plain serial difference.
	/// </summary>
	internal class AccruedDays : FormulaNodes.BondFunctionBase
	{
		internal AccruedDays( CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] arguments, FormulaNode parameters, bool use1904System )
			: base( engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, arguments, parameters, use1904System )
		{
		}

		internal override void BindTo( ref CalcEngine.EvalState state, ResultWriter writer )
		{
			writer.SetNumber( ReadDouble( ref state ) );
		}

		internal override void StoreError( ref CalcEngine.EvalState state, int index, ResultSink result )
		{
			// Arguments sit in consecutive slots starting at index. A count outside 3 to 4, or an
			// existing error, leaves result untouched.
			if (!CheckCountRange(ref state, 3, 4) || state.HasError())
				return;

			int settlement = CountCellsValue(ref state, state.Slots[index]);
			int maturity = CountCellsValue(ref state, state.Slots[index + 1]);
			int frequency = CountCellsValue(ref state, state.Slots[index + 2]);
			// Without a fourth argument the basis is 0.
			int basis = ArgumentCount() == 4 ? CountCellsValue(ref state, state.Slots[index + 3]) : 0;
			result.SetNumber( Calculate( ref state, settlement, maturity, frequency, basis, Is1904System() ) );
		}

		internal override void ReadCoordinate( ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot )
		{
			// When the count check fails or an error is pending, the state's current result is
			// written to the slot instead of a number.
			if (CheckCountRange(ref state, 3, 4) && !state.HasError())
			{
				int basis = ArgumentCount() == 4 ? CountValues(ref state, arguments[3]) : 0;
				slot.StoreNumberValue( ref state, Calculate( ref state, CountValues(ref state, arguments[0]), CountValues(ref state, arguments[1]), CountValues(ref state, arguments[2]), basis, Is1904System() ) );
			}
			else
			{
				state.WriteResult(ref slot);
			}
		}

		internal override double ReadDouble( ref CalcEngine.EvalState state )
		{
			// Only the count is checked here; a pending error is caught at the start of Calculate.
			if (!CheckCountRange(ref state, 3, 4))
				return 0.0;

			int basis = ArgumentCount() == 4 ? CountValues(ref state, arguments[3]) : 0;
			return Calculate( ref state, CountValues(ref state, arguments[0]), CountValues(ref state, arguments[1]), CountValues(ref state, arguments[2]), basis, Is1904System() );
		}

		internal static double Calculate( ref CalcEngine.EvalState state, int settlement, int maturity, int frequency, int basis, bool use1904System )
		{
			if (state.HasError())
				return 0.0;

			if (!(DateHelper.IsValidSerial(settlement, use1904System) && DateHelper.IsValidSerial(maturity, use1904System) && settlement < maturity
				&& frequency >= 1 && frequency <= 4 && frequency != 3 && basis >= 0 && basis <= 4))
			{
				state.set_Error(ValueError.Num);
				return 0.0;
			}

			double days = 0.0;
			// Bases 1, 2 and 3 count actual days, so the answer is simply the following coupon
			// serial minus settlement.
			if (basis != 0 && basis != 4)
			{
				days = PreviousCouponDate.Calculate(ref state, settlement, maturity, frequency, basis, use1904System) - settlement;
				return state.ValidateNumber(days);
			}

			DateHelper settleDate = default(DateHelper);
			DateHelper nextDate = default(DateHelper);
			// nextCoupon comes from PreviousCouponDate and previousCoupon from
			// CouponBoundaryHelper. Both are truncated to int serials so they can be compared with
			// settlement.
			int nextCoupon = (int)PreviousCouponDate.Calculate(ref state, settlement, maturity, frequency, basis, use1904System);
			int previousCoupon = (int)CouponBoundaryHelper.Calculate(ref state, settlement, maturity, frequency, basis, use1904System);
			settleDate.SetSerial(settlement, use1904System);
			nextDate.SetSerial(nextCoupon, use1904System);
			int settleDay = settleDate.Day();
			int settleMonth = settleDate.Month();
			int settleYear = settleDate.Year();
			int nextDay = nextDate.Day();
			int nextMonth = nextDate.Month();
			int nextYear = nextDate.Year();
			// Whole calendar months from settlement's month to the next coupon's month, across
			// year boundaries. For example, Nov 2024 to Feb 2025 gives 2 - 11 + 12 = 3.
			int months = nextMonth - settleMonth + 12 * (nextYear - settleYear);

			if (basis == 0)
			{
				// A settlement on day 31 counts as day 30 only when it is the previous coupon date
				// or the day after it. Otherwise it rolls to day 1 of the next month, wrapping
				// December into January of the next year, and months is recomputed for the new
				// start.
				if (settleDay == 31)
				{
					if (settlement == previousCoupon || settlement == previousCoupon + 1)
					{
						settleDay = 30;
					}
					else
					{
						settleDay = 1;
						settleMonth++;
						if (settleMonth > 12)
						{
							settleMonth -= 12;
							settleYear++;
						}
						months = nextMonth - settleMonth + 12 * (nextYear - settleYear);
					}
				}

				if (months == 0)
				{
					// Within one month, a next-coupon day equal to ReadMinArgCount for its month
					// is treated as day 30.
					days = nextDay == ReadMinArgCount(nextYear, nextMonth) ? 30 - settleDay : nextDay - settleDay;
				}
				else
				{
					// A February settlement that sits on the previous coupon and on the day
					// ReadMinArgCount gives for February contributes no days from its own month.
					// Otherwise settlement contributes 30 minus its day, and each full month
					// between adds 30.
					if (settleMonth == 2 && ReadMinArgCount(settleYear, settleMonth) == settleDay && settlement == previousCoupon)
						days = 0.0;
					else
						days = 30 - settleDay;
					days += (months - 1) * 30;
					days += nextDay == ReadMinArgCount(nextYear, nextMonth) ? 30 : nextDay;
				}
			}
			else
			{
				// Basis 4 caps both days at 30. Example: settlement Mar 31 and next coupon Jun 30
				// give 0 + 2*30 + 30 = 90.
				if (settleDay == 31)
					settleDay = 30;
				if (nextDay == 31)
					nextDay = 30;

				if (months == 0)
				{
					days = nextDay - settleDay;
				}
				else
				{
					days = 30 - settleDay;
					days += (months - 1) * 30;
					days += nextDay;
				}
			}
			return state.ValidateNumber(days);
		}
	}

	/// <summary>
	/// Returns the serial of the coupon date one period after the date CouponBoundaryHelper
	/// returns.
	/// </summary>
	internal class PreviousCouponDate : FormulaNodes.BondFunctionBase
	{
		internal PreviousCouponDate( CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] arguments, FormulaNode parameters, bool use1904System )
			: base( engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, arguments, parameters, use1904System )
		{
		}

		internal override void BindTo( ref CalcEngine.EvalState state, ResultWriter writer )
		{
			writer.SetNumber( ReadDouble( ref state ) );
		}

		internal override void StoreError( ref CalcEngine.EvalState state, int index, ResultSink result )
		{
			if (!CheckCountRange(ref state, 3, 4) || state.HasError())
				return;

			int settlement = CountCellsValue(ref state, state.Slots[index]);
			int maturity = CountCellsValue(ref state, state.Slots[index + 1]);
			int frequency = CountCellsValue(ref state, state.Slots[index + 2]);
			int basis = ArgumentCount() == 4 ? CountCellsValue(ref state, state.Slots[index + 3]) : 0;
			result.SetNumber( Calculate( ref state, settlement, maturity, frequency, basis, Is1904System() ) );
		}

		internal override void ReadCoordinate( ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot )
		{
			if (CheckCountRange(ref state, 3, 4) && !state.HasError())
			{
				int basis = ArgumentCount() == 4 ? CountValues(ref state, arguments[3]) : 0;
				slot.StoreNumberValue( ref state, Calculate( ref state, CountValues(ref state, arguments[0]), CountValues(ref state, arguments[1]), CountValues(ref state, arguments[2]), basis, Is1904System() ) );
			}
			else
			{
				state.WriteResult(ref slot);
			}
		}

		internal override double ReadDouble( ref CalcEngine.EvalState state )
		{
			if (!CheckCountRange(ref state, 3, 4))
				return 0.0;

			int basis = ArgumentCount() == 4 ? CountValues(ref state, arguments[3]) : 0;
			return Calculate( ref state, CountValues(ref state, arguments[0]), CountValues(ref state, arguments[1]), CountValues(ref state, arguments[2]), basis, Is1904System() );
		}

		internal static double Calculate( ref CalcEngine.EvalState state, int settlement, int maturity, int frequency, int basis, bool use1904System )
		{
			if (state.HasError())
				return 0.0;

			if (!(DateHelper.IsValidSerial(settlement, use1904System) && DateHelper.IsValidSerial(maturity, use1904System) && settlement < maturity
				&& frequency >= 1 && frequency <= 4 && frequency != 3 && basis >= 0 && basis <= 4))
			{
				state.set_Error(ValueError.Num);
				return 0.0;
			}

			// The period is 12/frequency months, added to the month of the boundary date, with a
			// single wrap into the next year. For example, December with frequency 1 gives 24,
			// which becomes month 12 of the following year.
			int previousCoupon = (int)CouponBoundaryHelper.Calculate(ref state, settlement, maturity, frequency, basis, use1904System);
			DateHelper date = default(DateHelper);
			date.SetSerial(previousCoupon, use1904System);
			int month = date.Month() + 12 / frequency;
			int year = date.Year();
			if (month > 12)
			{
				month -= 12;
				year++;
			}

			date.SetSerial(maturity, use1904System);
			int day = date.Day();
			// The day follows maturity's day. It is pinned to ReadMinArgCount of the target month
			// when maturity sits on its own month's ReadMinArgCount value or when the day exceeds
			// the target's value.
			int maturityMonthDays = ReadMinArgCount(date.Year(), date.Month());
			int monthDays = ReadMinArgCount(year, month);
			if (date.Day() == maturityMonthDays || day > monthDays)
				day = monthDays;

			int serial = DateHelper.ToSerial(year, month, day, use1904System);
			// A negative serial from ToSerial marks an unrepresentable date; ValidateNumber still
			// receives it after the error is set.
			if (serial < 0)
				state.set_Error(ValueError.Num);
			return state.ValidateNumber(serial);
		}
	}

	/// <summary>
	/// Counts coupon periods from the boundary date that CouponBoundaryHelper returns up to
	/// maturity.
	/// </summary>
	internal class CouponCount : FormulaNodes.BondFunctionBase
	{
		internal CouponCount( CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] arguments, FormulaNode parameters, bool use1904System )
			: base( engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, arguments, parameters, use1904System )
		{
		}

		internal override void BindTo( ref CalcEngine.EvalState state, ResultWriter writer )
		{
			writer.SetNumber( ReadDouble( ref state ) );
		}

		internal override void StoreError( ref CalcEngine.EvalState state, int index, ResultSink result )
		{
			if (!CheckCountRange(ref state, 3, 4) || state.HasError())
				return;

			int settlement = CountCellsValue(ref state, state.Slots[index]);
			int maturity = CountCellsValue(ref state, state.Slots[index + 1]);
			int frequency = CountCellsValue(ref state, state.Slots[index + 2]);
			int basis = ArgumentCount() == 4 ? CountCellsValue(ref state, state.Slots[index + 3]) : 0;
			result.SetNumber( Calculate( ref state, settlement, maturity, frequency, basis, Is1904System() ) );
		}

		internal override void ReadCoordinate( ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot )
		{
			if (CheckCountRange(ref state, 3, 4) && !state.HasError())
			{
				int basis = ArgumentCount() == 4 ? CountValues(ref state, arguments[3]) : 0;
				slot.StoreNumberValue( ref state, Calculate( ref state, CountValues(ref state, arguments[0]), CountValues(ref state, arguments[1]), CountValues(ref state, arguments[2]), basis, Is1904System() ) );
			}
			else
			{
				state.WriteResult(ref slot);
			}
		}

		internal override double ReadDouble( ref CalcEngine.EvalState state )
		{
			if (!CheckCountRange(ref state, 3, 4))
				return 0.0;

			int basis = ArgumentCount() == 4 ? CountValues(ref state, arguments[3]) : 0;
			return Calculate( ref state, CountValues(ref state, arguments[0]), CountValues(ref state, arguments[1]), CountValues(ref state, arguments[2]), basis, Is1904System() );
		}

		internal static double Calculate( ref CalcEngine.EvalState state, int settlement, int maturity, int frequency, int basis, bool use1904System )
		{
			if (state.HasError())
				return 0.0;

			if (!(DateHelper.IsValidSerial(settlement, use1904System) && DateHelper.IsValidSerial(maturity, use1904System) && settlement < maturity
				&& frequency >= 1 && frequency <= 4 && frequency != 3 && basis >= 0 && basis <= 4))
			{
				state.set_Error(ValueError.Num);
				return 0.0;
			}

			double previousCoupon = CouponBoundaryHelper.Calculate(ref state, settlement, maturity, frequency, basis, use1904System);
			DateHelper date = default(DateHelper);
			date.SetSerial(maturity, use1904System);
			int maturityYear = date.Year();
			int maturityMonth = date.Month();
			date.SetSerial(previousCoupon, use1904System);
			int previousYear = date.Year();
			int previousMonth = date.Month();
			// Months are multiplied by frequency and divided by 12 in integer arithmetic, so
			// partial periods are dropped. Example: maturity Jun 2030, boundary Dec 2024,
			// frequency 2 gives (72 - 6) * 2 / 12 = 11.
			return state.ValidateNumber((12 * (maturityYear - previousYear) + (maturityMonth - previousMonth)) * frequency / 12);
		}
	}

	/// <summary>
	/// Finds the coupon date on or before settlement, assuming coupons fall on maturity's day of
	/// month every 12/frequency months. The other coupon functions build on its result.
	/// </summary>
	internal class CouponBoundaryHelper : FormulaNodes.BondFunctionBase
	{
		internal CouponBoundaryHelper( CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] arguments, FormulaNode parameters, bool use1904System )
			: base( engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, arguments, parameters, use1904System )
		{
		}

		internal override void BindTo( ref CalcEngine.EvalState state, ResultWriter writer )
		{
			writer.SetNumber( ReadDouble( ref state ) );
		}

		internal override void StoreError( ref CalcEngine.EvalState state, int index, ResultSink result )
		{
			if (!CheckCountRange(ref state, 3, 4) || state.HasError())
				return;

			int settlement = CountCellsValue(ref state, state.Slots[index]);
			int maturity = CountCellsValue(ref state, state.Slots[index + 1]);
			int frequency = CountCellsValue(ref state, state.Slots[index + 2]);
			int basis = ArgumentCount() == 4 ? CountCellsValue(ref state, state.Slots[index + 3]) : 0;
			result.SetNumber( Calculate( ref state, settlement, maturity, frequency, basis, Is1904System() ) );
		}

		internal override void ReadCoordinate( ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot )
		{
			if (CheckCountRange(ref state, 3, 4) && !state.HasError())
			{
				int basis = ArgumentCount() == 4 ? CountValues(ref state, arguments[3]) : 0;
				slot.StoreNumberValue( ref state, Calculate( ref state, CountValues(ref state, arguments[0]), CountValues(ref state, arguments[1]), CountValues(ref state, arguments[2]), basis, Is1904System() ) );
			}
			else
			{
				state.WriteResult(ref slot);
			}
		}

		internal override double ReadDouble( ref CalcEngine.EvalState state )
		{
			if (!CheckCountRange(ref state, 3, 4))
				return 0.0;

			int basis = ArgumentCount() == 4 ? CountValues(ref state, arguments[3]) : 0;
			return Calculate( ref state, CountValues(ref state, arguments[0]), CountValues(ref state, arguments[1]), CountValues(ref state, arguments[2]), basis, Is1904System() );
		}

		internal static double Calculate( ref CalcEngine.EvalState state, int settlement, int maturity, int frequency, int basis, bool use1904System )
		{
			if (state.HasError())
				return 0.0;

			if (!(DateHelper.IsValidSerial(settlement, use1904System) && DateHelper.IsValidSerial(maturity, use1904System) && settlement < maturity
				&& frequency >= 1 && frequency <= 4 && frequency != 3 && basis >= 0 && basis <= 4))
			{
				state.set_Error(ValueError.Num);
				return 0.0;
			}

			DateHelper settleDate = default(DateHelper);
			DateHelper maturityDate = default(DateHelper);
			settleDate.SetSerial(settlement, use1904System);
			maturityDate.SetSerial(maturity, use1904System);
			int maturityDay = maturityDate.Day();
			int maturityMonth = maturityDate.Month();
			int maturityYear = maturityDate.Year();
			// The search starts from maturity's month and day placed in settlement's year. The day
			// is clamped to ReadMinArgCount for that year and month.
			int day = maturityDay;
			int year = settleDate.Year();
			int month = maturityMonth;
			if (day > ReadMinArgCount(year, month))
				day = ReadMinArgCount(year, month);

			int serial = DateHelper.ToSerial(year, month, day, use1904System);
			if (serial < 0)
			{
				state.set_Error(ValueError.Num);
				return 0.0;
			}

			// If that date falls after settlement, the search moves back a year. A year before
			// 1900 yields serial 0 with day 0 and month 1 rather than an error.
			if (serial > settlement)
			{
				year--;
				if (day > ReadMinArgCount(year, month))
					day = ReadMinArgCount(year, month);
				if (year < 1900)
				{
					day = 0;
					month = 1;
					year = 1900;
					serial = 0;
				}
				else
				{
					serial = DateHelper.ToSerial(year, month, day, use1904System);
				}
				if (serial < 0)
				{
					state.set_Error(ValueError.Num);
					return 0.0;
				}
			}

			// Jumps forward by whole periods toward settlement. Example: settlement May 10 2024,
			// maturity Nov 15, frequency 2: start Nov 15 2023, periods = (5 - 11 + 12) * 2 / 12 =
			// 1, month 11 + 6 = 17, which becomes May 2024.
			int periods = (settleDate.Month() - month + 12 * (settleDate.Year() - year)) * frequency / 12;
			month += periods * 12 / frequency;
			if (month > 12)
			{
				year++;
				month -= 12;
			}
			if (day > ReadMinArgCount(year, month))
				day = ReadMinArgCount(year, month);

			serial = DateHelper.ToSerial(year, month, day, use1904System);
			if (serial < 0)
			{
				state.set_Error(ValueError.Num);
				return 0.0;
			}

			int maturityMonthDays = ReadMinArgCount(maturityDate.Year(), maturityDate.Month());
			// Steps back one period while the candidate shares settlement's year and month but
			// falls on a later day. In the example above, May 15 2024 is after May 10, so the loop
			// returns Nov 15 2023. When maturity's day equals ReadMinArgCount for its month, every
			// candidate day is pinned the same way.
			while (true)
			{
				int monthDays = ReadMinArgCount(year, month);
				if (maturityDate.Day() == maturityMonthDays || day > monthDays)
					day = monthDays;

				if (settleDate.Month() != month || settleDate.Year() != year || settleDate.Day() >= day)
					break;

				// step back one coupon period
				month -= 12 / frequency;
				if (month < 1)
				{
					year--;
					month += 12;
				}
				day = maturityDay;
				if (day > ReadMinArgCount(year, month) || maturityDay == ReadMinArgCount(maturityYear, maturityMonth))
					day = ReadMinArgCount(year, month);
			}

			serial = DateHelper.ToSerial(year, month, day, use1904System);
			if (serial < 0)
			{
				state.set_Error(ValueError.Num);
				return 0.0;
			}
			return state.ValidateNumber(serial);
		}
	}

	/// <summary>
	/// Base for date functions: each result path goes through ReadDouble, which subclasses supply.
	/// </summary>
	internal abstract class DateFunctionBase : FormulaNodes.ArgumentCheckedFunctionBase
	{
		internal DateFunctionBase( CalcEngine engine, ArgumentTypes.FunctionKind kind, FunctionFlags flags, FormulaNode[] arguments, FormulaNode parameters )
			: base( engine, kind, flags, arguments, parameters )
		{
		}

		internal override void BindTo( ref CalcEngine.EvalState state, ResultWriter writer )
		{
			writer.SetNumber( ReadDouble( ref state ) );
		}

		internal override void ReadCoordinate( ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot )
		{
			slot.StoreNumberValue( ref state, ReadDouble( ref state ) );
		}

		internal override void StoreNumber( ref CalcEngine.EvalState state )
		{
			state.ResultStack.Push( ReadDouble( ref state ) );
		}

		/// <summary>
		/// No argument index is accepted, for any index.
		/// </summary>
		internal override bool AcceptsArgumentIndex( int index )
		{
			return false;
		}

		/// <summary>
		/// Empty hook; subclasses may override it.
		/// </summary>
		protected virtual void OnEvaluated( ref CalcEngine.EvalState state )
		{
		}

		/// <summary>
		/// Evaluates each argument into its own pushed level, using Emit when asReference is set
		/// and BindTo otherwise. Values are pushed from the slots that start just past the
		/// SlotIndex captured before the loop. The levels are popped only after PushArguments has
		/// read them, so the slots still hold the values.
		/// </summary>
		protected void EvaluateArguments( ref CalcEngine.EvalState state, bool asReference )
		{
			int first = state.SlotIndex + 1;
			for (int i = 0; i < ArgumentCount(); i++)
			{
				state.PushLevel();
				ResultWriter writer = state.CurrentNode2();
				if (asReference)
					arguments[i].Emit(ref state, writer);
				else
					arguments[i].BindTo(ref state, writer);
			}
			PushArguments(ref state, first, ArgumentCount());
			state.PopLevels(ArgumentCount());
		}

		protected void PushArguments( ref CalcEngine.EvalState state, int first, int count )
		{
			for (int i = first; i < first + count; i++)
			{
				PushArgument(ref state, state.Slots[i]);
			}
		}

		/// <summary>
		/// Sends one argument's value to the state according to its kind. Kinds not listed in the
		/// switch add nothing.
		/// </summary>
		protected void PushArgument( ref CalcEngine.EvalState state, ResultWriter value )
		{
			switch (value.GetKind())
			{
			case ArgumentKind.Empty2:
				state.WriteEmpty();
				break;
			case ArgumentKind.Number2:
				state.WriteNumber(value.method_14());
				break;
			case ArgumentKind.Name2:
				state.WriteNumber(EvaluateNumber(ref state, value));
				break;
			case ArgumentKind.Boolean:
				PutBoolean(ref state, value.method_12());
				break;
			case ArgumentKind.ErrorValue:
				state.set_Error(value.method_0());
				// An error argument always sets the state error, but an empty placeholder is
				// written only when the iteration counts all values.
				if (state.Iteration.CountsAllValues())
					state.WriteEmpty();
				break;
			case ArgumentKind.SheetCell:
			case ArgumentKind.Union2:
				value.ApplyValueTo(ref state);
				// After ApplyValueTo, the same writer is pushed again through this method unless
				// method_3 reports true.
				if (!value.method_3())
					PushArgument(ref state, value);
				break;
			case ArgumentKind.SheetArea:
				value.LoadBounds(ref state);
				value.GetOwner().PushArea(ref state);
				break;
			case ArgumentKind.Reference:
				value.PushToState(ref state);
				break;
			case ArgumentKind.Array2:
			case ArgumentKind.ArrayArea:
				CellRange range = default(CellRange);
				// Each area's bounds are copied into the state's ReferenceDepth, ArgumentCount,
				// RowEnd and ColumnEnd fields before its owner pushes that area.
				for (int i = 0; i < value.AreaCount; i++)
				{
					value.GetElement(out range, i);
					state.ReferenceDepth = range.Top();
					state.ArgumentCount = range.FirstColumn();
					state.RowEnd = range.Bottom();
					state.ColumnEnd = range.LastColumn();
					value.GetOwner().PushArea(ref state);
				}
				break;
			case ArgumentKind.CellRef:
				value.GetSecondVector().PushValues(ref state);
				break;
			case ArgumentKind.CellRangeRef:
				value.GetFirstVector().PushValues(ref state);
				break;
			case ArgumentKind.NameRef:
				state.WriteArray(value.GetSecondMatrix().Data, value.GetSecondMatrix().ElementCount);
				break;
			case ArgumentKind.NameRangeRef:
				state.WriteArray(value.GetFirstMatrix().Data, value.GetFirstMatrix().ElementCount);
				break;
			}
		}
	}

	internal abstract class DateFunctionBase2 : FormulaNodes.DateFunctionBase
	{
		/// <summary>
		/// Date-system flag fixed at construction. It takes part in node matching and hashing.
		/// </summary>
		private readonly bool useDate1904;

		protected bool UseDate1904
		{
			get { return useDate1904; }
		}

		internal override bool MatchesNode( FormulaNode node )
		{
			// Two nodes match only if the base matches and their flags agree. The cast relies on
			// the base match having accepted a DateFunctionBase2.
			return base.MatchesNode(node) && UseDate1904 == ((DateFunctionBase2)node).UseDate1904;
		}

		public override int GetHashCode()
		{
			// Mixes different constants for the two flag values, so the hash stays consistent with
			// MatchesNode, which compares the flag.
			return Hashing.Mix2(base.GetHashCode(), UseDate1904 ? 1 : 3);
		}

		internal DateFunctionBase2( CalcEngine engine, ArgumentTypes.FunctionKind kind, FunctionFlags flags, FormulaNode[] arguments, FormulaNode parameters, bool useDate1904 )
			: base( engine, kind, flags, arguments, parameters )
		{
			this.useDate1904 = useDate1904;
		}
	}

	internal partial class YearFrac : FormulaNodes.BondFunctionBase
	{
		/// <summary>
		/// Takes two or three arguments: start date, end date and an optional basis.
		/// </summary>
		internal YearFrac( CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] arguments, FormulaNode parameters, bool use1904System )
			: base( engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, arguments, parameters, use1904System )
		{
		}

		internal override void BindTo( ref CalcEngine.EvalState state, ResultWriter writer )
		{
			if (!CheckCountRange(ref state, 2, 3))
				return;

			// The start date is evaluated straight into the caller's writer, while the end date
			// gets its own pushed level, which the single PopLevel releases.
			if (arguments[0].IsInline())
				arguments[0].Emit(ref state, writer);
			else
				arguments[0].BindTo(ref state, writer);

			state.PushLevel();
			ResultWriter endDate = state.CurrentNode2();
			if (arguments[1].IsInline())
				arguments[1].Emit(ref state, endDate);
			else
				arguments[1].BindTo(ref state, endDate);

			// Without a third argument, the basis passed on is 0.1.
			double basis = ArgumentCount() == 2 ? 0.1 : EvaluateValue(ref state, arguments[2]);
			// writer is both the start-date input and the output. ComputeInternalRate reads it
			// before SetNumber overwrites it.
			StoreYearFrac(ref state, writer, endDate, basis, writer);
			state.PopLevel();
		}

		internal override void StoreError( ref CalcEngine.EvalState state, int index, ResultSink result )
		{
			if (!CheckCountRange(ref state, 2, 3))
				return;

			// Start, end and optional basis are read from consecutive slots beginning at index.
			double basis = ArgumentCount() == 2 ? 0.1 : EvaluateNumber(ref state, state.Slots[index + 2]);
			StoreYearFrac(ref state, state.Slots[index], state.Slots[index + 1], basis, result);
		}

		internal override void ReadCoordinate( ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot )
		{
			if (!CheckCountRange(ref state, 2, 3))
			{
				state.WriteResult(ref slot);
				return;
			}

			state.PushLevel();
			ResultWriter startDate = state.CurrentNode2();
			// Here ReturnsNumber, not IsInline as in ReadDouble, decides between Emit and BindTo
			// for each date argument.
			if (arguments[0].ReturnsNumber())
				arguments[0].Emit(ref state, startDate);
			else
				arguments[0].BindTo(ref state, startDate);

			state.PushLevel();
			ResultWriter endDate = state.CurrentNode2();
			if (arguments[1].ReturnsNumber())
				arguments[1].Emit(ref state, endDate);
			else
				arguments[1].BindTo(ref state, endDate);

			double basis = 0.1;
			if (ArgumentCount() == 3)
				basis = EvaluateValue(ref state, arguments[2]);

			// The two levels pushed for the dates are popped only after the result has been
			// stored, because ComputeInternalRate reads both writers.
			slot.StoreNumberValue(ref state, ComputeInternalRate(ref state, startDate, endDate, basis));
			state.PopTwoLevels();
		}

		internal override double ReadDouble( ref CalcEngine.EvalState state )
		{
			if (!CheckCountRange(ref state, 2, 3))
				return 0.0;

			state.PushLevel();
			ResultWriter startDate = state.CurrentNode2();
			if (arguments[0].IsInline())
				arguments[0].Emit(ref state, startDate);
			else
				arguments[0].BindTo(ref state, startDate);

			state.PushLevel();
			ResultWriter endDate = state.CurrentNode2();
			if (arguments[1].IsInline())
				arguments[1].Emit(ref state, endDate);
			else
				arguments[1].BindTo(ref state, endDate);

			// The basis argument is evaluated only after both date levels are pushed; PopTwoLevels
			// then releases them before returning.
			double result = ComputeInternalRate(ref state, startDate, endDate, ArgumentCount() == 3 ? EvaluateValue(ref state, arguments[2]) : 0.1);
			state.PopTwoLevels();
			return result;
		}

		/// <summary>
		/// Writes the value ComputeInternalRate derives from the two date writers and basis into
		/// result.
		/// </summary>
		private void StoreYearFrac( ref CalcEngine.EvalState state, ResultWriter startDate, ResultWriter endDate, double basis, ResultSink result )
		{
			result.SetNumber( ComputeInternalRate( ref state, startDate, endDate, basis ) );
		}
	}
}
