using System;
using System.Collections.Generic;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// The database functions (DCOUNT, DSUM, DAVERAGE, DMIN, DMAX, DSTDEV, DVAR, DPRODUCT,
	/// DSTDEVP, DVARP, DCOUNTA, DGET; argumentCount holds the function code).
	/// </summary>
	internal sealed partial class StatisticalAggregate
	{
		/// <summary>
		/// Works the function out over the records (the rows below the labels of database) that
		/// meet criteria, and writes the result to result. field is a label of database or a
		/// column number (from 1); DCOUNT and DCOUNTA may leave it out. criteria holds labels of
		/// database over rows of conditions: a record counts when it meets every condition of one
		/// row; text conditions match values that begin with the text. A condition under a label
		/// that is not one of database's (a computed criterion) is not worked out: its row meets
		/// no record.
		/// </summary>
		private void EvaluateWithCriteria(ref CalcEngine.EvalState state, ResultWriter database, ResultWriter field, ResultWriter criteria, ResultSink result)
		{
			database.Prepare(ref state);
			criteria.Prepare(ref state);
			if (state.HasError() || database.GetKind() == ArgumentKind.ErrorValue || criteria.GetKind() == ArgumentKind.ErrorValue)
			{
				result.method_42(ref state, state.HasError() ? state.get_Error() : (database.GetKind() == ArgumentKind.ErrorValue ? database.method_0() : criteria.method_0()));
				return;
			}
			int columns = database.ColEnd - database.ColStart + 1;
			int records = database.EndRow - database.FirstRow;
			int fieldColumn = this.FindField(ref state, database, field, columns);
			if (fieldColumn == -2 || (fieldColumn < 0 && this.argumentCount != 40 && this.argumentCount != 199))
			{
				result.method_42(ref state, ValueError.Value);
				return;
			}
			List<KeyValuePair<int, CalcEngine.CriteriaMatch>[]> conditions = this.ReadConditions(ref state, database, criteria, columns);
			ResultSink cell = new ResultSink(false);
			List<double> numbers = new List<double>();
			int count = 0;
			int found = -1;
			for (int record = 1; record <= records && state.IsErrorFree(); record++)
			{
				if (!Meets(ref state, database, record, conditions, cell))
				{
					continue;
				}
				if (fieldColumn < 0)
				{
					count++;
					continue;
				}
				database.GetOffsetCell(ref state, record, fieldColumn).method_82(ref state, cell);
				ArgumentKind kind = cell.GetKind();
				switch (this.argumentCount)
				{
				case 40:
					count += (kind == ArgumentKind.Number2) ? 1 : 0;
					break;
				case 199:
					count += (kind != ArgumentKind.Empty2) ? 1 : 0;
					break;
				case 235:
					if (found >= 0)
					{
						result.method_42(ref state, ValueError.Num);
						return;
					}
					found = record;
					break;
				default:
					if (kind == ArgumentKind.Number2)
					{
						numbers.Add(cell.method_14());
					}
					else if (kind == ArgumentKind.ErrorValue)
					{
						state.set_Error(cell.method_0());
					}
					break;
				}
			}
			if (state.HasError())
			{
				result.method_42(ref state, state.get_Error());
				return;
			}
			switch (this.argumentCount)
			{
			case 40:
			case 199:
				result.SetNumber(count);
				return;
			case 235:
				if (found < 0)
				{
					result.method_42(ref state, ValueError.Value);
				}
				else
				{
					database.GetOffsetCell(ref state, found, fieldColumn).method_82(ref state, result);
				}
				return;
			}
			this.Aggregate(ref state, numbers, result);
		}

		/// <summary>
		/// The column (from 0) of database that field names; -1 when field is left out, -2 when
		/// it names no column.
		/// </summary>
		private int FindField(ref CalcEngine.EvalState state, ResultWriter database, ResultWriter field, int columns)
		{
			field.ApplyValueTo(ref state);
			switch (field.GetKind())
			{
			case ArgumentKind.Empty2:
				return -1;
			case ArgumentKind.Number2:
			{
				double number = Math.Floor(field.method_14());
				return (number >= 1.0 && number <= columns) ? (int)number - 1 : -2;
			}
			case ArgumentKind.Name2:
			{
				ResultWriter label = new ResultWriter();
				for (int column = 0; column < columns; column++)
				{
					database.GetOffsetCell(ref state, 0, column).method_82(ref state, label);
					if (IsMatch(ref state, label, field))
					{
						return column;
					}
				}
				return -2;
			}
			}
			return -2;
		}

		/// <summary>
		/// The conditions of each row of criteria: the column of database each applies to (-1 for
		/// a label that database does not have) and the prepared condition. A row without any
		/// condition meets every record.
		/// </summary>
		private List<KeyValuePair<int, CalcEngine.CriteriaMatch>[]> ReadConditions(ref CalcEngine.EvalState state, ResultWriter database, ResultWriter criteria, int columns)
		{
			int criteriaColumns = criteria.ColEnd - criteria.ColStart + 1;
			int[] targets = new int[criteriaColumns];
			ResultWriter label = new ResultWriter();
			ResultWriter header = new ResultWriter();
			for (int column = 0; column < criteriaColumns; column++)
			{
				targets[column] = -1;
				criteria.GetOffsetCell(ref state, 0, column).method_82(ref state, label);
				if (label.GetKind() == ArgumentKind.Empty2)
				{
					continue;
				}
				label.WriteText(ref state, ref label.struct98_0);
				label.method_45();
				for (int target = 0; target < columns; target++)
				{
					database.GetOffsetCell(ref state, 0, target).method_82(ref state, header);
					if (IsMatch(ref state, header, label))
					{
						targets[column] = target;
						break;
					}
				}
			}
			List<KeyValuePair<int, CalcEngine.CriteriaMatch>[]> rows = new List<KeyValuePair<int, CalcEngine.CriteriaMatch>[]>();
			for (int row = 1; row <= criteria.EndRow - criteria.FirstRow; row++)
			{
				List<KeyValuePair<int, CalcEngine.CriteriaMatch>> conditions = new List<KeyValuePair<int, CalcEngine.CriteriaMatch>>();
				for (int column = 0; column < criteriaColumns; column++)
				{
					ResultWriter condition = new ResultWriter();
					criteria.GetOffsetCell(ref state, row, column).method_82(ref state, condition);
					if (condition.GetKind() == ArgumentKind.Empty2)
					{
						continue;
					}
					CalcEngine.CriteriaMatch match = default(CalcEngine.CriteriaMatch);
					match.Prepare(ref state, condition, true, CalculationSettings.CompareMode.Wildcards);
					conditions.Add(new KeyValuePair<int, CalcEngine.CriteriaMatch>(targets[column], match));
				}
				rows.Add(conditions.ToArray());
			}
			return rows;
		}

		/// <summary>Whether record (from 1) of database meets one row of conditions.</summary>
		private static bool Meets(ref CalcEngine.EvalState state, ResultWriter database, int record, List<KeyValuePair<int, CalcEngine.CriteriaMatch>[]> conditions, ResultSink cell)
		{
			if (conditions.Count == 0)
			{
				return true;
			}
			foreach (KeyValuePair<int, CalcEngine.CriteriaMatch>[] row in conditions)
			{
				bool meets = true;
				for (int i = 0; i < row.Length && meets; i++)
				{
					if (row[i].Key < 0)
					{
						meets = false;
						break;
					}
					database.GetOffsetCell(ref state, record, row[i].Key).method_82(ref state, cell);
					CalcEngine.CriteriaMatch match = row[i].Value;
					meets = ValueNodeBase2.Meets(ref state, ref match, cell);
				}
				if (meets)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Feeds numbers to PutNumber (two passes for the deviations, the mean in between) and
		/// writes the function's result; the caller's accumulators are kept.
		/// </summary>
		private void Aggregate(ref CalcEngine.EvalState state, List<double> numbers, ResultSink result)
		{
			IterationState saved = state.Iteration;
			state.Iteration.Pass = 0;
			state.Iteration.Count = 0;
			state.Iteration.Total = 0.0;
			state.Iteration.SecondarySum = 0.0;
			foreach (double number in numbers)
			{
				this.PutNumber(ref state, number);
			}
			bool deviations = this.argumentCount == 45 || this.argumentCount == 47 || this.argumentCount == 195 || this.argumentCount == 196;
			int count = state.Iteration.Count;
			if (deviations && count > 0)
			{
				state.Iteration.Total /= count;
				state.Iteration.Pass = 1;
				foreach (double number in numbers)
				{
					this.PutNumber(ref state, number);
				}
			}
			double total = state.Iteration.Total;
			double squares = state.Iteration.SecondarySum;
			state.Iteration = saved;
			switch (this.argumentCount)
			{
			case 42:
				if (count == 0)
				{
					result.method_42(ref state, ValueError.Div0);
				}
				else
				{
					result.method_54(ref state, total / count);
				}
				return;
			case 45:
			case 47:
			case 195:
			case 196:
			{
				int divisor = (this.argumentCount == 45 || this.argumentCount == 47) ? count - 1 : count;
				if (divisor <= 0)
				{
					result.method_42(ref state, ValueError.Div0);
					return;
				}
				double variance = squares / divisor;
				result.method_54(ref state, (this.argumentCount == 45 || this.argumentCount == 195) ? Math.Sqrt(variance) : variance);
				return;
			}
			}
			result.method_54(ref state, total);
		}
	}
}
