/*
 * Formula nodes for several spreadsheet functions: a standardized quotient, a family of deviation
 * and variance statistics, a text substitution, a function-number-driven aggregate, and a
 * two-or-three-argument function that hands its prepared arguments to SumOrCountMatches. Each
 * class offers several evaluation entry points (BindTo, StoreError, ReadCoordinate, ReadDouble,
 * StoreNumber and others) that funnel into one shared computation per class. The statistics use
 * state.Iteration as a scratch accumulator: Total, Count, SecondarySum and Pass are saved, reset,
 * filled by one or two passes over the arguments, read, and then restored so an enclosing
 * accumulation is left as it was. Scratch result slots are taken with PushLevel or PushLevels and
 * released before returning.
 */
using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	#region Class RatioFunction2
	/// <summary>
	/// Computes (value − mean) / deviation from three numeric arguments. Every entry point reads
	/// them in that order and forwards to ComputeQuotient, differing only in where the number goes:
	/// writer, sink, cell slot, return value or evaluation stack.
	/// </summary>
	internal sealed class RatioFunction2 : BaseNode
	{
		internal RatioFunction2(ArgumentTypes.FunctionKind kind, FormulaNode value, FormulaNode mean, FormulaNode deviation) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, value, mean, deviation) { }
		internal override int FunctionId() { return 297; }
		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(ComputeQuotient(ref state, firstArgument.ReadDouble(ref state), secondArgument.ReadDouble(ref state), thirdArgument.ReadDouble(ref state)));
		}
		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			// Here the three arguments were already evaluated into consecutive slots index, index
			// + 1 and index + 2, in the order value, mean, deviation.
			sink.SetNumber(ComputeQuotient(ref state, state.Slots[index].EvaluateDouble(ref state), state.Slots[index + 1].EvaluateDouble(ref state), state.Slots[index + 2].EvaluateDouble(ref state)));
		}
		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, ComputeQuotient(ref state, firstArgument.ReadDouble(ref state), secondArgument.ReadDouble(ref state), thirdArgument.ReadDouble(ref state)));
		}
		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return ComputeQuotient(ref state, firstArgument.ReadDouble(ref state), secondArgument.ReadDouble(ref state), thirdArgument.ReadDouble(ref state));
		}
		internal override void StoreNumber(ref CalcEngine.EvalState state)
		{
			state.Stack.Push(ComputeQuotient(ref state, firstArgument.ReadDouble(ref state), secondArgument.ReadDouble(ref state), thirdArgument.ReadDouble(ref state)));
		}
		/// <summary>
		/// A deviation of 0 reports Div0. A quotient that is infinite or NaN fails the &lt;=
		/// double.MaxValue test and reports Num. A nonzero result smaller in magnitude than the
		/// smallest normal double, 2.2250738585072014E-308, is flushed to 0. Example: value 10,
		/// mean 4 and deviation 2 give 3. On either error, 0 is returned alongside the error state.
		/// </summary>
		internal static double ComputeQuotient(ref CalcEngine.EvalState state, double value, double mean, double deviation)
		{
			if(deviation != 0d)
			{
				double quotient = (value - mean) / deviation;
				double magnitude = Math.Abs(quotient);
				if(magnitude <= double.MaxValue)
				{
					if(magnitude >= 2.2250738585072014E-308)
						return quotient;
					return 0d;
				}
				state.set_Error(ValueError.Num);
			}
			else
				state.set_Error(ValueError.Div0);
			return 0d;
		}
	}
	#endregion
	#region Class DeviationFunction2
	/// <summary>
	/// Computes deviation-based statistics in two passes over its arguments. Pass 0 sums values
	/// into Total and counts them, FinishPass turns Total into the mean, and pass 1 adds each
	/// squared difference from that mean into SecondarySum. ComputeStatistic then picks the formula
	/// by FunctionId().
	/// </summary>
	internal sealed class DeviationFunction2 : ArrayFunction
	{
		/// <summary>
		/// Selects the accumulator mode set before each evaluation: AllValues when true, Numbers
		/// when false.
		/// </summary>
		private bool isSample;
		internal DeviationFunction2(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments, int functionCode, bool isSample) : base(kind, arguments, functionCode)
		{
			this.isSample = isSample;
		}
		/// <summary>
		/// Bulk form of PutNumber over values[start] to values[start + count − 1]. The running sums
		/// are kept in locals and written back once per call.
		/// </summary>
		internal override void PutNumbers(ref CalcEngine.EvalState state, double[] values, int start, int count)
		{
			double total = state.Iteration.Total;
			if(state.Iteration.Pass == 0)
			{
				for(int i = 0; i < count; i++)
					total += values[start + i];
				state.Iteration.Total = total;
				state.Iteration.Count += count;
				return;
			}
			double squares = state.Iteration.SecondarySum;
			for(int i = 0; i < count; i++)
			{
				// In pass 1 Total already holds the mean, so this is each value's deviation from
				// it.
				double difference = values[start + i] - total;
				squares += difference * difference;
			}
			state.Iteration.SecondarySum = squares;
		}
		/// <summary>
		/// Same two-pass logic as PutNumbers, reading each slot's number through NumberValue().
		/// </summary>
		internal override void PutValues(ref CalcEngine.EvalState state, Worksheet2.ResultSlot[] values, int start, int count)
		{
			double total = state.Iteration.Total;
			if(state.Iteration.Pass == 0)
			{
				for(int i = 0; i < count; i++)
					total += values[start + i].NumberValue();
				state.Iteration.Total = total;
				state.Iteration.Count += count;
				return;
			}
			double squares = state.Iteration.SecondarySum;
			for(int i = 0; i < count; i++)
			{
				double difference = values[start + i].NumberValue() - total;
				squares += difference * difference;
			}
			state.Iteration.SecondarySum = squares;
		}
		internal override void PutNumber(ref CalcEngine.EvalState state, double value)
		{
			if(state.Iteration.Pass == 0)
			{
				state.Iteration.Total += value;
				state.Iteration.Count++;
				return;
			}
			double difference = value - state.Iteration.Total;
			state.Iteration.SecondarySum += difference * difference;
		}
		/// <summary>
		/// Counts an entry that contributes no value. Pass 0 raises Count without touching Total,
		/// and pass 1 adds (0 − mean)², so the entry behaves as a zero. With values 2 and 4 plus
		/// one such entry, the mean is 2 and SecondarySum becomes 0 + 4 + 4 = 8.
		/// </summary>
		internal override void Begin(ref CalcEngine.EvalState state)
		{
			if(state.Iteration.Pass == 0)
			{
				state.Iteration.Count++;
				return;
			}
			state.Iteration.SecondarySum += state.Iteration.Total * state.Iteration.Total;
		}
		/// <summary>
		/// BindTo, ReadCoordinate and ReadDouble evaluate with asArray false, while Emit passes
		/// true. Each then reads the result from state.DateSerial.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			EvaluateSnapshot(ref state, false);
			writer.SetNumber(state.DateSerial);
		}
		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			EvaluateSnapshot(ref state, true);
			writer.SetNumber(state.DateSerial);
		}
		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			EvaluateSnapshot(ref state, false);
			slot.SetNumber(ref state);
		}
		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			EvaluateSnapshot(ref state, false);
			return state.DateSerial;
		}
		/// <summary>
		/// Runs only when PrepareArguments succeeds; otherwise nothing is written. The five
		/// iteration fields are saved first and put back afterwards, so an aggregation already in
		/// progress around this node keeps its totals.
		/// </summary>
		internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
		{
			FormulaNode owner = state.Iteration.Owner;
			IterationState.AccumulatorMode accumulator = state.Iteration.Mode;
			double total = state.Iteration.Total;
			double squares = state.Iteration.SecondarySum;
			int count = state.Iteration.Count;
			if(PrepareArguments(ref state, true))
			{
				state.Iteration.SecondarySum = 0d;
				state.Iteration.Total = 0d;
				state.Iteration.Count = 0;
				state.Iteration.Mode = isSample ? IterationState.AccumulatorMode.AllValues : IterationState.AccumulatorMode.Numbers;
				state.Iteration.Owner = this;
				// Two passes: the first gathers sum and count, the second gathers squared
				// deviations.
				EvaluateRepeated(ref state, 2);
				ComputeStatistic(ref state);
				// The statistic is written into the current result node before the saved fields
				// are restored.
				state.CurrentNode2().SetNumber(state.DateSerial);
				state.Iteration.Total = total;
				state.Iteration.SecondarySum = squares;
				state.Iteration.Count = count;
				state.Iteration.Mode = accumulator;
				state.Iteration.Owner = owner;
			}
		}
		/// <summary>
		/// Follows the same save, reset and restore sequence as EvaluateInPlace. The result is
		/// left in state.DateSerial for the caller to read.
		/// </summary>
		private void EvaluateSnapshot(ref CalcEngine.EvalState state, bool asArray)
		{
			FormulaNode owner = state.Iteration.Owner;
			IterationState.AccumulatorMode accumulator = state.Iteration.Mode;
			double total = state.Iteration.Total;
			double squares = state.Iteration.SecondarySum;
			int count = state.Iteration.Count;
			state.Iteration.SecondarySum = 0d;
			state.Iteration.Total = 0d;
			state.Iteration.Count = 0;
			state.Iteration.Mode = isSample ? IterationState.AccumulatorMode.AllValues : IterationState.AccumulatorMode.Numbers;
			state.Iteration.Owner = this;
			// Unlike EvaluateInPlace, no PrepareArguments check comes before the passes.
			EvaluatePass(ref state, asArray, 2, false);
			ComputeStatistic(ref state);
			state.Iteration.Total = total;
			state.Iteration.SecondarySum = squares;
			state.Iteration.Count = count;
			state.Iteration.Mode = accumulator;
			state.Iteration.Owner = owner;
		}
		/// <summary>
		/// When Pass is 1, the running sum is replaced by the mean; for example, Total 12 with
		/// Count 3 becomes 4.
		/// </summary>
		protected override void FinishPass(ref CalcEngine.EvalState state)
		{
			if(state.Iteration.Pass == 1)
				state.Iteration.Total = state.Iteration.Total / state.Iteration.Count;
		}
		/// <summary>
		/// Chooses the formula by FunctionId(). A code not listed leaves DateSerial unchanged and
		/// sets no error. Each success path passes the value through state.ValidateDateSerial().
		/// </summary>
		private void ComputeStatistic(ref CalcEngine.EvalState state)
		{
			switch(FunctionId())
			{
			// Codes 193 and 364 give the square root of SecondarySum / Count. For the values 2, 4
			// and 6, the mean is 4, SecondarySum is 8, and the result is sqrt(8/3) ≈ 1.633.
			case 193:
			case 364:
				if(state.Iteration.Count != 0)
				{
					state.DateSerial = Math.Sqrt(state.Iteration.SecondarySum / state.Iteration.Count);
					state.ValidateDateSerial();
					return;
				}
				state.set_Error(ValueError.Div0);
				return;
			// Codes 12 and 366 divide by Count − 1 and need at least two entries: 2, 4 and 6 give
			// sqrt(8/2) = 2. One or zero entries report Div0.
			case 12:
			case 366:
				if(state.Iteration.Count >= 2)
				{
					state.DateSerial = Math.Sqrt(state.Iteration.SecondarySum / (state.Iteration.Count - 1));
					state.ValidateDateSerial();
					return;
				}
				state.set_Error(ValueError.Div0);
				return;
			// Codes 46 and 367 use the same divisor without the square root, so 2, 4 and 6 give 4.
			case 46:
			case 367:
				if(state.Iteration.Count >= 2)
				{
					state.DateSerial = state.Iteration.SecondarySum / (state.Iteration.Count - 1);
					state.ValidateDateSerial();
					return;
				}
				state.set_Error(ValueError.Div0);
				return;
			// Code 318 returns the raw sum of squared deviations, which is 8 for 2, 4 and 6. An
			// empty set reports Num rather than Div0.
			case 318:
				if(state.Iteration.Count != 0)
				{
					state.DateSerial = state.Iteration.SecondarySum;
					state.ValidateDateSerial();
					return;
				}
				state.set_Error(ValueError.Num);
				return;
			// Codes 194 and 365 give SecondarySum / Count with no square root. For the values 2, 4
			// and 6 this gives 8/3.
			case 194:
			case 365:
				if(state.Iteration.Count != 0)
				{
					state.DateSerial = state.Iteration.SecondarySum / state.Iteration.Count;
					state.ValidateDateSerial();
					return;
				}
				state.set_Error(ValueError.Div0);
				return;
			}
		}
	}
	#endregion
	#region Class TripleRangeFunction
	/// <summary>
	/// Replaces occurrences of one text inside another. Argument 0 is the text, argument 1 the text
	/// to find, argument 2 the replacement, and an optional fourth argument picks which occurrence,
	/// counting from 1. All paths end in CombineRanges, which edits the text buffer in place.
	/// </summary>
	internal sealed class TripleRangeFunction : VariadicFunction
	{
		internal TripleRangeFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments) : base(kind, FunctionFlags.Text | FunctionFlags.flag_15, arguments, 120) { }
		/// <summary>
		/// Evaluates into the writer's own buffer, then calls writer.method_45().
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			EvaluateText(ref state, ref writer.struct98_0);
			writer.method_45();
		}
		/// <summary>
		/// Operands already sit in consecutive slots from index onward, and each is brought into
		/// its buffer before use. Without a fourth argument, instance stays 1, which CombineRanges
		/// treats as replace-all because it tests ArgumentCount(), not instance.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			ResultWriter text = state.Slots[index];
			ResultWriter oldText = state.Slots[index + 1];
			ResultWriter newText = state.Slots[index + 2];
			int instance = 1;
			text.WriteToBuffer(ref state);
			oldText.WriteToBuffer(ref state);
			newText.WriteToBuffer(ref state);
			if(ArgumentCount() == 4)
				instance = state.Slots[index + 3].method_25(ref state);
			// The replacement runs on sink's buffer. When sink is a different writer from the text
			// slot, the text slot's buffer is first passed to sink.method_47.
			if(!ReferenceEquals(sink, text))
				sink.method_47(ref text.struct98_0);
			CombineRanges(ref state, ref sink.struct98_0, ref oldText.struct98_0, ref newText.struct98_0, instance);
		}
		/// <summary>
		/// The text is built in a pushed scratch level, which is popped after the cell result is
		/// written, so the slot depth is unchanged on return.
		/// </summary>
		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			state.PushLevel();
			ResultWriter temp = state.CurrentNode2();
			EvaluateText(ref state, ref temp.struct98_0);
			state.WriteCellResult(ref slot, ref temp.struct98_0);
			state.PopLevel();
		}
		/// <summary>
		/// The text is written straight into buffer. The find text and the replacement text each
		/// get their own pushed scratch level, and PopTwoLevels releases both after the
		/// replacement.
		/// </summary>
		internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer buffer)
		{
			arguments[0].EvaluateText(ref state, ref buffer);
			state.PushLevel();
			ResultWriter oldText = state.CurrentNode2();
			arguments[1].EvaluateText(ref state, ref oldText.struct98_0);
			state.PushLevel();
			ResultWriter newText = state.CurrentNode2();
			arguments[2].EvaluateText(ref state, ref newText.struct98_0);
			int instance = 1;
			if(ArgumentCount() == 4)
				instance = arguments[3].ReadIndex(ref state);
			CombineRanges(ref state, ref buffer, ref oldText.struct98_0, ref newText.struct98_0, instance);
			state.PopTwoLevels();
		}
		internal override void Accept(CalcEngine engine)
		{
			method_50(engine, FunctionFlags.Text | FunctionFlags.flag_15, arguments);
		}
		/// <summary>
		/// Returns with text unchanged when oldText is empty. Without an instance argument, every
		/// match is replaced left to right, and scanning resumes after the inserted text so it is
		/// never rematched: 'a-b-c' with '-' replaced by '+' gives 'a+b+c'. With instance n, only
		/// the n-th match is replaced, so n = 2 gives 'a-b+c'; fewer than n matches leave text
		/// unchanged. An instance below 1, or a replacement that would exceed
		/// SpreadsheetLimits.MaxTextLength, sets Value and empties text.
		/// </summary>
		private void CombineRanges(ref CalcEngine.EvalState state, ref CharBuffer text, ref CharBuffer oldText, ref CharBuffer newText, int instance)
		{
			if(instance >= 1)
			{
				if(oldText.Length() == 0)
					return;
				int position = 0;
				while((position = text.IndexOf(ref oldText, position)) >= 0)
				{
					// Skips matches until the countdown reaches the requested occurrence.
					if(ArgumentCount() >= 4 && --instance != 0)
					{
						position += oldText.Length();
						continue;
					}
					if(text.Length() - oldText.Length() + newText.Length() > SpreadsheetLimits.MaxTextLength)
						break;
					text.Replace(position, oldText.Length(), ref newText);
					if(ArgumentCount() >= 4)
						return;
					position += newText.Length();
				}
				// IndexOf returning −1 means the scan finished normally. Reaching the error below
				// with position at 0 or more means the loop stopped on the length limit.
				if(position < 0)
					return;
			}
			state.set_Error(ValueError.Value);
			text.SetLength(0);
		}
	}
	#endregion
	#region Class AggregateFunction
	/// <summary>
	/// Argument 0 is a function number selecting one of eleven aggregations, optionally raised by
	/// 100 to set ignoreHidden. Arguments 1 onward must be references on a Worksheet2.
	/// ApplyOperation receives this node, the kind and the ignoreHidden flag. The Accumulate*,
	/// count and RecordError methods here update state.Iteration according to the kind.
	/// </summary>
	internal sealed class AggregateFunction : VariadicFunction
	{
		internal AggregateFunction(WorkbookContext context, ArgumentTypes.FunctionKind kind, FormulaNode[] arguments) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, arguments, 344)
		{
			context.SetCalcFlagged();
		}
		/// <summary>
		/// CountNonEmpty, AddCount and IncrementCount change Count only for CountA; every other
		/// kind leaves the state alone.
		/// </summary>
		internal void CountNonEmpty(ref CalcEngine.EvalState state, AggregateKind kind)
		{
			if(kind == AggregateKind.CountA)
				state.Iteration.Count++;
		}
		internal void AddCount(ref CalcEngine.EvalState state, AggregateKind kind, int count)
		{
			if(kind == AggregateKind.CountA)
				state.Iteration.Count += count;
		}
		internal void IncrementCount(ref CalcEngine.EvalState state, AggregateKind kind)
		{
			if(kind == AggregateKind.CountA)
				state.Iteration.Count++;
		}
		/// <summary>
		/// Count skips errors and CountA counts them as entries. Every other kind sets the error on
		/// state, which stops the argument loop in ComputeAggregate.
		/// </summary>
		internal void RecordError(ref CalcEngine.EvalState state, AggregateKind kind, ValueError error)
		{
			if(kind != AggregateKind.Count)
			{
				if(kind == AggregateKind.CountA)
				{
					state.Iteration.Count++;
					return;
				}
				state.set_Error(error);
			}
		}
		/// <summary>
		/// Max, Min and Product use Count only as a flag that a value has been seen: the first
		/// value initializes Total and sets Count to 1. Sum never touches Count. For the four
		/// deviation kinds, pass 0 sums and counts, and pass 1 adds squared deviations from the
		/// mean. Count is not changed in pass 1, so the divisors use the pass-0 count.
		/// </summary>
		internal void AccumulateAggregateValue(ref CalcEngine.EvalState state, AggregateKind kind, ref double value)
		{
			switch(kind)
			{
			default:
				return;
			case AggregateKind.Average:
				state.Iteration.Total += value;
				state.Iteration.Count += 1;
				return;
			case AggregateKind.Count:
			case AggregateKind.CountA:
				state.Iteration.Count += 1;
				return;
			case AggregateKind.Max:
				if(state.Iteration.Count != 0)
				{
					if(state.Iteration.Total < value)
						state.Iteration.Total = value;
					return;
				}
				state.Iteration.Total = value;
				state.Iteration.Count = 1;
				return;
			case AggregateKind.Min:
				if(state.Iteration.Count != 0)
				{
					if(state.Iteration.Total > value)
						state.Iteration.Total = value;
					return;
				}
				state.Iteration.Total = value;
				state.Iteration.Count = 1;
				return;
			case AggregateKind.Product:
				if(state.Iteration.Count != 0)
				{
					state.Iteration.Total *= value;
					// Products smaller in magnitude than the smallest normal double are flushed to
					// 0, as in RatioFunction2.
					if(Math.Abs(state.Iteration.Total) < 2.2250738585072014E-308)
						state.Iteration.Total = 0d;
					return;
				}
				state.Iteration.Total = value;
				state.Iteration.Count = 1;
				return;
			case AggregateKind.Sum:
				state.Iteration.Total += value;
				return;
			case AggregateKind.StandardDeviation:
			case AggregateKind.StandardDeviationP:
			case AggregateKind.Variance:
			case AggregateKind.VarianceP:
				{
					if(state.Iteration.Pass == 0)
					{
						state.Iteration.Count++;
						state.Iteration.Total += value;
						return;
					}
					double difference = value - state.Iteration.Total;
					state.Iteration.SecondarySum += difference * difference;
					return;
				}
			}
		}
		/// <summary>
		/// Treats an entry as the number zero. Average counts it, Max and Min compare against 0,
		/// and Sum is unaffected. The deviation kinds count it in pass 0 and add (0 − mean)² in
		/// pass 1.
		/// </summary>
		internal void AccumulateZero(ref CalcEngine.EvalState state, AggregateKind kind)
		{
			switch(kind)
			{
			default:
				return;
			case AggregateKind.Average:
				state.Iteration.Count += 1;
				return;
			case AggregateKind.Count:
			case AggregateKind.CountA:
				state.Iteration.Count += 1;
				return;
			case AggregateKind.Max:
				if(state.Iteration.Count != 0)
				{
					if(state.Iteration.Total < 0d)
						state.Iteration.Total = 0d;
					return;
				}
				state.Iteration.Total = 0d;
				state.Iteration.Count = 1;
				return;
			case AggregateKind.Min:
				if(state.Iteration.Count != 0)
				{
					if(state.Iteration.Total > 0d)
						state.Iteration.Total = 0d;
					return;
				}
				state.Iteration.Total = 0d;
				state.Iteration.Count = 1;
				return;
			// A zero makes the whole product 0 whatever came before. Later values keep it at 0
			// through the Count != 0 branch of AccumulateAggregateValue.
			case AggregateKind.Product:
				state.Iteration.Total = 0d;
				state.Iteration.Count = 1;
				return;
			case AggregateKind.Sum:
				return;
			case AggregateKind.StandardDeviation:
			case AggregateKind.StandardDeviationP:
			case AggregateKind.Variance:
			case AggregateKind.VarianceP:
				if(state.Iteration.Pass == 0)
				{
					state.Iteration.Count += 1;
					return;
				}
				state.Iteration.SecondarySum += state.Iteration.Total * state.Iteration.Total;
				return;
			}
		}
		/// <summary>
		/// The function number is bound directly into writer, and the other arguments into pushed
		/// slots at baseIndex + 1 onward; binding stops at the first error. writer then serves both
		/// as the function-number source and as the sink. The result replaces the function number
		/// only after ComputeAggregate has read it.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			arguments[0].BindTo(ref state, writer);
			int baseIndex = state.SlotIndex;
			int extra = ArgumentCount() - 1;
			state.PushLevels(extra);
			for(int i = 1; state.IsErrorFree() && i <= extra; i++)
			{
				ResultWriter slot = state.Slots[baseIndex + i];
				arguments[i].BindTo(ref state, slot);
			}
			ComputeAggregate(ref state, writer, baseIndex, writer);
			state.PopLevels(extra);
		}
		/// <summary>
		/// All arguments are already in slots from index onward, with the function number in slot
		/// index.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			ComputeAggregate(ref state, state.Slots[index], index, sink);
		}
		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			state.PushLevel();
			ResultWriter temp = state.CurrentNode2();
			BindTo(ref state, temp);
			temp.Evaluate(ref state, ref slot);
			state.PopLevel();
		}
		/// <summary>
		/// Evaluates into a scratch level and reads NumericValue after the level is popped.
		/// </summary>
		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			state.PushLevel();
			ResultWriter temp = state.CurrentNode2();
			BindTo(ref state, temp);
			state.PopLevel();
			return temp.NumericValue;
		}
		internal override void StoreNumber(ref CalcEngine.EvalState state)
		{
			state.Stack.Push(ReadDouble(ref state));
		}
		internal override bool AcceptsArgumentIndex(int index)
		{
			return true;
		}
		/// <summary>
		/// Saves the caller's four iteration fields and restores them after the result is written.
		/// The function number is limited to 1 through 111. A value of 101 or more sets
		/// ignoreHidden and has 100 subtracted, so 109 and 9 both select Sum, the first with
		/// ignoreHidden set. Anything left outside 1 through 11, such as 50, reports Value.
		/// </summary>
		private void ComputeAggregate(ref CalcEngine.EvalState state, ResultWriter functionNumber, int baseIndex, ResultSink sink)
		{
			double total = state.Iteration.Total;
			double squares = state.Iteration.SecondarySum;
			int count = state.Iteration.Count;
			int pass = state.Iteration.Pass;
			int code = functionNumber.EvaluateIndexInRange(ref state, 1, 111);
			bool ignoreHidden = false;
			if(code >= 101)
			{
				ignoreHidden = true;
				code -= 100;
			}
			AggregateKind kind = (AggregateKind)code;
			if(code < 1 || code > 11)
				state.set_Error(ValueError.Value);
			// Every reference argument must resolve to a Worksheet2. A span takes its sheet from
			// GetOwner; anything else is prepared and then asked for its sheet. Any other owner,
			// including none, gives Value.
			for(int i = 1; state.IsErrorFree() && i < ArgumentCount(); i++)
			{
				ResultWriter argument = state.Slots[baseIndex + i];
				WorksheetBase sheet = null;
				if(argument.IsSpanKind())
					sheet = argument.GetOwner();
				else
				{
					argument.Prepare(ref state);
					argument.TryGetSheet(ref state, out sheet);
				}
				if(!(sheet is Worksheet2))
					state.set_Error(ValueError.Value);
			}
			// Errors from the function number or the references go to sink with an early return.
			// The iteration fields have not been changed at this point, so nothing needs
			// restoring.
			if(state.HasError())
			{
				sink.method_1(state.get_Error());
				return;
			}
			// Example for StandardDeviation over 2, 4 and 6: pass 0 gives Total 12 and Count 3.
			// Total then becomes the mean, 4, and the loop repeats as pass 1, giving SecondarySum
			// 8. The result is sqrt(8/2) = 2, while StandardDeviationP gives sqrt(8/3).
			state.Iteration.SecondarySum = 0d;
			state.Iteration.Total = 0d;
			state.Iteration.Count = 0;
			state.Iteration.Pass = 0;
			bool secondPass;
			do
			{
				for(int i = 1; state.IsErrorFree() && i < ArgumentCount(); i++)
					state.Slots[baseIndex + i].ApplyOperation(ref state, this, kind, ignoreHidden);
				secondPass = false;
				switch(kind)
				{
				case AggregateKind.StandardDeviation:
				case AggregateKind.StandardDeviationP:
				case AggregateKind.Variance:
				case AggregateKind.VarianceP:
					// Only the deviation kinds take a second pass, and only once, because Pass is
					// now 1.
					if(state.Iteration.Pass == 0)
					{
						state.Iteration.Pass = 1;
						state.Iteration.Total /= state.Iteration.Count;
						secondPass = true;
					}
					break;
				}
			} while(secondPass);
			// Average, the variance forms and the standard-deviation forms report Div0 when their
			// divisor would be zero: Count 0, or Count below 2 for the sample forms. Count and
			// CountA report Count. Max and Min report Total, which is 0 when nothing was seen.
			switch(kind)
			{
			case AggregateKind.VarianceP:
				if(state.Iteration.Count != 0)
					sink.method_54(ref state, state.Iteration.SecondarySum / state.Iteration.Count);
				else
					sink.method_42(ref state, ValueError.Div0);
				break;
			case AggregateKind.StandardDeviation:
				if(state.Iteration.Count >= 2)
					sink.method_54(ref state, Math.Sqrt(state.Iteration.SecondarySum / (state.Iteration.Count - 1)));
				else
					sink.method_42(ref state, ValueError.Div0);
				break;
			case AggregateKind.StandardDeviationP:
				if(state.Iteration.Count != 0)
					sink.method_54(ref state, Math.Sqrt(state.Iteration.SecondarySum / state.Iteration.Count));
				else
					sink.method_42(ref state, ValueError.Div0);
				break;
			case AggregateKind.Variance:
				if(state.Iteration.Count >= 2)
					sink.method_54(ref state, state.Iteration.SecondarySum / (state.Iteration.Count - 1));
				else
					sink.method_42(ref state, ValueError.Div0);
				break;
			case AggregateKind.Average:
				if(state.Iteration.Count != 0)
					sink.method_54(ref state, state.Iteration.Total / state.Iteration.Count);
				else
					sink.method_42(ref state, ValueError.Div0);
				break;
			case AggregateKind.Count:
			case AggregateKind.CountA:
				sink.SetNumber(state.Iteration.Count);
				break;
			case AggregateKind.Max:
			case AggregateKind.Min:
				sink.SetNumber(state.Iteration.Total);
				break;
			case AggregateKind.Product:
			case AggregateKind.Sum:
				sink.method_54(ref state, state.Iteration.Total);
				break;
			}
			state.Iteration.Total = total;
			state.Iteration.SecondarySum = squares;
			state.Iteration.Count = count;
			state.Iteration.Pass = pass;
		}
		/// <summary>
		/// The values match the function numbers 1 through 11 after the 100 offset is removed, and
		/// ComputeAggregate casts the number straight to this enum.
		/// </summary>
		internal enum AggregateKind : int
		{
			Average = 1,
			Count = 2,
			CountA = 3,
			Max = 4,
			Min = 5,
			Product = 6,
			StandardDeviation = 7,
			StandardDeviationP = 8,
			Sum = 9,
			Variance = 10,
			VarianceP = 11,
		}
	}
	#endregion
	#region Class ConditionalFunction
	internal sealed partial class ConditionalFunction : VariadicFunction
	{
		/// <summary>
		/// Takes two or three arguments. Argument 0 is prepared as given. An error raised while
		/// evaluating argument 1 is stored in that argument's slot and cleared instead of ending
		/// the evaluation. Argument 2 is optional. When no error remains, the prepared slots and
		/// the sink go to SumOrCountMatches.
		/// </summary>
		internal ConditionalFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments, int count) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, arguments, count) { }
		/// <summary>
		/// Argument 0 is bound into writer, which also becomes the result sink. The other arguments
		/// use pushed levels, released with PopLevels(ArgumentCount() − 1). If preparing argument 0
		/// fails, nothing is pushed and the error stays on state.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			arguments[0].BindTo(ref state, writer);
			writer.Prepare(ref state);
			if(state.IsErrorFree())
			{
				state.PushLevel();
				ResultWriter whenTrue = state.CurrentNode2();
				arguments[1].BindTo(ref state, whenTrue);
				whenTrue.ApplyValueTo(ref state);
				if(state.HasError())
				{
					whenTrue.method_1(state.get_Error());
					state.ClearError();
				}
				ResultWriter whenFalse = null;
				if(ArgumentCount() == 3)
				{
					state.PushLevel();
					whenFalse = state.CurrentNode2();
					arguments[2].BindTo(ref state, whenFalse);
					whenFalse.Prepare(ref state);
				}
				if(state.IsErrorFree())
					SumOrCountMatches(ref state, writer, whenTrue, whenFalse, writer);
				state.PopLevels(ArgumentCount() - 1);
			}
		}
		/// <summary>
		/// Same steps over pre-filled slots from index onward, except that a remaining error is
		/// written to sink. If argument 0 fails to prepare, sink is not touched.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			ResultWriter condition = state.Slots[index];
			ResultWriter whenTrue = state.Slots[index + 1];
			condition.Prepare(ref state);
			if(state.IsErrorFree())
			{
				whenTrue.ApplyValueTo(ref state);
				if(state.HasError())
				{
					whenTrue.method_1(state.get_Error());
					state.ClearError();
				}
				ResultWriter whenFalse = null;
				if(ArgumentCount() == 3)
				{
					whenFalse = state.Slots[index + 2];
					whenFalse.Prepare(ref state);
				}
				if(state.IsErrorFree())
				{
					SumOrCountMatches(ref state, condition, whenTrue, whenFalse, sink);
					return;
				}
				sink.method_1(state.get_Error());
			}
		}
		/// <summary>
		/// When the node is neither inline nor inside a recursive evaluation, this is plain BindTo.
		/// Otherwise each argument is emitted into its own level, and method_56 reports whether any
		/// of them needs array handling. If any does, the slots go to EvaluateRangeArgs; otherwise
		/// they go through StoreError.
		/// </summary>
		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			if(!IsInline() && !state.IsRecursive)
			{
				BindTo(ref state, writer);
				return;
			}
			// The flag taken here is put back through set_IsIterating at the end.
			bool flag = state.TakeFlag();
			int baseIndex = state.SlotIndex;
			FormulaNode node = arguments[0];
			node.Emit(ref state, writer);
			bool needsArray = method_56(ref state, node, writer, 0);
			for(int i = 1; i < ArgumentCount(); i++)
			{
				state.PushLevel();
				ResultWriter slot = state.CurrentNode2();
				node = arguments[i];
				int iterations = state.get_Iterations();
				bool hadError = state.HasError();
				node.Emit(ref state, slot);
				// An error is captured into argument 1's slot and cleared only when argument 1
				// raised it, no error was present before, and the iteration count did not change
				// during its emit. Other errors remain on state.
				if(state.HasError() && !hadError && i == 1 && iterations == state.get_Iterations())
				{
					slot.method_1(state.get_Error());
					state.ClearError();
				}
				needsArray |= method_56(ref state, node, slot, i);
			}
			if(needsArray)
				EvaluateRangeArgs(ref state, baseIndex);
			else
				StoreError(ref state, baseIndex, writer);
			state.PopLevels(ArgumentCount() - 1);
			state.set_IsIterating(flag);
		}
		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, ReadDouble(ref state));
		}
		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			state.PushLevel();
			ResultWriter temp = state.CurrentNode2();
			BindTo(ref state, temp);
			state.PopLevel();
			return temp.NumericValue;
		}
		internal override void StoreNumber(ref CalcEngine.EvalState state)
		{
			state.Stack.Push(ReadDouble(ref state));
		}
		/// <summary>
		/// Argument 1 resolves with the caller's mode; the others use at least EvalMode.Value
		/// through MaxValueKind. Results are combined with &amp;=, starting from the kind given by
		/// the flags. ParenDepth and ExpectedArgs are recorded after argument 0 and restored before
		/// argument 2, so argument 2 starts from what argument 0 left rather than what argument 1
		/// changed. HasErrors is true only while argument 2 resolves.
		/// </summary>
		internal override FormulaNode.EvalResult Resolve(ref CalcEngine.EvalState state, int depth, EvalMode mode)
		{
			EvalMode argumentMode = FormulaNodes.MaxValueKind(EvalMode.Value, mode);
			FormulaNode.EvalResult result = FormulaNode.GetResultKind(GetFlags());
			int parenDepth = 0;
			int expectedArgs = 0;
			for(int i = 0; i < ArgumentCount(); i++)
			{
				if(i == 2)
				{
					state.ParenDepth = parenDepth;
					state.ExpectedArgs = expectedArgs;
					state.HasErrors = true;
				}
				result &= arguments[i].Resolve(ref state, depth, i == 1 ? mode : argumentMode);
				state.HasErrors = false;
				if(i == 0)
				{
					parenDepth = state.ParenDepth;
					expectedArgs = state.ExpectedArgs;
				}
			}
			return result;
		}
		internal override bool AcceptsArgumentIndex(int index)
		{
			return index == 1;
		}
	}
	#endregion
}
