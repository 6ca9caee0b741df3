/// <summary>
/// Holds a Limit kind, a first and last index, an integer X/Y offset and an enabled flag. The
/// constructor sets everything except the flag, which starts false.
/// </summary>
internal class SlotLayout
{
    private Limit kind;
    private int firstIndex;
    private int lastIndex;
    private bool enabled;
    private int offsetX;
    private int offsetY;

    /// <summary>
    /// Arguments come in the order kind, first index, X offset, Y offset, last index, so lastIndex
    /// is the final parameter even though it is not next to firstIndex.
    /// </summary>
    internal SlotLayout(Limit kind, int firstIndex, int offsetX, int offsetY, int lastIndex)
    {
        this.WriteKind(kind);
        this.WriteFirstIndex(firstIndex);
        this.WriteOffsetX(offsetX);
        this.WriteOffsetY(offsetY);
        this.WriteLastIndex(lastIndex);
    }

    internal Limit ReadKind()
    {
        return this.kind;
    }
    internal void WriteKind(Limit value)
    {
        this.kind = value;
    }
    internal int ReadFirstIndex()
    {
        return this.firstIndex;
    }
    internal void WriteFirstIndex(int value)
    {
        this.firstIndex = value;
    }
    internal int ReadLastIndex()
    {
        return this.lastIndex;
    }
    internal void WriteLastIndex(int value)
    {
        this.lastIndex = value;
    }
    internal bool ReadEnabled()
    {
        return this.enabled;
    }
    internal void WriteEnabled(bool value)
    {
        this.enabled = value;
    }
    /// <summary>
    /// Builds a new GridPoint from the current X and Y offset fields on each call, rather than
    /// storing one.
    /// </summary>
    internal GridPoint ReadOffset()
    {
        return new GridPoint(this.ReadOffsetX(), this.ReadOffsetY());
    }

    internal int ReadOffsetX()
    {
        return this.offsetX;
    }
    internal void WriteOffsetX(int value)
    {
        this.offsetX = value;
    }
    internal int ReadOffsetY()
    {
        return this.offsetY;
    }
    internal void WriteOffsetY(int value)
    {
        this.offsetY = value;
    }
}
