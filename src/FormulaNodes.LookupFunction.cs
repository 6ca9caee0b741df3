using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// HLOOKUP(lookup_value, table_array, row_index_num, [range_lookup]) (id 101) and
	/// VLOOKUP(lookup_value, table_array, col_index_num, [range_lookup]) (id 102): finds the
	/// value in the first row (HLOOKUP) or column (VLOOKUP) of the table and returns the cell of
	/// the same column or row index_num rows or columns into the table. range_lookup (TRUE when
	/// left out) asks for the largest value not above lookup_value in sorted data; FALSE for an
	/// exact match. An index below 1 gives #VALUE!, one past the table #REF!, no match #N/A.
	/// </summary>
	internal sealed class TableLookupFunction : VariadicFunction
	{
		internal TableLookupFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments, int functionId)
			: base(kind, FunctionFlags.flag_15, arguments, functionId)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			state.PushTwoLevels();
			ResultWriter lookupValue = state.get_Slots()[state.get_SlotIndex() - 1];
			ResultWriter table = state.CurrentNode2();
			this.arguments[0].BindTo(ref state, lookupValue);
			this.arguments[1].BindTo(ref state, table);
			int index = this.arguments[2].ReadIndex(ref state);
			bool sorted = this.ArgumentCount() < 4 || this.arguments[3].ReadBool(ref state);
			this.Lookup(ref state, lookupValue, table, index, sorted, writer);
			state.PopTwoLevels();
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			int tableIndex = state.ToIntChecked(state.get_Slots()[index + 2].EvaluateDouble(ref state));
			bool sorted = this.ArgumentCount() < 4 || state.get_Slots()[index + 3].EvaluateBoolean(ref state);
			this.Lookup(ref state, state.get_Slots()[index], state.get_Slots()[index + 1], tableIndex, sorted, sink);
		}

		/// <summary>
		/// Every argument but the table is taken cell by cell from an array.
		/// </summary>
		internal override bool AcceptsArgumentIndex(int index)
		{
			return index != 1;
		}

		private void Lookup(ref CalcEngine.EvalState state, ResultWriter lookupValue, ResultWriter table, int index, bool sorted, ResultSink target)
		{
			if (state.HasError())
				return;
			bool vertical = this.FunctionId() == 102;
			int rows = 1;
			int columns = 1;
			table.GetMaxDimensions(ref rows, ref columns);
			if (index < 1)
			{
				state.set_Error(ValueError.Value);
				return;
			}
			if (index > (vertical ? columns : rows))
			{
				state.set_Error(ValueError.Ref);
				return;
			}
			int position = state.EvaluateLookup(lookupValue, table, vertical, sorted ? 1 : 0, this.FunctionId());
			if (position < 0 || state.HasError())
				return;
			if (vertical)
				table.VisitAt(ref state, position, index - 1, target);
			else
				table.VisitAt(ref state, index - 1, position, target);
		}
	}

	/// <summary>
	/// MATCH(lookup_value, lookup_array, [match_type]): the 1-based position of the value in a
	/// single row or column. match_type 1 (the default) takes the largest value not above it in
	/// ascending data, 0 an exact match, -1 the smallest value not below it in descending data.
	/// No match, or an array of more than one row and column, gives #N/A.
	/// </summary>
	internal sealed class MatchFunction : VariadicFunction
	{
		internal MatchFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, arguments, 64)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(this.ReadDouble(ref state));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			double matchType = this.ArgumentCount() > 2 ? state.get_Slots()[index + 2].EvaluateDouble(ref state) : 1.0;
			sink.SetNumber(Match(ref state, state.get_Slots()[index], state.get_Slots()[index + 1], matchType));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			state.PushTwoLevels();
			ResultWriter lookupValue = state.get_Slots()[state.get_SlotIndex() - 1];
			ResultWriter array = state.CurrentNode2();
			this.arguments[0].BindTo(ref state, lookupValue);
			this.arguments[1].BindTo(ref state, array);
			double matchType = this.ArgumentCount() > 2 ? this.arguments[2].ReadDouble(ref state) : 1.0;
			double result = Match(ref state, lookupValue, array, matchType);
			state.PopTwoLevels();
			return result;
		}

		/// <summary>
		/// The lookup array is one whole argument; the other arguments are taken cell by cell from
		/// arrays.
		/// </summary>
		internal override bool AcceptsArgumentIndex(int index)
		{
			return index != 1;
		}

		private static double Match(ref CalcEngine.EvalState state, ResultWriter lookupValue, ResultWriter array, double matchType)
		{
			if (state.HasError())
				return 0.0;
			int rows = 1;
			int columns = 1;
			array.GetMaxDimensions(ref rows, ref columns);
			if (rows > 1 && columns > 1)
			{
				state.set_Error(ValueError.NA);
				return 0.0;
			}
			int order = matchType > 0.0 ? 1 : (matchType < 0.0 ? -1 : 0);
			int position = state.EvaluateLookup(lookupValue, array, columns == 1, order, 64);
			if (position < 0 || state.HasError())
				return 0.0;
			return position + 1;
		}
	}

	/// <summary>
	/// LOOKUP(lookup_value, lookup_vector, [result_vector]) and LOOKUP(lookup_value, array): the
	/// largest value not above lookup_value in sorted data. With a result vector the element at the
	/// same position of that vector is returned. With an array the search runs along the first
	/// column when the array has at least as many rows as columns (else the first row) and the
	/// value comes from the last column (or row). No match gives #N/A.
	/// </summary>
	internal sealed class LookupFunction : VariadicFunction
	{
		internal LookupFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments)
			: base(kind, FunctionFlags.flag_15, arguments, 28)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			int count = this.ArgumentCount();
			int first = state.get_SlotIndex() + 1;
			for (int i = 0; i < count; i++)
			{
				state.PushLevel();
				this.arguments[i].BindTo(ref state, state.CurrentNode2());
			}
			Lookup(ref state, state.get_Slots()[first], state.get_Slots()[first + 1], count > 2 ? state.get_Slots()[first + 2] : null, writer);
			state.PopLevels(count);
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			Lookup(ref state, state.get_Slots()[index], state.get_Slots()[index + 1], this.ArgumentCount() > 2 ? state.get_Slots()[index + 2] : null, sink);
		}

		/// <summary>
		/// Only the lookup value is taken cell by cell from an array.
		/// </summary>
		internal override bool AcceptsArgumentIndex(int index)
		{
			return index == 0;
		}

		private static void Lookup(ref CalcEngine.EvalState state, ResultWriter lookupValue, ResultWriter lookupArray, ResultWriter resultVector, ResultSink target)
		{
			if (state.HasError())
				return;
			int rows = 1;
			int columns = 1;
			lookupArray.GetMaxDimensions(ref rows, ref columns);
			bool vertical = rows >= columns;
			int position = state.EvaluateLookup(lookupValue, lookupArray, vertical, 1, 28);
			if (position < 0 || state.HasError())
				return;
			if (resultVector == null)
			{
				if (vertical)
					lookupArray.VisitAt(ref state, position, columns - 1, target);
				else
					lookupArray.VisitAt(ref state, rows - 1, position, target);
				return;
			}
			int resultRows = 1;
			int resultColumns = 1;
			resultVector.GetMaxDimensions(ref resultRows, ref resultColumns);
			if (resultRows > 1 && resultColumns > 1)
			{
				state.set_Error(ValueError.NA);
				return;
			}
			if (position >= resultRows * resultColumns)
			{
				state.set_Error(ValueError.NA);
				return;
			}
			if (resultColumns == 1)
				resultVector.VisitAt(ref state, position, 0, target);
			else
				resultVector.VisitAt(ref state, 0, position, target);
		}
	}

	/// <summary>
	/// SEARCH(find_text, within_text, [start_num]) (ids 82 and 206 for SEARCHB) and FIND (ids 124
	/// and 205 for FINDB): the 1-based position at which find_text first occurs in within_text at
	/// or after start_num. FIND tells case apart and takes find_text as it is; SEARCH ignores case
	/// and reads '?', '*' and '~' as wildcards. Not found, or a start outside the text, gives
	/// #VALUE!. The B forms count characters, as the other B functions here do.
	/// </summary>
	internal sealed class TextSearchFunction : VariadicFunction
	{
		internal TextSearchFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments, int functionId)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, arguments, functionId)
		{
		}

		private bool IgnoresCase()
		{
			return this.FunctionId() == 82 || this.FunctionId() == 206;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(this.ReadDouble(ref state));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			ResultWriter findText = state.get_Slots()[index];
			ResultWriter withinText = state.get_Slots()[index + 1];
			int start = this.ArgumentCount() > 2 ? state.ToIntChecked(state.get_Slots()[index + 2].EvaluateDouble(ref state)) : 1;
			findText.WriteToBuffer(ref state);
			withinText.WriteToBuffer(ref state);
			sink.SetNumber(Search(ref state, ref findText.struct98_0, ref withinText.struct98_0, start, this.IgnoresCase()));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			state.PushTwoLevels();
			ResultWriter findText = state.get_Slots()[state.get_SlotIndex() - 1];
			ResultWriter withinText = state.CurrentNode2();
			this.arguments[0].BindTo(ref state, findText);
			findText.WriteToBuffer(ref state);
			this.arguments[1].BindTo(ref state, withinText);
			withinText.WriteToBuffer(ref state);
			int start = this.ArgumentCount() > 2 ? this.arguments[2].ReadIndex(ref state) : 1;
			double result = Search(ref state, ref findText.struct98_0, ref withinText.struct98_0, start, this.IgnoresCase());
			state.PopTwoLevels();
			return result;
		}

		private static double Search(ref CalcEngine.EvalState state, ref CharBuffer findText, ref CharBuffer withinText, int start, bool ignoreCase)
		{
			if (state.HasError())
				return 0.0;
			int length = withinText.Length();
			if (start < 1 || start > Math.Max(length, 1))
			{
				state.set_Error(ValueError.Value);
				return 0.0;
			}
			int position = ignoreCase ? FindIgnoringCase(ref state, ref findText, ref withinText, start - 1) : FindExact(ref findText, ref withinText, start - 1);
			if (position < 0)
			{
				state.set_Error(ValueError.Value);
				return 0.0;
			}
			return position + 1;
		}

		private static int FindExact(ref CharBuffer findText, ref CharBuffer withinText, int start)
		{
			int findLength = findText.Length();
			int last = withinText.Length() - findLength;
			for (int position = start; position <= last; position++)
			{
				int i = 0;
				while (i < findLength && withinText.CharAt(position + i) == findText.CharAt(i))
					i++;
				if (i == findLength)
					return position;
			}
			return -1;
		}

		/// <summary>
		/// Without wildcards the culture's case-insensitive search is used on the text from the
		/// start on. With wildcards the pattern, followed by '*', is matched against the text from
		/// each position in turn.
		/// </summary>
		private static int FindIgnoringCase(ref CalcEngine.EvalState state, ref CharBuffer findText, ref CharBuffer withinText, int start)
		{
			CalculationSettings settings = state.GetWorkbookCalculator();
			CalculationSettings.CompareMode mode = default(CalculationSettings.CompareMode);
			CalculationSettings.AnalyzePattern(ref findText, ref mode);
			int length = withinText.Length();
			CharBuffer rest;
			if (CalculationSettings.IsPlainPattern(mode))
			{
				if (findText.Length() == 0)
					return start;
				withinText.Slice(out rest, start, length - start);
				int found = settings.IndexOf(ref rest, ref findText);
				return found < 0 ? -1 : found + start;
			}
			CharBuffer pattern = new CharBuffer(ref findText);
			pattern.Append('*');
			for (int position = start; position < length; position++)
			{
				withinText.Slice(out rest, position, length - position);
				if (settings.Matches(ref pattern, ref rest, mode))
					return position;
			}
			return -1;
		}
	}

	/// <summary>
	/// HYPERLINK(link_location, [friendly_name]): the value shown in the cell, which is
	/// friendly_name when given and link_location otherwise.
	/// </summary>
	internal sealed class HyperlinkFunction : VariadicFunction
	{
		internal HyperlinkFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments)
			: base(kind, FunctionFlags.Text | FunctionFlags.flag_15, arguments, 359)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			this.arguments[this.ArgumentCount() > 1 ? 1 : 0].BindTo(ref state, writer);
			writer.ApplyValueTo(ref state);
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			ResultWriter shown = state.get_Slots()[index + (this.ArgumentCount() > 1 ? 1 : 0)];
			shown.ApplyValueTo(ref state);
			if (!object.ReferenceEquals(shown, sink))
				shown.Accept(ref state, sink);
		}

		internal override void Accept(CalcEngine engine)
		{
			this.method_50(engine, FunctionFlags.Text | FunctionFlags.flag_15, this.arguments);
		}
	}

	/// <summary>
	/// OFFSET(reference, rows, cols, [height], [width]): the reference moved by rows and cols,
	/// height rows high and width columns wide (the size of reference when left out). A height or
	/// width of 0, or a result outside the sheet, gives #REF!; a reference of more than one area
	/// gives #VALUE!. Like INDIRECT it is recalculated every time. Where the formula lives does not
	/// change the result, so the mode it is built with is not kept.
	/// </summary>
	internal sealed class OffsetFunction : VariadicFunction
	{
		internal OffsetFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments, CalcMode2 mode)
			: base(kind, FunctionFlags.flag_12 | FunctionFlags.flag_3 | FunctionFlags.flag_16 | FunctionFlags.Volatile | FunctionFlags.flag_6 | FunctionFlags.flag_15 | FunctionFlags.ContextDependent, arguments, 78)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			this.arguments[0].BindTo(ref state, writer);
			this.ReadSizes(ref state, writer);
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			this.arguments[0].Emit(ref state, writer);
			this.ReadSizes(ref state, writer);
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			ResultWriter reference = state.get_Slots()[index];
			double rows = state.get_Slots()[index + 1].EvaluateDouble(ref state);
			double columns = state.get_Slots()[index + 2].EvaluateDouble(ref state);
			bool hasHeight = this.ArgumentCount() > 3;
			bool hasWidth = this.ArgumentCount() > 4;
			double height = hasHeight ? state.get_Slots()[index + 3].EvaluateDouble(ref state) : 0.0;
			double width = hasWidth ? state.get_Slots()[index + 4].EvaluateDouble(ref state) : 0.0;
			Move(ref state, reference, rows, columns, hasHeight, height, hasWidth, width);
			if (!object.ReferenceEquals(reference, sink))
				reference.Accept(ref state, sink);
		}

		internal override void Accept(CalcEngine engine)
		{
			this.method_50(engine, FunctionFlags.flag_12 | FunctionFlags.flag_3 | FunctionFlags.flag_16 | FunctionFlags.Volatile | FunctionFlags.flag_6 | FunctionFlags.flag_15 | FunctionFlags.ContextDependent, this.arguments);
		}

		private void ReadSizes(ref CalcEngine.EvalState state, ResultWriter reference)
		{
			double rows = this.arguments[1].ReadDouble(ref state);
			double columns = this.arguments[2].ReadDouble(ref state);
			bool hasHeight = this.ArgumentCount() > 3;
			bool hasWidth = this.ArgumentCount() > 4;
			double height = hasHeight ? this.arguments[3].ReadDouble(ref state) : 0.0;
			double width = hasWidth ? this.arguments[4].ReadDouble(ref state) : 0.0;
			Move(ref state, reference, rows, columns, hasHeight, height, hasWidth, width);
		}

		/// <summary>
		/// Moves the area of the reference in place. A negative height or width spans upward or
		/// to the left from the moved corner.
		/// </summary>
		private static void Move(ref CalcEngine.EvalState state, ResultWriter reference, double rows, double columns, bool hasHeight, double height, bool hasWidth, double width)
		{
			if (state.HasError())
				return;
			reference.Prepare(ref state);
			if (reference.GetKind() != ArgumentKind.SheetArea)
			{
				if (state.IsErrorFree())
					state.set_Error(ValueError.Value);
				return;
			}
			long rowCount = hasHeight ? (long)Math.Truncate(height) : reference.EndRow - reference.FirstRow + 1;
			long columnCount = hasWidth ? (long)Math.Truncate(width) : reference.ColEnd - reference.ColStart + 1;
			long top = reference.FirstRow + (long)Math.Truncate(rows);
			long left = reference.ColStart + (long)Math.Truncate(columns);
			if (rowCount < 0)
			{
				top += rowCount + 1;
				rowCount = -rowCount;
			}
			if (columnCount < 0)
			{
				left += columnCount + 1;
				columnCount = -columnCount;
			}
			long bottom = top + rowCount - 1;
			long right = left + columnCount - 1;
			if (rowCount == 0 || columnCount == 0 || top < 0 || left < 0 || bottom > SpreadsheetLimits.MaxRowIndex || right > SpreadsheetLimits.MaxColumnIndex)
			{
				state.set_Error(ValueError.Ref);
				return;
			}
			reference.Row = reference.FirstRow = (int)top;
			reference.EndRow = (int)bottom;
			reference.Column = reference.ColStart = (short)left;
			reference.ColEnd = (short)right;
		}
	}
}
