using System;

internal sealed class DataValidationReader
{
}
