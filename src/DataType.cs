using System;
using System.Runtime;

/// <summary>
/// Implicit numbering starts at Normal=0, so a default value reads as Normal.
/// </summary>
internal enum DataType
{
	Normal,
	Number,
	Text,
	Boolean,
	Error
}
