internal class ShapeLayout
{
}
