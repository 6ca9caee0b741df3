/// <summary>
/// An action on the run that a cursor points at.
/// </summary>
internal delegate void ValueAction2(ref RunStore.RangeCursor cursor);
