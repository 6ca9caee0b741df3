namespace SpreadsheetGear
{
    public enum PageOrientation
    {
        /// <summary>
        /// Implicit values: Landscape is 0, the default, and Portrait is 1.
        /// </summary>
        Landscape,
        Portrait,
    }
}
