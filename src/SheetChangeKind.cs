/// <summary>
/// What changed in a sheet as a whole.
/// </summary>
internal enum SheetChangeKind
{
    ViewSettings = 0,
    Protection = 1,
    Visibility = 2,
    Outline = 3,
    Renamed = 4,
    PageSetup = 5,
    TabColor = 6,
    Values = 7,
    Insert = 8,
    Shapes = 9
}
