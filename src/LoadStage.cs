using System.Runtime;

/// <summary>
/// Members are implicitly numbered 0, 1 and 2 in declaration order, so reordering changes stored
/// values.
/// </summary>
internal enum LoadStage
{
	Start,
	Middle,
	End
}
