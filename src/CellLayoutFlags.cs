/// <summary>
/// Each value is one bit, so flags combine freely.
/// </summary>
[System.Flags]
internal enum CellLayoutFlags
{
	Default = 0,
	Merged = 1,
	Locked = 2,
	Formula = 4,
	Pending = 8,
	Overlays = 16,
	ShrinkToFit = 32,
	Overflowing = 64,
	Indented = 128,
	TopEdge = 256,
	BottomEdge = 512,
	RightAligned = 1024,
	Text = 2048,
	TopBorder = 4096,
	LeftBorder = 8192
}
