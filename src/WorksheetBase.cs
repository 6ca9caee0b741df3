using System;
using SpreadsheetGear;

/// <summary>
/// The calculation level of a worksheet and the links every sheet holds: its workbook and the
/// workbook set. The cell storage belongs to the derived sheet, which supplies the members the
/// calculation reads through this base.
/// </summary>
internal abstract class WorksheetBase : CellTable
{
    internal Workbook2 parentWorkbook;

    internal WorkbookContext workbookSet;

    /// <summary>
    /// This sheet as a Worksheet2, or null for any other kind of sheet.
    /// </summary>
    internal readonly Worksheet2 worksheet;

    /// <summary>
    /// A sheet that only carries a workbook set, as used for lookups by name.
    /// </summary>
    internal WorksheetBase(WorkbookContext context)
    {
        workbookSet = context;
        worksheet = this as Worksheet2;
    }

    internal WorksheetBase(Workbook2 workbook, CalcBase parent)
        : base(workbook.owningSet, parent, CalcLevel.const_16, CalcLevel.const_1)
    {
        parentWorkbook = workbook;
        workbookSet = workbook.owningSet;
        worksheet = this as Worksheet2;
    }

    /// <summary>
    /// The shared string table of the workbook.
    /// </summary>
    internal SharedStringTable SharedStrings
    {
        get { return parentWorkbook.GetVbaReaderState(); }
    }

    internal CalcEngine GetCalcEngine()
    {
        return workbookSet.calcEngine;
    }

    /// <summary>
    /// Records error in the evaluation state and returns a cell store with no cells, so that a
    /// read goes on and the result reports the error.
    /// </summary>
    internal static RunStore SetError(ref CalcEngine.EvalState state, ValueError error)
    {
        state.set_Error(error);
        return ErrorSource;
    }

    private static readonly RunStore ErrorSource = new RunStore(null, 0);

    /// <summary>
    /// The length to grow an array of per-column data to so that index fits: at least half as
    /// long again as now and at least hint, but never over limit.
    /// </summary>
    internal static int GrowLength(int index, int length, int hint, int limit)
    {
        int size = Math.Max(index + 1, Math.Max(hint, length + (length >> 1)));
        return Math.Min(size, limit);
    }

    // The members below read and write the cells of the sheet for the calculation engine; each
    // is called from the member of the same name of the engine's result writer or reference.

    internal abstract RunStore GetColumnRuns(int column);

    internal abstract RunStore GetRowStore(int row);

    internal abstract int CountCells(int firstRow, int firstColumn, int lastRow, int lastColumn);

    internal abstract int GetColumnCount();

    internal abstract int NextBlankRow(int row, int column);

    internal abstract bool HasCellValue(int row, int column);

    internal abstract double EvaluateNumber(ref CalcEngine.EvalState state);

    internal abstract void EvaluateToState(ref CalcEngine.EvalState state);

    internal abstract void FillNumberGrid(ref CalcEngine.EvalState state, Matrix2 values);

    internal abstract void PrepareValue(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer);

    internal abstract void FillArrayCells(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer, RangeArea area, bool flag);

    internal abstract void ReadArrayValues(ref CalcEngine.EvalState state, FormulaNodes.ArrayResult values, int rowOffset, int columnOffset);

    internal abstract bool AdvanceArea(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer);

    internal abstract void WriteResult(ref CalcEngine.EvalState state);

    internal abstract void WriteExternalSheetData(ElementWriter2 writer);

    internal abstract void PushArea(ref CalcEngine.EvalState state);
}
