namespace SpreadsheetGear
{
    public enum WindowView
    {
        /// <summary>
        /// PageBreakPreview is 0, so an unset WindowView means PageBreakPreview, not Normal.
        /// </summary>
        PageBreakPreview,
        Normal,
    }
}
