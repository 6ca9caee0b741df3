using System;

internal struct ColorValue2
{
    internal enum ColorKind : byte
    {
    }
}
