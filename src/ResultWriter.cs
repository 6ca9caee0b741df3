/*
 * Converts a formula argument, held as one of several kinds, into what the calculation engine asks
 * for. The kinds are a scalar, an error, a sheet cell, a sheet area, a multi-area array, a cell
 * grid or a name matrix, and the results are a number, a boolean, values pushed onto the
 * evaluation state, a filled cell or number grid, or a value written into another ResultWriter.
 * Almost every method switches on GetKind(). Sheet-backed kinds first write their bounds into the
 * state's ReferenceDepth, ArgumentCount, RowEnd and ColumnEnd fields, because the sheet calls read
 * them from there. Kinds a method cannot handle set Value, Ref or NA on the state and return 0.0
 * or false. Several methods move between a writer-owned grid or matrix and a shared one by passing
 * the paired kind to method_18.
 */
using System;
using System.Collections.Generic;

using SpreadsheetGear;

internal partial class FormulaNodes
{
	internal partial class ResultWriter : ResultSink
	{
		#region Methods

		/// <summary>
		/// Copies source's payload into this writer; which fields are copied depends on the
		/// source's kind. shareStorage matters only for CellRef and NameRef. When it is true, this
		/// writer takes the same grid or matrix object as source and passes the shared kind to
		/// method_18. When it is false, the values are copied into CellRange or NameRangeValue,
		/// reusing the existing object when there is one. Kinds with no case, such as Empty2, get
		/// only the method_18 call.
		/// </summary>
		internal void CopyFrom(ref CalcEngine.EvalState state, ResultWriter source, bool shareStorage)
		{
			ArgumentKind kind;
			// The kind is read from source and handed to method_18 before the switch, so every
			// case below follows the source's kind.
			method_18(kind = source.GetKind());
			switch (kind)
			{
			case ArgumentKind.Number2:
				NumericValue = source.method_14();
				break;

			case ArgumentKind.Name2:
				struct98_0.Assign(ref source.struct98_0);
				break;

			case ArgumentKind.Boolean:
				LogicalValue = source.method_12();
				break;

			case ArgumentKind.ErrorValue:
				method_42(ref state, source.method_0());
				break;

			// A single sheet cell needs only its position, the dirty flag and the sheet; the area
			// bounds are left as they were.
			case ArgumentKind.SheetCell:
				IsDirty = source.IsDirty;
				Row = source.Row;
				Column = source.Column;
				sheet = source.sheet;
				break;

			case ArgumentKind.SheetArea:
				IsDirty = source.IsDirty;
				Row = source.Row;
				FirstRow = source.FirstRow;
				EndRow = source.EndRow;
				Column = source.Column;
				ColStart = source.ColStart;
				ColEnd = source.ColEnd;
				sheet = source.sheet;
				break;

			// Reference-backed kinds copy Flags and ReferenceSource instead of sheet.
			case ArgumentKind.Union2:
			case ArgumentKind.Reference:
				IsDirty = source.IsDirty;
				Row = source.Row;
				FirstRow = source.FirstRow;
				EndRow = source.EndRow;
				Column = source.Column;
				ColStart = source.ColStart;
				ColEnd = source.ColEnd;
				Flags = source.Flags;
				ReferenceSource = source.ReferenceSource;
				break;

			case ArgumentKind.Array2:
			case ArgumentKind.ArrayArea:
				IsDirty = source.IsDirty;
				Row = source.Row;
				FirstRow = source.FirstRow;
				EndRow = source.EndRow;
				Column = source.Column;
				ColStart = source.ColStart;
				ColEnd = source.ColEnd;
				areaIndex = source.areaIndex;
				AreaCount = source.AreaCount;
				// ArrayArea keeps one more element than AreaCount; EvaluateIntoResult reads
				// struct96_0[AreaCount] for it. With AreaCount 3, ArrayArea copies 4 elements and
				// Array2 copies 3.
				int count = AreaCount + (GetKind() == ArgumentKind.ArrayArea ? 1 : 0);
				// The existing array is reused when it is long enough, so elements past count may
				// still hold values from earlier use.
				if (struct96_0 == null || count > struct96_0.Length)
					struct96_0 = new CellRange[count];

				ArrayUtil.CopyElements(source.struct96_0, struct96_0, count);
				sheet = source.sheet;
				break;

			case ArgumentKind.CellRef:
				if (shareStorage) 
				{
					// With shared storage, Cells refers to the source's grid object itself, so
					// later changes to that grid are seen through both writers.
					Cells = source.GetSecondVector();
					method_18(ArgumentKind.CellRangeRef);
				} 
				else 
				{
					if (CellRange != null)
						CellRange.CopyFrom(source.GetSecondVector());
					else 
						CellRange = new ArrayResult(source.GetSecondVector());
				}
				break;

			// The shared-grid kind always takes the source's grid reference, whatever shareStorage
			// says.
			case ArgumentKind.CellRangeRef:
				Cells = source.GetFirstVector();
				break;

			case ArgumentKind.NameRef:
				Matrix2 matrix = source.GetSecondMatrix();
				if (shareStorage) 
				{
					NameValue = matrix;
					method_18(ArgumentKind.NameRangeRef);
				} 
				else 
				{
					if (NameRangeValue != null)
					{
						// The owned matrix is sized to the source's rows and columns before its
						// values are copied.
						NameRangeValue.Allocate(matrix.Rows, matrix.Columns);
						NameRangeValue.CopyFrom(matrix);
					}
					else 
						NameRangeValue = new Matrix2(matrix);
				}
				break;

			case ArgumentKind.NameRangeRef:
				NameValue = source.GetFirstMatrix();
				break;
			}
		}

