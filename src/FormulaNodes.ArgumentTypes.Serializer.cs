internal partial class FormulaNodes
{
	internal static partial class ArgumentTypes
	{
		internal struct FormulaSerializer
		{
		}

		internal struct BlockSlice
		{
		}
	}
}
