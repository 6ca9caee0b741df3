internal static class ShapeRangeHelper
{
}
