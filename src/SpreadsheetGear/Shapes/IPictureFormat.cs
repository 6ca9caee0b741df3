namespace SpreadsheetGear.Shapes
{
	/// <summary>
	/// The picture of a picture shape.
	/// </summary>
	public interface IPictureFormat
	{
	}
}
