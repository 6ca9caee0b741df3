internal class AxisHolder
{
	internal class ElementRedrawer
	{
	}
}
