/// <summary>
/// Passes the input handler and shape editor unchanged to PositionToolBase and adds no behavior of
/// its own.
/// </summary>
class ButtonShape: PositionToolBase
{
    internal ButtonShape(SheetInputHandler inputHandler, ShapeEditorBase editor)
        : base(inputHandler, editor)
    {
    }
}
