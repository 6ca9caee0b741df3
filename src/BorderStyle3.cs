/// <summary>
/// The line style of a cell border, numbered as BIFF and the border records store it.
/// </summary>
internal enum BorderStyle3
{
    None = 0,
    Thin = 1,
    Medium = 2,
    Dashed = 3,
    Dotted = 4,
    Thick = 5,
    Double = 6,
    Hair = 7,
    MediumDashed = 8,
    DashDot = 9,
    MediumDashDot = 10,
    DashDotDot = 11,
    MediumDashDotDot = 12,
    SlantDashDot = 13,
    /// <summary>No border of its own, drawn as a shown gridline.</summary>
    Gridline = 14,
    /// <summary>No border of its own, where gridlines are hidden.</summary>
    GridlineHidden = 15
}
