using System;

internal partial class FormulaNodes
{
	internal sealed partial class CellReference3
	{
		/// <summary>
		/// Flag bits of a defined name, as the name record of the .xls format keeps them.
		/// </summary>
		[Flags]
		internal enum NameFlags
		{
			Hidden = 1,
			/// <summary>The name stands for a function (macro or add-in) rather than a value.</summary>
			Function = 2,
			/// <summary>A built-in name such as Print_Area.</summary>
			BuiltIn = 32,
		}
	}
}
