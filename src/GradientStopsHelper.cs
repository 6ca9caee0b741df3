/*
 * Always throws InvalidOperationException for gradient-stop access on fills that are not
 * gradients, so it never returns.
 */
using System;

internal static class GradientStopsHelper
{
    internal static Exception ThrowGradientFillRequired()
    {
        throw new InvalidOperationException(
            "Gradient stops can only be accessed on shapes with gradient fill.");
    }
}
