internal class GridLineRenderer
{
}
