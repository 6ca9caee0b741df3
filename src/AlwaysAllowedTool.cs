/// <summary>
/// Base for tools that claim every pointer event, wherever it is.
/// </summary>
internal abstract class AlwaysAllowedTool : InteractionTool
{
    internal AlwaysAllowedTool(SheetInputHandler A_0) : base(A_0)
    {
    }

    internal override bool CanHandle(SlotLayout A_0)
    {
        return true;
    }
}
