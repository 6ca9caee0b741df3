namespace SpreadsheetGear
{
	public interface IAutoFilter
	{
	}
}
