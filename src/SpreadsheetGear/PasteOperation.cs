namespace SpreadsheetGear
{
    /// <summary>
    /// Arithmetic applied when pasting.
    /// </summary>
    public enum PasteOperation
    {
        None,
        Add,
        Subtract,
        Multiply,
    }
}
