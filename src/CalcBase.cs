using System;

internal abstract class CalcBase
{
}
