internal delegate void IndexAction(WorkbookContext context, ref Worksheet2.ResultSlot slot);
