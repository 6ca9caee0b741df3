using System;

internal partial class FormulaNodes
{
	internal abstract partial class FormulaNode
	{
		/// <summary>
		/// Outcome of Resolve. None means the node must wait (the frame was reset or retargeted);
		/// flag_1 | flag_2 means it resolved in place. Results are combined with &amp;.
		/// </summary>
		[Flags]
		internal enum EvalResult
		{
			None = 0,
			flag_1 = 1,
			flag_2 = 2,
		}
	}
}
