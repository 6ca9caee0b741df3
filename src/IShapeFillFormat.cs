/*
 * Extends the library's fill format with gradient settings: a path kind, a preset position, a
 * degree and stops. These can be applied together through ApplyGradientStops or set one by one,
 * and a preset can be applied or the gradient reset.
 */
using System.Collections.Generic;
using SpreadsheetGear.Shapes;

internal interface IShapeFillFormat : IFillFormat
{
    void ApplyGradientStops(FillFormat2.PathKind gradientStyle, FillFormat2.PresetPosition gradientVariant, double degree, IEnumerable<FillFormat2.GradientStop> stopColors);
    void ResetGradient();
    void ApplyPreset(PresetGradientType preset);
    FillFormat2.PathKind GetOrientation();
    void SetOrientation(FillFormat2.PathKind value);
    bool HasSameGradient();
    FillFormat2.PresetPosition GetShadeType();
    void SetShadeType(FillFormat2.PresetPosition value);
    double GetDegree();
    void SetDegree(double value);
    bool HasGradientStops();

}
