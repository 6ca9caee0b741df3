/// <summary>
/// What changed in a range, as passed to the workbook set's listeners so views know what to
/// redraw.
/// </summary>
internal enum CalcRequest
{
    None = 0,
    /// <summary>Cell values or formulas.</summary>
    Values = 1,
    /// <summary>Cell formats: fonts, fills, number formats.</summary>
    Formats = 2,
    Borders = 3,
    /// <summary>Cells inserted.</summary>
    Insert = 4,
    /// <summary>Cells deleted.</summary>
    Delete = 5,
    /// <summary>Row heights or column widths.</summary>
    Size = 6,
    Recalc = 7,
    Merge = 8,
    const_9 = 9,
    /// <summary>Rows or columns hidden or shown, also by outlines and filters.</summary>
    Visibility = 10,
    Font = 11
}
