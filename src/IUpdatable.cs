/// <summary>
/// A single parameterless Update method with no result.
/// </summary>
internal interface IUpdatable
{
    void Update();
}
