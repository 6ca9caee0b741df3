using System;

internal partial class FormulaNodes
{
	internal sealed partial class CellReference3
	{
		/// <summary>
		/// Flag bits of a defined name.
		/// </summary>
		[Flags]
		internal enum Enum160
		{
			Hidden = 1,
		}
	}
}
