using System;
using SpreadsheetGear;

internal partial class RunStore
{
	/// <summary>
	/// One run of a column: cells startIndex .. startIndex + length - 1 of one kind, whose values
	/// sit at dataOffset .. dataOffset + length - 1 of the store that the kind names (numbers,
	/// formula slots, or the int store for text indices and logical/error codes).
	/// </summary>
	internal partial struct RunSpec
	{
		internal RunStore.RunKind Kind;

		internal int startIndex;

		internal int length;

		internal int dataOffset;

		internal static readonly object NullValue;

		internal static readonly object DivZeroValue;

		internal static readonly object ValueErrorValue;

		internal static readonly object RefErrorValue;

		internal static readonly object NameErrorValue;

		internal static readonly object NumErrorValue;

		internal static readonly object NAErrorValue;

		internal static readonly object TrueValue;

		internal static readonly object FalseValue;

		/// <summary>
		/// The boxed error values, indexed by the error's number (slot 0 unused).
		/// </summary>
		internal static readonly object[] errorValues;

		/// <summary>
		/// An empty run of the kind starting at start; its cells are allocated later.
		/// </summary>
		internal RunSpec(RunStore.RunKind kind, int start)
		{
			this.Kind = kind;
			this.startIndex = start;
			this.length = 0;
			this.dataOffset = 0;
		}

		/// <summary>
		/// A run over start .. end whose values already sit at offset.
		/// </summary>
		internal RunSpec(RunStore.RunKind kind, int start, int end, int offset)
		{
			this.Kind = kind;
			this.startIndex = start;
			this.length = end - start + 1;
			this.dataOffset = offset;
		}

		/// <summary>
		/// The last position of the run (startIndex - 1 for an empty run).
		/// </summary>
		internal int EndIndex()
		{
			return this.startIndex + this.length - 1;
		}

		internal bool Contains(int position)
		{
			return position >= this.startIndex && position - this.startIndex < this.length;
		}

		internal int DataIndexOf(int position)
		{
			return this.dataOffset + (position - this.startIndex);
		}
	}
}
