internal class FillLayer
{
	internal class FillBatch
	{
	}
}
