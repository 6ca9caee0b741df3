using System;

internal partial class FormulaNodes
{
	/// <summary>
	/// Tangent of an angle in radians (TAN); SafeTan reports #NUM! for angles too large to reduce.
	/// </summary>
	internal sealed class TangentFunction : UnaryFunction
	{
		/// <summary>
		/// Every class in this file follows one pattern. The same helper is applied in BindTo,
		/// EvaluateWith and ReadDouble, and the three must stay in step or a formula's result will
		/// depend on the evaluation path.
		/// </summary>
		internal TangentFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, operand)
		{
		}

		/// <summary>
		/// Fixed identifier for this function; the values returned in this file are all distinct.
		/// </summary>
		internal override int FunctionId()
		{
			return 17;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(state.SafeTan(this.operand.ReadDouble(ref state)));
		}

		/// <summary>
		/// Same computation as BindTo, except the operand arrives already wrapped in argument
		/// instead of being read from this node's own operand.
		/// </summary>
		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter argument, ResultSink sink)
		{
			sink.SetNumber(state.SafeTan(argument.EvaluateDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.SafeTan(this.operand.ReadDouble(ref state));
		}
	}

	/// <summary>
	/// e raised to the argument (EXP); an overflow gives #NUM! and an underflow 0.
	/// </summary>
	internal sealed class ExponentialFunction : UnaryFunction
	{
		/// <summary>
		/// EXP(709) is still finite, while EXP(710) exceeds the largest double, which is the #NUM!
		/// case; an argument such as -800 underflows to 0.
		/// </summary>
		internal ExponentialFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, operand)
		{
		}

		internal override int FunctionId()
		{
			return 21;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(state.Exp(this.operand.ReadDouble(ref state)));
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter argument, ResultSink sink)
		{
			sink.SetNumber(state.Exp(argument.EvaluateDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.Exp(this.operand.ReadDouble(ref state));
		}
	}

	/// <summary>
	/// Factorial of the truncated argument (FACT); below 0 or above 170 gives #NUM!.
	/// </summary>
	internal sealed class FactorialFunction : UnaryFunction
	{
		/// <summary>
		/// 170 is the bound because 170! is about 7.3e306 and 171! exceeds the largest double. The
		/// argument is truncated first, so 5.9 gives 5! = 120.
		/// </summary>
		internal FactorialFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, operand)
		{
		}

		internal override int FunctionId()
		{
			return 184;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(state.Factorial(this.operand.ReadDouble(ref state)));
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter argument, ResultSink sink)
		{
			sink.SetNumber(state.Factorial(argument.EvaluateDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.Factorial(this.operand.ReadDouble(ref state));
		}
	}

	/// <summary>
	/// Hyperbolic tangent (TANH).
	/// </summary>
	internal sealed class HyperbolicTangentFunction : UnaryFunction
	{
		internal HyperbolicTangentFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, operand)
		{
		}

		internal override int FunctionId()
		{
			return 231;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(state.SafeTanh(this.operand.ReadDouble(ref state)));
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter argument, ResultSink sink)
		{
			sink.SetNumber(state.SafeTanh(argument.EvaluateDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.SafeTanh(this.operand.ReadDouble(ref state));
		}
	}

	/// <summary>
	/// Natural logarithm of the gamma function (GAMMALN); the argument must be positive.
	/// </summary>
	internal sealed class GammaLnFunction : UnaryFunction
	{
		/// <summary>
		/// GAMMALN(5) is ln(4!) = ln 24, about 3.178.
		/// </summary>
		internal GammaLnFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, operand)
		{
		}

		internal override int FunctionId()
		{
			return 271;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(state.LogGamma(this.operand.ReadDouble(ref state)));
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter argument, ResultSink sink)
		{
			sink.SetNumber(state.LogGamma(argument.EvaluateDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.LogGamma(this.operand.ReadDouble(ref state));
		}
	}

	/// <summary>
	/// Rounds away from zero to the nearest even integer (EVEN).
	/// </summary>
	internal sealed class EvenFunction : UnaryFunction
	{
		/// <summary>
		/// EVEN(1.5) is 2, EVEN(3) is 4 and EVEN(-1) is -2.
		/// </summary>
		internal EvenFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, operand)
		{
		}

		internal override int FunctionId()
		{
			return 279;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(state.RoundUpEven(this.operand.ReadDouble(ref state)));
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter argument, ResultSink sink)
		{
			sink.SetNumber(state.RoundUpEven(argument.EvaluateDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.RoundUpEven(this.operand.ReadDouble(ref state));
		}
	}

	/// <summary>
	/// Fisher transformation 0.5 * ln((1 + x) / (1 - x)) (FISHER); x outside (-1, 1) gives #NUM!.
	/// </summary>
	internal sealed class FisherFunction : UnaryFunction
	{
		/// <summary>
		/// The Fisher transformation equals atanh(x), hence the inverse-tanh helper; FISHER(0.5) is
		/// about 0.5493.
		/// </summary>
		internal FisherFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, operand)
		{
		}

		internal override int FunctionId()
		{
			return 283;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(state.InverseTanhAlt(this.operand.ReadDouble(ref state)));
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter argument, ResultSink sink)
		{
			sink.SetNumber(state.InverseTanhAlt(argument.EvaluateDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.InverseTanhAlt(this.operand.ReadDouble(ref state));
		}
	}

	/// <summary>
	/// Inverse of the Fisher transformation, (e^2y - 1) / (e^2y + 1) (FISHERINV).
	/// </summary>
	internal sealed class FisherInverseFunction : UnaryFunction
	{
		/// <summary>
		/// (e^2y - 1) / (e^2y + 1) is tanh(y), so this undoes FisherFunction; FISHERINV(0.5493) is
		/// about 0.5.
		/// </summary>
		internal FisherInverseFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, operand)
		{
		}

		internal override int FunctionId()
		{
			return 284;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(state.TanhChecked(this.operand.ReadDouble(ref state)));
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter argument, ResultSink sink)
		{
			sink.SetNumber(state.TanhChecked(argument.EvaluateDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.TanhChecked(this.operand.ReadDouble(ref state));
		}
	}

	/// <summary>
	/// Cumulative standard normal distribution (NORMSDIST).
	/// </summary>
	internal sealed class StandardNormalFunction : UnaryFunction
	{
		internal StandardNormalFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, operand)
		{
		}

		internal override int FunctionId()
		{
			return 294;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			// StandardNormalCdf is a static FormulaNodes method rather than a state helper. Its
			// result is therefore handed over with the state through method_54 here, and through
			// ValidateNumber in ReadDouble. NORMSDIST(0) is 0.5.
			writer.method_54(ref state, FormulaNodes.StandardNormalCdf(this.operand.ReadDouble(ref state)));
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter argument, ResultSink sink)
		{
			sink.method_54(ref state, FormulaNodes.StandardNormalCdf(argument.EvaluateDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.ValidateNumber(FormulaNodes.StandardNormalCdf(this.operand.ReadDouble(ref state)));
		}
	}

	/// <summary>
	/// Inverse of the cumulative standard normal distribution (NORMSINV); a probability outside (0, 1) gives #NUM!.
	/// </summary>
	internal sealed class StandardNormalInverseFunction : UnaryFunction
	{
		internal StandardNormalInverseFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, operand)
		{
		}

		internal override int FunctionId()
		{
			return 296;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			// Handled like StandardNormalFunction; NORMSINV(0.5) is 0 and NORMSINV(0.975) is about
			// 1.96.
			writer.method_54(ref state, FormulaNodes.StandardNormalQuantile(this.operand.ReadDouble(ref state)));
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter argument, ResultSink sink)
		{
			sink.method_54(ref state, FormulaNodes.StandardNormalQuantile(argument.EvaluateDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.ValidateNumber(FormulaNodes.StandardNormalQuantile(this.operand.ReadDouble(ref state)));
		}
	}

	/// <summary>
	/// Rounds away from zero to the nearest odd integer (ODD).
	/// </summary>
	internal sealed class OddFunction : UnaryFunction
	{
		/// <summary>
		/// ODD(2) is 3, ODD(1.2) is 3 and ODD(-2) is -3.
		/// </summary>
		internal OddFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, operand)
		{
		}

		internal override int FunctionId()
		{
			return 298;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(state.RoundToOdd(this.operand.ReadDouble(ref state)));
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter argument, ResultSink sink)
		{
			sink.SetNumber(state.RoundToOdd(argument.EvaluateDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.RoundToOdd(this.operand.ReadDouble(ref state));
		}
	}

	/// <summary>
	/// Converts degrees to radians (RADIANS).
	/// </summary>
	internal sealed class RadiansFunction : UnaryFunction
	{
		/// <summary>
		/// RADIANS(180) is pi, about 3.1416.
		/// </summary>
		internal RadiansFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, operand)
		{
		}

		internal override int FunctionId()
		{
			return 342;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(state.DegreesToRadians(this.operand.ReadDouble(ref state)));
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter argument, ResultSink sink)
		{
			sink.SetNumber(state.DegreesToRadians(argument.EvaluateDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.DegreesToRadians(this.operand.ReadDouble(ref state));
		}
	}

	/// <summary>
	/// Converts radians to degrees (DEGREES).
	/// </summary>
	internal sealed class DegreesFunction : UnaryFunction
	{
		/// <summary>
		/// DEGREES(pi) is 180.
		/// </summary>
		internal DegreesFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, operand)
		{
		}

		internal override int FunctionId()
		{
			return 343;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(state.ToDegrees(this.operand.ReadDouble(ref state)));
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter argument, ResultSink sink)
		{
			sink.SetNumber(state.ToDegrees(argument.EvaluateDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.ToDegrees(this.operand.ReadDouble(ref state));
		}
	}
}
