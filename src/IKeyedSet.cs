/// <summary>
/// Gives a base hash code and an equivalence test against another T.
/// </summary>
internal interface IKeyedSet<T>
{
    int GetBaseHashCode();
    bool IsEquivalentTo(T obj);
}
