using System.Collections;

namespace SpreadsheetGear
{
	public interface ISheets : IEnumerable
	{
		ISheet this[int index] { get; }
		ISheet this[string name] { get; }
		int Count { get; }
		bool Contains(ISheet sheet);
	}
}
