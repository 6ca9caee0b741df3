using System;
using System.Runtime;

/// <summary>
/// What an in-cell or shape text editor takes: Inline for line breaks in the text, Formula for the
/// text's formatted runs. Both editors take both (Middle).
/// </summary>
[Flags]
internal enum LoadStage
{
	Start = 0,
	Inline = 1,
	Formula = 2,
	Middle = Inline | Formula,
	End = 4
}
