internal static class ShapeRangeHelper { }
