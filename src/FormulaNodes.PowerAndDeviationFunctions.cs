/*
 * Implements a set of two-argument and four-argument numeric worksheet functions and a family of
 * two-pass deviation aggregates, all as formula nodes evaluated against a shared
 * CalcEngine.EvalState. The two-argument and four-argument classes follow the same plan: a scalar
 * path evaluates arguments directly, and an Emit path first pushes each argument onto its own slot
 * level so that array or range arguments can be expanded element by element. Results are checked
 * against the double range: infinities and NaN become a Num error, and subnormal magnitudes are
 * flushed to zero. ArrayFunctionBase drives repeated passes over argument slots, with
 * state.Iteration.Pass telling the accumulators which pass they are in. DeviationFunction and
 * FTest use the shared Iteration fields Total, Count and SecondarySum: pass 0 sums and counts, and
 * pass 1 sums squared deviations from the mean.
 */
using System;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using SpreadsheetGear;

internal partial class FormulaNodes {

	internal sealed partial class PowerFunction3 : FormulaNodes.ArgumentCheckedFunctionBase {
		/// <summary>
		/// Takes the direct BindTo route unless the node is inline or the state is recursive.
		/// Otherwise it evaluates both arguments into fresh slot levels and then decides between an
		/// element-wise expansion and a plain scalar recompute. SignedPowerFunction,
		/// CalcPowerFunction, SymmetricPowerFunction and FourParameterFunction repeat this same
		/// body.
		/// </summary>
		internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result) {
			if (!this.IsInline() && !state.get_IsRecursive()) {
				this.BindTo(ref state, result);
				return;
			}
			if (this.CheckExactCount(ref state, 2)) {
				// The flag returned by TakeFlag is written back through set_IsIterating at the
				// end, so nested evaluation of the arguments cannot leave it changed for the
				// caller.
				bool savedFlag = state.TakeFlag();
				// The slot index is recorded before any level is pushed, so slotBase + 1 is the
				// first argument's slot, and SlotIndex - slotBase later gives how many levels to
				// pop.
				int slotBase = state.get_SlotIndex();
				bool hasArrayArgument = false;
				for (int i = 0; i < this.ArgumentCount(); i++) {
					state.PushLevel();
					FormulaNodes.ResultWriter target = state.CurrentNode2();
					FormulaNodes.FormulaNode argument = this.arguments[i];
					// Number-returning arguments go through Emit so that they can expand
					// themselves; all other arguments are bound as plain values into their level's
					// writer.
					if (argument.ReturnsNumber()) {
						argument.Emit(ref state, target);
					} else {
						argument.BindTo(ref state, target);
					}
					// Once any argument makes method_58 true, the whole call takes the
					// element-wise path. Later arguments are still evaluated so that every slot is
					// filled.
					if (this.AcceptsArgumentIndex(i) && this.method_58(ref state, argument, target)) {
						hasArrayArgument = true;
					}
				}
				if (state.IsErrorFree()) {
					if (hasArrayArgument) {
						// The expanded result lands in the first argument's slot, and that slot is
						// then copied into the caller's writer.
						this.EvaluateRangeArgs(ref state, slotBase + 1);
						result.CopyFrom(ref state, state.get_Slots()[slotBase + 1], false);
					} else {
						// With no array argument, the pushed slots are only used for the error
						// check; BindTo evaluates the arguments again as scalars.
						this.BindTo(ref state, result);
					}
				} else {
					result.method_1(state.get_Error());
				}
				// Pops exactly the levels pushed in this call. For example, with slotBase 5 and
				// two arguments, SlotIndex is 7 here and two levels are removed.
				state.PopLevels(state.get_SlotIndex() - slotBase);
				state.set_IsIterating(savedFlag);
				return;
			}
			// A wrong argument count skips all pushing, so there are no levels to pop and the
			// error goes through method_42 instead of method_1.
			result.method_42(ref state, state.get_Error());
		}
		/// <summary>
		/// Returning true makes every argument position a candidate for the method_58 array check
		/// in Emit.
		/// </summary>
		internal override bool AcceptsArgumentIndex(int index) {
			return true;
		}
		/// <summary>
		/// Reads the first argument as a value and the second through CountCells, both from
		/// consecutive slots starting at slotIndex, rather than re-evaluating the argument nodes.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState state, int slotIndex, FormulaNodes.ResultSink sink) {
			if (this.CheckExactCount(ref state, 2)) {
				sink.SetNumber(FormulaNodes.PowerFunction3.ComputePower(ref state, FormulaNodes.GetContextValue(ref state, state.get_Slots()[slotIndex]), FormulaNodes.CountCells(ref state, state.get_Slots()[slotIndex + 1])));
				return;
			}
			sink.method_1(state.get_Error());
		}
		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot) {
			if (this.CheckExactCount(ref state, 2)) {
				// Same computation as ReadDouble, stored as a number into the caller's slot.
				slot.StoreNumberValue(ref state, FormulaNodes.PowerFunction3.ComputePower(ref state, FormulaNodes.EvaluateNumber(ref state, this.arguments[0]), FormulaNodes.EvaluateCount(ref state, this.arguments[1])));
				return;
			}
			state.WriteResult(ref slot);
		}
		/// <summary>
		/// When the count check fails this returns 0.0, and any error is left to be read from
		/// state.
		/// </summary>
		internal override double ReadDouble(ref CalcEngine.EvalState state) {
			if (this.CheckExactCount(ref state, 2)) {
				return FormulaNodes.PowerFunction3.ComputePower(ref state, FormulaNodes.EvaluateNumber(ref state, this.arguments[0]), FormulaNodes.EvaluateCount(ref state, this.arguments[1]));
			}
			return 0.0;
		}
		/// <summary>
		/// Accepts only value &gt;= 0 and degrees &gt; 0, passing 2 as the third StudentTailCdf
		/// argument; every other input sets a Num error and returns 0.0.
		/// </summary>
		internal static double ComputePower(ref CalcEngine.EvalState state, double value, int degrees) {
			if (value >= 0.0 && degrees > 0) {
				double probability = BetaDistribution.StudentTailCdf(value, degrees, 2);
				double magnitude = System.Math.Abs(probability);
				// double.MaxValue as the bound rejects infinities, and it also rejects NaN because
				// any comparison with NaN is false, so both fall through to the Num error.
				if (magnitude <= 1.7976931348623157E+308) {
					// Magnitudes below the smallest normal double are returned as exactly 0.0
					// rather than as subnormal values.
					if (magnitude < 2.2250738585072014E-308) {
						return 0.0;
					}
					return probability;
				}
			}
			state.set_Error(SpreadsheetGear.ValueError.Num);
			return 0.0;
		}
	}

	/// <summary>
	/// Same evaluation plan as PowerFunction3, but its core accepts negative values by folding them
	/// through the absolute value and a complement. Unlike PowerFunction3, it also supplies its own
	/// BindTo.
	/// </summary>
	internal sealed class SignedPowerFunction : FormulaNodes.ArgumentCheckedFunctionBase {
		internal SignedPowerFunction(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode owner) : base(engine, kind, FormulaNodes.FunctionFlags.Number|FormulaNodes.FunctionFlags.flag_15, args, owner) {
		}
		/// <summary>
		/// Returning true marks this node's result as usable element-wise when an argument is an
		/// array.
		/// </summary>
		internal override bool ReturnsArray2() {
			return true;
		}
		/// <summary>
		/// Scalar path: evaluates argument 0 as a number and argument 1 as a count, then writes the
		/// result or the current error.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result) {
			if (this.CheckExactCount(ref state, 2)) {
				result.SetNumber(FormulaNodes.SignedPowerFunction.ComputeSignedPower(ref state, FormulaNodes.EvaluateNumber(ref state, this.arguments[0]), FormulaNodes.EvaluateCount(ref state, this.arguments[1])));
				return;
			}
			result.method_1(state.get_Error());
		}
		internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result) {
			if (!this.IsInline() && !state.get_IsRecursive()) {
				this.BindTo(ref state, result);
				return;
			}
			if (this.CheckExactCount(ref state, 2)) {
				bool savedFlag = state.TakeFlag();
				int slotBase = state.get_SlotIndex();
				bool hasArrayArgument = false;
				for (int i = 0; i < this.ArgumentCount(); i++) {
					state.PushLevel();
					FormulaNodes.ResultWriter target = state.CurrentNode2();
					FormulaNodes.FormulaNode argument = this.arguments[i];
					if (argument.ReturnsNumber()) {
						argument.Emit(ref state, target);
					} else {
						argument.BindTo(ref state, target);
					}
					if (this.AcceptsArgumentIndex(i) && this.method_58(ref state, argument, target)) {
						hasArrayArgument = true;
					}
				}
				if (state.IsErrorFree()) {
					if (hasArrayArgument) {
						this.EvaluateRangeArgs(ref state, slotBase + 1);
						result.CopyFrom(ref state, state.get_Slots()[slotBase + 1], false);
					} else {
						this.BindTo(ref state, result);
					}
				} else {
					result.method_1(state.get_Error());
				}
				state.PopLevels(state.get_SlotIndex() - slotBase);
				state.set_IsIterating(savedFlag);
				return;
			}
			result.method_42(ref state, state.get_Error());
		}
		internal override bool AcceptsArgumentIndex(int index) {
			return true;
		}
		/// <summary>
		/// Slot-based variant of BindTo: the inputs come from the slots at slotIndex and slotIndex
		/// + 1 instead of from the argument nodes.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState state, int slotIndex, FormulaNodes.ResultSink sink) {
			if (this.CheckExactCount(ref state, 2)) {
				sink.SetNumber(FormulaNodes.SignedPowerFunction.ComputeSignedPower(ref state, FormulaNodes.GetContextValue(ref state, state.get_Slots()[slotIndex]), FormulaNodes.CountCells(ref state, state.get_Slots()[slotIndex + 1])));
				return;
			}
			sink.method_1(state.get_Error());
		}
		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot) {
			if (this.CheckExactCount(ref state, 2)) {
				slot.StoreNumberValue(ref state, FormulaNodes.SignedPowerFunction.ComputeSignedPower(ref state, FormulaNodes.EvaluateNumber(ref state, this.arguments[0]), FormulaNodes.EvaluateCount(ref state, this.arguments[1])));
				return;
			}
			state.WriteResult(ref slot);
		}
		internal override double ReadDouble(ref CalcEngine.EvalState state) {
			if (this.CheckExactCount(ref state, 2)) {
				return FormulaNodes.SignedPowerFunction.ComputeSignedPower(ref state, FormulaNodes.EvaluateNumber(ref state, this.arguments[0]), FormulaNodes.EvaluateCount(ref state, this.arguments[1]));
			}
			return 0.0;
		}
		/// <summary>
		/// Only degrees is range-checked here; any sign of value is allowed because the tail is
		/// computed on its absolute value.
		/// </summary>
		internal static double ComputeSignedPower(ref CalcEngine.EvalState state, double value, int degrees) {
			if (degrees > 0) {
				// Passes 1 as the third argument and uses |value|. For a negative input the result
				// is complemented, so if the call gives 0.1 for |value| = 2, value = -2 gives 0.9.
				double probability = BetaDistribution.StudentTailCdf(System.Math.Abs(value), degrees, 1);
				if (value < 0.0) {
					probability = 1.0 - probability;
				}
				// The same overflow, NaN and subnormal screening as in ComputePower.
				double magnitude = System.Math.Abs(probability);
				if (magnitude <= 1.7976931348623157E+308) {
					if (magnitude < 2.2250738585072014E-308) {
						return 0.0;
					}
					return probability;
				}
			}
			state.set_Error(SpreadsheetGear.ValueError.Num);
			return 0.0;
		}
	}

	/// <summary>
	/// Two-argument node that delegates the whole computation to state.ComputeFDistributionInverse,
	/// with the same Emit, slot and scalar entry points as the other power nodes.
	/// </summary>
	internal sealed class CalcPowerFunction : FormulaNodes.ArgumentCheckedFunctionBase {
		internal CalcPowerFunction(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode owner) : base(engine, kind, FormulaNodes.FunctionFlags.Number|FormulaNodes.FunctionFlags.flag_15, args, owner) {
		}
		internal override bool ReturnsArray2() {
			return true;
		}
		/// <summary>
		/// No range checks are done in this class; the inputs are passed straight to
		/// ComputeFDistributionInverse, which must report its own errors.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result) {
			if (this.CheckExactCount(ref state, 2)) {
				result.SetNumber(state.ComputeFDistributionInverse(FormulaNodes.EvaluateNumber(ref state, this.arguments[0]), FormulaNodes.EvaluateCount(ref state, this.arguments[1])));
				return;
			}
			result.method_1(state.get_Error());
		}
		internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result) {
			if (!this.IsInline() && !state.get_IsRecursive()) {
				this.BindTo(ref state, result);
				return;
			}
			if (this.CheckExactCount(ref state, 2)) {
				bool savedFlag = state.TakeFlag();
				int slotBase = state.get_SlotIndex();
				bool hasArrayArgument = false;
				for (int i = 0; i < this.ArgumentCount(); i++) {
					state.PushLevel();
					FormulaNodes.ResultWriter target = state.CurrentNode2();
					FormulaNodes.FormulaNode argument = this.arguments[i];
					if (argument.ReturnsNumber()) {
						argument.Emit(ref state, target);
					} else {
						argument.BindTo(ref state, target);
					}
					if (this.AcceptsArgumentIndex(i) && this.method_58(ref state, argument, target)) {
						hasArrayArgument = true;
					}
				}
				if (state.IsErrorFree()) {
					if (hasArrayArgument) {
						this.EvaluateRangeArgs(ref state, slotBase + 1);
						result.CopyFrom(ref state, state.get_Slots()[slotBase + 1], false);
					} else {
						this.BindTo(ref state, result);
					}
				} else {
					result.method_1(state.get_Error());
				}
				state.PopLevels(state.get_SlotIndex() - slotBase);
				state.set_IsIterating(savedFlag);
				return;
			}
			result.method_42(ref state, state.get_Error());
		}
		internal override bool AcceptsArgumentIndex(int index) {
			return true;
		}
		internal override void StoreError(ref CalcEngine.EvalState state, int slotIndex, FormulaNodes.ResultSink sink) {
			if (this.CheckExactCount(ref state, 2)) {
				// Reads its inputs from slotIndex and slotIndex + 1, like the other StoreError
				// overrides.
				sink.SetNumber(state.ComputeFDistributionInverse(FormulaNodes.GetContextValue(ref state, state.get_Slots()[slotIndex]), FormulaNodes.CountCells(ref state, state.get_Slots()[slotIndex + 1])));
				return;
			}
			sink.method_1(state.get_Error());
		}
		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot) {
			if (this.CheckExactCount(ref state, 2)) {
				slot.StoreNumberValue(ref state, state.ComputeFDistributionInverse(FormulaNodes.EvaluateNumber(ref state, this.arguments[0]), FormulaNodes.EvaluateCount(ref state, this.arguments[1])));
				return;
			}
			state.WriteResult(ref slot);
		}
		internal override double ReadDouble(ref CalcEngine.EvalState state) {
			if (this.CheckExactCount(ref state, 2)) {
				return state.ComputeFDistributionInverse(FormulaNodes.EvaluateNumber(ref state, this.arguments[0]), FormulaNodes.EvaluateCount(ref state, this.arguments[1]));
			}
			return 0.0;
		}
	}

	/// <summary>
	/// Two-argument node whose core maps a probability onto a two-sided tail, calls
	/// ComputeFDistributionInverse, and restores the sign for the lower half.
	/// </summary>
	internal sealed class SymmetricPowerFunction : FormulaNodes.ArgumentCheckedFunctionBase {
		internal SymmetricPowerFunction(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode owner) : base(engine, kind, FormulaNodes.FunctionFlags.Number|FormulaNodes.FunctionFlags.flag_15, args, owner) {
		}
		internal override bool ReturnsArray2() {
			return true;
		}
		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result) {
			if (this.CheckExactCount(ref state, 2)) {
				result.SetNumber(FormulaNodes.SymmetricPowerFunction.ComputeSymmetricPower(ref state, FormulaNodes.EvaluateNumber(ref state, this.arguments[0]), FormulaNodes.EvaluateCount(ref state, this.arguments[1])));
				return;
			}
			result.method_1(state.get_Error());
		}
		internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result) {
			if (!this.IsInline() && !state.get_IsRecursive()) {
				this.BindTo(ref state, result);
				return;
			}
			if (this.CheckExactCount(ref state, 2)) {
				bool savedFlag = state.TakeFlag();
				int slotBase = state.get_SlotIndex();
				bool hasArrayArgument = false;
				for (int i = 0; i < this.ArgumentCount(); i++) {
					state.PushLevel();
					FormulaNodes.ResultWriter target = state.CurrentNode2();
					FormulaNodes.FormulaNode argument = this.arguments[i];
					if (argument.ReturnsNumber()) {
						argument.Emit(ref state, target);
					} else {
						argument.BindTo(ref state, target);
					}
					if (this.AcceptsArgumentIndex(i) && this.method_58(ref state, argument, target)) {
						hasArrayArgument = true;
					}
				}
				if (state.IsErrorFree()) {
					if (hasArrayArgument) {
						this.EvaluateRangeArgs(ref state, slotBase + 1);
						result.CopyFrom(ref state, state.get_Slots()[slotBase + 1], false);
					} else {
						this.BindTo(ref state, result);
					}
				} else {
					result.method_1(state.get_Error());
				}
				state.PopLevels(state.get_SlotIndex() - slotBase);
				state.set_IsIterating(savedFlag);
				return;
			}
			result.method_42(ref state, state.get_Error());
		}
		internal override bool AcceptsArgumentIndex(int index) {
			return true;
		}
		internal override void StoreError(ref CalcEngine.EvalState state, int slotIndex, FormulaNodes.ResultSink sink) {
			if (this.CheckExactCount(ref state, 2)) {
				sink.SetNumber(FormulaNodes.SymmetricPowerFunction.ComputeSymmetricPower(ref state, FormulaNodes.GetContextValue(ref state, state.get_Slots()[slotIndex]), FormulaNodes.CountCells(ref state, state.get_Slots()[slotIndex + 1])));
				return;
			}
			sink.method_1(state.get_Error());
		}
		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot) {
			if (this.CheckExactCount(ref state, 2)) {
				slot.StoreNumberValue(ref state, FormulaNodes.SymmetricPowerFunction.ComputeSymmetricPower(ref state, FormulaNodes.EvaluateNumber(ref state, this.arguments[0]), FormulaNodes.EvaluateCount(ref state, this.arguments[1])));
				return;
			}
			state.WriteResult(ref slot);
		}
		internal override double ReadDouble(ref CalcEngine.EvalState state) {
			if (this.CheckExactCount(ref state, 2)) {
				return FormulaNodes.SymmetricPowerFunction.ComputeSymmetricPower(ref state, FormulaNodes.EvaluateNumber(ref state, this.arguments[0]), FormulaNodes.EvaluateCount(ref state, this.arguments[1]));
			}
			return 0.0;
		}
		/// <summary>
		/// Requires 0 &lt;= probability &lt;= 1 and degrees &gt; 0; anything else, including NaN,
		/// sets a Num error and returns 0.0.
		/// </summary>
		internal static double ComputeSymmetricPower(ref CalcEngine.EvalState state, double probability, int degrees) {
			if (probability >= 0.0 && probability <= 1.0 && degrees > 0) {
				// Folds both halves onto one doubled tail. For example, probability 0.975 gives 2
				// × 0.025 = 0.05, and 0.025 also gives 0.05; 0.5 gives 1.0.
				double tail = 2.0 * ((probability >= 0.5) ? (1.0 - probability) : probability);
				double value = state.ComputeFDistributionInverse(tail, degrees);
				// Only the lower half is negated, so 0.025 and 0.975 return results of equal
				// magnitude and opposite sign.
				if (probability < 0.5) {
					value = -value;
				}
				// The same infinity, NaN and subnormal screening as in the other cores, applied
				// after the sign is restored.
				double magnitude = System.Math.Abs(value);
				if (magnitude <= 1.7976931348623157E+308) {
					if (magnitude < 2.2250738585072014E-308) {
						return 0.0;
					}
					return value;
				}
			}
			state.set_Error(SpreadsheetGear.ValueError.Num);
			return 0.0;
		}
	}

	/// <summary>
	/// Four-argument node: three numeric arguments and a boolean are passed to
	/// QuadArgumentFunction.ComputeWeibull. Evaluation follows the same Emit plan as the
	/// two-argument nodes.
	/// </summary>
	internal sealed class FourParameterFunction : FormulaNodes.ArgumentCheckedFunctionBase {
		internal FourParameterFunction(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode owner) : base(engine, kind, FormulaNodes.FunctionFlags.Number|FormulaNodes.FunctionFlags.flag_15, args, owner) {
		}
		internal override bool ReturnsArray2() {
			return true;
		}
		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result) {
			// Exactly four arguments are required. Argument 3 is read with EvaluateBoolean, and
			// the others with EvaluateNumber.
			if (this.CheckExactCount(ref state, 4)) {
				result.SetNumber(FormulaNodes.QuadArgumentFunction.ComputeWeibull(ref state, FormulaNodes.EvaluateNumber(ref state, this.arguments[0]), FormulaNodes.EvaluateNumber(ref state, this.arguments[1]), FormulaNodes.EvaluateNumber(ref state, this.arguments[2]), FormulaNodes.EvaluateBoolean(ref state, this.arguments[3])));
				return;
			}
			result.method_1(state.get_Error());
		}
		internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result) {
			if (!this.IsInline() && !state.get_IsRecursive()) {
				this.BindTo(ref state, result);
				return;
			}
			// The count check here is 4 instead of 2, so the loop pushes four levels and PopLevels
			// later removes four.
			if (this.CheckExactCount(ref state, 4)) {
				bool savedFlag = state.TakeFlag();
				int slotBase = state.get_SlotIndex();
				bool hasArrayArgument = false;
				for (int i = 0; i < this.ArgumentCount(); i++) {
					state.PushLevel();
					FormulaNodes.ResultWriter target = state.CurrentNode2();
					FormulaNodes.FormulaNode argument = this.arguments[i];
					if (argument.ReturnsNumber()) {
						argument.Emit(ref state, target);
					} else {
						argument.BindTo(ref state, target);
					}
					if (this.AcceptsArgumentIndex(i) && this.method_58(ref state, argument, target)) {
						hasArrayArgument = true;
					}
				}
				if (state.IsErrorFree()) {
					if (hasArrayArgument) {
						this.EvaluateRangeArgs(ref state, slotBase + 1);
						result.CopyFrom(ref state, state.get_Slots()[slotBase + 1], false);
					} else {
						this.BindTo(ref state, result);
					}
				} else {
					result.method_1(state.get_Error());
				}
				state.PopLevels(state.get_SlotIndex() - slotBase);
				state.set_IsIterating(savedFlag);
				return;
			}
			result.method_42(ref state, state.get_Error());
		}
		internal override bool AcceptsArgumentIndex(int index) {
			return true;
		}
		internal override void StoreError(ref CalcEngine.EvalState state, int slotIndex, FormulaNodes.ResultSink sink) {
			if (this.CheckExactCount(ref state, 4)) {
				// The fourth input is taken from its slot through HasContextValue, matching the
				// boolean read in the other entry points.
				sink.SetNumber(FormulaNodes.QuadArgumentFunction.ComputeWeibull(ref state, FormulaNodes.GetContextValue(ref state, state.get_Slots()[slotIndex]), FormulaNodes.GetContextValue(ref state, state.get_Slots()[slotIndex + 1]), FormulaNodes.GetContextValue(ref state, state.get_Slots()[slotIndex + 2]), FormulaNodes.HasContextValue(ref state, state.get_Slots()[slotIndex + 3])));
				return;
			}
			sink.method_1(state.get_Error());
		}
		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot) {
			if (this.CheckExactCount(ref state, 4)) {
				slot.StoreNumberValue(ref state, FormulaNodes.QuadArgumentFunction.ComputeWeibull(ref state, FormulaNodes.EvaluateNumber(ref state, this.arguments[0]), FormulaNodes.EvaluateNumber(ref state, this.arguments[1]), FormulaNodes.EvaluateNumber(ref state, this.arguments[2]), FormulaNodes.EvaluateBoolean(ref state, this.arguments[3])));
				return;
			}
			state.WriteResult(ref slot);
		}
		internal override double ReadDouble(ref CalcEngine.EvalState state) {
			if (this.CheckExactCount(ref state, 4)) {
				return FormulaNodes.QuadArgumentFunction.ComputeWeibull(ref state, FormulaNodes.EvaluateNumber(ref state, this.arguments[0]), FormulaNodes.EvaluateNumber(ref state, this.arguments[1]), FormulaNodes.EvaluateNumber(ref state, this.arguments[2]), FormulaNodes.EvaluateBoolean(ref state, this.arguments[3]));
			}
			return 0.0;
		}
	}

	/// <summary>
	/// Base class for aggregates that reduce all their arguments to one number. The scalar entry
	/// points defer to ReadDouble, and the protected helpers run multi-pass iteration over argument
	/// slots.
	/// </summary>
	internal abstract class ArrayFunctionBase : FormulaNodes.ArgumentCheckedFunctionBase {
		internal ArrayFunctionBase(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FunctionFlags flags, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode owner) : base(engine, kind, flags, args, owner) {
		}
		/// <summary>
		/// Both BindTo and ReadCoordinate only wrap ReadDouble, so a subclass that overrides
		/// ReadDouble changes all three.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result) {
			result.SetNumber(this.ReadDouble(ref state));
		}
		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot) {
			slot.StoreNumberValue(ref state, this.ReadDouble(ref state));
		}
		internal override void StoreNumber(ref CalcEngine.EvalState state) {
			// Feeds this node's scalar result into state.runningTotal through method_2, which lets
			// an aggregate serve as one input to an outer one.
			state.runningTotal.method_2(this.ReadDouble(ref state));
		}
		/// <summary>
		/// Returning false keeps the method_58 array check in the inherited Emit from treating any
		/// argument as an element-wise array.
		/// </summary>
		internal override bool AcceptsArgumentIndex(int index) {
			return false;
		}
		/// <summary>
		/// Called at the start of every pass, but only when more than one pass is requested.
		/// Subclasses use it to turn pass-0 totals into values that the later passes need.
		/// </summary>
		protected virtual void FinishAggregate(ref CalcEngine.EvalState state) {
		}
		/// <summary>
		/// Evaluates each argument into its own new level, then pushes every slot once per pass
		/// with Pass set to the pass number, so accumulators can tell a summing pass from a
		/// deviation pass. The caller's Pass is restored at the end, which lets these calls nest.
		/// </summary>
		protected void EvaluateArguments(ref CalcEngine.EvalState state, bool lazy, int passes, bool clearErrors) {
			// Pass is reset to 0 for the first pass and restored at the end, which matches the
			// restoring of the other Iteration fields by the callers.
			int savedPass = state.Iteration.Pass;
			state.Iteration.Pass = 0;
			// The first pushed argument occupies the slot above the current index, so slot
			// firstSlot + k holds argument k.
			int firstSlot = state.get_SlotIndex() + 1;
			if (!lazy) {
				for (int i = 0; i < this.ArgumentCount(); i++) {
					state.PushLevel();
					FormulaNodes.ResultWriter target = state.CurrentNode2();
					this.arguments[i].BindTo(ref state, target);
					// With clearErrors set, a failing argument has method_41 applied to its writer
					// and the error is cleared, so later arguments are still evaluated.
					if (clearErrors) {
						if (state.HasError()) {
							target.method_41(ref state);
						}
						state.ClearError();
					}
				}
			} else {
				for (int j = 0; j < this.ArgumentCount(); j++) {
					state.PushLevel();
					FormulaNodes.ResultWriter target = state.CurrentNode2();
					this.arguments[j].Emit(ref state, target);
					if (clearErrors) {
						if (state.HasError()) {
							target.method_41(ref state);
						}
						state.ClearError();
					}
				}
			}
			// For passes = 2 the body runs twice: FinishAggregate with Pass 0, a push of every
			// slot, then FinishAggregate with Pass 1 and a second push. With passes = 1,
			// FinishAggregate is never called.
			do {
				if (passes > 1) {
					this.FinishAggregate(ref state);
				}
				for (int k = 0; k < this.ArgumentCount(); k++) {
					state.get_Slots()[firstSlot + k].PushToState(ref state);
					if (clearErrors) {
						state.ClearError();
					}
				}
				state.Iteration.Pass++;
			} while (state.Iteration.Pass < passes);
			// Removes the one level pushed for each argument, which leaves the slot index where it
			// was on entry.
			state.PopLevels(this.ArgumentCount());
			state.Iteration.Pass = savedPass;
		}
		/// <summary>
		/// Same pass loop as EvaluateArguments, but it evaluates nothing. It pushes the slots found
		/// at the current slot index and the ones above it, so those slots must already hold the
		/// arguments.
		/// </summary>
		protected void PushArguments(ref CalcEngine.EvalState state, int passes) {
			int savedPass = state.Iteration.Pass;
			state.Iteration.Pass = 0;
			do {
				if (passes > 1) {
					this.FinishAggregate(ref state);
				}
				for (int i = 0; i < this.ArgumentCount(); i++) {
					state.get_Slots()[state.get_SlotIndex() + i].PushToState(ref state);
				}
				state.Iteration.Pass++;
			} while (state.Iteration.Pass < passes);
			state.Iteration.Pass = savedPass;
		}
	}

	/// <summary>
	/// Two-pass deviation aggregate over 1 to 254 arguments. statisticMode selects, in
	/// FinalizeDeviation, whether the result is a square root and whether the squared sum is
	/// divided by n or by n - 1.
	/// </summary>
	internal sealed class DeviationFunction : FormulaNodes.ArrayFunctionBase {
		/// <summary>
		/// Only the values 144, 145, 156 and 157 produce a result in FinalizeDeviation.
		/// </summary>
		private int statisticMode;
		internal DeviationFunction(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode owner, int mode) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, owner) {
			this.statisticMode = mode;
		}
		internal override bool ReturnsArray2() {
			return true;
		}
		internal override void PutNumbers(ref CalcEngine.EvalState state, double[] values, int offset, int count) {
			// Two passes share these accumulators: pass 0 (Pass == 0) sums values into Total
			// and counts them in Count; FinishAggregate then turns Total into the mean, and
			// pass 1 adds squared deviations from that mean into SecondarySum. Example: values 2, 4, 6
			// give sum 12, count 3, mean 4, squares 4 + 0 + 4 = 8.
			double sum = state.Iteration.Total;
			if (state.Iteration.Pass == 0) {
				for (int i = 0; i < count; i++) {
					sum += values[offset + i];
				}
				state.Iteration.Total = sum;
				state.Iteration.Count += count;
				return;
			}
			double squares = state.Iteration.SecondarySum;
			for (int j = 0; j < count; j++) {
				// In pass 1, sum was loaded from Total, which FinishAggregate has already turned
				// into the mean, so this is each value's distance from the mean.
				double deviation = values[offset + j] - sum;
				squares += deviation * deviation;
			}
			state.Iteration.SecondarySum = squares;
		}
		/// <summary>
		/// Same two-pass accumulation as PutNumbers, reading each slot through NumberValue.
		/// </summary>
		internal override void PutValues(ref CalcEngine.EvalState state, Worksheet2.ResultSlot[] values, int offset, int count) {
			double sum = state.Iteration.Total;
			if (state.Iteration.Pass == 0) {
				for (int i = 0; i < count; i++) {
					sum += values[offset + i].NumberValue();
				}
				state.Iteration.Total = sum;
				state.Iteration.Count += count;
				return;
			}
			double squares = state.Iteration.SecondarySum;
			for (int j = 0; j < count; j++) {
				double deviation = values[offset + j].NumberValue() - sum;
				squares += deviation * deviation;
			}
			state.Iteration.SecondarySum = squares;
		}
		/// <summary>
		/// Single-value form of the same accumulation. Pass 1 subtracts Total, which by then holds
		/// the mean.
		/// </summary>
		internal override void PutNumber(ref CalcEngine.EvalState state, double value) {
			if (state.Iteration.Pass == 0) {
				state.Iteration.Total += value;
				state.Iteration.Count++;
				return;
			}
			double deviation = value - state.Iteration.Total;
			state.Iteration.SecondarySum += deviation * deviation;
		}
		/// <summary>
		/// An item reached through Begin counts as a value in pass 0 without adding to the sum, so
		/// it acts as zero; in pass 1 its deviation is 0 minus the mean, and the square of that is
		/// Total squared.
		/// </summary>
		internal override void Begin(ref CalcEngine.EvalState state) {
			if (state.Iteration.Pass == 0) {
				state.Iteration.Count++;
				return;
			}
			state.Iteration.SecondarySum += state.Iteration.Total * state.Iteration.Total;
		}
		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result) {
			// Rejects calls with no arguments or with more than 254 before touching the shared
			// accumulators.
			if (this.CheckCountRange(ref state, 1, 254)) {
				this.EvaluateIsolated(ref state, false);
				// The statistic comes back in state.DateSerial, which FinalizeDeviation writes and
				// EvaluateIsolated does not restore.
				result.SetNumber(state.DateSerial);
				return;
			}
			result.method_1(state.get_Error());
		}
		internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter result) {
			if (this.CheckCountRange(ref state, 1, 254)) {
				// Same as BindTo, except that the arguments are evaluated through Emit (lazy =
				// true) instead of BindTo.
				this.EvaluateIsolated(ref state, true);
				result.SetNumber(state.DateSerial);
				return;
			}
			result.method_1(state.get_Error());
		}
		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot) {
			if (this.CheckCountRange(ref state, 1, 254)) {
				this.EvaluateIsolated(ref state, false);
				slot.SetNumber(ref state);
				return;
			}
			state.WriteResult(ref slot);
		}
		internal override double ReadDouble(ref CalcEngine.EvalState state) {
			if (this.CheckCountRange(ref state, 1, 254)) {
				this.EvaluateIsolated(ref state, false);
				return state.DateSerial;
			}
			return 0.0;
		}
		/// <summary>
		/// In-place form: after PrepareArguments, the arguments are read from existing slots by
		/// PushArguments, and the result is written into the current node instead of being
		/// returned.
		/// </summary>
		internal override void EvaluateInPlace(ref CalcEngine.EvalState state) {
			if (this.PrepareArguments(ref state, true) && this.CheckCountRange(ref state, 1, 254)) {
				FormulaNodes.FormulaNode savedNode = state.Iteration.Owner;
				FormulaNodes.IterationState.AccumulatorMode savedMode = state.Iteration.Mode;
				double savedSum = state.Iteration.Total;
				double savedSquares = state.Iteration.SecondarySum;
				int savedCount = state.Iteration.Count;
				// The accumulators start from zero, so a deviation nested inside another
				// aggregate's arguments computes only over its own inputs.
				state.Iteration.SecondarySum = (state.Iteration.Total = 0.0);
				state.Iteration.Count = 0;
				state.Iteration.Mode = FormulaNodes.IterationState.AccumulatorMode.Numbers;
				state.Iteration.Owner = this;
				// Two passes: the first sums and counts, and the second accumulates squared
				// deviations once FinishAggregate has produced the mean.
				this.PushArguments(ref state, 2);
				this.FinalizeDeviation(ref state);
				state.CurrentNode2().SetNumber(state.DateSerial);
				// Restores the outer aggregate's Total, SecondarySum, Count, Mode and Owner, so
				// the caller's running accumulation continues unchanged.
				state.Iteration.Total = savedSum;
				state.Iteration.SecondarySum = savedSquares;
				state.Iteration.Count = savedCount;
				state.Iteration.Mode = savedMode;
				state.Iteration.Owner = savedNode;
			}
		}
		/// <summary>
		/// Saves the shared Iteration fields, runs the two-pass evaluation with this node as Owner
		/// in Numbers mode, finalizes into DateSerial, then restores every saved field.
		/// </summary>
		private void EvaluateIsolated(ref CalcEngine.EvalState state, bool lazy) {
			FormulaNodes.FormulaNode savedNode = state.Iteration.Owner;
			FormulaNodes.IterationState.AccumulatorMode savedMode = state.Iteration.Mode;
			double savedSum = state.Iteration.Total;
			double savedSquares = state.Iteration.SecondarySum;
			int savedCount = state.Iteration.Count;
			state.Iteration.SecondarySum = (state.Iteration.Total = 0.0);
			state.Iteration.Count = 0;
			state.Iteration.Mode = FormulaNodes.IterationState.AccumulatorMode.Numbers;
			state.Iteration.Owner = this;
			this.EvaluateArguments(ref state, lazy, 2, false);
			this.FinalizeDeviation(ref state);
			state.Iteration.Total = savedSum;
			state.Iteration.SecondarySum = savedSquares;
			state.Iteration.Count = savedCount;
			state.Iteration.Mode = savedMode;
			state.Iteration.Owner = savedNode;
		}
		/// <summary>
		/// Runs before pass 1 and replaces the sum with the mean. For example, a sum of 12 over a
		/// count of 3 gives 4. With a count of 0 this yields NaN, but FinalizeDeviation checks the
		/// count before using the result.
		/// </summary>
		protected override void FinishAggregate(ref CalcEngine.EvalState state) {
			if (state.Iteration.Pass == 1) {
				state.Iteration.Total = state.Iteration.Total / state.Iteration.Count;
			}
		}
		/// <summary>
		/// Turns SecondarySum and Count into the result in DateSerial. Too few values set a Div0
		/// error instead, and any other mode writes nothing.
		/// </summary>
		private void FinalizeDeviation(ref CalcEngine.EvalState state) {
			int mode = this.statisticMode;
			if (mode <= 145) {
				switch (mode) {
				case 144:
					// Mode 144 needs at least one value. For 2, 4, 6, squares sum to 8 and the
					// count is 3, so the result is √(8/3) ≈ 1.633.
					if (state.Iteration.Count == 0) {
						state.set_Error(SpreadsheetGear.ValueError.Div0);
						return;
					}
					state.DateSerial = System.Math.Sqrt(state.Iteration.SecondarySum / state.Iteration.Count);
					state.ValidateDateSerial();
					return;
				case 145:
					// Mode 145 divides by n - 1 and so needs at least two values. For 2, 4, 6 this
					// gives √(8/2) = 2.
					if (state.Iteration.Count < 2) {
						state.set_Error(SpreadsheetGear.ValueError.Div0);
						return;
					}
					state.DateSerial = System.Math.Sqrt(state.Iteration.SecondarySum / (state.Iteration.Count - 1));
					state.ValidateDateSerial();
					return;
				}
				return;
			}
			switch (mode) {
			case 156:
				// Mode 156 is mode 144 without the square root: 8/3 ≈ 2.667 for 2, 4, 6.
				if (state.Iteration.Count == 0) {
					state.set_Error(SpreadsheetGear.ValueError.Div0);
					return;
				}
				state.DateSerial = state.Iteration.SecondarySum / state.Iteration.Count;
				state.ValidateDateSerial();
				return;
			case 157:
				// Mode 157 is mode 145 without the square root: 8/2 = 4 for 2, 4, 6, and again at
				// least two values are required.
				if (state.Iteration.Count < 2) {
					state.set_Error(SpreadsheetGear.ValueError.Div0);
					return;
				}
				state.DateSerial = state.Iteration.SecondarySum / (state.Iteration.Count - 1);
				state.ValidateDateSerial();
				return;
			}
			return;
		}
	}

	internal sealed partial class FTest : FormulaNodes.ArrayFunctionBase {
		/// <summary>
		/// Accumulator node that shares the two-pass Total, Count and SecondarySum scheme with
		/// DeviationFunction through ArrayFunctionBase.
		/// </summary>
		internal FTest(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode owner) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, owner) {
		}
		internal override bool ReturnsArray2() {
			return true;
		}
		/// <summary>
		/// Like DeviationFunction, pass 0 sums and counts and pass 1 sums squared deviations from
		/// Total. The first element is added before the loop, so count must be at least 1 here.
		/// </summary>
		internal override void PutNumbers(ref CalcEngine.EvalState state, double[] values, int offset, int count) {
			if (state.Iteration.Pass == 0) {
				state.Iteration.Count += count;
				double sum = state.Iteration.Total + values[offset];
				for (int i = 1; i < count; i++) {
					sum += values[offset + i];
				}
				state.Iteration.Total = sum;
				return;
			}
			double squares = state.Iteration.SecondarySum;
			for (int j = 0; j < count; j++) {
				// Each deviation is measured against state.Iteration.Total, which must already
				// hold the mean when pass 1 begins.
				double deviation = values[offset + j] - state.Iteration.Total;
				squares += deviation * deviation;
			}
			state.Iteration.SecondarySum = squares;
		}
		internal override void PutValues(ref CalcEngine.EvalState state, Worksheet2.ResultSlot[] values, int offset, int count) {
			if (state.Iteration.Pass == 0) {
				state.Iteration.Count += count;
				// Same as PutNumbers: Count is raised by the whole batch before summing, and
				// element 0 is read before the loop.
				double sum = state.Iteration.Total + values[offset].NumberValue();
				for (int i = 1; i < count; i++) {
					sum += values[offset + i].NumberValue();
				}
				state.Iteration.Total = sum;
				return;
			}
			double squares = state.Iteration.SecondarySum;
			for (int j = 0; j < count; j++) {
				double deviation = values[offset + j].NumberValue() - state.Iteration.Total;
				squares += deviation * deviation;
			}
			state.Iteration.SecondarySum = squares;
		}
		/// <summary>
		/// Pass 0 adds one value to Total and Count; pass 1 adds that value's squared distance from
		/// Total.
		/// </summary>
		internal override void PutNumber(ref CalcEngine.EvalState state, double value) {
			if (state.Iteration.Pass == 0) {
				state.Iteration.Count++;
				state.Iteration.Total += value;
				return;
			}
			double deviation = value - state.Iteration.Total;
			state.Iteration.SecondarySum += deviation * deviation;
		}
		/// <summary>
		/// A Begin item counts as a value without adding to the sum in pass 0, and in pass 1
		/// contributes the square of the current Total.
		/// </summary>
		internal override void Begin(ref CalcEngine.EvalState state) {
			if (state.Iteration.Pass == 0) {
				state.Iteration.Count++;
				return;
			}
			state.Iteration.SecondarySum += state.Iteration.Total * state.Iteration.Total;
		}
	}
}
