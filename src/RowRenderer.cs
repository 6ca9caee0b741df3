internal class RowRenderer
{
	internal class RowCollection
	{
	}
}
