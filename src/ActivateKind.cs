/// <summary>
/// What changed in a worksheet window.
/// </summary>
internal enum ActivateKind
{
    /// <summary>The range or shape selection.</summary>
    Selection = 0,
    /// <summary>The sheet was activated.</summary>
    Activate = 1,
    /// <summary>Frozen or split panes.</summary>
    Panes = 2,
    /// <summary>Scroll position or shape selection.</summary>
    Scroll = 3,
    /// <summary>Display options: zeros, formulas, headings, outline.</summary>
    Layout = 4,
    Gridlines = 5,
    View = 6,
    Zoom = 7,
    /// <summary>Several settings at once.</summary>
    All = 8
}
