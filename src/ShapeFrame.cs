/// <summary>
/// Passes the input handler and sheet context unchanged to ShapeFrameBase and adds no behavior of
/// its own.
/// </summary>
class ShapeFrame: ShapeFrameBase
{
    internal ShapeFrame(SheetInputHandler inputHandler, SheetContext context)
        : base(inputHandler, context)
    {
    }
}
