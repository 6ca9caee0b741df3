namespace SpreadsheetGear
{
    /// <summary>
    /// When links to other workbooks are updated; the values are those of the binary BOOKBOOL record.
    /// </summary>
    public enum UpdateLinks
    {
        UserSetting = 0,
        Never = 1,
        Always = 2,
    }
}
