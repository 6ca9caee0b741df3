internal class LineElement
{
	internal class LineRenderer
	{
	}
}
