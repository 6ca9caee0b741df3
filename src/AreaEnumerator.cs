using System;

internal sealed class AreaEnumerator
{
}
