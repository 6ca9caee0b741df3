/*
 * Keeps a SpreadsheetGear workbook together with a changed flag; both are set and read directly,
 * with no link between them.
 */
using SpreadsheetGear;

internal class WorkbookHolder
{
    private bool changed;
    private IWorkbook workbook;

    internal bool ReadChanged()
    {
        return this.changed;
    }
    internal void WriteChanged(bool value)
    {
        this.changed = value;
    }
    internal IWorkbook ReadWorkbook()
    {
        return this.workbook;
    }
    internal void WriteWorkbook(IWorkbook value)
    {
        this.workbook = value;
    }
}
