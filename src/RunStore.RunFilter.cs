using System;

internal partial class RunStore
{
    internal struct RunFilter
    {
    }
}
