/// <summary>
/// The mouse pointer a tool asks for; ControlHelper.GetCursor maps each kind to a cursor.
/// </summary>
internal enum CursorKind
{
	Default,
	/// <summary>
	/// Over a selected object that can be dragged.
	/// </summary>
	Move,
	Arrow,
	const_3,
	/// <summary>
	/// Over editable text.
	/// </summary>
	Text,
	const_5,
	/// <summary>
	/// Over the top-right or bottom-left sizing handle.
	/// </summary>
	ResizeNESW,
	/// <summary>
	/// Over the top or bottom sizing handle.
	/// </summary>
	ResizeNS,
	/// <summary>
	/// Over the top-left or bottom-right sizing handle.
	/// </summary>
	ResizeNWSE,
	/// <summary>
	/// Over the left or right sizing handle.
	/// </summary>
	ResizeWE,
	Cell,
	Hand,
	ColumnSelect,
	RowSelect,
	SelectAll,
	ColumnResize,
	ColumnSplit,
	RowResize,
	RowSplit,
	FillHandle,
	TabScroll,
	TabSelect
}
