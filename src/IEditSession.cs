/// <summary>
/// An edit session that hands out its text editor and value, ends or cancels the edit, and applies
/// snapshots.
/// </summary>
internal interface IEditSession
{
    ITextEditor GetTextEditor();
    object GetValue();
    bool IsDisposed { get; }
    WorkbookSetContext GetWorkbookSetContext();
    void SetWorkbookSetContext(WorkbookSetContext value);
    void EndEdit();
    void OnHostChanged(object sender, HostEventArgs e);
    void CancelEdit();
    void ApplySnapshot(EditSnapshot snapshot);
}