		/// <summary>
		/// Only ErrorValue, SheetCell and SheetArea give a value here; every other kind sets a
		/// Value error and returns 0.0. The SheetCell result is whatever GetRunLength returns for
		/// the resolved cell.
		/// </summary>
		internal double EvaluateNumber(ref CalcEngine.EvalState state)
		{
			switch (GetKind()) 
			{
			case ArgumentKind.ErrorValue:
				state.set_Error(method_0());
				return 0.0;

			case ArgumentKind.SheetCell:
				return ResolveCell(ref state).GetRunLength(ref state);

			case ArgumentKind.SheetArea:
				LoadBounds(ref state);
				return sheet.EvaluateNumber(ref state);
			}

			state.set_Error(ValueError.Value);
			return 0.0;
		}

		internal void EvaluateToState(ref CalcEngine.EvalState state)
		{
			// The mark is taken before anything is pushed. On success, SortFrom(mark) can then
			// refer back to exactly what this argument added.
			int mark = state.Iteration.ValueCount();
			ArgumentKind kind = GetKind();
			if (kind == ArgumentKind.SheetArea)
			{
				LoadBounds(ref state);
				// The area is built from the bounds LoadBounds has just written into the state,
				// which are FirstRow, ColStart, EndRow and ColEnd.
				CellRange area = new CellRange(state.ReferenceDepth, state.ArgumentCount, state.RowEnd, state.ColumnEnd);
				// If TryReuseArea returns true the area has been handled by the iteration state, and
				// the direct sheet read below is skipped.
				if (state.Iteration.TryReuseArea(ref state, IterationState.IterationMode.Array, sheet, ref area))
					return; 

				sheet.EvaluateToState(ref state);
				// Only an error-free read is sorted and remembered, so a failed read is never
				// stored for reuse.
				if (state.IsErrorFree())
				{
					state.Iteration.SortFrom(mark);
					state.Iteration.RememberArea(ref state, IterationState.IterationMode.Array, sheet, ref area, mark);
				}
				return;
			}

			// Every kind other than SheetArea starts a fresh iteration and pushes its values
			// directly.
			state.Iteration.Begin();
			PushToState(ref state);
			if (state.IsErrorFree())
				state.Iteration.SortFrom(mark);
		}

		/// <summary>
		/// Pushes this argument's values onto the state. Empty2 writes an end marker and Boolean
		/// writes 1.0 or 0.0. ErrorValue sets the error, and writes an empty slot only when the
		/// iteration counts all values. Kinds with no case push nothing.
		/// </summary>
		internal void PushToState(ref CalcEngine.EvalState state)
		{
			switch (GetKind())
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
				// TRUE is written as the number 1.0, while FALSE is written as the number 0.0.
				if (LogicalValue)
				{
					state.WriteNumber(1.0);
					return;
				}
				state.WriteNumber(0.0);
				return;
			case ArgumentKind.ErrorValue:
				state.set_Error(method_0());
				// The empty slot keeps the count of values in step with the number of arguments
				// when the iteration counts every value.
				if (state.Iteration.CountsAllValues())
					state.WriteEmpty();
				return;
			case ArgumentKind.SheetCell:
				ResolveCell(ref state).ApplyDirect(ref state);
				return;
			case ArgumentKind.SheetArea:
				LoadBounds(ref state);
				sheet.EvaluateToState(ref state);
				return;
			case ArgumentKind.Union2:
			case ArgumentKind.Reference:
				LoadBounds(ref state);
				ReferenceSource.method_31(ref state);
				return;
			case ArgumentKind.Array2:
			case ArgumentKind.ArrayArea:
				// Each area's bounds are loaded into the state before its sheet read, because the
				// sheet reads them from the state. Unlike ApplyOperation, the loop goes on after
				// an error. For ArrayArea, the extra element at AreaCount is not pushed.
				for (int i = 0; i < AreaCount; i++)
				{
					state.ReferenceDepth = struct96_0[i].Top();
					state.ArgumentCount = struct96_0[i].FirstColumn();
					state.RowEnd = struct96_0[i].Bottom();
					state.ColumnEnd = struct96_0[i].LastColumn();
					sheet.EvaluateToState(ref state);
				}
				return;
			case ArgumentKind.CellRef:
				CellRange.PushValues(ref state);
				return;
			case ArgumentKind.CellRangeRef:
				Cells.PushValues(ref state);
				return;
			case ArgumentKind.NameRef:
				state.WriteArray(NameRangeValue.Data, NameRangeValue.ElementCount);
				return;
			case ArgumentKind.NameRangeRef:
				state.WriteArray(NameValue.Data, NameValue.ElementCount);
				return;
			}
		}

