using System;

/// <summary>
/// A flags set: None is the empty set and flag_0 is its lowest bit.
/// </summary>
[Flags]
internal enum ActionFlags
{
	None = 0,
	flag_0 = 1
}
