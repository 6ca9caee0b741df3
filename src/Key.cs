/// <summary>
/// Keyboard keys as the key handlers see them. The values are those of
/// System.Windows.Forms.Keys, so a key code converts by a cast (ControlHelper.ToOptionsState).
/// </summary>
internal enum Key
{
	None = 0,
	Back = 8,
	Tab = 9,
	Enter = 13,
	ShiftKey = 16,
	Escape = 27,
	Space = 32,
	PageUp = 33,
	PageDown = 34,
	End = 35,
	Home = 36,
	Left = 37,
	Up = 38,
	Right = 39,
	Down = 40,
	Delete = 46,
	A = 65,
	B = 66,
	C = 67,
	D = 68,
	F = 70,
	H = 72,
	I = 73,
	L = 76,
	R = 82,
	S = 83,
	U = 85,
	V = 86,
	X = 88,
	Y = 89,
	Z = 90,
	F2 = 113,
	F3 = 114,
	F4 = 115,
	F5 = 116,
	F6 = 117,
	F7 = 118,
	F9 = 120,
	F12 = 123,
	LeftShift = 160,
	RightShift = 161,
	/// <summary>
	/// Reported while an input method editor is composing.
	/// </summary>
	ProcessKey = 229
}
