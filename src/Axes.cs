internal class Axes
{
	internal class AxesImpl
	{
	}
}
