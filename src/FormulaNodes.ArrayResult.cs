internal partial class FormulaNodes
{
	internal partial class ResultWriter: FormulaNodes.ResultSink
	{
		/// <summary>
		/// Runs only when the state holds no error on entry. Each readable kind stores its value
		/// into the slot and returns. Reference kinds that cannot be read as one value set an error
		/// and break, as do an unresolved CellRef or CellRangeRef and any unknown kind. Empty2
		/// breaks with no error. After the switch, an error-free state clears the number in the
		/// slot. Any other path ends in state.WriteResult on the slot.
		/// </summary>
		internal void Evaluate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot A_1)
		{
			bool flag = state.IsErrorFree();
			if (flag)
			{
				FormulaNodes.ArgumentKind kind = this.GetKind();
				switch (kind)
				{
				// Empty2 stores nothing here; the check after the switch clears the slot.
				case FormulaNodes.ArgumentKind.Empty2:
					break;
				case FormulaNodes.ArgumentKind.Number2:
				{
					A_1.StoreNumberValue(ref state, this.method_14());
					return;
				}
				case FormulaNodes.ArgumentKind.Name2:
				{
					state.WriteCellResult(ref A_1, ref this.struct98_0);
					return;
				}
				case FormulaNodes.ArgumentKind.Boolean:
				{
					state.WriteBoolResult(ref A_1, this.method_12());
					return;
				}
				case FormulaNodes.ArgumentKind.ErrorValue:
				{
					state.WriteResultOrError(ref A_1, this.method_0());
					return;
				}
				case FormulaNodes.ArgumentKind.SheetCell:
				{
					// SheetCell, Union2 and SheetArea each resolve to a source first. The value is
					// then taken at the state's cursor, so a multi-cell area yields the one cell
					// the cursor selects.
					this.ResolveCell(ref state).StoreValueAtCursor(ref state, ref A_1);
					return;
				}
				case FormulaNodes.ArgumentKind.Union2:
				{
					this.ResolveErrorReference(ref state).StoreValueAtCursor(ref state, ref A_1);
					return;
				}
				case FormulaNodes.ArgumentKind.SheetArea:
				{
					this.ResolveRange(ref state).StoreValueAtCursor(ref state, ref A_1);
					return;
				}
				case FormulaNodes.ArgumentKind.Reference:
				{
					state.set_Error(SpreadsheetGear.ValueError.Ref);
					break;
				}
				case FormulaNodes.ArgumentKind.Array2:
				case FormulaNodes.ArgumentKind.ArrayArea:
				{
					state.set_Error(SpreadsheetGear.ValueError.Value);
					break;
				}
				case FormulaNodes.ArgumentKind.CellRef:
				{
					// CellRef reads the grid in CellRange and CellRangeRef reads the one in Cells.
					// When the state cannot resolve a cell from that grid, the result is #N/A.
					FormulaNodes.ResultSink cell = state.ResolveCell(this.CellRange);
					bool flag2 = cell != null;
					if (flag2)
					{
						cell.method_43(ref state, ref A_1);
						return;
					}
					state.set_Error(SpreadsheetGear.ValueError.NA);
					break;
				}
				case FormulaNodes.ArgumentKind.CellRangeRef:
				{
					FormulaNodes.ResultSink cell2 = state.ResolveCell(this.Cells);
					bool flag3 = cell2 != null;
					if (flag3)
					{
						cell2.method_43(ref state, ref A_1);
						return;
					}
					state.set_Error(SpreadsheetGear.ValueError.NA);
					break;
				}
				case FormulaNodes.ArgumentKind.NameRef:
				{
					// NameRef reads NameRangeValue and NameRangeRef reads NameValue. The two kinds
					// use different fields, so swapping the field names changes which matrix is
					// read.
					A_1.StoreNumberValue(ref state, state.ReadArrayNumber(this.NameRangeValue));
					return;
				}
				case FormulaNodes.ArgumentKind.NameRangeRef:
				{
					A_1.StoreNumberValue(ref state, state.ReadArrayNumber(this.NameValue));
					return;
				}
				default:
				{
					state.set_Error(SpreadsheetGear.ValueError.Null);
					break;
				}
				}
				// Only the Empty2 case reaches this point without having just set an error.
				bool flag4 = state.IsErrorFree();
				if (flag4)
				{
					A_1.ClearNumber(state.Book);
					return;
				}
			}
			state.WriteResult(ref A_1);
		}

		/// <summary>
		/// Column is narrowed to short, so it must fit that range. IsDirty is cleared and the kind
		/// becomes SheetCell.
		/// </summary>
		internal void InitFromSheetCell(WorksheetBase worksheet, int A_1, int A_2)
		{
			this.Row = A_1;
			this.Column = (short)A_2;
			this.sheet = worksheet;
			this.IsDirty = false;
			this.method_18(FormulaNodes.ArgumentKind.SheetCell);
		}

		/// <summary>
		/// A block whose method_27 and method_28 return the same non-null item is bound straight to
		/// that item's worksheet as a SheetCell. In every other case the block is kept as
		/// ReferenceSource with no sheet and zeroed Flags. The area then collapses to the single
		/// cell at Row/Column and the kind becomes Union2.
		/// </summary>
		internal void InitFromReference(FormulaNodes.ArrayFormulaBlock block, int A_1, int A_2)
		{
			this.Row = A_1;
			this.Column = (short)A_2;
			this.IsDirty = false;
			FormulaNodes.ExternalLink.SelectionItem item = block.method_27();
			bool flag = item != null && item == block.method_28();
			if (flag)
			{
				this.sheet = item.method_3();
				bool flag2 = this.sheet != null;
				if (flag2)
				{
					this.method_18(FormulaNodes.ArgumentKind.SheetCell);
					return;
				}
			}
			this.ReferenceSource = block;
			this.sheet = null;
			this.Flags = 0;
			this.FirstRow = (this.EndRow = this.Row);
			this.ColStart = (this.ColEnd = this.Column);
			this.method_18(FormulaNodes.ArgumentKind.Union2);
		}

		/// <summary>
		/// Reads area bounds from state fields: ReferenceDepth is the top row, ArgumentCount the
		/// first column, RowEnd the bottom and ColumnEnd the last column. WriteResult fills these
		/// same fields when it replays array areas. Row/Column start at the top-left corner.
		/// </summary>
		internal void InitFromSheetArea(WorksheetBase worksheet, ref CalcEngine.EvalState state)
		{
			this.Row = (this.FirstRow = state.ReferenceDepth);
			this.Column = (this.ColStart = (short)state.ArgumentCount);
			this.EndRow = state.RowEnd;
			this.ColEnd = (short)state.ColumnEnd;
			this.sheet = worksheet;
			this.IsDirty = false;
			this.method_18(FormulaNodes.ArgumentKind.SheetArea);
		}

		internal void InitFromArea(WorksheetBase worksheet, ref CellRange A_1)
		{
			// Same as InitFromSheetArea, except that the bounds come from a CellRange instead of
			// the state.
			this.Row = (this.FirstRow = A_1.Top());
			this.Column = (this.ColStart = (short)A_1.FirstColumn());
			this.EndRow = A_1.Bottom();
			this.ColEnd = (short)A_1.LastColumn();
			this.sheet = worksheet;
			this.IsDirty = false;
			this.method_18(FormulaNodes.ArgumentKind.SheetArea);
		}

		/// <summary>
		/// Bounds are loaded from the state before the kind is chosen, so they are kept whichever
		/// branch runs. The block test is the same one InitFromReference uses. When it fails, the
		/// kind becomes Reference, not Union2.
		/// </summary>
		internal void InitFromReferenceArea(FormulaNodes.ArrayFormulaBlock block, ref CalcEngine.EvalState state)
		{
			this.Row = (this.FirstRow = state.ReferenceDepth);
			this.Column = (this.ColStart = (short)state.ArgumentCount);
			this.EndRow = state.RowEnd;
			this.ColEnd = (short)state.ColumnEnd;
			this.IsDirty = false;
			FormulaNodes.ExternalLink.SelectionItem item = block.method_27();
			bool flag = item != null && item == block.method_28();
			if (flag)
			{
				this.sheet = item.method_3();
				bool flag2 = this.sheet != null;
				if (flag2)
				{
					this.method_18(FormulaNodes.ArgumentKind.SheetArea);
					return;
				}
			}
			this.ReferenceSource = block;
			this.sheet = null;
			this.Flags = 0;
			this.method_18(FormulaNodes.ArgumentKind.Reference);
		}

		/// <summary>
		/// struct96_0 must already hold at least one area. The current bounds and Row/Column come
		/// from area 0, and areaIndex restarts at 0.
		/// </summary>
		internal void InitFromArrayArea(WorksheetBase worksheet, int A_1)
		{
			this.sheet = worksheet;
			this.AreaCount = A_1;
			this.method_18(FormulaNodes.ArgumentKind.Array2);
			this.IsDirty = false;
			this.areaIndex = 0;
			this.Row = (this.FirstRow = this.struct96_0[0].Top());
			this.Column = (this.ColStart = (short)this.struct96_0[0].FirstColumn());
			this.EndRow = this.struct96_0[0].Bottom();
			this.ColEnd = (short)this.struct96_0[0].LastColumn();
		}

		internal void InitFromArrayAreas(WorksheetBase sheet, CellRange[] A_1, int A_2)
		{
			// The area array is reallocated only when it is missing or too short, so it may be
			// longer than AreaCount. For example, with a length of 4 and A_2 = 2 the array is
			// reused and only slots 0 and 1 are overwritten.
			bool flag = this.struct96_0 == null || A_2 > this.struct96_0.Length;
			if (flag)
			{
				this.struct96_0 = new CellRange[A_2];
			}
			ArrayUtil.CopyElements(A_1, this.struct96_0, A_2);
			this.InitFromArrayArea(sheet, A_2);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		internal void TraceState()
		{
		}

		/// <summary>
		/// Grows the area array by exactly one slot when it is full. The slot written is the one at
		/// index AreaCount, and AreaCount itself is left unchanged here.
		/// </summary>
		internal void AddArea(int A_0, int A_1)
		{
			bool flag = this.AreaCount == this.struct96_0.Length;
			if (flag)
			{
				System.Array.Resize<CellRange>(ref this.struct96_0, this.AreaCount + 1);
			}
			// The bounds are zero-based and inclusive, so sizes A_0 = 3 and A_1 = 2 give last
			// indices 2 and 1.
			this.struct96_0[this.AreaCount].SetBounds(0, 0, A_0 - 1, A_1 - 1);
			this.method_18(FormulaNodes.ArgumentKind.ArrayArea);
		}

		/// <summary>
		/// Swaps only the grid references, so nothing is copied. The writer keeps this node's
		/// previous grid, which can be reused as spare storage, and this node now reads its grid as
		/// CellRef.
		/// </summary>
		internal void SwapCellRange(FormulaNodes.ResultWriter writer)
		{
			FormulaNodes.ArrayResult other = writer.CellRange;
			writer.CellRange = this.CellRange;
			this.CellRange = other;
			this.method_18(FormulaNodes.ArgumentKind.CellRef);
		}

		/// <summary>
		/// After the swap, the caller's reference holds this node's previous matrix. If that was
		/// null, the caller gets a new Matrix2 instead, so the caller never receives null back.
		/// </summary>
		internal void SwapNameRange(ref Matrix2 A_0)
		{
			Matrix2 previous = this.NameRangeValue;
			this.NameRangeValue = A_0;
			A_0 = previous;
			bool flag = A_0 == null;
			if (flag)
			{
				A_0 = new Matrix2();
			}
			this.method_18(FormulaNodes.ArgumentKind.NameRef);
		}

		/// <summary>
		/// Feeds this node's value into the state. Numbers and resolved Name2 values go to
		/// state.runningTotal.method_2. A true Boolean passes 1.0 and a false one passes nothing.
		/// An error value becomes the state's error. Area kinds load their bounds into the state
		/// and let their source write. Grid and matrix kinds write every element. Any kind not
		/// listed sets #VALUE.
		/// </summary>
		internal void WriteResult(ref CalcEngine.EvalState state)
		{
			FormulaNodes.ArgumentKind kind = this.GetKind();
			switch (kind)
			{
			case FormulaNodes.ArgumentKind.Empty2:
				return;
			case FormulaNodes.ArgumentKind.Number2:
			{
				state.runningTotal.method_2(this.NumericValue);
				return;
			}
			case FormulaNodes.ArgumentKind.Name2:
			{
				state.runningTotal.method_2(state.GetNumericValue(ref this.struct98_0));
				return;
			}
			case FormulaNodes.ArgumentKind.Boolean:
			{
				bool flag = this.method_12();
				if (flag)
				{
					state.runningTotal.method_2(1.0);
				}
				return;
			}
			case FormulaNodes.ArgumentKind.ErrorValue:
			{
				state.set_Error(this.method_0());
				return;
			}
			case FormulaNodes.ArgumentKind.SheetCell:
			{
				this.ResolveCell(ref state).method_66(ref state);
				return;
			}
			case FormulaNodes.ArgumentKind.Union2:
			case FormulaNodes.ArgumentKind.Reference:
			{
				this.LoadBounds(ref state);
				this.ReferenceSource.method_41(ref state);
				return;
			}
			case FormulaNodes.ArgumentKind.SheetArea:
			{
				this.LoadBounds(ref state);
				this.sheet.WriteResult(ref state);
				return;
			}
			case FormulaNodes.ArgumentKind.Array2:
			case FormulaNodes.ArgumentKind.ArrayArea:
			{
				// Each area's bounds are loaded into the state fields that the sheet reads, one
				// area at a time. When the loop ends, those fields hold the last area.
				for (int i = 0; i < this.AreaCount; i++)
				{
					state.ReferenceDepth = this.struct96_0[i].Top();
					state.ArgumentCount = this.struct96_0[i].FirstColumn();
					state.RowEnd = this.struct96_0[i].Bottom();
					state.ColumnEnd = this.struct96_0[i].LastColumn();
					this.sheet.WriteResult(ref state);
				}
				return;
			}
			case FormulaNodes.ArgumentKind.CellRef:
			{
				this.CellRange.ResetCells(ref state);
				return;
			}
			case FormulaNodes.ArgumentKind.CellRangeRef:
			{
				this.Cells.ResetCells(ref state);
				return;
			}
			case FormulaNodes.ArgumentKind.NameRef:
			{
				// Only ElementCount values are taken from Data, because the backing array may be
				// longer.
				state.FillValues(this.NameRangeValue.Data, this.NameRangeValue.ElementCount);
				return;
			}
			case FormulaNodes.ArgumentKind.NameRangeRef:
			{
				state.FillValues(this.NameValue.Data, this.NameValue.ElementCount);
				return;
			}
			}
			state.set_Error(SpreadsheetGear.ValueError.Value);
		}

		/// <summary>
		/// Builds a transposed copy of this node's value. It uses the writer's grid or matrix as
		/// the destination and then swaps storage with it. Single values and empty values are left
		/// as they are. Union, reference and multi-area kinds get #VALUE. An error already in the
		/// state on entry is stored into this node instead.
		/// </summary>
		internal void Recalculate(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
		{
			bool flag = state.IsErrorFree();
			if (flag)
			{
				FormulaNodes.ArgumentKind kind = this.GetKind();
				switch (kind)
				{
				case FormulaNodes.ArgumentKind.SheetCell:
				{
					this.ApplyValueTo(ref state);
					return;
				}
				case FormulaNodes.ArgumentKind.Union2:
				case FormulaNodes.ArgumentKind.Reference:
				case FormulaNodes.ArgumentKind.Array2:
				case FormulaNodes.ArgumentKind.ArrayArea:
				{
					this.method_42(ref state, SpreadsheetGear.ValueError.Value);
					return;
				}
				case FormulaNodes.ArgumentKind.SheetArea:
				{
					// Dimensions start at 1×1 before GetMaxDimensions adjusts them. The existing
					// grid is resized rather than replaced when there is one.
					int columns = 1;
					int rows = 1;
					this.GetMaxDimensions(ref columns, ref rows);
					bool flag2 = this.CellRange != null;
					if (flag2)
					{
						this.CellRange.Resize(rows, columns);
					}
					else
					{
						this.CellRange = new FormulaNodes.ArrayResult(rows, columns);
					}
					// num runs from 0 upward, with i as the outer index and j as the inner one.
					// This matches ArrayResult's layout, where index = column × rows + row.
					int num = 0;
					for (int i = 0; i < columns; i++)
					{
						for (int j = 0; j < rows; j++)
						{
							FormulaNodes.ResultSink cell = this.CellRange.GetCell(num++);
							this.VisitAt(ref state, i, j, cell);
						}
					}
					// The area is now a materialized grid read as CellRef. ClearError drops any
					// error raised while the cells were visited.
					this.method_18(FormulaNodes.ArgumentKind.CellRef);
					state.ClearError();
					return;
				}
				case FormulaNodes.ArgumentKind.CellRef:
				{
					// The writer's grid is sized columns × rows, then filled with the transpose
					// and swapped in. This node ends up holding the transposed grid, and the
					// writer keeps the old one.
					writer.EnsureCellGrid(this.GetSecondVector().Columns(), this.GetSecondVector().Rows()).Transpose(this.GetSecondVector());
					this.SwapCellRange(writer);
					return;
				}
				case FormulaNodes.ArgumentKind.CellRangeRef:
				{
					writer.EnsureCellGrid(this.GetFirstVector().Columns(), this.GetFirstVector().Rows()).Transpose(this.GetFirstVector());
					this.SwapCellRange(writer);
					return;
				}
				case FormulaNodes.ArgumentKind.NameRef:
				{
					// A vector is transposed in place. Any other shape is transposed into the
					// writer's matrix, and then the two matrices are swapped.
					bool flag3 = this.GetSecondMatrix().IsVector;
					if (flag3)
					{
						this.GetSecondMatrix().TransposeInPlace();
					}
					else
					{
						writer.EnsureNumberGrid(this.GetSecondMatrix().Columns, this.GetSecondMatrix().Rows).AssignTransposeOf(this.GetSecondMatrix());
						this.SwapNameRange(ref writer.NameRangeValue);
					}
					return;
				}
				case FormulaNodes.ArgumentKind.NameRangeRef:
				{
					// NameRangeValue is reused as the destination only when it exists and is not
					// the source matrix itself. This ensures the source is never also the
					// destination while its elements are being read.
					bool flag4 = this.NameRangeValue != null && this.NameRangeValue != this.GetFirstMatrix();
					if (flag4)
					{
						this.NameRangeValue.Allocate(this.GetFirstMatrix().Columns, this.GetFirstMatrix().Rows);
						this.NameRangeValue.AssignTransposeOf(this.GetFirstMatrix());
						this.method_18(FormulaNodes.ArgumentKind.NameRef);
					}
					else
					{
						writer.EnsureNumberGrid(this.GetFirstMatrix().Columns, this.GetFirstMatrix().Rows).AssignTransposeOf(this.GetFirstMatrix());
						this.SwapNameRange(ref writer.NameRangeValue);
					}
					return;
				}
				default:
					return;
				}
			}
			this.method_1(state.get_Error());
		}

		/// <summary>
		/// Resolves both operands to areas on a sheet. If either fails, the error path runs. On the
		/// same sheet, the areas of both are concatenated into one multi-area list of kind Array2.
		/// On different sheets the result is #VALUE.
		/// </summary>
		internal void MergeWith(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
		{
			this.ResolveArea(ref state);
			writer.ResolveArea(ref state);
			bool flag = state.HasError();
			if (flag)
			{
				this.method_41(ref state);
			}
			else
			{
				bool flag2 = this.sheet == writer.sheet;
				if (flag2)
				{
					int num = this.GetCount();
					int num2 = writer.GetCount();
					int num3 = num + num2;
					bool flag3 = this.struct96_0 == null || num3 > this.struct96_0.Length;
					if (flag3)
					{
						// Capacity doubles, or grows to the exact total if that is larger. For
						// example, 3 areas in a 4-slot array plus 2 more gives max(8, 5) = 8
						// slots, with the new areas at 3 and 4.
						CellRange[] array = new CellRange[System.Math.Max((this.struct96_0 != null) ? (this.struct96_0.Length * 2) : 0, num3)];
						// The existing areas are copied from the array only when there are
						// several. A single area is instead re-read through GetElement just below.
						bool flag4 = num > 1;
						if (flag4)
						{
							ArrayUtil.CopyElements(this.struct96_0, array, num);
						}
						this.struct96_0 = array;
					}
					bool flag5 = num == 1;
					if (flag5)
					{
						this.GetElement(out this.struct96_0[0], 0);
					}
					bool flag6 = num2 == 1;
					if (flag6)
					{
						writer.GetElement(out this.struct96_0[num], 0);
					}
					else
					{
						ArrayUtil.CopyElementsAt(writer.struct96_0, 0, this.struct96_0, num, num2);
					}
					this.AreaCount = num3;
					this.method_18(FormulaNodes.ArgumentKind.Array2);
					this.areaIndex = 0;
				}
				else
				{
					this.method_42(ref state, SpreadsheetGear.ValueError.Value);
				}
			}
		}

		/// <summary>
		/// Takes the area bounds from the state, as InitFromSheetArea does, but does not set the
		/// sheet. The kind becomes SheetCell only for a one-cell area; otherwise the current kind
		/// is kept.
		/// </summary>
		internal void InitFromValue(ref CalcEngine.EvalState state)
		{
			this.Row = (this.FirstRow = state.ReferenceDepth);
			this.Column = (this.ColStart = (short)state.ArgumentCount);
			this.EndRow = state.RowEnd;
			this.ColEnd = (short)state.ColumnEnd;
			this.IsDirty = false;
			bool flag = this.FirstRow == this.EndRow && this.ColStart == this.ColEnd;
			if (flag)
			{
				this.method_18(FormulaNodes.ArgumentKind.SheetCell);
			}
		}
	}

	[System.Reflection.DefaultMember("Item")]
	internal sealed class ArrayResult
	{
		/// <summary>
		/// The cells are column-major: the cell at (row r, column c) is at index c × rowCount + r.
		/// The array can be longer than Count, and only the first Count entries are in use.
		/// </summary>
		private FormulaNodes.ResultSink[] cells;

		private int rowCount;

		/// <summary>
		/// ushort caps the column count at 65535. SetDimensions truncates any larger value.
		/// </summary>
		private ushort columnCount;

		private byte flags;

		/// <summary>
		/// Mixes the dimensions first and then each cell's hash in storage order. Two grids with
		/// the same values but different shapes therefore hash differently, matching IsSameAs.
		/// </summary>
		public int GetHashCode2()
		{
			int num = Hashing.Mix2(this.Rows(), this.Columns());
			int num2 = this.Count();
			FormulaNodes.ResultSink[] array = this.cells;
			for (int i = 0; i < num2; i++)
			{
				num = Hashing.Mix2(num, array[i].method_24());
			}
			return num;
		}

		/// <summary>
		/// Grids match only when both dimensions match and every cell at the same index passes
		/// method_23.
		/// </summary>
		public bool IsSameAs(FormulaNodes.ArrayResult A_0)
		{
			bool flag = this.rowCount == A_0.rowCount;
			if (flag)
			{
				bool flag2 = this.columnCount != A_0.columnCount;
				if (flag2)
				{
					return false;
				}
				int num = this.Count();
				FormulaNodes.ResultSink[] array = this.cells;
				FormulaNodes.ResultSink[] otherCells = A_0.cells;
				for (int i = 0; i < num; i++)
				{
					bool flag3 = !array[i].method_23(otherCells[i]);
					if (flag3)
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal FormulaNodes.ResultSink GetCell(int A_0)
		{
			return this.cells[A_0];
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal FormulaNodes.ResultSink GetCell(int A_0, int A_1)
		{
			// A_0 is the row and A_1 is the column. For example, in a 3-row grid, (1, 2) maps to 2
			// × 3 + 1 = 7.
			return this.cells[A_1 * this.rowCount + A_0];
		}

		internal int GetIndex(int A_0, int A_1)
		{
			return A_1 * this.rowCount + A_0;
		}

		/// <summary>
		/// A_0 is the row count and A_1 is the column count. Every slot is filled with a new sink,
		/// so a cell is never null.
		/// </summary>
		internal ArrayResult(int A_0, int A_1)
		{
			FormulaNodes.ResultSink[] array = new FormulaNodes.ResultSink[A_0 * A_1];
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = new FormulaNodes.ResultSink(true);
			}
			this.cells = array;
			this.SetDimensions(A_0, A_1);
		}

		internal ArrayResult(FormulaNodes.ArrayResult A_0) : this(A_0.Rows(), A_0.Columns())
		{
			this.CopyFrom(A_0);
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int Columns()
		{
			return this.columnCount;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int Count()
		{
			return this.rowCount * this.columnCount;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool IsLocked()
		{
			return (this.flags & 1) != 0;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal void SetLocked(bool A_0)
		{
			// The lock flag is bit 0. Clearing it masks with 254, which keeps all other bits of
			// flags.
			bool flag = A_0;
			if (flag)
			{
				this.flags |= 1;
			}
			else
			{
				this.flags = (byte)(this.flags & 254);
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int Rows()
		{
			return this.rowCount;
		}

		/// <summary>
		/// Pairs cell i with matrix.Data[i] by index. Data must hold at least Count values.
		/// </summary>
		internal void SetValues(ref CalcEngine.EvalState state, Matrix2 matrix)
		{
			int num = this.Count();
			FormulaNodes.ResultSink[] array = this.cells;
			double[] array2 = matrix.Data;
			for (int i = 0; i < num; i++)
			{
				array[i].method_54(ref state, array2[i]);
			}
		}

		internal void CopyFrom(FormulaNodes.ArrayResult A_0)
		{
			this.Resize(A_0.Rows(), A_0.Columns());
			int num = this.Count();
			FormulaNodes.ResultSink[] array = this.cells;
			FormulaNodes.ResultSink[] sourceCells = A_0.cells;
			for (int i = 0; i < num; i++)
			{
				array[i].method_20(sourceCells[i]);
			}
		}

		internal void PushValues(ref CalcEngine.EvalState state)
		{
			int num = this.Count();
			FormulaNodes.ResultSink[] array = this.cells;
			for (int i = 0; i < num; i++)
			{
				array[i].method_21(ref state);
			}
		}

		internal void SetDoubles(ref CalcEngine.EvalState state, Matrix2 matrix)
		{
			int num = this.Count();
			FormulaNodes.ResultSink[] array = this.cells;
			double[] array2 = matrix.Data;
			for (int i = 0; i < num; i++)
			{
				// The element is passed by ref, so method_30 can read or change the matrix slot
				// itself.
				array[i].method_30(ref state, ref array2[i]);
			}
		}

		/// <summary>
		/// Stops at the first cell, in storage order, for which method_4 is true and copies that
		/// cell's error into the state. If no cell matches, the state is left untouched.
		/// </summary>
		internal void FindFirstError(ref CalcEngine.EvalState state)
		{
			int num = this.Count();
			FormulaNodes.ResultSink[] array = this.cells;
			int i = 0;
			while (i < num)
			{
				bool flag = array[i].method_4();
				if (flag)
				{
					break;
				}
				i++;
			}
			bool flag2 = i >= num;
			if (!flag2)
			{
				state.set_Error(array[i].method_0());
			}
		}

		/// <summary>
		/// Returns true for a grid with no cells. The first cell that fails method_5 sets #VALUE,
		/// and the scan stops there.
		/// </summary>
		internal bool AllNonEmpty(ref CalcEngine.EvalState state)
		{
			int num = this.Count();
			FormulaNodes.ResultSink[] array = this.cells;
			for (int i = 0; i < num; i++)
			{
				bool flag = !array[i].method_5();
				if (flag)
				{
					state.set_Error(SpreadsheetGear.ValueError.Value);
					return false;
				}
			}
			return true;
		}

		internal void SetCellValue(int A_0, int A_1, BiffRecordWriter A_2)
		{
			this.GetCell(A_0, A_1).method_37(A_2);
		}

		/// <summary>
		/// Grows the storage only when needed and never shrinks it, so later growth can reuse the
		/// spare sinks. Existing sinks keep their index, not their (row, column) position. For
		/// example, going from 2×2 to 3×2 moves old index 2, which was (0, 1), to (2, 0).
		/// </summary>
		internal void Resize(int A_0, int A_1)
		{
			bool flag = A_0 * A_1 > this.cells.Length;
			if (flag)
			{
				FormulaNodes.ResultSink[] array = new FormulaNodes.ResultSink[A_0 * A_1];
				ArrayUtil.CopyElements(this.cells, array, this.cells.Length);
				for (int i = this.cells.Length; i < array.Length; i++)
				{
					array[i] = new FormulaNodes.ResultSink(true);
				}
				this.cells = array;
			}
			this.SetDimensions(A_0, A_1);
		}

		/// <summary>
		/// Packs the block that starts at row A_0 and column A_1, sized A_2 rows by A_3 columns, to
		/// the front in column-major order, then sets the shape to A_2×A_3. For example, in a 3×3
		/// grid with (1, 1, 2, 2), cells 4 and 5 move to 0 and 1, and cells 7 and 8 move to 2 and
		/// 3.
		/// </summary>
		internal void CompactRange(int A_0, int A_1, int A_2, int A_3)
		{
			int num = 0;
			FormulaNodes.ResultSink[] array = this.cells;
			int num2 = A_1 + A_3;
			for (int i = A_1; i < num2; i++)
			{
				int num3 = i * this.rowCount + A_0;
				// The destination index never passes the source index. When the two are equal, the
				// column is already in place and is skipped.
				bool flag = num < num3;
				if (flag)
				{
					int num4 = A_0 + A_2;
					for (int j = A_0; j < num4; j++)
					{
						array[num++].method_20(array[num3++]);
					}
				}
				else
				{
					num += A_2;
				}
			}
			this.SetDimensions(A_2, A_3);
		}

		/// <summary>
		/// Copies the A_3×A_4 block that starts at row A_1 and column A_2 of A_0, packed
		/// column-major into the front of this grid. Nothing is resized here, so this grid must
		/// already have the block's shape and enough cells.
		/// </summary>
		internal void CopyBlock(FormulaNodes.ArrayResult A_0, int A_1, int A_2, int A_3, int A_4)
		{
			int num = A_1 + A_3 - 1;
			int num2 = A_2 + A_4 - 1;
			int num3 = 0;
			FormulaNodes.ResultSink[] array = this.cells;
			for (int i = A_2; i <= num2; i++)
			{
				int num4 = i * A_0.Rows() + A_1;
				for (int j = A_1; j <= num; j++)
				{
					array[num3++].method_20(A_0.cells[num4++]);
				}
			}
		}

		internal void ResetCells(ref CalcEngine.EvalState state)
		{
			int num = this.Count();
			FormulaNodes.ResultSink[] array = this.cells;
			for (int i = 0; i < num; i++)
			{
				array[i].method_57(ref state);
			}
		}

		/// <summary>
		/// Resizes this grid to A_0's columns × rows. Source cell (i, j) is written to index i ×
		/// newRows + j, which is target cell (j, i). For example, a 2×3 source gives a 3×2 result.
		/// A_0 must be a different grid, because this one is overwritten as it is read.
		/// </summary>
		internal void Transpose(FormulaNodes.ArrayResult A_0)
		{
			int num = A_0.Columns();
			int num2 = A_0.Rows();
			int num3 = 0;
			this.Resize(num, num2);
			for (int i = 0; i < num2; i++)
			{
				for (int j = 0; j < num; j++)
				{
					this.cells[num3++].method_20(A_0.GetCell(i, j));
				}
			}
		}

		internal void EvaluateCell(ref CalcEngine.EvalState state, int A_1, int A_2, ref CharBuffer text)
		{
			this.GetCell(A_1, A_2).WriteTo(ref state, ref text, true);
		}

		internal void SetCellFormat(int A_0, int A_1, ref FormulaNodes.ArgumentTypes.FormulaSerializer A_2)
		{
			this.GetCell(A_0, A_1).Serialize(ref A_2);
		}

		private void SetDimensions(int A_0, int A_1)
		{
			this.rowCount = A_0;
			// The column count is narrowed to ushort here.
			this.columnCount = (ushort)A_1;
		}
	}

	internal sealed partial class CellReference3: PooledItem<FormulaNodes.CellReference3, FormulaNodes.CellReference3.CellRecordInfo>, IKeyedSet<FormulaNodes.CellReference3>, FormulaNodes.IDataSeriesSink, SpreadsheetGear.IName
	{
		/// <summary>
		/// Holds the index plus one, so the default of 0 reads as index -1.
		/// </summary>
		private byte indexPlusOne;

		/// <summary>
		/// null means there is no comment. The setter stores null for an empty string, so the
		/// getter returns "" in both cases.
		/// </summary>
		private string comment;

		private FormulaNodes.CellReference3.NameFlags nameFlags;

		private byte extraFlags;

		private CharBuffer name;

		private FormulaNodes.FormulaNode formula;

		private Worksheet2 scope;

		/// <summary>
		/// -1 means there is no cached index. The constructor and Invalidate set it, and HasIndex
		/// tests it.
		/// </summary>
		private int cachedIndex;

		private int auxIndex;

		public override string ToString()
		{
			// A name with a zero Count2 or empty text prints as "#InvalidIName!". A sheet-scoped
			// name prints as "Sheet!Name".
			bool flag = this.Count2() != 0u && this.name.HasValue() && this.name.Length() != 0;
			string result;
			if (flag)
			{
				bool flag2 = this.scope != null;
				if (flag2)
				{
					result = this.scope.ToString() + "!" + this.name.ToString();
				}
				else
				{
					result = this.name.ToString();
				}
			}
			else
			{
				result = "#InvalidIName!";
			}
			return result;
		}

		public override bool Equals(object obj)
		{
			// A hard cast, so an object of another type throws InvalidCastException. null passes
			// the cast and goes on to method_50.
			FormulaNodes.CellReference3 other = (FormulaNodes.CellReference3)obj;
			return this.method_50(other);
		}

		int SpreadsheetGear.IName.Index
		{
			get
			{
				this.Flush();
				this.Refresh();
				return this.Index();
			}
		}

		string SpreadsheetGear.IName.Comment
		{
			get
			{
				bool flag = this.comment == null;
				string result;
				if (flag)
				{
					result = string.Empty;
				}
				else
				{
					result = this.comment;
				}
				return result;
			}
			set
			{
				this.Flush();
				this.comment = ((value == string.Empty || value == null) ? null : value);
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal string DisplayValue()
		{
			bool flag = this.formula != null;
			if (flag)
			{
				// Evaluates at (0, 0) against the scope sheet, or against sheet 0 when the name is
				// workbook-level.
				Worksheet2 sheet = this.scope;
				bool flag2 = sheet == null;
				if (flag2)
				{
					sheet = this.Manager().GetSheetByIndex(0);
				}
				CalcEngine engine = this.Storage();
				FormulaNodes.ResultWriter value = engine.Evaluate(sheet, this.formula, 0, 0, false);
				// A kind with no case here gets #VALUE stored into the result, and the loop then
				// reads the kind again.
				while (true)
				{
					FormulaNodes.ArgumentKind kind = value.GetKind();
					switch (kind)
					{
					case FormulaNodes.ArgumentKind.Empty2:
						return "";
					case FormulaNodes.ArgumentKind.Number2:
					{
						CharBuffer text = CharBuffer.Empty;
						text.AppendNumber(value.NumericValue, this.Clock());
						return text.ToString();
					}
					case FormulaNodes.ArgumentKind.Name2:
					{
						return value.struct98_0.ToString();
					}
					case FormulaNodes.ArgumentKind.ErrorValue:
					{
						return this.Clock().ErrorText(value.method_0());
					}
					case FormulaNodes.ArgumentKind.SheetCell:
					{
						object obj = value.ResolveCell(ref engine.Context.StateRef).GetCellObject(engine.Context.StateRef.Cursor.Position);
						bool flag3 = obj != null;
						if (flag3)
						{
							return obj.ToString();
						}
						return "";
					}
					case FormulaNodes.ArgumentKind.SheetArea:
					{
						object obj2 = value.ResolveRange(ref engine.Context.StateRef).GetCellObject(engine.Context.StateRef.Cursor.Position);
						bool flag4 = obj2 != null;
						if (flag4)
						{
							return obj2.ToString();
						}
						return "";
					}
					default:
						value.method_1(SpreadsheetGear.ValueError.Value);
						break;
					}
				}
			}
			// A name with no formula displays the #NAME? error text.
			return this.Clock().ErrorText(SpreadsheetGear.ValueError.Name);
		}

		string SpreadsheetGear.IName.Name
		{
			get
			{
				this.Flush();
				bool flag = this.scope == null;
				string result;
				if (flag)
				{
					result = this.name.ToString();
				}
				else
				{
					// Builds the name in the workbook's shared scratchBuffer. The sheet name is
					// wrapped in single quotes when it is not a valid bare name token, followed by
					// '!' and the name.
					WorkbookContext book = this.Registry();
					book.scratchBuffer.SetLength(0);
					CharBuffer sheetName = this.scope.SheetName();
					book.scratchBuffer.Append(ref sheetName);
					bool flag2 = FormulaNodes.IsInvalidNameToken(this.Clock(), ref sheetName, false);
					if (flag2)
					{
						book.scratchBuffer.Quote('\'');
					}
					book.scratchBuffer.method_18('!');
					book.scratchBuffer.Append(ref this.name);
					result = book.scratchBuffer.ToString();
				}
				return result;
			}
			set
			{
				this.Flush();
				bool flag = value == null;
				if (flag)
				{
					throw new System.ArgumentNullException();
				}
				// For a sheet-scoped name, a leading prefix made of this sheet's name and '!' is
				// stripped, compared case-insensitively with Clock().ToUpper. For example, with
				// the sheet "Data", the value "data!Total" becomes "Total". A prefix naming any
				// other sheet is kept.
				Worksheet2 sheet = this.Scope();
				bool flag2 = sheet != null;
				if (flag2)
				{
					CharBuffer sheetName = sheet.SheetName();
					int num = value.IndexOf('!');
					bool flag3 = num >= 0;
					if (flag3)
					{
						int i;
						for (i = 0; i != num; i++)
						{
							bool flag4 = i == sheetName.Length() || this.Clock().ToUpper(sheetName.CharAt(i)) != this.Clock().ToUpper(value[i]);
							if (flag4)
							{
								break;
							}
						}
						// The prefix matches only when it ran the full length of the text before
						// '!' and that length equals the sheet name's length.
						bool flag5 = i == num && i == sheetName.Length();
						if (flag5)
						{
							value = value.Substring(num + 1);
						}
					}
				}
				// Setting the current name again does nothing. Otherwise the duplicate check,
				// validation and recalculation marks below all run.
				bool flag6 = this.name.Equals(value);
				if (!flag6)
				{
					// Looks the new name up in the same collection this name lives in, the sheet's
					// or the workbook's. Finding this same object is allowed.
					SpreadsheetGear.IName existing = ((sheet != null) ? sheet.Names : this.Manager().Names)[value];
					bool flag7 = existing != null && existing != this;
					if (flag7)
					{
						throw new System.ArgumentException("Setting SpreadsheetGear.IName.Name would create duplicate defined name");
					}
					CharBuffer newName = new CharBuffer(value);
					WorkbookContext book = this.Registry();
					FormulaCursor cursor = new FormulaCursor(book.method_79(), newName);
					bool flag8 = !cursor.IsUnquotedName(book);
					if (flag8)
					{
						throw new System.ArgumentException("Illegal defined name.");
					}
					// GetHashCode uses the name, so the text is changed between ReleaseAll and
					// Restore with the same count.
					uint num2 = this.ReleaseAll();
					this.name = newName;
					this.Restore(num2);
					this.Owner3().method_42();
					book.calcEngine.chain1.Refresh(true);
					this.Registry().calcEngine.MarkVolatile();
					this.Registry().calcEngine.MarkDeepCalc();
					this.Manager().NotifyWorkbookChanged(EditOperation.DefinedNames);
				}
			}
		}

		public string RefersTo
		{
			get
			{
				this.Flush();
				WorkbookContext book = this.Registry();
				// Both formula getters format into the workbook's shared scratchBuffer. The
				// returned string must be taken before the next use of that buffer.
				this.method_61(this.Registry().GetReferenceStyle(), false, ref book.scratchBuffer);
				return book.scratchBuffer.ToString();
			}
			set
			{
				this.Flush();
				bool flag = value == null;
				if (flag)
				{
					throw new System.ArgumentNullException();
				}
				WorkbookContext book = this.Registry();
				book.formulaBuffer.SetText(value);
				// Parses from the shared formulaBuffer in the workbook's current reference style.
				// RefersToR1C1 does the same but always parses R1C1.
				this.method_74(book.formulaBuffer, book.method_79(), false, this.Registry().GetReferenceStyle());
				this.Manager().NotifyWorkbookChanged(EditOperation.DefinedNames);
			}
		}

		public string RefersToR1C1
		{
			get
			{
				this.Flush();
				WorkbookContext book = this.Registry();
				this.method_61(SpreadsheetGear.ReferenceStyle.R1C1, false, ref book.scratchBuffer);
				return book.scratchBuffer.ToString();
			}
			set
			{
				this.Flush();
				bool flag = value == null;
				if (flag)
				{
					throw new System.ArgumentNullException();
				}
				WorkbookContext book = this.Registry();
				book.formulaBuffer.SetText(value);
				this.method_74(book.formulaBuffer, book.method_79(), false, SpreadsheetGear.ReferenceStyle.R1C1);
				this.Manager().NotifyWorkbookChanged(EditOperation.DefinedNames);
			}
		}

		public SpreadsheetGear.IRange RefersToRange
		{
			get
			{
				this.Flush();
				// A workbook-level name resolves against the active worksheet.
				return this.method_70(this.ResolvedScope());
			}
		}

		public bool Visible
		{
			get
			{
				return this.method_81();
			}
			set
			{
				this.Flush();
				// method_82 runs and change listeners are notified only when visibility actually
				// changes.
				bool flag = this.method_81() != value;
				if (flag)
				{
					this.method_82(value);
					this.Manager().NotifyWorkbookChanged(EditOperation.DefinedNames);
				}
			}
		}

		public void Delete()
		{
			this.Flush();
			this.Detach();
			this.Manager().NotifyWorkbookChanged(EditOperation.DefinedNames);
		}

		internal void Detach()
		{
			this.method_75(null, true);
		}

		internal CellReference3(FormulaNodes.CellReference3.CellRecordInfo A_0) : base(A_0)
		{
			// A new name starts with empty text and no cached index. It is made visible through
			// the same method_82 call the Visible setter uses.
			this.name = CharBuffer.Empty;
			this.cachedIndex = -1;
			this.method_82(true);
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal SpreadsheetGear.CustomFunctions.Function Function()
		{
			// Looks the function up by the full name, with any prefix kept, because
			// FormatName(true) is used.
			return this.Registry().calcEngine.FindFunction(this.FormatName(true));
		}

		internal FormulaNodes.FormulaNode.EvalResult EvaluateFormula(ref CalcEngine.EvalState state, int A_1, FormulaNodes.EvalMode mode)
		{
			// Evaluates only when there is a formula and the state accepts the guard push. Each
			// successful push is paired with PopGuard. A refused guard, or a missing formula,
			// returns flag_1 | flag_2.
			bool flag = this.formula != null && state.TryPushGuard(this.formula);
			FormulaNodes.FormulaNode.EvalResult evalResult;
			if (flag)
			{
				evalResult = this.formula.Resolve(ref state, A_1, mode);
				state.PopGuard(this.formula);
			}
			else
			{
				evalResult = (FormulaNodes.FormulaNode.EvalResult.flag_1 | FormulaNodes.FormulaNode.EvalResult.flag_2);
			}
			return evalResult;
		}

		internal string FormatName(bool A_0)
		{
			// When A_0 is false and the name has the prefix HasXlfnPrefix detects, the first 6
			// characters are dropped. Otherwise the full name is returned.
			return this.name.ToString((A_0 || !this.name.HasXlfnPrefix()) ? 0 : 6);
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool IsHidden()
		{
			return (this.nameFlags & FormulaNodes.CellReference3.NameFlags.Hidden) > 0;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal void SetHidden(bool A_0)
		{
			if (A_0)
			{
				this.nameFlags |= FormulaNodes.CellReference3.NameFlags.Hidden;
			}
			else
			{
				// Masks with 254, which keeps every bit except the lowest.
				this.nameFlags &= (FormulaNodes.CellReference3.NameFlags)254;
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int Index2()
		{
			return this.indexPlusOne - 1;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal void SetIndex2(int A_0)
		{
			// Stored in a byte as index + 1, so only -1 through 254 round-trip. Any larger index
			// wraps.
			this.indexPlusOne = (byte)(A_0 + 1);
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal FormulaNodes.CellReference3.CellRecordInfo Owner3()
		{
			return this.Owner2();
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool IsSpecialName()
		{
			return this.method_79();
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool HasIndex()
		{
			return this.cachedIndex >= 0;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool IsEmpty2()
		{
			return this.name.Equals("");
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool IsVolatile()
		{
			return this.IsFunctionName();
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool IsInScope()
		{
			// false when the scope sheet's index is at or beyond the current sheet count, or when
			// the name text is empty.
			bool flag = this.scope != null && this.scope.Index >= this.Manager().GetSheetCount();
			return !flag && this.name.Length() != 0;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal override FormulaNodes.CellReference3 GetItem()
		{
			return this;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal CharBuffer NameText()
		{
			return this.name;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal Worksheet2 Scope()
		{
			return this.scope;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal FormulaNodes.FormulaNode Formula()
		{
			return this.formula;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal FormulaNodes.FunctionFlags FormulaKind()
		{
			bool flag = this.formula == null;
			FormulaNodes.FunctionFlags result;
			if (flag)
			{
				result = FormulaNodes.FunctionFlags.None;
			}
			else
			{
				result = this.formula.GetFlags();
			}
			return result;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal Worksheet2 ResolvedScope()
		{
			bool flag = this.scope != null;
			Worksheet2 result;
			if (flag)
			{
				result = this.scope;
			}
			else
			{
				result = this.Manager().GetActiveWorksheetState();
			}
			return result;
		}

		internal override void OnAcquired()
		{
			// Each acquire adds a reference to the formula, when there is one.
			this.Owner2().method_42();
			bool flag = this.formula != null;
			if (flag)
			{
				this.formula.AddRef();
			}
		}

		internal void AppendName(ref CharBuffer text, bool A_1, bool A_2)
		{
			// When A_1 is set and the name is sheet-scoped, the sheet name is written first. Only
			// that span is quoted if it is not a valid name, then '!' and the name follow.
			// Otherwise the bare name is written, with the prefix stripped unless A_2 is set.
			bool flag = this.scope != null & A_1;
			if (flag)
			{
				int num = text.Length();
				this.scope.ApplyStyle(ref text);
				bool flag2 = FormulaNodes.IsInvalidNameSpan(this.Clock(), ref text, num, text.Length() - num, false);
				if (flag2)
				{
					text.Quote(num, text.Length() - num, '\'');
				}
				text.Append('!');
				text.Append(ref this.name);
			}
			else
			{
				bool flag3 = !A_2;
				if (flag3)
				{
					text.AppendWithoutXlfnPrefix(ref this.name);
				}
				else
				{
					text.Append(ref this.name);
				}
			}
		}

		/// <summary>
		/// Acts only when the scope sheet's index lies in the inclusive range A_0..A_1. The name is
		/// first detached the same way Detach does it.
		/// </summary>
		internal void RemoveFromScope(int A_0, int A_1)
		{
			bool flag = this.scope != null && A_0 <= this.scope.Index && this.scope.Index <= A_1;
			if (flag)
			{
				this.method_75(null, true);
				bool flag2 = this.Count2() != 0u;
				if (flag2)
				{
					// If no workbook-level name with this text exists, the name becomes
					// workbook-level. Scope feeds GetHashCode, so it is changed between ReleaseAll
					// and Restore. Otherwise method_80(true) is used instead.
					bool flag3 = this.Owner2().method_29(this.name, null, false) == null;
					if (flag3)
					{
						uint num = this.ReleaseAll();
						this.scope = null;
						this.method_88(false);
						this.Restore(num);
						this.Owner3().method_42();
					}
					else
					{
						this.method_80(true);
					}
					this.Registry().calcEngine.MarkVolatile();
				}
			}
		}

		[System.Diagnostics.Conditional("DEBUG")]
		internal void AssertValid(ref CalcEngine.EvalState state)
		{
		}

		internal void Refresh()
		{
			this.Owner3().method_23();
		}

		internal override void Reset()
		{
			base.Reset();
			this.name.SetLength(0);
			this.formula = null;
			this.scope = null;
		}

		/// <summary>
		/// Names with a formula sort before names without one. Next comes case-aware text order,
		/// using the registry's method_79. On a tie, workbook-level names sort after scoped ones,
		/// and two different scopes are ordered by FindStyleIndex.
		/// </summary>
		internal int CompareTo(FormulaNodes.CellReference3 A_0)
		{
			bool flag = (this.Formula() != null) == (A_0.Formula() != null);
			int result;
			if (flag)
			{
				int num = CharBuffer.Compare(ref this.name, ref A_0.name, this.Registry().method_79());
				bool flag2 = num != 0;
				if (flag2)
				{
					result = num;
				}
				else
				{
					bool flag3 = this.scope == A_0.scope && this.IsFunctionName() == A_0.IsFunctionName();
					if (flag3)
					{
						result = 0;
					}
					else
					{
						bool flag4 = this.scope == null;
						if (flag4)
						{
							result = 1;
						}
						else
						{
							bool flag5 = A_0.scope == null;
							if (flag5)
							{
								result = -1;
							}
							else
							{
								result = this.scope.FindStyleIndex(A_0.scope.SheetName());
							}
						}
					}
				}
			}
			else
			{
				bool flag6 = this.Formula() != null;
				if (flag6)
				{
					result = -1;
				}
				else
				{
					result = 1;
				}
			}
			return result;
		}

		internal override void Attach(FormulaNodes.CellReference3 A_0)
		{
		}

		internal void Invalidate()
		{
			// Clears the cached index so that HasIndex reports false until it is set again.
			this.cachedIndex = -1;
		}

		public override int GetHashCode()
		{
			// Combines the same three things CompareTo uses on a tie: the name, the scope (7 when
			// there is none) and the function flag (11 when set, 13 when not).
			return Hashing.Mix3(this.name.GetHash(), (this.scope != null) ? this.scope.GetBaseHashCode() : 7, this.IsFunctionName() ? 11 : 13);
		}
	}
}
