/*
 * Implements formula nodes for two- and three-argument statistical worksheet functions: chi-square
 * inverses and distribution values, covariance, a power, and several numeric combiners. Each node
 * checks its exact argument count. It then evaluates its arguments, passes the values to one
 * numeric routine, and writes the result through the caller's entry point: BindTo or ReadDouble
 * for scalars, ReadCoordinate for a worksheet slot, StoreError for inputs already laid out in
 * consecutive stack slots, and Emit for inline or recursive evaluation that may involve arrays.
 * All of them share the EvalState slot stack, and every PushLevel or PushTwoLevels is matched by a
 * pop before return. Several routines turn NaN or infinite results into a Num error and flush tiny
 * magnitudes to 0.0.
 */
using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	internal partial class PairArgumentNode : ArgumentCheckedFunctionBase
	{
		/// <summary>
		/// Raises the first argument to the power of the second through state.Power. The exponent
		/// passes through ToLongChecked first, and a count other than two returns 0.0.
		/// </summary>
		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (CheckExactCount(ref state, 2))
			{
				double number = EvaluateNumber(ref state, arguments[0]);
				return state.Power(number, state.ToLongChecked(EvaluateNumber(ref state, arguments[1])));
			}
			return 0.0;
		}
	}

	/// <summary>
	/// Wraps state.ChiSquareInverseLeft of a number and a degrees value converted with
	/// ToLongChecked. Every entry point below computes this same expression; they differ only in
	/// where the inputs come from and where the result goes.
	/// </summary>
	internal class TwoArgumentFunction2 : ArgumentCheckedFunctionBase
	{
		internal TwoArgumentFunction2(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner)
			: base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, owner)
		{
		}

		internal override bool ReturnsArray2()
		{
			return true;
		}

		/// <summary>
		/// Evaluates both arguments afresh with EvaluateNumber, first then second. When the count
		/// check fails, nothing is written to result.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (CheckExactCount(ref state, 2))
			{
				result.SetNumber(state.ChiSquareInverseLeft(EvaluateNumber(ref state, arguments[0]), state.ToLongChecked(EvaluateNumber(ref state, arguments[1]))));
			}
		}

		/// <summary>
		/// Takes the stacked path only for inline or recursive evaluation. Each argument is
		/// evaluated into its own pushed level. The node then either hands the stacked arguments to
		/// EvaluateRangeArgs, when any argument needs array handling, or falls back to the scalar
		/// BindTo.
		/// </summary>
		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (IsInline() || state.get_IsRecursive())
			{
				if (CheckExactCount(ref state, 2))
				{
					// The value taken by TakeFlag is put back through set_IsIterating after the
					// levels are popped, so the caller sees it unchanged.
					bool savedFlag = state.TakeFlag();
					// baseSlot records the stack depth before any argument is pushed, so the first
					// argument's writer sits at baseSlot + 1, the slot EvaluateRangeArgs and
					// CopyFrom use below.
					int baseSlot = state.get_SlotIndex();
					bool needsArray = false;
					for (int i = 0; i < ArgumentCount(); i++)
					{
						state.PushLevel();
						ResultWriter argumentResult = state.CurrentNode2();
						FormulaNode argument = arguments[i];
						// Arguments that report ReturnsNumber go through Emit and all others
						// through BindTo. Both write into this level's writer.
						if (argument.ReturnsNumber())
						{
							argument.Emit(ref state, argumentResult);
						}
						else
						{
							argument.BindTo(ref state, argumentResult);
						}
						// AcceptsArgumentIndex is true for every index here, so needsArray becomes
						// true as soon as method_58 reports true for any argument.
						if (AcceptsArgumentIndex(i) && method_58(ref state, argument, argumentResult))
						{
							needsArray = true;
						}
					}
					// An error raised while evaluating any argument skips the computation and is
					// written to result through method_1.
					if (state.IsErrorFree())
					{
						if (needsArray)
						{
							// StoreError reads its inputs from consecutive slots starting at a
							// given index, which matches the layout this loop builds. The outcome
							// is then copied from the first argument slot into result.
							EvaluateRangeArgs(ref state, baseSlot + 1);
							result.CopyFrom(ref state, state.get_Slots()[baseSlot + 1], false);
						}
						else
						{
							// Without array arguments, the scalar path runs and evaluates the
							// arguments again through EvaluateNumber.
							BindTo(ref state, result);
						}
					}
					else
					{
						result.method_1(state.get_Error());
					}
					// Drops every level pushed since baseSlot, including any left by argument
					// evaluation. Without this, the caller would see a deeper slot stack.
					state.PopLevels(state.get_SlotIndex() - baseSlot);
					state.set_IsIterating(savedFlag);
				}
				else
				{
					// A wrong argument count writes the state's current error into result through
					// method_42.
					result.method_42(ref state, state.get_Error());
				}
			}
			else
			{
				// Outside inline or recursive evaluation, the plain scalar path is used directly.
				BindTo(ref state, result);
			}
		}

		internal override bool AcceptsArgumentIndex(int index)
		{
			return true;
		}

		/// <summary>
		/// Reads the two inputs from slots index and index + 1, so the caller must place them
		/// consecutively. The second input again passes through ToLongChecked, and a wrong count
		/// writes nothing to sink.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			if (CheckExactCount(ref state, 2))
			{
				sink.SetNumber(state.ChiSquareInverseLeft(GetContextValue(ref state, state.get_Slots()[index]), state.ToLongChecked(GetContextValue(ref state, state.get_Slots()[index + 1]))));
			}
		}

		/// <summary>
		/// Stores the number in the worksheet result slot. With a wrong count, the slot is handed
		/// to state.WriteResult instead.
		/// </summary>
		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (CheckExactCount(ref state, 2))
			{
				slot.StoreNumberValue(ref state, state.ChiSquareInverseLeft(EvaluateNumber(ref state, arguments[0]), state.ToLongChecked(EvaluateNumber(ref state, arguments[1]))));
			}
			else
			{
				state.WriteResult(ref slot);
			}
		}

		/// <summary>
		/// Scalar form of the same expression. The first argument is evaluated before the second,
		/// and a wrong count returns 0.0.
		/// </summary>
		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (CheckExactCount(ref state, 2))
			{
				double number = EvaluateNumber(ref state, arguments[0]);
				return state.ChiSquareInverseLeft(number, state.ToLongChecked(EvaluateNumber(ref state, arguments[1])));
			}
			return 0.0;
		}
	}

	/// <summary>
	/// Same structure as TwoArgumentFunction2, but every entry point calls
	/// state.ChiSquareInverseRight instead of ChiSquareInverseLeft.
	/// </summary>
	internal class TwoArgumentTextFunction : ArgumentCheckedFunctionBase
	{
		internal TwoArgumentTextFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner)
			: base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, owner)
		{
		}

		internal override bool ReturnsArray2()
		{
			return true;
		}

		/// <summary>
		/// Evaluates both arguments with EvaluateNumber and writes the right-side inverse. With a
		/// wrong count, result is left as it was.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (CheckExactCount(ref state, 2))
			{
				result.SetNumber(state.ChiSquareInverseRight(EvaluateNumber(ref state, arguments[0]), state.ToLongChecked(EvaluateNumber(ref state, arguments[1]))));
			}
		}

		/// <summary>
		/// Uses the same argument stacking, array check and level popping as
		/// TwoArgumentFunction2.Emit.
		/// </summary>
		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (IsInline() || state.get_IsRecursive())
			{
				if (CheckExactCount(ref state, 2))
				{
					bool savedFlag = state.TakeFlag();
					int baseSlot = state.get_SlotIndex();
					bool needsArray = false;
					for (int i = 0; i < ArgumentCount(); i++)
					{
						state.PushLevel();
						ResultWriter argumentResult = state.CurrentNode2();
						FormulaNode argument = arguments[i];
						if (argument.ReturnsNumber())
						{
							argument.Emit(ref state, argumentResult);
						}
						else
						{
							argument.BindTo(ref state, argumentResult);
						}
						if (AcceptsArgumentIndex(i) && method_58(ref state, argument, argumentResult))
						{
							needsArray = true;
						}
					}
					if (state.IsErrorFree())
					{
						if (needsArray)
						{
							EvaluateRangeArgs(ref state, baseSlot + 1);
							result.CopyFrom(ref state, state.get_Slots()[baseSlot + 1], false);
						}
						else
						{
							BindTo(ref state, result);
						}
					}
					else
					{
						result.method_1(state.get_Error());
					}
					state.PopLevels(state.get_SlotIndex() - baseSlot);
					state.set_IsIterating(savedFlag);
				}
				else
				{
					result.method_42(ref state, state.get_Error());
				}
			}
			else
			{
				BindTo(ref state, result);
			}
		}

		internal override bool AcceptsArgumentIndex(int index)
		{
			return true;
		}

		/// <summary>
		/// Inputs come from slots index and index + 1.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			if (CheckExactCount(ref state, 2))
			{
				sink.SetNumber(state.ChiSquareInverseRight(GetContextValue(ref state, state.get_Slots()[index]), state.ToLongChecked(GetContextValue(ref state, state.get_Slots()[index + 1]))));
			}
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (CheckExactCount(ref state, 2))
			{
				slot.StoreNumberValue(ref state, state.ChiSquareInverseRight(EvaluateNumber(ref state, arguments[0]), state.ToLongChecked(EvaluateNumber(ref state, arguments[1]))));
			}
			else
			{
				state.WriteResult(ref slot);
			}
		}

		/// <summary>
		/// Returns 0.0 when the count check fails.
		/// </summary>
		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (CheckExactCount(ref state, 2))
			{
				double number = EvaluateNumber(ref state, arguments[0]);
				return state.ChiSquareInverseRight(number, state.ToLongChecked(EvaluateNumber(ref state, arguments[1])));
			}
			return 0.0;
		}
	}

	/// <summary>
	/// Combines two whole arguments through CellCombiner.ComputeChiSquare, which receives both
	/// writers rather than single numbers, so this node does not use the per-argument stacking Emit
	/// of the classes above.
	/// </summary>
	internal class ConcatenateFunction : ArgumentCheckedFunctionBase
	{
		internal ConcatenateFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner)
			: base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, owner)
		{
		}

		internal override bool ReturnsArray2()
		{
			return true;
		}

		/// <summary>
		/// The first argument is bound straight into result and the second into a freshly pushed
		/// level. ComputeChiSquare reads both before SetNumber overwrites result, and PopLevel then
		/// releases the second level. A wrong count leaves result untouched.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (CheckExactCount(ref state, 2))
			{
				arguments[0].BindTo(ref state, result);
				state.PushLevel();
				ResultWriter second = state.CurrentNode2();
				arguments[1].BindTo(ref state, second);
				result.SetNumber(CellCombiner.ComputeChiSquare(ref state, result, second));
				state.PopLevel();
			}
		}

		/// <summary>
		/// Same sequence as BindTo but with emitted arguments. The PushLevel and PopLevel must stay
		/// paired so the stack depth is unchanged on return.
		/// </summary>
		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (CheckExactCount(ref state, 2))
			{
				arguments[0].Emit(ref state, result);
				state.PushLevel();
				ResultWriter second = state.CurrentNode2();
				arguments[1].Emit(ref state, second);
				result.SetNumber(CellCombiner.ComputeChiSquare(ref state, result, second));
				state.PopLevel();
			}
		}

		/// <summary>
		/// Works on arguments that PrepareArguments has already placed on the stack: the first at
		/// SlotIndex - 1 and the second at SlotIndex. The result overwrites the first slot, and
		/// popping ArgumentCount() - 1 levels leaves exactly that slot on top; with two arguments,
		/// one level is popped. The pop runs whenever PrepareArguments succeeds, even if the count
		/// check then fails.
		/// </summary>
		internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
		{
			if (PrepareArguments(ref state, false))
			{
				if (CheckExactCount(ref state, 2))
				{
					ResultWriter first = state.get_Slots()[state.get_SlotIndex() - 1];
					first.SetNumber(CellCombiner.ComputeChiSquare(ref state, first, state.get_Slots()[state.get_SlotIndex()]));
				}
				state.PopLevels(ArgumentCount() - 1);
			}
		}
	}

	/// <summary>
	/// Computes TripleCombiner.ComputeZScore from two numbers and an integer taken from the third
	/// argument. StoreError gets that integer from CountCells on a slot; the other entry points get
	/// it from EvaluateCount.
	/// </summary>
	internal sealed class ThreeArgumentFunction : ArgumentCheckedFunctionBase
	{
		internal ThreeArgumentFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner)
			: base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, owner)
		{
		}

		internal override bool ReturnsArray2()
		{
			return true;
		}

		/// <summary>
		/// Delegates to ReadDouble so the count check lives in one place. With a wrong count, 0.0
		/// is written into result.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			result.SetNumber(ReadDouble(ref state));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			if (CheckExactCount(ref state, 3))
			{
				// Inputs come from slots index, index + 1 and index + 2, in that order.
				sink.SetNumber(TripleCombiner.ComputeZScore(ref state, GetContextValue(ref state, state.get_Slots()[index]), GetContextValue(ref state, state.get_Slots()[index + 1]), CountCells(ref state, state.get_Slots()[index + 2])));
			}
		}

		/// <summary>
		/// Same stacked evaluation as TwoArgumentFunction2.Emit, but requires exactly three
		/// arguments.
		/// </summary>
		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (IsInline() || state.get_IsRecursive())
			{
				if (CheckExactCount(ref state, 3))
				{
					bool savedFlag = state.TakeFlag();
					int baseSlot = state.get_SlotIndex();
					bool needsArray = false;
					for (int i = 0; i < ArgumentCount(); i++)
					{
						state.PushLevel();
						ResultWriter argumentResult = state.CurrentNode2();
						FormulaNode argument = arguments[i];
						if (argument.ReturnsNumber())
						{
							argument.Emit(ref state, argumentResult);
						}
						else
						{
							argument.BindTo(ref state, argumentResult);
						}
						if (AcceptsArgumentIndex(i) && method_58(ref state, argument, argumentResult))
						{
							needsArray = true;
						}
					}
					if (state.IsErrorFree())
					{
						if (needsArray)
						{
							EvaluateRangeArgs(ref state, baseSlot + 1);
							result.CopyFrom(ref state, state.get_Slots()[baseSlot + 1], false);
						}
						else
						{
							BindTo(ref state, result);
						}
					}
					else
					{
						result.method_1(state.get_Error());
					}
					state.PopLevels(state.get_SlotIndex() - baseSlot);
					state.set_IsIterating(savedFlag);
				}
				else
				{
					result.method_42(ref state, state.get_Error());
				}
			}
			else
			{
				BindTo(ref state, result);
			}
		}

		internal override bool AcceptsArgumentIndex(int index)
		{
			return true;
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (CheckExactCount(ref state, 3))
			{
				slot.StoreNumberValue(ref state, TripleCombiner.ComputeZScore(ref state, EvaluateNumber(ref state, arguments[0]), EvaluateNumber(ref state, arguments[1]), EvaluateCount(ref state, arguments[2])));
			}
			else
			{
				state.WriteResult(ref slot);
			}
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (CheckExactCount(ref state, 3))
			{
				return TripleCombiner.ComputeZScore(ref state, EvaluateNumber(ref state, arguments[0]), EvaluateNumber(ref state, arguments[1]), EvaluateCount(ref state, arguments[2]));
			}
			return 0.0;
		}
	}

	/// <summary>
	/// Feeds two numbers and an integer count into ConfidenceInterval. The evaluation paths mirror
	/// ThreeArgumentFunction.
	/// </summary>
	internal sealed class StandardErrorFunction : ArgumentCheckedFunctionBase
	{
		internal StandardErrorFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner)
			: base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, owner)
		{
		}

		internal override bool ReturnsArray2()
		{
			return true;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			// Delegates to ReadDouble, so a wrong count writes 0.0 into result.
			result.SetNumber(ReadDouble(ref state));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			if (CheckExactCount(ref state, 3))
			{
				sink.SetNumber(ConfidenceInterval(ref state, GetContextValue(ref state, state.get_Slots()[index]), GetContextValue(ref state, state.get_Slots()[index + 1]), CountCells(ref state, state.get_Slots()[index + 2])));
			}
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (IsInline() || state.get_IsRecursive())
			{
				if (CheckExactCount(ref state, 3))
				{
					bool savedFlag = state.TakeFlag();
					int baseSlot = state.get_SlotIndex();
					bool needsArray = false;
					for (int i = 0; i < ArgumentCount(); i++)
					{
						state.PushLevel();
						ResultWriter argumentResult = state.CurrentNode2();
						FormulaNode argument = arguments[i];
						if (argument.ReturnsNumber())
						{
							argument.Emit(ref state, argumentResult);
						}
						else
						{
							argument.BindTo(ref state, argumentResult);
						}
						if (AcceptsArgumentIndex(i) && method_58(ref state, argument, argumentResult))
						{
							needsArray = true;
						}
					}
					if (state.IsErrorFree())
					{
						if (needsArray)
						{
							EvaluateRangeArgs(ref state, baseSlot + 1);
							result.CopyFrom(ref state, state.get_Slots()[baseSlot + 1], false);
						}
						else
						{
							BindTo(ref state, result);
						}
					}
					else
					{
						result.method_1(state.get_Error());
					}
					state.PopLevels(state.get_SlotIndex() - baseSlot);
					state.set_IsIterating(savedFlag);
				}
				else
				{
					result.method_42(ref state, state.get_Error());
				}
			}
			else
			{
				BindTo(ref state, result);
			}
		}

		internal override bool AcceptsArgumentIndex(int index)
		{
			return true;
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (CheckExactCount(ref state, 3))
			{
				slot.StoreNumberValue(ref state, ConfidenceInterval(ref state, EvaluateNumber(ref state, arguments[0]), EvaluateNumber(ref state, arguments[1]), EvaluateCount(ref state, arguments[2])));
			}
			else
			{
				state.WriteResult(ref slot);
			}
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (CheckExactCount(ref state, 3))
			{
				return ConfidenceInterval(ref state, EvaluateNumber(ref state, arguments[0]), EvaluateNumber(ref state, arguments[1]), EvaluateCount(ref state, arguments[2]));
			}
			return 0.0;
		}

		/// <summary>
		/// Multiplies state.ComputeFDistributionInverse(probability, size - 1) by deviation and
		/// divides by the square root of size. With size 4, for example, the inverse is evaluated
		/// with 3 and the product is divided by 2.
		/// </summary>
		internal static double ConfidenceInterval(ref CalcEngine.EvalState state, double probability, double deviation, int size)
		{
			// A probability outside the open interval (0, 1), a deviation of 0 or below, or a size
			// of 0 or below falls through to the Num error.
			if (probability > 0.0 && probability < 1.0 && deviation > 0.0 && size > 0)
			{
				double result = state.ComputeFDistributionInverse(probability, size - 1) * deviation / global::System.Math.Sqrt(size);
				double value = global::System.Math.Abs(result);
				// Math.Abs of NaN fails this comparison and infinity exceeds MaxValue, so both
				// reach the Num error below.
				if (value <= double.MaxValue)
				{
					// Magnitudes below the smallest normal double are returned as 0.0 without an
					// error.
					if (value >= 2.2250738585072014E-308)
					{
						return result;
					}
					return 0.0;
				}
			}
			state.set_Error(ValueError.Num);
			return 0.0;
		}
	}

	internal sealed class CovarianceFunction : ArgumentCheckedFunctionBase
	{
		/// <summary>
		/// Chooses the divisor in Covariance and the minimum number of pairs. Mode 37 divides by
		/// count and needs one pair; mode 38 divides by count - 1 and needs two. Any other value
		/// with at least two pairs yields 0.0.
		/// </summary>
		private int SampleMode;

		internal CovarianceFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner, int mode)
			: base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, owner)
		{
			SampleMode = mode;
		}

		internal override bool ReturnsArray2()
		{
			return true;
		}

		/// <summary>
		/// Same arrangement as ConcatenateFunction.BindTo, except that a wrong count writes the
		/// state's error into result through method_1.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (CheckExactCount(ref state, 2))
			{
				arguments[0].BindTo(ref state, result);
				state.PushLevel();
				ResultWriter second = state.CurrentNode2();
				arguments[1].BindTo(ref state, second);
				result.SetNumber(Covariance(ref state, result, second));
				state.PopLevel();
			}
			else
			{
				result.method_1(state.get_Error());
			}
		}

		/// <summary>
		/// Emitted variant of BindTo, with the same push and pop pairing.
		/// </summary>
		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (CheckExactCount(ref state, 2))
			{
				arguments[0].Emit(ref state, result);
				state.PushLevel();
				ResultWriter second = state.CurrentNode2();
				arguments[1].Emit(ref state, second);
				result.SetNumber(Covariance(ref state, result, second));
				state.PopLevel();
			}
			else
			{
				result.method_1(state.get_Error());
			}
		}

		/// <summary>
		/// Same in-place slot handling as ConcatenateFunction: the result replaces the first slot
		/// and ArgumentCount() - 1 levels are popped.
		/// </summary>
		internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
		{
			if (PrepareArguments(ref state, false))
			{
				if (CheckExactCount(ref state, 2))
				{
					ResultWriter first = state.get_Slots()[state.get_SlotIndex() - 1];
					first.SetNumber(Covariance(ref state, first, state.get_Slots()[state.get_SlotIndex()]));
				}
				state.PopLevels(ArgumentCount() - 1);
			}
		}

		/// <summary>
		/// Pairs cells of the two operands and uses two passes: the first sums the values to get
		/// the means, and the second sums the products of deviations from those means. For x = 1,
		/// 2, 3 and y = 2, 4, 6, the means are 2 and 4, the products are 2, 0 and 2, and sumXY is
		/// 4. Mode 37 then gives 4 / 3 ≈ 1.333 and mode 38 gives 4 / 2 = 2.
		/// </summary>
		private double Covariance(ref CalcEngine.EvalState state, ResultWriter first, ResultWriter second)
		{
			int rows1 = 1;
			int columns1 = 1;
			first.GetMaxDimensions(ref rows1, ref columns1);
			int rows2 = 1;
			int columns2 = 1;
			second.GetMaxDimensions(ref rows2, ref columns2);
			// Only total cell counts must match, not shapes. A 2x3 and a 3x2 operand both hold 6
			// cells and proceed; 2x3 against 2x2 gives NA.
			if (rows1 * columns1 == rows2 * columns2)
			{
				// Two scratch levels receive each visited cell: left is the lower one and right
				// the top one. PopTwoLevels runs before any result or error is returned from this
				// branch.
				state.PushTwoLevels();
				ResultWriter left = state.get_Slots()[state.get_SlotIndex() - 1];
				ResultWriter right = state.CurrentNode2();
				// When the shapes differ, the second operand is read by flat row-major position
				// instead of by row and column.
				bool sameShape = rows1 == rows2 && columns1 == columns2;
				double sumX = 0.0;
				double sumY = 0.0;
				int count = 0;
				for (int column = 0; column < columns1; column++)
				{
					for (int row = 0; row < rows1; row++)
					{
						first.VisitAt(ref state, row, column, left);
						if (sameShape)
						{
							second.VisitAt(ref state, row, column, right);
						}
						else
						{
							// For example, with first 2x3 and second 3x2, row 1 and column 2 give
							// index 5, which maps to second at row 2, column 1.
							int index = row * columns1 + column;
							second.VisitAt(ref state, index / columns2, index % columns2, right);
						}
						// A pair counts only when method_5 holds for both cells. Otherwise both
						// values are skipped, which keeps sumX and sumY over the same pairs.
						if (left.method_5() && right.method_5())
						{
							count++;
							sumX += left.method_14();
							sumY += right.method_14();
						}
					}
				}
				// With count 0 these means are NaN, but the count check below returns Div0 before
				// they are used.
				double meanX = sumX / count;
				double meanY = sumY / count;
				double sumXY = 0.0;
				// Revisits the same pairs under the same method_5 test, so each deviation matches
				// the pairs that formed the means.
				for (int column = 0; column < columns1; column++)
				{
					for (int row = 0; row < rows1; row++)
					{
						first.VisitAt(ref state, row, column, left);
						if (sameShape)
						{
							second.VisitAt(ref state, row, column, right);
						}
						else
						{
							int index = row * columns1 + column;
							second.VisitAt(ref state, index / columns2, index % columns2, right);
						}
						if (left.method_5() && right.method_5())
						{
							double dx = left.method_14() - meanX;
							double dy = right.method_14() - meanY;
							sumXY += dx * dy;
						}
					}
				}
				state.PopTwoLevels();
				// Fewer pairs than the mode needs (one for mode 37, two otherwise) writes Div0 to
				// first.
				if (count > ((SampleMode == 37) ? 0 : 1))
				{
					double d;
					switch (SampleMode)
					{
					default:
						d = 0.0;
						break;
					case 37:
						d = sumXY / count;
						break;
					case 38:
						d = sumXY / (count - 1);
						break;
					}
					double value = global::System.Math.Abs(d);
					// NaN and infinite results become Num, and tiny magnitudes become 0.0, as in
					// ConfidenceInterval.
					if (value <= double.MaxValue)
					{
						if (value >= 2.2250738585072014E-308)
						{
							return d;
						}
						return 0.0;
					}
					// Errors are written to the first writer through method_42, and 0.0 is
					// returned.
					first.method_42(ref state, ValueError.Num);
					return 0.0;
				}
				first.method_42(ref state, ValueError.Div0);
				return 0.0;
			}
			first.method_42(ref state, ValueError.NA);
			return 0.0;
		}
	}

	/// <summary>
	/// Computes ConditionalCombiner.Compute from two numbers and a boolean. The boolean comes from
	/// EvaluateBoolean, or from HasContextValue on a slot in StoreError.
	/// </summary>
	internal sealed class ThreeArgumentSelectFunction : ArgumentCheckedFunctionBase
	{
		internal ThreeArgumentSelectFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner)
			: base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, owner)
		{
		}

		internal override bool ReturnsArray2()
		{
			return true;
		}

		/// <summary>
		/// With a wrong count, the state's error is written into result through method_1.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (CheckExactCount(ref state, 3))
			{
				result.SetNumber(ConditionalCombiner.Compute(ref state, EvaluateNumber(ref state, arguments[0]), EvaluateNumber(ref state, arguments[1]), EvaluateBoolean(ref state, arguments[2])));
			}
			else
			{
				result.method_1(state.get_Error());
			}
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (IsInline() || state.get_IsRecursive())
			{
				if (CheckExactCount(ref state, 3))
				{
					bool savedFlag = state.TakeFlag();
					int baseSlot = state.get_SlotIndex();
					bool needsArray = false;
					for (int i = 0; i < ArgumentCount(); i++)
					{
						state.PushLevel();
						ResultWriter argumentResult = state.CurrentNode2();
						FormulaNode argument = arguments[i];
						if (argument.ReturnsNumber())
						{
							argument.Emit(ref state, argumentResult);
						}
						else
						{
							argument.BindTo(ref state, argumentResult);
						}
						if (AcceptsArgumentIndex(i) && method_58(ref state, argument, argumentResult))
						{
							needsArray = true;
						}
					}
					if (state.IsErrorFree())
					{
						if (needsArray)
						{
							EvaluateRangeArgs(ref state, baseSlot + 1);
							result.CopyFrom(ref state, state.get_Slots()[baseSlot + 1], false);
						}
						else
						{
							BindTo(ref state, result);
						}
					}
					else
					{
						result.method_1(state.get_Error());
					}
					state.PopLevels(state.get_SlotIndex() - baseSlot);
					state.set_IsIterating(savedFlag);
				}
				else
				{
					result.method_42(ref state, state.get_Error());
				}
			}
			else
			{
				BindTo(ref state, result);
			}
		}

		internal override bool AcceptsArgumentIndex(int index)
		{
			return true;
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			if (CheckExactCount(ref state, 3))
			{
				// Inputs come from slots index, index + 1 and index + 2. The third slot supplies
				// the boolean.
				sink.SetNumber(ConditionalCombiner.Compute(ref state, GetContextValue(ref state, state.get_Slots()[index]), GetContextValue(ref state, state.get_Slots()[index + 1]), HasContextValue(ref state, state.get_Slots()[index + 2])));
			}
			else
			{
				sink.method_1(state.get_Error());
			}
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (CheckExactCount(ref state, 3))
			{
				slot.StoreNumberValue(ref state, ConditionalCombiner.Compute(ref state, EvaluateNumber(ref state, arguments[0]), EvaluateNumber(ref state, arguments[1]), EvaluateBoolean(ref state, arguments[2])));
			}
			else
			{
				state.WriteResult(ref slot);
			}
		}

		/// <summary>
		/// Evaluates the three arguments in order and passes them straight to
		/// ConditionalCombiner.Compute.
		/// </summary>
		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return ConditionalCombiner.Compute(ref state, EvaluateNumber(ref state, arguments[0]), EvaluateNumber(ref state, arguments[1]), EvaluateBoolean(ref state, arguments[2]));
		}
	}

	/// <summary>
	/// Computes ChiSquareValue from a number and two integer counts. The entry points follow the
	/// same layout as ThreeArgumentFunction.
	/// </summary>
	internal sealed class ChiSquareFunction : ArgumentCheckedFunctionBase
	{
		internal ChiSquareFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner)
			: base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, owner)
		{
		}

		internal override bool ReturnsArray2()
		{
			return true;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (CheckExactCount(ref state, 3))
			{
				result.SetNumber(ChiSquareValue(ref state, EvaluateNumber(ref state, arguments[0]), EvaluateCount(ref state, arguments[1]), EvaluateCount(ref state, arguments[2])));
			}
			else
			{
				result.method_1(state.get_Error());
			}
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (IsInline() || state.get_IsRecursive())
			{
				if (CheckExactCount(ref state, 3))
				{
					bool savedFlag = state.TakeFlag();
					int baseSlot = state.get_SlotIndex();
					bool needsArray = false;
					for (int i = 0; i < ArgumentCount(); i++)
					{
						state.PushLevel();
						ResultWriter argumentResult = state.CurrentNode2();
						FormulaNode argument = arguments[i];
						if (argument.ReturnsNumber())
						{
							argument.Emit(ref state, argumentResult);
						}
						else
						{
							argument.BindTo(ref state, argumentResult);
						}
						if (AcceptsArgumentIndex(i) && method_58(ref state, argument, argumentResult))
						{
							needsArray = true;
						}
					}
					if (state.IsErrorFree())
					{
						if (needsArray)
						{
							EvaluateRangeArgs(ref state, baseSlot + 1);
							result.CopyFrom(ref state, state.get_Slots()[baseSlot + 1], false);
						}
						else
						{
							BindTo(ref state, result);
						}
					}
					else
					{
						result.method_1(state.get_Error());
					}
					state.PopLevels(state.get_SlotIndex() - baseSlot);
					state.set_IsIterating(savedFlag);
				}
				else
				{
					result.method_42(ref state, state.get_Error());
				}
			}
			else
			{
				BindTo(ref state, result);
			}
		}

		internal override bool AcceptsArgumentIndex(int index)
		{
			return true;
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			if (CheckExactCount(ref state, 3))
			{
				sink.SetNumber(ChiSquareValue(ref state, GetContextValue(ref state, state.get_Slots()[index]), CountCells(ref state, state.get_Slots()[index + 1]), CountCells(ref state, state.get_Slots()[index + 2])));
			}
			else
			{
				sink.method_1(state.get_Error());
			}
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (CheckExactCount(ref state, 3))
			{
				slot.StoreNumberValue(ref state, ChiSquareValue(ref state, EvaluateNumber(ref state, arguments[0]), EvaluateCount(ref state, arguments[1]), EvaluateCount(ref state, arguments[2])));
			}
			else
			{
				state.WriteResult(ref slot);
			}
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (CheckExactCount(ref state, 3))
			{
				return ChiSquareValue(ref state, EvaluateNumber(ref state, arguments[0]), EvaluateCount(ref state, arguments[1]), EvaluateCount(ref state, arguments[2]));
			}
			return 0.0;
		}

		/// <summary>
		/// Returns BetaDistribution.Cdf at d2 / (d2 + d1 * x) with shape parameters d2 / 2 and d1 /
		/// 2, where d1 is numeratorDegrees and d2 is denominatorDegrees. Because x is a double, the
		/// division is floating point and not truncated.
		/// </summary>
		internal double ChiSquareValue(ref CalcEngine.EvalState state, double x, int numeratorDegrees, int denominatorDegrees)
		{
			// Zero or negative degrees, or a negative x, give a Num error. x = 0 makes the Cdf
			// argument exactly 1.
			if (numeratorDegrees > 0 && denominatorDegrees > 0 && x >= 0.0)
			{
				// For example, numeratorDegrees 2, denominatorDegrees 4 and x 1 give 4 / (4 + 2) =
				// 2/3, with shape parameters 2 and 1.
				double result = BetaDistribution.Cdf(denominatorDegrees / (denominatorDegrees + numeratorDegrees * x), denominatorDegrees * 0.5, numeratorDegrees * 0.5);
				double value = global::System.Math.Abs(result);
				// NaN and infinity reach the Num error, and magnitudes below the smallest normal
				// double return 0.0.
				if (value <= double.MaxValue)
				{
					if (value >= 2.2250738585072014E-308)
					{
						return result;
					}
					return 0.0;
				}
			}
			state.set_Error(ValueError.Num);
			return 0.0;
		}
	}

	internal sealed partial class ChiSquareTestFunction : ArgumentCheckedFunctionBase
	{
		/// <summary>
		/// Computes ComputeInverse from a number and two counts. The entry points use the same
		/// count checks, slot layout and stacked Emit as ChiSquareFunction.
		/// </summary>
		internal ChiSquareTestFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode owner)
			: base(engine, kind, FunctionFlags.Number | FunctionFlags.flag_15, args, owner)
		{
		}

		internal override bool ReturnsArray2()
		{
			return true;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (CheckExactCount(ref state, 3))
			{
				result.SetNumber(ComputeInverse(ref state, EvaluateNumber(ref state, arguments[0]), EvaluateCount(ref state, arguments[1]), EvaluateCount(ref state, arguments[2])));
			}
			else
			{
				result.method_1(state.get_Error());
			}
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			if (IsInline() || state.get_IsRecursive())
			{
				if (CheckExactCount(ref state, 3))
				{
					bool savedFlag = state.TakeFlag();
					int baseSlot = state.get_SlotIndex();
					bool needsArray = false;
					for (int i = 0; i < ArgumentCount(); i++)
					{
						state.PushLevel();
						ResultWriter argumentResult = state.CurrentNode2();
						FormulaNode argument = arguments[i];
						if (argument.ReturnsNumber())
						{
							argument.Emit(ref state, argumentResult);
						}
						else
						{
							argument.BindTo(ref state, argumentResult);
						}
						if (AcceptsArgumentIndex(i) && method_58(ref state, argument, argumentResult))
						{
							needsArray = true;
						}
					}
					if (state.IsErrorFree())
					{
						if (needsArray)
						{
							EvaluateRangeArgs(ref state, baseSlot + 1);
							result.CopyFrom(ref state, state.get_Slots()[baseSlot + 1], false);
						}
						else
						{
							BindTo(ref state, result);
						}
					}
					else
					{
						result.method_1(state.get_Error());
					}
					state.PopLevels(state.get_SlotIndex() - baseSlot);
					state.set_IsIterating(savedFlag);
				}
				else
				{
					result.method_42(ref state, state.get_Error());
				}
			}
			else
			{
				BindTo(ref state, result);
			}
		}

		internal override bool AcceptsArgumentIndex(int index)
		{
			return true;
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			if (CheckExactCount(ref state, 3))
			{
				// Inputs come from slots index, index + 1 and index + 2. The last two are
				// converted with CountCells.
				sink.SetNumber(ComputeInverse(ref state, GetContextValue(ref state, state.get_Slots()[index]), CountCells(ref state, state.get_Slots()[index + 1]), CountCells(ref state, state.get_Slots()[index + 2])));
			}
			else
			{
				sink.method_1(state.get_Error());
			}
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (CheckExactCount(ref state, 3))
			{
				slot.StoreNumberValue(ref state, ComputeInverse(ref state, EvaluateNumber(ref state, arguments[0]), EvaluateCount(ref state, arguments[1]), EvaluateCount(ref state, arguments[2])));
			}
			else
			{
				state.WriteResult(ref slot);
			}
		}

		/// <summary>
		/// Returns 0.0 when the count check fails.
		/// </summary>
		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (CheckExactCount(ref state, 3))
			{
				return ComputeInverse(ref state, EvaluateNumber(ref state, arguments[0]), EvaluateCount(ref state, arguments[1]), EvaluateCount(ref state, arguments[2]));
			}
			return 0.0;
		}
	}
}
