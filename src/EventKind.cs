/// <summary>
/// The kind of a host event (HostEventArgs). Calculate to WorksheetWindowChanged are the workbook
/// set's notices; the rest are raised by a view through IApplicationWindow.RaiseEvent.
/// </summary>
internal enum EventKind
{
	Calculate,
	ChartChanged,
	const_2,
	RangeChanged,
	const_4,
	RowsChanged,
	ShapesChanged,
	SheetChanged,
	CellsChanged,
	const_9,
	WorkbookChanged,
	const_11,
	const_12,
	WorkbookSetChanged,
	WorkbookWindowChanged,
	WorksheetWindowChanged,
	/// <summary>
	/// The active pane of a window changed.
	/// </summary>
	PaneActivated,
	const_17,
	const_18,
	const_19,
	/// <summary>
	/// Raised after a view changed its window info (selection, panes, scroll position).
	/// </summary>
	WindowInfoChanged,
	/// <summary>
	/// Raised before a view changes its window info.
	/// </summary>
	WindowInfoChanging,
	const_22,
	const_23,
	const_24,
	const_25,
	const_26,
	const_27,
	RangeSelectionChanged,
	/// <summary>
	/// A new range selection was refused, so the old one stays.
	/// </summary>
	RangeSelectionCanceled,
	ScrollPositionChanged,
	ShapeSelectionChanged,
	ShapeSelectionCanceled
}
