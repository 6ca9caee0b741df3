namespace SpreadsheetGear
{
	/// <summary>
	/// Declares no members, so it carries no behaviour of its own.
	/// </summary>
	public interface IModule
	{
	}
}
