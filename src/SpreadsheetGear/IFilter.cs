namespace SpreadsheetGear
{
	public interface IFilter
	{
	}
}
