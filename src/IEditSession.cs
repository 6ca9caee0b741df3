/// <summary>
/// A single in-cell edit: text, value and title, with begin, end and cancel steps.
/// </summary>
internal interface IEditSession
{
    string GetTitle();
    ITextEditor GetTextEditor();
    object GetValue();
    string GetText();
    void SetText(string value);
    bool IsDisposed { get; }
    WorkbookSetContext GetWorkbookSetContext();
    void SetWorkbookSetContext(WorkbookSetContext value);
    void BeginEdit();
    void EndEdit();
    void OnHostChanged(object sender, HostEventArgs e);
    void CancelEdit();
    /// <summary>
    /// Replaces the editor state with a previously captured snapshot.
    /// </summary>
    void ApplySnapshot(EditSnapshot snapshot);
}
