using System;

internal static class Class1677
{
}
