using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// EXACT(text1, text2): TRUE when both values, read as text, are the same character for
	/// character (case counts).
	/// </summary>
	internal sealed class ExactMatchFunction : BinaryFunction
	{
		internal ExactMatchFunction(ArgumentTypes.FunctionKind kind, FormulaNode first, FormulaNode second)
			: base(kind, FunctionFlags.Boolean | FunctionFlags.flag_15, first, second)
		{
		}

		internal override int FunctionId()
		{
			return 117;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			this.First.BindTo(ref state, writer);
			state.PushLevel();
			ResultWriter other = state.CurrentNode2();
			this.Second.BindTo(ref state, other);
			this.ApplyPair(ref state, writer, other, writer);
			state.PopLevel();
		}

		internal override void ApplyPair(ref CalcEngine.EvalState state, ResultWriter first, ResultWriter second, ResultSink sink)
		{
			first.WriteToBuffer(ref state);
			second.WriteToBuffer(ref state);
			sink.method_13(first.struct98_0.Equals(ref second.struct98_0));
		}

		internal override void Accept(CalcEngine engine)
		{
			this.AcceptOperands(engine, FunctionFlags.Boolean | FunctionFlags.flag_15, this.First, this.Second);
		}
	}

	/// <summary>
	/// TEXT(value, format_text): the value written with a number format. Text that reads as a
	/// number is formatted as that number; other text is passed through the format's text section.
	/// A format that does not parse gives #VALUE!.
	/// </summary>
	internal sealed class TextFormatFunction : BinaryFunction
	{
		/// <summary>
		/// Width in characters that the General format may use, as for a chart label.
		/// </summary>
		private const int GeneralWidth = 10;

		internal TextFormatFunction(ArgumentTypes.FunctionKind kind, FormulaNode value, FormulaNode format)
			: base(kind, FunctionFlags.Text | FunctionFlags.flag_15, value, format)
		{
		}

		internal override int FunctionId()
		{
			return 48;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			this.First.BindTo(ref state, writer);
			state.PushLevel();
			ResultWriter format = state.CurrentNode2();
			this.Second.BindTo(ref state, format);
			this.ApplyPair(ref state, writer, format, writer);
			state.PopLevel();
		}

		internal override void ApplyPair(ref CalcEngine.EvalState state, ResultWriter value, ResultWriter format, ResultSink sink)
		{
			format.WriteToBuffer(ref state);
			value.ApplyValueTo(ref state);
			if (state.HasError())
				return;
			switch (value.GetKind())
			{
				case ArgumentKind.ErrorValue:
					sink.method_42(ref state, value.method_0());
					return;
				case ArgumentKind.Name2:
				{
					double number = 0.0;
					FormulaCursor cursor = new FormulaCursor(state.GetWorkbookCalculator(), value.struct98_0);
					cursor.SkipSpaces();
					if (cursor.ParseNumberFlags(ref number, false, false) != FormulaCursor.NumberParseFlags.Invalid && cursor.IsAtEndAfterSpaces())
						value.SetNumber(number);
					break;
				}
			}
			NumberFormat2 numberFormat = ParseFormat(ref state, ref format.struct98_0);
			if (numberFormat != null)
				WriteFormatted(ref state, numberFormat, value, sink);
		}

		internal override void Accept(CalcEngine engine)
		{
			this.AcceptOperands(engine, FunctionFlags.Text | FunctionFlags.flag_15, this.First, this.Second);
		}

		/// <summary>
		/// Parses a format code into the engine's scratch format. Returns null and sets #VALUE!
		/// when the code is not a valid format.
		/// </summary>
		internal static NumberFormat2 ParseFormat(ref CalcEngine.EvalState state, ref CharBuffer code)
		{
			NumberFormat2 format = state.GetBuffer();
			FormulaCursor cursor = new FormulaCursor(state.GetWorkbookCalculator(), code);
			state.PushLevel();
			bool parsed = format.ParseSections(state.Book, ref cursor, ref state.CurrentNode2().struct98_0, false);
			state.PopLevel();
			if (parsed)
				return format;
			state.set_Error(ValueError.Value);
			return null;
		}

		/// <summary>
		/// Formats the value with the format, as the cell display does, and stores the text in the
		/// sink.
		/// </summary>
		internal static void WriteFormatted(ref CalcEngine.EvalState state, NumberFormat2 format, ResultSink value, ResultSink sink)
		{
			format.FormatValue(state.ParentWorkbook(), value, ref state.Render, GeneralWidth, true);
			sink.method_47(ref state.Render.text);
		}
	}

	/// <summary>
	/// DOLLAR(number, decimals) and USDOLLAR (ids 13 and 204): the number rounded to decimals
	/// places and written in the currency format of the workbook's culture; FIXED(number,
	/// decimals, no_commas) (id 14): the same with a plain number format, with thousands
	/// separators unless no_commas is TRUE. Decimals default to 2; a negative count rounds to the
	/// left of the decimal point, and more than 127 gives #VALUE!.
	/// </summary>
	internal sealed class CurrencyTextFunction : VariadicFunction
	{
		internal CurrencyTextFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments, int functionId)
			: base(kind, FunctionFlags.Text | FunctionFlags.flag_15, arguments, functionId)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			double number = this.arguments[0].ReadDouble(ref state);
			double decimals = this.ArgumentCount() > 1 ? this.arguments[1].ReadDouble(ref state) : 2.0;
			bool noCommas = this.IsFixed() && this.ArgumentCount() > 2 && this.arguments[2].ReadBool(ref state);
			this.WriteText(ref state, number, decimals, noCommas, writer);
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			double number = state.get_Slots()[index].EvaluateDouble(ref state);
			double decimals = this.ArgumentCount() > 1 ? state.get_Slots()[index + 1].EvaluateDouble(ref state) : 2.0;
			bool noCommas = this.IsFixed() && this.ArgumentCount() > 2 && state.get_Slots()[index + 2].EvaluateBoolean(ref state);
			this.WriteText(ref state, number, decimals, noCommas, sink);
		}

		internal override void Accept(CalcEngine engine)
		{
			this.method_50(engine, FunctionFlags.Text | FunctionFlags.flag_15, this.arguments);
		}

		private bool IsFixed()
		{
			return this.FunctionId() == 14;
		}

		private void WriteText(ref CalcEngine.EvalState state, double number, double decimals, bool noCommas, ResultSink sink)
		{
			if (state.HasError())
				return;
			if (decimals > 127.0)
			{
				state.set_Error(ValueError.Value);
				return;
			}
			decimals = Math.Truncate(decimals);
			int places = decimals > 0.0 ? (int)decimals : 0;
			number = state.RoundToDecimals(number, decimals, MathHelper.RoundMode.Nearest);
			NumberFormat2 format = this.GetFormat(ref state, places, noCommas);
			if (format == null)
				return;
			state.PushLevel();
			ResultWriter value = state.CurrentNode2();
			value.SetNumber(number);
			TextFormatFunction.WriteFormatted(ref state, format, value, sink);
			state.PopLevel();
		}

		/// <summary>
		/// Two places use the engine's cached built-in formats (currency, and #,##0.00); any other
		/// count builds the code from the same pattern with that many places.
		/// </summary>
		private NumberFormat2 GetFormat(ref CalcEngine.EvalState state, int places, bool noCommas)
		{
			if (places == 2 && !noCommas)
				return this.IsFixed() ? state.GetResult() : state.Formula();
			string digits = places > 0 ? "." + new string('0', places) : "";
			CharBuffer code;
			if (this.IsFixed())
				code = new CharBuffer((noCommas ? "0" : "#,##0") + digits);
			else
			{
				code = new CharBuffer(32);
				state.GetWorkbookCalculator().GetBuiltInFormat(ref code, 7);
				// The currency code pads positive numbers with "_)"; the text has no padding.
				int pad = code.IndexOf('_', 0);
				if (pad >= 0 && pad + 1 < code.Length() && code.CharAt(pad + 1) == ')')
					code.Remove(pad, 2);
				CharBuffer pattern = new CharBuffer("#,##0.00");
				CharBuffer replacement = new CharBuffer("#,##0" + digits);
				int start = 0;
				int found;
				while ((found = code.IndexOf(ref pattern, start)) >= 0)
				{
					code.Replace(found, pattern.Length(), ref replacement);
					start = found + replacement.Length();
				}
			}
			return TextFormatFunction.ParseFormat(ref state, ref code);
		}
	}
}
