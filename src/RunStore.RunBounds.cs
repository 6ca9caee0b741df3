internal partial class RunStore
{
	internal struct RunBounds
	{
	}
}
