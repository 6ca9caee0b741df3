using System;

internal sealed class Class1692
{
    internal sealed class Class1693
    {
    }
}
