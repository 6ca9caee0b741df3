internal class RowFlags { internal class RowShift {} }
