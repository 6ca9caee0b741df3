internal class ShapeLayout { }
