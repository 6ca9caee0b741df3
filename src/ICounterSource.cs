/// <summary>
/// A reference count: Acquire adds a reference, Release drops one, GetCount reads the count.
/// </summary>
internal interface ICounterSource
{
    void Acquire();

    void Release();

    uint GetCount();
}
