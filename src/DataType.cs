using System;
using System.Runtime;

/// <summary>
/// Implicit numbering starts at Empty=0, so a default value reads as Empty.
/// </summary>
internal enum DataType
{
	Empty,
	Number,
	Text,
	Boolean,
	Error
}
