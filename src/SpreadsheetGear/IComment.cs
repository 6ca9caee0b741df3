using SpreadsheetGear.Shapes;

namespace SpreadsheetGear
{
	public interface IComment
	{
		string Author { get; set; }
		/// <summary>
		/// Has no text property; the rest of the comment is reached through Shape.
		/// </summary>
		IShape Shape { get; }
		bool Visible { get; set; }
	}
}
