internal class ActiveSheetInfo { }
