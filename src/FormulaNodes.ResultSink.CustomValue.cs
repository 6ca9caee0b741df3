/*
 * Converts a ResultSink's stored value to and from other forms: Evaluate parses its text through a
 * FormulaCursor as a number, a date, a boolean or an error, WriteValue renders the current kind as
 * text, and Serialize writes a tagged binary record. The error is kept in the errorCode byte that
 * SetError writes and method_0 reads.
 */
using System;

internal partial class FormulaNodes
{
	#region Class ResultSink

	internal partial class ResultSink
		: SpreadsheetGear.CustomFunctions.IValue
	{
		#region Types

		/// <summary>
		/// AllKinds is the OR of the four single bits (1 | 2 | 4 | 8 = 15), and NonNumeric is the
		/// same without Number (15 - 1 = 14).
		/// </summary>
		[Flags]
		internal enum ValueFlags : int
		{
			Number = 1,
			Text = 2,
			Logical = 4,
			ErrorKind = 8,
			AllKinds = 15,
			NonNumeric = 14,
		}

		#endregion

		#region Private/Internal Methods

		/// <summary>
		/// Tries a number, then a date or time, then a boolean, then an error. A parsed number
		/// calls method_18 at once; each of the other three calls it only when nothing but spaces
		/// follows, even though NumericValue, LogicalValue or the error byte may already hold the
		/// parsed value. Text that matches none of these sets the Value error on the state.
		/// </summary>
		internal void Evaluate(ref CalcEngine.EvalState state)
		{
			FormulaCursor parser = new FormulaCursor(state.GetWorkbookCalculator(), struct98_0);
			parser.SkipSpaces();
			if (parser.ParseNumberFlags(ref NumericValue, false, false) != FormulaCursor.NumberParseFlags.Invalid)
			{
				method_18(ArgumentKind.Number2);
				return;
			}
			int dateFlags = 0;
			if (parser.TryParseDateTime(ref NumericValue, ref dateFlags, state.Uses1904Dates(), state.GetEngineColumn()))
			{
				if (parser.IsAtEndAfterSpaces())
					method_18(ArgumentKind.Number2);
			}
			else if (parser.TryParseBoolean(out LogicalValue))
			{
				if (parser.IsAtEndAfterSpaces())
					method_18(ArgumentKind.Boolean);
			}
			else
			{
				SpreadsheetGear.ValueError valueError;
				if (parser.TryParseError(out valueError))
				{
					SetError(valueError);
					if (parser.IsAtEndAfterSpaces())
						method_18(ArgumentKind.ErrorValue);
				}
				else
					state.set_Error(SpreadsheetGear.ValueError.Value);
			}
		}

		internal void WriteTo(ref CalcEngine.EvalState state,
			ref CharBuffer result,
			bool makeDeepCopy)
		{
			WriteValue(state.GetActiveCalculator(), ref result, makeDeepCopy);
		}

		/// <summary>
		/// Numbers are written with 15 passed to AppendNumber, text is quoted only when
		/// makeDeepCopy is set, and any other kind appends nothing.
		/// </summary>
		internal void WriteValue(CalculationSettings settings,
			ref CharBuffer result,
			bool makeDeepCopy)
		{
			switch (GetKind())
			{
				case ArgumentKind.Number2:
					result.AppendNumber(NumericValue, 15, settings);
					break;

				case ArgumentKind.Name2:
					if (makeDeepCopy)
						result.AppendQuoted(ref struct98_0);
					else
						result.Append(ref struct98_0);
					break;

				case ArgumentKind.Boolean:
					result.Append(settings.BooleanText(method_12()));
					break;

				case ArgumentKind.ErrorValue:
					result.Append(settings.ErrorText(method_0()));
					break;
			}
		}

		internal void Serialize(ref ArgumentTypes.FormulaSerializer writer)
		{
			switch (GetKind())
			{
				case ArgumentKind.Number2:
					// Each value starts with a tag: 1 for a number, 2 for text, 4 for a boolean
					// and 16 for an error. Booleans and errors also add padding through
					// WriteZeros(7).
					writer.WriteByte(1);
					writer.WriteDouble(ref NumericValue);
					break;

				case ArgumentKind.Name2:
					writer.WriteByte(2);
					writer.WriteString(ref struct98_0, false);
					break;

				case ArgumentKind.Boolean:
					writer.WriteByte(4);
					writer.WriteByte(method_12() ? 1 : 0);
					writer.WriteZeros(7);
					break;

				// Every kind other than number, text or boolean lands here, so an empty value is
				// also written as an error record.
				default:
					writer.WriteByte(16);
					writer.WriteByte((int) Worksheet2.ToErrorCode(method_0()));
					writer.WriteZeros(7);
					break;
			}
		}

		internal SpreadsheetGear.ValueError method_0()
		{
			// The error is kept in one byte, so only ValueError values from 0 to 255 round-trip
			// through SetError and method_0.
			return (SpreadsheetGear.ValueError) errorCode;
		}

		internal void SetError(SpreadsheetGear.ValueError value)
		{
			errorCode = (byte) value;
		}

		#endregion
	}

	#endregion
}
