/*
 * Holds the cell values of several areas and lets callers treat them as one flat run of cells or
 * address them by position. Each RangeArea pairs a value array with sheet bounds and an optional
 * sheet, and AreaCollection keeps the areas in list order plus a rowMajor flag that decides
 * whether areas stack by rows or by columns. Lookups by flat offset walk the list, subtracting
 * each area's cell count until the offset falls inside one. ComputeStatistics and FillSequence
 * store min, max, sums, smallest step and a sorted flag, which the getters only return until one
 * of them runs again.
 */
using System;
using System.Collections.Generic;
using SpreadsheetGear;

using ArrayResult = FormulaNodes.ArrayResult;
using ResultSink = FormulaNodes.ResultSink;

internal class RangeArea
{
	/// <summary>
	/// Every flat offset used by the lookup methods counts cells across the areas in list order, so
	/// reordering the list changes which cell an offset names.
	/// </summary>
	internal class AreaCollection
	{
		private readonly List<RangeArea> areas;

		private readonly Workbook2 workbook;

		/// <summary>
		/// Starts true. When true, GetCellByPosition stacks areas by rows and GetMaxLength takes
		/// column counts; when false, the reverse.
		/// </summary>
		private bool rowMajor;

		/// <summary>
		/// ResizeGrid sets this to areas times the two sizes, and FillSequence writes numbers only
		/// when it is nonzero.
		/// </summary>
		private int index;

		private double minValue;

		private double maxValue;

		private double sum;

		private double maxAbs;

		private double absSum;

		/// <summary>
		/// Smallest absolute difference between consecutive counted values, or 0 when fewer than
		/// two values were counted.
		/// </summary>
		private double minStep;

		/// <summary>
		/// True when no counted value is smaller than the value counted just before it.
		/// </summary>
		private bool sorted;

		internal AreaCollection(Workbook2 book)
		{
			workbook = book;
			areas = new List<RangeArea>();
			rowMajor = true;
		}

