namespace SpreadsheetGear
{
	/// <summary>
	/// Has no members; IRange, IChart and IWorkbook derive from it.
	/// </summary>
	public interface IPrintable
	{
	}
}
