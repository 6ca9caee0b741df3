/// <summary>
/// Pending settings that are applied or cancelled as a unit.
/// </summary>
internal interface IQueryTable
{
    void Refresh();
    void SetRotation(Rotation rotation);
    void Apply();
    void Cancel();
    /// <summary>
    /// Sets every field at once rather than one at a time.
    /// </summary>
    void Update(Rotation rotation, Precision precision, string firstValue, string secondValue, int firstIndex, int secondIndex, int thirdIndex, bool enabled);
}
