/// <summary>
/// A line format with a ColorValue colour, where AllShareColor reports on a shared colour.
/// </summary>
internal interface IShapeLineFormat
{
    ColorValue GetColor();
    void SetColor(ColorValue value);
    bool AllShareColor();
}
