/// <summary>
/// The owner of a SharedStringStore. When the store grows into a new array it asks the owner to
/// copy the items of its runs into target from offset, packed; the block that starts at position
/// is given count slots, and newPosition returns where it now starts. The result is the next
/// free index of target.
/// </summary>
internal interface IArraySearch
{
    int CopyInto<T>(T[] target, int offset, int position, ref int newPosition, int count);
}
