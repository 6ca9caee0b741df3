using System;

internal struct CellIndex
{
    internal struct Span
    {
    }
}
