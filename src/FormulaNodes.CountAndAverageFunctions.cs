/*
 * Formula-tree nodes that compute counts, plain averages and mean absolute deviations, several
 * one- and two-argument trigonometric and hyperbolic functions, a beta-distribution lookup, and a
 * reference-tracking wrapper. The aggregate nodes share the accumulator in state.Iteration. Each
 * one saves Owner, Mode, Total, Count and, for deviation, SecondarySum, then resets them and
 * evaluates its arguments. It then reads its result and restores the saved fields, so an enclosing
 * aggregate keeps its running totals. The deviation node splits its work between pass 0 and pass 1
 * of ArrayFunction's replay loop, and the EvaluateAggregate paths hand their result back through
 * state.DateSerial.
 */
using System;

internal partial class FormulaNodes
{
	internal abstract partial class ArrayFunction : VariadicFunction
	{
		/// <summary>
		/// Hook called before each pass whenever more than one pass is requested; the base does
		/// nothing, and subclasses use it to turn pass-0 totals into something the next pass needs.
		/// </summary>
		protected virtual void FinishPass(ref CalcEngine.EvalState state)
		{
		}

		/// <summary>
		/// Evaluates every argument once into its own pushed level, then replays the stored
		/// argument slots passes times with Iteration.Pass set to 0, 1, ... in turn. asArray picks
		/// Emit over BindTo. With clearErrors, an errored writer is passed to method_41, and the
		/// error flag is wiped after each argument and each replay.
		/// </summary>
		protected void EvaluatePass(ref CalcEngine.EvalState state, bool asArray, int passes, bool clearErrors)
		{
			// The caller's pass number is saved here and restored at the end, so a nested
			// aggregate leaves an outer one's current pass untouched.
			int savedPass = state.Iteration.Pass;
			state.Iteration.Pass = 0;
			// Each argument's level is pushed after the current slot, so argument i ends up at
			// SlotIndex + 1 + i, which is what the replay loop indexes.
			int firstSlot = state.get_SlotIndex() + 1;

			for (int i = 0; i < ArgumentCount(); i++)
			{
				state.PushLevel();
				ResultWriter writer = state.CurrentNode2();

				if (asArray)
					arguments[i].Emit(ref state, writer);
				else
					arguments[i].BindTo(ref state, writer);

				if (clearErrors)
				{
					if (state.HasError())
						writer.method_41(ref state);
					state.ClearError();
				}
			}

			// The do-while guarantees at least one pass even when passes is 0 or 1; with passes =
			// 2, FinishPass runs before pass 0 and again before pass 1.
			do
			{
				if (passes > 1)
					FinishPass(ref state);

				for (int i = 0; i < ArgumentCount(); i++)
				{
					// Slot firstSlot + i holds argument i from the first loop, so every pass sees
					// the same values without evaluating the argument again.
					state.get_Slots()[firstSlot + i].PushToState(ref state);
					if (clearErrors)
						state.ClearError();
				}
			}
			while (++state.Iteration.Pass < passes);

			// Pops exactly the levels pushed in the first loop, one per argument.
			state.PopLevels(ArgumentCount());
			state.Iteration.Pass = savedPass;
		}

		/// <summary>
		/// Same replay loop as EvaluatePass, but with no argument evaluation first. It reads slots
		/// starting at SlotIndex itself, so it relies on the slots already holding argument values,
		/// as after PrepareArguments in EvaluateInPlace.
		/// </summary>
		internal void EvaluateRepeated(ref CalcEngine.EvalState state, int passes)
		{
			int savedPass = state.Iteration.Pass;
			state.Iteration.Pass = 0;

			do
			{
				if (passes > 1)
					FinishPass(ref state);

				for (int i = 0; i < ArgumentCount(); i++)
					state.get_Slots()[state.get_SlotIndex() + i].PushToState(ref state);
			}
			while (++state.Iteration.Pass < passes);

			state.Iteration.Pass = savedPass;
		}
	}

	/// <summary>
	/// Counts what its single operand refers to: any single reference-like result counts as 1, an
	/// array result counts its AreaCount, and anything else sets a Value error.
	/// </summary>
	internal sealed class CountFunction : UnaryFunction
	{
		internal CountFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand)
			: base(kind, FunctionFlags.flag_15 | FunctionFlags.Number, operand)
		{
		}

		internal override int FunctionId() { return 75; }

