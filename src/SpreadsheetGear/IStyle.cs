namespace SpreadsheetGear
{
	/// <summary>
	/// No members; IRange.Style gets and sets values of this type.
	/// </summary>
	public interface IStyle
	{
	}
}
