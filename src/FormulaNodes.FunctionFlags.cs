using System;

internal partial class FormulaNodes
{
	/// <summary>
	/// Properties of a formula node: what kind of value it returns, whether it is constant or
	/// volatile, and how its result depends on the cell it is evaluated in. Members whose meaning
	/// the code does not show keep their numbered names.
	/// </summary>
	[Flags]
	internal enum FunctionFlags
	{
		None = 0,
		/// <summary>Set on references with a relative part.</summary>
		flag_1 = 0x1,
		/// <summary>Set on references with an absolute part.</summary>
		flag_2 = 0x2,
		flag_3 = 0x4,
		flag_4 = 0x8,
		/// <summary>The result may differ for each cell the node is evaluated in.</summary>
		flag_5 = 0x10,
		/// <summary>The result is the same for every cell the node is evaluated in.</summary>
		flag_6 = 0x20,
		Constant = 0x40,
		/// <summary>Returns a number.</summary>
		Number = 0x80,
		/// <summary>Returns text.</summary>
		Text = 0x100,
		/// <summary>Returns a logical value.</summary>
		Boolean = 0x200,
		/// <summary>Returns an error value.</summary>
		Error = 0x400,
		/// <summary>Returns a reference.</summary>
		flag_12 = 0x800,
		/// <summary>Wrapped in parentheses when written (array-class nodes always are).</summary>
		flag_13 = 0x1000,
		/// <summary>Recalculated on every calculation.</summary>
		Volatile = 0x2000,
		/// <summary>Computed from its arguments.</summary>
		flag_15 = 0x4000,
		flag_16 = 0x8000,
		flag_17 = 0x10000,
		flag_18 = 0x20000,
		/// <summary>Set on the functions whose reference is worked out when they run (INDIRECT, OFFSET).</summary>
		ContextDependent = 0x40000,
		/// <summary>
		/// The bits that a node takes from its operands (see the FormulaNode constructor): the
		/// kinds of reference, whether the result differs by cell or is the same for every cell,
		/// the re-check of names and custom functions (IsDirty, IsDeferred) and volatility.
		/// </summary>
		flag_19 = flag_1 | flag_2 | flag_3 | flag_4 | flag_5 | flag_6 | Volatile | ContextDependent,
		/// <summary>The result-type bits.</summary>
		ResultTypeMask = Number | Text | Boolean | Error,
	}
}
