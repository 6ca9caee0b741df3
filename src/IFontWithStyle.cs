/// <summary>
/// Extends the library's font interface with a ColorValue2 colour that can be read and set.
/// </summary>
internal interface IFontWithStyle : SpreadsheetGear.IFont
{
    ColorValue2 ColorValue();
    void SetColorValue(ColorValue2 value);
}
