internal class GridRenderer
{
}
