internal class ShapeLayer
{
	internal class ShapeItem
	{
	}
}
