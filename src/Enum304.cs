/// <summary>
/// Has a single member, so any value of this type is const_0.
/// </summary>
internal enum Enum304
{
	const_0
}
