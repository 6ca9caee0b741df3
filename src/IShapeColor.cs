/// <summary>
/// Extends the library's shape colour format with a ColorValue source that can be read and set.
/// </summary>
internal interface IShapeColor : SpreadsheetGear.Shapes.IColorFormat
{
    ColorValue GetSource();
    void SetSource(ColorValue value);
}
