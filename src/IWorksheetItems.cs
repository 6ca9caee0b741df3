/// <summary>
/// Indexed worksheet items sharing a workbook and style set.
/// </summary>
internal interface IWorksheetItems
{
    PropertyBag.GradientStopOps this[int index] { get; }
    int Count { get; }
    ShapeStyle Style { get; }
    Workbook2 Workbook { get; }
    /// <summary>
    /// Brings the items up to date before they are read.
    /// </summary>
    void Refresh();

}
