namespace SpreadsheetGear
{
    public enum BorderWeight
    {
        /// <summary>
        /// Hairline is zero, so default(BorderWeight) is Hairline, not Thin.
        /// </summary>
        Hairline = 0,
        Thin = 1,
        Medium = 2,
        Thick = 3,
    }
}
