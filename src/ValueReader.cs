/// <summary>
/// Reads a value from a formula cell's result slot.
/// </summary>
internal delegate T ValueReader<T>(WorkbookContext context, ref Worksheet2.ResultSlot slot);
