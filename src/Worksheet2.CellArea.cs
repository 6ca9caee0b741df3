/*
 * Models a selection on one Worksheet2 as one or more rectangular cell areas. The first area
 * always lives in struct96_0; CellAreaList adds an array of all areas whose slot 0 repeats that
 * first area. Whether the selection covers entire columns or rows is packed into the Tag byte of
 * struct96_0.startCell. Editing, sizing and outline methods walk struct96_0 first, then array
 * slots from 1 on, and finish through CommitChange so the worksheet is notified. Getters that read
 * per-area values compare every run and report through an out flag whether all were equal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using SpreadsheetGear;
using SpreadsheetGear.Data;
using SpreadsheetGear.Advanced.Cells;
using SpreadsheetGear.Drawing;

internal partial class Worksheet2
{
	internal partial class CellArea : IEnumerable, IPrintable, IRange, IHyperlinks
	{
		/// <summary>
		/// Both ranges go into one RangeSet sized to the sheet limits, and FromCellSet turns the
		/// result back into a range, so a union that collapses to one area comes back as a plain
		/// CellArea.
		/// </summary>
		public IRange Union(IRange range2)
		{
			// Runs before the cast below, so a range on another sheet fails here with
			// InvalidOperationException; range2 must still be a CellArea for the cast to succeed.
			CheckSameSheet(range2);

			RangeSet args = new RangeSet(SpreadsheetLimits.MaxColumnIndex, SpreadsheetLimits.MaxRowIndex);
			args.Add(this);
			args.Add((CellArea)range2);

			return CellArea.FromCellSet(worksheet, args);
		}

		/// <summary>
		/// Goes through SetMerged(false), which drops every merged area on the sheet that overlaps
		/// any area of this range, even partly.
		/// </summary>
		public void UnMerge()
		{
			EnsureValid();
			SetMerged(false);
		}

		/// <summary>
		/// Both corners are the same position, so the area is exactly one cell.
		/// </summary>
		internal CellArea(Worksheet2 sheet, CellPosition position)
		{
			this.worksheet = sheet;
			this.struct96_0.startCell = position;
			this.struct96_0.endCell = position;
		}

		/// <summary>
		/// struct96_0 is never assigned here, so it starts as a default value and only its row and
		/// column are set; any other state on it, such as the range-kind Tag, stays at its default.
		/// </summary>
		internal CellArea(Worksheet2 sheet, int A_1, int A_2)
		{
			this.struct96_0.startCell.Row(A_1);
			this.struct96_0.endCell.Row(A_1);
			this.struct96_0.startCell.Column(A_2);
			this.struct96_0.endCell.Column(A_2);

			this.worksheet = sheet;
		}

		/// <summary>
		/// No flags are set, so whatever Tag the passed range's startCell carries becomes this
		/// range's kind.
		/// </summary>
		internal CellArea(Worksheet2 sheet, CellRange range)
		{
			this.struct96_0 = range;
			this.worksheet = sheet;
		}

		/// <summary>
		/// The flags must be written after struct96_0 is assigned, because SetRangeFlags stores
		/// them in struct96_0.startCell.Tag and a later assignment would wipe them.
		/// </summary>
		internal CellArea(Worksheet2 sheet, CellRange range, RangeKind rangeKind)
		{
			this.worksheet = sheet;
			this.struct96_0 = range;
			SetRangeFlags(rangeKind);
		}

		/// <summary>
		/// Semantic conversion.  I wish that C# functions took a super/derived argument
		/// like Java.  Eliminates the need for this method.
		/// </summary>
		internal CellArea ForWorksheet(Worksheet2 sheet)
		{
			// One area is copied by value, including its Tag and so its range kind; several areas
			// make a new CellAreaList that shares the same array instance instead of copying it.
			if(this.GetAreaCount() == 1)
			{
				return new CellArea(sheet, this);
			}
			else
			{
				return new CellAreaList(sheet, ((CellAreaList)this).GetAreaArray(), this.GetRangeFlags());
			}
		}

		/// <summary>
		/// Semantic conversion.  I wish that C# functions took a super/derived argument
		/// like Java.  Eliminates the need for this method.
		/// </summary>
		private CellArea(Worksheet2 sheet, CellArea area)
		{
			// Copying struct96_0 copies its startCell Tag as well, so the range kind carries over
			// to the new sheet.
			worksheet	= sheet;
			struct96_0	= area.struct96_0;
		}

		/// <summary>
		/// Always builds a CellAreaList, even for a list of one range, so IsSingleCell reports
		/// false for the result.
		/// </summary>
		internal static CellArea FromAreas(Worksheet2 sheet, List<CellRange> ranges)
		{
			CellRange[] struct96Array = ranges.ToArray();

			return new CellAreaList(sheet, struct96Array);
		}


		/// <summary>
		/// cellSet must hold at least one range, since the first MoveNext result is not checked. A
		/// single range gives a plain CellArea with no array.
		/// </summary>
		internal static CellArea FromCellSet(Worksheet2 sheet, RangeSet cellSet)
		{
			// CellRange is a value type, so each GetCurrent below writes a copy straight into its
			// target slot.
			RangeSet.RangeEnumerator @struct = new RangeSet.RangeEnumerator(cellSet);
			int len = cellSet.AreaCount();

			@struct.MoveNext();
			CellRange a1;
			@struct.GetCurrent(out a1);

			if(len == 1)
			{
				// This is for making small allocations of 1 element in length
				return new CellArea(sheet, a1);
			}

			// The array is sized from AreaCount, and the loop fills slots 1 to len - 1 after slot
			// 0 takes the first range.
			CellRange[] struct96Array = new CellRange[len];
			struct96Array[0] = a1;
			int i = 1;

			while (@struct.MoveNext())
			{
				@struct.GetCurrent(out struct96Array[i]);
				++i;
			}

			return new CellAreaList(sheet, struct96Array);
		}


		/// <summary>
		/// Splits A_2 on single spaces and parses each token as an A1 reference relative to cell 0,
		/// 0. A token that fails calls ThrowCorruptStream. For example, "A1 B2:C3" gives a
		/// CellAreaList with two areas, while "A1" gives a plain CellArea.
		/// </summary>
		internal static CellArea Parse(Worksheet2 sheet, CalculationSettings settings, string A_2)
		{
			CellRange c; c = new CellRange();
			List<CellRange> list = null;

			int i = 0;
			int num = 0;
			
			// The workbook set's formulaBuffer is reused for every token instead of allocating a
			// new builder.
			WorkbookContext currentReusableParser = sheet.workbookSet;

			while (i < A_2.Length)
			{
				// The shared buffer still holds the previous token, so it is cleared before each
				// token is read.
				currentReusableParser.formulaBuffer.SetLength(0);

				while (i < A_2.Length)
				{
					int j = i;
					++i;

					char c2 = A_2[j];
					// i has already moved past the space, so the next token starts just after it.
					if (c2 == ' ')
						break;

					currentReusableParser.formulaBuffer.Append(c2);
				}

				FormulaCursor @struct = new FormulaCursor(settings, currentReusableParser.formulaBuffer);

				CellRange parsed;
				if(@struct.TryParseReference(0, 0, out parsed, ReferenceStyle.A1, false, false))
				{
					// The first reference is kept in c without a list, so a single reference
					// allocates nothing extra.
					if( num == 0 )
					{
						c = parsed;
					}
					else 
					{
						// The list is created only at the second reference and is seeded with the
						// first one, so areas keep the order in which they appear in the text.
						if(list == null)
						{
							list = new List<CellRange>();
							list.Add( c );
						}
						list.Add(parsed);
					}

					++num;
				}
				else
				{
					currentReusableParser.ThrowCorruptStream();
				}
			}

			if(num == 1)
			{
				return new CellArea(sheet, c);
			}

			return FromAreas(sheet, list);
		}


		/// <summary>
		/// The Primary bit of the range kind marks whole columns, as the per-column branches in
		/// ChangeOutlineLevel and GetOutlineLevel also show.
		/// </summary>
		internal bool CoversEntireColumns()
		{
			return (this.GetRangeFlags() & RangeKind.Primary) != 0;
		}

		/// <summary>
		/// Returns false until a FormatState has been created through GetFormatState; after that it
		/// depends on that state's IsStale.
		/// </summary>
		internal bool HasHyperlinks()
		{
			return (this.Format != null) && this.Format.IsStale();
		}

		internal bool CoversEntireRows()
		{
			// The Secondary bit marks whole rows.
			return (this.GetRangeFlags() & RangeKind.Secondary) != 0;
		}

		internal bool IsSingleCell()
		{
			// A CellAreaList always returns its array here, so a list never counts as a single
			// cell, even when it holds one one-cell area.
			return this.struct96_0.IsSingleCell() && (this.GetAreaArray() == null);
		}

		internal CalculationSettings GetFormulaContext()
		{
			return this.worksheet.GetFormatter();
		}

		internal virtual int GetAreaCount()
		{
			return 1;
		}

		internal Worksheet2 GetWorksheet2()
		{
			return this.worksheet;
		}


		internal void RequireSingleCell()
		{
			if (!this.IsSingleCell())
				throw new InvalidOperationException("Active cell range must be a single cell.");
		}


		internal void CheckSameSheet(IRange range)
		{
			// Compares the worksheet objects by reference, not by name.
			if(this.worksheet != range.Worksheet)
			{
				throw new InvalidOperationException("Unable to perform operation on separate sheets.");
			}
		}

		internal void InvalidateRowHeights()
		{
			// The first area's rows come from struct96_0, so the loop below starts at index 1 to
			// avoid clearing the same rows twice.
			this.worksheet.ClearRowFlags(this.struct96_0.Top(), this.struct96_0.Bottom());

			for (int i = 1; i < this.GetAreaCount(); i++)
			{
				CellRange c = this.GetArea(i);
				this.worksheet.ClearRowFlags(c.Top(), c.Bottom());
			}
		}


		/// <summary>
		/// Tests the first area directly, then the remaining array slots. Slot 0 is skipped because
		/// it holds the same area as struct96_0.
		/// </summary>
		internal bool ContainsCell(int A_0, int A_1)
		{
			if(this.struct96_0.ContainsCell(A_0, A_1))
			{
				return true;
			}

			CellRange[] structs = this.GetAreaArray();
			if (structs != null)
			{
				int i = 0;
				// The pre-increment makes the first index tested 1.
				while(++i < structs.Length)
				{
					if (structs[i].ContainsCell(A_0, A_1))
					{
						return true;
					}
				}
			}

			return false;
		}


		/// <summary>
		/// Searches from A_2 and wraps round, so with 3 areas and A_2 = 2 the order is 2, 0, 1. It
		/// returns false after a full cycle. On success A_2 is set to the matching index. A_2 must
		/// lie in 0 to GetAreaCount - 1.
		/// </summary>
		internal bool TryFindArea(int A_0, int A_1, ref int A_2)
		{
			int i = A_2;

			int max = this.GetAreaCount();
			// When area A_2 already contains the cell, the loop never runs and A_2 is returned
			// unchanged.
			while( false == GetArea(i).ContainsCell(A_0, A_1) )
			{	
				if (++i == max)
				{
					i = 0;
				}

				if (i == A_2)
				{
					return false;
				}
			}
			A_2 = i;
			return true;
		}


		/// <summary>
		/// Equal means the same first area, the same range kind, the same sheet and the same
		/// further areas in order. A CellAreaList and a plain CellArea never match, even when the
		/// list holds only one area, because exactly one of them has an array.
		/// </summary>
		internal bool IsSameRange(CellArea other)
		{
			if (struct96_0.IsSameRangeRef(ref other.struct96_0) && GetRangeFlags() == other.GetRangeFlags() && worksheet == other.worksheet)
			{
				CellRange[] structs = GetAreaArray();
				CellRange[] structsA = other.GetAreaArray();
				
				if (structs != null)
				{
					if (structsA != null && structs.Length == structsA.Length)
					{
						// Slot 0 is skipped because it repeats struct96_0, which was already
						// compared above.
						for (int i = 1; i < structs.Length; i++)
						{
							if (!structs[i].IsSameRangeRef(ref structsA[i]))
								return false;
						}
						return true;
					}
				}
				else if (structsA == null)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Produces a new range whose areas have each gone through ExpandByOne, keeping the range
		/// kind. CellRange is a value type, so only the copies change and this range keeps its
		/// bounds.
		/// </summary>
		internal CellArea CloneRange()
		{
			CellRange[] structs = GetAreaArray();

			if (structs == null)
			{
				CellRange @struct = struct96_0;
				@struct.ExpandByOne();
				return new CellArea(worksheet, @struct, GetRangeFlags());
			}

			CellRange[] structs2 = new CellRange[structs.Length];

			for (int i = 0; i < structs.Length; i++)
			{
				CellRange @struct = structs[i];
				@struct.ExpandByOne();
				structs2[i] = @struct;
			}
			// The base constructor copies structs2[0] into struct96_0, so the first area and slot
			// 0 of the new list agree.
			return new CellAreaList(worksheet, structs2, GetRangeFlags());
		}

		internal void MoveTo(CellArea area)
		{
			WorkbookContext settings = worksheet.workbookSet;
			// Runs only when area shares this workbook set, its workbook is in the context and
			// changes are tracked on its sheet. Otherwise nothing happens.
			if(area.GetWorkbookData() == settings && settings.ContainsWorkbook(area.worksheet.parentWorkbook) && area.worksheet.parentWorkbook.IsOwnedBy(area.worksheet))
			{
				// Only the first area of each range is used: area's block is the source and this
				// range's block is the destination.
				new FormulaNodes.MoveOperation(
					area.worksheet, 
					area.struct96_0.Top(),
					area.struct96_0.FirstColumn(),
					area.struct96_0.Bottom(),
					area.struct96_0.LastColumn(),
					this.worksheet, 
					this.struct96_0.Top(),
					this.struct96_0.FirstColumn(),
					this.struct96_0.Bottom(),
					this.struct96_0.LastColumn()).Execute();
			}
		}

		/// <summary>
		/// Does nothing unless the sheet protects its contents. Otherwise every locked cell in the
		/// range gets an editable format with Locked cleared and ApplyProtection set.
		/// </summary>
		internal void UnlockProtectedCells()
		{
			if (worksheet.ProtectContents)
			{
				CellArea.CellEnumerator struct37 = new CellArea.CellEnumerator(this, false);
				// The enumerator signals the end by returning null from Current.
				while (struct37.Current() != null)
				{
					if (struct37.Current().Locked())
					{
						CellFormat2 class739 = struct37.GetEditable();
						class739.SetLocked(false);
						class739.SetApplyProtection(true);
					}
					struct37.MoveNext();
				}
			}
		}

		/// <summary>
		/// Only the first area is written out. Whole columns are cut off at the used range's bottom
		/// and whole rows at its last column. For example, a whole column C with a used range
		/// ending at row 40 becomes a C1:C40 style span.
		/// </summary>
		internal string GetAddress2()
		{
			CellRange @struct = this.struct96_0;

			if (@struct.IsFullColumn() || @struct.IsFullRow())
			{
				// Can't use GetUsedRange() here, because it will mess up caching.
				worksheet.RecalculateUsedRange();

				if (@struct.IsFullColumn())
				{
					@struct.Bottom(worksheet.fullUsedRange.Bottom());
				}
				if (@struct.IsFullRow())
				{
					@struct.LastColumn(worksheet.fullUsedRange.LastColumn());
				}
			}

			return worksheet.GetRangeText(@struct.Top(), @struct.FirstColumn(), @struct.Bottom(), @struct.LastColumn());
		}

		/// <summary>
		/// Builds a table from area A_0. The first row supplies column names unless NoColumnHeaders
		/// is set; otherwise the names are Column1, Column2 and so on. Column types come from the
		/// first data row, and each remaining row becomes one DataRow.
		/// </summary>
		internal DataTable ToDataTable(int A_0, GetDataFlags flags)
		{
			DataTable dataTable = new DataTable();

			CellRange struct2 = this.GetArea(A_0);
			int method_ = struct2.Top();

			// If we want column headers in the data
			if ((flags & GetDataFlags.NoColumnHeaders) == GetDataFlags.None)
			{
				for(int j = struct2.FirstColumn(); j <= struct2.LastColumn(); j++)
				{
					string methodText = worksheet.GetCellText(method_, j);

					// DataColumnCollection.Add throws DuplicateNameException when two header cells
					// have the same text.
					dataTable.Columns.Add(methodText);
				}

				// The header row is used up, so data starts one row lower.
				++method_;
			}
			else
			{
				for (int j = struct2.FirstColumn(); j <= struct2.LastColumn(); j++)
				{
					// The names count from the area's first column, so columns D to F become
					// Column1, Column2 and Column3.
					dataTable.Columns.Add("Column" + (j - struct2.FirstColumn() + 1));
				}
			}

			// If we want types derived from the actual data
			if (((flags & GetDataFlags.NoColumnTypes) == GetDataFlags.None) && method_ <= struct2.Bottom())
			{
				for(int j = struct2.FirstColumn(); j <= struct2.LastColumn(); j++)
				{
					DataColumn @struct = dataTable.Columns[j - struct2.FirstColumn()];
					RunStore class2 = worksheet.GetColumnRuns(j);

					if( class2.IsWithinSegment(method_) )
					{
						// If we want formatted text only
						if( (flags & GetDataFlags.FormattedText) != GetDataFlags.None )
						{
							@struct.DataType = typeof(string);
						}
						else
						{
							// Value types other than these three leave the column at its default
							// type.
							switch (class2.GetValue(method_))
							{
								case SpreadsheetGear.ValueType.Number:  @struct.DataType = typeof(double);  break;
								case SpreadsheetGear.ValueType.Text:    @struct.DataType = typeof(string);   break;
								case SpreadsheetGear.ValueType.Logical: @struct.DataType = typeof(bool);   break;
							}
						}
					}
				}
			}

			// If we want formatted text only
			if( (flags & GetDataFlags.FormattedText) != GetDataFlags.None )
			{
				// One buffer is reused for every row; Rows.Add copies the values into the new row,
				// so overwriting the buffer afterwards is harmless.
				string[] args = new string[struct2.ColumnCount()];

				while (method_ <= struct2.Bottom())
				{
					for(int j = struct2.FirstColumn(); j <= struct2.LastColumn(); j++)
					{
						args[j - struct2.FirstColumn()] = worksheet.GetCellText(method_, j);
					}

					dataTable.Rows.Add(args);
					++method_;
				}
			}
			else
			{
				object[] args = new object[struct2.ColumnCount()];

				while (method_ <= struct2.Bottom())
				{
					for(int j = struct2.FirstColumn(); j <= struct2.LastColumn(); j++)
					{
						args[j - struct2.FirstColumn()] = worksheet.GetCellValue(method_, j);
					}

					dataTable.Rows.Add(args);
					++method_;
				}
			}

			return dataTable;
		}

		internal ViewMetrics GetFormatSet()
		{
			return this.worksheet.GetViewport();
		}


		/// <summary>
		/// Index 0 reads struct96_0 without touching the array, so it works on a plain CellArea.
		/// Any other index requires a CellAreaList.
		/// </summary>
		internal CellRange GetArea(int A_0)
		{
			if (A_0 != 0)
				return this.GetAreaArray()[A_0];
			else
				return this.struct96_0;
		}

		/// <summary>
		/// Needs one area covering whole rows or columns on an unprotected sheet. It shifts the
		/// outline level by A_0 through AdjustIndent and throws when nothing could change, with the
		/// message naming the direction from the sign of A_0.
		/// </summary>
		internal void ChangeOutlineLevel(int A_0)
		{
			this.CheckSingleArea();
			this.CheckRowsOrColumns();

			this.worksheet.ThrowIfProtected();
			bool flag = false;

			if ((this.GetRangeFlags() & RangeKind.Primary) != 0)
			{
				flag = this.worksheet.AdjustIndent(ref this.worksheet.columnFlagMap, this.struct96_0.FirstColumn(), this.struct96_0.LastColumn(), A_0);
				this.worksheet.OutlinePrefs.MarkColumnsDirty();
			}
			if ((this.GetRangeFlags() & RangeKind.Secondary) != 0)
			{
				// Combined with |= so a change in either columns or rows counts as success.
				flag |= this.worksheet.AdjustIndent(ref this.worksheet.rowFlagMap, this.struct96_0.Top(), this.struct96_0.Bottom(), A_0);
				this.worksheet.OutlinePrefs.MarkRowsDirty();
			}

			if (!flag)
			{
				throw new InvalidOperationException("Outline level cannot be set " + (A_0 > 0 ? "higher." : "lower."));
			}

			this.CommitChange(CalcRequest.Visibility);
		}


		/// <summary>
		/// The worksheet keeps merged areas in worksheet.struct96_0, with mergedAreaCount valid
		/// entries. For each area of this range, entries that overlap it are removed by compacting
		/// the array in place. When merging, the first removed slot is reused for the new area, or
		/// the area is appended if nothing overlapped. Merging then keeps only the first non-empty
		/// cell, moved to the top-left corner.
		/// </summary>
		internal void SetMerged(bool A_0)
		{
			this.CheckNotRowsOrColumns();
			this.CheckNotSingleCells();

			// Validation runs before the merged-area list is touched, so a failure leaves that
			// list unchanged.
			this.ValidateEdit(true, true, true, true);

			CellRange[] structs = this.worksheet.struct96_0;
			int num = this.worksheet.mergedAreaCount;

			int num4 = 0;
			while (num4 < this.GetAreaCount())
			{
				CellRange @struct = this.GetArea(num4);
				bool flag = false;
				int num2 = 0;
				int num5 = 0;
				while (num5 < num)
				{
					if (structs[num5].OverlapsRange(@struct))
					{
						// The flag makes sure that, when merging, the area is written into at most
						// one slot; any further overlapping entries are simply dropped.
						if (!flag & A_0)
						{
							structs[num2++] = @struct;
							flag = true;
						}
					}
					else
					{
						// Non-overlapping entries slide down over the gaps left by dropped ones.
						if (num2 != num5)
						{
							structs[num2] = structs[num5];
						}
						num2++;
					}
					num5++;
				}

				if (!flag & A_0)
				{
					// The array grows to num2 * 3 / 2 + 1 when it is missing or full: no array
					// gives length 1, and a full array of 4 gives 7.
					if ((structs == null) || (num2 == structs.Length))
					{
						CellRange[] structArray = new CellRange[(num2 * 3) / 2 + 1];
						if (num2 != 0)
						{
							ArrayUtil.CopyElements(structs, structArray, num2);
						}
						structs = structArray;
					}
					structs[num2++] = @struct;
				}
				// The count is updated after every area, so later areas of this range are checked
				// against the areas just merged.
				num = num2;
				if (A_0)
				{
					if ((@struct.RowCount() > 1) || (@struct.ColumnCount() > 1))
					{
						if (@struct.RowCount() > 1)
						{
							// These three calls cover the cells below the top-left cell in the
							// first column; the block after them covers every column to the right
							// of the first.
							this.worksheet.ResizeRows(@struct.Top() + 1, @struct.FirstColumn(), @struct.Bottom(), @struct.FirstColumn());
							this.worksheet.SetColumnWidths(@struct.Top() + 1, @struct.FirstColumn(), @struct.Bottom(), @struct.FirstColumn());
							this.worksheet.MoveShapes(@struct.Top() + 1, @struct.FirstColumn(), @struct.Bottom(), @struct.FirstColumn());
						}
						if (@struct.ColumnCount() > 1)
						{
							this.worksheet.ResizeRows(@struct.Top(), @struct.FirstColumn() + 1, @struct.Bottom(), @struct.LastColumn());
							this.worksheet.SetColumnWidths(@struct.Top(), @struct.FirstColumn() + 1, @struct.Bottom(), @struct.LastColumn());
							this.worksheet.MoveShapes(@struct.Top(), @struct.FirstColumn() + 1, @struct.Bottom(), @struct.LastColumn());
						}

						// Scans rows from the top, and columns left to right within each row, for
						// the first cell with content.
						for (int row = @struct.Top(); row <= @struct.Bottom(); row++)
						{
							int num7;
							for (num7 = @struct.FirstColumn(); num7 <= @struct.LastColumn(); num7++)
							{
								if (this.worksheet.HasContent(row, num7))
								{
									break;
								}
							}

							if (num7 <= @struct.LastColumn())
							{
								// When that cell is not already the top-left cell, it is pasted
								// there. For example, in a 3 by 3 merge where only the centre cell
								// has content, that content moves to the top-left cell.
								if ((row != @struct.Top()) || (num7 != @struct.FirstColumn()))
								{
									CalcRequest affected = CalcRequest.None;

									this.worksheet.PasteRangeFrom(this.worksheet, row, num7, row, num7, @struct.Top(), @struct.FirstColumn(), @struct.Top(), @struct.FirstColumn(), true, false, false, true, true, false, false, PasteOperation.None, false, ref affected, false, true, true, false, false);
								}
								// Setting row to Bottom ends the outer loop after the first
								// content found, so only one cell is moved.
								row = @struct.Bottom();
							}
						}
						if (@struct.RowCount() > 1)
						{
							// Clearing runs after the paste, or the moved content would be lost.
							// It clears every cell except the top-left one.
							this.worksheet.ClearCellRange(@struct.Top() + 1, @struct.FirstColumn(), @struct.Bottom(), @struct.FirstColumn(), true);
						}
						if (@struct.ColumnCount() > 1)
						{
							this.worksheet.ClearCellRange(@struct.Top(), @struct.FirstColumn() + 1, @struct.Bottom(), @struct.LastColumn(), true);
						}
						this.worksheet.ApplyBorderEdges(@struct.Top(), @struct.FirstColumn(), @struct.Bottom(), @struct.LastColumn());
					}
				}
				num4++;
			}
			// The array may have been reallocated above, so both the reference and the count are
			// written back.
			this.worksheet.struct96_0 = structs;
			this.worksheet.mergedAreaCount = num;
			this.worksheet.MarkMergeChanged();

			this.CommitChange(CalcRequest.Merge);
		}


		internal void CommitChange(CalcRequest request)
		{
			this.worksheet.NotifyRangeChanged(this, request);
		}


		internal void RaiseChangedEvent()
		{
			this.worksheet.ResetAndNotify(this);
		}


		/// <summary>
		/// Creates the FormatState on first use and caches it in Format for later calls.
		/// </summary>
		private FormatState GetFormatState()
		{
			if (this.Format == null)
			{
				this.Format = new FormatState(this);
			}
			return this.Format;
		}


		private void RefreshNumberFormat()
		{
			// When ShowFlagA is false, no area is touched.
			if(this.worksheet.ShowFlagA())
			{
				for (int i = 0; i < this.GetAreaCount(); i++)
				{
					CellRange c = this.GetArea(i);
					this.worksheet.ApplyRowStyle(c.Top(), c.FirstColumn(), c.Bottom(), c.LastColumn());
				}
			}
		}


		/// <summary>
		/// Calls ApplyRangeAttributes for each area and ORs the results. Alternate is cleared after
		/// every extra area, so it can survive only when the range has a single area.
		/// </summary>
		internal ChangeFlags ValidateEdit(bool A_0, bool A_1, bool A_2, bool A_3)
		{
			ChangeFlags flags = this.worksheet.ApplyRangeAttributes(A_0, A_1, A_2, A_3, this.struct96_0.Top(), this.struct96_0.FirstColumn(), this.struct96_0.Bottom(), this.struct96_0.LastColumn());
			for (int i = 1; i < this.GetAreaCount(); i++)
			{
				CellRange @struct = this.GetArea(i);
				flags |= this.worksheet.ApplyRangeAttributes(A_0, A_1, A_2, A_3, @struct.Top(), @struct.FirstColumn(), @struct.Bottom(), @struct.LastColumn());
				flags &= ~ChangeFlags.Alternate;
			}
			return flags;
		}

		internal void EnsureValid()
		{
			this.worksheet.BeginAccess();
		}

		private void CheckNotRowsOrColumns()
		{
			if ((this.GetRangeFlags() & (RangeKind.Primary | RangeKind.Secondary)) != 0)
			{
				throw new InvalidOperationException("Operation is not valid for entire rows or columns.");
			}
		}

		private void CheckNotSingleCells()
		{
			// Throws if any area, not only the first, is a single cell.
			bool singleCell = this.struct96_0.IsSingleCell();
			if (this.GetAreaArray() != null)
			{
				for (int i = 1; i < this.GetAreaArray().Length; i++)
				{
					singleCell |= this.GetAreaArray()[i].IsSingleCell();
				}
			}
			if (singleCell)
			{
				throw new InvalidOperationException("Operation is not valid for single cells.");
			}
		}

		internal void CheckSingleCell()
		{
			this.CheckNotRowsOrColumns();
			if (!this.IsSingleCell())
			{
				throw new InvalidOperationException("Operation is valid only for single cells.");
			}
		}

		private void CheckSingleColumn()
		{
			// The product is 1 only for one area with one column; two areas give at least 2 and
			// always fail.
			if (this.GetAreaCount() * this.struct96_0.ColumnCount() != 1)
			{
				throw new InvalidOperationException("Operation is valid only for single columns.");
			}
		}

		private void CheckSingleRow()
		{
			if (this.GetAreaCount() * this.struct96_0.RowCount() != 1)
			{
				throw new InvalidOperationException("Operation is valid only for single rows.");
			}
		}

		internal void CheckSingleArea()
		{
			if (this.GetAreaCount() != 1)
			{
				throw new InvalidOperationException("Operation is invalid for multiple areas.");
			}
		}

		private void CheckRowsOrColumns()
		{
			if ((this.GetRangeFlags() & (RangeKind.Primary | RangeKind.Secondary)) == 0)
			{
				throw new InvalidOperationException("Operation is valid only for rows or columns.");
			}
		}

		/// <summary>
		/// Sizes range so that it holds a whole number of copies of this range. With
		/// IsRecalcPending, only visible rows count; if none are visible, A_2 is set and nothing
		/// changes. A_1 swaps rows and columns. For example, with this range at 2 by 3, a 4 by 6
		/// target is left alone, but a 5 by 3 target becomes 2 by 3 at its own top-left and true is
		/// returned.
		/// </summary>
		private bool AlignToMergeGrid(ref CellRange range, bool A_1, out bool A_2)
		{
			A_2 = false;
			int rows = this.struct96_0.RowCount();
			int columns = this.struct96_0.ColumnCount();

			if (this.worksheet.IsRecalcPending)
			{
				rows = this.worksheet.CountVisibleRunLength(ref this.worksheet.rowFlagMap, this.struct96_0.Top(), this.struct96_0.Bottom());
				if (rows == 0)
				{
					A_2 = true;
					return false;
				}
			}

			if (A_1)
			{
				int swap = rows;
				rows = columns;
				columns = swap;
			}

			if (range.RowCount() % rows == 0 && range.ColumnCount() % columns == 0)
			{
				return false;
			}

			int bottom = range.Top() + rows - 1;
			int lastColumn = range.FirstColumn() + columns - 1;
			// Checked before the new bounds are written into range.
			SpreadsheetLimits.ValidateRowColumn(bottom, lastColumn);
			range.Bottom(bottom);
			range.LastColumn(lastColumn);
			return true;
		}

		/// <summary>
		/// Areas are separated by a single space, the same separator Parse splits on.
		/// </summary>
		internal void WriteAddress(ElementWriter2 writer)
		{
			WorkbookContext setting = this.worksheet.GetWorkbookSet();
			bool flag = true;
			for (int i = 0; i < this.GetAreaCount(); i++)
			{
				CellRange @struct = this.GetArea(i);
				if (flag)
				{
					flag = false;
				}
				else
				{
					writer.Writer().WriteString(" ");
				}
				writer.WriteBufferValue(setting.GetAddressBuffer(@struct.Top(), @struct.FirstColumn(), @struct.Bottom(), @struct.LastColumn()));
			}
		}

		/// <summary>
		/// Walks every column of every area in runs. Each run ends at the nearest of the area's
		/// last column, the end of the width run and the end of the flag run. A column whose flags
		/// have the bit worth 8 set counts as width 0. A_0 turns false at the first width that
		/// differs, and the first width read is what GetOverflow receives.
		/// </summary>
		private double GetColumnWidth(out bool A_0)
		{
			ViewMetrics c2 = this.GetFormatSet();
			int i = this.struct96_0.FirstColumn();
			int b = this.struct96_0.LastColumn();
			int layoutType = -1;

			A_0 = true;
			int j = 0;
			while(true)
			{
				// Starting c at b + 1 keeps a run from passing the area's last column.
				int c = b + 1;
				int start;
				int end;
				int width;
				int attribs;

				this.worksheet.columnWidths.GetRangeAt(i, out start, out end, out width);
				if (c > end + 1)
					c = end + 1;

				this.worksheet.columnFlagMap.GetRangeAt(i, out start, out end, out attribs);
				if ((attribs & 8) != 0)
					width = 0;
				if (c > end + 1)
					c = end + 1;

				if (layoutType != width)
				{
					if (layoutType != -1)
					{
						A_0 = false;
						break;
					}
					layoutType = width;
				}

				if ((i = c) > b)
				{
					CellRange[] structs = this.GetAreaArray();
					if ((structs == null) || (++j == structs.Length))
					{
						break;
					}
					i = structs[j].FirstColumn();
					b = structs[j].LastColumn();
				}
			}

			return c2.GetOverflow(layoutType);
		}


		/// <summary>
		/// Returns a new range with the given kind. Whole rows (Secondary) reset the columns of
		/// each area and whole columns (Primary) reset its rows. The array is copied first, so this
		/// range's areas are left unchanged.
		/// </summary>
		private IRange WithRangeFlags(RangeKind rangeKind)
		{
			CellRange[] structs = this.GetAreaArray();

			if (structs == null)
			{
				CellRange @struct = this.struct96_0;

				if ((rangeKind & RangeKind.Secondary) != 0)
				{
					@struct.ResetColumns();
				}
				if ((rangeKind & RangeKind.Primary) != 0)
				{
					@struct.ResetRows();
				}

				return new CellArea(this.worksheet, @struct, rangeKind);
			}

			CellRange[] structs2 = new CellRange[structs.Length];
			ArrayUtil.CopyElements(structs, structs2, structs.Length);

			for (int i = 0; i < structs2.Length; i++)
			{
				if ((rangeKind & RangeKind.Secondary) != 0)
				{
					structs2[i].ResetColumns();
				}
				if ((rangeKind & RangeKind.Primary) != 0)
				{
					structs2[i].ResetRows();
				}
			}
			return new CellAreaList(this.worksheet, structs2, rangeKind);
		}


		
		/// <summary>
		/// Reads the low three bits of the flag maps, first across columns when the range covers
		/// whole columns, then across rows when it covers whole rows. The first value read is
		/// returned. A_0 stays true only if every run in both passes matches it. For example,
		/// columns at level 2 and rows at level 1 give 2 with A_0 false. With neither kind set, the
		/// result is 0 and A_0 is false.
		/// </summary>
		private int GetOutlineLevel(out bool A_0)
		{
			A_0 = false;
			int layoutType = 0;
			bool flag = false;
			for (int i = 0; i < 2; i++)
			{
				int num2;
				int num3;
				RangeMap2 struct2;
				if (i == 0)
				{
					if ((this.GetRangeFlags() & RangeKind.Primary) == 0)
					{
						continue;
					}
					num2 = this.struct96_0.FirstColumn();
					num3 = this.struct96_0.LastColumn();
					struct2 = this.worksheet.columnFlagMap;
				}
				else
				{
					if ((this.GetRangeFlags() & RangeKind.Secondary) == 0)
					{
						continue;
					}
					num2 = this.struct96_0.Top();
					num3 = this.struct96_0.Bottom();
					struct2 = this.worksheet.rowFlagMap;
				}
				int num4 = 0;
				while (true)
				{
					if (!flag)
					{
						layoutType = struct2.GetValue(num2) & 7;
						A_0 = true;
						flag = true;
					}
					else if (layoutType != (struct2.GetValue(num2) & 7))
					{
						A_0 = false;
						// This break leaves only the inner loop, so the row pass still runs; A_0
						// cannot become true again, because it is only set true on the first value
						// read.
						break;
					}

					// Jumps to the start of the next run, so each run is read once instead of cell
					// by cell.
					num2 = struct2.NextBoundary(num2);
					if (num2 <= num3)
					{
						continue;
					}

					CellRange[] structs = this.GetAreaArray();
					if ((structs == null) || (++num4 == structs.Length))
					{
						break;
					}
					if (i == 0)
					{
						num2 = structs[num4].FirstColumn();
						num3 = structs[num4].LastColumn();
					}
					else
					{
						num2 = structs[num4].Top();
						num3 = structs[num4].Bottom();
					}
				}
			}
			return layoutType;
		}


		/// <summary>
		/// Walks rows run by run like GetColumnWidth; the second out value of each GetRangeAt is
		/// used as the run's last row. Rows whose flags have the bit worth 8 count as height 0.
		/// Rows with neither of the bits in 288 are autofitted before their height is read, so the
		/// stored height is current. Heights are stored in twentieths, so a stored 300 returns
		/// 15.0.
		/// </summary>
		internal double GetRowHeight(out bool A_0)
		{
			int left = this.struct96_0.Top();
			int right = this.struct96_0.Bottom();
			int lastWidth = -1;
			A_0 = true;

			int j = 0;
			while (true)
			{
				int tmp96 = right + 1;
				int hidden;
				int outline;
				int attribs;

				this.worksheet.rowFlagMap.GetRangeAt(left, out hidden, out outline, out attribs);

				if (tmp96 > (outline + 1))
				{
					tmp96 = outline + 1;
				}

				int height;
				if ((attribs & 8) == 0)
				{
					if ((attribs & 288) == 0)
					{
						this.worksheet.AutoFitRows(left, Math.Min(right, outline), outline);
					}

					this.worksheet.rowHeights.GetRangeAt(left, out hidden, out outline, out height);

					if (tmp96 > (outline + 1))
					{
						tmp96 = outline + 1;
					}
				}
				else
				{
					height = 0;
				}

				if (lastWidth != height)
				{
					if (lastWidth != -1)
					{
						A_0 = false;
						break;
					}
					lastWidth = height;
				}

				if ((left = tmp96) > right)
				{
					CellRange[] structs10 = this.GetAreaArray();
					if ((structs10 == null) || (++j == structs10.Length))
					{
						break;
					}
					left = structs10[j].Top();
					right = structs10[j].Bottom();
				}
			}

			return lastWidth / 20.0;
		}


		/// <summary>
		/// Stores the width in pixels from ToPixelsClamped. A span covering every column replaces
		/// the width map's default instead of writing a run. A width of 0 leaves stored widths
		/// alone and changes only the column flags.
		/// </summary>
		private void SetColumnWidth(double A_0)
		{
			SpreadsheetLimits.ValidateColumnWidth(A_0);

			this.worksheet.ThrowIfProtected();
			this.InvalidateFormatRange(false, true, false);
			int width = this.GetFormatSet().ToPixelsClamped(A_0);

			int row = this.struct96_0.FirstColumn();
			int column = this.struct96_0.LastColumn();
			int mask = -105;
			int visibility = width == 0 ? 40 : CustomWidthFlag;

			int i = 0;

			while(true)
			{
				if (row != 0 || column != SpreadsheetLimits.MaxColumnIndex)
				{
					if (width != 0)
					{
						worksheet.columnWidths.SetRangeValue(row, column, width);
					}
				}
				else
				{
					// Removing the bit worth 32 persists for later areas, because mask and
					// visibility are not reset between iterations.
					mask &= -33;
					visibility &= -33;
					worksheet.columnFlagMap.SetDefaultValue(worksheet.columnFlagMap.GetDefaultValue() & mask | visibility);
					worksheet.columnWidths.Reset();
					worksheet.columnWidths.SetDefaultValue(width);
					worksheet.HasDefaultColWidth = true;
				}

				worksheet.columnFlagMap.ApplyMask(row, column, mask, visibility);

				CellRange[] structs4 = GetAreaArray();

				if ((structs4 == null) || (++i == structs4.Length))
				{
					break;
				}

				row    = structs4[i].FirstColumn();
				column = structs4[i].LastColumn();
			}

			CommitChange(CalcRequest.Size);
		}


		/// <summary>
		/// Only the first area is changed. A mask of -8 replaces just the low three bits, the same
		/// bits GetOutlineLevel reads.
		/// </summary>
		private void SetOutlineLevel(int A_0)
		{
			if ((this.GetRangeFlags() & RangeKind.Primary) != 0)
			{
				this.worksheet.columnFlagMap.ApplyMask(this.struct96_0.FirstColumn(), this.struct96_0.LastColumn(), -8, A_0);
				this.worksheet.OutlinePrefs.MarkColumnsDirty();
			}
			if ((this.GetRangeFlags() & RangeKind.Secondary) != 0)
			{
				this.worksheet.rowFlagMap.ApplyMask(this.struct96_0.Top(), this.struct96_0.Bottom(), -8, A_0);
				this.worksheet.OutlinePrefs.MarkRowsDirty();
			}
		}


		/// <summary>
		/// For each area, calls UpdateDrawingObjects with the three flags. The area is widened to
		/// the full sheet width when the range covers whole rows, and to the full height when it
		/// covers whole columns.
		/// </summary>
		private void InvalidateFormatRange(bool A_0, bool A_1, bool A_2)
		{
			int left = this.struct96_0.Top();
			int right = this.struct96_0.Bottom();
			int column = this.struct96_0.FirstColumn();
			int width = this.struct96_0.LastColumn();

			int i = 0;
			while (true)
			{
				if (this.CoversEntireRows())
				{
					column = 0;
					width = SpreadsheetLimits.MaxColumnIndex;
				}

				if (this.CoversEntireColumns())
				{
					left = 0;
					right = SpreadsheetLimits.MaxRowIndex;
				}

				this.worksheet.UpdateDrawingObjects(left, column, right, width, A_0, A_1, A_2);

				if (++i == this.GetAreaCount())
				{
					break;
				}
				
				CellRange @struct = this.GetArea(i);
				left = @struct.Top();
				column = @struct.FirstColumn();
				right = @struct.Bottom();
				width = @struct.LastColumn();
			}
		}


		private void SetRowHeight(double A_0)
		{
			SpreadsheetLimits.ValidateRowHeight(A_0);

			worksheet.ThrowIfProtected();
			InvalidateFormatRange(true, false, false);

			// Points become twentieths with rounding, so 15.75 gives 315, and GetRowHeight divides
			// by 20 again.
			int rowHeight = (int)Math.Round(A_0 * 20);
			int top = struct96_0.Top();
			int bottom = struct96_0.Bottom();
			int i = 0;
			int mask = -297;
			int visibility = rowHeight == 0 ? 40 : CustomWidthFlag;

			while (true)
			{
				// Both pane positions are worked out from rowFlagMap before it is changed below. They
				// are stored only after ApplyMask.
				int scrollRow = worksheet.ExpandRange(ref worksheet.rowFlagMap, top, bottom, rowHeight == 0, worksheet.OutlineSettings.GetVisibleScrollRow());
				int lastPaneRow = worksheet.ExpandRange(ref worksheet.rowFlagMap, top, bottom, rowHeight == 0, worksheet.OutlineSettings.GetLastPaneRow());

				// A span covering every row updates the default flags and, when the height is not
				// 0, replaces the height map's default instead of writing a run.
				if (top != 0 || bottom != SpreadsheetLimits.MaxRowIndex)
				{
					if (rowHeight != 0)
					{
						worksheet.rowHeights.SetRangeValue(top, bottom, rowHeight);
					}
				}
				else
				{
					worksheet.rowFlagMap.SetDefaultValue(worksheet.rowFlagMap.GetDefaultValue() & mask | visibility);
					if (rowHeight != 0)
					{
						worksheet.rowHeights.Reset();
						worksheet.rowHeights.SetDefaultValue(rowHeight);
					}
				}

				worksheet.rowFlagMap.ApplyMask(top, bottom, mask, visibility);
				worksheet.OutlineSettings.SetVisibleScrollRow(scrollRow);
				worksheet.OutlineSettings.SetLastPaneRow(lastPaneRow);

				CellRange[] structs2 = GetAreaArray();
				if (structs2 == null || ++i == structs2.Length)
				{
					break;
				}
				top = structs2[i].Top();
				bottom = structs2[i].Bottom();
			}

			CommitChange(CalcRequest.Size);
		}


		private RangeKind GetRangeFlags()
		{
			// The range kind rides in the Tag byte of struct96_0.startCell, so replacing
			// struct96_0 also replaces the kind.
			return (RangeKind)this.struct96_0.startCell.Tag;
		}


		private void SetRangeFlags(RangeKind rangeKind)
		{
			struct96_0.startCell.Tag = (byte)rangeKind;
		}


		/// <summary>
		/// Holds every area, with slot 0 repeating the first. The caller's array is kept as is, not
		/// copied. With the three-argument constructor, the kind is written only into struct96_0,
		/// not into areas[0].
		/// </summary>
		internal sealed class CellAreaList : CellArea
		{
			private readonly CellRange[] areas;

			/// <summary>
			/// The first area becomes struct96_0 and also stays at areas[0]. ranges must hold at least
			/// one element.
			/// </summary>
			internal CellAreaList(Worksheet2 sheet, CellRange[] ranges)
				: base(sheet, ranges[0])
			{
				this.areas = ranges;
			}

			internal CellAreaList(Worksheet2 sheet, CellRange[] ranges, RangeKind rangeKind)
				: base(sheet, ranges[0], rangeKind)
			{
				this.areas = ranges;
			}

			internal override CellRange[] GetAreaArray()
			{
				return this.areas;
			}

			internal override int GetAreaCount()
			{
				return this.areas.Length;
			}
		}


		/// <summary>
		/// Exposes each area of a range as its own range. The indexer goes through IRange.GetArea,
		/// while the enumerator builds fresh CellArea objects.
		/// </summary>
		private sealed class AreaCollection : IAreas, IEnumerable
		{
			private CellArea range;

			public IRange this[int index]
			{
				get { return ((IRange)range).GetArea(index); }
			}

			public IWorkbookSet WorkbookSet
			{
				get { return range.GetWorkbookData(); }
			}

			public int Count
			{
				get { return range.GetAreaCount(); }
			}

			public IEnumerator GetEnumerator()
			{
				CellRange[] structs = range.GetAreaArray();
				int num = (structs == null) ? 1 : structs.Length;
				CellArea[] aclass = new CellArea[num];

				for (int i = 0; i < aclass.Length; i++)
				{
					// Slot 0 is taken from struct96_0 because that is where the range-kind Tag is
					// stored; the array's copy of the first area may lack it.
					aclass[i] = new CellArea(range.worksheet, (i == 0) ? range.struct96_0 : structs[i]);
				}
				return aclass.GetEnumerator();
			}

			internal AreaCollection(CellArea area)
			{
				this.range = area;
			}
		}

		private sealed partial class BorderCollection : IBorders
		{
			/// <summary>
			/// The BordersIndex value is cast to int and used directly as the index into
			/// borderItems.
			/// </summary>
			public IBorder this[BordersIndex index]
			{
				get { return borderItems[(int)index]; }
			}

			internal bool				Loaded;
			private readonly Border[]	borderItems;
			private ColorValue2			borderColorValue;
			private bool				colorDefined;
			private LineStyle			lineStyle;
			private bool				isInside;
			private long				colorValue;
			private readonly CellArea	range;
			private BorderWeight		borderWeight;
			private bool				isLinked;
		}
	}
}
