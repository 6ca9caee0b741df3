/// <summary>
/// Passes the input handler and shape editor unchanged to FillToolBase and adds no behavior of its
/// own.
/// </summary>
class CommentShape: FillToolBase
{
    internal CommentShape(SheetInputHandler inputHandler, ShapeEditorBase editor)
        : base(inputHandler, editor)
    {
    }
}
