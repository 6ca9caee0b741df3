using SpreadsheetGear;

/// <summary>
/// The host form of a workbook set (WorkbookSetContext.GetHost): the Workbook Designer. The set's
/// context asks it for dialogs while no workbook window is active, and tells it about windows,
/// opened files, undo changes, status text and host events.
/// </summary>
internal interface IWorkbookForm : ISynchronizedInvoke
{
    IShapeHost GetShapeHost();
    /// <summary>
    /// Attaches the form to the given application window.
    /// </summary>
    void Attach(IApplicationWindow dialogForm);
    void UpdateMenus();
    /// <summary>
    /// Marks the undo and redo state as changed; ValidateUndo shows it again.
    /// </summary>
    void InvalidateUndo();
    /// <summary>
    /// Drops a file that could not be opened because it is missing from the form's list of
    /// recent files.
    /// </summary>
    void RemoveRecentFile(string fileName);
    void SetStatusText(string value);
    void OnHostChanged(object sender, HostEventArgs e);
    void ValidateUndo();
    void Show();
}
