/// <summary>
/// Holds numeric settings for one axis in two groups: a range group (logarithmic flag, minimum,
/// maximum, major and minor units) and a scaled group (enabled flag, start, end, step, extent,
/// offset and base). Every field has a plain Read/Write pair with no checks, so any value is stored
/// as given, including zero, negative or reversed bounds. ApplyRange and ApplyScaled each set one
/// group in a single call and leave the other group's fields untouched.
/// </summary>
internal class AxisScale
{
    private double startValue;
    private double endValue;
    private double stepValue;
    private double extent;
    private double offset;
    private bool enabled;
    private double baseValue;
    private double minValue;
    private double maxValue;
    private double majorUnit;
    private double minorUnit;
    private bool logarithmic;

    internal double ReadStartValue()
    {
        return this.startValue;
    }
    internal void WriteStartValue(double value)
    {
        this.startValue = value;
    }
    internal double ReadEndValue()
    {
        return this.endValue;
    }
    internal void WriteEndValue(double value)
    {
        this.endValue = value;
    }
    internal double ReadStepValue()
    {
        return this.stepValue;
    }
    internal void WriteStepValue(double value)
    {
        this.stepValue = value;
    }
    internal double ReadExtent()
    {
        return this.extent;
    }
    internal void WriteExtent(double value)
    {
        this.extent = value;
    }
    internal double ReadOffset()
    {
        return this.offset;
    }
    internal void WriteOffset(double value)
    {
        this.offset = value;
    }
    internal bool ReadEnabled()
    {
        return this.enabled;
    }
    internal void WriteEnabled(bool value)
    {
        this.enabled = value;
    }
    internal double ReadBaseValue()
    {
        return this.baseValue;
    }
    internal void WriteBaseValue(double value)
    {
        this.baseValue = value;
    }
    internal double ReadMinValue()
    {
        return this.minValue;
    }
    internal void WriteMinValue(double value)
    {
        this.minValue = value;
    }
    internal double ReadMaxValue()
    {
        return this.maxValue;
    }
    internal void WriteMaxValue(double value)
    {
        this.maxValue = value;
    }
    internal double ReadMajorUnit()
    {
        return this.majorUnit;
    }
    internal void WriteMajorUnit(double value)
    {
        this.majorUnit = value;
    }
    internal double ReadMinorUnit()
    {
        return this.minorUnit;
    }
    internal void WriteMinorUnit(double value)
    {
        this.minorUnit = value;
    }
    internal bool ReadLogarithmic()
    {
        return this.logarithmic;
    }
    internal void WriteLogarithmic(bool value)
    {
        this.logarithmic = value;
    }

    /// <summary>
    /// Writes only the five range fields; the scaled fields keep whatever values they had.
    /// </summary>
    internal void ApplyRange(bool logarithmic, double minValue, double maxValue, double majorUnit, double minorUnit)
    {
        this.WriteLogarithmic(logarithmic);
        this.WriteMinValue(minValue);
        this.WriteMaxValue(maxValue);
        this.WriteMajorUnit(majorUnit);
        this.WriteMinorUnit(minorUnit);
    }

    /// <summary>
    /// Note the parameter order: endValue comes before startValue, unlike the field order. The
    /// stored start is shifted by the step, and the step is also saved as the base, so
    /// WriteStartValue receives a derived value rather than the argument.
    /// </summary>
    internal void ApplyScaled(bool enabled, double endValue, double startValue, double extent, double stepValue, double offset)
    {
        double baseValue = stepValue;
        // Example: startValue 10 and stepValue 3 give a stored start of (10 - 3) + 1 = 8 and a
        // base of 3; with stepValue 1 the start is unchanged.
        startValue = (startValue - baseValue) + 1.0;
        this.WriteEnabled(enabled);
        this.WriteEndValue(endValue);
        this.WriteStartValue(startValue);
        this.WriteExtent(extent);
        this.WriteStepValue(stepValue);
        this.WriteOffset(offset);
        this.WriteBaseValue(baseValue);
    }
}
