using System;

/// <summary>
/// Options for starting, querying and ending an edit session. Force accepts the entry even when
/// it fails validation, without showing errors.
/// </summary>
[Flags]
internal enum EditOptions
{
	None = 0,
	const_1 = 1,
	Force = 2,
	const_3 = 4,
	Replace = 8
}
