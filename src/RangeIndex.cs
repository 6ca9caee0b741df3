using System;

internal sealed class RangeIndex
{
}
