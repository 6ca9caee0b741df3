/// <summary>
/// The state a calculation of the workbook set ended in.
/// </summary>
internal enum CalculationState
{
    Done
}
