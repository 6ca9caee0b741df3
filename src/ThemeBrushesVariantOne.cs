/// <summary>
/// Adds nothing to ProfessionalThemeBrushes and paints with the same brushes.
/// </summary>
internal class ThemeBrushesVariantOne : ProfessionalThemeBrushes
{
}
