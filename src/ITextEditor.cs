/// <summary>
/// Text editor for a cell or shape, called through ISynchronizedInvoke.
/// </summary>
internal interface ITextEditor : ISynchronizedInvoke
{
    bool IsEditing();
    SpreadsheetGear.IFont GetFont();
    int SelectionLength { get; }
    int SelectionStart { get; }
    void SelectAll();
    void Cut();
    void Copy();
    void Paste();
    void Delete();
    /// <summary>
    /// Selects length characters starting at the zero-based start index.
    /// </summary>
    void Select(int start, int length);
    void ApplySnapshot(EditSnapshot snapshot);
}
