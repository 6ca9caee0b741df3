/// <summary>
/// Searches length elements from offset; compareResult returns the last comparison and
/// defaultOffset is used when no match is found.
/// </summary>
internal interface IArraySearch
{
    int Search<T>(T[] array, int offset, int length, ref int compareResult, int defaultOffset);
}
