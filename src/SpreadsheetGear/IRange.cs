using System.Data;

namespace SpreadsheetGear
{
	public interface IRange : IPrintable
	{
		/// <summary>
		/// Cells can be reached by row and column, by two corners, or by a reference string.
		/// </summary>
		IRange this[int row, int col] { get; }
		IRange this[int row1, int column1, int row2, int column2] { get; }
		IRange this[string reference] { get; }
		bool AddIndent { get; set; }
		bool AddIndentDefined { get; }
		string Address { get; }
		bool AllowEdit { get; }
		int AreaCount { get; }
		IAreas Areas { get; }
		IBorders Borders { get; }
		/// <summary>
		/// CellCount is a long while Count is an int; use CellCount where the total could exceed
		/// int.
		/// </summary>
		long CellCount { get; }
		IRange Cells { get; }
		int Column { get; }
		int ColumnCount { get; }
		double ColumnWidth { get; set; }
		IRange Columns { get; }
		bool ColumnWidthDefined { get; }
		IComment Comment { get; }
		int Count { get; }
		IRange CurrentArray { get; }
		IRange CurrentRegion { get; }
		IRange EndDown { get; }
		IRange EndLeft { get; }
		IRange EndRight { get; }
		IRange EndUp { get; }
		IRange EntireColumn { get; }
		IRange EntireMergeArea { get; }
		IRange EntireRow { get; }
		string Entry { get; }
		IFont Font { get; }
		IFormatConditions FormatConditions { get; }
		bool FormatConditionsDefined { get; }
		string Formula { get; set; }
		IStyle Style { get; set; }
		string FormulaArray { get; set; }
		string FormulaR1C1 { get; set; }
		bool FormulaHidden { get; set; }
		bool FormulaHiddenDefined { get; }
		bool HasArray { get; }
		bool HasArrayDefined { get; }
		bool HasFormula { get; }
		bool HasFormulaDefined { get; }
		bool HasValidation { get; }
		double Height { get; }
		bool Hidden { get; set; }
		HAlign HorizontalAlignment { get; set; }
		bool HorizontalAlignmentDefined { get; }
		IHyperlinks Hyperlinks { get; }
		int IndentLevel { get; set; }
		IInterior Interior { get; }
		bool IsEntireColumns { get; }
		bool IsEntireRows { get; }
		bool Locked { get; set; }
		bool LockedDefined { get; }
		IRange MergeArea { get; }
		bool MergeCells { get; set; }
		bool MergeCellsDefined { get; }
		IName Name { get; }
		string NumberFormat { get; set; }
		bool NumberFormatDefined { get; }
		NumberFormatType NumberFormatType { get; }
		int Orientation { get; set; }
		bool OrientationDefined { get; }
		int OutlineLevel { get; set; }
		bool OutlineLevelDefined { get; }
		/// <summary>
		/// Set-only; there is no getter to read the page break back.
		/// </summary>
		PageBreak PageBreak { set; }
		/// <summary>
		/// Read-only; change it through SetPrefixCharacter.
		/// </summary>
		char PrefixCharacter { get; }
		bool PrefixCharacterDefined { get; }
		IRange Range { get; }
		int Row { get; }
		int RowCount { get; }
		double RowHeight { get; set; }
		bool RowHeightDefined { get; }
		IRange Rows { get; }
		bool ShowDetail { get; set; }
		bool ShrinkToFit { get; set; }
		bool ShrinkToFitDefined { get; }
		bool StyleDefined { get; }
		string Text { get; }
		IValidation Validation { get; }
		bool ValidationDefined { get; }
		/// <summary>
		/// Typed object; ValueType is read through its own property.
		/// </summary>
		object Value { get; set; }
		ValueType ValueType { get; }
		VAlign VerticalAlignment { get; set; }
		bool VerticalAlignmentDefined { get; }
		double Width { get; }
		IWorkbookSet WorkbookSet { get; }
		IWorksheet Worksheet { get; }
		bool WrapText { get; set; }
		bool WrapTextDefined { get; }
		void Activate();
		IComment AddComment(string text);
		void AutoFill(IRange destination, AutoFillType autoFillType);
		void AutoFilter();
		void AutoFilter(int field, object criteria1, AutoFilterOperator op, object criteria2, bool visibleDropDown);
		void AutoFit();
		void Clear();
		void ClearComments();
		void ClearContents();
		void ClearFormats();
		void ClearOutline();
		void CopyFromDataTable(DataTable dataTable, Data.SetDataFlags flags);
		void Copy(IRange destination, PasteType pasteType, PasteOperation pasteOperation, bool skipBlanks, bool transpose);
		void Copy(IRange destination);
		void CopyDown();
		void CopyRight();
		void DataSeries(bool fillDown, DataSeriesType type, DataSeriesDate date, double step, double stop, bool trend);
		void Delete();
		/// <summary>
		/// The parameterless Delete gives no shift direction; this overload states it.
		/// </summary>
		void Delete(DeleteShiftDirection shiftDirection);
		void FillDown();
		void FillLeft();
		void FillRight();
		void FillUp();
		/// <summary>
		/// Every search option must be given; there is no shorter overload.
		/// </summary>
		IRange Find(string what, IRange after, FindLookIn lookIn, LookAt lookAt, SearchOrder searchOrder, SearchDirection searchDirection, bool caseSensitive);
		IRange Intersect(IRange range2);
		IRange Offset(int row, int col);
		IRange Union(IRange range2);
		string GetAddress(bool rowAbsolute, bool colAbsolute, ReferenceStyle referenceStyle, bool external, IRange relativeTo);
		IRange GetArea(int index);
		ICharacters GetCharacters(int start, int length);
		DataSet GetDataSet(Data.GetDataFlags flags);
		DataTable GetDataTable(Data.GetDataFlags flags);
		bool GoalSeek(double goal, IRange changingCell);
		void Group();
		void Insert();
		void Insert(InsertShiftDirection shiftDirection);
		void Merge();
		/// <summary>
		/// Returns an int; the lookAt, order and case options match those of Find.
		/// </summary>
		int Replace(string what, string replacement, LookAt lookAt, SearchOrder searchOrder, bool caseSensitive);
		/// <summary>
		/// A range can be saved on its own, to a file, to memory or to a stream.
		/// </summary>
		void SaveAs(string filename, FileFormat fileFormat);
		byte[] SaveToMemory(FileFormat fileFormat);
		void SaveToStream(System.IO.Stream stream, FileFormat fileFormat);
		void Select();
		void SetPrefixCharacter(char prefix);
		/// <summary>
		/// keys is params, so sort keys are listed directly after caseSensitive.
		/// </summary>
		void Sort(SortOrientation orientation, bool caseSensitive, params SortKey[] keys);
		IRange Subtract(IRange range2);
		void Table(IRange rowInput, IRange columnInput);
		void Ungroup();
		void UnMerge();
	}
}
