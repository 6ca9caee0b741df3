namespace SpreadsheetGear
{
	public interface IAreas
	{
		IRange this[int index] { get; }
	}
}
