/// <summary>
/// Event data pairing a name with an Orientation22 state; IsLoaded is true only for Horizontal, and
/// the shared Default instance carries a null name with Vertical.
/// </summary>
internal class StatusEventArgs : System.EventArgs
{
    private string name;
    private Orientation22 state;

    internal StatusEventArgs(string name, Orientation22 state)
    {
        this.name = name;
        this.state = state;
    }

    internal bool IsLoaded()
    {
        return state == Orientation22.Horizontal;
    }

    internal Orientation22 GetState()
    {
        return state;
    }

    internal void SetState(Orientation22 value)
    {
        state = value;
    }

    internal string GetName()
    {
        return name;
    }

    internal static readonly StatusEventArgs Default = new StatusEventArgs(null, Orientation22.Vertical);
}
