using SpreadsheetGear.Windows.Forms;

/// <summary>
/// Creates the in-place text editors for cells and shapes of a WorkbookView.
/// </summary>
internal class EditorFactory : IPageSource
{
	#region Constructors

	internal EditorFactory(WorkbookView workbookView)
	{
		this.workbookView = workbookView;
	}

	#endregion

	#region IPageSource Members

	CellEditor IPageSource.Pages()
	{
		return new CellTextEditor(Controller);
	}

	ShapeEditor IPageSource.Header()
	{
		return new ShapeTextEditor(Controller);
	}

	#endregion

	#region Private Properties

	CellEditController Controller
	{
		get { return workbookView.EditManager; }
	}

	#endregion

	#region Fields
	WorkbookView workbookView;
	#endregion
}
