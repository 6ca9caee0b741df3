/// <summary>
/// Font names that are not plain ASCII.
/// </summary>
internal static class NonAsciiFontNames
{
    /// <summary>
    /// The Japanese name of the MS PGothic font, the default font of Japanese workbooks when the
    /// user interface is Japanese as well.
    /// </summary>
    internal static readonly string JapaneseDefaultFont = "\uFF2D\uFF33 \uFF30\u30B4\u30B7\u30C3\u30AF";
}
