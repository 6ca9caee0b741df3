/// <summary>
/// Exposes one Run method that takes no arguments and returns nothing.
/// </summary>
internal interface IInitializable
{
    void Run();
}