		/// <summary>
		/// Runs an aggregate over the argument's cells. A SheetArea is handled in one ApplyToRange
		/// call over its bounds. Any other kind runs one call for each element of struct96_0 up to
		/// AreaCount.
		/// </summary>
		internal void ApplyOperation(ref CalcEngine.EvalState state, AggregateFunction function, AggregateFunction.AggregateKind kind, bool flag)
		{
			Worksheet2 worksheet = (Worksheet2)sheet;
			if (GetKind() == ArgumentKind.SheetArea)
			{
				LoadBounds(ref state);
				worksheet.ApplyToRange(ref state, function, kind, flag);
				return;
			}

			for (int i = 0; i < AreaCount; i++)
			{
				state.ReferenceDepth = struct96_0[i].Top();
				state.ArgumentCount = struct96_0[i].FirstColumn();
				state.RowEnd = struct96_0[i].Bottom();
				state.ColumnEnd = struct96_0[i].LastColumn();
				worksheet.ApplyToRange(ref state, function, kind, flag);
				// The loop stops after the first area that leaves an error on the state, so later
				// areas are not aggregated.
				if (state.HasError())
					break;
			}
		}

		/// <summary>
		/// Positions the state's cursor at Row within the runs of column Column.
		/// </summary>
		internal RunStore ResolveCell(ref CalcEngine.EvalState state)
		{
			return state.Cursor.WithPosition(sheet.GetColumnRuns(Column), Row);
		}

		/// <summary>
		/// The Union2 kind resolves to a Ref error in every method that reads a single value
		/// through this.
		/// </summary>
		internal RunStore ResolveErrorReference(ref CalcEngine.EvalState state)
		{
			return WorksheetBase.SetError(ref state, ValueError.Ref);
		}

		/// <summary>
		/// Picks one cell from the area. Outside iteration it uses implicit intersection with the
		/// formula's own position: RowBase() is tested against the row bounds and CurrentRow()
		/// against the column bounds. Within the area's rows, the column is taken if it falls
		/// inside, or else the single column if there is one. Otherwise a single-row area is
		/// matched by column, and a one-cell area is always matched. Any other case gives a Value
		/// error.
		/// </summary>
		internal RunStore ResolveRange(ref CalcEngine.EvalState state) 
		{
			int rowBase;
			int currentRow;
			if (!state.get_IsIterating()) 
			{
				rowBase = state.RowBase();
				currentRow = state.CurrentRow();
				// Example: rows 5–9 and column 3 only, with RowBase 7 and CurrentRow 10. Row 7 is
				// inside and 10 is outside, but ColStart equals ColEnd, so the result is cell (7,
				// 3). With two columns the same inputs fall through to the Value error, because
				// the else-if branches below are never tried once the row test passes.
				if (rowBase >= FirstRow && rowBase <= EndRow) 
				{
					if (currentRow >= ColStart && currentRow <= ColEnd) 
					{
						return state.Cursor.WithPosition(sheet.GetColumnRuns(currentRow), rowBase);
					}
					if (ColStart == ColEnd) 
					{
						return state.Cursor.WithPosition(sheet.GetColumnRuns(ColStart), rowBase);
					}
				} 
				else if (currentRow >= ColStart && currentRow <= ColEnd) 
				{
					if (FirstRow == EndRow) 
					{
						return state.Cursor.WithPosition(sheet.GetColumnRuns(currentRow), FirstRow);
					}
				} 
				else if (FirstRow == EndRow && ColStart == ColEnd) 
				{
					return state.Cursor.WithPosition(sheet.GetColumnRuns(ColStart), FirstRow);
				}
				return WorksheetBase.SetError(ref state, ValueError.Value);
			}
			// During iteration the cell comes from offsets held in the state, and a single row or
			// column is repeated for every offset. Only the upper bounds are checked. Example:
			// rows 2–4 and ParseDepth 3 give row 5, which is past EndRow, so the result is NA and
			// the iteration count goes up.
			int row = (FirstRow == EndRow) ? FirstRow : (FirstRow + state.ParseDepth);
			int column = (ColStart == ColEnd) ? ColStart : (ColStart + state.ColumnCursor);
			if (row <= EndRow && column <= ColEnd) 
			{
				return state.Cursor.WithPosition(sheet.GetColumnRuns(column), row);
			}
			state.IncrementIterations();
			return WorksheetBase.SetError(ref state, ValueError.NA);
		}

		internal int CountRectangleCells()
		{
			return sheet.CountCells(FirstRow, ColStart, EndRow, ColEnd);
		}

		/// <summary>
		/// offset counts from FirstRow, and the count spans ColStart to ColEnd on that one row.
		/// FirstRow 10 with offset 2 counts row 12.
		/// </summary>
		internal int CountRowCells(int offset)
		{
			offset += FirstRow;
			return sheet.CountCells(offset, ColStart, offset, ColEnd);
		}

		/// <summary>
		/// Both offsets count from the top-left cell and are not checked against EndRow or ColEnd.
		/// </summary>
		internal RunStore GetOffsetCell(ref CalcEngine.EvalState state, int rowOffset, int columnOffset)
		{
			return state.Cursor.WithPosition(sheet.GetColumnRuns(ColStart + columnOffset), FirstRow + rowOffset);
		}

		internal int FindNextBlankRow(ref CalcEngine.EvalState state, int rowOffset, int columnOffset) 
		{
			// The search starts on the row after FirstRow + rowOffset, and the result is turned
			// back into an offset less one. With FirstRow 10 and rowOffset 0, the search starts at
			// 11; a blank row found at 15 gives 15 − 10 − 1 = 4.
			return sheet.NextBlankRow(FirstRow + rowOffset + 1, ColStart + columnOffset) - FirstRow - 1;
		}

