using System;

/// <summary>
/// State bits of a BlockNode (stored in a byte).
/// </summary>
[Flags]
internal enum NodeFlags
{
	None = 0,
	flag_1 = 0x01,
	flag_2 = 0x02,
	flag_3 = 0x04,
	flag_4 = 0x80,
	flag_5 = 0x20,
	flag_6 = 0x10,
	flag_7 = 0x40,
	flag_8 = 0x08,
}
