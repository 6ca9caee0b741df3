namespace SpreadsheetGear
{
	public interface IBorders
	{
		IBorder this[BordersIndex index] { get; }
		int Count { get; }
	}
}
