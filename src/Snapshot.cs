/// <summary>
/// Has no members, so instances differ only by reference; sealed against subclassing.
/// </summary>
internal sealed class Snapshot
{
}
