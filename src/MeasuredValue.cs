/// <summary>
/// Pairs an amount with its unit; the amount is meaningful only together with the unit.
/// </summary>
internal class MeasuredValue
{
    private double amount;
    private Enum53 unit;

    internal MeasuredValue(Enum53 unit, double amount)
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
    internal Enum53 ReadUnit()
    {
        return this.unit;
    }
    internal void WriteUnit(Enum53 value)
    {
        this.unit = value;
    }
}
