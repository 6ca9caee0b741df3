internal class ShapeLister
{
}
