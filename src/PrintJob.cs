/*
 * Builds an ordered list of print areas, one per worksheet range or chart, from workbooks, sheets,
 * ranges, charts or a sheet selection, then steps through them page by page. The add methods fill
 * the list and throw when nothing printable was found, and the first item added becomes current at
 * once. Begin starts the first item and seeds the page number; AdvancePage prints the next page of
 * the current item and moves on to the next item when that one runs out; AddPage lays out the
 * current item and adds its page count to a running total.
 */
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Printing;
using SpreadsheetGear.Shapes;
using System;
using System.Collections.Generic;

internal class PrintJob
{
    private readonly IRangeIterator context;
    private readonly List<PrintArea> items;
    private PrintArea current;
    /// <summary>
    /// Kept in step with current by SelectItem; MoveNext advances from it.
    /// </summary>
    private int currentIndex;
    /// <summary>
    /// Raised before each page by AdvancePage and not reset when moving to the next item, so
    /// numbering runs on across items.
    /// </summary>
    private int pageNumber;
    private int printedCount;

    internal PrintJob(IRangeIterator context)
    {
        this.context = context;
        this.items = new List<PrintArea>();
    }

    internal int PageNumber()
    {
        return this.pageNumber;
    }

    internal IPageSetup PageSetup()
    {
        return this.Current().get_PageSetup();
    }

    internal PrintArea Current()
    {
        return this.current;
    }

    internal int ItemCount()
    {
        return this.items.Count;
    }

    internal IRangeIterator Context()
    {
        return this.context;
    }

    internal int PrintedCount()
    {
        return this.printedCount;
    }

    internal void Begin()
    {
        this.First().Begin();
        // Seeded one below the first page number because AdvancePage adds one before printing.
        // FirstPageNumber 1 gives 0, and the first printed page is numbered 1.
        this.pageNumber = this.PageSetup().FirstPageNumber;
        if (this.pageNumber > 0)
        {
            this.pageNumber--;
        }
    }

    internal void Finish()
    {
    }

    internal PrintArea First()
    {
        return this.SelectItem(0);
    }

