internal class ShapeLayoutInfo
{
}
