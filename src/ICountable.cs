/// <summary>
/// Exposes a single integer limit, read through GetLimit.
/// </summary>
internal interface ICountable
{
    int GetLimit();
}
