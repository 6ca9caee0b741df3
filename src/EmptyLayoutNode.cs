/// <summary>
/// Subclass of UIElement.ElementBase that adds no members; all behaviour is inherited.
/// </summary>
internal class EmptyLayoutNode : UIElement.ElementBase
{
}
