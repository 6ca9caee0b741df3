/// <summary>
/// Hands out boxed objects for bool and several SpreadsheetGear enum values, so repeated
/// conversions to object reuse one preallocated box instead of allocating a new one. The enum
/// methods index a static array with the enum's integer value, while BoxDouble and BoxInt box their
/// argument anew on each call.
/// </summary>
internal class BoxCache
{
    internal static readonly object QuoteChar = '\'';
    internal static readonly object NullChar = '\0';
    internal static readonly object ZeroDouble = 0.0;
    private static readonly object FalseBox = false;
    /// <summary>
    /// Each enum array is read by casting the enum to int, so element order must match the enum's
    /// numeric values; a value whose number falls outside an array's range makes the lookup throw
    /// IndexOutOfRangeException.
    /// </summary>
    private static readonly object[] BorderWeights = new object[] { SpreadsheetGear.BorderWeight.Hairline, SpreadsheetGear.BorderWeight.Thin, SpreadsheetGear.BorderWeight.Medium, SpreadsheetGear.BorderWeight.Thick };
    private static readonly object[] LineStyles = new object[] { SpreadsheetGear.LineStyle.None, SpreadsheetGear.LineStyle.DashDotDot, SpreadsheetGear.LineStyle.DashDot, SpreadsheetGear.LineStyle.Dot, SpreadsheetGear.LineStyle.Dash, SpreadsheetGear.LineStyle.SlantDashDot, SpreadsheetGear.LineStyle.Continuous, SpreadsheetGear.LineStyle.Double };
    private static readonly object[] HAligns = new object[] { SpreadsheetGear.HAlign.General, SpreadsheetGear.HAlign.Left, SpreadsheetGear.HAlign.Center, SpreadsheetGear.HAlign.Right, SpreadsheetGear.HAlign.Fill, SpreadsheetGear.HAlign.Justify, SpreadsheetGear.HAlign.CenterAcrossSelection, SpreadsheetGear.HAlign.Distributed };
    private static readonly object TrueBox = true;
    private static readonly object[] UnderlineStyles = new object[] { SpreadsheetGear.UnderlineStyle.None, SpreadsheetGear.UnderlineStyle.Single, SpreadsheetGear.UnderlineStyle.Double, SpreadsheetGear.UnderlineStyle.SingleAccounting, SpreadsheetGear.UnderlineStyle.DoubleAccounting };
    private static readonly object[] VAligns = new object[] { SpreadsheetGear.VAlign.Top, SpreadsheetGear.VAlign.Center, SpreadsheetGear.VAlign.Bottom, SpreadsheetGear.VAlign.Justify };
    private static readonly object[] ValueErrors = new object[] { SpreadsheetGear.ValueError.None, SpreadsheetGear.ValueError.Null, SpreadsheetGear.ValueError.Div0, SpreadsheetGear.ValueError.Value, SpreadsheetGear.ValueError.Ref, SpreadsheetGear.ValueError.Name, SpreadsheetGear.ValueError.Num, SpreadsheetGear.ValueError.NA };

    /// <summary>
    /// The private constructor keeps other code from creating instances; every member is static.
    /// </summary>
    private BoxCache()
    {
    }

    internal static object BoxBool(bool value)
    {
        // Both outcomes return one of two shared boxes, so every false yields the same object
        // reference.
        if (!value)
            return BoxCache.FalseBox;
        return BoxCache.TrueBox;
    }

    internal static object BoxBorderWeight(SpreadsheetGear.BorderWeight value)
    {
        return BoxCache.BorderWeights[(int)value];
    }

    internal static object BoxDouble(double value)
    {
        // Unlike the enum and bool methods, this boxes the value on every call, so two calls with
        // 0.0 give distinct objects; ZeroDouble is a shared box for zero.
        return value;
    }

    internal static object BoxHAlign(SpreadsheetGear.HAlign value)
    {
        return BoxCache.HAligns[(int)value];
    }

    internal static object BoxInt(int value)
    {
        return value;
    }

    internal static object BoxLineStyle(SpreadsheetGear.LineStyle value)
    {
        return BoxCache.LineStyles[(int)value];
    }

    internal static object BoxUnderlineStyle(SpreadsheetGear.UnderlineStyle value)
    {
        return BoxCache.UnderlineStyles[(int)value];
    }

    internal static object BoxVAlign(SpreadsheetGear.VAlign value)
    {
        return BoxCache.VAligns[(int)value];
    }

    internal static object BoxValueError(SpreadsheetGear.ValueError value)
    {
        return BoxCache.ValueErrors[(int)value];
    }
}
