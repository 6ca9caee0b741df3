/// <summary>
/// Forwards a key handler and shape editor to ShapeInputHandler, adding nothing.
/// </summary>
internal class ContextSourceBinder : ShapeInputHandler
{
	internal ContextSourceBinder(KeyHandlerBase keyHandler, ShapeEditorBase shapeEditor) : base(keyHandler, shapeEditor)
	{
	}
}
