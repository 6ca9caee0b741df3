/// <summary>
/// Holds a single double value; subclasses define what Apply does.
/// </summary>
internal abstract class FontHolderBase
{
    private double value;

    internal double GetValue()
    {
        return this.value;
    }

    internal void SetValue(double newValue)
    {
        this.value = newValue;
    }

    internal abstract void Apply();
}
