using System;

internal sealed class RangeSet
{
    internal struct RangeEnumerator
    {
    }
}
