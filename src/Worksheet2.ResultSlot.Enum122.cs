using System;

internal partial class Worksheet2
{
	internal partial struct ResultSlot
	{
		[Flags]
		internal enum Enum122
		{
			flag_1 = 1,
			flag_3 = 4,
		}
	}
}
