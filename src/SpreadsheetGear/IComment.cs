using SpreadsheetGear.Shapes;

namespace SpreadsheetGear
{
	public interface IComment
	{
		IShape Shape { get; }
	}
}
