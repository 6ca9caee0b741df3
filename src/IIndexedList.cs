/// <summary>
/// A list of T items read and written by index, with a count.
/// </summary>
internal interface IIndexedList<T> 
{
    T GetItem(int index);
    void SetItem(int index, T value);

    int GetCount();
}
