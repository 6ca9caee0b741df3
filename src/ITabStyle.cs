/// <summary>
/// Extends the library's sheet tab interface with calls that take and return ColorValue2 values.
/// </summary>
internal interface ITabStyle : SpreadsheetGear.ITab
{
    ColorValue2 GetColor();
    void IsEquivalentTo(ColorValue2 value);
}
