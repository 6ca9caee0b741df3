using System;

/// <summary>
/// The border edges a border page edits. Outside is the four outer edges, Inside the two inner
/// ones.
/// </summary>
[Flags]
internal enum BorderEdges
{
	None = 0,
	Top = 1,
	Left = 2,
	Bottom = 4,
	Right = 8,
	InsideVertical = 16,
	InsideHorizontal = 32,
	Outside = Top | Left | Bottom | Right,
	Inside = InsideVertical | InsideHorizontal,
	All = Outside | Inside
}
