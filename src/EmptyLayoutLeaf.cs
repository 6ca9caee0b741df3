/// <summary>
/// Subclass of ChartElementBase that adds no members; all behaviour is inherited.
/// </summary>
internal class EmptyLayoutLeaf : UIElement.ElementBase.ChartElementBase
{
}
