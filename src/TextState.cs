/// <summary>
/// Wraps an optional string with an active flag; Length treats a null text as empty.
/// </summary>
internal class TextState
{
    private bool active;
    private string text;

    internal TextState(string text)
    {
        this.WriteText(text);
    }

    internal bool ReadActive()
    {
        return this.active;
    }
    internal void WriteActive(bool value)
    {
        this.active = value;
    }
    /// <summary>
    /// Returns the character only when the text is exactly one character long, else a space: "x"
    /// gives 'x', while "ab", "" or null give ' '.
    /// </summary>
    internal char FirstChar()
    {
        if (this.Length() == 1)
        {
            return this.ReadText()[0];
        }
        return ' ';
    }

    internal string ReadText()
    {
        return this.text;
    }
    internal void WriteText(string value)
    {
        this.text = value;
    }
    internal int Length()
    {
        if (this.ReadText() == null)
        {
            return 0;
        }
        return this.ReadText().Length;
    }
}
