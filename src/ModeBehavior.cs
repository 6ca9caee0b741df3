/// <summary>
/// Adds no behaviour of its own; it only passes the host to ScrollController.
/// </summary>
internal class ModeBehavior : ScrollController
{
    internal ModeBehavior(SheetViewHost host) : base(host)
    {
    }
}
