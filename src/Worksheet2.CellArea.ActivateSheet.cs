using System;
using SpreadsheetGear;

internal partial class Worksheet2
{
    internal partial class CellArea
    {
        /// <summary>
        /// The area's bounds: most parts name the range field struct96_0, so this gives that name
        /// the same storage.
        /// </summary>
        internal ref CellRange struct96_0 => ref this.range;

        /// <summary>
        /// Makes the range's sheet the active sheet of its workbook.
        /// </summary>
        private void ActivateSheet()
        {
            this.worksheet.parentWorkbook.ResetSheetWindow(this.worksheet);
        }
    }
}
