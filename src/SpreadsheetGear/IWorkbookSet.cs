using System.Globalization;

namespace SpreadsheetGear
{
	public interface IWorkbookSet
	{
		bool CalculateBeforeSave { get; set; }
		Calculation Calculation { get; set; }
		Commands.CommandManager CommandManager { get; }
		CultureInfo Culture { get; }
		bool HasLock { get; }
		bool IsTrial { get; }
		bool Iteration { get; set; }
		double MaxChange { get; set; }
		int MaxIterations { get; set; }
		ReferenceStyle ReferenceStyle { get; set; }
		IWorkbooks Workbooks { get; }
		event EndCalculateEventHandler EndCalculate;
		void Add(CustomFunctions.Function customFunction);
		void BeginUpdate();
		void Calculate();
		void CalculateFull();
		void Dispose();
		string GetAddress(int firstRow, int firstColumn, int lastRow, int lastColumn, int baseRow, int baseColumn, bool firstRowAbsolute, bool firstColumnAbsolute, bool lastRowAbsolute, bool lastColumnAbsolute, bool forceRange, ReferenceStyle referenceStyle);
		void EndUpdate();
		void GetLock();
		void Remove(CustomFunctions.Function customFunction);
		void ReleaseLock();
	}
}
