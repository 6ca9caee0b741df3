/// <summary>
/// What changed in a workbook window.
/// </summary>
internal enum WorkbookEventKind
{
    /// <summary>Another sheet was activated.</summary>
    Activate = 0,
    ScrollBars = 1,
    /// <summary>Sheet tabs shown or resized.</summary>
    Tabs = 2,
    /// <summary>The first visible sheet tab.</summary>
    FirstTab = 3,
    /// <summary>All settings, copied from another window.</summary>
    All = 5
}
