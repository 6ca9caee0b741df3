/*
 * Evaluates date-related spreadsheet formula nodes and a few numeric ones: a checked binomial
 * quantile, a date serial built from year, month and day, the difference between two serials in a
 * chosen unit, one date or time part of a serial, a 30/360 day count, a value run through a floor
 * conversion, and a criteria-driven aggregate over a database range. The nodes expose several
 * entry points (BindTo, StoreError, ReadCoordinate, ReadDouble, StoreNumber) that read their
 * arguments either from child nodes or from consecutive slots starting at an index, and most then
 * funnel into one private compute method. Failures are reported by setting an error on the shared
 * EvalState, usually with 0 returned. The date nodes carry a boolean flag that is passed to
 * DateHelper as its use1904 argument and is part of node matching and hashing.
 */
using System;

using SpreadsheetGear;

internal partial class FormulaNodes {
	internal sealed partial class MathHelpers : BaseNode {
		/// <summary>
		/// Reads the three arguments from consecutive slots starting at index: the first through
		/// method_25, the other two as doubles.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink) {
			sink.SetNumber(ComputeChecked(ref state, state.get_Slots()[index].method_25(ref state), state.get_Slots()[index + 1].EvaluateDouble(ref state), state.get_Slots()[index + 2].EvaluateDouble(ref state)));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot target) {
			// Same computation as StoreError, but the arguments come from the node's own children;
			// the first is read as an index, so it reaches ComputeChecked as an int trial count.
			target.StoreNumberValue(ref state, ComputeChecked(ref state, firstArgument.ReadIndex(ref state), secondArgument.ReadDouble(ref state), thirdArgument.ReadDouble(ref state)));
		}

		internal override double ReadDouble(
			ref CalcEngine.EvalState state)
		{
			return ComputeChecked(ref state, firstArgument.ReadIndex(ref state), secondArgument.ReadDouble(ref state), thirdArgument.ReadDouble(ref state));
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state) {
			state.ValueStack.Push(ComputeChecked(ref state, firstArgument.ReadIndex(ref state), secondArgument.ReadDouble(ref state), thirdArgument.ReadDouble(ref state)));
		}


