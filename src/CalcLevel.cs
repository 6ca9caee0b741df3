/// <summary>
/// The level of a BlockNode in the calculation chain, stored in a byte. The low two bits are the
/// chain within a level (GroupKind, mask const_13) and the high bits the tier (BaseKind, mask
/// const_19). const_1 to const_10 are the calculation levels in the order they are calculated.
/// </summary>
internal enum CalcLevel
{
	None = 0x00,
	const_11 = 0x01,
	const_12 = 0x02,
	const_13 = 0x03,
	const_15 = 0x04,
	const_1 = 0x08,
	const_16 = 0x10,
	const_2 = 0x11,
	const_3 = 0x12,
	const_4 = 0x13,
	const_17 = 0x20,
	const_5 = 0x21,
	const_6 = 0x22,
	const_7 = 0x23,
	const_18 = 0x30,
	const_8 = 0x31,
	const_9 = 0x32,
	const_10 = 0x33,
	/// <summary>Level of the engine itself.</summary>
	Engine = 0x30,
	const_19 = 0xF0,
}
