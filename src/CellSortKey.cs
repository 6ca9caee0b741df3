/// <summary>
/// Orders cells by the sum of two values read from a cell record, breaking ties by workbook name,
/// sheet index, row and column. A key holds a fixed sheet and gets its record through SetLayout,
/// which must run before any getter or CompareTo.
/// </summary>
internal struct CellSortKey : System.IComparable<CellSortKey> {
    private Worksheet2 worksheet;
    private Worksheet2.CellRecord cellRecord;
    internal CellSortKey(Worksheet2 sheet) {
        worksheet = sheet;
        cellRecord = null;
    }
    /// <summary>
    /// Swapping the record lets one key be reused for another cell of the same sheet.
    /// </summary>
    internal void SetLayout(Worksheet2.CellRecord A_0) {
        cellRecord = A_0;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public SpreadsheetGear.IWorksheet GetWorksheet() {
        return worksheet;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public int GetRow() {
        return cellRecord.GetRow();
    }
    [System.Runtime.CompilerServices.SpecialName]
    public int GetColumn() {
        return cellRecord.GetColumn();
    }
    [System.Runtime.CompilerServices.SpecialName]
    public double GetLeft() {
        return cellRecord.GetSecondaryRange().ElapsedSeconds;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public double GetTop() {
        return cellRecord.GetPrimaryRange().ElapsedSeconds;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public double GetExtent() {
        // Example: a left of 2.5 and a top of 1.5 give 4, which sorts before 5.
        return GetLeft() + GetTop();
    }
    public int CompareTo(CellSortKey other) {
        // Every branch scales its result by this, so -1 would reverse the whole order.
        int direction = 1;
        double extent = GetExtent();
        double otherExtent = other.GetExtent();
        if (extent > otherExtent) {
            return direction;
        }
        if (extent < otherExtent) {
            return -direction;
        }
        // Workbooks are compared by reference; two distinct workbooks with equal names return 0
        // here without checking row or column.
        if (GetWorksheet().Workbook != other.GetWorksheet().Workbook) {
            return GetWorksheet().Workbook.Name.CompareTo(other.GetWorksheet().Workbook.Name) * direction;
        }
        if (GetWorksheet().Index > other.GetWorksheet().Index) {
            return direction;
        }
        if (GetWorksheet().Index < other.GetWorksheet().Index) {
            return -direction;
        }
        // Row and then column decide only when extent, workbook and sheet index all tie.
        if (GetRow() > other.GetRow()) {
            return direction;
        }
        if (GetRow() < other.GetRow()) {
            return -direction;
        }
        if (GetColumn() > other.GetColumn()) {
            return direction;
        }
        if (GetColumn() < other.GetColumn()) {
            return -direction;
        }
        return 0;
    }
}
