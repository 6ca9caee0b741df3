/// <summary>
/// The owner of a drawing property list: its workbook and style, told when a format part changes
/// or a picture the list refers to is read.
/// </summary>
internal interface IWorkbookContext
{
    ShapeStyle Style { get; }
    Workbook2 Workbook { get; }
    void OnFormatChanged(MarkerStyle2 kind);
    void NotifyPictureReference();
}
