/// <summary>
/// Passes the input handler and sheet context unchanged to ShapeElementBase and adds no behavior of
/// its own.
/// </summary>
class ShapeLayer2: ShapeElementBase
{
    internal ShapeLayer2(SheetInputHandler inputHandler, SheetContext context)
        : base(inputHandler, context)
    {
    }
}
