internal class ShapeOutlinePainter
{
}
