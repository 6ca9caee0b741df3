internal class ShapeLayoutInfo { }
