using System.Globalization;

namespace SpreadsheetGear
{
    /// <summary>
    /// Creates workbook sets and workbooks. Each call makes a new workbook set; GetWorkbook adds
    /// one workbook to it.
    /// </summary>
    public static class Factory
    {
        public static IWorkbookSet GetWorkbookSet()
        {
            return new WorkbookContext();
        }

        public static IWorkbookSet GetWorkbookSet(CultureInfo culture)
        {
            return new WorkbookContext(culture);
        }

        public static IWorkbook GetWorkbook()
        {
            return GetWorkbookSet().Workbooks.Add();
        }

        public static IWorkbook GetWorkbook(CultureInfo culture)
        {
            return GetWorkbookSet(culture).Workbooks.Add();
        }
    }
}
