/// <summary>
/// The value is passed by reference, so the callback's changes land in the caller's variable or
/// field.
/// </summary>
internal delegate void RefAction<T>(ref T value);
