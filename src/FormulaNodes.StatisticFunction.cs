using System;

internal partial class FormulaNodes
{
	internal sealed partial class RowFunction : VariadicFunction
	{
		/// <summary>
		/// With no arguments the value comes from the current row; with arguments the base class
		/// evaluates them. Either way the number is stored in the slot.
		/// </summary>
		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, ReadDouble(ref state));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			// CurrentRow() is zero-based here, so adding one gives a one-based row number: row
			// index 4 returns 5.
			if (ArgumentCount() == 0)
				return state.CurrentRow() + 1;
			return base.ReadDouble(ref state);
		}

		internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
		{
			// The argument is popped before the argument count is checked, so both branches start
			// from the same stack depth.
			state.PopArgument();
			if (ArgumentCount() == 0)
			{
				// With no arguments nothing has been evaluated into a writer yet, so a fresh level
				// is pushed to hold the single number result.
				state.PushLevel();
				state.CurrentNode2().SetNumber(state.CurrentRow() + 1);
				return;
			}
			// With arguments, the current writer is filled with a series built from the evaluated
			// reference rather than with one value.
			state.CurrentNode2().FillSeries(ref state, false, ReturnsNumber());
		}

		internal override void Accept(CalcEngine engine)
		{
			// The Number flag is added only when there are no arguments, because only then is the
			// result known to be one number.
			method_50(engine, (FunctionFlags)16 | (arguments.Length == 0 ? FunctionFlags.Number : FunctionFlags.None) | (FunctionFlags)16384, arguments);
		}
	}

	internal sealed class DimensionFunction : UnaryFunction
	{
		internal DimensionFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, operand) { }

		internal override int FunctionId() { return 77; }

		/// <summary>
		/// The operand is evaluated into the same writer that then receives the count.
		/// CountDimension therefore reads the operand's kind and bounds before SetNumber overwrites
		/// them.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			operand.BindTo(ref state, writer);
			writer.SetNumber(CountDimension(ref state, writer));
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			operand.Emit(ref state, writer);
			writer.SetNumber(CountDimension(ref state, writer));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, ReadDouble(ref state));
		}

		/// <summary>
		/// A level is pushed to borrow a scratch writer for the operand. The number is read from
		/// that writer after PopLevel, so it must still hold the value after the level is released.
		/// </summary>
		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			state.PushLevel();
			ResultWriter writer = state.CurrentNode2();
			BindTo(ref state, writer);
			state.PopLevel();
			return writer.method_14();
		}

		internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
		{
			// The operand was already evaluated into the current writer by earlier stack steps, so
			// only the count is written over it.
			state.PopArgument();
			ResultWriter writer = state.CurrentNode2();
			writer.SetNumber(CountDimension(ref state, writer));
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state)
		{
			state.Stack.Push(ReadDouble(ref state));
		}

		/// <summary>
		/// Maps the evaluated argument's kind to a column count, or to 0 with an error set on
		/// state. Kinds not listed count as one column.
		/// </summary>
		private static double CountDimension(ref CalcEngine.EvalState state, ResultWriter argument)
		{
			ArgumentKind kind = argument.GetKind();
			switch (kind)
			{
				case ArgumentKind.ErrorValue:
					// An error value in the argument is passed through unchanged as the result's
					// error.
					state.set_Error(argument.method_0());
					return 0d;
				default:
					return 1d;
				case ArgumentKind.SheetArea:
				case ArgumentKind.Reference:
					// Both bounds are inclusive: ColStart 2 and ColEnd 5 give 5 - 2 + 1 = 4.
					return argument.ColEnd - argument.ColStart + 1;
				case ArgumentKind.Array2:
					// This kind yields #REF! rather than a count.
					state.set_Error(SpreadsheetGear.ValueError.Ref);
					return 0d;
				case ArgumentKind.Name2:
				case ArgumentKind.Boolean:
				case ArgumentKind.ArrayArea:
					state.set_Error(SpreadsheetGear.ValueError.Value);
					return 0d;
				case ArgumentKind.CellRef:
				case ArgumentKind.CellRangeRef:
				case ArgumentKind.NameRef:
				case ArgumentKind.NameRangeRef:
					int rows = 1;
					int columns = 1;
					// rows and columns start at 1, so an argument that reports no dimensions still
					// counts as one column.
					argument.GetMaxDimensions(ref rows, ref columns);
					return columns;
			}
		}
	}

	internal sealed class BinaryOperatorFunction : BinaryFunction
	{
		internal BinaryOperatorFunction(ArgumentTypes.FunctionKind kind, FormulaNode first, FormulaNode second) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, first, second) { }

		internal override int FunctionId() { return 276; }

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			// Both operands are read as integers and combined by state.ComputeSeries. The same
			// call appears in every evaluation path below, so they all agree.
			writer.SetNumber(state.ComputeSeries(First.ReadIndex(ref state), Second.ReadIndex(ref state)));
		}

		internal override void ApplyPair(ref CalcEngine.EvalState state, ResultWriter left, ResultWriter right, ResultSink sink)
		{
			// In the pairwise path the operands arrive as already evaluated writers, so they are
			// converted with method_25 instead of ReadIndex.
			sink.SetNumber(state.ComputeSeries(left.method_25(ref state), right.method_25(ref state)));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, state.ComputeSeries(First.ReadIndex(ref state), Second.ReadIndex(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.ComputeSeries(First.ReadIndex(ref state), Second.ReadIndex(ref state));
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state)
		{
			state.Stack.Push(state.ComputeSeries(First.ReadIndex(ref state), Second.ReadIndex(ref state)));
		}
	}

	internal sealed class TripleCombiner : BaseNode
	{
		internal TripleCombiner(ArgumentTypes.FunctionKind kind, FormulaNode first, FormulaNode second, FormulaNode third) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, first, second, third) { }

		internal override int FunctionId() { return 277; }

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(ComputeZScore(ref state, firstArgument.ReadDouble(ref state), secondArgument.ReadDouble(ref state), thirdArgument.ReadIndex(ref state)));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			// The three arguments sit in consecutive slots starting at index, in argument order.
			// The third is converted to an integer like thirdArgument.ReadIndex is elsewhere.
			sink.SetNumber(ComputeZScore(ref state, state.Slots[index].EvaluateDouble(ref state), state.Slots[index + 1].EvaluateDouble(ref state), state.Slots[index + 2].method_25(ref state)));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, ComputeZScore(ref state, firstArgument.ReadDouble(ref state), secondArgument.ReadDouble(ref state), thirdArgument.ReadIndex(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return ComputeZScore(ref state, firstArgument.ReadDouble(ref state), secondArgument.ReadDouble(ref state), thirdArgument.ReadIndex(ref state));
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state)
		{
			state.Stack.Push(ComputeZScore(ref state, firstArgument.ReadDouble(ref state), secondArgument.ReadDouble(ref state), thirdArgument.ReadIndex(ref state)));
		}

		/// <summary>
		/// Returns -InverseStandardNormalCdf(alpha/2) * deviation / sqrt(size). For example, alpha
		/// 0.05, deviation 2 and size 16 give -InverseStandardNormalCdf(0.025) * 2 / 4. Alpha must be
		/// strictly between 0 and 1, deviation must be positive and size must be at least 1, or the
		/// result is #NUM!.
		/// </summary>
		internal static double ComputeZScore(ref CalcEngine.EvalState state, double alpha, double deviation, int size)
		{
			if (alpha > 0d && alpha < 1d && deviation > 0d && size > 0)
			{
				double result = -NormalMath.InverseStandardNormalCdf(alpha * 0.5) * deviation / Math.Sqrt(size);
				double magnitude = Math.Abs(result);
				// NaN fails this test, as does infinity, so a NaN or infinite result from the
				// inverse CDF falls through to #NUM!.
				if (magnitude <= double.MaxValue)
				{
					// Results smaller in magnitude than the smallest normal double are flushed to
					// 0 instead of being returned as subnormals.
					if (magnitude >= 2.2250738585072014e-308)
						return result;
					return 0d;
				}
			}
			state.set_Error(SpreadsheetGear.ValueError.Num);
			return 0d;
		}
	}

	internal abstract partial class BaseNode : ArgumentNode
	{
		/// <summary>
		/// Holds the first of up to three children. thirdArgument may be null, which Emit, Resolve
		/// and EmitWithFlags each handle.
		/// </summary>
		protected FormulaNode firstArgument;
		protected FormulaNode secondArgument;
		protected FormulaNode thirdArgument;

		internal override FormulaNode GetChild(int index)
		{
			// Any index other than 0 or 1 maps to the third child, so out-of-range indexes do not
			// throw here.
			switch (index)
			{
				case 0:
					return firstArgument;
				case 1:
					return secondArgument;
			}
			return thirdArgument;
		}

		internal override void SetChild(int index, FormulaNode node)
		{
			if (index == 0)
			{
				firstArgument = node;
				return;
			}
			if (index == 1)
			{
				secondArgument = node;
				return;
			}
			thirdArgument = node;
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			// A missing third argument is replaced by the compiler's shared falseValue node, so
			// EvaluateTriple always receives three nodes.
			EvaluateTriple(ref state, writer, firstArgument, secondArgument, thirdArgument != null ? thirdArgument : state.Compiler.falseValue);
		}

		internal override FormulaNode CloneWith(NodeVisitor visitor)
		{
			FormulaNode first = firstArgument.CloneWith(visitor);
			FormulaNode second = secondArgument.CloneWith(visitor);
			FormulaNode third = thirdArgument.CloneWith(visitor);
			// When no child changed, the node returns itself, so unchanged subtrees keep their
			// identity and no new node is built.
			if (first == firstArgument && second == secondArgument && third == thirdArgument)
				return this;
			// Otherwise a new three-argument call with the same node type and function id is built
			// from the cloned children and interned through the visitor.
			return visitor.Intern(visitor.method_0().CallFunctionThreeArgs(GetNodeType(), FunctionId(), first, second, third, visitor.Mode(), visitor.Workbook()));
		}

		internal override FormulaNode.EvalResult Resolve(ref CalcEngine.EvalState state, int index, EvalMode mode)
		{
			// The result-kind flags are intersected with each child's resolution, so any child
			// that resolves to a weaker kind weakens the whole call.
			FormulaNode.EvalResult result = FormulaNode.GetResultKind(GetFlags()) & firstArgument.Resolve(ref state, index, mode) & secondArgument.Resolve(ref state, index, mode);
			if (thirdArgument != null)
				result &= thirdArgument.Resolve(ref state, index, mode);
			return result;
		}

		internal override void Accept(CalcEngine engine)
		{
			EmitWithFlags(engine, FunctionFlags.Number | FunctionFlags.flag_15);
		}

		internal void EmitWithFlags(CalcEngine engine, FunctionFlags flags)
		{
			// The three-argument registration is used only when a third child exists. Otherwise
			// the call is registered as a two-operand function.
			if (thirdArgument != null)
			{
				RegisterArguments(engine, flags, firstArgument, secondArgument, thirdArgument);
				return;
			}
			AcceptOperands(engine, flags, firstArgument, secondArgument);
		}

		internal override void Visit(ref CalcEngine.EvalState state)
		{
			// This node is pushed first and its children are then visited in reverse order: third,
			// second, first.
			state.PushArgument(this);
			thirdArgument.Visit(ref state);
			secondArgument.Visit(ref state);
			firstArgument.Visit(ref state);
		}
	}

	internal sealed class ValueAppendFunction : UnaryFunction
	{
		internal ValueAppendFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand) : base(kind, FunctionFlags.Text | FunctionFlags.flag_15, operand) { }

		internal override int FunctionId() { return 111; }

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			// The operand is read as an integer code and turned into a single character by
			// state.GetCharByCode.
			writer.struct98_0.SetChar(state.GetCharByCode(operand.ReadIndex(ref state)));
			writer.method_45();
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter argument, ResultSink sink)
		{
			sink.struct98_0.SetChar(state.GetCharByCode(argument.method_25(ref state)));
			sink.method_45();
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			// A level is pushed to borrow a scratch text buffer, which is written to the cell slot
			// before the level is popped.
			state.PushLevel();
			ResultWriter writer = state.CurrentNode2();
			writer.struct98_0.SetChar(state.GetCharByCode(operand.ReadIndex(ref state)));
			state.WriteCellResult(ref slot, ref writer.struct98_0);
			state.PopLevel();
		}

		internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer buffer)
		{
			buffer.SetChar(state.GetCharByCode(operand.ReadIndex(ref state)));
		}

		internal override void Accept(CalcEngine engine)
		{
			AcceptOperand(engine, FunctionFlags.Text | FunctionFlags.flag_15, operand);
		}
	}

	internal sealed class ReferenceFlattenFunction : UnaryFunction
	{
		internal ReferenceFlattenFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand) : base(kind, FunctionFlags.Text | FunctionFlags.flag_15, operand) { }

		internal override int FunctionId() { return 162; }

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			// The operand is evaluated as text straight into the writer's buffer and then passed
			// through Clean() in place.
			operand.EvaluateText(ref state, ref writer.struct98_0);
			writer.struct98_0.Clean();
			writer.method_45();
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter argument, ResultSink sink)
		{
			// The argument is converted to text in its own buffer first. It is copied to sink only
			// when sink is a different object; when they are the same, the cleaned buffer already
			// is the result.
			argument.WriteToBuffer(ref state);
			argument.struct98_0.Clean();
			if (argument != sink)
				sink.method_47(ref argument.struct98_0);
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			state.PushLevel();
			ResultWriter writer = state.CurrentNode2();
			operand.EvaluateText(ref state, ref writer.struct98_0);
			writer.struct98_0.Clean();
			state.WriteCellResult(ref slot, ref writer.struct98_0);
			state.PopLevel();
		}

		internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer buffer)
		{
			operand.EvaluateText(ref state, ref buffer);
			buffer.Clean();
		}

		internal override void Accept(CalcEngine engine)
		{
			AcceptOperand(engine, FunctionFlags.Text | FunctionFlags.flag_15, operand);
		}
	}

	internal sealed class SingleValueFunction : UnaryFunction
	{
		internal SingleValueFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, operand) { }

		internal override int FunctionId() { return 121; }

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			// Only the first character of the operand's text is used. Empty text yields #VALUE!
			// instead of a code.
			operand.EvaluateText(ref state, ref writer.struct98_0);
			if (!writer.struct98_0.IsEmpty())
			{
				writer.SetNumber(state.GetCharCode(writer.struct98_0.CharAt(0)));
				return;
			}
			writer.method_42(ref state, SpreadsheetGear.ValueError.Value);
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter argument, ResultSink sink)
		{
			argument.WriteToBuffer(ref state);
			if (!argument.struct98_0.IsEmpty())
			{
				sink.SetNumber(state.GetCharCode(argument.struct98_0.CharAt(0)));
				return;
			}
			sink.method_42(ref state, SpreadsheetGear.ValueError.Value);
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, ReadDouble(ref state));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			// The level is popped before the buffer is read, so this relies on the borrowed
			// writer's buffer staying intact after PopLevel.
			state.PushLevel();
			ResultWriter writer = state.CurrentNode2();
			operand.EvaluateText(ref state, ref writer.struct98_0);
			state.PopLevel();
			if (!writer.struct98_0.IsEmpty())
				return state.GetCharCode(writer.struct98_0.CharAt(0));
			state.set_Error(SpreadsheetGear.ValueError.Value);
			return 0d;
		}
	}

	internal sealed class RangeSumFunction : VariadicFunction
	{
		internal RangeSumFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments) : base(kind, FunctionFlags.Text | FunctionFlags.flag_15, arguments, 336) { }

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			EvaluateText(ref state, ref writer.struct98_0);
			writer.method_45();
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			// The arguments occupy consecutive slots starting at index. Each is turned into text
			// and joined in order into sink.
			for (int i = 0; i < ArgumentCount(); i++)
			{
				ResultWriter slot = state.Slots[index + i];
				slot.WriteToBuffer(ref state);
				// The first argument that ends in an error stops the loop, and sink gets that
				// error instead of text.
				if (!state.IsErrorFree())
				{
					sink.method_1(state.get_Error());
					return;
				}
				// When sink is the slot itself, its text is already in place and is not copied
				// onto itself.
				if (sink != slot)
				{
					if (i != 0)
					{
						// Appending is refused once the joined length would exceed
						// SpreadsheetLimits.MaxTextLength. With a limit of 100, texts of 60 and 50
						// characters give 110 and produce #VALUE!.
						if (sink.struct98_0.Length() + slot.struct98_0.Length() > SpreadsheetLimits.MaxTextLength)
						{
							sink.method_42(ref state, SpreadsheetGear.ValueError.Value);
							return;
						}
						sink.struct98_0.Append(ref slot.struct98_0);
					}
					else
					{
						sink.struct98_0.Assign(ref slot.struct98_0);
					}
				}
			}
			sink.method_45();
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			state.PushLevel();
			ResultWriter writer = state.CurrentNode2();
			EvaluateText(ref state, ref writer.struct98_0);
			state.WriteCellResult(ref slot, ref writer.struct98_0);
			state.PopLevel();
		}

		internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer buffer)
		{
			// The first argument is written directly into the caller's buffer. Each later argument
			// goes into a scratch writer on a pushed level and is then appended.
			arguments[0].EvaluateText(ref state, ref buffer);
			state.PushLevel();
			ResultWriter writer = state.CurrentNode2();
			for (int i = 1; i < ArgumentCount(); i++)
			{
				arguments[i].EvaluateText(ref state, ref writer.struct98_0);
				// An error in a later argument, or a total length over the limit, sets #VALUE! and
				// empties the buffer, so no partial text is returned.
				if (!state.IsErrorFree() || buffer.Length() + writer.struct98_0.Length() > SpreadsheetLimits.MaxTextLength)
				{
					state.set_Error(SpreadsheetGear.ValueError.Value);
					buffer.SetLength(0);
					break;
				}
				buffer.Append(ref writer.struct98_0);
			}
			state.PopLevel();
		}

		internal override void Accept(CalcEngine engine)
		{
			method_50(engine, FunctionFlags.Text | FunctionFlags.flag_15, arguments);
		}
	}

	internal sealed class StatisticFunction : BinaryFunction
	{
		/// <summary>
		/// Kept as a short and returned by FunctionId(). ComputeStatistic branches on it to pick
		/// the minimum pair count and the formula.
		/// </summary>
		private short variantCode;

		internal StatisticFunction(ArgumentTypes.FunctionKind kind, FormulaNode first, FormulaNode second, int code) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, first, second)
		{
			variantCode = (short)code;
		}

		internal override int FunctionId() { return variantCode; }

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			First.BindTo(ref state, writer);
			// The second operand needs its own writer, because the first writer must keep the
			// first operand's value until ComputeStatistic has read both.
			state.PushLevel();
			ResultWriter other = state.CurrentNode2();
			Second.BindTo(ref state, other);
			writer.SetNumber(ComputeStatistic(ref state, writer, other));
			state.PopLevel();
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			First.Emit(ref state, writer);
			state.PushLevel();
			ResultWriter other = state.CurrentNode2();
			Second.Emit(ref state, other);
			writer.SetNumber(ComputeStatistic(ref state, writer, other));
			state.PopLevel();
		}

		internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
		{
			if (PrepareArguments(ref state, false))
			{
				// PrepareArguments leaves the two evaluated operands in the two top slots, and the
				// result is written into the lower one.
				ResultWriter writer = state.Slots[state.SlotIndex - 1];
				writer.SetNumber(ComputeStatistic(ref state, writer, state.Slots[state.SlotIndex]));
				state.PopLevel();
			}
		}

		/// <summary>
		/// Makes two passes over paired values: first to get the means, then to sum the products
		/// and squares of deviations from those means. Both passes visit the same cells in the same
		/// order.
		/// </summary>
		private double ComputeStatistic(ref CalcEngine.EvalState state, ResultWriter left, ResultWriter right)
		{
			int leftRows = 1;
			int leftColumns = 1;
			left.GetMaxDimensions(ref leftRows, ref leftColumns);
			int rightRows = 1;
			int rightColumns = 1;
			right.GetMaxDimensions(ref rightRows, ref rightColumns);
			// The two arguments must hold the same number of cells, though not the same shape: a
			// 2x3 and a 3x2 pair up, while a 2x3 and a 2x2 give #N/A.
			if (leftRows * leftColumns != rightRows * rightColumns)
			{
				left.method_42(ref state, SpreadsheetGear.ValueError.NA);
				return 0d;
			}

			// Two scratch writers are pushed, one for each side's current cell, and released
			// together by PopTwoLevels after both passes.
			state.PushTwoLevels();
			ResultWriter leftValue = state.Slots[state.SlotIndex - 1];
			ResultWriter rightValue = state.CurrentNode2();
			bool sameShape = leftRows == rightRows && leftColumns == rightColumns;
			double sumLeft = 0d;
			double sumRight = 0d;
			int count = 0;
			for (int column = 0; column < leftColumns; column++)
			{
				for (int row = 0; row < leftRows; row++)
				{
					left.VisitAt(ref state, row, column, leftValue);
					if (sameShape)
					{
						right.VisitAt(ref state, row, column, rightValue);
					}
					else
					{
						// With different shapes, the left cell's row-major position is mapped into
						// the right range. For left 2x3 and right 3x2, left row 1, column 2 is
						// position 1*3+2 = 5, which is right row 5/2 = 2, column 5%2 = 1.
						int position = row * leftColumns + column;
						right.VisitAt(ref state, position / rightColumns, position % rightColumns, rightValue);
					}
					// A pair counts only when both cells pass method_5. A pair where either side
					// fails is skipped in both passes, so the means and sums use the same set of
					// pairs.
					if (leftValue.method_5() && rightValue.method_5())
					{
						count++;
						sumLeft += leftValue.method_14();
						sumRight += rightValue.method_14();
					}
				}
			}
			// If count is 0 these divisions produce NaN. That value is never returned, because the
			// count check below rejects count 0 for every variant.
			double meanLeft = sumLeft / count;
			double meanRight = sumRight / count;
			double squaresLeft = 0d;
			double squaresRight = 0d;
			double products = 0d;
			for (int column = 0; column < leftColumns; column++)
			{
				for (int row = 0; row < leftRows; row++)
				{
					left.VisitAt(ref state, row, column, leftValue);
					if (sameShape)
					{
						right.VisitAt(ref state, row, column, rightValue);
					}
					else
					{
						int position = row * leftColumns + column;
						right.VisitAt(ref state, position / rightColumns, position % rightColumns, rightValue);
					}
					if (leftValue.method_5() && rightValue.method_5())
					{
						double deltaLeft = leftValue.method_14() - meanLeft;
						double deltaRight = rightValue.method_14() - meanRight;
						products += deltaLeft * deltaRight;
						squaresLeft += deltaLeft * deltaLeft;
						squaresRight += deltaRight * deltaRight;
					}
				}
			}
			state.PopTwoLevels();

			// Variant 308 needs at least 1 pair, 314 needs at least 3 (it divides by count - 2),
			// and every other variant needs at least 2; fewer gives #DIV/0!.
			if (count <= (variantCode == 308 ? 0 : variantCode == 314 ? 2 : 1))
			{
				left.method_42(ref state, SpreadsheetGear.ValueError.Div0);
				return 0d;
			}

			// For left {2,4,6} and right {1,2,3}: the means are 4 and 2, products = 4, squaresLeft
			// = 8 and squaresRight = 2. This gives 308 → 4/3, 311 → 4 - 2*2 = 0, 313 → 1, 314 →
			// sqrt(8 - 16/2) = 0, 315 → 2, and the default → 4/sqrt(16) = 1.
			double result;
			switch (variantCode)
			{
				case 308:
					result = products / count;
					break;
				case 311:
					// An infinite squaresRight is turned into NaN, which the magnitude check below
					// reports as #NUM!.
					result = squaresRight <= double.MaxValue ? meanLeft - products / squaresRight * meanRight : double.NaN;
					break;
				case 313:
					result = Math.Sqrt(squaresLeft * squaresRight);
					// If the product of squares overflows to infinity, the infinite value is kept
					// as the result, so it too ends in #NUM!.
					if (Math.Abs(result) <= double.MaxValue)
					{
						result = products / result;
						result *= result;
					}
					break;
				case 314:
					result = squaresRight <= double.MaxValue ? Math.Sqrt(1d / (count - 2) * (squaresLeft - products * products / squaresRight)) : double.NaN;
					break;
				case 315:
					result = squaresRight <= double.MaxValue ? products / squaresRight : double.NaN;
					break;
				default:
					result = Math.Sqrt(squaresLeft * squaresRight);
					if (Math.Abs(result) <= double.MaxValue)
						result = products / result;
					break;
			}
			// Zero variation, such as squaresRight = 0 in variant 315, gives an infinite or NaN
			// result and so #NUM!. Values below the smallest normal double are returned as 0.
			double magnitude = Math.Abs(result);
			if (magnitude <= double.MaxValue)
			{
				if (magnitude >= 2.2250738585072014e-308)
					return result;
				return 0d;
			}
			left.method_42(ref state, SpreadsheetGear.ValueError.Num);
			return 0d;
		}
	}

	internal sealed class UnaryMathFunction : UnaryFunction
	{
		internal UnaryMathFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, operand) { }

		internal override int FunctionId() { return 16; }

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			// Every path passes the operand's number to state.CosineChecked, which supplies the
			// result.
			writer.SetNumber(state.CosineChecked(operand.ReadDouble(ref state)));
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter argument, ResultSink sink)
		{
			sink.SetNumber(state.CosineChecked(argument.EvaluateDouble(ref state)));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, state.CosineChecked(operand.ReadDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.CosineChecked(operand.ReadDouble(ref state));
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state)
		{
			state.Stack.Push(state.CosineChecked(operand.ReadDouble(ref state)));
		}
	}

	internal sealed class CoshFunction : UnaryFunction
	{
		internal CoshFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, operand) { }

		internal override int FunctionId() { return 230; }

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(Math.Cosh(operand.ReadDouble(ref state)));
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter argument, ResultSink sink)
		{
			// The remaining paths go through state.CoshChecked rather than calling Math.Cosh
			// directly.
			sink.SetNumber(state.CoshChecked(argument.EvaluateDouble(ref state)));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, state.CoshChecked(operand.ReadDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.CoshChecked(operand.ReadDouble(ref state));
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state)
		{
			state.Stack.Push(state.CoshChecked(operand.ReadDouble(ref state)));
		}
	}

	internal sealed class ArrayCountFunction : ArrayFunction
	{
		internal ArrayCountFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments, int functionId) : base(kind, arguments, functionId) { }

		/// <summary>
		/// During counting each callback only adds to state.Iteration.Count. A block of values adds
		/// its length and a single value adds one; the values themselves are ignored.
		/// </summary>
		internal override void PutNumbers(ref CalcEngine.EvalState state, double[] values, int start, int count)
		{
			state.Iteration.Count += count;
		}

		internal override void PutValues(ref CalcEngine.EvalState state, Worksheet2.ResultSlot[] values, int start, int count)
		{
			state.Iteration.Count += count;
		}

		internal override void PutNumber(ref CalcEngine.EvalState state, double value)
		{
			state.Iteration.Count++;
		}

		/// <summary>
		/// Begin adds one to the running count.
		/// </summary>
		internal override void Begin(ref CalcEngine.EvalState state)
		{
			state.Iteration.Count++;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(CountValues(ref state, false));
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(CountValues(ref state, true));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			int count = CountValues(ref state, false);
			slot.StoreNumberValue(ref state, count);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return CountValues(ref state, false);
		}

		internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
		{
			// The iteration owner, mode and count are saved so that a count nested inside another
			// iteration does not overwrite the outer one. They are restored only when the
			// evaluation below actually runs.
			FormulaNode savedOwner = state.Iteration.Owner;
			IterationState.AccumulatorMode savedMode = state.Iteration.Mode;
			int savedCount = state.Iteration.Count;
			if (PrepareArguments(ref state, true) && state.IsErrorFree())
			{
				state.Iteration.Count = 0;
				// The accumulator mode depends only on whether argumentCount equals 169.
				state.Iteration.Mode = (IterationState.AccumulatorMode)(argumentCount == 169 ? 1 : 0);
				state.Iteration.Owner = this;
				EvaluateRepeated(ref state, 1);
				state.CurrentNode2().SetNumber(state.Iteration.Count);
				// Any error raised while counting is cleared, so the count is the result rather
				// than an error.
				state.ClearError();
				state.Iteration.Count = savedCount;
				state.Iteration.Mode = savedMode;
				state.Iteration.Owner = savedOwner;
			}
		}

		private int CountValues(ref CalcEngine.EvalState state, bool emit)
		{
			FormulaNode savedOwner = state.Iteration.Owner;
			IterationState.AccumulatorMode savedMode = state.Iteration.Mode;
			int savedCount = state.Iteration.Count;
			// If state already holds an error on entry, nothing is evaluated and 0 is returned
			// with the error left in place.
			int count = 0;
			if (state.IsErrorFree())
			{
				state.Iteration.Count = 0;
				state.Iteration.Mode = (IterationState.AccumulatorMode)(argumentCount == 169 ? 1 : 0);
				state.Iteration.Owner = this;
				if (!emit)
				{
					for (int i = 0; i < ArgumentCount(); i++)
					{
						// Each argument is written back on its own and its error is cleared, so an
						// error in one argument does not stop the others from adding to the count.
						arguments[i].WriteBack(ref state);
						state.ClearError();
					}
				}
				else
				{
					// In the emit path all arguments are walked in one pass instead of one at a
					// time.
					EvaluatePass(ref state, true, 1, true);
				}
				count = state.Iteration.Count;
				// The saved iteration fields are put back before returning, in the same way as in
				// EvaluateInPlace.
				state.Iteration.Count = savedCount;
				state.Iteration.Mode = savedMode;
				state.Iteration.Owner = savedOwner;
			}
			return count;
		}
	}

	internal sealed class ArrayAggregateFunction : ArrayFunction
	{
		internal ArrayAggregateFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments) : base(kind, arguments, 347) { }

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(AggregateValues(ref state, false));
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(AggregateValues(ref state, true));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, AggregateValues(ref state, false));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return AggregateValues(ref state, false);
		}

		internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
		{
			if (PrepareArguments(ref state, true) && state.IsErrorFree())
			{
				ResultWriter writer = state.CurrentNode2();
				// The prepared argument's writer is turned into a number with EvaluateNumber, and
				// that number is written back into the same writer.
				writer.SetNumber(writer.EvaluateNumber(ref state));
			}
		}

		/// <summary>
		/// Only the first argument is evaluated, on a pushed scratch level. An error leaves the
		/// result at 0 with the error still on state.
		/// </summary>
		private double AggregateValues(ref CalcEngine.EvalState state, bool emit)
		{
			state.PushLevel();
			ResultWriter writer = state.CurrentNode2();
			if (!emit)
				arguments[0].BindTo(ref state, writer);
			else
				arguments[0].Emit(ref state, writer);
			double result = state.IsErrorFree() ? writer.EvaluateNumber(ref state) : 0d;
			state.PopLevel();
			return result;
		}
	}

	internal sealed partial class MathHelpers : BaseNode
	{
		internal MathHelpers(ArgumentTypes.FunctionKind kind, FormulaNode first, FormulaNode second, FormulaNode third) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, first, second, third) { }

		internal override int FunctionId() { return 278; }

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			// The first argument is read as an integer and the other two as doubles, and all three
			// are passed to ComputeChecked.
			writer.SetNumber(ComputeChecked(ref state, firstArgument.ReadIndex(ref state), secondArgument.ReadDouble(ref state), thirdArgument.ReadDouble(ref state)));
		}
	}
}
