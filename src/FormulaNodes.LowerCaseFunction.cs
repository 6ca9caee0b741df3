using System;

internal partial class FormulaNodes
{
	/// <summary>
	/// LOWER(text): the text with every letter in lower case, by the workbook's culture.
	/// </summary>
	internal sealed class LowerCaseFunction : UnaryFunction
	{
		internal LowerCaseFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand)
			: base(kind, FunctionFlags.Text | FunctionFlags.flag_15, operand)
		{
		}

		internal override int FunctionId()
		{
			return 112;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			this.operand.BindTo(ref state, writer);
			writer.WriteToBuffer(ref state);
			ToLower(state.GetWorkbookCalculator(), ref writer.struct98_0);
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter argument, ResultSink sink)
		{
			argument.WriteToBuffer(ref state);
			ToLower(state.GetWorkbookCalculator(), ref argument.struct98_0);
			if (!object.ReferenceEquals(argument, sink))
				sink.method_47(ref argument.struct98_0);
		}

		internal override void Accept(CalcEngine engine)
		{
			this.AcceptOperand(engine, FunctionFlags.Text | FunctionFlags.flag_15, this.operand);
		}

		private static void ToLower(CalculationSettings settings, ref CharBuffer text)
		{
			int length = text.Length();
			for (int i = 0; i < length; i++)
				text.SetCharAt(i, settings.ToLower(text.CharAt(i)));
		}
	}

	/// <summary>
	/// PROPER(text): every letter that follows a character other than a letter is put in upper
	/// case and every other letter in lower case, so "2-way street" gives "2-Way Street".
	/// </summary>
	internal sealed class ProperCaseFunction : UnaryFunction
	{
		internal ProperCaseFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand)
			: base(kind, FunctionFlags.Text | FunctionFlags.flag_15, operand)
		{
		}

		internal override int FunctionId()
		{
			return 114;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			this.operand.BindTo(ref state, writer);
			writer.WriteToBuffer(ref state);
			ToProper(state.GetWorkbookCalculator(), ref writer.struct98_0);
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter argument, ResultSink sink)
		{
			argument.WriteToBuffer(ref state);
			ToProper(state.GetWorkbookCalculator(), ref argument.struct98_0);
			if (!object.ReferenceEquals(argument, sink))
				sink.method_47(ref argument.struct98_0);
		}

		internal override void Accept(CalcEngine engine)
		{
			this.AcceptOperand(engine, FunctionFlags.Text | FunctionFlags.flag_15, this.operand);
		}

		private static void ToProper(CalculationSettings settings, ref CharBuffer text)
		{
			int length = text.Length();
			bool afterLetter = false;
			for (int i = 0; i < length; i++)
			{
				char c = text.CharAt(i);
				if (char.IsLetter(c))
				{
					text.SetCharAt(i, afterLetter ? settings.ToLower(c) : settings.ToUpper(c));
					afterLetter = true;
				}
				else
					afterLetter = false;
			}
		}
	}

	/// <summary>
	/// TRIM(text): removes the leading and trailing spaces and turns every run of spaces inside the
	/// text into one space.
	/// </summary>
	internal sealed class TrimFunction : UnaryFunction
	{
		internal TrimFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand)
			: base(kind, FunctionFlags.Text | FunctionFlags.flag_15, operand)
		{
		}

		internal override int FunctionId()
		{
			return 118;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			this.operand.BindTo(ref state, writer);
			writer.WriteToBuffer(ref state);
			TrimSpaces(ref writer.struct98_0);
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter argument, ResultSink sink)
		{
			argument.WriteToBuffer(ref state);
			TrimSpaces(ref argument.struct98_0);
			if (!object.ReferenceEquals(argument, sink))
				sink.method_47(ref argument.struct98_0);
		}

		internal override void Accept(CalcEngine engine)
		{
			this.AcceptOperand(engine, FunctionFlags.Text | FunctionFlags.flag_15, this.operand);
		}

		/// <summary>
		/// Compacts the text in place: a space is kept only when a character other than a space
		/// follows it and one came before it.
		/// </summary>
		private static void TrimSpaces(ref CharBuffer text)
		{
			int length = text.Length();
			int kept = 0;
			bool pendingSpace = false;
			for (int i = 0; i < length; i++)
			{
				char c = text.CharAt(i);
				if (c == ' ')
				{
					if (kept > 0)
						pendingSpace = true;
					continue;
				}
				if (pendingSpace)
				{
					text.SetCharAt(kept++, ' ');
					pendingSpace = false;
				}
				text.SetCharAt(kept++, c);
			}
			text.SetLength(kept);
		}
	}
}
