/// <summary>
/// Mode behaviour that reports scrolling as inactive by making IsScrollActive return false.
/// </summary>
internal class ReadOnlyBehavior : ModeBehavior
{
    internal ReadOnlyBehavior(SheetViewHost host) : base(host)
    {
    }

    internal override bool IsScrollActive()
    {
        return false;
    }
}
