/// <summary>
/// Values are single bits starting at 2; value 1 has no name.
/// </summary>
[System.Flags]
internal enum ShapeFlags
{
	flag_1 = 2,
	flag_2 = 4,
	flag_3 = 8,
	flag_4 = 16,
	flag_5 = 32,
	flag_6 = 64,
	flag_7 = 128,
	flag_8 = 256,
	flag_9 = 512,
	flag_10 = 1024,
	flag_11 = 2048,
	flag_12 = 4096,
	flag_13 = 8192,
	flag_14 = 16384
}
