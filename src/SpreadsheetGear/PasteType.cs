namespace SpreadsheetGear
{
    /// <summary>
    /// What a paste copies.
    /// </summary>
    public enum PasteType
    {
        /// <summary>
        /// Formats is 0, so a default PasteType is Formats, not All.
        /// </summary>
        Formats,
        Formulas,
        FormulasAndNumberFormats,
        All,
        ColumnWidths,
        Comments,
        Validation,
        Values,
        ValuesAndNumberFormats,
        AllExceptBorders,
    }
}
