namespace SpreadsheetGear
{
	public interface IColors
	{
	}
}
