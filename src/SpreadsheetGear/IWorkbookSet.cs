using System.Globalization;

namespace SpreadsheetGear
{
	public interface IWorkbookSet
	{
		string AltStartupPath { get; set; }
		bool BackgroundCalculation { get; set; }
		bool CalculateBeforeSave { get; set; }
		Calculation Calculation { get; set; }
		bool CalculationOnDemand { get; set; }
		Commands.CommandManager CommandManager { get; }
		CultureInfo Culture { get; }
		System.Collections.IList CustomLists { get; set; }
		string DefaultFontName { get; set; }
		double DefaultFontSize { get; set; }
		bool HasLock { get; }
		bool IsTrial { get; }
		bool Iteration { get; set; }
		string LibraryPath { get; set; }
		double MaxChange { get; set; }
		int MaxColumns { get; }
		int MaxIterations { get; set; }
		int MaxRecursions { get; set; }
		int MaxRows { get; }
		int MaxWorksheets { get; }
		bool NeverRecalc { get; set; }
		bool ReadObjects { get; set; }
		bool ReadVBA { get; set; }
		ReferenceStyle ReferenceStyle { get; set; }
		int SheetsInNewWorkbook { get; set; }
		string StartupPath { get; set; }
		IWorkbooks Workbooks { get; }
		event EndCalculateEventHandler EndCalculate;
		void Add(CustomFunctions.Function customFunction);
		/// <summary>
		/// Pair each BeginUpdate with an EndUpdate.
		/// </summary>
		void BeginUpdate();
		void Calculate();
		void CalculateFull();
		void CalculateFullRebuild();
		/// <summary>
		/// Declared directly rather than through IDisposable, so a variable of this type cannot go
		/// in a using statement.
		/// </summary>
		void Dispose();
		string GetAddress(int firstRow, int firstColumn, int lastRow, int lastColumn, int baseRow, int baseColumn, bool firstRowAbsolute, bool firstColumnAbsolute, bool lastRowAbsolute, bool lastColumnAbsolute, bool forceRange, ReferenceStyle referenceStyle);
		void EndUpdate();
		string GetAddress(int row, int col);
		/// <summary>
		/// Pair each GetLock with a ReleaseLock; HasLock reports whether the lock is held.
		/// </summary>
		void GetLock();
		void Remove(CustomFunctions.Function customFunction);
		void ReleaseLock();
	}
}