		/// <summary>
		/// BindTo and Emit differ only in how the operand is evaluated into the writer; the count
		/// then overwrites that same writer.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			operand.BindTo(ref state, writer);
			writer.SetNumber(ToCount(ref state, writer));
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			operand.Emit(ref state, writer);
			writer.SetNumber(ToCount(ref state, writer));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, ReadDouble(ref state));
		}

		/// <summary>
		/// Evaluates the operand into a fresh level and pops it, then inspects the writer obtained
		/// before the pop to produce the count.
		/// </summary>
		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			state.PushLevel();
			ResultWriter writer = state.CurrentNode2();
			operand.BindTo(ref state, writer);
			state.PopLevel();
			return ToCount(ref state, writer);
		}

		/// <summary>
		/// Assumes the operand's result already sits in the current node's writer; replaces it with
		/// the count and pops the argument.
		/// </summary>
		internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
		{
			ResultWriter writer = state.CurrentNode2();
			writer.SetNumber(ToCount(ref state, writer));
			state.PopArgument();
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state)
		{
			state.ValueStack.Push(ReadDouble(ref state));
		}

		/// <summary>
		/// Example: an Array2 writer with AreaCount 3 yields 3, while a plain number yields 0 and
		/// sets the Value error.
		/// </summary>
		private static double ToCount(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			switch (writer.GetKind())
			{
				case ArgumentKind.SheetCell:
				case ArgumentKind.Union2:
				case ArgumentKind.SheetArea:
				case ArgumentKind.Reference:
					return 1d;
				case ArgumentKind.Array2:
					return writer.AreaCount;
				default:
					state.set_Error(SpreadsheetGear.ValueError.Value);
					return 0d;
			}
		}
	}

	/// <summary>
	/// Applies state.ArcSine to the operand's number in every evaluation entry point.
	/// </summary>
	internal sealed class SingleArgumentFunction : UnaryFunction
	{
		internal SingleArgumentFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand)
			: base(kind, FunctionFlags.flag_15 | FunctionFlags.Number, operand)
		{
		}

		internal override int FunctionId() { return 98; }

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(state.ArcSine(operand.ReadDouble(ref state)));
		}

		/// <summary>
		/// Element-wise path: the number comes from the supplied writer rather than from the
		/// operand node, and the result goes to the sink.
		/// </summary>
		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter writer, ResultSink sink)
		{
			sink.SetNumber(state.ArcSine(writer.EvaluateDouble(ref state)));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, state.ArcSine(operand.ReadDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.ArcSine(operand.ReadDouble(ref state));
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state)
		{
			state.ValueStack.Push(state.ArcSine(operand.ReadDouble(ref state)));
		}
	}

	/// <summary>
	/// Same shape as SingleArgumentFunction, with state.InverseSinh as the applied function.
	/// </summary>
	internal sealed class SingleArgumentFunctionAlt : UnaryFunction
	{
		internal SingleArgumentFunctionAlt(ArgumentTypes.FunctionKind kind, FormulaNode operand)
			: base(kind, FunctionFlags.flag_15 | FunctionFlags.Number, operand)
		{
		}

		internal override int FunctionId() { return 232; }

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(state.InverseSinh(operand.ReadDouble(ref state)));
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter writer, ResultSink sink)
		{
			sink.SetNumber(state.InverseSinh(writer.EvaluateDouble(ref state)));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, state.InverseSinh(operand.ReadDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.InverseSinh(operand.ReadDouble(ref state));
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state)
		{
			state.ValueStack.Push(state.InverseSinh(operand.ReadDouble(ref state)));
		}
	}

	/// <summary>
	/// Same shape again, with state.ArcTangent applied to the operand's number.
	/// </summary>
	internal sealed class SingleArgumentFunctionAltTwo : UnaryFunction
	{
		internal SingleArgumentFunctionAltTwo(ArgumentTypes.FunctionKind kind, FormulaNode operand)
			: base(kind, FunctionFlags.flag_15 | FunctionFlags.Number, operand)
		{
		}

		internal override int FunctionId() { return 18; }

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(state.ArcTangent(operand.ReadDouble(ref state)));
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter writer, ResultSink sink)
		{
			sink.SetNumber(state.ArcTangent(writer.EvaluateDouble(ref state)));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, state.ArcTangent(operand.ReadDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.ArcTangent(operand.ReadDouble(ref state));
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state)
		{
			state.ValueStack.Push(state.ArcTangent(operand.ReadDouble(ref state)));
		}
	}

	/// <summary>
	/// Applies state.ArcTangent2 to the two operands, passing First as the first argument and
	/// Second as the second in every entry point, so swapping the children changes the result.
	/// </summary>
	internal sealed class TwoArgumentFunction : BinaryFunction
	{
		internal TwoArgumentFunction(ArgumentTypes.FunctionKind kind, FormulaNode first, FormulaNode second)
			: base(kind, FunctionFlags.flag_15 | FunctionFlags.Number, first, second)
		{
		}

		internal override int FunctionId() { return 97; }

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(state.ArcTangent2(First.ReadDouble(ref state), Second.ReadDouble(ref state)));
		}

		internal override void ApplyPair(ref CalcEngine.EvalState state, ResultWriter first, ResultWriter second, ResultSink sink)
		{
			sink.SetNumber(state.ArcTangent2(first.EvaluateDouble(ref state), second.EvaluateDouble(ref state)));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, state.ArcTangent2(First.ReadDouble(ref state), Second.ReadDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.ArcTangent2(First.ReadDouble(ref state), Second.ReadDouble(ref state));
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state)
		{
			state.ValueStack.Push(state.ArcTangent2(First.ReadDouble(ref state), Second.ReadDouble(ref state)));
		}
	}

	/// <summary>
	/// Base for two-child function nodes; children are reached by index and take part together in
	/// cloning, resolution, acceptance and visiting.
	/// </summary>
	internal abstract class BinaryFunction : ArgumentNode
	{
		protected FormulaNode First;
		protected FormulaNode Second;

		/// <summary>
		/// The child flags are the OR of both children's flags, and the fixed 2 is passed along as
		/// the child count.
		/// </summary>
		internal BinaryFunction(ArgumentTypes.FunctionKind kind, FunctionFlags flags, FormulaNode first, FormulaNode second)
			: base(kind, flags, first.GetFlags() | second.GetFlags(), 2)
		{
			First = first;
			Second = second;
		}

		internal FormulaNode this[int index]
		{
			// Any index other than 0, including negative or larger values, maps to Second.
			get
			{
				if (index != 0)
					return Second;
				return First;
			}
			set
			{
				// The setter mirrors the getter: index 0 replaces First, and every other index
				// replaces Second.
				if (index == 0)
				{
					First = value;
					return;
				}
				Second = value;
			}
		}

		internal override FormulaNode GetChild(int index)
		{
			return this[index];
		}

		internal override void SetChild(int index, FormulaNode child)
		{
			this[index] = child;
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			EvaluatePair(ref state, writer, First, Second);
		}

		/// <summary>
		/// Clones both children. If neither changed by reference, the node returns itself;
		/// otherwise it builds a new two-argument call with the same node type and function id and
		/// interns it through the visitor.
		/// </summary>
		internal override FormulaNode CloneWith(NodeVisitor visitor)
		{
			FormulaNode first = First.CloneWith(visitor);
			FormulaNode second = Second.CloneWith(visitor);

			if (first == First && second == Second)
				return this;

			return visitor.Intern(visitor.method_0().CallFunctionTwoArgs(GetNodeType(), FunctionId(), first, second, visitor.Workbook()));
		}

		internal override FormulaNode.EvalResult Resolve(ref CalcEngine.EvalState state, int slot, EvalMode mode)
		{
			// The & operator does not short-circuit, so both children are always resolved, and
			// their results are combined with the kind derived from this node's flags.
			return FormulaNode.GetResultKind(GetFlags()) & First.Resolve(ref state, slot, mode) & Second.Resolve(ref state, slot, mode);
		}

		internal override void Accept(CalcEngine engine)
		{
			AcceptOperands(engine, FunctionFlags.flag_15 | FunctionFlags.Number, First, Second);
		}

		internal override void Visit(ref CalcEngine.EvalState state)
		{
			// The node is pushed before its children, and Second is visited before First.
			state.PushArgument(this);
			Second.Visit(ref state);
			First.Visit(ref state);
		}
	}

	/// <summary>
	/// Same shape as the other unary nodes, with state.InverseTanh applied.
	/// </summary>
	internal sealed class SingleArgumentFunctionAltThree : UnaryFunction
	{
		internal SingleArgumentFunctionAltThree(ArgumentTypes.FunctionKind kind, FormulaNode operand)
			: base(kind, FunctionFlags.flag_15 | FunctionFlags.Number, operand)
		{
		}

		internal override int FunctionId() { return 234; }

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(state.InverseTanh(operand.ReadDouble(ref state)));
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter writer, ResultSink sink)
		{
			sink.SetNumber(state.InverseTanh(writer.EvaluateDouble(ref state)));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, state.InverseTanh(operand.ReadDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.InverseTanh(operand.ReadDouble(ref state));
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state)
		{
			state.ValueStack.Push(state.InverseTanh(operand.ReadDouble(ref state)));
		}
	}

	/// <summary>
	/// Mean absolute deviation of the supplied numbers. Pass 0 sums and counts the values,
	/// FinishPass turns the sum into the mean, and pass 1 adds up the absolute distances from that
	/// mean; the result is that total divided by the count.
	/// </summary>
	internal sealed class AverageDeviationFunction : ArrayFunction
	{
		internal AverageDeviationFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments)
			: base(kind, arguments, 269)
		{
		}

		/// <summary>
		/// Precondition: count is at least 1, since values[pos] is read before the loop. In pass 1,
		/// Total already holds the mean rather than the sum.
		/// </summary>
		internal override void PutNumbers(ref CalcEngine.EvalState state, double[] values, int pos, int count)
		{
			if (state.Iteration.Pass == 0)
			{
				double sum = state.Iteration.Total + values[pos];

				state.Iteration.Count += count;

				for (int i=1; i<count; i++)
					sum += values[pos + i];

				state.Iteration.Total = sum;
				return;
			}

			double deviation = state.Iteration.SecondarySum + Math.Abs(values[pos] - state.Iteration.Total);

			for (int i=1; i<count; i++)
				deviation += Math.Abs(values[pos + i] - state.Iteration.Total);

			state.Iteration.SecondarySum = deviation;
		}

		internal override void PutValues(ref CalcEngine.EvalState state, Worksheet2.ResultSlot[] values, int pos, int count)
		{
			if (state.Iteration.Pass == 0)
			{
				double sum = state.Iteration.Total + values[pos].NumberValue();

				state.Iteration.Count += count;

				for (int i=1; i<count; i++)
					sum += values[pos + i].NumberValue();

				state.Iteration.Total = sum;
				return;
			}

			double deviation = state.Iteration.SecondarySum + Math.Abs(values[pos].NumberValue() - state.Iteration.Total);

			for (int i=1; i<count; i++)
				deviation += Math.Abs(values[pos + i].NumberValue() - state.Iteration.Total);

			state.Iteration.SecondarySum = deviation;
		}

		internal override void PutNumber(ref CalcEngine.EvalState state, double value)
		{
			if (state.Iteration.Pass == 0)
			{
				state.Iteration.Total += value;
				state.Iteration.Count++;
				return;
			}
			state.Iteration.SecondarySum += Math.Abs(value - state.Iteration.Total);
		}

		/// <summary>
		/// Counts one entry that contributes zero: pass 0 raises Count without adding to Total, and
		/// pass 1 adds |0 - mean|, which is Math.Abs(Total).
		/// </summary>
		internal override void Begin(ref CalcEngine.EvalState state)
		{
			if (state.Iteration.Pass == 0)
			{
				state.Iteration.Count++;
				return;
			}
			state.Iteration.SecondarySum += Math.Abs(state.Iteration.Total);
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			EvaluateAggregate(ref state, false);
			writer.SetNumber(state.DateSerial);
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			EvaluateAggregate(ref state, true);
			writer.SetNumber(state.DateSerial);
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			EvaluateAggregate(ref state, false);
			slot.SetNumber(ref state);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			EvaluateAggregate(ref state, false);
			return state.DateSerial;
		}

		/// <summary>
		/// Does nothing when PrepareArguments returns false. Otherwise it resets the accumulator,
		/// replays the prepared slots for two passes, passes SecondarySum / Count to method_54 on
		/// the current node, and restores the saved fields.
		/// </summary>
		internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
		{
			FormulaNode saveNode = state.Iteration.Owner;
			IterationState.AccumulatorMode saveMode = state.Iteration.Mode;
			double saveSum = state.Iteration.Total;
			double saveSecondarySum = state.Iteration.SecondarySum;
			int saveCount = state.Iteration.Count;

			if (PrepareArguments(ref state, true))
			{
				state.Iteration.SecondarySum = 0d;
				state.Iteration.Total = 0d;
				state.Iteration.Count = 0;
				state.Iteration.Mode = IterationState.AccumulatorMode.Numbers;
				state.Iteration.Owner = this;

				EvaluateRepeated(ref state, 2);

				state.CurrentNode2().method_54(ref state, state.Iteration.SecondarySum / state.Iteration.Count);

				state.Iteration.Total = saveSum;
				state.Iteration.SecondarySum = saveSecondarySum;
				state.Iteration.Count = saveCount;
				state.Iteration.Mode = saveMode;
				state.Iteration.Owner = saveNode;
			}
		}

		/// <summary>
		/// Runs before every pass but acts only before pass 1, dividing the pass-0 sum by the
		/// count; for example, a sum of 9 over 3 values becomes a mean of 3.
		/// </summary>
		protected override void FinishPass(ref CalcEngine.EvalState state)
		{
			if (state.Iteration.Pass == 1)
				state.Iteration.Total /= state.Iteration.Count;
		}

		/// <summary>
		/// Worked example for values 1, 2 and 6: pass 0 gives Total 9 and Count 3, FinishPass makes
		/// Total 3, and pass 1 gives SecondarySum 2 + 1 + 3 = 6, so DateSerial = 6 / 3 = 2.
		/// </summary>
		private void EvaluateAggregate(ref CalcEngine.EvalState state, bool asArray)
		{
			// Two passes through the arguments: the first for the mean, the second for the absolute deviations.
			FormulaNode saveNode = state.Iteration.Owner;
			IterationState.AccumulatorMode saveMode = state.Iteration.Mode;
			double saveSum = state.Iteration.Total;
			double saveSecondarySum = state.Iteration.SecondarySum;
			int saveCount = state.Iteration.Count;

			state.Iteration.SecondarySum = 0d;
			state.Iteration.Total = 0d;
			state.Iteration.Count = 0;
			state.Iteration.Mode = IterationState.AccumulatorMode.Numbers;
			state.Iteration.Owner = this;

			EvaluatePass(ref state, asArray, 2, false);

			// The result is left in state.DateSerial, which BindTo, Emit, ReadCoordinate and
			// ReadDouble then read.
			state.DateSerial = state.Iteration.SecondarySum / state.Iteration.Count;

			state.Iteration.Total = saveSum;
			state.Iteration.SecondarySum = saveSecondarySum;
			state.Iteration.Count = saveCount;
			state.Iteration.Mode = saveMode;
			state.Iteration.Owner = saveNode;

			state.ValidateDateSerial();
		}
	}

	/// <summary>
	/// Arithmetic mean over the supplied values. Mode becomes AllValues when argumentCount equals
	/// 361 and Numbers otherwise, and an empty accumulation gives a Div0 error.
	/// </summary>
	internal sealed class AverageFunction : ArrayFunction
	{
		internal AverageFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments, int functionId)
			: base(kind, arguments, functionId)
		{
		}

		/// <summary>
		/// Single-pass accumulation that adds the count values starting at pos to Total and raises
		/// Count by count; values 2, 4 and 9 give Total 15 and Count 3. Count must be at least 1,
		/// since values[pos] is read before the loop.
		/// </summary>
		internal override void PutNumbers(ref CalcEngine.EvalState state, double[] values, int pos, int count)
		{
			double sum = state.Iteration.Total + values[pos];

			state.Iteration.Count += count;

			for (int i=1; i<count; i++)
				sum += values[pos + i];

			state.Iteration.Total = sum;
		}

		internal override void PutValues(ref CalcEngine.EvalState state, Worksheet2.ResultSlot[] values, int pos, int count)
		{
			double sum = state.Iteration.Total + values[pos].NumberValue();

			state.Iteration.Count += count;

			for (int i=1; i<count; i++)
				sum += values[pos + i].NumberValue();

			state.Iteration.Total = sum;
		}

		internal override void PutNumber(ref CalcEngine.EvalState state, double value)
		{
			state.Iteration.Total += value;
			state.Iteration.Count++;
		}

		/// <summary>
		/// Counts an entry without adding to Total, so it lowers the mean as a zero would; 2 and 4
		/// plus one Begin give 6 / 3 = 2.
		/// </summary>
		internal override void Begin(ref CalcEngine.EvalState state)
		{
			state.Iteration.Count++;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			EvaluateAggregate(ref state, false);
			writer.SetNumber(state.DateSerial);
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			EvaluateAggregate(ref state, true);
			writer.SetNumber(state.DateSerial);
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			EvaluateAggregate(ref state, false);
			slot.SetNumber(ref state);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			EvaluateAggregate(ref state, false);
			return state.DateSerial;
		}

		/// <summary>
		/// Skips everything when PrepareArguments fails. On an empty accumulation it reports Div0
		/// through method_42 instead of dividing.
		/// </summary>
		internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
		{
			FormulaNode saveNode = state.Iteration.Owner;
			IterationState.AccumulatorMode saveMode = state.Iteration.Mode;
			double saveSum = state.Iteration.Total;
			int saveCount = state.Iteration.Count;

			if (PrepareArguments(ref state, true))
			{
				state.Iteration.Total = 0d;
				state.Iteration.Count = 0;
				state.Iteration.Mode = argumentCount == 361 ? IterationState.AccumulatorMode.AllValues : IterationState.AccumulatorMode.Numbers;
				state.Iteration.Owner = this;

				EvaluateRepeated(ref state, 1);

				if (state.Iteration.Count != 0)
					state.CurrentNode2().method_54(ref state, state.Iteration.Total / state.Iteration.Count);
				else
					state.CurrentNode2().method_42(ref state, SpreadsheetGear.ValueError.Div0);

				state.Iteration.Total = saveSum;
				state.Iteration.Count = saveCount;
				state.Iteration.Mode = saveMode;
				state.Iteration.Owner = saveNode;
			}
		}

		/// <summary>
		/// Array mode replays the arguments through EvaluatePass with one pass; otherwise WriteBack
		/// is called on each argument in order. A Count of 0 then sets Div0 and leaves DateSerial
		/// at 0; otherwise DateSerial = Total / Count, for example 15 / 3 = 5.
		/// </summary>
		private void EvaluateAggregate(ref CalcEngine.EvalState state, bool asArray)
		{
			FormulaNode saveNode = state.Iteration.Owner;
			IterationState.AccumulatorMode saveMode = state.Iteration.Mode;
			double saveSum = state.Iteration.Total;
			int saveCount = state.Iteration.Count;

			state.Iteration.Total = 0d;
			state.Iteration.Count = 0;
			state.Iteration.Mode = argumentCount == 361 ? IterationState.AccumulatorMode.AllValues : IterationState.AccumulatorMode.Numbers;
			state.Iteration.Owner = this;

			if (asArray)
			{
				EvaluatePass(ref state, true, 1, false);
			}
			else
			{
				for (int i = 0; i < ArgumentCount(); i++)
					arguments[i].WriteBack(ref state);
			}

			if (state.Iteration.Count != 0)
			{
				state.DateSerial = state.Iteration.Total / state.Iteration.Count;
			}
			else
			{
				state.set_Error(SpreadsheetGear.ValueError.Div0);
				state.DateSerial = 0d;
			}

			// Restoring only after the result is in DateSerial keeps an outer aggregate's Total,
			// Count, Mode and Owner intact.
			state.Iteration.Total = saveSum;
			state.Iteration.Count = saveCount;
			state.Iteration.Mode = saveMode;
			state.Iteration.Owner = saveNode;
		}
	}

	/// <summary>
	/// Wraps an operand so that what it touches during evaluation is recorded by ReferenceTracking
	/// and registered with the formula through AddOrGetCellRegion.
	/// </summary>
	internal class ReferenceNode : UnaryNode
	{
		/// <summary>
		/// Casts other to ReferenceNode without a check, so callers must pass a node of that type;
		/// equality is reference equality of the operands.
		/// </summary>
		internal override bool MatchesNode(FormulaNode other)
		{
			return operand == ((ReferenceNode)other).operand;
		}

		/// <summary>
		/// Derived only from the operand's hash, which keeps it consistent with MatchesNode.
		/// </summary>
		public override int GetHashCode()
		{
			return Hashing.Mix2(operand.GetHashCode(), 29);
		}

		internal ReferenceNode(FormulaNode operand) : base(operand.GetNodeType(), operand)
		{
		}

		/// <summary>
		/// Each evaluation entry point brackets the operand's evaluation with SaveState and
		/// RestoreState, so tracking covers exactly the operand.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			bool wasActive;
			ReferenceState saved;
			SaveState(ref state, out wasActive, out saved);
			operand.BindTo(ref state, writer);
			RestoreState(ref state, wasActive, ref saved);
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			bool wasActive;
			ReferenceState saved;
			SaveState(ref state, out wasActive, out saved);
			operand.Emit(ref state, writer);
			RestoreState(ref state, wasActive, ref saved);
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			bool wasActive;
			ReferenceState saved;
			SaveState(ref state, out wasActive, out saved);
			operand.ReadCoordinate(ref state, ref slot);
			RestoreState(ref state, wasActive, ref saved);
		}

		/// <summary>
		/// Stops tracking and registers what was tracked with AddOrGetCellRegion, passing true.
		/// Only if tracking had been running before SaveState does it put back the saved value and
		/// restart it, so the outer tracking continues.
		/// </summary>
		private static void RestoreState(ref CalcEngine.EvalState state, bool wasActive, ref ReferenceState saved)
		{
			state.ReferenceTracking.Stop();
			state.get_Formula().AddOrGetCellRegion(state.RowBase(), state.CurrentRow(), state.ReferenceTracking, true);

			if (wasActive)
			{
				state.ReferenceTracking = saved;
				state.ReferenceTracking.Start();
			}
		}

		/// <summary>
		/// Records whether tracking was running and stops it, keeps the current tracking value in
		/// saved, then starts tracking for the operand.
		/// </summary>
		private static void SaveState(ref CalcEngine.EvalState state, out bool wasActive, out ReferenceState saved)
		{
			wasActive = state.ReferenceTracking.IsRunning;
			if (wasActive)
				state.ReferenceTracking.Stop();

			saved = state.ReferenceTracking;
			state.ReferenceTracking.Start();
		}

		/// <summary>
		/// Returns itself when the operand's clone is unchanged by reference; otherwise it wraps
		/// the clone in a new interned ReferenceNode.
		/// </summary>
		internal override FormulaNode CloneWith(NodeVisitor visitor)
		{
			FormulaNode clone = operand.CloneWith(visitor);

			if (clone == operand)
				return this;

			return visitor.Intern(new ReferenceNode(clone));
		}

		/// <summary>
		/// Unlike the SaveState and RestoreState pair, this path keeps no earlier tracking value,
		/// and it passes false to AddOrGetCellRegion.
		/// </summary>
		internal override FormulaNode.EvalResult Resolve(ref CalcEngine.EvalState state, int slot, EvalMode mode)
		{
			state.ReferenceTracking.Start();
			FormulaNode.EvalResult result = operand.Resolve(ref state, slot, mode);
			state.ReferenceTracking.Stop();
			state.get_Formula().AddOrGetCellRegion(state.RowBase(), state.CurrentRow(), state.ReferenceTracking, false);
			return result;
		}
	}

	/// <summary>
	/// Beta-distribution node: with argumentCount 270 it returns the cumulative probability at x,
	/// and otherwise the quantile for probability x. Optional fourth and fifth arguments give the
	/// lower and upper bounds, which default to 0 and 1.
	/// </summary>
	internal sealed class InterpolatedFunction : VariadicFunction
	{
		internal InterpolatedFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments, int functionId)
			: base(kind, FunctionFlags.flag_15 | FunctionFlags.Number, arguments, functionId)
		{
		}

		/// <summary>
		/// Arguments are read left to right, and the fifth goes through ReadDoubleInto with
		/// UnitScale passed by reference.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(Interpolate(ref state,
				arguments[0].ReadDouble(ref state),
				arguments[1].ReadDouble(ref state),
				arguments[2].ReadDouble(ref state),
				ArgumentCount() > 3 ? arguments[3].ReadDouble(ref state) : 0d,
				ArgumentCount() > 4 ? arguments[4].ReadDoubleInto(ref state, ref UnitScale) : 1d));
		}

		/// <summary>
		/// Element-wise path that reads the arguments from consecutive slots starting at slot.
		/// Upper stays 1 when the fifth writer's method_3 returns true after ApplyValueTo.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState state, int slot, ResultSink sink)
		{
			double x = state.get_Slots()[slot].EvaluateDouble(ref state);
			double alpha = state.get_Slots()[slot + 1].EvaluateDouble(ref state);
			double beta = state.get_Slots()[slot + 2].EvaluateDouble(ref state);
			double lower = ArgumentCount() > 3 ? state.get_Slots()[slot + 3].EvaluateDouble(ref state) : 0d;
			double upper = 1d;

			if (ArgumentCount() > 4)
			{
				ResultWriter upperArgument = state.get_Slots()[slot + 4];
				upperArgument.ApplyValueTo(ref state);
				if (!upperArgument.method_3())
					upper = upperArgument.EvaluateDouble(ref state);
			}

			sink.SetNumber(Interpolate(ref state, x, alpha, beta, lower, upper));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, Interpolate(ref state,
				arguments[0].ReadDouble(ref state),
				arguments[1].ReadDouble(ref state),
				arguments[2].ReadDouble(ref state),
				ArgumentCount() > 3 ? arguments[3].ReadDouble(ref state) : 0d,
				ArgumentCount() > 4 ? arguments[4].ReadDoubleInto(ref state, ref UnitScale) : 1d));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return Interpolate(ref state,
				arguments[0].ReadDouble(ref state),
				arguments[1].ReadDouble(ref state),
				arguments[2].ReadDouble(ref state),
				ArgumentCount() > 3 ? arguments[3].ReadDouble(ref state) : 0d,
				ArgumentCount() > 4 ? arguments[4].ReadDoubleInto(ref state, ref UnitScale) : 1d);
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state)
		{
			state.ValueStack.Push(Interpolate(ref state,
				arguments[0].ReadDouble(ref state),
				arguments[1].ReadDouble(ref state),
				arguments[2].ReadDouble(ref state),
				ArgumentCount() > 3 ? arguments[3].ReadDouble(ref state) : 0d,
				ArgumentCount() > 4 ? arguments[4].ReadDoubleInto(ref state, ref UnitScale) : 1d));
		}

		/// <summary>
		/// Rejects alpha ≤ 0, beta ≤ 0 or NaN, upper ≤ lower when bounds were given, and x outside
		/// [0, 1] after any rescaling. Each of these cases sets a Num error and returns 0.
		/// </summary>
		internal double Interpolate(ref CalcEngine.EvalState state, double x, double alpha, double beta, double lower, double upper)
		{
			if (alpha > 0d && !(beta <= 0d))
			{
				bool rangeValid = true;

				// With explicit bounds, the cumulative form rescales x into [0, 1]; lower 2, upper
				// 4 and x 3 become (3 − 2) / 2 = 0.5. With exactly three arguments, x is used as
				// given.
				if (ArgumentCount() != 3)
				{
					if (!(upper > lower))
						rangeValid = false;
					else if (argumentCount == 270)
						x = (x - lower) / (upper - lower);
				}

				if (rangeValid && x >= 0d && x <= 1d)
				{
					double result;

					// The quantile form stretches the standard quantile onto the bounds; a
					// quantile of 0.25 with lower 2 and upper 4 gives 0.25 × 2 + 2 = 2.5.
					if (argumentCount == 270)
						result = BetaDistribution.Cdf(x, alpha, beta);
					else if (upper > lower)
						result = BetaDistribution.Quantile(x, alpha, beta) * (upper - lower) + lower;
					else
						result = double.NaN;

					// NaN and infinite results fail the MaxValue test and fall through to the Num
					// error. Magnitudes below the smallest positive normal double are returned as
					// 0.
					double magnitude = Math.Abs(result);

					if (magnitude <= double.MaxValue)
						return magnitude >= 2.2250738585072014e-308 ? result : 0d;
				}
			}

			state.set_Error(SpreadsheetGear.ValueError.Num);
			return 0d;
		}
	}

	internal sealed partial class FourArgumentFunction : FourArgFunctionBase
	{
		/// <summary>
		/// Passes its four operands, with the same flags as the other numeric nodes here, to
		/// FourArgFunctionBase; FunctionId reports 273.
		/// </summary>
		internal FourArgumentFunction(ArgumentTypes.FunctionKind kind, FormulaNode arg1, FormulaNode arg2, FormulaNode arg3, FormulaNode arg4)
			: base(kind, FunctionFlags.flag_15 | FunctionFlags.Number, arg1, arg2, arg3, arg4)
		{
		}

		internal override int FunctionId() { return 273; }
	}
}
