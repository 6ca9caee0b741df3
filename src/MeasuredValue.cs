/// <summary>
/// Pairs a numeric amount with a ScrollEventKind unit; the constructor sets both, and either can be
/// replaced later through its Write method.
/// </summary>
internal class MeasuredValue
{
    private double amount;
    private ScrollEventKind unit;

    internal MeasuredValue(ScrollEventKind unit, double amount)
    {
        this.WriteUnit(unit);
        this.WriteAmount(amount);
    }

    internal double ReadAmount()
    {
        return this.amount;
    }
    internal void WriteAmount(double value)
    {
        this.amount = value;
    }
    internal ScrollEventKind ReadUnit()
    {
        return this.unit;
    }
    internal void WriteUnit(ScrollEventKind value)
    {
        this.unit = value;
    }
}
