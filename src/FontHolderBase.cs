/// <summary>
/// Holds a single double value (the scale a font was built at); subclasses free what they hold in Dispose.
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

    internal abstract void Dispose();
}