		/// <summary>
		/// Empty cells and #N/A errors set nothing. A Name2 cell sets Second, and any other cell,
		/// including any other error, sets First.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		internal Bits ContentFlags()
		{
			Bits flags = Bits.NoneBit;
			for (int i = 0; i < areas.Count; i++)
			{
				ArrayResult range = areas[i].Range();
				int num = range.Count();
				int j = 0;
				while (j < num)
				{
					ResultSink cell = range.GetCell(j);
					switch (cell.GetKind())
					{
					case FormulaNodes.ArgumentKind.ErrorValue:
						if (cell.method_0() != ValueError.NA)
						{
							flags |= Bits.First;
						}
						break;
					case FormulaNodes.ArgumentKind.Name2:
						flags |= Bits.Second;
						break;
					case FormulaNodes.ArgumentKind.Empty2:
						break;
					default:
						flags |= Bits.First;
						break;
					}
					// Once flags equals Both, the scan returns without reading the remaining
					// cells.
					if (flags == Bits.Both)
					{
						return flags;
					}
					j++;
					continue;
				}
			}
			return flags;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool AllHaveSheet()
		{
			for (int i = 0; i < areas.Count; i++)
			{
				if (areas[i].sheet == null)
				{
					return false;
				}
			}
			return true;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool IsMultiColumn()
		{
			// Looks only at the first area and its row count, and is false when there are no
			// areas.
			if (areas.Count > 0)
			{
				return areas[0].Range().Rows() > 1;
			}
			return false;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool HasTwoDimensionalArea()
		{
			for (int i = 0; i < areas.Count; i++)
			{
				ArrayResult range = areas[i].Range();
				if (range.Rows() > 1 && range.Columns() > 1)
				{
					return true;
				}
			}
			return false;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool IsSingleArea()
		{
			return AreaCount() == 1;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool IsSorted()
		{
			return sorted;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int GetMaxLength()
		{
			// Starts at 1, so the result is 1 when no area has more than one row and more than one
			// column. Example: rowMajor with areas 3x4 and 5x2 gives max(1, 4) = 4, since the 5x2
			// area counts too and adds 2.
			int num = 1;
			for (int i = 0; i < areas.Count; i++)
			{
				ArrayResult range = areas[i].Range();
				int num2 = range.Rows();
				int num3 = range.Columns();
				if (num2 > 1 && num3 > 1)
				{
					num = ((!rowMajor) ? Math.Max(num, num2) : Math.Max(num, num3));
				}
			}
			return num;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool RowMajor()
		{
			return rowMajor;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal void RowMajor(bool A_0)
		{
			rowMajor = A_0;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int AreaCount()
		{
			return areas.Count;
		}

		/// <summary>
		/// Grows by appending new empty areas or trims from the end, so areas at lower indexes keep
		/// their content; a negative count makes RemoveRange throw.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		internal void SetAreaCount(int A_0)
		{
			int count = areas.Count;
			if (count < A_0)
			{
				while (areas.Count < A_0)
				{
					areas.Add(new RangeArea());
				}
			}
			else if (count > A_0)
			{
				areas.RemoveRange(A_0, count - A_0);
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal double MinValue()
		{
			return minValue;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal double MinStep()
		{
			return minStep;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal double MaxValue()
		{
			return maxValue;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal double MaxAbs()
		{
			return maxAbs;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal double Sum()
		{
			return sum;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal double AbsSum()
		{
			return absSum;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int Index()
		{
			return index;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal void Index(int A_0)
		{
			index = A_0;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal List<RangeArea> Areas()
		{
			return areas;
		}

		internal void CopyFrom(AreaCollection source)
		{
			// Resizing first makes areas[i] exist for every source index. Each area then copies
			// content in place and ends with no sheet.
			int num = source.AreaCount();
			SetAreaCount(num);
			for (int i = 0; i < num; i++)
			{
				areas[i].CopyFrom(source.areas[i]);
			}
			rowMajor = source.rowMajor;
			minValue = source.minValue;
			minStep = source.minStep;
			maxValue = source.maxValue;
			maxAbs = source.maxAbs;
			sorted = source.sorted;
			sum = source.sum;
			absSum = source.absSum;
			index = source.index;
		}

		/// <summary>
		/// Maps a flat offset to the style of the sheet cell it came from. The offset must be below
		/// the total cell count, or the loop walks past the list and indexing throws.
		/// </summary>
		internal NumberFormat2 GetCellAt(int A_0)
		{
			int num = 0;
			RangeArea area;
			int num2;
			while (true)
			{
				area = areas[num];
				num2 = area.Range().Count();
				if (A_0 < num2)
				{
					break;
				}
				A_0 -= num2;
				num++;
			}
			// Without a sheet, the first entry of the workbook's collection is returned instead.
			Worksheet2 sheet = area.Sheet();
			if (sheet != null)
			{
				CellRange extent = area.Extent();
				int num3 = extent.RowCount();
				int num4 = extent.ColumnCount();
				// When the extent holds a different number of cells than the value array, the walk
				// below skips hidden rows or columns instead of computing the position directly.
				bool flag = extent.CellCount() != area.Range().Count();
				int row;
				int column;
				// Extents at least as tall as wide are read row by row, others column by column.
				if (num3 >= num4)
				{
					if (flag)
					{
						row = extent.Top();
						while (true)
						{
							// Hidden rows use up no offset; each visible row uses num4 cells until
							// the offset fits inside one row.
							if (sheet.IsRowHiddenFlag(row))
							{
								row++;
								continue;
							}
							if (A_0 < num4)
							{
								break;
							}
							A_0 -= num4;
							row++;
						}
						column = extent.FirstColumn() + A_0;
					}
					else
					{
						// Example: an extent with top 10, first column 2 and 4 columns, offset 9
						// gives row 9/4 = 2 and column 9 - 8 + 2 = 3, so cell (12, 3).
						row = A_0 / num4;
						column = A_0 - row * num4 + extent.FirstColumn();
						row += extent.Top();
					}
				}
				else if (flag)
				{
					column = extent.FirstColumn();
					while (true)
					{
						// Hidden columns use up no offset; each visible column uses num3 cells.
						if (sheet.IsColumnHidden(column))
						{
							column++;
							continue;
						}
						if (A_0 < num3)
						{
							break;
						}
						A_0 -= num3;
						column++;
					}
					row = extent.Top() + A_0;
				}
				else
				{
					// Example: with 3 rows, offset 7 gives column 2 and row 7 - 6 = 1 inside the
					// extent.
					column = A_0 / num3;
					row = A_0 - column * num3 + extent.Top();
					column += extent.FirstColumn();
				}
				return sheet.GetCellStyle(row, column);
			}
			return workbook.GetFontCollectionState().GetEntry(0);
		}

		/// <summary>
		/// num holds the cell count of earlier areas, so A_0 - num is the index inside the matching
		/// area; an offset at or past the total gives null.
		/// </summary>
		internal ResultSink GetCellByOffset(int A_0)
		{
			int num = 0;
			for (int i = 0; i < areas.Count; i++)
			{
				ArrayResult range = areas[i].Range();
				int num2 = range.Count();
				if (A_0 < num + num2)
				{
					return range.GetCell(A_0 - num);
				}
				num += num2;
			}
			return null;
		}

		/// <summary>
		/// A_1 picks a row (rowMajor) or column across the stacked areas, and A_0 counts back from
		/// the last column or row. Example: rowMajor, areas of 2 and 3 rows by 4 columns, A_1 = 3,
		/// A_0 = 0 gives cell (1, 3) of the second area.
		/// </summary>
		internal ResultSink GetCellByPosition(int A_0, int A_1)
		{
			int num = 0;
			for (int i = 0; i < areas.Count; i++)
			{
				ArrayResult range = areas[i].Range();
				if (rowMajor)
				{
					int num2 = range.Rows();
					if (A_1 < num + num2)
					{
						int num3 = range.Columns() - A_0 - 1;
						if (num3 < 0)
						{
							return null;
						}
						return range.GetCell(A_1 - num, num3);
					}
					num += num2;
				}
				else
				{
					int num4 = range.Columns();
					if (A_1 < num + num4)
					{
						int num5 = range.Rows() - A_0 - 1;
						if (num5 < 0)
						{
							return null;
						}
						return range.GetCell(num5, A_1 - num);
					}
					num += num4;
				}
			}
			return null;
		}

		/// <summary>
		/// A_1 reports the cell's kind: Center for a missing or empty cell, End with the stored
		/// number for #NUM!, Stretch for #N/A, Start otherwise. Booleans give 1 or 0, and other
		/// kinds and errors give 0.
		/// </summary>
		internal double GetNumericValue(int A_0, out Alignment2 A_1)
		{
			ResultSink cell = GetCellByOffset(A_0);
			double result = 0.0;
			A_1 = Alignment2.Start;
			if (cell != null)
			{
				switch (cell.GetKind())
				{
				case FormulaNodes.ArgumentKind.Empty2:
					A_1 = Alignment2.Center;
					break;
				case FormulaNodes.ArgumentKind.Number2:
					result = cell.NumericValue;
					break;
				case FormulaNodes.ArgumentKind.Boolean:
					result = (cell.LogicalValue ? 1.0 : 0.0);
					break;
				case FormulaNodes.ArgumentKind.ErrorValue:
					switch (cell.method_0())
					{
					case ValueError.Num:
						A_1 = Alignment2.End;
						result = cell.NumericValue;
						break;
					case ValueError.NA:
						A_1 = Alignment2.Stretch;
						break;
					}
					break;
				}
			}
			else
			{
				A_1 = Alignment2.Center;
			}
			return result;
		}

		internal void ComputeStatistics(ref CalcEngine.EvalState state, Permissions A_1, bool A_2)
		{
			double num = 0.0;
			double num2 = 0.0;
			double num3 = 0.0;
			double num4 = 0.0;
			// MaxValue marks that no step has been seen yet; it turns into 0 at the end.
			double num5 = double.MaxValue;
			double num6 = 0.0;
			double num7 = 0.0;
			bool flag = true;
			bool flag2 = false;
			// With View set, cells for which method_5 is false count as 0 instead of being
			// skipped. Edit is applied after that, so any value at or below zero is dropped and
			// marked #NUM! through method_1 unless method_4 is true.
			bool flag3 = (A_1 & Permissions.View) != 0;
			bool flag4 = (A_1 & Permissions.Edit) != 0;
			for (int i = 0; i < areas.Count; i++)
			{
				ArrayResult range = areas[i].Range();
				int num8 = range.Count();
				for (int j = 0; j < num8; j++)
				{
					ResultSink cell = range.GetCell(j);
					// With A_2 set, method_34 runs on each cell before its value is read, so the
					// statistics see the cell after that call.
					if (A_2)
					{
						cell.method_34(ref state);
					}
					bool flag5;
					double num9;
					if (cell.method_5())
					{
						num9 = cell.NumericValue;
						flag5 = true;
					}
					else
					{
						num9 = 0.0;
						flag5 = flag3;
					}
					if (flag4 && num9 <= 0.0)
					{
						if (!cell.method_4())
						{
							cell.method_1(ValueError.Num);
						}
						flag5 = false;
					}
					if (!flag5)
					{
						continue;
					}
					double num10 = Math.Abs(num9);
					if (num10 > num4)
					{
						num4 = num10;
					}
					num6 += num10;
					num2 += num9;
					if (flag2)
					{
						if (num9 < num)
						{
							num = num9;
						}
						else if (num9 > num3)
						{
							num3 = num9;
						}
						// Steps compare with the previous counted value, because skipped cells
						// never update num7. Example: counted 5, 2, 4 give steps 3 and 2, so min
						// step 2 and sorted false.
						double num11 = Math.Abs(num9 - num7);
						if (num11 < num5)
						{
							num5 = num11;
						}
						if (num9 < num7)
						{
							flag = false;
						}
					}
					else
					{
						// The first counted value seeds both min and max; step and order checks
						// start from the second.
						num = (num3 = num9);
						flag2 = true;
					}
					num7 = num9;
				}
			}
			minValue = num;
			maxValue = num3;
			sum = num2;
			maxAbs = num4;
			absSum = num6;
			minStep = ((num5 != double.MaxValue) ? num5 : 0.0);
			sorted = flag;
		}

		/// <summary>
		/// With Index nonzero, writes 1 into every cell, rising by one per cell when A_0 is true,
		/// and sets the caches to match. With Index zero it writes nothing and zeroes them, still
		/// marking the data sorted. Example: 3 cells with A_0 give 1, 2, 3, max 3, sum 6.
		/// </summary>
		internal void FillSequence(bool A_0)
		{
			double num = 0.0;
			double num2 = 0.0;
			double num3 = 0.0;
			double num4 = 0.0;
			if (Index() != 0)
			{
				double num5 = 1.0;
				num = (num4 = num5);
				for (int i = 0; i < areas.Count; i++)
				{
					ArrayResult range = areas[i].Range();
					int num6 = range.Count();
					for (int j = 0; j < num6; j++)
					{
						num3 += num5;
						num2 = num5;
						range.GetCell(j).SetNumber(num5);
						if (A_0)
						{
							num5 += 1.0;
						}
					}
				}
			}
			minValue = num;
			maxValue = (maxAbs = num2);
			sum = (absSum = num3);
			minStep = num4;
			sorted = true;
		}

		/// <summary>
		/// Runs method_34 on every cell of every area in list order, all with the same state
		/// variable.
		/// </summary>
		internal void ApplyStyle(CalcEngine.EvalState A_0)
		{
			for (int i = 0; i < areas.Count; i++)
			{
				ArrayResult range = areas[i].Range();
				int num = range.Count();
				for (int j = 0; j < num; j++)
				{
					range.GetCell(j).method_34(ref A_0);
				}
			}
		}

		/// <summary>
		/// Example: 2 areas resized with 3 and 4 give Index 24, which lets FillSequence write.
		/// </summary>
		internal void ResizeGrid(int A_0, int A_1, int A_2)
		{
			SetAreaCount(A_0);
			for (int i = 0; i < areas.Count; i++)
			{
				areas[i].Range().Resize(A_1, A_2);
			}
			Index(A_0 * A_1 * A_2);
		}
	}

	/// <summary>
	/// Created lazily by Range with arguments (1, 1), so Range never returns null.
	/// </summary>
	private ArrayResult values;

	private CellRange bounds;

	/// <summary>
	/// Null when the area has no sheet; CopyFrom and ClearSheet both clear it, and GetCellAt then
	/// uses the workbook fallback.
	/// </summary>
	private Worksheet2 sheet;

	[System.Runtime.CompilerServices.SpecialName]
	internal ArrayResult Range()
	{
		return values ?? (values = new ArrayResult(1, 1));
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal CellRange Extent()
	{
		return bounds;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal Worksheet2 Sheet()
	{
		return sheet;
	}

	internal void ClearSheet()
	{
		sheet = null;
	}

	internal void CopyFrom(RangeArea source)
	{
		// A source with a value array gets a new ArrayResult built from it; without one this
		// area's array is dropped and recreated lazily by Range.
		if (source.values != null)
		{
			values = new ArrayResult(source.values);
		}
		else
		{
			values = null;
		}
		bounds = source.bounds;
		sheet = null;
	}

	internal void SetSheetAndBounds(Worksheet2 worksheet, int A_1, int A_2, int A_3, int A_4)
	{
		sheet = worksheet;
		bounds.SetBounds(A_1, A_2, A_3, A_4);
	}
}