		/// <summary>
		/// Wraps DiscreteDistributions.BinomialQuantile so that its result can be stored: NaN and
		/// infinities become a #NUM error with 0 returned, and magnitudes below the smallest normal
		/// double are flushed to 0.
		/// </summary>
		internal static double ComputeChecked(ref CalcEngine.EvalState state, int trials, double probability, double alpha) {
			double d = DiscreteDistributions.BinomialQuantile(trials, probability, alpha);
			double d2 = System.Math.Abs(d);
			// Written as a negated <= so that NaN also fails the check, because every comparison
			// with NaN is false; 1.7976931348623157E+308 is double.MaxValue, so both infinities
			// fail as well.
			if (!(d2 <= 1.7976931348623157E+308))
			{
				state.set_Error(ValueError.Num);
				return 0.0;
			}
			// 2.2250738585072014E-308 is the smallest normal double, so a subnormal result such as
			// 1E-310 comes back as 0.
			if (d2 < 2.2250738585072014E-308)
			{
				return 0.0;
			}
			return d;
		}
	}

	/// <summary>
	/// Base for three-argument nodes that carry one extra boolean fixed at construction; the flag
	/// takes part in matching and hashing, so two nodes that differ only in the flag are told
	/// apart.
	/// </summary>
	internal abstract class FlaggedFunction : BaseNode {
		private readonly bool flag;
		[System.Runtime.CompilerServices.SpecialName]
		protected bool Flag() { return flag; }

		internal override bool MatchesNode(FormulaNode other) { return (base.MatchesNode(other) && Flag() == ((FlaggedFunction)other).Flag()); }
		/// <summary>
		/// Mixing in 1 or 3 by flag keeps the hash consistent with MatchesNode, which requires
		/// equal flags.
		/// </summary>
		public override int GetHashCode() { return Hashing.Mix2(base.GetHashCode(), Flag() ? 1 : 3); }

		internal FlaggedFunction(ArgumentTypes.FunctionKind kind, FunctionFlags flags, FormulaNode first, FormulaNode second, FormulaNode third, bool flag)
            : base(kind, flags, first, second, third) { this.flag = flag; }
	}

	internal sealed class DateFunction : FlaggedFunction {
		internal DateFunction(ArgumentTypes.FunctionKind kind, FormulaNode first, FormulaNode second, FormulaNode third, bool flag)
            : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, first, second, third, flag) { }

		[System.Runtime.CompilerServices.SpecialName]
		internal override int FunctionId() { return 65; }

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer) {
			writer.SetNumber(ComputeDate(ref state, firstArgument.ReadDouble(ref state), secondArgument.ReadDouble(ref state), thirdArgument.ReadDouble(ref state)));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink) {
			sink.SetNumber(ComputeDate(ref state, state.get_Slots()[index].EvaluateDouble(ref state), state.get_Slots()[index + 1].EvaluateDouble(ref state), state.get_Slots()[index + 2].EvaluateDouble(ref state)));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot target) {
			target.StoreNumberValue(ref state, ComputeDate(ref state, firstArgument.ReadDouble(ref state), secondArgument.ReadDouble(ref state), thirdArgument.ReadDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state) {
			return ComputeDate(ref state, firstArgument.ReadDouble(ref state), secondArgument.ReadDouble(ref state), thirdArgument.ReadDouble(ref state));
		}

		internal override void Accept(CalcEngine engine) {
			RegisterArguments(engine, FunctionFlags.Number | FunctionFlags.flag_15, firstArgument, secondArgument, thirdArgument);
		}

		/// <summary>
		/// Any argument outside its open range is a #NUM error before any rounding: short range for
		/// year and month, int range for day. For example, month 40000 fails because it is not
		/// below 32767. Rounding through state.RoundToInt happens only after the year shift.
		/// </summary>
		private double ComputeDate(ref CalcEngine.EvalState state, double year, double month, double day) {
            if (year > short.MinValue && year < short.MaxValue && month > short.MinValue && month < short.MaxValue && day > int.MinValue && day < int.MaxValue) {
                // A year from 0 to 1899 counts from 1900.
                if (year >= 0 && year < 1900)
                    year += 1900;
                int n = DateHelper.ToSerial(state.RoundToInt(year), state.RoundToInt(month), state.RoundToInt(day), Flag());
                // A negative serial from DateHelper.ToSerial counts as out of range and becomes a
                // #NUM error with 0 returned.
                if (n >= 0)
                    return n;
                state.set_Error(ValueError.Num);
                return 0;
            }
            state.set_Error(ValueError.Num);
            return 0;
        }
	}

	/// <summary>
	/// Counts the difference between two date serials in a unit named by a text third argument; the
	/// serials are truncated to int, so 45000.9 is used as 45000.
	/// </summary>
	internal sealed class DateDifferenceFunction : FlaggedFunction {
		internal DateDifferenceFunction(ArgumentTypes.FunctionKind kind, FormulaNode first, FormulaNode second, FormulaNode third, bool flag)
            : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, first, second, third, flag) { }

		[System.Runtime.CompilerServices.SpecialName]
		internal override int FunctionId() { return 351; }

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer) {
			writer.SetNumber(ReadDouble(ref state));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink) {
			// The unit slot is visited before the two serial slots are evaluated and before
			// ComputeDateDifference reads the unit's text.
			state.get_Slots()[index + 2].TryVisit(ref state);
			sink.SetNumber(ComputeDateDifference(ref state, (int)state.get_Slots()[index].EvaluateDouble(ref state), (int)state.get_Slots()[index + 1].EvaluateDouble(ref state), state.get_Slots()[index + 2]));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot target) {
			// A new level supplies a scratch ResultWriter that holds the unit text; it must stay
			// pushed until ComputeDateDifference has read it, and PopLevel afterwards restores the
			// depth.
			state.PushLevel();
			ResultWriter writer = state.CurrentNode2();
			thirdArgument.BindTo(ref state, writer);
			target.StoreNumberValue(ref state, ComputeDateDifference(ref state, (int)firstArgument.ReadDouble(ref state), (int)secondArgument.ReadDouble(ref state), writer));
			state.PopLevel();
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state) {
			state.PushLevel();
			ResultWriter writer = state.CurrentNode2();
			thirdArgument.BindTo(ref state, writer);
			// The result is kept in a local so that the level can be popped before returning.
			double result = ComputeDateDifference(ref state, (int)firstArgument.ReadDouble(ref state), (int)secondArgument.ReadDouble(ref state), writer);
			state.PopLevel();
			return result;
		}

		internal override void Accept(CalcEngine engine) {
			RegisterArguments(engine, FunctionFlags.Number | FunctionFlags.flag_15, firstArgument, secondArgument, thirdArgument);
		}

		/// <summary>
		/// Both serials must be valid under the flag, the end may not precede the start, and
		/// unitWriter.method_9 must hold; otherwise, and for any unrecognised unit, a #NUM error is
		/// set and num stays 0. Units are matched case-insensitively by length: one letter (M, D,
		/// Y) or two (YM, YD, MD). The final count goes through state.ValidateNumber.
		/// </summary>
		private double ComputeDateDifference(ref CalcEngine.EvalState state, int startSerial, int endSerial, ResultWriter unitWriter) {
			int num = 0;
			bool use1904 = Flag();
			if (DateHelper.IsValidSerial(startSerial, use1904) && DateHelper.IsValidSerial(endSerial, use1904) && endSerial >= startSerial && unitWriter.method_9())
			{
				DateHelper start = default(DateHelper);
				start.SetSerial(startSerial, use1904);
				DateHelper end = default(DateHelper);
				end.SetSerial(endSerial, use1904);
				CharBuffer unit = unitWriter.GetText();
				if (unit.Length() == 1)
				{
					char value = char.ToUpper(unit.CharAt(0));
					switch(value)
					{
						case 'M':
							// Whole months: the month difference across years, less one when the
							// end day has not reached the start day. Example: 2020-01-31 to
							// 2020-03-01 gives 0*12 + 2 = 2, and 1 < 31 makes it 1.
							num = (end.Year() - start.Year()) * 12;
							num += end.Month() - start.Month();
							if (end.Day() < start.Day())
								num--;
							break;
						case 'D':
							// Days are the plain serial difference, so no calendar fields are
							// needed.
							num = endSerial - startSerial;
							break;
						case 'Y':
							// Whole years, less one when the end's month and day fall before the
							// start's. Example: 2020-03-15 to 2023-03-14 gives 3, and the same
							// month with 14 < 15 makes it 2.
							num = end.Year() - start.Year();
							if (end.Month() < start.Month() || (end.Month() == start.Month() && end.Day() < start.Day()))
								num--;
							break;
						default:
							state.set_Error(ValueError.Num);
							break;
					}
				}
				else if (unit.Length() == 2)
				{
					if (char.ToUpper(unit.CharAt(0)) == 'Y')
					{
						if (char.ToUpper(unit.CharAt(1)) == 'M')
						{
							// YM counts months as if both dates fell in one year, adding 12 when
							// the end month is earlier.
							if (end.Month() >= start.Month())
							{
								num = end.Month() - start.Month();
							}
							else
							{
								num = (end.Month() + 12) - start.Month();
							}
							// An unfinished last month takes one off. In the same month it means
							// almost a full year has wrapped, so the count is 11: March 15 to a
							// later March 10 gives 11.
							if (end.Day() < start.Day())
							{
								if (start.Month() != end.Month())
								{
									num--;
								}
								else
								{
									num = 11;
								}
							}
						}
						else if (char.ToUpper(unit.CharAt(1)) == 'D')
						{
							// YD counts days as if the years were ignored; the same month with a
							// later or equal end day is a plain day difference.
							if (((end.Month() == start.Month()) && (end.Day() >= start.Day())))
							{
								num = end.Day() - start.Day();
							}
							else if (end.Month() > start.Month())
							{
								// End month later in the year: the rest of the start month, plus
								// the end day, plus each whole month between, with February
								// gaining a day when the start year is leap. Example: Jan 30 to
								// Mar 2 in a non-leap start year gives 1 + 2 + 28 = 31.
								num = start.MonthLength() - start.Day();
								num += end.Day();
								for (int i = start.Month() + 1; i < end.Month(); i++)
								{
									num += DaysInMonth[i - 1];
									if (i == 2 && DateHelper.IsLeapYear(start.Year()))
									{
										num++;
									}
								}
							}
							else
							{
								// Otherwise the span wraps past December. This includes the same
								// month with an earlier end day. The count is the rest of the
								// start month, the whole months to December judged leap by the
								// start year, the whole months from January judged leap by the end
								// year, and the end day.
								num = start.MonthLength() - start.Day();
								num += end.Day();
								for (int j = start.Month() + 1; j <= 12; j++)
								{
									num += DaysInMonth[j - 1];
									if (j == 2 && DateHelper.IsLeapYear(start.Year()))
									{
										num++;
									}
								}
								for (int k = 1; k < end.Month(); k++)
								{
									num += DaysInMonth[k - 1];
									if (k == 2 && DateHelper.IsLeapYear(end.Year()))
									{
										num++;
									}
								}
							}
						}
						else
						{
							state.set_Error(ValueError.Num);
						}
					}
					else if (char.ToUpper(unit.CharAt(0)) == 'M' && char.ToUpper(unit.CharAt(1)) == 'D')
					{
						// MD counts days ignoring months and years; when the end day is earlier,
						// the count borrows the end month's length. Example: start day 20 and end
						// day 5 in a 30-day month give 5 + (30 - 20) = 15.
						if (start.Day() <= end.Day())
						{
							num = end.Day() - start.Day();
						}
						else
						{
							num = end.Day() + (end.MonthLength() - start.Day());
						}
					}
					else
					{
						state.set_Error(ValueError.Num);
					}
				}
				else
				{
					state.set_Error(ValueError.Num);
				}
			}
			else
			{
				state.set_Error(ValueError.Num);
			}
			return state.ValidateNumber(num);
		}

		/// <summary>
		/// Days per month, indexed by month minus one, with February at 28; the YD branches add the
		/// leap day themselves.
		/// </summary>
		internal static int[] DaysInMonth = new int[] { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
	}

	/// <summary>
	/// Extracts one part of a date serial, selected by componentCode, which is also reported as the
	/// node's FunctionId.
	/// </summary>
	internal sealed class DateComponentFunction : UnaryFunction {
		private readonly bool flag;
		private readonly short componentCode;
		[System.Runtime.CompilerServices.SpecialName]
		private bool Flag() { return flag; }

		internal override bool MatchesNode(FormulaNode other) {
			return (base.MatchesNode(other) && Flag() == ((DateComponentFunction)other).Flag());
		}

		public override int GetHashCode() { return Hashing.Mix2(base.GetHashCode(), Flag() ? 1 : 3); }

		internal DateComponentFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand, int code, bool flag)
            : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, operand) { componentCode = (short)code; this.flag = flag; }

		[System.Runtime.CompilerServices.SpecialName]
		internal override int FunctionId() { return componentCode; }

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer) {
			writer.SetNumber(ComputeComponent(ref state, operand.ReadDouble(ref state)));
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter writer, ResultSink sink) {
			// Here the operand value comes from an already bound writer rather than from the
			// operand node.
			sink.SetNumber(ComputeComponent(ref state, writer.EvaluateDouble(ref state)));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot target) {
			target.StoreNumberValue(ref state, ComputeComponent(ref state, operand.ReadDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state) {
			return ComputeComponent(ref state, operand.ReadDouble(ref state));
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state) {
			state.ValueStack.Push(ComputeComponent(ref state, operand.ReadDouble(ref state)));
		}

		internal override void Accept(CalcEngine engine) {
			AcceptOperand(engine, FunctionFlags.Number | FunctionFlags.flag_15, operand);
		}

		/// <summary>
		/// The serial is decoded into state.DateParts, which is scratch space shared on the
		/// evaluation state and overwritten by each call. Codes 67, 68, 71, 72 and 73 return the
		/// day, month, hour, minute and second, and every other code returns the year. A serial
		/// that is invalid under the flag gives a #NUM error and 0.
		/// </summary>
		private double ComputeComponent(ref CalcEngine.EvalState state, double serial) {
			bool use1904 = Flag();
			if (DateHelper.IsValidSerial(serial, use1904)) {
				state.DateParts.FromValue(serial, use1904);
				switch (componentCode) {
					case 67: return state.DateParts.Day();
					case 68: return state.DateParts.Month();
					case 71: return state.DateParts.Hour();
					case 72: return state.DateParts.Minute();
					case 73: return state.DateParts.Second();
					default: return state.DateParts.Year();
				}
			}
			state.set_Error(ValueError.Num);
			return 0;
		}
	}

	/// <summary>
	/// Evaluates its operand into the given writer or sink, then hands the value to Assign, which
	/// either keeps a floored numeric form or sets a #VALUE error.
	/// </summary>
	internal sealed class PassThroughFunction : UnaryFunction {
		internal PassThroughFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand)
            : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, operand) { }

		[System.Runtime.CompilerServices.SpecialName]
		internal override int FunctionId() { return 140; }

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer) {
			operand.BindTo(ref state, writer);
			Assign(ref state, writer);
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter writer, ResultSink sink) {
			// When the writer and the sink are the same object the value is already in place, so
			// the copy is skipped.
			if (writer != sink)
				writer.Accept(ref state, sink);
			Assign(ref state, sink);
		}

		internal override void Accept(CalcEngine engine) {
			AcceptOperand(engine, FunctionFlags.Number | FunctionFlags.flag_15, operand);
		}

		/// <summary>
		/// A non-simple sink is first cast to ResultWriter and applied. If no error is pending,
		/// method_9 holds and state.TryGetFloor succeeds into the sink's fields, then method_44
		/// runs; any failure sets #VALUE through method_42.
		/// </summary>
		private static void Assign(ref CalcEngine.EvalState state, ResultSink sink) {
			if (!sink.IsSimple())
				((ResultWriter)sink).ApplyValueTo(ref state);
			if (!state.HasError() && sink.method_9() && state.TryGetFloor(ref sink.struct98_0, ref sink.NumericValue))
				sink.method_44();
			else
				sink.method_42(ref state, ValueError.Value);
		}
	}

	/// <summary>
	/// Computes a 30/360 day count between two serials. An optional third boolean selects the
	/// European rule; with exactly two arguments the short-circuit &amp;&amp; means the third is
	/// never read.
	/// </summary>
	internal sealed class DayCountHelper : VariadicFunction {
		private readonly bool flag;
		[System.Runtime.CompilerServices.SpecialName]
        private bool Flag() { return flag; }

		internal override bool MatchesNode(FormulaNode other) {
			return (base.MatchesNode(other) && Flag() == ((DayCountHelper)other).Flag());
		}

		public override int GetHashCode() { return Hashing.Mix2(base.GetHashCode(), Flag() ? 1 : 3); }

		internal DayCountHelper(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments, bool flag)
            : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, arguments, 220) { this.flag = flag; }

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer) {
			writer.SetNumber(ComputeDays360(ref state, arguments[0].ReadDouble(ref state), arguments[1].ReadDouble(ref state), ArgumentCount() != 2 && arguments[2].ReadBool(ref state), Flag()));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink) {
			sink.SetNumber(ComputeDays360(ref state, state.get_Slots()[index].EvaluateDouble(ref state), state.get_Slots()[index + 1].EvaluateDouble(ref state), (ArgumentCount() != 2 && state.get_Slots()[index + 2].EvaluateBoolean(ref state)), Flag()));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot target) {
			target.StoreNumberValue(ref state, ComputeDays360(ref state, arguments[0].ReadDouble(ref state), arguments[1].ReadDouble(ref state), (ArgumentCount() != 2 && arguments[2].ReadBool(ref state)), Flag()));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state) {
			return ComputeDays360(ref state, arguments[0].ReadDouble(ref state), arguments[1].ReadDouble(ref state), (ArgumentCount() != 2 && arguments[2].ReadBool(ref state)), Flag());
		}

		internal override void Accept(CalcEngine engine) {
			method_50(engine, FunctionFlags.Number | FunctionFlags.flag_15, arguments);
		}

		/// <summary>
		/// Both dates become zero-based month and day indices, and the result is the difference of
		/// year*360 + month*30 + day. A start day at or past num4 moves to index 29, the 30th.
		/// Normally num4 is 29, but in February under the US rule it is 28 in a leap year and 27
		/// otherwise, so the last day of February counts as the 30th.
		/// </summary>
		internal static double ComputeDays360(ref CalcEngine.EvalState state, double startSerial, double endSerial, bool european, bool use1904) {
			if (DateHelper.IsValidSerial(startSerial, use1904) && DateHelper.IsValidSerial(endSerial, use1904)) {
				state.DateParts.FromValue(startSerial, use1904);
				int num = state.DateParts.Month() - 1;
				int num2 = state.DateParts.Day() - 1;
				int num3 = state.DateParts.Year();
				int num4 = (num != 1 || european) ? 29 : (DateHelper.IsLeapYear(num3) ? 28 : 27);
				if (num2 >= num4)
					num2 = 29;
				state.DateParts.FromValue(endSerial, use1904);
				int num5 = state.DateParts.Month() - 1;
				int num6 = state.DateParts.Day() - 1;
				int num7 = state.DateParts.Year();
				// The end's 31st (index 30) moves to the 30th only when the start was moved or the
				// European rule applies. Example, US rule: 2021-02-28 to 2021-03-31 gives start
				// (1, 29) and end (2, 29), so 60 + 29 - (30 + 29) = 30.
				if (num6 > 29 && (num2 >= num4 || european))
					num6 = 29;
				return (num7 * 360) + (num5 * 30) + num6 - ((num3 * 360) + (num * 30) + num2);
			}
			state.set_Error(ValueError.Num);
			return 0;
		}
	}

	internal sealed partial class StatisticalAggregate : ArrayFunction {
		internal StatisticalAggregate(ArgumentTypes.FunctionKind kind, FormulaNode database, FormulaNode field, FormulaNode criteria, int functionId)
            : base(kind, new FormulaNode[] { database, field, criteria }, functionId) { }

		/// <summary>
		/// Folds one value into state.Iteration according to argumentCount. 41 adds to Total and 42
		/// adds and counts; 189 keeps a running product, 43 a running minimum and 44 a running
		/// maximum. 45, 47, 195 and 196 sum and count in pass 0, and in later passes add squared
		/// differences from Total into SecondarySum. Other codes are ignored.
		/// </summary>
		internal override void PutNumber(ref CalcEngine.EvalState state, double value) {
			switch (argumentCount) {
                case 41:
					state.Iteration.Total += value;
					break;
                case 42:
					state.Iteration.Total += value;
					state.Iteration.Count++;
					break;
                case 189:
					// Count marks whether a first value has been seen, so the first value seeds
					// Total instead of being multiplied into whatever Total held.
					if (state.Iteration.Count != 0) {
						state.Iteration.Total *= value;
						// Products that shrink below the smallest normal double are flushed to 0,
						// as with 1E-200 * 1E-200.
						if (System.Math.Abs(state.Iteration.Total) < 2.2250738585072014e-308)
							state.Iteration.Total = 0;
					}
					else {
						state.Iteration.Total = value;
						state.Iteration.Count = 1;
					}
					break;
                case 43:
					if (state.Iteration.Count != 0) {
						if (state.Iteration.Total > value)
							state.Iteration.Total = value;
					}
					else {
						state.Iteration.Total = value;
						state.Iteration.Count = 1;
					}
					break;
                case 44:
					if (state.Iteration.Count != 0) {
						if (state.Iteration.Total < value)
							state.Iteration.Total = value;
					}
					else {
						state.Iteration.Total = value;
						state.Iteration.Count = 1;
					}
					break;
				case 45: case 47: case 195: case 196:
					if (state.Iteration.Pass == 0) {
						state.Iteration.Count++;
						state.Iteration.Total += value;
					}
					else {
						// Example: values 2 and 4 give Count 2 and Total 6 in pass 0; if Total
						// holds 3 by the next pass, SecondarySum becomes 1 + 1 = 2.
						double num = value - state.Iteration.Total;
						state.Iteration.SecondarySum += num * num;
					}
					break;
			}
		}

		/// <summary>
		/// Updates the accumulators as PutNumber would for a value of 0, except that case 189 also
		/// resets Count to 1 when a value was already seen.
		/// </summary>
		internal override void Begin(ref CalcEngine.EvalState state) {
			switch (argumentCount) {
                case 41:
					break;
                case 42:
					state.Iteration.Count++;
					break;
                case 189:
					state.Iteration.Total = 0;
					state.Iteration.Count = 1;
					break;
                case 43:
					if (state.Iteration.Count != 0) {
						if (state.Iteration.Total > 0)
							state.Iteration.Total = 0;
					}
					else {
						state.Iteration.Total = 0;
						state.Iteration.Count = 1;
					}
					break;
                case 44:
					if (state.Iteration.Count != 0) {
						if (state.Iteration.Total < 0)
							state.Iteration.Total = 0;
					}
					else {
						state.Iteration.Total = 0;
						state.Iteration.Count = 1;
					}
					break;
				case 45: case 47: case 195: case 196:
					if (state.Iteration.Pass == 0) {
						state.Iteration.Count++;
					}
					else
						state.Iteration.SecondarySum += state.Iteration.Total * state.Iteration.Total;
					break;
			}
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer) {
			// The database binds straight into the caller's writer, while field and criteria each
			// get a pushed level of their own. Both levels must stay until EvaluateWithCriteria,
			// which writes its result into writer, has run; PopLevels(2) then releases them
			// together.
			arguments[0].BindTo(ref state, writer);
			state.PushLevel();
			ResultWriter fieldWriter = state.CurrentNode2();
			arguments[1].BindTo(ref state, fieldWriter);
			state.PushLevel();
			ResultWriter criteriaWriter = state.CurrentNode2();
			arguments[2].BindTo(ref state, criteriaWriter);
			EvaluateWithCriteria(ref state, writer, fieldWriter, criteriaWriter, writer);
			state.PopLevels(2);
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink) {
			EvaluateWithCriteria(ref state, state.get_Slots()[index], state.get_Slots()[index + 1], state.get_Slots()[index + 2], sink);
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot target) {
			state.PushLevel();
			// A scratch writer on a new level takes the whole BindTo result, which is then
			// evaluated into the target.
			ResultWriter writer = state.CurrentNode2();
			BindTo(ref state, writer);
			writer.Evaluate(ref state, ref target);
			state.PopLevel();
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state) {
			state.PushLevel();
			ResultWriter writer = state.CurrentNode2();
			BindTo(ref state, writer);
			state.PopLevel();
			return writer.NumericValue;
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state) {
			state.ValueStack.Push(ReadDouble(ref state));
		}

		internal override FormulaNode.EvalResult Resolve(ref CalcEngine.EvalState state, int index, EvalMode mode) {
			// The base result is discarded, and None is always reported.
			base.Resolve(ref state, index, mode);
			return FormulaNode.EvalResult.None;
		}

		internal override bool AcceptsArgumentIndex(int index) {
			return false;
		}

		/// <summary>
		/// A value for which method_3 holds never matches. When the kinds differ and the value is
		/// not Name2, an error value fails outright; any other value is rewritten as text into its
		/// own struct98_0, method_45 runs, and the text is compared. Otherwise the two are compared
		/// as they are, and a comparison of 0 counts as a match.
		/// </summary>
		private static bool IsMatch(ref CalcEngine.EvalState state, ResultWriter value, ResultWriter criterion) {
			if (value.method_3())
				return false;
			ArgumentKind kind = value.GetKind();
			if (kind != ArgumentKind.Name2 && kind != criterion.GetKind()) {
				if (kind == ArgumentKind.ErrorValue)
					return false;
				value.WriteText(ref state, ref value.struct98_0);
				value.method_45();
				return value.CompareWith(ref state, criterion) == 0;
			}
			if (value.CompareWith(ref state, criterion) == 0)
				return true;
			return false;
		}
	}
}
