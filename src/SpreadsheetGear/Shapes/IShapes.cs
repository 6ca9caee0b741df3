namespace SpreadsheetGear.Shapes
{
	/// <summary>
	/// The shapes of one worksheet.
	/// </summary>
	public interface IShapes
	{
		IShape this[int index] { get; }

		int Count { get; }

		ISheet Sheet { get; }

		/// <summary>
		/// Every Add member takes a left, top, width and height except AddLine, which takes begin
		/// and end points.
		/// </summary>
		IShape AddChart(double left, double top, double width, double height);

		IShape AddFormControl(FormControlType type, double left, double top, double width, double height);

		IShape AddLine(double beginX, double beginY, double endX, double endY);

		IShape AddPicture(string fileName, double left, double top, double width, double height);

		IShape AddShape(AutoShapeType type, double left, double top, double width, double height);

		IShape AddTextBox(double left, double top, double width, double height);

		IShapeRange GetShapeRange(IShape[] shapes);
	}
}