    /// <summary>
    /// Starts the next item as it selects it; returns false on the last item without changing the
    /// selection.
    /// </summary>
    internal bool MoveNext()
    {
        if (this.currentIndex + 1 < this.ItemCount())
        {
            this.SelectItem(++this.currentIndex).Begin();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Throws for an index outside the list, so First needs at least one item.
    /// </summary>
    internal PrintArea SelectItem(int index)
    {
        this.currentIndex = index;
        return this.current = this.items[index];
    }

    internal void AddPrintables(ICollection<IPrintable> printables)
    {
        foreach (IPrintable printable in printables)
        {
            this.AddPrintable(printable);
        }
        this.EnsureNotEmpty();
    }

    internal void AddSheet(ISheet sheet, PrintWhat what)
    {
        if (what == PrintWhat.Workbook)
        {
            this.AddWorkbook(sheet.Workbook);
        }
        else
        {
            this.AddSheetContent(sheet, what);
        }
        this.EnsureNotEmpty();
    }

    internal void ResetPrintedCount()
    {
        this.printedCount = 0;
    }

    internal void ResetPageNumber()
    {
        this.pageNumber = this.PageSetup().FirstPageNumber;
        if (this.pageNumber > 0)
        {
            this.pageNumber--;
        }
    }

    internal void AddPage(RenderContext renderContext)
    {
        this.Current().LayoutAndPrint(renderContext);
        this.printedCount += this.Current().get_PageCount();
    }

    /// <summary>
    /// Returns false only when the current item prints no further page and no item follows it.
    /// </summary>
    internal bool AdvancePage(RenderContext renderContext)
    {
        this.pageNumber++;
        return this.Current().PrintPage(renderContext) || this.MoveNext();
    }

    private void AddPrintable(IPrintable printable)
    {
        // Workbook2 is tested before ISheet and IRange, so a workbook is expanded into its sheets;
        // types matching none of the checks add nothing.
        if (printable is Workbook2)
        {
            this.AddWorkbook((IWorkbook)printable);
            return;
        }
        if (printable is ISheet)
        {
            this.AddSheetContent((ISheet)printable, PrintWhat.Sheet);
            return;
        }
        if (printable is IRange)
        {
            this.AddRange((IRange)printable, false);
            return;
        }
        if (printable is SpreadsheetGear.Charts.IChart)
        {
            this.AddChart((SpreadsheetGear.Charts.IChart)printable);
        }
    }

    private void AddWorkbook(IWorkbook workbook)
    {
        foreach (ISheet sheet in workbook.Sheets)
        {
            // Only visible sheets are added; hidden sheets are skipped.
            if (sheet.Visible == SheetVisibility.Visible)
            {
                this.AddSheetContent(sheet, PrintWhat.Sheet);
            }
        }
    }

    private void AddWorksheet(IWorksheet worksheet)
    {
        IRange range = null;
        // The sheet-level Print_Area name wins when it refers to a range; otherwise the visible
        // range is used and flagged as a default area.
        IName name = worksheet.Names["Print_Area"];
        bool flag = false;
        if (name != null)
        {
            range = name.RefersToRange;
        }
        if (range == null)
        {
            flag = true;
            range = ((Worksheet2)worksheet).GetVisibleRange();
        }
        this.AddRange(range, flag);
    }

    private void AddSheetContent(ISheet sheet, PrintWhat what)
    {
        switch (sheet.Type)
        {
            case SheetType.Chart:
            {
                IChartSheet chartSheet = sheet as IChartSheet;
                // Chart sheets print for whole-sheet and whole-workbook requests only; a selection
                // request adds nothing for them.
                if ((what == PrintWhat.Workbook) || (what == PrintWhat.Sheet))
                {
                    this.AddChart(chartSheet.Chart);
                }
                break;
            }
            case SheetType.Worksheet:
            {
                IWorksheet worksheet = sheet as IWorksheet;
                switch (what)
                {
                    case PrintWhat.Sheet:
                        this.AddWorksheet(worksheet);
                        break;

                    // When shapes are selected only their charts print, and shapes without a chart
                    // are skipped; the cell selection is used only when no shape is selected and
                    // RefreshAreas returns true.
                    case PrintWhat.Selection:
                    {
                        IWorksheetWindowInfo windowInfo = worksheet.WindowInfo;
                        IShapeRange shapeSelection = windowInfo.ShapeSelection;
                        if (shapeSelection != null)
                        {
                            foreach (IShape shape in shapeSelection)
                            {
                                SpreadsheetGear.Charts.IChart chart = shape.Chart;
                                if (chart != null)
                                {
                                    this.AddChart(chart);
                                }
                            }
                        }
                        else
                        {
                            IRange rangeSelection = windowInfo.RangeSelection;
                            if (((Worksheet2.CellArea)rangeSelection).RefreshAreas())
                            {
                                this.AddRange(rangeSelection, false);
                            }
                        }
                        break;
                    }
                }
                break;
            }
        }
    }

    private void AddRange(IRange range, bool isDefaultArea)
    {
        ((WorkbookContext)range.WorkbookSet).CalculateIfNeeded();
        // Pending calculation runs before any layout is made, so each layout sees current values.
        if (range.AreaCount == 1)
        {
            this.AddItem(new PrintArea.SheetPrintLayout(range, this.Context(), isDefaultArea));
        }
        else
        { // Area is union of several areas. Recurse on its areas.
            for (int i = 0; i < range.AreaCount; i++)
            {
                this.AddRange(range.GetArea(i), isDefaultArea);
            }
        }
    }

    private void AddChart(SpreadsheetGear.Charts.IChart chart)
    {
        PrintArea item = new PrintArea.ChartPrintLayout(chart, this.Context());
        this.AddItem(item);
    }

    private void AddItem(PrintArea item)
    {
        this.items.Add(item);
        // Selecting the first item on arrival means Current and PageSetup work before Begin is
        // called.
        if (this.ItemCount() == 1)
        {
            this.SelectItem(0);
        }
    }

    /// <summary>
    /// Called after adding, so a request that matched nothing throws here instead of leaving an
    /// empty job.
    /// </summary>
    private void EnsureNotEmpty()
    {
        if (this.ItemCount() == 0)
        {
            throw new InvalidOperationException("Nothing to print.");
        }
    }
}
