/// <summary>
/// Extends the library's border interface with a ColorValue2 colour that can be read and set.
/// </summary>
internal interface IBorderStyle : SpreadsheetGear.IBorder
{
    ColorValue2 GetColor();
    void SetColor(ColorValue2 value);
}
