/// <summary>
/// Brackets rebuilds of calculation dependencies and reports the current iteration count.
/// </summary>
internal interface ICounterSource
{
    void OnCalculationDependencyRebuildStart();
    void OnCalculationDependencyRebuildEnd();
    uint CalculationIteration { get; }
}
