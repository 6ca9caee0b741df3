/*
 * Implements worksheet functions that count working days between two dates or step a date forward
 * or back by a number of working days, using a seven-character weekend pattern and an optional
 * holiday list. The same classes also round a number to a multiple of a divisor, and several
 * placeholder functions only check their argument count and then raise #NAME. Each function has
 * several entry points: BindTo fills a ResultWriter, StoreError reads arguments already evaluated
 * into consecutive slots, ReadCoordinate stores into a result slot, and ReadDouble returns a
 * double. Holidays are collected into the shared state.Iteration accumulator through PushArgument.
 * Every field changed on that accumulator is saved first and restored afterwards, and every level
 * pushed on the evaluation state is popped again.
 */
#pragma warning disable CS0169, CS0649, IDE0049, IDE0051
internal partial class FormulaNodes
{
	internal partial class NetworkDaysFunction : WeekendFunctionBase
	{
		/// <summary>
		/// Moves from start serial A_1 by A_2 working days, skipping pattern weekend days and the
		/// holidays gathered from writer, and returns the landing serial. A_4 is the number of
		/// working days per week, the count of '0' characters in the pattern. Negative counts move
		/// backwards.
		/// </summary>
		internal double AddWorkdays(ref CalcEngine.EvalState state, double A_1, double A_2, CharBuffer text, int A_4, ResultWriter writer)
		{
			bool			fValue2							= UseDate1904;
			int				day_strt						= (int)A_1;
			int				val_count						= (int)A_2;
			// Only the start date is checked with IsValidSerial; the day count is bounded to plus or
			// minus 2958465 instead. Any failure here, or an error already pending, gives #NUM and
			// 0.
			if (DateHelper.IsValidSerial(A_1, fValue2) && !(A_2 > 2958465.0) && !(A_2 < -2958465.0) && !state.HasError())
			{
				// A zero count returns the truncated start date as it is, without gathering
				// holidays or checking whether that day is itself a weekend day.
				if (val_count == 0)
					return day_strt;
				// intPtr is the day being examined and becomes the result. ptr is one past the
				// last gathered holiday, or -1 when none apply. count indexes the next holiday
				// still to be consumed in the direction of travel.
				int				intPtr							= 0;
				int				ptr								= -1;
				int				count							= -1;
				// Begin here is paired with End below, and every field saved in this
				// block is put back before returning, so that a caller using the same accumulator
				// finds its state as it left it.
				state.Iteration.Begin();
				FormulaNode		savedNode						= state.Iteration.Owner;
				IterationState.AccumulatorMode	savedMode		= state.Iteration.Mode;
				int				holidayStart					= state.Iteration.ValueCount();
				CharBuffer		savedPattern					= state.Iteration.Pattern;
				bool			savedFlag						= state.Iteration.Flag;
				// Holidays are only gathered when a holidays writer is supplied and its method_3
				// returns false; otherwise ptr and count stay -1 and no day is skipped as a
				// holiday.
				if (writer != null && !writer.method_3())
				{
					// Unlike CountWorkdaysBetween, no Count/High date bounds are installed here
					// and Flag is false, so every gathered holiday value arrives and is placed by
					// the scan below.
					state.Iteration.Pattern			= text;
					state.Iteration.Mode			= IterationState.AccumulatorMode.Numbers;
					state.Iteration.Owner			= this;
					state.Iteration.Flag				= false;
					PushArgument(ref state, writer);
					if (!state.HasError() && state.Iteration.ValueCount() > holidayStart)
					{
						// Only the segment appended by this call is sorted, so any values an outer
						// caller already holds below holidayStart keep their order.
						IntrospectiveSort.SortDoubleSegment(state.Iteration.GetValues(), holidayStart, state.Iteration.ValueCount() - holidayStart);
						ptr								= state.Iteration.ValueCount();
						int				index			= holidayStart;
						// Values are truncated to whole days before comparing, so a holiday with a
						// time fraction still matches its day. This loop passes over holidays that
						// fall before the start date.
						while (index < ptr && (int)state.Iteration.GetValues()[index] < day_strt)
						{
							if (val_count < 0) 
								count++;
							index++;
						}
						// For a forward count, count lands on the first holiday after the start,
						// and a holiday equal to the start is stepped past because the start
						// itself is never counted. For a backward count, it lands on the last
						// holiday before the start.
						if (index < ptr)
						{
							if (val_count < 0)
								count			= index - 1;
							else
							{
								count			= index;
								if ((int)state.Iteration.GetValues()[index] == day_strt)
									count++;
							}
						}
						// When no holiday lies in the direction of travel, ptr is set to -1 so
						// that every later count < ptr test fails and holidays are ignored.
						if (count == -1)
							ptr				= -1;
					}
				}
				DateHelper		ConvFromCalendrical				= default(DateHelper);
				ConvFromCalendrical.SetSerial(day_strt, fValue2);
				// Weekday values run from 1 to 7, which is why the steps below wrap 7 to 1 and 1
				// to 7.
				int				DayOfWeek_Arg					= ConvFromCalendrical.Weekday();
				if (val_count > 0)
				{
					// Whole weeks are jumped at once and only the remainder is walked day by day.
					// With 12 days and 5 per week, weeks is 2 and remaining is 2. With 10 days,
					// weeks 2 and remaining 0 become weeks 1 and remaining 5, so the walk always
					// ends on a working day.
					int				weeks						= val_count / A_4;
					int				remaining					= val_count - weeks * A_4;
					if (remaining == 0)
					{
						weeks--;
						remaining					+= A_4;
					}
					// Counting begins the day after the start, so the weekday is advanced in step
					// with the date.
					day_strt++;
					if (++DayOfWeek_Arg >= 8)
						DayOfWeek_Arg			= 1;
					// Seven calendar days per jumped week always hold A_4 working days, so intPtr
					// lands on the same weekday as the day after the start.
					intPtr						= day_strt + weeks * 7;
					// Each holiday inside the jumped span, up to intPtr, adds one working day
					// still to be walked.
					while (count < ptr)
					{
						if ((int)state.Iteration.GetValues()[count] > intPtr)
							break;
						count++;
						remaining++;
					}
					// If the jump already passes the largest serial allowed, the walk is skipped
					// and the validity check at the end decides the result.
					if (intPtr <= 2958465)
					{
						while (remaining > 0)
						{
							// A '0' in the pattern marks a working day. A working day that is also
							// the next holiday consumes that holiday instead of counting. The loop
							// breaks on the last counted day, so intPtr stays on the answer.
							if (text.CharAt(WeekendFunctionBase.weekendDayIndexes[DayOfWeek_Arg]) == '0')
							{
								if ((count < ptr) && ((int)state.Iteration.GetValues()[count] <= intPtr))
									count++;
								else if (--remaining <= 0)
									break;
							}
							if (++DayOfWeek_Arg >= 8)
								DayOfWeek_Arg		= 1;
							intPtr++;
						}
					}
				}
				else
				{
					// The backward branch mirrors the forward one with the count made positive.
					// For example, -7 with 5 per week gives weeks 1 and remaining 2.
					val_count					= -val_count;
					int				weeks						= val_count / A_4;
					int				remaining					= val_count - weeks * A_4;
					if (remaining == 0)
					{
						weeks--;
						remaining					+= A_4;
					}
					// Counting backwards starts the day before the start, and the weekday steps
					// back in step.
					day_strt--;
					if (--DayOfWeek_Arg <= 0)
						DayOfWeek_Arg			= 7;
					intPtr						= day_strt - weeks * 7;
					// Holidays later than the jump target but before the start each add a day to
					// walk. The scan stops at holidayStart so it never reads values owned by an
					// outer caller.
					if (count > -1)
					{
						while (count >= holidayStart)
						{
							if ((int)state.Iteration.GetValues()[count] <= intPtr)
								break;
							count--;
							remaining++;
						}
					}
					// A jump below serial 0 skips the walk, leaving the final validity check to
					// raise #NUM.
					if (intPtr >= 0)
					{
						while (remaining > 0)
						{
							if (text.CharAt(WeekendFunctionBase.weekendDayIndexes[DayOfWeek_Arg]) == '0')
							{
								if ((count >= 0) && ((int)state.Iteration.GetValues()[count] >= intPtr))
									count--;
								else if (--remaining <= 0)
									break;
							}
							if (--DayOfWeek_Arg <= 0)
								DayOfWeek_Arg		= 7;
							intPtr--;
						}
					}
				}
				// The saved state is restored in the reverse order it was installed. Truncate
				// trims the holiday values back to holidayStart.
				state.Iteration.Flag			= savedFlag;
				state.Iteration.Pattern		= savedPattern;
				state.Iteration.Truncate(holidayStart);
				state.Iteration.Mode		= savedMode;
				state.Iteration.Owner		= savedNode;
				state.Iteration.End();

				// The landing day is accepted only if it is still a valid serial for the current
				// date system; otherwise the result is #NUM and 0.
				if (DateHelper.IsValidSerial(intPtr, fValue2))
					return							intPtr;
				state.set_Error(SpreadsheetGear.ValueError.Num);
				return								0;
			}
			state.set_Error(SpreadsheetGear.ValueError.Num);
			return								0;
		}
	}

