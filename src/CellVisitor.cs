/// <summary>
/// Visits a stored cell format and may replace it.
/// </summary>
internal delegate void CellVisitor(ref CellFormat2 format);
