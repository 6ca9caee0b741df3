using System;

/// <summary>
/// State bits of a BlockNode (stored in a byte). The values follow the masks that BlockNode clears
/// by number: 8 when a block is calculated (flag_5, set by MarkDirty), 16 before a new walk
/// (flag_6, set with flag_5 by PropagatePins), 32 once an expanded block is reordered (flag_7) and
/// 64 after each iteration pass that changed a value (flag_8, set by SetLocked). flag_4 marks the
/// chains whose blocks are iterated (the circular chain3 of each level, see CalcBase).
/// </summary>
[Flags]
internal enum NodeFlags
{
	None = 0,
	flag_1 = 0x01,
	flag_2 = 0x02,
	flag_3 = 0x04,
	flag_4 = 0x80,
	flag_5 = 0x08,
	flag_6 = 0x10,
	flag_7 = 0x20,
	flag_8 = 0x40,
}
