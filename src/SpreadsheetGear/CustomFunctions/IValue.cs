namespace SpreadsheetGear.CustomFunctions
{
	/// <summary>
	/// A custom function's argument or result value.
	/// </summary>
	public interface IValue
	{
		void SetArray(double[,] numbers);

		void SetArray(object[,] values);
	}
}
