/// <summary>
/// Text editor for a cell or shape, called through ISynchronizedInvoke.
/// </summary>
internal interface ITextEditor : ISynchronizedInvoke
{
    /// <summary>
    /// Whether the editor sets a font of its own on the selected text; GetFont returns it.
    /// </summary>
    bool IsFontSet();
    SpreadsheetGear.IFont GetFont();
    int SelectionLength { get; }
    int SelectionStart { get; }
    void InsertLineBreak();
    void Cut();
    void Copy();
    void Paste();
    /// <summary>
    /// Puts the caret after the last character with nothing selected.
    /// </summary>
    void MoveCaretToEnd();
    /// <summary>
    /// Selects length characters starting at the zero-based start index.
    /// </summary>
    void Select(int start, int length);
    void ApplySnapshot(EditSnapshot snapshot);
}
