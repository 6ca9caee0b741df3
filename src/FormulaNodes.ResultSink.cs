using System;

using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// One calculated value: empty, a number, text (held in struct98_0), a logical or an error.
	/// ResultWriter adds the reference and array kinds; the conversions below hand those kinds to
	/// the writer.
	/// </summary>
	internal partial class ResultSink
	{
		private ArgumentKind kind;

		private byte errorCode;

		/// <summary>
		/// Set for the cells of an ArrayResult.
		/// </summary>
		private bool isArrayElement;

		internal double NumericValue;

		internal bool LogicalValue;

		internal CharBuffer struct98_0;

		internal ResultSink(bool isArrayElement)
		{
			this.isArrayElement = isArrayElement;
			struct98_0 = new CharBuffer(0);
		}

		internal ArgumentKind GetKind()
		{
			return kind;
		}

		internal void method_18(ArgumentKind value)
		{
			kind = value;
		}

		internal bool method_2()
		{
			return isArrayElement;
		}

		/// <summary>
		/// True for the value kinds (empty, number, text, logical, error), false for references and
		/// arrays.
		/// </summary>
		internal bool IsSimple()
		{
			return kind <= ArgumentKind.ErrorValue;
		}

		/// <summary>
		/// Empty.
		/// </summary>
		internal bool method_3()
		{
			return kind == ArgumentKind.Empty2;
		}

		/// <summary>
		/// An error value.
		/// </summary>
		internal bool method_4()
		{
			return kind == ArgumentKind.ErrorValue;
		}

		/// <summary>
		/// A number.
		/// </summary>
		internal bool method_5()
		{
			return kind == ArgumentKind.Number2;
		}

		/// <summary>
		/// A logical.
		/// </summary>
		internal bool method_6()
		{
			return kind == ArgumentKind.Boolean;
		}

		/// <summary>
		/// Text.
		/// </summary>
		internal bool method_9()
		{
			return kind == ArgumentKind.Name2;
		}

		internal double method_14()
		{
			return NumericValue;
		}

		internal bool method_12()
		{
			return LogicalValue;
		}

		internal CharBuffer GetText()
		{
			return struct98_0;
		}

		internal void method_39()
		{
			kind = ArgumentKind.Empty2;
		}

		/// <summary>
		/// Makes the value the number 0, as an empty cell reads in a formula.
		/// </summary>
		internal void method_56()
		{
			SetNumber(0.0);
		}

		internal void SetNumber(double value)
		{
			NumericValue = value;
			kind = ArgumentKind.Number2;
		}

		/// <summary>
		/// Sets the number; an infinity or NaN gives #NUM! (reported on the state as well), and a
		/// magnitude below the smallest normal double gives 0.
		/// </summary>
		internal void method_54(ref CalcEngine.EvalState state, double value)
		{
			double magnitude = Math.Abs(value);
			if (!(magnitude <= double.MaxValue))
			{
				method_42(ref state, ValueError.Num);
				return;
			}
			SetNumber(magnitude < 2.2250738585072014E-308 ? 0.0 : value);
		}

		/// <summary>
		/// Same rule as method_54, but the #NUM! error is only kept in this value.
		/// </summary>
		internal void method_52(double value)
		{
			double magnitude = Math.Abs(value);
			if (!(magnitude <= double.MaxValue))
			{
				method_1(ValueError.Num);
				return;
			}
			SetNumber(magnitude < 2.2250738585072014E-308 ? 0.0 : value);
		}

		/// <summary>
		/// Marks the value as a number, after NumericValue has been written directly.
		/// </summary>
		internal void method_44()
		{
			kind = ArgumentKind.Number2;
		}

		internal void method_13(bool value)
		{
			LogicalValue = value;
			kind = ArgumentKind.Boolean;
		}

		internal void method_1(ValueError value)
		{
			errorCode = (byte)value;
			kind = ArgumentKind.ErrorValue;
		}

		/// <summary>
		/// Makes the value the error and records the error on the state.
		/// </summary>
		internal void method_42(ref CalcEngine.EvalState state, ValueError value)
		{
			method_1(value);
			state.set_Error(value);
		}

		/// <summary>
		/// Makes the value the error pending on the state.
		/// </summary>
		internal void method_41(ref CalcEngine.EvalState state)
		{
			method_1(state.get_Error());
		}

		/// <summary>
		/// A logical or error code as the cell store keeps it: 255 is TRUE, 0 is FALSE, any other
		/// code is that error.
		/// </summary>
		internal void method_10(int code)
		{
			if (RunStore.IsTrueOrFalse(code))
				method_13(code != 0);
			else
				method_1((ValueError)code);
		}

		/// <summary>
		/// Same as method_10, with an error code also recorded on the state.
		/// </summary>
		internal void SetCode(ref CalcEngine.EvalState state, int code)
		{
			if (RunStore.IsTrueOrFalse(code))
				method_13(code != 0);
			else
				method_42(ref state, (ValueError)code);
		}

		/// <summary>
		/// Empties the text and makes the value text, ready for struct98_0 to be written.
		/// </summary>
		internal void method_40()
		{
			struct98_0.Clear();
			kind = ArgumentKind.Name2;
		}

		/// <summary>
		/// Marks the value as text, after struct98_0 has been written directly.
		/// </summary>
		internal void method_45()
		{
			kind = ArgumentKind.Name2;
		}

		internal void method_47(ref CharBuffer text)
		{
			struct98_0.Assign(ref text);
			kind = ArgumentKind.Name2;
		}

		internal void SetText(string text)
		{
			struct98_0.SetText(text);
			kind = ArgumentKind.Name2;
		}

		internal void AppendText(ref CharBuffer text)
		{
			struct98_0.Append(ref text);
		}

		/// <summary>
		/// Copies the value of source.
		/// </summary>
		internal void method_20(ResultSink source)
		{
			kind = source.kind;
			switch (kind)
			{
				case ArgumentKind.Number2:
					NumericValue = source.NumericValue;
					break;
				case ArgumentKind.Name2:
					struct98_0.Assign(ref source.struct98_0);
					break;
				case ArgumentKind.Boolean:
					LogicalValue = source.LogicalValue;
					break;
				case ArgumentKind.ErrorValue:
					errorCode = source.errorCode;
					break;
			}
		}

		/// <summary>
		/// Same kind and same value; text compares by its characters.
		/// </summary>
		internal bool method_23(ResultSink other)
		{
			if (kind != other.kind)
				return false;
			switch (kind)
			{
				case ArgumentKind.Number2:
					return NumericValue == other.NumericValue;
				case ArgumentKind.Name2:
					return struct98_0.Equals(ref other.struct98_0);
				case ArgumentKind.Boolean:
					return LogicalValue == other.LogicalValue;
				case ArgumentKind.ErrorValue:
					return errorCode == other.errorCode;
				default:
					return true;
			}
		}

		internal int method_24()
		{
			switch (kind)
			{
				case ArgumentKind.Number2:
					return Hashing.MixDouble((int)kind, ref NumericValue);
				case ArgumentKind.Name2:
					return Hashing.Mix2((int)kind, struct98_0.GetHash());
				case ArgumentKind.Boolean:
					return Hashing.Mix2((int)kind, LogicalValue ? 1 : 0);
				case ArgumentKind.ErrorValue:
					return Hashing.Mix2((int)kind, errorCode);
				default:
					return (int)kind;
			}
		}

		/// <summary>
		/// The kinds in flags choose what text may turn into: a plain number always, a date or time
		/// with Number, TRUE or FALSE with Logical, an error literal with ErrorKind. Text that does
		/// not turn into one of them stays text.
		/// </summary>
		internal void CoerceFromText(CalculationSettings settings, bool date1904, ValueFlags flags, int column)
		{
			if (kind != ArgumentKind.Name2)
				return;
			FormulaCursor parser = new FormulaCursor(settings, struct98_0);
			parser.SkipSpaces();
			double number = 0.0;
			if (parser.ParseNumberFlags(ref number, false, false) != FormulaCursor.NumberParseFlags.Invalid)
			{
				SetNumber(number);
				return;
			}
			int dateFlags = 0;
			if ((flags & ValueFlags.Number) != 0)
			{
				parser = new FormulaCursor(settings, struct98_0);
				parser.SkipSpaces();
				if (parser.TryParseDateTime(ref number, ref dateFlags, date1904, column) && parser.IsAtEndAfterSpaces())
				{
					SetNumber(number);
					return;
				}
			}
			if ((flags & ValueFlags.Logical) != 0)
			{
				parser = new FormulaCursor(settings, struct98_0);
				parser.SkipSpaces();
				bool logical;
				if (parser.TryParseBoolean(out logical) && parser.IsAtEndAfterSpaces())
				{
					method_13(logical);
					return;
				}
			}
			if ((flags & ValueFlags.ErrorKind) != 0)
			{
				parser = new FormulaCursor(settings, struct98_0);
				parser.SkipSpaces();
				ValueError error;
				if (parser.TryParseError(out error) && parser.IsAtEndAfterSpaces())
					method_1(error);
			}
		}

		internal void method_58(ref CalcEngine.EvalState state, ValueFlags flags)
		{
			CoerceFromText(state.GetWorkbookCalculator(), state.Uses1904Dates(), flags, state.GetEngineColumn());
		}

		/// <summary>
		/// Text is read as a number, date, logical or error (see Evaluate); other kinds stay.
		/// </summary>
		internal void method_34(ref CalcEngine.EvalState state)
		{
			if (kind == ArgumentKind.Name2)
				Evaluate(ref state);
		}

		internal double method_31(ref CalcEngine.EvalState state)
		{
			switch (kind)
			{
				case ArgumentKind.Empty2:
					return 0.0;
				case ArgumentKind.Number2:
					return NumericValue;
				case ArgumentKind.Name2:
					return state.GetNumericValue(ref struct98_0);
				case ArgumentKind.Boolean:
					return LogicalValue ? 1.0 : 0.0;
				case ArgumentKind.ErrorValue:
					state.set_Error(method_0());
					return 0.0;
				default:
					return ((ResultWriter)this).EvaluateDouble(ref state);
			}
		}

		/// <summary>
		/// Reads the value into number as a strict numeric conversion: text and logicals give 0,
		/// with #VALUE! when state.HasErrorState is set; an error gives 0 and its error.
		/// </summary>
		internal void method_30(ref CalcEngine.EvalState state, ref double number)
		{
			switch (kind)
			{
				case ArgumentKind.Number2:
					number = NumericValue;
					return;
				case ArgumentKind.Name2:
				case ArgumentKind.Boolean:
					number = 0.0;
					if (state.HasErrorState)
						state.set_Error(ValueError.Value);
					return;
				case ArgumentKind.ErrorValue:
					number = 0.0;
					state.set_Error(method_0());
					return;
				default:
					number = 0.0;
					return;
			}
		}

		internal bool method_28(ref CalcEngine.EvalState state)
		{
			switch (kind)
			{
				case ArgumentKind.Empty2:
					return false;
				case ArgumentKind.Number2:
					return NumericValue != 0.0;
				case ArgumentKind.Name2:
					return state.TryGetBool(ref struct98_0);
				case ArgumentKind.Boolean:
					return LogicalValue;
				case ArgumentKind.ErrorValue:
					state.set_Error(method_0());
					return false;
				default:
					return ((ResultWriter)this).EvaluateBoolean(ref state);
			}
		}

		/// <summary>
		/// As method_28, with defaultValue for an empty value (an omitted argument).
		/// </summary>
		internal bool method_29(ref CalcEngine.EvalState state, bool defaultValue)
		{
			if (kind == ArgumentKind.Empty2)
				return defaultValue;
			return method_28(ref state);
		}

		internal int method_25(ref CalcEngine.EvalState state)
		{
			return state.ToIntChecked(method_31(ref state));
		}

		internal int EvaluateIndexInRange(ref CalcEngine.EvalState state, int minimum, int maximum)
		{
			return state.ToIntInRange(method_31(ref state), minimum, maximum);
		}

		/// <summary>
		/// As EvaluateIndexInRange, with defaultValue for an empty value (an omitted argument).
		/// </summary>
		internal int method_27(ref CalcEngine.EvalState state, int minimum, int maximum, int defaultValue)
		{
			if (kind == ArgumentKind.Empty2)
				return defaultValue;
			return EvaluateIndexInRange(ref state, minimum, maximum);
		}

		/// <summary>
		/// Writes the value as text into text; an error leaves text empty and is set on the state.
		/// </summary>
		internal void method_32(ref CalcEngine.EvalState state, ref CharBuffer text)
		{
			switch (kind)
			{
				case ArgumentKind.Empty2:
					text.SetLength(0);
					return;
				case ArgumentKind.Number2:
					text.SetLength(0);
					text.AppendNumber(NumericValue, 15, state.GetWorkbookCalculator());
					return;
				case ArgumentKind.Name2:
					text.Assign(ref struct98_0);
					return;
				case ArgumentKind.Boolean:
					text.SetText(state.GetWorkbookCalculator().BooleanText(LogicalValue));
					return;
				case ArgumentKind.ErrorValue:
					text.SetLength(0);
					state.set_Error(method_0());
					return;
				default:
					((ResultWriter)this).WriteText(ref state, ref text);
					return;
			}
		}

		/// <summary>
		/// Writes the value into target; an empty value gives 0, and an error is also set on the
		/// state.
		/// </summary>
		internal void method_33(ref CalcEngine.EvalState state, ResultSink target)
		{
			switch (kind)
			{
				case ArgumentKind.Empty2:
					target.method_56();
					return;
				case ArgumentKind.Number2:
					target.SetNumber(NumericValue);
					return;
				case ArgumentKind.Name2:
					target.method_47(ref struct98_0);
					return;
				case ArgumentKind.Boolean:
					target.method_13(LogicalValue);
					return;
				case ArgumentKind.ErrorValue:
					target.method_42(ref state, method_0());
					return;
				default:
					((ResultWriter)this).Accept(ref state, target);
					return;
			}
		}

		/// <summary>
		/// Stores the value in a cell's result slot, or the state's error when one is pending.
		/// </summary>
		internal void method_43(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (kind > ArgumentKind.ErrorValue)
			{
				((ResultWriter)this).Evaluate(ref state, ref slot);
				return;
			}
			if (state.IsErrorFree())
			{
				switch (kind)
				{
					case ArgumentKind.Number2:
						slot.StoreNumberValue(ref state, NumericValue);
						return;
					case ArgumentKind.Name2:
						state.WriteCellResult(ref slot, ref struct98_0);
						return;
					case ArgumentKind.Boolean:
						state.WriteBoolResult(ref slot, LogicalValue);
						return;
					case ArgumentKind.ErrorValue:
						state.WriteResultOrError(ref slot, method_0());
						return;
					default:
						slot.ClearNumber(state.Book);
						return;
				}
			}
			state.WriteResult(ref slot);
		}

		/// <summary>
		/// Passes the value to the iteration under way on the state (the values of an aggregate).
		/// </summary>
		internal void method_21(ref CalcEngine.EvalState state)
		{
			switch (kind)
			{
				case ArgumentKind.Empty2:
					state.WriteEnd();
					return;
				case ArgumentKind.Number2:
					state.WriteNumber(NumericValue);
					return;
				case ArgumentKind.Name2:
					state.WriteResult(ref struct98_0);
					return;
				case ArgumentKind.Boolean:
					if (LogicalValue)
					{
						state.WriteNumber(1.0);
						return;
					}
					state.WriteEmpty();
					return;
				case ArgumentKind.ErrorValue:
					state.set_Error(method_0());
					if (state.Iteration.CountsAllValues())
						state.WriteEmpty();
					return;
			}
		}

		/// <summary>
		/// Adds the value to the state's running total, as ResultWriter.WriteResult does for a
		/// single value.
		/// </summary>
		internal void method_57(ref CalcEngine.EvalState state)
		{
			switch (kind)
			{
				case ArgumentKind.Number2:
					state.runningTotal.method_2(NumericValue);
					return;
				case ArgumentKind.Name2:
					state.runningTotal.method_2(state.GetNumericValue(ref struct98_0));
					return;
				case ArgumentKind.Boolean:
					if (LogicalValue)
						state.runningTotal.method_2(1.0);
					return;
				case ArgumentKind.ErrorValue:
					state.set_Error(method_0());
					return;
			}
		}

		/// <summary>
		/// Reads one value of a BIFF array constant: a tag byte, then 8 bytes (a number, a logical
		/// or error byte and padding, or nothing), or a string.
		/// </summary>
		internal void method_37(BiffRecordWriter reader)
		{
			switch (reader.ReadByte())
			{
				case 1:
					if (reader.TryReadDoubleClamped())
						SetNumber(reader.LastDouble);
					else
						method_1(ValueError.Num);
					return;
				case 2:
					reader.ReadRangeOperand(ref struct98_0);
					kind = ArgumentKind.Name2;
					return;
				case 4:
					method_13(reader.ReadByte() != 0);
					reader.SkipBytes(7);
					return;
				case 16:
					method_1(Worksheet2.ToValueError((ErrorCode)reader.ReadByte()));
					reader.SkipBytes(7);
					return;
				default:
					reader.SkipBytes(8);
					kind = ArgumentKind.Empty2;
					return;
			}
		}

		/// <summary>
		/// Reads the number stored at offset in the current record; an infinity or NaN gives
		/// #NUM!.
		/// </summary>
		internal void method_38(BiffRecordWriter reader, int offset)
		{
			if (reader.TryPeekDouble(offset))
				SetNumber(reader.LastDouble);
			else
				method_1(ValueError.Num);
		}

		/// <summary>
		/// Reads a number from the text of the current element.
		/// </summary>
		internal void method_36(ElementReader reader)
		{
			double value;
			if (XmlReaderWrapper.TryParseDouble(reader.ReadText(), out value))
				SetNumber(value);
			else
				method_1(ValueError.Value);
		}

		/// <summary>
		/// A plain value cannot hold an array: it takes the first element.
		/// </summary>
		public virtual void SetArray(double[,] numbers)
		{
			if (numbers.Length == 0)
			{
				method_1(ValueError.Value);
				return;
			}
			method_52(numbers[0, 0]);
		}

		/// <summary>
		/// A plain value cannot hold an array: it takes the first element.
		/// </summary>
		public virtual void SetArray(object[,] values)
		{
			if (values.Length == 0)
			{
				method_1(ValueError.Value);
				return;
			}
			object value = values[0, 0];
			if (value is double)
				method_52((double)value);
			else if (value is string)
				SetText((string)value);
			else if (value is bool)
				method_13((bool)value);
			else if (value is ValueError)
				method_1((ValueError)value);
			else if (value == null)
				method_39();
			else
				method_1(ValueError.Value);
		}
	}
}
