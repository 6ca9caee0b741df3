using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// FDIST(x, degrees1, degrees2), the right-tailed F distribution (function 281), and its
	/// inverse FINV(probability, degrees1, degrees2) (function 282). The degrees are truncated and
	/// must be at least 1.
	/// </summary>
	internal sealed class FDistributionNode : BaseNode
	{
		/// <summary>
		/// Only this id selects FINV; any other id stored in the node is computed as FDIST.
		/// </summary>
		private const int InverseId = 282;

		/// <summary>
		/// One class serves both functions, so the id has to take part in equality and hashing.
		/// </summary>
		private readonly int functionId;

		internal FDistributionNode(ArgumentTypes.FunctionKind kind, FormulaNode first, FormulaNode second, FormulaNode third, int functionId) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, first, second, third)
		{
			this.functionId = functionId;
		}

		internal override int FunctionId()
		{
			return this.functionId;
		}

		internal override bool MatchesNode(FormulaNode other)
		{
			// Without the id check, FDIST and FINV nodes with identical arguments would compare as
			// equal.
			return base.MatchesNode(other) && this.functionId == ((FDistributionNode)other).functionId;
		}

		public override int GetHashCode()
		{
			// The id is mixed in so that nodes equal under MatchesNode also hash alike.
			return Hashing.Mix2(base.GetHashCode(), this.functionId);
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			// Both degrees are read as integers, which truncates them.
			writer.SetNumber(this.Compute(ref state, firstArgument.ReadDouble(ref state), secondArgument.ReadIndex(ref state), thirdArgument.ReadIndex(ref state)));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			// The three arguments sit in consecutive slots starting at index, in argument order.
			sink.SetNumber(this.Compute(ref state, state.Slots[index].EvaluateDouble(ref state), state.Slots[index + 1].method_25(ref state), state.Slots[index + 2].method_25(ref state)));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, this.Compute(ref state, firstArgument.ReadDouble(ref state), secondArgument.ReadIndex(ref state), thirdArgument.ReadIndex(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return this.Compute(ref state, firstArgument.ReadDouble(ref state), secondArgument.ReadIndex(ref state), thirdArgument.ReadIndex(ref state));
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state)
		{
			state.Stack.Push(this.ReadDouble(ref state));
		}

		/// <summary>
		/// The right tail of x is I_z(d2/2, d1/2) with z = d2 / (d2 + d1 x); the inverse solves
		/// the same for x. A negative x, a probability outside 0 to 1 or a degree below 1 is
		/// #NUM!.
		/// </summary>
		private double Compute(ref CalcEngine.EvalState state, double value, int numeratorDegrees, int denominatorDegrees)
		{
			// An error already raised by an argument takes precedence; the 0 returned is only a
			// placeholder.
			if (state.HasError())
			{
				return 0.0;
			}
			double d1 = numeratorDegrees;
			double d2 = denominatorDegrees;
			double result;
			if (this.functionId == InverseId)
			{
				if (numeratorDegrees < 1 || denominatorDegrees < 1 || value < 0.0 || value > 1.0)
				{
					state.set_Error(ValueError.Num);
					return 0.0;
				}
				// The right tail at x = 0 is 1, so a probability of 1 maps straight to 0 without
				// the beta search.
				if (value == 1.0)
				{
					return 0.0;
				}
				double z = BetaDistribution.Quantile(value, d2 * 0.5, d1 * 0.5);
				// Solving z = d2 / (d2 + d1 x) for x; with d1 = d2 = 2 and z = 0.5 this gives (2 -
				// 1) / 1 = 1.
				result = (d2 - d2 * z) / (d1 * z);
			}
			else
			{
				if (numeratorDegrees < 1 || denominatorDegrees < 1 || value < 0.0)
				{
					state.set_Error(ValueError.Num);
					return 0.0;
				}
				// With d1 = d2 = 2 and x = 1, z is 0.5 and I_0.5(1, 1) = 0.5, matching the right
				// tail 1 / (1 + x) for those degrees. At x = 0, z is 1 and the tail is 1.
				result = BetaDistribution.Cdf(d2 / (d2 + d1 * value), d2 * 0.5, d1 * 0.5);
			}
			return state.ValidateNumber(result);
		}
	}

	/// <summary>
	/// FLOOR(number, significance) (function 285): number rounded down, away from zero for a
	/// negative number, to a multiple of significance.
	/// </summary>
	internal sealed class FloorNode : BinaryFunction
	{
		internal FloorNode(ArgumentTypes.FunctionKind kind, FormulaNode first, FormulaNode second) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, first, second)
		{
		}

		internal override int FunctionId()
		{
			return 285;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			// All paths pass First as the number and Second as the significance; FLOOR(7, 2) is 6
			// and FLOOR(-7, 2) is -8.
			result.SetNumber(state.ModulusAlt(this.First.ReadDouble(ref state), this.Second.ReadDouble(ref state)));
		}

		internal override void ApplyPair(ref CalcEngine.EvalState state, ResultWriter left, ResultWriter right, ResultSink sink)
		{
			sink.SetNumber(state.ModulusAlt(left.EvaluateDouble(ref state), right.EvaluateDouble(ref state)));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, state.ModulusAlt(this.First.ReadDouble(ref state), this.Second.ReadDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.ModulusAlt(this.First.ReadDouble(ref state), this.Second.ReadDouble(ref state));
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state)
		{
			state.ValueStack.Push(state.ModulusAlt(this.First.ReadDouble(ref state), this.Second.ReadDouble(ref state)));
		}
	}

	/// <summary>
	/// HYPGEOMDIST(sample successes, sample size, population successes, population size)
	/// (function 289): the probability of exactly that many successes in the sample. The
	/// arguments are truncated; a count outside what the sample and population allow is #NUM!.
	/// </summary>
	internal sealed class HypergeometricNode : FourArgFunctionBase
	{
		internal HypergeometricNode(ArgumentTypes.FunctionKind kind, FormulaNode first, FormulaNode second, FormulaNode third, FormulaNode fourth) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, first, second, third, fourth)
		{
		}

		internal override int FunctionId()
		{
			return 289;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			// BindTo and ReadCoordinate go through ReadDouble, so all paths that read the node's
			// own arguments share one truncating read.
			result.SetNumber(this.ReadDouble(ref state));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			// The four arguments sit in consecutive slots starting at index, in argument order.
			sink.SetNumber(Compute(ref state, state.Slots[index].method_25(ref state), state.Slots[index + 1].method_25(ref state), state.Slots[index + 2].method_25(ref state), state.Slots[index + 3].method_25(ref state)));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, this.ReadDouble(ref state));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return Compute(ref state, this.FirstArgument.ReadIndex(ref state), this.SecondArgument.ReadIndex(ref state), this.ThirdArgument.ReadIndex(ref state), this.FourthArgument.ReadIndex(ref state));
		}

		private static double Compute(ref CalcEngine.EvalState state, int sampleSuccesses, int sampleSize, int populationSuccesses, int populationSize)
		{
			if (state.HasError())
			{
				return 0.0;
			}
			// Sample successes must lie between max(0, n - N + K) and min(n, K). For example, with
			// population 10, of which 7 are successes, a sample of 5 can hold at most 3 failures,
			// so 1 success is #NUM!.
			if (sampleSuccesses < 0 || sampleSuccesses > Math.Min(sampleSize, populationSuccesses) || sampleSuccesses < Math.Max(0, sampleSize - populationSize + populationSuccesses) || sampleSize < 0 || sampleSize > populationSize || populationSuccesses < 0 || populationSuccesses > populationSize || populationSize < 1)
			{
				state.set_Error(ValueError.Num);
				return 0.0;
			}
			return state.ValidateNumber(DiscreteDistributions.HypergeometricPmf(sampleSuccesses, sampleSize, populationSuccesses, populationSize));
		}
	}
}
