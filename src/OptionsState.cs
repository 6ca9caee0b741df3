/// <summary>
/// Holds a Key mode and five boolean flags; the constructor sets only the mode, so every flag
/// starts false until written.
/// </summary>
internal class OptionsState
{
    private bool primary;
    private bool secondary;
    private bool isEnabled;
    private Key mode;
    private bool extended;
    private bool advanced;

    /// <summary>
    /// Mode is the only value required at construction; a caller that needs a flag set must call
    /// its Write method afterwards.
    /// </summary>
    internal OptionsState(Key mode)
    {
        this.WriteMode(mode);
    }

    internal bool ReadPrimary()
    {
        return this.primary;
    }
    internal void WritePrimary(bool value)
    {
        this.primary = value;
    }
    internal bool ReadSecondary()
    {
        return this.secondary;
    }
    internal void WriteSecondary(bool value)
    {
        this.secondary = value;
    }
    /// <summary>
    /// The Tertiary accessors read and write the isEnabled field; no accessor carries that field's
    /// name.
    /// </summary>
    internal bool ReadTertiary()
    {
        return this.isEnabled;
    }
    internal void WriteTertiary(bool value)
    {
        this.isEnabled = value;
    }
    internal Key ReadMode()
    {
        return this.mode;
    }
    internal void WriteMode(Key value)
    {
        this.mode = value;
    }
    internal bool ReadExtended()
    {
        return this.extended;
    }
    internal void WriteExtended(bool value)
    {
        this.extended = value;
    }
    internal bool ReadAdvanced()
    {
        return this.advanced;
    }
    internal void WriteAdvanced(bool value)
    {
        this.advanced = value;
    }
}
