using System.Collections;

namespace SpreadsheetGear
{
	/// <summary>
	/// Derives from non-generic IEnumerable, so enumerated items come out as object.
	/// </summary>
	public interface ISheets : IEnumerable
	{
		ISheet this[int index] { get; }
		ISheet this[string name] { get; }
		int Count { get; }
		IWorkbookSet WorkbookSet { get; }
		void AddSheet();
		bool Contains(ISheet sheet);
	}
}
