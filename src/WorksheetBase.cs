using System;

internal abstract class WorksheetBase
{
}