		internal int FindNextChangedColumn(int offset)
		{
			// The scan stops at ColEnd or at the sheet's last column, whichever comes first.
			int last = Math.Min(sheet.GetColumnCount() - 1, ColEnd);
			for (int index = ColStart + offset + 1; index <= last; index++)
			{
				// The first column whose runs extend past FirstRow is returned as an offset from
				// ColStart. With ColStart 4 and column 6 as the first match, the result is 2. If
				// no column matches, the result is SpreadsheetLimits.ColumnBoundary.
				if (FirstRow < sheet.GetColumnRuns(index).Length())
					return index - ColStart;
			}
			return SpreadsheetLimits.ColumnBoundary;
		}

		internal ArrayResult GetOrCreateRange(int rows, int columns) 
		{
			// CellRange is reused and resized only when it is set and IsSecondVector() is false.
			// Otherwise a new grid is returned without being stored on this writer.
			if (CellRange != null && !IsSecondVector()) 
			{
				if (rows != CellRange.Rows() || columns != CellRange.Columns())
					CellRange.Resize(rows, columns);
				return CellRange;
			}
			return new ArrayResult(rows, columns);
		}

		/// <summary>
		/// Numbers and name-matrix reads are true when they are not zero. SheetArea uses the
		/// implicit intersection of ResolveRange. CellRef and CellRangeRef take the cell that
		/// state.ResolveCell picks and give NA when there is none. Reference gives Ref, and kinds
		/// with no case give Value.
		/// </summary>
		internal bool EvaluateBoolean(ref CalcEngine.EvalState state)
		{
			switch (GetKind()) 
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

				case ArgumentKind.SheetCell:
					return ResolveCell(ref state).method_76(ref state);

				case ArgumentKind.Union2:
					return ResolveErrorReference(ref state).method_76(ref state);

				case ArgumentKind.SheetArea:
					return ResolveRange(ref state).method_76(ref state);

				case ArgumentKind.Reference:
					state.set_Error(ValueError.Ref);
					return false;

				case ArgumentKind.CellRef:
					ResultSink cell = state.ResolveCell(CellRange);
					if (cell != null)
						return cell.method_28(ref state);

					state.set_Error(ValueError.NA);
					return false;

				case ArgumentKind.CellRangeRef:
					ResultSink rangeCell = state.ResolveCell(Cells);
					if (rangeCell != null)
						return rangeCell.method_28(ref state);
					state.set_Error(ValueError.NA);
					return false;

				case ArgumentKind.NameRef:
					return state.ReadArrayNumber(NameRangeValue) != 0.0;

				case ArgumentKind.NameRangeRef:
					return state.ReadArrayNumber(NameValue) != 0.0;
			}
			state.set_Error(ValueError.Value);
			return false;
		}

		/// <summary>
		/// hasSeveralAreas is set only for the array kinds. isTwoDimensional is true when some
		/// area, or the grid or matrix, has more than one row and more than one column. SheetCell,
		/// scalar and error kinds leave both flags false.
		/// </summary>
		internal void GetDimensionFlags(ref CalcEngine.EvalState state, out bool hasSeveralAreas, out bool isTwoDimensional) 
		{
			hasSeveralAreas = false;
			isTwoDimensional = false;
			int rows;
			int columns;
			switch (GetKind()) 
			{
				case ArgumentKind.SheetArea:
				case ArgumentKind.Reference:
					isTwoDimensional = GetWidth() > 1 && GetRowCount() > 1;
					return;

				case ArgumentKind.Array2:
				case ArgumentKind.ArrayArea:
					hasSeveralAreas = (AreaCount > 1);
					for (int i = 0; i < AreaCount; i++) 
					{
						if (struct96_0[i].RowCount() > 1 && struct96_0[i].ColumnCount() > 1) 
						{
							isTwoDimensional = true;
							return;
						}
					}
					return;

				case ArgumentKind.CellRef:
				case ArgumentKind.CellRangeRef:
				case ArgumentKind.NameRef:
				case ArgumentKind.NameRangeRef:
					// rows and columns start at zero and are passed by ref to GetMaxDimensions to
					// be filled in.
					rows = 0;
					columns = 0;
					GetMaxDimensions(ref rows, ref columns);
					isTwoDimensional = (rows > 1 && columns > 1);
					return;
			}
		}

		/// <summary>
		/// Fills one RangeArea per area, and limit caps the total number of cells across all of
		/// them. Only Array2 uses AreaCount as the number of areas; every other kind, ArrayArea
		/// included, fills a single area. CellRange and the kind are changed during each pass and
		/// put back at its end.
		/// </summary>
		internal void FillArrayCells(ref CalcEngine.EvalState state, RangeArea.AreaCollection areas, bool flag, int limit) 
		{
			ArgumentKind kind = GetKind();
			ArrayResult saved = CellRange;
			int areaTotal = (kind == ArgumentKind.Array2) ? AreaCount : 1;
			areas.SetAreaCount(areaTotal);
			List<RangeArea> list = areas.Areas();
			int filled = 0;
			for (int i = 0; i < areaTotal; i++) 
			{
				if (filled >= limit)
					break;
				RangeArea item = list[i];
				item.ClearSheet();
				// CellRange points at the area's own grid during the pass, so the fill calls below
				// write into that area. It is restored from saved at the end of the pass.
				CellRange = item.Range();
				CellRange element;
				switch (GetKind()) 
				{
					case ArgumentKind.SheetCell:
						state.ReferenceDepth = state.RowEnd = Row;
						state.ArgumentCount = state.ColumnEnd = Column;
						sheet.FillArrayCells(ref state, this, item, flag);
						break;

					case ArgumentKind.SheetArea:
						LoadBounds(ref state);
						sheet.FillArrayCells(ref state, this, item, flag);
						break;

					// Scalar, name and grid kinds build their value through PrepareValue without
					// combining areas.
					default:
						PrepareValue(ref state, false);
						break;

					case ArgumentKind.Array2:
					case ArgumentKind.ArrayArea:
						GetElement(out element, i);
						state.ReferenceDepth = element.Top();
						state.RowEnd = element.Bottom();
						state.ArgumentCount = element.FirstColumn();
						state.ColumnEnd = element.LastColumn();
						sheet.FillArrayCells(ref state, this, item, flag);
						break;

					case ArgumentKind.CellRef:
						// For CellRef, the writer's own grid, kept in saved, is copied into the
						// area's grid.
						CellRange.CopyFrom(saved);
						break;
				}
				// When method_4() is true, the area collapses to a single cell holding method_0(),
				// and its sheet is cleared again.
				if (method_4()) 
				{
					CellRange.Resize(1, 1);
					CellRange.GetCell(0).method_1(method_0());
					item.ClearSheet();
				}
				// Trimming example: limit 10 and filled 4, with a 5×3 range. Since 4 + 15 > 10 and
				// rows ≥ columns, rows becomes (10 − 4) / 3 = 2, so the range is compacted to 2×3
				// = 6 cells. Integer division can give 0 when fewer cells remain than the fixed
				// side.
				if (filled + CellRange.Count() > limit)
				{
					int rows = CellRange.Rows();
					int columns = CellRange.Columns();
					if (rows >= columns)
					{
						rows = (limit - filled)/columns;
					}
					else
					{
						columns = (limit - filled)/rows;
					}
					CellRange.CompactRange(0, 0, rows, columns);
					// Every later area is emptied, and i moves past areaTotal, so the outer loop
					// ends after this pass.
					while ((i = i + 1) < areaTotal)
					{
						list[i].Range().Resize(0, 0);
					}
				}
				filled += CellRange.Count();
				// The kind captured at entry goes back to method_18 after each pass. PrepareValue
				// can pass a different kind to it, for example CellRef for a CellRangeRef.
				method_18(kind);
				CellRange = saved;
			}
			areas.Index(filled);
		}

		/// <summary>
		/// Leaves the argument as CellRangeRef with Cells referring to CellRange. An argument that
		/// is already CellRangeRef is left alone. Other kinds are first prepared as a cell grid,
		/// and they change only when GetKind() reports CellRef afterwards.
		/// </summary>
		internal void SaveCurrentRange(ref CalcEngine.EvalState state, bool flag) 
		{
			ArgumentKind kind = GetKind();
			if (kind != ArgumentKind.CellRef) 
			{
				if (kind == ArgumentKind.CellRangeRef)
					return;
				
				PrepareValue(ref state, flag);
				if (GetKind() == ArgumentKind.CellRef) 
				{
					Cells = CellRange;
					method_18(ArgumentKind.CellRangeRef);
				}
				return;
			}
			Cells = CellRange;
			method_18(ArgumentKind.CellRangeRef);
		}

		/// <summary>
		/// Makes NameValue refer to the owned matrix NameRangeValue, without changing the kind.
		/// Kinds other than NameRef and NameRangeRef first go through the strict PrepareAssignment.
		/// </summary>
		internal void SaveCurrentCell(ref CalcEngine.EvalState state) 
		{
			ArgumentKind kind = GetKind();
			if (kind != ArgumentKind.NameRef) 
			{
				if (kind == ArgumentKind.NameRangeRef)
					return;
				
				PrepareAssignment(ref state);
				NameValue = NameRangeValue;
				return;
			}
			NameValue = NameRangeValue;
		}

		/// <summary>
		/// Builds a cell grid from the argument through EnsureCellGrid. Scalar and single-cell
		/// kinds become a 1×1 grid. Array2 is handled only when combineAreas is set and its areas
		/// can be joined; ArrayArea and any Array2 that cannot be joined end in a Value error.
		/// CellRef is already a grid and is left unchanged.
		/// </summary>
		internal void PrepareValue(ref CalcEngine.EvalState state, bool combineAreas) 
		{
			switch (GetKind())
			{
				case ArgumentKind.Empty2:
					EnsureCellGrid(1, 1).GetCell(0, 0).method_39();
					return;

				case ArgumentKind.Number2:
					EnsureCellGrid(1, 1).GetCell(0, 0).SetNumber(NumericValue);
					return;

				case ArgumentKind.Name2:
					EnsureCellGrid(1, 1).GetCell(0, 0).method_47(ref struct98_0);
					return;

				case ArgumentKind.Boolean:
					EnsureCellGrid(1, 1).GetCell(0, 0).method_13(LogicalValue);
					return;

				case ArgumentKind.ErrorValue:
					state.set_Error(method_0());
					return;

				case ArgumentKind.SheetCell:
					RunStore cellStore = ResolveCell(ref state);
					ResultSink cellTarget = EnsureCellGrid(1, 1).GetCell(0, 0);
					cellStore.method_82(ref state, cellTarget);
					return;

				case ArgumentKind.Union2:
					RunStore errorStore = ResolveErrorReference(ref state);
					ResultSink errorTarget = EnsureCellGrid(1, 1).GetCell(0, 0);
					errorStore.method_82(ref state, errorTarget);
					return;

				case ArgumentKind.SheetArea:
					LoadBounds(ref state);
					sheet.PrepareValue(ref state, this);
					return;

				case ArgumentKind.Reference:
					LoadBounds(ref state);
					ReferenceSource.method_36(ref state, this);
					return;

				case ArgumentKind.Array2:
					if (combineAreas)
					{
						int rows = struct96_0[0].RowCount();
						int columns = struct96_0[0].ColumnCount();
						// Joining needs a first area with at most two rows or two columns. Areas
						// are stacked vertically when rows ≥ columns, and then each area must have
						// the same column count; otherwise they are placed side by side with the
						// same row count. Example: 3×1 and 2×1 become a 5×1 grid, with the second
						// area read at row offset 3. A 3×1 followed by a 2×2 does not match and
						// gives a Value error.
						if (rows <= 2 || columns <= 2)
						{
							bool stacked = rows >= columns;
							int total = stacked ? rows : columns;
							bool matches = true;
							// The loop condition includes matches, so the scan stops at the first
							// area whose size differs.
							for (int i = 1; i < AreaCount && matches; i++)
							{
								if (stacked)
								{
									total += struct96_0[i].RowCount();
									matches = columns == struct96_0[i].ColumnCount();
								}
								else
								{
									total += struct96_0[i].ColumnCount();
									matches = rows == struct96_0[i].RowCount();
								}
							}

							if (matches)
							{
								if (stacked)
									EnsureCellGrid(total, columns);
								else 
									EnsureCellGrid(rows, total);
								
								int rowOffset = 0;
								int columnOffset = 0;
								for (int j = 0; j < AreaCount; j++)
								{
									state.ReferenceDepth = struct96_0[j].Top();
									state.RowEnd = struct96_0[j].Bottom();
									// rows and columns are reused to hold this area's size so the
									// offset can move past it.
									rows = state.RowEnd - state.ReferenceDepth + 1;
									state.ArgumentCount = struct96_0[j].FirstColumn();
									state.ColumnEnd = struct96_0[j].LastColumn();
									columns = state.ColumnEnd - state.ArgumentCount + 1;
									sheet.ReadArrayValues(ref state, CellRange, rowOffset, columnOffset);
									if (stacked) 
										rowOffset += rows;
									else 
										columnOffset += columns;
								}
								return;
							}
						}
					}
					break;

				case ArgumentKind.CellRef:
					return;

				case ArgumentKind.CellRangeRef:
					// The cells are copied into the owned grid unless Cells already is that grid.
					// In both cases CellRef is then passed to method_18.
					if (Cells != CellRange)
						EnsureCellGrid(Cells.Rows(), Cells.Columns()).CopyFrom(Cells);
					method_18(ArgumentKind.CellRef);
					return;

				case ArgumentKind.NameRef:
					EnsureCellGrid(NameRangeValue.Rows, NameRangeValue.Columns).SetValues(ref state, NameRangeValue);
					return;

				case ArgumentKind.NameRangeRef:
					EnsureCellGrid(NameValue.Rows, NameValue.Columns).SetValues(ref state, NameValue);
					return;
			}
			method_42(ref state, ValueError.Value);
		}

		internal void PrepareAssignment(ref CalcEngine.EvalState state) 
		{
			PrepareAssignmentMode(ref state, true);
		}

		/// <summary>
		/// Builds a number grid through EnsureNumberGrid. strict is held in state.HasErrorState
		/// while the cases run, so the sheet and cell reads below see it. Empty2, Name2 and Boolean
		/// give a Value error when strict and 0.0 otherwise. NameRef is left as it is.
		/// </summary>
		internal void PrepareAssignmentMode(ref CalcEngine.EvalState state, bool strict) 
		{
			bool saved = state.HasErrorState;
			state.HasErrorState = strict;
			switch (GetKind()) 
			{
				case ArgumentKind.Number2:
					EnsureNumberGrid(1, 1).method_2(0, 0, NumericValue);
					break;
				case ArgumentKind.Empty2:
				case ArgumentKind.Name2:
				case ArgumentKind.Boolean:
					if (strict)
						method_42(ref state, ValueError.Value);
					else
						EnsureNumberGrid(1, 1).method_2(0, 0, 0.0);
					break;

				case ArgumentKind.ErrorValue:
					state.set_Error(method_0());
					break;
				case ArgumentKind.SheetCell:
					ResolveCell(ref state).FillSingleDouble(ref state, EnsureNumberGrid(1, 1).Data, 0);
					break;
				case ArgumentKind.Union2:
					ResolveErrorReference(ref state).FillSingleDouble(ref state, EnsureNumberGrid(1, 1).Data, 0);
					break;

				case ArgumentKind.SheetArea:
					LoadBounds(ref state);
					// The grid matches the area. Rows 2–4 and columns 1–1 give a 3×1 grid.
					sheet.FillNumberGrid(ref state, EnsureNumberGrid(EndRow - FirstRow + 1, ColEnd - ColStart + 1));
					break;

				case ArgumentKind.Reference:
					LoadBounds(ref state);
					ReferenceSource.method_34(ref state, EnsureNumberGrid(EndRow - FirstRow + 1, ColEnd - ColStart + 1));
					break;

				default:
					method_42(ref state, ValueError.Value);
					break;

				case ArgumentKind.CellRef:
					CellRange.SetDoubles(ref state, EnsureNumberGrid(CellRange.Rows(), CellRange.Columns()));
					break;

				case ArgumentKind.CellRangeRef:
					Cells.SetDoubles(ref state, EnsureNumberGrid(Cells.Rows(), Cells.Columns()));
					break;

				case ArgumentKind.NameRef:
					break;

				case ArgumentKind.NameRangeRef:
					// NameValue is copied into the owned grid unless it already is that grid; in
					// that case only NameRef is passed to method_18.
					if (NameValue != NameRangeValue)
						EnsureNumberGrid(NameValue.Rows, NameValue.Columns).CopyFrom(NameValue);
					else
						method_18(ArgumentKind.NameRef);
					break;
			}
			// The caller's HasErrorState is put back after every case of the switch.
			state.HasErrorState = saved;
		}

		/// <summary>
		/// Follows the same cases as EvaluateBoolean but returns the number itself. Empty2 gives
		/// 0.0, and Boolean gives 1.0 or 0.0.
		/// </summary>
		internal double EvaluateDouble(ref CalcEngine.EvalState state) 
		{
			switch (GetKind()) 
			{
				case ArgumentKind.Empty2:
					return 0.0;

				case ArgumentKind.Number2:
					return NumericValue;

				case ArgumentKind.Name2:
					return state.GetNumericValue(ref struct98_0);

				case ArgumentKind.Boolean:
					if (LogicalValue)
						return 1.0;
					return 0.0;

				case ArgumentKind.ErrorValue:
					state.set_Error(method_0());
					return 0.0;

				case ArgumentKind.SheetCell:
					return ResolveCell(ref state).ReadNumber(ref state);

				case ArgumentKind.Union2:
					return ResolveErrorReference(ref state).ReadNumber(ref state);

				case ArgumentKind.SheetArea:
					return ResolveRange(ref state).ReadNumber(ref state);

				case ArgumentKind.Reference:
					state.set_Error(ValueError.Ref);
					return 0.0;

				default:
					state.set_Error(ValueError.Value);
					return 0.0;

				case ArgumentKind.CellRef:
					ResultSink cell = state.ResolveCell(CellRange);
					if (cell != null)
						return cell.method_31(ref state);

					state.set_Error(ValueError.NA);
					return 0.0;

				case ArgumentKind.CellRangeRef:
					ResultSink rangeCell = state.ResolveCell(Cells);
					if (rangeCell != null)
						return rangeCell.method_31(ref state);
					state.set_Error(ValueError.NA);
					return 0.0;

				case ArgumentKind.NameRef:
					return state.ReadArrayNumber(NameRangeValue);

				case ArgumentKind.NameRangeRef:
					return state.ReadArrayNumber(NameValue);
			}
		}

		/// <summary>
		/// Must run before any sheet call that reads bounds from the state. ReferenceDepth takes
		/// FirstRow and ArgumentCount takes ColStart.
		/// </summary>
		internal void LoadBounds(ref CalcEngine.EvalState state)
		{
			state.ReferenceDepth = FirstRow;
			state.ArgumentCount = ColStart;
			state.RowEnd = EndRow;
			state.ColumnEnd = ColEnd;
		}

		/// <summary>
		/// Only SheetArea yields a sheet, with its bounds loaded as LoadBounds does. Every other
		/// kind gives null and a Value error.
		/// </summary>
		internal void TryGetSheet(ref CalcEngine.EvalState state, out WorksheetBase result) 
		{
			if (GetKind() == ArgumentKind.SheetArea) 
			{
				state.ReferenceDepth = FirstRow;
				state.ArgumentCount = ColStart;
				state.RowEnd = EndRow;
				state.ColumnEnd = ColEnd;
				result = sheet;
				return;
			}
			state.set_Error(ValueError.Value);
			result = null;
		}

		/// <summary>
		/// index is used only by the array kinds. SheetArea and Reference return their single
		/// bounds, and other kinds return a default CellRange.
		/// </summary>
		internal void GetElement(out CellRange element, int index) 
		{
			switch (GetKind()) 
			{
				default:
					element = default(CellRange);
					return;
				case ArgumentKind.SheetArea:
				case ArgumentKind.Reference:
					element = new CellRange(FirstRow, ColStart, EndRow, ColEnd);
					return;
				case ArgumentKind.Array2:
				case ArgumentKind.ArrayArea:
					element = struct96_0[index];
					return;
			}
		}

		/// <summary>
		/// Resolves the argument's value into this writer itself. SheetArea uses implicit
		/// intersection, and the name kinds store a number read from their matrix. Kinds with no
		/// case, such as the scalars, are left as they are.
		/// </summary>
		internal void ApplyValueTo(ref CalcEngine.EvalState state) 
		{
			switch (GetKind()) 
			{
				default:
					return;
				case ArgumentKind.SheetCell:
					ResolveCell(ref state).method_82(ref state, this);
					return;
				case ArgumentKind.Union2:
					ResolveErrorReference(ref state).method_82(ref state, this);
					return;
				case ArgumentKind.SheetArea:
					ResolveRange(ref state).method_82(ref state, this);
					return;
				case ArgumentKind.Reference:
					method_42(ref state, ValueError.Ref);
					return;
				case ArgumentKind.Array2:
				case ArgumentKind.ArrayArea:
					method_42(ref state, ValueError.Value);
					return;
				case ArgumentKind.CellRef:
					state.AssignCell(CellRange, this);
					return;
				case ArgumentKind.CellRangeRef:
					state.AssignCell(Cells, this);
					return;
				case ArgumentKind.NameRef:
					SetNumber(state.ReadArrayNumber(NameRangeValue));
					return;
				case ArgumentKind.NameRangeRef:
					SetNumber(state.ReadArrayNumber(NameValue));
					return;
			}
		}

		/// <summary>
		/// Unlike ApplyValueTo, only SheetCell and Union2 are resolved here. SheetArea, the grid
		/// kinds and the name kinds give a Value error.
		/// </summary>
		internal void ApplyValueLite(ref CalcEngine.EvalState state)
		{
			switch (GetKind()) 
			{
				default:
					return;
				case ArgumentKind.SheetCell:
					ResolveCell(ref state).method_82(ref state, this);
					return;
				case ArgumentKind.Union2:
					ResolveErrorReference(ref state).method_82(ref state, this);
					return;
				case ArgumentKind.Reference:
					method_42(ref state, ValueError.Ref);
					return;
				case ArgumentKind.Array2:
				case ArgumentKind.ArrayArea:
					method_42(ref state, ValueError.Value);
					return;
				case ArgumentKind.SheetArea:
				case ArgumentKind.CellRef:
				case ArgumentKind.CellRangeRef:
				case ArgumentKind.NameRef:
				case ArgumentKind.NameRangeRef:
					method_42(ref state, ValueError.Value);
					return;
			}
		}

		/// <summary>
		/// Has the same cases as ApplyValueTo, but cell, Union2 and area values go through
		/// method_83 instead of method_82.
		/// </summary>
		internal void ApplyValueNested(ref CalcEngine.EvalState state)
		{
			switch (GetKind()) 
			{
				default:
					return;
				case ArgumentKind.SheetCell:
					ResolveCell(ref state).method_83(ref state, this);
					return;
				case ArgumentKind.Union2:
					ResolveErrorReference(ref state).method_83(ref state, this);
					return;
				case ArgumentKind.SheetArea:
					ResolveRange(ref state).method_83(ref state, this);
					return;
				case ArgumentKind.Reference:
					method_42(ref state, ValueError.Ref);
					return;
				case ArgumentKind.Array2:
				case ArgumentKind.ArrayArea:
					method_42(ref state, ValueError.Value);
					return;
				case ArgumentKind.CellRef:
					state.AssignCell(CellRange, this);
					return;
				case ArgumentKind.CellRangeRef:
					state.AssignCell(Cells, this);
					return;
				case ArgumentKind.NameRef:
					SetNumber(state.ReadArrayNumber(NameRangeValue));
					return;
				case ArgumentKind.NameRangeRef:
					SetNumber(state.ReadArrayNumber(NameValue));
					return;
			}
		}

		/// <summary>
		/// Writes the value into target and leaves this writer unchanged; every error is set
		/// through target.
		/// </summary>
		internal void EvaluateIntoResult(ref CalcEngine.EvalState state, ResultWriter target)
		{
			switch (GetKind()) 
			{
				default:
					target.method_42(ref state, ValueError.Value);
					return;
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
					target.method_13(method_12());
					return;
				case ArgumentKind.ErrorValue:
					target.method_42(ref state, method_0());
					return;
				case ArgumentKind.SheetCell:
					ResolveCell(ref state).method_82(ref state, target);
					return;
				case ArgumentKind.Union2:
					ResolveErrorReference(ref state).method_82(ref state, target);
					return;
				case ArgumentKind.SheetArea:
					ResolveRange(ref state).method_82(ref state, target);
					return;
				case ArgumentKind.Reference:
					target.method_42(ref state, ValueError.Ref);
					return;
				case ArgumentKind.Array2:
					target.method_42(ref state, ValueError.Value);
					return;
				case ArgumentKind.ArrayArea:
					// The extra element at AreaCount, which CopyFrom allocates for ArrayArea,
					// gives the dimensions that state.ResolveIndex uses to choose an area. When
					// that choice leaves no error, target is filled from the chosen area;
					// otherwise method_41 is called on target.
					int index = state.ResolveIndex(struct96_0[AreaCount].RowCount(), struct96_0[AreaCount].ColumnCount());
					if (state.IsErrorFree())
					{
						target.InitFromArea(sheet, ref struct96_0[index]);
						return;
					}
					target.method_41(ref state);
					return;
				case ArgumentKind.CellRef:
					state.AssignCell(CellRange, target);
					return;
				case ArgumentKind.CellRangeRef:
					state.AssignCell(Cells, target);
					return;
				case ArgumentKind.NameRef:
					target.SetNumber(state.ReadArrayNumber(NameRangeValue));
					return;
				case ArgumentKind.NameRangeRef:
					target.SetNumber(state.ReadArrayNumber(NameValue));
					return;
			}
		}

		#endregion
	}
}
