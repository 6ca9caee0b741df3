/// <summary>
/// Selects a built-in format text of CalculationSettings; the code only passes numbers.
/// </summary>
internal enum BuiltInFormatId
{
}
