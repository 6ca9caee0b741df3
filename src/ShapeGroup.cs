/// <summary>
/// Passes the input handler and sheet context unchanged to ShapeContainerBase and adds no behavior
/// of its own.
/// </summary>
class ShapeGroup: ShapeContainerBase
{
    internal ShapeGroup(SheetInputHandler inputHandler, SheetContext context)
        : base(inputHandler, context)
    {
    }
}