	/// <summary>
	/// Counts working days between two dates with an optional weekend code (argument 3) and
	/// optional holidays (argument 4). Without a code, the default pattern gives 5 working days a
	/// week.
	/// </summary>
	internal class NetworkDaysIntlFunction : WeekendFunctionBase
	{
		internal NetworkDaysIntlFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode node, bool A_4) : 
			base(engine, kind, args, node, A_4)
		{
		}
		/// <summary>
		/// Pushes one level for the weekend argument only. Holidays, when present, are written into
		/// A_1 itself, which then also receives the result.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
		{
			if (CheckCountRange(ref A_0, 2, 4))
			{
				int				workdaysPerWeek					= 5;
				// Seven characters, one per weekday, where '0' is a working day. The two trailing
				// '1's mark the default weekend days.
				CharBuffer		weekendPattern					= new CharBuffer("0000011");
				if (ArgumentCount() > 2)
				{
					A_0.PushLevel();
					ResultWriter	weekendArg						= A_0.CurrentNode2();
					if (arguments[2].ReturnsNumber())
						arguments[2].Emit(ref A_0, weekendArg);
					else
						arguments[2].BindTo(ref A_0, weekendArg);
					// ParseWeekendCode returns the working days per week. Its text form replaces
					// the default pattern only if no error was raised, so a bad code keeps the
					// default pattern alongside the error.
					workdaysPerWeek							= ParseWeekendCode(ref A_0, weekendArg);
					if (A_0.IsErrorFree())
						weekendPattern						= weekendArg.GetText();
					if (ArgumentCount() == 4)
					{
						if (arguments[3].ReturnsNumber())
							arguments[3].Emit(ref A_0, A_1);
						else
							arguments[3].BindTo(ref A_0, A_1);
					}
				}
				// CountWorkdaysBetween reads the holidays from A_1 before StoreResult writes the
				// count into the same A_1. The holidays writer is passed only with four arguments.
				StoreResult(ref A_0, EvaluateValue(ref A_0, arguments[0]), EvaluateValue(ref A_0, arguments[1]), weekendPattern, workdaysPerWeek, ArgumentCount() == 4 ? A_1 : null, A_1);
				// This matches the single PushLevel above and happens only when that push was
				// made.
				if (ArgumentCount() > 2)
					A_0.PopLevel();
			}
		}
		/// <summary>
		/// When inline or recursive, every argument is evaluated into its own pushed level so that
		/// a range passed as the weekend argument can be expanded by EvaluateRangeArgs. Otherwise
		/// it defers to BindTo.
		/// </summary>
		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			if (IsInline() || state.get_IsRecursive())
			{
				if (CheckCountRange(ref state, 2, 4))
				{
					// The iterating flag is taken here and restored at the end, so nested
					// evaluation of the arguments cannot leave it changed.
					bool			savedIterating					= state.TakeFlag();
					// ptr is the slot index before any argument level is pushed. The arguments
					// then sit at ptr + 1 onwards, and PopLevels returns the stack exactly to ptr.
					int				ptr								= state.get_SlotIndex();
					bool			hasReference					= false;
					for (int i = 0; i < ArgumentCount(); i++)
					{
						state.PushLevel();
						ResultWriter	result						= state.CurrentNode2();
						FormulaNode		argument					= arguments[i];
						if (argument.ReturnsNumber())
							argument.Emit(ref state, result);
						else
							argument.BindTo(ref state, result);
						// Only argument index 2 is tested (see AcceptsArgumentIndex), and a true
						// method_58 on it marks the call for range evaluation.
						if (AcceptsArgumentIndex(i) && method_58(ref state, argument, result))
							hasReference					= true;
					}
					if (state.IsErrorFree())
					{
						if (hasReference)
						{
							// The range path computes the result from the argument slots starting
							// at ptr + 1 and copies it out of the first of those slots.
							EvaluateRangeArgs(ref state, ptr + 1);
							writer.CopyFrom(ref state, state.get_Slots()[ptr + 1], false);
						}
						else
							this.BindTo(ref state, writer);
					}
					else
						writer.method_1(state.get_Error());
					state.PopLevels(state.get_SlotIndex() - ptr);
					state.set_IsIterating(savedIterating);
				}
				else
					writer.method_42(ref state, state.get_Error());
			}
			else
				BindTo(ref state, writer);
		}
		/// <summary>
		/// Only the weekend-code argument is considered for range expansion in Emit.
		/// </summary>
		internal override bool AcceptsArgumentIndex(int A_0)
		{
			return A_0 == 2;
		}
		/// <summary>
		/// Arguments are read from consecutive slots: start at A_1, end at A_1 + 1, weekend code at
		/// A_1 + 2 and holidays at A_1 + 3.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState A_0, int A_1, ResultSink A_2)
		{
			if (CheckCountRange(ref A_0, 2, 4))
			{
				int				workdaysPerWeek					= 5;
				CharBuffer		weekendPattern					= new CharBuffer("0000011");
				if (ArgumentCount() >= 3)
				{
					ResultWriter	weekendArg						= A_0.get_Slots()[A_1 + 2];
					workdaysPerWeek							= ParseWeekendCode(ref A_0, weekendArg);
					if (A_0.IsErrorFree())
						weekendPattern						= weekendArg.GetText();
				}
				StoreResult(ref A_0, EvaluateNumber(ref A_0, A_0.get_Slots()[A_1]), EvaluateNumber(ref A_0, A_0.get_Slots()[A_1 + 1]), weekendPattern, workdaysPerWeek, ArgumentCount() == 4 ? A_0.get_Slots()[A_1 + 3] : null, A_2);
			}
		}
		/// <summary>
		/// Pushes one level for the weekend code and another for holidays, so
		/// PopLevels(ArgumentCount() - 2) pops 0, 1 or 2 levels to match.
		/// </summary>
		internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
		{
			if (CheckCountRange(ref A_0, 2, 4))
			{
				ResultWriter	holidays						= null;
				int				workdaysPerWeek					= 5;
				CharBuffer		weekendPattern					= new CharBuffer("0000011");
				if (ArgumentCount() > 2)
				{
					A_0.PushLevel();
					ResultWriter	weekendArg						= A_0.CurrentNode2();
					if (arguments[2].ReturnsNumber())
						arguments[2].Emit(ref A_0, weekendArg);
					else
						arguments[2].BindTo(ref A_0, weekendArg);
					workdaysPerWeek							= ParseWeekendCode(ref A_0, weekendArg);
					if (A_0.IsErrorFree())
						weekendPattern						= weekendArg.GetText();
					if (ArgumentCount() == 4)
					{
						A_0.PushLevel();
						holidays								= A_0.CurrentNode2();
						if (arguments[3].ReturnsNumber())
							arguments[3].Emit(ref A_0, holidays);
						else
							arguments[3].BindTo(ref A_0, holidays);
					}
				}
				A_1.StoreNumberValue(ref A_0, CountWorkdaysBetween(ref A_0, EvaluateValue(ref A_0, arguments[0]), EvaluateValue(ref A_0, arguments[1]), weekendPattern, workdaysPerWeek, holidays));
				// The pop runs after the result is stored because the holidays writer lives in a
				// pushed level.
				A_0.PopLevels(ArgumentCount() - 2);
			}
			else
				A_0.WriteResult(ref A_1);
		}
		/// <summary>
		/// Uses the same level pushing as ReadCoordinate, and pops only after the count is computed
		/// because the holidays are read from the pushed levels.
		/// </summary>
		internal override double ReadDouble(ref CalcEngine.EvalState A_0)
		{
			if (CheckCountRange(ref A_0, 2, 4))
			{
				ResultWriter	holidays						= null;
				int				workdaysPerWeek					= 5;
				CharBuffer		weekendPattern					= new CharBuffer("0000011");
				if (ArgumentCount() > 2)
				{
					A_0.PushLevel();
					ResultWriter	weekendArg					= A_0.CurrentNode2();
					if (arguments[2].ReturnsNumber())
						arguments[2].Emit(ref A_0, weekendArg);
					else
						arguments[2].BindTo(ref A_0, weekendArg);
					workdaysPerWeek							= ParseWeekendCode(ref A_0, weekendArg);
					if (A_0.IsErrorFree())
						weekendPattern						= weekendArg.GetText();
					if (ArgumentCount() == 4)
					{
						A_0.PushLevel();
						holidays								= A_0.CurrentNode2();
						if (arguments[3].ReturnsNumber())
							arguments[3].Emit(ref A_0, holidays);
						else
							arguments[3].BindTo(ref A_0, holidays);
					}
				}
				double		YIELD			= CountWorkdaysBetween(ref A_0, EvaluateValue(ref A_0, arguments[0]), EvaluateValue(ref A_0, arguments[1]), weekendPattern, workdaysPerWeek, holidays);
				A_0.PopLevels(ArgumentCount() - 2);
				return YIELD;
			}
			// When the argument count check fails, 0 is returned and any error is left on the
			// state.
			return 0;
		}
		/// <summary>
		/// Writes the count to sink only after it has been fully computed from writer.
		/// </summary>
		private void StoreResult(ref CalcEngine.EvalState state, double A_1, double A_2, CharBuffer text, int A_4, ResultWriter writer, ResultSink sink)
		{
			sink.SetNumber(CountWorkdaysBetween(ref state, A_1, A_2, text, A_4, writer));
		}
		/// <summary>
		/// Counts working days from A_1 to A_2 inclusive, minus distinct holidays. The result is
		/// negated when the end date comes before the start date.
		/// </summary>
		internal double CountWorkdaysBetween(ref CalcEngine.EvalState state, double A_1, double A_2, CharBuffer text, int A_4, ResultWriter writer)
		{
			bool			fValue2							= UseDate1904;
			int				startDay						= (int)A_1;
			int				endDay							= (int)A_2;
			// Both dates must pass IsValidSerial, otherwise the result is #NUM with 0.
			if (DateHelper.IsValidSerial(A_1, fValue2) && DateHelper.IsValidSerial(A_2, fValue2) && !state.HasError())
			{
				bool			flag							= false;
				// The dates are swapped so the count always runs forward. flag records the swap so
				// the sign can be restored at the end.
				if (endDay < startDay)
				{
					int				swap							= endDay;
					endDay									= startDay;
					startDay								= swap;
					flag									= true;
				}
				DateHelper		date							= default(DateHelper);
				date.SetSerial(startDay, fValue2);
				// Full weeks each add A_4 working days. For days 100 to 116, val is 2 and the
				// weeks cover days 101 to 114. Day 100 is then tested by itself, and the loop
				// tests days 115 and 116, which is 17 days in total.
				int				val								= (endDay - startDay) / 7;
				int				val_count						= val * A_4;
				// The start day has the same weekday as startDay + val * 7, so testing it here
				// stands in for that skipped day. The while loop therefore begins one day later.
				if (text.CharAt(WeekendFunctionBase.weekendDayIndexes[date.Weekday()]) == '0')
					val_count++;
				int				day								= startDay + val * 7;
				// Each remaining day up to and including endDay is tested against the pattern.
				while (endDay > day)
				{
					day++;
					date.SetSerial(day, fValue2);
					if (text.CharAt(WeekendFunctionBase.weekendDayIndexes[date.Weekday()]) == '0')
						val_count++;
				}
				if (writer != null && !writer.method_3())
				{
					state.Iteration.Begin();
					FormulaNode		savedNode						= state.Iteration.Owner;
					IterationState.AccumulatorMode	savedMode		= state.Iteration.Mode;
					int				holidayStart					= state.Iteration.ValueCount();
					int				savedStart						= state.Iteration.Count;
					int				savedEnd						= state.Iteration.High;
					CharBuffer		savedPattern					= state.Iteration.Pattern;
					bool			savedFlag						= state.Iteration.Flag;
					// The date bounds and Flag = true are set before PushArgument so that the
					// holiday values gathered can be limited to this range and pattern.
					state.Iteration.Count						= startDay;
					state.Iteration.High						= endDay;
					state.Iteration.Flag						= true;
					state.Iteration.Pattern					= text;
					state.Iteration.Mode					= IterationState.AccumulatorMode.Numbers;
					state.Iteration.Owner					= this;
					PushArgument(ref state, writer);
					
					// The subtraction relies on PushArgument having gathered only holidays inside
					// the bounds and on working days. Equal values count once, so holidays 105,
					// 105 and 110 remove 2 days.
					if (!state.HasError() && state.Iteration.ValueCount() > holidayStart)
					{
						IntrospectiveSort.SortDoubleSegment(state.Iteration.GetValues(), holidayStart, state.Iteration.ValueCount() - holidayStart);
						int				holidayEnd					= state.Iteration.ValueCount();
						int				distinct					= 0;
						for (int index = holidayStart; index < holidayEnd; index++)
						{
							// Values are compared as doubles, not truncated, so two different
							// times on the same day count as two holidays.
							if (index == holidayStart || state.Iteration.GetValues()[index] != state.Iteration.GetValues()[index - 1])
								distinct++;
						}
						val_count							-= distinct;
					}
					state.Iteration.Count						= savedStart;
					state.Iteration.High						= savedEnd;
					state.Iteration.Flag						= savedFlag;
					state.Iteration.Pattern					= savedPattern;
					state.Iteration.Truncate(holidayStart);
					state.Iteration.Mode					= savedMode;
					state.Iteration.Owner					= savedNode;
					state.Iteration.End();
				}
				// After a swap the count is negated, so for example 3 becomes -3.
				if (flag)
					val_count							= -val_count;
				// The count is returned through ValidateNumber rather than directly.
				return							state.ValidateNumber(val_count);
			}
			state.set_Error(SpreadsheetGear.ValueError.Num);
			return							0;
		}
	}

	/// <summary>
	/// Rounds a number to a multiple of the absolute divisor, using Ceiling on the quotient. One
	/// argument means a divisor of 1.
	/// </summary>
	internal class FloorFunction : ArgumentCheckedFunctionBase
	{
		internal FloorFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode node) : 
			base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, node)
		{
		}
		internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
		{
			A_1.SetNumber(ReadDouble(ref A_0));
		}
		/// <summary>
		/// Works in slot mode, where the number is at slot A_1 and the divisor, when given, at A_1
		/// + 1. Nothing is written to A_2 when the count check fails or an error is pending.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState A_0, int A_1, ResultSink A_2)
		{
			if (CheckCountRange(ref A_0, 1, 2) && !A_0.HasError())
				A_2.SetNumber(RoundDownToMultiple(ref A_0, FormulaNodes.GetContextValue(ref A_0, A_0.get_Slots()[A_1]), ArgumentCount() == 2 ? FormulaNodes.GetContextValueFallback(ref A_0, A_0.get_Slots()[A_1 + 1], 0d) : 1d));
		}
		/// <summary>
		/// The state's current result is written whenever the count check fails or an error is
		/// already pending.
		/// </summary>
		internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
		{
			if (CheckCountRange(ref A_0, 1, 2))
			{
				if (!A_0.HasError())
					A_1.StoreNumberValue(ref A_0, RoundDownToMultiple(ref A_0, FormulaNodes.EvaluateNumber(ref A_0, arguments[0]), ArgumentCount() == 2 ? FormulaNodes.EvaluateNumberWithDefault(ref A_0, arguments[1], 1d) : 1d));
				else
					A_0.WriteResult(ref A_1);
			}
			else
				A_0.WriteResult(ref A_1);
		}
		/// <summary>
		/// Returns 0 when the argument count is out of range, with the count check responsible for
		/// any error.
		/// </summary>
		internal override double ReadDouble(ref CalcEngine.EvalState A_0)
		{
			return CheckCountRange(ref A_0, 1, 2) ? RoundDownToMultiple(ref A_0, FormulaNodes.EvaluateNumber(ref A_0, arguments[0]), ArgumentCount() == 2 ? FormulaNodes.EvaluateNumberWithDefault(ref A_0, arguments[1], 1d) : 1d) : 0;
		}
		/// <summary>
		/// Returns the rounded multiple, or 0 for a zero quotient, an underflow or an overflow.
		/// Only the overflow case also sets an error.
		/// </summary>
		private double RoundDownToMultiple(ref CalcEngine.EvalState state, double A_1, double A_2)
		{
			if (!state.HasError())
			{
				// The sign of the divisor is ignored. Ceiling rounds the quotient, and the
				// result is scaled back by the divisor. For example, 7.5 with divisor -2 gives
				// quotient 3.75, then 4 times 2, which is 8.
				A_2							= System.Math.Abs( A_2);
				double			rounded							= global::MathHelper.RoundingHelper.Ceiling(A_1 / A_2);
				if (rounded != 0)
				{
					rounded					*= A_2;
					double			magnitude						= System.Math.Abs(rounded);
					if (magnitude <= double.MaxValue)
					{
						// Results smaller in magnitude than the smallest normal double are flushed
						// to 0. A NaN product fails the MaxValue test and falls through.
						if (magnitude >= 2.2250738585072014e-308)
							return					rounded;
						return					0;
					}
				}
				// A zero result is an error only when both the quotient and the divisor are nonzero,
				// which is the case after an overflow. A zero quotient, or a zero divisor, returns 0
				// with no error.
				if (rounded != 0 && A_2 != 0)
					state.set_Error((SpreadsheetGear.ValueError)(A_2 == 0 ? 2 : 6));
			}
			return							0;
		}
	}

	/// <summary>
	/// Mirrors FloorFunction, with Floor applied to the quotient. One argument means a divisor of
	/// 1.
	/// </summary>
	internal class CeilingFunction : ArgumentCheckedFunctionBase
	{
		internal CeilingFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode node) : 
			base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, node)
		{ }

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer) => writer.SetNumber(ReadDouble(ref state));

		/// <summary>
		/// Reads the number from slot A_1 and the optional divisor from A_1 + 1, and writes nothing
		/// when the count check fails or an error is pending.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState A_0, int A_1, ResultSink A_2)
		{
			if (CheckCountRange(ref A_0, 1, 2) && !A_0.HasError())
				A_2.SetNumber(RoundUpToMultiple(ref A_0, FormulaNodes.GetContextValue(ref A_0, A_0.get_Slots()[A_1]), ArgumentCount() == 2 ? FormulaNodes.GetContextValueFallback(ref A_0, A_0.get_Slots()[A_1 + 1], 0d) : 1d));
		}
		internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
		{
			if (CheckCountRange(ref A_0, 1, 2))
			{
				if (!A_0.HasError())
					A_1.StoreNumberValue(ref A_0, RoundUpToMultiple(ref A_0, FormulaNodes.EvaluateNumber(ref A_0, arguments[0]), ArgumentCount() == 2 ? FormulaNodes.EvaluateNumberWithDefault(ref A_0, arguments[1], 1d) : 1d));
				else
					A_0.WriteResult(ref A_1);
			}
			else
				A_0.WriteResult(ref A_1);
		}
		internal override double ReadDouble(ref CalcEngine.EvalState state) => CheckCountRange(ref state, 1, 2) ? RoundUpToMultiple(ref state, FormulaNodes.EvaluateNumber(ref state, arguments[0]), ArgumentCount() == 2 ? FormulaNodes.EvaluateNumberWithDefault(ref state, arguments[1], 1d) : 1d) : 0;
	
		/// <summary>
		/// Returns the rounded multiple. Subnormal results are flushed to 0 in the same way as in
		/// RoundDownToMultiple.
		/// </summary>
		private double RoundUpToMultiple(ref CalcEngine.EvalState state, double A_1, double A_2)
		{
			if (!state.HasError())
			{
				// This mirrors RoundDownToMultiple but uses Floor on the quotient. An overflow
				// here returns 0 and sets no error.
				A_2							= System.Math.Abs( A_2);
				double			rounded							= global::MathHelper.RoundingHelper.Floor(A_1 / A_2);
				if (rounded != 0)
				{
					rounded					*= A_2;
					double			magnitude						= System.Math.Abs(rounded);
					if (magnitude <= double.MaxValue)
					{
						if (magnitude >= 2.2250738585072014e-308)
							return					rounded;
						return					0;
					}
				}
			}
			return							0;
		}
	}

	/// <summary>
	/// A function that accepts 3 to 255 arguments and always evaluates to #NAME.
	/// </summary>
	internal class UnimplementedThreeOrMoreFunction : DateFunctionBase
	{
		internal UnimplementedThreeOrMoreFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode node) : 
			base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, node)
		{
		}
		/// <summary>
		/// Values pushed into this node are discarded. Begin, PutNumber and PutBoolean all do
		/// nothing.
		/// </summary>
		internal override void PutNumber(ref CalcEngine.EvalState state, double A_1)
		{
		}
		internal override void Begin(ref CalcEngine.EvalState state)
		{
		}
		internal override void PutBoolean(ref CalcEngine.EvalState state, bool A_1)
		{
		}
		internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
		{
			A_1.SetNumber(ReadDouble(ref A_0));
		}
		internal override void StoreError(ref CalcEngine.EvalState A_0, int A_1, ResultSink A_2)
		{
			// #NAME is set only when the count check passes. Either way nothing is written to A_2.
			if (CheckCountRange(ref A_0, 3, 255))
				A_0.set_Error(SpreadsheetGear.ValueError.Name);
		}
		internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
		{
			// With a valid count, #NAME is set before WriteResult so that the slot receives that
			// error.
			if (CheckCountRange(ref A_0, 3, 255))
			{
				A_0.set_Error(SpreadsheetGear.ValueError.Name);
				A_0.WriteResult(ref A_1);
			}
			else
				A_0.WriteResult(ref A_1);
		}
		internal override double ReadDouble(ref CalcEngine.EvalState A_0)
		{
			if (CheckCountRange(ref A_0, 3, 255))
			{
				A_0.set_Error(SpreadsheetGear.ValueError.Name);
				// The #NAME error stays on the state, and the returned 0 carries no meaning.
				return								GetZeroValue(ref A_0, 0);
			}
			return								0;
		}
		private double GetZeroValue(ref CalcEngine.EvalState A_0, int A_1)
		{
			return 0;
		}
		private double GetZeroOffset(ref CalcEngine.EvalState state, int A_1)
		{
			return 0;
		}
	}

	/// <summary>
	/// Accepts exactly one argument and always evaluates to #NAME.
	/// </summary>
	internal class UnimplementedSingleArgFunction : ArgumentCheckedFunctionBase
	{
		internal UnimplementedSingleArgFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode node) : 
			base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, node)
		{
		}
		internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
		{
			A_1.SetNumber(ReadDouble(ref A_0));
		}
		/// <summary>
		/// The error is raised on the state only, and A_2 receives nothing.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState A_0, int A_1, ResultSink A_2)
		{
			if (CheckExactCount(ref A_0, 1))
				A_0.set_Error(SpreadsheetGear.ValueError.Name);
		}
		internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
		{
			if (CheckExactCount(ref A_0, 1))
			{
				A_0.set_Error(SpreadsheetGear.ValueError.Name);
				A_0.WriteResult(ref A_1);
			}
			else
				A_0.WriteResult(ref A_1);
		}
		/// <summary>
		/// Sets #NAME for a valid call and returns 0 in every case.
		/// </summary>
		internal override double ReadDouble(ref CalcEngine.EvalState A_0)
		{
			if (CheckExactCount(ref A_0, 1))
			{
				A_0.set_Error(SpreadsheetGear.ValueError.Name);
				return							GetZeroValue(ref A_0, 0);
			}
			return							0;
		}
		private double GetZeroValue(ref CalcEngine.EvalState A_0, int A_1)
		{
			return 0;
		}
	}

	/// <summary>
	/// Accepts three or four arguments and evaluates to #NAME.
	/// </summary>
	internal class UnimplementedThreeOrFourArgFunction : ArgumentCheckedFunctionBase
	{
		internal UnimplementedThreeOrFourArgFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode node) : 
			base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, node)
		{
		}
		internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
		{
			A_1.SetNumber(ReadDouble(ref A_0));
		}
		/// <summary>
		/// #NAME is set only when the count check passes, and nothing is written to A_2.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState A_0, int A_1, ResultSink A_2)
		{
			if (CheckCountRange(ref A_0, 3, 4))
				A_0.set_Error(SpreadsheetGear.ValueError.Name);
		}
		internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
		{
			if (CheckCountRange(ref A_0, 3, 4))
			{
				A_0.set_Error(SpreadsheetGear.ValueError.Name);
				A_0.WriteResult(ref A_1);
			}
			else
				A_0.WriteResult(ref A_1);
		}
		internal override double ReadDouble(ref CalcEngine.EvalState A_0)
		{
			if (CheckCountRange(ref A_0, 3, 4))
			{
				A_0.set_Error(SpreadsheetGear.ValueError.Name);
				return							GetZeroValue(ref A_0, 0);
			}
			return							0;
		}
		private double GetZeroValue(ref CalcEngine.EvalState A_0, int A_1)
		{
			return 0;
		}
	}

	/// <summary>
	/// Accepts two or three arguments and evaluates to #NAME.
	/// </summary>
	internal class UnimplementedTwoToThreeArgFunction : ArgumentCheckedFunctionBase
	{
		internal UnimplementedTwoToThreeArgFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode node) : 
			base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, node)
		{
		}
		internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
		{
			A_1.SetNumber(ReadDouble(ref A_0));
		}
		/// <summary>
		/// #NAME is set on the state only when the count check passes.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState A_0, int A_1, ResultSink A_2)
		{
			if (CheckCountRange(ref A_0, 2, 3))
				A_0.set_Error(SpreadsheetGear.ValueError.Name);
		}
		internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
		{
			if (CheckCountRange(ref A_0, 2, 3))
			{
				A_0.set_Error(SpreadsheetGear.ValueError.Name);
				A_0.WriteResult(ref A_1);
			}
			else
				A_0.WriteResult(ref A_1);
		}
		internal override double ReadDouble(ref CalcEngine.EvalState A_0)
		{
			if (CheckCountRange(ref A_0, 2, 3))
			{
				A_0.set_Error(SpreadsheetGear.ValueError.Name);
				return							GetZeroValue(ref A_0, 0);
			}
			return							0;
		}
		private double GetZeroValue(ref CalcEngine.EvalState A_0, int A_1)
		{
			return 0;
		}
	}

	/// <summary>
	/// Accepts exactly three arguments and evaluates to #NAME.
	/// </summary>
	internal class UnimplementedThreeArgFunction : ArgumentCheckedFunctionBase
	{
		internal UnimplementedThreeArgFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode node) : 
			base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, node)
		{
		}
		internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
		{
			A_1.SetNumber(ReadDouble(ref A_0));
		}
		/// <summary>
		/// #NAME is set on the state only when exactly three arguments are present.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState A_0, int A_1, ResultSink A_2)
		{
			if (CheckExactCount(ref A_0, 3))
				A_0.set_Error(SpreadsheetGear.ValueError.Name);
		}
		internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
		{
			if (CheckExactCount(ref A_0, 3))
			{
				A_0.set_Error(SpreadsheetGear.ValueError.Name);
				A_0.WriteResult(ref A_1);
			}
			else
				A_0.WriteResult(ref A_1);
		}
		internal override double ReadDouble(ref CalcEngine.EvalState A_0)
		{
			if (CheckExactCount(ref A_0, 3))
			{
				A_0.set_Error(SpreadsheetGear.ValueError.Name);
				return							GetZeroValue(ref A_0, 0);
			}
			return							0;
		}
		private double GetZeroValue(ref CalcEngine.EvalState A_0, int A_1)
		{
			return 0;
		}
	}

	/// <summary>
	/// Accepts three or four arguments and evaluates to #NAME, the same way as
	/// UnimplementedThreeOrFourArgFunction.
	/// </summary>
	internal class UnimplementedThreeOrFourArgAltFunction : ArgumentCheckedFunctionBase
	{
		internal UnimplementedThreeOrFourArgAltFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode node) : 
			base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, node)
		{
		}
		internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
		{
			A_1.SetNumber(ReadDouble(ref A_0));
		}
		/// <summary>
		/// #NAME is set only when the count check passes, and nothing is written to A_2.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState A_0, int A_1, ResultSink A_2)
		{
			if (CheckCountRange(ref A_0, 3, 4))
				A_0.set_Error(SpreadsheetGear.ValueError.Name);
		}
		internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
		{
			if (CheckCountRange(ref A_0, 3, 4))
			{
				A_0.set_Error(SpreadsheetGear.ValueError.Name);
				A_0.WriteResult(ref A_1);
			}
			else
				A_0.WriteResult(ref A_1);
		}
		internal override double ReadDouble(ref CalcEngine.EvalState A_0)
		{
			if (CheckCountRange(ref A_0, 3, 4))
			{
				A_0.set_Error(SpreadsheetGear.ValueError.Name);
				return							GetZeroValue(ref A_0, 0);
			}
			return							0;
		}
		private double GetZeroValue(ref CalcEngine.EvalState A_0, int A_1)
		{
			return 0;
		}
	}

	/// <summary>
	/// Accepts two to five arguments and evaluates to #NAME.
	/// </summary>
	internal class UnimplementedTwoToFiveArgFunction : ArgumentCheckedFunctionBase
	{
		internal UnimplementedTwoToFiveArgFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode node) : 
			base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, node)
		{
		}
		internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
		{
			A_1.SetNumber(ReadDouble(ref A_0));
		}
		/// <summary>
		/// #NAME is set on the state only when the count check passes.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState A_0, int A_1, ResultSink A_2)
		{
			if (CheckCountRange(ref A_0, 2, 5))
				A_0.set_Error(SpreadsheetGear.ValueError.Name);
		}
		internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
		{
			if (CheckCountRange(ref A_0, 2, 5))
			{
				A_0.set_Error(SpreadsheetGear.ValueError.Name);
				A_0.WriteResult(ref A_1);
			}
			else
				A_0.WriteResult(ref A_1);
		}
		internal override double ReadDouble(ref CalcEngine.EvalState A_0)
		{
			if (CheckCountRange(ref A_0, 2, 5))
			{
				A_0.set_Error(SpreadsheetGear.ValueError.Name);
				return							GetZeroValue(ref A_0, 0);
			}
			return							0;
		}
		private double GetZeroValue(ref CalcEngine.EvalState A_0, int A_1)
		{
			return 0;
		}
	}

	/// <summary>
	/// Accepts exactly one argument and evaluates to #NAME, the same way as
	/// UnimplementedSingleArgFunction.
	/// </summary>
	internal class UnimplementedSingleArgAltFunction : ArgumentCheckedFunctionBase
	{
		internal UnimplementedSingleArgAltFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode node) : 
			base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, node)
		{
		}
		internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
		{
			A_1.SetNumber(ReadDouble(ref A_0));
		}
		/// <summary>
		/// #NAME is set on the state only when exactly one argument is present.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState A_0, int A_1, ResultSink A_2)
		{
			if (CheckExactCount(ref A_0, 1))
				A_0.set_Error(SpreadsheetGear.ValueError.Name);
		}
		internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
		{
			if (CheckExactCount(ref A_0, 1))
			{
				A_0.set_Error(SpreadsheetGear.ValueError.Name);
				A_0.WriteResult(ref A_1);
			}
			else
				A_0.WriteResult(ref A_1);
		}
		internal override double ReadDouble(ref CalcEngine.EvalState A_0)
		{
			if (CheckExactCount(ref A_0, 1))
			{
				A_0.set_Error(SpreadsheetGear.ValueError.Name);
				return							GetZeroValue(ref A_0, 0);
			}
			return							0;
		}
		private double GetZeroValue(ref CalcEngine.EvalState A_0, int A_1)
		{
			return 0;
		}
	}

	internal partial class NumericFunction : ArgumentCheckedFunctionBase
	{
		internal NumericFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode node) : 
			base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, node)
		{
		}
		/// <summary>
		/// Writes the number from ReadDouble into A_1.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
		{
			A_1.SetNumber(ReadDouble(ref A_0));
		}
		/// <summary>
		/// Accepts 1 to 255 arguments. A valid count sets #NAME, and nothing is written to A_2.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState A_0, int A_1, ResultSink A_2)
		{
			if (CheckCountRange(ref A_0, 1, 255))
				A_0.set_Error(SpreadsheetGear.ValueError.Name);
		}
		/// <summary>
		/// For a valid count, #NAME is set before WriteResult so that the slot receives it;
		/// otherwise WriteResult writes whatever the count check left on the state.
		/// </summary>
		internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
		{
			if (CheckCountRange(ref A_0, 1, 255))
			{
				A_0.set_Error(SpreadsheetGear.ValueError.Name);
				A_0.WriteResult(ref A_1);
			}
			else
				A_0.WriteResult(ref A_1);
		}
	}
}
