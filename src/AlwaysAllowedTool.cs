/// <summary>
/// Base for tools that claim every pointer event, wherever it is.
/// </summary>
internal abstract class AlwaysAllowedTool : InteractionTool
{
    internal AlwaysAllowedTool(SheetInputHandler handler) : base(handler)
    {
    }

    internal override bool CanHandle(SlotLayout A_0)
    {
        return true;
    }
}
