/// <summary>
/// ModeKeyHandler built on a given KeyHandlerBase, adding no members of its own.
/// </summary>
internal class KeyStateAdapter : ModeKeyHandler
{
    internal KeyStateAdapter(KeyHandlerBase handler) : base(handler)
    {
    }
}
