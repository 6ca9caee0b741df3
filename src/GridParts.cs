internal struct GridParts
{
	internal class Track
	{
	}
}
