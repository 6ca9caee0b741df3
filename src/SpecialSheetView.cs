using System;

internal sealed class SpecialSheetView
{
}
