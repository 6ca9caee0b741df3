/// <summary>
/// An action on a formula cell's result slot.
/// </summary>
internal delegate void IndexAction(WorkbookContext context, ref Worksheet2.ResultSlot slot);
