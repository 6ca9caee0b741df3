using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// NOT(logical): the opposite logical value.
	/// </summary>
	internal sealed class NotFunction : UnaryFunction
	{
		internal NotFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand)
			: base(kind, FunctionFlags.Boolean | FunctionFlags.flag_15, operand)
		{
		}

		internal override int FunctionId()
		{
			return 38;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.method_13(!this.operand.ReadBool(ref state));
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter argument, ResultSink sink)
		{
			sink.method_13(!argument.EvaluateBoolean(ref state));
		}

		internal override bool ReadBool(ref CalcEngine.EvalState state)
		{
			return !this.operand.ReadBool(ref state);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return this.operand.ReadBool(ref state) ? 0.0 : 1.0;
		}

		internal override void Accept(CalcEngine engine)
		{
			this.AcceptOperand(engine, FunctionFlags.Boolean | FunctionFlags.flag_15, this.operand);
		}
	}

	/// <summary>
	/// N(value): a number stays as it is, TRUE gives 1, FALSE, text and an empty cell give 0, and
	/// an error value is passed on. A reference gives the value of its cell.
	/// </summary>
	internal sealed class NumberValueFunction : UnaryFunction
	{
		internal NumberValueFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, operand)
		{
		}

		internal override int FunctionId()
		{
			return 131;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			this.operand.BindTo(ref state, writer);
			this.EvaluateWith(ref state, writer, writer);
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter argument, ResultSink sink)
		{
			argument.ApplyValueTo(ref state);
			switch (argument.GetKind())
			{
				case ArgumentKind.Number2:
					if (!object.ReferenceEquals(argument, sink))
						sink.SetNumber(argument.NumericValue);
					break;
				case ArgumentKind.Boolean:
					sink.SetNumber(argument.LogicalValue ? 1.0 : 0.0);
					break;
				case ArgumentKind.ErrorValue:
					sink.method_42(ref state, argument.method_0());
					break;
				default:
					sink.SetNumber(0.0);
					break;
			}
		}
	}

	/// <summary>
	/// T(value): text stays as it is, an error value is passed on, and any other value gives empty
	/// text. A reference gives the value of its cell.
	/// </summary>
	internal sealed class TextValueFunction : UnaryFunction
	{
		internal TextValueFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand)
			: base(kind, FunctionFlags.Text | FunctionFlags.flag_15, operand)
		{
		}

		internal override int FunctionId()
		{
			return 130;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			this.operand.BindTo(ref state, writer);
			this.EvaluateWith(ref state, writer, writer);
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter argument, ResultSink sink)
		{
			argument.ApplyValueTo(ref state);
			switch (argument.GetKind())
			{
				case ArgumentKind.Name2:
					if (!object.ReferenceEquals(argument, sink))
						sink.method_47(ref argument.struct98_0);
					break;
				case ArgumentKind.ErrorValue:
					sink.method_42(ref state, argument.method_0());
					break;
				default:
					sink.SetText("");
					break;
			}
		}

		internal override void Accept(CalcEngine engine)
		{
			this.AcceptOperand(engine, FunctionFlags.Text | FunctionFlags.flag_15, this.operand);
		}
	}

	/// <summary>
	/// ERROR.TYPE(value): the number of an error value (1 for #NULL! up to 7 for #N/A, the order
	/// of ValueError), or #N/A when the value is not an error.
	/// </summary>
	internal sealed class ErrorTypeFunction : UnaryFunction
	{
		internal ErrorTypeFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, operand)
		{
		}

		internal override int FunctionId()
		{
			return 261;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			this.operand.BindTo(ref state, writer);
			this.EvaluateWith(ref state, writer, writer);
		}

		/// <summary>
		/// An error raised while the operand was evaluated counts as the operand's value, so it is
		/// taken from the state and cleared there.
		/// </summary>
		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter argument, ResultSink sink)
		{
			ValueError error;
			ArgumentKind kind = argument.ResolveKind(ref state, out error, false);
			state.ClearError();
			if (kind == ArgumentKind.ErrorValue)
				sink.SetNumber((int)error);
			else
				sink.method_42(ref state, ValueError.NA);
		}
	}
}
