using System.Collections;

namespace SpreadsheetGear
{
	public interface ISheets : IEnumerable
	{
		ISheet this[int index] { get; }
		int Count { get; }
		bool Contains(ISheet sheet);
	}
}
