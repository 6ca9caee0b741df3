internal enum CalculationState
{
}
