using System;

internal partial class FormulaNodes
{
	/// <summary>
	/// What an aggregate function gathers while its arguments are written back to it: the node
	/// that receives the values (Owner), how cells that are not numbers are handed over (Mode),
	/// running totals for one- and two-pass statistics, and two stacks shared by nested
	/// functions: the values that functions such as PERCENTILE, RANK or MODE collect, and the
	/// counts that MODE keeps for them. Each user saves what it changes and truncates the stacks
	/// back to where it started.
	/// </summary>
	internal struct IterationState
	{
		internal enum AccumulatorMode
		{
			/// <summary>Only numbers are taken; logicals go to the owner as logicals.</summary>
			Numbers = 0,
			/// <summary>Text, FALSE and errors count as zero (an empty value), TRUE as 1.</summary>
			AllValues = 1,
			/// <summary>Text results are read as logicals (AND, OR).</summary>
			Logicals = 2
		}

		/// <summary>How a sheet area was read into the value stack.</summary>
		internal enum IterationMode
		{
			Array
		}

		internal FormulaNodes.FormulaNode Owner;

		internal AccumulatorMode Mode;

		/// <summary>Which pass of a multi-pass statistic is running (0 or 1).</summary>
		internal int Pass;

		/// <summary>
		/// Values counted so far; also the distinct-value count of MODE and the first day of the
		/// date range that holidays are kept from.
		/// </summary>
		internal int Count;

		/// <summary>Last day of the date range that holidays are kept from.</summary>
		internal int High;

		/// <summary>Running sum, or the mean once the first pass is finished.</summary>
		internal double Total;

		/// <summary>Sum gathered in the second pass (squared or absolute deviations).</summary>
		internal double SecondarySum;

		/// <summary>Running logical of AND/OR; for holidays, whether Count..High limits them.</summary>
		internal bool Flag;

		/// <summary>Weekend pattern that holidays are checked against.</summary>
		internal CharBuffer Pattern;

		private double[] values;

		private int valueCount;

		private int[] counts;

		private int countCount;

		private WorksheetBase cachedSheet;

		private CellRange cachedArea;

		private IterationMode cachedMode;

		private AccumulatorMode cachedAccumulator;

		private int cachedStamp;

		private double[] cachedValues;

		/// <summary>
		/// True when text, FALSE and errors are to be passed on as empty values (counted as zero)
		/// and TRUE as the number 1.
		/// </summary>
		internal bool CountsAllValues()
		{
			return this.Mode == AccumulatorMode.AllValues;
		}

		/// <summary>True when text results are to be read as logicals.</summary>
		internal bool CollectsLogicals()
		{
			return this.Mode == AccumulatorMode.Logicals;
		}

		/// <summary>Makes sure the value and count stacks have storage before a collection.</summary>
		internal void Begin()
		{
			if (this.values == null)
			{
				this.values = new double[16];
			}
			if (this.counts == null)
			{
				this.counts = new int[16];
			}
		}

		/// <summary>
		/// Ends a collection. Once nothing is left on a stack its storage is released, so one
		/// large range does not keep its memory for the life of the evaluation state.
		/// </summary>
		internal void End()
		{
			if (this.valueCount == 0)
			{
				this.values = null;
			}
			if (this.countCount == 0)
			{
				this.counts = null;
			}
		}

		internal double[] GetValues()
		{
			return this.values;
		}

		internal int ValueCount()
		{
			return this.valueCount;
		}

		/// <summary>Drops the values above start.</summary>
		internal void Truncate(int start)
		{
			this.valueCount = start;
		}

		private void ReserveValues(int count)
		{
			int needed = this.valueCount + count;
			if (this.values == null || needed > this.values.Length)
			{
				double[] grown = new double[Math.Max(needed, this.values == null ? 16 : this.values.Length * 2)];
				if (this.values != null)
				{
					Array.Copy(this.values, grown, this.valueCount);
				}
				this.values = grown;
			}
		}

		internal void AddNumber(double value)
		{
			this.ReserveValues(1);
			this.values[this.valueCount++] = value;
		}

		internal void AddNumbers(double[] source, int start, int count)
		{
			this.ReserveValues(count);
			Array.Copy(source, start, this.values, this.valueCount, count);
			this.valueCount += count;
		}

		internal void AddValues(Worksheet2.ResultSlot[] source, int start, int count)
		{
			this.ReserveValues(count);
			for (int i = 0; i < count; i++)
			{
				this.values[this.valueCount++] = source[start + i].GetNumberValue();
			}
		}

		/// <summary>An empty value is collected as zero.</summary>
		internal void AddZero()
		{
			this.AddNumber(0.0);
		}

		/// <summary>Sorts the values from start to the top of the stack in ascending order.</summary>
		internal void SortFrom(int start)
		{
			if (this.valueCount - start > 1)
			{
				IntrospectiveSort.SortDoubleSegment(this.values, start, this.valueCount - start);
			}
		}

		internal int[] GetCounts()
		{
			return this.counts;
		}

		internal int CountsLength()
		{
			return this.countCount;
		}

		internal void AddCount(int count)
		{
			if (this.counts == null || this.countCount == this.counts.Length)
			{
				int[] grown = new int[this.counts == null ? 16 : this.counts.Length * 2];
				if (this.counts != null)
				{
					Array.Copy(this.counts, grown, this.countCount);
				}
				this.counts = grown;
			}
			this.counts[this.countCount++] = count;
		}

		/// <summary>Drops the counts above start.</summary>
		internal void TruncateCounts(int start)
		{
			this.countCount = start;
		}

		/// <summary>
		/// When the sorted values of this area of sheet were kept by RememberArea in the same
		/// calculation (the engine's calc id has not moved on) and for the same mode, pushes them
		/// again and returns true; the area then need not be read.
		/// </summary>
		internal bool TryReuseArea(ref CalcEngine.EvalState state, IterationMode mode, WorksheetBase sheet, ref CellRange area)
		{
			if (this.cachedValues == null || this.cachedSheet != sheet || this.cachedMode != mode || this.cachedAccumulator != this.Mode || !this.cachedArea.IsSameRangeRef(ref area) || this.cachedStamp != state.Compiler.GetCalcId())
			{
				return false;
			}
			this.AddNumbers(this.cachedValues, 0, this.cachedValues.Length);
			return true;
		}

		/// <summary>
		/// Keeps a copy of the values from start to the top of the stack (an area of sheet, read
		/// and sorted) for TryReuseArea, stamped with the engine's calc id.
		/// </summary>
		internal void RememberArea(ref CalcEngine.EvalState state, IterationMode mode, WorksheetBase sheet, ref CellRange area, int start)
		{
			double[] copy = new double[this.valueCount - start];
			if (copy.Length != 0)
			{
				Array.Copy(this.values, start, copy, 0, copy.Length);
			}
			this.cachedValues = copy;
			this.cachedSheet = sheet;
			this.cachedArea = area;
			this.cachedMode = mode;
			this.cachedAccumulator = this.Mode;
			this.cachedStamp = state.Compiler.ResetCalcIdFlag();
		}
	}
}
