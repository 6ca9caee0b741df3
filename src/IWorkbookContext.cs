/// <summary>
/// Workbook and style set that apply marker styles.
/// </summary>
internal interface IWorkbookContext
{
    ShapeStyle Style { get; }
    Workbook2 Workbook { get; }
    void Apply(MarkerStyle2 option);
    void Reset();
}
