using System;

[Flags]
internal enum ViewSyncMode
{
	/// <summary>
	/// flag_0 is 0, so HasFlag(flag_0) is true for every value. The other three are single bits
	/// combined with |.
	/// </summary>
	flag_0 = 0,
	flag_1 = 1,
	flag_2 = 2,
	flag_3 = 4
}
