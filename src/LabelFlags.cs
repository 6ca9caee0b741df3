/// <summary>
/// Data-label text flags, with the bits of the .xls chart text record (flag_0 and flag_7 are kept in memory only).
/// </summary>
[System.Flags]
internal enum LabelFlags
{
	flag_0 = 1,
	flag_1 = 2,
	flag_2 = 4,
	flag_4 = 16,
	flag_5 = 32,
	flag_6 = 64,
	flag_7 = 128,
	flag_9 = 2048,
	flag_10 = 4096,
	flag_11 = 8192,
	flag_12 = 16384
}
