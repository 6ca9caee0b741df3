/// <summary>
/// Extends the library's interior interface with colour and pattern colour as ColorValue2 values.
/// </summary>
internal interface IInteriorStyle : SpreadsheetGear.IInterior
{
    ColorValue2 ColorSpec();
    void ColorSpec(ColorValue2 value);

    ColorValue2 PatternColorSpec();
    void PatternColorSpec(ColorValue2 value);
}
