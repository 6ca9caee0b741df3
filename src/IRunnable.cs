/// <summary>
/// A single parameterless Run method with no result.
/// </summary>
internal interface IRunnable
{
    void Run();
}
