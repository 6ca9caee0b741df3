using System;

internal sealed class ColorContext
{
    internal struct ColorValue
    {
    }
}
